/*
 * JSON shapes for a revocation list: each entry names a revoked license by its jti and tenant,
 * with the time and the reason, and a bundle holds the entries together with a generation time and
 * a Base64 digest.
 */
using System.Text.Json.Serialization;

namespace Jalvanor.Erp.Licensing.Revocation;

/// <summary>吊销名单条目。</summary>
public class CrlEntry
{
    /// <summary>License 的 jti (唯一 ID)。</summary>
    [JsonPropertyName("jti")]
    public string Jti { get; set; } = string.Empty;

    /// <summary>tenant_id。</summary>
    [JsonPropertyName("tenantId")]
    public string TenantId { get; set; } = string.Empty;

    /// <summary>吊销时间 (UTC)。</summary>
    [JsonPropertyName("revokedAt")]
    public DateTime RevokedAt { get; set; }

    /// <summary>吊销原因。</summary>
    [JsonPropertyName("reason")]
    public string Reason { get; set; } = string.Empty;
}

/// <summary>吊销名单包。</summary>
public class CrlBundle
{
    /// <summary>
    /// Missing "entries" deserializes to an empty list. GeneratedAt defaults to the current UTC
    /// time when the JSON omits it.
    /// </summary>
    [JsonPropertyName("entries")]
    public List<CrlEntry> Entries { get; set; } = new();

    /// <summary>生成时间 (UTC)。</summary>
    [JsonPropertyName("generatedAt")]
    public DateTime GeneratedAt { get; set; } = DateTime.UtcNow;

    /// <summary>签名摘要(Base64)。</summary>
    [JsonPropertyName("digest")]
    public string Digest { get; set; } = string.Empty;
}
