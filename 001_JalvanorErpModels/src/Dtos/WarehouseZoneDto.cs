/*
 * Describes one warehouse zone: its parent warehouse id and name as text, its storage type, and
 * its temperature and humidity requirements. It also carries a ShelfCount that FreeSql does not
 * map.
 */
using System;
using System.ComponentModel;
using FreeSql.DataAnnotations;

namespace Jalvanor.Erp.Models.Dtos
{
    [Table(DisableSyncStructure = true)]
    public class WarehouseZoneDto
    {
        public Guid Id { get; set; }
        public string TenantId { get; set; } = string.Empty;
        [Description("所属仓库Id")]
        public string WarehouseId { get; set; } = string.Empty;
        [Description("所属仓库名称")]
        public string WarehouseName { get; set; } = string.Empty;
        [Description("区域编码")]
        public string ZoneCode { get; set; } = string.Empty;
        [Description("区域名称")]
        public string ZoneName { get; set; } = string.Empty;
        [Description("存储类型")]
        public string StorageType { get; set; } = string.Empty;
        /// <summary>
        /// The temperature and humidity ranges are free text; no format or numeric bounds are
        /// enforced here.
        /// </summary>
        [Description("温度要求")]
        public string TemperatureRange { get; set; } = string.Empty;
        [Description("湿度要求")]
        public string HumidityRange { get; set; } = string.Empty;
        [Description("是否启用")]
        public bool IsActive { get; set; } = true;
        [Description("备注")]
        public string Remark { get; set; } = string.Empty;
        [Description("排序号")]
        public int SortOrder { get; set; } = 0;
        [Description("创建人")]
        public string CreatorName { get; set; }
        [Description("创建时间")]
        public DateTime CreationTime { get; set; }
        /// <summary>
        /// The getter formats Id as text. The setter assigns only when Guid.TryParse succeeds, so
        /// bad input leaves Id as it was.
        /// </summary>
        [Column(IsIgnore = true)]
        public string StringId { get => Id.ToString(); set { if (Guid.TryParse(value, out var id)) Id = id; } }
        /// <summary>
        /// Ignored by FreeSql, so it stays 0 unless assigned after loading.
        /// </summary>
        [Column(IsIgnore = true)]
        [Description("货位数量")]
        public int ShelfCount { get; set; }
    }
}
