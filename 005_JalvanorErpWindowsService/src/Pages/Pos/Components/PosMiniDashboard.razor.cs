/*
 * Shows today's sales at a glance on the POS screen, from one PosTodayStatsDto that TradeHomeDal
 * returns for the current tenant and the bound POS. Stats load once at initialization. They load
 * again every 60 seconds from a timer and whenever the terminal context raises Changed. Each
 * successful load replaces Stats and bumps StatsVersion. ShouldRender compares StatsVersion and
 * Expanded with snapshots, so the panel redraws only after new data or an expand toggle. The
 * render tree is built by hand: an optional goal bar, four stat cards with a change against
 * yesterday, an expand and report bar, and, while expanded, a detail panel with payment shares and
 * top goods; Dispose unhooks the event and stops the timer.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// POS 收银台迷你统计面板
///
/// 常驻指标：销售笔数 / 销售额 / 客单价 / 退货笔数，配置了日销售目标时显示目标进度条。
/// 折叠明细：支付分布 + TOP5 热销（展开按钮），另有入口跳转日结报表 /pos/daily-report。
/// </summary>
public class PosMiniDashboard : ComponentBase, IDisposable
{
    /// <summary>
    /// Starts as a default DTO so the panel has values to draw before the first load returns; a
    /// successful LoadStats replaces the whole object and a failed one keeps the previous instance.
    /// </summary>
    private PosTodayStatsDto Stats = new();
    private System.Threading.Timer? RefreshTimer;
    private bool Expanded = false;
    /// <summary>
    /// Set by Dispose; OnInitializedAsync checks it after the first await so a component torn down
    /// during that load never subscribes to Changed or starts the timer.
    /// </summary>
    private bool Disposed;
    /// <summary>
    /// StatsVersion counts successful loads, and the Snap fields hold what the last passing
    /// ShouldRender saw. Starting SnapStatsVersion at -1 makes it differ from StatsVersion 0, so
    /// the first check returns true even before any load.
    /// </summary>
    private int StatsVersion = 0;
    private int SnapStatsVersion = -1;
    private bool SnapExpanded = false;

    /// <summary>
    /// 绑定当前收银 POS（见 IPosTerminalContext），统计按 POS 收窄。
    /// 未绑定时传占位值。
    /// </summary>
    [Inject] private IPosTerminalContext PosTerminal { get; set; } = default!;
    [Inject] private ICurrentUser CurrentUser { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private PosSettingsService PosSettingsSvc { get; set; } = default!;
    [Inject] private TradeHomeDal TradeHomeDal { get; set; } = default!;

    /// <summary>日销售额目标（¥），来自设置中心「基础业务」。0 = 未配置，本区块不渲染。</summary>
    private decimal DailySalesTarget => PosSettingsSvc.Current.DailySalesTarget;

    /// <summary>完成率 0..100（整数，可超 100%）</summary>
    private int GoalPercent => DailySalesTarget <= 0 ? 0
        : (int)Math.Round(Stats.SalesAmount / DailySalesTarget * 100);

    /// <summary>按完成率给进度条定颜色：<60% 红警示 / <100% 橙提醒 / ≥100% 绿达成</summary>
    private string GoalColorClass => GoalPercent >= 100 ? "goal-done"
        : GoalPercent >= 60 ? "goal-near" : "goal-low";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mini-dashboard");

        // 标题行
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "mini-dashboard-title");
        builder.AddMarkupContent(4, "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-blue)\" stroke-width=\"2\"><path d=\"M18 20V10M12 20V4M6 20v-6\"></path></svg> 今日营业概览 ");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "mini-dashboard-time");
        // The clock text is taken at render time, so it advances only when ShouldRender lets a
        // render through, such as after a timer reload.
        builder.AddContent(7, DateTime.Now.ToString("HH:mm"));
        builder.CloseElement();
        builder.CloseElement();

        // 今日目标进度
        if (DailySalesTarget > 0)
        {
            // Reached only when a target above zero is configured, so GoalPercent never divides by
            // zero here.
            builder.AddContent(8, RenderGoalBar());
        }

        // 四项常驻指标
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "mini-dashboard-grid");
        builder.AddContent(11, RenderStatCard("mini-stat-value", Stats.OrderCount.ToString(), "销售笔数",
            RenderDelta(Stats.OrderCount, Stats.YesterdayOrderCount, false)));
        // Money values use N0, so amounts are rounded to whole units for display, e.g. 1234.56
        // shows as ¥1,235 in a culture with comma grouping.
        builder.AddContent(12, RenderStatCard("mini-stat-value mini-stat-money", $"¥{Stats.SalesAmount:N0}", "销售总额",
            RenderDelta(Stats.SalesAmount, Stats.YesterdaySalesAmount, false)));
        builder.AddContent(13, RenderStatCard("mini-stat-value", $"¥{Stats.AveragePrice:N0}", "客单价",
            RenderDelta(Stats.AveragePrice, Stats.YesterdayAveragePrice, false)));
        // ReturnCount adds mini-stat-return when nonzero and passes invertColor true, so a rise in
        // returns against yesterday gets the warning color.
        builder.AddContent(14, RenderStatCard("mini-stat-value " + (Stats.ReturnCount > 0 ? "mini-stat-return" : ""),
            Stats.ReturnCount.ToString(), "退货笔数",
            RenderDelta(Stats.ReturnCount, Stats.YesterdayReturnCount, true)));
        builder.CloseElement();

        // 展开 / 日结报表入口
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "mini-expand-bar");

        builder.OpenElement(17, "button");
        builder.AddAttribute(18, "class", "mini-expand-btn");
        // Wrapped in an EventCallback on this component, so ComponentBase requests renders around
        // the async handler; the flipped Expanded makes ShouldRender pass even when no load runs.
        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(OnToggleExpandClick)));
        builder.AddAttribute(20, "aria-label", Expanded ? "收起详情" : "展开详情");
        builder.AddContent(21, Expanded ? "收起" : "展开详情");
        builder.AddMarkupContent(22, " ");
        builder.OpenElement(23, "svg");
        builder.AddAttribute(24, "class", "mini-expand-arrow " + (Expanded ? "expanded" : ""));
        builder.AddAttribute(25, "width", "12");
        builder.AddAttribute(26, "height", "12");
        builder.AddAttribute(27, "viewBox", "0 0 24 24");
        builder.AddAttribute(28, "fill", "none");
        builder.AddAttribute(29, "stroke", "currentColor");
        builder.AddAttribute(30, "stroke-width", "2.5");
        builder.AddMarkupContent(31, "<polyline points=\"6 9 12 15 18 9\"></polyline>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(32, "button");
        builder.AddAttribute(33, "class", "mini-report-link");
        builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(OnGoReportClick)));
        builder.AddAttribute(35, "title", "查看完整日结报表");
        builder.AddMarkupContent(36, "<svg width=\"12\" height=\"12\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M18 13v6a2 2 0 01-2 2H5a2 2 0 01-2-2V8a2 2 0 012-2h6\"></path><polyline points=\"15 3 21 3 21 9\"></polyline><line x1=\"10\" y1=\"14\" x2=\"21\" y2=\"3\"></line></svg> 日结日报 ");
        builder.CloseElement();
        builder.CloseElement();

        // 折叠明细
        if (Expanded)
        {
            // Built only while Expanded; collapsing drops the panel but keeps the fetched detail
            // in Stats.
            builder.AddContent(37, RenderDetailPanel());
        }

        builder.CloseElement(); // mini-dashboard
    }

    protected override bool ShouldRender()
    {
        // A true result updates the snapshots, so each change is seen once: after a load moves
        // StatsVersion from 3 to 4, the next check returns true, and a second StateHasChanged
        // without a new load returns false. A change to DailySalesTarget or the terminal alone
        // does not redraw until one of these values moves.
        var changed = SnapStatsVersion != StatsVersion || SnapExpanded != Expanded;
        if (changed)
        {
            SnapStatsVersion = StatsVersion;
            SnapExpanded = Expanded;
        }
        return changed;
    }

    protected override async Task OnInitializedAsync()
    {
        await LoadStats();
        // A Dispose during the first load would otherwise leave the event handler and the timer
        // attached to a dead component.
        if (Disposed) return;

        // 默认 POS 变更 → 重新加载统计
        PosTerminal.Changed += OnPosTerminalChanged;

        // 60s 自动刷新
        RefreshTimer = new System.Threading.Timer(async _ =>
        {
            // The timer fires on a thread-pool thread every 60 s, the first time one minute after
            // start because init already loaded once; StateHasChanged is marshalled through
            // InvokeAsync onto the renderer's context.
            await LoadStats();
            await InvokeAsync(StateHasChanged);
        }, null, 60_000, 60_000);
    }

    /// <summary>
    /// Runs the reload and the redraw inside InvokeAsync so they execute on the renderer's context
    /// whatever thread raises Changed; the returned task is not awaited.
    /// </summary>
    private void OnPosTerminalChanged()
        => InvokeAsync(async () => { await LoadStats(); StateHasChanged(); });

    /// <summary>
    /// 加载迷你面板统计。
    /// 折叠明细（TopGoods 热销榜 / 支付分布）按展开状态一并请求。
    /// </summary>
    private async Task LoadStats()
    {
        try
        {
            var tenantId = CurrentUser.TenantId;
            var posCode = PosTerminal.IsBound ? PosTerminal.PosId : "__none__";
            // The synchronous DAL call runs via Task.Run so the caller's thread is not held. The
            // version bumps only after Stats is assigned, so a thrown call leaves both unchanged
            // and triggers no redraw.
            Stats = await Task.Run(() => TradeHomeDal.GetPosTodayStats(tenantId, Expanded, posCode));
            StatsVersion++;
        }
        catch
        {
            // 静默失败，保持原值；UI 不阻塞
        }
    }

    private async Task OnToggleExpandClick()
    {
        // Collapsing never reloads. Expanding reloads only when TopGoods is empty, so the detail
        // is fetched with Expanded now true; if that reload still brings no goods, the next expand
        // reloads again.
        Expanded = !Expanded;
        if (Expanded && Stats.TopGoods.Count == 0)
        {
            await LoadStats();
        }
    }

    private void OnGoReportClick()
    {
        Navigation.NavigateTo("/pos/daily-report", replace: false);
    }

    /// <summary>
    /// Worked example: sales of 12,600 against a target of 10,000 give GoalPercent 126, so the text
    /// reads 126% with class goal-done while the fill width is capped at 100%; sales of 5,000 give
    /// 50% and goal-low.
    /// </summary>
    private RenderFragment RenderGoalBar() => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mini-goal-bar-wrapper");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "mini-goal-info");
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "mini-goal-text");
        builder.AddContent(6, $"日目标 ¥{DailySalesTarget:N0}");
        builder.CloseElement();
        builder.AddMarkupContent(7, " ");
        builder.OpenElement(8, "strong");
        builder.AddAttribute(9, "class", "mini-goal-pct " + GoalColorClass);
        builder.AddContent(10, $"{GoalPercent}%");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "mini-goal-bar");
        builder.AddAttribute(13, "role", "progressbar");
        builder.AddAttribute(14, "aria-valuenow", (object)GoalPercent);
        builder.AddAttribute(15, "aria-valuemin", "0");
        builder.AddAttribute(16, "aria-valuemax", "100");
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "mini-goal-fill " + GoalColorClass);
        builder.AddAttribute(19, "style", $"width: {Math.Min(GoalPercent, 100)}%");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement(); // mini-goal-bar-wrapper
    };

    /// <summary>
    /// Wraps a value, a label and the optional delta fragment in one card; callers choose the
    /// value's CSS classes.
    /// </summary>
    private RenderFragment RenderStatCard(string valueClass, string valueText, string label, RenderFragment delta) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mini-stat-card");

        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", valueClass);
        builder.AddContent(4, valueText);
        builder.CloseElement();

        builder.AddMarkupContent(5, " ");
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "mini-stat-label");
        builder.AddContent(8, label);
        builder.CloseElement();

        builder.AddContent(9, delta);

        builder.CloseElement(); // mini-stat-card
    };

    private RenderFragment RenderDetailPanel() => builder =>
    {
        // Payment shares are measured against SalesAmount, e.g. cash of 300 out of sales of 1,200
        // shows 25%. When sales are zero the divisor becomes 1, so RenderPayRow does not divide by
        // zero.
        var payTotal = Stats.SalesAmount > 0 ? Stats.SalesAmount : 1m;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mini-detail-panel");

        // 支付分布
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "mini-detail-section");
        builder.AddMarkupContent(4, "<span class=\"mini-detail-title\">支付方式</span>");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "mini-pay-list");
        builder.AddContent(7, RenderPayRow("现金", Stats.CashAmount, payTotal, "var(--pos-success, #22c55e)"));
        builder.AddContent(8, RenderPayRow("收款码", Stats.ElecAmount, payTotal, "var(--pos-info, #3b82f6)"));
        builder.AddContent(9, RenderPayRow("医保", Stats.YbAmount, payTotal, "#f59e0b"));
        builder.AddContent(10, RenderPayRow("会员卡", Stats.MemberCardAmount, payTotal, "#a855f7"));
        builder.CloseElement();
        builder.CloseElement();

        // 热销 TOP5
        if (Stats.TopGoods.Count > 0)
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "mini-detail-section");
            builder.AddMarkupContent(13, "<span class=\"mini-detail-title\">热销 TOP5</span>");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "mini-top-list");

            // Draws every entry in Stats.TopGoods in list order; the index drives both the
            // one-based rank number and the medal class.
            for (var index = 0; index < Stats.TopGoods.Count; index++)
            {
                var item = Stats.TopGoods[index];

                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "mini-top-item");
                // Rows are keyed by position, so when the list changes the diff matches rows by
                // rank rather than by product.
                builder.SetKey(index);

                builder.OpenElement(18, "span");
                builder.AddAttribute(19, "class", "mini-top-rank " + RankClass(index));
                builder.AddContent(20, (index + 1).ToString());
                builder.CloseElement();

                builder.OpenElement(21, "span");
                builder.AddAttribute(22, "class", "mini-top-name");
                builder.AddAttribute(23, "title", item.GoodName);
                builder.AddContent(24, item.GoodName);
                builder.CloseElement();

                builder.OpenElement(25, "span");
                builder.AddAttribute(26, "class", "mini-top-qty");
                builder.AddContent(27, $"{item.Quantity}件");
                builder.CloseElement();

                builder.OpenElement(28, "span");
                builder.AddAttribute(29, "class", "mini-top-amt");
                builder.AddContent(30, $"¥{item.Amount:N0}");
                builder.CloseElement();

                builder.CloseElement(); // mini-top-item
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement(); // mini-detail-panel
    };

    /// <summary>前三名的名次样式</summary>
    private static string RankClass(int index) => index switch
    {
        0 => "rank-gold",
        1 => "rank-silver",
        2 => "rank-bronze",
        _ => ""
    };

    /// <summary>
    /// Returns an empty fragment when there is no yesterday baseline or no change. Example: current
    /// 120 and previous 100 give delta 20, pct 20, text ↑20% and title 较昨日 +20 (20%); current 80
    /// gives ↓20% with -20 in the title, the minus coming from N0. invertColor swaps delta-good and
    /// delta-warn.
    /// </summary>
    private RenderFragment RenderDelta(decimal current, decimal previous, bool invertColor) => builder =>
    {
        if (previous <= 0 && current <= 0) return;
        if (previous == 0) return; // 昨日无数据，不做对比

        var delta = current - previous;
        if (delta == 0) return;

        var pct = (int)Math.Round(Math.Abs(delta / previous) * 100);
        var isUp = delta > 0;
        var colorClass = invertColor
            ? (isUp ? "delta-warn" : "delta-good")
            : (isUp ? "delta-good" : "delta-warn");
        var arrow = isUp ? "↑" : "↓";

        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", $"mini-delta {colorClass}");
        builder.AddAttribute(2, "title", $"较昨日 {(isUp ? "+" : "")}{delta:N0} ({pct}%)");
        builder.AddContent(3, $"{arrow}{pct}%");
        builder.CloseElement();
    };

    private RenderFragment RenderPayRow(string name, decimal amount, decimal total, string color) => builder =>
    {
        // Converts the decimal ratio to double; for an amount of 300 and a total of 1,200, pct is
        // 25, used both as the bar width 25% and as the label 25%.
        var pct = total > 0 ? (double)(amount / total) * 100 : 0;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mini-pay-row");

        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "mini-pay-dot");
        builder.AddAttribute(4, "style", $"background: {color}");
        builder.CloseElement();

        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "mini-pay-name");
        builder.AddContent(7, name);
        builder.CloseElement();

        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "mini-pay-amount");
        builder.AddContent(10, $"¥{amount:N0}");
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "mini-pay-bar");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "mini-pay-bar-fill");
        builder.AddAttribute(15, "style", $"width: {pct:F0}%; background: {color}");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "mini-pay-pct");
        builder.AddContent(18, $"{pct:F0}%");
        builder.CloseElement();

        builder.CloseElement(); // mini-pay-row
    };

    /// <summary>
    /// Sets Disposed first so an initialization still awaiting its load stops before subscribing;
    /// Timer.Dispose does not wait for a callback that is already running.
    /// </summary>
    public void Dispose()
    {
        Disposed = true;
        PosTerminal.Changed -= OnPosTerminalChanged;
        RefreshTimer?.Dispose();
    }
}
