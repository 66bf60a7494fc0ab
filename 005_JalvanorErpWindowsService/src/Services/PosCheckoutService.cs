/*
 * Carries a POS sale held in a PosSaleSessionService through payment and completion.
 * ConfirmPayment records how the order is paid. VerifyAndSaveOrderAsync then validates the order,
 * charges any scanned-code amount through the payment service and saves it. PostSaleProcessing and
 * TriggerPrintAndCashDrawer finish the sale, partly in background tasks. A scan payment left
 * processing is remembered across save attempts in ProcessingReqSeqId and three private fields,
 * and the static helpers adjust tenders, payment fields and the remark.
 */
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.WebBridge;

namespace Jalvanor.Erp.Windows.Service.Services;

public class PosCheckoutService
{
    private readonly Erp.Blls.SaleBll _saleBll;
    private readonly ModelCreatorService _modelCreator;
    private readonly Payment.HuifuPayService _payService;

    public PosCheckoutService(Erp.Blls.SaleBll saleBll, ModelCreatorService modelCreator, Payment.HuifuPayService payService)
    {
        _saleBll = saleBll ?? throw new ArgumentNullException(nameof(saleBll));
        _modelCreator = modelCreator ?? throw new ArgumentNullException(nameof(modelCreator));
        _payService = payService ?? throw new ArgumentNullException(nameof(payService));
    }

    /// <summary>
    /// A split tender that is already fully covered skips the per-tab handling. The member card,
    /// Vip and illness card paths zero the entered cash first. Cash and any unmapped type confirm
    /// with whatever cash the session already holds.
    /// </summary>
    public bool ConfirmPayment(PosSaleSessionService session, PayType activePayType, string scanCode, decimal memberPayAmount, string memberCardNo)
    {
        // 分币支付：已抵扣完毕，直接完成
        if (session.RemainingPayable <= 0 && session.IsSplitTender)
        {
            session.SetCashReceived(0m);
            return session.ConfirmCashPayment();
        }

        switch (activePayType)
        {
            case PayType.Elec:
                return session.ConfirmElecPayment(scanCode?.Trim() ?? string.Empty);
            case PayType.MemberCard:
                session.AddTender(PayType.MemberCard, memberPayAmount, memberCardNo);
                session.SetCashReceived(0);
                return session.ConfirmCashPayment();
            case PayType.Vip:
                session.SetCashReceived(0);
                return session.ConfirmCashPayment();
            case PayType.IllnessCard:
                // The illness card tender is exactly what is still owed; for example, 80 payable
                // with 50 already tendered adds a tender of 30.
                if (session.RemainingPayable > 0)
                {
                    session.AddTender(PayType.IllnessCard, session.RemainingPayable);
                }
                session.SetCashReceived(0);
                return session.ConfirmCashPayment();
            default:
                return session.ConfirmCashPayment();
        }
    }

    /// <summary>The scan payment the last save left processing (汇付未回终态), for the cashier's 人工确认收款; empty otherwise.</summary>
    public string ProcessingReqSeqId { get; private set; } = string.Empty;
    private string _processingReqDate = string.Empty, _processingOrderNo = string.Empty;
    private decimal _processingAmt;

