/*
 * Maps a print template record: its module, name, file name, local path and remote URL, plus flags
 * for default, editable and deletable.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;
[Table(Name = "ralnelia_base_print_template_setting")]
public class PrintTemplateSettingEntity:BaseEntity
{
    [Column(DbType="varchar(64)", IsNullable = true)]
    [Description("模块名")]
    public string ModuleName { get; set; }
    [Column(DbType = "varchar(64)", IsNullable = true)]
    [Description("模板名")]
    public string TemplateName { get; set; }
    [Column(DbType = "varchar(64)", IsNullable = true)]
    [Description("模板文件名")]
    public string TemplateFileName { get; set; }
    [Column(DbType = "varchar(256)", IsNullable = true)]
    [Description("模板文件路径")]
    public string TemplateFilePath { get; set; }
    [Column(DbType = "varchar(256)", IsNullable = true)]
    [Description("模板文件Url")]
    public string TemplateFileRemoteUrl { get; set; }
    /// <summary>
    /// The three flags carry no DbType, so FreeSql picks the column type from bool; all start
    /// false.
    /// </summary>
    [Column(IsNullable = true)]
    public bool IsDefault { get; set; }
    [Column(IsNullable = true)]
    public bool AllowEdit { get; set; }
    [Column(IsNullable = true)]
    public bool AllowDelete { get; set; }
}
