/*
 * Renders the member-card payment tab of checkout and turns the cashier's entry into a deduction
 * amount for the parent. The parent owns every value: balance, amount due, raw input text and
 * parsed PayAmount all arrive as parameters. OnInput and the quick buttons send new values back
 * through PayInputChanged and PayAmountChanged, always as a pair. ShouldRender compares four of
 * those values with a snapshot that OnAfterRender records, so unchanged parameters skip a redraw.
 * FocusAsync lets a parent holding a component reference move focus to the amount field.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// 会员卡支付面板，子组件只负责渲染 + 回调。
/// </summary>
public class PosMemberCardPanel : ComponentBase
{
    private const string HeaderMarkup =
        "<div class=\"member-pay-header\"><svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-blue)\" stroke-width=\"2\"><path d=\"M20 21v-2a4 4 0 00-4-4H8a4 4 0 00-4 4v2\"></path>" +
        "<circle cx=\"12\" cy=\"7\" r=\"4\"></circle></svg><span>会员卡支付</span></div>";

    private const string InsufficientHintMarkup =
        "<div class=\"balance-insufficient-hint\"><svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-orange)\" stroke-width=\"2\"><circle cx=\"12\" cy=\"12\" r=\"10\"></circle>" +
        "<line x1=\"12\" y1=\"8\" x2=\"12\" y2=\"12\"></line><line x1=\"12\" y1=\"16\" x2=\"12.01\" y2=\"16\"></line></svg>余额不足，可部分扣款后用其他方式补差</div>";

    private const string RechargeHintMarkup =
        "<div class=\"recharge-bonus-hint pos-animate-in\"><svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-green)\" stroke-width=\"2\"><path d=\"M12 2v20M17 5H9.5a3.5 3.5 0 000 7h5a3.5 3.5 0 010 7H6\"></path></svg>" +
        "<span>提示: 充值 <strong>200元赠20元</strong>，充值 <strong>500元赠60元</strong></span></div>";

    /// <summary>
    /// Display-only and not part of the ShouldRender snapshot, so a change of name alone doesn't
    /// redraw the panel.
    /// </summary>
    [Parameter] public string MemberName { get; set; } = string.Empty;
    [Parameter] public decimal MemberBalance { get; set; }
    [Parameter] public decimal RemainingPayable { get; set; }
    /// <summary>
    /// Two-way pairs: PayInput holds the text as typed and PayAmount the parsed, clamped value. The
    /// panel sees new values only after the parent passes them back in.
    /// </summary>
    [Parameter] public EventCallback<string> PayInputChanged { get; set; }
    [Parameter] public string PayInput { get; set; } = string.Empty;
    [Parameter] public decimal PayAmount { get; set; }
    [Parameter] public EventCallback<decimal> PayAmountChanged { get; set; }
    /// <summary>
    /// Reached through the split button, which appears only when the card is short or the entered
    /// amount is below the amount due.
    /// </summary>
    [Parameter] public EventCallback OnAddAsTender { get; set; }
    [Parameter] public EventCallback OnInputFocus { get; set; }
    [Parameter] public EventCallback OnInputBlur { get; set; }

    /// <summary>
    /// Filled during render by AddElementReferenceCapture and read only by FocusAsync.
    /// </summary>
    private Microsoft.AspNetCore.Components.ElementReference InputRef;

    /// <summary>上一次渲染时的状态快照，用于 ShouldRender 判断</summary>
    private decimal _prevBalance;
    private decimal _prevRemaining;
    private string _prevPayInput = string.Empty;
    private decimal _prevPayAmount;

    /// <summary>
    /// The most the card can cover: a balance of 80 with 120.50 due gives 80, and a balance of 500
    /// with 120.50 due gives 120.50.
    /// </summary>
    private decimal MaxDeduct => Math.Min(MemberBalance, RemainingPayable);
    /// <summary>
    /// Strictly less, so a balance equal to the amount due counts as enough.
    /// </summary>
    private bool IsBalanceInsufficient => MemberBalance < RemainingPayable;

    protected override bool ShouldRender()
    {
        // 只有实际值变化时才重渲染，防止每次输入击键都全量重建
        if (MemberBalance != _prevBalance || RemainingPayable != _prevRemaining ||
            PayInput != _prevPayInput || PayAmount != _prevPayAmount)
            return true;
        return false;
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // 记录当前状态为"已渲染快照"，供下次 ShouldRender 比较
        _prevBalance = MemberBalance;
        _prevRemaining = RemainingPayable;
        _prevPayInput = PayInput;
        _prevPayAmount = PayAmount;
    }

    /// <summary>
    /// Public so a parent can focus the input through a component reference. Any exception from
    /// focusing is swallowed, so the caller gets no signal that focus failed.
    /// </summary>
    public async Task FocusAsync()
    {
        try
        {
            await InputRef.FocusAsync();
        }
        catch
        {
            // 输入框尚未渲染或不可聚焦时忽略
        }
    }

    private async Task OnInput(ChangeEventArgs e)
    {
        // A null value becomes an empty string. The parse uses decimal.TryParse with the current
        // culture, then clamps to the range 0 to MemberBalance: with a balance of 150, "300" gives
        // 150, "-5" gives 0, and "abc" or "" gives 0, while the typed text is still sent
        // unchanged.
        string val = e.Value?.ToString() ?? string.Empty;
        await PayInputChanged.InvokeAsync(val);
        // 同步更新 PayAmount，避免父组件读取到旧值
        decimal parsedAmount = decimal.TryParse(val, out var p) ? Math.Max(0, Math.Min(p, MemberBalance)) : 0;
        await PayAmountChanged.InvokeAsync(parsedAmount);
    }

    /// <summary>
    /// Sends MaxDeduct as the amount and mirrors it as two-decimal text: a balance of 80 with 120.5
    /// due sends 80 and "80.00".
    /// </summary>
    private async Task OnPayMaxClick()
    {
        decimal max = MaxDeduct;
        await PayAmountChanged.InvokeAsync(max);
        await PayInputChanged.InvokeAsync(max.ToString("F2"));
    }

    /// <summary>
    /// Sends the full amount due with no balance clamp; the button that calls this is rendered only
    /// when the balance covers it.
    /// </summary>
    private async Task OnPayExactClick()
    {
        await PayAmountChanged.InvokeAsync(RemainingPayable);
        await PayInputChanged.InvokeAsync(RemainingPayable.ToString("F2"));
    }

    private async Task OnFocus()
    {
        await OnInputFocus.InvokeAsync();
    }

    private async Task OnBlur()
    {
        await OnInputBlur.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "checkout-member-pay pos-card pay-panel-member");
        builder.AddAttribute(2, "id", "panel-member");
        builder.AddAttribute(3, "role", "tabpanel");
        builder.AddAttribute(4, "aria-label", "会员卡支付");
        builder.AddMarkupContent(5, HeaderMarkup);

        // 余额卡片
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "member-balance-card " + (IsBalanceInsufficient ? "balance-low" : "balance-ok"));

        builder.OpenRegion(8);
        RenderBalanceRow(builder, "balance-row", "会员", "balance-name", MemberName);
        builder.CloseRegion();

        builder.OpenRegion(9);
        RenderBalanceRow(builder, "balance-row balance-main", "可用余额", "balance-value", "¥" + MemberBalance.ToString("N2"));
        builder.CloseRegion();

        builder.OpenRegion(10);
        RenderBalanceRow(builder, "balance-row", "待付金额", "balance-due", "¥" + RemainingPayable.ToString("N2"));
        builder.CloseRegion();

        if (IsBalanceInsufficient)
        {
            builder.AddMarkupContent(11, InsufficientHintMarkup);
        }
        builder.CloseElement();

        // The recharge offer appears only when the balance is short and below 200. A balance of
        // 150 with 300 due shows it; a balance of 250 with 300 due doesn't.
        if (IsBalanceInsufficient && MemberBalance < 200m)
        {
            builder.AddMarkupContent(12, RechargeHintMarkup);
        }

        // 扣款金额输入区
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "member-pay-amount");
        builder.AddMarkupContent(15, "<label class=\"member-pay-label\">扣款金额</label>");

        builder.OpenElement(16, "input");
        builder.AddAttribute(17, "type", "number");
        builder.AddAttribute(18, "class", "pos-input pos-input-lg");
        builder.AddAttribute(19, "placeholder", "输入扣款金额");
        // Bound one way from PayInput, so typed text stays in the field only via oninput, then
        // PayInputChanged, then the parent passing PayInput back.
        builder.AddAttribute(20, "value", PayInput);
        builder.AddAttribute(21, "step", "0.01");
        builder.AddAttribute(22, "min", "0");
        builder.AddAttribute(23, "max", (object)MaxDeduct);
        builder.AddAttribute(24, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
        builder.AddAttribute(25, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnFocus));
        builder.AddAttribute(26, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
        builder.AddAttribute(27, "autocomplete", "new-password");
        builder.AddElementReferenceCapture(28, element => InputRef = element);
        builder.CloseElement();

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "member-pay-quick-btns");

        builder.OpenElement(31, "button");
        builder.AddAttribute(32, "class", "pos-btn pos-btn-ghost member-pay-max");
        builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPayMaxClick));
        // Both labels call OnPayMaxClick, so the amount sent is MaxDeduct either way; the balance
        // appears in the label only when it is short.
        builder.AddContent(34, IsBalanceInsufficient ? $"全部余额 ¥{MemberBalance:N2}" : "全额扣款");
        builder.CloseElement();

        // The exact-amount button exists only when the balance covers the amount due.
        if (!IsBalanceInsufficient)
        {
            builder.OpenElement(35, "button");
            builder.AddAttribute(36, "class", "pos-btn pos-btn-ghost member-pay-exact");
            builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPayExactClick));
            builder.AddContent(38, "正好 ¥" + RemainingPayable.ToString("N2"));
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        // 余额不足或部分扣款时，允许先扣会员卡再用其他方式补差
        if (IsBalanceInsufficient || PayAmount < RemainingPayable)
        {
            // Example: with a balance of 500 and 100 due, a PayAmount of 60 shows "先扣 ¥60.00", a
            // PayAmount of 0 keeps the button visible but disabled, and 100 hides it.
            builder.OpenElement(39, "button");
            builder.AddAttribute(40, "class", "pos-btn pos-btn-ghost split-add-btn");
            // Forwards with no arguments; the amount added is whatever PayAmount the parent
            // currently holds.
            builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnAddAsTender.InvokeAsync()));
            builder.AddAttribute(42, "disabled", PayAmount <= 0m);
            builder.AddContent(43, $"先扣 ¥{PayAmount:N2} 余额（剩余用其他方式）");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// A shared label/value row; each call sits in its own region, so its sequence numbers can
    /// restart at 0.
    /// </summary>
    private static void RenderBalanceRow(RenderTreeBuilder builder, string rowClass, string label, string valueClass, string value)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", rowClass);
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "balance-label");
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", valueClass);
        builder.AddContent(7, value);
        builder.CloseElement();
        builder.CloseElement();
    }
}
