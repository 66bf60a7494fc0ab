/*
 * Builds request payloads for a set of numbered insurance interface codes and hands each one to
 * si, together with the caller's sign_no and insuplc_admdvs. The replies are turned into fields on
 * the shared SiInterfaceParameter. Every method takes that parameter by ref and reports problems
 * by writing para.Error rather than throwing, so callers should check Error after each call.
 * Printing first derives trace-code text from the sale lines, and reprinting rebuilds the
 * settlement print model from a stored bill log response before delegating to si. The repair
 * routines re-parse saved responses for bill logs that lack settlement time or settlement info and
 * write the recovered values back. The online password methods post the card token with the
 * institution details and read a single flag out of the returned encData JSON.
 */
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Medical.SiService.Shims;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Models.YiBao.SdkDto.OnlinePwd;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using static Jalvanor.Erp.Medical.SiService.Shims.ErrorHandler;

namespace Jalvanor.Erp.Medical.SiService;

public abstract partial class MedicalSiService<TChannel> : IMedicalSiService, ISiInterfaceUtility where TChannel : IMedicalSiChannel
{
    /// <summary>
    /// Sends only the date part of StartTime and EndTime as yyyy-MM-dd, so any time of day is
    /// dropped. The payload also carries the goods code, the country code and the institution ID
    /// from settings.
    /// </summary>
    protected virtual string Post_3509(ref SiInterfaceParameter para)
    {
        DtoParam_3509 dto = new DtoParam_3509();
        dto.begndate = para.StartTime.ToString("yyyy-MM-dd");
        dto.enddate = para.EndTime.ToString("yyyy-MM-dd");
        dto.medins_list_codg = para.GoodCode;
        dto.med_list_codg = para.CountryCode;
        dto.fixmedins_code = this._systemContext.Settings.MedicalInstitutionID;//定点医药机构编号
        return si.Post(new DtoParamInput { data = dto }, "3509", para.sign_no, para.insuplc_admdvs, ref para);
    }
    /// <summary>
    /// Builds the same payload as Post_3509 and posts it under code 3510; only the DTO type and the
    /// code differ.
    /// </summary>
    protected virtual string Post_3510(ref SiInterfaceParameter para)
    {
        DtoParam_3510 dto = new DtoParam_3510();
        dto.begndate = para.StartTime.ToString("yyyy-MM-dd");
        dto.enddate = para.EndTime.ToString("yyyy-MM-dd");
        dto.medins_list_codg = para.GoodCode;
        dto.med_list_codg = para.CountryCode;
        dto.fixmedins_code = this._systemContext.Settings.MedicalInstitutionID;//定点医药机构编号
        return si.Post(new DtoParamInput { data = dto }, "3510", para.sign_no, para.insuplc_admdvs, ref para);
    }
    /// <summary>
    /// Builds the same payload as Post_3509 and posts it under code 3511.
    /// </summary>
    protected virtual string Post_3511(ref SiInterfaceParameter para)
    {
        DtoParam_3511 dto = new DtoParam_3511();
        dto.begndate = para.StartTime.ToString("yyyy-MM-dd");
        dto.enddate = para.EndTime.ToString("yyyy-MM-dd");
        dto.medins_list_codg = para.GoodCode;
        dto.med_list_codg = para.CountryCode;
        dto.fixmedins_code = this._systemContext.Settings.MedicalInstitutionID;//定点医药机构编号
        return si.Post(new DtoParamInput { data = dto }, "3511", para.sign_no, para.insuplc_admdvs, ref para);
    }
    protected virtual string Post_S3801(ref SiInterfaceParameter para)
    {
        // Builds one entry per ListBatch item. An empty list posts an empty array, and a null
        // ListBatch makes the foreach throw.
        List<DtoParam_S3801> listData = new List<DtoParam_S3801>();
        foreach (var item in para.ListBatch)
        {
            // The assignment inside the initializer also writes the new batch number back to
            // item.BatchNo, so the caller's batch items keep exactly the number that was posted.
            // The "N" format gives 32 hex digits, and the first 30 are kept. prodplac_type is "2"
            // for imported items and "1" otherwise.
            listData.Add(new DtoParam_S3801
            {
                begntime = para.StartTime.ToString("yyyy-MM-dd"),
                endtime = para.EndTime.ToString("yyyy-MM-dd"), 
                med_list_codg = item.MedicalInsuranceCode,
                medins_list_name = item.GoodName,
                fixmedins_bchno = (item.BatchNo = Guid.NewGuid().ToString("N").Substring(0, 30)),
                prodplac_type = item.IsImport ? "2" : "1",
                cnt = item.StkQty,
                spec = item.Unit
            });
        }
        return si.Post(new DtoParamInput { data = listData }, "S3801", para.sign_no, para.insuplc_admdvs, ref para);
    }
    protected virtual string Post_S3802(ref SiInterfaceParameter para)
    {
        List<DtoParam_S3802> listData = new List<DtoParam_S3802>();
        foreach (var item in para.ListYbMonCodeReport)
        {
            listData.Add(new DtoParam_S3802
            {
                endtime = para.EndTime.ToString("yyyy-MM-dd"),
                med_list_codg = item.med_list_codg,
                fixmedins_bchno = item.BatchNo,
                trac_appy_evt_id = item.trac_appy_evt_id,
            });
        }
        return si.Post(new DtoParamInput { data = listData }, "S3802", para.sign_no, para.insuplc_admdvs, ref para);
    }
    protected virtual string Post_S3803(ref SiInterfaceParameter para)
    {
        // Only page "1" is ever requested here; no later pages are fetched.
        var dto = new DtoParam_S3803
        {
            endtime = para.EndTime.ToString("yyyy-MM-dd"),
            med_list_codg = para.CountryCode,
            begntime = para.StartTime.ToString("yyyy-MM-dd"),
            page_num = "1"
        };
        return si.Post(new DtoParamInput { data = dto }, "S3803", para.sign_no, para.insuplc_admdvs, ref para);
    }
    protected virtual string Post_S3805(ref SiInterfaceParameter para)
    {
        DtoParam_S3805 dto = new DtoParam_S3805();
        // The payload carries nothing but trac_appy_evt_id.
        dto.trac_appy_evt_id = para.trac_appy_evt_id;
        return si.Post(new DtoParamInput { data = dto }, "S3805", para.sign_no, para.insuplc_admdvs, ref para);
    }
    protected virtual string Post_S3806(ref SiInterfaceParameter para)
    {
        // As in Post_S3803, the page number is fixed to "1".
        var dto = new DtoParam_S3806
        {
            clr_appy_evt_id = para.clr_appy_evt_id,
            page_num = "1"
        };
        return si.Post(new DtoParamInput { data = dto }, "S3806", para.sign_no, para.insuplc_admdvs, ref para);
    }
    public void Logout(ref SiInterfaceParameter para)
    {
        // Success is judged only by GetOutput returning a non-null result. A null result
        // overwrites Error with the generic message.
        var str = Post_9002(ref para);
        var output = GetOutput<DtoResult_9002>(str, ref para);
        if (output == null)
        {
            para.Error = "医保接口返回信息异常！";
            return;
        }
    }
    protected virtual string Post_5301(ref SiInterfaceParameter para)
    {
        // The payload holds just psn_no, taken from PersonalCode.
        var dto = new DtoParam_5301
        {
            psn_no = para.PersonalCode,
        };
        var input = new DtoParamInput { data = dto };
        return si.Post(input, "5301", para.sign_no, para.insuplc_admdvs, ref para);
    }
    protected virtual string Post_5302(ref SiInterfaceParameter para)
    {
        // Like 5301, but PersonCategory is also sent as biz_appy_type.
        var dto = new DtoParam_5302
        {
            psn_no = para.PersonalCode,
            biz_appy_type = para.PersonCategory,
        };
        var input = new DtoParamInput { data = dto };
        return si.Post(input, "5302", para.sign_no, para.insuplc_admdvs, ref para);
    }
    public virtual void Print(ref SiInterfaceParameter para)
    {
        // The trace-code text is filled first, so it is already set on para when si.Print runs.
        FillPrintTraceCodesFromSaleList(para);
        si.Print(ref para);
    }

