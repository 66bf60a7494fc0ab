using Jalvanor.Erp.Models.Params.Common;
using System;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 销售-订单促销规则查询参数（用于销售点促销执行）
    /// </summary>
    public class GetSaleOrderPromotionParam : BaseParam
    {
        /// <summary>订单金额</summary>
        public decimal OrderAmount { get; set; }

        /// <summary>订单日期（默认当天）</summary>
        public DateTime OrderTime { get; set; } = DateTime.Now;

        /// <summary>是否会员订单</summary>
        public bool IsMember { get; set; }
    }
}
