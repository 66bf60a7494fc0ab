using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Params.Common;


namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 获取商品批次记录参数模型
    /// </summary>
    public class GetGoodsBatchRecordParam : BaseGetParam
    {
        /// <summary>
        /// 业务类型
        /// </summary>
        public OrderType OrderType { get; set; }
    }
}
