/*
 * Plain data shapes for mobile goods endpoints: a sync row, a detail row that extends the sync row
 * with batch stock lines, a 30-day sales trend, and a page of trace-code rows carrying a total.
 * The types hold no logic. String and list properties start as "" or empty lists, so they
 * serialize as empty values rather than null unless a caller assigns null. Only the dates on trace
 * and batch rows, and a batch's Location, are declared nullable.
 */
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile;

// ==== 基础 DTO ====
public class MobileGoodsSyncDto
{
    public Guid Id { get; set; }
    public string GoodCode { get; set; } = "";
    public string BarCode { get; set; } = "";
    public string Name { get; set; } = "";
    public string Spec { get; set; } = "";
    public string Manufacturer { get; set; } = "";
    public string Category { get; set; } = "";
    public decimal RetailPrice { get; set; }
    public decimal StockQty { get; set; }
    public DateTime LastModified { get; set; }
    public bool IsDeleted { get; set; }
}

// ==== 商品详情 ====
public class MobileGoodsDetailDto : MobileGoodsSyncDto
{
    /// <summary>
    /// Inherits every sync field, so a detail response carries the sync columns plus these
    /// per-batch stock rows.
    /// </summary>
    public List<BatchStockItem> Batches { get; set; } = new();
    public string Unit { get; set; } = "";
    public string CategoryName { get; set; } = "";
}

public class MobileGoodsSalesTrendDto
{
    public decimal Total30d { get; set; }
    public decimal DailyAvg { get; set; }
    public int ChangePercent { get; set; }
    /// <summary>
    /// One decimal per bar as filled by the producer; the class itself fixes no length.
    /// </summary>
    public List<decimal> Bars { get; set; } = new();
    public string Unit { get; set; } = "";
}

public class MobileGoodsTraceCodesDto
{
    public int Total { get; set; }
    /// <summary>
    /// Total is set separately from Items, so it can hold an overall count larger than this page's
    /// rows.
    /// </summary>
    public List<MobileGoodsTraceCodeRow> Items { get; set; } = new();
}

// ==== 溯源码（流水） ====
public class MobileGoodsTraceCodeRow
{
    public string MonCode { get; set; } = "";
    public string BatchNo { get; set; } = "";
    public DateTime? OpTime { get; set; }
    public string OpCode { get; set; } = "";
    public string OpName { get; set; } = "";
}

// ==== 批次库存 ====
public class BatchStockItem
{
    public Guid BatchId { get; set; }
    public string BatchNo { get; set; } = "";
    public DateTime? ExpireDate { get; set; }
    public DateTime? MftDate { get; set; }
    public decimal StockQty { get; set; }
    /// <summary>
    /// Declared nullable, unlike the other strings here, so a batch with no location serializes as
    /// null.
    /// </summary>
    public string? Location { get; set; }
}
