/*
 * Maps the purchase order header to qwx_trd_purchasemain on top of BaseTradeMainWithAuditEntity.
 * It adds the total amount, the purchaser, a remark, the numbers of the linked receiving, stock-in
 * and return orders, and the order that extracted it. OrderType is overridden to default to
 * OrderType.CG. PurchaseOrderNo reads and writes the inherited OrderNo, so a purchase order's link
 * to itself is its own number.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// PurchaseOrderNo has a Column attribute and no IsIgnore, so it maps to its own column and
    /// each saved row holds its order number twice; its setter is private, so other code changes it
    /// only through OrderNo.
    /// </summary>
    [Table(Name = "qwx_trd_purchasemain")]
    public class TradePurchaseMainEntity : BaseTradeMainWithAuditEntity, IAbsoluteRowNumberModel
    {
        /// <summary>
        /// Stored with four decimal places; nothing here sums it from the purchase lines.
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("合计金额")]
        public decimal TotalAmt { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("采购员Id")]
        public string PurchaserId { get; set; }

        /// <summary>
        /// IsIgnore keeps this out of the table, so it is null after a load until other code fills
        /// it from PurchaserId.
        /// </summary>
        [Column(DbType = "varchar(64)", IsIgnore = true, IsNullable = true)]
        [Description("采购员")]
        public string PurchaserName { get; set; }

        // --------------------流程单据字段--------------------------
        [Column(DbType = "varchar(1024)", IsNullable = true)]
        [Description("订单备注")]
        public string Remark { get; set; }

        /// <summary>
        /// 关联的采购单单据号
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("关联的采购单号")]
        public string PurchaseOrderNo { get => OrderNo; private set => OrderNo = value; }

        /// <summary>
        /// 关联的收货/验收单据号：值不为null表示存在收货/验收单；值为 "" 表示不存在收货/验收单；值为null可能是初始值
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("关联的收货/验收单号")]
        public string TakeoverOrderNo { get; set; }

        /// <summary>
        /// 关联的入库单据号：值不为null表示存在入库单；值为 "" 表示不存在入库单；值为null可能是初始值
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("关联的入库单号")]
        public string BuyinOrderNo { get; set; }

        /// <summary>
        /// 关联的退货/验收单据号：值不为null表示存在退货/验收单；值为 "" 表示不存在退货/验收单；值为null可能是初始值
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("关联的退货/验收单号")]
        public string RtnoutOrderNo { get; set; }

        /// <summary>
        /// 执行提取动作的单据编号
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("执行提取动作的单据编号")]
        public string ExtractSourceOrder { get; set; }

        /// <summary>
        /// 订单类型
        /// </summary>
        [Description("订单类型"), Column(MapType = typeof(int), IsNullable = true)]
        public override OrderType OrderType { get; set; } = OrderType.CG;
    }
}
