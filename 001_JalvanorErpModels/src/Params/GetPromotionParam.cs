/*
 * Promotion query by order number and a nullable PromotionType on top of BaseGetParam.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class GetPromotionParam : BaseGetParam
    {
        public string OrderNo { get; set; }
        public PromotionType? PromotionType { get; set; }
    }
}
