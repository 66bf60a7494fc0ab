/*
 * Renders the horizontal strip of open tabs from TabManagerService, with left/right scroll buttons
 * when needed, and keeps it in step with a JS helper object, qwxTabBar. Clicking a tab only
 * navigates to that tab's CurrentUrl. Closing a tab calls TabManager.Close and navigates to any
 * URL it returns. After the first render the strip element and a DotNetObjectReference go to
 * qwxTabBar.init; later renders ask JS to re-measure and to scroll a newly active tab into view.
 * JS reports overflow back through OnScrollState, and those flags decide whether the scroll
 * buttons are drawn and enabled.
 */
#nullable disable
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Jalvanor.Erp.Windows.Service.Services.Tabs;

namespace Jalvanor.Erp.Windows.Service.Shared.Tabs;

public class TabBar : ComponentBase, IDisposable
{
    [Inject] private IJSRuntime JS { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }
    [Inject] private TabManagerService TabManager { get; set; }

    /// <summary>
    /// Filled by the element-reference capture on the inner .tab-bar div. It points at the live
    /// strip only after a render has completed, which is why every JS call sits in
    /// OnAfterRenderAsync or in later event handlers.
    /// </summary>
    private ElementReference StripRef;
    /// <summary>
    /// Created on first render and passed to qwxTabBar.init so that JS can call OnScrollState.
    /// Dispose releases it last.
    /// </summary>
    private DotNetObjectReference<TabBar> SelfRef;

    /// <summary>标签是否溢出（有向前/向后翻动按钮）</summary>
    private bool HasOverflow;
    /// <summary>是否可向前（左）翻动</summary>
    private bool CanScrollLeft;
    /// <summary>是否可向后（右）翻动</summary>
    private bool CanScrollRight;

    /// <summary>
    /// Active key seen at the previous render. Comparing against it makes OnAfterRenderAsync scroll
    /// only when activation really changes, not on every redraw. It is seeded on first render so
    /// the initial tab does not trigger a scroll.
    /// </summary>
    private string LastActiveKey;

    /// <summary>
    /// Emitted as raw markup after the wrapper on every render. .tab-item uses flex-shrink: 0, so
    /// tabs overflow the strip instead of squeezing. That overflow is then reached through the
    /// scroll buttons, because the native scrollbar is hidden.
    /// </summary>
    private const string TabBarStyles =
        "<style>\n" +
        "    .tab-bar-wrap {\n" +
        "        display: flex;\n" +
        "        align-items: center;\n" +
        "        flex: 1 1 auto;\n" +
        "        min-width: 0;\n" +
        "        height: 100%;\n" +
        "        gap: 2px;\n" +
        "    }\n" +
        "\n" +
        "    .tab-bar {\n" +
        "        display: flex;\n" +
        "        align-items: center;\n" +
        "        gap: 4px;\n" +
        "        flex: 1 1 auto;\n" +
        "        min-width: 0;\n" +
        "        height: 100%;\n" +
        "        padding: 0 4px;\n" +
        "        overflow-x: auto;\n" +
        "        overflow-y: hidden;\n" +
        "        /* 不显示原生滚动条：溢出时改用两侧方向按钮翻动（滚轮 / 触控仍可滚） */\n" +
        "        scrollbar-width: none;\n" +
        "        -ms-overflow-style: none;\n" +
        "    }\n" +
        "\n" +
        "    .tab-bar::-webkit-scrollbar {\n" +
        "        height: 0;\n" +
        "        width: 0;\n" +
        "        display: none;\n" +
        "    }\n" +
        "\n" +
        "    .tab-scroll-btn {\n" +
        "        flex-shrink: 0;\n" +
        "        width: 24px;\n" +
        "        height: 28px;\n" +
        "        border: 1px solid #e2e8f0;\n" +
        "        background: #fff;\n" +
        "        border-radius: 6px;\n" +
        "        color: #64748b;\n" +
        "        cursor: pointer;\n" +
        "        display: inline-flex;\n" +
        "        align-items: center;\n" +
        "        justify-content: center;\n" +
        "        padding: 0;\n" +
        "        transition: background 0.12s ease, color 0.12s ease, border-color 0.12s ease;\n" +
        "    }\n" +
        "\n" +
        "    .tab-scroll-btn:hover:not(:disabled) {\n" +
        "        background: #eef2f6;\n" +
        "        color: #0f172a;\n" +
        "        border-color: #cbd5e1;\n" +
        "    }\n" +
        "\n" +
        "    .tab-scroll-btn:disabled {\n" +
        "        opacity: 0.4;\n" +
        "        cursor: default;\n" +
        "    }\n" +
        "\n" +
        "    .tab-scroll-btn .material-symbols-outlined {\n" +
        "        font-size: 18px;\n" +
        "        line-height: 1;\n" +
        "    }\n" +
        "\n" +
        "    .tab-item {\n" +
        "        flex-shrink: 0;\n" +
        "        display: inline-flex;\n" +
        "        align-items: center;\n" +
        "        gap: 6px;\n" +
        "        height: 32px;\n" +
        "        padding: 0 12px;\n" +
        "        background: transparent;\n" +
        "        border: 1px solid transparent;\n" +
        "        border-radius: 6px;\n" +
        "        cursor: pointer;\n" +
        "        font-size: 13px;\n" +
        "        color: #64748b;\n" +
        "        white-space: nowrap;\n" +
        "        user-select: none;\n" +
        "        transition: background 0.12s ease, color 0.12s ease, border-color 0.12s ease;\n" +
        "        max-width: 200px;\n" +
        "    }\n" +
        "\n" +
        "    .tab-item:hover {\n" +
        "        background: #eef2f6;\n" +
        "        color: #0f172a;\n" +
        "    }\n" +
        "\n" +
        "    .tab-item.active {\n" +
        "        background: #e0f2fe;\n" +
        "        color: #0369a1;\n" +
        "        border-color: #bae6fd;\n" +
        "        font-weight: 600;\n" +
        "    }\n" +
        "\n" +
        "    .tab-item.pinned {\n" +
        "        font-weight: 500;\n" +
        "    }\n" +
        "\n" +
        "    .tab-title {\n" +
        "        overflow: hidden;\n" +
        "        text-overflow: ellipsis;\n" +
        "        max-width: 150px;\n" +
        "    }\n" +
        "\n" +
        "    .tab-close {\n" +
        "        flex-shrink: 0;\n" +
        "        width: 18px;\n" +
        "        height: 18px;\n" +
        "        border-radius: 4px;\n" +
        "        display: inline-flex;\n" +
        "        align-items: center;\n" +
        "        justify-content: center;\n" +
        "        color: #94a3b8;\n" +
        "        font-size: 16px;\n" +
        "        line-height: 1;\n" +
        "        transition: background 0.12s ease, color 0.12s ease;\n" +
        "    }\n" +
        "\n" +
        "    .tab-close:hover {\n" +
        "        background: #ef4444;\n" +
        "        color: #fff;\n" +
        "    }\n" +
        "</style>";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tab-bar-wrap");

