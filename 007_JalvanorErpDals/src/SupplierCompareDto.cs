using Jalvanor.Erp.Models.Common.Enums;
using System;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 供应商比价商品摘要。
    /// </summary>
    public class SupplierCompareGoodSummaryDto
    {
        /// <summary>
        /// 商品编码（GoodCode）。
        /// </summary>
        public string GoodCode { get; set; } = string.Empty;

        /// <summary>
        /// 商品名称（GoodName）。
        /// </summary>
        public string GoodName { get; set; } = string.Empty;

        /// <summary>
        /// 规格（Spec）。
        /// </summary>
        public string Spec { get; set; } = string.Empty;

        /// <summary>
        /// 单位（Unit）。
        /// </summary>
        public string Unit { get; set; } = string.Empty;

        /// <summary>
        /// 生产厂家（Factory）。
        /// </summary>
        public string Factory { get; set; } = string.Empty;

        /// <summary>
        /// 商品类型（GoodType）。
        /// </summary>
        public GoodsType GoodType { get; set; }

        /// <summary>
        /// 有报价记录的供应商数量。
        /// </summary>
        public int SupplierCount { get; set; }

        /// <summary>
        /// 报价记录数。
        /// </summary>
        public int OrderCount { get; set; }

        /// <summary>
        /// 最新采购价格。
        /// </summary>
        public decimal LatestPrice { get; set; }

        /// <summary>
        /// 最近一次报价时间。
        /// </summary>
        public DateTime LatestOrderTime { get; set; }

        /// <summary>
        /// 历史最低价。
        /// </summary>
        public decimal MinPrice { get; set; }

        /// <summary>
        /// 历史最高价。
        /// </summary>
        public decimal MaxPrice { get; set; }
    }

    /// <summary>
    /// 供应商比价单条报价记录。
    /// </summary>
    public class SupplierCompareRecordDto
    {
        /// <summary>
        /// 采购单号（OrderNo）。
        /// </summary>
        public string OrderNo { get; set; } = string.Empty;

        /// <summary>
        /// 报价时间（OrderTime）。
        /// </summary>
        public DateTime OrderTime { get; set; }

        /// <summary>
        /// 采购价格。
        /// </summary>
        public decimal Price { get; set; }

        /// <summary>
        /// 入库数量。
        /// </summary>
        public int Quantity { get; set; }

        /// <summary>
        /// 批号（BatchNo）。
        /// </summary>
        public string BatchNo { get; set; } = string.Empty;
    }
}
