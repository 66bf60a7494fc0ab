/*
 * Shows a modal dialog for topping up a member's stored balance at the point of sale. The parent
 * passes Visible and Member. The operator picks a quick amount or types a custom charge, plus an
 * optional gift that is credited without being charged, and confirming writes one balance record
 * through MemberDal. Input handlers keep the raw text (vCustomAmount, vGiftAmount) apart from the
 * parsed decimals (ChargeAmount, GiftAmount) that drive the summary and the confirm button. On a
 * successful write the handler raises Member.Balance on the passed object, sets RechargeSuccess
 * and hands that same object to OnRecharged, while closing resets all form state before invoking
 * OnClose.
 */
#pragma warning disable 1591

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components
{
    #line hidden
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using Jalvanor.Erp.Models.Common.Interfaces;
    using Jalvanor.Erp.Models.Dtos;
    using Jalvanor.Erp.Models.Params;
    using Jalvanor.Erp.Dals;
#nullable restore
#line 1 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"
using Microsoft.AspNetCore.Components.Authorization;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"
using AntDesign;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"
using BootstrapBlazor.Components;

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"
using Jalvanor.Erp.Windows.Service;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"


#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"


#line default
#line hidden
#nullable disable
#nullable restore
#line 10 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"


#line default
#line hidden
#nullable disable
#nullable restore
#line 11 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"


#line default
#line hidden
#nullable disable
#nullable restore
#line 12 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"


#line default
#line hidden
#nullable disable
#nullable restore
#line 13 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"


#line default
#line hidden
#nullable disable
#nullable restore
#line 15 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"


#line default
#line hidden
#nullable disable
#nullable restore
#line 16 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"


#line default
#line hidden
#nullable disable
#nullable restore
#line 17 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"


#line default
#line hidden
#nullable disable
#nullable restore
#line 18 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"


#line default
#line hidden
#nullable disable
#nullable restore
#line 20 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"


#line default
#line hidden
#nullable disable
#nullable restore
#line 21 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"


#line default
#line hidden
#nullable disable
#nullable restore
#line 22 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"


#line default
#line hidden
#nullable disable
#nullable restore
#line 24 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"


#line default
#line hidden
#nullable disable
#nullable restore
#line 26 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"


#line default
#line hidden
#nullable disable
#nullable restore
#line 27 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"


#line default
#line hidden
#nullable disable
#nullable restore
#line 29 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"


#line default
#line hidden
#nullable disable
#nullable restore
#line 31 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"
using Jalvanor.Erp.Windows.Service.Services;

#line default
#line hidden
#nullable disable
#nullable restore
#line 33 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 35 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"


#line default
#line hidden
#nullable disable
#nullable restore
#line 36 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"
using Jalvanor.Erp.Windows.Service.Authentication;

#line default
#line hidden
#nullable disable
#nullable restore
#line 37 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"


#line default
#line hidden
#nullable disable
#nullable restore
#line 38 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"


#line default
#line hidden
#nullable disable
#nullable restore
#line 39 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"
using Jalvanor.Erp.Windows.Service.Pages.Management;

#line default
#line hidden
#nullable disable
#nullable restore
#line 40 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"


#line default
#line hidden
#nullable disable
#nullable restore
#line 41 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"


#line default
#line hidden
#nullable disable
#nullable restore
#line 42 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"


#line default
#line hidden
#nullable disable
#nullable restore
#line 43 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"


#line default
#line hidden
#nullable disable
#nullable restore
#line 44 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"
using Jalvanor.Erp.Windows.Service.Quartz;

#line default
#line hidden
#nullable disable
#nullable restore
#line 45 "D:\app\ERP\Jalvanor.Erp.Windows.Service\_Imports.razor"


#line default
#line hidden
#nullable disable
    public partial class PosRecharge : Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        /// <summary>
        /// Builds the dialog from the current field values. Each element carries a fixed sequence
        /// number so the renderer can diff one render against the next and patch only what changed.
        /// When editing, keep each number tied to its position, including inside the loop and the
        /// conditional blocks.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // When Visible is false nothing is emitted, so the dialog disappears from the page.
            // Its field values stay in the component until ResetForm clears them.
            if (Visible)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "pos-recharge-overlay");
                __builder.AddAttribute(2, "role", "presentation");
                __builder.AddAttribute(3, "b-d2hvp5auh3");
                __builder.OpenElement(4, "div");
                __builder.AddAttribute(5, "class", "pos-recharge-modal");
                // Clicks inside the modal box do not bubble up to the overlay or beyond, so a
                // click handler on an enclosing element does not react to clicks on the form.
                Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder, 6, "onclick", true);
                __builder.AddAttribute(7, "role", "dialog");
                __builder.AddAttribute(8, "aria-modal", "true");
                __builder.AddAttribute(9, "aria-label", "会员充值");
                __builder.AddAttribute(10, "b-d2hvp5auh3");
                __builder.OpenElement(11, "div");
                __builder.AddAttribute(12, "class", "pos-recharge-header");
                __builder.AddAttribute(13, "b-d2hvp5auh3");
                __builder.AddMarkupContent(14, "<span class=\"pos-recharge-title\" b-d2hvp5auh3><svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-green)\" stroke-width=\"2\" b-d2hvp5auh3><rect x=\"1\" y=\"4\" width=\"22\" height=\"16\" rx=\"2\" b-d2hvp5auh3></rect>\n                        <line x1=\"1\" y1=\"10\" x2=\"23\" y2=\"10\" b-d2hvp5auh3></line></svg>\n                    会员充值\n                </span>\n                ");
                __builder.OpenElement(15, "button");
                __builder.AddAttribute(16, "class", "pos-recharge-close");
                // The header close button and the footer cancel button share OnCloseClick, so both
                // reset the form before notifying the parent.
                __builder.AddAttribute(17, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnCloseClick));
                __builder.AddAttribute(18, "b-d2hvp5auh3");
                __builder.AddMarkupContent(19, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" b-d2hvp5auh3><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\" b-d2hvp5auh3></line>\n                        <line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\" b-d2hvp5auh3></line></svg>");
                __builder.CloseElement();
                __builder.CloseElement();
                // Without a Member only the header and its close button are shown: there is no
                // body, summary or confirm button, which matches the null guard in
                // OnConfirmRechargeClick.
                if (Member != null)
                {
                    __builder.OpenElement(20, "div");
                    __builder.AddAttribute(21, "class", "pos-recharge-body");
                    __builder.AddAttribute(22, "b-d2hvp5auh3");
                    __builder.OpenElement(23, "div");
                    __builder.AddAttribute(24, "class", "pos-recharge-member");
                    __builder.AddAttribute(25, "b-d2hvp5auh3");
                    __builder.OpenElement(26, "div");
                    __builder.AddAttribute(27, "class", "pos-recharge-member-name");
                    __builder.AddAttribute(28, "b-d2hvp5auh3");
                    __builder.AddContent(29, Member.MemberName);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(30, "\n                        ");
                    __builder.OpenElement(31, "div");
                    __builder.AddAttribute(32, "class", "pos-recharge-member-stats");
                    __builder.AddAttribute(33, "b-d2hvp5auh3");
                    __builder.OpenElement(34, "span");
                    __builder.AddAttribute(35, "b-d2hvp5auh3");
                    __builder.AddMarkupContent(36, "当前余额: ");
                    __builder.OpenElement(37, "strong");
                    __builder.AddAttribute(38, "b-d2hvp5auh3");
                    __builder.AddMarkupContent(39, "¥");
                    // N2 gives two decimals with group separators, e.g. 1234.5 shows as 1,234.50
                    // under a culture that groups with commas.
                    __builder.AddContent(40, Member.Balance.ToString("N2"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(41, "\n                            ");
                    __builder.OpenElement(42, "span");
                    __builder.AddAttribute(43, "b-d2hvp5auh3");
                    __builder.AddMarkupContent(44, "手机: ");
                    // A null or empty phone number is shown as a dash.
                    __builder.AddContent(45, string.IsNullOrEmpty(Member.Phone) ? "-" : Member.Phone);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(46, "\n\n                    ");
                    __builder.OpenElement(47, "div");
                    __builder.AddAttribute(48, "class", "pos-recharge-amounts");
                    __builder.AddAttribute(49, "b-d2hvp5auh3");
                    // Emits one button per entry of QuickAmounts, in array order. All of them use
                    // the same sequence numbers because they come from one position in the loop
                    // body.
                    foreach (var amt in QuickAmounts)
                    {
                        __builder.OpenElement(50, "button");
                        // The active class marks the button whose value equals SelectedAmount.
                        // That field is also set when a typed custom amount matches an entry, so
                        // typing 500 highlights the 500 button.
                        __builder.AddAttribute(51, "class", "pos-recharge-amt-btn " + (SelectedAmount == amt ? "active" : ""));
                        // Each iteration has its own amt variable, so every lambda passes its own
                        // button's amount to SelectAmount.
                        __builder.AddAttribute(52, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SelectAmount(amt)));
                        __builder.AddAttribute(53, "b-d2hvp5auh3");
                        __builder.OpenElement(54, "span");
                        __builder.AddAttribute(55, "class", "amt-value");
                        __builder.AddAttribute(56, "b-d2hvp5auh3");
                        __builder.AddContent(57, amt);
                        __builder.CloseElement();
                        __builder.AddMarkupContent(58, "\n                                ");
                        __builder.AddMarkupContent(59, "<span class=\"amt-unit\" b-d2hvp5auh3>元</span>");
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.AddMarkupContent(60, "\n\n                    ");
                    __builder.OpenElement(61, "div");
                    __builder.AddAttribute(62, "class", "pos-recharge-custom");
                    __builder.AddAttribute(63, "b-d2hvp5auh3");
                    __builder.OpenElement(64, "input");
                    __builder.AddAttribute(65, "type", "number");
                    __builder.AddAttribute(66, "class", "pos-input pos-input-lg");
                    __builder.AddAttribute(67, "placeholder", "自定义金额");
                    // One-way binding: the box shows vCustomAmount, which OnCustomInput updates on
                    // each keystroke and SelectAmount overwrites with the picked amount in F2
                    // form.
                    __builder.AddAttribute(68, "value", vCustomAmount);
                    __builder.AddAttribute(69, "step", "1");
                    __builder.AddAttribute(70, "min", "0.01");
                    // Uses oninput rather than onchange, so ChargeAmount and the summary follow
                    // each keystroke instead of waiting for the box to lose focus.
                    __builder.AddAttribute(71, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, OnCustomInput));
                    __builder.AddAttribute(72, "autocomplete", "new-password");
                    __builder.AddAttribute(73, "b-d2hvp5auh3");
                    __builder.AddElementReferenceCapture(74, (__value) => {
                        CustomInputRef = __value;
                    });
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(75, "\n\n                    ");
                    __builder.OpenElement(76, "div");
                    __builder.AddAttribute(77, "class", "pos-recharge-gift");
                    __builder.AddAttribute(78, "b-d2hvp5auh3");
                    __builder.AddMarkupContent(79, "<label b-d2hvp5auh3>赠送金额（不收费）</label>\n                        ");
                    __builder.OpenElement(80, "input");
                    __builder.AddAttribute(81, "type", "number");
                    __builder.AddAttribute(82, "class", "pos-input");
                    __builder.AddAttribute(83, "placeholder", "0.00");
                    // Shows the raw gift text as typed. ResetForm empties it when the dialog is
                    // closed.
                    __builder.AddAttribute(84, "value", vGiftAmount);
                    __builder.AddAttribute(85, "step", "1");
                    __builder.AddAttribute(86, "min", "0");
                    // Gift input updates only vGiftAmount and GiftAmount. Unlike the charge
                    // inputs, it does not clear ErrorMessage.
                    __builder.AddAttribute(87, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, OnGiftInput));
                    __builder.AddAttribute(88, "autocomplete", "new-password");
                    __builder.AddAttribute(89, "b-d2hvp5auh3");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(90, "\n\n                    ");
                    __builder.OpenElement(91, "div");
                    __builder.AddAttribute(92, "class", "pos-recharge-summary");
                    __builder.AddAttribute(93, "b-d2hvp5auh3");
                    __builder.OpenElement(94, "div");
                    __builder.AddAttribute(95, "class", "pos-recharge-summary-row");
                    __builder.AddAttribute(96, "b-d2hvp5auh3");
                    __builder.AddMarkupContent(97, "<span b-d2hvp5auh3>充值金额</span>\n                            ");
                    __builder.OpenElement(98, "span");
                    __builder.AddAttribute(99, "b-d2hvp5auh3");
                    __builder.AddMarkupContent(100, "¥");
                    __builder.AddContent(101, ChargeAmount.ToString("N2"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    // The gift row appears only for a positive gift, because OnGiftInput turns
                    // empty, unparsable or non-positive text into zero.
                    if (GiftAmount > 0)
                    {
                        __builder.OpenElement(102, "div");
                        __builder.AddAttribute(103, "class", "pos-recharge-summary-row gift-row");
                        __builder.AddAttribute(104, "b-d2hvp5auh3");
                        __builder.AddMarkupContent(105, "<span b-d2hvp5auh3>赠送金额</span>\n                                ");
                        __builder.OpenElement(106, "span");
                        __builder.AddAttribute(107, "b-d2hvp5auh3");
                        __builder.AddMarkupContent(108, "+¥");
                        __builder.AddContent(109, GiftAmount.ToString("N2"));
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    __builder.OpenElement(110, "div");
                    __builder.AddAttribute(111, "class", "pos-recharge-summary-row total-row");
                    __builder.AddAttribute(112, "b-d2hvp5auh3");
                    __builder.AddMarkupContent(113, "<span b-d2hvp5auh3>充值后余额</span>\n                            ");
                    __builder.OpenElement(114, "span");
                    __builder.AddAttribute(115, "b-d2hvp5auh3");
                    __builder.AddMarkupContent(116, "¥");
                    // Preview of the balance after this top-up, computed as current balance plus
                    // charge plus gift. After success Member.Balance has already been raised,
                    // so it is shown as is and the credit is not counted twice.
                    __builder.AddContent(117, (RechargeSuccess ? Member.Balance : Member.Balance + ChargeAmount + GiftAmount).ToString("N2"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    // ErrorMessage is set by a failed or throwing save. It is cleared by any
                    // charge input, a quick amount pick, a new confirm or ResetForm.
                    if (!string.IsNullOrEmpty(ErrorMessage))
                    {
                        __builder.OpenElement(118, "div");
                        __builder.AddAttribute(119, "class", "pos-recharge-error");
                        __builder.AddAttribute(120, "b-d2hvp5auh3");
                        __builder.AddContent(121, ErrorMessage);
                        __builder.CloseElement();
                    }
                    // After a successful save the banner shows the already raised Member.Balance:
                    // a balance of 50 with a charge of 200 and a gift of 20 shows 270.00.
                    if (RechargeSuccess)
                    {
                        __builder.OpenElement(122, "div");
                        __builder.AddAttribute(123, "class", "pos-recharge-success pos-animate-scale");
                        __builder.AddAttribute(124, "b-d2hvp5auh3");
                        __builder.AddMarkupContent(125, "<svg width=\"32\" height=\"32\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-green)\" stroke-width=\"2\" b-d2hvp5auh3><circle cx=\"12\" cy=\"12\" r=\"10\" b-d2hvp5auh3></circle>\n                                <polyline points=\"8 12 11 15 16 9\" b-d2hvp5auh3></polyline></svg>\n                            ");
                        __builder.OpenElement(126, "span");
                        __builder.AddAttribute(127, "b-d2hvp5auh3");
                        __builder.AddMarkupContent(128, "充值成功！余额 ¥");
                        __builder.AddContent(129, Member.Balance.ToString("N2"));
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.OpenElement(130, "div");
                    __builder.AddAttribute(131, "class", "pos-recharge-footer");
                    __builder.AddAttribute(132, "b-d2hvp5auh3");
                    __builder.OpenElement(133, "button");
                    __builder.AddAttribute(134, "class", "pos-btn pos-btn-ghost pos-btn-lg");
                    __builder.AddAttribute(135, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnCloseClick));
                    __builder.AddAttribute(136, "b-d2hvp5auh3");
                    // The left button reads as close after success and as cancel before it. Either
                    // way it runs OnCloseClick.
                    __builder.AddContent(137, RechargeSuccess ? "关闭" : "取消");
                    __builder.CloseElement();
                    // The confirm button is removed after success, so the same form cannot be
                    // submitted again until ResetForm clears RechargeSuccess.
                    if (!RechargeSuccess)
                    {
                        __builder.OpenElement(138, "button");
                        __builder.AddAttribute(139, "class", "pos-btn pos-btn-green pos-btn-lg pos-recharge-confirm");
                        __builder.AddAttribute(140, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnConfirmRechargeClick));
                        // Disabled while a save is in flight or while the charge is zero, which
                        // covers empty, unparsable and non-positive custom input.
                        __builder.AddAttribute(141, "disabled", Submitting || ChargeAmount <= 0);
                        __builder.AddAttribute(142, "b-d2hvp5auh3");
                        // While Submitting is true the label changes to a progress text.
                        // OnConfirmRechargeClick sets Submitting and calls StateHasChanged before
                        // it awaits the save.
                        if (Submitting)
                        {
                            __builder.AddMarkupContent(143, "<span b-d2hvp5auh3>提交中...</span>");
                        }
                        else
                        {
                            __builder.OpenElement(144, "span");
                            __builder.AddAttribute(145, "b-d2hvp5auh3");
                            __builder.AddMarkupContent(146, "确认充值 ¥");
                            __builder.AddContent(147, ChargeAmount.ToString("N2"));
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
        #pragma warning restore 1998
#nullable restore
#line 225 "D:\app\ERP\Jalvanor.Erp.Windows.Service\Pages\Pos\Components\PosRecharge.razor"
       
    /// <summary>
    /// Supplies the operator code and name that are written into each balance record.
    /// </summary>
    [Inject] ICurrentUser CurrentUser { get; set; }
    /// <summary>
    /// Creates the record and parameter objects before their fields are filled in.
    /// </summary>
    [Inject] ModelCreatorService ModelCreator { get; set; }
    /// <summary>
    /// Persists the balance record. Its boolean result decides between the success view and the
    /// retry message.
    /// </summary>
    [Inject] MemberDal MemberDal { get; set; }

    /// <summary>
    /// Set by the parent. When false the component renders nothing.
    /// </summary>
    [Parameter] public bool Visible { get; set; }
    /// <summary>
    /// The member being topped up. On success this same object has its Balance raised in place and
    /// is then passed to OnRecharged.
    /// </summary>
    [Parameter] public MemberDto Member { get; set; }
    /// <summary>
    /// Raised once for each successful save, with the updated Member.
    /// </summary>
    [Parameter] public EventCallback<MemberDto> OnRecharged { get; set; }
    /// <summary>
    /// Raised after ResetForm when either close button is clicked. Visible is a parameter, so
    /// hiding the dialog is up to the handler of this callback.
    /// </summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>
    /// Fixed choices for the quick buttons, shared by all instances. OnCustomInput also checks
    /// typed values against this array so that a matching entry lights up.
    /// </summary>
    static readonly decimal[] QuickAmounts = { 50, 100, 200, 300, 500, 1000 };

    /// <summary>
    /// The quick amount currently highlighted. It is null when the charge came from a custom value
    /// not in QuickAmounts, or when the input was invalid.
    /// </summary>
    decimal? SelectedAmount;
    /// <summary>
    /// Raw text of the custom amount box. It is kept apart from ChargeAmount so that unparsable
    /// text can stay visible while the charge drops to zero.
    /// </summary>
    string vCustomAmount = string.Empty;
    string vGiftAmount = string.Empty;
    /// <summary>
    /// The parsed charge, always zero or positive. It drives the summary, the confirm label and
    /// whether confirm is enabled.
    /// </summary>
    decimal ChargeAmount;
    /// <summary>
    /// The parsed gift, always zero or positive. It is added to the credited total but not to the
    /// charged amount.
    /// </summary>
    decimal GiftAmount;
    /// <summary>
    /// True from the start of a save until that save's finally block runs. While true, confirm is
    /// disabled.
    /// </summary>
    bool Submitting;
    /// <summary>
    /// True from a successful save until ResetForm. It switches the dialog to its result view and
    /// makes the balance preview show Member.Balance as it is.
    /// </summary>
    bool RechargeSuccess;
    string ErrorMessage = string.Empty;
    ElementReference CustomInputRef;

    // 渲染去重快照
    bool _snapVisible;
    /// <summary>
    /// Copies of the displayed values from the last render that ShouldRender allowed. The raw input
    /// texts are not tracked, so typing that leaves ChargeAmount and GiftAmount unchanged, such as
    /// 100 becoming 100.0, does not trigger a re-render.
    /// </summary>
    bool _snapSubmitting;
    bool _snapRechargeSuccess;
    decimal? _snapSelectedAmount;
    decimal _snapChargeAmount;
    decimal _snapGiftAmount;
    string _snapError = string.Empty;
    string _snapMemberId = string.Empty;

    /// <summary>
    /// Allows a render only when a tracked value differs from its snapshot, and then refreshes
    /// every snapshot at once. Blazor consults this after StateHasChanged and after event handlers,
    /// but not for the first render.
    /// </summary>
    protected override bool ShouldRender()
    {
        // The member is tracked by Id only, so a change in Member.Balance alone does not cause a
        // render. The success path still renders because RechargeSuccess and Submitting change at
        // the same time.
        var memberId = Member?.Id.ToString() ?? string.Empty;
        if (_snapVisible != Visible
            || _snapSubmitting != Submitting
            || _snapRechargeSuccess != RechargeSuccess
            || _snapSelectedAmount != SelectedAmount
            || _snapChargeAmount != ChargeAmount
            || _snapGiftAmount != GiftAmount
            || _snapError != ErrorMessage
            || _snapMemberId != memberId)
        {
            _snapVisible = Visible;
            _snapSubmitting = Submitting;
            _snapRechargeSuccess = RechargeSuccess;
            _snapSelectedAmount = SelectedAmount;
            _snapChargeAmount = ChargeAmount;
            _snapGiftAmount = GiftAmount;
            _snapError = ErrorMessage;
            _snapMemberId = memberId;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Sets the charge and the highlight together and writes the amount into the custom box as
    /// text, so 200 becomes 200.00. It also clears any earlier error.
    /// </summary>
    void SelectAmount(decimal amount)
    {
        SelectedAmount = amount;
        ChargeAmount = amount;
        vCustomAmount = amount.ToString("F2");
        ErrorMessage = string.Empty;
    }

    void OnCustomInput(ChangeEventArgs e)
    {
        vCustomAmount = e.Value?.ToString() ?? string.Empty;
        // Only a parsable value above zero becomes the charge. For example, 120 gives ChargeAmount
        // 120 with no highlight and 100 highlights the 100 button. Empty text, 0, -5 or letters
        // set the charge to zero, which disables confirm. Parsing follows the current culture.
        if (decimal.TryParse(vCustomAmount, out var val) && val > 0)
        {
            ChargeAmount = val;
            SelectedAmount = QuickAmounts.Contains(val) ? val : null;
        }
        else
        {
            ChargeAmount = 0;
            SelectedAmount = null;
        }
        ErrorMessage = string.Empty;
    }

    void OnGiftInput(ChangeEventArgs e)
    {
        vGiftAmount = e.Value?.ToString() ?? string.Empty;
        // Empty, unparsable, zero or negative gift text gives a gift of zero. For example, -10
        // counts as 0 while the box still shows -10.
        GiftAmount = decimal.TryParse(vGiftAmount, out var val) && val > 0 ? val : 0;
    }

    /// <summary>
    /// Builds a recharge record from the current member and amounts and saves it through MemberDal
    /// on a pool thread. On success it raises the member's balance and notifies the parent.
    /// Failures end up in ErrorMessage, and the finally block always clears Submitting and
    /// re-renders.
    /// </summary>
    async Task OnConfirmRechargeClick()
    {
        // Returns without doing anything when there is no member or no positive charge. The hidden
        // body and the disabled confirm button normally keep this path from being reached.
        if (Member == null || ChargeAmount <= 0) return;
        ErrorMessage = string.Empty;
        Submitting = true;
        // Renders the progress label and the disabled button right away, before the save begins.
        StateHasChanged();

        try
        {
            // Charge and gift are credited as one total. For example, a charge of 200 with a gift
            // of 20 on a balance of 50 gives TotalAmt 220, PreAmt 50 and AfterAmt 270.
            var totalCredit = ChargeAmount + GiftAmount;
            var record = ModelCreator.Create<MemberBalanceRecordDto>();
            record.MemberId = Member.Id;
            record.MemberCode = Member.MemberCode;
            record.MemberName = Member.MemberName;
            record.RechargeAmt = ChargeAmount;
            record.GiftAmt = GiftAmount;
            record.PreAmt = Member.Balance;
            record.TotalAmt = totalCredit;
            record.AfterAmt = Member.Balance + totalCredit;
            record.ChangeType = Jalvanor.Erp.Models.Common.Enums.ChargeRecordType.Recharge;
            record.TradeTime = DateTime.Now;
            record.OperatorId = CurrentUser.UserCode;
            record.OperatorName = CurrentUser.UserName;
            // The remark mentions the gift only when there is one, with both amounts in N2 form.
            record.Remark = GiftAmount > 0
                ? $"POS充值 ¥{ChargeAmount:N2} (赠送 ¥{GiftAmount:N2})"
                : $"POS充值 ¥{ChargeAmount:N2}";

            var param = ModelCreator.Create<CreateMemberBalanceRecordParam>();
            param.Model = record;

            // The synchronous data call runs through Task.Run, so the handler awaits it instead of
            // blocking on it. Any exception it throws surfaces at this await and lands in the
            // catch below.
            var result = await Task.Run(() => MemberDal.CreateMemberBalanceRecord(param));
            if (result)
            {
                // The balance is raised on the object the parent passed in, and this happens
                // before OnRecharged is raised, so the parent receives the new balance.
                Member.Balance += totalCredit;
                RechargeSuccess = true;
                await OnRecharged.InvokeAsync(Member);
            }
            else
            {
                // A false result leaves the balance and RechargeSuccess untouched, so the confirm
                // button stays available for another attempt.
                ErrorMessage = "充值失败，请重试";
            }
        }
        catch (Exception ex)
        {
            // Any exception is shown with its message, including one thrown by an OnRecharged
            // handler after the save succeeded. In that case RechargeSuccess and the raised
            // balance are already in place.
            ErrorMessage = "充值异常: " + ex.Message;
        }
        finally
        {
            // Runs on every path, so the confirm button is enabled again or, after success, the
            // result view is shown.
            Submitting = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Clears the form first so that a reopened dialog starts empty, then tells the parent.
    /// </summary>
    async Task OnCloseClick()
    {
        ResetForm();
        await OnClose.InvokeAsync();
    }

    /// <summary>
    /// Returns every input and status field to its starting value. The snapshots are not touched
    /// here; the next ShouldRender that sees the difference updates them.
    /// </summary>
    void ResetForm()
    {
        SelectedAmount = null;
        vCustomAmount = string.Empty;
        vGiftAmount = string.Empty;
        ChargeAmount = 0;
        GiftAmount = 0;
        Submitting = false;
        RechargeSuccess = false;
        ErrorMessage = string.Empty;
    }
#line default
#line hidden
#nullable disable
    }
}
#pragma warning restore 1591
