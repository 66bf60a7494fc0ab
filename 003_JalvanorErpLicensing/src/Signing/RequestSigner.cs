using System.Security.Cryptography;
using System.Text;

namespace Jalvanor.Erp.Licensing.Signing;

/// <summary>
/// 请求签名器（客户端用）。
/// 
/// 产出的 5 个 Header：
///   X-Jalvanor-Tenant      : tenant_id
///   X-Jalvanor-Timestamp   : Unix 毫秒时间戳 (±5min 窗口)
///   X-Jalvanor-Nonce       : 16 字节随机 base64
///   X-Jalvanor-KeyVersion  : 密钥版本号
///   X-Jalvanor-Signature   : HMAC-SHA256(key, signingInput) 的 base64
///
/// 激活模式额外产出：
///   X-Jalvanor-Activation-Mode : 1
/// </summary>
public class RequestSigner
{
    /// <summary>按给定密钥签名请求。</summary>
    /// <param name="method">HTTP 方法，大小写不敏感（内部统一为大写）。</param>
    /// <param name="path">请求路径，自动归一化。</param>
    /// <param name="query">查询字符串（不含 ?）。可空。</param>
    /// <param name="body">请求体原始字节（可传 null）。</param>
    /// <param name="tenantId">租户 ID。</param>
    /// <param name="hmacKey">已衍生的 HMAC 密钥。</param>
    /// <param name="keyVersion">密钥版本号(必须与衍生时一致)。</param>
    public static IReadOnlyDictionary<string, string> Sign(
        string method,
        string path,
        string query,
        byte[]? body,
        string tenantId,
        byte[] hmacKey,
        int keyVersion)
    {
        // Inputs are checked up front so a bad call throws rather than producing headers the
        // server can never verify.
        if (string.IsNullOrWhiteSpace(tenantId)) throw new ArgumentException("tenantId 不能为空", nameof(tenantId));
        if (hmacKey == null || hmacKey.Length == 0) throw new ArgumentException("hmacKey 不能为空", nameof(hmacKey));

        // Timestamp is taken at signing time; headers must be sent within five minutes or the
        // server rejects them.
        var ts = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var nonce = GenerateNonce();

        var input = SignatureCanonicalizer.Build(method, path, query ?? string.Empty, ts, nonce, body);
        var sigBase64 = ComputeHmacSha256Base64(hmacKey, input);

        return new Dictionary<string, string>
        {
            { "X-Jalvanor-Tenant", tenantId },
            { "X-Jalvanor-Timestamp", ts.ToString() },
            { "X-Jalvanor-Nonce", nonce },
            { "X-Jalvanor-KeyVersion", keyVersion.ToString() },
            { "X-Jalvanor-Signature", sigBase64 }
        };
    }

    /// <summary>
    /// 激活模式：从激活码本地 HKDF 出密钥，不需要先拥有租户签名密钥。
    /// </summary>
    public static IReadOnlyDictionary<string, string> SignActivationRequest(
        string method,
        string path,
        string query,
        byte[]? body,
        string tenantId,
        string activationCode)
    {
        // The key comes only from the activation code, so the server must derive the same key from
        // the same code to verify.
        var key = Jalvanor.Erp.Licensing.Crypto.HkdfKeyDerivation.DeriveActivationRequestKey(activationCode);
        // Key version 0 is passed explicitly to mark an activation-derived key.
        var headers = new Dictionary<string, string>(Sign(method, path, query, body, tenantId, key, 0))
        {
            { "X-Jalvanor-Activation-Mode", "1" }
        };
        return headers;
    }

    /// <summary>计算 HMAC-SHA256 并返回 Base64。供签名方与校验方共用。</summary>
    public static string ComputeHmacSha256Base64(byte[] key, string message)
    {
        // HMAC over the UTF-8 bytes of the canonical string; the output is always 32 bytes, giving
        // 44 Base64 characters.
        using var hmac = new HMACSHA256(key);
        var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(message));
        return Convert.ToBase64String(hash);
    }

    /// <summary>生成 16 字节随机 nonce 的 base64 表示。</summary>
    public static string GenerateNonce()
    {
        // Sixteen random bytes encode to a 24-character Base64 string ending in "==".
        Span<byte> buffer = stackalloc byte[16];
        RandomNumberGenerator.Fill(buffer);
        return Convert.ToBase64String(buffer.ToArray());
    }
}
