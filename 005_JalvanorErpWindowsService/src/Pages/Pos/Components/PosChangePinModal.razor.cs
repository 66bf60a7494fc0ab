/*
 * Renders a modal that collects an old PIN, a new PIN and a repeat of the new PIN, and hands the
 * old and new pair to the parent only after local checks pass. The parent controls display through
 * Visible, and nothing is rendered while it is false. Each input copies every keystroke into a
 * private field. The confirm handler checks those fields and puts the first failing message into
 * LocalError, which the next render shows. On success or cancel the PIN fields are wiped before
 * the parent callback runs.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// 线下改社保卡 PIN 弹窗：输入旧 PIN + 新 PIN
/// </summary>
public class PosChangePinModal : ComponentBase
{
    [Parameter] public bool Visible { get; set; }
    /// <summary>
    /// Receives the old and new PIN as a tuple once every check in OnConfirmClickAsync passes; the
    /// repeat entry is not passed on.
    /// </summary>
    [Parameter] public EventCallback<(string OldPin, string NewPin)> OnConfirm { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }

    /// <summary>
    /// Hold exactly what was typed, with a null input value stored as an empty string.
    /// </summary>
    private string OldPin = string.Empty;
    private string NewPin = string.Empty;
    private string ConfirmPin = string.Empty;

    /// <summary>
    /// Message from the last failed confirm; when it is empty, no error row is rendered.
    /// </summary>
    private string LocalError = string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!Visible)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pos-yb-modal-overlay");
        builder.AddAttribute(2, "role", "dialog");
        builder.AddAttribute(3, "aria-modal", "true");
        builder.AddAttribute(4, "aria-label", "修改社保卡密码");
        // A click on the backdrop cancels, while the dialog's stopPropagation below keeps clicks
        // inside the dialog from reaching this handler.
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOverlayClick));

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "pos-yb-modal-dialog pos-yb-modal-dialog-sm");
        // Without this, every click on an input or button inside the dialog would bubble up to the
        // overlay and close it.
        builder.AddEventStopPropagationAttribute(8, "onclick", true);

        // 标题栏
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "pos-yb-modal-header");
        builder.AddMarkupContent(11, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><rect x=\"3\" y=\"11\" width=\"18\" height=\"11\" rx=\"2\"></rect>\n                    <path d=\"M7 11V7a5 5 0 0110 0v4\"></path></svg>\n                ");
        builder.AddMarkupContent(12, "<h3 class=\"pos-yb-modal-title\">修改社保卡密码（线下）</h3>\n                ");
        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "class", "pos-yb-modal-close");
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelClick));
        builder.AddAttribute(16, "aria-label", "关闭");
        builder.AddMarkupContent(17, "×");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(18, "\n\n            ");

        // 内容
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "pos-yb-modal-body");
        builder.AddMarkupContent(21, "<div class=\"pos-yb-modal-hint\">\n                    请将社保卡放置在读卡器上，输入旧 PIN 和新 PIN 后点击[确定]。\n                    密码必须为 6 位数字。\n                </div>\n\n                ");

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "pos-yb-modal-field");
        builder.AddMarkupContent(24, "<label class=\"pos-yb-modal-label\">旧 PIN</label>\n                    ");
        builder.OpenElement(25, "input");
        builder.AddAttribute(26, "class", "pos-yb-modal-input");
        builder.AddAttribute(27, "type", "password");
        builder.AddAttribute(28, "maxlength", "6");
        builder.AddAttribute(29, "placeholder", "6 位数字");
        // The value is written and the oninput handler reads it back, so each keystroke lands in
        // OldPin and the following render writes the same text back.
        builder.AddAttribute(30, "value", OldPin);
        builder.AddAttribute(31, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
        {
            OldPin = e.Value?.ToString() ?? string.Empty;
        }));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(32, "\n\n                ");

        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "pos-yb-modal-field");
        builder.AddMarkupContent(35, "<label class=\"pos-yb-modal-label\">新 PIN</label>\n                    ");
        builder.OpenElement(36, "input");
        builder.AddAttribute(37, "class", "pos-yb-modal-input");
        builder.AddAttribute(38, "type", "password");
        builder.AddAttribute(39, "maxlength", "6");
        builder.AddAttribute(40, "placeholder", "6 位数字");
        builder.AddAttribute(41, "value", NewPin);
        builder.AddAttribute(42, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
        {
            NewPin = e.Value?.ToString() ?? string.Empty;
        }));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(43, "\n\n                ");

        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "pos-yb-modal-field");
        builder.AddMarkupContent(46, "<label class=\"pos-yb-modal-label\">确认新 PIN</label>\n                    ");
        builder.OpenElement(47, "input");
        builder.AddAttribute(48, "class", "pos-yb-modal-input");
        builder.AddAttribute(49, "type", "password");
        builder.AddAttribute(50, "maxlength", "6");
        builder.AddAttribute(51, "placeholder", "再次输入新 PIN");
        builder.AddAttribute(52, "value", ConfirmPin);
        builder.AddAttribute(53, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
        {
            ConfirmPin = e.Value?.ToString() ?? string.Empty;
        }));
        builder.CloseElement();
        builder.CloseElement();

        // The error row appears only after a failed confirm, and typing does not hide it because
        // the input handlers leave LocalError alone.
        if (!string.IsNullOrEmpty(LocalError))
        {
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "pos-yb-modal-error");
            builder.AddContent(56, LocalError);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(57, "\n\n            ");

        // 按钮
        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", "pos-yb-modal-actions");
        builder.OpenElement(60, "button");
        builder.AddAttribute(61, "class", "pos-yb-modal-btn pos-yb-modal-btn-ghost");
        builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelClick));
        builder.AddMarkupContent(63, "取消");
        builder.CloseElement();
        builder.AddMarkupContent(64, "\n                ");
        builder.OpenElement(65, "button");
        builder.AddAttribute(66, "class", "pos-yb-modal-btn pos-yb-modal-btn-primary");
        builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConfirmClickAsync));
        builder.AddMarkupContent(68, "确定");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private async Task OnConfirmClickAsync()
    {
        // The checks run in a fixed order and stop at the first failure, so only one message
        // shows. For example, old 123456, new 654321 and confirm 654320 pass both length checks
        // and stop at the mismatch. Old and new both 123456 with a matching confirm reaches the
        // last check. The checks look only at length and equality.
        LocalError = string.Empty;
        if (string.IsNullOrEmpty(OldPin) || OldPin.Length != 6)
        {
            LocalError = "请输入 6 位旧 PIN";
            return;
        }
        if (string.IsNullOrEmpty(NewPin) || NewPin.Length != 6)
        {
            LocalError = "请输入 6 位新 PIN";
            return;
        }
        if (NewPin != ConfirmPin)
        {
            LocalError = "两次输入的新 PIN 不一致";
            return;
        }
        if (NewPin == OldPin)
        {
            LocalError = "新 PIN 不能与旧 PIN 相同";
            return;
        }

        // The pair is copied before the fields are cleared, so the callback still receives the
        // typed values.
        var pins = (OldPin, NewPin);
        OldPin = NewPin = ConfirmPin = string.Empty;
        await OnConfirm.InvokeAsync(pins);
    }

    private async Task OnCancelClick()
    {
        // Cancel wipes every entry and the error so the next opening starts empty, then lets the
        // parent hide the dialog.
        OldPin = NewPin = ConfirmPin = LocalError = string.Empty;
        await OnCancel.InvokeAsync();
    }

    private async Task OnOverlayClick()
    {
        // Backdrop clicks take the same reset-and-notify path as the cancel and close buttons.
        await OnCancelClick();
    }
}
