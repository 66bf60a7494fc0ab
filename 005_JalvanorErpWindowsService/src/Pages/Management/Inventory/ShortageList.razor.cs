/*
 * Runs a paged list page for shortage registrations, with search, an add/edit drawer, delete,
 * batch completion and Excel export, all built in hand-written render-tree code. The date range,
 * keyword and status filters live in fields, together with the pager state. BindingDataSource
 * feeds them into one tenant-scoped InventoryApiDal query and stores that page in TableData. Every
 * successful write (save, delete, batch status) ends by calling BindingDataSource again, so the
 * grid shows what the server now holds. The drawer edits FormEntity, while the request quantity is
 * held apart as an int in vRequestQty and written back as a string only when saving. A
 * GoodsDrawerSelect rendered beside the drawer copies a picked product's fields into FormEntity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Inventory
{
    /// <summary>缺货登记</summary>
    [Route("/management/inventory/shortage")]
    public class ShortageList : ComponentBase
    {
        /// <summary>
        /// Supplies the default start and end of the date range. It is used on first load and again
        /// on reset, so both begin from the same window.
        /// </summary>
        [Inject] private DateInitService DateInit { get; set; } = default!;

        /// <summary>
        /// Its TenantId is passed to the list query, the delete call and the batch status call.
        /// </summary>
        [Inject] private ICurrentUser CurrentUser { get; set; } = default!;

        [Inject] private InventoryApiDal InventoryApiDal { get; set; } = default!;

        /// <summary>
        /// Set by ListPageLayout's OnSelectionModeChanged. When true, the table allows multi-row
        /// selection and the batch-complete button is rendered.
        /// </summary>
        private bool vMultiSelect = false;

        [Inject] private AppMessageService Message { get; set; } = default!;

        /// <summary>
        /// Used only by the export, to send the generated workbook file to the browser.
        /// </summary>
        [Inject] private BootstrapBlazor.Components.DownloadService Download { get; set; } = default!;

        private BootstrapBlazor.Components.Table<TradeShortageRegistrationEntity>? UcMainGrid;
        /// <summary>
        /// Two-way bound to the table's selection. The batch status change reads the Ids of these
        /// rows.
        /// </summary>
        private List<TradeShortageRegistrationEntity> SelectedRows = new();
        /// <summary>
        /// Holds only the current page returned by the server. Row numbering and export both work
        /// on this page alone, not on the whole filtered result.
        /// </summary>
        private List<TradeShortageRegistrationEntity> TableData = new();
        /// <summary>
        /// PageIndex is 1-based. Total is overwritten from each query result and drives the
        /// pagination control.
        /// </summary>
        private AppPagination vPagerInfo = new() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, Total = 0 };

        /// <summary>
        /// True while a query is running. The table renderer shows a loading overlay while it is
        /// set.
        /// </summary>
        private bool Loading = false;
        private DateTime? vStartDate;
        private DateTime? vEndDate;
        private string vKeyword = "";
        /// <summary>
        /// An empty string means no status filter. The status select's first option carries the
        /// value "", so "all" shows as selected at the start.
        /// </summary>
        private string vStatusFilter = "";

        /// <summary>
        /// Each tuple holds the value stored in ProcessStatus and sent as the filter, the label
        /// shown to users, and a six-digit hex color used by the drawer's status chips. The first
        /// entry's label differs from its value, so display text must not be saved back as a
        /// status.
        /// </summary>
        private static readonly (string value, string label, string color)[] StatusOptions = new[]
        {
            ("未采购", "待采购", "#fa8c16"),
            ("已采购", "已采购", "#1890ff"),
            ("已完结", "已完结", "#52c41a")
        };

        /// <summary>
        /// The record the drawer edits. OnAddClick replaces it with a fresh instance; OnEditClick
        /// points it at the table row itself.
        /// </summary>
        private TradeShortageRegistrationEntity FormEntity = new();
        private bool DrawerVisible = false;
        /// <summary>
        /// Chooses the drawer title, whether save calls update or create, and the success message.
        /// </summary>
        private bool IsEditMode = false;
        /// <summary>
        /// Bound to the save button's Loading state while the create or update call is in flight.
        /// </summary>
        private bool Saving = false;
        private int vRequestQty = 1;

        /// <summary>
        /// Filled by component reference capture, so it stays null until GoodsDrawerSelect has
        /// rendered once.
        /// </summary>
        private GoodsDrawerSelect? UcGoodsDrawerSelect;

        /// <summary>
        /// Renders three root siblings: the framed list layout, the drawer and the goods picker.
        /// The drawer is always in the tree; only its Visible flag changes, so its content is
        /// rebuilt from FormEntity on every render.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FrameContainer>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(b =>
            {
                b.AddMarkupContent(2, "<div class=\"page-title\">缺货登记</div>");
                b.OpenComponent<ListPageLayout>(3);
                b.AddAttribute(4, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
                b.AddAttribute(5, "SearchContent", (RenderFragment)RenderSearchContent);
                b.AddAttribute(6, "ButtonContent", (RenderFragment)RenderButtonContent);
                b.AddAttribute(7, "TableContent", (RenderFragment)RenderTableContent);
                b.AddAttribute(8, "PaginationContent", (RenderFragment)RenderPaginationContent);
                b.CloseComponent();
            }));
            builder.CloseComponent();

            // Recomputed on each render from IsEditMode; the string converts implicitly to the
            // OneOf title type.
            OneOf.OneOf<RenderFragment, string> drawerTitle = IsEditMode ? "编辑缺货登记" : "新增缺货登记";
            builder.OpenComponent<AntDesign.Drawer>(10);
            builder.AddAttribute(11, "Title", drawerTitle);
            builder.AddAttribute(12, "Width", 640);
            builder.AddAttribute(13, "Visible", DrawerVisible);
            // Only hides the drawer. FormEntity keeps whatever was typed until the next add or
            // edit replaces it.
            builder.AddAttribute(14, "OnClose", EventCallback.Factory.Create(this, () => DrawerVisible = false));
            // Clicking the mask does not close the drawer; only the close control or the cancel
            // button does.
            builder.AddAttribute(15, "MaskClosable", false);
            builder.AddAttribute(16, "BodyStyle", "padding: 0; display: flex; flex-direction: column; height: 100%;");
            builder.AddAttribute(17, "ChildContent", (RenderFragment)RenderDrawerContent);
            builder.CloseComponent();

            builder.OpenComponent<GoodsDrawerSelect>(20);
            // A product picked in the goods drawer arrives here and is copied into the form by
            // OnGoodsPicked.
            builder.AddAttribute(21, "OnGoodsAdded", EventCallback.Factory.Create<GoodsBaseinfoDto>(this, OnGoodsPicked));
            builder.AddComponentReferenceCapture(22, v => UcGoodsDrawerSelect = (GoodsDrawerSelect)v);
            builder.CloseComponent();
        }

        /// <summary>
        /// Every filter control is two-way bound to its field. Reloading happens only through
        /// OnSearchClick, which the date range change, pressing Enter in the keyword box and the
        /// query button all call. Changing the status select alone does not reload.
        /// </summary>
        private void RenderSearchContent(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "flex gap-4 flex-wrap items-center");

            b.OpenComponent<DateRangePicker>(2);
            // The date picker's change event starts a search at once, so picking a range needs no
            // extra click.
            b.AddAttribute(3, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
            b.AddAttribute(4, "StartValue", vStartDate);
            b.AddAttribute(5, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vStartDate = v));
            b.AddAttribute(6, "EndValue", vEndDate);
            b.AddAttribute(7, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vEndDate = v));
            b.CloseComponent();

            b.OpenComponent<AntDesign.Input<string>>(10);
            b.AddAttribute(11, "Placeholder", "商品名称/编码/要货人");
            b.AddAttribute(12, "Style", "width: 220px;");
            // The factory overload that takes a parameterless Func<Task> lets OnSearchClick serve
            // this keyboard event and the mouse click below.
            b.AddAttribute(13, "OnPressEnter", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchClick));
            b.AddAttribute(14, "Value", vKeyword);
            b.AddAttribute(15, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vKeyword = v));
            b.AddAttribute(16, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
            b.CloseComponent();

            b.OpenComponent<AntDesign.Select<string, string>>(20);
            b.AddAttribute(21, "Style", "width: 140px;");
            b.AddAttribute(22, "Placeholder", "全部状态");
            b.AddAttribute(23, "AllowClear", true);
            b.AddAttribute(24, "Value", vStatusFilter);
            b.AddAttribute(25, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vStatusFilter = v));
            b.AddAttribute(26, "ValueExpression", (Expression<Func<string>>)(() => vStatusFilter));
            b.AddAttribute(27, "SelectOptions", (RenderFragment)(o =>
            {
                o.OpenComponent<AntDesign.SelectOption<string, string>>(0);
                // Its value "" equals the initial vStatusFilter, so this option maps to "no
                // filter".
                o.AddAttribute(1, "Value", "");
                o.AddAttribute(2, "Label", "全部状态");
                o.CloseComponent();
                // The status options come from StatusOptions; the color part is not needed in the
                // select and is dropped.
                foreach (var (value, label, _) in StatusOptions)
                {
                    o.OpenComponent<AntDesign.SelectOption<string, string>>(3);
                    o.AddAttribute(4, "Value", value);
                    o.AddAttribute(5, "Label", label);
                    o.CloseComponent();
                }
            }));
            b.CloseComponent();

            b.OpenComponent<AntDesign.Button>(30);
            b.AddAttribute(31, "Type", "primary");
            b.AddAttribute(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
            b.AddAttribute(33, "ChildContent", (RenderFragment)(c => c.AddContent(0, "查询")));
            b.CloseComponent();

            b.OpenComponent<AntDesign.Button>(40);
            b.AddAttribute(41, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
            b.AddAttribute(42, "ChildContent", (RenderFragment)(c => c.AddContent(0, "重置")));
            b.CloseComponent();

            b.CloseElement();
        }

        /// <summary>
        /// Add and export are each wrapped in a PermView with their own action name. The batch
        /// button sits outside any PermView and appears only when multi-select is on.
        /// </summary>
        private void RenderButtonContent(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "flex justify-start gap-2");

            b.OpenComponent<PermView>(2);
            b.AddAttribute(3, "Action", "Add");
            b.AddAttribute(4, "ChildContent", (RenderFragment)(p =>
            {
                p.OpenComponent<AntDesign.Button>(0);
                p.AddAttribute(1, "Type", "primary");
                p.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
                p.AddAttribute(3, "ChildContent", RenderIconText("plus", " 新增缺货登记"));
                p.CloseComponent();
            }));
            b.CloseComponent();

            b.OpenComponent<PermView>(10);
            b.AddAttribute(11, "Action", "Export");
            b.AddAttribute(12, "ChildContent", (RenderFragment)(p =>
            {
                p.OpenComponent<AntDesign.Button>(0);
                p.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnExportClick));
                p.AddAttribute(2, "ChildContent", RenderIconText("download", " 导出"));
                p.CloseComponent();
            }));
            b.CloseComponent();

            // Tied to multi-select mode because OnBatchStatusChange works from SelectedRows.
            if (vMultiSelect)
            {
                b.OpenComponent<AntDesign.Button>(20);
                b.AddAttribute(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBatchComplete));
                b.AddAttribute(22, "ChildContent", RenderIconText("check", " 批量完结"));
                b.CloseComponent();
            }

            b.CloseElement();
        }

        /// <summary>
        /// Static helper that captures only its arguments. It returns an icon followed by text, for
        /// use as button content.
        /// </summary>
        private static RenderFragment RenderIconText(string icon, string text) => b =>
        {
            b.OpenComponent<AntDesign.Icon>(0);
            b.AddAttribute(1, "Type", icon);
            b.CloseComponent();
            b.AddContent(2, text);
        };

        /// <summary>
        /// The table's own paging is off because paging is done on the server through
        /// ListPagePagination. Rows are virtual-scrolled inside a fixed 600px height.
        /// </summary>
        private void RenderTableContent(RenderTreeBuilder b)
        {
            b.OpenComponent<BootstrapBlazor.Components.Table<TradeShortageRegistrationEntity>>(0);
            b.AddAttribute(1, "ColumnMinWidth", (int?)200);
            b.AddAttribute(2, "Items", (IEnumerable<TradeShortageRegistrationEntity>)TableData);
            b.AddAttribute(3, "IsBordered", true);
            b.AddAttribute(4, "IsStriped", true);
            b.AddAttribute(5, "ShowEmpty", true);
            b.AddAttribute(6, "EmptyText", "暂无缺货登记记录");
            b.AddAttribute(7, "IsMultipleSelect", vMultiSelect);
            b.AddAttribute(8, "ShowToolbar", false);
            b.AddAttribute(9, "ShowSearch", false);
            b.AddAttribute(10, "ShowExtendButtons", false);
            b.AddAttribute(11, "ShowDefaultButtons", false);
            b.AddAttribute(12, "IsPagination", false);
            b.AddAttribute(13, "ClickToSelect", true);
            b.AddAttribute(14, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
            b.AddAttribute(15, "Height", (int?)600);
            b.AddAttribute(16, "SelectedRows", SelectedRows);
            // Replaces the whole list on each selection change, so SelectedRows always matches the
            // table's current selection.
            b.AddAttribute(17, "SelectedRowsChanged", EventCallback.Factory.Create<List<TradeShortageRegistrationEntity>>(this, v => SelectedRows = v));
            b.AddAttribute(18, "TableColumns", (RenderFragment<TradeShortageRegistrationEntity>)RenderTableColumns);
            b.AddComponentReferenceCapture(19, v => UcMainGrid = (BootstrapBlazor.Components.Table<TradeShortageRegistrationEntity>)v);
            b.CloseComponent();

            // The overlay markup is added after the table while Loading is set. BindingDataSource
            // forces a render before its query so the overlay shows during the wait.
            if (Loading)
            {
                b.AddMarkupContent(20, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div><span>数据加载中...</span></div></div>");
            }
        }

        /// <summary>
        /// Each column goes through RenderColumn with base sequence numbers 10 apart. The helper
        /// uses offsets base..base+8, so neighbouring columns never share a sequence number.
        /// </summary>
        private RenderFragment RenderTableColumns(TradeShortageRegistrationEntity context) => b =>
        {
            // The row number is the row's position on this page, shifted by the earlier pages.
            // Example: page 3 with page size 20, the row at index 2 shows 2 + 1 + (3 - 1) * 20 =
            // 43.
            RenderColumn(b, 0, "序号", 60, BootstrapBlazor.Components.Alignment.Center, false,
                context.Id, v => context.Id = v, () => context.Id,
                item => cell => cell.AddContent(0, TableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize));
            RenderColumn(b, 10, "登记单号", 180, null, false,
                context.OrderNo, v => context.OrderNo = v, () => context.OrderNo,
                item => RenderCell("cell-order-no-plain", item.Row.OrderNo));
            RenderColumn(b, 20, "登记日期", 110, null, false,
                context.RegistrationDate, v => context.RegistrationDate = v, () => context.RegistrationDate,
                item => RenderCell("cell-datetime", item.Row.RegistrationDate.ToString("yyyy-MM-dd")));
            RenderColumn(b, 30, "商品名称", null, null, false,
                context.GoodName, v => context.GoodName = v, () => context.GoodName,
                item => RenderCell("cell-goods-name", item.Row.GoodName));
            RenderColumn(b, 40, "规格", 110, null, false,
                context.Spec, v => context.Spec = v, () => context.Spec,
                item => RenderCell("cell-spec", item.Row.Spec ?? "-"));
            RenderColumn(b, 50, "生产厂家", 180, null, false,
                context.Factory, v => context.Factory = v, () => context.Factory,
                item => RenderCell("cell-factory", item.Row.Factory ?? "-"));
            RenderColumn(b, 60, "要货人", 90, null, false,
                context.Requester, v => context.Requester = v, () => context.Requester,
                item => RenderCell("cell-person", item.Row.Requester ?? "-"));
            RenderColumn(b, 70, "联系方式", 120, null, false,
                context.RequesterContact, v => context.RequesterContact = v, () => context.RequesterContact,
                item => RenderCell("cell-muted", item.Row.RequesterContact ?? "-"));
            RenderColumn(b, 80, "要货数量", 90, BootstrapBlazor.Components.Alignment.Center, false,
                context.RequestQuantity, v => context.RequestQuantity = v, () => context.RequestQuantity,
                item => RenderCell("cell-qty-warn", item.Row.RequestQuantity));
            RenderColumn(b, 90, "状态", 90, BootstrapBlazor.Components.Alignment.Center, false,
                context.ProcessStatus, v => context.ProcessStatus = v, () => context.ProcessStatus,
                item => cell =>
                {
                    // A null or unrecognised status falls to the orange default with the pending
                    // label. This matches the drawer, which also treats null as the first status.
                    var (color, text) = (item.Row.ProcessStatus ?? "") switch
                    {
                        "已采购" => ("blue", "已采购"),
                        "已完结" => ("green", "已完结"),
                        _ => ("orange", "待采购")
                    };
                    cell.OpenComponent<AntDesign.Tag>(0);
                    cell.AddAttribute(1, "Color", color);
                    cell.AddAttribute(2, "ChildContent", (RenderFragment)(t => t.AddContent(0, text)));
                    cell.CloseComponent();
                });
            RenderColumn(b, 100, "登记人", 90, null, false,
                context.RegisterName, v => context.RegisterName = v, () => context.RegisterName,
                item => RenderCell("cell-person", item.Row.RegisterName ?? "-"));
            RenderColumn(b, 110, "备注", 200, null, false,
                context.Remark, v => context.Remark = v, () => context.Remark,
                item => RenderCell("cell-muted", item.Row.Remark ?? "-"));
            // The action column is pinned with Fixed. Id is bound only to satisfy the column's
            // field parameters; the template draws edit and delete links behind their own PermView
            // actions.
            RenderColumn(b, 120, "操作", 120, null, true,
                context.Id, v => context.Id = v, () => context.Id,
                item => cell =>
                {
                    cell.OpenElement(0, "div");
                    cell.AddAttribute(1, "class", "action-btns");

                    cell.OpenComponent<PermView>(2);
                    cell.AddAttribute(3, "Action", "Edit");
                    cell.AddAttribute(4, "ChildContent", (RenderFragment)(p =>
                    {
                        p.OpenElement(0, "a");
                        p.AddAttribute(1, "class", "btn-action-edit");
                        // Each lambda captures item.Row, so every link acts on the row it is drawn
                        // in.
                        p.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(item.Row)));
                        p.AddContent(3, "编辑");
                        p.CloseElement();
                    }));
                    cell.CloseComponent();

                    cell.OpenComponent<PermView>(5);
                    cell.AddAttribute(6, "Action", "Delete");
                    cell.AddAttribute(7, "ChildContent", (RenderFragment)(p =>
                    {
                        p.OpenElement(0, "a");
                        p.AddAttribute(1, "class", "btn-action-delete");
                        p.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeleteClick(item.Row)));
                        p.AddContent(3, "删除");
                        p.CloseElement();
                    }));
                    cell.CloseComponent();

                    cell.CloseElement();
                });
        };

        /// <summary>
        /// Wraps a typed TableColumn. Width, Align and Fixed are added only when given, yet each
        /// keeps its fixed offset from seq, so sequence numbers stay stable between renders
        /// whatever is emitted. Field, FieldChanged and FieldExpression bind the column to one
        /// property of the row.
        /// </summary>
        private void RenderColumn<TType>(RenderTreeBuilder b, int seq, string text, int? width,
            BootstrapBlazor.Components.Alignment? align, bool isFixed,
            TType field, Action<TType> fieldChanged, Expression<Func<TType>> fieldExpression,
            RenderFragment<BootstrapBlazor.Components.TableColumnContext<TradeShortageRegistrationEntity, TType>> template)
        {
            b.OpenComponent<BootstrapBlazor.Components.TableColumn<TradeShortageRegistrationEntity, TType>>(seq);
            b.AddAttribute(seq + 1, "Text", text);
            if (width.HasValue) b.AddAttribute(seq + 2, "Width", width);
            if (align.HasValue) b.AddAttribute(seq + 3, "Align", align);
            if (isFixed) b.AddAttribute(seq + 4, "Fixed", true);
            b.AddAttribute(seq + 5, "Field", field);
            b.AddAttribute(seq + 6, "FieldChanged", EventCallback.Factory.Create<TType>(this, fieldChanged));
            b.AddAttribute(seq + 7, "FieldExpression", fieldExpression);
            b.AddAttribute(seq + 8, "Template", template);
            b.CloseComponent();
        }

        /// <summary>
        /// The text may be null; callers swap in "-" for nullable properties before passing it.
        /// </summary>
        private static RenderFragment RenderCell(string cssClass, string? text) => b =>
        {
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", cssClass);
            b.AddContent(2, text);
            b.CloseElement();
        };

        /// <summary>
        /// Page index and size changes are written back into vPagerInfo, and OnPageChanged reloads
        /// through BindingDataSource, which reads those fields.
        /// </summary>
        private void RenderPaginationContent(RenderTreeBuilder b)
        {
            b.OpenComponent<ListPagePagination>(0);
            b.AddAttribute(1, "Total", vPagerInfo.Total);
            b.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
            b.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
            b.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageIndex = v));
            b.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
            b.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageSize = v));
            b.CloseComponent();
        }

        /// <summary>
        /// Builds three sections (product, request, handling) and a footer. Sequence numbers stay
        /// below each next section's base so the blocks never collide.
        /// </summary>
        private void RenderDrawerContent(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "shortage-drawer-body");

            // 商品信息
            b.OpenElement(2, "div");
            b.AddAttribute(3, "class", "shortage-section");
            b.OpenElement(4, "div");
            b.AddAttribute(5, "class", "shortage-section-head");
            b.AddMarkupContent(6, "<span class=\"shortage-section-title\">商品信息</span>");
            b.OpenComponent<AntDesign.Button>(7);
            b.AddAttribute(8, "Type", "link");
            b.AddAttribute(9, "Size", "small");
            b.AddAttribute(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOpenGoodsDrawerClick));
            b.AddAttribute(11, "ChildContent", RenderIconText("search", " 从商品库选择"));
            b.CloseComponent();
            b.CloseElement();

            // A non-empty GoodCode means the form is linked to a product from the goods library,
            // so the code and a clear link are shown. Otherwise a hint says the fields can be
            // filled in by hand.
            if (!string.IsNullOrEmpty(FormEntity.GoodCode))
            {
                b.OpenElement(12, "div");
                b.AddAttribute(13, "class", "shortage-good-tag");
                b.OpenComponent<AntDesign.Icon>(14);
                b.AddAttribute(15, "Type", "tag");
                b.AddAttribute(16, "Theme", "IconThemeType.Outline");
                b.AddAttribute(17, "Style", "color:#389e0d;");
                b.CloseComponent();
                b.AddMarkupContent(18, "<span>已关联商品库</span>");
                b.OpenElement(19, "span");
                b.AddAttribute(20, "class", "shortage-good-code");
                b.AddContent(21, "编码 ");
                b.AddContent(22, FormEntity.GoodCode);
                b.CloseElement();
                b.OpenElement(23, "a");
                b.AddAttribute(24, "class", "shortage-good-clear");
                b.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClearLinkedGoodClick));
                b.AddContent(26, "清除关联");
                b.CloseElement();
                b.CloseElement();
            }
            else
            {
                b.OpenElement(27, "div");
                b.AddAttribute(28, "class", "shortage-good-hint");
                b.OpenComponent<AntDesign.Icon>(29);
                b.AddAttribute(30, "Type", "info-circle");
                b.AddAttribute(31, "Theme", "IconThemeType.Outline");
                b.CloseComponent();
                b.AddMarkupContent(32, "<span>未关联商品库，可直接手动填写以下信息（支持本店尚未上架的商品）</span>");
                b.CloseElement();
            }

            b.OpenElement(33, "div");
            b.AddAttribute(34, "class", "shortage-grid-2");
            // The red asterisks are only label markup; the real checks for product name,
            // requester, contact and quantity are in OnSaveClick.
            RenderInputField(b, 40, "shortage-field", "<label>商品名称 <span class=\"required\">*</span></label>", "输入商品名称",
                FormEntity.GoodName, v => FormEntity.GoodName = v, () => FormEntity.GoodName);
            RenderInputField(b, 50, "shortage-field", "<label>规格</label>", "如 0.25g*24片/盒",
                FormEntity.Spec, v => FormEntity.Spec = v, () => FormEntity.Spec);
            RenderInputField(b, 60, "shortage-field shortage-field-full", "<label>生产厂家</label>", "输入生产厂家",
                FormEntity.Factory, v => FormEntity.Factory = v, () => FormEntity.Factory);
            b.CloseElement();
            b.CloseElement();

            // 要货信息
            b.OpenElement(70, "div");
            b.AddAttribute(71, "class", "shortage-section");
            b.AddMarkupContent(72, "<div class=\"shortage-section-head\"><span class=\"shortage-section-title\">要货信息</span></div>");
            b.OpenElement(73, "div");
            b.AddAttribute(74, "class", "shortage-grid-2");
            RenderInputField(b, 80, "shortage-field", "<label>要货人 <span class=\"required\">*</span></label>", "顾客姓名",
                FormEntity.Requester, v => FormEntity.Requester = v, () => FormEntity.Requester);
            RenderInputField(b, 90, "shortage-field", "<label>联系方式 <span class=\"required\">*</span></label>", "手机号",
                FormEntity.RequesterContact, v => FormEntity.RequesterContact = v, () => FormEntity.RequesterContact);

            b.OpenElement(100, "div");
            b.AddAttribute(101, "class", "shortage-field");
            b.AddMarkupContent(102, "<label>要货数量 <span class=\"required\">*</span></label>");
            // Min 1 limits the input control. OnSaveClick still rejects values of zero or below
            // before saving.
            b.OpenComponent<AntDesign.InputNumber<int>>(103);
            b.AddAttribute(104, "Min", 1);
            b.AddAttribute(105, "Style", "width:100%;");
            b.AddAttribute(106, "Value", vRequestQty);
            b.AddAttribute(107, "ValueChanged", EventCallback.Factory.Create<int>(this, v => vRequestQty = v));
            b.AddAttribute(108, "ValueExpression", (Expression<Func<int>>)(() => vRequestQty));
            b.CloseComponent();
            b.CloseElement();

            b.OpenElement(110, "div");
            b.AddAttribute(111, "class", "shortage-field");
            b.AddMarkupContent(112, "<label>紧急程度</label>");
            // Urgency is a byte from 1 to 3. New records start at 1 from OnAddClick; edited
            // records show whatever value they carry.
            b.OpenComponent<AntDesign.Select<byte, byte>>(113);
            b.AddAttribute(114, "Style", "width:100%;");
            b.AddAttribute(115, "Value", FormEntity.UrgencyLevel);
            b.AddAttribute(116, "ValueChanged", EventCallback.Factory.Create<byte>(this, v => FormEntity.UrgencyLevel = v));
            b.AddAttribute(117, "ValueExpression", (Expression<Func<byte>>)(() => FormEntity.UrgencyLevel));
            b.AddAttribute(118, "SelectOptions", (RenderFragment)(o =>
            {
                o.OpenComponent<AntDesign.SelectOption<byte, byte>>(0);
                o.AddAttribute(1, "Value", (byte)1);
                o.AddAttribute(2, "Label", "一般");
                o.CloseComponent();
                o.OpenComponent<AntDesign.SelectOption<byte, byte>>(3);
                o.AddAttribute(4, "Value", (byte)2);
                o.AddAttribute(5, "Label", "紧急");
                o.CloseComponent();
                o.OpenComponent<AntDesign.SelectOption<byte, byte>>(6);
                o.AddAttribute(7, "Value", (byte)3);
                o.AddAttribute(8, "Label", "非常紧急");
                o.CloseComponent();
            }));
            b.CloseComponent();
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();

            // 处理信息
            b.OpenElement(120, "div");
            b.AddAttribute(121, "class", "shortage-section");
            b.AddMarkupContent(122, "<div class=\"shortage-section-head\"><span class=\"shortage-section-title\">处理信息</span></div>");
            b.OpenElement(123, "div");
            b.AddAttribute(124, "class", "shortage-grid-2");

            b.OpenElement(125, "div");
            b.AddAttribute(126, "class", "shortage-field shortage-field-full");
            b.AddMarkupContent(127, "<label>状态</label>");
            b.OpenElement(128, "div");
            b.AddAttribute(129, "class", "shortage-status-group");
            // Reusing the same sequence numbers inside a loop is allowed in a render tree; each
            // pass produces one chip.
            foreach (var (value, label, color) in StatusOptions)
            {
                // A null status counts as the first status value, so a record without one still
                // shows an active chip.
                var active = (FormEntity.ProcessStatus ?? "未采购") == value;
                b.OpenElement(130, "div");
                b.AddAttribute(131, "class", "shortage-status-chip " + (active ? "active" : ""));
                // Adding "14" to the six-digit color gives an eight-digit hex color whose last
                // pair is alpha, e.g. "#1890ff14", for a faint tint of the border color.
                b.AddAttribute(132, "style", active ? $"border-color:{color};color:{color};background:{color}14;" : "");
                // C# foreach gives each pass its own loop variable, so each chip's lambda sets its
                // own status value.
                b.AddAttribute(133, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnStatusChipClick(value)));
                if (active)
                {
                    b.OpenComponent<AntDesign.Icon>(134);
                    b.AddAttribute(135, "Type", "check-circle");
                    b.AddAttribute(136, "Theme", "IconThemeType.Fill");
                    b.AddAttribute(137, "Style", "color:" + color + ";margin-right:4px;");
                    b.CloseComponent();
                }
                b.OpenElement(138, "span");
                b.AddContent(139, label);
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(140, "div");
            b.AddAttribute(141, "class", "shortage-field");
            b.AddMarkupContent(142, "<label>预计到货</label>");
            b.OpenComponent<EditableDatePicker<DateTime?>>(143);
            b.AddAttribute(144, "Style", "width:100%;");
            b.AddAttribute(145, "Format", "yyyy-MM-dd");
            // Nullable, so the expected arrival date can be left empty.
            b.AddAttribute(146, "Value", FormEntity.ExpectedArrivalDate);
            b.AddAttribute(147, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => FormEntity.ExpectedArrivalDate = v));
            b.CloseComponent();
            b.CloseElement();

            b.OpenElement(150, "div");
            b.AddAttribute(151, "class", "shortage-field shortage-field-full");
            b.AddMarkupContent(152, "<label>备注</label>");
            b.OpenComponent<AntDesign.TextArea>(153);
            b.AddAttribute(154, "Rows", 3u);
            b.AddAttribute(155, "Placeholder", "补充说明");
            b.AddAttribute(156, "Value", FormEntity.Remark);
            b.AddAttribute(157, "ValueChanged", EventCallback.Factory.Create<string>(this, v => FormEntity.Remark = v));
            b.AddAttribute(158, "ValueExpression", (Expression<Func<string>>)(() => FormEntity.Remark));
            b.CloseComponent();
            b.CloseElement();

            b.CloseElement();
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(160, "div");
            b.AddAttribute(161, "class", "shortage-drawer-footer");
            b.OpenComponent<AntDesign.Button>(162);
            // Cancel only hides the drawer and does not undo changes already written into
            // FormEntity.
            b.AddAttribute(163, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DrawerVisible = false));
            b.AddAttribute(164, "ChildContent", (RenderFragment)(c => c.AddContent(0, "取消")));
            b.CloseComponent();
            b.OpenComponent<PermView>(165);
            // The save button sits in a PermView with the combined "Add|Edit" action, since one
            // button serves both modes.
            b.AddAttribute(166, "Action", "Add|Edit");
            b.AddAttribute(167, "ChildContent", (RenderFragment)(p =>
            {
                p.OpenComponent<AntDesign.Button>(0);
                p.AddAttribute(1, "Type", "primary");
                p.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClick));
                p.AddAttribute(3, "Loading", Saving);
                p.AddAttribute(4, "ChildContent", (RenderFragment)(c => c.AddContent(0, "保存")));
                p.CloseComponent();
            }));
            b.CloseComponent();
            b.CloseElement();
        }

        /// <summary>
        /// Uses sequence numbers seq to seq+7; callers space their bases 10 apart.
        /// </summary>
        private void RenderInputField(RenderTreeBuilder b, int seq, string cssClass, string labelMarkup, string placeholder,
            string? value, Action<string> valueChanged, Expression<Func<string>> valueExpression)
        {
            b.OpenElement(seq, "div");
            b.AddAttribute(seq + 1, "class", cssClass);
            b.AddMarkupContent(seq + 2, labelMarkup);
            b.OpenComponent<AntDesign.Input<string>>(seq + 3);
            b.AddAttribute(seq + 4, "Placeholder", placeholder);
            b.AddAttribute(seq + 5, "Value", value);
            b.AddAttribute(seq + 6, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
            b.AddAttribute(seq + 7, "ValueExpression", valueExpression);
            b.CloseComponent();
            b.CloseElement();
        }

        /// <summary>
        /// Only sets the field. The render that follows the event callback moves the active styling
        /// to the clicked chip.
        /// </summary>
        private void OnStatusChipClick(string value)
        {
            FormEntity.ProcessStatus = value;
        }

        /// <summary>
        /// Sets the default date window before the first query, so the initial list is already
        /// filtered by date.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            vStartDate = DateInit.GetDefaultStart();
            vEndDate = DateInit.GetDefaultEnd();
            await BindingDataSource();
        }

        /// <summary>
        /// Loads the current page for the current filters into TableData and vPagerInfo.Total. All
        /// search, paging, reset and post-write refreshes go through here. On an exception it shows
        /// an error message and keeps the previous rows and total, and Loading is cleared in the
        /// finally block.
        /// </summary>
        private async Task BindingDataSource()
        {
            try
            {
                Loading = true;
                // Renders before the query so the loading overlay is already visible during a slow
                // call.
                await InvokeAsync(StateHasChanged);
                // The DAL call runs via Task.Run. The filter and page fields are read when the
                // lambda runs, so changes made before this point are included.
                var (rows, total) = await Task.Run(() => InventoryApiDal.GetShortageListV2(
                    CurrentUser.TenantId, vStartDate, vEndDate, vKeyword, vStatusFilter,
                    vPagerInfo.PageIndex, vPagerInfo.PageSize));
                // A null result becomes an empty list, so Count, IndexOf and export never see
                // null.
                TableData = rows ?? new List<TradeShortageRegistrationEntity>();
                // The total from the query is cast to int for the pager.
                vPagerInfo.Total = (int)total;
            }
            catch (Exception ex) { await Message.Error("加载失败: " + ex.Message); }
            finally { Loading = false; }
        }

        /// <summary>
        /// Returns to page 1 before querying, since with new filters the old page index may lie
        /// beyond the new total.
        /// </summary>
        private async Task OnSearchClick()
        {
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        /// <summary>
        /// Restores every filter to its starting state, including the default date window, and
        /// reloads page 1.
        /// </summary>
        private async Task OnResetClick()
        {
            vKeyword = "";
            vStatusFilter = "";
            vStartDate = DateInit.GetDefaultStart();
            vEndDate = DateInit.GetDefaultEnd();
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        /// <summary>
        /// Starts a new record with the first status, today's date and urgency 1, and resets the
        /// quantity input to 1.
        /// </summary>
        private void OnAddClick()
        {
            IsEditMode = false;
            FormEntity = new TradeShortageRegistrationEntity
            {
                ProcessStatus = "未采购",
                RegistrationDate = DateTime.Today,
                UrgencyLevel = 1
            };
            vRequestQty = 1;
            DrawerVisible = true;
        }

        /// <summary>
        /// The drawer edits the same instance the table row shows, with no copy, so typing changes
        /// the grid row at once. A quantity string that does not parse as an int shows as 1, e.g.
        /// "5" gives 5 but "abc" gives 1.
        /// </summary>
        private void OnEditClick(TradeShortageRegistrationEntity item)
        {
            IsEditMode = true;
            FormEntity = item;
            vRequestQty = int.TryParse(item.RequestQuantity, out var q) ? q : 1;
            DrawerVisible = true;
        }

        // ============ 弹窗内「从通用商品库选商品」 ============
        private async Task OnOpenGoodsDrawerClick()
        {
            // Guards the time before the picker's reference has been captured.
            if (UcGoodsDrawerSelect != null)
            {
                await UcGoodsDrawerSelect.OpenAsync();
            }
        }

        /// <summary>
        /// Overwrites name, spec, brand and factory with the picked product's values. Brand has no
        /// input in the drawer but is still kept on FormEntity and saved with it.
        /// </summary>
        private void OnGoodsPicked(GoodsBaseinfoDto g)
        {
            // 回填弹窗里的商品字段（保存时随表单一并入库）
            FormEntity.GoodCode = g.GoodCode;
            FormEntity.GoodName = g.GoodName;
            FormEntity.Spec = g.Spec;
            FormEntity.Brand = g.Brand;
            FormEntity.Factory = g.Factory;
            StateHasChanged();
        }

        /// <summary>
        /// Clears only the link code. Name, spec and factory keep their values, so the form turns
        /// into a manual entry that still holds the copied data.
        /// </summary>
        private void OnClearLinkedGoodClick()
        {
            FormEntity.GoodCode = null;
            StateHasChanged();
        }

        /// <summary>
        /// Checks product name, quantity, requester and contact in that order; the first failure
        /// shows a warning and stops. Only after every check passes does it write the quantity back
        /// and call update or create.
        /// </summary>
        private async Task OnSaveClick()
        {
            if (string.IsNullOrWhiteSpace(FormEntity.GoodName))
            {
                await Message.Warning("请填写商品名称");
                return;
            }
            if (vRequestQty <= 0)
            {
                await Message.Warning("请填写要货数量");
                return;
            }
            if (string.IsNullOrWhiteSpace(FormEntity.Requester))
            {
                await Message.Warning("请填写要货人");
                return;
            }
            if (string.IsNullOrWhiteSpace(FormEntity.RequesterContact))
            {
                await Message.Warning("请填写联系方式");
                return;
            }

            try
            {
                Saving = true;
                // Writes the int input back to the string field just before the DAL call, so the
                // saved record carries the edited quantity.
                FormEntity.RequestQuantity = vRequestQty.ToString();
                if (IsEditMode)
                {
                    await Task.Run(() => InventoryApiDal.UpdateShortage(FormEntity));
                }
                else
                {
                    await Task.Run(() => InventoryApiDal.CreateShortage(FormEntity));
                }
                // IsEditMode is read after the call, so the message matches the operation that
                // ran.
                await Message.Success(IsEditMode ? "编辑成功" : "登记成功");
                // Reached only on success. On failure the drawer stays open with the user's input.
                DrawerVisible = false;
                await BindingDataSource();
            }
            catch (Exception ex) { await Message.Error("操作失败: " + ex.Message); }
            finally { Saving = false; }
        }

        /// <summary>
        /// Asks for confirmation first and returns quietly if declined. After a successful delete
        /// it reloads the current page.
        /// </summary>
        private async Task OnDeleteClick(TradeShortageRegistrationEntity item)
        {
            // Uses the product name in the prompt and falls back to the order number when the name
            // is null.
            var confirmed = await Message.ConfirmDeleteAsync($"确定要删除缺货登记「{item.GoodName ?? item.OrderNo}」？", "确认删除");
            if (!confirmed) return;
            try
            {
                await Task.Run(() => InventoryApiDal.DeleteShortage(CurrentUser.TenantId, item.Id));
                await Message.Success("删除成功");
                await BindingDataSource();
            }
            catch (Exception ex) { await Message.Error("删除失败: " + ex.Message); }
        }

        /// <summary>
        /// The only batch action in the buttons: marks the selected rows with the completed status.
        /// </summary>
        private async Task OnBatchComplete()
        {
            await OnBatchStatusChange("已完结");
        }

        /// <summary>
        /// Warns and stops when nothing is selected. Otherwise it sends the selected Ids with the
        /// tenant and new status in one call, reports the count and reloads.
        /// </summary>
        private async Task OnBatchStatusChange(string newStatus)
        {
            if (SelectedRows.Count == 0)
            {
                await Message.Warning("请先选择记录");
                return;
            }
            try
            {
                var ids = SelectedRows.Select(r => r.Id).ToList();
                await Task.Run(() => InventoryApiDal.BatchUpdateShortageStatus(CurrentUser.TenantId, ids, newStatus));
                await Message.Success($"已更新 {ids.Count} 条记录状态为 {newStatus}");
                await BindingDataSource();
            }
            catch (Exception ex) { await Message.Error("操作失败: " + ex.Message); }
        }

        /// <summary>
        /// Exports only TableData, the page on screen, not every record matching the filters.
        /// </summary>
        private async Task OnExportClick()
        {
            try
            {
                // Stops before the First() call below, which would throw on an empty list.
                if (TableData.Count == 0) { await Message.Warning("无数据可导出"); return; }
                var exportPath = await Task.Run(() =>
                {
                    var dataList = TableData.Select(x => new 
                    {
                        登记单号 = x.OrderNo,
                        登记日期 = x.RegistrationDate.ToString("yyyy-MM-dd"),
                        商品名称 = x.GoodName,
                        规格 = x.Spec,
                        生产厂家 = x.Factory,
                        要货人 = x.Requester,
                        联系方式 = x.RequesterContact,
                        要货数量 = x.RequestQuantity,
                        处理状态 = x.ProcessStatus,
                        登记人 = x.RegisterName,
                        备注 = x.Remark
                    }).ToList();
                    // Writes to the system temp folder, with a timestamp down to the second in the
                    // file name.
                    var filePath = System.IO.Path.Combine(
                        System.IO.Path.GetTempPath(),
                        $"缺货登记_{DateTime.Now:yyyyMMddHHmmss}.xlsx");
                    using var wb = new XLWorkbook();
                    var ws = wb.Worksheets.Add("缺货登记");
                    // The header row is built from the property names of the anonymous type, so
                    // renaming a property there renames its column.
                    var props = dataList.First().GetType().GetProperties();
                    for (int c = 0; c < props.Length; c++)
                        ws.Cell(1, c + 1).Value = props[c].Name;
                    // Row 1 holds the headers, so data item r goes to sheet row r + 2; the first
                    // item lands on row 2.
                    for (int r = 0; r < dataList.Count; r++)
                        for (int c = 0; c < props.Length; c++)
                            ws.Cell(r + 2, c + 1).Value = props[c].GetValue(dataList[r])?.ToString();
                    wb.SaveAs(filePath);
                    return filePath;
                });
                // The file stays open only while the download helper reads it and is closed when
                // this block ends.
                await using (var stream = System.IO.File.OpenRead(exportPath))
                {
                    await Download.DownloadFromStreamAsync(new BootstrapBlazor.Components.DownloadOption { FileName = System.IO.Path.GetFileName(exportPath), FileStream = stream });
                }
                await Message.Success("导出成功");
            }
            catch (Exception ex) { await Message.Error("导出失败: " + ex.Message); }
        }
    }
}
