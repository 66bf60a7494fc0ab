/*
 * Razor page code-behind that loads a daily sales analysis for a date range, shows one page of
 * rows plus range-wide totals, and exports every row to an Excel file for download. On init,
 * search and reset, the date fields and the shared pager state are set and then BindingDataSource
 * runs the data-layer query on a background thread. Export runs the same query with one very large
 * page, flattens the rows into named columns, writes a temporary .xlsx with ExportToExcel and
 * streams it to the browser.
 */
using System.Text.Json;
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Analysis;

[Route("/management/analysis/daily-sale")]
public partial class DailySaleAnalysisList : ComponentBase
{
    [Inject] private DateInitService DateInit { get; set; } = null!;
    [Inject] private AnalysisDal AnalysisDal { get; set; } = null!;
    [Inject] private AppMessageService Message { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private DownloadService Download { get; set; } = null!;

    private bool vMultiSelect = false;
    private List<DailySaleItem> selectedRows = new();
    /// <summary>
    /// Reference to the rendered table component; it stays null until the component has rendered.
    /// </summary>
    private BootstrapBlazor.Components.Table<DailySaleItem> dgvList = null!;
    private bool loading = false;
    private DateTime? vStartTime;
    private DateTime? vEndTime;
    private List<DailySaleItem> tableData = new();
    private DailySaleSummaryVm vSummary = new();
    /// <summary>
    /// Shared paging state: searches and resets set PageIndex back to 1, and each load writes
    /// TotalCount.
    /// </summary>
    private PagerInfo vPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = Models.PagerInfo.DefaultListPageSize,
        TotalCount = 0
    };

    /// <summary>
    /// Local view shape for one day's row; the data-layer result is mapped onto it by property
    /// name.
    /// </summary>
    private class DailySaleItem
    {
        public string OrderDate { get; set; } = "";
        public int OrderCount { get; set; }
        public int CustomerCount { get; set; }
        public decimal SaleAmt { get; set; }
        public decimal CostAmt { get; set; }
        public decimal GrossProfit { get; set; }
        public decimal AvgOrderAmt { get; set; }
        public decimal GrossProfitRate { get; set; }
    }

    /// <summary>
    /// Totals for the whole date range, copied from the query's summary rather than summed from the
    /// visible page.
    /// </summary>
    private class DailySaleSummaryVm
    {
        public int BusinessDays { get; set; }
        public int TotalOrderCount { get; set; }
        public decimal TotalSaleAmt { get; set; }
        public decimal TotalCostAmt { get; set; }
        public decimal TotalGrossProfit { get; set; }
    }

    protected override async Task OnInitializedAsync()
    {
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        await BindingDataSource();
    }

    /// <summary>
    /// Sets loading for the duration of the call, queries the current page and replaces the rows,
    /// total count and summary together; on failure it shows an error and keeps the previous data.
    /// </summary>
    private async Task BindingDataSource()
    {
        loading = true;
        try
        {
            // The dates are copied into locals so the background lambda uses the values as they
            // were when the load started.
            var selStart = vStartTime;
            var selEnd = vEndTime;
            var result = await Task.Run(() => AnalysisDal.GetDailySaleList(
                selStart, selEnd, vPagerInfo.PageIndex, vPagerInfo.PageSize));

            var opts = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

            // The JSON round-trip maps the data-layer row type onto DailySaleItem by
            // case-insensitive name; fields with no match keep their defaults, and a null result
            // becomes an empty list.
            tableData = JsonSerializer.Deserialize<List<DailySaleItem>>(
                JsonSerializer.Serialize(result.Data), opts) ?? new();

            vPagerInfo.TotalCount = result.Total;

            vSummary = new DailySaleSummaryVm
            {
                BusinessDays = result.Summary.BusinessDays,
                TotalOrderCount = result.Summary.TotalOrderCount,
                TotalSaleAmt = result.Summary.TotalSaleAmt,
                TotalCostAmt = result.Summary.TotalCostAmt,
                TotalGrossProfit = result.Summary.TotalGrossProfit
            };
        }
        catch (Exception ex)
        {
            await Message.Error("加载日销售分析失败: " + ex.Message);
        }
        finally
        {
            // Runs in finally so the loading flag is cleared even when the query or the mapping
            // throws.
            loading = false;
        }
    }

    private async Task OnSearchClick()
    {
        // A new search goes back to page 1, because the old page index may be beyond the new
        // result count.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task OnResetClick()
    {
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task OnExportClick()
    {
        try
        {
            var selStart = vStartTime;
            var selEnd = vEndTime;
            // Page 1 with a page size of 999999 fetches up to that many rows in one call, so the
            // export is not limited to the visible page.
            var result = await Task.Run(() => AnalysisDal.GetDailySaleList(
                selStart, selEnd, 1, 999999));

            var opts = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            var exportItems = JsonSerializer.Deserialize<List<DailySaleItem>>(
                JsonSerializer.Serialize(result.Data), opts) ?? new();

            var exportPath = await Task.Run(() =>
            {
                // The anonymous type's property names become the sheet's header row; for example,
                // a GrossProfitRate of 12.5 is written as "12.50%".
                var dt = exportItems.Select(x => new
                {
                    销售日期 = x.OrderDate,
                    单据数 = x.OrderCount,
                    客单价 = x.AvgOrderAmt,
                    销售金额 = x.SaleAmt,
                    成本金额 = x.CostAmt,
                    毛利 = x.GrossProfit,
                    毛利率 = x.GrossProfitRate.ToString("0.00") + "%",
                }).ToList();

                // The timestamp, to the second, keeps exports from overwriting each other in the
                // temp folder.
                var fileName = $"日销售分析_{DateTime.Now:yyyyMMddHHmmss}.xlsx";
                var filePath = Path.Combine(Path.GetTempPath(), fileName);
                ExportToExcel(dt, filePath);
                return filePath;
            });
            await using (var stream = File.OpenRead(exportPath))
            {
                await Download.DownloadFromStreamAsync(Path.GetFileName(exportPath), stream);
            }

            await Message.Success("导出成功");
        }
        catch (Exception ex)
        {
            await Message.Error("导出失败: " + ex.Message);
        }
    }

    /// <summary>
    /// Writes the property names of T in row 1 and one object per row from row 2, converting each
    /// value to a string, so numbers are stored as text and null values as empty cells.
    /// </summary>
    private void ExportToExcel<T>(List<T> data, string filePath)
    {
        using var workbook = new ClosedXML.Excel.XLWorkbook();
        var ws = workbook.Worksheets.Add("Sheet1");

        var properties = typeof(T).GetProperties();
        for (int i = 0; i < properties.Length; i++)
        {
            ws.Cell(1, i + 1).Value = properties[i].Name;
        }

        for (int row = 0; row < data.Count; row++)
        {
            for (int col = 0; col < properties.Length; col++)
            {
                var value = properties[col].GetValue(data[row]);
                ws.Cell(row + 2, col + 1).Value = value?.ToString();
            }
        }

        workbook.SaveAs(filePath);
    }

    private Task OnPrint()
    {
        return Task.CompletedTask;
    }
}
