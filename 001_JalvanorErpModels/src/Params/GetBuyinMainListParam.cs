/*
 * Query filters for buy-in main records by order number and supplier, with AuditStatus initialised
 * to All; the fields match GetBuyinDetailListParam.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class GetBuyinMainListParam : BaseGetParam
    {
        /// <summary>
        /// 单据编号
        /// </summary>
        public string OrderNo { get; set; }

        /// <summary>
        /// 供应商ID
        /// </summary>
        public string SupplierId { get; set; }

        /// <summary>
        /// 审核状态
        /// </summary>
        public AuditStatus AuditStatus { get; set; } = AuditStatus.All;
    }
}
