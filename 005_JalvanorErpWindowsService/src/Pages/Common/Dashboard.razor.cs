/*
 * Blazor dashboard page, reachable at two routes, that loads store KPIs, alerts, inventory,
 * pending approvals and 90-day quality figures, then sends chart data to the JavaScript
 * `dashboardCharts` object. LoadData runs on first load and on refresh. It fills the KPIs from
 * today's daily report, loads the trend, top-goods, category and payment panels for their selected
 * ranges through EnsureRangeAsync, which caches per-day reports by range in RangeCache, and then
 * loads the other sections. Charts are not drawn while data loads: LoadData sets ChartsDirty in
 * its finally block, and OnAfterRenderAsync draws every chart after that render. Range buttons
 * reload and redraw only their own panel, while refresh clears the cache and reloads everything.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Mobile;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Models.Params.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;


namespace Jalvanor.Erp.Windows.Service.Pages.Common
{
    [Route("/dashboard")]
    [Route("/home/index")]
    public partial class Dashboard : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Gives the store name and the settings read by GetIsMonthBalance and GetSlowMovingDays.
        /// </summary>
        [Inject]
        private ISystemContext SystemContext { get; set; } = null!;

        [Inject]
        private ICurrentUser CurrentUser { get; set; } = null!;

        /// <summary>
        /// Supplies the inventory overview and the pending-approval counts and items.
        /// </summary>
        [Inject]
        private MobileDashboardDal MobileDashboardDal { get; set; } = null!;

        /// <summary>
        /// Supplies daily and summary reports, alerts, GSP to-do status and the 90-day statistics.
        /// </summary>
        [Inject]
        private TradeHomeDal TradeHomeDal { get; set; } = null!;

        /// <summary>
        /// Used only to call functions on the page's `dashboardCharts` JavaScript object.
        /// </summary>
        [Inject]
        private IJSRuntime JSRuntime { get; set; } = null!;

        /// <summary>
        /// Shows the error text when a load or a range switch throws.
        /// </summary>
        [Inject]
        private AppMessageService Message { get; set; } = null!;

        /// <summary>
        /// Used by the alert and pending-item click handlers to open the related management pages.
        /// </summary>
        [Inject]
        private NavigationManager Navigation { get; set; } = null!;


        // ---------- 时间范围选项 ----------
        /// <summary>销售趋势时间范围（today / 7d / 30d）</summary>
        private string TrendRange = "7d";

        /// <summary>销售排行时间范围</summary>
        private string TopGoodsRange = "today";

        /// <summary>品类销售时间范围</summary>
        private string CategoryRange = "today";

        /// <summary>支付方式分布时间范围</summary>
        private string PaymentRange = "today";

        /// <summary>最后一次加载时间</summary>
        private DateTime LastRefresh = DateTime.Now;

        // ---------- 营业额 / 核心 KPI ----------
        private bool Loading = false;
        /// <summary>图表数据变化时需要重渲，OnAfterRenderAsync 检查此 flag 调用 echarts（避免在 OnInitializedAsync 时 canvas 未挂载）</summary>
        private bool ChartsDirty = false;
        private bool ClockStarted = false;
        /// <summary>
        /// Net sales for today (sales minus returns), set in FillFromDailyReport.
        /// </summary>
        private decimal SalesAmount;
        private int SalesCount;

        /// <summary>
        /// Percent change against yesterday, rounded to one decimal. It is 0 when yesterday had no
        /// sales or the lookup threw.
        /// </summary>
        private decimal CountChangePct;
        private decimal SalesChangePct;
        /// <summary>
        /// These KPI values are copied from today's report without change.
        /// </summary>
        private decimal GrossProfit;
        private decimal GrossProfitRate;
        private decimal AvgTicket;
        private int MemberTxCount;
        private int ReturnCount;
        private decimal ReturnAmount;

        // ---------- 各范围 PosDailyReport 缓存 ----------
        private Dictionary<string, List<PosDailyReportDto>> RangeCache = new();

        // ---------- 本周趋势 7 天 ----------
        private decimal WeeklyNet;
        /// <summary>
        /// The weekly values come from today's report and are not affected by any range selector.
        /// </summary>
        private int WeeklySaleCount;
        private decimal WeeklyAvg;
        private decimal WeeklyBest;
        private string WeeklyBestLabel = string.Empty;
        private int WeeklyActiveDays;
        /// <summary>
        /// These start as fixed-length arrays, but FillFromDailyReport replaces them with the
        /// report's own arrays, so their length follows the report.
        /// </summary>
        private decimal[] WeeklyAmounts = new decimal[7];
        private int[] WeeklyCounts = new int[7];
        private decimal[] HourlyAmounts = new decimal[24];
        private int[] HourlyCounts = new int[24];

        // ---------- 热销 TOP10 & 品类分布 ----------
        private List<TopGoodsItem> TopGoods = [];
        /// <summary>
        /// Seeded from today's report, then replaced by the aggregated result of LoadCategoryAsync
        /// for CategoryRange.
        /// </summary>
        private List<CategorySalesItem> CategorySales = [];

        /// <summary>
        /// Payment totals summed over PaymentRange. Today's values are seeded first by
        /// FillFromDailyReport.
        /// </summary>
        private decimal CashAmount;
        private decimal ElecAmount;
        private decimal MemberCardAmount;
        private decimal YbAmount;
        private decimal BankCardAmount;

        // ---------- 销售趋势（随 trend range 切换） ----------
        private string[] TrendLabels = [];
        /// <summary>
        /// Parallel to TrendLabels, so index i of each array describes the same hour or day.
        /// </summary>
        private decimal[] TrendAmounts = [];
        private int[] TrendCounts = [];

        // ---------- 预警中心 ----------
        private List<TradeHomeAlertDto> Alerts = [];
        /// <summary>
        /// Level 2 or above counts as high, level 1 as medium and level 0 as low. Any other level
        /// is counted in none of them.
        /// </summary>
        private int HighAlertCount;
        private int MidAlertCount;
        private int LowAlertCount;
        /// <summary>
        /// Up to ten banner lines built from alerts of level 1 or above.
        /// </summary>
        private List<string> MarqueeText = [];
        // ---------- GSP 日常待办 ----------
        private GspTodoStatusDto GspTodoStatus = new();

        // ---------- 库存健康 ----------
        private int InventorySku;
        /// <summary>
        /// Copied from the inventory overview. These counts also drive ComputeInventoryRadar.
        /// </summary>
        private int InventoryQty;
        private decimal InventoryValue;
        private int InventoryNearExpiry;
        private int InventoryExpired;
        private int InventoryLow;
        private int InventorySlowMoving;

        // ---------- 待审单据 ----------
        private int PendingPurchase;
        /// <summary>
        /// Copied from a single GetPendingApprovals call. PendingTotal is taken from that result,
        /// not summed here.
        /// </summary>
        private int PendingTakeover;
        private int PendingBuyin;
        private int PendingInventory;
        private int PendingTotal;
        private List<MobilePendingApprovalItem> PendingItems = [];

        // ---------- 追溯码合规 ----------
        private int TraceTotal;
        /// <summary>
        /// FillFromDailyReport sets these from today's report, and LoadData later overwrites them
        /// with 90-day totals.
        /// </summary>
        private int TraceSuccess;
        private int TracePending;
        private int TraceFailed;
        private decimal TraceUploadRate;

        // ---------- GSP 质量关键指标 ----------
        private GspComplianceStats90DaysDto Gsp90Stats = new();
        /// <summary>
        /// The two percentages are capped at 100. SupplierExpiry counts Type 2 alerts, and the last
        /// two are set to 0 in LoadData.
        /// </summary>
        private decimal TempComplianceRate;
        private decimal TrainingCoverage;
        private int SupplierExpiry;
        private int FirstOpPending;
        private int MaintenancePending;

        // ---------- 财务质量 ----------
        private decimal NinetyDayNet;
        /// <summary>
        /// Both come from the 90-day statistics.
        /// </summary>
        private int NinetyDayActiveDays;
        

        // ---------- 门店名称 ----------
        private string StoreName => SystemContext?.EntpInfo?.EntpName ?? SystemContext?.SystemInfo?.Name ?? "本店";

        // ==================== 加载 ====================
        protected override async Task OnInitializedAsync()
        {
            // The first load draws no charts itself. LoadData's finally block sets ChartsDirty, so
            // the render that follows draws them.
            await LoadData();
        }

        /// <summary>
        /// 图表渲染必须在 canvas 挂载后进行，统一放到 OnAfterRenderAsync 由 ChartsDirty flag 触发。
        /// 若在 OnInitializedAsync await 之后直接调用 echarts，会因 canvas 还未挂载报
        /// "Failed to execute 'getComputedStyle' ... parameter 1 is not of type 'Element'"。
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Skipped while LoadData is running. The flag is cleared before the await, so a render
            // that happens during drawing will not start a second full draw.
            if (!Loading && ChartsDirty)
            {
                ChartsDirty = false;
                await RenderAllCharts();
            }
        }

        /// <summary>
        /// Loads every section in a fixed order. The first exception stops the rest, but fields
        /// filled before it keep their new values.
        /// </summary>
        private async Task LoadData()
        {
            // Rendering here shows the loading state before the first await yields.
            Loading = true;
            StateHasChanged();

            try
            {
                var tenantId = CurrentUser.TenantId;
                var baseParam = new BaseParam { TenantId = tenantId };

                // 1) 今日日报（核心数据）
                var todayReport = await Task.Run(() => TradeHomeDal.GetPosDailyReport(DateTime.Today, string.Empty));
                // Runs before the range loaders. It seeds TopGoods, CategorySales and the payment
                // totals from today, which the loaders then replace.
                FillFromDailyReport(todayReport);
                // Seeding the "today" entry lets EnsureRangeAsync reuse this report instead of
                // fetching it again.
                RangeCache["today"] = new List<PosDailyReportDto> { todayReport };

                // 2) 销售趋势（按 TrendRange 加载）
                await LoadSalesTrendAsync();

                // 3) 热销 TOP10（按 TopGoodsRange 加载）
                await LoadTopGoodsAsync();

                // 4) 品类销售（按 CategoryRange 加载）
                await LoadCategoryAsync();

                // 5) 支付方式（按 PaymentRange 加载）
                await LoadPaymentAsync();

                // 预警中心
                Alerts = await Task.Run(() => TradeHomeDal.GetAlertInfos(baseParam));

                // The month-end reminder is added only when the setting is on and today is in the
                // last three days of the month. For example, in a 31-day month that means days
                // 29–31, and in a 28-day February it means days 26–28.
                if (GetIsMonthBalance())
                {
                    var dtNow = DateTime.Today;
                    var daysInMonth = DateTime.DaysInMonth(dtNow.Year, dtNow.Month);
                    if (dtNow.Day >= daysInMonth - 2)
                    {
                        // Inserted at index 0 so it leads the marquee. Type 3 sends a click to the
                        // daily-sale analysis page, and level 1 counts as medium.
                        Alerts.Insert(0, new TradeHomeAlertDto
                        {
                            Id = 900,
                            Title = "月末核对提醒",
                            Description = "本月即将结束，请核对本月销售/库存账目",
                            Level = 1, // 中等预警
                            AlertTime = DateTime.Now,
                            Type = 3  // 3=月末核对
                        });
                    }
                }

                // The counts are taken after the insert, so the reminder is included.
                HighAlertCount = Alerts.Count(a => a.Level >= 2);
                MidAlertCount = Alerts.Count(a => a.Level == 1);
                LowAlertCount = Alerts.Count(a => a.Level == 0);
                // Takes the first ten alerts of level 1 or above in list order, shown as title in
                // brackets followed by the description.
                MarqueeText = [.. Alerts.Where(a => a.Level >= 1).Take(10).Select(a => $"【{a.Title}】{a.Description}")];

                // GSP 日常待办状态
                GspTodoStatus = await Task.Run(() => TradeHomeDal.GetGspTodoStatus(baseParam));

                // 库存概览
                var inv = await Task.Run(() => MobileDashboardDal.GetInventoryOverview());
                InventorySku = inv.TotalSku;
                InventoryQty = inv.TotalStockQty;
                InventoryValue = inv.TotalStockValue;
                InventoryNearExpiry = inv.NearExpiryCount;
                InventoryExpired = inv.ExpiredCount;
                InventoryLow = inv.LowStockCount;
                InventorySlowMoving = inv.SlowMovingCount;

                // 待审单据
                var approvals = await Task.Run(() =>
                    MobileDashboardDal.GetPendingApprovals(8));
                // Mapped one to one from the approvals result.
                PendingPurchase = approvals.PurchaseCount;
                PendingTakeover = approvals.TakeoverCount;
                PendingBuyin = approvals.BuyinCount;
                PendingInventory = approvals.InventoryCount;
                PendingTotal = approvals.Total;
                PendingItems = approvals.Items;

                // 预留字段
                SupplierExpiry = Alerts.Count(a => a.Type == 2);
                FirstOpPending = 0;
                MaintenancePending = 0;

                // 90 天经营统计
                Gsp90Stats = await Task.Run(() => TradeHomeDal.GetGspComplianceStats90Days());

                // 基于 90 天统计结果映射展示字段
                TraceTotal = Gsp90Stats.TraceTotal;
                TraceSuccess = Gsp90Stats.TraceSuccess;
                TracePending = Gsp90Stats.TracePending;
                TraceFailed = Gsp90Stats.TraceFailed;
                // Success share of total, to one decimal: 45 successes out of 60 gives 75.0. A
                // total of zero gives 0.
                TraceUploadRate = Gsp90Stats.TraceTotal > 0
                    ? Math.Round((decimal)Gsp90Stats.TraceSuccess / Gsp90Stats.TraceTotal * 100, 1)
                    : 0m;
                NinetyDayNet = Gsp90Stats.NetAmount;
                NinetyDayActiveDays = Gsp90Stats.ActiveDays;
                // Capped at 100 because the actual count can exceed the expected one. For example,
                // 95 of 90 gives 105.6, which is shown as 100.
                TempComplianceRate = Gsp90Stats.TempRecordExpected > 0
                    ? Math.Min(100m, Math.Round((decimal)Gsp90Stats.TempRecordActual / Gsp90Stats.TempRecordExpected * 100, 1))
                    : 0m;
                TrainingCoverage = Gsp90Stats.StaffActiveTotal > 0
                    ? Math.Min(100m, Math.Round((decimal)Gsp90Stats.StaffTrainedCount / Gsp90Stats.StaffActiveTotal * 100, 1))
                    : 0m;

                // Updated only when every step above succeeded.
                LastRefresh = DateTime.Now;
            }
            catch (Exception ex)
            {
                // Only the message is shown. Sections loaded before the failure keep their new
                // data, and later sections keep their old data.
                await Message.Error("加载工作台数据失败：" + ex.Message);
            }
            finally
            {
                // Runs on success or failure. Clearing Loading, setting ChartsDirty and rendering
                // leads OnAfterRenderAsync to redraw every chart from the current fields.
                Loading = false;
                ChartsDirty = true;
                StateHasChanged();
            }
        }

        /// <summary>加载/缓存指定时间范围的 PosDailyReport</summary>
        private async Task<List<PosDailyReportDto>> EnsureRangeAsync(string range)
        {
            // A cache hit returns the same list instance that was stored earlier.
            if (RangeCache.TryGetValue(range, out var cached)) return cached;
            // Any range other than "today" or "7d" is treated as 30 days.
            var days = range switch
            {
                "today" => 1,
                "7d" => 7,
                _ => 30
            };
            var list = new List<PosDailyReportDto>(days);
            // Fetches one report per day, one at a time, oldest first. For "7d", i = 0 gives today
            // minus 6 and i = 6 gives today.
            for (int i = 0; i < days; i++)
            {
                var d = DateTime.Today.AddDays(-(days - 1) + i);
                var item = await Task.Run(() => TradeHomeDal.GetPosDailyReport(d, string.Empty));
                list.Add(item);
            }
            // The list stays cached until OnRefreshClick clears the dictionary.
            RangeCache[range] = list;
            return list;
        }

        /// <summary>加载销售趋势（随 TrendRange 切换）</summary>
        private async Task LoadSalesTrendAsync()
        {
            var list = await EnsureRangeAsync(TrendRange);
            // "today" shows 24 hourly points labelled "00:00" to "23:00", taken from the single
            // report's hourly arrays.
            if (TrendRange == "today")
            {
                var r = list[0];
                TrendLabels = Enumerable.Range(0, 24).Select(h => h.ToString("D2") + ":00").ToArray();
                TrendAmounts = r.HourlySales;
                TrendCounts = r.HourlyCount;
            }
            else
            {
                // Uses the same 30-day fallback and the same date offsets as EnsureRangeAsync, so
                // label i belongs to report i.
                var days = TrendRange == "7d" ? 7 : 30;
                TrendLabels = Enumerable.Range(0, days).Select(i =>
                {
                    var d = DateTime.Today.AddDays(-(days - 1) + i);
                    return d.ToString("MM-dd");
                }).ToArray();
                TrendAmounts = list.Select(r => r.SaleAmount).ToArray();
                TrendCounts = list.Select(r => r.SaleCount).ToArray();
            }
        }

        private async Task LoadTopGoodsAsync()
        {
            var list = await EnsureRangeAsync(TopGoodsRange);
            // Merges each day's top goods by GoodCode. Name and spec come from the first
            // occurrence, quantity and amount are summed, and the ten highest amounts are kept.
            TopGoods = list
                .SelectMany(r => r.TopGoods)
                .GroupBy(g => g.GoodCode)
                .Select(g => new TopGoodsItem
                {
                    GoodCode = g.Key,
                    GoodName = g.First().GoodName ?? string.Empty,
                    Spec = g.First().Spec ?? string.Empty,
                    Quantity = g.Sum(x => x.Quantity),
                    Amount = g.Sum(x => x.Amount)
                })
                .OrderByDescending(x => x.Amount)
                .Take(10)
                .ToList();
        }

        private async Task LoadCategoryAsync()
        {
            var list = await EnsureRangeAsync(CategoryRange);
            // Merges categories by name across the days, takes the color from the first
            // occurrence, and sorts by summed amount, highest first.
            CategorySales = list
                .SelectMany(r => r.CategorySales)
                .GroupBy(c => c.CategoryName)
                .Select(g => new CategorySalesItem
                {
                    CategoryName = g.Key,
                    Color = g.First().Color ?? string.Empty,
                    Amount = g.Sum(x => x.Amount),
                    Count = g.Sum(x => x.Count)
                })
                .OrderByDescending(x => x.Amount)
                .ToList();
            // Each share is rounded to one decimal: 300 out of a total of 1200 gives 25.0. When
            // the total is zero or less, Pct is left unchanged.
            var total = CategorySales.Sum(x => x.Amount);
            if (total > 0)
            {
                foreach (var c in CategorySales)
                {
                    c.Pct = Math.Round(c.Amount / total * 100, 1);
                }
            }
        }

        private async Task LoadPaymentAsync()
        {
            var list = await EnsureRangeAsync(PaymentRange);
            // Each payment method is summed across every day in PaymentRange.
            CashAmount = list.Sum(r => r.CashAmount);
            ElecAmount = list.Sum(r => r.ElecAmount);
            MemberCardAmount = list.Sum(r => r.MemberCardAmount);
            YbAmount = list.Sum(r => r.YbAmount);
            BankCardAmount = list.Sum(r => r.BankCardAmount);
        }

        private void FillFromDailyReport(PosDailyReportDto r)
        {
            // Net figure: 1000 in sales with 50 in returns gives 950.
            SalesAmount = r.SaleAmount - r.ReturnAmount; // 净销售额
            SalesCount = r.SaleCount;
            GrossProfit = r.GrossProfit;
            GrossProfitRate = r.GrossProfitRate;
            AvgTicket = r.AvgTicket;
            MemberTxCount = r.MemberTxCount;
            ReturnCount = r.ReturnCount;
            ReturnAmount = r.ReturnAmount;
            // These arrays and lists are assigned by reference from the report, not copied.
            HourlyAmounts = r.HourlySales;
            HourlyCounts = r.HourlyCount;
            TopGoods = r.TopGoods;
            CategorySales = r.CategorySales;
            WeeklyAmounts = r.WeeklyNetAmounts;
            WeeklyCounts = r.WeeklySaleCounts;
            WeeklyNet = r.WeeklyTotalNet;
            WeeklySaleCount = r.WeeklyTotalSaleCount;
            WeeklyAvg = r.WeeklyAvgTicket;
            WeeklyBest = r.WeeklyBestDayAmount;
            WeeklyBestLabel = r.WeeklyBestDayLabel;
            WeeklyActiveDays = r.WeeklyActiveDays;
            CashAmount = r.CashAmount;
            ElecAmount = r.ElecAmount;
            MemberCardAmount = r.MemberCardAmount;
            YbAmount = r.YbAmount;
            BankCardAmount = r.BankCardAmount;

            TraceTotal = r.TraceUploadTotal;
            TraceSuccess = r.TraceUploadSuccess;
            TracePending = r.TraceUploadPending;
            TraceFailed = r.TraceUploadFailed;
            // Today's trace upload rate, to one decimal. LoadData later replaces it with the
            // 90-day rate.
            TraceUploadRate = TraceTotal > 0 ? Math.Round((decimal)TraceSuccess / TraceTotal * 100, 1) : 0m;

            try
            {
                // Uses yesterday's summary and compares it with today's net sales and sale count.
                // Unlike the other loads, it is called directly rather than through Task.Run.
                var prevDaily = TradeHomeDal.GetPosDailyReportSummary(DateTime.Today.AddDays(-1), string.Empty);
                var prevSales = prevDaily.SaleAmount - prevDaily.ReturnAmount;
                // Net against net: today 880 and yesterday 800 gives (80 / 800) × 100 = 10.0.
                SalesChangePct = prevSales > 0 ? Math.Round((SalesAmount - prevSales) / prevSales * 100, 1) : 0;
                CountChangePct = prevDaily.SaleCount > 0
                    ? Math.Round(((decimal)SalesCount - prevDaily.SaleCount) / prevDaily.SaleCount * 100, 1)
                    : 0;
            }
            catch
            {
                // Any failure here leaves both changes at 0, so RenderTrend shows them as flat.
                SalesChangePct = 0;
                CountChangePct = 0;
            }
        }

        private async Task RenderAllCharts()
        {
            await RenderSalesTrendChart();
            await RenderTopGoodsChart();
            await RenderCategoryChart();
            await RenderPaymentChart();
            // The radar scores come from the inventory fields and the 90-day statistics already
            // loaded.
            var inventoryRadarData = ComputeInventoryRadar();
            await JSRuntime.InvokeVoidAsync("dashboardCharts.renderInventoryRadar", "chartRadar", inventoryRadarData);
            // The gauge receives TraceUploadRate, which after LoadData holds the 90-day rate.
            await JSRuntime.InvokeVoidAsync("dashboardCharts.renderTraceGauge", "chartTrace", new { rate = (double)TraceUploadRate });
        }

        private async Task RenderSalesTrendChart()
        {
            // Decimals are converted to double before being passed to JavaScript. The first
            // argument is the id of the chart element.
            await JSRuntime.InvokeVoidAsync("dashboardCharts.renderSalesTrend", "chartSalesTrend",
                new
                {
                    labels = TrendLabels,
                    amounts = TrendAmounts.Select(x => (double)x).ToArray(),
                    counts = TrendCounts
                });
        }

        private async Task RenderTopGoodsChart()
        {
            await JSRuntime.InvokeVoidAsync("dashboardCharts.renderTopGoods", "chartTopGoods",
                new
                {
                    items = TopGoods.Take(10).Select(g => new
                    {
                        name = string.IsNullOrEmpty(g.GoodName) ? g.GoodCode : g.GoodName,
                        value = (double)g.Amount
                    }).ToArray()
                });
        }

        private async Task RenderCategoryChart()
        {
            await JSRuntime.InvokeVoidAsync("dashboardCharts.renderCategory", "chartCategory",
                new
                {
                    items = CategorySales.Select(c => new
                    {
                        name = c.CategoryName,
                        value = (double)c.Amount,
                        color = c.Color
                    }).ToArray()
                });
        }

        private async Task RenderPaymentChart()
        {
            // Methods with zero or negative amounts are dropped. If every amount is zero, the
            // chart gets an empty list.
            var data = new[]
            {
               new { name = "现金",     value = (double)CashAmount },
               new { name = "收款码",   value = (double)ElecAmount },
               new { name = "会员卡",   value = (double)MemberCardAmount },
               new { name = "医保",     value = (double)YbAmount },
               new { name = "银行卡", value = (double)BankCardAmount }
           }.Where(p => p.value > 0).ToArray();
            await JSRuntime.InvokeVoidAsync("dashboardCharts.renderPayment", "chartPayment",
                new { items = data });
        }

        /// <summary>
        /// 基于库存与 90 天经营数据计算库存健康度六维评分 (0-100)。
        /// </summary>
        private object ComputeInventoryRadar()
        {
            var skuTotal = InventorySku;

            // Share of SKUs that are not slow-moving: 200 SKUs with 30 slow gives (1 − 0.15) × 100
            // = 85.
            decimal turnoverScore = skuTotal > 0
                ? Math.Max(0m, Math.Min(100m, (1m - (decimal)InventorySlowMoving / skuTotal) * 100))
                : 0m;

            // 90-day sale lines per SKU multiplied by 5, capped at 100: 3000 lines over 200 SKUs
            // gives 15 × 5 = 75.
            decimal salesBreadthScore = skuTotal > 0
                ? Math.Min(100m, (decimal)Gsp90Stats.SaleLineTotal / skuTotal * 5m)
                : 0m;

            // Expired stock weighs double: 200 SKUs with 10 near expiry and 5 expired gives 100 −
            // 20 / 200 × 100 = 90.
            decimal expiryScore = skuTotal > 0
                ? Math.Max(0m, Math.Min(100m, 100m - (decimal)(InventoryNearExpiry + InventoryExpired * 2) / skuTotal * 100))
                : 0m;

            // Share of SKUs not flagged as low stock, clamped to the range 0–100.
            decimal stockLevelScore = skuTotal > 0
                ? Math.Max(0m, Math.Min(100m, (1m - (decimal)InventoryLow / skuTotal) * 100))
                : 0m;

            // Active days out of 90: 45 days gives 50.
            decimal activityScore = Math.Min(100m, (decimal)Gsp90Stats.ActiveDays / 90m * 100m);

            // Share of 90-day sale lines that carry a trace code. Unlike the other scores, this
            // one is not clamped.
            decimal traceCoverageScore = Gsp90Stats.SaleLineTotal > 0
                ? (decimal)Gsp90Stats.SaleLineWithTrace / Gsp90Stats.SaleLineTotal * 100m
                : 0m;

            // Each score is rounded to one decimal and sent as a double.
            return new
            {
                turnover = (double)Math.Round(turnoverScore, 1),
                salesBreadth = (double)Math.Round(salesBreadthScore, 1),
                expiry = (double)Math.Round(expiryScore, 1),
                stockLevel = (double)Math.Round(stockLevelScore, 1),
                activity = (double)Math.Round(activityScore, 1),
                traceCoverage = (double)Math.Round(traceCoverageScore, 1)
            };
        }

        private async Task OnTrendRangeClick(string range)
        {
            // Clicking the range already selected does nothing. The new range is stored before
            // loading, so it stays selected even if the load fails.
            if (range == TrendRange) return;
            TrendRange = range;
            try
            {
                // Only this panel reloads (from cache when possible) and only its chart is
                // redrawn. The other panels keep their state.
                await LoadSalesTrendAsync();
                await RenderSalesTrendChart();
            }
            catch (Exception ex)
            {
                await Message.Error("加载销售趋势失败：" + ex.Message);
            }
        }

        private async Task OnTopGoodsRangeClick(string range)
        {
            // Same pattern as the trend switch, applied to the top-goods panel.
            if (range == TopGoodsRange) return;
            TopGoodsRange = range;
            try
            {
                await LoadTopGoodsAsync();
                await RenderTopGoodsChart();
            }
            catch (Exception ex)
            {
                await Message.Error("加载销售排行失败：" + ex.Message);
            }
        }

        private async Task OnCategoryRangeClick(string range)
        {
            // Same pattern, for the category panel.
            if (range == CategoryRange) return;
            CategoryRange = range;
            try
            {
                await LoadCategoryAsync();
                await RenderCategoryChart();
            }
            catch (Exception ex)
            {
                await Message.Error("加载品类销售失败：" + ex.Message);
            }
        }

        private async Task OnPaymentRangeClick(string range)
        {
            // Same pattern, for the payment panel.
            if (range == PaymentRange) return;
            PaymentRange = range;
            try
            {
                await LoadPaymentAsync();
                await RenderPaymentChart();
            }
            catch (Exception ex)
            {
                await Message.Error("加载支付方式失败：" + ex.Message);
            }
        }

        private async Task OnRefreshClick()
        {
            // Clearing the cache makes every range fetch again. LoadData then puts the fresh
            // "today" report back.
            RangeCache.Clear();
            await LoadData();
        }

        // ==================== 交互 ====================

        private void OnAlertClick(TradeHomeAlertDto alert)
        {
            // Alert types 0–4 each open a page. Any other type does nothing.
            switch (alert.Type)
            {
                case 0: Navigation.NavigateTo("/management/inventory"); break;
                case 1: Navigation.NavigateTo("/management/inventory/warning"); break;
                case 2: Navigation.NavigateTo("/management/supplier"); break;
                case 3: Navigation.NavigateTo("/management/analysis/daily-sale"); break;
                case 4: Navigation.NavigateTo("/management/quality/drug-maintenance"); break;
            }
        }

        private bool GetIsMonthBalance()
        {
            try
            {
                // A missing context or settings object, or any exception, counts as off.
                return SystemContext?.Settings?.IsMonthBalance ?? false;
            }
            catch
            {
                return false;
            }
        }

        private int GetSlowMovingDays()
        {
            try
            {
                // LongTimeQ is read as months at 30 days each, so 3 gives 90. A value of 0 or
                // less, or an exception, also gives 90.
                var months = SystemContext?.Settings?.LongTimeQ ?? 0;
                return months > 0 ? months * 30 : 90;
            }
            catch
            {
                return 90;
            }
        }

        private void OnPendingClick(MobilePendingApprovalItem item)
        {
            // Purchase, takeover and buy-in open the editor for that order number. Inventory opens
            // the check list without one, and unknown types do nothing.
            switch (item.OrderType)
            {
                case "Purchase":
                    Navigation.NavigateTo($"/management/purchase/edit/{item.OrderNo}");
                    break;

                case "Takeover":
                    Navigation.NavigateTo($"/management/purchase-receive/edit/{item.OrderNo}");
                    break;

                case "Buyin":
                    Navigation.NavigateTo($"/management/purchase-in/edit/{item.OrderNo}");
                    break;

                case "Inventory":
                    Navigation.NavigateTo("/management/inventory/check");
                    break;
            }
        }

        // ==================== Helper ====================

        private string FormatMoney(decimal v)
        {
            // The unit is chosen by absolute value, so negative amounts scale too. For example,
            // 123456 gives "12.35万" and 250000000 gives "2.50亿".
            if (Math.Abs(v) >= 100000000) return (v / 100000000m).ToString("F2") + "亿";
            if (Math.Abs(v) >= 10000) return (v / 10000m).ToString("F2") + "万";
            // Below 10000, the amount is shown with two decimals and group separators.
            return v.ToString("N2");
        }

        /// <summary>
        /// Unknown order types are shown as they are.
        /// </summary>
        private string GetOrderTypeText(string t) => t switch
        {
            "Purchase" => "采购",
            "Takeover" => "收货",
            "Buyin" => "入库",
            "Inventory" => "盘点",
            _ => t
        };

        /// <summary>渲染趋势箭头（limit 1 位小数）</summary>
        private RenderFragment RenderTrend(decimal pct) => builder =>
        {
            // Changes within ±0.1 count as flat. For example, −2.3 gives the "down" class and "↓
            // 2.3%".
            var trendClass = pct > 0.1m ? "up" : pct < -0.1m ? "down" : "flat";
            var arrow = pct > 0.1m ? "↑" : pct < -0.1m ? "↓" : "→";
            // Fixed sequence numbers are fine here because the fragment always emits the same
            // single span.
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", $"dash-kpi-trend {trendClass}");
            builder.AddContent(2, $"{arrow} {Math.Abs(pct):F1}%");
            builder.CloseElement();
        };

        // ==================== 生命周期：离开本页面时先覆盖遮罩再 dispose ====================

        public async ValueTask DisposeAsync()
        {
            // 先显示遮罩，再清理 echarts；
            // 组件已被销毁时 JSRuntime 可能不可用，这里静默忽略（异步不等待，避免路由过渡时阻塞）
            try
            {
                // Both calls are started without waiting, overlay first, and their tasks are
                // discarded. The catch therefore only covers exceptions thrown while starting the
                // calls.
                _ = JSRuntime.InvokeVoidAsync("dashboardCharts.showLeavingOverlay");
                _ = JSRuntime.InvokeVoidAsync("dashboardCharts.disposeAll");
            }
            catch
            {
                // 路由过渡时组件已销毁，JSRuntime 可能不可用，忽略
            }
            // Returns an already completed task, so disposal does not wait for either JavaScript
            // call.
            await ValueTask.CompletedTask;
        }
    }
}
