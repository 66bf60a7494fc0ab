/*
 * Renders a page that queries the drug-trace platform for the processing status of uploaded bills,
 * with a filter form, a result table, server-side paging and a raw-response panel. The render
 * methods only read the component's fields, and user input writes back into them through change
 * callbacks. A search or page change goes through LoadDataAsync, which validates the form, builds
 * the request from the fields and sends it with ApiService. It then stores the rows, total, raw
 * JSON and error, and the next render reflects them. Reset restores the initial defaults without
 * sending a request.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.AliHealth;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Top.Api.Request;
using Top.Api.Response;
using BillDealStatusSearchDoDomain = Top.Api.Response.AlibabaAlihealthDrugtraceTopLsydQueryBillstatusResponse.BillDealStatusSearchDoDomain;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Trace
{
    /// <summary>
    /// 向国家药品追溯平台查询单据状态：调用 alibaba.alihealth.drugtrace.top.lsyd.queryBillstatus。
    /// </summary>
    [Route("/management/trace/querybillstatus")]
    public class TraceQueryBillStatus : ComponentBase
    {
        /// <summary>
        /// DateInit supplies the default date range at startup and on reset, ApiService holds
        /// RefEntId and sends the request, and Message shows the warnings and errors raised during
        /// validation and loading.
        /// </summary>
        [Inject] private DateInitService DateInit { get; set; } = null!;
        [Inject] private AliHealthBlazorApiService ApiService { get; set; } = null!;
        [Inject] private AppMessageService Message { get; set; } = null!;

        /// <summary>
        /// Form state bound two-way to the search controls and read by LoadDataAsync when it builds
        /// the request. vBillType starts at "A" and reset restores it; a null or blank vDealStatus
        /// is sent as null.
        /// </summary>
        private DateTime? vBeginDate;
        private DateTime? vEndDate;
        private string vBillCode = "";
        private string vBillType = "A";   // 默认全部
        private string? vDealStatus;
        /// <summary>
        /// vLoading drives the search button spinner. vResultShown stays false until a call
        /// succeeds and switches both the count tag and the table's empty text.
        /// </summary>
        private bool vLoading;
        private bool vResultShown;

        /// <summary>
        /// Handed to TraceApiResultPanel; they are set from every response, including failed ones,
        /// so the raw reply stays visible.
        /// </summary>
        private string? vRawJson;
        private string? vError;

        /// <summary>
        /// Paging state for the server-side pager: PageIndex is sent as Page, PageSize as PageSize,
        /// and Total is copied from the response's TotalNum.
        /// </summary>
        private AppPagination vPagerInfo = new()
        {
            PageIndex = 1,
            PageSize = Models.PagerInfo.DefaultListPageSize,
            Total = 0
        };

        /// <summary>
        /// Rows of the current page only; LoadDataAsync clears them before each call and then
        /// replaces the list with the one from the response.
        /// </summary>
        private List<BillDealStatusSearchDoDomain> vRows = new();
        /// <summary>
        /// Total record count across all pages as reported by the platform; it is shown in the tag
        /// and feeds vPagerInfo.Total.
        /// </summary>
        private long vTotal;

        /// <summary>开始/结束日期最大闭区间天数。</summary>
        private const int MaxPlatformRangeDays = 90;

        /// <summary>
        /// Page-local CSS for the label, required-mark and hint classes; it is emitted after the
        /// frame component.
        /// </summary>
        private const string PageStyle = "<style>\r\n    .trace-api-inline-label {\r\n        font-weight: 500;\r\n        color: #262626;\r\n        font-size: 13px;\r\n        white-space: nowrap;\r\n    }\r\n\r\n    .trace-api-required {\r\n        color: #cf1322;\r\n        margin-left: 2px;\r\n    }\r\n\r\n    .trace-api-hint {\r\n        font-size: 12px;\r\n        color: #8c8c8c;\r\n        white-space: nowrap;\r\n    }\r\n</style>";

        /// <summary>
        /// Builds the page by hand instead of from markup. Each call site has a fixed sequence
        /// number, as Blazor's diffing requires. The search, table and pagination fragments each
        /// use their own numeric block.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FrameContainer>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
            {
                frame.AddMarkupContent(2, "<div class=\"page-title\">上传单据状态查询</div>");
                frame.OpenComponent<ListPageLayout>(3);
                frame.AddAttribute(4, "ShowToolbar", false);
                frame.AddAttribute(5, "SearchContent", (RenderFragment)BuildSearchContent);
                // The fragments are method groups, so every render reads the fields' current
                // values rather than values captured when the frame was built.
                frame.AddAttribute(84, "TableContent", (RenderFragment)BuildTableContent);
                frame.AddAttribute(279, "PaginationContent", (RenderFragment)BuildPaginationContent);
                frame.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(288, PageStyle);
        }

        /// <summary>
        /// Lays out the filter controls in one wrapping row. Each control gets its value plus a
        /// Changed callback that writes straight into the matching field.
        /// </summary>
        private void BuildSearchContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "flex gap-4 flex-wrap items-center");

            builder.AddMarkupContent(8, "<span class=\"trace-api-inline-label\">日期范围<span class=\"trace-api-required\">*</span></span>");
            builder.OpenComponent<DateRangePicker>(9);
            // OnChanged on the range picker starts a search, resetting to page 1, whenever the
            // range is changed; the start and end values are bound separately below.
            builder.AddAttribute(10, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
            builder.AddAttribute(11, "StartValue", vBeginDate);
            builder.AddAttribute(12, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vBeginDate = value));
            builder.AddAttribute(13, "EndValue", vEndDate);
            builder.AddAttribute(14, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vEndDate = value));
            builder.CloseComponent();

            builder.AddMarkupContent(16, "<span class=\"trace-api-inline-label\">单据号</span>");
            builder.OpenComponent<AntDesign.Input<string>>(17);
            builder.AddAttribute(18, "Placeholder", "可选，精确匹配");
            builder.AddAttribute(19, "Style", "width: 220px;");
            builder.AddAttribute(20, "Value", vBillCode);
            builder.AddAttribute(21, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vBillCode = value));
            // The ValueExpression lambdas give the AntDesign inputs the bound member, alongside
            // Value and ValueChanged.
            builder.AddAttribute(22, "ValueExpression", (Expression<Func<string>>)(() => vBillCode));
            builder.CloseComponent();

            builder.AddMarkupContent(24, "<span class=\"trace-api-inline-label\">单据类型</span>");
            builder.OpenComponent<AntDesign.Select<string, string>>(25);
            builder.AddAttribute(26, "Placeholder", "请选择");
            builder.AddAttribute(27, "Style", "width: 150px;");
            builder.AddAttribute(28, "Value", vBillType);
            builder.AddAttribute(29, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vBillType = value));
            builder.AddAttribute(30, "ValueExpression", (Expression<Func<string>>)(() => vBillType));
            // Options come from AddSelectOption, which consumes three sequence numbers each, so
            // the starting numbers step by 4 to keep the blocks apart.
            builder.AddAttribute(31, "SelectOptions", (RenderFragment)(options =>
            {
                AddSelectOption(options, 32, "A", "全部");
                AddSelectOption(options, 36, "AI", "入库");
                AddSelectOption(options, 40, "AO", "出库");
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(44, "<span class=\"trace-api-inline-label\">处理状态</span>");
            builder.OpenComponent<AntDesign.Select<string, string>>(45);
            builder.AddAttribute(46, "Placeholder", "全部");
            builder.AddAttribute(47, "Style", "width: 140px;");
            // AllowClear lets the user empty the status filter back to null, which LoadDataAsync
            // sends as no status.
            builder.AddAttribute(48, "AllowClear", true);
            builder.AddAttribute(49, "Value", vDealStatus);
            builder.AddAttribute(50, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vDealStatus = value));
            // Typed as a nullable string because the cleared state is null.
            builder.AddAttribute(51, "ValueExpression", (Expression<Func<string?>>)(() => vDealStatus));
            builder.AddAttribute(52, "SelectOptions", (RenderFragment)(options =>
            {
                AddSelectOption(options, 53, "0", "上传成功");
                AddSelectOption(options, 57, "3", "处理成功");
                AddSelectOption(options, 61, "4", "处理失败");
            }));
            builder.CloseComponent();

            // Loading mirrors vLoading so the button spins while LoadDataAsync is awaiting the
            // platform.
            builder.OpenComponent<AntDesign.Button>(65);
            builder.AddAttribute(66, "Type", "primary");
            builder.AddAttribute(67, "Loading", vLoading);
            builder.AddAttribute(68, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
            builder.AddAttribute(69, "ChildContent", (RenderFragment)(content => content.AddContent(70, "查询")));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Button>(72);
            builder.AddAttribute(73, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
            builder.AddAttribute(74, "ChildContent", (RenderFragment)(content => content.AddContent(75, "重置")));
            builder.CloseComponent();

            // Shown only after a successful load. For example, if TotalNum is 35 and 15 rows come
            // back, it reads 35 in total and 15 on this page.
            if (vResultShown)
            {
                builder.OpenComponent<AntDesign.Tag>(76);
                builder.AddAttribute(77, "Color", "blue");
                builder.AddAttribute(78, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(79, "共 ");
                    content.AddContent(80, vTotal);
                    content.AddContent(81, " 条记录，本页 ");
                    content.AddContent(82, vRows.Count);
                    content.AddContent(83, " 条");
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Emits one option using sequence, sequence + 1 and sequence + 2; callers must not reuse
        /// those numbers.
        /// </summary>
        private static void AddSelectOption(RenderTreeBuilder builder, int sequence, string value, string label)
        {
            builder.OpenComponent<AntDesign.SelectOption<string, string>>(sequence);
            builder.AddAttribute(sequence + 1, "Value", value);
            builder.AddAttribute(sequence + 2, "Label", label);
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders the current page of rows. The table's own pagination, toolbar, search and
        /// selection are all turned off, because paging happens on the platform through
        /// ListPagePagination.
        /// </summary>
        private void BuildTableContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BootstrapBlazor.Components.Table<BillDealStatusSearchDoDomain>>(85);
            builder.AddAttribute(86, "Items", (IEnumerable<BillDealStatusSearchDoDomain>)vRows);
            builder.AddAttribute(87, "IsStriped", true);
            builder.AddAttribute(88, "IsBordered", true);
            builder.AddAttribute(89, "ShowEmpty", true);
            // Tells apart a page that has not been queried yet from a query that came back empty.
            builder.AddAttribute(90, "EmptyText", vResultShown ? "查询结果为空" : "请输入条件后点击查询");
            builder.AddAttribute(91, "IsMultipleSelect", false);
            builder.AddAttribute(92, "ShowToolbar", false);
            builder.AddAttribute(93, "ShowSearch", false);
            builder.AddAttribute(94, "ShowExtendButtons", false);
            builder.AddAttribute(95, "ShowDefaultButtons", false);
            builder.AddAttribute(96, "IsPagination", false);
            builder.AddAttribute(97, "ClickToSelect", false);
            // For each row context, every column binds one string property of that row through a
            // value, a setter and an expression. Starting sequences step by 7 to match AddColumn.
            builder.AddAttribute(98, "TableColumns", (RenderFragment<BillDealStatusSearchDoDomain>)(context => columns =>
            {
                AddColumn(columns, 99, "单据号", 200, context.BillCode, value => context.BillCode = value, () => context.BillCode);
                AddColumn(columns, 106, "单据类型", 100, context.BillType, value => context.BillType = value, () => context.BillType);
                AddColumn(columns, 113, "单据日期", 170, context.BillTime, value => context.BillTime = value, () => context.BillTime);
                AddColumn(columns, 120, "创建日期", 170, context.CrtDate, value => context.CrtDate = value, () => context.CrtDate);
                AddColumn(columns, 127, "处理日期", 170, context.ProcessDate, value => context.ProcessDate = value, () => context.ProcessDate);
                // Only the status column supplies a template, rendering a coloured tag from the
                // row's ResultType. It uses one extra number, so the next column starts at 143.
                AddColumn(columns, 134, "处理状态", 100, context.ResultType, value => context.ResultType = value, () => context.ResultType,
                    cell => GetStatusTag(cell.Row.ResultType));
                AddColumn(columns, 143, "处理信息", 240, context.ProcessInfo, value => context.ProcessInfo = value, () => context.ProcessInfo);
                AddColumn(columns, 150, "处理结果Flag", 120, context.ProcessFlag, value => context.ProcessFlag = value, () => context.ProcessFlag);
                AddColumn(columns, 157, "子处理 Flag", 120, context.SubProcessFlag, value => context.SubProcessFlag = value, () => context.SubProcessFlag);
                AddColumn(columns, 164, "药品类型", 100, context.PhysicType, value => context.PhysicType = value, () => context.PhysicType);
                AddColumn(columns, 171, "IC 码", 160, context.IcCode, value => context.IcCode = value, () => context.IcCode);
                AddColumn(columns, 178, "发货单位", 200, context.FromUserName, value => context.FromUserName = value, () => context.FromUserName);
                AddColumn(columns, 185, "发货 RefUserId", 170, context.FromRefUserId, value => context.FromRefUserId = value, () => context.FromRefUserId);
                AddColumn(columns, 192, "发货 UserId", 170, context.FromUserId, value => context.FromUserId = value, () => context.FromUserId);
                AddColumn(columns, 199, "收货单位", 200, context.ToUserName, value => context.ToUserName = value, () => context.ToUserName);
                AddColumn(columns, 206, "收货 RefUserId", 170, context.ToRefUserId, value => context.ToRefUserId = value, () => context.ToRefUserId);
                AddColumn(columns, 213, "收货 UserId", 170, context.ToUserId, value => context.ToUserId = value, () => context.ToUserId);
                AddColumn(columns, 220, "企业名称", 180, context.RefUserName, value => context.RefUserName = value, () => context.RefUserName);
                AddColumn(columns, 227, "企业 RefUserId", 170, context.RefUserId, value => context.RefUserId = value, () => context.RefUserId);
                AddColumn(columns, 234, "用户主键", 150, context.UserId, value => context.UserId = value, () => context.UserId);
                AddColumn(columns, 241, "角色类型", 100, context.RoleType, value => context.RoleType = value, () => context.RoleType);
                AddColumn(columns, 248, "上传标识", 100, context.UploadFlag, value => context.UploadFlag = value, () => context.UploadFlag);
                AddColumn(columns, 255, "上传文件名", 200, context.UploadFileName, value => context.UploadFileName = value, () => context.UploadFileName);
                AddColumn(columns, 262, "文件名", 200, context.ShortFileName, value => context.ShortFileName = value, () => context.ShortFileName);
                AddColumn(columns, 269, "出入库号", 160, context.StoreInoutSeqNo, value => context.StoreInoutSeqNo = value, () => context.StoreInoutSeqNo);
            }));
            builder.CloseComponent();

            // The panel sits under the table and shows whatever raw JSON and error the last call
            // left, or nothing after a reset.
            builder.OpenComponent<TraceApiResultPanel>(276);
            builder.AddAttribute(277, "RawJson", vRawJson);
            builder.AddAttribute(278, "Error", vError);
            builder.CloseComponent();
        }

        /// <summary>
        /// Adds one column using sequence through sequence + 5, plus sequence + 6 when a template
        /// is given. FieldChanged writes edits back into the row object through the passed setter.
        /// </summary>
        private void AddColumn(RenderTreeBuilder builder, int sequence, string text, int width, string value,
            Action<string> valueChanged, Expression<Func<string>> valueExpression,
            RenderFragment<TableColumnContext<BillDealStatusSearchDoDomain, string>>? template = null)
        {
            builder.OpenComponent<TableColumn<BillDealStatusSearchDoDomain, string>>(sequence);
            builder.AddAttribute(sequence + 1, "Text", text);
            builder.AddAttribute(sequence + 2, "Width", (int?)width);
            builder.AddAttribute(sequence + 3, "Field", value);
            builder.AddAttribute(sequence + 4, "FieldChanged", EventCallback.Factory.Create<string>(this, valueChanged));
            builder.AddAttribute(sequence + 5, "FieldExpression", valueExpression);
            // Without a template, the column falls back to the table's default cell rendering of
            // the field value.
            if (template != null)
            {
                builder.AddAttribute(sequence + 6, "Template", template);
            }
            builder.CloseComponent();
        }

        /// <summary>
        /// The pager writes PageIndex and PageSize back into vPagerInfo through its Changed
        /// callbacks. OnPageChanged then reloads using those values.
        /// </summary>
        private void BuildPaginationContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ListPagePagination>(280);
            builder.AddAttribute(281, "Total", vPagerInfo.Total);
            builder.AddAttribute(282, "OnPageChanged", EventCallback.Factory.Create(this, OnPageChanged));
            builder.AddAttribute(283, "PageIndex", vPagerInfo.PageIndex);
            builder.AddAttribute(284, "PageIndexChanged", EventCallback.Factory.Create<int>(this, value => vPagerInfo.PageIndex = value));
            builder.AddAttribute(285, "PageSize", vPagerInfo.PageSize);
            builder.AddAttribute(286, "PageSizeChanged", EventCallback.Factory.Create<int>(this, value => vPagerInfo.PageSize = value));
            builder.CloseComponent();
        }

        /// <summary>
        /// Sets the default range and clamps it, but sends no request; the table shows the prompt
        /// text until the user searches.
        /// </summary>
        protected override void OnInitialized()
        {
            vBeginDate = DateInit.GetDefaultStart();
            vEndDate = DateInit.GetDefaultEnd();
            ClampDefaultRange();
        }

        /// <summary>开始/结束最多 90 天闭区间（以自然日计算）。</summary>
        private void ClampDefaultRange()
        {
            // Only the start moves, and only when both ends are set. Example: with the start at
            // end minus 120 days, 120 > 89, so the start becomes end.Date minus 89. That covers 90
            // calendar days counting both ends, and drops the start's time of day.
            if (vBeginDate.HasValue && vEndDate.HasValue && ((vEndDate.Value.Date - vBeginDate.Value.Date).TotalDays > (MaxPlatformRangeDays - 1)))
            {
                vBeginDate = vEndDate.Value.Date.AddDays(-(MaxPlatformRangeDays - 1));
            }
        }

        /// <summary>
        /// Goes back to page 1 so that new criteria are not applied to a page number left over from
        /// an earlier result.
        /// </summary>
        private async Task OnSearchClick()
        {
            vPagerInfo.PageIndex = 1;
            await LoadDataAsync();
        }

        /// <summary>
        /// Reloads with the page index and size the pager has already written into vPagerInfo.
        /// </summary>
        private async Task OnPageChanged()
        {
            await LoadDataAsync();
        }

        /// <summary>
        /// Runs the checks in order, and each failure warns and returns before any state is
        /// touched, so the previous results stay on screen. Only after every check passes does it
        /// clear the state, call the platform and fill in the results.
        /// </summary>
        private async Task LoadDataAsync()
        {
            if (!vBeginDate.HasValue || !vEndDate.HasValue)
            {
                await Message.Warning("请选择开始日期和结束日期");
                return;
            }
            // Compares full DateTime values, time of day included, while the span check below uses
            // calendar dates only.
            if (vBeginDate.Value > vEndDate.Value)
            {
                await Message.Warning("开始日期不能晚于结束日期");
                return;
            }
            // The span is counted in whole calendar days. Ends exactly 90 days apart pass this
            // check, and anything more is rejected.
            if ((vEndDate.Value.Date - vBeginDate.Value.Date).TotalDays > MaxPlatformRangeDays)
            {
                await Message.Warning($"平台限制开始/结束日期区间不能超过 {MaxPlatformRangeDays} 天，请缩小查询范围");
                return;
            }
            if (string.IsNullOrWhiteSpace(vBillType))
            {
                await Message.Warning("请选择单据类型");
                return;
            }
            // Without a RefEntId no request is built; the error points the user to the settings
            // page where it is configured.
            if (string.IsNullOrWhiteSpace(ApiService.RefEntId))
            {
                await Message.Error("请先在「码上放心设置」中配置 AppKey/AppSecret/RefEntId");
                return;
            }

            // Clears the old results and re-renders before the await, so the spinner and the
            // emptied table appear while the request is running.
            vLoading = true;
            vResultShown = false;
            vRawJson = null;
            vError = null;
            vRows.Clear();
            StateHasChanged();

            try
            {
                // Dates are formatted as yyyy-MM-dd. A blank bill code or status becomes null, and
                // a non-blank bill code is trimmed; the page index and size come from vPagerInfo.
                var request = new AlibabaAlihealthDrugtraceTopLsydQueryBillstatusRequest
                {
                    RefEntId = ApiService.RefEntId,
                    BeginDate = vBeginDate.Value.ToString("yyyy-MM-dd"),
                    EndDate = vEndDate.Value.ToString("yyyy-MM-dd"),
                    BillCode = string.IsNullOrWhiteSpace(vBillCode) ? null : vBillCode.Trim(),
                    BillType = vBillType,
                    DealStatus = string.IsNullOrWhiteSpace(vDealStatus) ? null : vDealStatus,
                    Page = vPagerInfo.PageIndex,
                    PageSize = vPagerInfo.PageSize,
                };

                // ExecuteAsync returns the parsed response, the raw JSON and an error string. The
                // JSON and error are stored before any check, so the result panel shows them
                // whatever the outcome.
                var (resp, json, error) = await ApiService.ExecuteAsync(request);
                vRawJson = json;
                vError = error;

                // There are three failure paths: a transport or parse error, a null Result, and
                // ResponseSuccess false, which shows MsgCode and MsgInfo joined. Each returns
                // through finally, which clears vLoading and re-renders.
                if (error != null)
                {
                    await Message.Error(error);
                    return;
                }
                if (resp?.Result == null)
                {
                    vError = "接口返回 Result 为空";
                    await Message.Error(vError);
                    return;
                }
                if (!resp.Result.ResponseSuccess)
                {
                    vError = resp.Result.MsgCode + "：" + resp.Result.MsgInfo;
                    await Message.Error(vError);
                    return;
                }

                // A missing Model yields a total of 0 and an empty row list, so an empty success
                // still shows the tag and the empty-result text.
                vTotal = resp.Result.Model?.TotalNum ?? 0;
                vRows = resp.Result.Model?.ResultList ?? new List<BillDealStatusSearchDoDomain>();
                // The pager takes an int, so the long total is cast down.
                vPagerInfo.Total = (int)vTotal;
                vResultShown = true;
            }
            catch (Exception ex)
            {
                // Any exception is kept in vError for the panel and shown with a prefix;
                // vResultShown stays false, so the table shows the not-queried text.
                vError = ex.Message;
                await Message.Error("查询失败: " + ex.Message);
            }
            finally
            {
                // Runs after the early returns too, so the spinner always stops and the final
                // state is rendered.
                vLoading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Restores the same defaults as initialization, including the clamp, and clears every
        /// result field. It sends no request; the re-render comes from the click event itself.
        /// </summary>
        private void OnResetClick()
        {
            vBeginDate = DateInit.GetDefaultStart();
            vEndDate = DateInit.GetDefaultEnd();
            ClampDefaultRange();
            vBillCode = "";
            vBillType = "A";
            vDealStatus = null;
            vResultShown = false;
            vRawJson = null;
            vError = null;
            vRows.Clear();
            vTotal = 0;
            vPagerInfo.PageIndex = 1;
            vPagerInfo.PageSize = Models.PagerInfo.DefaultListPageSize;
            vPagerInfo.Total = 0;
        }

        /// <summary>
        /// Maps the platform's ResultType code to a tag colour and label. An unknown code is shown
        /// as its raw text with the default colour, and null shows an empty tag.
        /// </summary>
        private RenderFragment GetStatusTag(string? resultType) => builder =>
        {
            var (color, text) = resultType switch
            {
                "0" => ("blue", "处理中"),
                "1" => ("cyan", "上传成功"),
                "3" => ("green", "处理成功"),
                "4" => ("red", "处理失败"),
                _ => ("default", resultType ?? "")
            };
            // The sequence numbers here are local to this fragment, so they do not clash with
            // those of the enclosing table.
            builder.OpenComponent<AntDesign.Tag>(0);
            builder.AddAttribute(1, "Color", color);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(b => b.AddContent(0, text)));
            builder.CloseComponent();
        };
    }
}
