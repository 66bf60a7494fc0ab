using System;
using CefSharp;
using CefSharp.Wpf.HwndHost;
using Jalvanor.Erp.Windows.App.Shell.Diagnostics;

namespace Jalvanor.Erp.Windows.App.Shell.Browser
{
    /// <summary>
    /// 渲染进程意外退出（崩溃、被杀、内存不足）时记日志，并在 UI 线程重新加载当前页，避免白屏。
    /// </summary>
    public class ShellRequestHandler : IRequestHandler
    {
        private readonly ChromiumWebBrowser _browser;
        private readonly string _name;

        public ShellRequestHandler(ChromiumWebBrowser browser, string name)
        {
            _browser = browser;
            _name = name;
        }

        public void OnRenderProcessTerminated(IWebBrowser chromiumWebBrowser, IBrowser browser, CefTerminationStatus status, int errorCode, string errorMessage)
        {
            ShellDiagLog.Write("Renderer", $"{_name} 渲染进程退出: {status} code={errorCode} {errorMessage}，重新加载");
            try
            {
                _browser.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (!_browser.IsDisposed && _browser.IsBrowserInitialized)
                    {
                        _browser.Reload();
                    }
                }));
            }
            catch
            {
                // 窗口正在关闭
            }
        }
    }
}
