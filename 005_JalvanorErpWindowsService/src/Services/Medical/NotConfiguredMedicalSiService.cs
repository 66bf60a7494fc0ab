/*
 * Stands in for a province service when none is configured. Nearly all operations write the same
 * Chinese error text into the parameter's Output and return an empty, zero, false or null result,
 * so callers that check Output.Error can see why nothing happened. The three Debug methods return
 * that text directly instead. PreCalcSaleDrugAmount, UploadTradeData and GetYbDictionaryLabel set
 * no error at all.
 */
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Medical.Abstractions.SDK.Context;
using Jalvanor.Erp.Models.YiBao.SdkDto;

namespace Jalvanor.Erp.Windows.Service.Services.Medical;

/// <summary>
/// 当 ErpSystemSettingEntity.YbAreaName 为空或不在已支持省份列表中时使用，
/// 使所有医保相关业务方法在被调用时返回清晰的中文错误（而不是抛空引用异常）。
/// <para>
/// 前端在标准收银页会先行判断 <c>IsMedical</c> 标志（由 YbAreaName 推导），通常不会
/// 触发到这里；本类主要用于：
/// 1. 兜底 DI 解析失败；
/// 2. 升级历史本地库后 YbAreaName 仍为空，前端点击医保按钮时返回友好提示。
/// </para>
/// </summary>
public class NotConfiguredMedicalSiService : IMedicalSiService, ISiInterfaceUtility
{
    /// <summary>统一错误消息。</summary>
    public const string ErrorMessage = "当前门店未配置医保省份，或对应省份的医保功能尚未接入。"
        + "请在 医保服务 → 医保设置 → 基础信息 中选择医保地区。";

    /// <summary>
    /// Shared by the methods that report an error. A null parameter is left alone, so those methods
    /// do not throw on null input.
    /// </summary>
    private static void SetError(ref SiInterfaceParameter para)
    {
        if (para == null) return;
        // Keeps an existing Output and its other values, and creates one only when it is missing
        // so the next line has somewhere to write.
        para.Output ??= new SiOutput();
        // Overwrites any error already present on the output.
        para.Output.Error = ErrorMessage;
    }

    #region single

