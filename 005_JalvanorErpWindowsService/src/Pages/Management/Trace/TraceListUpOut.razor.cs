/*
 * Lists upstream outbound bills from the AliHealth drug-trace API and opens any row's line details
 * in a side drawer, building the whole UI by hand in BuildRenderTree. A search (button, date-range
 * change or pager move) runs LoadDataAsync, which checks the inputs, builds a paged list request
 * from the filter fields, and fills vRows, vTotal and vPagerInfo from the response. The row's "明细"
 * link copies three keys from that row into the v-Detail fields, shows the drawer and runs
 * LoadDetailAsync. That call maps the detail response into the private BillHeaderInfo and
 * DrugInfoRow view models. Both loaders share one pattern: clear the old state, re-render, call
 * ApiService.ExecuteAsync, keep the raw JSON and any error text for TraceApiResultPanel, and clear
 * the loading flag in finally.
 */
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.AliHealth;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using AntDesign;
using BootstrapBlazor.Components;
using OneOf;
using Top.Api.Request;
using Top.Api.Response;
using System.Linq;
using System.Linq.Expressions;
using UpOutRow = Top.Api.Response.AlibabaAlihealthDrugtraceTopLsydListupoutResponse.BillUpOutDetailDoDomain;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Trace
{
    /// <summary>
    /// Served at this route; there is no markup part, so every element and binding comes from the
    /// render methods below.
    /// </summary>
    [Route("/management/trace/listupout")]
    public class TraceListUpOut : ComponentBase
    {
        /// <summary>
        /// Supplies the default start and end dates, used both when the page first loads and when
        /// Reset is clicked.
        /// </summary>
        [Inject] private DateInitService DateInit { get; set; } = null!;

        /// <summary>
        /// Holds the configured RefEntId, which both loaders check before any call. Its
        /// ExecuteAsync returns a tuple of typed result, raw response text and error string.
        /// </summary>
        [Inject] private AliHealthBlazorApiService ApiService { get; set; } = null!;

        /// <summary>
        /// Shows the warning and error messages raised by the validation and failure paths of both
        /// loaders.
        /// </summary>
        [Inject] private AppMessageService Message { get; set; } = null!;

        /// <summary>
        /// Optional exact-match filter; a blank value is sent as null and any other value is
        /// trimmed before it goes into the request.
        /// </summary>
        private string vBillCode = "";
        /// <summary>
        /// Starts at "201", is restored to it on Reset, and a blank value is also replaced by "201"
        /// when the request is built, so the request never carries an empty bill type.
        /// </summary>
        private string vBillType = "201";
        /// <summary>
        /// Both dates must be set and the begin date must not be later than the end date, or
        /// LoadDataAsync warns and sends nothing.
        /// </summary>
        private DateTime? vBeginDate, vEndDate;
        /// <summary>
        /// Rows of the current page. A successful query replaces the list object; a new search and
        /// Reset clear it in place. Its Count feeds the "本页 N 条" tag.
        /// </summary>
        private List<AlibabaAlihealthDrugtraceTopLsydListupoutResponse.BillUpOutDetailDoDomain> vRows = new();
        /// <summary>
        /// PageIndex is 1-based and goes into the request as Page; Total comes from the response's
        /// TotalNum and drives the pager.
        /// </summary>
        private AppPagination vPagerInfo = new AppPagination
        {
            PageIndex = 1,
            PageSize = PagerInfo.DefaultListPageSize,
            Total = 0
        };
        /// <summary>
        /// Null means no status filter and is sent as null; otherwise it holds the selected option
        /// value "1" or "2".
        /// </summary>
        private string? vStatus;
        /// <summary>
        /// True while a list query is in flight; bound to the query button's Loading state.
        /// </summary>
        private bool vLoading;
        /// <summary>
        /// Set only after a response that passed every check. It switches the table's empty text
        /// and shows the record-count tag.
        /// </summary>
        private bool vResultShown;
        /// <summary>
        /// Raw response text from the last list call, shown by TraceApiResultPanel even when the
        /// call failed.
        /// </summary>
        private string? vRawJson;
        /// <summary>
        /// Error text for the result panel. It is set from the transport error, from a null Result,
        /// from a non-success MsgCode/MsgInfo pair, or from an exception message.
        /// </summary>
        private string? vError;
        /// <summary>
        /// Total record count from TotalNum; kept as long here and narrowed to int for the pager.
        /// </summary>
        private long vTotal;

        // ─── 明细抽屉状态 ───
        private bool vDetailVisible;
        /// <summary>
        /// While true, the drawer body shows only a spinner in place of the header card, table and
        /// JSON panel.
        /// </summary>
        private bool vDetailLoading;
        /// <summary>
        /// True only after a detail response mapped successfully; it switches the detail empty text
        /// and shows the drug-count tag.
        /// </summary>
        private bool vDetailResultShown;
        private string? vDetailRawJson;
        private string? vDetailError;
        /// <summary>
        /// The three keys copied from the clicked row; LoadDetailAsync refuses to query unless all
        /// three are non-blank. The bill code also appears in the drawer title.
        /// </summary>
        private string vDetailBillCode = "";
        private string vDetailFromRefUserId = "";
        private string vDetailToRefUserId = "";
        /// <summary>
        /// Null hides the header card; it is reset to null at the start of each detail load and
        /// filled only once a Model comes back.
        /// </summary>
        private BillHeaderInfo? vDetailHeader;
        /// <summary>
        /// Drug lines of the open bill, replaced by a freshly mapped list on success.
        /// </summary>
        private List<DrugInfoRow> vDetailRows = new();

        /// <summary>
        /// Emitted as raw markup after the drawer so the classes used by the render methods get
        /// their styles. The detail wrapper is a flex column and the table area uses flex:1 with
        /// min-height:0, so the table fills the drawer's remaining height and scrolls inside it.
        /// </summary>
        private const string PageStyle = @"<style>
    .trace-api-inline-label {
        font-weight: 500;
        color: #262626;
        font-size: 13px;
        white-space: nowrap;
    }

    .trace-api-required {
        color: #cf1322;
        margin-left: 2px;
    }

    .trace-api-hint {
        font-size: 12px;
        color: #8c8c8c;
        white-space: nowrap;
    }

    /* 明细抽屉：整体撑满抽屉高度，表格区占据剩余空间并可滚动 */
    .trace-detail-wrapper {
        padding: 0 4px;
        height: 100%;
        display: flex;
        flex-direction: column;
    }

    .trace-detail-loading {
        flex: 1;
        display: flex;
        justify-content: center;
        align-items: center;
        min-height: 360px;
    }

    .trace-detail-table-tip {
        margin-bottom: 8px;
        flex-shrink: 0;
    }

    /* 表格区填满抽屉剩余高度（复用 list-page-table 的固定表头滚动骨架），补回上边框成完整框 */
    .trace-detail-table {
        flex: 1;
        min-height: 0;
        margin-bottom: 12px;
        border-top: 1px solid #e2e8f0;
        border-radius: 4px;
    }

    .trace-detail-json {
        flex-shrink: 0;
    }

    .trace-api-detail-card {
        background: #fff;
        padding: 12px 16px;
        border: 1px solid #e8e8e8;
        border-radius: 4px;
        margin-bottom: 12px;
        flex-shrink: 0;
    }

    .trace-api-detail-grid {
        display: grid;
        grid-template-columns: repeat(3, 1fr);
        gap: 8px 24px;
    }

    .trace-api-detail-grid > div {
        font-size: 13px;
        line-height: 1.8;
    }

    .trace-api-detail-grid .label {
        color: #8c8c8c;
        display: inline-block;
        min-width: 90px;
    }

    .trace-api-field-sub {
        color: #bfbfbf;
        font-size: 12px;
    }
</style>";

        /// <summary>
        /// Renders two siblings: the list page inside FrameContainer, and the detail drawer. The
        /// drawer is always in the tree and is shown or hidden only through vDetailVisible.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FrameContainer>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
            {
                // ListPageLayout receives the search bar, table and pager as three separate
                // fragments, each drawn by its own Build method so each can be read alone.
                frame.AddMarkupContent(2, "<div class=\"page-title\">上游出库单</div>");
                frame.OpenComponent<ListPageLayout>(3);
                frame.AddAttribute(4, "ShowToolbar", false);
                frame.AddAttribute(5, "SearchContent", (RenderFragment)BuildSearchContent);
                frame.AddAttribute(6, "TableContent", (RenderFragment)BuildTableContent);
                frame.AddAttribute(7, "PaginationContent", (RenderFragment)BuildPaginationContent);
                frame.CloseComponent();
            }));
            builder.CloseComponent();

            // Opens from the right at 1200 pixels wide; the mask and the close button are both
            // enabled, and closing goes through OnDetailClose.
            builder.OpenComponent<AntDesign.Drawer>(8);
            builder.AddAttribute(9, "Visible", vDetailVisible);
            builder.AddAttribute(10, "OnClose", EventCallback.Factory.Create(this, OnDetailClose));
            builder.AddAttribute(11, "Width", 1200);
            builder.AddAttribute(12, "Placement", "right");
            builder.AddAttribute(13, "MaskClosable", true);
            builder.AddAttribute(14, "Closable", true);
            // The title is cast to OneOf's string case; with an empty vDetailBillCode it ends with
            // the dash and nothing after it.
            builder.AddAttribute(15, "Title", (OneOf<RenderFragment, string>)("上游出库单明细 — " + vDetailBillCode));
            builder.AddAttribute(16, "ChildContent", (RenderFragment)BuildDetailContent);
            builder.CloseComponent();

            builder.AddMarkupContent(17, PageStyle);
        }

        /// <summary>
        /// Draws the filter row: required date range, bill code, bill type, a status select, Query
        /// and Reset buttons, and a count tag after a successful query.
        /// </summary>
        private void BuildSearchContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex gap-4 flex-wrap items-center");

            builder.AddMarkupContent(2, "<span class=\"trace-api-inline-label\">时间范围<span class=\"trace-api-required\">*</span></span>");
            builder.OpenComponent<DateRangePicker>(3);
            // Changing the range also runs OnSearchClick, so picking new dates searches at once
            // from page 1 without pressing Query.
            builder.AddAttribute(4, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
            builder.AddAttribute(5, "StartValue", vBeginDate);
            // Two-way binding is wired by hand: each Changed callback writes the picked value back
            // into the field read by the next render.
            builder.AddAttribute(6, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vBeginDate = value));
            builder.AddAttribute(7, "EndValue", vEndDate);
            builder.AddAttribute(8, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vEndDate = value));
            builder.CloseComponent();

            builder.AddMarkupContent(9, "<span class=\"trace-api-inline-label\">单据编码</span>");
            builder.OpenComponent<AntDesign.Input<string>>(10);
            builder.AddAttribute(11, "Placeholder", "可选，精确匹配");
            builder.AddAttribute(12, "Style", "width: 220px;");
            builder.AddAttribute(13, "Value", vBillCode);
            builder.AddAttribute(14, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vBillCode = value));
            // Passes the expression that AntDesign inputs take together with Value and
            // ValueChanged for a bound field.
            builder.AddAttribute(15, "ValueExpression", (Expression<Func<string>>)(() => vBillCode));
            builder.CloseComponent();

            builder.AddMarkupContent(16, "<span class=\"trace-api-inline-label\">单据类型</span>");
            builder.OpenComponent<AntDesign.Input<string>>(17);
            builder.AddAttribute(18, "Placeholder", "默认 201");
            builder.AddAttribute(19, "Style", "width: 120px;");
            builder.AddAttribute(20, "Value", vBillType);
            builder.AddAttribute(21, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vBillType = value));
            builder.AddAttribute(22, "ValueExpression", (Expression<Func<string>>)(() => vBillType));
            builder.CloseComponent();

            builder.AddMarkupContent(23, "<span class=\"trace-api-inline-label\">状态</span>");
            builder.OpenComponent<AntDesign.Select<string, string>>(24);
            builder.AddAttribute(25, "Placeholder", "全部状态");
            builder.AddAttribute(26, "Style", "width: 130px;");
            builder.AddAttribute(27, "AllowClear", true);
            builder.AddAttribute(28, "Value", vStatus);
            builder.AddAttribute(29, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vStatus = value));
            // The null-forgiving operator only fits the expression to Func<string>; vStatus may
            // still be null, which the select shows as its "全部状态" placeholder.
            builder.AddAttribute(30, "ValueExpression", (Expression<Func<string>>)(() => vStatus!));
            // Two fixed options: "1" labelled unconfirmed and "2" labelled confirmed. The chosen
            // value goes into the request's Status unchanged.
            builder.AddAttribute(31, "SelectOptions", (RenderFragment)(options =>
            {
                options.OpenComponent<AntDesign.SelectOption<string, string>>(32);
                options.AddAttribute(33, "Value", "1");
                options.AddAttribute(34, "Label", "未确认");
                options.CloseComponent();
                options.OpenComponent<AntDesign.SelectOption<string, string>>(35);
                options.AddAttribute(36, "Value", "2");
                options.AddAttribute(37, "Label", "已确认");
                options.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Button>(38);
            builder.AddAttribute(39, "Type", "primary");
            builder.AddAttribute(40, "Loading", vLoading);
            builder.AddAttribute(41, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
            builder.AddAttribute(42, "ChildContent", (RenderFragment)(content => content.AddContent(43, "查询")));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Button>(44);
            builder.AddAttribute(45, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
            builder.AddAttribute(46, "ChildContent", (RenderFragment)(content => content.AddContent(47, "重置")));
            builder.CloseComponent();

            // Shown only after success. With TotalNum 57 and a last page of 17 rows, the tag reads
            // "共 57 条记录，本页 17 条".
            if (vResultShown)
            {
                builder.OpenComponent<AntDesign.Tag>(48);
                builder.AddAttribute(49, "Color", "blue");
                builder.AddAttribute(50, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(51, "共 ");
                    content.AddContent(52, vTotal);
                    content.AddContent(53, " 条记录，本页 ");
                    content.AddContent(54, vRows.Count);
                    content.AddContent(55, " 条");
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Draws the main results table followed by the raw-response panel for the last list call.
        /// </summary>
        private void BuildTableContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BootstrapBlazor.Components.Table<UpOutRow>>(0);
            builder.AddAttribute(1, "Items", (IEnumerable<UpOutRow>)vRows);
            builder.AddAttribute(2, "IsStriped", true);
            builder.AddAttribute(3, "IsBordered", true);
            builder.AddAttribute(4, "ShowEmpty", true);
            // The empty text tells apart "query returned nothing" from "not searched yet" by using
            // vResultShown.
            builder.AddAttribute(5, "EmptyText", vResultShown ? "查询结果为空" : "请输入条件后点击查询");
            builder.AddAttribute(6, "IsMultipleSelect", false);
            builder.AddAttribute(7, "ShowToolbar", false);
            builder.AddAttribute(8, "ShowSearch", false);
            builder.AddAttribute(9, "ShowExtendButtons", false);
            builder.AddAttribute(10, "ShowDefaultButtons", false);
            // The table's own paging is off; paging happens in the API request, driven by
            // ListPagePagination, so the table shows only the current page.
            builder.AddAttribute(11, "IsPagination", false);
            builder.AddAttribute(12, "ClickToSelect", false);
            // Virtual scrolling is paired with a fixed 36-pixel RowHeight.
            builder.AddAttribute(13, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
            builder.AddAttribute(14, "RowHeight", 36f);
            // Columns are built per row context. The FieldChanged setters write into the response
            // objects held in vRows themselves.
            builder.AddAttribute(15, "TableColumns", (RenderFragment<UpOutRow>)(context => columns =>
            {
                AddTableColumn<UpOutRow, string>(columns, "单据编码", 200, context.BillCode, v => context.BillCode = v, () => context.BillCode);
                AddTableColumn<UpOutRow, string>(columns, "单据类型", 100, context.BillType, v => context.BillType = v, () => context.BillType);
                AddTableColumn<UpOutRow, string>(columns, "单据时间", 170, context.BillTime, v => context.BillTime = v, () => context.BillTime);
                AddTableColumn<UpOutRow, string>(columns, "单据时间(格式化)", 170, context.BillTimeFormat, v => context.BillTimeFormat = v, () => context.BillTimeFormat);
                AddTableColumn<UpOutRow, string>(columns, "发货企业", 200, context.FromEntName, v => context.FromEntName = v, () => context.FromEntName);
                AddTableColumn<UpOutRow, string>(columns, "发货 RefEntId", 170, context.FromRefUserId, v => context.FromRefUserId = v, () => context.FromRefUserId);
                AddTableColumn<UpOutRow, string>(columns, "发货 EntId", 170, context.FromUserId, v => context.FromUserId = v, () => context.FromUserId);
                AddTableColumn<UpOutRow, string>(columns, "发货单位名", 200, context.FromUserName, v => context.FromUserName = v, () => context.FromUserName);
                AddTableColumn<UpOutRow, string>(columns, "收货企业", 200, context.ToUserName, v => context.ToUserName = v, () => context.ToUserName);
                AddTableColumn<UpOutRow, string>(columns, "收货 RefEntId", 170, context.ToRefUserId, v => context.ToRefUserId = v, () => context.ToRefUserId);
                AddTableColumn<UpOutRow, string>(columns, "收货 EntId", 170, context.ToUserId, v => context.ToUserId = v, () => context.ToUserId);
                AddTableColumn<UpOutRow, string>(columns, "委托企业", 160, context.AssEntName, v => context.AssEntName = v, () => context.AssEntName);
                AddTableColumn<UpOutRow, string>(columns, "委托 RefEntId", 170, context.AssRefEntId, v => context.AssRefEntId = v, () => context.AssRefEntId);
                AddTableColumn<UpOutRow, string>(columns, "药品名称", 160, context.PhysicName, v => context.PhysicName = v, () => context.PhysicName);
                AddTableColumn<UpOutRow, string>(columns, "药品信息", 200, context.PhysicInfo, v => context.PhysicInfo = v, () => context.PhysicInfo);
                AddTableColumn<UpOutRow, string>(columns, "药品ID", 140, context.DrugEntBaseInfoId, v => context.DrugEntBaseInfoId = v, () => context.DrugEntBaseInfoId);
                AddTableColumn<UpOutRow, string>(columns, "包装规格", 140, context.PkgSpec, v => context.PkgSpec = v, () => context.PkgSpec);
                AddTableColumn<UpOutRow, string>(columns, "生产批号", 120, context.ProduceBatchNo, v => context.ProduceBatchNo = v, () => context.ProduceBatchNo);
                AddTableColumn<UpOutRow, string>(columns, "生产日期", 120, context.ProduceDate, v => context.ProduceDate = v, () => context.ProduceDate);
                AddTableColumn<UpOutRow, string>(columns, "生产日期(格式化)", 140, context.ProduceDateFormat, v => context.ProduceDateFormat = v, () => context.ProduceDateFormat);
                AddTableColumn<UpOutRow, string>(columns, "失效日期", 120, context.ExprieDate, v => context.ExprieDate = v, () => context.ExprieDate);
                AddTableColumn<UpOutRow, string>(columns, "失效日期(格式化)", 140, context.ExprieDateFormat, v => context.ExprieDateFormat = v, () => context.ExprieDateFormat);
                AddTableColumn<UpOutRow, string>(columns, "生产厂商", 180, context.ProduceEntName, v => context.ProduceEntName = v, () => context.ProduceEntName);
                // Counts and IDs are typed long in the response, so these columns use the long
                // overload of the helper.
                AddTableColumn<UpOutRow, long>(columns, "制剂数量", 100, context.PrepnCount, v => context.PrepnCount = v, () => context.PrepnCount);
                AddTableColumn<UpOutRow, string>(columns, "制剂规格", 120, context.PrepnSpec, v => context.PrepnSpec = v, () => context.PrepnSpec);
                AddTableColumn<UpOutRow, long>(columns, "制剂单位", 100, context.PrepnUnit, v => context.PrepnUnit = v, () => context.PrepnUnit);
                AddTableColumn<UpOutRow, long>(columns, "码量", 80, context.CodeCount, v => context.CodeCount = v, () => context.CodeCount);
                AddTableColumn<UpOutRow, string>(columns, "状态", 80, context.Status, v => context.Status = v, () => context.Status);
                AddTableColumn<UpOutRow, long>(columns, "单据ID", 150, context.BillOutId, v => context.BillOutId = v, () => context.BillOutId);

                // The action column binds BillCode only so the typed column has a field; its
                // Template draws the "明细" link in place of that value, and the column is fixed.
                columns.OpenComponent<BootstrapBlazor.Components.TableColumn<UpOutRow, string>>(16);
                columns.AddAttribute(17, "Text", "操作");
                columns.AddAttribute(18, "Width", 90);
                columns.AddAttribute(19, "Fixed", true);
                columns.AddAttribute(20, "Field", context.BillCode);
                columns.AddAttribute(21, "FieldChanged", EventCallback.Factory.Create<string>(this, v => context.BillCode = v));
                columns.AddAttribute(22, "FieldExpression", (Expression<Func<string>>)(() => context.BillCode));
                columns.AddAttribute(23, "Template", (RenderFragment<TableColumnContext<UpOutRow, string>>)(row => cell =>
                {
                    cell.OpenElement(24, "div");
                    cell.AddAttribute(25, "class", "action-btns");
                    cell.OpenElement(26, "a");
                    cell.AddAttribute(27, "class", "btn-action-detail");
                    // The lambda captures this row's object, so the click opens the detail for
                    // exactly the row it sits on.
                    cell.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnShowDetailClick(row.Row)));
                    cell.AddContent(29, "明细");
                    cell.CloseElement();
                    cell.CloseElement();
                }));
                columns.CloseComponent();
            }));
            builder.CloseComponent();

            // Sits below the table so the raw JSON or the error of the last list call stays
            // visible after a failure.
            builder.OpenComponent<TraceApiResultPanel>(30);
            builder.AddAttribute(31, "RawJson", vRawJson);
            builder.AddAttribute(32, "Error", vError);
            builder.CloseComponent();
        }

        /// <summary>
        /// The pager writes its page index and size back into vPagerInfo through the two Changed
        /// callbacks, then raises OnPageChanged to reload.
        /// </summary>
        private void BuildPaginationContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ListPagePagination>(0);
            builder.AddAttribute(1, "Total", vPagerInfo.Total);
            builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, OnPageChanged));
            builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
            builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, value => vPagerInfo.PageIndex = value));
            builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
            builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, value => vPagerInfo.PageSize = value));
            builder.CloseComponent();
        }

        /// <summary>
        /// Draws the drawer body: either a spinner alone, or the header card (when present), the
        /// count tag, the drug table and the detail raw-response panel.
        /// </summary>
        private void BuildDetailContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "trace-detail-wrapper");
            if (vDetailLoading)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "trace-detail-loading");
                builder.OpenComponent<AntDesign.Spin>(4);
                builder.AddAttribute(5, "Spinning", true);
                builder.AddAttribute(6, "Size", "large");
                builder.AddAttribute(7, "Tip", "加载中...");
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                // Header card with six fields in a three-column grid, drawn only once a detail
                // Model has been mapped.
                if (vDetailHeader != null)
                {
                    builder.OpenElement(8, "div");
                    builder.AddAttribute(9, "class", "trace-api-detail-card");
                    builder.OpenElement(10, "div");
                    builder.AddAttribute(11, "class", "trace-api-detail-grid");

                    builder.OpenElement(12, "div");
                    builder.AddMarkupContent(13, "<span class=\"label\">单据编码：</span>");
                    builder.AddContent(14, vDetailHeader.BillCode);
                    builder.CloseElement();

                    builder.OpenElement(15, "div");
                    builder.AddMarkupContent(16, "<span class=\"label\">单据类型：</span>");
                    builder.AddContent(17, vDetailHeader.BillType);
                    builder.AddContent(18, " ");
                    // The type name is added in parentheses only when present. Type "X" with name
                    // "Y" shows "X (Y)"; with no name it shows "X" followed by a single space.
                    builder.AddContent(19, string.IsNullOrEmpty(vDetailHeader.BillTypeName) ? "" : "(" + vDetailHeader.BillTypeName + ")");
                    builder.CloseElement();

                    builder.OpenElement(20, "div");
                    builder.AddMarkupContent(21, "<span class=\"label\">单据日期：</span>");
                    builder.AddContent(22, vDetailHeader.StoreOutDate);
                    builder.CloseElement();

                    builder.OpenElement(23, "div");
                    builder.AddMarkupContent(24, "<span class=\"label\">最后更新：</span>");
                    builder.AddContent(25, vDetailHeader.UpdateDate);
                    builder.CloseElement();

                    builder.OpenElement(26, "div");
                    builder.AddMarkupContent(27, "<span class=\"label\">发货企业：</span>");
                    builder.AddContent(28, vDetailHeader.EntSendName);
                    builder.AddContent(29, " ");
                    // The sender ID is always wrapped in its own grey span, so an empty ID still
                    // shows as "()".
                    builder.OpenElement(30, "span");
                    builder.AddAttribute(31, "class", "trace-api-field-sub");
                    builder.AddContent(32, "(");
                    builder.AddContent(33, vDetailHeader.EntSendId);
                    builder.AddContent(34, ")");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(35, "div");
                    builder.AddMarkupContent(36, "<span class=\"label\">收货企业：</span>");
                    builder.AddContent(37, vDetailHeader.EntRecvName);
                    builder.AddContent(38, " ");
                    builder.OpenElement(39, "span");
                    builder.AddAttribute(40, "class", "trace-api-field-sub");
                    builder.AddContent(41, "(");
                    builder.AddContent(42, vDetailHeader.EntRecvId);
                    builder.AddContent(43, ")");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "trace-detail-table-tip");
                // The tip container is always rendered, even when empty, to keep its place in the
                // flex column; the count tag appears only after a successful load.
                if (vDetailResultShown)
                {
                    builder.OpenComponent<AntDesign.Tag>(46);
                    builder.AddAttribute(47, "Color", "blue");
                    builder.AddAttribute(48, "ChildContent", (RenderFragment)(content =>
                    {
                        content.AddContent(49, "共 ");
                        content.AddContent(50, vDetailRows.Count);
                        content.AddContent(51, " 条药品明细");
                    }));
                    builder.CloseComponent();
                }
                builder.CloseElement();

                builder.OpenElement(52, "div");
                builder.AddAttribute(53, "class", "list-page-table trace-detail-table");
                builder.OpenComponent<BootstrapBlazor.Components.Table<DrugInfoRow>>(54);
                // Columns are at least 180 wide. The generic-name column passes a null width, so
                // it gets no Width attribute and takes the remaining space.
                builder.AddAttribute(55, "ColumnMinWidth", (int?)180);
                builder.AddAttribute(56, "Items", (IEnumerable<DrugInfoRow>)vDetailRows);
                builder.AddAttribute(57, "IsStriped", true);
                builder.AddAttribute(58, "IsBordered", true);
                builder.AddAttribute(59, "ShowEmpty", true);
                builder.AddAttribute(60, "EmptyText", vDetailResultShown ? "该单据无药品明细" : "暂无数据");
                builder.AddAttribute(61, "IsMultipleSelect", false);
                builder.AddAttribute(62, "ShowToolbar", false);
                builder.AddAttribute(63, "ShowSearch", false);
                builder.AddAttribute(64, "ShowExtendButtons", false);
                builder.AddAttribute(65, "ShowDefaultButtons", false);
                builder.AddAttribute(66, "IsPagination", false);
                builder.AddAttribute(67, "ClickToSelect", false);
                builder.AddAttribute(68, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
                builder.AddAttribute(69, "RowHeight", 36f);
                builder.AddAttribute(70, "TableColumns", (RenderFragment<DrugInfoRow>)(context => columns =>
                {
                    // The sequence number is centred and the quantity columns are right-aligned;
                    // all other columns keep the default alignment.
                    AddTableColumn<DrugInfoRow, int>(columns, "序号", 60, context.Index, v => context.Index = v, () => context.Index, BootstrapBlazor.Components.Alignment.Center);
                    AddTableColumn<DrugInfoRow, string>(columns, "药品通用名", null, context.PhysicName, v => context.PhysicName = v, () => context.PhysicName);
                    AddTableColumn<DrugInfoRow, string>(columns, "商品名", 140, context.ProdName, v => context.ProdName = v, () => context.ProdName);
                    AddTableColumn<DrugInfoRow, string>(columns, "批准文号", 160, context.ApprovalNo, v => context.ApprovalNo = v, () => context.ApprovalNo);
                    AddTableColumn<DrugInfoRow, string>(columns, "包装规格", 120, context.PackageSpec, v => context.PackageSpec = v, () => context.PackageSpec);
                    AddTableColumn<DrugInfoRow, string>(columns, "药品类型", 100, context.PhysicTypeName, v => context.PhysicTypeName = v, () => context.PhysicTypeName);
                    AddTableColumn<DrugInfoRow, string>(columns, "批次号", 120, context.ProduceBatchNo, v => context.ProduceBatchNo = v, () => context.ProduceBatchNo);
                    AddTableColumn<DrugInfoRow, string>(columns, "生产日期", 120, context.ProduceDate, v => context.ProduceDate = v, () => context.ProduceDate);
                    AddTableColumn<DrugInfoRow, string>(columns, "有效期至", 120, context.ValidEndDate, v => context.ValidEndDate = v, () => context.ValidEndDate);
                    AddTableColumn<DrugInfoRow, string>(columns, "最小包装数量", 110, context.LeastPkgAmount, v => context.LeastPkgAmount = v, () => context.LeastPkgAmount, BootstrapBlazor.Components.Alignment.Right);
                    AddTableColumn<DrugInfoRow, string>(columns, "最小制剂数量", 110, context.LeastPrepnAmount, v => context.LeastPrepnAmount = v, () => context.LeastPrepnAmount, BootstrapBlazor.Components.Alignment.Right);
                    AddTableColumn<DrugInfoRow, string>(columns, "包装单位", 90, context.PkgUnitDesc, v => context.PkgUnitDesc = v, () => context.PkgUnitDesc);
                    AddTableColumn<DrugInfoRow, string>(columns, "制剂单位", 90, context.PreparationsUnit, v => context.PreparationsUnit = v, () => context.PreparationsUnit);
                    AddTableColumn<DrugInfoRow, string>(columns, "码数量", 80, context.CodeCount, v => context.CodeCount = v, () => context.CodeCount, BootstrapBlazor.Components.Alignment.Right);
                    AddTableColumn<DrugInfoRow, string>(columns, "生产企业", 180, context.ProductEntName, v => context.ProductEntName = v, () => context.ProductEntName);
                }));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(71, "div");
                builder.AddAttribute(72, "class", "trace-detail-json");
                builder.OpenComponent<TraceApiResultPanel>(73);
                builder.AddAttribute(74, "RawJson", vDetailRawJson);
                builder.AddAttribute(75, "Error", vDetailError);
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Adds one bound TableColumn for a property. Width and Align are set only when given, so
        /// null leaves the table's defaults in place. Field, FieldChanged and FieldExpression tie
        /// the column to the property through the value, setter and expression the caller passes
        /// in.
        /// </summary>
        private void AddTableColumn<TItem, TType>(RenderTreeBuilder builder, string text, int? width,
            TType field, Action<TType> setField, Expression<Func<TType>> fieldExpression,
            BootstrapBlazor.Components.Alignment? align = null)
        {
            builder.OpenComponent<BootstrapBlazor.Components.TableColumn<TItem, TType>>(0);
            builder.AddAttribute(1, "Text", text);
            if (width.HasValue)
            {
                builder.AddAttribute(2, "Width", width.Value);
            }
            if (align.HasValue)
            {
                builder.AddAttribute(3, "Align", align.Value);
            }
            builder.AddAttribute(4, "Field", field);
            builder.AddAttribute(5, "FieldChanged", EventCallback.Factory.Create<TType>(this, setField));
            builder.AddAttribute(6, "FieldExpression", fieldExpression);
            builder.CloseComponent();
        }

        /// <summary>
        /// Only the default date range is set here; no query runs until the user searches or
        /// changes the range.
        /// </summary>
        protected override void OnInitialized()
        {
            vBeginDate = DateInit.GetDefaultStart();
            vEndDate = DateInit.GetDefaultEnd();
        }

        /// <summary>
        /// A new search always restarts at page 1, so changing a filter while on a later page
        /// cannot ask for a page past the new result's end.
        /// </summary>
        private async Task OnSearchClick()
        {
            vPagerInfo.PageIndex = 1;
            await LoadDataAsync();
        }

        /// <summary>
        /// Unlike a new search, keeps the PageIndex and PageSize the pager has just written and
        /// reloads with them.
        /// </summary>
        private async Task OnPageChanged()
        {
            await LoadDataAsync();
        }

        /// <summary>
        /// Validates dates and configuration, clears the previous result and re-renders, builds the
        /// paged request, and then accepts the response only if it has no error, a non-null Result
        /// and a success flag. Each failure path sets vError and shows a message.
        /// </summary>
        private async Task LoadDataAsync()
        {
            // These guard returns happen before vLoading is set, so a rejected query leaves the
            // previous rows and panel unchanged.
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
            // Without a configured RefEntId no request is built; the message points the user to
            // the settings page for AppKey, AppSecret and RefEntId.
            if (string.IsNullOrWhiteSpace(ApiService.RefEntId))
            {
                await Message.Error("请先在「码上放心设置」中配置 AppKey/AppSecret/RefEntId");
                return;
            }

            // Clears the old result and re-renders before the awaited call, so the button spinner
            // shows and stale rows are not visible while waiting.
            vLoading = true;
            vResultShown = false;
            vRawJson = null;
            vError = null;
            vRows.Clear();
            StateHasChanged();

            try
            {
                // Dates are sent as yyyy-MM-dd strings. Optional filters become null when blank,
                // and the bill type falls back to "201": a bill type of " 202 " is sent as "202",
                // and an empty one as "201".
                var req = new AlibabaAlihealthDrugtraceTopLsydListupoutRequest
                {
                    RefEntId = ApiService.RefEntId,
                    BeginDate = vBeginDate.Value.ToString("yyyy-MM-dd"),
                    EndDate = vEndDate.Value.ToString("yyyy-MM-dd"),
                    BillType = string.IsNullOrWhiteSpace(vBillType) ? "201" : vBillType.Trim(),
                    BillCode = string.IsNullOrWhiteSpace(vBillCode) ? null : vBillCode.Trim(),
                    Status = string.IsNullOrWhiteSpace(vStatus) ? null : vStatus,
                    Page = vPagerInfo.PageIndex,
                    PageSize = vPagerInfo.PageSize
                };

                // Raw text and error are stored before any check, so the result panel shows
                // whatever came back even on the failure paths below.
                var (rawResult, raw, error) = await ApiService.ExecuteAsync<AlibabaAlihealthDrugtraceTopLsydListupoutResponse>(req);
                vRawJson = raw;
                vError = error;

                if (error != null)
                {
                    await Message.Error(error);
                    return;
                }
                // A missing Result is reported under a local message, because there is no MsgCode
                // or MsgInfo to show.
                if (rawResult?.Result == null)
                {
                    vError = "接口返回 Result 为空";
                    await Message.Error(vError);
                    return;
                }
                // A non-success Result is shown as "MsgCode：MsgInfo" with a full-width colon
                // between the two.
                if (!rawResult.Result.ResponseSuccess)
                {
                    vError = $"{rawResult.Result.MsgCode}：{rawResult.Result.MsgInfo}";
                    await Message.Error(vError);
                    return;
                }

                // A missing Model counts as an empty page: total 0 and an empty list, which still
                // marks the result as shown.
                vTotal = rawResult.Result.Model?.TotalNum ?? 0;
                vRows = rawResult.Result.Model?.ResultList ?? new List<AlibabaAlihealthDrugtraceTopLsydListupoutResponse.BillUpOutDetailDoDomain>();
                // The pager takes an int, so the long total is narrowed here.
                vPagerInfo.Total = (int)vTotal;
                vResultShown = true;
            }
            catch (Exception ex)
            {
                vError = ex.Message;
                await Message.Error("查询失败: " + ex.Message);
            }
            finally
            {
                // Runs on every path, including the early returns inside try, so the button never
                // stays in its loading state.
                vLoading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Restores the filters, paging and list result to their defaults. It issues no query and
        /// leaves the detail drawer and its state untouched. The event callback re-renders the
        /// component after the handler returns.
        /// </summary>
        private void OnResetClick()
        {
            vBeginDate = DateInit.GetDefaultStart();
            vEndDate = DateInit.GetDefaultEnd();
            vBillCode = "";
            vBillType = "201";
            vStatus = null;
            vResultShown = false;
            vRawJson = null;
            vError = null;
            vRows.Clear();
            vTotal = 0;
            vPagerInfo.PageIndex = 1;
            vPagerInfo.PageSize = PagerInfo.DefaultListPageSize;
            vPagerInfo.Total = 0;
        }

        /// <summary>
        /// Null keys become empty strings, so a row lacking any of them is caught by the guard in
        /// LoadDetailAsync. The drawer opens before the load, so the spinner shows inside it.
        /// </summary>
        private async Task OnShowDetailClick(AlibabaAlihealthDrugtraceTopLsydListupoutResponse.BillUpOutDetailDoDomain row)
        {
            vDetailBillCode = row.BillCode ?? "";
            vDetailFromRefUserId = row.FromRefUserId ?? "";
            vDetailToRefUserId = row.ToRefUserId ?? "";
            vDetailVisible = true;
            await LoadDetailAsync();
        }

        /// <summary>
        /// Only hides the drawer; the loaded detail stays in the fields until the next row is
        /// opened.
        /// </summary>
        private void OnDetailClose()
        {
            vDetailVisible = false;
        }

        /// <summary>
        /// Same flow as LoadDataAsync, applied to one bill: check the keys, clear the old detail,
        /// call the API, check the result, then map the header and drug lines into the local view
        /// models.
        /// </summary>
        private async Task LoadDetailAsync()
        {
            // All three keys are required. This guard and the RefEntId check return before the old
            // detail is cleared, so the drawer keeps whatever it showed before.
            if (string.IsNullOrWhiteSpace(vDetailBillCode)
                || string.IsNullOrWhiteSpace(vDetailFromRefUserId)
                || string.IsNullOrWhiteSpace(vDetailToRefUserId))
            {
                vDetailError = "该行缺少单据编码或发货/收货企业标识，无法查询明细";
                await Message.Warning(vDetailError);
                return;
            }
            if (string.IsNullOrWhiteSpace(ApiService.RefEntId))
            {
                await Message.Error("请先在「码上放心设置」中配置 AppKey/AppSecret/RefEntId");
                return;
            }

            // Clears the previous bill's header, rows and panel text, then re-renders so the
            // spinner replaces them while the call runs.
            vDetailLoading = true;
            vDetailResultShown = false;
            vDetailRawJson = null;
            vDetailError = null;
            vDetailHeader = null;
            vDetailRows.Clear();
            StateHasChanged();

            try
            {
                // The keys were already checked non-blank above; they are trimmed again here
                // before being sent.
                var req = new AlibabaAlihealthDrugtraceTopLsydListupoutDetailRequest
                {
                    RefEntId = ApiService.RefEntId,
                    BillCode = vDetailBillCode.Trim(),
                    FromRefUserId = vDetailFromRefUserId.Trim(),
                    ToRefUserId = vDetailToRefUserId.Trim()
                };

                var (rawResult, raw, error) = await ApiService.ExecuteAsync<AlibabaAlihealthDrugtraceTopLsydListupoutDetailResponse>(req);
                vDetailRawJson = raw;
                vDetailError = error;

                if (error != null)
                {
                    await Message.Error(error);
                    return;
                }
                // This response signals success through Success, not ResponseSuccess as in the
                // list call. A null Result gives a message of just "：".
                if (rawResult?.Result == null || !rawResult.Result.Success)
                {
                    vDetailError = $"{rawResult?.Result?.MsgCode}：{rawResult?.Result?.MsgInfo}";
                    await Message.Error(vDetailError);
                    return;
                }

                // A successful response without a Model is reported as a warning, not an error,
                // and leaves the header null.
                var model = rawResult.Result.Model;
                if (model == null)
                {
                    vDetailError = "未查询到单据信息";
                    await Message.Warning(vDetailError);
                    return;
                }

                // Every null field becomes an empty string, so the header card never renders a
                // null value.
                vDetailHeader = new BillHeaderInfo
                {
                    BillCode = model.BillCode ?? "",
                    BillType = model.BillType ?? "",
                    BillTypeName = model.BillTypeName ?? "",
                    StoreOutDate = model.StoreOutDate ?? "",
                    UpdateDate = model.UpdateDate ?? "",
                    EntSendId = model.EntSendId ?? "",
                    EntSendName = model.EntSendName ?? "",
                    EntRecvId = model.EntRecvId ?? "",
                    EntRecvName = model.EntRecvName ?? ""
                };

                // A missing drug list maps to no rows. Index is 1-based: the third drug (idx 2)
                // gets 3. CodeCount is the size of that drug's code list as text: five codes give
                // "5", no list gives "0".
                var drugs = model.DrugInfosDtoList ?? new List<AlibabaAlihealthDrugtraceTopLsydListupoutDetailResponse.DrugInfosDtoDomain>();
                vDetailRows = drugs.Select((d, idx) => new DrugInfoRow
                {
                    Index = idx + 1,
                    PhysicName = d.PhysicName ?? "",
                    ProdName = d.ProdName ?? "",
                    ApprovalNo = d.ApprovalNo ?? "",
                    PackageSpec = d.PackageSpec ?? "",
                    PhysicTypeName = d.PhysicTypeName ?? "",
                    ProduceBatchNo = d.ProduceBatchNo ?? "",
                    ProduceDate = d.ProduceDate ?? "",
                    ValidEndDate = d.ValidEndDate ?? "",
                    LeastPkgAmount = d.LeastPkgAmount ?? "",
                    LeastPrepnAmount = d.LeastPrepnAmount ?? "",
                    PkgUnitDesc = d.PkgUnitDesc ?? "",
                    PreparationsUnit = d.PreparationsUnit ?? "",
                    CodeCount = (d.CodeInfoListDtoList?.Count ?? 0).ToString(),
                    ProductEntName = d.ProductEntName ?? ""
                }).ToList();

                // Reached only when the mapping above finished; it switches on the count tag and
                // the "该单据无药品明细" empty text.
                vDetailResultShown = true;
            }
            catch (Exception ex)
            {
                vDetailError = ex.Message;
                await Message.Error("查询明细失败: " + ex.Message);
            }
            finally
            {
                // Always ends the spinner, including after the early returns inside try, so the
                // drawer never stays stuck loading.
                vDetailLoading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Display model for the header card; every field defaults to an empty string and is filled
        /// from the detail Model.
        /// </summary>
        private class BillHeaderInfo
        {
            public string BillCode { get; set; } = "";
            public string BillType { get; set; } = "";
            public string BillTypeName { get; set; } = "";
            public string StoreOutDate { get; set; } = "";
            public string UpdateDate { get; set; } = "";
            public string EntSendId { get; set; } = "";
            public string EntSendName { get; set; } = "";
            public string EntRecvId { get; set; } = "";
            public string EntRecvName { get; set; } = "";
        }

        /// <summary>
        /// One display row of the drug table. Index is the 1-based position in the response list,
        /// and every other field is text, CodeCount included, which is why its column uses the
        /// string overload.
        /// </summary>
        private class DrugInfoRow
        {
            public int Index { get; set; }
            public string PhysicName { get; set; } = "";
            public string ProdName { get; set; } = "";
            public string ApprovalNo { get; set; } = "";
            public string PackageSpec { get; set; } = "";
            public string PhysicTypeName { get; set; } = "";
            public string ProduceBatchNo { get; set; } = "";
            public string ProduceDate { get; set; } = "";
            public string ValidEndDate { get; set; } = "";
            public string LeastPkgAmount { get; set; } = "";
            public string LeastPrepnAmount { get; set; } = "";
            public string PkgUnitDesc { get; set; } = "";
            public string PreparationsUnit { get; set; } = "";
            public string CodeCount { get; set; } = "";
            public string ProductEntName { get; set; } = "";
        }
    }
}
