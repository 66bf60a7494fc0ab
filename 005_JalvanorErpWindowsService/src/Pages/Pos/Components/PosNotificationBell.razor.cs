/*
 * Renders a bell button for the POS header, with a badge showing the sum of four counts the parent
 * supplies: failed trace-code uploads, pending uploads, low stock and near expiry. Clicking the
 * bell opens a panel that lists one row for each nonzero count. The parent owns the counts and the
 * CountsLoaded flag; this component owns only panel visibility and the retry state. Clicking a
 * stock or expiry row closes the panel and passes a fixed action key to OnAction. The
 * failed-upload row's retry button awaits OnRetryTrace and then shows a success or error footer.
 * ShouldRender compares current values with a snapshot taken in OnAfterRender, so parent updates
 * that change nothing skip rendering.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// POS 全屏顶栏消息通知组件（合并追溯/库存/近效期）
/// </summary>
public class PosNotificationBell : ComponentBase
{
    /// <summary>
    /// Scope attribute added to every element opened through the builder. The same token is also
    /// written literally inside each markup constant below, so scoped style rules match both kinds
    /// of element, and changing it means changing every literal occurrence.
    /// </summary>
    private const string CssScope = "b-jpg8ulblw3";

    /// <summary>
    /// Fixed SVG and HTML fragments are inserted with AddMarkupContent, so they are emitted as raw
    /// markup and not escaped. Each fragment carries the scope token inline, because AddAttribute
    /// applies it only to the element currently opened through the builder.
    /// </summary>
    private const string BellIconMarkup =
        "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-jpg8ulblw3>"
        + "<path d=\"M18 8A6 6 0 006 8c0 7-3 9-3 9h18s-3-2-3-9\" b-jpg8ulblw3></path>\r\n"
        + "<path d=\"M13.73 21a2 2 0 01-3.46 0\" b-jpg8ulblw3></path></svg>";

    /// <summary>
    /// Panel body content when the total is zero and the parent has not yet set CountsLoaded.
    /// </summary>
    private const string LoadingMarkup =
        "<div class=\"pos-notif-empty pos-notif-loading\" b-jpg8ulblw3>"
        + "<span class=\"pos-notif-loading-spinner\" aria-hidden=\"true\" b-jpg8ulblw3></span>\r\n"
        + "<span b-jpg8ulblw3>正在加载通知...</span></div>";

    /// <summary>
    /// Panel body content when the total is zero and CountsLoaded is true.
    /// </summary>
    private const string EmptyMarkup =
        "<div class=\"pos-notif-empty\" b-jpg8ulblw3>"
        + "<svg width=\"32\" height=\"32\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" opacity=\"0.3\" aria-hidden=\"true\" b-jpg8ulblw3>"
        + "<path d=\"M18 8A6 6 0 006 8c0 7-3 9-3 9h18s-3-2-3-9\" b-jpg8ulblw3></path>\r\n"
        + "<path d=\"M13.73 21a2 2 0 01-3.46 0\" b-jpg8ulblw3></path></svg>\r\n"
        + "<span b-jpg8ulblw3>暂无待处理通知</span></div>";

    /// <summary>
    /// Icon for the failed-upload row. The pending row's icon below uses the same outline without
    /// the two exclamation lines.
    /// </summary>
    private const string TraceFailedIconMarkup =
        "<div class=\"pos-notif-icon\" b-jpg8ulblw3>"
        + "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-jpg8ulblw3>"
        + "<path d=\"M12 22s8-4 8-10V5l-8-3-8 3v7c0 6 8 10 8 10z\" b-jpg8ulblw3></path>\r\n"
        + "<line x1=\"12\" y1=\"8\" x2=\"12\" y2=\"12\" b-jpg8ulblw3></line>"
        + "<line x1=\"12\" y1=\"16\" x2=\"12.01\" y2=\"16\" b-jpg8ulblw3></line></svg></div>\r\n";

    private const string TracePendingIconMarkup =
        "<div class=\"pos-notif-icon\" b-jpg8ulblw3>"
        + "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-jpg8ulblw3>"
        + "<path d=\"M12 22s8-4 8-10V5l-8-3-8 3v7c0 6 8 10 8 10z\" b-jpg8ulblw3></path></svg></div>\r\n";

    private const string LowStockIconMarkup =
        "<div class=\"pos-notif-icon\" b-jpg8ulblw3>"
        + "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-jpg8ulblw3>"
        + "<path d=\"M10.29 3.86L1.82 18a2 2 0 001.71 3h16.94a2 2 0 001.71-3L13.71 3.86a2 2 0 00-3.42 0z\" b-jpg8ulblw3></path>\r\n"
        + "<line x1=\"12\" y1=\"9\" x2=\"12\" y2=\"13\" b-jpg8ulblw3></line>"
        + "<line x1=\"12\" y1=\"17\" x2=\"12.01\" y2=\"17\" b-jpg8ulblw3></line></svg></div>\r\n";

    private const string NearExpiryIconMarkup =
        "<div class=\"pos-notif-icon\" b-jpg8ulblw3>"
        + "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-jpg8ulblw3>"
        + "<circle cx=\"12\" cy=\"12\" r=\"10\" b-jpg8ulblw3></circle>"
        + "<polyline points=\"12 6 12 12 16 14\" b-jpg8ulblw3></polyline></svg></div>\r\n";

    /// <summary>
    /// Appears inside the retry button only while no retry is running; a spinner span takes its
    /// place during a retry.
    /// </summary>
    private const string RetryIconMarkup =
        "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-jpg8ulblw3>"
        + "<polyline points=\"1 4 1 10 7 10\" b-jpg8ulblw3></polyline>"
        + "<path d=\"M3.51 15a9 9 0 105.64-11.46L1 10\" b-jpg8ulblw3></path></svg>";

    /// <summary>
    /// Trailing marker on the two rows that respond to clicks.
    /// </summary>
    private const string ArrowMarkup = "<span class=\"pos-notif-arrow\" b-jpg8ulblw3>›</span>";

    /// <summary>
    /// Each count adds one panel row when it is greater than zero, and all four are summed into the
    /// badge total.
    /// </summary>
    [Parameter] public int TraceFailedCount { get; set; }
    [Parameter] public int TracePendingCount { get; set; }
    [Parameter] public int LowStockCount { get; set; }
    [Parameter] public int NearExpiryCount { get; set; }
    /// <summary>
    /// Matters only when the total is zero, where it chooses the loading text over the empty text.
    /// </summary>
    [Parameter] public bool CountsLoaded { get; set; }
    /// <summary>
    /// Receives "stock-alert" or "near-expiry" from the matching row, and is invoked only if a
    /// handler is bound.
    /// </summary>
    [Parameter] public EventCallback<string> OnAction { get; set; }
    /// <summary>
    /// Awaited by the retry button. An exception thrown from it is caught in OnRetryTraceClick and
    /// turned into the error footer.
    /// </summary>
    [Parameter] public EventCallback OnRetryTrace { get; set; }

    /// <summary>
    /// Local UI state. None of it is a parameter, so only this component's own handlers change it.
    /// </summary>
    private bool ShowPanel;
    private bool Retrying;
    private bool RetrySuccess;
    private string RetryMessage = string.Empty;

    /// <summary>
    /// Feeds the badge and the aria-label. For counts 3, 0, 120 and 5 it is 128, which the badge
    /// shows as 99+.
    /// </summary>
    private int TotalCount => TraceFailedCount + TracePendingCount + LowStockCount + NearExpiryCount;

    /// <summary>
    /// The render tree is built by hand. Each sequence number is a fixed literal tied to its call
    /// site, and the diff uses these numbers to match frames across renders. When editing, keep
    /// them unique, constant and never computed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pos-notif-bell-wrapper");
        // The two-argument overload adds the scope token as an attribute with no value.
        builder.AddAttribute(2, CssScope);

        // 铃铛按钮
        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "class", "pos-btn pos-btn-ghost pos-header-btn pos-notif-bell-btn");
        builder.AddAttribute(5, "title", "通知中心");
        builder.AddAttribute(6, "aria-label", "通知中心，" + TotalCount + " 条待处理");
        // Stopping propagation keeps this click from reaching onclick handlers on ancestor
        // elements outside the component.
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePanel));
        builder.AddEventStopPropagationAttribute(8, "onclick", true);
        builder.AddAttribute(9, CssScope);
        builder.AddMarkupContent(10, BellIconMarkup);
        // The badge is left out entirely at zero rather than showing 0.
        if (TotalCount > 0)
        {
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "pos-notif-badge");
            builder.AddAttribute(13, "aria-hidden", "true");
            builder.AddAttribute(14, CssScope);
            builder.AddContent(15, TotalCount > 99 ? "99+" : TotalCount.ToString());
            builder.CloseElement();
        }
        builder.CloseElement();

        // The backdrop and panel render only while the panel is open. Clicking the backdrop closes
        // the panel and clears any retry message.
        if (ShowPanel)
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "pos-notif-backdrop");
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePanel));
            builder.AddAttribute(19, CssScope);
            builder.CloseElement();

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "pos-notif-panel");
            builder.AddAttribute(22, "role", "dialog");
            builder.AddAttribute(23, "aria-modal", "true");
            builder.AddAttribute(24, "aria-label", "通知中心");
            builder.AddAttribute(25, CssScope);

            // 标题栏
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "pos-notif-header");
            builder.AddAttribute(28, CssScope);
            builder.AddMarkupContent(29, "<span class=\"pos-notif-title\" b-jpg8ulblw3>通知中心</span>\r\n");
            builder.OpenElement(30, "button");
            builder.AddAttribute(31, "class", "pos-notif-close");
            builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePanel));
            builder.AddAttribute(33, "aria-label", "关闭");
            builder.AddAttribute(34, CssScope);
            builder.AddMarkupContent(35, "✕");
            builder.CloseElement();
            builder.CloseElement();

            // 内容区
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "pos-notif-body");
            builder.AddAttribute(38, CssScope);
            // The order of checks matters. A nonzero total shows the rows even if CountsLoaded is
            // still false; only a zero total falls back to the loading or empty text.
            if (TotalCount == 0 && !CountsLoaded)
            {
                builder.AddMarkupContent(39, LoadingMarkup);
            }
            else if (TotalCount == 0)
            {
                builder.AddMarkupContent(40, EmptyMarkup);
            }
            else
            {
                // Rows appear in a fixed order (danger, info, warning, warning), and each is gated
                // only on its own count.
                if (TraceFailedCount > 0)
                {
                    builder.OpenElement(41, "div");
                    builder.AddAttribute(42, "class", "pos-notif-item pos-notif-danger");
                    builder.AddAttribute(43, CssScope);
                    builder.AddMarkupContent(44, TraceFailedIconMarkup);
                    builder.OpenElement(45, "div");
                    builder.AddAttribute(46, "class", "pos-notif-content");
                    builder.AddAttribute(47, CssScope);
                    builder.AddMarkupContent(48, "<span class=\"pos-notif-item-title\" b-jpg8ulblw3>追溯码上报失败</span>\r\n");
                    builder.OpenElement(49, "span");
                    builder.AddAttribute(50, "class", "pos-notif-item-desc");
                    builder.AddAttribute(51, CssScope);
                    builder.AddContent(52, TraceFailedCount);
                    builder.AddMarkupContent(53, " 条记录上报失败");
                    builder.CloseElement();
                    builder.CloseElement();
                    // The button is disabled while a retry runs. OnRetryTraceClick also checks
                    // Retrying, in case a click arrives before the disabled state has rendered.
                    builder.OpenElement(54, "button");
                    builder.AddAttribute(55, "class", "pos-notif-retry-btn");
                    builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRetryTraceClick));
                    // Keeps the click from bubbling to the row and panel containers.
                    builder.AddEventStopPropagationAttribute(57, "onclick", true);
                    builder.AddAttribute(58, "disabled", Retrying);
                    builder.AddAttribute(59, "aria-label", "重新上报");
                    builder.AddAttribute(60, CssScope);
                    if (Retrying)
                    {
                        builder.AddMarkupContent(61, "<span class=\"pos-notif-retry-spinner\" b-jpg8ulblw3></span>");
                    }
                    else
                    {
                        builder.AddMarkupContent(62, RetryIconMarkup);
                    }
                    builder.AddMarkupContent(63, "<span b-jpg8ulblw3>重试</span>");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                // The pending row is informational: it has no click handler and repeats its count
                // in a pill on the right.
                if (TracePendingCount > 0)
                {
                    builder.OpenElement(64, "div");
                    builder.AddAttribute(65, "class", "pos-notif-item pos-notif-info");
                    builder.AddAttribute(66, CssScope);
                    builder.AddMarkupContent(67, TracePendingIconMarkup);
                    builder.OpenElement(68, "div");
                    builder.AddAttribute(69, "class", "pos-notif-content");
                    builder.AddAttribute(70, CssScope);
                    builder.AddMarkupContent(71, "<span class=\"pos-notif-item-title\" b-jpg8ulblw3>追溯码待上报</span>\r\n");
                    builder.OpenElement(72, "span");
                    builder.AddAttribute(73, "class", "pos-notif-item-desc");
                    builder.AddAttribute(74, CssScope);
                    builder.AddContent(75, TracePendingCount);
                    builder.AddMarkupContent(76, " 条记录排队中，自动处理");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(77, "span");
                    builder.AddAttribute(78, "class", "pos-notif-count pos-notif-count-info");
                    builder.AddAttribute(79, CssScope);
                    builder.AddContent(80, TracePendingCount);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                if (LowStockCount > 0)
                {
                    builder.OpenElement(81, "div");
                    builder.AddAttribute(82, "class", "pos-notif-item pos-notif-warning");
                    // The lambda captures a fixed key. A click anywhere on the row runs
                    // OnActionClick, which closes the panel before notifying the parent.
                    builder.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnActionClick("stock-alert")));
                    builder.AddAttribute(84, CssScope);
                    builder.AddMarkupContent(85, LowStockIconMarkup);
                    builder.OpenElement(86, "div");
                    builder.AddAttribute(87, "class", "pos-notif-content");
                    builder.AddAttribute(88, CssScope);
                    builder.AddMarkupContent(89, "<span class=\"pos-notif-item-title\" b-jpg8ulblw3>库存告急</span>\r\n");
                    builder.OpenElement(90, "span");
                    builder.AddAttribute(91, "class", "pos-notif-item-desc");
                    builder.AddAttribute(92, CssScope);
                    builder.AddContent(93, LowStockCount);
                    builder.AddMarkupContent(94, " 种商品库存不足");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(95, ArrowMarkup);
                    builder.CloseElement();
                }
                if (NearExpiryCount > 0)
                {
                    builder.OpenElement(96, "div");
                    builder.AddAttribute(97, "class", "pos-notif-item pos-notif-warning");
                    builder.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnActionClick("near-expiry")));
                    builder.AddAttribute(99, CssScope);
                    builder.AddMarkupContent(100, NearExpiryIconMarkup);
                    builder.OpenElement(101, "div");
                    builder.AddAttribute(102, "class", "pos-notif-content");
                    builder.AddAttribute(103, CssScope);
                    builder.AddMarkupContent(104, "<span class=\"pos-notif-item-title\" b-jpg8ulblw3>近效期预警</span>\r\n");
                    builder.OpenElement(105, "span");
                    builder.AddAttribute(106, "class", "pos-notif-item-desc");
                    builder.AddAttribute(107, CssScope);
                    builder.AddContent(108, NearExpiryCount);
                    builder.AddMarkupContent(109, " 种商品90天内到期");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(110, ArrowMarkup);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            // 重试结果提示
            if (!string.IsNullOrEmpty(RetryMessage))
            {
                // The footer appears only after a retry attempt. It stays until ClosePanel,
                // OnActionClick or the next retry clears RetryMessage.
                builder.OpenElement(111, "div");
                // RetrySuccess only selects the style class and means nothing while RetryMessage
                // is empty.
                builder.AddAttribute(112, "class", "pos-notif-footer " + (RetrySuccess ? "pos-notif-footer-success" : "pos-notif-footer-error"));
                builder.AddAttribute(113, CssScope);
                builder.AddContent(114, RetryMessage);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Opening or closing through the bell leaves RetryMessage as it is, unlike ClosePanel.
    /// </summary>
    private void TogglePanel() => ShowPanel = !ShowPanel;

    private void ClosePanel()
    {
        ShowPanel = false;
        RetryMessage = string.Empty;
    }

    /// <summary>
    /// Closes the panel and clears the message before the parent's handler runs. With no handler
    /// bound, the click only closes the panel.
    /// </summary>
    private async Task OnActionClick(string action)
    {
        ShowPanel = false;
        RetryMessage = string.Empty;
        if (OnAction.HasDelegate)
        {
            await OnAction.InvokeAsync(action);
        }
    }

    /// <summary>
    /// Steps, in order: return early if a retry is already running, set Retrying and render at once
    /// so the spinner shows during the await, then await the parent.
    /// </summary>
    private async Task OnRetryTraceClick()
    {
        if (Retrying) return;
        Retrying = true;
        RetryMessage = string.Empty;
        StateHasChanged();
        try
        {
            if (OnRetryTrace.HasDelegate)
            {
                await OnRetryTrace.InvokeAsync();
            }
            RetrySuccess = true;
            // The count is read after the await returns. It is whatever value the parameter holds
            // at that moment, not necessarily the count the user saw when clicking.
            RetryMessage = $"已将 {TraceFailedCount} 条记录重新加入上报队列";
        }
        catch
        {
            // Any exception from the parent callback ends up here. The exception itself is
            // discarded and only a fixed message is shown.
            RetrySuccess = false;
            RetryMessage = "重试失败，请稍后再试";
        }
        finally
        {
            // Runs on both the success and failure paths, so the button is re-enabled even when
            // the callback throws.
            Retrying = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Snapshot of the values used in the last completed render. The -1 starting values differ from
    /// any nonnegative count, so the first comparison reports a change.
    /// </summary>
    private int PrevTotal = -1;
    private bool PrevShowPanel;
    private bool PrevRetrying;
    private bool PrevCountsLoaded;
    private (int, int, int, int) PrevCounts = (-1, -1, -1, -1);

    /// <summary>
    /// Only the total, the per-category counts, panel state, retry state and load flag trigger a re-render. RetryMessage and
    /// RetrySuccess are not compared. Their changes show up because Retrying flips alongside them
    /// in OnRetryTraceClick, and ClosePanel and OnActionClick clear the message while ShowPanel
    /// changes.
    /// </summary>
    protected override bool ShouldRender()
    {
        // The tuple check catches counts that move between categories while the sum stays the
        // same. For example, going from 2,0,0,0 to 0,2,0,0 keeps the total at 2 but changes which
        // row is shown.
        if (TotalCount != PrevTotal
            || ShowPanel != PrevShowPanel
            || Retrying != PrevRetrying
            || CountsLoaded != PrevCountsLoaded
            || (TraceFailedCount, TracePendingCount, LowStockCount, NearExpiryCount) != PrevCounts)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Runs only after a render actually happens, so the snapshot matches what is on screen. When
    /// ShouldRender returns false this is skipped, and the older snapshot is kept for the next
    /// comparison.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        PrevTotal = TotalCount;
        PrevShowPanel = ShowPanel;
        PrevRetrying = Retrying;
        PrevCountsLoaded = CountsLoaded;
        PrevCounts = (TraceFailedCount, TracePendingCount, LowStockCount, NearExpiryCount);
    }
}
