/*
 * Shows a searchable list of POS commands and reports which one the user picks. Each render
 * filters the fixed command list by the current text, and arrow keys move a highlight that wraps
 * around. Enter passes the highlighted command's Id to OnExecute, and Escape raises OnClose.
 * Whenever parameters arrive while Visible is true, the filter and highlight are reset and the
 * input is focused. ShouldRender redraws only when visibility, filter text or highlight changed
 * since the last render it allowed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

public partial class PosCommandPalette
{
    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }
    [Parameter] public EventCallback<string> OnExecute { get; set; }

    /// <summary>
    /// Id is the only value passed to OnExecute; Keywords add extra search terms beyond the visible
    /// label.
    /// </summary>
    private sealed record CommandItem(string Id, string Label, string Icon, string Group, string Shortcut, string[] Keywords);

    private static readonly List<CommandItem> AllCommands = new()
    {
        new("settle", "结算", "💰", "收银", "", new[] { "jiesuan", "checkout", "pay", "支付" }),
        new("return", "退货", "↩️", "收银", "", new[] { "tuihuo", "return", "refund" }),
        new("find-member", "查找会员", "👤", "会员", "F2", new[] { "chazhao", "huiyuan", "member", "search" }),
        new("register-member", "注册会员", "➕", "会员", "", new[] { "zhuce", "register", "新会员" }),
        new("recharge", "会员充值", "💳", "会员", "", new[] { "chongzhi", "recharge", "topup", "充值" }),
        new("points", "积分查询", "⭐", "会员", "", new[] { "jifen", "points", "integral" }),
        new("member-history", "购买历史", "📋", "会员", "", new[] { "goumai", "lishi", "history", "purchase" }),
        new("price-check", "快速查价", "🔍", "查询", "", new[] { "chajia", "price", "查价" }),
        new("stock-alert", "库存告急", "📦", "查询", "", new[] { "kucun", "stock", "alert", "缺货" }),
        new("promotions", "促销活动", "🏷️", "查询", "", new[] { "cuxiao", "promotion", "活动", "优惠" }),
        new("recent-sales", "最近交易", "🕐", "查询", "F6", new[] { "zuijin", "recent", "jiaoyi", "transaction" }),
        new("daily-report", "日结日报", "📊", "报表", "", new[] { "rijie", "ribao", "daily", "report" }),
        new("hang-order", "挂单", "⏸️", "操作", "F9", new[] { "guadan", "hang", "suspend" }),
        new("hang-list", "取单", "▶️", "操作", "F10", new[] { "qudan", "resume", "取单" }),
        new("cash-drawer", "弹开钱箱", "🗃️", "操作", "F4", new[] { "qianxiang", "drawer", "cash" }),
        new("medical-query", "医保查询", "🏥", "医保", "", new[] { "yibao", "medical", "insurance", "balance", "余额", "刷卡记录" }),
        new("refund", "退费", "🔄", "医保", "", new[] { "tuifei", "refund", "退货", "chongzheng", "reversal", "冲正" }),
        new("shift", "交接班", "🔄", "系统", "F11", new[] { "jiaoban", "shift", "交班" }),
        new("lock", "锁屏", "🔒", "系统", "F12", new[] { "suoping", "lock", "锁屏" }),
        new("settings", "POS设置", "⚙️", "系统", "", new[] { "shezhi", "settings", "设置", "配置" }),
        new("shortcut-help", "快捷键帮助", "⌨️", "系统", "F1", new[] { "kuaijiejian", "shortcut", "help", "帮助" }),
    };

    private string vFilter = string.Empty;
    private int HighlightIndex;
    private ElementReference InputRef;

    /// <summary>
    /// An empty or whitespace filter returns the shared static list itself; otherwise a new list
    /// holds each command whose label, group or any keyword contains the trimmed text, ignoring
    /// case. For example, "refund" matches both the "return" and "refund" entries through their
    /// keywords.
    /// </summary>
    private List<CommandItem> GetFilteredCommands()
    {
        if (string.IsNullOrWhiteSpace(vFilter)) return AllCommands;
        var q = vFilter.Trim().ToLowerInvariant();
        return AllCommands.Where(c =>
            c.Label.Contains(q, StringComparison.OrdinalIgnoreCase) ||
            c.Group.Contains(q, StringComparison.OrdinalIgnoreCase) ||
            c.Keywords.Any(k => k.Contains(q, StringComparison.OrdinalIgnoreCase))).ToList();
    }

    /// <summary>
    /// This runs on each parameter update, so while Visible is true every update clears the filter
    /// and moves the highlight back to the top.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (Visible)
        {
            vFilter = string.Empty;
            HighlightIndex = 0;
            // Yielding lets the pending render complete before focus is requested, and any
            // exception from focusing is discarded.
            await Task.Yield();
            try { await InputRef.FocusAsync(); } catch { }
        }
    }

    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        var filtered = GetFilteredCommands();
        switch (e.Key)
        {
            case "ArrowDown":
                // Wraps to the first item past the end; with no matches the highlight stays at 0.
                HighlightIndex = filtered.Count > 0 ? (HighlightIndex + 1) % filtered.Count : 0;
                break;
            case "ArrowUp":
                // Adding Count before the modulo keeps the result non-negative: with 3 items,
                // index 0 becomes (0 - 1 + 3) % 3 = 2.
                HighlightIndex = filtered.Count > 0 ? (HighlightIndex - 1 + filtered.Count) % filtered.Count : 0;
                break;
            case "Enter":
                // The index check is needed because typing can shrink the list without resetting
                // HighlightIndex.
                if (filtered.Count > 0 && HighlightIndex < filtered.Count)
                    await ExecuteCommand(filtered[HighlightIndex]);
                break;
            case "Escape":
                await OnCloseClick();
                break;
        }
    }

    private async Task ExecuteCommand(CommandItem cmd)
    {
        if (OnExecute.HasDelegate)
            await OnExecute.InvokeAsync(cmd.Id);
    }

    private async Task OnCloseClick()
    {
        if (OnClose.HasDelegate)
            await OnClose.InvokeAsync();
    }

    // ─── 智能重渲染 ────────────────────────────────────────────────────
    private bool _prevVisible;
    private string _prevFilter = string.Empty;
    private int _prevHighlight;

    /// <summary>
    /// The snapshot is updated only when a render is allowed, so state changes outside these three
    /// fields do not redraw the palette.
    /// </summary>
    protected override bool ShouldRender()
    {
        if (Visible != _prevVisible || vFilter != _prevFilter || HighlightIndex != _prevHighlight)
        {
            _prevVisible = Visible;
            _prevFilter = vFilter;
            _prevHighlight = HighlightIndex;
            return true;
        }
        return false;
    }
}