    public async Task<(bool success, string error)> VerifyAndSaveOrderAsync(PosSaleSessionService session)
    {
        // A saved session reports success without verifying, charging or saving again, so a
        // repeated confirm cannot charge or store the order twice.
        if (session.IsPersisted)
        {
            return (true, string.Empty);
        }
        // A changed order number or scanned amount drops the remembered request; for example, 30
        // recorded but 25 now means a fresh charge for 25 is made. The three private fields are
        // only overwritten by that next charge.
        if (_processingOrderNo != session.Main?.OrderNo || _processingAmt != session.Main?.ElecPayAmt) ProcessingReqSeqId = string.Empty;

        var saleInfo = new SaleInfoDto
        {
            Main = session.Main!,
            Details = session.Details!,
            MemberInfo = session.Member!
        };

        // The pending Rcp info is linked to the sale by order number. Its OrderTime is filled only
        // while it still holds DateTime.MinValue, taking the order time or else the current time.
        if (session.PendingRcpInfo is not null)
        {
            session.PendingRcpInfo.SaleOrderNo = session.Main?.OrderNo;
            if (session.PendingRcpInfo.OrderTime == DateTime.MinValue)
            {
                session.PendingRcpInfo.OrderTime = session.Main?.OrderTime ?? DateTime.Now;
            }
            saleInfo.RcpInfo = session.PendingRcpInfo;
        }

        var param = _modelCreator.Create<Erp.Models.Params.CreateSaleinfoParam>();
        param.SaleInfo = saleInfo;

        // 先校验
        var isOk = await Task.Run(() => _saleBll.VerifySaleInfo(param));
        if (!isOk)
        {
            return (false, "订单校验失败，请检查商品是否有效");
        }

        // 聚合支付启用时，扫码部分先经汇付扣款（ConfirmElecPayment 记下的付款码），成功才算已收款；
        // 处理中的留给 HuifuPayCompensationJob 补查或收银员人工确认，本单已有成功（含人工确认）流水时不再扣；
        // 本单上次同额的扣款仍在处理中时先向汇付查那一笔，失败了才重新扣款；金额变了（改过购物车）按新金额另扣，那一笔留给补查告警。
        if (session.Main!.ElecPayAmt > 0 && await _payService.IsEnabledAsync()
            && await _payService.GetSuccessTransactionAsync(session.Main.OrderNo, true) is null)
        {
            // With no remembered request, pay stays null, which forces a new charge below.
            var pay = ProcessingReqSeqId.Length > 0 ? await _payService.QueryAsync(ProcessingReqSeqId, _processingReqDate) : null;
            // A remembered request that is still processing is neither null nor failed, so nothing
            // new is charged and the check below returns an error while keeping the record. A
            // request that has succeeded goes straight on to saving.
            if (pay is null || pay.IsFailed)
            {
                pay = await _payService.MicropayAsync(session.Main.OrderNo, session.Main.ElecPayAmt, session.ElecPayAuthCode, session.Main.PosCode);
                (ProcessingReqSeqId, _processingReqDate, _processingOrderNo, _processingAmt) = pay.IsProcessing ? (pay.ReqSeqId, pay.ReqDate, session.Main.OrderNo, session.Main.ElecPayAmt) : (string.Empty, string.Empty, string.Empty, 0m);
            }
            if (!pay.IsSuccess) return (false, "扫码收款未完成，本单未收款：" + pay.Message);
        }

        // 再保存
        var result = await Task.Run(() => _saleBll.CreateSaleInfo(param));
        if (result is null || !result.IsSuccessed)
        {
            return (false, "保存订单失败，请重试");
        }

        session.MarkPersisted();
        return (true, string.Empty);
    }

    /// <summary>
    /// Updates the member shown on screen. For example, a balance of 100 with a 30 card payment
    /// becomes 70, while total consumption grows by the full order total whatever the tender.
    /// Points finalization runs unawaited, so MarkCompleted runs before it ends and any exception
    /// it throws is dropped.
    /// </summary>
    public void PostSaleProcessing(PosSaleSessionService session)
    {
        // 同步更新画面上的会员余额和累计消费
        if (session.Member is not null && session.Main is not null)
        {
            if (session.Main.MemberCardPayAmt > 0)
            {
                session.Member.Balance -= session.Main.MemberCardPayAmt;
            }
            session.Member.TotalConsumeAmt += session.Main.TotalAmt;
            session.Member.ConsumeCount += 1;
        }

        session.CalcPointsEarned();

        _ = Task.Run(async () =>
        {
            try
            {
                await session.FinalizePointsAsync();
            }
            catch
            {
            }
        });

        session.MarkCompleted();
    }

