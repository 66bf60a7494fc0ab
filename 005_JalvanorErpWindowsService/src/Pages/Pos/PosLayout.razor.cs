/*
 * Lays out every POS page: a root div carrying the theme class, a license guard, a message bar
 * overlay and the page body. The component subscribes to theme changes in OnInitialized and
 * unsubscribes in Dispose. After the first render it turns on page zoom through JS interop, then
 * initializes the theme and resolves the terminal, except on the second screen. The second screen
 * gets neither the theme class nor that initialization.
 */
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos
{
    /// <summary>
    /// 智慧药房：收银模块布局。
    ///
    /// 渲染 LicenseGuard、消息条浮层（AppMessageBar）与业务页内容（Body）。
    /// 第二屏（/pos/screen）不套用本机主题类，也不初始化本机主题与终端。
    /// </summary>
    public class PosLayout : LayoutComponentBase, IDisposable
    {
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] private PosThemeService ThemeService { get; set; } = default!;
        [Inject] private PosTerminalService PosTerminal { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            // ThemeClass is read on each render, so a theme change shows after OnThemeStateChanged
            // triggers a re-render.
            __builder.AddAttribute(1, "class", "pos-app " + (IsSecondScreen ? string.Empty : ThemeService.ThemeClass));
            __builder.AddAttribute(2, "b-etcns2uzlp");
            __builder.OpenComponent<global::Jalvanor.Erp.Windows.Service.Shared.Components.LicenseGuard>(3);
            __builder.CloseComponent();
            __builder.AddMarkupContent(4, "\r\n    ");
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "pos-msg-overlay");
            __builder.AddAttribute(7, "b-etcns2uzlp");
            __builder.OpenComponent<global::Jalvanor.Erp.Windows.Service.Shared.AppMessageBar>(8);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(9, "\r\n    ");
            __builder.AddContent(10, Body);
            __builder.CloseElement();
        }

        /// <summary>当前路径是否为第二屏（/pos/screen）。</summary>
        private bool IsSecondScreen =>
            new Uri(Navigation.Uri).AbsolutePath.TrimEnd('/').EndsWith("/pos/screen", StringComparison.OrdinalIgnoreCase);

        protected override void OnInitialized()
        {
            ThemeService.OnThemeChanged += OnThemeStateChanged;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Zoom is enabled before the second-screen check, so both screens get it. A
                // failing script is ignored.
                try { await JS.InvokeVoidAsync("posZoom.enable"); } catch { /* ignore */ }

                // 第二屏不初始化本机主题与终端。
                if (IsSecondScreen) return;

                // Runs only once, after the first render, because JS interop is not available
                // before then.
                await ThemeService.InitializeAsync();
                try { await PosTerminal.ResolveAsync(); } catch { /* ignore */ }
            }
        }

        private void OnThemeStateChanged()
        {
            // The event can be raised outside the renderer's context, so the re-render is
            // marshalled through InvokeAsync.
            try { InvokeAsync(StateHasChanged); } catch { /* ignore */ }
        }

        public void Dispose()
        {
            ThemeService.OnThemeChanged -= OnThemeStateChanged;
            // Dispose is synchronous, so the disable call is started but not awaited.
            try { JS.InvokeVoidAsync("posZoom.disable"); } catch { /* ignore */ }
        }
    }
}
