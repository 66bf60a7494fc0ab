/*
 * Modal dialog that shows the current license state and lets the user either enter a 16-character
 * activation code or pull the latest license from the cloud. OpenAsync resets the input, loads
 * enterprise info and validates the license on a worker thread, builds the status line, then shows
 * the dialog and leaves a flag for OnAfterRenderAsync to focus the code input. Submitting and
 * Syncing together make up Busy, which disables the input and every button and blocks closing or
 * starting a second action. When either action succeeds, the dialog hides, a success message
 * appears and OnActivated is invoked; when it fails, the error is shown inline and the dialog
 * stays open.
 */
using System;
using System.Threading.Tasks;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Licensing.Verifier;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.License;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

public class LicenseActivationModal : ComponentBase
{
	[Inject]
	private AppMessageService Message { get; set; }

	[Inject]
	private LicenseActivationService ActivationService { get; set; }

	[Inject]
	private LicenseVerifierService Verifier { get; set; }

	[Inject]
	private SysEntpInfoDal EntpDal { get; set; }

	[Parameter]
	public EventCallback OnActivated { get; set; }

	/// <summary>
	/// Visible gates all of the dialog markup. The style block is rendered whether or not the
	/// dialog is visible.
	/// </summary>
	private bool Visible;

	private bool Submitting;

	private bool Syncing;

	/// <summary>
	/// OpenAsync sets PendingFocus. OnAfterRenderAsync consumes it once the input reference has
	/// been captured.
	/// </summary>
	private bool PendingFocus;

	/// <summary>
	/// Two-way bound to ActivationCodeInput through its Value and ValueChanged parameters.
	/// </summary>
	private string vActivationCode = string.Empty;

	/// <summary>
	/// Assigned by the reference capture during render, so it stays null until the dialog has been
	/// drawn at least once.
	/// </summary>
	private ActivationCodeInput UcCodeInput;

	private string ErrorText = string.Empty;

	private string StatusText = string.Empty;

	/// <summary>
	/// Used as the suffix of the status CSS class: danger, warn, info or ok.
	/// </summary>
	private string StatusTone = "info";

	private RegEntpInfoDto CurrentInfo;

	private bool IsTrialLicense;

	/// <summary>
	/// A negative value means the license has expired. The value stays 0 when validation throws.
	/// </summary>
	private int LicenseDaysRemaining;

	private bool Busy
	{
		get
		{
			if (!Submitting)
			{
				return Syncing;
			}
			return true;
		}
	}

	/// <summary>
	/// The code counts as complete only at exactly 16 characters. Until then the activate button is
	/// disabled and Enter does nothing.
	/// </summary>
	private bool IsCodeComplete => vActivationCode.Length == 16;

	/// <summary>
	/// A license counts as present when the stored license file content is not blank, regardless of
	/// its dates.
	/// </summary>
	private bool HasLicense
	{
		get
		{
			if (CurrentInfo != null)
			{
				return !string.IsNullOrWhiteSpace(CurrentInfo.LicenseFileContent);
			}
			return false;
		}
	}

