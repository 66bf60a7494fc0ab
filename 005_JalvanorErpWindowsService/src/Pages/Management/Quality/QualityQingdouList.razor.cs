/*
 * Builds a paged, filterable list of GspClearupbucketDto records by hand in BuildRenderTree: a
 * notice banner, a search bar with a date range and keyword, an add button, a virtual-scrolling
 * table and a pager. Every query goes through BindingDataSource. It reads vKeyword, vStartDate,
 * vEndDate and vPagerInfo, calls QualityViewDal.GetClearupbucketList on a worker thread, and
 * replaces tableData and TotalCount. First load, search, reset, page changes and deletion each end
 * in that method, and search and reset first return to page 1. Add and edit navigate to the edit
 * route, while delete confirms, soft-deletes and then reloads.
 */
using System.Linq.Expressions;
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.Services;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Bb = BootstrapBlazor.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality;

/// <summary>
/// 中药清斗记录列表页
/// </summary>
[Route("/management/quality/qingdou")]
public class QualityQingdouList : ComponentBase
{
    /// <summary>
    /// Supplies the default start and end dates for both the first load and reset, so the two
    /// starting ranges always match.
    /// </summary>
    [Inject] private DateInitService DateInit { get; set; }
    [Inject] private ModelCreatorService ModelCreator { get; set; }
    /// <summary>
    /// Used for the paged query and for soft delete, and called inside Task.Run in both places.
    /// </summary>
    [Inject] private QualityViewDal QualityViewDal { get; set; }
    [Inject] private AntDesign.ModalService Modal { get; set; }
    [Inject] private AppMessageService Message { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }

