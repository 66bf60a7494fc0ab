/*
 * Connects the point-of-sale system to a medical-insurance service through the native library
 * SiInterface_hsf.dll, and prints insurance receipts with FastReport. Every remote call goes
 * through the same steps: build a DtoParam envelope from the channel settings inherited from
 * MedicalSiChannel, serialize it to JSON without null fields, pass it to BUSINESS_HANDLE, log the
 * input and output, then parse the JSON reply. Post is the general entry point, and the card,
 * QR-code and PIN methods call it with fixed interface numbers. The outcome of a card read is
 * written into the shared SiInterfaceParameter by HandleReadCardResult, and the print methods
 * later read that same parameter object. DownLoad and UpLoad build their own envelopes and judge
 * the native return code themselves.
 */
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.CommonUtils.Logging;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Utils;
using FastReport;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Jalvanor.Erp.Windows.Busi.WebApi.Requests;

namespace Jalvanor.Erp.Windows.Busi.YBAuxiliary.MedicalSiService.ChongQing
{
    /// <summary>
    /// Each override reports failure through its return value, its out strings or para.Error rather
    /// than by throwing, because every body that does real work catches its own exceptions.
    /// </summary>
    public class ChongQingSiChannel : MedicalSiChannel
    {
        /// <summary>
        /// Native initialisation call: it writes any message into the caller-supplied buffer and
        /// returns 0 on success, which is how InitCardBus reads it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("SiInterface_hsf.dll", EntryPoint = "INIT")]
        static extern int Init(StringBuilder pErrMsg);

        /// <summary>
        /// Native request call: the JSON request goes in inputData and the library writes its JSON
        /// reply into outputData, so outputData's capacity sets the buffer size handed to the
        /// library.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("SiInterface_hsf.dll", EntryPoint = "BUSINESS_HANDLE")]
        static extern int PostNative(StringBuilder inputData, StringBuilder outputData);

        /// <summary>
        /// Builds the envelope, sends it, and returns whatever text the library wrote, without
        /// looking at the native return code; callers must parse infcode from that text. It returns
        /// null only when an exception is raised, and then para.Error is also filled in if it was
        /// empty.
        /// </summary>
        public override string Post(DtoParamInput input, string infno, string sign_no, string insuplc_admdvs, ref SiInterfaceParameter para)
        {
            String log = "";
            para.infno = infno;
            DtoParam d = new DtoParam();
            d.infno = infno;
            Random rd = new Random();
            int intd = rd.Next(0, 999);
            string strResult = intd.ToString().PadLeft(4, '0');
            // The message id is the institution id, a 14-digit yyyyMMddHHmmss timestamp and a
            // four-digit suffix. Next(0, 999) yields 0 to 998, so a draw of 7 becomes "0007" and
            // the suffix never reaches "0999".
            d.msgid = $"{MedicalInstitutionID}{ DateTime.Now.ToString("yyyyMMddHHmmss")}{ strResult}";
            d.mdtrtarea_admvs = MdtrtareaAdmvs;
            // A null area code becomes an empty string here, so the field is still serialized;
            // NullValueHandling.Ignore would otherwise drop it.
            d.insuplc_admdvs = insuplc_admdvs ?? "";
            d.recer_sys_code = RecerSysCode;
            d.dev_no = "";
            d.dev_safe_info = "";
            d.cainfo = "";
            d.signtype = "SM3";
            d.infver = Infver;
            d.opter_type = OpterType;
            // The operator comes from para, and an empty string is used when para is null or its
            // values are missing.
            d.opter = para?.OperatorId ?? string.Empty;
            d.opter_name = para?.OperatorName ?? string.Empty;
            d.inf_time = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}";
            d.fixmedins_code = MedicalInstitutionID;
            d.fixmedins_name = MedicalInstitutionName;
            // A caller-supplied sign number wins; only a null value falls back to the shared
            // MedicalSiChannel.SignNo, so an empty string is sent as is.
            d.sign_no = sign_no ?? SignNo;
            d.input = input;
            d.serv_code = ServiceCode;
            d.serv_sign = ServiceSign;
            try
            {
                // Null members of the envelope and of input are left out of the JSON rather than
                // sent as null.
                var jsetting = new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore };
                StringBuilder inputData = new StringBuilder(JsonConvert.SerializeObject(d, jsetting));
                // Reserves 40960 characters (10240 * 4) for the library's reply.
                StringBuilder outputData = new StringBuilder((10240 * 4));

