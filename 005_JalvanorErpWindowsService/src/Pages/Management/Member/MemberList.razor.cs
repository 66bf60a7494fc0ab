/*
 * Builds the member management list page in code. It has a search bar with a keyword box and level
 * filter buttons, permission-gated add and export buttons, a member table with per-row actions,
 * and a pager, plus drawers for recharge, points, balance and level changes and one for export.
 * Loading goes through BindingDataSource: it builds a GetMemberParam from the shared filter fields
 * and the shared vPagerInfo, runs MemberDal.GetMemberList on a thread-pool thread and replaces
 * TableData. Search, reset, level filter, pager and every drawer completion callback call it
 * again, so the table shows the result of each action. A drawer opens when its target member field
 * and Visible flag are set, and its VisibleChanged callback writes the flag back.
 */
using System.Linq.Expressions;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.DataPort;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.DataPort;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Jalvanor.Erp.Windows.Service.Shared.DataPort;
using Jalvanor.Erp.Dals;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BootstrapBlazor.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Member;

[Route("/management/member")]
public class MemberList : ComponentBase
{
    /// <summary>
    /// Filter choices shown as buttons in the search bar. Key -1 is the "all" entry, which
    /// BindingDataSource turns into a null MemberLevel. Keys 0 to 3 match the cases handled by
    /// GetLevelColor and GetLevelName.
    /// </summary>
    private static readonly Dictionary<int, string> LevelOptions = new Dictionary<int, string>
    {
        { -1, "全部" },
        { 0, "普通" },
        { 1, "银卡" },
        { 2, "金卡" },
        { 3, "铂金" }
    };
    /// <summary>
    /// Two-way bound to the search input, but it only reaches the query when BindingDataSource
    /// runs. Typing alone never reloads the table.
    /// </summary>
    private string vKeyword = "";
    /// <summary>
    /// -1 means no level restriction, and anything 0 or above is sent as the MemberLevel filter.
    /// </summary>
    private int vLevelFilter = -1;
    /// <summary>
    /// Set through ListPageLayout's selection-mode callback and passed to the table as
    /// IsMultipleSelect.
    /// </summary>
    private bool vMultiSelect;
    /// <summary>
    /// Holds only the current page. Each load replaces the list instead of mutating it. The same
    /// list feeds the export drawer's CurrentData and the row-number formula.
    /// </summary>
    private List<MemberDto> TableData = new();
    /// <summary>
    /// Filled on the first export click and reused afterwards.
    /// </summary>
    private List<ImportFieldMeta> ExportFields = new();
    /// <summary>
    /// Kept in sync by the table's SelectedRowsChanged callback.
    /// </summary>
    private List<MemberDto> SelectedRows = new();
    /// <summary>
    /// Filled by the reference capture in RenderTableContent once the table has rendered.
    /// </summary>
    private Table<MemberDto>? dgvList = null;
    /// <summary>
    /// One shared instance: it is assigned directly to the query parameter, so the loaded
    /// TotalCount lands here. PageIndex is 1-based, as the row-number formula assumes.
    /// </summary>
    private PagerInfo vPagerInfo = new PagerInfo { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };

