/*
 * Filters returnable purchase-in orders by order number and supplier id. OnlyUnreturned defaults
 * to false, which leaves that restriction off.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class GetReturnableBuyinParam : BaseGetParam
    {
        public string? OrderNo { get; set; }
        public string? SupplierId { get; set; }
        public bool OnlyUnreturned { get; set; }
    }
}
