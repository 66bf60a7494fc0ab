using Jalvanor.Erp.Models.Common.Enums;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 促销类型（PromotionMainEntity.PromotionType 的取值）
    /// </summary>
    public static class EnumPromotionType
    {
        /// <summary>组合优惠</summary>
        public const PromotionType 组合优惠 = PromotionType.Combo;
        /// <summary>整单满减/折扣</summary>
        public const PromotionType BodyDiscount = PromotionType.OrderDiscount;
        /// <summary>整单满赠</summary>
        public const PromotionType BodyContainGift = PromotionType.OrderGift;
    }
}
