/*
 * Create request for a goods-discount promotion: the base model holds PromotionMainDto, and
 * Details holds the per-goods discount lines.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Params
{
    public class CreatePromotionGoodsDiscountParam : BaseParam<PromotionMainDto>
    {
        /// <summary>
        /// 按商品折扣明细列表
        /// </summary>
        public List<PromotionGoodsDiscountDetailDto> Details { get; set; }
    }
}
