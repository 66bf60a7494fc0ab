/*
 * Shows a page that runs purchase anomaly detection for the current user's tenant and lists the
 * results, with severity and type counts, a type filter and links to detail pages. On first load
 * and on each refresh, LoadData runs PurchaseAnomalyDal.DetectAnomalies off the rendering thread
 * and stores the result in AllData. ApplyFilter then derives FilteredData from AllData and
 * vTypeFilter. BuildRenderTree reads all three fields plus Loading on every render, so every count
 * and list shown is recomputed from that state. The TypeInference helpers place each generic Radio
 * option inside the type filter's RadioGroup.
 */
#pragma warning disable 1591

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase
{
    #line default
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    #nullable restore
    #line 2 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
    using System.Text.Json;

    #line default
    #line 3 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
    using AntDesign;

    #line default
    #line 4 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
    using Jalvanor.Erp.Dals;

    #line default
    #line 5 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
    using Jalvanor.Erp.Models.Dtos;

    #line default
    #line 6 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
    using Jalvanor.Erp.Models.Common.Interfaces;

    #line default
    #line 7 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
    using Jalvanor.Erp.Windows.Service.Services;

    #line default
    #line 8 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
    using Jalvanor.Erp.Windows.Service.Shared;

    #line default
    #line 9 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
    using Microsoft.AspNetCore.Components.Web;

    #line default
    #line 10 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
    using Microsoft.AspNetCore.Components.Routing;

    #line default
    #line 11 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
    using Microsoft.JSInterop;

    #line default
    #line 12 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
    using Microsoft.AspNetCore.Components.Forms;

    #line default
    #line 13 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
    using System.Net.Http;

    #line default
    #line 14 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
    using System.Net.Http.Json;

    #line default
    #line 16 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
    using Serilog;

    #line default
    #line 17 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
    using Newtonsoft.Json;

    #line default
    #line 21 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"

    #line default
    #line 22 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"

    #line default
    /// <summary>
    /// Registers this component as a routable page, so navigating to this path inside the app
    /// renders it with no parameters.
    /// </summary>
    [Microsoft.AspNetCore.Components.RouteAttribute("/management/purchase/anomaly")]
    public class PurchaseAnomaly : ComponentBase
    {
        #pragma warning disable 1998
        /// <summary>
        /// Builds the whole page in one pass from the current field values. It runs again after
        /// each StateHasChanged and after each awaited lifecycle or event task completes, so
        /// nothing drawn here is cached between renders.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Everything on the page is passed as the FrameContainer's ChildContent fragment, with
            // one exception: the trailing style block is added after the container closes, as a
            // sibling of it.
            __builder.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.FrameContainer>(0);
            __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                // The integer passed as the first argument of each builder call is a sequence
                // number that the renderer uses to match frames between renders. The numbers must
                // stay fixed for each position in the markup, and they are not meant to be
                // renumbered for a loop iteration.
                __builder2.AddMarkupContent(2, "<div class=\"page-title\" style=\"margin-top: 16px; margin-left: 16px;\">采购异常检测</div>\r\n\r\n    ");
                __builder2.OpenElement(3, "div");
                __builder2.AddAttribute(4, "class", "p-6");
                __builder2.OpenElement(5, "div");
                // The six-column grid holds exactly six summary cards, three for severity and
                // three for anomaly type. Adding a card without changing the column count wraps it
                // onto a new row.
                __builder2.AddAttribute(6, "style", "display:grid; grid-template-columns: repeat(6, 1fr); gap:12px; margin-bottom:16px;");
                __builder2.OpenElement(7, "div");
                __builder2.AddAttribute(8, "class", "anomaly-card");
                __builder2.AddAttribute(9, "style", "border-left-color:#ff4d4f;");
                __builder2.AddMarkupContent(10, "<div class=\"anomaly-card-icon\">🔴</div>\r\n                ");
                __builder2.OpenElement(11, "div");
                __builder2.OpenElement(12, "div");
                __builder2.AddAttribute(13, "class", "anomaly-card-value");
                __builder2.AddAttribute(14, "style", "color:#ff4d4f;");
                // HighCount is a computed property that counts AllData on every render. The card
                // therefore ignores the type filter and always shows the total for the last
                // detection run.
                __builder2.AddContent(15, 
#nullable restore
#line 15 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                                                                  HighCount

#line default
#line hidden
#nullable disable
                );
                __builder2.CloseElement();
                __builder2.AddMarkupContent(16, "\r\n                    ");
                __builder2.AddMarkupContent(17, "<div class=\"anomaly-card-label\">高风险</div>");
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(18, "\r\n            ");
                __builder2.OpenElement(19, "div");
                __builder2.AddAttribute(20, "class", "anomaly-card");
                __builder2.AddAttribute(21, "style", "border-left-color:#faad14;");
                __builder2.AddMarkupContent(22, "<div class=\"anomaly-card-icon\">🟡</div>\r\n                ");
                __builder2.OpenElement(23, "div");
                __builder2.OpenElement(24, "div");
                __builder2.AddAttribute(25, "class", "anomaly-card-value");
                __builder2.AddAttribute(26, "style", "color:#faad14;");
                // MediumCount counts only items whose Severity is exactly "Medium". The comparison
                // is case-sensitive, so "medium" is not counted here.
                __builder2.AddContent(27, 
#nullable restore
#line 24 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                                                                    MediumCount

#line default
#line hidden
#nullable disable
                );
                __builder2.CloseElement();
                __builder2.AddMarkupContent(28, "\r\n                    ");
                __builder2.AddMarkupContent(29, "<div class=\"anomaly-card-label\">中风险</div>");
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(30, "\r\n            ");
                __builder2.OpenElement(31, "div");
                __builder2.AddAttribute(32, "class", "anomaly-card");
                __builder2.AddAttribute(33, "style", "border-left-color:#52c41a;");
                __builder2.AddMarkupContent(34, "<div class=\"anomaly-card-icon\">🟢</div>\r\n                ");
                __builder2.OpenElement(35, "div");
                __builder2.OpenElement(36, "div");
                __builder2.AddAttribute(37, "class", "anomaly-card-value");
                __builder2.AddAttribute(38, "style", "color:#52c41a;");
                // LowCount matches only the exact string "Low". The list below styles any severity
                // other than High or Medium as green, so such items appear green in the list
                // without being counted on this card.
                __builder2.AddContent(39, 
#nullable restore
#line 33 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                                                                   LowCount

#line default
#line hidden
#nullable disable
                );
                __builder2.CloseElement();
                __builder2.AddMarkupContent(40, "\r\n                    ");
                __builder2.AddMarkupContent(41, "<div class=\"anomaly-card-label\">低风险</div>");
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(42, "\r\n            ");
                // The three type cards drop the icon column and put the value and label directly
                // inside the card, so each card has only two children instead of an icon plus a
                // nested block.
                __builder2.OpenElement(43, "div");
                __builder2.AddAttribute(44, "class", "anomaly-card");
                __builder2.AddAttribute(45, "style", "border-left-color:#ff7875;");
                __builder2.OpenElement(46, "div");
                __builder2.AddAttribute(47, "class", "anomaly-card-value");
                // Counts PriceSpike anomalies in the unfiltered AllData on each render. For
                // example, with five anomalies of which two have this type, the card shows 2
                // whichever filter is selected.
                __builder2.AddContent(48, 
#nullable restore
#line 39 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                     AllData.Count(a => a.AnomalyType == "PriceSpike")

#line default
#line hidden
#nullable disable
                );
                __builder2.CloseElement();
                __builder2.AddMarkupContent(49, "\r\n                ");
                __builder2.AddMarkupContent(50, "<div class=\"anomaly-card-label\">价格飙升</div>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(51, "\r\n            ");
                __builder2.OpenElement(52, "div");
                __builder2.AddAttribute(53, "class", "anomaly-card");
                __builder2.AddAttribute(54, "style", "border-left-color:#722ed1;");
                __builder2.OpenElement(55, "div");
                __builder2.AddAttribute(56, "class", "anomaly-card-value");
                // Matches the type string exactly as the radio button value "QuantitySpike", so
                // renaming the type in either place breaks the link between this card and its
                // filter.
                __builder2.AddContent(57, 
#nullable restore
#line 42 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                     AllData.Count(a => a.AnomalyType == "QuantitySpike")

#line default
#line hidden
#nullable disable
                );
                __builder2.CloseElement();
                __builder2.AddMarkupContent(58, "\r\n                ");
                __builder2.AddMarkupContent(59, "<div class=\"anomaly-card-label\">数量异常</div>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(60, "\r\n            ");
                __builder2.OpenElement(61, "div");
                __builder2.AddAttribute(62, "class", "anomaly-card");
                __builder2.AddAttribute(63, "style", "border-left-color:#1890ff;");
                __builder2.OpenElement(64, "div");
                __builder2.AddAttribute(65, "class", "anomaly-card-value");
                // The filter also offers PriceDrop and SupplierConcentration, but no summary card
                // is drawn for those two types. Their totals are visible only by selecting them in
                // the filter.
                __builder2.AddContent(66, 
#nullable restore
#line 45 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                     AllData.Count(a => a.AnomalyType == "DuplicateOrder")

#line default
#line hidden
#nullable disable
                );
                __builder2.CloseElement();
                __builder2.AddMarkupContent(67, "\r\n                ");
                __builder2.AddMarkupContent(68, "<div class=\"anomaly-card-label\">重复采购</div>");
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(69, "\r\n\r\n        ");
                __builder2.OpenElement(70, "div");
                __builder2.AddAttribute(71, "class", "search-area");
                __builder2.AddAttribute(72, "style", "margin-bottom:12px;");
                __builder2.OpenElement(73, "div");
                __builder2.AddAttribute(74, "class", "search-row");
                __builder2.OpenElement(75, "div");
                __builder2.AddAttribute(76, "class", "search-conditions");
                __builder2.AddMarkupContent(77, "<div class=\"search-label\"><span>异常类型：</span></div>\r\n                    ");
                // The radio group is typed to string, and each option's Value is one of the
                // AnomalyType strings that ApplyFilter compares against, or "all".
                __builder2.OpenComponent<AntDesign.RadioGroup<string>>(78);
                __builder2.AddAttribute(79, "ButtonStyle", (Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<AntDesign.RadioButtonStyle>(
#nullable restore
#line 52 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                             RadioButtonStyle.Solid

#line default
#line hidden
#nullable disable
                )));
                __builder2.AddAttribute(80, "Class", (Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(
#nullable restore
#line 52 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                                                 "audit-status-radio"

#line default
#line hidden
#nullable disable
                )));
                // The handler discards the value it receives and calls ApplyFilter, which reads
                // vTypeFilter instead. The list therefore reflects the new choice only once the
                // two-way binding below has stored that value.
                __builder2.AddAttribute(81, "OnChange", (Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.String>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, 
#nullable restore
#line 52 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                                                                           (_ => ApplyFilter())

#line default
#line hidden
#nullable disable
                ))));
                // Value, ValueChanged and ValueExpression together form the two-way binding of
                // vTypeFilter. The field starts as "all", so the first option begins selected.
                __builder2.AddAttribute(82, "Value", (Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(
#nullable restore
#line 52 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                       vTypeFilter

#line default
#line hidden
#nullable disable
                )));
                // Writes the chosen option's value into vTypeFilter. This is the only place
                // outside the field initializer where the filter value changes.
                __builder2.AddAttribute(83, "ValueChanged", (Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.String>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => vTypeFilter = __value, vTypeFilter)))));
                // Provides an expression that identifies the bound field. Components that support
                // forms use it to tell which value they are bound to.
                __builder2.AddAttribute(84, "ValueExpression", (Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.String>>>(() => vTypeFilter)));
                __builder2.AddAttribute(85, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    // The "all" option's label shows AllData.Count, the total before filtering.
                    // The helper receives the builder, then alternating sequence numbers and
                    // values for RadioButton, Value and ChildContent.
                    global::__Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Purchase.PurchaseAnomaly.TypeInference.CreateAntDesign_Radio_0<string>(__builder3, 86, 87, 
#nullable restore
#line 54 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                             true

#line default
#line hidden
#nullable disable
                    , 88, "all", 89, (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddMarkupContent(90, "全部 (");
                        __builder4.AddContent(91, 
#nullable restore
#line 54 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                          AllData.Count

#line default
#line hidden
#nullable disable
                        );
                        __builder4.AddContent(92, ")");
                    }
                    ));
                    __builder3.AddMarkupContent(93, "\r\n                        ");
                    // Each option below passes true for RadioButton, which draws it as a button
                    // inside the Solid-styled group, and passes a Value that must equal an
                    // AnomalyType string for filtering to match.
                    global::__Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Purchase.PurchaseAnomaly.TypeInference.CreateAntDesign_Radio_1<string>(__builder3, 94, 95, 
#nullable restore
#line 55 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                 true

#line default
#line hidden
#nullable disable
                    , 96, "PriceSpike", 97, (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddMarkupContent(98, "价格飙升");
                    }
                    ));
                    __builder3.AddMarkupContent(99, "\r\n                        ");
                    // "PriceDrop" is one of the two filter values that has no summary card above,
                    // yet it still filters AllData in the same way as the others.
                    global::__Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Purchase.PurchaseAnomaly.TypeInference.CreateAntDesign_Radio_2<string>(__builder3, 100, 101, 
#nullable restore
#line 56 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                 true

#line default
#line hidden
#nullable disable
                    , 102, "PriceDrop", 103, (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddMarkupContent(104, "价格骤降");
                    }
                    ));
                    __builder3.AddMarkupContent(105, "\r\n                        ");
                    global::__Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Purchase.PurchaseAnomaly.TypeInference.CreateAntDesign_Radio_3<string>(__builder3, 106, 107, 
#nullable restore
#line 57 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                 true

#line default
#line hidden
#nullable disable
                    , 108, "QuantitySpike", 109, (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddMarkupContent(110, "数量异常");
                    }
                    ));
                    __builder3.AddMarkupContent(111, "\r\n                        ");
                    global::__Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Purchase.PurchaseAnomaly.TypeInference.CreateAntDesign_Radio_4<string>(__builder3, 112, 113, 
#nullable restore
#line 58 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                 true

#line default
#line hidden
#nullable disable
                    , 114, "DuplicateOrder", 115, (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddMarkupContent(116, "重复采购");
                    }
                    ));
                    __builder3.AddMarkupContent(117, "\r\n                        ");
                    // "SupplierConcentration" is the last option. Its label in the list is mapped
                    // by the typeLabel switch further down, so a new type needs an entry in both
                    // places.
                    global::__Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Purchase.PurchaseAnomaly.TypeInference.CreateAntDesign_Radio_5<string>(__builder3, 118, 119, 
#nullable restore
#line 59 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                 true

#line default
#line hidden
#nullable disable
                    , 120, "SupplierConcentration", 121, (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddMarkupContent(122, "供应商集中");
                    }
                    ));
                }
                ));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(123, "\r\n                ");
                __builder2.OpenElement(124, "div");
                __builder2.AddAttribute(125, "class", "search-actions");
                // The refresh button runs the whole detection again through OnRefresh. Its Loading
                // attribute is bound to the same flag that shows the loading panel, so the button
                // shows its busy state during a reload.
                __builder2.OpenComponent<AntDesign.Button>(126);
                __builder2.AddAttribute(127, "Type", "primary");
                __builder2.AddAttribute(128, "OnClick", (Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 64 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                           OnRefresh

#line default
#line hidden
#nullable disable
                ))));
                __builder2.AddAttribute(129, "Loading", (Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(
#nullable restore
#line 64 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                                                 Loading

#line default
#line hidden
#nullable disable
                )));
                __builder2.AddAttribute(130, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<AntDesign.Icon>(131);
                    // Only the icon type string is set, so the Icon component's default theme and
                    // size apply.
                    __builder3.AddAttribute(132, "Type", "radar-chart");
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(133, "\r\n                        重新检测\r\n                    ");
                }
                ));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
