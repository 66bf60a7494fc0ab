/*
 * Pairs one RtnoutMainDto header with its RtnoutListDto detail lines; Details starts as an empty
 * list, while Main starts null.
 */
using System.Collections.Generic;
using FreeSql.DataAnnotations;

namespace Jalvanor.Erp.Models.Dtos
{
    [Table(DisableSyncStructure = true)]
    public class RtnoutInfoDto
    {
        public RtnoutMainDto Main { get; set; }
        public List<RtnoutListDto> Details { get; set; } = new List<RtnoutListDto>();
    }
}
