/*
 * Lists sanitation inspection records as a paged table filtered by keyword and date range, with
 * per-row edit and delete actions and a print command. The query state lives in the keyword,
 * date-range and pager fields. Search, reset, page changes and deletion all end in
 * BindingDataSource, which reloads tableData and the total count from the view DAL on a worker
 * thread. The UI is built as a hand-written render tree: BuildRenderTree passes the search,
 * button, table and pagination fragments to a shared list layout, and every fragment reads the
 * same fields. Adding and editing navigate to a separate edit route, and printing goes through the
 * web-view bridge.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality;

/// <summary>
/// The route makes this component a routable page, and it is the list that the edit page's routes
/// sit beside.
/// </summary>
[Route("/management/quality/sanitation")]
public class QualitySanitationList : ComponentBase
{
    #region 依赖注入

    [Inject]
    private DateInitService DateInit { get; set; } = default!;

    [Inject]
    private ModelCreatorService ModelCreator { get; set; } = default!;

    /// <summary>
    /// Data access for the list query and the soft delete; both calls are synchronous, so the
    /// handlers wrap them in Task.Run.
    /// </summary>
    [Inject]
    private Dals.QualityViewDal QualityViewDal { get; set; } = default!;

    [Inject]
    private AppMessageService Message { get; set; } = default!;
    [Inject]
    private NavigationManager Navigation { get; set; } = default!;
    /// <summary>
    /// Used only by OnPrint to hand the print request to the hosting desktop client.
    /// </summary>
    [Inject]
    private WebViewBridgeService BridgeService { get; set; } = default!;

    #endregion

    #region 公共变量

    /// <summary>
    /// The keyword filter is passed to the DAL as is; an empty string is the reset value and means
    /// no keyword entered.
    /// </summary>
    private string vKeyword = "";
    /// <summary>
    /// Pager state shared by the pagination control, the row-number column and the DAL query, so
    /// all three must read the same PageIndex and PageSize.
    /// </summary>
    private PagerInfo vPagerInfo = new PagerInfo
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize,
        TotalCount = 0
    };

    /// <summary>
    /// Holds only the current page of rows, never the full result set; it is replaced on every
    /// reload.
    /// </summary>
    private List<GspCleaningInspectionDto> tableData = [];
    /// <summary>
    /// Set by the layout's selection-mode toggle and fed to the table's IsMultipleSelect on the
    /// next render.
    /// </summary>
    private bool vMultiSelect;
    private BootstrapBlazor.Components.Table<GspCleaningInspectionDto> dgvList = default!;
    /// <summary>
    /// Bound two-way with the table's selection; OnPrint reads only its first entry.
    /// </summary>
    private List<GspCleaningInspectionDto> SelectedRows = [];
    /// <summary>
    /// While true, BuildTableContent draws a loading overlay on top of the table.
    /// </summary>
    private bool loading = false;
    private DateTime? vStartDate;
    private DateTime? vEndDate;
    #endregion

    #region 页面布局

    /// <summary>
    /// Builds the whole page in code. Sequence numbers are fixed per call site so Blazor can diff
    /// renders, and each nested RenderFragment lambda starts its own numbering.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
        {
            frame.AddMarkupContent(2, "<div class=\"page-title\">清洁卫生检查记录</div>");
            frame.OpenComponent<GspTipBanner>(3);
            frame.AddAttribute(4, "Title", "GSP 第二十九、一百四十四条");
            frame.AddAttribute(5, "Text", "企业应制定 <strong>员工个人卫生管理制度</strong>; 营业场所应当 <strong>宽敞、明亮、整洁、卫生</strong>, 采取有效措施避免药品受室外环境影响。建议每日开店前检查内外环境、门窗、设备、货架、销售商品、阴凉柜/冷藏柜等卫生情况, 发现问题立即整改。");
            frame.AddAttribute(6, "SourceUrl", "https://www.samr.gov.cn/zw/zfxxgk/fdzdgknr/bgt/art/2023/art_bc07ffdb7a1c4e46be371ac5a4a65f9c.html");
            frame.AddAttribute(7, "SourceText", "GSP 原文");
            frame.CloseComponent();

            frame.OpenComponent<ListPageLayout>(8);
            // The layout only reports the mode, and the table reads vMultiSelect when it renders
            // again.
            frame.AddAttribute(9, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
            frame.AddAttribute(10, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
            // The four regions are passed as method-group fragments, so each is rebuilt from the
            // current field values on every render.
            frame.AddAttribute(11, "SearchContent", (RenderFragment)BuildSearchContent);
            frame.AddAttribute(12, "ButtonContent", (RenderFragment)BuildButtonContent);
            frame.AddAttribute(13, "TableContent", (RenderFragment)BuildTableContent);
            frame.AddAttribute(14, "PaginationContent", (RenderFragment)BuildPaginationContent);
            frame.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// 查询区域
    /// </summary>
    private void BuildSearchContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex gap-4 flex-wrap items-center");
        builder.AddMarkupContent(2, "<span style=\"white-space:nowrap;\">查询时间</span>");

        builder.OpenComponent<DateRangePicker>(3);
        // Changing the date range runs the same path as the search button, so page 1 is reloaded
        // at once.
        builder.AddAttribute(4, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
        builder.AddAttribute(5, "StartValue", vStartDate);
        builder.AddAttribute(6, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vStartDate = v));
        builder.AddAttribute(7, "EndValue", vEndDate);
        builder.AddAttribute(8, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vEndDate = v));
        builder.CloseComponent();

        builder.OpenComponent<BootstrapBlazor.Components.BootstrapInput<string>>(9);
        builder.AddAttribute(10, "PlaceHolder", "请输入查询条件");
        builder.AddAttribute(11, "style", "width: 200px;");
        builder.AddAttribute(12, "Value", vKeyword);
        builder.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vKeyword = v));
        // ValueExpression lets the input component identify the bound field, alongside the
        // Value/ValueChanged pair.
        builder.AddAttribute(14, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(15);
        builder.AddAttribute(16, "Type", "primary");
        builder.AddAttribute(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(19, "查 询")));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(20);
        builder.AddAttribute(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
        builder.AddAttribute(22, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(23, "重置")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// 按钮区域
    /// </summary>
    private void BuildButtonContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex justify-start");
        builder.AddAttribute(2, "style", "gap: 8px;");
        // PermView wraps the add button under the "Add" action, so the button can be withheld
        // according to permissions.
        builder.OpenComponent<PermView>(3);
        builder.AddAttribute(4, "Action", "Add");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(perm =>
        {
            perm.OpenComponent<AntDesign.Button>(6);
            perm.AddAttribute(7, "Type", "primary");
            perm.AddAttribute(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
            perm.AddAttribute(9, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(10, "新增")));
            perm.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// 表格区域
    /// </summary>
    private void BuildTableContent(RenderTreeBuilder builder)
    {
        // The table gets only the current page; its own pagination is off and paging is driven by
        // BuildPaginationContent.
        builder.OpenComponent<BootstrapBlazor.Components.Table<GspCleaningInspectionDto>>(0);
        builder.AddAttribute(1, "Items", (IEnumerable<GspCleaningInspectionDto>)tableData);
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
        // Virtual scrolling needs a fixed row height, which RowHeight provides as 42.
        builder.AddAttribute(12, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
        builder.AddAttribute(13, "RowHeight", 42f);
        builder.AddAttribute(14, "SelectedRows", SelectedRows);
        builder.AddAttribute(15, "SelectedRowsChanged", EventCallback.Factory.Create<List<GspCleaningInspectionDto>>(this, v => SelectedRows = v));
        builder.AddAttribute(16, "TableColumns", (RenderFragment<GspCleaningInspectionDto>)BuildTableColumns);
        // Captures the rendered table instance into dgvList after each render.
        builder.AddComponentReferenceCapture(17, component => dgvList = (BootstrapBlazor.Components.Table<GspCleaningInspectionDto>)component);
        builder.CloseComponent();

        // The overlay is a sibling after the table, so it appears only while BindingDataSource has
        // loading set.
        if (loading)
        {
            builder.AddMarkupContent(18, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div><span>数据加载中...</span></div></div>");
        }
    }

    /// <summary>
    /// 表格列
    /// </summary>
    private RenderFragment BuildTableColumns(GspCleaningInspectionDto context) => builder =>
    {
        // The row number runs across pages: index in the page + 1 + (PageIndex − 1) × PageSize.
        // For example, the third row on page 3 with size 20 gives 2 + 1 + 40 = 43.
        AddColumn(builder, 0, "序号", 60, context.Id, v => context.Id = v, () => context.Id,
            item => cell => cell.AddContent(0, tableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize),
            align: BootstrapBlazor.Components.Alignment.Center);

        // The template formats the date as year-month-day; without a template the column would
        // show the field's default text.
        AddColumn(builder, 10, "检查日期", 130, context.InspectionDate, v => context.InspectionDate = v, () => context.InspectionDate,
            item => cell => cell.AddContent(0, item.Row.InspectionDate.ToString("yyyy-MM-dd")));

        AddColumn(builder, 20, "检查人", 150, context.InspectorName, v => context.InspectorName = v, () => context.InspectorName);

        // Each of the six checklist columns uses StatusTemplate, which turns its boolean into a
        // pass/fail tag.
        AddColumn(builder, 30, "内外环境符合标准", 150, context.IsHuanJingCleaning, v => context.IsHuanJingCleaning = v, () => context.IsHuanJingCleaning,
            StatusTemplate(row => row.IsHuanJingCleaning));

        AddColumn(builder, 40, "门窗清洁符合标准", 150, context.IsMenChuangCleaning, v => context.IsMenChuangCleaning = v, () => context.IsMenChuangCleaning,
            StatusTemplate(row => row.IsMenChuangCleaning));

        AddColumn(builder, 50, "设备设施符合标准", 150, context.IsSheBeiCleaning, v => context.IsSheBeiCleaning = v, () => context.IsSheBeiCleaning,
            StatusTemplate(row => row.IsSheBeiCleaning));

        AddColumn(builder, 60, "货架柜台符合标准", 150, context.IsHuoGuiCleaning, v => context.IsHuoGuiCleaning = v, () => context.IsHuoGuiCleaning,
            StatusTemplate(row => row.IsHuoGuiCleaning));

        AddColumn(builder, 70, "销售商品符合标准", 150, context.IsGoodsCleaning, v => context.IsGoodsCleaning = v, () => context.IsGoodsCleaning,
            StatusTemplate(row => row.IsGoodsCleaning));

        AddColumn(builder, 80, "冷藏柜阴凉柜符合标准", 150, context.IsLengCangGuiCleaning, v => context.IsLengCangGuiCleaning = v, () => context.IsLengCangGuiCleaning,
            StatusTemplate(row => row.IsLengCangGuiCleaning));

        AddColumn(builder, 90, "不合格事项处置措施", 200, context.ProcessingMeasures, v => context.ProcessingMeasures = v, () => context.ProcessingMeasures);

        AddColumn(builder, 100, "负责人", 150, context.ProcessorName, v => context.ProcessorName = v, () => context.ProcessorName);

        AddColumn(builder, 110, "质管员", 150, context.QualityManagerName, v => context.QualityManagerName = v, () => context.QualityManagerName);

        // The action column binds Id only to meet AddColumn's signature, and its template replaces
        // the cell content with edit and delete links.
        AddColumn(builder, 120, "操作", 120, context.Id, v => context.Id = v, () => context.Id,
            item => cell =>
            {
                cell.OpenElement(0, "div");
                cell.AddAttribute(1, "class", "action-btns");

                cell.OpenComponent<PermView>(2);
                cell.AddAttribute(3, "Action", "Edit");
                cell.AddAttribute(4, "ChildContent", (RenderFragment)(perm =>
                {
                    perm.OpenElement(5, "a");
                    perm.AddAttribute(6, "class", "btn-action-edit");
                    // The row Id is captured per cell, so each link opens the edit route for its
                    // own record.
                    perm.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(item.Row.Id)));
                    perm.AddMarkupContent(8, "编辑");
                    perm.CloseElement();
                }));
                cell.CloseComponent();

                cell.OpenComponent<PermView>(9);
                cell.AddAttribute(10, "Action", "Delete");
                cell.AddAttribute(11, "ChildContent", (RenderFragment)(perm =>
                {
                    perm.OpenElement(12, "a");
                    perm.AddAttribute(13, "class", "btn-action-delete");
                    // The whole row is passed, because the confirmation text needs its date and
                    // inspector name.
                    perm.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeleteClick(item.Row)));
                    perm.AddMarkupContent(15, "删除");
                    perm.CloseElement();
                }));
                cell.CloseComponent();

                cell.CloseElement();
            },
            isFixed: true);
    };

    /// <summary>
    /// 添加表格列
    /// </summary>
    private void AddColumn<TType>(RenderTreeBuilder builder, int sequence, string text, int width,
        TType value, Action<TType> setter, Expression<Func<TType>> expression,
        RenderFragment<BootstrapBlazor.Components.TableColumnContext<GspCleaningInspectionDto, TType>>? template = null,
        BootstrapBlazor.Components.Alignment? align = null, bool isFixed = false)
    {
        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<GspCleaningInspectionDto, TType>>(sequence);
        builder.AddAttribute(sequence + 1, "Text", text);
        builder.AddAttribute(sequence + 2, "Width", (int?)width);
        // Optional attributes keep their fixed offsets even when skipped, so a column's sequence
        // numbers stay the same between renders.
        if (align.HasValue)
        {
            builder.AddAttribute(sequence + 3, "Align", align.Value);
        }
        if (isFixed)
        {
            builder.AddAttribute(sequence + 4, "Fixed", true);
        }
        // Field, FieldChanged and FieldExpression bind the column to the row property chosen by
        // the caller's getter, setter and expression.
        builder.AddAttribute(sequence + 5, "Field", value);
        builder.AddAttribute(sequence + 6, "FieldChanged", EventCallback.Factory.Create(this, setter));
        builder.AddAttribute(sequence + 7, "FieldExpression", expression);
        // Without a template the column shows the field value in the table's default format.
        if (template != null)
        {
            builder.AddAttribute(sequence + 8, "Template", template);
        }
        builder.CloseComponent();
    }

    /// <summary>
    /// 合格状态标签
    /// </summary>
    private static RenderFragment<BootstrapBlazor.Components.TableColumnContext<GspCleaningInspectionDto, bool>> StatusTemplate(Func<GspCleaningInspectionDto, bool> selector) =>
        item => builder =>
        {
            var passed = selector(item.Row);
            builder.OpenComponent<AntDesign.Tag>(0);
            // A true flag gives a green "合格" tag, and false gives a red "不合格" tag.
            builder.AddAttribute(1, "Color", passed ? "green" : "red");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(3, passed ? "合格" : "不合格")));
            builder.CloseComponent();
        };

    /// <summary>
    /// 分页区域
    /// </summary>
    private void BuildPaginationContent(RenderTreeBuilder builder)
    {
        // The count is narrowed to int for the pager's Total parameter.
        builder.OpenComponent<ListPagePagination>(0);
        builder.AddAttribute(1, "Total", (int)vPagerInfo.TotalCount);
        // The page index and size setters update vPagerInfo, and OnPageChanged then reloads with
        // the new values.
        builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
        builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
        builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageIndex = v));
        builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
        builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageSize = v));
        builder.CloseComponent();
    }

    #endregion

    #region 初始化

    /// <summary>
    /// Default dates must be set before the first load, because BindingDataSource reads them as the
    /// initial range.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        await BindingDataSource();
    }

    #endregion

    #region 事件处理

    /// <summary>
    /// 绑定数据源
    /// </summary>
    private async Task BindingDataSource()
    {
        // The await on Task.Run yields, so the page renders with the overlay before the query
        // returns.
        loading = true;
        try
        {
            // The DAL returns a tuple of the page's rows and the total matching count. The
            // synchronous call runs on a worker thread so the UI stays responsive.
            var (list, count) = await Task.Run(() =>
                QualityViewDal.GetCleaningInspectionList(
                    keyword: vKeyword,
                    startDate: vStartDate,
                    endDate: vEndDate,
                    page: vPagerInfo.PageIndex,
                    pageSize: vPagerInfo.PageSize));

            // Mapster maps the DAL rows to the DTO list; a null list becomes an empty table
            // instead of a null reference.
            tableData = list?.Adapt<List<GspCleaningInspectionDto>>() ?? [];
            vPagerInfo.TotalCount = (int)count;
        }
        catch (Exception ex)
        {
            // On failure the previous tableData and TotalCount are left as they were.
            await Message.Error("加载数据失败: " + ex.Message);
        }
        finally
        {
            // The finally block clears the overlay on both success and failure.
            loading = false;
        }
    }

    /// <summary>
    /// 搜索
    /// </summary>
    private async Task OnSearchClick()
    {
        // New filters can shrink the result, so the page resets to 1; keeping a high page index
        // could ask for a page past the end.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// 重置
    /// </summary>
    private async Task OnResetClick()
    {
        vKeyword = "";
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// 新增
    /// </summary>
    private void OnAddClick()
    {
        // The edit route without an id opens the form for a new record.
        Navigation.NavigateTo($"/management/quality/edit/sanitation");
    }

    /// <summary>
    /// 编辑
    /// </summary>
    private void OnEditClick(Guid id)
    {
        Navigation.NavigateTo($"/management/quality/edit/sanitation/{id}");
    }

    /// <summary>
    /// 删除
    /// </summary>
    private async Task OnDeleteClick(GspCleaningInspectionDto row)
    {
        // Builds a confirmation naming the date and inspector, or a generic prompt when the
        // inspector name is blank or whitespace.
        var inspectDate = row.InspectionDate.ToString("yyyy-MM-dd");
        var message = !string.IsNullOrWhiteSpace(row.InspectorName)
            ? $"确定要删除 {inspectDate} 由「{row.InspectorName}」的检查记录吗？"
            : "确定要删除此记录吗？";

        var confirmed = await Message.ConfirmDeleteAsync(message);
        // Cancelling returns before any delete call, so nothing changes.
        if (!confirmed)
        {
            return;
        }

        try
        {
            // The table name and row id are passed to a soft delete. The list reloads only after
            // success, so the removed row disappears and the total is recounted.
            await Task.Run(() => QualityViewDal.SoftDelete("GspCleaningInspection", row.Id));
            await Message.Success("删除成功");
            await BindingDataSource();
        }
        catch (Exception ex)
        {
            // Errors from the delete, the success message or the reload all end up here.
            await Message.Error("删除失败: " + ex.Message);
        }
    }

    /// <summary>
    /// 打印：选中的第一条记录交给桌面客户端按本模块的默认模板打印
    /// </summary>
    private async Task OnPrint()
    {
        try
        {
            var selected = SelectedRows.FirstOrDefault();
            // With nothing selected, a warning is shown and no bridge call is made.
            if (selected == null)
            {
                await Message.Warning("请先选择要打印的记录");
                return;
            }
            // The module constant selects the client's default template, and the Id is sent as a
            // string in a one-item list.
            var input = new PrintReportInput
            {
                ModuleName = ConstDefinition.PrintTemplateModuleCleaningInspection,
                DataIds = new List<string> { selected.Id.ToString() }
            };
            // The returned PrintReportResult is not inspected. Only a thrown exception is reported
            // as a print failure.
            await BridgeService.CallAsync<PrintReportResult>(BridgeActions.PrintReport, input);
        }
        catch (Exception ex)
        {
            await Message.Error($"打印失败: {ex.Message}");
        }
    }

    #endregion
}
