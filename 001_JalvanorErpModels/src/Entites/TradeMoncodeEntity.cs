/*
 * Two FreeSql entities store supervision codes (监管码) tied to trade order lines. TradeMoncodeEntity
 * maps qwx_trd_moncode and has no unique index, so one code may appear on many rows, one per order
 * line it passed through. Its ParentCode holds the code a child code was downloaded from.
 * TradeMoncodeMapEntity maps qwx_trd_moncode_map and carries the same line, batch and packing
 * columns. Its unique index keeps one row per tenant and code, and LastOperationType and
 * LastOperationTime hold the most recent business step. Enum properties are stored as integers
 * through MapType, and OrderTime uses datetime so the time of day is kept.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{    
    /// <summary>
    /// 交易监管码汇总表
    /// </summary>
    [Table(Name = "qwx_trd_moncode")]
    public class TradeMoncodeEntity : BaseEntity
    {
        /// <summary>
        /// 交易单号
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("交易单号")]
        public string OrderNo { get; set; }

        /// <summary>
        /// 单据时间
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)] // 防止小时部分被截断，删除 DbType = "Date"
        [Description("单据时间")]
        public DateTime? OrderTime { get; set; }

        /// <summary>
        /// 交易明细ID
        /// </summary>
        [Column(StringLength = 36, IsNullable = true)]
        [Description("交易明细ID")]
        public string ListId { get; set; }

        /// <summary>
        /// 商品码
        /// </summary>
        [Column(StringLength = 8, IsNullable = true)]
        [Description("商品码")]
        public string GoodCode { get; set; }

        /// <summary>
        /// 批号
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("批号")]
        public string BatchNo { get; set; }

        /// <summary>
        /// 监管码
        /// </summary>
        [Column(StringLength = 36, IsNullable = true)]
        [Description("监管码")]
        public string MonCode { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        [Column(DbType = "int", IsNullable = true)]
        [Description("数量")]
        public Int32 Quantity { get; set; }

        /// <summary>
        /// 单据审核
        /// </summary>
        [Column(MapType = typeof(int), IsNullable = true)]
        [Description("单据审核状态")]
        public virtual AuditStatus AuditStatus { get; set; }

        /// <summary>
        /// 是否复核
        /// </summary>
        [global::System.ComponentModel.Description("是否复核"), Column(IsNullable = true)]
        public bool IsVerify { get; set; }

        /// <summary>
        /// 是否拆零
        /// </summary>
        [global::System.ComponentModel.Description("是否拆零"), Column(IsNullable = true)]
        public bool IsChaiLing { get; set; } = false;

        /// <summary>
        /// 父码（子码下载来源）
        /// </summary>
        [Column(StringLength = 36, IsNullable = true)]
        [Description("父码（子码下载来源）")]
        public string ParentCode { get; set; }

        // 以下字段系生产数据库新增字段

        /// <summary>
        /// 包装规格
        /// </summary>
        [Column(StringLength = 64, IsNullable = true)]
        public string PackageSpec { get; set; }

        /// <summary>
        /// 内部赋码有效
        /// </summary>
        [Column(StringLength = 36, IsNullable = true)]
        public string Code { get; set; }

        /// <summary>
        /// 赋码等级
        /// </summary>
        [Column(StringLength = 36, IsNullable = true)]
        public string CodeLevel { get; set; }

        /// <summary>
        /// 赋码盒规格：数据库格式：3盒（1盒=2板）（1板 = 3片）
        /// </summary>
        [Column(StringLength = 64, IsNullable = true)]
        public string PkgAmount { get; set; }

        /// <summary>
        /// 整零关系：数据库格式：3盒（1盒=2板）（1板 = 3片）
        /// </summary>
        [Column(StringLength = 64, IsNullable = true)]
        public string PrepnAmount { get; set; }

        /// <summary>
        /// 整零规格：数据库格式：3盒（1盒=2板）（1板 = 3片）
        /// </summary>
        [Column(StringLength = 64, IsNullable = true)]
        public string PrepnSpec { get; set; }

        /// <summary>
        /// 订单类型(用于业务类型记录)
        /// </summary>
        [global::System.ComponentModel.Description("订单类型"), Column(MapType = typeof(int), IsNullable = true)]
        public OrderType OrderType { get; set; } = OrderType.None;

    }

    /// <summary>
    /// The unique index uk_tenant_moncode covers MonCode together with TenantId, which is not
    /// declared here and so comes from BaseEntity; the final true argument makes the index unique.
    /// Inserting a second row for a code the tenant already holds therefore fails at the database,
    /// and callers must update the existing row instead. LastOperationType is mapped through int?,
    /// so an unset type stays NULL rather than becoming 0. This differs from OrderType on the
    /// summary table, which defaults to OrderType.None. This table has no ParentCode or OrderType
    /// column.
    /// </summary>
    [Table(Name = "qwx_trd_moncode_map")]
    [Index("uk_tenant_moncode", "TenantId, MonCode", true)]  // 设置唯一索引
    public class TradeMoncodeMapEntity : BaseEntity
    {
        /// <summary>
        /// 交易单号
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("进货单号")]
        public string OrderNo { get; set; }

        /// <summary>
        /// 单据时间
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)] // 防止小时部分被截断，删除 DbType = "Date"
        [Description("单据时间")]
        public DateTime? OrderTime { get; set; }

        /// <summary>
        /// 交易明细ID
        /// </summary>
        [Column(StringLength = 36, IsNullable = true)]
        [Description("交易明细ID")]
        public string ListId { get; set; }

        /// <summary>
        /// 商品码
        /// </summary>
        [Column(StringLength = 8, IsNullable = true)]
        [Description("商品码")]
        public string GoodCode { get; set; }

        /// <summary>
        /// 批号
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("批号")]
        public string BatchNo { get; set; }

        /// <summary>
        /// 监管码
        /// </summary>
        [Column(StringLength = 36, IsNullable = true)]
        [Description("监管码")]
        public string MonCode { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        [Column(DbType = "int", IsNullable = true)]
        [Description("数量")]
        public Int32 Quantity { get; set; }

        /// <summary>
        /// 单据审核
        /// </summary>
        [Column(MapType = typeof(int), IsNullable = true)]
        [Description("单据审核状态")]
        public virtual AuditStatus AuditStatus { get; set; }

        /// <summary>
        /// 是否复核
        /// </summary>
        [Description("是否复核"), Column(IsNullable = true)]
        public bool IsVerify { get; set; }

        /// <summary>
        /// 是否拆零
        /// </summary>
        [Description("是否被拆零"), Column(IsNullable = true)]
        public bool IsChaiLing { get; set; } = false;

        // 以下字段系生产数据库新增字段
        /// <summary>
        /// 包装规格
        /// </summary>
        [Column(StringLength = 64, IsNullable = true)]
        public string PackageSpec { get; set; }

        /// <summary>
        /// 内部赋码有效
        /// </summary>
        [Column(StringLength = 36, IsNullable = true)]
        public string Code { get; set; }

        /// <summary>
        /// 赋码等级
        /// </summary>
        [Column(StringLength = 36, IsNullable = true)]
        public string CodeLevel { get; set; }

        /// <summary>
        /// 赋码盒规格：数据库格式：3盒（1盒=2板）（1板 = 3片）
        /// </summary>
        [Column(StringLength = 64, IsNullable = true)]
        public string PkgAmount { get; set; }

        /// <summary>
        /// 整零关系：数据库格式：3盒（1盒=2板）（1板 = 3片）
        /// </summary>
        [Column(StringLength = 64, IsNullable = true)]
        public string PrepnAmount { get; set; }

        /// <summary>
        /// 整零规格：数据库格式：3盒（1盒=2板）（1板 = 3片）
        /// </summary>
        [Column(StringLength = 64, IsNullable = true)]
        public string PrepnSpec { get; set; }

        // 以下新增字段：用于逆向追溯（无需重复建索引）
        /// <summary>
        /// 最后一次业务操作类型
        /// </summary>
        [Description("最后一次业务操作类型"), Column(MapType = typeof(int?), IsNullable = true)]
        public OrderType? LastOperationType { get; set; }

        /// <summary>
        /// 最后一次业务操作时间
        /// </summary>
        [Description("最后一次业务操作时间"), Column(DbType = "datetime", IsNullable = true)]
        public DateTime? LastOperationTime { get; set; }
    }
}
