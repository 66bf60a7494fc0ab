/*
 * Sends requests to the medical insurance interfaces and turns their replies into results held in
 * the shared SiInterfaceParameter. Every call passes that parameter by ref, and errors come back
 * through para.Error. The 3508–3513 queries post a request, parse the output into typed rows and
 * hand them over as para.listObject. The account mutual-aid methods build a request DTO, send it
 * through si.Post, check the reply step by step and write YbBillLog rows through _billLogDal. The
 * debug entry points build a fresh parameter from raw strings, post it, decrypt the SM4 "output"
 * field where they can, and return indented JSON text for display.
 */
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Models.Common.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Medical.SiService
{
    /// <summary>
    /// SI（医保/云医保）客户端业务基类。
    /// </summary>
    public abstract partial class MedicalSiService<TChannel> : IMedicalSiService, ISiInterfaceUtility where TChannel : IMedicalSiChannel
    {
        #region 监控编码模块
        /// <summary>
        /// 3512监控编码购进存查询
        /// </summary>
        /// <param name="para">【必传】入参3512信息</param>
        public void MonCodeBuyInfoQuery(ref SiInterfaceParameter para)
        {
            // The request and the parse share para, so a channel error set by the post and a parse
            // error set by GetOutput both end up in para.Error.
            string str = Post_3512(ref para);
            List<DtoOutput_3512> dto = GetOutput<List<DtoOutput_3512>>(str, ref para);
            // The result is used only when neither step left an error. Otherwise para.Error stays
            // as it was set, and listObject is left untouched.
            if (string.IsNullOrWhiteSpace(para.Error))
            {
                // Only a null result becomes the "no data" error. An empty list is not null, so it
                // passes through as an empty listObject.
                if (dto == null)
                {
                    para.Error = "未查询到数据！";
                    return;
                }
                // ConvertAll boxes each DTO as object, so every query shares the same listObject
                // shape. For example, three DtoOutput_3512 rows become three objects in the same
                // order.
                List<object> objlist = dto.ConvertAll(s => s as object);
                para.listObject = objlist;
            }
        }
        /// <summary>
        /// 3513监控编码购进存查询
        /// </summary>
        /// <param name="para">【必传】入参3513信息</param>
        public void MonCodeSellInfoQuery(ref SiInterfaceParameter para)
        {
            // This is the same flow as MonCodeBuyInfoQuery, but with 3513 request and output
            // types.
            string str = Post_3513(ref para);
            List<DtoOutput_3513> dto = GetOutput<List<DtoOutput_3513>>(str, ref para);
            if (string.IsNullOrWhiteSpace(para.Error))
            {
                if (dto == null)
                {
                    para.Error = "未查询到数据！";
                    return;
                }
                List<object> objlist = dto.ConvertAll(s => s as object);
                para.listObject = objlist;
            }
        }
        #endregion
        #region 3508-3511购销存数据查询
        /// <summary>
        /// 3508医药机构库存信息查询
        /// </summary>
        /// <param name="para">【必传】入参3508信息</param>
        public void StockInfoQuery(ref SiInterfaceParameter para)
        {
            // This uses the same post, parse, null-check and boxing sequence as the monitor-code
            // queries, here with the 3508 types.
            string str = Post_3508(ref para);
            List<DtoOutput_3508> dto = GetOutput<List<DtoOutput_3508>>(str, ref para);
            if (string.IsNullOrWhiteSpace(para.Error))
            {
                if (dto == null)
                {
                    para.Error = "未查询到数据！";
                    return;
                }
                List<object> objlist = dto.ConvertAll(s => s as object);
                para.listObject = objlist;
            }
        }
        /// <summary>
        /// 3509医药机构进销存变更信息查询
        /// </summary>
        /// <param name="para">【必传】入参3509信息</param>
        public void StockChangesInfoQuery(ref SiInterfaceParameter para)
        {
            // This is the same pattern with the 3509 types. A null result is reported as "no
            // data", and a non-null result is boxed into listObject.
            string str = Post_3509(ref para);
            List<DtoOutput_3509> dto = GetOutput<List<DtoOutput_3509>>(str, ref para);
            if (string.IsNullOrWhiteSpace(para.Error))
            {
                if (dto == null)
                {
                    para.Error = "未查询到数据！";
                    return;
                }
                List<object> objlist = dto.ConvertAll(s => s as object);
                para.listObject = objlist;
            }
        }
        /// <summary>
        /// 3510医药机构进销存汇总信息查询
        /// </summary>
        /// <param name="para">【必传】入参3510信息</param>
        public void BuyInfoQuery(ref SiInterfaceParameter para)
        {
            // This is the same pattern with the 3510 types.
            string str = Post_3510(ref para);
            List<DtoOutput_3510> dto = GetOutput<List<DtoOutput_3510>>(str, ref para);
            if (string.IsNullOrWhiteSpace(para.Error))
            {
                if (dto == null)
                {
                    para.Error = "未查询到数据！";
                    return;
                }
                List<object> objlist = dto.ConvertAll(s => s as object);
                para.listObject = objlist;
            }
        }
        /// <summary>
        /// 3511医药机构进销存分类汇总信息查询
        /// </summary>
        /// <param name="para">【必传】入参3511信息</param>
        public void SellInfoQuery(ref SiInterfaceParameter para)
        {
            // This is the same pattern with the 3511 types.
            string str = Post_3511(ref para);
            List<DtoOutput_3511> dto = GetOutput<List<DtoOutput_3511>>(str, ref para);
            if (string.IsNullOrWhiteSpace(para.Error))
            {
                if (dto == null)
                {
                    para.Error = "未查询到数据！";
                    return;
                }
                List<object> objlist = dto.ConvertAll(s => s as object);
                para.listObject = objlist;
            }
        }
        #endregion



        #region 账户共祭
        /// <summary>
        /// 个账共济序列号绑定（2596接口）
        /// </summary>
        public virtual string Post_2596(ref SiInterfaceParameter para)
        {
            // Authorizer values come from the auther* fields and user values from the user*
            // fields. The user's settlement and visit IDs are taken from SettlementNumber and
            // HospitalNumber, and the institution code comes from system settings rather than from
            // para.
            DtoParam_2596 tmp = new DtoParam_2596()
            {
                autherCertno = para.autherCertno,
                autherName = para.autherName,
                userCertno = para.userCertno,
                acctUserName = para.acctUserName,
                insuType = para.autherinsuType,
                acctPay = para.acctPay,
                fixmedinsCode = _systemContext.Settings.MedicalInstitutionID,
                mdtrt_cert_type = para.auther_mdtrt_cert_type,
                mdtrt_cert_no = para.auther_mdtrt_cert_no,
                userSetlId = para.SettlementNumber,
                userMdtrtId = para.HospitalNumber,
                userMedType = para.med_type_ydgy
            };
            // The 2596 payload is placed under acctMulaidBind, not under data as in the 2589
            // query.
            DtoParamInput paramInput = new DtoParamInput()
            {
                acctMulaidBind = tmp,
            };
            // A null insuplc_admdvs is sent as an empty string. si.Post receives para by ref, and
            // callers check para.Error afterwards.
            return si.Post(paramInput, "2596", para.sign_no, para.insuplc_admdvs ?? "", ref para);
        }
        /// <summary>
        /// 账户共祭结算
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public virtual decimal AcctMulaidBindSettle(ref SiInterfaceParameter para)
        {
            // Clears any earlier error, so the checks below react only to this call.
            para.Error = "";
            string rst = Post_2596(ref para);
            // An empty reply is checked first. It gets the generic message even if para.Error is
            // also set.
            if (string.IsNullOrWhiteSpace(rst))
            {
                para.Error = "账户代支结算接口异常";
                return 0;
            }
            // When the channel reports an error, the raw reply is appended as detail.
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                para.Error = "调用账户代支结算接口报错！\r\n详细信息：\r\n" + rst;
                return 0;
            }
            // A null result and a parse error set by GetOutput are both reported with the same
            // message, which includes the raw reply.
            DtoResult_2596 list = GetOutput<DtoResult_2596>(rst, ref para);
            if (list == null)
            {
                para.Error = "解析账户代支结算信息失败！\r\n详细信息：\r\n" + rst;
                return 0;
            }
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                para.Error = "解析账户代支结算信息失败！\r\n详细信息：\r\n" + rst;
                return 0;
            }

            // Builds the settlement log row. Amounts are stored as strings, and prebalc holds the
            // authorizer balance from para. refd_setl_flag is 0 here and 1 in AcctMulaidBindUnDo.
            // para.baseinfo is dereferenced, so a null baseinfo throws NullReferenceException.
            YbBillLog tmpLog = new YbBillLog()
            {
                SaleNo = para.SaleNo,
                SettlementNumber = para.SettlementNumber,
                Response = rst,
                PsnInfo_Response = para.PsnInfo_Response,
                setl_id = list.setlId,
                mdtrt_id = list.mdtrtId,
                clr_type = list.clrType,
                insutype = list.insuType,
                clr_optins = list.clrOptions,
                medfee_sumamt = list.medfeeSumamt.ToString(),
                fund_pay_sumamt = list.fundPaySumamt.ToString(),
                balc = list.balance.ToString(),
                prebalc = para.auther_balc.ToString(),
                setl_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                psn_no = para.baseinfo.psn_no,
                acct_pay = list.acctPay.ToString(),
                insuplc_admdvs = para.insuplc_admdvs,
                med_type = para.med_type_ydgy,
                psn_type = para.auther_psn_type,
                cert_no = para.autherCertno,
                mdtrt_cert_type = para.auther_mdtrt_cert_type,
                psn_name = para.autherName,
                is_acct_mulaid = true,
                refd_setl_flag = 0,
            };
            // The bill log row is written before the call log entry, and both are written only
            // after every check has passed.
            _billLogDal.Insert(tmpLog, true);

            // 记录账户代支结算请求
            _billLogDal.InsertAcctMualidCallLog(list.mdtrtId, list.setlId, tmpLog.setl_time);

            // Every failure path returns 0, so callers must read para.Error to tell a failure from
            // a genuine zero acctPay.
            return list.acctPay;
        }
        /// <summary>
        /// 账户共祭结算撤销部分
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public virtual string Post_2597(ref SiInterfaceParameter para)
        {
            // The undo request identifies the settlement only by SettlementNumber, HospitalNumber
            // and the institution code.
            DtoParam_2597 tmp = new DtoParam_2597()
            {
                setlId = para.SettlementNumber,
                mdtrtId = para.HospitalNumber,
                fixmedinsCode = _systemContext.Settings.MedicalInstitutionID
            };
            DtoParamInput paramInput = new DtoParamInput()
            {
                acctMulaidBind = tmp,
            };
            // This is sent as interface 2597, with the same wrapper and fallback region as the
            // 2596 call.
            return si.Post(paramInput, "2597", para.sign_no, para.insuplc_admdvs ?? "", ref para);
        }
        /// <summary>
        /// 账户共祭结算撤销
        /// </summary>
        /// <param name="para"></param>
        public virtual void AcctMulaidBindUnDo(ref SiInterfaceParameter para)
        {
            // Clears any earlier error, so only failures from this call are reported.
            para.Error = "";
            // This uses the same check ladder as AcctMulaidBindSettle: empty reply, then channel
            // error, then null result, then parse error.
            string rst = Post_2597(ref para);
            if (string.IsNullOrWhiteSpace(rst))
            {
                para.Error = "账户代支结算撤销接口异常";
                return;
            }
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                para.Error = "调用账户代支结算撤销接口报错！\r\n详细信息：\r\n" + rst;
                return;
            }
            // The result is parsed as DtoResult_2597 through GetOutput, which may set para.Error.
            DtoResult_2597 list = GetOutput<DtoResult_2597>(rst, ref para);
            if (list == null)
            {
                para.Error = "解析账户代支结算撤销信息失败！\r\n详细信息：\r\n" + rst;
                return;
            }
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                para.Error = "解析账户代支结算撤销信息失败！\r\n详细信息：\r\n" + rst;
                return;
            }

            // Builds the undo log row. SettlementNumber comes from the returned setlId rather than
            // from para, and amounts are assigned directly from the result. mdtrt_cert_type comes
            // from para.baseinfo, which must not be null.
            YbBillLog tmpLog = new YbBillLog()
            {
                SaleNo = para.SaleNo,
                SettlementNumber = list.setlId,
                Response = rst,
                setl_id = list.setlId,
                mdtrt_id = list.mdtrtId,
                clr_type = list.clrType,
                insutype = list.insuType,
                clr_optins = list.clrOptions,
                medfee_sumamt = list.medfeeSumamt,
                fund_pay_sumamt = list.fundPaySumamt,
                acct_pay = list.acctPay,
                mdtrt_cert_type = para.baseinfo.mdtrt_cert_type,
                setl_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                is_acct_mulaid = true,
                refd_setl_flag = 1
            };

            //记录修改的信息
            if (para.PrintSaleReturnYbBillLog != null)
            {
                // Person details are copied from the printed return log only when one is present.
                // Otherwise these fields stay unset on the undo row.
                tmpLog.PsnInfo_Response = para.PrintSaleReturnYbBillLog.PsnInfo_Response;
                tmpLog.psn_no = para.PrintSaleReturnYbBillLog.psn_no;
                tmpLog.psn_name = para.PrintSaleReturnYbBillLog.psn_name;
                tmpLog.insuplc_admdvs = para.PrintSaleReturnYbBillLog.insuplc_admdvs;
                tmpLog.psn_type = para.PrintSaleReturnYbBillLog.psn_type;
                tmpLog.cert_no = para.PrintSaleReturnYbBillLog.cert_no;
                tmpLog.med_type = para.PrintSaleReturnYbBillLog.med_type;
            }
            // A row is written only after the reply has passed all checks.
            _billLogDal.Insert(tmpLog, true);
        }

        /// <summary>
        /// 账户共祭结算冲正部分（2599接口）
        /// </summary>
        public virtual string Post_2599(ref SiInterfaceParameter para)
        {
            // The reversal request has the same shape as the 2597 undo request, sent as interface
            // 2599.
            DtoParam_2599 tmp = new DtoParam_2599()
            {
                setlId = para.SettlementNumber,
                mdtrtId = para.HospitalNumber,
                fixmedinsCode = _systemContext.Settings.MedicalInstitutionID
            };
            DtoParamInput paramInput = new DtoParamInput()
            {
                acctMulaidBind = tmp,
            };
            return si.Post(paramInput, "2599", para.sign_no, para.insuplc_admdvs ?? "", ref para);
        }
        /// <summary>
        /// 账户共祭结算冲正
        /// </summary>
        /// <param name="para"></param>
        public virtual void AcctMulaidBindReversal(ref SiInterfaceParameter para)
        {
            // Clears the previous error before checking this call's outcome.
            para.Error = "";
            string rst = Post_2599(ref para);
            if (string.IsNullOrWhiteSpace(rst))
            {
                para.Error = "账户代支结算冲正接口异常";
                return;
            }
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                para.Error = "调用账户代支结算冲正接口报错！\r\n详细信息：\r\n" + rst;
                return;
            }
            // Unlike the settle and undo methods, the raw reply is deserialized straight into
            // DtoResult, and success requires infcode 0. On failure, err_msg is preferred over the
            // raw reply in the message.
            DtoResult result = JsonConvert.DeserializeObject<DtoResult>(rst);
            if (result == null || result.infcode != 0)
            {
                para.Error = "解析账户代支结算冲正信息失败！\r\n详细信息：\r\n" + (result?.err_msg ?? rst);
                return;
            }
            // 标记冲正结果及回调处理状态
            _billLogDal.UpdateAcctMualidProofState(para.SaleNo, para.SettlementNumber, 1, true);
            // Runs only after a successful reversal. It follows the proof-state update and marks
            // the call-log entry for para.SettlementNumber as handled.
            _billLogDal.MarkAcctMualidCallLogHandled(para.SettlementNumber);
        }

        /// <summary>
        /// 账户共祭授权结算查询
        /// </summary>
        /// <param name="para"></param>
        public virtual string Post_2589(ref SiInterfaceParameter para)
        {
            // Only user_no and auther_no are filled. The date range and both certificate numbers
            // are sent as empty strings.
            DtoParam_2589 tmp = new DtoParam_2589()
            {
                user_no = para.PersonalCode,
                auther_no = para.autherno,
                begndate = "",
                enddate = "",
                auther_certno = "",
                user_certno = ""
            };
            // This query wraps its payload under data, unlike 2596, 2597 and 2599.
            DtoParamInput paramInput = new DtoParamInput()
            {
                data = tmp
            };
            return si.Post(paramInput, "2589", para.sign_no, para.insuplc_admdvs ?? "", ref para);
        }
        /// <summary>
        /// 账户共祭授权结算查询
        /// </summary>
        /// <param name="para"></param>
        public virtual void AcctMulaidQuery(ref SiInterfaceParameter para)
        {
            para.Error = "";
            // The call result goes to the same empty-reply and channel-error checks as the other
            // mutual-aid methods.
            string rst = Post_2589(ref para);
            if (string.IsNullOrWhiteSpace(rst))
            {
                para.Error = "个账共济查询接口异常";
                return;
            }
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                para.Error = "调用个账共济查询接口报错！\r\n详细信息：\r\n" + rst;
                return;
            }
            // A parse error from GetOutput is returned unchanged, without the wrapped detail
            // message used by settle and undo.
            List<DtoResult_2589> list = GetOutput<List<DtoResult_2589>>(rst, ref para);
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                return;
            }
            if (list == null)
            {
                para.Error = "医保接口返回信息异常！";
                return;
            }
            // Each DtoResult_2589 row is boxed into listObject in order.
            para.listObject = list.ConvertAll(s => s as object);
        }
        #endregion

        #region 参数设置调试

        /// <summary>
        /// 参数设置调试入口。
        /// 接受接口编号 + 业务入参 JSON（含 data 层），原样发起调用并返回报文。
        /// </summary>
        /// <param name="infno">接口编号（如 "2510"）</param>
        /// <param name="inputJson">业务入参 JSON（已经是 DtoParamInput 的最终 JSON，例如 {"data":{...}}）</param>
        /// <param name="insuplcAdmdvs">统筹区编码</param>
        /// <param name="signNo">签名串（空串时取自当前用户的签名串，若也空则传空）</param>
        /// <returns>医保返回的报文（缩进美化）或报错</returns>
        public virtual string DebugPostByInput(string infno, string inputJson, string insuplcAdmdvs, string signNo)
        {
            // The interface number is the only required argument. Blank input JSON, region code
            // and sign are all tolerated.
            if (string.IsNullOrWhiteSpace(infno))
            {
                return "【错误】接口编号 (infno) 不能为空。";
            }

            // 反序列化输入JSON成 DtoParamInput
            DtoParamInput paramInput;
            try
            {
                // Blank input is replaced by "{}", which gives an empty DtoParamInput. Input of
                // literally null deserializes to null and is replaced by a new empty instance.
                paramInput = JsonConvert.DeserializeObject<DtoParamInput>(string.IsNullOrWhiteSpace(inputJson) ? "{}" : inputJson)
                             ?? new DtoParamInput();
            }
            catch (Exception ex)
            {
                // Malformed JSON is reported as returned text instead of propagating the
                // exception.
                return "【错误】input JSON 解析失败：" + ex.Message;
            }

            // The fresh parameter carries no settlement or person state, so only what the input
            // JSON holds is sent.
            SiInterfaceParameter para = new SiInterfaceParameter();
            // The sign comes from the explicit signNo first, then the current user's SignNo, then
            // an empty string.
            para.sign_no = string.IsNullOrWhiteSpace(signNo) ? (CurrentUser?.SignNo ?? string.Empty) : signNo;

            // infno is trimmed, so " 2510 " is sent as "2510". A null region code is sent as an
            // empty string.
            string response = si.Post(paramInput, infno.Trim(), para.sign_no, insuplcAdmdvs ?? string.Empty, ref para);

            // 自建结果格式化，强制解密 output
            return BuildDebugResultWithPlainOutput(response, ref para);
        }

        /// <summary>
        /// 参数设置调试：按结算ID撤销结算（2103接口）。
        /// </summary>
        public virtual string DebugCancelSettlement2103(string setlId, string mdtrtId, string psnNo, string insuplcAdmdvs, string signNo)
        {
            // Only the settlement ID is required. Missing mdtrtId or psnNo become empty strings.
            if (string.IsNullOrWhiteSpace(setlId))
            {
                return "【错误】结算ID (setl_id) 不能为空。";
            }

            // Each ID is trimmed before it is placed in the fields Post_2103 reads.
            SiInterfaceParameter para = new SiInterfaceParameter();
            para.SettlementNumber = setlId.Trim();
            para.HospitalNumber = (mdtrtId ?? string.Empty).Trim();
            para.PersonalCode = (psnNo ?? string.Empty).Trim();
            para.insuplc_admdvs = insuplcAdmdvs ?? string.Empty;
            para.sign_no = string.IsNullOrWhiteSpace(signNo) ? (CurrentUser?.SignNo ?? string.Empty) : signNo;

            // The 2103 reply goes through the same decrypt-and-format path as DebugPostByInput.
            string response = Post_2103(ref para);
            return BuildDebugResultWithPlainOutput(response, ref para);
        }

        /// <summary>
        /// 参数设置调试：按原信息编号和原消息ID冲正交易（2601接口）。
        /// </summary>
        public virtual string DebugReverseTransaction2601(string oinfno, string omsgid, string psnNo, string insuplcAdmdvs, string signNo)
        {
            // Both the original interface number and the original message ID must be given before
            // the reversal is attempted.
            if (string.IsNullOrWhiteSpace(oinfno))
            {
                return "【错误】原信息编号 (oinfno) 不能为空。";
            }
            if (string.IsNullOrWhiteSpace(omsgid))
            {
                return "【错误】原消息ID (omsgid) 不能为空。";
            }

            SiInterfaceParameter para = new SiInterfaceParameter();
            // The original interface number and message ID are carried in para.infno and
            // para.MSGID, which ReversalTransaction reads.
            para.infno = oinfno.Trim();
            para.MSGID = omsgid.Trim();
            para.PersonalCode = (psnNo ?? string.Empty).Trim();
            para.insuplc_admdvs = insuplcAdmdvs ?? string.Empty;
            para.sign_no = string.IsNullOrWhiteSpace(signNo) ? (CurrentUser?.SignNo ?? string.Empty) : signNo;

            // ReversalTransaction reports through para, not through a return value.
            ReversalTransaction(ref para);
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                return "【错误】" + para.Error;
            }
            // Text is chosen by precedence: an error first, then para.Output.Message, then the
            // fixed completion text.
            string message = para.Output?.Message;
            if (!string.IsNullOrWhiteSpace(message))
            {
                return message;
            }
            return "冲正完成。";
        }

        /// <summary>强制解密 output（无论 infcode 是否为 0），避免业务码非 0 时
        /// output 仍为 SM4 密文、文本框无法正常显示。</summary>
        private string BuildDebugResultWithPlainOutput(string response, ref SiInterfaceParameter para)
        {
            // 通道层已报错，直接复用 FormatDebugResult
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                // When the channel already reported an error, decryption is skipped and the raw
                // reply is shown with the error.
                return FormatDebugResult(response, para);
            }
            if (string.IsNullOrWhiteSpace(response))
            {
                return "(无返回内容)";
            }
            try
            {
                // Any parse failure in this block falls back to TryPretty on the raw response.
                JObject top = JObject.Parse(response);
                JToken outputToken = top["output"];
                // Only a non-empty string "output" is decrypted. An object or missing output is
                // left as it is.
                if (outputToken != null && outputToken.Type == JTokenType.String)
                {
                    string encrypted = outputToken.Value<string>();
                    if (!string.IsNullOrWhiteSpace(encrypted))
                    {
                        // 强制解密
                        string decrypted = si.Sm4Decrypt(encrypted, ref para);
                        // The output is replaced only when decryption returns text without setting
                        // an error. Decrypted JSON becomes a token so it is indented; otherwise it
                        // is kept as a plain string.
                        if (!string.IsNullOrWhiteSpace(decrypted) && string.IsNullOrWhiteSpace(para.Error))
                        {
                            try
                            {
                                top["output"] = JToken.Parse(decrypted);
                            }
                            catch
                            {
                                top["output"] = decrypted;
                            }
                        }
                        // para.Error is cleared whether or not decryption worked, so a failed
                        // decryption leaves the ciphertext visible without an error header.
                        para.Error = string.Empty; // 解密这里失败不阻塞，只尽力显示明文
                    }
                }

                // infcode is compared as a string. For example, infcode -1 produces the header
                // "【医保返回 infcode=-1】", then err_msg, a blank line and the indented JSON.
                string infcode = top["infcode"]?.ToString();
                string errMsg = top["err_msg"]?.ToString();
                string pretty = top.ToString(Formatting.Indented);
                if (!string.IsNullOrWhiteSpace(infcode) && infcode != "0")
                {
                    return "【医保返回 infcode=" + infcode + "】" + (errMsg ?? string.Empty) + "\r\n\r\n" + pretty;
                }
                return pretty;
            }
            catch
            {
                // 解析失败：尽量美化原文
                return TryPretty(response);
            }
        }

        /// <summary>
        /// 格式化调试返回文本：
        /// - 通道报错：返回带错误标记的报文（或错误提示）
        /// - 其它：整体 JSON 美化展示
        /// </summary>
        private static string FormatDebugResult(string response, SiInterfaceParameter para)
        {
            // para may be null, in which case the result is treated as having no error.
            string error = para?.Error;
            if (!string.IsNullOrWhiteSpace(error))
            {
                if (!string.IsNullOrWhiteSpace(response))
                {
                    // When both an error and a reply exist, the error comes first, followed by the
                    // prettified raw reply.
                    return "【错误】" + error + "\r\n\r\n──── 网关原始返回 ────\r\n" + TryPretty(response);
                }
                return "【错误】" + error;
            }

            if (!string.IsNullOrWhiteSpace(response))
            {
                return TryPretty(response);
            }
            return "(无返回内容)";
        }

        private static string TryPretty(string json)
        {
            // A null input yields an empty string, and whitespace-only input is returned
            // unchanged.
            if (string.IsNullOrWhiteSpace(json))
            {
                return json ?? string.Empty;
            }
            try
            {
                // Valid JSON is re-indented. Any text that fails to parse is returned exactly as
                // received.
                return JToken.Parse(json).ToString(Formatting.Indented);
            }
            catch
            {
                return json;
            }
        }

        #endregion
    }
}
