/*
 * Renders a modal listing drug interaction warnings with cancel and continue buttons, as a
 * hand-built Blazor render tree. The modal appears only when Visible is true and the list has at
 * least one entry. Each warning becomes a block with a level badge, the two drug names and a
 * description, and the header shows their count. The buttons only invoke OnCancel or OnConfirm,
 * leaving the cart and Visible to the parent. ShouldRender compares Visible, the list count and
 * the list reference against a snapshot, so parent refreshes that pass the same list are skipped.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Jalvanor.Erp.Windows.Service.Services;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// 药品配伍禁忌警告弹窗
/// 药品加入购物车时若存在配伍禁忌，弹出警告并要求确认。
/// </summary>
public class PosDrugInteractionAlert : ComponentBase
{
    /// <summary>
    /// 是否显示弹窗
    /// </summary>
    [Parameter] public bool Visible { get; set; }

    /// <summary>
    /// 配伍禁忌警告列表
    /// </summary>
    [Parameter] public List<DrugInteractionWarning> Warnings { get; set; } = new();

    /// <summary>
    /// 确认继续（仍然加入购物车）
    /// </summary>
    [Parameter] public EventCallback OnConfirm { get; set; }

    /// <summary>
    /// 取消（不添加到购物车）
    /// </summary>
    [Parameter] public EventCallback OnCancel { get; set; }

    // 渲染快照（参数变化才重渲，避免父组件高频刷新导致阻塞）
    private bool _snapVisible;
    /// <summary>
    /// The count and the list passed in are kept, not copies of the warnings.
    /// </summary>
    private int _snapCount;
    /// <summary>
    /// This field is compared by reference in ShouldRender, and it keeps the last rendered list
    /// reachable until a different list arrives.
    /// </summary>
    private List<DrugInteractionWarning>? _snapWarnings;

    // 样式隔离作用域属性
    private const string ScopeId = "b-fjhzfmwt90";

    private const string WarningIcon =
        "<svg width=\"28\" height=\"28\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-orange)\" stroke-width=\"2\" aria-hidden=\"true\" b-fjhzfmwt90>" +
        "<path d=\"M10.29 3.86L1.82 18a2 2 0 001.71 3h16.94a2 2 0 001.71-3L13.71 3.86a2 2 0 00-3.42 0z\" b-fjhzfmwt90></path>" +
        "<line x1=\"12\" y1=\"9\" x2=\"12\" y2=\"13\" b-fjhzfmwt90></line>" +
        "<line x1=\"12\" y1=\"17\" x2=\"12.01\" y2=\"17\" b-fjhzfmwt90></line></svg>";

    /// <summary>
    /// 弹窗渲染：标题与条数、逐条警告、取消/继续按钮
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // An empty list draws nothing even when Visible is true, so the dialog never opens with
        // zero warnings.
        if (!Visible || Warnings.Count <= 0) return;

        builder.OpenElement(0, "div");
        // The visible class is always present, because showing and hiding come from whether this
        // markup is emitted at all.
        builder.AddAttribute(1, "class", "pos-modal-overlay visible");
        builder.AddAttribute(2, "role", "presentation");
        builder.AddAttribute(3, ScopeId);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "dia-modal");
        // Clicks inside the dialog do not bubble to the overlay or to any outer handler.
        builder.AddEventStopPropagationAttribute(6, "onclick", true);
        // The alertdialog role together with aria-modal tells assistive technology that this
        // content blocks the page behind it.
        builder.AddAttribute(7, "role", "alertdialog");
        builder.AddAttribute(8, "aria-modal", "true");
        builder.AddAttribute(9, "aria-label", "药品配伍禁忌警告");
        builder.AddAttribute(10, ScopeId);

        // 标题栏
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "dia-header");
        builder.AddAttribute(13, ScopeId);
        builder.AddMarkupContent(14, WarningIcon);
        builder.AddMarkupContent(15, "<h3 b-fjhzfmwt90>配伍禁忌提醒</h3>");
        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "dia-count-badge");
        builder.AddAttribute(18, ScopeId);
        // The count and " 项" are added as two text nodes, so three warnings show as "3 项".
        builder.AddContent(19, Warnings.Count);
        builder.AddContent(20, " 项");
        builder.CloseElement();
        builder.CloseElement();

        // 警告列表
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "dia-body");
        builder.AddAttribute(24, ScopeId);
        // Every warning reuses sequences 25 to 50 and no key is set, so the diff matches warning
        // blocks by their position in the list.
        foreach (var warning in Warnings)
        {
            builder.OpenElement(25, "div");
            // LevelCss is appended to dia-item, so each block's severity styling comes from the
            // warning object itself.
            builder.AddAttribute(26, "class", "dia-item " + warning.LevelCss);
            builder.AddAttribute(27, ScopeId);

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "dia-level-badge");
            builder.AddAttribute(30, ScopeId);
            builder.AddContent(31, warning.Level);
            builder.CloseElement();

            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "dia-drugs");
            builder.AddAttribute(35, ScopeId);
            builder.OpenElement(36, "span");
            builder.AddAttribute(37, "class", "dia-drug-name");
            builder.AddAttribute(38, ScopeId);
            builder.AddContent(39, warning.DrugA);
            builder.CloseElement();
            builder.AddMarkupContent(41, "<span class=\"dia-vs\" b-fjhzfmwt90>×</span>");
            builder.OpenElement(42, "span");
            builder.AddAttribute(43, "class", "dia-drug-name");
            builder.AddAttribute(44, ScopeId);
            builder.AddContent(45, warning.DrugB);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "dia-desc");
            builder.AddAttribute(49, ScopeId);
            builder.AddContent(50, warning.Description);
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();

        // 按钮区
        builder.OpenElement(52, "div");
        builder.AddAttribute(53, "class", "dia-footer");
        builder.AddAttribute(54, ScopeId);
        builder.OpenElement(55, "button");
        builder.AddAttribute(56, "class", "pos-btn pos-btn-ghost dia-btn");
        // Cancel is bound to this component, and after OnCancel completes, ShouldRender decides
        // whether this dialog redraws.
        builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelClick));
        builder.AddAttribute(58, ScopeId);
        builder.AddContent(59, "取消添加");
        builder.CloseElement();
        builder.OpenElement(61, "button");
        builder.AddAttribute(62, "class", "pos-btn dia-btn dia-btn-confirm");
        // Continue follows the same path as cancel but invokes OnConfirm.
        builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConfirmClick));
        builder.AddAttribute(64, ScopeId);
        builder.AddContent(65, "知悉风险，继续");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// 参数快照。只有影响输出的参数（Visible、警告条数、警告列表）变化才重渲；
    /// 已显示时 OnConfirm/OnCancel 的新回调引用因不在比较里，不触发重渲或 JS Interop。
    /// </summary>
    protected override bool ShouldRender()
    {
        // A new list re-renders even with the same number of warnings, so the drug pairs on screen
        // are the ones passed in.
        var changed = _snapVisible != Visible || _snapCount != Warnings.Count || _snapWarnings != Warnings;
        // Adding to the same list changes Count, and passing a new list of equal size changes the
        // reference, so both cases re-render. An in-place edit that keeps both the count and the
        // reference leaves the snapshot equal.
        if (changed)
        {
            _snapVisible = Visible;
            _snapCount = Warnings.Count;
            _snapWarnings = Warnings;
        }
        // Blazor skips ShouldRender on the first render, so the snapshot stays at its defaults
        // until the next check returns true once.
        return changed;
    }

    private async Task OnConfirmClick()
    {
        // This awaits the parent's handler. Whether the dialog closes depends on the parent
        // passing Visible false or an empty list.
        await OnConfirm.InvokeAsync();
    }

    private async Task OnCancelClick()
    {
        await OnCancel.InvokeAsync();
    }
}
