/*
 * Maps one detail line of a purchase receipt to qwx_trd_buyinlist through FreeSql attributes,
 * inheriting BaseEntity and implementing ITradeGoodsBatchDetail. Each line links to its receipt
 * through OrderNo and holds the goods code, batch, dates, prices and several quantity counts.
 * Quantity is only an alias for QualifiedQuantity. The class sets defaults but does no arithmetic,
 * so totals and the relations between the quantities are left to the code that fills it.
 */
using FreeSql;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 采购单明细
    /// </summary>
    /// 
    [Description("采购入库单明细")]
    [Table(Name = "qwx_trd_buyinlist")]
    public class TradeBuyinListEntity : BaseEntity, ITradeGoodsBatchDetail

    {
        /// <summary>
        /// The column has no IsNullable, so the receipt number must be set before the line is
        /// saved.
        /// </summary>
        [Column(DbType = "varchar(36)")]
        [Description("单据编号")]
        public string OrderNo { get; set; }

        /// <summary>
        /// Starts as an empty string, not null, so the non-nullable column accepts a new line even
        /// before a goods code is set.
        /// </summary>
        [Column(DbType = "varchar(36)")]
        public string GoodCode { get; set; } = string.Empty;

        /// <summary>
        /// Has no initializer, so it stays null until it is set, even though the column is
        /// non-nullable.
        /// </summary>
        [Column(DbType = "varchar(36)")]
        [Description("批号")]
        public string BatchNo { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("购进/销售单位")]
        public string TradingUnit { get; set; } = string.Empty;

        /// <summary>
        /// False means the line is counted in whole trading units.
        /// </summary>
        [Column(IsNullable = true)]
        [Description("是否拆零")]
        public bool IsChaiLing { get; set; } = false;

        /// <summary>
        /// 兼容旧字段名Quantity（入库/合格数量）
        /// </summary>
        [Description("数量（入库/合格数量）")]
        public int Quantity { get => QualifiedQuantity; set => QualifiedQuantity = value; }

        /// <summary>
        /// Defaults to the local date at construction with the time at midnight; for example, a
        /// line built at 15:30 gets that day at 00:00.
        /// </summary>
        [Description("生产日期")]
        [Column(DbType = "datetime", IsNullable = true)]
        public DateTime MftDate { get; set; } = DateTime.Now.Date;

        [Description("有效期")]
        [Column(DbType = "datetime", IsNullable = true)]
        public DateTime UsefulDate { get; set; } = DateTime.Now.Date;

        /// <summary>
        /// Four decimal places are stored, so 12.34567 is saved with 4 decimals.
        /// </summary>
        [Description("单价")]
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal Price { get; set; } = 0;
        /// <summary>
        /// Not derived from Price and Quantity here; it stays 0 unless it is assigned.
        /// </summary>
        [Column(IsNullable = true)]
        [Description("合计金额")]
        public decimal TotalAmt { get; set; }

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("成本价格")]
        public decimal CostPrice { get; set; } = 0m;
        // ==================== 追溯/采购扩展字段 ====================
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("生产日期")]
        public string MftDateEx { get; set; }
        /// <summary>
        /// Text form of the expiry date, kept apart from UsefulDate with no link between them.
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("有效期")]
        public string UsefulDateEx { get; set; }
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("供应商Id")]
        public string SupplierId { get; set; }
        [Column(IsNullable = true)]
        [Description("行号")]
        public int Index { get; set; }
        [Column(IsNullable = true)]
        [Description("采购数量")]
        public int PurchaseQuantity { get; set; }
        [Column(IsNullable = true)]
        [Description("到货数量")]
        public int RecvQuantity { get; set; }
        /// <summary>
        /// Quantity reads and writes this property, so setting Quantity = 5 also makes this 5.
        /// </summary>
        [Column(IsNullable = true)]
        [Description("验收数量（合格数量）")]
        public int QualifiedQuantity { get; set; }
        [Column(IsNullable = true)]
        [Description("不合格数量")]
        public int UnQualifiedQuantity { get; set; }
        /// <summary>
        /// None of the quantity fields is checked against the others.
        /// </summary>
        [Column(IsNullable = true)]
        [Description("退出数量")]
        public int RtnoutQuantity { get; set; }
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
    }
}
