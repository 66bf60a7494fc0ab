/*
 * Lists purchase reject orders in one of two views: a paged list of order headers, or a paged list
 * of the goods lines inside those orders. The page is built by hand in BuildRenderTree from
 * layout, search, button, table and pagination fragments. Every query goes through
 * BindingDataSource, which reads the shared filter fields and vViewMode, calls the matching
 * TradeRejectDal list method off the UI thread, and stores the rows and total for that view.
 * Search, reset, tab switch and pager changes all end in that same method. Export, print and row
 * actions work from the rows already loaded.
 */
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ClosedXML.Excel;
using System.Linq.Expressions;
using System.Reflection;
using System.Linq;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase;

/// <summary>
/// Routed page with no markup file: all UI comes from BuildRenderTree and the render helpers below,
/// so sequence numbers in each helper must stay fixed constants for diffing.
/// </summary>
[Route("/management/purchase-reject")]
public class PurchaseRejectList : ComponentBase
{
    /// <summary>
    /// Supplies the default start and end of the reject date range, used both on first load and on
    /// reset.
    /// </summary>
    [Inject] private DateInitService DateInit { get; set; } = null!;
    [Inject] private ICurrentUser CurrentUser { get; set; } = null!;
    /// <summary>
    /// Creates the parameter objects handed to the data layer; each query builds a fresh one and
    /// then overwrites its filter and paging values.
    /// </summary>
    [Inject] private ModelCreatorService ModelCreator { get; set; } = null!;
    [Inject] private AntDesign.ModalService ModalService { get; set; } = null!;
    /// <summary>
    /// Source of both lists: GetRejectMainList for order headers and GetRejectDetailList for goods
    /// lines. Both are called inside Task.Run, so they are treated as blocking calls.
    /// </summary>
    [Inject] private TradeRejectDal TradeRejectDal { get; set; } = null!;
    /// <summary>
    /// Shows the warning, success and error toasts that report load, export and print outcomes.
    /// </summary>
    [Inject] private AppMessageService MessageService { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    /// <summary>
    /// Streams the generated Excel file to the browser as a download.
    /// </summary>
    [Inject] private DownloadService Download { get; set; } = null!;

    /// <summary>
    /// Visibility flags for the print preview overlay and the print template drawer. Both
    /// components stay in the render tree and only these flags change.
    /// </summary>
    private bool ShowPrintOverlay;
    private bool ShowTplDrawer;
    /// <summary>
    /// Set by the layout's selection mode switch and passed to the main table as its multi-select
    /// flag.
    /// </summary>
    private bool vMultiSelect;
    private Table<RejectMainDto>? UcMainGrid;
    private DateTime? vStartTime;
    private DateTime? vEndTime;
    private bool vShowAdvanced;
    /// <summary>
    /// True while BindingDataSource runs; RenderTableContent draws the loading overlay over the
    /// table while it is set.
    /// </summary>
    private bool Loading;

    private string PrintOverlayUrl = string.Empty;
    /// <summary>
    /// Rows picked in the main table, kept in sync through SelectedRowsChanged. Printing reads the
    /// order numbers from here.
    /// </summary>
    private List<RejectMainDto> SelectedRows = new();
    private string vSupplierId = "";
    private string vOrderNo = "";
    private string vGoodsKeyword = "";
    /// <summary>
    /// Audit filter value from the radio group: -1 for all, otherwise 0, 1 or 2. It is cast to
    /// AuditStatus when a query is built.
    /// </summary>
    private int vAuditFilter = -1;
    /// <summary>
    /// Either "main" (order headers) or "detail" (goods lines). Table choice, pagination, the goods
    /// keyword box, queries and export all branch on this value.
    /// </summary>
    private string vViewMode = "main";
    private List<RejectMainDto> OrdMainList = new();
    private List<RejectListDto> DetailList = new();
    /// <summary>
    /// Paging state for the main view. The detail view keeps its own index and total in
    /// vDetailPagerInfo, so the two views never share a page number.
    /// </summary>
    private AppPagination vPagerInfo = new AppPagination
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize,
        Total = 0
    };
    private AppPagination vDetailPagerInfo = new AppPagination
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize,
        Total = 0
    };

    /// <summary>
    /// The page is a FrameContainer holding a ListPageLayout that receives four fragments (search,
    /// buttons, table, pagination). The print overlay and the template drawer sit beside the frame,
    /// so they can show on top of the list.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The title bar is added ahead of the layout, inside the frame's child content, so it
        // renders above the layout.
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(2, RenderTitleBar);
            content.OpenComponent<ListPageLayout>(3);
            content.AddAttribute(4, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
            content.AddAttribute(5, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
            content.AddAttribute(6, "OnPrintSettings", EventCallback.Factory.Create(this, OnPrintSettings));
            content.AddAttribute(7, "SearchContent", (RenderFragment)RenderSearchContent);
            content.AddAttribute(8, "ButtonContent", (RenderFragment)RenderButtonContent);
            content.AddAttribute(9, "TableContent", (RenderFragment)RenderTableContent);
            content.AddAttribute(10, "PaginationContent", (RenderFragment)RenderPaginationContent);
            content.CloseComponent();
        }));
        builder.CloseComponent();

        // The overlay's URL is built by OnPrint, and closing it only clears ShowPrintOverlay.
        builder.OpenComponent<DocPrintOverlay>(11);
        builder.AddAttribute(12, "Visible", ShowPrintOverlay);
        builder.AddAttribute(13, "Url", PrintOverlayUrl);
        builder.AddAttribute(14, "OnClose", EventCallback.Factory.Create(this, OnPrintOverlayClose));
        builder.CloseComponent();

        // The template drawer is scoped to the reject print module; its close callback just hides
        // it.
        builder.OpenComponent<DocumentTemplateDrawer>(15);
        builder.AddAttribute(16, "Module", ConstDefinition.PrintTemplateModuleReject);
        builder.AddAttribute(17, "Visible", ShowTplDrawer);
        builder.AddAttribute(18, "OnClose", EventCallback.Factory.Create(this, () => ShowTplDrawer = false));
        builder.CloseComponent();
    }

    /// <summary>
    /// Title text plus the view tabs. A tab change goes to OnViewModeChanged, which switches the
    /// view and reloads.
    /// </summary>
    private void RenderTitleBar(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "list-page-title-bar");
        builder.AddMarkupContent(2, "<div class=\"page-title\">采购拒收</div>");
        // Value is bound to vViewMode, so the selected tab follows the current view after each
        // render.
        builder.OpenComponent<ListViewModeTabs>(3);
        builder.AddAttribute(4, "Value", vViewMode);
        builder.AddAttribute(5, "OnTabChanged", EventCallback.Factory.Create<string>(this, OnViewModeChanged));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Search bar: date range, supplier, order number, a goods keyword box in detail view only, and
    /// the audit radio group. Below the actions sits an expandable area that holds a second copy of
    /// the same radio group.
    /// </summary>
    private void RenderSearchContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "search-area");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "search-row");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "search-conditions");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "search-label");
        builder.AddMarkupContent(8, "<span>拒收日期：</span>");
        builder.OpenComponent<DateRangePicker>(9);
        // Changing the date range runs a search straight away, which also sends the page index
        // back to 1.
        builder.AddAttribute(10, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
        builder.AddAttribute(11, "StartValue", vStartTime);
        builder.AddAttribute(12, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vStartTime = v));
        builder.AddAttribute(13, "EndValue", vEndTime);
        builder.AddAttribute(14, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vEndTime = v));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "search-label");
        builder.AddMarkupContent(17, "<span>供货商：</span>");
        builder.OpenComponent<SupplierSelect>(18);
        builder.AddAttribute(19, "Title", "选择供货商");
        builder.AddAttribute(20, "Value", vSupplierId);
        builder.AddAttribute(21, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vSupplierId = v));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "style", "max-width:200px; min-width:100px; flex:1;");
        // SearchInput receives the current value, a setter and an expression for the same field,
        // so the input is two-way bound to vOrderNo.
        builder.AddContent(24, SearchInput("拒收单号", vOrderNo, v => vOrderNo = v, () => vOrderNo));
        builder.CloseElement();

        // The goods keyword is only used by the detail query, so its box is rendered only in
        // detail view. Its sequence numbers stay reserved even when it is absent.
        if (vViewMode == "detail")
        {
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "style", "max-width:220px; min-width:140px; flex:1;");
            builder.AddContent(27, SearchInput("商品名称/条码/批号", vGoodsKeyword, v => vGoodsKeyword = v, () => vGoodsKeyword));
            builder.CloseElement();
        }

        // This inline radio group and the one in the expandable area below are both bound to
        // vAuditFilter, so a choice in either one shows in both.
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "search-audit-inline");
        builder.AddMarkupContent(30, "<div class=\"search-label\"><span>审核状态：</span></div>");
        builder.AddContent(31, RenderAuditRadioGroup);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "search-actions");
        builder.OpenComponent<AntDesign.Button>(34);
        builder.AddAttribute(35, "Type", "primary");
        builder.AddAttribute(36, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        builder.AddAttribute(37, "ChildContent", (RenderFragment)(label => label.AddContent(0, "查询")));
        builder.CloseComponent();
        builder.OpenComponent<AntDesign.Button>(38);
        builder.AddAttribute(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
        builder.AddAttribute(40, "ChildContent", (RenderFragment)(label => label.AddContent(0, "重置")));
        builder.CloseComponent();
        builder.OpenElement(41, "span");
        // The "expanded" class is added only while vShowAdvanced is true; the span's click toggles
        // that flag.
        builder.AddAttribute(42, "class", "search-expand-toggle " + (vShowAdvanced ? "expanded" : ""));
        builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => vShowAdvanced = !vShowAdvanced));
        builder.AddContent(44, "更多查询条件");
        builder.OpenComponent<AntDesign.Icon>(45);
        builder.AddAttribute(46, "Type", "down");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The expandable area is always rendered. Only the "show" class changes with
        // vShowAdvanced, so showing or hiding it is left to CSS.
        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "search-audit-expand " + (vShowAdvanced ? "show" : ""));
        builder.AddMarkupContent(49, "<div class=\"search-label\"><span>审核状态：</span></div>");
        builder.AddContent(50, RenderAuditRadioGroup);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds a bound text input. Pressing Enter runs the search, which resets both page indexes
    /// and reloads.
    /// </summary>
    private RenderFragment SearchInput(string placeholder, string value, Action<string> valueChanged, Expression<Func<string>> valueExpression) => builder =>
    {
        builder.OpenComponent<AntDesign.Input<string>>(0);
        builder.AddAttribute(1, "Placeholder", placeholder);
        builder.AddAttribute(2, "OnPressEnter", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchClick));
        builder.AddAttribute(3, "Value", value);
        builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create(this, valueChanged));
        builder.AddAttribute(5, "ValueExpression", valueExpression);
        builder.CloseComponent();
    };

    /// <summary>
    /// Picking a radio stores the value through ValueChanged, and OnChange also starts a search.
    /// Both callbacks come from the same change.
    /// </summary>
    private void RenderAuditRadioGroup(RenderTreeBuilder builder)
    {
        builder.OpenComponent<AntDesign.RadioGroup<int>>(0);
        builder.AddAttribute(1, "ButtonStyle", AntDesign.RadioButtonStyle.Solid);
        builder.AddAttribute(2, "Class", "audit-status-radio");
        builder.AddAttribute(3, "OnChange", EventCallback.Factory.Create<int>(this, _ => OnSearchClick()));
        builder.AddAttribute(4, "Value", vAuditFilter);
        builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<int>(this, v => vAuditFilter = v));
        builder.AddAttribute(6, "ValueExpression", (Expression<Func<int>>)(() => vAuditFilter));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(radios =>
        {
            radios.AddContent(8, AuditRadio(-1, "全部"));
            radios.AddContent(9, AuditRadio(0, "待审核"));
            radios.AddContent(10, AuditRadio(1, "已审核"));
            radios.AddContent(11, AuditRadio(2, "审核拒绝"));
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// One radio button for the group. Its integer value is what ends up in vAuditFilter.
    /// </summary>
    private static RenderFragment AuditRadio(int value, string text) => builder =>
    {
        builder.OpenComponent<AntDesign.Radio<int>>(0);
        builder.AddAttribute(1, "RadioButton", true);
        builder.AddAttribute(2, "Value", value);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(label => label.AddContent(4, text)));
        builder.CloseComponent();
    };

    /// <summary>
    /// Toolbar with two buttons: new reject order, which navigates to the editor, and Excel export
    /// of the loaded rows.
    /// </summary>
    private void RenderButtonContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex justify-start gap-2");
        builder.AddContent(2, PermButton("Add", "primary", "plus", "新增拒收单", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick)));
        builder.AddContent(3, PermButton("Export", null, "download", "导出Excel", EventCallback.Factory.Create<MouseEventArgs>(this, OnExportClick)));
        builder.CloseElement();
    }

    /// <summary>
    /// Wraps the button in PermView with the given action key. The Type attribute is added only
    /// when a type is given, so passing null keeps the button's default style.
    /// </summary>
    private static RenderFragment PermButton(string action, string? type, string icon, string text, EventCallback<MouseEventArgs> onClick) => builder =>
    {
        builder.OpenComponent<PermView>(0);
        builder.AddAttribute(1, "Action", action);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<AntDesign.Button>(3);
            if (type != null)
                content.AddAttribute(4, "Type", type);
            content.AddAttribute(5, "OnClick", onClick);
            content.AddAttribute(6, "ChildContent", (RenderFragment)(label =>
            {
                label.OpenComponent<AntDesign.Icon>(7);
                label.AddAttribute(8, "Type", icon);
                label.CloseComponent();
                label.AddContent(9, text);
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Shows the table for the current view. While Loading is true, a spinner overlay is appended
    /// after the table.
    /// </summary>
    private void RenderTableContent(RenderTreeBuilder builder)
    {
        if (vViewMode == "main")
            builder.AddContent(0, RenderMainTable);
        else
            builder.AddContent(1, RenderDetailTable);

        if (Loading)
        {
            builder.AddMarkupContent(2, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div><span>数据加载中...</span></div></div>");
        }
    }

    /// <summary>
    /// Main table for order headers. Built-in paging is off because paging is done server-side
    /// through the pagination fragment. Virtual scrolling uses a fixed 42px row height inside a
    /// 600px viewport.
    /// </summary>
    private void RenderMainTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Table<RejectMainDto>>(0);
        builder.AddAttribute(1, "ColumnMinWidth", 200);
        builder.AddAttribute(2, "Items", OrdMainList);
        builder.AddAttribute(3, "IsSort", "false");
        builder.AddAttribute(4, "IsBordered", true);
        builder.AddAttribute(5, "ShowEmpty", true);
        builder.AddAttribute(6, "EmptyText", "未查询到相关数据");
        // Multi-select follows the layout's selection mode switch, while click-to-select stays on,
        // so SelectedRows can fill in both modes.
        builder.AddAttribute(7, "IsMultipleSelect", vMultiSelect);
        builder.AddAttribute(8, "ShowToolbar", false);
        builder.AddAttribute(9, "ShowSearch", false);
        builder.AddAttribute(10, "ShowExtendButtons", false);
        builder.AddAttribute(11, "ShowDefaultButtons", false);
        builder.AddAttribute(12, "IsPagination", false);
        builder.AddAttribute(13, "ClickToSelect", true);
        builder.AddAttribute(14, "ScrollMode", ScrollMode.Virtual);
        builder.AddAttribute(15, "Height", 600);
        builder.AddAttribute(16, "RowHeight", 42f);
        builder.AddAttribute(17, "SelectedRows", SelectedRows);
        // The new selection replaces the field each time, so GetSelectedOrderNos always reads what
        // the table last reported.
        builder.AddAttribute(18, "SelectedRowsChanged", EventCallback.Factory.Create<List<RejectMainDto>>(this, rows => SelectedRows = rows));
        builder.AddAttribute(19, "TableColumns", new RenderFragment<RejectMainDto>(RenderMainColumns));
        builder.AddComponentReferenceCapture(20, table => UcMainGrid = (Table<RejectMainDto>)table);
        builder.CloseComponent();
    }

    /// <summary>
    /// The table calls this with a row context. Each column binds to that row's property through
    /// Field, FieldChanged and FieldExpression; a template, where given, replaces the default cell
    /// text.
    /// </summary>
    private RenderFragment RenderMainColumns(RejectMainDto context) => columns =>
    {
        // Row number across pages: position in the loaded list, plus one, plus the rows on earlier
        // pages. For example, the fifth loaded row (index 4) on page 3 with a page size of 20
        // shows 4 + 1 + 40 = 45.
        columns.AddContent(0, Column<RejectMainDto, Guid>("序号", 60, Alignment.Center, false,
            context.Id, v => context.Id = v, () => context.Id,
            item => cell => cell.AddContent(0, OrdMainList.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize)));
        columns.AddContent(1, Column<RejectMainDto, string>("拒收单号", 180, null, false,
            context.OrderNo, v => context.OrderNo = v, () => context.OrderNo));
        columns.AddContent(2, Column<RejectMainDto, DateTime>("拒收时间", 110, null, false,
            context.OrderTime, v => context.OrderTime = v, () => context.OrderTime,
            item => cell => cell.AddContent(0, item.Row.OrderTime.ToString("yyyy-MM-dd"))));
        columns.AddContent(3, Column<RejectMainDto, string>("供货商", null, null, false,
            context.SupplierName, v => context.SupplierName = v, () => context.SupplierName));
        columns.AddContent(4, Column<RejectMainDto, string>("采购员", 90, null, false,
            context.PurchaserName, v => context.PurchaserName = v, () => context.PurchaserName));
        columns.AddContent(5, Column<RejectMainDto, string>("经手人", 90, null, false,
            context.TakeoverName, v => context.TakeoverName = v, () => context.TakeoverName));
        columns.AddContent(6, Column<RejectMainDto, decimal>("总金额", 120, Alignment.Right, false,
            context.TotalAmt, v => context.TotalAmt = v, () => context.TotalAmt,
            item => cell => cell.AddContent(0, "¥" + item.Row.TotalAmt.ToString("N2"))));
        columns.AddContent(7, Column<RejectMainDto, AuditStatus>("审核状态", 100, Alignment.Center, false,
            context.AuditStatus, v => context.AuditStatus = v, () => context.AuditStatus,
            item => AuditStatusTag(item.Row.AuditStatus)));
        columns.AddContent(8, Column<RejectMainDto, string>("来源采购单", 150, null, false,
            context.PurchaseOrderNo, v => context.PurchaseOrderNo = v, () => context.PurchaseOrderNo));
        columns.AddContent(9, Column<RejectMainDto, string>("复核员", 90, null, false,
            context.RePsnName, v => context.RePsnName = v, () => context.RePsnName));
        columns.AddContent(10, Column<RejectMainDto, string>("审核意见", 150, null, false,
            context.AuditRemark, v => context.AuditRemark = v, () => context.AuditRemark));
        columns.AddContent(11, Column<RejectMainDto, string>("备注", 200, null, false,
            context.Remark, v => context.Remark = v, () => context.Remark));
        // The action column is fixed and bound to Id only to satisfy the column's typing; its cell
        // content comes from RenderMainActions.
        columns.AddContent(12, Column<RejectMainDto, Guid>("操作", 80, null, true,
            context.Id, v => context.Id = v, () => context.Id,
            RenderMainActions));
    };

    /// <summary>
    /// Only orders still in Pending audit get an Edit link, wrapped in PermView under the "Edit"
    /// action. Any other status gets a detail link that opens the same editor read-only.
    /// </summary>
    private RenderFragment RenderMainActions(TableColumnContext<RejectMainDto, Guid> item) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "action-btns");
        if (item.Row.AuditStatus == AuditStatus.Pending)
        {
            builder.OpenComponent<PermView>(2);
            builder.AddAttribute(3, "Action", "Edit");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(edit =>
            {
                edit.OpenElement(5, "a");
                edit.AddAttribute(6, "class", "btn-action-edit");
                edit.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(item.Row)));
                edit.AddContent(8, "编辑");
                edit.CloseElement();
            }));
            builder.CloseComponent();
        }
        else
        {
            // The detail link sits outside PermView, so no action key wraps it.
            builder.OpenElement(9, "a");
            builder.AddAttribute(10, "class", "btn-action-detail");
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDetailClick(item.Row)));
            builder.AddContent(12, "详情");
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    /// <summary>
    /// Goods-line table. It has no selection, so print works from the main view only. Paging is
    /// server-side, as in the main table.
    /// </summary>
    private void RenderDetailTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Table<RejectListDto>>(0);
        builder.AddAttribute(1, "ColumnMinWidth", 180);
        builder.AddAttribute(2, "Items", DetailList);
        builder.AddAttribute(3, "IsSort", "false");
        builder.AddAttribute(4, "Height", 600);
        builder.AddAttribute(5, "IsBordered", true);
        builder.AddAttribute(6, "ShowEmpty", true);
        builder.AddAttribute(7, "EmptyText", "未查询到相关数据");
        builder.AddAttribute(8, "IsMultipleSelect", false);
        builder.AddAttribute(9, "ShowToolbar", false);
        builder.AddAttribute(10, "ShowSearch", false);
        builder.AddAttribute(11, "ShowExtendButtons", false);
        builder.AddAttribute(12, "ShowDefaultButtons", false);
        builder.AddAttribute(13, "IsPagination", false);
        builder.AddAttribute(14, "ClickToSelect", false);
        builder.AddAttribute(15, "ScrollMode", ScrollMode.Virtual);
        builder.AddAttribute(16, "RowHeight", 42f);
        builder.AddAttribute(17, "TableColumns", new RenderFragment<RejectListDto>(RenderDetailColumns));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each detail column shows its value in a span with its own CSS class through DetailSpan. The
    /// row number uses the detail pager, so the count continues across pages just as in the main
    /// view.
    /// </summary>
    private RenderFragment RenderDetailColumns(RejectListDto context) => columns =>
    {
        columns.AddContent(0, Column<RejectListDto, string>("序号", 60, Alignment.Center, false,
            context.OrderNo, v => context.OrderNo = v, () => context.OrderNo,
            item => cell => cell.AddContent(0, DetailList.IndexOf(item.Row) + 1 + (vDetailPagerInfo.PageIndex - 1) * vDetailPagerInfo.PageSize)));
        columns.AddContent(1, Column<RejectListDto, string>("拒收单号", 170, null, false,
            context.OrderNo, v => context.OrderNo = v, () => context.OrderNo,
            DetailSpan<string>("detail-orderno", r => r.OrderNo)));
        columns.AddContent(2, Column<RejectListDto, DateTime>("拒收日期", 100, null, false,
            context.OrderTime, v => context.OrderTime = v, () => context.OrderTime,
            DetailSpan<DateTime>("detail-date", r => r.OrderTime.ToString("yyyy-MM-dd"))));
        columns.AddContent(3, Column<RejectListDto, string>("供货商", 180, null, false,
            context.SupplierName, v => context.SupplierName = v, () => context.SupplierName));
        columns.AddContent(4, Column<RejectListDto, string>("商品编码", 110, null, false,
            context.GoodCode, v => context.GoodCode = v, () => context.GoodCode,
            DetailSpan<string>("detail-goodcode", r => r.GoodCode)));
        columns.AddContent(5, Column<RejectListDto, string>("商品名称", null, null, false,
            context.GoodName, v => context.GoodName = v, () => context.GoodName,
            DetailSpan<string>("detail-goodname", r => r.GoodName)));
        columns.AddContent(6, Column<RejectListDto, string>("规格", 120, null, false,
            context.Spec, v => context.Spec = v, () => context.Spec,
            DetailSpan<string>("detail-spec", r => r.Spec)));
        // The type cell stays empty when GoodTypeName is null or empty, so no empty tag-styled
        // span appears.
        columns.AddContent(7, Column<RejectListDto, string>("商品类型", 100, Alignment.Center, false,
            context.GoodTypeName, v => context.GoodTypeName = v, () => context.GoodTypeName,
            item => cell =>
            {
                if (!string.IsNullOrEmpty(item.Row.GoodTypeName))
                {
                    cell.OpenElement(0, "span");
                    cell.AddAttribute(1, "class", "detail-good-type");
                    cell.AddContent(2, item.Row.GoodTypeName);
                    cell.CloseElement();
                }
            }));
        columns.AddContent(8, Column<RejectListDto, string>("批号", 110, null, false,
            context.BatchNo, v => context.BatchNo = v, () => context.BatchNo,
            DetailSpan<string>("detail-batchno", r => r.BatchNo)));
        // An unset date (default DateTime) shows "-" rather than a year-one date. The expiry
        // column and the export do the same.
        columns.AddContent(9, Column<RejectListDto, DateTime>("生产日期", 100, null, false,
            context.MftDate, v => context.MftDate = v, () => context.MftDate,
            DetailSpan<DateTime>("detail-date", r => r.MftDate != default ? r.MftDate.ToString("yyyy-MM-dd") : "-")));
        columns.AddContent(10, Column<RejectListDto, DateTime>("有效期至", 100, null, false,
            context.UsefulDate, v => context.UsefulDate = v, () => context.UsefulDate,
            DetailSpan<DateTime>("detail-date", r => r.UsefulDate != default ? r.UsefulDate.ToString("yyyy-MM-dd") : "-")));
        columns.AddContent(11, Column<RejectListDto, int>("拒收数量", 90, Alignment.Center, false,
            context.Quantity, v => context.Quantity = v, () => context.Quantity,
            DetailSpan<int>("detail-qty", r => r.Quantity)));
        columns.AddContent(12, Column<RejectListDto, decimal>("单价", 100, Alignment.Right, false,
            context.Price, v => context.Price = v, () => context.Price,
            DetailSpan<decimal>("detail-price", r => "¥" + r.Price.ToString("N2"))));
        columns.AddContent(13, Column<RejectListDto, decimal>("金额", 120, Alignment.Right, false,
            context.TotalAmt, v => context.TotalAmt = v, () => context.TotalAmt,
            DetailSpan<decimal>("detail-amount-big", r => "¥" + r.TotalAmt.ToString("N2"))));
        columns.AddContent(14, Column<RejectListDto, AuditStatus>("审核状态", 100, Alignment.Center, true,
            context.MainAuditStatus, v => context.MainAuditStatus = v, () => context.MainAuditStatus,
            item => AuditStatusTag(item.Row.MainAuditStatus)));
    };

    /// <summary>
    /// Shared column builder. Width and Align are set only when given, and Fixed only when true, so
    /// null or false leaves the column's own defaults in place. The row binding is always set, and
    /// the template is added only when one is supplied.
    /// </summary>
    private RenderFragment Column<TItem, TType>(string text, int? width, Alignment? align, bool isFixed,
        TType field, Action<TType> fieldChanged, Expression<Func<TType>> fieldExpression,
        RenderFragment<TableColumnContext<TItem, TType>>? template = null) => builder =>
    {
        builder.OpenComponent<TableColumn<TItem, TType>>(0);
        builder.AddAttribute(1, "Text", text);
        if (width.HasValue)
            builder.AddAttribute(2, "Width", width.Value);
        if (align.HasValue)
            builder.AddAttribute(3, "Align", align.Value);
        if (isFixed)
            builder.AddAttribute(4, "Fixed", true);
        builder.AddAttribute(5, "Field", field);
        builder.AddAttribute(6, "FieldChanged", EventCallback.Factory.Create(this, fieldChanged));
        builder.AddAttribute(7, "FieldExpression", fieldExpression);
        if (template != null)
            builder.AddAttribute(8, "Template", template);
        builder.CloseComponent();
    };

    /// <summary>
    /// TType exists only to match the column's type. The text delegate returns an object, so
    /// strings, numbers and preformatted dates all go through the same span.
    /// </summary>
    private static RenderFragment<TableColumnContext<RejectListDto, TType>> DetailSpan<TType>(string cssClass, Func<RejectListDto, object?> text) =>
        item => builder =>
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", cssClass);
            builder.AddContent(2, text(item.Row));
            builder.CloseElement();
        };

    /// <summary>
    /// Tag colour and label both come from StatusTagHelper, so the main and detail views show the
    /// same look for the same audit status.
    /// </summary>
    private static RenderFragment AuditStatusTag(AuditStatus status) => builder =>
    {
        builder.OpenComponent<AntDesign.Tag>(0);
        builder.AddAttribute(1, "Color", StatusTagHelper.AuditStatusColor(status));
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(3, StatusTagHelper.AuditStatusText(status))));
        builder.CloseComponent();
    };

    /// <summary>
    /// Passes the pager that belongs to the current view, so page clicks change only that view's
    /// index and size.
    /// </summary>
    private void RenderPaginationContent(RenderTreeBuilder builder)
    {
        if (vViewMode == "main")
            builder.AddContent(0, PaginationFragment(vPagerInfo));
        else
            builder.AddContent(1, PaginationFragment(vDetailPagerInfo));
    }

    /// <summary>
    /// Page index and size are written back into the given pager object, and OnPageChanged then
    /// reloads through BindingDataSource, which reads those values into the query.
    /// </summary>
    private RenderFragment PaginationFragment(AppPagination pager) => builder =>
    {
        builder.OpenComponent<ListPagePagination>(0);
        builder.AddAttribute(1, "Total", pager.Total);
        builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
        builder.AddAttribute(3, "PageIndex", pager.PageIndex);
        builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => pager.PageIndex = v));
        builder.AddAttribute(5, "PageSize", pager.PageSize);
        builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => pager.PageSize = v));
        builder.CloseComponent();
    };

    /// <summary>
    /// Sets the default date range before the first query, so the first load is already filtered by
    /// date.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        await BindingDataSource();
    }

    /// <summary>
    /// Runs one query for the current view. The reject-date range, supplier, order number and audit
    /// filter feed both queries; the goods keyword is added for the detail view only. Results
    /// replace that view's list and total. Any exception is shown as an error toast, and the old
    /// rows stay in place.
    /// </summary>
    private async Task BindingDataSource()
    {
        try
        {
            // Loading is set and a render is forced first, so the spinner overlay appears before
            // the query starts.
            Loading = true;
            await InvokeAsync(StateHasChanged);
            // The short delay lets that render reach the page before the blocking data call
            // starts.
            await Task.Delay(50);
            if (vViewMode == "main")
            {
                var param = ModelCreator.Create<GetRejectMainParam>();
                // A blank or whitespace-only supplier or order number becomes null, so no
                // empty-string filter reaches the query.
                param.SupplierId = string.IsNullOrWhiteSpace(vSupplierId) ? null : vSupplierId;
                param.OrderNo = string.IsNullOrWhiteSpace(vOrderNo) ? null : vOrderNo;
                param.StartTime = vStartTime;
                // The end bound moves to midnight at the start of the day after the picked end
                // date, so records later in the end day are not cut off by its time of day. A null
                // end stays null.
                param.EndTime = vEndTime?.Date.AddDays(1);
                // The "all" choice (-1) is sent as the value 99; any other choice is cast directly
                // to AuditStatus.
                param.AuditStatus = (AuditStatus)(vAuditFilter == -1 ? 99 : vAuditFilter);
                param.PagerInfo = new PagerInfo { PageIndex = vPagerInfo.PageIndex, PageSize = vPagerInfo.PageSize };
                // The data call runs on a thread-pool thread so the UI thread is not blocked while
                // it waits.
                var result = await Task.Run(() => TradeRejectDal.GetRejectMainList(param));
                // A null result is treated as an empty page: no rows and a total of 0.
                OrdMainList = result?.Values ?? new List<RejectMainDto>();
                vPagerInfo.Total = (int)(result?.TotalCount ?? 0);
                // Returns early so the detail query below runs only in detail view; the finally
                // block still clears Loading.
                return;
            }
            var detailParam = ModelCreator.Create<BaseGetOrderDetailParam>();
            detailParam.SupplierId = string.IsNullOrWhiteSpace(vSupplierId) ? null : vSupplierId;
            detailParam.OrderNo = string.IsNullOrWhiteSpace(vOrderNo) ? null : vOrderNo;
            // The detail query sends an empty string rather than null when no keyword is set.
            detailParam.Keyword = vGoodsKeyword ?? "";
            detailParam.StartTime = vStartTime;
            detailParam.EndTime = vEndTime?.Date.AddDays(1);
            detailParam.AuditStatus = (AuditStatus)(vAuditFilter == -1 ? 99 : vAuditFilter);
            detailParam.PagerInfo = new PagerInfo { PageIndex = vDetailPagerInfo.PageIndex, PageSize = vDetailPagerInfo.PageSize };
            var detailResult = await Task.Run(() => TradeRejectDal.GetRejectDetailList(detailParam));
            DetailList = detailResult?.Values ?? new List<RejectListDto>();
            vDetailPagerInfo.Total = (int)(detailResult?.TotalCount ?? 0);
        }
        catch (Exception ex)
        {
            await MessageService.Error($"加载失败: {ex.Message}");
        }finally
        {
            // Loading is cleared on every path. The re-render after the calling handler or
            // lifecycle method completes hides the overlay and shows the new rows.
            Loading = false;
        }
    }

    /// <summary>
    /// New criteria restart both views at page 1, so the query never asks for a page past the new,
    /// possibly smaller, total.
    /// </summary>
    private async Task OnSearchClick()
    {
        vPagerInfo.PageIndex = 1;
        vDetailPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// Restores every filter to its initial value, including the default date range, and reloads
    /// page 1. The current view and the advanced-area toggle are left as they are.
    /// </summary>
    private async Task OnResetClick()
    {
        vSupplierId = "";
        vOrderNo = "";
        vGoodsKeyword = "";
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        vAuditFilter = -1;
        vPagerInfo.PageIndex = 1;
        vDetailPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task OnViewModeChanged(string mode)
    {
        // vViewMode must change before loading, because BindingDataSource picks the query from it.
        // Only the pager of the view being opened goes back to page 1.
        vViewMode = mode;
        if (mode == "main")
        {
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
            return;
        }
        vDetailPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// Opens the editor with no order number. Passing false for forceLoad keeps this a client-side
    /// route change.
    /// </summary>
    private void OnAddClick()
    {
        NavigationManager.NavigateTo("/management/purchase-reject/edit", false);
    }

    private void OnEditClick(RejectMainDto item)
    {
        // The editor is addressed by order number in the path.
        NavigationManager.NavigateTo($"/management/purchase-reject/edit/{item.OrderNo}", false);
    }

    private void OnDetailClick(RejectMainDto item)
    {
        // Same editor path with readonly=1 in the query string, used for orders no longer pending.
        NavigationManager.NavigateTo($"/management/purchase-reject/edit/{item.OrderNo}?readonly=1", false);
    }

    /// <summary>
    /// Exports what is loaded in the current view to an .xlsx file in the temp folder, then streams
    /// that file to the browser. An empty list stops with a warning, and any failure along the way
    /// shows an error toast.
    /// </summary>
    private async Task OnExportClick()
    {
        try
        {
            // The view is read once here, so the background work below uses the same choice even
            // if the tab changes meanwhile.
            var exportDetail = vViewMode == "detail";
            // The empty check also protects the data.First() call below, which would throw on an
            // empty list.
            if ((exportDetail ? DetailList.Count : OrdMainList.Count) == 0)
            {
                await MessageService.Warning("当前列表无数据可导出");
                return;
            }
            var exportPath = await Task.Run(() =>
            {
                // The export covers only the rows already loaded for the current page of the current
                // view, not every matching row. The anonymous property names become the column headers.
                var data = exportDetail
                    ? DetailList.Select(x => (object)new
                    {
                        拒收单号 = x.OrderNo,
                        拒收日期 = x.OrderTime.ToString("yyyy-MM-dd"),
                        供货商 = x.SupplierName,
                        商品编码 = x.GoodCode,
                        商品名称 = x.GoodName,
                        规格 = x.Spec,
                        商品类型 = x.GoodTypeName,
                        批号 = x.BatchNo,
                        生产日期 = x.MftDate != default ? x.MftDate.ToString("yyyy-MM-dd") : "-",
                        有效期至 = x.UsefulDate != default ? x.UsefulDate.ToString("yyyy-MM-dd") : "-",
                        拒收数量 = x.Quantity,
                        单价 = x.Price,
                        金额 = x.TotalAmt,
                        审核状态 = StatusTagHelper.AuditStatusText(x.MainAuditStatus)
                    }).ToList()
                    : OrdMainList.Select(x => (object)new
                {
                    采购拒收单号 = x.OrderNo,
                    拒收日期 = x.OrderTime.ToString("yyyy-MM-dd"),
                    供应商 = x.SupplierName,
                    采购员 = x.PurchaserName,
                    经手人 = x.TakeoverName,
                    总金额 = x.TotalAmt,
                    审核状态 = StatusTagHelper.AuditStatusText(x.AuditStatus),
                    来源采购单号 = x.PurchaseOrderNo,
                    审核意见 = x.AuditRemark,
                    备注 = x.Remark
                }).ToList();

                // The file name carries a timestamp to the second, so exports made in different
                // seconds get different files.
                var filePath = Path.Combine(Path.GetTempPath(), $"采购拒收_{DateTime.Now:yyyyMMddHHmmss}.xlsx");
                using var wb = new XLWorkbook();
                var ws = wb.Worksheets.Add("采购拒收");

                // All rows share one anonymous type, so the first row's properties give both the
                // header names and the column order for every row.
                var props = data.First().GetType().GetProperties();
                for (var c = 0; c < props.Length; c++)
                    ws.Cell(1, c + 1).Value = props[c].Name;

                // Data rows start at worksheet row 2 beneath the header. Every value is written as
                // its ToString text, so amounts and quantities land as text, and a null property
                // gives a null string.
                for (var r = 0; r < data.Count; r++)
                    for (var c = 0; c < props.Length; c++)
                        ws.Cell(r + 2, c + 1).Value = props[c].GetValue(data[r])?.ToString();

                wb.SaveAs(filePath);
                return filePath;
            });
            // The file is opened only after the background save has returned its path, and the
            // stream is disposed once the download call finishes.
            await using (var stream = File.OpenRead(exportPath))
            {
                await Download.DownloadFromStreamAsync(Path.GetFileName(exportPath), stream);
            }
            // This is reached only after the background save and the download have finished
            // without throwing.
            await MessageService.Success("导出成功");
        }
        catch (Exception ex)
        {
            await MessageService.Error($"导出失败: {ex.Message}");
        }
    }

    /// <summary>
    /// Order numbers of the selected main-table rows, skipping rows whose number is null or blank.
    /// </summary>
    private List<string> GetSelectedOrderNos()
    {
        return SelectedRows
            .Where(r => !string.IsNullOrWhiteSpace(r.OrderNo))
            .Select(r => r.OrderNo)
            .ToList();
    }

    /// <summary>
    /// Requires at least one selected order. The print URL is built from the reject print module
    /// and the order numbers, and showing the overlay loads it. Exceptions from building the URL
    /// are shown as an error toast.
    /// </summary>
    private async Task OnPrint()
    {
        try
        {
            var orderNos = GetSelectedOrderNos();
            if (orderNos.Count == 0)
            {
                await MessageService.Warning("请先选择要打印的拒收单");
                return;
            }
            PrintOverlayUrl = DocPrintOverlay.BuildUrl(
                ConstDefinition.PrintTemplateModuleReject,
                orderNos);
            ShowPrintOverlay = true;
        }
        catch (Exception ex)
        {
            await MessageService.Error($"打印失败: {ex.Message}");
        }
    }

    /// <summary>
    /// Opens the template drawer. It is hidden again through the drawer's OnClose callback set in
    /// BuildRenderTree.
    /// </summary>
    private void OnPrintSettings()
    {
        ShowTplDrawer = true;
    }

    /// <summary>
    /// Only hides the overlay; PrintOverlayUrl keeps its value until the next OnPrint replaces it.
    /// </summary>
    private void OnPrintOverlayClose()
    {
        ShowPrintOverlay = false;
    }

}
