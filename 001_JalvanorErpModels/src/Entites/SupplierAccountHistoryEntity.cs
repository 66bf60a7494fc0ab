/*
 * Maps one line of a supplier's account history onto the FreeSql table
 * qwx_supplier_account_history: when and what kind of transaction happened, which document it
 * belongs to, the amounts, how it was paid, and its settlement and audit state. The class only
 * carries data and computes nothing, so RemainingAmount and the *Name display texts hold whatever
 * the caller stored. Both non-unique indexes lead with TenantId. One continues with SupplierId and
 * TransactionDate to serve a supplier's timeline, and the other continues with OrderNo to serve
 * document lookups.
 */
using Jalvanor.Erp.Models.Entites.Base;
using FreeSql.DataAnnotations;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 供货商历史往来表
    /// webapi 项目 : SupplierAccountHistoryService 类
    /// </summary>
    [FreeSql.DataAnnotations.Table(Name = "qwx_supplier_account_history")]
    [Description("供货商往来账目历史记录")]
    [Index("idx_tenant_supplier_date", "TenantId, SupplierId, TransactionDate", false)]
    [Index("idx_tenant_order", "TenantId, OrderNo", false)]
    public class SupplierAccountHistoryEntity: BaseEntity
    {
        #region 基本信息

        /// <summary>
        /// Overrides the base Id and stores the Guid as varchar(40) text. The initializer gives
        /// every new instance a fresh Guid, so an insert gets a key even when the caller sets none.
        /// </summary>
        [Column(IsPrimary = true, IsNullable = true, DbType = "varchar(40)")]
        [Description("主键ID")]
        public override Guid Id { get; set; } = Guid.NewGuid();

        [Column(IsNullable = true, DbType = "varchar(40)")]
        [Description("供货商ID")]
        public Guid SupplierId { get; set; }

        [Column(IsNullable = true, DbType = "varchar(20)")]
        [Description("供货商编码")]
        public string SupplierCode { get; set; } = string.Empty;

        [Column(IsNullable = true, DbType = "varchar(128)")]
        [Description("供货商名称")]
        public string SupplierName { get; set; } = string.Empty;


        /// <summary>
        /// Defaults to DateTime.Now, the local clock at the moment the object is constructed, not
        /// when the row is saved.
        /// </summary>
        [Column(IsNullable = true, DbType = "datetime")]
        [Description("交易日期")]
        public DateTime TransactionDate { get; set; } = DateTime.Now;

        [Column(IsNullable = true, DbType = "tinyint")]
        [Description("交易类型")]
        public byte TransactionType { get; set; }

        [Column(IsNullable = true, DbType = "varchar(32)")]
        [Description("交易类型名称")]
        public string TransactionTypeName { get; set; } = string.Empty;

        /// <summary>
        /// Null when no document is linked. OrderNo below is a separate text column and is not
        /// derived from this Id.
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(40)")]
        [Description("关联单据ID")]
        public Guid? RelatedOrderId { get; set; }

        [Column(IsNullable = true, DbType = "varchar(32)")]
        [Description("单据编号")]
        public string OrderNo { get; set; } = string.Empty;

        /// <summary>
        /// decimal(18,2) allows 16 digits before the point and 2 after, so an amount of 1234.5 is
        /// stored as 1234.50.
        /// </summary>
        [Column(IsNullable = true, DbType = "decimal(18,2)")]
        [Description("交易金额")]
        public decimal Amount { get; set; }

        [Column(IsNullable = true, DbType = "decimal(18,2)")]
        [Description("付款金额")]
        public decimal PaymentAmount { get; set; }

        /// <summary>
        /// Stored as given. Nothing here recomputes it from Amount and PaymentAmount.
        /// </summary>
        [Column(IsNullable = true, DbType = "decimal(18,2)")]
        [Description("本次交易后余额")]
        public decimal RemainingAmount { get; set; }

        [Column(IsNullable = true, DbType = "tinyint")]
        [Description("付款方式")]
        public byte? PaymentMethod { get; set; }

        [Column(IsNullable = true, DbType = "varchar(32)")]
        [Description("付款方式名称")]
        public string PaymentMethodName { get; set; } = string.Empty;

        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("付款账户")]
        public string PaymentAccount { get; set; } = string.Empty;

        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("收款账户")]
        public string ReceiveAccount { get; set; } = string.Empty;

        [Column(IsNullable = true, DbType = "varchar(32)")]
        [Description("业务员")]
        public string Salesperson { get; set; } = string.Empty;

        [Column(IsNullable = true, DbType = "varchar(32)")]
        [Description("操作员")]
        public string Operator { get; set; } = string.Empty;

        [Column(IsNullable = true, DbType = "tinyint")]
        [Description("结算状态")]
        public byte SettlementStatus { get; set; }

        [Column(IsNullable = true, DbType = "datetime")]
        [Description("预计结算日期")]
        public DateTime? ExpectedSettlementDate { get; set; }

        [Column(IsNullable = true, DbType = "datetime")]
        [Description("实际结算日期")]
        public DateTime? ActualSettlementDate { get; set; }

        [Column(IsNullable = true, DbType = "varchar(512)")]
        [Description("备注")]
        public string Remark { get; set; } = string.Empty;

        [Column(IsNullable = true, DbType = "datetime")]
        [Description("审核日期")]
        public DateTime? AuditDate { get; set; }

        [Column(IsNullable = true, DbType = "varchar(32)")]
        [Description("审核人")]
        public string Auditor { get; set; } = string.Empty;

        [Column(IsNullable = true, DbType = "tinyint")]
        [Description("是否已审核")]
        public bool IsAudited { get; set; }

        /// <summary>
        /// IsIgnore keeps this property out of the table, so it is never saved or loaded and stays
        /// 0 unless set in memory.
        /// </summary>
        [Column(IsNullable = true, IsIgnore = true)]
        public long RowNumber { get; set; } = 0; // 添加行号
        #endregion

    }
}
