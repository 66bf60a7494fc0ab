/*
 * Sends each navigation either into the tab shell or to a plain RouteView. A page on the default
 * layout whose path is "/" or owned by a menu renders as that layout wrapping TabContent. For such
 * pages, OnParametersSet registers or activates a tab for the current URL through TabManager.
 * Other routes render normally and create no tab. A rejected tab open shows a warning and stores a
 * redirect that OnAfterRender performs.
 */
#nullable disable
using System;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.Tabs;

namespace Jalvanor.Erp.Windows.Service.Shared.Tabs;

public class TabbedRouteView : ComponentBase
{
    [Parameter] public Microsoft.AspNetCore.Components.RouteData RouteData { get; set; }
    [Parameter] public Type DefaultLayout { get; set; }

    [Inject] private AppMessageService Message { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }
    [Inject] private TabManagerService TabManager { get; set; }

    /// <summary>
    /// 待导航 URL（在 OnAfterRender 中执行导航，避免清除正在加载的 Tab）。
    /// </summary>
    private string PendingRedirectUrl;

    /// <summary>当前路由最终使用的 Layout（页面级 @layout 优先于 DefaultLayout）。</summary>
    private Type ActiveLayout =>
        RouteData?.PageType?.GetCustomAttribute<Microsoft.AspNetCore.Components.LayoutAttribute>()?.LayoutType
        ?? DefaultLayout;

    /// <summary>当前路由是否走 Tab 壳。
    /// 仅使用默认布局的路由走 Tab 壳；页面指定了其他布局时直接原样渲染、不入 Tab。
    /// A path no menu owns never becomes a tab (TabManagerService), so it is rendered as it is too.</summary>
    private bool UseTabs => ActiveLayout != null && ActiveLayout == DefaultLayout
        && (TabManagerService.NormalizeKey(Navigation.Uri) == "/" || AppMenuRegistry.ResolveOwnerMenu(TabManagerService.NormalizeKey(Navigation.Uri)).areaKey != null);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (UseTabs)
        {
            // The routed page itself is not rendered here; TabContent draws page bodies from
            // TabManager's tabs.
            builder.OpenComponent<LayoutView>(0);
            builder.AddAttribute(1, "Layout", ActiveLayout);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(child =>
            {
                child.OpenComponent<TabContent>(3);
                child.CloseComponent();
            }));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<RouteView>(4);
        builder.AddAttribute(5, "RouteData", RouteData);
        builder.AddAttribute(6, "DefaultLayout", DefaultLayout);
        builder.CloseComponent();
    }

    protected override void OnParametersSet()
    {
        // Uses the same condition as rendering, so routes outside the tab shell never reach
        // OpenOrActivate.
        if (!UseTabs || RouteData == null) return;

        var key = TabManagerService.NormalizeKey(Navigation.Uri);

        // 根路径重定向到 /dashboard
        if (key == "/")
        {
            // UseTabs admits "/" only so that it reaches this redirect; "/" never becomes a tab.
            Navigation.NavigateTo("/dashboard");
            return;
        }

        // 标签创建 / 复用 / 激活均在 TabManager 内部完成
        var result = TabManager.OpenOrActivate(RouteData, Navigation.Uri);
        if (result.Rejected)
        {
            Message.Warning(result.Message);
            PendingRedirectUrl = result.RedirectUrl;
        }
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // 无权限重定向在 OnAfterRender 中执行
        if (PendingRedirectUrl != null)
        {
            var url = PendingRedirectUrl;
            // Cleared before navigating, so the render that the navigation causes does not
            // redirect again.
            PendingRedirectUrl = null;
            Navigation.NavigateTo(url);
        }
    }
}
