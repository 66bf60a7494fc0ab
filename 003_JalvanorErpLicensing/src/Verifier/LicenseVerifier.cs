/*
 * Checks a license token entirely offline. The token is first parsed unverified to read its kid.
 * That kid selects a public key from the injected provider, and the token's RS256 signature,
 * issuer and audience are verified against the LicenseIssuer constants, with lifetime checks
 * turned off. The claims are then extracted and checked in a fixed order: not-before, expiry,
 * tenant (compared case-insensitively), strict device binding, revocation by jti, offline grace,
 * and the expiring-soon warning. The first failing check decides the status, so an expired license
 * for another tenant is reported as Expired, not TenantMismatch.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Cryptography;
using Jalvanor.Erp.Licensing.Claims;
using Jalvanor.Erp.Licensing.Issuer;
using Jalvanor.Erp.Licensing.Keys;
using Microsoft.IdentityModel.Tokens;

namespace Jalvanor.Erp.Licensing.Verifier;

/// <summary>
/// License 校验引擎。纯本地逻辑，无网络依赖。
/// 宿主提供 IPublicKeyProvider + IRevocationChecker 实现。
/// </summary>
public class LicenseVerifier
{
    /// <summary>
    /// Both collaborators are supplied by the host. The revocation checker is consulted only after
    /// the tenant and device checks have passed.
    /// </summary>
    private readonly IPublicKeyProvider _publicKeyProvider;
    private readonly IRevocationChecker _revocationChecker;

    public LicenseVerifier(IPublicKeyProvider publicKeyProvider, IRevocationChecker revocationChecker)
    {
        _publicKeyProvider = publicKeyProvider;
        _revocationChecker = revocationChecker;
    }

    /// <summary>
    /// 校验一个 License JWS。
    /// </summary>
    /// <param name="licenseJws">Base64url 编码的 JWS</param>
    /// <param name="expectedTenantId">必须与 License 中 tenant_id 一致</param>
    /// <param name="currentDeviceFingerprint">当前机器指纹 (strict 模式需匹配)</param>
    /// <param name="lastSeenOnline">客户端本地记录的最近联网时间 (null=从未联网)</param>
    public LicenseValidationResult Validate(
        string licenseJws,
        string expectedTenantId,
        string currentDeviceFingerprint,
        DateTime? lastSeenOnline)
    {
        // An absent license gets its own NotActivated status, kept distinct from a corrupt one.
        if (string.IsNullOrWhiteSpace(licenseJws))
            return LicenseValidationResult.Fail(LicenseValidationStatus.NotActivated, "本地无 License，请先激活。");

        // 1) 读取 header 里的 kid (允许多密钥并行轮换)
        JwtSecurityToken parsedToken;
        try
        {
            // ReadJwtToken only decodes the token. Its claims are relied on later only because
            // ValidateToken below succeeds on the same string.
            parsedToken = new JwtSecurityTokenHandler().ReadJwtToken(licenseJws);
        }
        catch (Exception ex)
        {
            // Any parse failure, whatever its exception type, is reported as SignatureInvalid.
            return LicenseValidationResult.Fail(LicenseValidationStatus.SignatureInvalid, $"License 格式损坏: {ex.Message}");
        }

        // The kid chooses among several published keys, which lets keys be rotated without
        // reissuing every license at once.
        var kid = parsedToken.Header.Kid;
        if (string.IsNullOrWhiteSpace(kid))
            return LicenseValidationResult.Fail(LicenseValidationStatus.SignatureInvalid, "License header 缺少 kid。");

        // An unknown kid and a record with empty PEM text both yield UnknownKeyId.
        var publicKey = _publicKeyProvider.TryGet(kid);
        if (publicKey == null || string.IsNullOrWhiteSpace(publicKey.Pem))
            return LicenseValidationResult.Fail(LicenseValidationStatus.UnknownKeyId, $"未知的签名密钥版本 (kid={kid})，请检查是否需要同步公钥列表。");

        // 2) 验签 (验签名、issuer 和 audience, 不验 exp)
        RsaSecurityKey rsaKey;
        try
        {
            // A new RSA instance is built from the PEM on each call. PEM text that fails to import
            // is reported as UnknownKeyId, not SignatureInvalid.
            var rsa = RSA.Create();
            rsa.ImportFromPem(publicKey.Pem.AsSpan());
            rsaKey = new RsaSecurityKey(rsa) { KeyId = publicKey.Kid };
        }
        catch (Exception ex)
        {
            return LicenseValidationResult.Fail(LicenseValidationStatus.UnknownKeyId, $"公钥解析失败: {ex.Message}");
        }

        // Lifetime validation is off so that an expired but genuine token still passes this step
        // and reaches the Expired branch with its claims. The 5-minute allowance for nbf is
        // applied by hand further down.
        var tokenValidationParameters = new TokenValidationParameters
        {
            ValidateIssuer = true,
            ValidIssuer = LicenseIssuer.IssuerName,
            ValidateAudience = true,
            ValidAudience = LicenseIssuer.ClientAudience,
            ValidateLifetime = false, // 有效期逻辑由下方处理
            ValidateIssuerSigningKey = true,
            IssuerSigningKey = rsaKey,
            ClockSkew = TimeSpan.FromMinutes(5)
        };

        var handler = new JwtSecurityTokenHandler();
        try
        {
            // The validated token is discarded because the claims come from parsedToken.
            handler.ValidateToken(licenseJws, tokenValidationParameters, out _);
        }
        catch (SecurityTokenException ex)
        {
            // Only SecurityTokenException and its subtypes are turned into a result. Any other
            // exception propagates to the caller.
            return LicenseValidationResult.Fail(LicenseValidationStatus.SignatureInvalid, $"License 签名校验失败: {ex.Message}");
        }

        // 3) 解析自定义 claims
        var claims = ExtractClaims(parsedToken);

        // The not-before check allows 300 seconds: with nbf = 1000, a current time of 700 passes
        // and 699 fails.
        var now = DateTimeOffset.UtcNow;

        // 4) 时间校验
        if (now.ToUnixTimeSeconds() < claims.NotBefore - 300) // 5min clock skew
            return new LicenseValidationResult(LicenseValidationStatus.NotYetValid, "License 尚未生效。", claims);

        // The cast truncates toward zero: 1.9 days left gives 1, and 2.5 days past expiry gives
        // -2.
        var expiresAt = DateTimeOffset.FromUnixTimeSeconds(claims.ExpiresAt);
        var secondsRemaining = claims.ExpiresAt - now.ToUnixTimeSeconds();
        var daysRemaining = (int)TimeSpan.FromSeconds(secondsRemaining).TotalDays;

        // A license whose exp equals the current second is not yet expired.
        if (secondsRemaining < 0)
        {
            // The activation code "__TRIAL__" selects the trial wording. The date is formatted in
            // the machine's local time.
            var message = string.Equals(claims.ActivationCode, "__TRIAL__", StringComparison.Ordinal)
                ? $"免费试用已于 {expiresAt.ToLocalTime():yyyy-MM-dd} 结束。输入激活码可延长软件授权。"
                : $"软件授权已于 {expiresAt.ToLocalTime():yyyy-MM-dd} 到期，请联系销售续费。";
            // Expired returns before the tenant, device and revocation checks, with daysRemaining
            // at zero or below.
            return new LicenseValidationResult(
                LicenseValidationStatus.Expired,
                message,
                claims, daysRemaining, 0);
        }

        // 5) 租户匹配
        if (!string.Equals(claims.TenantId, expectedTenantId, StringComparison.OrdinalIgnoreCase))
            return new LicenseValidationResult(LicenseValidationStatus.TenantMismatch,
                $"License 租户不匹配 (license={claims.TenantId[..Math.Min(8, claims.TenantId.Length)]}..., local={expectedTenantId[..Math.Min(8, expectedTenantId.Length)]}...)。",
                claims);

        // 6) 设备绑定 strict 模式
        if (string.Equals(claims.DeviceBindingMode, "strict", StringComparison.OrdinalIgnoreCase) &&
            !string.IsNullOrWhiteSpace(claims.DeviceFingerprint) &&
            !string.Equals(claims.DeviceFingerprint, currentDeviceFingerprint, StringComparison.Ordinal))
        {
            // Reached only when the binding mode is "strict" in any letter case and the license
            // carries a non-empty fingerprint. The fingerprint comparison itself is
            // case-sensitive.
            return new LicenseValidationResult(LicenseValidationStatus.DeviceMismatch,
                "当前机器指纹与授权绑定机器不一致，请联系客服办理解绑换机。",
                claims);
        }

        // 7) 撤销检查
        if (_revocationChecker.IsRevoked(claims.JwtId))
            return new LicenseValidationResult(LicenseValidationStatus.Revoked, "License 已被吊销。请联系客服。", claims);

        // 8) 离线宽限
        var daysSinceOnline = OfflineGracePolicy.DaysSinceLastOnline(lastSeenOnline);
        // A grace of 0, which includes a missing claim, turns the check off. With a grace of 30
        // days, 31 days offline is exceeded and 30 is not. A client that has never been online
        // counts 0 days and never trips it.
        if (claims.OfflineGraceDays > 0 && daysSinceOnline > claims.OfflineGraceDays)
        {
            return new LicenseValidationResult(LicenseValidationStatus.OfflineGraceExceeded,
                $"已连续 {daysSinceOnline} 天未联网，超过 {claims.OfflineGraceDays} 天离线宽限，系统进入只读提示模式。请尽快联网。",
                claims, daysRemaining, daysSinceOnline);
        }

        // 9) 即将到期预警
        if (daysRemaining <= OfflineGracePolicy.ExpiringSoonWarnDays)
        {
            // The threshold is inclusive and is applied to the truncated count: 30.9 days left
            // becomes 30 and triggers the warning, while 31 does not.
            var msg = string.Equals(claims.ActivationCode, "__TRIAL__", StringComparison.Ordinal)
                ? $"免费试用中，剩余 {daysRemaining} 天。输入激活码可延长软件授权。"
                : $"软件授权剩余 {daysRemaining} 天，请及时联系销售续费。";
            return new LicenseValidationResult(LicenseValidationStatus.ValidExpiringSoon, msg, claims, daysRemaining, daysSinceOnline);
        }

        // Reached only when every check passed and more than 30 whole days remain.
        return new LicenseValidationResult(LicenseValidationStatus.Valid, "OK", claims, daysRemaining, daysSinceOnline);
    }

    /// <summary>
    /// Reads from the unverified parse, using the payload names that LicenseIssuer.Sign writes. A
    /// missing field becomes an empty string or 0 rather than causing a failure.
    /// </summary>
    private static LicenseClaims ExtractClaims(JwtSecurityToken token)
    {
        var claims = new LicenseClaims();
        var payload = token.Payload;

        claims.Issuer = payload.TryGetValue("iss", out var iss) ? iss?.ToString() ?? "" : "";
        claims.Subject = payload.TryGetValue("sub", out var sub) ? sub?.ToString() ?? "" : "";
        // Only the first audience is kept when the token lists several.
        claims.Audience = payload.Aud?.FirstOrDefault() ?? "";
        claims.JwtId = payload.Jti ?? "";
        claims.IssuedAt = payload.Iat ?? 0;
        claims.NotBefore = payload.Nbf ?? 0;
        // A missing exp reads as 0, which the expiry check treats as long past. A missing nbf
        // reads as 0, which always passes.
        claims.ExpiresAt = payload.Exp ?? 0;

        claims.TenantId = GetString(payload, "tenant_id");
        claims.EntpInfoId = GetString(payload, "entp_id");
        claims.EntpName = GetString(payload, "entp_name");
        claims.CustomerId = GetString(payload, "customer_id");
        claims.ProductId = GetString(payload, "product_id");
        claims.ProductName = GetString(payload, "product_name");
        claims.MaxUsers = GetInt(payload, "max_users");
        claims.DeviceBindingMode = GetString(payload, "device_binding");
        claims.DeviceFingerprint = GetString(payload, "device_fingerprint");
        claims.MachineName = GetString(payload, "machine_name");
        claims.OfflineGraceDays = GetInt(payload, "offline_grace_days");
        claims.ActivationCode = GetString(payload, "activation_code");
        claims.Features = GetStringList(payload, "features");

        return claims;
    }

    /// <summary>
    /// A non-string value is converted with ToString. A missing or null value gives an empty
    /// string.
    /// </summary>
    private static string GetString(JwtPayload payload, string key)
        => payload.TryGetValue(key, out var v) && v != null ? v.ToString() ?? string.Empty : string.Empty;

    private static int GetInt(JwtPayload payload, string key)
    {
        if (!payload.TryGetValue(key, out var v) || v == null) return 0;
        // Integer values are taken directly and longs are cast to int. Anything else is parsed
        // from its text, and unparsable text gives 0.
        return v is int i ? i : v is long l ? (int)l : int.TryParse(v.ToString(), out var p) ? p : 0;
    }

    /// <summary>
    /// Any enumerable value is flattened to strings, with null and empty items dropped. A single
    /// string becomes a one-item list, and any other shape gives an empty list.
    /// </summary>
    private static List<string> GetStringList(JwtPayload payload, string key)
    {
        if (!payload.TryGetValue(key, out var v) || v == null) return new List<string>();
        if (v is IEnumerable<object> arr)
            return arr.Select(x => x?.ToString() ?? "").Where(s => !string.IsNullOrEmpty(s)).ToList();
        if (v is string s) return new List<string> { s };
        return new List<string>();
    }
}
