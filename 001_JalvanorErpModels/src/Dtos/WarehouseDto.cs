/*
 * Describes one warehouse: its code, name, type, store link, contact and ordering data. It also
 * carries ZoneCount and ShelfCount, which FreeSql does not map. StringId exposes Id as text and
 * parses text back into it.
 */
using System;
using System.ComponentModel;
using FreeSql.DataAnnotations;

namespace Jalvanor.Erp.Models.Dtos
{
    [Table(DisableSyncStructure = true)]
    public class WarehouseDto
    {
        public Guid Id { get; set; }
        public string TenantId { get; set; } = string.Empty;
        [Description("仓库编码")]
        public string WarehouseCode { get; set; } = string.Empty;
        [Description("仓库名称")]
        public string WarehouseName { get; set; } = string.Empty;
        [Description("仓库类型")]
        public string WarehouseType { get; set; } = string.Empty;
        [Description("关联门店Id")]
        public string StoreId { get; set; } = string.Empty;
        [Description("关联门店名称")]
        public string StoreName { get; set; } = string.Empty;
        [Description("仓库地址")]
        public string Address { get; set; } = string.Empty;
        [Description("负责人")]
        public string Manager { get; set; } = string.Empty;
        [Description("联系电话")]
        public string ContactPhone { get; set; } = string.Empty;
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
        /// The getter returns Id in Guid's default hyphenated form. The setter assigns only when
        /// Guid.TryParse succeeds, so null or malformed text leaves Id unchanged without any error.
        /// </summary>
        [Column(IsIgnore = true)]
        public string StringId { get => Id.ToString(); set { if (Guid.TryParse(value, out var id)) Id = id; } }
        /// <summary>
        /// Not stored, so it stays 0 unless the code that loads warehouses fills it.
        /// </summary>
        [Column(IsIgnore = true)]
        [Description("区域数量")]
        public int ZoneCount { get; set; }
        [Column(IsIgnore = true)]
        [Description("货位数量")]
        public int ShelfCount { get; set; }
    }
}
