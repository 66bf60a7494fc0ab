/*
 * Wraps calls to the medical-insurance channel `si`: reversing a settled bill, a set of query
 * transactions, and the request builders beneath them. Each public query follows the same path: a
 * protected `Post_xxxx` method wraps its DTO in `DtoParamInput` and sends it through `si.Post`
 * with the transaction code, sign-in number and insured region. `GetOutput` then parses the reply
 * and records any failure in `para.Error`. On success, list results are copied into
 * `para.listObject` as plain objects. `SiInterfaceParameter` is passed by `ref` throughout and is
 * the shared state: callers put inputs in it (`Obj`, `sign_no`, `version`, paging fields) and read
 * `Error`, `Output`, `listObject` and `Obj` back, so they must check `para.Error` after every
 * call. Reading the patient's identity for 1101 depends on the card mode chosen earlier by the
 * caller.
 */
using System;
using System.Collections.Generic;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Exceptions;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Models.YiBao.SdkDto.Standard;
using Jalvanor.Erp.Models.YiBao.SdkDto.Yb1304;
using Jalvanor.Erp.Models.YiBao.SdkDto.Yb1312;
using Jalvanor.Erp.Models.YiBao.SdkDto.Yb5205;
using Jalvanor.Erp.Dals.Medical;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Medical.SiService
{
    public abstract partial class MedicalSiService<TChannel> : IMedicalSiService, ISiInterfaceUtility where TChannel : IMedicalSiChannel
    {
        #region 冲正

        /// <summary>
        /// 冲正
        /// 成功后使用 _reversalLogDal 将冲正结果写入 YbChongzhengLog 表。
        /// </summary>
        public virtual void ReversalTransaction(ref SiInterfaceParameter para)
        {
            // The original transaction's code, message id and person number are read before
            // `Post_2601` runs; that call receives `para` by `ref` and can reassign its fields,
            // and the log row must describe the transaction being reversed.
            var infno = para.infno;
            var msgId = para.MSGID;
            var psn_no = para.PersonalCode;

            // 取出原业务记录，方便落库时填充诸如 psn_name、mdtrt_id 等
            YbBillLog originBill = _billLogDal.GetByMedinsSetlId(msgId);



            // Sends the 2601 reversal request and returns the raw JSON reply; transport or channel
            // problems come back through `para.Error` rather than as an exception.
            var jsonData = Post_2601(ref para);

            // An empty reply and a non-empty `para.Error` are both treated as failure. The prefix
            // is put in front of any existing error text, so the channel's own message is kept
            // below the "reversal failed" line.
            if (string.IsNullOrWhiteSpace(jsonData) || !string.IsNullOrWhiteSpace(para.Error))
            {
                para.Error = "冲正失败。\r\n" + para.Error;
                return;
            }

            // A reply that parses but has a non-zero `infcode` is a business rejection, and the
            // whole raw JSON is put into the error so the centre's message is visible. JSON that
            // cannot be parsed makes `JsonConvert` throw here instead of setting `para.Error`.
            var output = JsonConvert.DeserializeObject<DtoResult>(jsonData);
            if (output == null || output.infcode != 0)
            {
                para.Error = "冲正失败。\r\n" + jsonData;
                return;
            }

            // 成功后写入冲正记录表，记录 oinfno/omsgid 与原业务关系
            var chongzheng = new YbChongzhengLog
            {
                psn_no = psn_no,
                omsgid = msgId,
                oinfno = infno,
                time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                insuplc_admdvs = para.insuplc_admdvs,
            };

            
            // When no bill row matches the message id, the log row is still written, with only the
            // person number, ids, time and region set; the name, certificate and amount fields
            // keep their defaults.
            if (originBill != null)
            {
                chongzheng.psn_name = originBill.psn_name;
                chongzheng.cert_no = originBill.cert_no;
                chongzheng.setl_time = originBill.setl_time;
                chongzheng.setl_id = originBill.setl_id;
                chongzheng.mdtrt_id = originBill.mdtrt_id;
                chongzheng.medfee_sumamt = originBill.medfee_sumamt;
                chongzheng.fund_pay_sumamt = originBill.fund_pay_sumamt;
                chongzheng.acct_pay = originBill.acct_pay;
                chongzheng.cash_payamt = originBill.cash_payamt;
                chongzheng.psn_part_amt = originBill.psn_part_amt;
                chongzheng.psn_cash_pay = originBill.psn_cash_pay;
            }

            // The three writes run in this order and are not wrapped together. If the insert
            // throws, the call log and the bill's proof state stay as they were, even though the
            // reversal has already succeeded at the insurance centre.
            _reversalLogDal.Insert(chongzheng);
            // The call and bill are keyed by the msgId captured before Post_2601, the same id the
            // log row uses, so a changed para.MSGID does not redirect these writes.
            _callLogDal.MarkHandled(msgId);
            _billLogDal.UpdateYbProofState(msgId, 3);

            // Only the success path sets this message. Every failure path returns before it and
            // leaves `Output.Message` as the caller left it.
            para.Output.Message = "单据已冲正。";


        }

        #endregion 冲正

        #region 3302-详细目录变更（对照撤销）

        /// <summary>
        /// Posts transaction 3302 and lets the untyped `GetOutput` overload fill `para.Error`.
        /// </summary>
        public virtual void GetInformationAudit(ref SiInterfaceParameter para)
        {
            //1.发送请求
            var jsonData = this.Post_3302(ref para);
            //2.解析响应
            this.GetOutput(jsonData, ref para);
            // Unlike the query methods below, this one turns a failure into an exception that
            // carries the error text. Callers must catch it rather than inspect `para.Error`.
            if (!string.IsNullOrWhiteSpace(para.Error))
                throw new Exception("目录对照撤销失败！\r\n" + para.Error);
        }
        #endregion 3302-详细目录变更（对照撤销）

        #region 3505-数据同步上传

        public virtual void UploadTradeData(string inputStr)
        {
        }
        #endregion

        #region 3110-引导式导入

        public virtual void OrdersAmount(ref SiInterfaceParameter para)
        {

        }
        #endregion

        #region 2001-操作人员查询
        /// <summary>
        /// Returns the error text on failure and an empty string on success. An empty return
        /// therefore means the operator list is now in `para.listObject`.
        /// </summary>
        public virtual string GetOperatorList(ref SiInterfaceParameter para)
        {
            //1.发送请求
            var jsonData = Post_2001(ref para);

            //3.解析响应
            DtoResult_2001 output = this.GetOutput<DtoResult_2001>(jsonData, ref para);
            if (!string.IsNullOrWhiteSpace(para.Error))
                return para.Error;

            if (output == null)
            {
                para.Error = "医保接口返回信息异常！";
                return para.Error;
            }


            // `ConvertAll<object>` builds a new `List<object>` from `trtinfo`, so callers receive
            // an untyped list regardless of the DTO type. The same projection is used by every
            // list query in this file.
            var list = output.trtinfo.ConvertAll<object>(s => s);
            para.listObject = list;

            return "";
        }
        #endregion 2001-操作人员查询

        #region 2503-人员慢病备案接口
        /// <summary>
        /// Forwards the chronic-disease record `model` and the two date strings to `Post_2503`
        /// unchanged.
        /// </summary>
        public virtual string GetManBingRegister(ref SiInterfaceParameter para,Jalvanor.Erp.Models.YiBao.SdkDto.Yb1309Entity model, string hosp_ide_date, string begndate)
        {
            //1.发送请求
            var jsonData = this.Post_2503(ref para,model,hosp_ide_date,begndate);

            //3.解析响应
            DtoResult_2503 output = this.GetOutput<DtoResult_2503>(jsonData, ref para);
            // The return value is either error text or the filing serial number. The string alone
            // cannot tell them apart, so callers must test `para.Error` before treating the result
            // as a serial.
            if (!string.IsNullOrWhiteSpace(para.Error))
                return para.Error;

            if (output == null)
            {
                para.Error = "医保接口返回信息异常！";
                return para.Error;
            }

            // The serial returned here is the value `GetManBingCancel` later takes to undo the
            // filing.
            return output.result.trt_dcla_detl_sn;
        }
        #endregion 2503-人员慢病备案接口

        #region 2504-门慢门特备案撤销
        /// <summary>
        /// Reports nothing through its return; a failed cancellation shows only as text in
        /// `para.Error` set by `GetOutput`.
        /// </summary>
        public virtual void GetManBingCancel(ref SiInterfaceParameter para,string trt_dcla_detl_sn)
        {
            //1.发送请求
            var jsonData = this.Post_2504(ref para, trt_dcla_detl_sn);
            //2.解析响应
            this.GetOutput(jsonData, ref para);
        }
        #endregion 2504-门慢门特备案撤销

        #region 1901-医药机构字典同步
        /// <summary>
        /// 1901-医药机构字典同步
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public virtual void DictionaryQuery(ref SiInterfaceParameter para)
        {
            //1.发送请求
            var jsonData = Post_1901(ref para);

            //2.解析响应
            DtoResult_1901 output =this.GetOutput<DtoResult_1901>(jsonData, ref para);
            // `GetOutput` has already put a parse or business error into `para.Error`, so the
            // method stops without touching `para.listObject`.
            if (!string.IsNullOrWhiteSpace(para.Error))
                return;

            // A successful status with no body still counts as a failure, marked by the fixed
            // "abnormal insurance reply" text. The same guard appears in each typed query below.
            if (output == null)
            {
                para.Error = "医保接口返回信息异常！";
                return;
            }

            // The dictionary rows from the reply replace whatever list `para.listObject` held
            // before.
            var list = output.list.ConvertAll<object>(s => s);
            para.listObject = list;
        }
        #endregion 1901-医药机构字典同步

        #region 1201-医药机构信息查询
        /// <summary>
        /// 1201-医药机构信息查询
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public virtual void MedicalOrganization(ref SiInterfaceParameter para)
        {
            //1.发送请求
            var jsonData = Post_1201(ref para);

            //2.解析响应
            DtoResult_1201 output = this.GetOutput<DtoResult_1201>(jsonData, ref para);
            // `Post_1201` reads its search criteria from `para.Obj`, so the caller must place a
            // `DtoParam_1201` there before calling.
            if (!string.IsNullOrWhiteSpace(para.Error))
                return;

            if (output == null)
            {
                para.Error = "医保接口返回信息异常！";
                return;
            }

            // Publishes the institution rows through the shared `para.listObject` slot.
            var list = output.medinsinfo.ConvertAll<object>(s => s);
            para.listObject = list;
        }
        #endregion

        #region 5102-个人医疗费用单据详情查询
        /// <summary>
        /// 5102-个人医疗费用单据详情查询
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public void MedicalBoardPsnQuery(ref SiInterfaceParameter para)
        {
            //1.发送请求
            var jsonData = Post_5102(ref para);

            //2.解析响应
            DtoResult_5102 output = this.GetOutput<DtoResult_5102>(jsonData, ref para);
            // Stops before the list is read whenever `GetOutput` reported a problem, so
            // `para.listObject` keeps its previous value on failure.
            if (!string.IsNullOrWhiteSpace(para.Error))
                return;

            if (output == null)
            {
                para.Error = "医保接口返回信息异常！";
                return;
            }


            // The fee-document detail rows from 5102 become the caller's result list.
            var list = output.feedetail.ConvertAll<object>(s => s);
            para.listObject = list;
        }
        #endregion 5102-个人医疗费用单据详情查询

        #region 5201-人员就诊信息查询
        /// <summary>
        /// 5201-人员就诊信息查询
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public void MedicalInfoQuery(ref SiInterfaceParameter para)
        {
            //1.发送请求
            var jsonData = Post_5201(ref para);

            //2.解析响应
            DtoResult_5201 output = this.GetOutput<DtoResult_5201>(jsonData, ref para);
            // Error check first, then the null check; only a parsed, successful reply reaches the
            // list copy.
            if (!string.IsNullOrWhiteSpace(para.Error))
                return;

            if (output == null)
            {
                para.Error = "医保接口返回信息异常！";
                return;
            }

            // Visit records from 5201 are copied into the untyped result list.
            var list = output.mdtrtinfo.ConvertAll<object>(s => s);
            para.listObject = list;
        }
        #endregion 5201-人员就诊信息查询

        #region 5202-人员诊断信息查询
        /// <summary>
        /// 5202-人员诊断信息查询
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public void DiagnosisInfoQuery(ref SiInterfaceParameter para)
        {
            //1.发送请求
            var jsonData = Post_5202(ref para);

            //2.解析响应
            DtoResult_5202 output = this.GetOutput<DtoResult_5202>(jsonData, ref para);
            // Same guard pattern as the other queries; failures are reported only through
            // `para.Error`.
            if (!string.IsNullOrWhiteSpace(para.Error))
                return;

            if (output == null)
            {
                para.Error = "医保接口返回信息异常！";
                return;
            }

            // Diagnosis rows from 5202 replace `para.listObject`.
            var list = output.diseinfo.ConvertAll<object>(s => s);
            para.listObject = list;
        }
        #endregion 5202-人员诊断信息查询

        #region 5203-重复收费检测明细查询

        //门诊挂号结算
        /// <summary>
        /// 5203-重复收费检测明细查询:门诊挂号结算
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public virtual void SettlementInfoQuery(ref SiInterfaceParameter para)
        {
            //1.发送请求
            var jsonData = Post_5203(ref para);

            //2.解析响应
            DtoResult_5203 output = this.GetOutput<DtoResult_5203>(jsonData, ref para);
            // Returns quietly on any error already recorded by `GetOutput`.
            if (!string.IsNullOrWhiteSpace(para.Error))
                return;

            if (output == null)
            {
                para.Error = "医保接口返回信息异常！";
                return;
            }
            // The 5203 reply carries two parts: a detail list and a settlement summary, returned
            // through separate slots in `para`.
            var setldetails = output.setldetail;
            var setlinfo = output.setlinfo;
            // The detail list is optional. When it is absent, `para.listObject` is left unchanged
            // and is not cleared, so a caller may still see a list from an earlier call.
            if (setldetails != null)
            {
                var list = setldetails.ConvertAll<object>(s => s);
                para.listObject = list;
            }

            // `para.Obj` is overwritten with the summary even when it is null. `Obj` is also the
            // input slot that `Post_1201` reads, so callers must not expect their input object to
            // survive this call.
            para.Obj = setlinfo;
        }

        //住院结算
        /// <summary>
        /// 5203-重复收费检测明细查询:住院结算
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public virtual void SettlementInfoByTimeQuery(ref SiInterfaceParameter para)
        {

        }
        #endregion 5203-重复收费检测明细查询

        #region 5204-费用明细查询
        /// <summary>
        /// 5204-费用明细查询
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public void CostDetailQuery(ref SiInterfaceParameter para)
        {
            // Sends the 5204 fee-detail request built from `para`.
            var jsonData = Post_5204(ref para);
            // The 5204 output is deserialized straight into a list, so the reply's data is
            // expected to be a JSON array rather than an object wrapping one.
            var output = GetOutput<List<DtoResult_5204>>(jsonData, ref para);
            if (!string.IsNullOrWhiteSpace(para.Error))
                return;

            if (output == null)
            {
                para.Error = "医保接口返回信息异常！";
                return;
            }

            // The list itself is projected; there is no wrapper property to unwrap, unlike the
            // other queries.
            var list = output.ConvertAll<object>(s => s);
            para.listObject = list;
        }
        #endregion 5204-费用明细查询

        #region 5206-参保人员累计信息查询
        /// <summary>
        /// 5206-参保人员累计信息查询
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public void PsnAccumulativeInfoquery(ref SiInterfaceParameter para)
        {
            //1.发送请求
            var jsonData = Post_5206(ref para);

            //2.解析响应
            DtoResult_5206 output = GetOutput<DtoResult_5206>(jsonData, ref para);
            // Same error-first guard as the other typed queries.
            if (!string.IsNullOrWhiteSpace(para.Error))
                return;

            if (output == null)
            {
                para.Error = "医保接口返回信息异常！";
                return;
            }

            // Accumulated-amount rows from 5206 become the result list.
            var list = output.cuminfo.ConvertAll<object>(s => s);
            para.listObject = list;


        }
        #endregion 5206-参保人员累计信息查询

        #region 5302-参保人员定点信息查询

        public void PsnDesignatedHospitals(ref SiInterfaceParameter para)
        {
            // Sends the 5302 request; the numbering of the steps below skips because this method
            // has no separate build step here.
            var jsonData = Post_5302(ref para);


            //4.解析响应
            DtoResult_5302 output = this.GetOutput<DtoResult_5302>(jsonData, ref para);
            // Errors recorded by `GetOutput` end the call before the list is read.
            if (!string.IsNullOrWhiteSpace(para.Error))
                return;

            if (output == null)
            {
                para.Error = "医保接口返回信息异常！";
                return;
            }

            // Designated-institution rows for the person from 5302 go into `para.listObject`.
            var list = output.psnfixmedin.ConvertAll<object>(s => s);
            para.listObject = list;
        }

        #endregion 5302-参保人员定点信息查询

        #region 5205-人员费用记录查询

        public void PsnDiseMedicalRecordsquery(ref SiInterfaceParameter para)
        {
            //1.发送请求
            var jsonData = Post_5205(ref para);

            //2.解析响应
            var output = GetOutput<DtoResult_5205>(jsonData, ref para);
            // Failure leaves the previous `listObject` in place.
            if (!string.IsNullOrWhiteSpace(para.Error))
                return;

            if (output == null)
            {
                para.Error = "医保接口返回信息异常！";
                return;
            }

            // Fee records from 5205 are published through the same untyped list slot.
            var list = output.feedetail.ConvertAll<object>(s => s);
            para.listObject = list;
        }

        #endregion 5205-人员费用记录查询

        public virtual List<YbGoodsBaseInfoDto> GetProjectCost(ref SiInterfaceParameter para)
        {
            return null;
        }
        #region 接口0级请求
        /// <summary>
        /// 9001-签到信息
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        protected virtual string Post_9001(ref SiInterfaceParameter para)
        {
            // MAC and IP are gathered on each sign-in and sent along with the operator code.
            var mac = GetMac();
            var ip = GetIP();
            // With no current user the operator number is sent as an empty string rather than
            // null.
            DtoParam_9001 inputStruct = new DtoParam_9001
            {
                opter_no = CurrentUser?.UserCode ?? string.Empty,
                ip = ip,
                mac = mac,
            };

            var inputParamter = new DtoParamInput
            {
                signIn = inputStruct
            };
            // Sign-in passes an empty sign number and an empty region, because no sign number
            // exists until this call returns.
            return si.Post(inputParamter, "9001", "", "", ref para);
        }

        /// <summary>
        /// 9002-签退信息
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        protected virtual string Post_9002(ref SiInterfaceParameter para)
        {
            // The sign number from the earlier 9001 sign-in identifies the session to close; it
            // goes both into the body and into the `sign_no` argument of `si.Post`.
            DtoParam_9002 inputStruct = new DtoParam_9002
            {
                sign_no = para.sign_no,//签到时取得的唯一标识
                opter_no = CurrentUser?.UserCode ?? string.Empty,
            };

            var inputParamter = new DtoParamInput
            {
                signOut = inputStruct
            };
            return si.Post(inputParamter, "9002", para.sign_no, "", ref para);
        }

        /// <summary>
        /// 1101-人员信息获取
        /// </summary>
        /// <returns></returns>
        protected virtual string Post_1101(ref SiInterfaceParameter para)
        {
            // `isSuccess` and `outMsg` are reused by the reader call of whichever card mode is
            // taken below.
            var isSuccess = false;

            var outMsg = "";

            // 初始化读卡器业务
            isSuccess = si.InitCardBus(ref para, out outMsg);

            // If the reader cannot be initialised, nothing is posted. Like every early exit in
            // this method, it sets `SbPay` to zero and returns an empty string, which callers see
            // as "no reply".
            if (!isSuccess)
            {
                para.Error = "读卡器初始化失败！\r\n" + outMsg;
                para.SbPay = 0.00M;
                return "";
            }

            // `OperType.身份证` here is only a starting value; it is replaced by `para.OpCardType`
            // once the front-end flag has been checked.
            OperType operType = OperType.身份证;
            // Null certificate number and name become empty strings before any reader call can
            // change `para`, so the manual branch works with the values the caller supplied.
            var ibCardCodeTemp = para.INumber ?? "";
            var nameTemp = para.Name ?? "";

            var _cardInfo1101 = new DtoParam_1101();

            // The card mode is trusted only when the front end has marked it chosen through
            // `IsUseFrmYBOP`; otherwise the method refuses to guess a mode.
            if (!para.IsUseFrmYBOP)
            {
                para.Error = "请先在前端选择读卡方式（para.OpCardType）并置 IsUseFrmYBOP=true 后重试。";
                para.SbPay = 0.00M;
                return "";
            }

            operType = para.OpCardType;

            // The PIN-change and password-change modes never post 1101. On success `para.Error` is
            // still set to the "password change done" text, so a caller that stops on any error
            // also stops here, while `Output.Message` carries the success text.
            if (operType == OperType.社保卡PIN)
            {
                var outMessage = "";
                var isOk = si.ChangePIN(ref para, out outMessage);
                // A failure message from the reader is appended when there is one; otherwise only
                // the fixed failure text is used.
                if (!isOk && !string.IsNullOrWhiteSpace(outMessage))
                    para.Error = "修改社保卡PIN码失败！" + outMessage;
                else if (!isOk)
                    para.Error = "修改社保卡PIN码失败！";
                if (isOk)
                {
                    para.Output.Message = "修改社保卡PIN码成功。";
                    para.Error = "修改密码完成。";
                }
                
                para.SbPay = 0.00M;
                return "";
            }
            else if (operType == OperType.修改密码)
            {
                // Same pattern as the PIN branch, but through `ChangePass`, with its own messages.
                var outMessage = "";
                var isOk = si.ChangePass(ref para, out outMessage);
                if (!isOk && !string.IsNullOrWhiteSpace(outMessage))
                    para.Error = "修改密码失败！" + outMessage;
                else if (!isOk)
                    para.Error = "修改密码失败！";
                if (isOk)
                {
                    para.Output.Message = "修改密码成功。";
                    para.Error = "修改密码完成。";
                }
                 
                para.SbPay = 0.00M;
                return "";
            }
            else if (operType == OperType.电子凭证)
            {
                // Electronic-voucher mode: the QR-code reader fills `qrCode`, and its token
                // becomes the certificate number sent in the request.
                var qrCode = new ReadQrCodeResult();
                isSuccess = si.ReadQRCode(ref para, out qrCode, out outMsg);
                // The reader may write `para.Error` itself; that is checked before `isSuccess`, so
                // a reader-set error wins over the generic failure text below.
                if (!string.IsNullOrWhiteSpace(para.Error))
                {
                    para.SbPay = 0.00M;
                    return "";
                }

                if (!isSuccess || qrCode == null)
                {
                    para.Error = "读取电子凭证失败！\r\n" + outMsg;
                    para.SbPay = 0.00M;
                    return "";
                }

                // The three reader modes set distinct certificate types: "01" for the electronic
                // voucher, "02" for the ID card and "03" for the social-security card. The number
                // sent is the token, the ID number or the card number respectively.
                _cardInfo1101.mdtrt_cert_type = "01";
                _cardInfo1101.mdtrt_cert_no = qrCode.ecToken;
                _cardInfo1101.psn_cert_type = qrCode.psn_cert_type;

                _cardInfo1101.certno = qrCode.certno;
                _cardInfo1101.card_sn = qrCode.card_sn;
                _cardInfo1101.psn_name = qrCode.psn_name;
            }
            else if (operType == OperType.身份证)
            {
                var idCard = new ReadIDCardResult();



                //读取身份证信息
                isSuccess = si.ReadIDCard(ref para, out idCard, out outMsg);
                // As in the voucher branch, an error written by the reader ends the call before
                // the success flag is checked.
                if (!string.IsNullOrWhiteSpace(para.Error))
                {
                    para.SbPay = 0.00M;
                    return "";
                }

                if (!isSuccess || idCard == null)
                {
                    para.Error = "读取身份证信息失败！\r\n" + outMsg;
                    para.SbPay = 0.00M;
                    return "";
                }

                // For an ID card, the certificate number doubles as the number for the visit
                // credential.
                _cardInfo1101.mdtrt_cert_type = "02";
                _cardInfo1101.mdtrt_cert_no = idCard.certno;
                _cardInfo1101.psn_cert_type = idCard.psn_cert_type;

                _cardInfo1101.certno = idCard.certno;
                _cardInfo1101.card_sn = idCard.card_sn;
                _cardInfo1101.psn_name = idCard.psn_name;
            }
            else if (operType == OperType.社保卡)
            {
                var ybCard = new ReadYBCardResult();
                isSuccess = si.ReadYBCard(ref para, out ybCard, out outMsg);

                // The social-security card reader follows the same two-step check: reader error
                // first, then success flag and null result.
                if (!string.IsNullOrWhiteSpace(para.Error))
                {
                    para.SbPay = 0.00M;
                    return "";
                }

                if (!isSuccess || ybCard == null)
                {
                    para.Error = "读取社保卡信息失败！\r\n" + outMsg;
                    para.SbPay = 0.00M;
                    return "";
                }

                // For a card, the visit credential is the card number, while `certno` still
                // carries the holder's ID number.
                _cardInfo1101.mdtrt_cert_type = "03";
                _cardInfo1101.mdtrt_cert_no = ybCard.cardno;
                _cardInfo1101.psn_cert_type = ybCard.psn_cert_type;

                _cardInfo1101.certno = ybCard.certno;
                _cardInfo1101.card_sn = ybCard.card_sn;
                _cardInfo1101.psn_name = ybCard.psn_name;
            }
            else if (operType == OperType.手动输入患者)
            {
                // In manual mode the certificate number typed at the till (para.INumber) and the
                // name the caller keeps in para.Name are posted, with no card serial.
                _cardInfo1101.mdtrt_cert_type = "02";
                // The manual entry uses one typed number for both the visit credential and the
                // person's certificate, with `psn_cert_type` fixed to "1".
                _cardInfo1101.mdtrt_cert_no = ibCardCodeTemp;
                _cardInfo1101.psn_cert_type = "1";
                _cardInfo1101.certno = ibCardCodeTemp;
                _cardInfo1101.psn_name = nameTemp;//在手动输入的情况下姓名将由HIS系统填报

                _cardInfo1101.card_sn = "";

                // Writes back the null-normalised value, so a null `para.INumber` becomes "" after
                // this call.
                para.INumber = ibCardCodeTemp;
            }
            else
            {
                // Any card mode not handled above ends with an error and no request.
                para.Error = "未实现的读卡类型";
                para.SbPay = 0.00M;
                return "";
            }

            // The credential type, number and card serial are copied back into `para`; later
            // settlement calls read them from there. The request then goes out with
            // `para.insuplc_admdvs`, or an empty region when that is null.
            para.mdtrt_cert_type = _cardInfo1101.mdtrt_cert_type;
            para.mdtrt_cert_no = _cardInfo1101.mdtrt_cert_no;
            para.card_sn = _cardInfo1101.card_sn;


            //1.构造业务数据
            var inputStruct = new DtoParamInput
            {
                data = _cardInfo1101
            };

            //2.发送请求
            var jsonData = si.Post(inputStruct, "1101", para.sign_no, para.insuplc_admdvs ?? "", ref para);

            // The raw reply is returned without parsing; the public caller passes it to
            // `GetOutput`.
            return jsonData;
        }

        /// <summary>
        /// 1201-医药机构信息查询
        /// </summary>
        /// <returns></returns>
        protected virtual string Post_1201(ref SiInterfaceParameter para)
        {
            //1.构造业务数据
            var param = (DtoParam_1201)para.Obj;
            // `para.Obj` is cast directly to `DtoParam_1201`, so any other type there makes the
            // cast throw before anything is sent.
            var inputStruct = new DtoParamInput
            {
                medinsinfo = param
            };

            //2.发送请求
            var jsonData = si.Post(inputStruct, "1201", para.sign_no, "", ref para);

            return jsonData;
        }

        /// <summary>
        /// Directory下载
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        protected virtual string Post_DirectoryDownAll(ref SiInterfaceParameter para)
        {
            // Sends catalogue code 1301 with the version fixed at "0" instead of `para.version`,
            // and without the sign-number override that `Post_1301` applies.
            var inputStruct = new DtoParam_130N
            {
                ver = "0",
            };

            var inputData = new DtoParamInput
            {
                data = inputStruct
            };
            return si.Post(inputData, "1301", para.sign_no, "", ref para);
        }

        /// <summary>
        /// 1301-医保信息分类查询服务-临床诊疗项目目录
        /// </summary>
        /// <returns></returns>
        protected virtual string Post_1301(ref SiInterfaceParameter para)
        {
            // The catalogue version comes from `para.version` unchanged, even when it is blank.
            var inputStruct = new DtoParam_130N
            {
                ver = para.version,
            };

            var inputData = new DtoParamInput
            {
                data = inputStruct
            };


            new object();

            // A non-blank sign number on the current user replaces `para.sign_no`. Because `para`
            // is passed by `ref`, the replacement stays in the caller's object after the call.
            if (!string.IsNullOrWhiteSpace(CurrentUser.SignNo))
            {
                para.sign_no = CurrentUser.SignNo;
            }



            return si.Post(inputData, "1301", para.sign_no, "", ref para);
        }

        /// <summary>
        /// 1302-药品目录
        /// </summary>
        /// <returns></returns>
        protected virtual string Post_1302(ref SiInterfaceParameter para)
        {
            // Same version-only request as 1301, but it keeps whatever `para.sign_no` the caller
            // set.
            var inputStruct = new DtoParam_130N
            {
                ver = para.version,
            };

            var inputData = new DtoParamInput
            {
                data = inputStruct
            };

            new object();

          
            return si.Post(inputData, "1302", para.sign_no, "", ref para);
        }

        /// <summary>
        /// 1303-诊疗项目目录
        /// </summary>
        /// <returns></returns>
        protected virtual string Post_1303(ref SiInterfaceParameter para)
        {
            // A blank version becomes "0"; for example, a null or "  " `para.version` is sent as
            // `ver = "0"`, while "12" is sent as "12".
            var inputStruct = new DtoParam_130N
            {
                ver = string.IsNullOrWhiteSpace(para.version) ? "0" : para.version,
            };

            var inputData = new DtoParamInput
            {
                data = inputStruct
            };

            new object();

            
            return si.Post(inputData, "1303", para.sign_no, "", ref para);
        }

        /// <summary>
        /// 1304-医疗服务项目目录
        /// </summary>
        /// <returns></returns>
        protected virtual string Post_1304(ref SiInterfaceParameter para)
        {
            // A paged search: the product name and list code come from `para`, and null becomes
            // "". All other filters are sent empty, except the validity flag.
            var inputStruct = new DtoParam_1304
            {
                drug_genname = "",
                drug_prodname = para.GoodName ?? "",
                genname_codg = "",
                med_list_codg = para.hilist_code ?? "",
                mlms_name = "",
                opt_begn_time = "",
                opt_end_time = "",
                page_num = para.page_num,
                page_size = para.page_size,
                reg_name = "",
                rid = "",
                tcmherb_name = "",
                updt_time = para.updt_time,
                vali_flag = "1", //医保中心要求这里填1
                ver = "",
                ver_name = "",
            };
            var inputData = new DtoParamInput
            {
                data = inputStruct
            };
            new object();
            // Unlike the plain catalogue calls, this passes the insured region from
            // `para.insuplc_admdvs` to `si.Post`.
            return si.Post(inputData, "1304", para.sign_no, para.insuplc_admdvs, ref para);
        }

        /// <summary>
        /// 医保信息分类查询服务-民族字典
        /// </summary>
        /// <returns></returns>
        protected virtual string Post_1305(ref SiInterfaceParameter para)
        {
            // Version-only request for code 1305, built the same way as 1301.
            var inputStruct = new DtoParam_130N
            {
                ver = para.version,
            };

            var inputData = new DtoParamInput
            {
                data = inputStruct
            };


            new object();
            return si.Post(inputData, "1305", para.sign_no, "", ref para);
        }

        /// <summary>
        /// 医保信息分类查询服务-行政区划字典
        /// </summary>
        /// <returns></returns>
        protected virtual string Post_1306(ref SiInterfaceParameter para)
        {
            // Version-only request for code 1306, with an empty region.
            var inputStruct = new DtoParam_130N
            {
                ver = para.version,
            };

            var inputData = new DtoParamInput
            {
                data = inputStruct
            };

            new object();
            return si.Post(inputData, "1306", para.sign_no, "", ref para);
        }

        /// <summary>
        /// 医保信息分类查询服务-医药机构类别
        /// </summary>
        /// <returns></returns>
        protected virtual string Post_1307(ref SiInterfaceParameter para)
        {


            // Version-only request for code 1307.
            var inputStruct = new DtoParam_130N
            {
                ver = para.version,
            };

            var inputData = new DtoParamInput
            {
                data = inputStruct
            };

            new object();
            return si.Post(inputData, "1307", para.sign_no, "", ref para);
        }

        /// <summary>
        /// 1308-医疗待遇审批类型
        /// </summary>
        /// <returns></returns>
        protected virtual string Post_1308(ref SiInterfaceParameter para)
        {
            // Version-only request for code 1308, using the caller's sign number as given.
            var inputStruct = new DtoParam_130N
            {
                ver = para.version,
            };

            var inputData = new DtoParamInput
            {
                data = inputStruct
            };

            new object();
           
            return si.Post(inputData, "1308", para.sign_no, "", ref para);
        }

        /// <summary>
        /// 1309-医保经办机构字典
        /// </summary>
        /// <returns></returns>
        protected virtual string Post_1309(ref SiInterfaceParameter para)
        {
            // Version-only request for code 1309.
            var inputStruct = new DtoParam_130N
            {
                ver = para.version,
            };

            var inputData = new DtoParamInput
            {
                data = inputStruct
            };

            new object();

            // As in `Post_1301`, a non-blank sign number on the current user replaces
            // `para.sign_no`, and the change persists for the caller.
            if (!string.IsNullOrWhiteSpace(CurrentUser.SignNo))
            {
                para.sign_no = CurrentUser.SignNo;
            }


            return si.Post(inputData, "1309", para.sign_no, "", ref para);
        }

        /// <summary>
        /// 医保信息分类查询服务-中心通用字典
        /// </summary>
        /// <returns></returns>
        protected virtual string Post_1310(ref SiInterfaceParameter para)
        {
            var jsonData = "";
           
            return jsonData;
        }

        /// <summary>
        /// 医保信息分类查询服务-医保诊断字典
        /// </summary>
        /// <returns></returns>
        protected virtual string Post_1311(ref SiInterfaceParameter para)
        {
            var jsonData = "";
            
            return jsonData;
        }


        /// <summary>
        /// 医保信息分类查询服务-医保医疗服务项目（数据层交互）
        /// </summary>
        /// <returns></returns>
        protected virtual string Post_1312(ref SiInterfaceParameter para)
        {
            // A paged search by list code and name; null inputs become "". The update time and
            // page fields come from `para`, and the remaining filters are empty.
            var inputStruct = new DtoParam_1312
            {
                begndate = "",
                chrgitm_lv = "",
                hilist_code = para.hilist_code ?? "",
                hilist_name = para.GoodName ?? "",
                hilist_use_type = "",
                insu_admdvs = "",
                list_type = "",
                lmt_cpnd_type = "",
                lmt_used_flag = "",
                matn_used_flag = "",
                med_chrgitm_type = "",
                med_use_flag = "",
                page_num = para.page_num,
                page_size = para.page_size,
                pinyin = "",
                query_date = "",
                updt_time = para.updt_time,
                vali_flag = "1", //医保中心要求这里填1
                wubi = "",
            };

            var inputData = new DtoParamInput
            {
                data = inputStruct
            };


            // Passes the insured region along with the 1312 request, like `Post_1304`.
            return si.Post(inputData, "1312", para.sign_no, para.insuplc_admdvs, ref para);
        }

        /// <summary>
        /// 医保信息分类查询服务-医保药品（数据层交互）
        /// </summary>
        /// <returns></returns>
        protected virtual string Post_1313(ref SiInterfaceParameter para)
        {
            var jsonData = "";
           
            return jsonData;
        }

        /// <summary>
        /// 医保信息分类查询服务-医保医用耗材（数据层交互）
        /// </summary>
        /// <returns></returns>
        protected virtual string Post_1314(ref SiInterfaceParameter para)
        {
            // Version-only request for code 1314, with an empty region and the caller's sign
            // number.
            var inputStruct = new DtoParam_130N
            {
                ver = para.version,
            };

            var inputData = new DtoParamInput
            {
                data = inputStruct
            };

            new object();

           
            return si.Post(inputData, "1314", para.sign_no, "", ref para);
        }



        #endregion 接口0级请求
    }
}
