/*
 * Shows a paged, filterable list of trace code usage records, with the page's Blazor render tree
 * built by hand instead of from Razor markup. BuildRenderTree places a ListPageLayout and fills
 * its search, table and pagination slots from three builder methods. The search editors only write
 * into the filter fields. The query runs in BindingDataSource, which is called on initialization,
 * on search or reset (both return to page 1), and when the pager reports a page change.
 * BindingDataSource copies the filter and paging state into a GetTraceCodeParam, runs the DAL
 * query on the thread pool, and replaces TableData and the total count. The Loading flag shows an
 * overlay while the query runs.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Dals;
using Microsoft.AspNetCore.Components;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;
using System.Linq.Expressions;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Models;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Inventory;

/// <summary>
/// The page is reachable only through this route; it declares no route parameters.
/// </summary>
[Route("/management/inventory/trace-code-usage")]
public class TraceCodeUsageList : ComponentBase
{
    /// <summary>
    /// Supplies the default date range used both at first load and on reset, so those two paths
    /// always start from the same range.
    /// </summary>
    [Inject] private DateInitService DateInit { get; set; }
    [Inject] private ModelCreatorService ModelCreator { get; set; }
    [Inject] private AppMessageService Message { get; set; }
    /// <summary>
    /// The only data source for the page; BindingDataSource calls it on a thread-pool thread.
    /// </summary>
    [Inject] private TradeMoncodeDal TradeMoncodeDal { get; set; }

    /// <summary>
    /// Kept in step with the table's selection; SelectedRowsChanged replaces the whole list rather
    /// than editing it.
    /// </summary>
    private List<TraceCodeUsageListDto> SelectedRows = new();
    /// <summary>
    /// Set by the layout's selection-mode toggle and passed to the table's IsMultipleSelect on the
    /// next render.
    /// </summary>
    private bool vMultiSelect = false;
    /// <summary>
    /// True only while BindingDataSource is running, including while its query is awaited; it makes
    /// BuildTableContent add the loading overlay.
    /// </summary>
    private bool Loading;

    /// <summary>
    /// Filter state written directly by the search editors; none of it is sent to the server until
    /// the next BindingDataSource call.
    /// </summary>
    private string vKeyword = "";
    /// <summary>
    /// The selects hold raw integer option values, which are cast to the GoodsType and OrderType
    /// enums only when the query parameter is built.
    /// </summary>
    private int? vGoodType = null;
    private int? vOrderType = null;
    private DateTime? vStartDate = null;
    private DateTime? vEndDate = null;
    private List<TraceCodeUsageListDto> TableData = new();
    /// <summary>
    /// PageIndex is 1-based, and Total is overwritten from each successful query result; the
    /// row-number column and the pager both read this object.
    /// </summary>
    private AppPagination vPagerInfo = new(){PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, Total = 0};

    /// <summary>
    /// Sequence numbers are literal constants so the renderer can match frames between renders; a
    /// new frame needs a number not already used in the same builder.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
        {
            frame.AddMarkupContent(2, "<div class=\"page-title\">追溯码使用记录</div>");
            frame.OpenComponent<ListPageLayout>(3);
            frame.AddAttribute(4, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => { vMultiSelect = v; }));
            frame.AddAttribute(5, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
            frame.AddAttribute(6, "SearchContent", (RenderFragment)BuildSearchContent);
            frame.AddAttribute(106, "TableContent", (RenderFragment)BuildTableContent);
            frame.AddAttribute(287, "PaginationContent", (RenderFragment)BuildPaginationContent);
            frame.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// A change in a date, keyword or select updates its field only; the list reloads on the query
    /// button, on Enter in the keyword box, or on reset.
    /// </summary>
    private void BuildSearchContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "flex gap-4 flex-wrap items-center");

        builder.OpenComponent<EditableDatePicker<DateTime?>>(9);
        builder.AddAttribute(10, "Placeholder", "开始日期");
        builder.AddAttribute(11, "Format", "yyyy-MM-dd");
        builder.AddAttribute(12, "Style", "width: 160px;");
        builder.AddAttribute(13, "Value", vStartDate);
        builder.AddAttribute(14, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => { vStartDate = value; }));
        builder.CloseComponent();

        builder.AddMarkupContent(16, "<span class=\"text-slate-400\">至</span>");

        builder.OpenComponent<EditableDatePicker<DateTime?>>(17);
        builder.AddAttribute(18, "Placeholder", "结束日期");
        builder.AddAttribute(19, "Format", "yyyy-MM-dd");
        builder.AddAttribute(20, "Style", "width: 160px;");
        builder.AddAttribute(21, "Value", vEndDate);
        builder.AddAttribute(22, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => { vEndDate = value; }));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Input<string>>(24);
        builder.AddAttribute(25, "Placeholder", "追溯码 / 单据编号 / 商品编码/名称 / 批号");
        builder.AddAttribute(26, "Style", "width: 300px;");
        // Pressing Enter in the keyword box runs the same search as the query button, so it also
        // returns to page 1.
        builder.AddAttribute(27, "OnPressEnter", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchClick));
        builder.AddAttribute(28, "Value", vKeyword);
        builder.AddAttribute(29, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { vKeyword = value; }));
        builder.AddAttribute(30, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
        builder.CloseComponent();

        // Each option value here is cast straight to OrderType without checking, so it must equal
        // the numeric value of the intended enum member.
        builder.OpenComponent<AntDesign.Select<int?, int?>>(32);
        builder.AddAttribute(33, "Placeholder", "单据类型");
        builder.AddAttribute(34, "Style", "width: 140px;");
        // Clearing the select sets the field back to null, and null is passed to the query as-is.
        builder.AddAttribute(35, "AllowClear", true);
        builder.AddAttribute(36, "Value", vOrderType);
        builder.AddAttribute(37, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => { vOrderType = value; }));
        builder.AddAttribute(38, "ValueExpression", (Expression<Func<int?>>)(() => vOrderType));
        builder.AddAttribute(39, "SelectOptions", (RenderFragment)(options =>
        {
            AddSelectOption(options, 40, 2, "采购收货");
            AddSelectOption(options, 44, 3, "入库");
            AddSelectOption(options, 48, 4, "采购退出");
            AddSelectOption(options, 52, 5, "销售");
            AddSelectOption(options, 56, 6, "销售退入");
            AddSelectOption(options, 60, 19, "拆零");
            AddSelectOption(options, 64, 8, "销毁");
        }));
        builder.CloseComponent();

        // Same rule as the order-type select: these integers are cast directly to GoodsType when
        // the query is built.
        builder.OpenComponent<AntDesign.Select<int?, int?>>(68);
        builder.AddAttribute(69, "Placeholder", "商品类型");
        builder.AddAttribute(70, "Style", "width: 140px;");
        builder.AddAttribute(71, "AllowClear", true);
        builder.AddAttribute(72, "Value", vGoodType);
        builder.AddAttribute(73, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => { vGoodType = value; }));
        builder.AddAttribute(74, "ValueExpression", (Expression<Func<int?>>)(() => vGoodType));
        builder.AddAttribute(75, "SelectOptions", (RenderFragment)(options =>
        {
            AddSelectOption(options, 76, 1, "西药");
            AddSelectOption(options, 80, 2, "中成药");
            AddSelectOption(options, 84, 3, "中药饮片");
            AddSelectOption(options, 88, 5, "医疗器械");
            AddSelectOption(options, 92, 6, "保健品");
        }));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(96);
        builder.AddAttribute(97, "Type", "primary");
        builder.AddAttribute(98, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        builder.AddAttribute(99, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(100, "查询")));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(102);
        builder.AddAttribute(103, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
        builder.AddAttribute(104, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(105, "重置")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Uses sequence, sequence + 1 and sequence + 2, so call sites are spaced four apart; for
    /// example, the option at 40 takes 40–42 and the next starts at 44.
    /// </summary>
    private static void AddSelectOption(RenderTreeBuilder builder, int sequence, int value, string label)
    {
        builder.OpenComponent<AntDesign.SelectOption<int?, int?>>(sequence);
        builder.AddAttribute(sequence + 1, "Value", (int?)value);
        builder.AddAttribute(sequence + 2, "Label", label);
        builder.CloseComponent();
    }

    /// <summary>
    /// The table's own paging, search and toolbars are turned off because paging is done on the
    /// server through the pagination slot. Virtual scrolling relies on the fixed 42-pixel row
    /// height.
    /// </summary>
    private void BuildTableContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Table<TraceCodeUsageListDto>>(107);
        builder.AddAttribute(108, "Items", (IEnumerable<TraceCodeUsageListDto>)TableData);
        builder.AddAttribute(109, "IsBordered", true);
        builder.AddAttribute(110, "ShowEmpty", true);
        builder.AddAttribute(111, "EmptyText", "未查询到使用记录");
        builder.AddAttribute(112, "IsMultipleSelect", vMultiSelect);
        builder.AddAttribute(113, "ShowToolbar", false);
        builder.AddAttribute(114, "ShowSearch", false);
        builder.AddAttribute(115, "ShowExtendButtons", false);
        builder.AddAttribute(116, "ShowDefaultButtons", false);
        builder.AddAttribute(117, "IsPagination", false);
        builder.AddAttribute(118, "ClickToSelect", true);
        builder.AddAttribute(119, "ScrollMode", ScrollMode.Virtual);
        builder.AddAttribute(120, "RowHeight", 42f);
        builder.AddAttribute(121, "SelectedRows", SelectedRows);
        builder.AddAttribute(122, "SelectedRowsChanged", EventCallback.Factory.Create<List<TraceCodeUsageListDto>>(this, value => { SelectedRows = value; }));
        // The context row is used only to give each column its field binding; cell content comes
        // from each column's template.
        builder.AddAttribute(123, "TableColumns", (RenderFragment<TraceCodeUsageListDto>)(context => columns => BuildColumns(columns, context)));
        builder.CloseComponent();

        // The overlay is emitted after the table, so it exists only for renders that happen while
        // Loading is true.
        if (Loading)
        {
            builder.AddMarkupContent(286, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div> <span>数据加载中...</span></div></div>");
        }
    }

    /// <summary>
    /// Each column binds a property of the context row as Field, with a matching setter and
    /// expression. What is shown comes from the template reading item.Row.
    /// </summary>
    private void BuildColumns(RenderTreeBuilder builder, TraceCodeUsageListDto context)
    {
        // Row numbers are the row's position in the current page plus the offset of earlier pages.
        // For example, on page 3 with size 20, the third row (index 2) shows 2 + 1 + 40 = 43.
        AddColumn(builder, 124, "序号", 60, Alignment.Center, context.Id, value => context.Id = value, () => context.Id,
            item => cell => cell.AddContent(132, TableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize));

        AddColumn(builder, 134, "操作时间", 170, Alignment.Center, context.OrderTime, value => context.OrderTime = value, () => context.OrderTime,
            item => cell =>
            {
                cell.OpenElement(142, "span");
                cell.AddAttribute(143, "class", "cell-datetime");
                // A null OrderTime shows as "-" instead of an empty cell.
                cell.AddContent(144, item.Row.OrderTime?.ToString("yyyy-MM-dd HH:mm:ss") ?? "-");
                cell.CloseElement();
            });

        AddColumn(builder, 146, "单据类型", 100, Alignment.Center, context.OrderType, value => context.OrderType = value, () => context.OrderType,
            item => cell =>
            {
                // The helper returns a pair: Item1 is the tag colour and Item2 is the label text.
                var style = TraceCodePageHelpers.GetOrderTypeStyle(item.Row.OrderType);
                cell.OpenComponent<AntDesign.Tag>(154);
                cell.AddAttribute(155, "Color", style.Item1);
                cell.AddAttribute(156, "ChildContent", (RenderFragment)(tag => tag.AddContent(157, style.Item2)));
                cell.CloseComponent();
            });

        AddColumn(builder, 159, "单据编号", 200, null, context.OrderNo, value => context.OrderNo = value, () => context.OrderNo,
            item => cell =>
            {
                cell.OpenElement(166, "span");
                cell.AddAttribute(167, "class", "cell-order-no-plain");
                cell.AddContent(168, item.Row.OrderNo);
                cell.CloseElement();
            });

        AddColumn(builder, 170, "追溯码", 200, null, context.MonCode, value => context.MonCode = value, () => context.MonCode,
            item => cell =>
            {
                cell.OpenElement(177, "span");
                cell.AddAttribute(178, "class", "cell-trace-code");
                cell.AddContent(179, item.Row.MonCode);
                cell.CloseElement();
            });

        AddColumn(builder, 181, "商品编码", 110, null, context.GoodCode, value => context.GoodCode = value, () => context.GoodCode,
            item => cell =>
            {
                cell.OpenElement(188, "span");
                cell.AddAttribute(189, "class", "cell-good-code");
                cell.AddContent(190, item.Row.GoodCode);
                cell.CloseElement();
            });

        AddColumn(builder, 192, "商品名称", 220, null, context.GoodName, value => context.GoodName = value, () => context.GoodName,
            item => cell =>
            {
                cell.OpenElement(199, "span");
                cell.AddAttribute(200, "class", "cell-goods-name");
                cell.AddContent(201, string.IsNullOrEmpty(item.Row.GoodName) ? "-" : item.Row.GoodName);
                cell.CloseElement();
                // A split-package row (IsChaiLing) gets an extra tag after the name; the name
                // itself is unchanged.
                if (item.Row.IsChaiLing)
                {
                    cell.AddMarkupContent(202, "<span class=\"cell-chailing-tag\">拆零</span>");
                }
            });

        AddColumn(builder, 204, "规格", 150, null, context.Spec, value => context.Spec = value, () => context.Spec,
            item => cell =>
            {
                cell.OpenElement(211, "span");
                cell.AddAttribute(212, "class", "cell-spec");
                cell.AddContent(213, string.IsNullOrEmpty(item.Row.Spec) ? "-" : item.Row.Spec);
                cell.CloseElement();
            });

        AddColumn(builder, 215, "批号", 130, null, context.BatchNo, value => context.BatchNo = value, () => context.BatchNo,
            item => cell =>
            {
                // This column treats whitespace-only batch numbers as missing and shows a muted
                // dash. The name, spec and factory columns test only for null or empty.
                if (!string.IsNullOrWhiteSpace(item.Row.BatchNo))
                {
                    cell.OpenElement(222, "span");
                    cell.AddAttribute(223, "class", "cell-batch-no");
                    cell.AddContent(224, item.Row.BatchNo);
                    cell.CloseElement();
                }
                else
                {
                    cell.AddMarkupContent(225, "<span class=\"cell-muted\">-</span>");
                }
            });

        AddColumn(builder, 227, "数量", 80, Alignment.Center, context.Quantity, value => context.Quantity = value, () => context.Quantity,
            item => cell =>
            {
                cell.OpenElement(235, "span");
                cell.AddAttribute(236, "class", "cell-qty");
                cell.AddContent(237, item.Row.Quantity);
                cell.CloseElement();
            });

        AddColumn(builder, 239, "审核状态", 100, Alignment.Center, context.AuditStatus, value => context.AuditStatus = value, () => context.AuditStatus,
            item => cell =>
            {
                var style = TraceCodePageHelpers.GetAuditStatusStyle(item.Row.AuditStatus);
                cell.OpenComponent<AntDesign.Tag>(247);
                cell.AddAttribute(248, "Color", style.Item1);
                cell.AddAttribute(249, "ChildContent", (RenderFragment)(tag => tag.AddContent(250, style.Item2)));
                cell.CloseComponent();
            });

        AddColumn(builder, 252, "核验", 110, Alignment.Center, context.IsVerify, value => context.IsVerify = value, () => context.IsVerify,
            item => cell =>
            {
                // Verification is checked in order: the row's own flag first; then, if it has a
                // parent code, the parent's flag decides between cyan and orange; otherwise it
                // shows a plain uncoloured "未核验" tag.
                if (item.Row.IsVerify)
                {
                    cell.OpenComponent<AntDesign.Tag>(260);
                    cell.AddAttribute(261, "Color", "green");
                    cell.AddAttribute(262, "ChildContent", (RenderFragment)(tag => tag.AddMarkupContent(263, "已核验")));
                    cell.CloseComponent();
                }
                else if (!string.IsNullOrEmpty(item.Row.ParentCode))
                {
                    if (item.Row.ParentIsVerify)
                    {
                        cell.OpenComponent<AntDesign.Tag>(264);
                        cell.AddAttribute(265, "Color", "cyan");
                        cell.AddAttribute(266, "ChildContent", (RenderFragment)(tag => tag.AddMarkupContent(267, "父码已核验")));
                        cell.CloseComponent();
                    }
                    else
                    {
                        cell.OpenComponent<AntDesign.Tag>(268);
                        cell.AddAttribute(269, "Color", "orange");
                        cell.AddAttribute(270, "ChildContent", (RenderFragment)(tag => tag.AddMarkupContent(271, "父码未核验")));
                        cell.CloseComponent();
                    }
                }
                else
                {
                    cell.OpenComponent<AntDesign.Tag>(272);
                    cell.AddAttribute(273, "ChildContent", (RenderFragment)(tag => tag.AddMarkupContent(274, "未核验")));
                    cell.CloseComponent();
                }
            });

        AddColumn(builder, 276, "生产厂家", 200, null, context.Factory, value => context.Factory = value, () => context.Factory,
            item => cell =>
            {
                cell.OpenElement(283, "span");
                cell.AddAttribute(284, "class", "cell-factory");
                cell.AddContent(285, string.IsNullOrEmpty(item.Row.Factory) ? "-" : item.Row.Factory);
                cell.CloseElement();
            });
    }

    /// <summary>
    /// Uses offsets +1 to +7 from the given sequence, so call sites must be at least eight apart;
    /// the callers use gaps of 10 or more. When align is null, Align is not set and the column
    /// keeps its default.
    /// </summary>
    private void AddColumn<TType>(RenderTreeBuilder builder, int sequence, string text, int width, Alignment? align,
        TType field, Action<TType> fieldChanged, Expression<Func<TType>> fieldExpression,
        RenderFragment<TableColumnContext<TraceCodeUsageListDto, TType>> template)
    {
        builder.OpenComponent<TableColumn<TraceCodeUsageListDto, TType>>(sequence);
        builder.AddAttribute(sequence + 1, "Text", text);
        builder.AddAttribute(sequence + 2, "Width", (int?)width);
        if (align.HasValue)
        {
            builder.AddAttribute(sequence + 3, "Align", align);
        }
        builder.AddAttribute(sequence + 4, "Field", field);
        // Wraps the setter as an EventCallback<TType> bound to this component, matching the
        // column's FieldChanged parameter type.
        builder.AddAttribute(sequence + 5, "FieldChanged", EventCallback.Factory.Create(this, fieldChanged));
        builder.AddAttribute(sequence + 6, "FieldExpression", fieldExpression);
        builder.AddAttribute(sequence + 7, "Template", template);
        builder.CloseComponent();
    }

    /// <summary>
    /// BindingDataSource reads vPagerInfo, so the new index or size must be written through
    /// PageIndexChanged or PageSizeChanged before OnPageChanged fires for the reload to fetch the
    /// requested page. Changing the size does not reset the index here.
    /// </summary>
    private void BuildPaginationContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ListPagePagination>(288);
        builder.AddAttribute(289, "Total", vPagerInfo.Total);
        builder.AddAttribute(290, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
        builder.AddAttribute(291, "PageIndex", vPagerInfo.PageIndex);
        builder.AddAttribute(292, "PageIndexChanged", EventCallback.Factory.Create<int>(this, value => { vPagerInfo.PageIndex = value; }));
        builder.AddAttribute(293, "PageSize", vPagerInfo.PageSize);
        builder.AddAttribute(294, "PageSizeChanged", EventCallback.Factory.Create<int>(this, value => { vPagerInfo.PageSize = value; }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The defaults are set before the first query so that query is bounded by the default range.
    /// Because the DAL call is awaited, the page can render once with the overlay before the data
    /// arrives.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        await BindingDataSource();
    }

    /// <summary>
    /// Builds the query from the current filter and paging fields, runs it, and replaces the page
    /// data. It is shared by initialization, search, reset and page changes, so any new filter
    /// field must be copied into the parameter here.
    /// </summary>
    private async Task BindingDataSource()
    {
        Loading = true;
        try
        {
            var input = ModelCreator.Create<GetTraceCodeParam>();
            // A null keyword is sent as an empty string.
            input.Keyword = vKeyword ?? "";
            input.StartTime = vStartDate;
            input.EndTime = vEndDate;
            // A null select value is passed to the query as null.
            input.GoodType = vGoodType.HasValue ? (GoodsType?)vGoodType.Value : null;
            input.OrderType = vOrderType.HasValue ? (OrderType?)vOrderType.Value : null;
            // A fresh PagerInfo is built on each call, copying only the index and size; the total
            // comes back in the result.
            input.PagerInfo = new PagerInfo
            {
                PageIndex = vPagerInfo.PageIndex,
                PageSize = vPagerInfo.PageSize
            };

            // The DAL call is synchronous, so it is run on the thread pool to keep the component
            // free to render while it runs.
            var result = await Task.Run(() => TradeMoncodeDal.GetTraceCodeUsageList(input));

            // A null result leaves the previous rows and total in place; a result with null Values
            // empties the table but still updates the total.
            if (result != null)
            {
                TableData = result.Values ?? new List<TraceCodeUsageListDto>();
                // The total count is narrowed to int for the pager.
                vPagerInfo.Total = (int)result.TotalCount;
            }
        }
        catch (Exception ex)
        {
            await Message.Error($"加载追溯码使用记录失败: {ex.Message}");
        }
        finally
        {
            // Cleared in finally so the overlay goes away after both success and failure.
            Loading = false;
        }
    }

    /// <summary>
    /// Returns to page 1 so a new filter does not start on a page past the end of a smaller result.
    /// </summary>
    private async Task OnSearchClick()
    {
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
        StateHasChanged();
    }

    /// <summary>
    /// Restores every filter to its initial state, including the default date range, then reloads
    /// from page 1.
    /// </summary>
    private async Task OnResetClick()
    {
        vKeyword = "";
        vGoodType = null;
        vOrderType = null;
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
        StateHasChanged();
    }

    private Task OnPrint()
    {
        return Task.CompletedTask;
    }

}
