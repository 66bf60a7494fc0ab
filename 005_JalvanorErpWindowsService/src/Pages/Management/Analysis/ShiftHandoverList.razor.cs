/*
 * Blazor page that lists shift handover records for POS terminals, filtered by keyword, terminal
 * and time range, with paging and Excel export. On start it applies the default date range, loads
 * the terminal list, then binds the first page. Search and reset go back to page 1 before
 * reloading. Export reruns the same query for all rows, writes an xlsx to the temp folder and
 * streams it to the browser. Query results are copied through JSON into the private
 * ShiftHandoverItem shape before use.
 */
using BootstrapBlazor.Components;
using ClosedXML.Excel;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;

#pragma warning disable 0436
namespace Jalvanor.Erp.Windows.Service.Pages.Management.Analysis
{
    [Route("/management/analysis/shift-handover")]
    public partial class ShiftHandoverList
    {
        [Inject] private Services.DateInitService DateInit { get; set; } = default!;
        [Inject] private Dals.PosTerminalDal PosTerminalDal { get; set; } = default!;
        [Inject] private Dals.AnalysisDal AnalysisDal { get; set; } = default!;
        [Inject] private Services.AppMessageService Message { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] private DownloadService DownloadService { get; set; } = default!;

        private bool vMultiSelect = false;
        private List<ShiftHandoverItem> SelectedRows = new();

        private string vKeyword = "";
        private string vPosCode = "";
        private List<Models.Entites.PosTerminalEntity> PosTerminals = new();
        private DateTime? vStartTime;
        private DateTime? vEndTime;

        private bool loading = false;
        private List<ShiftHandoverItem> tableData = new();
        private Table<ShiftHandoverItem>? dgvList;

        /// <summary>
        /// Paging state shared by the table and the query. PageIndex is 1-based, and TotalCount
        /// comes from the query's total rather than from the rows returned.
        /// </summary>
        private Models.PagerInfo vPagerInfo = new()
        {
            PageIndex = 1,
            PageSize = Models.PagerInfo.DefaultListPageSize,
            TotalCount = 0
        };

        protected override async Task OnInitializedAsync()
        {
            vStartTime = DateInit.GetDefaultStart();
            vEndTime = DateInit.GetDefaultEnd();
            try
            {
                // The load runs on the thread pool. If it fails, the list is left empty, so the
                // page still opens and the record query still runs.
                PosTerminals = await Task.Run(() => PosTerminalDal.GetAll());
            }
            catch
            {
                PosTerminals = new();
            }
            await BindingDataSource();
        }

        private async Task BindingDataSource()
        {
            loading = true;
            try
            {
                // When no terminal is chosen, an empty code is passed, since vPosCode falls back
                // to "" if null.
                var (total, list) = await Task.Run(() =>
                    AnalysisDal.GetShiftHandoverList(
                        vKeyword,
                        vStartTime,
                        vEndTime,
                        vPagerInfo.PageIndex,
                        vPagerInfo.PageSize,
                        vPosCode ?? "")
                );

                // The result's element type is not used directly. A serialize/deserialize round
                // trip with case-insensitive names copies matching properties into
                // ShiftHandoverItem, and unmatched ones keep their defaults.
                var jsonOpts = new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                tableData = System.Text.Json.JsonSerializer.Deserialize<List<ShiftHandoverItem>>(
                    System.Text.Json.JsonSerializer.Serialize(list), jsonOpts) ?? new List<ShiftHandoverItem>();

                vPagerInfo.TotalCount = total;
            }
            catch (Exception ex)
            {
                // On failure, tableData and TotalCount keep their previous values, so the table
                // still shows the last successful page.
                await Message.Error("加载交接班记录失败: " + ex.Message);
            }
            finally
            {
                // Runs in finally so the loading indicator clears even after an error.
                loading = false;
            }
        }

