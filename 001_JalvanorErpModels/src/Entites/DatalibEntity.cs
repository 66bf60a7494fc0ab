using Jalvanor.Erp.Models.Entites.Base;
using FreeSql.DataAnnotations;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;

/// <summary>
/// 数据字典类
/// </summary>
[Description("数据字典")]
[Table(Name = "qwx_sys_datalib")]
public class DatalibEntity : BaseEntity
{
    #region 属性

    /// <summary>
    /// 数据字典类型（如："销售方式"、"配送方式"）
    /// </summary>
    [Column(DbType = "varchar(64)", IsNullable = false)]
    [Description("数据类型")]
    public string DataType { get; set; }

    /// <summary>
    /// 数据Code
    /// </summary>
    [Column(DbType = "varchar(64)", IsNullable = false)]
    [Description("字典编码")]
    public string Code { get; set; }

    /// <summary>
    /// 数据名称
    /// </summary>
    [Column(DbType = "varchar(36)", IsNullable = true)]
    [Description("配置名")]
    public string DataTypeName { get; set; } = string.Empty;

    /// <summary>
    /// 数据值
    /// </summary>
    [Column(DbType = "varchar(2048)", IsNullable = true)]
    [Description("配置值")]
    public string Value { get; set; } = string.Empty;

    /// <summary>
    /// 上一级Id
    /// </summary>
    [Column(IsNullable = true)]
    [Description("上一级数据Id")]
    public Guid? ParentId { get; set; }

    /// <summary>
    /// 数据序号
    /// </summary>
    [Column(IsNullable = true)]
    [Description("顺序号")]
    public int IndexNo { get; set; }

    /// <summary>
    /// 是否默认
    /// </summary>
    [Column(IsNullable = true)]
    [Description("是否默认")]
    public bool IsDefault { get; set; }

    /// <summary>
    /// 用户是否可修改（false时前端禁止编辑）
    /// </summary>
    [Column(IsNullable = true)]
    [Description("用户是否可修改")]
    public bool AllowEdit { get; set; } = true;

    /// <summary>
    /// 用户是否可删除（false时前端禁止删除）
    /// </summary>
    [Column(IsNullable = true)]
    [Description("用户是否可删除")]
    public bool AllowDelete { get; set; } = true;

    /// <summary>
    /// 款台编号
    /// </summary>
    [Column(DbType = "varchar(36)", IsNullable = true)]
    [Description("配置关联的款台Id")]
    public string PosId { get; set; } = string.Empty;

    /// <summary>
    /// 配置说明
    /// </summary>
    [Column(DbType = "varchar(128)", IsNullable = true)]
    [Description("说明")]
    public string Comment { get; set; } = string.Empty;

    #endregion 属性
}
