/*
 * Renders a modal for adding or changing the online password of an ID card, shown only while
 * Visible is true. Each password box writes its text into a private field on every input event.
 * ComponentBase re-renders after the event, which updates the add-or-change mode tag from whether
 * the old-password box is empty. Confirming, by button or by Enter in the last box, runs the
 * checks in a fixed order, shows the first failure in LocalError, and on success passes the old
 * and new passwords to OnConfirm as a tuple. Confirm and cancel both empty the fields; hiding
 * through Visible alone keeps them.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

public class PosChangePassModal : ComponentBase
{
    /// <summary>
    /// 是否显示弹窗。
    /// </summary>
    [Parameter]
    public bool Visible { get; set; }

    /// <summary>
    /// 确认修改时的回调：Item1 为旧密码（6 位数字或空串=新增模式），Item2 为新密码。
    /// </summary>
    [Parameter]
    public EventCallback<(string OldPassword, string NewPassword)> OnConfirm { get; set; }

    /// <summary>
    /// 取消时的回调。
    /// </summary>
    [Parameter]
    public EventCallback OnCancel { get; set; }

    // 本地字段（输入通过 oninput 手动更新）
    private string OldPass = string.Empty;
    private string NewPass = string.Empty;
    private string ConfirmPass = string.Empty;
    /// <summary>
    /// When empty, no error row is rendered. Each confirm attempt clears it first, so only the
    /// latest failure is shown.
    /// </summary>
    private string LocalError = string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Returning before any element is opened means the hidden modal leaves no overlay in the
        // page.
        if (!Visible)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pos-yb-modal-overlay");
        builder.AddAttribute(2, "role", "dialog");
        builder.AddAttribute(3, "aria-modal", "true");
        builder.AddAttribute(4, "aria-label", "修改身份证密码");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "pos-yb-modal-dialog pos-yb-modal-dialog-sm");
        // Clicks inside the dialog stop here and do not bubble to the overlay or any ancestor
        // handler.
        builder.AddEventStopPropagationAttribute(7, "onclick", true);

        // 标题栏
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "pos-yb-modal-header");
        builder.AddMarkupContent(10,
            "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\">"
            + "<rect x=\"3\" y=\"4\" width=\"18\" height=\"16\" rx=\"2\"></rect>\n"
            + "<circle cx=\"9\" cy=\"11\" r=\"2\"></circle>\n"
            + "<path d=\"M14 10h4M14 14h4M5 17h6\"></path></svg>\n");
        builder.AddMarkupContent(11, "<h3 class=\"pos-yb-modal-title\">修改身份证密码（线上）</h3>\n");
        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "class", "pos-yb-modal-close");
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelClick));
        builder.AddAttribute(15, "aria-label", "关闭");
        builder.AddMarkupContent(16, "×");
        builder.CloseElement();
        builder.CloseElement();

        // 内容区
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "pos-yb-modal-body");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "pos-yb-modal-mode-row");
        builder.OpenElement(22, "span");
        // IsNewMode reads OldPass at render time, so typing the first character of an old password
        // switches the tag and description to change mode, and clearing it switches back.
        builder.AddAttribute(23, "class", "pos-yb-modal-mode-tag " + (IsNewMode ? "pos-yb-modal-mode-tag--new" : "pos-yb-modal-mode-tag--edit"));
        builder.AddContent(24, IsNewMode ? "新增密码" : "修改密码");
        builder.CloseElement();
        builder.AddMarkupContent(25, "\n");
        builder.OpenElement(26, "span");
        builder.AddAttribute(27, "class", "pos-yb-modal-mode-desc");
        builder.AddContent(28, IsNewMode ? "旧密码留空，将为本卡新增线上密码" : "需先验证旧密码再设置新密码");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(30, "<div class=\"pos-yb-modal-hint\">\n操作前请将社保卡放置于读卡器上。新密码须为 6 位数字。\n</div>\n");

        // 旧密码
        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "pos-yb-modal-field");
        builder.AddMarkupContent(33, "<label class=\"pos-yb-modal-label\">旧密码<span class=\"pos-yb-modal-optional\">（可空）</span></label>\n");
        builder.OpenElement(34, "input");
        builder.AddAttribute(35, "class", "pos-yb-modal-input");
        builder.AddAttribute(36, "type", "password");
        // maxlength only limits typing in the browser; OnConfirmClickAsync still checks length and
        // digits itself.
        builder.AddAttribute(37, "maxlength", "6");
        builder.AddAttribute(38, "inputmode", "numeric");
        builder.AddAttribute(39, "autocomplete", "off");
        builder.AddAttribute(40, "placeholder", "留空 = 新增密码");
        builder.AddAttribute(41, "value", OldPass);
        builder.AddAttribute(42, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnOldPassInput));
        builder.CloseElement();
        builder.CloseElement();

        // 新密码
        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "pos-yb-modal-field");
        builder.AddMarkupContent(46, "<label class=\"pos-yb-modal-label\">新密码</label>\n");
        builder.OpenElement(47, "input");
        builder.AddAttribute(48, "class", "pos-yb-modal-input");
        builder.AddAttribute(49, "type", "password");
        builder.AddAttribute(50, "maxlength", "6");
        builder.AddAttribute(51, "inputmode", "numeric");
        builder.AddAttribute(52, "autocomplete", "new-password");
        builder.AddAttribute(53, "placeholder", "6 位数字");
        builder.AddAttribute(54, "value", NewPass);
        builder.AddAttribute(55, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnNewPassInput));
        builder.CloseElement();
        builder.CloseElement();

        // 确认新密码
        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "pos-yb-modal-field");
        builder.AddMarkupContent(59, "<label class=\"pos-yb-modal-label\">确认新密码</label>\n");
        builder.OpenElement(60, "input");
        builder.AddAttribute(61, "class", "pos-yb-modal-input");
        builder.AddAttribute(62, "type", "password");
        builder.AddAttribute(63, "maxlength", "6");
        builder.AddAttribute(64, "inputmode", "numeric");
        builder.AddAttribute(65, "autocomplete", "new-password");
        builder.AddAttribute(66, "placeholder", "再次输入新密码");
        builder.AddAttribute(67, "value", ConfirmPass);
        builder.AddAttribute(68, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnConfirmPassInput));
        // Only the confirm box submits on Enter; pressing Enter in the first two boxes does
        // nothing here.
        builder.AddAttribute(69, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnInputKeyDown));
        builder.CloseElement();
        builder.CloseElement();

        if (!string.IsNullOrEmpty(LocalError))
        {
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "pos-yb-modal-error");
            builder.AddContent(72, LocalError);
            builder.CloseElement();
        }

        builder.CloseElement();

        // 操作按钮
        builder.OpenElement(74, "div");
        builder.AddAttribute(75, "class", "pos-yb-modal-actions");
        builder.OpenElement(76, "button");
        builder.AddAttribute(77, "class", "pos-yb-modal-btn pos-yb-modal-btn-ghost");
        builder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelClick));
        builder.AddMarkupContent(79, "取消");
        builder.CloseElement();
        builder.AddMarkupContent(80, "\n");
        builder.OpenElement(81, "button");
        builder.AddAttribute(82, "class", "pos-yb-modal-btn pos-yb-modal-btn-primary");
        builder.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConfirmClickAsync));
        builder.AddMarkupContent(84, "确定");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>旧密码为空则视为新增模式；否则为修改密码模式。</summary>
    private bool IsNewMode => string.IsNullOrEmpty(OldPass);

    /// <summary>
    /// Each handler turns a null event value into an empty string, so the checks in
    /// OnConfirmClickAsync never meet null.
    /// </summary>
    private void OnOldPassInput(ChangeEventArgs e) => OldPass = e.Value?.ToString() ?? string.Empty;
    private void OnNewPassInput(ChangeEventArgs e) => NewPass = e.Value?.ToString() ?? string.Empty;
    private void OnConfirmPassInput(ChangeEventArgs e) => ConfirmPass = e.Value?.ToString() ?? string.Empty;

    private async Task OnInputKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
        {
            await OnConfirmClickAsync();
        }
    }

    private async Task OnConfirmClickAsync()
    {
        // Cleared first, so a success leaves no old message and a failure shows only the first
        // rule broken.
        LocalError = string.Empty;

        // 新密码必传 6 位数字
        if (string.IsNullOrEmpty(NewPass) || NewPass.Length != 6 || !IsSixDigits(NewPass))
        {
            LocalError = "新密码必须为 6 位数字";
            return;
        }

        // 新密码与确认密码一致性校验
        if (NewPass != ConfirmPass)
        {
            LocalError = "两次输入的新密码不一致";
            return;
        }

        // 如果旧密码非空，则必须 6 位数字
        if (!string.IsNullOrEmpty(OldPass))
        {
            // An empty old password skips this block and means add mode; a value such as "12345"
            // fails here.
            if (OldPass.Length != 6 || !IsSixDigits(OldPass))
            {
                LocalError = "旧密码格式不对，要么留空（新增）要么 6 位数字";
                return;
            }
        }

        // 防止旧密码=新密码
        if (!string.IsNullOrEmpty(OldPass) && OldPass == NewPass)
        {
            // Reachable only in change mode, for example when old, new and confirm are all
            // "123456".
            LocalError = "新密码不能与旧密码相同";
            return;
        }

        // The tuple is built before the fields are cleared. Strings are immutable, so it still
        // holds the entered values when OnConfirm runs.
        var result = (OldPass, NewPass);
        OldPass = string.Empty;
        NewPass = string.Empty;
        ConfirmPass = string.Empty;
        // The modal does not change Visible itself, so whether it closes after OnConfirm depends
        // on the parent.
        await OnConfirm.InvokeAsync(result);
    }

    private async Task OnCancelClick()
    {
        // Cancel also clears LocalError, so the next time the modal is shown it has no leftover
        // message.
        OldPass = string.Empty;
        NewPass = string.Empty;
        ConfirmPass = string.Empty;
        LocalError = string.Empty;
        await OnCancel.InvokeAsync();
    }

    /// <summary>
    /// 判断字符串是否为全数字（6 位）。
    /// </summary>
    private static bool IsSixDigits(string s)
    {
        // Length is checked first, so the loop only ever inspects six characters.
        if (s.Length != 6) return false;
        foreach (char c in s)
        {
            // The explicit '0' to '9' range accepts ASCII digits only, so full-width or other
            // Unicode digits that char.IsDigit would accept are rejected.
            if (c < '0' || c > '9') return false;
        }

        return true;
    }
}
