/*
 * FreeSql entity for rows of qwx_base_promotion_special_price_detail: one special-price line of a
 * promotion, extending PromotionDetailEntity and implementing IOrderDetailEntity. It holds a
 * normal and a member promotion price, a promotion quantity, a cumulative quantity, day, week and
 * month quantity caps, and a row index.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Interfaces;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 商品特价信息
    /// </summary>
    [Table(Name = "qwx_base_promotion_special_price_detail")]
    public class PromotionGoodsSpecialPriceDetailEntity : PromotionDetailEntity, IOrderDetailEntity
    {
        /// <summary>
        /// 促销价格
        /// </summary>
        [Column(IsNullable = true)]
        public decimal PromotionPrice { get; set; }

        /// <summary>
        /// 会员促销价格
        /// </summary>
        [Column(IsNullable = true)]
        public decimal MemberPromotionPrice { get; set; }
        /// <summary>
        /// 促销数量
        /// </summary>
        [Column(IsNullable = true)]
        public int PromotionNumber { get; set; }

        /// <summary>
        /// 累计数量
        /// </summary>
        [Column(IsNullable = true)]
        public int CumulativeNumber { get; set; }
        /// <summary>
        /// 限定每天数量
        /// </summary>
        [Column(IsNullable = true)]
        public int CardDayNumber { get; set; }
        /// <summary>
        /// 限定周数量
        /// </summary>
        [Column(IsNullable = true)]
        public int CardWeekNumber { get; set; }
        /// <summary>
        /// 限定月数量
        /// </summary>
        [Column(IsNullable = true)]
        public int CardMonthNumber { get; set; }

        /// <summary>
        /// 序号
        /// </summary>
        [Description("行号")]
        [Column(IsNullable = true)]
        public int Index { get; set; }

        /// <summary>
        /// A new instance starts at 100 rather than 0, unlike the other numeric fields here.
        /// </summary>
        [Column(IsNullable = true)]
        public decimal PromotionRate { get; set; } = 100;
        /// <summary>
        /// Member counterpart of PromotionRate, with the same starting value of 100. It is a
        /// separate column, so the two rates can differ.
        /// </summary>
        [Column(IsNullable = true)]
        public decimal MemberPromotionRate { get; set; } = 100;
    }
}
