/*
 * Maps an OrderType to a Chinese display label and an Ant Design tag colour for showing order
 * types in the UI.
 */
using Jalvanor.Erp.Models.Common.Enums;

namespace Jalvanor.Erp.Windows.Service.Services;

/// <summary>订单类型:标签文本 + 标签色(antd)。</summary>
public static class OrderTypeHelper
{
    /// <summary>
    /// Any type not listed shows as "-".
    /// </summary>
    public static string GetText(OrderType orderType)
    {
        return orderType switch
        {
            OrderType.PurchaseOrder => "采购订货单",
            OrderType.PurchaseReceive => "采购验收单",
            OrderType.WarehouseEntry => "入库单",
            OrderType.PurchaseReturn => "采购退出单",
            OrderType.SalesOrder => "销售单",
            OrderType.SalesReturn => "销售退入单",
            OrderType.InventoryCount => "盘点单",
            OrderType.ClearanceStock => "销毁出库单",
            OrderType.Sales => "发货单",
            OrderType.SalesSaleReturn => "发货退入单",
            OrderType.PriceAdjustment => "成本价调价单",
            OrderType.DisassembleGoods => "拆零单",
            OrderType.PurchaseRefuse => "拒收单",
            _ => "-"
        };
    }

    /// <summary>
    /// Fewer types have colours than labels: Sales, SalesSaleReturn and PurchaseRefuse have a label
    /// but get "default", as does any unlisted type; PurchaseOrder and SalesOrder share blue, and
    /// PurchaseReturn and ClearanceStock share red.
    /// </summary>
    public static string GetColor(OrderType orderType)
    {
        return orderType switch
        {
            OrderType.PurchaseOrder => "blue",
            OrderType.WarehouseEntry => "green",
            OrderType.PurchaseReceive => "cyan",
            OrderType.PurchaseReturn => "red",
            OrderType.SalesOrder => "blue",
            OrderType.SalesReturn => "orange",
            OrderType.InventoryCount => "purple",
            OrderType.ClearanceStock => "red",
            OrderType.DisassembleGoods => "geekblue",
            OrderType.PriceAdjustment => "gold",
            _ => "default"
        };
    }
}
