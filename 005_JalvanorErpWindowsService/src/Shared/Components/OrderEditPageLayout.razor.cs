/*
 * Renders a shared order-editing page inside a FrameContainer and keeps no state of its own. The
 * caller supplies every variable part as a parameter, and the component places each one into a
 * fixed slot. The slots run in this order: the header (back button, title, status tag, actions),
 * the head-info section with the order number and form fields, an optional collapsed more-info
 * panel, extra sections, the detail section with its toolbar and grid, and the summary bar. Most
 * slots are skipped when their fragment is null, but the header-right and grid-area wrappers are
 * always emitted, empty if their fragment is missing.
 */
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

/// <summary>
/// 订单编辑页面统一布局组件
/// </summary>
public class OrderEditPageLayout : ComponentBase
{
    [Parameter] public string? OrderNo { get; set; }
    [Parameter] public EventCallback OnBack { get; set; }
    [Parameter] public RenderFragment? StatusTag { get; set; }
    [Parameter] public RenderFragment? HeaderActions { get; set; }
    [Parameter] public RenderFragment? FormFields { get; set; }
    [Parameter] public RenderFragment? MoreInfoContent { get; set; }
    [Parameter] public RenderFragment? ExtraSections { get; set; }
    [Parameter] public RenderFragment? DetailToolbar { get; set; }
    [Parameter] public RenderFragment? GridContent { get; set; }
    [Parameter] public RenderFragment? SummaryContent { get; set; }
    /// <summary>
    /// Shown in the header h2, and empty by default.
    /// </summary>
    [Parameter] public string Title { get; set; } = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The whole page is rendered as the child content of FrameContainer.
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)BuildPage);
        builder.CloseComponent();
    }

    private void BuildPage(RenderTreeBuilder builder)
    {
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "order-edit-page");

        // 页头
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "order-edit-header");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "order-edit-header-left");
        builder.OpenComponent<Button>(8);
        // The back button only raises the caller's OnBack. What happens next is up to the caller.
        builder.AddAttribute(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(11, "← 返回")));
        builder.CloseComponent();
        builder.OpenElement(13, "h2");
        builder.AddContent(14, Title);
        builder.CloseElement();
        if (StatusTag != null)
        {
            builder.AddContent(15, StatusTag);
        }
        builder.CloseElement();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "order-edit-header-right");
        if (HeaderActions != null)
        {
            builder.AddContent(19, HeaderActions);
        }
        builder.CloseElement();

        builder.CloseElement();

        // 表头信息
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "order-edit-section");

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "order-edit-section-body");
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "order-edit-section-title");
        builder.OpenElement(27, "span");
        builder.AddAttribute(28, "class", "order-no-tag");
        // Fixed label markup. Only the number that follows it varies.
        builder.AddMarkupContent(29, "<span class=\"order-no-tag-label\">单据编号</span>\n                        ");
        builder.OpenElement(30, "span");
        builder.AddAttribute(31, "class", "order-no-tag-value");
        // A null or empty OrderNo shows 系统自动生成 in place of a number.
        builder.AddContent(32, string.IsNullOrEmpty(OrderNo) ? "系统自动生成" : OrderNo);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        if (FormFields != null)
        {
            builder.AddContent(33, FormFields);
        }
        builder.CloseElement();

        // The collapse is built only when there is more-info content to put in it.
        if (MoreInfoContent != null)
        {
            builder.OpenComponent<Collapse>(34);
            // No key is active by default, so the 更多信息 panel starts collapsed.
            builder.AddAttribute(35, "DefaultActiveKey", Array.Empty<string>());
            builder.AddAttribute(36, "Bordered", false);
            builder.AddAttribute(37, "Class", "order-edit-collapse");
            builder.AddAttribute(38, "ChildContent", (RenderFragment)(collapse =>
            {
                collapse.OpenComponent<Panel>(39);
                collapse.AddAttribute(40, "Key", "more");
                collapse.AddAttribute(41, "Header", "更多信息");
                collapse.AddAttribute(42, "ChildContent", (RenderFragment)(panel => panel.AddContent(43, MoreInfoContent)));
                collapse.CloseComponent();
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();

        // Extra sections sit between the head-info section and the detail section, outside both of
        // them.
        if (ExtraSections != null)
        {
            builder.AddContent(44, ExtraSections);
        }

        // 明细区
        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "order-edit-section order-edit-detail-section");
        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "order-edit-section-body");
        // The toolbar gets its own wrapper only when one is supplied.
        if (DetailToolbar != null)
        {
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "order-edit-goods-select");
            builder.AddContent(51, DetailToolbar);
            builder.CloseElement();
        }
        // The grid-area div is rendered even when GridContent is null.
        builder.OpenElement(52, "div");
        builder.AddAttribute(53, "class", "order-edit-grid-area");
        if (GridContent != null)
        {
            builder.AddContent(54, GridContent);
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // 汇总栏
        if (SummaryContent != null)
        {
            // The summary bar and its wrapper appear only when SummaryContent is set.
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "order-edit-summary-bar");
            builder.AddContent(57, SummaryContent);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
