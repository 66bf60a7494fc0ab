/*
 * Exposes the chai-ling history entity's fields unchanged as a DTO; FreeSql structure sync is
 * disabled for it.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Models.Dtos
{
    [Table(DisableSyncStructure = true)]
    public class GoodsChaiLingHistoryDto : GoodsChaiLingHistoryEntity
    {
    }
}
