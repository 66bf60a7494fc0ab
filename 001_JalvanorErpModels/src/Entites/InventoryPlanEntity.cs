/*
 * Maps a multi-person stock-count plan to the qwx_inv_plan table through FreeSql, with a
 * non-unique index over TenantId and Status. A new plan starts with Status "Draft" and Scope "全盘".
 * Other string fields default to empty rather than null. AssignedUserIds and Categories each pack
 * several values into one text column (1024 and 512 characters). TargetWarehouseId and
 * LinkedInventoryMainId hold 36-character ids of other records.
 */
using System;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 多人盘点计划
    /// </summary>
    [Description("多人盘点计划")]
    [Table(Name = "qwx_inv_plan")]
    [Index("idx_tenant_status", "TenantId,Status", false)]
    public class InventoryPlanEntity : BaseEntity
    {
        /// <summary>计划名称</summary>
        [Column(DbType = "varchar(128)", IsNullable = true)]
        [Description("计划名称")]
        public string PlanName { get; set; } = string.Empty;
        /// <summary>计划状态</summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("计划状态")]
        public string Status { get; set; } = "Draft";
        /// <summary>盘点目标仓库 Id</summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("目标仓库 Id")]
        public string TargetWarehouseId { get; set; } = string.Empty;
        /// <summary>已分配用户 Id 列表</summary>
        [Column(DbType = "varchar(1024)", IsNullable = true)]
        [Description("已分配用户 Id")]
        public string AssignedUserIds { get; set; } = string.Empty;
        /// <summary>盘点范围</summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("盘点范围")]
        public string Scope { get; set; } = "全盘";
        /// <summary>商品分类限制</summary>
        [Column(DbType = "varchar(512)", IsNullable = true)]
        [Description("商品分类限制")]
        public string Categories { get; set; } = string.Empty;
        /// <summary>关联的盘点单 Id</summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("关联盘点单 Id")]
        public string LinkedInventoryMainId { get; set; } = string.Empty;
        /// <summary>
        /// SubmittedAt is nullable and has no initializer, so it stays null until set. With no
        /// DbType given, FreeSql picks the provider's default date-time column type.
        /// </summary>
        [Column(IsNullable = true)]
        [Description("提交时间")]
        public DateTime? SubmittedAt { get; set; }
        /// <summary>
        /// Remark must fit in 512 characters and starts as an empty string.
        /// </summary>
        [Column(DbType = "varchar(512)", IsNullable = true)]
        [Description("备注")]
        public string Remark { get; set; } = string.Empty;
    }
}
