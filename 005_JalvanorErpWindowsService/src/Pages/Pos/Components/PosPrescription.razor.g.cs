#pragma warning disable 1591

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components
{
    #line default
    #line 1 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\_Imports.razor"
using System.Net.Http;

#line default
#line 2 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\_Imports.razor"
using System.Net.Http.Json;

#line default
#line 3 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\_Imports.razor"
using Microsoft.AspNetCore.Components.Forms;

#line default
#line 4 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\_Imports.razor"
using Microsoft.AspNetCore.Components.Routing;

#line default
#line 5 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\_Imports.razor"
using Microsoft.AspNetCore.Components.Web;

#line default
#line 6 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\_Imports.razor"
using Microsoft.AspNetCore.Components.Web.Virtualization;

#line default
#line 7 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\_Imports.razor"
using Microsoft.JSInterop;

#line default
#line 1 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\_Imports.razor"
using Jalvanor.Erp.Windows.Service;

#line default
#line 2 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\_Imports.razor"

#line default
#line 3 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\_Imports.razor"

#line default
#line 4 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\_Imports.razor"
using BootstrapBlazor.Components;

#line default
#line 5 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\_Imports.razor"
using Jalvanor.Erp.Windows.Service.Shared;

#line default
#line 6 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\_Imports.razor"

#line default
#line 7 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\_Imports.razor"
using System.Text.Json;

#line default
#line 8 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\_Imports.razor"
using Microsoft.AspNetCore.Mvc.Rendering;

#line default
#line 9 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\_Imports.razor"
using AntDesign;

#line default
#line 10 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\_Imports.razor"

#line default
#line 11 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\_Imports.razor"

#line default
#line 12 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\_Imports.razor"
using Jalvanor.Erp.Models.Common.Interfaces;

#line default
#line 13 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\_Imports.razor"
using SixLabors.ImageSharp.Formats.Bmp;

#line default
#line 14 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\_Imports.razor"

#line default
#line 15 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\_Imports.razor"

#line default
#line 16 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\_Imports.razor"

#line default
#line 17 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\_Imports.razor"

#line default
#line 18 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\_Imports.razor"

#line default
#line 1 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
using System;

#line default
#line 2 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
using System.Globalization;

#line default
#line hidden
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

#line default
    public partial class PosPrescription : Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (Visible)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "rx-overlay");
                __builder.AddAttribute(2, "role", "presentation");
                __builder.AddAttribute(3, "b-z0dm2ogi7n");
                __builder.OpenElement(4, "div");
                __builder.AddAttribute(5, "class", "rx-card");
                Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder, 6, "onclick", true);
                __builder.AddAttribute(7, "role", "dialog");
                __builder.AddAttribute(8, "aria-modal", "true");
                __builder.AddAttribute(9, "aria-label", "处方信息录入");
                __builder.AddAttribute(10, "b-z0dm2ogi7n");
                __builder.OpenElement(11, "div");
                __builder.AddAttribute(12, "class", "rx-header");
                __builder.AddAttribute(13, "b-z0dm2ogi7n");
                __builder.AddMarkupContent(14, "<div class=\"rx-header-left\" b-z0dm2ogi7n><svg width=\"22\" height=\"22\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-blue)\" stroke-width=\"2\" b-z0dm2ogi7n><path d=\"M14 2H6a2 2 0 00-2 2v16a2 2 0 002 2h12a2 2 0 002-2V8z\" b-z0dm2ogi7n></path>\r\n                        <polyline points=\"14 2 14 8 20 8\" b-z0dm2ogi7n></polyline>\r\n                        <line x1=\"16\" y1=\"13\" x2=\"8\" y2=\"13\" b-z0dm2ogi7n></line>\r\n                        <line x1=\"16\" y1=\"17\" x2=\"8\" y2=\"17\" b-z0dm2ogi7n></line>\r\n                        <polyline points=\"10 9 9 9 8 9\" b-z0dm2ogi7n></polyline></svg>\r\n                    <span class=\"rx-title\" b-z0dm2ogi7n>处方登记</span>\r\n                    <span class=\"rx-badge\" b-z0dm2ogi7n>GSP</span></div>\r\n                ");
                __builder.OpenElement(15, "button");
                __builder.AddAttribute(16, "class", "rx-close-btn");
                __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(17, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 13 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
                                                                                                    OnCloseClick

#line default
#line hidden
#nullable disable
                ));
                __builder.AddAttribute(18, "b-z0dm2ogi7n");
                __builder.AddMarkupContent(19, "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" b-z0dm2ogi7n><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\" b-z0dm2ogi7n></line>\r\n                        <line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\" b-z0dm2ogi7n></line></svg>");
                __builder.CloseElement();
                __builder.CloseElement();
