/*
 * FreeSql entity for qwx_purchase_agreement: one agreed purchase price between a supplier and a
 * good. The index on TenantId, SupplierId and GoodCode is declared non-unique, so several rows may
 * share that triple. Id is overridden to be the primary key stored as varchar(40). RowNumber,
 * IsActive and LastBuyinPrice are IsIgnore members, so they are never written to or read from the
 * table. IsActive is true when Status is 1 and today's date, taken at midnight, lies between
 * StartDate and EndDate inclusive. A StartDate of today at 09:00 therefore reads as inactive until
 * the next day, because midnight is earlier than 09:00. An EndDate of today at noon still counts
 * as active today, because midnight is not after noon.
 */
using System;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 采购协议价实体（商品×供应商协议）
    /// </summary>
    [Description("采购协议价")]
    [Table(Name = "qwx_purchase_agreement")]
    [Index("idx_tenant_supplier_good", "TenantId, SupplierId, GoodCode", false)]
    public class PurchaseAgreementEntity : BaseEntity
    {
        /// <summary>
        /// 主键ID（覆盖基类）
        /// </summary>
        [Description("主键ID")]
        [Column(IsPrimary = true, DbType = "varchar(40)", IsNullable = true)]
        public override Guid Id { get; set; }

        /// <summary>
        /// 供货商ID
        /// </summary>
        [Description("供货商ID")]
        [Column(DbType = "varchar(40)", IsNullable = true)]
        public string SupplierId { get; set; }

        /// <summary>
        /// 供货商名称
        /// </summary>
        [Description("供货商名称")]
        [Column(DbType = "varchar(128)", IsNullable = true)]
        public string SupplierName { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        [Description("商品编码")]
        [Column(DbType = "varchar(20)", IsNullable = true)]
        public string GoodCode { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        [Description("商品名称")]
        [Column(DbType = "varchar(128)", IsNullable = true)]
        public string GoodName { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        [Description("规格")]
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string Spec { get; set; }

        /// <summary>
        /// 生产厂家
        /// </summary>
        [Description("生产厂家")]
        [Column(DbType = "varchar(128)", IsNullable = true)]
        public string Manufacturer { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        [Description("单位")]
        [Column(DbType = "varchar(20)", IsNullable = true)]
        public string Unit { get; set; }

        /// <summary>
        /// 协议单价
        /// </summary>
        [Description("协议单价")]
        [Column(DbType = "decimal(12,4)", IsNullable = true)]
        public decimal AgreedPrice { get; set; }

        /// <summary>
        /// 最低采购量
        /// </summary>
        [Description("最低采购量")]
        [Column(DbType = "decimal(12,4)", IsNullable = true)]
        public decimal MinQuantity { get; set; }

        /// <summary>
        /// 协议开始日期
        /// </summary>
        [Description("协议开始日期")]
        [Column(DbType = "datetime", IsNullable = true)]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// 协议结束日期
        /// </summary>
        [Description("协议结束日期")]
        [Column(DbType = "datetime", IsNullable = true)]
        public DateTime EndDate { get; set; }

        /// <summary>
        /// 状态（1=生效）
        /// </summary>
        [Description("状态")]
        [Column(DbType = "tinyint", IsNullable = true)]
        public byte Status { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [Description("备注")]
        [Column(DbType = "varchar(512)", IsNullable = true)]
        public string Remark { get; set; }

        /// <summary>
        /// 合同编号（保留字段）
        /// </summary>
        [Description("合同编号")]
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string ContractNo { get; set; }

        /// <summary>行号（用于分页）</summary>
        [Column(IsIgnore = true, IsNullable = true)]
        public long RowNumber { get; set; }

        /// <summary>是否在有效期内（服务端计算，不持久化）</summary>
        [Column(IsIgnore = true)]
        public bool IsActive => Status == 1 && DateTime.Now.Date >= StartDate && DateTime.Now.Date <= EndDate;
        /// <summary>
        /// Ignored by the mapping like RowNumber, so FreeSql neither stores nor loads it. It stays
        /// 0 unless the calling code assigns a value after the row is read.
        /// </summary>
        [Column(IsIgnore = true, IsNullable = true)]
        public decimal LastBuyinPrice { get; set; }
    }
}
