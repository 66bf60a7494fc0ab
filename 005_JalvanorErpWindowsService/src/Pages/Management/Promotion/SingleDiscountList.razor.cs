/*
 * A list page for fixed-price-discount promotions, built by hand with RenderTreeBuilder, with
 * date-range and keyword filters, server-side paging and per-row actions. BuildRenderTree passes
 * four fragments to ListPageLayout (search bar, buttons, table, pager), and all of them read the
 * same fields: vStartTime, vEndTime, vKeyword, vPagerInfo and TableData. Every data load runs
 * through BindingDataSource. It builds a GetPromotionParam from those fields, runs the DAL query
 * on a pool thread, and replaces TableData and the total. Search and reset move back to page 1
 * before loading, and the pager loads whatever page vPagerInfo holds. Row actions either navigate
 * to the edit, detail or bulk pages, or flip the execution status and reload.
 */
using System.Linq.Expressions;
using AntDesign;
using BootstrapBlazor.Components;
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
/// <summary>
/// The page has no template markup; its whole UI comes from the BuildRenderTree override below.
/// </summary>
[Route("/management/promotion/single-discount")]
public class SingleDiscountList : ComponentBase {


    [Inject] private DateInitService DateInit { get; set; } = default!;
    [Inject] private ModelCreatorService ModelCreator { get; set; } = default!;
    [Inject] private PromotionDal PromotionDal { get; set; } = default!;
    [Inject] private AppMessageService Message { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;


    /// <summary>
    /// Kept in step with the table's selection through SelectedRowsChanged.
    /// </summary>
    private List<PromotionMainDto> SelectedRows = new();
    /// <summary>
    /// Set by ListPageLayout's OnSelectionModeChanged and passed to the table's IsMultipleSelect,
    /// so the toggle switches the grid between single and multiple selection on the next render.
    /// </summary>
    private bool vMultiSelect = false;

    private string vKeyword = "";
    private BootstrapBlazor.Components.Table<PromotionMainDto>? dgvList;
    /// <summary>
    /// True only while BindingDataSource runs; BuildTableContent shows the loading overlay while it
    /// is set.
    /// </summary>
    private bool Loading = false;

    private List<PromotionMainDto> TableData = new();
    /// <summary>
    /// Holds the page index and size sent to the query, plus the Total from the last successful
    /// load; the serial-number column also uses the index and size.
    /// </summary>
    private AppPagination vPagerInfo = new AppPagination
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize,
        Total = 0
    };
    /// <summary>
    /// A null bound is sent to the query as DateTime.MinValue, not left out.
    /// </summary>
    private DateTime? vStartTime;
    private DateTime? vEndTime;

