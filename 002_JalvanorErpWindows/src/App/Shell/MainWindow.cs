/*
 * Hosts a Chromium browser as the main application shell and connects the web pages to native
 * features. The constructor registers the bridge handlers, sets the backend base URL and wires
 * browser events. Once the browser is initialised, it clears cookies, sets the zoom, loads the
 * login page and starts a renderer heartbeat. Page messages are marshalled to the UI thread,
 * queued so that only one runs at a time, dispatched by action name, and answered by running a
 * script in the page. Address changes and main-frame loads recompute the zoom and refresh the
 * stored auth cookie. Closing sets a flag that every browser-touching path checks; after that, the
 * second screen, the timer and the browser are torn down and an exit watchdog is started.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using CefSharp;
using CefSharp.Wpf.HwndHost;
using Jalvanor.Erp.Windows.App.Shell.Browser;
using Jalvanor.Erp.Windows.App.Shell.Diagnostics;
using Jalvanor.Erp.Windows.App.Shell.WebBridge.Handlers;
using Jalvanor.Erp.Windows.Busi;
using Jalvanor.Erp.Windows.Busi.WebBridge;
using Jalvanor.Erp.Windows.Busi.WebBridge.Handlers;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Windows.App.Shell
{
    public partial class MainWindow : Window, IShellHost, System.Windows.Forms.IWin32Window, INativeDialogHost
    {
        /// <summary>
        /// True while a bridge message is being handled; ProcessBridgeMessage uses it to queue any
        /// message that arrives during that time.
        /// </summary>
        private bool _processingBridgeMessage;
        private DispatcherTimer _webViewHeartbeat;

        // 业务 API 基地址，来自启动配置 StartupSetting。
        private readonly string _backendBaseUrl;
        /// <summary>
        /// Handlers are matched by exact ActionName in registration order, so if two share a name
        /// the earlier one wins.
        /// </summary>
        private readonly List<IWebBridgeActionHandler> _bridgeHandlers = new List<IWebBridgeActionHandler>();
        /// <summary>
        /// Messages that arrived while another was being handled; the finally block in
        /// ProcessBridgeMessage drains them in first-in, first-out order.
        /// </summary>
        private readonly Queue<string> _pendingBridgeMessages = new Queue<string>();

        // 第二显示器窗口。按需创建；主壳关闭时自动清理。
        private SecondScreenWindow _secondScreen;

        // 设计基准宽度：页面按 1920px 视口设计。Chromium 自身 ZoomLevel 是指数级（非线性），
        // 所以这里要按实渲染宽度 / 1920 重新计算 ZoomLevel，让布局在任意显示器上保持一致。
        private const double DesignWidth = 1920.0;

        /// <summary>
        /// Linear zoom factor last applied, either computed from the width or set by the font
        /// buttons; ReplayZoomToTarget reapplies it after each main-frame load.
        /// </summary>
        private double _targetZoomFactor = 1.0;
        private bool _isPosRoute;
        /// <summary>
        /// Starts true because the first page loaded is the login page, so the first
        /// ApplyViewportScale already applies the login rule that forbids shrinking.
        /// </summary>
        private bool _isLoginRoute = true;

        /// <summary>
        /// Page title without the window prefix; an empty page title falls back to this default.
        /// </summary>
        private string _currentDocumentTitle = "企旺星收银系统";
        /// <summary>
        /// Set at the start of OnClosing; every guard checks it so that late timer ticks, queued
        /// dispatcher work and bridge replies do not touch a browser that is being torn down.
        /// </summary>
        private bool _shellClosed;
        /// <summary>
        /// Kept in a field so OnClosed can remove the same value-changed handler, because
        /// AddValueChanged keeps the window reachable until the handler is removed.
        /// </summary>
        private DependencyPropertyDescriptor _addressPropertyDescriptor;

        // 渲染进程心跳去重：若上一发心跳脚本尚未返回（渲染进程冻结，例如打开打印对话框的
        // 长开期间），暂停补发，避免每 3 秒堆积一个永远不返回的 Promise
        private int _heartbeatPending;
        /// <summary>
        /// Keeps a freeze from being logged on every tick; it is cleared only when a heartbeat
        /// returns after more than 4 seconds.
        /// </summary>
        private bool _heartbeatFreezeLogged;

        public MainWindow()
        {
            InitializeComponent();

            /*
             * 业务 API 的 base url 来自启动期 StartupSetting，
             * 未配置时使用本机默认地址兜底。
             */
            RegisterBridgeHandlers();
            // Handlers are registered before this line, but ConfigureBrowser must run after it,
            // because it passes the base URL to the life-span handler. Trimming the trailing slash
            // lets paths such as "/login" be appended with exactly one slash.
            _backendBaseUrl = ManagementGlobal.StartupSetting?.BackendBaseUrl?.TrimEnd('/') ?? "http://localhost:5289";
            ConfigureBrowser();
            Closing += OnClosing;
            Closed += OnClosed;
            SizeChanged += (s, e) => ApplyViewportScale();

            try
            {
                var asmVer = Assembly.GetEntryAssembly()?.GetName().Version
                             ?? Assembly.GetExecutingAssembly().GetName().Version;

                if (asmVer != null)
                {
                    VersionText.Text = $"v{asmVer.Major}.{asmVer.Minor}";
                }
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Lets WinForms dialogs use this window as their owner; the handle is zero until the
        /// window's native source exists.
        /// </summary>
        public IntPtr Handle => new WindowInteropHelper(this).Handle;

        public bool IsAlive => !_shellClosed;

        public void EnterNativeDialogMode()
        {
        }

        public void ExitNativeDialogMode() { }

        /// <summary>
        /// 账套切换后复位 WebView：跳回登录页。
        /// 可能从非 UI 线程调用，此时经 Dispatcher 转发到 UI 线程。
        /// </summary>
        public void ReloadLoginPage()
        {
            if (_shellClosed)
            {
                return;
            }

            // Called from a worker thread, the method re-posts itself to the UI thread and
            // returns. The queued call checks _shellClosed again when it actually runs.
            if (!Dispatcher.CheckAccess())
            {
                try
                {
                    Dispatcher.BeginInvoke(new Action(ReloadLoginPage));
                }
                catch
                {
                    // Dispatcher 已关闭（窗口正在关闭）时静默忽略
                }

                return;
            }

            try
            {
                // Before the browser is initialised there is nothing to navigate;
                // OnBrowserInitializedChanged loads the login page itself once the browser is
                // ready.
                if (BrowserMain != null && BrowserMain.IsBrowserInitialized)
                {
                    BrowserMain.Load(_backendBaseUrl + "/login");
                }
            }
            catch
            {
                // WebView 已释放或正在关闭时静默忽略
            }
        }

        private void RegisterBridgeHandlers()
        {
            _bridgeHandlers.Add(new PrintReportHandler());
            _bridgeHandlers.Add(new OpenImageFileDialogHandler());
            _bridgeHandlers.Add(new OpenSettingsWindowHandler());
            _bridgeHandlers.Add(new OpenRegisterPopupHandler());
            _bridgeHandlers.Add(new CheckUpdateHandler());
            _bridgeHandlers.Add(new SwitchAccountSetHandler());
            _bridgeHandlers.Add(new StartUpdateHandler());
            _bridgeHandlers.Add(new PrintPosReceiptHandler());
            _bridgeHandlers.Add(new PrintReceiptLinesHandler());
            _bridgeHandlers.Add(new OpenCashDrawerHandler());
            // The second-screen handler does not own the window; it reaches it through these
            // delegates, so this shell remains the single holder of _secondScreen.
            _bridgeHandlers.Add(new SecondScreenControlHandler
            {
                GetSecondScreenWindow = () => _secondScreen,
                LaunchSecondScreen = LaunchSecondScreenCore,
                CloseSecondScreen = CloseSecondScreen
            });
            _bridgeHandlers.Add(new PrintReturnReceiptHandler());
            _bridgeHandlers.Add(new PrintShiftReportHandler());
            _bridgeHandlers.Add(new PrintDailyReportHandler());
            _bridgeHandlers.Add(new ExportDailyReportHandler());
            _bridgeHandlers.Add(new GetLocalPosTerminalHandler());
            _bridgeHandlers.Add(new SaveLocalPosIdHandler());
            _bridgeHandlers.Add(new GetLocalPrintersHandler());
            _bridgeHandlers.Add(new YbPostHandler());
            _bridgeHandlers.Add(new YbRxPostHandler());
            _bridgeHandlers.Add(new YbDownLoadHandler());
            _bridgeHandlers.Add(new YbUpLoadHandler());
            _bridgeHandlers.Add(new YbInitCardBusHandler());
            _bridgeHandlers.Add(new YbReadYBCardV2Handler());
            _bridgeHandlers.Add(new YbReadIDCardHandler());
            _bridgeHandlers.Add(new YbReadQRCodeHandler());
            _bridgeHandlers.Add(new YbNationEcTransHandler());
            _bridgeHandlers.Add(new YbNotcPwdCheckHandler());
            _bridgeHandlers.Add(new YbNotcOnlinePostHandler());
            _bridgeHandlers.Add(new YbVerifyPinHandler());
            _bridgeHandlers.Add(new YbChangePinHandler());
            _bridgeHandlers.Add(new YbVerifyPassHandler());
            _bridgeHandlers.Add(new YbChangePassHandler());
            _bridgeHandlers.Add(new YbPrintHandler());
            _bridgeHandlers.Add(new YbGetDictionaryLabelHandler());
            _bridgeHandlers.Add(new YbIsEncryptionHandler());
            _bridgeHandlers.Add(new YbSm4DecryptHandler());
            _bridgeHandlers.Add(new YbIsAuthBy10000Handler());
            _bridgeHandlers.Add(new YbFaceHisCallAttenHandler());
            _bridgeHandlers.Add(new YbSmDecryptHandler());
            _bridgeHandlers.Add(new YbSm3HashHandler());
        }

        private void ConfigureBrowser()
        {
            BrowserMain.LifeSpanHandler = new ShellLifeSpanHandler(_backendBaseUrl, this);
            // The string argument is a label for this browser, which the request handler receives
            // as given.
            BrowserMain.RequestHandler = new ShellRequestHandler(BrowserMain, "主壳");

            BrowserMain.KeyboardHandler = new DevToolsKeyboardHandler();

            /*
             * 下载目录：<exeDir>\Download。
             * 这里做一次幂等检查，避免目录被用户手动删除后下载路径失效。
             */
            string screenshotDownloadDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download");
            // Failing to create the folder is ignored; the download handler still receives the
            // path.
            try
            {
                if (!Directory.Exists(screenshotDownloadDir))
                {
                    Directory.CreateDirectory(screenshotDownloadDir);
                }
            }
            catch
            {
                // ignore
            }

            BrowserMain.DownloadHandler = new SaveDialogDownloadHandler(screenshotDownloadDir);
            BrowserMain.JavascriptMessageReceived += OnBrowserJavascriptMessageReceived;
            BrowserMain.IsBrowserInitializedChanged += OnBrowserInitializedChanged;
            BrowserMain.TitleChanged += OnBrowserTitleChanged;
            BrowserMain.FrameLoadEnd += OnBrowserFrameLoadEnd;
            _addressPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(
                ChromiumWebBrowser.AddressProperty,
                typeof(ChromiumWebBrowser));
            // Address changes reach UpdateZoomPolicyForSource through this dependency-property
            // hook rather than through a browser event.
            _addressPropertyDescriptor?.AddValueChanged(BrowserMain, OnBrowserAddressValueChanged);
        }

        private void OnBrowserInitializedChanged(object sender, EventArgs e)
        {
            try
            {
                // This event can fire more than once; the guard acts only on the transition to
                // initialised, while the window is still open.
                if (_shellClosed || BrowserMain == null || BrowserMain.IsDisposed || !BrowserMain.IsBrowserInitialized)
                {
                    return;
                }

                // 浏览器初始化完成后先清除全局 Cookie，再加载登录页。
                try
                {
                    // An empty URL and an empty name select every cookie, so each start of the
                    // shell begins logged out before the login page loads.
                    CefSharp.Cef.GetGlobalCookieManager(null)?
                        .DeleteCookies(string.Empty, string.Empty, null);
                }
                catch
                {
                    // ignore cookie cleanup errors
                }

                // The zoom is set before the first Load so the login page renders at its final
                // scale. The heartbeat starts only after this point; its own guard prevents a
                // second timer.
                ApplyViewportScale();
                BrowserMain.Load(_backendBaseUrl + "/login");
                StartWebViewHeartbeat();
            }
            catch (Exception ex)
            {
                // Only failures outside the inner cookie try reach this box, such as failures from
                // Load or from starting the heartbeat.
                MessageBox.Show("加载失败：" + ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// 基于 1920px 设计宽度重新计算 ZoomLevel：Chromium 每一级缩放约为 1.2 倍，
        /// 因此使用 Math.Log(linear) / Math.Log(1.2) 映射。
        /// 例如：linear=2.0 -&gt; ZoomLevel≈3.802，linear=0.5 -&gt; ZoomLevel≈-3.802。
        /// POS 页面保持 1:1，不套用此缩放。
        /// </summary>
        private void ApplyViewportScale()
        {
            if (BrowserMain == null || BrowserMain.IsDisposed || !BrowserMain.IsBrowserInitialized || _shellClosed)
            {
                return;
            }

            try
            {
                double linearFactor;

                if (_isPosRoute)
                {
                    linearFactor = 1.0;
                }
                else
                {
                    double dpiScale = VisualTreeHelper.GetDpi(this).DpiScaleX;
                    // ActualWidth is in device-independent units, so multiplying by the DPI scale
                    // gives physical pixels to compare with the 1920 design width.
                    double actualPhysicalWidth = BrowserMain.ActualWidth * dpiScale;

                    // A width under 100 pixels means the control has not been laid out yet, so the
                    // primary screen width stands in for it.
                    if (actualPhysicalWidth < 100)
                    {
                        actualPhysicalWidth = SystemParameters.PrimaryScreenWidth * dpiScale;
                    }

                    // Example: at 100% DPI, a 1366-pixel-wide control gives 1366 / 1920, rounded
                    // to 0.711, and a ZoomLevel of about -1.871. On the login route, the next rule
                    // raises it to 1.0, so the ZoomLevel is 0. The clamp to between 0.25 and 5
                    // also keeps the logarithm defined.
                    double rawFactor = Math.Round(actualPhysicalWidth / DesignWidth, 3);
                    linearFactor = Math.Max(0.25, Math.Min(5.0, rawFactor));

                    // 登录页始终全尺寸显示，不随窗口缩小而缩放，只允许放大。
                    if (_isLoginRoute)
                    {
                        linearFactor = Math.Max(1.0, linearFactor);
                    }
                }

                _targetZoomFactor = linearFactor;
                // The linear factor is stored before conversion, so the font buttons step from
                // what the user sees rather than from the ZoomLevel.
                BrowserMain.ZoomLevel = ToCefZoomLevel(linearFactor);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 将线性缩放因子转换为 CEF 的指数级 ZoomLevel（每级约 1.2 倍）。
        /// </summary>
        private static double ToCefZoomLevel(double linearFactor)
        {
            // Chromium treats level n as a scale of 1.2 to the power n: 1.0 maps to 0 and 1.2 maps
            // to 1. The factor must be positive, which the callers' clamps ensure.
            return Math.Log(linearFactor) / Math.Log(1.2);
        }

        private void ReplayZoomToTarget()
        {
            if (BrowserMain == null || BrowserMain.IsDisposed || !BrowserMain.IsBrowserInitialized || _shellClosed)
            {
                return;
            }

            try
            {
                // Reapplies the stored factor without recomputing it, so a manual font-button
                // adjustment survives page loads within the same kind of route.
                BrowserMain.ZoomLevel = ToCefZoomLevel(_targetZoomFactor);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 根据当前地址判断是否为 POS 页或登录页，变化时重新计算缩放。
        /// </summary>
        private void UpdateZoomPolicyForSource()
        {
            try
            {
                string address = BrowserMain?.Address ?? string.Empty;

                // These are plain substring tests, so both can be true at once. For example,
                // "/login?returnUrl=/pos/x" sets both flags, and ApplyViewportScale checks POS
                // first, which gives a fixed 1:1 scale.
                bool nextIsPos = address.IndexOf("/pos/", StringComparison.OrdinalIgnoreCase) >= 0;
                bool nextIsLogin = address.IndexOf("/login", StringComparison.OrdinalIgnoreCase) >= 0;

                // 任一状态变化才重新计算 ZoomLevel。
                if (nextIsPos != _isPosRoute || nextIsLogin != _isLoginRoute)
                {
                    _isPosRoute = nextIsPos;
                    _isLoginRoute = nextIsLogin;
                    ApplyViewportScale();
                }
            }
            catch
            {
            }
        }

        private void OnBrowserAddressValueChanged(object sender, EventArgs e)
        {
            UpdateZoomPolicyForSource();
        }

        /*
         * 页面发来的桥接消息转到 UI 线程处理：
         * 1. 按 WebViewBridgeMessage.Action 分发到已注册的处理器
         * 2. 处理结果经 window.webviewBridge.__onShellMessage 回传给页面
         */
        private void OnBrowserJavascriptMessageReceived(object sender, JavascriptMessageReceivedEventArgs e)
        {
            string json;

            try
            {
                // The page can post any value; anything other than a non-empty string is dropped
                // without a reply.
                json = e.Message as string;

                if (string.IsNullOrEmpty(json))
                {
                    return;
                }
            }
            catch
            {
                return;
            }

            // The work is moved to the UI thread because the handlers and PostResponse use WPF and
            // browser state that belongs to the dispatcher.
            Dispatcher.BeginInvoke(new Action(() => ProcessBridgeMessage(json)));
        }

        // 处理期间重入的消息先排队，当前消息处理完后再依次处理，避免处理顺序交错。
        private void ProcessBridgeMessage(string json)
        {
            // Reentry can happen only on the UI thread, for example when a handler runs a nested
            // dispatcher loop such as a modal dialog and a queued message is processed inside it.
            if (_processingBridgeMessage)
            {
                _pendingBridgeMessages.Enqueue(json);
                return;
            }

            _processingBridgeMessage = true;

            try
            {
                ProcessBridgeMessageCore(json);
            }
            finally
            {
                _processingBridgeMessage = false;

                // The flag is set around each queued message, so a message that arrives while a
                // queued one is handled joins the queue and is drained in the same loop.
                while (_pendingBridgeMessages.Count > 0)
                {
                    string queued = _pendingBridgeMessages.Dequeue();
                    _processingBridgeMessage = true;

                    try
                    {
                        ProcessBridgeMessageCore(queued);
                    }
                    finally
                    {
                        _processingBridgeMessage = false;
                    }
                }
            }
        }

        private void ProcessBridgeMessageCore(string json)
        {
            WebViewBridgeMessage request = null;

            try
            {
                // If the JSON cannot be parsed, request is still null, so the outer catch sends no
                // reply; the page gets no response for malformed input.
                request = JsonConvert.DeserializeObject<WebViewBridgeMessage>(json);

                if (request == null || string.IsNullOrEmpty(request.Action))
                {
                    return;
                }

                // 壳级推送授权状态，用于显示/隐藏标题栏的授权徽章。这是 Shell 的
                // 动作而非 Bridge handler，需在分发前拦截处理。
                if (request.Action == "shellLicenseStatus")
                {
                    HandleShellLicenseStatus(request.Payload);
                    return;
                }

                // The comparison is ordinal and case-sensitive, so "PrintReport" and "printReport"
                // are different actions.
                IWebBridgeActionHandler handler = _bridgeHandlers.FirstOrDefault(h => h.ActionName == request.Action);

                if (handler == null)
                {
                    PostResponse(WebViewBridgeMessage.Fail(
                        request.RequestId,
                        request.Action,
                        "No handler registered for action: " + request.Action));
                }
                else
                {
                    try
                    {
                        // Handlers receive this window as their host, which gives them
                        // IWin32Window ownership, the native-dialog hooks and login reload.
                        WebViewBridgeMessage response = handler.Handle(request, this);
                        PostResponse(response);
                    }
                    catch (Exception handlerEx)
                    {
                        // A handler's exception becomes a failure response carrying the same
                        // RequestId, so the page can settle the pending call instead of waiting.
                        PostResponse(WebViewBridgeMessage.Fail(
                            request.RequestId,
                            request.Action,
                            handlerEx.Message));
                    }
                }
            }
            catch (Exception ex)
            {
                if (request != null)
                {
                    PostResponse(WebViewBridgeMessage.Fail(request.RequestId, request.Action, ex.Message));
                }
            }
        }

        private void PostResponse(WebViewBridgeMessage response)
        {
            try
            {
                if (BrowserMain == null || BrowserMain.IsDisposed || !BrowserMain.IsBrowserInitialized || _shellClosed)
                {
                    return;
                }

                string json = JsonConvert.SerializeObject(response);
                // JsonConvert.ToString turns the JSON text into a quoted, escaped JavaScript
                // string literal, so the page callback receives a string to parse. The guards let
                // the script do nothing on a page that has no bridge.
                string script = "window.webviewBridge && window.webviewBridge.__onShellMessage && window.webviewBridge.__onShellMessage("
                    + JsonConvert.ToString(json) + ");";
                BrowserMain.ExecuteScriptAsync(script);
            }
            catch
            {
                // 窗口关闭或浏览器释放后静默处理
            }
        }

        /// <summary>
        /// 渲染进程冻结看门狗：每 3 秒向页面执行一次心跳脚本。
        /// 若上一发心跳脚本尚未返回，则记录冻结日志并暂停补发，返回后记录解除日志。
        /// </summary>
        private void StartWebViewHeartbeat()
        {
            // Makes the method idempotent if the browser initialisation event fires again.
            if (_webViewHeartbeat != null)
            {
                return;
            }

            _webViewHeartbeat = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            // DispatcherTimer ticks run on the UI thread and the await resumes there, so
            // _heartbeatFreezeLogged is only touched from that thread.
            _webViewHeartbeat.Tick += async (s, e) =>
            {
                try
                {
                    if (BrowserMain == null || BrowserMain.IsDisposed || !BrowserMain.IsBrowserInitialized || _shellClosed)
                    {
                        return;
                    }

                    if (!BrowserMain.CanExecuteJavascriptInMainFrame)
                    {
                        return;
                    }

                    // 上一发心跳脚本尚未返回 -> 渲染进程冻结，去重暂停补发
                    if (_heartbeatPending > 0)
                    {
                        if (!_heartbeatFreezeLogged)
                        {
                            _heartbeatFreezeLogged = true;
                            ShellDiagLog.Write("Heartbeat", "渲染进程冻结中：上一发心跳脚本未返回，暂停补发（打印对话框长开时属正常）");
                        }

                        return;
                    }

                    Interlocked.Increment(ref _heartbeatPending);
                    Stopwatch sw = Stopwatch.StartNew();

                    try
                    {
                        // 超时给得足够大：心跳只跟踪冻结/解除并记录日志，不把长时间未返回视为失败。
                        await BrowserMain.EvaluateScriptAsync(
                            "window.__wv2Heartbeat=Date.now();window.dispatchEvent(new Event('focus'));" +
                            "if(document.hidden){try{Object.defineProperty(document,'hidden',{get:()=>false,configurable:true});}catch(e){}}",
                            TimeSpan.FromMinutes(10));
                    }
                    finally
                    {
                        // The counter is decremented in finally, so a timeout or a failed
                        // evaluation also lets the next tick send again.
                        Interlocked.Decrement(ref _heartbeatPending);

                        // 冻结检测：心跳脚本往复超过 4 秒视为冻结，记录恢复点
                        if (sw.ElapsedMilliseconds > 4000 && _heartbeatFreezeLogged)
                        {
                            _heartbeatFreezeLogged = false;
                            ShellDiagLog.Write("Heartbeat", "冻结解除：心跳脚本 " + sw.ElapsedMilliseconds + "ms 后返回");
                        }
                    }
                }
                catch (Exception hbEx)
                {
                    ShellDiagLog.Write("Heartbeat", "心跳异常: " + hbEx.GetType().Name + ": " + hbEx.Message);
                }
            };

            _webViewHeartbeat.Start();
        }

        /// <summary>
        /// 启动第二显示器窗口，显示在非主显示器（Primary = false 的 Screen）上；
        /// 找不到时抛 InvalidOperationException。
        /// </summary>
        internal void LaunchSecondScreenCore()
        {
            // An existing open window is reused, and shown again if it was hidden, so repeated
            // launches never create a second window.
            if (_secondScreen != null && !_secondScreen.IsClosed)
            {
                if (!_secondScreen.IsVisible)
                {
                    _secondScreen.Show();
                }

                _secondScreen.Activate();
                return;
            }

            var screens = System.Windows.Forms.Screen.AllScreens;
            if (screens.Length < 2)
            {
                throw new InvalidOperationException("未检测到第二显示器，请连接副屏后重试");
            }

            // With three or more displays, the first non-primary screen in AllScreens order is
            // used.
            var target = screens.FirstOrDefault(s => !s.Primary);
            if (target == null)
            {
                throw new InvalidOperationException("找不到非主显示器，请检查显示器配置");
            }

            var win = new SecondScreenWindow(target);

            try
            {
                win.Show();
                // The field is set only after Show succeeds. If Show fails, the window is closed
                // and the exception is rethrown, leaving _secondScreen as it was.
                _secondScreen = win;
            }
            catch
            {
                try
                {
                    win.Close();
                }
                catch
                {
                }

                throw;
            }
        }

        internal void CloseSecondScreen()
        {
            var win = _secondScreen;
            // The field is cleared before Close, so a failed or reentrant close cannot leave a
            // stale reference, and the next launch creates a new window.
            _secondScreen = null;

            if (win == null || win.IsClosed)
            {
                return;
            }

            try
            {
                win.Close();
            }
            catch (Exception)
            {
                // 关闭失败不影响主流程。
            }
        }

        private void OnBrowserFrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            try
            {
                // Subframe loads are ignored; only a top-level navigation changes the route that
                // decides the zoom policy.
                if (e.Frame == null || !e.Frame.IsMain)
                {
                    return;
                }
            }
            catch
            {
                return;
            }

            try
            {
                // This event arrives off the UI thread, so the zoom work and the cookie read are
                // posted to the dispatcher.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // 处理排队到调度器后主壳已关闭的情况。
                    try
                    {
                        if (_shellClosed)
                        {
                            return;
                        }

                        UpdateZoomPolicyForSource();
                        // Runs after UpdateZoomPolicyForSource, so it reapplies either the newly
                        // computed factor or the unchanged manual one.
                        ReplayZoomToTarget();

                        // 读取全局 Cookie 中的鉴权 Cookie，写入 ManagementGlobal.AuthCookieValue。
                        RefreshAuthCookieAsync();
                    }
                    catch (Exception ex)
                    {
                        ShellDiagLog.Write("Window", "FrameLoadEnd 处理异常: " + ex.GetType().Name + ": " + ex.Message);
                    }
                }));
            }
            catch
            {
            }
        }

        private void OnBrowserTitleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                string title = e.NewValue as string;
                // Both a null title and an empty title use the default, so the window title always
                // has text after the prefix.
                _currentDocumentTitle = string.IsNullOrEmpty(title) ? "企旺星收银系统" : title;
                Title = "企旺星 - " + _currentDocumentTitle;
            }
            catch
            {
            }
        }

        private async Task RefreshAuthCookieAsync()
        {
            try
            {
                if (_shellClosed || !CefSharp.Cef.IsInitialized)
                {
                    return;
                }

                var manager = CefSharp.Cef.GetGlobalCookieManager(null);
                if (manager == null)
                {
                    return;
                }

                var visitor = new CefSharp.TaskCookieVisitor();
                // The second argument includes HttpOnly cookies, which the auth cookie may be.
                // When the visit cannot start, the previously stored value is kept.
                if (!manager.VisitUrlCookies(_backendBaseUrl, true, visitor))
                {
                    return;
                }

                var cookies = await visitor.Task;
                var auth = cookies?.FirstOrDefault(c => c.Name == "QiWangXing.Auth");
                // A missing auth cookie stores an empty string, so logging out in the page clears
                // the shared value after the next main-frame load.
                ManagementGlobal.AuthCookieValue = auth?.Value ?? string.Empty;
            }
            catch
            {
                // ignore
            }
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // The call stack is logged so that the origin of the close request appears in the
            // diagnostic log.
            ShellDiagLog.Write("Window", "OnClosing，调用栈：" + Environment.StackTrace);

            // 标记主壳已开始关闭，之后心跳与桥接回调不再操作浏览器。
            _shellClosed = true;

            // 退出时，关闭第二显示器窗口。
            try
            {
                CloseSecondScreen();
            }
            catch
            {
            }

            // 停止心跳定时器。
            try
            {
                _webViewHeartbeat?.Stop();
            }
            catch
            {
            }
        }

        private void OnClosed(object sender, EventArgs e)
        {
            // 关闭后的兜底：宽限期后进程仍存活则强制退出，避免残留进程。
            StartExitWatchdog();
            try
            {
                // Removes the handler added in ConfigureBrowser; the same descriptor and delegate
                // must be passed for the removal to take effect.
                _addressPropertyDescriptor?.RemoveValueChanged(BrowserMain, OnBrowserAddressValueChanged);
            }
            catch
            {
                // Ignore cleanup failures while the window is already closing.
            }

            // 释放浏览器控件。
            try
            {
                ((HwndHost)BrowserMain)?.Dispose();
            }
            catch
            {
                // Ignore cleanup failures while the window is already closing.
            }
        }

        /// <summary>
        /// 关闭后的兜底：后台线程等待宽限期（默认 5s），进程仍存活则 Environment.Exit(0) 强制退出，避免残留进程。
        /// </summary>
        internal static void StartExitWatchdog(int graceMs = 5000)
        {
            ShellDiagLog.Write("Watchdog", "退出看门狗已装载（" + graceMs + "ms 后若进程仍存活则 Environment.Exit）");
            // The thread is a background thread, so it does not itself keep the process alive; a
            // normal exit within the grace period ends it silently.
            var thread = new Thread(() =>
            {
                Thread.Sleep(graceMs);
                ShellDiagLog.Write("Watchdog", "宽限期已到进程仍存活，Environment.Exit(0) 强制退出");
                try
                {
                    Environment.Exit(0);
                }
                catch
                {
                    // ignore
                }
            })
            {
                IsBackground = true,
                Name = "ShellExitWatchdog",
            };
            thread.Start();
        }

        /// <summary>
        /// Shape of the shellLicenseStatus payload; HandleShellLicenseStatus reads only Status and
        /// Reason.
        /// </summary>
        private sealed class ShellLicenseStatusPayload
        {
            public string Status { get; set; }
            public string Reason { get; set; }
            public int DaysRemaining { get; set; }
            public bool IsTrial { get; set; }
        }

        private void OnBackToLoginClick(object sender, RoutedEventArgs e)
        {
            ReloadLoginPage();
        }

        /// <summary>
        /// 授权状态徽章点击：跳转到设置页的授权激活页面。
        /// </summary>
        private void OnLicenseStatusClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (BrowserMain == null || BrowserMain.IsDisposed || !BrowserMain.IsBrowserInitialized || _shellClosed)
                {
                    return;
                }

                // Goes through the login page with a return URL, so the activation page opens
                // after authentication.
                BrowserMain.Load(_backendBaseUrl + "/login?returnUrl=/management/settings/activation");
            }
            catch
            {
            }
        }

        private void OnFontBigClick(object sender, RoutedEventArgs e)
        {
            // Each click adds 0.1 to the stored factor, for example from 1.0 to 1.1, which is a
            // ZoomLevel of about 0.523. Repeated clicks stop at 5.0, which is a ZoomLevel of about
            // 8.827.
            SetZoomFactor(_targetZoomFactor + 0.1);
        }

        private void OnFontSmallClick(object sender, RoutedEventArgs e)
        {
            SetZoomFactor(_targetZoomFactor - 0.1);
        }

        private void OnFontDefaultClick(object sender, RoutedEventArgs e)
        {
            // Discards any manual adjustment by recomputing the factor from the current width and
            // route.
            ApplyViewportScale();
        }

        /// <summary>
        /// 壳级授权状态（由页面桥接推送）：显示/隐藏标题栏授权徽章。
        /// 续费预警（ValidExpiringSoon）与其他异常状态分文案；
        /// 正常态（Valid）隐藏徽章。
        /// </summary>
        private void HandleShellLicenseStatus(string payloadJson)
        {
            try
            {
                // A null payload becomes an empty string, which deserialises to null and returns
                // early, leaving the badge as it was.
                var payload = JsonConvert.DeserializeObject<ShellLicenseStatusPayload>(payloadJson ?? string.Empty);
                if (payload == null || string.IsNullOrEmpty(payload.Status))
                {
                    return;
                }

                // Status comparisons ignore case; any status other than Valid or ValidExpiringSoon
                // gets the "click to handle" text.
                if (string.Equals(payload.Status, "Valid", StringComparison.OrdinalIgnoreCase))
                {
                    BtnLicenseStatus.Visibility = Visibility.Collapsed;
                    return;
                }

                // The reason is trimmed before it is inserted, so " 3 days left " is shown without
                // its outer spaces.
                var reason = string.IsNullOrWhiteSpace(payload.Reason) ? "授权异常" : payload.Reason.Trim();

                if (string.Equals(payload.Status, "ValidExpiringSoon", StringComparison.OrdinalIgnoreCase))
                {
                    LicenseStatusText.Text = "⏰ " + reason + "（点击续费）";
                }
                else
                {
                    LicenseStatusText.Text = "🔑 " + reason + "（点击处理）";
                }

                BtnLicenseStatus.Visibility = Visibility.Visible;
            }
            catch
            {
                // 徽章为非关键 UI，解析失败静默忽略
            }
        }

        private void SetZoomFactor(double value)
        {
            if (BrowserMain == null || BrowserMain.IsDisposed || !BrowserMain.IsBrowserInitialized || _shellClosed)
            {
                return;
            }

            try
            {
                // Rounding to two decimals removes floating drift from repeated 0.1 steps, such as
                // 1.2000000000000002, before the clamp to between 0.25 and 5.
                double newFactor = Math.Max(0.25, Math.Min(5.0, Math.Round(value, 2)));
                _targetZoomFactor = newFactor;
                BrowserMain.ZoomLevel = ToCefZoomLevel(newFactor);
            }
            catch
            {
            }
        }
    }
}
