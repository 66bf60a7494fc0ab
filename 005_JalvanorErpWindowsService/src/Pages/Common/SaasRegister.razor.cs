/*
 * Runs an anonymous self-service merchant sign-up page that moves through form, code entry,
 * background provisioning and a success or failure screen, all chosen by `Phase`. `OnStartClick`
 * asks `MerchantProvisioningService` to create a merchant and send a code, then stores the
 * returned id in `MerchantId` and a browser cookie through JS. `OnCompleteClick` checks the code
 * and starts `StartPolling`, which reads the registry row every two seconds and maps its `Status`
 * onto `Phase` on the render thread. On first render, `OnAfterRenderAsync` reads the cookie back,
 * so a reload resumes the same merchant. `Dispose` cancels any running poll.
 */
namespace Jalvanor.Erp.Windows.Service.Pages.Common;

using System;
using System.Threading;
using System.Threading.Tasks;
using Jalvanor.Erp.Dals.Saas;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services.Saas;
using Jalvanor.Erp.Windows.Service.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.JSInterop;

/// <summary>
/// SaaS 多商户自助开通注册页面（/saas/register）。
/// 输入店铺名 + 手机号并校验短信验证码后，建库在后台执行，前端持续轮询进度。
/// 商户编号会绑定到本浏览器（Cookie），页面断线/刷新后重进也能继续看到开通进度。
/// 非多商户模式下仅提示未开放自助注册。
/// </summary>
[AllowAnonymous]
[Layout(typeof(LoginLayout))]
[Route("/saas/register")]
public class SaasRegister : ComponentBase, IDisposable
{
    /// <summary>开通向导阶段：表单 → 正在获取验证码 → 录入验证码 → 开库中 → 成功/失败</summary>
    private enum RegPhase { Form, Sending, VerifyCode, Provisioning, Ready, Failed }

    /// <summary>
    /// Set once in `OnInitialized`; when false the card shows only the closed notice, whatever
    /// `Phase` holds.
    /// </summary>
    private bool IsSaasOpen;
    /// <summary>
    /// Picks which step `BuildRenderTree` draws; `Sending` reuses the form step with its button
    /// disabled.
    /// </summary>
    private RegPhase Phase = RegPhase.Form;

    /// <summary>
    /// Written on every keystroke by the binder in `BuildInput`; `vShopName` is trimmed only when
    /// copied into `RegisteredShopName`.
    /// </summary>
    private string vShopName   = string.Empty;
    private string vMobile     = string.Empty;
    private string vVerifyCode = string.Empty;

    /// <summary>
    /// Drawn by `BuildFormError` in the form and code steps, and hidden when empty; `OnResendClick`
    /// also puts its success message here.
    /// </summary>
    private string FormError = string.Empty;

    /// <summary>
    /// Comes from `StartRegistrationAsync` or from the cookie-restored row, and keys resend,
    /// completion, polling and every cookie write; `OnRetryClick` clears it.
    /// </summary>
    private string  MerchantId = string.Empty;
    private string  RegisteredShopName = string.Empty;
    /// <summary>
    /// Reset to the queued text each time provisioning starts, then replaced by the polling loop.
    /// </summary>
    private string  StatusText = "排队中...";
    private string  FailReason = string.Empty;
    private string  CopyBtnText = "复制商户编号";
    /// <summary>
    /// Blocks a second resend while one is in flight and disables that button.
    /// </summary>
    private bool    IsResending;
    /// <summary>
    /// Goes up by 2 per poll round; the loop gives up at 600, so about 300 rounds or ten minutes,
    /// then shows the timeout failure.
    /// </summary>
    private int     ElapsedSeconds;
    /// <summary>
    /// Passed to `StartRegistrationAsync`; empty when there is no `HttpContext` or reading it
    /// throws.
    /// </summary>
    private string  ClientIp = string.Empty;

    /// <summary>
    /// Holds the one live poll loop: `StartPolling` cancels any previous source before making a new
    /// one, and `Dispose` cancels the last.
    /// </summary>
    private CancellationTokenSource? PollCts;

    [Inject] private IHttpContextAccessor  HttpContextAccessor { get; set; } = default!;
    [Inject] private NavigationManager     Navigation          { get; set; } = default!;
    [Inject] private IJSRuntime            JS                  { get; set; } = default!;
    [Inject] private IServiceProvider      ServiceProvider     { get; set; } = default!;

