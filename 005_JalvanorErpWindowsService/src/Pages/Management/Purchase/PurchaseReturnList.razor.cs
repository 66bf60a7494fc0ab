/*
 * Renders the purchase-return list page by building the Blazor render tree by hand, mixing
 * AntDesign inputs, radios, buttons and tags with a BootstrapBlazor table. A tab switches between
 * a header grid of RtnoutMainDto rows and a line-level grid of RtnoutListDto rows.
 * BindingDataSource fills both grids: it reads the shared filter fields, runs the matching
 * TradeRtnoutDal query on a worker thread, and stores the rows and total count in that mode's own
 * pager. Search, reset, tab and pager events all end in BindingDataSource, and the first three
 * reset the page index beforehand. Header rows can be opened for editing or read-only viewing,
 * selected header rows feed the print overlay, and the loaded header rows can be exported to
 * Excel.
 */
using AntDesign;
using BootstrapBlazor.Components;
using ClosedXML.Excel;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq.Expressions;
using System.Reflection;
using Alignment = BootstrapBlazor.Components.Alignment;
using ScrollMode = BootstrapBlazor.Components.ScrollMode;
using DateRangePicker = Jalvanor.Erp.Windows.Service.Shared.Components.DateRangePicker;
namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase;

/// <summary>
/// The edit page that this list navigates to sits under the same path prefix, followed by /edit.
/// </summary>
[Route("/management/purchase-return")]
public class PurchaseReturnList:ComponentBase
{
    /// <summary>
    /// Supplies the default date range, which is used both at first load and on reset.
    /// </summary>
    [Inject]
    private DateInitService DateInit { get; set; } = null!;

    [Inject]
    private ICurrentUser CurrentUser { get; set; } = null!;

    [Inject]
    private ModelCreatorService ModelCreator { get; set; } = null!;

    [Inject]
        private ModalService ModalService { get; set; } = null!;

    /// <summary>
    /// Runs the header and detail queries, which BindingDataSource calls through Task.Run.
    /// </summary>
    [Inject]
    private TradeRtnoutDal TradeRtnoutDal { get; set; } = null!;

    [Inject]
    private AppMessageService MessageService { get; set; } = null!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    /// <summary>
    /// Streams the exported Excel file to the browser.
    /// </summary>
    [Inject]
    private DownloadService Download { get; set; } = null!;

    /// <summary>
    /// Bound to the DocPrintOverlay's Visible attribute. OnPrint sets it after it builds
    /// PrintOverlayUrl, and OnPrintOverlayClose clears it.
    /// </summary>
    private bool ShowPrintOverlay;

    /// <summary>
    /// Set by OnPrint from the selected order numbers. Closing the overlay does not clear it; the
    /// next print overwrites it.
    /// </summary>
    private string PrintOverlayUrl = string.Empty;

    /// <summary>
    /// Bound to the template drawer's Visible attribute. OnPrintSettings opens the drawer, and the
    /// drawer's OnClose lambda in BuildRenderTree closes it.
    /// </summary>
    private bool ShowTplDrawer;

    /// <summary>
    /// Kept in sync only by the header table's SelectedRowsChanged callback, so detail-mode rows
    /// never land here. GetSelectedOrderNos reads it for printing.
    /// </summary>
    private List<RtnoutMainDto> SelectedRows = [];

    /// <summary>
    /// Filled by the reference capture in BuildRenderTree. It is null until the first render
    /// completes, which is why OnViewTraceCodesClick checks it first.
    /// </summary>
    private OrderLineTraceCodeDrawer? UcTraceCodeDrawer;

    /// <summary>
    /// Toggled by ListPageLayout's selection-mode callback. It drives IsMultipleSelect on the
    /// header table only.
    /// </summary>
    private bool vMultiSelect = false;
    private string vSupplierId = "";
    private string vOrderNo = "";
    private string vGoodsKeyword = "";
    /// <summary>
    /// A value of -1 means no audit filter. The values 0, 1 and 2 match the radio options and are
    /// cast to AuditStatus when a query is built.
    /// </summary>
    private int vAuditFilter = -1;
    /// <summary>
    /// Either "main" or "detail". The table, pagination and data-loading branches all treat any
    /// value other than "main" as detail.
    /// </summary>
    private string vViewMode = "main";

    /// <summary>
    /// Set by the reference capture at the end of BuildMainTable.
    /// </summary>
    private BootstrapBlazor.Components.Table<RtnoutMainDto>? UcMainGrid;

    private List<RtnoutMainDto> OrdMainList = [];
    private List<RtnoutListDto> DetailList = [];