                // Only interface numbers 2102 and 2103 write a call-log record, and they write it
                // before the native call, so the record exists even if that call fails or throws.
                if (infno == "2102" || infno == "2103")
                {
                    YbcallLog w = new YbcallLog();
                    w.state = 1;
                    w.oinfno = infno;
                    w.omsgid = d.msgid;
                    // druginfo can arrive in three shapes: a typed DtoParam_2102_Main, a JObject,
                    // or a JArray whose first element is used. Each cast is tried in turn, and
                    // main stays null when none of them fits.
                    DtoParam_2102_Main main = input?.druginfo as DtoParam_2102_Main;
                    if (main == null) main = ((Newtonsoft.Json.Linq.JToken)(input?.druginfo as Newtonsoft.Json.Linq.JObject))?.ToObject<DtoParam_2102_Main>();
                    if (main == null) main = ((Newtonsoft.Json.Linq.JToken)(input?.druginfo as Newtonsoft.Json.Linq.JArray))?[0]?.ToObject<DtoParam_2102_Main>();
                    w.psn_no = main?.psn_no ?? "";
                    w.psn_name = main?.psn_name ?? "";
                    // With main null the whole expression is null and pric becomes ""; otherwise
                    // the amount is formatted with the current culture.
                    w.pric = main?.medfee_sumamt.ToString() ?? "";
                    w.time = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}";
                    w.insuplc_admdvs = d.insuplc_admdvs;

                    // A failed log insert is only reported as a warning, so the insurance call
                    // still goes ahead.
                    try
                    {
                        new InsertYbCallLogRequest().Execute(w);
                    }
                    catch (Exception ex)
                    {
                        AppLoggerFactory.Logger?.Warning("YbCallLog", $"写入医保调用日志失败 (infno={infno}, msgid={w?.omsgid}): {ex.Message}");
                    }
                    // The message id is handed back through para so callers can match this call to
                    // its log record.
                    para.MSGID = w.omsgid;
                }

                // The native return code is ignored here; success or failure is carried inside the
                // JSON reply.
                PostNative(inputData, outputData);

                log = $@"
===========================================
输入参数：{inputData.ToString()}

输出参数：{outputData.ToString()}
===========================================
";
                // Every call is logged twice: once through YBLog with its input and output, and
                // once as an error entry holding the framed text in log.
                ErrorHandler.YBLog("Jalvanor.Erp.ChongQing Post " + infno + " ", inputData.ToString(), outputData.ToString());
                ErrorHandler.LogError("ChongQing Post " + infno + " ", log, new Exception());