    /// <summary>
    /// Collects MonCode from every sale line's MonCodeList, skipping null lines, null lists and
    /// blank codes, and removes duplicates case-sensitively. The codes are joined with CRLF under a
    /// heading line. Example: lines carrying codes A,B and B,C yield three code lines, with B
    /// appearing once. A null para or an empty saleList returns without touching
    /// PrintTraceCodesText, so any earlier value stays. Any exception is caught and ignored.
    /// </summary>
    protected void FillPrintTraceCodesFromSaleList(SiInterfaceParameter para)
    {
        try
        {
            if (para == null)
            {
                return;
            }

            var saleList = para.saleList;
            if (saleList == null || saleList.Count == 0)
            {
                return;
            }

            var codes = saleList
                .Where(s => s != null && s.MonCodeList != null)
                .SelectMany(s => s.MonCodeList)
                .Where(c => c != null && !string.IsNullOrWhiteSpace(c.MonCode))
                .Select(c => c.MonCode)
                .Distinct()
                .ToList();

            if (codes.Count > 0)
            {
                para.PrintTraceCodesText = "追溯码：\r\n" + string.Join("\r\n", codes);
            }
            else
            {
                // Resetting to empty keeps text from an earlier sale from being printed when this
                // sale has no usable codes.
                para.PrintTraceCodesText = string.Empty;
            }
        }
        catch
        {
        }
    }

