/*
 * Gates page content on the current user's menu permissions. Evaluate maps the current URL to a
 * catalog page and sets Allowed from ICurrentUser.HasPermission, first on initialization and again
 * on each navigation event. BuildRenderTree then emits either ChildContent or a denial panel
 * naming the page. URLs that the catalog does not resolve leave the content visible.
 */
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Interfaces;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

/// <summary>
/// 页面级菜单权限守卫：把菜单权限(menu:page:XXX)的"数据契约"页面真正接入服务端执行。
/// 当前用户拥有该页面编码时正常渲染子内容；否则渲染"无权限"提示、不渲染业务区。
/// 路由未登记的页面（纯业务/详情/选择弹窗/登录页）一律放行，避免运行时无端禁用。
/// </summary>
public class PermissionGuard : ComponentBase, IDisposable
{
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private ICurrentUser CurrentUser { get; set; } = null!;

    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Allowed starts as true, so content renders by default. PageName is read only by the denial
    /// panel.
    /// </summary>
    private bool Allowed = true;
    private string PageName = "";

    protected override void OnInitialized()
    {
        Evaluate();
        // The handler is attached after the first check and detached in Dispose, because the
        // navigation manager can outlive this component.
        Navigation.LocationChanged += OnLocationChanged;
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        Evaluate();
        // Navigation events are not component event callbacks, so they trigger no re-render on
        // their own. StateHasChanged is what makes the new Allowed value show.
        StateHasChanged();
    }

    private void Evaluate()
    {
        var currentUrl = "/" + Navigation.ToBaseRelativePath(Navigation.Uri);
        var page = MenuPermissionCatalog.ResolvePageByUrl(currentUrl);

        if (page == null)
        {
            // 未登记路由（纯业务/详情/选择弹窗）：放行
            Allowed = true;
            PageName = "";
            return;
        }

        PageName = page.Name;
        // The permission is checked against page.Code. page.Name is kept only for the message.
        Allowed = CurrentUser.HasPermission(page.Code);
    }

    private void OnBackToHome()
    {
        // Client-side navigation (forceLoad false) raises LocationChanged, which runs Evaluate
        // again for the dashboard URL.
        Navigation.NavigateTo("/dashboard", false);
    }

    public void Dispose()
    {
        Navigation.LocationChanged -= OnLocationChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Allowed)
        {
            builder.AddContent(0, ChildContent);
            return;
        }

        RenderDenied(builder);
    }

    private void RenderDenied(RenderTreeBuilder builder)
    {
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "style", "padding:60px 16px; display:flex; justify-content:center;");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "style", "max-width:520px; width:100%; background:#fff; border:1px solid #fde68a; border-left:4px solid #f59e0b; border-radius:10px; padding:28px 28px; box-shadow:0 6px 24px rgba(15,23,42,.06); text-align:center;");
        builder.AddMarkupContent(5, "<div style=\"font-size:40px; line-height:1; margin-bottom:12px;\">&#128274;</div>\n            ");
        builder.AddMarkupContent(6, "<div style=\"font-size:18px; font-weight:700; color:#92400e; margin-bottom:8px;\">无权限访问</div>\n            ");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "style", "color:#78716c; font-size:14px; line-height:1.7; margin-bottom:18px;");
        builder.AddMarkupContent(9, "\n                您没有访问「");
        builder.AddContent(10, PageName);
        builder.AddMarkupContent(11, "」的权限，请联系管理员在「角色管理 / 用户管理」中为您分配相应权限。\n            ");
        builder.CloseElement();

        builder.AddMarkupContent(12, "\n            ");
        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "style", "padding:8px 20px; background:#1890ff; color:#fff; border:none; border-radius:6px; font-size:14px; cursor:pointer;");
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackToHome));
        builder.AddMarkupContent(16, "\n                返回工作台\n            ");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