                // The reply is returned even when it is empty, so callers check for whitespace as
                // well as null.
                return outputData?.ToString();
            }
            catch (Exception ex)
            {
                log = $"调用医保接口失败！{ex.ToString()}";
                ErrorHandler.LogError("Jalvanor.Erp.ChongQing Post " + infno + " ", log, ex);
                // para.Error is only set when it is empty, so a message from an earlier step is
                // kept rather than overwritten.
                if (para != null && string.IsNullOrWhiteSpace(para.Error))
                {
                    para.Error = $"调用医保接口失败：{ex.Message}";
                }
            }
            return null;
        }

        /// <summary>
        /// Requests a file download. The envelope always carries interface number 9102, and the
        /// infno argument only labels the log entries. On success, result holds the path of a
        /// result file.
        /// </summary>
        public override bool DownLoad(DtoParamInput input, string infno, string sign_no, string insuplc_admdvs, ref SiInterfaceParameter para, out string result)
        {
            String log = string.Empty;
            result = null;
            DtoParam d = new DtoParam();
            d.infno = "9102";
            Random rd = new Random();
            int intd = rd.Next(0, 999);
            string strResult = intd.ToString().PadLeft(4, '0');
            d.msgid = this.MedicalInstitutionID + DateTime.Now.ToString("yyyyMMddHHmmss") + strResult;
            d.mdtrtarea_admvs = MdtrtareaAdmvs;
            d.insuplc_admdvs = insuplc_admdvs ?? "";
            d.recer_sys_code = RecerSysCode;
            d.dev_no = "";
            d.dev_safe_info = "";
            d.cainfo = "";
            d.signtype = "SM3";
            d.infver = Infver;
            d.opter_type = OpterType;
            d.opter = para?.OperatorId ?? string.Empty;
            d.opter_name = para?.OperatorName ?? string.Empty;
            d.inf_time = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}";
            d.fixmedins_code = this.MedicalInstitutionID;
            d.fixmedins_name = MedicalInstitutionName;
            // The same sign-number fallback as Post: only null falls back to the shared value.
            d.sign_no = sign_no ?? MedicalSiChannel.SignNo;
            d.input = input;
            d.serv_code = ServiceCode;
            d.serv_sign = ServiceSign;
            try
            {
                var jsetting = new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore };
                StringBuilder inputData = new StringBuilder(JsonConvert.SerializeObject(d, jsetting));
                StringBuilder outputData = new StringBuilder((10240 * 4));
                // Unlike Post, this method checks the native return code, and any non-zero value
                // is a failure even if output text was written.
                int ret = PostNative(inputData, outputData);
                log = "\r\n===========================================\r\n输入参数：" + inputData.ToString() +
                    "\r\n\r\n输出参数：" + outputData.ToString() +
                    "\r\n===========================================\r\n";
                Jalvanor.Erp.Utils.ErrorHandler.YBLog("Jalvanor.Erp.ChongQing DownLoad " + infno + " ", inputData.ToString(), outputData.ToString());
                Jalvanor.Erp.Utils.ErrorHandler.LogError("ChongQing DownLoad " + infno + " ", log, new Exception());
                // Success needs all of the following: return code 0, a reply that parses, infcode
                // 0, and a non-blank output value. Each failed check returns false with result set
                // to null.
                if (ret != 0)
                {
                    result = null;
                    return false;
                }
                var rtnResult = JsonConvert.DeserializeObject<DtoResult>(outputData.ToString());
                if (rtnResult == null)
                {
                    result = null;
                    return false;
                }
                if (rtnResult.infcode != 0)
                {
                    result = null;
                    return false;
                }
                // output is treated as a path string: either a .txt file itself or a folder that
                // should hold result.txt.
                if (rtnResult.output == null || string.IsNullOrWhiteSpace(rtnResult.output.ToString()))
                {
                    result = null;
                    return false;
                }
                // The test is case-sensitive, so an output ending in ".TXT" takes the folder
                // branch.
                if (rtnResult.output.ToString().EndsWith(".txt"))
                {
                    result = rtnResult.output.ToString();
                }
                else
                {
                    // For example, an output of "dl\\9102" gives "dl\\9102\\result.txt". If that
                    // file does not exist, result stays null and the method returns false.
                    var p = Path.Combine(rtnResult.output.ToString(), "result.txt");
                    if (File.Exists(p))
                    {
                        result = p;
                    }
                }

                // true only when a path was chosen above; the .txt branch does not check that the
                // file exists.
                return !string.IsNullOrWhiteSpace(result);
            }
            catch (Exception ex)
            {
                log = "调用医保下载接口失败！" + ex.ToString();
                Jalvanor.Erp.Utils.ErrorHandler.LogError("Jalvanor.Erp.ChongQing DownLoad " + infno + " ", log, ex);
                if (para != null && string.IsNullOrWhiteSpace(para.Error))
                {
                    para.Error = $"调用医保下载接口失败：{ex.Message}";
                }
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Sends an upload with interface number 9101 and returns the parsed output. The infno
        /// argument is only used in log labels.
        /// </summary>
        public override bool UpLoad(DtoParamInput input, string infno, string sign_no, string insuplc_admdvs, ref SiInterfaceParameter para, out DtoResult_9101 result)
        {
            String log = string.Empty;
            result = null;
            DtoParam d = new DtoParam();
            // The operator fields come from the inherited Opter and OpterName, not from para, and
            // sign_no is used exactly as passed, without the SignNo fallback.
            d.infno = "9101";
            Random rd = new Random();
            int intd = rd.Next(0, 999);
            string strResult = intd.ToString().PadLeft(4, '0');
            d.msgid = this.MedicalInstitutionID + DateTime.Now.ToString("yyyyMMddHHmmss") + strResult;
            d.mdtrtarea_admvs = MdtrtareaAdmvs;
            d.insuplc_admdvs = insuplc_admdvs ?? "";
            d.recer_sys_code = RecerSysCode;
            d.dev_no = "";
            d.dev_safe_info = "";
            d.cainfo = "";
            d.signtype = "SM3";
            d.infver = Infver;
            d.opter_type = OpterType;
            d.opter = Opter;
            d.opter_name = OpterName;
            d.inf_time = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}";
            d.fixmedins_code = this.MedicalInstitutionID;
            d.fixmedins_name = MedicalInstitutionName;
            d.sign_no = sign_no;
            d.input = input;
            d.serv_code = ServiceCode;
            d.serv_sign = ServiceSign;
            try
            {
                var jsetting = new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore };
                StringBuilder inputData = new StringBuilder(JsonConvert.SerializeObject(d, jsetting));
                StringBuilder outputData = new StringBuilder((10240 * 4));
                int ret = PostNative(inputData, outputData);
                log = "\r\n===========================================\r\n输入参数：" + inputData.ToString() +
                    "\r\n\r\n输出参数：" + outputData.ToString() +
                    "\r\n===========================================\r\n";
                Jalvanor.Erp.Utils.ErrorHandler.YBLog("Jalvanor.Erp.ChongQing UpLoad " + infno + " ", inputData.ToString(), outputData.ToString());
                Jalvanor.Erp.Utils.ErrorHandler.LogError("ChongQing UpLoad " + infno + " ", log, new Exception());
                if (ret != 0)
                {
                    result = null;
                    return false;
                }
                // The reply is parsed with the typed DtoResult_9101 output, and success depends on
                // return code 0 and a non-null output; infcode is not read.
                DtoResult<DtoResult_9101> rtnResult = JsonConvert.DeserializeObject<DtoResult<DtoResult_9101>>(outputData.ToString());
                if (rtnResult == null || rtnResult.output == null)
                {
                    result = null;
                    return false;
                }
                // On failure result is null; the catch below does not write para.Error, unlike
                // Post and DownLoad.
                result = rtnResult.output;
                return true;
            }
            catch (Exception ex)
            {
                log = "调用医保上传接口失败！" + ex.ToString();
                Jalvanor.Erp.Utils.ErrorHandler.LogError("Jalvanor.Erp.ChongQing UpLoad " + infno + " ", log, ex);
                result = null;
                return false;
            }
        }
        /// <summary>
        /// Initialises the card library with a 10240-character message buffer. info receives that
        /// buffer text, or the exception text if the call throws, for example when the DLL cannot
        /// be loaded.
        /// </summary>
        public override bool InitCardBus(ref SiInterfaceParameter para, out string info)
        {
            try
            {
                StringBuilder outputData = new StringBuilder((10 * 1024));
                var ret = Init(outputData);
                info = outputData.ToString();
                return ret == 0;
            }
            catch (Exception ex)
            {
                info = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Accepted without any device call: always returns true with an empty message.
        /// </summary>
        public override bool VerifyPIN(ref SiInterfaceParameter para, out string info)
        {
            info = "";
            return true;
        }

        /// <summary>
        /// Sends interface 1163 with no input and treats infcode 0 as success; otherwise err_msg is
        /// passed back in error.
        /// </summary>
        public override bool ChangePIN(ref SiInterfaceParameter para, out string error)
        {
            try
            {
                // Any failure from Post, parsing or deserializing lands in the catch below, and
                // error then receives the full exception text.
                var res = JsonConvert.DeserializeObject<DtoResult>(Post(null, "1163", "", "", ref para));
                if (res == null)
                {
                    error = "修改密码失败，接口无返回。";
                    return false;
                }
                if (res.infcode != 0)
                {
                    error = res.err_msg;
                    return false;
                }
                error = "";
                return true;
            }
            catch (Exception ex)
            {
                error = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Accepted without any device call: always returns true with an empty message.
        /// </summary>
        public override bool VerifyPass(ref SiInterfaceParameter para, out string info)
        {
            info = "";
            return true;
        }

        /// <summary>
        /// Accepted without any device call: always returns true with an empty message.
        /// </summary>
        public override bool ChangePass(ref SiInterfaceParameter para, out string info)
        {
            info = "";
            return true;
        }

        /// <summary>
        /// Reads the card through interface 1161. The card fields go into info, and the personal
        /// and insurance fields go into para through HandleReadCardResult, whose return value
        /// becomes the overall result.
        /// </summary>
        public override bool ReadYBCard(ref SiInterfaceParameter para, out ReadYBCardResult info, out string error)
        {
            try
            {
                var response = Post(null, "1161", "", "", ref para);
                if (string.IsNullOrWhiteSpace(response))
                {
                    info = null;
                    error = "读卡接口调用失败！";
                    return false;
                }

                // The reply is checked in stages: non-blank text, parseable JSON, infcode 0, then
                // both cardecinfo and baseinfo present. Each failure puts the raw reply into error
                // for diagnosis.
                var result = JsonConvert.DeserializeObject<DtoResult<ReadCardResultChongQing>>(response);
                if (result == null)
                {
                    error = "读卡接口调用失败！\r\n" + response;
                    info = null;
                    return false;
                }
                if (result.infcode != 0)
                {
                    error = "读卡接口调用失败，失败信息： \r\n" + result.err_msg + "\r\n详细信息：" + response;
                    info = null;
                    return false;
                }
                // The cast to DtoResult_1101 is how baseinfo is reached on the reply type;
                // HandleReadCardResult relies on this check because it reads baseinfo without
                // testing for null.
                if (result.output == null || result.output.cardecinfo == null || ((DtoResult_1101)result.output).baseinfo == null)
                {
                    error = "医保读卡返回信息异常！未能获取人员参保信息！\r\n详细信息：" + response;
                    info = null;
                    return false;
                }
                // info is filled before HandleReadCardResult runs, so it stays set even when that
                // method returns false.
                info = new ReadYBCardResult();
                info.psn_cert_type = result.output.cardecinfo.psn_cert_type;
                info.certno = result.output.cardecinfo.certno;
                info.psn_name = result.output.cardecinfo.psn_name;
                info.cardno = result.output.cardecinfo.cardno;
                info.card_sn = result.output.cardecinfo.card_sn;
                info.ecToken = result.output.cardecinfo.ecToken;

                return HandleReadCardResult(ref para, result.output, response, out error);
            }
            catch (Exception ex)
            {
                error = ex.ToString();
                info = null;
                return false;
            }
        }

        /// <summary>
        /// Same flow as ReadYBCard, including interface 1161 and the same checks; only the result
        /// type handed back differs.
        /// </summary>
        public override bool ReadIDCard(ref SiInterfaceParameter para, out ReadIDCardResult info, out string error)
        {
            try
            {
                // The ID-card read uses the same 1161 request as the insurance-card read.
                var response = Post(null, "1161", "", "", ref para);
                if (string.IsNullOrWhiteSpace(response))
                {
                    info = null;
                    error = "读卡接口调用失败！";
                    return false;
                }

                var result = JsonConvert.DeserializeObject<DtoResult<ReadCardResultChongQing>>(response);
                if (result == null)
                {
                    error = "读卡接口调用失败！\r\n" + response;
                    info = null;
                    return false;
                }
                if (result.infcode != 0)
                {
                    error = "读卡接口调用失败，失败信息： \r\n" + result.err_msg + "\r\n详细信息：" + response;
                    info = null;
                    return false;
                }
                if (result.output == null || result.output.cardecinfo == null || ((DtoResult_1101)result.output).baseinfo == null)
                {
                    error = "医保读卡返回信息异常！未能获取人员参保信息！\r\n详细信息：" + response;
                    info = null;
                    return false;
                }

                info = new ReadIDCardResult();
                info.psn_cert_type = result.output.cardecinfo.psn_cert_type;
                info.certno = result.output.cardecinfo.certno;
                info.psn_name = result.output.cardecinfo.psn_name;
                info.cardno = result.output.cardecinfo.cardno;
                info.card_sn = result.output.cardecinfo.card_sn;
                info.ecToken = result.output.cardecinfo.ecToken;

                return HandleReadCardResult(ref para, result.output, response, out error);
            }
            catch (Exception ex)
            {
                error = ex.ToString();
                info = null;
                return false;
            }
        }

        /// <summary>
        /// Reads an electronic voucher through interface 1162. It fills info and para.NotcToken but
        /// does not call HandleReadCardResult, so para's person and insurance fields are left as
        /// they were.
        /// </summary>
        public override bool ReadQRCode(ref SiInterfaceParameter para, out ReadQrCodeResult info, out string error)
        {
            try
            {
                DtoParamInput inputChongQing = new DtoParamInput();
                ReadQrcodeParamChongQing param = new ReadQrcodeParamChongQing();
                param.orgId = MedicalInstitutionID;
                // These request values are fixed in code, and the institution id also serves as
                // the office id.
                param.businessType = "02121";
                param.operatorId = "0";
                param.operatorName = "admin";
                param.officeId = MedicalInstitutionID;
                param.officeName = MedicalInstitutionName;
                param.deviceType = "";
                inputChongQing.data = param;
                // Post serializes this input, so unset members of param that are null are dropped
                // from the request.
                var response = Post(inputChongQing, "1162", "", "", ref para);
                if (string.IsNullOrWhiteSpace(response))
                {
                    info = null;
                    error = "读卡接口调用失败！";
                    return false;
                }

                var result = JsonConvert.DeserializeObject<DtoResult<ReadCardResultChongQing>>(response);
                if (result == null)
                {
                    error = "读卡接口调用失败！\r\n" + response;
                    info = null;
                    return false;
                }
                if (result.infcode != 0)
                {
                    error = "读卡接口调用失败，失败信息： \r\n" + result.err_msg + "\r\n详细信息：" + response;
                    info = null;
                    return false;
                }
                // Only cardecinfo is required here; baseinfo is not checked because nothing below
                // reads it.
                if (result.output == null || result.output.cardecinfo == null)
                {
                    error = "医保读电子凭证返回信息异常！\r\n详细信息：" + response;
                    info = null;
                    return false;
                }

                info = new ReadQrCodeResult();
                info.psn_cert_type = result.output.cardecinfo.psn_cert_type;
                info.certno = result.output.cardecinfo.certno;
                info.psn_name = result.output.cardecinfo.psn_name;
                info.cardno = result.output.cardecinfo.cardno;
                info.card_sn = result.output.cardecinfo.card_sn;
                info.ecToken = result.output.cardecinfo.ecToken;
                // The voucher token is kept on para for later calls that need it.
                para.NotcToken = info.ecToken;
                error = "";
                return true;
            }
            catch (Exception ex)
            {
                error = ex.ToString();
                info = null;
                return false;
            }
        }

        /// <summary>
        /// Copies a successful card read into para and picks the insurance record to settle
        /// against. It returns false, with SbPay set to 0, when an error is already pending, when
        /// there are no insurance records, or when a choice among several records is still needed.
        /// </summary>
        internal bool HandleReadCardResult(ref SiInterfaceParameter para, ReadCardResultChongQing result, string response, out string error)
        {
            // A non-empty para.Error left by an earlier step stops processing before any field is
            // overwritten.
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                para.SbPay = 0m;
                error = para.Error;
                return false;
            }
            // The raw reply is kept so that later steps, such as refund printing, can parse it
            // again.
            para.PsnInfo_Response = response;
            para.Name = ((DtoResult_1101)result).baseinfo.psn_name;
            para.Age = ((DtoResult_1101)result).baseinfo.age;
            para.SsNumber = ((DtoResult_1101)result).baseinfo.psn_no;
            para.PersonalCode = ((DtoResult_1101)result).baseinfo.psn_no;
            para.Sex = ((DtoResult_1101)result).baseinfo.gend;
            para.psn_cert_type = ((DtoResult_1101)result).baseinfo.psn_cert_type;
            para.certno = ((DtoResult_1101)result).baseinfo.certno;

            // SsNumber first holds psn_no and is replaced by the card number when the card section
            // has one.
            if (result.cardecinfo != null && !string.IsNullOrWhiteSpace(result.cardecinfo.cardno))
            {
                para.SsNumber = result.cardecinfo.cardno;
            }

            // The certificate number is stored both as certno and as INumber.
            para.INumber = ((DtoResult_1101)result).baseinfo.certno;

            para.baseinfo = ((DtoResult_1101)result).baseinfo;
            var inslist = ((DtoResult_1101)result).insuinfo;
            // A reply without insurance records cannot be settled; the raw reply is added to the
            // error text.
            if (inslist == null || inslist.Count == 0)
            {
                para.Error = "解析医保读卡信息失败！无法读取相应的参保信息！\r\n详细信息：\r\n" + response;
                para.SbPay = 0m;
                error = para.Error;
                return false;
            }
            // When this flag is set, all records are handed back for the caller's own selection,
            // and no single insuinfo or insutype is chosen here.
            if (para.IsUseFrmYBOP == true)
            {
                para.baseinfo = ((DtoResult_1101)result).baseinfo;
                para.insuinfos = ((DtoResult_1101)result).insuinfo;
                para.idetinfos = ((DtoResult_1101)result).idetinfo;
                para.SbPay = 0m;
                error = "";
                return true;
            }
            // With exactly one record it is chosen automatically, and para.insutype is overwritten
            // with its type.
            if (inslist.Count == 1)
            {
                para.insuinfo = inslist[0];
                para.insutype = inslist[0].insutype;
                para.insuplc_admdvs = inslist[0].insuplc_admdvs;
                para.PersonCategory = inslist[0].psn_type;
                error = para.Error ?? string.Empty;
                return true;
            }
            // With several records, an insutype already set on para picks the first record with
            // that type. For example, records of types X and Y with para.insutype Y choose the Y
            // record; if nothing matches, the code falls through to ask for a choice.
            if (!string.IsNullOrWhiteSpace(para.insutype))
            {
                var chosen = para.insutype;
                var matched = inslist.Find(it => it.insutype == chosen);
                if (matched != null)
                {
                    para.insuinfo = matched;
                    para.insuplc_admdvs = matched.insuplc_admdvs;
                    para.PersonCategory = matched.psn_type;
                    error = para.Error ?? string.Empty;
                    return true;
                }
            }
            // The full list is left on para so the front end can offer the choice; calling again
            // with para.insutype set then takes the branch above.
            para.insuinfos = inslist;
            para.Error = "存在多个参保类型，请先在前端选择参保类型后重试。";
            para.SbPay = 0m;
            error = para.Error;
            return false;
        }
        /// <summary>
        /// Always fails with a "not implemented" message and a null info.
        /// </summary>
        public override bool NationEcTrans(ref SiInterfaceParameter para, out ReadQrCodeResult info, out string error)
        {
            error = "该功能未实现";
            info = null;
            return false;
        }
        /// <summary>
        /// Always fails, and the message is also copied into para.Error.
        /// </summary>
        public override bool NotcPwdCheck(ref SiInterfaceParameter para, out NationEcTransPwdCheckResult info, out string error)
        {
            error = "重庆未实现电子凭证线下密码核验。";
            para.Error = error;
            info = null;
            return false;
        }
        /// <summary>
        /// Always returns an empty string rather than null and records the reason in para.Error.
        /// </summary>
        public override string NotcOnlinePost(object input, string infno, ref SiInterfaceParameter para)
        {
            para.Error = "重庆未实现电子凭证线上密码核验。";
            return "";
        }
        /// <summary>
        /// Prints the settlement receipt straight to the configured insurance printer. Failures are
        /// only logged and never shown to the user.
        /// </summary>
        public override void Print(ref SiInterfaceParameter para)
        {
            try
            {
                // A printer name of "无" turns receipt printing off.
                if (GlobalSale.GetInstance().PrintName_YB == "无")
                {
                    return;
                }

                Report report = new Report();
                // The template is looked up under Resources\\ReportTemplates beside the
                // executable; if it is missing, the receipt is skipped and the only trace is a log
                // entry.
                var p = Path.Combine(Application.StartupPath, "Resources", "ReportTemplates", "医保小票.frx");
                if (!File.Exists(p))
                {
                    Jalvanor.Erp.Utils.ErrorHandler.LogError("ChongQingSiChannel Print", "缺少医保小票模板：" + p, new Exception());
                    return;
                }
                report.Load(p);
                report.PrintSettings.Printer = GlobalSale.GetInstance().PrintName_YB;

                // 打印前：将结算信息里的代码字段替换为字典文本
                if (para.setlinfo != null)
                {
                    // The labels are written back into para.setlinfo in place, so anything that
                    // reads para afterwards sees the label text instead of the codes.
                    para.setlinfo.psn_type = GetYbDictionaryLabel("psn_type", para.setlinfo.psn_type);
                    para.setlinfo.clr_type = GetYbDictionaryLabel("clr_type", para.setlinfo.clr_type);
                    para.setlinfo.gend = GetYbDictionaryLabel("gend", para.setlinfo.gend);
                    para.setlinfo.clr_way = GetYbDictionaryLabel("clr_way", para.setlinfo.clr_way);
                }

                // RegisterData takes collections, so each single object is wrapped in a one-item
                // list; a null para value becomes a list holding one null.
                List<setlinfo_2102> setlinfo = new List<setlinfo_2102>();
                setlinfo.Add(para.setlinfo);

                List<print_entinfo> entinfo = new List<print_entinfo>();
                entinfo.Add(para.print_entinfo);

                List<insuinfo> insuinfo = new List<insuinfo>();
                insuinfo.Add(para.insuinfo);

                // The registered names must match the data source names inside the .frx template.
                report.RegisterData(setlinfo, "结算信息");
                report.RegisterData(para.setldetail, "结算基金分项信息");
                report.RegisterData(para.detlcutinfo, "明细分割信息");
                report.RegisterData(entinfo, "定点信息");
                report.RegisterData(insuinfo, "参保信息");

                // Print sends the report directly to the printer set above, with no preview.
                report.Print();
            }
            catch (Exception ex)
            {
                Jalvanor.Erp.Utils.ErrorHandler.LogError("ChongQingSiChannel Print ", "医保结算小票打印失败！" + ex.ToString(), ex);
            }
        }
        /// <summary>
        /// Re-prints by running Print again on the same para, so any code fields already replaced
        /// by labels are passed through GetYbDictionaryLabel a second time.
        /// </summary>
        public override void RePrint(ref SiInterfaceParameter para)
        {
            Print(ref para);
        }

        /// <summary>
        /// Builds the refund receipt from para.PrintSaleReturnInfo and the stored person-info
        /// reply, then shows it with Show rather than printing it directly. A missing template or
        /// missing person data is reported with a message box.
        /// </summary>
        public override void PrintSaleReturn(ref SiInterfaceParameter para)
        {
            try
            {
                if (Jalvanor.Erp.Models.Common.GlobalSale.GetInstance().PrintName_YB2 == "无")
                {
                    return;
                }
                // Refunds use the separate PrintName_YB2 printer setting and their own template.
                var p = Path.Combine(Application.StartupPath, "Resources", "ReportTemplates", "医保退费小票.frx");
                if (!File.Exists(p))
                {
                    MessageBox.Show("打印退费小票失败！缺少必要的打印模板！");
                    return;
                }
                Report report = new Report();
                report.Load(p);
                report.PrintSettings.Printer = GlobalSale.GetInstance().PrintName_YB2;

                // 打印前：将结算信息里的代码字段替换为字典文本
                List<setlinfo_2102> setlinfo = new List<setlinfo_2102>();
                // When no refund settlement info is present, setlinfo stays an empty list and the
                // report has no settlement rows.
                if (para.PrintSaleReturnInfo != null && para.PrintSaleReturnInfo.setlinfo != null)
                {
                    para.PrintSaleReturnInfo.setlinfo.psn_type = GetYbDictionaryLabel("psn_type", para.PrintSaleReturnInfo.setlinfo.psn_type);
                    para.PrintSaleReturnInfo.setlinfo.clr_type = GetYbDictionaryLabel("clr_type", para.PrintSaleReturnInfo.setlinfo.clr_type);
                    para.PrintSaleReturnInfo.setlinfo.gend = GetYbDictionaryLabel("gend", para.PrintSaleReturnInfo.setlinfo.gend);
                    para.PrintSaleReturnInfo.setlinfo.clr_way = GetYbDictionaryLabel("clr_way", para.PrintSaleReturnInfo.setlinfo.clr_way);
                    setlinfo.Add(para.PrintSaleReturnInfo.setlinfo);
                }

                // Institution details are rebuilt from the channel settings and also stored in
                // para.print_entinfo.
                print_entinfo entinfoModel = new print_entinfo();
                entinfoModel.MedicalInstitutionID = MedicalInstitutionID;
                entinfoModel.MedicalInstitutionName = MedicalInstitutionName;
                para.print_entinfo = entinfoModel;
                List<print_entinfo> entinfo = new List<print_entinfo>();
                entinfo.Add(para.print_entinfo);

                insuinfo_print insuinfo_Print = new insuinfo_print();
                // 补齐参保信息查询接口字段：优先使用“上一次查询参保信息”的结果（按退回行 insutype 对应）
                if (para.PrintSaleReturnYbBillLog != null && !string.IsNullOrWhiteSpace(para.PrintSaleReturnYbBillLog.PsnInfo_Response))
                {
                    // The insurance type saved on the refund's log record chooses which record to
                    // take from the stored reply.
                    var insutype = para.PrintSaleReturnYbBillLog.insutype;
                    // The stored reply is parsed as the DtoResult_1101 shape; a failed call, a
                    // missing output or a missing insuinfo list aborts printing.
                    var psnResult = JsonConvert.DeserializeObject<DtoResult<DtoResult_1101>>(para.PrintSaleReturnYbBillLog.PsnInfo_Response);
                    if (psnResult == null || psnResult.output == null || psnResult.output.insuinfo == null || psnResult.infcode != 0)
                    {
                        MessageBox.Show("退费小票打印失败！\r\n获取相关人员信息失败。");
                        return;
                    }
                    // para.Error is cleared only once the stored reply has parsed successfully.
                    para.Error = "";
                    // If no record has the saved type, printing stops; the first record with that
                    // type is used.
                    var matched = psnResult.output.insuinfo.Find(it => it.insutype == insutype);
                    if (matched == null)
                    {
                        MessageBox.Show("退费小票打印失败！\r\n获取相关人员信息失败。");
                        return;
                    }
                    insuinfo_Print.balc = matched.balc;
                    insuinfo_Print.insutype = matched.insutype;
                    insuinfo_Print.psn_type = matched.psn_type;
                    insuinfo_Print.psn_insu_stas = matched.psn_insu_stas;
                    insuinfo_Print.psn_insu_date = matched.psn_insu_date;
                    insuinfo_Print.paus_insu_date = matched.paus_insu_date;
                    insuinfo_Print.cvlserv_flag = matched.cvlserv_flag;
                    insuinfo_Print.insuplc_admdvs = matched.insuplc_admdvs;
                    insuinfo_Print.emp_name = matched.emp_name;

                    // Personal fields are copied only when the reply includes baseinfo; otherwise
                    // those fields are left unset on the printed record.
                    if (psnResult.output.baseinfo != null)
                    {
                        insuinfo_Print.mdtrt_cert_type = psnResult.output.baseinfo.mdtrt_cert_type;
                        insuinfo_Print.mdtrt_cert_no = psnResult.output.baseinfo.mdtrt_cert_no;
                        insuinfo_Print.psn_no = psnResult.output.baseinfo.psn_no;
                        insuinfo_Print.psn_cert_type = psnResult.output.baseinfo.psn_cert_type;
                        insuinfo_Print.certno = psnResult.output.baseinfo.certno;
                        insuinfo_Print.psn_name = psnResult.output.baseinfo.psn_name;
                        insuinfo_Print.gend = psnResult.output.baseinfo.gend;
                        insuinfo_Print.naty = psnResult.output.baseinfo.naty;
                        insuinfo_Print.brdy = psnResult.output.baseinfo.brdy;
                        insuinfo_Print.age = psnResult.output.baseinfo.age;
                    }
                }
                // Without a stored reply, an empty insuinfo_print is still registered, so the
                // template always has one insurance row.
                List<insuinfo_print> insuinfo = new List<insuinfo_print>();
                insuinfo.Add(insuinfo_Print);

                report.RegisterData(setlinfo, "结算信息");
                report.RegisterData(entinfo, "定点信息");
                report.RegisterData(insuinfo, "参保信息");
                // Show opens a preview instead of printing directly, unlike Print.
                report.Show();
            }
            catch (Exception ex)
            {
                Jalvanor.Erp.Utils.ErrorHandler.LogError("ChongQingSiChannel PrintSaleReturn ", "医保退费小票打印失败！" + ex.ToString(), ex, true);
            }
        }
    }
}
