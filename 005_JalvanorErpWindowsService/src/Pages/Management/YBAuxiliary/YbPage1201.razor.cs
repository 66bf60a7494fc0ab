/*
 * Lets a user pick one of two dictionary types, runs a query through the injected medical service
 * on a background thread, and shows the returned rows in a scrolling table. The render method lays
 * out a list page with search, button and table regions. It binds the select to vDictType, the
 * search button to OnSearchClick, reset to OnResetClick and the ghost button to
 * OnDownloadLocalClick. Those handlers share vDictType, Loading and TableData: OnSearchClick fills
 * TableData and toggles Loading, which both the search button and a table overlay read on the next
 * render. The static helpers at the end open each table column with its title, width and bound
 * field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary
{
    /// <summary>
    /// Component whose whole UI comes from BuildRenderTree below. Each render reads the current
    /// field values, so a handler changes what is shown by changing vDictType, Loading or TableData
    /// and letting the page re-render.
    /// </summary>
    public class YbPage1201 : ComponentBase
    {
        /// <summary>
        /// Supplies SignNo, which goes into every query as sign_no.
        /// </summary>
        [Inject]
        private ICurrentUser CurrentUser { get; set; } = default!;

        /// <summary>
        /// Runs the dictionary query. DictionaryQuery takes its parameter by ref and is called on a
        /// pool thread.
        /// </summary>
        [Inject]
        private IMedicalSiService Si { get; set; } = default!;

        /// <summary>
        /// Shows the warning, error and info messages; the search and download handlers await it
        /// before returning early.
        /// </summary>
        [Inject]
        private AppMessageService Message { get; set; } = default!;

        /// <summary>
        /// Selected dictionary type, two-way bound to the select. An empty value means nothing is
        /// chosen and blocks the search.
        /// </summary>
        private string vDictType = "";
        /// <summary>
        /// True while a query runs; drives the spinner on the search button and the overlay over
        /// the table.
        /// </summary>
        private bool Loading = false;
        /// <summary>
        /// Rows shown in the table and the source of the row numbers. Search and reset replace the
        /// list as a whole rather than modifying it.
        /// </summary>
        private List<medinsinfo> TableData = new();

        /// <summary>
        /// The two choices offered in the select. Value is what reaches para.Type; Label is only
        /// displayed.
        /// </summary>
        private List<SelectOptionItem> DictTypeOptions = new()
        {
            new SelectOptionItem { Value = "01", Label = "01-基础项目查核" },
            new SelectOptionItem { Value = "99", Label = "99-其他查核" }
        };

        /// <summary>
        /// Value/label pair used only to build the select options.
        /// </summary>
        private class SelectOptionItem
        {
            public string Value { get; set; } = "";
            public string Label { get; set; } = "";
        }

        /// <summary>
        /// Describes the page on each render. The integer arguments are sequence numbers the
        /// renderer diffs by, so each must stay a fixed literal tied to its position; renumbering
        /// or reusing one makes the diff match the wrong frames.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Everything below is handed to the layout as four named fragments, and the layout
            // decides where each appears.
            __builder.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.ListPageLayout>(0);
            __builder.AddAttribute(1, "SearchContent", 
                (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                {
                    // Label and select for the dictionary type.
                    __builder2.OpenElement(2, "div");
                    __builder2.AddAttribute(3, "class", "search-field");
                    __builder2.AddMarkupContent(4, "<span class=\"search-field-label\">字典类型:</span>\r\n                ");
                    __builder2.OpenComponent<global::AntDesign.Select<string, string>>(5);
                    __builder2.AddAttribute(6, "Placeholder", "请选择字典类型");
                    __builder2.AddAttribute(7, "Style", "width: 240px;");
                    __builder2.AddAttribute(8, "AllowClear", true);
                    __builder2.AddAttribute(9, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(this.vDictType));
                    // Writes the picked value back into vDictType. The select and OnSearchClick
                    // both read that same field, so the search always uses what is shown.
                    __builder2.AddAttribute(10, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, ((global::Microsoft.AspNetCore.Components.EventCallback<string>)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => vDictType = __value, vDictType))))));
                    // Tells the select which field it is bound to, as two-way binding expects.
                    __builder2.AddAttribute(11, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => this.vDictType));
                    __builder2.AddAttribute(12, "SelectOptions", 
                        Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.RenderFragment>((Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                        {
                            // One option per entry of DictTypeOptions, in list order. Sequence
                            // number 13 is reused inside the loop, which is how repeated items are
                            // rendered.
                            foreach (var item in DictTypeOptions)
                            {
                                __builder3.OpenComponent<global::AntDesign.SelectOption<string, string>>(13);
                                __builder3.AddAttribute(14, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(item.Value));
                                __builder3.AddAttribute(15, "Label", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(item.Label));
                                __builder3.CloseComponent();
                            }
                        })));
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(16, "\r\n            ");
                    __builder2.OpenComponent<global::AntDesign.Button>(17);
                    __builder2.AddAttribute(18, "Type", "primary");
                    // Bound to the async handler, so the callback awaits it and re-renders when it
                    // completes. This adds to the re-renders that OnSearchClick requests itself.
                    __builder2.AddAttribute(19, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new global::System.Func<global::System.Threading.Tasks.Task>(OnSearchClick))));
                    // The button shows a spinner while Loading is true. The handler sets Loading
                    // before the query and clears it in finally.
                    __builder2.AddAttribute(20, "Loading", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(this.Loading));
                    __builder2.AddAttribute(21, "ChildContent", 
                        Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.RenderFragment>((Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                        {
                            __builder3.AddMarkupContent(22, "查询");
                        })));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(23, "\r\n            ");
                    __builder2.OpenComponent<global::AntDesign.Button>(24);
                    // Plain Action handler. The page still re-renders after it, since the
                    // callback's receiver is this component.
                    __builder2.AddAttribute(25, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new global::System.Action(OnResetClick))));
                    __builder2.AddAttribute(26, "ChildContent", 
                        Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.RenderFragment>((Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                        {
                            __builder3.AddMarkupContent(27, "重置");
                        })));
                    __builder2.CloseComponent();
                })
            );
            __builder.AddAttribute(28, "ButtonContent", 
                (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                {
                    __builder2.OpenComponent<global::AntDesign.Button>(29);
                    // Ghost-styled button that only checks for rows and shows a message.
                    __builder2.AddAttribute(30, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new global::System.Func<global::System.Threading.Tasks.Task>(OnDownloadLocalClick))));
                    __builder2.AddAttribute(31, "Ghost", true);
                    __builder2.AddAttribute(32, "ChildContent", 
                        Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.RenderFragment>((Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                        {
                            __builder3.AddMarkupContent(33, "下载到本地");
                        })));
                    __builder2.CloseComponent();
                })
            );
            __builder.AddAttribute(34, "TableContent", 
                (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                {
                    // Rows come straight from TableData. With pagination off, virtual scrolling at
                    // a fixed 600px height keeps a large result from rendering every row at once.
                    __builder2.OpenComponent<global::BootstrapBlazor.Components.Table<Jalvanor.Erp.Models.YiBao.SdkDto.medinsinfo>>(35);
                    __builder2.AddAttribute(36, "Items", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.IEnumerable<Jalvanor.Erp.Models.YiBao.SdkDto.medinsinfo>>(this.TableData));
                    __builder2.AddAttribute(37, "IsBordered", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    __builder2.AddAttribute(38, "ShowEmpty", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    // Shown whenever TableData is empty, including before the first query and
                    // after a reset.
                    __builder2.AddAttribute(39, "EmptyText", "未查询到相关数据");
                    __builder2.AddAttribute(40, "IsMultipleSelect", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                    __builder2.AddAttribute(41, "ShowToolbar", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                    __builder2.AddAttribute(42, "ShowSearch", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                    __builder2.AddAttribute(43, "ShowExtendButtons", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                    __builder2.AddAttribute(44, "ShowDefaultButtons", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                    __builder2.AddAttribute(45, "IsPagination", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                    __builder2.AddAttribute(46, "ClickToSelect", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    __builder2.AddAttribute(47, "ScrollMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::BootstrapBlazor.Components.ScrollMode>(global::BootstrapBlazor.Components.ScrollMode.Virtual));
                    __builder2.AddAttribute(48, "Height", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Nullable<int>>(600));
                    __builder2.AddAttribute(49, "TableColumns", 
                        Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.RenderFragment<Jalvanor.Erp.Models.YiBao.SdkDto.medinsinfo>>((context) => (__builder3) =>
                        {
                            __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary.YbPage1201.TypeInference.CreateTableColumn_0<Jalvanor.Erp.Models.YiBao.SdkDto.medinsinfo, string>(__builder3, 50, null, 51, "序号", 52, 60, 53, global::BootstrapBlazor.Components.Alignment.Center, 54, context.fixmedins_code, 55, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.fixmedins_code = __value, context.fixmedins_code), 56, () => context.fixmedins_code, 57, 
                            Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.RenderFragment<global::BootstrapBlazor.Components.TableColumnContext<Jalvanor.Erp.Models.YiBao.SdkDto.medinsinfo, string>>>((item) => (__builder4) =>
                            {
                            __builder4.AddContent(58, TableData.IndexOf(item.Row) + 1);
                            }));
                            __builder3.AddMarkupContent(59, "\r\n                    ");
                            // The remaining columns bind one string property each, and their
                            // FieldChanged callbacks write edits straight back to that property of
                            // the row.
                            __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary.YbPage1201.TypeInference.CreateTableColumn_1<Jalvanor.Erp.Models.YiBao.SdkDto.medinsinfo, string>(__builder3, 60, null, 61, "定点医药机构编号", 62, 180, 63, context.fixmedins_code, 64, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.fixmedins_code = __value, context.fixmedins_code), 65, () => context.fixmedins_code);
                            __builder3.AddMarkupContent(66, "\r\n                    ");
                            __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary.YbPage1201.TypeInference.CreateTableColumn_2<Jalvanor.Erp.Models.YiBao.SdkDto.medinsinfo, string>(__builder3, 67, null, 68, "定点医药机构名称", 69, 220, 70, context.fixmedins_name, 71, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.fixmedins_name = __value, context.fixmedins_name), 72, () => context.fixmedins_name);
                            __builder3.AddMarkupContent(73, "\r\n                    ");
                            __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary.YbPage1201.TypeInference.CreateTableColumn_3<Jalvanor.Erp.Models.YiBao.SdkDto.medinsinfo, string>(__builder3, 74, null, 75, "统一社会信用代码", 76, 200, 77, context.uscc, 78, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.uscc = __value, context.uscc), 79, () => context.uscc);
                            __builder3.AddMarkupContent(80, "\r\n                    ");
                            __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary.YbPage1201.TypeInference.CreateTableColumn_4<Jalvanor.Erp.Models.YiBao.SdkDto.medinsinfo, string>(__builder3, 81, null, 82, "定点医疗服务机构类型", 83, 180, 84, context.fixmedins_type, 85, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.fixmedins_type = __value, context.fixmedins_type), 86, () => context.fixmedins_type);
                            __builder3.AddMarkupContent(87, "\r\n                    ");
                            __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary.YbPage1201.TypeInference.CreateTableColumn_5<Jalvanor.Erp.Models.YiBao.SdkDto.medinsinfo, string>(__builder3, 88, null, 89, "医院等级", 90, 120, 91, context.hosp_lv, 92, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.hosp_lv = __value, context.hosp_lv), 93, () => context.hosp_lv);
                        }));
                    __builder2.CloseComponent();
                    // The overlay is added after the table in the same fragment, so it appears
                    // over the table content only while a query runs.
                    if (this.Loading)
                    {
                        __builder2.AddMarkupContent(94, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
                    }
                })
            );
            // Left empty, so the layout gets no pagination and the table shows all rows by
            // scrolling.
            __builder.AddAttribute(95, "PaginationContent", 
                (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                {
                })
            );
            __builder.CloseComponent();
        }

        /// <summary>
        /// Validates the input, shows the loading state, calls the service off the UI thread, then
        /// turns the result into rows. TableData changes only on success; an error message or an
        /// exception leaves the previous rows in place.
        /// </summary>
        private async Task OnSearchClick()
        {
            // Validation happens before Loading is set, so an empty selection never shows the
            // spinner. The selected type goes to the service with infno and sign_no.
            if (string.IsNullOrEmpty(vDictType))
            {
                await Message.Warning("请选择字典类型");
                return;
            }

            Loading = true;
            // Renders now, so the spinner is visible during the background call and not only after
            // it.
            await InvokeAsync(StateHasChanged);

            try
            {
                // The code relies on the constructor creating Input, and on Output being set once
                // the query returns, since both are dereferenced without null checks.
                var para = new SiInterfaceParameter();
                para.Input.infno = "1201";
                para.Input.sign_no = CurrentUser.SignNo;
                // Type carries the chosen option value, "01" or "99".
                para.Type = vDictType;

                // para is captured by the lambda, so the ref inside writes to the same variable
                // the code below reads; if DictionaryQuery replaces the object, the later checks
                // see the new one. Task.Run keeps the synchronous call from blocking the page
                // while it runs.
                await Task.Run(() => {
                    Si.DictionaryQuery(ref para);
                });

                // A non-empty Error takes precedence over any rows. The return still passes
                // through finally, so Loading is reset.
                if (!string.IsNullOrEmpty(para.Output.Error))
                {
                    await Message.Error("查询失败: " + para.Output.Error);
                    return;
                }

                if (para.Output.listObject != null)
                {
                    // Round-trips listObject through JSON to turn whatever shape it holds into
                    // medinsinfo rows, matched by property name. A JSON null result falls back to
                    // an empty list.
                    var json = JsonConvert.SerializeObject(para.Output.listObject);
                    TableData = JsonConvert.DeserializeObject<List<medinsinfo>>(json) ?? new List<medinsinfo>();
                }
                else
                {
                    // A missing list counts as a successful empty result and clears the table.
                    TableData = new List<medinsinfo>();
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the service call or the JSON conversion end here. The message is
                // shown and the old rows stay.
                await Message.Error("查询失败: " + ex.Message);
            }
            finally
            {
                // Runs on success, on error and on exception alike, so the spinner is turned off
                // on every path.
                Loading = false;
                // Re-renders through InvokeAsync because these lines run after awaits, possibly
                // off the renderer's context.
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Clears the selection and the rows but leaves Loading alone. A reset made while a search
        /// is running is overwritten when that search assigns its result.
        /// </summary>
        private void OnResetClick()
        {
            vDictType = "";
            TableData = new List<medinsinfo>();
        }

        /// <summary>
        /// Never writes any data. With no rows it warns; otherwise it only shows an info message
        /// saying the save has to happen on the client side.
        /// </summary>
        private async Task OnDownloadLocalClick()
        {
            if (!TableData.Any())
            {
                await Message.Warning("请先查询数据后再下载");
                return;
            }
            await Message.Info("下载到本地功能需要在客户端执行（需调用本地数据库写入）");
        }
    }
}

namespace __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary.YbPage1201
{
    using global::Microsoft.AspNetCore.Components;
    using global::Microsoft.AspNetCore.Components.Rendering;
    using global::System.Linq.Expressions;
    using global::BootstrapBlazor.Components;
    #pragma warning disable 1591
    /// <summary>
    /// Helpers that open the table columns of YbPage1201 (text, width, then the bound field); the unused argument after
    /// seq stands for the table's rows, from which TItem is passed down.
    /// </summary>
    internal static class TypeInference
    {
        /// <summary>
        /// Opens the row-number column. Like the others it sets the text, the width and the field
        /// binding; it also adds center alignment and the template that replaces the field's value
        /// in each cell.
        /// </summary>
        public static void CreateTableColumn_0<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int __arg1, int __seq2, Alignment __arg2, int __seq3, TValue __arg3, int __seq4, EventCallback<TValue> __arg4, int __seq5, Expression<Func<TValue>> __arg5, int __seq6, RenderFragment<TableColumnContext<TItem, TValue>> __arg6)
        {
            __builder.OpenComponent<TableColumn<TItem, TValue>>(seq);
            __builder.AddAttribute(__seq0, "Text", __arg0);
            __builder.AddAttribute(__seq1, "Width", __arg1);
            __builder.AddAttribute(__seq2, "Align", __arg2);
            __builder.AddAttribute(__seq3, "Field", __arg3);
            __builder.AddAttribute(__seq4, "FieldChanged", __arg4);
            __builder.AddAttribute(__seq5, "FieldExpression", __arg5);
            __builder.AddAttribute(__seq6, "Template", __arg6);
            __builder.CloseComponent();
        }

        /// <summary>
        /// Shared body for the plain columns: title, width and two-way field binding. There is no
        /// template, so each cell shows the bound value.
        /// </summary>
        public static void CreateTableColumn_1<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int __arg1, int __seq2, TValue __arg2, int __seq3, EventCallback<TValue> __arg3, int __seq4, Expression<Func<TValue>> __arg4)
        {
            __builder.OpenComponent<TableColumn<TItem, TValue>>(seq);
            __builder.AddAttribute(__seq0, "Text", __arg0);
            __builder.AddAttribute(__seq1, "Width", __arg1);
            __builder.AddAttribute(__seq2, "Field", __arg2);
            __builder.AddAttribute(__seq3, "FieldChanged", __arg3);
            __builder.AddAttribute(__seq4, "FieldExpression", __arg4);
            __builder.CloseComponent();
        }

        /// <summary>
        /// Forwards unchanged to CreateTableColumn_1. Each plain column has its own entry point,
        /// and all of them do the same work.
        /// </summary>
        public static void CreateTableColumn_2<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int __arg1, int __seq2, TValue __arg2, int __seq3, EventCallback<TValue> __arg3, int __seq4, Expression<Func<TValue>> __arg4)
            => CreateTableColumn_1(__builder, seq, __syntheticArg0, __seq0, __arg0, __seq1, __arg1, __seq2, __arg2, __seq3, __arg3, __seq4, __arg4);

        public static void CreateTableColumn_3<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int __arg1, int __seq2, TValue __arg2, int __seq3, EventCallback<TValue> __arg3, int __seq4, Expression<Func<TValue>> __arg4)
            => CreateTableColumn_1(__builder, seq, __syntheticArg0, __seq0, __arg0, __seq1, __arg1, __seq2, __arg2, __seq3, __arg3, __seq4, __arg4);

        public static void CreateTableColumn_4<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int __arg1, int __seq2, TValue __arg2, int __seq3, EventCallback<TValue> __arg3, int __seq4, Expression<Func<TValue>> __arg4)
            => CreateTableColumn_1(__builder, seq, __syntheticArg0, __seq0, __arg0, __seq1, __arg1, __seq2, __arg2, __seq3, __arg3, __seq4, __arg4);

        /// <summary>
        /// Last of the forwarding helpers, used for the hospital level column. It passes every
        /// argument through as it came.
        /// </summary>
        public static void CreateTableColumn_5<TItem, TValue>(RenderTreeBuilder __builder, int seq, IEnumerable<TItem> __syntheticArg0, int __seq0, string __arg0, int __seq1, int __arg1, int __seq2, TValue __arg2, int __seq3, EventCallback<TValue> __arg3, int __seq4, Expression<Func<TValue>> __arg4)
            => CreateTableColumn_1(__builder, seq, __syntheticArg0, __seq0, __arg0, __seq1, __arg1, __seq2, __arg2, __seq3, __arg3, __seq4, __arg4);
    }
}
