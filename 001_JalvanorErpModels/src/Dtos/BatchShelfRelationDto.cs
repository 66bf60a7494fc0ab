/*
 * Flattens one product batch placed on one shelf into a single row. The row carries the shelf,
 * zone and warehouse Ids with their names copied beside them, and adds quantity, a primary-shelf
 * flag and a remark. Structure sync is disabled, so no table is generated from it. FullShelfPath
 * joins the three names with " / ": warehouse "W1", zone "Z2" and shelf "S3" give "W1 / Z2 / S3",
 * and an empty zone name gives "W1 /  / S3".
 */
using FreeSql.DataAnnotations;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 批号货位关联视图模型
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class BatchShelfRelationDto
    {
        #region 关联信息

        [Description("商品编码")]
        public string GoodCode { get; set; } = string.Empty;

        [Description("商品名称")]
        public string GoodName { get; set; } = string.Empty;

        [Description("批号")]
        public string BatchNo { get; set; } = string.Empty;

        [Description("货位Id")]
        public string ShelfId { get; set; } = string.Empty;

        [Description("货位编码")]
        public string ShelfCode { get; set; } = string.Empty;

        [Description("货位名称")]
        public string ShelfName { get; set; } = string.Empty;

        [Description("所属区域Id")]
        public string ZoneId { get; set; } = string.Empty;

        [Description("所属区域名称")]
        public string ZoneName { get; set; } = string.Empty;

        [Description("所属仓库Id")]
        public string WarehouseId { get; set; } = string.Empty;

        [Description("所属仓库名称")]
        public string WarehouseName { get; set; } = string.Empty;

        /// <summary>
        /// Number of units of this batch on this shelf. It is a plain int, so an unset value reads
        /// as 0.
        /// </summary>
        [Description("存放数量")]
        public int Quantity { get; set; }

        /// <summary>
        /// Marks which shelf is the main location for the batch. Nothing in this class limits the
        /// flag to one shelf per batch.
        /// </summary>
        [Description("是否主货位")]
        public bool IsPrimary { get; set; }
        [Description("备注")]
        public string Remark { get; set; } = string.Empty;
        #endregion

        #region 公共属性

        /// <summary>
        /// This class does not derive from a base DTO, so the key, tenant and creation fields are
        /// declared here directly.
        /// </summary>
        public Guid Id { get; set; }

        public string TenantId { get; set; } = string.Empty;

        [Description("创建人")]
        public string CreatorName { get; set; }

        [Description("创建时间")]
        public DateTime CreationTime { get; set; }
        #endregion

        #region 计算属性

        /// <summary>
        /// 完整货位路径: 仓库 / 区域 / 货位
        /// </summary>
        [Column(IsIgnore = true)]
        [Description("完整货位路径")]
        public string FullShelfPath => $"{WarehouseName} / {ZoneName} / {ShelfName}";
        #endregion
    }
}
