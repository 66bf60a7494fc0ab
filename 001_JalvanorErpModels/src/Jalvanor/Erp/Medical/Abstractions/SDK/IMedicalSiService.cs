/*
 * Declares the service-level contract. ISiInterfaceUtility carries sign-in, registration, amount
 * calculation, reversal and upload members, and IMedicalSiService extends it with queries,
 * printing, liquidation, Rx, Notc, MonCode and AcctMulaid members. Nearly every member takes
 * SiInterfaceParameter by ref and most return void, so a void member can pass results back only
 * through that parameter or through side effects. The few that return string, decimal, bool or
 * object hand back one value on top of it. The Debug members instead take raw strings and no
 * parameter object.
 */
namespace Jalvanor.Erp.Medical.Abstractions.SDK
{
    using Jalvanor.Erp.Models.YiBao.SdkDto;

    /// <summary>
    /// Inherits ISiInterfaceUtility, so an implementer must supply both member sets, and a
    /// reference of this type also exposes Login, CalcSaleDrugAmount and the rest.
    /// </summary>
    public interface IMedicalSiService : ISiInterfaceUtility
    {
        void DictionaryQuery(ref SiInterfaceParameter para);
        void MedicalOrganization(ref SiInterfaceParameter para);
        void MedicalBoardPsnQuery(ref SiInterfaceParameter para);
        void MedicalInfoQuery(ref SiInterfaceParameter para);
        void MonCodeBuyInfoQuery(ref SiInterfaceParameter para);
        void MonCodeSellInfoQuery(ref SiInterfaceParameter para);
        void StockInfoQuery(ref SiInterfaceParameter para);
        void StockChangesInfoQuery(ref SiInterfaceParameter para);
        void BuyInfoQuery(ref SiInterfaceParameter para);
        void SellInfoQuery(ref SiInterfaceParameter para);
        void DiagnosisInfoQuery(ref SiInterfaceParameter para);
        void SettlementInfoQuery(ref SiInterfaceParameter para);
        void CostDetailQuery(ref SiInterfaceParameter para);
        void PsnAccumulativeInfoquery(ref SiInterfaceParameter para);
        void PsnDesignatedHospitals(ref SiInterfaceParameter para);
        void PsnDiseMedicalRecordsquery(ref SiInterfaceParameter para);
        void Logout(ref SiInterfaceParameter para);
        void GetGoodSelfPayInfo(ref SiInterfaceParameter para);
        void GetGoodOverPayInfo(ref SiInterfaceParameter para);
        /// <summary>
        /// Print and RePrint have the same signatures as the channel's, so one class implementing
        /// both interfaces needs only one method each.
        /// </summary>
        void Print(ref SiInterfaceParameter para);
        void RePrint(ref SiInterfaceParameter para);
        void RePairYbBillData(ref SiInterfaceParameter para);
        /// <summary>
        /// LiquidationApplication and its YD counterpart return a string, while their Undo pairs
        /// return void and take only the parameter object.
        /// </summary>
        string LiquidationApplication(ref SiInterfaceParameter para);
        void LiquidationApplicationUndo(ref SiInterfaceParameter para);
        string LiquidationApplicationYD(ref SiInterfaceParameter para);
        void LiquidationApplicationUndoYD(ref SiInterfaceParameter para);
        void LiquidationCheckResult(ref SiInterfaceParameter para);
        void ListSetlDclaInfo(ref SiInterfaceParameter para);
        void VersionQuery(ref SiInterfaceParameter para);
        void GetDiseInfo(ref SiInterfaceParameter para);
        /// <summary>
        /// Same signature as the channel's GetYbDictionaryLabel; it takes no parameter object, only
        /// type and key.
        /// </summary>
        string GetYbDictionaryLabel(string type, string key);
        /// <summary>
        /// Besides the parameter object, it takes a Yb1309Entity and two date strings;
        /// GetManBingCancel takes only trt_dcla_detl_sn.
        /// </summary>
        string GetManBingRegister(ref SiInterfaceParameter para, Yb1309Entity model, string hosp_ide_date, string begndate);
        void GetManBingCancel(ref SiInterfaceParameter para, string trt_dcla_detl_sn);
        /// <summary>
        /// These three return object, so callers must know the runtime type to use the result.
        /// </summary>
        object MedListQuery(ref SiInterfaceParameter para);
        object TCMListQuery(ref SiInterfaceParameter para);
        object ZCXQuery(ref SiInterfaceParameter para);
        string NotcTokenPwdCheckOnline(ref SiInterfaceParameter para);
        string NotcPwdStasOnline(ref SiInterfaceParameter para);
        /// <summary>
        /// Returns only bool, whereas the channel's NotcPwdCheck also returns info and error
        /// through out parameters.
        /// </summary>
        bool NotcPwdCheck(ref SiInterfaceParameter para);
        bool NotcDecoding(ref SiInterfaceParameter para);
        void RxAuthQuery(ref SiInterfaceParameter para);
        void RxTokenQuery(ref SiInterfaceParameter para);
        void RxQrcdDecode(ref SiInterfaceParameter para);
        void RxInfoDld(ref SiInterfaceParameter para);
        void RxInfoVerify(ref SiInterfaceParameter para);
        void RxChkUpld(ref SiInterfaceParameter para);
        void RxSelDrugUpld(ref SiInterfaceParameter para);
        void RxSelDrugWrif(ref SiInterfaceParameter para);
        void RxcircDrugQuery(ref SiInterfaceParameter para);
        void RxdrugInfoListQuery(ref SiInterfaceParameter para);
        void FaceHisCallAtten(ref SiInterfaceParameter para);
        void RxdrugListBatchSync(ref SiInterfaceParameter para);
        void MonCodeReport(ref SiInterfaceParameter para);
        void MonCodeReportQuit(ref SiInterfaceParameter para);
        void MonCodeReportQuery(ref SiInterfaceParameter para);
        void MonCodeRepairQuit(ref SiInterfaceParameter para);
        void MonCodeRepairQuery(ref SiInterfaceParameter para);
        /// <summary>
        /// Returns a decimal; the undo, reversal and query members beside it return void.
        /// </summary>
        decimal AcctMulaidBindSettle(ref SiInterfaceParameter para);
        void AcctMulaidBindUnDo(ref SiInterfaceParameter para);
        void AcctMulaidBindReversal(ref SiInterfaceParameter para);
        void AcctMulaidQuery(ref SiInterfaceParameter para);
        /// <summary>
        /// The Debug members take interface number, input JSON or ids as plain strings together
        /// with insuplcAdmdvs and signNo, and return a string without any SiInterfaceParameter.
        /// </summary>
        string DebugPostByInput(string infno, string inputJson, string insuplcAdmdvs, string signNo);
        string DebugCancelSettlement2103(string setlId, string mdtrtId, string psnNo, string insuplcAdmdvs, string signNo);
        string DebugReverseTransaction2601(string oinfno, string omsgid, string psnNo, string insuplcAdmdvs, string signNo);
    }

