namespace Jalvanor.Erp.Models.Common.Enums
{
    /// <summary>
    /// 促销类型（按整数存储）
    /// </summary>
    public enum PromotionType
    {
        /// <summary>单商品特价</summary>
        SingleSpecialOffer = 0,
        /// <summary>单商品特价</summary>
        单商品特价 = SingleSpecialOffer,
        /// <summary>特价</summary>
        Specials = SingleSpecialOffer,
        /// <summary>特价</summary>
        SpecialOffer = SingleSpecialOffer,
        /// <summary>单品特价</summary>
        PromoSingleDirectDown = SingleSpecialOffer,
        /// <summary>单商品满减（单商品满减列表的查询与启停类型）</summary>
        FixedPriceDiscount = SingleDiscount,
        /// <summary>单商品满减</summary>
        SingleDiscount = 1,
        /// <summary>满减</summary>
        Discount = SingleDiscount,
        /// <summary>单商品满减</summary>
        GoodsDiscount = SingleDiscount,
        /// <summary>单品满减</summary>
        PromoSingleFullCut = SingleDiscount,
        /// <summary>满减/折扣</summary>
        FullDiscount = SingleDiscount,
        /// <summary>满减</summary>
        FullReduction = SingleDiscount,
        /// <summary>单商品满赠</summary>
        SingleGift = 2,
        /// <summary>满赠</summary>
        Gifts = SingleGift,
        /// <summary>单品满赠</summary>
        PromoSingleGift = SingleGift,
        /// <summary>单商品满赠</summary>
        MessagePromotionGift = SingleGift,
        /// <summary>满赠</summary>
        BuyNGetToGift = SingleGift,
        /// <summary>满赠</summary>
        FullGift = SingleGift,
        /// <summary>整单满减</summary>
        OrderDiscount = 3,
        /// <summary>整单满减</summary>
        PromoOrderFullCut = OrderDiscount,
        /// <summary>整单折</summary>
        BillDiscount = OrderDiscount,
        /// <summary>整单满赠</summary>
        OrderGift = 4,
        /// <summary>整单满赠</summary>
        OrderGifts = OrderGift,
        /// <summary>整单满赠</summary>
        PromoOrderFullGift = OrderGift,
        /// <summary>整单赠</summary>
        BillGift = OrderGift,
        /// <summary>组合促销</summary>
        Combo = 5,
        /// <summary>组合</summary>
        Combination = Combo,
        /// <summary>组合促销</summary>
        HybridContractCombo = Combo,
        /// <summary>组合促销</summary>
        PromoSingleReplace = Combo,
        /// <summary>积分兑换</summary>
        PointsExchange = 6
    }
}
