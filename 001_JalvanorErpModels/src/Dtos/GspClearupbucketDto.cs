/*
 * Reuses the clear-up bucket entity as a DTO without adding members.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// FreeSql skips table structure sync for this type.
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class GspClearupbucketDto : GspClearupbucketEntity
    {
    }
}
