using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Models.Dtos;

/// <summary>
/// GSP_设备维保计划 实体Dto
/// </summary>
[Table(DisableSyncStructure = true)]
public class GspMaintplanDto : GspMaintplanEntity
{
}
