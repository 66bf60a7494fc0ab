/*
 * Switches the account set by restarting the locally hosted web service on a background thread.
 * The caller gets Ok = true immediately, which only means the request was accepted. The real
 * outcome shows up later as a reloaded login page and, on failure, a warning dialog. Either
 * failure kind, a failed restart or an exception, rolls the registry DbConnectionSetting back to
 * PreviousDbName and restarts again. The handler itself never writes TargetDbName.
 */
using System;
using System.Threading;
using System.Windows;
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Windows.App.Shell.Services;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    /// <summary>
    /// Action <see cref="BridgeActions.SwitchAccountSet"/> 的处理器（壳侧能力）。
    ///
    /// 在后台重启本地托管的 Web 服务并刷新登录页；重启失败时把
    /// <c>DbConnectionSetting</c> 的 DataBase 回滚为原账套库名后再次重启，并弹出警告。
    /// </summary>
    public class SwitchAccountSetHandler : WebBridgeActionHandler<SwitchAccountSetInput, SwitchAccountSetResult>
    {
        public override string ActionName => BridgeActions.SwitchAccountSet;

        protected override SwitchAccountSetResult Handle(SwitchAccountSetInput input, IShellHost owner)
        {
            // Only TargetDbName is checked here. A missing PreviousDbName is noticed only when a
            // rollback is needed.
            if (input == null || string.IsNullOrWhiteSpace(input.TargetDbName))
                return new SwitchAccountSetResult { Ok = false, Error = "缺少目标账套库名" };

            // 不阻塞桥接调用栈：重启服务与刷新页面放到后台线程执行。
            var thread = new Thread(() => RestartFlow(input, owner))
            {
                IsBackground = true
            };
            thread.Start();
            return new SwitchAccountSetResult { Ok = true };
        }

        /// <summary>后台执行：重启服务 → 刷新登录页 / 失败时回滚并弹警告。</summary>
        private static void RestartFlow(SwitchAccountSetInput input, IShellHost owner)
        {
            try
            {
                // GetResult blocks this background thread until the restart finishes; progress
                // messages are discarded.
                var info = WebServiceController.RestartAsync(msg => { }).GetAwaiter().GetResult();
                if (info.Ok)
                {
                    if (owner != null) owner.ReloadLoginPage();
                }
                else
                {
                    // 重启失败：回滚原账套并重启，再刷新登录页并提示。
                    var writeBack = TryRollbackAndRestart(input.PreviousDbName);
                    // The login page is reloaded after the rollback attempt, whether or not the
                    // rollback worked.
                    if (owner != null) owner.ReloadLoginPage();
                    // TryRollbackAndRestart returns null on success, so null selects the message
                    // saying the original account set was restored.
                    if (writeBack == null)
                        ShowWarning("切换账套「" + (input.TargetDisplayName ?? input.TargetDbName) + "」失败，已自动回到原账套。\n\n原因：" + (info.Error ?? "未知"));
                    else
                        ShowWarning("切换账套失败，且自动回滚也未成功：" + writeBack + "\n\n请在壳「系统设置」中检查服务状态。");
                }
            }
            catch (Exception ex)
            {
                var writeBack = TryRollbackAndRestart(input.PreviousDbName);
                if (owner != null) owner.ReloadLoginPage();
                ShowWarning("切换账套过程中发生异常：" + ex.Message + (writeBack == null ? "\n已自动回到原账套。" : "\n且自动回滚未成功：" + writeBack));
            }
        }

        /// <summary>
        /// 失败回滚：把注册表 DataBase 写回 previousDbName 后重启服务。返回 null 表示回滚成功。
        /// </summary>
        private static string TryRollbackAndRestart(string previousDbName)
        {
            // Returns error text instead of null, so the caller shows the message that the
            // rollback failed.
            if (string.IsNullOrWhiteSpace(previousDbName)) return "未提供原账套库名";
            try
            {
                var reg = new RegistryConfig<DbConnectionSettingDto>("DbConnectionSetting");
                // Only DataBase is changed on the setting that was read; the other connection
                // fields are saved back as they were.
                var setting = reg.Value;
                if (setting == null) return "读取数据库连接配置失败";
                setting.DataBase = previousDbName;
                new RegistryConfig<DbConnectionSettingDto>(setting, "DbConnectionSetting").Save();

                // The second restart decides the result: null only if it succeeds, otherwise its
                // error text.
                var info = WebServiceController.RestartAsync(msg => { }).GetAwaiter().GetResult();
                return info.Ok ? null : "回滚后重启仍失败: " + (info.Error ?? "未知");
            }
            catch (Exception ex)
            {
                return "回滚异常: " + ex.Message;
            }
        }

        /// <summary>WPF 警告弹窗：BeginInvoke 到 Dispatcher，不阻塞调用线程。</summary>
        private static void ShowWarning(string text)
        {
            try
            {
                var app = System.Windows.Application.Current;
                // Without a WPF Application there is nowhere to show the dialog, and the warning
                // is dropped.
                if (app == null) return;
                app.Dispatcher.BeginInvoke(new Action(() =>
                    MessageBox.Show(text, "切换账套", MessageBoxButton.OK, MessageBoxImage.Exclamation)));
            }
            catch { /* ignore */ }
        }
    }
}
