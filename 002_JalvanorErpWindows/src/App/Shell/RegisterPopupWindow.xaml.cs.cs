/*
 * Hosts a registration page in its own embedded Chromium browser and forwards a successful
 * registration to the local web backend. The constructor gives the browser a cache folder under
 * the shared cache root, attaches the handlers and subscribes to browser events. The page URL is
 * loaded only once the browser reports that it is initialized. When the page posts a JSON message
 * whose action is "registered", its tenant id, mobile and verify code are re-sent as a JSON body
 * to the local backend's pull-registered endpoint. Closing the window detaches the message handler
 * and disposes the browser.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Windows;
using CefSharp;
using CefSharp.Wpf.HwndHost;
using Jalvanor.Erp.Windows.App.Shell.Browser;
using Jalvanor.Erp.Windows.Busi;
using Newtonsoft.Json.Linq;

namespace Jalvanor.Erp.Windows.App.Shell;

/// <summary>
///     注册窗口：独立嵌入的 Chromium 窗口，加载注册页面。
///     注册页面通过桥接消息 <c>{action:'registered', tenantId, mobile, verifyCode}</c> 通知桌面端，
///     收到后桌面端向本地 Web 后端 <c>POST /api/SysEntpInfo/pull-registered</c>。
/// </summary>
public partial class RegisterPopupWindow : Window {
    /// <summary>
    /// Page address; null becomes empty, and an empty value means no page is loaded.
    /// </summary>
    private readonly string Url;
    private readonly string LocalWebBaseUrl;

    public RegisterPopupWindow(string url, string localWebBaseUrl) {
        Url = url ?? string.Empty;
        LocalWebBaseUrl = (localWebBaseUrl ?? string.Empty).TrimEnd('/');
        InitializeComponent();
        // A separate cache path keeps this window's cookies and storage apart from the other
        // browsers that share the cache root.
        this.BrowserRegister.RequestContext =
            new RequestContext(new RequestContextSettings {
                CachePath = Path.Combine(CefBootstrap.UserCacheRootPath, "Register")
            });
        this.BrowserRegister.KeyboardHandler = new DevToolsKeyboardHandler();
        this.BrowserRegister.RenderProcessMessageHandler = new ChromeWebViewShimHandler();
        this.BrowserRegister.JavascriptMessageReceived += this.OnBrowserJavascriptMessageReceived;
        this.BrowserRegister.IsBrowserInitializedChanged += this.OnBrowserInitializedChanged;
        this.BrowserRegister.TitleChanged += this.OnBrowserTitleChanged;
        this.Closed += this.OnPopupClosed;
    }

    /// <summary>
    /// Load cannot run before the underlying browser exists, so loading waits for this event. The
    /// guard skips notifications where the browser is disposed or not yet ready.
    /// </summary>
    private void OnBrowserInitializedChanged(object sender, EventArgs e) {
        try {
            if (this.BrowserRegister == null || this.BrowserRegister.IsDisposed ||
                !this.BrowserRegister.IsBrowserInitialized) return;
            if (!string.IsNullOrWhiteSpace(this.Url)) this.BrowserRegister.Load(this.Url);
        } catch (Exception ex) {
            MessageBox.Show(this, "注册窗口加载失败：" + ex.Message, "错误",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Prefixes the page title so the caption follows the page; an empty title keeps the previous
    /// caption.
    /// </summary>
    private void OnBrowserTitleChanged(object sender, DependencyPropertyChangedEventArgs e) {
        try {
            var title = e.NewValue as string;
            if (!string.IsNullOrEmpty(title)) this.Title = "企业注册 - " + title;
        } catch {
            // ignore
        }
    }

    private void OnPopupClosed(object sender, EventArgs e) {
        try {
            if (this.BrowserRegister != null) {
                this.BrowserRegister.JavascriptMessageReceived -= this.OnBrowserJavascriptMessageReceived;
                this.BrowserRegister.Dispose();
            }
        } catch {
            // ignore
        }
    }

    /// <summary>
    /// Every failure, including network errors and the 30-second timeout, is swallowed so the
    /// window stays usable. Non-JSON messages and other actions are ignored, and missing fields are
    /// sent as empty strings. Example: {action:'Registered', tenantId:'t1'} passes the
    /// case-insensitive check and posts {"TenantId":"t1","Mobile":"","VerifyCode":""}.
    /// </summary>
    private async void OnBrowserJavascriptMessageReceived(object sender, JavascriptMessageReceivedEventArgs e) {
        try {
            var json = e.Message as string;
            if (string.IsNullOrWhiteSpace(json)) return;

            JObject msg;
            try {
                msg = JObject.Parse(json);
            } catch {
                return;
            }

            var action = msg.Value<string>("action");
            if (!string.Equals(action, "registered", StringComparison.OrdinalIgnoreCase)) return;
            var tenantId = msg.Value<string>("tenantId") ?? string.Empty;
            var mobile = msg.Value<string>("mobile") ?? string.Empty;
            var verifyCode = msg.Value<string>("verifyCode") ?? string.Empty;

            // Without a backend base URL there is nowhere to forward the registration.
            if (string.IsNullOrWhiteSpace(LocalWebBaseUrl)) return;

            var payload = new JObject {
                ["TenantId"] = tenantId,
                ["Mobile"] = mobile,
                ["VerifyCode"] = verifyCode
            }.ToString();

            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
            using var content = new StringContent(payload, Encoding.UTF8, "application/json");
            // The response status is not inspected; only a thrown exception ends the attempt
            // early.
            await http.PostAsync(LocalWebBaseUrl + "/api/SysEntpInfo/pull-registered", content);
        } catch {
            // 拉取失败不影响注册窗口。
        }
    }
}
