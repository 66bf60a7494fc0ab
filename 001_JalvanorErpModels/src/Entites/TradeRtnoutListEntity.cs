/*
 * Maps one line of a return-out document to qwx_trd_rtnoutlist. Each line records the returned
 * goods batch, prices, the purchase, arrival and inspection quantities, and the inbound line it
 * came from. Quantity is an alias of RtnoutQuantity. Goods name, factory and spec are held only in
 * memory.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Interfaces;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    [Description("退货出库单明细"), Table(Name = "qwx_trd_rtnoutlist")]
    public class TradeRtnoutListEntity : Base.BaseEntity, ITradeGoodsBatchDetail
    {
        [Column(DbType = "varchar(36)")]
        [Description("单据编号")]
        public string OrderNo { get; set; }

        [Column(DbType = "varchar(36)")]
        [Description("批号")]
        public string BatchNo { get; set; }

        [Column(DbType = "varchar(36)")]
        public string GoodCode { get; set; } = string.Empty;

        [Column(IsNullable = true)]
        [Description("是否拆零")]
        public bool IsChaiLing { get; set; }

        /// <summary>
        /// Has no field of its own: it reads and writes RtnoutQuantity, so setting Quantity to 3
        /// makes RtnoutQuantity 3.
        /// </summary>
        [Description("数量（退出数量）")]
        public int Quantity { get => RtnoutQuantity; set => RtnoutQuantity = value; }

        [Description("单价"), Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal Price { get; set; }

        [Column(IsNullable = true)]
        [Description("合计金额")]
        public decimal TotalAmt { get; set; }

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("成本价格")]
        public decimal CostPrice { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("购进/销售单位")]
        public string TradingUnit { get; set; } = string.Empty;

        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("生产日期")]
        public string MftDateEx { get; set; }

        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("有效期")]
        public string UsefulDateEx { get; set; }

        /// <summary>
        /// Both dates default to today's date, with no time part, when the object is built.
        /// </summary>
        [Description("生产日期"), Column(DbType = "datetime", IsNullable = true)]
        public DateTime MftDate { get; set; } = DateTime.Now.Date;

        [Description("有效期"), Column(DbType = "datetime", IsNullable = true)]
        public DateTime UsefulDate { get; set; } = DateTime.Now.Date;

        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("供应商Id")]
        public string SupplierId { get; set; }

        [Column(IsNullable = true)]
        [Description("行号")]
        public int Index { get; set; }

        /// <summary>
        /// The purchase, arrival, qualified, unqualified and returned counts are independent
        /// columns, and nothing here keeps them consistent with each other.
        /// </summary>
        [Description("采购数量")]
        [Column(IsNullable = true)]
        public int PurchaseQuantity { get; set; }

        [Description("到货数量")]
        [Column(IsNullable = true)]
        public int RecvQuantity { get; set; }

        [Description("验收数量（合格数量）")]
        [Column(IsNullable = true)]
        public int QualifiedQuantity { get; set; }

        [Description("不合格数量")]
        [Column(IsNullable = true)]
        public int UnQualifiedQuantity { get; set; }

        [Description("退出数量")]
        [Column(IsNullable = true)]
        public int RtnoutQuantity { get; set; }

        /// <summary>
        /// These five text columns carry no description. Each is nullable and holds up to 64
        /// characters.
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string PackCase { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string FaceCase { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string QltyCase { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string VerifyRst { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string UnqlfRsn { get; set; }

        /// <summary>
        /// Holds the Id of the inbound detail row this line returns, as text of up to 36
        /// characters. It is nullable, so a line may exist without that link.
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("源入库单明细Id")]
        public string SourceBuyinListId { get; set; }

        /// <summary>
        /// GoodName, Factory and Spec are ignored by FreeSql: they are never saved and stay empty
        /// after a load until code sets them.
        /// </summary>
        [Column(IsIgnore = true)]
        public string GoodName { get; set; } = string.Empty;

        [Column(IsIgnore = true)]
        public string Factory { get; set; } = string.Empty;

        [Column(IsIgnore = true)]
        public string Spec { get; set; } = string.Empty;
    }
}
