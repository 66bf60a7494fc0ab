/*
 * Shows a backup reminder dialog shortly after the host page first renders. It shows only if the
 * user is signed in with the Settings.Backup permission, has not been reminded today in this
 * browser session, has login reminders switched on, has no backup from today and has no backup
 * already running. From the dialog the user can postpone or start a backup at once. The Running
 * flag locks both buttons while that backup is in progress.
 */
using AntDesign;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.Backup;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Jalvanor.Erp.Windows.Service.Shared.Components
{
    public partial class BackupReminderGuard : ComponentBase
    {
        /// <summary>
        /// Key in browser sessionStorage that holds the yyyy-MM-dd date of the last reminder shown.
        /// </summary>
        private const string SessionKey = "ralnelia.backup-remind-date";
        private bool Visible;
        private bool Running;
        private DateTime? LastBackupTime;

        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private ICurrentUser CurrentUser { get; set; } = default!;
        [Inject] private AppMessageService Message { get; set; } = default!;
        [Inject] private AutoBackupService AutoBackup { get; set; } = default!;

        private string LastBackupText =>
            LastBackupTime.HasValue ? LastBackupTime.Value.ToString("yyyy-MM-dd HH:mm") : "从未备份";

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!firstRender)
            {
                return;
            }

            // Runs once, after the first render only, so the 1.5 s wait and the checks never hold
            // up the initial page.
            await Task.Delay(1500);
            await TryRemindAsync();
        }

        private async Task TryRemindAsync()
        {
            try
            {
                if (!CurrentUser.IsAuthenticated || !CurrentUser.HasPermission("Settings.Backup"))
                {
                    return;
                }

                var today = DateTime.Now.ToString("yyyy-MM-dd");
                // A missing or unreadable entry comes back as an empty string, so it never equals
                // today and the checks continue.
                if (await GetSessionValueAsync(SessionKey) == today)
                {
                    return;
                }

                // The backup service calls run through Task.Run, keeping that work off the
                // component's render path.
                var options = await Task.Run(() => AutoBackup.GetOptions());
                if (!options.LoginRemind)
                {
                    return;
                }

                if (await Task.Run(() => AutoBackup.HasBackupToday()))
                {
                    return;
                }

                // 若本机已有备份正在进行，直接跳过弹窗，避免再起一次备份。
                if (DbBackupService.IsBackupRunning)
                {
                    return;
                }

                LastBackupTime = await Task.Run(() => AutoBackup.GetLastBackupTime());
                // Today's date is stored only once the dialog is really shown. An early return at
                // any earlier check leaves later attempts in the same session free to remind.
                await SetSessionValueAsync(SessionKey, today);
                Visible = true;
                StateHasChanged();
            }
            catch
            {
                // 提醒不能影响系统启动
            }
        }

        private void OnLaterClick()
        {
            // Closing is refused while a backup runs, so the dialog stays open until the result
            // arrives.
            if (Running)
            {
                return;
            }
            Visible = false;
        }

        private async Task OnBackupNowClick()
        {
            if (Running)
            {
                return;
            }

            Running = true;
            StateHasChanged();
            try
            {
                var result = await AutoBackup.RunNowAsync(CancellationToken.None);
                if (result.Executed)
                {
                    Visible = false;
                    await Message.Success("备份完成");
                }
                else
                {
                    // When the backup did not execute, the dialog stays open with the service's
                    // message, so the user can try again or postpone.
                    await Message.Error(result.Message);
                }
            }
            catch (Exception ex)
            {
                await Message.Error("备份失败：" + ex.Message);
            }
            finally
            {
                // This runs even after an exception. The handler's completion then re-renders the
                // component with the buttons unlocked.
                Running = false;
            }
        }

        private async Task<string> GetSessionValueAsync(string key)
        {
            try
            {
                return await JS.InvokeAsync<string?>("sessionStorage.getItem", key) ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        private async Task SetSessionValueAsync(string key, string value)
        {
            try
            {
                await JS.InvokeVoidAsync("sessionStorage.setItem", key, value);
            }
            catch
            {
                // 忽略浏览器存储异常
            }
        }
    }
}
