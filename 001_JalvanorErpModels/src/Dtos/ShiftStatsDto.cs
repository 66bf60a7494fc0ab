namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 交班统计Dto
    /// </summary>
    public class ShiftStatsDto
    {
        /// <summary>
        /// 销售单数量
        /// </summary>
        public int TotalSaleCount { get; set; }
        /// <summary>
        /// 退货单数量
        /// </summary>
        public int TotalReturnCount { get; set; }
        /// <summary>
        /// 总金额
        /// </summary>
        public decimal TotalAmount { get; set; }
        /// <summary>
        /// 现金支付总金额
        /// </summary>
        public decimal TotalCash { get; set; }

        /// <summary>
        /// 银联支付总金额
        /// </summary>
        public decimal TotalCard { get; set; }
    }
}
