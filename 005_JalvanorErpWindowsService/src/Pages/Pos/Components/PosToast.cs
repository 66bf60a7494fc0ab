/*
 * Shows a stack of short-lived notification toasts, each with a type icon, message text, a close
 * button and, when it has a positive duration, a progress bar. Show appends a ToastItem, trims the
 * list to the five newest and starts a one-shot timer. When that timer expires, or when the close
 * button calls DismissToast, BeginDismiss marks the toast as leaving, and a second 300 ms timer
 * removes it. Timer callbacks run on thread-pool threads, so each one checks _disposed and sends
 * its work back through InvokeAsync before touching _toasts. Dispose sets the flag and disposes
 * every pending timer.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components
{
    public class PosToast : ComponentBase, IDisposable
    {
        public enum ToastType
        {
            Success,
            Error,
            Warning,
            Info
        }

        /// <summary>
        /// Visible toasts in insertion order, oldest first. Rendering walks this list in order, and
        /// Show removes entries from the front when more than five are present.
        /// </summary>
        private readonly List<ToastItem> _toasts = new();
        /// <summary>
        /// One-shot removal timers started by BeginDismiss, kept so Dispose can stop any that have
        /// not yet fired.
        /// </summary>
        private readonly List<System.Threading.Timer> _animationTimers = new();

        private class ToastItem
        {
            public int Id { get; set; }
            public string Message { get; set; }
            public ToastType Type { get; set; }
            /// <summary>
            /// Auto-dismiss delay in milliseconds. Zero or less means the toast stays until it is
            /// closed and gets no progress bar.
            /// </summary>
            public int Duration { get; set; }
            /// <summary>
            /// Set by BeginDismiss to switch the CSS class from pos-toast-enter to pos-toast-leave
            /// for the final 300 ms.
            /// </summary>
            public bool Leaving { get; set; }
            /// <summary>
            /// Auto-dismiss timer, null when Duration is zero or less. It is disposed when the
            /// toast is trimmed, closed by hand or the component is disposed.
            /// </summary>
            public System.Threading.Timer Timer { get; set; }
        }

        /// <summary>
        /// Pre-incremented by Show, so the first toast gets Id 1. Ids serve both as render keys and
        /// as lookup keys for dismissal.
        /// </summary>
        private int _nextId = 0;
        /// <summary>
        /// Set by Dispose and checked at the start of every timer callback, so a timer that fires
        /// late does nothing.
        /// </summary>
        private bool _disposed = false;

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "pos-toast-container");

            foreach (var toast in _toasts)
            {
                // Each toast element is keyed by its Id (SetKey below), so diffing keeps every
                // toast matched to its own element when toasts before it are removed.
                __builder.OpenElement(2, "div");
                // For an Error toast that is not leaving, this yields "pos-toast pos-toast-error
                // pos-toast-enter"; the enum name is lower-cased to build the type class.
                __builder.AddAttribute(3, "class", $"pos-toast pos-toast-{toast.Type.ToString().ToLower()} {(toast.Leaving ? "pos-toast-leave" : "pos-toast-enter")}");

                // Icon based on type
                __builder.SetKey(toast.Id);
                __builder.OpenElement(4, "div");
                __builder.AddAttribute(5, "class", "pos-toast-icon");

                // Picks an inline SVG per type. A ToastType value outside the four cases renders
                // an empty icon div.
                switch (toast.Type)
                {
                    case ToastType.Success:
                        __builder.AddMarkupContent(6, @"<svg width=""20"" height=""20"" viewBox=""0 0 24 24"" fill=""none"" stroke=""currentColor"" stroke-width=""2.5""><polyline points=""20 6 9 17 4 12""></polyline></svg>");
                        break;
                    case ToastType.Error:
                        __builder.AddMarkupContent(7, @"<svg width=""20"" height=""20"" viewBox=""0 0 24 24"" fill=""none"" stroke=""currentColor"" stroke-width=""2.5""><circle cx=""12"" cy=""12"" r=""10""></circle>
                            <line x1=""15"" y1=""9"" x2=""9"" y2=""15""></line>
                            <line x1=""9"" y1=""9"" x2=""15"" y2=""15""></line></svg>");
                        break;
                    case ToastType.Warning:
                        __builder.AddMarkupContent(8, @"<svg width=""20"" height=""20"" viewBox=""0 0 24 24"" fill=""none"" stroke=""currentColor"" stroke-width=""2.5""><path d=""M10.29 3.86L1.82 18a2 2 0 001.71 3h16.94a2 2 0 001.71-3L13.71 3.86a2 2 0 00-3.42 0z""></path>
                            <line x1=""12"" y1=""9"" x2=""12"" y2=""13""></line>
                            <line x1=""12"" y1=""17"" x2=""12.01"" y2=""17""></line></svg>");
                        break;
                    case ToastType.Info:
                        __builder.AddMarkupContent(9, @"<svg width=""20"" height=""20"" viewBox=""0 0 24 24"" fill=""none"" stroke=""currentColor"" stroke-width=""2.5""><circle cx=""12"" cy=""12"" r=""10""></circle>
                            <line x1=""12"" y1=""16"" x2=""12"" y2=""12""></line>
                            <line x1=""12"" y1=""8"" x2=""12.01"" y2=""8""></line></svg>");
                        break;
                }
                __builder.CloseElement(); // pos-toast-icon

                // Content
                __builder.AddMarkupContent(10, @"
            ");
                __builder.OpenElement(11, "div");
                __builder.AddAttribute(12, "class", "pos-toast-content");
                __builder.OpenElement(13, "span");
                __builder.AddAttribute(14, "class", "pos-toast-message");
                __builder.AddContent(15, toast.Message);
                __builder.CloseElement(); // pos-toast-message
                __builder.CloseElement(); // pos-toast-content

                // Close button
                __builder.AddMarkupContent(16, @"
            ");
                __builder.OpenElement(17, "button");
                __builder.AddAttribute(18, "class", "pos-toast-close");
                // The lambda captures the current toast's Id, so each close button dismisses its
                // own toast even after toasts before it are removed.
                __builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DismissToast(toast.Id)));
                __builder.AddMarkupContent(20, @"<svg width=""14"" height=""14"" viewBox=""0 0 24 24"" fill=""none"" stroke=""currentColor"" stroke-width=""2""><line x1=""18"" y1=""6"" x2=""6"" y2=""18""></line>
                    <line x1=""6"" y1=""6"" x2=""18"" y2=""18""></line></svg>");
                __builder.CloseElement(); // pos-toast-close

                // Progress bar
                if (toast.Duration > 0)
                {
                    // Timed toasts get a progress bar whose animation-duration equals the
                    // auto-dismiss delay, e.g. "animation-duration: 5000ms;" for an Error shown
                    // with its default duration.
                    __builder.OpenElement(21, "div");
                    __builder.AddAttribute(22, "class", "pos-toast-progress");
                    __builder.OpenElement(23, "div");
                    __builder.AddAttribute(24, "class", "pos-toast-progress-bar");
                    __builder.AddAttribute(25, "style", $"animation-duration: {toast.Duration}ms;");
                    __builder.CloseElement(); // pos-toast-progress-bar
                    __builder.CloseElement(); // pos-toast-progress
                }

                __builder.CloseElement(); // pos-toast
            }

            __builder.CloseElement(); // pos-toast-container
        }

        /// <summary>
        /// Adds a toast and renders at once. Because it calls StateHasChanged directly, callers
        /// outside this component's own event handlers must run it on the component's dispatcher.
        /// </summary>
        public void Show(string message, ToastType type = ToastType.Success, int durationMs = 3000)
        {
            var toast = new ToastItem
            {
                Id = ++_nextId,
                Message = message,
                Type = type,
                Duration = durationMs
            };

            _toasts.Add(toast);

            // Limit visible toasts to 5
            while (_toasts.Count > 5)
            {
                // Trimming drops the oldest toasts at once, without the leave state, and disposes
                // their auto timers. Adding a sixth toast therefore removes the first one shown.
                _toasts[0].Timer?.Dispose();
                _toasts.RemoveAt(0);
            }

            if (durationMs > 0)
            {
                // One-shot timer (period Timeout.Infinite) that fires once after durationMs on a
                // thread-pool thread.
                toast.Timer = new System.Threading.Timer(_ =>
                {
                    if (_disposed) return;
                    try
                    {
                        // InvokeAsync runs BeginDismiss on the component's dispatcher, where
                        // changing _toasts and calling StateHasChanged are allowed. The catch
                        // swallows a failure to dispatch.
                        InvokeAsync(() =>
                        {
                            BeginDismiss(toast.Id);
                        });
                    }
                    catch
                    {
                        // Component may be disposed
                    }
                }, null, durationMs, Timeout.Infinite);
            }

            StateHasChanged();
        }

        /// <summary>
        /// Shortcuts with per-type defaults: 3000 ms for success and info, 4000 ms for warnings and
        /// 5000 ms for errors.
        /// </summary>
        public void Success(string message, int durationMs = 3000) => Show(message, ToastType.Success, durationMs);
        public void Error(string message, int durationMs = 5000) => Show(message, ToastType.Error, durationMs);
        public void Warning(string message, int durationMs = 4000) => Show(message, ToastType.Warning, durationMs);
        public void Info(string message, int durationMs = 3000) => Show(message, ToastType.Info, durationMs);

        /// <summary>
        /// First phase of removal: the toast stays in the list with the leave class for 300 ms,
        /// then a second timer removes it. An Id no longer in the list, such as that of a toast
        /// already trimmed, is ignored.
        /// </summary>
        private void BeginDismiss(int id)
        {
            var toast = _toasts.Find(t => t.Id == id);
            if (toast == null) return;

            toast.Leaving = true;
            StateHasChanged();

            // Start timer for removal after animation completes
            var animationTimer = new System.Threading.Timer(_ =>
            {
                if (_disposed) return;
                try
                {
                    InvokeAsync(() =>
                    {
                        // RemoveAll by Id does nothing if the toast was already trimmed away
                        // during the 300 ms.
                        _toasts.RemoveAll(t => t.Id == id);
                        StateHasChanged();
                    });
                }
                catch
                {
                    // Component may be disposed
                }
            }, null, 300, Timeout.Infinite);
            _animationTimers.Add(animationTimer);
        }

        /// <summary>
        /// Close-button path. Disposing the auto timer first stops it from starting a second
        /// BeginDismiss for the same toast later.
        /// </summary>
        private void DismissToast(int id)
        {
            var toast = _toasts.Find(t => t.Id == id);
            if (toast != null)
            {
                toast.Timer?.Dispose();
                BeginDismiss(id);
            }
        }

        public void Dispose()
        {
            // Set before the timers are disposed, so any callback that fires after this point
            // returns at its flag check.
            _disposed = true;
            foreach (var toast in _toasts)
            {
                toast.Timer?.Dispose();
            }
            foreach (var timer in _animationTimers)
            {
                timer.Dispose();
            }
            _animationTimers.Clear();
            _toasts.Clear();
        }
    }
}
