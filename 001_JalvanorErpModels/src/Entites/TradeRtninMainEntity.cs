/*
 * Maps the header of a return-in document to qwx_trd_rtninmain. It extends the sale header with
 * invoice and archive numbers, client, operator, salesperson, inspector, audit state and remark.
 * New instances default to order type TR.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    [Table(Name = "qwx_trd_rtninmain")]
    public class TradeRtninMainEntity : TradeSaleMainEntity
    {
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("发票号")]
        public string InvoiceNo { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("票据归档号")]
        public string BillFileNo { get; set; }

        /// <summary>
        /// Stores the client Id (up to 40 characters) and the client name as its own column, so the
        /// name is saved as written rather than looked up.
        /// </summary>
        [Column(DbType = "varchar(40)", IsNullable = true)]
        [Description("客户ID")]
        public string ClientID { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("客户")]
        public string ClientName { get; set; }

        /// <summary>
        /// Operator and salesperson codes are limited to 11 characters, and their names to 32.
        /// </summary>
        [Column(DbType = "varchar(11)", IsNullable = true)]
        [Description("操作员编码")]
        public string OperCode { get; set; }

        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("操作员姓名")]
        public string OperName { get; set; }

        /// <summary>
        /// Has no initializer, so it holds DateTime.MinValue until assigned.
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)]
        [Description("操作时间")]
        public DateTime OperTime { get; set; }

        [Column(DbType = "varchar(11)", IsNullable = true)]
        [Description("销售员编码")]
        public string SalerCode { get; set; }

        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("销售员姓名")]
        public string SalerName { get; set; }

        [Column(DbType = "varchar(40)", IsNullable = true)]
        [Description("检验员ID")]
        public string InspectorID { get; set; }

        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("检验员")]
        public string InspectorName { get; set; }

        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("审核状态")]
        public int ChkState { get; set; }

        [Column(DbType = "varchar(256)", IsNullable = true)]
        [Description("备注")]
        public string Remark { get; set; }

        /// <summary>
        /// Overrides the inherited order type so a new return-in header starts as TR rather than
        /// whatever the base declares.
        /// </summary>
        [Column(MapType = typeof(int), IsNullable = true)]
        [Description("订单类型")]
        public override OrderType OrderType { get; set; } = OrderType.TR;
    }
}
