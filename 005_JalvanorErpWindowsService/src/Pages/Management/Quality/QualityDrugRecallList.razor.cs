/*
 * Shows a paged, searchable list of drug recall records with row actions to add, edit, delete and
 * print. BuildRenderTree builds the page by hand and passes the search bar, buttons, table and
 * pager to a shared list layout as render fragments. Each query goes through LoadData, which runs
 * the data-access call on a worker thread with the current keyword, date range and page. It then
 * replaces RecallData and stores the total count that the pager shows. Searching and resetting
 * move back to page 1 before loading. Deleting asks for confirmation, soft-deletes the row and
 * reloads the current page.
 */
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Windows.Service.Services;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality;
/// <summary>
/// The add and edit targets share the edit page under another path; only the edit path carries a
/// record id.
/// </summary>
[Route("/management/quality/drug-recall")]
public class QualityDrugRecallList : ComponentBase
{
    [Inject] private WebViewBridgeService BridgeService { get; set; }
    [Inject] private QualityViewDal QualityViewDal { get; set; }
    [Inject] private ModalService Modal { get; set; }
    [Inject] private AppMessageService Message { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }
    /// <summary>
    /// Set by the layout's selection-mode toggle and passed to the table's IsMultipleSelect, so the
    /// table switches between single and multiple selection on the next render.
    /// </summary>
    bool vMultiSelect;
    // 数据
    private List<GspDrugRecallDto> RecallData = new();
    private BootstrapBlazor.Components.Table<GspDrugRecallDto> dgvList;
    /// <summary>
    /// Two-way bound to the table's selection; printing reads only its first entry.
    /// </summary>
    private List<GspDrugRecallDto> SelectedRows = new();
    // 搜索条件
    private string vRecallKeyword = "";
    private DateTime? vRecallStartDate;
    private DateTime? vRecallEndDate;
    // 分页
    private PagerInfo vPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize,
        TotalCount = 0
    };
    /// <summary>
    /// True while LoadData runs; BuildTableContent then draws a loading overlay over the table.
    /// </summary>
    private bool Loading;

    /// <summary>
    /// Sequence numbers are fixed literals so Blazor's diff can match frames between renders; each
    /// must stay unique within its builder when content is changed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Shared.FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
        {
            frame.AddMarkupContent(2, "<div class=\"page-title\">药品召回记录</div>\r\n    ");
            frame.OpenComponent<Shared.Components.GspTipBanner>(3);
            frame.AddAttribute(4, "Title", "GSP 第一百一十七、一百一十八条 / 《办法》第三十五、五十七条");
            frame.AddAttribute(5, "Text", "发现已售出药品有严重质量问题, 应当 <strong>立即通知购货单位停售、追回</strong> 并向药监部门报告 (GSP 第117条); 应当 <strong>协助药品上市许可持有人履行召回义务, 控制和收回存在安全隐患的药品并建立召回记录</strong> (GSP 第118条 / 《办法》第57条)。");
            frame.AddAttribute(6, "SourceUrl", "https://www.samr.gov.cn/zw/zfxxgk/fdzdgknr/bgt/art/2023/art_bc07ffdb7a1c4e46be371ac5a4a65f9c.html");
            frame.AddAttribute(7, "SourceText", "GSP 原文");
            frame.CloseComponent();
            frame.AddMarkupContent(8, "\r\n    ");
            frame.OpenComponent<Shared.ListPageLayout>(9);
            // Only the field changes here; the table picks up the new mode on the re-render that
            // follows the callback.
            frame.AddAttribute(10, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
            frame.AddAttribute(11, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
            frame.AddAttribute(12, "SearchContent", (RenderFragment)BuildSearchContent);
            frame.AddAttribute(40, "ButtonContent", (RenderFragment)BuildButtonContent);
            frame.AddAttribute(58, "TableContent", (RenderFragment)BuildTableContent);
            frame.AddAttribute(186, "PaginationContent", (RenderFragment)BuildPaginationContent);
            frame.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildSearchContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "flex gap-4 flex-wrap items-center");
        builder.AddMarkupContent(15, "<span style=\"white-space:nowrap;\">查询时间</span>\r\n                ");
        builder.OpenComponent<Shared.Components.DateRangePicker>(16);
        // Changing the date range runs a full search, so the list goes back to page 1 and reloads
        // without pressing Query.
        builder.AddAttribute(17, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
        builder.AddAttribute(18, "StartValue", vRecallStartDate);
        builder.AddAttribute(19, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vRecallStartDate = value));
        builder.AddAttribute(20, "EndValue", vRecallEndDate);
        builder.AddAttribute(21, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vRecallEndDate = value));
        builder.CloseComponent();
        builder.AddMarkupContent(22, "\r\n                ");
        builder.OpenComponent<AntDesign.Input<string>>(23);
        builder.AddAttribute(24, "Placeholder", "请输入查询条件");
        builder.AddAttribute(25, "Style", "width: 200px;");
        builder.AddAttribute(26, "Value", vRecallKeyword);
        builder.AddAttribute(27, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vRecallKeyword = value));
        // The expression points the input at vRecallKeyword, the same triple of attributes that
        // two-way binding in markup would generate.
        builder.AddAttribute(28, "ValueExpression", (Expression<Func<string>>)(() => vRecallKeyword));
        builder.CloseComponent();
        builder.AddMarkupContent(29, "\r\n                ");
        builder.OpenComponent<AntDesign.Button>(30);
        builder.AddAttribute(31, "Type", "primary");
        builder.AddAttribute(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        builder.AddAttribute(33, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(34, "查询")));
        builder.CloseComponent();
        builder.AddMarkupContent(35, "\r\n                ");
        builder.OpenComponent<AntDesign.Button>(36);
        builder.AddAttribute(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
        builder.AddAttribute(38, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(39, "重置")));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void BuildButtonContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "flex justify-start");
        builder.AddAttribute(43, "style", "gap: 8px;");
        builder.OpenComponent<AntDesign.Button>(44);
        builder.AddAttribute(45, "Type", "primary");
        builder.AddAttribute(46, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
        builder.AddAttribute(47, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<AntDesign.Icon>(48);
            content.AddAttribute(49, "Type", "plus");
            content.CloseComponent();
            content.AddMarkupContent(50, " 新增\r\n                ");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(51, "\r\n                ");
        builder.OpenComponent<AntDesign.Button>(52);
        builder.AddAttribute(53, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPrintClick));
        builder.AddAttribute(54, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<AntDesign.Icon>(55);
            content.AddAttribute(56, "Type", "printer");
            content.CloseComponent();
            content.AddMarkupContent(57, " 打印");
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void BuildTableContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BootstrapBlazor.Components.Table<GspDrugRecallDto>>(59);
        // LoadData assigns a new list on each load, so the table gets a new Items reference and
        // redraws the rows.
        builder.AddAttribute(60, "Items", (IEnumerable<GspDrugRecallDto>)RecallData);
        builder.AddAttribute(61, "IsBordered", true);
        builder.AddAttribute(62, "ShowEmpty", true);
        builder.AddAttribute(63, "EmptyText", "未查询到相关数据");
        builder.AddAttribute(64, "IsMultipleSelect", vMultiSelect);
        builder.AddAttribute(65, "ShowToolbar", false);
        builder.AddAttribute(66, "ShowSearch", false);
        builder.AddAttribute(67, "ShowExtendButtons", false);
        builder.AddAttribute(68, "ShowDefaultButtons", false);
        // Built-in paging is off because the data-access call already returns one page and
        // ListPagePagination drives page changes.
        builder.AddAttribute(69, "IsPagination", false);
        builder.AddAttribute(70, "ClickToSelect", true);
        // Virtual scrolling places rows by the fixed 42-pixel RowHeight, so that value has to
        // match the height the rows actually render at.
        builder.AddAttribute(71, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
        builder.AddAttribute(72, "RowHeight", 42f);
        builder.AddAttribute(73, "SelectedRows", SelectedRows);
        builder.AddAttribute(74, "SelectedRowsChanged", EventCallback.Factory.Create<List<GspDrugRecallDto>>(this, value => SelectedRows = value));
        // Columns are declared against a sample row, the context, so each TableColumn gets a typed
        // Field and FieldExpression that identify the property it shows.
        builder.AddAttribute(75, "TableColumns", (RenderFragment<GspDrugRecallDto>)(context => columns => BuildTableColumns(columns, context)));
        builder.AddComponentReferenceCapture(184, value => dgvList = (BootstrapBlazor.Components.Table<GspDrugRecallDto>)value);
        builder.CloseComponent();
        // The overlay is a sibling after the table, so it covers the table through CSS without
        // replacing it.
        if (Loading)
        {
            builder.AddMarkupContent(185, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
        }
    }

    private void BuildTableColumns(RenderTreeBuilder builder, GspDrugRecallDto context)
    {
        // Row number is position in page plus one plus the page offset; for example, the third row
        // of page 3 with page size 20 shows 2 + 1 + 40 = 43.
        AddColumn(builder, 76, "序号", 60, BootstrapBlazor.Components.Alignment.Center, false,
            context.Id, value => context.Id = value, () => context.Id,
            item => content => content.AddContent(84, RecallData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize));
        // RecallDate is formatted without a time part, so the column shows only the day.
        AddColumn(builder, 86, "召回日期", 120, null, false,
            context.RecallDate, value => context.RecallDate = value, () => context.RecallDate,
            item => content => content.AddContent(93, item.Row.RecallDate.ToString("yyyy-MM-dd")));
        AddColumn(builder, 95, "召回单号", 180, null, false,
            context.DRNo, value => context.DRNo = value, () => context.DRNo, null);
        AddColumn(builder, 102, "药品名称", 150, null, false,
            context.DrugName, value => context.DrugName = value, () => context.DrugName, null);
        AddColumn(builder, 109, "批号", 120, null, false,
            context.BatchNo, value => context.BatchNo = value, () => context.BatchNo, null);
        AddColumn(builder, 116, "生产厂家", 180, null, false,
            context.Manufacturer, value => context.Manufacturer = value, () => context.Manufacturer, null);
        AddColumn(builder, 123, "召回级别", 100, null, false,
            context.DRLevel, value => context.DRLevel = value, () => context.DRLevel, null);
        AddColumn(builder, 130, "召回方式", 100, null, false,
            context.Methods, value => context.Methods = value, () => context.Methods, null);
        AddColumn(builder, 137, "召回数量", 100, BootstrapBlazor.Components.Alignment.Right, false,
            context.RecallQuantity, value => context.RecallQuantity = value, () => context.RecallQuantity, null);
        AddColumn(builder, 145, "规格", 120, null, false,
            context.Style, value => context.Style = value, () => context.Style, null);
        AddColumn(builder, 152, "单位", 80, null, false,
            context.Unit, value => context.Unit = value, () => context.Unit, null);
        AddColumn(builder, 159, "召回原因", null, null, false,
            context.RecallReason, value => context.RecallReason = value, () => context.RecallReason, null);
        // The action column binds Id only to satisfy the column's typing; its template replaces
        // the cell with links, and Fixed keeps it pinned while scrolling sideways.
        AddColumn(builder, 165, "操作", 120, null, true,
            context.Id, value => context.Id = value, () => context.Id,
            item => content =>
            {
                content.OpenElement(173, "div");
                content.AddAttribute(174, "class", "action-btns");
                content.OpenElement(175, "a");
                content.AddAttribute(176, "class", "btn-action-edit");
                // Edit needs only the id for navigation, while delete takes the whole row so its
                // confirmation can name the drug.
                content.AddAttribute(177, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(item.Row.Id)));
                content.AddMarkupContent(178, "编辑");
                content.CloseElement();
                content.AddMarkupContent(179, "\r\n                                ");
                content.OpenElement(180, "a");
                content.AddAttribute(181, "class", "btn-action-delete");
                content.AddAttribute(182, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeleteClick(item.Row)));
                content.AddMarkupContent(183, "删除");
                content.CloseElement();
                content.CloseElement();
            });
    }

    /// <summary>
    /// OpenRegion gives each column its own sequence space, so the inner numbers 0 to 8 can repeat
    /// across columns. The caller's sequence only has to be unique per column.
    /// </summary>
    private void AddColumn<TType>(RenderTreeBuilder builder, int sequence, string text, int? width,
        BootstrapBlazor.Components.Alignment? align, bool isFixed, TType field, Action<TType> fieldChanged,
        Expression<Func<TType>> fieldExpression,
        RenderFragment<BootstrapBlazor.Components.TableColumnContext<GspDrugRecallDto, TType>> template)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<GspDrugRecallDto, TType>>(0);
        builder.AddAttribute(1, "Text", text);
        // Width, Align, Fixed and Template are added only when given, so a column without them
        // keeps the TableColumn defaults; the reason column has no width and takes the remaining
        // space.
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
        builder.AddAttribute(5, "Field", field);
        // Writes an edited value back to the context row through the setter lambda the caller
        // supplied.
        builder.AddAttribute(6, "FieldChanged", EventCallback.Factory.Create<TType>(this, fieldChanged));
        builder.AddAttribute(7, "FieldExpression", fieldExpression);
        if (template != null)
        {
            builder.AddAttribute(8, "Template", template);
        }
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void BuildPaginationContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Shared.ListPagePagination>(187);
        // LoadData stores the total as an int from result.Total.
        builder.AddAttribute(188, "Total", (int)vPagerInfo.TotalCount);
        // BindingDataSource reads vPagerInfo, so the next query uses the page index and size that
        // the two Changed callbacks below have written.
        builder.AddAttribute(189, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
        builder.AddAttribute(190, "PageIndex", vPagerInfo.PageIndex);
        builder.AddAttribute(191, "PageIndexChanged", EventCallback.Factory.Create<int>(this, value => vPagerInfo.PageIndex = value));
        builder.AddAttribute(192, "PageSize", vPagerInfo.PageSize);
        builder.AddAttribute(193, "PageSizeChanged", EventCallback.Factory.Create<int>(this, value => vPagerInfo.PageSize = value));
        builder.CloseComponent();
    }

    /// <summary>
    /// The first load uses page 1, an empty keyword and no dates.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await BindingDataSource();
    }
    /// <summary>
    /// Shared entry point for the initial load and pager changes; errors are reported as a message
    /// instead of being thrown into the render pipeline.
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
    private async Task LoadData()
    {
        // Set before the first await so the render at that await point already shows the overlay.
        Loading = true;
        try
        {
            // GetDrugRecallList is called synchronously, so Task.Run moves it off the UI thread
            // while the page stays responsive.
            var result = await Task.Run(() => QualityViewDal.GetDrugRecallList(
                vRecallKeyword,
                vRecallStartDate,
                vRecallEndDate,
                vPagerInfo.PageIndex,
                vPagerInfo.PageSize
            ));

            // Mapster maps the returned items to DTOs; a null result falls back to an empty list
            // so the table shows its empty text instead of failing.
            RecallData = Mapster.TypeAdapter.Adapt<List<GspDrugRecallDto>>(result.Items) ?? new List<GspDrugRecallDto>();
            vPagerInfo.TotalCount = (int)result.Total;
        }
        catch (Exception ex)
        {

            await Message.Error($"加载数据失败: {ex.Message}");
        }
        finally
        {
            // Cleared in finally so the overlay goes away after a failed query as well.
            Loading = false;
        }
    }
    // 搜索
    private async Task OnSearchClick()
    {
        // Going back to page 1 matters because a narrower filter can have fewer pages; staying on
        // page 5 of a result that now has 2 pages would show nothing.
        vPagerInfo.PageIndex = 1;
        await LoadData();
    }
    private async Task OnResetClick()
    {
        vRecallKeyword = "";
        vRecallStartDate = null;
        vRecallEndDate = null;
        vPagerInfo.PageIndex = 1;
        await LoadData();
    }
    private async Task OnPrintClick()
    {
        try
        {
            // Only the first selected row is printed, even when several are selected in
            // multi-select mode.
            var selected = SelectedRows.FirstOrDefault();
            if (selected == null)
            {
                await Message.Warning("请先选择要打印的记录");
                return;
            }
            // The module-name constant chooses the print template, and the record id is sent as a
            // string in a one-item list.
            var input = new PrintReportInput
            {
                ModuleName = ConstDefinition.PrintTemplateModuleDrugRecall,
                DataIds = new List<string> { selected.Id.ToString() }
            };
            // The bridge result is not inspected; only an exception from the call reaches the
            // error message below.
            await BridgeService.CallAsync<PrintReportResult>(BridgeActions.PrintReport, input);
        }
        catch (Exception ex)
        {


            await Message.Error($"打印失败: {ex.Message}");
        }
    }
    // 新增
    private void OnAddClick()
    {
        Navigation.NavigateTo($"/management/quality/edit/drug-recall");
    }
    // 编辑
    private void OnEditClick(Guid id)
    {
        Navigation.NavigateTo($"/management/quality/edit/drug-recall/{id}");
    }


    // 删除
    private async Task OnDeleteClick(GspDrugRecallDto row)
    {
        // The prompt names the drug, falls back to the recall number when the drug name is blank,
        // and uses a generic question when both are blank.
        var name = !string.IsNullOrWhiteSpace(row.DrugName) ? row.DrugName : row.DRNo;
        var content = string.IsNullOrWhiteSpace(name)
            ? "确定要删除这条记录吗？"
            : $"确定要删除「{name}」的召回记录吗？";

        // A declined confirmation returns before any data call, so nothing changes.
        if (!await Message.ConfirmDeleteAsync(content, "确认删除"))
        {
            return;
        }
        try
        {
            // The delete goes through the generic soft-delete with the table name and row id, and
            // the current page is then reloaded with the same filters and page index.
            await Task.Run(() => QualityViewDal.SoftDelete("GspDrugRecall", row.Id));
            await LoadData();
            await Message.Success("删除成功");
        }
        catch (Exception ex)
        {
            await Message.Error($"删除失败: {ex.Message}");
        }
    }
    private Task OnPrint() => Task.CompletedTask;
}