    private bool ExportVisible = false;
    /// <summary>
    /// True for the span of a load. While it is set, RenderTableContent draws the loading overlay
    /// above the table.
    /// </summary>
    private bool Loading = false;
    [Inject] private DataImportService DpImportService { get; set; } = default!;
    [Inject] private ModelCreatorService ModelCreator { get; set; } = default!;
    [Inject] private MemberDal MemberDal { get; set; } = default!;
    [Inject] private AppMessageService Message { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    // 充值相关
    private bool RechargeVisible = false;
    /// <summary>
    /// Snapshot of the clicked row, taken in OnChargeClick and passed to the recharge drawer on the
    /// next render.
    /// </summary>
    private Guid RechargeMemberId = Guid.Empty;
    private string RechargeMemberName = "";
    private decimal RechargeCurrentBalance = 0;
    private decimal RechargeGiftBalance = 0;
    /// <summary>
    /// The three adjust drawers each have their own visibility flag but share AdjustMemberId as
    /// their target.
    /// </summary>
    private bool IntegralAdjustVisible = false;
    private bool BalanceAdjustVisible = false;
    private bool LevelAdjustVisible = false;
    private Guid AdjustMemberId = Guid.Empty;

    /// <summary>
    /// Sequence numbers are fixed literals per position so Blazor's diffing can match frames
    /// between renders. The drawers are siblings of FrameContainer, not children of it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<style>\r\n/* 表格容器启用横向滚动 */\r\n    .table-container {\r\n        overflow-x: auto;\r\n        position: relative;\r\n    }\r\n\r\n    /* 固定操作列 */\r\n</style>\r\n\r\n");
        builder.OpenComponent<FrameContainer>(1);
        // The page layout receives its content as separate fragments for the search area, buttons,
        // table and pager.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(frame =>
        {
            frame.AddMarkupContent(3, "<div class=\"page-title\">会员管理</div>\r\n\r\n    ");
            frame.OpenComponent<ListPageLayout>(4);
            // Only stores the flag; the table picks it up on the next render.
            frame.AddAttribute(5, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
            frame.AddAttribute(6, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
            frame.AddAttribute(7, "SearchContent", (RenderFragment)RenderSearchContent);
            frame.AddAttribute(8, "ButtonContent", (RenderFragment)RenderButtonContent);
            frame.AddAttribute(9, "TableContent", (RenderFragment)RenderTableContent);
            frame.AddAttribute(10, "PaginationContent", (RenderFragment)RenderPaginationContent);
            frame.CloseComponent();
        }));
        builder.CloseComponent();

        // Receives the member snapshot from OnChargeClick. When a recharge finishes,
        // OnRechargeComplete hides the drawer and reloads the list.
        builder.OpenComponent<RechargeDrawer>(11);
        builder.AddAttribute(12, "MemberId", RechargeMemberId);
        builder.AddAttribute(13, "MemberName", RechargeMemberName);
        builder.AddAttribute(14, "CurrentBalance", RechargeCurrentBalance);
        builder.AddAttribute(15, "GiftBalance", RechargeGiftBalance);
        builder.AddAttribute(16, "OnRecharged", EventCallback.Factory.Create(this, OnRechargeComplete));
        builder.AddAttribute(17, "Visible", RechargeVisible);
        builder.AddAttribute(18, "VisibleChanged", EventCallback.Factory.Create<bool>(this, v => RechargeVisible = v));
        builder.CloseComponent();

        // The export drawer can export the visible page (CurrentData) or call
        // LoadAllMembersForExport for the full set. Fields stays empty until OnExportClick fills
        // it.
        builder.OpenComponent<DataPortExportDrawer<MemberDto>>(19);
        builder.AddAttribute(20, "Title", "导出会员资料");
        builder.AddAttribute(21, "FileNameBase", "会员资料");
        builder.AddAttribute(22, "CurrentData", TableData);
        builder.AddAttribute(23, "AllDataLoader", (Func<Task<List<MemberDto>>>)LoadAllMembersForExport);
        builder.AddAttribute(24, "Fields", ExportFields);
        builder.AddAttribute(25, "Visible", ExportVisible);
        builder.AddAttribute(26, "VisibleChanged", EventCallback.Factory.Create<bool>(this, v => ExportVisible = v));
        builder.CloseComponent();

        // All three adjust drawers report to OnAdjustComplete, which closes every one of them and
        // reloads.
        builder.OpenComponent<IntegralAdjustDrawer>(27);
        builder.AddAttribute(28, "MemberId", AdjustMemberId);
        builder.AddAttribute(29, "OnAdjusted", EventCallback.Factory.Create(this, OnAdjustComplete));
        builder.AddAttribute(30, "Visible", IntegralAdjustVisible);
        builder.AddAttribute(31, "VisibleChanged", EventCallback.Factory.Create<bool>(this, v => IntegralAdjustVisible = v));
        builder.CloseComponent();

        builder.OpenComponent<BalanceAdjustDrawer>(32);
        builder.AddAttribute(33, "MemberId", AdjustMemberId);
        builder.AddAttribute(34, "OnAdjusted", EventCallback.Factory.Create(this, OnAdjustComplete));
        builder.AddAttribute(35, "Visible", BalanceAdjustVisible);
        builder.AddAttribute(36, "VisibleChanged", EventCallback.Factory.Create<bool>(this, v => BalanceAdjustVisible = v));
        builder.CloseComponent();

        builder.OpenComponent<LevelAdjustDrawer>(37);
        builder.AddAttribute(38, "MemberId", AdjustMemberId);
        builder.AddAttribute(39, "OnAdjusted", EventCallback.Factory.Create(this, OnAdjustComplete));
        builder.AddAttribute(40, "Visible", LevelAdjustVisible);
        builder.AddAttribute(41, "VisibleChanged", EventCallback.Factory.Create<bool>(this, v => LevelAdjustVisible = v));
        builder.CloseComponent();
    }

