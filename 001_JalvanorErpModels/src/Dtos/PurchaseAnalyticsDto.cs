/*
 * Holds the purchasing dashboard result: one object of totals, previous-period figures and status
 * counts, plus lists for the monthly trend, supplier ranking, top goods and price alerts. Every
 * value is supplied by whatever builds the object and none is computed here, so ReturnRate and the
 * change percentages stay 0 until set. The four lists start empty, so consumers can iterate them
 * without null checks unless a caller assigns null.
 */
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 采购数据看板主Dto
    /// </summary>
    public class PurchaseAnalyticsDto
    {
        /// <summary>
        /// 时间周期内总采购金额
        /// </summary>
        public decimal TotalSpend { get; set; }

        /// <summary>
        /// 订单总数
        /// </summary>
        public int OrderCount { get; set; }

        /// <summary>
        /// 商品种类数（SKU总数）
        /// </summary>
        public int SkuCount { get; set; }

        /// <summary>
        /// 供应商总数（有交易的供应商）
        /// </summary>
        public int SupplierCount { get; set; }

        /// <summary>
        /// 平均订单金额
        /// </summary>
        public decimal AvgOrderAmount { get; set; }

        /// <summary>
        /// 采购退货金额
        /// </summary>
        public decimal ReturnAmount { get; set; }

        /// <summary>
        /// 退货率（退货金额 / 采购金额）
        /// </summary>
        public decimal ReturnRate { get; set; }

        /// <summary>
        /// 上个同周期采购金额（用于环比）
        /// </summary>
        public decimal PrevSpend { get; set; }

        /// <summary>
        /// 上个同周期订单数
        /// </summary>
        public int PrevOrderCount { get; set; }

        /// <summary>
        /// 金额变化百分比
        /// </summary>
        public decimal SpendChangePercent { get; set; }

        /// <summary>
        /// 订单数变化百分比
        /// </summary>
        public decimal OrderCountChangePercent { get; set; }

        /// <summary>
        /// 本月累计采购金额
        /// </summary>
        public decimal TotalSpendThisMonth { get; set; }

        /// <summary>
        /// 上月累计采购金额
        /// </summary>
        public decimal TotalSpendLastMonth { get; set; }

        /// <summary>
        /// 本月订单数
        /// </summary>
        public int OrderCountThisMonth { get; set; }

        /// <summary>
        /// 上月订单数
        /// </summary>
        public int OrderCountLastMonth { get; set; }

        /// <summary>
        /// 本月采购SKU数
        /// </summary>
        public int SkuCountThisMonth { get; set; }

        /// <summary>
        /// 本月采购供应商数
        /// </summary>
        public int SupplierCountThisMonth { get; set; }

        /// <summary>
        /// 待审核订单数
        /// </summary>
        public int PendingAuditCount { get; set; }

        /// <summary>
        /// 在途订单数（已审核但未完成）
        /// </summary>
        public int InTransitOrderCount { get; set; }

        /// <summary>
        /// 待补货SKU数（安全库存告急）
        /// </summary>
        public int CriticalReplenishCount { get; set; }

        /// <summary>
        /// 历史累计审核订单数（已审核订单，口径：BuyinTime有值）
        /// </summary>
        public int TotalAuditedOrdersAllTime { get; set; }

        /// <summary>
        /// 最近一次进货时间（全历史，用于「距上次进货」）
        /// </summary>
        public DateTime? LastBuyinTimeAllTime { get; set; }

        /// <summary>
        /// 月度趋势数据
        /// </summary>
        public List<MonthlySpendItem> MonthlyTrend { get; set; } = new List<MonthlySpendItem>();

        /// <summary>
        /// 供应商排行
        /// </summary>
        public List<SupplierRankItem> TopSuppliers { get; set; } = new List<SupplierRankItem>();

        /// <summary>
        /// 采购商品TOP10
        /// </summary>
        public List<PurchaseTopGoodsItem> TopGoods { get; set; } = new List<PurchaseTopGoodsItem>();

        /// <summary>
        /// 价格异动商品
        /// </summary>
        public List<PriceChangeItem> PriceAlerts { get; set; } = new List<PriceChangeItem>();

        
    }

    /// <summary>
    /// One point in the monthly trend. Month is a text label, so its format and ordering come from
    /// the code that fills it.
    /// </summary>
    public class MonthlySpendItem
    {
        public string Month { get; set; }
        public decimal Amount { get; set; }
        public int OrderCount { get; set; }
    }

    /// <summary>
    /// Used both by this dashboard's TopSuppliers and by MonthlyPurchaseDetailDto.TopSuppliers. Its
    /// strings have no initializer and start as null.
    /// </summary>
    public class SupplierRankItem
    {
        public string SupplierId { get; set; }
        public string SupplierName { get; set; }
        public decimal TotalAmount { get; set; }
        public int OrderCount { get; set; }
        /// <summary>
        /// A stored value, not derived from TotalAmount in this class.
        /// </summary>
        public decimal Percentage { get; set; }
    }

    /// <summary>
    /// Strings here default to "" rather than null, unlike SupplierRankItem and PriceChangeItem.
    /// </summary>
    public class PurchaseTopGoodsItem
    {
        public string GoodCode { get; set; } = string.Empty;
        public string GoodName { get; set; } = string.Empty;
        public string Spec { get; set; } = string.Empty;
        public string Unit { get; set; } = string.Empty;
        public decimal TotalAmount { get; set; }
        /// <summary>
        /// Decimal, unlike the int OrderCount, so fractional purchase quantities are carried as
        /// they are.
        /// </summary>
        public decimal TotalQty { get; set; }
        public int OrderCount { get; set; }
        /// <summary>
        /// A stored value; this class does not recompute it from TotalAmount and TotalQty.
        /// </summary>
        public decimal AvgPrice { get; set; }
        public decimal Percentage { get; set; }
    }

    /// <summary>
    /// One price-alert row that pairs a goods item's earlier and current price with a supplier
    /// name.
    /// </summary>
    public class PriceChangeItem
    {
        public string GoodCode { get; set; }
        public string GoodName { get; set; }
        public string Spec { get; set; }
        public decimal PreviousPrice { get; set; }
        public decimal CurrentPrice { get; set; }
        /// <summary>
        /// Stored next to both prices and not derived from them here.
        /// </summary>
        public decimal ChangePercent { get; set; }
        public string SupplierName { get; set; }
    }
}
