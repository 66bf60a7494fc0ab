/*
 * Create request for an order-discount promotion: PromotionMainDto in the base model, discount
 * lines in Details, which start null.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Params
{
    public class CreatePromotionOrderDiscountParam : BaseParam<PromotionMainDto>
    {
        /// <summary>
        /// 按订单折扣明细列表
        /// </summary>


        public List<PromotionOrderDiscountDetailDto> Details { get; set; }
    }
}
