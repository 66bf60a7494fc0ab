/*
 * Stores shelf master data in the qwx_wh_shelf table, inheriting key, tenant, audit and
 * soft-delete columns from BaseEntity. A unique index on TenantId, ZoneId and ShelfCode lets the
 * same code appear in different zones or tenants but not twice in one zone of a tenant. Zone and
 * warehouse names are kept beside their Ids, so each row can show its location without another
 * lookup.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 货位档案
    /// </summary>
    [Table(Name = "qwx_wh_shelf")]
    [Index("uk_wh_shelf_code", "TenantId,ZoneId,ShelfCode", true)]
    [Serializable]
    public class WarehouseShelfEntity : BaseEntity
    {
        #region 基础信息

        /// <summary>
        /// The parent zone Id takes part in the unique index together with ShelfCode.
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("所属区域Id")]
        public string ZoneId { get; set; } = string.Empty;

        [Column(DbType = "varchar(128)", IsNullable = true)]
        [Description("所属区域名称")]
        public string ZoneName { get; set; } = string.Empty;

        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("所属仓库Id")]
        public string WarehouseId { get; set; } = string.Empty;

        [Column(DbType = "varchar(128)", IsNullable = true)]
        [Description("所属仓库名称")]
        public string WarehouseName { get; set; } = string.Empty;

        /// <summary>
        /// ShelfCode defaults to an empty string. Because of that, two shelves saved without a code
        /// in the same zone and tenant collide on the unique index.
        /// </summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("货位编码")]
        public string ShelfCode { get; set; } = string.Empty;

        [Column(DbType = "varchar(128)", IsNullable = true)]
        [Description("货位名称")]
        public string ShelfName { get; set; } = string.Empty;

        /// <summary>
        /// Capacity is a plain int, so an unset value is stored as 0.
        /// </summary>
        [Column(IsNullable = true)]
        [Description("货位容量")]
        public int Capacity { get; set; }

        [Column(IsNullable = true)]
        [Description("排序号")]
        public int SortOrder { get; set; }

        /// <summary>
        /// IsActive defaults to true, so a new shelf is active unless the flag is cleared before
        /// saving.
        /// </summary>
        [Column(IsNullable = true)]
        [Description("是否启用")]
        public bool IsActive { get; set; } = true;

        [Column(DbType = "varchar(512)", IsNullable = true)]
        [Description("备注")]
        public string Remark { get; set; } = string.Empty;
        #endregion

        #region 构造函数
        /// <summary>
        /// A parameterless constructor is kept for the mapper and for serialization.
        /// </summary>
        public WarehouseShelfEntity()
        {
        }
        #endregion
    }
}