#nullable restore
#line 19 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
                if (!string.IsNullOrEmpty(GoodName))
                {

#line default
#line hidden
#nullable disable
                __builder.OpenElement(20, "div");
                __builder.AddAttribute(21, "class", "rx-drug-info");
                __builder.AddAttribute(22, "b-z0dm2ogi7n");
                __builder.AddMarkupContent(23, "<span class=\"rx-drug-badge\" b-z0dm2ogi7n>Rx</span>\r\n                    ");
                __builder.OpenElement(24, "span");
                __builder.AddAttribute(25, "class", "rx-drug-name");
                __builder.AddAttribute(26, "b-z0dm2ogi7n");
                __builder.AddContent(27, 
#nullable restore
#line 23 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
                                        GoodName

#line default
#line hidden
#nullable disable
                );
                __builder.CloseElement();
                __builder.CloseElement();
#nullable restore
#line 24 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
                }

#line default
#line hidden
#nullable disable
                __builder.OpenElement(28, "div");
                __builder.AddAttribute(29, "class", "rx-form");
                __builder.AddAttribute(30, "b-z0dm2ogi7n");
                __builder.OpenElement(31, "div");
                __builder.AddAttribute(32, "class", "rx-form-row");
                __builder.AddAttribute(33, "b-z0dm2ogi7n");
                __builder.AddMarkupContent(34, "<label class=\"rx-label\" b-z0dm2ogi7n>处方编号</label>\r\n                    ");
                __builder.OpenElement(35, "input");
                __builder.AddAttribute(36, "class", "rx-input");
                __builder.AddAttribute(37, "type", "text");
                __builder.AddAttribute(38, "placeholder", "输入处方编号");
                __builder.AddAttribute(39, "value", 
#nullable restore
#line 28 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
                                          vPrescriptionNo

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(40, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, new System.Action<Microsoft.AspNetCore.Components.ChangeEventArgs>((e) => {
#nullable restore
#line 28 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
#nullable disable
                    vPrescriptionNo = (e.Value?.ToString() ?? string.Empty);
                    return;
                } )
                ));

#line default
#line hidden
#nullable disable
                __builder.AddAttribute(41, "autocomplete", "new-password");
                __builder.AddAttribute(42, "b-z0dm2ogi7n");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(43, "\r\n\r\n                ");
                __builder.OpenElement(44, "div");
                __builder.AddAttribute(45, "class", "rx-form-two-col");
                __builder.AddAttribute(46, "b-z0dm2ogi7n");
                __builder.OpenElement(47, "div");
                __builder.AddAttribute(48, "class", "rx-form-row");
                __builder.AddAttribute(49, "b-z0dm2ogi7n");
                __builder.AddMarkupContent(50, "<label class=\"rx-label\" b-z0dm2ogi7n>患者姓名 <span class=\"rx-required\" b-z0dm2ogi7n>*</span></label>\r\n                        ");
                __builder.OpenElement(51, "input");
                __builder.AddAttribute(52, "class", "rx-input");
                __builder.AddAttribute(53, "type", "text");
                __builder.AddAttribute(54, "placeholder", "输入患者姓名");
                __builder.AddAttribute(55, "value", 
#nullable restore
#line 36 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
                                              vPatientName

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(56, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, new System.Action<Microsoft.AspNetCore.Components.ChangeEventArgs>((e) => {
#nullable restore
#line 36 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
#nullable disable
                    vPatientName = (e.Value?.ToString() ?? string.Empty);
                    return;
                } )
                ));