        // While JS has not reported overflow, the strip renders with no buttons at all, on either
        // side.
        if (HasOverflow)
        {
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "type", "button");
            builder.AddAttribute(4, "class", "tab-scroll-btn");
            // Blazor omits a boolean attribute whose value is false, so the button is disabled
            // only while the strip cannot scroll further left.
            builder.AddAttribute(5, "disabled", !CanScrollLeft);
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnScrollLeftClick));
            builder.AddAttribute(7, "title", "向左滚动标签");
            builder.AddMarkupContent(8, "<span class=\"material-symbols-outlined\">chevron_left</span>");
            builder.CloseElement();
        }

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "tab-bar");
        builder.AddElementReferenceCapture(11, element => StripRef = element);

        // Every tab reuses sequence numbers 12 to 24. SetKey below lets the diff match tab
        // elements by key when tabs are added, removed or reordered, rather than by position.
        foreach (var tab in TabManager.OpenedTabs)
        {
            var isActive = string.Equals(tab.Key, TabManager.ActiveKey, StringComparison.OrdinalIgnoreCase);

            builder.OpenElement(12, "div");
            // Example: an active, unpinned tab gets the class "tab-item active "; stray spaces in
            // a class list are harmless.
            builder.AddAttribute(13, "class", "tab-item " + (isActive ? "active" : "") + " " + (tab.IsPinned ? "pinned" : ""));
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTabClick(tab)));
            builder.AddAttribute(15, "title", tab.Title);
            builder.SetKey(tab.Key);

            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "tab-title");
            builder.AddContent(18, tab.Title);
            builder.CloseElement();

            // Pinned tabs get no close button, so they can be left but not closed from this strip.
            if (!tab.IsPinned)
            {
                builder.OpenElement(19, "span");
                builder.AddAttribute(20, "class", "tab-close");
                // Stops the click from bubbling to the enclosing tab div. Without this, that div
                // would run OnTabClick and navigate to the tab being closed.
                builder.AddEventStopPropagationAttribute(21, "onclick", true);
                builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCloseClick(tab)));
                builder.AddAttribute(23, "title", "关闭");
                builder.AddMarkupContent(24, "×");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();

        if (HasOverflow)
        {
            builder.OpenElement(25, "button");
            builder.AddAttribute(26, "type", "button");
            builder.AddAttribute(27, "class", "tab-scroll-btn");
            builder.AddAttribute(28, "disabled", !CanScrollRight);
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnScrollRightClick));
            builder.AddAttribute(30, "title", "向右滚动标签");
            builder.AddMarkupContent(31, "<span class=\"material-symbols-outlined\">chevron_right</span>");
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.AddMarkupContent(32, "\n\n\n");
        builder.AddMarkupContent(33, TabBarStyles);
    }

    protected override void OnInitialized()
    {
        TabManager.OnChanged += OnTabsChanged;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // StripRef is only populated after the first render, so init has to wait until here. The
        // early return skips the measure and scroll-into-view steps on this pass.
        if (firstRender)
        {
            SelfRef = DotNetObjectReference.Create(this);
            LastActiveKey = TabManager.ActiveKey;
            await JS.InvokeVoidAsync("qwxTabBar.init", StripRef, SelfRef);
            return;
        }

        // 标签数变化后重新测量是否溢出
        await JS.InvokeVoidAsync("qwxTabBar.measure", StripRef);

        // 激活标签变化时让其滚入可见区
        var active = TabManager.ActiveKey;
        // Example: ActiveKey moves from "/orders" to "/stock", so LastActiveKey is updated and the
        // strip is scrolled. A redraw with the same key, such as one caused by OnScrollState,
        // skips this branch.
        if (!string.Equals(active, LastActiveKey, StringComparison.OrdinalIgnoreCase))
        {
            LastActiveKey = active;
            await JS.InvokeVoidAsync("qwxTabBar.scrollActiveIntoView", StripRef);
        }
    }

    /// <summary>
    /// JS 滚动区状态回调（溢出 / 可向前 / 可向后变化时触发）。
    /// </summary>
    [JSInvokable]
    public void OnScrollState(bool overflow, bool canLeft, bool canRight)
    {
        // StateHasChanged leads back to OnAfterRenderAsync, which calls measure again. Without
        // this equality check, every report would trigger a render, another measure and possibly
        // another report.
        if (overflow == HasOverflow && canLeft == CanScrollLeft && canRight == CanScrollRight)
        {
            return;
        }

        HasOverflow = overflow;
        CanScrollLeft = canLeft;
        CanScrollRight = canRight;
        StateHasChanged();
    }

    /// <summary>
    /// Navigates to the tab's CurrentUrl rather than its Key. The tab becomes active only when
    /// TabbedRouteView.OnParametersSet calls OpenOrActivate for the new route.
    /// </summary>
    private void OnTabClick(OpenedTab tab)
    {
        if (string.Equals(tab.Key, TabManager.ActiveKey, StringComparison.OrdinalIgnoreCase))
        {
            return; // 已是当前激活标签，忽略
        }

        // 仅切换 URL；激活 / 加载由 TabbedRouteView 在路由更新后统一处理。
        Navigation.NavigateTo(tab.CurrentUrl, forceLoad: false);
    }

    private void OnCloseClick(OpenedTab tab)
    {
        // Removal happens in TabManager first. When Close returns null, the current URL is left as
        // it is.
        var fallbackUrl = TabManager.Close(tab.Key);

        // 关闭后返回了需切换到的地址时才跳转
        if (fallbackUrl != null)
        {
            Navigation.NavigateTo(fallbackUrl, forceLoad: false);
        }
    }

    /// <summary>
    /// 点击向前（左）翻动按钮：滚动约一屏。
    /// </summary>
    private async Task OnScrollLeftClick()
    {
        // Passes direction -1 to qwxTabBar.scrollByDir; the right button passes 1.
        await JS.InvokeVoidAsync("qwxTabBar.scrollByDir", StripRef, -1);
    }

    /// <summary>
    /// 点击向后（右）翻动按钮：滚动约一屏。
    /// </summary>
    private async Task OnScrollRightClick()
    {
        await JS.InvokeVoidAsync("qwxTabBar.scrollByDir", StripRef, 1);
    }

    /// <summary>
    /// OnChanged may be raised outside this component's dispatcher, so the re-render is marshalled
    /// through InvokeAsync. The returned task is not awaited.
    /// </summary>
    private void OnTabsChanged()
    {
        InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        // Unsubscribes first so that no later change event re-renders a disposed component.
        TabManager.OnChanged -= OnTabsChanged;
        try
        {
            // Fire-and-forget because Dispose is synchronous; the catch covers a call that fails
            // immediately.
            _ = JS.InvokeVoidAsync("qwxTabBar.dispose", StripRef);
        }
        catch
        {
            // 电路可能已断开，忽略
        }

        // Released only after JS has been asked to drop the strip. It stays null if the first
        // render never happened.
        SelfRef?.Dispose();
    }
}
