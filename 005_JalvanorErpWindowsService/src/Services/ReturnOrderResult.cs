namespace Jalvanor.Erp.Windows.Service.Services;

/// <summary>
/// POS 退货结果（<see cref="PosReturnService"/>）。
/// </summary>
public class ReturnOrderResult
{
    /// <summary>
    /// The string properties default to empty rather than null, so callers can bind or compare them
    /// without null checks.
    /// </summary>
    public bool Success { get; set; }
    public string ErrorMessage { get; set; } = string.Empty;
    /// <summary>冲红单号</summary>
    public string ReturnOrderNo { get; set; } = string.Empty;
    public decimal TotalRefund { get; set; }
    /// <summary>按原单支付方式拆分的退款</summary>
    public List<RefundMethodItem> RefundBreakdown { get; set; } = new();
    /// <summary>收款码部分已原路退回</summary>
    public bool ElecRefundOk { get; set; }
    /// <summary>收款码退款的提示（无联机流水 / 受理中 / 失败）</summary>
    public string ElecRefundMessage { get; set; } = string.Empty;
}

/// <summary>
/// 一种退款方式及其金额（cash / elec / yb / member）。
/// </summary>
public class RefundMethodItem
{
    public string PayType { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Icon { get; set; } = string.Empty;
    public string CssClass { get; set; } = string.Empty;
    public string Hint { get; set; } = string.Empty;
    public decimal Amount { get; set; }
}