#line default
#line hidden
#nullable disable
                __builder.AddAttribute(57, "autocomplete", "new-password");
                __builder.AddAttribute(58, "b-z0dm2ogi7n");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(59, "\r\n                    ");
                __builder.OpenElement(60, "div");
                __builder.AddAttribute(61, "class", "rx-form-row");
                __builder.AddAttribute(62, "b-z0dm2ogi7n");
                __builder.AddMarkupContent(63, "<label class=\"rx-label\" b-z0dm2ogi7n>性别</label>\r\n                        ");
                __builder.OpenElement(64, "div");
                __builder.AddAttribute(65, "class", "rx-gender-group");
                __builder.AddAttribute(66, "b-z0dm2ogi7n");
                __builder.OpenElement(67, "button");
                __builder.AddAttribute(68, "type", "button");
                __builder.AddAttribute(69, "class", "rx-gender-btn " + (
#nullable restore
#line 38 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
                                                             vIsMale ? "rx-gender-active" : ""

#line default
#line hidden
#nullable disable
                ));
                __builder.AddAttribute(70, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 38 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
                                                                                                            () => vIsMale = true

#line default
#line hidden
#nullable disable
                ));
                __builder.AddAttribute(71, "b-z0dm2ogi7n");
                __builder.AddMarkupContent(72, "男");
                __builder.CloseElement();
                __builder.AddMarkupContent(73, "\r\n                            ");
                __builder.OpenElement(74, "button");
                __builder.AddAttribute(75, "type", "button");
                __builder.AddAttribute(76, "class", "rx-gender-btn " + (
#nullable restore
#line 39 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
                                                              !vIsMale ? "rx-gender-active" : ""

#line default
#line hidden
#nullable disable
                ));
                __builder.AddAttribute(77, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 39 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
                                                                                                             () => vIsMale = false

#line default
#line hidden
#nullable disable
                ));
                __builder.AddAttribute(78, "b-z0dm2ogi7n");
                __builder.AddMarkupContent(79, "女");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(80, "\r\n\r\n                ");
                __builder.OpenElement(81, "div");
                __builder.AddAttribute(82, "class", "rx-form-two-col");
                __builder.AddAttribute(83, "b-z0dm2ogi7n");
                __builder.OpenElement(84, "div");
                __builder.AddAttribute(85, "class", "rx-form-row");
                __builder.AddAttribute(86, "b-z0dm2ogi7n");
                __builder.AddMarkupContent(87, "<label class=\"rx-label\" b-z0dm2ogi7n>身份证号</label>\r\n                        ");
                __builder.OpenElement(88, "input");
                __builder.AddAttribute(89, "class", "rx-input");
                __builder.AddAttribute(90, "type", "text");
                __builder.AddAttribute(91, "placeholder", "输入后自动识别性别/年龄");
                __builder.AddAttribute(92, "maxlength", "18");
                __builder.AddAttribute(93, "value", 
#nullable restore
#line 43 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
                                                     vPatientIdCard

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(94, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, 
#nullable restore
#line 43 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
                                                                                         OnIdCardInput

#line default
#line hidden
#nullable disable
                ));
                __builder.AddAttribute(95, "autocomplete", "new-password");
                __builder.AddAttribute(96, "b-z0dm2ogi7n");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(97, "\r\n                    ");
                __builder.OpenElement(98, "div");
                __builder.AddAttribute(99, "class", "rx-form-row");
                __builder.AddAttribute(100, "b-z0dm2ogi7n");
                __builder.AddMarkupContent(101, "<label class=\"rx-label\" b-z0dm2ogi7n>年龄</label>\r\n                        ");
                __builder.OpenElement(102, "input");
                __builder.AddAttribute(103, "class", "rx-input");
                __builder.AddAttribute(104, "type", "number");
                __builder.AddAttribute(105, "min", "0");
                __builder.AddAttribute(106, "max", "200");
                __builder.AddAttribute(107, "placeholder", "0");
                __builder.AddAttribute(108, "value", 
#nullable restore
#line 47 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
                                            vAge

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(109, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, new System.Action<Microsoft.AspNetCore.Components.ChangeEventArgs>((e) => {
#nullable restore
#line 47 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
#nullable disable
                    vAge = (e.Value?.ToString() ?? string.Empty);
                    return;
                } )
                ));

#line default
#line hidden
#nullable disable
                __builder.AddAttribute(110, "autocomplete", "new-password");
                __builder.AddAttribute(111, "b-z0dm2ogi7n");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(112, "\r\n\r\n                ");
                __builder.OpenElement(113, "div");
                __builder.AddAttribute(114, "class", "rx-form-two-col");
                __builder.AddAttribute(115, "b-z0dm2ogi7n");
                __builder.OpenElement(116, "div");
                __builder.AddAttribute(117, "class", "rx-form-row");
                __builder.AddAttribute(118, "b-z0dm2ogi7n");
                __builder.AddMarkupContent(119, "<label class=\"rx-label\" b-z0dm2ogi7n>开方医院</label>\r\n                        ");
                __builder.OpenElement(120, "input");
                __builder.AddAttribute(121, "class", "rx-input");
                __builder.AddAttribute(122, "type", "text");
                __builder.AddAttribute(123, "placeholder", "医院名称");
                __builder.AddAttribute(124, "value", 
#nullable restore
#line 51 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
                                              vHospitalName

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(125, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, new System.Action<Microsoft.AspNetCore.Components.ChangeEventArgs>((e) => {
#nullable restore
#line 51 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
#nullable disable
                    vHospitalName = (e.Value?.ToString() ?? string.Empty);
                    return;
                } )
                ));

