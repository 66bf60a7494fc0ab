/*
 * Renders a POS lock screen that shows the store, the cashier, a clock and how long the screen has
 * been locked, and unlocks only when the MD5 of the typed password matches the signed-in user's
 * stored hash. OnInitialized fills the display fields from injected services and starts a
 * 30-second timer that refreshes the clock. Key and click handlers both lead to OnUnlockClick,
 * which either navigates back to the main POS page or counts the failure toward a forced sign-out.
 * ShouldRender compares six displayed fields with copies saved in OnAfterRender, so a change to
 * any of them triggers a repaint. The markup is built by hand, with the component's scoped CSS
 * attribute on every element.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Jalvanor.Erp.Models.Common.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authentication;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos;

/// <summary>
/// Implementing IDisposable lets the framework stop the clock timer when the page is removed.
/// </summary>
[Layout(typeof(PosLayout))]
[Route("/pos/lock")]
public class PosLock : ComponentBase, IDisposable
{
    // ===== Services =====
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    /// <summary>
    /// Supplies both the cashier name shown on screen and the password hash that unlocking is
    /// checked against.
    /// </summary>
    [Inject] private ICurrentUser CurrentUser { get; set; } = default!;
    [Inject] private ISystemContext SystemContext { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;

    // ===== State =====
    private string StoreName = "演示门店";
    /// <summary>
    /// Stays at this default unless the user is authenticated and has a non-null name.
    /// </summary>
    private string CashierName = "收银员";
    /// <summary>
    /// The initializer only gives the field a value before OnInitialized; UpdateClockDisplay
    /// overwrites it there.
    /// </summary>
    private string CurrentTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
    private string PinInput = string.Empty;
    private string ErrorMessage = string.Empty;
    /// <summary>
    /// Stays empty during the first minute, and BuildRenderTree leaves the duration element out
    /// while it is empty.
    /// </summary>
    private string LockDuration = string.Empty;

    private bool IsShaking;
    /// <summary>
    /// The flag is only toggled by CapsLock presses this page sees, so it starts as off whatever
    /// the real key state is.
    /// </summary>
    private bool IsCapsLockOn;

    // JS references
    private ElementReference WrapperRef;
    private ElementReference PasswordInputRef;

    // State tracking
    private DateTime _lockStartTime;
    /// <summary>
    /// Created in OnInitialized and released in Dispose.
    /// </summary>
    private Timer? _clockTimer;
    /// <summary>
    /// Counts failures across attempts for the lifetime of this component instance.
    /// </summary>
    private int _failedAttempts = 0;
    /// <summary>
    /// The fifth wrong password triggers sign-out, and the first one reports 4 chances left.
    /// </summary>
    private const int MaxAttempts = 5;

    // Scoped CSS attribute of this component
    private const string CssScope = "b-aoisgkfiuw";

    // ===== Lifecycle =====
    protected override void OnInitialized()
    {
        // Keeps the default store name when there is no system info or its name is empty.
        if (SystemContext.SystemInfo != null && !string.IsNullOrEmpty(SystemContext.SystemInfo.Name))
        {
            StoreName = SystemContext.SystemInfo.Name;
        }
        if (CurrentUser.IsAuthenticated)
        {
            CashierName = CurrentUser.UserName ?? "收银员";
        }

        // The start time is captured before the first UpdateClockDisplay, so the shown duration
        // starts at zero.
        _lockStartTime = DateTime.Now;
        UpdateClockDisplay();

        // Start a timer to update the clock and lock duration every 30 seconds
        _clockTimer = new Timer(_ =>
        {
            // The timer callback runs off the renderer's context, so StateHasChanged is marshalled
            // through InvokeAsync. It first fires after 30 s and then every 30 s.
            UpdateClockDisplay();
            InvokeAsync(StateHasChanged);
        }, null, 30000, 30000);
    }

    private void UpdateClockDisplay()
    {
        CurrentTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
        // Casts truncate toward zero. For example, 45 minutes shows 45 minutes. 75 minutes gives
        // TotalHours 1.25, which shows 1 hour plus the Minutes component of 15.
        var duration = DateTime.Now - _lockStartTime;
        if (duration.TotalMinutes < 1)
            LockDuration = string.Empty;
        else if (duration.TotalHours < 1)
            LockDuration = $"{(int)duration.TotalMinutes} 分钟";
        else
            LockDuration = $"{(int)duration.TotalHours} 小时 {duration.Minutes} 分钟";
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Focus is set only once, after the first render, and any failure is swallowed. The
        // sequence ends with the password input focused.
        if (firstRender)
        {
            // Focus wrapper to capture global keyboard input
            try { await PasswordInputRef.FocusAsync(); } catch { }
            try { await WrapperRef.FocusAsync(); } catch { }
            try { await PasswordInputRef.FocusAsync(); } catch { }
        }
    }

    // ===== Event Handlers =====

    private void OnPasswordInput(ChangeEventArgs e)
    {
        // A null value becomes empty. PinInput is written back through the input's value
        // attribute.
        PinInput = e.Value?.ToString() ?? string.Empty;
        // Typing clears the error and the shake, so the hint line returns on the next render.
        if (!string.IsNullOrEmpty(ErrorMessage)) ErrorMessage = string.Empty;
        if (IsShaking) IsShaking = false;
    }

    private async Task OnUnlockClick()
    {
        // An empty field is ignored and is not counted as an attempt.
        if (string.IsNullOrEmpty(PinInput)) return;

        // With no snapshot the expected value is empty. Md5Upper always returns 32 hex characters,
        // so this case never matches.
        var expectedPwdMd5 = CurrentUser.Snapshot?.Password ?? string.Empty;
        var inputMd5 = Md5Upper(PinInput);

        // The comparison is ordinal, so the stored hash must be uppercase hex to match.
        if (inputMd5 == expectedPwdMd5)
        {
            // Success! Navigate to main POS page.
            Navigation.NavigateTo("/pos/main");
        }
        else
        {
            _failedAttempts++;
            var remaining = MaxAttempts - _failedAttempts;
            if (remaining <= 0)
            {
                // Sign out and go to login. The circuit's response has long started, so the cookie is
                // cleared by the browser posting to /api/auth/logout, as the header's logout does.
                await JS.InvokeVoidAsync("fetch", "/api/auth/logout", new { method = "POST", credentials = "same-origin" });
                Navigation.NavigateTo("/pos/login", forceLoad: true);
            }
            else
            {
                // Reports how many attempts remain before the sign-out.
                ErrorMessage = $"密码错误，还剩 {remaining} 次机会";
                // Trigger shake
                IsShaking = true;
                // Clears the field so the next attempt starts empty.
                PinInput = string.Empty;
                // Renders now so the shake class appears before the delay. After 600 ms the class
                // is removed and the page renders again.
                StateHasChanged();
                try { await PasswordInputRef.FocusAsync(); } catch { }
                await Task.Delay(600);
                IsShaking = false;
                StateHasChanged();
            }
        }
    }

    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        // Tracks the CapsLock key so the caps-lock warning can be shown below the password row.
        if (e.Key == "CapsLock")
        {
            IsCapsLockOn = !IsCapsLockOn;
        }
        else if (e.Key == "Enter")
        {
            // Enter arrives from the wrapper or from the input. The input stops keydown
            // propagation, so each Enter runs the unlock once.
            await OnUnlockClick();
        }
    }

    // ===== Utility =====

    protected override bool ShouldRender()
    {
        // These six fields are what can change after the first render; a difference from the saved
        // copies allows a repaint.
        if (CurrentTime != _prevCurrentTime ||
            PinInput != _prevPinInput ||
            ErrorMessage != _prevErrorMsg ||
            IsShaking != _prevIsShaking ||
            IsCapsLockOn != _prevIsCapsLockOn ||
            LockDuration != _prevLockDuration)
        {
            return true;
        }
        return false;
    }

    private string _prevCurrentTime = string.Empty;
    private string _prevPinInput = string.Empty;
    private string _prevErrorMsg = string.Empty;
    private string _prevLockDuration = string.Empty;
    private bool _prevIsShaking;
    private bool _prevIsCapsLockOn;

    protected override void OnAfterRender(bool firstRender)
    {
        // Saves what was just rendered so ShouldRender has a baseline to compare against.
        _prevCurrentTime = CurrentTime;
        _prevPinInput = PinInput;
        _prevErrorMsg = ErrorMessage;
        _prevIsShaking = IsShaking;
        _prevIsCapsLockOn = IsCapsLockOn;
        _prevLockDuration = LockDuration;
    }

    public void Dispose()
    {
        // Stops the ticks so no callback schedules a render on a component that has been removed.
        _clockTimer?.Dispose();
    }

    private static string Md5Upper(string input)
    {
        // Hashes the UTF-8 bytes of the input. Each of the 16 hash bytes becomes two uppercase hex
        // digits, giving 32 characters.
        using var md5 = MD5.Create();
        byte[] bytes = Encoding.UTF8.GetBytes(input);
        byte[] hash = md5.ComputeHash(bytes);
        var sb = new StringBuilder(32);
        foreach (var b in hash) sb.Append(b.ToString("X2"));
        return sb.ToString();
    }

    // ===== Markup =====

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Outer wrapper catching keyboard input
        builder.OpenElement(0, "div");
        // tabindex 0 makes the div focusable, so its keydown handler receives keys typed outside
        // the input.
        builder.AddAttribute(1, "class", "lock-wrapper");
        builder.AddAttribute(2, "tabindex", "0");
        builder.AddAttribute(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        builder.AddAttribute(4, "role", "main");
        builder.AddAttribute(5, "aria-label", "POS 锁屏");
        // Adds the scope attribute with no value so the scoped CSS selectors match. The raw markup
        // strings carry the same attribute literally.
        builder.AddAttribute(6, CssScope);
        builder.AddElementReferenceCapture(7, value => WrapperRef = value);

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "lock-overlay");
        builder.AddAttribute(10, CssScope);

        // Card
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "lock-card pos-animate-scale");
        builder.AddAttribute(13, "role", "dialog");
        builder.AddAttribute(14, "aria-modal", "true");
        builder.AddAttribute(15, "aria-labelledby", "lock-title");
        builder.AddAttribute(16, CssScope);
        builder.AddMarkupContent(17,
            "<div class=\"lock-icon-wrap\" aria-hidden=\"true\" b-aoisgkfiuw>" +
            "<svg width=\"48\" height=\"48\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-blue)\" stroke-width=\"1.5\" b-aoisgkfiuw>" +
            "<rect x=\"3\" y=\"11\" width=\"18\" height=\"11\" rx=\"2\" ry=\"2\" b-aoisgkfiuw></rect>\n" +
            "<path d=\"M7 11V7a5 5 0 0 1 10 0v4\" b-aoisgkfiuw></path></svg></div>\n");

        builder.OpenElement(18, "span");
        // This id is the target of the card's aria-labelledby.
        builder.AddAttribute(19, "id", "lock-title");
        builder.AddAttribute(20, "class", "lock-store");
        builder.AddAttribute(21, CssScope);
        builder.AddContent(22, StoreName);
        builder.CloseElement();
        builder.AddMarkupContent(23, "\n");

        builder.OpenElement(24, "span");
        builder.AddAttribute(25, "class", "lock-user");
        builder.AddAttribute(26, "aria-label", "当前收银员: " + CashierName);
        builder.AddAttribute(27, CssScope);
        builder.AddContent(28, CashierName);
        builder.CloseElement();
        builder.AddMarkupContent(29, "\n");

        builder.OpenElement(30, "span");
        builder.AddAttribute(31, "class", "lock-time");
        builder.AddAttribute(32, "aria-live", "off");
        builder.AddAttribute(33, CssScope);
        builder.AddContent(34, CurrentTime);
        builder.CloseElement();

        if (!string.IsNullOrEmpty(LockDuration))
        {
            builder.OpenElement(35, "span");
            builder.AddAttribute(36, "class", "lock-duration");
            builder.AddAttribute(37, "aria-live", "off");
            builder.AddAttribute(38, CssScope);
            builder.AddMarkupContent(39,
                "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" b-aoisgkfiuw>" +
                "<circle cx=\"12\" cy=\"12\" r=\"10\" b-aoisgkfiuw></circle>" +
                "<polyline points=\"12 6 12 12 16 14\" b-aoisgkfiuw></polyline></svg>\n已锁定 ");
            builder.AddContent(40, LockDuration);
            builder.CloseElement();
        }

        // Password row
        builder.OpenElement(41, "div");
        // Adds the shake class while IsShaking is set; otherwise the class string ends in a space.
        builder.AddAttribute(42, "class", "lock-password-row " + (IsShaking ? "shake" : ""));
        builder.AddAttribute(43, CssScope);
        builder.AddMarkupContent(44,
            "<svg class=\"lock-password-icon\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-aoisgkfiuw>" +
            "<rect x=\"3\" y=\"11\" width=\"18\" height=\"11\" rx=\"2\" ry=\"2\" b-aoisgkfiuw></rect>\n" +
            "<path d=\"M7 11V7a5 5 0 0 1 10 0v4\" b-aoisgkfiuw></path></svg>\n");

        builder.OpenElement(45, "input");
        builder.AddAttribute(46, "class", "lock-password-input");
        builder.AddAttribute(47, "type", "password");
        builder.AddAttribute(48, "placeholder", "请输入当前登录人的密码");
        // Binding the value to PinInput is what lets a failed attempt empty the visible field.
        builder.AddAttribute(49, "value", PinInput);
        builder.AddAttribute(50, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPasswordInput));
        builder.AddAttribute(51, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        // Keeps the input's keydown from also reaching the wrapper's OnKeyDown, which would
        // otherwise handle each key twice.
        builder.AddEventStopPropagationAttribute(71, "onkeydown", true);
        builder.AddAttribute(52, "autocomplete", "current-password");
        builder.AddAttribute(53, "aria-label", "登录密码");
        builder.AddAttribute(54, CssScope);
        // Captures the reference used to refocus the input on first render and after a failure.
        builder.AddElementReferenceCapture(55, value => PasswordInputRef = value);
        builder.CloseElement();
        builder.AddMarkupContent(56, "\n");

        builder.OpenElement(57, "button");
        builder.AddAttribute(58, "class", "lock-unlock-btn");
        // A click follows the same unlock path as pressing Enter.
        builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnUnlockClick));
        builder.AddAttribute(60, "aria-label", "解锁");
        builder.AddAttribute(61, CssScope);
        builder.AddMarkupContent(62, "\n解锁\n");
        builder.CloseElement();
        builder.CloseElement();

        // Message line
        if (!string.IsNullOrEmpty(ErrorMessage))
        {
            // Only one message line is shown. An error takes priority over the caps-lock warning,
            // and the hint shows when neither applies.
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "lock-error pos-animate-in");
            builder.AddAttribute(65, "role", "alert");
            builder.AddAttribute(66, "aria-live", "assertive");
            builder.AddAttribute(67, CssScope);
            builder.AddContent(68, ErrorMessage);
            builder.CloseElement();
        }
        else if (IsCapsLockOn)
        {
            builder.AddMarkupContent(69,
                "<div class=\"lock-capslock-warn pos-animate-in\" role=\"alert\" b-aoisgkfiuw>" +
                "<svg width=\"13\" height=\"13\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-aoisgkfiuw>" +
                "<path d=\"M10.29 3.86L1.82 18a2 2 0 001.71 3h16.94a2 2 0 001.71-3L13.71 3.86a2 2 0 00-3.42 0z\" b-aoisgkfiuw></path>\n" +
                "<line x1=\"12\" y1=\"9\" x2=\"12\" y2=\"13\" b-aoisgkfiuw></line>" +
                "<line x1=\"12\" y1=\"17\" x2=\"12.01\" y2=\"17\" b-aoisgkfiuw></line></svg>\n" +
                "大写锁定已开启\n</div>");
        }
        else
        {
            builder.AddMarkupContent(70, "<div class=\"lock-hint\" b-aoisgkfiuw>输入密码并按 Enter 解锁</div>");
        }

        // Closes the card, the overlay and the wrapper, in that order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
