/*
 * Renders a purchase-receipt list page in code through RenderTreeBuilder, with a header-level view
 * and a line-level view of the same receipts, switched by vViewMode. The search controls, tables
 * and pager write user input straight into private fields. OnSearchClick, OnResetClick,
 * OnViewModeChanged and paging then call BindingDataSource, which builds a query parameter from
 * those fields, runs the matching TradeTakeoverDal query on a worker thread and replaces the list
 * and total for the active view. Row actions go to an edit route, delete pending receipts, set a
 * non-pending receipt back to Pending, or open the trace-code drawer held by reference. Printing
 * works from the selected header rows, and Excel export works from the loaded header page.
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
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq.Expressions;
using Alignment = BootstrapBlazor.Components.Alignment;
using MouseEventArgs = Microsoft.AspNetCore.Components.Web.MouseEventArgs;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase;

[Route("/management/purchase-receive")]
public class PurchaseReceiveList : ComponentBase
{
    /// <summary>
    /// Supplies the default start and end of the date filter, both on first load and on reset.
    /// </summary>
    [Inject] private DateInitService DateInit { get; set; } = default!;
    [Inject] private ICurrentUser CurrentUser { get; set; } = default!;
    [Inject] private ModelCreatorService ModelCreator { get; set; } = default!;
    [Inject] private AntDesign.ModalService ModalService { get; set; } = default!;
    [Inject] private TradeTakeoverDal TradeTakeoverDal { get; set; } = default!;
    [Inject] private AppMessageService MessageService { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    /// <summary>
    /// Used by OnExportClick to stream the generated workbook file to the browser.
    /// </summary>
    [Inject] private DownloadService Download { get; set; } = default!;

    /// <summary>
    /// ShowPrintOverlay and PrintOverlayUrl are set together by OnPrintClick. The overlay is in the
    /// tree on every render; this flag decides whether it is visible.
    /// </summary>
    private bool ShowPrintOverlay;
    private string PrintOverlayUrl = string.Empty;
    private bool ShowTplDrawer;
    /// <summary>
    /// Filled by AddComponentReferenceCapture once the drawer has rendered, so it is unset before
    /// the first render completes; OnViewTraceCodesClick checks it for null.
    /// </summary>
    private OrderLineTraceCodeDrawer UcTraceCodeDrawer = default!;
    /// <summary>
    /// Set by the layout's selection-mode toggle and passed to the header table's IsMultipleSelect.
    /// The detail table always passes false.
    /// </summary>
    private bool vMultiSelect;
    private BootstrapBlazor.Components.Table<TakeoverMainDto> UcMainGrid = default!;
    /// <summary>
    /// Dates picked in the range picker. When querying, the end is widened to the following
    /// midnight so the whole end day is included.
    /// </summary>
    private DateTime? vStartTime;
    private DateTime? vEndTime;
    /// <summary>
    /// Adds the "show" class to the second audit-status block and the "expanded" class to the
    /// toggle span.
    /// </summary>
    private bool vShowAdvanced = false;
    /// <summary>
    /// Replaced as a whole by the header table's SelectedRowsChanged. Printing reads order numbers
    /// from it. Reset and reload do not clear it.
    /// </summary>
    private List<TakeoverMainDto> SelectedRows = new();
    private string vSupplierId = "";
    private string vOrderNo = "";
    private string vGoodsKeyword = "";
    /// <summary>
    /// -1 means no audit filter. The values 0, 1 and 2 are cast directly to AuditStatus in
    /// BindingDataSource, so they must match the radio values in AddAuditRadioGroup.
    /// </summary>
    private int vAuditFilter = -1;
    /// <summary>
    /// Holds "main" or "detail". The table, pager and query code test only for "main", so any other
    /// value takes the detail path. The search area tests only for "detail".
    /// </summary>
    private string vViewMode = "main";
    /// <summary>
    /// Holds only the current page returned by the query. Row numbering and Excel export both read
    /// from this list.
    /// </summary>
    private List<TakeoverMainDto> OrdMainList = new();
    private List<TakeoverListDto> DetailList = new();
    /// <summary>
    /// Each view has its own pager, so switching tabs keeps each view's page size. The PageIndex
    /// and PageSize values are changed in place through the callbacks wired in AddPagination.
    /// </summary>
    private AppPagination vPagerInfo = new AppPagination { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, Total = 0 };
    private AppPagination vDetailPagerInfo = new AppPagination { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, Total = 0 };

    /// <summary>
    /// True while BindingDataSource runs. BuildTableContent draws a spinner overlay on top of the
    /// table while it is set.
    /// </summary>
    private bool Loading;

    /// <summary>
    /// The frame container wraps the title bar with the view tabs and a ListPageLayout whose slots
    /// are filled by the Build* methods. The print overlay, template drawer and trace drawer sit
    /// outside the frame as siblings. Numbering inside each RenderFragment lambda starts again at 0
    /// because each lambda writes to its own builder scope.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
        {
            frame.OpenElement(0, "div");
            frame.AddAttribute(1, "class", "list-page-title-bar");
            frame.AddMarkupContent(2, "<div class=\"page-title\">采购收货验收</div>");
            frame.OpenComponent<ListViewModeTabs>(3);
            frame.AddAttribute(4, "Value", vViewMode);
            frame.AddAttribute(5, "OnTabChanged", EventCallback.Factory.Create<string>(this, OnViewModeChanged));
            frame.CloseComponent();
            frame.CloseElement();

            frame.OpenComponent<ListPageLayout>(6);
            // The callback only writes the field. Because it is an EventCallback bound to this
            // component, a re-render follows and the header table receives the new
            // IsMultipleSelect.
            frame.AddAttribute(7, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, new Action<bool>(v => vMultiSelect = v)));
            frame.AddAttribute(8, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
            frame.AddAttribute(9, "OnPrintSettings", EventCallback.Factory.Create(this, OnPrintSettings));
            // Method groups are cast to RenderFragment. Each one reads the current field values
            // whenever the layout renders that slot.
            frame.AddAttribute(10, "SearchContent", (RenderFragment)BuildSearchContent);
            frame.AddAttribute(11, "ButtonContent", (RenderFragment)BuildButtonContent);
            frame.AddAttribute(12, "TableContent", (RenderFragment)BuildTableContent);
            frame.AddAttribute(13, "PaginationContent", (RenderFragment)BuildPaginationContent);
            frame.CloseComponent();
        }));
        builder.CloseComponent();

        // The numbering here continues after the frame container's 0–1. Each number must be unique
        // and fixed within this builder so the diff can match frames between renders.
        builder.OpenComponent<DocPrintOverlay>(2);
        builder.AddAttribute(3, "Visible", ShowPrintOverlay);
        builder.AddAttribute(4, "Url", PrintOverlayUrl);
        builder.AddAttribute(5, "OnClose", EventCallback.Factory.Create(this, OnPrintOverlayClose));
        builder.CloseComponent();

        builder.OpenComponent<DocumentTemplateDrawer>(6);
        // Uses the same module constant that OnPrintClick passes to DocPrintOverlay.BuildUrl, so
        // the drawer and the print overlay share one template module.
        builder.AddAttribute(7, "Module", ConstDefinition.PrintTemplateModuleTakeover);
        builder.AddAttribute(8, "Visible", ShowTplDrawer);
        builder.AddAttribute(9, "OnClose", EventCallback.Factory.Create(this, () => ShowTplDrawer = false));
        builder.CloseComponent();

        // No parameters are passed. The drawer is driven through ShowAsync on the captured
        // reference.
        builder.OpenComponent<OrderLineTraceCodeDrawer>(10);
        builder.AddComponentReferenceCapture(11, value => UcTraceCodeDrawer = (OrderLineTraceCodeDrawer)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays out one row with the date range, supplier, order number, the goods keyword in detail
    /// view only, an inline audit-status group and the action buttons. Below it is a collapsible
    /// block with a second audit-status group. Both groups are bound to vAuditFilter, so they
    /// always show the same choice.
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
        builder.AddMarkupContent(8, "<span>收货日期：</span>");
        builder.OpenComponent<DateRangePicker>(9);
        // OnChanged runs OnSearchClick, so picking a range reloads from page 1 without pressing
        // the query button.
        builder.AddAttribute(10, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
        builder.AddAttribute(11, "StartValue", vStartTime);
        builder.AddAttribute(12, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, new Action<DateTime?>(v => vStartTime = v)));
        builder.AddAttribute(13, "EndValue", vEndTime);
        builder.AddAttribute(14, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, new Action<DateTime?>(v => vEndTime = v)));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "search-label");
        builder.AddMarkupContent(17, "<span>供货商：</span>");
        builder.OpenComponent<SupplierSelect>(18);
        builder.AddAttribute(19, "Title", "选择供货商");
        builder.AddAttribute(20, "Value", vSupplierId);
        builder.AddAttribute(21, "ValueChanged", EventCallback.Factory.Create<string>(this, new Action<string>(v => vSupplierId = v)));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "style", "max-width:200px; min-width:100px; flex:1;");
        AddSearchInput(builder, 24, "收货单号", vOrderNo, v => vOrderNo = v, () => vOrderNo);
        builder.CloseElement();

        // Only the detail query has a Keyword parameter. After switching back to the header view,
        // vGoodsKeyword keeps its text but is not sent.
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
        // Sequence 31 here and 50 in the collapsible block keep the two radio-group instances as
        // separate frames in the same builder.
        AddAuditRadioGroup(builder, 31);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "search-actions");
        builder.OpenComponent<AntDesign.Button>(34);
        builder.AddAttribute(35, "Type", "primary");
        builder.AddAttribute(36, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        builder.AddAttribute(37, "ChildContent", (RenderFragment)(content => content.AddContent(0, "查询")));
        builder.CloseComponent();
        builder.OpenComponent<AntDesign.Button>(38);
        builder.AddAttribute(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
        builder.AddAttribute(40, "ChildContent", (RenderFragment)(content => content.AddContent(0, "重置")));
        builder.CloseComponent();
        builder.OpenElement(41, "span");
        builder.AddAttribute(42, "class", "search-expand-toggle " + (vShowAdvanced ? "expanded" : ""));
        // The click only flips the flag. The re-render that follows rebuilds the class strings on
        // this span and on the collapsible block.
        builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => vShowAdvanced = !vShowAdvanced));
        builder.AddContent(44, "更多查询条件");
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
    /// The region gives the input its own sequence space, so the fixed numbers 0–5 cannot clash
    /// with the caller's. The caller passes the current value, a setter and an expression, and all
    /// three must refer to the same field. Pressing Enter starts a search.
    /// </summary>
    private void AddSearchInput(RenderTreeBuilder builder, int sequence, string placeholder, string value, Action<string> setValue, Expression<Func<string>> valueExpression)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<AntDesign.Input<string>>(0);
        builder.AddAttribute(1, "Placeholder", placeholder);
        builder.AddAttribute(2, "OnPressEnter", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchClick));
        builder.AddAttribute(3, "Value", value);
        builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.AddAttribute(5, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Choosing a status reloads at once through OnSearchClick. The int passed to OnChange is
    /// discarded; the query reads vAuditFilter, which ValueChanged writes.
    /// </summary>
    private void AddAuditRadioGroup(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<AntDesign.RadioGroup<int>>(0);
        builder.AddAttribute(1, "ButtonStyle", AntDesign.RadioButtonStyle.Solid);
        builder.AddAttribute(2, "Class", "audit-status-radio");
        builder.AddAttribute(3, "OnChange", EventCallback.Factory.Create<int>(this, async _ => await OnSearchClick()));
        builder.AddAttribute(4, "Value", vAuditFilter);
        builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<int>(this, new Action<int>(v => vAuditFilter = v)));
        builder.AddAttribute(6, "ValueExpression", (Expression<Func<int>>)(() => vAuditFilter));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(radios =>
        {
            // -1 is the "all" sentinel that leaves the query unfiltered. 0, 1 and 2 become
            // AuditStatus values.
            AddAuditRadio(radios, 0, -1, "全部");
            AddAuditRadio(radios, 1, 0, "待审核");
            AddAuditRadio(radios, 2, 1, "已审核");
            AddAuditRadio(radios, 3, 2, "审核拒绝");
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private static void AddAuditRadio(RenderTreeBuilder builder, int sequence, int value, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<AntDesign.Radio<int>>(0);
        builder.AddAttribute(1, "RadioButton", true);
        builder.AddAttribute(2, "Value", value);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Both toolbar buttons go through AddPermButton with the action keys "Add" and "Export".
    /// Whether the button shows is left to PermView for that key.
    /// </summary>
    private void BuildButtonContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex justify-start gap-2");
        AddPermButton(builder, 2, "Add", "primary", "plus", "新增收货单", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
        AddPermButton(builder, 3, "Export", null, "download", "导出Excel", EventCallback.Factory.Create<MouseEventArgs>(this, OnExportClick));
        builder.CloseElement();
    }

    /// <summary>
    /// When buttonType is null, the Type attribute is left out and the Button keeps its default
    /// style. Skipping sequence 1 is allowed because the numbers only have to be fixed and
    /// increasing.
    /// </summary>
    private static void AddPermButton(RenderTreeBuilder builder, int sequence, string action, string? buttonType, string icon, string text, EventCallback<MouseEventArgs> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<PermView>(0);
        builder.AddAttribute(1, "Action", action);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(perm =>
        {
            perm.OpenComponent<AntDesign.Button>(0);
            if (buttonType != null)
                perm.AddAttribute(1, "Type", buttonType);
            perm.AddAttribute(2, "OnClick", onClick);
            perm.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<AntDesign.Icon>(0);
                content.AddAttribute(1, "Type", icon);
                content.CloseComponent();
                content.AddContent(2, text);
            }));
            perm.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The two tables use different sequence numbers, so switching views replaces the component
    /// instead of diffing a header table into a line table. The loading overlay follows at sequence
    /// 2, after either table.
    /// </summary>
    private void BuildTableContent(RenderTreeBuilder builder)
    {
        if (vViewMode == "main")
            BuildMainTable(builder, 0);
        else
            BuildDetailTable(builder, 1);

        if (Loading)
        {
            builder.AddMarkupContent(2, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div><span>数据加载中...</span></div></div>");
        }
    }

    /// <summary>
    /// Sets up a virtual-scrolling header table with a fixed row height. The table's own paging is
    /// turned off because paging is done by the server query through AddPagination. Row selection
    /// is bound both ways to SelectedRows.
    /// </summary>
    private void BuildMainTable(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<BootstrapBlazor.Components.Table<TakeoverMainDto>>(0);
        builder.AddAttribute(1, "ColumnMinWidth", (int?)200);
        builder.AddAttribute(2, "Items", (IEnumerable<TakeoverMainDto>)OrdMainList);
        builder.AddAttribute(3, "IsSort", "false");
        builder.AddAttribute(4, "Height", (int?)600);
        builder.AddAttribute(5, "IsBordered", true);
        builder.AddAttribute(6, "ShowEmpty", true);
        builder.AddAttribute(7, "EmptyText", "未查询到相关数据");
        builder.AddAttribute(8, "IsMultipleSelect", vMultiSelect);
        builder.AddAttribute(9, "ShowToolbar", false);
        builder.AddAttribute(10, "ShowSearch", false);
        builder.AddAttribute(11, "ShowExtendButtons", false);
        builder.AddAttribute(12, "ShowDefaultButtons", false);
        builder.AddAttribute(13, "IsPagination", false);
        builder.AddAttribute(14, "ClickToSelect", true);
        builder.AddAttribute(15, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
        builder.AddAttribute(16, "RowHeight", 42f);
        builder.AddAttribute(17, "SelectedRows", SelectedRows);
        builder.AddAttribute(18, "SelectedRowsChanged", EventCallback.Factory.Create<List<TakeoverMainDto>>(this, new Action<List<TakeoverMainDto>>(rows => SelectedRows = rows)));
        // The context item only supplies each column's Field, setter and expression binding. Where
        // a column has a template, its cell content is drawn from item.Row.
        builder.AddAttribute(19, "TableColumns", (RenderFragment<TakeoverMainDto>)(context => columns =>
        {
            // Shows a running number across pages: position on the page plus the rows of the
            // earlier pages. For example, on page 3 with 20 rows per page, the third row shows 2 +
            // 1 + 40 = 43.
            AddColumn<TakeoverMainDto, Guid>(columns, 0, "序号", 60, Alignment.Center, false,
                context.Id, v => context.Id = v, () => context.Id,
                item => cell => cell.AddContent(0, OrdMainList.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize));
            AddColumn<TakeoverMainDto, string>(columns, 1, "收货单号", 180, null, false,
                context.OrderNo, v => context.OrderNo = v, () => context.OrderNo);
            AddColumn<TakeoverMainDto, DateTime>(columns, 2, "收货时间", 110, null, false,
                context.OrderTime, v => context.OrderTime = v, () => context.OrderTime,
                item => cell => cell.AddContent(0, item.Row.OrderTime.ToString("yyyy-MM-dd")));
            AddColumn<TakeoverMainDto, string>(columns, 3, "供货商", null, null, false,
                context.SupplierName, v => context.SupplierName = v, () => context.SupplierName);
            AddColumn<TakeoverMainDto, string>(columns, 4, "采购员", 90, null, false,
                context.PurchaserName, v => context.PurchaserName = v, () => context.PurchaserName);
            AddColumn<TakeoverMainDto, string>(columns, 5, "收货员", 90, null, false,
                context.TakeoverName, v => context.TakeoverName = v, () => context.TakeoverName);
            // Writes a currency sign and then the amount with two decimals and culture grouping.
            // For example, 1234.5 shows as 1,234.50 under a culture that uses comma grouping.
            AddColumn<TakeoverMainDto, decimal>(columns, 6, "总金额", 120, Alignment.Right, false,
                context.TotalAmt, v => context.TotalAmt = v, () => context.TotalAmt,
                item => cell =>
                {
                    cell.AddMarkupContent(0, "¥");
                    cell.AddContent(1, item.Row.TotalAmt.ToString("N2"));
                });
            // The tag colour and text both come from StatusTagHelper for the row's audit status.
            // The next column does the same for the receipt status.
            AddColumn<TakeoverMainDto, AuditStatus>(columns, 7, "审核状态", 100, Alignment.Center, false,
                context.AuditStatus, v => context.AuditStatus = v, () => context.AuditStatus,
                item => StatusTag(StatusTagHelper.AuditStatusColor(item.Row.AuditStatus), StatusTagHelper.AuditStatusText(item.Row.AuditStatus)));
            AddColumn<TakeoverMainDto, TakeoverStatus>(columns, 8, "验收状态", 100, Alignment.Center, false,
                context.TakeoverStatus, v => context.TakeoverStatus = v, () => context.TakeoverStatus,
                item => StatusTag(StatusTagHelper.TakeoverStatusColor(item.Row.TakeoverStatus), StatusTagHelper.TakeoverStatusText(item.Row.TakeoverStatus)));
            AddColumn<TakeoverMainDto, string>(columns, 9, "来源采购单", 150, null, false,
                context.PurchaseOrderNo, v => context.PurchaseOrderNo = v, () => context.PurchaseOrderNo);
            AddColumn<TakeoverMainDto, string>(columns, 10, "复核员", 90, null, false,
                context.AuditorName, v => context.AuditorName = v, () => context.AuditorName);
            AddColumn<TakeoverMainDto, string>(columns, 11, "审核意见", 150, null, false,
                context.AuditRemark, v => context.AuditRemark = v, () => context.AuditRemark);
            AddColumn<TakeoverMainDto, string>(columns, 12, "备注", 200, null, false,
                context.Remark, v => context.Remark = v, () => context.Remark);
            AddColumn<TakeoverMainDto, Guid>(columns, 13, "操作", 140, null, true,
                context.Id, v => context.Id = v, () => context.Id,
                item => cell =>
                {
                    // Pending rows get edit and delete links, each behind its own PermView action.
                    // Every other status gets a detail link with no permission wrapper, plus an
                    // undo-audit link behind the "Audit" action.
                    var isPending = item.Row.AuditStatus == AuditStatus.Pending;
                    cell.OpenElement(0, "div");
                    cell.AddAttribute(1, "class", "action-btns");
                    if (isPending)
                    {
                        AddPermLink(cell, 2, "Edit", "btn-action-edit", "编辑", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(item.Row)));
                        AddPermLink(cell, 3, "Delete", "btn-action-delete", "删除", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeleteClick(item.Row)));
                    }
                    else
                    {
                        cell.OpenElement(4, "a");
                        cell.AddAttribute(5, "class", "btn-action-detail");
                        cell.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDetailClick(item.Row)));
                        cell.AddContent(7, "详情");
                        cell.CloseElement();
                        AddPermLink(cell, 8, "Audit", "btn-action-edit", "撤销审核", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnUnAuditClick(item.Row)));
                    }
                    cell.CloseElement();
                });
        }));
        builder.AddComponentReferenceCapture(20, value => UcMainGrid = (BootstrapBlazor.Components.Table<TakeoverMainDto>)value);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Shows receipt lines. Selection and click-to-select are both off, so nothing here feeds
    /// SelectedRows or printing. Most cells are drawn by DetailSpan with their own CSS class.
    /// </summary>
    private void BuildDetailTable(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<BootstrapBlazor.Components.Table<TakeoverListDto>>(0);
        builder.AddAttribute(1, "Items", (IEnumerable<TakeoverListDto>)DetailList);
        builder.AddAttribute(2, "IsSort", "false");
        builder.AddAttribute(3, "Height", (int?)600);
        builder.AddAttribute(4, "IsBordered", true);
        builder.AddAttribute(5, "ShowEmpty", true);
        builder.AddAttribute(6, "EmptyText", "未查询到相关数据");
        builder.AddAttribute(7, "IsMultipleSelect", false);
        builder.AddAttribute(8, "ShowToolbar", false);
        builder.AddAttribute(9, "ShowSearch", false);
        builder.AddAttribute(10, "ShowExtendButtons", false);
        builder.AddAttribute(11, "ShowDefaultButtons", false);
        builder.AddAttribute(12, "IsPagination", false);
        builder.AddAttribute(13, "ClickToSelect", false);
        builder.AddAttribute(14, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
        builder.AddAttribute(15, "RowHeight", 42f);
        builder.AddAttribute(16, "TableColumns", (RenderFragment<TakeoverListDto>)(context => columns =>
        {
            // OrderNo is bound only so the column has a field. The template shows the same running
            // number as the header table, computed with the detail pager.
            AddColumn<TakeoverListDto, string>(columns, 0, "序号", 60, Alignment.Center, false,
                context.OrderNo, v => context.OrderNo = v, () => context.OrderNo,
                item => cell => cell.AddContent(0, DetailList.IndexOf(item.Row) + 1 + (vDetailPagerInfo.PageIndex - 1) * vDetailPagerInfo.PageSize));
            AddColumn(columns, 1, "收货单号", 170, null, false,
                context.OrderNo, v => context.OrderNo = v, () => context.OrderNo,
                DetailSpan<string>("detail-orderno", row => row.OrderNo));
            AddColumn(columns, 2, "收货日期", 100, null, false,
                context.OrderTime, v => context.OrderTime = v, () => context.OrderTime,
                DetailSpan<DateTime>("detail-date", row => row.OrderTime.ToString("yyyy-MM-dd")));
            AddColumn<TakeoverListDto, string>(columns, 3, "供货商", 180, null, false,
                context.SupplierName, v => context.SupplierName = v, () => context.SupplierName);
            AddColumn(columns, 4, "商品编码", 110, null, false,
                context.GoodCode, v => context.GoodCode = v, () => context.GoodCode,
                DetailSpan<string>("detail-goodcode", row => row.GoodCode));
            AddColumn(columns, 5, "商品名称", 180, null, false,
                context.GoodName, v => context.GoodName = v, () => context.GoodName,
                DetailSpan<string>("detail-goodname", row => row.GoodName));
            AddColumn(columns, 6, "规格", 120, null, false,
                context.Spec, v => context.Spec = v, () => context.Spec,
                DetailSpan<string>("detail-spec", row => row.Spec));
            AddColumn<TakeoverListDto, string>(columns, 7, "商品类型", 100, Alignment.Center, false,
                context.GoodTypeName, v => context.GoodTypeName = v, () => context.GoodTypeName,
                item => cell =>
                {
                    // The span is emitted only when a type name exists; otherwise the cell stays
                    // empty.
                    if (!string.IsNullOrEmpty(item.Row.GoodTypeName))
                    {
                        cell.OpenElement(0, "span");
                        cell.AddAttribute(1, "class", "detail-good-type");
                        cell.AddContent(2, item.Row.GoodTypeName);
                        cell.CloseElement();
                    }
                });
            AddColumn(columns, 8, "批号", 110, null, false,
                context.BatchNo, v => context.BatchNo = v, () => context.BatchNo,
                DetailSpan<string>("detail-batchno", row => row.BatchNo));
            // A default DateTime is shown as "-" instead of a formatted date. The expiry column
            // below does the same.
            AddColumn(columns, 9, "生产日期", 100, null, false,
                context.MftDate, v => context.MftDate = v, () => context.MftDate,
                DetailSpan<DateTime>("detail-date", row => row.MftDate != default ? row.MftDate.ToString("yyyy-MM-dd") : "-"));
            AddColumn(columns, 10, "有效期至", 100, null, false,
                context.UsefulDate, v => context.UsefulDate = v, () => context.UsefulDate,
                DetailSpan<DateTime>("detail-date", row => row.UsefulDate != default ? row.UsefulDate.ToString("yyyy-MM-dd") : "-"));
            AddColumn(columns, 11, "数量", 90, Alignment.Center, false,
                context.Quantity, v => context.Quantity = v, () => context.Quantity,
                DetailSpan<int>("detail-qty", row => row.Quantity.ToString()));
            AddColumn(columns, 12, "单价", 100, Alignment.Right, false,
                context.Price, v => context.Price = v, () => context.Price,
                DetailSpan<decimal>("detail-price", row => "¥" + row.Price.ToString("N2")));
            AddColumn(columns, 13, "金额", 120, Alignment.Right, false,
                context.TotalAmt, v => context.TotalAmt = v, () => context.TotalAmt,
                DetailSpan<decimal>("detail-amount-big", row => "¥" + row.TotalAmt.ToString("N2")));
            AddColumn<TakeoverListDto, AuditStatus>(columns, 14, "审核状态", 100, Alignment.Center, false,
                context.MainAuditStatus, v => context.MainAuditStatus = v, () => context.MainAuditStatus,
                item => StatusTag(StatusTagHelper.AuditStatusColor(item.Row.MainAuditStatus), StatusTagHelper.AuditStatusText(item.Row.MainAuditStatus)));
            // The column is fixed and holds a single trace-code link that passes the line row to
            // OnViewTraceCodesClick.
            AddColumn<TakeoverListDto, Guid>(columns, 15, "操作", 80, null, true,
                context.Id, v => context.Id = v, () => context.Id,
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
                });
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Emits a TableColumn bound through Field, FieldChanged and FieldExpression. Width, Align and
    /// Fixed are added only when given, so otherwise the column keeps the component's defaults; for
    /// example, the supplier column passes no width. The class/new() constraint matches
    /// TableColumn's item type.
    /// </summary>
    private void AddColumn<TItem, TType>(RenderTreeBuilder builder, int sequence, string text, int? width, Alignment? align, bool isFixed,
        TType field, Action<TType> setField, Expression<Func<TType>> fieldExpression,
        RenderFragment<TableColumnContext<TItem, TType>>? template = null) where TItem : class, new()
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<TItem, TType>>(0);
        builder.AddAttribute(1, "Text", text);
        if (width.HasValue)
            builder.AddAttribute(2, "Width", width);
        if (align.HasValue)
            builder.AddAttribute(3, "Align", align);
        if (isFixed)
            builder.AddAttribute(4, "Fixed", true);
        builder.AddAttribute(5, "Field", field);
        builder.AddAttribute(6, "FieldChanged", EventCallback.Factory.Create<TType>(this, setField));
        builder.AddAttribute(7, "FieldExpression", fieldExpression);
        if (template != null)
            builder.AddAttribute(8, "Template", template);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// TType only fixes the column's value type. The text comes from the whole row, so a column can
    /// format or replace its value, for example "-" for a missing date.
    /// </summary>
    private static RenderFragment<TableColumnContext<TakeoverListDto, TType>> DetailSpan<TType>(string cssClass, Func<TakeoverListDto, string> text)
        => item => cell =>
        {
            cell.OpenElement(0, "span");
            cell.AddAttribute(1, "class", cssClass);
            cell.AddContent(2, text(item.Row));
            cell.CloseElement();
        };

    /// <summary>
    /// The caller works out the colour and text from the row's status and passes them in. This
    /// method only wraps them in a Tag.
    /// </summary>
    private static RenderFragment StatusTag(string color, string text) => tag =>
    {
        tag.OpenComponent<AntDesign.Tag>(0);
        tag.AddAttribute(1, "Color", color);
        tag.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        tag.CloseComponent();
    };

    /// <summary>
    /// Works like AddPermButton but draws a plain link, so the PermView action key decides whether
    /// each row action appears.
    /// </summary>
    private static void AddPermLink(RenderTreeBuilder builder, int sequence, string action, string cssClass, string text, EventCallback<MouseEventArgs> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<PermView>(0);
        builder.AddAttribute(1, "Action", action);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(link =>
        {
            link.OpenElement(0, "a");
            link.AddAttribute(1, "class", cssClass);
            link.AddAttribute(2, "onclick", onClick);
            link.AddContent(3, text);
            link.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Shows the pager of the active view. The different sequence numbers keep the two pager
    /// instances as distinct frames.
    /// </summary>
    private void BuildPaginationContent(RenderTreeBuilder builder)
    {
        if (vViewMode == "main")
            AddPagination(builder, 0, vPagerInfo);
        else
            AddPagination(builder, 1, vDetailPagerInfo);
    }

    /// <summary>
    /// pager refers to one of the two AppPagination fields, so the index and size callbacks change
    /// that field in place. OnPageChanged then reloads, and BindingDataSource reads the updated
    /// values.
    /// </summary>
    private void AddPagination(RenderTreeBuilder builder, int sequence, AppPagination pager)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<ListPagePagination>(0);
        builder.AddAttribute(1, "Total", pager.Total);
        builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
        builder.AddAttribute(3, "PageIndex", pager.PageIndex);
        builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, new Action<int>(v => pager.PageIndex = v)));
        builder.AddAttribute(5, "PageSize", pager.PageSize);
        builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, new Action<int>(v => pager.PageSize = v)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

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
    /// Queries the active view with the current filters and pager, and replaces its list and total.
    /// Any exception is shown as an error message, and the list and total keep their previous
    /// contents.
    /// </summary>
    private async Task BindingDataSource()
    {
        try
        {
            // Renders once with Loading set, then waits briefly so the overlay can appear before
            // the query starts.
            Loading = true;
            await InvokeAsync(StateHasChanged);
            await Task.Delay(50);
            if (vViewMode == "main")
            {
                var param = ModelCreator.Create<GetTakeoverMainParam>();
                // A blank supplier or order number is sent as null, so it does not filter.
                param.SupplierId = string.IsNullOrWhiteSpace(vSupplierId) ? null : vSupplierId;
                param.OrderNo = string.IsNullOrWhiteSpace(vOrderNo) ? null : vOrderNo;
                param.StartTime = vStartTime;
                // Widens the end to the next midnight. For example, an end of day D at 15:30
                // becomes 00:00 on day D+1, so every receipt on day D falls inside the range. A
                // null end stays null.
                param.EndTime = vEndTime?.Date.AddDays(1);
                param.PagerInfo = new PagerInfo { PageIndex = vPagerInfo.PageIndex, PageSize = vPagerInfo.PageSize };
                // AuditStatus is set only for 0–2. The -1 sentinel leaves it unset.
                if (vAuditFilter >= 0) param.AuditStatus = (AuditStatus)vAuditFilter;
                // The DAL call is synchronous, so it runs on the thread pool to keep the render
                // thread free.
                var result = await Task.Run(() => TradeTakeoverDal.GetTakeoverMainList(param));
                // A null result gives an empty list and a total of 0 instead of failing.
                OrdMainList = result?.Values ?? new List<TakeoverMainDto>();
                vPagerInfo.Total = (int)(result?.TotalCount ?? 0);
            }
            else
            {
                var param = ModelCreator.Create<GetTakeoverDetailListParam>();
                param.SupplierId = string.IsNullOrWhiteSpace(vSupplierId) ? null : vSupplierId;
                param.OrderNo = string.IsNullOrWhiteSpace(vOrderNo) ? null : vOrderNo;
                // Unlike the supplier and order number, the keyword is sent as an empty string,
                // not null, when blank.
                param.Keyword = vGoodsKeyword ?? "";
                param.StartTime = vStartTime;
                param.EndTime = vEndTime?.Date.AddDays(1);
                param.PagerInfo = new PagerInfo { PageIndex = vDetailPagerInfo.PageIndex, PageSize = vDetailPagerInfo.PageSize };
                if (vAuditFilter >= 0) param.AuditStatus = (AuditStatus)vAuditFilter;
                var result = await Task.Run(() => TradeTakeoverDal.GetTakeoverDetailList(param));
                DetailList = result?.Values ?? new List<TakeoverListDto>();
                vDetailPagerInfo.Total = (int)(result?.TotalCount ?? 0);
            }
        }
        catch (Exception ex)
        {
            await MessageService.Error("加载失败: " + ex.Message);
        }
        finally
        {
            // Clearing the flag does not render by itself. The redraw comes when the calling event
            // handler or initialisation finishes.
            Loading = false;
        }
    }

    /// <summary>
    /// Both pagers go back to page 1, so the hidden view also starts from its first page when it is
    /// next shown.
    /// </summary>
    private async Task OnSearchClick()
    {

        vPagerInfo.PageIndex = 1;
        vDetailPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// Restores every filter to its default and reloads the active view. The view mode and
    /// SelectedRows are left as they are.
    /// </summary>
    private async Task OnResetClick()
    {

        vSupplierId = ""; vOrderNo = ""; vGoodsKeyword = "";
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        vAuditFilter = -1; vPagerInfo.PageIndex = 1; vDetailPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// Only the newly chosen view's pager goes back to page 1 before reloading. All filters carry
    /// over between views.
    /// </summary>
    private async Task OnViewModeChanged(string mode)
    {
        vViewMode = mode;
        if (mode == "main") vPagerInfo.PageIndex = 1; else vDetailPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// Passes forceLoad false and replace false, so the app navigates internally and the list stays
    /// in browser history.
    /// </summary>
    private void OnAddClick() => NavigationManager.NavigateTo("/management/purchase-receive/edit", false, false);

    private void OnEditClick(TakeoverMainDto item) => NavigationManager.NavigateTo($"/management/purchase-receive/edit/{item.OrderNo}", false, false);

    /// <summary>
    /// Uses the same edit route as OnEditClick, with readonly=1 added to the query string.
    /// </summary>
    private void OnDetailClick(TakeoverMainDto item) => NavigationManager.NavigateTo($"/management/purchase-receive/edit/{item.OrderNo}?readonly=1", false, false);

    /// <summary>
    /// Opens the trace-code drawer for one receipt line, passing it the line's identity, goods
    /// data, batch and quantity. It does nothing if the drawer reference has not been captured yet.
    /// </summary>
    private async Task OnViewTraceCodesClick(TakeoverListDto item)
    {
        if (UcTraceCodeDrawer is null)
            return;

        await UcTraceCodeDrawer.ShowAsync(
            OrderType.Takeover,
            item.OrderNo,
            item.Id.ToString(),
            item.GoodCode,
            item.GoodName,
            item.Spec,
            item.Factory,
            item.BatchNo,
            item.Quantity,
            item.IsChaiLing);
    }

    /// <summary>
    /// Asks for confirmation first and only then checks the status. An already pending receipt gets
    /// a warning instead of a write. Otherwise the whole row is sent with AuditStatus set to
    /// Pending, and the list reloads on success.
    /// </summary>
    private async Task OnUnAuditClick(TakeoverMainDto item)
    {
        if (!await MessageService.ConfirmAsync($"确定要撤销收货单【{item.OrderNo}】的审核状态吗？", "撤销审核", "确认撤销", "取消", "danger"))
            return;
        try
        {
            if (item.AuditStatus == AuditStatus.Pending) { await MessageService.Warning("当前单据尚未审核，无需撤销！"); return; }
            var auditParam = ModelCreator.Create<AuditTakeoverParam>();
            auditParam.Order = item; auditParam.AuditStatus = AuditStatus.Pending;
            await Task.Run(() => TradeTakeoverDal.AuditTakeover(auditParam));
            await MessageService.Success("撤销审核成功"); await BindingDataSource();
        }
        catch (Exception ex) { await MessageService.Error("撤销审核失败: " + ex.Message); }
    }

    /// <summary>
    /// Order numbers of the selected header rows. Blank or whitespace-only numbers are dropped, so
    /// the result can be empty even when rows are selected.
    /// </summary>
    private List<string> GetSelectedOrderNos()
    {
        return SelectedRows
            .Where(r => !string.IsNullOrWhiteSpace(r.OrderNo))
            .Select(r => r.OrderNo)
            .ToList();
    }

    /// <summary>
    /// Builds the overlay URL from the print module and the selected order numbers, then shows the
    /// overlay. With nothing selected it only warns.
    /// </summary>
    private async Task OnPrintClick()
    {
        try
        {
            var orderNos = GetSelectedOrderNos();
            if (orderNos.Count == 0)
            {
                await MessageService.Warning("请先选择要打印的收货单");
                return;
            }

            PrintOverlayUrl = DocPrintOverlay.BuildUrl(
                ConstDefinition.PrintTemplateModuleTakeover,
                orderNos);
            ShowPrintOverlay = true;
        }
        catch (Exception ex)
        {
            await MessageService.Error("打印失败: " + ex.Message);
        }
    }

    /// <summary>
    /// Exports only the header rows loaded for the current page, even when the detail view is
    /// showing. It builds a workbook on a worker thread, saves it under the temp folder, then
    /// streams it to the browser.
    /// </summary>
    private async Task OnExportClick()
    {
        try
        {
            // This check ensures data.First() below has an element to read.
            if (OrdMainList.Count == 0) { await MessageService.Warning("当前列表无数据可导出"); return; }

            var exportPath = await Task.Run(() =>
            {
                var data = OrdMainList.Select(x => new
                {
                    收货单号 = x.OrderNo,
                    收货日期 = x.OrderTime.ToString("yyyy-MM-dd"),
                    供应商 = x.SupplierName,
                    采购员 = x.PurchaserName,
                    收货员 = x.TakeoverName,
                    总金额 = x.TotalAmt,
                    审核状态 = StatusTagHelper.AuditStatusText(x.AuditStatus),
                    验收状态 = StatusTagHelper.TakeoverStatusText(x.TakeoverStatus),
                    来源采购单 = x.PurchaseOrderNo,
                    审核意见 = x.AuditRemark,
                    备注 = x.Remark
                }).ToList();

                // The name carries a timestamp down to the second, so exports a second apart get
                // different files.
                var path = Path.Combine(Path.GetTempPath(), $"采购收货_{DateTime.Now:yyyyMMddHHmmss}.xlsx");
                using var wb = new XLWorkbook();
                var ws = wb.Worksheets.Add("采购收货");
                // The anonymous type's property names become the header row. Data rows start at
                // row 2 and columns at 1, because worksheet cells are 1-based.
                var props = data.First().GetType().GetProperties();
                for (int i = 0; i < props.Length; i++)
                    ws.Cell(1, i + 1).Value = props[i].Name;
                for (int i = 0; i < data.Count; i++)
                    for (int j = 0; j < props.Length; j++)
                        ws.Cell(i + 2, j + 1).Value = props[j].GetValue(data[i])?.ToString();
                wb.SaveAs(path);
                return path;
            });
            // The file stays open only while DownloadFromStreamAsync runs; await using closes it
            // afterwards.
            await using (var stream = File.OpenRead(exportPath))
            {
                await Download.DownloadFromStreamAsync(Path.GetFileName(exportPath), stream);
            }

            await MessageService.Success("导出成功");
        }
        catch (Exception ex) { await MessageService.Error("导出失败: " + ex.Message); }
    }

    /// <summary>
    /// Deletes a pending receipt. It checks the status before asking for confirmation, the reverse
    /// of OnUnAuditClick. On success it reloads the current page.
    /// </summary>
    private async Task OnDeleteClick(TakeoverMainDto item)
    {
        try
        {
            if (item.AuditStatus != AuditStatus.Pending) { await MessageService.Warning("已审核的收货单不允许删除"); return; }
            if (!await MessageService.ConfirmDeleteAsync($"确定要删除收货单「{item.OrderNo}」？", "确认删除")) return;
            // Unlike the other DAL calls, this one is awaited directly rather than run through
            // Task.Run. The receipt is identified by the current user's TenantId and the order
            // number.
            await TradeTakeoverDal.DeleteTakeoverOrderAsync(CurrentUser.TenantId, item.OrderNo);
            await MessageService.Success("删除成功");
            await BindingDataSource();
        }
        catch (Exception ex) { await MessageService.Error("删除失败: " + ex.Message); }
    }

    /// <summary>
    /// The layout's OnPrint slot is routed to OnPrintClick. The settings handler opens the template
    /// drawer, and the close handler hides the print overlay.
    /// </summary>
    private async Task OnPrint() => await OnPrintClick();
    private void OnPrintSettings() => ShowTplDrawer = true;
    private void OnPrintOverlayClose() => ShowPrintOverlay = false;
}
