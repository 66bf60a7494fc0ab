/*
 * Renders the checkout's order summary panel with a hand-built render tree: a header with the
 * order number, one row for each line in Details, a trace-code status strip and a split of the
 * lines into insured and self-paid groups. Each row and the strip get their trace state from
 * PosSaleSessionService, which reads it from the line's Remark. The money-total parameters are not
 * drawn here; they only take part in the change check in ShouldRender. ShouldRender compares the
 * current parameters with a snapshot in the Prev fields and refreshes that snapshot whenever it
 * allows a render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Common.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using AntDesign;
using Jalvanor.Erp.Windows.Service.Services;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// 结算右侧：订单摘要（紧凑货币化面板）
/// 展现商品明细、追溯码合规状态与医保/自费覆盖概览
/// </summary>
public class PosOrderSummary : ComponentBase
{
    // ShouldRender 缓存
    private int    PrevDetailsCount    = -1;
    /// <summary>
    /// The -1 starting values make the first check differ, because a line count is never negative.
    /// </summary>
    private decimal PrevTotalPayable   = -1;
    private decimal PrevMoling         = -1;
    private decimal PrevPointsDeduct   = -1;
    private decimal PrevTotalSaleAmount = -1;
    private decimal PrevTotalDiscountAmount = -1;
    private decimal PrevTotalDueAmount  = -1;
    private string  PrevOrderNo         = string.Empty;
    private int     PrevTracedCount     = -1;
    /// <summary>销售单号（订单摘要头部右侧展示）</summary>
    [Parameter] public string OrderNo { get; set; } = string.Empty;

    /// <summary>已选商品明细列表</summary>
    [Parameter] public List<SaleListDto> Details { get; set; } = new();

    /// <summary>商品总金额（应收，不含折扣前）</summary>
    [Parameter] public decimal TotalSaleAmount { get; set; }

    /// <summary>系统折扣或优惠减免总额</summary>
    [Parameter] public decimal TotalDiscountAmount { get; set; }

    /// <summary>当前订单的总应收价格（含零钱抹分）</summary>
    [Parameter] public decimal TotalDueAmount { get; set; }

    /// <summary>零头明零（抹去的金额）</summary>
    [Parameter] public decimal MolingAmount { get; set; }

    /// <summary>积分 & 余额抵扣金额</summary>
    [Parameter] public decimal PointsDeductAmount { get; set; }

    /// <summary>积分 & 余额抵扣积分数</summary>
    [Parameter] public decimal PointsDeductPoints { get; set; }

    /// <summary>最终应付（扣除减免后）</summary>
    [Parameter] public decimal TotalPayable { get; set; }

    /// <summary>
    /// Sequence numbers are fixed literals, one for each call site. Inside the loop every row
    /// reuses 20 to 64, and since no keys are set, the diff matches rows by their position in
    /// Details.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // This outer region element stays open until the last CloseElement at the end of the
        // method, and every section below nests inside it.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "checkout-left");
        builder.AddAttribute(2, "role", "region");
        builder.AddAttribute(3, "aria-label", "订单摘要");
        builder.AddAttribute(4, "b-4zlj4mi4k1");

        // 标题 + 单号
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "checkout-section-title");
        builder.AddAttribute(7, "id", "order-summary-heading");
        builder.AddAttribute(8, "b-4zlj4mi4k1");
        builder.AddMarkupContent(9, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-4zlj4mi4k1><path d=\"M6 2L3 6v14a2 2 0 002 2h14a2 2 0 002-2V6l-3-4z\" b-4zlj4mi4k1></path>\r\n            <line x1=\"3\" y1=\"6\" x2=\"21\" y2=\"6\" b-4zlj4mi4k1></line></svg>\r\n        订单摘要\r\n        ");
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "checkout-order-no");
        builder.AddAttribute(12, "b-4zlj4mi4k1");
        // "---" appears only when OrderNo is null. An empty order number renders as an empty span.
        builder.AddContent(13, OrderNo ?? "---");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(14, "\r\n\r\n    ");

        // 商品明细列表
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "checkout-items");
        builder.AddAttribute(17, "role", "list");
        builder.AddAttribute(18, "aria-label", "已选商品列表");
        builder.AddAttribute(19, "b-4zlj4mi4k1");
        // Details must not be null, because Count is read directly. It starts as an empty list,
        // which renders an empty list element and no rows.
        for (int i = 0; i < Details.Count; i++)
        {
            var item          = Details[i];
            // A line counts as insured whenever MedicalInsuranceCode is non-empty. The coverage
            // split below uses the same test, so each line falls into exactly one of the two
            // groups.
            var isInsured     = !string.IsNullOrEmpty(item.MedicalInsuranceCode);
            // The row badge depends on the extracted code being non-empty, while the strip counts
            // below use HasTraceCode on the same Remark.
            var traceCode     = PosSaleSessionService.ExtractTraceCode(item.Remark);
            // These four goods types are the ones that need a trace code. The same list is
            // repeated for traceRequired, so change both together.
            var requiresTrace = item.GoodType.GetValueOrDefault() is GoodsType.WesternMedicine
                                                                  or GoodsType.ChinesePatentMedicine
                                                                  or GoodsType.ChineseHerbalMedicine
                                                                  or GoodsType.BiologicalProduct;

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "checkout-item");
            builder.AddAttribute(22, "role", "listitem");
            builder.AddAttribute(23, "b-4zlj4mi4k1");

            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "ci-index");
            builder.AddAttribute(26, "aria-hidden", "true");
            builder.AddAttribute(27, "b-4zlj4mi4k1");
            // The display index is 1-based, so the first line shows 1.
            builder.AddContent(28, i + 1);
            builder.CloseElement();
            builder.AddMarkupContent(29, "\r\n                ");

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "ci-main");
            builder.AddAttribute(32, "b-4zlj4mi4k1");

            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "ci-name-row");
            builder.AddAttribute(35, "b-4zlj4mi4k1");
            if (isInsured)
            {
                builder.AddMarkupContent(36, "<span class=\"ci-yb-tag\" title=\"医保目录\" b-4zlj4mi4k1>医保</span>");
            }
            builder.OpenElement(37, "span");
            builder.AddAttribute(38, "class", "ci-name");
            builder.AddAttribute(39, "title", item.GoodName);
            builder.AddAttribute(40, "b-4zlj4mi4k1");
            builder.AddContent(41, item.GoodName);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(42, "\r\n                    ");

            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "ci-meta-row");
            builder.AddAttribute(45, "b-4zlj4mi4k1");
            // The spec span is left out when Spec is null or empty, leaving only the price and
            // quantity in the meta row.
            if (!string.IsNullOrEmpty(item.Spec))
            {
                builder.OpenElement(46, "span");
                builder.AddAttribute(47, "class", "ci-spec");
                builder.AddAttribute(48, "b-4zlj4mi4k1");
                builder.AddContent(49, item.Spec);
                builder.CloseElement();
            }
            builder.OpenElement(50, "span");
            builder.AddAttribute(51, "class", "ci-price-qty");
            builder.AddAttribute(52, "b-4zlj4mi4k1");
            builder.AddMarkupContent(53, "¥");
            // For example, a price of 12.5 shows as "¥12.50".
            builder.AddContent(54, item.Price.ToString("N2"));
            builder.AddMarkupContent(55, " × ");
            // The "0.##" format drops trailing zeros, so 2.50 shows as "2.5" and 3 shows as "3".
            builder.AddContent(56, item.Quantity.ToString("0.##"));
            builder.CloseElement();
            // A scanned code shows "✓ 追溯" for any goods type. "缺码" appears only when no code is
            // present and the type is one of the four that require a code. Otherwise no badge is
            // shown.
            if (!string.IsNullOrEmpty(traceCode))
            {
                builder.AddMarkupContent(57, "<span class=\"ci-trace-ok\" title=\"追溯码已扫\" b-4zlj4mi4k1>✓ 追溯</span>");
            }
            else if (requiresTrace)
            {
                builder.AddMarkupContent(58, "<span class=\"ci-trace-missing\" title=\"该药品需录入追溯码（逢码必扫）\" b-4zlj4mi4k1>缺码</span>");
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(59, "\r\n                ");

            builder.OpenElement(60, "span");
            builder.AddAttribute(61, "class", "ci-amount");
            builder.AddAttribute(62, "b-4zlj4mi4k1");
            builder.AddMarkupContent(63, "¥");
            // The line amount shows TotalAmt as supplied and is not recomputed from Price ×
            // Quantity.
            builder.AddContent(64, item.TotalAmt.ToString("N2"));
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();

        // 追溯码合规状态
        var tracedCount        = Details.Count(d => PosSaleSessionService.HasTraceCode(d.Remark));
        // This is materialised once so that both the required count and the missing count come
        // from the same filtered lines.
        var traceRequired      = Details.Where(d => d.GoodType.GetValueOrDefault() is GoodsType.WesternMedicine
                                                                                    or GoodsType.ChinesePatentMedicine
                                                                                    or GoodsType.ChineseHerbalMedicine
                                                                                    or GoodsType.BiologicalProduct).ToList();
        var traceRequiredCount = traceRequired.Count;
        // For example, 3 required lines with 2 scanned gives "追溯码 2/3（缺 1 件）". This is a count of
        // lines, not of units, and codes scanned on goods that do not require one are not counted.
        var missingCount       = traceRequired.Count(d => !PosSaleSessionService.HasTraceCode(d.Remark));
        // Three outcomes are possible. If required lines exist, the strip shows either the
        // shortfall or completeness. If none are required but some lines carry a code, it shows an
        // informational strip. Otherwise no strip is rendered.
        if (traceRequiredCount > 0)
        {
            builder.OpenElement(65, "div");
            // The trace-incomplete class is added only while at least one required line lacks a
            // code.
            builder.AddAttribute(66, "class", "checkout-trace-strip " + (missingCount > 0 ? "trace-incomplete" : ""));
            builder.AddAttribute(67, "role", "status");
            builder.AddAttribute(68, "aria-label", "追溯码合规状态");
            builder.AddAttribute(69, "b-4zlj4mi4k1");
            builder.AddMarkupContent(70, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-4zlj4mi4k1><path d=\"M12 22s8-4 8-10V5l-8-3-8 3v7c0 6 8 10 8 10z\" b-4zlj4mi4k1></path></svg>");
            if (missingCount > 0)
            {
                builder.OpenElement(71, "span");
                builder.AddAttribute(72, "b-4zlj4mi4k1");
                builder.AddMarkupContent(73, "追溯码 ");
                // The scanned figure is required minus missing, so codes on goods that do not
                // require one never raise it.
                builder.AddContent(74, traceRequiredCount - missingCount);
                builder.AddContent(75, "/");
                builder.AddContent(76, traceRequiredCount);
                builder.AddMarkupContent(77, "（缺 ");
                builder.AddContent(78, missingCount);
                builder.AddMarkupContent(79, " 件）");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(80, "span");
                builder.AddAttribute(81, "b-4zlj4mi4k1");
                // tracedCount counts every line with a code, not just the required ones. With two
                // required lines scanned plus one scanned non-required line, the strip reads "3
                // 件追溯码齐全".
                builder.AddContent(82, tracedCount);
                builder.AddMarkupContent(83, " 件追溯码齐全，结算后自动上报");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else if (tracedCount > 0)
        {
            // This branch is reached only when no line requires a code but at least one still
            // carries one.
            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "checkout-trace-strip");
            builder.AddAttribute(86, "role", "status");
            builder.AddAttribute(87, "aria-label", "追溯码商品提示");
            builder.AddAttribute(88, "b-4zlj4mi4k1");
            builder.AddMarkupContent(89, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-4zlj4mi4k1><path d=\"M12 22s8-4 8-10V5l-8-3-8 3v7c0 6 8 10 8 10z\" b-4zlj4mi4k1></path></svg>\r\n            ");
            builder.OpenElement(90, "span");
            builder.AddAttribute(91, "b-4zlj4mi4k1");
            builder.AddContent(92, tracedCount);
            builder.AddMarkupContent(93, " 件追溯码商品，结算后自动上报");
            builder.CloseElement();
            builder.CloseElement();
        }

        // 医保 / 自费覆盖概览
        var insuredItems    = Details.Where(d => !string.IsNullOrEmpty(d.MedicalInsuranceCode)).ToList();
        // Both sums add up TotalAmt. For example, insured lines of 10.00 and 5.50 give "医保 2 种
        // ¥15.50".
        var selfPaidItems   = Details.Where(d => string.IsNullOrEmpty(d.MedicalInsuranceCode)).ToList();
        var insuredAmount   = insuredItems.Sum(d => d.TotalAmt);
        var selfPaidAmount  = selfPaidItems.Sum(d => d.TotalAmt);
        // Because every line lands in one group, this holds whenever Details has any lines. An
        // empty order therefore shows no coverage bar.
        if (insuredItems.Count > 0 || selfPaidItems.Count > 0)
        {
            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "class", "checkout-yb-coverage");
            builder.AddAttribute(96, "role", "status");
            builder.AddAttribute(97, "aria-label", "医保覆盖概览");
            builder.AddAttribute(98, "b-4zlj4mi4k1");
            if (insuredItems.Count > 0)
            {
                builder.OpenElement(99, "span");
                builder.AddAttribute(100, "class", "yb-cov-item yb-cov-covered");
                // The tooltip lists every insured line's name, joined with "、".
                builder.AddAttribute(101, "title", string.Join("、", insuredItems.Select(d => d.GoodName)));
                builder.AddAttribute(102, "b-4zlj4mi4k1");
                builder.AddMarkupContent(103, "<svg width=\"12\" height=\"12\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-4zlj4mi4k1><path d=\"M22 12h-4l-3 9L9 3l-3 9H2\" b-4zlj4mi4k1></path></svg>\r\n                    医保 ");
                builder.AddContent(104, insuredItems.Count);
                builder.AddMarkupContent(105, " 种 ¥");
                builder.AddContent(106, insuredAmount.ToString("N2"));
                builder.CloseElement();
            }
            if (selfPaidItems.Count > 0)
            {
                builder.OpenElement(107, "span");
                builder.AddAttribute(108, "class", "yb-cov-item yb-cov-self");
                builder.AddAttribute(109, "title", string.Join("、", selfPaidItems.Select(d => d.GoodName)));
                builder.AddAttribute(110, "b-4zlj4mi4k1");
                builder.AddMarkupContent(111, "\r\n                    自费 ");
                builder.AddContent(112, selfPaidItems.Count);
                builder.AddMarkupContent(113, " 种 ¥");
                builder.AddContent(114, selfPaidAmount.ToString("N2"));
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // This closes the outer region element opened at the start of the method.
        builder.CloseElement();
    }

    /// <summary>
    /// The panel re-renders only when the line count, a listed total, the order number or the number
    /// of lines with a trace code differs from the last rendered values. Editing a line's price or
    /// quantity with the count and these totals unchanged does not refresh the rows. Any new
    /// parameter that affects the markup must be added both to this check and to the snapshot below.
    /// </summary>
    protected override bool ShouldRender()
    {
        // Because of short-circuit evaluation, the trace-code count pass over Details runs only
        // when every earlier comparison is equal.
        if (Details.Count      != PrevDetailsCount  ||
            TotalPayable       != PrevTotalPayable  ||
            MolingAmount       != PrevMoling        ||
            PointsDeductAmount != PrevPointsDeduct  ||
            TotalSaleAmount    != PrevTotalSaleAmount ||
            TotalDiscountAmount != PrevTotalDiscountAmount ||
            TotalDueAmount != PrevTotalDueAmount ||
            OrderNo            != PrevOrderNo ||
            Details.Count(d => PosSaleSessionService.HasTraceCode(d.Remark)) != PrevTracedCount)
        {
            // The snapshot is refreshed only on the path that returns true, so the next call
            // compares against the last values that were actually rendered.
            PrevDetailsCount       = Details.Count;
            PrevTotalPayable       = TotalPayable;
            PrevMoling             = MolingAmount;
            PrevPointsDeduct       = PointsDeductAmount;
            PrevTotalSaleAmount    = TotalSaleAmount;
            PrevTotalDiscountAmount = TotalDiscountAmount;
            PrevTotalDueAmount     = TotalDueAmount;
            PrevOrderNo            = OrderNo;
            // The traced count is computed again here from the same Remark values, giving the same
            // number the condition just compared.
            PrevTracedCount        = Details.Count(d => PosSaleSessionService.HasTraceCode(d.Remark));
            return true;
        }
        // Returning false skips the diff, so the rows keep their old markup even if a line's
        // contents changed in place.
        return false;
    }
}
