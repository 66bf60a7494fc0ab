/*
 * Drives a two-step revert dialog for an import batch. OpenAsync loads a preview of what the
 * revert would touch. The user then picks a mode and types the confirmation word, and
 * OnConfirmClick sends the revert and notifies the parent. Visible, Loading and Executing feed the
 * markup, and the async methods call StateHasChanged around their awaits so the dialog re-renders
 * mid-operation.
 */
using AntDesign;
using Microsoft.AspNetCore.Components;
using Jalvanor.Erp.Models.Common.DataPort;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.DataPort;

namespace Jalvanor.Erp.Windows.Service.Shared.DataPort;

/// <summary>
/// 撤销批次导入弹框（code-behind）
/// </summary>
public partial class RevertBatchModal
{
    /// <summary>
    /// 用户必须输入的确认词
    /// </summary>
    private const string ConfirmKeyword = "我确定";

    // ─── 状态 ────────────────────────────────────────────────────────
    private bool Visible;
    private bool Loading;
    private bool Executing;
    /// <summary>
    /// Set by OpenAsync and read by OnConfirmClick, so OpenAsync must run before any revert.
    /// </summary>
    private string CurrentBatchId = string.Empty;
    private string BatchFileName = string.Empty;
    private RevertBatchPreviewDto? Preview;

    /// <summary>
    /// 当前选中的撤销方式：Auto=安全（只删未改）、Manual=强制（连改也删）
    /// </summary>
    private string Mode = "Auto";

    /// <summary>
    /// 用户在输入框里填的确认词
    /// </summary>
    private string ConfirmText = string.Empty;

    /// <summary>
    /// 撤销成功后通知父组件刷新列表用（可选）
    /// </summary>
    [Parameter] public EventCallback OnReverted { get; set; }

    [Inject] private AppMessageService Message { get; set; } = default!;
    [Inject] private DataImportService ImportService { get; set; } = default!;

    /// <summary>
    /// 计算属性：执行按钮是否可用
    /// - 必须有预览数据
    /// - 必须文字匹配确认词
    /// </summary>
    private bool CanExecute =>
        Preview is not null
        && Preview.UnchangedCount + Preview.ChangedCount + Preview.OrphanCount > 0
        && (Mode == "Auto" || (Preview.ChangedCount == 0 || Mode == "Manual"))
        && ConfirmText == ConfirmKeyword;

    // ─── 公开方法 ──────────────────────────────────────────────────

    /// <summary>
    /// 打开撤销预览弹框
    /// </summary>
    public async Task OpenAsync(string batchId, string? fileName = null)
    {
        // An empty batchId leaves the dialog closed and every field untouched.
        if (string.IsNullOrEmpty(batchId)) return;
        CurrentBatchId = batchId;
        BatchFileName = fileName ?? string.Empty;
        // Clearing the preview, typed word and mode keeps a previous batch's answers from carrying
        // over.
        Preview = null;
        ConfirmText = string.Empty;
        Mode = "Auto";

        Visible = true;
        Loading = true;
        // Renders the loading state before the preview await.
        StateHasChanged();

        try
        {
            Preview = await ImportService.PreviewRevertBatchAsync(batchId);
        }
        catch (Exception ex)
        {
            await Message.Error("分析批次失败：" + ex.Message);
            // On failure the dialog closes and Preview stays null, so CanExecute stays false.
            Visible = false;
        }
        finally
        {
            Loading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// 用户确认后执行撤销
    /// </summary>
    private async Task OnConfirmClick()
    {
        // CanExecute needs a preview with at least one unchanged, changed or orphan row, and typed
        // text equal to ConfirmKeyword. It also needs a mode of Auto or Manual, unless
        // ChangedCount is zero.
        if (!CanExecute) return;

        Executing = true;
        StateHasChanged();

        try
        {
            // Reason embeds the chosen mode, for example ending in "(Manual)".
            var result = await ImportService.RevertBatchAsync(new RevertBatchParam
            {
                BatchId = CurrentBatchId,
                Mode = Mode,
                Reason = "用户在历史页面手动触发撤销 (" + Mode + ")"
            });

            await Message.Success(result.Message);
            Visible = false;
            if (OnReverted.HasDelegate)
                await OnReverted.InvokeAsync();
        }
        catch (Exception ex)
        {
            // On failure the dialog stays open with its preview and typed word, so the user can
            // retry.
            await Message.Error("撤销失败：" + ex.Message);
        }
        finally
        {
            Executing = false;
            StateHasChanged();
        }
    }

    private void OnCancelClick()
    {
        // Mode is not reset here; OpenAsync resets it on the next open.
        Visible = false;
        Preview = null;
        ConfirmText = string.Empty;
    }
}
