/*
 * Root component that builds the whole UI tree by hand. It renders an AntContainer, then a
 * BootstrapBlazorRoot that cascades authentication state to an ActiveClientTracker and the Router.
 * A matched route renders through TabbedRouteView inside an ErrorBoundary, whose error card offers
 * return-home and retry; an unmatched route gets a not-found card. Before the first render,
 * OnInitialized turns the claim parameters into a ClaimsPrincipal, hands it to the provider, and
 * subscribes to navigation so the captured boundary is reset on each location change. Dispose
 * removes that subscription.
 */
using AntDesign;
using Jalvanor.Erp.Windows.Service.Services.CurrentUser;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Security.Claims;

namespace Jalvanor.Erp.Windows.Service;

public class App : ComponentBase, IDisposable
{
    /// <summary>
    /// Set by the reference capture on the routed ErrorBoundary and null until that boundary first
    /// renders, which is why every use goes through the null-conditional operator.
    /// </summary>
    private ErrorBoundary? errorBoundary;

    /// <summary>
    /// Claim types paired by index with InitialClaimValues; both arrays must have the same non-zero
    /// length, or the user is built as anonymous.
    /// </summary>
    [Parameter]
    public string[] InitialClaimTypes { get; set; } = Array.Empty<string>();

    [Parameter]
    public string[] InitialClaimValues { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Authentication type for the built identity; when empty, the anonymous branch is taken.
    /// </summary>
    [Parameter]
    public string InitialAuthType { get; set; } = "";

    [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; }

    /// <summary>
    /// Sequence numbers are fixed literals, one per source position, so the diff can match frames
    /// between renders; a new frame needs a number not used elsewhere in this method.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<AntContainer>(0);
        builder.CloseComponent();
        builder.OpenComponent<BootstrapBlazor.Components.BootstrapBlazorRoot>(1);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(root =>
        {
            root.OpenComponent<CascadingAuthenticationState>(3);
            root.AddAttribute(4, "ChildContent", (RenderFragment)(auth =>
            {
                auth.OpenComponent<Shared.ActiveClientTracker>(5);
                auth.CloseComponent();
                auth.OpenComponent<Router>(6);
                auth.AddAttribute(7, "AppAssembly", typeof(App).Assembly);
                // Found receives the route's RouteData and wraps the routed view in an
                // ErrorBoundary, so an exception while rendering a page shows the card below in
                // place of the page.
                auth.AddAttribute(8, "Found", (RenderFragment<Microsoft.AspNetCore.Components.RouteData>)(routeData => found =>
                {
                    found.OpenComponent<ErrorBoundary>(9);
                    found.AddAttribute(10, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<Shared.Tabs.TabbedRouteView>(11);
                        content.AddAttribute(12, "RouteData", routeData);
                        // MainLayout is used for pages that declare no layout of their own.
                        content.AddAttribute(13, "DefaultLayout", typeof(Shared.MainLayout));
                        content.CloseComponent();
                    }));
                    found.AddAttribute(14, "ErrorContent", (RenderFragment<Exception>)(ex => error =>
                    {
                        error.OpenElement(15, "div");
                        error.AddAttribute(16, "style", "min-height:100vh; display:flex; align-items:center; justify-content:center; background:#f8fafc; padding:24px;");
                        error.OpenElement(17, "div");
                        error.AddAttribute(18, "style", "max-width:680px; width:100%; background:#fff; border:1px solid #fbbf24; border-left:4px solid #f59e0b; border-radius:8px; padding:20px 24px; box-shadow:0 4px 16px rgba(0,0,0,.06);");
                        error.AddMarkupContent(19, "<div style=\"display:flex; align-items:center; gap:10px; margin-bottom:10px;\"><span style=\"font-size:22px; color:#f59e0b;\">&#9888;</span> <span style=\"font-size:17px; font-weight:600; color:#92400e;\">页面加载出错</span></div>");
                        error.AddMarkupContent(20, "<div style=\"color:#78716c; font-size:14px; line-height:1.7; margin-bottom:10px;\">当前页面出现异常，但程序仍在运行。您可以返回首页或点击其他菜单继续使用。</div>");
                        error.OpenElement(21, "div");
                        error.AddAttribute(22, "style", "padding:10px 14px; border-radius:6px; background:#fffbeb; border:1px solid #fde68a; color:#92400e; font-size:13px; word-break:break-word; margin-bottom:16px;");
                        // Only the exception message is shown, HTML-encoded, without the stack
                        // trace.
                        error.AddContent(23, ex.Message);
                        error.CloseElement();
                        error.OpenElement(24, "div");
                        error.AddAttribute(25, "style", "display:flex; gap:10px;");
                        error.OpenElement(26, "button");
                        error.AddAttribute(27, "style", "padding:7px 20px; background:#1890ff; color:#fff; border:none; border-radius:6px; font-size:14px; cursor:pointer;");
                        error.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackToHome));
                        error.AddContent(29, "返回首页");
                        error.CloseElement();
                        error.OpenElement(30, "button");
                        error.AddAttribute(31, "style", "padding:7px 20px; background:#fff; color:#334155; border:1px solid #d1d5db; border-radius:6px; font-size:14px; cursor:pointer;");
                        // Retry only clears the boundary's error so its child content renders
                        // again; it does not navigate.
                        error.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => errorBoundary?.Recover()));
                        error.AddContent(33, "重试");
                        error.CloseElement();
                        error.CloseElement();
                        error.CloseElement();
                        error.CloseElement();
                    }));
                    // Keeps the boundary instance so the navigation and parameter handlers can
                    // call Recover on it.
                    found.AddComponentReferenceCapture(34, value => errorBoundary = value as ErrorBoundary);
                    found.CloseComponent();
                }));
                // Rendered when no routable component in this assembly matches the URL.
                auth.AddAttribute(35, "NotFound", (RenderFragment)(notFound =>
                {
                    notFound.OpenElement(36, "div");
                    notFound.AddAttribute(37, "style", "min-height:100vh; display:flex; align-items:center; justify-content:center; background:#f8fafc; padding:24px;");
                    notFound.OpenElement(38, "div");
                    notFound.AddAttribute(39, "style", "max-width:560px; width:100%; background:#fff; border:1px solid #e2e8f0; border-radius:12px; padding:28px 24px; box-shadow:0 6px 24px rgba(15,23,42,.06); text-align:center;");
                    notFound.AddMarkupContent(40, "<div style=\"font-size:20px; font-weight:700; color:#0f172a;\">页面未找到</div>");
                    notFound.AddMarkupContent(41, "<div style=\"margin-top:10px; color:#64748b;\">当前地址不存在或已被移除。</div>");
                    notFound.OpenElement(42, "button");
                    notFound.AddAttribute(43, "style", "margin-top:18px; padding:8px 18px; background:#1890ff; color:#fff; border:none; border-radius:6px; cursor:pointer;");
                    notFound.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackToHome));
                    notFound.AddContent(45, "返回首页");
                    notFound.CloseElement();
                    notFound.CloseElement();
                    notFound.CloseElement();
                }));
                auth.CloseComponent();
            }));
            root.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// 必须在 OnInitialized（首次渲染之前）把当前用户写进 provider。
    /// 若放到 OnAfterRenderAsync 中，首屏组件（如 BackupReminderGuard / BackupService）
    /// 会走到 GetAuthenticationStateAsync 并抛出
    /// “You cannot get authentication state before AuthenticationStateProvider.SetUser
    ///  has been called.” 异常。
    /// </summary>
    protected override void OnInitialized()
    {
        // Subscribed here and removed in Dispose, so a caught error is reset once the user
        // navigates elsewhere.
        Navigation.LocationChanged += OnLocationChanged;

        // Only the app's own provider type can accept a user; with any other provider registered,
        // no user is set here.
        if (AuthStateProvider is BlazorAuthenticationStateProvider provider)
        {
            ClaimsPrincipal principal;
            // Example: types ["name","role"] and values ["u1","admin"] with a non-empty auth type
            // give two claims, each types[i] paired with values[i]. A length mismatch or an empty
            // types array falls to the anonymous branch.
            if (!string.IsNullOrEmpty(InitialAuthType) &&
                InitialClaimTypes.Length > 0 &&
                InitialClaimTypes.Length == InitialClaimValues.Length)
            {
                var claims = new Claim[InitialClaimTypes.Length];
                for (int i = 0; i < InitialClaimTypes.Length; i++)
                    claims[i] = new Claim(InitialClaimTypes[i], InitialClaimValues[i]);

                var identity = new ClaimsIdentity(claims, InitialAuthType);
                principal = new ClaimsPrincipal(identity);
            }
            else
            {
                // An identity with no authentication type reports IsAuthenticated as false, so
                // this is the anonymous user.
                principal = new ClaimsPrincipal(new ClaimsIdentity());
            }

            provider.SetUser(principal);
        }
    }

    /// <summary>
    /// Clears any caught error whenever the root receives parameters.
    /// </summary>
    protected override void OnParametersSet()
    {
        errorBoundary?.Recover();
    }

    [Inject] private NavigationManager Navigation { get; set; }

    private void OnBackToHome()
    {
        // forceLoad false keeps the navigation inside the running app rather than reloading the
        // page.
        Navigation.NavigateTo("/", forceLoad: false);
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        // InvokeAsync runs Recover on the component's dispatcher; the returned task is discarded.
        _ = InvokeAsync(() => errorBoundary?.Recover());
    }

    public void Dispose()
    {
        Navigation.LocationChanged -= OnLocationChanged;
    }
}
