/*
 * Sale-record list filter adding only an optional order number to BaseGetParam.
 */
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class SaleRecordListParam : BaseGetParam
    {
        public string? OrderNo { get; set; }
    }
}
