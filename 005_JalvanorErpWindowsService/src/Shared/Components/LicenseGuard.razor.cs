/*
 * Renders a license status banner at the top of the page, or, when the request's User-Agent
 * contains QwxShell, sends the status to the host through JavaScript interop instead of showing a
 * banner. On initialization it reads the User-Agent and validates the license once. It then
 * revalidates every two minutes on a timer and on every navigation; each path calls RefreshAsync
 * and then re-renders. RefreshAsync only stores the result and, in shell mode, raises
 * PendingShellPush, so the JS call runs in OnAfterRenderAsync after a render completes. The
 * activation modal is rendered on every pass so the banner button can open it.
 */
using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.JSInterop;
using Jalvanor.Erp.Licensing.Verifier;
using Jalvanor.Erp.Windows.Service.Services.License;

namespace Jalvanor.Erp.Windows.Service.Shared.Components
{
    /// <summary>
    /// 全局 License 横幅：
    /// - 授权状态异常时在页面顶部显示红色/黄色/蓝色横幅。
    /// - 兼作「在线激活入口」：横幅带一个按钮，打开 LicenseActivationModal，
    ///   激活成功后本地立即重新校验 -> 横幅消失。
    /// - 挂载在 Shell 宿主内时（请求头 UA 含 QwxShell），不显示横幅，而是通过
    ///   `webviewBridge.notify("shellLicenseStatus", ...)` 把授权状态推给壳程序。
    /// </summary>
    public class LicenseGuard : ComponentBase, IDisposable
    {
        [Inject] private LicenseVerifierService Verifier { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private IJSRuntime JS { get; set; }
        [Inject] private IHttpContextAccessor HttpContextAccessor { get; set; }

        /// <summary>
        /// 「POS 收银视图」路由：POS 为全屏模式，不显示横幅。
        /// </summary>
        private bool IsPosRoute =>
            Navigation.Uri.Contains("/pos/", StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// Filled by the component reference capture during rendering, so it stays null until the
        /// modal has been rendered at least once.
        /// </summary>
        private LicenseActivationModal UcActivationModal;

        /// <summary>
        /// A null result means no banner and no shell push; it is null before the first validation
        /// and after any validation that throws.
        /// </summary>
        private LicenseValidationResult Result;
        private Timer RefreshTimer;
        /// <summary>挂载在 Shell 宿主内 = 请求头 UA 含 QwxShell，
        /// 这种模式下只推授权状态给 Shell、不展示授权横幅。</summary>
        private bool IsShellHost;
        /// <summary>
        /// Set by RefreshAsync in shell mode and consumed by OnAfterRenderAsync, which defers the
        /// interop call until after a render.
        /// </summary>
        private bool PendingShellPush;

        /// <summary>
        /// Emitted as raw markup on every render, whether or not the banner is shown.
        /// </summary>
        private const string BannerStyle = @"<style>
    .license-guard-banner {
        display:flex; align-items:center; gap:12px;
        padding:8px 16px; font-size:13px; line-height:1.5;
        border-bottom:1px solid transparent;
    }
    .license-guard-warn   { background:#fffbe6; color:#ad6800; border-bottom-color:#ffe58f; }
    .license-guard-danger { background:#fff1f0; color:#a8071a; border-bottom-color:#ffa39e; }
    .license-guard-info   { background:#e6f4ff; color:#0958d9; border-bottom-color:#91caff; }
    .license-guard-icon   { font-size:16px; }
    .license-guard-text   { flex:1; }
    .license-guard-action {
        color:inherit; text-decoration:underline; font-weight:500;
        background:none; border:none; padding:0; cursor:pointer;
        font-size:inherit; font-family:inherit; line-height:inherit;
    }
</style>";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The banner is suppressed in shell mode, on POS routes, when no result exists, or
            // when the status is fully Valid.
            if (!IsShellHost && !IsPosRoute && Result is not null && Result.Status != LicenseValidationStatus.Valid)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "license-guard-banner license-guard-" + ClassForStatus(Result.Status));

                builder.OpenElement(2, "span");
                builder.AddAttribute(3, "class", "license-guard-icon");
                builder.AddContent(4, IconForStatus(Result.Status));
                builder.CloseElement();

                builder.AddMarkupContent(5, "\n        ");

                builder.OpenElement(6, "span");
                builder.AddAttribute(7, "class", "license-guard-text");
                builder.AddContent(8, Result.Reason);
                builder.CloseElement();

                // The two branches call AddActionButton with start sequences 9 and 14, because
                // each button uses five consecutive slots: 9–13 and 14–18. The sequence numbers
                // therefore never collide, and the modal's block starts at 19.
                if (Result.Status == LicenseValidationStatus.ValidExpiringSoon)
                {
                    AddActionButton(builder, 9, "输入激活码延长授权");
                }
                else
                {
                    AddActionButton(builder, 14, "立即处理");
                }

                builder.CloseElement();
            }

            // The modal is rendered outside the banner condition, so it exists in shell mode and
            // on POS routes as well.
            builder.OpenComponent<LicenseActivationModal>(19);
            builder.AddAttribute(20, "OnActivated", EventCallback.Factory.Create(this, OnActivationChanged));
            builder.AddComponentReferenceCapture(21, value => UcActivationModal = (LicenseActivationModal)value);
            builder.CloseComponent();

            builder.AddMarkupContent(22, "\n\n");
            builder.AddMarkupContent(23, BannerStyle);
        }

        /// <summary>
        /// Consumes sequence through sequence+4; a caller must leave that range free.
        /// </summary>
        private void AddActionButton(RenderTreeBuilder builder, int sequence, string text)
        {
            builder.OpenElement(sequence, "button");
            builder.AddAttribute(sequence + 1, "type", "button");
            builder.AddAttribute(sequence + 2, "class", "license-guard-action");
            builder.AddAttribute(sequence + 3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOpenActivationClick));
            builder.AddMarkupContent(sequence + 4, text);
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // When no HttpContext is available, the User-Agent becomes empty and shell mode stays
            // off.
            var ua = HttpContextAccessor.HttpContext?.Request.Headers.UserAgent.ToString() ?? string.Empty;
            IsShellHost = ua.Contains("QwxShell", StringComparison.OrdinalIgnoreCase);

            // The first validation finishes before the timer is created, so Result is already set
            // when the timer starts. In shell mode, this call raises PendingShellPush, so the
            // first OnAfterRenderAsync sends the initial status.
            await RefreshAsync();

            // 每 2 分钟轮询一次授权状态。
            RefreshTimer = new Timer(_ =>
            {
                // The timer fires on a thread-pool thread. InvokeAsync moves the refresh and
                // StateHasChanged onto the renderer's dispatcher. The returned task is discarded.
                _ = InvokeAsync(async () =>
                {
                    await RefreshAsync();
                    StateHasChanged();
                });
            }, null, TimeSpan.FromMinutes(2), TimeSpan.FromMinutes(2));

            // 每次路由切换时也重新校验。
            Navigation.LocationChanged += OnLocationChanged;
        }

        /// <summary>
        /// Shell 宿主内有待推送的授权状态时，在渲染后推送给 Shell。
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (PendingShellPush)
            {
                // The flag is cleared before awaiting the push, so a refresh that runs during the
                // await can set it again for the next render.
                PendingShellPush = false;
                await PushStatusToShellAsync();
            }
        }

