/*
 * Builds the dashboard data for a retail pharmacy home page: sales totals and daily trends, a
 * capped alert list, to-do items, GSP record-keeping status, shift cash-up figures, per-terminal
 * daily reports, a member's recent orders and 90-day compliance counts. Every public method runs
 * its own FreeSql queries and returns a new DTO, so there is no call order to follow and nothing
 * is cached between calls. Some methods scope rows with UseTenant on the incoming param, some take
 * an explicit tenantId, and the rest read CurrentUser.TenantId. Shift and report queries share a
 * "__none__" PosCode convention meaning "orders with no terminal". Alert and to-do lists are
 * merged from several sources, re-sorted in memory and capped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FreeSql;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Entites.Base;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 零售首页Dal
    /// </summary>
    public partial class TradeHomeDal : BaseDal
    {

        #region 属性集合

        /// <summary>
        /// Supplies the tenant for the methods that take no tenant argument: GetTodayReturnSummary,
        /// GetPosDailyReportSummary and GetGspComplianceStats90Days.
        /// </summary>
        private readonly ICurrentUser CurrentUser;
        /// <summary>
        /// Used only by GetGspComplianceStats90Days, to fill the trace-upload counters for the same
        /// 90-day window as the sales data.
        /// </summary>
        private readonly TraceUploadQueueDal TraceDal;
        /// <summary>
        /// Read only by BuildMaintenanceOverdueAlerts, for the routine and key maintenance periods.
        /// </summary>
        private readonly ISystemContext SystemContext;

        #endregion

        #region 构造函数

        /// <summary>
        /// Each dependency is required; passing null throws ArgumentNullException at construction
        /// instead of failing later inside a query.
        /// </summary>
        public TradeHomeDal(ICurrentUser currentUser, TraceUploadQueueDal traceDal, ISystemContext systemContext)
        {
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
            TraceDal = traceDal ?? throw new ArgumentNullException(nameof(traceDal));
            SystemContext = systemContext ?? throw new ArgumentNullException(nameof(systemContext));
        }

        #endregion

        #region PC商城 - 首页接口专用查询（入参合并为统一Param）

        /// <summary>
        /// 获取销售数据（今日销售、订单数、平均单价）
        /// </summary>
        public TradeHomeSalesDataDto GetSalesData(GetTradeHomeDataParam input)
        {
            // The query stays unexecuted while optional filters are appended; it then runs twice,
            // once for the sum and once for the count.
            var query = Orm.Select<TradeSaleMainEntity>()
                .UseTenant(input);

            // Both bounds are optional and inclusive. Leaving one out leaves that side open, and
            // leaving both out totals every sale visible to the tenant filter.
            if (input.StartTime.HasValue)
                query = query.Where(x => x.OrderTime >= input.StartTime.Value);
            if (input.EndTime.HasValue)
                query = query.Where(x => x.OrderTime <= input.EndTime.Value);

            // Sum and Count are separate database round trips over the same filters, so a sale
            // saved between them can make the average slightly inconsistent.
            var totalAmount = query.Sum(x => x.TotalAmt);
            var totalCount = query.Count();

            // Date is always today, whatever range was queried. AveragePrice is a decimal
            // division, for example 1000 over 8 orders gives 125, and it stays 0 when there are no
            // orders, avoiding a divide-by-zero.
            return new TradeHomeSalesDataDto
            {
                Date = DateTime.Now.Date,
                SalesAmount = totalAmount,
                OrderCount = (int)totalCount,
                AveragePrice = totalCount > 0 ? totalAmount / totalCount : 0
            };
        }

        /// <summary>
        /// 获取销售趋势（按天聚合）
        /// </summary>
        public List<TradeHomeSalesDataDto> GetSalesTrend(GetTradeHomeDataParam input)
        {
            // Same optional inclusive time window as GetSalesData, but the rows are aggregated in
            // memory rather than by the database.
            var query = Orm.Select<TradeSaleMainEntity>()
                .UseTenant(input);

            if (input.StartTime.HasValue)
                query = query.Where(x => x.OrderTime >= input.StartTime.Value);
            if (input.EndTime.HasValue)
                query = query.Where(x => x.OrderTime <= input.EndTime.Value);

            // Pulls only OrderTime and TotalAmt for every matching sale. Memory use therefore
            // grows with the number of orders in the window.
            var list = query.ToList(x => new { x.OrderTime, x.TotalAmt });

            // Groups by calendar date, so 09:00 and 21:00 on the same day land together. Days with
            // no sales produce no entry rather than a zero entry. Example: one day holding 120 and
            // 80 yields SalesAmount 200, OrderCount 2, AveragePrice 100. The Count() > 0 guard can
            // never be false inside a group.
            var grouped = list
                .GroupBy(x => x.OrderTime.Date)
                .Select(g => new TradeHomeSalesDataDto
                {
                    Date = g.Key,
                    SalesAmount = g.Sum(x => x.TotalAmt),
                    OrderCount = g.Count(),
                    AveragePrice = g.Count() > 0 ? g.Sum(x => x.TotalAmt) / g.Count() : 0
                })
                .OrderBy(x => x.Date)
                .ToList();

            // Entries are in ascending date order.
            return grouped;
        }

        /// <summary>
        /// 获取预警信息（库存预警、效期预警、资质预警）
        /// </summary>
        public List<TradeHomeAlertDto> GetAlertInfos(BaseParam input)
        {
            // Captured once so that every expiry window and every AlertTime in this call uses the
            // same instant.
            var now = DateTime.Now;
            // Collects up to 10 stock, 10 batch-expiry and 10 licence alerts, plus up to 2
            // maintenance alerts, before the final sort and cap.
            var alerts = new List<TradeHomeAlertDto>();

            // 库存预警：当前库存低于预警库存
            var lowStockItems = Orm.Select<GoodsBaseinfoEntity>().UseTenant(input)
                .Where(x => !x.IsDeleted && x.WarningStockQuantity > 0 && x.StockQuantity <= x.WarningStockQuantity)
                .OrderBy(x => x.StockQuantity)
                .Limit(10)
                .ToList();

            // Low-stock goods are those not deleted, with a positive warning level, and stock at
            // or below it. The 10 lowest stocks come first. Ids run 1 to 10. Stock at or below
            // zero raises Level to 2; otherwise the level is 1. Goods whose warning level is 0
            // never alert here.
            alerts.AddRange(lowStockItems.Select((x, index) => new TradeHomeAlertDto
            {
                Id = index + 1,
                Title = "库存预警",
                Description = $"{x.GoodName} 当前库存 {x.StockQuantity}，已低于预警库存 {x.WarningStockQuantity}",
                Level = x.StockQuantity <= 0 ? 2 : 1,
                AlertTime = now,
                Type = 0
            }));

            // 效期预警：30天内到期
            var expiringBatches = Orm.Select<GoodsBatchEntity>().UseTenant(input)
                .Where(x => !x.IsDeleted && x.StockQuantity > 0
                    && x.UsefulDate >= now.Date && x.UsefulDate <= now.Date.AddDays(30))
                .OrderBy(x => x.UsefulDate)
                .Limit(10)
                .ToList();

            // Batches with stock left and a UsefulDate from today through today plus 30 days, both
            // ends included, earliest first, at most 10. Ids run 101 to 110. Example with today on
            // the 1st: expiry on the 5th is within 7 days, so Level 2; expiry on the 20th gives
            // Level 1.
            alerts.AddRange(expiringBatches.Select((x, index) => new TradeHomeAlertDto
            {
                Id = 100 + index + 1,
                Title = "效期预警",
                Description = $"{x.GoodCode} 批号 {x.BatchNo} 将于 {x.UsefulDate:yyyy-MM-dd} 到期，库存 {x.StockQuantity}",
                Level = x.UsefulDate <= now.Date.AddDays(7) ? 2 : 1,
                AlertTime = now,
                Type = 1
            }));

            // 资质预警：30天内到期
            var expiringLicenses = Orm.Select<SupplierEntity>().UseTenant(input)
                .Where(x => !x.IsDeleted && x.LicenseExpiryDate >= now.Date && x.LicenseExpiryDate <= now.Date.AddDays(30))
                .OrderBy(x => x.LicenseExpiryDate)
                .Limit(10)
                .ToList();

            // Suppliers whose licence expires within the same 30-day inclusive window, at most 10,
            // Ids 201 to 210. The level rule is the same 7-day cutoff as for batches.
            alerts.AddRange(expiringLicenses.Select((x, index) => new TradeHomeAlertDto
            {
                Id = 200 + index + 1,
                Title = "资质预警",
                Description = $"{x.SupplierName} 许可证将于 {x.LicenseExpiryDate:yyyy-MM-dd} 到期",
                Level = x.LicenseExpiryDate <= now.Date.AddDays(7) ? 2 : 1,
                AlertTime = now,
                Type = 2
            }));

            // 巡查养护超期提醒（基于 SystemSettings 中的养护设置）
            alerts.AddRange(BuildMaintenanceOverdueAlerts(input, now));

            // Orders by Level descending, then Type ascending. Every alert has AlertTime equal to
            // now, so the third key never reorders anything. LINQ ordering is stable, which keeps
            // the earliest-expiry order inside each group. Up to 32 candidates are cut to 20, so
            // when lists are full, level-1 licence and maintenance alerts are dropped first.
            return alerts.OrderByDescending(x => x.Level)
                .ThenBy(x => x.Type)
                .ThenBy(x => x.AlertTime)
                .Take(20)
                .ToList();
        }

        /// <summary>
        /// 构造养护超期提醒（首页预警）
        /// </summary>
        private List<TradeHomeAlertDto> BuildMaintenanceOverdueAlerts(BaseParam input, DateTime now)
        {
            // Returns at most two alerts, one routine (Id 301 or 302) and one key maintenance (Id
            // 303), all with Type 4 and Level 1.
            var list = new List<TradeHomeAlertDto>();

            // A period of 0 disables that check. Both values stay 0 when the settings are absent
            // or reading them throws.
            int drgInsptCYear = 0;
            int drgKeyCTime = 0;
            // The routine period is added with AddMonths below, so it is treated as a number of
            // months despite the variable name.
            try { drgInsptCYear = SystemContext?.Settings?.DrgInsptCTime ?? 0; } catch { drgInsptCYear = 0; }
            try { drgKeyCTime = SystemContext?.Settings?.DrgKeyCTime ?? 0; } catch { drgKeyCTime = 0; }

            // 首次巡查养护预警：巡查养护时间周期（月）
            if (drgInsptCYear > 0)
            {
                // Any query failure is swallowed, so the dashboard shows no routine maintenance
                // alert rather than failing.
                try
                {
                    // Fetches the most recent non-deleted maintenance record of any style. With no
                    // rows, First() yields null.
                    var lastRecord = Orm.Select<GspMtmainEntity>().UseTenant(input)
                        .Where(x => !x.IsDeleted)
                        .OrderByDescending(x => x.MTDate)
                        .First();

                    // No record, or one with an unset date, produces the first-maintenance alert
                    // in place of the overdue alert.
                    if (lastRecord == null || lastRecord.MTDate == default)
                    {
                        // Id 301 is the first-maintenance prompt, and it is shown for every call
                        // until a maintenance record exists.
                        list.Add(new TradeHomeAlertDto
                        {
                            Id = 301,
                            Title = "养护提醒",
                            Description = $"尚未进行过药品养护，请按巡查养护周期（{drgInsptCYear} 个月）安排首次养护",
                            Level = 1,
                            AlertTime = now,
                            Type = 4
                        });
                    }
                    else if (lastRecord.MTDate.AddMonths(drgInsptCYear) < now)
                    {
                        // Overdue when the last date plus the period has passed. Example: last
                        // maintenance on 15 January with a 3-month period becomes overdue after 15
                        // April at the same time of day.
                        list.Add(new TradeHomeAlertDto
                        {
                            Id = 302,
                            Title = "养护提醒",
                            Description = $"距上次药品养护（{lastRecord.MTDate:yyyy-MM-dd}）已超过 {drgInsptCYear} 个月，请及时进行巡查养护",
                            Level = 1,
                            AlertTime = now,
                            Type = 4
                        });
                    }
                }
                catch { }
            }

            // 重点养护预警
            if (drgKeyCTime > 0)
            {
                // Failures here are swallowed as well; only the key maintenance alert is lost.
                try
                {
                    // The key check applies only when some non-deleted goods use the key
                    // maintenance method; otherwise no alert is raised.
                    var hasKeyGoods = Orm.Select<GoodsBaseinfoEntity>().UseTenant(input)
                        .Where(x => !x.IsDeleted && x.MaintenanceMethod == "重点养护").Any();

                    if (hasKeyGoods)
                    {
                        // Looks only at records whose MTStyle matches the same key maintenance
                        // value used for the goods, newest first.
                        var lastKeyRecord = Orm.Select<GspMtmainEntity>().UseTenant(input)
                            .Where(x => !x.IsDeleted && x.MTStyle == "重点养护")
                            .OrderByDescending(x => x.MTDate)
                            .First();

                        // The key period is measured in hours. Example: with 72 and a last key
                        // record at 09:00 on the 1st, the alert appears after 09:00 on the 4th. A
                        // missing record always alerts.
                        if (lastKeyRecord == null || lastKeyRecord.MTDate == default || lastKeyRecord.MTDate.AddHours(drgKeyCTime) < now)
                        {
                            // The description changes between "never done" and "overdue since"
                            // using the same null and default test as the condition.
                            list.Add(new TradeHomeAlertDto
                            {
                                Id = 303,
                                Title = "重点养护提醒",
                                Description = lastKeyRecord == null || lastKeyRecord.MTDate == default
                                    ? $"存在重点养护品种但尚未进行过重点养护（周期 {drgKeyCTime} 小时），请及时养护"
                                    : $"重点养护品种已超 {drgKeyCTime} 小时未养护（上次：{lastKeyRecord.MTDate:yyyy-MM-dd}），请及时养护",
                                Level = 1,
                                AlertTime = now,
                                Type = 4
                            });
                        }
                    }
                }
                catch { }
            }

            // The list is empty when both periods are 0 or no condition is met.
            return list;
        }

        /// <summary>
        /// 获取待办事项（采购单、入库单待审核）
        /// </summary>
        public List<TradeHomeTodoDto> GetTodoItems(BaseParam input)
        {
            // Merges up to 5 items from each of three sources, at most 15 in total.
            var todoItems = new List<TradeHomeTodoDto>();
            // Used only as the CreateTime fallback for plans without a creation time.
            var now = DateTime.Now;

            // 待审核采购单
            var pendingPurchase = Orm.Select<TradePurchaseMainEntity>().UseTenant(input)
                .Where(x => !x.IsDeleted && x.AuditStatus == EnumAuditOrderStatus.未审核)
                .OrderByDescending(x => x.OrderTime)
                .Limit(5)
                .ToList();

            // Unaudited, non-deleted purchase orders, newest 5. Ids 1 to 5, Priority 1.
            todoItems.AddRange(pendingPurchase.Select((x, index) => new TradeHomeTodoDto
            {
                Id = index + 1,
                Title = "待审核采购单",
                Description = $"{x.OrderNo} 待审核，供应商：{x.SupplierName}",
                Priority = 1,
                IsCompleted = false,
                CreateTime = x.OrderTime
            }));

            // 待审核入库单
            var pendingBuyin = Orm.Select<TradeBuyinMainEntity>().UseTenant(input)
                .Where(x => !x.IsDeleted && x.AuditStatus == EnumAuditOrderStatus.未审核)
                .OrderByDescending(x => x.OrderTime)
                .Limit(5)
                .ToList();

            // Unaudited receiving orders, newest 5, Ids 101 to 105. Priority 2 makes them sort
            // ahead of every other to-do.
            todoItems.AddRange(pendingBuyin.Select((x, index) => new TradeHomeTodoDto
            {
                Id = 100 + index + 1,
                Title = "待审核入库单",
                Description = $"{x.OrderNo} 待审核，供应商：{x.SupplierName}",
                Priority = 2,
                IsCompleted = false,
                CreateTime = x.OrderTime
            }));

            // 待完成养护计划
            var pendingMaintenancePlans = Orm.Select<GspMaintplanEntity>().UseTenant(input)
                .Where(x => !x.IsDeleted && (x.IsAllPass == null || x.IsAllPass == false))
                .OrderByDescending(x => x.CreateTime)
                .Limit(5)
                .ToList();

            // Plans whose IsAllPass is null or false, newest 5, Ids 201 to 205. A null CreateTime
            // becomes now, which puts the plan at the top of the priority-1 items.
            todoItems.AddRange(pendingMaintenancePlans.Select((x, index) => new TradeHomeTodoDto
            {
                Id = 200 + index + 1,
                Title = "待完成养护计划",
                Description = $"养护计划尚未全部完成，生成时间：{x.CreateTime:yyyy-MM-dd}",
                Priority = 1,
                IsCompleted = false,
                CreateTime = x.CreateTime ?? now
            }));

            // Sorted by Priority descending, then newest first. With at most 15 items, Take(20)
            // never trims anything.
            return todoItems.OrderByDescending(x => x.Priority)
                .ThenByDescending(x => x.CreateTime)
                .Take(20)
                .ToList();
        }
        /// <summary>
        /// 获取 GSP 待办事项状态（各工作台当日/本月是否已填写）
        /// </summary>
        public GspTodoStatusDto GetGspTodoStatus(BaseParam input)
        {
            // Day checks use the half-open interval from today to tomorrow, and month checks use
            // the first of this month to the first of next month. This way records at exactly
            // midnight are counted once.
            var today = DateTime.Today;
            var tomorrow = today.AddDays(1);
            var monthStart = new DateTime(today.Year, today.Month, 1);
            // AddMonths handles year rollover, so for December monthEnd becomes 1 January of the
            // next year.
            var monthEnd = monthStart.AddMonths(1);

            // Each flag is computed by its own query. Temperature is the only one that reads rows;
            // the others use Any().
            var result = new GspTodoStatusDto();

            // 温湿度：今天上午、下午各自是否已填（在内存中统计）
            var tempRows = Orm.Select<GspTemperatureEntity>().UseTenant(input)
                .Where(x => !x.IsDeleted && x.RecordDate >= today && x.RecordDate < tomorrow)
                .ToList(x => new { x.MorningTemperature, x.AfternoonTemperature });
            // Today's temperature rows are scanned in memory; a half counts as done if any row has
            // that reading.
            var morningDone = tempRows.Any(r => r.MorningTemperature.HasValue);
            var afternoonDone = tempRows.Any(r => r.AfternoonTemperature.HasValue);
            // The result ranges from 0 to 2 and counts filled halves, not rows. Two rows that both
            // hold only a morning reading give 1.
            result.TempHumidityTodayCount = (morningDone ? 1 : 0) + (afternoonDone ? 1 : 0);

            // 环境卫生：今天是否已填
            result.SanitationDoneToday = Orm.Select<GspCleaningInspectionEntity>().UseTenant(input)
                .Where(x => !x.IsDeleted && x.InspectionDate >= today && x.InspectionDate < tomorrow)
                .Any();

            // 仓库工作服：本月是否已填（OrderTime 为储存时间）
            result.DressBucketDoneThisMonth = Orm.Select<GspDressupbucketEntity>().UseTenant(input)
                .Where(x => !x.IsDeleted && x.OrderTime >= monthStart && x.OrderTime < monthEnd)
                .Any();

            // 仓库清洁：本月是否已填
            result.ClearBucketDoneThisMonth = Orm.Select<GspClearupbucketEntity>().UseTenant(input)
                .Where(x => !x.IsDeleted && x.OrderTime >= monthStart && x.OrderTime < monthEnd)
                .Any();

            // 药品养护：本月是否已填
            result.DrugMaintDoneThisMonth = Orm.Select<GspMtmainEntity>().UseTenant(input)
                .Where(x => !x.IsDeleted && x.MTDate >= monthStart && x.MTDate < monthEnd)
                .Any();

            // 养护设备：本月是否已填
            result.DeviceMaintDoneThisMonth = Orm.Select<GspDeviceMaintenanceEntity>().UseTenant(input)
                .Where(x => !x.IsDeleted && x.MaintenanceDate != null && x.MaintenanceDate >= monthStart && x.MaintenanceDate < monthEnd)
                .Any();

            // The sanitation flag is per day; the dress, cleaning, drug maintenance and device
            // flags are per calendar month.
            return result;
        }

        #endregion

        #region PC商城 - 收银看板（交接班 + 快速动作 + 管理员统计）

        /// <summary>
        /// 获取交接班汇总（销售 - 退货 得交班现金金额）
        /// </summary>
        public TradeShiftSummaryDto GetShiftSummary(GetTradeShiftSummaryParam input)
        {
            // Totals sales and returns for one shift window, applying the same cashier and
            // terminal filters to both.
            var result = new TradeShiftSummaryDto();

            // The literal "__none__" selects orders with a null or empty PosCode. A blank PosCode
            // applies no terminal filter, and any other value must match exactly.
            var isNoPos = input.PosCode == "__none__";
            var hasPosCode = !isNoPos && !string.IsNullOrWhiteSpace(input.PosCode);

            // 销售单
            var saleQuery = Orm.Select<TradeSaleMainEntity>().UseTenant(input)
                .Where(x => x.OrderTime >= input.StartTime && x.OrderTime <= input.EndTime);
            // StartTime and EndTime are both inclusive here. The cashier filter applies only when
            // CashierId is non-blank.
            if (!string.IsNullOrWhiteSpace(input.CashierId))
                saleQuery = saleQuery.Where(x => x.CashierId == input.CashierId);
            // At most one of the two WhereIf filters is active, because hasPosCode is false
            // whenever isNoPos is true.
            saleQuery = saleQuery
                .WhereIf(isNoPos, x => x.PosCode == null || x.PosCode == "")
                .WhereIf(hasPosCode, x => x.PosCode == input.PosCode);
            // 仅统计零售订单
            saleQuery = saleQuery.Where(x => x.OrderType == EnumOrderType.零售);

            // Only retail order type is loaded, one row per order, with just the payment columns.
            var saleList = saleQuery.ToList(x => new { x.TotalAmt, x.CashPayAmt, x.ElecPayAmt, x.YbPayAmt, x.MemberCardPayAmt, x.ChangeAmt, x.MemberPointsDeductAmt });
            result.SaleCount = saleList.Count;
            result.TotalSaleAmt = saleList.Sum(x => x.TotalAmt);
            // Cash is taken net of change. Example: a 86.00 sale paid with 100.00 cash and 14.00
            // change adds 86.00.
            result.TotalCashSaleAmt = saleList.Sum(x => x.CashPayAmt - x.ChangeAmt);
            result.SaleElecPayAmt = saleList.Sum(x => x.ElecPayAmt);
            result.SaleYbPayAmt = saleList.Sum(x => x.YbPayAmt);
            result.SaleMemberCardPayAmt = saleList.Sum(x => x.MemberCardPayAmt);
            result.SalePointsDeductAmt = saleList.Sum(x => x.MemberPointsDeductAmt);
            // Non-cash sale total is the sum of electronic, insurance, member card and
            // points-deduction amounts.
            result.TotalCardSaleAmt = result.SaleElecPayAmt + result.SaleYbPayAmt + result.SaleMemberCardPayAmt + result.SalePointsDeductAmt;

            // 销售退货单（RtnIn）
            var rtnInQuery = Orm.Select<TradeRtninMainEntity>().UseTenant(input)
                .Where(x => x.OrderTime >= input.StartTime && x.OrderTime <= input.EndTime);
            // Returns use the same inclusive window and the same cashier and terminal rules as
            // sales.
            if (!string.IsNullOrWhiteSpace(input.CashierId))
                rtnInQuery = rtnInQuery.Where(x => x.CashierId == input.CashierId);
            rtnInQuery = rtnInQuery
                .WhereIf(isNoPos, x => x.PosCode == null || x.PosCode == "")
                .WhereIf(hasPosCode, x => x.PosCode == input.PosCode);
            // Restricted to the sales-return order type.
            rtnInQuery = rtnInQuery.Where(x => x.OrderType == EnumOrderType.销售退货);

            var rtnInList = rtnInQuery.ToList(x => new { x.TotalAmt, x.CashPayAmt, x.ElecPayAmt, x.YbPayAmt, x.MemberCardPayAmt });
            result.ReturnInCount = rtnInList.Count;
            result.TotalRtnInAmt = rtnInList.Sum(x => x.TotalAmt);
            // Return cash is CashPayAmt as stored; no change amount is read for returns.
            result.TotalCashRtnInAmt = rtnInList.Sum(x => x.CashPayAmt);
            result.RtnElecPayAmt = rtnInList.Sum(x => x.ElecPayAmt);
            result.RtnYbPayAmt = rtnInList.Sum(x => x.YbPayAmt);
            result.RtnMemberCardPayAmt = rtnInList.Sum(x => x.MemberCardPayAmt);
            // Unlike sales, points deduction is not part of the non-cash return total.
            result.TotalCardRtnInAmt = result.RtnElecPayAmt + result.RtnYbPayAmt + result.RtnMemberCardPayAmt;

            // Expected cash in the drawer is net cash sales minus cash refunds. Example: 86.00 −
            // 20.00 = 66.00.
            result.ShiftCashAmt = result.TotalCashSaleAmt - result.TotalCashRtnInAmt;
            return result;
        }

        /// <summary>
        /// 获取班次内交易流水列表（包含销售 + 退货）
        /// </summary>
        public List<ShiftTransactionItemDto> GetShiftTransactionList(GetTradeShiftSummaryParam input)
        {
            // Lists every sale and return of the shift as one feed, filtered exactly as in
            // GetShiftSummary.
            var result = new List<ShiftTransactionItemDto>();

            // Same "__none__" and blank PosCode rules as GetShiftSummary.
            var isNoPos = input.PosCode == "__none__";
            var hasPosCode = !isNoPos && !string.IsNullOrWhiteSpace(input.PosCode);

            // 销售单
            var saleQuery = Orm.Select<TradeSaleMainEntity>().UseTenant(input)
                .Where(x => x.OrderTime >= input.StartTime && x.OrderTime <= input.EndTime);
            // The order-type filter comes before the cashier filter here; the resulting SQL
            // conditions are the same either way.
            saleQuery = saleQuery.Where(x => x.OrderType == EnumOrderType.零售);
            if (!string.IsNullOrWhiteSpace(input.CashierId))
                saleQuery = saleQuery.Where(x => x.CashierId == input.CashierId);
            saleQuery = saleQuery
                .WhereIf(isNoPos, x => x.PosCode == null || x.PosCode == "")
                .WhereIf(hasPosCode, x => x.PosCode == input.PosCode);

            // Loads one row per retail sale in the inclusive window, including MemberNo for
            // display.
            var saleItems = saleQuery.ToList(x => new
            {
                x.OrderNo,
                x.OrderTime,
                x.TotalAmt,
                x.CashPayAmt,
                x.ElecPayAmt,
                x.YbPayAmt,
                x.MemberCardPayAmt,
                x.MemberPointsDeductAmt,
                x.MemberNo
            });

            foreach (var s in saleItems)
            {
                // PayMethod is derived from the five payment amounts, including points deduction.
                result.Add(new ShiftTransactionItemDto
                {
                    OrderNo = s.OrderNo,
                    OrderTime = s.OrderTime,
                    Amount = s.TotalAmt,
                    IsReturn = false,
                    PayMethod = DetectPayMethod(s.CashPayAmt, s.ElecPayAmt, s.YbPayAmt, s.MemberCardPayAmt, s.MemberPointsDeductAmt),
                    MemberNo = s.MemberNo
                });
            }

            // 退货单
            var rtnQuery = Orm.Select<TradeRtninMainEntity>().UseTenant(input)
                .Where(x => x.OrderTime >= input.StartTime && x.OrderTime <= input.EndTime);
            // Only sales-return orders are included.
            rtnQuery = rtnQuery.Where(x => x.OrderType == EnumOrderType.销售退货);
            if (!string.IsNullOrWhiteSpace(input.CashierId))
                rtnQuery = rtnQuery.Where(x => x.CashierId == input.CashierId);
            rtnQuery = rtnQuery
                .WhereIf(isNoPos, x => x.PosCode == null || x.PosCode == "")
                .WhereIf(hasPosCode, x => x.PosCode == input.PosCode);

            // Returns load no member number or points column.
            var rtnItems = rtnQuery.ToList(x => new
            {
                x.OrderNo,
                x.OrderTime,
                x.TotalAmt,
                x.CashPayAmt,
                x.ElecPayAmt,
                x.YbPayAmt,
                x.MemberCardPayAmt
            });

            foreach (var r in rtnItems)
            {
                // Returns are marked IsReturn and always carry an empty MemberNo. Points default
                // to 0 in the payment label.
                result.Add(new ShiftTransactionItemDto
                {
                    OrderNo = r.OrderNo,
                    OrderTime = r.OrderTime,
                    Amount = r.TotalAmt,
                    IsReturn = true,
                    PayMethod = DetectPayMethod(r.CashPayAmt, r.ElecPayAmt, r.YbPayAmt, r.MemberCardPayAmt),
                    MemberNo = string.Empty
                });
            }

            // Sales and returns are interleaved by OrderTime, newest first.
            return result.OrderByDescending(x => x.OrderTime).ToList();
        }

        /// <summary>
        /// 判断支付方式标签（多种支付方式同时存在时返回"混合"）
        /// </summary>
        private static string DetectPayMethod(decimal cash, decimal elec, decimal yb, decimal member, decimal points = 0)
        {
            // Counts how many payment components are strictly positive; zero or negative amounts
            // are ignored.
            int count = 0;
            if (cash > 0) count++;
            if (elec > 0) count++;
            if (yb > 0) count++;
            if (member > 0) count++;
            if (points > 0) count++;
            // Two or more positive components give the mixed label. Example: cash 50 and
            // electronic 30 count as 2.
            if (count > 1) return "混合";
            // With exactly one positive component, the checks below return its label in this fixed
            // order.
            if (cash > 0) return "现金";
            if (elec > 0) return "扫码";
            if (yb > 0) return "医保";
            if (member > 0) return "会员卡";
            if (points > 0) return "积分";
            // When nothing is positive, for example an all-zero order, the result falls back to
            // the cash label.
            return "现金"; // 默认视为现金
        }

        /// <summary>
        /// 获取管理员统计卡片数据
        /// </summary>
        public (int MedicineCount, int MemberCount, int SupplierCount, int RolePermCount) GetAdminStats(string tenantId)
        {
            // Each count filters only on TenantId, with no IsDeleted condition, and runs as its
            // own query.
            var medicineCount = (int)Orm.Select<GoodsBaseinfoEntity>().Where(x => x.TenantId == tenantId).Count();
            var memberCount = (int)Orm.Select<MemberEntity>().Where(x => x.TenantId == tenantId).Count();
            var supplierCount = (int)Orm.Select<SupplierEntity>().Where(x => x.TenantId == tenantId).Count();
            // RolePermCount is the number of user accounts for the tenant.
            var rolePermCount = (int)Orm.Select<UserAccountEntity>().Where(x => x.TenantId == tenantId).Count();
            return (medicineCount, memberCount, supplierCount, rolePermCount);
        }

        /// <summary>
        /// 获取库存预警数量（库存低于最低库存）
        /// </summary>
        public int GetInventoryAlertCount(string tenantId)
        {
            // Uses MinStockQuantity with a strict less-than, not the WarningStockQuantity rule of
            // the alert lists. Goods whose minimum is 0 or less are never counted.
            return (int)Orm.Select<GoodsBaseinfoEntity>()
                .Where(x => x.TenantId == tenantId && x.StockQuantity < x.MinStockQuantity && x.MinStockQuantity > 0)
                .Count();
        }

        /// <summary>
        /// 获取 POS 低库存药品明细列表（在售药品，库存 <= 预警值）
        /// </summary>
        public List<PosLowStockItemDto> GetPosLowStockItems(string tenantId, int limit = 50)
        {
            // Includes goods at or below a positive warning level, and any goods with zero or
            // negative stock even when no warning level is set.
            return Orm.Select<GoodsBaseinfoEntity>()
                .Where(x => x.TenantId == tenantId && !x.IsDeleted)
                .Where(x => (x.WarningStockQuantity > 0 && x.StockQuantity <= x.WarningStockQuantity) || x.StockQuantity <= 0)
                .OrderBy(x => x.StockQuantity)
                .Limit(limit)
                .ToList()
                .Select(x => new PosLowStockItemDto
                {
                    GoodCode = x.GoodCode,
                    GoodName = x.GoodName,
                    Spec = x.Spec,
                    Unit = x.Unit,
                    Factory = x.Factory,
                    StockQuantity = x.StockQuantity,
                    WarningStockQuantity = x.WarningStockQuantity,
                    SalePrice = x.SalePrice,
                    GoodType = x.GoodType,
                    GoodBarCode = x.GoodBarCode
                }).ToList();
        }

        /// <summary>
        /// 获取今日退货笔数和金额
        /// </summary>
        public (int Count, decimal Amount) GetTodayReturnSummary()
        {
            // Uses the caller's tenant from CurrentUser rather than a parameter.
            var tenantId = CurrentUser.TenantId;
            var today = DateTime.Today;
            var tomorrow = today.AddDays(1);
            // Count and sum use the same half-open today window and return type, but run as two
            // separate queries.
            var count = (int)Orm.Select<TradeRtninMainEntity>()
                .Where(x => x.TenantId == tenantId)
                .Where(x => x.OrderTime >= today && x.OrderTime < tomorrow)
                .Where(x => x.OrderType == EnumOrderType.销售退货)
                .Count();
            var amount = Orm.Select<TradeRtninMainEntity>()
                .Where(x => x.TenantId == tenantId)
                .Where(x => x.OrderTime >= today && x.OrderTime < tomorrow)
                .Where(x => x.OrderType == EnumOrderType.销售退货)
                .Sum(x => x.TotalAmt);
            // Amount is the sum of TotalAmt over today's sales-return orders.
            return (count, amount);
        }

        #endregion

        #region 今日报表

        /// <summary>
        /// 获取指定日期的销售/退货汇总（报表专用）
        /// </summary>
        public PosDailyReportDto GetPosDailyReportSummary(DateTime date, string posCode = "")
        {
            // The report day runs from midnight of date up to, but not including, the next
            // midnight, whatever time date carries.
            var tenantId = CurrentUser.TenantId;
            var dayStart = date.Date;
            var dayEnd = dayStart.AddDays(1);

            // Same "__none__" and blank terminal convention as the shift methods. The default ""
            // covers all terminals.
            var isNoPos = posCode == "__none__";
            var hasPosCode = !isNoPos && !string.IsNullOrWhiteSpace(posCode);

            // ReportDate is the normalized day start.
            var result = new PosDailyReportDto { ReportDate = dayStart };

            // 销售单
            var saleList = Orm.Select<TradeSaleMainEntity>()
                .Where(x => x.TenantId == tenantId)
                .Where(x => x.OrderTime >= dayStart && x.OrderTime < dayEnd)
                .Where(x => x.OrderType == EnumOrderType.零售)
                .WhereIf(hasPosCode, x => x.PosCode == posCode)
                .WhereIf(isNoPos, x => x.PosCode == null || x.PosCode == "")
                .ToList(x => new { x.TotalAmt, x.TotalDiscountAmt, x.MemberNo });

            // Counts and totals are taken from the retail sales loaded for the day and terminal
            // filter.
            result.SaleCount = saleList.Count;
            result.SaleAmount = saleList.Sum(x => x.TotalAmt);
            result.DiscountAmount = saleList.Sum(x => x.TotalDiscountAmt);
            // Rounded to 2 decimals with Math.Round's default banker's rounding. Example: 1000.00
            // over 3 orders gives 333.33; no sales gives 0.
            result.AvgTicket = result.SaleCount > 0 ? Math.Round(result.SaleAmount / result.SaleCount, 2) : 0m;
            // Member transactions are sales with a non-empty MemberNo.
            result.MemberTxCount = saleList.Count(x => !string.IsNullOrEmpty(x.MemberNo));

            // 退货单
            var rtnList = Orm.Select<TradeRtninMainEntity>()
                .Where(x => x.TenantId == tenantId)
                .Where(x => x.OrderTime >= dayStart && x.OrderTime < dayEnd)
                .Where(x => x.OrderType == EnumOrderType.销售退货)
                .WhereIf(hasPosCode, x => x.PosCode == posCode)
                .WhereIf(isNoPos, x => x.PosCode == null || x.PosCode == "")
                .ToList(x => new { x.TotalAmt });

            // Return figures come from sales-return orders with the same day and terminal filters.
            result.ReturnCount = rtnList.Count;
            result.ReturnAmount = rtnList.Sum(x => x.TotalAmt);

            return result;
        }
        #endregion

        #region 当前班次额外统计

        /// <summary>
        /// 获取会员近期订单（过去 top 笔销售单 + 商品明细 top 5）
        /// </summary>
        public List<PosMemberOrderDto> GetMemberOrderHistory(string tenantId, string memberNo, int top = 10)
        {
            // A blank member number short-circuits to an empty list without querying.
            if (string.IsNullOrWhiteSpace(memberNo))
                return new List<PosMemberOrderDto>();

            // ① 查会员最近 top 笔销售主表
            var saleOrders = Orm.Select<TradeSaleMainEntity>()
                .Where(x => x.TenantId == tenantId)
                .Where(x => x.MemberNo == memberNo)
                .Where(x => x.OrderType == EnumOrderType.零售)
                .OrderByDescending(x => x.OrderTime)
                .Limit(top)
                .ToList(x => new { x.OrderNo, x.OrderTime, x.TotalAmt });

            // The newest top retail orders are loaded first. With no orders there is nothing to
            // join, so an empty list is returned.
            if (saleOrders.Count == 0)
                return new List<PosMemberOrderDto>();

            // These order numbers feed the Contains filter in the line-item query, which becomes
            // an IN list.
            var orderNos = saleOrders.Select(x => x.OrderNo).ToList();

            // ② 查这些单号的商品明细（关联商品名称）
            var itemsRaw = Orm.Select<TradeSaleListEntity, GoodsBaseinfoEntity>()
                .LeftJoin((d, g) => d.GoodCode == g.GoodCode && g.TenantId == tenantId)
                .Where((d, g) => d.TenantId == tenantId)
                .Where((d, g) => orderNos.Contains(d.OrderNo))
                .ToList((d, g) => new
                {
                    d.OrderNo,
                    Item = new PosMemberOrderItemDto
                    {
                        GoodCode = d.GoodCode,
                        GoodName = g.GoodName ?? string.Empty,
                        Spec = g.Spec ?? string.Empty,
                        Quantity = d.Quantity,
                        Price = d.Price,
                        Amount = d.TotalAmt
                    }
                });

            // 按单号归组
            var itemsMap = itemsRaw
                .GroupBy(x => x.OrderNo)
                .ToDictionary(g => g.Key, g => g.Select(x => x.Item).ToList());

            // ③ 拼装返回
            var result = new List<PosMemberOrderDto>();
            // Iterates the orders in their newest-first order, so the result keeps that order.
            foreach (var o in saleOrders)
            {
                var dto = new PosMemberOrderDto
                {
                    OrderNo = o.OrderNo,
                    OrderTime = o.OrderTime,
                    TotalAmount = o.TotalAmt
                };
                // Orders without matching line items keep the DTO's default ItemCount and Items.
                if (itemsMap.TryGetValue(o.OrderNo, out var items))
                {
                    // ItemCount is the full line count, while Items holds only the first 5 lines
                    // in query order. Goods missing from the left join show empty name and spec.
                    dto.ItemCount = items.Count;
                    dto.Items = items.Take(5).ToList();
                }
                result.Add(dto);
            }
            // Holds at most top entries.
            return result;
        }

        #endregion

        #region 首页数据看板
        /// <summary>
        /// 获取 GSP 近 90 天合规统计（追溯上传 + 温湿度 + 员工培训）
        /// </summary>
        public GspComplianceStats90DaysDto GetGspComplianceStats90Days()
        {
            // Every section below fills part of the result. A failure in one section leaves its
            // fields at default values and does not stop the others.
            var tenantId = CurrentUser.TenantId;
            var result = new GspComplianceStats90DaysDto();
            var today = System.DateTime.Today;
            // The window runs from 90 days ago up to the start of tomorrow, which covers 91
            // calendar days including today.
            var dayStart = today.AddDays(-90);
            var dayEnd = today.AddDays(1);

            // ① 追溯上传统计（与零售看板追溯补传卡片同源）
            try
            {
                // Upload counters come from TraceDal for the same tenant and window.
                var stats = TraceDal.GetUploadStats(tenantId, dayStart, dayEnd);
                result.TraceTotal = stats.Total;
                result.TraceSuccess = stats.Success;
                result.TracePending = stats.Pending;
                result.TraceFailed = stats.Failed;
            }
            catch { /* 保留默认值，避免影响主面板 */ }

            // 查询近 90 天所有销售主表单号，用于追溯覆盖率计算
            var saleOrderNos = new List<string>();
            // If this query fails, saleOrderNos stays empty and the coverage section below is
            // skipped.
            try
            {
                // All order types are loaded here, with no retail filter, so NetAmount is a plain
                // sum of TotalAmt.
                var saleList = Orm.Select<TradeSaleMainEntity>()
                    .Where(m => m.TenantId == tenantId)
                    .Where(m => m.OrderTime >= dayStart && m.OrderTime < dayEnd)
                    .ToList(m => new
                    {
                        m.OrderNo,
                        m.OrderTime,
                        m.TotalAmt
                    });

                result.SaleOrderCount = saleList.Count;
                result.NetAmount = saleList.Sum(s => s.TotalAmt);
                // ActiveDays counts distinct calendar dates that have at least one order.
                result.ActiveDays = saleList.Select(s => s.OrderTime.Date).Distinct().Count();
                saleOrderNos = saleList.Select(s => s.OrderNo).ToList();
            }
            catch { /* 保留默认值，避免影响主面板 */ }

            // ② 追溯覆盖率:逐品行追溯码匹配率 (SaleLine)
            if (saleOrderNos.Count > 0)
            {
                // Coverage failures leave SaleLineTotal and SaleLineWithTrace at their defaults.
                try
                {
                    // Loads every sale line of those orders; the Contains list can hold many order
                    // numbers.
                    var lines = Orm.Select<TradeSaleListEntity>()
                        .Where(d => d.TenantId == tenantId)
                        .Where(d => saleOrderNos.Contains(d.OrderNo))
                        .ToList(d => new { d.OrderNo, d.GoodCode });
                    result.SaleLineTotal = lines.Count;

                    if (lines.Count > 0)
                    {
                        // Only trace queue rows with upload type "Retail" for the same orders are
                        // considered.
                        var traceKeys = Orm.Select<TraceUploadQueueEntity>()
                            .Where(t => t.TenantId == tenantId)
                            .Where(t => saleOrderNos.Contains(t.OrderNo))
                            .Where(t => t.UploadType == "Retail")
                            .ToList(t => new { t.OrderNo, t.GoodCode });

                        // The key is order number plus good code, with null parts treated as
                        // empty. A trace row therefore covers a good within an order, not a
                        // specific line.
                        var keySet = new HashSet<string>(traceKeys.Select(k => (k.OrderNo ?? string.Empty) + "|" + (k.GoodCode ?? string.Empty)));
                        // Example: an order with two lines of the same good and one matching trace
                        // row counts both lines as traced.
                        result.SaleLineWithTrace = lines.Count(l => keySet.Contains((l.OrderNo ?? string.Empty) + "|" + (l.GoodCode ?? string.Empty)));
                    }
                }
                catch { /* 保留默认值 */ }
            }

            // ③ 温湿度记录合规
            // 预期：近 90 天每天记录 2 次（上午/下午）
            result.TempRecordExpected = 180; // 90 * 2

            // 实际记录数：近 90 天上午、下午已填次数合计
            try
            {
                // Actual readings are counted against a fixed expectation of 180, set just above.
                var tempRecords = Orm.Select<GspTemperatureEntity>()
                    .Where(t => t.TenantId == tenantId)
                    .Where(t => t.RecordDate >= dayStart && t.RecordDate < dayEnd)
                    .ToList(t => new { t.MorningTemperature, t.AfternoonTemperature });

                var morningCount = tempRecords.Count(r => r.MorningTemperature.HasValue);
                var afternoonCount = tempRecords.Count(r => r.AfternoonTemperature.HasValue);

                // Counts filled halves, so one row holding both readings adds 2.
                result.TempRecordActual = morningCount + afternoonCount;
            }
            catch { /* 保留默认值 */ }


            // ④ 员工培训覆盖率（近 90 天）
            try
            {
                // Active staff are accounts whose State is true.
                var staffTotal = Orm.Select<UserAccountEntity>()
                    .Where(u => u.TenantId == tenantId)
                    .Where(u => u.State == true)
                    .Count();
                result.StaffActiveTotal = (int)staffTotal;

                // Loads the trainee id field of each training record in the window.
                var trainedIds = Orm.Select<GspTrainingRecordEntity>()
                    .Where(r => r.TenantId == tenantId)
                    .Where(r => r.TrainingDate >= dayStart && r.TrainingDate < dayEnd)
                    .ToList(r => r.TrainingTraineesId);

                // Counts distinct non-empty trainee id values; the same value on several records
                // counts once.
                result.StaffTrainedCount = trainedIds.Where(id => !string.IsNullOrEmpty(id)).Distinct().Count();
            }
            catch { /* 保留默认值，避免影响主面板 */ }

            // Fields whose section failed or had no data are returned at their default values.
            return result;
        }
        #endregion
    }
}
