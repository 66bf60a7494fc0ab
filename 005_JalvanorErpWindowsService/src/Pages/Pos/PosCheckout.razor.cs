using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos;

/// <summary>
/// 结算页：收银主页（PosMain）把购物车留在本电路的 PosSaleSessionService 里再跳转过来；
/// 这里选支付方式、收款、经 PosCheckoutService 保存销售单，成功后显示收款成功页并倒计时回到 /pos/main。
/// Tabs follow PosCheckoutService.MapPayTabToPayType: 0 现金, 1 扫码, 2 会员卡, 3 积分兑换; 6 银行卡 (not in the map, so it is taken as a tender first);
/// 7 医保 (method=medical): PosMedicalInsurancePanel driven by PosYbSettlementHandler, whose fund and account share is then a tender.
/// </summary>
[Layout(typeof(PosLayout))]
[Route("/pos/checkout")]
public partial class PosCheckout : ComponentBase, IDisposable
{
    private const int TabCash = 0, TabScan = 1, TabMember = 2, TabPoints = 3, TabBankCard = 6, TabMedical = 7;

    [Inject] private PosSaleSessionService Session { get; set; }
    [Inject] private PosCheckoutService Checkout { get; set; }
    [Inject] private WebViewBridgeService BridgeService { get; set; }
    [Inject] private PosSettingsService PosSettings { get; set; }
    [Inject] private ICurrentUser CurrentUser { get; set; }
    [Inject] private ISystemContext SystemContext { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }
    [Inject] private PosYbSettlementHandler Yb { get; set; }
    [Inject] private Services.Payment.HuifuPayService Pay { get; set; }

    /// <summary>scan = 进入即选扫码收款（PosMain 的扫码结算）；medical = 医保结算。</summary>
    [SupplyParameterFromQuery(Name = "method")]
    public string? Method { get; set; }

    private int ActiveTab;
    private string CashInput = string.Empty;
    private string ScanCode = string.Empty;
    private string MemberPayInput = string.Empty;
    private decimal MemberPayAmount;
    private bool Submitting;
    private string SubmitStepText = string.Empty;
    private string ErrorMessage = string.Empty;
    /// <summary>The scan payment this page's save left processing; while set the scan tab offers 人工确认收款.</summary>
    private string ProcessingReqSeqId = string.Empty;
    private bool Completed;
    private int Countdown;
    private string PrintError = string.Empty;
    private bool ShowMedGuide;
    private bool ShowAdmdvsPicker;
    private System.Threading.Timer? CountdownTimer;

    private bool HasMember => Session.Member is not null;
    /// <summary>Any cash in the sale opens the drawer (and marks the success badge as cash when it is the only tender).</summary>
    private bool IsCashPayment => Session.Main?.CashPayAmt > 0;
    private string StoreName => SystemContext.EntpInfo?.EntpName ?? string.Empty;
    private bool CashEditable => SystemContext.Settings?.IsEditSettlementWay ?? true;
    private bool IsHeiLongJiang => SystemContext.Settings?.YbAreaName == "黑龙江";

    private string PayMethodLabel => ActiveTab switch
    {
        TabScan => "扫码支付",
        TabMember => "会员卡",
        TabBankCard => "银行卡",
        TabMedical => "医保",
        _ => "现金"
    };

    /// <summary>Tenders already covering the total complete the sale from any tab (ConfirmPayment's first branch).</summary>
    private bool CanConfirm => !Submitting && (Session.IsSplitTender && Session.RemainingPayable <= 0 || ActiveTab switch
    {
        TabMember => HasMember && MemberPayAmount >= Session.RemainingPayable && MemberPayAmount <= Session.Member!.Balance,
        TabPoints or TabMedical => false,
        TabScan or TabBankCard => true,
        _ => Session.CashReceived >= Session.RemainingPayable
    });

    protected override void OnInitialized()
    {
        if (!CurrentUser.IsAuthenticated)
        {
            Navigation.NavigateTo("/pos/login", false);
            return;
        }
        // Nothing to pay (direct visit, or the sale was already completed): back to the cashier page.
        if (Session.Main is null || Session.Details.Count == 0 || Session.IsCompleted)
        {
            Navigation.NavigateTo("/pos/main", false);
            return;
        }
        // Main's totals and the rounding (抹零) are set here; the cart page leaves them to checkout.
        Session.RecalcSaleAmounts();
        Session.ResetTenders();
        if (Method == "scan") ActiveTab = TabScan;
        if (Method == "medical") ActiveTab = TabMedical;
    }

    private void SelectTab(int tab)
    {
        ActiveTab = tab;
        ErrorMessage = string.Empty;
    }

    // ── 现金 ──
    private void OnCashInputChanged(string value)
    {
        CashInput = value;
        Session.SetCashReceived(decimal.TryParse(value, out var v) ? v : 0m);
    }

    private void OnPayExact()
    {
        Session.SetCashExact();
        CashInput = Session.CashReceived.ToString("F2");
    }

    private void OnDenomClick(decimal amount)
    {
        Session.SetCashReceived(amount);
        CashInput = amount.ToString("F2");
    }

    private void OnAddCashAsTender()
    {
        if (PosCheckoutService.AddCashTender(Session)) CashInput = string.Empty;
    }

