/*
 * Names by order number the purchase-in order whose returnable detail lines are wanted.
 */
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class GetReturnableBuyinDetailParam : BaseParam
    {
        public string? BuyinOrderNo { get; set; }
    }
}
