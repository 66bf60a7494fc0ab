/*
 * Renders a Blazor list page in code rather than markup. The page shows goods batch cost change
 * records, with a date range, keyword and split-status filter, server-side paging and a button
 * that opens the edit page. BuildRenderTree hands four fragments to ListPageLayout; the search,
 * table and pagination fragments read the page's filter and pager fields, and their callbacks
 * write back into those fields. BindingDataSource is the single load path: it sends the current
 * filters and page to InventoryApiDal, replaces TableData and the total, and sets Loading around
 * the call for the overlay. OnSearchClick returns to page 1 before loading, while pager changes
 * load whatever page the pager set.
 */
using System.Linq.Expressions;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BB = BootstrapBlazor.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Inventory;

[Route("/management/inventory/cost-change")]
public class CostChangeList : ComponentBase
{
    [Inject] private DateInitService DateInit { get; set; } = default!;
    [Inject] private AppMessageService Message { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private InventoryApiDal InventoryApiDal { get; set; } = default!;

    /// <summary>
    /// Replaced wholesale by the table's SelectedRowsChanged callback, so it always holds the list
    /// instance the table last reported.
    /// </summary>
    List<GoodsBatchCostChangeRecordDto> SelectedRows = new();
    string vKeyword = "";
    List<GoodsBatchCostChangeRecordDto> TableData = new();
    /// <summary>
    /// Shared paging state, with a 1-based PageIndex. The pagination callbacks write PageIndex and
    /// PageSize, BindingDataSource writes Total, and the row-number column reads all three.
    /// </summary>
    AppPagination vPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = Jalvanor.Erp.Models.PagerInfo.DefaultListPageSize,
        Total = 0
    };

    /// <summary>
    /// Set by ListPageLayout's selection-mode callback and passed to the table as IsMultipleSelect,
    /// so switching mode re-renders the table with or without multi-select.
    /// </summary>
    bool vMultiSelect = false;
    /// <summary>
    /// Filled by the reference capture in BuildTableContent once the table has rendered; before
    /// that it holds the default value.
    /// </summary>
    BootstrapBlazor.Components.Table<GoodsBatchCostChangeRecordDto> dgvList = default!;

    /// <summary>
    /// True only while BindingDataSource is running. BuildTableContent shows the loading overlay
    /// from this flag.
    /// </summary>
    bool Loading = false;
    /// <summary>
    /// Sent unchanged to GetCostChangeList. The radios offer 0 for all, 2 for split and 1 for not
    /// split, and it starts at 0.
    /// </summary>
    int vChailingStatus = 0;
    /// <summary>
    /// Both dates start empty and are filled from DateInit in OnInitializedAsync before the first
    /// load.
    /// </summary>
    DateTime? vStartDate;
    DateTime? vEndDate;

