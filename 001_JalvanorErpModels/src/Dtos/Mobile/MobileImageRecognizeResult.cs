using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Dtos.Mobile
{
    /// <summary>
    /// 图片药品识别结果
    /// </summary>
    public class MobileImageRecognizeResult
    {
        /// <summary>
        /// 参与匹配的药品数量
        /// </summary>
        public int IndexedGoodsCount { get; set; }

        /// <summary>
        /// 匹配结果列表
        /// </summary>
        public List<MobileImageMatchItem> Items { get; set; } = new List<MobileImageMatchItem>();
    }

    /// <summary>
    /// 图片匹配项
    /// </summary>
    public class MobileImageMatchItem
    {
        /// <summary>
        /// 药品Id
        /// </summary>
        public string GoodsId { get; set; } = string.Empty;

        /// <summary>
        /// 商品编码
        /// </summary>
        public string GoodCode { get; set; } = string.Empty;

        /// <summary>
        /// 商品名称
        /// </summary>
        public string GoodName { get; set; } = string.Empty;

        /// <summary>
        /// 条形码
        /// </summary>
        public string GoodBarCode { get; set; } = string.Empty;

        /// <summary>
        /// 规格/包装
        /// </summary>
        public string Spec { get; set; } = string.Empty;

        /// <summary>
        /// 当前库存数量
        /// </summary>
        public decimal StockQuantity { get; set; }

        /// <summary>
        /// 融合置信分 0~1
        /// </summary>
        public double Score { get; set; }
    }
}
