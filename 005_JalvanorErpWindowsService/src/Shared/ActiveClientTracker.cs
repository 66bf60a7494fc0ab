/*
 * Invisible component that keeps the circuit's CircuitClientState flag in step with the user. The
 * flag is set only when the user is authenticated and the current path is not excluded. It
 * evaluates after its first render and again on every navigation or authentication change, and
 * clears the flag when disposed.
 */
using Jalvanor.Erp.Windows.Service.Services.License;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace Jalvanor.Erp.Windows.Service.Shared;

/// <summary>
/// 客户端活跃度标记组件：
/// 1. 根据 AuthStateProvider 的登录状态与当前路径，
///    通过 CircuitClientState.SetQualified 更新当前连接的状态。
/// 2. 登录页 / POS 侧屏等路径视为不合格客户端。
/// </summary>
public class ActiveClientTracker : ComponentBase, IDisposable
{
    [Inject] private CircuitClientState CircuitState { get; set; }
    [Inject] private AuthenticationStateProvider AuthProvider { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) { }

    /// <summary>
    /// Subscribes once, on the first render only; later renders return at once.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        if (!firstRender) return;
        Navigation.LocationChanged += OnLocationChanged;
        AuthProvider.AuthenticationStateChanged += OnAuthenticationStateChanged;
        _ = EvaluateAsync();
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        _ = EvaluateAsync();
    }

    private void OnAuthenticationStateChanged(Task<AuthenticationState> task)
    {
        _ = EvaluateAsync();
    }

    private async Task EvaluateAsync()
    {
        try
        {
            var auth = await AuthProvider.GetAuthenticationStateAsync();
            var isAuthenticated = auth.User?.Identity?.IsAuthenticated == true;
            var path = IsExcludedPath();
            // Any exception from the provider or the state object is swallowed, which leaves the
            // previous flag in place.
            CircuitState.SetQualified(isAuthenticated && !path);
        }
        catch
        {
            // ignore
        }
    }

    /// <summary>
    /// Example: "/Login?returnUrl=x" becomes "Login?returnUrl=x", then "Login", then "login", which
    /// matches; "pos/screen/" also matches once the slashes are trimmed. A URI outside the base
    /// makes ToBaseRelativePath throw, and it then counts as not excluded.
    /// </summary>
    private bool IsExcludedPath()
    {
        try
        {
            var relative = Navigation.ToBaseRelativePath(Navigation.Uri);
            // 去掉查询串
            var q = relative.IndexOfAny(new[] { '?', '#' });
            if (q >= 0) relative = relative.Substring(0, q);
            relative = relative.Trim('/').ToLowerInvariant();
            return relative == "login" || relative == "pos/screen";
        }
        catch
        {
            return false;
        }
    }

    public void Dispose()
    {
        Navigation.LocationChanged -= OnLocationChanged;
        AuthProvider.AuthenticationStateChanged -= OnAuthenticationStateChanged;
        // Marks the connection as not qualified as the component goes away.
        CircuitState.SetQualified(false);
    }
}
