using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos;

/// <summary>
/// GSP_质量档案 实体Dto
/// </summary>
[Table(DisableSyncStructure = true)]
public class GspQualityfilesDto : GspQualityfilesEntity
{
    /// <summary>
    /// 商品名称
    /// </summary>
    [Description("商品名称")]
    public string GoodName { get; set; } = string.Empty;
}
