/*
 * Plain reply shapes for the mobile dashboard routes named on each class: summary totals, today's
 * cards, recent activity and alerts. They carry no logic.
 */
namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile;

/// <summary>驾驶舱汇总卡片（GET api/mobile/dashboard/summary）</summary>
public class MobileDashboardSummary
{
    /// <summary>
    /// Each decimal amount has a matching int count, for example TotalSalesAmount with
    /// TotalSalesCount.
    /// </summary>
    public decimal TotalSalesAmount { get; set; }
    public int TotalSalesCount { get; set; }
    public decimal TotalPurchaseAmount { get; set; }
    public int TotalPurchaseCount { get; set; }
    public decimal TotalStockValue { get; set; }
    public int TotalStockItems { get; set; }
    public int LowStockCount { get; set; }
    public int ExpiringCount { get; set; }
}

/// <summary>最近动态条目（GET api/mobile/dashboard/recent-activities）</summary>
public class MobileActivityItem
{
    /// <summary>
    /// String properties default to empty rather than null, so a fresh item serializes without
    /// nulls.
    /// </summary>
    public string Icon { get; set; } = "";
    public string IconBg { get; set; } = "";
    public string Title { get; set; } = "";
    public string Description { get; set; } = "";
    /// <summary>
    /// TimeText is ready-made display text, and CreationTime is the raw timestamp sent alongside
    /// it.
    /// </summary>
    public string TimeText { get; set; } = "";
    public DateTime CreationTime { get; set; }
}

/// <summary>首页卡片（GET api/mobile/dashboard/today）</summary>
public class MobileDashboardToday
{
    public decimal TodaySales { get; set; }
    public decimal YesterdaySales { get; set; }
    /// <summary>
    /// SalesChangePct is a separate field, so the client shows the value it receives rather than
    /// working it out from the two sales figures.
    /// </summary>
    public decimal SalesChangePct { get; set; }
    public int StockQty { get; set; }
    public int PendingOrders { get; set; }
    public int LowStockCount { get; set; }
    public int ExpiringCount { get; set; }
    public int AlertsCount { get; set; }
}

/// <summary>告警条目（GET api/mobile/dashboard/alerts）；Severity: Danger / Warning / Info</summary>
public class MobileAlertItem
{
    public string AlertType { get; set; } = "";
    public string Title { get; set; } = "";
    public string Detail { get; set; } = "";
    /// <summary>
    /// Severity is free text. The class comment lists the values used: Danger, Warning and Info.
    /// </summary>
    public string Severity { get; set; } = "";
    public string RefId { get; set; } = "";
    public DateTime CreatedAt { get; set; }
}
