/*
 * Holds the injected services, the filter and paging state for each tab, the view-model row types
 * and the data loaders of the YB settlement center page. Each loader follows the same pattern: set
 * a loading flag, render once, run a synchronous DAL query through Task.Run, store the result,
 * then clear the flag and render again in finally. Any exception is shown through Message.Error
 * and is not rethrown. Bill detail fetches every matching row and pages in memory, while
 * settlement pages on the server and gets the total back. On first initialization only the
 * reconciliation tab is queried.
 */
using AntDesign;
using AntDesign.TableModels;
using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.YiBao;
using Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary
{
    public partial class YbSettlementCenterPage : ComponentBase
    {
        [Inject] private IJSRuntime JsRuntime { get; set; } = default!;
        [Inject] private IMedicalSiService Si { get; set; } = default!;
        [Inject] private YbReconSessionDal ReconSessionDal { get; set; } = default!;
        [Inject] private YbBillLogDal BillLogDal { get; set; } = default!;
        [Inject] private YbReconciliationDal ReconDal { get; set; } = default!;
        [Inject] private Jalvanor.Erp.Models.Common.Interfaces.ISystemContext SystemContext { get; set; } = default!;
        [Inject] private Jalvanor.Erp.Models.Common.Interfaces.ICurrentUser CurrentUser { get; set; } = default!;
        [Inject] private ModalService ModalService { get; set; } = default!;
        [Inject] private AppMessageService Message { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;

        /// <summary>
        /// The page starts on the reconciliation tab, which matches the single query
        /// OnInitializedAsync runs.
        /// </summary>
        private string ActiveTab = "reconciliation";

        /// <summary>
        /// Null becomes an empty string before encoding, so the result is never null; for example
        /// "a&lt;b" becomes "a&amp;lt;b".
        /// </summary>
        internal static string Esc(string? s) => WebUtility.HtmlEncode(s ?? string.Empty);

        /// <summary>
        /// Builds one label/value line of a comparison block as raw HTML. border adds a dashed top
        /// separator, and highlight colors the value blue instead of dark grey. label and val are
        /// inserted exactly as given, so text that comes from data needs Esc first.
        /// </summary>
        internal static string CmpRow(string label, string val, bool highlight, bool border)
            => $"<div style='display:flex;justify-content:space-between;align-items:center;padding:9px 2px;{(border ? "border-top:1px dashed #ececec;" : "")}'>" +
               $"<span style='color:#8c8c8c;'>{label}</span>" +
               $"<span style='font-weight:600;font-size:14px;{(highlight ? "color:#1677ff;" : "color:#262626;")}'>{val}</span></div>";

        /// <summary>
        /// Holds one line of the reconciliation summary, with the local totals and, once fetched,
        /// the center's totals beside them. It also carries the row's bill logs, the detail
        /// comparison and per-row loading flags.
        /// </summary>
        public class ReconRowVm
        {
            public string ClrType { get; set; } = "";
            public string ClrTypeName { get; set; } = "";
            public string Insutype { get; set; } = "";
            public string InsutypeName { get; set; } = "";
            public string SetlOptins { get; set; } = "";
            public int FixmedinsSetlCnt { get; set; }
            public decimal MedfeeSumamt { get; set; }
            public decimal FundPaySumamt { get; set; }
            public decimal AcctPay { get; set; }
            public decimal CashPayamt { get; set; }
            public bool CenterLoaded { get; set; }
            public int CenterCnt { get; set; }
            public decimal CenterMedfeeSumamt { get; set; }
            public decimal CenterFundPaySumamt { get; set; }
            public decimal CenterAcctPay { get; set; }
            public decimal CenterCashPayamt { get; set; }
            /// <summary>
            /// Each difference is local minus center and stays 0 until CenterLoaded is set, so an
            /// unfetched center side never shows the whole local amount as a gap. For example, a
            /// local 1200.50 against a center 1200.00 gives DiffMedfee 0.50. Cash has no difference
            /// property.
            /// </summary>
            public decimal DiffMedfee => CenterLoaded ? MedfeeSumamt - CenterMedfeeSumamt : 0;
            public decimal DiffFund => CenterLoaded ? FundPaySumamt - CenterFundPaySumamt : 0;
            public decimal DiffAcct => CenterLoaded ? AcctPay - CenterAcctPay : 0;
            public int DiffCnt => CenterLoaded ? FixmedinsSetlCnt - CenterCnt : 0;
            public int ProofedCount { get; set; }
            public bool AlreadyProofed { get; set; }
            public string? StmtRslt { get; set; }
            public string StmtRsltDscr { get; set; } = "";
            public List<YbBillLogEntity> BillLogs { get; set; } = new();
            public List<ReconDetailVm> DetailCompare { get; set; } = new();
            public bool DetailLoaded { get; set; }
            public bool RowTotalLoading { get; set; }
            public bool RowDetailLoading { get; set; }
        }

        /// <summary>
        /// Holds one settlement in a row's detail comparison, with its local amounts and whether
        /// each side has it.
        /// </summary>
        public class ReconDetailVm
        {
            public int RefdSetlFlag { get; set; }
            public bool Selected { get; set; }
            public bool HasLocal { get; set; }
            public decimal LocalMedfee { get; set; }
            public decimal LocalFund { get; set; }
            public decimal LocalAcct { get; set; }
            public decimal LocalCash { get; set; }
            public bool HasCenter { get; set; }
            public int MatchState { get; set; }
            /// <summary>
            /// The three text properties map MatchState the same way: 1 is balanced (green), 2 is
            /// an amount mismatch (red), 0 means the center lacks it (orange) and 9 means the local
            /// side lacks it (purple). Any other value gives an empty result, the unknown label and
            /// the default color.
            /// </summary>
            public string ResultText => MatchState switch { 1 => "平", 2 => "不平", 0 => "医保无", 9 => "本地无", _ => "" };
            public string MatchText => MatchState switch { 1 => "对平", 2 => "金额不符", 0 => "医保未收到", 9 => "医保多出", _ => "未知" };
            public string MatchColor => MatchState switch { 1 => "green", 2 => "red", 0 => "orange", 9 => "purple", _ => "default" };
            public string SetlId { get; set; } = "";
            public string MdtrtId { get; set; } = "";
            public string PsnNo { get; set; } = "";
            public string PsnName { get; set; } = "";
            public string LocalId { get; set; } = "";
            public string MedinsSetlId { get; set; } = "";
            public string StmtRslt { get; set; } = "";
            public string Memo { get; set; } = "";
        }

        /// <summary>
        /// Holds one pending-settlement line per clearing type and settlement month, with its
        /// person-time count and amounts.
        /// </summary>
        public class YbPendingSettleRow
        {
            public string ClrType { get; set; } = "";
            public string ClrTypeName { get; set; } = "";
            public string Setlym { get; set; } = "";
            public int Psntime { get; set; }
            public decimal MedfeeSumamt { get; set; }
            public decimal FundAppySum { get; set; }
            public decimal AcctPay { get; set; }
            public decimal CashPayamt { get; set; }
        }

        /// <summary>
        /// The reconciliation filter runs from the start of this month to the end of today. All
        /// three grouping switches start on, so the summary is split by clearing type, insurance
        /// type and settlement area together.
        /// </summary>
        private string ReconBatchNo = "";
        private System.DateTime? ReconStartDate = DateInitService.GetMonthStart();
        private System.DateTime? ReconEndDate = DateInitService.GetTodayEnd();
        private bool GroupByClrType = true;
        private bool GroupByInsutype = true;
        private bool GroupBySetlOptins = true;
        private List<ReconRowVm> ReconSummaryData = new();
        private List<YbBillLogEntity> DataList = new();

        private System.DateTime? PendingStartDate = DateInitService.GetMonthStart();
        private System.DateTime? PendingEndDate = DateInitService.GetTodayEnd();
        private List<YbPendingSettleRow> PendingTableData = new();
        private List<YbPendingSettleRow> PendingSelectedRows = new();

        /// <summary>
        /// Taken from local time when the component is created, as a six-digit year and month.
        /// </summary>
        private string CheckYearMonth = System.DateTime.Now.ToString("yyyyMM");
        private string CheckClrType = "";
        private List<YbCheckResultRow> CheckTableData = new();
        /// <summary>
        /// Every field is a string, so amounts here are kept as text and are not parsed.
        /// </summary>
        public class YbCheckResultRow
        {
            public string ClrType { get; set; } = "";
            public string Setlym { get; set; } = "";
            public string FundAppySum { get; set; } = "";
            public string FixmedinsSetlCnt { get; set; } = "";
            public string MedfeeSumamt { get; set; } = "";
            public string FundPaySumamt { get; set; } = "";
            public string AcctPay { get; set; } = "";
            public string CashPayamt { get; set; } = "";
            public string CheckResult { get; set; } = "";
            public string Remark { get; set; } = "";
        }

        private System.DateTime? CompletedStartDate = DateInitService.GetMonthStart();
        private System.DateTime? CompletedEndDate = DateInitService.GetTodayEnd();
        private string CompletedInsutype = "";
        private string CompletedLocationType = "local";
        /// <summary>
        /// Every pager starts at page 1 with the shared default size and a zero total until its
        /// first load.
        /// </summary>
        private PagerInfo CompletedPagerInfo = new() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };
        private List<YbBillLogEntity> CompletedTableData = new();
        private List<YbBillLogEntity> CompletedSelectedRows = new();
        private List<YbBillLogEntity> CompletedAllData = new();

        private System.DateTime? BillStartDate = DateInitService.GetMonthStart();
        private System.DateTime? BillEndDate = DateInitService.GetTodayEnd();
        private string BillInsutype = "";
        private string BillClrType = "";
        private PagerInfo BillPagerInfo = new() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };
        private List<YbBillLogEntity> BillTableData = new();
        private List<YbBillLogEntity> BillSelectedRows = new();
        /// <summary>
        /// BillAllData keeps the whole query result, and BillTableData is only the slice for the
        /// current page.
        /// </summary>
        private List<YbBillLogEntity> BillAllData = new();
        private async Task LoadBillDetail()
        {
            BillLoading = true;
            // Rendering before the query lets the loading indicator appear while the DAL call
            // runs.
            await InvokeAsync(StateHasChanged);
            try
            {
                // Cleared date pickers fall back to the start of this month and the end of today
                // instead of passing null to the DAL.
                var billStart = BillStartDate ?? DateInitService.GetMonthStart();
                var billEnd = BillEndDate ?? DateInitService.GetTodayEnd();
                // The DAL call is synchronous, so Task.Run moves it off the render thread.
                BillAllData = await Task.Run(() => BillLogDal.ListBillDetail(billStart, billEnd, BillInsutype, BillClrType));
                // The total comes from the full in-memory list. PageIndex is not reset, so a new
                // query keeps the current page number.
                BillPagerInfo.TotalCount = BillAllData.Count;
                ApplyBillPagination();
            }
            catch (System.Exception ex) { await Message.Error($"查询失败: {ex.Message}"); }
            finally { BillLoading = false; await InvokeAsync(StateHasChanged); }
        }
        /// <summary>
        /// Slices the in-memory list for the current page. With PageIndex 3 and PageSize 20, skip
        /// is 40 and rows 41 to 60 are shown. A last partial page returns fewer rows, and a page
        /// past the end returns none.
        /// </summary>
        private void ApplyBillPagination()
        {
            var skip = (BillPagerInfo.PageIndex - 1) * BillPagerInfo.PageSize;
            BillTableData = BillAllData.Skip(skip).Take(BillPagerInfo.PageSize).ToList();
        }
        /// <summary>
        /// Changing the page only re-slices BillAllData and does not query again.
        /// </summary>
        private Task OnBillPageChanged() { ApplyBillPagination(); return InvokeAsync(StateHasChanged); }
        /// <summary>
        /// These totals cover every loaded bill row, not just the visible page. They parse the
        /// string amount fields through ParseDec.
        /// </summary>
        private decimal TotalAcctPay => BillAllData.Sum(x => ParseDec(x.acct_pay));
        private decimal TotalCashPay => BillAllData.Sum(x => ParseDec(x.cash_payamt));

        private System.DateTime? SettleStartDate = DateInitService.GetMonthStart();
        private System.DateTime? SettleEndDate = DateInitService.GetTodayEnd();
        private string SettleInsutype = "";
        private string SettlePsnNo = "";
        private List<YbBillLogEntity> SettleTableData = new();
        private List<YbBillLogEntity> SettleSelectedRows = new();
        private PagerInfo SettlePagerInfo = new() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };
        /// <summary>
        /// Settlement is paged on the server, so these sums cover only the rows of the current
        /// page.
        /// </summary>
        private decimal SummaryMedfee => SettleTableData.Sum(x => ParseDec(x.medfee_sumamt));
        private decimal SummaryFundPay => SettleTableData.Sum(x => ParseDec(x.fund_pay_sumamt));
        private decimal SummaryAcctPay => SettleTableData.Sum(x => ParseDec(x.acct_pay));
        private decimal SummaryCashPay => SettleTableData.Sum(x => ParseDec(x.cash_payamt));
        private async Task LoadSettlement()
        {
            SettleLoading = true;
            await InvokeAsync(StateHasChanged);
            try
            {
                // A missing start date falls back to today, not to the start of the month as the
                // other tabs do.
                var from = SettleStartDate ?? System.DateTime.Today;
                var to = SettleEndDate?.Date ?? System.DateTime.Today;
                // Moves the end to the last second of its day, so a bill at any time on the chosen
                // end date is included.
                to = to.Date.AddDays(1).AddSeconds(-1);

                // The DAL receives the page index and size and returns that page together with the
                // total match count for the pager.
                var (list, total) = await Task.Run(() =>
                    BillLogDal.ListSettlementBill(from, to, SettleInsutype, SettlePsnNo, SettlePagerInfo.PageIndex, SettlePagerInfo.PageSize));

                SettleTableData = list;
                SettlePagerInfo.TotalCount = total;
            }
            catch (System.Exception ex) { await Message.Error($"查询失败: {ex.Message}"); }
            finally { SettleLoading = false; await InvokeAsync(StateHasChanged); }
        }

        private System.DateTime? LogStartDate = DateInitService.GetMonthStart();
        private System.DateTime? LogEndDate = DateInitService.GetTodayEnd();
        private List<YbReconSessionEntity> LogTableData = new();
        /// <summary>
        /// Lists the reconciliation sessions in the chosen window for the log tab.
        /// </summary>
        private async Task LoadReconLog()
        {
            LogLoading = true;
            await InvokeAsync(StateHasChanged);
            try
            {
                // The start is cut to midnight and the end is moved to 23:59:59 of its day, so
                // both chosen days are included in full.
                var from = (LogStartDate ?? DateInitService.GetMonthStart()).Date;
                var to = (LogEndDate ?? DateInitService.GetTodayEnd()).Date.AddDays(1).AddSeconds(-1);

                LogTableData = await Task.Run(() => ReconSessionDal.ListByTimeWindow(from, to));
            }
            catch (System.Exception ex) { await Message.Error($"查询失败: {ex.Message}"); }
            finally { LogLoading = false; await InvokeAsync(StateHasChanged); }
        }

        public class InsutypeOption
        {
            public string Value { get; set; } = "";
            public string Label { get; set; } = "";
        }

        /// <summary>
        /// The empty value stands for all insurance types, so the DAL gets an empty filter for it.
        /// </summary>
        private List<InsutypeOption> InsutypeOptions = new()
        {
            new() { Value = "", Label = "全部类型" },
            new() { Value = "310", Label = "职工基本医疗保险" },
            new() { Value = "390", Label = "城乡居民基本医疗保险" },
            new() { Value = "320", Label = "公务员医疗补助" },
            new() { Value = "330", Label = "大额医疗费用补助" },
            new() { Value = "340", Label = "离休人员医疗保障" },
            new() { Value = "392", Label = "城乡居民大病医疗保险" },
            new() { Value = "510", Label = "生育保险" },
            new() { Value = "410", Label = "长期照护保险" },
        };

        /// <summary>
        /// Only reconciliation data is loaded when the page is first initialized.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadReconciliation();
        }
    }
}
