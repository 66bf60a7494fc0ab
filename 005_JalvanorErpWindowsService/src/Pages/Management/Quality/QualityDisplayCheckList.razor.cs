/*
 * Renders a Blazor page that lists display-check records for stocked goods. Users can filter the
 * list by keyword and date range, page through it, and edit or soft-delete rows. On start the page
 * sets a default date range and loads the first page. Each load passes the filter fields and pager
 * state to QualityViewDal on a thread-pool thread, maps the returned rows with Mapster into
 * DisplayData, and stores the total count that drives pagination. The render tree is built by
 * hand, and ListPageLayout receives the search, button, table and pagination regions as separate
 * fragments. Searching, resetting and deleting all reload through LoadData.
 */
using System.Linq.Expressions;
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.Pages.Management.Quality;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using OneOf;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality;

[Route("/management/quality/display")]
public class QualityDisplayCheckList : ComponentBase
{
    #region 注入服务

    /// <summary>
    /// Supplies the default start and end dates. Both OnInitializedAsync and OnResetClick call it,
    /// so the first load and a reset use the same range.
    /// </summary>
    [Inject] private DateInitService DateInit { get; set; }

    [Inject]
    private QualityViewDal QualityViewDal { get; set; }
    [Inject]
    private ModalService Modal { get; set; }
    [Inject]
    private AppMessageService Message { get; set; }
    [Inject]
    private NavigationManager Navigation { get; set; }
    #endregion

    #region 字段

    /// <summary>
    /// Holds only the rows of the current page. LoadData replaces the whole list rather than
    /// changing it in place. The serial-number column finds a row's position with IndexOf on this
    /// list.
    /// </summary>
    private List<GspClearupbucketDto> DisplayData = new();
    /// <summary>
    /// Two-way bound to the table's SelectedRows, so the table writes the user's selection back
    /// through SelectedRowsChanged.
    /// </summary>
    private List<GspClearupbucketDto> SelectedRows = new();

    /// <summary>
    /// Starts as an empty string and is reset to one. Typing only updates this field; no query runs
    /// until Search is clicked or the date range changes.
    /// </summary>
    private string vKeyword = "";

    /// <summary>
    /// Both dates are nullable and are passed to the DAL as they stand, so a range the picker has
    /// cleared goes through as null.
    /// </summary>
    private DateTime? vStartDate;
    private DateTime? vEndDate;

    /// <summary>
    /// Set by ListPageLayout's selection-mode callback and passed to the table's IsMultipleSelect
    /// on the next render.
    /// </summary>
    private bool vMultiSelect;
    /// <summary>
    /// True only while LoadData runs; RenderTableContent adds the loading overlay only while it is
    /// set.
    /// </summary>
    private bool Loading;
    /// <summary>
    /// Reassigned by AddComponentReferenceCapture whenever the table component is created.
    /// </summary>
    private BootstrapBlazor.Components.Table<GspClearupbucketDto> dgvList;

