/*
 * One page of a sellable-batch search: the rows, total count, page position, an exact single-hit
 * flag, and the reason text when nothing is found.
 */
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Dtos;

public class PosSellableBatchOutcome
{
    public List<PosSellableBatchDto> Items { get; set; } = new();

    public int TotalCount { get; set; }

    public int PageIndex { get; set; } = 1;

    public int PageSize { get; set; } = 10;

    public bool IsExactSingleHit { get; set; }

    public string NoResultReason { get; set; } = string.Empty;
}
