/*
 * Calls the cloud admin service's merchant-onboarding endpoints for online payments: applying,
 * querying status and fetching payment credentials. Each public method serializes an anonymous
 * request object to UTF-8 bytes and passes it, with the caller's HuifuOnboardIdentity, to
 * PostSignedAsync. That method signs those bytes with the identity's HMAC key, posts them and
 * unwraps the { Code, Error, Data } envelope. Each failure path, from a lost connection to a
 * non-200 envelope code, ends in an InvalidOperationException with a user-facing message.
 */
using Jalvanor.Erp.Licensing.Signing;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;

namespace Jalvanor.Erp.Windows.Service.AdminService
{
    /// <summary>
    /// Supplied by the caller. TenantId and EntpInfoId go into every request body, while TenantId,
    /// HmacKey and HmacKeyVersion feed RequestSigner.Sign.
    /// </summary>
    public class HuifuOnboardIdentity
    {
        public string TenantId { get; set; } = string.Empty;
        public string EntpInfoId { get; set; } = string.Empty;
        public byte[] HmacKey { get; set; } = Array.Empty<byte>();
        public int HmacKeyVersion { get; set; }
    }

    public class HuifuOnboardApplyResult
    {
        public string OnboardingUrl { get; set; } = string.Empty;
        public string StoreId { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
    }

    public class HuifuOnboardStatusResult
    {
        /// <summary>商户号已开通、可以收款</summary>
        public bool CanTrade { get; set; }
        /// <summary>汇付办理页面地址（页面在申请后回填）</summary>
        public string OnboardingUrl { get; set; } = string.Empty;
        public string HuifuId { get; set; } = string.Empty;
        /// <summary>审核状态：Y 已通过 / N 未通过 / P 审核中</summary>
        public string CheckStatus { get; set; } = string.Empty;
        /// <summary>协议签署状态（汇付 agreement_stat）</summary>
        public string AgreementStat { get; set; } = string.Empty;
        public bool WxEnabled { get; set; }
        public bool AliEnabled { get; set; }
        /// <summary>渠道实名认证结果；null 表示汇付尚未返回</summary>
        public bool? WxAuthOk { get; set; }
        public bool? AliAuthOk { get; set; }
        public DateTime? LastSyncTime { get; set; }
        /// <summary>非空表示云端向汇付同步状态失败的原因</summary>
        public string SyncMessage { get; set; } = string.Empty;
    }

    /// <summary>
    /// Returned by GetPayCredentialsAsync, whose request carries the caller's merchant public key,
    /// while HuifuPublicKey comes back here.
    /// </summary>
    public class HuifuPayCredentialsResult
    {
        public string SysId { get; set; } = string.Empty;
        public string ProductId { get; set; } = string.Empty;
        public string HuifuId { get; set; } = string.Empty;
        public string HuifuPublicKey { get; set; } = string.Empty;
        public string GatewayUrl { get; set; } = string.Empty;
        public string StoreId { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
    }

    public class AdminHuifuOnboardApi
    {
        /// <summary>
        /// Sent only by ApplyAsync, as productEdition.
        /// </summary>
        private const string ProductEdition = "GSP";
        private static readonly string AdminBaseUrl =
            Environment.GetEnvironmentVariable("QWX_ADMIN_CLOUD_URL") ?? "https://admin.cloudhost.example";
        /// <summary>
        /// No naming policy is set, so the anonymous request objects serialize with their lowercase
        /// property names exactly as written. Case-insensitive reading lets camelCase response
        /// fields bind.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            PropertyNameCaseInsensitive = true,
            AllowTrailingCommas = true,
        };

        private readonly IHttpClientFactory HttpClientFactory;
        private readonly ILogger<AdminHuifuOnboardApi> Logger;

        public AdminHuifuOnboardApi(IHttpClientFactory httpClientFactory, ILogger<AdminHuifuOnboardApi> logger)
        {
            HttpClientFactory = httpClientFactory;
            Logger = logger;
        }

        public Task<HuifuOnboardApplyResult> ApplyAsync(HuifuOnboardIdentity identity, string phone)
        {
            var path = "/api/huifu-merchant/apply";
            // A null phone is sent as an empty string rather than as JSON null.
            var bodyObj = new { tenantId = identity.TenantId, entpInfoId = identity.EntpInfoId, phone = phone ?? string.Empty, productEdition = ProductEdition };
            var body = JsonSerializer.SerializeToUtf8Bytes(bodyObj, JsonOptions);
            return PostSignedAsync<HuifuOnboardApplyResult>(path, body, identity);
        }

        public Task<HuifuOnboardStatusResult> GetStatusAsync(HuifuOnboardIdentity identity, bool sync)
        {
            var path = "/api/huifu-merchant/status";
            // sync is forwarded unchanged in the body; this client does nothing else with it.
            var bodyObj = new { tenantId = identity.TenantId, entpInfoId = identity.EntpInfoId, sync };
            var body = JsonSerializer.SerializeToUtf8Bytes(bodyObj, JsonOptions);
            return PostSignedAsync<HuifuOnboardStatusResult>(path, body, identity);
        }