    /// <summary>
    /// PageIndex is 1-based. Each successful load overwrites TotalCount with the DAL's row count.
    /// </summary>
    private PagerInfo vPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize,
        TotalCount = 0
    };
    #endregion

    #region 页面布局

    /// <summary>
    /// Sequence numbers restart at 0 inside each lambda or fragment because every RenderTreeBuilder
    /// scope numbers its own frames. Those numbers must stay fixed so Blazor can diff renders
    /// correctly.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
        {
            frame.AddMarkupContent(2, "<div class=\"page-title\">药品陈列检查</div>\r\n    ");
            frame.OpenComponent<GspTipBanner>(3);
            frame.AddAttribute(4, "Title", "GSP 第一百六十一~一百六十三条");
            frame.AddAttribute(5, "Text", "零售药店应 <strong>定期对陈列、存放的药品进行检查, 重点检查拆零药品和易变质、近效期、摆放时间较长的药品</strong> (GSP 第161条); 应当 <strong>对药品的有效期进行跟踪管理, 防止近效期药品售出后可能发生的过期使用</strong> (GSP 第163条)。建议每周至少检查一次。");
            frame.AddAttribute(6, "SourceUrl", "https://www.samr.gov.cn/zw/zfxxgk/fdzdgknr/bgt/art/2023/art_bc07ffdb7a1c4e46be371ac5a4a65f9c.html");
            frame.AddAttribute(7, "SourceText", "GSP 原文");
            frame.CloseComponent();
            frame.AddMarkupContent(8, "\r\n    ");
            frame.OpenComponent<ListPageLayout>(9);
            frame.AddAttribute(10, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
            frame.AddAttribute(11, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
            // The four regions are passed as method groups, not captured markup, so every
            // re-render reads the current field values.
            frame.AddAttribute(12, "SearchContent", (RenderFragment)RenderSearchContent);
            frame.AddAttribute(13, "ButtonContent", (RenderFragment)RenderButtonContent);
            frame.AddAttribute(14, "TableContent", (RenderFragment)RenderTableContent);
            frame.AddAttribute(15, "PaginationContent", (RenderFragment)RenderPaginationContent);
            frame.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Holds the keyword box, the date-range picker and the Search and Reset buttons. Picking dates
    /// searches at once, whereas the keyword takes effect only when a search runs.
    /// </summary>
    private void RenderSearchContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex gap-4 flex-wrap items-center");

        builder.OpenComponent<Input<string>>(2);
        builder.AddAttribute(3, "Placeholder", "请输入商品编码/批号");
        builder.AddAttribute(4, "Style", "width: 200px;");
        builder.AddAttribute(5, "Value", vKeyword);
        builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vKeyword = v));
        // Input needs ValueExpression alongside Value and ValueChanged to identify the bound
        // field.
        builder.AddAttribute(7, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
        builder.CloseComponent();

        builder.OpenComponent<DateRangePicker>(8);
        // OnChanged goes to OnSearchClick, so any change to the range resets to page 1 and
        // reloads.
        builder.AddAttribute(9, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
        builder.AddAttribute(10, "StartValue", vStartDate);
        builder.AddAttribute(11, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vStartDate = v));
        builder.AddAttribute(12, "EndValue", vEndDate);
        builder.AddAttribute(13, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vEndDate = v));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(14);
        builder.AddAttribute(15, "Type", "primary");
        builder.AddAttribute(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(0, "查询")));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(18);
        builder.AddAttribute(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
        builder.AddAttribute(20, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(0, "重置")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// The Add button sits inside PermView with Action "Add", which leaves PermView to decide
    /// whether the button is shown.
    /// </summary>
    private void RenderButtonContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex justify-start");
        builder.OpenComponent<PermView>(2);
        builder.AddAttribute(3, "Action", "Add");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(perm =>
        {
            perm.OpenComponent<AntDesign.Button>(0);
            perm.AddAttribute(1, "Type", "primary");
            perm.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
            perm.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<Icon>(0);
                content.AddAttribute(1, "Type", "plus");
                content.CloseComponent();
                content.AddMarkupContent(2, " 新增陈列检查");
            }));
            perm.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// The table's own paging, toolbar, search and default buttons are switched off because
    /// ListPagePagination outside the table handles paging. Virtual scrolling relies on the fixed
    /// 42px RowHeight to size its rows.
    /// </summary>
    private void RenderTableContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BootstrapBlazor.Components.Table<GspClearupbucketDto>>(0);
        builder.AddAttribute(1, "ColumnMinWidth", (int?)100);
        builder.AddAttribute(2, "Items", (IEnumerable<GspClearupbucketDto>)DisplayData);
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
        builder.AddAttribute(13, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
        builder.AddAttribute(14, "RowHeight", 42f);
        builder.AddAttribute(15, "SelectedRows", SelectedRows);
        builder.AddAttribute(16, "SelectedRowsChanged", EventCallback.Factory.Create<List<GspClearupbucketDto>>(this, v => SelectedRows = v));
        // TableColumns gets a row context here only so that each column can bind Field and
        // FieldExpression to a property. The visible cell text comes from each column's Template
        // or its bound field.
        builder.AddAttribute(17, "TableColumns", (RenderFragment<GspClearupbucketDto>)(context => columns => RenderTableColumns(columns, context)));
        builder.AddComponentReferenceCapture(18, value => dgvList = (BootstrapBlazor.Components.Table<GspClearupbucketDto>)value);
        builder.CloseComponent();

        // The overlay is added after the table in the same fragment, so it appears alongside the
        // table during a load.
        if (Loading)
        {
            builder.AddMarkupContent(19, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
        }
    }

    private void RenderTableColumns(RenderTreeBuilder builder, GspClearupbucketDto context)
    {
        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<GspClearupbucketDto, Guid>>(0);
        builder.AddAttribute(1, "Text", "序号");
        builder.AddAttribute(2, "Width", (int?)60);
        builder.AddAttribute(3, "Align", (BootstrapBlazor.Components.Alignment?)BootstrapBlazor.Components.Alignment.Center);
        builder.AddAttribute(4, "Field", context.Id);
        builder.AddAttribute(5, "FieldChanged", EventCallback.Factory.Create<Guid>(this, v => context.Id = v));
        builder.AddAttribute(6, "FieldExpression", (Expression<Func<Guid>>)(() => context.Id));
        // Shows an overall row number rather than the row's position on the page. For example,
        // with PageIndex 3, PageSize 20 and the third row on the page (index 2), the number is 2 +
        // 1 + (3 − 1) × 20 = 43.
        builder.AddAttribute(7, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<GspClearupbucketDto, Guid>>)(item => cell =>
            cell.AddContent(0, DisplayData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize)));
        builder.CloseComponent();

        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<GspClearupbucketDto, DateTime>>(8);
        builder.AddAttribute(9, "Text", "检查日期");
        builder.AddAttribute(10, "Width", (int?)110);
        builder.AddAttribute(11, "Field", context.OrderTime);
        builder.AddAttribute(12, "FieldChanged", EventCallback.Factory.Create<DateTime>(this, v => context.OrderTime = v));
        builder.AddAttribute(13, "FieldExpression", (Expression<Func<DateTime>>)(() => context.OrderTime));
        // Formats only the date part of OrderTime, so the time of day is not shown.
        builder.AddAttribute(14, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<GspClearupbucketDto, DateTime>>)(item => cell =>
            cell.AddContent(0, item.Row.OrderTime.ToString("yyyy-MM-dd"))));
        builder.CloseComponent();

        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<GspClearupbucketDto, string>>(15);
        builder.AddAttribute(16, "Text", "商品编码");
        builder.AddAttribute(17, "Width", (int?)100);
        builder.AddAttribute(18, "Field", context.GoodCode);
        builder.AddAttribute(19, "FieldChanged", EventCallback.Factory.Create<string>(this, v => context.GoodCode = v));
        builder.AddAttribute(20, "FieldExpression", (Expression<Func<string>>)(() => context.GoodCode));
        builder.CloseComponent();

        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<GspClearupbucketDto, string>>(21);
        builder.AddAttribute(22, "Text", "批号");
        builder.AddAttribute(23, "Width", (int?)150);
        builder.AddAttribute(24, "Field", context.BatchNo);
        builder.AddAttribute(25, "FieldChanged", EventCallback.Factory.Create<string>(this, v => context.BatchNo = v));
        builder.AddAttribute(26, "FieldExpression", (Expression<Func<string>>)(() => context.BatchNo));
        builder.CloseComponent();

        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<GspClearupbucketDto, int>>(27);
        builder.AddAttribute(28, "Text", "剩余数量");
        builder.AddAttribute(29, "Width", (int?)90);
        builder.AddAttribute(30, "Align", (BootstrapBlazor.Components.Alignment?)BootstrapBlazor.Components.Alignment.Right);
        builder.AddAttribute(31, "Field", context.Quantity);
        builder.AddAttribute(32, "FieldChanged", EventCallback.Factory.Create<int>(this, v => context.Quantity = v));
        builder.AddAttribute(33, "FieldExpression", (Expression<Func<int>>)(() => context.Quantity));
        builder.CloseComponent();

        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<GspClearupbucketDto, string>>(34);
        builder.AddAttribute(35, "Text", "质量状况");
        builder.AddAttribute(36, "Field", context.QualityStatus);
        builder.AddAttribute(37, "FieldChanged", EventCallback.Factory.Create<string>(this, v => context.QualityStatus = v));
        builder.AddAttribute(38, "FieldExpression", (Expression<Func<string>>)(() => context.QualityStatus));
        builder.AddAttribute(39, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<GspClearupbucketDto, string>>)(item => cell =>
        {
            cell.OpenComponent<AntDesign.Tag>(0);
            // Compares the status text exactly: "合格" gives green, "不合格" gives red, and any other
            // value, including null, gives the default colour.
            cell.AddAttribute(1, "Color", item.Row.QualityStatus == "合格" ? "green" : item.Row.QualityStatus == "不合格" ? "red" : "default");
            cell.AddAttribute(2, "ChildContent", (RenderFragment)(tag => tag.AddContent(0, item.Row.QualityStatus)));
            cell.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<GspClearupbucketDto, Guid>>(40);
        builder.AddAttribute(41, "Text", "操作");
        builder.AddAttribute(42, "Width", (int?)120);
        builder.AddAttribute(43, "Fixed", true);
        builder.AddAttribute(44, "Field", context.Id);
        builder.AddAttribute(45, "FieldChanged", EventCallback.Factory.Create<Guid>(this, v => context.Id = v));
        builder.AddAttribute(46, "FieldExpression", (Expression<Func<Guid>>)(() => context.Id));
        // Binds this column to Id only to satisfy TableColumn. The template reads item.Row.Id and
        // wraps Edit and Delete in separate PermView checks.
        builder.AddAttribute(47, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<GspClearupbucketDto, Guid>>)(item => cell =>
        {
            cell.OpenElement(0, "div");
            cell.AddAttribute(1, "class", "action-btns");

            cell.OpenComponent<PermView>(2);
            cell.AddAttribute(3, "Action", "Edit");
            cell.AddAttribute(4, "ChildContent", (RenderFragment)(perm =>
            {
                perm.OpenElement(0, "a");
                perm.AddAttribute(1, "class", "btn-action-edit");
                // Each lambda captures its own row's Id, so every link acts on the row it is drawn
                // in.
                perm.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(item.Row.Id)));
                perm.AddMarkupContent(3, "编辑");
                perm.CloseElement();
            }));
            cell.CloseComponent();

            cell.OpenComponent<PermView>(5);
            cell.AddAttribute(6, "Action", "Delete");
            cell.AddAttribute(7, "ChildContent", (RenderFragment)(perm =>
            {
                perm.OpenElement(0, "a");
                perm.AddAttribute(1, "class", "btn-action-delete");
                perm.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeleteClick(item.Row.Id)));
                perm.AddMarkupContent(3, "删除");
                perm.CloseElement();
            }));
            cell.CloseComponent();

            cell.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The two-way bindings write the page index and size into vPagerInfo, and OnPageChanged
    /// reloads through BindingDataSource with whatever values vPagerInfo holds when it fires.
    /// </summary>
    private void RenderPaginationContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ListPagePagination>(0);
        // TotalCount is cast to int because ListPagePagination takes an int total.
        builder.AddAttribute(1, "Total", (int)vPagerInfo.TotalCount);
        builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
        builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
        builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageIndex = v));
        builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
        builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageSize = v));
        builder.CloseComponent();
    }

    #endregion

    #region 生命周期

    /// <summary>
    /// Sets the date range before the first load so that the initial query is already filtered by
    /// the default range.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        await BindingDataSource();
    }

    #endregion

    #region 数据绑定

    /// <summary>
    /// Serves as the reload entry for initialisation and page changes. It reports any exception
    /// that escapes LoadData as an error message instead of letting it reach the renderer.
    /// </summary>
    protected async Task BindingDataSource()
    {
        try
        {
            await LoadData();
        }
        catch (Exception ex)
        {
            await Message.Error($"加载数据失败: {ex.Message}");
        }
    }

    /// <summary>
    /// Task.Run moves the synchronous DAL call off the rendering context. The call returns a tuple
    /// of the page's rows and the total row count. A null list becomes an empty list, so the table
    /// shows its empty text. If the call throws, DisplayData and TotalCount keep their previous
    /// values, and finally always clears Loading.
    /// </summary>
    private async Task LoadData()
    {
        Loading = true;
        try
        {
            var (listData, rowsnumber) = await Task.Run(() =>
                QualityViewDal.GetClearupbucketList(vKeyword, vStartDate, vEndDate, vPagerInfo.PageIndex, vPagerInfo.PageSize));
            DisplayData = listData?.Adapt<List<GspClearupbucketDto>>() ?? new List<GspClearupbucketDto>();
            vPagerInfo.TotalCount = (int)rowsnumber;
        }
        catch (Exception ex)
        {
            await Message.Error($"加载数据失败: {ex.Message}");
        }
        finally
        {
            Loading = false;
        }
    }
    #endregion

    #region 操作方法

    /// <summary>
    /// Returns to page 1 before loading so a narrower filter never asks for a page past its new
    /// total. For example, if the user is on page 5 at 20 per page and the new filter matches only
    /// 30 rows, page 5 would be empty.
    /// </summary>
    private async Task OnSearchClick()
    {
        vPagerInfo.PageIndex = 1;
        await LoadData();
    }

    /// <summary>
    /// Restores the same defaults OnInitializedAsync uses and goes back to page 1, so the result
    /// matches a fresh page load with the current page size.
    /// </summary>
    private async Task OnResetClick()
    {
        vKeyword = "";
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        vPagerInfo.PageIndex = 1;
        await LoadData();
    }

    /// <summary>
    /// Navigates to the edit route without an id.
    /// </summary>
    private void OnAddClick()
    {
        Navigation.NavigateTo("/management/quality/display/edit");
    }

    /// <summary>
    /// Adds the row's Guid to the same edit route as OnAddClick.
    /// </summary>
    private void OnEditClick(Guid id)
    {
        Navigation.NavigateTo($"/management/quality/display/edit/{id}");
    }

    /// <summary>
    /// Asks for confirmation first and returns at once if the user declines. Otherwise it
    /// soft-deletes by table name and id, then reloads the current page with the current filters.
    /// </summary>
    private async Task OnDeleteClick(Guid id)
    {
        var confirmed = await Modal.ConfirmAsync(new ConfirmOptions
        {
            Title = "确认删除",
            Content = "确定要删除这条记录吗？",
            OkText = "确定",
            CancelText = "取消"
        });

        if (!confirmed) return;

        try
        {
            await Task.Run(() =>
                QualityViewDal.SoftDelete("GspClearupbucket", id));

            await LoadData();
            // Runs after LoadData has reported any error of its own, so this message follows the
            // reload attempt.
            await Message.Success("删除成功");
        }
        catch (Exception ex)
        {
            await Message.Error($"删除失败: {ex.Message}");
        }
    }

    /// <summary>
    /// Completes immediately and changes no state when the layout's print action fires.
    /// </summary>
    private Task OnPrint()
    {
        return Task.CompletedTask;
    }

    #endregion

}
