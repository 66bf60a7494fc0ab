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
        CommissionProfitRate = 2


    }
}
