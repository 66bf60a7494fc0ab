/*
 * Aligns the local license with the license server when the machine is online. TrySyncAsync reads
 * the registration record and gives up unless it has a mobile number and a real tenant id. It then
 * sends those with the device fingerprint and machine name, refreshes the public key cache, and
 * overwrites the local license and binding data with the server's answer. A returned tenant API
 * secret is protected and saved separately. Every failure is logged and reported as false instead
 * of being thrown, and the local license is left as it was.
 */
namespace Jalvanor.Erp.Windows.Service.Services.License;

using System;
using System.Threading.Tasks;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Licensing.Crypto;
using Jalvanor.Erp.Licensing.Device;
using Jalvanor.Erp.Models.Params.License;
using Microsoft.Extensions.Logging;

/// <summary>
/// 联网时把本地的 License 状态(绑定信息 + License 文件)和 License Server 的记录对齐。
///
/// 调用 License Server 的同步接口; 失败则本地授权保持不变。
///
/// 成功后用返回的新 License 覆盖本地原文件 (SaveActivationResult), 服务端返回的 TenantApiSecret 一并落库。
/// </summary>
public class LicenseSyncService
{
    private readonly SysEntpInfoDal EntpDal;
    private readonly LicenseApiClient LicenseApi;
    private readonly PublicKeySyncService PublicKeySync;
    private readonly ILogger<LicenseSyncService> Logger;

    public LicenseSyncService(
        SysEntpInfoDal entpDal,
        LicenseApiClient licenseApi,
        PublicKeySyncService publicKeySync,
        ILogger<LicenseSyncService> logger)
    {
        EntpDal = entpDal;
        LicenseApi = licenseApi;
        PublicKeySync = publicKeySync;
        Logger = logger;
    }

    /// <summary>返回 true = 已成功从服务端拿到最新 License 并写入本地; false = 跳过 (未注册/离线/服务端拒绝), 完全 Best-Effort</summary>
    public async Task<bool> TrySyncAsync()
    {
        Models.Dtos.RegEntpInfoDto? entp;
        try
        {
            entp = EntpDal.GetRegEntpInfo();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "[LicenseSync] 读本地注册信息失败, 跳过同步");
            return false;
        }

        // An all-zero GUID tenant id counts as unregistered; it is the same placeholder
        // LicenseVerifierService substitutes for a blank tenant id.
        if (entp == null || string.IsNullOrWhiteSpace(entp.Mobile) || string.IsNullOrWhiteSpace(entp.TenantId)
            || entp.TenantId == Guid.Empty.ToString())
        {
            return false;
        }

        // The fingerprint is computed once and reused for the request and both saves, so the
        // stored binding matches what the server was sent.
        var fingerprint = SafeComputeFingerprint();

        var param = new SyncLicenseParam
        {
            TenantId = entp.TenantId,
            Mobile = entp.Mobile,
            EntpInfoId = entp.EntpInfoId ?? string.Empty,
            DeviceFingerprint = fingerprint,
            MachineName = DeviceFingerprint.GetMachineName(),
        };

        try
        {
            // The request, the key refresh and SaveActivationResult share one try block, so an
            // exception before the save leaves the local license untouched. The refresh's bool
            // result is ignored, and the save proceeds even when the refresh fails.
            var result = await LicenseApi.SyncAsync(param);

            // 先刷公钥缓存: 服务端可能已轮转/新增 Kid, 新 License 的签名用新 Kid, 落库后立刻能用
            await PublicKeySync.TryRefreshAsync();

            // 更新本地 License 文件 + 解析出的绑定/代理商信息 (包括 AgentId/AgentName)
            EntpDal.SaveActivationResult(
                result.License,
                result.Kid,
                result.Jti,
                result.ExpiresAt.ToLocalTime(),
                fingerprint,
                result.EntpInfoId,
                result.AgentId ?? string.Empty,
                result.AgentName ?? string.Empty);

            // 服务端返回的 TenantApiSecret 单独落库, 失败不影响授权同步结果
            if (!string.IsNullOrWhiteSpace(result.TenantApiSecret))
            {
                // The secret save has its own try block, so a failure here is only logged and the
                // method still returns true for the license already written.
                try
                {
                    // The secret is protected before it reaches the DAL, so this path hands it
                    // only the protected form.
                    var protectedOut = DataProtectionHelper.Protect(result.TenantApiSecret);
                    EntpDal.SaveTenantApiSecret(
                        protectedOut,
                        result.TenantApiSecretVersion,
                        fingerprint);
                }
                catch (Exception secEx)
                {
                    Logger.LogWarning(secEx, "[LicenseSync] TenantApiSecret 落库失败 (授权本身已同步成功)");
                }
            }

            // ExpiresAt is converted to local time, the same conversion used for the value passed
            // to SaveActivationResult.
            Logger.LogInformation("[LicenseSync] 授权同步完成, 截止 {Exp}", result.ExpiresAt.ToLocalTime());
            return true;
        }
        catch (Exception ex)
        {
            /* Best-Effort: 失败时本地授权状态原样保留 (既不清除也不延长) */
            Logger.LogWarning(ex, "[LicenseSync] 授权同步未成功 (离线 / Admin 未部署 sync / 指纹不匹配?)");
            return false;
        }
    }

    /// <summary>
    /// If fingerprinting throws, a fixed placeholder string is used and the sync still sends its
    /// request with that value.
    /// </summary>
    private static string SafeComputeFingerprint()
    {
        try
        {
            return DeviceFingerprint.Compute();
        }
        catch
        {
            return "sha256:unknown";
        }
    }
}
