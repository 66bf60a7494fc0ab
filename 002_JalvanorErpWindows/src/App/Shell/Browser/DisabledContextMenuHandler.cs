using CefSharp;

namespace Jalvanor.Erp.Windows.App.Shell.Browser
{
    /// <summary>
    /// 清空右键菜单（副屏只读展示，不给顾客任何菜单）。
    /// </summary>
    public class DisabledContextMenuHandler : IContextMenuHandler
    {
        public void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IMenuModel model)
        {
            model.Clear();
        }
    }
}
