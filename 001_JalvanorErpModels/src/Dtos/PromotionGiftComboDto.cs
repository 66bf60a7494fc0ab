using FreeSql.DataAnnotations;
namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 价格计算专用：扁平化的特价商品 + 赠品商品配对信息
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class PromotionGiftComboDto
    {
        /// <summary>特价活动编码</summary>
        public string PromotionId { get; set; } = string.Empty;

        /// <summary>特价活动名称</summary>
        public string PromotionName { get; set; } = string.Empty;

        /// <summary>特价商品编码（源商品）</summary>
        public string SourceGoodCode { get; set; } = string.Empty;

        /// <summary>特价商品名称</summary>
        public string SourceGoodName { get; set; } = string.Empty;

        /// <summary>赠品商品编码</summary>
        public string GiftGoodCode { get; set; } = string.Empty;

        /// <summary>赠品商品名称</summary>
        public string GiftGoodName { get; set; } = string.Empty;

        /// <summary>赠送数量</summary>
        public int GiftQuantity { get; set; }

        /// <summary>赠品价值上限金额</summary>
        public decimal GiftValueAmt { get; set; }
    }
}
