/*
 * Shows an insurance settlement panel for a point-of-sale screen. Almost all of its state comes in
 * as parameters from a parent, and every user action goes back out through an EventCallback. The
 * component keeps only a little state of its own: a few UI toggles, the reason typed into the
 * pre-settlement warning dialog, the error-dismissal marker and the cart coverage totals.
 * OnParametersSet recomputes those totals and resets the dismissal marker. ShouldRender compares
 * the current values with a snapshot that OnAfterRender takes after each render, so the panel
 * rebuilds only when a tracked value has changed. Any new value the markup shows must be added to
 * both the comparison and the snapshot.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// 医保结算面板
/// </summary>
public partial class PosMedicalInsurancePanel
{
    /// <summary>
    /// These local toggles are not parameters. Because ShouldRender and OnAfterRender both include
    /// them, flipping one from inside this component is enough to cause a re-render.
    /// </summary>
    private bool IsPatientDetailExpanded = false;
    private bool IsReadCardReopened = false;
    private bool IsRxFlowOpen = false;

    [Parameter] public bool Settling { get; set; }
    [Parameter] public bool YbOperateActive { get; set; }
    [Parameter] public string StatusMessage { get; set; } = string.Empty;
    [Parameter] public string ErrorMessage { get; set; } = string.Empty;

    /// <summary>错误弹窗关闭标记（关闭后不再弹出，直到错误内容变化）</summary>
    private string ErrorDismissedSignature = string.Empty;
    [Parameter] public bool ReadingCard { get; set; }
    [Parameter] public bool PreviewReady { get; set; }
    [Parameter] public bool SettlementDone { get; set; }

    // 事前审核弹窗
    [Parameter] public bool PreSettleWarnVisible { get; set; }
    [Parameter] public string PreSettleWarnText { get; set; } = string.Empty;
    [Parameter] public EventCallback<string> OnConfirmPreSettleWarnClick { get; set; }
    [Parameter] public EventCallback OnCancelPreSettleWarnClick { get; set; }
    /// <summary>
    /// PreSettleWarnReason holds the reason text for the warning dialog. PreSettleWarnReaError
    /// holds the validation message that OnConfirmPreSettleWarnLocalClick sets.
    /// </summary>
    private string PreSettleWarnReason = string.Empty;
    private string PreSettleWarnReaError = string.Empty;

    /// <summary>点击"继续执行"：处理原因必填，校验通过后回调</summary>
    private async Task OnConfirmPreSettleWarnLocalClick()
    {
        // A reason made only of whitespace counts as empty. In that case the error text is set and
        // the method returns without calling the parent, so the parent never receives a blank
        // reason.
        if (string.IsNullOrWhiteSpace(PreSettleWarnReason))
        {
            PreSettleWarnReaError = "处理原因不能为空，请填写。";
            return;
        }
        // The earlier error is cleared. The trimmed reason is kept in a local before the field is
        // reset, so the input starts blank the next time the dialog opens. For example, "  库存不足 "
        // is passed on as "库存不足".
        PreSettleWarnReaError = string.Empty;
        var reason = PreSettleWarnReason.Trim();
        PreSettleWarnReason = string.Empty;
        await OnConfirmPreSettleWarnClick.InvokeAsync(reason);
    }

    // 预结算出参（用于结算信息预览面板拆分展示，yb-windows-v2）
    [Parameter] public string? PreSettleMdtrtId { get; set; } = string.Empty;
    /// <summary>
    /// These pre-settlement values are nullable strings that default to empty. The parent can still
    /// pass null, so the markup must handle both null and empty.
    /// </summary>
    [Parameter] public string? PreSettleMedinsSetlId { get; set; } = string.Empty;
    [Parameter] public string? PreSettleInsuType { get; set; } = string.Empty;
    [Parameter] public string? PreSettleTime { get; set; } = string.Empty;
    /// <summary>
    /// Of these amounts, ShouldRender compares only MedfeeSumAmount, FundPayAmount and
    /// CashPayAmount. A change to any other amount on its own does not rebuild the panel.
    /// </summary>
    [Parameter] public decimal MedfeeSumAmount { get; set; }
    [Parameter] public decimal FundPayAmount { get; set; }
    [Parameter] public decimal AccountPayAmount { get; set; }
    [Parameter] public decimal CashPayAmount { get; set; }
    [Parameter] public decimal ActPayDedc { get; set; }
    [Parameter] public decimal FulamtOwnpayAmt { get; set; }
    [Parameter] public decimal PreselfpayAmt { get; set; }
    [Parameter] public decimal OverlmtSelfpay { get; set; }
    [Parameter] public decimal InscpScpAmt { get; set; }
    [Parameter] public decimal PsnPartAmt { get; set; }
    [Parameter] public decimal HifpPay { get; set; }
    [Parameter] public decimal CvlservPay { get; set; }
    [Parameter] public decimal HifesPay { get; set; }
    [Parameter] public decimal HifmiPay { get; set; }
    [Parameter] public decimal HifobPay { get; set; }
    [Parameter] public decimal MafPay { get; set; }
    [Parameter] public decimal OthPay { get; set; }
    [Parameter] public decimal AcctMulaidPay { get; set; }
    [Parameter] public decimal PreSettleBalc { get; set; }

    /// <summary>
    /// GetStepState casts CurrentStep to an int and compares it with the indexes of the Steps
    /// array. Its numeric value therefore decides which step shows as done, active or pending.
    /// </summary>
    [Parameter] public YbStep CurrentStep { get; set; }

    // 参保人卡片信息（yb-windows-v2 新增）
    [Parameter] public string PatientName { get; set; } = string.Empty;
    [Parameter] public string InsuranceType { get; set; } = string.Empty;
    [Parameter] public string PatientCertNo { get; set; } = string.Empty;
    [Parameter] public string PatientGender { get; set; } = string.Empty;
    [Parameter] public string PatientAge { get; set; } = string.Empty;
    [Parameter] public string PatientPsnNo { get; set; } = string.Empty;
    [Parameter] public string PatientNaty { get; set; } = string.Empty;
    [Parameter] public string PatientBrdy { get; set; } = string.Empty;
    [Parameter] public string PatientCertType { get; set; } = string.Empty;
    [Parameter] public decimal AccountBalance { get; set; }

    // 参保信息列表（yb-windows-v2 多参保人选择）
    [Parameter] public List<Jalvanor.Erp.Models.YiBao.SdkDto.insuinfo> InsuinfoOptions { get; set; } = new();
    /// <summary>
    /// This is an index into InsuinfoOptions. ShouldRender tracks it together with the option
    /// count, not with the contents of the options.
    /// </summary>
    [Parameter] public int SelectedInsuinfoIndex { get; set; }

    // 业务模式与配置（yb-windows-v2）
    [Parameter] public string BusinessMode { get; set; } = "Pharmacy";
    [Parameter] public bool UseAcctFlag { get; set; } = true;
    [Parameter] public bool UseWltAcct { get; set; }
    [Parameter] public bool UseRxCirc { get; set; }
    [Parameter] public string RxNo { get; set; } = string.Empty;
    [Parameter] public string NocardIdNo { get; set; } = string.Empty;
    [Parameter] public string ChronicDiseaseCode { get; set; } = string.Empty;
    [Parameter] public string ChronicDiseaseName { get; set; } = string.Empty;
    [Parameter] public bool CanPreSettle { get; set; }

    // 失败引导
    [Parameter] public YbStep FailedStep { get; set; }
    [Parameter] public bool CanRetryFromFailed { get; set; }
    [Parameter] public string ErrorCategory { get; set; } = string.Empty;

    // 购物车项数据（用于计算医保覆盖/自费范围，yb-windows-v2）
    [Parameter] public List<Jalvanor.Erp.Models.Dtos.SaleListDto> CartDetails { get; set; } = new();

    // 事件回调
    [Parameter] public EventCallback OnStartSettle { get; set; }
    [Parameter] public EventCallback<string> OnReadCard { get; set; }
    [Parameter] public EventCallback<int> OnSelectInsuinfo { get; set; }
    [Parameter] public EventCallback<string> OnBusinessModeChange { get; set; }
    [Parameter] public EventCallback<bool> OnUseAcctFlagChange { get; set; }
    [Parameter] public EventCallback<bool> OnUseWltAcctChange { get; set; }
    [Parameter] public EventCallback<bool> OnUseRxCircChange { get; set; }
    [Parameter] public EventCallback<string> OnRxNoChange { get; set; }
    [Parameter] public EventCallback<string> OnNocardIdNoChange { get; set; }
    [Parameter] public EventCallback OnOpenChronicPickerClick { get; set; }
    [Parameter] public EventCallback OnClearChronicClick { get; set; }
    [Parameter] public EventCallback OnPreSettle { get; set; }
    [Parameter] public EventCallback OnBackToOperate { get; set; }
    [Parameter] public EventCallback OnConfirmSettle { get; set; }
    [Parameter] public EventCallback OnRetry { get; set; }
    [Parameter] public EventCallback OnRetryFromFailed { get; set; }
    [Parameter] public EventCallback OnAddAsTender { get; set; }
    [Parameter] public bool IsHeiLongJiang { get; set; }

    // 业务级别配置（MedTypeYdgy / MedTypeMtmm），按省份不同取值
    [Parameter] public string MedTypeYdgy { get; set; } = "41";   // 药店购药默认编码
    /// <summary>
    /// These defaults match the initial snapshot values PrevMedTypeYdgy and PrevMedTypeMtmm. The
    /// comparison therefore sees no difference until the parent passes a different code.
    /// </summary>
    [Parameter] public string MedTypeMtmm { get; set; } = "140104";  // 门诊慢特默认编码
    [Parameter] public bool IsWgr { get; set; }
    [Parameter] public EventCallback<bool> OnIsWgrChange { get; set; }
    [Parameter] public string CurrentInsuplcAdmdvs { get; set; } = string.Empty;
    [Parameter] public EventCallback OnOpenAdmdvsPickerClick { get; set; }
    [Parameter] public bool DiseInfoQuerying { get; set; }
    [Parameter] public EventCallback OnQueryDiseInfoClick { get; set; }
    [Parameter] public bool OperatorListQuerying { get; set; }
    [Parameter] public EventCallback OnQueryOperatorListClick { get; set; }
    [Parameter] public bool ChangePinProcessing { get; set; }
    [Parameter] public EventCallback OnOpenChangePinClick { get; set; }
    [Parameter] public bool ChangePassProcessing { get; set; }
    [Parameter] public EventCallback OnOpenChangePassClick { get; set; }
    [Parameter] public EventCallback OnDismissPasswordChangeResultClick { get; set; }
    [Parameter] public string PasswordChangeResult { get; set; } = string.Empty;

    /// <summary>医保电子处方二维码内容</summary>
    [Parameter] public string EpcQrcd { get; set; } = string.Empty;
    [Parameter] public EventCallback<string> OnEpcQrcdChange { get; set; }

    /// <summary>处方流转进行中</summary>
    [Parameter] public bool RxFlowing { get; set; }

    /// <summary>处方流转成功后返回的处方号</summary>
    [Parameter] public string LastRxNo { get; set; } = string.Empty;

    [Parameter] public EventCallback OnFlowRxClick { get; set; }

    /// <summary>处方内容预览弹窗的数据</summary>
    [Parameter] public Jalvanor.Erp.Models.YiBao.Dtos.YbRxPreviewDto? RxPreview { get; set; }

    /// <summary>处方预览弹窗是否打开</summary>
    [Parameter] public bool RxPreviewVisible { get; set; }

    /// <summary>点击"使用此处方"后触发（进入医保结算）</summary>
    [Parameter] public EventCallback OnConfirmRxPreviewClick { get; set; }

    /// <summary>
    /// 处方预览取消时触发（右上角关闭按钮与"取消"按钮）
    /// </summary>
    [Parameter] public EventCallback OnCancelRxPreviewClick { get; set; }

    /// <summary>
    /// 处方二维码输入框聚焦/失焦回调
    /// </summary>
    [Parameter] public EventCallback OnInputFocus { get; set; }
    [Parameter] public EventCallback OnInputBlur { get; set; }

    /// <summary>
    /// Pressing Enter starts the prescription flow only when four conditions hold: no flow is
    /// already running, the QR content is not empty, a patient name is present, and the key is
    /// Enter. The RxFlowing check keeps a second Enter from starting a second request while the
    /// first is still in progress. Every other key is ignored.
    /// </summary>
    private async Task OnEpcQrcdKeyDown(Microsoft.AspNetCore.Components.Web.KeyboardEventArgs e)
    {
        if (e.Key == "Enter" && !RxFlowing && !string.IsNullOrEmpty(EpcQrcd) && !string.IsNullOrEmpty(PatientName))
        {
            await OnFlowRxClick.InvokeAsync();
        }
    }

    // ===== 显示用辅助方法 =====

    private static readonly string[] Steps = new[] { "签到", "读卡", "预结算", "结算", "完成" };

    /// <summary>
    /// Maps a type code to a display label. A code outside the table is shown in brackets, so "999"
    /// becomes "医保(999)". A null or empty code gives "未知险种".
    /// </summary>
    private static string MapInsuranceTypeLabel(string? code) => code switch
    {
        "310" => "职工基本医疗保险",
        "320" => "公务员医疗补助",
        "330" => "大额医疗费用补助",
        "340" => "离休人员医疗",
        "390" => "城镇职工",
        "510" => "城乡居民基本医疗",
        "520" => "城乡大病保险",
        _ => string.IsNullOrEmpty(code) ? "未知险种" : $"医保({code})"
    };

    /// <summary>
    /// Maps "1" and "2" to labels. Any other non-empty code is shown as it is, and a null or empty
    /// code gives a dash.
    /// </summary>
    private static string GenderLabel(string? code) => code switch
    {
        "1" => "男",
        "2" => "女",
        _ => string.IsNullOrEmpty(code) ? "—" : code!
    };

    /// <summary>
    /// Keeps the first 6 and the last 4 characters and puts a fixed run of 8 asterisks between
    /// them. An 18-character number therefore still shows 18 characters, with 8 of them hidden.
    /// </summary>
    private static string MaskCertNo(string? certNo)
    {
        if (string.IsNullOrEmpty(certNo)) return "—";
        // Values of 10 characters or fewer are shown unmasked. An 11-character value shows 10 of
        // its characters, because the two kept ends leave only one hidden.
        if (certNo.Length <= 10) return certNo;
        return certNo[..6] + "********" + certNo[^4..];
    }

    /// <summary>
    /// Follows the same pattern as GenderLabel: "1" and "0" have labels, other non-empty codes are
    /// shown raw, and null or empty gives a dash.
    /// </summary>
    private static string FormatInsuStatus(string? code) => code switch
    {
        "1" => "在保",
        "0" => "停保",
        _ => string.IsNullOrEmpty(code) ? "—" : code!
    };

    /// <summary>
    /// Follows the same three-way mapping as FormatInsuStatus, with a yes or no label for "1" and
    /// "0".
    /// </summary>
    private static string FormatCvlservFlag(string? code) => code switch
    {
        "1" => "是",
        "0" => "否",
        _ => string.IsNullOrEmpty(code) ? "—" : code!
    };

    /// <summary>
    /// Takes an object because the raw value may not be a string. The value goes through ToString,
    /// and a null or whitespace result is shown as a dash.
    /// </summary>
    private static string FormatPausDate(object? raw)
    {
        if (raw == null) return "—";
        var s = raw.ToString();
        if (string.IsNullOrWhiteSpace(s)) return "—";
        return s!;
    }

    /// <summary>
    /// The popup is shown when there is an error and that error differs from the last dismissed
    /// one. After dismissing "读卡失败", the same text stays hidden, but a different message such as
    /// "网络超时" shows the popup again.
    /// </summary>
    private bool ShowErrorPopup => !string.IsNullOrEmpty(ErrorMessage) && ErrorMessage != ErrorDismissedSignature;
    private void DismissErrorPopup()
    {
        ErrorDismissedSignature = ErrorMessage;
    }
    /// <summary>
    /// The current message is recorded as dismissed before the parent is called. The popup
    /// therefore closes even if the retry leaves the same error text in place, while a new error
    /// set by the parent still appears.
    /// </summary>
    private async Task OnRetryFromFailedAndCloseClick()
    {
        ErrorDismissedSignature = ErrorMessage;
        await OnRetryFromFailed.InvokeAsync();
    }
    /// <summary>
    /// Marks the current error as dismissed first, as OnRetryFromFailedAndCloseClick does, and then
    /// calls the parent's plain retry.
    /// </summary>
    private async Task OnRetryAndCloseClick()
    {
        ErrorDismissedSignature = ErrorMessage;
        await OnRetry.InvokeAsync();
    }

    /// <summary>
    /// Splits the cart by whether MedicalInsuranceCode is empty. For example, take two coded lines
    /// at 10 and 5.5 and one uncoded line at 20. The result is 2 covered lines worth 15.5 and 1
    /// self-pay line worth 20. An empty cart gives zeros for all four totals.
    /// </summary>
    private void CalcCoverage()
    {
        var ybCount = CartDetails.Count(d => !string.IsNullOrEmpty(d.MedicalInsuranceCode));
        var ybAmt = CartDetails.Where(d => !string.IsNullOrEmpty(d.MedicalInsuranceCode)).Sum(d => d.TotalAmt);
        var selfCount = CartDetails.Count(d => string.IsNullOrEmpty(d.MedicalInsuranceCode));
        var selfAmt = CartDetails.Where(d => string.IsNullOrEmpty(d.MedicalInsuranceCode)).Sum(d => d.TotalAmt);

        YbCoveredCount = ybCount;
        YbCoveredAmt = ybAmt;
        SelfPayCount = selfCount;
        SelfPayAmt = selfAmt;
    }

    /// <summary>
    /// These totals hold the result of CalcCoverage. They are refreshed on every parameter set and
    /// are not compared in ShouldRender.
    /// </summary>
    private int YbCoveredCount;
    private decimal YbCoveredAmt;
    private int SelfPayCount;
    private decimal SelfPayAmt;

    /// <summary>
    /// Runs every time the parent supplies parameters, so the coverage totals always follow the
    /// cart it passed. Once the error is cleared, the dismissal marker is reset as well. A later
    /// error with the same text will then pop up again.
    /// </summary>
    protected override void OnParametersSet()
    {
        CalcCoverage();
        if (string.IsNullOrEmpty(ErrorMessage))
        {
            ErrorDismissedSignature = string.Empty;
        }
    }

    #region 防闪烁：只在影响收钱流程的参数变化时才 rebuild

    /// <summary>
    /// Returns true if any tracked value differs from the last snapshot. Blazor always performs the
    /// first render whatever this method returns. Lists are compared by count only, so editing a
    /// cart line without changing the number of lines does not rebuild the panel. Values missing
    /// from this list, such as AccountBalance or the patient fields other than the name, do not
    /// cause a rebuild on their own.
    /// </summary>
    protected override bool ShouldRender()
    {
        if (Settling != PrevSettling ||
            YbOperateActive != PrevYbOperateActive ||
            ReadingCard != PrevReadingCard ||
            PreviewReady != PrevPreviewReady ||
            SettlementDone != PrevSettlementDone ||
            ErrorMessage != PrevErrorMessage ||
            StatusMessage != PrevStatusMessage ||
            CurrentStep != PrevStep ||
            PatientName != PrevPatientName ||
            InsuinfoOptions.Count != PrevInsuinfoCount ||
            CartDetails.Count != PrevCartCount ||
            ErrorCategory != PrevErrorCategory ||
            CanRetryFromFailed != PrevCanRetryFromFailed ||
            MedfeeSumAmount != PrevMedfeeSumAmount ||
            FundPayAmount != PrevFundPayAmount ||
            CashPayAmount != PrevCashPayAmount ||
            SelectedInsuinfoIndex != PrevSelectedInsuinfoIndex ||
            BusinessMode != PrevBusinessMode ||
            UseAcctFlag != PrevUseAcctFlag ||
            UseWltAcct != PrevUseWltAcct ||
            UseRxCirc != PrevUseRxCirc ||
            ChronicDiseaseCode != PrevChronicDiseaseCode ||
            CanPreSettle != PrevCanPreSettle ||
            NocardIdNo != PrevNocardIdNo ||
            RxNo != PrevRxNo ||
            IsHeiLongJiang != PrevIsHeiLongJiang ||
            MedTypeYdgy != PrevMedTypeYdgy ||
            MedTypeMtmm != PrevMedTypeMtmm ||
            IsWgr != PrevIsWgr ||
            CurrentInsuplcAdmdvs != PrevCurrentInsuplcAdmdvs ||
            DiseInfoQuerying != PrevDiseInfoQuerying ||
            OperatorListQuerying != PrevOperatorListQuerying ||
            ChangePinProcessing != PrevChangePinProcessing ||
            ChangePassProcessing != PrevChangePassProcessing ||
            PasswordChangeResult != PrevPasswordChangeResult ||
            EpcQrcd != PrevEpcQrcd ||
            RxFlowing != PrevRxFlowing ||
            LastRxNo != PrevLastRxNo ||
            IsPatientDetailExpanded != PrevIsPatientDetailExpanded ||
            IsReadCardReopened != PrevIsReadCardReopened ||
            IsRxFlowOpen != PrevIsRxFlowOpen ||
            ErrorDismissedSignature != PrevErrorDismissedSignature ||
            RxPreviewVisible != PrevRxPreviewVisible ||
            (RxPreview?.HiRxno ?? string.Empty) != PrevRxPreviewHiRxno ||
            (RxPreview?.Drugs.Count ?? 0) != PrevRxPreviewDrugCount ||
            PreSettleWarnVisible != PrevPreSettleWarnVisible ||
            PreSettleWarnText != PrevPreSettleWarnText ||
            PreSettleWarnReaError != PrevPreSettleWarnReaError)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// There is one snapshot field for each tracked value. OnAfterRender writes them, and
    /// ShouldRender reads them.
    /// </summary>
    private bool PrevSettling;
    private bool PrevYbOperateActive;
    private bool PrevReadingCard;
    private bool PrevPreviewReady;
    private bool PrevSettlementDone;
    private YbStep PrevStep;
    private int PrevInsuinfoCount;
    private int PrevCartCount;
    private bool PrevCanRetryFromFailed;
    private decimal PrevMedfeeSumAmount;
    private decimal PrevFundPayAmount;
    private decimal PrevCashPayAmount;
    private int PrevSelectedInsuinfoIndex;
    private bool PrevUseWltAcct;
    private bool PrevUseRxCirc;
    private bool PrevCanPreSettle;
    private bool PrevIsHeiLongJiang;
    private bool PrevIsWgr;
    private bool PrevDiseInfoQuerying;
    private bool PrevOperatorListQuerying;
    private bool PrevChangePinProcessing;
    private bool PrevChangePassProcessing;
    private bool PrevRxFlowing;
    private bool PrevIsPatientDetailExpanded;
    private bool PrevIsReadCardReopened;
    private bool PrevIsRxFlowOpen;
    private bool PrevRxPreviewVisible;
    private int PrevRxPreviewDrugCount;
    private bool PrevPreSettleWarnVisible;

    /// <summary>
    /// These snapshots start at the same defaults as their parameters. For example, "Pharmacy"
    /// matches the default of BusinessMode, so before the first snapshot an unchanged default does
    /// not count as a change.
    /// </summary>
    private string PrevErrorMessage = string.Empty;
    private string PrevStatusMessage = string.Empty;
    private string PrevPatientName = string.Empty;
    private string PrevErrorCategory = string.Empty;
    private string PrevBusinessMode = "Pharmacy";
    private bool PrevUseAcctFlag = true;
    private string PrevChronicDiseaseCode = string.Empty;
    private string PrevNocardIdNo = string.Empty;
    private string PrevRxNo = string.Empty;
    private string PrevMedTypeYdgy = "41";
    private string PrevMedTypeMtmm = "140104";
    private string PrevCurrentInsuplcAdmdvs = string.Empty;
    private string PrevPasswordChangeResult = string.Empty;
    private string PrevEpcQrcd = string.Empty;
    private string PrevLastRxNo = string.Empty;
    private string PrevErrorDismissedSignature = string.Empty;
    private string PrevRxPreviewHiRxno = string.Empty;
    private string PrevPreSettleWarnText = string.Empty;
    private string PrevPreSettleWarnReaError = string.Empty;

    /// <summary>
    /// Runs only after a render has actually happened. When ShouldRender returns false, this method
    /// is skipped and the snapshot keeps the values that were last drawn. Changes that pile up
    /// across several skipped passes are still detected later.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        // 更新快照（用于下次 ShouldRender 比较）
        PrevSettling = Settling;
        PrevYbOperateActive = YbOperateActive;
        PrevReadingCard = ReadingCard;
        PrevPreviewReady = PreviewReady;
        PrevSettlementDone = SettlementDone;
        PrevErrorMessage = ErrorMessage;
        PrevStatusMessage = StatusMessage;
        PrevStep = CurrentStep;
        PrevPatientName = PatientName;
        PrevInsuinfoCount = InsuinfoOptions.Count;
        PrevCartCount = CartDetails.Count;
        PrevErrorCategory = ErrorCategory;
        PrevCanRetryFromFailed = CanRetryFromFailed;
        PrevMedfeeSumAmount = MedfeeSumAmount;
        PrevFundPayAmount = FundPayAmount;
        PrevCashPayAmount = CashPayAmount;
        PrevSelectedInsuinfoIndex = SelectedInsuinfoIndex;
        PrevBusinessMode = BusinessMode;
        PrevUseAcctFlag = UseAcctFlag;
        PrevUseWltAcct = UseWltAcct;
        PrevUseRxCirc = UseRxCirc;
        PrevChronicDiseaseCode = ChronicDiseaseCode;
        PrevCanPreSettle = CanPreSettle;
        PrevNocardIdNo = NocardIdNo;
        PrevRxNo = RxNo;
        PrevIsHeiLongJiang = IsHeiLongJiang;
        PrevMedTypeYdgy = MedTypeYdgy;
        PrevMedTypeMtmm = MedTypeMtmm;
        PrevIsWgr = IsWgr;
        PrevCurrentInsuplcAdmdvs = CurrentInsuplcAdmdvs;
        PrevDiseInfoQuerying = DiseInfoQuerying;
        PrevOperatorListQuerying = OperatorListQuerying;
        PrevChangePinProcessing = ChangePinProcessing;
        PrevChangePassProcessing = ChangePassProcessing;
        PrevPasswordChangeResult = PasswordChangeResult;
        PrevEpcQrcd = EpcQrcd;
        PrevRxFlowing = RxFlowing;
        PrevLastRxNo = LastRxNo;
        PrevIsPatientDetailExpanded = IsPatientDetailExpanded;
        PrevIsReadCardReopened = IsReadCardReopened;
        PrevIsRxFlowOpen = IsRxFlowOpen;
        PrevErrorDismissedSignature = ErrorDismissedSignature;
        PrevRxPreviewVisible = RxPreviewVisible;
        // The preview is tracked only by its prescription number and its drug count. A null
        // preview counts as an empty number and zero drugs.
        PrevRxPreviewHiRxno = RxPreview?.HiRxno ?? string.Empty;
        PrevRxPreviewDrugCount = RxPreview?.Drugs.Count ?? 0;
        PrevPreSettleWarnVisible = PreSettleWarnVisible;
        PrevPreSettleWarnText = PreSettleWarnText;
        PrevPreSettleWarnReaError = PreSettleWarnReaError;
    }

    #endregion

    /// <summary>
    /// For example, with CurrentStep = Settle (3), indexes 0 to 2 are "done", index 3 is "active"
    /// and index 4 is "pending".
    /// </summary>
    private string GetStepState(int idx)
    {
        var num = (int)CurrentStep;
        return idx < num ? "done" : idx == num ? "active" : "pending";
    }

    /// <summary>
    /// GetStepState uses these numeric values directly as indexes of the Steps array. They must
    /// stay 0 to 4, in the same order as that array.
    /// </summary>
    public enum YbStep
    {
        SignIn = 0,
        ReadCard = 1,
        Upload = 2,
        Settle = 3,
        Done = 4,
    }
}
