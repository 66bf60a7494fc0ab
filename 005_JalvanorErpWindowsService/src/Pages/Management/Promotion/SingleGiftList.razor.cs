/*
 * Shows a paged, searchable list of single-gift promotions, which are queried with
 * PromotionType.MessagePromotionGift, and builds its whole UI in code rather than in Razor markup.
 * BuildRenderTree wraps a ListPageLayout in four fragments: the search bar, the add button, the
 * table and the pager. Each fragment reads the same page state, which holds the date range, the
 * keyword, the pager values, the rows and the Loading flag. Searching, resetting, paging and
 * toggling execution all end in BindingDataSource, which refreshes TableData and the total from
 * PromotionDal. Add, detail and edit instead navigate to other pages, keyed by the promotion's
 * order number.
 */
using System.Linq.Expressions;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Promotion;

[Route("/management/promotion/single-gift")]
public class SingleGiftList : ComponentBase
{
    [Inject] private DateInitService DateInit { get; set; } = null!;
    [Inject] private ModelCreatorService ModelCreator { get; set; } = null!;
    [Inject] private PromotionDal PromotionDal { get; set; } = null!;
    [Inject] private AppMessageService Message { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    /// <summary>
    /// Replaced wholesale by the table's SelectedRowsChanged callback, so it always holds the list
    /// instance the table last reported.
    /// </summary>
    private List<PromotionMainDto> SelectedRows = new();
    private List<PromotionMainDto> TableData = new();
    /// <summary>
    /// Set by the layout's selection-mode callback and passed as the table's IsMultipleSelect, so
    /// switching modes re-renders the table with or without checkboxes.
    /// </summary>
    private bool vMultiSelect = false;
    /// <summary>
    /// True only while BindingDataSource is running; RenderTableContent draws a loading overlay
    /// over the table while it is set.
    /// </summary>
    private bool Loading = false;
    private string vKeyword = "";
    /// <summary>
    /// Null bounds are not sent as null: BindingDataSource turns them into DateTime.MinValue.
    /// </summary>
    private DateTime? vStartTime;
    private DateTime? vEndTime;
    /// <summary>
    /// Only Total is filled from query results; PageIndex and PageSize are user input that is sent
    /// with each query. PageIndex starts at 1, and the row-number column depends on that.
    /// </summary>
    private AppPagination vPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize,
        Total = 0
    };

    /// <summary>
    /// Set through the component reference capture in RenderTableContent each time the table
    /// renders.
    /// </summary>
    private BootstrapBlazor.Components.Table<PromotionMainDto>? dgvList;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers restart inside each fragment, because Blazor diffs every RenderFragment
        // on its own, so the same small numbers can be reused across fragments.
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
        {
            frame.OpenComponent<ListPageLayout>(2);
            // Only stores the flag; the next render passes it to the table's IsMultipleSelect.
            frame.AddAttribute(3, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => { vMultiSelect = v; }));
            frame.AddAttribute(4, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
            frame.AddAttribute(5, "SearchContent", (RenderFragment)RenderSearchContent);
            frame.AddAttribute(6, "ButtonContent", (RenderFragment)RenderButtonContent);
            frame.AddAttribute(7, "TableContent", (RenderFragment)RenderTableContent);
            frame.AddAttribute(8, "PaginationContent", (RenderFragment)RenderPaginationContent);
            frame.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderSearchContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "display: flex; gap: 16px; flex-wrap: wrap; align-items: center;");
        // The label reads "query time".
        builder.AddMarkupContent(2, "<span style=\"font-size: 12px; color: #333;\">查询时间</span>");