    /// <summary>
    /// Search bar with the keyword input, one toggle button per level, and the search and reset
    /// buttons.
    /// </summary>
    private void RenderSearchContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex gap-4 flex-wrap items-center");
        builder.OpenComponent<BootstrapInput<string>>(2);
        builder.AddAttribute(3, "PlaceHolder", "搜索姓名/手机/卡号/编号");
        builder.AddAttribute(4, "style", "width: 240px;");
        builder.AddAttribute(5, "Value", vKeyword);
        builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vKeyword = v));
        // Gives the bound input the expression that identifies vKeyword as its field.
        builder.AddAttribute(7, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
        builder.CloseComponent();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "member-level-filter");
        // The button whose key equals vLevelFilter gets the "active" class.
        foreach (var lv in LevelOptions)
        {
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "class", "member-level-filter-btn " + (vLevelFilter == lv.Key ? "active" : ""));
            // The foreach variable is fresh on each iteration, so each button's lambda passes its
            // own level key.
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnLevelFilterChange(lv.Key)));
            builder.AddContent(13, lv.Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenComponent<AntDesign.Button>(14);
        builder.AddAttribute(15, "Type", "primary");
        // Searching always goes back to page 1 before loading.
        builder.AddAttribute(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(b => b.AddContent(0, "查询")));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(18);
        builder.AddAttribute(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
        builder.AddAttribute(20, "ChildContent", (RenderFragment)(b => b.AddContent(0, "重置")));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Each button is wrapped in PermView with an action name ("Add", "Export"), which decides
    /// whether the button is shown.
    /// </summary>
    private void RenderButtonContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex justify-start gap-2");

        builder.OpenComponent<PermView>(2);
        builder.AddAttribute(3, "Action", "Add");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(perm =>
        {
            perm.OpenComponent<AntDesign.Button>(0);
            perm.AddAttribute(1, "Type", "primary");
            perm.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
            perm.AddAttribute(3, "ChildContent", (RenderFragment)(b => b.AddContent(0, "新增会员")));
            perm.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<PermView>(5);
        builder.AddAttribute(6, "Action", "Export");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(perm =>
        {
            perm.OpenComponent<AntDesign.Button>(0);
            perm.AddAttribute(1, "Icon", "export");
            perm.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnExportClick));
            perm.AddAttribute(3, "ChildContent", (RenderFragment)(b => b.AddContent(0, "导出")));
            perm.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// The table's own pagination is off (IsPagination false) because paging is handled by
    /// ListPagePagination. The table only ever holds the page currently in TableData.
    /// </summary>
    private void RenderTableContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Table<MemberDto>>(0);
        builder.AddAttribute(1, "ColumnMinWidth", (int?)150);
        builder.AddAttribute(2, "Items", TableData);
        builder.AddAttribute(3, "IsBordered", true);
        builder.AddAttribute(4, "ShowEmpty", true);
        builder.AddAttribute(5, "EmptyText", "未查询到相关数据");
        builder.AddAttribute(6, "IsMultipleSelect", vMultiSelect);
        builder.AddAttribute(7, "ShowToolbar", false);
        builder.AddAttribute(8, "ShowSearch", false);
        builder.AddAttribute(9, "ShowExtendButtons", false);
        builder.AddAttribute(10, "ShowDefaultButtons", false);
        builder.AddAttribute(11, "PageItemsSource", new int[] { 20, 50, 100 });
        builder.AddAttribute(12, "IsPagination", false);
        builder.AddAttribute(13, "ClickToSelect", true);
        builder.AddAttribute(14, "IsFixedHeader", true);
        builder.AddAttribute(15, "ScrollingDialogContent", true);
        // Two-way binding of the selection list through SelectedRowsChanged.
        builder.AddAttribute(16, "SelectedRows", SelectedRows);
        builder.AddAttribute(17, "SelectedRowsChanged", EventCallback.Factory.Create<List<MemberDto>>(this, v => SelectedRows = v));
        // The context is the row model supplied by the table. Each column is declared through
        // AddColumn with a field, a setter and an expression for that property.
        builder.AddAttribute(18, "TableColumns", (RenderFragment<MemberDto>)(context => columns =>
        {
            // Row numbers continue across pages. For example, on PageIndex 3 with PageSize 20, the
            // row at index 2 shows 2 + 1 + (3 - 1) * 20 = 43.
            AddColumn(columns, 0, "序号", 60, context.Id, v => context.Id = v, () => context.Id,
                item => b => b.AddContent(0, TableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize),
                align: Alignment.Center);
            AddColumn(columns, 1, "会员编号", 120, context.MemberCode, v => context.MemberCode = v, () => context.MemberCode);
            AddColumn(columns, 2, "会员姓名", 100, context.MemberName, v => context.MemberName = v, () => context.MemberName);
            AddColumn(columns, 3, "会员卡号", null, context.CardNo, v => context.CardNo = v, () => context.CardNo);
            AddColumn(columns, 4, "手机号码", 120, context.Phone, v => context.Phone = v, () => context.Phone);
            // Shows the level as a tag whose colour and text come from GetLevelColor and
            // GetLevelName.
            AddColumn(columns, 5, "会员等级", 100, context.MemberLevel, v => context.MemberLevel = v, () => context.MemberLevel,
                item => b =>
                {
                    b.OpenComponent<AntDesign.Tag>(0);
                    b.AddAttribute(1, "Color", GetLevelColor(item.Row.MemberLevel));
                    b.AddAttribute(2, "ChildContent", (RenderFragment)(t => t.AddContent(0, GetLevelName(item.Row.MemberLevel))));
                    b.CloseComponent();
                });
            // Prefixes a yuan sign and formats to two decimals, so 12.5 shows as ¥12.50.
            AddColumn(columns, 6, "账户余额", 100, context.Balance, v => context.Balance = v, () => context.Balance,
                item => b =>
                {
                    b.AddContent(0, "¥");
                    b.AddContent(1, item.Row.Balance.ToString("F2"));
                });
            AddColumn(columns, 7, "赠送余额", 100, context.GiftBalance, v => context.GiftBalance = v, () => context.GiftBalance,
                item => b =>
                {
                    b.AddContent(0, "¥");
                    b.AddContent(1, item.Row.GiftBalance.ToString("F2"));
                });
            AddColumn(columns, 8, "积分", 80, context.CurrIntegral, v => context.CurrIntegral = v, () => context.CurrIntegral);
            // Dates use fixed formats: date only for birthday, and minutes precision for
            // registration time.
            AddColumn(columns, 9, "生日", 120, context.Birthday, v => context.Birthday = v, () => context.Birthday,
                item => b => b.AddContent(0, item.Row.Birthday.ToString("yyyy-MM-dd")));
            AddColumn(columns, 10, "注册时间", 150, context.CreationTime, v => context.CreationTime = v, () => context.CreationTime,
                item => b => b.AddContent(0, item.Row.CreationTime.ToString("yyyy-MM-dd HH:mm")));
            // The action column is bound to Id only because TableColumn needs a field. Its
            // template renders the action links, and it is fixed so it stays visible when the
            // table scrolls sideways.
            AddColumn(columns, 11, "操作", 380, context.Id, v => context.Id = v, () => context.Id,
                item => b => RenderActions(b, item.Row),
                isFixed: true);
        }));
        builder.AddComponentReferenceCapture(19, r => dgvList = (Table<MemberDto>)r);
        builder.CloseComponent();

        // The overlay is drawn after the table and sits on top of it while Loading is true.
        if (Loading)
        {
            builder.AddMarkupContent(20, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
        }
    }

    /// <summary>
    /// Adds one TableColumn for any property type. OpenRegion(sequence) gives each column its own
    /// sequence space, so the inner numbers 0 to 8 can repeat across columns. Width, Align, Fixed
    /// and Template are only added when supplied, so the column's own defaults apply otherwise.
    /// </summary>
    private void AddColumn<TValue>(RenderTreeBuilder builder, int sequence, string text, int? width, TValue value,
        Action<TValue> setter, Expression<Func<TValue>> expression,
        RenderFragment<TableColumnContext<MemberDto, TValue>>? template = null,
        Alignment? align = null, bool isFixed = false)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<TableColumn<MemberDto, TValue>>(0);
        builder.AddAttribute(1, "Text", text);
        if (width.HasValue)
            builder.AddAttribute(2, "Width", width);
        if (align.HasValue)
            builder.AddAttribute(3, "Align", align);
        if (isFixed)
            builder.AddAttribute(4, "Fixed", true);
        // Field, FieldChanged and FieldExpression form the usual bound-value triple that
        // TableColumn uses to know which property it shows.
        builder.AddAttribute(5, "Field", value);
        builder.AddAttribute(6, "FieldChanged", EventCallback.Factory.Create(this, setter));
        builder.AddAttribute(7, "FieldExpression", expression);
        if (template != null)
            builder.AddAttribute(8, "Template", template);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Detail, recharge, points, balance and level links are always shown. Edit and Delete are
    /// wrapped in PermView with their action names. Each handler captures the row it was rendered
    /// for.
    /// </summary>
    private void RenderActions(RenderTreeBuilder builder, MemberDto row)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "action-btns");

        builder.OpenElement(2, "a");
        builder.AddAttribute(3, "class", "btn-action-detail");
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDetailClick(row)));
        builder.AddContent(5, "详情");
        builder.CloseElement();

        builder.OpenComponent<PermView>(6);
        builder.AddAttribute(7, "Action", "Edit");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(perm =>
        {
            perm.OpenElement(0, "a");
            perm.AddAttribute(1, "class", "btn-action-edit");
            perm.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(row)));
            perm.AddContent(3, "编辑");
            perm.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenElement(9, "a");
        builder.AddAttribute(10, "class", "btn-action-charge");
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnChargeClick(row)));
        builder.AddContent(12, "充值");
        builder.CloseElement();

        builder.OpenElement(13, "a");
        builder.AddAttribute(14, "class", "btn-action-integral");
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnIntegralAdjustClick(row)));
        builder.AddContent(16, "调积分");
        builder.CloseElement();

        builder.OpenElement(17, "a");
        builder.AddAttribute(18, "class", "btn-action-balance");
        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnBalanceAdjustClick(row)));
        builder.AddContent(20, "调余额");
        builder.CloseElement();

        builder.OpenElement(21, "a");
        builder.AddAttribute(22, "class", "btn-action-level");
        builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnLevelAdjustClick(row)));
        builder.AddContent(24, "调级");
        builder.CloseElement();

        builder.OpenComponent<PermView>(25);
        builder.AddAttribute(26, "Action", "Delete");
        builder.AddAttribute(27, "ChildContent", (RenderFragment)(perm =>
        {
            perm.OpenElement(0, "a");
            perm.AddAttribute(1, "class", "btn-action-delete");
            perm.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeleteClick(row)));
            perm.AddContent(3, "删除");
            perm.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// PageIndex and PageSize are bound two-way into vPagerInfo, and OnPageChanged triggers
    /// BindingDataSource to fetch the chosen page.
    /// </summary>
    private void RenderPaginationContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ListPagePagination>(0);
        builder.AddAttribute(1, "Total", (int)vPagerInfo.TotalCount);
        builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
        builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
        builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageIndex = v));
        builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
        builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageSize = v));
        builder.CloseComponent();
    }

    /// <summary>
    /// Field metadata for "Member" is requested only while ExportFields is empty, so later clicks
    /// reuse the list already fetched.
    /// </summary>
    private void OnExportClick()
    {
        if (ExportFields.Count == 0)
            ExportFields = DpImportService.GetFieldMetadata("Member");

        ExportVisible = true;
    }

    /// <summary>
    /// Builds a fresh parameter without the page's keyword or level filter and asks for page 1 with
    /// a page size of 999999. A null result becomes an empty list.
    /// </summary>
    private async Task<List<MemberDto>> LoadAllMembersForExport()
    {
        var exportParam = ModelCreator.Create<GetMemberParam>();
        exportParam.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 999999 };
        var result = await Task.Run(() => MemberDal.GetMemberList(exportParam));
        return result?.Values ?? new();
    }

    /// <summary>
    /// Loads the first page when the component initialises, using the default filters and the page
    /// 1 pager.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await BindingDataSource();
    }

    /// <summary>
    /// Called for every reload. It sets Loading, queries one page using the current filters and
    /// pager, and swaps TableData. Whether the result is null or the call throws, the table is
    /// emptied and TotalCount reset to 0; an exception also shows an error message. Loading is
    /// cleared in finally either way.
    /// </summary>
    private async Task BindingDataSource()
    {
        Loading = true;
        try
        {
            var param = ModelCreator.Create<GetMemberParam>();
            // The keyword is sent upper-cased. A null keyword stays null through the
            // null-conditional call.
            param.KeyWord = vKeyword?.ToUpper();
            param.MemberLevel = vLevelFilter >= 0 ? vLevelFilter : null;
            param.PagerInfo = vPagerInfo;

            // Task.Run moves the synchronous DAL call onto a thread-pool thread, and the page
            // awaits its result.
            var pageList = await Task.Run(() => MemberDal.GetMemberList(param));
            if (pageList != null)
            {
                TableData = pageList.Values ?? new();
                vPagerInfo.TotalCount = pageList.TotalCount;
            }
            else
            {
                TableData = new();
                vPagerInfo.TotalCount = 0;
            }
        }
        catch (Exception ex)
        {
            TableData = new();
            vPagerInfo.TotalCount = 0;
            await Message.Error($"加载失败: {ex.Message}");
        }
        finally
        {
            Loading = false;
        }
    }

    /// <summary>
    /// Resets to page 1 because the previous page index may lie beyond the narrower result set.
    /// </summary>
    private async Task OnLevelFilterChange(int level)
    {
        vLevelFilter = level;
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task OnSearchClick()
    {
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// Restores the initial filter state (empty keyword, all levels, page 1) and reloads.
    /// </summary>
    private async Task OnResetClick()
    {
        vKeyword = "";
        vLevelFilter = -1;
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// Navigates within the app; NavigateTo's two false arguments mean no forced reload and no
    /// history replacement.
    /// </summary>
    private void OnAddClick()
    {
        Navigation.NavigateTo("/management/member/edit", false, false);
    }

    /// <summary>
    /// The member Id in the route selects which member the detail page shows; the edit route uses
    /// the same pattern.
    /// </summary>
    private void OnDetailClick(MemberDto item)
    {
        Navigation.NavigateTo($"/management/member/detail/{item.Id}", false, false);
    }

    private void OnEditClick(MemberDto item)
    {
        Navigation.NavigateTo($"/management/member/edit/{item.Id}", false, false);
    }

    /// <summary>
    /// Copies name and both balances from the row as it was last loaded; a null name becomes an
    /// empty string.
    /// </summary>
    private void OnChargeClick(MemberDto item)
    {
        RechargeMemberId = item.Id;
        RechargeMemberName = item.MemberName ?? "";
        RechargeCurrentBalance = item.Balance;
        RechargeGiftBalance = item.GiftBalance;
        RechargeVisible = true;
    }

    /// <summary>
    /// Hides the drawer first, then reloads so the row shows the new balances.
    /// </summary>
    private async Task OnRechargeComplete()
    {
        RechargeVisible = false;
        await BindingDataSource();
    }

    /// <summary>
    /// Each adjust action sets the shared target id and then shows only its own drawer.
    /// </summary>
    private void OnIntegralAdjustClick(MemberDto item)
    {
        AdjustMemberId = item.Id;
        IntegralAdjustVisible = true;
    }

    private void OnBalanceAdjustClick(MemberDto item)
    {
        AdjustMemberId = item.Id;
        BalanceAdjustVisible = true;
    }

    private void OnLevelAdjustClick(MemberDto item)
    {
        AdjustMemberId = item.Id;
        LevelAdjustVisible = true;
    }

    /// <summary>
    /// Because all three drawers share this callback, every flag is cleared regardless of which
    /// drawer reported.
    /// </summary>
    private async Task OnAdjustComplete()
    {
        IntegralAdjustVisible = false;
        BalanceAdjustVisible = false;
        LevelAdjustVisible = false;
        await BindingDataSource();
    }

    /// <summary>
    /// Asks for confirmation with the member's name and stops if it is declined. DeleteMember's
    /// boolean result decides between a success message followed by a reload, and an error message.
    /// An exception is shown as an error with its message, and no reload follows.
    /// </summary>
    private async Task OnDeleteClick(MemberDto item)
    {
        var confirmed = await Message.ConfirmDeleteAsync($"确定删除会员「{item.MemberName}」？", "确认删除");
        if (!confirmed) return;

        try
        {
            var param = ModelCreator.Create<DeleteMemberParam>();
            param.Id = item.Id;
            var result = await Task.Run(() => MemberDal.DeleteMember(param));
            if (result)
            {
                await Message.Success("删除成功");
                await BindingDataSource();
            }
            else
            {
                await Message.Error("删除失败");
            }
        }
        catch (Exception ex)
        {
            await Message.Error($"删除失败: {ex.Message}");
        }
    }

    /// <summary>
    /// Any level other than 1 to 3 falls back to the "default" colour.
    /// </summary>
    private string GetLevelColor(int level) => level switch
    {
        0 => "default",
        1 => "#c0c0c0",
        2 => "#ffd700",
        3 => "#e5e4e2",
        _ => "default"
    };

    /// <summary>
    /// Levels outside 0 to 3 show the fallback name instead of failing.
    /// </summary>
    private string GetLevelName(int level) => level switch
    {
        0 => "普通",
        1 => "银卡",
        2 => "金卡",
        3 => "铂金",
        _ => "未知"
    };

    /// <summary>
    /// Passed to ListPageLayout as its OnPrint handler; it returns an already completed task.
    /// </summary>
    private Task OnPrint() => Task.CompletedTask;
}
