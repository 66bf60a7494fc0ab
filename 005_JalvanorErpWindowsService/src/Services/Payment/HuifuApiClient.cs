/*
 * Sends signed POST requests to the payment gateway and returns a checked result. PostAsync
 * canonicalizes the caller's data once, signs that string and embeds it unchanged in a hand-built
 * JSON body. It then sends the body through a named client from the factory, parses the reply and
 * verifies its signature with VerifyResponse before exposing the data object. After the argument
 * checks, every failure (signing, transport, HTTP status, empty body, parsing, missing data or
 * verification) comes back as a HuifuApiResponse with Error set rather than as an exception. The
 * client holds only the injected factory and logger, so calls share no mutable state.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Jalvanor.Erp.Models.Entites;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Jalvanor.Erp.Windows.Service.Services.Payment
{
    /// <summary>
    /// 汇付网关单次调用的结果：响应体已按汇付公钥验签并解析
    /// </summary>
    public class HuifuApiResponse
    {
        /// <summary>
        /// 业务数据体（resp_data 对象），失败时为 null
        /// </summary>
        public JObject Data { get; set; }

        /// <summary>
        /// 非空表示网络/签名/验签层面的失败，此时不应再解读 Data
        /// </summary>
        public string Error { get; set; } = string.Empty;

        /// <summary>
        /// Error defaults to empty, so a result that sets only Data counts as Ok, while any result
        /// that sets only Error has null Data and is not.
        /// </summary>
        public bool Ok => Data != null && string.IsNullOrEmpty(Error);
    }

    /// <summary>
    /// 汇付网关 POST 客户端：报文拼装 → RSA 签名 → HTTP 调用 → 响应验签。
    /// 仅做传输与密码学，不涉及任何业务入参与金额含义。
    /// 全程无状态，可被 DI 单例复用。
    /// </summary>
    public class HuifuApiClient
    {
        /// <summary>
        /// CreateClient is called with this name, so whatever handler or timeout setup is
        /// registered under the same name applies to every gateway call.
        /// </summary>
        public const string HttpClientName = "HuifuPay";

        private readonly IHttpClientFactory HttpClientFactory;
        private readonly ILogger<HuifuApiClient> Logger;

        public HuifuApiClient(IHttpClientFactory httpClientFactory, ILogger<HuifuApiClient> logger)
        {
            HttpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// 向汇付网关提交一笔请求。
        /// path 形如 "/v2/trade/payment/jspay"，拼在 GatewayUrl 之后。
        /// data 规范化后签名，字段名/类型须与汇付接口文档一致。
        /// </summary>
        public async Task<HuifuApiResponse> PostAsync(PayMerchantConfigEntity config, string path, System.Collections.Generic.IDictionary<string, object> data, string privateKey, CancellationToken cancellationToken = default)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // Trailing slashes are trimmed so that a configured "host/" joined with a path
            // starting with "/" does not produce a double slash; a blank setting falls back to the
            // built-in gateway.
            var gateway = string.IsNullOrWhiteSpace(config.GatewayUrl) ? "https://api.huifu.com" : config.GatewayUrl.TrimEnd('/');
            var url = gateway + path;

            // data 只做一次规范化：签名串与最终拼入请求的 JSON 必须是同一份字节，
            // 否则验签永远对不上
            string bizData;
            string sign;
            try
            {
                // Canonicalization and signing share one try block, so a bad private key or
                // unserializable value becomes an Error result instead of an exception.
                bizData = HuifuSignature.CanonicalizeData(data);
                sign = HuifuSignature.Sign(bizData, privateKey);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "[汇付支付] 请求签名失败 path={Path}", path);
                return new HuifuApiResponse { Error = "请求签名失败：" + ex.Message };
            }

            // bizData is appended raw rather than re-serialized, keeping the signed string
            // byte-for-byte in the body; the other three fields go through JsonQuote, producing
            // {"sys_id":"…","product_id":"…","data":{…},"sign":"…"}.
            var requestBody = new StringBuilder()
                .Append("{\"sys_id\":").Append(JsonQuote(config.SysId))
                .Append(",\"product_id\":").Append(JsonQuote(config.ProductId))
                .Append(",\"data\":").Append(bizData)
                .Append(",\"sign\":").Append(JsonQuote(sign))
                .Append('}')
                .ToString();

            // These two values only feed log lines and the optional header; a missing key yields
            // an empty string.
            var reqSeqId = data.TryGetValue("req_seq_id", out var seqVal) ? Convert.ToString(seqVal) : string.Empty;
            var huifuId = data.TryGetValue("huifu_id", out var idVal) ? Convert.ToString(idVal) : string.Empty;

            string responseBody;
            try
            {
                var client = HttpClientFactory.CreateClient(HttpClientName);
                using var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Content = new StringContent(requestBody, Encoding.UTF8, "application/json");
                // 技能来源标识
                request.Headers.TryAddWithoutValidation("jpt-x-skill-source", ResolveSkillSource(gateway));
                // The huifu_id header is sent only when data carries a non-empty huifu_id.
                if (!string.IsNullOrEmpty(huifuId))
                {
                    request.Headers.TryAddWithoutValidation("jpt-x-skill-huifu_id", huifuId);
                }

                using var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
                responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    Logger.LogWarning("[汇付支付] HTTP {Status} path={Path} req_seq_id={Seq}", (int)response.StatusCode, path, reqSeqId);
                    return new HuifuApiResponse { Error = $"网关返回 HTTP {(int)response.StatusCode}" };
                }
            }
            catch (TaskCanceledException)
            {
                Logger.LogWarning("[汇付支付] 请求超时 path={Path} req_seq_id={Seq}", path, reqSeqId);
                return new HuifuApiResponse { Error = "网络超时，支付结果未知" };
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "[汇付支付] 请求异常 path={Path} req_seq_id={Seq}", path, reqSeqId);
                return new HuifuApiResponse { Error = "网络异常：" + ex.Message };
            }

            if (string.IsNullOrWhiteSpace(responseBody))
            {
                return new HuifuApiResponse { Error = "网关返回空响应" };
            }

            JObject envelope;
            try
            {
                envelope = HuifuSignature.ParseResponse(responseBody);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "[汇付支付] 响应解析失败 path={Path} req_seq_id={Seq}", path, reqSeqId);
                return new HuifuApiResponse { Error = "网关响应无法解析" };
            }

            // If data is absent or not a JSON object, resp_desc becomes the error text when it is
            // non-blank; otherwise a generic message is used.
            var respData = envelope["data"] as JObject;
            if (respData == null)
            {
                var desc = Convert.ToString(envelope["resp_desc"]);
                Logger.LogWarning("[汇付支付] 响应缺少 data path={Path} req_seq_id={Seq} desc={Desc}", path, reqSeqId, desc);
                return new HuifuApiResponse { Error = string.IsNullOrWhiteSpace(desc) ? "网关响应缺少业务数据" : desc };
            }

            // A missing sign field converts to an empty string, which VerifyResponse rejects, so
            // an unsigned reply never yields Data.
            var respSign = Convert.ToString(envelope["sign"]);
            if (!VerifyResponse(responseBody, respData, respSign, config.HuifuPublicKey))
            {
                Logger.LogError("[汇付支付] 响应验签失败 path={Path} req_seq_id={Seq}", path, reqSeqId);
                return new HuifuApiResponse { Error = "响应验签失败，请核对汇付公钥配置" };
            }

            Logger.LogInformation("[汇付支付] {Path} req_seq_id={Seq} resp_code={Code} trans_stat={Stat}", path, reqSeqId, Convert.ToString(respData["resp_code"]), Convert.ToString(respData["trans_stat"]));
            return new HuifuApiResponse { Data = respData };
        }

        /// <summary>
        /// 响应验签：优先按原始 data 段验签，
        /// 失败再回退到规范化后的验签
        /// </summary>
        private static bool VerifyResponse(string responseBody, JObject respData, string sign, string publicKey)
        {
            // An empty signature fails at once, before any key work is done.
            if (string.IsNullOrWhiteSpace(sign))
            {
                return false;
            }

            // The data segment cut from the raw body is tried first, because it is exactly what
            // the gateway signed; an empty or null extraction skips straight to the fallback.
            var raw = HuifuSignature.ExtractRawDataSegment(responseBody);
            if (!string.IsNullOrEmpty(raw) && HuifuSignature.Verify(raw, sign, publicKey))
            {
                return true;
            }

            // As a fallback, the parsed object is canonicalized and checked against the same
            // signature and key.
            var canonical = HuifuSignature.CanonicalizeToken(respData);
            return HuifuSignature.Verify(canonical, sign, publicKey);
        }

        /// <summary>
        /// 本地网关使用沙箱技能标识
        /// </summary>
        private static string ResolveSkillSource(string gateway)
        {
            // The check is a case-insensitive substring match on the gateway, so any URL
            // containing either text, in the host or elsewhere, gets the first identifier.
            if (gateway.IndexOf("127.0.0.1", StringComparison.OrdinalIgnoreCase) >= 0
                || gateway.IndexOf("localhost", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return "hfps/1.3.1;sandbox/1.0.1";
            }

            return "hfps/1.3.3";
        }

        private static string JsonQuote(string value)
        {
            // Null becomes an empty string, and JsonConvert.ToString escapes the value and wraps
            // it in quotes, so a"b becomes "a\"b".
            return JsonConvert.ToString(value ?? string.Empty);
        }
    }
}
