/*
 * Records one payment made against a sale, with its type, amount, time, operator and gateway
 * identifiers. Unlike the other entities it has no base class and defines its own key, and it
 * refers to a sale only through the SaleNo text, the name TradeSaleMainEntity gives its order
 * number.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 销售单支付记录
    /// </summary>
    [Table(Name = "qwx_trd_salepay")]
    public class TradeSaleMainPaymentEntity
    {
        /// <summary>
        /// Primary key held as a Guid in .NET but stored as a string of up to 40 characters; each
        /// new instance gets a fresh Guid, so callers need not assign one.
        /// </summary>
        [Column(MapType = typeof(string), StringLength = 40, IsPrimary = true)]
        public Guid ID { get; set; } = Guid.NewGuid();

        [Column(DbType = "varchar(20)", IsNullable = true)]
        [Description("销售单号")]
        public string SaleNo { get; set; }

        [Column(MapType = typeof(int), IsNullable = true)]
        [Description("支付类型")]
        public PayType PayType { get; set; }

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("支付金额")]
        public decimal PayAmt { get; set; }

        [Column(DbType = "datetime", IsNullable = true)]
        [Description("支付时间")]
        public DateTime PayTime { get; set; }

        [Column(DbType = "varchar(11)", IsNullable = true)]
        [Description("操作员编码")]
        public string OperCode { get; set; }

        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("操作员姓名")]
        public string OperName { get; set; }

        [Column(DbType = "varchar(128)", IsNullable = true)]
        [Description("备注")]
        public string Remark { get; set; }

        [Column(DbType = "varchar(16)", IsNullable = true)]
        [Description("支付渠道")]
        public string PayChannel { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("第三方交易流水号")]
        public string GatewayTransactionId { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("第三方订单号")]
        public string GatewayOrderNo { get; set; }
    }
}
