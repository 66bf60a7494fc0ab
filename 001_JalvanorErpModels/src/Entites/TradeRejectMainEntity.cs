/*
 * Maps the purchase rejection header to qwx_trd_rejectmain on the same audited base as the
 * purchase header. It adds staff ids, payment totals, receiving status and links to related
 * orders, and OrderType defaults to OrderType.JS.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// Unlike TradePurchaseMainEntity, PurchaseOrderNo here is a plain property separate from the
    /// inherited OrderNo, so a rejection keeps both its own number and the purchase order it came
    /// from. The other link fields follow the same rule: "" means no such order exists, and null
    /// may mean the link is not yet set.
    /// </summary>
    [Table(Name = "qwx_trd_rejectmain")]
    public class TradeRejectMainEntity : BaseTradeMainWithAuditEntity // 这里继承的是采购单的基类
    {
        /// <summary>
        /// Stored with four decimal places; nothing in this class ties it to WaitPayAmt or
        /// PaymentAmt, so callers must keep the three amounts consistent.
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("合计金额")]
        public decimal TotalAmt { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("采购员Id")]
        public string PurchaserId { get; set; }

        /// <summary>
        /// Each Name property paired with an Id is marked IsIgnore, so only the ids are saved, and
        /// the names are null after a load until other code looks them up.
        /// </summary>
        [Column(DbType = "varchar(64)", IsIgnore = true, IsNullable = true)]
        [Description("采购员")]
        public string PurchaserName { get; set; }

        /// <summary>
        /// Holds at most 36 characters, while the purchaser and receiver id columns allow 64.
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("复核员Id")]
        public string RePsnId { get; set; }

        [Column(DbType = "varchar(64)", IsIgnore = true, IsNullable = true)]
        [Description("复核员")]
        public string RePsnName { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("收货员Id")]
        public string TakeoverId { get; set; }

        [Column(DbType = "varchar(64)", IsIgnore = true, IsNullable = true)]
        [Description("收货员")]
        public string TakeoverName { get; set; }

        /// <summary>
        /// MapType = typeof(string) matches the property type, so the id is stored as a plain
        /// varchar(36).
        /// </summary>
        [Column(DbType = "varchar(36)", MapType = typeof(string), IsNullable = true)]
        [Description("经手人Id")]
        public string HandlerId { get; set; }

        [Column(DbType = "varchar(64)", MapType = typeof(string), IsIgnore = true, IsNullable = true)]
        [Description("经手人")]
        public string HandlerName { get; set; }

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("待付款总额")]
        public decimal WaitPayAmt { get; set; }

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("已付款总额")]
        public decimal PaymentAmt { get; set; }

        // --------------------流程单据字段--------------------------
        [Column(DbType = "varchar(1024)", IsNullable = true)]
        [Description("订单备注")]
        public string Remark { get; set; }

        /// <summary>
        /// 收货状态
        /// </summary>
        [Column(MapType = typeof(int), StringLength = 32, IsNullable = true)]
        public TakeoverStatus TakeoverStatus { get; set; }

        /// <summary>
        /// 关联的采购单单据号
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("关联的采购单号")]
        public string PurchaseOrderNo { get; set; }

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
        public override OrderType OrderType { get; set; } = OrderType.JS;
    }
}
