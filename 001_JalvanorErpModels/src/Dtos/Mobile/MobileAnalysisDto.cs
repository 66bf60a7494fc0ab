using System.Collections.Generic;
namespace Jalvanor.Erp.Models.Dtos.Mobile
{
    /// <summary>
    /// 毛利分析返回
    /// </summary>
    public class MobileProfitAnalysisDto
    {
        /// <summary>统计天数</summary>
        public int Days { get; set; }

        /// <summary>统计起始日期 yyyy-MM-dd（店铺时区）</summary>
        public string StartDate { get; set; } = string.Empty;

        /// <summary>统计截至日期 yyyy-MM-dd（店铺时区）</summary>
        public string EndDate { get; set; } = string.Empty;

        /// <summary>总销售额（分）—— 等于 Daily 页 SalesAmount 同口径</summary>
        public decimal SalesAmount { get; set; }

        /// <summary>总销售成本（分）</summary>
        public decimal SalesCost { get; set; }

        /// <summary>总毛利金额（分）</summary>
        public decimal GrossProfit { get; set; }

        /// <summary>总毛利率（0-100，保留 2 位）</summary>
        public decimal GrossProfitRate { get; set; }

        /// <summary>按商品分类聚合的毛利（按毛利金额排序，最多 10 条）</summary>
        public List<MobileProfitAnalysisCategoryItem> Categories { get; set; }
            = new List<MobileProfitAnalysisCategoryItem>();

        /// <summary>毛利排行 Top N（≤5）</summary>
        public List<MobileProfitAnalysisGoodsItem> TopGoodsByProfit { get; set; }
            = new List<MobileProfitAnalysisGoodsItem>();

        /// <summary>毛利率排行 Top N（≤5）</summary>
        public List<MobileProfitAnalysisGoodsItem> TopGoodsByRate { get; set; }
            = new List<MobileProfitAnalysisGoodsItem>();

        /// <summary>低毛利商品（毛利率 &lt; 20%）</summary>
        public List<MobileProfitAnalysisGoodsItem> LowProfitGoods { get; set; }
            = new List<MobileProfitAnalysisGoodsItem>();
    }

    /// <summary>
    /// 滞销分析返回
    /// </summary>
    public class MobileSlowMovingDto
    {
        /// <summary>统计天数（默认 90，可选 30 / 60 / 90 / 180 / 365）</summary>
        public int Days { get; set; }

        /// <summary>统计起始日期 yyyy-MM-dd（店铺时区）</summary>
        public string StartDate { get; set; } = string.Empty;

        /// <summary>统计截至日期 yyyy-MM-dd（店铺时区）</summary>
        public string EndDate { get; set; } = string.Empty;

        /// <summary>当前有库存商品总数（不区分滞销 / 动销）</summary>
        public int TotalSku { get; set; }

        /// <summary>滞销商品数（N 天无销售且仍有库存）</summary>
        public int SlowSku { get; set; }

        /// <summary>滞销商品累计库存数量</summary>
        public int SlowStockQty { get; set; }

        /// <summary>滞销商品累计库存金额（分）</summary>
        public decimal SlowStockValue { get; set; }

        /// <summary>滞销商品数占在售商品总数的比例 0-100（保留 2 位）</summary>
        public decimal SlowSkuSharePct { get; set; }

        /// <summary>按分类聚合的滞销库存分布（按金额排序）</summary>
        public List<MobileSlowMovingCategoryItem> Categories { get; set; }
            = new List<MobileSlowMovingCategoryItem>();

        /// <summary>滞销 Top N（按库存金额排序）</summary>
        public List<MobileSlowMovingGoodsItem> TopByValue { get; set; }
            = new List<MobileSlowMovingGoodsItem>();

        /// <summary>滞销 Top N（按库存数量排序）</summary>
        public List<MobileSlowMovingGoodsItem> TopByQuantity { get; set; }
            = new List<MobileSlowMovingGoodsItem>();
    }

    /// <summary>
    /// One category row in the slow-moving breakdown. SharePct is this row's StockValue over the
    /// total slow stock value, e.g. 1500 of 6000 fen gives 25.00.
    /// </summary>
    public class MobileSlowMovingCategoryItem
    {
        /// <summary>分类名称</summary>
        public string CategoryName { get; set; } = string.Empty;

        /// <summary>滞销商品 SKU 数</summary>
        public int SkuCount { get; set; }

        /// <summary>滞销库存件数</summary>
        public int StockQty { get; set; }

        /// <summary>滞销库存金额（分）</summary>
        public decimal StockValue { get; set; }

        /// <summary>滞销库存金额占比 0-100（保留 2 位）</summary>
        public decimal SharePct { get; set; }
    }

    /// <summary>
    /// 库存周转率 + 周转天数
    /// </summary>
    public class MobileTurnoverDto
    {
        /// <summary>统计天数（默认 30，可选 30 / 60 / 90 / 180 / 365）</summary>
        public int Days { get; set; }

        /// <summary>统计起始日期 yyyy-MM-dd（店铺时区）</summary>
        public string StartDate { get; set; } = string.Empty;

