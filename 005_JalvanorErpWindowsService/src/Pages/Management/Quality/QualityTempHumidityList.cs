/*
 * Shows a paged, filterable list of storage temperature and humidity records, each with morning
 * and afternoon readings, and lets the user open add, batch-entry and edit pages or soft-delete a
 * record. On initialization the date range is seeded from DateInitService, and BindingDataSource
 * fetches one page through QualityViewDal using the keyword, the date range and vPagerInfo.
 * Search, reset, paging and a successful delete all lead back into that same method. The render
 * tree is built by hand: BuildPage hands the search bar, buttons, table and pager fragments to a
 * shared list layout, and AddColumn produces each table column. The private fields hold the
 * filter, paging, selection and loading state shared between the handlers and the render
 * fragments.
 */
using System.Linq.Expressions;
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality;

[Route("/management/quality/temp-humidity")]
public class QualityTempHumidityList : ComponentBase
{
    [Inject] private DateInitService DateInit { get; set; } = null!;
    [Inject] private ModelCreatorService ModelCreator { get; set; } = null!;
    [Inject] private QualityViewDal QualityViewDal { get; set; } = null!;
    [Inject] private ModalService Modal { get; set; } = null!;
    [Inject] private AppMessageService Message { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    /// <summary>
    /// Set by the list layout's selection-mode toggle and passed to the table as IsMultipleSelect,
    /// so the next render switches the table between single and multiple row selection.
    /// </summary>
    private bool vMultiSelect = false;
    /// <summary>
    /// Updated on every keystroke through ValueChanged, but it only affects the query when a
    /// search, a page change or a delete reloads the data.
    /// </summary>
    private string vKeyword = "";
    private bool loading = false;
    /// <summary>
    /// Both bounds are nullable and are passed as-is to GetTemperatureList; the date picker can
    /// change them, and reset restores the DateInitService defaults.
    /// </summary>
    private DateTime? vStartDate;
    private DateTime? vEndDate;
    /// <summary>
    /// PageIndex is 1-based, as the serial-number formula in BuildColumns relies on. TotalCount
    /// comes from the last query and drives the pager's total.
    /// </summary>
    private PagerInfo vPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize,
        TotalCount = 0
    };

    private List<GspTemperatureDto> tableData = new();
    /// <summary>
    /// Two-way bound to the table's SelectedRows, so it always reflects the table's current
    /// selection.
    /// </summary>
    private List<GspTemperatureDto> SelectedRows = new();

    protected override async Task OnInitializedAsync()
    {
        // The default range must be set before the first load, because BindingDataSource reads
        // vStartDate and vEndDate directly.
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        await BindingDataSource();
    }

    /// <summary>
    /// Loads the current page into tableData and the total row count into vPagerInfo. Every filter,
    /// page and reload path calls this method.
    /// </summary>
    private async Task BindingDataSource()
    {
        // While the awaited query is pending, Blazor renders the component, and BuildTable then
        // shows the loading overlay. The finally block clears the flag whether the query succeeds
        // or fails.
        loading = true;
        try
        {
            // Task.Run moves the DAL call off the render thread, so the await yields and the
            // overlay can appear while the query runs.
            var ret = await Task.Run(() =>
                QualityViewDal.GetTemperatureList(vKeyword, vStartDate, vEndDate,
                    vPagerInfo.PageIndex, vPagerInfo.PageSize));

            // A null result list becomes an empty list, so the table shows its empty text instead
            // of failing on null items. Mapster copies the returned rows into DTOs.
            tableData = ret.Item1?.Adapt<List<GspTemperatureDto>>() ?? new List<GspTemperatureDto>();
            vPagerInfo.TotalCount = ret.Item2;
        }
        catch (Exception ex)
        {
            // On failure tableData and TotalCount keep their previous values, and only an error
            // message is shown.
            await Message.Error("加载数据失败: " + ex.Message);
        }
        finally
        {
            loading = false;
        }
    }

