/*
 * A page routed at /management/trace/getkeyflagdruginfodownloadurl fetches a download link for key
 * traced drug details, using the enterprise ID held by the injected API service. The Blazor
 * rendering builds a search bar, a result card and a raw-response panel, and five private fields
 * decide which of these appear. OnSearchClick is the only method that calls the remote API: it
 * clears those fields, sends the request, and fills them from the response or from the error. The
 * copy and open-in-new-tab handlers work only from the stored URL, so they depend on a successful
 * search having run first.
 */
#pragma warning disable 1591

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Trace
{
    #line hidden
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    #nullable restore
    #line 1 "D:\ProjectGit2017\Jalvanor.Erp.Windows\Pages\Management\Trace\TraceGetKeyFlagDrugInfoDownloadUrl.razor"

#line default
#line hidden
#nullable disable
    #nullable restore
    #line 2 "D:\ProjectGit2017\Jalvanor.Erp.Windows\Pages\Management\Trace\TraceGetKeyFlagDrugInfoDownloadUrl.razor"
    using System.Net.Http.Json;

#line default
#line hidden
#nullable disable
    #nullable restore
    #line 3 "D:\ProjectGit2017\Jalvanor.Erp.Windows\Pages\Management\Trace\TraceGetKeyFlagDrugInfoDownloadUrl.razor"

#line default
#line hidden
#nullable disable
    #nullable restore
    #line 4 "D:\ProjectGit2017\Jalvanor.Erp.Windows\Pages\Management\Trace\TraceGetKeyFlagDrugInfoDownloadUrl.razor"
    using System.Text.Json;

#line default
#line hidden
#nullable disable
    #nullable restore
    #line 5 "D:\ProjectGit2017\Jalvanor.Erp.Windows\Pages\Management\Trace\TraceGetKeyFlagDrugInfoDownloadUrl.razor"
    using Microsoft.JSInterop;

#line default
#line hidden
#nullable disable
    #nullable restore
    #line 6 "D:\ProjectGit2017\Jalvanor.Erp.Windows\Pages\Management\Trace\TraceGetKeyFlagDrugInfoDownloadUrl.razor"
    using AntDesign;

#line default
#line hidden
#nullable disable
    #nullable restore
    #line 7 "D:\ProjectGit2017\Jalvanor.Erp.Windows\Pages\Management\Trace\TraceGetKeyFlagDrugInfoDownloadUrl.razor"
    using Jalvanor.Erp.Windows.Service.Shared;

#line default
#line hidden
#nullable disable
    #nullable restore
    #line 8 "D:\ProjectGit2017\Jalvanor.Erp.Windows\Pages\Management\Trace\TraceGetKeyFlagDrugInfoDownloadUrl.razor"
    using Jalvanor.Erp.Windows.Service.Shared.Components;

#line default
#line hidden
#nullable disable
    /// <summary>
    /// The route is the only way to reach this page; the component takes no parameters, so every
    /// visit starts with empty fields and the placeholder text.
    /// </summary>
    [Microsoft.AspNetCore.Components.RouteAttribute("/management/trace/getkeyflagdruginfodownloadurl")]
    public class TraceGetKeyFlagDrugInfoDownloadUrl : Microsoft.AspNetCore.Components.ComponentBase
    {
        #nullable restore
        /// <summary>
        /// Injected by Blazor; OnCopyUrlClick and OnOpenInNewTabClick use it to call browser
        /// functions by name through IJSRuntime.InvokeVoidAsync.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private IJSRuntime JS { get; set; }
        /// <summary>
        /// Holds the configured enterprise ID shown in the search bar, and runs the request;
        /// ExecuteAsync returns a tuple of parsed response, raw JSON and error text.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private Jalvanor.Erp.Windows.Service.Services.AliHealth.AliHealthBlazorApiService ApiService { get; set; }
        /// <summary>
        /// Used to show error, warning and success toasts; each call is awaited before the handler
        /// goes on.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private Jalvanor.Erp.Windows.Service.Services.AppMessageService Message { get; set; }
        /// <summary>
        /// True only while OnSearchClick is waiting on the API; it drives the Loading state of the
        /// search button.
        /// </summary>
        private bool vLoading;
        /// <summary>
        /// Gates the result card in ExtraContent and hides the placeholder in TableContent; it is
        /// set true only after the response passes every success check.
        /// </summary>
        private bool vResultShown;
        /// <summary>
        /// Raw response text passed to TraceApiResultPanel; it is kept even when the call fails, so
        /// the panel can show what came back.
        /// </summary>
        private string? vRawJson;
        /// <summary>
        /// Error text for TraceApiResultPanel; it is null when no error has occurred since the last
        /// search or reset.
        /// </summary>
        private string? vError;
        /// <summary>
        /// Starts as an empty string rather than null, so the IsNullOrWhiteSpace checks and the
        /// href binding never see null.
        /// </summary>
        private string vDownloadUrl = "";
        #pragma warning disable 1998
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // The sequence numbers passed to each builder call are fixed constants; Blazor diffs
            // render trees by these, so they must stay stable across renders.
            __builder.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.FrameContainer>(0);
            __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddMarkupContent(2, "<div class=\"page-title\">重点追溯品种明细下载</div>\n    ");
                __builder2.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.ListPageLayout>(3);
                // Passing false hides the layout's toolbar, leaving only the search, extra and
                // table slots filled below.
                __builder2.AddAttribute(4, "ShowToolbar", 
#nullable restore
#line 122 "D:\ProjectGit2017\Jalvanor.Erp.Windows\Pages\Management\Trace\TraceGetKeyFlagDrugInfoDownloadUrl.razor"
                             false

#line default
#line hidden
#nullable disable
                );
                __builder2.AddAttribute(5, "SearchContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenElement(6, "div");
                    __builder3.AddAttribute(7, "class", "flex gap-4 flex-wrap items-center");
                    __builder3.AddMarkupContent(8, "<span class=\"trace-api-inline-label\">企业 ID</span>\n                ");
                    // Renders an AntDesign Input through the TypeInference helper, whose value
                    // type is inferred as string; it shows RefEntId, or the "not configured" text
                    // when empty, and is disabled, so it is display-only.
                    __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Trace.TraceGetKeyFlagDrugInfoDownloadUrl.TypeInference.CreateAntDesign_Input_0(__builder3, 9, 10, 
#nullable restore
#line 126 "D:\ProjectGit2017\Jalvanor.Erp.Windows\Pages\Management\Trace\TraceGetKeyFlagDrugInfoDownloadUrl.razor"
                                                     string.IsNullOrEmpty(ApiService.RefEntId) ? "（未配置）" : ApiService.RefEntId

#line default
#line hidden
#nullable disable
                    , 11, 
#nullable restore
#line 128 "D:\ProjectGit2017\Jalvanor.Erp.Windows\Pages\Management\Trace\TraceGetKeyFlagDrugInfoDownloadUrl.razor"
                      true

#line default
#line hidden
#nullable disable
                    , 12, "width: 280px;");
                    __builder3.AddMarkupContent(13, "\n                ");
                    __builder3.OpenComponent<AntDesign.Button>(14);
                    __builder3.AddAttribute(15, "Type", "primary");
                    // While vLoading is true the button shows its loading state; OnSearchClick
                    // sets it and then calls StateHasChanged so the change is visible before the
                    // await.
                    __builder3.AddAttribute(16, "Loading", 
#nullable restore
#line 133 "D:\ProjectGit2017\Jalvanor.Erp.Windows\Pages\Management\Trace\TraceGetKeyFlagDrugInfoDownloadUrl.razor"
                                              vLoading

#line default
#line hidden
#nullable disable
                    );
                    // EventCallback.Factory.Create with this as receiver makes Blazor re-render
                    // the component after OnSearchClick finishes, in addition to its own
                    // StateHasChanged calls.
                    __builder3.AddAttribute(17, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 135 "D:\ProjectGit2017\Jalvanor.Erp.Windows\Pages\Management\Trace\TraceGetKeyFlagDrugInfoDownloadUrl.razor"
                                                           OnSearchClick

#line default
#line hidden
#nullable disable
                    ));
                    __builder3.AddAttribute(18, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddMarkupContent(19, "获取下载链接");
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(20, "\n                ");
                    __builder3.OpenComponent<AntDesign.Button>(21);
                    // OnResetClick has no StateHasChanged of its own; the re-render after this
                    // callback is what clears the result card from the screen.
                    __builder3.AddAttribute(22, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 138 "D:\ProjectGit2017\Jalvanor.Erp.Windows\Pages\Management\Trace\TraceGetKeyFlagDrugInfoDownloadUrl.razor"
                                                          OnResetClick

#line default
#line hidden
#nullable disable
                    ));
                    __builder3.AddAttribute(23, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddMarkupContent(24, "重置");
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(25, "\n                ");
                    // The hint tells the user the ID is read from settings, matching the disabled
                    // input above; nothing on this page edits it.
                    __builder3.AddMarkupContent(26, "<span class=\"trace-api-hint\">RefEntId 自动从系统设置读取</span>");
                    __builder3.CloseElement();
                }
                ));
                // ExtraContent holds the result card; nothing is drawn here until a search has
                // passed all success checks.
                __builder2.AddAttribute(27, "ExtraContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
#nullable restore
#line 142 "D:\ProjectGit2017\Jalvanor.Erp.Windows\Pages\Management\Trace\TraceGetKeyFlagDrugInfoDownloadUrl.razor"
                     // vResultShown false covers both never-searched and failed searches; in both
                     // cases this slot stays empty.
                     if (vResultShown)
                    {
                        // A successful call can still yield an empty URL; that case takes the else
                        // branch and shows an orange tag instead of the link and buttons.
                        if (!string.IsNullOrWhiteSpace(vDownloadUrl))
                        {

#line default
#line hidden
#nullable disable

                            __builder3.OpenElement(28, "div");
                            __builder3.AddAttribute(29, "class", "trace-api-result-card");
                            __builder3.OpenElement(30, "div");
                            __builder3.AddAttribute(31, "style", "display:flex; justify-content:space-between; align-items:center; margin-bottom:8px;");
                            __builder3.AddMarkupContent(32, "<div class=\"trace-api-result-title\">下载地址</div>\n                            ");
                            __builder3.OpenElement(33, "div");
                            __builder3.AddAttribute(34, "style", "display:flex; gap:8px; align-items:center;");
                            __builder3.OpenComponent<AntDesign.Tag>(35);
                            __builder3.AddAttribute(36, "Color", "green");
                            __builder3.AddAttribute(37, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                                __builder4.AddMarkupContent(38, "已获取");
                            }
                            ));
                            __builder3.CloseComponent();
                            __builder3.AddMarkupContent(39, "\n                                ");
                            __builder3.AddMarkupContent(40, "<span class=\"trace-api-hint\">链接通常有时效性，建议立即下载</span>");
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                            __builder3.AddMarkupContent(41, "\n                        ");
                            __builder3.OpenElement(42, "div");
                            __builder3.AddAttribute(43, "class", "trace-api-result-value trace-api-result-url");
                            __builder3.OpenElement(44, "a");
                            // The same vDownloadUrl is used for the href and the visible text;
                            // Blazor encodes the text content, so the URL is shown as plain text.
                            __builder3.AddAttribute(45, "href", 
#nullable restore
#line 154 "D:\ProjectGit2017\Jalvanor.Erp.Windows\Pages\Management\Trace\TraceGetKeyFlagDrugInfoDownloadUrl.razor"
                                              vDownloadUrl

#line default
#line hidden
#nullable disable
                            );
                            // target _blank with rel noopener noreferrer opens the link in a new
                            // tab without giving that tab a handle back to this window.
                            __builder3.AddAttribute(46, "target", "_blank");
                            __builder3.AddAttribute(47, "rel", "noopener noreferrer");
                            __builder3.AddContent(48, 
#nullable restore
#line 154 "D:\ProjectGit2017\Jalvanor.Erp.Windows\Pages\Management\Trace\TraceGetKeyFlagDrugInfoDownloadUrl.razor"
                                                                                              vDownloadUrl

#line default
#line hidden
#nullable disable
                            );
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                            __builder3.AddMarkupContent(49, "\n                        ");
                            __builder3.OpenElement(50, "div");
                            __builder3.AddAttribute(51, "style", "margin-top:12px; display:flex; gap:8px;");
                            // The open and copy buttons exist only inside this branch, so their
                            // handlers run only when a non-blank URL was stored.
                            __builder3.OpenComponent<AntDesign.Button>(52);
                            __builder3.AddAttribute(53, "Type", "primary");
                            __builder3.AddAttribute(54, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 157 "D:\ProjectGit2017\Jalvanor.Erp.Windows\Pages\Management\Trace\TraceGetKeyFlagDrugInfoDownloadUrl.razor"
                                                                          OnOpenInNewTabClick

#line default
#line hidden
#nullable disable
                            ));
                            __builder3.AddAttribute(55, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                                __builder4.AddMarkupContent(56, "在新窗口打开");
                            }
                            ));
                            __builder3.CloseComponent();
                            __builder3.AddMarkupContent(57, "\n                            ");
                            __builder3.OpenComponent<AntDesign.Button>(58);
                            __builder3.AddAttribute(59, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 159 "D:\ProjectGit2017\Jalvanor.Erp.Windows\Pages\Management\Trace\TraceGetKeyFlagDrugInfoDownloadUrl.razor"
                                                            OnCopyUrlClick

#line default
#line hidden
#nullable disable
                            ));
                            __builder3.AddAttribute(60, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                                __builder4.AddMarkupContent(61, "复制链接");
                            }
                            ));
                            __builder3.CloseComponent();
                            __builder3.CloseElement();
                            __builder3.CloseElement();
                        }
                        else
                        {

#line default
#line hidden
#nullable disable

                            // Reached only when the API reported success but Model.Url was null or
                            // blank, matching the Warning toast raised in OnSearchClick.
                            __builder3.OpenElement(62, "div");
                            __builder3.AddAttribute(63, "class", "trace-api-result-card");
                            __builder3.AddMarkupContent(64, "<div class=\"trace-api-result-title\">未获取到下载地址</div>\n                        ");
                            __builder3.OpenComponent<AntDesign.Tag>(65);
                            __builder3.AddAttribute(66, "Color", "orange");
                            __builder3.AddAttribute(67, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                                __builder4.AddMarkupContent(68, "接口未返回下载地址");
                            }
                            ));
                            __builder3.CloseComponent();
                            __builder3.CloseElement();
