/*
 * Runs a small test payment through HuifuPayService inside a modal whose UI is built by hand in
 * BuildRenderTree instead of markup. Open resets the state and shows the input stage. OnStartClick
 * then either moves to a scan stage, where a barcode scanner types the customer's auth code into
 * an input, or, for Alipay in QR mode, calls AlipayNativeAsync and shows a PNG QR code for the
 * customer to scan. A pay result that is neither success nor failure leads into
 * PollUntilFinalAsync, which queries until the result is final or the tries run out. The Stage
 * string picks which render method runs, Busy blocks re-entry and closing, PollCts lets abandon or
 * close stop the poll loop, and a successful test can be refunded in full from the result stage.
 */
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Dtos.Payment;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.Payment;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using QRCoder;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using AntDesign;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Settings {
    /// <summary>
    /// 收款测试弹窗：扫用户付款码；支付宝额外支持被扫(C扫B)二维码展示
    /// </summary>
    public class PaymentTestModal : ComponentBase {

        /// <summary>
        /// Injected by the framework: Message shows warnings and errors to the user, and every pay,
        /// query, close and refund call goes through PayService.
        /// </summary>
        [Inject] AppMessageService Message { get; set; } = default!;
        [Inject] HuifuPayService PayService { get; set; } = default!;

        /// <summary>
        /// Set by Open. It is compared with "alipay" to offer the QR mode and with the channel
        /// resolved from a scanned code, and it feeds ChannelName for the title and prompts.
        /// </summary>
        string Channel = "wechat";

        /// <summary>
        /// BuildRenderTree checks these stage values in order, and any other value renders an empty
        /// modal body. StageScan and ModeScan share the text "scan" but are compared against
        /// different fields, Stage and vMode.
        /// </summary>
        private const string StageInput = "input";
        private const string StageScan = "scan";
        private const string StageWaiting = "waiting";
        private const string StageResult = "result";
        private const string ModeScan = "scan";
        private const string ModeQrCode = "qrcode";
        /// <summary>
        /// At most 40 polls with a 1500 ms delay before each one, so about 60 seconds of waiting
        /// plus the time each query takes before the loop gives up.
        /// </summary>
        private const int PollIntervalMs = 1500;
        private const int PollMaxTimes = 40;

        /// <summary>
        /// Visible drives the Modal. Busy guards the pay, abandon, requery and close handlers and
        /// hides the close icon.
        /// </summary>
        bool Visible;
        bool Busy;
        /// <summary>
        /// Kept apart from Busy so the refund button's spinner and guard don't block closing the
        /// modal.
        /// </summary>
        bool Refunding;

        string Stage = StageInput;
        /// <summary>
        /// Reset to 0.10 by Open and bound to an InputNumber limited to 0.01–1.00. OnStartClick
        /// checks the range again before any payment is made.
        /// </summary>
        decimal vAmount = 0.10m;
        string vMode = ModeScan;
        string vAuthCode = string.Empty;
        /// <summary>
        /// Built in OnStartClick and passed to MicropayAsync or AlipayNativeAsync. It is looked up
        /// again in OnRefundTestClick to find the transaction to refund.
        /// </summary>
        string TestOrderNo = string.Empty;
        /// <summary>
        /// A base64 PNG data URI. When it is non-empty, the waiting stage shows the QR layout
        /// instead of only the amount.
        /// </summary>
        string QrImage = string.Empty;
        string WaitingText = string.Empty;

        /// <summary>
        /// The latest result from a pay or query call. Its ReqSeqId and ReqDate are what abandon
        /// and requery use to address the order.
        /// </summary>
        HuifuPayResultDto? PayResult;
        HuifuRefundResultDto? RefundResult;

        /// <summary>
        /// Holds the running poll loop's cancellation. Starting a new poll cancels the old one, so
        /// only one loop drives the UI at a time.
        /// </summary>
        CancellationTokenSource? PollCts;

        ElementReference ScanInputRef;
        /// <summary>
        /// Set when the scan input should get focus. The element reference only exists after a
        /// render, so the flag is consumed in OnAfterRenderAsync.
        /// </summary>
        bool NeedFocusScanInput;

        string ChannelName => HuifuPayConst.GetChannelName(Channel);
        string ModalTitle => ChannelName + "收款测试";

        /// <summary>
        /// Wraps the stage-specific content in an AntDesign Modal that has no footer and can't be
        /// closed by clicking the mask. While Busy, the close icon is hidden.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            RenderFragment content = body => {
                if (Stage == StageInput) {
                    RenderInputStage(body);
                    return;
                }
                if (Stage == StageScan) {
                    RenderScanStage(body);
                    return;
                }
                if (Stage == StageWaiting) {
                    RenderWaitingStage(body);
                    return;
                }
                // The result stage renders nothing until PayResult is set, and that check is what
                // lets RenderResultStage dereference PayResult with !.
                if (Stage == StageResult && PayResult != null) {
                    RenderResultStage(body);
                }
            };

            builder.OpenComponent<Modal>(0);
            builder.AddAttribute(1, "Visible", Visible);
            builder.AddAttribute(2, "Title", ModalTitle);
            builder.AddAttribute(3, "Footer", (object?)null);
            builder.AddAttribute(4, "MaskClosable", false);
            builder.AddAttribute(5, "Closable", !Busy);
            builder.AddAttribute(6, "OnCancel", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
            // The Modal's Width parameter is a OneOf<string, double>, so the double is converted
            // to that type explicitly before boxing.
            builder.AddAttribute(7, "Width", (object)(OneOf.OneOf<string, double>)440d);
            builder.AddAttribute(8, "ChildContent", content);
            builder.CloseComponent();
        }

        void RenderInputStage(RenderTreeBuilder builder) {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "display:flex; flex-direction:column; gap:16px; padding:8px 0;");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "style", "display:flex; align-items:center; gap:12px;");
            builder.AddMarkupContent(4, "<span>测试金额</span>");
            builder.OpenComponent<InputNumber<decimal>>(5);
            builder.AddAttribute(6, "Min", (object)0.01m);
            builder.AddAttribute(7, "Max", (object)1.00m);
            builder.AddAttribute(8, "Step", (object)0.01m);
            builder.AddAttribute(9, "Style", "width:140px;");
            builder.AddAttribute(10, "Value", (object)vAmount);
            // ValueChanged together with ValueExpression does what @bind-Value would do in markup.
            // ValueExpression tells the input component which field it is editing.
            builder.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create<decimal>(this, (decimal value) => vAmount = value));
            builder.AddAttribute(12, "ValueExpression", (System.Linq.Expressions.Expression<Func<decimal>>)(() => vAmount));
            builder.CloseComponent();
            builder.AddMarkupContent(13, "<span style=\"color:#8c8c8c;\">元（最高 1 元）</span>");
            builder.CloseElement();

            // The mode choice is offered only for Alipay. For WeChat, vMode stays ModeScan from
            // Open, so OnStartClick always goes to the scan stage.
            if (Channel == "alipay") {
                RenderFragment radios = group => {
                    group.OpenComponent<Radio<string>>(0);
                    group.AddAttribute(1, "Value", ModeScan);
                    group.AddAttribute(2, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(0, "扫码（扫顾客付款码）")));
                    group.CloseComponent();
                    group.OpenComponent<Radio<string>>(3);
                    group.AddAttribute(4, "Value", ModeQrCode);
                    group.AddAttribute(5, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(0, "二维码（顾客扫屏幕）")));
                    group.CloseComponent();
                };

                builder.OpenComponent<RadioGroup<string>>(14);
                builder.AddAttribute(15, "Value", vMode);
                builder.AddAttribute(16, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => vMode = value));
                builder.AddAttribute(17, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => vMode));
                builder.AddAttribute(18, "ChildContent", radios);
                builder.CloseComponent();
            }

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "style", "display:flex; justify-content:flex-end; gap:8px;");
            builder.OpenComponent<Button>(21);
            builder.AddAttribute(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
            builder.AddAttribute(23, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(0, "取消")));
            builder.CloseComponent();
            builder.OpenComponent<Button>(24);
            builder.AddAttribute(25, "Type", "primary");
            builder.AddAttribute(26, "Loading", Busy);
            builder.AddAttribute(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnStartClick));
            builder.AddAttribute(28, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(0, "开始收款")));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        void RenderScanStage(RenderTreeBuilder builder) {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "display:flex; flex-direction:column; gap:14px; padding:8px 0; align-items:center;");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "style", "font-size:15px; font-weight:600;");
            builder.AddMarkupContent(4, "请扫顾客的");
            builder.AddContent(5, ChannelName);
            builder.AddMarkupContent(6, "付款码");
            builder.CloseElement();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "style", "font-size:22px; font-weight:600;");
            builder.AddMarkupContent(9, "¥");
            builder.AddContent(10, vAmount.ToString("N2"));
            builder.CloseElement();

            // A plain input instead of a component, so a scanner's keystrokes reach OnScanKeyDown
            // directly. Scanners end each code with Enter, which submits it.
            builder.OpenElement(11, "input");
            builder.AddAttribute(12, "class", "ant-input");
            builder.AddAttribute(13, "style", "width:320px; text-align:center;");
            builder.AddAttribute(14, "placeholder", "扫码枪扫描后自动回车");
            builder.AddAttribute(15, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnScanKeyDown));
            builder.AddAttribute(16, "disabled", Busy);
            builder.AddAttribute(17, "value", BindConverter.FormatValue(vAuthCode));
            // oninput writes vAuthCode on every character. SetUpdatesAttributeName marks value as
            // the attribute this event updates, so the renderer keeps the DOM value and the field
            // in step.
            builder.AddAttribute(18, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => vAuthCode = value, vAuthCode));
            builder.SetUpdatesAttributeName("value");
            // Captures the element so OnAfterRenderAsync can focus it after entering this stage or
            // after a rejected code.
            builder.AddElementReferenceCapture(19, reference => ScanInputRef = reference);
            builder.CloseElement();

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "style", "display:flex; gap:8px;");
            builder.OpenComponent<Button>(22);
            builder.AddAttribute(23, "Disabled", Busy);
            builder.AddAttribute(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackToInputClick));
            builder.AddAttribute(25, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(0, "返回")));
            builder.CloseComponent();
            builder.OpenComponent<Button>(26);
            builder.AddAttribute(27, "Type", "primary");
            builder.AddAttribute(28, "Loading", Busy);
            builder.AddAttribute(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnScanSubmitClick));
            builder.AddAttribute(30, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(0, "收款")));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Shared by both waiting paths. The native QR flow shows the code and a prompt, and a
        /// pending micropay shows only the amount. The Spin tip is refreshed by each poll.
        /// </summary>
        void RenderWaitingStage(RenderTreeBuilder builder) {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "display:flex; flex-direction:column; gap:14px; padding:8px 0; align-items:center;");

            if (!string.IsNullOrEmpty(QrImage)) {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "style", "font-size:15px; font-weight:600;");
                builder.AddMarkupContent(4, "请顾客用");
                builder.AddContent(5, ChannelName);
                builder.AddMarkupContent(6, "扫码支付");
                builder.CloseElement();

                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "style", "font-size:22px; font-weight:600;");
                builder.AddMarkupContent(9, "¥");
                builder.AddContent(10, vAmount.ToString("N2"));
                builder.CloseElement();

                builder.OpenElement(11, "img");
                builder.AddAttribute(12, "src", QrImage);
                builder.AddAttribute(13, "alt", "收款二维码");
                builder.AddAttribute(14, "style", "width:220px; height:220px; image-rendering:pixelated; border:1px solid var(--border-light, #d7e0dd); border-radius:8px;");
                builder.CloseElement();
            }
            else {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "style", "font-size:15px; font-weight:600;");
                builder.AddMarkupContent(17, "¥");
                builder.AddContent(18, vAmount.ToString("N2"));
                builder.CloseElement();
            }

            builder.OpenComponent<Spin>(19);
            builder.AddAttribute(20, "Tip", WaitingText);
            builder.CloseComponent();

            builder.OpenComponent<Button>(21);
            builder.AddAttribute(22, "Danger", true);
            builder.AddAttribute(23, "Loading", Busy);
            builder.AddAttribute(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAbandonClick));
            builder.AddAttribute(25, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(0, "取消本次测试")));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Three outcomes are handled: success allows a refund, failure offers another try, and
        /// anything else (still pending or unknown) offers a requery with a warning not to charge
        /// again.
        /// </summary>
        void RenderResultStage(RenderTreeBuilder builder) {
            var result = PayResult!;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "display:flex; flex-direction:column; gap:12px; padding:8px 0;");

            if (result.IsSuccess) {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "style", "font-size:16px; font-weight:600; color:#389e0d;");
                builder.AddMarkupContent(4, "收款成功 ¥");
                builder.AddContent(5, result.TransAmt.ToString("N2"));
                builder.CloseElement();

                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "style", "color:#8c8c8c; font-size:13px;");
                builder.AddMarkupContent(8, "渠道：");
                builder.AddContent(9, HuifuPayConst.GetChannelName(result.PayChannel));
                builder.CloseElement();

                if (!string.IsNullOrEmpty(result.HfSeqId)) {
                    builder.OpenElement(10, "div");
                    builder.AddAttribute(11, "style", "color:#8c8c8c; font-size:13px; word-break:break-all;");
                    builder.AddMarkupContent(12, "汇付流水号：");
                    builder.AddContent(13, result.HfSeqId);
                    builder.CloseElement();
                }

                if (RefundResult != null) {
                    builder.OpenComponent<Alert>(14);
                    builder.AddAttribute(15, "Type", RefundResult.IsSuccess ? "success" : "warning");
                    builder.AddAttribute(16, "Message", RefundResult.Message);
                    builder.AddAttribute(17, "ShowIcon", (object)(bool?)true);
                    builder.CloseComponent();
                }

                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "style", "display:flex; justify-content:flex-end; gap:8px;");
                // The refund button stays while no refund has run or the last one neither
                // succeeded nor is processing. A failed refund can be retried, but a processing
                // one can't be sent twice.
                if (RefundResult == null || (!RefundResult.IsSuccess && !RefundResult.IsProcessing)) {
                    builder.OpenComponent<Button>(20);
                    builder.AddAttribute(21, "Danger", true);
                    builder.AddAttribute(22, "Loading", Refunding);
                    builder.AddAttribute(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRefundTestClick));
                    builder.AddAttribute(24, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(0, "退回测试款")));
                    builder.CloseComponent();
                }
                builder.OpenComponent<Button>(25);
                builder.AddAttribute(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
                builder.AddAttribute(27, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(0, "关闭")));
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (result.IsFailed) {
                builder.OpenComponent<Alert>(28);
                builder.AddAttribute(29, "Type", "error");
                builder.AddAttribute(30, "Message", result.Message);
                builder.AddAttribute(31, "ShowIcon", (object)(bool?)true);
                builder.CloseComponent();

                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "style", "display:flex; justify-content:flex-end; gap:8px;");
                builder.OpenComponent<Button>(34);
                builder.AddAttribute(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackToInputClick));
                builder.AddAttribute(36, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(0, "再试一次")));
                builder.CloseComponent();
                builder.OpenComponent<Button>(37);
                builder.AddAttribute(38, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
                builder.AddAttribute(39, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(0, "关闭")));
                builder.CloseComponent();
                builder.CloseElement();
            }
            else {
                builder.OpenComponent<Alert>(40);
                builder.AddAttribute(41, "Type", "warning");
                // The pending message comes from the service result, with a note that the payment
                // log is where the final state can be checked later.
                builder.AddAttribute(42, "Message", result.Message + "。可点「再查一次」，或稍后到「系统设置 → 支付流水」确认，请勿重复收款");
                builder.AddAttribute(43, "ShowIcon", (object)(bool?)true);
                builder.CloseComponent();

                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "style", "display:flex; justify-content:flex-end; gap:8px;");
                builder.OpenComponent<Button>(46);
                builder.AddAttribute(47, "Loading", Busy);
                builder.AddAttribute(48, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRequeryClick));
                builder.AddAttribute(49, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(0, "再查一次")));
                builder.CloseComponent();
                builder.OpenComponent<Button>(50);
                builder.AddAttribute(51, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
                builder.AddAttribute(52, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(0, "关闭")));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// 打开弹窗并开始一笔测试
        /// </summary>
        public void Open(string channel) {
            // Resets every per-test field so a reopened modal never shows the previous test's
            // result, QR code or refund. StateHasChanged is needed because this is called from
            // outside the component's own event handlers.
            Channel = channel;
            vAmount = 0.10m;
            vMode = ModeScan;
            vAuthCode = string.Empty;
            Stage = StageInput;
            Busy = false;
            Refunding = false;
            TestOrderNo = string.Empty;
            PayResult = null;
            RefundResult = null;
            QrImage = string.Empty;
            Visible = true;
            StateHasChanged();
        }

        /// <summary>
        /// Focus runs after render because ScanInputRef is only filled once the input exists. The
        /// flag is cleared first so each request focuses once, and any error from focusing, such as
        /// an element that is already gone, is ignored.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender) {
            if (NeedFocusScanInput) {
                NeedFocusScanInput = false;
                try {
                    await ScanInputRef.FocusAsync();
                }
                catch {
                }
            }
        }

        async Task OnStartClick() {
            // Repeats the input's bounds, so an amount of 0 or one above 1.00 never reaches the
            // payment service.
            if (vAmount <= 0m || vAmount > 1.00m) {
                Message.Warning("测试金额必须在 0.01 ~ 1.00 元之间");
                return;
            }

            // The order number is "PAYTEST" followed by 12 digits of local time, year to second.
            TestOrderNo = "PAYTEST" + DateTime.Now.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture);

            // The QR path is taken only when the channel is Alipay and the QR mode was chosen.
            // Every other case goes to the scan stage below. The handler's return triggers the
            // re-render.
            if (Channel == "alipay" && vMode == ModeQrCode) {
                await StartAlipayNativeAsync();
                return;
            }

            // 扫码枪：进入扫码阶段，输入框自动聚焦
            vAuthCode = string.Empty;
            Stage = StageScan;
            NeedFocusScanInput = true;
        }

        void OnBackToInputClick() {
            Stage = StageInput;
            vAuthCode = string.Empty;
            PayResult = null;
        }

        async Task OnScanKeyDown(KeyboardEventArgs e) {
            if (e.Key == "Enter") {
                await OnScanSubmitClick();
            }
        }

        /// <summary>
        /// The Busy guard stops an Enter from the scanner and a button click from submitting the
        /// same code twice.
        /// </summary>
        async Task OnScanSubmitClick() {
            if (Busy) return;

            var authCode = (vAuthCode ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(authCode)) {
                Message.Warning("请先扫描顾客付款码");
                return;
            }

            // 识别不出付款码或渠道对不上：清空输入并重新聚焦
            if (!HuifuPayConst.TryResolveMicropayChannel(authCode, out _, out var realChannel)) {
                Message.Warning("无法识别付款码，请确认扫的是微信/支付宝的付款码");
                vAuthCode = string.Empty;
                NeedFocusScanInput = true;
                return;
            }

            if (realChannel != Channel) {
                Message.Warning($"这是{HuifuPayConst.GetChannelName(realChannel)}付款码，本次测试请扫{ChannelName}付款码");
                vAuthCode = string.Empty;
                NeedFocusScanInput = true;
                return;
            }

            // StateHasChanged runs before the first await so the disabled input and loading button
            // show while MicropayAsync is in flight.
            Busy = true;
            StateHasChanged();
            try {
                var result = await PayService.MicropayAsync(TestOrderNo, vAmount, authCode, "TEST");
                PayResult = result;

                // Success and failure are final and go straight to the result stage. Any other
                // status means the customer may still be confirming, so polling follows.
                if (result.IsSuccess || result.IsFailed) {
                    Stage = StageResult;
                }
                else {
                    // 待支付：继续轮查
                    Stage = StageWaiting;
                    QrImage = string.Empty;
                    // Busy is cleared before polling because OnAbandonClick does nothing while
                    // Busy, and the abandon button has to work during the wait.
                    Busy = false;
                    await PollUntilFinalAsync(result.ReqSeqId, result.ReqDate);
                }
            }
            finally {
                // If the stage is still Waiting here, polling ended early through cancellation,
                // and Busy is left to the handler that cancelled it.
                if (Stage != StageWaiting) Busy = false;
            }
        }

        /// <summary>
        /// 支付宝被扫二维码
        /// </summary>
        async Task StartAlipayNativeAsync() {
            Busy = true;
            StateHasChanged();
            try {
                var result = await PayService.AlipayNativeAsync(TestOrderNo, vAmount, "TEST");
                PayResult = result;

                if (string.IsNullOrEmpty(result.QrCode)) {
                    Stage = StageResult;
                    return;
                }

                QrImage = BuildQrImageData(result.QrCode);
                Stage = StageWaiting;
                Busy = false;
                await PollUntilFinalAsync(result.ReqSeqId, result.ReqDate);
            }
            finally {
                if (Stage != StageWaiting) Busy = false;
            }
        }

        /// <summary>
        /// Each pass shows its counter (for example "1/40"), waits 1500 ms, then queries with the
        /// same token. StateHasChanged is called explicitly because the loop keeps running after
        /// the calling handler's own render.
        /// </summary>
        async Task PollUntilFinalAsync(string reqSeqId, string reqDate) {
            PollCts?.Cancel();
            PollCts = new CancellationTokenSource();
            var token = PollCts.Token;

            for (var i = 1; i <= PollMaxTimes; i++) {
                // Set when abandon, close or a newer poll cancels this loop. It returns without
                // touching Stage, so the canceller decides what to show.
                if (token.IsCancellationRequested) return;

                WaitingText = $"等待支付完成…（{i}/{PollMaxTimes}）";
                StateHasChanged();

                try {
                    await Task.Delay(PollIntervalMs, token);
                } catch (TaskCanceledException) {
                    return;
                }

                var result = await PayService.QueryAsync(reqSeqId, reqDate, token);
                PayResult = result;

                if (result.IsSuccess || result.IsFailed) {
                    Stage = StageResult;
                    StateHasChanged();
                    return;
                }
            }

            // 轮查结束仍是待支付：进入结果页
            Stage = StageResult;
            StateHasChanged();
        }

        /// <summary>
        /// Stops polling, then queries once more before closing the order, because the customer may
        /// have paid in the meantime. The close call uses the TradeType from that fresh query, and
        /// a successful close returns to the input stage.
        /// </summary>
        async Task OnAbandonClick() {
            if (Busy || PayResult == null) return;

            Busy = true;
            PollCts?.Cancel();
            try {
                var latest = await PayService.QueryAsync(PayResult.ReqSeqId, PayResult.ReqDate);
                if (latest.IsSuccess) {
                    // 关单前发现已经收到款了，不能再关
                    PayResult = latest;
                    Stage = StageResult;
                    return;
                }

                await PayService.CloseAsync(PayResult.ReqSeqId, PayResult.ReqDate, latest.TradeType);
                QrImage = string.Empty;
                Stage = StageInput;
            }
            finally {
                Busy = false;
            }
        }

        /// <summary>
        /// Only offered from the pending branch of the result stage. Replacing PayResult lets the
        /// next render switch to the success or failure branch if the status has become final.
        /// </summary>
        async Task OnRequeryClick() {
            if (Busy || PayResult == null) return;

            Busy = true;
            try {
                var result = await PayService.QueryAsync(PayResult.ReqSeqId, PayResult.ReqDate);
                PayResult = result;
            }
            finally {
                Busy = false;
            }
        }

        /// <summary>
        /// 把刚收到的测试款退回去
        /// </summary>
        async Task OnRefundTestClick() {
            if (Refunding) return;

            Refunding = true;
            StateHasChanged();
            try {
                var trans = await PayService.GetSuccessTransactionAsync(TestOrderNo, false);
                if (trans == null) {
                    Message.Error("未找到这笔测试收款的支付流水，请到「系统设置 → 支付流水」处理");
                    return;
                }

                var result = await PayService.RefundAsync(TestOrderNo, trans, trans.TransAmt);
                // Stored for the result stage, which shows it as an alert and uses it to decide
                // whether the refund button stays.
                RefundResult = result;
            }
            finally {
                Refunding = false;
            }
        }

        /// <summary>
        /// Ignored while Busy so a pay, abandon or requery call can't be cut off. Otherwise it
        /// cancels any poll and hides the modal, and the state stays until the next Open.
        /// </summary>
        void OnCloseClick() {
            if (Busy) return;

            PollCts?.Cancel();
            Visible = false;
        }

        /// <summary>
        /// Encodes the URL with QRCoder at error-correction level M and draws each module 8 pixels
        /// wide as a PNG. The result is returned as a data URI, and the img scales it to 220 px
        /// with pixelated rendering to keep the edges sharp.
        /// </summary>
        static string BuildQrImageData(string url) {
            using var generator = new QRCodeGenerator();
            using var data = generator.CreateQrCode(url, QRCodeGenerator.ECCLevel.M);
            using var png = new PngByteQRCode(data);
            var bytes = png.GetGraphic(8);
            return "data:image/png;base64," + Convert.ToBase64String(bytes);
        }
    }
}
