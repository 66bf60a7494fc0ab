/*
 * Builds the point-of-sale daily report and the today-versus-yesterday stats for the till screens.
 * Both start from two shared filters over retail sales and sale returns. The tenant, a half-open
 * time window and the till rule are set in those filters in one place. The rows are loaded once
 * and then split by time in memory. Sale lines are joined to goods records by GetSaleLines and
 * feed the category, top-goods and hot-sale figures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FreeSql;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals
{
    public partial class TradeHomeDal : BaseDal
    {
        /// <summary>
        /// Category colours, picked by goods type so one category keeps its colour on every day.
        /// </summary>
        private static readonly string[] CategoryColors = { "#3b82f6", "#22c55e", "#f59e0b", "#ef4444", "#a855f7", "#06b6d4", "#ec4899", "#64748b" };
        /// <summary>
        /// Indexed by (int)DayOfWeek, so Sunday sits at index 0 as in the .NET enum.
        /// </summary>
        private static readonly string[] WeekDayNames = { "周日", "周一", "周二", "周三", "周四", "周五", "周六" };

        #region 今日报表

        /// <summary>
        /// 完整日报：在 GetPosDailyReportSummary 之上补齐毛利、支付方式、医保收/退、24 小时分布、
        /// 商品类别、TOP10 商品、追溯码上报，以及截至报表日的近 7 天汇总。收银台筛选规则同汇总
        /// （"__none__" 为未绑定收银台的单据，空为全部）。
        /// </summary>
        public PosDailyReportDto GetPosDailyReport(DateTime date, string posCode = "")
        {
            // The summary fills the base figures; the rest of this method only adds fields to that
            // same object.
            var result = GetPosDailyReportSummary(date, posCode);
            // Unlike GetPosTodayStats, the tenant here comes from the current user and not from a
            // parameter.
            var tenantId = CurrentUser.TenantId;
            var dayStart = date.Date;
            var dayEnd = dayStart.AddDays(1);
            // The week window starts six days back, so one query covers the report day and the six
            // days before it.
            var weekStart = dayStart.AddDays(-6);

            // One load of the whole seven days serves both the day figures and the weekly series
            // below.
            var sales = PosSaleQuery(tenantId, weekStart, dayEnd, posCode)
                .ToList(x => new
                {
                    x.OrderNo, x.OrderTime, x.TotalAmt, x.GrossProfit, x.CashPayAmt, x.ChangeAmt, x.ElecPayAmt,
                    x.MemberCardPayAmt, x.MemberPointsDeductAmt, x.YbPayAmt, x.PayType
                });
            var returns = PosReturnQuery(tenantId, weekStart, dayEnd, posCode)
                .ToList(x => new { x.OrderTime, x.TotalAmt, x.YbPayAmt });
            // The query already ends at dayEnd, so a lower bound alone picks out the report day.
            var daySales = sales.Where(x => x.OrderTime >= dayStart).ToList();
            var dayReturns = returns.Where(x => x.OrderTime >= dayStart).ToList();

            result.GrossProfit = daySales.Sum(x => x.GrossProfit);
            // Cash is counted net of the change handed back, as GetShiftSummary counts it.
            result.CashAmount = daySales.Sum(x => x.CashPayAmt - x.ChangeAmt);
            result.ElecAmount = daySales.Sum(x => x.ElecPayAmt);
            result.MemberCardAmount = daySales.Sum(x => x.MemberCardPayAmt);
            result.PointsAmount = daySales.Sum(x => x.MemberPointsDeductAmt);
            result.YbAmount = daySales.Sum(x => x.YbPayAmt);
            // Counts sales that carry any medical-insurance amount, not the number of insurance
            // payments.
            result.YbCount = daySales.Count(x => x.YbPayAmt > 0);
            result.YbRefundAmount = dayReturns.Sum(x => x.YbPayAmt);
            result.YbRefundCount = dayReturns.Count(x => x.YbPayAmt > 0);
            // A sale holds no bank-card amount column; a sale whose pay type is bank card counts
            // with its whole amount.
            result.BankCardAmount = daySales.Where(x => x.PayType == PayType.BankCard).Sum(x => x.TotalAmt);
            // A sale at 14:35 adds its amount and one count to slot 14 of the hourly arrays.
            foreach (var s in daySales)
            {
                result.HourlySales[s.OrderTime.Hour] += s.TotalAmt;
                result.HourlyCount[s.OrderTime.Hour]++;
            }

            // Only the report day's sales feed the category and top-goods figures, not the whole
            // week.
            var lines = GetSaleLines(tenantId, daySales.Select(x => x.OrderNo).ToList());
            // Sum of all line amounts, used as the base for each category's share.
            var lineTotal = lines.Sum(x => x.TotalAmt);
            // Pct example: a category with 250 of a 1000 line total gives 25.0. Colour example: a
            // goods type with value 9 takes index 9 % 8 = 1. Categories are sorted by amount,
            // largest first.
            result.CategorySales = lines
                .GroupBy(x => x.GoodType)
                .Select(g => new CategorySalesItem
                {
                    CategoryName = string.IsNullOrEmpty(g.Key.ToChineseName()) ? "其他" : g.Key.ToChineseName(),
                    Amount = g.Sum(x => x.TotalAmt),
                    // Counted in sales (笔): each order once, however many lines of the category it has.
                    Count = g.Select(x => x.OrderNo).Distinct().Count(),
                    Pct = lineTotal > 0 ? Math.Round(g.Sum(x => x.TotalAmt) / lineTotal * 100, 1) : 0,
                    Color = CategoryColors[(int)g.Key % CategoryColors.Length]
                })
                .OrderByDescending(x => x.Amount)
                .ToList();
            // Name and spec come from the first line of each goods code. Lines of one code are
            // summed across all orders, then the ten largest amounts are kept.
            result.TopGoods = lines
                .GroupBy(x => x.GoodCode)
                .Select(g => new TopGoodsItem
                {
                    GoodCode = g.Key,
                    GoodName = g.First().GoodName,
                    Spec = g.First().Spec,
                    Quantity = g.Sum(x => x.Quantity),
                    Amount = g.Sum(x => x.TotalAmt)
                })
                .OrderByDescending(x => x.Amount)
                .Take(10)
                .ToList();

            // Trace-code upload counts are asked for the report day only, not for the week, and
            // without the till filter.
            var trace = TraceDal.GetUploadStats(tenantId, dayStart, dayEnd);
            result.TraceUploadTotal = trace.Total;
            result.TraceUploadSuccess = trace.Success;
            result.TraceUploadPending = trace.Pending;
            result.TraceUploadFailed = trace.Failed;
            result.TraceReturnUploadCount = trace.ReturnCount;

            // Seven days ending on the report day: index 0 is six days earlier, index 6 the report day.
            for (var i = 0; i < 7; i++)
            {
                var from = weekStart.AddDays(i);
                var to = from.AddDays(1);
                // Each day is cut from the preloaded rows with the same half-open bounds as the
                // queries.
                var daySale = sales.Where(x => x.OrderTime >= from && x.OrderTime < to).ToList();
                // Net equals sales minus returns for that day, so a day with only returns shows a
                // negative amount.
                result.WeeklyNetAmounts[i] = daySale.Sum(x => x.TotalAmt)
                    - returns.Where(x => x.OrderTime >= from && x.OrderTime < to).Sum(x => x.TotalAmt);
                result.WeeklySaleCounts[i] = daySale.Count;
                // A day counts as active only when it has at least one sale; returns alone don't
                // make it active.
                if (daySale.Count > 0) result.WeeklyActiveDays++;
                // The first active day sets the best day. A later day replaces it only with a
                // strictly higher net, so on a tie the earlier day keeps the label.
                if (daySale.Count > 0 && (result.WeeklyBestDayLabel.Length == 0 || result.WeeklyNetAmounts[i] > result.WeeklyBestDayAmount))
                {
                    result.WeeklyBestDayAmount = result.WeeklyNetAmounts[i];
                    result.WeeklyBestDayLabel = WeekDayNames[(int)from.DayOfWeek];
                }
            }
            result.WeeklyTotalNet = result.WeeklyNetAmounts.Sum();
            // The count and average ticket use all week sales, before returns; only the net total
            // subtracts returns.
            result.WeeklyTotalSaleCount = sales.Count;
            // Example: three sales totalling 100 give an average of 33.33; with no sales it is 0.
            result.WeeklyAvgTicket = sales.Count > 0 ? Math.Round(sales.Sum(x => x.TotalAmt) / sales.Count, 2) : 0m;
            return result;
        }

        /// <summary>
        /// POS 今日统计（含昨日对比）；includeDetail 时另算支付方式与热销 TOP5。收银台筛选同日报。
        /// </summary>
        public PosTodayStatsDto GetPosTodayStats(string tenantId, bool includeDetail, string posCode)
        {
            // The window runs from yesterday 00:00 to tomorrow 00:00 of the server clock, so both
            // days come from one query.
            var today = DateTime.Today;
            var result = new PosTodayStatsDto();
            var sales = PosSaleQuery(tenantId, today.AddDays(-1), today.AddDays(1), posCode)
                .ToList(x => new { x.OrderNo, x.OrderTime, x.TotalAmt, x.CashPayAmt, x.ChangeAmt, x.ElecPayAmt, x.YbPayAmt, x.MemberCardPayAmt });
            // Only return times are loaded, as returns feed counts here and no amounts.
            var returnTimes = PosReturnQuery(tenantId, today.AddDays(-1), today.AddDays(1), posCode)
                .ToList(x => x.OrderTime);
            var todaySales = sales.Where(x => x.OrderTime >= today).ToList();
            var yesterdaySales = sales.Where(x => x.OrderTime < today).ToList();

            result.OrderCount = todaySales.Count;
            result.SalesAmount = todaySales.Sum(x => x.TotalAmt);
            // Rounded to two places and set to 0 when there are no orders, which avoids a division
            // by zero.
            result.AveragePrice = result.OrderCount > 0 ? Math.Round(result.SalesAmount / result.OrderCount, 2) : 0m;
            result.ReturnCount = returnTimes.Count(t => t >= today);
            result.YesterdayOrderCount = yesterdaySales.Count;
            result.YesterdaySalesAmount = yesterdaySales.Sum(x => x.TotalAmt);
            result.YesterdayAveragePrice = result.YesterdayOrderCount > 0 ? Math.Round(result.YesterdaySalesAmount / result.YesterdayOrderCount, 2) : 0m;
            result.YesterdayReturnCount = returnTimes.Count(t => t < today);
            // Without detail, the payment split and top goods are left at their defaults and no
            // line query runs.
            if (!includeDetail) return result;

            // Cash is taken net of change, the same as in the daily report.
            result.CashAmount = todaySales.Sum(x => x.CashPayAmt - x.ChangeAmt);
            result.ElecAmount = todaySales.Sum(x => x.ElecPayAmt);
            result.YbAmount = todaySales.Sum(x => x.YbPayAmt);
            result.MemberCardAmount = todaySales.Sum(x => x.MemberCardPayAmt);
            // When the goods name is empty, the goods code is shown in its place; the five largest
            // amounts are kept.
            result.TopGoods = GetSaleLines(tenantId, todaySales.Select(x => x.OrderNo).ToList())
                .GroupBy(x => x.GoodCode)
                .Select(g => new PosTodayTopGoodItem
                {
                    GoodName = string.IsNullOrEmpty(g.First().GoodName) ? g.Key : g.First().GoodName,
                    Quantity = g.Sum(x => x.Quantity),
                    Amount = g.Sum(x => x.TotalAmt)
                })
                .OrderByDescending(x => x.Amount)
                .Take(5)
                .ToList();
            return result;
        }

        /// <summary>
        /// Retail sales of the tenant in [from, to), with the till rule of GetShiftSummary.
        /// </summary>
        private ISelect<TradeSaleMainEntity> PosSaleQuery(string tenantId, DateTime from, DateTime to, string posCode)
        {
            // "__none__" selects sales with no till bound (null or empty code). A blank or
            // whitespace code adds no till filter, so every till is included.
            var isNoPos = posCode == "__none__";
            var hasPosCode = !isNoPos && !string.IsNullOrWhiteSpace(posCode);
            // Only retail orders count as sales here; the end bound is exclusive.
            return Orm.Select<TradeSaleMainEntity>()
                .Where(x => x.TenantId == tenantId)
                .Where(x => x.OrderTime >= from && x.OrderTime < to)
                .Where(x => x.OrderType == EnumOrderType.零售)
                .WhereIf(hasPosCode, x => x.PosCode == posCode)
                .WhereIf(isNoPos, x => x.PosCode == null || x.PosCode == "");
        }

        /// <summary>
        /// Sale returns of the tenant in [from, to), with the same till rule.
        /// </summary>
        private ISelect<TradeRtninMainEntity> PosReturnQuery(string tenantId, DateTime from, DateTime to, string posCode)
        {
            // Same till rule as PosSaleQuery, so report sales and returns stay filtered alike.
            var isNoPos = posCode == "__none__";
            var hasPosCode = !isNoPos && !string.IsNullOrWhiteSpace(posCode);
            return Orm.Select<TradeRtninMainEntity>()
                .Where(x => x.TenantId == tenantId)
                .Where(x => x.OrderTime >= from && x.OrderTime < to)
                .Where(x => x.OrderType == EnumOrderType.销售退货)
                .WhereIf(hasPosCode, x => x.PosCode == posCode)
                .WhereIf(isNoPos, x => x.PosCode == null || x.PosCode == "");
        }

        /// <summary>
        /// Lines of the given sales with goods name, spec and type (type None when the goods
        /// record is missing).
        /// </summary>
        private List<PosSaleLine> GetSaleLines(string tenantId, List<string> orderNos)
        {
            // With no orders there is nothing to fetch, so the database query is skipped.
            if (orderNos.Count == 0) return new List<PosSaleLine>();
            // The goods join also requires the tenant, so the same code under another tenant never
            // matches. With a left join, lines whose goods record is missing stay in the list with
            // an empty name and spec.
            return Orm.Select<TradeSaleListEntity, GoodsBaseinfoEntity>()
                .LeftJoin((d, g) => d.GoodCode == g.GoodCode && g.TenantId == tenantId)
                .Where((d, g) => d.TenantId == tenantId)
                .Where((d, g) => orderNos.Contains(d.OrderNo))
                .ToList((d, g) => new PosSaleLine
                {
                    OrderNo = d.OrderNo,
                    GoodCode = d.GoodCode,
                    GoodName = g.GoodName ?? string.Empty,
                    Spec = g.Spec ?? string.Empty,
                    GoodType = g == null ? GoodsType.None : g.GoodType,
                    Quantity = d.Quantity,
                    TotalAmt = d.TotalAmt
                });
        }

        /// <summary>
        /// Row shape for sale lines with their goods data, used only by the report methods in this
        /// file.
        /// </summary>
        private class PosSaleLine
        {
            public string OrderNo { get; set; } = string.Empty;
            public string GoodCode { get; set; } = string.Empty;
            public string GoodName { get; set; } = string.Empty;
            public string Spec { get; set; } = string.Empty;
            public GoodsType GoodType { get; set; }
            public int Quantity { get; set; }
            public decimal TotalAmt { get; set; }
        }

        #endregion
    }
}
