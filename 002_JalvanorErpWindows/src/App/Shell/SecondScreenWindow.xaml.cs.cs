/*
 * Shows a customer-facing page on a chosen monitor, using its own Chromium browser. The
 * constructor reads the backend base URL from startup settings and throws if it is missing. Once
 * the native window handle exists, the window is moved and sized to the target screen's bounds.
 * Once the browser is initialized, it loads the backend's /pos/screen page, adding a cached POS id
 * when there is one, and starts a three-second timer that runs a no-op script. Closing sets
 * IsClosed, stops the timer and disposes the browser, and both the load path and the timer check
 * IsClosed first.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using CefSharp;
using CefSharp.Wpf.HwndHost;
using Jalvanor.Erp.Windows.App.Shell.Browser;
using Jalvanor.Erp.Windows.App.Shell.Diagnostics;
using Jalvanor.Erp.Windows.Busi;
using Jalvanor.Erp.Windows.Busi.WebBridge.Handlers;
using Screen = System.Windows.Forms.Screen;

namespace Jalvanor.Erp.Windows.App.Shell;

/// <summary>
/// 副屏顾客显示：自身承载一个 Chromium 浏览器，定位到目标显示器后加载后端的 /pos/screen 页，
/// 并定时执行一次空脚本保持浏览器处于活动状态。
/// </summary>
public partial class SecondScreenWindow : Window {
    /// <summary>
    /// Win32 SetWindowPos flag values, combined when the window is positioned.
    /// </summary>
    private const uint SWP_NOZORDER = 0x0004;
    private const uint SWP_NOACTIVATE = 0x0010;
    private readonly string BackendBaseUrl;
    private readonly Screen TargetScreen;
    private DispatcherTimer WebViewHeartbeat;

    public SecondScreenWindow(Screen targetScreen) {
        // Only a missing value throws; trailing slashes are trimmed so that path joins keep a
        // single slash.
        var backend = ManagementGlobal.StartupSetting?.BackendBaseUrl?.TrimEnd('/');
        if (backend == null) throw new InvalidOperationException("启动配置中的后端地址为空。");
        BackendBaseUrl = backend;
        TargetScreen = targetScreen ?? throw new ArgumentNullException(nameof(targetScreen));
        InitializeComponent();
        this.BrowserScreen.RequestContext =
            new RequestContext(new RequestContextSettings {
                CachePath = Path.Combine(CefBootstrap.UserCacheRootPath, "Screen")
            });
        // 副屏是只读展示，禁用右键菜单。
        this.BrowserScreen.MenuHandler = new DisabledContextMenuHandler();
        this.BrowserScreen.IsBrowserInitializedChanged += this.OnBrowserInitializedChanged;
        this.SourceInitialized += this.OnScreenSourceInitialized;
        this.Closed += this.OnScreenClosed;
    }

    /// <summary>
    /// Screen.Bounds is in pixels, and SetWindowPos takes those pixel coordinates directly.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter,
        int x, int y, int cx, int cy, uint uFlags);

    /// <summary>
    /// Set when the window closes so that late browser events and timer ticks leave the disposed
    /// browser alone.
    /// </summary>
    public bool IsClosed { get; private set; }

    /// <summary>
    /// SourceInitialized is the first point at which the HWND exists. A failed move is only logged,
    /// and the window stays wherever WPF placed it.
    /// </summary>
    private void OnScreenSourceInitialized(object sender, EventArgs e) {
        try {
            var hwnd = new WindowInteropHelper(this).Handle;
            var bounds = this.TargetScreen.Bounds;
            // SWP_NOZORDER | SWP_NOACTIVATE：只改位置大小，不动 Z 序与激活状态。
            if (!SetWindowPos(hwnd, IntPtr.Zero, bounds.X, bounds.Y, bounds.Width, bounds.Height,
                    SWP_NOZORDER | SWP_NOACTIVATE))
                ShellDiagLog.Write("SecondScreen", "SetWindowPos 定位副屏失败，窗口停留默认位置");
        } catch (Exception ex) {
            ShellDiagLog.Write("SecondScreen", "副屏定位异常: " + ex.Message);
        }
    }

    private void OnBrowserInitializedChanged(object sender, EventArgs e) {
        try {
            if (this.IsClosed || this.BrowserScreen == null
                || this.BrowserScreen.IsDisposed
                || !this.BrowserScreen.IsBrowserInitialized) return;
            // 有本机缓存的 posId 时作为查询参数带给副屏页，否则不带。
            var cachedPosId = PosTerminalLocalStore.GetCachedPosId();
            // The id is escaped for the query string; for example a posId of "A 1" gives
            // "/pos/screen?posId=A%201".
            var url = string.IsNullOrWhiteSpace(cachedPosId)
                ? BackendBaseUrl + "/pos/screen"
                : BackendBaseUrl + "/pos/screen?posId=" + Uri.EscapeDataString(cachedPosId);
            this.BrowserScreen.Load(url);
            this.StartWebViewHeartbeat();
        } catch (Exception) {
            // 副屏加载失败不阻断主流程。
        }
    }

    private void StartWebViewHeartbeat() {
        // A repeated initialization notification does not create a second timer.
        if (this.WebViewHeartbeat != null) return;
        this.WebViewHeartbeat = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
        this.WebViewHeartbeat.Tick += (s, e) => {
            try {
                if (this.IsClosed || this.BrowserScreen == null || this.BrowserScreen.IsDisposed ||
                    !this.BrowserScreen.IsBrowserInitialized ||
                    !this.BrowserScreen.CanExecuteJavascriptInMainFrame) return;
                // "void(0)" does nothing on the page. It runs only while the main frame can
                // execute script, and a failed tick is retried on the next one.
                this.BrowserScreen.ExecuteScriptAsync("void(0)");
            } catch {
                // 心跳失败不影响副屏主流程，下一轮会再试。
            }
        };
        this.WebViewHeartbeat.Start();
    }

    private void OnScreenClosed(object sender, EventArgs e) {
        this.IsClosed = true;
        try {
            // The timer is cleared before the browser is disposed so that no later tick reaches
            // it.
            this.WebViewHeartbeat?.Stop();
            this.WebViewHeartbeat = null;
            this.BrowserScreen?.Dispose();
        } catch {
            // 浏览器释放异常不阻塞窗口关闭。
        }
    }
}
