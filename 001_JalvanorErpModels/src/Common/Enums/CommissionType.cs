namespace Jalvanor.Erp.Models.Common.Enums
{
    /// <summary>
    /// 提成方案
    /// </summary>
    public enum CommissionType
    {
        /// <summary>
        /// 未设置
        /// </summary>
        None = -1,
        /// <summary>
        /// 固定金额
        /// </summary>
        CommissionFixedAmount = 0,
        /// <summary>
        /// 售价百分比
        /// </summary>
        CommissionSalesPriceRate = 1,
        /// <summary>
        /// 按利润比例
        /// </summary>
        CommissionProfitRate = 2,

        /// <summary>固定金额（同 CommissionFixedAmount）</summary>
        Fixed = CommissionFixedAmount,
        /// <summary>售价百分比（同 CommissionSalesPriceRate）</summary>
        SalesPriceBasis = CommissionSalesPriceRate,
        /// <summary>按利润比例（同 CommissionProfitRate）</summary>
        ProfitBasis = CommissionProfitRate,

        /// <summary>同 CommissionFixedAmount</summary>
        FixedAmount = CommissionFixedAmount,
        /// <summary>同 CommissionFixedAmount</summary>
        Amount = CommissionFixedAmount,
        /// <summary>同 CommissionSalesPriceRate</summary>
        SalesPriceRate = CommissionSalesPriceRate,
        /// <summary>同 CommissionProfitRate</summary>
        ProfitRate = CommissionProfitRate,
        /// <summary>同 CommissionProfitRate</summary>
        Profit = CommissionProfitRate
    }
}
