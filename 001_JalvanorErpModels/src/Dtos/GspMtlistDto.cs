using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Models.Dtos;

/// <summary>
/// gsp_gn_设备仪器-校准-明细表 实体Dto
/// </summary>
[Table(DisableSyncStructure = true)]
public class GspMtlistDto : GspMtlistEntity
{
}
