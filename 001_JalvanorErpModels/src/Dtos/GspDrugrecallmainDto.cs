using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Models.Dtos;

/// <summary>
/// GSP_药品召回处理 主表的Dto
/// </summary>
[Table(DisableSyncStructure = true)]
public class GspDrugrecallmainDto : GspDrugrecallmainEntity
{
}
