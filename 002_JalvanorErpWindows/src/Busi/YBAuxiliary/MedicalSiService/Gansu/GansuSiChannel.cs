/*
 * Connects the sales application to a medical-insurance service in three ways: signed HTTP posts
 * of a standard message envelope to BaseURL, native card-reader calls into SSCard.dll, and
 * electronic-voucher calls. The voucher calls go either through NationECCode.dll or as
 * SM4-encrypted JSON posted with RestSharp. Post and DownLoad build the same DtoParam envelope and
 * sign it, and differ only in how they consume the response; UpLoad calls Post and deserializes
 * the text it returns. The card and voucher readers write fields such as INumber and
 * insuplc_admdvs into the shared SiInterfaceParameter, and VerifyPIN and VerifyPass later read
 * INumber from it. Most failures are caught and reported through a false or null return plus
 * para.Error or an out error string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Security.Policy;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Jalvanor.Erp.CommonUtils.Logging;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Models.YiBao.SdkDto.OnlinePwd;
using Jalvanor.Erp.Utils;
using Jalvanor.Erp.Windows.Busi.WebApi.Requests;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Jalvanor.Erp.Windows.Busi.YBAuxiliary.MedicalSiService.Gansu
{
    /// <summary>
    /// Overrides the MedicalSiChannel operations. Settings such as BaseURL, AccessKey, SecreKey,
    /// QrCodeUrl, CardUrl and MdtrtareaAdmvs are read from inherited members, so they must be
    /// filled before any call that builds a URL or a request.
    /// </summary>
    public class GansuSiChannel : MedicalSiChannel
    {
        /// <summary>
        /// Static, so one successful InitCardBus covers every instance in the process. It is only
        /// set to true on a zero return from Init, and nothing here resets it, so after a failure
        /// the next call tries Init again.
        /// </summary>
        private static bool IsIinitCardBus = false;

        /// <summary>
        /// Each SSCard.dll entry point writes into caller-supplied StringBuilder buffers whose
        /// capacities are passed beside them, and the callers in this class treat a return of 0 as
        /// success and anything else as a reader error code.
        /// </summary>
        [DllImport("SSCard.dll", EntryPoint = "Init")]
        public static extern int Init(string url, string user);

        [DllImport("SSCard.dll", EntryPoint = "ReadCardBas")]
        public static extern int ReadCardBas(StringBuilder pOutBuff, int nOutBuffLen, StringBuilder pSignBuff, int nSignBuffLen);

        [DllImport("SSCard.dll", EntryPoint = "VerifyPIN")]
        private static extern int VerifyPINNative(StringBuilder pOutBuff, int nOutBuffLen);

        [DllImport("SSCard.dll", EntryPoint = "ChangePIN")]
        public static extern int ChangePINNative(StringBuilder pOutBuff, int nOutBuffLen);

        [DllImport("SSCard.dll", EntryPoint = "ReadSFZ")]
        public static extern int ReadSFZ(StringBuilder pOutBuff, int nOutBuffLen, StringBuilder pSignBuff, int nSignBuffLen);

        [DllImport("SSCard.dll", EntryPoint = "GetQRBase")]
        public static extern int GetQRBase(int nTimeout, StringBuilder pOutBuff, int nOutBuffLen, StringBuilder pSignBuff, int nSignBuffLen);

        [DllImport("SSCard.dll", EntryPoint = "VerifyYBPZPass")]
        public static extern int VerifyYBPZPass(string hospCode, string idcard, string admdvs, StringBuilder pOutBuff, int nOutBuffLen);

        [DllImport("SSCard.dll", EntryPoint = "ChangeYBPZPass")]
        public static extern int ChangeYBPZPass(string hospCode, string idcard, string name, string admdvs, StringBuilder pOutBuff, int nOutBuffLen);

        /// <summary>
        /// Takes the service URL, the request JSON and an output buffer; ReadQRCode and
        /// NotcPwdCheck size the input and output buffers at 10 * 1024 characters and parse
        /// whatever JSON is written to the output.
        /// </summary>
        [DllImport("NationECCode.dll", EntryPoint = "NationEcTrans")]
        public static extern int NationEcTransNative(StringBuilder strUrl, StringBuilder InData, StringBuilder OutData);

        /// <summary>
        /// Runs once, before the class is first used or any of its extern methods is first called,
        /// so both registrations always come before the first SSCard.dll or NationECCode.dll call
        /// made through this class.
        /// </summary>
        static GansuSiChannel()
        {
            Jalvanor.Erp.Windows.App.Medical.NativeDllSearchPath.Register("GansuYB");
            Jalvanor.Erp.Windows.App.Medical.CardReaderNativeEnv.RegisterGansu();
        }

        /// <summary>
        /// Builds the DtoParam envelope around input, signs it and posts it to BaseURL + infno. It
        /// returns the raw response text on success and null on any caught failure, so callers such
        /// as UpLoad must check for null before parsing.
        /// </summary>
        public override string Post(DtoParamInput input, string infno, string sign_no, string insuplc_admdvs, ref SiInterfaceParameter para)
        {
            string result = "";
            para.infno = infno;

            DtoParam dtoParam = new DtoParam();
            dtoParam.infno = infno;
            Random random = new Random();
            int randomNumber = random.Next(0, 999);
            // The message id is the institution id, the current second and a random number from 0
            // to 998 left-padded to four digits. For example, a draw of 42 adds "0042", so two
            // calls in the same second can only differ by that suffix.
            dtoParam.msgid = MedicalInstitutionID + DateTime.Now.ToString("yyyyMMddHHmmss") + randomNumber.ToString().PadLeft(4, '0');
            // An empty or whitespace insured-place code falls back to MdtrtareaAdmvs here;
            // DownLoad does not apply this fallback.
            dtoParam.insuplc_admdvs = string.IsNullOrWhiteSpace(insuplc_admdvs) ? MdtrtareaAdmvs : insuplc_admdvs;
            dtoParam.recer_sys_code = RecerSysCode;
            dtoParam.mdtrtarea_admvs = MdtrtareaAdmvs;
            dtoParam.dev_no = "";
            dtoParam.dev_safe_info = "";
            dtoParam.cainfo = "";
            dtoParam.signtype = "SM3";
            dtoParam.infver = Infver;
            // An unset OpterType is treated as "1". Only in that case is the operator taken from
            // the caller's para, with empty strings when para or its fields are null; any other
            // type uses the configured Opter and OpterName.
            dtoParam.opter_type = string.IsNullOrWhiteSpace(OpterType) ? "1" : OpterType;
            if (dtoParam.opter_type == "1")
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
            // A null sign_no is sent as an empty string.
            dtoParam.sign_no = sign_no == null ? "" : sign_no;
            dtoParam.input = input;

            Signer signer = new Signer();
            signer.Key = AccessKey;
            signer.Secret = SecreKey;
            // The interface number is appended directly to BaseURL, so BaseURL must already end
            // with whatever separator the service expects.
            string url = BaseURL + dtoParam.infno;
            HttpRequest httpRequest = new HttpRequest("POST", new Uri(url), null, null);
            httpRequest.headers.Add("x-stage", "RELEASE");
            httpRequest.headers.Add("Content-Type", "text/plain");
            httpRequest.headers.Add("x-hw-id", signer.Key);
            var jsonSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };
            // Null properties are left out of the JSON body rather than sent as null; the same
            // body string is logged, written to the request stream and, for the two logged
            // interfaces, referenced by msgid in the call log.
            httpRequest.body = JsonConvert.SerializeObject(dtoParam, jsonSettings);
            ErrorHandler.YBLog("Jalvanor.Erp.GansuYBface Post " + infno + " 入参", httpRequest.body, "");

            // Only for interface numbers 2102 and 2103 is a call-log row written before the
            // request is sent. Its failure is only logged as a warning, so logging problems never
            // block the insurance call.
            if (infno == "2102" || infno == "2103")
            {
                try
                {
                    YbcallLog log = new YbcallLog();
                    log.state = 1;
                    log.oinfno = infno;
                    log.omsgid = dtoParam.msgid;
                    // The drug info is read as DtoParam_2102_Main only when it has that type.
                    // Otherwise the person and price fields of the log row stay empty strings.
                    DtoParam_2102_Main main = input?.druginfo as DtoParam_2102_Main;
                    log.psn_no = main == null ? "" : main.psn_no;
                    log.psn_name = main == null ? "" : main.psn_name;
                    log.pric = main == null ? "" : main.medfee_sumamt.ToString();
                    log.time = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    log.insuplc_admdvs = dtoParam.insuplc_admdvs;
                    new InsertYbCallLogRequest().Execute(log);
                    // para.MSGID is set only when the log insert succeeds, which makes it
                    // available for matching this call to the logged row.
                    para.MSGID = log.omsgid;
                }
                catch (Exception logEx)
                {
                    AppLoggerFactory.Logger?.Warning("YbCallLog", $"写入医保调用日志失败 (infno={infno}): {logEx.Message}");
                }
            }

            // Signing happens outside the try block, so an exception from Sign, or from the Uri
            // built above, reaches the caller instead of being turned into para.Error.
            HttpWebRequest request = signer.Sign(httpRequest);
            try
            {
                StreamWriter streamWriter = new StreamWriter(request.GetRequestStream());
                streamWriter.Write(httpRequest.body);
                streamWriter.Flush();

                // The whole response body is read as text and returned unparsed; the success path
                // logs it through LogError with a placeholder exception and the last argument
                // false.
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                StreamReader sr = new StreamReader(response.GetResponseStream());
                var responseText = sr.ReadToEnd();
                ErrorHandler.LogError("Jalvanor.Erp.GansuYBface Post " + infno + " ", responseText, new Exception(), false);
                return responseText;
            }
            catch (WebException wex)
            {
                // A WebException carries a response when the server answered with an error status.
                // In that case the log text uses the numeric status and description, for example
                // "500 Internal Server Error"; otherwise the full exception text is logged.
                HttpWebResponse errorResponse = (HttpWebResponse)wex.Response;
                if (errorResponse != null)
                {
                    result = "调用医保接口失败！" + ((int)errorResponse.StatusCode).ToString() + " " + errorResponse.StatusDescription;
                    ErrorHandler.LogError("Jalvanor.Erp.GansuYBface Post " + infno + " ", result, wex, false);
                }
                else
                {
                    result = "调用医保接口失败！" + wex.ToString();
                    ErrorHandler.LogError("Jalvanor.Erp.GansuYBface Post " + infno + " ", result, wex, false);
                }

                // para.Error is only filled when it is still empty, so an earlier, more specific
                // error set by the caller is kept.
                if (para != null && string.IsNullOrWhiteSpace(para.Error))
                {
                    para.Error = BuildHttpErrorMessage(wex, url);
                }

                return null;
            }
            catch (Exception ex)
            {
                result = "调用医保接口失败！" + ex.ToString();
                ErrorHandler.LogError("Jalvanor.Erp.GansuYBface Post " + infno + " ", result, ex, false);
                if (para != null && string.IsNullOrWhiteSpace(para.Error))
                {
                    para.Error = BuildHttpErrorMessage(ex, url);
                }
                return null;
            }
        }

        /// <summary>
        /// Sends the same signed envelope as Post, then streams the response body to a zip file
        /// under the YBDLOAD folder next to the executable. The file path comes back through
        /// result, and the method returns true; on failure it returns false with result null.
        /// </summary>
        public override bool DownLoad(DtoParamInput input, string infno, string sign_no, string insuplc_admdvs, ref SiInterfaceParameter para, out string result)
        {
            string message = "";
            result = null;

            DtoParam dtoParam = new DtoParam();
            dtoParam.infno = infno;
            Random random = new Random();
            int randomNumber = random.Next(0, 999);
            dtoParam.msgid = MedicalInstitutionID + DateTime.Now.ToString("yyyyMMddHHmmss") + randomNumber.ToString().PadLeft(4, '0');
            // Unlike Post, the insured-place code is sent exactly as given, even when empty.
            dtoParam.insuplc_admdvs = insuplc_admdvs;
            dtoParam.recer_sys_code = RecerSysCode;
            dtoParam.mdtrtarea_admvs = MdtrtareaAdmvs;
            dtoParam.dev_no = "";
            dtoParam.dev_safe_info = "";
            dtoParam.cainfo = "";
            dtoParam.signtype = "SM3";
            dtoParam.infver = Infver;
            dtoParam.opter_type = string.IsNullOrWhiteSpace(OpterType) ? "1" : OpterType;
            if (dtoParam.opter_type == "1")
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
            dtoParam.sign_no = sign_no == null ? "" : sign_no;
            dtoParam.input = input;

            Signer signer = new Signer();
            signer.Key = AccessKey;
            signer.Secret = SecreKey;
            string url = BaseURL + dtoParam.infno;
            HttpRequest httpRequest = new HttpRequest("POST", new Uri(url), null, null);
            httpRequest.headers.Add("x-stage", "RELEASE");
            httpRequest.headers.Add("Content-Type", "text/plain");
            httpRequest.headers.Add("x-hw-id", signer.Key);
            var jsonSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };
            httpRequest.body = JsonConvert.SerializeObject(dtoParam, jsonSettings);

            HttpWebRequest request = signer.Sign(httpRequest);
            try
            {
                StreamWriter streamWriter = new StreamWriter(request.GetRequestStream());
                streamWriter.Write(httpRequest.body);
                streamWriter.Flush();

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                // The download folder is created on first use.
                string downloadDir = System.Windows.Forms.Application.StartupPath + "\\YBDLOAD\\";
                if (!Directory.Exists(downloadDir))
                {
                    Directory.CreateDirectory(downloadDir);
                }
                // The file name is the institution id plus the current time to the second, for
                // example <id>_20240101120000.zip.
                string filePath = Path.Combine(downloadDir, MedicalInstitutionID + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip");

                using (var responseStream = response.GetResponseStream())
                using (var fileStream = File.Create(filePath))
                {
                    var buffer = new byte[102400];
                    // Starting bytesRead at 1 makes the loop run at least once. Each pass copies
                    // at most 10240 bytes, and the loop ends after a read returns 0, whose
                    // zero-length write is harmless.
                    int bytesRead = 1;
                    while (bytesRead > 0)
                    {
                        bytesRead = responseStream.Read(buffer, 0, 10240);
                        fileStream.Write(buffer, 0, bytesRead);
                    }
                }
                // result is only set after both streams are closed by the using blocks, so the
                // file is complete when the caller sees the path.
                result = filePath;

                ErrorHandler.LogError("Jalvanor.Erp.GansuYBface DownLoad " + infno + " ", result, new Exception(), false);
                return true;
            }
            catch (WebException wex)
            {
                HttpWebResponse errorResponse = (HttpWebResponse)wex.Response;
                if (errorResponse != null)
                {
                    message = "调用医保接口失败！" + ((int)errorResponse.StatusCode).ToString() + " " + errorResponse.StatusDescription;
                    ErrorHandler.LogError("Jalvanor.Erp.GansuYBface DownLoad " + infno + " ", message, wex, false);
                }
                else
                {
                    message = "调用医保接口失败！" + wex.ToString();
                    ErrorHandler.LogError("Jalvanor.Erp.GansuYBface DownLoad " + infno + " ", message, wex, false);
                }

                if (para != null && string.IsNullOrWhiteSpace(para.Error))
                {
                    para.Error = BuildHttpErrorMessage(wex, url);
                }

                result = null;
                return false;
            }
            catch (Exception ex)
            {
                message = "调用医保接口失败！" + ex.ToString();
                ErrorHandler.LogError("Jalvanor.Erp.GansuYBface DownLoad " + infno + " ", message, ex, false);
                if (para != null && string.IsNullOrWhiteSpace(para.Error))
                {
                    para.Error = BuildHttpErrorMessage(ex, url);
                }
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Calls Post and deserializes its text as a DtoResult wrapping DtoResult_9101. It returns
        /// false with a null result when Post returned null or the JSON deserialized to null, and
        /// otherwise returns true with the output section.
        /// </summary>
        public override bool UpLoad(DtoParamInput input, string infno, string sign_no, string insuplc_admdvs, ref SiInterfaceParameter para, out DtoResult_9101 result)
        {
            // Any para.Error set by Post stays on para for the caller.
            string v = Post(input, infno, sign_no, insuplc_admdvs, ref para);

            result = new DtoResult_9101();

            // Deserialization exceptions are not caught here, so a non-JSON response body
            // propagates to the caller.
            DtoResult<DtoResult_9101> result9101 = v == null ? null : JsonConvert.DeserializeObject<DtoResult<DtoResult_9101>>(v);
            if (result9101 == null)
            {
                result = null;
                return false;
            }
            else
            {
                result = result9101.output;
            }

            if (v != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Calls the reader's Init with CardUrl and MdtrtareaAdmvs at most until it first succeeds.
        /// Later calls return true at once without touching the device.
        /// </summary>
        public override bool InitCardBus(ref SiInterfaceParameter para, out string info)
        {
            if (IsIinitCardBus)
            {
                info = "";
                return true;
            }

            try
            {
                string AccessServ = CardUrl;
                string operobj = MdtrtareaAdmvs;
                // Init returns an int, widened to long here; 0 means success.
                long LINT = Init(AccessServ, operobj);

                IsIinitCardBus = LINT == 0;

                info = "";
                return LINT == 0;
            }
            catch (Exception ex)
            {
                string message = "读卡器初始化失败！\r\n[错误信息]：" + ex.ToString();
                // para is written directly, so it must not be null when Init throws.
                para.Error = message;
                info = message;
                return false;
            }
        }

        /// <summary>
        /// Reads the social-security card through ReadCardBas and maps the '|'-separated output
        /// into ReadYBCardResult. The area code and certificate number are copied onto para for
        /// later insurance calls.
        /// </summary>
        public override bool ReadYBCard(ref SiInterfaceParameter para, out ReadYBCardResult info, out string error)
        {
            try
            {
                // Output and signature buffer capacities are passed to the DLL together with the
                // builders, so both numbers must match the StringBuilder sizes.
                int nOutBuffLen = 1024;
                int nSignBuffLen = 2048;

                StringBuilder pOutBuff = new StringBuilder(nOutBuffLen);
                StringBuilder pSignBuff = new StringBuilder(nSignBuffLen);
                long LINT = ReadCardBas(pOutBuff, nOutBuffLen, pSignBuff, nSignBuffLen);
                if (LINT != 0)
                {
                    error = "读取社保卡信息失败！\r\n读卡器返回值：" + LINT.ToString();
                    info = null;
                    return false;
                }

                string resultStr = pOutBuff.ToString();
                string[] arrInfo = resultStr.Split('|');
                // At least 11 fields are required, although only fields 0 to 4 are read. For
                // example "P0|P1|P2|P3|P4|..." gives area P0, certificate P1, card number P2, card
                // serial P3 and name P4.
                if (string.IsNullOrWhiteSpace(resultStr) || arrInfo == null || arrInfo.Length < 11)
                {
                    error = "读取社保卡信息失败！\r\n无效的卡片信息" + resultStr;
                    info = null;
                    return false;
                }

                info = new ReadYBCardResult();
                info.certno = arrInfo[1];
                info.cardno = arrInfo[2];
                info.psn_cert_type = "90";
                info.card_sn = arrInfo[3];
                info.psn_name = arrInfo[4];

                // Field 0 becomes para.insuplc_admdvs, which Post then sends as the insured place
                // instead of the MdtrtareaAdmvs fallback.
                para.insuplc_admdvs = arrInfo[0];
                para.INumber = info.certno;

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
        /// Reads an ID card through ReadSFZ and splits the output on '^'. At least 9 fields are
        /// required; field 0 fills both certno and cardno and field 1 the name, and para is not
        /// changed.
        /// </summary>
        public override bool ReadIDCard(ref SiInterfaceParameter para, out ReadIDCardResult info, out string error)
        {
            try
            {
                int nOutBuffLen = 4096;
                int nSignBuffLen = 4096;

                StringBuilder pOutBuff = new StringBuilder(nOutBuffLen);
                StringBuilder pSignBuff = new StringBuilder(nSignBuffLen);
                long LINT = ReadSFZ(pOutBuff, nOutBuffLen, pSignBuff, nSignBuffLen);
                if (LINT != 0)
                {
                    error = "读取身份证信息失败！\r\n读卡器返回值：" + LINT.ToString();
                    info = null;
                    return false;
                }

                string resultStr = pOutBuff.ToString();
                string[] arrInfo = resultStr.Split('^');
                if (string.IsNullOrWhiteSpace(resultStr) || arrInfo == null || arrInfo.Length < 9)
                {
                    // This message appends the reader return code, which is 0 at this point,
                    // rather than the text that was read.
                    error = "读取身份证信息失败！\r\n无效的卡片信息：" + LINT.ToString();
                    info = null;
                    return false;
                }

                info = new ReadIDCardResult();
                info.certno = arrInfo[0];
                info.cardno = arrInfo[0];
                info.psn_cert_type = "01";
                info.card_sn = "";
                info.psn_name = arrInfo[1];

                error = "";
                return true;
            }
            catch (Exception ex)
            {
                error = "读取身份证信息失败！\r\n" + ex.ToString();
                info = null;
                return false;
            }

        }

        /// <summary>
        /// Asks NationECCode.dll to decode an electronic voucher by sending an "ec.query" request
        /// for the current institution. It succeeds only when the returned JSON has a "code" of 0
        /// and a non-empty "data" object.
        /// </summary>
        public override bool ReadQRCode(ref SiInterfaceParameter para, out ReadQrCodeResult info, out string error)
        {
            string resultJson = "";
            NationEcTransParam nationEcTransParam = new NationEcTransParam();

            try
            {
                StringBuilder strUrl = new StringBuilder(QrCodeUrl);
                StringBuilder InData = new StringBuilder(10 * 1024);
                StringBuilder OutData = new StringBuilder(10 * 1024);

                NationEcTransParamDetail nationEcTransParamDetail = new NationEcTransParamDetail();
                nationEcTransParamDetail.businessType = "02121";
                nationEcTransParamDetail.deviceType = "";
                nationEcTransParamDetail.officeId = MedicalInstitutionID;
                nationEcTransParamDetail.officeName = MedicalInstitutionName;
                nationEcTransParamDetail.operatorId = "000000";
                nationEcTransParamDetail.operatorName = "管理员";
                nationEcTransParamDetail.orgId = MedicalInstitutionID;

                nationEcTransParam.data = nationEcTransParamDetail;
                nationEcTransParam.orgId = "";
                nationEcTransParam.transType = "ec.query";

                // The input JSON is built before the URL check, so an unconfigured QrCodeUrl still
                // returns the configuration error without any native call.
                InData.Append(JsonConvert.SerializeObject(nationEcTransParam));

                if (string.IsNullOrWhiteSpace(strUrl.ToString()))
                {
                    error = "电子凭证解码地址未配置。";
                    info = null;
                    return false;
                }

                int LINT = NationEcTransNative(strUrl, InData, OutData);
                resultJson = OutData.ToString();
                // Parsing the output, int.Parse on "code" and the reads of the fields inside
                // "data" can all throw on unexpected output; the catch below turns that into the
                // same failure message with the raw JSON.
                JObject json = JObject.Parse(resultJson);

                info = new ReadQrCodeResult();
                if (json["code"] != null && json["data"] != null && !string.IsNullOrWhiteSpace(json["data"].ToString()) && int.Parse(json["code"].ToString()) == 0)
                {
                    // idNo fills both cardno and certno, and insuOrg becomes the insured place.
                    info.cardno = json["data"]["idNo"].ToString();
                    info.ecToken = json["data"]["ecToken"].ToString();
                    info.psn_name = json["data"]["userName"].ToString();
                    info.certno = json["data"]["idNo"].ToString();
                    info.card_sn = "";
                    info.insuOrg = json["data"]["insuOrg"].ToString();
                    info.psn_cert_type = "01";

                    error = "";

                    // These para fields feed later calls: INumber is read by VerifyPIN and
                    // VerifyPass, and insuplc_admdvs by Post.
                    para.INumber = info.certno;
                    para.NotcToken = info.ecToken;
                    para.insuplc_admdvs = info.insuOrg;

                    return true;
                }

                ErrorHandler.LogError("Jalvanor.Erp.GansuYBface 获取电子凭证失败！", resultJson, new Exception(), false);

                para.Error = "读取电子凭证失败！\r\n" + resultJson;
                error = "读取电子凭证失败！\r\n" + resultJson;
                info = null;
                return false;
            }
            catch (Exception exception)
            {
                ErrorHandler.LogError("Jalvanor.Erp.GansuYBface 获取电子凭证失败！", resultJson, exception, false);

                para.Error = "读取电子凭证失败！\r\n" + resultJson;
                error = "读取电子凭证失败！\r\n" + resultJson;
                info = null;
                return false;
            }
        }

        /// <summary>
        /// Makes no native call. It always returns true with a null info and an empty error.
        /// </summary>
        public override bool NationEcTrans(ref SiInterfaceParameter para, out ReadQrCodeResult info, out string error)
        {
            info = null;
            error = "";
            return true;
        }

        /// <summary>
        /// Sends a "cn.nhsa.ec.pwd" request through NationECCode.dll using the person and voucher
        /// fields already on para. It returns true only when the top-level "pwdFlag" of the reply
        /// is the string "1".
        /// </summary>
        public override bool NotcPwdCheck(ref SiInterfaceParameter para, out NationEcTransPwdCheckResult info, out string error)
        {
            string resultJson = "";
            try
            {
                StringBuilder strUrl = new StringBuilder(QrCodeUrl);
                StringBuilder InData = new StringBuilder(10 * 1024);
                StringBuilder OutData = new StringBuilder(10 * 1024);

                NationEcTransParam nationEcTransParam = new NationEcTransParam();
                NationEcTransParamPwdCheck nationEcTransParamPwdCheck = new NationEcTransParamPwdCheck();
                nationEcTransParamPwdCheck.orgId = MedicalInstitutionID;
                // The voucher token is taken from para.mdtrt_cert_no, and the id fields from
                // para.certno, psn_cert_type and Name, so these must be filled before this call.
                nationEcTransParamPwdCheck.idNo = para.certno;
                nationEcTransParamPwdCheck.idType = para.psn_cert_type;
                nationEcTransParamPwdCheck.userName = para.Name;
                nationEcTransParamPwdCheck.businessType = "02122";
                nationEcTransParamPwdCheck.ecToken = para.mdtrt_cert_no;
                nationEcTransParamPwdCheck.operatorId = MedicalInstitutionID;
                nationEcTransParamPwdCheck.operatorName = MedicalInstitutionName;
                nationEcTransParamPwdCheck.officeId = "000000";
                nationEcTransParamPwdCheck.officeName = "管理员";
                nationEcTransParamPwdCheck.mdtrtCertType = para.mdtrt_cert_type;
                nationEcTransParamPwdCheck.extData = "";

                nationEcTransParam.data = nationEcTransParamPwdCheck;
                nationEcTransParam.orgId = MedicalInstitutionID;
                nationEcTransParam.transType = "cn.nhsa.ec.pwd";

                InData.Append(JsonConvert.SerializeObject(nationEcTransParam));

                NationEcTransNative(strUrl, InData, OutData);
                resultJson = OutData.ToString();

                JObject json = JObject.Parse(resultJson);

                info = new NationEcTransPwdCheckResult();
                if (json["pwdFlag"] != null && json["pwdFlag"].ToString() == "1")
                {
                    info.pwdFlag = json["pwdFlag"].ToString();
                    // ecToken and extra default to empty strings when the reply lacks them.
                    info.ecToken = json["ecToken"] == null ? "" : json["ecToken"].ToString();
                    info.extra = json["extra"] == null ? "" : json["extra"].ToString();

                    error = "";

                    return true;
                }

                // Any reply other than pwdFlag "1", including a well-formed refusal, is logged and
                // reported with the raw JSON attached.
                ErrorHandler.LogError("Jalvanor.Erp.GansuYBface 医保电子凭证密码核验失败01！", resultJson, new Exception(), false);

                para.Error = "医保电子凭证线下密码核验失败！\r\n" + resultJson;
                error = "医保电子凭证线下密码核验失败！\r\n" + resultJson;
                info = null;
                return false;
            }
            catch (Exception exception)
            {
                ErrorHandler.LogError("Jalvanor.Erp.GansuYBface 医保电子凭证密码核验失败02！", resultJson, exception, false);

                para.Error = "医保电子凭证线下密码核验失败！\r\n" + resultJson;
                error = "医保电子凭证线下密码核验失败！\r\n" + resultJson;
                info = null;
                return false;
            }
        }

        /// <summary>
        /// Encrypts input with SM4 in ECB mode using CountryNotcAppSecret, posts it in an envelope
        /// to QrCodeUrl + "cfc/api/" + infno, and decrypts the reply's encData when code is 0. It
        /// returns null and sets para.Error only for failures inside the try block.
        /// </summary>
        public override string NotcOnlinePost(object input, string infno, ref SiInterfaceParameter para)
        {
            string result = "";

            var jsonSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            // Null properties are dropped before encryption, so the encrypted text never carries
            // null members.
            string dataJson = JsonConvert.SerializeObject(input, jsonSettings);


            var sm4Crypto = new Sm4Crypto();
            sm4Crypto.Key = CountryNotcAppSecret;
            sm4Crypto.Data = dataJson;
            ErrorHandler.YBLog(infno + "加密前", dataJson, "");

            string encData = Sm4Crypto.EncryptECB(sm4Crypto);
            ErrorHandler.YBLog(infno + "加密后",encData, "");

            NotcOnlinePwdCheckDtoParam notcOnlinePwdCheckDtoParam = new NotcOnlinePwdCheckDtoParam();
            notcOnlinePwdCheckDtoParam.orgId = CountryNotcOrgId;
            notcOnlinePwdCheckDtoParam.encData = encData;
            notcOnlinePwdCheckDtoParam.version = CountryNotcVersion;
            // A millisecond Unix timestamp from GetTicks13.
            notcOnlinePwdCheckDtoParam.timestamp = GetTicks13();
            // reqtType is the org id, "&", the first two characters of MdtrtareaAdmvs and "0000".
            // For example, "AB1234" gives "<orgId>&AB0000", while a one-character value "A" gives
            // "A0000".
            notcOnlinePwdCheckDtoParam.reqtType = CountryNotcOrgId + "&" + (MdtrtareaAdmvs.Length >= 2 ? MdtrtareaAdmvs.Substring(0, 2) : MdtrtareaAdmvs) + "0000";

            string url = QrCodeUrl + "cfc/api/" + infno;
            string json = JsonConvert.SerializeObject(notcOnlinePwdCheckDtoParam, jsonSettings);

            ErrorHandler.YBLog(url, json.ToString(), "");
            try
            {
                RestClient restClient = new RestClient();
                RestRequest request = new RestRequest(url, Method.Post);
                // The request waits at most 120000 ms, that is two minutes.
                request.Timeout = TimeSpan.FromMilliseconds(120000);
                request.AddParameter("application/json", json, ParameterType.RequestBody);
                RestResponse response = restClient.Execute(request);
                // Any non-completed transport status is turned into an exception so it reaches the
                // catch block and para.Error.
                if (response.ResponseStatus != ResponseStatus.Completed)
                    throw response.ErrorException ?? new WebException(response.ErrorMessage ?? response.ResponseStatus.ToString());
                string responseResult = response.Content;
                if (!string.IsNullOrWhiteSpace(responseResult))
                {
                    ErrorHandler.YBLog(infno + "解密前", "", responseResult);
                    NotcOnlinePwdCheckDtoResult model = JsonConvert.DeserializeObject<NotcOnlinePwdCheckDtoResult>(responseResult);

                    // Only a code of 0 triggers decryption; any other code, or an empty body, is
                    // returned as received without decryption.
                    if (model.code == 0)
                    {
                        string EncData = model.data.encData;
                        // The same Sm4Crypto object is reused, so its Key is unchanged and only
                        // Data is swapped from the request plaintext to the encrypted reply.
                        sm4Crypto.Data = EncData;
                        string data = Sm4Crypto.DecryptECB(sm4Crypto);

                        // The decrypted plaintext replaces encData and the whole model is
                        // reserialized. Callers therefore receive the outer envelope with
                        // plaintext in place of encData, not the raw reply.
                        model.data.encData = data;
                        string s = JsonConvert.SerializeObject(model);
                        ErrorHandler.YBLog(infno + "解密后", "", s);
                        return s;

                    }
                    else
                    {
                        return responseResult;
                    }
                }
                else
                {
                    return responseResult;
                }


            }
            catch (Exception exception)
            {
                result = "调用电子凭证线上密码核验接口失败！" + exception.ToString();

                // Unlike Post, para.Error is overwritten here even when it already holds a
                // message.
                para.Error = result;

                ErrorHandler.LogError("NotcOnlinePost Exception" + infno + " ", result, exception, false);

                return null;
            }
        }


        /// <summary>
        /// Checks the voucher password with VerifyYBPZPass for para.INumber, so a card or voucher
        /// read that sets INumber must come first. It returns false with the reader code and output
        /// text in para.Error when the call returns non-zero.
        /// </summary>
        public override bool VerifyPIN(ref SiInterfaceParameter para, out string info)
        {
            string resultStr = "";
            try
            {
                int nOutBuffLen = 1024;

                StringBuilder pOutBuff = new StringBuilder(nOutBuffLen);
                int LINT = VerifyYBPZPass(MedicalInstitutionID, para.INumber, MdtrtareaAdmvs, pOutBuff, nOutBuffLen);
                // The thread is blocked for 2500 ms after the native call returns and before the
                // output buffer is read; VerifyPass makes the same call without this wait.
                System.Threading.Thread.Sleep(1000 * 2 + 500);

                resultStr = pOutBuff.ToString();
                if (LINT != 0)
                {
                    para.Error = "读卡器验证密码失败！\r\n读卡器返回信息：" + LINT.ToString() + "。描述：" + resultStr;
                    info = "";
                    return false;
                }

                info = "";
                return true;
            }
            catch (Exception ex)
            {
                para.Error = "读卡器验证密码失败！\r\n[错误信息]：" + ex.ToString();
                info = "";
                return false;
            }
        }

        /// <summary>
        /// Reads the social-security card first to get the certificate number from field 1 and the
        /// name from field 4, then calls ChangeYBPZPass with them, the institution id and
        /// MdtrtareaAdmvs. Every failure message goes to both info and para.Error.
        /// </summary>
        public override bool ChangePIN(ref SiInterfaceParameter para, out string info)
        {
            try
            {
                int nOutBuffLen = 1024;
                int nSignBuffLen = 2048;

                StringBuilder pOutBuff = new StringBuilder(nOutBuffLen);
                StringBuilder pSignBuff = new StringBuilder(nSignBuffLen);
                long LINT = ReadCardBas(pOutBuff, nOutBuffLen, pSignBuff, nSignBuffLen);
                if (LINT != 0)
                {
                    string message = "读取社保卡信息失败！\r\n读卡器返回值：" + LINT.ToString();
                    para.Error = message;
                    info = message;
                    return false;
                }

                string result = pOutBuff.ToString();
                string[] arrInfo = result.Split('|');
                // The same 11-field minimum as ReadYBCard applies before any field is used.
                if (string.IsNullOrWhiteSpace(result) || arrInfo == null || arrInfo.Length < 11)
                {
                    string message = "读取社保卡信息失败！\r\n无效的卡片信息" + result;
                    para.Error = message;
                    info = message;
                    return false;
                }

                string psn_cert_no = arrInfo[1];
                string psn_name = arrInfo[4];

                string hospCode = MedicalInstitutionID;
                string admdvs = MdtrtareaAdmvs;
                int nOutBuffLenZPass = 1024;
                StringBuilder pOutBuffZPass = new StringBuilder(nOutBuffLenZPass);
                LINT = ChangeYBPZPass(hospCode, psn_cert_no, psn_name, admdvs, pOutBuffZPass, nOutBuffLenZPass);
                if (LINT != 0)
                {
                    // The reader's output text is appended after the code so the error shows both.
                    string message = "修改密码失败！\r\n读卡器返回值：" + LINT.ToString() + "," + pOutBuffZPass.ToString();
                    info = message;
                    para.Error = message;
                    return false;
                }

                info = "";
                return true;
            }
            catch (Exception ex)
            {
                string message = "修改密码失败！\r\n[错误信息]：" + ex.ToString();
                para.Error = message;
                info = message;
                return false;
            }

        }

        /// <summary>
        /// Same password check as VerifyPIN, without the wait after the native call and without
        /// catching anything before para.Error is set on a non-zero return.
        /// </summary>
        public override bool VerifyPass(ref SiInterfaceParameter para, out string info)
        {
            string resultStr = "";
            try
            {
                int nOutBuffLen = 1024;

                StringBuilder pOutBuff = new StringBuilder(nOutBuffLen);
                long LINT = VerifyYBPZPass(MedicalInstitutionID, para.INumber, MdtrtareaAdmvs, pOutBuff, nOutBuffLen);

                resultStr = pOutBuff.ToString();
                if (LINT != 0)
                {
                    para.Error = "读卡器验证密码失败！\r\n读卡器返回信息：" + LINT.ToString() + "。描述：" + resultStr;
                    info = "";
                    return false;
                }

                info = "";
                return true;
            }
            catch (Exception ex)
            {
                para.Error = "读卡器验证密码失败！\r\n[错误信息]：" + ex.ToString();
                info = "";
                return false;
            }
        }

        /// <summary>
        /// Same flow as ChangePIN, but the identity comes from an ID card read through ReadSFZ:
        /// field 0 is the certificate number and field 1 the name, with at least 9 '^'-separated
        /// fields required.
        /// </summary>
        public override bool ChangePass(ref SiInterfaceParameter para, out string info)
        {
            try
            {
                int nOutBuffLen = 4096;
                int nSignBuffLen = 4096;

                StringBuilder pOutBuff = new StringBuilder(nOutBuffLen);
                StringBuilder pSignBuff = new StringBuilder(nSignBuffLen);
                long LINT = ReadSFZ(pOutBuff, nOutBuffLen, pSignBuff, nSignBuffLen);
                if (LINT != 0)
                {
                    string message = "读取身份证信息失败！\r\n读卡器返回值：" + LINT.ToString();
                    info = message;
                    para.Error = message;
                    return false;
                }

                string result = pOutBuff.ToString();
                string[] arrInfo = result.Split('^');
                if (string.IsNullOrWhiteSpace(result) || arrInfo == null || arrInfo.Length < 9)
                {
                    string message = "读取社保卡信息失败！\r\n无效的卡片信息" + result;
                    info = message;
                    para.Error = message;
                    return false;
                }

                string psn_cert_no = arrInfo[0];
                string psn_name = arrInfo[1];

                string hospCode = MedicalInstitutionID;
                string admdvs = MdtrtareaAdmvs;
                int nOutBuffLenZPass = 1024;
                StringBuilder pOutBuffZPass = new StringBuilder(nOutBuffLenZPass);
                LINT = ChangeYBPZPass(hospCode, psn_cert_no, psn_name, admdvs, pOutBuffZPass, nOutBuffLenZPass);
                if (LINT != 0)
                {
                    string message = "修改密码失败！\r\n读卡器返回值：" + LINT.ToString() + "," + pOutBuffZPass.ToString();
                    info = message;
                    para.Error = message;
                    return false;
                }

                info = "";
                return true;
            }
            catch (Exception ex)
            {
                string message = "修改密码失败！\r\n[错误信息]：" + ex.ToString();
                info = message;
                para.Error = message;
                return false;
            }
        }

        /// <summary>
        /// Fills the receipt template from the settlement data on para and shows it through
        /// FastReport. Any failure, including a missing template, is only logged, and nothing is
        /// returned to the caller.
        /// </summary>
        public override void Print(ref SiInterfaceParameter para)
        {
            try
            {
                // A receipt printer set to the "none" value turns printing off entirely.
                if (GlobalSale.GetInstance().PrintName_YB == "无")
                {
                    return;
                }

                FastReport.Report report = new FastReport.Report();
                // The template is loaded from Resources\ReportTemplates under the executable's
                // folder.
                string path = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "Resources", "ReportTemplates", "医保小票.frx");
                report.Load(path);

                //指定用来显示报表的打印机。
                report.PrintSettings.Printer = GlobalSale.GetInstance().PrintName_YB;
                //指定要打印的页码范围。
                report.PrintSettings.PageNumbers = "1";
                //是否显示打印机设置对话框。
                report.PrintSettings.ShowDialog = false;

                List<setlinfo_2102> setlinfo_2102s = new List<setlinfo_2102>();
                if (para.setlinfo != null)
                {
                    // The code fields of para.setlinfo are overwritten in place with their
                    // dictionary labels. A later RePrint on the same para therefore passes the
                    // already converted labels through GetYbDictionaryLabel again.
                    para.setlinfo.psn_type = GetYbDictionaryLabel("psn_type", para.setlinfo.psn_type);
                    para.setlinfo.clr_type = GetYbDictionaryLabel("clr_type", para.setlinfo.clr_type);
                    para.setlinfo.gend = GetYbDictionaryLabel("gend", para.setlinfo.gend);
                    para.setlinfo.clr_way = GetYbDictionaryLabel("clr_way", para.setlinfo.clr_way);
                }
                // Each single object is wrapped in a one-item list because RegisterData registers
                // enumerable data sources. A null setlinfo, print_entinfo or insuinfo is still
                // added as a single null item.
                setlinfo_2102s.Add(para.setlinfo);
                List<print_entinfo> det_print_entinfos = new List<print_entinfo>();
                det_print_entinfos.Add(para.print_entinfo);
                List<insuinfo> insuinfos = new List<insuinfo>();
                insuinfos.Add(para.insuinfo);

                //注册数据集
                report.RegisterData(setlinfo_2102s, "结算信息");
                // setldetail and detlcutinfo are registered as they are on para, without wrapping.
                report.RegisterData(para.setldetail, "结算基金分项信息");
                report.RegisterData(para.detlcutinfo, "明细分割信息");
                report.RegisterData(det_print_entinfos, "定点信息");
                report.RegisterData(insuinfos, "参保信息");


                //同PrintPreview方式
                report.Show();
            }
            catch (Exception exception)
            {
                string result = "医保小票打印失败！" + exception.ToString();

                ErrorHandler.LogError("GansuSiChannel Print ", result, exception, false);
            }
        }

        /// <summary>
        /// Prints again through the same path as Print.
        /// </summary>
        public override void RePrint(ref SiInterfaceParameter para)
        {
            this.Print(ref para);
        }

        private static string GetTicks13()
        {
            //取时间戳方法：
            System.DateTime time = System.TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1, 0, 0, 0, 0));
            // DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds. The epoch was
            // converted to local time above, so both values are local and the difference equals
            // milliseconds since 1970-01-01 UTC, except around a daylight-saving change.
            long t = (System.DateTime.Now.Ticks - time.Ticks) / 10000;   //除10000调整为13位
            return t.ToString();
        }

        /// <summary>
        /// 把 HTTP 调医保的各种底层异常统一归类成可读的说明，写入 para.Error。
        /// </summary>
        private static string BuildHttpErrorMessage(Exception ex, string url)
        {
            // Checks are tried in order and the first match wins. For example, a SocketException
            // whose message mentions "refused" gets the socket message, not the refused one.
            if (ex == null) return "未知异常";

            var msg = ex.Message ?? "";
            var typeName = ex.GetType().Name;
            var safeUrl = string.IsNullOrWhiteSpace(url) ? "(未配置)" : url;
            // Lower-casing lets the English checks match regardless of case, while the Chinese
            // checks use the original message.
            var lower = msg.ToLowerInvariant();

            // Timeouts are detected by type or by message text and still include the placeholder
            // text when the url is empty.
            if (ex is TimeoutException || ex is TaskCanceledException ||
                lower.Contains("timeout") || msg.Contains("超时"))
            {
                return "医保接口请求超时（2分钟），请检查医保网关 " + safeUrl + " 是否可达";
            }
            if (ex is System.Net.Sockets.SocketException sockEx)
            {
                return "无法连接医保网关 " + safeUrl + "（" + sockEx.SocketErrorCode.ToString() + "）：" + sockEx.Message;
            }
            if (lower.Contains("no such host") || msg.Contains("不知道这样的主机") ||
                lower.Contains("name resolution") || lower.Contains("could not be resolved"))
            {
                return "医保网关地址解析失败：" + safeUrl + "，请检查地址是否正确";
            }
            if (lower.Contains("refused") || msg.Contains("拒绝"))
            {
                return "医保网关拒绝连接：" + safeUrl + "，请确认医保服务是否启动";
            }
            if (lower.Contains("ssl") || lower.Contains("tls") || msg.Contains("证书"))
            {
                return "医保网关 SSL/TLS 握手失败：" + msg;
            }
            // The empty-url and argument-error check comes after the network checks, so it only
            // applies when none of the message patterns above matched.
            if (ex is ArgumentNullException || ex is ArgumentException || ex is UriFormatException ||
                string.IsNullOrWhiteSpace(url))
            {
                return "医保网关地址未配置或格式错误（请到\"医保设置\"填写）：" + msg;
            }

            // Anything unmatched is reported with the exception type name, for example
            // "[InvalidOperationException]", followed by its message.
            return "医保接口调用异常 [" + typeName + "]：" + msg;
        }
    }
}