#nullable restore
#line 69 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
         // The list renders whenever FilteredData has items, even while Loading is true. During a
         // refresh, the results from the previous run therefore stay on screen above the loading
         // panel until LoadData replaces them.
         if (FilteredData.Count > 0)
        {
            // C# gives each foreach iteration its own anomaly variable, so every click lambda
            // created below captures its own item rather than the last one in the list.
            foreach (var anomaly in FilteredData)
            {
                // Maps Severity to a background, a glyph and an accent colour. For example, "High"
                // gives a light red background with a red border, while "Low", null, an empty
                // string or "high" in lower case all fall through to the green defaults.
                var (cardBg, icon, color) = anomaly.Severity switch
                {
                    "High" => ("#fff1f0", "⚠", "#ff4d4f"),
                    "Medium" => ("#fff7e6", "⚡", "#faad14"),
                    _ => ("#f6ffed", "ℹ", "#52c41a")
                };
                // Turns known type codes into their display labels. Any unknown code, including
                // one added later in the detection logic, is shown as its raw string instead of
                // failing the render.
                var typeLabel = anomaly.AnomalyType switch
                {
                    "PriceSpike" => "价格飙升",
                    "PriceDrop" => "价格骤降",
                    "QuantitySpike" => "数量异常",
                    "DuplicateOrder" => "重复采购",
                    "SupplierConcentration" => "供应商集中",
                    _ => anomaly.AnomalyType
                };

#line default
#line hidden
#nullable disable
                __builder2.OpenElement(134, "div");
                __builder2.AddAttribute(135, "class", "anomaly-item");
                // The left border takes the accent colour from the severity switch, matching the
                // coloured borders on the summary cards.
                __builder2.AddAttribute(136, "style", 
#nullable restore
#line 86 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                      $"border-left-color:{color};" 

#line default
#line hidden
#nullable disable
                );
                __builder2.OpenElement(137, "div");
                __builder2.AddAttribute(138, "class", "anomaly-item-icon");
                // Only the icon box gets the pale severity background. The card itself keeps the
                // white background set in the style block.
                __builder2.AddAttribute(139, "style", 
#nullable restore
#line 88 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                     $"background:{cardBg};" 

#line default
#line hidden
#nullable disable
                );
                __builder2.AddContent(140, 
#nullable restore
#line 88 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                                               icon

#line default
#line hidden
#nullable disable
                );
                __builder2.CloseElement();
                __builder2.AddMarkupContent(141, "\r\n                    ");
                __builder2.OpenElement(142, "div");
                __builder2.AddAttribute(143, "class", "anomaly-item-content");
                __builder2.OpenElement(144, "div");
                __builder2.AddAttribute(145, "class", "anomaly-item-header");
                __builder2.OpenComponent<AntDesign.Tag>(146);
                // Repeats the severity mapping as tag colour names. It must be kept in step with
                // the switch above: "High" is red, "Medium" is orange and anything else is green.
                __builder2.AddAttribute(147, "Color", (Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(
#nullable restore
#line 91 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                              anomaly.Severity == "High" ? "red" : anomaly.Severity == "Medium" ? "orange" : "green"

#line default
#line hidden
#nullable disable
                )));
                __builder2.AddAttribute(148, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    // The tag text is the raw Severity string, not a translated label, so it shows
                    // exactly the value that came back from detection.
                    __builder3.AddContent(149, 
#nullable restore
#line 91 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                                                                                                                        anomaly.Severity

#line default
#line hidden
#nullable disable
                    );
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(150, "\r\n                            ");
                __builder2.OpenComponent<AntDesign.Tag>(151);
                __builder2.AddAttribute(152, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(153, 
#nullable restore
#line 92 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                                      typeLabel

#line default
#line hidden
#nullable disable
                    );
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(154, "\r\n                            ");
                __builder2.OpenElement(155, "span");
                __builder2.AddAttribute(156, "class", "anomaly-item-time");
                // Formats OccurTime as year-month-day and drops the time of day, so two anomalies
                // on the same day show the same text.
                __builder2.AddContent(157, 
#nullable restore
#line 93 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                                                anomaly.OccurTime.ToString("yyyy-MM-dd")

#line default
#line hidden
#nullable disable
                );
                __builder2.CloseElement();
#nullable restore
#line 94 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                             // The order number link appears only when OrderNo is non-empty, but
                             // clicking it navigates to NavigatePath. If NavigatePath is empty,
                             // Navigate returns without doing anything and the click has no
                             // visible effect.
                             if (!string.IsNullOrEmpty(anomaly.OrderNo))
                            {

#line default
#line hidden
#nullable disable
                __builder2.OpenElement(158, "a");
                __builder2.AddAttribute(159, "style", "color:#1890ff; cursor:pointer; font-size:12px;");
                // Uses a plain anchor with an onclick handler and no href, so navigation happens
                // only through NavigationManager inside the app.
                __builder2.AddAttribute(160, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 96 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                                                                                                                                        () => Navigate(anomaly.NavigatePath)

#line default
#line hidden
#nullable disable
                ));
                __builder2.AddContent(161, 
#nullable restore
#line 96 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                                                                                                                                                                           anomaly.OrderNo

#line default
#line hidden
#nullable disable
                );
                __builder2.CloseElement();
#nullable restore
#line 97 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                            }

#line default
#line hidden
#nullable disable
                __builder2.CloseElement();
                __builder2.AddMarkupContent(162, "\r\n                        ");
                __builder2.OpenElement(163, "div");
                __builder2.AddAttribute(164, "class", "anomaly-item-desc");
                // Description is rendered as text content, so any markup characters it contains
                // are escaped rather than interpreted as HTML.
                __builder2.AddContent(165, 
#nullable restore
#line 99 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                       anomaly.Description

#line default
#line hidden
#nullable disable
                );
                __builder2.CloseElement();
                __builder2.AddMarkupContent(166, "\r\n                        ");
                __builder2.OpenElement(167, "div");
                __builder2.AddAttribute(168, "class", "anomaly-item-action");
                __builder2.OpenElement(169, "span");
                __builder2.AddAttribute(170, "style", "color:#8c8c8c;");
                __builder2.AddMarkupContent(171, "💡 ");
                // SuggestedAction follows a fixed light-bulb prefix inside a grey span. An empty
                // or null action leaves only the prefix.
                __builder2.AddContent(172, 
#nullable restore
#line 101 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                                             anomaly.SuggestedAction

#line default
#line hidden
#nullable disable
                );
                __builder2.CloseElement();
#nullable restore
#line 102 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                             // The detail link is drawn only when NavigatePath is non-empty, which
                             // is the same check Navigate applies, so this link always leads
                             // somewhere.
                             if (!string.IsNullOrEmpty(anomaly.NavigatePath))
                            {

#line default
#line hidden
#nullable disable
                __builder2.OpenElement(173, "a");
                __builder2.AddAttribute(174, "class", "btn-action-detail");
                __builder2.AddAttribute(175, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 104 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                                                                                      () => Navigate(anomaly.NavigatePath)

#line default
#line hidden
#nullable disable
                ));
                __builder2.AddMarkupContent(176, "查看详情");
                __builder2.CloseElement();
#nullable restore
#line 105 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                            }

#line default
#line hidden
#nullable disable
                // Closes the action row, the content column and the anomaly card, in that order.
                // They must balance the three elements opened for this item, or later frames would
                // be nested inside it.
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
#nullable restore
#line 108 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
            }
        }
        else if (!Loading)
        {

#line default
#line hidden
#nullable disable
                // The empty-state panel appears only when there are no filtered items and no load
                // in progress. It also appears when a filter matches nothing, and after a failed
                // first load, because FilteredData then stays empty.
                __builder2.AddMarkupContent(177, "<div style=\"text-align:center; padding:80px; color:#52c41a;\"><div style=\"font-size:48px; margin-bottom:16px;\">✅</div>\r\n                <div style=\"font-size:18px; font-weight:600;\">未检测到采购异常</div>\r\n                <div style=\"margin-top:8px; color:#8c8c8c;\">近90天的采购数据均在正常范围内</div></div>");
#nullable restore
#line 111 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
        }

#line default
#line hidden
#nullable disable
#nullable restore
#line 113 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
         // The loading panel is checked separately from the list branch, so it can appear together
         // with the previous results while a refresh is running.
         if (Loading)
        {

#line default
#line hidden
#nullable disable
                __builder2.AddMarkupContent(178, "<div style=\"text-align:center; padding:80px; color:#8c8c8c;\"><div class=\"dx-grid-loading-spinner\" style=\"margin:0 auto 16px;\"></div>\r\n                <div>正在分析近90天采购数据...</div></div>");
#nullable restore
#line 116 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
        }

#line default
#line hidden
#nullable disable
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(179, "\r\n\r\n");
            // This is an ordinary style element, so its class rules apply to the whole document
            // rather than to this component alone. The classes it defines are the ones used by the
            // cards and list items above.
            __builder.AddMarkupContent(180, "<style>\r\n    .anomaly-card {\r\n        background:#fff; border-radius:8px; padding:12px 16px; border-left:4px solid #d9d9d9;\r\n        display:flex; align-items:center; gap:10px;\r\n    }\r\n    .anomaly-card-icon { font-size:24px; }\r\n    .anomaly-card-value { font-size:24px; font-weight:700; color:#1a1a2e; }\r\n    .anomaly-card-label { font-size:12px; color:#8c8c8c; }\r\n\r\n    .anomaly-item {\r\n        background:#fff; border-radius:8px; padding:16px; margin-bottom:10px;\r\n        border-left:4px solid #d9d9d9; display:flex; gap:14px;\r\n        box-shadow:0 1px 3px rgba(0,0,0,0.04);\r\n    }\r\n    .anomaly-item-icon {\r\n        width:40px; height:40px; border-radius:10px; display:flex; align-items:center;\r\n        justify-content:center; font-size:18px; flex-shrink:0;\r\n    }\r\n    .anomaly-item-content { flex:1; min-width:0; }\r\n    .anomaly-item-header { display:flex; align-items:center; gap:8px; flex-wrap:wrap; margin-bottom:6px; }\r\n    .anomaly-item-time { font-size:12px; color:#bfbfbf; }\r\n    .anomaly-item-desc { font-size:14px; color:#262626; margin-bottom:6px; line-height:1.5; }\r\n    .anomaly-item-action { display:flex; justify-content:space-between; align-items:center; font-size:12px; }\r\n</style>");
        }
        #pragma warning restore 1998
#nullable restore
#line 192 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
      
    /// <summary>
    /// Loading is true between the start of LoadData and its finally block. It drives the loading
    /// panel, the button's busy state and whether the empty-state panel is suppressed.
    /// </summary>
    private bool Loading;
    /// <summary>
    /// AllData holds the full result of the last successful detection. If detection throws, it
    /// keeps its previous contents, because the assignment never happens.
    /// </summary>
    private List<PurchaseAnomalyDto> AllData = new List<PurchaseAnomalyDto>();
    /// <summary>
    /// FilteredData is always a new list built by ApplyFilter and never the same instance as
    /// AllData, even when the filter is "all".
    /// </summary>
    private List<PurchaseAnomalyDto> FilteredData = new List<PurchaseAnomalyDto>();
    /// <summary>
    /// vTypeFilter holds either "all" or one of the radio values, and it survives refreshes, so a
    /// reload keeps the current filter.
    /// </summary>
    private string vTypeFilter = "all";

    /// <summary>
    /// These counts are recomputed on each render from AllData, so they cost one pass over the list
    /// each. The type filter does not affect them.
    /// </summary>
    int HighCount => AllData.Count(a => a.Severity == "High");
    int MediumCount => AllData.Count(a => a.Severity == "Medium");
    int LowCount => AllData.Count(a => a.Severity == "Low");

    /// <summary>
    /// Runs detection once when the page is first initialised. Blazor renders the page again after
    /// this task completes, which shows the final state once Loading has been reset.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadData();
    }

    /// <summary>
    /// Loads the anomaly data and refilters it. Both page initialisation and the refresh button use
    /// this method, and every exit leaves Loading false, whether detection succeeded or failed.
    /// </summary>
    private async Task LoadData()
    {
        try
        {
            // Setting Loading and forcing a render before the await lets the spinner and the busy
            // button appear while detection runs. Without StateHasChanged, the first render would
            // happen only after detection had finished.
            Loading = true;
            StateHasChanged();

            // Task.Run moves the DetectAnomalies call onto the thread pool so the rendering thread
            // is not blocked, and the results are scoped to the current user's TenantId.
            AllData = await Task.Run(() => PurchaseAnomalyDal.DetectAnomalies(CurrentUser.TenantId));
            // Refiltering right after the load keeps FilteredData consistent with the new AllData
            // under the filter that is currently selected.
            ApplyFilter();
        }
        catch (Exception ex)
        {
            // Reports the failure through the app's message service using only the exception
            // message. Both lists keep whatever they held before the failure.
            await MessageService.Error($"异常检测失败: {ex.Message}");
        }
        finally
        {
            // No StateHasChanged call is needed here, because the render that follows the
            // completed initialisation or click task picks up Loading being false.
            Loading = false;
        }
    }

    /// <summary>
    /// Rebuilds FilteredData from AllData using an exact, case-sensitive match on AnomalyType. For
    /// example, with three PriceSpike items and two DuplicateOrder items, "PriceSpike" yields 3 and
    /// "all" yields a copy of all 5.
    /// </summary>
    private void ApplyFilter()
    {
        FilteredData = vTypeFilter == "all" ? AllData.ToList() : AllData.Where(a => a.AnomalyType == vTypeFilter).ToList();
        // Forces a render because ApplyFilter is also called from LoadData partway through the
        // load, before the surrounding task has completed.
        StateHasChanged();
    }

    /// <summary>
    /// Exists so the button's OnClick has a Task-returning handler. Blazor re-renders after the
    /// returned task completes.
    /// </summary>
    private async Task OnRefresh()
    {
        await LoadData();
    }

    /// <summary>
    /// Navigates inside the app only when path has a value. A null or empty path is ignored, so
    /// links built from missing data do nothing instead of throwing.
    /// </summary>
    private void Navigate(string? path)
    {
        if (!string.IsNullOrEmpty(path))
        {
            NavigationManager.NavigateTo(path);
        }
    }

    #line default

    #line hidden
