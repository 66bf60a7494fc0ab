/*
 * Shows one day's point-of-sale report, optionally narrowed to a single terminal, and lets the
 * user step between days, refresh, print or export it. On start the terminal list is fetched and
 * LoadReport runs. LoadReport queries the chosen day's full report and the previous day's summary
 * side by side, then GenerateInsights turns them into short notices. BuildRenderTree and its
 * Render* helpers draw everything directly with RenderTreeBuilder, reading the shared fields
 * Report, PrevReport, Insights and the status flags. ShouldRender compares those flags with a
 * snapshot taken in OnAfterRender, so a redraw needs a tracked value to change. Print and export
 * pass a copy of the report to the client through WebViewBridgeService.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos
{
    /// <summary>
    /// The class overrides BuildRenderTree itself, so all of the page's markup is produced in C#
    /// below rather than from a template.
    /// </summary>
    [Layout(typeof(PosLayout))]
    [Route("/pos/daily-report")]
    public class PosDailyReport : ComponentBase, IDisposable
    {
        /// <summary>
        /// Attribute name added to every element, including the elements written inside raw markup
        /// strings, so that the component's scoped stylesheet rules match; an element emitted
        /// without it does not pick up those styles.
        /// </summary>
        private const string CssScope = "b-gzv5kv4fxk";

        /// <summary>
        /// Day being shown; comparisons use only its date part. It starts at today and moves one
        /// day per arrow click, and OnNextDayClick never moves it past today.
        /// </summary>
        private DateTime ReportDate = DateTime.Today;
        /// <summary>
        /// Starts true so the first render shows the spinner until the initial LoadReport finishes;
        /// LoadReport is the only code that sets it.
        /// </summary>
        private bool Loading = true;

        /// <summary>
        /// True when ReportDate falls on the machine's current local date; it disables the next-day
        /// button and selects the "(今日)" label.
        /// </summary>
        private bool IsToday => ReportDate.Date == DateTime.Today;

        /// <summary>
        /// Source of both queries LoadReport issues, the full day report and the previous-day
        /// summary.
        /// </summary>
        [Inject] private TradeHomeDal TradeHomeDal { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] private PosSettingsService PosSettings { get; set; } = default!;
        /// <summary>
        /// Used only by OnPrintClick and OnExportClick to hand report data to the client.
        /// </summary>
        [Inject] private WebViewBridgeService BridgeService { get; set; } = default!;

        /// <summary>
        /// Terminals offered in the filter drop-down after the two fixed options; it stays empty if
        /// fetching them fails.
        /// </summary>
        private List<Jalvanor.Erp.Models.Entites.PosTerminalEntity> PosTerminals = new();
        /// <summary>
        /// Filter passed to both report queries: the empty value of the first fixed option,
        /// "__none__" for the second, or a terminal's PosId. ShouldRender watches it.
        /// </summary>
        private string vReportPosCode = string.Empty;

        /// <summary>
        /// Read once in OnInitializedAsync to fill PosTerminals.
        /// </summary>
        [Inject] private Dals.PosTerminalDal PosTerminalDal { get; set; } = default!;
        /// <summary>
        /// Decides the initial filter: its PosId when IsBound is true.
        /// </summary>
        [Inject] private Models.Common.Interfaces.IPosTerminalContext PosTerminalContext { get; set; } = default!;

        /// <summary>
        /// The terminal list is fetched before the default filter is chosen and the report loaded;
        /// a failure there is swallowed, so the report still loads and the drop-down simply lists
        /// no terminals.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // 加载款台列表
            try
            {
                // Task.Run moves the synchronous data-access call off the calling thread, as
                // LoadReport does for the report queries.
                PosTerminals = await Task.Run(() => PosTerminalDal.GetAll());
            }
            catch { PosTerminals = new(); }
            // 默认绑定当前款台；未绑定则查无款台号记录
            vReportPosCode = PosTerminalContext.IsBound ? PosTerminalContext.PosId : "__none__";
            // Awaited here, so initialization completes only after the first load has either
            // applied its results or failed.
            await LoadReport();
        }

        /// <summary>
        /// Bound to the select's onchange; any choice, including the same terminal again, starts a
        /// fresh load.
        /// </summary>
        private async Task OnReportPosChanged(ChangeEventArgs e)
        {
            // A null value becomes an empty string, which is also the value of the first fixed
            // option.
            vReportPosCode = e.Value?.ToString() ?? string.Empty;
            await LoadReport();
        }

        /// <summary>
        /// Text shown under the load-error title; LoadReport limits it to 80 characters plus an
        /// ellipsis.
        /// </summary>
        private string LoadErrorMessage = string.Empty;

        /// <summary>
        /// Incremented by each LoadReport call; only the most recent call applies its results.
        /// </summary>
        private int LoadVersion = 0;

        /// <summary>
        /// Loads the selected day's full report and the previous day's summary, then rebuilds the
        /// insights. Every outcome of the latest call ends with Loading false and a forced render.
        /// </summary>
        private async Task LoadReport()
        {
            // Example: call A takes version 1, then a date click starts call B with version 2;
            // when A's queries finish, 1 != 2, so A returns without touching Report, and its
            // finally block leaves Loading alone because B still owns it.
            var version = ++LoadVersion;
            // Reset before the queries so a previous error panel is replaced by the spinner; the
            // change of Loading is what lets ShouldRender accept the redraw requested just after.
            Loading = true;
            LoadError = false;
            LoadErrorMessage = string.Empty;
            // Called before awaiting so the spinner shows while the queries run.
            StateHasChanged();
            try
            {
                // Copied into a local so the day query and the previous-day date derive from one
                // value even if a click changes ReportDate while the queries run.
                var reportDate = ReportDate;
                // Example: a report for the 10th compares with the 9th; month and year boundaries
                // are handled by AddDays.
                var prevDate = reportDate.AddDays(-1);
                // Both queries run concurrently on the thread pool; the terminal filter is read
                // when each task starts.
                var reportTask = Task.Run(() => TradeHomeDal.GetPosDailyReport(reportDate, vReportPosCode ?? string.Empty));
                var prevTask = Task.Run(() => TradeHomeDal.GetPosDailyReportSummary(prevDate, vReportPosCode ?? string.Empty));
                // If either task throws, WhenAll rethrows and the catch block treats the whole
                // load as failed. Results are read only after both complete, so .Result does not
                // block.
                await Task.WhenAll(reportTask, prevTask);
                // A superseded call drops its results here so that it cannot overwrite the newer
                // call's data.
                if (version != LoadVersion) return;
                // Report and PrevReport are always replaced together, so the comparison chips
                // never pair a new day with an old previous day.
                Report = reportTask.Result;
                PrevReport = prevTask.Result;
                // Insights are rebuilt only from a fresh pair of results, so their notices never
                // mix two loads.
                GenerateInsights();
            }
            catch (Exception ex)
            {
                // A stale failure is dropped just like a stale success; only the newest call may
                // show an error.
                if (version != LoadVersion) return;
                // Both reports are cleared so comparison chips and actions see no data; the export
                // and print buttons disable while Report is null.
                Report = null;
                PrevReport = null;
                LoadError = true;
                // Example: a 120-character message keeps its first 80 characters followed by "…";
                // a 30-character message is kept whole.
                LoadErrorMessage = ex.Message.Length > 80 ? ex.Message[..80] + "…" : ex.Message;
                // Cleared so no stale notice survives a failed load.
                Insights.Clear();
            }
            finally
            {
                // Only the newest call ends the loading state; an older call finishing late leaves
                // the spinner to the call that superseded it.
                if (version == LoadVersion)
                {
                    // Loading switching back to false is the tracked change that lets the new
                    // data, error text and insights reach the screen through ShouldRender.
                    Loading = false;
                    StateHasChanged();
                }
            }
        }

        /// <summary>
        /// One notice line: an emoji icon, the text, and a CSS colour value that RenderInsights
        /// passes in as the --insight-color custom property.
        /// </summary>
        private record InsightItem(string Icon, string Text, string Color);

        /// <summary>
        /// Replaced as a whole by GenerateInsights; its count is one of the values ShouldRender
        /// compares.
        /// </summary>
        private List<InsightItem> Insights = new();

        /// <summary>
        /// Builds candidate notices in a fixed order — peak hour, average-ticket change, YbAmount
        /// share, return-rate warning, member share — and keeps the first four. At most five can be
        /// added, so when all apply the member notice is the one dropped.
        /// </summary>
        private void GenerateInsights()
        {
            // Starts from an empty list every time, so repeated loads never accumulate notices.
            Insights.Clear();
            if (Report == null) return;

            // 高峰时段识别（7:00-22:00 业务时段）
            int peakHour = -1, peakSales = 0;
            // Strict greater-than keeps the earliest hour on ties: counts of 12 at 10:00 and at
            // 15:00 give peakHour 10 and the text "10:00-11:00". HourlyCount needs at least 23
            // entries because index 22 is read.
            for (int h = 7; h <= 22; h++)
            {
                if (Report.HourlyCount[h] > peakSales)
                {
                    peakSales = Report.HourlyCount[h];
                    peakHour = h;
                }
            }
            // peakHour stays -1 when every hour in the range has zero transactions, and then no
            // peak notice is added.
            if (peakHour >= 0 && peakSales > 0)
                Insights.Add(new InsightItem("🕐", $"高峰时段 {peakHour}:00-{peakHour + 1}:00，共 {peakSales} 笔交易", "var(--pos-accent-blue, #3b82f6)"));

            // 客单价环比
            if (PrevReport != null && PrevReport.AvgTicket > 0 && Report.AvgTicket > 0)
            {
                // Both averages are positive here, so the previous one is never a zero divisor.
                var delta = Report.AvgTicket - PrevReport.AvgTicket;
                // Example: 52.50 today against 50.00 yesterday gives delta 2.50 and 5, which
                // passes the threshold; 51.00 gives 2 and no notice. Abs drops the sign, and the
                // direction comes from delta separately.
                var deltaPct = Math.Abs(Math.Round(delta / PrevReport.AvgTicket * 100, 0));
                // Changes below 5% in either direction produce no notice.
                if (deltaPct >= 5)
                {
                    // Up uses the green accent and a rising chart icon, down the red accent and a
                    // falling one.
                    var direction = delta > 0 ? "↑" : "↓";
                    var color = delta > 0 ? "var(--pos-accent-green, #22c55e)" : "var(--pos-accent-red, #ef4444)";
                    Insights.Add(new InsightItem(delta > 0 ? "📈" : "📉", $"客单价较昨日{direction}{deltaPct}%（¥{Report.AvgTicket:N2} vs ¥{PrevReport.AvgTicket:N2}）", color));
                }
            }

            // 医保占比
            if (Report.SaleAmount > 0 && Report.YbAmount > 0)
            {
                // Example: YbAmount 300 of SaleAmount 1200 gives 25, shown as "医保交易占比 25%".
                var ybPct = Math.Round(Report.YbAmount / Report.SaleAmount * 100, 0);
                Insights.Add(new InsightItem("🏥", $"医保交易占比 {ybPct}%，金额 ¥{Report.YbAmount:N2}", "#f59e0b"));
            }

            // 退货率预警
            if (Report.ReturnRate > 3)
            {
                // This notice fires above 3%, while the return card in RenderSummaryCards switches
                // to its warning class only above 5%.
                Insights.Add(new InsightItem("⚠️", $"退货率 {Report.ReturnRate}%，高于 3% 预警线", "var(--pos-accent-red, #ef4444)"));
            }

            // 会员交易健康
            if (Report.MemberTxRate >= 50)
            {
                // MemberTxRate is already a percentage; 50 or more adds the notice.
                Insights.Add(new InsightItem("👤", $"会员交易占比 {Report.MemberTxRate}%，会员粘性良好", "var(--pos-accent-green, #22c55e)"));
            }

            // 快讯数量上限 4 条
            if (Insights.Count > 4)
                Insights = Insights.Take(4).ToList();
        }

        // ---- 增强 Features ---------------------------------------------

        /// <summary>
        /// 渲染 ↑x%/↓x% 环比变化 chip
        /// </summary>
        private RenderFragment DeltaChip(decimal current, decimal previous)
        {
            // The fragment runs during rendering, so it reads PrevReport at that moment. A missing
            // previous report, a zero previous value or an unchanged value renders nothing rather
            // than a 0% chip.
            return builder =>
            {
                if (PrevReport == null || previous == 0) return;
                // Example: current 1100 against previous 1000 gives delta 100, deltaPct 10, the
                // chip "↑10%" and the title "较前一天 +100.00 (10%)".
                var delta = current - previous;
                // The percentage is relative to the previous value and rounded to whole percent;
                // its sign is dropped and shown by the arrow instead.
                var deltaPct = Math.Abs(Math.Round(delta / previous * 100, 0));
                // Checked after the division, which is reached only with a nonzero previous value.
                if (delta == 0) return;
                // Example: 900 against 1000 gives "↓10%" with the title "-100.00 (10%)"; the minus
                // comes from the number format, since an explicit plus is added only for rises.
                var isUp = delta > 0;
                var cssClass = isUp ? "dr-delta-up" : "dr-delta-down";
                var arrow = isUp ? "↑" : "↓";
                // Sequence numbers restart at 0 because the fragment is rendered as its own region
                // when passed to AddContent.
                builder.OpenElement(0, "span");
                builder.AddAttribute(1, "class", $"dr-delta {cssClass}");
                builder.AddAttribute(2, "title", $"较前一天 {(isUp ? "+" : "")}{delta:N2} ({deltaPct}%)");
                builder.AddContent(3, $"{arrow}{deltaPct}%");
                builder.CloseElement();
            };
        }

        /// <summary>
        /// There is no lower limit; each click moves back one day and reloads.
        /// </summary>
        private async Task OnPrevDayClick()
        {
            // ReportDate is a tracked value, so the new date label redraws together with the
            // spinner.
            ReportDate = ReportDate.AddDays(-1);
            await LoadReport();
        }

        private async Task OnNextDayClick()
        {
            // Matches the button's disabled state so the date cannot move past today even if the
            // handler is invoked.
            if (!IsToday)
            {
                ReportDate = ReportDate.AddDays(1);
                await LoadReport();
            }
        }

        /// <summary>
        /// Example: today gives "(今日)", the day before gives "(昨日)", and any earlier day gives its
        /// abbreviated weekday name in the current culture.
        /// </summary>
        private string GetDayLabel()
        {
            if (IsToday) return "(今日)";
            if (ReportDate.Date == DateTime.Today.AddDays(-1)) return "(昨日)";
            // "ddd" is culture-dependent, so the label language follows the current culture rather
            // than the page text.
            return $"({ReportDate:ddd})";
        }

        /// <summary>
        /// forceLoad false keeps navigation inside the running app instead of reloading the page.
        /// </summary>
        private void OnBackClick() => Navigation.NavigateTo("/pos/main", forceLoad: false);

        /// <summary>
        /// Printing acts as a re-entry guard. It is set and a redraw requested before the bridge
        /// call so the button shows its spinner, and the finally block always clears it. The bridge
        /// result is discarded; only failures are reported, through the dismissible operation
        /// banner.
        /// </summary>
        private async Task OnPrintClick()
        {
            // Returns silently when there is nothing to print or a print is already running.
            if (Report == null || Printing) return;
            // Clearing the operation error here hides a banner left by an earlier print or export.
            Printing = true;
            OperationError = false;
            OperationErrorMessage = string.Empty;
            StateHasChanged();
            try
            {
                // Copies only the summary and payment fields the printout needs. Ranks are 1-based
                // positions in TopGoods, and an empty GoodName falls back to GoodCode, matching
                // what the top-goods list shows.
                var printInput = new PrintDailyReportInput
                {
                    ReportDate = Report.ReportDate,
                    SaleCount = Report.SaleCount,
                    SaleAmount = Report.SaleAmount,
                    ReturnCount = Report.ReturnCount,
                    ReturnAmount = Report.ReturnAmount,
                    NetAmount = Report.NetAmount,
                    DiscountAmount = Report.DiscountAmount,
                    AvgTicket = Report.AvgTicket,
                    CashAmount = Report.CashAmount,
                    ElecAmount = Report.ElecAmount,
                    YbAmount = Report.YbAmount,
                    MemberCardAmount = Report.MemberCardAmount,
                    BankCardAmount = Report.BankCardAmount,
                    TopGoods = Report.TopGoods.Select((g, i) => new PrintDailyTopGoodsItem
                    {
                        Rank = i + 1,
                        GoodName = string.IsNullOrEmpty(g.GoodName) ? g.GoodCode : g.GoodName,
                        Quantity = g.Quantity,
                        Amount = g.Amount
                    }).ToList()
                };
                // Awaited so the finally block clears Printing only after the client call has
                // completed or failed.
                await BridgeService.CallAsync<PrintDailyReportResult>(BridgeActions.PrintDailyReport, printInput);
            }
            catch (WebViewBridgeNotAvailableException)
            {
                // A missing bridge gets its own message saying printing must run in the client;
                // any other exception shows its message after "打印失败:".
                OperationError = true;
                OperationErrorMessage = "打印功能需在客户端执行";
            }
            catch (Exception ex)
            {
                OperationError = true;
                OperationErrorMessage = $"打印失败: {ex.Message}";
            }
            finally
            {
                // Runs on success and failure alike; Printing is tracked, so this redraw restores
                // the button and shows any banner.
                Printing = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Follows the same flow as OnPrintClick with its own Exporting guard, so a print and an
        /// export may run at the same time.
        /// </summary>
        private async Task OnExportClick()
        {
            // Returns silently when there is no report or an export is already running.
            if (Report == null || Exporting) return;
            Exporting = true;
            OperationError = false;
            OperationErrorMessage = string.Empty;
            StateHasChanged();
            try
            {
                // Carries more than the printout: gross profit, member counts, the hourly series
                // and the category breakdown. Top goods reuse PrintDailyTopGoodsItem with the same
                // ranking and name fallback as printing.
                var exportInput = new ExportDailyReportInput
                {
                    ReportDate = Report.ReportDate,
                    SaleCount = Report.SaleCount,
                    SaleAmount = Report.SaleAmount,
                    ReturnCount = Report.ReturnCount,
                    ReturnAmount = Report.ReturnAmount,
                    NetAmount = Report.NetAmount,
                    DiscountAmount = Report.DiscountAmount,
                    AvgTicket = Report.AvgTicket,
                    GrossProfit = Report.GrossProfit,
                    GrossProfitRate = Report.GrossProfitRate,
                    MemberTxCount = Report.MemberTxCount,
                    MemberTxRate = Report.MemberTxRate,
                    CashAmount = Report.CashAmount,
                    ElecAmount = Report.ElecAmount,
                    YbAmount = Report.YbAmount,
                    MemberCardAmount = Report.MemberCardAmount,
                    BankCardAmount = Report.BankCardAmount,
                    HourlySales = Report.HourlySales,
                    HourlyCount = Report.HourlyCount,
                    CategorySales = Report.CategorySales.Select(c => new ExportCategorySalesItem
                    {
                        CategoryName = c.CategoryName,
                        Amount = c.Amount,
                        Count = c.Count,
                        Pct = c.Pct
                    }).ToList(),
                    TopGoods = Report.TopGoods.Select((g, i) => new PrintDailyTopGoodsItem
                    {
                        Rank = i + 1,
                        GoodName = string.IsNullOrEmpty(g.GoodName) ? g.GoodCode : g.GoodName,
                        Quantity = g.Quantity,
                        Amount = g.Amount
                    }).ToList()
                };
                // The result is discarded; success leaves no message.
                await BridgeService.CallAsync<ExportDailyReportResult>(BridgeActions.ExportDailyReport, exportInput);
            }
            catch (WebViewBridgeNotAvailableException)
            {
                // A missing bridge gets its own message saying export must run in the client;
                // other failures show "导出失败:" plus the exception message.
                OperationError = true;
                OperationErrorMessage = "导出功能需在客户端执行";
            }
            catch (Exception ex)
            {
                OperationError = true;
                OperationErrorMessage = $"导出失败: {ex.Message}";
            }
            finally
            {
                // Always cleared so the export button becomes usable again.
                Exporting = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// One ring segment. Pct runs from 0 to 100 for the legend, and DashArray and DashOffset
        /// are ready-formatted SVG stroke values.
        /// </summary>
        private record DonutSlice(string Name, string Color, decimal Amount, double Pct, string DashArray, string DashOffset);

        /// <summary>
        /// Turns payment amounts into proportional arcs of a ring of radius 45. The total includes
        /// PointsAmount and only positive amounts become slices, so slice percentages can differ
        /// from the pay list, which divides by SaleAmount.
        /// </summary>
        private List<DonutSlice> GetDonutSlices()
        {
            // No report gives an empty list, which RenderDonutSection draws as a plain grey ring.
            if (Report == null)
                return new();

            // Sums all six payment kinds, including PointsAmount and BankCardAmount, which the pay
            // list shows only when positive.
            var total = Report.CashAmount + Report.ElecAmount + Report.YbAmount
                + Report.MemberCardAmount + Report.PointsAmount + Report.BankCardAmount;
            // A zero or negative total yields no slices, which also keeps the division below from
            // seeing a zero total.
            if (total <= 0)
                return new();

            // This order fixes which arc follows which around the ring and the order of the legend
            // entries.
            var slices = new List<(string Name, string Color, decimal Amount)>
            {
                ("现金", "#22c55e", Report.CashAmount),
                ("收款码", "#3b82f6", Report.ElecAmount),
                ("医保", "#f59e0b", Report.YbAmount),
                ("会员卡", "#a855f7", Report.MemberCardAmount),
                ("积分抵扣", "#ec4899", Report.PointsAmount),
                ("银行卡", "#64748b", Report.BankCardAmount),
            };

            // About 282.74, the stroke length of a circle with r = 45, matching the r attribute
            // written in RenderDonutSection; the two must change together or the arcs stop summing
            // to a full ring.
            const double circumference = 2 * Math.PI * 45;
            var result = new List<DonutSlice>();
            // Total stroke length already used by earlier slices; it places each new slice after
            // them.
            double accumulated = 0;

            foreach (var (name, color, amount) in slices)
            {
                // Zero or negative amounts get no slice and do not advance accumulated.
                if (amount <= 0) continue;
                // Example: cash 60 and ElecAmount 40 out of 100. Cash is 60% with dash "169.65
                // 113.10" and offset "70.69"; ElecAmount is 40% with dash 113.10 and offset
                // -169.65 + 70.69 = "-98.96", so it begins where cash ends.
                var pct = (double)(amount / total) * 100;
                var dashLen = pct / 100.0 * circumference;
                // Invariant culture keeps a dot as the decimal separator; a comma culture would
                // write numbers the SVG attributes cannot parse.
                var dashArray = $"{dashLen.ToString("F2", CultureInfo.InvariantCulture)} {(circumference - dashLen).ToString("F2", CultureInfo.InvariantCulture)}";
                // The quarter-circumference term shifts every slice by the same quarter turn from
                // the circle's default stroke start; subtracting accumulated places the slice
                // after the earlier ones.
                var dashOffset = (-accumulated + circumference * 0.25).ToString("F2", CultureInfo.InvariantCulture);
                result.Add(new DonutSlice(name, color, amount, pct, dashArray, dashOffset));
                // With all slices drawn, accumulated reaches the full circumference, give or take
                // rounding.
                accumulated += dashLen;
            }

            // Called twice per render by RenderDonutSection, so it has no side effects and depends
            // only on Report.
            return result;
        }

        /// <summary>
        /// Set only while a print bridge call runs; it disables the print button and swaps its icon
        /// for a spinner.
        /// </summary>
        private bool Printing = false;
        /// <summary>
        /// The export counterpart of Printing.
        /// </summary>
        private bool Exporting = false;
        /// <summary>
        /// Makes BuildRenderTree show the error panel instead of the body.
        /// </summary>
        private bool LoadError = false;
        /// <summary>
        /// Shows the dismissible banner above the report; the message text stays after dismissal
        /// but is no longer drawn.
        /// </summary>
        private bool OperationError = false;
        /// <summary>
        /// Filled by print or export failures; overwritten on the next attempt.
        /// </summary>
        private string OperationErrorMessage = string.Empty;

        /// <summary>
        /// Returns true only when one of eight tracked values differs from the snapshot
        /// OnAfterRender took after the previous render. Report, PrevReport and the message strings
        /// are not compared, so changes to them reach the screen only with a tracked change, as
        /// when Loading returns to false in LoadReport. New displayed state needs to be added here
        /// and in OnAfterRender to be redrawn reliably.
        /// </summary>
        protected override bool ShouldRender()
        {
            // Insights are compared by count only; a new list of the same length counts as
            // unchanged.
            if (Loading != PrevLoading || ReportDate != PrevDate
                || Printing != PrevPrinting || Exporting != PrevExporting
                || LoadError != PrevLoadError || Insights.Count != PrevInsightCount
                || vReportPosCode != PrevReportPosCode
                || OperationError != PrevOperationError)
                return true;

            return false;
        }

        /// <summary>
        /// Snapshots every tracked value after each render, including the first, so the next
        /// ShouldRender compares against what was actually drawn.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            // Each assignment pairs with one comparison in ShouldRender, and the two lists must
            // stay in step.
            PrevLoading = Loading;
            PrevDate = ReportDate;
            PrevPrinting = Printing;
            PrevExporting = Exporting;
            PrevLoadError = LoadError;
            PrevInsightCount = Insights.Count;
            PrevReportPosCode = vReportPosCode;
            PrevOperationError = OperationError;
        }

        // 上次渲染快照，用于 ShouldRender 判断
        private bool PrevLoading = true;
        /// <summary>
        /// Initial snapshot values mirror the initial field values; the first render happens
        /// regardless of ShouldRender.
        /// </summary>
        private DateTime PrevDate = DateTime.Today;
        private bool PrevPrinting = false;
        private bool PrevExporting = false;
        private bool PrevLoadError = false;
        private int PrevInsightCount = 0;
        /// <summary>
        /// Starts empty, so a bound terminal's PosId or "__none__" from OnInitializedAsync counts
        /// as a change.
        /// </summary>
        private string PrevReportPosCode = string.Empty;
        private bool PrevOperationError = false;
        /// <summary>
        /// Report for ReportDate; null before the first successful load and after a failed one, and
        /// the body is drawn only when it is set.
        /// </summary>
        private PosDailyReportDto? Report = null;
        /// <summary>
        /// Previous day's summary for DeltaChip and the average-ticket notice; null hides every
        /// comparison chip.
        /// </summary>
        private PosDailyReportDto? PrevReport = null;

        /// <summary>
        /// Clearing the flag is enough for ShouldRender to allow the redraw that removes the
        /// banner.
        /// </summary>
        private void DismissOperationError()
        {
            OperationError = false;
        }

        /// <summary>
        /// 渲染周趋势迷你 sparkline SVG
        /// </summary>
        private RenderFragment SparklineSvg(double[] values, string strokeColor)
        {
            // Example: values [10, 20, 30] give x = 1, 30, 59 and y = 17, 9, 1, so points reads
            // "1.0,17.0 30.0,9.0 59.0,1.0"; higher values sit nearer the top because SVG y grows
            // downward.
            return builder =>
            {
                // A null array, fewer than two values, or all zeros draws nothing, so a week
                // without sales shows no line.
                if (values == null || values.Length < 2 || values.All(v => v == 0))
                    return;
                // The range is taken over the array's own values, so each sparkline is scaled
                // independently of the others.
                var minV = values.Min();
                var maxV = values.Max();
                // Example: [5, 5] has range 0, replaced by 1, so both points get y 17 and the line
                // lies flat along the bottom.
                var range = maxV - minV;
                if (range < 0.01) range = 1; // 取值相同时给个默认
                // Drawing space is 60 by 18, matching the width, height and viewBox attributes
                // written below.
                var w = 60.0;
                var h = 18.0;
                var sb = new StringBuilder();
                for (int i = 0; i < values.Length; i++)
                {
                    // A one-unit margin on each side: the first point sits at x 1 and the last at
                    // x 59. w is a double, so the division is not truncated.
                    var x = 1 + (w - 2) * i / (values.Length - 1);
                    // The value is normalised to 0–1 and flipped, leaving a one-unit margin at top
                    // and bottom.
                    var y = 1 + (h - 2) * (1 - (values[i] - minV) / range);
                    // Points are space-separated "x,y" pairs, the format the polyline points
                    // attribute expects.
                    if (i > 0) sb.Append(' ');
                    sb.Append(x.ToString("F1", CultureInfo.InvariantCulture));
                    sb.Append(',');
                    sb.Append(y.ToString("F1", CultureInfo.InvariantCulture));
                }
                var pts = sb.ToString();
                // The svg and its children take numbers 0 to 17 inside the fragment's own region.
                builder.OpenElement(0, "svg");
                builder.AddAttribute(1, "class", "dr-sparkline");
                builder.AddAttribute(2, "viewBox", $"0 0 {w} {h}");
                builder.AddAttribute(3, "width", "60");
                builder.AddAttribute(4, "height", "18");
                builder.AddAttribute(5, "aria-hidden", "true");
                builder.OpenElement(6, "polyline");
                builder.AddAttribute(7, "points", pts);
                builder.AddAttribute(8, "fill", "none");
                builder.AddAttribute(9, "stroke", strokeColor);
                builder.AddAttribute(10, "stroke-width", "1.5");
                builder.AddAttribute(11, "stroke-linecap", "round");
                builder.AddAttribute(12, "stroke-linejoin", "round");
                builder.CloseElement(); // polyline
                // 在最后一个点加个圆点
                var lastX = 59;
                // The dot's x of 59 equals the last polyline point's x, 1 + 58, so the dot sits on
                // the line's end; its y repeats the same formula.
                var lastY = 1 + (h - 2) * (1 - (values[values.Length - 1] - minV) / range);
                builder.OpenElement(13, "circle");
                builder.AddAttribute(14, "cx", lastX.ToString("F1", CultureInfo.InvariantCulture));
                builder.AddAttribute(15, "cy", lastY.ToString("F1", CultureInfo.InvariantCulture));
                builder.AddAttribute(16, "r", "2");
                builder.AddAttribute(17, "fill", strokeColor);
                builder.CloseElement(); // circle
                builder.CloseElement(); // svg
            };
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The root element is always drawn, followed by the header and the operation banner. Then
        /// comes the spinner, the load-error panel or the report body, in that priority; with no
        /// load running, no error and no report, only the header shows. Each helper owns a fixed
        /// block of sequence numbers — header 5–101, banner 102–116, spinner 117, error 118–134,
        /// body 135–824 — and new elements need unused numbers because the diff pairs frames by
        /// them.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dr-wrapper");
            builder.AddAttribute(2, "role", "main");
            builder.AddAttribute(3, "aria-label", "日结日报");
            // The scope attribute is added by name only, which renders it without a value, as
            // scoped CSS expects.
            builder.AddAttribute(4, CssScope);

            RenderHeader(builder);
            // Rendered before the body, so a print or export failure appears above the report as
            // well as above the spinner or error panel.
            RenderOperationError(builder);

            if (Loading)
            {
                // Raw markup strings carry the scope attribute inline because they do not pass
                // through AddAttribute.
                builder.AddMarkupContent(117, "<div class=\"dr-loading\" b-gzv5kv4fxk><div class=\"dr-spinner\" b-gzv5kv4fxk></div>\n<span b-gzv5kv4fxk>加载中...</span></div>");
            }
            else if (LoadError)
            {
                RenderLoadError(builder);
            }
            else if (Report != null)
            {
                // The field is passed as a parameter so the body helpers read one non-null
                // reference throughout.
                RenderBody(builder, Report);
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Lays out the back button, title, date navigation, terminal filter, refresh, export and
        /// print. Refresh and the error panel's retry bind LoadReport directly, so they share its
        /// version check with date and filter changes.
        /// </summary>
        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "dr-header");
            builder.AddAttribute(7, "role", "banner");
            builder.AddAttribute(8, CssScope);

            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "class", "pos-btn pos-btn-ghost dr-back-btn");
            // Created with this as receiver, so the component re-renders after the handler; that
            // render still passes through ShouldRender.
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackClick));
            builder.AddAttribute(12, "aria-label", "返回收银主页 (Esc)");
            builder.AddAttribute(13, CssScope);
            builder.AddMarkupContent(14, "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-gzv5kv4fxk><polyline points=\"15 18 9 12 15 6\" b-gzv5kv4fxk></polyline></svg>\n返回\n");
            builder.AddMarkupContent(15, "<kbd class=\"pos-shortcut-hint\" aria-hidden=\"true\" b-gzv5kv4fxk>Esc</kbd>");
            builder.CloseElement();

            builder.AddMarkupContent(16, "\n");
            builder.AddMarkupContent(17, "<h2 class=\"dr-title\" b-gzv5kv4fxk><svg width=\"22\" height=\"22\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-blue)\" stroke-width=\"2\" aria-hidden=\"true\" b-gzv5kv4fxk><path d=\"M21 12V7H5a2 2 0 010-4h14v4\" b-gzv5kv4fxk></path>\n<path d=\"M3 5v14a2 2 0 002 2h16v-5\" b-gzv5kv4fxk></path>\n<path d=\"M18 12a2 2 0 00-2 2c0 1.1.9 2 2 2h4v-4h-4z\" b-gzv5kv4fxk></path></svg>\n日结日报\n</h2>\n");

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "dr-date-nav");
            builder.AddAttribute(20, CssScope);
            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "class", "dr-date-btn");
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPrevDayClick));
            builder.AddAttribute(24, "aria-label", "前一天");
            builder.AddAttribute(25, CssScope);
            builder.AddMarkupContent(26, "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" b-gzv5kv4fxk><polyline points=\"15 18 9 12 15 6\" b-gzv5kv4fxk></polyline></svg>");
            builder.CloseElement();
            builder.AddMarkupContent(27, "\n");
            builder.OpenElement(28, "span");
            builder.AddAttribute(29, "class", "dr-date-label");
            builder.AddAttribute(30, CssScope);
            // Shown in yyyy-MM-dd followed by the relative label from GetDayLabel.
            builder.AddContent(31, ReportDate.ToString("yyyy-MM-dd"));
            builder.AddContent(32, " ");
            builder.AddContent(33, GetDayLabel());
            builder.CloseElement();
            builder.AddMarkupContent(34, "\n");
            builder.OpenElement(35, "button");
            builder.AddAttribute(36, "class", "dr-date-btn");
            builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnNextDayClick));
            // Disabled on today's date; a false boolean attribute is omitted from the rendered
            // element.
            builder.AddAttribute(38, "disabled", IsToday);
            builder.AddAttribute(39, "aria-label", "后一天");
            builder.AddAttribute(40, CssScope);
            builder.AddMarkupContent(41, "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" b-gzv5kv4fxk><polyline points=\"9 6 15 12 9 18\" b-gzv5kv4fxk></polyline></svg>");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(42, "\n");
            builder.OpenElement(43, "select");
            // The current filter drives which option shows as selected. The select is disabled
            // while loading so the filter does not change in the middle of a load.
            builder.AddAttribute(44, "value", vReportPosCode);
            builder.AddAttribute(45, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnReportPosChanged));
            builder.AddAttribute(46, "disabled", Loading);
            builder.AddAttribute(47, "aria-label", "款台筛选");
            builder.AddAttribute(48, "style", "height:32px;border-radius:8px;border:1px solid var(--pos-border,#d0d5dd);background:var(--pos-card-bg,#fff);color:inherit;padding:0 10px;margin-left:8px;font-size:13px;cursor:pointer;");
            builder.AddAttribute(49, CssScope);
            builder.OpenElement(50, "option");
            // A value attribute with no content, so choosing this option sends the empty string
            // that OnReportPosChanged stores.
            builder.AddAttribute(51, "value");
            builder.AddAttribute(52, CssScope);
            builder.AddMarkupContent(53, "全店");
            builder.CloseElement();
            builder.AddMarkupContent(54, "\n");
            builder.OpenElement(55, "option");
            // Same sentinel that OnInitializedAsync assigns when no terminal is bound.
            builder.AddAttribute(56, "value", "__none__");
            builder.AddAttribute(57, CssScope);
            builder.AddMarkupContent(58, "无款台号");
            builder.CloseElement();
            // One option per loaded terminal, valued by PosId; the visible text is the PosId and
            // then the alias, or "号台" when the alias is empty. All options share sequence numbers
            // 59–64, which a loop may reuse.
            foreach (var terminal in PosTerminals)
            {
                builder.OpenElement(59, "option");
                builder.AddAttribute(60, "value", terminal.PosId);
                builder.AddAttribute(61, CssScope);
                builder.AddContent(62, terminal.PosId);
                builder.AddContent(63, " ");
                builder.AddContent(64, string.IsNullOrEmpty(terminal.Alias) ? "号台" : terminal.Alias);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.AddMarkupContent(65, "\n");
            builder.OpenElement(66, "button");
            builder.AddAttribute(67, "class", "dr-refresh-btn");
            // Calls LoadReport with the current date and filter; disabled while a load runs.
            builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadReport));
            builder.AddAttribute(69, "disabled", Loading);
            builder.AddAttribute(70, "aria-label", "刷新数据");
            builder.AddAttribute(71, CssScope);
            builder.OpenElement(72, "svg");
            // The dr-spin class animates the refresh icon only while Loading is true.
            builder.AddAttribute(73, "class", Loading ? "dr-spin" : "");
            builder.AddAttribute(74, "width", "18");
            builder.AddAttribute(75, "height", "18");
            builder.AddAttribute(76, "viewBox", "0 0 24 24");
            builder.AddAttribute(77, "fill", "none");
            builder.AddAttribute(78, "stroke", "currentColor");
            builder.AddAttribute(79, "stroke-width", "2");
            builder.AddAttribute(80, CssScope);
            builder.AddMarkupContent(81, "<polyline points=\"23 4 23 10 17 10\" b-gzv5kv4fxk></polyline>\n<path d=\"M20.49 15a9 9 0 11-2.12-9.36L23 10\" b-gzv5kv4fxk></path>");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(82, "\n");
            builder.OpenElement(83, "button");
            builder.AddAttribute(84, "class", "dr-export-btn");
            builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnExportClick));
            // Disabled while loading, with no report, or during an export; OnExportClick checks
            // the last two again.
            builder.AddAttribute(86, "disabled", Loading || Report == null || Exporting);
            builder.AddAttribute(87, "aria-label", "导出Excel");
            builder.AddAttribute(88, CssScope);
            // The spinner replaces the icon only for the duration of the export call.
            if (Exporting)
                builder.AddMarkupContent(89, "<div class=\"dr-spinner\" style=\"width:16px;height:16px;border-width:2px;\" b-gzv5kv4fxk></div>");
            else
                builder.AddMarkupContent(90, "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" b-gzv5kv4fxk><path d=\"M21 15v4a2 2 0 01-2 2H5a2 2 0 01-2-2v-4\" b-gzv5kv4fxk></path><polyline points=\"7 10 12 15 17 10\" b-gzv5kv4fxk></polyline><line x1=\"12\" y1=\"15\" x2=\"12\" y2=\"3\" b-gzv5kv4fxk></line></svg>");
            builder.AddMarkupContent(91, "<span b-gzv5kv4fxk>导出</span>");
            builder.CloseElement();

            builder.AddMarkupContent(92, "\n");
            builder.OpenElement(93, "button");
            builder.AddAttribute(94, "class", "dr-print-btn");
            builder.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPrintClick));
            // Same conditions as the export button, with Printing in place of Exporting.
            builder.AddAttribute(96, "disabled", Loading || Report == null || Printing);
            builder.AddAttribute(97, "aria-label", "打印日结报表");
            builder.AddAttribute(98, CssScope);
            if (Printing)
                builder.AddMarkupContent(99, "<div class=\"dr-spinner\" style=\"width:16px;height:16px;border-width:2px;\" b-gzv5kv4fxk></div>");
            else
                builder.AddMarkupContent(100, "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" b-gzv5kv4fxk><polyline points=\"6 9 6 2 18 2 18 9\" b-gzv5kv4fxk></polyline>\n<path d=\"M6 18H4a2 2 0 01-2-2v-5a2 2 0 012-2h16a2 2 0 012 2v5a2 2 0 01-2 2h-2\" b-gzv5kv4fxk></path>\n<rect x=\"6\" y=\"14\" width=\"12\" height=\"8\" b-gzv5kv4fxk></rect></svg>");
            builder.AddMarkupContent(101, "<span b-gzv5kv4fxk>打印</span>");
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Draws nothing unless OperationError is set; the close button calls
        /// DismissOperationError.
        /// </summary>
        private void RenderOperationError(RenderTreeBuilder builder)
        {
            // The message is not checked; a set flag with an empty message still shows the banner.
            if (!OperationError) return;

            builder.OpenElement(102, "div");
            builder.AddAttribute(103, "class", "dr-op-error");
            builder.AddAttribute(104, "role", "alert");
            builder.AddAttribute(105, CssScope);
            builder.AddMarkupContent(106, "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-gzv5kv4fxk><circle cx=\"12\" cy=\"12\" r=\"10\" b-gzv5kv4fxk></circle><line x1=\"12\" y1=\"8\" x2=\"12\" y2=\"12\" b-gzv5kv4fxk></line><line x1=\"12\" y1=\"16\" x2=\"12.01\" y2=\"16\" b-gzv5kv4fxk></line></svg>\n");
            builder.OpenElement(107, "span");
            builder.AddAttribute(108, CssScope);
            builder.AddContent(109, OperationErrorMessage);
            builder.CloseElement();
            builder.AddMarkupContent(110, "\n");
            builder.OpenElement(111, "button");
            builder.AddAttribute(112, "class", "dr-op-error-close");
            // The close button only hides the banner; it does not retry the failed action.
            builder.AddAttribute(113, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DismissOperationError));
            builder.AddAttribute(114, "aria-label", "关闭提示");
            builder.AddAttribute(115, CssScope);
            builder.AddContent(116, "×");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Drawn only when the latest load failed; the retry button reloads with the same date and
        /// filter.
        /// </summary>
        private void RenderLoadError(RenderTreeBuilder builder)
        {
            builder.OpenElement(118, "div");
            builder.AddAttribute(119, "class", "dr-error");
            builder.AddAttribute(120, "role", "alert");
            builder.AddAttribute(121, CssScope);
            builder.AddMarkupContent(122, "<svg width=\"40\" height=\"40\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-red, #ef4444)\" stroke-width=\"1.5\" b-gzv5kv4fxk><circle cx=\"12\" cy=\"12\" r=\"10\" b-gzv5kv4fxk></circle>\n<line x1=\"12\" y1=\"8\" x2=\"12\" y2=\"12\" b-gzv5kv4fxk></line>\n<line x1=\"12\" y1=\"16\" x2=\"12.01\" y2=\"16\" b-gzv5kv4fxk></line></svg>\n");
            builder.AddMarkupContent(123, "<span class=\"dr-error-title\" b-gzv5kv4fxk>数据加载失败</span>\n");
            builder.OpenElement(124, "span");
            builder.AddAttribute(125, "class", "dr-error-msg");
            builder.AddAttribute(126, CssScope);
            builder.AddContent(127, LoadErrorMessage);
            builder.CloseElement();
            builder.AddMarkupContent(128, "\n");
            builder.OpenElement(129, "button");
            builder.AddAttribute(130, "class", "pos-btn pos-btn-primary");
            builder.AddAttribute(131, "style", "margin-top: 12px; min-width: 120px;");
            // Retrying bumps LoadVersion like any other load.
            builder.AddAttribute(132, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadReport));
            builder.AddAttribute(133, CssScope);
            builder.AddMarkupContent(134, "\n重新加载\n");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Arranges the report in two columns: payments list, donut, hourly heatmap and categories
        /// on the left; the Yb section, top goods, weekly summary and trace upload on the right.
        /// Several sections return early when their data is empty and leave no element.
        /// </summary>
        private void RenderBody(RenderTreeBuilder builder, PosDailyReportDto report)
        {
            builder.OpenElement(135, "div");
            builder.AddAttribute(136, "class", "dr-body");
            builder.AddAttribute(137, CssScope);

            // Insights come before the summary cards and are omitted entirely when the list is
            // empty.
            RenderInsights(builder);
            RenderSummaryCards(builder, report);

            builder.AddMarkupContent(280, "\n\n");
            builder.OpenElement(281, "div");
            builder.AddAttribute(282, "class", "dr-two-col");
            builder.AddAttribute(283, CssScope);

            builder.OpenElement(284, "div");
            builder.AddAttribute(285, "class", "dr-col-left");
            builder.AddAttribute(286, CssScope);
            RenderPaySection(builder, report);
            RenderDonutSection(builder, report);
            RenderHourlySection(builder, report);
            RenderCategorySection(builder, report);
            builder.CloseElement();

            builder.AddMarkupContent(576, "\n\n");
            builder.OpenElement(577, "div");
            builder.AddAttribute(578, "class", "dr-col-right");
            builder.AddAttribute(579, CssScope);
            RenderYbSection(builder, report);
            RenderTopGoodsSection(builder, report);
            RenderWeeklySection(builder, report);
            RenderTraceSection(builder, report);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Nothing is drawn for an empty list. Each notice's colour goes into the --insight-color
        /// custom property for the stylesheet to use, and all notices share sequence numbers
        /// 143–155.
        /// </summary>
        private void RenderInsights(RenderTreeBuilder builder)
        {
            if (Insights.Count == 0) return;

            builder.OpenElement(138, "div");
            builder.AddAttribute(139, "class", "dr-insights");
            builder.AddAttribute(140, "role", "region");
            builder.AddAttribute(141, "aria-label", "今日快讯");
            builder.AddAttribute(142, CssScope);
            foreach (var insight in Insights)
            {
                builder.OpenElement(143, "div");
                builder.AddAttribute(144, "class", "dr-insight-item");
                // The colour string is inserted into the style value as given; every colour
                // GenerateInsights adds is a literal.
                builder.AddAttribute(145, "style", "--insight-color: " + insight.Color + ";");
                builder.AddAttribute(146, CssScope);
                builder.OpenElement(147, "span");
                builder.AddAttribute(148, "class", "dr-insight-icon");
                builder.AddAttribute(149, CssScope);
                builder.AddContent(150, insight.Icon);
                builder.CloseElement();
                builder.AddMarkupContent(151, "\n");
                builder.OpenElement(152, "span");
                builder.AddAttribute(153, "class", "dr-insight-text");
                builder.AddAttribute(154, CssScope);
                builder.AddContent(155, insight.Text);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Draws eight cards. Five carry comparison chips; a missing previous value becomes 0,
        /// which makes DeltaChip draw nothing. The net amount and sale count cards also carry
        /// sparklines built from the weekly series.
        /// </summary>
        private void RenderSummaryCards(RenderTreeBuilder builder, PosDailyReportDto report)
        {
            builder.OpenElement(156, "div");
            builder.AddAttribute(157, "class", "dr-summary-cards");
            builder.AddAttribute(158, "role", "region");
            builder.AddAttribute(159, "aria-label", "营业汇总");
            builder.AddAttribute(160, CssScope);

            // 净营业额
            builder.OpenElement(161, "div");
            builder.AddAttribute(162, "class", "dr-card dr-card-primary");
            builder.AddAttribute(163, CssScope);
            builder.AddMarkupContent(164, "<span class=\"dr-card-label\" b-gzv5kv4fxk>净营业额</span>\n");
            builder.OpenElement(165, "span");
            builder.AddAttribute(166, "class", "dr-card-value");
            builder.AddAttribute(167, CssScope);
            builder.AddMarkupContent(168, "¥");
            builder.AddContent(169, report.NetAmount.ToString("N2"));
            builder.CloseElement();
            builder.AddMarkupContent(170, "\n");
            builder.OpenElement(171, "div");
            builder.AddAttribute(172, "class", "dr-card-bottom");
            builder.AddAttribute(173, CssScope);
            // The weekly amounts are converted to double because SparklineSvg works in doubles.
            builder.AddContent(174, DeltaChip(report.NetAmount, PrevReport?.NetAmount ?? 0));
            builder.AddMarkupContent(175, "\n");
            builder.AddContent(176, SparklineSvg(report.WeeklyNetAmounts.Select(v => (double)v).ToArray(), "var(--pos-accent-blue, #3b82f6)"));
            builder.CloseElement();
            builder.CloseElement();

            // 销售笔数
            builder.AddMarkupContent(177, "\n");
            builder.OpenElement(178, "div");
            builder.AddAttribute(179, "class", "dr-card");
            builder.AddAttribute(180, CssScope);
            builder.AddMarkupContent(181, "<span class=\"dr-card-label\" b-gzv5kv4fxk>销售笔数</span>\n");
            builder.OpenElement(182, "span");
            builder.AddAttribute(183, "class", "dr-card-value");
            builder.AddAttribute(184, CssScope);
            builder.AddContent(185, report.SaleCount);
            builder.CloseElement();
            builder.AddMarkupContent(186, "\n");
            builder.OpenElement(187, "div");
            builder.AddAttribute(188, "class", "dr-card-bottom");
            builder.AddAttribute(189, CssScope);
            // The counts pass through the same decimal comparison as amounts, e.g. 55 against 50
            // gives "↑10%".
            builder.AddContent(190, DeltaChip(report.SaleCount, PrevReport?.SaleCount ?? 0));
            builder.AddMarkupContent(191, "\n");
            builder.AddContent(192, SparklineSvg(report.WeeklySaleCounts.Select(v => (double)v).ToArray(), "var(--pos-accent-green, #22c55e)"));
            builder.CloseElement();
            builder.CloseElement();

            // 销售总额
            builder.AddMarkupContent(193, "\n");
            builder.OpenElement(194, "div");
            builder.AddAttribute(195, "class", "dr-card");
            builder.AddAttribute(196, CssScope);
            builder.AddMarkupContent(197, "<span class=\"dr-card-label\" b-gzv5kv4fxk>销售总额</span>\n");
            builder.OpenElement(198, "span");
            builder.AddAttribute(199, "class", "dr-card-value");
            builder.AddAttribute(200, CssScope);
            builder.AddMarkupContent(201, "¥");
            builder.AddContent(202, report.SaleAmount.ToString("N2"));
            builder.CloseElement();
            builder.AddMarkupContent(203, "\n");
            builder.AddContent(204, DeltaChip(report.SaleAmount, PrevReport?.SaleAmount ?? 0));
            builder.CloseElement();

            // 客单价
            builder.AddMarkupContent(205, "\n");
            builder.OpenElement(206, "div");
            builder.AddAttribute(207, "class", "dr-card");
            builder.AddAttribute(208, CssScope);
            builder.AddMarkupContent(209, "<span class=\"dr-card-label\" b-gzv5kv4fxk>客单价</span>\n");
            builder.OpenElement(210, "span");
            builder.AddAttribute(211, "class", "dr-card-value");
            builder.AddAttribute(212, CssScope);
            builder.AddMarkupContent(213, "¥");
            builder.AddContent(214, report.AvgTicket.ToString("N2"));
            builder.CloseElement();
            builder.AddMarkupContent(215, "\n");
            builder.AddContent(216, DeltaChip(report.AvgTicket, PrevReport?.AvgTicket ?? 0));
            builder.CloseElement();

            // 退货
            builder.AddMarkupContent(217, "\n");
            builder.OpenElement(218, "div");
            builder.AddAttribute(219, "class", "dr-card dr-card-warn");
            builder.AddAttribute(220, CssScope);
            builder.AddMarkupContent(221, "<span class=\"dr-card-label\" b-gzv5kv4fxk>退货</span>\n");
            builder.OpenElement(222, "span");
            builder.AddAttribute(223, "class", "dr-card-value");
            builder.AddAttribute(224, CssScope);
            builder.AddContent(225, report.ReturnCount);
            builder.AddMarkupContent(226, " 笔 / ¥");
            builder.AddContent(227, report.ReturnAmount.ToString("N2"));
            builder.CloseElement();
            // The return rate line appears only when positive and switches to the warning class
            // above 5.
            if (report.ReturnRate > 0)
            {
                builder.OpenElement(228, "span");
                builder.AddAttribute(229, "class", "dr-card-sub " + (report.ReturnRate > 5 ? "dr-sub-warn" : ""));
                builder.AddAttribute(230, CssScope);
                builder.AddMarkupContent(231, "退货率 ");
                builder.AddContent(232, report.ReturnRate);
                builder.AddContent(233, "%");
                builder.CloseElement();
            }
            builder.CloseElement();

            // 估算毛利
            builder.AddMarkupContent(234, "\n");
            builder.OpenElement(235, "div");
            builder.AddAttribute(236, "class", "dr-card dr-card-profit");
            builder.AddAttribute(237, CssScope);
            builder.AddMarkupContent(238, "<span class=\"dr-card-label\" b-gzv5kv4fxk>估算毛利</span>\n");
            builder.OpenElement(239, "span");
            builder.AddAttribute(240, "class", "dr-card-value");
            builder.AddAttribute(241, CssScope);
            builder.AddMarkupContent(242, "¥");
            builder.AddContent(243, report.GrossProfit.ToString("N2"));
            builder.CloseElement();
            builder.AddMarkupContent(244, "\n");
            builder.OpenElement(245, "span");
            builder.AddAttribute(246, "class", "dr-card-sub");
            builder.AddAttribute(247, CssScope);
            builder.AddMarkupContent(248, "毛利率 ");
            // Gross profit and its rate come precomputed in the report; no comparison chip is
            // drawn for them.
            builder.AddContent(249, report.GrossProfitRate);
            builder.AddContent(250, "%");
            builder.CloseElement();
            builder.CloseElement();

            // 优惠总额
            builder.AddMarkupContent(251, "\n");
            builder.OpenElement(252, "div");
            builder.AddAttribute(253, "class", "dr-card");
            builder.AddAttribute(254, CssScope);
            builder.AddMarkupContent(255, "<span class=\"dr-card-label\" b-gzv5kv4fxk>优惠总额</span>\n");
            builder.OpenElement(256, "span");
            builder.AddAttribute(257, "class", "dr-card-value");
            builder.AddAttribute(258, CssScope);
            builder.AddMarkupContent(259, "¥");
            builder.AddContent(260, report.DiscountAmount.ToString("N2"));
            builder.CloseElement();
            builder.CloseElement();

            // 会员交易
            builder.AddMarkupContent(261, "\n");
            builder.OpenElement(262, "div");
            builder.AddAttribute(263, "class", "dr-card");
            builder.AddAttribute(264, CssScope);
            builder.AddMarkupContent(265, "<span class=\"dr-card-label\" b-gzv5kv4fxk>会员交易</span>\n");
            builder.OpenElement(266, "span");
            builder.AddAttribute(267, "class", "dr-card-value");
            builder.AddAttribute(268, CssScope);
            builder.AddContent(269, report.MemberTxCount);
            builder.AddMarkupContent(270, " 笔");
            builder.CloseElement();
            builder.AddMarkupContent(271, "\n");
            builder.OpenElement(272, "span");
            builder.AddAttribute(273, "class", "dr-card-sub");
            builder.AddAttribute(274, CssScope);
            builder.AddMarkupContent(275, "占比 ");
            builder.AddContent(276, report.MemberTxRate);
            builder.AddContent(277, "%");
            builder.CloseElement();
            builder.AddMarkupContent(278, "\n");
            builder.AddContent(279, DeltaChip(report.MemberTxCount, PrevReport?.MemberTxCount ?? 0));
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Lists each payment kind with its share of SaleAmount. The cash, ElecAmount, Yb and
        /// member card rows always appear; points and bank card only when positive. Each
        /// RenderPayRow call uses 24 sequence numbers from its start, so the starts 296, 321, 346,
        /// 371, 395 and 419 leave room before the next number used.
        /// </summary>
        private void RenderPaySection(RenderTreeBuilder builder, PosDailyReportDto report)
        {
            builder.OpenElement(287, "div");
            builder.AddAttribute(288, "class", "dr-section");
            builder.AddAttribute(289, "role", "region");
            builder.AddAttribute(290, "aria-label", "支付方式分布");
            builder.AddAttribute(291, CssScope);
            builder.AddMarkupContent(292, "<h3 class=\"dr-section-title\" b-gzv5kv4fxk>支付方式</h3>\n");
            builder.OpenElement(293, "div");
            builder.AddAttribute(294, "class", "dr-pay-list");
            builder.AddAttribute(295, CssScope);

            // Example: CashAmount 300 with SaleAmount 1200 gives a bar width of "25.0%" and the
            // label 25%. With SaleAmount 0 the rows divide by 1, so the percentage equals the
            // amount times 100.
            var payTotal = report.SaleAmount > 0 ? report.SaleAmount : 1;
            RenderPayRow(builder, 296, "现金", "var(--pos-success)", report.CashAmount, payTotal);
            builder.AddMarkupContent(320, "\n");
            RenderPayRow(builder, 321, "收款码", "var(--pos-info)", report.ElecAmount, payTotal);
            builder.AddMarkupContent(345, "\n");
            RenderPayRow(builder, 346, "医保", "var(--pos-accent-orange, #f59e0b)", report.YbAmount, payTotal);
            builder.AddMarkupContent(370, "\n");
            RenderPayRow(builder, 371, "会员卡", "var(--pos-accent-purple, #a855f7)", report.MemberCardAmount, payTotal);
            if (report.PointsAmount > 0)
                RenderPayRow(builder, 395, "积分抵扣", "var(--pos-accent-pink, #ec4899)", report.PointsAmount, payTotal);
            if (report.BankCardAmount > 0)
                RenderPayRow(builder, 419, "银行卡", "var(--pos-text-secondary, #64748b)", report.BankCardAmount, payTotal);

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Static helper that draws one payment row from a base sequence number, using seq through
        /// seq + 23, so callers must space their calls at least 24 apart. The name and colour go
        /// into raw markup without encoding, and every caller passes fixed literals.
        /// </summary>
        private static void RenderPayRow(RenderTreeBuilder builder, int seq, string name, string color, decimal amount, decimal total)
        {
            builder.OpenElement(seq, "div");
            builder.AddAttribute(seq + 1, "class", "dr-pay-row");
            builder.AddAttribute(seq + 2, CssScope);
            // The colour is inserted into an inline style in the raw markup; callers pass CSS
            // colour values or var() expressions.
            builder.AddMarkupContent(seq + 3, $"<span class=\"dr-pay-dot\" style=\"background: {color}\" b-gzv5kv4fxk></span>\n");
            builder.AddMarkupContent(seq + 4, $"<span class=\"dr-pay-name\" b-gzv5kv4fxk>{name}</span>\n");
            builder.OpenElement(seq + 5, "span");
            builder.AddAttribute(seq + 6, "class", "dr-pay-amount");
            builder.AddAttribute(seq + 7, CssScope);
            builder.AddMarkupContent(seq + 8, "¥");
            // The amount is shown with two decimals and group separators in the current culture.
            builder.AddContent(seq + 9, amount.ToString("N2"));
            builder.CloseElement();
            builder.AddMarkupContent(seq + 10, "\n");
            builder.OpenElement(seq + 11, "div");
            builder.AddAttribute(seq + 12, "class", "dr-pay-bar");
            builder.AddAttribute(seq + 13, CssScope);
            builder.OpenElement(seq + 14, "div");
            builder.AddAttribute(seq + 15, "class", "dr-pay-bar-fill");
            // The same ratio drives the bar width with one decimal and the label below with none.
            builder.AddAttribute(seq + 16, "style", "width: " + (amount / total * 100).ToString("F1") + "%; background: " + color);
            builder.AddAttribute(seq + 17, CssScope);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(seq + 18, "\n");
            builder.OpenElement(seq + 19, "span");
            builder.AddAttribute(seq + 20, "class", "dr-pay-pct");
            builder.AddAttribute(seq + 21, CssScope);
            builder.AddContent(seq + 22, (amount / total * 100).ToString("F0"));
            builder.AddContent(seq + 23, "%");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Draws the payment ring and its legend. GetDonutSlices is called once for the arcs and
        /// again for the legend; both calls give the same list from the same Report. The centre
        /// text shows NetAmount rounded to whole units, while the arcs are shares of the summed
        /// payment amounts.
        /// </summary>
        private void RenderDonutSection(RenderTreeBuilder builder, PosDailyReportDto report)
        {
            builder.AddMarkupContent(443, "\n\n");
            builder.OpenElement(444, "div");
            builder.AddAttribute(445, "class", "dr-section");
            builder.AddAttribute(446, "role", "region");
            builder.AddAttribute(447, "aria-label", "支付方式占比图");
            builder.AddAttribute(448, CssScope);
            builder.AddMarkupContent(449, "<h3 class=\"dr-section-title\" b-gzv5kv4fxk>支付构成</h3>\n");
            builder.OpenElement(450, "div");
            builder.AddAttribute(451, "class", "dr-donut-wrapper");
            builder.AddAttribute(452, CssScope);

            builder.OpenElement(453, "svg");
            builder.AddAttribute(454, "class", "dr-donut-svg");
            builder.AddAttribute(455, "viewBox", "0 0 120 120");
            builder.AddAttribute(456, "aria-hidden", "true");
            builder.AddAttribute(457, CssScope);
            // Every slice circle shares one geometry and differs only in colour and dash values,
            // so the arcs stack into one ring.
            var slices = GetDonutSlices();
            foreach (var slice in slices)
            {
                builder.OpenElement(458, "circle");
                builder.AddAttribute(459, "cx", "60");
                builder.AddAttribute(460, "cy", "60");
                builder.AddAttribute(461, "r", "45");
                builder.AddAttribute(462, "fill", "none");
                builder.AddAttribute(463, "stroke", slice.Color);
                builder.AddAttribute(464, "stroke-width", "18");
                builder.AddAttribute(465, "stroke-dasharray", slice.DashArray);
                builder.AddAttribute(466, "stroke-dashoffset", slice.DashOffset);
                builder.AddAttribute(467, "stroke-linecap", "butt");
                builder.AddAttribute(468, "class", "dr-donut-slice");
                builder.AddAttribute(469, CssScope);
                builder.CloseElement();
            }
            // With no slices, a single grey ring of the same size fills the space.
            if (slices.Count == 0)
            {
                builder.AddMarkupContent(470, "<circle cx=\"60\" cy=\"60\" r=\"45\" fill=\"none\" stroke=\"var(--pos-border, #e2e8f0)\" stroke-width=\"18\" b-gzv5kv4fxk></circle>");
            }
            builder.OpenElement(471, "text");
            builder.AddAttribute(472, "x", "60");
            builder.AddAttribute(473, "y", "56");
            builder.AddAttribute(474, "text-anchor", "middle");
            builder.AddAttribute(475, "class", "dr-donut-center-amount");
            builder.AddAttribute(476, "fill", "var(--pos-text, #1e293b)");
            builder.AddAttribute(477, CssScope);
            builder.AddMarkupContent(478, "¥");
            // "N0" rounds to whole units for the centre label.
            builder.AddContent(479, report.NetAmount.ToString("N0"));
            builder.CloseElement();
            builder.AddMarkupContent(480, "\n");
            builder.AddMarkupContent(481, "<text x=\"60\" y=\"72\" text-anchor=\"middle\" class=\"dr-donut-center-label\" fill=\"var(--pos-text-muted, #64748b)\" b-gzv5kv4fxk>净营业额</text>");
            builder.CloseElement();

            builder.AddMarkupContent(482, "\n");
            builder.OpenElement(483, "div");
            builder.AddAttribute(484, "class", "dr-donut-legend");
            builder.AddAttribute(485, CssScope);
            // The legend lists only the slices drawn, in the same order, with percentages rounded
            // to whole numbers.
            foreach (var slice in GetDonutSlices())
            {
                builder.OpenElement(486, "div");
                builder.AddAttribute(487, "class", "dr-donut-legend-item");
                builder.AddAttribute(488, CssScope);
                builder.OpenElement(489, "span");
                builder.AddAttribute(490, "class", "dr-donut-legend-dot");
                builder.AddAttribute(491, "style", "background: " + slice.Color);
                builder.AddAttribute(492, CssScope);
                builder.CloseElement();
                builder.AddMarkupContent(493, "\n");
                builder.OpenElement(494, "span");
                builder.AddAttribute(495, "class", "dr-donut-legend-name");
                builder.AddAttribute(496, CssScope);
                builder.AddContent(497, slice.Name);
                builder.CloseElement();
                builder.AddMarkupContent(498, "\n");
                builder.OpenElement(499, "span");
                builder.AddAttribute(500, "class", "dr-donut-legend-pct");
                builder.AddAttribute(501, CssScope);
                builder.AddContent(502, slice.Pct.ToString("F0"));
                builder.AddContent(503, "%");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Colours each hour from 7 to 22 by its sales relative to the day's largest hourly sales.
        /// HourlySales must be non-empty for Max and have at least 23 entries; the maximum is taken
        /// over all its entries, so hours outside the shown range can set it.
        /// </summary>
        private void RenderHourlySection(RenderTreeBuilder builder, PosDailyReportDto report)
        {
            builder.AddMarkupContent(504, "\n\n");
            builder.OpenElement(505, "div");
            builder.AddAttribute(506, "class", "dr-section");
            builder.AddAttribute(507, "role", "region");
            builder.AddAttribute(508, "aria-label", "时段销售分布");
            builder.AddAttribute(509, CssScope);
            builder.AddMarkupContent(510, "<h3 class=\"dr-section-title\" b-gzv5kv4fxk>时段分布</h3>\n");
            builder.OpenElement(511, "div");
            builder.AddAttribute(512, "class", "dr-hourly-heatmap");
            builder.AddAttribute(513, CssScope);

            var maxHourly = report.HourlySales.Max();
            // Sixteen cells, one per hour from 7 to 22, all sharing sequence numbers 514–526.
            for (int hour = 7; hour <= 22; hour++)
            {
                // Example: a maximum of 1000 and an hour with 350 gives 0.35 and heat-2; 800 gives
                // exactly 0.8, which is not below 0.8, so heat-5. A zero hour or a zero maximum
                // gives heat-0.
                var ratio = maxHourly > 0 ? (double)report.HourlySales[hour] / (double)maxHourly : 0;
                var heat = ratio == 0 ? "heat-0"
                    : ratio < 0.2 ? "heat-1"
                    : ratio < 0.4 ? "heat-2"
                    : ratio < 0.6 ? "heat-3"
                    : ratio < 0.8 ? "heat-4"
                    : "heat-5";
                builder.OpenElement(514, "div");
                builder.AddAttribute(515, "class", "dr-hour-cell " + heat);
                // The tooltip shows the transaction count and the sales rounded to whole units.
                builder.AddAttribute(516, "title", $"{hour}:00 — {report.HourlyCount[hour]}笔 / ¥{report.HourlySales[hour].ToString("N0")}");
                builder.AddAttribute(517, CssScope);
                builder.OpenElement(518, "span");
                builder.AddAttribute(519, "class", "dr-hour-label");
                builder.AddAttribute(520, CssScope);
                builder.AddContent(521, hour);
                builder.CloseElement();
                builder.AddMarkupContent(522, "\n");
                builder.OpenElement(523, "span");
                builder.AddAttribute(524, "class", "dr-hour-count");
                builder.AddAttribute(525, CssScope);
                builder.AddContent(526, report.HourlyCount[hour]);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.AddMarkupContent(527, "\n");
            builder.AddMarkupContent(528, "<div class=\"dr-heatmap-legend\" b-gzv5kv4fxk><span class=\"dr-legend-label\" b-gzv5kv4fxk>低</span>\n<span class=\"dr-legend-cell heat-0\" b-gzv5kv4fxk></span>\n<span class=\"dr-legend-cell heat-1\" b-gzv5kv4fxk></span>\n<span class=\"dr-legend-cell heat-2\" b-gzv5kv4fxk></span>\n<span class=\"dr-legend-cell heat-3\" b-gzv5kv4fxk></span>\n<span class=\"dr-legend-cell heat-4\" b-gzv5kv4fxk></span>\n<span class=\"dr-legend-cell heat-5\" b-gzv5kv4fxk></span>\n<span class=\"dr-legend-label\" b-gzv5kv4fxk>高</span></div>");
            builder.CloseElement();
        }

        /// <summary>
        /// Skipped entirely when there are no categories. Each category's Pct sets the bar width
        /// and the label, and its Color is used for both the dot and the bar.
        /// </summary>
        private void RenderCategorySection(RenderTreeBuilder builder, PosDailyReportDto report)
        {
            if (report.CategorySales.Count == 0) return;

            builder.OpenElement(529, "div");
            builder.AddAttribute(530, "class", "dr-section");
            builder.AddAttribute(531, "role", "region");
            builder.AddAttribute(532, "aria-label", "类别销售分布");
            builder.AddAttribute(533, CssScope);
            builder.AddMarkupContent(534, "<h3 class=\"dr-section-title\" b-gzv5kv4fxk>类别分析</h3>\n");
            builder.OpenElement(535, "div");
            builder.AddAttribute(536, "class", "dr-category-list");
            builder.AddAttribute(537, CssScope);
            foreach (var category in report.CategorySales)
            {
                builder.OpenElement(538, "div");
                builder.AddAttribute(539, "class", "dr-category-row");
                builder.AddAttribute(540, CssScope);
                builder.OpenElement(541, "span");
                builder.AddAttribute(542, "class", "dr-category-dot");
                builder.AddAttribute(543, "style", "background: " + category.Color);
                builder.AddAttribute(544, CssScope);
                builder.CloseElement();
                builder.AddMarkupContent(545, "\n");
                builder.OpenElement(546, "span");
                builder.AddAttribute(547, "class", "dr-category-name");
                builder.AddAttribute(548, CssScope);
                builder.AddContent(549, category.CategoryName);
                builder.CloseElement();
                builder.AddMarkupContent(550, "\n");
                builder.OpenElement(551, "span");
                builder.AddAttribute(552, "class", "dr-category-count");
                builder.AddAttribute(553, CssScope);
                builder.AddContent(554, category.Count);
                builder.AddMarkupContent(555, " 笔");
                builder.CloseElement();
                builder.AddMarkupContent(556, "\n");
                builder.OpenElement(557, "div");
                builder.AddAttribute(558, "class", "dr-category-bar");
                builder.AddAttribute(559, CssScope);
                builder.OpenElement(560, "div");
                builder.AddAttribute(561, "class", "dr-category-bar-fill");
                // Pct is used as given, so the bars assume the report supplies percentages on a
                // 0–100 scale.
                builder.AddAttribute(562, "style", "width: " + category.Pct.ToString("F1") + "%; background: " + category.Color);
                builder.AddAttribute(563, CssScope);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(564, "\n");
                builder.OpenElement(565, "span");
                builder.AddAttribute(566, "class", "dr-category-pct");
                builder.AddAttribute(567, CssScope);
                builder.AddContent(568, category.Pct.ToString("F0"));
                builder.AddContent(569, "%");
                builder.CloseElement();
                builder.AddMarkupContent(570, "\n");
                builder.OpenElement(571, "span");
                builder.AddAttribute(572, "class", "dr-category-amount");
                builder.AddAttribute(573, CssScope);
                builder.AddMarkupContent(574, "¥");
                builder.AddContent(575, category.Amount.ToString("N0"));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Shown when YbAmount or YbCount is positive, with three figures: income, refund and net.
        /// Count labels appear only when their count is positive.
        /// </summary>
        private void RenderYbSection(RenderTreeBuilder builder, PosDailyReportDto report)
        {
            if (!(report.YbAmount > 0 || report.YbCount > 0)) return;

            builder.OpenElement(580, "div");
            builder.AddAttribute(581, "class", "dr-section dr-yb-section");
            builder.AddAttribute(582, "role", "region");
            builder.AddAttribute(583, "aria-label", "医保结算汇总");
            builder.AddAttribute(584, CssScope);
            builder.AddMarkupContent(585, "<h3 class=\"dr-section-title\" b-gzv5kv4fxk><svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-orange, #f59e0b)\" stroke-width=\"2\" style=\"vertical-align: -2px; margin-right: 4px;\" b-gzv5kv4fxk><path d=\"M22 12h-4l-3 9L9 3l-3 9H2\" b-gzv5kv4fxk></path></svg>\n医保结算\n</h3>\n");
            builder.OpenElement(586, "div");
            builder.AddAttribute(587, "class", "dr-yb-grid");
            builder.AddAttribute(588, CssScope);

            // 收入
            builder.OpenElement(589, "div");
            builder.AddAttribute(590, "class", "dr-yb-stat");
            builder.AddAttribute(591, CssScope);
            builder.OpenElement(592, "span");
            builder.AddAttribute(593, "class", "dr-yb-num dr-yb-income");
            builder.AddAttribute(594, CssScope);
            builder.AddMarkupContent(595, "¥");
            builder.AddContent(596, report.YbAmount.ToString("N2"));
            builder.CloseElement();
            builder.AddMarkupContent(597, "\n");
            builder.AddMarkupContent(598, "<span class=\"dr-yb-label\" b-gzv5kv4fxk>收入</span>");
            if (report.YbCount > 0)
            {
                builder.OpenElement(599, "span");
                builder.AddAttribute(600, "class", "dr-yb-count");
                builder.AddAttribute(601, CssScope);
                builder.AddContent(602, report.YbCount);
                builder.AddMarkupContent(603, " 笔");
                builder.CloseElement();
            }
            builder.CloseElement();

            // 退费
            builder.AddMarkupContent(604, "\n");
            builder.OpenElement(605, "div");
            builder.AddAttribute(606, "class", "dr-yb-stat");
            builder.AddAttribute(607, CssScope);
            builder.OpenElement(608, "span");
            builder.AddAttribute(609, "class", "dr-yb-num dr-yb-refund");
            builder.AddAttribute(610, CssScope);
            builder.AddMarkupContent(611, "¥");
            builder.AddContent(612, report.YbRefundAmount.ToString("N2"));
            builder.CloseElement();
            builder.AddMarkupContent(613, "\n");
            builder.AddMarkupContent(614, "<span class=\"dr-yb-label\" b-gzv5kv4fxk>退费</span>");
            if (report.YbRefundCount > 0)
            {
                builder.OpenElement(615, "span");
                builder.AddAttribute(616, "class", "dr-yb-count");
                builder.AddAttribute(617, CssScope);
                builder.AddContent(618, report.YbRefundCount);
                builder.AddMarkupContent(619, " 笔");
                builder.CloseElement();
            }
            builder.CloseElement();

            // 净额
            builder.AddMarkupContent(620, "\n");
            builder.OpenElement(621, "div");
            builder.AddAttribute(622, "class", "dr-yb-stat");
            builder.AddAttribute(623, CssScope);
            // Example: YbAmount 500 and YbRefundAmount 80 give a net of 420.00.
            var ybNet = report.YbAmount - report.YbRefundAmount;
            builder.OpenElement(624, "span");
            builder.AddAttribute(625, "class", "dr-yb-num dr-yb-net");
            builder.AddAttribute(626, CssScope);
            builder.AddMarkupContent(627, "¥");
            builder.AddContent(628, ybNet.ToString("N2"));
            builder.CloseElement();
            builder.AddMarkupContent(629, "\n");
            builder.AddMarkupContent(630, "<span class=\"dr-yb-label\" b-gzv5kv4fxk>净额</span>");
            builder.CloseElement();

            builder.CloseElement();

            // The share hint needs a positive SaleAmount as its divisor; without one it is not
            // drawn.
            if (report.SaleAmount > 0)
            {
                builder.OpenElement(631, "div");
                builder.AddAttribute(632, "class", "dr-yb-hint");
                builder.AddAttribute(633, CssScope);
                builder.AddMarkupContent(634, "<svg width=\"12\" height=\"12\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" b-gzv5kv4fxk><circle cx=\"12\" cy=\"12\" r=\"10\" b-gzv5kv4fxk></circle><path d=\"M12 16v-4\" b-gzv5kv4fxk></path><path d=\"M12 8h.01\" b-gzv5kv4fxk></path></svg>\n医保占总营业额 ");
                // Example: YbAmount 300 of SaleAmount 1200 shows "25".
                builder.AddContent(635, (report.YbAmount / report.SaleAmount * 100).ToString("F0"));
                builder.AddMarkupContent(636, "%，请及时核对医保对账\n");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Lists the report's top goods in the order supplied, or an empty-state message when there
        /// are none.
        /// </summary>
        private void RenderTopGoodsSection(RenderTreeBuilder builder, PosDailyReportDto report)
        {
            builder.OpenElement(637, "div");
            builder.AddAttribute(638, "class", "dr-section");
            builder.AddAttribute(639, "role", "region");
            builder.AddAttribute(640, "aria-label", "商品销售排行");
            builder.AddAttribute(641, CssScope);
            builder.AddMarkupContent(642, "<h3 class=\"dr-section-title\" b-gzv5kv4fxk>商品销售排行 TOP10</h3>");
            if (report.TopGoods.Count == 0)
            {
                builder.AddMarkupContent(643, "<div class=\"dr-empty\" b-gzv5kv4fxk>暂无销售数据</div>");
            }
            else
            {
                builder.OpenElement(644, "div");
                builder.AddAttribute(645, "class", "dr-top-list");
                builder.AddAttribute(646, CssScope);
                // The position in the list is the rank, so the report's ordering decides the
                // numbers shown.
                for (int i = 0; i < report.TopGoods.Count; i++)
                {
                    var goods = report.TopGoods[i];
                    // Only the first three rows get medal classes; later rows get none.
                    var rankClass = i switch
                    {
                        0 => "rank-gold",
                        1 => "rank-silver",
                        2 => "rank-bronze",
                        _ => ""
                    };
                    builder.OpenElement(647, "div");
                    builder.AddAttribute(648, "class", "dr-top-item");
                    builder.AddAttribute(649, CssScope);
                    // Keys rows by GoodCode so the diff follows each item when the order changes;
                    // Blazor rejects duplicate keys among siblings, so codes need to be distinct
                    // within the list.
                    builder.SetKey(goods.GoodCode);
                    builder.OpenElement(650, "span");
                    builder.AddAttribute(651, "class", "dr-rank " + rankClass);
                    builder.AddAttribute(652, CssScope);
                    builder.AddContent(653, i + 1);
                    builder.CloseElement();
                    builder.AddMarkupContent(654, "\n");
                    builder.OpenElement(655, "div");
                    builder.AddAttribute(656, "class", "dr-top-info");
                    builder.AddAttribute(657, CssScope);
                    builder.OpenElement(658, "span");
                    builder.AddAttribute(659, "class", "dr-top-name");
                    builder.AddAttribute(660, "title", goods.GoodName);
                    builder.AddAttribute(661, CssScope);
                    // Falls back to GoodCode when GoodName is empty, the same rule print and
                    // export use.
                    builder.AddContent(662, string.IsNullOrEmpty(goods.GoodName) ? goods.GoodCode : goods.GoodName);
                    builder.CloseElement();
                    builder.AddMarkupContent(663, "\n");
                    builder.OpenElement(664, "span");
                    builder.AddAttribute(665, "class", "dr-top-spec");
                    builder.AddAttribute(666, CssScope);
                    // Spec is shown as given, without a fallback.
                    builder.AddContent(667, goods.Spec);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(668, "\n");
                    builder.OpenElement(669, "div");
                    builder.AddAttribute(670, "class", "dr-top-nums");
                    builder.AddAttribute(671, CssScope);
                    builder.OpenElement(672, "span");
                    builder.AddAttribute(673, "class", "dr-top-qty");
                    builder.AddAttribute(674, CssScope);
                    builder.AddContent(675, goods.Quantity);
                    builder.AddMarkupContent(676, " 件");
                    builder.CloseElement();
                    builder.AddMarkupContent(677, "\n");
                    builder.OpenElement(678, "span");
                    builder.AddAttribute(679, "class", "dr-top-amt");
                    builder.AddAttribute(680, CssScope);
                    builder.AddMarkupContent(681, "¥");
                    builder.AddContent(682, goods.Amount.ToString("N2"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Hidden when WeeklyActiveDays is zero or less. The totals and averages come precomputed
        /// in the report; this code adds only the seven day bars.
        /// </summary>
        private void RenderWeeklySection(RenderTreeBuilder builder, PosDailyReportDto report)
        {
            if (report.WeeklyActiveDays <= 0) return;

            builder.OpenElement(683, "div");
            builder.AddAttribute(684, "class", "dr-section dr-weekly-section");
            builder.AddAttribute(685, "role", "region");
            builder.AddAttribute(686, "aria-label", "本周汇总");
            builder.AddAttribute(687, CssScope);
            builder.AddMarkupContent(688, "<h3 class=\"dr-section-title\" b-gzv5kv4fxk><svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" style=\"vertical-align: -2px; margin-right: 4px;\" b-gzv5kv4fxk><rect x=\"3\" y=\"4\" width=\"18\" height=\"18\" rx=\"2\" ry=\"2\" b-gzv5kv4fxk></rect><line x1=\"16\" y1=\"2\" x2=\"16\" y2=\"6\" b-gzv5kv4fxk></line><line x1=\"8\" y1=\"2\" x2=\"8\" y2=\"6\" b-gzv5kv4fxk></line><line x1=\"3\" y1=\"10\" x2=\"21\" y2=\"10\" b-gzv5kv4fxk></line></svg>\n近7天汇总\n</h3>\n");

            builder.OpenElement(689, "div");
            builder.AddAttribute(690, "class", "dr-weekly-grid");
            builder.AddAttribute(691, CssScope);

            builder.OpenElement(692, "div");
            builder.AddAttribute(693, "class", "dr-weekly-card");
            builder.AddAttribute(694, CssScope);
            builder.AddMarkupContent(695, "<span class=\"dr-weekly-label\" b-gzv5kv4fxk>累计净营业额</span>\n");
            builder.OpenElement(696, "span");
            builder.AddAttribute(697, "class", "dr-weekly-value");
            builder.AddAttribute(698, CssScope);
            builder.AddMarkupContent(699, "¥");
            builder.AddContent(700, report.WeeklyTotalNet.ToString("N2"));
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(701, "\n");
            builder.OpenElement(702, "div");
            builder.AddAttribute(703, "class", "dr-weekly-card");
            builder.AddAttribute(704, CssScope);
            builder.AddMarkupContent(705, "<span class=\"dr-weekly-label\" b-gzv5kv4fxk>累计笔数</span>\n");
            builder.OpenElement(706, "span");
            builder.AddAttribute(707, "class", "dr-weekly-value");
            builder.AddAttribute(708, CssScope);
            builder.AddContent(709, report.WeeklyTotalSaleCount);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(710, "\n");
            builder.OpenElement(711, "div");
            builder.AddAttribute(712, "class", "dr-weekly-card");
            builder.AddAttribute(713, CssScope);
            builder.AddMarkupContent(714, "<span class=\"dr-weekly-label\" b-gzv5kv4fxk>日均净营业额</span>\n");
            builder.OpenElement(715, "span");
            builder.AddAttribute(716, "class", "dr-weekly-value");
            builder.AddAttribute(717, CssScope);
            builder.AddMarkupContent(718, "¥");
            builder.AddContent(719, report.WeeklyDailyAvgNet.ToString("N2"));
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(720, "\n");
            builder.OpenElement(721, "div");
            builder.AddAttribute(722, "class", "dr-weekly-card");
            builder.AddAttribute(723, CssScope);
            builder.AddMarkupContent(724, "<span class=\"dr-weekly-label\" b-gzv5kv4fxk>日均客单价</span>\n");
            builder.OpenElement(725, "span");
            builder.AddAttribute(726, "class", "dr-weekly-value");
            builder.AddAttribute(727, CssScope);
            builder.AddMarkupContent(728, "¥");
            builder.AddContent(729, report.WeeklyAvgTicket.ToString("N2"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // The best-day line appears only when the report supplies a label.
            if (!string.IsNullOrEmpty(report.WeeklyBestDayLabel))
            {
                builder.OpenElement(730, "div");
                builder.AddAttribute(731, "class", "dr-weekly-best");
                builder.AddAttribute(732, CssScope);
                builder.AddMarkupContent(733, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" b-gzv5kv4fxk><polygon points=\"12 2 15.09 8.26 22 9.27 17 14.14 18.18 21.02 12 17.77 5.82 21.02 7 14.14 2 9.27 8.91 8.26 12 2\" b-gzv5kv4fxk></polygon></svg>\n");
                builder.OpenElement(734, "span");
                builder.AddAttribute(735, CssScope);
                builder.AddMarkupContent(736, "最佳: ");
                builder.AddContent(737, report.WeeklyBestDayLabel);
                builder.AddMarkupContent(738, " ¥");
                builder.AddContent(739, report.WeeklyBestDayAmount.ToString("N2"));
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(740, "div");
            builder.AddAttribute(741, "class", "dr-weekly-bars");
            builder.AddAttribute(742, CssScope);
            // WeeklyNetAmounts needs seven entries. Index 0 is six days before ReportDate and
            // index 6 is ReportDate itself.
            var maxWeekly = report.WeeklyNetAmounts.Max();
            var dayNames = new[] { "日", "一", "二", "三", "四", "五", "六" };
            // The bars end on the viewed day rather than on today, so they follow the date
            // navigation.
            var weekStart = ReportDate.AddDays(-6);
            for (int day = 0; day < 7; day++)
            {
                var date = weekStart.AddDays(day);
                var amount = report.WeeklyNetAmounts[day];
                // Example: a maximum of 2000 and a day with 500 gives "height: 25%"; a
                // non-positive maximum gives 0% for every bar.
                var height = maxWeekly > 0 ? (double)(amount / maxWeekly) * 100 : 0;
                // True only for the last bar, which gets the highlight class.
                var isReportDay = date.Date == ReportDate.Date;
                builder.OpenElement(743, "div");
                builder.AddAttribute(744, "class", "dr-bar-col " + (isReportDay ? "dr-bar-today" : ""));
                builder.AddAttribute(745, "title", date.ToString("MM-dd") + " ¥" + amount.ToString("N0"));
                builder.AddAttribute(746, CssScope);
                builder.OpenElement(747, "div");
                builder.AddAttribute(748, "class", "dr-bar-fill");
                builder.AddAttribute(749, "style", "height: " + height.ToString("F0") + "%");
                builder.AddAttribute(750, CssScope);
                builder.CloseElement();
                builder.AddMarkupContent(751, "\n");
                builder.OpenElement(752, "span");
                builder.AddAttribute(753, "class", "dr-bar-label");
                builder.AddAttribute(754, CssScope);
                // DayOfWeek numbers Sunday as 0, which matches the first entry, "日".
                builder.AddContent(755, dayNames[(int)date.DayOfWeek]);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Hidden when the total is zero or less. It shows total, success and pending counts, adds
        /// failed only when positive, notes return uploads only when positive, and ends with a
        /// success-rate bar.
        /// </summary>
        private void RenderTraceSection(RenderTreeBuilder builder, PosDailyReportDto report)
        {
            if (report.TraceUploadTotal <= 0) return;

            builder.OpenElement(756, "div");
            builder.AddAttribute(757, "class", "dr-section dr-trace-section");
            builder.AddAttribute(758, "role", "region");
            builder.AddAttribute(759, "aria-label", "追溯码上报统计");
            builder.AddAttribute(760, CssScope);
            builder.AddMarkupContent(761, "<h3 class=\"dr-section-title\" b-gzv5kv4fxk><svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" style=\"vertical-align: -2px; margin-right: 4px;\" b-gzv5kv4fxk><path d=\"M12 22s8-4 8-10V5l-8-3-8 3v7c0 6 8 10 8 10z\" b-gzv5kv4fxk></path></svg>\n追溯码上报\n</h3>\n");

            builder.OpenElement(762, "div");
            builder.AddAttribute(763, "class", "dr-trace-grid");
            builder.AddAttribute(764, CssScope);

            builder.OpenElement(765, "div");
            builder.AddAttribute(766, "class", "dr-trace-stat");
            builder.AddAttribute(767, CssScope);
            builder.OpenElement(768, "span");
            builder.AddAttribute(769, "class", "dr-trace-num dr-trace-total");
            builder.AddAttribute(770, CssScope);
            builder.AddContent(771, report.TraceUploadTotal);
            builder.CloseElement();
            builder.AddMarkupContent(772, "\n");
            builder.AddMarkupContent(773, "<span class=\"dr-trace-label\" b-gzv5kv4fxk>总计</span>");
            builder.CloseElement();

            builder.AddMarkupContent(774, "\n");
            builder.OpenElement(775, "div");
            builder.AddAttribute(776, "class", "dr-trace-stat");
            builder.AddAttribute(777, CssScope);
            builder.OpenElement(778, "span");
            builder.AddAttribute(779, "class", "dr-trace-num dr-trace-ok");
            builder.AddAttribute(780, CssScope);
            builder.AddContent(781, report.TraceUploadSuccess);
            builder.CloseElement();
            builder.AddMarkupContent(782, "\n");
            builder.AddMarkupContent(783, "<span class=\"dr-trace-label\" b-gzv5kv4fxk>已上报</span>");
            builder.CloseElement();

            builder.AddMarkupContent(784, "\n");
            builder.OpenElement(785, "div");
            builder.AddAttribute(786, "class", "dr-trace-stat");
            builder.AddAttribute(787, CssScope);
            builder.OpenElement(788, "span");
            builder.AddAttribute(789, "class", "dr-trace-num dr-trace-wait");
            builder.AddAttribute(790, CssScope);
            builder.AddContent(791, report.TraceUploadPending);
            builder.CloseElement();
            builder.AddMarkupContent(792, "\n");
            builder.AddMarkupContent(793, "<span class=\"dr-trace-label\" b-gzv5kv4fxk>待处理</span>");
            builder.CloseElement();

            // The failed figure joins the same grid only when there are failures.
            if (report.TraceUploadFailed > 0)
            {
                builder.OpenElement(794, "div");
                builder.AddAttribute(795, "class", "dr-trace-stat");
                builder.AddAttribute(796, CssScope);
                builder.OpenElement(797, "span");
                builder.AddAttribute(798, "class", "dr-trace-num dr-trace-fail");
                builder.AddAttribute(799, CssScope);
                builder.AddContent(800, report.TraceUploadFailed);
                builder.CloseElement();
                builder.AddMarkupContent(801, "\n");
                builder.AddMarkupContent(802, "<span class=\"dr-trace-label\" b-gzv5kv4fxk>失败</span>");
                builder.CloseElement();
            }
            builder.CloseElement();

            if (report.TraceReturnUploadCount > 0)
            {
                builder.OpenElement(803, "div");
                builder.AddAttribute(804, "class", "dr-trace-return-note");
                builder.AddAttribute(805, CssScope);
                builder.AddMarkupContent(806, "\n含退货上报 ");
                builder.AddContent(807, report.TraceReturnUploadCount);
                builder.AddMarkupContent(808, " 条\n");
                builder.CloseElement();
            }

            // Example: 45 of 50 gives 90, which gets the plain class; 38 of 50 gives 76 and the
            // warning class; 50 of 50 gives 100 and the ok class. Rounding is to whole percent.
            var uploadRate = report.TraceUploadTotal > 0
                ? Math.Round((decimal)report.TraceUploadSuccess / report.TraceUploadTotal * 100, 0)
                : 0m;
            builder.OpenElement(809, "div");
            builder.AddAttribute(810, "class", "dr-trace-bar-wrapper");
            builder.AddAttribute(811, CssScope);
            builder.OpenElement(812, "div");
            builder.AddAttribute(813, "class", "dr-trace-bar");
            builder.AddAttribute(814, CssScope);
            builder.OpenElement(815, "div");
            builder.AddAttribute(816, "class", "dr-trace-bar-fill");
            // The rounded rate is used directly as the bar width in percent.
            builder.AddAttribute(817, "style", "width: " + uploadRate.ToString() + "%");
            builder.AddAttribute(818, CssScope);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(819, "\n");
            builder.OpenElement(820, "span");
            // Three bands: 100 or more, 80 up to 100, and below 80.
            builder.AddAttribute(821, "class", "dr-trace-rate " + (uploadRate >= 100 ? "dr-trace-rate-ok" : uploadRate >= 80 ? "" : "dr-trace-rate-warn"));
            builder.AddAttribute(822, CssScope);
            builder.AddContent(823, uploadRate);
            builder.AddMarkupContent(824, "% 上报率\n");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
