/*
 * Renders a four-tab quality maintenance page from C# instead of markup: drug maintenance orders,
 * device maintenance records, display maintenance plans and per-batch sale enable or disable. Each
 * tab keeps its own list, selected rows, pager and search fields, while the multi-select flag and
 * the loading flag are shared by all tabs. BuildRenderTree wraps the active tab in FrameContainer,
 * BuildActiveTab picks that tab's search, toolbar and table builders, and the shared helpers turn
 * these into layout, search bar, toolbar, table and column components. A first load, tab change,
 * search, page change or delete calls the tab's loader, which passes the tab's filters and paging
 * to a DAL call on a pool thread and replaces the tab's list and total. Adds, edits and audits
 * leave the page by navigation, while deletes and batch status changes ask for confirmation, call
 * a DAL and reload.
 */
using System.Linq.Expressions;
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Bb = BootstrapBlazor.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality
{
    /// <summary>
    /// This is the only route declared on the class; OnInitializedAsync still picks the starting
    /// tab by substring checks on the current URI, and a URI without any of the three tab fragments
    /// opens the drug tab.
    /// </summary>
    [Route("/management/quality/maintenance-legacy")]
    public class QualityMaintenanceList : ComponentBase
    {
        /// <summary>
        /// Supplies the default start of the drug tab's date range; the end of that range is
        /// computed locally in OnInitializedAsync.
        /// </summary>
        [Inject] private DateInitService DateInit { get; set; } = null!;
        /// <summary>
        /// Creates every parameter object handed to the DALs; the fields are filled in after
        /// creation.
        /// </summary>
        [Inject] private ModelCreatorService ModelCreator { get; set; } = null!;
        /// <summary>
        /// Lists goods batches and updates a batch's sale status for the batch tab.
        /// </summary>
        [Inject] private GoodsBatchDal GoodsBatchDal { get; set; } = null!;
        /// <summary>
        /// Lists and deletes display maintenance plans for the third tab.
        /// </summary>
        [Inject] private GspMaintplanDal GspMaintplanDal { get; set; } = null!;
        /// <summary>
        /// Returns the device list as an items-and-total tuple and performs soft deletes addressed
        /// by entity type name and Id.
        /// </summary>
        [Inject] private QualityViewDal QualityViewDal { get; set; } = null!;
        /// <summary>
        /// Lists and deletes drug maintenance orders for the first tab.
        /// </summary>
        [Inject] private GspMtOrderDal GspMtOrderDal { get; set; } = null!;
        /// <summary>
        /// Shows the confirm dialogs before toolbar deletes of drug orders, device records and
        /// plans.
        /// </summary>
        [Inject] private ModalService Modal { get; set; } = null!;
        /// <summary>
        /// Shows warnings, errors and success notices, and also hosts the confirm prompts for
        /// row-level device deletes and batch status changes.
        /// </summary>
        [Inject] private AppMessageService Message { get; set; } = null!;
        /// <summary>
        /// Read once to choose the starting tab, then used by every add, edit and audit action, all
        /// of which leave this page.
        /// </summary>
        [Inject] private NavigationManager Navigation { get; set; } = null!;

        // Tab 配置
        private List<FrameContainer.TabItem> tabs = new()
        {
            new() { Key = "drug-maintenance", Name = "药品养护管理", Path = "/management/quality/maintenance" },
            new() { Key = "device-maintenance", Name = "仪器设备养护记录", Path = "/management/quality/maintenance/device" },
            new() { Key = "display-plan", Name = "企业陈列养护计划", Path = "/management/quality/maintenance/display-plan" },
            new() { Key = "batch-prohibition", Name = "批次启禁售", Path = "/management/quality/maintenance/batch-prohibition" },
        };

        /// <summary>
        /// Key of the visible tab; it must equal a Key in tabs and the literals matched in
        /// BuildActiveTab and LoadCurrentTab, otherwise nothing renders inside the frame and
        /// nothing loads.
        /// </summary>
        private string activeTab = "drug-maintenance";

        // Tab 1: 药品养护管理
        private List<GspMtmainDto> tableData = new List<GspMtmainDto>();
        /// <summary>
        /// Rows chosen in the drug table; the edit, audit and delete actions use only the first
        /// one, so with multi-select on, further selected rows are not acted on.
        /// </summary>
        private List<GspMtmainDto> DrugMaintSelectedRows = new List<GspMtmainDto>();
        /// <summary>
        /// One flag for all four tables: every ListPageLayout's selection-mode switch writes it,
        /// and BuildTable passes it as IsMultipleSelect to whichever table is shown.
        /// </summary>
        private bool vMultiSelect;
        /// <summary>
        /// Handed to the drug query parameter by reference, so the PageIndex and PageSize the pager
        /// wrote into it are what the next load requests; TotalCount is refreshed after each
        /// successful load.
        /// </summary>
        private PagerInfo vPagerInfo = new PagerInfo
        {
            PageSize = PagerInfo.DefaultListPageSize,
        };
        /// <summary>
        /// Raised by every loader and cleared in its finally block, so it returns to false even
        /// when the query throws.
        /// </summary>
        private bool loading;
        /// <summary>
        /// The drug tab's date range; OnInitializedAsync fills both ends before the first load,
        /// while the other tabs start with both ends null.
        /// </summary>
        private DateTime? vStartTime;
        private DateTime? vEndTime;
        /// <summary>
        /// Starts empty; the loader still substitutes an empty string for null before querying.
        /// </summary>
        private string vKeyword = "";

        // Tab 2: 仪器设备养护记录
        private List<GspDeviceMaintenanceDto> deviceMaintData = new List<GspDeviceMaintenanceDto>();
        /// <summary>
        /// Selection for the device table; toolbar edit and delete use only its first row, while
        /// the links in the action column act on their own row and ignore the selection.
        /// </summary>
        private List<GspDeviceMaintenanceDto> DeviceMaintSelectedRows = new List<GspDeviceMaintenanceDto>();
        /// <summary>
        /// The device loader reads only PageIndex and PageSize from this object and writes the
        /// returned total back after each load.
        /// </summary>
        private PagerInfo vDeviceMaintPagerInfo = new PagerInfo
        {
            PageSize = PagerInfo.DefaultListPageSize,
        };
        /// <summary>
        /// Both ends start null, so the first device load runs without a date filter.
        /// </summary>
        private DateTime? vDeviceMaintStartTime;
        private DateTime? vDeviceMaintEndTime;
        private string vDeviceMaintKeyword = "";

        // Tab 3: 企业陈列养护计划
        private List<GspMaintplanDto> displayPlanData = new List<GspMaintplanDto>();
        /// <summary>
        /// Display plan selection; plan edit and delete act on its first row.
        /// </summary>
        private List<GspMaintplanDto> DisplayPlanSelectedRows = new List<GspMaintplanDto>();
        /// <summary>
        /// Handed to the plan query parameter by reference, like the drug pager.
        /// </summary>
        private PagerInfo vDisplayPlanPagerInfo = new PagerInfo
        {
            PageSize = PagerInfo.DefaultListPageSize,
        };
        /// <summary>
        /// Both ends start null, so the first plan load runs without a date filter.
        /// </summary>
        private DateTime? vDisplayPlanStartTime;
        private DateTime? vDisplayPlanEndTime;
        private string vDisplayPlanKeyword = "";

        // Tab 4: 批次启禁售
        private List<GoodsBatchDto> batchProhibitionData = new List<GoodsBatchDto>();
        private List<GoodsBatchDto> BatchProhibitionSelectedRows = new List<GoodsBatchDto>();
        /// <summary>
        /// Only its index and size are copied into a fresh PagerInfo for each batch query; the
        /// returned total is then written back here.
        /// </summary>
        private PagerInfo vBatchPagerInfo = new PagerInfo
        {
            PageSize = PagerInfo.DefaultListPageSize,
        };
        /// <summary>
        /// Blank or whitespace input is sent to the DAL as null.
        /// </summary>
        private string vBatchKeyword = "";

        /// <summary>
        /// Hand-written equivalent of Razor markup: FrameContainer gets the tab list, the active
        /// key with its change callback, and the active tab's content as ChildContent.
        /// ModelValueChanged only stores the new key, while ChangeTab runs OnTabChange, which
        /// stores it and loads the tab's data; the load is what keeps a switched tab from showing
        /// stale or empty rows.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FrameContainer>(0);
            builder.AddAttribute(1, "Tabs", tabs);
            builder.AddAttribute(2, "ChangeTab", EventCallback.Factory.Create<string>(this, OnTabChange));
            builder.AddAttribute(3, "ModelValue", activeTab);
            builder.AddAttribute(4, "ModelValueChanged", EventCallback.Factory.Create<string>(this, value => activeTab = value));
            // The method group becomes a fragment that reads activeTab each time it renders, so
            // every rerender builds whichever tab is current.
            builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildActiveTab);
            builder.CloseComponent();
        }

        /// <summary>
        /// Each tab calls BuildListPage with its own base sequence number (6, 182, 352, 549). The
        /// render diff matches frames by sequence, so a tab switch replaces the ListPageLayout and
        /// everything under it instead of updating the previous tab's components in place; a new
        /// tab needs a base the others do not use. The last argument is the loader the pager calls
        /// on page changes.
        /// </summary>
        private void BuildActiveTab(RenderTreeBuilder builder)
        {
            switch (activeTab)
            {
                case "drug-maintenance":
                    BuildListPage(builder, 6, BuildDrugMaintSearch, BuildDrugMaintButtons, BuildDrugMaintTable, vPagerInfo, BindingDataSource);
                    break;
                case "device-maintenance":
                    BuildListPage(builder, 182, BuildDeviceMaintSearch, BuildDeviceMaintButtons, BuildDeviceMaintTable, vDeviceMaintPagerInfo, LoadDeviceMaint);
                    break;
                case "display-plan":
                    BuildListPage(builder, 352, BuildDisplayPlanSearch, BuildDisplayPlanButtons, BuildDisplayPlanTable, vDisplayPlanPagerInfo, LoadDisplayPlan);
                    break;
                case "batch-prohibition":
                    BuildListPage(builder, 549, BuildBatchSearch, BuildBatchButtons, BuildBatchTable, vBatchPagerInfo, LoadBatchProhibition);
                    break;
            }
        }

        // 列表页通用布局
        private void BuildListPage(RenderTreeBuilder builder, int sequence, RenderFragment searchContent, RenderFragment buttonContent,
            RenderFragment tableContent, PagerInfo pagerInfo, Func<Task> onPageChanged)
        {
            // Attributes use sequence through sequence + 6, so the bases in BuildActiveTab only
            // need to differ from each other. The pagination fragment closes over this tab's
            // PagerInfo and loader, so each tab's pager reads and writes its own state.
            builder.OpenComponent<ListPageLayout>(sequence);
            // Every tab's layout writes the same vMultiSelect field, which BuildTable reads for
            // all tables.
            builder.AddAttribute(sequence + 1, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, value => vMultiSelect = value));
            builder.AddAttribute(sequence + 2, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
            builder.AddAttribute(sequence + 3, "SearchContent", searchContent);
            builder.AddAttribute(sequence + 4, "ButtonContent", buttonContent);
            builder.AddAttribute(sequence + 5, "TableContent", tableContent);
            builder.AddAttribute(sequence + 6, "PaginationContent", (RenderFragment)(content => BuildPagination(content, pagerInfo, onPageChanged)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Binds PageIndex and PageSize two-way onto the given PagerInfo object itself. The drug
        /// and plan loaders pass that same object to their DALs and the device and batch loaders
        /// read its index and size, so the values written here are the ones the next load uses.
        /// OnPageChanged is the tab's loader, not a search, so the page index is kept rather than
        /// reset to 1.
        /// </summary>
        private void BuildPagination(RenderTreeBuilder builder, PagerInfo pagerInfo, Func<Task> onPageChanged)
        {
            builder.OpenComponent<ListPagePagination>(0);
            // The pager takes an int total, so TotalCount is cast here.
            builder.AddAttribute(1, "Total", (int)pagerInfo.TotalCount);
            builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, onPageChanged));
            builder.AddAttribute(3, "PageIndex", pagerInfo.PageIndex);
            builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, value => pagerInfo.PageIndex = value));
            builder.AddAttribute(5, "PageSize", pagerInfo.PageSize);
            builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, value => pagerInfo.PageSize = value));
            builder.CloseComponent();
        }

        // 查询栏：可选的时间范围 + 关键字 + 查询按钮
        private void BuildSearchBar(RenderTreeBuilder builder, Func<Task> onSearch,
            DateTime? start, Action<DateTime?>? setStart, DateTime? end, Action<DateTime?>? setEnd,
            string keyword, Action<string> setKeyword, Expression<Func<string>> keywordExpression)
        {
            // The date range appears only when both setters are given; the batch tab passes null
            // for both and gets only the keyword box and the button. A date change runs onSearch
            // through the picker's OnChanged just as the button does, while the keyword's
            // ValueChanged only stores the text and runs no query.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex gap-4 flex-wrap items-center");
            if (setStart != null && setEnd != null)
            {
                builder.AddMarkupContent(2, "<span class=\"text-sm text-slate-600\">查询时间</span> ");
                builder.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.Components.DateRangePicker>(3);
                builder.AddAttribute(4, "OnChanged", EventCallback.Factory.Create(this, onSearch));
                builder.AddAttribute(5, "StartValue", start);
                builder.AddAttribute(6, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, setStart));
                builder.AddAttribute(7, "EndValue", end);
                builder.AddAttribute(8, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, setEnd));
                builder.CloseComponent();
                builder.AddMarkupContent(9, " ");
            }
            // Sequence numbers stay fixed whether or not the date block was emitted, so the
            // keyword input and button keep their identity across renders.
            builder.OpenComponent<AntDesign.Input<string>>(10);
            builder.AddAttribute(11, "Placeholder", "请输入查询条件");
            builder.AddAttribute(12, "Style", "width:200px;");
            builder.AddAttribute(13, "Value", keyword);
            builder.AddAttribute(14, "ValueChanged", EventCallback.Factory.Create<string>(this, setKeyword));
            // ValueExpression is the lambda reading the tab's keyword field, the value Razor's
            // @bind-Value would supply alongside Value and ValueChanged.
            builder.AddAttribute(15, "ValueExpression", keywordExpression);
            builder.CloseComponent();
            builder.AddMarkupContent(16, " ");
            builder.OpenComponent<AntDesign.Button>(17);
            builder.AddAttribute(18, "Type", "primary");
            builder.AddAttribute(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onSearch));
            builder.AddAttribute(20, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(0, "查询")));
            builder.CloseComponent();
            builder.CloseElement();
        }

        // 操作按钮栏：新增 / 删除 / 编辑 / 审核
        private void BuildToolbar(RenderTreeBuilder builder, Action onAdd, Func<Task> onDelete, Action onEdit, Action? onAudit = null)
        {
            // Each icon button takes five sequence numbers, base through base + 4, so bases 2, 8,
            // 14 and 20 leave room for the spacer markup at 7, 13 and 19. Delete is the only
            // button marked Danger, and the audit button is added only when onAudit is given,
            // which only the drug tab does.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex justify-start gap-2");
            BuildIconButton(builder, 2, "primary", false, EventCallback.Factory.Create<MouseEventArgs>(this, onAdd), "plus", "新增");
            builder.AddMarkupContent(7, " ");
            BuildIconButton(builder, 8, null, true, EventCallback.Factory.Create<MouseEventArgs>(this, onDelete), "delete", "删除");
            builder.AddMarkupContent(13, " ");
            BuildIconButton(builder, 14, null, false, EventCallback.Factory.Create<MouseEventArgs>(this, onEdit), "edit", "编辑");
            if (onAudit != null)
            {
                builder.AddMarkupContent(19, " ");
                BuildIconButton(builder, 20, null, false, EventCallback.Factory.Create<MouseEventArgs>(this, onAudit), "audit", "审核");
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Type and Danger are added only when set, so a null type keeps the button's default look;
        /// the sequence numbers left unused cause no conflict. The content is the icon followed by
        /// the caption with a leading space.
        /// </summary>
        private static void BuildIconButton(RenderTreeBuilder builder, int sequence, string? type, bool danger,
            EventCallback<MouseEventArgs> onClick, string icon, string text)
        {
            builder.OpenComponent<AntDesign.Button>(sequence);
            if (type != null)
            {
                builder.AddAttribute(sequence + 1, "Type", type);
            }
            if (danger)
            {
                builder.AddAttribute(sequence + 2, "Danger", true);
            }
            builder.AddAttribute(sequence + 3, "OnClick", onClick);
            builder.AddAttribute(sequence + 4, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<AntDesign.Icon>(0);
                content.AddAttribute(1, "Type", icon);
                content.CloseComponent();
                content.AddMarkupContent(2, " " + text);
            }));
            builder.CloseComponent();
        }

        // 表格通用配置
        private void BuildTable<TItem>(RenderTreeBuilder builder, int? columnMinWidth, List<TItem> items, List<TItem> selectedRows,
            Action<List<TItem>> setSelectedRows, RenderFragment<TItem> columns) where TItem : class, new()
        {
            // Items, selection and columns come from the caller and the rest is fixed. The table's
            // own toolbar, search and pagination are off because ListPageLayout supplies the
            // search bar, buttons and pager and each loader already brings back one page.
            // ColumnMinWidth is set only when given; the batch table passes null.
            builder.OpenComponent<Bb.Table<TItem>>(0);
            if (columnMinWidth.HasValue)
            {
                builder.AddAttribute(1, "ColumnMinWidth", columnMinWidth);
            }
            builder.AddAttribute(2, "Items", (IEnumerable<TItem>)items);
            builder.AddAttribute(3, "IsBordered", true);
            builder.AddAttribute(4, "ShowEmpty", true);
            builder.AddAttribute(5, "EmptyText", "未查询到相关数据");
            builder.AddAttribute(6, "IsMultipleSelect", vMultiSelect);
            builder.AddAttribute(7, "ShowToolbar", false);
            builder.AddAttribute(8, "ShowSearch", false);
            builder.AddAttribute(9, "ShowExtendButtons", false);
            builder.AddAttribute(10, "ShowDefaultButtons", false);
            builder.AddAttribute(11, "IsPagination", false);
            builder.AddAttribute(12, "ClickToSelect", true);
            // Virtual scrolling is paired with a fixed RowHeight of 42 for every row.
            builder.AddAttribute(13, "ScrollMode", Bb.ScrollMode.Virtual);
            builder.AddAttribute(14, "RowHeight", 42f);
            builder.AddAttribute(15, "SelectedRows", selectedRows);
            // The table hands back a list, and the caller's setter stores it as the tab's
            // selection, replacing the previous list object.
            builder.AddAttribute(16, "SelectedRowsChanged", EventCallback.Factory.Create<List<TItem>>(this, setSelectedRows));
            // TableColumns is a row template; the table invokes it with an item, and the
            // BuildColumn calls inside it declare the columns.
            builder.AddAttribute(17, "TableColumns", columns);
            builder.CloseComponent();
        }

        private void BuildColumn<TItem, TType>(RenderTreeBuilder builder, int sequence, string text, int? width, Bb.Alignment? align,
            TType field, Action<TType> setField, Expression<Func<TType>> fieldExpression,
            RenderFragment<Bb.TableColumnContext<TItem, TType>>? template = null, bool isFixed = false) where TItem : class, new()
        {
            builder.OpenComponent<Bb.TableColumn<TItem, TType>>(sequence);
            builder.AddAttribute(sequence + 1, "Text", text);
            if (width.HasValue)
            {
                builder.AddAttribute(sequence + 2, "Width", width);
            }
            if (isFixed)
            {
                builder.AddAttribute(sequence + 3, "Fixed", true);
            }
            if (align.HasValue)
            {
                builder.AddAttribute(sequence + 4, "Align", align);
            }
            builder.AddAttribute(sequence + 5, "Field", field);
            builder.AddAttribute(sequence + 6, "FieldChanged", EventCallback.Factory.Create<TType>(this, setField));
            builder.AddAttribute(sequence + 7, "FieldExpression", fieldExpression);
            if (template != null)
            {
                builder.AddAttribute(sequence + 8, "Template", template);
            }
            builder.CloseComponent();
        }

        /// <summary>
        /// Colored label used by the status and yes/no columns; the callers pass green, red, orange
        /// or default as the color.
        /// </summary>
        private static void BuildTag(RenderTreeBuilder builder, string color, string text)
        {
            builder.OpenComponent<AntDesign.Tag>(0);
            builder.AddAttribute(1, "Color", color);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
        }

        // Tab 1: 药品养护管理 - 界面
        private void BuildDrugMaintSearch(RenderTreeBuilder builder) =>
            BuildSearchBar(builder, OnSearchClick, vStartTime, value => vStartTime = value, vEndTime, value => vEndTime = value,
                vKeyword, value => vKeyword = value, () => vKeyword);

        /// <summary>
        /// The drug tab is the only one that passes an audit handler, so only it shows the audit
        /// button.
        /// </summary>
        private void BuildDrugMaintButtons(RenderTreeBuilder builder) =>
            BuildToolbar(builder, OnAddClick, OnDeleteClick, OnEditClick, OnAuditClick);

        /// <summary>
        /// The setter lambda replaces DrugMaintSelectedRows with whatever list the table reports.
        /// </summary>
        private void BuildDrugMaintTable(RenderTreeBuilder builder) =>
            BuildTable(builder, 400, tableData, DrugMaintSelectedRows, rows => DrugMaintSelectedRows = rows, DrugMaintColumns);

        /// <summary>
        /// Column definitions for a drug order row, with bases stepping by 10 so each column's nine
        /// sequence slots stay apart. The context object supplies the field bindings, while the
        /// templates read item.Row, the row being displayed.
        /// </summary>
        private RenderFragment DrugMaintColumns(GspMtmainDto context) => builder =>
        {
            // The number column shows a running number across pages instead of the Id: position in
            // the current page list plus one plus the rows on earlier pages, with PageIndex
            // counting from 1 as the search reset shows. On page 3 with a page size of 20, the
            // fifth row gives 4 + 1 + 2 * 20 = 45. IndexOf relies on the displayed rows being the
            // same objects held in tableData.
            BuildColumn<GspMtmainDto, Guid>(builder, 0, "序号", 60, Bb.Alignment.Center, context.Id, v => context.Id = v, () => context.Id,
                item => content => content.AddContent(0, tableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize));
            BuildColumn<GspMtmainDto, string>(builder, 10, "单据单号", 220, null, context.OrderNo, v => context.OrderNo = v, () => context.OrderNo);
            BuildColumn<GspMtmainDto, DateTime>(builder, 20, "单据时间", 160, null, context.OrderTime, v => context.OrderTime = v, () => context.OrderTime,
                item => content => content.AddContent(0, item.Row.OrderTime.ToString("yyyy-MM-dd HH:mm:ss")));
            BuildColumn<GspMtmainDto, string>(builder, 30, "养护方式", 100, null, context.MTStyle, v => context.MTStyle = v, () => context.MTStyle);
            BuildColumn<GspMtmainDto, DateTime>(builder, 40, "养护日期", 120, null, context.MTDate, v => context.MTDate = v, () => context.MTDate,
                item => content => content.AddContent(0, item.Row.MTDate.ToString("yyyy-MM-dd")));
            BuildColumn<GspMtmainDto, int>(builder, 50, "效期养护周期", 120, Bb.Alignment.Right, context.MTUseful, v => context.MTUseful = v, () => context.MTUseful);
            BuildColumn<GspMtmainDto, string>(builder, 60, "养护责任人", 120, null, context.OperatorName, v => context.OperatorName = v, () => context.OperatorName);
            BuildColumn<GspMtmainDto, AuditStatus>(builder, 70, "审核状态", 120, null, context.AuditStatus, v => context.AuditStatus = v, () => context.AuditStatus,
                item => content =>
                {
                    // Approved and Rejected get their own text and color; any other status value
                    // shows as not audited in orange.
                    var statusText = item.Row.AuditStatus switch
                    {
                        AuditStatus.Approved => "已审核",
                        AuditStatus.Rejected => "审核拒绝",
                        _ => "未审核"
                    };
                    var color = item.Row.AuditStatus switch
                    {
                        AuditStatus.Approved => "green",
                        AuditStatus.Rejected => "red",
                        _ => "orange"
                    };
                    BuildTag(content, color, statusText);
                });
            BuildColumn<GspMtmainDto, string>(builder, 80, "审核人", 120, null, context.AuditorName, v => context.AuditorName = v, () => context.AuditorName);
            // An AuditTime not greater than DateTime.MinValue, the value of an unset DateTime,
            // shows as blank rather than as year 0001.
            BuildColumn<GspMtmainDto, DateTime>(builder, 90, "审核时间", 160, Bb.Alignment.Center, context.AuditTime, v => context.AuditTime = v, () => context.AuditTime,
                item => content => content.AddContent(0, item.Row.AuditTime > DateTime.MinValue ? item.Row.AuditTime.ToString("yyyy-MM-dd HH:mm:ss") : ""));
            BuildColumn<GspMtmainDto, string>(builder, 100, "备注", null, null, context.Remark, v => context.Remark = v, () => context.Remark);
        };

        // Tab 2: 仪器设备养护记录 - 界面
        private void BuildDeviceMaintSearch(RenderTreeBuilder builder) =>
            BuildSearchBar(builder, () => OnSearchTabClick("device-maintenance"),
                vDeviceMaintStartTime, value => vDeviceMaintStartTime = value, vDeviceMaintEndTime, value => vDeviceMaintEndTime = value,
                vDeviceMaintKeyword, value => vDeviceMaintKeyword = value, () => vDeviceMaintKeyword);

        /// <summary>
        /// The device toolbar has no audit button; edit and delete pass the tab key to handlers
        /// that act on the first selected row.
        /// </summary>
        private void BuildDeviceMaintButtons(RenderTreeBuilder builder) =>
            BuildToolbar(builder, () => OnAddTabClick("device-maintenance"), () => OnDeleteSelected("device-maintenance"), () => OnEditSelected("device-maintenance"));

        private void BuildDeviceMaintTable(RenderTreeBuilder builder) =>
            BuildTable(builder, 170, deviceMaintData, DeviceMaintSelectedRows, rows => DeviceMaintSelectedRows = rows, DeviceMaintColumns);

        /// <summary>
        /// Nullable dates use ?. so a missing date renders as empty content. The last column is
        /// fixed and holds per-row edit and delete links that act on that row alone, whatever is
        /// selected.
        /// </summary>
        private RenderFragment DeviceMaintColumns(GspDeviceMaintenanceDto context) => builder =>
        {
            BuildColumn<GspDeviceMaintenanceDto, string>(builder, 0, "设备名称", null, null, context.DeviceName, v => context.DeviceName = v, () => context.DeviceName);
            BuildColumn<GspDeviceMaintenanceDto, string>(builder, 10, "养护人", 150, null, context.MaintenancePersonName, v => context.MaintenancePersonName = v, () => context.MaintenancePersonName);
            BuildColumn<GspDeviceMaintenanceDto, DateTime?>(builder, 20, "养护日期", 100, null, context.MaintenanceDate, v => context.MaintenanceDate = v, () => context.MaintenanceDate,
                item => content => content.AddContent(0, item.Row.MaintenanceDate?.ToString("yyyy-MM-dd")));
            BuildColumn<GspDeviceMaintenanceDto, string>(builder, 30, "设备编号", 120, null, context.DeviceSN, v => context.DeviceSN = v, () => context.DeviceSN);
            BuildColumn<GspDeviceMaintenanceDto, string>(builder, 40, "养护内容", 120, null, context.MaintenanceContent, v => context.MaintenanceContent = v, () => context.MaintenanceContent);
            BuildColumn<GspDeviceMaintenanceDto, DateTime?>(builder, 50, "出厂日期", 100, null, context.FactoryDate, v => context.FactoryDate = v, () => context.FactoryDate,
                item => content => content.AddContent(0, item.Row.FactoryDate?.ToString("yyyy-MM-dd")));
            BuildColumn<GspDeviceMaintenanceDto, string>(builder, 60, "设备型号", 100, null, context.DeviceModel, v => context.DeviceModel = v, () => context.DeviceModel);
            BuildColumn<GspDeviceMaintenanceDto, string>(builder, 70, "发现问题", 170, null, context.FoundProblems, v => context.FoundProblems = v, () => context.FoundProblems);
            BuildColumn<GspDeviceMaintenanceDto, string>(builder, 80, "处置措施", 110, null, context.DisposalMeasures, v => context.DisposalMeasures = v, () => context.DisposalMeasures);
            BuildColumn<GspDeviceMaintenanceDto, string>(builder, 90, "备注", 130, null, context.Remark, v => context.Remark = v, () => context.Remark);
            BuildColumn<GspDeviceMaintenanceDto, Guid>(builder, 100, "操作", 120, null, context.Id, v => context.Id = v, () => context.Id,
                item => content =>
                {
                    content.OpenElement(0, "div");
                    content.AddAttribute(1, "class", "action-btns");
                    content.OpenElement(2, "a");
                    content.AddAttribute(3, "class", "btn-action-edit");
                    // The lambda captures item.Row, so each link edits the row it was rendered
                    // for.
                    content.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditTabClick("device-maintenance", item.Row.Id)));
                    content.AddMarkupContent(5, "编辑");
                    content.CloseElement();
                    content.AddMarkupContent(6, " ");
                    content.OpenElement(7, "a");
                    content.AddAttribute(8, "class", "btn-action-delete");
                    // The row delete goes through OnDeleteTabClick, which confirms through Message
                    // with the device name, unlike the toolbar delete that uses Modal with a
                    // generic text.
                    content.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeleteTabClick("device-maintenance", item.Row)));
                    content.AddMarkupContent(10, "删除");
                    content.CloseElement();
                    content.CloseElement();
                },
                isFixed: true);
        };

        // Tab 3: 企业陈列养护计划 - 界面
        private void BuildDisplayPlanSearch(RenderTreeBuilder builder) =>
            BuildSearchBar(builder, () => OnSearchTabClick("display-plan"),
                vDisplayPlanStartTime, value => vDisplayPlanStartTime = value, vDisplayPlanEndTime, value => vDisplayPlanEndTime = value,
                vDisplayPlanKeyword, value => vDisplayPlanKeyword = value, () => vDisplayPlanKeyword);

        /// <summary>
        /// Plan actions use their own maintplan routes and the plan DAL rather than the tab-keyed
        /// handlers used by the device tab.
        /// </summary>
        private void BuildDisplayPlanButtons(RenderTreeBuilder builder) =>
            BuildToolbar(builder, OnMaintplanAddClick, OnMaintplanDeleteClick, OnMaintplanEditClick);

        private void BuildDisplayPlanTable(RenderTreeBuilder builder) =>
            BuildTable(builder, 160, displayPlanData, DisplayPlanSelectedRows, rows => DisplayPlanSelectedRows = rows, DisplayPlanColumns);

        /// <summary>
        /// Builds a template for a nullable yes/no column: null counts as no through
        /// GetValueOrDefault, yes shows a green tag, and no uses falseColor. A plan with IsHumiture
        /// null shows the no tag in the default color, while IsAllPass false shows it in red.
        /// </summary>
        private static RenderFragment<Bb.TableColumnContext<GspMaintplanDto, bool?>> YesNoTagTemplate(Func<GspMaintplanDto, bool?> selector, string falseColor)
            => item => content =>
            {
                var yes = selector(item.Row).GetValueOrDefault();
                BuildTag(content, yes ? "green" : falseColor, yes ? "是" : "否");
            };

        /// <summary>
        /// Both time columns print an empty string for null through ??, so a plan without PassTime
        /// leaves the completion column blank. The cycle column has no template and shows the raw
        /// number.
        /// </summary>
        private RenderFragment DisplayPlanColumns(GspMaintplanDto context) => builder =>
        {
            BuildColumn<GspMaintplanDto, DateTime?>(builder, 0, "生成时间", null, null, context.CreateTime, v => context.CreateTime = v, () => context.CreateTime,
                item => content => content.AddContent(0, item.Row.CreateTime?.ToString("yyyy-MM-dd HH:mm:ss") ?? ""));
            BuildColumn<GspMaintplanDto, DateTime?>(builder, 10, "完成时间", 160, null, context.PassTime, v => context.PassTime = v, () => context.PassTime,
                item => content => content.AddContent(0, item.Row.PassTime?.ToString("yyyy-MM-dd HH:mm:ss") ?? ""));
            BuildColumn<GspMaintplanDto, int?>(builder, 20, "计划周期(月)", 100, null, context.PlanCycle, v => context.PlanCycle = v, () => context.PlanCycle);
            BuildColumn<GspMaintplanDto, bool?>(builder, 30, "药品养护", 90, null, context.IsDrugMaint, v => context.IsDrugMaint = v, () => context.IsDrugMaint,
                YesNoTagTemplate(row => row.IsDrugMaint, "default"));
            BuildColumn<GspMaintplanDto, bool?>(builder, 40, "陈列条件检查", 120, null, context.IsDrugDisConQue, v => context.IsDrugDisConQue = v, () => context.IsDrugDisConQue,
                YesNoTagTemplate(row => row.IsDrugDisConQue, "default"));
            BuildColumn<GspMaintplanDto, bool?>(builder, 50, "温湿度记录", 100, null, context.IsHumiture, v => context.IsHumiture = v, () => context.IsHumiture,
                YesNoTagTemplate(row => row.IsHumiture, "default"));
            BuildColumn<GspMaintplanDto, bool?>(builder, 60, "质量档案", 90, null, context.IsDrugQualityArc, v => context.IsDrugQualityArc = v, () => context.IsDrugQualityArc,
                YesNoTagTemplate(row => row.IsDrugQualityArc, "default"));
            BuildColumn<GspMaintplanDto, bool?>(builder, 70, "近效期催销", 100, null, context.IsNearEffDrugTable, v => context.IsNearEffDrugTable = v, () => context.IsNearEffDrugTable,
                YesNoTagTemplate(row => row.IsNearEffDrugTable, "default"));
            BuildColumn<GspMaintplanDto, bool?>(builder, 80, "设备登记", 90, null, context.IsApparatusReg, v => context.IsApparatusReg = v, () => context.IsApparatusReg,
                YesNoTagTemplate(row => row.IsApparatusReg, "default"));
            BuildColumn<GspMaintplanDto, bool?>(builder, 90, "设备养护", 90, null, context.IsApparatusMaint, v => context.IsApparatusMaint = v, () => context.IsApparatusMaint,
                YesNoTagTemplate(row => row.IsApparatusMaint, "default"));
            BuildColumn<GspMaintplanDto, bool?>(builder, 100, "是否全部通过", 110, null, context.IsAllPass, v => context.IsAllPass = v, () => context.IsAllPass,
                YesNoTagTemplate(row => row.IsAllPass, "red"));
        };

        // Tab 4: 批次启禁售 - 界面
        private void BuildBatchSearch(RenderTreeBuilder builder) =>
            BuildSearchBar(builder, () => OnSearchTabClick("batch-prohibition"), null, null, null, null,
                vBatchKeyword, value => vBatchKeyword = value, () => vBatchKeyword);

        /// <summary>
        /// The batch tab shows a color legend instead of a toolbar, matching the red and green tags
        /// of its first column; it has no add, edit or delete buttons.
        /// </summary>
        private void BuildBatchButtons(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div style=\"padding: 4px 0;\"><span style=\"color: gray;\">●</span>&nbsp;&nbsp;禁售状态说明：(<span style=\"color: red;\">红色：<b>禁售</b>；</span><span style=\"color: green;\">绿色：<b>正常启用</b></span>)</div>");
        }

        /// <summary>
        /// A null minimum width leaves ColumnMinWidth unset, so the batch columns use only their
        /// own widths.
        /// </summary>
        private void BuildBatchTable(RenderTreeBuilder builder) =>
            BuildTable(builder, null, batchProhibitionData, BatchProhibitionSelectedRows, rows => BatchProhibitionSelectedRows = rows, BatchColumns);

        /// <summary>
        /// Status true means the batch is on sale and shows green, false shows red as prohibited.
        /// The fixed action column offers only the opposite action, so a click always requests the
        /// other state.
        /// </summary>
        private RenderFragment BatchColumns(GoodsBatchDto context) => builder =>
        {
            BuildColumn<GoodsBatchDto, bool>(builder, 0, "禁售", 80, Bb.Alignment.Center, context.Status, v => context.Status = v, () => context.Status,
                item => content => BuildTag(content, item.Row.Status ? "green" : "red", item.Row.Status ? "启用" : "禁售"));
            BuildColumn<GoodsBatchDto, string>(builder, 10, "商品编号", 120, null, context.GoodCode, v => context.GoodCode = v, () => context.GoodCode);
            BuildColumn<GoodsBatchDto, string>(builder, 20, "商品名称", 200, null, context.GoodName, v => context.GoodName = v, () => context.GoodName);
            BuildColumn<GoodsBatchDto, string>(builder, 30, "生产批号", 130, null, context.BatchNo, v => context.BatchNo = v, () => context.BatchNo);
            BuildColumn<GoodsBatchDto, bool>(builder, 40, "是否拆零", 90, Bb.Alignment.Center, context.IsChaiLing, v => context.IsChaiLing = v, () => context.IsChaiLing,
                item => content => content.AddContent(0, item.Row.IsChaiLing ? "是" : "否"));
            BuildColumn<GoodsBatchDto, DateTime>(builder, 50, "生产日期", 130, null, context.MftDate, v => context.MftDate = v, () => context.MftDate,
                item => content => content.AddContent(0, item.Row.MftDate.ToString("yyyy-MM-dd")));
            BuildColumn<GoodsBatchDto, DateTime>(builder, 60, "有效期", 130, null, context.UsefulDate, v => context.UsefulDate = v, () => context.UsefulDate,
                item => content => content.AddContent(0, item.Row.UsefulDate.ToString("yyyy-MM-dd")));
            BuildColumn<GoodsBatchDto, string>(builder, 70, "生产厂家", 270, null, context.Factory, v => context.Factory = v, () => context.Factory);
            BuildColumn<GoodsBatchDto, string>(builder, 80, "批准文号", 200, null, context.Aprvno, v => context.Aprvno = v, () => context.Aprvno);
            BuildColumn<GoodsBatchDto, string>(builder, 90, "规格", 270, null, context.Spec, v => context.Spec = v, () => context.Spec);
            BuildColumn<GoodsBatchDto, int>(builder, 100, "批次库存数量", 110, Bb.Alignment.Right, context.StockQuantity, v => context.StockQuantity = v, () => context.StockQuantity);
            BuildColumn<GoodsBatchDto, Guid>(builder, 110, "操作", 80, null, context.Id, v => context.Id = v, () => context.Id,
                item => content =>
                {
                    content.OpenElement(0, "div");
                    content.AddAttribute(1, "class", "action-btns");
                    // The two branches use different sequence numbers, 2-5 and 6-9, so after a
                    // status change the link is replaced rather than reused with a new handler.
                    if (item.Row.Status)
                    {
                        content.OpenElement(2, "a");
                        content.AddAttribute(3, "class", "btn-action-delete");
                        content.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnBatchStatusChange(item.Row, false)));
                        content.AddMarkupContent(5, "禁售");
                        content.CloseElement();
                    }
                    else
                    {
                        content.OpenElement(6, "a");
                        content.AddAttribute(7, "class", "btn-action-edit");
                        content.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnBatchStatusChange(item.Row, true)));
                        content.AddMarkupContent(9, "启用");
                        content.CloseElement();
                    }
                    content.CloseElement();
                },
                isFixed: true);
        };

        /// <summary>
        /// Sets the drug tab's default range, picks the starting tab from the URI, then loads only
        /// that tab; the others load when first selected. The range ends at the last second of
        /// today: tomorrow at midnight minus one second, so any time today gives today 23:59:59.
        /// The URI checks run in order, the first match wins, and with no match the initial drug
        /// tab stays.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            vStartTime = DateInit.GetDefaultStart();
            vEndTime = DateTime.Now.Date.AddDays(1).AddSeconds(-1);

            // 根据 URL 设置初始 Tab
            var uri = Navigation.Uri;
            if (uri.Contains("maintenance/device"))
            {
                activeTab = "device-maintenance";
            }
            else if (uri.Contains("maintenance/display-plan"))
            {
                activeTab = "display-plan";
            }
            else if (uri.Contains("maintenance/batch-prohibition"))
            {
                activeTab = "batch-prohibition";
            }

            await LoadCurrentTab();
        }

        /// <summary>
        /// Stores the key before loading so LoadCurrentTab loads the tab just chosen. Every switch
        /// reloads, and the tab's filters and page index survive from its last visit because they
        /// live in fields.
        /// </summary>
        private async Task OnTabChange(string tab)
        {
            activeTab = tab;
            await LoadCurrentTab();
        }

        /// <summary>
        /// Maps the key to its loader; an unknown key loads nothing. The device delete handlers
        /// call this instead of LoadDeviceMaint, so they refresh whichever tab is active when the
        /// delete completes.
        /// </summary>
        private async Task LoadCurrentTab()
        {
            if (activeTab == "drug-maintenance")
            {
                await BindingDataSource();
            }
            else if (activeTab == "device-maintenance")
            {
                await LoadDeviceMaint();
            }
            else if (activeTab == "display-plan")
            {
                await LoadDisplayPlan();
            }
            else if (activeTab == "batch-prohibition")
            {
                await LoadBatchProhibition();
            }
        }

        // Tab 1: 药品养护管理 - 加载数据
        private async Task BindingDataSource()
        {
            // Loader for the drug tab and its pager's page-change callback. The shared pager
            // object goes into the parameter, so the query uses the current index and size. The
            // list and total change only when the DAL returns a non-null result; on null or an
            // exception the previous rows stay, and an exception also shows an error.
            loading = true;
            try
            {
                var param = ModelCreator.Create<BaseGetOrderMainParam>();
                param.Keyword = vKeyword ?? "";
                param.StartTime = vStartTime;
                param.EndTime = vEndTime;
                param.PagerInfo = vPagerInfo;
                
                // Task.Run moves the DAL call off the calling context; the fields below are set
                // only after it completes.
                var data = await Task.Run(() => GspMtOrderDal.GetGspMtmainList(param));
                if (data != null)
                {
                    // Null Values becomes an empty list so the table always gets a list, and
                    // TotalCount is copied even in that case.
                    tableData = data.Values ?? new List<GspMtmainDto>();
                    vPagerInfo.TotalCount = data.TotalCount;
                }
            }
            catch (Exception ex)
            {
                await Message.Error("加载数据失败: " + ex.Message);
            }
            finally
            {
                loading = false;
            }
        }

        // Tab 1: 搜索
        private async Task OnSearchClick()
        {
            // A new search starts from page 1, because the old index could lie past the end of a
            // smaller result. Date changes in the search bar also arrive here through the picker's
            // OnChanged.
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        // Tab 1: 新增
        private void OnAddClick()
        {
            // Opens the drug order editor in add mode; the list here is not touched.
            Navigation.NavigateTo("/management/quality/maintenance/edit/add");
        }

        // Tab 1: 编辑
        private void OnEditClick()
        {
            // Uses only the first selected row and opens it in the editor by Id unless it is
            // approved; rejected and unaudited orders can be edited.
            var item = DrugMaintSelectedRows.FirstOrDefault();
            if (item == null)
            {
                Message.Warning("请选择要编辑的养护单");
                return;
            }
            
            // Approved orders are locked: both edit and delete refuse them.
            if (item.AuditStatus == AuditStatus.Approved)
            {
                Message.Warning("已审核通过的养护单不能编辑");
                return;
            }
            
            Navigation.NavigateTo($"/management/quality/maintenance/edit/edit/{item.Id}");
        }

        // Tab 1: 审核
        private void OnAuditClick()
        {
            // Only orders that are neither approved nor rejected reach the audit page; the audit
            // itself happens there, not on this page.
            var item = DrugMaintSelectedRows.FirstOrDefault();
            if (item == null)
            {
                Message.Warning("请选择要审核的养护单");
                return;
            }
            
            if (item.AuditStatus == AuditStatus.Approved)
            {
                Message.Warning("该养护单已经审核通过");
                return;
            }
            
            if (item.AuditStatus == AuditStatus.Rejected)
            {
                Message.Warning("该养护单已经审核拒绝");
                return;
            }
            
            Navigation.NavigateTo($"/management/quality/maintenance/edit/audit/{item.Id}");
        }

        // Tab 1: 删除
        private async Task OnDeleteClick()
        {
            // Applies the same approval lock as edit, then asks for confirmation naming the order
            // number. The delete parameter carries only the Id; after success the message is shown
            // and the current page reloads with its index and filters kept.
            var item = DrugMaintSelectedRows.FirstOrDefault();
            if (item == null)
            {
                await Message.Warning("请选择要删除的养护单");
                return;
            }
            
            if (item.AuditStatus == AuditStatus.Approved)
            {
                await Message.Warning("已审核通过的养护单不能删除");
                return;
            }
            
            var confirm = await Modal.ConfirmAsync(new ConfirmOptions
            {
                Title = "确认删除",
                Content = $"确定要删除养护单【{item.OrderNo}】吗？",
                OkText = "确定",
                CancelText = "取消",
            });

            if (!confirm) return;

            try
            {
                var deleteParam = ModelCreator.Create<BaseDeleteParam>();
                deleteParam.Id = item.Id;
                await Task.Run(() => GspMtOrderDal.Delete(deleteParam));
                await Message.Success("删除成功");
                await BindingDataSource();
            }
            catch (Exception ex)
            {
                await Message.Error("删除失败: " + ex.Message);
            }
        }

        // Tab 2: 仪器设备养护记录 - 加载数据
        private async Task LoadDeviceMaint()
        {
            // Device records come back as a tuple of items and total instead of a paged result
            // object, and the keyword, dates, page index and size are passed as separate values. A
            // null item list becomes an empty list, and the total is still updated.
            loading = true;
            try
            {
                var (items, total) = await Task.Run(() => QualityViewDal.GetDeviceMaintenanceList(vDeviceMaintKeyword, vDeviceMaintStartTime, vDeviceMaintEndTime, vDeviceMaintPagerInfo.PageIndex, vDeviceMaintPagerInfo.PageSize));
                deviceMaintData = items ?? new List<GspDeviceMaintenanceDto>();
                // The total is cast to int before it is stored in the pager.
                vDeviceMaintPagerInfo.TotalCount = (int)total;
            }
            catch (Exception ex)
            {
                await Message.Error("加载数据失败: " + ex.Message);
            }
            finally
            {
                loading = false;
            }
        }

        // Tab 3: 企业陈列养护计划 - 加载数据
        private async Task LoadDisplayPlan()
        {
            // Same pattern as the drug loader with a general BaseGetParam; the keyword goes in
            // without null replacement and the plan pager is handed over by reference.
            loading = true;
            try
            {
                var param = ModelCreator.Create<BaseGetParam>();
                param.StartTime = vDisplayPlanStartTime;
                param.EndTime = vDisplayPlanEndTime;
                param.Keyword = vDisplayPlanKeyword;
                param.PagerInfo = vDisplayPlanPagerInfo;
                
                var data = await Task.Run(() => GspMaintplanDal.GetGspMaintplanList(param));
                if (data != null)
                {
                    displayPlanData = data.Values ?? new List<GspMaintplanDto>();
                    vDisplayPlanPagerInfo.TotalCount = data.TotalCount;
                }
            }
            catch (Exception ex)
            {
                await Message.Error("加载数据失败: " + ex.Message);
            }
            finally
            {
                loading = false;
            }
        }

        // Tab 2, 3, 4: 搜索/重置/新增/编辑/删除
        private async Task OnSearchTabClick(string tab)
        {
            // Search for tabs 2 to 4: resets that tab's page index to 1 and reloads it. The key
            // passed in, not activeTab, selects the tab, and an unknown key does nothing.
            if (tab == "device-maintenance")
            {
                vDeviceMaintPagerInfo.PageIndex = 1;
                await LoadDeviceMaint();
            }
            else if (tab == "display-plan")
            {
                vDisplayPlanPagerInfo.PageIndex = 1;
                await LoadDisplayPlan();
            }
            else if (tab == "batch-prohibition")
            {
                vBatchPagerInfo.PageIndex = 1;
                await LoadBatchProhibition();
            }
        }

        /// <summary>
        /// Clears the keyword and both dates, returns to page 1 and reloads; only the device and
        /// plan tabs have a branch here.
        /// </summary>
        private async Task OnResetTabClick(string tab)
        {
            if (tab == "device-maintenance")
            {
                vDeviceMaintKeyword = "";
                vDeviceMaintStartTime = null;
                vDeviceMaintEndTime = null;
                vDeviceMaintPagerInfo.PageIndex = 1;
                await LoadDeviceMaint();
            }
            else if (tab == "display-plan")
            {
                vDisplayPlanKeyword = "";
                vDisplayPlanStartTime = null;
                vDisplayPlanEndTime = null;
                vDisplayPlanPagerInfo.PageIndex = 1;
                await LoadDisplayPlan();
            }
        }

        private void OnAddTabClick(string tab)
        {
            // The tab key becomes the last path segment of the editor route, so device-maintenance
            // gives /management/quality/edit/device-maintenance.
            Navigation.NavigateTo($"/management/quality/edit/{tab}");
        }

        /// <summary>
        /// Only the device tab is handled; other keys return without effect. The route matches
        /// OnEditTabClick with the selected row's Id appended.
        /// </summary>
        private void OnEditSelected(string tab)
        {
            if (tab == "device-maintenance")
            {
                var selectedItem = DeviceMaintSelectedRows.FirstOrDefault();
                if (selectedItem == null)
                {
                    Message.Warning("请选择要编辑的记录");
                    return;
                }
                Navigation.NavigateTo($"/management/quality/edit/{tab}/{selectedItem.Id}");
            }
        }

        /// <summary>
        /// Toolbar delete for the device tab: first selected row, a Modal confirmation, then a soft
        /// delete by entity type name and Id. The reload runs before the success message, so the
        /// list is already refreshed when the message appears; other keys do nothing.
        /// </summary>
        private async Task OnDeleteSelected(string tab)
        {
            if (tab == "device-maintenance")
            {
                var item = DeviceMaintSelectedRows.FirstOrDefault();
                if (item == null)
                {
                    await Message.Warning("请选择要删除的记录");
                    return;
                }

                var confirm = await Modal.ConfirmAsync(new ConfirmOptions
                {
                    Title = "确认删除",
                    Content = "确定要删除这条记录吗？",
                    OkText = "确定",
                    CancelText = "取消",
                });

                if (!confirm) return;

                try
                {
                    await Task.Run(() => QualityViewDal.SoftDelete("GspDeviceMaintenance", item.Id));
                    await LoadCurrentTab();
                    await Message.Success("删除成功");
                }
                catch (Exception ex)
                {
                    await Message.Error("删除失败: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Target of the row edit link; same route as the toolbar edit, but the Id comes from the
        /// row, so no selection is needed.
        /// </summary>
        private void OnEditTabClick(string tab, Guid id)
        {
            Navigation.NavigateTo($"/management/quality/edit/{tab}/{id}");
        }

        /// <summary>
        /// Row-level delete: the prompt names the device when DeviceName has non-whitespace text
        /// and falls back to a generic question otherwise.
        /// </summary>
        private async Task OnDeleteTabClick(string tab, GspDeviceMaintenanceDto row)
        {
            var message = !string.IsNullOrWhiteSpace(row.DeviceName)
                ? $"确定要删除「{row.DeviceName}」的养护记录吗？"
                : "确定要删除这条记录吗？";

            if (!await Message.ConfirmDeleteAsync(message, "确认删除")) return;

            try
            {
                // The tab key is translated into the entity type name SoftDelete takes; the device
                // action column is the only caller and passes device-maintenance.
                var entityType = tab switch
                {
                    "device-maintenance" => "GspDeviceMaintenance",
                    "display-plan" => "GspClearupbucket",
                    _ => ""
                };
                await Task.Run(() => QualityViewDal.SoftDelete(entityType, row.Id));
                await LoadCurrentTab();
                await Message.Success("删除成功");
            }
            catch (Exception ex)
            {
                await Message.Error("删除失败: " + ex.Message);
            }
        }


        // GspMaintplan 操作
        private void OnMaintplanAddClick()
        {
            // Opens the plan editor in add mode, on a route separate from the tab-keyed editor
            // used for devices.
            Navigation.NavigateTo("/management/quality/maintplan/edit/add");
        }

        /// <summary>
        /// Uses the first selected plan; unlike drug orders, no status is checked before editing.
        /// </summary>
        private void OnMaintplanEditClick()
        {
            var item = DisplayPlanSelectedRows.FirstOrDefault();
            if (item == null)
            {
                Message.Warning("请选择要编辑的记录");
                return;
            }
            Navigation.NavigateTo($"/management/quality/maintplan/edit/edit/{item.Id}");
        }

        /// <summary>
        /// Plan delete: first selected row, a Modal confirmation, Delete by Id through the plan
        /// DAL, then the success message and a reload of the plan tab with its page index kept.
        /// </summary>
        private async Task OnMaintplanDeleteClick()
        {
            var item = DisplayPlanSelectedRows.FirstOrDefault();
            if (item == null)
            {
                await Message.Warning("请选择要删除的记录");
                return;
            }

            var confirm = await Modal.ConfirmAsync(new ConfirmOptions
            {
                Title = "确认删除",
                Content = "确定要删除该养护计划吗？",
                OkText = "确定",
                CancelText = "取消",
            });

            if (!confirm) return;

            try
            {
                var deleteParam = ModelCreator.Create<BaseDeleteParam>();
                deleteParam.Id = item.Id;
                await Task.Run(() => GspMaintplanDal.Delete(deleteParam));
                await Message.Success("删除成功");
                await LoadDisplayPlan();
            }
            catch (Exception ex)
            {
                await Message.Error("删除失败: " + ex.Message);
            }
        }

        // Tab 4: 批次启禁售 - 加载数据
        private async Task LoadBatchProhibition()
        {
            // The batch query gets a new PagerInfo holding only the current index and size rather
            // than the shared object; the total is read from the result and written into
            // vBatchPagerInfo. On a null result or an exception the previous rows and total stay.
            loading = true;
            try
            {
                var param = ModelCreator.Create<GetGoodsBatchinfoListParam>();
                // Whitespace-only input becomes null, so the DAL receives no keyword at all.
                param.Keyword = string.IsNullOrWhiteSpace(vBatchKeyword) ? null : vBatchKeyword;
                param.PagerInfo = new PagerInfo
                {
                    PageIndex = vBatchPagerInfo.PageIndex,
                    PageSize = vBatchPagerInfo.PageSize
                };
                
                var data = await Task.Run(() => GoodsBatchDal.GetGoodsBatchList(param));
                if (data != null)
                {
                    batchProhibitionData = data.Values ?? new List<GoodsBatchDto>();
                    vBatchPagerInfo.TotalCount = data.TotalCount;
                }
            }
            catch (Exception ex)
            {
                await Message.Error("加载数据失败: " + ex.Message);
            }
            finally
            {
                loading = false;
            }
        }

        // Tab 4: 批次启禁售 - 单条操作
        private async Task OnBatchStatusChange(GoodsBatchDto item, bool newStatus)
        {
            // The verb is chosen once from newStatus and reused in the prompt, the title and the
            // button caption; enabling gets a primary button and prohibiting a danger one.
            var confirmText = newStatus ? "启用" : "禁售";
            var confirmOk = await Message.ConfirmAsync(
                $"确定要{confirmText}该商品批次吗？", 
                $"{confirmText}确认", 
                $"确认{confirmText}", 
                "取消",
                newStatus ? "primary" : "danger");
            
            // Cancelling returns before any DAL call, so the row keeps its status.
            if (!confirmOk) return;

            try
            {
                var statusParam = ModelCreator.Create<UpdateBatchStatusParam>();
                statusParam.Status = newStatus;
                statusParam.Id = item.Id;
                // The parameter carries the row Id and the target status. After the call the
                // success notice is shown and the batch page reloads, so the tag and link show the
                // stored status; the row object itself is never changed here.
                var success = await Task.Run(() => GoodsBatchDal.UpdateGoodBatchStatus(statusParam));
                await Message.Success(newStatus ? "启用成功" : "禁售成功");
                await LoadBatchProhibition();
            }
            catch (Exception ex)
            {
                await Message.Error("操作失败: " + ex.Message);
            }
        }

        private Task OnPrint()
        {
            return Task.CompletedTask;
        }
    }
}
