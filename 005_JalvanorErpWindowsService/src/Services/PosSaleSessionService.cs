/*
 * Holds one point-of-sale sale in progress: the order header (Main), its lines, the attached
 * member, the split tenders and the cash handed over, plus statistics for the shift. Line edits
 * recompute line totals with RecalcDetail and then run PosPromotionService, either at once or
 * after a short debounce. RecalcSaleAmounts applies the order discount and rounding (moling) and
 * writes the header totals that TotalPayable and RemainingPayable read. The payment confirmations
 * fill the payment fields on Main, and MarkCompleted records the finished sale.
 * NewTransactionAsync or ClearAsync must run first, because most operations do nothing while Main
 * is null.
 */
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Dals;

namespace Jalvanor.Erp.Windows.Service.Services;

public class PosSaleSessionService
{
    public SaleMainDto? Main { get; private set; }
    public List<SaleListDto> Details { get; private set; } = [];
    public MemberDto? Member { get; set; }
    public RcpforsaleDto? PendingRcpInfo { get; set; }
    public bool IsCompleted { get; private set; }
    public bool IsPersisted { get; private set; }
    public void MarkPersisted() => IsPersisted = true;
    public string LastCompletedOrderNo { get; private set; } = string.Empty;
    public DateTime LastCompletedTime { get; private set; }
    public decimal LastCompletedPayable { get; private set; }
    public decimal LastCompletedChange { get; private set; }
    public int LastCompletedItemCount { get; private set; }
    public MolingPrecision CurrentMolingPrecision { get; private set; }
    public decimal CashReceived { get; private set; }
    /// <summary>
    /// Change is measured against what remains after confirmed tenders. For example, remaining
    /// 37.50 and cash 50 gives 12.50; cash below the remainder gives 0.
    /// </summary>
    public decimal ChangeAmount => CashReceived > RemainingPayable ? CashReceived - RemainingPayable : 0m;
    /// <summary>
    /// Uses the header total once RecalcSaleAmounts has set it above zero; otherwise it falls back
    /// to the sum of line totals minus the moling amount.
    /// </summary>
    public decimal TotalPayable => Main is not null && Main.TotalAmt > 0 ? Main.TotalAmt : TotalDueAmount - MolingAmount;

    // Split tender
    public List<PaymentTender> ConfirmedTenders { get; private set; } = [];
    public decimal TotalPaidAmount => ConfirmedTenders.Sum(t => t.Amount);
    /// <summary>
    /// Clamped at zero, so overpaying with tenders never yields a negative remainder.
    /// </summary>
    public decimal RemainingPayable => Math.Max(0m, TotalPayable - TotalPaidAmount);
    public bool IsSplitTender => ConfirmedTenders.Count > 0;

    /// <summary>
    /// Zero or negative amounts are ignored, and larger amounts are capped at the remainder. With
    /// 30 remaining, a tender of 50 is stored as 30. If nothing remains, the tender is stored with
    /// amount 0.
    /// </summary>
    public void AddTender(PayType payType, decimal amount, string reference = "")
    {
        if (amount <= 0) return;
        var applied = Math.Min(amount, RemainingPayable);
        ConfirmedTenders.Add(new PaymentTender { PayType = payType, Amount = applied, Reference = reference });
    }

    /// <summary>
    /// Undoes tenders in last-in, first-out order; does nothing when the list is empty.
    /// </summary>
    public void RemoveLastTender()
    {
        if (ConfirmedTenders.Count > 0)
            ConfirmedTenders.RemoveAt(ConfirmedTenders.Count - 1);
    }

    /// <summary>
    /// Clears cash together with the tenders, so a later change calculation starts from nothing;
    /// ElecPayAuthCode is left as it is.
    /// </summary>
    public void ResetTenders()
    {
        ConfirmedTenders.Clear();
        CashReceived = 0m;
    }
    public int ItemCount => Details.Count;
    public decimal TotalQuantity => Details.Sum(d => d.Quantity);
    public decimal TotalSaleAmount => Details.Sum(d => d.TotalSaleAmt);
    public decimal TotalDueAmount => Details.Sum(d => d.TotalAmt);
    public decimal MolingAmount => Main?.MolingAmt ?? 0m;
    /// <summary>
    /// Everything below retail counts here, whether it comes from promotion, member price or order
    /// discount.
    /// </summary>
    public decimal TotalDiscountAmount => TotalSaleAmount - TotalDueAmount;

    /// <summary>
    /// Only counted when a member is attached. Each line priced below retail adds its per-unit gap
    /// times quantity; SalePrice 12, Price 10, quantity 3 adds 6. Lines priced at or above retail
    /// add nothing.
    /// </summary>
    public decimal MemberSavingsAmount
    {
        get
        {
            if (Member is null) return 0m;
            return Details
                .Where(d => d.SalePrice > d.Price)
                .Sum(d => (d.SalePrice - d.Price) * d.Quantity);
        }
    }

