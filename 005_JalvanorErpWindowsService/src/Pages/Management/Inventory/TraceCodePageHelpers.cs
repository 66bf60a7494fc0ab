/*
 * Maps order types, goods types and audit statuses to a colour name, and for orders and audits
 * also a Chinese display label, for rendering on management pages. Each method is a stateless
 * switch expression, so the methods can be called in any order. Values not listed fall back to the
 * colour "default".
 */
using Jalvanor.Erp.Models.Common.Enums;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Inventory;

/// <summary>
/// Management 页面共用的渲染辅助方法
/// （订单类型 / 商品类型 / 审核状态 的颜色与文案）。
/// </summary>
internal static class TraceCodePageHelpers
{
    /// <summary>
    /// Several order types share a colour (PurchaseOrder, Sale and Issue are all "blue"), so only
    /// the label tells them apart. An unlisted value keeps the "default" colour and shows its enum
    /// name as the label.
    /// </summary>
    public static (string Color, string Label) GetOrderTypeStyle(OrderType ot) => ot switch
    {
        OrderType.None => ("default", "—"),
        OrderType.PurchaseOrder => ("blue", "采购订货"),
        OrderType.PurchaseReceipt => ("cyan", "采购收货"),
        OrderType.Instock => ("green", "入库"),
        OrderType.PurchaseReturn => ("red", "采购退出"),
        OrderType.Sale => ("blue", "销售"),
        OrderType.SaleReturn => ("orange", "销售退入"),
        OrderType.Check => ("purple", "盘点"),
        OrderType.Destroy => ("red", "销毁"),
        OrderType.Issue => ("blue", "发货"),
        OrderType.IssueReturn => ("orange", "发货退入"),
        OrderType.FlushRetailBalance => ("gold", "成本变更"),
        OrderType.BreakageChange => ("geekblue", "拆零"),
        OrderType.CheckProfitAndLoss => ("orange", "损溢"),
        OrderType.ImportData => ("default", "数据导入"),
        _ => ("default", ot.ToString()),
    };

    /// <summary>
    /// The parameter is nullable: null goes to the discard arm and gets "default", the same colour
    /// as GoodsType.Other.
    /// </summary>
    public static string GetGoodTypeColor(GoodsType? goodType) => goodType switch
    {
        GoodsType.Medicine => "blue",
        GoodsType.Adjuvant => "green",
        GoodsType.Consumable => "cyan",
        GoodsType.PendingReturn => "lime",
        GoodsType.Service => "purple",
        GoodsType.Handcraft => "orange",
        GoodsType.Gift => "gold",
        GoodsType.OTC => "magenta",
        GoodsType.Medical => "geekblue",
        GoodsType.Cosmetic => "volcano",
        GoodsType.Other => "default",
        _ => "default",
    };

    /// <summary>
    /// An unlisted status shows its ToString text, which is the member name, or the number if the
    /// value is not a defined member.
    /// </summary>
    public static (string Color, string Label) GetAuditStatusStyle(AuditStatus status) => status switch
    {
        AuditStatus.NoAudit => ("default", "未审核"),
        AuditStatus.Audited => ("green", "已审核"),
        AuditStatus.AuditedFail => ("red", "审核失败"),
        _ => ("default", status.ToString()),
    };
}
