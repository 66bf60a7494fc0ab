/*
 * A POS stock-alert row with two derived flags that classify its stock level.
 */
using Jalvanor.Erp.Models.Common.Enums;

namespace Jalvanor.Erp.Models.Dtos;

public class PosLowStockItemDto
{
    public string GoodCode { get; set; } = string.Empty;

    public string GoodName { get; set; } = string.Empty;

    public string Spec { get; set; } = string.Empty;

    public string Unit { get; set; } = string.Empty;

    public string Factory { get; set; } = string.Empty;

    public string GoodBarCode { get; set; } = string.Empty;

    public int StockQuantity { get; set; }

    public int WarningStockQuantity { get; set; }

    public decimal SalePrice { get; set; }

    public GoodsType GoodType { get; set; }

    public bool IsOutOfStock => StockQuantity <= 0;

    /// <summary>
    /// Never true together with IsOutOfStock, and a warning level of 0 turns it off; stock 3 with
    /// warning 5 is low, stock 0 is out, and stock 3 with warning 0 is neither.
    /// </summary>
    public bool IsLowStock => StockQuantity > 0 && WarningStockQuantity > 0 && StockQuantity <= WarningStockQuantity;
}
