/*
 * Starts the WPF desktop shell. OnStartup first installs diagnostic hooks: logging for managed,
 * first-chance and native unhandled exceptions, plus a UI hang watchdog. It then handles the
 * service-control switches, initializes the embedded browser engine and resolves a reachable
 * backend before opening the main window. Startup settings come from the registry; when they are
 * missing or incomplete, or the backend does not answer, ShowSetupAndValidate shows the settings
 * dialog and copies the confirmed values into the same settings object. The backend is probed by
 * polling /api/time, and /api/system-info supplies the data wrapped into
 * ManagementGlobal.ShellContext.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Busi;
using Jalvanor.Erp.Windows.Busi.启动配置;
using Jalvanor.Erp.Windows.App.Services;
using Jalvanor.Erp.Windows.App.Shell.Browser;
using Jalvanor.Erp.Windows.App.Shell.Diagnostics;
using Jalvanor.Erp.Windows.App.Shell.Settings;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Windows.App.Shell
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // The logging hooks are registered before any argument handling, so service-control
            // runs and early failures are also logged.
            ShellDiagLog.Write("App", $"OnStartup pid={Process.GetCurrentProcess().Id} args=[{string.Join(" ", e.Args ?? Array.Empty<string>())}]");
            AppDomain.CurrentDomain.UnhandledException += (s2, e2) => ShellDiagLog.Write("Fatal", $"AppDomain.UnhandledException IsTerminating={e2.IsTerminating}: {e2.ExceptionObject}");
            // The handler only logs and does not set Handled, so the dispatcher's default outcome
            // for the exception still applies.
            DispatcherUnhandledException += (s2, e2) => { ShellDiagLog.Write("Fatal", $"DispatcherUnhandledException: {e2.Exception}"); };
            TaskScheduler.UnobservedTaskException += (s2, e2) => ShellDiagLog.Write("Warn", $"UnobservedTaskException: {e2.Exception}");
            AppDomain.CurrentDomain.ProcessExit += (s2, e2) => ShellDiagLog.Write("App", "ProcessExit (CLR 正常关停回调)");
            Exit += (s2, e2) => ShellDiagLog.Write("App", $"Application.Exit code={e2.ApplicationExitCode}");
            StartUiHangWatchdog();
            InstallNativeCrashLogger();
            AppDomain.CurrentDomain.FirstChanceException += OnFirstChanceException;
            DisableWpfTabletSupport();
            var args = e.Args;
            if (args != null && args.Length > 0)
            {
                // Only the first argument is checked. Either switch performs its service action,
                // ignores any failure and exits before the browser engine or any window is
                // created.
                if (string.Equals(args[0], "--stop-service", StringComparison.OrdinalIgnoreCase))
                {
                    // 先停止后台服务
                    try { HostBootstrapper.StopService(); } catch { }
                    Shutdown();
                    return;
                }
                if (string.Equals(args[0], "--uninstall-service", StringComparison.OrdinalIgnoreCase))
                {
                    try { HostBootstrapper.StopService(); HostBootstrapper.UninstallService(); } catch { }
                    Shutdown();
                    return;
                }
            }

            // InitializeCefOrShowError has already logged the failure and shown its reason, so the
            // app just exits here.
            if (!InitializeCefOrShowError())
            {
                Shutdown();
                return;
            }

            base.OnStartup(e);
            // Set after base.OnStartup so that closing the settings dialog does not end the
            // application. The dialog is the only window at this point, and under the default mode
            // its closing would trigger shutdown.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            var localStartup = new RegistryConfig<StartupSettingDto>("StartupSetting").Value;

            // A null setting, an unconfigured mode or a blank backend URL all go straight to the
            // setup dialog, and cancelling it exits.
            if (localStartup == null || localStartup.Mode == StartupMode.NotConfigured || string.IsNullOrWhiteSpace(localStartup.BackendBaseUrl))
            {
                // ??= gives the dialog a fresh object to edit when nothing is stored, and later
                // steps read that same object.
                localStartup ??= new StartupSettingDto();
                if (!ShowSetupAndValidate(localStartup))
                {
                    Shutdown();
                    return;
                }
            }
            else
            {
                bool backendOk;
                if (localStartup.Mode == StartupMode.NetworkService)
                {
                    // In NetworkService mode the backend counts as ready only if the service is
                    // registered and the URL answers within 10 seconds. Both checks run even when
                    // the first one fails, and otherwise the dialog is offered.
                    bool serviceInstalled = IsWebServiceInstalled();
                    bool serviceReady = WaitForWebService(localStartup.BackendBaseUrl, 10);
                    backendOk = (serviceInstalled && serviceReady) || ShowSetupAndValidate(localStartup);
                }
                else
                {
                    // Other modes need only the URL to answer within 10 seconds before the dialog
                    // is offered.
                    backendOk = WaitForWebService(localStartup.BackendBaseUrl, 10) || ShowSetupAndValidate(localStartup);
                }

                if (!backendOk)
                {
                    Shutdown();
                    return;
                }
            }

            // Stored here because ShowSetupAndValidate may not have run on this path, and it falls
            // back to this global when its dialog returns no Result.
            ManagementGlobal.StartupSetting = localStartup;

            // Null covers network errors, non-success status and exceptions. The user gets one
            // chance to fix the settings, and a second null result shows an error and exits.
            var systemInfo = FetchSystemInfo(localStartup.BackendBaseUrl);
            if (systemInfo == null)
            {
                if (!ShowSetupAndValidate(localStartup))
                {
                    Shutdown();
                    return;
                }
                systemInfo = FetchSystemInfo(localStartup.BackendBaseUrl);
                if (systemInfo == null)
                {
                    MessageBox.Show("无法从服务端加载系统信息，请检查后端服务是否正常。", "启动失败", MessageBoxButton.OK, MessageBoxImage.Error);
                    Shutdown();
                    return;
                }
            }

            ManagementGlobal.ShellContext = new ShellSystemContext(systemInfo);

            var mainWindow = new MainWindow();
            MainWindow = mainWindow;
            mainWindow.Show();

            // From here, closing the main window, which is the last one open, ends the
            // application.
            ShutdownMode = ShutdownMode.OnLastWindowClose;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Shuts the browser engine down before the base exit processing runs.
            CefBootstrap.Shutdown();
            base.OnExit(e);
        }

        private static bool InitializeCefOrShowError()
        {
            try
            {
                // A false return and an exception are both logged as fatal and shown to the user,
                // and both make the caller exit.
                if (CefBootstrap.Initialize())
                {
                    return true;
                }

                ShellDiagLog.Write("Fatal", "CEF 初始化返回 false（内核文件缺失或环境不支持）");
                MessageBox.Show("浏览器内核初始化失败，请重新安装程序。", "启动失败", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            catch (Exception exception)
            {
                ShellDiagLog.Write("Fatal", "CEF 初始化异常: " + exception);
                MessageBox.Show("浏览器内核初始化失败：" + exception.Message, "启动失败", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        // 「第一次机会」异常：用来拿到秒退进程中被吞掉或即将结束前的异常信息
        private static readonly Dictionary<string, DateTime> FirstChanceThrottle = new Dictionary<string, DateTime>();
        private static readonly object FirstChanceLock = new object();
        /// <summary>
        /// Per-thread guard: logging may itself throw and raise another first-chance exception on
        /// the same thread, so a nested call returns at once instead of recursing.
        /// </summary>
        [ThreadStatic] private static bool InFirstChance;

        private void OnFirstChanceException(object sender, System.Runtime.ExceptionServices.FirstChanceExceptionEventArgs e)
        {
            if (InFirstChance)
            {
                return;
            }

            InFirstChance = true;
            try
            {
                var exception = e.Exception;
                if (exception == null)
                {
                    return;
                }

                var message = exception.Message ?? string.Empty;
                // The signature is the type's full name plus the first 60 characters of the
                // message, so two exceptions of the same type whose messages differ only after
                // character 60 are throttled together.
                string signature = exception.GetType().FullName + "|" + (message.Length > 60 ? message.Substring(0, 60) : message);
                lock (FirstChanceLock)
                {
                    // A signature logged less than 30 seconds ago is dropped. The timestamp is
                    // refreshed only when a message is actually logged, so a steady repeat is
                    // written about once every 30 seconds.
                    if (FirstChanceThrottle.TryGetValue(signature, out var lastSeen) && (DateTime.UtcNow - lastSeen).TotalSeconds < 30)
                    {
                        return;
                    }

                    FirstChanceThrottle[signature] = DateTime.UtcNow;
                }

                var site = "?";
                if (exception.TargetSite != null)
                {
                    site = (exception.TargetSite.DeclaringType?.FullName ?? "?") + "." + exception.TargetSite.Name;
                }

                ShellDiagLog.Write("FirstChance", exception.GetType().Name + ": " + message + " @ " + site);
            }
            catch
            {
            }
            finally
            {
                // Reset in finally so the next exception on this thread is examined again.
                InFirstChance = false;
            }
        }

        // 兜底：记录 Native 崩溃（如 CefSharp/ActiveX 原生层过早退出的异常）
        private delegate int NativeExceptionFilterDelegate(IntPtr exceptionPointers);
        /// <summary>
        /// The delegate is kept in a static field so the garbage collector does not collect it
        /// while native code holds its function pointer.
        /// </summary>
        private static NativeExceptionFilterDelegate NativeCrashFilter;
        /// <summary>
        /// The filter that SetUnhandledExceptionFilter returned, which is zero when none was
        /// installed before.
        /// </summary>
        private static IntPtr PreviousNativeFilter = IntPtr.Zero;

        [DllImport("kernel32.dll")]
        private static extern IntPtr SetUnhandledExceptionFilter(NativeExceptionFilterDelegate filter);

        private static void InstallNativeCrashLogger()
        {
            NativeCrashFilter = exceptionPointers =>
            {
                try
                {
                    uint code = 0;
                    if (exceptionPointers != IntPtr.Zero)
                    {
                        // The argument points at EXCEPTION_POINTERS, whose first field is the
                        // exception record pointer; the record's first field is the 32-bit
                        // exception code.
                        var recordPtr = Marshal.ReadIntPtr(exceptionPointers);
                        if (recordPtr != IntPtr.Zero)
                        {
                            code = (uint)Marshal.ReadInt32(recordPtr);
                        }
                    }

                    ShellDiagLog.Write("Fatal", $"Native 未处理异常 code=0x{code:X8}（进程即将终止）");
                }
                catch
                {
                }

                // Chaining to the earlier filter keeps its behaviour, and its return value becomes
                // this filter's result.
                if (PreviousNativeFilter != IntPtr.Zero)
                {
                    try
                    {
                        var previous = (NativeExceptionFilterDelegate)Marshal.GetDelegateForFunctionPointer(PreviousNativeFilter, typeof(NativeExceptionFilterDelegate));
                        return previous(exceptionPointers);
                    }
                    catch
                    {
                    }
                }

                return 0; // EXCEPTION_CONTINUE_SEARCH — 交由系统默认处理
            };

            try
            {
                PreviousNativeFilter = SetUnhandledExceptionFilter(NativeCrashFilter);
            }
            catch
            {
            }
        }

        private void StartUiHangWatchdog()
        {
            // Captured by both the watchdog thread and the dispatcher callback, and Interlocked
            // keeps the 64-bit reads and writes atomic.
            long lastPongTicks = DateTime.UtcNow.Ticks;
            var thread = new Thread(() =>
            {
                bool hangReported = false;
                DateTime hangStart = DateTime.MinValue;
                while (true)
                {
                    // Every 5 seconds the thread measures how long ago the UI thread last ran the
                    // queued callback. It then queues a new one at Background priority, which runs
                    // only after higher-priority work is done.
                    Thread.Sleep(5000);
                    var dispatcher = Dispatcher;
                    if (dispatcher == null || dispatcher.HasShutdownStarted)
                    {
                        return;
                    }

                    var silence = TimeSpan.FromTicks(DateTime.UtcNow.Ticks - Interlocked.Read(ref lastPongTicks));
                    // Example: a last pong 35 s ago logs one "35s" message and sets hangStart to
                    // that pong time. The first check after pongs resume logs the duration from
                    // hangStart, giving one message at each end of a hang.
                    if (silence > TimeSpan.FromSeconds(30))
                    {
                        if (!hangReported)
                        {
                            hangReported = true;
                            hangStart = DateTime.UtcNow - silence;
                            ShellDiagLog.Write("UiWatchdog", $"UI 线程已 {(int)silence.TotalSeconds}s 未响应（仅观测，不干预）");
                        }
                    }
                    else if (hangReported)
                    {
                        hangReported = false;
                        ShellDiagLog.Write("UiWatchdog", $"UI 线程恢复响应，假死持续约 {(int)(DateTime.UtcNow - hangStart).TotalSeconds}s");
                    }

                    try
                    {
                        dispatcher.BeginInvoke(new Action(() => Interlocked.Exchange(ref lastPongTicks, DateTime.UtcNow.Ticks)), DispatcherPriority.Background);
                    }
                    catch
                    {
                        // A failing BeginInvoke ends the watchdog, as does a dispatcher that is
                        // shutting down.
                        return;
                    }
                }
            });
            // Background thread, so the infinite loop never keeps the process alive.
            thread.IsBackground = true;
            thread.Name = "UiHangWatchdog";
            thread.Start();
        }

        /// <summary>
        /// 禁用 WPF 触摸板手写板(Tablet PC)集成。
        /// 通过反射逐个移除已登记的 TabletDevice；循环次数设有上限，避免卡死启动。
        /// </summary>
        private static void DisableWpfTabletSupport()
        {
            try
            {
                var devices = Tablet.TabletDevices;
                if (devices.Count == 0)
                {
                    return;
                }

                object stylusLogic = typeof(InputManager).InvokeMember(
                    "StylusLogic",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetProperty,
                    null,
                    InputManager.Current,
                    null);
                if (stylusLogic == null)
                {
                    return;
                }

                Type stylusType = stylusLogic.GetType();
                // Caps the loop at the device count plus 4 calls; with 2 devices, at most 6 calls.
                // Each call passes index 0, and the loop stops early once the collection is empty.
                int guard = devices.Count + 4;
                while (devices.Count > 0 && guard-- > 0)
                {
                    stylusType.InvokeMember(
                        "OnTabletRemoved",
                        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.InvokeMethod,
                        null,
                        stylusLogic,
                        new object[] { 0U });
                }
            }
            catch
            {
            }
        }

        private bool ShowSetupAndValidate(StartupSettingDto startup)
        {
            var setup = new SettingsWindow(startup);
            // Anything other than true, whether cancel or simply closing the window, returns
            // false.
            bool? result = setup.ShowDialog();
            if (result != true)
            {
                return false;
            }

            // Falls back to the global setting when the dialog has no Result. The fields are
            // copied into the caller's object so that its later reads see the new values.
            var updated = setup.Result ?? ManagementGlobal.StartupSetting;
            if (updated == null || string.IsNullOrWhiteSpace(updated.BackendBaseUrl))
            {
                return false;
            }

            startup.Mode = updated.Mode;
            startup.BackendBaseUrl = updated.BackendBaseUrl;
            startup.WebServicePort = updated.WebServicePort;
            startup.MySqlPort = updated.MySqlPort;
            ManagementGlobal.StartupSetting = updated;
            return true;
        }

        private static bool IsWebServiceInstalled()
        {
            try
            {
                // Reading Status throws when no service of that name exists, so true means
                // registered, whether it is running or not.
                using var sc = new ServiceController("MELMEVEL-SERVICE");
                _ = sc.Status;
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static bool WaitForWebService(string baseUrl, int timeoutSec)
        {
            string url = baseUrl.TrimEnd('/') + "/api/time";
            var sw = Stopwatch.StartNew();
            while (sw.Elapsed.TotalSeconds < timeoutSec)
            {
                try
                {
                    var req = (HttpWebRequest)WebRequest.Create(url);
                    req.Method = "GET";
                    req.Timeout = 3000;
                    using var resp = (HttpWebResponse)req.GetResponse();
                    // Only 200 counts as ready; any other status or exception leads to another
                    // attempt.
                    if (resp.StatusCode == HttpStatusCode.OK) return true;
                }
                catch
                {
                }
                Thread.Sleep(1000);
            }
            return false;
        }

        private static ShellSystemInfoDto FetchSystemInfo(string baseUrl)
        {
            try
            {
                // A blocking 8-second request made during startup. Any failure, including invalid
                // JSON, returns null, and a literal null body also deserializes to null.
                using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(8) };
                var resp = http.GetAsync(baseUrl.TrimEnd('/') + "/api/system-info").GetAwaiter().GetResult();
                if (resp.IsSuccessStatusCode)
                {
                    var json = resp.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    return JsonConvert.DeserializeObject<ShellSystemInfoDto>(json);
                }
            }
            catch
            {
            }
            return null;
        }
    }
}
