/*
 * Blazor page that shows the machine's license state and lets the user enter an activation code or
 * pull a license from the server. OnInitializedAsync runs LoadContext, which fills the private
 * fields from the registration record, a one-off license validation and the device fingerprint.
 * BuildPageContent reads those fields to pick one of four banners and to render the code input and
 * an info footer. The sync and activate handlers call LicenseActivationService and then rerun
 * LoadContext, so every rerender shows the new state.
 */
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Licensing.Device;
using Jalvanor.Erp.Models.Dtos.License;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.License;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Settings
{
    /// <summary>
    /// The page is built by hand with RenderTreeBuilder, not Razor markup; all visible state lives
    /// in the private fields below.
    /// </summary>
    [Route("/management/settings/activation")]
    public class Activation : ComponentBase
    {
        /// <summary>
        /// Filled by dependency injection before OnInitializedAsync runs; the null! initialisers
        /// only silence nullable warnings until then.
        /// </summary>
        [Inject] private AppMessageService Message { get; set; } = null!;
        [Inject] private LicenseActivationService ActivationService { get; set; } = null!;
        [Inject] private LicenseVerifierService Verifier { get; set; } = null!;
        [Inject] private SysEntpInfoDal EntpDal { get; set; } = null!;

        /// <summary>
        /// Null when no record exists or the read threw; HasLicense, AgentDisplay and the other
        /// derived properties then fall back to their empty-state values.
        /// </summary>
        private Jalvanor.Erp.Models.Dtos.RegEntpInfoDto? CurrentInfo;
        /// <summary>
        /// Two-way bound to ActivationCodeInput through Value and ValueChanged; its length gates
        /// both the submit button and OnActivateClick.
        /// </summary>
        private string vActivationCode = string.Empty;
        private string vMachineName = string.Empty;
        private string vFingerprintPreview = string.Empty;
        private string vFullFingerprint = string.Empty;
        private bool Submitting = false;
        /// <summary>
        /// Only changes the submit button's text; set by LoadContext for a paid license, or by
        /// OnShowRenewClick.
        /// </summary>
        private bool IsRenewal = false;
        /// <summary>当前授权是否为免费试用 (ActivationCode = __TRIAL__)。影响 UI 文案。</summary>
        private bool IsTrialLicense = false;
        /// <summary>
        /// Taken from the verifier; a negative value means the license has expired, and 0 is kept
        /// when validation throws.
        /// </summary>
        private int LicenseDaysRemaining = 0;
        private bool Syncing = false;

        /// <summary>
        /// Wraps the page in FrameContainer and passes BuildPageContent as its ChildContent, so the
        /// titled frame surrounds the content.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FrameContainer>(0);
            builder.AddAttribute(1, "Title", "软件激活");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildPageContent);
            builder.CloseComponent();
        }

        /// <summary>
        /// The sequence numbers are fixed constants for each call site, which lets Blazor's diff
        /// match frames between renders even when a different banner branch is taken.
        /// </summary>
        private void BuildPageContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "p-6");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "style", "max-width:680px; margin:24px auto;");

            // Expiry is checked first, so an expired trial gets the error banner, not the trial
            // one. For example, LicenseDaysRemaining = -3 with IsTrialLicense = true shows the
            // trial-ended message.
            if (HasLicense && LicenseDaysRemaining < 0)
            {
                builder.OpenComponent<Alert>(7);
                builder.AddAttribute(8, "Type", "error");
                builder.AddAttribute(9, "Message", IsTrialLicense ? "免费试用已结束" : "软件授权已到期");
                builder.AddAttribute(10, "Description",
                    $"授权截止日: {CurrentInfo!.LicenseEndDate:yyyy-MM-dd}。系统已进入只读模式 (仅可查看, 不能保存)。输入激活码可延长授权后恢复使用。");
                builder.AddAttribute(11, "ShowIcon", (object)true);
                builder.CloseComponent();
            }
            else if (HasLicense && IsTrialLicense)
            {
                builder.OpenComponent<Alert>(12);
                builder.AddAttribute(13, "Type", "info");
                builder.AddAttribute(14, "Message", $"免费试用中 (剩余 {Math.Max(0, LicenseDaysRemaining)} 天)");
                builder.AddAttribute(15, "Description",
                    $"试用到期日: {CurrentInfo!.LicenseEndDate:yyyy-MM-dd}。试用期内功能不受限; 到期后系统进入只读模式 (仅可查看, 不能保存)。输入激活码可延长软件授权。");
                builder.AddAttribute(16, "ShowIcon", (object)true);
                builder.CloseComponent();
            }
            else if (HasLicense)
            {
                // The threshold is inclusive: 30 remaining days gives a warning banner, 31 gives
                // success.
                var expiringSoon = LicenseDaysRemaining <= 30;

                builder.OpenComponent<Alert>(17);
                builder.AddAttribute(18, "Type", expiringSoon ? "warning" : "success");
                builder.AddAttribute(19, "Message", $"授权有效 (剩余 {Math.Max(0, LicenseDaysRemaining)} 天)");
                builder.AddAttribute(20, "Description",
                    $"授权截止日: {CurrentInfo!.LicenseEndDate:yyyy-MM-dd}; 机器指纹已绑定。如需换机请联系客服。{(expiringSoon ? "剩余时间不足 30 天, 请及时联系销售续费。" : "")}");
                builder.AddAttribute(21, "ShowIcon", (object)true);
                builder.CloseComponent();

                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "style", "margin-top:16px;");
                builder.OpenComponent<Button>(25);
                builder.AddAttribute(26, "Type", "primary");
                builder.AddAttribute(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnShowRenewClick));
                builder.AddAttribute(28, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(29, "输入新激活码 (续费/换码)")));
                builder.CloseComponent();
                builder.CloseElement();

                // CurrentInfo is non-null here because HasLicense checked it; an unrecorded online
                // time shows as a dash.
                var lastSeen = CurrentInfo.LastSeenOnline?.ToLocalTime().ToString("yyyy-MM-dd HH:mm") ?? "—";

                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "style", "margin-top:8px; color:#888; font-size:12px;");
                builder.AddMarkupContent(33, "当前 Jti: ");
                builder.AddContent(34, CurrentInfo.LicenseJti);
                builder.AddMarkupContent(35, "<br>签名 Kid: ");
                builder.AddContent(36, CurrentInfo.LicenseKid);
                builder.AddMarkupContent(37, "<br>最近联网时间: ");
                builder.AddContent(38, lastSeen);
                builder.CloseElement();
            }
            else
            {
                // No stored license, so a sync button is offered instead of the renewal button.
                builder.OpenComponent<Alert>(39);
                builder.AddAttribute(40, "Type", "warning");
                builder.AddAttribute(41, "Message", "暂无软件授权");
                builder.AddAttribute(42, "Description",
                    "新企业注册完成后自动获得 30 天免费试用; 若您已注册, 请确认电脑联网, 系统会自动同步授权。输入激活码可直接延长授权 (激活码由销售人员发放, 格式 XXXX-XXXX-XXXX-XXXX)。");
                builder.AddAttribute(43, "ShowIcon", (object)true);
                builder.CloseComponent();

                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "style", "margin-top:16px;");
                builder.OpenComponent<Button>(47);
                // The button spins while OnSyncLicenseClick is awaiting the server.
                builder.AddAttribute(48, "Loading", (object)Syncing);
                builder.AddAttribute(49, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSyncLicenseClick));
                builder.AddAttribute(50, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(51, "立即同步授权")));
                builder.CloseComponent();
                builder.CloseElement();
            }

            // The activation input is rendered in every license state, including valid and expired
            // ones.
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "style", "margin-top:24px;");
            builder.AddMarkupContent(54, "<div style=\"margin-bottom:8px; font-weight:500;\">激活码</div>");
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "style", "max-width:460px;");
            builder.OpenComponent<ActivationCodeInput>(57);
            builder.AddAttribute(58, "Disabled", (object)Submitting);
            // Pressing Enter calls the same handler as the button. The input is only disabled
            // while Submitting, so this path can fire with an incomplete code.
            builder.AddAttribute(59, "OnEnterPressed", EventCallback.Factory.Create(this, OnActivateClick));
            builder.AddAttribute(60, "Value", vActivationCode);
            // Because the callback is created with this as receiver, each keystroke rerenders the
            // page and re-evaluates the button's Disabled length check.
            builder.AddAttribute(61, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vActivationCode = value));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "style", "margin-top:16px;");
            builder.OpenComponent<Button>(65);
            builder.AddAttribute(66, "Type", "primary");
            builder.AddAttribute(67, "Loading", (object)Submitting);
            builder.AddAttribute(68, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnActivateClick));
            // Enabled only at exactly 16 characters, the four groups of four that
            // OnActivateClick's warning asks for.
            builder.AddAttribute(69, "Disabled", (object)(vActivationCode.Length != 16));
            builder.AddAttribute(70, "ChildContent", (RenderFragment)(content => content.AddContent(71, IsRenewal ? "提交续费激活" : "激活软件")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "style", "margin-top:32px; padding:12px 16px; background:#f5f5f5; border-radius:6px; color:#595959; font-size:13px;");

            builder.OpenElement(75, "div");
            builder.AddMarkupContent(76, "<strong>服务商:</strong> ");
            builder.AddContent(77, AgentDisplay);
            builder.CloseElement();

            builder.OpenElement(79, "div");
            builder.AddMarkupContent(80, "<strong>机器主机名:</strong> ");
            builder.AddContent(81, vMachineName);
            builder.CloseElement();

            builder.OpenElement(83, "div");
            builder.AddMarkupContent(84, "<strong>机器指纹:</strong> ");
            builder.OpenElement(85, "code");
            builder.AddAttribute(86, "style", "font-size:11px;");
            builder.AddContent(87, vFingerprintPreview);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "style", "margin-top:8px; color:#8c8c8c;");
            builder.AddMarkupContent(91, "激活后该指纹将被锁定到本激活码。换机请联系客服解绑。");
            // Appended after the binding notice; it is empty when no agent is bound.
            builder.AddContent(92, AgentRenewHint);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Blazor renders once while this awaits, so the page first appears with default field
        /// values (the no-license banner) and rerenders when LoadContext completes.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await Task.Run(LoadContext);
        }

        /// <summary>
        /// Each of the three steps has its own try block, so a failing database read, validation or
        /// fingerprint call does not stop the others. The sync and activate handlers also call this
        /// to refresh the page.
        /// </summary>
        private void LoadContext()
        {
            try
            {
                CurrentInfo = EntpDal.GetRegEntpInfo();
            }
            catch
            {
                CurrentInfo = null;
            }

            // 试用判定 (来自 ActivationCode 标识)
            IsTrialLicense = false;
            // Reset before validating so that, on a reload, a throwing ValidateOnce leaves the
            // trial flag false and days 0 rather than stale values.
            LicenseDaysRemaining = 0;
            try
            {
                var result = Verifier.ValidateOnce();
                LicenseDaysRemaining = result.DaysRemaining;
                // A trial is recognised only by an exact, case-sensitive match of the marker code;
                // missing claims count as non-trial.
                IsTrialLicense = result.Claims != null
                    && string.Equals(result.Claims.ActivationCode, "__TRIAL__", StringComparison.Ordinal);
            }
            catch { }

            try
            {
                vFullFingerprint = DeviceFingerprint.Compute();
                vMachineName = DeviceFingerprint.GetMachineName();
                // For example, a 64-character fingerprint is shown as its first 20 characters
                // followed by "..."; a fingerprint of 20 characters or fewer is shown whole.
                vFingerprintPreview = vFullFingerprint.Length > 20
                    ? vFullFingerprint.Substring(0, 20) + "..."
                    : vFullFingerprint;
            }
            catch
            {
                // Only the preview is replaced; the machine name and full fingerprint keep
                // whatever they held before, which is empty on first load.
                vFingerprintPreview = "计算失败";
            }

            // 正式授权时激活按钮显示为续费
            IsRenewal = HasLicense && !IsTrialLicense;
        }

        /// <summary>
        /// Based on the stored license text, not on the verifier result, so an expired or
        /// unverifiable license still counts as present.
        /// </summary>
        private bool HasLicense =>
            CurrentInfo != null && !string.IsNullOrWhiteSpace(CurrentInfo.LicenseFileContent);

        // ==================== 渠道归属显示 ====================

        /// <summary>是否已绑定渠道商 (AgentId 有值 = client 模式: 服务商/授权经销商)。</summary>
        private bool HasBoundAgent =>
            CurrentInfo != null && !string.IsNullOrWhiteSpace(CurrentInfo.AgentId);

        /// <summary>是否为平台直营 (direct 模式, AgentId = PLATFORM_DIRECT)。</summary>
        private bool IsPlatformDirect =>
            CurrentInfo != null
            && string.Equals(CurrentInfo.AgentId?.Trim(), "PLATFORM_DIRECT",
                             StringComparison.OrdinalIgnoreCase);

        /// <summary>渠道归属展示名: 平台直营 / 渠道商名 / 已绑定服务商 / —。</summary>
        private string AgentDisplay =>
            CurrentInfo == null
                ? "—"
                : IsPlatformDirect
                    ? "平台直营"
                    : string.IsNullOrWhiteSpace(CurrentInfo.AgentName)
                        ? (HasBoundAgent ? "已绑定服务商" : "平台直营")
                        : CurrentInfo.AgentName;

        /// <summary>续费/激活码来源提示: 按模式区分 client (服务商码) / direct (平台码)。</summary>
        private string AgentRenewHint =>
            !HasBoundAgent
                ? string.Empty
                : IsPlatformDirect ? "续费请使用平台直营激活码。" : "续费请使用您的服务商提供的激活码。";

        /// <summary>
        /// Clearing the code disables the submit button until a new 16-character code is typed.
        /// </summary>
        private void OnShowRenewClick()
        {
            IsRenewal = true;
            vActivationCode = string.Empty;
        }

        /// <summary>
        /// Syncing is set and a render is forced before the await, so the spinner appears during
        /// the request; the finally block always clears it, whether the call succeeds, returns
        /// false or throws.
        /// </summary>
        private async Task OnSyncLicenseClick()
        {
            Syncing = true;
            StateHasChanged();
            try
            {
                var ok = await ActivationService.SyncAndRefreshAsync();
                if (ok)
                {
                    Message.Success("授权同步成功");
                    // Reloads the fields so the no-license banner is replaced by the synced
                    // license's banner on the next render.
                    LoadContext();
                }
                else
                {
                    Message.Warning("未能同步到授权：请确认已完成企业注册、电脑已联网；如刚注册请稍后重试。");
                }
            }
            catch (Exception ex)
            {
                Message.Error($"授权同步失败: {ex.Message}");
            }
            finally
            {
                Syncing = false;
                StateHasChanged();
            }
        }

        private async Task OnActivateClick()
        {
            // Guards the Enter-key path, which bypasses the button's disabled state.
            if (vActivationCode.Length != 16)
            {
                await Message.Warning("请输入完整的激活码 (4 组共 16 位)");
                return;
            }

            Submitting = true;
            StateHasChanged();
            try
            {
                // Any failure surfaces as an exception and lands in the catch below; on success
                // the expiry date is shown in local time.
                var result = await ActivationService.ActivateAsync(vActivationCode);
                Message.Success($"激活成功！到期日: {result.ExpiresAt.ToLocalTime():yyyy-MM-dd}");
                if (!string.IsNullOrWhiteSpace(result.AgentNotice))
                {
                    await Message.Info(result.AgentNotice);
                }
                // Recomputes IsRenewal, the trial flag and the remaining days from the newly
                // stored license before rerendering.
                LoadContext();
                StateHasChanged();
            }
            catch (Exception ex)
            {
                Message.Error($"激活失败: {ex.Message}\n本机: Mobile={CurrentInfo?.Mobile}, TenantId={CurrentInfo?.TenantId}");
            }
            finally
            {
                // Runs on both success and failure, so the input and button are re-enabled.
                Submitting = false;
                StateHasChanged();
            }
        }
    }
}
