/*
 * Turns a modal into an awaitable prompt: ShowAsync resets the title, content and remark, opens
 * the dialog and returns the task of a new TaskCompletionSource. OnOkClick or OnCancelClick later
 * completes that task when the user closes the dialog.
 */
using AntDesign;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Shared.Components
{
    /// <summary>
    /// 审核确认弹窗：多行意见输入，固定在当前页面 DOM（Modal），
    /// 供需要显示审核意见输入框的页面共用。
    /// </summary>
    public partial class AuditConfirmModal : ComponentBase
    {
        private bool _visible;
        private TaskCompletionSource<(bool ok, string remark)>? _tcs;
        private string _title = "审核确认";
        private string _content = "";
        private string _remark = "";

        /// <summary>
        /// 显示弹窗并等待用户确认/取消
        /// </summary>
        /// <returns>(ok, remark) - ok=true表示确定，remark为审核意见</returns>
        public Task<(bool ok, string remark)> ShowAsync(string title, string content)
        {
            _title = title;
            _content = content;
            _remark = "";
            _visible = true;
            _tcs = new TaskCompletionSource<(bool ok, string remark)>();
            StateHasChanged();
            return _tcs.Task;
        }

        private void OnOkClick()
        {
            _visible = false;
            // Completes the pending ShowAsync with ok true and the trimmed remark. A null remark
            // becomes an empty string.
            _tcs?.TrySetResult((true, _remark?.Trim() ?? ""));
            StateHasChanged();
        }

        private void OnCancelClick()
        {
            _visible = false;
            // Cancelling always yields an empty remark, whatever the user typed.
            _tcs?.TrySetResult((false, ""));
            StateHasChanged();
        }
    }
}
