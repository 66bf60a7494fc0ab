/*
 * Decides whether this installation's license is valid using local data, with one online retry for
 * unknown signing keys. ValidateOnce reads the registration record and returns a GracePeriod
 * failure with a user-facing hint when the record or license text is missing or unreadable.
 * Otherwise it hands the license, tenant id, device fingerprint and last-online time to a
 * LicenseVerifier built on the local key provider and revocation checker. ValidateAsync runs that
 * check, refreshes the key cache through PublicKeySyncService on UnknownKeyId, and validates once
 * more. IsWriteAllowedAsync reduces the outcome to IsUsable.
 */
namespace Jalvanor.Erp.Windows.Service.Services.License;

using System;
using System.Threading.Tasks;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Licensing.Device;
using Jalvanor.Erp.Licensing.Keys;
using Jalvanor.Erp.Licensing.Verifier;
using Microsoft.Extensions.Logging;

/// <summary>
/// 读取本地 RegEntpInfo, 用本地公钥缓存和吊销检查校验 License 是否合法。
///
/// 读取本地企业信息失败时返回 GracePeriod 的降级结果, 不会把整个应用打挂。
/// </summary>
public class LicenseVerifierService
{
    private readonly SysEntpInfoDal _entpDal;
    private readonly IPublicKeyProvider _publicKeyProvider;
    private readonly DbRevocationChecker _revocationChecker;
    private readonly PublicKeySyncService _publicKeySync;
    private readonly ILogger<LicenseVerifierService> _logger;

    public LicenseVerifierService(
        SysEntpInfoDal entpDal,
        IPublicKeyProvider publicKeyProvider,
        DbRevocationChecker revocationChecker,
        PublicKeySyncService publicKeySync,
        ILogger<LicenseVerifierService> logger)
    {
        _entpDal = entpDal;
        _publicKeyProvider = publicKeyProvider;
        _revocationChecker = revocationChecker;
        _publicKeySync = publicKeySync;
        _logger = logger;
    }

    /// <summary>校验一次, 必要时在线同步公钥后重试</summary>
    public async Task<LicenseValidationResult> ValidateAsync()
    {
        var result = ValidateOnce();

        // 校验遇到未知 Kid → 可能是密钥刚轮转, 本地公钥缓存还没同步:
        // 先从服务端拉一次, 拉到后重校验一回; 拉不到则维持原结果。
        if (result.Status == LicenseValidationStatus.UnknownKeyId)
        {
            _logger.LogInformation("[License] 校验遇到未知 Kid, 尝试在线同步公钥后重试");
            // The retry runs only when the refresh wrote at least one key; otherwise the original
            // UnknownKeyId result is returned.
            if (await _publicKeySync.TryRefreshAsync())
            {
                result = ValidateOnce();
            }
        }

        // Results in read-only mode are not logged as warnings; only results that are neither
        // usable nor read-only are.
        if (!result.IsUsable && !result.IsReadOnlyMode)
        {
            _logger.LogWarning("[License] 校验结果 {Status}: {Reason}", result.Status, result.Reason);
        }

        return result;
    }

    /// <summary>单次校验不做联网, 仅用本地缓存 + 本地加密记录</summary>
    public LicenseValidationResult ValidateOnce()
    {
        Models.Dtos.RegEntpInfoDto? entp;
        try
        {
            entp = _entpDal.GetRegEntpInfo();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[License] 读本地 RegEntpInfo 失败");
            // A read failure becomes a GracePeriod result instead of an exception, so callers
            // always receive a result object.
            return LicenseValidationResult.Fail(LicenseValidationStatus.GracePeriod, "本地企业信息读取失败: " + ex.Message);
        }

        if (entp == null || string.IsNullOrWhiteSpace(entp.LicenseFileContent))
        {
            /* 未注册 → 提示先注册; 已注册但本地还没有 License → 提示联网同步或输入激活码 */
            var hint = entp == null || string.IsNullOrWhiteSpace(entp.Mobile)
                ? "尚未注册企业。请先完成企业注册, 注册后自动获得 30 天免费试用。"
                : "授权信息尚未同步。请确认电脑已联网, 系统会自动同步授权; 也可在「系统设置 → 软件授权」输入激活码。";

            // The hint depends on the record: a missing record or blank mobile gets the
            // registration prompt, while a present mobile with a blank license gets the sync or
            // activation-code prompt.
            return LicenseValidationResult.Fail(LicenseValidationStatus.GracePeriod, hint);
        }

        var tenantId = entp.TenantId;
        // A blank tenant id is replaced by the all-zero GUID string before verification.
        if (string.IsNullOrWhiteSpace(tenantId))
        {
            /* TenantId 还没回填时用空 GUID */
            tenantId = Guid.Empty.ToString();
        }

        string localFingerprint;
        try
        {
            localFingerprint = DeviceFingerprint.Compute();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[License] 机器指纹计算失败");
            // If fingerprinting fails, an empty string is passed on, and the verifier decides how
            // it compares with the license's binding.
            localFingerprint = string.Empty;
        }

        // A new verifier is built on every call, so no verification state carries over between
        // calls.
        var verifier = new LicenseVerifier(_publicKeyProvider, _revocationChecker);
        return verifier.Validate(entp.LicenseFileContent, tenantId, localFingerprint, entp.LastSeenOnline);
    }

    /// <summary>Service 层写方法可调用这个简单版 — 不可用时返回 false, 由调用方决定要不要抛异常</summary>
    public async Task<bool> IsWriteAllowedAsync()
    {
        // This goes through ValidateAsync, so a write check can trigger a network key refresh when
        // it meets an unknown kid.
        var result = await ValidateAsync();
        return result.IsUsable;
    }
}
