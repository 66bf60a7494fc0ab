/*
 * Renders a summary card by writing the Blazor render tree directly: a header with an AntDesign
 * icon and a title, then a body holding a large currency amount, an optional row of KPI tiles and
 * optional rows supplied by the caller. BuildRenderTree fixes this order and calls the three body
 * helpers one after another, each adding its elements inside the body div it has opened. The
 * card's CSS goes out as an inline style block after the card element on every render, so each
 * instance carries its own copy of the osc- rules.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

public class OrderSummaryCard : ComponentBase
{
    /// <summary>标题（如「来源采购单」）</summary>
    [Parameter] public string Title { get; set; } = string.Empty;

    /// <summary>标题前的图标（AntDesign 图标名，如 "profile"、"file-done"）</summary>
    [Parameter] public string IconType { get; set; } = "profile";

    /// <summary>金额标签（如「含税合计」「订单金额」）</summary>
    [Parameter] public string AmountLabel { get; set; } = "合计金额";

    /// <summary>合计金额（大号数字）</summary>
    [Parameter] public decimal Amount { get; set; }

    /// <summary>
    /// 关键指标瓦片（正品数 / 赠品数 / 样品数…）。每个瓦片一个大数字 + 小标签。
    /// 为空或null时整块瓦片区不渲染。
    /// </summary>
    [Parameter] public List<KpiItem> Kpis { get; set; } = [];

    /// <summary>
    /// 单据信息行 —— 通过子内容直接传 &lt;div class="osc-row"&gt;，标签左、值右，由本组件统一包裹。
    /// 为null时整块单据信息区不渲染。
    /// </summary>
    [Parameter] public RenderFragment? MetaRows { get; set; }

    /// <summary>
    /// One tile in the KPI row. Value is a string, so the caller formats numbers before passing
    /// them in, and both fields are rendered as encoded text.
    /// </summary>
    public class KpiItem
    {
        public string Label { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
    }

    /// <summary>
    /// Sequence numbers are fixed literals at each call site, not counters, because the diff
    /// matches frames by them. Each helper owns a distinct range (header 2-9, body 11-12, amount
    /// 13-22, KPIs 23-34, meta 35-37, trailing markup 38-39), so any new call needs a number that
    /// is not already used.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "promo-v2-card osc-card");

        RenderHeader(builder);
        builder.AddMarkupContent(10, "\n\n    ");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "osc-body");
        RenderAmount(builder);
        RenderKpis(builder);
        RenderMeta(builder);
        builder.CloseElement();

        builder.CloseElement();

        // The style block is added after the card div is closed, so it is a sibling of the card
        // rather than part of its content.
        builder.AddMarkupContent(38, "\n\n");
        builder.AddMarkupContent(39, CardStyles);
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "promo-v2-card-header");

        builder.OpenComponent<AntDesign.Icon>(4);
        builder.AddAttribute(5, "Type", IconType);
        builder.AddAttribute(6, "Theme", "outline");
        builder.CloseComponent();

        builder.AddMarkupContent(7, "\n        ");
        builder.OpenElement(8, "span");
        builder.AddContent(9, Title);
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderAmount(RenderTreeBuilder builder)
    {
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "osc-amount");

        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "osc-amount-label");
        builder.AddContent(17, AmountLabel);
        builder.CloseElement();

        builder.AddMarkupContent(18, "\n            ");
        builder.OpenElement(19, "span");
        builder.AddAttribute(20, "class", "osc-amount-value");
        builder.AddMarkupContent(21, "<em>¥</em>");
        // N2 formats with the current culture and always gives two decimals: 12345.6 renders as
        // 12,345.60 under a culture that groups with commas. The ¥ sign is fixed markup in the
        // preceding em and is not part of the format.
        builder.AddContent(22, Amount.ToString("N2"));
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderKpis(RenderTreeBuilder builder)
    {
        // Kpis defaults to an empty list, but a parent can still pass null, so both cases skip the
        // whole grid, including its wrapper div.
        if (Kpis == null || Kpis.Count == 0)
            return;

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "osc-kpis");
        // The column count equals the tile count, so all tiles sit in one row: 3 items give
        // repeat(3, 1fr), which is three equal columns.
        builder.AddAttribute(25, "style", "grid-template-columns: repeat(" + Kpis.Count.ToString() + ", 1fr);");

        // Every iteration reuses sequence numbers 26-34. Loops are expected to do this, because
        // each tile comes from the same call sites.
        foreach (var kpi in Kpis)
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "osc-kpi");

            builder.OpenElement(28, "span");
            builder.AddAttribute(29, "class", "osc-kpi-value");
            builder.AddContent(30, kpi.Value);
            builder.CloseElement();

            builder.AddMarkupContent(31, "\n                        ");
            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "class", "osc-kpi-label");
            builder.AddContent(34, kpi.Label);
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderMeta(RenderTreeBuilder builder)
    {
        // Only null hides this section. An empty fragment still produces the osc-meta div with its
        // top border.
        if (MetaRows == null)
            return;

        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "osc-meta");
        // The fragment is inserted as it is. The .osc-meta .osc-row rules in CardStyles apply only
        // if the caller's rows use the osc-row, label and value classes.
        builder.AddContent(37, MetaRows);
        builder.CloseElement();
    }

    private const string CardStyles = @"<style>
    /* 顶部 3px 品牌渐变饰线（promo-v2-card 自带 overflow:hidden，圆角自动裁齐） */
    .osc-card {
        position: relative;
    }
    .osc-card::before {
        content: """";
        position: absolute;
        top: 0;
        left: 0;
        right: 0;
        height: 3px;
        background: linear-gradient(90deg, #1677ff 0%, #69b1ff 60%, #91caff 100%);
    }

    .osc-body {
        padding: 14px 16px 12px;
    }

    /* ── 金额区 ── */
    .osc-amount {
        display: flex;
        flex-direction: column;
        gap: 2px;
        padding: 10px 14px 12px;
        border-radius: 8px;
        background: linear-gradient(135deg, #f5f9ff 0%, #eef5ff 100%);
        border: 1px solid #d6e4ff;
    }
    .osc-amount-label {
        font-size: 12px;
        color: #5b6b7b;
        letter-spacing: 0.3px;
    }
    .osc-amount-value {
        font-size: 26px;
        line-height: 1.15;
        font-weight: 700;
        color: #0958d9;
        font-variant-numeric: tabular-nums;
        letter-spacing: 0.3px;
    }
    .osc-amount-value em {
        font-style: normal;
        font-size: 15px;
        font-weight: 600;
        margin-right: 2px;
    }

    /* ── KPI 瓦片 ── */
    .osc-kpis {
        display: grid;
        gap: 8px;
        margin-top: 10px;
    }
    .osc-kpi {
        display: flex;
        flex-direction: column;
        align-items: center;
        gap: 1px;
        padding: 8px 4px 7px;
        border-radius: 6px;
        background: #f6f8f7;
        border: 1px solid var(--border-light, #d7e0dd);
    }
    .osc-kpi-value {
        font-size: 17px;
        font-weight: 650;
        color: #1f2937;
        font-variant-numeric: tabular-nums;
        line-height: 1.2;
    }
    .osc-kpi-label {
        font-size: 11px;
        color: #7a8894;
        letter-spacing: 0.3px;
    }

    /* ── 单据信息行 ── */
    .osc-meta {
        margin-top: 12px;
        border-top: 1px solid var(--border-light, #d7e0dd);
        padding-top: 6px;
    }
    .osc-meta .osc-row {
        display: flex;
        align-items: center;
        justify-content: space-between;
        gap: 12px;
        padding: 5px 0;
        font-size: 12.5px;
    }
    .osc-meta .osc-row + .osc-row {
        border-top: 1px dashed #eef1f0;
    }
    .osc-meta .osc-row .label {
        color: #8c9196;
        flex-shrink: 0;
    }
    .osc-meta .osc-row .value {
        color: #3d4a54;
        font-weight: 500;
        font-variant-numeric: tabular-nums;
        text-align: right;
    }
    .osc-meta .osc-row .value.wrap {
        max-width: 180px;
        word-break: break-all;
        font-weight: 400;
    }
    .osc-meta .osc-row .ant-tag {
        margin: 0;
    }
</style>";
}
