/*
 * Sends medical-insurance requests for this channel and drives its card-reader hardware, on top of
 * MedicalSiChannel. Post builds the common request envelope and, for interfaces listed by
 * IsEncryption, SM4-encrypts the input and signs it with SM2 over SM3. It then posts the body as
 * text to BaseURL with RestSharp and hands back the raw reply, which GetOutput checks, decrypts
 * and deserializes. Card reads and PIN calls go through a COM driver looked up by a fixed CLSID
 * and called inside CardReaderNativeEnv.EnterHeiLongJiang scopes. QR vouchers and their password
 * check go through the native NationEcTrans export, and face checks and attendance through the
 * HisCallFace exports. Receipts are built from SiInterfaceParameter, with coded fields turned into
 * labels, and shown with FastReport; most failures come back as para.Error text with a false,
 * empty or null result rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.CommonUtils.Logging;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Models.YiBao.SdkDto.Standard;
using Jalvanor.Erp.Utils;
using Jalvanor.Erp.WindowsCommon;
using Jalvanor.Erp.Windows.App.Medical;
using Jalvanor.Erp.Windows.Busi.WebApi.Requests;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Utilities.Encoders;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;
using FastReport;

namespace Jalvanor.Erp.Windows.Busi.YBAuxiliary.MedicalSiService.HeiLongJiang
{
    /// <summary>
    /// Holds no per-request state except the reprint flag; all request data travels in
    /// SiInterfaceParameter, which most methods both read and write (Error, infno, insuplc_admdvs,
    /// Password, MSGID and others).
    /// </summary>
    public class HeiLongJiangSiChannel : MedicalSiChannel
    {
        /// <summary>
        /// Read by Print for the sale header's IsReprint value; RePrint sets it to true and its
        /// finally block sets it back to false, so it is false outside that call.
        /// </summary>
        private bool IsReprintCall = false;

        #region NationEc 组件加载
        /// <summary>
        /// An explicit static constructor runs before the first use of any member of this type, so
        /// the HeiLongJiangYB entry is registered with NativeDllSearchPath before any of the native
        /// imports below is first called.
        /// </summary>
        static HeiLongJiangSiChannel()
        {
            NativeDllSearchPath.Register("HeiLongJiangYB");
        }

        /// <summary>
        /// Raw import. The caller passes NUL-terminated byte buffers for the URL and the request,
        /// plus a preallocated buffer that the native side fills. The returned pointer is read as
        /// an ANSI status string.
        /// </summary>
        [DllImport("NationECCode.dll", EntryPoint = "NationEcTrans", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern IntPtr NationEcTransCore(byte[] strUrl, byte[] InData, byte[] OutData);

        /// <summary>
        /// FaceHisFunCall uses this import. It passes JSON in inputJson, reads JSON back from
        /// outJson and ignores the int result.
        /// </summary>
        [DllImport("HisCallFace.dll", EntryPoint = "zjHisFunCall")]
        public static extern int zjHisFunCall(StringBuilder inputJson, StringBuilder outJson);
        /// <summary>
        /// FaceHisCallAtten uses this import the same way as zjHisFunCall, also ignoring the
        /// returned int.
        /// </summary>
        [DllImport("HisCallFace.dll", EntryPoint = "HisCallAtten")]
        public static extern int HisCallAtten(StringBuilder hisMsg, StringBuilder outMsg);

        /// <summary>
        /// On .NET Framework, this attribute pair lets the catch below also receive corrupted-state
        /// exceptions, such as access violations raised inside the native call, and turn them into
        /// the "Exception" status instead of ending the process.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [System.Security.SecurityCritical]
        public static StringBuilder NationEcTrans(StringBuilder strUrl, StringBuilder InData, StringBuilder OutData)
        {
            try
            {
                // The native side expects C strings, so each value is encoded with
                // Encoding.Default and given a trailing NUL; e.g. "ab" becomes the bytes 61 62 00.
                byte[] urlBytes = System.Text.Encoding.Default.GetBytes(strUrl.ToString() + "\0");
                byte[] dataBytes = System.Text.Encoding.Default.GetBytes(InData.ToString() + "\0");
                // The reply buffer is fixed at 102400 bytes whatever capacity the caller gave
                // OutData; the caller's StringBuilder only receives the decoded text afterwards.
                byte[] outDataBytes = new byte[102400];

                IntPtr result = NationEcTransCore(urlBytes, dataBytes, outDataBytes);

                // The reply is cut at the first NUL byte; e.g. a buffer starting 7B 7D 00 decodes
                // to "{}". If there is no NUL, the whole buffer is decoded and trailing NUL
                // characters are trimmed.
                int index = Array.IndexOf(outDataBytes, (byte)0);
                string resultString;
                if (index >= 0)
                {
                    resultString = System.Text.Encoding.Default.GetString(outDataBytes, 0, index);
                }
                else
                {
                    resultString = System.Text.Encoding.Default.GetString(outDataBytes).TrimEnd('\0');
                }

                // OutData is cleared and refilled in place, so the caller's own StringBuilder
                // holds the reply after the call, in the style of an out-buffer API.
                OutData.Length = 0;
                OutData.Append(resultString);

                string resultStr = "";
                // A null status pointer gives an empty status string. ReadQRCode then fails,
                // because it compares the status against "0000".
                if (result != IntPtr.Zero)
                {
                    resultStr = Marshal.PtrToStringAnsi(result);
                }

                return new StringBuilder(resultStr);
            }
            catch (Exception ex)
            {
                // On any exception the reply buffer holds the message prefixed with "Error: " and
                // the status is the literal "Exception", so status checks fail and JSON parsing of
                // the reply throws.
                OutData.Length = 0;
                OutData.Append("Error: " + ex.Message);
                return new StringBuilder("Exception");
            }
        }
        #endregion

        #region 接口实现
        /// <summary>
        /// Returns the raw response body, which callers decode with GetOutput. It returns "" when
        /// the operator declines a cross-region swipe or when encryption or signing fails, and null
        /// when the transport fails; para.Error is set in each of those cases. para.infno is set
        /// first because GetOutput later uses it to decide whether the response output must be
        /// decrypted.
        /// </summary>
        public override string Post(DtoParamInput input, string infno,string sign_no,string insuplc_admdvs, ref SiInterfaceParameter para)
        {
            string result = string.Empty;

            // Must be written before the reply is decoded: GetOutput reads para.infno, not the
            // response, to decide whether output is ciphertext.
            para.infno = infno;
            DtoParam dtoParam = new DtoParam();
            dtoParam.infno = infno;
            // msgid is the institution id, then a 14-digit yyyyMMddHHmmss timestamp, then four
            // digits. Random.Next(0, 999) yields 0 to 998, left-padded with zeros; e.g. a draw of
            // 42 adds "0042".
            Random random = new Random();
            int randomNum = random.Next(0, 999);
            var number = randomNum.ToString().PadLeft(4, '0');
            dtoParam.msgid = MedicalInstitutionID + DateTime.Now.ToString("yyyyMMddHHmmss") + number;

            dtoParam.mdtrtarea_admvs = MdtrtareaAdmvs;
            // A blank insured-place argument falls back to the treatment area, so a local swipe
            // needs no insured-place code.
            dtoParam.insuplc_admdvs = string.IsNullOrWhiteSpace(insuplc_admdvs) ? MdtrtareaAdmvs : insuplc_admdvs;
            // The block runs only when both codes have at least four characters, their first four
            // characters differ, and the insured place is not 239900. For example, 230100 against
            // 230200 enters the block, while 230100 against 230199 does not.
            if (dtoParam.insuplc_admdvs.Length >= 4 && MdtrtareaAdmvs.Length >= 4
                && dtoParam.insuplc_admdvs.Substring(0, 4) != MdtrtareaAdmvs.Substring(0, 4)
                && dtoParam.insuplc_admdvs != "239900")
            {
                //手动确认
                if (infno == "2101" || infno == "2101A") 
                {
                    // Only infno 2101 and 2101A ask the operator to confirm. An insured place not
                    // starting with "23" gets the first prompt, any other place the second.
                    // Declining sets para.Error and returns "" before any request is built or
                    // sent.
                    if (!dtoParam.insuplc_admdvs.StartsWith("23"))
                    {
                        if (MessageExt.AskYesNo("当前刷卡操作属【省外异地】，是否继续刷卡?", "系统提示", null) != DialogResult.Yes)
                        {
                            para.Error = "手动取消异地刷卡";
                            return "";
                        }
                    }
                    else if(dtoParam.insuplc_admdvs.Substring(0, 4) != MdtrtareaAdmvs.Substring(0, 4))
                    {
                        if (MessageExt.AskYesNo("当前刷卡操作属【省内异地】，是否继续刷卡?", "系统提示", null) != DialogResult.Yes)
                        {
                            para.Error = "手动取消异地刷卡";
                            return "";
                        }
                    }
                }
                // Once this block is entered, whatever the infno, the treatment area sent becomes
                // 230100 instead of MdtrtareaAdmvs.
                dtoParam.mdtrtarea_admvs = "230100";
            }
            //尊享医院要特别判断要刷长期的卡，这样才能进入外基金结算
            if (ManagementGlobal.ShellContext?.Settings?.IsYtMedicalInstitution == true)
            {
                // The institution-type overrides run after the cross-region block and in this
                // order, so the last matching rule sets mdtrtarea_admvs. For the two listed
                // insured places, this flag makes the treatment area 233200.
                if(dtoParam.insuplc_admdvs=="239904"|| dtoParam.insuplc_admdvs == "233200")
                {
                    dtoParam.mdtrtarea_admvs = "233200";
                }
            }
            // Each settings flag is read with ?. and compared with true, so missing settings
            // disable this override and the next one. The != true test further down is different:
            // it also applies when settings are missing.
            if (ManagementGlobal.ShellContext?.Settings?.IsSbMedicalInstitution == true && dtoParam.insuplc_admdvs == "239900")
            {
                dtoParam.mdtrtarea_admvs = "230100";
            }
            if (ManagementGlobal.ShellContext?.Settings?.IsTlMedicalInstitution == true && dtoParam.insuplc_admdvs == "233100")
            {
                dtoParam.mdtrtarea_admvs = "233100";
            }
            // When the Tl flag is false or missing, an insured place of 233100 is sent with
            // treatment area 230100; when the flag is true, the rule above sends 233100 instead.
            if (ManagementGlobal.ShellContext?.Settings?.IsTlMedicalInstitution != true && dtoParam.insuplc_admdvs == "233100")
            {
                dtoParam.mdtrtarea_admvs = "230100";
            }

            dtoParam.recer_sys_code = RecerSysCode;
            // Device and CA fields start empty. For encrypted interfaces cainfo is later replaced
            // by the SM2 signature on the outgoing object.
            dtoParam.dev_no = "";
            dtoParam.dev_safe_info = "";
            dtoParam.cainfo = "";
            dtoParam.signtype = "asn1";
            dtoParam.infver = Infver;
            // Operator code and name come from para, and missing values are sent as empty strings
            // rather than omitted.
            dtoParam.opter = para?.OperatorCode ?? string.Empty;
            dtoParam.opter_name = para?.OperatorName ?? string.Empty;
            // A blank OpterType defaults to "1" here, whereas PostDown sends OpterType unchanged.
            dtoParam.opter_type = string.IsNullOrWhiteSpace(OpterType) ? "1" : OpterType;
            dtoParam.inf_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            dtoParam.fixmedins_code = MedicalInstitutionID;
            dtoParam.fixmedins_name = MedicalInstitutionName;
            // Only a null sign_no falls back to the shared MedicalSiChannel.SignNo; an empty
            // string is sent as given.
            dtoParam.sign_no = sign_no ?? MedicalSiChannel.SignNo;
            dtoParam.input = input;
            // GetPath returns an empty string, so the URL is BaseURL itself and the interface is
            // identified only by infno inside the body.
            string path = GetPath(infno);
            string url = BaseURL + path;
            // NullValueHandling.Ignore drops null properties from both the inner input JSON and
            // the outer envelope JSON.
            var setting = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            // Only the input part is serialized here. This plaintext is what gets encrypted, what
            // gets signed, and what is logged next to the final envelope.
            string inputJson = JsonConvert.SerializeObject(dtoParam.input, setting);
            // The outgoing object is built from the filled DtoParam; its input then receives a
            // string, either ciphertext or plain JSON, in place of the input object.
            DtoParamHeiLongJiang paramHeiLongJiang = new DtoParamHeiLongJiang(dtoParam);
            string dtoJson = string.Empty;
            if (IsEncryption(dtoParam.infno))
            {
                // The plaintext is encrypted first and then the same plaintext, not the
                // ciphertext, is signed. If either step returns blank or leaves para.Error set,
                // the method returns "" and para.Error holds a generic signing-failed message,
                // replacing any detail set by SignSm3WithSm2.
                var cipherText = Sm4Encrypt(inputJson, ref para);
                if (string.IsNullOrWhiteSpace(cipherText) || !string.IsNullOrWhiteSpace(para.Error))
                {
                    para.Error = "医保接口连接失败，签名失败，请检查错误日志";
                    return "";
                }
                var sign = SignSm3WithSm2(inputJson, ref para);
                if (string.IsNullOrWhiteSpace(sign) || !string.IsNullOrWhiteSpace(para.Error))
                {
                    para.Error = "医保接口连接失败，签名失败，请检查错误日志";
                    return "";
                }
                // The ciphertext becomes the input, and the base64 signature is written to cainfo
                // through the object's DtoParam type.
                paramHeiLongJiang.input = cipherText;
                ((DtoParam)paramHeiLongJiang).cainfo = sign;
            }
            else
            {
                // Interfaces not listed by IsEncryption send the plain input JSON with an empty
                // cainfo.
                paramHeiLongJiang.input = inputJson;
                ((DtoParam)paramHeiLongJiang).cainfo = "";
            }
            // The final body is the envelope JSON, with input embedded as a string value.
            dtoJson = JsonConvert.SerializeObject(paramHeiLongJiang, setting);
            try
            {
                // A new RestClient is created per call. The body goes out as raw text/plain with a
                // 120000 ms timeout, the same value used by PostPrescription and PostDown and
                // quoted in BuildHttpErrorMessage.
                var client = new RestClient();
                var request = new RestRequest(url, Method.Post);
                request.Timeout = TimeSpan.FromMilliseconds(120000); // 2分钟超时（单位毫秒）
                request.AddParameter("text/plain", dtoJson, ParameterType.RequestBody);
                // For 2102 and 2103 a log row is written before the request is sent, so the row
                // exists even when the request then times out or fails.
                if (infno == "2102" || infno == "2103")
                {
                    // State 1 plus the outgoing infno and msgid make up the pre-call record;
                    // para.MSGID receives the same msgid.
                    YbcallLog log = new YbcallLog();
                    log.state = 1;
                    log.oinfno = infno;
                    log.omsgid = dtoParam.msgid;
                    // druginfo may hold a typed DtoParam_2102_Main or a JObject from JSON, and
                    // both are turned into DtoParam_2102_Main. Anything else gives null, and the
                    // person and price fields are logged as empty strings.
                    DtoParam_2102_Main ybOutput = input?.druginfo as DtoParam_2102_Main
                        ?? (input?.druginfo as JObject)?.ToObject<DtoParam_2102_Main>();
                    log.psn_no = ybOutput?.psn_no ?? "";
                    log.psn_name = ybOutput?.psn_name ?? "";
                    // The ?. on ybOutput means missing druginfo logs an empty price instead of
                    // throwing.
                    log.pric = ybOutput?.medfee_sumamt.ToString() ?? "";
                    log.time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    log.insuplc_admdvs = dtoParam.insuplc_admdvs;
                    //记录调用前的日志
                    try
                    {
                        InsertYbCallLogRequest request2 = new InsertYbCallLogRequest();
                        request2.Execute(log);
                    }
                    catch (Exception ex)
                    {
                        // Failure to insert the log row only produces a warning; the insurance
                        // request is still sent.
                        AppLoggerFactory.Logger?.Warning("YbCallLog", $"写入医保调用日志失败 (infno={infno}, msgid={log?.omsgid}): {ex.Message}");
                    }
                    // Only these two interfaces set para.MSGID, which links the caller to the
                    // pre-call log row.
                    para.MSGID = log.omsgid;
                }

                var response = client.Execute(request);
                // Timeouts, connection errors and aborts are rethrown so the catch classifies
                // them. An HTTP error status still counts as Completed in RestSharp, so its body
                // is returned like any reply.
                if (response.ResponseStatus != ResponseStatus.Completed)
                {
                    throw response.ErrorException ?? new Exception(response.ErrorMessage ?? response.ResponseStatus.ToString());
                }
                result = response.Content;
                // One block with URL, envelope, plaintext input and response goes to YBLog. It is
                // also passed to LogError with a new, empty Exception and false, so successful
                // calls are recorded there too.
                var message = $"\r\n=========================================================================\r\nURL：{url}\r\n输入参数：{dtoJson}\r\nInput明文：{inputJson}\r\n输出参数：{response.Content}\r\n=========================================================================\r\n";
                ErrorHandler.YBLog("HeiLongJiangYBfaceSiInterface Post " + infno + message);
                ErrorHandler.LogError("Post " + infno + " ", message, new Exception(),false);
                return response.Content;
            }
            catch (Exception ex)
            {
                result = "调用医保接口失败！" + ex.ToString();
                ErrorHandler.LogError("HeiLongJiangYBfaceSiInterface Post " + infno + " ", result, ex, false);
                // An earlier para.Error is kept. Otherwise BuildHttpErrorMessage turns the
                // exception into a readable message, and the method returns null, not "".
                if (para != null && string.IsNullOrWhiteSpace(para.Error))
                {
                    para.Error = BuildHttpErrorMessage(ex, url);
                }
                return null;
            }
        }

        /// <summary>
        /// Unlike Post, the URL is BaseURL followed by infno, and the body is the plain
        /// DtoPrescription JSON with no envelope, encryption, signature or pre-call log row. It
        /// returns the body, or null with para.Error on transport failure.
        /// </summary>
        public string PostPrescription(DtoPrescription param, string infno, ref SiInterfaceParameter para)
        {
            string result = string.Empty;
            string url = BaseURL + infno;
            var setting = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            string dtoJson = JsonConvert.SerializeObject(param, setting);
            try
            {
                var client = new RestClient();
                var request = new RestRequest(url, Method.Post);
                request.Timeout = TimeSpan.FromMilliseconds(120000); // 2分钟超时（单位毫秒）
                request.AddParameter("text/plain", dtoJson, ParameterType.RequestBody);
                var response = client.Execute(request);
                if (response.ResponseStatus != ResponseStatus.Completed)
                {
                    throw response.ErrorException ?? new Exception(response.ErrorMessage ?? response.ResponseStatus.ToString());
                }
                result = response.Content;
                var message = $"\r\n=========================================================================\r\nURL：{url}\r\n输入参数：{dtoJson}\r\n输出参数：{response.Content}\r\n=========================================================================\r\n";
                ErrorHandler.YBLog("HeiLongJiangYBfaceSiInterface Post " + infno + message);
                ErrorHandler.LogError("Post " + infno + " ", message, new Exception(),false);
                return response.Content;
            }
            catch (Exception ex)
            {
                result = "调用医保接口失败！" + ex.ToString();
                ErrorHandler.LogError("HeiLongJiangYBfaceSiInterface Post " + infno + " ", result, ex, false);
                if (para != null && string.IsNullOrWhiteSpace(para.Error))
                {
                    para.Error = BuildHttpErrorMessage(ex, url);
                }
                return null;
            }
        }
        /// <summary>
        /// Returns "" for every infno, so Post and PostDown both post to BaseURL unchanged.
        /// </summary>
        private string GetPath(string infno)
        {
            return "";
        }
        /// <summary>
        /// Checks whether infno followed by a comma occurs in the comma-terminated list. For
        /// example, "2101" matches through "2101," and "2101A" through "2101A,", while "210" does
        /// not match, since "210," occurs nowhere.
        /// </summary>
        public override bool IsEncryption(string infno)
        {
            return "3261,9001,9002,1101,1201,2001,2101,2101A,2102,2102A,2103,2201,2202,2203,2203A,2204,2205,2206,2207,2208,2301,2302,2303,2304,2305,2401,2402,2403,2404,2405,2501,2501A,2502,2503,2504,2505,2506,2601,5101,5102,5201,5202,5203,5204,5205,5206,5301,5302,5303,5304,5401,5402,1160,5260,1161,5261,".Contains(infno + ",");
        }

        /// <summary>
        /// Signs the UTF-8 plaintext with SM2 over SM3. ServiceSign is read as a base64 private
        /// scalar and ServiceCode as the second byte argument. Returns the base64 signature, or ""
        /// with para.Error set on any exception.
        /// </summary>
        public string SignSm3WithSm2(string input, ref SiInterfaceParameter para)
        {
            var serviceSign = ServiceSign;
            var serviceCode = ServiceCode;

            // 签名前先把诊断信息写入错误日志，便于离线排查密钥配置问题
            try
            {
                // Diagnostics are logged before every signing attempt, successful or not. The
                // empty catch keeps a failure while building them from stopping the signature.
                string __diag = BuildSignDiagnostics(serviceSign, serviceCode, input, para);
                ErrorHandler.LogError("Jalvanor.Erp.Windows.Busi.YBAuxiliary.MedicalSiService.HeiLongJiang",
                    "[SignSm3WithSm2 DIAG]\r\n" + __diag, new Exception("DIAG"), false);
            }
            catch { /* 诊断路径绝不能影响签名流程 */ }

            try
            {
                string data = input;
                // The private scalar d comes from base64-decoding ServiceSign, hex-encoding the
                // bytes and parsing the hex as base 16; e.g. the bytes 01 FF give "01ff" and d =
                // 511. Text that is not valid base64 makes FromBase64String throw into the catch.
                ECPrivateKeyParameters pk = GmUtil.GetPrivatekeyFromD(new BigInteger(Hex.ToHexString(Convert.FromBase64String(serviceSign)), 16));
                // The ServiceCode bytes go in the same argument position that VerifySm3WithSm2
                // uses for its ID bytes, so signer and verifier must use the same ServiceCode.
                byte[] message = Encoding.UTF8.GetBytes(serviceCode);
                var sign = GmUtil.SignSm3WithSm2(Encoding.UTF8.GetBytes(data), message, pk);
                // The raw signature bytes from GmUtil are base64-encoded for the envelope's cainfo
                // field.
                string cainfo = Convert.ToBase64String(sign);
                return cainfo;
            }
            catch (Exception ex)
            {
                // Post replaces this message with a generic one, so the exception text and the
                // diagnostics survive only in the error log written next.
                para.Error = "签名失败！" + ex.Message;
                // 把诊断 + 异常同步写进 err_log
                string __err = "";
                try { __err = "\r\n" + BuildSignDiagnostics(serviceSign, serviceCode, input, para); } catch { }
                ErrorHandler.LogError("Jalvanor.Erp.Windows.Busi.YBAuxiliary.MedicalSiService.HeiLongJiang",
                    "SM2签名失败！\r\n" + ex.Message + __err, ex, false);
                return "";
            }
        }

        // 汇总签名相关的诊断信息（只记录长度、格式与摘要，不记录密钥内容）
        private static string BuildSignDiagnostics(string serviceSign, string serviceCode, string input, SiInterfaceParameter para)
        {
            System.Text.StringBuilder __diag = new System.Text.StringBuilder();
            __diag.AppendLine("ShellContextLoaded=" + (ManagementGlobal.ShellContext != null));
            __diag.AppendLine("MachineName=" + Environment.MachineName + ", User=" + Environment.UserName + ", OS=" + Environment.OSVersion?.ToString());
            __diag.AppendLine("CLR=" + Environment.Version?.ToString());
            __diag.AppendLine("--- BridgeIdentity (from para) ---");
            // A length of -1 marks a null value, so it can be told apart from an empty string of
            // length 0.
            __diag.AppendLine("OperatorCode=" + (para?.OperatorCode ?? "<null>") + " (Len=" + (para?.OperatorCode?.Length ?? -1) + ")");
            __diag.AppendLine("OperatorName=" + (para?.OperatorName ?? "<null>") + " (Len=" + (para?.OperatorName?.Length ?? -1) + ")");
            __diag.AppendLine("OperatorId=" + (para?.OperatorId ?? "<null>"));
            __diag.AppendLine("TenantId=" + (para?.TenantId ?? "<null>"));
            __diag.AppendLine("--- ServiceSign ---");
            __diag.AppendLine("IsNull=" + (serviceSign == null) + ", IsEmpty=" + string.IsNullOrEmpty(serviceSign) + ", IsWhiteSpace=" + string.IsNullOrWhiteSpace(serviceSign));
            if (!string.IsNullOrEmpty(serviceSign))
            {
                var raw = serviceSign;
                var trim = serviceSign.Trim();
                // Valid base64 text has a length that is a multiple of four. A non-zero Mod4
                // therefore points to truncation or stray characters, and a raw length different
                // from the trimmed length points to surrounding whitespace.
                __diag.AppendLine("RawLen=" + raw.Length + ", TrimLen=" + trim.Length
                    + ", Mod4(Raw)=" + (raw.Length % 4) + ", Mod4(Trim)=" + (trim.Length % 4));
                __diag.AppendLine("EqualsAfterTrim=" + string.Equals(raw, trim));
                // 找第一个非 base64 字符的下标和码点
                int firstBadIdx;
                char firstBadCh;
                // firstBadIdx stays -1 when every character is in the accepted set, so the index
                // line is written only when a bad character exists.
                var hasBad = HasNonBase64Char(raw, out firstBadIdx, out firstBadCh);
                __diag.AppendLine("HasNonBase64Char=" + hasBad);
                if (firstBadIdx >= 0)
                    __diag.AppendLine("FirstBadCharIdx=" + firstBadIdx + ", CodePoint=U+" + ((int)firstBadCh).ToString("X4"));
                // Base64 padding '=' 数
                __diag.AppendLine("PaddingEqCount=" + raw.Count(c => c == '='));
                // Hashing both the raw and the trimmed value lets keys on two machines be compared
                // without logging them: equal prefixes mean the strings are almost certainly
                // equal.
                __diag.AppendLine("RawSha256=" + Sha256Short(raw));
                __diag.AppendLine("TrimSha256=" + Sha256Short(trim));
            }
            __diag.AppendLine("--- ServiceCode ---");
            __diag.AppendLine("IsNull=" + (serviceCode == null) + ", IsEmpty=" + string.IsNullOrEmpty(serviceCode));
            if (!string.IsNullOrEmpty(serviceCode))
            {
                __diag.AppendLine("Len=" + serviceCode.Length + ", TrimLen=" + serviceCode.Trim().Length);
                __diag.AppendLine("Utf8HexHead16=" + DumpUtf8HexHead(serviceCode, 16));
                __diag.AppendLine("Sha256=" + Sha256Short(serviceCode));
            }
            __diag.AppendLine("--- Input ---");
            // -1 again marks a null input, as opposed to an empty one.
            __diag.AppendLine("InputLen=" + (input == null ? -1 : input.Length));
            if (!string.IsNullOrEmpty(input))
                __diag.AppendLine("InputSha256=" + Sha256Short(input));
            return __diag.ToString();
        }

        // 诊断辅助：判断字符串里有没有非 Base64 字符，并给出第一个坏字符的下标与码点
        private static bool HasNonBase64Char(string s, out int firstBadIdx, out char firstBadCh)
        {
            // Accepts only A–Z, a–z, 0–9, '+', '/' and '='. Whitespace and the URL-safe '-' and
            // '_' count as bad. For null the result is false with index -1; e.g. "AB C" returns
            // true with index 2 and character U+0020.
            firstBadIdx = -1;
            firstBadCh = '\0';
            if (s == null) return false;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                bool ok = (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z')
                          || (c >= '0' && c <= '9') || c == '+' || c == '/' || c == '=';
                if (!ok)
                {
                    firstBadIdx = i;
                    firstBadCh = c;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Encodes the text as UTF-8 and prints at most byteLimit bytes as space-separated
        /// uppercase hex; e.g. "ab" gives "61 62". The limit counts bytes, so a multi-byte
        /// character can be cut partway.
        /// </summary>
        private static string DumpUtf8HexHead(string s, int byteLimit)
        {
            if (string.IsNullOrEmpty(s)) return "<empty>";
            var bytes = System.Text.Encoding.UTF8.GetBytes(s);
            int n = Math.Min(byteLimit, bytes.Length);
            return BitConverter.ToString(bytes, 0, n).Replace("-", " ");
        }

        /// <summary>
        /// Returns the first 8 of the 32 SHA-256 bytes of the UTF-8 text as 16 uppercase hex
        /// characters, or "&lt;null&gt;" for null.
        /// </summary>
        private static string Sha256Short(string s)
        {
            if (s == null) return "<null>";
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                var h = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(s));
                return BitConverter.ToString(h, 0, 8).Replace("-", "");
            }
        }

        /// <summary>
        /// Rebuilds a public key from ServiceSign, read as 64 raw bytes X then Y, or as 65 bytes
        /// with one leading byte skipped. It then checks the base64 signature over the UTF-8 input
        /// with ServiceCode as the ID. Any exception gives false with para.Error set.
        /// </summary>
        private bool VerifySm3WithSm2(string input, string sign, ref SiInterfaceParameter para)
        {
            try
            {
                string data = input;
                string userld = ServiceCode;
                byte[] cainfoBytes = Convert.FromBase64String(ServiceSign);

                // Validate key length
                if (cainfoBytes.Length != 64 && cainfoBytes.Length != 65)
                {
                    para.Error = "公钥长度错误,SM2验证签名失败";
                    return false;
                }

                // With 65 bytes the first byte is skipped, so X is bytes 1–32 and Y is bytes
                // 33–64; with 64 bytes X is bytes 0–31 and Y is bytes 32–63.
                int skipCount = 0;
                if (cainfoBytes.Length > 64)
                {
                    skipCount = 1;
                }
                var xRaw = cainfoBytes.Skip(skipCount).Take(32).ToArray();
                var yRaw = cainfoBytes.Skip(32 + skipCount).Take(32).ToArray();
                // Each 32-byte coordinate is read as an unsigned big-endian integer through its
                // hex form.
                BigInteger x = new BigInteger(Hex.ToHexString(xRaw), 16);
                BigInteger y = new BigInteger(Hex.ToHexString(yRaw), 16);
                AsymmetricKeyParameter pk = GmUtil.GetPublickeyFromXY(x, y);
                byte[] ID = Encoding.UTF8.GetBytes(userld);
                byte[] message = Encoding.UTF8.GetBytes(data);
                var cainfo = Convert.FromBase64String(sign);
                bool isTrue = GmUtil.VerifySm3WithSm2(message, ID, cainfo, pk);
                return isTrue;
            }
            catch (Exception ex)
            {
                para.Error = "验证签名失败！" + ex.Message;
                ErrorHandler.LogError("Jalvanor.Erp.Windows.Busi.YBAuxiliary.MedicalSiService.HeiLongJiang", "SM2验证签名失败！\r\n" + ex.Message, ex, false);
                return false;
            }
        }

        /// <summary>
        /// ECB encryption with SecreKey through SM4Utils. On an exception it returns "" and only
        /// logs, leaving para.Error untouched, so Post detects the failure from the blank result.
        /// </summary>
        public string Sm4Encrypt(string input, ref SiInterfaceParameter para)
        {
            try
            {
                string encrypt = SM4Utils.EncryptECB(this.SecreKey, input);
                return encrypt;
            }
            catch (Exception ex)
            {
                ErrorHandler.LogError("Jalvanor.Erp.Windows.Busi.YBAuxiliary.MedicalSiService.HeiLongJiang", "SM4加密失败！\r\n" + ex.Message, ex, false);
                return "";
            }
        }

        public void Sm4TestFixture(string input, ref SiInterfaceParameter para)
        {
            var message = "This is a test";
            var encrypt = Sm4Encrypt(message, ref para);
            encrypt = System.IO.File.ReadAllText("r.txt");
            var message2 = Sm4Decrypt(encrypt, ref para);
        }

        /// <summary>
        /// Decrypts with the same key and mode as Sm4Encrypt and logs both ciphertext and plaintext
        /// to YBLog. On an exception it returns "", which GetOutput treats as a decryption failure.
        /// </summary>
        public override string Sm4Decrypt(string input, ref SiInterfaceParameter para)
        {
            try
            {
                string decrypt = SM4Utils.DecryptECB(this.SecreKey, input);
                var message = "\r\nSM4密文：" + input + "\r\nSM4明文：" + decrypt + "\r\n";
                ErrorHandler.YBLog("HeiLongJiangYBfaceSiInterface Sm4Decrypt " + message);
                return decrypt;
            }
            catch (Exception ex)
            {
                ErrorHandler.LogError("Jalvanor.Erp.Windows.Busi.YBAuxiliary.MedicalSiService.HeiLongJiang", "SM4解密失败！\r\n" + ex.Message, ex, false);
                return "";
            }
        }

        /// <summary>
        /// PostDown returns the raw bytes. A non-empty body is written under YBDLOAD in the startup
        /// folder as &lt;institution id&gt;_&lt;yyyyMMddHHmmss&gt;.txt, and its full path is
        /// returned. A null or empty body returns false with result null; para.Error holds the
        /// reason only when PostDown itself failed.
        /// </summary>
        public override bool DownLoad(DtoParamInput input, string infno, string sign_no, string insuplc_admdvs, ref SiInterfaceParameter para, out string result)
        {
            var content = PostDown(input, infno, sign_no, insuplc_admdvs, ref para);
            if (content != null && content.Length > 0)
            {
                var path = Application.StartupPath + "\\YBDLOAD\\";
                // The download folder is created on first use.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                var filename = MedicalInstitutionID + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt";
                var filePath = path + filename;
                File.WriteAllBytes(filePath, content);
                result = filePath;
                return true;
            }
            else
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Posts through Post and deserializes the whole body directly as
        /// DtoResult&lt;DtoResult_9101&gt;, not through GetOutput. A null body or a null parse
        /// gives false with result null.
        /// </summary>
        public override bool UpLoad(DtoParamInput input, string infno, string sign_no, string insuplc_admdvs, ref SiInterfaceParameter para, out DtoResult_9101 result)
        {
            var content = Post(input, infno, sign_no, insuplc_admdvs, ref para);
            result = new DtoResult_9101();
            var output = content == null ? null : JsonConvert.DeserializeObject<DtoResult<DtoResult_9101>>(content);
            if (output == null)
            {
                result = null;
                return false;
            }
            result = output.output;
            // content is never null here, so the method returns true whenever the parse produced
            // an object, even if its output is null.
            return content != null ? true : false;
        }

        /// <summary>
        /// Nothing needs initialising for this channel; it always succeeds with empty info.
        /// </summary>
        public override bool InitCardBus(ref SiInterfaceParameter para, out string info)
        {
            info = "";
            return true;
        }
        /// <summary>
        /// Creates the COM driver, calls iReadCardBas(3, institution id) and expects a reply of the
        /// form "0,F0|F1|F2|…" with at least ten '|' fields. F0 becomes the insured-place code on
        /// para, F1 the certificate number, F2 the card number, F3 the card serial and F4 the name.
        /// Every failure returns false with info null and an error message.
        /// </summary>
        public override bool ReadYBCard(ref SiInterfaceParameter para, out ReadYBCardResult info, out string error)
        {
            try
            {
                // The driver is found by this CLSID. A null type means no COM server is registered
                // under it on this machine.
                const string CLSID = "0344F082-98ad-4caa-925f-ec6b94115cf8";
                Type serverType = Type.GetTypeFromCLSID(new Guid(CLSID));
                if (serverType == null)
                {
                    error = "读卡器驱动未注册，请先注册COM组件";
                    info = null;
                    return false;
                }
                dynamic driver;
                string data;
                // Both the driver creation and the read run inside the EnterHeiLongJiang scope.
                // The scope is disposed before the reply is parsed.
                using (CardReaderNativeEnv.EnterHeiLongJiang())
                {
                    driver = Activator.CreateInstance(serverType);
                    if (driver == null)
                    {
                        error = "创建读卡器驱动程序失败，请检查读卡器驱动是否正确安装";
                        info = null;
                        return false;
                    }
                    data = driver.iReadCardBas(3, MedicalInstitutionID);
                }
                if (string.IsNullOrWhiteSpace(data))
                {
                    error = "读卡失败没有获取到卡片信息。";
                    info = null;
                    return false;
                }
                // Success is signalled by a leading "0,". For example, "0,A|B|C|D|E|F|G|H|I|J"
                // passes this check, and any other reply is returned in the error text.
                if (!data.Trim().StartsWith("0,"))
                {
                    error = "读卡失败" + data;
                    info = null;
                    return false;
                }
                // Only the text between the first and the second comma is used as the field list.
                if (data.Split(',').Length < 2)
                {
                    error = "读卡失败" + data;
                    info = null;
                    return false;
                }
                var output = data.Split(',')[1];
                var outputs = output.Split('|');
                // Fewer than ten fields fails even though only the first five are read.
                if (outputs.Length < 10)
                {
                    error = "卡片信息读取异常：" + output;
                    info = null;
                    return false;
                }
                info = new ReadYBCardResult();
                info.certno = outputs[1];
                info.cardno = outputs[2];
                // The certificate type is fixed to "01" and is not read from the card.
                info.psn_cert_type = "01";
                info.card_sn = outputs[3];
                info.psn_name = outputs[4];
                // para.insuplc_admdvs is set from field 0; VerifyPIN and FaceHisFunCall read it
                // from para later.
                para.insuplc_admdvs = outputs[0];
                error = "";
                return true;
            }
            catch (Exception ex)
            {
                error = "读卡失败" + ex.ToString();
                info = null;
                return false;
            }
        }

        /// <summary>
        /// Makes the same driver call and parses the reply in the same way as ReadYBCard; only the
        /// result type differs.
        /// </summary>
        public override bool ReadIDCard(ref SiInterfaceParameter para, out ReadIDCardResult info, out string error)
        {
            try
            {
                const string CLSID = "0344F082-98ad-4caa-925f-ec6b94115cf8";
                Type serverType = Type.GetTypeFromCLSID(new Guid(CLSID));
                if (serverType == null)
                {
                    error = "读卡器驱动未注册，请先注册COM组件";
                    info = null;
                    return false;
                }
                dynamic driver;
                string data;
                using (CardReaderNativeEnv.EnterHeiLongJiang())
                {
                    driver = Activator.CreateInstance(serverType);
                    if (driver == null)
                    {
                        error = "创建读卡器驱动程序失败，请检查读卡器驱动是否正确安装";
                        info = null;
                        return false;
                    }
                    data = driver.iReadCardBas(3, MedicalInstitutionID);
                }
                if (string.IsNullOrWhiteSpace(data))
                {
                    error = "读卡失败没有获取到卡片信息。";
                    info = null;
                    return false;
                }
                if (!data.Trim().StartsWith("0,"))
                {
                    error = "读卡失败" + data;
                    info = null;
                    return false;
                }
                if (data.Split(',').Length < 2)
                {
                    error = "读卡失败" + data;
                    info = null;
                    return false;
                }
                var output = data.Split(',')[1];
                var outputs = output.Split('|');
                if (outputs.Length < 10)
                {
                    error = "卡片信息读取异常：" + output;
                    info = null;
                    return false;
                }
                info = new ReadIDCardResult();
                info.certno = outputs[1];
                info.cardno = outputs[2];
                info.psn_cert_type = "01";
                info.card_sn = outputs[3];
                info.psn_name = outputs[4];
                para.insuplc_admdvs = outputs[0];
                error = "";
                return true;
            }
            catch (Exception ex)
            {
                error = "读卡失败" + ex.ToString();
                info = null;
                return false;
            }
        }

        /// <summary>
        /// Sends an ec.query request with businessType 02121 through the native NationEcTrans to
        /// CountryQrCodeUrl. Success needs a "0000" status and a reply whose code is 0 and whose
        /// data is not empty. It then returns the token, name and ID number, and copies the token
        /// and insured-place code onto para.
        /// </summary>
        public override bool ReadQRCode(ref SiInterfaceParameter para, out ReadQrCodeResult info, out string error)
        {
            // If ShellContext settings are missing, a new CommonGlobalSystemSetting is used, and
            // its values decide the URL and the institution fields.
            var SERVER_URL = new StringBuilder((ManagementGlobal.ShellContext?.Settings ?? new CommonGlobalSystemSetting()).CountryQrCodeUrl);
            var inData = new StringBuilder(10240);
            var outData = new StringBuilder(10240);
            var data = "";
            try
            {
                NationEcTransParam request = new NationEcTransParam();
                NationEcTransParamDetail detail = new NationEcTransParamDetail();
                detail.businessType = "02121";
                detail.deviceType = "";
                detail.officeId = (ManagementGlobal.ShellContext?.Settings ?? new CommonGlobalSystemSetting()).MedicalInstitutionID;
                detail.officeName = (ManagementGlobal.ShellContext?.Settings ?? new CommonGlobalSystemSetting()).CountryYbMedicalInstitutionName;
                // Operator id and name are fixed values here, not para's operator.
                detail.operatorId = "000000";
                detail.operatorName = "管理员";
                detail.orgId = (ManagementGlobal.ShellContext?.Settings ?? new CommonGlobalSystemSetting()).MedicalInstitutionID;
                request.data = detail;
                request.orgId = "";
                request.transType = "ec.query";
                inData.Append(JsonConvert.SerializeObject(request));
                // The URL check comes after the request JSON is built but before the native call,
                // so an unconfigured address never reaches the native library.
                if (string.IsNullOrWhiteSpace(SERVER_URL.ToString()))
                {
                    error = "电子凭证解码地址未配置。";
                    info = null;
                    return false;
                }
                var result = NationEcTrans(SERVER_URL, inData, outData);
                // Any status other than "0000", including the wrapper's literal "Exception", fails
                // with the status and the reply text in the error.
                if (result.ToString() != "0000")
                {
                    error = "读电子凭证失败：" + result + "。" + outData.ToString();
                    info = null;
                    return false;
                }
                if (string.IsNullOrWhiteSpace(outData.ToString()))
                {
                    error = "读电子凭证没有获取到相关信息。";
                    info = null;
                    return false;
                }
                data = outData.ToString();
                info = new ReadQrCodeResult();
                JObject drugReceive = JObject.Parse(data);
                // int.Parse throws on a non-numeric code. The catch then reports the same message
                // as for a non-zero code.
                if (
                    drugReceive["code"] != null
                    && drugReceive["data"] != null
                    && !string.IsNullOrWhiteSpace(drugReceive["data"].ToString())
                    && int.Parse(drugReceive["code"].ToString()) == 0
                    )
                {
                    // ecToken fills both the card number and the token and is also copied to
                    // para.NotcToken. A missing ecToken, userName, idNo or insuOrg key makes
                    // ToString throw on null, which ends in the catch.
                    info.cardno = drugReceive["data"]["ecToken"].ToString();
                    info.ecToken = drugReceive["data"]["ecToken"].ToString();
                    info.psn_name = drugReceive["data"]["userName"].ToString();
                    info.certno = drugReceive["data"]["idNo"].ToString();
                    info.card_sn = "";
                    info.psn_cert_type = "01";
                    para.NotcToken = info.ecToken;
                    info.insuOrg = drugReceive["data"]["insuOrg"].ToString();
                    // As with card reads, the insured-place code from the voucher goes to
                    // para.insuplc_admdvs.
                    para.insuplc_admdvs = info.insuOrg;
                    error = "";
                    return true;
                }
                else
                {
                    ErrorHandler.LogError("Jalvanor.Erp.HeiLongJiangYBface 获取电子凭证失败！", data, new Exception(), false);
                    para.Error = "读取电子凭证失败！\r\n" + data;
                    error = "读取电子凭证失败！\r\n" + data;
                    info = null;
                    return false;
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.LogError("Jalvanor.Erp.HeiLongJiangYBface 获取电子凭证失败！", data, ex, false);
                para.Error = "读取电子凭证失败！\r\n" + data;
                error = "读取电子凭证失败！\r\n" + data;
                info = null;
                return false;
            }
        }

        /// <summary>
        /// 读取电子凭证
        /// </summary>
        /// <param name="info"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public override bool NationEcTrans(ref SiInterfaceParameter para, out ReadQrCodeResult info, out string error)
        {
            // This override does no work: it reports success with a null info and an empty error.
            // Vouchers are read through ReadQRCode.
            info = null;
            error = "";
            return true;

        }

        /// <summary>
        /// Returns true when CountryMdtrtareaAdmvs starts with "2301", or when it holds ASCII or
        /// full-width commas and any non-blank entry starts with "2301". For example,
        /// "230200,230100" gives true and "230200" gives false. Entries are not trimmed, so
        /// "230200, 230100" gives false.
        /// </summary>
        public override bool IsAuthBy10000()
        {
            bool result = false;
            if((ManagementGlobal.ShellContext?.Settings ?? new CommonGlobalSystemSetting()).CountryMdtrtareaAdmvs.StartsWith("2301"))//如果地区为哈市，均为10000密码
            {
                return true;
            }
            if ((ManagementGlobal.ShellContext?.Settings ?? new CommonGlobalSystemSetting()).CountryMdtrtareaAdmvs.Contains(",") || (ManagementGlobal.ShellContext?.Settings ?? new CommonGlobalSystemSetting()).CountryMdtrtareaAdmvs.Contains("，"))
            {
                var regions = (ManagementGlobal.ShellContext?.Settings ?? new CommonGlobalSystemSetting()).CountryMdtrtareaAdmvs.Split(',', '，').ToList();
                if (regions != null && regions.Count > 0)
                {
                    foreach (var region in regions)
                    {
                        if(!string.IsNullOrWhiteSpace(region) && region.StartsWith("2301"))
                        {
                            return true;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Always fails, with para.Error set and "" returned.
        /// </summary>
        public override string NotcOnlinePost(object input, string infno, ref SiInterfaceParameter para)
        {
            para.Error = "黑龙江未实现电子凭证线上密码核验。";
            return "";
        }

        /// <summary>
        /// Gets a password from para.Password or from a dialog. In some cases it accepts the
        /// password without the card; otherwise it asks the COM driver to verify it with
        /// iVerifyPIN. Driver success needs a reply starting with "0,".
        /// </summary>
        public override bool VerifyPIN(ref SiInterfaceParameter para, out string error)
        {
            bool isAuth = this.IsAuthBy10000();
            try
            {
                const string CLSID = "0344F082-98ad-4caa-925f-ec6b94115cf8";
                Type serverType = Type.GetTypeFromCLSID(new Guid(CLSID));
                if (serverType == null)
                {
                    error = "读卡器驱动未注册，请先注册COM组件";
                    return false;
                }
                // Here the driver is created outside the EnterHeiLongJiang scope, before any
                // password dialog; only the iVerifyPIN call runs inside the scope.
                dynamic driver = Activator.CreateInstance(serverType);
                if (driver == null)
                {
                    error = "创建读卡器驱动程序失败，请检查读卡器驱动是否正确安装";
                    return false;
                }
                //不是密码验证的， 然后重新加载一次密码。
                var password = para.Password ?? "";
                // A blank password opens frmPassword. A false or null dialog result fails, and an
                // entered password is stored in para.Password.
                if (string.IsNullOrWhiteSpace(password))
                {
                    var frm = new frmPassword();
                    if (!frm.ShowDialog().GetValueOrDefault())
                    {
                        error = "取消密码输入。";
                        return false;
                    }
                    password = frm.PassWord;
                    para.Password = password;
                }

                // && binds tighter than ||, so this is true when (IsAuthBy10000 holds and insutype
                // is 390) or the insured place is 239900, 239903, 239904, 233200 or 233100. For
                // example, insutype 310 with insured place 230100 under a 2301 area gives false.
                bool isSkipVerify = IsAuthBy10000() && para.insutype == "390"
                    || para.insuplc_admdvs == "239900" || para.insuplc_admdvs == "239903" || para.insuplc_admdvs == "239904" || para.insuplc_admdvs == "233200"
                    || para.insuplc_admdvs=="239904" || para.insuplc_admdvs == "233100";
                // Only when isAuth is true and the test above is false does the method succeed
                // without touching the card; with the example above, the password is accepted
                // unchecked. Every other case goes to the driver.
                if (isAuth && !isSkipVerify)
                {
                    para.Password = password;
                    error = "";
                    return true;
                }
                string result;
                using (CardReaderNativeEnv.EnterHeiLongJiang())
                {
                    // The driver input is the password twice, each followed by '|', and the reply
                    // must start with "0,".
                    result = driver.iVerifyPIN(3, $"{para.Password}|{para.Password}|", MedicalInstitutionID);
                }

                // A fixed two-second pause follows each driver PIN call, blocking the calling
                // thread before the reply is checked.
                System.Threading.Thread.Sleep(2000);
                if (string.IsNullOrWhiteSpace(result))
                {
                    error = "验证密码失败，没有获取到返回信息。";
                    return false;
                }
                if (!result.Trim().StartsWith("0,"))
                {
                    error = "验证密码失败" + result;
                    return false;
                }
                
            }
            catch (Exception ex)
            {
                error = "读卡失败" + ex.ToString();
                return false;
            }
            error = "";
            return true;
        }

        /// <summary>
        /// Collects the old and new passwords from frmChangePass, then calls iChangePIN(3,
        /// "old|new|", institution id) inside the EnterHeiLongJiang scope. Success needs a reply
        /// starting with "0,". Cancelling the dialog fails before the driver is looked up.
        /// </summary>
        public override bool ChangePIN(ref SiInterfaceParameter para, out string error)
        {
            var frm = new frmChangePass();
            if (!frm.ShowDialog().GetValueOrDefault())
            {
                error = "取消输入";
                return false;
            }
            try
            {
                const string CLSID = "0344F082-98ad-4caa-925f-ec6b94115cf8";
                Type serverType = Type.GetTypeFromCLSID(new Guid(CLSID));
                if (serverType == null)
                {
                    error = "读卡器驱动未注册，请先注册COM组件";
                    return false;
                }
                var oldPass = frm.OldPass;
                var newPass = frm.NewPass;
                string result;
                using (CardReaderNativeEnv.EnterHeiLongJiang())
                {
                    dynamic driver = Activator.CreateInstance(serverType);
                    if (driver == null)
                    {
                        error = "创建读卡器驱动程序失败，请检查读卡器驱动是否正确安装";
                        return false;
                    }
                    result = driver.iChangePIN(3, $"{oldPass}|{newPass}|", MedicalInstitutionID);
                }
                // The same two-second pause as in VerifyPIN follows the driver call.
                System.Threading.Thread.Sleep(2000);
                if (string.IsNullOrWhiteSpace(result))
                {
                    error = "修改密码失败，没有获取到返回信息。";
                    return false;
                }
                if (!result.Trim().StartsWith("0,"))
                {
                    error = "修改密码失败" + result;
                    return false;
                }
            }
            catch (Exception ex)
            {
                error = "修改密码失败" + ex.ToString();
                return false;
            }

            error = "";
            return true;
        }

        /// <summary>
        /// Always succeeds with empty info; card PIN checks go through VerifyPIN.
        /// </summary>
        public override bool VerifyPass(ref SiInterfaceParameter para, out string info)
        {
            info = "";
            return true;
        }
        /// <summary>
        /// Always fails, putting the same message into both error and para.Error.
        /// </summary>
        public override bool ChangePass(ref SiInterfaceParameter para, out string error)
        {
            error = "HeiLongJiangSiChannel.ChangePass 已停用：改密请走 Web 侧 HeiLongJiangSiService.ChangeOnlinePassword。";
            para.Error = error;
            return false;
        }

        /// <summary>
        /// Decodes a reply from Post. It returns null and sets para.Error when the body is blank,
        /// infcode is non-zero, output is missing, decryption fails, the payload does not
        /// deserialize to T, or an exception occurs; an error already on para also returns null,
        /// and that error is kept. Otherwise it returns the T parsed from output, decrypting it
        /// first when IsEncryption(para.infno) is true.
        /// </summary>
        private T GetOutput<T>(string response, ref SiInterfaceParameter para) where T : class, new()
        {
            // An error left on para by an earlier step stops decoding at once and is returned
            // unchanged.
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                return null;
            }
            if (string.IsNullOrWhiteSpace(response))
            {
                para.Error = "调用医保接口异常！";
                return null;
            }
            try
            {
                var dtoResult = JsonConvert.DeserializeObject<DtoResult>(response);
                if (dtoResult == null)
                {
                    para.Error = "医保接口返回信息异常！\r\n" + response;
                    return null;
                }
                // A non-zero infcode fails with err_msg and the full response in the message.
                if (dtoResult.infcode != 0)
                {
                    para.Error = "医保接口调用异常，接口返回信息： \r\n" + dtoResult.err_msg + "\r\n详细信息：" + response;
                    return null;
                }
                if (dtoResult.output == null)
                {
                    para.Error = "医保接口返回信息异常！\r\n" + response;
                    return null;
                }
                string result = "";
                // The choice depends on para.infno, the interface last recorded on para, and not
                // on anything in the response.
                if (this.IsEncryption(para.infno))
                {
                    // For listed interfaces output is a ciphertext string, and its decrypted text
                    // is the JSON for T.
                    result = this.Sm4Decrypt(dtoResult.output.ToString(), ref para);
                    if (string.IsNullOrWhiteSpace(result) || !string.IsNullOrWhiteSpace(para.Error))
                    {
                        para.Error = "医保接口连接失败，解密失败，请检查错误日志";
                        return null;
                    }
                }
                else
                {
                    // For other interfaces the text of output itself is deserialized as T.
                    result = dtoResult.output.ToString();
                }
               var setting = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
                var tData = JsonConvert.DeserializeObject<T>(result,setting);
                if (tData == null)
                {
                    para.Error = "医保接口返回信息异常！\r\n" + response;
                    return null;
                }
                return tData;
            }
            catch (Exception ex)
            {
                para.Error = "医保接口返回信息异常！\r\n" + ex.ToString();
                return null;
            }
        }

        /// <summary>
        /// Uses the same msgid and defaulting rules as Post, but serializes the whole DtoParam,
        /// input object included, with no encryption or signature. It returns the raw response
        /// bytes. A non-2xx status or a transport failure returns null with para.Error set.
        /// </summary>
        public byte[] PostDown(DtoParamInput input, string infno, string sign_no, string insuplc_admdvs,ref SiInterfaceParameter para)
        {
            string result = string.Empty;

            para.infno = infno;
            DtoParam dtoParam = new DtoParam();
            dtoParam.infno = infno;
            Random random = new Random();
            int randomNum = random.Next(0, 999);
            var number = randomNum.ToString().PadLeft(4, '0');
            dtoParam.msgid = MedicalInstitutionID + DateTime.Now.ToString("yyyyMMddHHmmss") + number;

            dtoParam.mdtrtarea_admvs = MdtrtareaAdmvs;
            // Unlike Post, there is no cross-region prompt and no 230100 override, and for the Sb
            // institution 239900 maps to 239900.
            dtoParam.insuplc_admdvs = string.IsNullOrWhiteSpace(insuplc_admdvs) ? MdtrtareaAdmvs : insuplc_admdvs;
            //尊享医院要特别判断要刷长期的卡，这样才能进入外基金结算
            if (ManagementGlobal.ShellContext?.Settings?.IsYtMedicalInstitution == true)
            {
                if (dtoParam.insuplc_admdvs == "239904" || dtoParam.insuplc_admdvs == "233200")
                {
                    dtoParam.mdtrtarea_admvs = "233200";
                }
            }
            if (ManagementGlobal.ShellContext?.Settings?.IsSbMedicalInstitution == true && dtoParam.insuplc_admdvs == "239900")
            {
                dtoParam.mdtrtarea_admvs = "239900";
            }
            if (ManagementGlobal.ShellContext?.Settings?.IsTlMedicalInstitution == true && dtoParam.insuplc_admdvs == "233100")
            {
                dtoParam.mdtrtarea_admvs = "233100";
            }
            dtoParam.recer_sys_code = RecerSysCode;
            dtoParam.dev_no = "";
            dtoParam.dev_safe_info = "";
            dtoParam.cainfo = "";
            dtoParam.signtype = "asn1";
            dtoParam.infver = Infver;
            // opter_type is sent as configured, with no default. When it is "1" the operator comes
            // from para.OperatorId and para.OperatorName; otherwise it comes from the channel's
            // Opter and OpterName.
            dtoParam.opter_type = OpterType;
            if (OpterType == "1")
            {
                dtoParam.opter = para?.OperatorId ?? string.Empty;
                dtoParam.opter_name = para?.OperatorName ?? string.Empty;
            }
            else
            {
                dtoParam.opter = Opter;
                dtoParam.opter_name = OpterName;
            }
            dtoParam.inf_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            dtoParam.fixmedins_code = MedicalInstitutionID;
            dtoParam.fixmedins_name = MedicalInstitutionName;
            dtoParam.sign_no = sign_no ?? MedicalSiChannel.SignNo;
            dtoParam.input = input;
            string path = GetPath(infno);
            string url = BaseURL + path;
            var setting = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            string dtoJson = JsonConvert.SerializeObject(dtoParam, setting);
            // The request envelope is logged before sending; the response is not logged here.
            ErrorHandler.YBLog("HeiLongJiangYBfaceSiInterface Post " + infno + "  入参" + dtoJson);
            try
            {
                var client = new RestClient();
                var request = new RestRequest(url, Method.Post);
                request.Timeout = TimeSpan.FromMilliseconds(120000); // 2分钟超时（单位毫秒）
                request.AddParameter("text/plain", dtoJson, ParameterType.RequestBody);
                var response = client.Execute(request);
                // IsSuccessful requires a completed transfer and a 2xx status. For example, a 404
                // sets para.Error with the code and body and returns null without throwing.
                if (!response.IsSuccessful)
                {
                    para.Error = "医保接口下载失败！HTTP " + (int)response.StatusCode + "\r\n" + response.Content;
                    return null;
                }
                return response.RawBytes;
            }
            catch (Exception ex)
            {
                result = "调用医保接口失败！" + ex.ToString();
                ErrorHandler.LogError("HeiLongJiangYBfaceSiInterface Post " + infno + " ", result, ex, false);
                if (para != null && string.IsNullOrWhiteSpace(para.Error))
                {
                    para.Error = BuildHttpErrorMessage(ex, url);
                }
                return null;
            }
        }
        /// <summary>
        /// Loads the receipt template, sets the configured printer, turns coded settlement fields
        /// into labels and registers six data sources before showing the report. Exceptions are
        /// only logged, so the caller cannot tell whether printing succeeded.
        /// </summary>
        public override void Print(ref SiInterfaceParameter para)
        {
            try
            {
                // A printer name of "无" ("none") returns before any template is loaded.
                if (GlobalSale.GetInstance().PrintName_YB == "无" || GlobalSale.GetInstance().PrintName_YB == "无")
                {
                    return;
                }
                Report report = new Report();
                // The path is the startup folder, then Resources\ReportTemplates, then the name
                // ResolveReceipt returns for the default file name.
                var reportTemplatePath = System.IO.Path.Combine(Application.StartupPath, @"Resources\ReportTemplates\", Jalvanor.Erp.Windows.Busi.WebBridge.Handlers.YbReceiptTemplateOverride.ResolveReceipt("医保小票.frx"));
                report.Load(reportTemplatePath);
                report.PrintSettings.Printer = GlobalSale.GetInstance().PrintName_YB;

                var setlinfoList = new List<setlinfo_2102>();
                // Codes are replaced in place on para.setlinfo, so the caller's object keeps the
                // labels after printing; a code not in a chain below is left unchanged.
                if (para.setlinfo != null)
                {
                    //参保类型
                    if (para.setlinfo.psn_type == "11") //在职
                    {
                        para.setlinfo.psn_type = "在职";
                    }
                    else if (para.setlinfo.psn_type == "21")  //退休
                    {
                        para.setlinfo.psn_type = "退休";
                    }
                    else if (para.setlinfo.psn_type == "31")  //离休
                    {
                        para.setlinfo.psn_type = "离休";
                    }
                    else if (para.setlinfo.psn_type == "32")
                    {
                        para.setlinfo.psn_type = "老红军";
                    }
                    else if (para.setlinfo.psn_type == "33")
                    {
                        para.setlinfo.psn_type = "一至六级残废军人";
                    }
                    else if (para.setlinfo.psn_type == "34")
                    {
                        para.setlinfo.psn_type = "医疗照顾人员";
                    }
                    else if (para.setlinfo.psn_type == "41")
                    {
                        para.setlinfo.psn_type = "学龄前儿童";
                    }
                    else if (para.setlinfo.psn_type == "42")
                    {
                        para.setlinfo.psn_type = "中小学生";
                    }
                    else if (para.setlinfo.psn_type == "43")
                    {
                        para.setlinfo.psn_type = "大学生";
                    }
                    else if (para.setlinfo.psn_type == "50")
                    {
                        para.setlinfo.psn_type = "成年居民（非从业）";
                    }
                    else if (para.setlinfo.psn_type == "60")
                    {
                        para.setlinfo.psn_type = "老年居民";
                    }
                    else if (para.setlinfo.psn_type == "91")
                    {
                        para.setlinfo.psn_type = "其他人员";
                    }

                    //结算类别
                    if (para.setlinfo.clr_type == "11")
                    {
                        para.setlinfo.clr_type = "门诊";
                    }
                    else if (para.setlinfo.clr_type == "21")
                    {
                        para.setlinfo.clr_type = "住院";
                    }
                    else if (para.setlinfo.clr_type == "41")
                    {
                        para.setlinfo.clr_type = "药店购药";
                    }
                    else if (para.setlinfo.clr_type == "99")
                    {
                        para.setlinfo.clr_type = "其他";
                    }

                    //性别 字典：AAC004: /// 0:未知的性别 1:男 2:女 9:未说明性别
                    if (para.setlinfo.gend == "0")
                    {
                        para.setlinfo.gend = "未知的性别";
                    }
                    else if (para.setlinfo.gend == "1")
                    {
                        para.setlinfo.gend = "男";
                    }
                    else if (para.setlinfo.gend == "2")
                    {
                        para.setlinfo.gend = "女";
                    }
                    else if (para.setlinfo.gend == "9")
                    {
                        para.setlinfo.gend = "未说明性别";
                    }

                    //结算方式
                    if (para.setlinfo.clr_way == "01")
                    {
                        para.setlinfo.clr_way = "按项目";
                    }
                    else if (para.setlinfo.clr_way == "02")
                    {
                        para.setlinfo.clr_way = "单病种";
                    }
                    else if (para.setlinfo.clr_way == "03")
                    {
                        para.setlinfo.clr_way = "按床日";
                    }
                    else if (para.setlinfo.clr_way == "04")
                    {
                        para.setlinfo.clr_way = "按人头";
                    }
                    else if (para.setlinfo.clr_way == "05")
                    {
                        para.setlinfo.clr_way = "DRGs点数法";
                    }
                    else if (para.setlinfo.clr_way == "99")
                    {
                        para.setlinfo.clr_way = "其他";
                    }
                    // GetYbDictionaryLabel then runs on each field: on the label where a chain
                    // above matched, and on the raw code otherwise. med_type goes through this
                    // lookup only.
                    para.setlinfo.psn_type = GetYbDictionaryLabel("psn_type", para.setlinfo.psn_type);
                    para.setlinfo.clr_type = GetYbDictionaryLabel("clr_type", para.setlinfo.clr_type);
                    para.setlinfo.gend = GetYbDictionaryLabel("gend", para.setlinfo.gend);
                    para.setlinfo.clr_way = GetYbDictionaryLabel("clr_way", para.setlinfo.clr_way);
                    para.setlinfo.med_type = GetYbDictionaryLabel("med_type", para.setlinfo.med_type);
                }

                // para.setlinfo is added even when it is null, so the settlement source always has
                // one entry.
                setlinfoList.Add(para.setlinfo);
                List<print_entinfo> print_entinfoList = new List<print_entinfo>();
                print_entinfoList.Add(para.print_entinfo);
                //参保信息
                List<insuinfo> insuinfoList = new List<insuinfo>();
                if (para.insuinfo != null)
                {
                    insuinfoList.Add(para.insuinfo);
                }
                // TotalQuantity adds up each detail's cnt that parses as a decimal; e.g. "2",
                // "1.5" and "x" give 3.5, and the unparsable one is skipped.
                decimal quantity = 0;
                if (para.detlcutinfo != null)
                {
                    foreach (print_detlcutinfo_2102 detl in para.detlcutinfo)
                    {
                        decimal currentQuantity;
                        if (decimal.TryParse(detl?.cnt, out currentQuantity))
                            quantity += currentQuantity;
                    }
                }
                List<Jalvanor.Erp.Models.YiBao.SdkDto.print_salehead> printSaleheadList = new List<Jalvanor.Erp.Models.YiBao.SdkDto.print_salehead>
                {
                    new Jalvanor.Erp.Models.YiBao.SdkDto.print_salehead
                    {
                        // IsReprint reflects IsReprintCall, which is true only while RePrint is
                        // running.
                        SaleNo = para.SaleNo ?? string.Empty,
                        CashierName = para.OperatorName ?? string.Empty,
                        IsReprint = IsReprintCall,
                        TotalQuantity = quantity,
                        TraceCodes = para.PrintTraceCodesText ?? string.Empty
                    }
                };

                // The template finds its data by these registered names, so a rename here needs
                // the same rename in the .frx file.
                report.RegisterData(setlinfoList, "结算信息");
                report.RegisterData(para.setldetail, "结算基金分项信息");
                report.RegisterData(para.detlcutinfo, "明细分割信息");
                report.RegisterData(print_entinfoList, "定点信息");
                report.RegisterData(insuinfoList, "参保信息");
                report.RegisterData(printSaleheadList, "销售信息");
                // Show opens the FastReport preview, not a direct print; the printer set above
                // applies when printing from it.
                report.Show();
			}
            catch (Exception ex)
            {
                string result = "调用医保接口失败！" + ex.ToString();
                ErrorHandler.LogError("HeiLongJiangYBfaceSiInterface Post  ", result, ex, false);
            }
        }

        public override void RePrint(ref SiInterfaceParameter para)
        {
            // The finally block resets the flag even if Print throws, so later plain prints are
            // not marked as reprints.
            IsReprintCall = true;
            try
            {
                Print(ref para);
            }
            finally
            {
                IsReprintCall = false;
            }
        }

        /// <summary>
        /// Prints a refund receipt from para.PrintSaleReturnInfo. Institution data comes from
        /// settings, and insurance data comes from decoding the saved person-info response with
        /// GetOutput. A missing template or a failed person-info lookup shows a message box and
        /// stops; other exceptions are only logged.
        /// </summary>
        public override void PrintSaleReturn(ref SiInterfaceParameter para)
        {
            try
            {
             
                // 退费小票
                string reportTemplatePath = Path.Combine(Application.StartupPath,
                                               @"Resources\ReportTemplates\",
                                                Jalvanor.Erp.Windows.Busi.WebBridge.Handlers.YbReceiptTemplateOverride.ResolveReturnReceipt("医保退费小票.frx"));
                // A missing template shows a message and returns without writing a log entry.
                if (!File.Exists(reportTemplatePath))
                {
                    MessageBox.Show("打印退费小票失败！缺少必要的打印模板！");
                    return;
                }

                Report report = new Report();
                report.Load(reportTemplatePath);
                // Refund receipts go to PrintName_YB2, not the PrintName_YB printer that Print
                // uses.
                report.PrintSettings.Printer = GlobalSale.GetInstance().PrintName_YB2;

                List<setlinfo_2102> setlinfoList = new List<setlinfo_2102>();
                // This code table differs from Print's. It accepts two-digit and four-digit
                // person-type codes, adds clearing type 51, and adds one-digit and "40" clearing
                // ways; e.g. both "12" and "1201" map to retirement labels.
                if (para.PrintSaleReturnInfo != null && para.PrintSaleReturnInfo.setlinfo != null)
                {
                    //参保类型 - 完整的分支
                    if (para.PrintSaleReturnInfo.setlinfo.psn_type == "11")
                    {
                        para.PrintSaleReturnInfo.setlinfo.psn_type = "在职";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.psn_type == "12")
                    {
                        para.PrintSaleReturnInfo.setlinfo.psn_type = "退休人员";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.psn_type == "13")
                    {
                        para.PrintSaleReturnInfo.setlinfo.psn_type = "离休";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.psn_type == "14")
                    {
                        para.PrintSaleReturnInfo.setlinfo.psn_type = "居民（未成年）";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.psn_type == "15")
                    {
                        para.PrintSaleReturnInfo.setlinfo.psn_type = "居民（成年）";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.psn_type == "16")
                    {
                        para.PrintSaleReturnInfo.setlinfo.psn_type = "居民（老年）";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.psn_type == "1101")
                    {
                        para.PrintSaleReturnInfo.setlinfo.psn_type = "职工在职";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.psn_type == "1102")
                    {
                        para.PrintSaleReturnInfo.setlinfo.psn_type = "公务员在职";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.psn_type == "1103")
                    {
                        para.PrintSaleReturnInfo.setlinfo.psn_type = "灵活就业人员在职";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.psn_type == "1160")
                    {
                        para.PrintSaleReturnInfo.setlinfo.psn_type = "地方其他扩展人员";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.psn_type == "1201")
                    {
                        para.PrintSaleReturnInfo.setlinfo.psn_type = "职工退休";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.psn_type == "1202")
                    {
                        para.PrintSaleReturnInfo.setlinfo.psn_type = "公务员退休";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.psn_type == "1203")
                    {
                        para.PrintSaleReturnInfo.setlinfo.psn_type = "灵活就业人员退休";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.psn_type == "1260")
                    {
                        para.PrintSaleReturnInfo.setlinfo.psn_type = "地方其他扩展人员";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.psn_type == "1300")
                    {
                        para.PrintSaleReturnInfo.setlinfo.psn_type = "离休人员";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.psn_type == "1360")
                    {
                        para.PrintSaleReturnInfo.setlinfo.psn_type = "地方其他扩展人员";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.psn_type == "1401")
                    {
                        para.PrintSaleReturnInfo.setlinfo.psn_type = "新生儿";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.psn_type == "1402")
                    {
                        para.PrintSaleReturnInfo.setlinfo.psn_type = "学龄前儿童";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.psn_type == "1403")
                    {
                        para.PrintSaleReturnInfo.setlinfo.psn_type = "中小学生";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.psn_type == "1404")
                    {
                        para.PrintSaleReturnInfo.setlinfo.psn_type = "大学生";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.psn_type == "1405")
                    {
                        para.PrintSaleReturnInfo.setlinfo.psn_type = "未成年（未入学）";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.psn_type == "1460")
                    {
                        para.PrintSaleReturnInfo.setlinfo.psn_type = "地方其他扩展身份";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.psn_type == "1501")
                    {
                        para.PrintSaleReturnInfo.setlinfo.psn_type = "普通居民（成年）";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.psn_type == "1560")
                    {
                        para.PrintSaleReturnInfo.setlinfo.psn_type = "地方其他扩展身份";
                    }

                    //结算类别
                    if (para.PrintSaleReturnInfo.setlinfo.clr_type == "11")
                    {
                        para.PrintSaleReturnInfo.setlinfo.clr_type = "门诊";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.clr_type == "21")
                    {
                        para.PrintSaleReturnInfo.setlinfo.clr_type = "住院";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.clr_type == "41")
                    {
                        para.PrintSaleReturnInfo.setlinfo.clr_type = "药店购药";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.clr_type == "51")
                    {
                        para.PrintSaleReturnInfo.setlinfo.clr_type = "暂缓结算";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.clr_type == "99")
                    {
                        para.PrintSaleReturnInfo.setlinfo.clr_type = "其他";
                    }

                    //性别
                    if (para.PrintSaleReturnInfo.setlinfo.gend == "0")
                    {
                        para.PrintSaleReturnInfo.setlinfo.gend = "未知的性别";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.gend == "1")
                    {
                        para.PrintSaleReturnInfo.setlinfo.gend = "男";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.gend == "2")
                    {
                        para.PrintSaleReturnInfo.setlinfo.gend = "女";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.gend == "9")
                    {
                        para.PrintSaleReturnInfo.setlinfo.gend = "未说明性别";
                    }

                    //结算方式
                    if (para.PrintSaleReturnInfo.setlinfo.clr_way == "01")
                    {
                        para.PrintSaleReturnInfo.setlinfo.clr_way = "按项目";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.clr_way == "02")
                    {
                        para.PrintSaleReturnInfo.setlinfo.clr_way = "单病种";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.clr_way == "03")
                    {
                        para.PrintSaleReturnInfo.setlinfo.clr_way = "按床日";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.clr_way == "04")
                    {
                        para.PrintSaleReturnInfo.setlinfo.clr_way = "按人头";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.clr_way == "05")
                    {
                        para.PrintSaleReturnInfo.setlinfo.clr_way = "DRGs点数法";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.clr_way == "1")
                    {
                        para.PrintSaleReturnInfo.setlinfo.clr_way = "按项目";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.clr_way == "2")
                    {
                        para.PrintSaleReturnInfo.setlinfo.clr_way = "单病种";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.clr_way == "3")
                    {
                        para.PrintSaleReturnInfo.setlinfo.clr_way = "按床日";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.clr_way == "4")
                    {
                        para.PrintSaleReturnInfo.setlinfo.clr_way = "按人头";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.clr_way == "9")
                    {
                        para.PrintSaleReturnInfo.setlinfo.clr_way = "其它";
                    }
                    else if (para.PrintSaleReturnInfo.setlinfo.clr_way == "40")
                    {
                        para.PrintSaleReturnInfo.setlinfo.clr_way = "Drg支付方式";
                    }
                    // As in Print, the dictionary lookup runs last on whatever each chain left;
                    // med_type is not touched here.
                    para.PrintSaleReturnInfo.setlinfo.psn_type = GetYbDictionaryLabel("psn_type", para.PrintSaleReturnInfo.setlinfo.psn_type);
                    para.PrintSaleReturnInfo.setlinfo.clr_type = GetYbDictionaryLabel("clr_type", para.PrintSaleReturnInfo.setlinfo.clr_type);
                    para.PrintSaleReturnInfo.setlinfo.gend = GetYbDictionaryLabel("gend", para.PrintSaleReturnInfo.setlinfo.gend);
                    para.PrintSaleReturnInfo.setlinfo.clr_way = GetYbDictionaryLabel("clr_way", para.PrintSaleReturnInfo.setlinfo.clr_way);
                }

                // A missing PrintSaleReturnInfo adds a null entry rather than none.
                setlinfoList.Add(para.PrintSaleReturnInfo?.setlinfo);

                // 定点信息
                print_entinfo entinfo = new print_entinfo();
                entinfo.MedicalInstitutionID = (ManagementGlobal.ShellContext?.Settings ?? new CommonGlobalSystemSetting()).MedicalInstitutionID;
                entinfo.MedicalInstitutionName = (ManagementGlobal.ShellContext?.Settings ?? new CommonGlobalSystemSetting()).CountryYbMedicalInstitutionName;
                // The institution info built here replaces para.print_entinfo, so the caller's
                // para holds it afterwards.
                para.print_entinfo = entinfo;

                List<print_entinfo> print_entinfoList = new List<print_entinfo>()
                {
                    para.print_entinfo    
                };

                insuinfo_print insuinfo = new insuinfo_print();//参保信息
                if (para.PrintSaleReturnYbBillLog != null 
                    && !string.IsNullOrWhiteSpace(para.PrintSaleReturnYbBillLog.PsnInfo_Response))
                {
                    // The saved response is decoded like a live reply. GetOutput returns null at
                    // once if para.Error is already set, and decrypts only when the current
                    // para.infno is a listed interface.
                    string str = new StringBuilder(para.PrintSaleReturnYbBillLog.PsnInfo_Response).ToString();
                    string insutype = para.PrintSaleReturnYbBillLog.insutype;
                    DtoResult_1101 output = GetOutput<DtoResult_1101>(str, ref para);
                    // para.Error is cleared on both failure and success, so the decoding step
                    // leaves no error on the caller's para.
                    if (!string.IsNullOrWhiteSpace(para.Error))
                    {
                        MessageBox.Show("退费小票打印失败！\r\n获取相关人员信息失败。");
                        para.Error = "";
                        return;
                    }
                    para.Error = "";
                    // The insurance entry is the one whose insutype matches the type saved with
                    // the bill log; no match stops printing with a message.
                    var musiinfo = output.insuinfo.Find(it => it.insutype == insutype);
                    if(musiinfo==null)
                    {
                        MessageBox.Show("退费小票打印失败！\r\n获取相关人员信息失败。");
                        return;
                    }
                    insuinfo.balc = musiinfo.balc;
                    insuinfo.insutype = musiinfo.insutype; //参保险种
                    insuinfo.psn_type = musiinfo.psn_type;//人员类别
                    insuinfo.psn_insu_stas = musiinfo.psn_insu_stas;//参保状态
                    insuinfo.psn_insu_date = musiinfo.psn_insu_date;//参保日期
                    insuinfo.paus_insu_date = musiinfo.paus_insu_date;//暂停日期
                    insuinfo.cvlserv_flag = musiinfo.cvlserv_flag;
                    insuinfo.insuplc_admdvs = musiinfo.insuplc_admdvs;//参保地
                    insuinfo.emp_name = musiinfo.emp_name;//单位名称
                    if (output.baseinfo != null)
                    {
                        insuinfo.mdtrt_cert_type = output.baseinfo.mdtrt_cert_type;
                        insuinfo.mdtrt_cert_no = output.baseinfo.mdtrt_cert_no;
                        insuinfo.psn_no = output.baseinfo.psn_no;
                        insuinfo.psn_cert_type = output.baseinfo.psn_cert_type;
                        insuinfo.certno = output.baseinfo.certno;
                        insuinfo.psn_name = output.baseinfo.psn_name;
                        insuinfo.gend = output.baseinfo.gend;
                        insuinfo.naty = output.baseinfo.naty;
                        insuinfo.brdy = output.baseinfo.brdy;
                        insuinfo.age = output.baseinfo.age;
                    }
                }
                // insuinfo is added even when there is no saved response, leaving an empty record
                // for the template.
                List<insuinfo_print> insuinfoList = new List<insuinfo_print>();
                insuinfoList.Add(insuinfo);
                List<Jalvanor.Erp.Models.YiBao.SdkDto.print_salehead> printSaleheadList = new List<Jalvanor.Erp.Models.YiBao.SdkDto.print_salehead>
                {
                    new Jalvanor.Erp.Models.YiBao.SdkDto.print_salehead
                    {
                        // Refund receipts are never marked as reprints and always carry a zero
                        // total quantity.
                        SaleNo = para.SaleNo ?? string.Empty,
                        CashierName = para.OperatorName ?? string.Empty,
                        IsReprint = false,
                        TotalQuantity = 0m,
                        TraceCodes = para.PrintTraceCodesText ?? string.Empty
                    }
                };
                report.RegisterData(setlinfoList, "结算信息");
                report.RegisterData(print_entinfoList, "定点信息");
                report.RegisterData(insuinfoList, "参保信息");
                report.RegisterData(printSaleheadList, "销售信息");
                report.Show();
            }
            catch(Exception ex)
            {
                string message = "医保退费小票打印失败！" + ex.ToString();
                // The last argument is true here, while other LogError calls in this class pass
                // false.
                ErrorHandler.LogError("ChongQingSiInterface PrintSaleReturn  ", message, ex, true);
            }
        }
        /// <summary>
        /// Builds a cn.nhsa.ec.pwd request with businessType 02122 from para's certificate, name
        /// and token, and sends it through NationEcTrans. Success needs pwdFlag "1" in the reply
        /// JSON; the native status string is not checked.
        /// </summary>
        public override bool NotcPwdCheck(ref SiInterfaceParameter para, out NationEcTransPwdCheckResult info, out string error)
        {
            var data = "";
            try
            {
                // The address comes from the channel's QrCodeUrl, not from the settings value that
                // ReadQRCode uses.
                var SERVER_URL = new StringBuilder(this.QrCodeUrl);
                var inData = new StringBuilder(10240);
                var outData = new StringBuilder(10240);
                NationEcTransParam req = new NationEcTransParam();
                NationEcTransParamPwdCheck request = new NationEcTransParamPwdCheck();
                request.orgId = MedicalInstitutionID;
                request.idNo = para.certno;
                request.idType = para.psn_cert_type;
                request.userName = para.Name;
                request.businessType = "02122";
                request.ecToken = para.mdtrt_cert_no;
                request.operatorId = MedicalInstitutionID;
                request.operatorName = MedicalInstitutionName;
                // operatorId and operatorName carry the institution code and name, while officeId
                // and officeName carry fixed values.
                request.officeId = "000000";
                request.officeName = "管理员";
                request.mdtrtCertType = para.mdtrt_cert_type;
                request.extData = "";
                req.data = request;
                req.orgId = MedicalInstitutionID;
                req.transType = "cn.nhsa.ec.pwd";
                inData.Append(JsonConvert.SerializeObject(req));
                var result = NationEcTrans(SERVER_URL, inData, outData);
                data = outData.ToString();
                // A reply that is not JSON, such as the wrapper's "Error: …" text, makes
                // JObject.Parse throw. The catch handles it and puts the raw reply in the message.
                var receiveObject = JObject.Parse(data);
                info = new NationEcTransPwdCheckResult();
                if (receiveObject["pwdFlag"] != null && receiveObject["pwdFlag"].ToString() == "1")
                {
                    info.pwdFlag = receiveObject["pwdFlag"].ToString();
                    info.ecToken = receiveObject["ecToken"] == null ? "" : receiveObject["ecToken"].ToString();
                    info.extra = receiveObject["extra"] == null ? "" : receiveObject["extra"].ToString();
                    error = "";
                    return true;
                }
                else
                {
                    ErrorHandler.LogError("Jalvanor.Erp.GansuYBface 医保电子凭证密码核验失败01！", data, new Exception(),false);
                    para.Error = "医保电子凭证线下密码核验失败！\r\n" + data;
                    error = "医保电子凭证线下密码核验失败！\r\n" + data;
                    info = null;
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                ErrorHandler.LogError("Jalvanor.Erp.GansuYBface 医保电子凭证密码核验失败02！", data, ex, false);
                para.Error = "医保电子凭证线下密码核验失败！\r\n" + data;
                error = "医保电子凭证线下密码核验失败！\r\n" + data;
                info = null;
                return false;
            }
        }

        // <summary>
        // 人脸验证
        // </summary>
        public bool FaceHisFunCall(ref SiInterfaceParameter para)
        {
            // data holds the native reply so that both failure paths can include it in para.Error.
            var data = "";
            try
            {
                int inDataSize = 10240;
                int outDataSize = 10240;
                var inData = new StringBuilder(inDataSize);
                var outData = new StringBuilder(outDataSize);

                // Builds the face-check request from settings, para.setlinfo_2101 and
                // para.setlinfo. Missing amounts default to "0.0", and a null setlinfo_2101 or
                // setlinfo throws into the catch.
                DtoParam_CallFace prama = new DtoParam_CallFace()
                {
                    mdtrtarea_admvs = MdtrtareaAdmvs,
                    insuplc_admdvs = para.insuplc_admdvs,
                    infver = (ManagementGlobal.ShellContext?.Settings ?? new CommonGlobalSystemSetting()).CountryInfver,
                    opter_type = (ManagementGlobal.ShellContext?.Settings ?? new CommonGlobalSystemSetting()).CountryOpterType,
                    opter = (ManagementGlobal.ShellContext?.Settings ?? new CommonGlobalSystemSetting()).CountryOpter,
                    opter_name = (ManagementGlobal.ShellContext?.Settings ?? new CommonGlobalSystemSetting()).CountryOpterName,
                    fixmedins_code = MedicalInstitutionID,
                    fixmedins_name = MedicalInstitutionName,
                    dise_codg = para.dise_codg,
                    dise_name = para.dise_name,
                    acct_used_flag = "1",
                    invono = "",
                    id = para.setlinfo_2101.certno,
                    psn = para.setlinfo_2101.psn_no,
                    name = para.setlinfo_2101.psn_name,
                    deal_no= para.setlinfo_2101.mdtrt_id,
                    mdtrt_cert_type = para.setlinfo_2101.mdtrt_cert_type,
                    begntime = para.setlinfo_2101.setl_time,
                    medfee_sumamt = para.setlinfo.medfee_sumamt ?? "0.0",
                    insutype = para.setlinfo_2101.insutype,
                    med_type = para.setlinfo_2101.med_type,
                    fulamt_ownpay_amt = para.setlinfo_2101.fulamt_ownpay_amt ?? "0.0", 
                    overlmt_selfpay = para.setlinfo_2101.overlmt_selfpay ?? "0.0",
                    preselfpay_amt = para.setlinfo_2101.preselfpay_amt ?? "0.0",  
                    inscp_scp_amt = para.setlinfo_2101.inscp_scp_amt ?? "0.0",
                    exp_content = "" 
                };
                inData.Append(JsonConvert.SerializeObject(prama));
                ErrorHandler.YBLog("HeiLongJiangSiChannel FaceHisFunCall ", inData.ToString());
                // The int result is ignored and success is judged from the reply JSON only: a
                // missing code counts as success, and any code other than "0" fails with msg.
                var result = zjHisFunCall(inData, outData);
                data = outData.ToString();
                ErrorHandler.YBLog("HeiLongJiangSiChannel FaceHisFunCall ","", data);
                var receiveObject = JObject.Parse(data);
                if (receiveObject["code"] != null && receiveObject["code"].ToString() != "0")
                {
                    para.Error = "人脸验证失败！" + receiveObject["msg"].ToString();
                    return false;
                }
                return true;
            }
            catch (System.Exception ex)
            {
                ErrorHandler.LogError("HeiLongJiangSiChannel 人脸验证失败！", data, ex, false);
                para.Error = "人脸验证失败！\r\n" + data;
                return false;
            }
        }

        // <summary>
        // 药师考勤
        // </summary>
        public override string FaceHisCallAtten(ref SiInterfaceParameter para)
        {
            // The raw reply is returned on every path, so callers must read para.Error to know
            // whether attendance failed.
            var data = "";
            try
            {
                int inDataSize = 10240;
                int outDataSize = 10240;
                var inData = new StringBuilder(inDataSize);
                var outData = new StringBuilder(outDataSize);

                // The request carries the pharmacist's ID number and name from para, plus the
                // institution code and name.
                DtoParam_CallAtten prama = new DtoParam_CallAtten()
                {
                    ID = para.certno,
                    name = para.Name,
                    fixmedins_code = MedicalInstitutionID,
                    fixmedins_name = MedicalInstitutionName
                };
                inData.Append(JsonConvert.SerializeObject(prama));
                ErrorHandler.YBLog("HeiLongJiangSiChannel FaceHisCallAtten ", inData.ToString());
                HisCallAtten(inData, outData);
                data = outData.ToString();
                ErrorHandler.YBLog("HeiLongJiangSiChannel FaceHisCallAtten ", "", data);
                var receiveObject = JObject.Parse(data);
                // A code other than "0" sets para.Error from msg; a missing code counts as
                // success.
                if (receiveObject == null || (receiveObject["code"] != null && receiveObject["code"].ToString() != "0"))
                {
                    para.Error = "药师考勤失败！" + receiveObject["msg"].ToString();
                    return data;
                }
                return data;
            }
            catch (System.Exception ex)
            {
                ErrorHandler.LogError("HeiLongJiangSiChannel 药师考勤失败！" + ex.Message, data, ex, false);
                para.Error = "药师考勤失败！\r\n" + data;
                return data;
            }
        }

        /// <summary>
        /// 把 HTTP/网络类异常整理成人话化的提示，便于排查：
        /// - 超时 → "医保接口请求超时（2分钟），请检查网关可达性"
        /// - 连接被拒绝 / DNS 解析失败 → "无法连接医保网关 <url>"
        /// - SSL / TLS 握手失败 → "医保网关 SSL/TLS 握手失败"
        /// - 其余 → 直接用 ex.Message
        /// </summary>
        private static string BuildHttpErrorMessage(Exception ex, string url)
        {
            // The checks run in order and the first match wins; e.g. a message containing both
            // "timeout" and "refused" is reported as a timeout.
            if (ex == null) return "未知异常";

            string msg = ex.Message ?? "";
            string typeName = ex.GetType().Name;
            string safeUrl = string.IsNullOrWhiteSpace(url) ? "(未配置)" : url;

            // 超时（RestSharp 抛 TimeoutException，或包在内层 WebException 里）
            if (ex is TimeoutException
                || ex is System.Threading.Tasks.TaskCanceledException
                || msg.ToLowerInvariant().Contains("timeout")
                || msg.Contains("超时"))
            {
                // The two-minute wording matches the 120000 ms timeout set in Post,
                // PostPrescription and PostDown.
                return $"医保接口请求超时（2分钟），请检查医保网关 {safeUrl} 是否可达";
            }

            // Only the outer exception's type is tested here. A SocketException wrapped inside
            // another exception falls through to the message checks below.
            if (ex is System.Net.Sockets.SocketException sockEx)
            {
                return $"无法连接医保网关 {safeUrl}（{sockEx.SocketErrorCode}）：{sockEx.Message}";
            }

            // The text checks look for lower-cased English phrases as well as Chinese phrases, so
            // both English and Chinese system messages are recognised.
            var lower = msg.ToLowerInvariant();
            if (lower.Contains("no such host")
                || msg.Contains("不知道这样的主机")
                || lower.Contains("name resolution")
                || lower.Contains("could not be resolved"))
            {
                return $"医保网关地址解析失败：{safeUrl}，请检查地址是否正确";
            }

            if (lower.Contains("refused") || msg.Contains("拒绝"))
            {
                return $"医保网关拒绝连接：{safeUrl}，请确认医保服务是否启动";
            }

            if (lower.Contains("ssl") || lower.Contains("tls") || msg.Contains("证书"))
            {
                return $"医保网关 SSL/TLS 握手失败：{msg}";
            }

            // 空 URL / 格式错
            if (ex is ArgumentNullException || ex is ArgumentException
                || ex is UriFormatException
                || string.IsNullOrWhiteSpace(url))
            {
                // Reached only when no earlier check matched. A blank url ends here whatever the
                // exception type.
                return $"医保网关地址未配置或格式错误（请到\"医保设置\"填写）：{msg}";
            }

            // 兜底：把 type + 原始 message 都带上，至少用户能在弹框里看到明细
            return $"医保接口调用异常 [{typeName}]：{msg}";
        }

        #endregion
    }
}
