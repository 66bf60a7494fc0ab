/*
 * Serves the mobile dashboard's read-only HTTP endpoints. Most actions clamp their query
 * parameters and hand the work to MobileDashboardDal. The summary, recent-activities, today and
 * alerts actions instead query the ORM directly, filtered by the current user's tenant id, and
 * build their results in memory. Every action wraps its result in MobileApiResult and returns HTTP
 * 200 even on failure: a caught exception becomes Code 500 with the exception message appended, so
 * clients must check Code rather than the HTTP status. The private helpers GetDateRange and
 * FormatTime only serve the inline-query actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Dtos.Mobile;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile;

/// <summary>
/// 移动端驾驶舱接口，数据按租户隔离
/// </summary>
[ApiController]
[Route("api/mobile/dashboard")]
[Authorize(AuthenticationSchemes = "Bearer")]
public class MobileDashboardController : ControllerBase
{
    /// <summary>
    /// Supplies the tenant id that the inline ORM queries filter on; the Dal-backed actions never
    /// pass it from here.
    /// </summary>
    private readonly ICurrentUser CurrentUser;

    // 驾驶舱聚合 Dal
    private readonly MobileDashboardDal DashboardDal;

    /// <summary>
    /// 构造函数（DI 注入）
    /// </summary>
    public MobileDashboardController(ICurrentUser currentUser, MobileDashboardDal dashboardDal)
    {
        // Rejecting null dependencies here makes a misconfigured container fail when the
        // controller is built, not later with a NullReferenceException inside a request.
        CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        DashboardDal = dashboardDal ?? throw new ArgumentNullException(nameof(dashboardDal));
    }

    /// <summary>
    /// Bounds a caller-supplied count or window before it reaches the Dal. For example, with bounds
    /// 1..50, an input of 0 becomes 1 and 200 becomes 50. The bounds must satisfy min &lt;= max for
    /// the result to lie inside them.
    /// </summary>
    private static int Clamp(int value, int min, int max) => value < min ? min : (value > max ? max : value);

    /// <summary>
    /// 1) 关键数字汇总
    /// </summary>
    [HttpGet("summary-v2")]
    public IActionResult GetSummaryV2([FromQuery] string range = "today")
    {
        // Any exception from the Dal is turned into a Code 500 body below; the HTTP status stays
        // 200, so the mobile client reads success from Code.
        try
        {
            // The range string is forwarded as is; its interpretation, including unknown values,
            // is up to the Dal.
            var result = DashboardDal.GetSummary(range);
            return Ok(new MobileApiResult<MobileDashboardSummaryDto>
            {
                Code = 200,
                Data = result
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = "获取汇总失败: " + ex.Message });
        }
    }

    /// <summary>
    /// 2) 待审采购（取前 N 条）
    /// </summary>
    [HttpGet("pending-approvals")]
    public IActionResult GetPendingApprovals([FromQuery] int topN = 8)
    {
        try
        {
            // The list length is kept within 1..50, so topN=0 yields one row and topN=80 yields
            // fifty.
            var result = DashboardDal.GetPendingApprovals(Clamp(topN, 1, 50));
            return Ok(new MobileApiResult<MobilePendingApprovalsDto>
            {
                Code = 200,
                Data = result
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = "获取待审失败: " + ex.Message });
        }
    }

    /// <summary>
    /// 3) 库存总览
    /// </summary>
    [HttpGet("inventory-overview")]
    public IActionResult GetInventoryOverview()
    {
        try
        {
            // Takes no parameters, so the Dal alone decides the scope of the overview.
            var result = DashboardDal.GetInventoryOverview();
            return Ok(new MobileApiResult<MobileInventoryOverviewDto>
            {
                Code = 200,
                Data = result
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = "获取库存失败: " + ex.Message });
        }
    }

    /// <summary>
    /// 4) 今日待办
    /// </summary>
    [HttpGet("todos")]
    public IActionResult GetTodos([FromQuery] int topN = 15)
    {
        try
        {
            // The to-do count is kept within 1..100, a wider cap than pending approvals.
            var result = DashboardDal.GetTodos(Clamp(topN, 1, 100));
            return Ok(new MobileApiResult<List<MobileTodoItemDto>>
            {
                Code = 200,
                Data = result
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = "获取待办失败: " + ex.Message });
        }
    }

    /// <summary>
    /// 销售与毛利分析
    /// </summary>
    [HttpGet("profit-analysis")]
    public IActionResult GetProfitAnalysis([FromQuery] int days = 7)
    {
        try
        {
            // The look-back window is kept within 1..365 days; days=-5 becomes 1 and days=1000
            // becomes 365.
            var result = DashboardDal.GetProfitAnalysis(Clamp(days, 1, 365));
            return Ok(new MobileApiResult<MobileProfitAnalysisDto>
            {
                Code = 200,
                Data = result
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = "获取销售毛利分析失败: " + ex.Message });
        }
    }

    /// <summary>
    /// 滞销商品清单
    /// </summary>
    [HttpGet("slow-moving")]
    public IActionResult GetSlowMoving([FromQuery] int days = 90)
    {
        try
        {
            // Same 1..365 window as the other day-based endpoints, but with a default of 90 days.
            var result = DashboardDal.GetSlowMoving(Clamp(days, 1, 365));
            return Ok(new MobileApiResult<MobileSlowMovingDto>
            {
                Code = 200,
                Data = result
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = "获取滞销分析失败: " + ex.Message });
        }
    }

    /// <summary>
    /// 库存结构与周转指标
    /// </summary>
    [HttpGet("turnover")]
    public IActionResult GetTurnover([FromQuery] int days = 90)
    {
        try
        {
            var result = DashboardDal.GetTurnover(Clamp(days, 1, 365));
            return Ok(new MobileApiResult<MobileTurnoverDto>
            {
                Code = 200,
                Data = result
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = "获取库存周转失败: " + ex.Message });
        }
    }

    /// <summary>
    /// 员工业绩
    /// </summary>
    [HttpGet("staff-performance")]
    public IActionResult GetStaffPerformance([FromQuery] int days = 7)
    {
        try
        {
            var result = DashboardDal.GetStaffPerformance(Clamp(days, 1, 365));
            return Ok(new MobileApiResult<MobileStaffPerformanceDto>
            {
                Code = 200,
                Data = result
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = "获取员工业绩失败: " + ex.Message });
        }
    }

    /// <summary>
    /// 经营日报
    /// </summary>
    [HttpGet("daily-report")]
    public IActionResult GetDailyReport([FromQuery] string date = null)
    {
        try
        {
            DateTime reportDate;
            // An empty or unparseable date falls back to today rather than failing.
            // DateTime.TryParse uses the server's current culture, so ambiguous day/month strings
            // are read in that culture's order.
            if (string.IsNullOrWhiteSpace(date) || !DateTime.TryParse(date, out reportDate))
            {
                reportDate = DateTime.Now.Date;
            }
            else
            {
                // Drops any time of day, so the Dal always receives midnight of the requested day.
                reportDate = reportDate.Date;
            }
            var result = DashboardDal.GetDailyReport(reportDate);
            return Ok(new MobileApiResult<MobileDailyReportDto>
            {
                Code = 200,
                Data = result
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = "获取经营日报失败: " + ex.Message });
        }
    }

    /// <summary>
    /// 驾驶舱汇总卡片（销售额、销售单数、采购额、库存额、低库存数）
    /// </summary>
    [HttpGet("summary")]
    public IActionResult GetSummary([FromQuery] string period = "today")
    {
        try
        {
            // The range ends at the current moment, not at the end of the day, so "today" covers
            // midnight up to the request time.
            var (startDate, endDate) = GetDateRange(period);

            // 销售总额
            var salesAmounts = OrmDb.Instance.Fsql.Select<TradeSaleMainEntity>()
                .Where(s => s.TenantId == CurrentUser.TenantId)
                .Where(s => s.CreationTime >= startDate && s.CreationTime <= endDate)
                .ToList(s => new { s.TotalAmt });

            // 采购总额
            var purchaseAmounts = OrmDb.Instance.Fsql.Select<TradeBuyinMainEntity>()
                .Where(b => b.TenantId == CurrentUser.TenantId)
                .Where(b => b.CreationTime >= startDate && b.CreationTime <= endDate)
                .Where(b => (int)b.AuditStatus == 1)
                .ToList(b => new { b.TotalAmt });

            // 低库存商品
            var goods = OrmDb.Instance.Fsql.Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == CurrentUser.TenantId)
                .Where(g => (int)g.State == 1)
                .ToList(g => new { g.StockQuantity, g.SalePrice, g.MinStockQuantity });

            // Stock value is priced at SalePrice and computed in memory over all active goods of
            // the tenant, not at cost.
            var totalStockValue = goods.Sum(g => g.StockQuantity * g.SalePrice);
            // Goods whose MinStockQuantity is 0 or less never count. With a minimum of 10, a stock
            // of 10 counts as low and a stock of 11 does not.
            var lowStockCount = goods.Count(g => g.MinStockQuantity > 0 && g.StockQuantity <= g.MinStockQuantity);

            // Sales are counted regardless of audit state, while purchases include only
            // AuditStatus 1. ExpiringCount is fixed at 0 here, unlike GetToday, which counts
            // expiring batches.
            var summary = new MobileDashboardSummary
            {
                TotalSalesAmount = salesAmounts.Sum(s => s.TotalAmt),
                TotalSalesCount = salesAmounts.Count,
                TotalPurchaseAmount = purchaseAmounts.Sum(b => b.TotalAmt),
                TotalPurchaseCount = purchaseAmounts.Count,
                TotalStockValue = totalStockValue,
                TotalStockItems = goods.Count,
                LowStockCount = lowStockCount,
                ExpiringCount = 0
            };

            return Ok(new MobileApiResult<MobileDashboardSummary>
            {
                Code = 200,
                Data = summary
            });
        }
        catch (Exception ex)
        {
            // The exception message is passed to the client inside the Message text.
            return Ok(new MobileApiResult { Code = 500, Message = "获取数据失败: " + ex.Message });
        }
    }

    /// <summary>
    /// 最近动态
    /// </summary>
    [HttpGet("recent-activities")]
    public IActionResult GetRecentActivities([FromQuery] int count = 10)
    {
        try
        {
            // 最近销售单
            var recentSales = OrmDb.Instance.Fsql.Select<TradeSaleMainEntity>()
                .Where(s => s.TenantId == CurrentUser.TenantId)
                .OrderByDescending(s => s.CreationTime)
                .Take(5)
                .ToList(s => new { s.OrderNo, s.TotalAmt, s.CreationTime });

            // 最近收货单
            var recentPurchases = OrmDb.Instance.Fsql.Select<TradeTakeoverMainEntity>()
                .Where(t => t.TenantId == CurrentUser.TenantId)
                .OrderByDescending(t => t.CreationTime)
                .Take(5)
                .ToList(t => new { t.OrderNo, t.TotalAmt, t.CreationTime });

            var activities = new List<MobileActivityItem>();

            // Each source is already limited to its five newest rows, so the merged list holds at
            // most ten items.
            foreach (var s in recentSales)
            {
                activities.Add(new MobileActivityItem
                {
                    Icon = "💰",
                    IconBg = "#DCFCE7",
                    Title = "销售单 " + s.OrderNo,
                    Description = $"销售金额 ¥{s.TotalAmt:N2}",
                    TimeText = FormatTime(s.CreationTime),
                    CreationTime = s.CreationTime
                });
            }

            // Receipts come from the takeover table, not from purchase orders, even though they
            // are shown alongside sales.
            foreach (var t in recentPurchases)
            {
                activities.Add(new MobileActivityItem
                {
                    Icon = "🚚",
                    IconBg = "#DBEAFE",
                    Title = "收货单 " + t.OrderNo,
                    Description = $"金额 ¥{t.TotalAmt:N2}",
                    TimeText = FormatTime(t.CreationTime),
                    CreationTime = t.CreationTime
                });
            }

            // Interleaves sales and receipts by creation time, newest first. A count above 10
            // still returns at most ten items, and a count of zero or less returns an empty list.
            var sorted = activities.OrderByDescending(a => a.CreationTime).Take(count).ToList();

            return Ok(new MobileApiResult<List<MobileActivityItem>>
            {
                Code = 200,
                Data = sorted
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = "获取失败: " + ex.Message });
        }
    }

    /// <summary>
    /// 首页卡片数据（今日销售、库存、订单、预警数）
    /// </summary>
    [HttpGet("today")]
    public IActionResult GetToday()
    {
        try
        {
            var tenantId = CurrentUser.TenantId;
            // The 90-day horizon below has no lower bound, so batches that have already expired
            // are counted as expiring too.
            var today = DateTime.Now.Date;
            var in90Days = today.AddDays(90);

            // 今日销售额与环比取自 Dal.GetSummary("today")
            var todaySummary = DashboardDal.GetSummary("today");
            // Today's sales, the previous-period comparison and the percentage change all come
            // from one Dal summary call, so they stay consistent with the summary-v2 endpoint.
            var todaySales = todaySummary.SalesAmount;
            var yesterdaySales = todaySummary.SalesComparePrevAmount;
            var salesChange = todaySummary.SalesChangePct;

            // 在库批次数量（Sum）
            var stockQty = (int)OrmDb.Instance.Fsql.Select<GoodsBatchEntity>()
                .Where(b => b.TenantId == tenantId)
                .Sum(b => b.StockQuantity);

            // 低库存数：在售 + MinStockQuantity > 0 + StockQuantity <= MinStockQuantity
            var lowStockCount = (int)OrmDb.Instance.Fsql.Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId)
                .Where(g => (int)g.State == 1)
                .Where(g => g.MinStockQuantity > 0 && g.StockQuantity <= g.MinStockQuantity)
                .Count();

            // 近效期批次数
            var expiringCount = (int)OrmDb.Instance.Fsql.Select<GoodsBatchEntity>()
                .Where(b => b.TenantId == tenantId)
                .Where(b => b.StockQuantity > 0)
                .Where(b => b.UsefulDate <= in90Days)
                .Count();

            // 待审采购单数（AuditStatus = 0 待审核）
            var pendingOrders = (int)OrmDb.Instance.Fsql.Select<TradePurchaseMainEntity>()
                .Where(p => p.TenantId == tenantId)
                .Where(p => (int)p.AuditStatus == 0)
                .Count();

            // AlertsCount adds three unlike units: goods below their minimum, expiring batches and
            // pending purchase orders. For example, 3 low-stock goods, 2 expiring batches and 4
            // pending orders give 9.
            var data = new MobileDashboardToday
            {
                TodaySales = todaySales,
                YesterdaySales = yesterdaySales,
                SalesChangePct = salesChange,
                StockQty = stockQty,
                PendingOrders = pendingOrders,
                LowStockCount = lowStockCount,
                ExpiringCount = expiringCount,
                AlertsCount = lowStockCount + expiringCount + pendingOrders
            };

            return Ok(new MobileApiResult<MobileDashboardToday>
            {
                Code = 200,
                Data = data
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = "获取首页数据失败: " + ex.Message });
        }
    }

    /// <summary>
    /// 告警列表（低库存 / 近效期 / 待审单）
    /// </summary>
    [HttpGet("alerts")]
    public IActionResult GetAlerts()
    {
        try
        {
            var tenantId = CurrentUser.TenantId;
            // The full timestamp is kept because it becomes CreatedAt for the stock and expiry
            // alerts; only the expiry horizon uses the date.
            var today = DateTime.Now;
            var in90Days = today.Date.AddDays(90);

            List<MobileAlertItem> alerts = new List<MobileAlertItem>();

            // 1) 低库存告警
            var lowStocks = OrmDb.Instance.Fsql.Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId)
                .Where(g => (int)g.State == 1)
                .Where(g => g.MinStockQuantity > 0 && g.StockQuantity <= g.MinStockQuantity)
                .OrderBy(g => g.StockQuantity)
                .Take(5)
                .ToList(g => new { g.Id, g.GoodName, g.StockQuantity, g.MinStockQuantity });

            // A non-positive stock is Danger; a positive stock at or below its minimum is Warning.
            foreach (var lowStock in lowStocks)
            {
                alerts.Add(new MobileAlertItem
                {
                    AlertType = "LowStock",
                    Title = "低库存: " + lowStock.GoodName,
                    Detail = $"当前 {lowStock.StockQuantity}, 安全库存 {lowStock.MinStockQuantity}",
                    Severity = lowStock.StockQuantity <= 0 ? "Danger" : "Warning",
                    RefId = lowStock.Id.ToString(),
                    CreatedAt = today
                });
            }

            // 2) 近效期批次告警（<= 90 天），联 GoodsBaseinfo 拼名
            var expirings = OrmDb.Instance.Fsql.Select<GoodsBatchEntity>()
                .Where(b => b.TenantId == tenantId)
                .Where(b => b.StockQuantity > 0)
                .Where(b => b.UsefulDate <= in90Days)
                .OrderBy(b => b.UsefulDate)
                .Take(5)
                .ToList(b => new { b.Id, b.GoodCode, b.BatchNo, b.UsefulDate, b.StockQuantity });

            // Collects the distinct, non-empty goods codes so that names for all expiring batches
            // are fetched in one query instead of one query per batch.
            var expGoodCodes = expirings
                .Select(b => b.GoodCode)
                .Where(c => !string.IsNullOrEmpty(c))
                .Distinct()
                .ToList();

            var expGoodMap = new Dictionary<string, string>();
            // Skips the name lookup when no batch carries a code, which avoids a Contains query
            // over an empty list.
            if (expGoodCodes.Count > 0)
            {
                var expGoods = OrmDb.Instance.Fsql.Select<GoodsBaseinfoEntity>()
                    .Where(g => g.TenantId == tenantId)
                    .Where(g => expGoodCodes.Contains(g.GoodCode))
                    .ToList(g => new { g.GoodCode, g.GoodName });
                foreach (var eg in expGoods)
                {
                    // A null goods name is stored as an empty string, and a later row with the
                    // same code overwrites an earlier one.
                    expGoodMap[eg.GoodCode] = eg.GoodName ?? "";
                }
            }

            foreach (var exp in expirings)
            {
                // Counts whole days between dates, ignoring the time of day. A batch usable for 10
                // more days gets Warning, one with 45 days gets Info, and one expiring today or
                // already past gets Danger with zero or a negative count.
                var days = (exp.UsefulDate.Date - today.Date).Days;
                // When no name was found, the title shows the goods code instead. A null code
                // becomes an empty string, both as the lookup key and as the fallback.
                var gname = expGoodMap.GetValueOrDefault(exp.GoodCode ?? "", exp.GoodCode ?? "");
                alerts.Add(new MobileAlertItem
                {
                    AlertType = "Expiring",
                    Title = "近效期: " + gname,
                    Detail = $"批号 {exp.BatchNo}, 剩 {days} 天 ({exp.UsefulDate:yyyy-MM-dd}), 库存 {exp.StockQuantity}",
                    Severity = days <= 0 ? "Danger" : (days <= 30 ? "Warning" : "Info"),
                    RefId = exp.Id.ToString(),
                    CreatedAt = today
                });
            }

            // 3) 待审采购单告警
            var pendingPurchases = OrmDb.Instance.Fsql.Select<TradePurchaseMainEntity>()
                .Where(p => p.TenantId == tenantId)
                .Where(p => (int)p.AuditStatus == 0)
                .OrderByDescending(p => p.OrderTime)
                .Take(5)
                .ToList(p => new { p.Id, p.OrderNo, p.OrderTime, p.TotalAmt });

            // Pending orders take OrderTime as CreatedAt, so they order among themselves by order
            // time rather than by request time.
            foreach (var pur in pendingPurchases)
            {
                alerts.Add(new MobileAlertItem
                {
                    AlertType = "PendingAudit",
                    Title = "待审采购单 " + pur.OrderNo,
                    Detail = $"金额 ¥{pur.TotalAmt:N2}, 下单 {pur.OrderTime:MM-dd HH:mm}",
                    Severity = "Info",
                    RefId = pur.Id.ToString(),
                    CreatedAt = pur.OrderTime
                });
            }

            // 按 Severity 优先级排序：Danger < Warning < Info
            var sorted = alerts
                .OrderBy(a => a.Severity switch { "Danger" => 0, "Warning" => 1, _ => 2 })
                .ThenByDescending(a => a.CreatedAt)
                .ToList();

            // The sort is Danger, then Warning, then Info, with newer CreatedAt first within each
            // level. Stock and expiry alerts share the same request timestamp, and LINQ ordering
            // is stable, so on ties low-stock alerts stay ahead of expiry alerts. The list holds
            // at most fifteen items.
            return Ok(new MobileApiResult<List<MobileAlertItem>>
            {
                Code = 200,
                Data = sorted
            });
        }
        catch (Exception ex)
        {
            return Ok(new MobileApiResult { Code = 500, Message = "获取告警失败: " + ex.Message });
        }
    }

    /// <summary>
    /// Returns a start and end for the inline summary query. "week" spans the current day plus the
    /// previous six days, starting at midnight, and "month" starts on the first of the current
    /// month. Any other value, including null, gives today from midnight. Matching ignores case,
    /// and every range ends at the current time.
    /// </summary>
    private (DateTime, DateTime) GetDateRange(string period)
    {
        var now = DateTime.Now;
        switch (period?.ToLower())
        {
            case "week":
                return (now.Date.AddDays(-6), now);
            case "month":
                return (new DateTime(now.Year, now.Month, 1), now);
            default:
                return (now.Date, now);
        }
    }

    private string FormatTime(DateTime time)
    {
        // Gives a relative label. For example, 45 minutes ago gives "45分钟前", 3.5 hours ago gives
        // "3小时前", 2 days ago gives "2天前", and 8 days ago falls back to the MM-dd HH:mm date. A
        // future time produces a negative span, which lands in the minutes branch.
        var span = DateTime.Now - time;
        if (span.TotalMinutes < 60) return $"{(int)span.TotalMinutes}分钟前";
        if (span.TotalHours < 24) return $"{(int)span.TotalHours}小时前";
        if (span.TotalDays < 7) return $"{(int)span.TotalDays}天前";
        return time.ToString("MM-dd HH:mm");
    }
}
