/*
 * Downloads the server's current public key bundle and upserts each usable key into the local
 * cache by kid. TryRefreshAsync does not throw: network and storage errors are logged and reported
 * as false. True means at least one key was written, which is the condition LicenseVerifierService
 * uses to decide whether a second validation is worthwhile. Cached keys missing from the bundle
 * are not touched.
 */
namespace Jalvanor.Erp.Windows.Service.Services.License;

using System;
using System.Threading;
using System.Threading.Tasks;
using Jalvanor.Erp.Dals;
using Microsoft.Extensions.Logging;

/// <summary>
/// 按需从 License Server (Admin) 拉取公钥, 写入本地公钥缓存表。
/// <para>
/// 调用点:
/// 1. <see cref="LicenseVerifierService.ValidateAsync"/> 校验遇到未知 Kid 时 —
///    密钥轮转后看到新签发的 License 时当场补拉, 用户不用等。
/// </para>
/// </summary>
public class PublicKeySyncService
{
    private readonly LicenseApiClient _apiClient;
    private readonly LocalSigningKeyCacheDal _dal;
    private readonly ILogger<PublicKeySyncService> _logger;

    public PublicKeySyncService(
        LicenseApiClient apiClient,
        LocalSigningKeyCacheDal dal,
        ILogger<PublicKeySyncService> logger)
    {
        _apiClient = apiClient;
        _dal = dal;
        _logger = logger;
    }

    /// <summary>Best-Effort: 失败不会向上抛异常, 只写 warning 日志。
    /// 调用点不依赖同步结果, 本地已有缓存公钥时软件仍可正常运行。</summary>
    public async Task<bool> TryRefreshAsync(CancellationToken ct = default)
    {
        try
        {
            var bundle = await _apiClient.GetPublicKeysAsync();
            // A null bundle, a null key list and an empty list all return false without touching
            // the cache.
            if (bundle?.Keys == null || bundle.Keys.Count == 0)
            {
                _logger.LogWarning("[PublicKeySync] Admin 返回空公钥列表, 跳过写入");
                return false;
            }

            int written = 0;
            foreach (var key in bundle.Keys)
            {
                // Entries without a kid or PEM are skipped and not counted, so a bundle holding
                // only such entries returns false.
                if (string.IsNullOrWhiteSpace(key.Kid) || string.IsNullOrWhiteSpace(key.Pem))
                    continue;

                // Each row is written through Upsert keyed on the kid, so refreshing repeatedly
                // with the same bundle targets the same rows.
                _dal.Upsert(
                    key.Kid, key.Pem, key.Algorithm, key.ValidFrom, key.ValidUntil, key.Status);
                written++;
            }

            _logger.LogInformation("[PublicKeySync] 已同步 {Count} 个 Kid 到本地缓存", written);
            return written > 0;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "[PublicKeySync] 拉取 Admin 公钥失败 (可能离线), 本地已有缓存仍可用");
            return false;
        }
    }
}