	private string AgentDisplay
	{
		get
		{
			if (CurrentInfo == null)
			{
				return "销售人员";
			}
			// An agent ID of PLATFORM_DIRECT, after trimming and ignoring case, is treated like
			// having no agent. For example, " platform_direct " with a name still shows the
			// generic seller wording.
			bool flag = string.Equals(CurrentInfo.AgentId?.Trim(), "PLATFORM_DIRECT", StringComparison.OrdinalIgnoreCase);
			if (!string.IsNullOrWhiteSpace(CurrentInfo.AgentName) && !flag)
			{
				return "您的服务商「" + CurrentInfo.AgentName + "」";
			}
			return "销售人员";
		}
	}

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		if (Visible)
		{
			__builder.OpenElement(0, "div");
			__builder.AddAttribute(1, "class", "ralnelia-lic-overlay");
			__builder.AddAttribute(2, "role", "dialog");
			__builder.AddAttribute(3, "aria-modal", "true");
			__builder.AddAttribute(4, "aria-label", "软件激活");
			// The handler sits on the overlay, so Escape pressed anywhere inside the dialog routes
			// to OnCloseClick and its Busy check.
			__builder.AddAttribute(5, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
			__builder.OpenElement(6, "div");
			__builder.AddAttribute(7, "class", "ralnelia-lic-dialog");

			__builder.OpenElement(8, "div");
			__builder.AddAttribute(9, "class", "ralnelia-lic-header");
			__builder.AddMarkupContent(10, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\"><path d=\"M21 2l-2 2m-7.61 7.61a5.5 5.5 0 1 1-7.778 7.778 5.5 5.5 0 0 1 7.777-7.777zm0 0L15.5 7.5m0 0l3 3L22 7l-3-3m-3.5 3.5L19 4\"></path></svg>\n                ");
			__builder.AddMarkupContent(11, "<span class=\"ralnelia-lic-title\">软件激活</span>\n                ");
			__builder.OpenElement(12, "button");
			__builder.AddAttribute(13, "type", "button");
			__builder.AddAttribute(14, "class", "ralnelia-lic-close");
			__builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
			__builder.AddAttribute(16, "aria-label", "关闭");
			__builder.AddAttribute(17, "disabled", Busy);
			__builder.AddMarkupContent(18, "×");
			__builder.CloseElement();
			__builder.CloseElement();
			__builder.AddMarkupContent(19, "\n\n            ");

			__builder.OpenElement(20, "div");
			__builder.AddAttribute(21, "class", "ralnelia-lic-status ralnelia-lic-status-" + StatusTone);
			__builder.AddContent(22, StatusText);
			__builder.CloseElement();
			__builder.AddMarkupContent(23, "\n\n            ");

			__builder.OpenElement(24, "div");
			__builder.AddAttribute(25, "class", "ralnelia-lic-body");
			__builder.AddMarkupContent(26, "<label class=\"ralnelia-lic-label\">激活码</label>\n                ");
			__builder.OpenComponent<ActivationCodeInput>(27);
			__builder.AddAttribute(28, "Disabled", Busy);
			// Enter in the input calls the same handler as the activate button, and that handler
			// re-checks Busy and code completeness itself.
			__builder.AddAttribute(29, "OnEnterPressed", EventCallback.Factory.Create(this, OnActivateClick));
			__builder.AddAttribute(30, "Value", vActivationCode);
			__builder.AddAttribute(31, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vActivationCode = value));
			__builder.AddComponentReferenceCapture(32, value => UcCodeInput = (ActivationCodeInput)value);
			__builder.CloseComponent();
			__builder.AddMarkupContent(33, "\n                ");
			__builder.OpenElement(34, "div");
			__builder.AddAttribute(35, "class", "ralnelia-lic-hint");
			__builder.AddMarkupContent(36, "激活码由");
			__builder.AddContent(37, AgentDisplay);
			__builder.AddMarkupContent(38, "发放; 可直接粘贴完整激活码, 不区分大小写。激活成功即延长授权、立即恢复使用。");
			__builder.CloseElement();
			if (!string.IsNullOrEmpty(ErrorText))
			{
				__builder.OpenElement(39, "div");
				__builder.AddAttribute(40, "class", "ralnelia-lic-error");
				__builder.AddContent(41, ErrorText);
				__builder.CloseElement();
			}
			__builder.CloseElement();
			__builder.AddMarkupContent(42, "\n\n            ");

			__builder.OpenElement(43, "div");
			__builder.AddAttribute(44, "class", "ralnelia-lic-actions");
			__builder.OpenElement(45, "button");
			__builder.AddAttribute(46, "type", "button");
			__builder.AddAttribute(47, "class", "ralnelia-lic-btn ralnelia-lic-btn-ghost ralnelia-lic-btn-left");
			__builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSyncClick));
			__builder.AddAttribute(49, "disabled", Busy);
			__builder.AddAttribute(50, "title", "已在别处激活/续费过？从云端同步最新授权");
			__builder.AddContent(51, Syncing ? "同步中..." : "同步授权");
			__builder.CloseElement();
			__builder.AddMarkupContent(52, "\n                ");
			__builder.OpenElement(53, "button");
			__builder.AddAttribute(54, "type", "button");
			__builder.AddAttribute(55, "class", "ralnelia-lic-btn ralnelia-lic-btn-ghost");
			__builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
			__builder.AddAttribute(57, "disabled", Busy);
			__builder.AddMarkupContent(58, "取消");
			__builder.CloseElement();
			__builder.AddMarkupContent(59, "\n                ");
			__builder.OpenElement(60, "button");
			__builder.AddAttribute(61, "type", "button");
			__builder.AddAttribute(62, "class", "ralnelia-lic-btn ralnelia-lic-btn-primary");
			__builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnActivateClick));
			__builder.AddAttribute(64, "disabled", Busy || !IsCodeComplete);
			__builder.AddContent(65, Submitting ? "激活中..." : "立即激活");
			__builder.CloseElement();
			__builder.CloseElement();

			__builder.CloseElement();
			__builder.CloseElement();
		}
		// The styles are emitted outside the Visible check, so they stay in the DOM even while the
		// dialog is hidden.
		__builder.AddMarkupContent(66, "<style>\n    .ralnelia-lic-overlay {\n        position: fixed; inset: 0;\n        background: rgba(15, 23, 42, 0.45);\n        display: flex; align-items: center; justify-content: center;\n        z-index: 9200; /* 高于 POS 弹窗层(9100)/消息悬浮层(9000); 错误就地展示, 不与 AntD 弹窗叠放 */\n    }\n    .ralnelia-lic-dialog {\n        width: 460px;\n        /* POS 有整页 CSS zoom, vw 必须除以 --pos-zoom 抵消(管理端无该变量, 回退 1) */\n        max-width: calc(92vw / var(--pos-zoom, 1));\n        background: #fff; border-radius: 12px; overflow: hidden;\n        box-shadow: 0 12px 40px rgba(0, 0, 0, 0.22);\n    }\n    .ralnelia-lic-header {\n        display: flex; align-items: center; gap: 10px;\n        padding: 16px 20px 12px; color: #1f2937;\n    }\n    .ralnelia-lic-title { flex: 1; font-size: 16px; font-weight: 600; }\n    .ralnelia-lic-close {\n        background: none; border: none; cursor: pointer;\n        font-size: 22px; line-height: 1; color: #9ca3af; padding: 0 2px;\n    }\n    .ralnelia-lic-close:hover { color: #4b5563; }\n    .ralnelia-lic-status { padding: 10px 20px; font-size: 13px; line-height: 1.6; }\n    .ralnelia-lic-status-danger { background: #fff1f0; color: #a8071a; }\n    .ralnelia-lic-status-warn   { background: #fffbe6; color: #ad6800; }\n    .ralnelia-lic-status-info   { background: #e6f4ff; color: #0958d9; }\n    .ralnelia-lic-status-ok     { background: #f6ffed; color: #237804; }\n    .ralnelia-lic-body { padding: 18px 20px 4px; }\n    .ralnelia-lic-label { display: block; font-size: 13px; color: #4b5563; margin-bottom: 6px; font-weight: 500; }\n    .ralnelia-lic-hint { margin-top: 8px; font-size: 12px; color: #8c8c8c; line-height: 1.6; }\n    .ralnelia-lic-error {\n        margin-top: 12px; padding: 8px 12px; font-size: 13px; line-height: 1.6;\n        background: #fff1f0; border: 1px solid #ffa39e; border-radius: 6px;\n        color: #a8071a; word-break: break-all; white-space: pre-wrap;\n    }\n    .ralnelia-lic-actions {\n        display: flex; align-items: center; gap: 10px;\n        padding: 16px 20px 18px;\n    }\n    .ralnelia-lic-btn-left { margin-right: auto; }\n    .ralnelia-lic-btn {\n        padding: 8px 18px; font-size: 14px; border-radius: 8px; cursor: pointer;\n        transition: all 0.15s ease;\n    }\n    .ralnelia-lic-btn:disabled { opacity: 0.5; cursor: not-allowed; }\n    .ralnelia-lic-btn-ghost { background: #fff; border: 1px solid #d0d4dc; color: #374151; }\n    .ralnelia-lic-btn-ghost:hover:not(:disabled) { border-color: #1677ff; color: #1677ff; }\n    .ralnelia-lic-btn-primary { background: #1677ff; border: 1px solid #1677ff; color: #fff; font-weight: 500; }\n    .ralnelia-lic-btn-primary:hover:not(:disabled) { background: #3c89ff; border-color: #3c89ff; }\n</style>");
	}

	/// <summary>
	/// State is reset before loading so that a reopened dialog shows no stale code or error.
	/// Visible is set only after LoadContext finishes on the thread pool, so the first drawn frame
	/// already carries the right status text.
	/// </summary>
	public async Task OpenAsync()
	{
		vActivationCode = string.Empty;
		ErrorText = string.Empty;
		Submitting = false;
		Syncing = false;
		await Task.Run(LoadContext);
		Visible = true;
		PendingFocus = true;
		StateHasChanged();
	}

	/// <summary>
	/// Focus has to wait until after a render because the input must exist in the DOM. PendingFocus
	/// is cleared before the await so later renders do not steal focus again.
	/// </summary>
	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		if (PendingFocus && Visible && UcCodeInput != null)
		{
			PendingFocus = false;
			await UcCodeInput.FocusFirstEmptyAsync();
		}
	}

	/// <summary>
	/// Errors are swallowed here on purpose. If the info read fails, CurrentInfo becomes null,
	/// HasLicense turns false and the "no license" status is shown. If validation fails, the days
	/// stay 0 and the trial flag stays false.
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
		IsTrialLicense = false;
		LicenseDaysRemaining = 0;
		try
		{
			LicenseValidationResult licenseValidationResult = Verifier.ValidateOnce();
			LicenseDaysRemaining = licenseValidationResult.DaysRemaining;
			// A trial is recognised only when the claims' activation code exactly matches the
			// "__TRIAL__" marker under ordinal comparison.
			IsTrialLicense = licenseValidationResult.Claims != null && string.Equals(licenseValidationResult.Claims.ActivationCode, "__TRIAL__", StringComparison.Ordinal);
		}
		catch
		{
		}
		BuildStatusText();
	}

	/// <summary>
	/// The branches are checked in order: expired, then trial, then valid, then no license. For
	/// example, a trial at -2 days shows danger with the trial-ended text, a trial at 5 days shows
	/// info, a paid license at 30 days shows warn, and at 31 days it shows ok.
	/// </summary>
	private void BuildStatusText()
	{
		if (HasLicense && LicenseDaysRemaining < 0)
		{
			StatusTone = "danger";
			string text = ((!IsTrialLicense) ? "软件授权已到期" : "免费试用已结束");
			StatusText = $"{text}: 授权截止 {CurrentInfo.LicenseEndDate:yyyy-MM-dd}, 系统已进入只读模式 (仅可查看, 不能保存)。激活后立即恢复使用。";
		}
		else if (HasLicense && IsTrialLicense)
		{
			StatusTone = "info";
			StatusText = $"免费试用中 (剩余 {Math.Max(0, LicenseDaysRemaining)} 天, 到期日 {CurrentInfo.LicenseEndDate:yyyy-MM-dd})。输入激活码可延长软件授权。";
		}
		else if (HasLicense)
		{
			// The 30-day threshold is inclusive. A license whose validation threw reaches this
			// branch with 0 days and therefore shows warn.
			StatusTone = ((LicenseDaysRemaining <= 30) ? "warn" : "ok");
			string text2 = ((LicenseDaysRemaining <= 30) ? "剩余时间不足 30 天, 请及时续费。" : string.Empty);
			StatusText = $"授权有效 (剩余 {Math.Max(0, LicenseDaysRemaining)} 天, 截止 {CurrentInfo.LicenseEndDate:yyyy-MM-dd})。{text2}";
		}
		else
		{
			StatusTone = "warn";
			StatusText = "暂无软件授权: 已注册企业请确认电脑联网后点击「同步授权」自动取回; 或直接输入激活码延长授权。";
		}
	}

	private async Task OnActivateClick()
	{
		// This guard also covers Enter key presses, which bypass the button's disabled state.
		if (Busy || !IsCodeComplete)
		{
			return;
		}
		ErrorText = string.Empty;
		Submitting = true;
		// Rendering before the await disables the controls and shows the in-progress caption while
		// the network call runs.
		StateHasChanged();
		try
		{
			Models.Dtos.License.ActivateResultDto activateResultDto = await ActivationService.ActivateAsync(vActivationCode);
			Submitting = false;
			Visible = false;
			// The dialog is hidden and re-rendered before the messages and the callback run, so a
			// slow agent notice or parent handler does not leave the modal on screen.
			StateHasChanged();
			Message.Success($"激活成功！授权截止日: {activateResultDto.ExpiresAt.ToLocalTime():yyyy-MM-dd}");
			if (!string.IsNullOrWhiteSpace(activateResultDto.AgentNotice))
			{
				// The agent notice is awaited, so OnActivated fires only after that message call
				// completes.
				await Message.Info(activateResultDto.AgentNotice);
			}
			if (OnActivated.HasDelegate)
			{
				await OnActivated.InvokeAsync();
			}
		}
		catch (Exception ex)
		{
			Submitting = false;
			// On any exception the dialog stays open with the entered code intact, so the user can
			// retry, and the exception text is shown inline.
			ErrorText = "激活失败: " + ex.Message;
			StateHasChanged();
		}
	}

	private async Task OnSyncClick()
	{
		if (Busy)
		{
			return;
		}
		ErrorText = string.Empty;
		Syncing = true;
		StateHasChanged();
		try
		{
			// A false result means nothing was retrieved. This is handled separately from an
			// exception, with its own guidance text.
			if (await ActivationService.SyncAndRefreshAsync())
			{
				Syncing = false;
				Visible = false;
				StateHasChanged();
				Message.Success("授权同步成功");
				if (OnActivated.HasDelegate)
				{
					await OnActivated.InvokeAsync();
				}
			}
			else
			{
				Syncing = false;
				ErrorText = "未能同步到授权: 请确认已完成企业注册、电脑已联网; 若刚完成注册/续费请稍后重试。";
				StateHasChanged();
			}
		}
		catch (Exception ex)
		{
			Syncing = false;
			ErrorText = "授权同步失败: " + ex.Message;
			StateHasChanged();
		}
	}

	private void OnCloseClick()
	{
		// Closing is refused while an action is running. The event callback re-renders the
		// component afterwards, so no explicit StateHasChanged is needed.
		if (!Busy)
		{
			Visible = false;
		}
	}

	private void OnKeyDown(KeyboardEventArgs e)
	{
		// Only the Escape key acts here. Every other key is ignored.
		if (e.Key == "Escape")
		{
			OnCloseClick();
		}
	}
}
