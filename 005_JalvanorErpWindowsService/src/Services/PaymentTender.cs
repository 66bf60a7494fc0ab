/*
 * Describes one share of a split POS payment: its method, amount and reference, plus a flag
 * marking the share as points deduction.
 */
using Jalvanor.Erp.Models.Common.Enums;

namespace Jalvanor.Erp.Windows.Service.Services;

/// <summary>
/// 混合支付分项：POS 组合支付收银时，每笔支付方式 + 金额 + 交易参考号。
/// </summary>
public class PaymentTender
{
    public PayType PayType { get; set; }

    public decimal Amount { get; set; }

    public string Reference { get; set; } = string.Empty;

    /// <summary>True = 这一份是积分抵扣。</summary>
    public bool IsPointsDeduct { get; set; }

    /// <summary>
    /// The points flag is checked before PayType, so a points share shows 积分抵扣 whatever its
    /// PayType; any PayType not listed falls back to 其他.
    /// </summary>
    public string DisplayName => IsPointsDeduct
        ? "积分抵扣"
        : PayType switch
        {
            PayType.Cash => "现金",
            PayType.CashCode => "收款码",
            PayType.MemberCard => "会员卡",
            PayType.Health => "医保",
            PayType.CreditCard => "银行卡",
            _ => "其他"
        };
}
