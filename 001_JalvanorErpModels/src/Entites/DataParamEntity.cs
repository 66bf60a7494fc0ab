/*
 * Maps one configuration parameter: a required Code, a name and comment, a default and a current
 * value as text of up to 2048 characters, a value-type label and a PosId. The full constructor
 * fills the identity and descriptive fields and leaves DefaultValue and PosId at their
 * empty-string defaults.
 */
using Jalvanor.Erp.Models.Entites.Base;
using FreeSql.DataAnnotations;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;

/// <summary>
/// 数据参数类
/// </summary>
[Description("数据参数")]
[Table(Name = "qwx_sys_dataparam")]
public class DataParamEntity : BaseEntity
{
    #region 属性

    /// <summary>
    /// Id is a Guid that MapType stores as a varchar(36) string, the length of its hyphenated text
    /// form, and the initializer gives each new object a fresh Guid.
    /// </summary>
    [Column(DbType = "varchar(36)", MapType = typeof(string), IsPrimary = true)]
    public override Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// 配置项编码
    /// </summary>
    [Column(DbType = "varchar(64)", IsNullable = false)]
    [Description("配置项编码")]
    public string Code { get; set; }

    /// <summary>
    /// 配置名
    /// </summary>
    [Column(DbType = "varchar(36)", IsNullable = true)]
    [Description("配置名")]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// 配置说明
    /// </summary>
    [Column(DbType = "varchar(128)", IsNullable = true)]
    [Description("说明")]
    public string Comment { get; set; } = string.Empty;

    /// <summary>
    /// 默认配置值
    /// </summary>
    [Column(DbType = "varchar(2048)", IsNullable = true)]
    [Description("默认配置值")]
    public string DefaultValue { get; set; } = string.Empty;

    /// <summary>
    /// 配置值
    /// </summary>
    [Column(DbType = "varchar(2048)", IsNullable = true)]
    [Description("配置值")]
    public string Value { get; set; } = string.Empty;

    /// <summary>
    /// 值类型
    /// </summary>
    [Column(DbType = "varchar(36)", IsNullable = true)]
    [Description("值类型")]
    public string ValueDataType { get; set; } = string.Empty;

    /// <summary>
    /// 款台编号
    /// </summary>
    [Column(DbType = "varchar(36)", IsNullable = true)]
    [Description("款台编号")]
    public string PosId { get; set; } = string.Empty;

    #endregion 属性

    #region 构造函数

    public DataParamEntity()
    {
    }

    /// <summary>
    /// The initializer's fresh Guid is replaced by id, and vType defaults to an empty string so
    /// callers can omit it.
    /// </summary>
    public DataParamEntity(Guid id, string code, string name, string comment, string value, string vType = "")
    {
        Id = id;
        // Code has no initializer and its column is NOT NULL, so it must be given a value here or
        // later before the row is inserted.
        Code = code;
        Name = name;
        Comment = comment;
        Value = value;
        ValueDataType = vType;
    }

    #endregion 构造函数
}
