/*
 * Shows a pharmacy promotion compliance notice in one of two forms, chosen by Expanded. One is a
 * full banner listing the rules and a sample of forbidden terms from the injected
 * PosterComplianceService; the other is a small clickable strip. The collapse button and the strip
 * each flip Expanded locally and then report the new value through ExpandedChanged, which lets a
 * parent keep the state with @bind-Expanded. BuildRenderTree picks one form and then appends the
 * shared style block. BannerRules and ForbiddenTerms are read on every expanded render.
 */
using Jalvanor.Erp.Windows.Service.Services;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

/// <summary>
/// H1 药店促销合规提示条（顶部红条）：
/// - 默认展开，点击「我已了解 ✕」后折叠成小条
/// - 风险等级：高（红色系）
/// - 内容来自 <see cref="PosterComplianceService"/>，复用同一套规则
/// 用法：
/// <code>
/// &lt;PromotionComplianceBanner @bind-Expanded="complianceBannerExpanded" /&gt;
/// </code>
/// </summary>
public class PromotionComplianceBanner : ComponentBase
{
    [Inject] private PosterComplianceService Compliance { get; set; } = null!;

    /// <summary>是否展开（false=折叠成小条，点击小条可重新展开）</summary>
    [Parameter] public bool Expanded { get; set; } = true;

    /// <summary>展开状态变更回调（父组件 @bind-Expanded 支持）</summary>
    [Parameter] public EventCallback<bool> ExpandedChanged { get; set; }

    /// <summary>
    /// Expanded is set before notifying, so the banner collapses even when no parent is bound. If a
    /// parent passes Expanded without binding it, the parent's next re-render assigns its own value
    /// again.
    /// </summary>
    private async Task OnCollapseClick()
    {
        Expanded = false;
        if (ExpandedChanged.HasDelegate)
            await ExpandedChanged.InvokeAsync(false);
    }

    /// <summary>
    /// Mirrors OnCollapseClick and is raised from the collapsed strip. It reports true, so a bound
    /// parent stores the expanded state.
    /// </summary>
    private async Task OnExpandClick()
    {
        Expanded = true;
        if (ExpandedChanged.HasDelegate)
            await ExpandedChanged.InvokeAsync(true);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The two forms use separate sequence ranges (0-44 expanded, 45-50 collapsed). Switching
        // forms therefore replaces the markup instead of patching one form into the other.
        if (Expanded)
            RenderExpanded(builder);
        else
            RenderCollapsed(builder);

        // Sequence 51 lies outside both ranges, so the style block stays the same frame whichever
        // form renders.
        builder.AddMarkupContent(51, BannerStyles);
    }