        /// <summary>统计截至日期 yyyy-MM-dd（店铺时区）</summary>
        public string EndDate { get; set; } = string.Empty;

        /// <summary>周期销售成本（分）= Daily.SalesCost 同口径（销售出库批次 × 批次成本价）</summary>
        public decimal CogsAmount { get; set; }

        /// <summary>当前库存总金额（分）—— 截至今天所有 StocktakingNumber &gt; 0 的批次总和</summary>
        public decimal CurrentStockValue { get; set; }

        /// <summary>当前库存总件数</summary>
        public int CurrentStockQty { get; set; }

        /// <summary>周转率 = 周期销售成本 / 当前库存金额（4 周复用 = 1，一年近 14）</summary>
        public decimal TurnoverRate { get; set; }

        /// <summary>周转天数 = 365 / 年化周转率（一年近 365）</summary>
        public decimal TurnoverDays { get; set; }

        /// <summary>按分类聚合的周转表现（按周转率排序）</summary>
        public List<MobileTurnoverCategoryItem> Categories { get; set; }
            = new List<MobileTurnoverCategoryItem>();

        /// <summary>周转最慢 Top N（按周转天数降序）</summary>
        public List<MobileTurnoverGoodsItem> TopSlowest { get; set; }
            = new List<MobileTurnoverGoodsItem>();

        /// <summary>周转最快 Top N（按周转天数升序）</summary>
        public List<MobileTurnoverGoodsItem> TopFastest { get; set; }
            = new List<MobileTurnoverGoodsItem>();

        /// <summary>库龄分箱明细（4 档：≤ 30 / 31-90 / 91-180 / &gt; 180)</summary>
        public List<MobileTurnoverAgeBucket> AgeBuckets { get; set; }
            = new List<MobileTurnoverAgeBucket>();

        /// <summary>当前有库存的 SKU 数</summary>
        public int StockedSku { get; set; }
    }

    /// <summary>
    /// One category row in the turnover breakdown. Rate and days follow the same formulas as the
    /// store totals, applied to this category's CogsAmount and StockValue.
    /// </summary>
    public class MobileTurnoverCategoryItem
    {
        /// <summary>分类名称</summary>
        public string CategoryName { get; set; } = string.Empty;

        /// <summary>周期销售成本（分）</summary>
        public decimal CogsAmount { get; set; }

        /// <summary>当前库存金额（分）</summary>
        public decimal StockValue { get; set; }

        /// <summary>周转率</summary>
        public decimal TurnoverRate { get; set; }

        /// <summary>周转天数</summary>
        public decimal TurnoverDays { get; set; }

        /// <summary>库存金额占比 0-100（保留 2 位）</summary>
        public decimal SharePct { get; set; }
    }

    /// <summary>
    /// Age buckets are closed on both ends and must not overlap: with bounds 0-30, 31-90, 91-180
    /// and 181-int.MaxValue, a batch aged 90 days falls only in the second bucket.
    /// </summary>
    public class MobileTurnoverAgeBucket
    {
        /// <summary>档位显示文案，如 "≤ 30 天" / "31 - 90 天" / "&gt; 180 天"</summary>
        public string Label { get; set; } = string.Empty;

        /// <summary>档位下限（含），闭区间；最后一档 MaxDays = int.MaxValue</summary>
        public int MinDays { get; set; }

        /// <summary>档位上限（含）</summary>
        public int MaxDays { get; set; }

        /// <summary>该档位批次数</summary>
        public int BatchCount { get; set; }

        /// <summary>该档位件数（批次 StocktakingNumber 总和）</summary>
        public int StockQty { get; set; }

        /// <summary>该档位金额（批次 StocktakingNumber × 成本价 总和，分）</summary>
        public decimal StockValue { get; set; }

        /// <summary>占总库存金额比例 0-100（保留 2 位）</summary>
        public decimal SharePct { get; set; }
    }

    /// <summary>
    /// 员工销售绩效分析
    /// </summary>
    public class MobileStaffPerformanceDto
    {
        /// <summary>统计天数（7 / 30 / 90 / 365）</summary>
        public int Days { get; set; }

        /// <summary>销售起始日期 yyyy-MM-dd（店铺时区）</summary>
        public string StartDate { get; set; } = string.Empty;

        /// <summary>销售截至日期 yyyy-MM-dd（店铺时区）</summary>
        public string EndDate { get; set; } = string.Empty;

        /// <summary>周期销售合计（分）—— 等于 dashboard 同期销售额口径</summary>
        public decimal TotalSalesAmount { get; set; }

        /// <summary>周期销售合计单数 —— 等于 dashboard 同期销售单数口径</summary>
        public int TotalSalesCount { get; set; }

        /// <summary>周期毛利合计（分）—— dashboard 同期毛利口径</summary>
        public decimal TotalGrossProfit { get; set; }

        /// <summary>有销售记录的员工数（不含"未指定"桶）</summary>
        public int StaffCount { get; set; }

        /// <summary>按员工聚合的绩效列表（按销售额降序）</summary>
        public List<MobileStaffPerformanceItem> Items { get; set; }
            = new List<MobileStaffPerformanceItem>();
    }

