/*
 * Renders the list page for order-gift promotions and builds its Blazor render tree by hand in C#:
 * search fields, a permission-gated add button, a data table and a pager are passed as fragments
 * to ListPageLayout inside FrameContainer. Component fields (date range, keyword, page index and
 * size) hold the query state. Any reload goes through BindingDataSource, which builds a
 * GetPromotionParam from those fields, runs PromotionDal.GetPromotionsList on the thread pool and
 * replaces tableData and the total count. Search and reset set the page back to 1 first, and the
 * pager's change callback reloads. The row actions either go to the detail or edit routes, or flip
 * the execution status and then reload.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Promotion;

[Route("/management/promotion/order-gift")]
public class OrderGiftList : ComponentBase
{
    /// <summary>
    /// Injected services: DateInit gives the default date range, ModelCreator creates the query
    /// parameter object, PromotionDal does the data access, Message shows feedback, and Navigation
    /// moves to the detail and edit pages.
    /// </summary>
    [Inject] private DateInitService DateInit { get; set; }
    [Inject] private ICurrentUser CurrentUser { get; set; }
    [Inject] private ModelCreatorService ModelCreator { get; set; }
    [Inject] private PromotionDal PromotionDal { get; set; }
    [Inject] private AppMessageService Message { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }

    /// <summary>
    /// Query state is bound two-way to the search inputs and read by BindingDataSource. A null date
    /// is sent as DateTime.MinValue.
    /// </summary>
    private string vKeyword = "";
    private bool vMultiSelect = false;
    private object selectedItem = null;
    private bool loading = false;
    private DateTime? vStartTime;
    private DateTime? vEndTime;

    /// <summary>
    /// Holds only the current page of rows. It is replaced as a whole on each load, so the row
    /// numbering below depends on it matching the current PageIndex.
    /// </summary>
    private List<PromotionMainDto> tableData = new();
    private List<PromotionMainDto> SelectedRows = new();
    /// <summary>
    /// Paging state is shared by the pager and the row numbering. Total is filled from the query
    /// result, and PageIndex starts at 1.
    /// </summary>
    private AppPagination vPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = Models.PagerInfo.DefaultListPageSize,
        Total = 0
    };
    private Table<PromotionMainDto> dgvList;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
        {
            frame.OpenComponent<ListPageLayout>(2);
            // The layout's selection-mode toggle sets vMultiSelect, which is passed to the table
            // as IsMultipleSelect on the next render.
            frame.AddAttribute(3, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
            // Printing is wired to a no-op handler.
            frame.AddAttribute(4, "OnPrint", EventCallback.Factory.Create(this, new Func<Task>(OnPrint)));
            frame.AddAttribute(5, "SearchContent", new RenderFragment(RenderSearchContent));
            frame.AddAttribute(6, "ButtonContent", new RenderFragment(RenderButtonContent));
            frame.AddAttribute(7, "TableContent", new RenderFragment(RenderTableContent));
            frame.AddAttribute(8, "PaginationContent", new RenderFragment(RenderPaginationContent));
            frame.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderSearchContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "display: flex; gap: 16px; flex-wrap: wrap; align-items: center;");
        builder.AddMarkupContent(2, "<span style=\"font-size: 12px; color: #333;\">查询时间</span>");

        builder.OpenComponent<Shared.Components.DateRangePicker>(3);
        // A change in the date range starts a search. It goes through OnSearchClick, so it also
        // resets the page to 1.
        builder.AddAttribute(4, "OnChanged", EventCallback.Factory.Create(this, new Func<Task>(OnSearchClick)));
        builder.AddAttribute(5, "StartValue", vStartTime);
        builder.AddAttribute(6, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vStartTime = v));
        builder.AddAttribute(7, "EndValue", vEndTime);
        builder.AddAttribute(8, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vEndTime = v));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Input<string>>(9);
        builder.AddAttribute(10, "Placeholder", "请输入查询条件");
        builder.AddAttribute(11, "Style", "width:200px;");
        builder.AddAttribute(12, "Value", vKeyword);
        builder.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vKeyword = v));
        // ValueExpression goes with Value and ValueChanged so the input has a binding expression
        // for vKeyword.
        builder.AddAttribute(14, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(15);
        builder.AddAttribute(16, "Type", "primary");
        builder.AddAttribute(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(OnSearchClick)));
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(b => b.AddContent(0, "查询")));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(19);
        builder.AddAttribute(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(OnResetClick)));
        builder.AddAttribute(21, "ChildContent", (RenderFragment)(b => b.AddContent(0, "重置")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void RenderButtonContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "display: flex; justify-content: flex-start; gap: 8px;");
        // PermView with action Add wraps the add button, so whether it appears depends on the
        // current user's permission for that action.
        builder.OpenComponent<PermView>(2);
        builder.AddAttribute(3, "Action", "Add");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(perm =>
        {
            perm.OpenComponent<AntDesign.Button>(0);
            perm.AddAttribute(1, "Type", "primary");
            perm.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(OnAddClick)));
            perm.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<AntDesign.Icon>(0);
                content.AddAttribute(1, "Type", "plus");
                content.CloseComponent();
                content.AddMarkupContent(2, " 新增 ");
            }));
            perm.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void RenderTableContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Table<PromotionMainDto>>(0);
        // The cast passes the list as the IEnumerable that the Items parameter expects. The table
        // shows only this page's rows.
        builder.AddAttribute(1, "Items", (IEnumerable<PromotionMainDto>)tableData);
        builder.AddAttribute(2, "IsBordered", true);
        builder.AddAttribute(3, "ShowEmpty", true);
        builder.AddAttribute(4, "EmptyText", "未查询到相关数据");
        builder.AddAttribute(5, "IsMultipleSelect", vMultiSelect);
        builder.AddAttribute(6, "ShowToolbar", false);
        builder.AddAttribute(7, "ShowSearch", false);
        builder.AddAttribute(8, "ShowExtendButtons", false);
        builder.AddAttribute(9, "ShowDefaultButtons", false);
        // The table's own paging is off because paging is done on the server through the separate
        // ListPagePagination fragment.
        builder.AddAttribute(10, "IsPagination", false);
        builder.AddAttribute(11, "ClickToSelect", true);
        // Virtual scrolling needs a fixed row height, which is set by RowHeight in the next line.
        builder.AddAttribute(12, "ScrollMode", ScrollMode.Virtual);
        builder.AddAttribute(13, "RowHeight", 42f);
        // The selected rows are bound two-way. The table replaces SelectedRows through the changed
        // callback.
        builder.AddAttribute(14, "SelectedRows", SelectedRows);
        builder.AddAttribute(15, "SelectedRowsChanged", EventCallback.Factory.Create<List<PromotionMainDto>>(this, v => SelectedRows = v));
        // For each column context, the table gets a fragment that calls RenderColumns. The context
        // row is used to bind each column's field and expression.
        builder.AddAttribute(16, "TableColumns", (RenderFragment<PromotionMainDto>)(context => columns => RenderColumns(columns, context)));
        builder.AddComponentReferenceCapture(17, component => dgvList = (Table<PromotionMainDto>)component);
        builder.CloseComponent();

        // The loading overlay is drawn over the table only while BindingDataSource has loading
        // set.
        if (loading)
        {
            builder.AddMarkupContent(18, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
        }
    }

    private void RenderColumns(RenderTreeBuilder builder, PromotionMainDto context)
    {
        // The serial number is computed per row: its index in tableData plus 1, plus the rows on
        // earlier pages. For example, page 3 with PageSize 20 and the third row (index 2) gives 2
        // + 1 + 40 = 43.
        AddColumn(builder, 0, "序号", 60, context.Id, v => context.Id = v, () => context.Id,
            template: item => cell => cell.AddContent(0, tableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize),
            align: Alignment.Center);

        AddColumn(builder, 1, "促销活动单号", 200, context.OrderNo, v => context.OrderNo = v, () => context.OrderNo);

        AddColumn(builder, 2, "促销活动名称", 170, context.PromotionName, v => context.PromotionName = v, () => context.PromotionName);

        AddColumn(builder, 3, "制单人", 120, context.OperatorName, v => context.OperatorName = v, () => context.OperatorName);

        AddColumn(builder, 4, "制单时间", 160, context.OrderTime, v => context.OrderTime = v, () => context.OrderTime,
            template: item => cell => cell.AddContent(0, item.Row.OrderTime.ToString("yyyy-MM-dd HH:mm:ss")));

        AddColumn(builder, 5, "促销开始日期", 120, context.StartDate, v => context.StartDate = v, () => context.StartDate,
            template: item => cell => cell.AddContent(0, item.Row.StartDate.ToString("yyyy-MM-dd")));

        // When IsAllDate is set, a fixed label replaces the end date.
        AddColumn(builder, 6, "促销结束日期", 120, context.EndDate, v => context.EndDate = v, () => context.EndDate,
            template: item => cell => cell.AddContent(0, item.Row.IsAllDate ? "长期有效" : item.Row.EndDate.ToString("yyyy-MM-dd")));

        // When IsAllTime is set, both time columns show the all-day label instead of StartTime and
        // EndTime.
        AddColumn(builder, 7, "定时促销开始时间", 140, context.StartTime, v => context.StartTime = v, () => context.StartTime,
            template: item => cell => cell.AddContent(0, item.Row.IsAllTime ? "全天" : item.Row.StartTime));

        AddColumn(builder, 8, "定时促销结束时间", 140, context.EndTime, v => context.EndTime = v, () => context.EndTime,
            template: item => cell => cell.AddContent(0, item.Row.IsAllTime ? "全天" : item.Row.EndTime));

        // Execution status is shown as a green tag when IsExecute is true and a default-colored
        // tag otherwise. The two branches use different sequence numbers (0 and 3), so the diff
        // treats them as different frames.
        AddColumn(builder, 9, "执行状态", 100, context.IsExecute, v => context.IsExecute = v, () => context.IsExecute,
            template: item => cell =>
            {
                if (item.Row.IsExecute)
                {
                    cell.OpenComponent<AntDesign.Tag>(0);
                    cell.AddAttribute(1, "Color", "green");
                    cell.AddAttribute(2, "ChildContent", (RenderFragment)(b => b.AddContent(0, "执行中")));
                    cell.CloseComponent();
                    return;
                }
                cell.OpenComponent<AntDesign.Tag>(3);
                cell.AddAttribute(4, "Color", "default");
                cell.AddAttribute(5, "ChildContent", (RenderFragment)(b => b.AddContent(0, "未执行")));
                cell.CloseComponent();
            });

        AddColumn(builder, 10, "每周促销日", 200, context.WeekPromotionDays, v => context.WeekPromotionDays = v, () => context.WeekPromotionDays);

        AddColumn(builder, 11, "每月促销日", 200, context.MonthPromotionDays, v => context.MonthPromotionDays = v, () => context.MonthPromotionDays);

        // The action column is fixed and has three links. Detail is always shown. Edit and the
        // enable/disable toggle are each wrapped in PermView with action Edit.
        AddColumn(builder, 12, "操作", 170, context.Id, v => context.Id = v, () => context.Id,
            template: item => cell =>
            {
                cell.OpenElement(0, "div");
                cell.AddAttribute(1, "class", "action-btns");

                cell.OpenElement(2, "a");
                cell.AddAttribute(3, "class", "btn-action-detail");
                cell.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDetailClick(item.Row)));
                cell.AddContent(5, "详情");
                cell.CloseElement();
                cell.AddMarkupContent(6, " ");

                cell.OpenComponent<PermView>(7);
                cell.AddAttribute(8, "Action", "Edit");
                cell.AddAttribute(9, "ChildContent", (RenderFragment)(perm =>
                {
                    perm.OpenElement(0, "a");
                    perm.AddAttribute(1, "class", "btn-action-edit");
                    perm.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(item.Row)));
                    perm.AddContent(3, "编辑");
                    perm.CloseElement();
                }));
                cell.CloseComponent();
                cell.AddMarkupContent(10, " ");

                cell.OpenComponent<PermView>(11);
                cell.AddAttribute(12, "Action", "Edit");
                cell.AddAttribute(13, "ChildContent", (RenderFragment)(perm =>
                {
                    perm.OpenElement(0, "a");
                    perm.AddAttribute(1, "class", "btn-action-edit");
                    perm.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => OnToggleExecClick(item.Row))));
                    // The link text follows the current state: the disable label while executing,
                    // the enable label otherwise.
                    perm.AddContent(3, item.Row.IsExecute ? "禁用" : "启用");
                    perm.CloseElement();
                }));
                cell.CloseComponent();

                cell.CloseElement();
            },
            isFixed: true);
    }

    /// <summary>
    /// Adds one TableColumn bound to a PromotionMainDto property of type TType. Optional attributes
    /// are added only when given, and their sequence numbers stay fixed.
    /// </summary>
    private void AddColumn<TType>(RenderTreeBuilder builder, int sequence, string text, int width,
        TType field, Action<TType> fieldChanged, Expression<Func<TType>> fieldExpression,
        RenderFragment<TableColumnContext<PromotionMainDto, TType>> template = null,
        Alignment? align = null, bool isFixed = false)
    {
        // The region scopes the inner sequence numbers 0 to 8 per column. Without it, every column
        // would reuse the same numbers within the same parent fragment, and the caller's sequence
        // argument would not tell them apart.
        builder.OpenRegion(sequence);
        builder.OpenComponent<TableColumn<PromotionMainDto, TType>>(0);
        builder.AddAttribute(1, "Text", text);
        // Width is passed as a nullable int to match the column parameter's type.
        builder.AddAttribute(2, "Width", (int?)width);
        if (align.HasValue)
        {
            builder.AddAttribute(3, "Align", align.Value);
        }
        if (isFixed)
        {
            builder.AddAttribute(4, "Fixed", true);
        }
        builder.AddAttribute(5, "Field", field);
        // FieldChanged writes back to the bound row property through the given setter.
        builder.AddAttribute(6, "FieldChanged", EventCallback.Factory.Create<TType>(this, fieldChanged));
        builder.AddAttribute(7, "FieldExpression", fieldExpression);
        if (template != null)
        {
            builder.AddAttribute(8, "Template", template);
        }
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderPaginationContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ListPagePagination>(0);
        builder.AddAttribute(1, "Total", vPagerInfo.Total);
        // A page change reloads through BindingDataSource using the PageIndex and PageSize that
        // the two changed callbacks write into vPagerInfo.
        builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, new Func<Task>(BindingDataSource)));
        builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
        builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageIndex = v));
        builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
        builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageSize = v));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // The page opens with the default date range from DateInit and loads page 1 right away.
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        await BindingDataSource();
    }

    protected async Task BindingDataSource()
    {
        // loading stays true until the finally block, which resets it on both success and failure.
        loading = true;
        try
        {
            // The parameter comes from ModelCreator and is then filled from the page state.
            // PromotionType fixes the query to order-gift promotions.
            var param = ModelCreator.Create<GetPromotionParam>();
            param.PromotionType = PromotionType.OrderGift;
            param.StartTime = vStartTime ?? DateTime.MinValue;
            param.EndTime = vEndTime ?? DateTime.MinValue;
            param.Keyword = vKeyword;
            // A new PagerInfo is built from the UI paging state, so the query sees only the index
            // and size.
            param.PagerInfo = new Models.PagerInfo
            {
                PageIndex = vPagerInfo.PageIndex,
                PageSize = vPagerInfo.PageSize
            };

            // The data-access call runs on the thread pool through Task.Run, and the component
            // awaits its result.
            var pager = await Task.Run(() => PromotionDal.GetPromotionsList(param));
            // A null result gives an empty table and a total of 0. For example, if the call
            // returns null, tableData becomes an empty list and Total is 0. TotalCount is cast to
            // int.
            tableData = pager?.Values ?? new List<PromotionMainDto>();
            vPagerInfo.Total = (int)(pager?.TotalCount ?? 0);
        }
        catch (Exception ex)
        {
            // On failure the error is shown through the message service. tableData and Total keep
            // their previous values because the assignments above did not run.
            await Message.Error($"加载失败: {ex.Message}");
        }
        finally
        {
            loading = false;
        }
    }

    private async Task OnSearchClick()
    {
        // The page goes back to 1 so that a narrower filter does not ask for a page past the end
        // of the new result.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task OnResetClick()
    {
        // Reset restores the defaults used at startup, clears the keyword and page, and then
        // reloads.
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        vKeyword = "";
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private void OnAddClick()
    {
        // Adding uses the edit route with no order number.
        Navigation.NavigateTo("/management/promotion/order-gift-edit");
    }

    private void OnDetailClick(PromotionMainDto item)
    {
        // Detail passes the order number as the orderNo query parameter, while edit puts it in the
        // path.
        Navigation.NavigateTo($"/management/promotion/order-gift-detail?orderNo={item.OrderNo}");
    }

    private void OnEditClick(PromotionMainDto item)
    {
        // A promotion that is executing cannot be edited. The user is warned and has to disable it
        // first through the toggle link.
        if (item.IsExecute)
        {
            Message.Warning("该方案正在执行中，不允许编辑。如需修改请先禁用该方案。");
            return;
        }
        Navigation.NavigateTo($"/management/promotion/order-gift-edit/{item.OrderNo}");
    }

    private async Task OnToggleExecClick(PromotionMainDto item)
    {
        try
        {
            // The success label is taken from the state before the change, so it describes the
            // action just done.
            string status = item.IsExecute ? "禁用" : "执行";
            // Sends the inverse of the row's current IsExecute for this tenant and order number.
            // The row object itself is not changed here.
            await Task.Run(() => PromotionDal.ExecPromotion(new SetPromotionExecStatusParam
            {
                TenantId = CurrentUser.TenantId,
                OrderNo = item.OrderNo,
                PromotionType = PromotionType.OrderGift,
                IsExecute = !item.IsExecute
            }));
            await Message.Success($"已{status}");
            // After the change succeeds, the list is reloaded so the status tag and toggle text
            // show the stored state.
            await BindingDataSource();
        }
        catch (Exception ex)
        {
            // On failure only the error message is shown, and the list is not reloaded.
            await Message.Error(ex.Message);
        }
    }

    /// <summary>
    /// Print handler for ListPageLayout. It returns a completed task and does nothing.
    /// </summary>
    private Task OnPrint() => Task.CompletedTask;
}
