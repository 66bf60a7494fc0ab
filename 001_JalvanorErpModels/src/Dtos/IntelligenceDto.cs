/*
 * Return shape that holds only a list of goods images.
 */
using FreeSql.DataAnnotations;
using System.Collections.Generic;
namespace Jalvanor.Erp.Models.Dtos;
/// <summary>
/// 新增监管器的智能体字段的返回值dto
/// </summary>
[Table(DisableSyncStructure = true)]
public class IntelligenceDto
{
    /// <summary>
    /// Has no default list, so it is null until set.
    /// </summary>
    public List<GoodsBaseinfoImageDto> GoodImage { get; set; }
}
