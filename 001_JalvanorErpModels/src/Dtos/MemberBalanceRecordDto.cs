/*
 * Carries one member balance change for display or transfer. It holds the recharge, gift and total
 * amounts, the amounts before and after, the trade time and optional pay type, the operator, the
 * member it concerns, a remark, a sale number and the change type.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos;

/// <summary>
/// DisableSyncStructure stops FreeSql's code-first sync from creating or altering a database table
/// for this DTO, so it only shapes query results.
/// </summary>
[Table(DisableSyncStructure = true)]
public class MemberBalanceRecordDto : Base.BaseDto
{
    [Description("充值金额")]
    public decimal RechargeAmt { get; set; }
    [Description("赠送金额")]
    public decimal GiftAmt { get; set; }
    public decimal TotalAmt { get; set; }
    public decimal PreAmt { get; set; }
    public decimal AfterAmt { get; set; }
    public DateTime TradeTime { get; set; }
    public PayType? PayType { get; set; }
    public string OperatorId { get; set; }
    public string OperatorName { get; set; }
    [Description("会员ID")]
    public Guid MemberId { get; set; } = Guid.Empty;
    [Description("会员编号")]
    public string MemberCode { get; set; } = string.Empty;
    [Description("姓名")]
    public string MemberName { get; set; } = string.Empty;
    public string Remark { get; set; } = string.Empty;
    public string SaleNo { get; set; } = string.Empty;
    public ChargeRecordType ChangeType { get; set; } = ChargeRecordType.System;
}
