/*
 * Maps one row per placement of a goods batch on a shelf, so a batch spread across several shelves
 * has one row per shelf, each with its own quantity. The unique index over TenantId, GoodCode,
 * BatchNo and ShelfId allows only one row for a given batch on a given shelf within a tenant.
 * Adding more of that batch to the same shelf therefore means changing Quantity on the existing
 * row, because inserting a second row would break the index.
 */
using Jalvanor.Erp.Models.Entites.Base;
using FreeSql.DataAnnotations;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;

/// <summary>
/// 商品批次-货位关系表
/// 一个批次可以放多个货位：同一批次商品存放在多个货位中，每个货位记录该批次在此货位的数量等信息
/// </summary>
[Table(Name = "qwx_wh_batch_shelf")]
[Index("uk_wh_batch_shelf", "TenantId,GoodCode,BatchNo,ShelfId", true)]
[Index("idx_wh_batch_shelf_good", "TenantId,GoodCode")]
[Index("idx_wh_batch_shelf_batch", "TenantId,BatchNo")]
[Index("idx_wh_batch_shelf_shelf", "TenantId,ShelfId")]
[Serializable]
public class BatchShelfRelationEntity : BaseEntity
{
    [Description("商品编码")]
    [Column(DbType = "varchar(32)", IsNullable = true)]
    public string GoodCode { get; set; } = string.Empty;

    [Description("商品名称")]
    [Column(DbType = "varchar(128)", IsNullable = true)]
    public string GoodName { get; set; } = string.Empty;

    [Description("批号")]
    [Column(DbType = "varchar(64)", IsNullable = true)]
    public string BatchNo { get; set; } = string.Empty;

    /// <summary>
    /// ShelfCode, ShelfName, and the zone and warehouse ids and names are stored on this row beside
    /// ShelfId, so they can be read without a join but keep the values written here until this row
    /// is updated.
    /// </summary>
    [Description("货位Id")]
    [Column(DbType = "varchar(36)", IsNullable = true)]
    public string ShelfId { get; set; } = string.Empty;

    [Description("货位编码")]
    [Column(DbType = "varchar(32)", IsNullable = true)]
    public string ShelfCode { get; set; } = string.Empty;

    [Description("货位名称")]
    [Column(DbType = "varchar(128)", IsNullable = true)]
    public string ShelfName { get; set; } = string.Empty;

    [Description("所属区域Id")]
    [Column(DbType = "varchar(36)", IsNullable = true)]
    public string ZoneId { get; set; } = string.Empty;

    [Description("所属区域名称")]
    [Column(DbType = "varchar(128)", IsNullable = true)]
    public string ZoneName { get; set; } = string.Empty;

    [Description("所属仓库Id")]
    [Column(DbType = "varchar(36)", IsNullable = true)]
    public string WarehouseId { get; set; } = string.Empty;

    [Description("所属仓库名称")]
    [Column(DbType = "varchar(128)", IsNullable = true)]
    public string WarehouseName { get; set; } = string.Empty;

    [Description("存放数量")]
    [Column(IsNullable = true)]
    public int Quantity { get; set; }

    /// <summary>
    /// No index or constraint on this table limits IsPrimary to one shelf per batch.
    /// </summary>
    [Description("是否主货位")]
    [Column(IsNullable = true)]
    public bool IsPrimary { get; set; }

    [Description("备注")]
    [Column(DbType = "varchar(512)", IsNullable = true)]
    public string Remark { get; set; } = string.Empty;
}
