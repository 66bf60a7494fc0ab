/*
 * Header data for a reject order, built on the shared audited trade-header base. It carries the
 * total and paid or unpaid amounts, the people involved, the linked purchase, takeover, buy-in and
 * return order numbers, and the order that the data was extracted from. Each person appears as a
 * pair: an Id that FreeSql maps, and a display name marked Column(IsIgnore = true), so FreeSql
 * neither reads nor writes the name and the caller must fill it in separately. OrderType overrides
 * the base property so that a new instance starts as OrderType.JS.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// DisableSyncStructure = true stops FreeSql from creating or altering a table for this class
    /// during structure sync, so it can serve as a query or transfer shape without owning a table.
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class RejectMainDto : BaseTradeMainWithAuditDto
    {
        /// <summary>
        /// 合计金额
        /// </summary>
        [Description("合计金额")]
        public decimal TotalAmt { get; set; }

        /// <summary>
        /// 采购员Id
        /// </summary>
        [Description("采购员Id")]
        public string PurchaserId { get; set; }

        /// <summary>
        /// 采购员
        /// </summary>
        [Description("采购员")]
        [Column(IsIgnore = true)]
        public string PurchaserName { get; set; }

        /// <summary>
        /// 复核员Id
        /// </summary>
        [Description("复核员Id")]
        public string RePsnId { get; set; }

        /// <summary>
        /// 复核员
        /// </summary>
        [Description("复核员")]
        [Column(IsIgnore = true)]
        public string RePsnName { get; set; }

        /// <summary>
        /// 收货员Id
        /// </summary>
        [Description("收货员Id")]
        public string TakeoverId { get; set; }

        /// <summary>
        /// 收货员
        /// </summary>
        [Description("收货员")]
        [Column(IsIgnore = true)]
        public string TakeoverName { get; set; }

        /// <summary>
        /// 经手人Id
        /// </summary>
        [Description("经手人Id")]
        public string HandlerId { get; set; }

        /// <summary>
        /// 经手人
        /// </summary>
        [Description("经手人")]
        [Column(IsIgnore = true)]
        public string HandlerName { get; set; }

        /// <summary>
        /// 待付款总额
        /// </summary>
        [Description("待付款总额")]
        public decimal WaitPayAmt { get; set; }

        /// <summary>
        /// 已付款总额
        /// </summary>
        [Description("已付款总额")]
        public decimal PaymentAmt { get; set; }

        /// <summary>
        /// 订单备注
        /// </summary>
        [Description("订单备注")]
        public string Remark { get; set; }

        /// <summary>
        /// Unlike the properties around it, this one has no Description attribute and no
        /// initializer, so a new instance holds the enum's zero value until it is set.
        /// </summary>
        public TakeoverStatus TakeoverStatus { get; set; }

        /// <summary>
        /// 关联的采购单号
        /// </summary>
        [Description("关联的采购单号")]
        public string PurchaseOrderNo { get; set; }
        /// <summary>
        /// 关联的收货/验收单号
        /// </summary>
        [Description("关联的收货/验收单号")]
        public string TakeoverOrderNo { get; set; }
        /// <summary>
        /// 关联的入库单号
        /// </summary>
        [Description("关联的入库单号")]
        public string BuyinOrderNo { get; set; }
        /// <summary>
        /// 关联的退货/验收单号
        /// </summary>
        [Description("关联的退货/验收单号")]
        public string RtnoutOrderNo { get; set; }

        /// <summary>
        /// 订单类型
        /// </summary>
        [Description("订单类型")]
        public override Common.Enums.OrderType OrderType { get; set; } = Common.Enums.OrderType.JS;
        /// <summary>
        /// 执行提取动作的单据编号
        /// </summary>
        [Description("执行提取动作的单据编号")]
        public string ExtractSourceOrder { get; set; }
    }
}
