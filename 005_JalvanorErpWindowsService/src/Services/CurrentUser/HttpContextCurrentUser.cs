/*
 * Implements ICurrentUser by reading claims from the injected AuthenticationStateProvider on every
 * property access. It lazily fills two per-instance caches from SysUserAccountDal: the effective
 * permission codes and a user account snapshot. Each cache is filled at most once, guarded by its
 * Loaded flag. A DAL exception leaves an empty permission set or a null snapshot instead of
 * propagating. TenantId falls back to ISystemContext when its claim is absent, and UserCode falls
 * back to the snapshot.
 */
using System.Security.Claims;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Microsoft.AspNetCore.Components.Authorization;

namespace Jalvanor.Erp.Windows.Service.Services.CurrentUser;

/// <summary>
/// 当前用户实现 — 桌面端（WPF）。
/// Claims 来自认证状态。
/// Snapshot 按需从 DB 加载。
/// </summary>
public class HttpContextCurrentUser : ICurrentUser
{
    private readonly AuthenticationStateProvider AuthStateProvider;
    private readonly SysUserAccountDal UserDal;
    private readonly ISystemContext SystemContext;
    private UserAccountDto? SnapshotCache;
    private bool SnapshotLoaded;
    private HashSet<string>? PermissionCache;
    private bool PermissionLoaded;

    public HttpContextCurrentUser(
        AuthenticationStateProvider authStateProvider,
        SysUserAccountDal userDal,
        ISystemContext systemContext)
    {
        AuthStateProvider = authStateProvider;
        UserDal = userDal;
        SystemContext = systemContext;
    }

    /// <summary>
    /// Blocks on the provider's task at every access. The provider in this codebase always returns
    /// an already completed task, so no waiting occurs.
    /// </summary>
    private ClaimsPrincipal? User => AuthStateProvider.GetAuthenticationStateAsync().GetAwaiter().GetResult().User;

    public bool IsAuthenticated => User?.Identity?.IsAuthenticated == true;

    /// <summary>
    /// A missing claim or one that is not a GUID yields null, which stops the permission and audit
    /// lookups that need an id.
    /// </summary>
    public Guid? Id => Guid.TryParse(User?.FindFirst("userId")?.Value, out var id) ? id : (Guid?)null;
    public string LoginName => User?.FindFirst("loginName")?.Value ?? string.Empty;
    public string UserName => User?.FindFirst("userName")?.Value ?? string.Empty;

    public string TenantId
    {
        get
        {
            var claimTenantId = User?.FindFirst("tenantId")?.Value;
            return !string.IsNullOrEmpty(claimTenantId) ? claimTenantId : SystemContext.TenantId;
        }
    }

    /// <summary>
    /// The claim must parse as a bool: "true" or "True" give true, while "1" fails to parse and
    /// gives false.
    /// </summary>
    public bool IsSystemUser => bool.TryParse(User?.FindFirst("isSystemUser")?.Value, out var val) && val;
    public bool IsManagement => bool.TryParse(User?.FindFirst("isManagement")?.Value, out var val) && val;
    public bool IsSaler => bool.TryParse(User?.FindFirst("isSaler")?.Value, out var val) && val;

    private HashSet<string> ResolvePermissionCodes()
    {
        if (PermissionLoaded) return PermissionCache!;
        // Set before any check, so the outcome of the first call is kept for this instance even
        // when it is empty because the user was not yet authenticated.
        PermissionLoaded = true;
        PermissionCache = new HashSet<string>(StringComparer.Ordinal);

        if (!IsAuthenticated) return PermissionCache;
        var userId = Id;
        if (userId == null) return PermissionCache;

        try
        {
            PermissionCache = UserDal.GetEffectivePermissionCodes(userId.Value, TenantId);
        }
        catch
        {
            PermissionCache = new HashSet<string>(StringComparer.Ordinal);
        }

        return PermissionCache;
    }

    public IReadOnlyCollection<string> PermissionCodes => ResolvePermissionCodes();

    public bool HasPermission(string permissionCode)
    {
        if (!IsAuthenticated) return false;
        // System users pass every check without loading permissions, and an empty code below is
        // granted to any authenticated user.
        if (IsSystemUser) return true;
        if (string.IsNullOrEmpty(permissionCode)) return true;
        return ResolvePermissionCodes().Contains(permissionCode);
    }

    public string UserCode
    {
        get
        {
            var claimUserCode = User?.FindFirst("userCode")?.Value;
            // The snapshot, and so a database query, is loaded only when the userCode claim is
            // missing or empty.
            return !string.IsNullOrEmpty(claimUserCode) ? claimUserCode : Snapshot?.UserCode ?? string.Empty;
        }
    }

    public string SignNo
    {
        get => Snapshot?.SignNo ?? string.Empty;
        set
        {
            // Changes only the cached snapshot object in memory; this class does not write it
            // back.
            if (Snapshot != null) Snapshot.SignNo = value;
        }
    }

    public UserAccountDto? Snapshot
    {
        get
        {
            if (SnapshotLoaded) return SnapshotCache;
            // Marked loaded before the checks, so a null result from an unauthenticated first call
            // is kept for this instance.
            SnapshotLoaded = true;
            if (!IsAuthenticated) return null;
            var loginName = LoginName;
            if (string.IsNullOrEmpty(loginName)) return null;
            try
            {
                SnapshotCache = UserDal.GetUserByLoginName(loginName);
            }
            catch
            {
                SnapshotCache = null;
            }
            return SnapshotCache;
        }
    }

    /// <summary>
    /// Id becomes an empty string when the claim is missing or not a GUID.
    /// </summary>
    public AuditContext ToAuditContext() => new(
        Id?.ToString() ?? string.Empty,
        UserName ?? string.Empty,
        TenantId);
}
