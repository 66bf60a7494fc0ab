/*
 * Checks an HMAC-signed HTTP request on the server. The headers are read through a getter supplied
 * by the caller, so the class has no dependency on any web framework. Missing headers and a
 * malformed or stale timestamp are rejected before any key lookup. The tenant key is then fetched
 * through the resolveHmacKey callback, the signing string is rebuilt with
 * SignatureCanonicalizer.Build, exactly as RequestSigner.Sign does, and the resulting HMAC is
 * compared in constant time. Nonces are not stored here: the result only hands the tenant and
 * nonce back to the caller.
 */
using System.Security.Cryptography;
using System.Text;

namespace Jalvanor.Erp.Licensing.Signing;

/// <summary>
/// 请求签名校验器（服务端用）。
/// 校验流程：
///   1) 时间戳窗口检查（±5 分钟）
///   2) 通过 <c>resolveHmacKey(tenantId, keyVersion)</c> 解析租户 HMAC 密钥
///   3) 基于规范化请求构造 signingInput，对比客户端签名
///   4) 返回 (Tenant, Nonce) 供上层做 nonce 去重
/// </summary>
public class RequestSignatureValidator
{
    /// <summary>客户端时间偏移上限（双向 ±5min）。</summary>
    public static readonly TimeSpan MaxClockSkew = TimeSpan.FromMinutes(5);

    /// <summary>校验结果。</summary>
    public sealed class ValidationResult
    {
        /// <summary>错误分类。<see cref="ValidationError.Ok"/> 表示校验通过。</summary>
        public ValidationError Error { get; init; }

        /// <summary>带人类可读原因的简述 (for logs)。</summary>
        public string Reason { get; init; } = string.Empty;

        /// <summary>Unix 毫秒时间戳。</summary>
        public long TimestampMs { get; init; }

        /// <summary>成功提取的 nonce (上层需写库做去重)。</summary>
        public string Nonce { get; init; } = string.Empty;

        /// <summary>成功提取的 tenantId。</summary>
        public string TenantId { get; init; } = string.Empty;

        /// <summary>是否通过校验。</summary>
        public bool IsValid => Error == ValidationError.Ok;
    }

    /// <summary>校验错误枚举。</summary>
    public enum ValidationError
    {
        /// <summary>校验通过。</summary>
        Ok,

        /// <summary>缺少必要签名头。</summary>
        MissingHeader,

        /// <summary>时间戳格式错误。</summary>
        InvalidTimestamp,

        /// <summary>时间戳与服务器时间偏差超过允许窗口。</summary>
        TimestampOutOfRange,

        /// <summary>签名不匹配或租户密钥未知。</summary>
        SignatureMismatch
    }

    /// <summary>校验请求签名。</summary>
    /// <param name="method">HTTP 方法（大小写不敏感）。</param>
    /// <param name="path">请求路径，自动归一化。</param>
    /// <param name="query">查询字符串（可空）。</param>
    /// <param name="body">请求体原始字节（null/空按空字节处理）。</param>
    /// <param name="getHeader">按 header 名取字符串的函数，允许返回 null。</param>
    /// <param name="resolveHmacKey">租户 HMAC 密钥解析函数。</param>
    public ValidationResult Validate(
        string method,
        string path,
        string query,
        byte[]? body,
        Func<string, string?> getHeader,
        Func<string, int, byte[]?> resolveHmacKey)
    {
        // Header names must match the ones RequestSigner emits, character for character.
        var tenant = getHeader("X-Jalvanor-Tenant");
        var tsStr = getHeader("X-Jalvanor-Timestamp");
        var nonce = getHeader("X-Jalvanor-Nonce");
        var kvStr = getHeader("X-Jalvanor-KeyVersion");
        var sigB64 = getHeader("X-Jalvanor-Signature");

        // The key version is not required: only tenant, timestamp, nonce and signature count as
        // missing headers.
        if (string.IsNullOrWhiteSpace(tenant) || string.IsNullOrWhiteSpace(tsStr) || string.IsNullOrWhiteSpace(nonce) || string.IsNullOrWhiteSpace(sigB64))
            return new ValidationResult { Error = ValidationError.MissingHeader, Reason = "缺少签名头 (tenant/timestamp/nonce/signature)" };

        // The timestamp must be a plain integer count of Unix milliseconds. A value such as
        // "1.7e12" fails here.
        if (!long.TryParse(tsStr, out var ts))
            return new ValidationResult { Error = ValidationError.InvalidTimestamp, Reason = "timestamp 格式无效" };

        // A missing or non-numeric version falls back to 1. Any parsed value, including the 0 that
        // activation requests carry, goes unchanged to resolveHmacKey.
        var keyVersion = int.TryParse(kvStr ?? "1", out var kv) ? kv : 1;

        // The window is inclusive. With a server clock of 1,700,000,300,000 ms, a timestamp of
        // 1,700,000,000,000 gives a skew of 300,000, which passes. A skew of 300,001 fails, in
        // either direction.
        var skew = Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - ts);
        if (skew > (long)MaxClockSkew.TotalMilliseconds)
        {
            // The parsed timestamp, tenant and nonce are returned even on rejection, so the caller
            // can log them.
            return new ValidationResult
            {
                Error = ValidationError.TimestampOutOfRange,
                Reason = $"请求时间戳偏移 {skew / 1000}s 超过允许值 {MaxClockSkew.TotalSeconds}s",
                TimestampMs = ts,
                TenantId = tenant,
                Nonce = nonce
            };
        }

        // The callback may return null or an empty array. Both are reported under the same
        // SignatureMismatch category as a wrong signature.
        var key = resolveHmacKey(tenant, keyVersion);
        if (key == null || key.Length == 0)
            return new ValidationResult { Error = ValidationError.SignatureMismatch, Reason = "租户密钥未知" };

        // A null query is treated as empty, the same substitution the signer makes, so the two
        // signing strings can line up.
        var input = SignatureCanonicalizer.Build(method, path, query ?? string.Empty, ts, nonce, body);
        var expected = RequestSigner.ComputeHmacSha256Base64(key, input);

        // The comparison is on the Base64 text, so a signature must match the encoding
        // RequestSigner produces exactly. Equivalent bytes in another encoding are rejected.
        if (!FixedTimeEquals(expected, sigB64))
            return new ValidationResult { Error = ValidationError.SignatureMismatch, Reason = "签名不匹配", TimestampMs = ts, Nonce = nonce, TenantId = tenant };

        return new ValidationResult { Error = ValidationError.Ok, Reason = "OK", TimestampMs = ts, Nonce = nonce, TenantId = tenant };
    }

    /// <summary>
    /// Compares the UTF-8 bytes of the two strings. The only thing that can exit early is a
    /// difference in length.
    /// </summary>
    private static bool FixedTimeEquals(string a, string b)
    {
        var bytesA = Encoding.UTF8.GetBytes(a);
        var bytesB = Encoding.UTF8.GetBytes(b);
        // Same-length inputs fall through to CryptographicOperations.FixedTimeEquals, whose run
        // time does not depend on where the bytes differ.
        if (bytesA.Length != bytesB.Length) return false;
        return CryptographicOperations.FixedTimeEquals(bytesA, bytesB);
    }
}
