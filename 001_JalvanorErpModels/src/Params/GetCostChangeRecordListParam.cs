using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// Filters cost change records by goods, batch, order and supplier.
    /// </summary>
    public class GetCostChangeRecordListParam : BaseGetParam
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string GoodCode { get; set; }
        /// <summary>
        /// 批号
        /// </summary>
        public string BatchNo { get; set; }

        /// <summary>
        /// 单据编号
        /// </summary>
        public virtual string OrderNo { get; set; }

        /// <summary>
        /// 供应商ID
        /// </summary>
        public virtual string SupplierId { get; set; }

        /// <summary>
        /// 拆零状态
        /// </summary>
        public virtual QueryChailingStatus ChailingStatus { get; set; }

    }
}
