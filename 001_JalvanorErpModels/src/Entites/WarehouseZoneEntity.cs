/*
 * Stores warehouse zone master data in the qwx_wh_zone table, on top of BaseEntity's shared
 * columns. A unique index on TenantId, WarehouseId and ZoneCode allows a zone code to repeat
 * across warehouses or tenants but not within one warehouse of a tenant. Each row also holds
 * free-text storage, temperature and humidity requirements, an ordering number and an active flag.
 * Shelves point at a zone by its Id and copy its name.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 库区档案
    /// </summary>
    [Table(Name = "qwx_wh_zone")]
    [Index("uk_wh_zone_code", "TenantId,WarehouseId,ZoneCode", true)]
    [Serializable]
    public class WarehouseZoneEntity : BaseEntity
    {
        #region 基础信息

        /// <summary>
        /// The owning warehouse Id is part of the unique index with ZoneCode.
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("所属仓库Id")]
        public string WarehouseId { get; set; } = string.Empty;

        [Column(DbType = "varchar(128)", IsNullable = true)]
        [Description("所属仓库名称")]
        public string WarehouseName { get; set; } = string.Empty;

        /// <summary>
        /// ZoneCode defaults to an empty string, so two uncoded zones saved in the same warehouse
        /// and tenant violate the unique index.
        /// </summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("区域编码")]
        public string ZoneCode { get; set; } = string.Empty;

        [Column(DbType = "varchar(128)", IsNullable = true)]
        [Description("区域名称")]
        public string ZoneName { get; set; } = string.Empty;

        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("存储类型")]
        public string StorageType { get; set; } = string.Empty;

        /// <summary>
        /// Temperature and humidity requirements are kept as free text up to 64 characters. Nothing
        /// here parses them into numeric limits.
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("温度要求")]
        public string TemperatureRange { get; set; } = string.Empty;

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("湿度要求")]
        public string HumidityRange { get; set; } = string.Empty;

        /// <summary>
        /// The sort number is a plain int that defaults to 0.
        /// </summary>
        [Column(IsNullable = true)]
        [Description("排序号")]
        public int SortOrder { get; set; }

        /// <summary>
        /// IsActive defaults to true, so new zones start enabled.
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
        public WarehouseZoneEntity()
        {
        }
        #endregion
    }
}
