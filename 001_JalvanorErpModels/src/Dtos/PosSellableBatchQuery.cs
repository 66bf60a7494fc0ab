/*
 * Search input for sellable batches: a keyword, an optional goods category, a ChaiLing mode, and
 * paging that defaults to page 1 with 10 rows.
 */
using Jalvanor.Erp.Models.Common.Enums;

namespace Jalvanor.Erp.Models.Dtos;

public class PosSellableBatchQuery
{
    public string Keyword { get; set; } = string.Empty;

    public GoodsType? Category { get; set; }

    public bool IsChaiLing { get; set; }

    public int PageIndex { get; set; } = 1;

    public int PageSize { get; set; } = 10;

    /// <summary>
    /// 当关键字看起来像条码时，先做精确条码匹配。
    /// </summary>
    public bool TryExactBarcodeFirst { get; set; } = true;
}