#line default
#line hidden
#nullable disable
                __builder.AddAttribute(126, "autocomplete", "new-password");
                __builder.AddAttribute(127, "b-z0dm2ogi7n");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(128, "\r\n                    ");
                __builder.OpenElement(129, "div");
                __builder.AddAttribute(130, "class", "rx-form-row");
                __builder.AddAttribute(131, "b-z0dm2ogi7n");
                __builder.AddMarkupContent(132, "<label class=\"rx-label\" b-z0dm2ogi7n>开方医师</label>\r\n                        ");
                __builder.OpenElement(133, "input");
                __builder.AddAttribute(134, "class", "rx-input");
                __builder.AddAttribute(135, "type", "text");
                __builder.AddAttribute(136, "placeholder", "医师姓名");
                __builder.AddAttribute(137, "value", 
#nullable restore
#line 55 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
                                              vDoctorName

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(138, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, new System.Action<Microsoft.AspNetCore.Components.ChangeEventArgs>((e) => {
#nullable restore
#line 55 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
#nullable disable
                    vDoctorName = (e.Value?.ToString() ?? string.Empty);
                    return;
                } )
                ));

#line default
#line hidden
#nullable disable
                __builder.AddAttribute(139, "autocomplete", "new-password");
                __builder.AddAttribute(140, "b-z0dm2ogi7n");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(141, "\r\n\r\n                ");
                __builder.OpenElement(142, "div");
                __builder.AddAttribute(143, "class", "rx-form-row");
                __builder.AddAttribute(144, "b-z0dm2ogi7n");
                __builder.AddMarkupContent(145, "<label class=\"rx-label\" b-z0dm2ogi7n>配方药师</label>\r\n                    ");
                __builder.OpenElement(146, "input");
                __builder.AddAttribute(147, "class", "rx-input");
                __builder.AddAttribute(148, "type", "text");
                __builder.AddAttribute(149, "placeholder", "配方药师姓名 (默认当前收银员)");
                __builder.AddAttribute(150, "value", 
#nullable restore
#line 60 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
                                           vPharmacistName

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(151, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, new System.Action<Microsoft.AspNetCore.Components.ChangeEventArgs>((e) => {
#nullable restore
#line 60 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
#nullable disable
                    vPharmacistName = (e.Value?.ToString() ?? string.Empty);
                    return;
                } )
                ));

#line default
#line hidden
#nullable disable
                __builder.AddAttribute(152, "autocomplete", "new-password");
                __builder.AddAttribute(153, "b-z0dm2ogi7n");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(154, "\r\n\r\n                ");
                __builder.OpenElement(155, "div");
                __builder.AddAttribute(156, "class", "rx-form-row");
                __builder.AddAttribute(157, "b-z0dm2ogi7n");
                __builder.AddMarkupContent(158, "<label class=\"rx-label\" b-z0dm2ogi7n>用法用量</label>\r\n                    ");
                __builder.OpenElement(159, "input");
                __builder.AddAttribute(160, "class", "rx-input");
                __builder.AddAttribute(161, "type", "text");
                __builder.AddAttribute(162, "placeholder", "如: 一日3次，每次1粒，饭后服用");
                __builder.AddAttribute(163, "value", 
#nullable restore
#line 65 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
                                          vDosage

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(164, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, new System.Action<Microsoft.AspNetCore.Components.ChangeEventArgs>((e) => {
#nullable restore
#line 65 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
#nullable disable
                    vDosage = (e.Value?.ToString() ?? string.Empty);
                    return;
                } )
                ));

#line default
#line hidden
#nullable disable
                __builder.AddAttribute(165, "autocomplete", "new-password");
                __builder.AddAttribute(166, "b-z0dm2ogi7n");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
