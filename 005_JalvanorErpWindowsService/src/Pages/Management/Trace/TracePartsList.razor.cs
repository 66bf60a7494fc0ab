/*
 * Blazor page, built in code through BuildRenderTree, that searches inbound and outbound bills
 * through AliHealthBlazorApiService for a date range and bill type, one server page at a time. The
 * query button, the date picker's change event and the pager all lead to LoadDataAsync. It
 * validates the inputs, builds the request from the page's fields and copies the response into
 * vRows, vTotal and vPagerInfo. The raw response body and any error text are kept in vRawJson and
 * vError, and TraceApiResultPanel shows them below the table. A row's detail link fills the
 * drawer's bill code and user id and opens it, while reset restores the initial state without
 * querying.
 */
using System.Linq.Expressions;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.AliHealth;
using Jalvanor.Erp.Windows.Service.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BootstrapBlazor.Components;
using Top.Api.Response;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using BillDomain = Top.Api.Response.AlibabaAlihealthDrugLsydSearchbillResponse.BillChkInOutDoDomain;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Trace;

/// <summary>
/// 出入库查询（码上放心）页面
/// </summary>
[Route("/management/trace/parts")]
public class TracePartsList : ComponentBase
{
    /// <summary>
    /// Injected services; default! only silences the nullable warning, because Blazor assigns
    /// injected properties before OnInitialized runs.
    /// </summary>
    [Inject] private DateInitService DateInit { get; set; } = default!;
    [Inject] private AliHealthBlazorApiService ApiService { get; set; } = default!;
    [Inject] private AppMessageService Message { get; set; } = default!;

    /// <summary>
    /// Query conditions bound two-way to the search bar. Both dates are required and are sent as
    /// date-only strings, so any time of day is dropped.
    /// </summary>
    private DateTime? vBeginDate;
    private DateTime? vEndDate;
    /// <summary>
    /// Bill type code sent as-is in the request: "A" for all, "AI" inbound, "AO" outbound, matching
    /// the select options. Reset returns it to "A".
    /// </summary>
    private string vBillType = "A";
    /// <summary>
    /// vLoading drives the query button's spinner. vResultShown becomes true only after a
    /// successful call; it switches the empty-table text and shows the record-count tag.
    /// </summary>
    private bool vLoading = false;
    private bool vResultShown = false;
    /// <summary>
    /// Raw response body and error text handed to TraceApiResultPanel. Both are cleared at the
    /// start of each call and on reset.
    /// </summary>
    private string? vRawJson;
    private string? vError;
    /// <summary>
    /// Rows of the current server page only. They are cleared before each call, then replaced by
    /// the response's ResultList, or by an empty list when Model is null.
    /// </summary>
    private List<AlibabaAlihealthDrugLsydSearchbillResponse.BillChkInOutDoDomain> vRows = new();
    /// <summary>
    /// Pager state that LoadDataAsync reads when it builds the request. PageIndex starts at 1, and
    /// Total mirrors vTotal after each successful call.
    /// </summary>
    private AppPagination vPagerInfo = new ()
    {
        PageIndex = 1,
        PageSize = Jalvanor.Erp.Models.PagerInfo.DefaultListPageSize,
        Total = 0
    };
    /// <summary>
    /// Record count the API reports for the whole query, shown in the tag. Failed calls leave it at
    /// its last value.
    /// </summary>
    private long vTotal = 0;

    // 详细弹窗状态
    private bool vDetailVisible = false;
    /// <summary>
    /// Inputs of the detail drawer; OnShowDetailClick sets them together.
    /// </summary>
    private string? vDetailBillCode;
    private string? vDetailAuthRefUserId;

