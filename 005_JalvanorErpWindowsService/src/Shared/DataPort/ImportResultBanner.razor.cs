/*
 * Turns an import batch result's status string into a CSS class, icon and title for the banner,
 * and passes the banner's button clicks on to the parent's callbacks, giving the batch id to the
 * detail callback.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Jalvanor.Erp.Models.Common.DataPort;

namespace Jalvanor.Erp.Windows.Service.Shared.DataPort;

/// <summary>
/// 导入结果横幅组件
/// </summary>
public partial class ImportResultBanner : ComponentBase
{
    /// <summary>
    /// 导入结果
    /// </summary>
    [Parameter]
    public ImportBatchResult? Result { get; set; }

    /// <summary>
    /// 查看详情按钮点击回调
    /// </summary>
    [Parameter]
    public EventCallback<string> OnViewDetail { get; set; }

    /// <summary>
    /// 再次导入按钮点击回调
    /// </summary>
    [Parameter]
    public EventCallback OnReset { get; set; }

    /// <summary>
    /// 是否显示「再次导入」按钮
    /// </summary>
    [Parameter]
    public bool ShowResetButton { get; set; } = true;

    /// <summary>
    /// A null result or an unrecognised status falls back to the "partial" style, while the icon
    /// and title use neutral "info" and "import complete" defaults.
    /// </summary>
    private string StatusClass => Result?.Status switch
    {
        "Success" => "success",
        "PartialSuccess" => "partial",
        "Failed" => "failed",
        "Aborted" => "aborted",
        _ => "partial"
    };

    private string StatusIcon => Result?.Status switch
    {
        "Success" => "✅",
        "PartialSuccess" => "⚠\uFE0F",
        "Failed" => "❌",
        "Aborted" => "🚫",
        _ => "ℹ\uFE0F"
    };

    private string StatusTitle => Result?.Status switch
    {
        "Success" => "导入成功",
        "PartialSuccess" => "部分成功",
        "Failed" => "导入失败",
        "Aborted" => "整批中止",
        _ => "导入完成"
    };

    private async Task OnViewDetailClickInternal()
    {
        // No detail event is raised when there is no result or its batch id is null.
        if (Result?.BatchId != null)
        {
            await OnViewDetail.InvokeAsync(Result.BatchId);
        }
    }

    private async Task OnResetClickInternal()
    {
        // The reset click is always passed on, with no check on the result.
        await OnReset.InvokeAsync();
    }
}
