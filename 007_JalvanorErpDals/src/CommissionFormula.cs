/*
 * Computes one order line's sales commission in currency units, rounded to two decimals, from one
 * of three commission types; rates are percentages. Any disabled, non-positive or unknown case
 * gives 0. Example: realAmt 200 with salesPriceRate 5 gives 10.00; with costAmt 150 and profitRate
 * 10, profit basis gives 5.00.
 */
using System;
using Jalvanor.Erp.Models.Common.Enums;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 销售提成计算（按比例时以实收与成本为口径）。
    /// </summary>
    internal static class CommissionFormula
    {
        /// <summary>按单明细计算销售提成，结果保留两位小数。</summary>
        public static decimal Line(bool isUseCommission, CommissionType type, decimal fixedAmount,
            decimal salesPriceRate, decimal profitRate, decimal quantity, decimal realAmt, decimal costAmt)
        {
            if (!isUseCommission || realAmt <= 0) return 0;
            switch (type)
            {
                case CommissionType.Fixed:
                    // Fixed pays the amount per unit: fixedAmount 1.5 with quantity 4 gives 6.00.
                    return fixedAmount > 0 ? Math.Round(fixedAmount * quantity, 2) : 0;
                case CommissionType.SalesPriceBasis:
                    return salesPriceRate > 0 ? Math.Round(realAmt * salesPriceRate / 100, 2) : 0;
                case CommissionType.ProfitBasis:
                    if (profitRate <= 0) return 0;
                    var profit = realAmt - costAmt;
                    // A loss or zero profit pays nothing rather than a negative commission.
                    return profit > 0 ? Math.Round(profit * profitRate / 100, 2) : 0;
                default:
                    return 0;
            }
        }
    }
}