    /// <summary>
    /// Sequence numbers here and in the fragments are fixed literals so Blazor's diffing matches
    /// the same frames between renders; they must stay constant per call site.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
        {
            frame.AddMarkupContent(2, "<div class=\"page-title\">成本变更</div>");
            frame.OpenComponent<ListPageLayout>(3);
            frame.AddAttribute(4, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
            frame.AddAttribute(5, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
            // Each method group is cast to RenderFragment so ListPageLayout invokes it with its
            // own builder at the place it chooses.
            frame.AddAttribute(6, "SearchContent", (RenderFragment)BuildSearchContent);
            frame.AddAttribute(7, "ButtonContent", (RenderFragment)BuildButtonContent);
            frame.AddAttribute(8, "TableContent", (RenderFragment)BuildTableContent);
            frame.AddAttribute(9, "PaginationContent", (RenderFragment)BuildPaginationContent);
            frame.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildSearchContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex gap-4 flex-wrap items-center");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex items-center gap-2");
        builder.AddMarkupContent(4, "<span class=\"text-sm text-slate-600\">查询时间:</span>");
        builder.OpenComponent<DateRangePicker>(5);
        // Picking a range also fires OnSearchClick, so a date change goes back to page 1 and
        // reloads, just like the query button.
        builder.AddAttribute(6, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
        builder.AddAttribute(7, "StartValue", vStartDate);
        builder.AddAttribute(8, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vStartDate = v));
        builder.AddAttribute(9, "EndValue", vEndDate);
        builder.AddAttribute(10, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vEndDate = v));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<AntDesign.Input<string>>(11);
        builder.AddAttribute(12, "Placeholder", "商品编码、条码、助记码");
        builder.AddAttribute(13, "Style", "width: 200px;");
        builder.AddAttribute(14, "Value", vKeyword);
        builder.AddAttribute(15, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vKeyword = v));
        // Bound AntDesign inputs take the expression alongside Value/ValueChanged to identify the
        // field they are bound to.
        builder.AddAttribute(16, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.RadioGroup<int>>(17);
        builder.AddAttribute(18, "ButtonStyle", AntDesign.RadioButtonStyle.Solid);
        builder.AddAttribute(19, "Class", "audit-status-radio");
        builder.AddAttribute(20, "Value", vChailingStatus);
        builder.AddAttribute(21, "ValueChanged", EventCallback.Factory.Create<int>(this, v => vChailingStatus = v));
        builder.AddAttribute(22, "ValueExpression", (Expression<Func<int>>)(() => vChailingStatus));
        builder.AddAttribute(23, "ChildContent", (RenderFragment)(radios =>
        {
            // Sequences 24–26 are distinct inside the radio fragment; the int values are what
            // vChailingStatus receives.
            AddRadio(radios, 24, 0, "全部");
            AddRadio(radios, 25, 2, "拆零");
            AddRadio(radios, 26, 1, "非拆零");
        }));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(27);
        builder.AddAttribute(28, "Type", "primary");
        builder.AddAttribute(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        builder.AddAttribute(30, "ChildContent", (RenderFragment)(content => content.AddContent(0, "查询")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildButtonContent(RenderTreeBuilder builder)
    {
        // The add button is passed as PermView's child content under the "Add" action.
        builder.OpenComponent<PermView>(0);
        builder.AddAttribute(1, "Action", "Add");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(perm =>
        {
            perm.OpenComponent<AntDesign.Button>(3);
            perm.AddAttribute(4, "Type", "primary");
            perm.AddAttribute(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
            perm.AddAttribute(6, "ChildContent", (RenderFragment)(content => content.AddContent(7, "新增变更")));
            perm.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildTableContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BB.Table<GoodsBatchCostChangeRecordDto>>(0);
        // TableData is replaced rather than mutated on each load, so the table receives a new item
        // list every time data arrives.
        builder.AddAttribute(1, "Items", (IEnumerable<GoodsBatchCostChangeRecordDto>)TableData);
        builder.AddAttribute(2, "IsBordered", true);
        builder.AddAttribute(3, "ShowEmpty", true);
        builder.AddAttribute(4, "EmptyText", "未查询到相关数据");
        builder.AddAttribute(5, "IsMultipleSelect", vMultiSelect);
        builder.AddAttribute(6, "ShowToolbar", false);
        builder.AddAttribute(7, "ShowSearch", false);
        builder.AddAttribute(8, "ShowExtendButtons", false);
        builder.AddAttribute(9, "ShowDefaultButtons", false);
        // Built-in paging is off because paging is done server side through ListPagePagination and
        // vPagerInfo.
        builder.AddAttribute(10, "IsPagination", false);
        builder.AddAttribute(11, "ClickToSelect", true);
        // Virtual scrolling relies on the fixed 42px RowHeight to place rows.
        builder.AddAttribute(12, "ScrollMode", BB.ScrollMode.Virtual);
        builder.AddAttribute(13, "RowHeight", 42f);
        builder.AddAttribute(14, "SelectedRows", SelectedRows);
        builder.AddAttribute(15, "SelectedRowsChanged", EventCallback.Factory.Create<List<GoodsBatchCostChangeRecordDto>>(this, rows => SelectedRows = rows));
        // The table invokes this fragment with a row context; BuildColumns uses it only to supply
        // each column's Field, FieldChanged and FieldExpression.
        builder.AddAttribute(16, "TableColumns", (RenderFragment<GoodsBatchCostChangeRecordDto>)(context => columns => BuildColumns(columns, context)));
        builder.AddComponentReferenceCapture(17, component => dgvList = (BB.Table<GoodsBatchCostChangeRecordDto>)component);
        builder.CloseComponent();

        // Rendered after the table so the overlay sits over it. The overlay shows during a load
        // because the awaited DAL call lets Blazor render while Loading is true.
        if (Loading)
        {
            builder.AddMarkupContent(18, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div><span>数据加载中...</span></div></div>");
        }
    }

    private void BuildColumns(RenderTreeBuilder builder, GoodsBatchCostChangeRecordDto context)
    {
        // The number is the row's position in TableData plus the offset of earlier pages; e.g.
        // PageIndex 3, PageSize 20, first row (index 0) gives 0 + 1 + 2×20 = 41. The column is
        // bound to Id only for the column's field binding.
        AddColumn(builder, 0, "序号", 60, BB.Alignment.Center, context.Id, v => context.Id = v, () => context.Id,
            item => cell => cell.AddContent(0, TableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize));

        // Bound to GoodCode for the column field, but the cell shows a GoodType tag; a null
        // GoodType shows "-" with the "default" color.
        AddColumn(builder, 1, "商品类型", 120, null, context.GoodCode, v => context.GoodCode = v, () => context.GoodCode,
            item => cell => AddTag(cell, 0, GetGoodTypeColor(item.Row.GoodType),
                item.Row.GoodType.HasValue ? item.Row.GoodType.Value.ToChineseName() : "-"));

        AddColumn(builder, 2, "商品编码", 120, null, context.GoodCode, v => context.GoodCode = v, () => context.GoodCode,
            SpanCell<string>("cell-good-code", row => row.GoodCode));

        AddColumn(builder, 3, "商品名称", 220, null, context.GoodName, v => context.GoodName = v, () => context.GoodName,
            SpanCell<string>("cell-goods-name", row => row.GoodName ?? "-"));

        AddColumn(builder, 4, "关联订单编号", 180, null, context.OrderNo, v => context.OrderNo = v, () => context.OrderNo,
            SpanCell<string>("cell-order-no", row => row.OrderNo));

        AddColumn(builder, 5, "单据类型", 100, null, context.OrderType, v => context.OrderType = v, () => context.OrderType,
            item => cell => AddTag(cell, 0, GetOrderTypeColor(item.Row.OrderType), GetOrderTypeText(item.Row.OrderType)));

        AddColumn(builder, 6, "生产厂家", 220, null, context.Factory, v => context.Factory = v, () => context.Factory,
            SpanCell<string>("cell-factory", row => row.Factory ?? "-"));

        // "N4" gives four decimals with the current culture's grouping, e.g. 1234.5 shows as
        // "¥1,234.5000".
        AddColumn(builder, 7, "变更成本价", 110, BB.Alignment.Center, context.PreCost, v => context.PreCost = v, () => context.PreCost,
            SpanCell<decimal>("cell-amt", row => "¥" + row.PreCost.ToString("N4")));

        AddColumn(builder, 8, "变更后成本价", 110, BB.Alignment.Center, context.AfterCost, v => context.AfterCost = v, () => context.AfterCost,
            item => cell =>
            {
                // The class depends on the direction of the change: PreCost 10 and AfterCost 12
                // gives cell-amt-neg, 12 to 10 gives cell-amt-pos, and equal costs keep the plain
                // cell-amt.
                bool costUp = item.Row.AfterCost > item.Row.PreCost;
                bool costDown = item.Row.AfterCost < item.Row.PreCost;
                string cssClass = costUp ? "cell-amt-neg" : costDown ? "cell-amt-pos" : "cell-amt";
                cell.OpenElement(0, "span");
                cell.AddAttribute(1, "class", cssClass);
                cell.AddContent(2, "¥" + item.Row.AfterCost.ToString("N4"));
                cell.CloseElement();
            });

        AddColumn(builder, 9, "变更类型", 150, null, context.ChangeType, v => context.ChangeType = v, () => context.ChangeType,
            item => cell =>
            {
                // Only these four change types get a tag; any other value leaves the cell empty.
                // Each case uses its own sequence number within the cell fragment.
                switch (item.Row.ChangeType)
                {
                    case CostChangeType.Manual:
                        AddTag(cell, 0, "orange", "手动变更");
                        break;
                    case CostChangeType.PurchaseIntostore:
                        AddTag(cell, 1, "green", "采购入库");
                        break;
                    case CostChangeType.InitialImport:
                        AddTag(cell, 2, "blue", "期初导入");
                        break;
                    case CostChangeType.Chailing:
                        AddTag(cell, 3, "purple", "拆零");
                        break;
                }
            });

        AddColumn(builder, 10, "批号", 150, null, context.BatchNo, v => context.BatchNo = v, () => context.BatchNo,
            item => cell =>
            {
                // Null, empty or whitespace-only batch numbers fall to the muted "-" placeholder.
                if (!string.IsNullOrWhiteSpace(item.Row.BatchNo))
                {
                    cell.OpenElement(0, "span");
                    cell.AddAttribute(1, "class", "cell-batch-no");
                    cell.AddContent(2, item.Row.BatchNo);
                    cell.CloseElement();
                }
                else
                {
                    cell.AddMarkupContent(3, "<span class=\"cell-muted\">-</span>");
                }
            });

        AddColumn(builder, 11, "变更原因", 170, null, context.ChangeReason, v => context.ChangeReason = v, () => context.ChangeReason,
            SpanCell<string>("cell-muted", row => row.ChangeReason ?? "-"));

        AddColumn(builder, 12, "操作人", 150, null, context.OperatorName, v => context.OperatorName = v, () => context.OperatorName,
            SpanCell<string>("cell-person", row => row.OperatorName ?? "-"));

        // DateTime.MinValue is treated as no time and shows "-"; any other value is formatted to
        // the second.
        AddColumn(builder, 13, "变更时间", 170, null, context.OrderTime, v => context.OrderTime = v, () => context.OrderTime,
            SpanCell<DateTime>("cell-datetime", row => row.OrderTime == DateTime.MinValue ? "-" : row.OrderTime.ToString("yyyy-MM-dd HH:mm:ss")));

        AddColumn(builder, 14, "规格", 250, null, context.PackageSpec, v => context.PackageSpec = v, () => context.PackageSpec,
            SpanCell<string>("cell-spec", row => row.PackageSpec ?? "-"));

        AddColumn(builder, 15, "备注", 200, null, context.Remark, v => context.Remark = v, () => context.Remark,
            SpanCell<string>("cell-muted", row => row.Remark ?? "-"));
    }

    /// <summary>
    /// OpenRegion gives each column its own sequence space, so the inner sequences 0–7 can repeat
    /// across columns and the outer sequence only has to be unique per column.
    /// </summary>
    private void AddColumn<TType>(RenderTreeBuilder builder, int sequence, string text, int width, BB.Alignment? align,
        TType field, Action<TType> setField, Expression<Func<TType>> fieldExpression,
        RenderFragment<BB.TableColumnContext<GoodsBatchCostChangeRecordDto, TType>> template)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<BB.TableColumn<GoodsBatchCostChangeRecordDto, TType>>(0);
        builder.AddAttribute(1, "Text", text);
        builder.AddAttribute(2, "Width", (int?)width);
        // When align is null the attribute is left out and the column keeps its own default
        // alignment; sequence 3 is simply absent in that case.
        if (align.HasValue)
        {
            builder.AddAttribute(3, "Align", align);
        }
        builder.AddAttribute(4, "Field", field);
        // FieldChanged writes an edited value back into the context row through setField.
        builder.AddAttribute(5, "FieldChanged", EventCallback.Factory.Create(this, setField));
        builder.AddAttribute(6, "FieldExpression", fieldExpression);
        builder.AddAttribute(7, "Template", template);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// TType only matches the column's field type; the caller's text function does all formatting
    /// and returns a string, and the span shows it under the given CSS class.
    /// </summary>
    private static RenderFragment<BB.TableColumnContext<GoodsBatchCostChangeRecordDto, TType>> SpanCell<TType>(
        string cssClass, Func<GoodsBatchCostChangeRecordDto, string?> text) =>
        item => cell =>
        {
            cell.OpenElement(0, "span");
            cell.AddAttribute(1, "class", cssClass);
            cell.AddContent(2, text(item.Row));
            cell.CloseElement();
        };

    /// <summary>
    /// Wrapped in its own region so callers can pass any sequence, and several tags in one fragment
    /// stay distinct, as in the change-type switch.
    /// </summary>
    private static void AddTag(RenderTreeBuilder builder, int sequence, string color, string? text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<AntDesign.Tag>(0);
        builder.AddAttribute(1, "Color", color);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(tag => tag.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Each radio's Value is compared by the enclosing RadioGroup with its bound value to mark the
    /// selected button.
    /// </summary>
    private static void AddRadio(RenderTreeBuilder builder, int sequence, int value, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<AntDesign.Radio<int>>(0);
        builder.AddAttribute(1, "RadioButton", true);
        builder.AddAttribute(2, "Value", value);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// OnPageChanged reloads from whatever PageIndex and PageSize vPagerInfo holds when it runs,
    /// and those are set only by the two Changed callbacks here.
    /// </summary>
    private void BuildPaginationContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ListPagePagination>(0);
        builder.AddAttribute(1, "Total", vPagerInfo.Total);
        builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
        builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
        builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageIndex = v));
        builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
        builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageSize = v));
        builder.CloseComponent();
    }

    /// <summary>
    /// The default date range must be set before the first BindingDataSource call, because the call
    /// reads vStartDate and vEndDate.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        await BindingDataSource();
    }

    private async Task BindingDataSource()
    {
        Loading = true;
        try
        {
            // The DAL call runs on the thread pool and receives the current filters and page; a
            // null keyword is sent as an empty string.
            var result = await Task.Run(() =>
                InventoryApiDal.GetCostChangeList(
                    vKeyword ?? "",
                    vChailingStatus,
                    vStartDate,
                    vEndDate,
                    vPagerInfo.PageIndex,
                    vPagerInfo.PageSize));

            // A null list becomes an empty one so the table shows its empty text. Item2 is cast to
            // int for the pager total.
            TableData   = result.Item1 ?? new();
            vPagerInfo.Total = (int)result.Item2;
        }
        catch (Exception ex)
        {
            // On failure the previous TableData and Total stay in place and only an error message
            // is shown.
            await Message.Error($"加载成本变更记录失败: {ex.Message}");
        }
        finally
        {
            // Cleared in finally so the overlay goes away whether the load succeeded or threw.
            Loading = false;
        }
    }

    private async Task OnSearchClick()
    {
        // Returning to page 1 keeps a new filter from asking for a page past the end of a smaller
        // result set.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
        // Asks for a render after the load so the new rows, total and cleared overlay show.
        StateHasChanged();
    }

    private void OnAddClick()
    {
        Navigation.NavigateTo("/management/inventory/cost-change/edit");
    }

    /// <summary>
    /// GoodsType values not listed here, and null, get the "default" color.
    /// </summary>
    private string GetGoodTypeColor(GoodsType? goodType) => goodType switch
    {
        GoodsType.GeneralMedicine  => "blue",
        GoodsType.ChineseMedicine  => "green",
        GoodsType.RegisteredDevice => "cyan",
        GoodsType.HealthProduct    => "orange",
        GoodsType.Cosmetics        => "purple",
        GoodsType.Vaccine          => "gold",
        _                          => "default"
    };

    /// <summary>
    /// Maps each listed OrderType to its label; any other value shows "-".
    /// </summary>
    private string GetOrderTypeText(OrderType orderType) => orderType switch
    {
        OrderType.PurchaseOrder => "采购订货单",
        OrderType.Receipt       => "采购验收单",
        OrderType.Intostore     => "入库单",
        OrderType.Retreat       => "采购退出单",
        OrderType.Sales         => "销售单",
        OrderType.ReturnIn      => "销售退入单",
        OrderType.Inventory     => "盘点单",
        OrderType.Destory       => "销毁出库单",
        OrderType.Dispatch      => "发货单",
        OrderType.DispatchBack  => "发货退入单",
        OrderType.CostChange    => "成本价调价单",
        OrderType.Chailing      => "拆零单",
        OrderType.Refuse        => "拒收单",
        _                       => "-"
    };

    /// <summary>
    /// Only six order types get a color. Others, such as Sales, keep their label from
    /// GetOrderTypeText but use the "default" color.
    /// </summary>
    private string GetOrderTypeColor(OrderType orderType) => orderType switch
    {
        OrderType.PurchaseOrder => "blue",
        OrderType.Intostore     => "green",
        OrderType.Receipt       => "cyan",
        OrderType.Retreat       => "red",
        OrderType.CostChange    => "orange",
        OrderType.Chailing      => "purple",
        _                       => "default"
    };

    private Task OnPrint() => Task.CompletedTask;
}
