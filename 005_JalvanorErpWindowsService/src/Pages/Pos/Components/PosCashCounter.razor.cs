/*
 * Counts cash by denomination for comparison with an expected amount. Each denomination keeps its
 * own count, and the totals are derived from those counts whenever they are read. Every count edit
 * runs NotifyParent, which passes the new total and then the difference to the parent. BlindMode
 * and Revealed are separate flags that the clear and toggle handlers reset. ShouldRender compares
 * the current state with a snapshot taken in OnAfterRender, so it only redraws when the total, the
 * expected amount or either flag has changed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// 现金面额清点组件（紧凑设计，高效低噪音）
/// </summary>
public partial class PosCashCounter : ComponentBase
{
    // ==================== 业务参数 ====================

    /// <summary>系统应有现金金额</summary>
    [Parameter] public decimal ExpectedAmount { get; set; }

    /// <summary>
    /// NotifyParent raises both callbacks after each count edit. Toggling blind mode or revealing
    /// raises neither.
    /// </summary>
    [Parameter] public EventCallback<decimal> OnTotalChanged { get; set; }
    [Parameter] public EventCallback<decimal> OnDifferenceChanged { get; set; }
    /// <summary>
    /// The focus and blur handlers forward these callbacks and change no state.
    /// </summary>
    [Parameter] public EventCallback OnInputFocus { get; set; }
    [Parameter] public EventCallback OnInputBlur { get; set; }


    // ==================== 内部模型 ====================

    private class DenomItem
    {
        public decimal Value { get; set; }
        public int Count { get; set; } = 0;
        /// <summary>
        /// Computed on every read. For example, Value 0.5 with Count 7 gives 3.5.
        /// </summary>
        public decimal Subtotal => Value * Count;
    }

    // ==================== 面额数据 ====================

    private readonly List<DenomItem> _denominations = new()
    {
        new() { Value = 100m },
        new() { Value = 50m },
        new() { Value = 20m },
        new() { Value = 10m },
        new() { Value = 5m },
        new() { Value = 1m },
        new() { Value = 0.5m },
        new() { Value = 0.1m },
    };

    // ==================== 状态 ====================

    /// <summary>盲点模式是否开启（默认开启）</summary>
    private bool BlindMode = true;

    /// <summary>用户是否已点击揭示</summary>
    private bool Revealed = false;

    // ==================== 计算属性 ====================

    /// <summary>清点总额</summary>
    public decimal TotalCounted => _denominations.Sum(d => d.Subtotal);

    /// <summary>差额</summary>
    public decimal Difference => TotalCounted - ExpectedAmount;

    /// <summary>是否有清点数据</summary>
    public bool HasCounted => TotalCounted > 0;

    /// <summary>差额状态 CSS 类</summary>
    private string DiffClass
    {
        get
        {
            // An absolute gap under 0.01 is ok, up to 5 is a warning, and anything larger is
            // danger. For example, counting 98 against an expected 100 gives 2, which is
            // diff-warn.
            var abs = Math.Abs(Difference);
            return abs < 0.01m
                ? "diff-ok"
                : abs <= 5
                    ? "diff-warn"
                    : "diff-danger";
        }
    }

    // ==================== 格式化方法 ====================

    private string FormatDenom(decimal value)
    {
        // Whole denominations show no decimals, so 50 shows as "50". Coins show two decimals, so
        // 0.5 shows as "0.50".
        return value >= 1 ? value.ToString("0") : value.ToString("0.00");
    }

    // ==================== 事件处理 ====================

    private async Task AdjustCount(DenomItem d, int delta)
    {
        // Clamped at zero, so pressing minus on an empty denomination leaves it at 0.
        d.Count = Math.Max(0, d.Count + delta);
        await NotifyParent();
    }

    private async Task OnCountInput(DenomItem d, ChangeEventArgs e)
    {
        // Null, empty, non-numeric, negative or out-of-range input all reset the count to 0 rather
        // than keeping the old value.
        if (int.TryParse(e.Value?.ToString(), out var val) && val >= 0)
            d.Count = val;
        else
            d.Count = 0;
        await NotifyParent();
    }

    private async Task OnClearAllClick()
    {
        foreach (var d in _denominations)
            d.Count = 0;
        // Clearing the counts also hides any revealed result.
        Revealed = false;
        await NotifyParent();
    }

    private void ToggleBlindMode()
    {
        // Turning blind mode on hides the result again. Turning it off leaves Revealed unchanged.
        BlindMode = !BlindMode;
        if (BlindMode)
            Revealed = false;
    }

    private void OnRevealClick()
    {
        Revealed = true;
    }

    private async Task OnCountInputFocus()
    {
        await OnInputFocus.InvokeAsync();
    }

    private async Task OnCountInputBlur()
    {
        await OnInputBlur.InvokeAsync();
    }

    // ==================== 内部方法 ====================

    private async Task NotifyParent()
    {
        // The total is always sent before the difference.
        await OnTotalChanged.InvokeAsync(TotalCounted);
        await OnDifferenceChanged.InvokeAsync(Difference);
    }

    // ==================== 渲染优化 ====================

    protected override bool ShouldRender()
    {
        // 仅在关键状态变化时重新渲染，避免每次按键重建 DOM
        if (TotalCounted != _prevTotal || ExpectedAmount != _prevExpected || BlindMode != _prevBlindMode || Revealed != _prevRevealed)
            return true;
        // Skipping render when nothing tracked changed means typing a count that leaves the total
        // unchanged (e.g. 10 one-yuan replaced by 1 ten) does not redraw.
        return false;
    }

    /// <summary>
    /// This snapshot is what ShouldRender compares against on the next update.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        _prevTotal = TotalCounted;
        _prevExpected = ExpectedAmount;
        _prevBlindMode = BlindMode;
        _prevRevealed = Revealed;
    }

    /// <summary>
    /// These start equal to the initial state: a zero total, blind mode on and not revealed.
    /// </summary>
    private decimal _prevTotal = 0;
    private decimal _prevExpected = 0;
    private bool _prevBlindMode = true;
    private bool _prevRevealed = false;
}
