/*
 * Produces the single string that RequestSigner and RequestSignatureValidator both hash with
 * HMAC-SHA256. Client and server compute it independently, so any change to how method, path,
 * query or body is normalized breaks verification between builds that differ.
 */
using System.Security.Cryptography;
using System.Text;

namespace Jalvanor.Erp.Licensing.Signing;

/// <summary>
/// 请求规范化器。产出 Client↔Server 必须逐字节一致的 signingInput。
///
/// 规范:
///   method   = upper(方法)
///   path     = trim + 去尾部斜杠
///   query    = 按 key 字典序排序、key=value 重组 (query 空则为空串)
///   signingInput =
///       method + "\n" +
///       path   + "\n" +
///       query  + "\n" +
///       timestampMs + "\n" +
///       nonce + "\n" +
///       sha256(body).toHex()
///
/// 注意: 不签 header; 路径、查询、时间、nonce、体
/// 都在这一步明确绑定。
/// </summary>
public static class SignatureCanonicalizer
{
    /// <summary>
    /// The nonce and timestamp are inserted verbatim, with no normalization.
    /// </summary>
    public static string Build(
        string method,
        string path,
        string query,
        long timestampMs,
        string nonce,
        byte[]? body)
    {
        var sb = new StringBuilder();
        // Upper-casing makes "get" and "GET" sign identically.
        sb.Append(method.ToUpperInvariant()).Append('\n');
        sb.Append(NormalizePath(path)).Append('\n');
        sb.Append(NormalizeQuery(query)).Append('\n');
        sb.Append(timestampMs).Append('\n');
        sb.Append(nonce).Append('\n');
        // Null and empty bodies both hash the empty input, so they are interchangeable for
        // signing.
        sb.Append(Sha256Hex(body ?? Array.Empty<byte>()));
        return sb.ToString();
    }

    /// <summary>路径规范化：去首尾空白、补前导 '/'、去尾部 '/'（根路径保留）。</summary>
    public static string NormalizePath(string path)
    {
        // Example: " api/lic/ " is trimmed to "api/lic/", gets a leading slash to become
        // "/api/lic/", and loses the trailing slash to end as "/api/lic". TrimEnd strips every
        // trailing slash, not just one.
        if (string.IsNullOrEmpty(path)) return "/";
        path = path.Trim();
        if (!path.StartsWith('/')) path = "/" + path;
        if (path.Length > 1 && path.EndsWith('/')) path = path.TrimEnd('/');
        return path;
    }

    /// <summary>查询字符串规范化：按 key 字典序排序后重组。</summary>
    public static string NormalizeQuery(string query)
    {
        if (string.IsNullOrEmpty(query)) return string.Empty;
        // Only one leading '?' is removed. A query that is just "?" ends up empty.
        if (query.StartsWith('?')) query = query[1..];
        if (string.IsNullOrEmpty(query)) return string.Empty;

        // Empty segments from "&&" are dropped. Each pair splits at its first '=', so "a=b=c"
        // yields key "a" and value "b=c". No URL decoding happens, so percent-encoding must match
        // byte for byte.
        var pairs = query.Split('&', StringSplitOptions.RemoveEmptyEntries)
            .Select(p =>
            {
                var idx = p.IndexOf('=');
                return idx >= 0 ? (p[..idx], p[(idx + 1)..]) : (p, "");
            })
            .OrderBy(kv => kv.Item1, StringComparer.Ordinal)
            .ThenBy(kv => kv.Item2, StringComparer.Ordinal)
            .Select(kv => string.IsNullOrEmpty(kv.Item2) ? kv.Item1 : $"{kv.Item1}={kv.Item2}");

        return string.Join("&", pairs);
    }

    /// <summary>SHA256 十六进制小写字符串。</summary>
    public static string Sha256Hex(byte[] data)
    {
        var hash = SHA256.HashData(data);
        var sb = new StringBuilder(hash.Length * 2);
        // Lowercase two-digit hex, 64 characters for SHA-256.
        foreach (var b in hash) sb.Append(b.ToString("x2"));
        return sb.ToString();
    }
}