    /// <summary>
    /// The two modes keep separate pagers, so each grid keeps its own page size and total when tabs
    /// switch. Both start on page 1 with the default list size.
    /// </summary>
    private AppPagination vPagerInfo = new() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, Total = 0 };
    private AppPagination vDetailPagerInfo = new() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, Total = 0 };

    /// <summary>
    /// Nullable date-range bounds. They receive defaults in OnInitializedAsync and OnResetClick,
    /// and the picker's Changed callbacks update them.
    /// </summary>
    private DateTime? vStartTime;
    private DateTime? vEndTime;
    /// <summary>
    /// Only adds or removes a CSS class on the toggle and on the expandable audit row.
    /// </summary>
    private bool vShowAdvanced = false;

    /// <summary>
    /// Renders the framed page plus three siblings outside the frame: the print overlay, the
    /// template drawer and the trace-code drawer. Sequence numbers are fixed literals so the
    /// renderer's diff can match frames from one render to the next.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)BuildFrameContent);
        builder.CloseComponent();

        builder.OpenComponent<DocPrintOverlay>(2);
        builder.AddAttribute(3, "Visible", (object)ShowPrintOverlay);
        builder.AddAttribute(4, "Url", PrintOverlayUrl);
        // Only hides the overlay; PrintOverlayUrl keeps its last value.
        builder.AddAttribute(5, "OnClose", EventCallback.Factory.Create(this, OnPrintOverlayClose));
        builder.CloseComponent();

        builder.OpenComponent<DocumentTemplateDrawer>(6);
        builder.AddAttribute(7, "Module", ConstDefinition.PrintTemplateModuleRtnout);
        builder.AddAttribute(8, "Visible", (object)ShowTplDrawer);
        builder.AddAttribute(9, "OnClose", EventCallback.Factory.Create(this, () => { ShowTplDrawer = false; }));
        builder.CloseComponent();

        builder.OpenComponent<OrderLineTraceCodeDrawer>(10);
        // Stores the drawer instance so detail rows can call ShowAsync on it later.
        builder.AddComponentReferenceCapture(11, component => UcTraceCodeDrawer = (OrderLineTraceCodeDrawer)component);
        builder.CloseComponent();
    }

    /// <summary>
    /// Draws the title bar with the view-mode tabs, then passes four method groups to
    /// ListPageLayout as its search, button, table and pagination slots.
    /// </summary>
    private void BuildFrameContent(RenderTreeBuilder frame)
    {
        frame.OpenElement(0, "div");
        frame.AddAttribute(1, "class", "list-page-title-bar");
        frame.AddMarkupContent(2, "<div class=\"page-title\">采购退货</div>");
        frame.OpenComponent<ListViewModeTabs>(3);
        frame.AddAttribute(4, "Value", vViewMode);
        // A tab change goes through OnViewModeChanged, which resets that mode's page and reloads.
        frame.AddAttribute(5, "OnTabChanged", EventCallback.Factory.Create<string>(this, OnViewModeChanged));
        frame.CloseComponent();
        frame.CloseElement();

        frame.OpenComponent<ListPageLayout>(6);
        frame.AddAttribute(7, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, (bool v) => { vMultiSelect = v; }));
        frame.AddAttribute(8, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
        frame.AddAttribute(9, "OnPrintSettings", EventCallback.Factory.Create(this, OnPrintSettings));
        frame.AddAttribute(10, "SearchContent", (RenderFragment)BuildSearchContent);
        frame.AddAttribute(11, "ButtonContent", (RenderFragment)BuildButtonContent);
        frame.AddAttribute(12, "TableContent", (RenderFragment)BuildTableContent);
        frame.AddAttribute(13, "PaginationContent", (RenderFragment)BuildPaginationContent);
        frame.CloseComponent();
    }

    /// <summary>
    /// Lays out the filters: date range, supplier, order number, a goods keyword box shown only in
    /// detail mode, and an inline audit radio group. The search, reset and expand actions follow,
    /// then a second copy of the audit radios in the expandable row. Both radio copies bind to the
    /// same vAuditFilter; CSS classes decide which one is visible.
    /// </summary>
    private void BuildSearchContent(RenderTreeBuilder search)
    {
        search.OpenElement(0, "div");
        search.AddAttribute(1, "class", "search-area");
        search.OpenElement(2, "div");
        search.AddAttribute(3, "class", "search-row");
        search.OpenElement(4, "div");
        search.AddAttribute(5, "class", "search-conditions");

        search.OpenElement(6, "div");
        search.AddAttribute(7, "class", "search-label");
        search.AddMarkupContent(8, "<span>退货日期：</span>");
        search.OpenComponent<DateRangePicker>(9);
        // Changing the range runs OnSearchClick, which resets to page 1 and reloads. The
        // Start/EndValueChanged callbacks update the fields themselves.
        search.AddAttribute(10, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
        search.AddAttribute(11, "StartValue", (object?)vStartTime);
        search.AddAttribute(12, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? value) => { vStartTime = value; }));
        search.AddAttribute(13, "EndValue", (object?)vEndTime);
        search.AddAttribute(14, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? value) => { vEndTime = value; }));
        search.CloseComponent();
        search.CloseElement();

        search.OpenElement(15, "div");
        search.AddAttribute(16, "class", "search-label");
        search.AddMarkupContent(17, "<span>供货商：</span>");
        search.OpenComponent<SupplierSelect>(18);
        search.AddAttribute(19, "Title", "选择供货商");
        search.AddAttribute(20, "Value", vSupplierId);
        search.AddAttribute(21, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { vSupplierId = value; }));
        search.CloseComponent();
        search.CloseElement();

        search.OpenElement(22, "div");
        search.AddAttribute(23, "style", "max-width:200px; min-width:100px; flex:1;");
        search.OpenComponent<AntDesign.Input<string>>(24);
        search.AddAttribute(25, "Placeholder", "退货单号");
        // Pressing Enter in the order-number box runs the same search as the Query button.
        search.AddAttribute(26, "OnPressEnter", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchClick));
        search.AddAttribute(27, "Value", vOrderNo);
        search.AddAttribute(28, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { vOrderNo = value; }));
        // AntDesign inputs take a ValueExpression alongside Value and ValueChanged, mirroring what
        // @bind would generate.
        search.AddAttribute(29, "ValueExpression", (Expression<Func<string>>)(() => vOrderNo));
        search.CloseComponent();
        search.CloseElement();

        // The keyword box exists only in detail mode, matching BindingDataSource, which sends
        // vGoodsKeyword only with the detail query. Its sequence numbers 30–37 are reserved even
        // when the box is skipped, so nothing else shifts.
        if (vViewMode == "detail")
        {
            search.OpenElement(30, "div");
            search.AddAttribute(31, "style", "max-width:220px; min-width:140px; flex:1;");
            search.OpenComponent<AntDesign.Input<string>>(32);
            search.AddAttribute(33, "Placeholder", "商品名称/条码/批号");
            search.AddAttribute(34, "OnPressEnter", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchClick));
            search.AddAttribute(35, "Value", vGoodsKeyword);
            search.AddAttribute(36, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { vGoodsKeyword = value; }));
            search.AddAttribute(37, "ValueExpression", (Expression<Func<string>>)(() => vGoodsKeyword));
            search.CloseComponent();
            search.CloseElement();
        }

        // The inline audit group closes, together with the search-conditions div.
        search.OpenElement(38, "div");
        search.AddAttribute(39, "class", "search-audit-inline");
        search.AddMarkupContent(40, "<div class=\"search-label\"><span>审核状态：</span></div>");
        search.AddContent(41, (RenderFragment)BuildAuditStatusRadioGroup);
        search.CloseElement();
        search.CloseElement();

        search.OpenElement(42, "div");
        search.AddAttribute(43, "class", "search-actions");
        search.OpenComponent<AntDesign.Button>(44);
        search.AddAttribute(45, "Type", "primary");
        search.AddAttribute(46, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        search.AddAttribute(47, "ChildContent", (RenderFragment)(text => text.AddContent(0, "查询")));
        search.CloseComponent();
        search.OpenComponent<AntDesign.Button>(48);
        search.AddAttribute(49, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
        search.AddAttribute(50, "ChildContent", (RenderFragment)(text => text.AddContent(0, "重置")));
        search.CloseComponent();
        search.OpenElement(51, "span");
        // The class becomes "search-expand-toggle expanded" when open and ends in a trailing space
        // when closed.
        search.AddAttribute(52, "class", "search-expand-toggle " + (vShowAdvanced ? "expanded" : ""));
        // Only flips the flag; the re-render that follows the callback updates both class strings.
        search.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { vShowAdvanced = !vShowAdvanced; }));
        search.AddContent(54, "更多查询条件");
        search.OpenComponent<AntDesign.Icon>(55);
        search.AddAttribute(56, "Type", "down");
        search.CloseComponent();
        search.CloseElement();
        search.CloseElement();
        search.CloseElement();

        // The second audit radio group lives in this expandable row, shown according to the "show"
        // class.
        search.OpenElement(57, "div");
        search.AddAttribute(58, "class", "search-audit-expand " + (vShowAdvanced ? "show" : ""));
        search.AddMarkupContent(59, "<div class=\"search-label\"><span>审核状态：</span></div>");
        search.AddContent(60, (RenderFragment)BuildAuditStatusRadioGroup);
        search.CloseElement();
        search.CloseElement();
    }

    /// <summary>
    /// OnChange reloads from page 1 and discards the value it receives. The selected value reaches
    /// vAuditFilter through ValueChanged.
    /// </summary>
    private void BuildAuditStatusRadioGroup(RenderTreeBuilder group)
    {
        group.OpenComponent<AntDesign.RadioGroup<int>>(0);
        group.AddAttribute(1, "ButtonStyle", AntDesign.RadioButtonStyle.Solid);
        group.AddAttribute(2, "Class", "audit-status-radio");
        group.AddAttribute(3, "OnChange", EventCallback.Factory.Create<int>(this, async (int _) => await OnSearchClick()));
        group.AddAttribute(4, "Value", (object)vAuditFilter);
        group.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => { vAuditFilter = value; }));
        group.AddAttribute(6, "ValueExpression", (Expression<Func<int>>)(() => vAuditFilter));
        group.AddAttribute(7, "ChildContent", (RenderFragment)(radios =>
        {
            // Sequence numbers are spaced by 10 because AddAuditRadio uses four consecutive
            // numbers for each radio. The values -1, 0, 1 and 2 are what vAuditFilter holds.
            AddAuditRadio(radios, 0, -1, "全部");
            AddAuditRadio(radios, 10, 0, "待审核");
            AddAuditRadio(radios, 20, 1, "已审核");
            AddAuditRadio(radios, 30, 2, "审核拒绝");
        }));
        group.CloseComponent();
    }

    /// <summary>
    /// Uses sequence through sequence+3 for one radio, so callers must space their starting numbers
    /// at least four apart.
    /// </summary>
    private static void AddAuditRadio(RenderTreeBuilder radios, int sequence, int value, string text)
    {
        radios.OpenComponent<AntDesign.Radio<int>>(sequence);
        radios.AddAttribute(sequence + 1, "RadioButton", (object)true);
        radios.AddAttribute(sequence + 2, "Value", (object)value);
        radios.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(label => label.AddContent(0, text)));
        radios.CloseComponent();
    }

    /// <summary>
    /// Renders the Add and Export buttons. Each is wrapped in a PermView keyed by an action name.
    /// </summary>
    private void BuildButtonContent(RenderTreeBuilder buttons)
    {
        buttons.OpenElement(0, "div");
        buttons.AddAttribute(1, "class", "flex justify-start gap-2");

        buttons.OpenComponent<PermView>(2);
        buttons.AddAttribute(3, "Action", "Add");
        buttons.AddAttribute(4, "ChildContent", (RenderFragment)(perm =>
        {
            perm.OpenComponent<AntDesign.Button>(0);
            perm.AddAttribute(1, "Type", "primary");
            perm.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
            perm.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<AntDesign.Icon>(0);
                content.AddAttribute(1, "Type", "plus");
                content.CloseComponent();
                content.AddContent(2, "新增退货单");
            }));
            perm.CloseComponent();
        }));
        buttons.CloseComponent();

        buttons.OpenComponent<PermView>(5);
        buttons.AddAttribute(6, "Action", "Export");
        buttons.AddAttribute(7, "ChildContent", (RenderFragment)(perm =>
        {
            perm.OpenComponent<AntDesign.Button>(0);
            perm.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnExportClick));
            perm.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<AntDesign.Icon>(0);
                content.AddAttribute(1, "Type", "download");
                content.CloseComponent();
                content.AddContent(2, "导出Excel");
            }));
            perm.CloseComponent();
        }));
        buttons.CloseComponent();

        buttons.CloseElement();
    }

    /// <summary>
    /// Picks the grid by view mode, then adds the loading overlay markup while Loading is true. Its
    /// sequence number 200 stays clear of the header table's 0–20 and the detail table's 100–116.
    /// </summary>
    private void BuildTableContent(RenderTreeBuilder table)
    {
        if (vViewMode == "main")
        {
            BuildMainTable(table);
        }
        else
        {
            BuildDetailTable(table);
        }

        if (Loading)
        {
            table.AddMarkupContent(200, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
        }
    }

    /// <summary>
    /// Renders the header grid with virtual scrolling at a fixed 600px height and 42px rows. The
    /// table's own paging is turned off because ListPagePagination pages through the server query.
    /// </summary>
    private void BuildMainTable(RenderTreeBuilder table)
    {
        table.OpenComponent<BootstrapBlazor.Components.Table<RtnoutMainDto>>(0);
        table.AddAttribute(1, "ColumnMinWidth", (object)200);
        table.AddAttribute(2, "Items", OrdMainList);
        table.AddAttribute(3, "IsSort", "false");
        table.AddAttribute(4, "IsBordered", (object)true);
        table.AddAttribute(5, "ShowEmpty", (object)true);
        table.AddAttribute(6, "EmptyText", "未查询到相关数据");
        table.AddAttribute(7, "IsMultipleSelect", (object)vMultiSelect);
        table.AddAttribute(8, "ShowToolbar", (object)false);
        table.AddAttribute(9, "ShowSearch", (object)false);
        table.AddAttribute(10, "ShowExtendButtons", (object)false);
        table.AddAttribute(11, "ShowDefaultButtons", (object)false);
        table.AddAttribute(12, "IsPagination", (object)false);
        table.AddAttribute(13, "ClickToSelect", (object)true);
        table.AddAttribute(14, "ScrollMode", ScrollMode.Virtual);
        table.AddAttribute(15, "Height", (object)600);
        table.AddAttribute(16, "RowHeight", (object)42f);
        // SelectedRows and SelectedRowsChanged form a two-way binding, so the list that OnPrint
        // reads follows the checkboxes.
        table.AddAttribute(17, "SelectedRows", SelectedRows);
        table.AddAttribute(18, "SelectedRowsChanged", EventCallback.Factory.Create<List<RtnoutMainDto>>(this, (List<RtnoutMainDto> rows) => { SelectedRows = rows; }));
        // The column fragment receives one row as context. AddColumn binds Field, FieldChanged and
        // FieldExpression to that row's property.
        table.AddAttribute(19, "TableColumns", (RenderFragment<RtnoutMainDto>)(context => columns =>
        {
            // The row number is the row's position in the current page plus the page offset. For
            // example, on page 3 with size 20, the row at index 4 shows 4 + 1 + 2 × 20 = 45.
            AddColumn<RtnoutMainDto, Guid>(columns, 0, "序号", 60, Alignment.Center,
                context.Id, value => context.Id = value, () => context.Id,
                item => cell => cell.AddContent(0, OrdMainList.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize));
            // Column sequence numbers step by 10 because AddColumn can use sequence through
            // sequence+8.
            AddColumn<RtnoutMainDto, string>(columns, 10, "退货单号", 180, null,
                context.OrderNo, value => context.OrderNo = value, () => context.OrderNo);
            AddColumn<RtnoutMainDto, DateTime>(columns, 20, "退货时间", 110, null,
                context.OrderTime, value => context.OrderTime = value, () => context.OrderTime,
                item => cell => cell.AddContent(0, item.Row.OrderTime.ToString("yyyy-MM-dd")));
            // A null width means AddColumn adds no Width attribute for this column.
            AddColumn<RtnoutMainDto, string>(columns, 30, "供货商", null, null,
                context.SupplierName, value => context.SupplierName = value, () => context.SupplierName);
            AddColumn<RtnoutMainDto, string>(columns, 40, "采购员", 90, null,
                context.PurchaserName, value => context.PurchaserName = value, () => context.PurchaserName);
            AddColumn<RtnoutMainDto, string>(columns, 50, "经手人", 90, null,
                context.TakeoverName, value => context.TakeoverName = value, () => context.TakeoverName);
            // Formats as "¥" followed by N2 in the current culture, so 1234.5 shows as ¥1,234.50
            // under a comma group separator.
            AddColumn<RtnoutMainDto, decimal>(columns, 60, "总金额", 120, Alignment.Right,
                context.TotalAmt, value => context.TotalAmt = value, () => context.TotalAmt,
                item => cell =>
                {
                    cell.AddMarkupContent(0, "¥");
                    cell.AddContent(1, item.Row.TotalAmt.ToString("N2"));
                });
            // Tag color and text come from StatusTagHelper through AddAuditTag.
            AddColumn<RtnoutMainDto, AuditStatus>(columns, 70, "审核状态", 100, Alignment.Center,
                context.AuditStatus, value => context.AuditStatus = value, () => context.AuditStatus,
                item => cell => AddAuditTag(cell, item.Row.AuditStatus));
            AddColumn<RtnoutMainDto, string>(columns, 80, "来源入库单", 150, null,
                context.BuyinOrderNo, value => context.BuyinOrderNo = value, () => context.BuyinOrderNo);
            AddColumn<RtnoutMainDto, string>(columns, 90, "复核员", 90, null,
                context.RePsnName, value => context.RePsnName = value, () => context.RePsnName);
            AddColumn<RtnoutMainDto, string>(columns, 100, "审核意见", 150, null,
                context.AuditRemark, value => context.AuditRemark = value, () => context.AuditRemark);
            AddColumn<RtnoutMainDto, string>(columns, 110, "备注", 200, null,
                context.Remark, value => context.Remark = value, () => context.Remark);
            // The action column is bound to Id, but its template renders the edit or detail link
            // instead. It is pinned as a fixed column.
            AddColumn<RtnoutMainDto, Guid>(columns, 120, "操作", 80, null,
                context.Id, value => context.Id = value, () => context.Id,
                item => cell => BuildMainActions(cell, item.Row), isFixed: true);
        }));
        table.AddComponentReferenceCapture(20, component => UcMainGrid = (BootstrapBlazor.Components.Table<RtnoutMainDto>)component);
        table.CloseComponent();
    }

    /// <summary>
    /// Pending rows get an Edit link wrapped in a PermView, and every other status gets a Detail
    /// link that opens the same edit page read-only. Each branch uses its own sequence numbers, 2–4
    /// and 5–8.
    /// </summary>
    private void BuildMainActions(RenderTreeBuilder cell, RtnoutMainDto row)
    {
        bool isPending = row.AuditStatus == AuditStatus.Pending;
        cell.OpenElement(0, "div");
        cell.AddAttribute(1, "class", "action-btns");
        if (isPending)
        {
            cell.OpenComponent<PermView>(2);
            cell.AddAttribute(3, "Action", "Edit");
            cell.AddAttribute(4, "ChildContent", (RenderFragment)(link =>
            {
                link.OpenElement(0, "a");
                link.AddAttribute(1, "class", "btn-action-edit");
                link.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(row)));
                link.AddContent(3, "编辑");
                link.CloseElement();
            }));
            cell.CloseComponent();
        }
        else
        {
            cell.OpenElement(5, "a");
            cell.AddAttribute(6, "class", "btn-action-detail");
            cell.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDetailClick(row)));
            cell.AddContent(8, "详情");
            cell.CloseElement();
        }
        cell.CloseElement();
    }

    /// <summary>
    /// Renders the line-level grid, with sequence numbers starting at 100 so it never shares frames
    /// with the header table. It has no selection binding, so printing works only from the header
    /// view.
    /// </summary>
    private void BuildDetailTable(RenderTreeBuilder table)
    {
        table.OpenComponent<BootstrapBlazor.Components.Table<RtnoutListDto>>(100);
        table.AddAttribute(101, "Items", DetailList);
        table.AddAttribute(102, "IsSort", "false");
        table.AddAttribute(103, "Height", (object)600);
        table.AddAttribute(104, "IsBordered", (object)true);
        table.AddAttribute(105, "ShowEmpty", (object)true);
        table.AddAttribute(106, "EmptyText", "未查询到相关数据");
        table.AddAttribute(107, "IsMultipleSelect", (object)false);
        table.AddAttribute(108, "ShowToolbar", (object)false);
        table.AddAttribute(109, "ShowSearch", (object)false);
        table.AddAttribute(110, "ShowExtendButtons", (object)false);
        table.AddAttribute(111, "ShowDefaultButtons", (object)false);
        table.AddAttribute(112, "IsPagination", (object)false);
        table.AddAttribute(113, "ClickToSelect", (object)false);
        table.AddAttribute(114, "ScrollMode", ScrollMode.Virtual);
        table.AddAttribute(115, "RowHeight", (object)42f);
        table.AddAttribute(116, "TableColumns", (RenderFragment<RtnoutListDto>)(context => columns =>
        {
            // Field is bound to OrderNo, but the template shows a computed row number using
            // vDetailPagerInfo's page offset, worked out the same way as in the header grid.
            AddColumn<RtnoutListDto, string>(columns, 0, "序号", 60, Alignment.Center,
                context.OrderNo, value => context.OrderNo = value, () => context.OrderNo,
                item => cell => cell.AddContent(0, DetailList.IndexOf(item.Row) + 1 + (vDetailPagerInfo.PageIndex - 1) * vDetailPagerInfo.PageSize));
            AddColumn<RtnoutListDto, string>(columns, 10, "退货单号", 170, null,
                context.OrderNo, value => context.OrderNo = value, () => context.OrderNo,
                DetailSpan<string>("detail-orderno", row => row.OrderNo));
            AddColumn<RtnoutListDto, DateTime>(columns, 20, "退货日期", 100, null,
                context.OrderTime, value => context.OrderTime = value, () => context.OrderTime,
                DetailSpan<DateTime>("detail-date", row => row.OrderTime.ToString("yyyy-MM-dd")));
            AddColumn<RtnoutListDto, string>(columns, 30, "供货商", 180, null,
                context.SupplierName, value => context.SupplierName = value, () => context.SupplierName);
            AddColumn<RtnoutListDto, string>(columns, 40, "商品编码", 110, null,
                context.GoodCode, value => context.GoodCode = value, () => context.GoodCode,
                DetailSpan<string>("detail-goodcode", row => row.GoodCode));
            AddColumn<RtnoutListDto, string>(columns, 50, "商品名称", 180, null,
                context.GoodName, value => context.GoodName = value, () => context.GoodName,
                DetailSpan<string>("detail-goodname", row => row.GoodName));
            AddColumn<RtnoutListDto, string>(columns, 60, "规格", 120, null,
                context.Spec, value => context.Spec = value, () => context.Spec,
                DetailSpan<string>("detail-spec", row => row.Spec));
            AddColumn<RtnoutListDto, string>(columns, 70, "商品类型", 100, Alignment.Center,
                context.GoodTypeName, value => context.GoodTypeName = value, () => context.GoodTypeName,
                item => cell =>
                {
                    // An empty type name leaves the cell blank instead of rendering an empty
                    // styled span.
                    if (!string.IsNullOrEmpty(item.Row.GoodTypeName))
                    {
                        cell.OpenElement(0, "span");
                        cell.AddAttribute(1, "class", "detail-good-type");
                        cell.AddContent(2, item.Row.GoodTypeName);
                        cell.CloseElement();
                    }
                });
            AddColumn<RtnoutListDto, string>(columns, 80, "批号", 110, null,
                context.BatchNo, value => context.BatchNo = value, () => context.BatchNo,
                DetailSpan<string>("detail-batchno", row => row.BatchNo));
            AddColumn<RtnoutListDto, DateTime>(columns, 90, "生产日期", 100, null,
                context.MftDate, value => context.MftDate = value, () => context.MftDate,
                DetailSpan<DateTime>("detail-date", row => FormatDate(row.MftDate)));
            AddColumn<RtnoutListDto, DateTime>(columns, 100, "有效期至", 100, null,
                context.UsefulDate, value => context.UsefulDate = value, () => context.UsefulDate,
                DetailSpan<DateTime>("detail-date", row => FormatDate(row.UsefulDate)));
            AddColumn<RtnoutListDto, int>(columns, 110, "退货数量", 90, Alignment.Center,
                context.Quantity, value => context.Quantity = value, () => context.Quantity,
                DetailSpan<int>("detail-qty", row => row.Quantity));
            AddColumn<RtnoutListDto, decimal>(columns, 120, "单价", 100, Alignment.Right,
                context.Price, value => context.Price = value, () => context.Price,
                DetailAmountSpan("detail-price", row => row.Price));
            AddColumn<RtnoutListDto, decimal>(columns, 130, "金额", 120, Alignment.Right,
                context.TotalAmt, value => context.TotalAmt = value, () => context.TotalAmt,
                DetailAmountSpan("detail-amount-big", row => row.TotalAmt));
            // Shows the header's audit status, MainAuditStatus, on every line of that order.
            AddColumn<RtnoutListDto, AuditStatus>(columns, 140, "审核状态", 100, Alignment.Center,
                context.MainAuditStatus, value => context.MainAuditStatus = value, () => context.MainAuditStatus,
                item => cell => AddAuditTag(cell, item.Row.MainAuditStatus));
            // The trace link passes the clicked line to OnViewTraceCodesClick.
            AddColumn<RtnoutListDto, Guid>(columns, 150, "操作", 80, null,
                context.Id, value => context.Id = value, () => context.Id,
                item => cell =>
                {
                    cell.OpenElement(0, "div");
                    cell.AddAttribute(1, "class", "action-btns");
                    cell.OpenElement(2, "a");
                    cell.AddAttribute(3, "class", "btn-action-trace");
                    cell.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnViewTraceCodesClick(item.Row)));
                    cell.AddContent(5, "追溯码");
                    cell.CloseElement();
                    cell.CloseElement();
                }, isFixed: true);
        }));
        table.CloseComponent();
    }

    /// <summary>
    /// Adds one TableColumn and uses up to nine sequence numbers, from sequence to sequence+8.
    /// Optional attributes keep their reserved numbers when they are skipped, so each attribute
    /// always uses the same slot. FieldChanged is created against this component, so it triggers a
    /// re-render here.
    /// </summary>
    private void AddColumn<TItem, TType>(RenderTreeBuilder columns, int sequence, string text, int? width, Alignment? align,
        TType field, Action<TType> fieldChanged, Expression<Func<TType>> fieldExpression,
        RenderFragment<TableColumnContext<TItem, TType>>? template = null, bool isFixed = false)
    {
        columns.OpenComponent<TableColumn<TItem, TType>>(sequence);
        columns.AddAttribute(sequence + 1, "Text", text);
        if (width.HasValue)
        {
            columns.AddAttribute(sequence + 2, "Width", (object)width.Value);
        }
        if (align.HasValue)
        {
            columns.AddAttribute(sequence + 3, "Align", (object)align.Value);
        }
        if (isFixed)
        {
            columns.AddAttribute(sequence + 4, "Fixed", (object)true);
        }
        // Field is passed boxed, so the column's TType must match the property's type exactly.
        columns.AddAttribute(sequence + 5, "Field", (object?)field);
        columns.AddAttribute(sequence + 6, "FieldChanged", EventCallback.Factory.Create<TType>(this, fieldChanged));
        columns.AddAttribute(sequence + 7, "FieldExpression", fieldExpression);
        if (template != null)
        {
            columns.AddAttribute(sequence + 8, "Template", template);
        }
        columns.CloseComponent();
    }

    /// <summary>
    /// TType only selects the column's value type. The content delegate returns object, so it can
    /// pass either a formatted string (the dates) or a raw value such as the int quantity, which
    /// AddContent renders as text.
    /// </summary>
    private static RenderFragment<TableColumnContext<RtnoutListDto, TType>> DetailSpan<TType>(string cssClass, Func<RtnoutListDto, object?> content)
    {
        return item => cell =>
        {
            cell.OpenElement(0, "span");
            cell.AddAttribute(1, "class", cssClass);
            cell.AddContent(2, content(item.Row));
            cell.CloseElement();
        };
    }

    /// <summary>
    /// The same span layout as DetailSpan, with a "¥" prefix and the amount formatted as N2.
    /// </summary>
    private static RenderFragment<TableColumnContext<RtnoutListDto, decimal>> DetailAmountSpan(string cssClass, Func<RtnoutListDto, decimal> amount)
    {
        return item => cell =>
        {
            cell.OpenElement(0, "span");
            cell.AddAttribute(1, "class", cssClass);
            cell.AddMarkupContent(2, "¥");
            cell.AddContent(3, amount(item.Row).ToString("N2"));
            cell.CloseElement();
        };
    }

    /// <summary>
    /// default(DateTime) is 0001-01-01 00:00, which is treated as no date.
    /// </summary>
    private static string FormatDate(DateTime date)
    {
        return date != default ? date.ToString("yyyy-MM-dd") : "-";
    }

    /// <summary>
    /// Renders an AntDesign Tag whose color and label both come from StatusTagHelper for the given
    /// status.
    /// </summary>
    private static void AddAuditTag(RenderTreeBuilder cell, AuditStatus status)
    {
        cell.OpenComponent<AntDesign.Tag>(0);
        cell.AddAttribute(1, "Color", StatusTagHelper.AuditStatusColor(status));
        cell.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, StatusTagHelper.AuditStatusText(status))));
        cell.CloseComponent();
    }

    /// <summary>
    /// Each mode gets its own pager, at sequence 0 and sequence 7. Because the numbers differ,
    /// switching tabs builds a fresh ListPagePagination instead of reusing the other mode's
    /// instance.
    /// </summary>
    private void BuildPaginationContent(RenderTreeBuilder pagination)
    {
        if (vViewMode == "main")
        {
            pagination.OpenComponent<ListPagePagination>(0);
            pagination.AddAttribute(1, "Total", (object)vPagerInfo.Total);
            // OnPageChanged reloads without touching the page index. The new index and size arrive
            // through the Changed callbacks below.
            pagination.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
            pagination.AddAttribute(3, "PageIndex", (object)vPagerInfo.PageIndex);
            pagination.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, (int value) => { vPagerInfo.PageIndex = value; }));
            pagination.AddAttribute(5, "PageSize", (object)vPagerInfo.PageSize);
            pagination.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, (int value) => { vPagerInfo.PageSize = value; }));
            pagination.CloseComponent();
            return;
        }

        // The detail pager mirrors the header one but reads and writes vDetailPagerInfo.
        pagination.OpenComponent<ListPagePagination>(7);
        pagination.AddAttribute(8, "Total", (object)vDetailPagerInfo.Total);
        pagination.AddAttribute(9, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
        pagination.AddAttribute(10, "PageIndex", (object)vDetailPagerInfo.PageIndex);
        pagination.AddAttribute(11, "PageIndexChanged", EventCallback.Factory.Create<int>(this, (int value) => { vDetailPagerInfo.PageIndex = value; }));
        pagination.AddAttribute(12, "PageSize", (object)vDetailPagerInfo.PageSize);
        pagination.AddAttribute(13, "PageSizeChanged", EventCallback.Factory.Create<int>(this, (int value) => { vDetailPagerInfo.PageSize = value; }));
        pagination.CloseComponent();
    }

    /// <summary>
    /// Sets the default date range before the first load, which runs in "main" mode.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        await BindingDataSource();
    }

    /// <summary>
    /// While true, BuildTableContent overlays a spinner on the grid.
    /// </summary>
    private bool Loading = false;

    /// <summary>
    /// Loads one page for the current view mode and replaces that mode's list and total. The other
    /// mode's list is left untouched. On an exception, the user sees an error message and the lists
    /// keep their previous contents.
    /// </summary>
    private async Task BindingDataSource()
    {
        try
        {
            Loading = true;
            // Forces a render so the overlay appears before the query starts; the 50 ms delay
            // gives the browser time to paint it.
            await InvokeAsync(StateHasChanged);
            await Task.Delay(50);
            if (vViewMode == "main")
            {
                var param = ModelCreator.Create<BaseGetOrderMainParam>();
                // A blank supplier or order number is sent as null rather than as an empty string.
                param.SupplierId = string.IsNullOrWhiteSpace(vSupplierId) ? null : vSupplierId;
                param.OrderNo = string.IsNullOrWhiteSpace(vOrderNo) ? null : vOrderNo;
                param.StartTime = vStartTime;
                // Moves the end bound to midnight at the start of the next day, so an end value of
                // 18:30 on some day still covers that whole day.
                param.EndTime = vEndTime?.Date.AddDays(1);
                // Copies the page index and size into a new PagerInfo for the DAL call.
                param.PagerInfo = new PagerInfo { PageIndex = vPagerInfo.PageIndex, PageSize = vPagerInfo.PageSize };

                // With -1 ("all"), AuditStatus is left as ModelCreator created it.
                if (vAuditFilter >= 0)
                {
                    param.AuditStatus = (AuditStatus)vAuditFilter;
                }

                // The DAL call runs on a worker thread so the render thread is not blocked while
                // it waits.
                var result = await Task.Run(() => TradeRtnoutDal.GetRtnoutMainList(param));
                // A null result gives an empty list and a total of 0.
                OrdMainList = result?.Values ?? [];
                vPagerInfo.Total = (int)(result?.TotalCount ?? 0);
            }
            else
            {
                var param = ModelCreator.Create<BaseGetOrderDetailParam>();
                param.SupplierId = string.IsNullOrWhiteSpace(vSupplierId) ? null : vSupplierId;
                param.OrderNo = string.IsNullOrWhiteSpace(vOrderNo) ? null : vOrderNo;
                // A null keyword is sent as an empty string, unlike the supplier and order-number
                // filters, which are sent as null.
                param.Keyword = vGoodsKeyword ?? "";
                param.StartTime = vStartTime;
                param.EndTime = vEndTime?.Date.AddDays(1);
                param.PagerInfo = new PagerInfo { PageIndex = vDetailPagerInfo.PageIndex, PageSize = vDetailPagerInfo.PageSize };

                if (vAuditFilter >= 0)
                {
                    param.AuditStatus = (AuditStatus)vAuditFilter;
                }

                var result = await Task.Run(() => TradeRtnoutDal.GetRtnoutDetailList(param));
                DetailList = result?.Values ?? [];
                vDetailPagerInfo.Total = (int)(result?.TotalCount ?? 0);
            }
        }
        catch (Exception ex)
        {
            await MessageService.Error("加载失败: " + ex.Message);
        }
        finally
        {
            // Clears the flag. The overlay disappears on the render that follows the event handler
            // or OnInitializedAsync.
            Loading = false;
        }
    }

    /// <summary>
    /// Resets both pagers, so the next tab switch also starts on page 1 under the new filters.
    /// </summary>
    private async Task OnSearchClick()
    {
        vPagerInfo.PageIndex = 1;
        vDetailPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// Restores every filter to its initial value, including the default dates and the -1 audit
    /// filter, then reloads from page 1.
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

    /// <summary>
    /// Resets only the page of the mode being switched to, then reloads for that mode.
    /// </summary>
    private async Task OnViewModeChanged(string mode)
    {
        vViewMode = mode;
        if (mode == "main")
        {
            vPagerInfo.PageIndex = 1;
        }
        else
        {
            vDetailPagerInfo.PageIndex = 1;
        }
        await BindingDataSource();
    }

    private void OnAddClick()
    {
        NavigationManager.NavigateTo("/management/purchase-return/edit");
    }

    private void OnEditClick(RtnoutMainDto item)
    {
        // The edit page receives the order number as the last path segment.
        NavigationManager.NavigateTo($"/management/purchase-return/edit/{item.OrderNo}");
    }

    private void OnDetailClick(RtnoutMainDto item)
    {
        // Opens the same edit route with readonly=1 as the query string.
        NavigationManager.NavigateTo($"/management/purchase-return/edit/{item.OrderNo}?readonly=1");
    }

    /// <summary>
    /// Does nothing if the drawer has not been captured yet. Otherwise it passes the line's order,
    /// Id (as a string), goods details, batch and quantity to the drawer.
    /// </summary>
    private async Task OnViewTraceCodesClick(RtnoutListDto item)
    {
        if (UcTraceCodeDrawer == null) return;
        await UcTraceCodeDrawer.ShowAsync(OrderType.Rtnout, item.OrderNo, item.Id.ToString(),
            item.GoodCode, item.GoodName, item.Spec, item.Factory, item.BatchNo, item.Quantity, item.IsChaiLing);
    }

    /// <summary>
    /// Exports OrdMainList, the header rows last loaded, even when the detail view is showing. An
    /// empty list only shows a warning, and any failure shows an error message.
    /// </summary>
    private async Task OnExportClick()
    {
        try
        {
            if (OrdMainList.Count == 0)
            {
                await MessageService.Warning("当前列表无数据可导出");
                return;
            }

            var exportPath = await Task.Run(() =>
            {
                // The anonymous type's property names become the header cells through reflection
                // further down.
                var list = OrdMainList.Select(x => new
                {
                    退货单号 = x.OrderNo,
                    退货日期 = x.OrderTime.ToString("yyyy-MM-dd"),
                    供货商 = x.SupplierName,
                    采购员 = x.PurchaserName,
                    经手人 = x.TakeoverName,
                    总金额 = x.TotalAmt,
                    审核状态 = StatusTagHelper.AuditStatusText(x.AuditStatus),
                    来源入库单 = x.BuyinOrderNo,
                    复核员 = x.RePsnName,
                    审核意见 = x.AuditRemark,
                    备注 = x.Remark
                }).ToList();

                // The file goes to the temp folder with a timestamp to the second in its name.
                var filePath = Path.Combine(
                    Path.GetTempPath(),
                    $"采购退货_{DateTime.Now:yyyyMMddHHmmss}.xlsx"
                );

                using (var wb = new XLWorkbook())
                {
                    var ws = wb.Worksheets.Add("采购退货");
                    // Columns come from the first element's properties; the Count check above
                    // guarantees the list is not empty.
                    var props = list.First().GetType().GetProperties();

                    for (int i = 0; i < props.Length; i++)
                    {
                        // Row 1 holds the headers, and ClosedXML rows and columns start at 1.
                        ws.Cell(1, i + 1).Value = props[i].Name;
                    }

                    for (int row = 0; row < list.Count; row++)
                    {
                        for (int col = 0; col < props.Length; col++)
                        {
                            // Data starts at row 2. Every value is written through ToString, so
                            // the amount is stored as text, and a null value leaves the cell
                            // empty.
                            ws.Cell(row + 2, col + 1).Value = props[col].GetValue(list[row])?.ToString();
                        }
                    }

                    wb.SaveAs(filePath);
                }
                return filePath;
            });
            // Reopens the saved file and streams it to the browser under its file name.
            await using (var stream = File.OpenRead(exportPath))
            {
                await Download.DownloadFromStreamAsync(Path.GetFileName(exportPath), stream);
            }

            await MessageService.Success("导出成功");
        }
        catch (Exception ex)
        {
            await MessageService.Error("导出失败: " + ex.Message);
        }
    }

    /// <summary>
    /// Drops selected rows whose OrderNo is null or blank, so an empty result means no printable
    /// order was selected.
    /// </summary>
    private List<string> GetSelectedOrderNos()
    {
        return SelectedRows
            .Where(r => !string.IsNullOrWhiteSpace(r.OrderNo))
            .Select(r => r.OrderNo!)
            .ToList();
    }

    /// <summary>
    /// [侧边抽屉打印] 修改打印功能 使用DocPrintOverlay弹窗
    /// </summary>
    private async Task OnPrint()
    {
        try
        {
            // With no usable selection, a warning is shown and the overlay stays closed.
            var orderNos = GetSelectedOrderNos();
            if (orderNos.Count == 0)
            {
                await MessageService.Warning("请先选择要打印的退货单");
                return;
            }
            // The URL is built from the return-order template module and the selected order
            // numbers before the overlay opens.
            PrintOverlayUrl = DocPrintOverlay.BuildUrl(ConstDefinition.PrintTemplateModuleRtnout, orderNos);
            ShowPrintOverlay = true;
        }
        catch (Exception ex)
        {
            await MessageService.Error("打印失败: " + ex.Message);
        }
    }

    /// <summary>
    /// [侧边抽屉打印]
    /// </summary>
    private void OnPrintSettings()
    {
        // Opens the drawer for the return-order template module.
        ShowTplDrawer = true;
    }

    private void OnPrintOverlayClose()
    {
        ShowPrintOverlay = false;
    }
}
