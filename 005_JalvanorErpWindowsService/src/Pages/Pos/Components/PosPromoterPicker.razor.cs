/*
 * A dropdown for picking one POS user, with the picked user's id and name bound two-way to the
 * parent. Clicking the trigger opens the panel. The user list is fetched from SysUserAccountDal
 * only while the cached list is empty, and is then filtered by the search box. Picking a user,
 * picking the "none" entry or pressing the clear mark all go through SetPromoter. SetPromoter
 * turns null into an empty string, updates the local parameter and raises a change callback only
 * for a value that actually changed. Closing the panel also resets the search text.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// POS 促销员选择器
/// </summary>
public class PosPromoterPicker : ComponentBase
{
    /// <summary>
    /// Attribute name added to every element built here and repeated inside each raw SVG markup
    /// string, so elements rendered either way carry the same scope marker.
    /// </summary>
    private const string CssScope = "b-qktbwuba4w";

    /// <summary>
    /// Used only by LoadUsersAsync.
    /// </summary>
    [Inject] private SysUserAccountDal SysUserAccountDal { get; set; } = null!;

    /// <summary>
    /// 已选促销员 ID（双向绑定）
    /// </summary>
    [Parameter]
    public string? PromoterId { get; set; }

    /// <summary>
    /// Raised by SetPromoter with an empty string rather than null when the selection is cleared.
    /// </summary>
    [Parameter]
    public EventCallback<string?> PromoterIdChanged { get; set; }

    /// <summary>
    /// 已选促销员姓名（双向绑定）
    /// </summary>
    [Parameter]
    public string? PromoterName { get; set; }

    /// <summary>
    /// Raised only when the name differs from the current PromoterName, after PromoterIdChanged has
    /// been raised for a changed id.
    /// </summary>
    [Parameter]
    public EventCallback<string?> PromoterNameChanged { get; set; }

    /// <summary>
    /// Set by OnTriggerClick and cleared by ClosePanel; it decides whether the panel is built and
    /// adds the "open" class.
    /// </summary>
    private bool IsOpen;
    /// <summary>
    /// True only while LoadUsersAsync is awaiting the DAL call.
    /// </summary>
    private bool Loading;
    private string Filter = string.Empty;

    /// <summary>
    /// Cached result of the last load; an empty list makes the next open fetch again.
    /// </summary>
    private List<UserAccountDto> AllUsers = new();
    /// <summary>
    /// Either the same list instance as AllUsers (blank filter) or a new filtered copy; it is what
    /// the panel lists.
    /// </summary>
    private List<UserAccountDto> FilteredList = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pos-promoter-picker " + (IsOpen ? "open" : ""));
        // Stops clicks anywhere inside the picker from bubbling to handlers on ancestor elements.
        builder.AddEventStopPropagationAttribute(2, "onclick", true);
        builder.AddAttribute(3, CssScope);

        // 触发按钮
        var hasPromoter = !string.IsNullOrEmpty(PromoterId);
        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "type", "button");
        builder.AddAttribute(6, "class", "pos-promoter-trigger " + (hasPromoter ? "selected" : "empty"));
        // Toggles the panel: opens and loads when closed, closes when open.
        builder.AddAttribute<MouseEventArgs>(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnTriggerClick));
        builder.AddAttribute(8, "title", "选择促销员（可选）");
        builder.AddAttribute(9, CssScope);
        builder.AddMarkupContent(10, "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-qktbwuba4w><path d=\"M20 21v-2a4 4 0 00-4-4H8a4 4 0 00-4 4v2\" b-qktbwuba4w></path><circle cx=\"12\" cy=\"7\" r=\"4\" b-qktbwuba4w></circle></svg>\r\n        ");
        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "pos-promoter-label");
        builder.AddAttribute(13, CssScope);
        // Falls back to the placeholder label when no name is bound, even if an id is set.
        builder.AddContent(14, string.IsNullOrEmpty(PromoterName) ? "促销员" : PromoterName);
        builder.CloseElement();
        // A selected promoter gets a clear mark in place of the caret.
        if (hasPromoter)
        {
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "pos-promoter-clear");
            builder.AddAttribute(17, "role", "button");
            builder.AddAttribute(18, "tabindex", "-1");
            builder.AddAttribute<MouseEventArgs>(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClearClick));
            // The clear span sits inside the trigger button; without this, the click would also
            // reach the button's onclick and toggle the panel.
            builder.AddEventStopPropagationAttribute(20, "onclick", true);
            builder.AddAttribute(21, "title", "取消选择");
            builder.AddAttribute(22, CssScope);
            builder.AddMarkupContent(23, "<svg width=\"12\" height=\"12\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" aria-hidden=\"true\" b-qktbwuba4w><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\" b-qktbwuba4w></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\" b-qktbwuba4w></line></svg>");
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(24, "<svg class=\"pos-promoter-caret\" width=\"12\" height=\"12\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" aria-hidden=\"true\" b-qktbwuba4w><polyline points=\"6 9 12 15 18 9\" b-qktbwuba4w></polyline></svg>");
        }
        builder.CloseElement();

        // 下拉面板
        if (IsOpen)
        {
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "pos-promoter-panel");
            builder.AddEventStopPropagationAttribute(27, "onclick", true);
            builder.AddAttribute(28, CssScope);

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "pos-promoter-panel-header");
            builder.AddAttribute(31, CssScope);
            builder.AddMarkupContent(32, "<span b-qktbwuba4w>选择促销员</span>\r\n                ");
            builder.OpenElement(33, "button");
            builder.AddAttribute(34, "type", "button");
            builder.AddAttribute(35, "class", "pos-promoter-panel-close");
            builder.AddAttribute<MouseEventArgs>(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePanel));
            builder.AddAttribute(37, "title", "关闭");
            builder.AddAttribute(38, "aria-label", "关闭");
            builder.AddAttribute(39, CssScope);
            builder.AddMarkupContent(40, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" b-qktbwuba4w><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\" b-qktbwuba4w></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\" b-qktbwuba4w></line></svg>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(41, "\r\n            ");

            builder.OpenElement(42, "input");
            builder.AddAttribute(43, "type", "text");
            builder.AddAttribute(44, "class", "pos-promoter-search");
            builder.AddAttribute(45, "placeholder", "按姓名 / 编号筛选");
            builder.AddAttribute(46, "value", Filter);
            // Filters on every keystroke; the value attribute is written back from Filter on each
            // render.
            builder.AddAttribute<ChangeEventArgs>(47, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnFilterInput));
            builder.AddAttribute(48, "autocomplete", "new-password");
            builder.AddAttribute(49, "autocorrect", "off");
            builder.AddAttribute(50, "autocapitalize", "off");
            builder.AddAttribute(51, "spellcheck", "false");
            builder.AddAttribute(52, CssScope);
            builder.CloseElement();

            // During the first open, OnTriggerClick yields at the Task.Run await with IsOpen true
            // and Loading true, so this placeholder renders until the load finishes and the
            // handler completes.
            if (Loading)
            {
                builder.AddMarkupContent(53, "<div class=\"pos-promoter-empty\" b-qktbwuba4w>加载中…</div>");
            }
            else if (FilteredList.Count == 0)
            {
                // When nothing matches, the "none" entry is not offered either; clearing is then
                // only possible through the trigger's clear mark.
                builder.AddMarkupContent(54, "<div class=\"pos-promoter-empty\" b-qktbwuba4w>没有匹配的员工</div>");
            }
            else
            {
                builder.OpenElement(55, "div");
                builder.AddAttribute(56, "class", "pos-promoter-list");
                builder.AddAttribute(57, "role", "list");
                builder.AddAttribute(58, CssScope);

                // “无促销员”选项
                builder.OpenElement(59, "button");
                builder.AddAttribute(60, "type", "button");
                // Marked active whenever PromoterId is null or empty.
                builder.AddAttribute(61, "class", "pos-promoter-item " + (hasPromoter ? "" : "active"));
                builder.AddAttribute<MouseEventArgs>(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnNoneClick));
                builder.AddAttribute(63, "role", "listitem");
                builder.AddAttribute(64, CssScope);
                builder.AddMarkupContent(65, "<span class=\"pos-promoter-avatar pos-promoter-avatar-empty\" b-qktbwuba4w>无</span>\r\n                        ");
                builder.AddMarkupContent(66, "<span class=\"pos-promoter-item-name\" b-qktbwuba4w>无促销员</span>");
                builder.CloseElement();

                foreach (var user in FilteredList)
                {
                    // First UTF-16 character of the name for the avatar, or "?" when the name is
                    // null or empty.
                    var initial = string.IsNullOrEmpty(user.UserName) ? "?" : user.UserName.Substring(0, 1);
                    builder.OpenElement(67, "button");
                    builder.AddAttribute(68, "type", "button");
                    // Highlights the row whose Id, as a string, equals the bound PromoterId.
                    builder.AddAttribute(69, "class", "pos-promoter-item " + (user.Id.ToString() == PromoterId ? "active" : ""));
                    // Each foreach iteration has its own user variable, so every row's lambda
                    // passes its own user.
                    builder.AddAttribute<MouseEventArgs>(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnItemClick(user)));
                    builder.AddAttribute(71, "role", "listitem");
                    builder.AddAttribute(72, CssScope);

                    builder.OpenElement(73, "span");
                    builder.AddAttribute(74, "class", "pos-promoter-avatar");
                    builder.AddAttribute(75, CssScope);
                    builder.AddContent(76, initial);
                    builder.CloseElement();
                    builder.AddMarkupContent(77, "\r\n                            ");

                    builder.OpenElement(78, "div");
                    builder.AddAttribute(79, "class", "pos-promoter-item-text");
                    builder.AddAttribute(80, CssScope);
                    builder.OpenElement(81, "span");
                    builder.AddAttribute(82, "class", "pos-promoter-item-name");
                    builder.AddAttribute(83, CssScope);
                    builder.AddContent(84, user.UserName);
                    builder.CloseElement();
                    if (!string.IsNullOrEmpty(user.UserCode))
                    {
                        builder.OpenElement(85, "span");
                        builder.AddAttribute(86, "class", "pos-promoter-item-code");
                        builder.AddAttribute(87, CssScope);
                        builder.AddContent(88, user.UserCode);
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Only opening triggers a load, and only when the cache is empty, so an earlier empty or
    /// failed load is retried on the next open.
    /// </summary>
    private async Task OnTriggerClick()
    {
        if (IsOpen)
        {
            ClosePanel();
            return;
        }

        IsOpen = true;
        if (AllUsers.Count == 0)
        {
            await LoadUsersAsync();
        }
        // Rebuilds FilteredList from the current cache. After ClosePanel the filter is empty, so
        // this shows all users.
        ApplyFilter();
    }

    private void ClosePanel()
    {
        IsOpen = false;
        Filter = string.Empty;
    }

    /// <summary>
    /// Runs the synchronous DAL call on the thread pool. Any exception is swallowed and leaves an
    /// empty cache, so the panel shows the no-match message.
    /// </summary>
    private async Task LoadUsersAsync()
    {
        Loading = true;
        try
        {
            AllUsers = await Task.Run(() => SysUserAccountDal.GetPosCashierList());
        }
        catch
        {
            AllUsers = new List<UserAccountDto>();
        }
        finally
        {
            Loading = false;
        }
    }

    private void OnFilterInput(ChangeEventArgs e)
    {
        // A null input value is treated as an empty filter.
        Filter = e.Value?.ToString() ?? string.Empty;
        ApplyFilter();
    }

    /// <summary>
    /// A blank or whitespace-only filter shows the whole cache. Otherwise the trimmed text is
    /// matched as a case-insensitive substring of name or code, and null fields never match. For
    /// example, " a0 " becomes "a0", which matches code "A01".
    /// </summary>
    private void ApplyFilter()
    {
        if (string.IsNullOrWhiteSpace(Filter))
        {
            FilteredList = AllUsers;
            return;
        }

        var kw = Filter.Trim();
        FilteredList = AllUsers
            .Where(u =>
                (u.UserName?.Contains(kw, StringComparison.OrdinalIgnoreCase) ?? false)
                || (u.UserCode?.Contains(kw, StringComparison.OrdinalIgnoreCase) ?? false))
            .ToList();
    }

    /// <summary>
    /// Stores the user and closes the panel; the search text is reset by ClosePanel.
    /// </summary>
    private async Task OnItemClick(UserAccountDto user)
    {
        await SetPromoter(user.Id.ToString(), user.UserName);
        ClosePanel();
    }

    private async Task OnNoneClick()
    {
        await SetPromoter(null, null);
        ClosePanel();
    }

    /// <summary>
    /// Unlike OnNoneClick, this leaves the panel's open or closed state unchanged.
    /// </summary>
    private async Task OnClearClick()
    {
        await SetPromoter(null, null);
    }

    /// <summary>
    /// The local parameter is set before the callback runs, so the label updates even if the parent
    /// does not bind back. A null id becomes "", so a bound value of null compared with "" counts
    /// as a change and still raises PromoterIdChanged with "".
    /// </summary>
    private async Task SetPromoter(string? id, string? name)
    {
        var newId = id ?? string.Empty;
        var newName = name ?? string.Empty;
        if (PromoterId != newId)
        {
            PromoterId = newId;
            await PromoterIdChanged.InvokeAsync(newId);
        }
        if (PromoterName != newName)
        {
            PromoterName = newName;
            await PromoterNameChanged.InvokeAsync(newName);
        }
    }
}
