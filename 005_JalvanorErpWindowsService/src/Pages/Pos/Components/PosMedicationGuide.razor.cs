/*
 * Renders a modal medication guide for the lines of a POS sale, building the render tree directly
 * rather than from Razor markup. While Visible is false BuildRenderTree draws nothing. Otherwise
 * it nests a backdrop and a panel and hands off to RenderHeader, RenderSubHeader, one RenderItem
 * per named line and RenderFooter. Each helper runs inside its own region, so its sequence numbers
 * can start again at zero. Closing and printing are only passed to the parent through OnClose and
 * OnPrint, and ShouldRender limits redraws to changes in visibility or item count.
 */
using Jalvanor.Erp.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// 用药指导单组件 —— 在 POS 结账页面内直接渲染 overlay + panel。
/// </summary>
public class PosMedicationGuide : ComponentBase
{
    /// <summary>
    /// These constant fragments are written with AddMarkupContent, so they are inserted as raw
    /// HTML, unlike AddContent text, which is encoded; item values are kept out of them and
    /// rendered through AddContent instead.
    /// </summary>
    private const string TitleMarkup =
        "<div class=\"med-guide-header-left\"><svg width=\"22\" height=\"22\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-green)\" stroke-width=\"2\" aria-hidden=\"true\"><path d=\"M12 22s8-4 8-10V5l-8-3-8 3v7c0 6 8 10 8 10z\"></path></svg>" +
        "<h3 class=\"med-guide-title\">用药指导单</h3></div>";

    private const string PrintButtonMarkup =
        "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\"><polyline points=\"6 9 6 2 18 2 18 9\"></polyline>" +
        "<path d=\"M6 18H4a2 2 0 01-2-2v-5a2 2 0 012-2h16a2 2 0 012 2v5a2 2 0 01-2 2h-2\"></path>" +
        "<rect x=\"6\" y=\"14\" width=\"12\" height=\"8\"></rect></svg>打印";

    private const string CloseButtonMarkup =
        "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\"><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>";

    private const string DosageLabelMarkup =
        "<span class=\"med-guide-field-label\"><svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\"><circle cx=\"12\" cy=\"12\" r=\"10\"></circle><polyline points=\"12 6 12 12 16 14\"></polyline></svg>用法用量</span>";

    private const string IndicationLabelMarkup =
        "<span class=\"med-guide-field-label\">适应症</span>";

    private const string StorageLabelMarkup =
        "<span class=\"med-guide-field-label\"><svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\"><rect x=\"2\" y=\"7\" width=\"20\" height=\"14\" rx=\"2\"></rect><path d=\"M16 7V5a4 4 0 00-8 0v2\"></path></svg>储存条件</span>";

    private const string RxCautionMarkup =
        "<div class=\"med-guide-caution\"><svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\"><path d=\"M10.29 3.86L1.82 18a2 2 0 001.71 3h16.94a2 2 0 001.71-3L13.71 3.86a2 2 0 00-3.42 0z\"></path>" +
        "<line x1=\"12\" y1=\"9\" x2=\"12\" y2=\"13\"></line><line x1=\"12\" y1=\"17\" x2=\"12.01\" y2=\"17\"></line></svg>处方药，请遵医嘱或在药师指导下使用</div>";

    /// <summary>
    /// Owned by the parent and only read here; when it is false the tree is left empty, so the
    /// whole overlay leaves the DOM.
    /// </summary>
    [Parameter]
    public bool Visible { get; set; }

    /// <summary>
    /// A null list renders an empty list body, and lines whose GoodName is null or empty are
    /// skipped in BuildRenderTree.
    /// </summary>
    [Parameter]
    public List<SaleListDto>? Items { get; set; }

    /// <summary>
    /// Raised by both the backdrop click and the header close button; the guide only disappears
    /// once the parent clears Visible, since this component just forwards the click.
    /// </summary>
    [Parameter]
    public EventCallback OnClose { get; set; }

    [Parameter]
    public EventCallback OnPrint { get; set; }

    /// <summary>门店名称</summary>
    [Parameter]
    public string StoreName { get; set; } = "示例门店";

    /// <summary>
    /// Checks every line, including those BuildRenderTree skips for an empty GoodName, so such a
    /// line can still add the prescription tip to the footer; a null Items yields false through the
    /// == true comparison.
    /// </summary>
    private bool HasRxDrugs => Items?.Any(i => PosCategoryBadge.IsRxDrug(i.GoodType, i.DrugType)) == true;

