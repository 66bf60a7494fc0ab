using System.IO;
using CefSharp;

namespace Jalvanor.Erp.Windows.App.Shell.Browser
{
    /// <summary>
    /// 下载（导出、截图等）先弹「另存为」对话框，默认位置为给定目录（主壳为 &lt;exe&gt;\Download）。
    /// </summary>
    public class SaveDialogDownloadHandler : IDownloadHandler
    {
        private readonly string _downloadDirectory;

        public SaveDialogDownloadHandler(string downloadDirectory)
        {
            _downloadDirectory = downloadDirectory;
        }

        public bool OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback)
        {
            using (callback)
            {
                var fileName = string.IsNullOrWhiteSpace(downloadItem.SuggestedFileName) ? "download" : downloadItem.SuggestedFileName;
                callback.Continue(Path.Combine(_downloadDirectory, fileName), showDialog: true);
            }

            return true;
        }

        public void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem)
        {
        }
    }
}
