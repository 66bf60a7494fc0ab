using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 采购预算总览（供概览端 PurchaseOverview 使用）
    /// </summary>
    public class PurchaseBudgetDto
    {
        /// <summary>
        /// 年份
        /// </summary>
        public int Year { get; set; }

        /// <summary>
        /// 年度预算总额
        /// </summary>
        public decimal YearBudget { get; set; }

        /// <summary>
        /// 年度已采购金额（历史累计，不受周期筛选影响）
        /// </summary>
        public decimal YearActual { get; set; }

        /// <summary>
        /// 年度使用率
        /// </summary>
        public decimal YearRate { get; set; }

        /// <summary>
        /// 年度剩余金额
        /// </summary>
        public decimal YearRemain { get; set; }

        /// <summary>
        /// 本月预算
        /// </summary>
        public decimal CurrentMonthBudget { get; set; }

        /// <summary>
        /// 本月已采购
        /// </summary>
        public decimal CurrentMonthActual { get; set; }

        /// <summary>
        /// 本月使用率
        /// </summary>
        public decimal CurrentMonthRate { get; set; }

        /// <summary>
        /// 本月份（current month label）
        /// </summary>
        public int CurrentMonth { get; set; }

        /// <summary>
        /// 已设置预算的月数
        /// </summary>
        public int BudgetSetMonths { get; set; }

        /// <summary>
        /// 超出预算的月数
        /// </summary>
        public int OverBudgetMonths { get; set; }

        /// <summary>
        /// 预警月数（85%~100%）
        /// </summary>
        public int WarningMonths { get; set; }

        /// <summary>
        /// 逐月预算明细
        /// </summary>
        public List<MonthlyBudgetItem> Months { get; set; } = new List<MonthlyBudgetItem>();
    }

    /// <summary>
    /// One month of the budget grid. Remain and Rate are stored values, not computed from Budget
    /// and Actual in this type.
    /// </summary>
    public class MonthlyBudgetItem
    {
        /// <summary>
        /// Month is a bare number; MonthLabel carries the text shown for it.
        /// </summary>
        public int Month { get; set; }
        /// <summary>月份标签，如 "1月"/"2月"... 或 "当月"（上月）、"当月"（当月）</summary>
        public string MonthLabel { get; set; } = string.Empty;
        public decimal Budget { get; set; }
        public decimal Actual { get; set; }
        public decimal Remain { get; set; }
        public decimal Rate { get; set; }
        public int OrderCount { get; set; }
        /// <summary>
        /// 供应商数量
        /// </summary>
        public int SupplierCount { get; set; }
        /// <summary>
        /// SKU数量
        /// </summary>
        public int SkuCount { get; set; }
        /// <summary>
        /// Empty/Normal/Warning/OverBudget
        /// </summary>
        public string Status { get; set; } = "Empty";
    }
}
