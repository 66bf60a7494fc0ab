/*
 * Renders the sticky checkout footer of the point-of-sale screen and builds its render tree by
 * hand. The footer holds an optional error panel with a recovery hint, an expandable detail and a
 * copy button, then an amount summary with optional rounding, points and cash lines, then the
 * confirm button. The parent owns every amount, flag and message and passes them in as parameters.
 * The component keeps only two UI flags of its own: whether the detail is expanded and whether a
 * copy just succeeded. It skips a re-render unless one of the values it compares has changed since
 * the last render.
 */
namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

public class PosCheckoutActions : ComponentBase
{
    /// <summary>
    /// Scope attribute added to every element so the component's scoped stylesheet applies. The
    /// same literal also appears inside the raw markup strings below, so it must be changed in both
    /// places together.
    /// </summary>
    private const string CssScope = "b-967g4uvd51";

    /// <summary>
    /// Used only by CopyErrorDetail, to call the browser clipboard.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = null!;

    /// <summary>是否可以确认收款</summary>
    [Parameter] public bool CanConfirm { get; set; }

    /// <summary>是否正在提交中</summary>
    [Parameter] public bool Submitting { get; set; }

    /// <summary>错误信息（空表示无错误）</summary>
    [Parameter] public string ErrorMessage { get; set; } = string.Empty;

    /// <summary>错误详情（可展开查看）</summary>
    [Parameter] public string ErrorDetail { get; set; } = string.Empty;

    /// <summary>提交过程当前步骤文字提示（如：校验追溯码 / 扣减库存 / 保存价格...）</summary>
    [Parameter] public string SubmitStepText { get; set; } = string.Empty;

    /// <summary>当前支付方式显示</summary>
    [Parameter] public string PayMethodLabel { get; set; } = string.Empty;

    /// <summary>缺少追溯码的商品数量</summary>
    [Parameter] public int TraceMissingCount { get; set; }

    /// <summary>已验证的追溯码数量</summary>
    [Parameter] public int TraceVerifiedCount { get; set; }

    /// <summary>当前支付方式需收金额</summary>
    [Parameter] public decimal PayableAmount { get; set; }

    /// <summary>应收总额</summary>
    [Parameter] public decimal TotalDueAmount { get; set; }

    /// <summary>抹零金额（正数=抹掉，负数=补整）</summary>
    [Parameter] public decimal MolingAmount { get; set; }

    /// <summary>积分抵扣金额</summary>
    [Parameter] public decimal PointsDeductAmount { get; set; }

    /// <summary>最终实付金额</summary>
    [Parameter] public decimal FinalPayable { get; set; }

    /// <summary>现金支付时是否显示找零</summary>
    [Parameter] public bool ShowCashChange { get; set; }

    /// <summary>现金实收金额</summary>
    [Parameter] public decimal CashReceived { get; set; }

    /// <summary>现金支付找零金额</summary>
    [Parameter] public decimal CashChangeAmount { get; set; }

    /// <summary>
    /// A positive result means the cash received is less than the amount due for this payment
    /// method. For example, 58.50 due with 50.00 received gives 8.50. Zero or a negative result
    /// means enough cash was given.
    /// </summary>
    private decimal CashShortfall =>
        this.PayableAmount - this.CashReceived;

    /// <summary>
    /// Local UI state that expands the error detail. It is toggled by the detail button and reset
    /// when the error is dismissed.
    /// </summary>
    private bool ShowDetail;
    /// <summary>
    /// Set to true for about two seconds after a successful copy, which switches the copy button's
    /// label to "copied".
    /// </summary>
    private bool Copied;

    [Parameter] public EventCallback OnBack { get; set; }
    /// <summary>
    /// Bound directly to the confirm button's click. The button is disabled while CanConfirm is
    /// false, so no click is raised then.
    /// </summary>
    [Parameter] public EventCallback OnConfirm { get; set; }
    /// <summary>
    /// Raised after the dismiss icon has cleared the local detail and copy flags. Clearing the
    /// message itself is left to the parent.
    /// </summary>
    [Parameter] public EventCallback OnDismissError { get; set; }

