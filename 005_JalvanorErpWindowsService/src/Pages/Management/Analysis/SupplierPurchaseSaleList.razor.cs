/*
 * Shows a paged summary of purchases per supplier and exports the same rows to Excel. On first
 * render and on every search or reset, BindingDataSource sends the supplier filter, date range and
 * pager state to AnalysisDal. The returned tuple gives the total count (Item1) and the rows
 * (Item2). Item2 is round-tripped through JSON into SupplierPSItem. Export runs the same query as
 * one large page, writes a temporary .xlsx file and streams it to the browser through
 * DownloadService.
 */
using BootstrapBlazor.Components;
using ClosedXML.Excel;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Diagnostics;
using System.Reflection;
using System.Text.Json;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Analysis
{
    /// <summary>供货商进销记录页面逻辑（关联采购入库单，金额字段使用 BuyAmt）</summary>
    [Route("/management/analysis/supplier-purchase-sale")]
    public partial class SupplierPurchaseSaleList : ComponentBase
    {
        [Inject] DateInitService DateInit { get; set; }

        [Inject] AnalysisDal AnalysisDal { get; set; }

        [Inject] AppMessageService Message { get; set; }

        [Inject] NavigationManager Navigation { get; set; }

        [Inject] DownloadService Download { get; set; }

        List<SupplierPSItem> SelectedRows = new();

        List<SupplierPSItem> tableData = new();

        /// <summary>
        /// Paging state shared by loading, searching and resetting; TotalCount is refreshed from
        /// the query result after each successful load.
        /// </summary>
        private PagerInfo vPagerInfo = new PagerInfo()
        {
            PageIndex = 1,
            PageSize = PagerInfo.DefaultListPageSize,
            TotalCount = 0
        };

        private bool vMultiSelect = false;

        private Table<SupplierPSItem>? dgvList;
        private bool loading = false;

        // 搜索条件
        private string? vSupplierId;

        // 查询时间条件
        private DateTime? vStartTime;
        private DateTime? vEndTime;

        protected override async Task OnInitializedAsync()
        {
            // Both dates are filled before the first query, so the initial list is already limited
            // to the default range.
            vStartTime = DateInit.GetDefaultStart();
            vEndTime = DateInit.GetDefaultEnd();

            await BindingDataSource();
        }

        private async Task BindingDataSource()
        {
            // The flag is cleared in the finally block, so the loading indicator stops even when
            // the query throws.
            loading = true;
            try
            {
                // The synchronous DAL call runs on a pool thread; a null supplier filter is sent
                // as an empty string.
                var result = await Task.Run(() => AnalysisDal.GetSupplierPurchaseSaleList(
                    vSupplierId ?? string.Empty,
                    vStartTime,
                    vEndTime,
                    vPagerInfo.PageIndex,
                    vPagerInfo.PageSize));

                var jsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                // Serializing Item2 and reading it back with case-insensitive names copies
                // matching properties onto SupplierPSItem whatever type Item2 has; a null result
                // becomes an empty list.
                tableData = JsonSerializer.Deserialize<List<SupplierPSItem>>(
                    JsonSerializer.Serialize(result.Item2), jsonOptions) ?? new List<SupplierPSItem>();
                vPagerInfo.TotalCount = result.Item1;
            }
            catch (Exception ex)
            {
                // On failure, tableData and TotalCount keep their previous values.
                await Message.Error("加载供货商进销记录失败: " + ex.Message);
            }
            finally
            {
                loading = false;
            }
        }

        private async Task OnSearchClick()
        {
            // Returns to the first page so a narrower filter does not ask for a page past the new
            // result count.
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        private async Task OnResetClick()
        {
            vSupplierId = null;
            vStartTime = DateInit.GetDefaultStart();
            vEndTime = DateInit.GetDefaultEnd();
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        private async Task OnExportClick()
        {
            try
            {
                // Page 1 with size 999999 fetches every matching row up to that many in one call,
                // whatever page is on screen.
                var result = await Task.Run(() => AnalysisDal.GetSupplierPurchaseSaleList(
                    vSupplierId ?? string.Empty,
                    vStartTime,
                    vEndTime,
                    1,
                    999999));

                var jsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                var exportItems = JsonSerializer.Deserialize<List<SupplierPSItem>>(
                    JsonSerializer.Serialize(result.Item2), jsonOptions) ?? new List<SupplierPSItem>();

                var exportFile = await Task.Run(() =>
                {
                    // The anonymous property names become the Excel header row, because
                    // ExportToExcel writes property names as headers; i + 1 gives a sequence
                    // number starting at 1.
                    var data = exportItems.Select((x, i) => new
                    {
                        序号 = i + 1,
                        供应商编码 = x.SupplierCode,
                        供应商名称 = x.SupplierName,
                        联系人 = x.ContactPerson,
                        联系电话 = x.ContactPhone,
                        采购品种 = x.GoodCount,
                        采购数量 = x.BuyQty,
                        采购金额 = x.BuyAmt,
                        最近合作时间 = FormatDateTime(x.LastBuyTime)
                    }).ToList();

                    var fileName = $"供货商进销记录_{DateTime.Now:yyyyMMddHHmmss}.xlsx";
                    var filePath = Path.Combine(Path.GetTempPath(), fileName);
                    ExportToExcel(data, filePath);
                    return filePath;
                });

                // The file is opened only after the export task has written it; the stream is
                // disposed once the download call returns.
                await using (var stream = File.OpenRead(exportFile))
                {
                    await Download.DownloadFromStreamAsync(Path.GetFileName(exportFile), stream);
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
                // Columns come from reflection over T, so each public property becomes one column.
                var properties = typeof(T).GetProperties();
                for (int i = 0; i < properties.Length; i++)
                {
                    // ClosedXML cells are 1-based: row 1 holds the headers and data starts at row
                    // 2, so the item at index 2 lands on sheet row 4.
                    worksheet.Cell(1, i + 1).Value = properties[i].Name;
                }
                for (int row = 0; row < data.Count; row++)
                {
                    for (int col = 0; col < properties.Length; col++)
                    {
                        var value = properties[col].GetValue(data[row]);
                        // Every value is written as text through ToString; a null value leaves the
                        // cell empty.
                        worksheet.Cell(row + 2, col + 1).Value = value?.ToString();
                    }
                }
                workbook.SaveAs(filePath);
            }
        }

        private string FormatDateTime(DateTime? d)
        {
            // A null date or DateTime.MinValue shows as "-"; any other value is formatted to the
            // minute.
            return d.HasValue && d.Value > DateTime.MinValue
                ? d.Value.ToString("yyyy-MM-dd HH:mm")
                : "-";
        }

        private Task OnPrint() => Task.CompletedTask;

        /// <summary>
        /// Target type for the JSON round trip; string properties start as empty strings and keep
        /// that value when the source has no matching field.
        /// </summary>
        private class SupplierPSItem
        {
            public string SupplierId { get; set; } = "";
            public string SupplierCode { get; set; } = "";
            public string SupplierName { get; set; } = "";
            public string ContactPerson { get; set; } = "";
            public string ContactPhone { get; set; } = "";
            public int GoodCount { get; set; }

            /// <summary>采购数量</summary>
            public decimal BuyQty { get; set; }

            /// <summary>采购金额（按入库单字段口径）</summary>
            public decimal BuyAmt { get; set; }
            /// <summary>
            /// Nullable, so suppliers with no recorded purchase time show "-" in the export.
            /// </summary>
            public DateTime? LastBuyTime { get; set; }
        }
    }
}