    private void RenderExpanded(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pcb-banner");
        // The warning-triangle SVG is added as raw markup because it has no dynamic parts.
        builder.AddMarkupContent(2, "<div class=\"pcb-icon\"><svg width=\"22\" height=\"22\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M10.29 3.86 1.82 18a2 2 0 0 0 1.71 3h16.94a2 2 0 0 0 1.71-3L13.71 3.86a2 2 0 0 0-3.42 0z\"></path>\r\n                <line x1=\"12\" y1=\"9\" x2=\"12\" y2=\"13\"></line>\r\n                <line x1=\"12\" y1=\"17\" x2=\"12.01\" y2=\"17\"></line></svg></div>\r\n        ");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "pcb-body");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "pcb-header");
        builder.AddMarkupContent(7, "<span class=\"pcb-title\">药品促销合规提示</span>\r\n                ");
        builder.AddMarkupContent(8, "<span class=\"pcb-subtitle\">必读 · 违规可被市监罚款 3-5 倍广告费</span>\r\n                <span class=\"pcb-spacer\"></span>\r\n                ");
        builder.OpenElement(9, "button");
        builder.AddAttribute(10, "class", "pcb-action-btn");
        builder.AddAttribute(11, "type", "button");
        // Creating the callback with this as receiver makes the component re-render after the
        // click handler completes.
        builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCollapseClick));
        builder.AddMarkupContent(13, "我已了解 ✕");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(14, "\r\n            ");
        builder.OpenElement(15, "ul");
        builder.AddAttribute(16, "class", "pcb-list");

        // Each rule becomes one list item: the title, an em dash with the detail, and the legal
        // reference in full-width brackets. All three go through AddContent, so they are
        // HTML-encoded. Sequence numbers 17-35 repeat for every item.
        foreach (var rule in Compliance.BannerRules)
        {
            builder.OpenElement(17, "li");
            builder.AddAttribute(18, "class", "pcb-item");
            builder.AddMarkupContent(19, "<span class=\"pcb-bullet\">•</span>\r\n                        ");

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "pcb-item-body");

            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "pcb-rule-title");
            builder.AddContent(24, rule.Title);
            builder.CloseElement();

            builder.AddMarkupContent(25, "\r\n                            ");
            builder.OpenElement(26, "span");
            builder.AddAttribute(27, "class", "pcb-rule-detail");
            builder.AddMarkupContent(28, "— ");
            builder.AddContent(29, rule.Detail);
            builder.CloseElement();

            builder.AddMarkupContent(30, "\r\n                            ");
            builder.OpenElement(31, "span");
            builder.AddAttribute(32, "class", "pcb-rule-law");
            builder.AddMarkupContent(33, "（");
            builder.AddContent(34, rule.LawRef);
            builder.AddMarkupContent(35, "）");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        // The forbidden-terms item is added after the loop, so it is always the last entry in the
        // list and renders even when BannerRules is empty.
        builder.OpenElement(36, "li");
        builder.AddAttribute(37, "class", "pcb-forbidden");
        builder.AddMarkupContent(38, "<strong>常见违禁词：</strong>");

        // Only the first 12 terms, in the service's order, are shown, joined with the Chinese
        // enumeration comma: 20 terms show the first 12, and 5 terms show all 5.
        var forbiddenList = string.Join("、", Compliance.ForbiddenTerms.Take(12).Select(t => t.Term));
        builder.OpenElement(39, "span");
        builder.AddAttribute(40, "class", "pcb-forbidden-list");
        builder.AddContent(41, forbiddenList);
        // The trailing ellipsis is fixed markup and is added whatever the number of terms.
        builder.AddMarkupContent(42, " …");
        builder.CloseElement();

        builder.AddMarkupContent(43, "\r\n                    ");
        // This note is static text. The scan it mentions is not performed by this component.
        builder.AddMarkupContent(44, "<span class=\"pcb-forbidden-note\">保存时系统会自动扫描并阻断</span>");
        builder.CloseElement();

        // These three closes end the ul, the pcb-body div and the outer pcb-banner div, in that
        // order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderCollapsed(RenderTreeBuilder builder)
    {
        // The whole strip is the click target, so any click on it, including on its icon and text,
        // calls OnExpandClick.
        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "pcb-banner-collapsed");
        builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnExpandClick));
        builder.AddAttribute(48, "title", "点击展开合规提示");
        builder.AddMarkupContent(49, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.2\"><path d=\"M10.29 3.86 1.82 18a2 2 0 0 0 1.71 3h16.94a2 2 0 0 0 1.71-3L13.71 3.86a2 2 0 0 0-3.42 0z\"></path>\r\n            <line x1=\"12\" y1=\"9\" x2=\"12\" y2=\"13\"></line>\r\n            <line x1=\"12\" y1=\"17\" x2=\"12.01\" y2=\"17\"></line></svg>\r\n        ");
        builder.AddMarkupContent(50, "<span>药品促销合规提示（已收起，点击展开）</span>");
        builder.CloseElement();
    }

    /// <summary>
    /// The block is plain global CSS. Every selector carries the pcb- prefix, so it matches only
    /// elements that use those classes.
    /// </summary>
    private const string BannerStyles = @"<style>
    .pcb-banner {
        display: flex;
        gap: 12px;
        padding: 14px 16px;
        background: linear-gradient(0deg, #fff7e6 0%, #ffeed7 100%);
        border: 1px solid #ff7a45;
        border-left: 4px solid #d4380d;
        border-radius: 6px;
        margin: 12px 16px;
        font-size: 13px;
        color: #4a1809;
        line-height: 1.6;
        box-shadow: 0 1px 3px rgba(212, 56, 13, 0.08);
    }

    .pcb-icon {
        flex-shrink: 0;
        width: 28px;
        height: 28px;
        color: #d4380d;
        display: flex;
        align-items: flex-start;
        padding-top: 2px;
    }

    .pcb-body {
        flex: 1;
        min-width: 0;
    }

    .pcb-header {
        display: flex;
        align-items: center;
        gap: 8px;
        margin-bottom: 8px;
    }

    .pcb-title {
        font-weight: 700;
        font-size: 14px;
        color: #d4380d;
    }

    .pcb-subtitle {
        font-size: 12px;
        color: #ad2102;
        font-weight: 500;
    }

    .pcb-spacer {
        flex: 1;
    }

    .pcb-action-btn {
        background: transparent;
        border: 1px solid #d4380d;
        color: #d4380d;
        font-size: 12px;
        padding: 3px 10px;
        border-radius: 4px;
        cursor: pointer;
        white-space: nowrap;
    }

    .pcb-action-btn:hover {
        background: #d4380d;
        color: #fff;
    }

    .pcb-list {
        margin: 0;
        padding: 0;
        list-style: none;
    }

    .pcb-item {
        display: flex;
        gap: 6px;
        padding: 2px 0;
    }

    .pcb-bullet {
        color: #d4380d;
        font-weight: 700;
        flex-shrink: 0;
    }

    .pcb-item-body {
        flex: 1;
    }

    .pcb-rule-title {
        font-weight: 600;
        color: #4a1809;
    }

    .pcb-rule-detail {
        color: #7a3a1a;
    }

    .pcb-rule-law {
        color: #ad2102;
        font-size: 12px;
    }

    .pcb-forbidden {
        margin-top: 6px;
        padding: 6px 10px;
        background: rgba(212, 56, 13, 0.08);
        border-radius: 4px;
        font-size: 12.5px;
    }

    .pcb-forbidden strong {
        color: #ad2102;
    }

    .pcb-forbidden-list {
        color: #4a1809;
    }

    .pcb-forbidden-note {
        color: #ad2102;
        font-size: 11.5px;
        margin-left: 6px;
        font-style: italic;
    }

    .pcb-banner-collapsed {
        display: inline-flex;
        align-items: center;
        gap: 6px;
        margin: 8px 16px;
        padding: 6px 12px;
        background: #fff2e8;
        border: 1px dashed #ff7a45;
        border-radius: 4px;
        color: #d4380d;
        font-size: 12px;
        cursor: pointer;
        user-select: none;
    }

    .pcb-banner-collapsed:hover {
        background: #ffe7d4;
    }

    .pcb-banner-collapsed svg {
        flex-shrink: 0;
    }
</style>";
}
