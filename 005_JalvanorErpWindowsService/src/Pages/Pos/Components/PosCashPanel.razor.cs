/*
 * Renders the cash-tender panel of the POS checkout as a hand-built Blazor render tree. It shows
 * an amount input, an exact-amount button and a row of suggested denominations. While only part of
 * the payable has been received, it also shows add-on denomination buttons and a
 * take-this-cash-first button. The component holds no amount of its own: typed text, denomination
 * picks and key presses all go out through the parent's callbacks, and the parent sends CashInput,
 * CashReceived and RemainingPayable back in as parameters. ShouldRender and OnAfterRender share
 * four snapshot fields, so a parent re-render reaches this panel only when one of those values or
 * Editable has changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

public class PosCashPanel : ComponentBase
{
    /// <summary>现金实收输入绑定值。</summary>
    [Parameter]
    public string CashInput { get; set; } = string.Empty;

    /// <summary>现金实收输入变动时回调。</summary>
    [Parameter]
    public EventCallback<string> CashInputChanged { get; set; }

    /// <summary>已收现金（用于"先收 X 元现金"按钮显示当前已收金额）。</summary>
    [Parameter]
    public decimal CashReceived { get; set; }

    /// <summary>剩余应付。</summary>
    [Parameter]
    public decimal RemainingPayable { get; set; }

    /// <summary>是否允许现金面板的快捷按钮与输入框修改（对应系统开关"可修改折扣与实收金额"）。默认可改动。</summary>
    [Parameter]
    public bool Editable { get; set; } = true;

    /// <summary>"正好"按钮回调。</summary>
    [Parameter]
    public EventCallback OnPayExact { get; set; }

    /// <summary>面额按钮回调 — 参数为新的实收金额。</summary>
    [Parameter]
    public EventCallback<decimal> OnDenomClick { get; set; }

    /// <summary>"先收 X 元现金"按钮回调。</summary>
    [Parameter]
    public EventCallback OnAddCashAsTender { get; set; }

    /// <summary>Enter 提交。</summary>
    [Parameter]
    public EventCallback OnConfirm { get; set; }

    /// <summary>Esc 返回。</summary>
    [Parameter]
    public EventCallback OnBack { get; set; }

    /// <summary>input 获得焦点时回调。</summary>
    [Parameter]
    public EventCallback OnInputFocus { get; set; }

    /// <summary>input 失去焦点时回调。</summary>
    [Parameter]
    public EventCallback OnInputBlur { get; set; }

    /// <summary>输入框 ElementReference，供父组件调用 <see cref="FocusAsync"/> 聚焦。</summary>
    public ElementReference CashInputRef;

    // ── 上次渲染时的参数快照，供 ShouldRender 比较 ────────────────────────

    private decimal PrevCashReceived;
    /// <summary>
    /// Both start at zero. Blazor performs the very first render without consulting ShouldRender,
    /// so these initial values never suppress it.
    /// </summary>
    private decimal PrevRemainingPayable;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per call site, so the loop bodies below emit the same numbers
        // on every iteration, as Blazor's diffing expects for generated siblings.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "checkout-cash pos-card pay-panel-cash");
        builder.AddAttribute(2, "id", "panel-cash");
        builder.AddAttribute(3, "role", "tabpanel");
        builder.AddAttribute(4, "aria-label", "现金支付");

        // 收款金额输入框
        builder.OpenElement(5, "input");
        builder.AddAttribute(6, "type", "number");
        builder.AddAttribute(7, "class", "pos-input pos-input-lg cash-amount-input");
        builder.AddAttribute(8, "placeholder", Editable ? "输入收款金额" : "实收金额已锁定（按应付整额）");
        builder.AddAttribute(9, "aria-label", "收款金额");
        // The box is filled from CashInput only. OnCashInput forwards the raw text to
        // CashInputChanged and stores nothing here, so after a re-render the box shows whatever
        // value the parent passed back.
        builder.AddAttribute(10, "value", CashInput);
        builder.AddAttribute(11, "step", "0.01");
        builder.AddAttribute(12, "min", "0");
        // Blazor omits a bool attribute that is false, and it also leaves out the null title on
        // the next line, so the editable state has neither a disabled flag nor a tooltip.
        builder.AddAttribute(13, "disabled", !Editable);
        builder.AddAttribute(14, "title", Editable ? null : "系统已关闭「可修改折扣与实收金额」，仅可按应付整额收款");
        // oninput fires on every edit, not only on blur, so the parent receives each intermediate
        // string, including an empty one when the box is cleared.
        builder.AddAttribute(15, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnCashInput));
        builder.AddAttribute(16, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnCashKeyDown));
        builder.AddAttribute(17, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnInputFocus));
        builder.AddAttribute(18, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnInputBlur));
        builder.AddAttribute(19, "autocomplete", "new-password");
        builder.AddElementReferenceCapture(20, value => CashInputRef = value);
        builder.CloseElement();

        // 面额按钮
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "denomination-grid");

        // This button sets no disabled attribute, so it stays clickable when Editable is false,
        // which fits the locked placeholder that allows collecting only the full payable.
        builder.OpenElement(24, "button");
        builder.AddAttribute(25, "class", "denom-btn " + (IsExactSelected ? "denom-selected" : ""));
        builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPayExactClick));
        builder.AddMarkupContent(27, "正好");
        builder.CloseElement();

        // Each iteration has its own copy of d, so each lambda below sends the denomination of its
        // own button.
        foreach (decimal d in SmartDenominations)
        {
            builder.OpenElement(28, "button");
            builder.AddAttribute(29, "class", "denom-btn " + (IsDenomSelected(d) ? "denom-selected" : ""));
            builder.AddAttribute(30, "disabled", !Editable);
            builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDenomButtonClick(d)));
            builder.AddMarkupContent(32, "¥");
            builder.AddContent(33, FormatDenomLabel(d));
            builder.CloseElement();
        }

        builder.CloseElement();

        // 累加收款
        if (CashReceived > 0 && CashReceived < RemainingPayable)
        {
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "cash-accumulate");
            builder.AddAttribute(36, "aria-label", "累加收款");

            builder.OpenElement(37, "span");
            builder.AddAttribute(38, "class", "cash-acc-label");
            builder.AddMarkupContent(39, "已收 ¥");
            builder.AddContent(40, CashReceived.ToString("N2"));
            builder.AddMarkupContent(41, "，再收:");
            builder.CloseElement();

            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "cash-acc-btns");
            foreach (decimal d in AccumulateDenominations)
            {
                builder.OpenElement(45, "button");
                builder.AddAttribute(46, "class", "denom-btn denom-acc");
                builder.AddAttribute(47, "disabled", !Editable);
                builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnAccumulateClick(d)));
                builder.AddMarkupContent(49, "+¥");
                builder.AddContent(50, d.ToString("0"));
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        // 部分现金收款
        if (CashReceived > 0 && CashReceived < RemainingPayable)
        {
            builder.OpenElement(51, "button");
            builder.AddAttribute(52, "class", "pos-btn pos-btn-ghost split-add-btn");
            builder.AddAttribute(53, "disabled", !Editable);
            builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddCashAsTender));
            builder.AddMarkupContent(55, "先收 ¥");
            builder.AddContent(56, CashReceived.ToString("N2"));
            builder.AddMarkupContent(57, " 现金（余额用其他方式）");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// 智能推荐面额 — 根据剩余应付给出 3~5 个建议面额。
    /// </summary>
    private List<decimal> SmartDenominations
    {
        // Trace for RemainingPayable 37.5: step 1 adds 38, step 2 adds 50, 100, 200 and 500, and
        // step 3 adds 40. Step 4 then sorts and keeps 38, 40, 50, 100, 200.
        get
        {
            decimal remaining = RemainingPayable;
            if (remaining <= 0)
            {
                return new List<decimal> { 10, 20, 50, 100, 200 };
            }

            var suggestions = new List<decimal>();
            decimal[] standardDenominations = { 5, 10, 20, 50, 100, 200, 500 };

            // 1. 向上取整的金额
            decimal roundUp = Math.Ceiling(remaining);
            // Only a fractional amount rounds up to something larger than itself, so a whole
            // remaining such as 45 adds nothing here.
            if (roundUp > remaining && roundUp <= 500)
                suggestions.Add(roundUp);

            // 2. 不小于剩余应付的标准面额
            foreach (decimal d in standardDenominations)
                if (d >= remaining && !suggestions.Contains(d))
                    suggestions.Add(d);

            // 3. 剩余应付大于 10 时，加入向上取整到十位的金额
            if (remaining > 10)
            {
                // Rounds up to the next ten, so 37.5 becomes 40. A remaining that is already a
                // multiple of ten, such as 450, equals itself and fails the next check.
                decimal nextExc = Math.Ceiling(remaining / 10) * 10;
                if (nextExc > remaining && nextExc < 500 && !suggestions.Contains(nextExc))
                    suggestions.Insert(suggestions.Count > 0 && suggestions[0] < nextExc ? 1 : 0, nextExc);
            }

            // 4. 要求显示 3~5 个：取前 5，去重排序
            suggestions =
                suggestions.Distinct().OrderBy(x => x).Take(5).ToList();

            // 5. 不足 3 个时从标准面额补足
            if (suggestions.Count < 3)
            {
                // For RemainingPayable 450, only 500 survives the steps above, so 5, 10, 20 and 50
                // are appended until five items exist, giving 5, 10, 20, 50, 500. For any amount
                // above 500 the list is 5, 10, 20, 50, 100.
                foreach (decimal d in standardDenominations)
                {
                    if (!suggestions.Contains(d)) suggestions.Add(d);
                    if (suggestions.Count >= 5) break;
                }

                suggestions = suggestions.OrderBy(x => x).Take(5).ToList();
            }

            return suggestions;
        }
    }

    /// <summary>当前现金实收是否已精确等于剩余应付，用于"正好"按钮高亮。</summary>
    private bool IsExactSelected =>
        RemainingPayable > 0 && CashReceived == RemainingPayable;

    /// <summary>
    /// 给定面额按钮是否正在被选中 — 仅当 CashReceived > 0 且等于该面额才高亮，
    /// 避免"没收款"状态下每个按钮都误判为高亮。
    /// </summary>
    private bool IsDenomSelected(decimal d) =>
        !IsExactSelected && CashReceived > 0 && CashReceived == d;

    /// <summary>累加收款用的常用面额（¥5 / ¥10 / ¥20 / ¥50 / ¥100）。</summary>
    private static readonly decimal[] AccumulateDenominations = { 5, 10, 20, 50, 100 };

    private async Task OnCashInput(ChangeEventArgs e)
    {
        // A null event value becomes an empty string, so the parent never receives null.
        string raw = e.Value?.ToString() ?? string.Empty;
        await CashInputChanged.InvokeAsync(raw);
    }

    private async Task OnCashKeyDown(KeyboardEventArgs e)
    {
        // Only Enter and Escape are handled; every other key passes without a callback.
        switch (e.Key)
        {
            case "Enter":
                await OnConfirm.InvokeAsync();
                break;
            case "Escape":
                await OnBack.InvokeAsync();
                break;
        }
    }

    private async Task OnPayExactClick() => await OnPayExact.InvokeAsync();

    private async Task OnDenomButtonClick(decimal amount) => await OnDenomClick.InvokeAsync(amount);

    /// <summary>累积收款：在当前已收 CashReceived 基础上再加 denomAmount。</summary>
    private async Task OnAccumulateClick(decimal denomAmount)
    {
        // Sends a running total, not the increment. With CashReceived 30, the +¥20 button passes
        // 50 to OnDenomClick, the same callback the grid uses for an absolute amount.
        decimal newTotal = CashReceived + denomAmount;
        await OnDenomClick.InvokeAsync(newTotal);
    }

    /// <summary>
    /// Values of 1 and above print as whole numbers, while smaller values keep one decimal place.
    /// </summary>
    private static string FormatDenomLabel(decimal d) =>
        d >= 1 ? d.ToString("0") : d.ToString("0.0");

    /// <summary>
    /// Callback parameters are not compared, so a parent change that only swaps a callback does not
    /// re-render this panel.
    /// </summary>
    protected override bool ShouldRender()
    {
        // 只在关键参数变化时才重新渲染 — 父组件会在其它状态变化时频繁 StateHasChanged，
        // 导致子面板反复重算 SmartDenominations、重绘按钮。
        if (CashReceived != PrevCashReceived
            || RemainingPayable != PrevRemainingPayable
            || CashInput != PrevCashInput
            || Editable != PrevEditable)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Runs after each completed render, including the first, so the next ShouldRender compares
    /// against the values last drawn.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        PrevCashReceived = CashReceived;
        PrevRemainingPayable = RemainingPayable;
        PrevCashInput = CashInput;
        PrevEditable = Editable;
    }

    /// <summary>
    /// Initialised to the same defaults as CashInput and Editable.
    /// </summary>
    private string PrevCashInput = string.Empty;
    private bool PrevEditable = true;

    /// <summary>
    /// 让输入框获取焦点。
    /// </summary>
    public async Task FocusAsync()
    {
        try
        {
            // CashInputRef is assigned by the element-reference capture in BuildRenderTree, so
            // before the first render it is still a default reference.
            await CashInputRef.FocusAsync();
        }
        catch
        {
            // 某些场景（页面尚未挂载）调用会抛异常，静默忽略。
        }
    }
}
