/*
 * Filters acceptance (takeover) detail rows by order number and supplier id. The audit status
 * defaults to AuditStatus.All.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class GetTakeoverDetailListParam : BaseGetParam
    {
        /// <summary>
        /// 验收编号
        /// </summary>
        public string? OrderNo { get; set; }
        /// <summary>
        /// 供应商Id
        /// </summary>
        public string? SupplierId { get; set; }
        public AuditStatus AuditStatus { get; set; } = AuditStatus.All;
    }
}