    /// <summary>
    /// Brand header drawn at the top of the card in every phase.
    /// </summary>
    private const string BrandMarkup =
        "<div class=\"saas-reg-brand\"><img src=\"images/logo.png\" alt=\"企旺星\">" +
        "<div><h1>开通专属体验商户</h1>" +
        "<p>拥有一套独立的企旺星账套，含 30 天免费试用，数据与其他访客完全隔离</p></div></div>";

    private const string BackToLoginMarkup =
        "<a class=\"saas-reg-btn saas-reg-btn-plain\" href=\"/login\">返回登录</a>";

    /// <summary>
    /// Appended after the card on every render, so the step classes always have their styles.
    /// </summary>
    private const string StyleSheet = @"<style>
    .saas-reg-page { min-height: 100vh; display: flex; align-items: center; justify-content: center; background: linear-gradient(135deg, #1e3a8a, #2563eb 60%, #3b82f6); padding: 24px; }
    .saas-reg-card { width: 460px; max-width: 94vw; background: #fff; border-radius: 18px; box-shadow: 0 24px 70px rgba(0,0,0,.35); padding: 30px 32px 26px; }
    .saas-reg-brand { display: flex; gap: 14px; align-items: center; margin-bottom: 22px; }
    .saas-reg-brand img { width: 44px; height: 44px; border-radius: 10px; }
    .saas-reg-brand h1 { margin: 0; font-size: 20px; color: #1f2937; }
    .saas-reg-brand p { margin: 2px 0 0; font-size: 12.5px; color: #6b7280; }
    .saas-reg-form { display: flex; flex-direction: column; gap: 8px; }
    .saas-reg-form label { font-size: 13px; color: #374151; margin-top: 6px; }
    .saas-reg-form input { border: 1.5px solid #e5e7eb; border-radius: 10px; padding: 10px 12px; font-size: 14px; outline: none; }
    .saas-reg-form input:focus { border-color: #2563eb; }
    .saas-reg-btn { display: block; width: 100%; text-align: center; margin-top: 12px; padding: 11px 0; border: none; border-radius: 10px; background: linear-gradient(135deg, #3b82f6, #2563eb); color: #fff; font-size: 15px; font-weight: 600; cursor: pointer; text-decoration: none; box-sizing: border-box; }
    .saas-reg-btn:disabled { opacity: .6; cursor: not-allowed; }
    .saas-reg-btn-plain { background: #fff; color: #374151; border: 1px solid #e5e7eb; font-weight: 500; }
    .saas-reg-tip { margin-top: 14px; font-size: 12px; color: #6b7280; line-height: 1.6; background: #f8fafc; border-radius: 8px; padding: 8px 10px; }
    .saas-reg-error { color: #dc2626; font-size: 13px; }
    .saas-reg-block { text-align: center; padding: 18px 0 6px; }
    .saas-reg-warn { color: #b45309; }
    .saas-reg-status { font-size: 17px; font-weight: 600; color: #1f2937; margin-top: 10px; }
    .saas-reg-sub { font-size: 13px; color: #6b7280; margin-top: 6px; line-height: 1.6; word-break: break-all; }
    .saas-reg-spinner { width: 34px; height: 34px; margin: 4px auto 0; border: 3px solid #dbeafe; border-top-color: #2563eb; border-radius: 50%; animation: saasspin 1s linear infinite; }
    @keyframes saasspin { to { transform: rotate(360deg); } }
    .saas-reg-ok { width: 46px; height: 46px; margin: 0 auto; border-radius: 50%; background: #10b981; color: #fff; font-size: 26px; line-height: 46px; }
    .saas-reg-code-label { font-size: 12.5px; color: #6b7280; margin-top: 14px; }
    .saas-reg-code { font-family: Consolas, monospace; font-size: 15px; letter-spacing: 1px; color: #1d4ed8; background: #eff6ff; border: 1px dashed #93c5fd; border-radius: 8px; padding: 8px 10px; margin: 6px 0 10px; word-break: break-all; user-select: all; }
</style>";

    /// <summary>
    /// Each step builder runs inside its own region, so it can number its frames from 0 without
    /// clashing with the sequence numbers used here.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "saas-reg-page");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "saas-reg-card");
        builder.AddMarkupContent(4, BrandMarkup);

        // The closed check comes first, so a stale `Phase` can't show a step when multi-merchant
        // mode is off.
        if (!IsSaasOpen)
        {
            builder.AddMarkupContent(5, "<div class=\"saas-reg-block saas-reg-warn\">当前部署未开放在线自助注册。</div>");
            builder.AddMarkupContent(6, BackToLoginMarkup);
        }
        else if (Phase == RegPhase.Form || Phase == RegPhase.Sending)
        {
            builder.OpenRegion(7);
            BuildFormStep(builder);
            builder.CloseRegion();
        }
        else if (Phase == RegPhase.VerifyCode)
        {
            builder.OpenRegion(8);
            BuildVerifyStep(builder);
            builder.CloseRegion();
        }
        else if (Phase == RegPhase.Provisioning)
        {
            builder.OpenRegion(9);
            BuildProvisioningStep(builder);
            builder.CloseRegion();
        }
        else if (Phase == RegPhase.Ready)
        {
            builder.OpenRegion(10);
            BuildReadyStep(builder);
            builder.CloseRegion();
        }
        else
        {
            builder.OpenRegion(11);
            BuildFailedStep(builder);
            builder.CloseRegion();
        }

        // Closes the card, then the page div; the stylesheet sits outside both.
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(12, StyleSheet);
    }

    /// <summary>
    /// Puts `text` straight into label markup with a red asterisk; each call here passes a fixed
    /// string.
    /// </summary>
    private static string RequiredLabel(string text) =>
        "<label>" + text + " <span style=\"color:#dc2626;\">*</span></label>";

    /// <summary>
    /// Serves both `Form` and `Sending`; Enter in either input runs `OnStartClick` like the button
    /// does.
    /// </summary>
    private void BuildFormStep(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "saas-reg-form");
        builder.AddMarkupContent(2, RequiredLabel("店铺名称"));
        builder.OpenRegion(3);
        BuildInput(builder, "40", null, "如：康民大药房（2~40 个字符）", vShopName, v => vShopName = v, OnFormKeyDown);
        builder.CloseRegion();
        builder.AddMarkupContent(4, RequiredLabel("管理人手机号"));
        builder.OpenRegion(5);
        // `maxlength` 11 and numeric `inputmode` only shape browser input; `MaskMobile` masks only
        // when exactly 11 characters remain.
        BuildInput(builder, "11", "numeric", "接收开通验证码，也是日后找回商户的凭据", vMobile, v => vMobile = v, OnFormKeyDown);
        builder.CloseRegion();
        builder.OpenRegion(6);
        BuildFormError(builder);
        builder.CloseRegion();
        builder.OpenElement(7, "button");
        builder.AddAttribute(8, "class", "saas-reg-btn");
        // Disabled while a code is being sent; `OnStartClick` keeps its own guard too, since Enter
        // bypasses the button.
        builder.AddAttribute(9, "disabled", Phase == RegPhase.Sending);
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnStartClick));
        builder.AddContent(11, Phase == RegPhase.Sending ? "正在发送验证码..." : "获取验证码并开通");
        builder.CloseElement();
        builder.AddMarkupContent(12, BackToLoginMarkup);
        builder.AddMarkupContent(13,
            "<div class=\"saas-reg-tip\">开通后自动建立<strong>独立数据库</strong>，初始账号 <strong>admin</strong> / <strong>123456</strong>。 " +
            "体验数据请勿录入真实经营信息。</div>");
        builder.CloseElement();
    }

    /// <summary>
    /// Shows the masked number, the code input, complete and resend buttons, and the merchant id,
    /// which is already bound to the browser at this point.
    /// </summary>
    private void BuildVerifyStep(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "saas-reg-form");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "saas-reg-sub");
        builder.AddAttribute(4, "style", "text-align:left;margin:0 0 4px;");
        builder.AddContent(5, "验证码已发送至 ");
        builder.OpenElement(6, "strong");
        builder.AddContent(7, MaskMobile(vMobile));
        builder.CloseElement();
        builder.AddContent(8, "，请查收短信");
        builder.CloseElement();
        builder.AddMarkupContent(9, RequiredLabel("短信验证码"));
        builder.OpenRegion(10);
        // Enter here calls `OnCompleteClick`, the same as the complete button.
        BuildInput(builder, "10", "numeric", "请输入收到的验证码", vVerifyCode, v => vVerifyCode = v, OnVerifyKeyDown);
        builder.CloseRegion();
        builder.OpenRegion(11);
        BuildFormError(builder);
        builder.CloseRegion();
        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "class", "saas-reg-btn");
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCompleteClick));
        builder.AddContent(15, "完成开通");
        builder.CloseElement();
        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "class", "saas-reg-btn saas-reg-btn-plain");
        builder.AddAttribute(18, "disabled", IsResending);
        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResendClick));
        builder.AddContent(20, IsResending ? "发送中..." : "没收到？重新发送验证码");
        builder.CloseElement();
        builder.OpenRegion(21);
        BuildMerchantCode(builder, "商户编号（已绑定本浏览器，请一并保存）：");
        builder.CloseRegion();
        builder.CloseElement();
    }

    /// <summary>
    /// `StatusText` and `ElapsedSeconds` change each poll round, and the loop's `StateHasChanged`
    /// redraws them.
    /// </summary>
    private void BuildProvisioningStep(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "saas-reg-block");
        builder.AddMarkupContent(2, "<div class=\"saas-reg-spinner\"></div>");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "saas-reg-status");
        builder.AddContent(5, StatusText);
        builder.CloseElement();
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "saas-reg-sub");
        builder.AddContent(8, "正在建库并初始化全套表结构/基础数据，一般 1~2 分钟（已等待 ");
        builder.AddContent(9, ElapsedSeconds);
        builder.AddContent(10, " 秒）");
        builder.CloseElement();
        builder.OpenRegion(11);
        BuildMerchantCode(builder, "商户编号已绑定到本浏览器，页面断线/刷新都不会丢：");
        builder.CloseRegion();
        builder.CloseElement();
    }

    /// <summary>
    /// Success screen with copy, go-to-login and register-again actions; the shop name comes from
    /// `RegisteredShopName`, set at start or restore.
    /// </summary>
    private void BuildReadyStep(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "saas-reg-block");
        builder.AddMarkupContent(2, "<div class=\"saas-reg-ok\">✓</div>");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "saas-reg-status");
        builder.AddContent(5, "「");
        builder.AddContent(6, RegisteredShopName);
        builder.AddContent(7, "」开通成功！");
        builder.CloseElement();
        builder.AddMarkupContent(8, "<div class=\"saas-reg-sub\">已获得 30 天免费试用，到期可在企旺星续期。</div>");
        builder.OpenRegion(9);
        BuildMerchantCode(builder, "您的商户编号（换设备找回专属商户时需要，请妥善保存）：");
        builder.CloseRegion();
        builder.OpenElement(10, "button");
        builder.AddAttribute(11, "class", "saas-reg-btn saas-reg-btn-plain");
        builder.AddAttribute(12, "style", "margin-bottom:8px;");
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCopyMerchantIdClick));
        builder.AddContent(14, CopyBtnText);
        builder.CloseElement();
        builder.OpenElement(15, "button");
        builder.AddAttribute(16, "class", "saas-reg-btn");
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnGoLoginClick));
        builder.AddContent(18, "进入我的商户（admin / 123456）");
        builder.CloseElement();
        builder.OpenElement(19, "a");
        builder.AddAttribute(20, "style", "display:block;margin-top:10px;font-size:12.5px;color:#6b7280;cursor:pointer;");
        // Only resets in-memory state; the cookie still holds the old id, so a reload before a new
        // registration brings that merchant back.
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRetryClick));
        builder.AddContent(22, "再注册一个新商户");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The retry button and back link sit after the warn block, so they don't take its centred
    /// warning style.
    /// </summary>
    private void BuildFailedStep(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "saas-reg-block saas-reg-warn");
        builder.AddMarkupContent(2, "<div class=\"saas-reg-status\">开通失败</div>");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "saas-reg-sub");
        builder.AddContent(5, FailReason);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "class", "saas-reg-btn");
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRetryClick));
        builder.AddContent(9, "重新填写");
        builder.CloseElement();
        builder.AddMarkupContent(10, BackToLoginMarkup);
    }

    private void BuildInput(RenderTreeBuilder builder, string maxLength, string? inputMode, string placeholder,
        string value, Action<string> setter, Func<KeyboardEventArgs, Task> onKeyDown)
    {
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "maxlength", maxLength);
        // A null `inputMode`, as for the shop name, leaves the attribute out of the rendered
        // element.
        builder.AddAttribute(2, "inputmode", inputMode);
        builder.AddAttribute(3, "placeholder", placeholder);
        builder.AddAttribute(4, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, onKeyDown));
        builder.AddAttribute(5, "value", BindConverter.FormatValue(value));
        builder.AddAttribute(6, "oninput", EventCallback.Factory.CreateBinder(this, setter, value));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
    }

    /// <summary>
    /// Renders nothing when there is no error; callers wrap it in a region so the frames that
    /// follow keep stable numbers.
    /// </summary>
    private void BuildFormError(RenderTreeBuilder builder)
    {
        if (string.IsNullOrEmpty(FormError)) return;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "saas-reg-error");
        builder.AddContent(2, FormError);
        builder.CloseElement();
    }

    /// <summary>
    /// Label plus the merchant id box; the box's `user-select: all` style lets one tap select the
    /// whole id.
    /// </summary>
    private void BuildMerchantCode(RenderTreeBuilder builder, string label)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "saas-reg-code-label");
        builder.AddContent(2, label);
        builder.CloseElement();
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "saas-reg-code");
        builder.AddContent(5, MerchantId);
        builder.CloseElement();
    }

    /// <summary>
    /// 手机号脱敏展示（138****1234），验证码页提示用，避免肩窥且方便用户核对号码。
    /// </summary>
    private static string MaskMobile(string? mobile)
    {
        // Example: "13812345678" gives "138" + "****" + "5678" = "138****5678"; any other trimmed
        // length comes back unmasked.
        var m = (mobile ?? string.Empty).Trim();
        return m.Length == 11 ? m[..3] + "****" + m[7..] : m;
    }

    /// <summary>从 IServiceProvider 取开通服务；服务未注册时返回 null，调用方统一判空提示「注册服务未开放」。</summary>
    private MerchantProvisioningService? Provisioning =>
        ServiceProvider.GetService(typeof(MerchantProvisioningService)) as MerchantProvisioningService;

    /// <summary>
    /// Resolved on every access; null makes polling exit at once and cookie restore do nothing.
    /// </summary>
    private SaasMerchantRegistryDal? RegistryDal =>
        ServiceProvider.GetService(typeof(SaasMerchantRegistryDal)) as SaasMerchantRegistryDal;

    /// <summary>
    /// Reads the mode and the client IP once per component instance.
    /// </summary>
    protected override void OnInitialized()
    {
        IsSaasOpen = SaasModeDetector.IsMultiMerchant();
        try
        {
            var ctx = HttpContextAccessor?.HttpContext;
            if (ctx is not null)
            {
                // 经反向代理时真实客户端 IP 在 X-Forwarded-For 头里
                var fwd = ctx.Request.Headers["X-Forwarded-For"].ToString();
                // Takes the first comma-separated entry, so "a, b" gives "a"; with no header it
                // falls back to the socket's remote address or empty.
                ClientIp = string.IsNullOrWhiteSpace(fwd)
                    ? ctx.Connection.RemoteIpAddress?.ToString() ?? string.Empty
                    : fwd.Split(',')[0].Trim();
            }
        }
        catch
        {
            // Any failure just leaves the IP empty; registration still goes ahead.
            ClientIp = string.Empty;
        }
    }

    private async Task OnFormKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter") await OnStartClick();
    }

    private async Task OnVerifyKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter") await OnCompleteClick();
    }

    /// <summary>表单提交：走「发送验证码」流程。
    /// 使用独立的「发送中」阶段，进入录入验证码输入框时不闪开通提示。</summary>
    private async Task OnStartClick()
    {
        // Stops a second start, e.g. Enter pressed while the first send is still awaited.
        if (Phase == RegPhase.Sending) return;
        FormError = string.Empty;
        var svc = Provisioning;
        if (svc is null)
        {
            FormError = "注册服务未开放";
            return;
        }

        // Renders before the await so the disabled "sending" button shows during the call.
        Phase = RegPhase.Sending;
        StateHasChanged();
        var (ok, merchantId, err) = await svc.StartRegistrationAsync(vShopName, vMobile, ClientIp);
        if (!ok)
        {
            // The typed shop name and mobile stay, so the user can fix them on the form.
            FormError = err;
            Phase = RegPhase.Form;
            return;
        }

        MerchantId = merchantId;
        // The trimmed copy shown on the success screen.
        RegisteredShopName = vShopName.Trim();
        Phase = RegPhase.VerifyCode;
        // A failed cookie write is ignored; the flow goes on, but a reload won't find this
        // merchant.
        try { await JS.InvokeVoidAsync("saasSetMerchantCookie", MerchantId); } catch { }
    }

    /// <summary>重新发送验证码：商户已建档但验证码未收到/过期时用，复用原商户编号。</summary>
    private async Task OnResendClick()
    {
        if (IsResending) return;
        IsResending = true;
        FormError = string.Empty;
        // Renders before the await so the button changes to "sending" at once.
        StateHasChanged();
        try
        {
            var svc = Provisioning;
            if (svc is not null)
            {
                // Reuses the current `MerchantId`, so no new merchant is created; if the service
                // is missing, nothing happens.
                var (ok, message) = await svc.ResendCodeAsync(MerchantId);
                FormError = ok ? "验证码已重新发送，请查收短信" : message;
            }
        }
        finally
        {
            // Clears the guard even when the call throws; the exception still leaves the handler.
            IsResending = false;
        }
    }

    /// <summary>录入验证码提交：校验通过后才入队启动后台开通。</summary>
    private async Task OnCompleteClick()
    {
        FormError = string.Empty;
        var svc = Provisioning;
        if (svc is null)
        {
            FormError = "注册服务未开放";
            return;
        }

        // Synchronous check of the entered code against the pending merchant; on failure the user
        // stays on the code step.
        var (ok, err) = svc.CompleteRegistration(MerchantId, vVerifyCode);
        if (!ok)
        {
            FormError = err;
            return;
        }

        // Enter provisioning with fresh status text and counter before the loop starts, so stale
        // values from a prior run aren't shown.
        Phase = RegPhase.Provisioning;
        StatusText = "排队中...";
        ElapsedSeconds = 0;
        StartPolling();
        await Task.CompletedTask;
    }

    /// <summary>
    /// Starts a thread-pool loop that polls the registry for `MerchantId` and drives `Phase` from
    /// the row's `Status`.
    /// </summary>
    private void StartPolling()
    {
        PollCts?.Cancel();
        PollCts = new CancellationTokenSource();
        var token = PollCts.Token;
        // State changes inside go through `InvokeAsync` so they run on the component's dispatcher.
        _ = Task.Run(async () =>
        {
            var dal = RegistryDal;
            // With no DAL the loop ends quietly and the spinner stays up.
            if (dal is null) return;

            // Stops on cancellation or once 600 seconds have been counted.
            while (!token.IsCancellationRequested && ElapsedSeconds < 600)
            {
                try
                {
                    // A cancelled token makes this throw `TaskCanceledException`, which ends the
                    // loop without a failure screen.
                    await Task.Delay(2000, token);
                    ElapsedSeconds += 2;

                    var row = dal.GetById(MerchantId);
                    // A missing row reads as status 0 and is shown as queued.
                    var status = row?.Status ?? 0;

                    // Status 2 means done: go to `Ready` and write the cookie again before
                    // rendering.
                    if (status == 2)
                    {
                        await InvokeAsync(async () =>
                        {
                            Phase = RegPhase.Ready;
                            try
                            {
                                await JS.InvokeVoidAsync("saasSetMerchantCookie", MerchantId);
                            }
                            catch { }
                            StateHasChanged();
                        });
                        return;
                    }

                    // 验证码未填对：退回验证码阶段并提示原因
                    if (status == 4)
                    {
                        await InvokeAsync(() =>
                        {
                            Phase = RegPhase.VerifyCode;
                            FormError = string.IsNullOrWhiteSpace(row?.ErrorMessage)
                                ? "开通未完成，请重新获取验证码后重试"
                                : row!.ErrorMessage!;
                            // Clears the rejected code so the user types a fresh one.
                            vVerifyCode = string.Empty;
                            StateHasChanged();
                        });
                        return;
                    }

                    // Status 3 ends in `Failed`, showing the row's message or a default reason.
                    if (status == 3)
                    {
                        await InvokeAsync(() =>
                        {
                            Phase = RegPhase.Failed;
                            FailReason = string.IsNullOrWhiteSpace(row?.ErrorMessage) ? "未知原因" : row!.ErrorMessage!;
                            StateHasChanged();
                        });
                        return;
                    }

                    // Any other status keeps polling; for status 1 the row's `ErrorMessage`, when
                    // present, serves as the progress text.
                    await InvokeAsync(() =>
                    {
                        StatusText = status == 1
                            ? (string.IsNullOrWhiteSpace(row?.ErrorMessage) ? "正在开通专属数据库..." : row!.ErrorMessage!)
                            : "排队中...";
                        StateHasChanged();
                    });
                }
                catch (TaskCanceledException) { return; }
                catch { /* 下一轮继续轮询 */ }
            }

            // Reached only by timeout; a cancelled loop leaves the screen as it is.
            if (!token.IsCancellationRequested)
            {
                await InvokeAsync(() =>
                {
                    Phase = RegPhase.Failed;
                    FailReason = "开通超时，请稍后在登录页用商户编号尝试进入，或重新注册";
                    StateHasChanged();
                });
            }
        }, token);
    }

    /// <summary>
    /// Runs only on first render, in multi-merchant mode, while still on the form, so a cookie
    /// can't override a flow the user has already started.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender || !IsSaasOpen || Phase != RegPhase.Form) return;
        string? cookieMerchantId;
        try
        {
            // If the JS call fails, the page simply stays on the empty form.
            cookieMerchantId = await JS.InvokeAsync<string>("saasGetMerchantCookie");
        }
        catch
        {
            return;
        }
        if (string.IsNullOrWhiteSpace(cookieMerchantId)) return;

        // Ids are looked up trimmed and lower-cased, e.g. " AbC1 " becomes "abc1".
        var row = RegistryDal?.GetById(cookieMerchantId.Trim().ToLowerInvariant());
        if (row is null) return;

        MerchantId = row.MerchantId;
        RegisteredShopName = row.ShopName;
        // Restoring the mobile lets the code step show the masked number again.
        vMobile = row.ContactMobile;
        if (row.Status == 2)
        {
            Phase = RegPhase.Ready;
        }
        else if (row.Status == 3)
        {
            Phase = RegPhase.Failed;
            FailReason = string.IsNullOrWhiteSpace(row.ErrorMessage) ? "未知原因" : row.ErrorMessage!;
        }
        else if (row.Status == 4)
        {
            // 验证码未填对待重输：回到验证码阶段并提示原因
            Phase = RegPhase.VerifyCode;
            if (!string.IsNullOrWhiteSpace(row.ErrorMessage))
                FormError = row.ErrorMessage!;
        }
        else
        {
            // Status 0, 1 or any unknown value resumes polling; `ElapsedSeconds` starts from
            // whatever value it holds, 0 on a fresh page.
            Phase = RegPhase.Provisioning;
            StatusText = row.Status == 1 ? "正在开通专属数据库..." : "排队中...";
            StartPolling();
        }

        // State changed after rendering, so an explicit render is needed to show the restored
        // step.
        StateHasChanged();
    }

    private async Task OnCopyMerchantIdClick()
    {
        try
        {
            // `saasCopyText` reports success as a bool; false and an exception each get their own
            // button text.
            var ok = await JS.InvokeAsync<bool>("saasCopyText", MerchantId);
            CopyBtnText = ok ? "已复制 ✓" : "复制失败，请长按/选中手动复制";
        }
        catch
        {
            CopyBtnText = "复制失败，请手动复制";
        }
    }

    private async Task OnGoLoginClick()
    {
        // Writes the cookie again before leaving, then navigates through `authNavigate`, falling
        // back to a full-reload navigation if that JS call throws.
        try { await JS.InvokeVoidAsync("saasSetMerchantCookie", MerchantId); } catch { }
        try { await JS.InvokeVoidAsync("authNavigate", "/login"); }
        catch { Navigation.NavigateTo("/login", forceLoad: true); }
    }

    /// <summary>
    /// Back to the form for a new merchant; shop name and mobile stay filled in for reuse.
    /// </summary>
    private void OnRetryClick()
    {
        Phase = RegPhase.Form;
        FormError = string.Empty;
        FailReason = string.Empty;
        vVerifyCode = string.Empty;
        MerchantId = string.Empty;
    }

    /// <summary>
    /// Cancels a running poll so it stops touching this component after it is gone.
    /// </summary>
    public void Dispose()
    {
        PollCts?.Cancel();
        PollCts?.Dispose();
    }
}