    /// <summary>
    /// Redraws only when Visible or the item count differs from the snapshot taken at the previous
    /// check, and it updates that snapshot here, so each change is reported once. Edited line
    /// fields, a new StoreName, or a different list of the same length don't redraw on their own:
    /// going from 3 lines to 3 other lines keeps the count at 3 and returns false.
    /// </summary>
    protected override bool ShouldRender()
    {
        bool dirty = false;
        if (SnapVisible != Visible) { SnapVisible = Visible; dirty = true; }
        if (SnapItemCount != (Items?.Count ?? 0)) { SnapItemCount = Items?.Count ?? 0; dirty = true; }
        if (dirty) return true;
        return false;
    }

    /// <summary>
    /// Last Visible value and item count seen by ShouldRender, which is their only writer; a null
    /// Items is recorded as 0.
    /// </summary>
    private bool SnapVisible;
    private int SnapItemCount;

    private async Task OnCloseClick()
    {
        await OnClose.InvokeAsync();
    }

    private async Task OnPrintClick()
    {
        await OnPrint.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Returning before any element is opened leaves an empty tree, so hiding removes the
        // backdrop and panel rather than just styling them hidden.
        if (!Visible)
        {
            return;
        }

        // 遮罩层：点击空白处关闭
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "med-guide-backdrop");
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
        builder.AddAttribute(3, "role", "dialog");
        builder.AddAttribute(4, "aria-modal", "true");
        builder.AddAttribute(5, "aria-label", "用药指导单");

