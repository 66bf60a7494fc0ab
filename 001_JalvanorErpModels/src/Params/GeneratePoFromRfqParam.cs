/*
 * Request naming the RFQ by its OrderNo.
 */
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class GeneratePoFromRfqParam : BaseParam
    {
        public string OrderNo { get; set; }
    }
}
