/*
 * Replaces the running app with the bootstrapper process for an update. The worker thread and the
 * calling thread share three locals: isHost decides whether the service is stopped first,
 * serviceWasStoppedByUs tells the failure path whether to restart it, and workerEx carries the
 * worker's exception back so it is thrown on the calling thread. The result is returned before the
 * app closes, because the shutdown runs later on the thread pool.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Windows.Busi.启动配置;
using Forms = System.Windows.Forms;
using WpfApplication = System.Windows.Application;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    /// <summary>
    /// POS.StartUpdate — 用户在 POS 点击「立即下载并升级」时被调用。
    ///
    ///   1. 校验安装目录下的启动器文件存在且非空
    ///   2. 后台线程: Host 模式先停服务, 再启动启动器, 等 2s 确认其未立即退出;
    ///      UI 线程 DoEvents 等待结果
    ///   3. 失败 → 还原服务状态并抛出异常
    ///      成功 → 异步关主窗口退出
    /// </summary>
    public class StartUpdateHandler : WebBridgeActionHandler<StartUpdateInput, StartUpdateResult>
    {
        public override string ActionName => BridgeActions.StartUpdate;

        protected override StartUpdateResult Handle(StartUpdateInput input, IShellHost owner)
        {
            // 当前 EXE 同目录(= 安装根)
            var installRoot = Forms.Application.StartupPath.TrimEnd(Path.DirectorySeparatorChar);
            var bootstrapperExe = Path.Combine(installRoot, "JalvanorBootstrapper.exe");

            // 文件不存在 / 0 字节直接拒绝, 让 Web 端显示真实失败原因。
            if (!File.Exists(bootstrapperExe))
                throw new FileNotFoundException("启动器文件不存在: " + bootstrapperExe);

            var fileInfo = new FileInfo(bootstrapperExe);
            if (fileInfo.Length == 0)
                throw new InvalidOperationException("启动器文件大小为 0, 可能已损坏");

            // A registry read failure or a null setting leaves isHost false, so no service is
            // stopped or restarted.
            bool isHost = false;
            try
            {
                var startupSetting = new RegistryConfig<StartupSettingDto>("StartupSetting").Value;
                isHost = startupSetting != null && startupSetting.Mode == StartupMode.Host;
            }
            catch { /* ignore - 注册表读失败时按非 Host 处理 */ }

            bool serviceWasStoppedByUs = false;
            Exception workerEx = null;
            // Set in the worker's finally, so the wait loop below ends on both success and
            // failure.
            var done = new ManualResetEventSlim(false);

            // 后台线程: Stop 服务(Host) + Process.Start + WaitForExit(2s)
            // UI 线程循环等待, 用 DoEvents 让界面在同步等待期间仍能处理消息
            new Thread(() =>
            {
                try
                {
                    if (isHost)
                    {
                        HostBootstrapper.StopService(null);
                        // The flag is set only after StopService returns. If StopService throws,
                        // the catch does not restart a service this code never stopped.
                        serviceWasStoppedByUs = true;
                    }

                    var psi = new ProcessStartInfo
                    {
                        FileName = bootstrapperExe,
                        Arguments = "--update-now",
                        UseShellExecute = false,
                        WorkingDirectory = installRoot
                    };
                    using (var p = Process.Start(psi))
                    {
                        if (p == null)
                            throw new InvalidOperationException("启动启动器失败 (Process.Start 返回 null)");
                        // A true return means the bootstrapper exited within two seconds, which
                        // counts as a failed start. Still running after two seconds counts as
                        // success. Disposing p only releases the Process object and leaves the
                        // bootstrapper running.
                        if (p.WaitForExit(2000))
                            throw new InvalidOperationException(
                                "启动器启动后立即退出 (ExitCode=" + p.ExitCode + "), 更新无法继续");
                    }
                }
                catch (Exception ex)
                {
                    workerEx = ex;
                    // 失败 → 反向 StartService 还原, 保持 POS 可用
                    if (serviceWasStoppedByUs)
                    {
                        // Restart errors are swallowed so the original exception stays the one
                        // reported.
                        try { HostBootstrapper.StartService(null); } catch { }
                    }
                }
                finally
                {
                    done.Set();
                }
            }) { IsBackground = true }.Start();

            // Polls every 50 ms and pumps WinForms messages between polls, so the calling thread
            // blocks without freezing the window.
            while (!done.Wait(50))
            {
                try { Forms.Application.DoEvents(); } catch { }
            }
            // Rethrowing sends the worker's failure back through the bridge call instead of
            // returning Started = false.
            if (workerEx != null) throw workerEx;

            // 启动器已成功拉起: 异步退出 POS (让响应先回到 Web 端)
            // 兜底: 5s 后 Environment.Exit(0)
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    Thread.Sleep(500);
                    // Close and Shutdown are queued on the WPF dispatcher, each in its own try, so
                    // a failure in one does not skip the other.
                    var app = WpfApplication.Current;
                    if (app != null)
                    {
                        app.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            try { app.MainWindow?.Close(); } catch { }
                            try { app.Shutdown(); } catch { }
                        }));
                    }

                    // The forced exit comes about 5.5 s after queueing unless the process has
                    // already ended. The catch also forces an exit if anything before it throws.
                    Thread.Sleep(5000);
                    Environment.Exit(0);
                }
                catch
                {
                    try { Environment.Exit(0); } catch { }
                }
            });

            // Started = true only means the bootstrapper was still running after two seconds.
            return new StartUpdateResult { Started = true };
        }
    }
}
