using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Licensing.Crypto;
using Jalvanor.Erp.Licensing.Device;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services.License;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Services;

/// <summary>
/// 企业注册信息拉取服务 —— 由客户端代理向 admin 服务请求企业详细信息与授权.
///
/// 请求响应统一使用 <see cref="AdminApiResponse{T}"/>, Code==200 为成功.
/// </summary>
public class AdminEntpInfoService
{
    private readonly IHttpClientFactory HttpClientFactory;
    private readonly SysEntpInfoDal Dal;
    private readonly TrialActivationService TrialService;
    private readonly LicenseSyncService LicenseSync;
    private readonly ILogger<AdminEntpInfoService> Logger;

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        AllowTrailingCommas = true,
    };

    /// <summary>
    /// admin API 统一响应信封.
    /// </summary>
    private class AdminApiResponse<T>
    {
        public int Code { get; set; }
        public string? Error { get; set; }
        public T? Data { get; set; }
    }

    public AdminEntpInfoService(
        IHttpClientFactory httpClientFactory,
        SysEntpInfoDal dal,
        TrialActivationService trialService,
        LicenseSyncService licenseSync,
        ILogger<AdminEntpInfoService> logger)
    {
        HttpClientFactory = httpClientFactory;
        Dal = dal;
        TrialService = trialService;
        LicenseSync = licenseSync;
        Logger = logger;
    }

    /// <summary>
    /// 企业注册完成后调用: 通知 admin 发送企业信息短信验证码.
    /// </summary>
    public async Task RegisterEntpAndSendCodeAsync(string tenantId, string mobile, string entpName)
    {
        var client = CreateAdminClient();
        await CallAdminApiRawAsync(client, "/sms/RegEntpInfo", new
        {
            tenantId,
            mobile,
            entpName,
        });
    }

    /// <summary>
    /// 拉取已注册的企业详细信息并更新本地数据库.
    ///
    /// 流程:
    /// 1) 从本地读 RegisteredInfo, 取其 EntpInfoId 作为 admin 侧企业主键;
    /// 2) admin /sms/GetEntpInfo 查企业详情 → UpsertFromAdmin 更新本地记录;
    /// 3) 若带 verifyCode: admin /sms/VerifyEntpInfo 校验 → 拿到 License,
    ///    保存租户级 API 密钥, 同步授权 (失败则本地领取试用), 再重读本地注册信息;
    ///    不带 verifyCode 时仅尝试同步授权.
    /// </summary>
    public async Task<PullRegisteredResult> PullRegisteredAsync(PullRegisteredParam input)
    {
        var local = SafeGetLocalRegInfo();

        // 调用方传入的手机号为空或被脱敏时, 回退到本地记录的手机号
        var mobile = input.Mobile;
        if (string.IsNullOrWhiteSpace(mobile) || mobile.Contains('*'))
            mobile = local?.Mobile ?? string.Empty;

        if (string.IsNullOrWhiteSpace(mobile))
            throw new ArgumentException("手机号不能为空");

        // 本地记录保存的 admin 侧企业主键
        var entpInfoId = local?.EntpInfoId ?? string.Empty;

        var client = CreateAdminClient();

        var remote = await CallAdminApiAsync<RegEntpInfoDto>(client, "/sms/GetEntpInfo", new
        {
            tenantId = input.TenantId,
            mobile,
            entpInfoId,
        });

        if (remote == null)
            throw new Exception("Admin 未查询到已注册的企业信息");

        var localRegInfo = Dal.UpsertFromAdmin(remote);

        // 输入验证码时, 同步校验并获取授权信息
        EntpLicenseInfo? licenseInfo = null;
        if (!string.IsNullOrWhiteSpace(input.VerifyCode))
        {
            licenseInfo = await CallAdminApiAsync<EntpLicenseInfo>(client, "/sms/VerifyEntpInfo", new
            {
                tenantId = input.TenantId,
                mobile,
                verifyCode = input.VerifyCode,
                entpInfoId,
            });

            if (licenseInfo != null)
            {
                // 保存租户级 API 密钥 (服务端下发)
                if (!string.IsNullOrWhiteSpace(licenseInfo.TenantApiSecret))
                {
                    try
                    {
                        var protectedSecret = DataProtectionHelper.Protect(licenseInfo.TenantApiSecret);
                        var hardwareFp = SafeComputeFingerprint();
                        Dal.SaveTenantApiSecret(protectedSecret, licenseInfo.TenantApiSecretVersion, hardwareFp);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning(ex, "保存 TenantApiSecret 失败, 后续 License API 调用将不可用");
                    }
                }

                // 校验成功后同步授权; 同步失败 → 本地兜底领取试用.
                // 异常在此吞掉, 不影响主流程, 客户端启动时还会再试.
                try
                {
                    var synced = await LicenseSync.TrySyncAsync();
                    if (!synced)
                    {
                        await TrialService.EnsureTrialAsync();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogWarning(ex, "注册后同步授权/领取试用失败, 跳过 (客户端启动时会再次兜底)");
                }

                // 重读本地注册信息, 以反映最新授权/试用状态.
                localRegInfo = Dal.GetRegEntpInfo();
            }
        }

        // 不带 verifyCode 的纯拉取: 仍尝试同步授权, 成功则重读本地注册信息.
        else
        {
            try
            {
                if (await LicenseSync.TrySyncAsync())
                    localRegInfo = Dal.GetRegEntpInfo();
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "资料同步后授权同步失败, 跳过");
            }
        }

        return new PullRegisteredResult
        {
            RegInfo = localRegInfo,
            License = licenseInfo,
        };
    }

    private RegEntpInfoDto? SafeGetLocalRegInfo()
    {
        try { return Dal.GetRegEntpInfo(); }
        catch { return null; }
    }

    /// <summary>The registration portal (QWX_REG_PORTAL_URL, else the code's address); the login page's 「注册企业」 opens it too.</summary>
    public static string PortalUrl => Environment.GetEnvironmentVariable("QWX_REG_PORTAL_URL") ?? "https://admin.vendor-portal.example";

    private HttpClient CreateAdminClient()
    {
        var client = HttpClientFactory.CreateClient();
        client.BaseAddress = new Uri(PortalUrl);
        client.Timeout = TimeSpan.FromSeconds(30);
        return client;
    }

    /// <summary>
    /// 调用 admin API (统一响应信封): HTTP 200 且 Code==200 为成功, 返回 Data.
    /// </summary>
    private async Task<T?> CallAdminApiAsync<T>(HttpClient client, string path, object body) where T : class
    {
        var response = await client.PostAsJsonAsync(path, body);
        var content = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            Logger.LogError("Admin API {Path} 返回 HTTP {StatusCode}: {Content}", path, (int)response.StatusCode, content);
            throw new Exception($"Admin API 返回错误 (HTTP {(int)response.StatusCode})");
        }

        var wrapper = JsonSerializer.Deserialize<AdminApiResponse<T>>(content, JsonOptions);
        if (wrapper == null)
            throw new Exception($"Admin API {path} 返回了无法解析的响应");
        if (wrapper.Code != 200)
        {
            var error = wrapper.Error ?? "未知错误";
            Logger.LogError("Admin API {Path} 返回业务错误: {Error}", path, error);
            throw new Exception($"Admin API 返回错误: {error}");
        }

        return wrapper.Data;
    }

    private async Task CallAdminApiRawAsync(HttpClient client, string path, object body)
    {
        var response = await client.PostAsJsonAsync(path, body);
        var content = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            Logger.LogError("Admin API {Path} 返回 HTTP {StatusCode}: {Content}", path, (int)response.StatusCode, content);
            throw new Exception($"Admin API 返回错误 (HTTP {(int)response.StatusCode})");
        }

        var wrapper = JsonSerializer.Deserialize<AdminApiResponse<object>>(content, JsonOptions);
        if (wrapper != null && wrapper.Code != 200)
        {
            var error = wrapper.Error ?? "未知错误";
            Logger.LogError("Admin API {Path} 返回业务错误: {Error}", path, error);
            throw new Exception(error);
        }
    }

    private static string SafeComputeFingerprint()
    {
        try { return DeviceFingerprint.Compute(); }
        catch { return "sha256:unknown"; }
    }
}
