/*
 * Exposes the stock change detail entity as a DTO, unchanged and with no members added.
 */
using Jalvanor.Erp.Models.Entites;
using FreeSql.DataAnnotations;

namespace Jalvanor.Erp.Models.Dtos
{
    [Table(DisableSyncStructure = true)]
    public class StockChangeDetailDto : StockChangeDetailEntity
    {
    }
}
