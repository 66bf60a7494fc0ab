/*
 * Shows two paged lists of review records, on tabs keyed "qingdou" and "zhuangdou", in a Blazor
 * page that builds its render tree in code. Each tab has a date range and keyword search, row
 * selection, and add, edit and delete actions. On start the tab is picked from the URI and that
 * tab's list is loaded. ActiveTab decides both which tab renders and which loader runs. Each tab
 * keeps its own filters, pager, rows and selection, while the loading and multi-select flags are
 * shared. Loaders call QualityViewDal on the thread pool and map the results to DTOs with Mapster.
 */
using System.Linq.Expressions;
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Bootstrap = BootstrapBlazor.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality;

/// <summary>
/// Both templates reach this same component. OnInit later reads the URI to start the "/dressup"
/// route on the second tab.
/// </summary>
[Route("/management/quality/bucket-review-legacy")]
[Route("/management/quality/bucket-review-legacy/dressup")]
public class QualityBucketReviewList : ComponentBase
{
    [Inject] private QualityViewDal QualityViewDal { get; set; } = null!;
    [Inject] private ModalService Modal { get; set; } = null!;
    [Inject] private AppMessageService Message { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    /// <summary>
    /// Raw HTML overlay that is appended after the table while Loading is true. It is emitted as
    /// markup, not as a component.
    /// </summary>
    private const string LoadingMarkup = "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div><span>数据加载中...</span></div></div>";

    /// <summary>
    /// The Key values must match the literals that BuildRenderTree, LoadCurrentTab and
    /// OnSearchClick compare with ActiveTab. The same key is also put into the edit URLs and
    /// chooses the entity type on delete.
    /// </summary>
    private List<FrameContainer.TabItem> Tabs = new()
    {
        new() { Key = "qingdou", Name = "清斗复核记录", Path = "/management/quality/bucket-review" },
        new() { Key = "zhuangdou", Name = "装斗复核记录", Path = "/management/quality/bucket-review/dressup" }
    };

    /// <summary>
    /// Holds a tab Key; "qingdou" is the default when the URI matches neither dressup fragment.
    /// </summary>
    private string ActiveTab = "qingdou";

    private string vQingdouKeyword = "";
    /// <summary>
    /// PageIndex counts from 1: the row number column subtracts one from it before multiplying by
    /// PageSize.
    /// </summary>
    private PagerInfo vQingdouPagerInfo = new() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };
    private List<GspClearupbucketDto> qingdouData = new();
    private List<GspClearupbucketDto> qingdouSelectedRows = new();
    /// <summary>
    /// Shared by both tabs, so switching tabs keeps the selection mode chosen on the other tab.
    /// </summary>
    private bool vMultiSelect = false;
    /// <summary>
    /// A single flag for both loaders; each loader sets it on entry and clears it in its finally
    /// block.
    /// </summary>
    private bool Loading = false;
    private DateTime? vQingdouStartDate = null;
    private DateTime? vQingdouEndDate = null;