    /// <summary>
    /// Returns at once, and the background task prints before it opens the drawer. An exception
    /// while printing therefore skips both the drawer and onPrintError. The callback runs on that
    /// task rather than the caller's thread. It fires only for a non-null result reporting not
    /// printed, with fallback text when Error is blank.
    /// </summary>
    public void TriggerPrintAndCashDrawer(WebViewBridgeService bridgeService, string orderNo, bool isCashPayment, bool autoPrintReceipt, string? printerName = null, Action<string>? onPrintError = null)
    {
        _ = Task.Run(async () =>
        {
            try
            {
                // 自动打印小票
                if (autoPrintReceipt)
                {
                    var printResult = await bridgeService.CallAsync<PrintPosReceiptResult>(
                        BridgeActions.PrintPosReceipt,
                        new PrintPosReceiptInput { OrderNo = orderNo, PrinterName = printerName ?? string.Empty });
                    if (printResult is not null && !printResult.Printed)
                    {
                        var errorMsg = string.IsNullOrWhiteSpace(printResult.Error) ? "请检查打印机连接" : printResult.Error;
                        onPrintError?.Invoke(errorMsg);
                    }
                }

                // 开钱箱（现金支付）
                if (isCashPayment)
                {
                    await bridgeService.CallAsync<OpenCashDrawerResult>(BridgeActions.OpenCashDrawer, new OpenCashDrawerInput());
                }
            }
            catch
            {
            }
        });
    }

    /// <summary>
    /// Zeroes every payment amount on the order, sets the pay type back to cash and clears the
    /// entered cash. Without Main, only the entered cash is reset.
    /// </summary>
    public static void RollbackPayment(PosSaleSessionService session)
    {
        if (session.Main is not null)
        {
            session.Main.CashPayAmt = 0;
            session.Main.ElecPayAmt = 0;
            session.Main.MemberCardPayAmt = 0;
            session.Main.ChangeAmt = 0;
            session.Main.PayType = PayType.Cash;
            session.Main.MemberPointsDeductAmt = 0;
        }
        session.SetCashReceived(0);
    }

    /// <summary>
    /// Tab indexes 0, 3 and any unlisted value map to cash.
    /// </summary>
    public static PayType MapPayTabToPayType(int payTabIndex) => payTabIndex switch
    {
        1 => PayType.Elec,
        2 => PayType.MemberCard,
        4 => PayType.Vip,
        5 => PayType.IllnessCard,
        _ => PayType.Cash
    };

    /// <summary>
    /// Returns false and changes nothing when no positive cash has been entered.
    /// </summary>
    public static bool AddCashTender(PosSaleSessionService session)
    {
        if (session.CashReceived <= 0) return false;
        session.AddTender(PayType.Cash, session.CashReceived);
        session.SetCashReceived(0);
        return true;
    }

    /// <summary>
    /// A non-positive amount adds nothing. switchToCash is set when a balance remains; for example,
    /// 100 payable with 60 on the card leaves 40. Without a member, the card number is empty.
    /// </summary>
    public static bool AddMemberCardTender(PosSaleSessionService session, decimal amount, out bool switchToCash)
    {
        switchToCash = false;
        if (amount <= 0) return false;
        session.AddTender(PayType.MemberCard, amount, session.Member?.CardNo ?? "");
        if (session.RemainingPayable > 0) switchToCash = true;
        return true;
    }

    /// <summary>
    /// Tags come in the set's enumeration order, followed by the trimmed custom text, joined by ";
    /// ". For example, tag A with custom text " B " gives "A; B", and no parts give an empty
    /// remark.
    /// </summary>
    public static void SyncRemark(PosSaleSessionService session, HashSet<string> tags, string customText)
    {
        var parts = new List<string>(tags);
        if (!string.IsNullOrWhiteSpace(customText))
            parts.Add(customText.Trim());
        if (session.Main is not null)
            session.Main.Remark = parts.Count > 0 ? string.Join("; ", parts) : string.Empty;
    }
}
