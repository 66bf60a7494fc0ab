/*
 * Holds one day's POS summary: sales and returns, payment splits, 24 hourly slots, category and
 * top-goods lists, trace-code upload counts and a seven-slot weekly roll-up. The caller fills in
 * the stored figures. The rates, the net amount and the weekly daily average are computed on each
 * read.
 */
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Dtos;

public class PosDailyReportDto
{
    public DateTime ReportDate { get; set; }

    // ========== 核心 9 指标 ==========
    public int SaleCount { get; set; }
    public decimal SaleAmount { get; set; }
    public decimal DiscountAmount { get; set; }
    public decimal AvgTicket { get; set; }
    public int ReturnCount { get; set; }
    public decimal ReturnAmount { get; set; }
    /// <summary>
    /// Derived on every read, so it follows SaleAmount and ReturnAmount; for example, 1000 sold and
    /// 150 returned gives 850.
    /// </summary>
    public decimal NetAmount => SaleAmount - ReturnAmount;
    public decimal GrossProfit { get; set; }
    /// <summary>
    /// A percentage of SaleAmount rounded to one decimal, returning 0 instead of dividing by zero
    /// when nothing was sold; for example, a profit of 237 on 1000 gives 23.7.
    /// </summary>
    public decimal GrossProfitRate => SaleAmount > 0 ? Math.Round(GrossProfit / SaleAmount * 100, 1) : 0;
    /// <summary>
    /// Follows the same rule as GrossProfitRate: 150 returned on 1000 sold gives 15.0.
    /// </summary>
    public decimal ReturnRate => SaleAmount > 0 ? Math.Round(ReturnAmount / SaleAmount * 100, 1) : 0;
    public int MemberTxCount { get; set; }
    /// <summary>
    /// Casts the count to decimal before dividing so integer division does not truncate; 37 member
    /// sales out of 120 gives 30.8.
    /// </summary>
    public decimal MemberTxRate => SaleCount > 0 ? Math.Round((decimal)MemberTxCount / SaleCount * 100, 1) : 0;

    // ========== 支付方式 ==========
    public decimal CashAmount { get; set; }
    public decimal ElecAmount { get; set; }
    public decimal MemberCardAmount { get; set; }
    public decimal PointsAmount { get; set; }
    public decimal YbAmount { get; set; }
    public int YbCount { get; set; }
    public decimal YbRefundAmount { get; set; }
    public int YbRefundCount { get; set; }
    public decimal BankCardAmount { get; set; }

    // ========== 24小时销售分布 ==========
    public decimal[] HourlySales { get; set; } = new decimal[24];
    /// <summary>
    /// Both hourly arrays start with 24 zeroed slots, so indexes 0 to 23 can be written without
    /// allocating.
    /// </summary>
    public int[] HourlyCount { get; set; } = new int[24];

    // ========== 商品类别 ==========
    public List<CategorySalesItem> CategorySales { get; set; } = new();

    // ========== TOP 商品 ==========
    public List<TopGoodsItem> TopGoods { get; set; } = new();

    // ========== 轨迹码 ==========
    public int TraceUploadTotal { get; set; }
    public int TraceUploadSuccess { get; set; }
    public int TraceUploadPending { get; set; }
    public int TraceUploadFailed { get; set; }
    public int TraceReturnUploadCount { get; set; }

    // ========== 本周汇总 ==========
    public decimal[] WeeklyNetAmounts { get; set; } = new decimal[7];
    public int[] WeeklySaleCounts { get; set; } = new int[7];
    public decimal WeeklyTotalNet { get; set; }
    public int WeeklyTotalSaleCount { get; set; }
    public decimal WeeklyAvgTicket { get; set; }
    public decimal WeeklyBestDayAmount { get; set; }
    public string WeeklyBestDayLabel { get; set; } = string.Empty;
    public int WeeklyActiveDays { get; set; }
    /// <summary>
    /// Averages over active days only, not all seven, and returns 0 when there are none; for
    /// example, 4200 over 3 active days gives 1400.00.
    /// </summary>
    public decimal WeeklyDailyAvgNet => WeeklyActiveDays > 0 ? Math.Round(WeeklyTotalNet / WeeklyActiveDays, 2) : 0;
}

public class CategorySalesItem
{
    public string CategoryName { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public int Count { get; set; }
    public decimal Pct { get; set; }
    public string Color { get; set; } = string.Empty;
}

public class TopGoodsItem
{
    public string GoodCode { get; set; } = string.Empty;
    public string GoodName { get; set; } = string.Empty;
    public string Spec { get; set; } = string.Empty;
    public int Quantity { get; set; }
    public decimal Amount { get; set; }
}