#nullable restore
#line 69 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
                if (!string.IsNullOrEmpty(ErrorMessage))
                {

#line default
#line hidden
#nullable disable
                __builder.OpenElement(167, "div");
                __builder.AddAttribute(168, "class", "rx-error");
                __builder.AddAttribute(169, "b-z0dm2ogi7n");
                __builder.AddContent(170, 
#nullable restore
#line 70 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
                                      ErrorMessage

#line default
#line hidden
#nullable disable
                );
                __builder.CloseElement();
#nullable restore
#line 71 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
                }

#line default
#line hidden
#nullable disable
                __builder.OpenElement(171, "div");
                __builder.AddAttribute(172, "class", "rx-actions");
                __builder.AddAttribute(173, "b-z0dm2ogi7n");
                __builder.OpenElement(174, "button");
                __builder.AddAttribute(175, "class", "pos-btn pos-btn-lg rx-btn-save");
                __builder.AddAttribute(176, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 73 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
                                                                                         OnSaveClick

#line default
#line hidden
#nullable disable
                ));
                __builder.AddAttribute(177, "b-z0dm2ogi7n");
                __builder.AddMarkupContent(178, "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" b-z0dm2ogi7n><polyline points=\"20 6 9 17 4 12\" b-z0dm2ogi7n></polyline></svg>\r\n                    确认登记\r\n                ");
                __builder.CloseElement();
#nullable restore
#line 77 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
                if (!Mandatory)
                {

#line default
#line hidden
#nullable disable
                __builder.OpenElement(179, "button");
                __builder.AddAttribute(180, "class", "pos-btn pos-btn-lg rx-btn-skip");
                __builder.AddAttribute(181, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 78 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
                                                                                         OnSkipClick

#line default
#line hidden
#nullable disable
                ));
                __builder.AddAttribute(182, "b-z0dm2ogi7n");
                __builder.AddMarkupContent(183, "\r\n                        跳过 (非处方销售)\r\n                    ");
                __builder.CloseElement();
#nullable restore
#line 81 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
                }

#line default
#line hidden
#nullable disable
                __builder.CloseElement();
                __builder.AddMarkupContent(184, "\r\n\r\n            ");
                __builder.OpenElement(185, "div");
                __builder.AddAttribute(186, "class", "rx-gsp-note");
                __builder.AddAttribute(187, "b-z0dm2ogi7n");
#nullable restore
#line 86 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
                 if (Mandatory)
                {

#line default
#line hidden
#nullable disable
                __builder.AddMarkupContent(188, "<span class=\"rx-mandatory-note\" b-z0dm2ogi7n>处方登记为必登项：本单含处方药或特殊管理药品，须登记处方信息后方可进入结算；关闭弹窗将取消结算</span>");
#nullable restore
#line 88 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
                }
                else
                {

#line default
#line hidden
#nullable disable
                __builder.AddMarkupContent(189, "<span b-z0dm2ogi7n>GSP 要求: 处方药销售须凭处方，处方信息随销售记录留存备查</span>");
#nullable restore
#line 92 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
                }

#line default
#line hidden
#nullable disable
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
#nullable restore
#line 95 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
}

#line default
#line hidden
#nullable disable
        }
        #pragma warning restore 1998
