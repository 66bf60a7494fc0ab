/*
 * Blazor page that lists purchase-return detail lines in pages. On startup it sets a default date
 * range from DateInit, then loads one page of rows through TradeRtnoutDal into tableData, with the
 * total count stored in vPagerInfo. Search and reset both return to page 1 before reloading, and
 * reset also restores the keyword and the default dates. Each row can open a trace-code drawer for
 * its line. Export writes the rows currently loaded to an xlsx temp file and streams it to the
 * browser. Load and export errors are shown as messages instead of being thrown.
 */
using AntDesign;
using AntDesign.TableModels;
using ClosedXML.Excel;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase
{
    [Route("/management/purchase-return/detail")]
    public partial class PurchaseReturnDetail : ComponentBase
    {
        /// <summary>
        /// Tabs shown by the frame; the last key equals ActiveTab's initial value, which marks this
        /// page as the active one.
        /// </summary>
        private List<FrameContainer.TabItem> Tabs = new List<FrameContainer.TabItem>
        {
            new() { Key = "purchase", Name = "采购订单", Path = "/management/purchase" },
            new() { Key = "purchase-in", Name = "采购入库", Path = "/purchase-in" },
            new() { Key = "purchase-receive", Name = "采购收货验收", Path = "/purchase-receive" },
            new() { Key = "purchase-reject", Name = "采购拒收", Path = "/purchase-reject" },
            new() { Key = "purchase-return", Name = "采购退货", Path = "/purchase-return" },
            new() { Key = "purchase-return-detail", Name = "退货明细", Path = "/purchase-return/detail" }
        };

        [Inject] private DateInitService DateInit { get; set; } = null!;
        [Inject] private ModelCreatorService ModelCreator { get; set; } = null!;
        [Inject] private TradeRtnoutDal TradeRtnoutDal { get; set; } = null!;
        [Inject] private AppMessageService MessageService { get; set; } = null!;
        [Inject] private NavigationManager NavigationManager { get; set; } = null!;
        [Inject] private BootstrapBlazor.Components.DownloadService Download { get; set; } = null!;

        // ── 查询条件 ──
        private string? vKeyword = "";

        // ── 表格数据 ──
        private List<RtnoutListDto> tableData = new();
        private List<RtnoutListDto> SelectedRows = new();
        /// <summary>
        /// Paging state shared by the query and the table; Total is overwritten from the data layer
        /// after each successful load.
        /// </summary>
        private AppPagination vPagerInfo = new() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, Total = 0 };
        private bool vMultiSelect = false;

        // ── 追溯码弹窗 ──
        private OrderLineTraceCodeDrawer? UcTraceCodeDrawer;

        // 日期（预初始化解决 CS0236）
        private DateTime? vStartTime;
        /// <summary>
        /// Both bounds are nullable; a null end is passed on as null rather than being shifted.
        /// </summary>
        private DateTime? vEndTime;

        // 加载状态
        private bool loading = false;

        // 当前激活的 Tab
        private string ActiveTab { get; set; } = "purchase-return-detail";

        /// <summary>
        /// The dates must be set before the first load, because BindingDataSource reads them to
        /// build the query.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // 预初始化日期默认值
            vStartTime = DateInit.GetDefaultStart();
            vEndTime = DateInit.GetDefaultEnd();

            await BindingDataSource();
        }

        /// <summary>
        /// 加载退货明细数据
        /// </summary>
        private async Task BindingDataSource()
        {
            try
            {
                loading = true;

                // The query is rebuilt on every call from the current keyword, dates and page
                // fields.
                var param = ModelCreator.Create<BaseGetOrderDetailParam>();
                // A blank or whitespace-only keyword is sent as null.
                param.Keyword = string.IsNullOrWhiteSpace(vKeyword) ? null : vKeyword;
                param.StartTime = vStartTime;
                // The end is moved to midnight of the next day, so a chosen end of 15:30 on some
                // day becomes 00:00 of the following day and rows from any time on the end day
                // fall before it.
                param.EndTime = vEndTime.HasValue ? vEndTime.Value.Date.AddDays(1) : null;
                param.PagerInfo = new()
                {
                    PageIndex = vPagerInfo.PageIndex,
                    PageSize = vPagerInfo.PageSize
                };

                // The data-layer call is synchronous, so it runs on the thread pool to keep the UI
                // responsive.
                var data = await Task.Run(() => TradeRtnoutDal.GetRtnoutDetailList(param));
                // A null result empties the table and sets Total to 0; TotalCount is cast down to
                // int.
                tableData = data?.Values ?? new List<RtnoutListDto>();
                vPagerInfo.Total = (int)(data?.TotalCount ?? 0);
            }
            catch (Exception ex)
            {
                // If loading fails, the previous rows and total are kept, because they are
                // assigned only after the call succeeds.
                await MessageService.Error($"加载失败: {ex.Message}");
            }
            finally
            {
                // The loading flag is cleared on both success and failure.
                loading = false;
            }
        }

        private async Task OnSearchClick()
        {
            // The page resets to 1 because the new filter may return fewer pages than the current
            // index.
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

        private void OnTabChange(string tabKey)
        {
            ActiveTab = tabKey;
        }

        private async Task OnViewTraceCodesClick(RtnoutListDto item)
        {
            // The drawer reference stays null until the component has rendered, and clicks before
            // then are ignored.
            if (UcTraceCodeDrawer is null) return;

            // The drawer receives this line's fields, the order type fixed to purchase return, and
            // the row Id as a string list id.
            await UcTraceCodeDrawer.ShowAsync(
                orderType: OrderType.PurRtnout,
                orderNo: item.OrderNo,
                listId: item.Id.ToString(),
                goodCode: item.GoodCode,
                goodName: item.GoodName,
                spec: item.Spec,
                factory: item.Factory,
                batchNo: item.BatchNo,
                quantity: item.Quantity,
                isChaiLing: item.IsChaiLing
            );
        }

        private async Task OnPrint()
        {
            try
            {
                // This guard also protects rows.First() below, which would throw on an empty list.
                if (tableData.Count == 0)
                {
                    await MessageService.Warning("当前列表无数据可导出");
                    return;
                }

                var exportPath = await Task.Run(() =>
                {
                    // Only the page in tableData is exported, not every matching record; the
                    // property names of the anonymous type become the column headers.
                    var rows = tableData.Select(x => new
                    {
                        单据号 = x.OrderNo,
                        单据日期 = x.OrderTime.ToString("yyyy-MM-dd"),
                        商品编码 = x.GoodCode,
                        商品名称 = x.GoodName,
                        规格 = x.Spec,
                        生产厂家 = x.Factory,
                        单位 = x.Unit,
                        货批号 = x.BatchNo,
                        数量 = x.Quantity,
                        价格 = x.Price,
                        金额 = x.TotalAmt,
                        供货商名称 = x.SupplierName
                    }).ToList();

                    // The file name is stamped to the second, so two exports within the same
                    // second write to the same path.
                    var tempFile = Path.Combine(Path.GetTempPath(), $"退货明细_{DateTime.Now:yyyyMMddHHmmss}.xlsx");
                    using (var workbook = new XLWorkbook())
                    {
                        var ws = workbook.Worksheets.Add("退货明细");
                        // Header texts go in row 1 and data starts at row 2; both use column
                        // indices shifted by one because cells are 1-based.
                        var columnNames = rows.First().GetType().GetProperties();
                        for (int i = 0; i < columnNames.Length; i++)
                            ws.Cell(1, i + 1).Value = columnNames[i].Name;
                        for (int r = 0; r < rows.Count; r++)
                        {
                            for (int c = 0; c < columnNames.Length; c++)
                            {
                                // Each value is converted with ToString, so numbers and prices are
                                // written to the sheet as text.
                                var value = columnNames[c].GetValue(rows[r])?.ToString();
                                ws.Cell(r + 2, c + 1).Value = value;
                            }
                        }
                        workbook.SaveAs(tempFile);
                    }
                    return tempFile;
                });
                // The file is opened only after the background task has saved and disposed the
                // workbook.
                await using (var stream = File.OpenRead(exportPath))
                {
                    await Download.DownloadFromStreamAsync(new BootstrapBlazor.Components.DownloadOption { FileName = Path.GetFileName(exportPath), FileStream = stream });
                }

                // The success message appears only after the download call has returned without an
                // exception.
                await MessageService.Success("导出成功");
            }
            catch (Exception ex)
            {
                await MessageService.Error($"导出失败: {ex.Message}");
            }
        }
    }
}