        builder.OpenComponent<DateRangePicker>(3);
        // Changing the range runs OnSearchClick, so a new date range always reloads from the first
        // page.
        builder.AddAttribute(4, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
        // One-way value plus Changed callback, the usual two-way binding, written out by hand
        // because there is no @bind in code-built trees.
        builder.AddAttribute(5, "StartValue", vStartTime);
        builder.AddAttribute(6, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => { vStartTime = v; }));
        builder.AddAttribute(7, "EndValue", vEndTime);
        builder.AddAttribute(8, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => { vEndTime = v; }));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Input<string>>(9);
        builder.AddAttribute(10, "Placeholder", "请输入查询条件");
        builder.AddAttribute(11, "Style", "width:200px;");
        builder.AddAttribute(12, "Value", vKeyword);
        builder.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { vKeyword = v; }));
        // AntDesign's Input uses ValueExpression to identify the bound field, so the expression
        // must point at vKeyword itself.
        builder.AddAttribute(14, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(15);
        builder.AddAttribute(16, "Type", "primary");
        builder.AddAttribute(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(content => content.AddContent(19, "查询")));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(20);
        builder.AddAttribute(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
        builder.AddAttribute(22, "ChildContent", (RenderFragment)(content => content.AddContent(23, "重置")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void RenderButtonContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "display: flex; justify-content: flex-start; gap: 8px;");
        // PermView wraps the add button and is given the "Add" action as its permission key.
        builder.OpenComponent<PermView>(2);
        builder.AddAttribute(3, "Action", "Add");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(perm =>
        {
            perm.OpenComponent<AntDesign.Button>(5);
            perm.AddAttribute(6, "Type", "primary");
            perm.AddAttribute(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
            perm.AddAttribute(8, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<AntDesign.Icon>(9);
                content.AddAttribute(10, "Type", "plus");
                content.CloseComponent();
                content.AddContent(11, "新增");
            }));
            perm.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void RenderTableContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BootstrapBlazor.Components.Table<PromotionMainDto>>(0);
        // The table gets only the current page; IsPagination is off because paging is done on the
        // server through ListPagePagination.
        builder.AddAttribute(1, "Items", (IEnumerable<PromotionMainDto>)TableData);
        builder.AddAttribute(2, "IsBordered", true);
        builder.AddAttribute(3, "ShowEmpty", true);
        builder.AddAttribute(4, "EmptyText", "未查询到相关数据");
        builder.AddAttribute(5, "IsMultipleSelect", vMultiSelect);
        builder.AddAttribute(6, "ShowToolbar", false);
        builder.AddAttribute(7, "ShowSearch", false);
        builder.AddAttribute(8, "ShowExtendButtons", false);
        builder.AddAttribute(9, "ShowDefaultButtons", false);
        builder.AddAttribute(10, "IsPagination", false);
        builder.AddAttribute(11, "ClickToSelect", true);
        // Virtual scrolling needs a fixed row height to work out which rows are visible, so
        // RowHeight is given with it.
        builder.AddAttribute(12, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
        builder.AddAttribute(13, "RowHeight", 42f);
        builder.AddAttribute(14, "SelectedRows", SelectedRows);
        builder.AddAttribute(15, "SelectedRowsChanged", EventCallback.Factory.Create<List<PromotionMainDto>>(this, v => { SelectedRows = v; }));
        // TableColumns is a per-row template; RenderColumns gets that row as context so each
        // column can bind its Field and FieldExpression to a property.
        builder.AddAttribute(16, "TableColumns", (RenderFragment<PromotionMainDto>)(context => columns => RenderColumns(columns, context)));
        builder.AddComponentReferenceCapture(17, r => dgvList = (BootstrapBlazor.Components.Table<PromotionMainDto>)r);
        builder.CloseComponent();

        // The overlay is added after the table so that it draws over it while a query is running.
        if (Loading)
        {
            builder.AddMarkupContent(18, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div><span>数据加载中...</span></div></div>");
        }
    }

    private void RenderColumns(RenderTreeBuilder builder, PromotionMainDto context)
    {
        // The row number is made global across pages: index on this page + 1 + (PageIndex − 1) ×
        // PageSize. For example, the third row (index 2) on page 3 with PageSize 20 shows 2 + 1 +
        // 40 = 43.
        AddColumn(builder, 0, "序号", 60, context.Id, v => context.Id = v, () => context.Id,
            item => cell => cell.AddContent(0, TableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize),
            BootstrapBlazor.Components.Alignment.Center);
        AddColumn(builder, 1, "促销活动单号", 200, context.OrderNo, v => context.OrderNo = v, () => context.OrderNo);
        AddColumn(builder, 2, "促销活动名称", 170, context.PromotionName, v => context.PromotionName = v, () => context.PromotionName);
        AddColumn(builder, 3, "制单时间", 160, context.OrderTime, v => context.OrderTime = v, () => context.OrderTime,
            item => cell => cell.AddContent(0, item.Row.OrderTime.ToString("yyyy-MM-dd HH:mm:ss")));
        AddColumn(builder, 4, "促销开始日期", 120, context.StartDate, v => context.StartDate = v, () => context.StartDate,
            item => cell => cell.AddContent(0, item.Row.StartDate.ToString("yyyy-MM-dd")));
        // A promotion flagged IsAllDate shows "long-term valid" instead of its end date.
        AddColumn(builder, 5, "促销结束日期", 120, context.EndDate, v => context.EndDate = v, () => context.EndDate,
            item => cell => cell.AddContent(0, item.Row.IsAllDate ? "长期有效" : item.Row.EndDate.ToString("yyyy-MM-dd")));
        // A promotion flagged IsAllTime shows "all day" in both time columns instead of its start
        // and end times.
        AddColumn(builder, 6, "定时促销开始时间", 140, context.StartTime, v => context.StartTime = v, () => context.StartTime,
            item => cell => cell.AddContent(0, item.Row.IsAllTime ? "全天" : item.Row.StartTime));
        AddColumn(builder, 7, "定时促销结束时间", 140, context.EndTime, v => context.EndTime = v, () => context.EndTime,
            item => cell => cell.AddContent(0, item.Row.IsAllTime ? "全天" : item.Row.EndTime));
        AddColumn(builder, 8, "制单人", 120, context.OperatorName, v => context.OperatorName = v, () => context.OperatorName);
        // Execution status is shown as a tag, green "executing" when IsExecute is set and a
        // default tag "not executed" otherwise.
        AddColumn(builder, 9, "执行状态", 100, context.IsExecute, v => context.IsExecute = v, () => context.IsExecute,
            item => cell =>
            {
                cell.OpenComponent<AntDesign.Tag>(0);
                cell.AddAttribute(1, "Color", item.Row.IsExecute ? "green" : "default");
                cell.AddAttribute(2, "ChildContent", (RenderFragment)(tag => tag.AddContent(3, item.Row.IsExecute ? "执行中" : "未执行")));
                cell.CloseComponent();
            });
        AddColumn(builder, 10, "每周促销日", 200, context.WeekPromotionDays, v => context.WeekPromotionDays = v, () => context.WeekPromotionDays);
        AddColumn(builder, 11, "每月促销日", 200, context.MonthPromotionDays, v => context.MonthPromotionDays = v, () => context.MonthPromotionDays);
        // The actions column is fixed so the buttons stay visible while the wide table scrolls
        // sideways.
        AddColumn(builder, 12, "操作", 170, context.Id, v => context.Id = v, () => context.Id,
            item => cell => RenderActions(cell, item.Row), isFixed: true);
    }

    private void AddColumn<TType>(RenderTreeBuilder builder, int sequence, string text, int width,
        TType field, Action<TType> fieldChanged, Expression<Func<TType>> fieldExpression,
        RenderFragment<BootstrapBlazor.Components.TableColumnContext<PromotionMainDto, TType>>? template = null,
        BootstrapBlazor.Components.Alignment? align = null, bool isFixed = false)
    {
        // Each column gets its own region, so the fixed sequence numbers 0 to 8 inside this helper
        // do not clash between the thirteen columns built in the same fragment.
        builder.OpenRegion(sequence);
        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<PromotionMainDto, TType>>(0);
        builder.AddAttribute(1, "Text", text);
        builder.AddAttribute(2, "Width", (int?)width);
        // Align, Fixed and Template are added only when given, so a column without them keeps the
        // table component's defaults.
        if (align.HasValue)
        {
            builder.AddAttribute(3, "Align", align.Value);
        }
        if (isFixed)
        {
            builder.AddAttribute(4, "Fixed", true);
        }
        builder.AddAttribute(5, "Field", field);
        // Field, FieldChanged and FieldExpression tie the column to one property of the row; the
        // expression is what TableColumn reads to know which property it shows.
        builder.AddAttribute(6, "FieldChanged", EventCallback.Factory.Create(this, fieldChanged));
        builder.AddAttribute(7, "FieldExpression", fieldExpression);
        if (template != null)
        {
            builder.AddAttribute(8, "Template", template);
        }
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderActions(RenderTreeBuilder builder, PromotionMainDto row)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "action-btns");

        // The detail link is outside PermView, so every user sees it; the edit and toggle links
        // are both gated by the "Edit" permission.
        builder.OpenElement(2, "a");
        builder.AddAttribute(3, "class", "btn-action-detail");
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDetailClick(row)));
        builder.AddContent(5, "详情");
        builder.CloseElement();

        builder.OpenComponent<PermView>(6);
        builder.AddAttribute(7, "Action", "Edit");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(perm =>
        {
            perm.OpenElement(9, "a");
            perm.AddAttribute(10, "class", "btn-action-edit");
            perm.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(row)));
            perm.AddContent(12, "编辑");
            perm.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<PermView>(13);
        builder.AddAttribute(14, "Action", "Edit");
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(perm =>
        {
            perm.OpenElement(16, "a");
            perm.AddAttribute(17, "class", "btn-action-edit");
            perm.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnToggleExecClick(row)));
            // The label names the action the click will take: "disable" while executing and
            // "enable" otherwise.
            perm.AddContent(19, row.IsExecute ? "禁用" : "启用");
            perm.CloseElement();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void RenderPaginationContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ListPagePagination>(0);
        builder.AddAttribute(1, "Total", vPagerInfo.Total);
        // OnPageChanged reloads by reading vPagerInfo, so the new index and size have to be stored
        // through the Changed callbacks below before that reload runs.
        builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
        builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
        builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => { vPagerInfo.PageIndex = v; }));
        builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
        builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => { vPagerInfo.PageSize = v; }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // The default range comes from DateInit, and the same values are restored by OnResetClick.
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        await BindingDataSource();
    }

    /// <summary>
    /// Builds the query from the current search state, runs the DAL call on the thread pool, and
    /// replaces TableData and Total with the result. A null result gives an empty list and zero
    /// total. Any exception becomes an error message and the old rows stay in place. Loading is
    /// cleared in finally, so the overlay cannot stay up after a failure.
    /// </summary>
    protected async Task BindingDataSource()
    {
        Loading = true;
        try
        {
            var param = ModelCreator.Create<GetPromotionParam>();
            param.PromotionType = PromotionType.MessagePromotionGift;
            param.StartTime = vStartTime ?? DateTime.MinValue;
            // A missing end bound is also sent as DateTime.MinValue, not as DateTime.MaxValue.
            param.EndTime = vEndTime ?? DateTime.MinValue;
            param.Keyword = vKeyword;
            param.PagerInfo = new() { PageIndex = vPagerInfo.PageIndex, PageSize = vPagerInfo.PageSize };
            // PromotionDal is called synchronously, so Task.Run keeps that call off the render
            // thread.
            var result = await Task.Run(() => PromotionDal.GetPromotionsList(param));
            TableData = result?.Values ?? new List<PromotionMainDto>();
            // TotalCount is narrowed to int for the pager.
            vPagerInfo.Total = (int)(result?.TotalCount ?? 0);
        }
        catch (Exception ex)
        {
            await Message.Error("加载失败: " + ex.Message);
        }
        finally
        {
            Loading = false;
        }
    }

    private async Task OnSearchClick()
    {
        // Going back to page 1 is needed because the new filter may have fewer pages than the page
        // currently shown.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task OnResetClick()
    {
        // Reset restores the same defaults as OnInitializedAsync, clears the keyword and reloads
        // from page 1.
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        vKeyword = "";
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private void OnAddClick()
    {
        // Without an order number in the route, the edit page is opened to create a new promotion.
        Navigation.NavigateTo("/management/promotion/single-gift-edit");
    }

    private void OnDetailClick(PromotionMainDto item)
    {
        // Detail takes the order number as a query-string value, while edit takes it as a route
        // segment.
        Navigation.NavigateTo($"/management/promotion/single-gift-detail?orderNo={item.OrderNo}");
    }

    private void OnEditClick(PromotionMainDto item)
    {
        // A promotion that is executing cannot be edited; the warning tells the user to disable it
        // first.
        if (item.IsExecute)
        {
            Message.Warning("该方案正在执行中，不允许编辑。如需修改请先禁用该方案。");
            return;
        }
        Navigation.NavigateTo($"/management/promotion/single-gift-edit/{item.OrderNo}");
    }

    /// <summary>
    /// Sets the execution flag to the opposite of the row's current state, then reports success and
    /// reloads so the tag and button label come from fresh data. On failure only the error is
    /// shown, and the list is not reloaded.
    /// </summary>
    private async Task OnToggleExecClick(PromotionMainDto item)
    {
        try
        {
            // These are the words for "disable" and "execute", used in the success message "已…"
            // ("done").
            var status = item.IsExecute ? "禁用" : "执行";
            var execParam = ModelCreator.Create<SetPromotionExecStatusParam>();
            execParam.OrderNo = item.OrderNo;
            execParam.PromotionType = PromotionType.MessagePromotionGift;
            execParam.IsExecute = !item.IsExecute;
            await Task.Run(() => PromotionDal.ExecPromotion(execParam));
            await Message.Success($"已{status}");
            await BindingDataSource();
            StateHasChanged();
        }
        catch (Exception ex)
        {
            await Message.Error(ex.Message);
        }
    }

    private Task OnPrint() => Task.CompletedTask;
}
