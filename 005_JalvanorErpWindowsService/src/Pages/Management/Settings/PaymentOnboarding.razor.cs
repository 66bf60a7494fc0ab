/*
 * Renders a Blazor settings page that takes the store through merchant onboarding with the Huifu
 * payment gateway. Once the store can trade, it also sets up the store's API payment parameters.
 * On first load and on every reload, LoadAllAsync builds the store identity from the registered
 * enterprise record and fetches the onboarding status. It then either provisions the payment
 * config or requests an onboarding URL, which is shown both in an iframe and as a locally
 * generated QR code. Loading, ErrorMessage, Status, QrImageData, PayConfigReady and ProvisionHint
 * are the shared state that the render methods read to pick a branch. Identity is reused once
 * built, and a failed build is retried on the next reload.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Licensing.Crypto;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.AdminService;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.Payment;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using QRCoder;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Settings {
	/// <summary>汇付商户开通办理页</summary>
	[Route("/management/settings/payment/onboard")]
	public class PaymentOnboarding : ComponentBase {
		#region 依赖注入

		[Inject]
		private IJSRuntime JS { get; set; } = null!;

		[Inject]
		private AppMessageService Message { get; set; } = null!;

		[Inject]
		private HuifuPayService PayService { get; set; } = null!;

		[Inject]
		private PayMerchantConfigDal ConfigDal { get; set; } = null!;

		[Inject]
		private SysEntpInfoDal EntpDal { get; set; } = null!;

		[Inject]
		private AdminHuifuOnboardApi OnboardApi { get; set; } = null!;

		#endregion

		#region 页面数据

		/// <summary>开通状态（null = 未拉取或拉取失败）</summary>
		private HuifuOnboardStatusResult? Status;

		/// <summary>
		/// Filled by BuildIdentity whenever Identity stays null; LoadAllAsync copies it into
		/// ErrorMessage, because a null Identity is the only failure signal BuildIdentity gives.
		/// </summary>
		private string IdentityError = string.Empty;

		/// <summary>本店身份信息</summary>
		private HuifuOnboardIdentity? Identity;

		/// <summary>
		/// Starts as true so the first render, which happens before OnInitializedAsync finishes,
		/// shows the spinner rather than an empty body.
		/// </summary>
		private bool Loading = true;

		/// <summary>
		/// When non-empty, BuildPageContent shows the error alert and a retry button instead of any
		/// status content, even if Status is set.
		/// </summary>
		private string ErrorMessage = string.Empty;

		/// <summary>六要素预填手机号</summary>
		private string PrefillPhone = string.Empty;

		/// <summary>服务器生成的办理页二维码（data:image/png;base64）</summary>
		private string QrImageData = string.Empty;

		/// <summary>
		/// Set to true only after TestConnectionAsync succeeds with the saved config; it enables
		/// the two payment test buttons and turns the scan-to-pay tag green.
		/// </summary>
		private bool PayConfigReady;

		/// <summary>
		/// Shown under the status tags; it is set when credentials were saved but the connection
		/// test failed, and cleared once the config is ready.
		/// </summary>
		private string ProvisionHint = string.Empty;

		/// <summary>
		/// Assigned by the component reference capture in BuildRenderTree, so it is only usable
		/// after that component has rendered.
		/// </summary>
		private PaymentTestModal UcPayTestModal = null!;

		/// <summary>汇付侧是否还有未办完的实名认证（任一渠道实名未认证）</summary>
		private bool NeedRealNameAuth => Status?.WxAuthOk == false || Status?.AliAuthOk == false;

		/// <summary>
		/// Maps the review code to a label; any other code, including a null Status, falls to the
		/// default label.
		/// </summary>
		private string CheckStatusText => Status?.CheckStatus switch {
			"Y" => "已通过",
			"N" => "未通过",
			"P" => "审核中",
			_ => "待提交"
		};

		private string CheckStatusColor => Status?.CheckStatus switch {
			"Y" => "green",
			"N" => "red",
			"P" => "blue",
			_ => "default"
		};

		/// <summary>
		/// Maps the agreement code to a label; codes not listed and a null Status fall to the
		/// default label.
		/// </summary>
		private string AgreementText => Status?.AgreementStat switch {
			"5" => "已签署",
			"3" => "待签约",
			"4" => "签约中",
			"7" => "已拒签",
			"8" => "签约失败",
			"6" => "已失效",
			"2" => "创建异常",
			_ => "未开始"
		};

		/// <summary>
		/// Only codes 5, 3, 4, 7 and 8 get a colour; "6", "2" and unknown codes render with the
		/// default colour even though they have their own text.
		/// </summary>
		private string AgreementColor => Status?.AgreementStat switch {
			"5" => "green",
			"3" => "orange",
			"4" => "blue",
			"7" => "red",
			"8" => "red",
			_ => "default"
		};

		#endregion

		#region 页面渲染

		/// <summary>
		/// The test modal is rendered outside the layout, so it exists whichever content branch is
		/// active and its reference is captured on every render.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder) {
			builder.OpenComponent<EditPageLayout>(0);
			builder.AddAttribute(1, "Title", "聚合支付");
			builder.AddAttribute(2, "Subtitle", "向汇付申请本店收款商户号，资料在汇付页面填写提交，审核进度与开通状态在本页查看");
			builder.AddAttribute(3, "ChildContent", new RenderFragment(BuildPageContent));
			builder.CloseComponent();
			builder.OpenComponent<PaymentTestModal>(4);
			builder.AddComponentReferenceCapture(5, value => UcPayTestModal = (PaymentTestModal)value);
			builder.CloseComponent();
		}

		/// <summary>页面主体：加载中 / 出错 / 已开通 / 办理中</summary>
		private void BuildPageContent(RenderTreeBuilder builder) {
			// Branch order matters: loading beats error, and error beats status. If Status is null
			// without an error, or has neither CanTrade nor an OnboardingUrl, the body renders
			// nothing.
			if (Loading) {
				builder.OpenComponent<AntDesign.Spin>(0);
				builder.AddAttribute(1, "Tip", "正在加载开通状态…");
				builder.AddAttribute(2, "Style", "display:block; padding:48px 0;");
				builder.CloseComponent();
				return;
			}
			if (!string.IsNullOrEmpty(ErrorMessage)) {
				builder.OpenElement(10, "div");
				builder.AddAttribute(11, "style", "display:flex; flex-direction:column; align-items:center; gap:16px; padding:88px 0;");
				builder.OpenComponent<AntDesign.Alert>(12);
				builder.AddAttribute(13, "Type", "error");
				builder.AddAttribute(14, "Message", ErrorMessage);
				builder.AddAttribute(15, "ShowIcon", true);
				builder.CloseComponent();
				builder.OpenComponent<AntDesign.Button>(16);
				builder.AddAttribute(17, "Type", "primary");
				builder.AddAttribute(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnReloadClick));
				builder.AddAttribute(19, "ChildContent", Text("重新拉取"));
				builder.CloseComponent();
				builder.CloseElement();
				return;
			}
			// CanTrade takes priority, so a store that can trade never sees the full-page
			// onboarding panel; it may still see the embedded real-name panel inside
			// BuildTradeContent.
			if (Status != null && Status.CanTrade) {
				BuildTradeContent(builder, Status);
				return;
			}
			if (Status != null && !string.IsNullOrEmpty(Status.OnboardingUrl)) {
				// An offset of 200 gives the iframe a height of calc(100vh - 200px), with a 560px
				// minimum.
				RenderOnboardingPanel(builder, 20, "display:flex; flex-wrap:wrap; gap:40px; justify-content:center; align-items:flex-start;", 200);
			}
		}

		/// <summary>已开通：状态、实名认证引导与收款测试</summary>
		private void BuildTradeContent(RenderTreeBuilder builder, HuifuOnboardStatusResult status) {
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "sp-section");
			builder.AddMarkupContent(2, "<div class=\"sp-section-title\">开通状态</div>");
			builder.OpenElement(3, "div");
			builder.AddAttribute(4, "class", "sp-section-body");
			builder.OpenElement(5, "div");
			builder.AddAttribute(6, "style", "padding:16px; display:flex; flex-direction:column; gap:14px;");
			builder.AddMarkupContent(7, "<div style=\"font-size:16px; font-weight:600; color:#389e0d;\">线上收款已开通，可以开始收款</div>");
			// A non-empty SyncMessage is shown as a warning while the rest of the status still
			// renders.
			if (!string.IsNullOrEmpty(status.SyncMessage)) {
				builder.OpenComponent<AntDesign.Alert>(8);
				builder.AddAttribute(9, "Type", "warning");
				builder.AddAttribute(10, "Message", "状态同步失败：" + status.SyncMessage);
				builder.AddAttribute(11, "ShowIcon", true);
				builder.CloseComponent();
			}
			builder.OpenElement(12, "div");
			builder.AddAttribute(13, "style", "display:flex; gap:8px; align-items:center; flex-wrap:wrap;");
			builder.AddMarkupContent(14, "<span style=\"color:#8c8c8c;\">本店商户号</span>");
			builder.OpenElement(15, "span");
			builder.AddAttribute(16, "style", "font-family:monospace; font-size:15px;");
			builder.AddContent(17, status.HuifuId);
			builder.CloseElement();
			builder.OpenComponent<AntDesign.Button>(18);
			builder.AddAttribute(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCopyHuifuIdClick));
			builder.AddAttribute(20, "ChildContent", Text("复制"));
			builder.CloseComponent();
			builder.CloseElement();

			builder.OpenElement(21, "div");
			builder.AddAttribute(22, "style", "display:flex; gap:24px; flex-wrap:wrap; align-items:center;");
			RenderTag(builder, 23, "资料审核：", CheckStatusColor, CheckStatusText);
			RenderTag(builder, 24, "电子协议：", AgreementColor, AgreementText);
			RenderTag(builder, 25, "微信收款：", status.WxEnabled ? "green" : "default", status.WxEnabled ? "已开通" : "未开通");
			RenderTag(builder, 26, "支付宝收款：", status.AliEnabled ? "green" : "default", status.AliEnabled ? "已开通" : "未开通");
			// Real-name tags appear only when the status carries a value; null means unknown and
			// is left out, just as NeedRealNameAuth counts only an explicit false.
			if (status.WxAuthOk.HasValue) {
				RenderTag(builder, 27, "微信实名：", status.WxAuthOk.Value ? "green" : "red", status.WxAuthOk.Value ? "已认证" : "未认证");
			}
			if (status.AliAuthOk.HasValue) {
				RenderTag(builder, 28, "支付宝实名：", status.AliAuthOk.Value ? "green" : "red", status.AliAuthOk.Value ? "已认证" : "未认证");
			}
			RenderTag(builder, 29, "扫码收款：", PayConfigReady ? "green" : "orange", PayConfigReady ? "已启用" : "未启用");
			builder.CloseElement();

			if (!string.IsNullOrEmpty(ProvisionHint)) {
				builder.OpenElement(30, "div");
				builder.AddAttribute(31, "style", "color:#d46b08; font-size:13px;");
				builder.AddContent(32, ProvisionHint);
				builder.CloseElement();
			}
			if (status.LastSyncTime.HasValue) {
				builder.OpenElement(33, "div");
				builder.AddAttribute(34, "style", "color:#8c8c8c; font-size:12px;");
				builder.AddContent(35, "最近同步：");
				builder.AddContent(36, status.LastSyncTime.Value.ToString("yyyy-MM-dd HH:mm:ss"));
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			//实名认证未完成时，内嵌办理页面引导完成
			if (NeedRealNameAuth && !string.IsNullOrEmpty(status.OnboardingUrl)) {
				builder.OpenElement(40, "div");
				builder.AddAttribute(41, "class", "sp-section");
				builder.AddAttribute(42, "style", "margin-top:16px;");
				builder.AddMarkupContent(43, "<div class=\"sp-section-title\">完成实名认证</div>");
				builder.OpenElement(44, "div");
				builder.AddAttribute(45, "class", "sp-section-body");
				builder.AddMarkupContent(46, "<div style=\"padding:12px 16px; color:#d46b08;\">实名认证未完成，对应渠道的收款会受限，请在下方办理页面完成认证</div>");
				// The larger offset of 320 shrinks the iframe because this panel sits below the
				// status section; for example, it becomes calc(100vh - 320px).
				RenderOnboardingPanel(builder, 47, "display:flex; flex-wrap:wrap; gap:40px; justify-content:center; align-items:flex-start; padding:0 16px 20px;", 320);
				builder.CloseElement();
				builder.CloseElement();
			}

			builder.OpenElement(50, "div");
			builder.AddAttribute(51, "class", "sp-section");
			builder.AddAttribute(52, "style", "margin-top:16px;");
			builder.AddMarkupContent(53, "<div class=\"sp-section-title\">收款测试</div>");
			builder.OpenElement(54, "div");
			builder.AddAttribute(55, "class", "sp-section-body");
			builder.OpenElement(56, "div");
			builder.AddAttribute(57, "style", "padding:16px; display:flex; gap:12px; align-items:center;");
			builder.OpenComponent<AntDesign.Button>(58);
			builder.AddAttribute(59, "Type", "primary");
			// Both test buttons stay disabled until ProvisionPayConfigAsync has confirmed a
			// working config.
			builder.AddAttribute(60, "Disabled", !PayConfigReady);
			builder.AddAttribute(61, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPayTestClick("wechat")));
			builder.AddAttribute(62, "ChildContent", Text("微信收款测试"));
			builder.CloseComponent();
			builder.OpenComponent<AntDesign.Button>(63);
			builder.AddAttribute(64, "Type", "primary");
			builder.AddAttribute(65, "Disabled", !PayConfigReady);
			builder.AddAttribute(66, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPayTestClick("alipay")));
			builder.AddAttribute(67, "ChildContent", Text("支付宝收款测试"));
			builder.CloseComponent();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>内嵌办理页面与手机扫码二维码</summary>
		private void RenderOnboardingPanel(RenderTreeBuilder builder, int sequence, string containerStyle, int iframeOffset) {
			// The region lets the panel number its own frames from 0 without clashing with the
			// caller's sequence numbers; it is called with sequence 20 from the main page and 47
			// from the trade view.
			builder.OpenRegion(sequence);
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "style", containerStyle);
			builder.OpenElement(2, "iframe");
			// Reads the URL from Status rather than taking a parameter, so both callers show
			// whatever LoadAllAsync last stored there.
			builder.AddAttribute(3, "src", Status?.OnboardingUrl);
			// The offset comes from the caller, and the 560px minimum keeps the form usable on
			// short windows.
			builder.AddAttribute(4, "style", $"width:430px; max-width:100%; height:calc(100vh - {iframeOffset}px); min-height:560px; border:1px solid var(--border-light, #d7e0dd); border-radius:8px; display:block; background:#fff;");
			builder.CloseElement();
			builder.OpenElement(5, "div");
			builder.AddAttribute(6, "style", "display:flex; flex-direction:column; align-items:center; gap:12px; padding-top:40px;");
			builder.OpenElement(7, "img");
			builder.AddAttribute(8, "src", QrImageData);
			builder.AddAttribute(9, "alt", "手机扫码办理");
			builder.AddAttribute(10, "style", "width:200px; height:200px; image-rendering:pixelated; border:1px solid var(--border-light, #d7e0dd); border-radius:8px;");
			builder.CloseElement();
			builder.AddMarkupContent(11, "<div style=\"font-size:14px; font-weight:600;\">手机扫码办理</div>");
			builder.OpenComponent<AntDesign.Button>(12);
			// Refresh runs the whole LoadAllAsync again, which fetches the status again, applies
			// for a new URL and regenerates the QR image.
			builder.AddAttribute(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnReloadClick));
			builder.AddAttribute(14, "ChildContent", Text("刷新二维码"));
			builder.CloseComponent();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseRegion();
		}

		/// <summary>带标题的状态标签</summary>
		private static void RenderTag(RenderTreeBuilder builder, int sequence, string label, string color, string text) {
			// Each tag is wrapped in its own region so callers can use one sequence number per tag
			// (23 to 29) and keep the inner numbers fixed.
			builder.OpenRegion(sequence);
			builder.OpenElement(0, "span");
			builder.AddContent(1, label);
			builder.OpenComponent<AntDesign.Tag>(2);
			builder.AddAttribute(3, "Color", color);
			builder.AddAttribute(4, "ChildContent", Text(text));
			builder.CloseComponent();
			builder.CloseElement();
			builder.CloseRegion();
		}

		/// <summary>
		/// Wraps plain text as a RenderFragment for components that take ChildContent.
		/// </summary>
		private static RenderFragment Text(string text) => b => b.AddContent(0, text);

		#endregion

		#region 生命周期

		protected override async Task OnInitializedAsync() {
			await LoadAllAsync();
		}

		#endregion

		#region 加载与开通

		/// <summary>
		/// 拉取开通状态。
		/// 已开通：自动配置并启用 API 收款参数。
		/// 未开通：申请办理链接，页面直接内嵌办理页面（资料填写在汇付侧完成）。
		/// </summary>
		private async Task LoadAllAsync() {
			// ErrorMessage is cleared so a previous failure does not hide the result of this
			// attempt.
			Loading = true;
			ErrorMessage = string.Empty;
			try {
				// Identity is built only while it is null, so the enterprise record and secret are
				// read once per page instance after the first success.
				if (Identity == null) {
					BuildIdentity();
				}
				if (Identity == null) {
					ErrorMessage = IdentityError;
					return;
				}
				// Status is replaced before any later step runs. If a later step throws, the new
				// Status stays, but ErrorMessage is set and takes priority when rendering.
				Status = await OnboardApi.GetStatusAsync(Identity, true);
				// On the trading path, payment config is provisioned first; an onboarding URL is
				// requested only if a channel explicitly reports real-name auth as false. An empty
				// URL is ignored here, unlike on the non-trading path.
				if (Status.CanTrade) {
					await ProvisionPayConfigAsync();
					//汇付侧仍缺实名认证时，直接内嵌办理页面引导完成
					if (NeedRealNameAuth) {
						HuifuOnboardApplyResult apply = await OnboardApi.ApplyAsync(Identity, PrefillPhone);
						if (!string.IsNullOrEmpty(apply.OnboardingUrl)) {
							Status.OnboardingUrl = apply.OnboardingUrl;
							QrImageData = BuildQrImageData(apply.OnboardingUrl);
						}
					}
					return;
				}
				HuifuOnboardApplyResult result = await OnboardApi.ApplyAsync(Identity, PrefillPhone);
				if (string.IsNullOrEmpty(result.OnboardingUrl)) {
					// Thrown into the catch below, so the message becomes ErrorMessage and the
					// retry button is shown.
					throw new InvalidOperationException("汇付未返回办理页面地址，请重新拉取");
				}
				Status.OnboardingUrl = result.OnboardingUrl;
				QrImageData = BuildQrImageData(result.OnboardingUrl);
			} catch (Exception ex) {
				ErrorMessage = ex.Message;
			} finally {
				// Runs on every path, including the early return after an identity failure, so the
				// spinner never stays up.
				Loading = false;
			}
		}

		/// <summary>重新拉取开通状态并刷新办理页二维码</summary>
		private async Task OnReloadClick() {
			await LoadAllAsync();
		}

		/// <summary>把办理链接生成为内嵌二维码 data-uri（本地渲染，避免外部二维码服务的隐私与可用性问题）</summary>
		private static string BuildQrImageData(string url) {
			using QRCodeGenerator generator = new();
			using QRCodeData data = generator.CreateQrCode(url, QRCodeGenerator.ECCLevel.M);
			using PngByteQRCode png = new(data);
			return "data:image/png;base64," + Convert.ToBase64String(png.GetGraphic(8));
		}

		/// <summary>读取本店注册身份并解密 API 密钥</summary>
		private void BuildIdentity() {
			try {
				// Each early return leaves Identity null and puts a user-facing reason in
				// IdentityError.
				RegEntpInfoDto? entp = EntpDal.GetRegEntpInfo();
				if (entp == null || string.IsNullOrWhiteSpace(entp.TenantId)) {
					IdentityError = "本店尚未完成企业注册，请先在「系统设置 → 企业信息」完成注册后再开通线上收款。";
					return;
				}
				if (string.IsNullOrWhiteSpace(entp.TenantApiSecretEncrypted)) {
					IdentityError = "本店尚未完成注册激活，暂时无法连接云端服务。请先完成激活后再开通线上收款。";
					return;
				}
				// The unprotected secret must be Base64 text for the HMAC key; if it is not,
				// FromBase64String throws, and the catch turns that into IdentityError.
				string plain = DataProtectionHelper.Unprotect(entp.TenantApiSecretEncrypted);
				Identity = new HuifuOnboardIdentity {
					TenantId = entp.TenantId,
					EntpInfoId = entp.EntpInfoId ?? string.Empty,
					HmacKey = Convert.FromBase64String(plain),
					HmacKeyVersion = entp.TenantApiSecretVersion
				};
				//脱敏手机号无法作为六要素预填
				string phone = entp.Mobile ?? string.Empty;
				// A masked number such as 138****0000 contains '*' and is skipped, leaving
				// PrefillPhone empty.
				if (!phone.Contains('*')) {
					PrefillPhone = phone;
				}
			} catch (Exception ex) {
				IdentityError = "读取本店身份信息失败：" + ex.Message;
			}
		}

		#endregion

		#region 自动配置与操作

		/// <summary>
		/// 线上收款已开通时，自动配置并启用本店 API 收款参数：
		/// 已有参数归属本店且测试通过时直接沿用，否则提交公钥获取收款参数并测试连通性，通过后启用。
		/// </summary>
		private async Task ProvisionPayConfigAsync() {
			// Does nothing unless status says trading is allowed, a Huifu merchant id exists and
			// the identity is built.
			if (Status == null || !Status.CanTrade || string.IsNullOrEmpty(Status.HuifuId) || Identity == null) {
				return;
			}
			try {
				PayMerchantConfigEntity? config = await ConfigDal.GetConfigAsync();
				//已有参数属于本店且能通过测试时沿用，避免无意义的重配及"待生效"中间态
				if (config != null
				    && config.HuifuId == Status.HuifuId
				    && !string.IsNullOrEmpty(config.PrivateKey)) {
					// Reuse is tried only when the stored config belongs to the same merchant id
					// and holds a private key; if the test fails, the code falls through and
					// re-provisions with the same key pair.
					string existKey = PayCredentialProtector.Unprotect(config.PrivateKey);
					(bool existOk, _) = await PayService.TestConnectionAsync(config, existKey);
					// The save happens only when Enabled actually changes, so a working config is
					// not rewritten on every load.
					if (existOk) {
						if (!config.Enabled) {
							config.Enabled = true;
							await ConfigDal.SaveConfigAsync(config);
						}
						PayConfigReady = true;
						ProvisionHint = string.Empty;
						return;
					}
				}
				// A new entity is created only when no config exists; an existing config whose
				// test failed keeps its keys, so the same public key is submitted again.
				config ??= new PayMerchantConfigEntity();
				string plainPrivateKey = PayCredentialProtector.Unprotect(config.PrivateKey);
				if (string.IsNullOrEmpty(plainPrivateKey)) {
					//首次配置：本店自己生成密钥对，私钥只落库
					(string priv, string pub) = HuifuSignature.GenerateMerchantKeyPair();
					plainPrivateKey = priv;
					config.PrivateKey = PayCredentialProtector.Protect(priv);
					config.MerchPublicKey = pub;
				} else if (string.IsNullOrEmpty(config.MerchPublicKey)) {
					//只有私钥没有公钥时，由本店本地推导
					config.MerchPublicKey = HuifuSignature.DerivePublicKey(plainPrivateKey);
				}
				// By this point MerchPublicKey has been generated, derived or was already stored.
				// The credentials returned then overwrite all gateway fields.
				HuifuPayCredentialsResult credentials = await OnboardApi.GetPayCredentialsAsync(Identity, config.MerchPublicKey!);
				config.SysId = credentials.SysId;
				config.ProductId = credentials.ProductId;
				config.HuifuId = credentials.HuifuId;
				config.HuifuPublicKey = credentials.HuifuPublicKey;
				config.GatewayUrl = credentials.GatewayUrl;
				//公钥可能刚提交尚未生效，此时保存但先不启用，等生效后再试
				config = await ConfigDal.SaveConfigAsync(config);
				(bool ok, _) = await PayService.TestConnectionAsync(config, plainPrivateKey);
				// On failure the config stays saved but disabled. On a later load the merchant id
				// matches, the reuse test runs again, and it enables the config once the key is
				// active.
				if (!ok) {
					ProvisionHint = "收款参数已生成，待生效后自动启用扫码收款";
					return;
				}
				if (!config.Enabled) {
					config.Enabled = true;
					await ConfigDal.SaveConfigAsync(config);
				}
				PayConfigReady = true;
				ProvisionHint = string.Empty;
			} catch (Exception ex) {
				// Errors are shown as a toast instead of through ErrorMessage, so the trade view
				// still renders and PayConfigReady keeps its earlier value.
				await Message.Error("自动配置收款参数失败：" + ex.Message);
			}
		}

		private void OnPayTestClick(string channel) {
			// Receives "wechat" or "alipay" from the two test buttons.
			UcPayTestModal?.Open(channel);
		}

		private async Task OnCopyHuifuIdClick() {
			await CopyTextAsync(Status?.HuifuId, "商户号已复制");
		}

		/// <summary>复制文本到剪贴板（需 https/localhost 安全上下文）</summary>
		private async Task CopyTextAsync(string? text, string successMessage) {
			// An empty or null value, such as a missing merchant id, is silently ignored.
			if (string.IsNullOrEmpty(text)) {
				return;
			}
			try {
				// Calls the browser Clipboard API through JS interop; if the call fails, for
				// example when permission is refused, the catch shows the manual-copy warning.
				await JS.InvokeVoidAsync("navigator.clipboard.writeText", text);
				await Message.Success(successMessage);
			} catch {
				Message.Warning("复制失败，请手动选中复制");
			}
		}

		#endregion
	}
}
