using System;

namespace Jalvanor.Erp.Dals.Medical
{
    /// <summary>
    /// 医保对账概览聚合模型：
    /// - 销售结算笔数 / 销售合计 / 销售医保支付合计 来自 TradeSaleMainEntity
    /// - 退货结算笔数 / 退回合计 来自 TradeRtninMainEntity
    /// - 实收 = 销售合计 - 退回合计（原 YbSummaryView VIEW 公式保留）
    ///
    /// 中心节点对账链路（1204）只用到销售侧三个汇总字段：
    /// SaleCount（笔数）/ SalePayment（医保总额）/ SaleSBPayAmt（统筹支付）。
    /// 退货侧字段保留为对账概览展示使用。
    /// </summary>
    public class YbReconciliationSummary
    {
        /// <summary>
        /// Both bounds are stored as given. The counts use a window from FromTime inclusive to
        /// ToTime exclusive.
        /// </summary>
        public DateTime FromTime { get; set; }
        public DateTime ToTime { get; set; }

        /// <summary>销售结算笔数（COUNT）</summary>
        public long SaleCount { get; set; }
        /// <summary>销售医保总金额（SUM TotalAmt）</summary>
        public decimal SalePayment { get; set; }
        /// <summary>销售医保统筹支付金额（SUM YbPayAmt）</summary>
        public decimal SaleSBPayAmt { get; set; }

        /// <summary>
        /// Return count over the same window and flag as SaleCount.
        /// </summary>
        public long RtnInCount { get; set; }
        public decimal RtnInTotalAmt { get; set; }

        /// <summary>实收 = 销售合计 - 退回合计</summary>
        public decimal NetPayment => SalePayment - RtnInTotalAmt;
    }
}