    public virtual void PrintSaleReturn(ref SiInterfaceParameter para)
    {
        try
        {
            // Three checks run in order: settlement info, then the stored settlement response,
            // then the stored person-info response. The first one that fails sets Error and
            // returns before si is called.
            if (para.PrintSaleReturnInfo == null || para.PrintSaleReturnInfo.setlinfo == null)
            {
                para.Error = "退费小票打印失败！\r\n无效的数据格式。";
                return;
            }
            if (para.PrintSaleReturnYbBillLog == null || string.IsNullOrWhiteSpace(para.PrintSaleReturnYbBillLog.Response))
            {
                para.Error = "退费小票打印失败！\r\n获取相关结算信息失败。";
                return;
            }
            if (para.PrintSaleReturnYbBillLog == null || string.IsNullOrWhiteSpace(para.PrintSaleReturnYbBillLog.PsnInfo_Response))
            {
                para.Error = "退费小票打印失败！\r\n获取相关参保人信息失败。";
                return;
            }
            si.PrintSaleReturn(ref para);
        }
        catch (Exception ex)
        {
            // The full exception text, including the stack trace, goes to LogError.
            string error = "打印退费小票失败！" + ex.ToString();
            LogError($"Jalvanor.Erp.Windows.Busi.YBAuxiliary PrintSaleReturn  ", error, ex, false);
            para.Error = "";
        }
    }
    public virtual void GetGoodSelfPayInfo(ref SiInterfaceParameter para)
    {
    }
    public virtual void GetGoodOverPayInfo(ref SiInterfaceParameter para)
    {
    }

