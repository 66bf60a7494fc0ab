using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 设置促销执行状态参数
    /// </summary>
    public class SetPromotionExecStatusParam : BaseParam
    {
        /// <summary>订单号</summary>
        public string OrderNo { get; set; }
        /// <summary>促销类型(null=两种都改)</summary>
        public PromotionType? PromotionType { get; set; }
        /// <summary>执行状态</summary>
        public bool IsExecute { get; set; }
    }
}
