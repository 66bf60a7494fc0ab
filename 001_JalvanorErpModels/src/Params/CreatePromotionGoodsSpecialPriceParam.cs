/*
 * Create request for a special-price promotion: PromotionMainDto in the base model, per-goods
 * price lines in Details.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Params
{
    public class CreatePromotionGoodsSpecialPriceParam : BaseParam<PromotionMainDto>
    {
        /// <summary>
        /// Read-only alias of Model; it has no setter of its own.
        /// </summary>
        public PromotionMainDto Main => this.Model;

        /// <summary>
        /// 按商品特价明细列表
        /// </summary>
        public List<PromotionGoodsSpecialPriceDetailDto> Details { get; set; }
    }
}
