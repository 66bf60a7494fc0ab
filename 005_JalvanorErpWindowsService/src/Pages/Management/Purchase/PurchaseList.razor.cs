/*
 * Renders the purchase-order list page by building the Blazor render tree in code: a search bar,
 * toolbar buttons, a grid and a pager. It switches between an order-level view and a line-item
 * view, chosen by vViewMode. The search fields, the audit filter and two separate pager objects
 * are shared state: event handlers write to them, and BindingDataSource reads them to build a
 * query for TradePurchaseDal, then stores the returned page of rows and the total. Row actions
 * either navigate to the edit page or call the DAL to audit, undo an audit or delete, and then
 * reload. Printing and batch audit act on selected main rows; Excel export acts on the loaded main
 * rows.
 */
using BootstrapBlazor.Components;
using ClosedXML.Excel;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.InputParams;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq.Expressions;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase;

/// <summary>
/// Routable page whose whole UI is produced by BuildRenderTree and the Build* and Add* helpers
/// below.
/// </summary>
[Route("/management/purchase")]
public class PurchaseList : ComponentBase
{
    /// <summary>
    /// Supplies the default start and end of the order-date filter. It is used on first load and
    /// again on reset.
    /// </summary>
    [Inject]
    private DateInitService DateInit { get; set; }
    [Inject]
    private ICurrentUser CurrentUser { get; set; }
    [Inject]
    private ModelCreatorService ModelCreator { get; set; }
    [Inject]
    private AntDesign.ModalService ModalService { get; set; }
    /// <summary>
    /// Purchase-order data access. Every call to it below is wrapped in Task.Run, so the query runs
    /// on a thread-pool thread and not on the component's render context.
    /// </summary>
    [Inject]
    private TradePurchaseDal TradePurchaseDal { get; set; }
    /// <summary>
    /// Shows toasts and confirm dialogs for single-order actions. The batch audit confirmation uses
    /// ModalService instead.
    /// </summary>
    [Inject]
    private AppMessageService MessageService { get; set; }
    [Inject]
    private NavigationManager NavigationManager { get; set; }
    /// <summary>
    /// Streams the exported workbook to the browser as a file download.
    /// </summary>
    [Inject]
    private DownloadService Download { get; set; }

    /// <summary>
    /// Rows ticked in the main grid. The grid writes the list back through SelectedRowsChanged, and
    /// printing and batch audit read from it. The detail grid has selection turned off, so its rows
    /// never end up here.
    /// </summary>
    private List<PurchaseMainDto> SelectedRows = new();

    /// <summary>
    /// Visibility flag and target address for the print overlay. OnPrint sets both; the overlay's
    /// close callback clears only the flag.
    /// </summary>
    private bool ShowPrintOverlay;
    private string PrintOverlayUrl = string.Empty;
    /// <summary>
    /// Controls whether the print-template drawer is open. OnPrintSettings sets it and the drawer's
    /// close callback clears it.
    /// </summary>
    private bool ShowTplDrawer;

    /// <summary>
    /// Filter inputs bound two-way to the search controls. BindingDataSource turns blank or
    /// whitespace values into null query values. The goods keyword is only sent in detail mode.
    /// </summary>
    private string vSupplierId = "";
    private string vOrderNo = "";
    private string vGoodsKeyword = "";
    /// <summary>
    /// -1 means no audit filter. The values 0, 1 and 2 come from the radio buttons and are cast
    /// directly to AuditStatus when the query is built.
    /// </summary>
    private int vAuditFilter = -1;

