/*
 * Maps the header of a return-out document to qwx_trd_rtnoutmain. It extends the audited trade
 * header with totals, payment amounts, invoice data, the people involved and the numbers of
 * related purchase, takeover and inbound documents. People are stored by Id only, and each
 * matching name property is held in memory and filled separately. New instances default to order
 * type TC.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    [Table(Name = "qwx_trd_rtnoutmain")]
    public class TradeRtnoutMainEntity : BaseTradeMainWithAuditEntity, IAttachmentContainer, IAbsoluteRowNumberModel
        , IOrderAuditLog
    {
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("合计金额")]
        public decimal TotalAmt { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("退货操作员Id")]
        public string RtnOperatorId { get; set; }

        /// <summary>
        /// IsIgnore keeps this and every other Name property here out of the table. Their DbType
        /// therefore has no effect, and they are null after a load until set.
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true, IsIgnore = true)]
        [Description("退货操作员")]
        public string RtnOperatorName { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("采购员Id")]
        public string PurchaserId { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true, IsIgnore = true)]
        [Description("采购员")]
        public string PurchaserName { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("收货员Id")]
        public string TakeoverId { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true, IsIgnore = true)]
        [Description("收货员")]
        public string TakeoverName { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("原库管员Id")]
        public string StoreManagerId { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true, IsIgnore = true)]
        [Description("原库管员")]
        public string StoreManagerName { get; set; }

        /// <summary>
        /// Unlike the other person Ids, this one is limited to 36 characters.
        /// </summary>
        [Column(DbType = "varchar(36)", MapType = typeof(string), IsNullable = true)]
        [Description("经手人Id")]
        public string HandlerId { get; set; }

        [Column(DbType = "varchar(64)", MapType = typeof(string), IsNullable = true, IsIgnore = true)]
        [Description("经手人")]
        public string HandlerName { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("复核人Id")]
        public string RePsnId { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true, IsIgnore = true)]
        [Description("复核人")]
        public string RePsnName { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("退货原因")]
        public string ReturnRsn { get; set; }

        /// <summary>
        /// Due, waiting and paid amounts are separate columns. No code here derives one from the
        /// others, so callers must keep them in step.
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("应付款总额")]
        public decimal DueAmt { get; set; }

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("待付款总额")]
        public decimal WaitPayAmt { get; set; }

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("已付款总额")]
        public decimal PaymentAmt { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("发票号")]
        public string InvoiceNo { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("票据归档号")]
        public string BillFileNo { get; set; }

        [Column(DbType = "varchar(1024)", IsNullable = true)]
        [Description("订单备注")]
        public string Remark { get; set; }

        /// <summary>
        /// Related documents are linked only by order-number strings, with no key constraint in
        /// these attributes, and each may be null.
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("关联的采购单号")]
        public string PurchaseOrderNo { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("关联的收货/验收单号")]
        public string TakeoverOrderNo { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("关联的入库单号")]
        public string BuyinOrderNo { get; set; }

        /// <summary>
        /// Alias for the inherited OrderNo: reading returns it and the private setter writes it.
        /// Outside this class, the value changes only by setting OrderNo.
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("关联的退货/验收单号")]
        public string RtnoutOrderNo { get => OrderNo; private set => OrderNo = value; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("执行提取动作的单据编号")]
        public string ExtractSourceOrder { get; set; }

        /// <summary>
        /// Overrides the inherited order type so a new return-out header starts as TC.
        /// </summary>
        [Column(MapType = typeof(int), IsNullable = true)]
        [Description("订单类型")]
        public override OrderType OrderType { get; set; } = OrderType.TC;
    }
}
