using Jalvanor.Erp.Models.Params.Common;
using System;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 销售-套餐促销规则查询参数（用于销售点促销执行）
    /// </summary>
    public class GetSaleComboPromotionParam : BaseParam
    {
        /// <summary>订单日期（默认当天）</summary>
        public DateTime OrderTime { get; set; } = DateTime.Now;

        /// <summary>是否会员订单（从Patuser查询为"是会员"时传true）</summary>
        public bool IsMember { get; set; }
    }
}
