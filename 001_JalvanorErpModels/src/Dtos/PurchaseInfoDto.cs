/*
 * Pairs one purchase header with its detail rows; Details starts empty, Main starts null.
 */
using FreeSql.DataAnnotations;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Dtos
{
    [Table(DisableSyncStructure = true)]
    public class PurchaseInfoDto
    {
        public PurchaseMainDto Main { get; set; }
        public List<PurchaseListDto> Details { get; set; } = new List<PurchaseListDto>();
    }
}
