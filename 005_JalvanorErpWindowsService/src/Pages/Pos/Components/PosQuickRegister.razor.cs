/*
 * Renders a point-of-sale modal that registers a new member from an 11-digit phone number and an
 * optional name, and reports the result through callbacks. Typed input updates private fields.
 * ShouldRender compares those fields and the Visible parameter against saved copies, so the
 * component only redraws when something shown has changed. The register handler calls the injected
 * session service, shows a success banner for 800 ms, then passes the returned member to
 * OnRegistered. Closing clears the form and leaves the parent to hide the component through
 * Visible.
 */
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

public class PosQuickRegister : ComponentBase
{
    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback<Jalvanor.Erp.Models.Dtos.MemberDto> OnRegistered { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }

    [Inject] PosSaleSessionService Session { get; set; } = null!;

    const string Scope = "b-09rn126b3n";

    string vPhone = string.Empty;
    string vName = string.Empty;
    string ErrorMessage = string.Empty;
    bool Submitting;
    bool RegisterSuccess;
    ElementReference PhoneInputRef;
    /// <summary>
    /// Holds the Visible value from the last after-render pass, so that OnAfterRenderAsync can tell
    /// when the dialog has just opened.
    /// </summary>
    bool PrevVisible;

    /// <summary>
    /// Registration is allowed only with exactly 11 digits and no request in flight. It is also
    /// blocked after a success until OnCloseClick clears RegisterSuccess.
    /// </summary>
    bool CanRegister => vPhone.Length == 11 && !Submitting && !RegisterSuccess;

