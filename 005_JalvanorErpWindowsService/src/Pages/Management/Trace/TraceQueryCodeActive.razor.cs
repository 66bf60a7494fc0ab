/*
 * A Blazor page that takes trace codes separated by ASCII commas, full-width commas or line
 * breaks. It sends them all in one query-code-active request through the injected AliHealth API
 * service and lists the codes returned in the response's Models. The render tree is built by hand:
 * BuildRenderTree fills a ListPageLayout's search and table slots with BuildSearchContent and
 * BuildTableContent. OnSearchClick and OnResetClick write the shared v-fields that both slots read
 * on the next render. CodeCount is recomputed on every render, so the count beside the input
 * follows edits.
 */
using System.Linq.Expressions;
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.AliHealth;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Top.Api.Request;
using Top.Api.Response;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Trace;

[Route("/management/trace/querycodeactive")]
public class TraceQueryCodeActive : ComponentBase
{
    /// <summary>
    /// Emitted as raw markup after the frame container; it defines the label, required-mark and
    /// hint classes used in the search row.
    /// </summary>
    private const string PageStyle =
        "<style>\n" +
        "    .trace-api-inline-label {\n" +
        "        font-weight: 500;\n" +
        "        color: #262626;\n" +
        "        font-size: 13px;\n" +
        "        white-space: nowrap;\n" +
        "    }\n\n" +
        "    .trace-api-required {\n" +
        "        color: #cf1322;\n" +
        "        margin-left: 2px;\n" +
        "    }\n\n" +
        "    .trace-api-hint {\n" +
        "        font-size: 12px;\n" +
        "        color: #8c8c8c;\n" +
        "        white-space: nowrap;\n" +
        "    }\n" +
        "</style>";

    [Inject]
    private AliHealthBlazorApiService ApiService { get; set; } = null!;

    [Inject]
    private AppMessageService Message { get; set; } = null!;

    /// <summary>
    /// Raw input text, kept in sync by the input's ValueChanged callback.
    /// </summary>
    private string vCodes = "";
    private bool vLoading;
    /// <summary>
    /// Separates "not queried yet" from "queried and got no rows"; the result tags and the table's
    /// empty text both switch on it.
    /// </summary>
    private bool vResultShown;
    private string? vRawJson;
    private string? vError;

    private List<InactiveCodeRow> vInactiveCodes = new();
    /// <summary>
    /// Number of codes actually sent in the last request, shown in the result tags.
    /// </summary>
    private int vQueriedCount;

    private int CodeCount
    {
        get
        {
            // Splits on the same separators as OnSearchClick and ignores whitespace-only pieces.
            // For example, "A, B,,\nC" gives "A", " B", "C", so the count is 3.
            if (string.IsNullOrWhiteSpace(vCodes)) return 0;
            return vCodes.Split([',', '，', '\n', '\r'], StringSplitOptions.RemoveEmptyEntries)
                .Count(c => !string.IsNullOrWhiteSpace(c));
        }
    }

    /// <summary>
    /// Sequence numbers are fixed per call site so the renderer can diff frames. TableContent uses
    /// 44 and the trailing markup uses 76 and 77, so these numbers are shared with the helper
    /// methods' ranges.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
        {
            frame.AddMarkupContent(2, "<div class=\"page-title\">码激活状态查询</div>\n    ");
            frame.OpenComponent<ListPageLayout>(3);
            frame.AddAttribute(4, "ShowToolbar", false);
            frame.AddAttribute(5, "SearchContent", (RenderFragment)BuildSearchContent);
            frame.AddAttribute(44, "TableContent", (RenderFragment)BuildTableContent);
            frame.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(76, "\n\n");
        builder.AddMarkupContent(77, PageStyle);
    }

