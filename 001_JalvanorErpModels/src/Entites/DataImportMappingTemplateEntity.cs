/*
 * Saves a named field mapping for one import target type as JSON text, with a default flag and
 * usage counters, so that the same mapping can be reused across imports.
 */
using Jalvanor.Erp.Models.Entites.Base;
using FreeSql.DataAnnotations;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;

[Description("资料导入字段映射模板")]
[Table(Name = "qwx_data_import_mapping_template")]
[Index("idx_dimt_target_type", "TargetType,TenantId")]
public class DataImportMappingTemplateEntity : BaseEntity
{
    [Description("模板名称")]
    [Column(DbType = "varchar(64)", IsNullable = true)]
    public string TemplateName { get; set; } = string.Empty;

    [Description("适用导入目标")]
    [Column(DbType = "varchar(32)", IsNullable = true)]
    public string TargetType { get; set; } = string.Empty;

    [Description("映射JSON")]
    [Column(DbType = "text", IsNullable = true)]
    public string MappingJson { get; set; } = string.Empty;

    /// <summary>
    /// The index on TargetType and TenantId is not unique, so the schema itself does not stop
    /// several templates of one target type from all having IsDefault set.
    /// </summary>
    [Description("是否默认模板")]
    [Column(IsNullable = true)]
    public bool IsDefault { get; set; }

    [Description("使用次数")]
    [Column(IsNullable = true)]
    public int UseCount { get; set; }

    [Description("最近使用时间")]
    [Column(IsNullable = true)]
    public DateTime? LastUsedTime { get; set; }

    [Description("备注")]
    [Column(DbType = "varchar(256)", IsNullable = true)]
    public string Remark { get; set; } = string.Empty;
}
