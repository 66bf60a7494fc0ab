/*
 * Records one change to a member's stored-value balance in qwx_base_member_balance_changerecord.
 * It keeps the recharge and gift amounts, the total, the balance before and after, and the trade
 * time. It also keeps the sale number, change type, operator, till code and payment method.
 * Nothing in the class relates these amounts to each other.
 */
using System;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// The Description attribute gives the display label, and the Table attribute fixes the
    /// physical table name independently of the class name.
    /// </summary>
    [Description("会员余额记录")]
    [Table(Name = "qwx_base_member_balance_changerecord")]
    public class MemberBalanceChangeRecordEntity : BaseEntity
    {
        /// <summary>
        /// MapType string stores the Guid as its 36-character text form, which fits the varchar(36)
        /// column. An unset id is written as Guid.Empty's text.
        /// </summary>
        [ Column(DbType = "varchar(36)", MapType = typeof(string), IsNullable = true)]
        [Description("会员ID")]
        public Guid MemberId { get; set; }=Guid.Empty;
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("会员编号")]
        public string MemberCode { get; set; } = string.Empty;

        
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("姓名")]
        public string MemberName { get; set; } = string.Empty;

        /// <summary>
        /// Money columns use decimal(26,4), keeping four places after the point.
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("充值金额")]
        public decimal RechargeAmt { get; set; } = 0;

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("赠送金额")]
        public decimal GiftAmt { get; set; } = 0;

        /// <summary>
        /// TotalAmt starts at 0; this class does not compute it from RechargeAmt and GiftAmt.
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal TotalAmt { get; set; } = 0;

        /// <summary>
        /// PreAmt and AfterAmt are separate snapshots of the balance; nothing here checks that
        /// AfterAmt equals PreAmt plus the change.
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal PreAmt { get; set; } = 0;

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal AfterAmt { get; set; } = 0;

        /// <summary>
        /// TradeTime is a non-nullable DateTime on a nullable column, so an unset value is saved as
        /// DateTime.MinValue rather than null.
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)]
        public DateTime TradeTime { get; set; }

        [Column(DbType = "varchar(256)", IsNullable = true)]    
        public string Remark { get; set; } = string.Empty;
        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string SaleNo { get; set; } = string.Empty;

        /// <summary>
        /// The enum is stored as its int value through MapType and defaults to
        /// ChargeRecordType.System.
        /// </summary>
        [Column(MapType = typeof(int), IsNullable = true)]
        public ChargeRecordType ChangeType { get; set; } = ChargeRecordType.System;

        [Column(DbType = "varchar(36)", IsNullable = true)]
        public string OperatorId { get; set; }
        [Column(DbType = "varchar(128)", IsNullable = true)]
        public string OperatorName { get; set; }
        /// <summary>
        /// PosCode holds the till code in up to 32 characters. The nullable PayType below is also
        /// stored as an int and stays null when no payment method is set.
        /// </summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("款台号")]
        public string PosCode { get; set; } = string.Empty;
        /// <summary>
        /// 收款方式
        /// </summary>
        [Column(MapType = typeof(int), IsNullable = true)]
        [Description("收款方式")]
        public PayType? PayType { get; set; }
    }
}
