/*
 * Code-behind for a read-only Blazor view of one traced code's details, where the bound Model is
 * shown through two helpers that turn status letters into labels and badge colours and blank
 * fields into a dash.
 */
using Microsoft.AspNetCore.Components;
using Top.Api.Response;
using static Top.Api.Response.AlibabaAlihealthDrugtraceTopLsydQueryCodedetailResponse;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

/// <summary>追溯码详情视图（只读展示）。</summary>
public partial class TraceCodeDetailView : ComponentBase
{
    [Parameter] public CodeFullInfoDtoDomain? Model { get; set; }

    /// <summary>
    /// Unlisted non-blank codes show their raw letter, and blank ones show "未知". Both get a gray
    /// badge.
    /// </summary>
    private static (string Text, string Badge) MapStatus(string? s) => s switch
    {
        "A" => ("已激活", "green"),
        "I" => ("已核注", "blue"),
        "O" => ("已核销", "orange"),
        "X" => ("已销毁", "red"),
        "N" => ("已停用", "gray"),
        "C" => ("已注销", "red"),
        "E" => ("码不存在", "gray"),
        "B" => ("申请未激活", "gold"),
        _ => (string.IsNullOrWhiteSpace(s) ? "未知" : s!, "gray"),
    };

    /// <summary>
    /// Null, empty or whitespace-only text becomes "—", so "  " becomes "—".
    /// </summary>
    private static string V(string? s) => string.IsNullOrWhiteSpace(s) ? "—" : s!;
}
