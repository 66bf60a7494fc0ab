using System.ComponentModel;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;

namespace Jalvanor.Erp.Models.Entites;

/// <summary>
/// pos_receipt_template 表映射实体（小票样式模板）
/// </summary>
[Table(Name = "ralnelia_base_receipt_template")]
public class PosReceiptTemplateEntity : BaseEntity
{
    /// <summary>
    /// 票据类型：Sale=销售小票，Refund=退款小票
    /// </summary>
    [Column(DbType="varchar(32)", IsNullable = true)]
    [Description("票据类型")]
    public string ReceiptType { get; set; }

    /// <summary>
    /// 模板名称
    /// </summary>
    [Column(DbType="varchar(64)", IsNullable = true)]
    [Description("模板名称")]
    public string TemplateName { get; set; }

    /// <summary>
    /// 配置JSON（ReceiptTemplateConfigDto）
    /// </summary>
    [Column(DbType = "text", IsNullable = true)]
    [Description("配置JSON")]
    public string ConfigJson { get; set; }

    /// <summary>
    /// 是否启用（当前生效模板）
    /// </summary>
    [Column(DbType="tinyint(1)", IsNullable = true)]
    [Description("是否启用")]
    public bool IsEnabled { get; set; } = true;
}
