/*
 * Pairs one BuyinMainDto header with its BuyinListDto detail rows, and the detail list starts
 * empty.
 */
using FreeSql.DataAnnotations;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Dtos;

[Table(DisableSyncStructure = true)]
public class BuyinInfoDto
{
    public BuyinMainDto Main { get; set; }

    public List<BuyinListDto> Details { get; set; } = [];
}