    /// <summary>
    /// One employee row. The empty StaffId row collects sales with no recorded staff; StaffCount on
    /// the parent excludes it, but its amount still counts toward SharePct.
    /// </summary>
    public class MobileStaffPerformanceItem
    {
        /// <summary>员工 ID —— 空字符串代表"未指定（旧记录）"</summary>
        public string StaffId { get; set; } = string.Empty;

        /// <summary>员工姓名 —— 空字符串代表"未指定（旧记录）"</summary>
        public string StaffName { get; set; } = string.Empty;

        /// <summary>销售单数</summary>
        public int SalesCount { get; set; }

        /// <summary>销售金额（分 —— 扣 StocktakingRedeem；但与球馆 dashboard 同期口径有微差（后者不扣 redeem by design））</summary>
        public decimal SalesAmount { get; set; }

        /// <summary>销售成本（批次成本×数量）</summary>
        public decimal SalesCost { get; set; }

        /// <summary>毛利金额 = SalesAmount - SalesCost</summary>
        public decimal GrossProfit { get; set; }

        /// <summary>毛利率（0-100，保留 2 位）</summary>
        public decimal GrossProfitRate { get; set; }

        /// <summary>客单价 = SalesAmount / SalesCount（保留 2 位）</summary>
        public decimal AvgTicket { get; set; }

        /// <summary>实发提成金额（绩效制，分）</summary>
        public decimal CommissionAmt { get; set; }

        /// <summary>销售额占比 0-100（保留 2 位）</summary>
        public decimal SharePct { get; set; }
    }

    /// <summary>
    /// 当日经营日报
    /// </summary>
    public class MobileDailyReportDto
    {
        /// <summary>当日（店铺时区）—— 格式 yyyy-MM-dd</summary>
        public string Date { get; set; } = string.Empty;

        // ── 当日销售 ──

        /// <summary>当日销售单数</summary>
        public int SalesCount { get; set; }

        /// <summary>当日销售额（分）</summary>
        public decimal SalesAmount { get; set; }

        /// <summary>当日销售成本（分）—— 批次成本 × 销售数量 累计</summary>
        public decimal SalesCost { get; set; }

        /// <summary>当日毛利金额（分）= SalesAmount - SalesCost</summary>
        public decimal GrossProfit { get; set; }

        /// <summary>当日毛利率（0-100，保留 2 位）</summary>
        public decimal GrossProfitRate { get; set; }

        /// <summary>当日客单价（分）= SalesAmount / SalesCount</summary>
        public decimal AvgTicket { get; set; }

        // ── 当日退货 ──

        /// <summary>当日退货单数（TAMI-212：关联当日销售单，隔夜退货归原销售日）</summary>
        public int ReturnedCount { get; set; }

        /// <summary>当日退货金额（分，TAMI-212：关联当日销售单取 ReturnedMoney）</summary>
        public decimal ReturnedAmount { get; set; }

        // ── 当日采购（仅审核通过的） ──

        /// <summary>当日采购入库单数（status=4 已审核通过）</summary>
        public int BuyinCount { get; set; }

        /// <summary>当日采购入库金额（分）</summary>
        public decimal BuyinAmount { get; set; }

        // ── 当前库存快照（截至今天） ──

        /// <summary>当前有库存的 SKU 数（StocktakingNumber &gt; 0 的商品数）</summary>
        public int StockSku { get; set; }

        /// <summary>当前库存总金额（分）= SUM(StocktakingNumber × 成本价)</summary>
        public decimal StockValue { get; set; }

        // ── 同比（vs 昨日） ──

        /// <summary>昨日销售额（分）</summary>
        public decimal YesterdaySalesAmount { get; set; }

        /// <summary>销售额环比 0-100+（保留 2 位，昨日为 0 时为 0）</summary>
        public decimal SalesChangePct { get; set; }

        // ── TAMI-248：当日 Top 商品 ──

        /// <summary>当日热门商品 Top 列表（按成交金额降序，最多 N 条）</summary>
        public List<MobileDailyReportTopGoodsItem> TopGoods { get; set; }
            = new List<MobileDailyReportTopGoodsItem>();

        /// <summary>TAMI-265：当日支付方式分布（多结算方式，每笔 A5/A7 明细按方式分桶）</summary>
        public List<MobileDailyReportPayDistribution> PayDistribution { get; set; }
            = new List<MobileDailyReportPayDistribution>();
    }

    /// <summary>
    /// TAMI-265：当日支付方式分布（来自 PosSaleOrderPayDetail.PayTypeName 桶化合计）。
    /// 数据口径：StatusCode=2（正常单）+ PayDetail 未删除。按金额降序。
    /// </summary>
    public class MobileDailyReportPayDistribution
    {
        /// <summary>支付方式名称（PreServicePayType 文案片段，例如 "微信支付"/"汇付云闪付 被扫" 等）</summary>
        public string PayTypeName { get; set; } = string.Empty;

        /// <summary>该方式合计支付金额（分）</summary>
        public decimal Amount { get; set; }

        /// <summary>该方式成交笔数（distinct SaleOrderId；同一单多方式混付会计入多次）</summary>
        public int Count { get; set; }
    }
}