    /// <summary>
    /// Copies of every value the markup depends on, as of the last accepted render. ShouldRender
    /// compares against them.
    /// </summary>
    string SnapPhone = string.Empty;
    string SnapName = string.Empty;
    string SnapError = string.Empty;
    bool SnapVisible;
    bool SnapSubmitting;
    bool SnapRegisterSuccess;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // While hidden, the component emits no markup, so the inputs leave the DOM and their typed
        // text is discarded.
        if (!Visible) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pos-modal-overlay");
        builder.AddAttribute(2, "role", "presentation");
        // The Scope constant is added as a bare attribute on each element built here, matching the
        // attribute written into the literal markup strings.
        builder.AddAttribute(3, Scope);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "pos-quick-register pos-animate-scale");
        // Stops clicks inside the dialog from bubbling up to the overlay element.
        builder.AddEventStopPropagationAttribute(6, "onclick", true);
        builder.AddAttribute(7, "role", "dialog");
        builder.AddAttribute(8, "aria-modal", "true");
        builder.AddAttribute(9, "aria-label", "快速注册会员");
        builder.AddAttribute(10, Scope);

        // header
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "qr-header");
        builder.AddAttribute(13, Scope);
        builder.AddMarkupContent(14, "<svg width=\"22\" height=\"22\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-green)\" stroke-width=\"2\" b-09rn126b3n><path d=\"M16 21v-2a4 4 0 00-4-4H5a4 4 0 00-4 4v2\" b-09rn126b3n></path>\n                    <circle cx=\"8.5\" cy=\"7\" r=\"4\" b-09rn126b3n></circle>\n                    <line x1=\"20\" y1=\"8\" x2=\"20\" y2=\"14\" b-09rn126b3n></line>\n                    <line x1=\"23\" y1=\"11\" x2=\"17\" y2=\"11\" b-09rn126b3n></line></svg>\n                ");
        builder.AddMarkupContent(15, "<span b-09rn126b3n>快速注册会员</span>\n                ");
        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "class", "qr-close");
        builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
        builder.AddAttribute(19, Scope);
        builder.AddMarkupContent(20, "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" b-09rn126b3n><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\" b-09rn126b3n></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\" b-09rn126b3n></line></svg>");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(21, "\n\n            ");

        // body
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "qr-body");
        builder.AddAttribute(24, Scope);

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "qr-field");
        builder.AddAttribute(27, Scope);
        builder.AddMarkupContent(28, "<label class=\"qr-label\" b-09rn126b3n>手机号 <span class=\"qr-required\" b-09rn126b3n>*</span></label>\n                    ");
        builder.OpenElement(29, "input");
        builder.AddAttribute(30, "type", "tel");
        builder.AddAttribute(31, "class", "pos-input pos-input-lg");
        builder.AddAttribute(32, "placeholder", "输入手机号即为会员号");
        builder.AddAttribute(33, "maxlength", "11");
        builder.AddAttribute(34, "value", vPhone);
        builder.AddAttribute(35, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPhoneInput));
        builder.AddAttribute(36, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        builder.AddAttribute(37, "autocomplete", "new-password");
        builder.AddAttribute(38, Scope);
        // Captures the phone input so OnAfterRenderAsync can focus it when the dialog opens.
        builder.AddElementReferenceCapture(39, value => PhoneInputRef = value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(40, "\n                ");

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "qr-field");
        builder.AddAttribute(43, Scope);
        builder.AddMarkupContent(44, "<label class=\"qr-label\" b-09rn126b3n>姓名 <span class=\"qr-optional\" b-09rn126b3n>(选填)</span></label>\n                    ");
        builder.OpenElement(45, "input");
        builder.AddAttribute(46, "type", "text");
        builder.AddAttribute(47, "class", "pos-input pos-input-lg");
        builder.AddAttribute(48, "placeholder", "不填则以手机号作为姓名");
        builder.AddAttribute(49, "value", vName);
        // Unlike the phone field, the name is stored exactly as typed, without filtering or a
        // length cap.
        builder.AddAttribute(50, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => { vName = e.Value?.ToString() ?? string.Empty; }));
        builder.AddAttribute(51, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        builder.AddAttribute(52, "autocomplete", "new-password");
        builder.AddAttribute(53, Scope);
        builder.CloseElement();
        builder.CloseElement();

        // The error block is present only while ErrorMessage is non-empty. Typing a phone digit or
        // closing the dialog clears it.
        if (!string.IsNullOrEmpty(ErrorMessage))
        {
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "qr-error pos-animate-in");
            builder.AddAttribute(56, Scope);
            builder.AddContent(57, ErrorMessage);
            builder.CloseElement();
        }
        if (RegisterSuccess)
        {
            // Shown after a successful registration, during the 800 ms pause before OnRegistered
            // runs.
            builder.AddMarkupContent(58, "<div class=\"qr-success pos-animate-in\" b-09rn126b3n><svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-green)\" stroke-width=\"2\" b-09rn126b3n><circle cx=\"12\" cy=\"12\" r=\"10\" b-09rn126b3n></circle><polyline points=\"8 12 11 15 16 9\" b-09rn126b3n></polyline></svg>\n                        注册成功！已自动关联会员\n                    </div>");
        }
        builder.CloseElement();
        builder.AddMarkupContent(59, "\n\n            ");

        // footer
        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "qr-footer");
        builder.AddAttribute(62, Scope);
        builder.OpenElement(63, "button");
        builder.AddAttribute(64, "class", "pos-btn pos-btn-ghost pos-btn-lg");
        builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
        builder.AddAttribute(66, "disabled", Submitting);
        builder.AddAttribute(67, Scope);
        builder.AddMarkupContent(68, "\n                    取消\n                ");
        builder.CloseElement();
        builder.AddMarkupContent(69, "\n                ");
        builder.OpenElement(70, "button");
        builder.AddAttribute(71, "class", "pos-btn pos-btn-green pos-btn-lg");
        builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRegisterClick));
        // The register button is disabled whenever CanRegister is false, which covers an
        // incomplete number, a request in flight and an earlier success.
        builder.AddAttribute(73, "disabled", !CanRegister || Submitting);
        builder.AddAttribute(74, Scope);
        // The busy and idle labels use different sequence numbers, so the diff treats them as
        // separate content.
        if (Submitting)
            builder.AddMarkupContent(75, "<span b-09rn126b3n>注册中...</span>");
        else
            builder.AddMarkupContent(76, "<span b-09rn126b3n>注册并关联</span>");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override bool ShouldRender()
    {
        // A parent re-render that passes the same Visible value, with no field changed, produces
        // no render. Only the six tracked values can cause one.
        bool changed = SnapVisible != Visible
            || SnapSubmitting != Submitting
            || SnapRegisterSuccess != RegisterSuccess
            || SnapPhone != vPhone
            || SnapName != vName
            || SnapError != ErrorMessage;
        // Snapshots are refreshed only when a render will happen, so the next call compares
        // against what is actually on screen.
        if (changed)
        {
            SnapVisible = Visible;
            SnapSubmitting = Submitting;
            SnapRegisterSuccess = RegisterSuccess;
            SnapPhone = vPhone;
            SnapName = vName;
            SnapError = ErrorMessage;
        }
        return changed;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Focuses the phone input only on the render where Visible goes from false to true. Later
        // renders of the open dialog leave focus where the user put it, and nothing is focused
        // while the success banner is up.
        if (Visible && !PrevVisible && !RegisterSuccess)
        {
            // Any exception from focusing is ignored, so a failed focus does not break the
            // after-render step.
            try { await PhoneInputRef.FocusAsync(); } catch { }
        }
        // Updated on every after-render call, whether or not focus was attempted.
        PrevVisible = Visible;
    }

    void OnPhoneInput(ChangeEventArgs e)
    {
        var val = e.Value?.ToString() ?? string.Empty;
        // Keeps only digits and at most the first 11. For example, "138-0000-11112" gives
        // "13800001111".
        vPhone = new string(val.Where(char.IsDigit).Take(11).ToArray());
        ErrorMessage = string.Empty;
    }

    async Task OnKeyDown(KeyboardEventArgs e)
    {
        // Enter submits only when registration is allowed; otherwise it does nothing. Escape
        // closes from either input.
        if (e.Key == "Enter" && CanRegister)
            await OnRegisterClick();
        else if (e.Key == "Escape")
            await OnCloseClick();
    }

    async Task OnRegisterClick()
    {
        if (!CanRegister) return;
        // Any failed check returns before touching state.
        if (vPhone.Length != 11) { ErrorMessage = "请输入11位手机号"; return; }

        ErrorMessage = string.Empty;
        Submitting = true;
        // Forces a render right away, so the button shows its busy label and disables before the
        // await.
        StateHasChanged();

        try
        {
            var member = await Session.QuickRegisterMemberAsync(vPhone, vName);
            RegisterSuccess = true;
            StateHasChanged();
            // Keeps the success banner visible for 800 ms before control passes to the parent.
            await Task.Delay(800);
            // OnRegistered runs while Submitting is still true. It is cleared only in the finally
            // block, after the parent's handler finishes.
            await OnRegistered.InvokeAsync(member);
        }
        catch (Exception ex)
        {
            // A service message containing this fixed phrase is treated as a duplicate phone
            // number and shown as a pointer to member lookup. Any other failure shows the raw
            // exception message after a prefix.
            if (ex.Message.Contains("已经被占用"))
                ErrorMessage = "该手机号已注册，请通过【查找会员】查询";
            else
                ErrorMessage = "注册失败: " + ex.Message;
        }
        finally { Submitting = false; StateHasChanged(); }
    }

    async Task OnCloseClick()
    {
        // Resets the form so the next opening starts empty. Visible itself is unchanged, because
        // hiding the dialog is left to the parent's OnClose handler.
        vPhone = string.Empty;
        vName = string.Empty;
        ErrorMessage = string.Empty;
        RegisterSuccess = false;
        await OnClose.InvokeAsync();
    }
}