        private void OnLocationChanged(object sender, LocationChangedEventArgs e)
        {
            // Navigation events are handled the same way as timer ticks: revalidate on the
            // dispatcher and then re-render.
            _ = InvokeAsync(async () =>
            {
                await RefreshAsync();
                StateHasChanged();
            });
        }

        /// <summary>
        /// 重新校验授权；校验失败时清空结果（不显示横幅）。
        /// </summary>
        private async Task RefreshAsync()
        {
            try
            {
                Result = await Verifier.ValidateAsync();
            }
            catch
            {
                // Any exception from the verifier clears the result, which hides the banner rather
                // than showing an error.
                Result = null;
            }

            if (IsShellHost)
            {
                PendingShellPush = true;
            }
        }

        private async Task OnOpenActivationClick()
        {
            // Guards against a click that arrives before the modal reference has been captured.
            if (UcActivationModal is not null)
            {
                await UcActivationModal.OpenAsync();
            }
        }

        /// <summary>激活成功 -> 重新校验并刷新横幅。</summary>
        private async Task OnActivationChanged()
        {
            await RefreshAsync();
            StateHasChanged();
        }

        /// <summary>
        /// 上次推送给 Shell 的状态，用于避免重复推送。
        /// </summary>
        private string LastPushedStatus = string.Empty;

