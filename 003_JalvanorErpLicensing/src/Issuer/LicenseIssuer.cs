/*
 * Turns a LicenseClaims object into a signed RS256 token string, using an RSA private key that the
 * constructor imports once from PEM. The key id goes into the header so a verifier can choose the
 * matching public key. Sign copies the registered claims and the license fields into the payload
 * under fixed snake_case names, and LicenseVerifier reads them back under the same names.
 * BuildClaims fills a LicenseClaims with a fresh id, with issue and not-before times set to now,
 * with an expiry durationDays later, and with the issuer and audience constants that the verifier
 * checks.
 */
using Jalvanor.Erp.Licensing.Claims;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;

namespace Jalvanor.Erp.Licensing.Issuer;

/// <summary>
/// License 签发器 (服务端使用)。把业务字段装配成 JWS。
/// </summary>
public class LicenseIssuer
{
    /// <summary>
    /// Imported in the constructor and kept for the issuer's whole lifetime; every Sign call wraps
    /// this same key.
    /// </summary>
    private readonly RSA _privateKey;
    private readonly string _kid;

    /// <summary>
    /// LicenseVerifier accepts a token only when iss and aud equal these two values exactly. Claims
    /// built by hand with other values will sign without error and then fail verification.
    /// </summary>
    public const string IssuerName = "admin.license-vendor.example";
    public const string ClientAudience = "license-vendor-client";

    public LicenseIssuer(string privateKeyPem, string kid)
    {
        if (string.IsNullOrWhiteSpace(privateKeyPem)) throw new ArgumentException("privateKeyPem 不能为空", nameof(privateKeyPem));
        if (string.IsNullOrWhiteSpace(kid)) throw new ArgumentException("kid 不能为空", nameof(kid));

        _privateKey = RSA.Create();
        // A PEM string that holds no usable RSA key makes the constructor throw, so an issuer
        // can't be created without a key.
        _privateKey.ImportFromPem(privateKeyPem.AsSpan());
        _kid = kid;
    }

    /// <summary>
    /// 签发 License。
    /// </summary>
    public string Sign(LicenseClaims claims)
    {
        if (claims == null) throw new ArgumentNullException(nameof(claims));

        var rsaKey = new RsaSecurityKey(_privateKey) { KeyId = _kid };
        var signingCredentials = new SigningCredentials(rsaKey, SecurityAlgorithms.RsaSha256);

        // The signing credentials set alg to RS256. typ and kid are then set explicitly, and kid
        // is what the verifier uses to look up the public key.
        var header = new JwtHeader(signingCredentials)
        {
            ["typ"] = "LIC+JWT",
            ["kid"] = _kid
        };

        // Values are written as given: Features becomes a JSON array, and a null MachineName is
        // written as null. A missing or renamed key here reads back as empty or 0 on the verifying
        // side.
        var payload = new JwtPayload
        {
            { "iss", claims.Issuer },
            { "sub", claims.Subject },
            { "aud", claims.Audience },
            { "jti", claims.JwtId },
            { "iat", claims.IssuedAt },
            { "nbf", claims.NotBefore },
            { "exp", claims.ExpiresAt },

            { "tenant_id", claims.TenantId },
            { "entp_id", claims.EntpInfoId },
            { "entp_name", claims.EntpName },
            { "customer_id", claims.CustomerId },
            { "product_id", claims.ProductId },
            { "product_name", claims.ProductName },
            { "features", claims.Features },
            { "max_users", claims.MaxUsers },
            { "device_binding", claims.DeviceBindingMode },
            { "device_fingerprint", claims.DeviceFingerprint },
            { "machine_name", claims.MachineName },
            { "offline_grace_days", claims.OfflineGraceDays },
            { "activation_code", claims.ActivationCode }
        };

        var token = new JwtSecurityToken(header, payload);
        // WriteToken signs header.payload with the private key and returns the three base64url
        // segments.
        return new JwtSecurityTokenHandler().WriteToken(token);
    }

    /// <summary>快捷构建 LicenseClaims（只是便利方法，可自行构造）。</summary>
    public static LicenseClaims BuildClaims(
        string tenantId,
        string entpInfoId,
        string entpName,
        string customerId,
        string productId,
        string productName,
        List<string> features,
        int maxUsers,
        string deviceFingerprint,
        string? machineName,
        string deviceBindingMode,
        int offlineGraceDays,
        int durationDays,
        string activationCode)
    {
        var now = DateTimeOffset.UtcNow;
        // With durationDays = 365 the expiry is exactly 365 days after issue. A value of zero or
        // less yields a license that the verifier already reports as Expired.
        var expires = now.AddDays(durationDays);

        return new LicenseClaims
        {
            Issuer = IssuerName,
            Subject = tenantId,
            Audience = ClientAudience,
            JwtId = Guid.NewGuid().ToString("N"),
            IssuedAt = now.ToUnixTimeSeconds(),
            NotBefore = now.ToUnixTimeSeconds(),
            ExpiresAt = expires.ToUnixTimeSeconds(),

            TenantId = tenantId,
            EntpInfoId = entpInfoId,
            EntpName = entpName,
            CustomerId = customerId,
            ProductId = productId,
            ProductName = productName,
            Features = features ?? new List<string>(),
            MaxUsers = maxUsers,
            DeviceFingerprint = deviceFingerprint,
            MachineName = machineName,
            DeviceBindingMode = deviceBindingMode,
            OfflineGraceDays = offlineGraceDays,
            ActivationCode = activationCode
        };
    }
}