    // ── 会员卡 / 积分 ──
    private void OnAddMemberAsTender()
    {
        if (!PosCheckoutService.AddMemberCardTender(Session, MemberPayAmount, out var switchToCash)) return;
        MemberPayAmount = 0m;
        MemberPayInput = string.Empty;
        if (switchToCash) ActiveTab = TabCash;
    }

    /// <summary>积分兑换成余额后：本地会员积分/余额随之变动，切到会员卡标签用余额付款。</summary>
    private void OnPointsExchanged((decimal asyncExchangedCost, decimal asyncExchangedGain) e)
    {
        Session.Member!.CurrIntegral -= e.asyncExchangedCost;
        Session.Member.Balance += e.asyncExchangedGain;
        ActiveTab = TabMember;
    }

    private void OnUndoLastTender() => Session.RemoveLastTender();

    // ── 医保 ──
    private void YbChanged() => _ = InvokeAsync(StateHasChanged);

    /// <summary>结算完成后的「确认医保部分」：统筹与个账记为一笔医保收款，余下的个人现金在现金页另收，无余额即完成。</summary>
    private async Task OnAddYbAsTender()
    {
        Session.AddTender(PayType.YiBao, Yb.FundPayAmount + Yb.AccountPayAmount, Yb.SettlementNo);
        if (Session.RemainingPayable > 0) ActiveTab = TabCash;
        else await OnConfirmAsync();
    }

    // ── 确认收款 ──
    private async Task OnConfirmAsync()
    {
        if (!CanConfirm) return;
        Submitting = true;
        ErrorMessage = string.Empty;
        SubmitStepText = "正在保存订单…";
        StateHasChanged();
        try
        {
            // The bank card takes the whole remainder as a tender; ConfirmPayment then completes the covered sale.
            if (ActiveTab == TabBankCard) Session.AddTender(PayType.BankCard, Session.RemainingPayable);
            var payType = PosCheckoutService.MapPayTabToPayType(ActiveTab);
            if (!Checkout.ConfirmPayment(Session, payType, ScanCode, MemberPayAmount, Session.Member?.CardNo ?? string.Empty))
            {
                ErrorMessage = "实收金额不足，请补足或用其他方式补差";
                return;
            }
            if (Yb.SettlementDone)
                (Session.Main!.IsYbSettlement, Session.Main.YbSetlId, Session.Main.YbMdtrtId, Session.Main.YbPsnNo, Session.Main.YbPayAmt, Session.Main.YbPerPayAmt)
                    = (true, Yb.SettlementNo, Yb.PreSettleMdtrtId, Yb.PatientPsnNo, Yb.FundPayAmount + Yb.AccountPayAmount, Yb.CashPayAmount);
            var (success, error) = await Checkout.VerifyAndSaveOrderAsync(Session);
            if (!success)
            {
                PosCheckoutService.RollbackPayment(Session);
                ErrorMessage = error;
                ProcessingReqSeqId = Checkout.ProcessingReqSeqId;
                return;
            }
            Checkout.PostSaleProcessing(Session);
            var settings = PosSettings.Current;
            Checkout.TriggerPrintAndCashDrawer(BridgeService, Session.LastCompletedOrderNo, IsCashPayment, settings.AutoPrintReceipt,
                settings.SaleReceiptPrinter, OnPrintError);
            Completed = true;
            StartCountdown(settings.AutoReturnSeconds);
        }
        catch (Exception ex)
        {
            PosCheckoutService.RollbackPayment(Session);
            ErrorMessage = "保存订单失败: " + ex.Message;
        }
        finally
        {
            Submitting = false;
            SubmitStepText = string.Empty;
        }
    }

    /// <summary>收银员兜底：扫码收款长时间处理中，核实到账后人工确认收款，再保存本单（已有人工确认流水，不再扣款）。</summary>
    private async Task OnManualConfirmAsync()
    {
        if (!await Pay.ConfirmManuallyAsync(ProcessingReqSeqId)) return;
        ProcessingReqSeqId = string.Empty;
        await OnConfirmAsync();
    }

    private void OnPrintError(string message) => _ = InvokeAsync(() =>
    {
        PrintError = message;
        StateHasChanged();
    });

    /// <summary>收款成功页的「打印小票」：手动补打（不开钱箱）。</summary>
    private Task OnPrintReceipt()
    {
        PrintError = string.Empty;
        Checkout.TriggerPrintAndCashDrawer(BridgeService, Session.LastCompletedOrderNo, false, true,
            PosSettings.Current.SaleReceiptPrinter, OnPrintError);
        return Task.CompletedTask;
    }

    private void StartCountdown(int seconds)
    {
        Countdown = seconds;
        CountdownTimer = new System.Threading.Timer(async _ =>
        {
            // The guide open holds the countdown, so the page does not leave under the reader.
            if (ShowMedGuide) return;
            Countdown--;
            if (Countdown <= 0)
            {
                CountdownTimer?.Dispose();
                await InvokeAsync(() => Navigation.NavigateTo("/pos/main"));
            }
            else
            {
                await InvokeAsync(StateHasChanged);
            }
        }, null, 1000, 1000);
    }

    private void OnNextCustomer()
    {
        CountdownTimer?.Dispose();
        Navigation.NavigateTo("/pos/main");
    }

    private void OnBack()
    {
        // Tenders taken on this page are dropped; the cart stays in the session for the cashier page.
        PosCheckoutService.RollbackPayment(Session);
        Session.ResetTenders();
        Navigation.NavigateTo("/pos/main");
    }

    public void Dispose() => CountdownTimer?.Dispose();
}