#nullable restore
#line 169 "D:\ProjectGit2017\Jalvanor.Erp.Windows\Pages\Management\Trace\TraceGetKeyFlagDrugInfoDownloadUrl.razor"
                        }
                    }

#line default
#line hidden
#nullable disable
                }
                ));
                // TableContent always renders the result panel; the placeholder text is added
                // above it only before any successful search.
                __builder2.AddAttribute(69, "TableContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
#nullable restore
#line 175 "D:\ProjectGit2017\Jalvanor.Erp.Windows\Pages\Management\Trace\TraceGetKeyFlagDrugInfoDownloadUrl.razor"
                     // After a failed search vResultShown stays false, so the placeholder is shown
                     // again while the panel below shows vRawJson and vError.
                     if (!vResultShown)
                    {

#line default
#line hidden
#nullable disable
                        __builder3.AddMarkupContent(70, "<div class=\"trace-api-placeholder\">点击「获取下载链接」按钮获取重点追溯品种明细下载地址</div>");
#nullable restore
#line 178 "D:\ProjectGit2017\Jalvanor.Erp.Windows\Pages\Management\Trace\TraceGetKeyFlagDrugInfoDownloadUrl.razor"
                    }

#line default
#line hidden
#nullable disable
                    // The panel gets the raw JSON and error on every render, so after a failure
                    // the user still sees the response body next to the message.
                    __builder3.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.Components.TraceApiResultPanel>(71);
                    __builder3.AddAttribute(72, "RawJson", 
#nullable restore
#line 181 "D:\ProjectGit2017\Jalvanor.Erp.Windows\Pages\Management\Trace\TraceGetKeyFlagDrugInfoDownloadUrl.razor"
                      vRawJson

#line default
#line hidden
#nullable disable
                    );
                    __builder3.AddAttribute(73, "Error", 
#nullable restore
#line 182 "D:\ProjectGit2017\Jalvanor.Erp.Windows\Pages\Management\Trace\TraceGetKeyFlagDrugInfoDownloadUrl.razor"
                      vError

#line default
#line hidden
#nullable disable
                    );
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(74, "\n\n");
            // The style block is emitted as a plain style element after the frame, so its class
            // rules apply to the markup above and to any other element that uses the same class
            // names.
            __builder.AddMarkupContent(75, "<style>\n    .trace-api-inline-label {\n        font-weight: 500;\n        color: #262626;\n        font-size: 13px;\n        white-space: nowrap;\n    }\n\n    .trace-api-hint {\n        font-size: 12px;\n        color: #8c8c8c;\n        white-space: nowrap;\n    }\n\n    .trace-api-result-card {\n        background: #fff;\n        padding: 16px 20px;\n        border: 1px solid #e8e8e8;\n        border-radius: 4px;\n        margin-bottom: 12px;\n    }\n\n    .trace-api-result-title {\n        font-size: 13px;\n        color: #8c8c8c;\n        margin-bottom: 8px;\n    }\n\n    .trace-api-result-value {\n        font-size: 18px;\n        font-weight: 500;\n        color: #262626;\n    }\n\n    .trace-api-result-url {\n        font-family: \'Consolas\', monospace;\n        word-break: break-all;\n        font-size: 13px;\n    }\n\n    .trace-api-result-url a {\n        color: #1890ff;\n        text-decoration: underline;\n    }\n\n    .trace-api-placeholder {\n        padding: 24px;\n        text-align: center;\n        color: #bfbfbf;\n        font-size: 13px;\n    }\n</style>");
        }
        #pragma warning restore 1998

