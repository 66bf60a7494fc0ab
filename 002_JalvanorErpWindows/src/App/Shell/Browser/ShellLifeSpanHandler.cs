using System;
using System.Diagnostics;
using CefSharp;
using Jalvanor.Erp.Windows.App.Shell.Diagnostics;
using Jalvanor.Erp.Windows.Busi.WebBridge;

namespace Jalvanor.Erp.Windows.App.Shell.Browser
{
    /// <summary>
    /// 主壳不开新浏览器窗口：后端自己的地址在主壳内打开，其它 http(s) 地址交给系统默认浏览器。
    /// </summary>
    public class ShellLifeSpanHandler : ILifeSpanHandler
    {
        private readonly string _backendBaseUrl;
        private readonly IShellHost _owner;

        public ShellLifeSpanHandler(string backendBaseUrl, IShellHost owner)
        {
            _backendBaseUrl = (backendBaseUrl ?? string.Empty).TrimEnd('/');
            _owner = owner;
        }

        public bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, out IWebBrowser newBrowser)
        {
            newBrowser = null;
            if (_owner != null && !_owner.IsAlive || string.IsNullOrWhiteSpace(targetUrl))
            {
                return true;
            }

            try
            {
                if (_backendBaseUrl.Length > 0 && targetUrl.StartsWith(_backendBaseUrl, StringComparison.OrdinalIgnoreCase))
                {
                    chromiumWebBrowser.Load(targetUrl);
                }
                else if (targetUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || targetUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    Process.Start(new ProcessStartInfo(targetUrl) { UseShellExecute = true });
                }
            }
            catch (Exception ex)
            {
                ShellDiagLog.Write("Popup", "打开弹窗地址失败: " + targetUrl + " " + ex.Message);
            }

            // 始终取消 CEF 自己的弹窗
            return true;
        }
    }
}