    private string vZhuangdouKeyword = "";
    private PagerInfo vZhuangdouPagerInfo = new() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };
    private List<GspDressupbucketDto> zhuangdouData = new();
    private List<GspDressupbucketDto> zhuangdouSelectedRows = new();

    private DateTime? vZhuangdouStartDate = null;
    private DateTime? vZhuangdouEndDate = null;

    /// <summary>
    /// Wraps the active tab's list page in FrameContainer. ChildContent renders only the tab whose
    /// key equals ActiveTab.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "Tabs", Tabs);
        builder.AddAttribute(2, "ChangeTab", EventCallback.Factory.Create<string>(this, OnTabChange));
        builder.AddAttribute(3, "ModelValue", ActiveTab);
        // Only keeps ActiveTab in step with the frame; it does not load anything. Reloading is
        // done by the ChangeTab callback through OnTabChange.
        builder.AddAttribute(4, "ModelValueChanged", EventCallback.Factory.Create<string>(this, value => ActiveTab = value));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
        {
            // An ActiveTab value matching neither key renders an empty frame.
            if (ActiveTab == "qingdou")
            {
                RenderQingdouTab(content);
            }
            else if (ActiveTab == "zhuangdou")
            {
                RenderZhuangdouTab(content);
            }
        }));
        builder.CloseComponent();
    }

    private void RenderQingdouTab(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ListPageLayout>(0);
        builder.AddAttribute(1, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
        builder.AddAttribute(2, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
        // Passes the current filter values with setters bound to this tab's fields. The keyword
        // also gets an expression, which the AntDesign Input needs for binding.
        builder.AddAttribute(3, "SearchContent", (RenderFragment)(search => RenderSearchBar(search, "qingdou",
            vQingdouStartDate, v => vQingdouStartDate = v,
            vQingdouEndDate, v => vQingdouEndDate = v,
            vQingdouKeyword, v => vQingdouKeyword = v, () => vQingdouKeyword,
            OnQingdouResetClick)));
        builder.AddAttribute(4, "ButtonContent", (RenderFragment)(buttons => RenderAddButton(buttons, "qingdou")));
        builder.AddAttribute(5, "TableContent", (RenderFragment)(table =>
        {
            table.OpenComponent<Bootstrap.Table<GspClearupbucketDto>>(0);
            table.AddAttribute(1, "ColumnMinWidth", (int?)350);
            table.AddAttribute(2, "Items", (IEnumerable<GspClearupbucketDto>)qingdouData);
            table.AddAttribute(3, "IsBordered", true);
            table.AddAttribute(4, "ShowEmpty", true);
            table.AddAttribute(5, "EmptyText", "未查询到相关数据");
            table.AddAttribute(6, "IsMultipleSelect", vMultiSelect);
            table.AddAttribute(7, "ShowToolbar", false);
            table.AddAttribute(8, "ShowSearch", false);
            table.AddAttribute(9, "ShowExtendButtons", false);
            table.AddAttribute(10, "ShowDefaultButtons", false);
            // The table itself does not page: it shows only the page already fetched by
            // LoadQingdou, and ListPagePagination drives paging.
            table.AddAttribute(11, "IsPagination", false);
            table.AddAttribute(12, "ClickToSelect", true);
            // Virtual scrolling relies on the fixed 42px row height set on the next line.
            table.AddAttribute(13, "ScrollMode", Bootstrap.ScrollMode.Virtual);
            table.AddAttribute(14, "RowHeight", 42f);
            table.AddAttribute(15, "SelectedRows", qingdouSelectedRows);
            table.AddAttribute(16, "SelectedRowsChanged", EventCallback.Factory.Create<List<GspClearupbucketDto>>(this, rows => qingdouSelectedRows = rows));
            // The context is the row item. Each column binds one of its properties through value,
            // setter and expression, as AddColumn expects.
            table.AddAttribute(17, "TableColumns", (RenderFragment<GspClearupbucketDto>)(context => columns =>
            {
                // The row number is the item's position in the current page plus the rows of
                // earlier pages. For example, with PageIndex 3 and PageSize 20, the first row
                // (IndexOf 0) shows 0 + 1 + 2 × 20 = 41. IndexOf finds rows by list lookup, so the
                // number follows qingdouData's order.
                AddColumn<GspClearupbucketDto, Guid>(columns, 0, "序号", 60, Bootstrap.Alignment.Center,
                    context.Id, v => context.Id = v, () => context.Id,
                    item => cell => cell.AddContent(0, qingdouData.IndexOf(item.Row) + 1 + (vQingdouPagerInfo.PageIndex - 1) * vQingdouPagerInfo.PageSize));
                // The template shows only the date part, formatted as year-month-day.
                AddColumn<GspClearupbucketDto, DateTime>(columns, 1, "清斗日期", 120, null,
                    context.OrderTime, v => context.OrderTime = v, () => context.OrderTime,
                    item => cell => cell.AddContent(0, item.Row.OrderTime.ToString("yyyy-MM-dd")));
                AddColumn<GspClearupbucketDto, string>(columns, 2, "药品编码", 120, null,
                    context.GoodCode, v => context.GoodCode = v, () => context.GoodCode);
                AddColumn<GspClearupbucketDto, string>(columns, 3, "药品名称", 120, null,
                    context.GoodName, v => context.GoodName = v, () => context.GoodName);
                AddColumn<GspClearupbucketDto, string>(columns, 4, "批号", 150, null,
                    context.BatchNo, v => context.BatchNo = v, () => context.BatchNo);
                AddColumn<GspClearupbucketDto, int>(columns, 5, "数量", 110, Bootstrap.Alignment.Right,
                    context.Quantity, v => context.Quantity = v, () => context.Quantity);
                AddColumn<GspClearupbucketDto, string>(columns, 6, "生产厂家", 270, null,
                    context.Factory, v => context.Factory = v, () => context.Factory);
                // A null width makes AddColumn omit the Width attribute, so this column takes the
                // remaining space.
                AddColumn<GspClearupbucketDto, string>(columns, 7, "质量状况", null, null,
                    context.QualityStatus, v => context.QualityStatus = v, () => context.QualityStatus);
                AddColumn<GspClearupbucketDto, string>(columns, 8, "操作人", 150, null,
                    context.OperatorId, v => context.OperatorId = v, () => context.OperatorId);
                AddColumn<GspClearupbucketDto, string>(columns, 9, "审查人", 150, null,
                    context.ReOperatorId, v => context.ReOperatorId = v, () => context.ReOperatorId);
                // The last column is pinned (isFixed true) and renders edit and delete links for
                // the row's Id instead of the Id value.
                AddColumn<GspClearupbucketDto, Guid>(columns, 10, "操作", 120, null,
                    context.Id, v => context.Id = v, () => context.Id,
                    item => RenderActions("qingdou", item.Row.Id), true);
            }));
            table.CloseComponent();
            // Added after CloseComponent, so the overlay is a sibling of the table inside
            // TableContent, not part of the table.
            if (Loading)
            {
                table.AddMarkupContent(18, LoadingMarkup);
            }
        }));
        // LoadQingdou is passed as the reload action, so page changes query with this tab's
        // filters and pager.
        builder.AddAttribute(6, "PaginationContent", (RenderFragment)(pager => RenderPagination(pager, vQingdouPagerInfo, LoadQingdou)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Same layout as RenderQingdouTab, but bound to the zhuangdou fields, DTO type and loader.
    /// Changes to one tab's columns or attributes have to be repeated here.
    /// </summary>
    private void RenderZhuangdouTab(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ListPageLayout>(0);
        builder.AddAttribute(1, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
        builder.AddAttribute(2, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
        builder.AddAttribute(3, "SearchContent", (RenderFragment)(search => RenderSearchBar(search, "zhuangdou",
            vZhuangdouStartDate, v => vZhuangdouStartDate = v,
            vZhuangdouEndDate, v => vZhuangdouEndDate = v,
            vZhuangdouKeyword, v => vZhuangdouKeyword = v, () => vZhuangdouKeyword,
            OnZhuangdouResetClick)));
        builder.AddAttribute(4, "ButtonContent", (RenderFragment)(buttons => RenderAddButton(buttons, "zhuangdou")));
        builder.AddAttribute(5, "TableContent", (RenderFragment)(table =>
        {
            table.OpenComponent<Bootstrap.Table<GspDressupbucketDto>>(0);
            table.AddAttribute(1, "ColumnMinWidth", (int?)350);
            table.AddAttribute(2, "Items", (IEnumerable<GspDressupbucketDto>)zhuangdouData);
            table.AddAttribute(3, "IsBordered", true);
            table.AddAttribute(4, "ShowEmpty", true);
            table.AddAttribute(5, "EmptyText", "未查询到相关数据");
            table.AddAttribute(6, "IsMultipleSelect", vMultiSelect);
            table.AddAttribute(7, "ShowToolbar", false);
            table.AddAttribute(8, "ShowSearch", false);
            table.AddAttribute(9, "ShowExtendButtons", false);
            table.AddAttribute(10, "ShowDefaultButtons", false);
            table.AddAttribute(11, "IsPagination", false);
            table.AddAttribute(12, "ClickToSelect", true);
            table.AddAttribute(13, "ScrollMode", Bootstrap.ScrollMode.Virtual);
            table.AddAttribute(14, "RowHeight", 42f);
            table.AddAttribute(15, "SelectedRows", zhuangdouSelectedRows);
            table.AddAttribute(16, "SelectedRowsChanged", EventCallback.Factory.Create<List<GspDressupbucketDto>>(this, rows => zhuangdouSelectedRows = rows));
            table.AddAttribute(17, "TableColumns", (RenderFragment<GspDressupbucketDto>)(context => columns =>
            {
                // Same numbering formula as the other tab, using this tab's data and pager.
                AddColumn<GspDressupbucketDto, Guid>(columns, 0, "序号", 60, Bootstrap.Alignment.Center,
                    context.Id, v => context.Id = v, () => context.Id,
                    item => cell => cell.AddContent(0, zhuangdouData.IndexOf(item.Row) + 1 + (vZhuangdouPagerInfo.PageIndex - 1) * vZhuangdouPagerInfo.PageSize));
                AddColumn<GspDressupbucketDto, DateTime>(columns, 1, "装斗日期", 120, null,
                    context.OrderTime, v => context.OrderTime = v, () => context.OrderTime,
                    item => cell => cell.AddContent(0, item.Row.OrderTime.ToString("yyyy-MM-dd")));
                AddColumn<GspDressupbucketDto, string>(columns, 2, "药品编码", 120, null,
                    context.GoodCode, v => context.GoodCode = v, () => context.GoodCode);
                AddColumn<GspDressupbucketDto, string>(columns, 3, "药品名称", 120, null,
                    context.GoodName, v => context.GoodName = v, () => context.GoodName);
                AddColumn<GspDressupbucketDto, string>(columns, 4, "批号", 150, null,
                    context.BatchNo, v => context.BatchNo = v, () => context.BatchNo);
                AddColumn<GspDressupbucketDto, int>(columns, 5, "数量", 110, Bootstrap.Alignment.Right,
                    context.Quantity, v => context.Quantity = v, () => context.Quantity);
                AddColumn<GspDressupbucketDto, string>(columns, 6, "生产厂家", 270, null,
                    context.Factory, v => context.Factory = v, () => context.Factory);
                AddColumn<GspDressupbucketDto, string>(columns, 7, "质量状况", null, null,
                    context.QualityStatus, v => context.QualityStatus = v, () => context.QualityStatus);
                AddColumn<GspDressupbucketDto, string>(columns, 8, "操作人", 150, null,
                    context.OperatorId, v => context.OperatorId = v, () => context.OperatorId);
                AddColumn<GspDressupbucketDto, string>(columns, 9, "审查人", 150, null,
                    context.ReOperatorId, v => context.ReOperatorId = v, () => context.ReOperatorId);
                AddColumn<GspDressupbucketDto, Guid>(columns, 10, "操作", 120, null,
                    context.Id, v => context.Id = v, () => context.Id,
                    item => RenderActions("zhuangdou", item.Row.Id), true);
            }));
            table.CloseComponent();
            if (Loading)
            {
                table.AddMarkupContent(18, LoadingMarkup);
            }
        }));
        builder.AddAttribute(6, "PaginationContent", (RenderFragment)(pager => RenderPagination(pager, vZhuangdouPagerInfo, LoadZhuangdou)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shared by both tabs. The tab key routes the search to the right loader, and the values and
    /// setters bind the inputs to that tab's fields.
    /// </summary>
    private void RenderSearchBar(RenderTreeBuilder builder, string tab,
        DateTime? startDate, Action<DateTime?> setStartDate,
        DateTime? endDate, Action<DateTime?> setEndDate,
        string keyword, Action<string> setKeyword, Expression<Func<string>> keywordExpression,
        Action onReset)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex gap-4 flex-wrap items-center");
        builder.AddMarkupContent(2, "<span class=\"flex items-center\" style=\"white-space:nowrap;\">查询时间</span>");

        builder.OpenComponent<DateRangePicker>(3);
        // Changing the date range searches at once, which also resets the page to 1 through
        // OnSearchClick.
        builder.AddAttribute(4, "OnChanged", EventCallback.Factory.Create(this, () => OnSearchClick(tab)));
        builder.AddAttribute(5, "StartValue", startDate);
        builder.AddAttribute(6, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, setStartDate));
        builder.AddAttribute(7, "EndValue", endDate);
        builder.AddAttribute(8, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, setEndDate));
        builder.CloseComponent();

        builder.OpenComponent<Input<string>>(9);
        builder.AddAttribute(10, "Placeholder", "请输入查询条件");
        builder.AddAttribute(11, "Style", "width: 200px;");
        builder.AddAttribute(12, "Value", keyword);
        builder.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<string>(this, setKeyword));
        // Input<string> needs the expression along with Value and ValueChanged for two-way
        // binding.
        builder.AddAttribute(14, "ValueExpression", keywordExpression);
        builder.CloseComponent();

        builder.OpenComponent<Button>(15);
        builder.AddAttribute(16, "Type", "primary");
        builder.AddAttribute(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSearchClick(tab)));
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(content => content.AddContent(0, "查询")));
        builder.CloseComponent();

        builder.OpenComponent<Button>(19);
        // onReset is a plain Action, so the callback cannot await the reload; the reset handlers
        // call StateHasChanged themselves.
        builder.AddAttribute(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onReset));
        builder.AddAttribute(21, "ChildContent", (RenderFragment)(content => content.AddContent(0, "重置")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// The add button opens the edit route without an id; the tab key in the path tells that page
    /// which record kind to create.
    /// </summary>
    private void RenderAddButton(RenderTreeBuilder builder, string tab)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex justify-start");
        builder.OpenComponent<Button>(2);
        builder.AddAttribute(3, "Type", "primary");
        builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnAddClick(tab)));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<Icon>(0);
            content.AddAttribute(1, "Type", "plus");
            content.CloseComponent();
            content.AddMarkupContent(2, " 新增");
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Returns a fragment that captures tab and id. Each row's links therefore act on that row, not
    /// on the current selection.
    /// </summary>
    private RenderFragment RenderActions(string tab, Guid id) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "action-btns");
        builder.OpenElement(2, "a");
        builder.AddAttribute(3, "class", "btn-action-edit");
        // EventCallback given as the onclick attribute of a plain anchor, so the click runs
        // OnEditClick on this component.
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(tab, id)));
        builder.AddContent(5, "编辑");
        builder.CloseElement();
        builder.OpenElement(6, "a");
        builder.AddAttribute(7, "class", "btn-action-delete");
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeleteClick(tab, id)));
        builder.AddContent(9, "删除");
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// The index and size callbacks write the new values into pagerInfo. OnPageChanged then runs
    /// the tab's loader, which reads its pager for the query.
    /// </summary>
    private void RenderPagination(RenderTreeBuilder builder, PagerInfo pagerInfo, Func<Task> load)
    {
        builder.OpenComponent<ListPagePagination>(0);
        // TotalCount is narrowed to int for the pager component.
        builder.AddAttribute(1, "Total", (int)pagerInfo.TotalCount);
        builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, load));
        builder.AddAttribute(3, "PageIndex", pagerInfo.PageIndex);
        builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => pagerInfo.PageIndex = v));
        builder.AddAttribute(5, "PageSize", pagerInfo.PageSize);
        builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => pagerInfo.PageSize = v));
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits one TableColumn. Width, Align, Fixed and Template are added only when given, so the
    /// table's own defaults apply otherwise. The attribute sequence numbers stay fixed whether or
    /// not an attribute is present.
    /// </summary>
    private void AddColumn<TItem, TType>(RenderTreeBuilder builder, int sequence, string text, int? width, Bootstrap.Alignment? align,
        TType field, Action<TType> setField, Expression<Func<TType>> fieldExpression,
        RenderFragment<Bootstrap.TableColumnContext<TItem, TType>>? template = null, bool isFixed = false)
    {
        builder.OpenComponent<Bootstrap.TableColumn<TItem, TType>>(sequence);
        builder.AddAttribute(1, "Text", text);
        if (width.HasValue)
        {
            builder.AddAttribute(2, "Width", width);
        }
        if (align.HasValue)
        {
            builder.AddAttribute(3, "Align", align);
        }
        if (isFixed)
        {
            builder.AddAttribute(4, "Fixed", true);
        }
        // Field, FieldChanged and FieldExpression together identify the bound property for the
        // Bootstrap table column.
        builder.AddAttribute(5, "Field", field);
        builder.AddAttribute(6, "FieldChanged", EventCallback.Factory.Create<TType>(this, setField));
        builder.AddAttribute(7, "FieldExpression", fieldExpression);
        if (template != null)
        {
            builder.AddAttribute(8, "Template", template);
        }
        builder.CloseComponent();
    }

    /// <summary>
    /// OnInit must run first, because LoadCurrentTab loads whichever tab OnInit selected from the
    /// URI.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await OnInit();
        await LoadCurrentTab();
    }

    /// <summary>
    /// Virtual, so a derived page can choose its start tab differently.
    /// </summary>
    protected virtual Task OnInit()
    {
        // The tab is chosen by a substring match on the full URI. Any URI without either fragment
        // starts on "qingdou".
        if (Navigation.Uri.Contains("bucket-review/dressup") || Navigation.Uri.Contains("bucket-review-legacy/dressup"))
        {
            ActiveTab = "zhuangdou";
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Sets the tab before loading, so LoadCurrentTab queries the newly chosen tab rather than the
    /// old one.
    /// </summary>
    private async Task OnTabChange(string tab)
    {
        ActiveTab = tab;
        await LoadCurrentTab();
    }

    /// <summary>
    /// Loads only the active tab; the other tab keeps whatever rows it last fetched.
    /// </summary>
    private async Task LoadCurrentTab()
    {
        if (ActiveTab == "qingdou")
        {
            await LoadQingdou();
        }
        else if (ActiveTab == "zhuangdou")
        {
            await LoadZhuangdou();
        }
    }

    /// <summary>
    /// The DAL call runs through Task.Run and returns the page of rows and the total count. A null
    /// list becomes an empty list. On an exception the old rows and total stay in place and the
    /// error is shown as a message. Loading is cleared in every case.
    /// </summary>
    private async Task LoadQingdou()
    {
        Loading = true;
        try
        {
            // Uses the filter and pager values as they are at call time. Callers that start a new
            // search set PageIndex to 1 first.
            var (list, total) = await Task.Run(() => QualityViewDal.GetClearupbucketList(
                vQingdouKeyword, vQingdouStartDate, vQingdouEndDate, vQingdouPagerInfo.PageIndex, vQingdouPagerInfo.PageSize));
            // Mapster copies the DAL rows into GspClearupbucketDto instances for the table.
            qingdouData = list?.Adapt<List<GspClearupbucketDto>>() ?? new();
            vQingdouPagerInfo.TotalCount = (int)total;
        }
        catch (Exception ex)
        {
            await Message.Error("加载数据失败: " + ex.Message);
        }
        finally
        {
            Loading = false;
        }
    }

    /// <summary>
    /// Same flow as LoadQingdou, using the zhuangdou filters, pager and DAL method.
    /// </summary>
    private async Task LoadZhuangdou()
    {
        Loading = true;
        try
        {
            var (list, total) = await Task.Run(() => QualityViewDal.GetDressupbucketList(
                vZhuangdouKeyword, vZhuangdouStartDate, vZhuangdouEndDate, vZhuangdouPagerInfo.PageIndex, vZhuangdouPagerInfo.PageSize));
            zhuangdouData = list?.Adapt<List<GspDressupbucketDto>>() ?? new();
            vZhuangdouPagerInfo.TotalCount = (int)total;
        }
        catch (Exception ex)
        {
            await Message.Error("加载数据失败: " + ex.Message);
        }
        finally
        {
            Loading = false;
        }
    }

    /// <summary>
    /// A new search always starts from the first page, so a narrower filter cannot leave the pager
    /// on a page past the new total.
    /// </summary>
    private async Task OnSearchClick(string tab)
    {
        if (tab == "qingdou")
        {
            vQingdouPagerInfo.PageIndex = 1;
            await LoadQingdou();
        }
        else if (tab == "zhuangdou")
        {
            vZhuangdouPagerInfo.PageIndex = 1;
            await LoadZhuangdou();
        }
    }

    /// <summary>
    /// Clears this tab's filters and page, then reloads. The event callback treats this handler as
    /// done at its first await, before any data arrives, so StateHasChanged is called after the
    /// load to show the new rows.
    /// </summary>
    private async void OnQingdouResetClick()
    {
        vQingdouKeyword = "";
        vQingdouStartDate = null;
        vQingdouEndDate = null;
        vQingdouPagerInfo.PageIndex = 1;
        await LoadQingdou();
        StateHasChanged();
    }

    /// <summary>
    /// Mirror of OnQingdouResetClick for the zhuangdou tab.
    /// </summary>
    private async void OnZhuangdouResetClick()
    {
        vZhuangdouKeyword = "";
        vZhuangdouStartDate = null;
        vZhuangdouEndDate = null;
        vZhuangdouPagerInfo.PageIndex = 1;
        await LoadZhuangdou();
        StateHasChanged();
    }

    private void OnAddClick(string tab)
    {
        Navigation.NavigateTo("/management/quality/bucket-review/edit/" + tab);
    }

    /// <summary>
    /// The edit route carries both the tab key and the record Id.
    /// </summary>
    private void OnEditClick(string tab, Guid id)
    {
        Navigation.NavigateTo($"/management/quality/bucket-review/edit/{tab}/{id}");
    }

    /// <summary>
    /// Stops at once, with no change, when the confirm dialog is declined.
    /// </summary>
    private async Task OnDeleteClick(string tab, Guid id)
    {
        if (!await Modal.ConfirmAsync(new ConfirmOptions { Title = "确认删除", Content = "确定要删除这条记录吗？", OkText = "确定", CancelText = "取消" }))
            return;
        try
        {
            // Maps the tab key to the entity type name passed to SoftDelete. Any other key yields
            // an empty string.
            string entityType = tab switch
            {
                "qingdou" => "GspClearupbucket",
                "zhuangdou" => "GspDressupbucket",
                _ => ""
            };
            // After the soft delete, reloads the current tab so the removed row disappears and the
            // totals update. The success message follows the reload.
            await Task.Run(() => QualityViewDal.SoftDelete(entityType, id));
            await LoadCurrentTab();
            await Message.Success("删除成功");
        }
        catch (Exception ex)
        {
            // If SoftDelete or the reload throws, the success message is skipped and only the
            // error text is shown.
            await Message.Error("删除失败: " + ex.Message);
        }
    }

    private Task OnPrint()
    {
        return Task.CompletedTask;
    }
}
