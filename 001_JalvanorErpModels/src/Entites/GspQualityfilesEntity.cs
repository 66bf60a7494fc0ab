/*
 * Maps a quality archive entry for one goods code to qwx_gsp_qualityfiles. Every column is
 * nullable, and most are free text recording checks, label and leaflet state, and standard
 * changes.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;

/// <summary>
/// 质量档案表(qwx_gsp_qualityfiles)实体类
/// </summary>
[Table(Name = "qwx_gsp_qualityfiles")]
public class GspQualityfilesEntity : BaseEntity
{
    [Column(StringLength = 100, IsNullable = true)]
    [Description("性状")]
    public string Characters { get; set; }

    /// <summary>
    /// StringLength 8 caps the goods code at eight characters, unlike the varchar(36) GoodCode in
    /// GspMtlistEntity.
    /// </summary>
    [Column(StringLength = 8, IsNullable = true)]
    [Description("商品码")]
    public string GoodCode { get; set; }

    [Column(IsNullable = true)]
    [Description("在库质量检查情况")]
    public string InQltyChkCase { get; set; }

    [Column(IsNullable = true)]
    [Description("标签、说明书情况")]
    public string LabelReadmeCase { get; set; }

    [Column(IsNullable = true)]
    [Description("对外质量检查情况")]
    public string OutQltyChkCase { get; set; }

    [Column(IsNullable = true)]
    [Description("质量查询情况")]
    public string QltyQueryCase { get; set; }

    [Column(IsNullable = true)]
    [Description("质量标准变更情况")]
    public string QltyStdChangeCase { get; set; }

    /// <summary>
    /// The property is nullable and mapped to a date column, so null leaves the registration date
    /// unset and any time of day is dropped on save.
    /// </summary>
    [Column(DbType = "date", IsNullable = true)]
    [Description("登记日期")]
    public DateTime? RegisterDate { get; set; }

    [Column(StringLength = 500, IsNullable = true)]
    [Description("#!|备注")]
    public string Remark { get; set; }

    [Column(StringLength = 100, IsNullable = true)]
    [Description("体积")]
    public string Volume { get; set; }
}