        /// <summary>通过 webviewBridge.notify("shellLicenseStatus", ...) 把授权状态推给 Shell 宿主；
        /// 状态未变化时不重复推送。</summary>
        private async Task PushStatusToShellAsync()
        {
            // Nothing is sent when validation failed, so the host keeps the last status it
            // received.
            if (!IsShellHost || Result is null)
            {
                return;
            }

            // The dedupe key includes DaysRemaining, so an unchanged status still pushes again
            // when the day count changes. For example, "ValidExpiringSoon:5" becomes "ValidExpiringSoon:4".
            var statusKey = $"{Result.Status}:{Result.DaysRemaining}";
            if (statusKey == LastPushedStatus)
            {
                return;
            }

            try
            {
                // isTrial is true only when Claims is present and its ActivationCode matches
                // "__TRIAL__" exactly, with ordinal comparison.
                var payload = JsonSerializer.Serialize(new
                {
                    status = Result.Status.ToString(),
                    reason = Result.Reason ?? string.Empty,
                    daysRemaining = Result.DaysRemaining,
                    isTrial = Result.Claims is not null
                              && string.Equals(Result.Claims.ActivationCode, "__TRIAL__", System.StringComparison.Ordinal)
                });

                await JS.InvokeVoidAsync("webviewBridge.notify", "shellLicenseStatus", payload);
                // The key is recorded only after the interop call succeeds. A failed call is
                // swallowed, and the same status is sent again the next time a refresh raises
                // PendingShellPush.
                LastPushedStatus = statusKey;
            }
            catch
            {
            }
        }

        private static string ClassForStatus(LicenseValidationStatus status)
        {
            // The default "danger" covers Expired, DeviceMismatch, CorruptLicense,
            // SignatureInvalid and any other status. Valid also maps here, but the banner is never
            // shown for it.
            return status switch
            {
                LicenseValidationStatus.ValidExpiringSoon    => "warn",
                LicenseValidationStatus.NetworkUnavailable => "warn",
                LicenseValidationStatus.NotActivated => "info",
                _                                       => "danger"
            };
        }

        private static string IconForStatus(LicenseValidationStatus status)
        {
            // CorruptLicense and SignatureInvalid share one icon, and unlisted statuses fall back
            // to the same icon as Expired.
            return status switch
            {
                LicenseValidationStatus.ValidExpiringSoon      => "⏰",
                LicenseValidationStatus.NetworkUnavailable => "📡",
                LicenseValidationStatus.NotActivated   => "🔑",
                LicenseValidationStatus.Expired           => "⛔",
                LicenseValidationStatus.DeviceMismatch  => "🚫",
                LicenseValidationStatus.CorruptLicense    => "⚠️",
                LicenseValidationStatus.SignatureInvalid    => "⚠️",
                _                                         => "⛔"
            };
        }

        public void Dispose()
        {
            // The timer may be null if the component is disposed before initialization finished,
            // hence the null-conditional call.
            RefreshTimer?.Dispose();
            // Unsubscribing is required because the navigation manager would otherwise keep
            // calling OnLocationChanged on a disposed component.
            Navigation.LocationChanged -= OnLocationChanged;
        }
    }
}