    /// <summary>
    /// Resets to page 1 before loading, because a narrower filter can have fewer pages than the
    /// current index. The date picker's OnChanged also calls this method.
    /// </summary>
    private async Task OnSearchClick()
    {
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// Restores the keyword, the default date range and the first page together, then reloads, so
    /// the filters and the list match again.
    /// </summary>
    private async Task OnResetClick()
    {
        vKeyword = "";
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private void OnAddClick()
    {
        Navigation.NavigateTo("/management/quality/edit/temp-humidity");
    }

    private void OnBatchEntryClick()
    {
        Navigation.NavigateTo("/management/quality/temp-humidity/batch");
    }

    /// <summary>
    /// Passes the row's Id as a route segment to the edit page. The add page uses the same path
    /// without an Id.
    /// </summary>
    private void OnEditClick(Guid id)
    {
        Navigation.NavigateTo($"/management/quality/edit/temp-humidity/{id}");
    }

    /// <summary>
    /// Asks for confirmation, soft-deletes the row, then reloads the current page. If the user
    /// cancels, nothing is deleted and nothing reloads.
    /// </summary>
    private async Task OnDeleteClick(GspTemperatureDto row)
    {
        var date = row.RecordDate.ToString("yyyy-MM-dd");
        // The detailed prompt is used only when the recorder name is not blank. Otherwise the
        // prompt is generic, though the date is still formatted.
        var msg = !string.IsNullOrWhiteSpace(row.RecorderName)
            ? $"确定要删除 {date} 由「{row.RecorderName}」的温湿度记录吗？"
            : "确定要删除此记录吗？";
        if (!await Message.ConfirmDeleteAsync(msg, "确认删除")) return;
        try
        {
            // Calls the DAL's soft delete with the name "GspTemperature" and the row's Id. The
            // success message and the reload run only if this call does not throw.
            await Task.Run(() => QualityViewDal.SoftDelete("GspTemperature", row.Id));
            await Message.Success("删除成功");
            // Reloads with the same page index. If the deleted row was the last one on the last
            // page, that page comes back empty.
            await BindingDataSource();
        }
        catch (Exception ex)
        {
            await Message.Error("删除失败: " + ex.Message);
        }
    }

    private Task OnPrint() => Task.CompletedTask;

    /// <summary>
    /// Renders the page inside the shared FrameContainer, passing BuildPage as its child content.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Shared.FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)BuildPage);
        builder.CloseComponent();
    }

    private void BuildPage(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<div class=\"page-title\">药品陈列温湿度记录</div>");
        builder.OpenComponent<Shared.Components.GspTipBanner>(1);
        builder.AddAttribute(2, "Title", "GSP 第八十三条 / 《办法》第五十五条");
        builder.AddAttribute(3, "Text", "药品储存温湿度按 GSP 第八十三条: <strong>常温 2~30℃、阴凉 2~20℃、冷藏 2~10℃, 相对湿度 35%~75%</strong>。《药品经营和使用质量监督管理办法》第五十五条要求 <strong>定期对储存药品进行检查和养护, 监测和记录储存区域的温湿度</strong>。建议每日上午、下午各检测一次, 异常时立即开空调/除湿/通风等并记录处置后温湿度。");
        builder.AddAttribute(4, "SourceUrl", "https://www.samr.gov.cn/zw/zfxxgk/fdzdgknr/bgt/art/2023/art_bc07ffdb7a1c4e46be371ac5a4a65f9c.html");
        builder.AddAttribute(5, "SourceText", "GSP 原文");
        builder.CloseComponent();

        // The list layout takes the search bar, button bar, table and pager as separate fragments,
        // plus callbacks for print and for the selection-mode toggle.
        builder.OpenComponent<Shared.ListPageLayout>(6);
        builder.AddAttribute(7, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, (bool v) => { vMultiSelect = v; }));
        builder.AddAttribute(8, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
        builder.AddAttribute(9, "SearchContent", (RenderFragment)BuildSearch);
        builder.AddAttribute(10, "ButtonContent", (RenderFragment)BuildButtons);
        builder.AddAttribute(11, "TableContent", (RenderFragment)BuildTable);
        builder.AddAttribute(12, "PaginationContent", (RenderFragment)BuildPagination);
        builder.CloseComponent();
    }

