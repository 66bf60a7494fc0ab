/*
 * Defines the base FreeSql entity hierarchy. BaseEntity supplies a Guid key stored as varchar(36)
 * text, the tenant, creator and modifier stamps, a sync status, a soft-delete flag and an unmapped
 * selection flag, and it declares non-unique indexes on TenantId and on the creation and
 * modification times with DataSyncStatus. BaseOrderMainEntity adds order type, number and time,
 * exposes them as business keys, and gives Id a default of Guid.NewGuid(). BaseEntity itself
 * leaves Id as Guid.Empty. The audit subclass adds reviewer fields, BaseTradeMainEntity adds a
 * supplier, and the trade-with-audit subclass repeats the reviewer fields because it derives from
 * the trade class rather than the audit one. AuditorName and SupplierName are declared with
 * IsIgnore, so they are never stored.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites.Base
{
    /// <summary>
    /// etity基类
    /// </summary>
    [Table(DisableSyncStructure = true)]
    [Index("uk_tenantid", "TenantId", false)]
    [Index("uk_creation_time", "CreationTime,DataSyncStatus", false)]
    [Index("uk_last_modification_time", "CreationTime,LastModificationTime,DataSyncStatus", false)]
    [Serializable]
    public abstract class BaseEntity : IBaseEntity, ICreator, IIdentity, ITenant, ISoftDelete, IChecked
    {
        /// <summary>
        /// 主键标识
        /// </summary>
        [Column(DbType = "varchar(36)", MapType = typeof(string), IsPrimary = true)]
        public virtual Guid Id { get; set; }

        /// <summary>
        /// 租户Id
        /// </summary>
        [Column(DbType = "varchar(64)", MapType = typeof(string), IsNullable = false)]
        [Description("租户Id")]
        public virtual string TenantId { get; set; }

        /// <summary>
        /// 创建人Id
        /// </summary>
        [Column(DbType = "varchar(36)", MapType = typeof(string), CanUpdate = false, IsNullable = true)]
        [Description("创建人Id")]
        public virtual string CreatorId { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        [Column(DbType = "varchar(64)", MapType = typeof(string), IsNullable = true)]
        [Description("创建人")]
        public virtual string CreatorName { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        [Column(ServerTime = DateTimeKind.Local, CanUpdate = false, IsNullable = true)]
        [Description("创建时间")]
        public virtual DateTime CreationTime { get; set; }

        /// <summary>
        /// 编辑人
        /// </summary>
        [Column(DbType = "varchar(36)", MapType = typeof(string), IsNullable = true)]
        [Description("编辑人")]
        public virtual string LastModifierId { get; set; }

        /// <summary>
        /// 编辑时间
        /// </summary>
        [Column(ServerTime = DateTimeKind.Local, IsNullable = true)]
        [Description("编辑时间")]
        public virtual DateTime? LastModificationTime { get; set; }

        /// <summary>
        /// 数据来源
        /// </summary>
        [Column(DbType = "varchar(9)", MapType = typeof(string), IsNullable = true)]
        [Description("数据来源")]
        public virtual string DataSyncStatus { get; set; }

        /// <summary>
        /// 删除标识
        /// </summary>
        [Column(DbType = "tinyint(1)", IsNullable = true)]
        [Description("删除标识")]
        public virtual bool IsDeleted { get; set; }


        /// <summary>
        /// IsIgnore keeps this flag out of the database. It exists only on the in-memory instance
        /// and resets to false whenever an entity is loaded.
        /// </summary>
        [Column(IsIgnore = true)]
        [Description("选中标识")]
        public virtual bool IsChecked { get; set; }
    }

    /// <summary>
    /// 单据主表实体
    /// </summary>
    [Table(DisableSyncStructure = true)]
    [Index("uk_orderno_ordertime", "OrderNo,OrderTime,TenantId", false)]
    public class BaseOrderMainEntity : BaseEntity, IOrderMainEntity
    {
        /// <summary>
        /// The override adds a Guid.NewGuid() initializer, so each new order has its own key before
        /// insert. The attribute repeats the varchar(36) primary-key mapping.
        /// </summary>
        [Column(DbType = "varchar(36)", MapType = typeof(string), IsPrimary = true)]
        public override Guid Id { get; set; } = Guid.NewGuid();
        /// <summary>
        /// The enum is stored as its int value, so renumbering OrderType members would change the
        /// meaning of rows already saved.
        /// </summary>
        [Column(MapType = typeof(int))]
        [Description("订单类型")]
        public virtual OrderType OrderType { get; set; }
        /// <summary>
        /// 单据编号
        /// </summary>
        [Column(DbType = "varchar(36)")]
        [Description("单据编号")]
        public virtual string OrderNo { get; set; }
        /// <summary>
        /// 单据时间
        /// </summary>
        [Column(IsNullable = true)]
        [Description("订单时间")]
        public virtual DateTime OrderTime { get; set; } = DateTime.Now;


        /// <summary>
        /// This is an unmapped, read-only mirror of OrderNo. It uses the same name and string type
        /// as the business-number field on AttachmentDto.
        /// </summary>
        [Column(IsIgnore = true)]
        public string BusiOrderNo => OrderNo;
        /// <summary>
        /// Exposes the key as text using Guid.ToString()'s default 36-character hyphenated form,
        /// matching the varchar(36) column format.
        /// </summary>
        [Column(IsIgnore = true)]
        public string BusiId => Id.ToString();
        /// <summary>
        /// This field is not persisted, and its value lives only on the instance.
        /// </summary>
        [Column(IsIgnore = true)]
        public int RowNumber { get; set; }
        /// <summary>
        /// This is an unmapped display flag and is never written to the table.
        /// </summary>
        [Column(IsIgnore = true)]
        public bool ShowRowNumber { get; set; }
    }

    /// <summary>
    /// 带审核记录实体
    /// </summary>
    [Table(DisableSyncStructure = true)]
    [Index("uk_orderno_ordertime", "OrderNo,OrderTime,TenantId", false)]
    public class BaseOrderMainWithAduitEntity : BaseOrderMainEntity, IOrderAuditLog
    {
        /// <summary>
        /// 审核人Id
        /// </summary>
        [Column(DbType = "varchar(36)", MapType = typeof(string))]
        [Description("审核人Id")]
        public virtual string AuditorId { get; set; }

        /// <summary>
        /// 审核人
        /// </summary>
        [Column(DbType = "varchar(64)", MapType = typeof(string), IsIgnore = true)]
        [Description("审核人")]
        public virtual string AuditorName { get; set; }
        /// <summary>
        /// 审核时间
        /// </summary>
        [Column(IsNullable = true)]
        [Description("审核时间")]
        public virtual DateTime AuditTime { get; set; }
        /// <summary>
        /// 审核意见
        /// </summary>
        [Column(DbType = "varchar(64)")]
        [Description("审核意见")]
        public virtual string AuditRemark { get; set; }
        /// <summary>
        /// The audit status is stored as an int, so the enum member values must stay fixed once
        /// rows exist.
        /// </summary>
        [Column(MapType = typeof(int))]
        [Description("单据审核状态")]
        public virtual AuditStatus AuditStatus { get; set; }
    }


    /// <summary>
    /// 商事交易单据主表实体
    /// </summary>
    [Table(DisableSyncStructure = true)]
    [Index("uk_orderno_ordertime", "OrderNo,OrderTime,TenantId", false)]
    public class BaseTradeMainEntity : BaseOrderMainEntity
    {
        /// <summary>
        /// The trade subclass repeats the fresh-Guid default and the same primary-key mapping on
        /// its own override.
        /// </summary>
        [Column(DbType = "varchar(36)", MapType = typeof(string), IsPrimary = true)]
        public override Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// 供应商Id
        /// </summary>
        [Column(DbType = "varchar(36)")]
        [Description("供应商Id")]
        public virtual string SupplierId { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        [Column(DbType = "varchar(64)", IsIgnore = true)]
        [Description("供应商名称")]
        public virtual string SupplierName { get; set; }
    }

    /// <summary>
    /// 商事交易单据主表实体，带审核
    /// </summary>
    [Table(DisableSyncStructure = true)]
    [Index("uk_orderno_ordertime", "OrderNo,OrderTime,TenantId", false)]
    public class BaseTradeMainWithAuditEntity : BaseTradeMainEntity, IOrderAuditLog
    {
        /// <summary>
        /// This class derives from BaseTradeMainEntity, not BaseOrderMainWithAduitEntity, so the
        /// key override and every audit field below are declared again here.
        /// </summary>
        [Column(DbType = "varchar(36)", MapType = typeof(string), IsPrimary = true)]
        public override Guid Id { get; set; } = Guid.NewGuid();
        #region 审核文本
        /// <summary>
        /// 审核人Id
        /// </summary>
        [Column(DbType = "varchar(36)", MapType = typeof(string))]
        [Description("审核人Id")]
        public virtual string AuditorId { get; set; }
        /// <summary>
        /// 审核人
        /// </summary>
        [Column(DbType = "varchar(64)", MapType = typeof(string), IsIgnore = true)]
        [Description("审核人")]
        public virtual string AuditorName { get; set; }
        /// <summary>
        /// 审核时间
        /// </summary>
        [Column(IsNullable = true)]
        [Description("审核时间")]
        public virtual DateTime AuditTime { get; set; }
        /// <summary>
        /// 审核意见
        /// </summary>
        [Column(DbType = "varchar(64)")]
        [Description("审核意见")]
        public virtual string AuditRemark { get; set; }
        /// <summary>
        /// As in the audit base, AuditStatus is kept as an int column.
        /// </summary>
        [Column(MapType = typeof(int))]
        [Description("单据审核状态")]
        public virtual AuditStatus AuditStatus { get; set; }
        #endregion
    }
}