    private bool vMultiSelect = false;
    /// <summary>
    /// Holds either "main" or "detail". It selects which table, pager and DAL query are used
    /// throughout the page.
    /// </summary>
    private string vViewMode = "main"; // main / detail
    private List<PurchaseMainDto> OrdMainList = new();
    private List<PurchaseListDto> DetailList = new();
    /// <summary>
    /// Set by the reference capture in BuildMainTable once the main grid has rendered.
    /// </summary>
    Table<PurchaseMainDto> UcMainGrid;
    private DateTime? vStartTime;
    private DateTime? vEndTime;
    /// <summary>
    /// Each view keeps its own pager, so the page shown in one view is kept while the other view is
    /// used. PageIndex is 1-based, as the row-number formula in the columns relies on. Total is
    /// filled from each query result.
    /// </summary>
    private AppPagination vPagerInfo = new() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, Total = 0 };
    private AppPagination vDetailPagerInfo = new() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, Total = 0 };
    private bool vShowAdvanced = false;
    /// <summary>
    /// While true, BuildTableContent adds the loading overlay on top of the table.
    /// </summary>
    private bool Loading = false;
    /// <summary>
    /// While true, both batch audit buttons show their loading state.
    /// </summary>
    private bool BatchProcessing = false;

    /// <summary>
    /// Emits three sibling components: the page frame, which holds all list content, then the print
    /// overlay and the template drawer. The overlay and the drawer are always in the tree and are
    /// shown or hidden only through their Visible parameters.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)BuildFrameContent);
        builder.CloseComponent();
        builder.OpenComponent<DocPrintOverlay>(2);
        builder.AddAttribute(3, "Visible", ShowPrintOverlay);
        builder.AddAttribute(4, "Url", PrintOverlayUrl);
        // Closing the overlay only clears ShowPrintOverlay. PrintOverlayUrl keeps its last value
        // until the next print.
        builder.AddAttribute(5, "OnClose", EventCallback.Factory.Create(this, OnPrintOverlayClose));
        builder.CloseComponent();
        builder.OpenComponent<DocumentTemplateDrawer>(6);
        builder.AddAttribute(7, "Module", ConstDefinition.PrintTemplateModulePurchase);
        builder.AddAttribute(8, "Visible", ShowTplDrawer);
        // Creating the callback with this as the receiver makes the page re-render after the flag
        // changes, which hides the drawer.
        builder.AddAttribute(9, "OnClose", EventCallback.Factory.Create(this, () => ShowTplDrawer = false));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the title bar with the view-mode tabs. It then hands each slot of ListPageLayout its
    /// own RenderFragment, so every slot reads the current field values each time the layout
    /// renders it.
    /// </summary>
    private void BuildFrameContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "list-page-title-bar");
        builder.AddMarkupContent(2, "<div class=\"page-title\">采购订单</div>");
        builder.OpenComponent<ListViewModeTabs>(3);
        builder.AddAttribute(4, "Value", vViewMode);
        builder.AddAttribute(5, "OnTabChanged", EventCallback.Factory.Create<string>(this, OnViewModeChanged));
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenComponent<ListPageLayout>(6);
        // Turning multi-select on or off changes only the flag. That flag controls the grid's
        // checkbox column and whether the batch audit buttons appear. SelectedRows is not cleared
        // here.
        builder.AddAttribute(7, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
        builder.AddAttribute(8, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
        builder.AddAttribute(9, "OnPrintSettings", EventCallback.Factory.Create(this, OnPrintSettings));
        builder.AddAttribute(10, "SearchContent", (RenderFragment)BuildSearchContent);
        builder.AddAttribute(11, "ButtonContent", (RenderFragment)BuildButtonContent);
        builder.AddAttribute(12, "TableContent", (RenderFragment)BuildTableContent);
        builder.AddAttribute(13, "PaginationContent", (RenderFragment)BuildPaginationContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the search bar. Every element has a fixed literal sequence number, including the
    /// keyword input that only exists in detail mode. This lets Blazor's diff match the remaining
    /// elements when the view mode adds or removes that input.
    /// </summary>
    private void BuildSearchContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "search-area");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "search-row");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "search-conditions");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "search-label");
        builder.AddMarkupContent(8, "<span>订单日期：</span>");
        builder.OpenComponent<DateRangePicker>(9);
        // Besides storing the new bounds through the ValueChanged callbacks, a change to the date
        // range triggers OnSearchClick. That resets paging and reloads.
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
        // The setter lambda and the getter expression give the input both a ValueChanged target
        // and a ValueExpression that names the bound field.
        AddSearchInput(builder, 24, "采购单号", vOrderNo, v => vOrderNo = v, () => vOrderNo);
        builder.CloseElement();
        // The goods keyword box is shown only in the line-item view, because only the detail query
        // sends a keyword.
        if (vViewMode == "detail")
        {
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "style", "max-width:220px; min-width:140px; flex:1;");
            AddSearchInput(builder, 27, "商品名称/条码/批号", vGoodsKeyword, v => vGoodsKeyword = v, () => vGoodsKeyword);
            builder.CloseElement();
        }

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "search-audit-inline");
        builder.AddMarkupContent(30, "<div class=\"search-label\"><span>审核状态：</span></div>");
        // The audit radio group is rendered twice: inline here, and again in the expandable block
        // further down. Both copies bind the same vAuditFilter, so they always show the same
        // choice.
        AddAuditRadioGroup(builder, 31);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "search-actions");
        builder.OpenComponent<AntDesign.Button>(34);
        builder.AddAttribute(35, "Type", "primary");
        builder.AddAttribute(36, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        builder.AddAttribute(37, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(0, "查询")));
        builder.CloseComponent();
        builder.OpenComponent<AntDesign.Button>(38);
        builder.AddAttribute(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
        builder.AddAttribute(40, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(0, "重置")));
        builder.CloseComponent();
        builder.OpenElement(41, "span");
        builder.AddAttribute(42, "class", "search-expand-toggle " + (vShowAdvanced ? "expanded" : ""));
        // Clicking flips vShowAdvanced. This adds the "expanded" class here and the "show" class
        // on the second audit block.
        builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => vShowAdvanced = !vShowAdvanced));
        builder.AddMarkupContent(44, " 更多查询条件 ");
        builder.OpenComponent<AntDesign.Icon>(45);
        builder.AddAttribute(46, "Type", "down");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "search-audit-expand " + (vShowAdvanced ? "show" : ""));
        builder.AddMarkupContent(49, "<div class=\"search-label\"><span>审核状态：</span></div>");
        AddAuditRadioGroup(builder, 50);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// OpenRegion gives the input its own sequence space, so the numbers 0 to 5 inside it cannot
    /// clash with the caller's numbers. The caller's sequence identifies the whole input. Pressing
    /// Enter runs a search, which returns both pagers to page 1.
    /// </summary>
    private void AddSearchInput(RenderTreeBuilder builder, int sequence, string placeholder, string value, Action<string> valueChanged, Expression<Func<string>> valueExpression)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<AntDesign.Input<string>>(0);
        builder.AddAttribute(1, "Placeholder", placeholder);
        builder.AddAttribute(2, "OnPressEnter", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchClick));
        builder.AddAttribute(3, "Value", value);
        builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
        builder.AddAttribute(5, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The radio values -1, 0, 1 and 2 stand for all, pending, approved and rejected, as their
    /// labels show. ValueChanged stores the pick in vAuditFilter, and OnChange starts a search for
    /// every pick.
    /// </summary>
    private void AddAuditRadioGroup(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<AntDesign.RadioGroup<int>>(0);
        builder.AddAttribute(1, "ButtonStyle", AntDesign.RadioButtonStyle.Solid);
        builder.AddAttribute(2, "Class", "audit-status-radio");
        builder.AddAttribute(3, "OnChange", EventCallback.Factory.Create<int>(this, _ => OnSearchClick()));
        builder.AddAttribute(4, "Value", vAuditFilter);
        builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<int>(this, v => vAuditFilter = v));
        builder.AddAttribute(6, "ValueExpression", (Expression<Func<int>>)(() => vAuditFilter));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(b =>
        {
            AddAuditRadio(b, 0, -1, "全部");
            AddAuditRadio(b, 1, 0, "待审核");
            AddAuditRadio(b, 2, 1, "已审核");
            AddAuditRadio(b, 3, 2, "审核拒绝");
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Adds one button-style radio inside its own region, so each of the four calls can reuse
    /// sequences 0 to 3 internally.
    /// </summary>
    private static void AddAuditRadio(RenderTreeBuilder builder, int sequence, int value, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<AntDesign.Radio<int>>(0);
        builder.AddAttribute(1, "RadioButton", true);
        builder.AddAttribute(2, "Value", value);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Toolbar buttons, each wrapped in a PermView keyed by an action name: Add, Export or Audit.
    /// The two batch audit buttons are added only while multi-select is on, because they act on
    /// SelectedRows.
    /// </summary>
    private void BuildButtonContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex justify-start gap-2");
        builder.OpenComponent<PermView>(2);
        builder.AddAttribute(3, "Action", "Add");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<AntDesign.Button>(0);
            b.AddAttribute(1, "Type", "primary");
            b.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
            b.AddAttribute(3, "ChildContent", (RenderFragment)(c => AddIconText(c, "plus", " 新增采购订单 ")));
            b.CloseComponent();
        }));
        builder.CloseComponent();
        builder.OpenComponent<PermView>(5);
        builder.AddAttribute(6, "Action", "Export");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<AntDesign.Button>(0);
            b.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnExportClick));
            b.AddAttribute(2, "ChildContent", (RenderFragment)(c => AddIconText(c, "download", " 导出Excel ")));
            b.CloseComponent();
        }));
        builder.CloseComponent();
        if (vMultiSelect)
        {
            builder.OpenComponent<PermView>(8);
            builder.AddAttribute(9, "Action", "Audit");
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<AntDesign.Button>(0);
                b.AddAttribute(1, "Style", "background:#52c41a; border-color:#52c41a; color:#fff;");
                // Approve button: it passes AuditStatus.Ok to the shared batch handler.
                b.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnBatchAudit(AuditStatus.Ok)));
                b.AddAttribute(3, "Loading", BatchProcessing);
                b.AddAttribute(4, "ChildContent", (RenderFragment)(c => AddIconText(c, "check-circle", " 批量审核通过 ")));
                b.CloseComponent();
            }));
            builder.CloseComponent();
            builder.OpenComponent<PermView>(11);
            builder.AddAttribute(12, "Action", "Audit");
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<AntDesign.Button>(0);
                b.AddAttribute(1, "Danger", true);
                // Reject button: it passes AuditStatus.Reject to the same handler, which uses it
                // for the DAL call and for the wording of its messages.
                b.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnBatchAudit(AuditStatus.Reject)));
                b.AddAttribute(3, "Loading", BatchProcessing);
                b.AddAttribute(4, "ChildContent", (RenderFragment)(c => AddIconText(c, "close-circle", " 批量审核拒绝 ")));
                b.CloseComponent();
            }));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Writes an icon followed by text into a button's ChildContent. Each call runs in its own
    /// fragment, so the fixed sequences 0 to 2 are enough.
    /// </summary>
    private static void AddIconText(RenderTreeBuilder builder, string icon, string text)
    {
        builder.OpenComponent<AntDesign.Icon>(0);
        builder.AddAttribute(1, "Type", icon);
        builder.CloseComponent();
        builder.AddMarkupContent(2, text);
    }

    /// <summary>
    /// Each view's table sits in its own region with a different sequence, 0 or 1. Switching views
    /// therefore swaps the whole table instead of diffing one table type against the other. The
    /// loading overlay is appended after whichever table is shown.
    /// </summary>
    private void BuildTableContent(RenderTreeBuilder builder)
    {
        if (vViewMode == "main")
        {
            builder.OpenRegion(0);
            BuildMainTable(builder);
            builder.CloseRegion();
        }
        else
        {
            builder.OpenRegion(1);
            BuildDetailTable(builder);
            builder.CloseRegion();
        }
        if (Loading)
        {
            builder.AddMarkupContent(2, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div> <span>数据加载中...</span></div></div>");
        }
    }

    /// <summary>
    /// Main grid. The table's own paging is off, because OrdMainList already holds only the current
    /// server page. Virtual scrolling with a fixed height of 600 and a row height of 42 renders
    /// only the rows in view.
    /// </summary>
    private void BuildMainTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Table<PurchaseMainDto>>(0);
        builder.AddAttribute(1, "ColumnMinWidth", 200);
        builder.AddAttribute(2, "Items", OrdMainList);
        builder.AddAttribute(3, "IsSort", "false");
        builder.AddAttribute(4, "IsBordered", true);
        builder.AddAttribute(5, "ShowEmpty", true);
        builder.AddAttribute(6, "EmptyText", "未查询到相关数据");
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
        // Two-way selection binding: the grid replaces SelectedRows with its current selection
        // each time the selection changes.
        builder.AddAttribute(18, "SelectedRowsChanged", EventCallback.Factory.Create<List<PurchaseMainDto>>(this, v => SelectedRows = v));
        // The grid calls this fragment with a context row. BuildMainColumns uses that row only to
        // bind each column's field and expression.
        builder.AddAttribute(19, "TableColumns", (RenderFragment<PurchaseMainDto>)(context => b => BuildMainColumns(b, context)));
        builder.AddComponentReferenceCapture(20, value => UcMainGrid = (Table<PurchaseMainDto>)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Defines the main grid's columns in display order. Each column binds Field and
    /// FieldExpression to one property of the context row. Where a template is given, it renders
    /// the cell from item.Row instead of the raw field value.
    /// </summary>
    private void BuildMainColumns(RenderTreeBuilder builder, PurchaseMainDto context)
    {
        // Shows a row number that runs on across pages. On page 3 with page size 20, the row at
        // list index 4 shows 4 + 1 + (3 - 1) * 20 = 45. The column binds to Id only so that it has
        // a field.
        AddColumn<PurchaseMainDto, Guid>(builder, 0, "序号", 60, Alignment.Center, false, context.Id, v => context.Id = v, () => context.Id,
            item => b => b.AddContent(0, OrdMainList.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize));
        AddColumn<PurchaseMainDto, string>(builder, 1, "采购单号", 180, null, false, context.OrderNo, v => context.OrderNo = v, () => context.OrderNo);
        AddColumn<PurchaseMainDto, DateTime>(builder, 2, "采购时间", 110, null, false, context.OrderTime, v => context.OrderTime = v, () => context.OrderTime,
            item => b => b.AddContent(0, item.Row.OrderTime.ToString("yyyy-MM-dd")));
        // No width is passed, so AddColumn leaves Width unset for the supplier column.
        AddColumn<PurchaseMainDto, string>(builder, 3, "供货商", null, null, false, context.SupplierName, v => context.SupplierName = v, () => context.SupplierName);
        AddColumn<PurchaseMainDto, string>(builder, 4, "采购员", 90, null, false, context.PurchaserName, v => context.PurchaserName = v, () => context.PurchaserName);
        // Shows the total with a currency sign and the N2 format: thousand separators and two
        // decimal places.
        AddColumn<PurchaseMainDto, decimal>(builder, 5, "总金额", 120, Alignment.Right, false, context.TotalAmt, v => context.TotalAmt = v, () => context.TotalAmt,
            item => b =>
            {
                b.AddMarkupContent(0, "¥");
                b.AddContent(1, item.Row.TotalAmt.ToString("N2"));
            });
        AddColumn<PurchaseMainDto, AuditStatus>(builder, 6, "审核状态", 100, Alignment.Center, false, context.AuditStatus, v => context.AuditStatus = v, () => context.AuditStatus,
            item => b => AddAuditTag(b, item.Row.AuditStatus));
        AddColumn<PurchaseMainDto, string>(builder, 7, "审核人", 90, null, false, context.AuditorName, v => context.AuditorName = v, () => context.AuditorName);
        // FormatDate shows "-" when AuditTime still holds the default DateTime, so unaudited
        // orders show no audit time.
        AddColumn<PurchaseMainDto, DateTime>(builder, 8, "审核时间", 140, null, false, context.AuditTime, v => context.AuditTime = v, () => context.AuditTime,
            item => b => b.AddContent(0, FormatDate(item.Row.AuditTime, "yyyy-MM-dd HH:mm")));
        AddColumn<PurchaseMainDto, string>(builder, 9, "审核意见", 150, null, false, context.AuditRemark, v => context.AuditRemark = v, () => context.AuditRemark);
        AddColumn<PurchaseMainDto, string>(builder, 10, "备注", 200, null, false, context.Remark, v => context.Remark = v, () => context.Remark);
        // The action column is fixed and renders buttons that depend on each row's audit status.
        AddColumn<PurchaseMainDto, Guid>(builder, 11, "操作", 180, null, true, context.Id, v => context.Id = v, () => context.Id,
            item => b => BuildActionButtons(b, item.Row));
    }

    /// <summary>
    /// Only unaudited orders can be edited or deleted. Audited and rejected orders get a read-only
    /// detail link and an undo-audit link instead. Copy is offered in both cases. Edit, Delete and
    /// undo-audit go through PermView; detail and copy do not. The two branches use different
    /// sequence numbers, so the diff does not confuse their links.
    /// </summary>
    private void BuildActionButtons(RenderTreeBuilder builder, PurchaseMainDto row)
    {
        bool unAudited = row.AuditStatus == AuditStatus.UnAudit;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "action-btns");
        if (unAudited)
        {
            AddPermLink(builder, 2, "Edit", "btn-action-edit", "编辑", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(row)));
            AddLink(builder, 3, "btn-action-detail", "复制", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCopyClick(row)));
            AddPermLink(builder, 4, "Delete", "btn-action-delete", "删除", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeleteClick(row)));
        }
        else
        {
            AddLink(builder, 5, "btn-action-detail", "详情", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDetailClick(row)));
            AddLink(builder, 6, "btn-action-detail", "复制", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCopyClick(row)));
            AddPermLink(builder, 7, "Audit", "btn-action-edit", "撤销审核", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnUnAuditClick(row)));
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Wraps a link in a PermView for the named action. The link is built inside the child
    /// fragment, which is why it uses sequence 0 there.
    /// </summary>
    private static void AddPermLink(RenderTreeBuilder builder, int sequence, string action, string cssClass, string text, EventCallback<MouseEventArgs> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<PermView>(0);
        builder.AddAttribute(1, "Action", action);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(b => AddLink(b, 0, cssClass, text, onClick)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a plain anchor whose click runs the given callback. Its region keeps the internal
    /// sequences separate from the caller's.
    /// </summary>
    private static void AddLink(RenderTreeBuilder builder, int sequence, string cssClass, string text, EventCallback<MouseEventArgs> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "a");
        builder.AddAttribute(1, "class", cssClass);
        builder.AddAttribute(2, "onclick", onClick);
        builder.AddMarkupContent(3, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Line-item grid. Multi-select and click-to-select are off, so detail rows never reach
    /// SelectedRows; printing and batch audit only see main rows. Like the main grid, it pages on
    /// the server and scrolls virtually.
    /// </summary>
    private void BuildDetailTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Table<PurchaseListDto>>(0);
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
        builder.AddAttribute(17, "TableColumns", (RenderFragment<PurchaseListDto>)(context => b => BuildDetailColumns(b, context)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Defines the line-item columns. Most cells go through AddSpan or AddMoneySpan so that each
    /// value carries its own CSS class.
    /// </summary>
    private void BuildDetailColumns(RenderTreeBuilder builder, PurchaseListDto context)
    {
        // Same running row number as the main grid, but computed from DetailList and the detail
        // pager.
        AddColumn<PurchaseListDto, string>(builder, 0, "序号", 60, Alignment.Center, false, context.OrderNo, v => context.OrderNo = v, () => context.OrderNo,
            item => b => b.AddContent(0, DetailList.IndexOf(item.Row) + 1 + (vDetailPagerInfo.PageIndex - 1) * vDetailPagerInfo.PageSize));
        AddColumn<PurchaseListDto, string>(builder, 1, "采购单号", 170, null, false, context.OrderNo, v => context.OrderNo = v, () => context.OrderNo,
            item => b => AddSpan(b, "detail-orderno", item.Row.OrderNo));
        AddColumn<PurchaseListDto, DateTime>(builder, 2, "采购日期", 100, null, false, context.OrderTime, v => context.OrderTime = v, () => context.OrderTime,
            item => b => AddSpan(b, "detail-date", item.Row.OrderTime.ToString("yyyy-MM-dd")));
        AddColumn<PurchaseListDto, string>(builder, 3, "供货商", 180, null, false, context.SupplierName, v => context.SupplierName = v, () => context.SupplierName);
        AddColumn<PurchaseListDto, string>(builder, 4, "商品编码", 110, null, false, context.GoodCode, v => context.GoodCode = v, () => context.GoodCode,
            item => b => AddSpan(b, "detail-goodcode", item.Row.GoodCode));
        AddColumn<PurchaseListDto, string>(builder, 5, "商品名称", null, null, false, context.GoodName, v => context.GoodName = v, () => context.GoodName,
            item => b => AddSpan(b, "detail-goodname", item.Row.GoodName));
        AddColumn<PurchaseListDto, string>(builder, 6, "规格", 120, null, false, context.Spec, v => context.Spec = v, () => context.Spec,
            item => b => AddSpan(b, "detail-spec", item.Row.Spec));
        AddColumn<PurchaseListDto, string>(builder, 7, "商品类型", 100, Alignment.Center, false, context.GoodTypeName, v => context.GoodTypeName = v, () => context.GoodTypeName,
            item => b =>
            {
                // The type tag is rendered only when the goods type name is neither null nor
                // empty, so those cells stay blank.
                if (!string.IsNullOrEmpty(item.Row.GoodTypeName))
                {
                    AddSpan(b, "detail-good-type", item.Row.GoodTypeName);
                }
            });
        AddColumn<PurchaseListDto, string>(builder, 8, "批号", 110, null, false, context.BatchNo, v => context.BatchNo = v, () => context.BatchNo,
            item => b => AddSpan(b, "detail-batchno", item.Row.BatchNo));
        // Manufacture and expiry dates show "-" when the value is the default DateTime.
        AddColumn<PurchaseListDto, DateTime>(builder, 9, "生产日期", 100, null, false, context.MftDate, v => context.MftDate = v, () => context.MftDate,
            item => b => AddSpan(b, "detail-date", FormatDate(item.Row.MftDate, "yyyy-MM-dd")));
        AddColumn<PurchaseListDto, DateTime>(builder, 10, "有效期至", 100, null, false, context.UsefulDate, v => context.UsefulDate = v, () => context.UsefulDate,
            item => b => AddSpan(b, "detail-date", FormatDate(item.Row.UsefulDate, "yyyy-MM-dd")));
        AddColumn<PurchaseListDto, int>(builder, 11, "数量", 90, Alignment.Center, false, context.Quantity, v => context.Quantity = v, () => context.Quantity,
            item => b =>
            {
                b.OpenElement(0, "span");
                b.AddAttribute(1, "class", "detail-qty");
                b.AddContent(2, item.Row.Quantity);
                b.CloseElement();
            });
        AddColumn<PurchaseListDto, decimal>(builder, 12, "单价", 100, Alignment.Right, false, context.Price, v => context.Price = v, () => context.Price,
            item => b => AddMoneySpan(b, "detail-price", item.Row.Price));
        AddColumn<PurchaseListDto, decimal>(builder, 13, "金额", 120, Alignment.Right, false, context.TotalAmt, v => context.TotalAmt = v, () => context.TotalAmt,
            item => b => AddMoneySpan(b, "detail-amount-big", item.Row.TotalAmt));
        // The status shown on each line comes from its parent order (MainAuditStatus). This column
        // is fixed like the main grid's action column.
        AddColumn<PurchaseListDto, AuditStatus>(builder, 14, "审核状态", 100, Alignment.Center, true, context.MainAuditStatus, v => context.MainAuditStatus = v, () => context.MainAuditStatus,
            item => b => AddAuditTag(b, item.Row.MainAuditStatus));
    }

    /// <summary>
    /// Generic column helper. Width, Align, Fixed and Template are written only when they are
    /// supplied, so the table's own defaults apply otherwise. Field, FieldChanged and
    /// FieldExpression tie the column to one property of the context row. FieldChanged writes back
    /// through the supplied setter lambda.
    /// </summary>
    private void AddColumn<TItem, TType>(RenderTreeBuilder builder, int sequence, string text, int? width, Alignment? align, bool isFixed,
        TType field, Action<TType> fieldChanged, Expression<Func<TType>> fieldExpression,
        RenderFragment<TableColumnContext<TItem, TType>> template = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<TableColumn<TItem, TType>>(0);
        builder.AddAttribute(1, "Text", text);
        if (width.HasValue) builder.AddAttribute(2, "Width", width.Value);
        if (align.HasValue) builder.AddAttribute(3, "Align", align.Value);
        if (isFixed) builder.AddAttribute(4, "Fixed", true);
        builder.AddAttribute(5, "Field", field);
        builder.AddAttribute(6, "FieldChanged", EventCallback.Factory.Create<TType>(this, fieldChanged));
        builder.AddAttribute(7, "FieldExpression", fieldExpression);
        if (template != null) builder.AddAttribute(8, "Template", template);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private static void AddSpan(RenderTreeBuilder builder, string cssClass, string text)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", cssClass);
        builder.AddContent(2, text);
        builder.CloseElement();
    }

    /// <summary>
    /// Prefixes the amount with a currency sign and formats it as N2. For example, 1234.5 becomes
    /// 1,234.50 in a culture that uses comma grouping.
    /// </summary>
    private static void AddMoneySpan(RenderTreeBuilder builder, string cssClass, decimal amount)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", cssClass);
        builder.AddMarkupContent(2, "¥");
        builder.AddContent(3, amount.ToString("N2"));
        builder.CloseElement();
    }

    /// <summary>
    /// Colour and label for the status tag both come from StatusTagHelper, so the grids and the
    /// Excel export share one text per status.
    /// </summary>
    private static void AddAuditTag(RenderTreeBuilder builder, AuditStatus status)
    {
        builder.OpenComponent<AntDesign.Tag>(0);
        builder.AddAttribute(1, "Color", StatusTagHelper.AuditStatusColor(status));
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(b => b.AddContent(0, StatusTagHelper.AuditStatusText(status))));
        builder.CloseComponent();
    }

    /// <summary>
    /// default(DateTime) is treated as "no date" and shown as "-". Any other value is formatted
    /// with the given pattern.
    /// </summary>
    private static string FormatDate(DateTime value, string format)
    {
        return value != default ? value.ToString(format) : "-";
    }

    /// <summary>
    /// Shows the pager that belongs to the active view, each in its own region so the two never
    /// share diff state.
    /// </summary>
    private void BuildPaginationContent(RenderTreeBuilder builder)
    {
        if (vViewMode == "main")
        {
            AddPagination(builder, 0, vPagerInfo);
            return;
        }
        AddPagination(builder, 1, vDetailPagerInfo);
    }

    /// <summary>
    /// pager refers to one of the two AppPagination objects. The PageIndexChanged and
    /// PageSizeChanged lambdas update that view's pager in place. BindingDataSource reads those
    /// values when OnPageChanged fires.
    /// </summary>
    private void AddPagination(RenderTreeBuilder builder, int sequence, AppPagination pager)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<ListPagePagination>(0);
        builder.AddAttribute(1, "Total", pager.Total);
        builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
        builder.AddAttribute(3, "PageIndex", pager.PageIndex);
        builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => pager.PageIndex = v));
        builder.AddAttribute(5, "PageSize", pager.PageSize);
        builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => pager.PageSize = v));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Fills the default date range before the first query, so the initial load is limited to that
    /// range.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        await BindingDataSource();
    }

    /// <summary>
    /// Loads one page for the active view. It builds the matching parameter object from the shared
    /// filter fields and that view's pager, runs the DAL query off the render context, then stores
    /// the rows and the total. Search, reset, view switching, paging and every data-changing action
    /// call this method.
    /// </summary>
    private async Task BindingDataSource()
    {
        try
        {
            // The overlay is shown first: StateHasChanged queues a render, and the 50 ms delay
            // yields so that the render can happen before the query starts.
            Loading = true;
            await InvokeAsync(StateHasChanged);
            await Task.Delay(50);
            if (vViewMode == "main")
            {
                var param = ModelCreator.Create<GetPurchaseMainParam>();
                // Blank or whitespace filters are sent as null.
                param.SupplierId = string.IsNullOrWhiteSpace(vSupplierId) ? null : vSupplierId;
                param.OrderNo = string.IsNullOrWhiteSpace(vOrderNo) ? null : vOrderNo;
                param.StartTime = vStartTime;
                // The end bound becomes midnight at the start of the day after the chosen end
                // date. Orders placed at any time on the end day itself therefore fall before it.
                param.EndTime = vEndTime.HasValue ? vEndTime.Value.Date.AddDays(1) : null;
                param.PagerInfo = new PagerInfo { PageIndex = vPagerInfo.PageIndex, PageSize = vPagerInfo.PageSize };
                // With -1 the AuditStatus filter is not set at all. Otherwise the radio value is
                // cast straight to the enum.
                if (vAuditFilter >= 0) param.AuditStatus = (AuditStatus)vAuditFilter;
                var result = await Task.Run(() => TradePurchaseDal.GetPurchaseMainList(param));
                // A null result leaves an empty list and a total of 0. TotalCount is narrowed to
                // int for the pager.
                OrdMainList = result?.Values ?? new List<PurchaseMainDto>();
                vPagerInfo.Total = (int)(result?.TotalCount ?? 0);
            }
            else
            {
                var param = ModelCreator.Create<GetPurchaseListParam>();
                param.SupplierId = string.IsNullOrWhiteSpace(vSupplierId) ? null : vSupplierId;
                param.OrderNo = string.IsNullOrWhiteSpace(vOrderNo) ? null : vOrderNo;
                // The keyword is never sent as null; a cleared box sends an empty string.
                param.Keyword = vGoodsKeyword ?? "";
                param.StartTime = vStartTime;
                param.EndTime = vEndTime.HasValue ? vEndTime.Value.Date.AddDays(1) : null;
                param.PagerInfo = new PagerInfo { PageIndex = vDetailPagerInfo.PageIndex, PageSize = vDetailPagerInfo.PageSize };
                if (vAuditFilter >= 0) param.AuditStatus = (AuditStatus)vAuditFilter;
                var result = await Task.Run(() => TradePurchaseDal.GetPurchaseDetailList(param));
                DetailList = result?.Values ?? new List<PurchaseListDto>();
                vDetailPagerInfo.Total = (int)(result?.TotalCount ?? 0);
            }
        }
        catch (Exception ex)
        {
            // On failure only an error toast is shown. The list keeps the rows from the previous
            // successful load.
            await MessageService.Error("加载失败: " + ex.Message);
        }
        finally
        {
            // Runs on both success and failure. It hides the overlay and re-renders with whatever
            // data is now held.
            Loading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Both pagers go back to page 1 because both views share the same filters.
    /// </summary>
    private async Task OnSearchClick()
    {
        vPagerInfo.PageIndex = 1;
        vDetailPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// Restores every filter to its initial value, including the default date range and "all" for
    /// audit status, and returns both pagers to page 1.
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
        // Renders first so the cleared inputs appear before the reload shows its overlay.
        await InvokeAsync(StateHasChanged);
        await BindingDataSource();
    }

    /// <summary>
    /// Resets the page index only for the view being entered, then loads that view's data with the
    /// current filters.
    /// </summary>
    private async Task OnViewModeChanged(string mode)
    {
        vViewMode = mode;
        if (mode == "main") vPagerInfo.PageIndex = 1;
        else vDetailPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private void OnAddClick()
    {
        // Opens the edit page with no order number, for a new order. Passing false as forceLoad
        // keeps it a client-side navigation.
        NavigationManager.NavigateTo("/management/purchase/edit", false);
    }

    private void OnEditClick(PurchaseMainDto item)
    {
        // Opens the editor for an existing order, identified by its order number in the path.
        NavigationManager.NavigateTo($"/management/purchase/edit/{item.OrderNo}", false);
    }

    private void OnDetailClick(PurchaseMainDto item)
    {
        // Same editor route with readonly=1 in the query string, used for orders that can no
        // longer be edited.
        NavigationManager.NavigateTo($"/management/purchase/edit/{item.OrderNo}?readonly=1", false);
    }

    private void OnCopyClick(PurchaseMainDto item)
    {
        // Opens the blank editor with the source order number in a copy query parameter.
        NavigationManager.NavigateTo($"/management/purchase/edit?copy={item.OrderNo}", false);
    }

    /// <summary>
    /// Asks for confirmation first and only then checks the status. An order that is still
    /// unaudited gets a warning and no DAL call. Otherwise it sends the order to AuditPurchase with
    /// the status UnAudit and reloads the page on success.
    /// </summary>
    private async Task OnUnAuditClick(PurchaseMainDto item)
    {
        var confirm = await MessageService.ConfirmAsync($"确定要撤销单据【{item.OrderNo}】的审核状态吗？", "撤销审核", "确认撤销", "取消", "danger");
        if (!confirm) return;
        try
        {
            if (item.AuditStatus == AuditStatus.UnAudit)
            {
                await MessageService.Warning("当前单据尚未审核，无需撤销审核状态！");
                return;
            }
            var param = ModelCreator.Create<BaseAuditParam<PurchaseMainDto>>();
            param.Order = item;
            param.AuditStatus = AuditStatus.UnAudit;
            await Task.Run(() => TradePurchaseDal.AuditPurchase(param));
            await MessageService.Success("撤销审核成功");
            await BindingDataSource();
        }
        catch (Exception ex)
        {
            await MessageService.Error("撤销审核失败: " + ex.Message);
        }
    }

    private List<string> GetSelectedOrderNos()
    {
        // Skips selected rows whose OrderNo is null or whitespace and keeps the selection order.
        // Duplicate numbers are not removed.
        return SelectedRows.Where(r => !string.IsNullOrWhiteSpace(r.OrderNo)).Select(r => r.OrderNo).ToList();
    }

    /// <summary>
    /// Printing needs at least one selected main row. The overlay is given an address built from
    /// the purchase print module and the selected order numbers.
    /// </summary>
    private async Task OnPrint()
    {
        try
        {
            var orderNos = GetSelectedOrderNos();
            if (orderNos.Count == 0)
            {
                await MessageService.Warning("请先选择要打印的采购订单");
                return;
            }
            PrintOverlayUrl = DocPrintOverlay.BuildUrl(ConstDefinition.PrintTemplateModulePurchase, orderNos);
            ShowPrintOverlay = true;
        }
        catch (Exception ex)
        {
            await MessageService.Error("打印失败: " + ex.Message);
        }
    }

    private void OnPrintSettings() => ShowTplDrawer = true;

    private void OnPrintOverlayClose() => ShowPrintOverlay = false;

    /// <summary>
    /// Acts only on selected rows that are still unaudited; others are skipped silently. Each order
    /// is audited on its own, one after another. A failure is counted without stopping the loop.
    /// For example, 5 selected with 2 already audited gives 3 targets; if one of those throws, the
    /// summary reports 2 succeeded and 1 failed.
    /// </summary>
    private async Task OnBatchAudit(AuditStatus status)
    {
        try
        {
            var targets = SelectedRows.Where(r => r.AuditStatus == AuditStatus.UnAudit).ToList();
            if (targets.Count == 0)
            {
                await MessageService.Warning("请选择待审核的采购订单（已审核的单据会被自动跳过）");
                return;
            }
            var statusText = status == AuditStatus.Ok ? "审核通过" : "审核拒绝";
            var confirm = await ModalService.ConfirmAsync(new AntDesign.ConfirmOptions
            {
                Title = $"批量{statusText}确认",
                Content = $"共选中 {targets.Count} 张待审核采购单，确定全部【{statusText}】吗？",
                OkText = "确定",
                CancelText = "取消",
                Centered = true
            });
            if (!confirm) return;
            // Sets the flag and renders right away, so both batch buttons spin while the loop
            // runs.
            BatchProcessing = true;
            StateHasChanged();
            int success = 0, fail = 0;
            foreach (var item in targets)
            {
                try
                {
                    var param = ModelCreator.Create<BaseAuditParam<PurchaseMainDto>>();
                    param.Order = item;
                    param.AuditStatus = status;
                    await Task.Run(() => TradePurchaseDal.AuditPurchase(param));
                    success++;
                }
                catch { fail++; }
            }
            if (fail == 0)
                await MessageService.Success($"批量{statusText}完成，共 {success} 张");
            else
                await MessageService.Warning($"批量{statusText}完成：成功 {success} 张，失败 {fail} 张");
            // Reloads after the batch, whatever the outcome, so the grid shows the new statuses.
            await BindingDataSource();
        }
        catch (Exception ex)
        {
            await MessageService.Error("批量操作失败: " + ex.Message);
        }
        finally
        {
            BatchProcessing = false;
        }
    }

    /// <summary>
    /// Exports only OrdMainList, which is the current page of the main view, whichever view is
    /// active. The workbook is built on a thread-pool thread, saved to a file, then streamed to the
    /// browser.
    /// </summary>
    private async Task OnExportClick()
    {
        try
        {
            // This guard ensures that exportData.First() below has an element to read the property
            // list from.
            if (OrdMainList.Count == 0)
            {
                await MessageService.Warning("当前列表无数据可导出");
                return;
            }
            var exportPath = await Task.Run(() =>
            {
                // Each property name of the anonymous type becomes a column header. Status text
                // comes from the same helper the grid uses, and a default audit time becomes an
                // empty string.
                var exportData = OrdMainList.Select(x => new
                {
                    采购订单号 = x.OrderNo,
                    采购时间 = x.OrderTime.ToString("yyyy-MM-dd"),
                    供货商 = x.SupplierName,
                    采购员 = x.PurchaserName,
                    总金额 = x.TotalAmt,
                    审核状态 = StatusTagHelper.AuditStatusText(x.AuditStatus),
                    审核人 = x.AuditorName,
                    审核时间 = x.AuditTime != default ? x.AuditTime.ToString("yyyy-MM-dd HH:mm") : "",
                    审核意见 = x.AuditRemark,
                    备注 = x.Remark
                }).ToList();
                // The name carries a timestamp down to the second, so exports made in different
                // seconds get different file names.
                string fileName = $"采购订单_{DateTime.Now:yyyyMMddHHmmss}.xlsx";
                // The workbook is written to the machine's temporary folder and then sent to the
                // browser as a download.
                string filePath = Path.Combine(Path.GetTempPath(), fileName);
                using (var wb = new XLWorkbook())
                {
                    var ws = wb.Worksheets.Add("采购订单");
                    // Headers go in row 1 and data starts in row 2. Every value is written as
                    // text, so exportData[0] fills row 2, and total amounts are stored as strings,
                    // not numbers.
                    var props = exportData.First().GetType().GetProperties();
                    for (int i = 0; i < props.Length; i++)
                        ws.Cell(1, i + 1).Value = props[i].Name;
                    for (int row = 0; row < exportData.Count; row++)
                        for (int col = 0; col < props.Length; col++)
                            ws.Cell(row + 2, col + 1).Value = props[col].GetValue(exportData[row])?.ToString();
                    wb.SaveAs(filePath);
                }
                return filePath;
            });
            // The file is opened for reading only after the workbook has been saved and disposed,
            // and the stream is disposed once the download call returns.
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
    /// Checks the status before asking for confirmation, so audited orders are refused without a
    /// dialog. The delete is keyed by the current user's tenant and the order number, and the page
    /// reloads afterwards.
    /// </summary>
    private async Task OnDeleteClick(PurchaseMainDto item)
    {
        try
        {
            if (item.AuditStatus != AuditStatus.UnAudit)
            {
                await MessageService.Warning("已审核的采购单不允许删除，请先撤销审核");
                return;
            }
            var confirm = await MessageService.ConfirmDeleteAsync($"确定要删除采购订单「{item.OrderNo}」？", "确认删除");
            if (!confirm) return;
            await Task.Run(() => TradePurchaseDal.DeletePurchaseOrder(CurrentUser.TenantId, item.OrderNo));
            await MessageService.Success("删除成功");
            await BindingDataSource();
        }
        catch (Exception ex)
        {
            await MessageService.Error("删除失败: " + ex.Message);
        }
    }

}
