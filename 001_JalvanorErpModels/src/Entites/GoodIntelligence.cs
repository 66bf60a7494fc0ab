/*
 * Maps a licence record for a goods item: its licence code, name and details, its issue and
 * validity dates, and whether an image has been uploaded. The class does not derive from
 * BaseEntity, so it declares its own string primary key. The dates are nullable, so a licence with
 * no issue or validity date is stored as NULL.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;

/// <summary>
/// 药品证件
/// </summary>
[Description("商品证照信息")]
[Table(Name = "qwx_good_Intelligence")]
public class GoodIntelligence
{
    /// <summary>
    /// Id starts empty and CreateTime starts null, and nothing in this class fills either of them,
    /// so the caller must assign a unique Id and any creation time before insert.
    /// </summary>
    public GoodIntelligence()
    {
    }

    /// <summary>
    /// 主键ID
    /// </summary>
    [Column(DbType = "varchar(40)", IsPrimary = true)]
    [Description("主键ID")]
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// 商品码
    /// </summary>
    [Column(DbType = "varchar(8)", IsNullable = true)]
    [Description("商品码")]
    public string GoodCode { get; set; } = string.Empty;

    /// <summary>
    /// 证件编号
    /// </summary>
    [Column(DbType = "varchar(8)", IsNullable = true)]
    [Description("证件编号")]
    public string LicenceCode { get; set; } = string.Empty;

    /// <summary>
    /// 证件名称
    /// </summary>
    [Column(DbType = "varchar(64)", IsNullable = true)]
    [Description("证件名称")]
    public string LicenceName { get; set; } = string.Empty;

    /// <summary>
    /// 创建时间
    /// </summary>
    [Column(IsNullable = true)]
    [Description("创建时间")]
    public DateTime? CreateTime { get; set; }

    /// <summary>
    /// 是否已上传图片
    /// </summary>
    [Column(IsNullable = true)]
    [Description("是否已上传图片")]
    public bool IsUpload { get; set; }

    /// <summary>
    /// 证件信息
    /// </summary>
    [Column(DbType = "varchar(64)", IsNullable = true)]
    [Description("证件信息")]
    public string LicenceInformation { get; set; } = string.Empty;

    /// <summary>
    /// 发证日期
    /// </summary>
    [Column(IsNullable = true)]
    [Description("发证日期")]
    public DateTime? LicencStartTime { get; set; }

    /// <summary>
    /// 证件有效期
    /// </summary>
    [Column(IsNullable = true)]
    [Description("证件有效期")]
    public DateTime? LicenceValidityTime { get; set; }
}
