/*
 * Shows a transaction progress card: an elapsed-time header plus up to four steps, for start,
 * items added, checkout and payment. A timer started in OnInitialized recomputes ElapsedSeconds
 * from TransactionStartTime every second and requests a render through InvokeAsync. BuildSteps
 * runs from OnParametersSet, and the three nullable fields remember the elapsed second at which
 * each later step first appeared. ShouldRender compares four values against copies saved in
 * OnAfterRender, and Dispose stops the timer.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

public class PosTransactionTimeline : ComponentBase, IDisposable
{
    private System.Threading.Timer _timer;

    [Parameter] public DateTime? TransactionStartTime { get; set; }
    [Parameter] public int ItemCount { get; set; } = 0;
    [Parameter] public bool IsCheckoutPhase { get; set; } = false;
    [Parameter] public bool IsPaymentDone { get; set; } = false;

    /// <summary>
    /// Whole seconds since TransactionStartTime. It keeps its last value, initially 0, while no
    /// start time is set.
    /// </summary>
    private int ElapsedSeconds = 0;

    private class TimelineStep
    {
        public string Label { get; set; } = "";
        public string TimeLabel { get; set; } = "";
        public bool IsDone { get; set; } = false;
        public bool IsActive { get; set; } = false;
    }

    /// <summary>
    /// Rebuilt in display order on every parameter set: start first, then items, checkout and
    /// payment.
    /// </summary>
    private List<TimelineStep> Steps = new();

    /// <summary>
    /// Null while the matching step is hidden. Each is set from ElapsedSeconds the first time its
    /// step shows and cleared when its condition turns false, so re-entering a phase records a new
    /// time.
    /// </summary>
    private int? _itemsAt;
    private int? _checkoutAt;
    private int? _paymentAt;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "tx-timeline pos-card");
        __builder.AddAttribute(2, "aria-label", "交易时间轴");

        // Header
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "tx-timeline-header");
        __builder.AddMarkupContent(5, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-text-secondary)\" stroke-width=\"2\"><circle cx=\"12\" cy=\"12\" r=\"10\"></circle>\n            <polyline points=\"12 6 12 12 16 14\"></polyline></svg>\n        ");
        __builder.AddMarkupContent(6, "<span class=\"tx-timeline-title\">交易进度</span>\n        ");
        __builder.OpenElement(7, "span");
        __builder.AddAttribute(8, "class", "tx-timeline-elapsed");
        __builder.AddContent(9, FormatElapsed(ElapsedSeconds));
        __builder.CloseElement(); // tx-timeline-elapsed
        __builder.CloseElement(); // tx-timeline-header

        // Steps
        __builder.AddMarkupContent(10, "\n    ");
        __builder.OpenElement(11, "div");
        __builder.AddAttribute(12, "class", "tx-timeline-steps");
        foreach (var step in Steps)
        {
            __builder.OpenElement(13, "div");
            // An item step that is active but not done gets the class "tx-step active ".
            __builder.AddAttribute(14, "class", "tx-step " + (step.IsActive ? "active" : "") + " " + (step.IsDone ? "done" : ""));
            __builder.AddMarkupContent(15, "<div class=\"tx-step-dot\"></div>\n                ");
            __builder.OpenElement(16, "div");
            __builder.AddAttribute(17, "class", "tx-step-info");
            __builder.OpenElement(18, "span");
            __builder.AddAttribute(19, "class", "tx-step-label");
            __builder.AddContent(20, step.Label);
            __builder.CloseElement(); // tx-step-label
            __builder.AddMarkupContent(21, "\n                    ");
            __builder.OpenElement(22, "span");
            __builder.AddAttribute(23, "class", "tx-step-time");
            __builder.AddContent(24, step.TimeLabel);
            __builder.CloseElement(); // tx-step-time
            __builder.CloseElement(); // tx-step-info
            __builder.CloseElement(); // tx-step
        }
        __builder.CloseElement(); // tx-timeline-steps

        __builder.CloseElement(); // tx-timeline
    }

    protected override void OnInitialized()
    {
        // Due time 0 and period 1000 ms mean the first tick is immediate, then one follows each
        // second on a thread-pool thread. InvokeAsync queues the render on the component's
        // dispatcher.
        _timer = new Timer(async _ =>
        {
            if (TransactionStartTime.HasValue)
            {
                // Fractional seconds are truncated, e.g. 90.7 s becomes 90 and is shown as
                // "1分30秒".
                ElapsedSeconds = (int)(DateTime.Now - TransactionStartTime.Value).TotalSeconds;
                await InvokeAsync(StateHasChanged);
            }
        }, null, 0, 1000);
    }

    protected override void OnParametersSet()
    {
        BuildSteps();
    }

    /// <summary>
    /// Steps are rebuilt only when parameters are set. Each "+Ns" label keeps ElapsedSeconds from
    /// when its step first appeared and does not advance with each timer tick.
    /// </summary>
    private void BuildSteps()
    {
        Steps = new List<TimelineStep>();
        // Without a start time, the first step shows the clock time of this rebuild.
        var start = TransactionStartTime ?? DateTime.Now;
        Steps.Add(new TimelineStep { Label = "开始交易", TimeLabel = start.ToString("HH:mm:ss"), IsDone = true });

        if (ItemCount > 0)
        {
            // For example, if items first appear when ElapsedSeconds is 42, the label reads "+42s"
            // until ItemCount drops back to 0.
            _itemsAt ??= ElapsedSeconds;
            Steps.Add(new TimelineStep
            {
                Label = $"已添加 {ItemCount} 件商品",
                TimeLabel = $"+{_itemsAt}s",
                IsDone = IsCheckoutPhase || IsPaymentDone,
                IsActive = !IsCheckoutPhase && !IsPaymentDone
            });
        }
        else _itemsAt = null;

        // Payment done also counts as past checkout, so this step shows even if IsCheckoutPhase
        // has turned false.
        if (IsCheckoutPhase || IsPaymentDone)
        {
            _checkoutAt ??= ElapsedSeconds;
            Steps.Add(new TimelineStep
            {
                Label = "进入结算",
                TimeLabel = $"+{_checkoutAt}s",
                IsDone = IsPaymentDone,
                IsActive = IsCheckoutPhase && !IsPaymentDone
            });
        }
        else _checkoutAt = null;

        if (IsPaymentDone)
        {
            _paymentAt ??= ElapsedSeconds;
            Steps.Add(new TimelineStep
            {
                Label = "支付完成",
                TimeLabel = $"+{_paymentAt}s",
                IsDone = true,
                IsActive = false
            });
        }
        else _paymentAt = null;
    }

    /// <summary>
    /// Under a minute, only seconds are shown; 125 gives "2分5秒".
    /// </summary>
    private string FormatElapsed(int seconds)
    {
        if (seconds < 60)
            return $"{seconds}秒";
        var min = seconds / 60;
        var sec = seconds % 60;
        return $"{min}分{sec}秒";
    }

    /// <summary>
    /// Values from the last completed render, written in OnAfterRender and read by ShouldRender.
    /// </summary>
    private int _prevElapsed;
    private int _prevItemCount;
    private bool _prevCheckout = false;
    private bool _prevDone = false;

    protected override bool ShouldRender()
    {
        // TransactionStartTime is not compared. While a start time is set, the ticking
        // ElapsedSeconds alone causes about one render per second.
        return ElapsedSeconds != _prevElapsed
            || ItemCount != _prevItemCount
            || IsCheckoutPhase != _prevCheckout
            || IsPaymentDone != _prevDone;
    }

    protected override void OnAfterRender(bool firstRender)
    {
        _prevElapsed = ElapsedSeconds;
        _prevItemCount = ItemCount;
        _prevCheckout = IsCheckoutPhase;
        _prevDone = IsPaymentDone;
    }

    public void Dispose()
    {
        // Stops further ticks. The null-conditional avoids a null reference if the timer was never
        // created.
        _timer?.Dispose();
    }
}
