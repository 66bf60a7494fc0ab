/*
 * Holds the header of a TC-type order and derives from BaseTradeMainWithAuditDto. It carries staff
 * references, the return reason, payable totals, invoice data and the numbers of the linked
 * purchase, takeover and buy-in orders.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos.Base;
using System.ComponentModel;
using FreeSql.DataAnnotations;

namespace Jalvanor.Erp.Models.Dtos
{
    [Table(DisableSyncStructure = true)]
    public class RtnoutMainDto : BaseTradeMainWithAuditDto
    {
        /// <summary>
        /// Overrides the inherited order type so that a new header starts as TC.
        /// </summary>
        [Description("订单类型")] public override OrderType OrderType { get; set; } = OrderType.TC;
        [Description("合计金额")] public decimal TotalAmt { get; set; }
        /// <summary>
        /// Each staff role is stored as an Id column. Its Name partner is ignored by FreeSql and
        /// must be filled after loading, and the five pairs below work the same way.
        /// </summary>
        [Description("退货操作员Id")] public string RtnOperatorId { get; set; }
        [Description("退货操作员")][Column(IsIgnore = true)] public string RtnOperatorName { get; set; }
        [Description("采购员Id")] public string PurchaserId { get; set; }
        [Description("采购员")][Column(IsIgnore = true)] public string PurchaserName { get; set; }
        [Description("收货员Id")] public string TakeoverId { get; set; }
        [Description("收货员")][Column(IsIgnore = true)] public string TakeoverName { get; set; }
        [Description("原库管员Id")] public string StoreManagerId { get; set; }
        [Description("原库管员")][Column(IsIgnore = true)] public string StoreManagerName { get; set; }
        [Description("经手人Id")] public string HandlerId { get; set; }
        [Description("经手人")][Column(IsIgnore = true)] public string HandlerName { get; set; }
        [Description("复核人Id")] public string RePsnId { get; set; }
        [Description("复核人")][Column(IsIgnore = true)] public string RePsnName { get; set; }
        [Description("退货原因")] public string ReturnRsn { get; set; }
        /// <summary>
        /// These three amounts are independent; nothing here keeps WaitPayAmt equal to DueAmt minus
        /// PaymentAmt.
        /// </summary>
        [Description("应付款总额")] public decimal DueAmt { get; set; }
        [Description("待付款总额")] public decimal WaitPayAmt { get; set; }
        [Description("已付款总额")] public decimal PaymentAmt { get; set; }
        [Description("发票号")] public string InvoiceNo { get; set; }
        [Description("票据归档号")] public string BillFileNo { get; set; }
        [Description("订单备注")] public string Remark { get; set; }
        [Description("关联的采购单号")] public string PurchaseOrderNo { get; set; }
        [Description("关联的收货/验收单号")] public string TakeoverOrderNo { get; set; }
        [Description("关联的入库单号")] public string BuyinOrderNo { get; set; }
        /// <summary>
        /// Reads and writes the inherited OrderNo, so both names always hold the same value;
        /// because the setter is private, outside code changes it only through OrderNo.
        /// </summary>
        [Description("关联的退货/验收单号")] public string RtnoutOrderNo { get => OrderNo; private set => OrderNo = value; }
        [Description("执行提取动作的单据编号")] public string ExtractSourceOrder { get; set; }
    }
}
