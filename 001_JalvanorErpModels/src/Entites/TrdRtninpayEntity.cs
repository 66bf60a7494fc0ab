/*
 * Maps one payment line of a return order to qwx_trd_rtninpay: the refunded amount, method, time
 * and channel, the card and cash register involved, and the gateway refund Id with its status.
 * Lines are tied to their return order by RtnNo.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;

[TableAttribute(Name = "qwx_trd_rtninpay")]
public class TrdRtninpayEntity : BaseEntity
{
    [ColumnAttribute(StringLength = 32, IsNullable = true)]
    [Description("卡号")]
    public string CardNo { get; set; }

    /// <summary>
    /// StringLength caps the register Id at two characters.
    /// </summary>
    [ColumnAttribute(StringLength = 2, IsNullable = true)]
    [Description("收银机ID")]
    public string CashID { get; set; }

    [Description("审核状态")]
    [ColumnAttribute(IsNullable = true)]
    public bool? ChkState { get; set; }

    /// <summary>
    /// The float(8,2) column keeps two decimal places for the exchange rate.
    /// </summary>
    [ColumnAttribute(DbType = "float(8,2)", IsNullable = true)]
    [Description("汇率")]
    public float? ExcRate { get; set; }

    [Description("是否为银行卡")]
    [ColumnAttribute(IsNullable = true)]
    public bool? IsCard { get; set; }

    [ColumnAttribute(DbType = "int", IsNullable = true)]
    [Description("收银员ID")]
    public int? OperID { get; set; }

    [ColumnAttribute(DbType = "decimal(12,4)", IsNullable = true)]
    [Description("支付金额")]
    public decimal? PayAmt { get; set; }

    [ColumnAttribute(StringLength = 10, IsNullable = true)]
    [Description("支付方式编号")]
    public string PayCode { get; set; }

    [ColumnAttribute(DbType = "datetime", IsNullable = true)]
    [Description("支付时间")]
    public DateTime? PayTime { get; set; }

    /// <summary>
    /// Fixed-length char(19), so every stored return number takes 19 characters.
    /// </summary>
    [ColumnAttribute(DbType = "char(19)", IsNullable = true)]
    [Description("退入单号")]
    public string RtnNo { get; set; }

    [ColumnAttribute(DbType = "varchar(16)", IsNullable = true)]
    [Description("支付渠道")]
    public string? PayChannel { get; set; }

    [ColumnAttribute(StringLength = 64, IsNullable = true)]
    [Description("第三方退款单号")]
    public string? GatewayRefundId { get; set; }

    /// <summary>
    /// A plain nullable int; this class gives no meaning to its values, and null means no status
    /// was recorded.
    /// </summary>
    [ColumnAttribute(DbType = "int", IsNullable = true)]
    [Description("退款状态")]
    public int? RefundStatus { get; set; }
}