        /// <summary>拉取支付凭证（线上收款开通后）。</summary>
        public Task<HuifuPayCredentialsResult> GetPayCredentialsAsync(HuifuOnboardIdentity identity, string merchPublicKey)
        {
            var path = "/api/huifu-merchant/credentials";
            var bodyObj = new { tenantId = identity.TenantId, entpInfoId = identity.EntpInfoId, merchPublicKey = merchPublicKey ?? string.Empty };
            var body = JsonSerializer.SerializeToUtf8Bytes(bodyObj, JsonOptions);
            return PostSignedAsync<HuifuPayCredentialsResult>(path, body, identity);
        }

        private async Task<T> PostSignedAsync<T>(string path, byte[] body, HuifuOnboardIdentity identity)
        {
            // The signature is computed over the same byte array that is later sent as the
            // content. Re-serializing the body between signing and sending could produce different
            // bytes and break verification.
            var headers = RequestSigner.Sign("POST", path, null, body,
                identity.TenantId, identity.HmacKey, identity.HmacKeyVersion);

            using var client = HttpClientFactory.CreateClient();
            client.BaseAddress = new Uri(AdminBaseUrl);
            client.Timeout = TimeSpan.FromSeconds(60);

            using var content = new ByteArrayContent(body);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json") { CharSet = "utf-8" };

            using var req = new HttpRequestMessage(HttpMethod.Post, path) { Content = content };
            foreach (var kv in headers)
            {
                // TryAddWithoutValidation keeps the signing headers from being rejected by the
                // typed header parsers.
                req.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
            }

            HttpResponseMessage resp;
            try
            {
                // Only transport failures land here, such as refused connections, DNS errors or
                // the 60-second timeout. The original exception is logged and replaced with an
                // offline message.
                resp = await client.SendAsync(req);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "[HuifuOnboard] 请求 Admin 失败 path={Path}", path);
                throw new InvalidOperationException("无法连接云端管理服务（可能离线），请检查网络后重试。");
            }

            using (resp)
            {
                // The body is read before any status check so that it can be logged and searched
                // for an error message on failure.
                var raw = await resp.Content.ReadAsStringAsync();
                // A 404 is treated as a cloud deployment that lacks these routes and gets its own
                // message.
                if (resp.StatusCode == HttpStatusCode.NotFound)
                {
                    throw new InvalidOperationException("云端管理服务尚未更新（缺少线上收款开通接口），请先发布最新版云端 Admin 后再试。");
                }

                // 非 2xx：尝试解析 Admin 返回的 { Error } / { Message } 再抛出，避免用户只看到 HTTP 405/500 等泛化提示
                if (!resp.IsSuccessStatusCode)
                {
                    Logger.LogError("[HuifuOnboard] {Path} HTTP {Code}: {Body}", path, (int)resp.StatusCode, raw);
                    // For example, a 500 with the body {"message":"bad key"} throws "bad key". An
                    // HTML body yields nothing, so the message falls back to the HTTP status code.
                    var serverHint = TryExtractServerError(raw);
                    throw new InvalidOperationException(string.IsNullOrWhiteSpace(serverHint)
                        ? $"云端返回 HTTP {(int)resp.StatusCode}"
                        : serverHint);
                }

                // Deserialized from the string already read above, because the content stream has
                // been consumed.
                var wrapper = JsonSerializer.Deserialize<AdminApiResponse<T>>(raw, JsonOptions);
                if (wrapper == null)
                {
                    throw new InvalidOperationException("云端返回数据无法解析，请确认云端 Admin 版本。");
                }

                if (wrapper.Code != 200)
                {
                    throw new InvalidOperationException(string.IsNullOrWhiteSpace(wrapper.Error) ? "云端返回错误" : wrapper.Error);
                }

                return wrapper.Data!;
            }
        }

        /// <summary>
        /// 从 Admin 返回体中提取错误信息。
        /// </summary>
        private static string TryExtractServerError(string body)
        {
            // Names are tried in a fixed order: Error, error, Message, message, reason. The first
            // non-blank string value wins. Non-object JSON or a parse failure yields an empty
            // string.
            if (string.IsNullOrWhiteSpace(body)) return string.Empty;
            try
            {
                using var doc = JsonDocument.Parse(body);
                var root = doc.RootElement;
                if (root.ValueKind != JsonValueKind.Object) return string.Empty;
                foreach (var name in new[] { "Error", "error", "Message", "message", "reason" })
                {
                    if (root.TryGetProperty(name, out var el) && el.ValueKind == JsonValueKind.String)
                    {
                        var s = el.GetString();
                        if (!string.IsNullOrWhiteSpace(s)) return s;
                    }
                }
            }
            catch
            {
                // Admin 可能返回非 JSON 内容，忽略即可
            }
            return string.Empty;
        }

        /// <summary>
        /// Admin 统一返回结构：{ Code, Data, Error }。
        /// </summary>
        private class AdminApiResponse<T>
        {
            public int Code { get; set; }
            public string? Error { get; set; }
            public T? Data { get; set; }
        }
    }
}
