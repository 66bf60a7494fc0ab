/*
 * Main page layout: a collapsible Sidebar, then a main area whose left margin follows the collapse
 * state. The main area holds an optional training-set banner, the header, the message bar, the
 * license and backup-reminder guards, and finally the routed Body. Body sits inside a
 * PermissionGuard inside an ErrorBoundary, so a failing page shows an inline error card while the
 * sidebar and header keep working. The boundary is reset when the layout receives parameters, on
 * retry, and before navigating home.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Windows.Service.Services.AccountSet;
using Jalvanor.Erp.Windows.Service.Services.License;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Shared;

public class MainLayout : LayoutComponentBase
{
    [Inject] private NavigationManager Navigation { get; set; }
    private Sidebar? sidebar;
    private bool isSidebarCollapsed;
    /// <summary>
    /// Set by the reference capture after the boundary renders and null before that, hence the
    /// null-conditional calls.
    /// </summary>
    private ErrorBoundary? contentBoundary;

    /// <summary>
    /// The layout receives parameters again when it gets a new Body, so an error caught on the
    /// previous page does not carry over.
    /// </summary>
    protected override void OnParametersSet()
    {
        contentBoundary?.Recover();
    }

    /// <summary>
    /// Called back by the Sidebar; the re-render applies the new margin.
    /// </summary>
    private void OnCollapseChanged(bool collapsed)
    {
        isSidebarCollapsed = collapsed;
        StateHasChanged();
    }

    private void OnRetryClick()
    {
        contentBoundary?.Recover();
    }

    /// <summary>
    /// The error is cleared first, then the client-side navigation to the root route runs.
    /// </summary>
    private void OnBackToHomeClick()
    {
        contentBoundary?.Recover();
        Navigation.NavigateTo("/", forceLoad: false);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "app-layout");
        builder.OpenComponent<Sidebar>(2);
        builder.AddAttribute(3, "OnCollapseChanged", EventCallback.Factory.Create<bool>(this, OnCollapseChanged));
        builder.AddComponentReferenceCapture(4, value => sidebar = value as Sidebar);
        builder.CloseComponent();

        builder.OpenElement(5, "main");
        builder.AddAttribute(6, "class", "app-main");
        // Example: collapsed gives margin-left: 64px and expanded gives 260px, animated over 0.2s.
        builder.AddAttribute(7, "style", $"margin-left: {(isSidebarCollapsed ? "64px" : "260px")}; transition: margin-left 0.2s ease;");
        // The banner appears only for a training account set; RunningDisplayName is appended in
        // full-width parentheses when it is non-empty.
        if (AccountSetContext.IsTrainingSet)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "training-set-banner");
            builder.AddAttribute(10, "role", "alert");
            builder.AddMarkupContent(11, "<span class=\"training-set-banner-icon\">&#9888;</span> 当前为【培训测试账套】");
            builder.AddContent(12, string.IsNullOrEmpty(AccountSetContext.RunningDisplayName) ? "" : "（" + AccountSetContext.RunningDisplayName + "）");
            builder.AddMarkupContent(13, " —— 练习数据不会上报监管平台，请勿录入真实经营业务");
            builder.CloseElement();
        }
        // The header, message bar and guards render outside the content boundary below, so an
        // exception thrown in them is not caught by it.
        builder.OpenComponent<JalvanorHeader>(14);
        builder.CloseComponent();
        builder.OpenComponent<AppMessageBar>(15);
        builder.CloseComponent();
        builder.OpenComponent<Components.LicenseGuard>(16);
        builder.CloseComponent();
        builder.OpenComponent<Components.BackupReminderGuard>(17);
        builder.CloseComponent();

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "app-content");
        // Catches exceptions from the PermissionGuard and the routed page; everything above it in
        // this layout is outside its scope.
        builder.OpenComponent<ErrorBoundary>(20);
        builder.AddAttribute(21, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<Components.PermissionGuard>(22);
            // Body is placed as the guard's child content.
            content.AddAttribute(23, "ChildContent", (RenderFragment)(guarded => guarded.AddContent(24, Body)));
            content.CloseComponent();
        }));
        builder.AddAttribute(25, "ErrorContent", (RenderFragment<Exception>)(ex => error =>
        {
            error.OpenElement(26, "div");
            error.AddAttribute(27, "style", "padding:48px 16px; display:flex; justify-content:center;");
            error.OpenElement(28, "div");
            error.AddAttribute(29, "style", "max-width:680px; width:100%; background:#fff; border:1px solid #fbbf24; border-left:4px solid #f59e0b; border-radius:8px; padding:20px 24px; box-shadow:0 4px 16px rgba(0,0,0,.06);");
            error.AddMarkupContent(30, "<div style=\"display:flex; align-items:center; gap:10px; margin-bottom:10px;\"><span style=\"font-size:22px; color:#f59e0b;\">&#9888;</span> <span style=\"font-size:17px; font-weight:600; color:#92400e;\">页面加载出错</span></div>");
            error.AddMarkupContent(31, "<div style=\"color:#78716c; font-size:14px; line-height:1.7; margin-bottom:10px;\">当前页面出现异常，但程序仍在运行。您可以返回首页或点击其他菜单继续使用。</div>");
            error.OpenElement(32, "div");
            // Unlike the App-level card, this message box is capped at 160px high and scrolls.
            error.AddAttribute(33, "style", "padding:10px 14px; border-radius:6px; background:#fffbeb; border:1px solid #fde68a; color:#92400e; font-size:13px; word-break:break-word; margin-bottom:16px; max-height:160px; overflow:auto;");
            error.AddContent(34, ex.Message);
            error.CloseElement();
            error.OpenElement(35, "div");
            error.AddAttribute(36, "style", "display:flex; gap:10px;");
            error.OpenElement(37, "button");
            error.AddAttribute(38, "style", "padding:7px 20px; background:#1890ff; color:#fff; border:none; border-radius:6px; font-size:14px; cursor:pointer;");
            error.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackToHomeClick));
            error.AddContent(40, "返回首页");
            error.CloseElement();
            error.OpenElement(41, "button");
            error.AddAttribute(42, "style", "padding:7px 20px; background:#fff; color:#334155; border:1px solid #d1d5db; border-radius:6px; font-size:14px; cursor:pointer;");
            // Retry clears the error so Body renders again in place, without navigating.
            error.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRetryClick));
            error.AddContent(44, "重试");
            error.CloseElement();
            error.CloseElement();
            error.CloseElement();
            error.CloseElement();
        }));
        builder.AddComponentReferenceCapture(45, value => contentBoundary = value as ErrorBoundary);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
