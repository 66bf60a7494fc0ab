/*
 * Shows a paged member sales list filtered by keyword and date range, and exports the full
 * filtered result to an Excel file for download. Search, reset and first load all go through
 * BindingDataSource, which reads the shared filter fields and pager and refills tableData. Export
 * reads the same filters but fetches every row in one call, writes a workbook to the temp folder
 * and streams it to the browser.
 */
using AntDesign;
using ClosedXML.Excel;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using OneOf;
using System.Reflection;
using System.Text.Json;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Analysis
{
    [Route("/management/analysis/member-sale")]
    public partial class MemberSaleRecordList
    {
        [Inject]
        private DateInitService DateInit { get; set; } = null!;

        [Inject]
        private AnalysisDal AnalysisDal { get; set; } = null!;

        [Inject]
        private AppMessageService Message { get; set; } = null!;

        [Inject]
        private NavigationManager Navigation { get; set; } = null!;

        [Inject]
        private BootstrapBlazor.Components.DownloadService Download { get; set; } = null!;

        /// <summary>
        /// Rows are filled by a JSON round trip, so only properties whose names match the source
        /// data, ignoring case, get values; the rest keep these defaults.
        /// </summary>
        private class MemberSaleItem
        {
            public DateTime? OrderTime { get; set; }
            public string OrderNo { get; set; } = "";
            public string MemberNo { get; set; } = "";
            public string CustomerName { get; set; } = "";
            public string CardNo { get; set; } = "";
            public string CashierName { get; set; } = "";
            public decimal TotalAmt { get; set; }
            public decimal MemberCardPayAmt { get; set; }
            public decimal GrossProfit { get; set; }
        }
        private List<MemberSaleItem> SelectedRows { get; set; } = new();

        private bool vMultiSelect;
        private string vKeyword = "";

        /// <summary>
        /// TotalCount is overwritten after each successful load; PageIndex is 1-based.
        /// </summary>
        PagerInfo vPagerInfo = new()
        {
            PageIndex = 1,
            PageSize = PagerInfo.DefaultListPageSize,
            TotalCount = 0
        };

        BootstrapBlazor.Components.Table<MemberSaleItem> dgvList = default!;
        private List<MemberSaleItem> tableData = new();

        private bool loading = false;
        private DateTime? vStartTime;
        private DateTime? vEndTime;

        protected override async Task OnInitializedAsync()
        {
            vStartTime = DateInit.GetDefaultStart();
            vEndTime = DateInit.GetDefaultEnd();
            await BindingDataSource();
        }

        /// <summary>
        /// Sets loading, runs the data call on the thread pool, then maps the rows. On any
        /// exception, tableData and TotalCount keep their previous values, an error message is
        /// shown, and finally always clears loading.
        /// </summary>
        private async Task BindingDataSource()
        {
            loading = true;
            try
            {
                var (total, items) = await Task.Run(() =>
                    AnalysisDal.GetMemberSaleList(vKeyword, vStartTime, vEndTime, vPagerInfo.PageIndex, vPagerInfo.PageSize));
                var opts = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                // Serializing and deserializing remaps whatever item type the data call returns
                // onto MemberSaleItem, so a source property totalAmt fills TotalAmt. A null result
                // becomes an empty list.
                tableData = JsonSerializer.Deserialize<List<MemberSaleItem>>(JsonSerializer.Serialize(items), opts) ?? new();
                vPagerInfo.TotalCount = total;
            }
            catch (Exception ex)
            {
                await Message.Error("加载会员销售记录失败: " + ex.Message);
            }
            finally
            {
                loading = false;
            }
        }

        private async Task OnSearchClick()
        {
            // Going back to page 1 keeps a narrower filter from landing on a page past its new
            // last page.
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
                // Page 1 with size 999999 fetches up to that many rows in one call, whatever page
                // is shown. The total count is not needed here.
                var (_, items) = await Task.Run(() =>
                    AnalysisDal.GetMemberSaleList(vKeyword, vStartTime, vEndTime, 1, 999999));
                var opts = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                var exportItems = JsonSerializer.Deserialize<List<MemberSaleItem>>(JsonSerializer.Serialize(items), opts) ?? new();

                var exportPath = await Task.Run(() =>
                {
                    // The property names of this anonymous type become the header row, because
                    // ExportToExcel writes each property's name as a column title.
                    var data = exportItems.Select(x => new
                    {
                        销售时间 = FormatDateTime(x.OrderTime),
                        销售单号 = x.OrderNo,
                        会员卡号 = x.MemberNo,
                        会员姓名 = x.CustomerName,
                        收银员 = x.CashierName,
                        消费金额 = x.TotalAmt,
                        储值卡支付 = x.MemberCardPayAmt,
                        毛利 = x.GrossProfit
                    }).ToList();
                    // The timestamp goes down to seconds, so exports made in different seconds get
                    // different file names.
                    var fileName = $"会员消费记录_{DateTime.Now:yyyyMMddHHmmss}.xlsx";
                    var filePath = Path.Combine(Path.GetTempPath(), fileName);
                    ExportToExcel(data, filePath);
                    return filePath;
                });
                // The stream stays open only until the download call returns, then it is disposed.
                await using (var stream = File.OpenRead(exportPath))
                {
                    await Download.DownloadFromStreamAsync(new BootstrapBlazor.Components.DownloadOption { FileName = Path.GetFileName(exportPath), FileStream = stream });
                }
                await Message.Success("导出成功");
            }
            catch (Exception ex)
            {
                await Message.Error("导出失败: " + ex.Message);
            }
        }

        /// <summary>
        /// Row 1 holds the property names and data starts on row 2. With 3 items and 8 properties,
        /// headers fill A1:H1 and data fills A2:H4. Every value is written through ToString, so
        /// numbers are stored as text, and a null property leaves the cell blank.
        /// </summary>
        private void ExportToExcel<T>(List<T> data, string filePath) where T : class
        {
            using var wb = new XLWorkbook();
            var ws = wb.Worksheets.Add("Sheet1");
            var props = typeof(T).GetProperties();
            for (int i = 0; i < props.Length; i++)
            {
                ws.Cell(1, i + 1).Value = props[i].Name;
            }
            for (int r = 0; r < data.Count; r++)
            {
                for (int c = 0; c < props.Length; c++)
                {
                    var v = props[c].GetValue(data[r]);
                    ws.Cell(r + 2, c + 1).Value = v?.ToString();
                }
            }
            wb.SaveAs(filePath);
        }

        /// <summary>
        /// Null and DateTime.MinValue both count as no time and show "-". Any other value is shown
        /// to the minute.
        /// </summary>
        private string FormatDateTime(DateTime? d) =>
            d == null || d == DateTime.MinValue ? "-" : d.Value.ToString("yyyy-MM-dd HH:mm");

        private Task OnPrint() => Task.CompletedTask;
    }
}
