/*
 * Purchase-order query filters on top of BaseGetParam: optional order number and supplier id, and
 * an audit status that defaults to AuditStatus.All.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class GetPurchaseListParam : BaseGetParam
    {
        public string? OrderNo { get; set; }
        public string? SupplierId { get; set; }
        public AuditStatus AuditStatus { get; set; } = AuditStatus.All;
    }
}
