/*
 * Maps the header of a purchase request-for-quotation to qwx_trd_rfqmain. It adds a delivery
 * target, applicant, status, deadlines, urgency and the generated purchase orders to the audited
 * trade header it extends. New instances start as order type XJ with normal urgency.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    [Table(Name = "qwx_trd_rfqmain")]
    public class TradeRfqMainEntity : BaseTradeMainWithAuditEntity, IAbsoluteRowNumberModel
    {
        [Column(DbType = "varchar(256)", IsNullable = true)]
        [Description("交付地址")]
        public string DeliveryAddress { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("交付仓库Id")]
        public string DeliveryWarehouseId { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("申请人Id")]
        public string ApplicantId { get; set; }

        /// <summary>
        /// Ignored by FreeSql, so the name is never saved or loaded and stays null unless code
        /// fills it from ApplicantId after a query.
        /// </summary>
        [Column(IsIgnore = true)]
        [Description("申请人")]
        public string ApplicantName { get; set; }

        [Column(MapType = typeof(int), IsNullable = true)]
        [Description("询价单状态")]
        public RfqStatus RfqStatus { get; set; }

        [Column(MapType = typeof(int), IsNullable = true)]
        [Description("订单类型")]
        public override OrderType OrderType { get; set; } = OrderType.XJ;

        /// <summary>
        /// Both defaults use the full current local time, not just the date. An object built at
        /// 10:30 gets a deadline seven days later at 10:30 and an expected delivery fourteen days
        /// later at 10:30.
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)]
        [Description("提交截止日期")]
        public DateTime SubmissionDeadline { get; set; } = DateTime.Now.AddDays(7);

        [Column(DbType = "datetime", IsNullable = true)]
        [Description("预期交付日期")]
        public DateTime ExpectedDeliveryDate { get; set; } = DateTime.Now.AddDays(14);

        [Column(MapType = typeof(int), IsNullable = true)]
        [Description("紧急程度")]
        public Urgency Urgency { get; set; } = Urgency.Normal;

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("预估最低总额")]
        public decimal TotalEstimatedAmt { get; set; }

        /// <summary>
        /// Several order numbers share one 64-character column, separated by commas, so the joined
        /// list must stay within that length.
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("生成的采购订单编号（多个用逗号分隔）")]
        public string GeneratedPoOrderNo { get; set; }

        [Column(DbType = "varchar(1024)", IsNullable = true)]
        [Description("订单备注")]
        public string Remark { get; set; }
    }
}