#nullable restore
#line 97 "C:\Users\devuser\source\repos\jalvanor\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosPrescription.razor"
       
    [Microsoft.AspNetCore.Components.Inject]
    private ICurrentUser CurrentUser { get; set; }

    [Microsoft.AspNetCore.Components.Parameter]
    public bool Visible { get; set; }

    /// <summary>
    /// 是否强制登记处方信息 —— 单据含处方药时由父组件置
    /// true：此时"跳过登记"按钮被隐藏，且关闭弹窗不进入结算（由父组件控制）
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public bool Mandatory { get; set; }

    [Microsoft.AspNetCore.Components.Parameter]
    public string GoodName { get; set; } = string.Empty;

    [Microsoft.AspNetCore.Components.Parameter]
    public string DefaultHospitalName { get; set; } = string.Empty;

    [Microsoft.AspNetCore.Components.Parameter]
    public string DefaultDoctorName { get; set; } = string.Empty;

    [Microsoft.AspNetCore.Components.Parameter]
    public EventCallback<PrescriptionInfo> OnConfirm { get; set; }

    [Microsoft.AspNetCore.Components.Parameter]
    public EventCallback OnSkip { get; set; }

    [Microsoft.AspNetCore.Components.Parameter]
    public EventCallback OnClose { get; set; }

    private string vPrescriptionNo = string.Empty;
    private string vPatientName = string.Empty;
    private bool vIsMale = true;
    private string vAge = string.Empty;
    private string vPatientIdCard = string.Empty;
    private string vHospitalName = string.Empty;
    private string vDoctorName = string.Empty;
    private string vPharmacistName = string.Empty;
    private string vDosage = string.Empty;
    private string ErrorMessage = string.Empty;

    protected override void OnParametersSet()
    {
        if (Visible && string.IsNullOrEmpty(vPharmacistName))
        {
            vPharmacistName = CurrentUser.UserName ?? string.Empty;
        }

        if (Visible && string.IsNullOrEmpty(vHospitalName))
        {
            vHospitalName = DefaultHospitalName ?? string.Empty;
        }

        if (Visible && string.IsNullOrEmpty(vDoctorName))
        {
            vDoctorName = DefaultDoctorName ?? string.Empty;
        }
    }

    /// <summary>
    /// 身份证输入 —— 仅当 18 位完整身份证号时才解析性别/年龄；
    /// 解析失败不弹窗（较宽松），只回退到原有 vIsMale/vAge 状态
    /// </summary>
    private void OnIdCardInput(ChangeEventArgs e)
    {
        vPatientIdCard = e.Value?.ToString() ?? string.Empty;

        string id = vPatientIdCard.Trim();
        if (id.Length != 18) return;

        // 性别: 第17位为倒数第2位数字, 奇数为男 偶数为女
        if (char.IsDigit(id[16]))
        {
            vIsMale = ((id[16] - '0') % 2) == 1;
        }

        if (DateTime.TryParseExact(id.Substring(6, 8), "yyyyMMdd",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out var birth))
        {
            var today = DateTime.Today;
            var age = today.Year - birth.Year;
            if (birth.Date > today.AddYears(-age)) age--;
            if (age >= 0 && age <= 200)
            {
                vAge = age.ToString();
            }
        }
    }

    private async Task OnSaveClick()
    {
        ErrorMessage = string.Empty;

        if (string.IsNullOrWhiteSpace(vPatientName))
        {
            ErrorMessage = "请输入患者姓名";
            return;
        }

        var info = new PrescriptionInfo
        {
            PrescriptionNo = vPrescriptionNo.Trim(),
            PatientName = vPatientName.Trim(),
            IsMale = vIsMale,
            Age = int.TryParse(vAge, out var age) ? age : 0,
            PatientIdCard = vPatientIdCard.Trim(),
            HospitalName = vHospitalName.Trim(),
            DoctorName = vDoctorName.Trim(),
            PharmacistName = vPharmacistName.Trim(),
            Dosage = vDosage.Trim()
        };

        ClearForm();
        if (OnConfirm.HasDelegate)
        {
            await OnConfirm.InvokeAsync(info);
        }
    }

    private async Task OnSkipClick()
    {
        // GSP：处方药销售不可跳过，跳过按钮已隐藏，此处防止异常触发直接返回
        if (Mandatory) return;

        ClearForm();
        if (OnSkip.HasDelegate)
        {
            await OnSkip.InvokeAsync();
        }
    }

    private async Task OnCloseClick()
    {
        ClearForm();
        if (OnClose.HasDelegate)
        {
            await OnClose.InvokeAsync();
        }
    }

    private void ClearForm()
    {
        vPrescriptionNo = string.Empty;
        vPatientName = string.Empty;
        vIsMale = true;
        vAge = string.Empty;
        vPatientIdCard = string.Empty;
        vHospitalName = string.Empty;
        vDoctorName = string.Empty;
        vPharmacistName = string.Empty;
        vDosage = string.Empty;
        ErrorMessage = string.Empty;
    }

    public class PrescriptionInfo
    {
        public string PrescriptionNo { get; set; } = string.Empty;
        public string PatientName { get; set; } = string.Empty;
        public bool IsMale { get; set; } = true;
        public int Age { get; set; }
        public string PatientIdCard { get; set; } = string.Empty;
        public string HospitalName { get; set; } = string.Empty;
        public string DoctorName { get; set; } = string.Empty;
        public string PharmacistName { get; set; } = string.Empty;
        public string Dosage { get; set; } = string.Empty;
    }
#line default
#line hidden
#nullable disable
    }
}
#pragma warning restore 1591
