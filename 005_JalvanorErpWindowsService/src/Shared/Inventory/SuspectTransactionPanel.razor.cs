/*
 * Only renders stock transactions the parent has already fetched. A refresh click just raises
 * OnRefresh, so the parent must reload Items and set Loading. GetCssKey maps each transaction type
 * code to the class "out", "in" or "move". Any unlisted code gets "other".
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AntDesign;
using Jalvanor.Erp.Models.Params;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Shared.Inventory;

/// <summary>
/// 可疑交易流水面板 —— 在盘点对比视图里，SKU 层有差异时同步展示库存流水，
/// 药师能直接看到期间的出入库记录，定位差异原因。
///
/// 数据来源：父组件按 SKU + 日期范围查询后传入 List&lt;SuspectTxnDto&gt;，本组件纯渲染。
/// </summary>
public partial class SuspectTransactionPanel
{
    /// <summary>可疑流水数据源（父组件已经按 SKU + 日期范围查询完成）</summary>
    [Parameter] public List<SuspectTxnDto>? Items { get; set; }

    /// <summary>时间范围起始（用于面板标题提示）</summary>
    [Parameter] public DateTime? FromTime { get; set; }

    /// <summary>时间范围结束（用于面板标题提示）</summary>
    [Parameter] public DateTime? ToTime { get; set; }

    /// <summary>加载状态</summary>
    [Parameter] public bool Loading { get; set; }

    /// <summary>刷新按钮回调（让父组件显式重拉数据）</summary>
    [Parameter] public EventCallback OnRefresh { get; set; }

    /// <summary>
    /// When the parent binds no OnRefresh, InvokeAsync on the default callback completes without
    /// doing anything.
    /// </summary>
    private async Task OnRefreshClick() => await OnRefresh.InvokeAsync();

    /// <summary>交易类型的颜色 CSS 类名</summary>
    private static string GetCssKey(string txnType) => txnType switch
    {
        "XS" => "out",
        "POS销售" => "out",
        "CK" => "out",
        "TH" => "in",
        "JH" => "in",
        "SH" => "in",
        "RK" => "in",
        "DB" => "move",
        _ => "other",
    };
}
