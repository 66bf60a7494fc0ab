/*
 * Renders a modal that collects a buyer's name and 18-character ID number before a restricted-drug
 * sale. It also shows the drug name, the requested quantity and the logged-in staff name as
 * read-only values. The parent passes Visible, GoodName, Quantity and MaxQuantity, and listens to
 * OnConfirm and OnClose. The typed name and ID live in private fields, and each ID keystroke
 * recomputes an error message. IsFormValid combines the name, the ID and the quantity check to
 * enable the confirm button. Confirming builds a SpecialDrugRegistration, clears the fields and
 * hands the record to OnConfirm, while cancelling clears the fields and raises OnClose.
 */
using System.Globalization;
using Jalvanor.Erp.Models.Common.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// 特殊药品实名登记弹窗（GSP含麻黄碱类复方制剂等特殊管理药品）
/// </summary>
public class PosSpecialDrugRegister : ComponentBase
{
    /// <summary>
    /// Added as a bare attribute to every element built in code and written into each literal
    /// markup block, so the component's scoped styles match all of its output.
    /// </summary>
    private const string CssScope = "b-9gs2qvz8y1";

    /// <summary>
    /// Only toggles the "visible" class on the overlay, and the markup is rendered either way, so
    /// typed values stay in place while hidden until confirm or cancel clears them.
    /// </summary>
    [Parameter] public bool Visible { get; set; }
    [Parameter] public string GoodName { get; set; } = string.Empty;
    [Parameter] public int Quantity { get; set; } = 1;
    /// <summary>
    /// Upper bound compared with Quantity: with this default, a Quantity of 3 shows the over-limit
    /// warning and keeps confirm disabled.
    /// </summary>
    [Parameter] public int MaxQuantity { get; set; } = 2;
    [Parameter] public EventCallback<SpecialDrugRegistration> OnConfirm { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }
    /// <summary>
    /// Supplies the staff name shown in the form and stored on the registration; a null UserName
    /// becomes "---" in both places.
    /// </summary>
    [Inject] private ICurrentUser CurrentUser { get; set; } = null!;

    /// <summary>
    /// The name, ID and error fields survive re-renders and are reset only by the confirm and
    /// cancel handlers.
    /// </summary>
    private string vBuyerName = string.Empty;
    private string vIdCardNo = string.Empty;
    /// <summary>
    /// Text shown under the ID input; empty means no error span is emitted, which is also the case
    /// while the ID box is blank.
    /// </summary>
    private string vIdCardError = string.Empty;

