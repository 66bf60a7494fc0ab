using FreeSql.DataAnnotations;
using System;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 赠送品库存批次
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class GiftBatchInfoDto
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string GoodCode { get; set; } = string.Empty;

        /// <summary>
        /// 商品名称
        /// </summary>
        public string GoodName { get; set; } = string.Empty;

        /// <summary>
        /// 批号
        /// </summary>
        public string BatchNo { get; set; } = string.Empty;

        /// <summary>
        /// 生产日期
        /// </summary>
        public DateTime MftDate { get; set; } = DateTime.MinValue;

        /// <summary>
        /// 有效日期
        /// </summary>
        public DateTime UsefulDate { get; set; } = DateTime.MinValue;

        /// <summary>
        /// 批次库存数量
        /// </summary>
        public int BatchStockQuantity { get; set; }

        /// <summary>
        /// 批次进价
        /// </summary>
        public decimal CostPrice { get; set; }

        /// <summary>
        /// 供应商Id
        /// </summary>
        public string SupplierId { get; set; } = string.Empty;

        /// <summary>
        /// 商品单位名(整)
        /// </summary>
        public string GoodsUnit { get; set; } = string.Empty;

        /// <summary>
        /// 商品售价(整)
        /// </summary>
        public decimal GoodsSalePrice { get; set; }

        /// <summary>
        /// 拆零商品单位名
        /// </summary>
        public string GoodsChaiLingUnit { get; set; } = string.Empty;

        /// <summary>
        /// 是否是拆零批次
        /// </summary>
        public bool IsChaiLing { get; set; }

        /// <summary>
        /// 拆零售价
        /// </summary>
        public decimal GoodsChaiLingSalePrice { get; set; }
    }
}
