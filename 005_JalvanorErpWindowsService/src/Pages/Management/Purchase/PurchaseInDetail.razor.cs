/*
 * Shows one page of received-stock lines inside a tabbed frame, with date and keyword filters, a
 * trace-code drawer per row and a workbook export. The render tree is built by hand:
 * BuildRenderTree wraps BuildPageContent, which fills the list layout with the search, table and
 * pagination fragments. Those fragments read the filter fields, tableData and vPagerInfo as their
 * state. The search, reset, page-change and first-load paths all end in BindingDataSource, which
 * queries the data layer, replaces tableData and sets the total. OnPrint and the row number column
 * work only on the rows already held in tableData.
 */
namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using BootstrapBlazor.Components;
    using ClosedXML.Excel;
    using global::Jalvanor.Erp.Windows.Service.Services;
    using Jalvanor.Erp.Dals;
    using Jalvanor.Erp.Models.Dtos;
    using Jalvanor.Erp.Models.Params;
    using Jalvanor.Erp.Windows.Service.Shared;
    using Jalvanor.Erp.Windows.Service.Shared.Components;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using System;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using AntDesign;
    using Jalvanor.Erp.Models;
    using Jalvanor.Erp.CommonUtils;
    using Jalvanor.Erp.Models.Common.Enums;

    /// <summary>
    /// Received-stock line listing for one date range and keyword, one page at a time. Each row can
    /// open its trace codes, and the loaded page can be exported to a workbook that is sent to the browser.
    /// </summary>
    [Route("/management/purchase-in/detail")]
    public class PurchaseInDetail : ComponentBase
    {
        /// <summary>
        /// Injected services provide default dates, the data-layer query, parameter creation, user
        /// messages and the browser download used by this page.
        /// </summary>
        [Inject] private DateInitService DateInit { get; set; } = default!;
        [Inject] private PrintBridgeService PrintBridgeService { get; set; } = default!;
        [Inject] private ModelCreatorService ModelCreator { get; set; } = default!;
        [Inject] private TradeBuyinDal TradeBuyinDal { get; set; } = default!;
        [Inject] private AppMessageService MessageService { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private DownloadService Download { get; set; } = default!;

        /// <summary>
        /// Tab set handed to FrameContainer; the Key values are what ActiveTab holds and what
        /// BuildPageContent compares against.
        /// </summary>
        private List<FrameContainer.TabItem> Tabs = new()
        {
            new FrameContainer.TabItem { Key = "purchase", Name = "采购订单", Path = "/management/purchase" },
            new FrameContainer.TabItem { Key = "purchase-in", Name = "采购入库", Path = "/purchase-in" },
            new FrameContainer.TabItem { Key = "purchase-in-detail", Name = "入库明细", Path = "/purchase-in/detail" },
            new FrameContainer.TabItem { Key = "purchase-receive", Name = "采购收货验收", Path = "/purchase-receive" },
            new FrameContainer.TabItem { Key = "purchase-reject", Name = "采购拒收", Path = "/purchase-reject" },
            new FrameContainer.TabItem { Key = "purchase-return", Name = "采购退货", Path = "/purchase-return" },
        };
        /// <summary>
        /// Starts on this page's own key, so the content renders on first load; any other key hides
        /// it.
        /// </summary>
        private string ActiveTab { get; set; } = "purchase-in-detail";
        private string vKeyword = "";
        private bool vMultiSelect = false;
        /// <summary>
        /// Holds only the currently loaded page and is replaced, not appended to, on each load.
        /// Export and row numbering read from it.
        /// </summary>
        private List<Jalvanor.Erp.Models.Dtos.BuyinListDto> tableData = new();
        /// <summary>
        /// PageIndex is 1-based and is sent to the query as is; Total is overwritten with the
        /// server count after each load.
        /// </summary>
        private AppPagination vPagerInfo = new()
        {
            PageIndex = 1,
            PageSize = Jalvanor.Erp.Models.PagerInfo.DefaultListPageSize,
            Total = 0
        };

        /// <summary>
        /// Set by the component reference capture during rendering, so it is null until the drawer
        /// has rendered once.
        /// </summary>
        private OrderLineTraceCodeDrawer? UcTraceCodeDrawer;
        /// <summary>
        /// The end date is widened to the start of the next day before querying; the start date is
        /// sent unchanged.
        /// </summary>
        private DateTime? vStartTime { get; set; }
        private DateTime? vEndTime { get; set; }
        /// <summary>
        /// True while BindingDataSource runs; the table fragment shows an overlay while it is set.
        /// </summary>
        private bool loading;

        /// <summary>
        /// Sequence numbers here are fixed literals, so Blazor's diffing matches each frame by
        /// position across renders. Keep them constant when adding attributes.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FrameContainer>(0);
            builder.AddAttribute(1, "Tabs", Tabs);
            builder.AddAttribute(2, "ChangeTab", EventCallback.Factory.Create<string>(this, OnTabChange));
            builder.AddAttribute(3, "ModelValue", ActiveTab);
            builder.AddAttribute(4, "ModelValueChanged", EventCallback.Factory.Create<string>(this, value => ActiveTab = value));
            // Page content is passed as a delegate, so the frame calls BuildPageContent on each of
            // its own renders and sees the current ActiveTab.
            builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildPageContent);
            builder.CloseComponent();
        }

        private void BuildPageContent(RenderTreeBuilder builder)
        {
            // When another tab is active, nothing is rendered, including the trace drawer, so
            // UcTraceCodeDrawer keeps its last captured instance.
            if (ActiveTab != "purchase-in-detail")
            {
                return;
            }
            // The drawer is rendered ahead of the list so the reference exists before any row's
            // trace link can be clicked.
            builder.OpenComponent<OrderLineTraceCodeDrawer>(0);
            builder.AddComponentReferenceCapture(1, value => UcTraceCodeDrawer = (OrderLineTraceCodeDrawer)value);
            builder.CloseComponent();
            builder.AddMarkupContent(2, "<div class=\"page-title\">入库单明细</div>");
            builder.OpenComponent<ListPageLayout>(3);
            // Toggling selection mode only flips vMultiSelect, which the table fragment passes on
            // as IsMultipleSelect at its next render.
            builder.AddAttribute(4, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, value => vMultiSelect = value));
            builder.AddAttribute(5, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
            builder.AddAttribute(6, "SearchContent", (RenderFragment)BuildSearchContent);
            builder.AddAttribute(7, "TableContent", (RenderFragment)BuildTableContent);
            builder.AddAttribute(8, "PaginationContent", (RenderFragment)BuildPaginationContent);
            builder.CloseComponent();
        }

        private void BuildSearchContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex gap-4 flex-wrap items-center");

            builder.OpenComponent<EditableDatePicker<DateTime?>>(2);
            builder.AddAttribute(3, "Placeholder", "开始日期");
            builder.AddAttribute(4, "Style", "width: 160px;");
            builder.AddAttribute(5, "Format", "yyyy-MM-dd");
            builder.AddAttribute(6, "Value", vStartTime);
            builder.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vStartTime = value));
            builder.CloseComponent();

            builder.OpenComponent<EditableDatePicker<DateTime?>>(8);
            builder.AddAttribute(9, "Placeholder", "结束日期");
            builder.AddAttribute(10, "Style", "width: 160px;");
            builder.AddAttribute(11, "Format", "yyyy-MM-dd");
            builder.AddAttribute(12, "Value", vEndTime);
            builder.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vEndTime = value));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Input<string>>(14);
            builder.AddAttribute(15, "Placeholder", "商品名称、编码、助记码");
            builder.AddAttribute(16, "Style", "width: 200px;");
            builder.AddAttribute(17, "Value", vKeyword);
            builder.AddAttribute(18, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vKeyword = value));
            // The input receives a ValueExpression alongside Value and ValueChanged, which
            // AntDesign input components use to bind the field.
            builder.AddAttribute(19, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Button>(20);
            builder.AddAttribute(21, "Type", "primary");
            builder.AddAttribute(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
            builder.AddAttribute(23, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(0, "查询")));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Button>(24);
            builder.AddAttribute(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
            builder.AddAttribute(26, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(0, "重置")));
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void BuildTableContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BootstrapBlazor.Components.Table<BuyinListDto>>(0);
            builder.AddAttribute(1, "Items", tableData);
            builder.AddAttribute(2, "IsSort", "false");
            builder.AddAttribute(3, "IsBordered", true);
            builder.AddAttribute(4, "ShowEmpty", true);
            builder.AddAttribute(5, "EmptyText", "未查询到相关数据");
            builder.AddAttribute(6, "IsMultipleSelect", vMultiSelect);
            builder.AddAttribute(7, "ShowToolbar", false);
            builder.AddAttribute(8, "ShowSearch", false);
            builder.AddAttribute(9, "ShowExtendButtons", false);
            builder.AddAttribute(10, "ShowDefaultButtons", false);
            builder.AddAttribute(11, "IsPagination", false);
            builder.AddAttribute(12, "ClickToSelect", true);
            // Virtual scrolling is combined with a fixed 600-pixel height, because the table needs
            // a bounded height to render rows virtually.
            builder.AddAttribute(13, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
            builder.AddAttribute(14, "Height", (int?)600);
            // A column set is built per row context. Each column lambda binds to that context row,
            // while cell templates read item.Row.
            builder.AddAttribute(15, "TableColumns", (RenderFragment<BuyinListDto>)(context => columns => BuildTableColumns(columns, context)));
            builder.CloseComponent();
            // The overlay markup follows the table in the same fragment and appears only while
            // loading is true.
            if (loading)
            {
                builder.AddMarkupContent(16, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                            <span>数据加载中...</span></div></div>");
            }
        }

        private void BuildTableColumns(RenderTreeBuilder builder, BuyinListDto context)
        {
            // The displayed number adds the page offset to the row's position in tableData. For
            // example, on page 3 with page size 20, the fifth row (index 4) shows 4 + 1 + 2 × 20 =
            // 45.
            AddColumn(builder, 0, "序号", 60, context.Id, value => context.Id = value, () => context.Id,
                align: BootstrapBlazor.Components.Alignment.Center,
                template: item => cell => cell.AddContent(0, tableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize));
            AddColumn(builder, 1, "订单编号", 180, context.OrderNo, value => context.OrderNo = value, () => context.OrderNo);
            AddColumn(builder, 2, "商品类型", 100, context.GoodTypeName, value => context.GoodTypeName = value, () => context.GoodTypeName);
            AddColumn(builder, 3, "商品编码", 120, context.GoodCode, value => context.GoodCode = value, () => context.GoodCode);
            AddColumn(builder, 4, "商品名称", 180, context.GoodName, value => context.GoodName = value, () => context.GoodName);
            AddColumn(builder, 5, "生产厂家", 200, context.Factory, value => context.Factory = value, () => context.Factory);
            AddColumn(builder, 6, "供货商", 150, context.SupplierName, value => context.SupplierName = value, () => context.SupplierName);
            AddColumn(builder, 7, "数量", 80, context.Quantity, value => context.Quantity = value, () => context.Quantity);
            AddColumn(builder, 8, "单位", 70, context.GoodsUnit, value => context.GoodsUnit = value, () => context.GoodsUnit);
            // A template replaces the plain bool text with a tag whose colour and label both come
            // from IsChaiLing.
            AddColumn(builder, 9, "是否拆零", 80, context.IsChaiLing, value => context.IsChaiLing = value, () => context.IsChaiLing,
                template: item => cell =>
                {
                    cell.OpenComponent<AntDesign.Tag>(0);
                    cell.AddAttribute(1, "Color", item.Row.IsChaiLing ? "blue" : "default");
                    cell.AddAttribute(2, "ChildContent", (RenderFragment)(tag => tag.AddContent(0, item.Row.IsChaiLing ? "是" : "否")));
                    cell.CloseComponent();
                });
            AddColumn(builder, 10, "价格", 100, context.Price, value => context.Price = value, () => context.Price, formatString: "N2");
            AddColumn(builder, 11, "合计金额", 100, context.TotalAmt, value => context.TotalAmt = value, () => context.TotalAmt, formatString: "N2");
            AddColumn(builder, 12, "订单时间", 160, context.OrderTime, value => context.OrderTime = value, () => context.OrderTime, formatString: "yyyy-MM-dd HH:mm:ss");
            AddColumn(builder, 13, "规格", 150, context.Spec, value => context.Spec = value, () => context.Spec);
            AddColumn(builder, 14, "批准文号", 150, context.Aprvno, value => context.Aprvno = value, () => context.Aprvno);
            // The action column binds to Id only to give the column a field type. Its template
            // renders a trace link instead of the Id, and it is marked fixed.
            AddColumn(builder, 15, "操作", 80, context.Id, value => context.Id = value, () => context.Id,
                isFixed: true,
                template: item => cell =>
                {
                    cell.OpenElement(0, "div");
                    cell.AddAttribute(1, "class", "action-btns");
                    cell.OpenElement(2, "a");
                    cell.AddAttribute(3, "class", "btn-action-trace");
                    // The closure captures item.Row, so each link opens the drawer for its own
                    // row.
                    cell.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnViewTraceCodesClick(item.Row)));
                    cell.AddMarkupContent(5, "追溯码");
                    cell.CloseElement();
                    cell.CloseElement();
                });
        }

        /// <summary>
        /// Adds one TableColumn with the shared attributes. Optional attributes (alignment, fixed,
        /// format, template) are emitted only when supplied, so the column's own defaults apply
        /// otherwise.
        /// </summary>
        private void AddColumn<TValue>(
            RenderTreeBuilder builder,
            int sequence,
            string text,
            int width,
            TValue field,
            Action<TValue> fieldChanged,
            Expression<Func<TValue>> fieldExpression,
            string? formatString = null,
            bool isFixed = false,
            BootstrapBlazor.Components.Alignment? align = null,
            RenderFragment<BootstrapBlazor.Components.TableColumnContext<BuyinListDto, TValue>>? template = null)
        {
            // The region gives each column its own sequence space, so every call can reuse 0–9
            // internally without clashing with other columns.
            builder.OpenRegion(sequence);
            builder.OpenComponent<BootstrapBlazor.Components.TableColumn<BuyinListDto, TValue>>(0);
            builder.AddAttribute(1, "Text", text);
            builder.AddAttribute(2, "Width", (int?)width);
            if (align.HasValue)
            {
                builder.AddAttribute(3, "Align", align);
            }
            if (isFixed)
            {
                builder.AddAttribute(4, "Fixed", true);
            }
            if (formatString != null)
            {
                builder.AddAttribute(5, "FormatString", formatString);
            }
            builder.AddAttribute(6, "Field", field);
            builder.AddAttribute(7, "FieldChanged", EventCallback.Factory.Create<TValue>(this, fieldChanged));
            builder.AddAttribute(8, "FieldExpression", fieldExpression);
            if (template != null)
            {
                builder.AddAttribute(9, "Template", template);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Page index and size changes write straight into vPagerInfo, while OnPageChanged triggers
        /// the reload that reads them.
        /// </summary>
        private void BuildPaginationContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ListPagePagination>(0);
            builder.AddAttribute(1, "Total", vPagerInfo.Total);
            builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
            builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
            builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, value => vPagerInfo.PageIndex = value));
            builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
            builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, value => vPagerInfo.PageSize = value));
            builder.CloseComponent();
        }

        /// <summary>
        /// Default dates are set before the first query, so the initial list is already filtered by
        /// the default range.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            vStartTime = DateInit.GetDefaultStart();
            vEndTime = DateInit.GetDefaultEnd();
            await BindingDataSource();
        }

        /// <summary>
        /// Builds query parameters from the filter fields and the pager, then runs the data-layer
        /// call on the thread pool. The result replaces tableData and Total. On an exception the
        /// previous rows and total are kept and only an error message is shown.
        /// </summary>
        private async Task BindingDataSource()
        {
            try
            {
                loading = true;
                var param = ModelCreator.Create<GetBuyinDetailListParam>();
                // A blank or whitespace-only keyword is sent as null instead of as the raw text.
                param.Keyword = string.IsNullOrWhiteSpace(vKeyword) ? null : vKeyword;
                param.StartTime = vStartTime;
                // The time part is dropped and one day is added, so an end of day D at 15:30
                // becomes 00:00 of day D+1. This lets the range reach the end of the chosen day.
                param.EndTime = vEndTime?.Date.AddDays(1);
                param.PagerInfo = new PagerInfo
                {
                    PageIndex = vPagerInfo.PageIndex,
                    PageSize = vPagerInfo.PageSize
                };
                
                // The data-layer call is synchronous, so Task.Run keeps it off the component's
                // render thread.
                var result = await Task.Run(() => TradeBuyinDal.GetBuyinDetailList(param));
                // A null result is treated as an empty page with a total of 0.
                tableData = result?.Values ?? new List<BuyinListDto>();
                // The count is narrowed to int for the pagination component.
                vPagerInfo.Total = (int)(result?.TotalCount ?? 0);
            }
            catch (Exception ex)
            {
                await MessageService.Error("加载失败: " + ex.Message);
            }
            finally
            {
                // Runs on both success and failure, so the overlay is always removed once the call
                // ends.
                loading = false;
            }
        }

        private async Task OnSearchClick()
        {
            // A new search always restarts from the first page, so it cannot stay on a page index
            // beyond the new result count.
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        private async Task OnResetClick()
        {
            // Restores the same defaults as the first load, then reloads from page 1.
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

        private async Task OnViewTraceCodesClick(BuyinListDto item)
        {
            // Clicks before the drawer reference is captured are ignored silently.
            if (UcTraceCodeDrawer == null)
            {
                return;
            }
            // The row's identifying fields, quantity and split flag are passed to the drawer, with
            // the line Id converted to a string.
            await UcTraceCodeDrawer.ShowAsync(
                OrderType.Buyin,
                item.OrderNo,
                item.Id.ToString(),
                item.GoodCode,
                item.GoodName,
                item.Spec,
                item.Factory,
                item.BatchNo,
                item.Quantity,
                item.IsChaiLing);
        }

        /// <summary>
        /// Exports only the rows in tableData, which is the currently loaded page and not the whole
        /// filtered result.
        /// </summary>
        private async Task OnPrint()
        {
            try
            {
                // This early return also protects the First() call below, which would throw on an
                // empty list.
                if (tableData.Count == 0)
                {
                    await MessageService.Warning("当前列表无数据可导出");
                    return;
                }
                var exportPath = await Task.Run(() =>
                {
                    // Each row is projected into an anonymous object whose property names become
                    // the header texts. OrderNo keeps its own name, and the order time is reduced
                    // to a date string.
                    var exportData = tableData.Select(x => new
                    {
                        x.OrderNo,
                        进货时间 = x.OrderTime.ToString("yyyy-MM-dd"),
                        药品编号 = x.GoodCode,
                        药品名称 = x.GoodName,
                        规格 = x.Spec,
                        生产企业 = x.Factory,
                        单位 = x.Unit,
                        批号 = x.BatchNo,
                        进货数量 = x.Quantity,
                        单价 = x.Price,
                        总金额 = x.TotalAmt,
                        供应商 = x.SupplierName,
                    }).ToList();
                    // The temp file name carries a timestamp to the second, and that name is also
                    // the one offered to the browser.
                    var path = Path.Combine(Path.GetTempPath(), $"入库明细_{DateTime.Now:yyyyMMddHHmmss}.xlsx");
                    using var wb = new XLWorkbook();
                    var ws = wb.Worksheets.Add("入库明细");
                    // All projected rows share one anonymous type, so the first row's properties
                    // define the columns for every row.
                    var props = exportData.First().GetType().GetProperties();
                    for (int c = 0; c < props.Length; c++)
                        ws.Cell(1, c + 1).Value = props[c].Name;
                    for (int r = 0; r < exportData.Count; r++)
                    {
                        for (int c = 0; c < props.Length; c++)
                            ws.Cell(r + 2, c + 1).Value = props[c].GetValue(exportData[r])?.ToString();
                    }
                    wb.SaveAs(path);
                    return path;
                });
                // The saved file is opened and streamed to the browser, and the stream is disposed
                // once the download call returns.
                await using (var stream = File.OpenRead(exportPath))
                {
                    await Download.DownloadFromStreamAsync(Path.GetFileName(exportPath), stream);
                }
                // Success is reported only after both saving and the download have completed
                // without an exception.
                await MessageService.Success("导出成功");
            }
            catch (Exception ex)
            {
                // Any failure while saving, opening or downloading is reported with the exception
                // text, and no success message is shown.
                await MessageService.Error("导出失败: " + ex.Message);
            }
        }
    }
}
