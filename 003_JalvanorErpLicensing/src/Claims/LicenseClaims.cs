namespace Jalvanor.Erp.Licensing.Claims;

/// <summary>
/// License JWS 的有效载荷。LicenseIssuer 写入、LicenseVerifier 读出；JWT 中的键名见两者。
/// </summary>
public class LicenseClaims
{
    /// <summary>iss</summary>
    public string Issuer { get; set; } = string.Empty;

    /// <summary>sub (tenant_id)</summary>
    public string Subject { get; set; } = string.Empty;

    /// <summary>aud</summary>
    public string Audience { get; set; } = string.Empty;

    /// <summary>jti，吊销检查按它查。</summary>
    public string JwtId { get; set; } = string.Empty;

    /// <summary>iat (Unix 秒)</summary>
    public long IssuedAt { get; set; }

    /// <summary>nbf (Unix 秒)</summary>
    public long NotBefore { get; set; }

    /// <summary>exp (Unix 秒)</summary>
    public long ExpiresAt { get; set; }

    /// <summary>tenant_id</summary>
    public string TenantId { get; set; } = string.Empty;

    /// <summary>entp_id</summary>
    public string EntpInfoId { get; set; } = string.Empty;

    /// <summary>entp_name</summary>
    public string EntpName { get; set; } = string.Empty;

    /// <summary>customer_id</summary>
    public string CustomerId { get; set; } = string.Empty;

    /// <summary>product_id</summary>
    public string ProductId { get; set; } = string.Empty;

    /// <summary>product_name</summary>
    public string ProductName { get; set; } = string.Empty;

    /// <summary>features[]</summary>
    public List<string> Features { get; set; } = new();

    /// <summary>max_users</summary>
    public int MaxUsers { get; set; }

    /// <summary>device_binding ("strict" 时校验机器指纹)</summary>
    public string DeviceBindingMode { get; set; } = string.Empty;

    /// <summary>device_fingerprint</summary>
    public string DeviceFingerprint { get; set; } = string.Empty;

    /// <summary>machine_name</summary>
    public string? MachineName { get; set; }

    /// <summary>offline_grace_days (0 = 不限离线天数)</summary>
    public int OfflineGraceDays { get; set; }

    /// <summary>activation_code ("__TRIAL__" = 试用)</summary>
    public string ActivationCode { get; set; } = string.Empty;
}
