/*
 * Create request for an order gift promotion; unlike the sibling promotion params, whose Details
 * start null, this Details starts as an empty list.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Params
{
    public class CreatePromotionOrderGiftParam : BaseParam<PromotionMainDto>
    {
        /// <summary>
        /// 满额赠品列表
        /// </summary>
        public List<PromotionOrderGiftDetailDto> Details { get; set; } = new List<PromotionOrderGiftDetailDto>();
    }
}