#nullable disable
        /// <summary>
        /// The injected services are assigned by dependency injection before OnInitializedAsync
        /// runs. The default! initialisers only silence nullable warnings and are never meant to be
        /// read.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private ICurrentUser CurrentUser { get; set; } = default!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private NavigationManager NavigationManager { get; set; } = default!;
        /// <summary>
        /// PurchaseAnomalyDal performs the actual detection, and this page calls only
        /// DetectAnomalies on it, passing the current tenant.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private PurchaseAnomalyDal PurchaseAnomalyDal { get; set; } = default!;
        /// <summary>
        /// MessageService is used only to show the error when detection fails.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private AppMessageService MessageService { get; set; } = default!;
    }
}
namespace __Blazor.Jalvanor.Erp.Windows.Service.Pages.Management.Purchase.PurchaseAnomaly
{
    #line hidden
    /// <summary>
    /// The attribute asks the runtime to create a new type, rather than edit this one in place,
    /// when its metadata changes during hot reload. Each helper in the class opens a
    /// Radio&lt;TValue&gt;, sets its RadioButton, Value and ChildContent attributes, and closes it,
    /// so that TValue is taken from the value passed in.
    /// </summary>
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal static class TypeInference
    {
        /// <summary>
        /// Builds the "all" radio option. seq positions the component, and each following pair of
        /// arguments is a sequence number and the value for one attribute.
        /// </summary>
        public static void CreateAntDesign_Radio_0<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, bool __arg0, int __seq1, TValue __arg1, int __seq2, global::Microsoft.AspNetCore.Components.RenderFragment __arg2)
        {
        // Radio<TValue> must use the same TValue as the enclosing RadioGroup<string>, which here
        // is string because every caller passes a string literal.
        __builder.OpenComponent<global::AntDesign.Radio<TValue>>(seq);
        __builder.AddAttribute(__seq0, "RadioButton", (global::System.Object?)(
#nullable restore
#line 54 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                     __arg0

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(__seq1, "Value", (global::System.Object?)(
#nullable restore
#line 54 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                              __arg1

#line default
#line hidden
#nullable disable
        ));
        // Wraps the caller's label fragment inside the Radio's own ChildContent fragment. The
        // fixed sequence number 9 is scoped to that inner fragment, so it does not clash with the
        // page's numbers.
        __builder.AddAttribute(__seq2, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment?)(__builder2 => {
#nullable restore
#line 54 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
__builder2.AddContent(9, 
#nullable restore
#line 54 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
             __arg2

#line default
#line hidden
#nullable disable
);
#nullable restore
#line 54 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                                                           
        }
        ));
        __builder.CloseComponent();
        }
        /// <summary>
        /// Builds the PriceSpike option. Apart from its source mapping, it is identical to the
        /// other helpers, so a change to how options are built must be repeated in all six.
        /// </summary>
        public static void CreateAntDesign_Radio_1<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, bool __arg0, int __seq1, TValue __arg1, int __seq2, global::Microsoft.AspNetCore.Components.RenderFragment __arg2)
        {
        __builder.OpenComponent<global::AntDesign.Radio<TValue>>(seq);
        __builder.AddAttribute(__seq0, "RadioButton", (global::System.Object?)(
#nullable restore
#line 55 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                     __arg0

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(__seq1, "Value", (global::System.Object?)(
#nullable restore
#line 55 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                              __arg1

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(__seq2, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment?)(__builder2 => {
#nullable restore
#line 55 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
__builder2.AddContent(9, 
#nullable restore
#line 55 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
             __arg2

#line default
#line hidden
#nullable disable
);
#nullable restore
#line 55 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                                                           
        }
        ));
        __builder.CloseComponent();
        }
        /// <summary>
        /// Builds the PriceDrop option, with the same attribute order and sequence handling as the
        /// helpers before it.
        /// </summary>
        public static void CreateAntDesign_Radio_2<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, bool __arg0, int __seq1, TValue __arg1, int __seq2, global::Microsoft.AspNetCore.Components.RenderFragment __arg2)
        {
        __builder.OpenComponent<global::AntDesign.Radio<TValue>>(seq);
        __builder.AddAttribute(__seq0, "RadioButton", (global::System.Object?)(
#nullable restore
#line 56 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                     __arg0

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(__seq1, "Value", (global::System.Object?)(
#nullable restore
#line 56 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                              __arg1

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(__seq2, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment?)(__builder2 => {
#nullable restore
#line 56 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
__builder2.AddContent(9, 
#nullable restore
#line 56 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
             __arg2

#line default
#line hidden
#nullable disable
);
#nullable restore
#line 56 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                                                           
        }
        ));
        __builder.CloseComponent();
        }
        /// <summary>
        /// Builds the QuantitySpike option. Its Value string must match the value compared in the
        /// summary card and in ApplyFilter.
        /// </summary>
        public static void CreateAntDesign_Radio_3<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, bool __arg0, int __seq1, TValue __arg1, int __seq2, global::Microsoft.AspNetCore.Components.RenderFragment __arg2)
        {
        __builder.OpenComponent<global::AntDesign.Radio<TValue>>(seq);
        __builder.AddAttribute(__seq0, "RadioButton", (global::System.Object?)(
#nullable restore
#line 57 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                     __arg0

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(__seq1, "Value", (global::System.Object?)(
#nullable restore
#line 57 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                              __arg1

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(__seq2, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment?)(__builder2 => {
#nullable restore
#line 57 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
__builder2.AddContent(9, 
#nullable restore
#line 57 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
             __arg2

#line default
#line hidden
#nullable disable
);
#nullable restore
#line 57 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                                                           
        }
        ));
        __builder.CloseComponent();
        }
        /// <summary>
        /// Builds the DuplicateOrder option, with the same three attributes set in the same order.
        /// </summary>
        public static void CreateAntDesign_Radio_4<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, bool __arg0, int __seq1, TValue __arg1, int __seq2, global::Microsoft.AspNetCore.Components.RenderFragment __arg2)
        {
        __builder.OpenComponent<global::AntDesign.Radio<TValue>>(seq);
        __builder.AddAttribute(__seq0, "RadioButton", (global::System.Object?)(
#nullable restore
#line 58 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                     __arg0

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(__seq1, "Value", (global::System.Object?)(
#nullable restore
#line 58 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                              __arg1

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(__seq2, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment?)(__builder2 => {
#nullable restore
#line 58 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
__builder2.AddContent(9, 
#nullable restore
#line 58 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
             __arg2

#line default
#line hidden
#nullable disable
);
#nullable restore
#line 58 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                                                           
        }
        ));
        __builder.CloseComponent();
        }
        /// <summary>
        /// Builds the SupplierConcentration option, the last of the six, which closes the component
        /// exactly as the others do.
        /// </summary>
        public static void CreateAntDesign_Radio_5<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, bool __arg0, int __seq1, TValue __arg1, int __seq2, global::Microsoft.AspNetCore.Components.RenderFragment __arg2)
        {
        __builder.OpenComponent<global::AntDesign.Radio<TValue>>(seq);
        __builder.AddAttribute(__seq0, "RadioButton", (global::System.Object?)(
#nullable restore
#line 59 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                     __arg0

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(__seq1, "Value", (global::System.Object?)(
#nullable restore
#line 59 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                              __arg1

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(__seq2, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment?)(__builder2 => {
#nullable restore
#line 59 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
__builder2.AddContent(9, 
#nullable restore
#line 59 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
             __arg2

#line default
#line hidden
#nullable disable
);
#nullable restore
#line 59 "D:\Jalvanor.Erp\Blazor\Pages\Management\Purchase\PurchaseAnomaly.razor"
                                                                           
        }
        ));
        __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