    public virtual void RePrint(ref SiInterfaceParameter para)
    {
        // Reprinting relies only on data saved at settlement time. The stored 2102 response is
        // looked up by SaleNo, and no new settlement request is made.
        if (para == null || string.IsNullOrWhiteSpace(para.SaleNo))
        {
            para.Error = "未能获取销售单号";
            return;
        }
        var billLog = _billLogDal.GetBySaleNo(para.SaleNo);
        if (billLog == null || string.IsNullOrWhiteSpace(billLog.Response))
        {
            para.Error = "获取小票信息失败";
            return;
        }
        var response = billLog.Response;
        var psnInfo_Response = billLog.PsnInfo_Response;
        if (string.IsNullOrWhiteSpace(response))
        {
            para.Error = $"未能获取销售单[{para.SaleNo}]的医保小票信息。";
            return;
        }
        // GetOutput may set para.Error, so Error is checked first. A null output then returns
        // without setting any message.
        var output = GetOutput<DtoResult_2102>(response, ref para);
        if (!string.IsNullOrWhiteSpace(para.Error))
        {
            return;
        }
        if (output == null)
        {
            return;
        }

        // A missing balc or acct_pay is read as "0". For example, acct_pay "12.50" becomes 12.50m,
        // and a non-numeric string makes Convert.ToDecimal throw.
        para.PrintModel = new YbSettlementPrintDto
        {
            BusiNumber = output.setlinfo.medins_setl_id,
            Xm = output.setlinfo.psn_name,
            Xb = output.setlinfo.gend,
            PersonalCode = output.setlinfo.psn_no,
            Zhye = Convert.ToDecimal((output.setlinfo.balc ?? "0").ToString()),
            Grzhzf = Convert.ToDecimal((output.setlinfo.acct_pay ?? "0").ToString()),
        };

        para.SettlementNumber = output.setlinfo.setl_id.ToString();
        para.HospitalNumber = output.setlinfo.mdtrt_id.ToString();

        para.insutype = output.setlinfo.insutype;
        para.insutype = output.setlinfo.insutype;
        para.PersonCategoryName = output.setlinfo.psn_cert_type;
        para.INumber = output.setlinfo.certno;
        para.mdtrt_cert_type = output.setlinfo.mdtrt_cert_type;
        para.PersonalCode = output.setlinfo.psn_no;
        para.ClrType = output.setlinfo.clr_type;
        para.MSGID = output.setlinfo.medins_setl_id;
        para.SetlTime = output.setlinfo.setl_time;
        //医疗费总额
        decimal gfund_pay_sumamt = Convert.ToDecimal(output.setlinfo.medfee_sumamt ?? "0");
        //账户支付额
        decimal gacct_pay = Convert.ToDecimal(output.setlinfo.acct_pay ?? "0");
        //当次发生的现金支付金额(医保结算时由现金支付的金额)
        decimal gpsn_cash_pay = Convert.ToDecimal(output.setlinfo.psn_cash_pay ?? "0");
        // SbPay receives the total medical fee and PerPay the account payment. Post_PwdCheckOnline
        // later sums these two fields as totalAmount.
        para.SbPay = gfund_pay_sumamt;
        para.PerPay = gacct_pay;
        para.setlinfo = output.setlinfo;
        para.setldetail = output.setldetail;

        // Every deduction detail is added whether or not a sale line matches it. The goods fields
        // are filled only on a match.
        var tmepList = new List<print_detlcutinfo_2102>();
        if (output.detlcutinfo != null && output.detlcutinfo.Count > 0)
        {
            foreach (var item in output.detlcutinfo)
            {
                var info = ConvertTransformHelper.InputToOutput<detlcutinfo_2102, print_detlcutinfo_2102>(item);
                // The match is a substring test on the Id text, so feedetl_sn "12" also matches Id
                // 112. Find returns the first such sale line.
                var temp = para.saleList.Find(x => x.Id.ToString().Contains(item.feedetl_sn));
                if (temp != null)
                {
                    //查询时需要补齐的字段
                    info.goodcode = temp.GoodCode;
                    info.goodname = temp.GoodName;
                    info.goodstyle = temp.Spec;
                    info.batchno = temp.BatchNo;
                    info.factory = temp.Factory;
                    info.aprvno = temp.Aprvno;
                    info.factoryaddr = temp.FactoryAddress;
                    info.usefuldate = temp.UsefulDateEx;
                }
                tmepList.Add(info);
            }
        }
        para.detlcutinfo = tmepList;
        // The institution ID and name printed on the receipt come from settings, not from the
        // stored response.
        var entinfo = new print_entinfo
        {
            MedicalInstitutionID = _systemContext.Settings.MedicalInstitutionID,
            MedicalInstitutionName = _systemContext.Settings.CountryYbMedicalInstitutionName
        };
        para.print_entinfo = entinfo;

        // Person info is parsed only if it was stored. The chosen entry is the insuinfo whose
        // insutype equals the settlement's insutype; Find returns null when none matches.
        if (!string.IsNullOrWhiteSpace(psnInfo_Response))
        {
            var psncin = GetOutput<DtoResult_1101>(psnInfo_Response, ref para);
            var val = para.insutype;
            var saleGoodEntity = psncin.insuinfo.Find(it => it.insutype == val);
            para.insuinfo = saleGoodEntity;
        }
        si.RePrint(ref para);
    }

