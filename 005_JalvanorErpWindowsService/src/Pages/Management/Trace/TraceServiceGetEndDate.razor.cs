/*
 * Renders a page that looks up the service end date for a chosen business line and service version
 * and shows that date with a remaining-days status. The selects and buttons built in
 * BuildRenderTree bind to the page's private fields. OnSearchClick checks those fields, clears the
 * previous result, sends the request through the injected API service, and fills the fields that
 * the result card and TraceApiResultPanel read on the next render. vResultShown decides whether
 * the card appears, vEndDate picks between the date card and the parse-failure card, and vRawJson
 * and vError go to the panel on every render. OnResetClick restores the default selections and
 * clears every result field.
 */
using System;
using System.Threading.Tasks;
using AntDesign;
using Microsoft.AspNetCore.Components;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.AliHealth;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Top.Api.Request;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Trace;

/// <summary>
/// The page is reached at this fixed path with no route parameters, so all query input comes from
/// the two selects.
/// </summary>
[Route("/management/trace/servicegetenddate")]
public class TraceServiceGetEndDate : ComponentBase
{
    /// <summary>
    /// This service supplies RefEntId, which is checked before each query, and ExecuteAsync, which
    /// returns the typed response, the raw JSON and an error text as one tuple.
    /// </summary>
    [Inject]
    private AliHealthBlazorApiService ApiService { get; set; } = null!;

    /// <summary>
    /// Shows the warning and error toasts; every call is awaited inside the click handler.
    /// </summary>
    [Inject]
    private AppMessageService Message { get; set; } = null!;

    /// <summary>
    /// The defaults 1 and 11 match the only option each select offers, so a query can run without
    /// touching the selects; OnResetClick restores these same values.
    /// </summary>
    private long? vBusiness = 1;
    private long? vService = 11;
    /// <summary>
    /// True from the start of a query until the finally block; it drives the search button's
    /// Loading state.
    /// </summary>
    private bool vLoading;
    /// <summary>
    /// Set to true only after a successful response, whether or not the date parsed; it hides the
    /// placeholder and lets the result card render.
    /// </summary>
    private bool vResultShown;
    /// <summary>
    /// vRawJson and vError are handed straight to TraceApiResultPanel, so clearing them to null
    /// removes the panel's previous output.
    /// </summary>
    private string? vRawJson;
    private string? vError;
    /// <summary>
    /// Keeps the end date as it was returned, so it can still be shown when parsing fails; it is
    /// reset to an empty string rather than null.
    /// </summary>
    private string vRawEndDate = "";
    /// <summary>
    /// Null before any query and whenever the raw text did not parse; the ExtraContent branch
    /// depends on this distinction.
    /// </summary>
    private DateTime? vEndDate;