#line 191 "D:\ProjectGit2017\Jalvanor.Erp.Windows\Pages\Management\Trace\TraceGetKeyFlagDrugInfoDownloadUrl.razor"
       
    /// <summary>
    /// 查询
    /// </summary>
    private async Task OnSearchClick()
    {
        // Only RefEntId is checked here even though the message names all three settings; when it
        // is blank no request is built and no state is changed.
        if (string.IsNullOrWhiteSpace(ApiService.RefEntId))
        {
            await Message.Error("请先在「码上放心设置」中配置 AppKey/AppSecret/RefEntId");
            return;
        }

        // Clearing every result field before the call hides the previous URL card, so stale data
        // never stays on screen beside a new error.
        vLoading = true;
        vResultShown = false;
        vRawJson = null;
        vError = null;
        vDownloadUrl = "";
        // StateHasChanged is needed here because the component would otherwise not re-render until
        // the handler completes, and the spinner would never appear.
        StateHasChanged();

        try
        {
            // The request carries only the enterprise ID; it has no filter or paging fields, so
            // each search asks for the same link.
            var request = new Top.Api.Request.AlibabaAlihealthDrugtraceTopLsydGetkeyflagdruginfoDownloadurlRequest
            {
                RefEntId = ApiService.RefEntId
            };

            // Deconstructs the tuple from ExecuteAsync; the code treats a non-null error as
            // failure whatever response holds.
            var (response, rawJson, error) = await ApiService.ExecuteAsync(request);
            // Stored before any check so that even the failure paths below pass the raw body and
            // error on to the panel.
            vRawJson = rawJson;
            vError = error;

            // Each early return inside try still runs the finally block, so the spinner is cleared
            // and the page re-renders on every path.
            if (error != null)
            {
                await Message.Error(error);
                return;
            }

            // A null response or null Result counts as failure; vError is replaced with a fixed
            // message, while vRawJson keeps the body for inspection.
            if (response?.Result == null)
            {
                vError = "接口未返回 result";
                await Message.Error(vError);
                return;
            }
            // With Success false, the code and text are joined with a full-width colon, for
            // example MsgCode "E1" and MsgInfo "denied" give "E1：denied".
            if (!response.Result.Success)
            {
                vError = $"{response.Result.MsgCode}：{response.Result.MsgInfo}";
                await Message.Error(vError);
                return;
            }

            // A null Model or null Url both become an empty string, keeping the invariant that
            // vDownloadUrl is never null.
            vDownloadUrl = response.Result.Model?.Url ?? string.Empty;
            // Set only here, after the success checks, so the result card appears only for
            // successful calls, whether or not a URL came back.
            vResultShown = true;

            if (string.IsNullOrWhiteSpace(vDownloadUrl))
            {
                await Message.Warning("接口调用成功，但未返回下载地址");
            }
            else
            {
                await Message.Success("下载链接获取成功");
            }
        }
        catch (Exception ex)
        {
            vError = ex.Message;
            await Message.Error($"查询失败: {ex.Message}");
        }
        finally
        {
            // Always reached, including after the early returns and the catch, so the button never
            // stays stuck in its loading state.
            vLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// 重置
    /// </summary>
    private void OnResetClick()
    {
        // Clears the same fields as the start of OnSearchClick but leaves vLoading alone; a search
        // still running will later write its own results over these.
        vResultShown = false;
        vRawJson = null;
        vError = null;
        vDownloadUrl = "";
    }

    /// <summary>
    /// 复制下载链接
    /// </summary>
    private async Task OnCopyUrlClick()
    {
        try
        {
            // Passes the URL to navigator.clipboard.writeText by name; browser refusals, such as a
            // denied clipboard permission, surface as exceptions caught below.
            await JS.InvokeVoidAsync("navigator.clipboard.writeText", vDownloadUrl ?? string.Empty);
            await Message.Success("已复制下载链接");
        }
        catch (Exception ex)
        {
            await Message.Error($"复制失败: {ex.Message}");
        }
    }

    /// <summary>
    /// 在新窗口打开下载链接
    /// </summary>
    private async Task OnOpenInNewTabClick()
    {
        // The open button is only drawn when the URL is non-blank, but the check still prevents
        // window.open with an empty address.
        if (string.IsNullOrWhiteSpace(vDownloadUrl))
        {
            await Message.Warning("无下载地址");
            return;
        }
        try
        {
            // The third argument is the window features string; noopener and noreferrer match the
            // rel attribute on the rendered link.
            await JS.InvokeVoidAsync("window.open", vDownloadUrl, "_blank", "noopener,noreferrer");
        }
        catch (Exception ex)
        {
            await Message.Error($"打开失败: {ex.Message}");
        }
    }

#line default
#line hidden
#nullable disable
    }
}
namespace __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Trace.TraceGetKeyFlagDrugInfoDownloadUrl
{
    #line hidden
    /// <summary>
    /// Lets the search bar create AntDesign.Input without naming its type argument; TValue is taken
    /// from the value passed in, which is a string here.
    /// </summary>
    internal static class TypeInference
    {
        /// <summary>
        /// The seq arguments are the fixed sequence numbers from the call site, so the input keeps
        /// the same render-tree positions it would have if opened inline.
        /// </summary>
        public static void CreateAntDesign_Input_0<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, TValue __arg0, int __seq1, global::System.Boolean __arg1, int __seq2, global::System.String __arg2)
        {
        // Opens the generic Input with the inferred TValue and sets Value, Disabled and Style in
        // that order before closing it; every opened component must be closed.
        __builder.OpenComponent<global::AntDesign.Input<TValue>>(seq);
        __builder.AddAttribute(__seq0, "Value", __arg0);
        __builder.AddAttribute(__seq1, "Disabled", __arg1);
        __builder.AddAttribute(__seq2, "Style", __arg2);
        __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
