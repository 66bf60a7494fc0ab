// Stand-in for CefSharp (not served by the registry): the browser interfaces, handler interfaces and event arguments
// the shell uses, with the parameter lists cut down to what the shell's handlers read. Nothing raises the handlers:
// there is no engine behind them.
namespace CefSharp
{
    public interface IBrowser { }

    public interface IFrame
    {
        bool IsMain { get; }
        string Url { get; }
        void ExecuteJavaScriptAsync(string code, string scriptUrl = "about:blank", int startLine = 1);
    }

    public interface IWebBrowser
    {
        string Address { get; }
        bool IsBrowserInitialized { get; }
        bool CanExecuteJavascriptInMainFrame { get; }
        void Load(string url);
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
    }

    public static class WebBrowserExtensions
    {
        /// <summary>Without an engine there is no page to run the script in: the call is dropped.</summary>
        public static void ExecuteScriptAsync(this IWebBrowser browser, string script) { }

        /// <summary>
        /// Resolves at once with Success false and no Result, unlike CefSharp, which runs the
        /// script in the main frame and returns its value.
        /// </summary>
        public static Task<JavascriptResponse> EvaluateScriptAsync(this IWebBrowser browser, string script, TimeSpan? timeout = null) =>
            Task.FromResult(new JavascriptResponse { Success = false, Message = "no browser engine (CefSharp stand-in)" });

        /// <summary>
        /// ignoreCache has no effect, and an empty Address reloads nothing; CefSharp's Reload asks
        /// the browser to reload, bypassing the cache when ignoreCache is true.
        /// </summary>
        public static void Reload(this IWebBrowser browser, bool ignoreCache = false)
        {
            if (!string.IsNullOrEmpty(browser.Address)) browser.Load(browser.Address);
        }

        /// <summary>
        /// Opens nothing, while CefSharp opens the DevTools window for the browser.
        /// </summary>
        public static void ShowDevTools(this IWebBrowser browser) { }
    }

    public class JavascriptMessageReceivedEventArgs : EventArgs
    {
        public JavascriptMessageReceivedEventArgs(IFrame frame, object message)
        {
            Frame = frame;
            Message = message;
        }

        public IFrame Frame { get; }
        public object Message { get; }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(IFrame frame, int httpStatusCode)
        {
            Frame = frame;
            HttpStatusCode = httpStatusCode;
        }

        public IFrame Frame { get; }
        public int HttpStatusCode { get; }
        public string Url => Frame?.Url;
    }

    public enum CefTerminationStatus { AbnormalTermination, ProcessWasKilled, ProcessCrashed, OutOfMemory }

    public enum KeyType { RawKeyDown, KeyDown, KeyUp, Char }

    public class DownloadItem
    {
        public string Url { get; set; }
        public string SuggestedFileName { get; set; }
        public string FullPath { get; set; }
        public bool IsComplete { get; set; }
    }

    public interface IBeforeDownloadCallback : IDisposable
    {
        void Continue(string downloadPath, bool showDialog);
    }

    public interface IMenuModel
    {
        bool Clear();
    }

    public interface ILifeSpanHandler
    {
        bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, out IWebBrowser newBrowser);
    }

    public interface IRequestHandler
    {
        void OnRenderProcessTerminated(IWebBrowser chromiumWebBrowser, IBrowser browser, CefTerminationStatus status, int errorCode, string errorMessage);
    }

    public interface IKeyboardHandler
    {
        bool OnPreKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, ref bool isKeyboardShortcut);
    }

    public interface IDownloadHandler
    {
        bool OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback);
        void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem);
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IMenuModel model);
    }

    public interface IRenderProcessMessageHandler
    {
        void OnContextCreated(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame);
    }
}