    /// <summary>
    /// Set by the layout's selection-mode toggle and passed to the table as IsMultipleSelect on the
    /// next render.
    /// </summary>
    private bool vMultiSelect = false;
    private string vKeyword = "";
    private DateTime? vStartDate;
    private DateTime? vEndDate;
    /// <summary>
    /// Shared by the query, the pager and the serial-number column. PageIndex is 1-based, and
    /// TotalCount is only written by a successful query.
    /// </summary>
    private PagerInfo vPagerInfo = new() { PageIndex = 1, PageSize =  PagerInfo.DefaultListPageSize, TotalCount = 0 };
    /// <summary>
    /// Holds only the rows of the current page. It is replaced rather than mutated on each load,
    /// and it becomes an empty list when the query returns null, so the table shows its empty text.
    /// </summary>
    private List<GspClearupbucketDto> tableData = new();
    /// <summary>
    /// Filled by the reference capture once the table has rendered, so it is still null while
    /// OnInitializedAsync runs.
    /// </summary>
    private Bb.Table<GspClearupbucketDto>? dgvList;
    private List<GspClearupbucketDto> SelectedRows = new();
    /// <summary>
    /// True while BindingDataSource is running. BuildTableContent draws the overlay from it, so the
    /// overlay shows only if a render happens between setting it and clearing it.
    /// </summary>
    private bool loading = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Blazor's diff matches frames between renders by the sequence number given to each
        // builder call. Keep these as fixed literals that are unique and ascending within each
        // fragment; computed or reused numbers can make the diff recreate components and drop
        // their state.
        builder.OpenComponent<Shared.FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
        {
            frame.AddMarkupContent(2, "<div class=\"page-title\">中药清斗记录</div>");
            frame.OpenComponent<Shared.Components.GspTipBanner>(3);
            frame.AddAttribute(4, "Title", "GSP 第一百六十一条 第(九)项");
            frame.AddAttribute(5, "Text", "经营中药饮片的零售药店, 中药饮片柜斗谱的书写应当正名正字; <strong>装斗前应当复核, 防止错斗、串斗; 应当定期清斗, 防止饮片生虫、发霉、变质; 不同批号的饮片装斗前应当清斗并记录</strong>。");
            frame.AddAttribute(6, "SourceUrl", "https://www.samr.gov.cn/zw/zfxxgk/fdzdgknr/bgt/art/2023/art_bc07ffdb7a1c4e46be371ac5a4a65f9c.html");
            frame.AddAttribute(7, "SourceText", "GSP 原文");
            frame.CloseComponent();

            // Each slot is a separate method passed as a RenderFragment, so it runs again whenever
            // the layout renders that slot and reads the field values current at that moment.
            frame.OpenComponent<Shared.ListPageLayout>(9);
            // Because the EventCallback has this as its receiver, the component re-renders after
            // the lambda runs, and that re-render is how the table receives the new selection
            // mode.
            frame.AddAttribute(10, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
            frame.AddAttribute(11, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
            frame.AddAttribute(12, "SearchContent", (RenderFragment)BuildSearchContent);
            frame.AddAttribute(40, "ButtonContent", (RenderFragment)BuildButtonContent);
            frame.AddAttribute(53, "TableContent", (RenderFragment)BuildTableContent);
            frame.AddAttribute(174, "PaginationContent", (RenderFragment)BuildPaginationContent);
            frame.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildSearchContent(RenderTreeBuilder search)
    {
        search.OpenElement(13, "div");
        search.AddAttribute(14, "class", "flex gap-4 flex-wrap items-center");
        search.AddMarkupContent(15, "<span class=\"flex items-center\" style=\"white-space:nowrap;\">查询时间</span>");

        search.OpenComponent<Shared.Components.DateRangePicker>(16);
        // Picking a range runs the same handler as the search button, so the query fires at once
        // and the page resets to 1.
        search.AddAttribute(17, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
        search.AddAttribute(18, "StartValue", vStartDate);
        // The picker writes straight into vStartDate and vEndDate, and the next query reads them
        // from there.
        search.AddAttribute(19, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vStartDate = v));
        search.AddAttribute(20, "EndValue", vEndDate);
        search.AddAttribute(21, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vEndDate = v));
        search.CloseComponent();

        search.OpenComponent<AntDesign.Input<string>>(23);
        search.AddAttribute(24, "Placeholder", "请输入查询条件");
        search.AddAttribute(25, "Style", "width: 200px;");
        search.AddAttribute(26, "Value", vKeyword);
        search.AddAttribute(27, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vKeyword = v));
        // ValueExpression is paired with Value and ValueChanged as a two-way binding. Typing only
        // updates vKeyword; the query runs on the search button or a date change.
        search.AddAttribute(28, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
        search.CloseComponent();

        search.OpenComponent<AntDesign.Button>(30);
        search.AddAttribute(31, "Type", "primary");
        search.AddAttribute(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        search.AddAttribute(33, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(34, "查询")));
        search.CloseComponent();

        search.OpenComponent<AntDesign.Button>(36);
        search.AddAttribute(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
        search.AddAttribute(38, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(39, "重置")));
        search.CloseComponent();
        search.CloseElement();
    }

    private void BuildButtonContent(RenderTreeBuilder buttons)
    {
        buttons.OpenElement(41, "div");
        buttons.AddAttribute(42, "class", "flex justify-start");
        // The add button sits inside PermView with Action "Add", and PermView decides from that
        // action whether its content appears.
        buttons.OpenComponent<Shared.Components.PermView>(43);
        buttons.AddAttribute(44, "Action", "Add");
        buttons.AddAttribute(45, "ChildContent", (RenderFragment)(perm =>
        {
            perm.OpenComponent<AntDesign.Button>(46);
            perm.AddAttribute(47, "Type", "primary");
            perm.AddAttribute(48, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
            perm.AddAttribute(49, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<AntDesign.Icon>(50);
                content.AddAttribute(51, "Type", "plus");
                content.CloseComponent();
                content.AddMarkupContent(52, " 新增");
            }));
            perm.CloseComponent();
        }));
        buttons.CloseComponent();
        buttons.CloseElement();
    }

    private void BuildTableContent(RenderTreeBuilder table)
    {
        // The table receives only the current page. Its own pagination is switched off because the
        // separate pager and the DAL query do the paging.
        table.OpenComponent<Bb.Table<GspClearupbucketDto>>(54);
        table.AddAttribute(55, "ColumnMinWidth", (int?)350);
        table.AddAttribute(56, "Items", (IEnumerable<GspClearupbucketDto>)tableData);
        table.AddAttribute(57, "IsBordered", true);
        table.AddAttribute(58, "ShowEmpty", true);
        table.AddAttribute(59, "EmptyText", "未查询到相关数据");
        table.AddAttribute(60, "IsMultipleSelect", vMultiSelect);
        table.AddAttribute(61, "ShowToolbar", false);
        table.AddAttribute(62, "ShowSearch", false);
        table.AddAttribute(63, "ShowExtendButtons", false);
        table.AddAttribute(64, "ShowDefaultButtons", false);
        table.AddAttribute(65, "IsPagination", false);
        table.AddAttribute(66, "ClickToSelect", true);
        // Virtual scrolling is given a fixed RowHeight of 42, which it uses to size and place the
        // rows it has not drawn.
        table.AddAttribute(67, "ScrollMode", Bb.ScrollMode.Virtual);
        table.AddAttribute(68, "RowHeight", 42f);
        table.AddAttribute(69, "SelectedRows", SelectedRows);
        // Two-way selection binding: the field is replaced by whatever list the table reports.
        table.AddAttribute(70, "SelectedRowsChanged", EventCallback.Factory.Create<List<GspClearupbucketDto>>(this, v => SelectedRows = v));
        // The table calls this template with a row instance as context. BuildTableColumns uses
        // that row so each column's Field and FieldExpression can point at a property of
        // GspClearupbucketDto.
        table.AddAttribute(71, "TableColumns", (RenderFragment<GspClearupbucketDto>)(context => columns => BuildTableColumns(columns, context)));
        table.AddComponentReferenceCapture(172, r => dgvList = (Bb.Table<GspClearupbucketDto>)r);
        table.CloseComponent();

        // The overlay is drawn as a sibling after the table, and only while a load is running.
        if (loading)
        {
            table.AddMarkupContent(173, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
        }
    }

    private void BuildTableColumns(RenderTreeBuilder columns, GspClearupbucketDto context)
    {
        // Field, FieldChanged and FieldExpression bind each column to one property.
        // FieldExpression names the property, and FieldChanged writes a new value back into the
        // context row.
        columns.OpenComponent<Bb.TableColumn<GspClearupbucketDto, Guid>>(72);
        columns.AddAttribute(73, "Text", "序号");
        columns.AddAttribute(74, "Width", (int?)60);
        columns.AddAttribute(75, "Align", (Bb.Alignment?)Bb.Alignment.Center);
        columns.AddAttribute(76, "Field", context.Id);
        columns.AddAttribute(77, "FieldChanged", EventCallback.Factory.Create<Guid>(this, v => context.Id = v));
        columns.AddAttribute(78, "FieldExpression", (Expression<Func<Guid>>)(() => context.Id));
        // The serial number continues across pages: position within tableData, plus one, plus the
        // rows on earlier pages. For example, with PageIndex 3 and PageSize 20, the third row
        // (index 2) shows 2 + 1 + 40 = 43, following the order the query returned.
        columns.AddAttribute(79, "Template", (RenderFragment<Bb.TableColumnContext<GspClearupbucketDto, Guid>>)(item => cell =>
            cell.AddContent(80, tableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize)));
        columns.CloseComponent();

        columns.OpenComponent<Bb.TableColumn<GspClearupbucketDto, DateTime>>(82);
        columns.AddAttribute(83, "Text", "清斗日期");
        columns.AddAttribute(84, "Width", (int?)120);
        columns.AddAttribute(85, "Field", context.OrderTime);
        columns.AddAttribute(86, "FieldChanged", EventCallback.Factory.Create<DateTime>(this, v => context.OrderTime = v));
        columns.AddAttribute(87, "FieldExpression", (Expression<Func<DateTime>>)(() => context.OrderTime));
        // Shows only the date part of OrderTime, formatted as yyyy-MM-dd, and drops the time.
        columns.AddAttribute(88, "Template", (RenderFragment<Bb.TableColumnContext<GspClearupbucketDto, DateTime>>)(item => cell =>
            cell.AddContent(89, item.Row.OrderTime.ToString("yyyy-MM-dd"))));
        columns.CloseComponent();

        // Columns without a Template display the bound property's value as it is.
        columns.OpenComponent<Bb.TableColumn<GspClearupbucketDto, string>>(91);
        columns.AddAttribute(92, "Text", "药品编码");
        columns.AddAttribute(93, "Width", (int?)120);
        columns.AddAttribute(94, "Field", context.GoodCode);
        columns.AddAttribute(95, "FieldChanged", EventCallback.Factory.Create<string>(this, v => context.GoodCode = v));
        columns.AddAttribute(96, "FieldExpression", (Expression<Func<string>>)(() => context.GoodCode));
        columns.CloseComponent();

        columns.OpenComponent<Bb.TableColumn<GspClearupbucketDto, string>>(98);
        columns.AddAttribute(99, "Text", "药品名称");
        columns.AddAttribute(100, "Width", (int?)120);
        columns.AddAttribute(101, "Field", context.GoodName);
        columns.AddAttribute(102, "FieldChanged", EventCallback.Factory.Create<string>(this, v => context.GoodName = v));
        columns.AddAttribute(103, "FieldExpression", (Expression<Func<string>>)(() => context.GoodName));
        columns.CloseComponent();

        columns.OpenComponent<Bb.TableColumn<GspClearupbucketDto, string>>(105);
        columns.AddAttribute(106, "Text", "批号");
        columns.AddAttribute(107, "Width", (int?)150);
        columns.AddAttribute(108, "Field", context.BatchNo);
        columns.AddAttribute(109, "FieldChanged", EventCallback.Factory.Create<string>(this, v => context.BatchNo = v));
        columns.AddAttribute(110, "FieldExpression", (Expression<Func<string>>)(() => context.BatchNo));
        columns.CloseComponent();

        columns.OpenComponent<Bb.TableColumn<GspClearupbucketDto, int>>(112);
        columns.AddAttribute(113, "Text", "数量");
        columns.AddAttribute(114, "Width", (int?)110);
        columns.AddAttribute(115, "Align", (Bb.Alignment?)Bb.Alignment.Right);
        columns.AddAttribute(116, "Field", context.Quantity);
        columns.AddAttribute(117, "FieldChanged", EventCallback.Factory.Create<int>(this, v => context.Quantity = v));
        columns.AddAttribute(118, "FieldExpression", (Expression<Func<int>>)(() => context.Quantity));
        columns.CloseComponent();

        columns.OpenComponent<Bb.TableColumn<GspClearupbucketDto, string>>(120);
        columns.AddAttribute(121, "Text", "生产厂家");
        columns.AddAttribute(122, "Width", (int?)200);
        columns.AddAttribute(123, "Field", context.Factory);
        columns.AddAttribute(124, "FieldChanged", EventCallback.Factory.Create<string>(this, v => context.Factory = v));
        columns.AddAttribute(125, "FieldExpression", (Expression<Func<string>>)(() => context.Factory));
        columns.CloseComponent();

        columns.OpenComponent<Bb.TableColumn<GspClearupbucketDto, string>>(127);
        columns.AddAttribute(128, "Text", "质量状况");
        columns.AddAttribute(129, "Field", context.QualityStatus);
        columns.AddAttribute(130, "FieldChanged", EventCallback.Factory.Create<string>(this, v => context.QualityStatus = v));
        columns.AddAttribute(131, "FieldExpression", (Expression<Func<string>>)(() => context.QualityStatus));
        columns.CloseComponent();

        columns.OpenComponent<Bb.TableColumn<GspClearupbucketDto, string>>(133);
        columns.AddAttribute(134, "Text", "操作人");
        columns.AddAttribute(135, "Width", (int?)150);
        // Shows the stored OperatorId and ReOperatorId values directly; no lookup of names happens
        // in this component.
        columns.AddAttribute(136, "Field", context.OperatorId);
        columns.AddAttribute(137, "FieldChanged", EventCallback.Factory.Create<string>(this, v => context.OperatorId = v));
        columns.AddAttribute(138, "FieldExpression", (Expression<Func<string>>)(() => context.OperatorId));
        columns.CloseComponent();

        columns.OpenComponent<Bb.TableColumn<GspClearupbucketDto, string>>(140);
        columns.AddAttribute(141, "Text", "审查人");
        columns.AddAttribute(142, "Width", (int?)150);
        columns.AddAttribute(143, "Field", context.ReOperatorId);
        columns.AddAttribute(144, "FieldChanged", EventCallback.Factory.Create<string>(this, v => context.ReOperatorId = v));
        columns.AddAttribute(145, "FieldExpression", (Expression<Func<string>>)(() => context.ReOperatorId));
        columns.CloseComponent();

        columns.OpenComponent<Bb.TableColumn<GspClearupbucketDto, Guid>>(147);
        columns.AddAttribute(148, "Text", "操作");
        columns.AddAttribute(149, "Width", (int?)120);
        // The action column is fixed and bound to Id, and its template reads each row's key from
        // item.Row.
        columns.AddAttribute(150, "Fixed", true);
        columns.AddAttribute(151, "Field", context.Id);
        columns.AddAttribute(152, "FieldChanged", EventCallback.Factory.Create<Guid>(this, v => context.Id = v));
        columns.AddAttribute(153, "FieldExpression", (Expression<Func<Guid>>)(() => context.Id));
        columns.AddAttribute(154, "Template", (RenderFragment<Bb.TableColumnContext<GspClearupbucketDto, Guid>>)(item => cell =>
        {
            cell.OpenElement(155, "div");
            cell.AddAttribute(156, "class", "action-btns");

            // Edit and delete are each wrapped in their own PermView, with the actions "Edit" and
            // "Delete", so each link's visibility is decided separately.
            cell.OpenComponent<Shared.Components.PermView>(157);
            cell.AddAttribute(158, "Action", "Edit");
            cell.AddAttribute(159, "ChildContent", (RenderFragment)(link =>
            {
                link.OpenElement(160, "a");
                link.AddAttribute(161, "class", "btn-action-edit");
                // Only the Id is passed to the edit route; no row data travels with the
                // navigation.
                link.AddAttribute(162, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(item.Row.Id)));
                link.AddMarkupContent(163, "编辑");
                link.CloseElement();
            }));
            cell.CloseComponent();

            cell.OpenComponent<Shared.Components.PermView>(165);
            cell.AddAttribute(166, "Action", "Delete");
            cell.AddAttribute(167, "ChildContent", (RenderFragment)(link =>
            {
                link.OpenElement(168, "a");
                link.AddAttribute(169, "class", "btn-action-delete");
                // The whole row is passed because the confirmation text needs its GoodName or
                // BatchNo as well as its Id.
                link.AddAttribute(170, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeleteClick(item.Row)));
                link.AddMarkupContent(171, "删除");
                link.CloseElement();
            }));
            cell.CloseComponent();

            cell.CloseElement();
        }));
        columns.CloseComponent();
    }

