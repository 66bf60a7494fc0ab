/*
 * Reuses SYbdirectoryversionEntity unchanged as a DTO, exempt from FreeSql table sync.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Models.Dtos
{
    [Table(DisableSyncStructure = true)]
    public class SYbdirectoryversionDto : SYbdirectoryversionEntity
    {

    }
}
