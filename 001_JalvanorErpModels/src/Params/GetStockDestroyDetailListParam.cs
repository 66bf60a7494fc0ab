/*
 * Stock-destruction detail query filters: an optional order number and an audit status that
 * defaults to AuditStatus.All.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 库存销毁明细表查询参数
    /// </summary>
    public class GetStockDestroyDetailListParam : BaseGetParam
    {
        public string? OrderNo { get; set; }
        public AuditStatus AuditStatus { get; set; } = AuditStatus.All;
    }
}
