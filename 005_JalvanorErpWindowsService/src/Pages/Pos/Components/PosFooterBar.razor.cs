/*
 * Renders the POS footer bar from values the parent passes in and from injected terminal, user and
 * search services. Events from the terminal context and the search service request re-renders; the
 * handlers are subscribed in OnInitialized and removed in Dispose. ShouldRender compares the shown
 * values with a snapshot from the last render and skips rendering when nothing changed.
 */
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// POS 底部状态栏：款台 / 当前登录人 / 当班统计 + 反馈消息 + 中间（追溯码指示 / 营业额目标进度）。
/// </summary>
public partial class PosFooterBar : ComponentBase, IDisposable
{
    [Inject] private IPosTerminalContext PosTerminal { get; set; } = null!;
    [Inject] private ICurrentUser CurrentUser { get; set; } = null!;
    [Inject] private PosSearchService SearchService { get; set; } = null!;
    [Inject] private PosSaleSessionService Session { get; set; } = null!;

    [Parameter] public int ItemCount { get; set; }
    [Parameter] public decimal TotalQuantity { get; set; }
    [Parameter] public decimal DiscountAmount { get; set; }
    [Parameter] public decimal TotalDueAmount { get; set; }
    [Parameter] public bool HasMemberSavings { get; set; }
    [Parameter] public decimal MemberSavings { get; set; }
    [Parameter] public int ShiftTxCount { get; set; }
    [Parameter] public decimal ShiftTxAmount { get; set; }
    [Parameter] public int AvgTxSeconds { get; set; }
    [Parameter] public decimal TxPerHour { get; set; }
    /// <summary>
    /// A target of zero or less gives a goal percent of 0 instead of dividing. For example, 4500
    /// sold against a target of 6000 gives 75, which selects goal-near. Math.Round rounds half to
    /// even, so 62.5 becomes 62.
    /// </summary>
    [Parameter] public decimal DailySalesTarget { get; set; }

    /// <summary>目标进度百分比（可超过 100%，进度条宽度在渲染时封顶 100%）</summary>
    private int GoalPercent => DailySalesTarget > 0
        ? (int)Math.Round(ShiftTxAmount / DailySalesTarget * 100)
        : 0;

    /// <summary>进度样式：低(&lt;60%) / 接近(60-99%) / 达成(100%+)</summary>
    private string GoalColorClass => GoalPercent switch
    {
        >= 100 => "goal-done",
        >= 60  => "goal-near",
        _      => "goal-low"
    };

    [Parameter] public int TracePendingCount { get; set; }
    [Parameter] public int TraceSuccessCount { get; set; }
    [Parameter] public int TraceFailedCount { get; set; }
    [Parameter] public PosTraceUploadService? TraceUploadService { get; set; }

    /// <summary>
    /// All three counts at zero means no activity.
    /// </summary>
    private bool TraceHasActivity => TracePendingCount > 0 || TraceSuccessCount > 0 || TraceFailedCount > 0;

    /// <summary>
    /// Flipping the flag is enough to redraw, because ShouldRender compares it with PrevShowPopup.
    /// </summary>
    private void OnToggleTracePopupClick() => ShowTracePopup = !ShowTracePopup;

    private string CashierName = "收银员";

    private bool ShowTracePopup = false;

    /// <summary>
    /// These fields hold the values from the last render that ShouldRender allowed, and only
    /// ShouldRender writes them.
    /// </summary>
    private string PrevCashierName = string.Empty;
    private string PrevPosId = string.Empty;
    private string PrevFeedbackMessage = string.Empty;
    private int PrevShiftCount;
    private decimal PrevShiftAmt;
    private int PrevTracePending;
    private int PrevTraceSuccess;
    private int PrevTraceFailed;
    private bool PrevShowPopup;
    private decimal PrevDailySalesTarget;
    private bool PrevFeedbackIsError;

    /// <summary>
    /// Only the listed values are compared. A change to ItemCount, TotalQuantity, DiscountAmount,
    /// TotalDueAmount, the member savings, AvgTxSeconds or TxPerHour alone does not redraw the bar.
    /// Blazor skips ShouldRender on the first render.
    /// </summary>
    protected override bool ShouldRender()
    {
        // 关键显示参数变化才 re-render；其余父级 StateHasChanged 时本组件静默。
        if (ShiftTxCount != PrevShiftCount || ShiftTxAmount != PrevShiftAmt
            || TracePendingCount != PrevTracePending || TraceSuccessCount != PrevTraceSuccess
            || TraceFailedCount != PrevTraceFailed || ShowTracePopup != PrevShowPopup
            || DailySalesTarget != PrevDailySalesTarget
            || CashierName != PrevCashierName || PosTerminal.PosId != PrevPosId
            || SearchService.LastAddedMessage != PrevFeedbackMessage
            || SearchService.IsLastMessageError != PrevFeedbackIsError)
        {
            // The snapshot is refreshed only when returning true, so each later call compares
            // against what is on screen.
            PrevShiftCount = ShiftTxCount;
            PrevShiftAmt = ShiftTxAmount;
            PrevTracePending = TracePendingCount;
            PrevTraceSuccess = TraceSuccessCount;
            PrevTraceFailed = TraceFailedCount;
            PrevShowPopup = ShowTracePopup;
            PrevDailySalesTarget = DailySalesTarget;
            PrevCashierName = CashierName;
            PrevPosId = PosTerminal.PosId;
            PrevFeedbackMessage = SearchService.LastAddedMessage;
            PrevFeedbackIsError = SearchService.IsLastMessageError;
            return true;
        }
        return false;
    }

    protected override void OnInitialized()
    {
        // When there is no authenticated name, the default cashier label stays.
        if (CurrentUser.IsAuthenticated && !string.IsNullOrEmpty(CurrentUser.UserName))
        {
            CashierName = CurrentUser.UserName;
        }
        // Each handler calls StateHasChanged through InvokeAsync, so it runs on the renderer's
        // dispatcher even if the event fires on another thread, and ShouldRender still decides.
        PosTerminal.Changed += OnPosTerminalChanged;
        SearchService.OnStateChanged += OnSearchStateChanged;
    }

    private void OnPosTerminalChanged() => InvokeAsync(StateHasChanged);

    private void OnSearchStateChanged() => InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        // After unsubscribing, the services no longer call back into this disposed component.
        PosTerminal.Changed -= OnPosTerminalChanged;
        SearchService.OnStateChanged -= OnSearchStateChanged;
    }
}
