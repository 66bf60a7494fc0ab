/*
 * Blazor panel shown after a payment succeeds, drawing its amounts, tenders, receipt lines,
 * insurance details and countdown from parent-supplied parameters and handing its button clicks
 * back through the three callbacks. It keeps its own state: whether the receipt preview is open
 * and the print progress. ShouldRender redraws only when the countdown or one of those local flags
 * changes, so a change to any other parameter appears only alongside one of them.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// 收款成功倒计时回到结算页 — WinForm Show_Payment_Success.cs 等价。
/// 小票预览 + 用药指导入口
/// </summary>
public partial class PosPaymentSuccess : ComponentBase
{
    [Parameter] public bool IsCashPayment { get; set; }
    [Parameter] public decimal ChangeAmount { get; set; }
    [Parameter] public decimal PointsDeductAmount { get; set; }
    [Parameter] public decimal PointsDeductPoints { get; set; }
    [Parameter] public bool HasMember { get; set; }
    [Parameter] public decimal PointsEarned { get; set; }
    [Parameter] public decimal MemberTotalPoints { get; set; }
    [Parameter] public int Countdown { get; set; }
    [Parameter] public List<PaymentTender>? Tenders { get; set; }
    [Parameter] public List<SaleListDto>? ReceiptDetails { get; set; }
    [Parameter] public string OrderNo { get; set; } = "";
    [Parameter] public string? StoreName { get; set; }
    [Parameter] public decimal TotalAmount { get; set; }
    [Parameter] public decimal DiscountAmount { get; set; }
    [Parameter] public decimal PayableAmount { get; set; }
    [Parameter] public EventCallback OnMedicationGuide { get; set; }
    [Parameter] public EventCallback OnPrintReceipt { get; set; }
    [Parameter] public EventCallback OnNextCustomer { get; set; }
    [Parameter] public int TraceCodeCount { get; set; }

    [Parameter] public decimal YbFundPayAmount { get; set; }
    [Parameter] public decimal YbAccountPayAmount { get; set; }
    [Parameter] public decimal YbCashPayAmount { get; set; }

    /// <summary>医保参保人姓名 — 小票医保结算区块显示</summary>
    [Parameter] public string YbPatientName { get; set; } = string.Empty;

    /// <summary>医保险种类型 — 小票医保结算区块显示</summary>
    [Parameter] public string YbInsuranceType { get; set; } = string.Empty;

    /// <summary>小票打印失败的友好提示 — 空则不显示错误态</summary>
    [Parameter] public string PrintError { get; set; } = string.Empty;

    private bool ShowReceipt;
    /// <summary>小票打印状态 — 回调期间显示 loading</summary>
    private bool PrintingReceipt;
    /// <summary>
    /// Set only when the print callback finishes without throwing.
    /// </summary>
    private bool HasPrinted;
    private bool _prevShowReceipt;
    /// <summary>
    /// Starting at -1 means the first ShouldRender check differs from any non-negative countdown.
    /// </summary>
    private int _prevCountdown = -1;
    private bool _prevPrinting;
    private bool _prevHasPrinted;

    /// <summary>
    /// Only fund or account payments count as an insurance settlement; a nonzero YbCashPayAmount
    /// alone does not.
    /// </summary>
    private bool HasYbSettlement => YbFundPayAmount > 0 || YbAccountPayAmount > 0;

    /// <summary>交易类型标签 — 医保/混合/电子/现金一眼可见</summary>
    private (string Label, string Class, string Title) GetTransactionBadge()
    {
        var hasYb = HasYbSettlement;
        // A null Tenders list counts as zero tenders.
        var tenderCount = Tenders?.Count ?? 0;

        // Checks run in priority order, so insurance outranks split and split outranks cash.
        // Insurance fund 30 with two tenders gives the mixed badge; with one tender it gives the
        // insurance badge; no insurance, one tender and IsCashPayment false gives electronic.
        if (hasYb && tenderCount > 1)
            return ("医保+自费", "tx-badge-mixed", "本笔交易使用医保结算 + 自费支付");
        if (hasYb)
            return ("医保结算", "tx-badge-yb", "本笔交易通过医保结算");
        if (tenderCount > 1)
            return ("混合支付", "tx-badge-split", "本笔交易使用了多种支付方式");
        if (!IsCashPayment)
            return ("电子支付", "tx-badge-epay", "本笔交易使用电子支付");
        return ("现金", "tx-badge-cash", "本笔交易使用现金支付");
    }

    private void ToggleReceipt() => ShowReceipt = !ShowReceipt;

    private async Task OnNextCustomerClick() => await OnNextCustomer.InvokeAsync();

    private async Task OnMedGuideClick() => await OnMedicationGuide.InvokeAsync();

    /// <summary>⭐ 打印小票回调 — 防重复点击 + Loading 状态反馈 + 错误态。</summary>
    private async Task OnPrintReceiptClick()
    {
        // Ignores clicks while a print is still awaiting, so the callback cannot run twice at
        // once.
        if (PrintingReceipt) return;
        PrintingReceipt = true;
        // Forces a redraw before the await so the loading state shows; ShouldRender sees
        // PrintingReceipt change.
        StateHasChanged();
        try
        {
            await OnPrintReceipt.InvokeAsync();
            // If the callback throws, this is skipped and the exception propagates after finally
            // clears the loading flag.
            HasPrinted = true;
        }
        finally
        {
            PrintingReceipt = false;
            StateHasChanged();
        }
    }

    protected override bool ShouldRender()
    {
        // Each snapshot is refreshed on render, so every change triggers exactly one redraw.
        if (Countdown != _prevCountdown || ShowReceipt != _prevShowReceipt
            || PrintingReceipt != _prevPrinting || HasPrinted != _prevHasPrinted)
        {
            _prevCountdown = Countdown;
            _prevShowReceipt = ShowReceipt;
            _prevPrinting = PrintingReceipt;
            _prevHasPrinted = HasPrinted;
            return true;
        }
        return false;
    }
}