    /// <summary>
    /// Each nested RenderFragment lambda gets its own builder, so sequence numbers start again at 0
    /// inside every fragment.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame => {
            frame.OpenComponent<ListPageLayout>(0);
            frame.AddAttribute(1, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
            frame.AddAttribute(2, "OnPrint", EventCallback.Factory.Create(this, new Func<Task>(OnPrint)));
            frame.AddAttribute(3, "SearchContent", (RenderFragment)BuildSearchContent);
            frame.AddAttribute(4, "ButtonContent", (RenderFragment)BuildButtonContent);
            frame.AddAttribute(5, "TableContent", (RenderFragment)BuildTableContent);
            frame.AddAttribute(6, "PaginationContent", (RenderFragment)BuildPaginationContent);
            frame.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildSearchContent(RenderTreeBuilder builder) {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "display: flex; gap: 16px; flex-wrap: wrap; align-items: center;");
        builder.AddMarkupContent(2, "<span style=\"font-size: 12px; color: #333;\">查询时间</span>");

        builder.OpenComponent<DateRangePicker>(3);
        // Changing the date range reruns the search from page 1, the same as pressing the search
        // button.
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
        // Typing only updates vKeyword; the query runs when search is clicked or the date range
        // changes.
        builder.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vKeyword = v));
        builder.AddAttribute(14, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(15);
        builder.AddAttribute(16, "Type", "primary");
        builder.AddAttribute(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(OnSearchClick)));
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(content => content.AddContent(0, "查询")));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(19);
        builder.AddAttribute(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(OnResetClick)));
        builder.AddAttribute(21, "ChildContent", (RenderFragment)(content => content.AddContent(0, "重置")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildButtonContent(RenderTreeBuilder builder) {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "display: flex; justify-content: flex-start; gap: 8px;");

        // Only the Add button sits inside PermView with Action "Add"; the bulk-settings button
        // next to it is rendered with no PermView around it.
        builder.OpenComponent<PermView>(2);
        builder.AddAttribute(3, "Action", "Add");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(perm => {
            perm.OpenComponent<AntDesign.Button>(0);
            perm.AddAttribute(1, "Type", "primary");
            perm.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(OnAddClick)));
            perm.AddAttribute(3, "ChildContent", (RenderFragment)(content => {
                content.OpenComponent<AntDesign.Icon>(0);
                content.AddAttribute(1, "Type", "plus");
                content.CloseComponent();
                content.AddContent(2, " 新增 ");
            }));
            perm.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(5);
        builder.AddAttribute(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(OnBulkSetClick)));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(content => {
            content.OpenComponent<AntDesign.Icon>(0);
            content.AddAttribute(1, "Type", "setting");
            content.CloseComponent();
            content.AddContent(2, " 批量设置 ");
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildTableContent(RenderTreeBuilder builder) {
        builder.OpenComponent<BootstrapBlazor.Components.Table<PromotionMainDto>>(0);
        // BindingDataSource replaces TableData with a new list instead of filling the old one, so
        // each render after a load passes the table a fresh instance.
        builder.AddAttribute(1, "Items", (IEnumerable<PromotionMainDto>)TableData);
        builder.AddAttribute(2, "IsBordered", true);
        builder.AddAttribute(3, "ShowEmpty", true);
        builder.AddAttribute(4, "EmptyText", "未查询到相关数据");
        builder.AddAttribute(5, "IsMultipleSelect", vMultiSelect);
        builder.AddAttribute(6, "ShowToolbar", false);
        builder.AddAttribute(7, "ShowSearch", false);
        builder.AddAttribute(8, "ShowExtendButtons", false);
        builder.AddAttribute(9, "ShowDefaultButtons", false);
        // The table's own pager is off because paging is done on the server and shown by
        // ListPagePagination in PaginationContent.
        builder.AddAttribute(10, "IsPagination", false);
        builder.AddAttribute(11, "ClickToSelect", true);
        // Virtual scrolling is paired with a fixed 42px row height.
        builder.AddAttribute(12, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
        builder.AddAttribute(13, "RowHeight", 42f);
        builder.AddAttribute(14, "SelectedRows", SelectedRows);
        builder.AddAttribute(15, "SelectedRowsChanged", EventCallback.Factory.Create<List<PromotionMainDto>>(this, v => SelectedRows = v));
        // The table supplies a model instance as context, and BuildColumns declares each column
        // against that instance's properties.
        builder.AddAttribute(16, "TableColumns", (RenderFragment<PromotionMainDto>)(context => columns => BuildColumns(columns, context)));
        builder.AddComponentReferenceCapture(17, value => dgvList = (BootstrapBlazor.Components.Table<PromotionMainDto>)value);
        builder.CloseComponent();

        // The overlay is drawn after the table, and only while a load is in progress.
        if (Loading) {
            builder.AddMarkupContent(18, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
        }
    }

    private void BuildColumns(RenderTreeBuilder builder, PromotionMainDto context) {
        // The serial number counts across pages: position in the current page, plus 1, plus the
        // rows on earlier pages. For example, page 3 with size 20 and the fifth row (index 4)
        // gives 4 + 1 + 2 × 20 = 45.
        AddColumn(builder, 0, "序号", 60, context.Id, v => context.Id = v, () => context.Id,
            item => cell => cell.AddContent(0, TableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize),
            align: Alignment.Center);
        AddColumn(builder, 1, "促销单号", 200, context.OrderNo, v => context.OrderNo = v, () => context.OrderNo);
        AddColumn(builder, 2, "促销名称", 170, context.PromotionName, v => context.PromotionName = v, () => context.PromotionName);
        AddColumn(builder, 3, "制单人", 120, context.OperatorName, v => context.OperatorName = v, () => context.OperatorName);
        AddColumn(builder, 4, "制单时间", 160, context.OrderTime, v => context.OrderTime = v, () => context.OrderTime,
            item => cell => cell.AddContent(0, item.Row.OrderTime.ToString("yyyy-MM-dd HH:mm:ss")));
        AddColumn(builder, 5, "促销开始日期", 120, context.StartDate, v => context.StartDate = v, () => context.StartDate,
            item => cell => cell.AddContent(0, item.Row.StartDate.ToString("yyyy-MM-dd")));
        // Promotions marked IsAllDate show the long-term text in place of an end date.
        AddColumn(builder, 6, "促销结束日期", 120, context.EndDate, v => context.EndDate = v, () => context.EndDate,
            item => cell => cell.AddContent(0, item.Row.IsAllDate ? "长期有效" : item.Row.EndDate.ToString("yyyy-MM-dd")));
        // When IsAllTime is set, both timed-promotion columns show the all-day text in place of
        // the StartTime/EndTime strings.
        AddColumn(builder, 7, "定时促销开始时间", 140, context.StartTime, v => context.StartTime = v, () => context.StartTime,
            item => cell => cell.AddContent(0, item.Row.IsAllTime ? "全天" : item.Row.StartTime));
        AddColumn(builder, 8, "定时促销结束时间", 140, context.EndTime, v => context.EndTime = v, () => context.EndTime,
            item => cell => cell.AddContent(0, item.Row.IsAllTime ? "全天" : item.Row.EndTime));
        // Executing promotions get a green tag; all others get the default colour and the
        // not-executing text.
        AddColumn(builder, 9, "执行状态", 100, context.IsExecute, v => context.IsExecute = v, () => context.IsExecute,
            item => cell => {
                cell.OpenComponent<AntDesign.Tag>(0);
                cell.AddAttribute(1, "Color", item.Row.IsExecute ? "green" : "default");
                cell.AddAttribute(2, "ChildContent", (RenderFragment)(tag => tag.AddContent(0, item.Row.IsExecute ? "执行中" : "未执行")));
                cell.CloseComponent();
            });
        AddColumn(builder, 10, "每周促销日", 200, context.WeekPromotionDays, v => context.WeekPromotionDays = v, () => context.WeekPromotionDays);
        AddColumn(builder, 11, "每月促销日", 200, context.MonthPromotionDays, v => context.MonthPromotionDays = v, () => context.MonthPromotionDays);
        // The Id binding only satisfies the generic column signature, because the template
        // replaces the cell content with the action links. This column is the only one pinned with
        // isFixed.
        AddColumn(builder, 12, "操作", 170, context.Id, v => context.Id = v, () => context.Id,
            item => cell => {
                cell.OpenElement(0, "div");
                cell.AddAttribute(1, "class", "action-btns");

                cell.OpenElement(2, "a");
                cell.AddAttribute(3, "class", "btn-action-detail");
                cell.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() => OnDetailClick(item.Row))));
                cell.AddContent(5, "详情");
                cell.CloseElement();

                cell.OpenComponent<PermView>(6);
                cell.AddAttribute(7, "Action", "Edit");
                cell.AddAttribute(8, "ChildContent", (RenderFragment)(perm => {
                    perm.OpenElement(0, "a");
                    perm.AddAttribute(1, "class", "btn-action-edit");
                    perm.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() => OnEditClick(item.Row))));
                    perm.AddContent(3, "编辑");
                    perm.CloseElement();
                }));
                cell.CloseComponent();

                // The enable/disable link uses the same "Edit" permission as the edit link. Its
                // label comes from the row's current IsExecute value.
                cell.OpenComponent<PermView>(9);
                cell.AddAttribute(10, "Action", "Edit");
                cell.AddAttribute(11, "ChildContent", (RenderFragment)(perm => {
                    perm.OpenElement(0, "a");
                    perm.AddAttribute(1, "class", "btn-action-edit");
                    perm.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => OnToggleExecClick(item.Row))));
                    perm.AddContent(3, item.Row.IsExecute ? "禁用" : "启用");
                    perm.CloseElement();
                }));
                cell.CloseComponent();

                cell.CloseElement();
            },
            isFixed: true);
    }

    /// <summary>
    /// Each column is wrapped in its own region keyed by sequence, so the inner sequence numbers
    /// 0–8 can repeat for every column. Align, Fixed and Template are set only when given, which
    /// leaves the table's defaults in place otherwise.
    /// </summary>
    private void AddColumn<TType>(RenderTreeBuilder builder, int sequence, string text, int width, TType field,
        Action<TType> setField, Expression<Func<TType>> fieldExpression,
        RenderFragment<TableColumnContext<PromotionMainDto, TType>>? template = null,
        Alignment? align = null, bool isFixed = false) {
        builder.OpenRegion(sequence);
        builder.OpenComponent<TableColumn<PromotionMainDto, TType>>(0);
        builder.AddAttribute(1, "Text", text);
        builder.AddAttribute(2, "Width", (int?)width);
        if (align.HasValue) {
            builder.AddAttribute(3, "Align", align);
        }
        if (isFixed) {
            builder.AddAttribute(4, "Fixed", true);
        }
        builder.AddAttribute(5, "Field", field);
        builder.AddAttribute(6, "FieldChanged", EventCallback.Factory.Create<TType>(this, setField));
        builder.AddAttribute(7, "FieldExpression", fieldExpression);
        if (template != null) {
            builder.AddAttribute(8, "Template", template);
        }
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void BuildPaginationContent(RenderTreeBuilder builder) {
        builder.OpenComponent<ListPagePagination>(0);
        builder.AddAttribute(1, "Total", vPagerInfo.Total);
        // BindingDataSource reads vPagerInfo when it runs, so the page it loads is whatever index
        // and size the PageIndexChanged/PageSizeChanged callbacks have written there.
        builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, new Func<Task>(BindingDataSource)));
        builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
        builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageIndex = v));
        builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
        builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageSize = v));
        builder.CloseComponent();
    }

    /// <summary>
    /// The default date range has to be set before the first load, because the query takes its
    /// bounds from vStartTime and vEndTime.
    /// </summary>
    protected override async Task OnInitializedAsync() {
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        await BindingDataSource();
    }

    /// <summary>
    /// Always queries the FixedPriceDiscount type, using the current filters and page. On success
    /// it swaps in the new rows and total; on failure it shows an error and keeps the previous
    /// rows.
    /// </summary>
    protected async Task BindingDataSource() {
        Loading = true;
        try {
            var param = ModelCreator.Create<GetPromotionParam>();
            param.PromotionType = PromotionType.FixedPriceDiscount;
            param.StartTime = vStartTime ?? DateTime.MinValue;
            param.EndTime = vEndTime ?? DateTime.MinValue;
            param.Keyword = vKeyword;
            param.PagerInfo = new PagerInfo {
                PageIndex = vPagerInfo.PageIndex,
                PageSize = vPagerInfo.PageSize
            };
            // GetPromotionsList is called synchronously, so Task.Run moves it to a pool thread and
            // the await keeps the UI from blocking.
            var result = await Task.Run(() => PromotionDal.GetPromotionsList(param));
            // A null result is treated as an empty page: no rows and a total of 0.
            TableData = result?.Values ?? new List<PromotionMainDto>();
            // TotalCount is narrowed to int for the pager.
            vPagerInfo.Total = (int)(result?.TotalCount ?? 0);
        }
        catch (Exception ex) {
            // An exception from the query leaves TableData and Total as they were before this
            // call.
            await Message.Error("加载失败: " + ex.Message);
        }
        finally {
            // Runs on both success and failure, so the overlay always clears when the load ends.
            Loading = false;
        }
    }

    private async Task OnSearchClick() {
        // Goes back to page 1 so a narrower filter doesn't ask for a page past the end of the new
        // result set.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// Restores the default dates, clears the keyword and reloads from page 1. This matches the
    /// state right after OnInitializedAsync.
    /// </summary>
    private async Task OnResetClick() {
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        vKeyword = "";
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private void OnAddClick() => Navigation.NavigateTo("/management/promotion/single-discount-edit");
    /// <summary>
    /// The detail page identifies the promotion by the OrderNo passed in the query string, not by
    /// Id.
    /// </summary>
    private void OnDetailClick(PromotionMainDto item) => Navigation.NavigateTo($"/management/promotion/single-discount-detail?orderNo={item.OrderNo}");
    private void OnEditClick(PromotionMainDto item) {
        // Promotions that are executing cannot be edited; the user gets a warning and stays on
        // this page.
        if (item.IsExecute) { Message.Warning("该方案正在执行中，不允许编辑。如需修改请先禁用该方案。"); return; }
        Navigation.NavigateTo($"/management/promotion/single-discount-edit/{item.OrderNo}");
    }
    private void OnBulkSetClick() => Navigation.NavigateTo("/management/promotion/single-discount-bulk");

    /// <summary>
    /// Sends the opposite of the row's current IsExecute to ExecPromotion, then reloads the list.
    /// The row object itself is never changed, so the label and tag update only from the reloaded
    /// data.
    /// </summary>
    private async Task OnToggleExecClick(PromotionMainDto item) {
        try {
            // The message text is picked from the state before the flip: a running promotion
            // reports as disabled, an idle one as executing.
            var status = item.IsExecute ? "禁用" : "执行";
            var execParam = ModelCreator.Create<SetPromotionExecStatusParam>();
            execParam.OrderNo = item.OrderNo;
            execParam.PromotionType = PromotionType.FixedPriceDiscount;
            execParam.IsExecute = !item.IsExecute;
            await Task.Run(() => PromotionDal.ExecPromotion(execParam));
            await Message.Success($"已{status}");
            await BindingDataSource();
            // Asks for a render after the reload so the new labels and tags appear.
            StateHasChanged();
        }
        catch (Exception ex) { await Message.Error(ex.Message); }
    }

    private Task OnPrint() => Task.CompletedTask;
}