        private async Task OnSearchClick()
        {
            // New filters can give fewer pages, so the search restarts at page 1 to avoid
            // requesting a page past the end.
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        private async Task OnResetClick()
        {
            vKeyword = "";
            vPosCode = "";
            // Uses the same defaults as OnInitializedAsync, so a reset matches the page's first
            // load.
            vStartTime = DateInit.GetDefaultStart();
            vEndTime = DateInit.GetDefaultEnd();
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        private async Task OnExportClick()
        {
            try
            {
                // Page 1 with size 999999 fetches every matching row, up to that many, in one
                // call, using the current filters.
                var (total, list) = await Task.Run(() =>
                    AnalysisDal.GetShiftHandoverList(vKeyword, vStartTime, vEndTime, 1, 999999, vPosCode ?? ""));

                var jsonOpts = new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                var exportItems = System.Text.Json.JsonSerializer.Deserialize<List<ShiftHandoverItem>>(
                    System.Text.Json.JsonSerializer.Serialize(list), jsonOpts) ?? new List<ShiftHandoverItem>();

                var exportPath = await Task.Run(() =>
                {
                    // The anonymous type's property names become the sheet's header row, because
                    // ExportToExcel reads them by reflection. Dates are formatted here, while
                    // amounts and counts pass through as values.
                    var exportData = exportItems.Select(x => new
                    {
                        开始时间 = FormatDateTime(x.BeginDate),
                        结束时间 = FormatDateTime(x.EndDate),
                        款台 = x.PosCode,
                        收银员账号 = x.CashierCode,
                        收银员姓名 = x.CashierName,
                        销售单数 = x.SaleCount,
                        退货单数 = x.ReturnInCount,
                        实收净额 = x.TotalAmt,
                        现金 = x.TotalCash,
                        非现金 = x.TotalCard,
                        交班现金 = x.ShiftAmount,
                        差异原因 = x.DifReason,
                        记录时间 = FormatDateTime(x.RecordDate)
                    }).ToList();

                    // The timestamp goes down to the second, so exports in different seconds get
                    // different file names in the shared temp folder.
                    var fileName = $"交接班记录_{DateTime.Now:yyyyMMddHHmmss}.xlsx";
                    var filePath = Path.Combine(Path.GetTempPath(), fileName);
                    ExportToExcel(exportData, filePath);
                    return filePath;
                });

                await using (var stream = File.OpenRead(exportPath))
                {
                    await DownloadService.DownloadFromStreamAsync(Path.GetFileName(exportPath), stream);
                }

                await Message.Success("导出成功");
            }
            catch (Exception ex)
            {
                await Message.Error("导出失败: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes headers from T's property names in row 1 and one record per row from row 2, in
        /// the order reflection returns the properties. Each value is written as its ToString text,
        /// and null values become empty cells.
        /// </summary>
        private void ExportToExcel<T>(List<T> data, string filePath)
        {
            using var wb = new XLWorkbook();
            var ws = wb.Worksheets.Add("Sheet1");
            var propertyInfos = typeof(T).GetProperties();
            for (int i = 0; i < propertyInfos.Length; i++)
                ws.Cell(1, i + 1).Value = propertyInfos[i].Name;
            for (int row = 0; row < data.Count; row++)
                for (int col = 0; col < propertyInfos.Length; col++)
                    ws.Cell(row + 2, col + 1).Value = propertyInfos[col].GetValue(data[row])?.ToString();
            wb.SaveAs(filePath);
        }

        /// <summary>
        /// A null date or DateTime.MinValue shows as "-". Any other value is shown to the minute as
        /// year-month-day hour:minute.
        /// </summary>
        private string FormatDateTime(DateTime? d)
            => d.HasValue && d.Value > DateTime.MinValue ? d.Value.ToString("yyyy-MM-dd HH:mm") : "-";

        private Task OnPrint() => Task.CompletedTask;

        /// <summary>
        /// Target shape for the JSON copy. TotalSaleAmt, TotalRtnInAmt and ChangeShiftsType are
        /// filled if present but are not among the exported columns.
        /// </summary>
        private class ShiftHandoverItem
        {
            public DateTime? BeginDate { get; set; }
            public DateTime? EndDate { get; set; }
            public string PosCode { get; set; } = "";
            public string CashierCode { get; set; } = "";
            public string CashierName { get; set; } = "";
            public int SaleCount { get; set; }
            public int ReturnInCount { get; set; }
            public decimal ShiftAmount { get; set; }
            public decimal TotalAmt { get; set; }
            public decimal TotalCash { get; set; }
            public decimal TotalCard { get; set; }
            public decimal TotalSaleAmt { get; set; }
            public decimal TotalRtnInAmt { get; set; }
            public string DifReason { get; set; } = "";
            public DateTime? RecordDate { get; set; }
            public bool ChangeShiftsType { get; set; }
        }
    }
}
