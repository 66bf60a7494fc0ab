using CefSharp;
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Models.Dtos;

namespace Jalvanor.Erp.Windows.App.Shell.Browser
{
    /// <summary>
    /// 快捷键：F5 刷新当前页；F12 打开开发者工具（仅在设置中开启了开发者模式时）。
    /// </summary>
    public class DevToolsKeyboardHandler : IKeyboardHandler
    {
        private const int VK_F5 = 0x74;
        private const int VK_F12 = 0x7B;

        public bool OnPreKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, ref bool isKeyboardShortcut)
        {
            if (type != KeyType.RawKeyDown)
            {
                return false;
            }

            if (windowsKeyCode == VK_F5)
            {
                chromiumWebBrowser.Reload();
                return true;
            }

            if (windowsKeyCode == VK_F12 && RegistryConfig<DeveloperSettingDto>.Get("DeveloperSetting")?.Enabled == true)
            {
                chromiumWebBrowser.ShowDevTools();
                return true;
            }

            return false;
        }
    }
}
