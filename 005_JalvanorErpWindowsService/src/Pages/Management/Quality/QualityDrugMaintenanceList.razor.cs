/*
 * Renders a paged list of drug maintenance orders by building the Blazor render tree in code
 * instead of markup. BuildRenderTree wraps the page in FrameContainer, and ListPageLayout's
 * search, button, table and pagination slots are each filled by a separate builder method. The
 * keyword, date range and pager fields are the shared state: BindingDataSource reads them, calls
 * GspMtOrderDal, and writes tableData and TotalCount, which the table and pager show on the next
 * render. Initialization sets a default date range and then loads. Searching resets to page one,
 * row actions navigate to an edit route with a mode segment, and delete reloads the list after it
 * succeeds.
 */
using System.Linq.Expressions;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality;

/// <summary>
/// 药品养护管理列表页面
/// </summary>
[Route("/management/quality/drug-maintenance")]
public class QualityDrugMaintenanceList : ComponentBase
{
    #region 服务依赖注入

    [Inject]
    private DateInitService DateInit { get; set; } = null!;

    [Inject]
    private ModelCreatorService ModelCreator { get; set; } = null!;

    [Inject]
    private GspMtOrderDal GspMtOrderDal { get; set; } = null!;

    [Inject]
    private AntDesign.ModalService Modal { get; set; } = null!;

