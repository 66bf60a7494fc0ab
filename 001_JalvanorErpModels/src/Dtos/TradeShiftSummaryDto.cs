using FreeSql.DataAnnotations;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 交班汇总 DTO（非数据库实体，用于接收交班统计结果）
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class TradeShiftSummaryDto
    {
        /// <summary>
        /// 本班收银金额
        /// </summary>
        public decimal ShiftCashAmt { get; set; } = 0.0000m;

        /// <summary>
        /// 销售单数量
        /// </summary>
        public int SaleCount { get; set; }

        /// <summary>
        /// 退货单数量
        /// </summary>
        public int ReturnInCount { get; set; }

        /// <summary>
        /// 总销售金额
        /// </summary>
        public decimal TotalSaleAmt { get; set; } = 0.0000m;

        /// <summary>
        /// 总刷卡金额
        /// </summary>
        public decimal TotalCardSaleAmt { get; set; } = 0.0000m;

        /// <summary>
        /// 总现金金额
        /// </summary>
        public decimal TotalCashSaleAmt { get; set; } = 0.0000m;

        /// <summary>
        /// 退货总金额
        /// </summary>
        public decimal TotalRtnInAmt { get; set; } = 0.0000m;

        /// <summary>
        /// 退货现金总金额
        /// </summary>
        public decimal TotalCashRtnInAmt { get; set; } = 0.0000m;

        /// <summary>
        /// 退货刷卡总金额
        /// </summary>
        public decimal TotalCardRtnInAmt { get; set; } = 0.0000m;

        /// <summary>
        /// 聚合支付总金额
        /// </summary>
        public decimal SaleElecPayAmt { get; set; }

        /// <summary>
        /// 医保支付总金额
        /// </summary>
        public decimal SaleYbPayAmt { get; set; }

        /// <summary>
        /// 医保金支付总金额
        /// </summary>
        public decimal SaleMemberCardPayAmt { get; set; }

        /// <summary>
        /// 退货聚合支付总金额
        /// </summary>
        public decimal RtnElecPayAmt { get; set; }

        /// <summary>
        /// 退货医保支付总金额
        /// </summary>
        public decimal RtnYbPayAmt { get; set; }

        /// <summary>
        /// 退货医保金支付总金额
        /// </summary>
        public decimal RtnMemberCardPayAmt { get; set; }

        /// <summary>
        /// 销售积分抵扣总金额
        /// </summary>
        public decimal SalePointsDeductAmt { get; set; }

        /// <summary>
        /// 净销售额（销售金额 - 退款金额）
        /// </summary>
        public decimal NetSaleAmt => TotalSaleAmt - TotalRtnInAmt;

        /// <summary>
        /// 净现金金额
        /// </summary>
        public decimal NetCashAmt => TotalCashSaleAmt - TotalCashRtnInAmt;

        /// <summary>
        /// 净聚合支付金额（聚合支付 - 退款）
        /// </summary>
        public decimal NetElecPayAmt => SaleElecPayAmt - RtnElecPayAmt;

        /// <summary>
        /// 净医保支付金额（医保 - 退款）
        /// </summary>
        public decimal NetYbPayAmt => SaleYbPayAmt - RtnYbPayAmt;

        /// <summary>
        /// 净医保金支付金额（医保金 - 退款）
        /// </summary>
        public decimal NetMemberCardPayAmt => SaleMemberCardPayAmt - RtnMemberCardPayAmt;
    }
}
