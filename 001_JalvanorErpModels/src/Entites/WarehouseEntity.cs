/*
 * Maps a warehouse to qwx_wh_warehouse with its code, name, type, linked store, address, contact
 * details, active flag, sort order and remark. The unique index combines the inherited TenantId
 * with WarehouseCode, so one code may recur across tenants but not within one tenant. New
 * warehouses start active with empty text fields and sort order zero.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;

/// <summary>
/// The unique index applies to saved values: codes W01 in tenant A and W01 in tenant B are both
/// accepted, but a second W01 in tenant A is rejected. Two warehouses in one tenant that both keep
/// the default empty code also count as duplicates.
/// </summary>
[TableAttribute(Name = "qwx_wh_warehouse")]
[IndexAttribute("uk_wh_warehouse_code", "TenantId,WarehouseCode", true)]
[Serializable]
public class WarehouseEntity : BaseEntity
{
    /// <summary>
    /// 仓库代码
    /// </summary>
    [Description("仓库编码")]
    [ColumnAttribute(DbType = "varchar(32)", IsNullable = true)]
    public string WarehouseCode { get; set; } = string.Empty;

    /// <summary>
    /// 仓库名称
    /// </summary>
    [Description("仓库名称")]
    [ColumnAttribute(DbType = "varchar(128)", IsNullable = true)]
    public string WarehouseName { get; set; } = string.Empty;

    /// <summary>
    /// 仓库类型: 门店仓/中转仓/冷链仓/虚拟仓/其他
    /// </summary>
    [Description("仓库类型")]
    [ColumnAttribute(DbType = "varchar(32)", IsNullable = true)]
    public string WarehouseType { get; set; } = string.Empty;

    /// <summary>
    /// 关联门店ID
    /// </summary>
    [Description("关联门店Id")]
    [ColumnAttribute(DbType = "varchar(36)", IsNullable = true)]
    public string StoreId { get; set; } = string.Empty;

    /// <summary>
    /// 关联门店名称
    /// </summary>
    [Description("关联门店名称")]
    [ColumnAttribute(DbType = "varchar(128)", IsNullable = true)]
    public string StoreName { get; set; } = string.Empty;

    /// <summary>
    /// 仓库地址
    /// </summary>
    [Description("仓库地址")]
    [ColumnAttribute(DbType = "varchar(256)", IsNullable = true)]
    public string Address { get; set; } = string.Empty;

    /// <summary>
    /// 负责人
    /// </summary>
    [Description("负责人")]
    [ColumnAttribute(DbType = "varchar(64)", IsNullable = true)]
    public string Manager { get; set; } = string.Empty;

    /// <summary>
    /// 联系电话
    /// </summary>
    [Description("联系电话")]
    [ColumnAttribute(DbType = "varchar(32)", IsNullable = true)]
    public string ContactPhone { get; set; } = string.Empty;

    /// <summary>
    /// 是否启用
    /// </summary>
    [Description("是否启用")]
    [ColumnAttribute(IsNullable = true)]
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// 排序号
    /// </summary>
    [Description("排序号")]
    [ColumnAttribute(IsNullable = true)]
    public int SortOrder { get; set; }

    /// <summary>
    /// 备注
    /// </summary>
    [Description("备注")]
    [ColumnAttribute(DbType = "varchar(512)", IsNullable = true)]
    public string Remark { get; set; } = string.Empty;
}
