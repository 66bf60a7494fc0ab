/*
 * Backs a Blazor page that lists cost change records for a keyword and date range, loaded one page
 * at a time through AnalysisDal, and can export them as an Excel download. Page load, search and
 * reset each set the filter fields and page index, then call BindingDataSource, which fills
 * TableData and the pager's TotalCount. Export reuses the same query as one large page. It maps
 * the rows to an anonymous type whose property names become the column headers, writes a workbook
 * to the temp folder and streams it to the browser. Query results become CostChangeItem through a
 * JSON round trip that matches property names without regard to case.
 */
using BootstrapBlazor.Components;
using ClosedXML.Excel;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Analysis;
public partial class CostChangeList
{
    /// <summary>
    /// The row shape the table binds to. It is only filled by deserializing the data layer's list,
    /// so its property names must match the data layer's field names, ignoring case, or those
    /// values stay at their defaults.
    /// </summary>
    private class CostChangeItem
    {
        public string GoodCode { get; set; } = "";
        public string GoodName { get; set; } = "";
        public string BatchNo { get; set; } = "";
        public string Factory { get; set; } = "";
        public string PackageSpec { get; set; } = "";
        public bool IsChaiLing { get; set; }
        public decimal PreCost { get; set; }
        public decimal AfterCost { get; set; }
        public decimal ChangeAmount { get; set; }
        public int ChangeType { get; set; }
        public DateTime? CreateTime { get; set; }
    }

    private bool vMultiSelect = false;

    [Inject] private DateInitService DateInit { get; set; } = null!;
    [Inject] private AnalysisDal AnalysisDal { get; set; } = null!;
    [Inject] private AppMessageService Message { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private DownloadService Download { get; set; } = null!;

    private List<CostChangeItem> SelectedRows = new();
    private Table<CostChangeItem>? dgvList;
    private List<CostChangeItem> TableData = new();
    private bool Loading = false;
    private PagerInfo vPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize,
        TotalCount = 0
    };
    private string vKeyword = "";
    private DateTime? vStartTime;
    private DateTime? vEndTime;

    protected override async Task OnInitializedAsync()
    {
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        await BindingDataSource();
    }

    private async Task BindingDataSource()
    {
        // Loading is cleared in finally, so the table leaves its busy state even when the query or
        // the conversion throws.
        Loading = true;
        try
        {
            // The data call is synchronous, so it runs on the thread pool rather than blocking the
            // component's render thread.
            var result = await Task.Run(() =>
            {
                return AnalysisDal.GetCostChangeList(vKeyword, vStartTime, vEndTime, vPagerInfo.PageIndex, vPagerInfo.PageSize);
            });

            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            // Serializing and then deserializing converts whatever row type the data layer returns
            // into CostChangeItem without a hand-written mapping. Properties with no match are
            // dropped.
            var jsonStr = JsonSerializer.Serialize(result.List);
            TableData = JsonSerializer.Deserialize<List<CostChangeItem>>(jsonStr, options) ?? new();
            vPagerInfo.TotalCount = result.Total;
        }
        catch (Exception ex)
        {
            await Message.Error("加载成本变更记录失败: " + ex.Message);
        }
        finally
        {
            Loading = false;
        }
    }

    private async Task OnSearchClick()
    {
        // A new search starts again at page 1, because the old page index may be past the end of
        // the new result.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task OnResetClick()
    {
        vKeyword = "";
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task OnExportClick()
    {
        try
        {
            var result = await Task.Run(() =>
            {
                // Asking for page 1 with a size of 999999 fetches up to 999999 rows in one call,
                // so the export ignores the current pager.
                return AnalysisDal.GetCostChangeList(vKeyword, vStartTime, vEndTime, 1, 999999);
            });

            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            var jsonStr = JsonSerializer.Serialize(result.List);
            List<CostChangeItem> exportItems = JsonSerializer.Deserialize<List<CostChangeItem>>(jsonStr, options) ?? new();

            var exportPath = await Task.Run(() =>
            {
                // These anonymous property names become the header row in ExportToExcel.
                var exportData = exportItems.Select(x => new
                {
                    变更时间 = FormatDateTime(x.CreateTime),
                    商品编码 = x.GoodCode,
                    商品名称 = x.GoodName,
                    规格 = x.PackageSpec,
                    生产厂家 = x.Factory,
                    批号 = x.BatchNo,
                    是否拆零 = x.IsChaiLing ? "是" : "否",
                    变更前成本 = x.PreCost,
                    变更后成本 = x.AfterCost,
                    变化金额 = x.ChangeAmount,
                    变更类型 = GetChangeTypeText(x.ChangeType)
                }).ToList();

                // A timestamp down to the second gives each export its own file name in the shared
                // temp folder.
                var fileName = $"成本变更记录_{DateTime.Now:yyyyMMddHHmmss}.xlsx";
                var filePath = Path.Combine(Path.GetTempPath(), fileName);
                ExportToExcel(exportData, filePath);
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

    private void ExportToExcel<T>(List<T> data, string filePath)
    {
        using (var workbook = new XLWorkbook())
        {
            var worksheet = workbook.Worksheets.Add("Sheet1");

            PropertyInfo[] properties = typeof(T).GetProperties();

            for (int i = 0; i < properties.Length; i++)
            {
                // Row 1 holds each property name as a header, so data starts at row 2 and item i
                // lands in row i + 2.
                worksheet.Cell(1, i + 1).Value = properties[i].Name;
            }

            for (int i = 0; i < data.Count; i++)
            {
                for (int j = 0; j < properties.Length; j++)
                {
                    var value = properties[j].GetValue(data[i]);
                    // Each value is written as its ToString text, so costs and amounts go into the
                    // sheet as text, not as numeric cells.
                    worksheet.Cell(i + 2, j + 1).Value = value?.ToString();
                }
            }

            workbook.SaveAs(filePath);
        }
    }

    private string FormatDateTime(DateTime? d)
    {
        // A null date or DateTime.MinValue shows as "-". Any other value is shown to the minute,
        // without seconds.
        return d.HasValue && d.Value > DateTime.MinValue ? d.Value.ToString("yyyy-MM-dd HH:mm") : "-";
    }

    /// <summary>
    /// Picks the tag color for a change type. Any code other than 3, 18 or 19 falls to "default".
    /// </summary>
    private string GetChangeTypeColor(int type) => type switch
    {
        3 => "blue",
        18 => "orange",
        19 => "purple",
        _ => "default"
    };

    /// <summary>
    /// Gives the label for the same three codes as GetChangeTypeColor. Unknown codes get the
    /// fallback label, which also appears in exports.
    /// </summary>
    private string GetChangeTypeText(int type) => type switch
    {
        3 => "采购入库",
        18 => "手动调价",
        19 => "拆零",
        _ => "其他"
    };

    private Task OnPrint()
    {
        return Task.CompletedTask;
    }
}
