/*
 * Lists purchase-in (stock receipt) orders in a Blazor page with two views: whole orders, or one
 * row per goods line. The search, pagination and table fragments all read the shared filter
 * fields, and every query goes through BindingDataSource, which builds a main-list or detail-list
 * parameter object according to vViewMode. Search, reset, view switch and page change each set
 * their page index as needed and then reload. Rows selected in the main view feed printing through
 * the print overlay. Export writes the rows currently loaded for the active view to an Excel file
 * and sends it to the browser.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BB = BootstrapBlazor.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase
{
    /// <summary>
    /// The component builds its markup in BuildRenderTree by hand, so every element's sequence
    /// number is fixed in code. The helper methods below take a base sequence and add offsets to
    /// it, so the bases passed in must leave enough room that two helpers in the same builder never
    /// share a number.
    /// </summary>
    [Route("/management/purchase-in")]
    public class PurchaseInList : ComponentBase
    {
        /// <summary>
        /// Provides the default start and end dates, used both on first load and on reset, so the
        /// two always agree.
        /// </summary>
        [Inject]  DateInitService DateInit { get; set; } = default!;
        [Inject] ICurrentUser? CurrentUser { get; set; }
        [Inject] ModelCreatorService ModelCreator { get; set; } = default!;
        [Inject] ModalService ModalService { get; set; } = default!;
        [Inject] TradeBuyinDal TradeBuyinDal { get; set; } = default!;
        [Inject] AppMessageService MessageService { get; set; } = default!;
        [Inject] NavigationManager NavigationManager { get; set; } = default!;
        [Inject] BB.DownloadService Download { get; set; } = default!;

        /// <summary>
        /// Controls the print preview overlay, and PrintOverlayUrl holds the page it shows;
        /// OnPrintClick sets both and OnPrintOverlayClose hides the overlay again.
        /// </summary>
        bool ShowPrintOverlay;
        string PrintOverlayUrl = string.Empty;
        /// <summary>
        /// Opens the print template drawer; the drawer's own OnClose sets this back to false.
        /// </summary>
        bool ShowTplDrawer;

        /// <summary>
        /// Each view keeps its own pager, so switching views does not overwrite the other view's
        /// page size or total. Total is filled from the count returned by the last query.
        /// </summary>
        AppPagination vPagerInfo = new() { PageIndex = 1, PageSize = Models.PagerInfo.DefaultListPageSize, Total = 0 };
        AppPagination vDetailPagerInfo = new() { PageIndex = 1, PageSize = Models.PagerInfo.DefaultListPageSize, Total = 0 };
        /// <summary>
        /// Holds the main-view rows picked in the grid. BindingDataSource replaces it with an empty
        /// list on every main reload, so a selection never spans pages or refreshes, and printing
        /// reads it through GetSelectedOrderNos.
        /// </summary>
        List<BuyinMainDto> SelectedRows = new();

        /// <summary>
        /// Empty or whitespace filter strings are sent to the query as null, which means no filter
        /// on that field.
        /// </summary>
        string? vSupplierId = "";
        string? vOrderNo = "";
        string vGoodsKeyword = "";
        /// <summary>
        /// -1 stands for all statuses; any value of 0 or more is cast directly to AuditStatus when
        /// the query is built.
        /// </summary>
        int vAuditFilter = -1;
        /// <summary>
        /// The views are told apart only by comparing this string with "main", so any other value,
        /// including "detail", selects the detail view in the table, the pagination and the query.
        /// </summary>
        string vViewMode = "main"; // "main" 或 "detail"

        List<BuyinMainDto> OrdMainList = new();
        List<BuyinListDto> DetailList = new();

        /// <summary>
        /// Filled by the reference capture in BuildRenderTree, and therefore null until the first
        /// render has finished.
        /// </summary>
        Shared.Components.OrderLineTraceCodeDrawer? UcTraceCodeDrawer;

        /// <summary>
        /// Set by the layout's selection mode switch and passed to the main grid as its
        /// multi-select flag.
        /// </summary>
        bool vMultiSelect;
        bool Loading;
        BB.Table<BuyinMainDto>? UcMainGrid;
        /// <summary>
        /// The date range filter; the end value is moved to the midnight after its day before it is
        /// sent, as described in BindingDataSource.
        /// </summary>
        DateTime? vStartTime;
        DateTime? vEndTime;
        /// <summary>
        /// Toggles the CSS class that shows the second audit radio group, the expanded copy in the
        /// search area.
        /// </summary>
        bool vShowAdvanced;

        // ==================== 页面布局 ====================

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The page frame holds the title bar with the view tabs and the list layout; the print
            // overlay, the template drawer and the trace code drawer are rendered as siblings
            // after the frame.
            builder.OpenComponent<Shared.FrameContainer>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
            {
                frame.OpenElement(2, "div");
                frame.AddAttribute(3, "class", "list-page-title-bar");
                frame.AddMarkupContent(4, "<div class=\"page-title\">采购入库</div>");
                // The tabs show vViewMode and report changes to OnViewModeChanged, which reloads
                // the data for the new view.
                frame.OpenComponent<Shared.Components.ListViewModeTabs>(5);
                frame.AddAttribute(6, "Value", vViewMode);
                frame.AddAttribute(7, "OnTabChanged", EventCallback.Factory.Create<string>(this, OnViewModeChanged));
                frame.CloseComponent();
                frame.CloseElement();

                // The layout receives four fragment slots as method groups, so each slot is
                // rebuilt from the current field values every time the page renders.
                frame.OpenComponent<Shared.ListPageLayout>(9);
                // Only stores the flag; the grid picks it up on the next render.
                frame.AddAttribute(10, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
                frame.AddAttribute(11, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
                frame.AddAttribute(12, "OnPrintSettings", EventCallback.Factory.Create(this, OnPrintSettings));
                frame.AddAttribute(13, "SearchContent", (RenderFragment)BuildSearchContent);
                frame.AddAttribute(14, "ButtonContent", (RenderFragment)BuildButtonContent);
                frame.AddAttribute(15, "TableContent", (RenderFragment)BuildTableContent);
                frame.AddAttribute(16, "PaginationContent", (RenderFragment)BuildPaginationContent);
                frame.CloseComponent();
            }));
            builder.CloseComponent();

            // Visibility and URL both come from fields set by OnPrintClick, so the overlay opens
            // on the render that follows a successful print request.
            builder.OpenComponent<Shared.Components.DocPrintOverlay>(20);
            builder.AddAttribute(21, "Visible", ShowPrintOverlay);
            builder.AddAttribute(22, "Url", PrintOverlayUrl);
            builder.AddAttribute(23, "OnClose", EventCallback.Factory.Create(this, OnPrintOverlayClose));
            builder.CloseComponent();

            // The module constant ties the drawer to the same buy-in print templates that
            // OnPrintClick uses to build the overlay URL.
            builder.OpenComponent<Shared.Components.DocumentTemplateDrawer>(30);
            builder.AddAttribute(31, "Module", Models.Common.Definitions.ConstDefinition.PrintTemplateModuleBuyin);
            builder.AddAttribute(32, "Visible", ShowTplDrawer);
            builder.AddAttribute(33, "OnClose", EventCallback.Factory.Create(this, () => ShowTplDrawer = false));
            builder.CloseComponent();

            // No parameters are passed to the drawer; it is driven only through the captured
            // reference in OnViewTraceCodesClick.
            builder.OpenComponent<Shared.Components.OrderLineTraceCodeDrawer>(40);
            builder.AddComponentReferenceCapture(41, r => UcTraceCodeDrawer = (Shared.Components.OrderLineTraceCodeDrawer)r);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the filter bar. The goods keyword box appears only in the detail view, and the
        /// audit status radios are rendered twice: inline, and in an expandable block under the
        /// bar. Both copies are bound to vAuditFilter, so they always show the same value.
        /// </summary>
        private void BuildSearchContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "search-area");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "search-row");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "search-conditions");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "search-label");
            builder.AddMarkupContent(12, "<span>入库日期：</span>");
            // Changing the range starts a search at once, so the picker's own value callbacks must
            // store the new dates before OnChanged fires, or the query uses the old range.
            builder.OpenComponent<Shared.Components.DateRangePicker>(13);
            builder.AddAttribute(14, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
            builder.AddAttribute(15, "StartValue", vStartTime);
            builder.AddAttribute(16, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vStartTime = v));
            builder.AddAttribute(17, "EndValue", vEndTime);
            builder.AddAttribute(18, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vEndTime = v));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "search-label");
            builder.AddMarkupContent(22, "<span>供货商：</span>");
            builder.OpenComponent<Shared.Components.SupplierSelect>(23);
            builder.AddAttribute(24, "Title", "选择供货商");
            builder.AddAttribute(25, "Value", vSupplierId);
            builder.AddAttribute(26, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vSupplierId = v));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "style", "max-width:200px; min-width:100px; flex:1;");
            // The getter lambda is the binding expression for the input; the null-forgiving
            // operator only satisfies the nullable string type.
            AddSearchInput(builder, 32, "入库单号", vOrderNo, v => vOrderNo = v, () => vOrderNo!);
            builder.CloseElement();

            // The keyword is used only by the detail query. When the user switches back to the
            // main view the text stays in the field but is not sent.
            if (vViewMode == "detail")
            {
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "style", "max-width:220px; min-width:140px; flex:1;");
                AddSearchInput(builder, 42, "商品名称/条码/批号", vGoodsKeyword, v => vGoodsKeyword = v, () => vGoodsKeyword);
                builder.CloseElement();
            }

            // Sequence 53 gives the inline radio group sequences 53 to 60, which stays below 90,
            // the next block at this level.
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "search-audit-inline");
            builder.AddMarkupContent(52, "<div class=\"search-label\"><span>审核状态：</span></div>");
            AddAuditRadioGroup(builder, 53);
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(90, "div");
            builder.AddAttribute(91, "class", "search-actions");
            builder.OpenComponent<Button>(92);
            builder.AddAttribute(93, "Type", "primary");
            builder.AddAttribute(94, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
            builder.AddAttribute(95, "ChildContent", (RenderFragment)(b => b.AddContent(0, "查询")));
            builder.CloseComponent();
            builder.OpenComponent<Button>(96);
            builder.AddAttribute(97, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
            builder.AddAttribute(98, "ChildContent", (RenderFragment)(b => b.AddContent(0, "重置")));
            builder.CloseComponent();
            builder.OpenElement(100, "span");
            // The class string always ends in a space when collapsed, which the layout CSS
            // tolerates; expanded adds a marker class used for styling.
            builder.AddAttribute(101, "class", "search-expand-toggle " + (vShowAdvanced ? "expanded" : ""));
            builder.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => vShowAdvanced = !vShowAdvanced));
            builder.AddContent(103, "更多查询条件");
            builder.OpenComponent<Icon>(104);
            builder.AddAttribute(105, "Type", "down");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // The expanded copy of the audit filter uses base 113, which keeps its offsets clear
            // of the inline copy at 53.
            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "search-audit-expand " + (vShowAdvanced ? "show" : ""));
            builder.AddMarkupContent(112, "<div class=\"search-label\"><span>审核状态：</span></div>");
            AddAuditRadioGroup(builder, 113);
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Renders an Ant Design text input that keeps its value through setValue and starts a
        /// search when Enter is pressed. It uses sequences seq to seq+5, so callers space their
        /// bases at least six apart.
        /// </summary>
        private void AddSearchInput(RenderTreeBuilder builder, int seq, string placeholder, string? value, Action<string> setValue, Expression<Func<string>> valueExpression)
        {
            builder.OpenComponent<Input<string>>(seq);
            builder.AddAttribute(seq + 1, "Placeholder", placeholder);
            builder.AddAttribute(seq + 2, "OnPressEnter", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchClick));
            builder.AddAttribute(seq + 3, "Value", value);
            // Each keystroke change only writes the field; no query runs until Enter or the search
            // button.
            builder.AddAttribute(seq + 4, "ValueChanged", EventCallback.Factory.Create(this, setValue));
            builder.AddAttribute(seq + 5, "ValueExpression", valueExpression);
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders the four audit status radio buttons and uses sequences seq to seq+7. The radio
        /// values are -1, 0, 1 and 2, matching how BindingDataSource reads vAuditFilter.
        /// </summary>
        private void AddAuditRadioGroup(RenderTreeBuilder builder, int seq)
        {
            builder.OpenComponent<RadioGroup<int>>(seq);
            builder.AddAttribute(seq + 1, "ButtonStyle", RadioButtonStyle.Solid);
            builder.AddAttribute(seq + 2, "Class", "audit-status-radio");
            // OnChange runs a fresh search from page 1, so picking a status both stores the value
            // through ValueChanged and reloads the list.
            builder.AddAttribute(seq + 3, "OnChange", EventCallback.Factory.Create<int>(this, _ => OnSearchClick()));
            builder.AddAttribute(seq + 4, "Value", vAuditFilter);
            builder.AddAttribute(seq + 5, "ValueChanged", EventCallback.Factory.Create<int>(this, v => vAuditFilter = v));
            builder.AddAttribute(seq + 6, "ValueExpression", (Expression<Func<int>>)(() => vAuditFilter));
            // Radio bases 0, 10, 20 and 30 leave room for the four sequences each radio uses.
            builder.AddAttribute(seq + 7, "ChildContent", (RenderFragment)(radios =>
            {
                AddAuditRadio(radios, 0, -1, "全部");
                AddAuditRadio(radios, 10, 0, "待审核");
                AddAuditRadio(radios, 20, 1, "已审核");
                AddAuditRadio(radios, 30, 2, "审核拒绝");
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Static because it reads no component state; the value and label arrive as arguments and
        /// are captured by the child fragment.
        /// </summary>
        private static void AddAuditRadio(RenderTreeBuilder builder, int seq, int value, string text)
        {
            builder.OpenComponent<Radio<int>>(seq);
            builder.AddAttribute(seq + 1, "RadioButton", true);
            builder.AddAttribute(seq + 2, "Value", value);
            builder.AddAttribute(seq + 3, "ChildContent", (RenderFragment)(b => b.AddContent(0, text)));
            builder.CloseComponent();
        }

        private void BuildButtonContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex justify-start gap-2");

            // The add button is rendered only where the permission view allows the Add action.
            builder.OpenComponent<Shared.Components.PermView>(2);
            builder.AddAttribute(3, "Action", "Add");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(perm =>
            {
                perm.OpenComponent<Button>(0);
                perm.AddAttribute(1, "Type", "primary");
                perm.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
                perm.AddAttribute(3, "ChildContent", (RenderFragment)(btn =>
                {
                    btn.OpenComponent<Icon>(0);
                    btn.AddAttribute(1, "Type", "plus");
                    btn.CloseComponent();
                    btn.AddContent(2, "新增入库单");
                }));
                perm.CloseComponent();
            }));
            builder.CloseComponent();

            // The export button is likewise wrapped in a permission view, here for the Export
            // action.
            builder.OpenComponent<Shared.Components.PermView>(10);
            builder.AddAttribute(11, "Action", "Export");
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(perm =>
            {
                perm.OpenComponent<Button>(0);
                perm.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnExportClick));
                perm.AddAttribute(2, "ChildContent", (RenderFragment)(btn =>
                {
                    btn.OpenComponent<Icon>(0);
                    btn.AddAttribute(1, "Type", "download");
                    btn.CloseComponent();
                    btn.AddContent(2, "导出Excel");
                }));
                perm.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void BuildTableContent(RenderTreeBuilder builder)
        {
            // Only one grid is built at a time; the main and detail grids use separate sequence
            // ranges (0 to 19 and 30 to 46) so the renderer treats them as different components
            // when the view changes.
            if (vViewMode == "main")
            {
                builder.OpenComponent<BB.Table<BuyinMainDto>>(0);
                builder.AddAttribute(1, "Items", OrdMainList);
                builder.AddAttribute(2, "IsSort", "false");
                builder.AddAttribute(3, "IsBordered", true);
                builder.AddAttribute(4, "ShowEmpty", true);
                builder.AddAttribute(5, "EmptyText", "未查询到相关数据");
                // Tied to the layout's selection mode switch; with ClickToSelect on, clicking a
                // row selects it.
                builder.AddAttribute(6, "IsMultipleSelect", vMultiSelect);
                builder.AddAttribute(7, "ShowToolbar", false);
                builder.AddAttribute(8, "ShowSearch", false);
                builder.AddAttribute(9, "ShowExtendButtons", false);
                builder.AddAttribute(10, "ShowDefaultButtons", false);
                builder.AddAttribute(11, "IsPagination", false);
                builder.AddAttribute(12, "ClickToSelect", true);
                // Virtual scrolling with a fixed 600 px height and 42 px rows; the grid's own
                // pagination is turned off because paging is done by the server query and the
                // separate pagination control.
                builder.AddAttribute(13, "ScrollMode", BB.ScrollMode.Virtual);
                builder.AddAttribute(14, "Height", (int?)600);
                builder.AddAttribute(15, "RowHeight", 42f);
                // The grid reports its selection through SelectedRowsChanged, and the page stores
                // that list for printing.
                builder.AddAttribute(16, "SelectedRows", SelectedRows);
                builder.AddAttribute(17, "SelectedRowsChanged", EventCallback.Factory.Create<List<BuyinMainDto>>(this, v => SelectedRows = v));
                builder.AddAttribute(18, "TableColumns", (RenderFragment<BuyinMainDto>)(context => cols =>
                {
                    // The column is bound to Id only to satisfy the column's field binding; the
                    // template shows a running row number across pages. Example: page 3 with page
                    // size 20, third row on the page (index 2): 2 + 1 + (3 - 1) * 20 = 43.
                    AddColumn<BuyinMainDto, Guid>(cols, 0, "序号", 60, BB.Alignment.Center, false,
                        context.Id, v => context.Id = v, () => context.Id,
                        ctx => b => b.AddContent(0, OrdMainList.IndexOf(ctx.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize));
                    AddColumn<BuyinMainDto, string>(cols, 10, "入库单号", 180, null, false,
                        context.OrderNo, v => context.OrderNo = v, () => context.OrderNo, null);
                    AddColumn<BuyinMainDto, DateTime>(cols, 20, "入库时间", 110, null, false,
                        context.OrderTime, v => context.OrderTime = v, () => context.OrderTime,
                        ctx => b => b.AddContent(0, ctx.Row.OrderTime.ToString("yyyy-MM-dd")));
                    AddColumn<BuyinMainDto, string>(cols, 30, "供货商", 200, null, false,
                        context.SupplierName, v => context.SupplierName = v, () => context.SupplierName, null);
                    AddColumn<BuyinMainDto, string>(cols, 40, "采购员", 90, null, false,
                        context.PurchaserName, v => context.PurchaserName = v, () => context.PurchaserName, null);
                    AddColumn<BuyinMainDto, string>(cols, 50, "库管员", 90, null, false,
                        context.StoreManagerName, v => context.StoreManagerName = v, () => context.StoreManagerName, null);
                    AddColumn<BuyinMainDto, decimal>(cols, 60, "总金额", 120, BB.Alignment.Right, false,
                        context.TotalAmt, v => context.TotalAmt = v, () => context.TotalAmt,
                        ctx => b => b.AddContent(0, "¥" + ctx.Row.TotalAmt.ToString("N2")));
                    AddColumn<BuyinMainDto, AuditStatus>(cols, 70, "审核状态", 100, BB.Alignment.Center, false,
                        context.AuditStatus, v => context.AuditStatus = v, () => context.AuditStatus,
                        ctx => AuditTag(ctx.Row.AuditStatus));
                    AddColumn<BuyinMainDto, string>(cols, 80, "审核人", 90, null, false,
                        context.AuditorName, v => context.AuditorName = v, () => context.AuditorName, null);
                    AddColumn<BuyinMainDto, string>(cols, 90, "来源采购单", 150, null, false,
                        context.PurchaseOrderNo, v => context.PurchaseOrderNo = v, () => context.PurchaseOrderNo, null);
                    AddColumn<BuyinMainDto, string>(cols, 100, "审核意见", 150, null, false,
                        context.AuditRemark, v => context.AuditRemark = v, () => context.AuditRemark, null);
                    AddColumn<BuyinMainDto, string>(cols, 110, "备注", null, null, false,
                        context.Remark, v => context.Remark = v, () => context.Remark, null);
                    // Fixed action column. Pending rows get an edit link inside a permission view;
                    // every other status gets a detail link, which opens the same edit page in
                    // read-only mode.
                    AddColumn<BuyinMainDto, Guid>(cols, 120, "操作", 80, null, true,
                        context.Id, v => context.Id = v, () => context.Id,
                        ctx => b =>
                        {
                            // Only pending orders count as editable, so approved or rejected
                            // orders can be viewed but not changed from here.
                            var editable = ctx.Row.AuditStatus == AuditStatus.Pending;
                            b.OpenElement(0, "div");
                            b.AddAttribute(1, "class", "action-btns");
                            if (editable)
                            {
                                b.OpenComponent<Shared.Components.PermView>(2);
                                b.AddAttribute(3, "Action", "Edit");
                                b.AddAttribute(4, "ChildContent", (RenderFragment)(perm =>
                                {
                                    perm.OpenElement(0, "a");
                                    perm.AddAttribute(1, "class", "btn-action-edit");
                                    perm.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(ctx.Row)));
                                    perm.AddContent(3, "编辑");
                                    perm.CloseElement();
                                }));
                                b.CloseComponent();
                            }
                            else
                            {
                                b.OpenElement(5, "a");
                                b.AddAttribute(6, "class", "btn-action-detail");
                                b.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDetailClick(ctx.Row)));
                                b.AddContent(8, "详情");
                                b.CloseElement();
                            }
                            b.CloseElement();
                        });
                }));
                builder.AddComponentReferenceCapture(19, r => UcMainGrid = (BB.Table<BuyinMainDto>)r);
                builder.CloseComponent();
            }
            else
            {
                // The detail grid has no selection, so printing works only from the main view.
                builder.OpenComponent<BB.Table<BuyinListDto>>(30);
                builder.AddAttribute(31, "Items", DetailList);
                builder.AddAttribute(32, "IsSort", "false");
                builder.AddAttribute(33, "Height", (int?)600);
                builder.AddAttribute(34, "IsBordered", true);
                builder.AddAttribute(35, "ShowEmpty", true);
                builder.AddAttribute(36, "EmptyText", "未查询到相关数据");
                builder.AddAttribute(37, "IsMultipleSelect", false);
                builder.AddAttribute(38, "ShowToolbar", false);
                builder.AddAttribute(39, "ShowSearch", false);
                builder.AddAttribute(40, "ShowExtendButtons", false);
                builder.AddAttribute(41, "ShowDefaultButtons", false);
                builder.AddAttribute(42, "IsPagination", false);
                // Row clicks do not select in the detail view; the only row action is the trace
                // code link.
                builder.AddAttribute(43, "ClickToSelect", false);
                builder.AddAttribute(44, "ScrollMode", BB.ScrollMode.Virtual);
                builder.AddAttribute(45, "RowHeight", 42f);
                builder.AddAttribute(46, "TableColumns", (RenderFragment<BuyinListDto>)(context => cols =>
                {
                    // Shows the running number across pages with the detail pager's index and
                    // size, computed the same way as in the main grid; the OrderNo binding only
                    // fills the column's field binding.
                    AddColumn<BuyinListDto, string>(cols, 0, "序号", 60, BB.Alignment.Center, false,
                        context.OrderNo, v => context.OrderNo = v, () => context.OrderNo,
                        ctx => b => b.AddContent(0, DetailList.IndexOf(ctx.Row) + 1 + (vDetailPagerInfo.PageIndex - 1) * vDetailPagerInfo.PageSize));
                    AddColumn<BuyinListDto, string>(cols, 10, "入库单号", 170, null, false,
                        context.OrderNo, v => context.OrderNo = v, () => context.OrderNo,
                        ctx => DetailSpan("detail-orderno", ctx.Row.OrderNo));
                    AddColumn<BuyinListDto, DateTime>(cols, 20, "入库日期", 100, null, false,
                        context.OrderTime, v => context.OrderTime = v, () => context.OrderTime,
                        ctx => DetailSpan("detail-date", ctx.Row.OrderTime.ToString("yyyy-MM-dd")));
                    AddColumn<BuyinListDto, string>(cols, 30, "供货商", 180, null, false,
                        context.SupplierName, v => context.SupplierName = v, () => context.SupplierName, null);
                    AddColumn<BuyinListDto, string>(cols, 40, "商品编码", 110, null, false,
                        context.GoodCode, v => context.GoodCode = v, () => context.GoodCode,
                        ctx => DetailSpan("detail-goodcode", ctx.Row.GoodCode));
                    AddColumn<BuyinListDto, string>(cols, 50, "商品名称", 180, null, false,
                        context.GoodName, v => context.GoodName = v, () => context.GoodName,
                        ctx => DetailSpan("detail-goodname", ctx.Row.GoodName));
                    AddColumn<BuyinListDto, string>(cols, 60, "规格", 120, null, false,
                        context.Spec, v => context.Spec = v, () => context.Spec,
                        ctx => DetailSpan("detail-spec", ctx.Row.Spec));
                    // Leaves the cell blank when the type name is null or empty, instead of
                    // rendering an empty styled span.
                    AddColumn<BuyinListDto, string>(cols, 70, "商品类型", 100, BB.Alignment.Center, false,
                        context.GoodTypeName, v => context.GoodTypeName = v, () => context.GoodTypeName,
                        ctx => b =>
                        {
                            if (!string.IsNullOrEmpty(ctx.Row.GoodTypeName))
                            {
                                b.AddContent(0, DetailSpan("detail-good-type", ctx.Row.GoodTypeName));
                            }
                        });
                    AddColumn<BuyinListDto, string>(cols, 80, "批号", 110, null, false,
                        context.BatchNo, v => context.BatchNo = v, () => context.BatchNo,
                        ctx => DetailSpan("detail-batchno", ctx.Row.BatchNo));
                    // A default DateTime means no date was recorded, so both date columns show "-"
                    // rather than the minimum date.
                    AddColumn<BuyinListDto, DateTime>(cols, 90, "生产日期", 100, null, false,
                        context.MftDate, v => context.MftDate = v, () => context.MftDate,
                        ctx => DetailSpan("detail-date", ctx.Row.MftDate == default ? "-" : ctx.Row.MftDate.ToString("yyyy-MM-dd")));
                    AddColumn<BuyinListDto, DateTime>(cols, 100, "有效期至", 100, null, false,
                        context.UsefulDate, v => context.UsefulDate = v, () => context.UsefulDate,
                        ctx => DetailSpan("detail-date", ctx.Row.UsefulDate == default ? "-" : ctx.Row.UsefulDate.ToString("yyyy-MM-dd")));
                    AddColumn<BuyinListDto, int>(cols, 110, "数量", 90, BB.Alignment.Center, false,
                        context.Quantity, v => context.Quantity = v, () => context.Quantity,
                        ctx => DetailSpan("detail-qty", ctx.Row.Quantity.ToString()));
                    AddColumn<BuyinListDto, decimal>(cols, 120, "单价", 100, BB.Alignment.Right, false,
                        context.Price, v => context.Price = v, () => context.Price,
                        ctx => DetailSpan("detail-price", "¥" + ctx.Row.Price.ToString("N2")));
                    AddColumn<BuyinListDto, decimal>(cols, 130, "金额", 120, BB.Alignment.Right, false,
                        context.TotalAmt, v => context.TotalAmt = v, () => context.TotalAmt,
                        ctx => DetailSpan("detail-amount-big", "¥" + ctx.Row.TotalAmt.ToString("N2")));
                    // Detail rows show the audit status of the order they belong to, not a status
                    // of their own.
                    AddColumn<BuyinListDto, AuditStatus>(cols, 140, "审核状态", 100, BB.Alignment.Center, false,
                        context.MainAuditStatus, v => context.MainAuditStatus = v, () => context.MainAuditStatus,
                        ctx => AuditTag(ctx.Row.MainAuditStatus));
                    // Opens the trace code drawer for this line through OnViewTraceCodesClick.
                    AddColumn<BuyinListDto, Guid>(cols, 150, "操作", 80, null, true,
                        context.Id, v => context.Id = v, () => context.Id,
                        ctx => b =>
                        {
                            b.OpenElement(0, "div");
                            b.AddAttribute(1, "class", "action-btns");
                            b.OpenElement(2, "a");
                            b.AddAttribute(3, "class", "btn-action-trace");
                            b.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnViewTraceCodesClick(ctx.Row)));
                            b.AddContent(5, "追溯码");
                            b.CloseElement();
                            b.CloseElement();
                        });
                }));
                builder.CloseComponent();
            }

            // The overlay markup is appended after the grid while a query runs; BindingDataSource
            // sets Loading and forces a render so it appears before the data call starts.
            if (Loading)
            {
                builder.AddMarkupContent(60, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div><span>数据加载中...</span></div></div>");
            }
        }

        /// <summary>
        /// Renders one BootstrapBlazor column. Field, FieldChanged and FieldExpression bind the
        /// column to a property of TItem, and an optional template replaces the default cell
        /// content. Sequences run from seq to seq+8, which is why the callers step their bases by
        /// 10.
        /// </summary>
        private void AddColumn<TItem, TType>(RenderTreeBuilder builder, int seq, string text, int? width, BB.Alignment? align, bool isFixed,
            TType field, Action<TType> setField, Expression<Func<TType>> fieldExpression,
            RenderFragment<BB.TableColumnContext<TItem, TType>>? template)
        {
            builder.OpenComponent<BB.TableColumn<TItem, TType>>(seq);
            builder.AddAttribute(seq + 1, "Text", text);
            // Width, alignment and fixed position are added only when given, so the column falls
            // back to its own defaults otherwise; the remarks column passes no width.
            if (width.HasValue) builder.AddAttribute(seq + 2, "Width", width);
            if (align.HasValue) builder.AddAttribute(seq + 3, "Align", align.Value);
            if (isFixed) builder.AddAttribute(seq + 4, "Fixed", true);
            // The column takes its property from the binding expression, so the field value and
            // setter have to belong to the same property as the expression.
            builder.AddAttribute(seq + 5, "Field", field);
            builder.AddAttribute(seq + 6, "FieldChanged", EventCallback.Factory.Create(this, setField));
            builder.AddAttribute(seq + 7, "FieldExpression", fieldExpression);
            // With no template, the column shows the bound field's value as the grid formats it.
            if (template != null) builder.AddAttribute(seq + 8, "Template", template);
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps text in a span carrying the given CSS class; a null text renders an empty span.
        /// </summary>
        private static RenderFragment DetailSpan(string cssClass, string? text) => b =>
        {
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", cssClass);
            b.AddContent(2, text);
            b.CloseElement();
        };

        /// <summary>
        /// Renders an Ant Design tag whose colour and label both come from StatusTagHelper, so main
        /// and detail rows show a status the same way.
        /// </summary>
        private static RenderFragment AuditTag(AuditStatus status) => b =>
        {
            b.OpenComponent<Tag>(0);
            b.AddAttribute(1, "Color", Shared.StatusTagHelper.AuditStatusColor(status));
            b.AddAttribute(2, "ChildContent", (RenderFragment)(t => t.AddContent(0, Shared.StatusTagHelper.AuditStatusText(status))));
            b.CloseComponent();
        };

        /// <summary>
        /// Each view's pagination writes back to its own pager. OnPageChanged reloads through
        /// BindingDataSource, which reads the pager fields, so the index and size callbacks must
        /// have stored the new values before the reload runs.
        /// </summary>
        private void BuildPaginationContent(RenderTreeBuilder builder)
        {
            if (vViewMode == "main")
            {
                builder.OpenComponent<Shared.ListPagePagination>(0);
                builder.AddAttribute(1, "Total", vPagerInfo.Total);
                // The early return keeps the detail pagination out of the tree while the main view
                // is shown.
                builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
                builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
                builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageIndex = v));
                builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
                builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageSize = v));
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<Shared.ListPagePagination>(10);
            builder.AddAttribute(11, "Total", vDetailPagerInfo.Total);
            builder.AddAttribute(12, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
            builder.AddAttribute(13, "PageIndex", vDetailPagerInfo.PageIndex);
            builder.AddAttribute(14, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => vDetailPagerInfo.PageIndex = v));
            builder.AddAttribute(15, "PageSize", vDetailPagerInfo.PageSize);
            builder.AddAttribute(16, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => vDetailPagerInfo.PageSize = v));
            builder.CloseComponent();
        }

        /// <summary>
        /// Sets the default date range before the first query, so the opening list is already
        /// filtered by date; the main view with page 1 is the starting state.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            vStartTime = DateInit.GetDefaultStart();
            vEndTime = DateInit.GetDefaultEnd();
            await BindingDataSource();
        }

        /// <summary>
        /// Runs the query for the current view with the shared filters and that view's pager, then
        /// replaces the list and total. Any exception is shown as an error message and leaves the
        /// previous list in place. Loading is cleared in finally, and the render that follows the
        /// event or initialisation removes the overlay.
        /// </summary>
        private async Task BindingDataSource()
        {
            try
            {
                Loading = true;
                // InvokeAsync makes sure the render runs on the renderer's context, so the loading
                // overlay shows before the query starts.
                await InvokeAsync(StateHasChanged);
                // A short pause gives the browser time to paint the overlay before the data call
                // begins.
                await Task.Delay(50);

                if (vViewMode == "main")
                {
                    var param = ModelCreator.Create<GetBuyinMainListParam>();
                    // Blank text becomes null, so the query ignores that filter instead of
                    // matching an empty string.
                    param.SupplierId = string.IsNullOrWhiteSpace(vSupplierId) ? null : vSupplierId;
                    param.OrderNo = string.IsNullOrWhiteSpace(vOrderNo) ? null : vOrderNo;
                    param.StartTime = vStartTime;
                    // The end bound is moved to midnight at the start of the day after the chosen
                    // date, whatever time of day the picker held; a value of 15:30 on some day
                    // becomes 00:00 the next day, so the bound covers the whole chosen day.
                    param.EndTime = vEndTime.HasValue ? vEndTime.Value.Date.AddDays(1) : null;
                    param.PagerInfo = new() { PageIndex = vPagerInfo.PageIndex, PageSize = vPagerInfo.PageSize };
                    // -1 (all) leaves AuditStatus unset on the parameter; 0, 1 and 2 are cast
                    // straight to the enum.
                    if (vAuditFilter >= 0) param.AuditStatus = (Models.Common.Enums.AuditStatus)vAuditFilter;

                    // The data call is synchronous, so Task.Run moves it off the render thread
                    // while the overlay is showing.
                    var result = await Task.Run(() => TradeBuyinDal.GetBuyinMainList(param));
                    // A null result yields an empty list and a total of zero, so the grid shows
                    // its empty text rather than failing.
                    OrdMainList = result?.Values ?? new List<BuyinMainDto>();
                    // Selection is cleared on every main reload so that rows no longer on screen
                    // cannot be printed.
                    SelectedRows = new();
                    // TotalCount is converted to int for the pager; a null result gives 0.
                    vPagerInfo.Total = (int)(result?.TotalCount ?? 0);
                }
                else
                {
                    var param = ModelCreator.Create<GetBuyinDetailListParam>();
                    param.SupplierId = string.IsNullOrWhiteSpace(vSupplierId) ? null : vSupplierId;
                    param.OrderNo = string.IsNullOrWhiteSpace(vOrderNo) ? null : vOrderNo;
                    // Unlike the other text filters, an empty keyword is sent as an empty string,
                    // not as null.
                    param.Keyword = vGoodsKeyword ?? "";
                    param.StartTime = vStartTime;
                    param.EndTime = vEndTime.HasValue ? vEndTime.Value.Date.AddDays(1) : null;
                    param.PagerInfo = new() { PageIndex = vDetailPagerInfo.PageIndex, PageSize = vDetailPagerInfo.PageSize };
                    if (vAuditFilter >= 0) param.AuditStatus = (Models.Common.Enums.AuditStatus)vAuditFilter;

                    var result = await Task.Run(() => TradeBuyinDal.GetBuyinDetailList(param));
                    DetailList = result?.Values ?? new List<BuyinListDto>();
                    vDetailPagerInfo.Total = (int)(result?.TotalCount ?? 0);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is shown; the loading flag is still cleared in
                // finally.
                await MessageService.Error($"加载失败: {ex.Message}");
            }
            finally
            {
                Loading = false;
            }
        }

        /// <summary>
        /// A new search always starts both views at page 1, so a narrower filter cannot leave
        /// either pager past the last page.
        /// </summary>
        async Task OnSearchClick()
        {
            vPagerInfo.PageIndex = 1;
            vDetailPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        /// <summary>
        /// Restores every filter to its starting value, including the default date range and all
        /// audit statuses, resets both pagers to page 1 and reloads the current view.
        /// </summary>
        async Task OnResetClick()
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
        /// Filters are shared across views, so switching keeps the supplier, order number, dates
        /// and status; only the page index of the view being entered goes back to 1.
        /// </summary>
        async Task OnViewModeChanged(string mode)
        {
            vViewMode = mode;
            // The pager of the view being left keeps its page index, so coming back without
            // searching still starts at page 1, because this line resets it again.
            if (mode == "main") { vPagerInfo.PageIndex = 1; }
            else { vDetailPagerInfo.PageIndex = 1; }
            await BindingDataSource();
        }

        void OnAddClick()
        {
            NavigationManager.NavigateTo("/management/purchase-in/edit");
        }

        /// <summary>
        /// The order number is placed in the route, so the edit page looks the order up by number
        /// rather than by Id.
        /// </summary>
        void OnEditClick(BuyinMainDto item)
        {
            NavigationManager.NavigateTo($"/management/purchase-in/edit/{item.OrderNo}");
        }

        /// <summary>
        /// Same route as editing, with readonly=1 added, for orders that are no longer pending.
        /// </summary>
        void OnDetailClick(BuyinMainDto item)
        {
            NavigationManager.NavigateTo($"/management/purchase-in/edit/{item.OrderNo}?readonly=1");
        }

        // ==================== 明细行追溯码 ====================
        async Task OnViewTraceCodesClick(BuyinListDto item)
        {
            // The drawer reference exists only after the first render; before that the click does
            // nothing.
            if (UcTraceCodeDrawer is null) return;
            // Passes the order type, order number, the line Id as text and the line's goods, batch
            // and quantity data, so the drawer can show and load trace codes for this single line.
            await UcTraceCodeDrawer.ShowAsync(
                Models.Common.Enums.OrderType.Buyin, item.OrderNo, item.Id.ToString(),
                item.GoodCode, item.GoodName, item.Spec, item.Factory, item.BatchNo, item.Quantity, item.IsChaiLing);
        }

        // ==================== 打印功能 ====================

        private List<string> GetSelectedOrderNos() =>
            SelectedRows.Where(r => !string.IsNullOrWhiteSpace(r.OrderNo)).Select(r => r.OrderNo!).ToList();

        /// <summary>
        /// Builds the overlay URL from the order numbers of the selected main rows and opens the
        /// overlay. Rows with a blank order number are dropped, and an empty selection only shows a
        /// warning.
        /// </summary>
        async Task OnPrintClick()
        {
            try
            {
                var orderNos = GetSelectedOrderNos();
                // Also covers the detail view, where nothing can be selected, and the state right
                // after a reload clears the selection.
                if (orderNos.Count == 0) { await MessageService.Warning("请先选择要打印的入库单"); return; }
                // The URL combines the buy-in template module with all selected order numbers, so
                // one overlay prints every selected order.
                PrintOverlayUrl = Shared.Components.DocPrintOverlay.BuildUrl(Models.Common.Definitions.ConstDefinition.PrintTemplateModuleBuyin, orderNos);
                ShowPrintOverlay = true;
            }
            catch (Exception ex) { await MessageService.Error("打印失败: " + ex.Message); }
        }

        /// <summary>
        /// Builds an Excel workbook from the loaded rows of the active view on a worker thread,
        /// streams it to the browser through the download service and reports the result. Any
        /// failure while building, reading or downloading is shown as one error message.
        /// </summary>
        async Task OnExportClick()
        {
            try
            {
                var exportDetail = vViewMode == "detail";
                // Returning early on an empty list is also what makes data.First() below safe.
                if ((exportDetail ? DetailList.Count : OrdMainList.Count) == 0) { await MessageService.Warning("当前列表无数据可导出"); return; }

                // The export covers only the rows of the current page of the current view, not
                // every match of the filter.
                var exportPath = await Task.Run(() =>
                {
                    // Rows are projected to anonymous objects; their property names become the
                    // column headers and their order becomes the column order, and dates are
                    // turned into text with the same "-" rule as the grid.
                    var data = exportDetail
                        ? DetailList.Select(x => (object)new
                        {
                            x.OrderNo,
                            OrderTime = x.OrderTime.ToString("yyyy-MM-dd"),
                            x.SupplierName,
                            x.GoodCode,
                            x.GoodName,
                            x.Spec,
                            x.GoodTypeName,
                            x.BatchNo,
                            MftDate = x.MftDate == default ? "-" : x.MftDate.ToString("yyyy-MM-dd"),
                            UsefulDate = x.UsefulDate == default ? "-" : x.UsefulDate.ToString("yyyy-MM-dd"),
                            x.Quantity,
                            x.Price,
                            x.TotalAmt,
                            AuditStatus = Shared.StatusTagHelper.AuditStatusText(x.MainAuditStatus)
                        }).ToList()
                        : OrdMainList.Select(x => (object)new
                    {
                        x.OrderNo,
                        OrderTime = x.OrderTime.ToString("yyyy-MM-dd"),
                        x.SupplierName,
                        x.PurchaserName,
                        x.StoreManagerName,
                        x.TotalAmt,
                        AuditStatus = Shared.StatusTagHelper.AuditStatusText(x.AuditStatus),
                        x.PurchaseOrderNo,
                        x.AuditRemark,
                        x.Remark
                    }).ToList();

                    // The file goes to the system temp folder under a name stamped with the
                    // current local time to the second, so two exports in the same second would
                    // share one name.
                    var path = Path.Combine(Path.GetTempPath(), $"采购入库_{DateTime.Now:yyyyMMddHHmmss}.xlsx");
                    using var wb = new ClosedXML.Excel.XLWorkbook();
                    var ws = wb.Worksheets.Add("采购入库");
                    // All rows share one anonymous type, so the properties of the first row
                    // describe every column.
                    var props = data.First().GetType().GetProperties();
                    // Row 1 holds the headers; cells are 1-based, hence c + 1.
                    for (int c = 0; c < props.Length; c++) ws.Cell(1, c + 1).Value = props[c].Name;
                    // Data starts at row 2 under the headers. Each value is written as its
                    // ToString text, so numbers and amounts end up as text cells in their default
                    // format, without the grid's ¥ and N2 formatting.
                    for (int r = 0; r < data.Count; r++)
                        for (int c = 0; c < props.Length; c++)
                            ws.Cell(r + 2, c + 1).Value = props[c].GetValue(data[r])?.ToString();
                    wb.SaveAs(path);
                    return path;
                });
                // The file is opened only after the workbook has been saved and disposed inside
                // the worker task, and the stream stays open until the download call finishes.
                await using (var stream = File.OpenRead(exportPath))
                {
                    await Download.DownloadFromStreamAsync(new BB.DownloadOption { FileName = Path.GetFileName(exportPath), FileStream = stream });
                }

                await MessageService.Success("导出成功");
            }
            catch (Exception ex) { await MessageService.Error("导出失败: " + ex.Message); }
        }

        /// <summary>
        /// Handler for the layout's print button; it forwards to OnPrintClick.
        /// </summary>
        async Task OnPrint() => await OnPrintClick();
        /// <summary>
        /// Opens the template drawer; closing it goes through the drawer's OnClose set in
        /// BuildRenderTree.
        /// </summary>
        void OnPrintSettings() => ShowTplDrawer = true;
        void OnPrintOverlayClose() => ShowPrintOverlay = false;
    }
}
