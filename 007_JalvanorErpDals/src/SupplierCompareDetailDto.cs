/*
 * Result row of a supplier price comparison: supplier and goods text, purchase counts and price
 * statistics for one goods at one supplier, filled in TradeBuyinDal.GetSupplierCompareDetail.
 */
using System;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 供应商比价明细：一个商品在一个供应商处的采购入库汇总（见 TradeBuyinDal.GetSupplierCompareDetail）。
    /// </summary>
    public class SupplierCompareDetailDto
    {
        /// <summary>
        /// The strings start empty rather than null, so a row built without them still holds text.
        /// </summary>
        public string SupplierId { get; set; } = string.Empty;
        public string SupplierName { get; set; } = string.Empty;
        public string GoodCode { get; set; } = string.Empty;
        public string GoodName { get; set; } = string.Empty;
        public string Spec { get; set; } = string.Empty;
        public string Factory { get; set; } = string.Empty;
        /// <summary>入库单数</summary>
        public int OrderCount { get; set; }
        /// <summary>入库总数量</summary>
        public int TotalQty { get; set; }
        /// <summary>
        /// Unit price of the supplier's latest line by order time; MinPrice and MaxPrice are taken
        /// over the prices of individual lines.
        /// </summary>
        public decimal LatestPrice { get; set; }
        public DateTime LatestOrderTime { get; set; }
        public decimal MinPrice { get; set; }
        public decimal MaxPrice { get; set; }
        /// <summary>按数量加权的平均进价</summary>
        public decimal AvgPrice { get; set; }
        /// <summary>价格稳定度 0..100：100 减去价差占均价的百分比</summary>
        public int StabilityScore { get; set; }
    }
}
