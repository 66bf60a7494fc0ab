using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Models.Dtos;

/// <summary>
/// GSP_保洁工具清洗 实体Dto
/// </summary>
[Table(DisableSyncStructure = true)]
public class GspDressupbucketDto : GspDressupbucketEntity
{
}
