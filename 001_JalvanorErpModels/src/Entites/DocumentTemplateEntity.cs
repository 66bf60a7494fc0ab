/*
 * Maps a document template row that pairs a business module name with a configuration stored as
 * JSON text, and either value may be null.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;

/// <summary>
/// 单据模板实体
/// 兼容 FreeSql 实体框架
/// </summary>
[Table(Name = "qwx_base_document_template")]
public class DocumentTemplateEntity : BaseEntity
{
    [Column(DbType = "varchar(64)", IsNullable = true)]
    [Description("业务模块")]
    public string? Module { get; set; }

    [Column(DbType = "text", IsNullable = true)]
    [Description("配置JSON")]
    public string? ConfigJson { get; set; }
}
