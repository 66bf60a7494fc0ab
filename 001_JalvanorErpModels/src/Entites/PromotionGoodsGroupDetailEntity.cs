using FreeSql.DataAnnotations;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 商品组合促销信息
    /// </summary>
    [Table(Name = "qwx_base_promotion_goods_group_detail")]
    public class PromotionGoodsGroupDetailEntity : PromotionDetailEntity
    {
        /// <summary>
        /// 促销数量
        /// </summary>
        [Column(IsNullable = true)]
        public int PromotionNumber { get; set; }

        /// <summary>
        /// 促销价格
        /// </summary>
        [Column(IsNullable = true)]
        public decimal PromotionPrice { get; set; }
    }
}
