/*
 * Holds the settings bound from the Security configuration section. The master Enabled flag
 * defaults to false while each sub-section's Enabled defaults to true. So with no configuration
 * nothing is added, and turning on the master switch alone enables headers, rate limiting and
 * access control with the defaults below.
 */
namespace Jalvanor.Erp.Windows.Service.Security;

public class SecurityHardeningOptions
{
    public const string SectionName = "Security";

    public bool Enabled { get; set; }

    public SecurityHeadersOptions Headers { get; set; } = new();

    public RateLimitOptions RateLimit { get; set; } = new();

    public EndpointAccessOptions EndpointAccess { get; set; } = new();
}

public class SecurityHeadersOptions
{
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Thirty days in seconds, sent only when EnableHsts is true, which it is not by default.
    /// </summary>
    public int HstsMaxAgeSeconds { get; set; } = 2592000;

    public bool EnableHsts { get; set; }

    public string ContentSecurityPolicy { get; set; } = string.Empty;

    public string FrameAncestors { get; set; } = string.Empty;
}

public class RateLimitOptions
{
    public bool Enabled { get; set; } = true;

    public int PermitLimit { get; set; } = 300;

    public int WindowSeconds { get; set; } = 60;

    public int LoginPermitLimit { get; set; } = 10;

    public int LoginWindowSeconds { get; set; } = 60;

    /// <summary>
    /// Matched as case-insensitive prefixes, so a path such as /api/auth/login/extra also uses the
    /// login limit.
    /// </summary>
    public string[] LoginPaths { get; set; } = {
        "/api/auth/login",
        "/api/auth/pin-login",
        "/api/auth/totp-login",
        "/api/mobile/auth/login",
        "/api/mobile/auth/bind-device"
    };
}

public class EndpointAccessOptions
{
    public bool Enabled { get; set; } = true;

    public EndpointAccessRule[] Rules { get; set; } = Array.Empty<EndpointAccessRule>();
}

public class EndpointAccessRule
{
    public string PathPrefix { get; set; } = string.Empty;

    public string Policy { get; set; } = string.Empty;
}