    private void BuildPaginationContent(RenderTreeBuilder pagination)
    {
        pagination.OpenComponent<Shared.ListPagePagination>(175);
        // The pager works out its page count from the total of the last successful query, cast to
        // int.
        pagination.AddAttribute(176, "Total", (int)vPagerInfo.TotalCount);
        // OnPageChanged reloads with whatever vPagerInfo holds when it fires, so it relies on
        // PageIndexChanged and PageSizeChanged having already written the new values.
        pagination.AddAttribute(177, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
        pagination.AddAttribute(178, "PageIndex", vPagerInfo.PageIndex);
        pagination.AddAttribute(179, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageIndex = v));
        pagination.AddAttribute(180, "PageSize", vPagerInfo.PageSize);
        pagination.AddAttribute(181, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageSize = v));
        pagination.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // The default range must be in place before the first query reads these fields. Once the
        // await yields, ComponentBase renders with loading true, then renders again when the task
        // completes.
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        await BindingDataSource();
    }

    private async Task BindingDataSource()
    {
        loading = true;
        try
        {
            // The DAL call is synchronous, so it runs on the thread pool to keep the render
            // dispatcher free. It returns the current page's rows together with the total count
            // for the same filter across all pages.
            var (list, totalCount) = await Task.Run(() =>
                QualityViewDal.GetClearupbucketList(vKeyword, vStartDate, vEndDate, vPagerInfo.PageIndex, vPagerInfo.PageSize));

            // Mapster maps the query rows to GspClearupbucketDto, and a null list becomes an empty
            // one so the table shows its empty text.
            tableData = list?.Adapt<List<GspClearupbucketDto>>() ?? new List<GspClearupbucketDto>();
            vPagerInfo.TotalCount = totalCount;
        }
        catch (Exception ex)
        {
            // On failure, tableData and TotalCount keep the previous page's values, and only the
            // error text is shown.
            await Message.Error($"加载数据失败: {ex.Message}");
        }
        finally
        {
            // Cleared in finally so the overlay cannot stay on after an error. The render that
            // hides it comes from the caller's event handling or continuation.
            loading = false;
        }
    }

    private async Task OnSearchClick()
    {
        // Returns to page 1 because the new filter may have fewer pages than the current index.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// This handler returns void, so the click event finishes before the load does. The automatic
    /// re-render after the click shows the overlay, and the continuation calls StateHasChanged
    /// through InvokeAsync once loading ends, because the continuation does not run on the
    /// renderer's dispatcher.
    /// </summary>
    private void OnResetClick()
    {
        // Clears the keyword and restores the same default date range as the first load.
        vKeyword = "";
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        vPagerInfo.PageIndex = 1;
        _ = BindingDataSource().ContinueWith(_ => InvokeAsync(StateHasChanged));
    }

    private void OnAddClick()
    {
        // Add opens the edit route without an id.
        Navigation.NavigateTo($"/management/quality/qingdou/edit");
    }

    private void OnEditClick(Guid id)
    {
        Navigation.NavigateTo($"/management/quality/qingdou/edit/{id}");
    }

    private async Task OnDeleteClick(GspClearupbucketDto row)
    {
        // The prompt names the record by GoodName, or by BatchNo when GoodName is blank. For
        // example, an empty GoodName with BatchNo B01 asks about B01; if both are blank, a generic
        // prompt is used.
        var name = !string.IsNullOrWhiteSpace(row.GoodName) ? row.GoodName : row.BatchNo;
        var confirmMessage = !string.IsNullOrWhiteSpace(name)
            ? $"确定要删除「{name}」的清斗记录吗？"
            : "确定要删除这条记录吗？";

        var confirm = await Message.ConfirmDeleteAsync(confirmMessage, "确认删除");
        if (!confirm)
        {
            // Cancelling returns before anything is deleted or reloaded.
            return;
        }

        try
        {
            // Soft-deletes by table name and row Id, on the thread pool like the query.
            await Task.Run(() =>
                QualityViewDal.SoftDelete("GspClearupbucket", row.Id));
            // Reloads the current page so the deleted row disappears and TotalCount and the serial
            // numbers update. BindingDataSource catches its own errors, so the catch below reports
            // a failed soft delete or a failed success message.
            await BindingDataSource();
            await Message.Success("删除成功");
        }
        catch (Exception ex)
        {
            await Message.Error($"删除失败: {ex.Message}");
        }
    }

    private Task OnPrint() => Task.CompletedTask;
}
