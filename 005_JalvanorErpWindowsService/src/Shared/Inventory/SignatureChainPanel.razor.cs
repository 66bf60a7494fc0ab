/*
 * Keeps the signature list the parent passes in and decides, per role, whether signing is allowed:
 * Counter first, Reviewer once a Counter entry exists, Auditor once both exist. Role presence uses
 * Any over Chain, so entry order and duplicates do not matter. The panel never changes Chain
 * itself. A click only forwards the role string through OnSign, so the next step unlocks only
 * after the parent passes an updated Chain.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AntDesign;
using Jalvanor.Erp.Models.Params;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Shared.Inventory;

/// <summary>
/// 盘点签名链面板 —— GSP 合规要求的"录入 → 复核 → 审核"三步操作序列可视化。
///
/// 用法：
/// <code>
///   <SignatureChainPanel Chain="@recheck.Chain"
///                        OnSign="@HandleSign"
///                        EnableCurrentUserSign="@CanUserSign" />
/// </code>
///
/// </summary>
public partial class SignatureChainPanel
{
    /// <summary>签名链数据源（按 SignRole 区分）</summary>
    [Parameter] public List<InventorySignatureDto> Chain { get; set; } = new();

    /// <summary>点击"签名"按钮的回调，由父组件处理弹窗 + 后端调用</summary>
    [Parameter] public EventCallback<string> OnSign { get; set; }

    /// <summary>当前登录用户是否有权对当前单据签字</summary>
    [Parameter] public bool EnableCurrentUserSign { get; set; } = true;

    /// <summary>可选的备注显示</summary>
    [Parameter] public string? Remark { get; set; }

    private bool HasRole(string role) => Chain.Any(s => s.SignRole == role);

    private bool CanSign(string role)
    {
        if (!EnableCurrentUserSign) return false;
        // 录入：任何人都可以先签
        if (role == "Counter") return true;
        // 复核：必须先有录入人签
        if (role == "Reviewer") return HasRole("Counter");
        // 审核：必须先有复核人签
        if (role == "Auditor") return HasRole("Counter") && HasRole("Reviewer");
        // Any other role string gets false, including a different casing such as "counter",
        // because == compares strings exactly.
        return false;
    }

    /// <summary>显示签名人 + 时间</summary>
    private RenderFragment RenderSignerInfo(string role) => (builder) =>
    {
        // If a role was signed more than once, the entry later in the list is shown, whatever its
        // SignTime. An unsigned role renders nothing.
        var sig = Chain.LastOrDefault(x => x.SignRole == role);
        if (sig == null) return;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sig-signer");
        builder.AddContent(2, $"{sig.SignerName} · {sig.SignTime:yyyy-MM-dd HH:mm}");
        builder.CloseElement();
    };

    /// <summary>异步传递点击回调给父组件</summary>
    private async Task OnSignClick(string role) => await OnSign.InvokeAsync(role);
}
