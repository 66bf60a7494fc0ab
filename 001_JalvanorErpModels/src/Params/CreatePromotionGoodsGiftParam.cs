/*
 * Create request for a goods-gift promotion: PromotionMainDto in the base model, gift lines in
 * Details.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Params
{
    public class CreatePromotionGoodsGiftParam : BaseParam<PromotionMainDto>
    {
        /// <summary>
        /// Read-only alias of Model, so assigning Model changes it too.
        /// </summary>
        public PromotionMainDto Main => this.Model;

        /// <summary>
        /// 按商品赠品明细重构
        /// </summary>
        public List<PromotionGoodsGiftDetailDto> Details { get; set; }
    }
}
