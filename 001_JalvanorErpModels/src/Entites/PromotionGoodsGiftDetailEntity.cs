using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 商品直接礼赠活动 促销商品信息
    /// </summary>
    [Table(Name = "qwx_base_promotion_goods_gift_detail")]
    public class PromotionGoodsGiftDetailEntity : PromotionDetailEntity, IOrderDetailEntity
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
        /// 赠送商品编码
        /// </summary>
        [Column(IsNullable = true)]
        public string GiftGoodCode { get; set; }
        /// <summary>
        /// 赠送商品名称
        /// </summary>
        [Column(IsIgnore = true, IsNullable = true)]
        public string GiftGoodName => GiftGoodsBaseinfo?.GoodName;
        /// <summary>
        /// 赠送单位
        /// </summary>
        [Column(IsIgnore = true, IsNullable = true)]
        public string GiftUnit => GiftGoodsBaseinfo?.Unit;
        /// <summary>
        /// 赠送价格
        /// </summary>
        [Column(IsIgnore = true, IsNullable = true)]
        public decimal? GiftSalePrice => GiftGoodsBaseinfo?.SalePrice;
        /// <summary>
        /// 每份商品赠送数量
        /// </summary>
        public int GiftNumber { get; set; }

        /// <summary>
        /// 总赠送数量
        /// </summary>
        [Column(IsNullable = true)]
        public int GiftTotalNumber { get; set; }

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
        /// <summary>
        /// 折扣商品除外 
        /// </summary>
        [Column(IsNullable = true)]
        public bool DiscountExcept { get; set; }


        /// <summary>
        /// 序号
        /// </summary>
        [Description("行号")]
        [Column(IsNullable = true)]
        public int Index { get; set; }


        /// <summary>
        /// 商品基础信息
        /// </summary>
        [Description("商品基础信息")]
        [Column(IsIgnore = true, IsNullable = true)]
        public virtual GoodsBaseinfoEntity GiftGoodsBaseinfo { get; set; } = new GoodsBaseinfoEntity();


    }
}