    private void BuildSearch(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex gap-4 flex-wrap items-center");
        builder.AddMarkupContent(2, "<span style=\"white-space:nowrap;\">查询时间</span>");

        // The picker writes both bounds through its Changed callbacks and then raises OnChanged,
        // which searches from page 1 with the new range.
        builder.OpenComponent<Shared.Components.DateRangePicker>(3);
        builder.AddAttribute(4, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
        builder.AddAttribute(5, "StartValue", vStartDate);
        builder.AddAttribute(6, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? value) => { vStartDate = value; }));
        builder.AddAttribute(7, "EndValue", vEndDate);
        builder.AddAttribute(8, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? value) => { vEndDate = value; }));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Input<string>>(9);
        builder.AddAttribute(10, "Placeholder", "请输入查询条件");
        builder.AddAttribute(11, "Style", "width: 180px;");
        builder.AddAttribute(12, "Value", vKeyword);
        builder.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { vKeyword = value; }));
        // The ValueExpression lets the AntDesign input identify the bound field, as its two-way
        // binding contract requires.
        builder.AddAttribute(14, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(15);
        builder.AddAttribute(16, "Type", "primary");
        builder.AddAttribute(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(content => content.AddContent(0, "查询")));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(19);
        builder.AddAttribute(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
        builder.AddAttribute(21, "ChildContent", (RenderFragment)(content => content.AddContent(0, "重置")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildButtons(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex justify-start");
        builder.AddAttribute(2, "style", "gap: 8px;");

        // Both buttons below are gated by the same "Add" action, so a user without that permission
        // sees neither the add nor the batch-entry button.
        builder.OpenComponent<Shared.Components.PermView>(3);
        builder.AddAttribute(4, "Action", "Add");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(perm =>
        {
            perm.OpenComponent<AntDesign.Button>(0);
            perm.AddAttribute(1, "Type", "primary");
            perm.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
            perm.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<AntDesign.Icon>(0);
                content.AddAttribute(1, "Type", "plus");
                content.CloseComponent();
                content.AddContent(2, " 新增记录");
            }));
            perm.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<Shared.Components.PermView>(6);
        builder.AddAttribute(7, "Action", "Add");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(perm =>
        {
            perm.OpenComponent<AntDesign.Button>(0);
            perm.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBatchEntryClick));
            perm.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<AntDesign.Icon>(0);
                content.AddAttribute(1, "Type", "table");
                content.CloseComponent();
                content.AddContent(2, " 批量抄录");
            }));
            perm.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildTable(RenderTreeBuilder builder)
    {
        // Paging happens on the server and through ListPagePagination, so the table's own
        // pagination, toolbar, search and default buttons are turned off, and it only shows the
        // rows in tableData.
        builder.OpenComponent<BootstrapBlazor.Components.Table<GspTemperatureDto>>(0);
        builder.AddAttribute(1, "Items", (IEnumerable<GspTemperatureDto>)tableData);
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
        // Virtual scrolling needs a fixed row height, so RowHeight is set to 42 alongside it.
        builder.AddAttribute(12, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
        builder.AddAttribute(13, "RowHeight", 42f);
        builder.AddAttribute(14, "SelectedRows", SelectedRows);
        builder.AddAttribute(15, "SelectedRowsChanged", EventCallback.Factory.Create<List<GspTemperatureDto>>(this, (List<GspTemperatureDto> value) => { SelectedRows = value; }));
        builder.AddAttribute(16, "TableColumns", (RenderFragment<GspTemperatureDto>)BuildColumns);
        builder.CloseComponent();

        // The overlay is added after the table so it renders on top of it, and only while a load
        // is in progress.
        if (loading)
        {
            builder.AddMarkupContent(17, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div><span>数据加载中...</span></div></div>");
        }
    }

    /// <summary>
    /// The table calls this with a row instance as context. Each column binds to that row's
    /// property through a getter, a setter and an expression, and the optional template replaces
    /// the default cell text.
    /// </summary>
    private RenderFragment BuildColumns(GspTemperatureDto context) => builder =>
    {
        // Shows a serial number that carries on across pages: the row's position in tableData + 1
        // + (PageIndex − 1) × PageSize. For example, the fifth row (position 4) on page 3 with a
        // page size of 20 shows 4 + 1 + 40 = 45.
        AddColumn(builder, 0, "序号", 60, context.Id, v => context.Id = v, () => context.Id,
            item => cell => cell.AddContent(0, tableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize),
            align: BootstrapBlazor.Components.Alignment.Center);
        AddColumn(builder, 1, "记录日期", 110, context.RecordDate, v => context.RecordDate = v, () => context.RecordDate,
            item => cell => cell.AddContent(0, item.Row.RecordDate.ToString("yyyy-MM-dd")));
        AddColumn(builder, 2, "记录人", 120, context.RecorderName, v => context.RecorderName = v, () => context.RecorderName);
        AddColumn(builder, 3, "储存区域", 120, context.StorageArea, v => context.StorageArea = v, () => context.StorageArea);
        // Formats the timestamp down to the second. The record date column above shows only the
        // day.
        AddColumn(builder, 4, "上午检查时间", 160, context.MorningCheckTime, v => context.MorningCheckTime = v, () => context.MorningCheckTime,
            item => cell => cell.AddContent(0, item.Row.MorningCheckTime.ToString("yyyy-MM-dd HH:mm:ss")));
        AddColumn(builder, 5, "上午检查温度", 110, context.MorningTemperature, v => context.MorningTemperature = v, () => context.MorningTemperature);
        AddColumn(builder, 6, "上午实施后温度", 120, context.MorningAfterTemperature, v => context.MorningAfterTemperature = v, () => context.MorningAfterTemperature);
        AddColumn(builder, 7, "上午检查湿度", 110, context.MorningHumidity, v => context.MorningHumidity = v, () => context.MorningHumidity);
        AddColumn(builder, 8, "上午实施后湿度", 120, context.MorningAfterHumidity, v => context.MorningAfterHumidity = v, () => context.MorningAfterHumidity);
        AddColumn(builder, 9, "上午异常处置措施", 140, context.MorningDisposalMeasures, v => context.MorningDisposalMeasures = v, () => context.MorningDisposalMeasures);
        AddColumn(builder, 10, "下午检查时间", 160, context.AfternoonCheckTime, v => context.AfternoonCheckTime = v, () => context.AfternoonCheckTime,
            item => cell => cell.AddContent(0, item.Row.AfternoonCheckTime.ToString("yyyy-MM-dd HH:mm:ss")));
        AddColumn(builder, 11, "下午检查温度", 110, context.AfternoonTemperature, v => context.AfternoonTemperature = v, () => context.AfternoonTemperature);
        AddColumn(builder, 12, "下午实施后温度", 120, context.AfternoonAfterTemperature, v => context.AfternoonAfterTemperature = v, () => context.AfternoonAfterTemperature);
        AddColumn(builder, 13, "下午检查湿度", 110, context.AfternoonHumidity, v => context.AfternoonHumidity = v, () => context.AfternoonHumidity);
        AddColumn(builder, 14, "下午实施后湿度", 120, context.AfternoonAfterHumidity, v => context.AfternoonAfterHumidity = v, () => context.AfternoonAfterHumidity);
        AddColumn(builder, 15, "下午异常处置措施", 140, context.AfternoonDisposalMeasures, v => context.AfternoonDisposalMeasures = v, () => context.AfternoonDisposalMeasures);
        AddColumn(builder, 16, "环境状况", 160, context.EnvironmentCondition, v => context.EnvironmentCondition = v, () => context.EnvironmentCondition);
        AddColumn(builder, 17, "备注", 200, context.Remark, v => context.Remark = v, () => context.Remark);
        // Uses Id only as a placeholder field. The cell content comes entirely from BuildActions,
        // and isFixed pins the column.
        AddColumn(builder, 18, "操作", 110, context.Id, v => context.Id = v, () => context.Id,
            item => BuildActions(item.Row), isFixed: true);
    };

    /// <summary>
    /// Builds the edit and delete links for one row. Each link is wrapped in a PermView for its own
    /// action, so it appears only when that permission is granted.
    /// </summary>
    private RenderFragment BuildActions(GspTemperatureDto row) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "action-btns");

        builder.OpenComponent<Shared.Components.PermView>(2);
        builder.AddAttribute(3, "Action", "Edit");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(link =>
        {
            link.OpenElement(0, "a");
            link.AddAttribute(1, "class", "btn-action-edit");
            // The lambda captures this row's Id, so each link opens the edit page for its own
            // record.
            link.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(row.Id)));
            link.AddContent(3, "编辑");
            link.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<Shared.Components.PermView>(5);
        builder.AddAttribute(6, "Action", "Delete");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(link =>
        {
            link.OpenElement(0, "a");
            link.AddAttribute(1, "class", "btn-action-delete");
            // Wrapping the call in Func<Task> makes the EventCallback await the async delete, so
            // Blazor re-renders after it finishes.
            link.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => OnDeleteClick(row))));
            link.AddContent(3, "删除");
            link.CloseElement();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    };

    /// <summary>
    /// Emits one BootstrapBlazor TableColumn of type TType. Align, Fixed and Template are added
    /// only when they are supplied, so otherwise the column's own defaults apply.
    /// </summary>
    private void AddColumn<TType>(RenderTreeBuilder builder, int sequence, string text, int width,
        TType value, Action<TType> setter, Expression<Func<TType>> expression,
        RenderFragment<TableColumnContext<GspTemperatureDto, TType>>? template = null,
        BootstrapBlazor.Components.Alignment? align = null, bool isFixed = false)
    {
        // Opening a region gives each call its own sequence space, so the inner numbers 0–8 do not
        // clash between the many columns built in one fragment.
        builder.OpenRegion(sequence);
        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<GspTemperatureDto, TType>>(0);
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
        // Field, FieldChanged and FieldExpression together form the column's two-way binding, and
        // the expression tells the table which property of the row the column represents.
        builder.AddAttribute(5, "Field", value);
        builder.AddAttribute(6, "FieldChanged", EventCallback.Factory.Create(this, setter));
        builder.AddAttribute(7, "FieldExpression", expression);
        if (template != null)
        {
            builder.AddAttribute(8, "Template", template);
        }
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The pager writes the new index or size through its Changed callbacks, then raises
    /// OnPageChanged. BindingDataSource reloads with whatever vPagerInfo holds at that moment.
    /// </summary>
    private void BuildPagination(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Shared.ListPagePagination>(0);
        // TotalCount is narrowed to int, because that is the type the pager's Total parameter
        // takes here.
        builder.AddAttribute(1, "Total", (int)vPagerInfo.TotalCount);
        builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
        builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
        builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, (int value) => { vPagerInfo.PageIndex = value; }));
        builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
        builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, (int value) => { vPagerInfo.PageSize = value; }));
        builder.CloseComponent();
    }
}
