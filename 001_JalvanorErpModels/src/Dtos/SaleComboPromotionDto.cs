/*
 * Defines three promotion transfer types. The first is a combo promotion with its order number and
 * goods. The second is one combo goods entry with a promotion number and price. The third is a
 * result that groups special-price, discount and gift promotion details.
 */
using System.Collections.Generic;
using FreeSql.DataAnnotations;

namespace Jalvanor.Erp.Models.Dtos
{
    [Table(DisableSyncStructure = true)]
    public class SaleComboPromotionDto
    {
        public string PromotionId { get; set; } = string.Empty;
        public string PromotionName { get; set; } = string.Empty;
        public string OrderNo { get; set; } = string.Empty;
        /// <summary>
        /// Every list in this file starts empty rather than null, so callers can add or iterate
        /// without a null check.
        /// </summary>
        public List<SaleComboGoodsDto> Goods { get; set; } = new List<SaleComboGoodsDto>();
    }
    
    [Table(DisableSyncStructure = true)]
    public class SaleComboGoodsDto
    {
        public int PromotionNumber { get; set; }
        public decimal PromotionPrice { get; set; }
        public string GoodCode { get; set; } = string.Empty;
        public string GoodName { get; set; } = string.Empty;
    }

    [Table(DisableSyncStructure = true)]
    public class SaleGoodsPromotionResultDto
    {
        public List<PromotionGoodsSpecialPriceDetailDto> GoodsSpecialPricePromotions { get; set; } = new List<PromotionGoodsSpecialPriceDetailDto>();
        public List<PromotionGoodsDiscountDetailDto> GoodsDiscountPromotions { get; set; } = new List<PromotionGoodsDiscountDetailDto>();
        public List<PromotionGoodsGiftDetailDto> GoodsGiftPromotions { get; set; } = new List<PromotionGoodsGiftDetailDto>();
    }
}
