/*
 * Activates a licence from a code. It normalizes the code, loads the local enterprise
 * registration, computes the device fingerprint and sends them to the licence API. It then
 * refreshes public keys, stores the result and refreshes enforcement. SyncAndRefreshAsync runs a
 * licence sync and refreshes enforcement only when the sync reports success. The registration read
 * and fingerprinting run on the thread pool and fall back instead of throwing. Exceptions from the
 * API call and the later steps propagate to the caller.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Licensing.Device;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.License;
using Jalvanor.Erp.Models.Params.License;

namespace Jalvanor.Erp.Windows.Service.Services.License
{
    public class LicenseActivationService
    {
        private readonly SysEntpInfoDal EntpDal;
        private readonly LicenseApiClient LicenseApi;
        private readonly PublicKeySyncService PublicKeySync;
        private readonly LicenseSyncService LicenseSync;
        private readonly LicenseEnforcementService Enforcement;

        public LicenseActivationService(
            SysEntpInfoDal entpDal,
            LicenseApiClient licenseApi,
            PublicKeySyncService publicKeySync,
            LicenseSyncService licenseSync,
            LicenseEnforcementService enforcement)
        {
            EntpDal = entpDal;
            LicenseApi = licenseApi;
            PublicKeySync = publicKeySync;
            LicenseSync = licenseSync;
            Enforcement = enforcement;
        }

        public async Task<ActivateResultDto> ActivateAsync(string activationCode)
        {
            // Blank input is rejected before any local lookup or network call.
            if (string.IsNullOrWhiteSpace(activationCode))
            {
                throw new InvalidOperationException("请输入激活码");
            }

            // 归一化激活码: 只保留字母数字并转大写, 满 16 位时按 4 位分组。
            string canonicalCode = NormalizeActivationCode(activationCode);

            // A registration read that fails becomes null and gets the same message as missing
            // data, so the underlying error is not shown.
            var reg = await Task.Run(GetRegInfoSafe);
            if (reg == null || string.IsNullOrWhiteSpace(reg.Mobile))
            {
                throw new InvalidOperationException("本地企业注册信息缺失, 请先完成企业注册流程");
            }

            // If fingerprinting throws, a fixed placeholder fingerprint and
            // Environment.MachineName are sent instead.
            var (fingerprint, machineName) = await Task.Run(ComputeFingerprintSafe);

            // Missing tenant and enterprise ids are replaced with fixed defaults rather than sent
            // as null.
            var param = new ActivateCodeParam
            {
                Code = canonicalCode,
                TenantId = reg.TenantId ?? Guid.Empty.ToString(),
                Mobile = reg.Mobile,
                EntpInfoId = reg.EntpInfoId ?? string.Empty,
                DeviceFingerprint = fingerprint,
                MachineName = machineName
            };

            var result = await LicenseApi.ActivateAsync(param);

            // Any result returned by the key refresh is ignored, and activation goes on to save
            // the result either way.
            await PublicKeySync.TryRefreshAsync();

            // The expiry is converted to local time before it is stored.
            EntpDal.SaveActivationResult(
                result.License,
                result.Kid,
                result.Jti,
                result.ExpiresAt.ToLocalTime(),
                fingerprint,
                result.EntpInfoId,
                result.AgentId ?? string.Empty,
                result.AgentName ?? string.Empty);

            await Enforcement.RefreshNowAsync();

            return result;
        }

        public async Task<bool> SyncAndRefreshAsync()
        {
            var ok = await LicenseSync.TrySyncAsync();
            if (ok)
            {
                await Enforcement.RefreshNowAsync();
            }
            return ok;
        }

        private static string NormalizeActivationCode(string raw)
        {
            var sb = new System.Text.StringBuilder(raw.Length);
            foreach (var c in raw)
            {
                // Only ASCII letters and digits are kept, so non-ASCII letters and all separators
                // are dropped.
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9'))
                {
                    sb.Append(char.ToUpperInvariant(c));
                }
            }
            // Only input with exactly 16 such characters gets the grouped form; any other input is
            // returned only trimmed, with its case and separators kept. Example: "abcd efgh-ijkl
            // mnop" becomes "ABCD-EFGH-IJKL-MNOP", while a 15-character code passes through
            // unchanged.
            if (sb.Length != 16)
            {
                return raw.Trim();
            }
            var compact = sb.ToString();
            return $"{compact[..4]}-{compact.Substring(4, 4)}-{compact.Substring(8, 4)}-{compact.Substring(12, 4)}";
        }

        private RegEntpInfoDto? GetRegInfoSafe()
        {
            try { return EntpDal.GetRegEntpInfo(); }
            catch { return null; }
        }

        private static (string fingerprint, string machineName) ComputeFingerprintSafe()
        {
            try
            {
                return (DeviceFingerprint.Compute(), DeviceFingerprint.GetMachineName());
            }
            catch
            {
                return ("sha256:unknown", Environment.MachineName);
            }
        }
    }
}