    public virtual void RePairYbBillDataFromLog(ref SiInterfaceParameter para)
    {

    }
    /// <summary>
    /// 修复结算时间为空的医保结算记录
    /// </summary>
    /// <param name="para"></param>
    public virtual void RePairYbBillDataSetlTimeNull(ref SiInterfaceParameter para)
    {
        try
        {
            // Each listed row's saved Response is parsed again. Only replies with infcode 0 and a
            // setlinfo get their setl_time written back. Because the try wraps the whole loop, one
            // row that fails to parse stops the remaining rows.
            var temp = _billLogDal.ListSetlTimeNull();
            if (temp != null && temp.Count > 0)
            {
                foreach (var item in temp)
                {
                    var response = JsonConvert.DeserializeObject<DtoResult<DtoResult_2102>>(item.Response);
                    if (response != null && response.output != null && response.output.setlinfo != null && response.infcode == 0)
                    {
                        _billLogDal.UpdateSetlTime(item.ID, response.output.setlinfo.setl_time);
                    }
                }
            }

        }
        catch (Exception ex)
        {
            LogError($"Jalvanor.Erp.Windows.Busi.YBAuxiliary", $"修复刷卡信息数据失败！\r\n" + ex.Message, ex, false);
        }
    }
    /// <summary>
    ///  //修复录卡信息丢失数据
    /// </summary>
    /// <param name="para"></param>
    public virtual void RePairYbBillDataSetlInfoNull(ref SiInterfaceParameter para)
    {
        try
        {
            // Uses the same filter as the settlement-time repair: only successful replies that
            // contain setlinfo are used to restore the settlement columns.
            var temp = _billLogDal.ListSetlInfoNull();
            if (temp != null && temp.Count > 0)
            {
                foreach (var item in temp)
                {
                    var response = JsonConvert.DeserializeObject<DtoResult<DtoResult_2102>>(item.Response);
                    if (response != null && response.output != null && response.output.setlinfo != null && response.infcode == 0)
                    {
                        var setlinfo = response.output.setlinfo;
                        var setl_id = setlinfo.setl_id;//医院结算单号
                        var mdtrt_id = setlinfo.mdtrt_id;//医院就诊单号
                        var psn_no = setlinfo.psn_no;//医保编号
                        var medfee_sumamt = setlinfo.medfee_sumamt;//医保总额
                        var fund_pay_sumamt = setlinfo.fund_pay_sumamt;//医保基金支付总额
                        var acct_pay = setlinfo.acct_pay;//账户支付金额
                        var medins_setl_id = setlinfo.medins_setl_id;
                        var psn_cash_pay = setlinfo.psn_cash_pay;//现金支付金额
                        var insutype = setlinfo.insutype;//险种
                        var clr_type = setlinfo.clr_type;
                        var clr_optins = setlinfo.clr_optins;
                        // sumBalc stays 0 and is passed to Delete as is.
                        int sumBalc = 0;
                        //删除病患信息 存在的销售单号病患信息，
                        if (_billLogDal.IsExists(setl_id, mdtrt_id, medfee_sumamt, psn_no))
                        {
                            _billLogDal.Delete(setl_id, mdtrt_id, sumBalc, medfee_sumamt, psn_no);
                        }
                        _billLogDal.UpdateSetlInfo(item.ID, setl_id, mdtrt_id, psn_no, medfee_sumamt, fund_pay_sumamt, acct_pay, medins_setl_id, insutype, clr_type, psn_cash_pay, clr_optins);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LogError($"Jalvanor.Erp.Windows.Busi.YBAuxiliary", $"修复刷卡信息数据失败！\r\n" + ex.Message, ex, false);
        }
    }
    /// <summary>
    /// 修复医保结算记录数据
    /// </summary>
    /// <param name="para"></param>
    public virtual void RePairYbBillData(ref SiInterfaceParameter para)
    {
        //修复结算时间为空的数据
        RePairYbBillDataSetlTimeNull(ref para);
        //修复录卡信息丢失数据
        RePairYbBillDataSetlInfoNull(ref para);
        RePairYbBillDataFromLog(ref para);
    }
    public virtual void LiquidationCheckResult(ref SiInterfaceParameter para)
    {

    }
    public virtual void ListSetlDclaInfo(ref SiInterfaceParameter para)
    {
    }
    protected virtual string Post_1324_A(ref SiInterfaceParameter para)
    {
        DtoParam_1324_A param = new DtoParam_1324_A();
        param.list_type = para.list_type;
        // The payload holds only list_type.
        return si.Post(new DtoParamInput { data = param }, "1324_A", para.sign_no, para.insuplc_admdvs, ref para);
    }
    public virtual void VersionQuery(ref SiInterfaceParameter para)
    {
        var data = Post_1324_A(ref para);
        // A null output replaces any message GetOutput may have set with the generic one.
        // Otherwise an Error set by GetOutput ends the call.
        var output = GetOutput<DtoResult_1324_A>(data, ref para);
        if (output == null)
        {
            para.Error = "医保接口返回信息异常！";
            return;
        }
        if (!string.IsNullOrWhiteSpace(para.Error))
        {
            return;
        }
        // Each verinfos entry is boxed into a List<object> and stored in listObject.
        var list = output.verinfos.ConvertAll(s => (object)s);
        para.listObject = list;
    }
    public virtual object MedListQuery(ref SiInterfaceParameter para)
    {
        return null;
    }
    public virtual object TCMListQuery(ref SiInterfaceParameter para)
    {
        return null;
    }
    public virtual object ZCXQuery(ref SiInterfaceParameter para)
    {
        return null;
    }
    public virtual string NotcTokenPwdCheckOnline(ref SiInterfaceParameter para)
    {
        // The return value is the Error text when the call fails, notcFlag on success, or an empty
        // string when encData is blank. Callers therefore need para.Error to tell an error message
        // from a flag.
        var data = Post_PwdCheckOnline(ref para);
        var output = GetPwdCheckOutput<NotcOnlinePwdCheckDtoResult>(data, ref para);
        if (!string.IsNullOrWhiteSpace(para.Error))
        {
            return para.Error;
        }
        if (output == null)
        {
            para.Error = "医保接口返回信息异常！";
            return para.Error;
        }
        // encData is itself a JSON string and is deserialized a second time into
        // OnlinePwdCheckNotcResult.
        var jsonString = output.data.encData;
        if (!string.IsNullOrWhiteSpace(jsonString))
        {
            var model = JsonConvert.DeserializeObject<OnlinePwdCheckNotcResult>(jsonString);
            var notcFlag = model.notcFlag;
            var resBizNo = model.resBizNo;
            return notcFlag;
        }
        return "";
    }
    public virtual string NotcPwdStasOnline(ref SiInterfaceParameter para)
    {
        // Posts the same request as NotcTokenPwdCheckOnline but reads checkStas instead. On
        // failure it returns an empty string, and the message is only in para.Error.
        var data = Post_PwdCheckOnline(ref para);
        var output = GetPwdCheckOutput<NotcOnlinePwdCheckDtoResult>(data, ref para);
        if (!string.IsNullOrWhiteSpace(para.Error))
        {
            return "";
        }
        if (output == null)
        {
            para.Error = "医保电子凭证线上密码核验认证状态接口返回信息异常！";
            return "";
        }
        var jsonString = output.data.encData;
        if (!string.IsNullOrWhiteSpace(jsonString))
        {
            var model = JsonConvert.DeserializeObject<OnlinePwdStasResult>(jsonString);
            var checkStas = model.checkStas;
            var resBizNo = model.resBizNo;
            return checkStas;
        }
        return "";
    }
    protected virtual string Post_PwdCheckOnline(ref SiInterfaceParameter para)
    {
        // token is filled from mdtrt_cert_no. Unlike the other posts, this one goes through
        // si.NotcOnlinePost under the name "tokenPwdCheckNotc", without sign_no or insuplc_admdvs.
        DtoParam_OnlinePwdCheckNotc param = new DtoParam_OnlinePwdCheckNotc();
        param.token = para.mdtrt_cert_no;//卡识别码
        param.orgCodg = _systemContext.Settings.MedicalInstitutionID;
        param.orgName = _systemContext.Settings.CountryYbMedicalInstitutionName;
        // totalAmount is the sum of the two payment fields; for example, SbPay 100 and PerPay 30
        // give 130.
        param.totalAmount = para.SbPay + para.PerPay;
        return si.NotcOnlinePost(param, "tokenPwdCheckNotc", ref para);
    }

}
