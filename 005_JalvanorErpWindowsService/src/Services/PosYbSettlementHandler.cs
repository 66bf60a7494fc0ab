/*
 * Runs a point-of-sale medical-insurance settlement against a blocking SDK service (Si) in order:
 * sign-in, card reading, optional panel actions, pre-settlement, a pre-settlement audit, and final
 * settlement. All SDK calls share one mutable SiInterfaceParameter (Para), which carries inputs in
 * and results out, so values set in one step reach later calls. Each public step checks that
 * earlier steps left Para and the selected account in place, updates flags and StatusMessage, and
 * notifies the caller through onStateChanged. It then runs the SDK call with a timeout, copies the
 * ref result back to Para, and turns SDK error text or exceptions into ErrorMessage and
 * ErrorCategory. Reset discards the session, including Para.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.YiBao.Dtos;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Windows.Service.Pages.Pos.Components;
using Serilog;
using YbStep = Jalvanor.Erp.Windows.Service.Pages.Pos.Components.PosMedicalInsurancePanel.YbStep;

namespace Jalvanor.Erp.Windows.Service.Services
{
    /// <summary>
    /// POS 医保结算状态机。
    /// 流程：签到(1901) → 读卡 → 预结算(CalcSaleDrugAmountY) → 结算(CalcSaleDrugAmount)
    ///
    /// 关键约束：
    /// - SDK 调用按 ref 传参，调用结束后把参数写回 Para。
    /// - SDK 方法是同步阻塞，包裹 Task.Run + Task.Delay 实现超时。
    /// - SDK 失败统一展示 SiInterfaceParameter.Output.Error。
    /// </summary>
    public class PosYbSettlementHandler
    {
        private readonly WebViewBridgeService BridgeService;
        /// <summary>
        /// Every SDK call goes through this service. Each call passes a local copy of Para by ref
        /// inside RunSiCallWithTimeoutAsync, and the result is copied back into Para afterwards.
        /// </summary>
        private readonly IMedicalSiService Si;
        private readonly ICurrentUser CurrentUser;

        /// <summary>
        /// StartPreSettleAsync creates Para, each SDK step replaces it with the ref result, and
        /// Reset sets it to null. Most public methods refuse to run while it is null. Values
        /// written into it, such as the selected account, med_type, flags, HiRxno and sign_no, stay
        /// there for every later call until a new Para is built.
        /// </summary>
        private SiInterfaceParameter Para;

        /// <summary>SDK 调用超时秒数。</summary>
        private const int SdkCallTimeoutSeconds = 300;

        /// <summary>医保全局状态文本（正在签到 / 读卡中 / 预结算中 / 结算中）。</summary>
        public string StatusMessage { get; private set; } = string.Empty;

        /// <summary>最近一次医保错误描述。</summary>
        public string ErrorMessage { get; private set; } = string.Empty;

        /// <summary>医保结算已完成时回填的结算号。</summary>
        public string SettlementNo { get; private set; } = string.Empty;

        // ---- 预结算详细字段 --------------------------------------

        /// <summary>预结算返回的就诊号 mdtrt_id。</summary>
        public string PreSettleMdtrtId { get; private set; } = string.Empty;

        /// <summary>预结算返回的医药机构结算号 medins_setl_id。</summary>
        public string PreSettleMedinsSetlId { get; private set; } = string.Empty;

        /// <summary>预结算返回的险种 insutype。</summary>
        public string PreSettleInsuType { get; private set; } = string.Empty;

        /// <summary>预结算返回的结算时间 setl_time。</summary>
        public string PreSettleTime { get; private set; } = string.Empty;

        // ---- YbOperateForm 对齐字段：人员基本信息 --------------------------

        /// <summary>社保卡 / 电子凭证返回的参保账户列表。</summary>
        public List<insuinfo> InsuinfoOptions { get; private set; } = new();

        // ---- 错误分类 ---------------------------------------------------------

        /// <summary>错误分类：bridge / config / network / cardreader / api / unknown。</summary>
        public string ErrorCategory { get; private set; } = string.Empty;

        /// <summary>
        /// ReadCardWithTypeAsync fills these from Para.baseinfo and Reset clears them. HasReadCard
        /// depends on PatientName being non-empty, so the panel queries and prescription flow
        /// unlock only after a successful read.
        /// </summary>
        public string PatientName { get; private set; } = string.Empty;
        public string InsuranceType { get; private set; } = string.Empty;
        public string PatientCertNo { get; private set; } = string.Empty;
        public string PatientGender { get; private set; } = string.Empty;
        public string PatientAge { get; private set; } = string.Empty;
        public string PatientPsnNo { get; private set; } = string.Empty;
        public string PatientNaty { get; private set; } = string.Empty;
        public string PatientBrdy { get; private set; } = string.Empty;
        public string PatientCertType { get; private set; } = string.Empty;

        // ---- YbOperateForm 对齐字段：业务模式 / 标志 -----------------------
        public string BusinessMode { get; private set; } = "Pharmacy";
        /// <summary>
        /// ApplyFlagsToPara sends this as acct_used_flag "1" or "0" before pre-settlement. It
        /// starts as true, and Reset restores true.
        /// </summary>
        public bool UseAcctFlag { get; private set; } = true;
        /// <summary>
        /// ApplyFlagsToPara copies this into Para.HiRxno at pre-settlement. ConfirmRxPreviewAsync
        /// sets it to the downloaded prescription number, and SetUseRxCirc(false) empties it.
        /// </summary>
        public string RxNo { get; private set; } = string.Empty;
        /// <summary>
        /// Only stored here and cleared by Reset. A no-card read takes its ID number from the
        /// qrCodeOrIdNo argument of ReadCardAsync instead.
        /// </summary>
        public string NocardIdNo { get; private set; } = string.Empty;

        // ---- 两病备案 ------------------------------------------------------
        public string ChronicDiseaseCode { get; private set; } = string.Empty;
        /// <summary>
        /// SetBusinessMode clears this when the mode leaves Chronic or Tb.
        /// ApplyChronicDiseaseToPara writes it into Para.dise_codg and dise_name at pre-settlement.
        /// </summary>
        public string ChronicDiseaseName { get; private set; } = string.Empty;
        /// <summary>参保地区划覆盖值，非空时优先于所选参保账户的 insuplc_admdvs。</summary>
        public string CurrentInsuplcAdmdvs { get; private set; } = string.Empty;
        /// <summary>查询到的备案列表，弹窗让用户选择。</summary>
        public List<DtoOutput_5301> DiseInfoOptions { get; private set; } = new();

        // ---- 待遇查询 ------------------------------------------------------
        public List<trtinfo> OperatorList { get; private set; } = new();

        // ---- 修改 PIN / 修改密码 ------------------------------------------
        public string PasswordChangeResult { get; private set; } = string.Empty;

        // ---- 处方流转 + 电子处方 -------------------------------
        public string EpcQrcd { get; private set; } = string.Empty;
        /// <summary>
        /// Set only when a prescription preview is confirmed. It is cleared when a new flow starts
        /// and when the preview is cancelled, so it never shows an earlier prescription as the
        /// current one.
        /// </summary>
        public string LastRxNo { get; private set; } = string.Empty;

        /// <summary>
        /// StartPreSettleAsync captures the order number, line items and payable total. Every
        /// pre-settlement attempt turns them into Para.saleList. TotalPayable is also the fallback
        /// medical-fee total when the SDK returns no pre-settlement record.
        /// </summary>
        private string OrderNo = string.Empty;
        private List<SaleListDto> Details = new();
        private decimal TotalPayable;

        /// <summary>
        /// The bridge and SDK services are required and raise ArgumentNullException when missing.
        /// The other dependencies are optional: with no current user, sign-in skips the sign-number
        /// write-back and SDK calls run without an audit context, and with no web host environment,
        /// prescription PDFs are not saved.
        /// </summary>
        public PosYbSettlementHandler(
            WebViewBridgeService bridgeService,
            IMedicalSiService si,
            ICurrentUser currentUser = null,
            Jalvanor.Erp.Dals.Medical.YbSignInDal signInDal = null,
            Microsoft.AspNetCore.Hosting.IWebHostEnvironment webEnv = null)
        {
            BridgeService = bridgeService ?? throw new ArgumentNullException(nameof(bridgeService));
            Si = si ?? throw new ArgumentNullException(nameof(si));
            CurrentUser = currentUser;
            this.SignInDal = signInDal;
            this.WebEnv = webEnv;
        }

        private readonly Jalvanor.Erp.Dals.Medical.YbSignInDal SignInDal;
        private readonly Microsoft.AspNetCore.Hosting.IWebHostEnvironment WebEnv;
        /// <summary>PDF 保存子目录（相对 wwwroot）。Blazor WebView 可访问 /yb-rx-pdf/*.pdf。</summary>
        private const string RxPdfFolderName = "yb-rx-pdf";

        /// <summary>
        /// True while sign-in, pre-settlement or settlement is running. SetError and each step's
        /// exit paths set it back to false.
        /// </summary>
        public bool Settling { get; private set; }

        /// <summary>
        /// YbOperateActive becomes true once sign-in succeeds and the operate panel accepts card
        /// reads and options. It turns false during pre-settlement and comes back on a
        /// pre-settlement failure or through BackToOperatePanel.
        /// </summary>
        public bool YbOperateActive { get; private set; }
        public bool ReadingCard { get; private set; }
        /// <summary>
        /// PreviewReady means pre-settlement amounts are shown and can be confirmed, and
        /// ConfirmSettleAsync requires it. SettlementDone stays true after success until Reset.
        /// </summary>
        public bool PreviewReady { get; private set; }
        public bool SettlementDone { get; private set; }
        /// <summary>
        /// The four summary amounts are filled at pre-settlement from setlinfo_2101, or from the
        /// fallback calculation. Final settlement overwrites fund, account and cash from setlinfo
        /// but leaves MedfeeSumAmount as it was.
        /// </summary>
        public decimal FundPayAmount { get; private set; }
        public decimal AccountPayAmount { get; private set; }
        public decimal CashPayAmount { get; private set; }
        public decimal MedfeeSumAmount { get; private set; }

        /// <summary>
        /// This breakdown comes from setlinfo_2101 through ParseDecimal, so a missing or
        /// unparseable field shows as 0. ClearPreSettleDetails zeroes all of these fields.
        /// </summary>
        public decimal ActPayDedc { get; private set; }
        public decimal FulamtOwnpayAmt { get; private set; }
        public decimal PreselfpayAmt { get; private set; }
        public decimal OverlmtSelfpay { get; private set; }
        public decimal InscpScpAmt { get; private set; }
        public decimal PsnPartAmt { get; private set; }
        public decimal HifpPay { get; private set; }
        public decimal CvlservPay { get; private set; }
        public decimal HifesPay { get; private set; }
        public decimal HifmiPay { get; private set; }
        public decimal HifobPay { get; private set; }
        public decimal MafPay { get; private set; }
        public decimal OthPay { get; private set; }
        public decimal AcctMulaidPay { get; private set; }

        public decimal PreSettleBalc { get; private set; }

        /// <summary>
        /// CurrentStep is the step in progress, and FailedStep is recorded only by SetError.
        /// CanRetryFromFailed compares the underlying enum values and needs a stored sign number.
        /// For example, a failure at Upload with sign_no present gives true, while a failure at
        /// SignIn gives false.
        /// </summary>
        public YbStep CurrentStep { get; private set; }
        public YbStep FailedStep { get; private set; }
        public bool CanRetryFromFailed => Para != null && !string.IsNullOrEmpty(Para.sign_no) && FailedStep > YbStep.SignIn;

        public decimal AccountBalance { get; private set; }
        /// <summary>
        /// Both a patient name and at least one insurance account are needed. A read that failed
        /// part-way leaves this false.
        /// </summary>
        public bool HasReadCard => !string.IsNullOrEmpty(PatientName) && InsuinfoOptions.Count > 0;
        /// <summary>
        /// After a read this is 0, which is the highest-balance account because the list is sorted,
        /// or -1 when there are no accounts. Reset sets it to 0.
        /// </summary>
        public int SelectedInsuinfoIndex { get; private set; }

        /// <summary>是否统筹支付个账。</summary>
        public bool UseWltAcct { get; private set; }

        /// <summary>是否使用医保电子处方。</summary>
        public bool UseRxCirc { get; private set; }

        /// <summary>是否门外零售支付。</summary>
        public bool IsWgr { get; private set; }

        /// <summary>备案查询过程中。</summary>
        public bool DiseInfoQuerying { get; private set; }

        /// <summary>待遇查询过程中。</summary>
        public bool OperatorListQuerying { get; private set; }

        /// <summary>修改 PIN 过程中。</summary>
        public bool ChangePinProcessing { get; private set; }

        /// <summary>修改密码过程中。</summary>
        public bool ChangePassProcessing { get; private set; }

        /// <summary>处方流转方法调用过程中。</summary>
        public bool RxFlowing { get; private set; }

        /// <summary>流转前处方详情预览数据（弹窗用）。</summary>
        public Jalvanor.Erp.Models.YiBao.Dtos.YbRxPreviewDto RxPreview { get; private set; }

        /// <summary>RxPreview 是否弹窗中（让用户核对）。</summary>
        public bool RxPreviewVisible { get; private set; }

        /// <summary>药店购药医疗类别，默认 41。</summary>
        public string MedTypeYdgy => Para?.med_type_ydgy ?? "41";

        /// <summary>
        /// Falls back to "140104" when Para or its field is null, in the same way MedTypeYdgy falls
        /// back to "41".
        /// </summary>
        public string MedTypeMtmm => Para?.med_type_mtmm ?? "140104";

        /// <summary>是否等待用药审查处置弹窗。</summary>
        public bool PreSettleWarnVisible { get; private set; }
        /// <summary>用药审查提醒文本（存在 warn_rslt_id 时显示在处置弹窗）。</summary>
        public string PreSettleWarnText { get; private set; } = string.Empty;

        /// <summary>
        /// 阶段入口：先做签到，成功后进入操作面板等待读卡。
        /// </summary>
        public async Task StartPreSettleAsync(
            string orderNo,
            decimal totalPayable,
            List<SaleListDto> details,
            Action onStateChanged,
            bool retryFromFailed = false)
        {
            // A null details list becomes empty, so PopulateSaleListFromDetails then sends zero
            // sale lines rather than failing.
            OrderNo = orderNo ?? string.Empty;
            TotalPayable = totalPayable;
            Details = details ?? new List<SaleListDto>();
            Settling = true;
            YbOperateActive = false;
            ReadingCard = false;
            PreviewReady = false;
            ErrorMessage = string.Empty;
            ErrorCategory = string.Empty;

            // A new Para is built unless this is a retry and a Para exists. A retry keeps the
            // earlier card data and selections, though sign-in still runs again below.
            if (Para == null || !retryFromFailed)
            {
                // Defaults for a new session: the order number as the sale number,
                // social-security-card reading mode, project-code checking, mixed settlement, and
                // an empty print model.
                Para = new SiInterfaceParameter();
                Para.Billing.SaleNo = OrderNo;
                Para.IsUseFrmYBOP = true;
                Para.OpCardType = OperType.ReadCardNumber;
                Para.IsVerifyProjectCode = true;
                Para.IsUseMixedSettle = true;
                Para.PrintModel = new YbSettlementPrintDto();
            }

            CurrentStep = YbStep.SignIn;
            StatusMessage = "正在签到...";
            onStateChanged.Invoke();

            try
            {
                // When sign-in fails, SignInStepAsync has already recorded the error, and the
                // finally block still notifies the caller.
                if (!await SignInStepAsync(onStateChanged)) return;

                // On success the busy flag drops and the operate panel opens at the ReadCard step,
                // waiting for ReadCardAsync.
                Settling = false;
                YbOperateActive = true;
                CurrentStep = YbStep.ReadCard;
                StatusMessage = "签到完成，请读卡获取参保人信息";
                return;
            }
            catch (WebViewBridgeNotAvailableException)
            {
                // This catch must stay ahead of the generic Exception catch; otherwise a missing
                // desktop bridge would be reported as "unknown" instead of "bridge".
                SetError(CurrentStep, "医保结算需在客户端运行，请使用桌面版 POS", "bridge");
            }
            catch (OperationCanceledException ex)
            {
                // Timeouts raised by RunSiCallWithTimeoutAsync already carry the step name and the
                // seconds. The step-label text is used only when the exception message is empty.
                var timeoutMsg = string.IsNullOrEmpty(ex.Message) ? GetStepLabel(CurrentStep) + "超时，请检查医保读卡器和网络连接" : ex.Message;
                SetError(CurrentStep, timeoutMsg, "network");
            }
            catch (Exception ex)
            {
                // ClassifyException returns "network" for timeout-type exceptions or messages
                // mentioning network or connection, and "unknown" otherwise.
                SetError(CurrentStep, "医保结算异常: " + ex.Message, ClassifyException(ex));
            }
            finally
            {
                onStateChanged.Invoke();
            }
        }

        public async Task ReadCardAsync(string cardType, string qrCodeOrIdNo, Action onStateChanged)
        {
            // Reading a card needs the Para left by sign-in. Without it the error is recorded at
            // the ReadCard step and nothing is called.
            if (Para == null)
            {
                SetError(YbStep.ReadCard, "签到状态丢失，请重新开始医保结算", "api");
                onStateChanged.Invoke();
                return;
            }

            ReadingCard = true;
            ErrorMessage = string.Empty;
            ErrorCategory = string.Empty;

            CurrentStep = YbStep.ReadCard;
            // Any cardType not listed, including null, falls through to social-security-card
            // reading, which matches the default in MapCardTypeToOperType.
            StatusMessage = cardType switch
            {
                "IdCard" => "正在读取身份证...",
                "ElectronicQr" => "正在解析医保电子凭证...",
                "NocardId" => "正在按无卡身份证模式读卡...",
                _ => "正在读取社保卡...",
            };
            onStateChanged.Invoke();

            try
            {
                // A false result means ReadCardWithTypeAsync has already called SetError.
                if (!await ReadCardWithTypeAsync(cardType, qrCodeOrIdNo, onStateChanged)) return;

                // Index 0 is the highest-balance account because of the sort in
                // ReadCardWithTypeAsync. With three accounts, the message asks the operator to
                // choose one.
                SelectedInsuinfoIndex = InsuinfoOptions.Count > 0 ? 0 : -1;
                StatusMessage = InsuinfoOptions.Count > 1
                    ? $"读卡成功，参保人 {PatientName}，共 {InsuinfoOptions.Count} 个参保账户，请选择"
                    : "读卡成功，参保人 " + PatientName;
                return;
            }
            catch (OperationCanceledException ex)
            {
                var timeoutMsg = string.IsNullOrEmpty(ex.Message) ? GetStepLabel(CurrentStep) + "超时" : ex.Message;
                SetError(CurrentStep, timeoutMsg, "network");
            }
            catch (Exception ex)
            {
                SetError(CurrentStep, "医保结算异常: " + ex.Message, ClassifyException(ex));
            }
            finally
            {
                // Cleared on every exit path, including the early return after a failed read.
                ReadingCard = false;
                onStateChanged.Invoke();
            }
        }

        public void SelectInsuinfo(int index, Action onStateChanged)
        {
            // An out-of-range index is ignored without notifying the caller. Only the display
            // fields change here; ApplySelectedInsuinfo writes the choice into Para before
            // pre-settlement and the queries.
            if (index < 0 || index >= InsuinfoOptions.Count) return;

            SelectedInsuinfoIndex = index;
            var selected = InsuinfoOptions[index];
            InsuranceType = MapInsuranceType(selected.insutype);
            AccountBalance = selected.balc;
            onStateChanged.Invoke();
        }

        public void SetBusinessMode(string mode, Action onStateChanged)
        {
            if (string.IsNullOrEmpty(mode)) return;
            // Only these four modes are accepted; any other value is ignored without notifying the
            // caller. ApplyBusinessModeToPara turns the stored mode into Para flags later.
            if (mode != "Pharmacy" && mode != "Outpatient" && mode != "Chronic" && mode != "Tb") return;
            BusinessMode = mode;

            // Leaving Chronic or Tb drops the chosen disease, so ApplyChronicDiseaseToPara sends
            // empty disease fields for the other modes.
            if (mode != "Chronic" && mode != "Tb")
            {
                ChronicDiseaseCode = string.Empty;
                ChronicDiseaseName = string.Empty;
            }

            onStateChanged.Invoke();
        }

        public void SetUseAcctFlag(bool useIt, Action onStateChanged)
        {
            UseAcctFlag = useIt;
            onStateChanged.Invoke();
        }

        public void SetUseWltAcct(bool useIt, Action onStateChanged)
        {
            UseWltAcct = useIt;
            onStateChanged.Invoke();
        }

        public void SetUseRxCirc(bool useIt, Action onStateChanged)
        {
            UseRxCirc = useIt;
            // Turning circulation off also clears RxNo, so the next pre-settlement sends an empty
            // HiRxno together with rx_circ_flag "0".
            if (!useIt) RxNo = string.Empty;
            onStateChanged.Invoke();
        }

        public void SetRxNo(string rxNo, Action onStateChanged)
        {
            RxNo = rxNo ?? string.Empty;
            onStateChanged.Invoke();
        }

        public void SetNocardIdNo(string idNo, Action onStateChanged)
        {
            NocardIdNo = idNo ?? string.Empty;
            onStateChanged.Invoke();
        }

        public void SetChronicDisease(string code, string name, Action onStateChanged)
        {
            ChronicDiseaseCode = code ?? string.Empty;
            ChronicDiseaseName = name ?? string.Empty;
            onStateChanged.Invoke();
        }

        public void SetIsWgr(bool isWgr, Action onStateChanged)
        {
            IsWgr = isWgr;
            onStateChanged.Invoke();
        }

        public void SetCurrentInsuplcAdmdvs(string admdvs, Action onStateChanged)
        {
            CurrentInsuplcAdmdvs = admdvs ?? string.Empty;
            onStateChanged.Invoke();
        }

        public void SetEpcQrcd(string epcQrcd, Action onStateChanged)
        {
            EpcQrcd = epcQrcd ?? string.Empty;
            onStateChanged.Invoke();
        }

        public void ClearPasswordChangeResult(Action onStateChanged) { PasswordChangeResult = string.Empty; onStateChanged.Invoke(); }
        public void ClearDiseInfoOptions(Action onStateChanged) { DiseInfoOptions = new List<DtoOutput_5301>(); onStateChanged.Invoke(); }
        public void ClearOperatorList(Action onStateChanged) { OperatorList = new List<trtinfo>(); onStateChanged.Invoke(); }

        public async Task PreSettleAsync(Action onStateChanged)
        {
            // Pre-settlement needs Para and a valid selected account. Both checks record the error
            // at the Upload step without calling the SDK.
            if (Para == null)
            {
                SetError(YbStep.Upload, "签到/读卡状态丢失，请重新开始医保结算", "api");
                onStateChanged.Invoke();
                return;
            }

            if (InsuinfoOptions.Count == 0 || SelectedInsuinfoIndex < 0 || SelectedInsuinfoIndex >= InsuinfoOptions.Count)
            {
                SetError(YbStep.Upload, "请先读卡获取参保账户", "api");
                onStateChanged.Invoke();
                return;
            }

            // The operate panel closes while pre-settlement runs. It reopens if the SDK reports an
            // error.
            YbOperateActive = false;
            Settling = true;
            ErrorMessage = string.Empty;
            ErrorCategory = string.Empty;

            CurrentStep = YbStep.Upload;
            StatusMessage = "正在预结算...";
            onStateChanged.Invoke();

            try
            {
                // The selected account, business mode, disease and flags must all be written into
                // Para before the SDK call in PreSettleStepAsync; otherwise values left from an
                // earlier attempt would be sent.
                ApplySelectedInsuinfo(InsuinfoOptions[SelectedInsuinfoIndex]);
                ApplyBusinessModeToPara();
                ApplyChronicDiseaseToPara();
                ApplyFlagsToPara();

                // On an SDK error the panel reopens so options can be changed, and the finally
                // block clears Settling.
                if (!await PreSettleStepAsync(onStateChanged))
                {
                    YbOperateActive = true;
                    return;
                }

                // PreviewReady is the gate that ConfirmSettleAsync checks, and the step moves on
                // to Settle.
                PreviewReady = true;
                CurrentStep = YbStep.Settle;
                StatusMessage = "预结算完成，请确认应付金额";
                return;
            }
            catch (OperationCanceledException ex)
            {
                var timeoutMsg = string.IsNullOrEmpty(ex.Message) ? GetStepLabel(CurrentStep) + "超时" : ex.Message;
                SetError(CurrentStep, timeoutMsg, "network");
            }
            catch (Exception ex)
            {
                SetError(CurrentStep, "医保结算异常: " + ex.Message, ClassifyException(ex));
            }
            finally
            {
                Settling = false;
                onStateChanged.Invoke();
            }
        }

        public void BackToOperatePanel(Action onStateChanged)
        {
            // The operator returns to the panel with the shown amounts and details zeroed, so old
            // figures cannot be confirmed. Para itself is not modified here; the next
            // PreSettleAsync rewrites its inputs.
            PreviewReady = false;
            YbOperateActive = true;
            CurrentStep = YbStep.ReadCard;
            MedfeeSumAmount = 0;
            FundPayAmount = 0;
            AccountPayAmount = 0;
            CashPayAmount = 0;
            ClearPreSettleDetails();
            StatusMessage = "已返回操作面板，修改选项后再次点击「预结算」";
            onStateChanged.Invoke();
        }

        /// <summary>
        /// Shared by BackToOperatePanel and Reset. It leaves the four summary amounts alone; both
        /// callers zero those themselves.
        /// </summary>
        private void ClearPreSettleDetails()
        {
            PreSettleMdtrtId = string.Empty;
            PreSettleMedinsSetlId = string.Empty;
            PreSettleInsuType = string.Empty;
            PreSettleTime = string.Empty;
            ActPayDedc = 0;
            FulamtOwnpayAmt = 0;
            PreselfpayAmt = 0;
            OverlmtSelfpay = 0;
            InscpScpAmt = 0;
            PsnPartAmt = 0;
            HifpPay = 0;
            CvlservPay = 0;
            HifesPay = 0;
            HifmiPay = 0;
            HifobPay = 0;
            MafPay = 0;
            OthPay = 0;
            AcctMulaidPay = 0;
            PreSettleBalc = 0;
        }

        // =========================================================
        // 医保操作面板业务
        // =========================================================

        /// <summary>
        /// 两病备案查询，返回当前参保人的 DtoOutput_5301 列表。
        /// </summary>
        public async Task QueryDiseInfoAsync(Action onStateChanged)
        {
            // The query needs a signed-in session and a successful card read.
            if (Para == null || !HasReadCard)
            {
                SetError(YbStep.ReadCard, "请先读卡再查询备案", "api");
                onStateChanged.Invoke();
                return;
            }

            // A wrong business mode sets the error fields directly instead of through SetError, so
            // FailedStep, Settling and StatusMessage stay unchanged.
            if (BusinessMode != "Chronic" && BusinessMode != "Tb")
            {
                ErrorMessage = "只有门诊慢特病/特病模式才能查询两病备案";
                ErrorCategory = "api";
                onStateChanged.Invoke();
                return;
            }

            DiseInfoQuerying = true;
            ErrorMessage = string.Empty;
            ErrorCategory = string.Empty;
            // The old options are emptied before the call, so a failed query never leaves an
            // earlier list on screen.
            DiseInfoOptions = new List<DtoOutput_5301>();
            StatusMessage = "正在查询两病备案...";
            onStateChanged.Invoke();

            try
            {
                // The SDK reads the selected account and the medical type from Para, so both are
                // written in before the call.
                if (SelectedInsuinfoIndex >= 0 && SelectedInsuinfoIndex < InsuinfoOptions.Count)
                {
                    ApplySelectedInsuinfo(InsuinfoOptions[SelectedInsuinfoIndex]);
                }
                ApplyBusinessModeToPara();

                Para.Output.Error = string.Empty;
                // Clearing feedetail keeps a previously picked record from being sent along with a
                // fresh query.
                Para.feedetail = null;
                var diseParams = Para;
                // The SDK updates the local through ref on the worker thread. Para takes the
                // result only after the await completes.
                await RunSiCallWithTimeoutAsync(() => Si.GetDiseInfo(ref diseParams), SdkCallTimeoutSeconds, "两病备案查询");
                Para = diseParams;

                // 多条备案时 SDK 提示前端选择，交由弹窗处理
                if (!string.IsNullOrEmpty(Para.Output.Error) && Para.Output.Error.Contains("请先在前端选择") && (Para.feedetails?.Count ?? 0) > 0)
                {
                    DiseInfoOptions = Para.feedetails.ToList();
                    Para.Output.Error = string.Empty;
                    StatusMessage = $"查询到 {DiseInfoOptions.Count} 条备案记录，请选择一条";
                    return;
                }

                if (!string.IsNullOrEmpty(Para.Output.Error))
                {
                    ErrorMessage = Para.Output.Error;
                    ErrorCategory = ClassifyError(Para.Output.Error, "两病备案查询");
                    return;
                }

                // No error and no records means the person has nothing on file, which is reported
                // as an "api" error.
                if ((Para.feedetails?.Count ?? 0) == 0)
                {
                    ErrorMessage = "未查询到该参保人的两病备案记录";
                    ErrorCategory = "api";
                    return;
                }

                DiseInfoOptions = Para.feedetails.ToList();
                StatusMessage = $"查询到 {DiseInfoOptions.Count} 条备案记录，请选择一条";
            }
            catch (OperationCanceledException ex)
            {
                ErrorMessage = string.IsNullOrEmpty(ex.Message) ? "两病备案查询超时" : ex.Message;
                ErrorCategory = "network";
            }
            catch (Exception ex)
            {
                ErrorMessage = "两病备案查询异常: " + ex.Message;
                ErrorCategory = ClassifyException(ex);
            }
            finally
            {
                DiseInfoQuerying = false;
                onStateChanged.Invoke();
            }
        }

        /// <summary>用户从列表里选定一条备案，把 dise_code/dise_name + feedetail 写回 Para。</summary>
        public void SelectDiseInfo(DtoOutput_5301 picked, Action onStateChanged)
        {
            // A null pick is ignored without notifying the caller. The chosen record goes into
            // Para.feedetail, and emptying the options closes the dialog.
            // ApplyChronicDiseaseToPara later rewrites dise_codg and dise_name from the same code
            // and name.
            if (picked == null) return;
            ChronicDiseaseCode = picked.opsp_dise_code ?? string.Empty;
            ChronicDiseaseName = picked.opsp_dise_name ?? string.Empty;

            if (Para != null)
            {
                Para.feedetail = picked;
                Para.dise_codg = ChronicDiseaseCode;
                Para.dise_name = ChronicDiseaseName;
            }

            DiseInfoOptions = new List<DtoOutput_5301>();
            StatusMessage = "已选择备案：" + ChronicDiseaseName;
            onStateChanged.Invoke();
        }

        /// <summary>
        /// 待遇查询。
        /// GetOperatorList 按 ref 传参，调用后写回 Para。
        /// </summary>
        public async Task QueryOperatorListAsync(Action onStateChanged)
        {
            // The benefit query also requires a signed-in session and a card read.
            if (Para == null || !HasReadCard)
            {
                SetError(YbStep.ReadCard, "请先读卡再查询待遇", "api");
                onStateChanged.Invoke();
                return;
            }

            OperatorListQuerying = true;
            ErrorMessage = string.Empty;
            ErrorCategory = string.Empty;
            OperatorList = new List<trtinfo>();
            StatusMessage = "正在查询人员待遇...";
            onStateChanged.Invoke();

            try
            {
                if (SelectedInsuinfoIndex >= 0 && SelectedInsuinfoIndex < InsuinfoOptions.Count)
                {
                    ApplySelectedInsuinfo(InsuinfoOptions[SelectedInsuinfoIndex]);
                }
                ApplyBusinessModeToPara();

                // 待遇查询所需的人员编号与时间范围
                Para.PersonalCode = Para.baseinfo?.psn_no ?? Para.PersonalCode;
                // The range runs from midnight today to midnight tomorrow, so exactly the current
                // calendar day is queried.
                Para.StartTime = DateTime.Today;
                Para.EndTime = DateTime.Today.AddDays(1);

                Para.Output.Error = string.Empty;
                var operatorParams = Para;
                await RunSiCallWithTimeoutAsync(() => Si.GetOperatorList(ref operatorParams), SdkCallTimeoutSeconds, "待遇查询");
                Para = operatorParams;

                if (!string.IsNullOrEmpty(Para.Output.Error))
                {
                    ErrorMessage = Para.Output.Error;
                    ErrorCategory = ClassifyError(Para.Output.Error, "待遇查询");
                    return;
                }

                // The direct cast requires listObject to be a List<object> or null; any other type
                // throws and is caught below. OfType then keeps only the trtinfo items, so a list
                // holding other types ends with zero records and no error.
                var listObject = (List<object>)Para.listObject;
                if (listObject == null || listObject.Count == 0)
                {
                    ErrorMessage = "未查询到该参保人的待遇享受记录";
                    ErrorCategory = "api";
                    return;
                }

                OperatorList = listObject.OfType<trtinfo>().ToList();
                StatusMessage = $"查询到 {OperatorList.Count} 条待遇记录";
            }
            catch (OperationCanceledException ex)
            {
                ErrorMessage = string.IsNullOrEmpty(ex.Message) ? "待遇查询超时" : ex.Message;
                ErrorCategory = "network";
            }
            catch (Exception ex)
            {
                ErrorMessage = "待遇查询异常: " + ex.Message;
                ErrorCategory = ClassifyException(ex);
            }
            finally
            {
                OperatorListQuerying = false;
                onStateChanged.Invoke();
            }
        }

        /// <summary>
        /// 修改社保卡 PIN。
        /// OpCardType 切换到修改 PIN 模式并经读卡接口执行。
        /// </summary>
        public async Task ChangePinAsync(string oldPin, string newPin, Action onStateChanged)
        {
            // PIN and password changes report every outcome through PasswordChangeResult instead
            // of ErrorMessage, so the main error display is not affected.
            if (Para == null)
            {
                PasswordChangeResult = "签到状态丢失，请重新开始医保结算";
                onStateChanged.Invoke();
                return;
            }

            // Only the new PIN is checked. A null old PIN is sent as an empty string.
            if (string.IsNullOrWhiteSpace(newPin))
            {
                PasswordChangeResult = "新 PIN 码不能为空";
                onStateChanged.Invoke();
                return;
            }

            ChangePinProcessing = true;
            PasswordChangeResult = string.Empty;
            ErrorMessage = string.Empty;
            ErrorCategory = string.Empty;
            StatusMessage = "正在修改社保卡 PIN 码，请按读卡器提示操作...";
            onStateChanged.Invoke();

            try
            {
                // Changing the PIN reuses the card-read entry point GetRemainAmount with
                // OpCardType switched. The finally block switches it back so a later call does not
                // run in PIN mode.
                Para.OpCardType = OperType.ChangePin;
                Para.IsUseFrmYBOP = true;
                Para.Password = oldPin ?? string.Empty;
                Para.NewPassword = newPin;

                Para.Output.Error = string.Empty;
                // Clearing Message ensures that any success text shown comes from this call alone.
                Para.Output.Message = string.Empty;
                var pinParams = Para;
                await RunSiCallWithTimeoutAsync(() => Si.GetRemainAmount(ref pinParams), SdkCallTimeoutSeconds, "修改 PIN");
                Para = pinParams;

                if (!string.IsNullOrEmpty(Para.Output.Error))
                {
                    PasswordChangeResult = Para.Output.Error;
                    return;
                }

                // The SDK's own message is shown when it has one; otherwise a fixed success text
                // is used.
                PasswordChangeResult = string.IsNullOrEmpty(Para.Output.Message) ? "修改社保卡 PIN 码成功" : Para.Output.Message;
                StatusMessage = "PIN 码修改完成";
            }
            catch (OperationCanceledException ex)
            {
                PasswordChangeResult = string.IsNullOrEmpty(ex.Message) ? "修改 PIN 超时" : ex.Message;
            }
            catch (Exception ex)
            {
                PasswordChangeResult = "修改 PIN 异常: " + ex.Message;
            }
            finally
            {
                // 修改 PIN 后切回默认读卡模式
                if (Para != null) Para.OpCardType = OperType.ReadCardNumber;
                ChangePinProcessing = false;
                onStateChanged.Invoke();
            }
        }

        /// <summary>
        /// 修改线上密码。
        /// OpCardType 切换到修改密码模式并经读卡接口执行。
        /// </summary>
        public async Task ChangePassAsync(string oldPass, string newPass, Action onStateChanged)
        {
            if (Para == null)
            {
                PasswordChangeResult = "签到状态丢失，请重新开始医保结算";
                onStateChanged.Invoke();
                return;
            }

            if (string.IsNullOrWhiteSpace(newPass))
            {
                PasswordChangeResult = "新密码不能为空";
                onStateChanged.Invoke();
                return;
            }

            ChangePassProcessing = true;
            PasswordChangeResult = string.Empty;
            ErrorMessage = string.Empty;
            ErrorCategory = string.Empty;
            StatusMessage = "正在修改线上密码...";
            onStateChanged.Invoke();

            try
            {
                // This is the same pattern as the PIN change, but in password mode through the
                // same GetRemainAmount entry point.
                Para.OpCardType = OperType.ChangePassword;
                Para.IsUseFrmYBOP = true;
                Para.Password = oldPass ?? string.Empty;
                Para.NewPassword = newPass;

                Para.Output.Error = string.Empty;
                Para.Output.Message = string.Empty;
                var passParams = Para;
                await RunSiCallWithTimeoutAsync(() => Si.GetRemainAmount(ref passParams), SdkCallTimeoutSeconds, "修改密码");
                Para = passParams;

                if (!string.IsNullOrEmpty(Para.Output.Error))
                {
                    PasswordChangeResult = Para.Output.Error;
                    return;
                }

                PasswordChangeResult = string.IsNullOrEmpty(Para.Output.Message) ? "修改密码完成" : Para.Output.Message;
                StatusMessage = "线上密码修改完成";
            }
            catch (OperationCanceledException ex)
            {
                PasswordChangeResult = string.IsNullOrEmpty(ex.Message) ? "修改密码超时" : ex.Message;
            }
            catch (Exception ex)
            {
                PasswordChangeResult = "修改密码异常: " + ex.Message;
            }
            finally
            {
                // The default read mode is restored on every path, as in ChangePinAsync.
                if (Para != null) Para.OpCardType = OperType.ReadCardNumber;
                ChangePassProcessing = false;
                onStateChanged.Invoke();
            }
        }

        /// <summary>
        /// 处方电子二维码解码 + 处方下载，成功后弹出处方预览供核对。
        /// </summary>
        public async Task FlowRxAsync(Action onStateChanged)
        {
            // The flow needs a card read and pasted QR content. Both checks set only the error
            // fields, not FailedStep.
            if (Para == null || !HasReadCard)
            {
                ErrorMessage = "请先读卡再流转处方";
                ErrorCategory = "api";
                onStateChanged.Invoke();
                return;
            }

            if (string.IsNullOrWhiteSpace(EpcQrcd))
            {
                ErrorMessage = "请先粘贴医保电子处方二维码内容";
                ErrorCategory = "api";
                onStateChanged.Invoke();
                return;
            }

            RxFlowing = true;
            ErrorMessage = string.Empty;
            ErrorCategory = string.Empty;
            // Cleared up front so a failed flow does not show the previous prescription number.
            LastRxNo = string.Empty;
            StatusMessage = "正在解码处方二维码...";
            onStateChanged.Invoke();

            try
            {
                // The flow has two stages. The decode must produce both AuthRxno and EpcToken, and
                // the download then runs on the Para updated by the decode and must produce
                // HiRxno.
                Para.EpcQrcd = EpcQrcd;
                Para.Output.Error = string.Empty;
                var rxParams = Para;
                await RunSiCallWithTimeoutAsync(() => Si.RxQrcdDecode(ref rxParams), SdkCallTimeoutSeconds, "处方二维码解码");
                Para = rxParams;

                if (!string.IsNullOrEmpty(Para.Output.Error))
                {
                    ErrorMessage = Para.Output.Error;
                    ErrorCategory = ClassifyError(Para.Output.Error, "处方解码");
                    return;
                }

                if (string.IsNullOrEmpty(Para.AuthRxno) || string.IsNullOrEmpty(Para.EpcToken))
                {
                    ErrorMessage = "处方二维码解码未返回授权信息";
                    ErrorCategory = "api";
                    return;
                }

                StatusMessage = "正在下载处方文件...";
                // The caller is notified between the two SDK calls so the status text changes to
                // the download stage.
                onStateChanged.Invoke();

                rxParams = Para;
                await RunSiCallWithTimeoutAsync(() => Si.RxInfoDld(ref rxParams), SdkCallTimeoutSeconds, "处方下载");
                Para = rxParams;

                if (!string.IsNullOrEmpty(Para.Output.Error))
                {
                    ErrorMessage = Para.Output.Error;
                    ErrorCategory = ClassifyError(Para.Output.Error, "处方下载");
                    return;
                }

                if (string.IsNullOrEmpty(Para.HiRxno))
                {
                    ErrorMessage = "处方下载未返回处方号";
                    ErrorCategory = "api";
                    return;
                }

                // 构造弹窗预览数据（供用户核对处方详情）
                RxPreview = BuildRxPreview(Para);
                RxPreviewVisible = true;

                StatusMessage = "处方下载成功，请核对处方详情";
            }
            catch (OperationCanceledException ex)
            {
                ErrorMessage = string.IsNullOrEmpty(ex.Message) ? "处方流转超时" : ex.Message;
                ErrorCategory = "network";
            }
            catch (Exception ex)
            {
                ErrorMessage = "处方流转异常: " + ex.Message;
                ErrorCategory = ClassifyException(ex);
            }
            finally
            {
                RxFlowing = false;
                onStateChanged.Invoke();
            }
        }

        /// <summary>用户在预览弹窗里点"确认流转"，回填 Para.HiRxno 供预结算使用，保存 PDF。</summary>
        public Task ConfirmRxPreviewAsync(Action onStateChanged)
        {
            // This method completes synchronously. Without a preview or a prescription number, it
            // only notifies the caller.
            if (RxPreview == null || string.IsNullOrEmpty(RxPreview.HiRxno))
            {
                onStateChanged.Invoke();
                return Task.CompletedTask;
            }

            // The number becomes RxNo and circulation is switched on, so ApplyFlagsToPara sends
            // rx_circ_flag "1" and this HiRxno at the next pre-settlement.
            LastRxNo = RxPreview.HiRxno;
            RxNo = RxPreview.HiRxno;
            UseRxCirc = true;

            if (Para != null)
            {
                Para.HiRxno = RxPreview.HiRxno;
                // RxSpdInfo joins the prescription number and the check serial with a hyphen. For
                // example, "R1" and "B9" give "R1-B9", and a null serial gives "R1-".
                var custBizSn = Para.RxChkBizSn ?? string.Empty;
                Para.RxSpdInfo = RxPreview.HiRxno + "-" + custBizSn;
            }

            // Saving the PDF never throws. On failure, the preview's PdfRelativeUrl is empty.
            TrySaveRxPdf(RxPreview);

            RxPreviewVisible = false;
            StatusMessage = "处方流转成功，处方号：" + LastRxNo;
            onStateChanged.Invoke();
            return Task.CompletedTask;
        }

        public void CancelRxPreview(Action onStateChanged)
        {
            // Cancelling undoes the adoption in Para and the flags, and empties EpcQrcd so the QR
            // content must be pasted again before another flow.
            RxPreview = null;
            RxPreviewVisible = false;
            LastRxNo = string.Empty;
            UseRxCirc = false;

            if (Para != null)
            {
                Para.HiRxno = string.Empty;
                Para.RxSpdInfo = string.Empty;
            }

            EpcQrcd = string.Empty;
            StatusMessage = "已取消处方流转";
            onStateChanged.Invoke();
        }

        private YbRxPreviewDto BuildRxPreview(SiInterfaceParameter para)
        {
            var dto = new YbRxPreviewDto
            {
                HiRxno = para.HiRxno ?? string.Empty,
                RxTraceCode = para.RxTraceCode ?? string.Empty
            };

            // The download payload in Para.Obj must be a Newtonsoft JToken. Otherwise the preview
            // holds only the prescription number and the trace code.
            if (para.Obj is not Newtonsoft.Json.Linq.JToken root)
            {
                return dto;
            }

            // Fields are read by their camelCase keys, and a missing key becomes an empty string.
            // The exceptions are LongRxFlag, which defaults to "0", and FileSuffix, which defaults
            // to "pdf".
            dto.FixmedinsCode = root["fixmedinsCode"]?.ToString() ?? string.Empty;
            dto.FixmedinsName = root["fixmedinsName"]?.ToString() ?? string.Empty;
            dto.PrscTime = root["prscTime"]?.ToString() ?? string.Empty;
            dto.PrscDeptName = root["prscDeptName"]?.ToString() ?? string.Empty;
            dto.ValiEndTime = root["valiEndTime"]?.ToString() ?? string.Empty;
            dto.LongRxFlag = root["longRxFlag"]?.ToString() ?? "0";
            dto.FileSuffix = root["fileSuffix"]?.ToString() ?? "pdf";

            var otp = root["rxOtpinfo"];
            // Patient data comes from the rxOtpinfo object when it exists, or otherwise from the
            // card read. In both branches the age is parsed with TryParse, so a non-numeric value
            // gives 0.
            if (otp is not null && otp.Type == Newtonsoft.Json.Linq.JTokenType.Object)
            {
                dto.PatnName = otp["patnName"]?.ToString() ?? string.Empty;
                decimal.TryParse(otp["patnAge"]?.ToString(), out var patnAge);
                dto.PatnAge = patnAge;
                dto.PatnGender = otp["gend"]?.ToString() ?? string.Empty;
                dto.MedType = otp["medType"]?.ToString() ?? string.Empty;
                dto.OtpIptFlag = otp["otpIptFlag"]?.ToString() ?? string.Empty;
                dto.MaindiagCode = otp["maindiagCode"]?.ToString() ?? string.Empty;
                dto.MaindiagName = otp["maindiagName"]?.ToString() ?? string.Empty;
                dto.DiseCondDscr = otp["diseCondDscr"]?.ToString() ?? string.Empty;
                dto.AlgsHis = otp["algsHis"]?.ToString() ?? string.Empty;
            }
            else
            {
                dto.PatnName = string.IsNullOrEmpty(PatientName) ? string.Empty : PatientName;
                decimal.TryParse(PatientAge, out var patnAge);
                dto.PatnAge = patnAge;
                dto.PatnGender = PatientGender ?? string.Empty;
            }

            // A rxDetlList that is not an array is skipped, leaving no drug rows. Each entry
            // becomes one row, and its four numeric fields parse to 0 when missing or non-numeric.
            var detlList = root["rxDetlList"] as Newtonsoft.Json.Linq.JArray;
            if (detlList is not null)
            {
                foreach (var item in detlList)
                {
                    decimal.TryParse(item["drugCnt"]?.ToString(), out var drugCnt);
                    decimal.TryParse(item["sinDoscnt"]?.ToString(), out var sinDoscnt);
                    decimal.TryParse(item["medcDays"]?.ToString(), out var medcDays);
                    decimal.TryParse(item["drugTotlcnt"]?.ToString(), out var drugTotlcnt);

                    dto.Drugs.Add(new YbRxDrugDto
                    {
                        MedListCodg = item["medListCodg"]?.ToString() ?? string.Empty,
                        FixmedinsHilistId = item["fixmedinsHilistId"]?.ToString() ?? string.Empty,
                        DrugProdname = item["drugProdname"]?.ToString() ?? string.Empty,
                        DrugGenname = item["drugGenname"]?.ToString() ?? string.Empty,
                        DrugDosform = item["drugDosform"]?.ToString() ?? string.Empty,
                        DrugSpec = item["drugSpec"]?.ToString() ?? string.Empty,
                        PrdrName = item["prdrName"]?.ToString() ?? string.Empty,
                        DrugCnt = drugCnt,
                        DrugDosunt = item["drugDosunt"]?.ToString() ?? string.Empty,
                        SinDoscnt = sinDoscnt,
                        SinDosunt = item["sinDosunt"]?.ToString() ?? string.Empty,
                        UsedFrquCodg = item["usedFrquCodg"]?.ToString() ?? string.Empty,
                        UsedFrquName = item["usedFrquName"]?.ToString() ?? string.Empty,
                        MedcWayDscr = item["medcWayDscr"]?.ToString() ?? string.Empty,
                        MedcBegntime = item["medcBegntime"]?.ToString() ?? string.Empty,
                        MedcEndtime = item["medcEndtime"]?.ToString() ?? string.Empty,
                        MedcDays = medcDays,
                        DrugTotlcnt = drugTotlcnt,
                        DrugTotlcntEmp = item["drugTotlcntEmp"]?.ToString() ?? string.Empty,
                        BasMednFlag = item["basMednFlag"]?.ToString() ?? string.Empty,
                        OtcFlag = item["otcFlag"]?.ToString() ?? string.Empty,
                        RxItemTypeName = item["rxItemTypeName"]?.ToString() ?? string.Empty
                    });
                }
            }

            return dto;
        }

        /// <summary>
        /// 流转成功后把医保返回的 PDF（base64）按"患者_处方号_yyyyMMddHHmmss.pdf"命名落地，
        /// 并回填到 PreviewDto.PdfRelativeUrl 给 Blazor 预览。无 PDF 时不阻断流程。
        /// </summary>
        private void TrySaveRxPdf(YbRxPreviewDto preview)
        {
            try
            {
                // Nothing is saved without base64 content in RxFile or a web root. PdfRelativeUrl
                // is then left unset.
                if (Para == null || string.IsNullOrEmpty(Para.RxFile) || WebEnv == null || string.IsNullOrEmpty(WebEnv.WebRootPath))
                {
                    return;
                }

                var folder = System.IO.Path.Combine(WebEnv.WebRootPath, RxPdfFolderName);
                if (!System.IO.Directory.Exists(folder))
                {
                    System.IO.Directory.CreateDirectory(folder);
                }

                // The name is built as patient_prescription_time.suffix. An empty patient name
                // becomes a fixed label, and the time is the fourteen-digit yyyyMMddHHmmss form of
                // PrscTime, or fourteen zeros when PrscTime does not parse. For example, name
                // "A/B", prescription "R1" and an unparseable time give
                // "A_B_R1_00000000000000.pdf".
                var patnName = string.IsNullOrEmpty(preview.PatnName) ? "处方" : preview.PatnName;
                // 时间戳取开方时间，无法解析时用 "00000000000000"
                var tsPart = "00000000000000";
                if (DateTime.TryParse(preview.PrscTime, out var prscTime))
                {
                    tsPart = prscTime.ToString("yyyyMMddHHmmss");
                }
                var suffix = string.IsNullOrEmpty(preview.FileSuffix) ? "pdf" : preview.FileSuffix;
                var fileName = $"{SanitizeFileName(patnName)}_{preview.HiRxno}_{tsPart}.{suffix}";
                var fullPath = System.IO.Path.Combine(folder, fileName);

                // An existing file is kept and not rewritten, so confirming the same prescription
                // again reuses the saved file.
                if (!System.IO.File.Exists(fullPath))
                {
                    var bytes = Convert.FromBase64String(Para.RxFile);
                    System.IO.File.WriteAllBytes(fullPath, bytes);
                }

                // The URL sits under the web root's folder. EscapeDataString percent-encodes the
                // file name, so non-ASCII patient names still form a valid link.
                preview.PdfRelativeUrl = "/" + RxPdfFolderName + "/" + Uri.EscapeDataString(fileName);
            }
            catch
            {
                // 软失败：base64 解码或文件写入错误不阻断流程，仅留空 URL
                preview.PdfRelativeUrl = string.Empty;
            }
        }

        private static string SanitizeFileName(string raw)
        {
            // An empty input becomes "_", and each character that the platform forbids in file
            // names becomes '_'. For example, on Windows "a:b?" becomes "a_b_".
            if (string.IsNullOrEmpty(raw)) return "_";
            var invalidChars = System.IO.Path.GetInvalidFileNameChars();
            foreach (var c in invalidChars)
            {
                raw = raw.Replace(c, '_');
            }
            return raw;
        }

        public async Task ConfirmSettleAsync(Action onStateChanged)
        {
            // Settlement requires a finished pre-settlement.
            if (Para == null || !PreviewReady)
            {
                SetError(YbStep.Settle, "预结算未完成，请先点击'开始医保结算'", "api");
                onStateChanged.Invoke();
                return;
            }

            Settling = true;
            // PreviewReady is cleared at once, so a second confirm is rejected while this runs.
            // Every failure path below sets it back to true.
            PreviewReady = false;
            ErrorMessage = string.Empty;
            ErrorCategory = string.Empty;
            CurrentStep = YbStep.Settle;
            StatusMessage = "正在提交费用明细并结算...";
            onStateChanged.Invoke();

            // False means either the warning dialog is waiting for the pharmacist or an error was
            // recorded. Settlement runs only when the audit passes.
            if (!await RunPreSettleDurGateAsync(onStateChanged))
                return;

            await DoSettleCoreAsync(onStateChanged);
        }

        /// <summary>事前审核（PreCalcSaleDrugAmount）；有用药提醒时弹出处置弹窗。返回 true 继续 DoSettleCoreAsync，false 表示等待弹窗确认或失败。</summary>
        private async Task<bool> RunPreSettleDurGateAsync(Action onStateChanged)
        {
            try
            {
                Para.Output.Error = string.Empty;
                var preSettleParams = Para;
                await RunSiCallWithTimeoutAsync(() => Si.PreCalcSaleDrugAmount(ref preSettleParams), SdkCallTimeoutSeconds, "事前审核");
                Para = preSettleParams;

                // A warning is signalled by IsPreSettleDone being false while warn_rslt_id is set.
                // This check comes before the error check, so any error text that comes with a
                // warning is cleared and the dialog shows Output.Message. PreviewReady comes back
                // so the dialog can either continue or cancel.
                if (!Para.IsPreSettleDone && !string.IsNullOrWhiteSpace(Para.warn_rslt_id))
                {
                    PreSettleWarnText = Para.Output.Message ?? string.Empty;
                    PreSettleWarnVisible = true;
                    Para.Output.Error = string.Empty;
                    Settling = false;
                    PreviewReady = true;
                    StatusMessage = "存在用药提醒，请药师处置后继续";
                    onStateChanged.Invoke();
                    return false;
                }

                // A plain SDK error stops settlement. PreviewReady is restored after SetError
                // cleared it, so confirm can be pressed again.
                if (!string.IsNullOrEmpty(Para.Output.Error))
                {
                    SetError(YbStep.Settle, Para.Output.Error, ClassifyError(Para.Output.Error, "事前审核"));
                    Settling = false;
                    PreviewReady = true;
                    onStateChanged.Invoke();
                    return false;
                }

                return true;
            }
            catch (WebViewBridgeNotAvailableException)
            {
                // Each failure exit from the gate restores Settling and PreviewReady and notifies
                // the caller, because no finally block does this here.
                SetError(CurrentStep, "医保结算需在客户端运行，请使用桌面版 POS", "bridge");
                Settling = false;
                PreviewReady = true;
                onStateChanged.Invoke();
                return false;
            }
            catch (OperationCanceledException ex)
            {
                var timeoutMsg = string.IsNullOrEmpty(ex.Message)
                    ? GetStepLabel(CurrentStep) + "超时，请检查医保中心网络连接"
                    : ex.Message;
                SetError(CurrentStep, timeoutMsg, "network");
                Settling = false;
                PreviewReady = true;
                onStateChanged.Invoke();
                return false;
            }
            catch (Exception ex)
            {
                SetError(CurrentStep, "事前审核异常: " + ex.Message, ClassifyException(ex));
                Settling = false;
                PreviewReady = true;
                onStateChanged.Invoke();
                return false;
            }
        }

        /// <summary>把药师选择的处置方式回传事前审核，成功后继续结算。</summary>
        public async Task ConfirmPreSettleWarningAsync(string dspoWay, string dspoWayRea, Action onStateChanged)
        {
            // With no Para the method returns without notifying the caller, and the dialog stays
            // in its current state.
            if (Para == null) return;
            PreSettleWarnVisible = false;

            // The pharmacist's disposition and reason go into Para, and the audit is called again
            // through the ISiInterfaceUtility interface, which Si must implement.
            Para.dspo_way = dspoWay;
            Para.dspo_way_rea = dspoWayRea;

            Settling = true;
            PreviewReady = false;
            ErrorMessage = string.Empty;
            ErrorCategory = string.Empty;
            CurrentStep = YbStep.Settle;
            StatusMessage = "正在反馈用药处置并结算...";
            onStateChanged.Invoke();

            try
            {
                Para.Output.Error = string.Empty;
                var feedbackParams = Para;
                await RunSiCallWithTimeoutAsync(
                    () => ((ISiInterfaceUtility)Si).PreCalcSaleDrugAmount(ref feedbackParams),
                    SdkCallTimeoutSeconds, "事前反馈");
                Para = feedbackParams;

                // After the feedback call only the error text is checked. With no error, control
                // falls through to settlement.
                if (!string.IsNullOrEmpty(Para.Output.Error))
                {
                    SetError(YbStep.Settle, Para.Output.Error, ClassifyError(Para.Output.Error, "事前审核"));
                    Settling = false;
                    PreviewReady = true;
                    onStateChanged.Invoke();
                    return;
                }
                // 反馈成功，进入结算
            }
            catch (WebViewBridgeNotAvailableException)
            {
                SetError(CurrentStep, "医保结算需在客户端运行，请使用桌面版 POS", "bridge");
                Settling = false;
                PreviewReady = true;
                onStateChanged.Invoke();
                return;
            }
            catch (OperationCanceledException ex)
            {
                var timeoutMsg = string.IsNullOrEmpty(ex.Message)
                    ? GetStepLabel(CurrentStep) + "超时，请检查医保中心网络连接"
                    : ex.Message;
                SetError(CurrentStep, timeoutMsg, "network");
                Settling = false;
                PreviewReady = true;
                onStateChanged.Invoke();
                return;
            }
            catch (Exception ex)
            {
                SetError(CurrentStep, "事前反馈异常: " + ex.Message, ClassifyException(ex));
                Settling = false;
                PreviewReady = true;
                onStateChanged.Invoke();
                return;
            }

            await DoSettleCoreAsync(onStateChanged);
        }

        /// <summary>用户取消预结算审查弹窗（返回按钮也走这里）。</summary>
        public void CancelPreSettleWarning(Action onStateChanged)
        {
            // Clearing the warning id, the disposition and IsPreSettleDone makes the next
            // ConfirmSettleAsync run the audit from the start. PreviewReady is restored so
            // settlement can be confirmed again.
            PreSettleWarnVisible = false;
            Settling = false;
            PreviewReady = true;
            StatusMessage = "已返回，请修改后重新结算";
            if (Para != null)
            {
                Para.warn_rslt_id = string.Empty;
                Para.dspo_way = string.Empty;
                Para.dspo_way_rea = string.Empty;
                Para.IsPreSettleDone = false;
                Para.Output.Message = string.Empty;
            }
            onStateChanged.Invoke();
        }

        /// <summary>结算主调用（CalcSaleDrugAmount），从 ConfirmSettleAsync 抽出供弹窗路径复用。</summary>
        private async Task DoSettleCoreAsync(Action onStateChanged)
        {
            try
            {
                Para.Output.Error = string.Empty;
                var settleParams = Para;
                await RunSiCallWithTimeoutAsync(() => Si.CalcSaleDrugAmount(ref settleParams), SdkCallTimeoutSeconds, "结算");
                Para = settleParams;

                if (!string.IsNullOrEmpty(Para.Output.Error))
                {
                    // If the error comes with a settlement id or a visit id (the visit id falls
                    // back to HospitalNumber), the center may already have recorded the charge.
                    // The message then warns against retrying and points to manual reversal.
                    var settleError = Para.Output.Error;
                    var setlIdForFlag = Para.Output.setlinfo?.setl_id;
                    var mdtrtIdForFlag = Para.Output.setlinfo?.mdtrt_id ?? Para.HospitalNumber;
                    if (!string.IsNullOrEmpty(setlIdForFlag) || !string.IsNullOrEmpty(mdtrtIdForFlag))
                    {
                        settleError += "\r\n注意：本次结算医保中心可能已记账，请勿直接重试结算；"
                                       + "如需作废请到「退费 → 医保冲正」用待冲正记录人工冲正。";
                    }
                    SetError(YbStep.Settle, settleError, ClassifyError(settleError, "结算"));
                    // SetError cleared PreviewReady; restoring it keeps the confirmed amounts
                    // available.
                    PreviewReady = true;
                    onStateChanged.Invoke();
                    return;
                }

                // Final amounts replace the pre-settlement figures. The settlement number prefers
                // setl_id, then Para.SettlementNumber, then empty.
                if (Para.Output.setlinfo != null)
                {
                    var setl = Para.Output.setlinfo;
                    FundPayAmount = ParseDecimal(setl.fund_pay_sumamt);
                    AccountPayAmount = ParseDecimal(setl.acct_pay);
                    CashPayAmount = ParseDecimal(setl.psn_cash_pay);
                    SettlementNo = setl.setl_id?.ToString() ?? Para.SettlementNumber ?? string.Empty;
                }
                else if (!string.IsNullOrEmpty(Para.SettlementNumber))
                {
                    SettlementNo = Para.SettlementNumber;
                }

                // The finally block clears Settling. SettlementDone then stays true until Reset.
                CurrentStep = YbStep.Done;
                SettlementDone = true;
                StatusMessage = "结算完成";
            }
            catch (WebViewBridgeNotAvailableException)
            {
                SetError(CurrentStep, "医保结算需在客户端运行，请使用桌面版 POS", "bridge");
                PreviewReady = true;
                return;
            }
            catch (OperationCanceledException ex)
            {
                // A timeout always gets the may-already-be-recorded warning, because the SDK call
                // is not stopped and may still finish at the center.
                var timeoutMsg = string.IsNullOrEmpty(ex.Message)
                    ? GetStepLabel(CurrentStep) + "超时，请检查医保中心网络连接"
                    : ex.Message;
                SetError(CurrentStep, timeoutMsg + "\r\n注意：本次结算医保中心可能已记账，请勿直接重试结算；"
                                       + "如需作废请到「退费 → 医保冲正」用待冲正记录人工冲正。", "network");
                PreviewReady = true;
                return;
            }
            catch (Exception ex)
            {
                SetError(CurrentStep, "医保结算异常: " + ex.Message, ClassifyException(ex));
                PreviewReady = true;
                return;
            }
            finally
            {
                Settling = false;
                onStateChanged.Invoke();
            }
        }

        private async Task<bool> SignInStepAsync(Action onStateChanged)
        {
            CurrentStep = YbStep.SignIn;
            StatusMessage = "正在签到...";
            onStateChanged.Invoke();

            // Input.infno selects the sign-in transaction. Login returns the sign number, which
            // the lambda assigns on the worker thread and which is read here after the await.
            var p = Para;
            p.Input.infno = "1901";
            p.Output.Error = string.Empty;
            string signNo = string.Empty;
            await RunSiCallWithTimeoutAsync(
                () => signNo = Si.Login(ref p),
                SdkCallTimeoutSeconds, "签到");
            Para = p;

            // An SDK error is checked first. A call that reports no error but returns no sign
            // number is treated as a gateway configuration problem.
            if (!string.IsNullOrEmpty(Para.Output.Error))
            {
                SetError(YbStep.SignIn, Para.Output.Error, ClassifyError(Para.Output.Error, "签到"));
                onStateChanged.Invoke();
                return false;
            }

            // Login 直接返回签到号
            if (string.IsNullOrEmpty(signNo))
            {
                SetError(YbStep.SignIn, "医保签到未返回 sign_no，请检查医保网关配置", "api");
                onStateChanged.Invoke();
                return false;
            }

            // sign_no in Para is what CanRetryFromFailed checks. The copy on CurrentUser is
            // best-effort: any exception while writing it is swallowed.
            Para.sign_no = signNo;
            try
            {
                if (CurrentUser != null) CurrentUser.SignNo = signNo;
            }
            catch
            {
                // CurrentUser 写回失败不阻塞签到流程
            }
            return true;
        }

        private async Task<bool> ReadCardWithTypeAsync(string cardType, string qrCodeOrIdNo, Action onStateChanged)
        {
            Para.IsUseFrmYBOP = true;
            Para.OpCardType = MapCardTypeToOperType(cardType);
            // QR content is sent only in ElectronicQr mode. The ID number is sent as both INumber
            // and mdtrt_cert_no in NocardId mode. Empty input leaves whatever Para already held.
            if (cardType == "ElectronicQr" && !string.IsNullOrEmpty(qrCodeOrIdNo))
            {
                Para.QRCode = qrCodeOrIdNo;
            }
            else if (cardType == "NocardId" && !string.IsNullOrEmpty(qrCodeOrIdNo))
            {
                Para.INumber = qrCodeOrIdNo;
                Para.mdtrt_cert_no = qrCodeOrIdNo;
            }

            Para.Output.Error = string.Empty;
            var cardParams = Para;
            await RunSiCallWithTimeoutAsync(() => Si.GetRemainAmount(ref cardParams), SdkCallTimeoutSeconds, "读卡");
            Para = cardParams;

            // Failures are checked in order: SDK error, missing person information ("cardreader"),
            // then no accounts ("api").
            if (!string.IsNullOrEmpty(Para.Output.Error))
            {
                SetError(YbStep.ReadCard, Para.Output.Error, ClassifyError(Para.Output.Error, "读卡"));
                onStateChanged.Invoke();
                return false;
            }

            if (Para.baseinfo == null)
            {
                SetError(YbStep.ReadCard, "没有获取到参保人基本信息，请确认卡已正确插入或二维码有效", "cardreader");
                onStateChanged.Invoke();
                return false;
            }

            if (Para.insuinfos == null || Para.insuinfos.Count == 0)
            {
                SetError(YbStep.ReadCard, "没有获取到参保账户信息", "api");
                onStateChanged.Invoke();
                return false;
            }

            // Identity values are copied into the Para fields that later calls read. The
            // certificate type defaults to "01" in Para when absent, while PatientCertType shows
            // empty, and INumber is overwritten with the card's certificate number.
            Para.PersonalCode = Para.baseinfo.psn_no ?? string.Empty;
            Para.SsNumber = Para.baseinfo.psn_no ?? string.Empty;
            Para.Name = Para.baseinfo.psn_name ?? string.Empty;
            Para.Sex = Para.baseinfo.gend ?? string.Empty;
            Para.Age = Para.baseinfo.age ?? string.Empty;
            Para.psn_cert_type = Para.baseinfo.psn_cert_type ?? "01";
            Para.certno = Para.baseinfo.certno ?? string.Empty;
            Para.INumber = Para.baseinfo.certno ?? string.Empty;

            // Accounts are sorted by balance, highest first, and written back into Para, so
            // indexes in InsuinfoOptions match Para.insuinfos. For example, balances 10, 250 and 0
            // become 250, 10 and 0.
            InsuinfoOptions = Para.insuinfos
                .OrderByDescending(x => x.balc)
                .ToList();
            Para.insuinfos = InsuinfoOptions;

            PatientName = Para.baseinfo.psn_name ?? string.Empty;
            PatientCertNo = Para.baseinfo.certno ?? string.Empty;
            PatientGender = Para.baseinfo.gend ?? string.Empty;
            PatientAge = Para.baseinfo.age?.ToString() ?? string.Empty;
            PatientPsnNo = Para.baseinfo.psn_no ?? string.Empty;
            PatientCertType = Para.baseinfo.psn_cert_type ?? string.Empty;

            // 扩展字段按名称读取，baseinfo 不含时留空
            PatientNaty = TryGetBaseinfoField("naty");
            PatientBrdy = TryGetBaseinfoField("brdy");

            // The account check above guarantees at least one entry here, so the display starts
            // with the highest-balance account.
            if (InsuinfoOptions.Count > 0)
            {
                InsuranceType = MapInsuranceType(InsuinfoOptions[0].insutype);
                AccountBalance = InsuinfoOptions[0].balc;
            }

            onStateChanged.Invoke();
            return true;
        }

        private static OperType MapCardTypeToOperType(string cardType) => cardType switch
        {
            "IdCard" => OperType.ReadCardIDCard,
            "ElectronicQr" => OperType.ScanElectronicQRCode,
            "NocardId" => OperType.NoCardInputIDCard,
            _ => OperType.ReadCardNumber,
        };

        /// <summary>
        /// Looks up a public property by its exact name. A null baseinfo, a missing property or any
        /// reflection exception all give an empty string.
        /// </summary>
        private string TryGetBaseinfoField(string fieldName)
        {
            try
            {
                var bi = Para?.baseinfo;
                if (bi == null) return string.Empty;
                var prop = bi.GetType().GetProperty(fieldName);
                if (prop == null) return string.Empty;
                return prop.GetValue(bi)?.ToString() ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        private void ApplySelectedInsuinfo(insuinfo selected)
        {
            if (Para == null || selected == null) return;
            Para.insuinfo = selected;
            Para.insutype = selected.insutype ?? string.Empty;
            // When CurrentInsuplcAdmdvs is set, it overrides the insured region stored on the
            // account.
            Para.insuplc_admdvs = !string.IsNullOrEmpty(CurrentInsuplcAdmdvs) ? CurrentInsuplcAdmdvs : (selected.insuplc_admdvs ?? string.Empty);
            Para.PersonCategory = selected.psn_type ?? string.Empty;

            InsuranceType = MapInsuranceType(selected.insutype);
            AccountBalance = selected.balc;
        }

        private void ApplyBusinessModeToPara()
        {
            if (Para == null) return;

            // Each mode sets the three type flags and med_type. Chronic and Tb both use
            // med_type_mtmm, and Tb also sets IsTb. Outpatient writes "11" into med_type_ydgy
            // itself, so that value stays in Para for later Pharmacy selections until
            // StartPreSettleAsync builds a new Para. A mode not listed is handled like Pharmacy.
            switch (BusinessMode)
            {
                case "Outpatient":
                    Para.IsPtmz = true;
                    Para.IsMtmm = false;
                    Para.IsTb = false;
                    Para.med_type_ydgy = "11";
                    Para.med_type = Para.med_type_ydgy;
                    break;
                case "Chronic":
                    Para.IsPtmz = false;
                    Para.IsMtmm = true;
                    Para.IsTb = false;
                    Para.med_type = Para.med_type_mtmm;
                    break;
                case "Tb":
                    Para.IsPtmz = false;
                    Para.IsMtmm = true;
                    Para.IsTb = true;
                    Para.med_type = Para.med_type_mtmm;
                    break;
                case "Pharmacy":
                default:
                    Para.IsPtmz = false;
                    Para.IsMtmm = false;
                    Para.IsTb = false;
                    Para.med_type = Para.med_type_ydgy;
                    break;
            }
        }

        private void ApplyChronicDiseaseToPara()
        {
            if (Para == null) return;
            Para.dise_codg = ChronicDiseaseCode ?? string.Empty;
            Para.dise_name = ChronicDiseaseName ?? string.Empty;
        }

        private void ApplyFlagsToPara()
        {
            if (Para == null) return;
            // The flags are sent as the strings "1" and "0".
            Para.acct_used_flag = UseAcctFlag ? "1" : "0";
            Para.rx_circ_flag = UseRxCirc ? "1" : "0";
            Para.HiRxno = RxNo ?? string.Empty;
            Para.IsWgr = IsWgr;
        }

        private async Task<bool> PreSettleStepAsync(Action onStateChanged)
        {
            CurrentStep = YbStep.Upload;
            StatusMessage = "正在预结算...";
            onStateChanged.Invoke();

            // Sale lines are rebuilt from Details on every attempt, so each pre-settlement sends
            // the full order again.
            PopulateSaleListFromDetails();

            Para.Output.Error = string.Empty;
            var calcParams = Para;
            await RunSiCallWithTimeoutAsync(() => Si.CalcSaleDrugAmountY(ref calcParams), SdkCallTimeoutSeconds, "预结算");
            Para = calcParams;

            if (!string.IsNullOrEmpty(Para.Output.Error))
            {
                SetError(YbStep.Upload, Para.Output.Error, ClassifyError(Para.Output.Error, "预结算"));
                onStateChanged.Invoke();
                return false;
            }

            // The pre-settlement record is used when present. Otherwise amounts are derived: with
            // SbPay 100 and PerPay 30, the fund pays 70, cash is 30, the account pays 0, and the
            // medical-fee total is TotalPayable.
            if (Para.Output.setlinfo_2101 != null)
            {
                var prev = Para.Output.setlinfo_2101;
                MedfeeSumAmount = ParseDecimal(prev.medfee_sumamt);
                FundPayAmount = ParseDecimal(prev.fund_pay_sumamt);
                AccountPayAmount = ParseDecimal(prev.acct_pay);
                CashPayAmount = ParseDecimal(prev.psn_cash_pay);

                PreSettleMdtrtId = prev.mdtrt_id ?? string.Empty;
                PreSettleMedinsSetlId = prev.medins_setl_id ?? string.Empty;
                PreSettleInsuType = prev.insutype ?? string.Empty;
                PreSettleTime = prev.setl_time ?? string.Empty;
                ActPayDedc = ParseDecimal(prev.act_pay_dedc);
                FulamtOwnpayAmt = ParseDecimal(prev.fulamt_ownpay_amt);
                PreselfpayAmt = ParseDecimal(prev.preselfpay_amt);
                OverlmtSelfpay = ParseDecimal(prev.overlmt_selfpay);
                InscpScpAmt = ParseDecimal(prev.inscp_scp_amt);
                PsnPartAmt = ParseDecimal(prev.psn_part_amt);
                HifpPay = ParseDecimal(prev.hifp_pay);
                CvlservPay = ParseDecimal(prev.cvlserv_pay);
                HifesPay = ParseDecimal(prev.hifes_pay);
                HifmiPay = ParseDecimal(prev.hifmi_pay);
                HifobPay = ParseDecimal(prev.hifob_pay);
                MafPay = ParseDecimal(prev.maf_pay);
                OthPay = ParseDecimal(prev.oth_pay);
                AcctMulaidPay = ParseDecimal(prev.acct_mulaid_pay);
                PreSettleBalc = ParseDecimal(prev.balc);
            }
            else
            {
                MedfeeSumAmount = TotalPayable;
                FundPayAmount = Para.SbPay - Para.PerPay;
                AccountPayAmount = 0;
                CashPayAmount = Para.PerPay;
            }

            return true;
        }

        private void PopulateSaleListFromDetails()
        {
            if (Para == null) return;

            var saleList = new List<SaleInfo>();
            foreach (var d in Details)
            {
                // Null lines are skipped, so TotalCount below counts only real lines.
                if (d == null) continue;
                saleList.Add(new SaleInfo
                {
                    Id = d.Id == Guid.Empty ? Guid.NewGuid() : d.Id,
                    GoodCode = d.GoodCode ?? string.Empty,
                    GoodName = d.GoodName ?? string.Empty,
                    Spec = d.Spec ?? string.Empty,
                    BatchNo = d.BatchNo ?? string.Empty,
                    Factory = d.Factory ?? string.Empty,
                    Quantity = d.Quantity,
                    SalePrice = d.SalePrice,
                    Price = d.Price,
                    OrderNo = d.OrderNo ?? OrderNo,
                    ProjectCode = !string.IsNullOrEmpty(d.MedicalInsuranceCode)
                        ? d.MedicalInsuranceCode
                        : (d.ProjectCode ?? string.Empty),
                    GoodType = d.GoodType,
                    MonCodeList = d.MonCodeList,
                    MonCode = d.MonCodeList is not null && d.MonCodeList.Count > 0,
                });
            }

            Para.saleList = saleList;
            Para.Settlement.TotalCount = saleList.Count;
            // The total amount is the order's payable total as passed in, not a sum of the lines.
            Para.Settlement.TotalAmt = TotalPayable;
        }

        /// <summary>
        /// 用带超时的 Task.Run 包装同步 SDK 调用；超时抛 OperationCanceledException（含具体步骤名）。
        /// 当前用户的审计上下文随调用推入 Task.Run 线程。
        /// </summary>
        private async Task RunSiCallWithTimeoutAsync(Action siCall, int timeoutSeconds, string stepLabel)
        {
            // The caller's identity is read here on the calling thread and carried into the worker
            // thread. The ambient audit context is pushed only when a tenant id exists and is
            // disposed when the call returns.
            if (siCall == null) throw new ArgumentNullException(nameof(siCall));

            // 跨 Task.Run 传递审计上下文
            var auditUserId = CurrentUser?.Id?.ToString() ?? string.Empty;
            var auditUserName = CurrentUser?.UserName ?? string.Empty;
            var auditTenantId = CurrentUser?.TenantId ?? string.Empty;

            // The token source cancels the delay after timeoutSeconds. Leaving with using disposes
            // the timer whichever task finishes first.
            using var cts = new System.Threading.CancellationTokenSource(System.TimeSpan.FromSeconds(timeoutSeconds));
            var callTask = Task.Run(() =>
            {
                if (!string.IsNullOrEmpty(auditTenantId))
                {
                    using (Jalvanor.Erp.Dals.Audit.AmbientAuditContext.Push(new Jalvanor.Erp.Models.Common.AuditContext(auditUserId, auditUserName, auditTenantId)))
                    {
                        siCall();
                    }
                }
                else
                {
                    siCall();
                }
            });

            // WhenAny returns the cancelled delay without throwing. When the delay wins, the step
            // label and seconds go into the exception, for example "结算超时（300秒）". The SDK call is
            // not stopped and keeps running on its thread.
            var completed = await Task.WhenAny(callTask, Task.Delay(System.Threading.Timeout.Infinite, cts.Token));
            if (completed != callTask)
            {
                throw new OperationCanceledException($"{stepLabel}超时（{timeoutSeconds}秒），请检查医保网关网络或读卡器连接");
            }
            // Awaiting the completed task rethrows any SDK exception, such as
            // WebViewBridgeNotAvailableException, to the step's catch blocks.
            await callTask;
        }

        private void SetError(YbStep failedStep, string message, string category)
        {
            // Every error recorded here also clears Settling and PreviewReady. Callers that want
            // the confirm button back set PreviewReady after calling this. The status text becomes
            // the step label followed by "失败".
            ErrorMessage = message;
            ErrorCategory = category;
            FailedStep = failedStep;
            Settling = false;
            PreviewReady = false;
            StatusMessage = GetStepLabel(failedStep) + "失败";
        }

        private static string ClassifyError(string error, string stepContext)
        {
            // Rules run in order and the first match wins. Lower-casing lets "Timeout" match. For
            // example, "读卡器连接超时" matches "连接" and returns "network" before the card-reader rule is
            // reached. The step context "读卡" decides only when no earlier rule matched.
            if (string.IsNullOrEmpty(error)) return "unknown";
            var e = error.ToLowerInvariant();

            if (e.Contains("桥接") || e.Contains("webview") || e.Contains("电路") || e.Contains("yb.initcardbus") || e.Contains("yb.post 桥"))
                return "bridge";
            if (e.Contains("未配置") || e.Contains("未启用") || e.Contains("尚未接入"))
                return "config";
            if (e.Contains("超时") || e.Contains("timeout") || e.Contains("网络") || e.Contains("连接") || e.Contains("connect"))
                return "network";
            if (e.Contains("读卡") || e.Contains("插卡") || e.Contains("card") || e.Contains("读卡器") || stepContext == "读卡")
                return "cardreader";
            if (e.Contains("拒绝") || e.Contains("不符") || e.Contains("无效") || e.Contains("不在") || e.Contains("余额不足"))
                return "api";
            return "unknown";
        }

        private static string ClassifyException(Exception ex)
        {
            // Timeout-type exceptions, and any exception whose message mentions network or
            // connection, count as "network"; everything else is "unknown".
            return ex switch
            {
                TimeoutException => "network",
                OperationCanceledException => "network",
                _ when ex.Message.Contains("网络") || ex.Message.Contains("连接") => "network",
                _ => "unknown"
            };
        }

        /// <summary>
        /// Used for status texts and for the fallback timeout message. Steps not listed map to the
        /// generic "处理".
        /// </summary>
        public static string GetStepLabel(YbStep step) => step switch
        {
            YbStep.SignIn => "签到",
            YbStep.ReadCard => "读卡",
            YbStep.Upload => "预结算",
            YbStep.Settle => "结算",
            YbStep.Done => "完成",
            _ => "处理",
        };

        /// <summary>
        /// Maps each step to an in-progress text; other steps get "处理中...".
        /// </summary>
        private static string GetStepStatusMessage(YbStep step) => step switch
        {
            YbStep.SignIn => "正在签到...",
            YbStep.ReadCard => "正在读取医保卡...",
            YbStep.Upload => "正在预结算...",
            YbStep.Settle => "正在结算...",
            _ => "处理中...",
        };

        /// <summary>
        /// The card-reader hint depends on where the failure happened: outside ReadCard it points
        /// to the reader connection, at ReadCard it points to reinserting the card. Unknown or
        /// empty categories get the generic hint.
        /// </summary>
        public static string GetRecoveryHint(string category, YbStep failedStep) => category switch
        {
            "network" => "请检查网络连接和医保中心服务器状态，稍后重试",
            "cardreader" when failedStep != YbStep.ReadCard => "请检查医保读卡器连接是否正常",
            "cardreader" => "请确认医保卡已正确插入读卡器，或尝试重新插卡",
            "config" => "请到 \"医保服务 → 医保设置\" 配置医保地区和接口参数后重试",
            "api" => "医保中心拒绝了请求，请核对参保人信息和商品医保目录",
            "bridge" => "请确保在桌面客户端中打开 POS，Web 端暂不支持医保结算",
            _ => "请重试，如反复出现请联系管理员或拨打医保服务热线",
        };

        /// <summary>
        /// Returns the handler to its state before sign-in. StatusMessage, Settling, the warning
        /// dialog fields and the captured order data are left as they are.
        /// </summary>
        public void Reset()
        {
            ErrorMessage = string.Empty;
            ErrorCategory = string.Empty;
            YbOperateActive = false;
            ReadingCard = false;
            PreviewReady = false;
            SettlementDone = false;
            FundPayAmount = 0;
            AccountPayAmount = 0;
            CashPayAmount = 0;
            MedfeeSumAmount = 0;
            ClearPreSettleDetails();
            SettlementNo = string.Empty;

            PatientName = string.Empty;
            InsuranceType = string.Empty;
            AccountBalance = 0;
            PatientCertNo = string.Empty;
            PatientGender = string.Empty;
            PatientAge = string.Empty;
            PatientPsnNo = string.Empty;
            PatientNaty = string.Empty;
            PatientBrdy = string.Empty;
            PatientCertType = string.Empty;
            SelectedInsuinfoIndex = 0;
            BusinessMode = "Pharmacy";
            UseAcctFlag = true;
            UseWltAcct = false;
            UseRxCirc = false;
            RxNo = string.Empty;
            NocardIdNo = string.Empty;
            ChronicDiseaseCode = string.Empty;
            ChronicDiseaseName = string.Empty;
            InsuinfoOptions = new List<insuinfo>();
            CurrentStep = YbStep.SignIn;
            FailedStep = YbStep.SignIn;

            // 医保扩展字段重置
            IsWgr = false;
            CurrentInsuplcAdmdvs = string.Empty;
            DiseInfoQuerying = false;
            DiseInfoOptions = new List<DtoOutput_5301>();
            OperatorListQuerying = false;
            OperatorList = new List<trtinfo>();
            ChangePinProcessing = false;
            ChangePassProcessing = false;
            PasswordChangeResult = string.Empty;
            EpcQrcd = string.Empty;
            RxFlowing = false;
            LastRxNo = string.Empty;
            RxPreview = null;
            RxPreviewVisible = false;

            // With Para null, every later step except StartPreSettleAsync reports lost sign-in
            // state until a new session starts.
            Para = null;
        }

        /// <summary>
        /// Codes not listed are shown with their value, for example "999" becomes "医保(999)". A null
        /// or empty code gives "医保".
        /// </summary>
        private static string MapInsuranceType(string? code) => code switch
        {
            "310" => "职工基本医疗保险",
            "320" => "公务员医疗补助",
            "330" => "大额医疗费用补助",
            "340" => "离休人员医疗",
            "390" => "城镇职工",
            "510" => "城乡居民基本医疗",
            "520" => "城乡大病保险",
            _ => !string.IsNullOrEmpty(code) ? "医保(" + code + ")" : "医保",
        };

        private static decimal ParseDecimal(string? s)
        {
            // Parsing uses the current culture. Null, empty or unparseable input gives 0: "12.50"
            // gives 12.50, and "abc" gives 0.
            if (string.IsNullOrEmpty(s)) return 0;
            return decimal.TryParse(s, out var d) ? d : 0;
        }
    }
}
