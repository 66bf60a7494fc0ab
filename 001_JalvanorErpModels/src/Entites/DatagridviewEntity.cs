/*
 * Stores per-column layout settings for a grid identified by DgvName: header text, width, order,
 * visibility, lock flag, custom name, summary formula and display format.
 */
using Jalvanor.Erp.Models.Entites.Base;
using FreeSql.DataAnnotations;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;

/// <summary>
/// 定制表格配置-实体
/// </summary>
[Table(Name = "qwx_s_datagridview")]
public class DatagridviewEntity : BaseEntity
{
    public DatagridviewEntity()
    {
    }

    public DatagridviewEntity(Guid id) => Id = id;

    #region 属性

    /// <summary>
    /// FreeSql leaves columns marked CanInsert = false out of inserts, so the defaults set here
    /// (order 0, width 150, false flags) reach the table only through a later update.
    /// </summary>
    [Column(DbType = "int", CanInsert = false, IsNullable = true)]
    public int? ColumnSqo { get; set; } = 0;

    [Column(StringLength = 50, IsNullable = true)]
    public string ColumnHeaderName { get; set; }

    [Column(DbType = "int", CanInsert = false, IsNullable = true)]
    public int ColumnWidth { get; set; } = 150;

    [Column(StringLength = 50, IsNullable = true)]
    public string ColumnName { get; set; }

    [Column(CanInsert = false, IsNullable = true)]
    public bool ColumnVisible { get; set; }

    [Column(StringLength = 50, IsNullable = true)]
    [Description("自定义列")]
    public string CustomColumnName { get; set; }

    [Column(StringLength = 50, IsNullable = true)]
    public string DgvName { get; set; }

    [Column(StringLength = 50, IsNullable = true)]
    [Description("汇总公式")]
    public string Formula { get; set; }

    /// <summary>
    /// FormatType sets no length or DbType, so its column size is FreeSql's default for a string
    /// property.
    /// </summary>
    [Column(IsNullable = true)]
    public string FormatType { get; set; }

    [Column(StringLength = 50, IsNullable = true)]
    public string FormatString { get; set; }

    [Column(CanInsert = false, IsNullable = true)]
    public bool IsLockCol { get; set; }

    #endregion 属性
}
