/*
 * Shows a paged sale profit list, filtered by a keyword, the split type, a date range and the
 * current page, all loaded through AnalysisDal. Each load replaces the page's rows and total
 * count. The DAL result goes through a JSON round trip so that it ends up in the private
 * SaleProfitItem rows the table shows. Search and reset set the page back to 1 before they reload.
 * Export runs the same query for every matching row, writes an .xlsx file to the temp folder and
 * sends it to the browser as a download.
 */
using BootstrapBlazor.Components;
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using System.Reflection;
using System.Text.Json;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Analysis;

public partial class SaleProfitList
{
    private List<SaleProfitItem> SelectedRows = new List<SaleProfitItem>();
    private bool vMultiSelect;
    private string vKeyword = "";              // 商品编码 / 名称 / 助记码（统一搜索框）
    private Table<SaleProfitItem> dgvList;
    /// <summary>
    /// Shared by every load: PageIndex and PageSize go into the query, and TotalCount is replaced
    /// by the count the query returns.
    /// </summary>
    private PagerInfo vPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = Jalvanor.Erp.Models.PagerInfo.DefaultListPageSize,
        TotalCount = 0
    };
    private List<SaleProfitItem> tableData = new();
    /// <summary>
    /// True while BindingDataSource runs, and cleared in its finally block even when the query
    /// fails.
    /// </summary>
    private bool loading = false;
    /// <summary>拆零类型：0 全部 / 1 未拆零 / 2 仅拆零</summary>
    private int vChailingStatus = 0;
    private DateTime? vStartTime;
    private DateTime? vEndTime;

    [Inject] private DateInitService DateInit { get; set; }
    [Inject] private AnalysisDal AnalysisDal { get; set; }
    [Inject] private AppMessageService Message { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }
    [Inject] private DownloadService DownloadService { get; set; }

    protected override async Task OnInitializedAsync()
    {
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        await BindingDataSource();
    }

    /// <summary>
    /// Runs the query on the thread pool. The rows and TotalCount are assigned only after the query
    /// and conversion succeed, so a failure shows an error and leaves the previous page on screen.
    /// </summary>
    private async Task BindingDataSource()
    {
        loading = true;
        try
        {
            var result = await Task.Run(() => AnalysisDal.GetSaleProfitList(
                vKeyword,
                vChailingStatus,
                vStartTime,
                vEndTime,
                vPagerInfo.PageIndex,
                vPagerInfo.PageSize));

            // Serializing Item2 and reading it back as SaleProfitItem, with names matched
            // case-insensitively, copies only the fields both shapes share. Source fields with no
            // match are dropped, and missing ones keep their defaults.
            var jsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            var jsonData = JsonSerializer.Serialize(result.Item2);
            tableData = JsonSerializer.Deserialize<List<SaleProfitItem>>(jsonData, jsonOptions) ?? new();
            // Item1 is the full match count, not the count of this page, so the pager can show
            // every page.
            vPagerInfo.TotalCount = result.Item1;
        }
        catch (Exception ex)
        {
            await Message.Error($"加载销售利润失败: {ex.Message}");
        }
        finally
        {
            loading = false;
        }
    }

    private async Task OnSearchClick()
    {
        // Starts a new filter from its first page, so the query does not ask for a page past the
        // end of a smaller result.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task OnResetClick()
    {
        // Restores the same defaults that OnInitializedAsync sets, then reloads.
        vKeyword = "";
        vChailingStatus = 0;
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    #region 导出

    private async Task OnExportClick()
    {
        try
        {
            // 导出当前查询条件下全部匹配数据（pageSize=999999）
            var result = await Task.Run(() => AnalysisDal.GetSaleProfitList(
                vKeyword,
                vChailingStatus,
                vStartTime,
                vEndTime,
                1,
                999999));

            var jsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            var json = JsonSerializer.Serialize(result.Item2);
            var exportItems = JsonSerializer.Deserialize<List<SaleProfitItem>>(json, jsonOptions) ?? new();

            // Builds the rows and writes the file off the UI thread. Row numbers start at 1, and
            // the margin becomes text with two decimals, so 12.3 becomes "12.30%".
            var exportPath = await Task.Run(() =>
            {
                var exportData = exportItems.Select((x, i) => new
                {
                    序号 = i + 1,
                    商品编码 = x.GoodCode,
                    商品名称 = x.GoodName,
                    包装规格 = x.PackageSpec,
                    生产厂家 = x.Factory,
                    单位 = x.GoodsUnit,
                    净销量 = x.SaleQty,
                    净销售额 = x.SaleAmt,
                    退货数量 = x.ReturnQty,
                    退货金额 = x.ReturnAmt,
                    净成本 = x.CostAmt,
                    净毛利 = x.GrossProfit,
                    毛利率 = x.GrossProfitRate.ToString("0.00") + "%"
                }).ToList();

                // The name carries a timestamp down to the second, so it is unique only per
                // second.
                string fileName = $"销售利润_{DateTime.Now:yyyyMMddHHmmss}.xlsx";
                string filePath = Path.Combine(Path.GetTempPath(), fileName);
                ExportToExcel(exportData, filePath);
                return filePath;
            });

            // Reads the finished file back, and the stream is disposed once the download call
            // completes.
            await using (var stream = File.OpenRead(exportPath))
            {
                await DownloadService.DownloadFromStreamAsync(Path.GetFileName(exportPath), stream);
            }

            await Message.Success("导出成功");
        }
        catch (Exception ex)
        {
            await Message.Error($"导出失败: {ex.Message}");
        }
    }

    /// <summary>
    /// Writes one sheet. Row 1 holds the public property names of T as headers, and each item fills
    /// the next row with one column per property. With 3 items and 13 properties, the headers fill
    /// columns 1 to 13 of row 1 and the data fills rows 2 to 4. Each cell gets its value's ToString
    /// text.
    /// </summary>
    private void ExportToExcel<T>(List<T> data, string filePath)
    {
        using var workbook = new ClosedXML.Excel.XLWorkbook();
        var worksheet = workbook.Worksheets.Add("Sheet1");

        var props = typeof(T).GetProperties();
        for (int i = 0; i < props.Length; i++)
        {
            worksheet.Cell(1, i + 1).Value = props[i].Name;
        }

        for (int i = 0; i < data.Count; i++)
        {
            for (int j = 0; j < props.Length; j++)
            {
                var value = props[j].GetValue(data[i]);
                worksheet.Cell(i + 2, j + 1).Value = value?.ToString();
            }
        }

        workbook.SaveAs(filePath);
    }

    #endregion

    private Task OnPrint()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Target of the JSON round trip. The string properties default to empty when the source has no
    /// matching field. GoodType is bound but left out of the export.
    /// </summary>
    private class SaleProfitItem
    {
        public int GoodType { get; set; }
        public string GoodCode { get; set; } = "";
        public string GoodName { get; set; } = "";
        public string PackageSpec { get; set; } = "";
        public string Factory { get; set; } = "";
        public string GoodsUnit { get; set; } = "";
        public decimal SaleQty { get; set; }
        public decimal SaleAmt { get; set; }
        public decimal ReturnQty { get; set; }
        public decimal ReturnAmt { get; set; }
        public decimal CostAmt { get; set; }
        public decimal GrossProfit { get; set; }
        public decimal GrossProfitRate { get; set; }
    }
}