    [Inject]
    private AppMessageService Message { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    #endregion

    #region 成员变量

    /// <summary>
    /// 列表数据
    /// </summary>
    private List<GspMtmainDto> tableData = new List<GspMtmainDto>();

    /// <summary>
    /// 选中的行
    /// </summary>
    private List<GspMtmainDto> SelectedRows = new List<GspMtmainDto>();

    /// <summary>
    /// 分页信息
    /// </summary>
    private PagerInfo vPagerInfo = new PagerInfo { PageSize = PagerInfo.DefaultListPageSize };

    /// <summary>
    /// 关键字查询
    /// </summary>
    private string vKeyword = "";

    /// <summary>
    /// 是否多选模式
    /// </summary>
    private bool vMultiSelect = false;

    /// <summary>
    /// 表格组件引用
    /// </summary>
    private Table<GspMtmainDto> dgvList = null!;

    /// <summary>
    /// 开始时间
    /// </summary>
    private DateTime? vStartTime;

    /// <summary>
    /// 结束时间
    /// </summary>
    private DateTime? vEndTime;

    /// <summary>
    /// 是否正在加载数据
    /// </summary>
    private bool loading = false;

    #endregion

    #region 页面布局

    /// <summary>
    /// 页面结构
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        // The page content is passed as ChildContent, so FrameContainer decides where the title,
        // banner and list layout appear.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)BuildPageContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// 页面主体: 标题、法规提示和列表布局
    /// </summary>
    private void BuildPageContent(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<div class=\"page-title\">药品养护管理</div>");

        builder.OpenComponent<GspTipBanner>(1);
        builder.AddAttribute(2, "Title", "GSP 第八十四条 / 《办法》第五十五条");
        builder.AddAttribute(3, "Text", "GSP 第八十四条规定养护人员职责: <strong>按照养护计划对库存药品的外观、包装等质量状况进行检查, 并建立养护记录; 对储存条件有特殊要求的或者有效期较短的品种应当进行重点养护</strong>。《药品经营和使用质量监督管理办法》第五十五条要求医疗机构定期对储存药品进行检查和养护。");
        builder.AddAttribute(4, "SourceUrl", "https://www.samr.gov.cn/zw/zfxxgk/fdzdgknr/bgt/art/2023/art_bc07ffdb7a1c4e46be371ac5a4a65f9c.html");
        builder.AddAttribute(5, "SourceText", "GSP 原文");
        builder.CloseComponent();

        builder.OpenComponent<ListPageLayout>(6);
        // The layout's selection toggle only stores the flag; the table picks it up through
        // IsMultipleSelect on the next render.
        builder.AddAttribute(7, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
        builder.AddAttribute(8, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
        builder.AddAttribute(9, "SearchContent", (RenderFragment)BuildSearchContent);
        builder.AddAttribute(10, "ButtonContent", (RenderFragment)BuildButtonContent);
        builder.AddAttribute(11, "TableContent", (RenderFragment)BuildTableContent);
        builder.AddAttribute(12, "PaginationContent", (RenderFragment)BuildPaginationContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// 查询区域
    /// </summary>
    private void BuildSearchContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex gap-4 flex-wrap items-center");
        builder.AddMarkupContent(2, "<span class=\"text-sm text-slate-600\">查询时间</span>");

        builder.OpenComponent<DateRangePicker>(3);
        // Changing the date range runs the same handler as the search button, so a new range
        // reloads right away starting from page one.
        builder.AddAttribute(4, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
        builder.AddAttribute(5, "StartValue", vStartTime);
        // Start and end dates are bound two-way through these callbacks, so vStartTime and
        // vEndTime hold the picker's values before OnSearchClick reads them.
        builder.AddAttribute(6, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vStartTime = value));
        builder.AddAttribute(7, "EndValue", vEndTime);
        builder.AddAttribute(8, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vEndTime = value));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Input<string>>(9);
        builder.AddAttribute(10, "Placeholder", "请输入查询条件");
        builder.AddAttribute(11, "Style", "width:200px;");
        builder.AddAttribute(12, "Value", vKeyword);
        builder.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vKeyword = value));
        // ValueExpression goes with Value and ValueChanged so the input has a full two-way binding
        // on vKeyword.
        builder.AddAttribute(14, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(15);
        builder.AddAttribute(16, "Type", "primary");
        builder.AddAttribute(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddMarkupContent(0, "查询")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// 按钮区域
    /// </summary>
    private void BuildButtonContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex justify-start gap-2");

        // The add button is wrapped in PermView with the action name "Add", the same pattern
        // AddPermAction uses for the row links.
        builder.OpenComponent<PermView>(2);
        builder.AddAttribute(3, "Action", "Add");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(permBuilder =>
        {
            permBuilder.OpenComponent<AntDesign.Button>(0);
            permBuilder.AddAttribute(1, "Type", "primary");
            permBuilder.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
            permBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.OpenComponent<AntDesign.Icon>(0);
                buttonBuilder.AddAttribute(1, "Type", "plus");
                buttonBuilder.CloseComponent();
                buttonBuilder.AddMarkupContent(2, " 新增");
            }));
            permBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// 表格区域
    /// </summary>
    private void BuildTableContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Table<GspMtmainDto>>(0);
        builder.AddAttribute(1, "Items", (IEnumerable<GspMtmainDto>)tableData);
        builder.AddAttribute(2, "IsBordered", true);
        builder.AddAttribute(3, "ShowEmpty", true);
        builder.AddAttribute(4, "EmptyText", "未查询到相关数据");
        builder.AddAttribute(5, "IsMultipleSelect", vMultiSelect);
        builder.AddAttribute(6, "ShowToolbar", false);
        builder.AddAttribute(7, "ShowSearch", false);
        builder.AddAttribute(8, "ShowExtendButtons", false);
        builder.AddAttribute(9, "ShowDefaultButtons", false);
        // Built-in paging is off because paging is done by the query: vPagerInfo goes to the DAL,
        // and the separate pager component changes pages.
        builder.AddAttribute(10, "IsPagination", false);
        builder.AddAttribute(11, "ClickToSelect", true);
        // Virtual scrolling uses the fixed 42-pixel RowHeight to lay out rows, so rows taller than
        // that would not line up.
        builder.AddAttribute(12, "ScrollMode", ScrollMode.Virtual);
        builder.AddAttribute(13, "RowHeight", 42f);
        builder.AddAttribute(14, "SelectedRows", SelectedRows);
        // The selection is kept in SelectedRows through this callback, so it survives re-renders
        // of the table.
        builder.AddAttribute(15, "SelectedRowsChanged", EventCallback.Factory.Create<List<GspMtmainDto>>(this, value => SelectedRows = value));
        // The table calls this fragment with a row context, and BuildTableColumns uses that row
        // for each column's field binding.
        builder.AddAttribute(16, "TableColumns", (RenderFragment<GspMtmainDto>)(context => columnsBuilder => BuildTableColumns(columnsBuilder, context)));
        builder.AddComponentReferenceCapture(17, value => dgvList = (Table<GspMtmainDto>)value);
        builder.CloseComponent();

        // The overlay is drawn after the table only while loading is true. It becomes visible
        // because the awaited Task.Run in BindingDataSource lets the component render before the
        // query finishes.
        if (loading)
        {
            builder.AddMarkupContent(18, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
        }
    }

    /// <summary>
    /// 表格列定义
    /// </summary>
    private void BuildTableColumns(RenderTreeBuilder builder, GspMtmainDto context)
    {
        // Row numbers continue across pages: position in the current page + 1 + (PageIndex − 1) ×
        // PageSize. For example, the third row on page 3 with page size 20 gives 2 + 1 + 40 = 43.
        AddColumn(builder, 0, "序号", 60, Alignment.Center, context.Id, value => context.Id = value, () => context.Id,
            item => cellBuilder => cellBuilder.AddContent(0, tableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize));
        AddColumn(builder, 1, "单据单号", 220, null, context.OrderNo, value => context.OrderNo = value, () => context.OrderNo);
        AddColumn(builder, 2, "单据时间", 160, null, context.OrderTime, value => context.OrderTime = value, () => context.OrderTime,
            item => cellBuilder => cellBuilder.AddContent(0, item.Row.OrderTime.ToString("yyyy-MM-dd HH:mm:ss")));
        AddColumn(builder, 3, "养护方式", 100, null, context.MTStyle, value => context.MTStyle = value, () => context.MTStyle);
        AddColumn(builder, 4, "养护日期", 120, null, context.MTDate, value => context.MTDate = value, () => context.MTDate,
            item => cellBuilder => cellBuilder.AddContent(0, item.Row.MTDate.ToString("yyyy-MM-dd")));
        AddColumn(builder, 5, "效期养护周期", 120, Alignment.Right, context.MTUseful, value => context.MTUseful = value, () => context.MTUseful);
        AddColumn(builder, 6, "养护责任人", 120, null, context.OperatorName, value => context.OperatorName = value, () => context.OperatorName);
        // The cell shows a coloured tag instead of the raw enum value.
        AddColumn(builder, 7, "审核状态", 120, null, context.AuditStatus, value => context.AuditStatus = value, () => context.AuditStatus,
            item => cellBuilder => BuildAuditStatusTag(cellBuilder, item.Row));
        AddColumn(builder, 8, "审核人", 120, null, context.AuditorName, value => context.AuditorName = value, () => context.AuditorName);
        AddColumn(builder, 9, "审核时间", 160, Alignment.Center, context.AuditTime, value => context.AuditTime = value, () => context.AuditTime,
            item => cellBuilder => cellBuilder.AddContent(0, item.Row.AuditTime > DateTime.MinValue ? item.Row.AuditTime.ToString("yyyy-MM-dd HH:mm:ss") : ""));
        AddColumn(builder, 10, "备注", null, null, context.Remark, value => context.Remark = value, () => context.Remark);
        // The action column binds Id as its field, but its template draws buttons instead, and it
        // is pinned with isFixed.
        AddColumn(builder, 11, "操作", 180, null, context.Id, value => context.Id = value, () => context.Id,
            item => cellBuilder => BuildActionButtons(cellBuilder, item.Row), true);
    }

    /// <summary>
    /// 添加一列
    /// </summary>
    private void AddColumn<TType>(RenderTreeBuilder builder, int sequence, string text, int? width, Alignment? align,
        TType field, Action<TType> fieldChanged, Expression<Func<TType>> fieldExpression,
        RenderFragment<TableColumnContext<GspMtmainDto, TType>>? template = null, bool isFixed = false)
    {
        // Each column gets its own region, so the inner sequence numbers 0–8 can repeat across all
        // twelve columns while the outer sequence keeps them apart for diffing.
        builder.OpenRegion(sequence);
        builder.OpenComponent<TableColumn<GspMtmainDto, TType>>(0);
        builder.AddAttribute(1, "Text", text);
        // Width, Align, Fixed and Template are set only when given. Their sequence numbers stay
        // fixed even when skipped, so the diff between renders stays stable.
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
        builder.AddAttribute(6, "FieldChanged", EventCallback.Factory.Create(this, fieldChanged));
        builder.AddAttribute(7, "FieldExpression", fieldExpression);
        if (template != null)
        {
            builder.AddAttribute(8, "Template", template);
        }
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// 审核状态标签
    /// </summary>
    private static void BuildAuditStatusTag(RenderTreeBuilder builder, GspMtmainDto row)
    {
        // Only Audited and Rejected have their own text; any other status, including unset, shows
        // as not audited.
        var statusText = row.AuditStatus switch
        {
            AuditStatus.Audited => "已审核",
            AuditStatus.Rejected => "审核拒绝",
            _ => "未审核"
        };
        // Colours follow the same cases as the text: green for audited, red for rejected, orange
        // otherwise.
        var color = row.AuditStatus switch
        {
            AuditStatus.Audited => "green",
            AuditStatus.Rejected => "red",
            _ => "orange"
        };

        builder.OpenComponent<AntDesign.Tag>(0);
        builder.AddAttribute(1, "Color", color);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(tagBuilder => tagBuilder.AddContent(0, statusText)));
        builder.CloseComponent();
    }

    /// <summary>
    /// 操作列按钮: 未审核可编辑、审核、删除, 已审核只能查看
    /// </summary>
    private void BuildActionButtons(RenderTreeBuilder builder, GspMtmainDto row)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "action-btns");
        // Any status other than Audited, including Rejected, gets edit, audit and delete links.
        // Audited rows only get a view link.
        if (row.AuditStatus != AuditStatus.Audited)
        {
            AddPermAction(builder, 2, "Edit", "btn-action-edit", "编辑",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(row.Id)));
            // A line break between the anchors puts whitespace between the links when they sit
            // inline.
            builder.AddMarkupContent(3, "\r\n");
            AddPermAction(builder, 4, "Audit", "btn-action-edit", "审核",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => OnAuditClick(row.Id)));
            builder.AddMarkupContent(5, "\r\n");
            AddPermAction(builder, 6, "Delete", "btn-action-delete", "删除",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeleteClick(row)));
        }
        else
        {
            builder.OpenElement(7, "a");
            builder.AddAttribute(8, "class", "btn-action-detail");
            // View uses the same route as edit, so the edit page decides what an audited order can
            // show or change.
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(row.Id)));
            builder.AddMarkupContent(10, "查看");
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// 带权限控制的操作链接
    /// </summary>
    private static void AddPermAction(RenderTreeBuilder builder, int sequence, string action, string cssClass, string text, EventCallback<MouseEventArgs> onClick)
    {
        // The region scopes the PermView sequence numbers, so each call can use the same 0–3
        // inside it.
        builder.OpenRegion(sequence);
        builder.OpenComponent<PermView>(0);
        builder.AddAttribute(1, "Action", action);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(permBuilder =>
        {
            permBuilder.OpenElement(0, "a");
            permBuilder.AddAttribute(1, "class", cssClass);
            // The onclick callback comes from the caller and is already bound to the row, so this
            // helper stays static and needs no row data.
            permBuilder.AddAttribute(2, "onclick", onClick);
            permBuilder.AddMarkupContent(3, text);
            permBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// 分页区域
    /// </summary>
    private void BuildPaginationContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ListPagePagination>(0);
        // TotalCount is cast to int for the pager, so counts above int.MaxValue would not fit.
        builder.AddAttribute(1, "Total", (int)vPagerInfo.TotalCount);
        // The pager writes PageIndex and PageSize back through the two change callbacks and
        // reloads through OnPageChanged, which reads the updated vPagerInfo.
        builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
        builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
        builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, value => vPagerInfo.PageIndex = value));
        builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
        builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, value => vPagerInfo.PageSize = value));
        builder.CloseComponent();
    }

    #endregion

    #region 页面生命周期

    /// <summary>
    /// 页面初始化
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // The start date comes from the shared date service, so the default range matches other
        // pages that use it.
        vStartTime = DateInit.GetDefaultStart();
        // The end is the last second of today: midnight today, plus one day, minus one second
        // gives 23:59:59.
        vEndTime = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
        // The first load runs during initialization, so the first render may happen with the
        // overlay showing before the data arrives.
        await BindingDataSource();
    }

    #endregion

    #region 数据加载

    /// <summary>
    /// 数据加载
    /// </summary>
    private async Task BindingDataSource()
    {
        // Setting loading before the first await means the render that happens while waiting shows
        // the overlay.
        loading = true;
        try
        {
            var param = ModelCreator.Create<BaseGetOrderMainParam>();
            // A null keyword is sent as an empty string, so the query always gets a string.
            param.Keyword = vKeyword ?? "";
            param.StartTime = vStartTime;
            param.EndTime = vEndTime;
            // The pager state goes with the query, so the DAL knows which page and size to return.
            param.PagerInfo = vPagerInfo;

            // The synchronous DAL call runs on a pool thread, so the await lets the UI render
            // instead of blocking it.
            var result = await Task.Run(() => GspMtOrderDal.GetGspMtmainList(param));
            // A null result leaves tableData and TotalCount as they were, so the previous page
            // stays on screen.
            if (result != null)
            {
                // Null Values become an empty list, so the table shows its empty text instead of
                // failing.
                tableData = result.Values ?? new List<GspMtmainDto>();
                // TotalCount is updated here so the pager shows the matching number of pages.
                vPagerInfo.TotalCount = result.TotalCount;
            }
        }
        catch (Exception ex)
        {
            // On failure the error text is shown to the user, and the earlier rows stay in the
            // table.
            await Message.Error($"加载数据失败: {ex.Message}");
        }
        finally
        {
            // loading is reset in finally, so the overlay also goes away after an error.
            loading = false;
        }
    }

    #endregion

    #region 事件处理

    /// <summary>
    /// 查询按钮点击事件
    /// </summary>
    private async Task OnSearchClick()
    {
        // The page goes back to 1 before loading, so a narrower filter does not ask for a page
        // past the end of the new results.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// 新增按钮点击事件
    /// </summary>
    private void OnAddClick()
    {
        // Adding uses the same edit route with the "add" mode and no id.
        Navigation.NavigateTo("/management/quality/drug-maintenance/edit/add");
    }

    /// <summary>
    /// 编辑按钮点击事件
    /// </summary>
    private void OnEditClick(Guid id)
    {
        // Edit and audit share the route and differ only in the mode segment before the id.
        Navigation.NavigateTo($"/management/quality/drug-maintenance/edit/edit/{id}");
    }

    /// <summary>
    /// 审核按钮点击事件
    /// </summary>
    private void OnAuditClick(Guid id)
    {
        Navigation.NavigateTo($"/management/quality/drug-maintenance/edit/audit/{id}");
    }

    /// <summary>
    /// 删除按钮点击事件
    /// </summary>
    private async Task OnDeleteClick(GspMtmainDto row)
    {
        // The confirmation names the order number when there is one; a blank or whitespace number
        // falls back to a general prompt.
        var content = !string.IsNullOrWhiteSpace(row.OrderNo)
            ? $"确定要删除养护单「{row.OrderNo}」吗？"
            : "确定要删除该记录吗？";

        // If the user cancels, the method returns before anything is sent to the DAL.
        if (!await Message.ConfirmDeleteAsync(content, "确认删除"))
        {
            return;
        }

        try
        {
            var deleteParam = ModelCreator.Create<BaseDeleteParam>();
            deleteParam.Id = row.Id;

            // Delete sends only the row's Id in the parameter that ModelCreator creates.
            await Task.Run(() => GspMtOrderDal.Delete(deleteParam));
            await Message.Success("删除成功");
            // Reloading after delete keeps the current page and filters. BindingDataSource handles
            // its own errors, so a failed reload does not show "删除失败".
            await BindingDataSource();
        }
        catch (Exception ex)
        {
            // Errors from the delete call or the success message are shown here, and no reload
            // runs.
            await Message.Error($"删除失败: {ex.Message}");
        }
    }

    /// <summary>
    /// 打印按钮点击事件
    /// </summary>
    private Task OnPrint()
    {
        return Task.CompletedTask;
    }

    #endregion
}
