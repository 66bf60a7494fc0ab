using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Shared.Inventory;

/// <summary>
/// 第 N 轮徽标 —— 显示当前是"初盘 / 主盘 / 复盘"以及轮次。
///
/// 用于直观区分不同轮次，便于追溯审计。
///
/// 用法：
///   <RecountBadge IsRecount="@row.IsRecount" Round="@row.Round" />
/// </summary>
public partial class RecountBadge
{
    /// <summary>是否复盘（决定颜色主题）</summary>
    [Parameter]
    public bool IsRecount { get; set; }

    /// <summary>是否主盘（同 IsRecount=false 时本参数才有效，区分"初盘"显示为"主盘"）</summary>
    [Parameter]
    public bool IsParent { get; set; }

    /// <summary>第几轮</summary>
    [Parameter]
    public int Round { get; set; } = 1;

    /// <summary>是否显示文字标签（初盘 / 主盘 / 复盘），默认显示</summary>
    [Parameter]
    public bool ShowLabel { get; set; } = true;

    /// <summary>
    /// IsRecount is tested first, so a row flagged both recount and parent shows as a recount.
    /// </summary>
    private string CssClass =>
        IsRecount ? "recount-badge recount-child" :
        IsParent ? "recount-badge recount-parent" :
        "recount-badge";

    /// <summary>
    /// Uses the same precedence as CssClass; keep the two chains in step or the colour and label
    /// will disagree.
    /// </summary>
    private string Label =>
        IsRecount ? "复盘" :
        IsParent ? "主盘" :
        "初盘";

    /// <summary>
    /// Round is shown unchecked; zero or negative values print as given, e.g. Round 0 gives "第 0
    /// 轮".
    /// </summary>
    private string Title =>
        $"第 {Round} 轮 · {Label}";
}
