/*
 * Finds the signing key for a mobile JWT from its issuer. The issuer must be the tenant prefix
 * followed by the tenant id of the locally registered enterprise. That enterprise's stored secret
 * is unprotected and passed through the same HKDF derivation used for signing. Every failure,
 * including any exception, returns an empty key list, so the token fails validation.
 */
using System;
using System.Collections.Generic;
using Jalvanor.Erp.Licensing.Crypto;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;

namespace Melvonor.Mis.Web.Authentication;

/// <summary>
/// P0-2 Mobile JWT 多租户密钥 Resolver: 验证 Mobile Token 时, 根据 Issuer=melmevel-tenant/{TenantId} 反查
/// 本地 RegEntpInfo 的加密 TenantApiSecret, 解密 → HKDF 派生 Mobile JWT 专用密钥 → 返回 SecurityKey。
///
/// 验证端只接受 Issuer 前缀匹配且 TenantId 匹配当前本地企业的 Token。
/// </summary>
public class TenantJwtKeyResolver
{
    private readonly IHttpContextAccessor _httpContextAccessor;

    public TenantJwtKeyResolver(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// 被 TokenValidationParameters.IssuerSigningKeyResolver 调用。
    /// 返回空集合表示拒绝该 Token。
    /// </summary>
    public IEnumerable<SecurityKey> Resolve(string issuer)
    {
        if (string.IsNullOrEmpty(issuer)) return Array.Empty<SecurityKey>();
        if (!issuer.StartsWith(JwtService.TenantIssuerPrefix, StringComparison.Ordinal))
            return Array.Empty<SecurityKey>();

        try
        {
            // For example, issuer "melmevel-tenant/42" yields tenant id "42"; the comparison below
            // is ordinal, so case must match exactly.
            var tenantId = issuer.Substring(JwtService.TenantIssuerPrefix.Length);
            if (string.IsNullOrWhiteSpace(tenantId)) return Array.Empty<SecurityKey>();

            var httpContext = _httpContextAccessor.HttpContext;
            if (httpContext == null) return Array.Empty<SecurityKey>();
            // The data-access service is fetched from the current request's services, so without
            // an HttpContext no key can be resolved.
            var entpDal = httpContext.RequestServices.GetService<Jalvanor.Erp.Dals.SysEntpInfoDal>();
            if (entpDal == null) return Array.Empty<SecurityKey>();

            var entp = entpDal.GetRegEntpInfo();
            if (entp == null || !string.Equals(entp.TenantId, tenantId, StringComparison.Ordinal))
                return Array.Empty<SecurityKey>();

            if (string.IsNullOrWhiteSpace(entp.TenantApiSecretEncrypted))
                return Array.Empty<SecurityKey>();

            var masterKey = DataProtectionHelper.Unprotect(entp.TenantApiSecretEncrypted);
            var derived = HkdfKeyDerivation.DeriveMobileJwtKey(masterKey);
            return new SecurityKey[] { new SymmetricSecurityKey(derived) };
        }
        catch
        {
            // Unprotect or derivation errors are swallowed here, so validation rejects the token
            // instead of throwing.
            return Array.Empty<SecurityKey>();
        }
    }
}
