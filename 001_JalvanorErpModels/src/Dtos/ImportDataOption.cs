using FreeSql.DataAnnotations;
namespace Jalvanor.Erp.Models.Dtos;
/// <summary>
/// 导入数据
/// </summary>
[Table(DisableSyncStructure = true)]
public class ImportDataOption
{
    /// <summary>
    /// Display text of the entity property, paired with EntityPropertyName below.
    /// </summary>
    public string EntityPropertyComment { get; set; }

    /// <summary>
    /// 实体属性名
    /// </summary>
    public string EntityPropertyName { get; set; }

    /// <summary>
    /// 是否必填
    /// </summary>
    public bool IsRequest { get; set; }

    /// <summary>
    /// 码是否唯一
    /// </summary>
    public bool IsUnique { get; set; }
}
