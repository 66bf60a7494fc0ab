/*
 * Holds the results of a purchase return analysis report. One top-level object carries headline
 * totals and four lists that break returns down by reason, supplier, goods and month. A separate
 * row type serves drilling into single returned lines. Each list starts empty through new() and
 * TopReturnSupplier starts as a dash, so a report with no returns has no null lists unless a
 * caller assigns null. No totals, ranks or percentages are computed in these classes.
 */
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 采购退货分析报表 - 顶部统计卡片
    /// </summary>
    public class PurchaseReturnAnalysisDto
    {
        /// <summary>退货总次数</summary>
        public int TotalReturnCount { get; set; }
        /// <summary>退货总金额</summary>
        public decimal TotalReturnAmt { get; set; }
        /// <summary>退货涉及SKU数</summary>
        public int TotalReturnSkus { get; set; }
        /// <summary>最高退货供应商金额</summary>
        public decimal TopReturnSupplierAmt { get; set; }
        /// <summary>最高退货供应商名称</summary>
        public string TopReturnSupplier { get; set; } = "—";
        /// <summary>上期同期退货金额</summary>
        public decimal PrevPeriodAmt { get; set; }
        /// <summary>较上期变化百分比</summary>
        public decimal PeriodAmtChangePercent { get; set; }
        /// <summary>按退货原因统计</summary>
        public List<ReturnReasonStatItem> ReasonStats { get; set; } = new();
        /// <summary>按供应商统计</summary>
        public List<SupplierReturnStatItem> SupplierStats { get; set; } = new();
        /// <summary>退货商品排行</summary>
        public List<ReturnGoodsStatItem> GoodsStats { get; set; } = new();
        /// <summary>月度退货趋势</summary>
        public List<MonthlyReturnStatItem> MonthlyTrend { get; set; } = new();
    }

    /// <summary>退货原因统计</summary>
    public class ReturnReasonStatItem
    {
        /// <summary>
        /// Reason is the label for one row; Count and Amount are the figures recorded for that
        /// reason.
        /// </summary>
        public string Reason { get; set; } = string.Empty;
        public int Count { get; set; }
        public decimal Amount { get; set; }
    }

    /// <summary>供应商退货统计</summary>
    public class SupplierReturnStatItem
    {
        /// <summary>
        /// SkuCount gives a per-supplier goods count, alongside TotalReturnSkus on the parent
        /// object.
        /// </summary>
        public string SupplierId { get; set; } = string.Empty;
        public string SupplierName { get; set; } = string.Empty;
        public int Count { get; set; }
        public decimal Amount { get; set; }
        public int SkuCount { get; set; }
    }

    /// <summary>退货商品统计</summary>
    public class ReturnGoodsStatItem
    {
        /// <summary>
        /// Rank is a stored field, not derived from TotalAmt or TotalQty here, so ordering comes
        /// from whatever builds the list.
        /// </summary>
        public int Rank { get; set; }
        public string GoodCode { get; set; } = string.Empty;
        public string GoodName { get; set; } = string.Empty;
        public string Spec { get; set; } = string.Empty;
        public string Manufacturer { get; set; } = string.Empty;
        public int TotalQty { get; set; }
        public decimal TotalAmt { get; set; }
        public int ReturnCount { get; set; }
        /// <summary>
        /// MainReason holds one reason text per goods row.
        /// </summary>
        public string MainReason { get; set; } = string.Empty;
    }

    /// <summary>月度退货趋势</summary>
    public class MonthlyReturnStatItem
    {
        /// <summary>
        /// Year and Month are ints kept apart from Label, which starts empty and is not built from
        /// them here.
        /// </summary>
        public int Year { get; set; }
        public int Month { get; set; }
        public string Label { get; set; } = string.Empty;
        public int Count { get; set; }
        public decimal Amount { get; set; }
    }

    /// <summary>退货原因下钻数据</summary>
    public class PurchaseReturnDrillDownItem
    {
        /// <summary>
        /// Each drill-down row is one returned line, with its order, supplier, goods, batch and
        /// ReturnRsn text.
        /// </summary>
        public string OrderNo { get; set; } = string.Empty;
        public DateTime OrderTime { get; set; }
        public string SupplierName { get; set; } = string.Empty;
        public string GoodCode { get; set; } = string.Empty;
        public string GoodName { get; set; } = string.Empty;
        public string Spec { get; set; } = string.Empty;
        public string Manufacturer { get; set; } = string.Empty;
        public string BatchNo { get; set; } = string.Empty;
        public int Quantity { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// TotalAmt is stored beside Quantity and Price and is not recomputed from them here.
        /// </summary>
        public decimal TotalAmt { get; set; }
        public string ReturnRsn { get; set; } = string.Empty;
    }
}
