/*
 * A point-of-sale member lookup dialog. It renders nothing while hidden; otherwise it shows a
 * search box, a result list and keyboard hints. Typing stores the keyword and restarts a 200 ms
 * one-shot timer, whose callback runs ExecuteSearch on the renderer's context, and Enter can also
 * search at once. ExecuteSearch tags each run with a rising version so only the newest reply
 * updates Results and the busy flag. Arrow keys and hover move HighlightIndex; Enter or a click
 * clears the search state and passes the member to OnSelect, while Escape or the close button
 * clears it and raises OnClose.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// Builds its markup by hand in BuildRenderTree. Every element gets the Scope attribute, and the
/// same attribute is written into the literal markup strings, so any styling keyed to that
/// attribute matches both.
/// </summary>
public class PosMemberSearch : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to each element this component opens itself.
    /// </summary>
    private const string Scope = "b-po9amwdt8x";

    /// <summary>
    /// Data access used by ExecuteSearch; it is supplied by dependency injection.
    /// </summary>
    [Inject]
    private MemberDal MemberDal { get; set; } = default!;

    [Parameter]
    public bool Visible { get; set; }

    [Parameter]
    public EventCallback<MemberDto> OnSelect { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>
    /// Copied into the search box and searched only when Visible turns from false to true and this
    /// value is not blank (see OnParametersSetAsync).
    /// </summary>
    [Parameter]
    public string InitialKeyword { get; set; } = string.Empty;

    /// <summary>
    /// The raw text in the search box, untrimmed; it is bound to the input's value on every render.
    /// </summary>
    private string vKeyword = string.Empty;
    private List<MemberDto> Results = new();
    private int HighlightIndex;
    private bool Searching;
    /// <summary>
    /// The trimmed keyword of the most recent ExecuteSearch. Enter compares against it to decide
    /// whether a fresh search is needed.
    /// </summary>
    private string LastSearchedKeyword = string.Empty;
    private ElementReference InputRef;
    /// <summary>
    /// One-shot timer for debounced typing. It is replaced on each keystroke and set to null when
    /// Enter searches directly.
    /// </summary>
    private Timer? Debounce;
    /// <summary>
    /// Increases once per ExecuteSearch call; a search whose captured version no longer matches has
    /// been superseded.
    /// </summary>
    private int SearchVersion;

    // 快照变量：ShouldRender 中比较，未变化则跳过 diff
    private string SnapKeyword = string.Empty;
    /// <summary>
    /// Visible as of the previous parameter update, used to detect the hidden-to-shown transition.
    /// </summary>
    private bool PrevVisibleParam;
    private bool SnapVisible;
    private bool SnapSearching;
    private int SnapResultCount;
    private int SnapHighlightIndex;

    /// <summary>
    /// Sequence numbers are fixed per source position so the renderer's diff can match frames
    /// between renders; the loop reuses the same numbers for each row.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A hidden dialog produces an empty tree, and all its markup is dropped from the page.
        if (!Visible)
            return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pos-member-modal-overlay");
        builder.AddAttribute(2, "role", "presentation");
        builder.AddAttribute(3, Scope);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "pos-member-modal");
        // Stops click events raised inside the dialog from bubbling up to the overlay.
        builder.AddEventStopPropagationAttribute(6, "onclick", true);
        builder.AddAttribute(7, "role", "dialog");
        builder.AddAttribute(8, "aria-modal", "true");
        builder.AddAttribute(9, "aria-label", "查找会员");
        builder.AddAttribute(10, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        builder.AddAttribute(11, "tabindex", "0");
        builder.AddAttribute(12, Scope);

        // 标题栏
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "pos-member-modal-header");
        builder.AddAttribute(15, Scope);

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "pos-member-modal-title");
        builder.AddAttribute(18, Scope);
        builder.AddMarkupContent(19,
            "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-po9amwdt8x>"
            + "<path d=\"M20 21v-2a4 4 0 0 0-4-4H8a4 4 0 0 0-4 4v2\" b-po9amwdt8x></path>\n                        "
            + "<circle cx=\"12\" cy=\"7\" r=\"4\" b-po9amwdt8x></circle></svg>\n                    ");
        builder.AddMarkupContent(20, "<span b-po9amwdt8x>查找会员</span>");
        // The count badge appears only when there are results, e.g. "3 位" for three members.
        if (Results.Count > 0)
        {
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "pos-member-modal-count");
            builder.AddAttribute(23, Scope);
            builder.AddContent(24, Results.Count);
            builder.AddMarkupContent(25, " 位");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(26, "\n                ");
        builder.OpenElement(27, "button");
        builder.AddAttribute(28, "type", "button");
        builder.AddAttribute(29, "class", "pos-member-modal-close");
        builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
        builder.AddAttribute(31, "aria-label", "关闭");
        builder.AddAttribute(32, Scope);
        builder.AddMarkupContent(33,
            "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" aria-hidden=\"true\" b-po9amwdt8x>"
            + "<line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\" b-po9amwdt8x></line>"
            + "<line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\" b-po9amwdt8x></line></svg>");
        builder.CloseElement();
        builder.CloseElement();

        // 搜索框
        builder.AddMarkupContent(34, "\n\n            ");
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "pos-member-modal-search");
        builder.AddAttribute(37, Scope);
        builder.AddMarkupContent(38,
            "<svg class=\"pos-member-modal-search-icon\" width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-po9amwdt8x>"
            + "<circle cx=\"11\" cy=\"11\" r=\"8\" b-po9amwdt8x></circle>"
            + "<line x1=\"21\" y1=\"21\" x2=\"16.65\" y2=\"16.65\" b-po9amwdt8x></line></svg>\n                ");
        builder.OpenElement(39, "input");
        builder.AddAttribute(40, "type", "text");
        builder.AddAttribute(41, "class", "pos-member-modal-input");
        builder.AddAttribute(42, "placeholder", "手机号 / 卡号 / 会员编码 / 姓名");
        builder.AddAttribute(43, "value", vKeyword);
        builder.AddAttribute(44, "autocomplete", "new-password");
        builder.AddAttribute(45, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
        builder.AddAttribute(46, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnInputKeyDown));
        builder.AddAttribute(47, Scope);
        // Captures the input element so OnAfterRenderAsync can move focus into it.
        builder.AddElementReferenceCapture(48, value => { InputRef = value; });
        builder.CloseElement();
        builder.CloseElement();

        // 结果区
        if (Searching)
        {
            builder.AddMarkupContent(49, "<div class=\"pos-member-modal-empty\" b-po9amwdt8x><p b-po9amwdt8x>搜索中…</p></div>");
        }
        else if (Results.Count == 0 && !string.IsNullOrWhiteSpace(vKeyword))
        {
            builder.AddMarkupContent(50,
                "<div class=\"pos-member-modal-empty\" b-po9amwdt8x>"
                + "<svg width=\"44\" height=\"44\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" aria-hidden=\"true\" b-po9amwdt8x>"
                + "<circle cx=\"11\" cy=\"11\" r=\"8\" b-po9amwdt8x></circle>"
                + "<line x1=\"21\" y1=\"21\" x2=\"16.65\" y2=\"16.65\" b-po9amwdt8x></line>\n                        "
                + "<line x1=\"8\" y1=\"8\" x2=\"14\" y2=\"14\" b-po9amwdt8x></line>"
                + "<line x1=\"14\" y1=\"8\" x2=\"8\" y2=\"14\" b-po9amwdt8x></line></svg>\n                    "
                + "<p b-po9amwdt8x>没有找到匹配会员</p>\n                    "
                + "<p class=\"pos-member-modal-empty-hint\" b-po9amwdt8x>请尝试不同的关键词，或确认会员是否已注册</p></div>");
        }
        else if (Results.Count == 0)
        {
            builder.AddMarkupContent(51,
                "<div class=\"pos-member-modal-empty\" b-po9amwdt8x>"
                + "<svg width=\"44\" height=\"44\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" aria-hidden=\"true\" b-po9amwdt8x>"
                + "<path d=\"M20 21v-2a4 4 0 0 0-4-4H8a4 4 0 0 0-4 4v2\" b-po9amwdt8x></path>\n                        "
                + "<circle cx=\"12\" cy=\"7\" r=\"4\" b-po9amwdt8x></circle></svg>\n                    "
                + "<p b-po9amwdt8x>输入关键字查找会员</p>\n                    "
                + "<p class=\"pos-member-modal-empty-hint\" b-po9amwdt8x>支持手机号 / 卡号 / 会员编码 / 姓名</p></div>");
        }
        else
        {
            builder.AddMarkupContent(52,
                "<div class=\"pos-member-modal-table-header\" b-po9amwdt8x>"
                + "<span class=\"col-code\" b-po9amwdt8x>卡号</span>\n                    "
                + "<span class=\"col-name\" b-po9amwdt8x>姓名</span>\n                    "
                + "<span class=\"col-phone\" b-po9amwdt8x>手机号</span>\n                    "
                + "<span class=\"col-code-id\" b-po9amwdt8x>会员编码</span>\n                    "
                + "<span class=\"col-balance\" b-po9amwdt8x>余额</span>\n                    "
                + "<span class=\"col-points\" b-po9amwdt8x>积分</span>\n                    "
                + "<span class=\"col-discount\" b-po9amwdt8x>折扣</span></div>\n                ");

            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "pos-member-modal-body");
            builder.AddAttribute(55, "role", "listbox");
            builder.AddAttribute(56, Scope);
            for (int i = 0; i < Results.Count; i++)
            {
                // Each lambda below must close over its own index. The for-loop variable i is
                // shared across iterations, so using it directly would leave every handler with
                // the final value.
                int idx = i;
                MemberDto member = Results[idx];
                bool active = idx == HighlightIndex;

                builder.OpenElement(57, "button");
                builder.AddAttribute(58, "type", "button");
                builder.AddAttribute(59, "class", "pos-member-modal-row " + (active ? "active" : ""));
                builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSelectClick(member)));
                // Hovering only moves the highlight, so a later Enter selects the row under the
                // mouse.
                builder.AddAttribute(61, "onmouseenter", EventCallback.Factory.Create<EventArgs>(this, () => { HighlightIndex = idx; }));
                builder.AddAttribute(62, "role", "option");
                builder.AddAttribute(63, "aria-selected", active);
                builder.AddAttribute(64, Scope);
                // Rows are keyed by member code so the diff matches them by identity. The renderer
                // rejects duplicate keys among siblings, so member codes must be unique within one
                // result list.
                builder.SetKey(member.MemberCode);

                builder.OpenElement(65, "span");
                builder.AddAttribute(66, "class", "col-code");
                builder.AddAttribute(67, Scope);
                // A blank card number is shown as a dash.
                builder.AddContent(68, string.IsNullOrWhiteSpace(member.CardNo) ? "—" : member.CardNo);
                builder.CloseElement();

                builder.AddMarkupContent(69, "\n                            ");
                builder.OpenElement(70, "span");
                builder.AddAttribute(71, "class", "col-name");
                builder.AddAttribute(72, Scope);
                builder.OpenElement(73, "span");
                builder.AddAttribute(74, "class", "col-name-text");
                builder.AddAttribute(75, "title", member.MemberName);
                builder.AddAttribute(76, Scope);
                builder.AddContent(77, member.MemberName);
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(78, "\n                            ");
                builder.OpenElement(79, "span");
                builder.AddAttribute(80, "class", "col-phone");
                builder.AddAttribute(81, Scope);
                builder.AddContent(82, MaskPhone(member.Phone));
                builder.CloseElement();

                builder.AddMarkupContent(83, "\n                            ");
                builder.OpenElement(84, "span");
                builder.AddAttribute(85, "class", "col-code-id");
                builder.AddAttribute(86, Scope);
                builder.AddContent(87, member.MemberCode);
                builder.CloseElement();

                builder.AddMarkupContent(88, "\n                            ");
                builder.OpenElement(89, "span");
                builder.AddAttribute(90, "class", "col-balance");
                builder.AddAttribute(91, Scope);
                builder.AddMarkupContent(92, "¥");
                // Two decimals with group separators, e.g. 1234.5 becomes "1,234.50".
                builder.AddContent(93, member.Balance.ToString("N2"));
                builder.CloseElement();

                builder.AddMarkupContent(94, "\n                            ");
                builder.OpenElement(95, "span");
                builder.AddAttribute(96, "class", "col-points");
                builder.AddAttribute(97, Scope);
                builder.AddContent(98, member.CurrIntegral.ToString("N0"));
                builder.CloseElement();

                builder.AddMarkupContent(99, "\n                            ");
                builder.OpenElement(100, "span");
                builder.AddAttribute(101, "class", "col-discount");
                builder.AddAttribute(102, Scope);
                // A tag appears only for rates strictly between 0 and 100, e.g. 85 shows "85 折". A
                // rate of 0, 100 or more shows a dash instead.
                if (member.DiscountRate > 0m && member.DiscountRate < 100m)
                {
                    builder.OpenElement(103, "span");
                    builder.AddAttribute(104, "class", "discount-tag");
                    builder.AddAttribute(105, Scope);
                    builder.AddContent(106, member.DiscountRate.ToString("0"));
                    builder.AddMarkupContent(107, " 折");
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(108, "<span class=\"discount-empty\" b-po9amwdt8x>—</span>");
                }
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // 快捷键提示
        builder.AddMarkupContent(109,
            "<div class=\"pos-member-modal-footer\" b-po9amwdt8x><div class=\"pos-member-modal-hints\" b-po9amwdt8x>"
            + "<span b-po9amwdt8x><kbd b-po9amwdt8x>↑↓</kbd> 选择</span>\n                    "
            + "<span b-po9amwdt8x><kbd b-po9amwdt8x>Enter</kbd> 确认</span>\n                    "
            + "<span b-po9amwdt8x><kbd b-po9amwdt8x>Esc</kbd> 关闭</span></div></div>");

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// A render runs only when one of the snapshotted values differs, and the snapshots are then
    /// refreshed. Results is compared by count alone, so a change that keeps the count the same
    /// does not trigger a render.
    /// </summary>
    protected override bool ShouldRender()
    {
        bool If = SnapVisible != Visible
               || SnapSearching != Searching
               || SnapResultCount != Results.Count
               || SnapHighlightIndex != HighlightIndex
               || SnapKeyword != vKeyword;
        if (If)
        {
            SnapVisible = Visible;
            SnapSearching = Searching;
            SnapResultCount = Results.Count;
            SnapHighlightIndex = HighlightIndex;
            SnapKeyword = vKeyword;
        }
        return If;
    }

    protected override async Task OnParametersSetAsync()
    {
        // Runs only on the false-to-true edge of Visible. Re-sending parameters while the dialog
        // stays open does not overwrite what the user has typed.
        if (Visible && !PrevVisibleParam && !string.IsNullOrWhiteSpace(InitialKeyword))
        {
            vKeyword = InitialKeyword;
            await ExecuteSearch();
        }
        PrevVisibleParam = Visible;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Focus is moved to the search box after every render while the dialog is shown, and any
        // failure of that call is ignored.
        if (Visible)
        {
            try
            {
                await InputRef.FocusAsync();
            }
            catch { }
        }
    }

    private void OnInput(ChangeEventArgs e)
    {
        // A null event value becomes an empty string, so vKeyword is never null.
        vKeyword = e.Value?.ToString() ?? string.Empty;

        // Disposing the previous timer cancels its pending search, so only the last keystroke
        // within a 200 ms gap triggers one. For example, typing "138" quickly creates three
        // timers, and only the one from "8" fires.
        Debounce?.Dispose();
        // The timer callback runs on a thread-pool thread, so InvokeAsync moves ExecuteSearch back
        // onto the component's dispatcher before it touches state. The period of Timeout.Infinite
        // makes the timer fire once.
        Debounce = new Timer(async _ =>
        {
            await InvokeAsync(async () =>
            {
                await ExecuteSearch();
            });
        }, null, 200, Timeout.Infinite);
    }

    /// <summary>
    /// Searches for the trimmed keyword and publishes the result only if no newer call has started
    /// since. For example, if run 1 for "13" finishes after run 2 for "138" has begun, run 1 sees 1
    /// != 2 and is discarded.
    /// </summary>
    private async Task ExecuteSearch()
    {
        var kw = vKeyword.Trim();
        // The version is taken before the blank check, so even clearing the box makes any
        // in-flight search stale.
        var version = ++SearchVersion;
        LastSearchedKeyword = kw;

        // A blank keyword empties the list without calling the data layer.
        if (string.IsNullOrWhiteSpace(kw))
        {
            Results = new List<MemberDto>();
            Searching = false;
            StateHasChanged();
            return;
        }

        Searching = true;
        StateHasChanged();

        try
        {
            // The member lookup runs on the thread pool, and the component awaits it.
            var found = await Task.Run(() =>
                MemberDal.PosQuickSearchMember(kw));
            if (version != SearchVersion)
                return;
            Results = found;
            // New results always start with the first row highlighted, so HighlightIndex stays in
            // range after the list shrinks.
            HighlightIndex = 0;
        }
        catch
        {
            // Any failure is shown as "no match". The finally block clears Searching for the
            // latest search, so the spinner cannot get stuck.
            if (version == SearchVersion)
                Results = new List<MemberDto>();
        }
        finally
        {
            if (version == SearchVersion)
                Searching = false;
            // Re-render is requested even for a stale run. Searching is left alone in that case
            // because the newer run owns it.
            StateHasChanged();
        }
    }

    /// <summary>
    /// Handler on the input itself; it delegates to the same key handling as the dialog.
    /// </summary>
    private async Task OnInputKeyDown(KeyboardEventArgs e)
    {
        await OnKeyDown(e);
    }

    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        switch (e.Key)
        {
            case "Escape":
                await OnCloseClick();
                break;

            case "ArrowDown":
                if (Results.Count > 0)
                    HighlightIndex = (HighlightIndex + 1) % Results.Count;
                break;

            case "ArrowUp":
                if (Results.Count > 0)
                    HighlightIndex = (HighlightIndex - 1 + Results.Count) % Results.Count;
                break;

            case "Enter":
                var kw = vKeyword.Trim();
                // Enter searches immediately when the keyword differs from the last one searched
                // or a search is still running. The pending debounce timer is dropped so it cannot
                // run a second search afterwards.
                if (!string.IsNullOrWhiteSpace(kw) && (kw != LastSearchedKeyword || Searching))
                {
                    Debounce?.Dispose();
                    Debounce = null;
                    await ExecuteSearch();
                }

                // A single result is chosen regardless of the highlight. With more results, the
                // highlighted row is chosen if its index is in range, and with none nothing
                // happens.
                if (Results.Count == 1)
                {
                    await OnSelectClick(Results[0]);
                }
                else if (Results.Count > 1 && HighlightIndex < Results.Count)
                {
                    await OnSelectClick(Results[HighlightIndex]);
                }
                break;
        }
    }

    /// <summary>
    /// Clears the keyword, the list and the last-searched keyword before notifying the parent, so
    /// the next opening starts empty and Enter will search again.
    /// </summary>
    private async Task OnSelectClick(MemberDto member)
    {
        vKeyword = string.Empty;
        Results = new List<MemberDto>();
        LastSearchedKeyword = string.Empty;
        await OnSelect.InvokeAsync(member);
    }

    /// <summary>
    /// Resets the search state the same way as a selection, then raises OnClose.
    /// </summary>
    private async Task OnCloseClick()
    {
        vKeyword = string.Empty;
        Results = new List<MemberDto>();
        LastSearchedKeyword = string.Empty;
        await OnClose.InvokeAsync();
    }

    /// <summary>
    /// Keeps the first three and last four characters, e.g. "13812345678" becomes "138****5678".
    /// Null, blank or shorter values are returned unchanged. A 7-character value gains stars
    /// without hiding anything: "1234567" becomes "123****4567".
    /// </summary>
    private static string MaskPhone(string phone)
    {
        if (string.IsNullOrWhiteSpace(phone) || phone.Length < 7)
            return phone;
        return phone[..3] + "****" + phone[^4..];
    }
}