    /// <summary>
    /// Base contract inherited by IMedicalSiService; every member here takes SiInterfaceParameter
    /// by ref except UploadTradeData.
    /// </summary>
    public interface ISiInterfaceUtility
    {
        string Login(ref SiInterfaceParameter para);
        void LoginOff(ref SiInterfaceParameter para);
        string GetInformationRoute(ref SiInterfaceParameter para);
        void UploadInformation(ref SiInterfaceParameter para);
        decimal GetRemainAmount(ref SiInterfaceParameter para);
        void Registration(ref SiInterfaceParameter para);
        /// <summary>
        /// CalcSaleDrugAmountY and CalcSaleDrugAmount return decimal, while PreCalcSaleDrugAmount
        /// and CalcSaleDrugAmountUnDo return void.
        /// </summary>
        decimal CalcSaleDrugAmountY(ref SiInterfaceParameter para);
        decimal CalcSaleDrugAmount(ref SiInterfaceParameter para);
        void PreCalcSaleDrugAmount(ref SiInterfaceParameter para);
        void CalcSaleDrugAmountUnDo(ref SiInterfaceParameter para);
        decimal GetReconciliationPrice(ref SiInterfaceParameter para);
        void GetMedicalInformation(ref SiInterfaceParameter para);
        void GetDetailItem(ref SiInterfaceParameter para);
        void ReversalTransaction(ref SiInterfaceParameter para);
        void GetInformationAudit(ref SiInterfaceParameter para);
        /// <summary>
        /// The only member here that takes a plain string and no parameter object.
        /// </summary>
        void UploadTradeData(string inputStr);
        void OrdersAmount(ref SiInterfaceParameter para);
        string GetOperatorList(ref SiInterfaceParameter para);
    }
}