    /// <summary>
    /// Counts every line whose remark carries the marker, whatever its goods type, so the rate
    /// below can exceed 100.
    /// </summary>
    public int TraceCodeCount => Details.Count(d => HasTraceCode(d.Remark));
    public int TraceRequiredCount => Details.Count(d => d.GoodType is GoodsType.Drug or GoodsType.Medicine or GoodsType.Medical or GoodsType.Allergy);
    /// <summary>
    /// Rounded percentage of lines with codes against lines that need one; 2 of 3 gives 67, and 100
    /// is returned when no line needs a code.
    /// </summary>
    public int TraceComplianceRate => TraceRequiredCount <= 0 ? 100 : (int)Math.Round((double)TraceCodeCount / TraceRequiredCount * 100d);
    /// <summary>
    /// Compares counts only, not which lines carry the codes.
    /// </summary>
    public bool IsTraceCompliant => TraceCodeCount >= TraceRequiredCount;

    public static bool HasTraceCode(string? remark) => !string.IsNullOrEmpty(remark) && remark.Contains("[追溯码]");

    public static bool IsGiftRow(SaleListDto detail)
    {
        if (detail is null) return false;
        // Gift lines are recognised only by the remark prefix, compared case-insensitively.
        return !string.IsNullOrEmpty(detail.Remark)
               && detail.Remark.StartsWith(GiftRemarkPrefix, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns the run of digits that follows the marker and one space, or null when the marker is
    /// absent or fewer than 16 digits follow. For a marker followed by a space, 16 digits and then
    /// a letter, the 16 digits are returned; any non-digit ends the run.
    /// </summary>
    public static string? ExtractTraceCode(string? remark)
    {
        if (string.IsNullOrEmpty(remark)) return null;
        var i = remark.IndexOf("[追溯码] ", StringComparison.Ordinal);
        if (i < 0) return null;
        int start = i + "[追溯码] ".Length;
        int end = start;
        while (end < remark.Length && char.IsDigit(remark[end])) end++;
        var code = remark[start..end];
        return code.Length >= 16 ? code : null;
    }

    public static bool IsTraceRequired(GoodsBaseinfoEntity? goods)
    {
        // Uses the same four goods types as TraceRequiredCount; the or-patterns all apply to
        // GoodType, and a null goods returns false.
        return goods is not null && goods.GoodType is GoodsType.Drug or GoodsType.Medicine or GoodsType.Medical or GoodsType.Allergy;
    }

    /// <summary>
    /// Replaces the header with a freshly created one and clears the lines, member, flags and
    /// prescription info. Tenders, cash, moling precision and points are not touched here;
    /// ClearAsync resets those first.
    /// </summary>
    public async Task NewTransactionAsync()
    {
        Main = await ModelCreator.CreateOrderMainAsync<SaleMainDto>(OrderType.POS零售);
        Details = [];
        Member = null;
        IsCompleted = false;
        IsPersisted = false;
        TransactionStartTime = DateTime.Now;
        ChineseMedicineRatio = 1;
        PendingRcpInfo = null;
        // When the seller setting is on, the logged-in user becomes the default promoter of the
        // new order.
        if (IsSellorEnabled && CurrentUser?.Id is not null)
        {
            Main.PromoterId = CurrentUser.Id!.Value.ToString();
            Main.PromoterName = CurrentUser.UserName ?? string.Empty;
        }
    }

    private bool IsSellorEnabled
    {
        get
        {
            // Missing settings, or any exception while reading them, turn the seller feature off.
            try { return SystemContext?.Settings?.IsSellor ?? false; }
            catch { return false; }
        }
    }

    public void AddDetail(SaleListDto detail)
    {
        if (detail is null) return;
        // Repeat scans merge into an existing non-gift line with the same goods code, batch and
        // split-sale flag. That line's quantity goes up by one, whatever quantity the incoming
        // line carries. Promotions are not rerun here.
        var existing = Details.FirstOrDefault(d =>
            !IsGiftRow(d) &&
            d.GoodCode == detail.GoodCode &&
            d.BatchNo == detail.BatchNo &&
            d.IsChaiLing == detail.IsChaiLing);
        if (existing is not null)
        {
            existing.Quantity++;
            RecalcDetail(existing);
            return;
        }
        // New lines take the current order number, which is null before NewTransactionAsync has
        // run.
        detail.OrderNo = Main?.OrderNo;
        Details.Add(detail);
    }

    public void RemoveDetail(SaleListDto detail)
    {
        if (detail is null) return;

        // A line that belongs to a combo promotion is removed together with
        // every other line of the same combo; ordinary lines are removed singly.
        if (!string.IsNullOrEmpty(detail.ComboPromotionId))
        {
            var comboId = detail.ComboPromotionId;
            // Combo ids are compared case-insensitively, and every matching line is removed,
            // including the one passed in.
            Details.RemoveAll(d => string.Equals(d.ComboPromotionId, comboId, StringComparison.OrdinalIgnoreCase));
            return;
        }

        Details.Remove(detail);
    }

    /// <summary>
    /// Rebuilds line totals from unit prices only. SalePrice 12, Price 10, CostPrice 7 and quantity
    /// 3 give 36, 30, 21 and a gross profit of 9. Discount and moling fields are left unchanged.
    /// </summary>
    public void RecalcDetail(SaleListDto detail)
    {
        if (detail is null) return;
        detail.TotalSaleAmt = detail.SalePrice * detail.Quantity;
        detail.TotalAmt = detail.Price * detail.Quantity;
        detail.TotalCostAmt = detail.CostPrice * detail.Quantity;
        detail.GrossProfit = detail.TotalAmt - detail.TotalCostAmt;
    }

    public async Task IncrementQuantityAsync(SaleListDto detail)
    {
        if (detail is null) return;
        detail.Quantity++;
        RecalcDetail(detail);
        // Debounced, so a burst of taps runs the promotion engine once, for the last tap.
        await ApplyPromotionsDebouncedAsync();
    }

    public async Task DecrementQuantityAsync(SaleListDto detail)
    {
        if (detail is null) return;
        // Never goes below one; removing a line needs SetQuantityAsync with zero or RemoveDetail.
        if (detail.Quantity <= 1) return;
        detail.Quantity--;
        RecalcDetail(detail);
        await ApplyPromotionsDebouncedAsync();
    }

    public async Task SetQuantityAsync(SaleListDto detail, int qty)
    {
        if (detail is null) return;
        // A quantity of zero or less removes only this line, without the combo handling of
        // RemoveDetail. Promotions then run at once, without the debounce.
        if (qty <= 0) { Details.Remove(detail); }
        else { detail.Quantity = qty; RecalcDetail(detail); }
        await ApplyPromotionsAsync();
    }

    public async Task SetPriceAsync(SaleListDto detail, decimal newPrice)
    {
        if (detail is null || newPrice < 0) return;

        // When the line has no retail price yet (SalePrice == 0),
        // the manual price also becomes its retail price.
        if (detail.SalePrice <= 0m && newPrice > 0m)
            detail.SalePrice = newPrice;

        // The price is set before the engine runs so the engine prices the rest of the order with
        // this line at its new price.
        detail.UITempPrice = newPrice;
        detail.Price = newPrice;
        await ApplyPromotionsAsync();

        // Clear the promotion markers AFTER the engine has run so the
        // manual price overrides any promotion on this line.
        detail.PromotionId = string.Empty;
        detail.PromotionDiscount = 0m;
        detail.PromotionTagText = string.Empty;
        detail.PromotionTagType = string.Empty;
        detail.UITempPrice = newPrice;
        // The engine may have rewritten Price, so the manual price is written again before the
        // line is totalled.
        detail.Price = newPrice;
        RecalcDetail(detail);
    }

    public async Task ApplyPromotionsAsync()
    {
        if (Main is null) return;
        // With no lines, header totals are zeroed instead of calling the engine.
        if (Details.Count == 0) { ResetMainTotals(); return; }
        await PromotionService.ApplyPromotionsAsync(Main, Details, Member, IsMemberPriceEnabled);
        // The engine may change unit prices, so every line total is rebuilt afterwards. Header
        // totals are not recomputed here; RecalcSaleAmounts does that.
        RecalcAllDetails();
    }

    private bool IsMemberPriceEnabled
    {
        get
        {
            // Unlike the seller setting, member pricing defaults to on when settings are missing
            // or fail to read.
            try { return SystemContext?.Settings?.IsMemberPrice ?? true; }
            catch { return true; }
        }
    }

    private void ResetMainTotals()
    {
        if (Main is null) return;
        Main.TotalSaleAmt = 0; Main.TotalDueAmt = 0; Main.TotalAmt = 0;
        Main.TotalDiscountAmt = 0; Main.OrderDiscountAmt = 0;
        Main.TotalCostAmt = 0; Main.MolingAmt = 0; Main.GrossProfit = 0;
    }

    /// <summary>
    /// Token source of the most recent debounced request; each new request cancels the one before
    /// it.
    /// </summary>
    private CancellationTokenSource? promoDebounceCts;

    private async Task ApplyPromotionsDebouncedAsync()
    {
        // With three taps 50 ms apart, the first two delays are cancelled and return without
        // running promotions; only the third reaches the engine, 150 ms after it.
        promoDebounceCts?.Cancel();
        promoDebounceCts = new CancellationTokenSource();
        try
        {
            await Task.Delay(150, promoDebounceCts.Token);
        }
        catch (TaskCanceledException)
        {
            return;
        }
        // State is checked again after the delay, because lines may have been removed or the order
        // replaced during it.
        if (Main is null || Details.Count == 0) return;
        await PromotionService.ApplyPromotionsAsync(Main, Details, Member, IsMemberPriceEnabled);
        RecalcAllDetails();
    }

    private void RecalcAllDetails()
    {
        foreach (var d in Details) RecalcDetail(d);
    }

    private readonly ModelCreatorService ModelCreator;
    private readonly PosPromotionService PromotionService;
    private readonly MemberDal MemberDal;
    private readonly ICurrentUser CurrentUser;
    private readonly ISystemContext SystemContext;
    private readonly IPosTerminalContext PosTerminal;

    public PosSaleSessionService(
        ModelCreatorService modelCreator,
        PosPromotionService promotionService,
        MemberDal memberDal,
        ICurrentUser currentUser,
        ISystemContext systemContext,
        IPosTerminalContext posTerminal)
    {
        ModelCreator = modelCreator;
        PromotionService = promotionService;
        MemberDal = memberDal;
        CurrentUser = currentUser;
        SystemContext = systemContext;
        PosTerminal = posTerminal;
        // The rounding precision starts from settings and is restored on each ClearAsync.
        CurrentMolingPrecision = GetDefaultMolingPrecision();
    }

    // --- Chinese Medicine Ratio (药量倍数) ---
    public int ChineseMedicineRatio { get; private set; } = 1;

    public bool HasChineseMedicine => Details.Any(IsChineseMedicineRow);

    /// <summary>
    /// A non-gift line of type Medical or Allergy, which is a subset of the trace-required types.
    /// </summary>
    public static bool IsChineseMedicineRow(SaleListDto detail)
        => detail is not null && !IsGiftRow(detail) &&
           (detail.GoodType is GoodsType.Medical or GoodsType.Allergy);

    /// <summary>
    /// Returns the removed lines to the caller; neither promotions nor header totals are
    /// recomputed.
    /// </summary>
    public List<SaleListDto> ClearChineseMedicineLines()
    {
        var removed = Details.Where(IsChineseMedicineRow).ToList();
        Details.RemoveAll(IsChineseMedicineRow);
        return removed;
    }

    /// <summary>
    /// Multipliers below one become one. Each line's base quantity is recorded once, so ratios do
    /// not compound. For a line with base 5, ratio 3 gives 15, and a later ratio 2 gives 10, not
    /// 30.
    /// </summary>
    public async Task ApplyChineseMedicineRatioAsync(int multiplier)
    {
        if (multiplier < 1) multiplier = 1;
        foreach (var detail in Details)
        {
            if (IsChineseMedicineRow(detail))
            {
                if (detail.RatioBaseQuantity <= 0)
                    detail.RatioBaseQuantity = detail.Quantity;
                detail.Quantity = detail.RatioBaseQuantity * multiplier;
                RecalcDetail(detail);
            }
        }
        ChineseMedicineRatio = multiplier;
        await ApplyPromotionsAsync();
        // Promotions run before the header totals are rebuilt, so discounts and moling reflect the
        // new quantities.
        RecalcSaleAmounts();
    }

    // --- Cross-Order State ---
    public DateTime TransactionStartTime { get; private set; } = DateTime.Now;
    public int ShiftTxCount { get; private set; }
    public decimal ShiftTxAmount { get; private set; }
    /// <summary>
    /// Holds at most the last 50 durations in seconds; MarkCompleted trims the oldest.
    /// </summary>
    private readonly List<int> TransactionDurations = [];
    private DateTime ShiftStartTime = DateTime.Now;

    public List<HangOrderSnapshot> HangOrders { get; private set; } = [];
    /// <summary>
    /// Tenders and cash of each hung order, keyed by its snapshot, so ResumeOrder can restore the
    /// payment state.
    /// </summary>
    private readonly Dictionary<HangOrderSnapshot, (List<PaymentTender> Tenders, decimal Cash)> hangTenders = new();

    public void ResetShiftStats()
    {
        ShiftTxCount = 0;
        ShiftTxAmount = 0m;
        TransactionDurations.Clear();
        ShiftStartTime = DateTime.Now;
    }

    public bool SecondScreenAutoInitDone { get; set; }
    public bool SecondScreenOn { get; set; }

    /// <summary>
    /// Truncated mean of the retained durations, or 0 before any sale is recorded.
    /// </summary>
    public int AvgTransactionSeconds =>
        TransactionDurations.Count > 0 ? (int)TransactionDurations.Average() : 0;

    public decimal TransactionsPerHour
    {
        get
        {
            // For 30 sales over 2.5 hours this returns 12.0. Below 0.01 hours, about 36 seconds,
            // it returns 0 so the first moments of a shift do not give huge rates.
            var hours = (decimal)(DateTime.Now - ShiftStartTime).TotalHours;
            return hours > 0.01m ? Math.Round(ShiftTxCount / hours, 1) : 0m;
        }
    }

    // --- Hang / Resume ---
    public async Task HangCurrentOrderAsync()
    {
        // Only orders with lines can be hung. The line list is copied, but the header and line
        // objects are shared with the snapshot.
        if (Main is null || Details.Count == 0) return;
        var snapshot = new HangOrderSnapshot
        {
            Main = Main,
            Details = [.. Details],
            Member = Member,
            HangTime = DateTime.Now
        };
        hangTenders[snapshot] = ([.. ConfirmedTenders], CashReceived);
        HangOrders.Add(snapshot);
        // Payment state is saved above before it is cleared here, then a fresh order replaces the
        // hung one.
        ResetTenders();
        await NewTransactionAsync();
    }

    /// <summary>
    /// Overwrites the current order outright; an order in progress is lost unless it was hung
    /// first. The snapshot's own line list becomes Details.
    /// </summary>
    public void ResumeOrder(HangOrderSnapshot order)
    {
        if (order is null) return;
        Main = order.Main;
        Details = order.Details;
        Member = order.Member;
        if (hangTenders.Remove(order, out var saved))
        {
            ConfirmedTenders = saved.Tenders;
            CashReceived = saved.Cash;
        }
        else
        {
            // A snapshot with no saved payment state resumes with no tenders and no cash.
            ResetTenders();
        }
        IsCompleted = false;
        IsPersisted = false;
        HangOrders.Remove(order);
    }

    // --- Order Discount (整单折扣) ---
    public void SetOrderDiscountRate(decimal rate)
    {
        if (Main is null || Details.Count == 0) return;
        // The rate is a percentage of price to keep; values outside (0, 100] fall back to 100,
        // meaning no discount, so both 0 and 120 become 100.
        if (rate <= 0 || rate > 100) rate = 100;
        Main.OrderDiscountRate = rate;
        RecalcSaleAmounts();
    }

    // --- Moling (抹零) ---
    public void SetMolingPrecision(MolingPrecision precision)
    {
        CurrentMolingPrecision = precision;
        RecalcSaleAmounts();
    }

    // --- Cash ---
    public void SetCashReceived(decimal amount)
    {
        CashReceived = Math.Max(0m, amount);
    }

    public void SetCashExact()
    {
        // Covers only what is left after confirmed tenders, so the change comes to zero.
        CashReceived = RemainingPayable;
    }

    // --- Sale Amounts ---
    public void RecalcSaleAmounts()
    {
        // Rebuilds every line and header total from UITempPrice. Calling it repeatedly does not
        // compound the order discount.
        if (Main is null) return;

        foreach (var d in Details)
        {
            // Sync UITempPrice back to Price (in case user edited price directly in grid)
            d.Price = d.UITempPrice;
            d.TotalSaleAmt = d.SalePrice * d.Quantity;

            // Promo discount is a per-unit deduction from the pre-discount Price.
            d.PromotionDiscountAmt = d.PromotionDiscount * d.Quantity;

            // Line moling is cleared on every pass and set again by DistributeMoling only when the
            // order has moling.
            d.MolingAmt = 0m;

            // Order discount applied per line.
            if (Main.OrderDiscountRate != 100 && Main.OrderDiscountRate > 0)
            {
                // At rate 90, with UITempPrice 20 and quantity 2, Price becomes 18 and
                // OrderDiscountAmt becomes 4.
                var factor = Main.OrderDiscountRate / 100m;
                d.Price *= factor;
                d.OrderDiscountRate = Main.OrderDiscountRate;
                d.OrderDiscountAmt = d.UITempPrice * d.Quantity * (1 - factor);
            }
            else
            {
                d.OrderDiscountRate = 100;
                d.OrderDiscountAmt = 0m;
            }

            // Final line total.
            d.TotalAmt = d.Price * d.Quantity;
            // Includes promotion, member-price and order discounts together, since all are
            // measured from retail.
            d.TotalDiscountAmt = d.TotalSaleAmt - d.TotalAmt;
            d.TotalCostAmt = d.CostPrice * d.Quantity;
            d.GrossProfit = d.TotalAmt - d.TotalCostAmt;
        }

        Main.TotalSaleAmt = Details.Sum(d => d.TotalSaleAmt);
        Main.OrderDiscountAmt = Details.Sum(d => d.OrderDiscountAmt);
        Main.TotalDiscountAmt = Details.Sum(d => d.TotalDiscountAmt);
        Main.TotalCostAmt = Details.Sum(d => d.TotalCostAmt);
        // Equals the sum of line TotalAmt, because each line discount is retail minus line total.
        Main.TotalDueAmt = Main.TotalSaleAmt - Main.TotalDiscountAmt;

        // --- Moling (抹零) ---
        Main.MolingAmt = CalcMolingAmount(Main.TotalDueAmt, CurrentMolingPrecision);
        var molingMax = GetMalingMax();
        // A moling amount larger than the configured maximum is dropped entirely, not capped. With
        // a maximum of 0.50, a moling of 0.80 becomes 0.
        if (molingMax > 0 && Math.Abs(Main.MolingAmt) > molingMax)
            Main.MolingAmt = 0m;
        if (Main.MolingAmt != 0)
            DistributeMoling();

        // 应付 = TotalDue − MolingAmt. Order-level only; do NOT re-apply
        // to per-line TotalAmt.
        Main.TotalAmt = Main.TotalDueAmt - Main.MolingAmt;
        Main.GrossProfit = Main.TotalAmt - Main.TotalCostAmt;
    }

    public bool ConfirmCashPayment()
    {
        if (Main is null || Details.Count == 0) return false;
        // Cash must cover whatever the tenders leave; otherwise the header stays unchanged and
        // false is returned. Completion is left to MarkCompleted.
        if (CashReceived < RemainingPayable) return false;
        Main.SaleType = SaleType.正常销售;
        Main.CashierId = CurrentUser.UserCode;
        Main.PosCode = PosTerminal?.PosId ?? string.Empty;
        if (Member is not null) Main.MemberNo = Member.MemberCode;
        if (IsSplitTender)
        {
            // Cash handed over counts as one more cash tender. One scan tender plus cash resolves
            // to mixed, while cash tenders plus cash stay cash.
            Main.PayType = ResolveTenderPayType(CashReceived > 0m ? PayType.现金支付 : null);
            // Gross cash, including the change, is recorded; the change itself goes to ChangeAmt.
            Main.CashPayAmt = ConfirmedTenders.Where(t => t.PayType == PayType.现金支付).Sum(t => t.Amount) + CashReceived;
            Main.ElecPayAmt = ConfirmedTenders.Where(t => t.PayType is PayType.扫码支付 or PayType.会员卡支付).Sum(t => t.Amount);
            Main.YbPayAmt = ConfirmedTenders.Where(t => t.PayType == PayType.银联支付).Sum(t => t.Amount);
            Main.MemberCardPayAmt = ConfirmedTenders.Where(t => t.PayType == PayType.会员余额支付).Sum(t => t.Amount);
            Main.ChangeAmt = ChangeAmount;
        }
        else
        {
            Main.PayType = PayType.现金支付;
            Main.CashPayAmt = CashReceived;
            Main.ChangeAmt = ChangeAmount;
        }
        return true;
    }

    private PayType ResolveTenderPayType(PayType? impliedType)
    {
        // Tenders of a single type yield that type. Tenders of one type plus a different implied
        // type yield 混合支付.
        var distinct = ConfirmedTenders.Select(t => t.PayType).Distinct().ToList();
        if (impliedType is not null && !distinct.Contains(impliedType.Value))
            distinct.Add(impliedType.Value);
        return distinct.Count == 1 ? distinct[0] : PayType.混合支付;
    }

    /// <summary>
    /// Takes no payment amount; whatever remains after tenders is booked as electronic payment, so
    /// no change is ever given.
    /// </summary>
    public bool ConfirmElecPayment(string authCode)
    {
        if (Main is null || Details.Count == 0) return false;
        ElecPayAuthCode = authCode ?? string.Empty;
        Main.SaleType = SaleType.正常销售;
        Main.CashierId = CurrentUser.UserCode;
        Main.PosCode = PosTerminal?.PosId ?? string.Empty;
        if (Member is not null) Main.MemberNo = Member.MemberCode;
        if (IsSplitTender)
        {
            Main.PayType = ResolveTenderPayType(RemainingPayable > 0m ? PayType.扫码支付 : null);
            Main.CashPayAmt = ConfirmedTenders.Where(t => t.PayType == PayType.现金支付).Sum(t => t.Amount);
            Main.ElecPayAmt = ConfirmedTenders.Where(t => t.PayType is PayType.扫码支付 or PayType.会员卡支付).Sum(t => t.Amount) + RemainingPayable;
            Main.YbPayAmt = ConfirmedTenders.Where(t => t.PayType == PayType.银联支付).Sum(t => t.Amount);
            Main.MemberCardPayAmt = ConfirmedTenders.Where(t => t.PayType == PayType.会员余额支付).Sum(t => t.Amount);
            Main.ChangeAmt = 0m;
        }
        else
        {
            Main.PayType = PayType.扫码支付;
            // Without tenders, the whole payable goes to electronic payment and the cash amount is
            // zeroed.
            Main.ElecPayAmt = TotalPayable;
            Main.CashPayAmt = 0m;
            Main.ChangeAmt = 0m;
        }
        return true;
    }

    public void MarkCompleted()
    {
        // Repeat calls are ignored, so shift counts and totals grow once per sale.
        if (IsCompleted) return;
        IsCompleted = true;
        // Keeps the finished sale's figures for display after the order has been cleared.
        LastCompletedOrderNo = Main?.OrderNo ?? string.Empty;
        LastCompletedTime = DateTime.Now;
        LastCompletedPayable = TotalPayable;
        LastCompletedChange = ChangeAmount;
        LastCompletedItemCount = Details.Count;

        ShiftTxCount++;
        ShiftTxAmount += TotalPayable;

        var duration = (int)(DateTime.Now - TransactionStartTime).TotalSeconds;
        // Durations of zero seconds, or of an hour and more, are left out of the average.
        if (duration > 0 && duration < 3600)
        {
            TransactionDurations.Add(duration);
            if (TransactionDurations.Count > 50) TransactionDurations.RemoveAt(0);
        }
    }

    public decimal MemberAvailablePoints => Member?.CurrIntegral ?? 0m;
    public decimal PointsEarned { get; private set; }

    /// <summary>
    /// Clears PointsEarned and returns 0 when there is no member, no order, no lines or no
    /// settings.
    /// </summary>
    public decimal CalcPointsEarned()
    {
        if (Member is null || Main is null || Details.Count == 0)
        {
            PointsEarned = 0m;
            return 0m;
        }
        var setting = SystemContext.Settings;
        if (setting is null) { PointsEarned = 0m; return 0m; }

        int earnWay = setting.IntegraiWay;
        decimal gradeRate = setting.GradeRate > 0 ? (decimal)setting.GradeRate : 1m;
        decimal amountPerPoint = setting.GradeRateYuan;
        decimal fixedPoints = setting.GradeRateFen;
        bool includesPromoItems = setting.IsPtpIntegral;

        // Time-window / weekly multiplier
        decimal multiplier = 1m;
        // The sale window sets the multiplier to 2. When the weekly setting is on, an
        // IntegralMultiple above 1 replaces it rather than multiplying it.
        if (setting.IsSaleIntegral)
        {
            var now = DateTime.Now;
            if (now >= setting.IsSaleIntegralStartTime && now <= setting.IsSaleIntegralEndTime)
                multiplier = 2m;
        }
        if (setting.IsIntegralMultipleByWeek)
        {
            var weekMultiple = setting.IntegralMultiple;
            if (weekMultiple > 1) multiplier = weekMultiple;
        }

        decimal total = 0m;
        foreach (var d in Details)
        {
            // Promotion-tagged lines earn nothing unless the settings include promotional items.
            if (!includesPromoItems && !string.IsNullOrWhiteSpace(d.PromotionTagText)) continue;
            // A positive per-line PointRate takes priority: rate times quantity, whatever the
            // earning mode.
            if ((d.PointRate ?? 0m) > 0)
            {
                total += d.PointRate!.Value * d.Quantity;
                continue;
            }
            // Mode 2 gives one point per unit sold.
            if (earnWay == 2)
            {
                total += d.Quantity;
            }
            else
            {
                // With a threshold set, each line reaching it earns the fixed points once,
                // whatever its size. Lines of 30 and 8 against a threshold of 10, with 2 fixed
                // points and multiplier 2, give 4. Without a threshold, points are line total
                // times rate.
                decimal qty = d.TotalAmt;
                if (amountPerPoint > 0 && qty >= amountPerPoint)
                    total += fixedPoints;
                else if (amountPerPoint <= 0)
                    total += qty * gradeRate;
            }
        }
        total *= multiplier;
        // Fractions are dropped after the multiplier, so 7.9 points become 7.
        PointsEarned = Math.Floor(total);
        return PointsEarned;
    }

    /// <summary>
    /// Books the PointsEarned left by the last CalcPointsEarned call, so that must run first. Zero
    /// points write nothing.
    /// </summary>
    public async Task FinalizePointsAsync()
    {
        if (Member is null || Main is null) return;
        if (PointsEarned > 0)
        {
            var integralRecord = ModelCreator.Create<MemberIntegralRecordDto>();
            integralRecord.MemberId = Member.Id;
            integralRecord.MemberCode = Member.MemberCode;
            integralRecord.MemberName = Member.MemberName;
            integralRecord.PreIntegral = Member.CurrIntegral;
            integralRecord.ChangeIntegral = PointsEarned;
            integralRecord.AfterIntegral = Member.CurrIntegral + PointsEarned;
            integralRecord.ChangeType = IntegralRecordType.销售积分;
            integralRecord.BusiOrderNo = Main.OrderNo;
            integralRecord.BusiOrderTime = DateTime.Now;
            integralRecord.OperatorId = CurrentUser.UserCode;
            integralRecord.OperatorName = CurrentUser.UserName;
            integralRecord.Remark = $"POS消费积分 ¥{Main.TotalAmt:N2}";
            var param = ModelCreator.Create<CreateMemberIntegralRecordParam>();
            param.Model = integralRecord;
            // The member and header are updated only after the record call returns; if it throws,
            // local points stay unchanged.
            await Task.Run(() => MemberDal.ChangeMemberIntegral(param));
            Member.CurrIntegral += PointsEarned;
            Member.TotalIntegral += PointsEarned;
            Main.MemberPointsAddAmt = PointsEarned;
        }
    }

    /// <summary>
    /// Phone is required. It is used as the card number, and as the name when no name is given. The
    /// member code comes from MemberDal before the member is saved.
    /// </summary>
    public async Task<MemberDto> QuickRegisterMemberAsync(string phone, string name)
    {
        if (string.IsNullOrWhiteSpace(phone))
            throw new ArgumentException("手机号不能为空");
        var codeParam = ModelCreator.Create<CreateMemberCodeParam>();
        var newCode = await Task.Run(() => MemberDal.CreateMemberCode(codeParam));

        var newMember = ModelCreator.Create<MemberDto>();
        newMember.Id = Guid.NewGuid();
        newMember.MemberCode = newCode;
        newMember.CardNo = phone;
        newMember.Phone = phone;
        newMember.MemberName = string.IsNullOrWhiteSpace(name) ? phone : name;
        newMember.MemberLevel = 0;
        newMember.DiscountRate = 1;
        newMember.Balance = 0;
        newMember.CurrIntegral = 0;
        newMember.TotalIntegral = 0;
        newMember.UsedIntegral = 0;
        newMember.InitialIntegral = 0;

        var createParam = ModelCreator.Create<CreateMemberParam>();
        createParam.Member = newMember;
        var saved = await Task.Run(() => MemberDal.SaveMember(createParam));
        // Stored as the member pages write it (1 = no discount); the POS reads a percentage (100).
        saved.DiscountRate *= 100;
        return saved;
    }

    /// <summary>
    /// Resets what NewTransactionAsync leaves alone: cash, tenders, auth code, points and rounding
    /// precision.
    /// </summary>
    public async Task ClearAsync()
    {
        CashReceived = 0m;
        CurrentMolingPrecision = GetDefaultMolingPrecision();
        ConfirmedTenders.Clear();
        ElecPayAuthCode = string.Empty;
        PointsEarned = 0m;
        await NewTransactionAsync();
    }

    public string ElecPayAuthCode { get; set; } = string.Empty;

    /// <summary>
    /// Remarks starting with this text mark gift lines; IsGiftRow matches it case-insensitively.
    /// </summary>
    public const string GiftRemarkPrefix = "PROMO_GIFT|";

    private MolingPrecision GetDefaultMolingPrecision()
    {
        try
        {
            var v = SystemContext?.Settings?.MalingType ?? 1;
            // Setting values outside 0 to 3 fall back to 1; an exception while reading gives Fen.
            if (v < 0 || v > 3) v = 1;
            return (MolingPrecision)v;
        }
        catch { return MolingPrecision.Fen; }
    }

    private int GetMalingMethod()
    {
        try
        {
            var v = SystemContext?.Settings?.MalingMethod ?? 2;
            // Methods 1 to 3 are used as given; missing or other values fall back to 2.
            return v is >= 1 and <= 3 ? v : 2;
        }
        catch { return 2; }
    }

    private decimal GetMalingMax()
    {
        try
        {
            var v = SystemContext?.Settings?.MalingMax ?? 0;
            // Zero or less means no maximum.
            return v > 0 ? v : 0m;
        }
        catch { return 0m; }
    }

    private decimal CalcMolingAmount(decimal totalDue, MolingPrecision precision)
    {
        decimal unit = precision switch
        {
            MolingPrecision.Fen => 0.10m,
            MolingPrecision.Jiao => 1m,
            MolingPrecision.Yuan => 10m,
            _ => 0m
        };
        // Precisions outside these three give no moling.
        if (unit <= 0) return 0m;

        var displayed = totalDue / unit;
        decimal rounded;
        switch (GetMalingMethod())
        {
            // Method 1 rounds half away from zero, method 3 rounds up and every other method
            // rounds down. With a unit of 1 and 23.75 due, rounding down gives a moling of 0.75,
            // while rounding up gives -0.25, which raises the payable.
            case 1: rounded = Math.Round(displayed, 0, MidpointRounding.AwayFromZero) * unit; break;
            case 3: rounded = Math.Ceiling(displayed) * unit; break;
            default: rounded = Math.Floor(displayed) * unit; break;
        }
        return totalDue - rounded;
    }

    private void DistributeMoling()
    {
        if (Main is null || Details.Count == 0 || Main.MolingAmt == 0m) return;

        // Shares follow each line's total, and a non-positive order total leaves line moling at
        // zero.
        var totalAmt = Details.Sum(d => d.TotalAmt);
        if (totalAmt <= 0m) return;

        var accumulated = 0m;
        for (int i = 0; i < Details.Count; i++)
        {
            if (i == Details.Count - 1)
            {
                // The last line takes the remainder, so the shares always add up to the header
                // amount.
                Details[i].MolingAmt = Main.MolingAmt - accumulated;
            }
            else
            {
                var share = Math.Round(Main.MolingAmt * (Details[i].TotalAmt / totalAmt), 2);
                Details[i].MolingAmt = share;
                accumulated += share;
            }
        }
    }
}
