/*
 * Handles the bridge's CheckUpdate action by reading the local update configuration, then, on a
 * worker thread, running the bootstrapper self-update check and, only if that reports no error,
 * resolving the latest version manifest. The calling thread waits on a shared event and pumps the
 * WinForms message queue every 50 ms. The worker hands back either a result or an exception
 * through two captured locals, which are read only after the event is set. Every failure path
 * returns HasUpdate false, the current version as both versions, and an Error text rather than
 * throwing.
 */
using System;
using System.Threading;
using Jalvanor.Erp.Bootstrapper;
using Jalvanor.Erp.Windows.App.Services;
using Jalvanor.Erp.Models.WebBridge;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    /// <summary>
    /// 响应 JS 层的 CheckUpdate 调用，执行热更新检查。
    /// 流程：CheckAndApplyAsync（更新 Launcher）→ ResolveAsync（获取最新版本清单），
    /// 全程在后台线程执行，通过 DoEvents 轮询保持界面响应。
    /// </summary>
    public class CheckUpdateHandler : WebBridgeActionHandler<CheckUpdateInput, CheckUpdateResult>
    {
        public override string ActionName => BridgeActions.CheckUpdate;

        protected override CheckUpdateResult Handle(CheckUpdateInput input, IShellHost owner)
        {
            // Fallback reported by the error results below when the configuration cannot be read,
            // or when it carries no version of its own.
            string currentVersion = "0.0.0.0";
            try
            {
                // 先读本地配置，拿到当前版本号
                var client = new UpdateClient();
                var cfg    = client.LoadConfig();
                currentVersion = (cfg.CurrentVersion ?? "0.0.0.0");

                // 在后台线程执行网络请求，同时轮询 DoEvents 保持界面响应
                CheckUpdateResult result     = null;
                Exception         workerEx   = null;

                // Set in the worker's finally block, so the wait loop ends whether the worker
                // returns a result, returns early or throws.
                var done = new ManualResetEventSlim(false);
                // Marked as a background thread, so it does not keep the process alive if the
                // application exits mid-check.
                var t = new Thread(() =>
                {
                    try
                    {
                        // Step 1：检查并自升级 bootstrapper（基础壳本身有无新版）
                        var bootstrapperError = BootstrapperSelfUpdateService.CheckAndApplyAsync()
                            .GetAwaiter().GetResult();
                        // Any non-empty string from the self-update step counts as failure, and
                        // the manifest is then not resolved.
                        if (!string.IsNullOrEmpty(bootstrapperError))
                        {
                            result = new CheckUpdateResult
                            {
                                HasUpdate       = false,
                                CurrentVersion  = cfg.CurrentVersion,
                                TargetVersion   = cfg.CurrentVersion,
                                Error           = bootstrapperError
                            };
                            return;
                        }

                        // Step 2：获取最新版本清单
                        var resolved = client.ResolveAsync(cfg).GetAwaiter().GetResult();
                        // A null manifest is reported to the page as a connection failure.
                        if (resolved == null)
                        {
                            result = new CheckUpdateResult
                            {
                                HasUpdate      = false,
                                CurrentVersion = cfg.CurrentVersion,
                                TargetVersion  = cfg.CurrentVersion,
                                Error          = "无法连接更新服务，请检查网络后重试"
                            };
                            return;
                        }

                        // Download size is the sum of the listed file sizes. For example, files of
                        // 1,000 and 2,500 bytes give 3,500, and with no file list it stays 0.
                        long totalSize = 0;
                        if (resolved.Files != null)
                            foreach (var f in resolved.Files)
                                totalSize += f.FileSize;

                        // An empty target version from the service falls back to the current one,
                        // and missing release notes become an empty string.
                        result = new CheckUpdateResult
                        {
                            HasUpdate      = resolved.UpdateAvailable,
                            CurrentVersion = cfg.CurrentVersion,
                            TargetVersion  = string.IsNullOrEmpty(resolved.TargetVersion) ? cfg.CurrentVersion : resolved.TargetVersion,
                            ReleaseNotes   = resolved.ReleaseNotes ?? string.Empty,
                            TotalSize      = totalSize
                        };
                    }
                    catch (Exception ex)
                    {
                        workerEx = ex;
                    }
                    finally
                    {
                        done.Set();
                    }
                }) { IsBackground = true };
                t.Start();

                // 轮询等待结果，每 50ms 泵一次消息队列保持 WinForms 界面响应
                while (!done.Wait(50))
                {
                    // Exceptions from message pumping are swallowed so the wait goes on until the
                    // worker finishes.
                    try { System.Windows.Forms.Application.DoEvents(); } catch { }
                }

                // Exceptions are caught on the worker thread and surface here, reported with the
                // exception type name and message.
                if (workerEx != null)
                    return new CheckUpdateResult
                    {
                        HasUpdate      = false,
                        CurrentVersion = currentVersion,
                        TargetVersion  = currentVersion,
                        Error          = "检查更新失败 [" + workerEx.GetType().Name + "]: " + workerEx.Message
                    };

                if (result == null)
                    return new CheckUpdateResult
                    {
                        HasUpdate      = false,
                        CurrentVersion = currentVersion,
                        TargetVersion  = currentVersion,
                        Error          = "检查更新失败: 后台线程未返回结果"
                    };

                return result;
            }
            catch (Exception ex)
            {
                // Catches failures raised on this thread, such as reading the configuration. If
                // the failure came before the version was read, currentVersion still holds the
                // default.
                return new CheckUpdateResult
                {
                    HasUpdate      = false,
                    CurrentVersion = currentVersion,
                    TargetVersion  = currentVersion,
                    Error          = "检查更新失败 [" + ex.GetType().Name + "]: " + ex.Message
                };
            }
        }
    }
}