    /// <summary>
    /// Methods that return a string give an empty string alongside the error, so the caller must
    /// read Output.Error rather than test the return value for null.
    /// </summary>
    public string Login(ref SiInterfaceParameter para) { SetError(ref para); return string.Empty; }
    public void LoginOff(ref SiInterfaceParameter para) { SetError(ref para); }
    public string GetInformationRoute(ref SiInterfaceParameter para) { SetError(ref para); return string.Empty; }
    public void UploadInformation(ref SiInterfaceParameter para) { SetError(ref para); }
    /// <summary>
    /// Amount-returning methods give 0m with the error set, so a caller that ignores Output.Error
    /// sees a zero amount rather than a failure.
    /// </summary>
    public decimal GetRemainAmount(ref SiInterfaceParameter para) { SetError(ref para); return 0m; }
    public void Registration(ref SiInterfaceParameter para) { SetError(ref para); }
    public decimal CalcSaleDrugAmountY(ref SiInterfaceParameter para) { SetError(ref para); return 0m; }
    public decimal CalcSaleDrugAmount(ref SiInterfaceParameter para) { SetError(ref para); return 0m; }
    /// <summary>
    /// Leaves para untouched and sets no error, so a caller sees no error from this step.
    /// </summary>
    public void PreCalcSaleDrugAmount(ref SiInterfaceParameter para) { /* no-op */ }
    public void CalcSaleDrugAmountUnDo(ref SiInterfaceParameter para) { SetError(ref para); }
    public decimal GetReconciliationPrice(ref SiInterfaceParameter para) { SetError(ref para); return 0m; }
    public void GetMedicalInformation(ref SiInterfaceParameter para) { SetError(ref para); }
    public void GetDetailItem(ref SiInterfaceParameter para) { SetError(ref para); }
    public void ReversalTransaction(ref SiInterfaceParameter para) { SetError(ref para); }
    public void GetInformationAudit(ref SiInterfaceParameter para) { SetError(ref para); }
    /// <summary>
    /// Takes no parameter object, so there is nowhere to report an error, and the input is ignored.
    /// </summary>
    public void UploadTradeData(string inputStr) { /* no-op */ }
    public void OrdersAmount(ref SiInterfaceParameter para) { SetError(ref para); }
    public string GetOperatorList(ref SiInterfaceParameter para) { SetError(ref para); return string.Empty; }
    public void DictionaryQuery(ref SiInterfaceParameter para) { SetError(ref para); }
    public void MedicalOrganization(ref SiInterfaceParameter para) { SetError(ref para); }
    public void MedicalBoardPsnQuery(ref SiInterfaceParameter para) { SetError(ref para); }
    public void MedicalInfoQuery(ref SiInterfaceParameter para) { SetError(ref para); }
    public void MonCodeBuyInfoQuery(ref SiInterfaceParameter para) { SetError(ref para); }
    public void MonCodeSellInfoQuery(ref SiInterfaceParameter para) { SetError(ref para); }
    public void StockInfoQuery(ref SiInterfaceParameter para) { SetError(ref para); }
    public void StockChangesInfoQuery(ref SiInterfaceParameter para) { SetError(ref para); }
    public void BuyInfoQuery(ref SiInterfaceParameter para) { SetError(ref para); }
    public void SellInfoQuery(ref SiInterfaceParameter para) { SetError(ref para); }
    public void DiagnosisInfoQuery(ref SiInterfaceParameter para) { SetError(ref para); }
    public void SettlementInfoQuery(ref SiInterfaceParameter para) { SetError(ref para); }
    public void CostDetailQuery(ref SiInterfaceParameter para) { SetError(ref para); }
    public void PsnAccumulativeInfoquery(ref SiInterfaceParameter para) { SetError(ref para); }
    public void PsnDesignatedHospitals(ref SiInterfaceParameter para) { SetError(ref para); }
    public void PsnDiseMedicalRecordsquery(ref SiInterfaceParameter para) { SetError(ref para); }
    public void Logout(ref SiInterfaceParameter para) { SetError(ref para); }
    public void GetGoodSelfPayInfo(ref SiInterfaceParameter para) { SetError(ref para); }
    public void GetGoodOverPayInfo(ref SiInterfaceParameter para) { SetError(ref para); }
    public void Print(ref SiInterfaceParameter para) { SetError(ref para); }
    public void RePrint(ref SiInterfaceParameter para) { SetError(ref para); }
    public void RePairYbBillData(ref SiInterfaceParameter para) { SetError(ref para); }
    public string LiquidationApplication(ref SiInterfaceParameter para) { SetError(ref para); return string.Empty; }
    public void LiquidationApplicationUndo(ref SiInterfaceParameter para) { SetError(ref para); }
    public string LiquidationApplicationYD(ref SiInterfaceParameter para) { SetError(ref para); return string.Empty; }
    public void LiquidationApplicationUndoYD(ref SiInterfaceParameter para) { SetError(ref para); }
    public void LiquidationCheckResult(ref SiInterfaceParameter para) { SetError(ref para); }
    public void ListSetlDclaInfo(ref SiInterfaceParameter para) { SetError(ref para); }
    public void VersionQuery(ref SiInterfaceParameter para) { SetError(ref para); }
    public void GetDiseInfo(ref SiInterfaceParameter para) { SetError(ref para); }
    /// <summary>
    /// Returns an empty label for any type and key, with no error because there is no parameter to
    /// carry one.
    /// </summary>
    public string GetYbDictionaryLabel(string type, string key) => string.Empty;

    /// <summary>
    /// The record and both dates are ignored; only the error on para reaches the caller.
    /// </summary>
    public string GetManBingRegister(ref SiInterfaceParameter para, Yb1309Entity model, string hosp_ide_date, string begndate)
    {
        SetError(ref para);
        return string.Empty;
    }
    /// <summary>
    /// The serial number is ignored and only the error is set.
    /// </summary>
    public void GetManBingCancel(ref SiInterfaceParameter para, string trt_dcla_detl_sn) { SetError(ref para); }

