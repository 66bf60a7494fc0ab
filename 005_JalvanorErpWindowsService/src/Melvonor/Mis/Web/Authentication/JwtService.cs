using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Licensing.Crypto;
using Microsoft.IdentityModel.Tokens;

namespace Melvonor.Mis.Web.Authentication;

/// <summary>
/// 统一的 JWT 签发 / 刷新令牌服务。
/// 签发时为每个 Token 附加唯一 jti（Guid）。
///
/// P0-2 反制盗版: 移动端 Token 签名密钥改为租户级派生 (由 TenantApiSecret 经 HKDF 派生)。
/// 验证时用 Audience=melmevel-mobile + Issuer=melmevel-tenant/{id} 动态 resolve 密钥,
/// 盗版端即使搬走该 ERP 的本机文件, Issuer 不匹配 → 用不了别的租户的 Admin。
/// </summary>
public class JwtService
{
    /// <summary>Mobile Token 隔离受众标识。</summary>
    public const string MobileAudience = "melmevel-mobile";

    /// <summary>Mobile Token 隔离签发者前缀: melmevel-tenant/{TenantId}。</summary>
    public const string TenantIssuerPrefix = "melmevel-tenant/";

    private readonly SysEntpInfoDal EntpDal;

    public JwtService(SysEntpInfoDal entpDal)
    {
        this.EntpDal = entpDal;
    }

    /// <summary>
    /// 签发 Mobile JWT Token。
    /// 强制走租户级派生密钥路径 (HKDF)；若当前企业未绑定/未持有 TenantApiSecret, 抛出明确异常,
    /// 避免任何本机都能用同一份内置密钥伪造 Token 的盗版路径。
    /// </summary>
    public string GenerateToken(string username, string userId, string userName = null)
    {
        // Only tokens signed with the tenant-derived key are issued; a missing tenant record,
        // secret or TenantId throws here rather than falling back to another key.
        var (tenantKeyBytes, tenantId) = GetTenantKeyOrThrow();
        return GenerateTenantToken(username, userId, tenantId, tenantKeyBytes, userName);
    }

    /// <summary>租户级 Token 签发 (P0-2): Issuer=melmevel-tenant/{TenantId}, 签名密钥由调用方提供。</summary>
    public string GenerateTenantToken(string username, string userId, string tenantId, byte[] hmacKey, string userName = null)
    {
        // The same derived bytes must come back from TenantJwtKeyResolver on validation, or the
        // HMAC-SHA256 signature fails.
        var key = new SymmetricSecurityKey(hmacKey);
        var creds = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);
        var claims = new List<Claim>
        {
            new Claim(JwtRegisteredClaimNames.Sub, username),
            new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString()),
            new Claim("userId", userId),
            new Claim("loginName", username),
            new Claim("tenantId", tenantId)
        };
        if (!string.IsNullOrWhiteSpace(userName))
        {
            claims.Add(new Claim("userName", userName));
        }

        // The issuer carries the tenant id, which the resolver strips off after the prefix and
        // compares ordinally with the local TenantId.
        var issuer = TenantIssuerPrefix + tenantId;
        var token = new JwtSecurityToken(
            issuer: issuer,
            audience: MobileAudience,
            claims: claims,
            expires: DateTime.Now.AddDays(30),
            signingCredentials: creds);

        return new JwtSecurityTokenHandler().WriteToken(token);
    }

    public string GenerateRefreshToken()
    {
        // Generate a secure random string as refresh token
        var refreshToken = new byte[32];
        // 32 random bytes give a 44-character Base64 string, including one '=' pad.
        RandomNumberGenerator.Fill(refreshToken);
        return Convert.ToBase64String(refreshToken);
    }

    /// <summary>
    /// 取当前企业的租户级密钥字节和 TenantId；任一缺失抛异常。
    /// </summary>
    private (byte[] KeyBytes, string TenantId) GetTenantKeyOrThrow()
    {
        var entp = EntpDal.GetRegEntpInfo();
        if (entp == null)
            throw new InvalidOperationException("本地尚未注册企业信息, 无法签发 Mobile Token。");
        if (string.IsNullOrWhiteSpace(entp.TenantApiSecretEncrypted))
            throw new InvalidOperationException("本地未下载 TenantApiSecret, 请先完成短信验证流程让 Admin 下发密钥。");

        // A null TenantId becomes empty so the whitespace check below rejects it too.
        var tenantId = entp.TenantId ?? string.Empty;
        if (string.IsNullOrWhiteSpace(tenantId))
            throw new InvalidOperationException("TenantId 为空。");

        var protectedBytes = entp.TenantApiSecretEncrypted;
        // The stored secret is unprotected first; HKDF then derives the mobile signing key from
        // the master key, so the raw master key is never used for signing.
        var masterKey = DataProtectionHelper.Unprotect(protectedBytes);
        var derived = HkdfKeyDerivation.DeriveMobileJwtKey(masterKey);
        return (derived, tenantId);
    }
}