    // ==================== 页面布局 ====================

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
        {
            frame.AddMarkupContent(2, "<div class=\"page-title\" style=\"margin-top: 16px; margin-left: 16px;\">出入库查询（码上放心）</div>");
            // The layout receives the three section builders as render fragments, so they run
            // whenever the layout renders them and read the page's current fields.
            frame.OpenComponent<ListPageLayout>(3);
            frame.AddAttribute(4, "ShowToolbar", false);
            frame.AddAttribute(5, "SearchContent", (RenderFragment)BuildSearchContent);
            frame.AddAttribute(6, "TableContent", (RenderFragment)BuildTableContent);
            frame.AddAttribute(7, "PaginationContent", (RenderFragment)BuildPaginationContent);
            frame.CloseComponent();
        }));
        builder.CloseComponent();

        // The drawer is rendered outside the frame and always present; Visible controls whether it
        // shows. VisibleChanged writes back, so closing it resets vDetailVisible and the next
        // detail click can reopen it.
        builder.OpenComponent<TraceBillDetailDrawer>(10);
        builder.AddAttribute(11, "BillCode", vDetailBillCode);
        builder.AddAttribute(12, "AuthRefUserId", vDetailAuthRefUserId);
        builder.AddAttribute(13, "Visible", vDetailVisible);
        builder.AddAttribute(14, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => vDetailVisible = value));
        builder.CloseComponent();

        // Styles for the inline labels and the red required mark used in the search bar.
        builder.AddMarkupContent(20, "<style>\r\n    .trace-api-inline-label {\r\n        font-weight: 500;\r\n        color: #262626;\r\n        font-size: 13px;\r\n        white-space: nowrap;\r\n    }\r\n\r\n    .trace-api-required {\r\n        color: #cf1322;\r\n        margin-left: 2px;\r\n    }\r\n</style>");
    }

    private void BuildSearchContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex gap-4 flex-wrap items-center");

        builder.AddMarkupContent(2, "<span class=\"trace-api-inline-label\">日期范围<span class=\"trace-api-required\">*</span></span>");
        builder.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.Components.DateRangePicker>(3);
        // Changing the date range runs a full search, the same as the query button, and resets to
        // page 1.
        builder.AddAttribute(4, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
        builder.AddAttribute(5, "StartValue", vBeginDate);
        builder.AddAttribute(6, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vBeginDate = value));
        builder.AddAttribute(7, "EndValue", vEndDate);
        builder.AddAttribute(8, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vEndDate = value));
        builder.CloseComponent();

        builder.AddMarkupContent(10, "<span class=\"trace-api-inline-label\">单据类型<span class=\"trace-api-required\">*</span></span>");
        builder.OpenComponent<AntDesign.Select<string, string>>(11);
        builder.AddAttribute(12, "Placeholder", "请选择");
        builder.AddAttribute(13, "Style", "width: 150px;");
        builder.AddAttribute(14, "Value", vBillType);
        builder.AddAttribute(15, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vBillType = value));
        // The expression identifies vBillType as the select's bound field.
        builder.AddAttribute(16, "ValueExpression", (Expression<Func<string>>)(() => vBillType));
        builder.AddAttribute(17, "SelectOptions", (RenderFragment)(options =>
        {
            options.OpenComponent<AntDesign.SelectOption<string, string>>(0);
            options.AddAttribute(1, "Value", "A");
            options.AddAttribute(2, "Label", "全部");
            options.CloseComponent();
            options.OpenComponent<AntDesign.SelectOption<string, string>>(3);
            options.AddAttribute(4, "Value", "AI");
            options.AddAttribute(5, "Label", "入库");
            options.CloseComponent();
            options.OpenComponent<AntDesign.SelectOption<string, string>>(6);
            options.AddAttribute(7, "Value", "AO");
            options.AddAttribute(8, "Label", "出库");
            options.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(20);
        builder.AddAttribute(21, "Type", "primary");
        builder.AddAttribute(22, "Loading", vLoading);
        builder.AddAttribute(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        builder.AddAttribute(24, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(0, "查询")));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(30);
        builder.AddAttribute(31, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
        builder.AddAttribute(32, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(0, "重置")));
        builder.CloseComponent();

        // The count tag appears only after a successful query. For example, a TotalNum of 57 with
        // page size 20 on page 3 returns 17 rows and shows 共 57 条记录，本页 17 条.
        if (vResultShown)
        {
            builder.OpenComponent<AntDesign.Tag>(40);
            builder.AddAttribute(41, "Color", "blue");
            builder.AddAttribute(42, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(0, "共 ");
                content.AddContent(1, vTotal);
                content.AddContent(2, " 条记录，本页 ");
                content.AddContent(3, vRows.Count);
                content.AddContent(4, " 条");
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private void BuildTableContent(RenderTreeBuilder builder)
    {
        // Table paging is turned off because the pager below drives server-side paging. Virtual
        // scrolling in a fixed height of 600 renders only the visible rows.
        builder.OpenComponent<Table<BillDomain>>(0);
        builder.AddAttribute(1, "Items", (IEnumerable<BillDomain>)vRows);
        builder.AddAttribute(2, "IsStriped", true);
        builder.AddAttribute(3, "IsBordered", true);
        builder.AddAttribute(4, "ShowEmpty", true);
        builder.AddAttribute(5, "EmptyText", vResultShown ? "查询结果为空" : "请输入条件后点击查询");
        builder.AddAttribute(6, "IsMultipleSelect", false);
        builder.AddAttribute(7, "ShowToolbar", false);
        builder.AddAttribute(8, "ShowSearch", false);
        builder.AddAttribute(9, "ShowExtendButtons", false);
        builder.AddAttribute(10, "ShowDefaultButtons", false);
        builder.AddAttribute(11, "IsPagination", false);
        builder.AddAttribute(12, "ClickToSelect", false);
        builder.AddAttribute(13, "ScrollMode", ScrollMode.Virtual);
        builder.AddAttribute(14, "Height", 600);
        builder.AddAttribute(15, "TableColumns", (RenderFragment<BillDomain>)(context => columns =>
        {
            // Column sequences step by ten because AddTextColumn uses sequence through sequence+5.
            // The spacing keeps every number unique inside the column fragment.
            AddTextColumn(columns, 100, "单据号", 200, context.BillCode, value => context.BillCode = value, () => context.BillCode);
            AddTextColumn(columns, 110, "单据类型", 100, context.BillType, value => context.BillType = value, () => context.BillType);
            AddTextColumn(columns, 120, "单据类型名", 140, context.BillTypeName, value => context.BillTypeName = value, () => context.BillTypeName);
            AddTextColumn(columns, 130, "单据时间", 170, context.BillTime, value => context.BillTime = value, () => context.BillTime);
            AddTextColumn(columns, 140, "处理日期", 170, context.ProcessDate, value => context.ProcessDate = value, () => context.ProcessDate);
            AddTextColumn(columns, 150, "发货单位", 200, context.FromUserName, value => context.FromUserName = value, () => context.FromUserName);
            AddTextColumn(columns, 160, "发货 RefUserId", 170, context.FromRefUserId, value => context.FromRefUserId = value, () => context.FromRefUserId);
            AddTextColumn(columns, 170, "收货单位", 200, context.ToUserName, value => context.ToUserName = value, () => context.ToUserName);
            AddTextColumn(columns, 180, "收货 RefUserId", 170, context.ToRefUserId, value => context.ToRefUserId = value, () => context.ToRefUserId);
            AddTextColumn(columns, 190, "企业名称", 180, context.RefUserName, value => context.RefUserName = value, () => context.RefUserName);
            AddTextColumn(columns, 200, "处理状态", 100, context.SubProcessFlag, value => context.SubProcessFlag = value, () => context.SubProcessFlag);
            AddTextColumn(columns, 210, "上传文件名", 200, context.UploadFileName, value => context.UploadFileName = value, () => context.UploadFileName);
            AddTextColumn(columns, 220, "角色类型", 100, context.UserRoleType, value => context.UserRoleType = value, () => context.UserRoleType);
            AddTextColumn(columns, 230, "生产日期", 120, context.ProduceDate, value => context.ProduceDate = value, () => context.ProduceDate);
            AddTextColumn(columns, 240, "代理企业", 160, context.AgentUserName, value => context.AgentUserName = value, () => context.AgentUserName);
            AddTextColumn(columns, 250, "单据ID", 170, context.BillId, value => context.BillId = value, () => context.BillId);

            // The action column is bound to BillCode only to satisfy the column's field binding;
            // its template replaces the cell with a detail link.
            columns.OpenComponent<TableColumn<BillDomain, string>>(260);
            columns.AddAttribute(261, "Text", "操作");
            columns.AddAttribute(262, "Width", 80);
            columns.AddAttribute(263, "Fixed", true);
            columns.AddAttribute(264, "Field", context.BillCode);
            columns.AddAttribute(265, "FieldChanged", EventCallback.Factory.Create<string>(this, value => context.BillCode = value));
            columns.AddAttribute(266, "FieldExpression", (Expression<Func<string>>)(() => context.BillCode));
            columns.AddAttribute(267, "Template", (RenderFragment<TableColumnContext<BillDomain, string>>)(row => cell =>
            {
                cell.OpenElement(0, "div");
                cell.AddAttribute(1, "class", "action-btns");
                cell.OpenElement(2, "a");
                cell.AddAttribute(3, "class", "btn-action-detail");
                // The handler captures row.Row, so each link opens the drawer for its own bill.
                cell.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnShowDetailClick(row.Row)));
                cell.AddMarkupContent(5, "详细信息");
                cell.CloseElement();
                cell.CloseElement();
            }));
            columns.CloseComponent();
        }));
        builder.CloseComponent();

        // The panel shows vRawJson and vError below the table, including after failed calls.
        builder.OpenComponent<TraceApiResultPanel>(20);
        builder.AddAttribute(21, "RawJson", vRawJson);
        builder.AddAttribute(22, "Error", vError);
        builder.CloseComponent();
    }

    /// <summary>
    /// Adds one bound string column. It writes six consecutive sequence numbers starting at
    /// sequence, so callers must leave a gap of at least six between columns.
    /// </summary>
    private void AddTextColumn(RenderTreeBuilder builder, int sequence, string text, int width, string value, Action<string> valueChanged, Expression<Func<string>> valueExpression)
    {
        builder.OpenComponent<TableColumn<BillDomain, string>>(sequence);
        builder.AddAttribute(sequence + 1, "Text", text);
        builder.AddAttribute(sequence + 2, "Width", width);
        builder.AddAttribute(sequence + 3, "Field", value);
        builder.AddAttribute(sequence + 4, "FieldChanged", EventCallback.Factory.Create<string>(this, valueChanged));
        builder.AddAttribute(sequence + 5, "FieldExpression", valueExpression);
        builder.CloseComponent();
    }

    private void BuildPaginationContent(RenderTreeBuilder builder)
    {
        // The pager writes PageIndex and PageSize back into vPagerInfo and calls OnPageChanged,
        // which reloads with whatever vPagerInfo then holds. Total comes from the last successful
        // query.
        builder.OpenComponent<ListPagePagination>(0);
        builder.AddAttribute(1, "Total", vPagerInfo.Total);
        builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, OnPageChanged));
        builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
        builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, value => vPagerInfo.PageIndex = value));
        builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
        builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, value => vPagerInfo.PageSize = value));
        builder.CloseComponent();
    }

    // ==================== 详细信息操作 ====================

    private void OnShowDetailClick(AlibabaAlihealthDrugLsydSearchbillResponse.BillChkInOutDoDomain row)
    {
        // The drawer gets the row's RefUserId, not the sender's or receiver's id, together with
        // the bill code.
        vDetailBillCode = row.BillCode;
        vDetailAuthRefUserId = row.RefUserId;
        vDetailVisible = true;
    }

    // ==================== 生命周期 ====================

    protected override void OnInitialized()
    {
        // The default range comes from DateInit. No query runs here, so the table starts empty and
        // shows the prompt text.
        vBeginDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
    }

    // ==================== 查询 ====================

    private async Task OnSearchClick()
    {
        // A new search always starts from page 1, so a smaller result never requests a page past
        // its end.
        vPagerInfo.PageIndex = 1;
        await LoadDataAsync();
    }

    private async Task OnPageChanged()
    {
        // Paging keeps the current conditions and uses the page index and size the pager has just
        // set.
        await LoadDataAsync();
    }

    private async Task LoadDataAsync()
    {
        // Validation failures return before any state changes, so the previous results stay on
        // screen.
        if (!vBeginDate.HasValue || !vEndDate.HasValue)
        {
            await Message.Warning("请选择开始日期和结束日期");
            return;
        }

        if (vBeginDate.Value > vEndDate.Value)
        {
            await Message.Warning("开始日期不能晚于结束日期");
            return;
        }

        if (string.IsNullOrWhiteSpace(vBillType))
        {
            await Message.Warning("请选择单据类型");
            return;
        }

        // RefEntId comes from the API service and goes into every request. When it is empty, the
        // query stops with a hint to configure it.
        if (string.IsNullOrWhiteSpace(ApiService.RefEntId))
        {
            await Message.Error("请先在「码上放心设置」中配置 AppKey/AppSecret/RefEntId");
            return;
        }

        // Clear old results and show the spinner, then render at once so the loading state is
        // visible while the API call is awaited.
        vLoading = true;
        vResultShown = false;
        vRawJson = null;
        vError = null;
        vRows.Clear();
        StateHasChanged();

        try
        {
            var vRequest = new Top.Api.Request.AlibabaAlihealthDrugLsydSearchbillRequest
            {
                RefEntId = ApiService.RefEntId,
                BeginDate = vBeginDate.Value.ToString("yyyy-MM-dd"),
                EndDate = vEndDate.Value.ToString("yyyy-MM-dd"),
                BillType = vBillType!,
                CurPage = vPagerInfo.PageIndex,
                PageSize = vPagerInfo.PageSize
            };

            // ExecuteAsync yields the parsed response, the raw body and an error string. The body
            // and error are stored first so the panel shows them whichever branch follows.
            var (vResp, vRawBody, vErr) = await ApiService.ExecuteAsync(vRequest);
            vRawJson = vRawBody;
            vError = vErr;

            // Every early return inside try still runs finally, which clears the spinner and
            // re-renders.
            if (vErr is not null)
            {
                await Message.Error(vErr);
                return;
            }

            // A call without an error string can still carry no Result or a business failure. Both
            // are shown as errors and leave vResultShown false.
            if (vResp?.Result is null)
            {
                vError = "接口返回 Result 为空";
                await Message.Error(vError);
                return;
            }

            if (!vResp.Result.ResponseSuccess)
            {
                // Business failure text is the API's code and message joined by a full-width
                // colon.
                vError = $"{vResp.Result.MsgCode}：{vResp.Result.MsgInfo}";
                await Message.Error(vError);
                return;
            }

            // A missing Model counts as an empty result: total 0 and no rows. It is still a shown
            // result, with the 查询结果为空 text.
            vTotal = vResp.Result.Model?.TotalNum ?? 0;
            vRows = vResp.Result.Model?.ResultList ?? new List<AlibabaAlihealthDrugLsydSearchbillResponse.BillChkInOutDoDomain>();
            // The cast narrows the long total to int for the pager.
            vPagerInfo.Total = (int)vTotal;
            vResultShown = true;
        }
        catch (Exception ex)
        {
            // Any exception from building or sending the request lands in vError and a toast, and
            // the table stays empty.
            vError = ex.Message;
            await Message.Error($"查询失败: {ex.Message}");
        }
        finally
        {
            // Runs on success, on failure and on early return alike, so the button never stays in
            // its loading state.
            vLoading = false;
            StateHasChanged();
        }
    }

    // ==================== 重置 ====================

    private void OnResetClick()
    {
        // Reset restores the defaults and clears results without querying. Blazor re-renders after
        // an EventCallback handler, so no StateHasChanged call is needed.
        vBeginDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        vBillType = "A";
        vResultShown = false;
        vRawJson = null;
        vError = null;
        vRows.Clear();
        vTotal = 0;
        vPagerInfo.PageIndex = 1;
        vPagerInfo.PageSize = Jalvanor.Erp.Models.PagerInfo.DefaultListPageSize;
        vPagerInfo.Total = 0;
    }
}
