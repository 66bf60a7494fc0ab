/*
 * Renders the app's current messages as a stack of dismissible bars, one per message, with an
 * icon, text, time and copy and close buttons. The component reads its list from the injected
 * AppMessageService on initialization and again whenever the service raises OnChange, then
 * re-renders. Messages with a positive AutoDismissSeconds each get one one-shot timer that
 * dismisses them through the service. Timers are kept in a dictionary keyed by message id and
 * disposed when their message leaves the list, when closed by hand, or on component disposal.
 */
using System.Text.Json;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Jalvanor.Erp.Windows.Service.Shared;

public class AppMessageBar : ComponentBase, IDisposable, IAsyncDisposable
{
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private AppMessageService AppMsgService { get; set; } = null!;

    /// <summary>
    /// Snapshot from the service. It starts empty, so nothing renders until OnInitialized fills it.
    /// </summary>
    private IReadOnlyList<AppMessageItem> CurrentMessages = Array.Empty<AppMessageItem>();
    /// <summary>
    /// Holds one timer per message id. The key check in RefreshMessages keeps later refreshes from
    /// starting a second timer for the same message.
    /// </summary>
    private readonly Dictionary<string, System.Threading.Timer> Timers = new();
    /// <summary>
    /// Set first in Dispose and checked by OnChange and the timer callbacks, so work arriving after
    /// teardown is dropped.
    /// </summary>
    private bool Disposed;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no messages, not even the wrapper div is emitted.
        if (CurrentMessages.Count == 0) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "app-msg-bar-wrapper");

        // Sequence numbers repeat on each pass because they mark a position in this code, not a
        // particular message.
        foreach (var msg in CurrentMessages)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "app-msg-bar app-msg-" + LevelCss(msg.Level));

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "app-msg-content");

            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "app-msg-icon");
            // Error shows ✗ and Warning shows ⚠. Any other level falls to ℹ.
            switch (msg.Level)
            {
                case AppMessageLevel.Error:
                    builder.AddContent(8, "✗");
                    break;
                case AppMessageLevel.Warning:
                    builder.AddContent(9, "⚠");
                    break;
                default:
                    builder.AddContent(10, "ℹ");
                    break;
            }
            builder.CloseElement();
            builder.AddMarkupContent(11, " ");

            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "app-msg-text");
            builder.AddContent(14, msg.Content);
            builder.CloseElement();
            builder.AddMarkupContent(15, " ");

            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "app-msg-time");
            // Uses a 24-hour clock, so 2:05:09 PM renders as 14:05:09.
            builder.AddContent(18, msg.CreatedAt.ToString("HH:mm:ss"));
            builder.CloseElement();

            builder.CloseElement();
            builder.AddMarkupContent(19, " ");

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "app-msg-actions");

            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "class", "app-msg-btn app-msg-copy-btn");
            builder.AddAttribute(24, "title", "复制消息");
            // The lambda captures this iteration's msg, so each button copies its own text.
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyMessage(msg.Content)));
            // Keeps the click from bubbling to enclosing elements.
            builder.AddEventStopPropagationAttribute(26, "onclick", true);
            builder.AddMarkupContent(27, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><rect x=\"9\" y=\"9\" width=\"13\" height=\"13\" rx=\"2\" ry=\"2\"></rect><path d=\"M5 15H4a2 2 0 0 1-2-2V4a2 2 0 0 1 2-2h9a2 2 0 0 1 2 2v1\"></path></svg>");
            builder.CloseElement();
            builder.AddMarkupContent(28, " ");

            builder.OpenElement(29, "button");
            builder.AddAttribute(30, "class", "app-msg-btn app-msg-close-btn");
            builder.AddAttribute(31, "title", "关闭");
            builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Dismiss(msg.Id)));
            builder.AddEventStopPropagationAttribute(33, "onclick", true);
            builder.AddMarkupContent(34, " &times; ");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        AppMsgService.OnChange += OnChange;
        RefreshMessages();
    }

    private void OnChange()
    {
        if (Disposed) return;
        // OnChange can be raised from a timer thread, so the refresh and re-render are marshalled
        // onto the renderer's context.
        InvokeAsync(() =>
        {
            RefreshMessages();
            StateHasChanged();
        });
    }

    private void RefreshMessages()
    {
        CurrentMessages = AppMsgService.Messages;

        foreach (var msg in CurrentMessages)
        {
            // A message with AutoDismissSeconds of 5 gets a timer due in 5000 ms. Its
            // Timeout.Infinite period makes it fire once.
            if (msg.AutoDismissSeconds > 0 && !Timers.ContainsKey(msg.Id))
            {
                var id = msg.Id;
                var timer = new System.Threading.Timer(_ =>
                {
                    if (Disposed) return;
                    AppMsgService.Dismiss(id);
                    // The callback runs on a thread-pool thread, while Timers is a plain
                    // Dictionary used on the renderer's context. The cleanup is therefore
                    // marshalled there.
                    _ = InvokeAsync(() => CleanupTimer(id));
                }, null, msg.AutoDismissSeconds * 1000, Timeout.Infinite);
                Timers[id] = timer;
            }
        }

        // Clean up timers for removed messages
        var activeIds = new HashSet<string>(CurrentMessages.Select(m => m.Id));
        // ToList copies the keys first, because CleanupTimer removes entries during the loop.
        foreach (var key in Timers.Keys.Where(k => !activeIds.Contains(k)).ToList())
        {
            CleanupTimer(key);
        }
    }

    private void Dismiss(string id)
    {
        AppMsgService.Dismiss(id);
        // Drops the timer at once so it can't fire for a message already closed.
        CleanupTimer(id);
    }

    private async Task CopyMessage(string content)
    {
        try
        {
            // Tries the browser Clipboard API first. The textarea fallback runs only if this call
            // throws.
            await JS.InvokeVoidAsync("navigator.clipboard.writeText", content);
        }
        catch
        {
            try
            {
                // Serializing yields a quoted, escaped JavaScript string literal, so the text can
                // be placed inside the script. Any failure of the fallback is swallowed.
                var escaped = JsonSerializer.Serialize(content);
                await JS.InvokeVoidAsync("eval", $"(function(){{var ta=document.createElement('textarea');ta.value={escaped};document.body.appendChild(ta);ta.select();document.execCommand('copy');document.body.removeChild(ta);}})()");
            }
            catch { }
        }
    }

    private void CleanupTimer(string id)
    {
        // Does nothing for an unknown id, so cleaning up twice does no harm.
        if (Timers.TryGetValue(id, out var timer))
        {
            timer.Dispose();
            Timers.Remove(id);
        }
    }

    /// <summary>
    /// For example, Warning becomes "warning", giving the class app-msg-warning.
    /// </summary>
    private string LevelCss(AppMessageLevel level) => level.ToString().ToLower();

    public void Dispose()
    {
        // Set before unsubscribing, so a timer callback already running returns early.
        Disposed = true;
        AppMsgService.OnChange -= OnChange;
        foreach (var timer in Timers.Values)
            timer.Dispose();
        Timers.Clear();
    }

    public ValueTask DisposeAsync()
    {
        Dispose();
        return ValueTask.CompletedTask;
    }
}
