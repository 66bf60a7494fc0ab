/*
 * Keeps one running payable summary per supplier, with totals owed and paid, the remaining
 * balance, the last transaction and payment dates, the payment term and the credit limit. The
 * unique index uk_tenant_supplier_account over TenantId and SupplierId makes the database reject a
 * second summary row for the same supplier within one tenant.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 供货商往来账目实体
    /// </summary>
    [Description("供货商往来账目汇总")]
    [Table(Name = "qwx_supplier_account")]
    [Index("uk_tenant_supplier_account", "TenantId, SupplierId", true)]
    public class SupplierAccountEntity : BaseEntity
    {
        /// <summary>
        /// Overrides the base Id as a varchar(40) primary key and seeds it with Guid.NewGuid(), so
        /// each new instance has its own key before insert.
        /// </summary>
        [Column(DbType = "varchar(40)", IsPrimary = true, IsNullable = true)]
        [Description("主键ID")]
        public override Guid Id { get; set; } = Guid.NewGuid();

        [Column(DbType = "varchar(40)", IsNullable = true)]
        [Description("供货商ID")]
        public Guid SupplierId { get; set; }

        [Column(DbType = "varchar(20)", IsNullable = true)]
        [Description("供货商编码")]
        public string SupplierCode { get; set; } = string.Empty;

        [Column(DbType = "varchar(128)", IsNullable = true)]
        [Description("供货商名称")]
        public string SupplierName { get; set; } = string.Empty;

        /// <summary>
        /// The amounts are decimal(18,2), so they are stored to two decimal places.
        /// RemainingPayable is its own column and nothing in this class derives it, so it matches
        /// TotalPayable minus PaidAmount (for example 1000.00 - 400.00 = 600.00) only when the
        /// writer sets it that way.
        /// </summary>
        [Column(DbType = "decimal(18,2)", IsNullable = true)]
        [Description("应付总金额")]
        public decimal TotalPayable { get; set; }

        [Column(DbType = "decimal(18,2)", IsNullable = true)]
        [Description("已付金额")]
        public decimal PaidAmount { get; set; }

        [Column(DbType = "decimal(18,2)", IsNullable = true)]
        [Description("剩余应付金额")]
        public decimal RemainingPayable { get; set; }

        [Column(DbType = "datetime", IsNullable = true)]
        [Description("最后交易日期")]
        public DateTime? LastTransactionDate { get; set; }

        [Column(DbType = "datetime", IsNullable = true)]
        [Description("最后付款日期")]
        public DateTime? LastPaymentDate { get; set; }

        [Column(DbType = "int", IsNullable = true)]
        [Description("账期天数")]
        public int PaymentTermDays { get; set; }

        [Column(DbType = "decimal(18,2)", IsNullable = true)]
        [Description("信用额度")]
        public decimal CreditLimit { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("联系人")]
        public string ContactPerson { get; set; } = string.Empty;

        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("联系电话")]
        public string ContactPhone { get; set; } = string.Empty;

        [Column(DbType = "varchar(512)", IsNullable = true)]
        [Description("备注")]
        public string Remark { get; set; } = string.Empty;

        [Column(DbType = "tinyint", IsNullable = true)]
        [Description("状态")]
        public byte Status { get; set; }

        /// <summary>
        /// IsIgnore keeps RowNumber out of the table, so it is neither saved nor loaded and holds
        /// only what code assigns in memory.
        /// </summary>
        [Column(IsIgnore = true, IsNullable = true)]
        public long RowNumber { get; set; }
    }
}
