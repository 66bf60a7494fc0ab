/*
 * Runs a script in each new main-frame JavaScript context so that page calls to postMessage reach
 * the shell through CefSharp. An existing window.chrome object and any existing webview member are
 * left untouched.
 */
using CefSharp;

namespace Jalvanor.Erp.Windows.App.Shell.Browser
{
    /// <summary>
    /// 给页面补上 WebView2 风格的 <c>window.chrome.webview.postMessage</c>，转发到 <c>CefSharp.PostMessage</c>，
    /// 这样按 WebView2 写的页面（注册页）也能把消息发给壳。
    /// </summary>
    public class ChromeWebViewShimHandler : IRenderProcessMessageHandler
    {
        /// <summary>
        /// Strings pass through unchanged, other values are JSON-stringified, and the call does
        /// nothing when CefSharp's bridge is absent.
        /// </summary>
        private const string Shim =
            "(function(){window.chrome=window.chrome||{};if(!window.chrome.webview){window.chrome.webview={" +
            "postMessage:function(m){if(window.CefSharp&&CefSharp.PostMessage){CefSharp.PostMessage(typeof m==='string'?m:JSON.stringify(m));}}};}})();";

        public void OnContextCreated(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame)
        {
            if (frame.IsMain)
            {
                frame.ExecuteJavaScriptAsync(Shim);
            }
        }
    }
}
