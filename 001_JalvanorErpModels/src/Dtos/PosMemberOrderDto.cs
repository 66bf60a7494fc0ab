/*
 * A member's POS order for display, with header totals and its line items in a list that starts
 * empty. ItemCount and TotalAmount are set separately from Items, and nothing here recomputes them
 * from the lines.
 */
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Dtos;

public class PosMemberOrderDto
{
    public string OrderNo { get; set; } = string.Empty;

    public DateTime OrderTime { get; set; }

    public decimal TotalAmount { get; set; }

    public int ItemCount { get; set; }

    public List<PosMemberOrderItemDto> Items { get; set; } = new();
}

public class PosMemberOrderItemDto
{
    public string GoodCode { get; set; } = string.Empty;

    public string GoodName { get; set; } = string.Empty;

    public string Spec { get; set; } = string.Empty;

    public int Quantity { get; set; }

    public decimal Price { get; set; }

    public decimal Amount { get; set; }
}