        // 面板：阻止点击冒泡到遮罩层
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "med-guide-panel");
        // Clicks on the header buttons still run their own handlers first; propagation is only cut
        // off when the click reaches the panel.
        builder.AddEventStopPropagationAttribute(8, "onclick", true);

        // Regions give each helper a separate sequence-number space, so the helpers can reuse 0,
        // 1, 2 without clashing with the numbers used here.
        builder.OpenRegion(10);
        RenderHeader(builder);
        builder.CloseRegion();

        builder.OpenRegion(20);
        RenderSubHeader(builder);
        builder.CloseRegion();

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "med-guide-list");
        if (Items != null)
        {
            foreach (SaleListDto item in Items)
            {
                if (string.IsNullOrEmpty(item.GoodName))
                {
                    continue;
                }

                // Every line reuses region 32 with no key, so the diff matches lines by position;
                // inserting a line near the top re-renders every line after it.
                builder.OpenRegion(32);
                RenderItem(builder, item);
                builder.CloseRegion();
            }
        }
        builder.CloseElement();

        builder.OpenRegion(40);
        RenderFooter(builder);
        builder.CloseRegion();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "med-guide-header");
        builder.AddMarkupContent(2, TitleMarkup);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "med-guide-header-actions");

        builder.OpenElement(5, "button");
        builder.AddAttribute(6, "class", "pos-btn pos-btn-ghost med-guide-print-btn");
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPrintClick));
        builder.AddAttribute(8, "title", "打印用药指导单");
        builder.AddMarkupContent(9, PrintButtonMarkup);
        builder.CloseElement();

        builder.OpenElement(10, "button");
        builder.AddAttribute(11, "class", "pos-btn pos-btn-ghost med-guide-close-btn");
        builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
        builder.AddAttribute(13, "aria-label", "关闭");
        builder.AddMarkupContent(14, CloseButtonMarkup);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderSubHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "med-guide-subheader");

        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "med-guide-store");
        builder.AddContent(4, StoreName);
        builder.CloseElement();

        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "med-guide-date");
        // Uses the local clock at render time, so the date only advances when ShouldRender allows
        // a redraw; M and d drop leading zeros, so single-digit months and days show one digit.
        builder.AddContent(7, DateTime.Now.ToString("yyyy年M月d日"));
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderItem(RenderTreeBuilder builder, SaleListDto item)
    {
        // Both flags come from PosCategoryBadge and decide the badge, the Rx styling and whether
        // the line gets a details body.
        bool isRx = PosCategoryBadge.IsRxDrug(item.GoodType, item.DrugType);
        bool isDrug = PosCategoryBadge.IsDrug(item.GoodType);
        // Rx lines always get a body, even with no text fields, because the prescription caution
        // sits at its end; other lines get one only if dosage, storage or indication has
        // non-whitespace text.
        bool hasDetails = isRx
            || !string.IsNullOrWhiteSpace(item.EachDos)
            || !string.IsNullOrWhiteSpace(item.StorageCondition)
            || !string.IsNullOrWhiteSpace(item.EfccAtd);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "med-guide-item " + (isRx ? "med-guide-item--rx" : ""));

        // 品名 + 分类角标
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "med-guide-item-header");
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "med-guide-drug-name");
        builder.AddContent(6, item.GoodName);
        builder.CloseElement();
        // Badges appear only for drug goods, and Rx takes priority; otherwise a DrugType of 0
        // shows OTC, 2 shows 双轨, and any other value shows no badge. Each branch has its own
        // sequence number, so the diff can tell which badge is present.
        if (isDrug)
        {
            if (isRx)
            {
                builder.AddMarkupContent(7, "<span class=\"med-guide-rx-badge\">Rx</span>");
            }
            else if (item.DrugType == 0)
            {
                builder.AddMarkupContent(8, "<span class=\"med-guide-otc-badge\">OTC</span>");
            }
            else if (item.DrugType == 2)
            {
                builder.AddMarkupContent(9, "<span class=\"med-guide-otc-badge\">双轨</span>");
            }
        }
        builder.CloseElement();

        // 规格 / 厂家 / 数量
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "med-guide-item-meta");
        if (!string.IsNullOrWhiteSpace(item.Spec))
        {
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "med-guide-meta-tag");
            builder.AddContent(14, item.Spec);
            builder.CloseElement();
        }
        if (!string.IsNullOrWhiteSpace(item.Factory))
        {
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "med-guide-meta-tag");
            builder.AddContent(17, item.Factory);
            builder.CloseElement();
        }
        builder.OpenElement(18, "span");
        builder.AddAttribute(19, "class", "med-guide-meta-tag");
        // Format 0.## drops trailing zeros and rounds to two places: 2.50 gives x2.5, 3 gives x3
        // and 1.256 gives x1.26, followed by the trading unit.
        builder.AddContent(20, $"x{item.Quantity.ToString("0.##")} {item.TradingUnit}");
        builder.CloseElement();
        builder.CloseElement();

        if (hasDetails)
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "med-guide-item-body");

            // Fields always appear in the order dosage, indication, storage, with values trimmed.
            // Each call gets its own region because RenderField numbers from 0.
            if (!string.IsNullOrWhiteSpace(item.EachDos))
            {
                builder.OpenRegion(23);
                RenderField(builder, DosageLabelMarkup, "med-guide-field-value med-guide-field-value--dosage", item.EachDos.Trim());
                builder.CloseRegion();
            }
            if (!string.IsNullOrWhiteSpace(item.EfccAtd))
            {
                builder.OpenRegion(24);
                RenderField(builder, IndicationLabelMarkup, "med-guide-field-value", item.EfccAtd.Trim());
                builder.CloseRegion();
            }
            if (!string.IsNullOrWhiteSpace(item.StorageCondition))
            {
                builder.OpenRegion(25);
                RenderField(builder, StorageLabelMarkup, "med-guide-field-value", item.StorageCondition.Trim());
                builder.CloseRegion();
            }
            if (isRx)
            {
                builder.AddMarkupContent(26, RxCautionMarkup);
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Pairs a raw-markup label with an encoded value, so only the constant label fragments should
    /// be passed as labelMarkup.
    /// </summary>
    private static void RenderField(RenderTreeBuilder builder, string labelMarkup, string valueClass, string value)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "med-guide-field");
        builder.AddMarkupContent(2, labelMarkup);
        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", valueClass);
        builder.AddContent(5, value);
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "med-guide-footer");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "med-guide-tips");
        builder.AddMarkupContent(4, "<div class=\"med-guide-tips-title\">温馨提示</div>");
        builder.OpenElement(5, "ul");
        builder.AddAttribute(6, "class", "med-guide-tips-list");
        builder.AddMarkupContent(7,
            "<li>请按照说明书或药师指导按时按量服用</li>" +
            "<li>如出现不适症状，请及时停药并咨询医师</li>" +
            "<li>药品请放置于儿童不易触及处</li>");
        // The prescription tip is added once for the whole list when any line is Rx, separately
        // from each Rx line's own caution block.
        if (HasRxDrugs)
        {
            builder.AddMarkupContent(8, "<li>处方药请严格遵医嘱使用，不可自行增减剂量</li>");
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(9, "<div class=\"med-guide-qr-hint\">如有用药疑问，请咨询店内药师</div>");

        builder.CloseElement();
    }
}