    /// <summary>
    /// These three return null as well as setting the error, so a caller must check Output.Error
    /// before using the result.
    /// </summary>
    public object MedListQuery(ref SiInterfaceParameter para) { SetError(ref para); return null; }
    public object TCMListQuery(ref SiInterfaceParameter para) { SetError(ref para); return null; }
    public object ZCXQuery(ref SiInterfaceParameter para) { SetError(ref para); return null; }

    public string NotcTokenPwdCheckOnline(ref SiInterfaceParameter para) { SetError(ref para); return string.Empty; }
    public string NotcPwdStasOnline(ref SiInterfaceParameter para) { SetError(ref para); return string.Empty; }
    /// <summary>
    /// The check and decoding calls return false, which a caller reads the same way as a failed
    /// check; the reason is in Output.Error.
    /// </summary>
    public bool NotcPwdCheck(ref SiInterfaceParameter para) { SetError(ref para); return false; }
    public bool NotcDecoding(ref SiInterfaceParameter para) { SetError(ref para); return false; }

    /// <summary>
    /// These calls only set the error and fill in no output data.
    /// </summary>
    public void RxAuthQuery(ref SiInterfaceParameter para) { SetError(ref para); }
    public void RxTokenQuery(ref SiInterfaceParameter para) { SetError(ref para); }
    public void RxQrcdDecode(ref SiInterfaceParameter para) { SetError(ref para); }
    public void RxInfoDld(ref SiInterfaceParameter para) { SetError(ref para); }
    public void RxInfoVerify(ref SiInterfaceParameter para) { SetError(ref para); }
    public void RxChkUpld(ref SiInterfaceParameter para) { SetError(ref para); }
    public void RxSelDrugUpld(ref SiInterfaceParameter para) { SetError(ref para); }
    public void RxSelDrugWrif(ref SiInterfaceParameter para) { SetError(ref para); }
    public void RxcircDrugQuery(ref SiInterfaceParameter para) { SetError(ref para); }
    public void RxdrugInfoListQuery(ref SiInterfaceParameter para) { SetError(ref para); }
    public void FaceHisCallAtten(ref SiInterfaceParameter para) { SetError(ref para); }
    public void RxdrugListBatchSync(ref SiInterfaceParameter para) { SetError(ref para); }

    /// <summary>
    /// These reporting calls likewise only set the error.
    /// </summary>
    public void MonCodeReport(ref SiInterfaceParameter para) { SetError(ref para); }
    public void MonCodeReportQuit(ref SiInterfaceParameter para) { SetError(ref para); }
    public void MonCodeReportQuery(ref SiInterfaceParameter para) { SetError(ref para); }
    public void MonCodeRepairQuit(ref SiInterfaceParameter para) { SetError(ref para); }
    public void MonCodeRepairQuery(ref SiInterfaceParameter para) { SetError(ref para); }

    /// <summary>
    /// Returns 0m like the other amount calls, and the undo, reversal and query calls below only
    /// set the error.
    /// </summary>
    public decimal AcctMulaidBindSettle(ref SiInterfaceParameter para) { SetError(ref para); return 0m; }
    public void AcctMulaidBindUnDo(ref SiInterfaceParameter para) { SetError(ref para); }
    public void AcctMulaidBindReversal(ref SiInterfaceParameter para) { SetError(ref para); }
    public void AcctMulaidQuery(ref SiInterfaceParameter para) { SetError(ref para); }

    #endregion

    #region DebugRaw API（YB 设置页用未配置版）

    /// <summary>
    /// The debug calls skip SetError and return the error text itself as the response string, so a
    /// caller that displays the response shows the configuration hint.
    /// </summary>
    public string DebugPostByInput(string infno, string inputJson, string insuplcAdmdvs, string signNo)
        => ErrorMessage;

    /// <summary>
    /// All arguments are ignored, so the same text comes back whatever ids are passed.
    /// </summary>
    public string DebugCancelSettlement2103(string setlId, string mdtrtId, string psnNo, string insuplcAdmdvs, string signNo)
        => ErrorMessage;

    public string DebugReverseTransaction2601(string oinfno, string omsgid, string psnNo, string insuplcAdmdvs, string signNo)
        => ErrorMessage;

    #endregion
}
