/*
 * Stock-destruction main-sheet query filters: optional order number, store manager id and destroy
 * reason, and an audit status that defaults to AuditStatus.All.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 库存销毁主表查询参数
    /// </summary>
    public class GetStockDestroyMainListParam : BaseGetParam
    {
        public string? OrderNo { get; set; }
        public string? StoreManagerId { get; set; }
        public string? DestroyReason { get; set; }
        public AuditStatus AuditStatus { get; set; } = AuditStatus.All;
    }
}