    /// <summary>
    /// Sequence numbers are fixed per source position and let the renderer match elements between
    /// renders. When editing, keep them constant, unique and increasing, and never reuse one for a
    /// different element.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "checkout-sticky-footer");
        builder.AddAttribute(2, CssScope);

        // The whole notification area is emitted only for a non-empty message. An empty
        // ErrorMessage therefore hides the hint, the detail and the dismiss icon as well.
        if (!string.IsNullOrEmpty(this.ErrorMessage))
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "checkout-notif-area");
            builder.AddAttribute(5, CssScope);

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "checkout-error checkout-error-shake");
            builder.AddAttribute(8, "role", "alert");
            builder.AddAttribute(9, CssScope);
            // Raw markup is inserted as-is, so the scope attribute has to be written literally
            // inside the string rather than added through AddAttribute.
            builder.AddMarkupContent(10,
                "<svg class=\"checkout-error-icon\" width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-967g4uvd51>"
                + "<circle cx=\"12\" cy=\"12\" r=\"10\" b-967g4uvd51></circle>"
                + "<line x1=\"15\" y1=\"9\" x2=\"9\" y2=\"15\" b-967g4uvd51></line>"
                + "<line x1=\"9\" y1=\"9\" x2=\"15\" y2=\"15\" b-967g4uvd51></line></svg>\r\n                ");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "checkout-error-body");
            builder.AddAttribute(13, CssScope);

            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "checkout-error-msg");
            builder.AddAttribute(16, CssScope);
            builder.AddContent(17, this.ErrorMessage);
            builder.CloseElement();

            // A null or empty hint means no keyword matched, and the hint span is omitted.
            var hint = GetRecoveryHint(this.ErrorMessage);
            if (!string.IsNullOrEmpty(hint))
            {
                builder.OpenElement(18, "span");
                builder.AddAttribute(19, "class", "checkout-error-hint");
                builder.AddAttribute(20, CssScope);
                builder.AddContent(21, hint);
                builder.CloseElement();
            }

            // The expand and copy buttons appear only when there is detail text. The pre block
            // also requires ShowDetail to be true.
            if (!string.IsNullOrEmpty(this.ErrorDetail))
            {
                if (this.ShowDetail)
                {
                    builder.OpenElement(22, "pre");
                    builder.AddAttribute(23, "class", "checkout-error-detail");
                    builder.AddAttribute(24, CssScope);
                    builder.AddContent(25, this.ErrorDetail);
                    builder.CloseElement();
                }

                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "checkout-error-actions");
                builder.AddAttribute(28, CssScope);

                builder.OpenElement(29, "button");
                builder.AddAttribute(30, "class", "checkout-error-action-btn");
                builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.ToggleDetail));
                // Stopping propagation keeps these clicks from bubbling to handlers on ancestor
                // elements.
                builder.AddEventStopPropagationAttribute(32, "onclick", true);
                builder.AddAttribute(33, CssScope);
                builder.AddContent(34, this.ShowDetail ? "收起详情" : "展开详情");
                builder.CloseElement();

                builder.AddMarkupContent(35, "\r\n                            ");

                builder.OpenElement(36, "button");
                builder.AddAttribute(37, "class", "checkout-error-action-btn checkout-error-copy-btn");
                builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.CopyErrorDetail));
                builder.AddEventStopPropagationAttribute(39, "onclick", true);
                builder.AddAttribute(40, CssScope);
                builder.AddContent(41, this.Copied ? "已复制" : "复制错误信息");
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.AddMarkupContent(42, "\r\n                ");

            // The dismiss icon is itself the click target and, unlike the two buttons, does not
            // stop propagation.
            builder.OpenElement(43, "svg");
            builder.AddAttribute(44, "class", "checkout-error-dismiss");
            builder.AddAttribute(45, "width", "12");
            builder.AddAttribute(46, "height", "12");
            builder.AddAttribute(47, "viewBox", "0 0 24 24");
            builder.AddAttribute(48, "fill", "none");
            builder.AddAttribute(49, "stroke", "currentColor");
            builder.AddAttribute(50, "stroke-width", "2");
            builder.AddAttribute(51, "aria-hidden", "true");
            builder.AddAttribute(52, "title", "点击关闭");
            builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.OnDismissErrorClick));
            builder.AddAttribute(54, CssScope);
            builder.AddMarkupContent(55,
                "<line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\" b-967g4uvd51></line>"
                + "<line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\" b-967g4uvd51></line>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        // aria-live polite lets screen readers announce amount changes without interrupting the
        // user.
        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "class", "checkout-pay-summary");
        builder.AddAttribute(58, "aria-live", "polite");
        builder.AddAttribute(59, "aria-label", "支付金额汇总");
        builder.AddAttribute(60, CssScope);

        builder.OpenElement(61, "div");
        builder.AddAttribute(62, "class", "pay-summary-breakdown");
        builder.AddAttribute(63, CssScope);

        builder.OpenElement(64, "span");
        builder.AddAttribute(65, "class", "pay-summary-item");
        builder.AddAttribute(66, CssScope);
        builder.AddMarkupContent(67, "应收 ");
        builder.OpenElement(68, "strong");
        builder.AddAttribute(69, CssScope);
        builder.AddMarkupContent(70, "¥");
        // N2 formats with the current culture and two decimals. For example, 1234.5 becomes
        // 1,234.50 under a culture that groups thousands with commas.
        builder.AddContent(71, this.TotalDueAmount.ToString("N2"));
        builder.CloseElement();
        builder.CloseElement();

        // The sign is flipped for display. A MolingAmount of 0.35 shows as -¥0.35, and -0.20 shows
        // as +¥0.20. Zero hides the line.
        if (this.MolingAmount != 0m)
        {
            builder.OpenElement(72, "span");
            builder.AddAttribute(73, "class", "pay-summary-item pay-summary-moling");
            builder.AddAttribute(74, CssScope);
            builder.AddMarkupContent(75, "抹零 ");
            builder.OpenElement(76, "strong");
            builder.AddAttribute(77, CssScope);
            builder.AddContent(78, this.MolingAmount > 0m ? "-" : "+");
            builder.AddMarkupContent(79, "¥");
            builder.AddContent(80, Math.Abs(this.MolingAmount).ToString("N2"));
            builder.CloseElement();
            builder.CloseElement();
        }

        // Only a positive deduction is shown, always with a minus sign. Zero or negative values
        // hide the line.
        if (this.PointsDeductAmount > 0m)
        {
            builder.OpenElement(81, "span");
            builder.AddAttribute(82, "class", "pay-summary-item pay-summary-points");
            builder.AddAttribute(83, CssScope);
            builder.AddMarkupContent(84, "积分抵扣 ");
            builder.OpenElement(85, "strong");
            builder.AddAttribute(86, CssScope);
            builder.AddMarkupContent(87, "-¥");
            builder.AddContent(88, this.PointsDeductAmount.ToString("N2"));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.AddMarkupContent(89, "\r\n        ");

        builder.OpenElement(90, "div");
        builder.AddAttribute(91, "class", "pay-summary-total");
        builder.AddAttribute(92, CssScope);

        // With cash, the line shows either the shortfall or the change, never both. The change
        // figure comes from the CashChangeAmount parameter and is not computed here.
        if (this.ShowCashChange)
        {
            // Exact payment gives a shortfall of 0, which falls through to the change branch. For
            // example, 58.50 due with 60.00 received gives -1.50, and the change line is shown.
            if (this.CashShortfall > 0m)
            {
                builder.OpenElement(93, "span");
                builder.AddAttribute(94, "class", "pay-summary-change pay-summary-change-shortage");
                builder.AddAttribute(95, CssScope);
                builder.AddMarkupContent(96, "还差 ");
                builder.OpenElement(97, "strong");
                builder.AddAttribute(98, CssScope);
                builder.AddMarkupContent(99, "¥");
                builder.AddContent(100, this.CashShortfall.ToString("N2"));
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(101, "span");
                builder.AddAttribute(102, "class", "pay-summary-change");
                builder.AddAttribute(103, CssScope);
                builder.AddMarkupContent(104, "找零 ");
                builder.OpenElement(105, "strong");
                builder.AddAttribute(106, CssScope);
                builder.AddMarkupContent(107, "¥");
                builder.AddContent(108, this.CashChangeAmount.ToString("N2"));
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        builder.AddMarkupContent(109, "<span class=\"pay-summary-total-label\" b-967g4uvd51>实付金额</span>\r\n            ");
        builder.OpenElement(110, "span");
        builder.AddAttribute(111, "class", "pay-summary-total-value");
        builder.AddAttribute(112, CssScope);
        builder.AddMarkupContent(113, "¥");
        builder.AddContent(114, this.FinalPayable.ToString("N2"));
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(115, "\r\n\r\n    ");

        builder.OpenElement(116, "div");
        builder.AddAttribute(117, "class", "checkout-actions");
        builder.AddAttribute(118, CssScope);

        builder.OpenElement(119, "button");
        builder.AddAttribute(120, "class", "pos-btn pos-btn-green pos-btn-xl checkout-confirm-btn");
        builder.AddAttribute(121, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.OnConfirm));
        // A false boolean value makes the renderer omit the disabled attribute entirely, and true
        // emits it.
        builder.AddAttribute(122, "disabled", !this.CanConfirm);
        builder.AddAttribute(123, "aria-label", "确认收款");
        builder.AddAttribute(124, CssScope);

        // While submitting, the label is replaced with a spinner and the parent's step text,
        // falling back to a generic "submitting" text when that is empty. The button's enabled
        // state still depends only on CanConfirm.
        if (this.Submitting)
        {
            builder.OpenElement(125, "span");
            builder.AddAttribute(126, "class", "checkout-submit-progress");
            builder.AddAttribute(127, CssScope);
            builder.AddMarkupContent(128, "<span class=\"checkout-submit-spinner\" b-967g4uvd51></span>\r\n                    ");
            builder.AddContent(129, string.IsNullOrEmpty(this.SubmitStepText) ? "提交中..." : this.SubmitStepText);
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(130, "<span class=\"confirm-btn-main\" b-967g4uvd51>确认收款</span>");
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The flags are reset first so the next error starts collapsed and un-copied. The parent
    /// callback's task is not awaited, so this handler returns immediately.
    /// </summary>
    private void OnDismissErrorClick()
    {
        this.ShowDetail = false;
        this.Copied = false;
        _ = this.OnDismissError.InvokeAsync();
    }

    private void ToggleDetail()
    {
        this.ShowDetail = !this.ShowDetail;
    }

    /// <summary>
    /// Copies the message and detail to the clipboard and briefly shows a confirmation label. Each
    /// label change calls StateHasChanged explicitly, because the delayed reset happens after the
    /// event handler's automatic re-render has already run. ShouldRender lets these renders through
    /// because Copied differs from PrevCopied.
    /// </summary>
    private async Task CopyErrorDetail()
    {
        try
        {
            // The message is copied with a blank line before the detail, so a pasted report keeps
            // both parts distinct.
            var text = this.ErrorMessage + "\n\n" + this.ErrorDetail;
            await this.JS.InvokeVoidAsync("navigator.clipboard.writeText", text);
            this.Copied = true;
            this.StateHasChanged();
            // After two seconds the label reverts. A second click during this window starts its
            // own timer, and the first timer to finish clears the flag.
            await Task.Delay(2000);
            this.Copied = false;
            this.StateHasChanged();
        }
        catch
        {
            // clipboard API may be unavailable in certain contexts
        }
    }

    /// <summary>根据错误信息内容给出可操作的恢复提示。</summary>
    private static string? GetRecoveryHint(string error)
    {
        // Matches keywords in order and returns the first hit, so order decides between
        // overlapping messages. For example, a message containing both "积分" and "网络" gets the
        // points hint, because that check comes first.
        if (string.IsNullOrEmpty(error)) return null;
        if (error.Contains("收款金额不足"))
            return "请输入不低于应付金额的现金，或点击\"正好\"按钮";
        if (error.Contains("付款码无效"))
            return "请让顾客重新出示付款码后再次扫描";
        if (error.Contains("会员卡扣款失败"))
            return "请确认会员余额充足，或按←→键切换到其他支付方式";
        if (error.Contains("银行卡支付未完成"))
            return "请确认银行卡已刷卡成功，或切换其他支付方式";
        // This is a broad single-keyword match, so any message mentioning points lands here unless
        // an earlier, more specific check matched first.
        if (error.Contains("积分"))
            return "积分不足以抵扣全部金额，请切换到其他支付方式补足差额";
        if (error.Contains("医保"))
            return "请检查医保卡是否插好，或按←→键切换到自费支付";
        if (error.Contains("库存不足"))
            return "请检查商品库存或按Esc返回调整购买数量";
        if (error.Contains("网络") || error.Contains("超时"))
            return "请检查网络连接后重试，按Enter重新提交";
        if (error.Contains("结算异常") || error.Contains("支付确认失败"))
            return "请重试，如反复出现请联系管理员";
        // These broad keywords come last and act as a catch-all for save and order failures that
        // no earlier rule recognised.
        if (error.Contains("保存") || error.Contains("订单"))
            return "订单保存异常，请重试或联系管理员";
        return null;
    }

    /// <summary>
    /// Re-renders only when a compared parameter or local flag differs from the snapshot taken
    /// after the last render. For example, Submitting going from true to false re-renders, while a
    /// new PayMethodLabel on its own does not. The first render happens regardless of this result.
    /// </summary>
    protected override bool ShouldRender()
    {
        return this.CanConfirm != this.PrevCanConfirm
            || this.Submitting != this.PrevSubmitting
            || this.ErrorMessage != this.PrevError
            || this.ErrorDetail != this.PrevDetail
            || this.SubmitStepText != this.PrevStep
            || this.PayableAmount != this.PrevPayableAmount
            || this.ShowDetail != this.PrevShowDetail
            || this.Copied != this.PrevCopied
            || this.TotalDueAmount != this.PrevTotalDueAmount
            || this.MolingAmount != this.PrevMolingAmount
            || this.PointsDeductAmount != this.PrevPointsDeductAmount
            || this.FinalPayable != this.PrevFinalPayable
            || this.ShowCashChange != this.PrevShowCashChange
            || this.CashReceived != this.PrevCashReceived
            || this.CashChangeAmount != this.PrevCashChangeAmount;
    }

    /// <summary>
    /// Takes the snapshot that ShouldRender compares against. It runs after each completed render,
    /// so the next parent update is measured against what is actually on screen.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        this.PrevCanConfirm = this.CanConfirm;
        this.PrevSubmitting = this.Submitting;
        this.PrevError = this.ErrorMessage;
        this.PrevDetail = this.ErrorDetail;
        this.PrevStep = this.SubmitStepText;
        this.PrevPayableAmount = this.PayableAmount;
        this.PrevShowDetail = this.ShowDetail;
        this.PrevCopied = this.Copied;
        this.PrevTotalDueAmount = this.TotalDueAmount;
        this.PrevMolingAmount = this.MolingAmount;
        this.PrevPointsDeductAmount = this.PointsDeductAmount;
        this.PrevFinalPayable = this.FinalPayable;
        this.PrevShowCashChange = this.ShowCashChange;
        this.PrevCashReceived = this.CashReceived;
        this.PrevCashChangeAmount = this.CashChangeAmount;
    }

    /// <summary>
    /// Snapshot of the values last rendered. These fields are written only in OnAfterRender and
    /// read only in ShouldRender.
    /// </summary>
    private string PrevError = string.Empty;
    private string PrevDetail = string.Empty;
    private string PrevStep = string.Empty;
    private bool PrevCanConfirm;
    private bool PrevSubmitting;
    private decimal PrevPayableAmount;
    private bool PrevShowDetail;
    private bool PrevCopied;
    private decimal PrevTotalDueAmount;
    private decimal PrevMolingAmount;
    private decimal PrevPointsDeductAmount;
    private decimal PrevFinalPayable;
    private bool PrevShowCashChange;
    private decimal PrevCashReceived;
    private decimal PrevCashChangeAmount;
}
