/*
 * Shapes one sellable stock batch as a POS search returns it: goods identity, codes and prices
 * merged with one batch's id, number, expiry date, stock and supplier. Beside it,
 * PosBatchNoResultReason holds two fixed messages for an empty search. One is for when no sellable
 * stock exists at all, and one is for when stock exists but nothing matches; they are passed
 * through as they stand.
 */
using System;
using Jalvanor.Erp.Models.Common.Enums;

namespace Jalvanor.Erp.Models.Dtos;

public class PosSellableBatchDto
{
    public string GoodCode { get; set; } = string.Empty;

    public string GoodBarCode { get; set; } = string.Empty;

    /// <summary>助记码</summary>
    public string DoCode { get; set; } = string.Empty;

    public string GoodName { get; set; } = string.Empty;

    public string ProductName { get; set; } = string.Empty;

    public string Spec { get; set; } = string.Empty;

    public string Unit { get; set; } = string.Empty;

    public string ChaiLingUnit { get; set; } = string.Empty;

    public int DrugType { get; set; }

    public GoodsType GoodType { get; set; }

    public string Factory { get; set; } = string.Empty;

    public bool IsAllowChaiLing { get; set; }

    public decimal SalePrice { get; set; }

    public decimal MemberPrice { get; set; }

    /// <summary>
    /// ChaiLingSalePrice and ChaiLingUnit sit beside the whole-unit SalePrice and Unit, so one row
    /// carries prices for both ways of selling.
    /// </summary>
    public decimal ChaiLingSalePrice { get; set; }

    public Guid BatchId { get; set; }

    public string BatchNo { get; set; } = string.Empty;

    public DateTime UsefulDate { get; set; }

    public int StockQuantity { get; set; }

    public string SupplierId { get; set; } = string.Empty;

    public string SupplierName { get; set; } = string.Empty;

    public bool IsChaiLing { get; set; }
}

/// <summary>
/// 批号查询零结果的原因（前端原样显示）
/// </summary>
public static class PosBatchNoResultReason
{
    /// <summary>没有可销售的库存批次</summary>
    public const string NoSellableStock = "当前没有可销售的库存批次";
    /// <summary>有库存，但关键词/条码未匹配</summary>
    public const string BarcodeNotFound = "未找到匹配的商品";
}
