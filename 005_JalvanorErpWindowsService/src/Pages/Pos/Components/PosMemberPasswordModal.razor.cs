/*
 * Asks for a member password before the parent goes on, and sends the typed text to the parent,
 * which reports a wrong password back through ErrorText. Typing stores the text in vPass and
 * clears the local error. Enter or the confirm button checks only that something was typed, then
 * clears vPass and raises OnConfirm. ShouldRender compares five values with snapshots from the
 * last render and skips the render when none of them changed, so any new state the markup depends
 * on must be added to that comparison.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// 会员密码验证弹窗（[积分] / [余额] 等触发）
/// </summary>
public class PosMemberPasswordModal : ComponentBase
{
    [Parameter] public bool Visible { get; set; }
    [Parameter] public string MemberName { get; set; } = string.Empty;
    /// <summary>
    /// Message from the parent, shown only while there is no local error.
    /// </summary>
    [Parameter] public string ErrorText { get; set; } = string.Empty;
    [Parameter] public EventCallback<string> OnConfirm { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }

    /// <summary>
    /// Current password text, emptied after every confirm and cancel.
    /// </summary>
    private string vPass = string.Empty;
    private string LocalError = string.Empty;

    /// <summary>
    /// Copies of the render inputs as they were at the last render; ShouldRender both reads and
    /// refreshes them.
    /// </summary>
    private bool SnapVisible;
    private string SnapMemberName = string.Empty;
    private string SnapErrorText = string.Empty;
    private string SnapLocalError = string.Empty;
    private string SnapPass = string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!Visible)
        {
            return;
        }

        // The overlay has no click handler, so clicking outside the dialog does nothing and only
        // the close and cancel buttons dismiss it.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pos-yb-modal-overlay");
        builder.AddAttribute(2, "role", "dialog");
        builder.AddAttribute(3, "aria-modal", "true");
        builder.AddAttribute(4, "aria-label", "会员密码验证");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "pos-yb-modal-dialog pos-yb-modal-dialog-sm");
        builder.AddEventStopPropagationAttribute(7, "onclick", true);

        // 标题栏
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "pos-yb-modal-header");
        builder.AddMarkupContent(10, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><rect x=\"3\" y=\"11\" width=\"18\" height=\"11\" rx=\"2\"></rect>\r\n                    <path d=\"M7 11V7a5 5 0 0 1 10 0v4\"></path></svg>\r\n                ");
        builder.AddMarkupContent(11, "<h3 class=\"pos-yb-modal-title\">会员密码验证</h3>\r\n                ");
        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "class", "pos-yb-modal-close");
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelClick));
        builder.AddAttribute(15, "aria-label", "关闭");
        builder.AddMarkupContent(16, "×");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(17, "\r\n\r\n            ");

        // 内容
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "pos-yb-modal-body");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "pos-yb-modal-hint");
        builder.AddMarkupContent(22, "\r\n                    已开启「验证会员密码」：使用会员\r\n");
        // Without a member name the hint is still rendered, just with no bold name in it.
        if (!string.IsNullOrEmpty(MemberName))
        {
            builder.OpenElement(23, "strong");
            builder.AddContent(24, MemberName);
            builder.CloseElement();
        }
        builder.AddMarkupContent(25, "                    的余额/积分前，请输入会员密码确认。\r\n                ");
        builder.CloseElement();
        builder.AddMarkupContent(26, "\r\n\r\n                ");

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "pos-yb-modal-field");
        builder.AddMarkupContent(29, "<label class=\"pos-yb-modal-label\">会员密码</label>\r\n                    ");
        builder.OpenElement(30, "input");
        builder.AddAttribute(31, "class", "pos-yb-modal-input");
        builder.AddAttribute(32, "type", "password");
        // The new-password value asks the browser not to fill in a saved password.
        builder.AddAttribute(33, "autocomplete", "new-password");
        builder.AddAttribute(34, "placeholder", "请输入会员密码");
        builder.AddAttribute(35, "value", vPass);
        builder.AddAttribute(36, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPassInput));
        builder.AddAttribute(37, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnInputKeyDown));
        builder.CloseElement();
        builder.CloseElement();

        // LocalError takes precedence over ErrorText: the empty-entry message replaces the
        // parent's message until the next keystroke clears it.
        if (!string.IsNullOrEmpty(LocalError))
        {
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "pos-yb-modal-error");
            builder.AddContent(40, LocalError);
            builder.CloseElement();
        }
        else if (!string.IsNullOrEmpty(ErrorText))
        {
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "pos-yb-modal-error");
            builder.AddContent(43, ErrorText);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(44, "\r\n\r\n            ");

        // 按钮
        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "pos-yb-modal-actions");
        builder.OpenElement(47, "button");
        builder.AddAttribute(48, "class", "pos-yb-modal-btn pos-yb-modal-btn-ghost");
        builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelClick));
        builder.AddMarkupContent(50, "取消");
        builder.CloseElement();
        builder.AddMarkupContent(51, "\r\n                ");
        builder.OpenElement(52, "button");
        builder.AddAttribute(53, "class", "pos-yb-modal-btn pos-yb-modal-btn-primary");
        builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConfirmClickAsync));
        builder.AddMarkupContent(55, "确定");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void OnPassInput(ChangeEventArgs e)
    {
        vPass = e.Value?.ToString() ?? string.Empty;
        // Clearing here hides the empty-entry message as soon as typing starts, while ErrorText
        // stays until the parent changes it.
        LocalError = string.Empty;
    }

    private async Task OnInputKeyDown(KeyboardEventArgs e)
    {
        // Enter submits through the same checks as the confirm button; all other keys are ignored.
        if (e.Key == "Enter")
        {
            await OnConfirmClickAsync();
        }
    }

    private async Task OnConfirmClickAsync()
    {
        LocalError = string.Empty;
        // Only emptiness is checked here; whether the password is correct is left to the parent.
        if (string.IsNullOrEmpty(vPass))
        {
            LocalError = "请输入会员密码";
            return;
        }
        // The password is copied before the field is cleared, so the callback gets it while the
        // field re-renders empty; the change to vPass also makes ShouldRender return true.
        var pwd = vPass;
        vPass = string.Empty;
        await OnConfirm.InvokeAsync(pwd);
    }

    private async Task OnCancelClick()
    {
        vPass = string.Empty;
        LocalError = string.Empty;
        await OnCancel.InvokeAsync();
    }

    protected override bool ShouldRender()
    {
        // For example, after a confirm vPass goes from text to empty, so SnapPass differs and a
        // render happens. A callback that changes none of the five values renders nothing. The
        // first render does not consult this method.
        var shouldRender =
            SnapVisible != Visible ||
            SnapMemberName != MemberName ||
            SnapErrorText != ErrorText ||
            SnapLocalError != LocalError ||
            SnapPass != vPass;

        // The snapshots are updated only when a render happens, so they always match what is on
        // screen.
        if (shouldRender)
        {
            SnapVisible = Visible;
            SnapMemberName = MemberName;
            SnapErrorText = ErrorText;
            SnapLocalError = LocalError;
            SnapPass = vPass;
        }

        return shouldRender;
    }
}
