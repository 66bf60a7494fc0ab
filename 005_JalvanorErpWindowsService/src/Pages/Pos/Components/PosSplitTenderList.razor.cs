/*
 * Lists each payment already taken in a split payment with its display name and amount, followed
 * by a total row and an undo button that forwards clicks to the parent's OnUndoLast. The parent
 * supplies both Tenders and TotalPaidAmount, and the total is displayed as given rather than
 * summed from the rows. ShouldRender and OnAfterRender together skip re-rendering unless the
 * tender count or the total has changed since the last render.
 */
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// 混合付款已支付列表组件
/// </summary>
public class PosSplitTenderList : ComponentBase
{
    private const string CssScope = "b-sflidubmes";

    [Parameter] public decimal TotalPaidAmount { get; set; }
    [Parameter] public List<PaymentTender> Tenders { get; set; } = [];
    [Parameter] public EventCallback OnUndoLast { get; set; }

    /// <summary>
    /// Snapshot of the last rendered count and total, written after each render and compared in
    /// ShouldRender.
    /// </summary>
    private int _prevTenderCount;
    private decimal _prevTotal;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "split-tender-list pos-card");
        builder.AddAttribute(2, CssScope);

        // 标题与撤销按钮
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "split-tender-header");
        builder.AddAttribute(5, CssScope);
        builder.AddMarkupContent(6, "<span class=\"split-tender-title\" b-sflidubmes>已付款</span>\n        ");
        builder.OpenElement(7, "button");
        builder.AddAttribute(8, "class", "split-tender-undo");
        // Wraps the parent's callback; this component never changes Tenders itself.
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnUndoLast));
        builder.AddAttribute(10, CssScope);
        builder.AddMarkupContent(11, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" b-sflidubmes><polyline points=\"1 4 1 10 7 10\" b-sflidubmes></polyline>\n                <path d=\"M3.51 15a9 9 0 105.64-11.46L1 10\" b-sflidubmes></path></svg>\n            撤销\n        ");
        builder.CloseElement();
        builder.CloseElement();

        // 已付明细
        foreach (var tender in Tenders)
        {
            // One row per tender in list order; "N2" uses the current culture, so 1234.5 shows as
            // ¥1,234.50 under a culture that groups with commas.
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "split-tender-row");
            builder.AddAttribute(14, CssScope);
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "tender-type");
            builder.AddAttribute(17, CssScope);
            builder.AddContent(18, tender.DisplayName);
            builder.CloseElement();
            builder.AddMarkupContent(19, "\n            ");
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "tender-amount");
            builder.AddAttribute(22, CssScope);
            builder.AddMarkupContent(23, "¥");
            builder.AddContent(24, tender.Amount.ToString("N2"));
            builder.CloseElement();
            builder.CloseElement();
        }

        // 合计
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "split-tender-row split-tender-total");
        builder.AddAttribute(27, CssScope);
        builder.AddMarkupContent(28, "<span b-sflidubmes>已付合计</span>\n        ");
        builder.OpenElement(29, "span");
        builder.AddAttribute(30, CssScope);
        builder.AddMarkupContent(31, "¥");
        builder.AddContent(32, TotalPaidAmount.ToString("N2"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Blazor does not consult this for the first render. Afterwards, adding a tender changes Count
    /// and redraws the list, while a parameter update that leaves both the count and the total
    /// equal is skipped even if row contents differ.
    /// </summary>
    protected override bool ShouldRender()
    {
        if (Tenders.Count != _prevTenderCount || TotalPaidAmount != _prevTotal)
        {
            return true;
        }
        return false;
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // Recorded after rendering so that the next ShouldRender compares against what is actually
        // on screen.
        _prevTenderCount = Tenders.Count;
        _prevTotal = TotalPaidAmount;
    }
}
