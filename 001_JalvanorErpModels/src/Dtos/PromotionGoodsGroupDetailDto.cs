using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos.Base;
namespace Jalvanor.Erp.Models.Dtos
{
    ///<summary>
    /// 商品组合价格表
    ///</summary>
    [Table(DisableSyncStructure = true)]
    public class PromotionGoodsGroupDetailDto : BaseDto
    {
        /// <summary>
        /// One component line of a bundle-price promotion, linked to its promotion order by
        /// OrderNo. PromotionNumber is the quantity of this goods item in the bundle, and
        /// PromotionPrice is its price within the bundle, stored next to SalePrice so the saving
        /// per line is easy to see. For example, with SalePrice 20, PromotionPrice 15 and
        /// PromotionNumber 2, the bundle saves 10.
        /// </summary>
        public string OrderNo { get; set; } = string.Empty;

        /// <summary>
        /// 商品编码
        /// </summary>
        public string GoodCode { get; set; } = string.Empty;

        /// <summary>
        /// 商品名称
        /// </summary>
        public string GoodName { get; set; } = string.Empty;

        /// <summary>
        /// 规格
        /// </summary>
        public string Spec { get; set; } = string.Empty;

        /// <summary>
        /// 单位
        /// </summary>
        public string Unit { get; set; } = string.Empty;

        /// <summary>
        /// 销售价
        /// </summary>
        public decimal SalePrice { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public int PromotionNumber { get; set; }

        /// <summary>
        /// 商品折扣价
        /// </summary>
        public decimal PromotionPrice { get; set; }
    }
}