    /// <summary>3件式信息是否完整且数量合规</summary>
    private bool IsFormValid => !string.IsNullOrWhiteSpace(vBuyerName)
        && IsValidIdCard(vIdCardNo)
        && Quantity <= MaxQuantity;

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer can diff frames reliably; the
    /// conditional error and warning spans keep the same numbers whether or not they are emitted.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pos-modal-overlay " + (Visible ? "visible" : ""));
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "pos-special-drug-modal");
        // Stops clicks inside the dialog from bubbling up to the overlay element behind it.
        builder.AddEventStopPropagationAttribute(5, "onclick", true);
        builder.AddAttribute(6, CssScope);

        // 标题
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "sdm-header");
        builder.AddAttribute(9, CssScope);
        builder.AddMarkupContent(10, "<div class=\"sdm-icon-wrap\" b-9gs2qvz8y1><svg width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-orange)\" stroke-width=\"2\" b-9gs2qvz8y1><path d=\"M10.29 3.86L1.82 18a2 2 0 001.71 3h16.94a2 2 0 001.71-3L13.71 3.86a2 2 0 00-3.42 0z\" b-9gs2qvz8y1></path>\n                    <line x1=\"12\" y1=\"9\" x2=\"12\" y2=\"13\" b-9gs2qvz8y1></line>\n                    <line x1=\"12\" y1=\"17\" x2=\"12.01\" y2=\"17\" b-9gs2qvz8y1></line></svg></div>\n            ");
        builder.AddMarkupContent(11, "<h3 b-9gs2qvz8y1>特殊药品实名登记</h3>\n            ");
        builder.OpenElement(12, "p");
        builder.AddAttribute(13, "class", "sdm-subtitle");
        builder.AddAttribute(14, CssScope);
        builder.AddContent(15, GoodName);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(16, "\n\n        ");

        // 表单
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "sdm-body");
        builder.AddAttribute(19, CssScope);
        builder.AddMarkupContent(20, "<div class=\"sdm-notice\" b-9gs2qvz8y1><svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" b-9gs2qvz8y1><circle cx=\"12\" cy=\"12\" r=\"10\" b-9gs2qvz8y1></circle>\n                    <line x1=\"12\" y1=\"16\" x2=\"12\" y2=\"12\" b-9gs2qvz8y1></line>\n                    <line x1=\"12\" y1=\"8\" x2=\"12.01\" y2=\"8\" b-9gs2qvz8y1></line></svg>\n                根据GSP规定，含麻黄碱类复方制剂须实名登记，每人每次限购2个最小包装。\n            </div>\n\n            ");
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "sdm-form");
        builder.AddAttribute(23, CssScope);

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "sdm-field");
        builder.AddAttribute(26, CssScope);
        builder.AddMarkupContent(27, "<label b-9gs2qvz8y1>购买人姓名 <span class=\"required\" b-9gs2qvz8y1>*</span></label>\n                    ");
        builder.OpenElement(28, "input");
        builder.AddAttribute(29, "type", "text");
        builder.AddAttribute(30, "class", "sdm-input");
        builder.AddAttribute(31, "placeholder", "请输入购买人姓名");
        builder.AddAttribute(32, "autocomplete", "new-password");
        // Two-way binding: the value comes from vBuyerName, the oninput binder writes back on
        // every keystroke with null turned into empty, and SetUpdatesAttributeName tells the
        // renderer that this binder owns the value attribute.
        builder.AddAttribute(33, "value", BindConverter.FormatValue(vBuyerName, (CultureInfo?)null));
        builder.AddAttribute(34, "oninput", EventCallback.Factory.CreateBinder(this, value => vBuyerName = value ?? string.Empty, vBuyerName, (CultureInfo?)null));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(35, CssScope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(36, "\n\n                ");

        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "sdm-field");
        builder.AddAttribute(39, CssScope);
        builder.AddMarkupContent(40, "<label b-9gs2qvz8y1>身份证号 <span class=\"required\" b-9gs2qvz8y1>*</span></label>\n                    ");
        builder.OpenElement(41, "input");
        builder.AddAttribute(42, "type", "text");
        builder.AddAttribute(43, "class", "sdm-input");
        builder.AddAttribute(44, "placeholder", "请输入18位身份证号");
        builder.AddAttribute(45, "maxlength", "18");
        builder.AddAttribute(46, "value", vIdCardNo);
        // A plain value plus a custom handler is used instead of a binder so that each keystroke
        // also refreshes vIdCardError.
        builder.AddAttribute(47, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnIdCardInput));
        builder.AddAttribute(48, "autocomplete", "new-password");
        builder.AddAttribute(49, CssScope);
        builder.CloseElement();
        // Emitted only when ComputeIdCardError returned text, that is, for a non-blank but
        // malformed ID.
        if (!string.IsNullOrEmpty(vIdCardError))
        {
            builder.OpenElement(50, "span");
            builder.AddAttribute(51, "class", "sdm-error");
            builder.AddAttribute(52, CssScope);
            builder.AddContent(53, vIdCardError);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(54, "\n\n                ");

        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "sdm-field");
        builder.AddAttribute(57, CssScope);
        builder.AddMarkupContent(58, "<label b-9gs2qvz8y1>购买数量</label>\n                    ");
        builder.OpenElement(59, "div");
        builder.AddAttribute(60, "class", "sdm-qty-row");
        builder.AddAttribute(61, CssScope);
        builder.OpenElement(62, "span");
        builder.AddAttribute(63, "class", "sdm-qty-value");
        builder.AddAttribute(64, CssScope);
        builder.AddContent(65, Quantity);
        builder.AddMarkupContent(66, " 个最小包装");
        builder.CloseElement();
        // Warning only: the quantity cannot be edited here, and IsFormValid separately blocks
        // confirming.
        if (Quantity > MaxQuantity)
        {
            builder.OpenElement(67, "span");
            builder.AddAttribute(68, "class", "sdm-qty-warn");
            builder.AddAttribute(69, CssScope);
            builder.AddMarkupContent(70, "超过限购数量(");
            builder.AddContent(71, MaxQuantity);
            builder.AddMarkupContent(72, "个)");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(73, "\n\n                ");

        builder.OpenElement(74, "div");
        builder.AddAttribute(75, "class", "sdm-field");
        builder.AddAttribute(76, CssScope);
        builder.AddMarkupContent(77, "<label b-9gs2qvz8y1>药品名称</label>\n                    ");
        builder.OpenElement(78, "span");
        builder.AddAttribute(79, "class", "sdm-readonly");
        builder.AddAttribute(80, CssScope);
        builder.AddContent(81, GoodName);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(82, "\n\n                ");

        builder.OpenElement(83, "div");
        builder.AddAttribute(84, "class", "sdm-field");
        builder.AddAttribute(85, CssScope);
        builder.AddMarkupContent(86, "<label b-9gs2qvz8y1>营业员</label>\n                    ");
        builder.OpenElement(87, "span");
        builder.AddAttribute(88, "class", "sdm-readonly");
        builder.AddAttribute(89, CssScope);
        // Uses the same fallback as StaffName in OnConfirmClick, so the shown and stored staff
        // names match.
        builder.AddContent(90, CurrentUser.UserName ?? "---");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(91, "\n\n        ");

        // 底部按钮
        builder.OpenElement(92, "div");
        builder.AddAttribute(93, "class", "sdm-footer");
        builder.AddAttribute(94, CssScope);
        builder.OpenElement(95, "button");
        builder.AddAttribute(96, "class", "pos-btn pos-btn-ghost sdm-btn-cancel");
        builder.AddAttribute(97, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
        builder.AddAttribute(98, CssScope);
        builder.AddMarkupContent(99, "取消销售");
        builder.CloseElement();
        builder.AddMarkupContent(100, "\n            ");
        builder.OpenElement(101, "button");
        builder.AddAttribute(102, "class", "pos-btn pos-btn-green sdm-btn-confirm");
        // Recomputed on every render, so it tracks each keystroke; a blank name, an invalid ID or
        // an excess quantity disables confirm.
        builder.AddAttribute(103, "disabled", !IsFormValid);
        builder.AddAttribute(104, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConfirmClick));
        builder.AddAttribute(105, CssScope);
        builder.AddMarkupContent(106, "确认登记并销售");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>身份证输入变化</summary>
    private void OnIdCardInput(Microsoft.AspNetCore.Components.ChangeEventArgs e)
    {
        // A null event value is stored as empty so that later checks never see null.
        vIdCardNo = e.Value?.ToString() ?? string.Empty;
        vIdCardError = ComputeIdCardError(vIdCardNo);
    }

    /// <summary>
    /// 简单身份证格式验证
    /// </summary>
    private bool IsValidIdCard(string idCard)
    {
        // ComputeIdCardError returns no text for blank input, so this explicit blank check is what
        // makes an empty ID invalid.
        return !string.IsNullOrWhiteSpace(idCard) && ComputeIdCardError(idCard).Length == 0;
    }

    /// <summary>
    /// 身份证格式校验
    /// </summary>
    private static string ComputeIdCardError(string idCard)
    {
        // Blank input yields no message, so an untouched or cleared box shows no error;
        // IsValidIdCard decides that blanks are invalid.
        if (string.IsNullOrWhiteSpace(idCard))
        {
            return string.Empty;
        }

        // Length is checked first, so an entry such as "12345" gets the length message rather than
        // the format message.
        if (idCard.Length != 18)
        {
            return "身份证号应为18位";
        }

        // Positions 0 to 16 must all be digits; only the final character may also be X.
        for (var i = 0; i < 17; i++)
        {
            if (!char.IsDigit(idCard[i]))
            {
                return "身份证号格式不正确";
            }
        }

        // Uppercasing lets a lowercase x pass: "12345678901234567x" has 18 characters, 17 leading
        // digits and a last character of 'X', so it returns empty and counts as valid.
        var last = char.ToUpper(idCard[17]);
        if (!char.IsDigit(last) && last != 'X')
        {
            return "身份证号格式不正确";
        }

        return string.Empty;
    }

    /// <summary>确认登记</summary>
    private async Task OnConfirmClick()
    {
        // Guards the handler itself instead of relying only on the button's disabled attribute.
        if (!IsFormValid) return;

        // The name and ID are trimmed, and the time is the local clock at the moment of
        // confirming.
        var registration = new SpecialDrugRegistration
        {
            BuyerName = vBuyerName.Trim(),
            IdCardNo = vIdCardNo.Trim(),
            GoodName = GoodName,
            Quantity = Quantity,
            StaffName = CurrentUser.UserName ?? "---",
            RegisterTime = DateTime.Now
        };

        // The fields are cleared before the callback is awaited, so the next registration starts
        // blank even if the parent keeps this component mounted.
        vBuyerName = string.Empty;
        vIdCardNo = string.Empty;
        vIdCardError = string.Empty;
        await OnConfirm.InvokeAsync(registration);
    }

    /// <summary>取消</summary>
    private async Task OnCloseClick()
    {
        // Cancelling discards the typed data the same way before notifying the parent.
        vBuyerName = string.Empty;
        vIdCardNo = string.Empty;
        vIdCardError = string.Empty;
        await OnClose.InvokeAsync();
    }

    /// <summary>实名登记结果</summary>
    public class SpecialDrugRegistration
    {
        /// <summary>
        /// Payload passed to OnConfirm; because it is nested, callers refer to it as
        /// PosSpecialDrugRegister.SpecialDrugRegistration.
        /// </summary>
        public string BuyerName { get; set; } = string.Empty;
        public string IdCardNo { get; set; } = string.Empty;
        public string GoodName { get; set; } = string.Empty;
        public int Quantity { get; set; }
        public string StaffName { get; set; } = string.Empty;
        public DateTime RegisterTime { get; set; }
    }
}
