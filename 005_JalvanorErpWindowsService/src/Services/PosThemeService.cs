/*
 * Keeps the current POS theme as one of two class names. The saved choice is read from and written
 * to browser localStorage through JS interop, and OnThemeChanged is raised so subscribed pages can
 * re-render. SetThemeAsync changes the in-memory state before it writes to storage.
 */
using System;
using System.Threading.Tasks;
using Microsoft.JSInterop;

namespace Jalvanor.Erp.Windows.Service.Services
{
    /// <summary>
    /// POS 界面主题切换服务：浏览器本地持久化（localStorage）。
    /// 与 <c>wwwroot/css/pos-theme.css</c> 配套使用——body 上的类名为当前主题，样式文件据此调整 .ant-* / .el-* 全局控件。
    /// </summary>
    public class PosThemeService
    {
        public const string WhiteTheme = "pos-theme-warm";
        public const string BlueTheme = "pos-theme-teal";
        const string StorageKey = "pos-theme";

        readonly IJSRuntime JS;

        /// <summary>当前主题类名，始终是两个常量之一；用户偏好通过 localStorage 跨刷新保持。</summary>
        public string ThemeClass { get; private set; } = BlueTheme;

        public PosThemeService(IJSRuntime js) => JS = js;

        /// <summary>主题变化事件（任意页面订阅以同步 UI）。</summary>
        public event Action? OnThemeChanged;

        /// <summary>从 localStorage 读取用户偏好并初始化。</summary>
        public async Task InitializeAsync()
        {
            try
            {
                // Only a stored WhiteTheme value changes anything. Null, BlueTheme or any other
                // text keeps the default BlueTheme, and no event is raised.
                string? saved = await JS.InvokeAsync<string?>("localStorage.getItem", StorageKey);
                if (saved == WhiteTheme && ThemeClass != WhiteTheme)
                {
                    ThemeClass = WhiteTheme;
                    OnThemeChanged?.Invoke();
                }
            }
            catch { /* 预渲染/SignalR 回退阶段不可用时静默忽略 */ }
        }

        public async Task SetThemeAsync(string theme)
        {
            // Unknown input falls back to BlueTheme, so ThemeClass stays one of the two constants.
            // For example, "dark" becomes BlueTheme and then returns early if blue is already
            // active.
            if (theme != WhiteTheme && theme != BlueTheme) theme = BlueTheme;
            if (ThemeClass == theme) return;

            // State and event come before the storage write, so the session switches even if the
            // localStorage call throws.
            ThemeClass = theme;
            OnThemeChanged?.Invoke();
            try { await JS.InvokeVoidAsync("localStorage.setItem", StorageKey, theme); }
            catch { /* JS 不可用时仍至少切换当前会话主题 */ }
        }
    }
}
