/*
 * Supplies Blazor's authentication state for the desktop host. It prefers a principal cached by
 * SetUser, then an authenticated user from the current HttpContext, and otherwise returns one
 * shared anonymous state. Once any principal is cached, it is returned on every later call.
 */
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Http;
using System.Security.Claims;
using System.Security.Principal;

namespace Jalvanor.Erp.Windows.Service.Services.CurrentUser;

/// <summary>桌面端 AuthenticationStateProvider — WPF 启动时直接注入已认证 ClaimsPrincipal，Blazor AuthorizeView 正常工作。</summary>
public class BlazorAuthenticationStateProvider : AuthenticationStateProvider
{
    private static readonly ClaimsPrincipal AnonymousPrincipal = new(new ClaimsIdentity());
    private static readonly AuthenticationState AnonymousState = new(AnonymousPrincipal);

    private readonly IHttpContextAccessor Accessor;
    private AuthenticationState? Cached;

    public BlazorAuthenticationStateProvider(IHttpContextAccessor accessor)
    {
        Accessor = accessor;
    }

    public override Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        // After caching, the state never reverts to HttpContext or anonymous; only SetUser
        // replaces it.
        if (Cached != null) return Task.FromResult(Cached);

        var user = Accessor.HttpContext?.User;
        if (user?.Identity?.IsAuthenticated == true)
        {
            Cached = new AuthenticationState(user);
            return Task.FromResult(Cached);
        }

        // The anonymous state is not cached, so an authenticated HttpContext user can still be
        // picked up on a later call.
        return Task.FromResult(AnonymousState);
    }

    /// <summary>WPF 启动时设置当前用户，触发 Blazor 认知刷新。</summary>
    public void SetUser(ClaimsPrincipal user)
    {
        Cached = new AuthenticationState(user);
        // Raises the AuthenticationStateChanged event so subscribed components re-evaluate with
        // the new principal.
        NotifyAuthenticationStateChanged(Task.FromResult(Cached));
    }
}
