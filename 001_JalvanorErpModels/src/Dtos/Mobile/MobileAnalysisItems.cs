/*
 * Row types for the mobile analysis screens: gross-profit rows by category and by goods,
 * slow-moving and turnover goods rows, daily top sellers and pending approvals. They hold values
 * only and compute nothing, so whoever fills a row must keep Profit, ProfitRate, SharePct,
 * StockValue and the turnover figures consistent with the amounts beside them. Every string starts
 * as an empty string, so a row shows null text only if a caller assigns null.
 */
using System;

namespace Jalvanor.Erp.Models.Dtos.Mobile
{
    /// <summary>毛利分析：品类行</summary>
    public class MobileProfitAnalysisCategoryItem
    {
        public string CategoryName { get; set; } = string.Empty;
        /// <summary>
        /// Quantity is an int, so it holds whole counts only, while Amount, Cost and Profit are
        /// decimals.
        /// </summary>
        public int Quantity { get; set; }
        public decimal Amount { get; set; }
        public decimal Cost { get; set; }
        public decimal Profit { get; set; }
        /// <summary>毛利率（%）</summary>
        public decimal ProfitRate { get; set; }
        /// <summary>销售额占比（%）</summary>
        public decimal SharePct { get; set; }
    }

    /// <summary>毛利分析：商品行</summary>
    public class MobileProfitAnalysisGoodsItem
    {
        public string GoodCode { get; set; } = string.Empty;
        public string GoodName { get; set; } = string.Empty;
        public string Spec { get; set; } = string.Empty;
        public string Unit { get; set; } = string.Empty;
        public int Quantity { get; set; }
        public decimal Amount { get; set; }
        public decimal Cost { get; set; }
        public decimal Profit { get; set; }
        /// <summary>毛利率（%）</summary>
        public decimal ProfitRate { get; set; }
    }

    /// <summary>滞销分析：商品行</summary>
    public class MobileSlowMovingGoodsItem
    {
        public string GoodCode { get; set; } = string.Empty;
        public string GoodName { get; set; } = string.Empty;
        public string Spec { get; set; } = string.Empty;
        public string Unit { get; set; } = string.Empty;
        public string CategoryName { get; set; } = string.Empty;
        public int StockQuantity { get; set; }
        /// <summary>
        /// A never-sold row has LastSaleDate null and DaysSinceLastSale -1, so any sort or average
        /// over the days must drop the -1 rows first.
        /// </summary>
        public decimal SalePrice { get; set; }
        /// <summary>库存金额（按售价）</summary>
        public decimal StockValue { get; set; }
        /// <summary>最后销售日期；从未销售为 null</summary>
        public DateTime? LastSaleDate { get; set; }
        /// <summary>距最后销售天数；从未销售为 -1</summary>
        public int DaysSinceLastSale { get; set; }
    }

    /// <summary>周转分析：商品行</summary>
    public class MobileTurnoverGoodsItem
    {
        public string GoodCode { get; set; } = string.Empty;
        public string GoodName { get; set; } = string.Empty;
        public string Spec { get; set; } = string.Empty;
        public string Unit { get; set; } = string.Empty;
        public string CategoryName { get; set; } = string.Empty;
        public int SoldQuantity { get; set; }
        /// <summary>销售成本</summary>
        public decimal CogsAmount { get; set; }
        public int StockQuantity { get; set; }
        public decimal StockValue { get; set; }
        /// <summary>
        /// TurnoverRate has no marker of its own; only TurnoverDays signals no turnover, with -1,
        /// so check that before using the days.
        /// </summary>
        public decimal TurnoverRate { get; set; }
        /// <summary>周转天数；无周转为 -1</summary>
        public decimal TurnoverDays { get; set; }
    }

    /// <summary>日报：热销商品行</summary>
    public class MobileDailyReportTopGoodsItem
    {
        public string GoodCode { get; set; } = string.Empty;
        public string GoodName { get; set; } = string.Empty;
        public string Spec { get; set; } = string.Empty;
        public string Unit { get; set; } = string.Empty;
        /// <summary>
        /// Quantity and Amount are the only figures in a top-sellers row; the ranking comes from
        /// the order of the list, not from a field.
        /// </summary>
        public int Quantity { get; set; }
        public decimal Amount { get; set; }
    }

    /// <summary>待审批单据</summary>
    public class MobilePendingApprovalItem
    {
        /// <summary>Purchase / Takeover / Buyin / Inventory</summary>
        public string OrderType { get; set; } = string.Empty;
        public string OrderNo { get; set; } = string.Empty;
        public DateTime OrderTime { get; set; }
        /// <summary>
        /// Amount is one decimal for the whole order; the row keeps header-level fields only, not
        /// order lines.
        /// </summary>
        public decimal Amount { get; set; }
        public string CreatorName { get; set; } = string.Empty;
    }
}
