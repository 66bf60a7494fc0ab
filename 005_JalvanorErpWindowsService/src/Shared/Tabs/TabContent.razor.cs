/*
 * Hosts the page bodies of all loaded tabs from TabManagerService side by side. Only the active
 * tab is shown; the rest are hidden, so their component instances stay alive. Each tab has a base
 * slot for MenuPageType and an overlay slot for OverlayPageType, each keyed by a string that
 * contains a refresh nonce. A slot mounts in two passes: the first render draws
 * TabLoadingSkeleton, then OnAfterRenderAsync adds the slot key to MountedKeys and re-renders with
 * the real page inside an ErrorBoundary. After the first render the tab list is restored once from
 * localStorage under "qwx.tabs", and each later TabManager change re-renders and saves a fresh
 * snapshot.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Jalvanor.Erp.Windows.Service.Services.Tabs;

namespace Jalvanor.Erp.Windows.Service.Shared.Tabs;

public class TabContent : ComponentBase, IDisposable
{
    [Inject] private TabManagerService TabManager { get; set; }
    [Inject] private IJSRuntime JS { get; set; }

    /// <summary>
    /// 已被挂载的 Key 集合。Tab 首次被激活时挂载，之后一直保留（即使被切换走也保留实例）。
    /// 用 Key 而不是 OpenedTab 引用，避免快照更新后引用变化导致误卸载。
    /// </summary>
    private readonly HashSet<string> MountedKeys = new();

    /// <summary>
    /// 是否已尝试从 localStorage 还原标签。确保只还原一次。
    /// </summary>
    private bool RestoreAttempted;

    private const string TabContentStyles =
        "<style>\n" +
        "    /*\n" +
        "     * 不引入任何盒模型 / 背景 / 滚动容器，避免破坏 .app-content 的 flex 上下文。\n" +
        "     * 激活 Tab 用 display:contents 让 shell div 自身从布局中消失，业务页面直接成为 .app-content 的子项；\n" +
        "     * 非激活 Tab 用 display:none 隐藏（组件实例保留，KeepAlive 不依赖 DOM 显示）。\n" +
        "     */\n" +
        "    .qwx-tab-error {\n" +
        "        padding: 32px;\n" +
        "        max-width: 680px;\n" +
        "        margin: 48px auto;\n" +
        "        background: #fff;\n" +
        "        border: 1px solid #fbbf24;\n" +
        "        border-left: 4px solid #f59e0b;\n" +
        "        border-radius: 8px;\n" +
        "    }\n" +
        "\n" +
        "    .qwx-tab-error-title {\n" +
        "        font-size: 16px;\n" +
        "        font-weight: 600;\n" +
        "        color: #92400e;\n" +
        "        margin-bottom: 12px;\n" +
        "    }\n" +
        "\n" +
        "    .qwx-tab-error-msg {\n" +
        "        padding: 10px 14px;\n" +
        "        border-radius: 6px;\n" +
        "        background: #fffbeb;\n" +
        "        border: 1px solid #fde68a;\n" +
        "        color: #92400e;\n" +
        "        font-size: 13px;\n" +
        "        word-break: break-word;\n" +
        "        margin-bottom: 16px;\n" +
        "        max-height: 200px;\n" +
        "        overflow: auto;\n" +
        "    }\n" +
        "\n" +
        "    .qwx-tab-error-btn {\n" +
        "        padding: 7px 20px;\n" +
        "        background: #1890ff;\n" +
        "        color: #fff;\n" +
        "        border: none;\n" +
        "        border-radius: 6px;\n" +
        "        font-size: 14px;\n" +
        "        cursor: pointer;\n" +
        "    }\n" +
        "</style>";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Tabs that are not loaded get no shell at all. Each shell div is keyed by tab.Key, so
        // hiding, showing or reordering tabs keeps every tab's subtree.
        foreach (var tab in TabManager.OpenedTabs)
        {
            if (!tab.IsLoaded) continue;

            var isActive = string.Equals(tab.Key, TabManager.ActiveKey, StringComparison.OrdinalIgnoreCase);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "qwx-tab-shell");
            builder.AddAttribute(2, "style", "display: " + (isActive ? "contents" : "none") + ";");
            builder.SetKey(tab.Key);

            // While the overlay is active, the base slot is left out of the tree. Any base page
            // rendered earlier is therefore removed, and the overlay slot below renders alone in
            // the shell.
            if (tab.MenuPageType != null && !tab.IsOverlayActive)
            {
                var baseKey = BaseKey(tab);
                // First pass for a new key: skeleton only. The key is added after this render, so
                // the next render takes the else branch.
                if (!MountedKeys.Contains(baseKey))
                {
                    builder.OpenComponent<TabLoadingSkeleton>(3);
                    builder.CloseComponent();
                }
                else
                {
                    // Sequence numbers 3–20 cover this slot (page 6–8, error panel 10–20) and
                    // 21–38 cover the overlay slot, so the two never collide; the style block
                    // takes 39.
                    builder.OpenComponent<ErrorBoundary>(4);
                    builder.AddAttribute(5, "ChildContent", (RenderFragment)(child =>
                        RenderPage(child, 6, tab.MenuPageType, tab.MenuPageParameters)));
                    builder.AddAttribute(9, "ErrorContent", (RenderFragment<Exception>)(ex => child =>
                        RenderError(child, 10, ex, () => OnRetryBaseClick(tab))));
                    // Keying the ErrorBoundary by the nonce-bearing slot key means a retry
                    // produces a new key. That gives a fresh boundary and page, which clears the
                    // caught error.
                    builder.SetKey(baseKey);
                    builder.CloseComponent();
                }
            }

            if (tab.OverlayPageType != null)
            {
                // The overlay key also contains OverlayUrl, so moving the overlay to another URL
                // remounts it through the skeleton pass.
                var overlayKey = OverlayKey(tab);
                if (!MountedKeys.Contains(overlayKey))
                {
                    builder.OpenComponent<TabLoadingSkeleton>(21);
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<ErrorBoundary>(22);
                    builder.AddAttribute(23, "ChildContent", (RenderFragment)(child =>
                        RenderPage(child, 24, tab.OverlayPageType, tab.OverlayPageParameters)));
                    builder.AddAttribute(27, "ErrorContent", (RenderFragment<Exception>)(ex => child =>
                        RenderError(child, 28, ex, () => OnRetryOverlayClick(tab))));
                    builder.SetKey(overlayKey);
                    builder.CloseComponent();
                }
            }

            builder.CloseElement();
        }

        builder.AddMarkupContent(39, TabContentStyles);
    }

    /// <summary>
    /// 以动态组件渲染业务页（占用 seq ~ seq+2）。
    /// </summary>
    private static void RenderPage(RenderTreeBuilder builder, int seq, Type pageType, IDictionary<string, object> parameters)
    {
        // DynamicComponent instantiates pageType and passes the dictionary entries as that
        // component's parameters.
        builder.OpenComponent<DynamicComponent>(seq);
        builder.AddAttribute(seq + 1, "Type", pageType);
        builder.AddAttribute(seq + 2, "Parameters", parameters);
        builder.CloseComponent();
    }

    /// <summary>
    /// 渲染页面加载出错面板与重试按钮（占用 seq ~ seq+10）。
    /// </summary>
    private void RenderError(RenderTreeBuilder builder, int seq, Exception ex, Action onRetry)
    {
        builder.OpenElement(seq, "div");
        builder.AddAttribute(seq + 1, "class", "qwx-tab-error");
        builder.AddMarkupContent(seq + 2, "<div class=\"qwx-tab-error-title\">页面加载出错</div>\n                            ");
        builder.OpenElement(seq + 3, "div");
        builder.AddAttribute(seq + 4, "class", "qwx-tab-error-msg");
        // Added as text content, so the exception message is encoded and not treated as markup.
        builder.AddContent(seq + 5, ex.Message);
        builder.CloseElement();
        builder.AddMarkupContent(seq + 6, "\n                            ");
        builder.OpenElement(seq + 7, "button");
        builder.AddAttribute(seq + 8, "class", "qwx-tab-error-btn");
        // onRetry bumps the slot's nonce through OnRetryBaseClick or OnRetryOverlayClick.
        builder.AddAttribute(seq + 9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onRetry));
        builder.AddMarkupContent(seq + 10, "重试");
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        TabManager.OnChanged += OnTabsChanged;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // 首次渲染后从 localStorage 还原标签（仅一次）
        if (firstRender && !RestoreAttempted)
        {
            // Set before the await. OnTabsChanged saves only once this flag is true, so the stored
            // list cannot be overwritten before it has been read.
            RestoreAttempted = true;
            await TryRestoreTabsAsync();
        }

        // 每次 Render 之后检查：哪些已加载的 Tab 还没挂载 → 加入集合并重新 Render。
        var pending = CollectPendingMountKeys();
        if (pending.Count > 0)
        {
            foreach (var key in pending) MountedKeys.Add(key);
            StateHasChanged();
        }
    }

    /// <summary>
    /// 收集当前 TabManager 中需要补充挂载的 mount slot key 集合。
    /// </summary>
    private List<string> CollectPendingMountKeys()
    {
        // Checks the same conditions as BuildRenderTree, so every slot that rendered a skeleton is
        // picked up here.
        var pending = new List<string>();
        foreach (var tab in TabManager.OpenedTabs)
        {
            if (!tab.IsLoaded) continue;

            // 基页：仅在未处于浮层态时挂载（浮层态由 OverlayKey 槽承载）
            if (tab.MenuPageType != null && !tab.IsOverlayActive)
            {
                var k = BaseKey(tab);
                if (!MountedKeys.Contains(k)) pending.Add(k);
            }

            if (tab.OverlayPageType != null)
            {
                var k = OverlayKey(tab);
                if (!MountedKeys.Contains(k)) pending.Add(k);
            }
        }

        return pending;
    }

    /// <summary>业务页 mount 槽：与菜单页 Url 无关，仅随 <see cref="OpenedTab.MenuPageRefreshNonce"/> 变化而重挂载。</summary>
    private static string BaseKey(OpenedTab tab) =>
        $"{tab.Key}::base::{tab.MenuPageRefreshNonce}";

    /// <summary>
    /// Example: Key "/orders", OverlayUrl "/orders/edit/5" and nonce 0 give
    /// "/orders::over::/orders/edit/5::0".
    /// </summary>
    private static string OverlayKey(OpenedTab tab) =>
        $"{tab.Key}::over::{tab.OverlayUrl}::{tab.OverlayPageRefreshNonce}";

    /// <summary>
    /// 尝试从 localStorage 还原之前保存的标签。
    /// </summary>
    private async Task TryRestoreTabsAsync()
    {
        try
        {
            var json = await JS.InvokeAsync<string>("localStorage.getItem", "qwx.tabs");
            // A missing item comes back as null and is handled like an empty or whitespace value:
            // nothing is restored.
            if (string.IsNullOrWhiteSpace(json)) return;

            var snapshots = JsonSerializer.Deserialize<TabSnapshot[]>(json);
            // Also covers JSON "null", which deserializes to a null array, and an empty array.
            if (snapshots is not { Length: > 0 }) return;

            TabManager.RestoreSnapshots(snapshots);
        }
        catch
        {
            // 静默失败：localStorage 不可用或数据损坏时正常加载
        }
    }

    /// <summary>
    /// 将标签快照保存到 localStorage。
    /// </summary>
    private async Task SaveSnapshotsAsync()
    {
        try
        {
            var snapshots = TabManager.ExportSnapshots();
            var json = JsonSerializer.Serialize(snapshots);
            // Replaces the whole stored list with the current snapshot each time.
            await JS.InvokeVoidAsync("localStorage.setItem", "qwx.tabs", json);
        }
        catch
        {
            // 静默失败
        }
    }

    private void OnTabsChanged()
    {
        // Runs on the component's dispatcher. The save is awaited inside the lambda, but the event
        // handler does not await the InvokeAsync task.
        InvokeAsync(async () =>
        {
            StateHasChanged();
            if (RestoreAttempted)
            {
                await SaveSnapshotsAsync();
            }
        });
    }

    private void OnRetryBaseClick(OpenedTab tab)
    {
        // The new nonce changes BaseKey to a key absent from MountedKeys. The next render
        // therefore shows the skeleton, and the pass after it a new page instance.
        tab.MenuPageRefreshNonce++;
        StateHasChanged();
    }

    private void OnRetryOverlayClick(OpenedTab tab)
    {
        // Same remount path as the base retry, applied to the overlay key.
        tab.OverlayPageRefreshNonce++;
        StateHasChanged();
    }

    public void Dispose()
    {
        TabManager.OnChanged -= OnTabsChanged;
    }
}
