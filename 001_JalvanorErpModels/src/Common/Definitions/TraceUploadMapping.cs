using System.Collections.Generic;
using Jalvanor.Erp.Models.Common.Enums;

namespace Jalvanor.Erp.Models.Common.Definitions;

/// <summary>
/// 追溯上传规则：单据种类（OrderType）→ 码上放心 API / billType / 双侧经营主体来源。
/// 权限唯一源（系统需求规格说明书 §3.1）。
/// </summary>
public sealed class TraceUploadRule
{
    /// <summary>走哪个三方 API：单笔零售走 uploadRetail，进销存/销退走 uploadInOut。</summary>
    public TraceUploadApi Api { get; set; }

    /// <summary>三方 billType 数值。权威来源：规格 §4.1 + 客户端 billType 枚举。</summary>
    public long BillType { get; set; }

    /// <summary>本端（From/发货方）经营主体来源；Retail 的 From 为药店自身。</summary>
    public TraceEntSource From { get; set; }

    /// <summary>对端（To/收货方）来源；Retail 无对端，置 None。</summary>
    public TraceEntSource To { get; set; }

    /// <summary>true=销退报文（isReturn=1），false=正向（isReturn=0）。</summary>
    public bool IsReturn { get; set; }

    /// <summary>调用的三方上传接口类型文本（写入日志 api 列）。</summary>
    public string UploadTypeText => Api == TraceUploadApi.Retail ? "Retail" : "InOutBill";
}

/// <summary>
/// 追溯上传规则注册表。
/// <para>
/// 采购退货（ProductStockFYOutOrder / ProductStockFYOutOrderOld）在三方归类为"销售销退（销退单）"
/// （规格 §3.2：药店退给供应商按"销售销退单"上报）。
/// 零售退货单（productreturn）走 uploadRetail，按零售退货 116 LF 扫码上报。
/// </para>
/// </summary>
public static class TraceUploadMapping
{
    /// <summary>
    /// Order types missing from this map are not uploaded at all, and Get returns null for them. XS
    /// and TR go through the retail API with no counterparty, while RK, TC and XH go through the
    /// in/out bill API with both sides set.
    /// </summary>
    private static readonly Dictionary<OrderType, TraceUploadRule> RuleMap = new()
    {
        // 商品零售出库：扫码上报三方零售销售（规格 §3.1 / §4.1，321）
        [OrderType.XS] = new() { Api = TraceUploadApi.Retail, BillType = 321, From = TraceEntSource.Store, To = TraceEntSource.None, IsReturn = false },

        // 零售退货：uploadRetail 按零售退货 116 LF 扫码上报（规格 §4.2）
        [OrderType.TR] = new() { Api = TraceUploadApi.Retail, BillType = 116, From = TraceEntSource.Store, To = TraceEntSource.None, IsReturn = true },

        // 采购入库 → billType 102（进销存上报单据规则表唯一值，规格 §4.2 / §4.1 / 客户端 BillType.INVENTORY = 102；正式环境曾示例为 26，已废弃，对外必须 102）
        [OrderType.RK] = new() { Api = TraceUploadApi.InOutBill, BillType = 102, From = TraceEntSource.Supplier, To = TraceEntSource.Store, IsReturn = false },

        // 采购退货/拒收 → 规格 §3.2：三方归类"销售销退（销退单）"，药店退给供应商调用销退的报文
        [OrderType.TC] = new() { Api = TraceUploadApi.InOutBill, BillType = 202, From = TraceEntSource.Store, To = TraceEntSource.Supplier, IsReturn = true },

        // 门店互转 → 规格 §3.2：三方归类"调拨单"，两店发货/收货双报调拨业务 205
        [OrderType.XH] = new() { Api = TraceUploadApi.InOutBill, BillType = 205, From = TraceEntSource.Store, To = TraceEntSource.Store, IsReturn = false }
    };

    /// <summary>该单据种类是否接入追溯上传。</summary>
    public static bool NeedUpload(OrderType orderType) => RuleMap.ContainsKey(orderType);

    /// <summary>取上传规则，未接入返回 null。</summary>
    public static TraceUploadRule? Get(OrderType orderType) => RuleMap.TryGetValue(orderType, out var rule) ? rule : null;
}
