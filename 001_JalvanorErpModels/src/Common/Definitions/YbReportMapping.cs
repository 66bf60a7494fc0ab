using System.Collections.Generic;
using Jalvanor.Erp.Models.Common.Enums;

namespace Jalvanor.Erp.Models.Common.Definitions;

/// <summary>
/// 医保进销存上报映射表（权限唯一源）。
/// 规范：工作流程/11.准备工作/2.药店进销存/医保对接开发方案-药店进销存.md §6（涉及医保）
///   · 进货        → Buy(11) + StockChange(31)
///   · 退货        → RBuy(12) + StockChange(31)
///   · 医保销售    → Sale(21) + Feedetail(24)     # 退药仅 RSale(22)，取药明细含自费+医保两条
///   · 定点医渑院采购验收 → Buy(11)+StockChange(31)+Sale(21)+Feedetail(24)+RSale(22)
/// 注意：基础信息/库存盘点/校正归属 1701 药品进销存(doc1），不在医保 190 的 1-32 上报范围（§7.2）。
/// </summary>
public static class YbReportMapping
{
    /// <summary>
    /// 某单据种类需向医保上报的报表种类清单；未接入医保上报的种类返回空集（永不加队列）。
    /// </summary>
    public static IReadOnlyList<YbReportType> Get(OrderType orderType)
    {
        // Returns an empty list rather than null for unmapped types, so callers can iterate the
        // result without a null check.
        return Map.TryGetValue(orderType, out var reports) ? reports : [];
    }

    /// <summary>
    /// True exactly when Get returns a non-empty list, since every entry in Map has at least one
    /// report type.
    /// </summary>
    public static bool NeedReport(OrderType orderType) => Map.ContainsKey(orderType);

    /// <summary>
    /// 黑龙江医保定点医渐/零售药店渠道号。
    /// 规范：医保对接开发方案-药店进销存.md §3.3 HLJPC AreaCode；
    ///       190教材 信息1-医保业务交易说明 (1)省份地区渠道授权信息：黑龙江省 HLJ / PC。
    /// 权威试点省范蘖：仅 黑龙江(HLJ/PC)；个别地市(哈尔滨 HRB/AP、大庆 DQ/AP)为 AP，
    /// 新增省份时须到 190教材 信息1 节 (1) 授权表中逐行确认，不得凭记忆猜前缀。
    /// 缺省 HLJ：个别地市上线前需按 190教材 信息1 节 (1) 授权表新增对应映射。
    /// 历史 PO 兼容：ybareatypecode/ybareacode 字段仍叫 YBAREATYPECODE/YBAREACODE（仅值变更），
    /// 三参均来自 AddArea 返回（ProPharmacyArea rs.Data）。
    /// </summary>
    public const string AreaHeiLongJiang = "HLJ";

    /// <summary>
    /// 单据上报映射全表；⚠️ 归属/项目编码来自规范 §6，修改前先核规范。
    /// TC 采购退货与药店退给供应商共用销退 RBuy(12)；RK 采购入库不含退药 RSale(22)。
    /// </summary>
    private static readonly Dictionary<OrderType, YbReportType[]> Map = new()
    {
        [OrderType.RK] = [YbReportType.Buy, YbReportType.StockChange],
        [OrderType.TC] = [YbReportType.RBuy, YbReportType.StockChange],
        [OrderType.XS] = [YbReportType.Sale, YbReportType.Feedetail],
        [OrderType.TR] = [YbReportType.RSale]
    };
}
