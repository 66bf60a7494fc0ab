/*
 * Exposes promotion operations as one-line pass-throughs to a PromotionDal. It covers listing
 * promotion orders, switching their execution status, and creating and paging the details of five
 * kinds of promotion: goods special price, goods gift, goods discount, order discount and order
 * gift. Each create method returns the new order's header as a PromotionMainDto. Each detail query
 * takes the same GetPromotionParam and returns a PageList. Nothing in this class checks or
 * reshapes input before it reaches the Dal, so any rule on what a valid promotion is has to be
 * enforced there or by callers.
 */
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Dals;

namespace Jalvanor.Erp.Blls
{
    /// <summary>
    /// Holds no state besides the Dal, so each method's result depends only on its input and on
    /// what PromotionDal does with it.
    /// </summary>
    public class PromotionBll
    {
        /// <summary>
        /// The single collaborator, set once in the constructor; every public method forwards to
        /// this instance.
        /// </summary>
        private readonly PromotionDal Dal;
        /// <summary>
        /// A null dal throws ArgumentNullException at construction, so a missing registration fails
        /// here instead of as a NullReferenceException on the first call.
        /// </summary>
        public PromotionBll(PromotionDal dal) { Dal = dal ?? throw new System.ArgumentNullException(nameof(dal));}

        /// <summary>
        /// 查询促销单
        /// </summary>
        /// <param name="input">参数</param>
        public PageList<PromotionMainDto> GetPromotionsList(GetPromotionParam input)
            => Dal.GetPromotionsList(input);

        /// <summary>
        /// 执行/下架促销单
        /// </summary>
        public PromotionMainDto ExecPromotion(SetPromotionExecStatusParam input)
            => Dal.ExecPromotion(input);

        /// <summary>
        /// 创建商品特价促销单
        /// </summary>
        public PromotionMainDto CreateGoodsSpecialPricePromotion(CreatePromotionGoodsSpecialPriceParam input)
            => Dal.CreateGoodsSpecialPricePromotion(input);

        /// <summary>
        /// 查询商品特价明细
        /// </summary>
        public PageList<PromotionGoodsSpecialPriceDetailDto> GetPromotionGoodsSpecialPriceDetailList(GetPromotionParam input)
            => Dal.GetPromotionGoodsSpecialPriceDetailList(input);

        /// <summary>
        /// 创建商品赠品促销单
        /// </summary>
        public PromotionMainDto CreateGoodsGiftPromotion(CreatePromotionGoodsGiftParam input)
            => Dal.CreateGoodsGiftPromotion(input);

        /// <summary>
        /// 查询商品赠品明细
        /// </summary>
        public PageList<PromotionGoodsGiftDetailDto> GetPromotionGoodsGiftDetailList(GetPromotionParam input)
            => Dal.GetPromotionGoodsGiftDetailList(input);

        /// <summary>
        /// 创建商品折扣促销单
        /// </summary>
        public PromotionMainDto CreateGoodsDiscountPromotion(CreatePromotionGoodsDiscountParam input)
            => Dal.CreateGoodsDiscountPromotion(input);

        /// <summary>
        /// 查询商品折扣明细
        /// </summary>
        public PageList<PromotionGoodsDiscountDetailDto> GetPromotionGoodsDiscountDetailList(GetPromotionParam input)
            => Dal.GetPromotionGoodsDiscountDetailList(input);

        /// <summary>
        /// 创建订单折扣促销单
        /// </summary>
        public PromotionMainDto CreateOrderDiscountPromotion(CreatePromotionOrderDiscountParam input)
            => Dal.CreateOrderDiscountPromotion(input);

        /// <summary>
        /// 查询订单折扣明细
        /// </summary>
        public PageList<PromotionOrderDiscountDetailDto> GetPromotionOrderDiscountDetailList(GetPromotionParam input)
            => Dal.GetPromotionOrderDiscountDetailList(input);

        /// <summary>
        /// 创建订单赠品促销单
        /// </summary>
        public PromotionMainDto CreateOrderGiftPromotion(CreatePromotionOrderGiftParam input)
            => Dal.CreateOrderGiftPromotion(input);

        /// <summary>
        /// 查询订单赠品明细
        /// </summary>
        public PageList<PromotionOrderGiftDetailDto> GetPromotionOrderGiftDetailList(GetPromotionParam input)
            => Dal.GetPromotionOrderGiftDetailList(input);
    }
}
