using System;

namespace Jalvanor.Erp.Models.Dtos
{
    // 交班记录的收付记录项
    public class ShiftTransactionItemDto
    {
        /// <summary>
        /// 交易时间
        /// </summary>
        public DateTime OrderTime { get; set; }
        /// <summary>
        /// 单号
        /// </summary>
        public string OrderNo { get; set; } = string.Empty;
        /// <summary>
        /// 金额
        /// </summary>
        public decimal Amount { get; set; }
        /// <summary>
        /// 是否退货
        /// </summary>
        public bool IsReturn { get; set; }
        /// <summary>
        /// 支付方式
        /// </summary>
        public string PayMethod { get; set; } = string.Empty;
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string MemberNo { get; set; } = string.Empty;
    }
}