    private void BuildSearchContent(RenderTreeBuilder search)
    {
        search.OpenElement(6, "div");
        search.AddAttribute(7, "class", "flex gap-4 flex-wrap items-center");
        search.AddMarkupContent(8, "<span class=\"trace-api-inline-label\">追溯码<span class=\"trace-api-required\">*</span></span>\n                ");

        search.OpenComponent<AntDesign.Input<string>>(9);
        search.AddAttribute(10, "Placeholder", "多个码用 , 分隔；最多 4000 个");
        search.AddAttribute(11, "Style", "width: 480px;");
        search.AddAttribute(12, "Value", vCodes);
        // Creating the callback with this component as receiver re-renders the page after each
        // value change, which refreshes the CodeCount hint.
        search.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vCodes = value));
        search.AddAttribute(14, "ValueExpression", (Expression<Func<string>>)(() => vCodes));
        search.CloseComponent();

        search.AddMarkupContent(15, "\n                ");
        search.OpenElement(16, "span");
        search.AddAttribute(17, "class", "trace-api-hint");
        search.AddContent(18, CodeCount);
        search.AddMarkupContent(19, " 个");
        search.CloseElement();

        search.AddMarkupContent(20, "\n                ");
        search.OpenComponent<AntDesign.Button>(21);
        search.AddAttribute(22, "Type", "primary");
        // Shows the spinner while OnSearchClick has a request in flight.
        search.AddAttribute(23, "Loading", vLoading);
        search.AddAttribute(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        search.AddAttribute(25, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(26, "查询")));
        search.CloseComponent();

        search.AddMarkupContent(27, "\n                ");
        search.OpenComponent<AntDesign.Button>(28);
        search.AddAttribute(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
        search.AddAttribute(30, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(31, "重置")));
        search.CloseComponent();

        // Tags appear only after a successful query. Green means no rows came back. Orange shows
        // both counts, for example "10 个码 · 3 个未激活" when 10 codes were sent and 3 returned.
        if (vResultShown)
        {
            if (vInactiveCodes.Count == 0)
            {
                search.OpenComponent<AntDesign.Tag>(32);
                search.AddAttribute(33, "Color", "green");
                search.AddAttribute(34, "ChildContent", (RenderFragment)(b =>
                {
                    b.AddContent(35, vQueriedCount);
                    b.AddMarkupContent(36, " 个码全部已激活");
                }));
                search.CloseComponent();
            }
            else
            {
                search.OpenComponent<AntDesign.Tag>(37);
                search.AddAttribute(38, "Color", "orange");
                search.AddAttribute(39, "ChildContent", (RenderFragment)(b =>
                {
                    b.AddContent(40, vQueriedCount);
                    b.AddMarkupContent(41, " 个码 · ");
                    b.AddContent(42, vInactiveCodes.Count);
                    b.AddMarkupContent(43, " 个未激活");
                }));
                search.CloseComponent();
            }
        }

        search.CloseElement();
    }

    private void BuildTableContent(RenderTreeBuilder table)
    {
        table.OpenComponent<BootstrapBlazor.Components.Table<InactiveCodeRow>>(45);
        // OnSearchClick replaces this list with a new instance after each successful call, while
        // the clear steps empty the current instance.
        table.AddAttribute(46, "Items", (IEnumerable<InactiveCodeRow>)vInactiveCodes);
        table.AddAttribute(47, "IsStriped", true);
        table.AddAttribute(48, "IsBordered", true);
        table.AddAttribute(49, "ShowEmpty", true);
        table.AddAttribute(50, "EmptyText", vResultShown ? "结果为空（全部已激活）" : "请输入码后点击查询");
        table.AddAttribute(51, "IsMultipleSelect", false);
        table.AddAttribute(52, "ShowToolbar", false);
        table.AddAttribute(53, "ShowSearch", false);
        table.AddAttribute(54, "ShowExtendButtons", false);
        table.AddAttribute(55, "ShowDefaultButtons", false);
        table.AddAttribute(56, "IsPagination", false);
        table.AddAttribute(57, "ClickToSelect", false);
        // Each column receives the row's property value along with a setter and an expression that
        // identify that property.
        table.AddAttribute(58, "TableColumns", (RenderFragment<InactiveCodeRow>)(context => column =>
        {
            column.OpenComponent<TableColumn<InactiveCodeRow, int>>(59);
            column.AddAttribute(60, "Text", "序号");
            column.AddAttribute(61, "Width", (int?)80);
            column.AddAttribute(62, "Align", BootstrapBlazor.Components.Alignment.Center);
            column.AddAttribute(63, "Field", context.Index);
            column.AddAttribute(64, "FieldChanged", EventCallback.Factory.Create<int>(this, value => context.Index = value));
            column.AddAttribute(65, "FieldExpression", (Expression<Func<int>>)(() => context.Index));
            column.CloseComponent();

            column.AddMarkupContent(66, "\n                    ");
            column.OpenComponent<TableColumn<InactiveCodeRow, string>>(67);
            column.AddAttribute(68, "Text", "未激活/不存在的码");
            column.AddAttribute(69, "Field", context.Code);
            column.AddAttribute(70, "FieldChanged", EventCallback.Factory.Create<string>(this, value => context.Code = value));
            column.AddAttribute(71, "FieldExpression", (Expression<Func<string>>)(() => context.Code));
            column.CloseComponent();
        }));
        table.CloseComponent();

        table.AddMarkupContent(72, "\n            ");
        // Shows the raw JSON and error from the last call; both are cleared at the start of each
        // search and on reset.
        table.OpenComponent<TraceApiResultPanel>(73);
        table.AddAttribute(74, "RawJson", vRawJson);
        table.AddAttribute(75, "Error", vError);
        table.CloseComponent();
    }

    /// <summary>
    /// The three checks run in order: empty input, more than 4000 codes, and a missing RefEntId.
    /// Each one returns before any state is touched, so earlier results stay on screen.
    /// </summary>
    private async Task OnSearchClick()
    {
        if (string.IsNullOrWhiteSpace(vCodes))
        {
            await Message.Warning("请输入至少一个追溯码");
            return;
        }
        if (CodeCount > 4000)
        {
            await Message.Warning($"码数量 {CodeCount} 超过 4000 上限");
            return;
        }
        if (string.IsNullOrWhiteSpace(ApiService.RefEntId))
        {
            await Message.Error("请先在「码上放心设置」中配置 AppKey/AppSecret/RefEntId");
            return;
        }

        // The state is cleared and StateHasChanged is called before the await, so the spinner and
        // the emptied table render while the request runs.
        vLoading = true;
        vResultShown = false;
        vRawJson = null;
        vError = null;
        vInactiveCodes.Clear();
        StateHasChanged();

        try
        {
            // Input is normalised by splitting, trimming, dropping empty pieces and rejoining with
            // ASCII commas. For example, "A，B\r\nC " becomes "A,B,C" and vQueriedCount becomes 3.
            var codeArr = vCodes.Split([',', '，', '\n', '\r'], StringSplitOptions.RemoveEmptyEntries)
                .Select(c => c.Trim())
                .Where(c => !string.IsNullOrEmpty(c));
            var codes = string.Join(",", codeArr);
            vQueriedCount = codes.Split(',').Length;

            var request = new AlibabaAlihealthDrugtraceTopLsydQuerycodeactiveRequest
            {
                RefEntId = ApiService.RefEntId,
                Codes = codes
            };

            // Raw JSON and error are stored before they are checked, so the result panel still
            // shows what came back when the call fails.
            var (result, rawJson, error) = await ApiService.ExecuteAsync<AlibabaAlihealthDrugtraceTopLsydQuerycodeactiveResponse>(request);

            vRawJson = rawJson;
            vError = error;

            if (error != null)
            {
                await Message.Error(error);
                return;
            }

            // A response that parsed but reports failure is turned into "code：info" and replaces
            // vError; vResultShown stays false.
            if (result != null && !result.ResponseSuccess)
            {
                vError = result.MsgCode + "：" + result.MsgInfo;
                await Message.Error(vError);
                return;
            }

            // Models 为未激活的追溯码列表
            var models = result?.Models ?? new List<string>();
            // Index is the 1-based position of the code in Models and fills the first table
            // column.
            vInactiveCodes = models.Select((c, idx) => new InactiveCodeRow
            {
                Index = idx + 1,
                Code = c,
            }).ToList();
            vResultShown = true;
        }
        catch (Exception ex)
        {
            // Only the message is kept for the panel; vResultShown stays false, so the tags and
            // the empty-text switch act as though no query ran.
            vError = ex.Message;
            await Message.Error("查询失败: " + ex.Message);
        }
        finally
        {
            // This also runs after the early returns inside try, so the spinner is cleared and the
            // page re-renders on every outcome.
            vLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Clears the same fields OnSearchClick fills. The re-render comes from the button's
    /// EventCallback rather than from an explicit StateHasChanged call.
    /// </summary>
    private void OnResetClick()
    {
        vCodes = "";
        vResultShown = false;
        vRawJson = null;
        vError = null;
        vInactiveCodes.Clear();
        vQueriedCount = 0;
    }

    /// <summary>
    /// One table row per code returned in Models.
    /// </summary>
    class InactiveCodeRow
    {
        /// <summary>
        /// 序号
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// 未激活/不存在的码
        /// </summary>
        public string Code { get; set; } = "";
    }
}
