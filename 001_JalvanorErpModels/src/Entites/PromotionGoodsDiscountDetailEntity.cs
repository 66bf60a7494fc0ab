using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 商品直接折扣
    /// </summary>
    [Table(Name = "qwx_base_promotion_goods_discount_detail")]
    public class PromotionGoodsDiscountDetailEntity : PromotionDetailEntity
    {
        /// <summary>
        /// 折扣基数 
        /// </summary>
        public PromotionBase PromotionBase { get; set; }

        /// <summary>
        /// 消费起始值
        /// </summary>
        [Column(IsNullable = true)]
        public decimal ConsumptionStart { get; set; }

        /// <summary>
        /// 消费最大值
        /// </summary>
        [Column(IsNullable = true)]
        public decimal? ConsumptionAmt { get; set; }

        /// <summary>
        /// 折扣率
        /// </summary>
        [Column(IsNullable = true)]
        public decimal DiscountAmt { get; set; }

        /// <summary>
        /// 会员有效 
        /// </summary>
        [Column(IsNullable = true)]
        public bool MemberEffective { get; set; }

        /// <summary>
        /// 会员价格除外 
        /// </summary>
        [Column(IsNullable = true)]
        public bool MemberPriceExcept { get; set; }

        /// <summary>
        /// 特价除外 
        /// </summary>
        [Column(IsNullable = true)]
        public bool SpecialOfferExcept { get; set; }
        /// <summary>
        /// 销售变价除外 
        /// </summary>
        [Column(IsNullable = true)]
        public bool SalePriceExcept { get; set; }
    }
}
