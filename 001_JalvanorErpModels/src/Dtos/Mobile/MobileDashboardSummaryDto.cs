using System.Collections.Generic;
namespace Jalvanor.Erp.Models.Dtos.Mobile
{
    /// <summary>
    /// Dashboard 概览 DTO（金额字段全部以"分"为单位返回）
    /// </summary>
    public class MobileDashboardSummaryDto
    {
        /// <summary>统计区间：today / month</summary>
        public string Range { get; set; } = "today";

        /// <summary>销售金额（分）</summary>
        public decimal SalesAmount { get; set; }

        /// <summary>销售单数</summary>
        public int SalesCount { get; set; }

        /// <summary>毛利金额（分）</summary>
        public decimal GrossProfit { get; set; }

        /// <summary>毛利率（0-100）</summary>
        public decimal GrossProfitRate { get; set; }

        /// <summary>采购金额（分）</summary>
        public decimal PurchaseAmount { get; set; }

        /// <summary>采购单数</summary>
        public int PurchaseCount { get; set; }

        /// <summary>销售额较昨日/上月同期涨跌幅（百分比，正数=上涨）</summary>
        public decimal SalesChangePct { get; set; }

        /// <summary>采购额较昨日/上月同期涨跌幅（百分比，正数=上涨）</summary>
        public decimal PurchaseChangePct { get; set; }

        /// <summary>昨日销售额（分），供 UI 标注"较昨日 ¥xxx" —— 当 Range=today 才有意义；Range=month 时为上月同期</summary>
        public decimal SalesComparePrevAmount { get; set; }

        /// <summary>昨日/上月同期采购额（分）</summary>
        public decimal PurchaseComparePrevAmount { get; set; }

        /// <summary>对比参照名称：今日模式 = "昨日"；本月模式 = "上月同期"</summary>
        public string CompareLabel { get; set; } = string.Empty;
    }

    /// <summary>
    /// "待你审批"聚合 DTO —— 5 类单据按店铺维度统计待审批数 + Top 若干明细
    /// 类型域：voucherType（PosIndentStore.indent）/ voucherType（normal 入库单，0=采购入库/1=收银员入库）/ voucherType（normal 盘点单）
    /// </summary>
    public class MobilePendingApprovalsDto
    {
        /// <summary>总待处理数（5 类单据汇总）</summary>
        public int Total => PurchaseCount + TakeoverCount + BuyinCount + InventoryCount + OtherCount;

        /// <summary>采购单待审批数（voucherType，status=1 已提交）</summary>
        public int PurchaseCount { get; set; }

        /// <summary>收银员收币单待审批数（voucherType，status=33 待审核）</summary>
        public int TakeoverCount { get; set; }

        /// <summary>采购入库单待审批数（normal，type=0 && status=1 已提交）</summary>
        public int BuyinCount { get; set; }

        /// <summary>盘点单待审批数（normal，status=1 已提交）</summary>
        public int InventoryCount { get; set; }

        /// <summary>其他单据待审批数（adjustment / 报损报溢 等，预留扩展）</summary>
        public int OtherCount { get; set; }

        /// <summary>前 N 条待审批明细（按创建时间倒序）</summary>
        public List<MobilePendingApprovalItem> Items { get; set; } = new List<MobilePendingApprovalItem>();
    }
}
