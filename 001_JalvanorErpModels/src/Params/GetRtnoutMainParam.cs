/*
 * Filters return-out sheets by order number and supplier id, both nullable and unset by default.
 */
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class GetRtnoutMainParam : BaseGetParam
    {
        /// <summary>出库退货单号</summary>
        public string? OrderNo { get; set; }

        /// <summary>供应商ID</summary>
        public string? SupplierId { get; set; }
    }
}