    /// <summary>
    /// The sequence numbers passed to each builder call let Blazor diff renders by position, so
    /// each number must stay unique and constant for its spot in the tree; new markup needs new
    /// numbers.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Shared.FrameContainer>(0);
        __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 => {
            __builder2.AddMarkupContent(2, "<div class=\"page-title\">服务截止时间</div>\n    ");
            __builder2.OpenComponent<Shared.ListPageLayout>(3);
            __builder2.AddAttribute(4, "ShowToolbar", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
            __builder2.AddAttribute(5, "SearchContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 => {
                __builder3.OpenElement(6, "div");
                __builder3.AddAttribute(7, "class", "flex gap-4 flex-wrap items-center");
                __builder3.AddMarkupContent(8, "<span class=\"trace-api-inline-label\">行业线<span class=\"trace-api-required\">*</span></span>\n                ");
                __builder3.OpenComponent<Select<long?, long?>>(9);
                __builder3.AddAttribute(10, "Placeholder", "请选择行业线");
                __builder3.AddAttribute(11, "Style", "width: 200px;");
                __builder3.AddAttribute(12, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Int64>>(vBusiness));
                // ValueChanged writes the picked value back into vBusiness, and ValueExpression
                // tells the select which field it is bound to; together they form a two-way
                // binding.
                __builder3.AddAttribute(13, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Nullable<System.Int64>>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Nullable<System.Int64>>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => vBusiness = __value, vBusiness))));
                __builder3.AddAttribute(14, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.Nullable<System.Int64>>>>(() => vBusiness));
                __builder3.AddAttribute(15, "SelectOptions", (Microsoft.AspNetCore.Components.RenderFragment)(__builder4 => {
                    __builder4.OpenComponent<SelectOption<long?, long?>>(16);
                    __builder4.AddAttribute(17, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Int64>>(1L));
                    __builder4.AddAttribute(18, "Label", "药品 (1)");
                    __builder4.CloseComponent();
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(19, "\n                ");
                __builder3.AddMarkupContent(20, "<span class=\"trace-api-inline-label\">服务版本<span class=\"trace-api-required\">*</span></span>\n                ");
                __builder3.OpenComponent<Select<long?, long?>>(21);
                __builder3.AddAttribute(22, "Placeholder", "请选择服务版本");
                __builder3.AddAttribute(23, "Style", "width: 200px;");
                __builder3.AddAttribute(24, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Int64>>(vService));
                // Same two-way binding as the business-line select, here targeting vService.
                __builder3.AddAttribute(25, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Nullable<System.Int64>>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Nullable<System.Int64>>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => vService = __value, vService))));
                __builder3.AddAttribute(26, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.Nullable<System.Int64>>>>(() => vService));
                __builder3.AddAttribute(27, "SelectOptions", (Microsoft.AspNetCore.Components.RenderFragment)(__builder4 => {
                    __builder4.OpenComponent<SelectOption<long?, long?>>(28);
                    __builder4.AddAttribute(29, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Int64>>(11L));
                    __builder4.AddAttribute(30, "Label", "基础版 (11)");
                    __builder4.CloseComponent();
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(31, "\n                ");
                __builder3.OpenComponent<Button>(32);
                __builder3.AddAttribute(33, "Type", "primary");
                __builder3.AddAttribute(34, "Loading", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(vLoading));
                // The callback is bound to this component, so the page re-renders once the
                // OnSearchClick task completes.
                __builder3.AddAttribute(35, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnSearchClick)));
                __builder3.AddAttribute(36, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder4 => {
                    __builder4.AddMarkupContent(37, "查询");
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(38, "\n                ");
                __builder3.OpenComponent<Button>(39);
                // The re-render after a reset comes from this component-bound callback, which is
                // why OnResetClick does not call StateHasChanged itself.
                __builder3.AddAttribute(40, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnResetClick)));
                __builder3.AddAttribute(41, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder4 => {
                    __builder4.AddMarkupContent(42, "重置");
                }));
                __builder3.CloseComponent();
                __builder3.CloseElement();
            }));
            __builder2.AddAttribute(43, "ExtraContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 => {
                // Nothing appears here until a query succeeds; failed queries only reach the panel
                // below through vError.
                if (vResultShown)
                {
                    if (vEndDate.HasValue)
                    {
                        // Counts whole calendar days from today to the end date and ignores the
                        // time of day. For example, an end date 45 days ahead gives 45, an orange
                        // tag and the third label; 10 days ahead gives red with the second label;
                        // 5 days past gives -5, red, and the expired label.
                        var days = (vEndDate.Value.Date - DateTime.Today).Days;
                        // The colour has only three bands, so expired dates and dates under 30
                        // days are both red; only the text separates the negative case.
                        var stateColor = days < 30 ? "red" : (days < 90 ? "orange" : "green");
                        var stateText = days < 0 ? "已过期" : (days < 30 ? "即将到期" : (days < 90 ? "临近到期" : "服务正常"));
                        __builder3.OpenElement(44, "div");
                        __builder3.AddAttribute(45, "class", "trace-api-result-card");
                        __builder3.AddMarkupContent(46, "<div class=\"trace-api-result-title\">服务截止日期</div>\n                        ");
                        __builder3.OpenElement(47, "div");
                        __builder3.AddAttribute(48, "class", "trace-api-result-value");
                        __builder3.AddContent(49, vEndDate.Value.ToString("yyyy-MM-dd"));
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(50, "\n                        ");
                        __builder3.OpenElement(51, "div");
                        __builder3.AddAttribute(52, "style", "margin-top:12px; display:flex; gap:8px; align-items:center; flex-wrap:wrap;");
                        __builder3.OpenComponent<Tag>(53);
                        __builder3.AddAttribute(54, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(stateColor));
                        __builder3.AddAttribute(55, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder4 => {
                            // The sign is flipped for overdue dates so the tag shows a positive
                            // count of days.
                            __builder4.AddContent(56, days < 0 ? $"已过期 {-days} 天" : $"剩余 {days} 天");
                        }));
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(57, "\n                            ");
                        __builder3.OpenComponent<Tag>(58);
                        __builder3.AddAttribute(59, "Color", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(stateColor));
                        __builder3.AddAttribute(60, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder4 => {
                            __builder4.AddContent(61, stateText);
                        }));
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(62, "\n                            ");
                        __builder3.OpenElement(63, "span");
                        __builder3.AddAttribute(64, "class", "trace-api-raw");
                        __builder3.AddMarkupContent(65, "原始返回值：");
                        __builder3.AddContent(66, vRawEndDate);
                        __builder3.CloseElement();
                        __builder3.CloseElement();
                        __builder3.CloseElement();
                    }
                    else
                    {
                        // Reached when the response succeeded but TryParse rejected the raw value,
                        // and also when the end date came back null or empty.
                        __builder3.OpenElement(67, "div");
                        __builder3.AddAttribute(68, "class", "trace-api-result-card");
                        __builder3.AddMarkupContent(69, "<div class=\"trace-api-result-title\">解析失败</div>\n                        ");
                        __builder3.OpenComponent<Tag>(70);
                        __builder3.AddAttribute(71, "Color", "red");
                        __builder3.AddAttribute(72, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder4 => {
                            __builder4.AddMarkupContent(73, "无法解析截止日期");
                        }));
                        __builder3.CloseComponent();
                        // The raw-value span is left out when the end date was null or empty, so
                        // the card then shows only the red tag.
                        if (!string.IsNullOrEmpty(vRawEndDate))
                        {
                            __builder3.OpenElement(74, "span");
                            __builder3.AddAttribute(75, "class", "trace-api-raw");
                            __builder3.AddAttribute(76, "style", "margin-left:8px;");
                            __builder3.AddMarkupContent(77, "原始值：");
                            __builder3.AddContent(78, vRawEndDate);
                            __builder3.CloseElement();
                        }
                        __builder3.CloseElement();
                    }
                }
            }));
            __builder2.AddAttribute(79, "TableContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 => {
                // The placeholder is only placed in front of the panel; the panel itself renders
                // in every state, with vRawJson and vError possibly null.
                if (!vResultShown)
                {
                    __builder3.AddMarkupContent(80, "<div class=\"trace-api-placeholder\">点击「查询」获取服务截止日期</div>");
                }
                __builder3.OpenComponent<TraceApiResultPanel>(81);
                __builder3.AddAttribute(82, "RawJson", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(vRawJson!));
                __builder3.AddAttribute(83, "Error", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(vError!));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(84, "\n\n");
        // Styles for the classes used above, rendered with the page.
        __builder.AddMarkupContent(85, "<style>\n    .trace-api-inline-label {\n        font-weight: 500;\n        color: #262626;\n        font-size: 13px;\n        white-space: nowrap;\n    }\n\n    .trace-api-required {\n        color: #cf1322;\n        margin-left: 2px;\n    }\n\n    .trace-api-result-card {\n        background: #fff;\n        padding: 16px 20px;\n        border: 1px solid #e8e8e8;\n        border-radius: 4px;\n        margin-bottom: 12px;\n    }\n\n    .trace-api-result-title {\n        font-size: 13px;\n        color: #8c8c8c;\n        margin-bottom: 8px;\n    }\n\n    .trace-api-result-value {\n        font-size: 18px;\n        font-weight: 500;\n        color: #262626;\n    }\n\n    .trace-api-raw {\n        font-family: 'Consolas', monospace;\n        font-size: 12px;\n        color: #8c8c8c;\n    }\n\n    .trace-api-placeholder {\n        padding: 24px;\n        text-align: center;\n        color: #bfbfbf;\n        font-size: 13px;\n    }\n</style>");
    }

    /// <summary>
    /// Checks the inputs, runs the query and stores its result. Validation failures return before
    /// any field changes, so an earlier result stays on screen.
    /// </summary>
    private async Task OnSearchClick()
    {
        if (!vBusiness.HasValue)
        {
            await Message.Warning("请选择行业线");
            return;
        }

        if (!vService.HasValue)
        {
            await Message.Warning("请选择服务版本");
            return;
        }

        // RefEntId is the only setting checked here; if it is blank, the query stops with an error
        // toast.
        if (string.IsNullOrWhiteSpace(ApiService.RefEntId))
        {
            await Message.Error("请先在「码上放心设置」中配置 AppKey/AppSecret/RefEntId");
            return;
        }

        // Clears the previous result before the await. StateHasChanged then renders the spinner
        // and removes the old card while the request is in flight.
        vLoading = true;
        vResultShown = false;
        vRawJson = null;
        vError = null;
        vEndDate = null;
        vRawEndDate = "";
        StateHasChanged();

        try
        {
            var request = new AlibabaAlihealthDrugtraceTopLsydServiceGetenddateRequest
            {
                RefEntId = ApiService.RefEntId,
                Business = vBusiness,
                Service = vService,
            };

            // rawJson is stored whatever the outcome, so the panel can show what the call returned
            // even when error is set.
            var (response, rawJson, error) =
                await ApiService.ExecuteAsync<Top.Api.Response.AlibabaAlihealthDrugtraceTopLsydServiceGetenddateResponse>(request);

            vRawJson = rawJson;
            vError = error;
            // Returning inside the try block still runs the finally block, so the loading state is
            // cleared on this path too.
            if (error != null)
            {
                await Message.Error(error);
                return;
            }

            // A null response or a missing Result is treated as a failure with its own message,
            // because the fields below would otherwise dereference null.
            if (response?.Result == null)
            {
                vError = "接口未返回 result";
                await Message.Error(vError);
                return;
            }

            var r = response.Result;
            // A result the API itself marks as failed is reported as its message code and message
            // info joined together.
            if (!r.Success)
            {
                vError = $"{r.MsgCode}：{r.MsgInfo}";
                await Message.Error(vError);
                return;
            }

            // A null EndDate becomes an empty string, which fails TryParse and leads to the
            // parse-failure card without raw text. TryParse reads the value using the current
            // culture.
            vRawEndDate = r.EndDate ?? string.Empty;
            if (DateTime.TryParse(vRawEndDate, out var dt))
            {
                vEndDate = dt;
            }

            // This is set even when parsing failed, so the ExtraContent branch chooses between the
            // date card and the failure card by looking at vEndDate.
            vResultShown = true;
        }
        catch (Exception ex)
        {
            // The exception text goes to the panel and to a toast; vResultShown stays false, so no
            // result card appears.
            vError = ex.Message;
            await Message.Error($"查询失败: {ex.Message}");
        }
        finally
        {
            // The finally block runs after success, early return and exception alike, so the
            // button always leaves its loading state once a query has started.
            vLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Restores the default selections and clears all result fields, which brings back the
    /// placeholder and empties the panel.
    /// </summary>
    private void OnResetClick()
    {
        vBusiness = 1;
        vService = 11;
        vResultShown = false;
        vRawJson = null;
        vError = null;
        vEndDate = null;
        vRawEndDate = "";
    }
}
