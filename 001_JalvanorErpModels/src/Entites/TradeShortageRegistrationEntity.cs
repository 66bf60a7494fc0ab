/*
 * Maps a stock-request registration: what goods were asked for, by whom, how many and how
 * urgently, plus the purchase, arrival and audit steps that follow. Each step is kept as its own
 * nullable date or text field with no transitions stored, so setting IsAudited, AuditDate and
 * Auditor together, or PurchaseDate with PurchaseOrderNo, is left to the code that updates the
 * row.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 要货登记表
    /// </summary>
    [Description("要货登记")]
    [Table(Name = "qwx_trd_shortage_registration")]
    public class TradeShortageRegistrationEntity : BaseEntity
    {
        /// <summary>
        /// Overrides the base key so it is stored as varchar(40) and a new registration gets a
        /// fresh Guid.
        /// </summary>
        [Column(DbType = "varchar(40)", IsPrimary = true)]
        [Description("主键ID")]
        public override Guid Id { get; set; } = Guid.NewGuid();

        [Column(MapType = typeof(int), IsNullable = true)]
        public OrderType OrderType { get; set; } = OrderType.QHDJ;

        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("单据编号")]
        public string OrderNo { get; set; } = string.Empty;

        /// <summary>
        /// The goods fields are virtual and stored as text copies on the row, so a derived type can
        /// override them.
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        public virtual string GoodCode { get; set; }

        [Column(DbType = "varchar(128)", IsNullable = true)]
        [Description("商品名称")]
        public virtual string GoodName { get; set; }

        [Column(DbType = "varchar(128)", IsNullable = true)]
        [Description("生产厂家")]
        public virtual string Factory { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public virtual string Brand { get; set; }

        [Column(DbType = "varchar(128)", IsNullable = true)]
        [Description("规格")]
        public virtual string Spec { get; set; }

        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("要货人")]
        public string Requester { get; set; } = string.Empty;

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("联系方式")]
        public string RequesterContact { get; set; } = string.Empty;

        /// <summary>
        /// Held as a string defaulting to "0" while the column is decimal(18,3), so any value
        /// written must be text the database can read as a number with at most three decimals.
        /// </summary>
        [Column(DbType = "decimal(18,3)", IsNullable = true)]
        [Description("要货数量")]
        public string RequestQuantity { get; set; } = "0";

        [Column(DbType = "datetime", IsNullable = true)]
        [Description("预计到货时间")]
        public DateTime? ExpectedArrivalDate { get; set; }

        [Column(DbType = "datetime", IsNullable = true)]
        [Description("采购时间")]
        public DateTime? PurchaseDate { get; set; }

        [Column(DbType = "datetime", IsNullable = true)]
        [Description("到货时间")]
        public DateTime? ArrivalDate { get; set; }

        [Column(DbType = "tinyint", IsNullable = true)]
        [Description("是否已审核")]
        public bool IsAudited { get; set; }

        /// <summary>
        /// Defaults to the full local date and time of construction, unlike the sale line dates,
        /// which are cut to midnight.
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)]
        [Description("登记时间")]
        public DateTime RegistrationDate { get; set; } = DateTime.Now;

        [Column(DbType = "varchar(40)", IsNullable = true)]
        [Description("登记人Id")]
        public string RegisterId { get; set; } = string.Empty;

        /// <summary>
        /// Ignored by the mapper; only RegisterId is saved.
        /// </summary>
        [Column(IsIgnore = true)]
        public string RegisterName { get; set; } = string.Empty;

        [Column(DbType = "varchar(16)", IsNullable = true)]
        [Description("处理状态")]
        public string ProcessStatus { get; set; } = "";

        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("采购单号")]
        public string PurchaseOrderNo { get; set; } = string.Empty;

        /// <summary>
        /// A nullable Guid kept in a varchar(40) column as text.
        /// </summary>
        [Column(DbType = "varchar(40)", IsNullable = true)]
        [Description("供货商ID")]
        public Guid? SupplierId { get; set; } = Guid.Empty;

        [Column(DbType = "tinyint", IsNullable = true)]
        [Description("紧急程度")]
        public byte UrgencyLevel { get; set; } = 1;

        [Column(DbType = "varchar(512)", IsNullable = true)]
        [Description("备注")]
        public string Remark { get; set; } = string.Empty;

        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("审核人")]
        public string Auditor { get; set; } = string.Empty;

        /// <summary>
        /// Nullable, yet a new instance starts at DateTime.MinValue rather than null.
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)]
        [Description("审核时间")]
        public DateTime? AuditDate { get; set; } = DateTime.MinValue;
    }
}
