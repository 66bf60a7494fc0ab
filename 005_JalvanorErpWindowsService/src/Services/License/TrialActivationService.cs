/*
 * Requests a trial license for a registered installation that has no license yet. EnsureTrialAsync
 * returns false when the registration record is unreadable or absent, already carries a license,
 * or lacks a mobile number or the stored tenant API secret. Otherwise it unprotects the secret,
 * decodes it from Base64 into bytes, and sends it with its version alongside the tenant, device
 * and machine details. On success it refreshes the public key cache and then saves the returned
 * license and binding data. Every failure is logged and reported as false.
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
/// 自动领取试用 License。
///
/// 行为:
/// 1) 如果本地已有 License (LicenseFileContent 非空) 直接跳过;
/// 2) 没有 License 就向服务端申请试用, 带上本地加密保存的 TenantApiSecret 做 proof;
/// 3) 成功 -> EntpDal.SaveActivationResult;
/// 4) 失败 -> 只记日志。
/// </summary>
public class TrialActivationService
{
    private readonly SysEntpInfoDal EntpDal;
    private readonly LicenseApiClient LicenseApi;
    private readonly PublicKeySyncService PublicKeySync;
    private readonly ILogger<TrialActivationService> Logger;

    public TrialActivationService(
        SysEntpInfoDal entpDal,
        LicenseApiClient licenseApi,
        PublicKeySyncService publicKeySync,
        ILogger<TrialActivationService> logger)
    {
        EntpDal = entpDal;
        LicenseApi = licenseApi;
        PublicKeySync = publicKeySync;
        Logger = logger;
    }

    /// <summary>返回 true = 已成功激活试用; false = 暂未成功 (可能是离线 / 已有正式授权 / 服务端拒绝), 完全 Best-Effort</summary>
    public async Task<bool> EnsureTrialAsync()
    {
        Models.Dtos.RegEntpInfoDto? entp;
        try
        {
            entp = EntpDal.GetRegEntpInfo();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "[Trial] 读本地注册信息失败, 跳过领取试用");
            return false;
        }

        if (entp == null)
        {
            /* 这台机从来没跑过注册流程 */
            return false;
        }

        /* 已有 License (试用 / 正式版) -> 不重复领 */
        if (!string.IsNullOrWhiteSpace(entp.LicenseFileContent))
        {
            // An existing license returns the same false as a failure, so callers cannot tell
            // "already licensed" from "not activated".
            return false;
        }

        /* Mobile 与 TenantApiSecret 缺一不可, 缺失时直接跳过。 */
        if (string.IsNullOrWhiteSpace(entp.Mobile)
            || string.IsNullOrWhiteSpace(entp.TenantApiSecretEncrypted))
        {
            return false;
        }

        byte[] tenantApiSecret;
        try
        {
            /* 本地保存的是 DataProtectionHelper 加密后的 Base64 密钥, 解开后得到原始字节 */
            var clearB64 = DataProtectionHelper.Unprotect(entp.TenantApiSecretEncrypted);
            // Failures in both steps are caught below; for example, an unprotected value that is
            // not valid Base64 throws a FormatException and ends the attempt.
            tenantApiSecret = Convert.FromBase64String(clearB64);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "[Trial] TenantApiSecret 解密失败, 无法领取试用");
            return false;
        }

        var fingerprint = SafeComputeFingerprint();

        // A null tenant id becomes the all-zero GUID string, while a blank but non-null one is
        // sent as it is.
        var param = new TrialActivateParam
        {
            TenantId = entp.TenantId ?? Guid.Empty.ToString(),
            Mobile = entp.Mobile,
            EntpInfoId = entp.EntpInfoId ?? string.Empty,
            DeviceFingerprint = fingerprint,
            MachineName = DeviceFingerprint.GetMachineName(),
        };

        try
        {
            // The secret bytes and their version go to the API client as separate arguments; the
            // request parameter object does not carry them.
            var result = await LicenseApi.ActivateTrialAsync(
                param, tenantApiSecret, entp.TenantApiSecretVersion);

            // 先刷公钥缓存: 服务端可能已轮转/新增 Kid, 新 License 的签名用新 Kid, 落库后立刻能用
            await PublicKeySync.TryRefreshAsync();

            // The save comes after the key refresh, so a license signed with a newly rotated kid
            // can be verified right after it is stored. The refresh result is ignored.
            EntpDal.SaveActivationResult(
                result.License,
                result.Kid,
                result.Jti,
                result.ExpiresAt.ToLocalTime(),
                fingerprint,
                result.EntpInfoId,
                result.AgentId ?? string.Empty,
                result.AgentName ?? string.Empty);

            // ExpiresAt is converted to local time, the same conversion used for the saved expiry.
            Logger.LogInformation("[Trial] 已领取 30 天试用 License, 到期 {Exp}", result.ExpiresAt.ToLocalTime());
            return true;
        }
        catch (Exception ex)
        {
            /* Best-Effort: 失败只记日志, 不影响主流程 */
            Logger.LogWarning(ex, "[Trial] 领取试用未成功 (离线 / 已有正式授权 / 试用已结束?)");
            return false;
        }
    }

    /// <summary>
    /// If fingerprinting throws, a fixed placeholder string stands in, and the trial request is
    /// still sent.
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
