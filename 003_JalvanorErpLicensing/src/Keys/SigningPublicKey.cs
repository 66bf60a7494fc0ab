/*
 * JSON shapes for publishing license-signing public keys: each record carries a key id, algorithm,
 * PEM text, status and validity window, and a bundle groups several records so keys for different
 * kid values can exist side by side.
 */
using System.Text.Json.Serialization;

namespace Jalvanor.Erp.Licensing.Keys;

/// <summary>签名公钥记录。支持多密钥版本并存（按 kid 索引）。</summary>
public class SigningPublicKey
{
    /// <summary>密钥的版本标识。</summary>
    [JsonPropertyName("kid")]
    public string Kid { get; set; } = string.Empty;

    /// <summary>算法类型，默认 "RS256"。</summary>
    [JsonPropertyName("alg")]
    public string Algorithm { get; set; } = "RS256";

    /// <summary>PEM 编码的公钥。</summary>
    [JsonPropertyName("pem")]
    public string Pem { get; set; } = string.Empty;

    /// <summary>状态，默认 active。</summary>
    [JsonPropertyName("status")]
    public string Status { get; set; } = "active";

    /// <summary>生效时间。</summary>
    [JsonPropertyName("validFrom")]
    public DateTime ValidFrom { get; set; }

    /// <summary>失效时间 (可为 null 永不过期)。</summary>
    [JsonPropertyName("validUntil")]
    public DateTime? ValidUntil { get; set; }
}

/// <summary>包含多把密钥的公钥包。</summary>
public class SigningPublicKeyBundle
{
    /// <summary>
    /// A document without a "keys" property deserializes to an empty list, not null.
    /// </summary>
    [JsonPropertyName("keys")]
    public List<SigningPublicKey> Keys { get; set; } = new();
}
