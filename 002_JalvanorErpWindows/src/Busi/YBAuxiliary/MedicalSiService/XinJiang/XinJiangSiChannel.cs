/*
 * Connects the point-of-sale program to a medical insurance gateway over HTTP and to local
 * card-reader and electronic-voucher native libraries, as a MedicalSiChannel subclass. Post and
 * PostDown wrap each business input in a shared JSON envelope holding the message ID, region
 * codes, operator, institution and SM3 sign type, and send it to BaseURL plus a path chosen by
 * GetPath. DownLoad saves PostDown's bytes as a zip file, and UpLoad parses Post's JSON reply. The
 * card-reading methods call the native reader, fill result objects from a '|'-separated string,
 * and keep the reader's security string in the static DevSafeInfo. Every later Post sends that
 * string until an infno 9001 request clears it. Failures come back through return values, out
 * strings and para.Error, and BuildHttpErrorMessage turns exceptions into text for operators.
 */
using Jalvanor.Erp.CommonUtils.Logging;
using Jalvanor.Erp.Medical;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Utils;
using Jalvanor.Erp.Windows.App.Medical;
using Jalvanor.Erp.Windows.Busi.WebApi.Requests;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Jalvanor.Erp.Windows.Busi.YBAuxiliary.MedicalSiService.XinJiang
{
    public  class XinJiangSiChannel : MedicalSiChannel
    {

        /// <summary>
        /// Security string from the last successful ReadCardBas call in ReadYBCard or ReadIDCard.
        /// Being static, it is shared by every instance of this channel and every thread. Post
        /// copies it into dev_safe_info and clears it before building an infno 9001 request, while
        /// PostDown sends an empty value instead.
        /// </summary>
        private static string DevSafeInfo = "";
        /// <summary>
        /// Card-reader entry points; each fills caller-allocated StringBuilder buffers and returns
        /// 0 on success, which is what the callers below test. The capacity the caller gives each
        /// StringBuilder is the room the native side gets to write into.
        /// </summary>
        [DllImport("HeaSecReadInfo.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "Init")]
        private static extern int Init(
    StringBuilder pInitInfo,
    StringBuilder pErrMsg);
        [DllImport("HeaSecReadInfo.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "ReadCardBas")]
        private static extern int ReadCardBas(
        StringBuilder pCardInfo,
        StringBuilder pBusiCardInfo
        );
        [DllImport("HeaSecReadInfo.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "VerifyPIN")]
        private static extern int VerifyPINNative(StringBuilder pOutBuff);

        [DllImport("HeaSecReadInfo.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "ChangePIN")]
        private static extern int ChangePINNative(StringBuilder pOutBuff);

        /// <summary>
        /// Electronic-voucher call: strUrl is the decode address, InData carries the request JSON
        /// and OutData receives the reply JSON. The returned pointer is an ANSI string that
        /// ReadQRCode compares with "0000".
        /// </summary>
        [DllImport("NationECCode.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "NationEcTrans")]
        private static extern IntPtr NationEcTransNative(StringBuilder strUrl, StringBuilder InData, StringBuilder OutData);
        /// <summary>
        /// Runs once, before the first instance or static member of this class is used, so both
        /// registrations happen before any DllImport method above is first called and its library
        /// is loaded.
        /// </summary>
        static XinJiangSiChannel()
        {
            NativeDllSearchPath.Register("XinJiangYB");
            Jalvanor.Erp.Windows.App.Medical.CardReaderNativeEnv.RegisterXinJiang();
        }

        /// <summary>
        /// Sends one business request synchronously and returns the raw response body, or null when
        /// the request throws or never completes. A completed response is returned whatever its
        /// HTTP status code, so callers must parse the body to learn whether the gateway accepted
        /// it.
        /// </summary>
        public override string Post(DtoParamInput input, string infno, string sign_no,string insuplc_admdvs, ref SiInterfaceParameter para)
        {
            var returnValue = string.Empty;
            // Recorded on the caller's object before anything can fail, so it is set even when
            // null is returned.
            para.infno = infno;
            // For infno 9001 the stored card security string is dropped, so this request and later
            // ones send an empty dev_safe_info until a card is read again.
            if (infno == "9001")
            {
                DevSafeInfo = "";
            }

            DtoParam param = new DtoParam();
            param.infno = infno;
            // Random.Next(0, 999) yields 0 to 998, and the padding makes it four characters, e.g.
            // 7 becomes "0007" and 123 becomes "0123". The message ID is therefore the institution
            // code, a 14-digit timestamp and these four characters.
            int randomNum = new Random().Next(0, 999);
            string tsq = randomNum.ToString().PadLeft(4, '0');
            param.msgid = MedicalInstitutionID + DateTime.Now.ToString("yyyyMMddHHmmss") + tsq; //消息ID:长度30，定点医药机构编号（10）+yyyyMMddHHmmss+3位顺序数字
            param.mdtrtarea_admvs = MdtrtareaAdmvs;
            // A null, empty or whitespace argument falls back to the treatment-area code, so both
            // region fields then carry the same value.
            param.insuplc_admdvs = string.IsNullOrWhiteSpace(insuplc_admdvs) ? MdtrtareaAdmvs : insuplc_admdvs; // 医保区划，医保人员自身所在地；新疆医保没有单独传参，其他地区是有这个参数的
            param.recer_sys_code = RecerSysCode;
            param.dev_no = ""; //SI-IFX1003--天保留字段，兼容第三方系统。
            param.dev_safe_info = DevSafeInfo; //SI-IFX1003--天保留字段，兼容第三方系统。
            param.cainfo = ""; //SI-IFX1003--天保留字段，兼容第三方系统。
            param.signtype = "SM3";
            param.infver = Infver;
            // A null, empty or whitespace OpterType is sent as "1".
            param.opter_type = string.IsNullOrWhiteSpace(OpterType) ? "1" : OpterType; // 业务流程里含有医保操作支持人脸的，必传人脸。1：自动获取，2：人脸，3：动态口令
            // The null-conditional reads leave opter and opter_name empty when para is null.
            param.opter = para?.OperatorId ?? string.Empty; //操作员ID
            param.opter_name = para?.OperatorName ?? string.Empty;
            param.inf_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            param.fixmedins_code = MedicalInstitutionID;
            param.fixmedins_name = MedicalInstitutionName;
            // Only null falls back to the shared SignNo; an empty sign_no is sent as empty.
            param.sign_no = sign_no ?? MedicalSiChannel.SignNo;
            param.input = input;

            // BaseURL and the path are joined by plain concatenation, so any separator between
            // them must already end BaseURL.
            string path = GetPath(infno);
            string url = BaseURL + path;

            // Null properties are left out of the JSON instead of being written as null, which
            // also drops input fields the caller left unset.
            var jSetting = new JsonSerializerSettings
            {
                // null字段过滤掉
                NullValueHandling = NullValueHandling.Ignore
            };
            var jsonString = JsonConvert.SerializeObject(param, jSetting);
            ErrorHandler.YBLog(url, jsonString, "");
            try
            {
                var client = new RestClient();
                var request = new RestRequest(url, Method.Post);
                // 120000 ms is two minutes, the figure BuildHttpErrorMessage quotes in its timeout
                // text.
                request.Timeout = TimeSpan.FromMilliseconds(120000);//登录发送验证码需要较长时间
                // The JSON is sent as the raw request body with content type text/plain, not as
                // form fields.
                request.AddParameter("text/plain", jsonString, ParameterType.RequestBody);
                // For infno 2102 and 2103 a call-log row is stored before the request goes out, so
                // the row exists even if the gateway call then fails. para.MSGID receives the same
                // message ID as the row.
                if (infno == "2102" || infno == "2103")
                {
                    // 需入库
                    var log = new YbcallLog();
                    log.state = 1;
                    log.oinfno = infno;
                    log.omsgid = param.msgid;
                    // druginfo may arrive either as the typed DtoParam_2102_Main or as a JObject,
                    // and both become the typed form. Anything else leaves druginfo null, so the
                    // person number, name and amount are logged as empty strings.
                    var druginfo = input?.druginfo as DtoParam_2102_Main ?? (input?.druginfo as JObject)?.ToObject<DtoParam_2102_Main>();
                    log.psn_no = druginfo?.psn_no ?? "";
                    log.psn_name = druginfo?.psn_name ?? "";
                    log.pric = druginfo != null ? druginfo.medfee_sumamt.ToString() : "";
                    log.time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    log.insuplc_admdvs = param.insuplc_admdvs;

                    // A failure to store the log is only written as a warning and does not stop
                    // the insurance request itself.
                    try
                    {
                        new InsertYbCallLogRequest().Execute(log);
                    }
                    catch (Exception logEx)
                    {
                        AppLoggerFactory.Logger?.Warning("YbCallLog", $"写入医保调用日志失败 (infno={infno}, msgid={log?.omsgid}): {logEx.Message}");
                    }
                    para.MSGID = log.omsgid;
                }
                var response = client.Execute(request);
                // Only transport-level failures become exceptions here. When no ErrorException is
                // attached, the message falls back to ErrorMessage and then to the status name, so
                // the throw never carries a null exception.
                if (response.ResponseStatus != ResponseStatus.Completed)
                {
                    throw response.ErrorException ?? new Exception(response.ErrorMessage ?? response.ResponseStatus.ToString());
                }
                ErrorHandler.YBLog("", "", response.Content);
                // The framed URL, request and response text is written to the error log on success
                // as well, with an empty Exception.
                returnValue = "\r\n" + "=========================================================================" + "\r\n"
                  + "URL：" + url + "\r\n"
                  + "输入参数：" + jsonString + "\r\n" + "输出参数：" + response.Content + "\r\n"
                  + "=========================================================================" + "\r\n";
                ErrorHandler.LogError("XinJiangSiChannel Post " + infno + " ", returnValue, new Exception());
                return response.Content;
            }
            catch (Exception e)
            {
                returnValue = "调用医保接口失败！" + e.ToString();
                ErrorHandler.LogError("XinJiangSiChannel Post " + infno + " ", returnValue, e);
                // An error message already placed on para by the caller or an earlier step is kept
                // rather than overwritten.
                if (para != null && string.IsNullOrWhiteSpace(para.Error))
                {
                    para.Error = BuildHttpErrorMessage(e, url);
                }
                return null;
            }
        }

        /// <summary>
        /// Example: "9102" gives "fsiFileDownload", "9101" gives "fsiFileUpload", and "2102" or
        /// null gives "fsiCallService".
        /// </summary>
        private string GetPath(string infno)
        {
            if (infno == "9102")
            {
                return "fsiFileDownload";
            }
            if (infno == "9101")
            {
                return "fsiFileUpload";
            }
            return "fsiCallService";
        }
        /// <summary>
        /// Downloads with PostDown and writes the bytes to a .zip file in the YBDLOAD folder under
        /// the program directory, creating the folder if needed, and returns its full path in
        /// result. Null or zero-length bytes return false with a null path. Any non-empty body from
        /// a successful HTTP status is saved, whatever its content.
        /// </summary>
        public override bool DownLoad(DtoParamInput input, string infno, string sign_no, string insuplc_admdvs, ref SiInterfaceParameter para, out string result)
        {

            //9102
            byte[] returnValue = PostDown(input, infno, sign_no, insuplc_admdvs, ref para);
            if (returnValue != null && returnValue.Length > 0)
            {
                // 二进制字节流写文件
                var path = Application.StartupPath + "\\YBDLOAD\\";
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                // The name is the institution code plus a timestamp to the second, e.g. a download
                // at 14:05:09 gives a name ending in 140509.zip. A second download within the same
                // second reuses that name, and WriteAllBytes replaces the earlier file.
                var fileName = MedicalInstitutionID + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip";
                var filePath = path + fileName;
                File.WriteAllBytes(filePath, returnValue);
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
        /// Sends the upload through Post, deserializes the body as DtoResult&lt;DtoResult_9101&gt;
        /// and returns its output. A null body, or JSON that deserializes to null, gives false with
        /// a null result. A body that is not valid JSON makes DeserializeObject throw out of this
        /// method, since nothing here catches it. true only means a parsed body came back; the
        /// gateway's own result code is not checked here.
        /// </summary>
        public override bool UpLoad(DtoParamInput input, string infno, string sign_no, string insuplc_admdvs, ref SiInterfaceParameter para, out DtoResult_9101 result)
        {

            //9101
            var ret = Post(input, infno, sign_no, insuplc_admdvs, ref para);
            result = new DtoResult_9101();
            var r = ret == null ? null : JsonConvert.DeserializeObject<DtoResult<DtoResult_9101>>(ret);
            if (r == null)
            {
                result = null;
                return false;
            }

            result = r.output;
            if (ret != null)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Builds the same envelope as Post, but always sends dev_safe_info as empty and always
        /// targets the 9102 path, whatever infno is. It returns the raw response bytes, and on an
        /// exception or an HTTP error it returns null.
        /// </summary>
        public byte[] PostDown(DtoParamInput input, string infno, string sign_no,string insuplc_admdvs, ref SiInterfaceParameter para)
        {
            var returnValue = string.Empty;
            DtoParam param = new DtoParam();
            param.infno = infno;
            int randomNum = new Random().Next(0, 999);
            string tsq = randomNum.ToString().PadLeft(4, '0');
            param.msgid = MedicalInstitutionID + DateTime.Now.ToString("yyyyMMddHHmmss") + tsq; //消息ID:长度30，定点医药机构编号（10）+yyyyMMddHHmmss+3位顺序数字
            param.mdtrtarea_admvs = MdtrtareaAdmvs;
            param.insuplc_admdvs = string.IsNullOrWhiteSpace(insuplc_admdvs) ? MdtrtareaAdmvs : insuplc_admdvs; // 医保区划，医保人员自身所在地；新疆医保没有单独传参，其他地区是有这个参数的
            param.recer_sys_code = RecerSysCode;
            param.dev_no = ""; //SI-IFX1003--天保留字段，兼容第三方系统。
            param.dev_safe_info = ""; //SI-IFX1003--天保留字段，兼容第三方系统。
            param.cainfo = ""; //SI-IFX1003--天保留字段，兼容第三方系统。
            param.signtype = "SM3";
            param.infver = Infver;
            param.opter_type = string.IsNullOrWhiteSpace(OpterType) ? "1" : OpterType; // 业务流程里含有医保操作支持人脸的，必传人脸。1：自动获取，2：人脸，3：动态口令
            param.opter = para?.OperatorId ?? string.Empty; //操作员ID
            param.opter_name = para?.OperatorName ?? string.Empty;
            param.inf_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            param.fixmedins_code = MedicalInstitutionID;
            param.fixmedins_name = MedicalInstitutionName;
            param.sign_no = sign_no ?? MedicalSiChannel.SignNo;
            param.input = input;

            string path = GetPath("9102");
            string url = BaseURL + path;

            var jSetting = new JsonSerializerSettings
            {
                // null字段过滤掉
                NullValueHandling = NullValueHandling.Ignore
            };
            var jsonString = JsonConvert.SerializeObject(param, jSetting);
            ErrorHandler.YBLog(url, jsonString, "");
            // The envelope is encoded to UTF-8 bytes here, whereas Post hands RestSharp the string
            // itself.
            var body = Encoding.UTF8.GetBytes(jsonString);
            try
            {
                var client = new RestClient();
                var request = new RestRequest(url, Method.Post);
                // Ten seconds, against two minutes in Post.
                request.Timeout = TimeSpan.FromMilliseconds(10000);//之前是6秒 上传文件较大的文件时会超时，故修改为10秒
                request.AddParameter("text/plain", body, ParameterType.RequestBody);

                var response = client.Execute(request);
                if (response.ResponseStatus != ResponseStatus.Completed)
                {
                    throw response.ErrorException ?? new Exception(response.ErrorMessage ?? response.ResponseStatus.ToString());
                }
                // Unlike Post, a completed response with a non-success HTTP status is rejected
                // here. para.Error is overwritten with the status number and body, and null is
                // returned, so DownLoad reports false.
                if (!response.IsSuccessful)
                {
                    para.Error = "医保接口下载失败！HTTP " + (int)response.StatusCode + "\r\n" + response.Content;
                    return null;
                }
                // RawBytes is the undecoded body, so zip content is passed on byte for byte.
                return response.RawBytes;

            }
            catch (Exception e)
            {
                returnValue = "调用医保接口失败！" + e.ToString();

                ErrorHandler.LogError("XinJiangSiChannel PostDown " + infno + " ", returnValue, e);
                if (para != null && string.IsNullOrWhiteSpace(para.Error))
                {
                    para.Error = BuildHttpErrorMessage(e, url);
                }
                return null;
            }
        }

        /// <summary>
        /// Builds the reader's init JSON from BaseURL's host and port and calls the native Init.
        /// Init returning 0 gives true with empty info, and a non-zero code gives false with the
        /// native error text. An exception, such as the Uri constructor rejecting a null or
        /// malformed BaseURL, gives false with a message built from it.
        /// </summary>
        public override bool InitCardBus(ref SiInterfaceParameter para, out string info)
        {
            // 库 HeaSecReadInfo.dll 使用 GetProcAddress("Init") 等显式导出名，65001 的 P/Invoke 未带 EntryPoint 时编组的符号名可能与导出表不一致（UTF-8 与 GB2312 两套 DLL 均易踩中）。
            try
            {
                Uri myUri = new Uri(BaseURL, false);
                var host = myUri.Host;
                var port = myUri.Port;
                // LOG_PATH points at a Log folder under the application base directory.
                var initInfoSrt = JsonConvert.SerializeObject(new InitInfoParam
                {
                    IP = host,
                    PORT = port,
                    TIMEOUT = 120,
                    LOG_PATH = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Log"),
                    SFZ_DRIVER_TYPE = 0
                });
                var initInfo = new StringBuilder(initInfoSrt);
                // 4096 characters is the room Init gets for its error message.
                var errorInfo = new StringBuilder(4096);
                int ret = Init(initInfo, errorInfo);
                if (ret != 0)
                {
                    info = errorInfo.ToString();
                    return false;
                }

                info = ""; // 如果返回 errorInfo.ToString() 时以为成功调用，因为我们检查字符串内容是否为空
                return ret == 0;
            }
            catch (Exception e)
            {
                info = "读卡器初始化失败：" + e.Message;
                return false;
            }
        }

        /// <summary>
        /// JSON 字段名请与驱动/平台文档一致（部分环境下默认 camelCase 反序列化会使 IP/PORT = 0，连接即超时）
        /// </summary>
        private class InitInfoParam
        {
            public string IP { get; set; }
            public int PORT { get; set; }
            public int TIMEOUT { get; set; }
            public string LOG_PATH { get; set; }
            public int SFZ_DRIVER_TYPE { get; set; }
        }

        /// <summary>
        /// Reads the card through ReadCardBas and needs at least ten '|'-separated fields, of which
        /// only fields 0 to 4 are mapped below. A non-zero return, an empty string or fewer than
        /// ten fields gives false with info null and an error text. In those cases DevSafeInfo and
        /// para.insuplc_admdvs stay unchanged.
        /// </summary>
        public override bool ReadYBCard(ref SiInterfaceParameter para, out ReadYBCardResult info, out string error)
        {
            StringBuilder outData = new StringBuilder(4096);
            // The security-info buffer gets 10240 characters, against 4096 for the card string.
            StringBuilder outDataSafeInfo = new StringBuilder(10240);
            int m_ret = ReadCardBas(outData, outDataSafeInfo);
            if (m_ret != 0)
            {
                error = "读卡失败" + outData.ToString();
                info = null;
                return false;
            }

            // A zero return code with an empty card string still counts as a failure.
            if (string.IsNullOrWhiteSpace(outData.ToString()))
            {
                error = "读卡失败没有获取到卡片信息。";
                info = null;
                return false;
            }

            var cardJson = outData.ToString();
            ErrorHandler.YBLog("读取卡基本信息返回卡串 ：", "", cardJson);
            // Example: a string with nine '|' characters splits into ten parts and passes, while
            // eight separators give nine parts and are rejected, even though only indices 0 to 4
            // are read.
            var arrStr = cardJson.Split('|');
            if (arrStr.Length < 10)
            {
                error = "卡片信息读取异常：" + cardJson;
                info = null;
                return false;
            }

            info = new ReadYBCardResult();
            info.certno = arrStr[1]; // 身份证号 
            info.cardno = arrStr[2]; // 社会保障卡卡号 
            // This method marks the person with certificate type 90, while ReadIDCard, reading the
            // same data, uses 01.
            info.psn_cert_type = "90"; // 人员证件类型 
            info.card_sn = arrStr[3]; // 卡识别码 
            info.psn_name = arrStr[4];
            // Stored on para for the caller; Post itself takes its insured-area code from its own
            // argument, not from para.
            para.insuplc_admdvs = arrStr[0]; // 参保地编码 ，也是结算区划
            // Replaces the shared security string only after every check has passed; the next Post
            // sends it.
            DevSafeInfo = outDataSafeInfo.ToString(); // 安全参数  先保存起来供后面请求时使用
            error = "";
            return m_ret == 0; // 返回码，0 表示正确
        }

        /// <summary>
        /// Uses the same native call, checks and field mapping as ReadYBCard; it differs only in
        /// its log label and certificate type 01. On success it also replaces DevSafeInfo and
        /// para.insuplc_admdvs.
        /// </summary>
        public override bool ReadIDCard(ref SiInterfaceParameter para, out ReadIDCardResult info, out string error)
        {
            StringBuilder outData = new StringBuilder(4096);
            StringBuilder outDataSafeInfo = new StringBuilder(10240);
            int m_ret = ReadCardBas(outData, outDataSafeInfo);
            if (m_ret != 0)
            {
                error = "读卡失败" + outData.ToString();
                info = null;
                return false;
            }

            if (string.IsNullOrWhiteSpace(outData.ToString()))
            {
                error = "读卡失败没有获取到卡片信息。";
                info = null;
                return false;
            }

            var cardJson = outData.ToString();
            ErrorHandler.YBLog("读身份证返回卡串 ：", "", cardJson);
            var arrStr = cardJson.Split('|');
            if (arrStr.Length < 10)
            {
                error = "卡片信息读取异常：" + cardJson;
                info = null;
                return false;
            }

            info = new ReadIDCardResult();
            info.certno = arrStr[1]; // 身份证号 
            info.cardno = arrStr[2]; // 社会保障卡卡号 
            info.psn_cert_type = "01"; // 人员证件类型
            info.card_sn = arrStr[3]; // 卡识别码 
            info.psn_name = arrStr[4];
            para.insuplc_admdvs = arrStr[0]; // 参保地编码 ，也是结算区划
            DevSafeInfo = outDataSafeInfo.ToString(); // 安全参数  先保存起来供后面请求时使用
            error = "";
            return m_ret == 0; // 返回码，0 表示正确
        }

        /// <summary>
        /// Reads an electronic insurance voucher through NationEcTransNative using QrCodeUrl. The
        /// request JSON, with transType ec.query and a fixed operator 000000, goes in the second
        /// buffer, and the reply JSON comes back in the third. Success needs a native return of
        /// "0000" and a reply whose code parses to 0 and whose data is non-empty. On success
        /// ecToken fills both cardno and ecToken, and the voucher's insuOrg becomes
        /// para.insuplc_admdvs.
        /// </summary>
        public override bool ReadQRCode(ref SiInterfaceParameter para, out ReadQrCodeResult info, out string error)
        {
            // A null QrCodeUrl produces an empty StringBuilder, which the address check below
            // catches.
            StringBuilder strUrl = new StringBuilder(QrCodeUrl);
            StringBuilder outECData = new StringBuilder(10240);
            StringBuilder outECSafeInfo = new StringBuilder(10240);
            string outECJson = "";

            try
            {
                var reqParam = new NationEcTransParam();
                NationEcTransParamDetail detail = new NationEcTransParamDetail();
                detail.businessType = "02121";
                detail.deviceType = "";
                detail.officeId = MedicalInstitutionID;
                detail.officeName = MedicalInstitutionName;
                detail.operatorId = "000000";
                detail.operatorName = "管理员";
                detail.orgId = MedicalInstitutionID;
                reqParam.data = detail;
                reqParam.orgId = MedicalInstitutionID;
                reqParam.transType = "ec.query";
                // outECData is passed as the native InData, so it carries the request rather than
                // output.
                outECData.Append(JsonConvert.SerializeObject(reqParam));

                // The check runs after the request is built but before any native call, so an
                // unset address never reaches the library.
                if (string.IsNullOrWhiteSpace(strUrl.ToString()))
                {
                    error = "电子凭证解码地址未配置。";
                    info = null;
                    return false;
                }

                ErrorHandler.YBLog("", "", "请求地址：" + strUrl + "电子凭证入参：" + outECData.ToString());

                var ecRetPtr = NationEcTransNative(strUrl, outECData, outECSafeInfo);
                // A null pointer counts as failure; otherwise the returned text is copied as ANSI.
                // A code such as "0001" fails with that code and the reply buffer's text in the
                // error, and this path leaves para.Error untouched.
                var ecRet = ecRetPtr == IntPtr.Zero ? null : Marshal.PtrToStringAnsi(ecRetPtr);
                if (ecRet == null || ecRet.ToString() != "0000")
                {
                    error = "读电子凭证失败：" + ecRet?.ToString() + "。" + outECSafeInfo.ToString();
                    info = null;
                    return false;
                }

                if (string.IsNullOrWhiteSpace(outECSafeInfo.ToString()))
                {
                    error = "读电子凭证没有获取到相关信息。";
                    info = null;
                    return false;
                }

                outECJson = outECSafeInfo.ToString();
                ErrorHandler.YBLog("", "", "电子凭证出参：" + outECJson);
                info = new ReadQrCodeResult();
                var obj = JObject.Parse(outECJson);
                // int.Parse throws on a non-numeric code, and a missing ecToken, userName, idNo or
                // insuOrg field throws on ToString; both land in the catch and return false.
                // Example: a reply with code "0" and a filled data object passes, while code 1 or
                // empty data falls through to the failure below.
                if (obj["code"] != null && obj["data"] != null && !string.IsNullOrWhiteSpace(obj["data"].ToString()) && int.Parse(obj["code"].ToString()) == 0)
                {
                    info.cardno = obj["data"]["ecToken"].ToString();
                    info.ecToken = obj["data"]["ecToken"].ToString();
                    info.psn_name = obj["data"]["userName"].ToString();
                    info.certno = obj["data"]["idNo"].ToString();
                    info.insuOrg = obj["data"]["insuOrg"].ToString(); // 参保地区划
                    info.card_sn = "";
                    info.psn_cert_type = "01"; //证件类型：见附件11；身份识别：证件类型为其他（"02"）时不上传此节点；03：无卡无证件（pin码）时，该字段需传入固定值91，05电子身份凭证线上验证
                    para.insuplc_admdvs = info.insuOrg; // 结算区划使用就医地区
                    error = "";
                    return true;
                }

                // Reached when the reply parses but its code is not 0 or its data is missing or
                // empty; the raw reply goes into both para.Error and error.
                ErrorHandler.LogError("XinJiangSiChannel 获取电子凭证失败！", outECJson, new Exception());
                para.Error = "读取电子凭证失败！\r\n" + outECJson;
                error = "读取电子凭证失败！\r\n" + outECJson;
                info = null;
                return false;
            }
            catch (Exception ie)
            {
                // outECJson is still empty if the exception came before the reply was read, so the
                // message then carries no reply text.
                ErrorHandler.LogError("XinJiangSiChannel 获取电子凭证失败！", outECJson, ie);
                para.Error = "读取电子凭证失败！\r\n" + outECJson;
                error = "读取电子凭证失败！\r\n" + outECJson;
                info = null;
                return false;
            }
        }

        public override bool NationEcTrans(ref SiInterfaceParameter para, out ReadQrCodeResult info, out string error)
        {
            info = null;
            error = "";
            return true;
        }

        /// <summary>
        /// Calls the native VerifyPIN with a 4096-character output buffer. A non-zero return puts
        /// that buffer's text into both info and para.Error, and 0 returns true with empty info.
        /// </summary>
        public override bool VerifyPIN(ref SiInterfaceParameter para, out string info)
        {
            StringBuilder outData = new StringBuilder(4096);
            var ret = VerifyPINNative(outData);
            if (ret != 0)
            {
                info = "校验PIN失败。" + outData.ToString();
                para.Error = "校验PIN失败。" + outData.ToString();
                return false;
            }
            info = "";
            return true;

        }

        public override bool ChangePIN(ref SiInterfaceParameter para, out string info)
        {
            info = "";
            return true;
        }

        public override bool VerifyPass(ref SiInterfaceParameter para, out string info)
        {
            info = "";
            return true;
        }

        public override bool ChangePass(ref SiInterfaceParameter para, out string info)
        {
            info = "";
            return true;
        }

        public override bool NotcPwdCheck(ref SiInterfaceParameter para, out NationEcTransPwdCheckResult info, out string error)
        {
            throw new NotImplementedException("新疆兵团未实现电子凭证线下密码核验（NotcPwdCheck）。");
        }

        public override string NotcOnlinePost(object input, string infno, ref SiInterfaceParameter para)
        {
            throw new NotImplementedException("新疆兵团未实现电子凭证线上密码核验 POST（NotcOnlinePost）。");
        }

        /// <summary>
        /// Prints the settlement receipt with the 医保小票.frx template from Resources/ReportTemplates
        /// under the startup folder, on the printer named in PrintName_YB, and returns early when
        /// that name is 无. Any exception, such as a missing template, is logged and not rethrown,
        /// so callers get no failure signal.
        /// </summary>
        public override void Print(ref SiInterfaceParameter para)
        {
            try
            {
                if (GlobalSale.GetInstance().PrintName_YB == "无")
                {
                    return;
                }
                // 创建报表实例  
                FastReport.Report report = new FastReport.Report();
                var reportPath = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "Resources", "ReportTemplates","医保小票.frx");

                // 加载报表模板文件  
                report.Load(reportPath);


                // 设置打印参数（可选）  
                report.PrintSettings.Printer = GlobalSale.GetInstance().PrintName_YB; // 设置目标打印机名称（如果不设置，将使用默认打印机）  


                // The single settlement record and institution record are each wrapped in a
                // one-element list before RegisterData.
                List<setlinfo_2102> setlinfo = new List<setlinfo_2102>();
                // Codes are replaced by labels in place on para.setlinfo, e.g. psn_type "21"
                // becomes its retiree label and clr_way "05" its DRG label, and unlisted codes
                // stay unchanged. Because the object is changed in place, a second Print or
                // RePrint starts from labels, which match none of these branches and are kept as
                // they are.
                if (para.setlinfo != null)
                {
                    // 计算公式转标签内容
                    if (para.setlinfo.psn_type == "11")
                    {
                        para.setlinfo.psn_type = "在职";
                    }
                    else if (para.setlinfo.psn_type == "21")
                    {
                        para.setlinfo.psn_type = "退休";
                    }
                    else if (para.setlinfo.psn_type == "31")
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
                    // 获取字典
                    para.setlinfo.psn_type = GetYbDictionaryLabel("psn_type", para.setlinfo.psn_type);
                    para.setlinfo.clr_type = GetYbDictionaryLabel("clr_type", para.setlinfo.clr_type);
                    para.setlinfo.gend = GetYbDictionaryLabel("gend", para.setlinfo.gend);
                    para.setlinfo.clr_way = GetYbDictionaryLabel("clr_way", para.setlinfo.clr_way);
                }
                setlinfo.Add(para.setlinfo);
                List<print_entinfo> print_entinfo = new List<print_entinfo>();
                print_entinfo.Add(para.print_entinfo);
                report.RegisterData(setlinfo, "结算信息");
                report.RegisterData(para.setldetail, "结算基金分项信息");
                report.RegisterData(para.detlcutinfo, "明细分割信息");
                report.RegisterData(print_entinfo, "定点信息");
                // Show displays the report in FastReport's preview window instead of sending it
                // straight to the printer.
                report.Show();

            }
            catch (Exception e)
            {
                var returnValue = "打印医保小票失败！" + e.ToString();
                ErrorHandler.LogError("XinJiangSiChannel Print  ", returnValue, e);
            }
        }

        public override void RePrint(ref SiInterfaceParameter para)
        {
            // Reuses Print unchanged, so it works from whatever labels the first Print left on
            // para.setlinfo.
            Print(ref para);
        }

        /// <summary>
        /// 把 HttpRequestException / SocketException 等异常提炼成运营看得懂的中文。
        /// 超时（RestSharp 默认 6s，终端访问外网易超时）会原样显示为“超时异常 System.IO.IOException: ...”，
        /// 运维拿到此串无法判断是网络不通、地址错还是对端没监听；这里拆出来展示更明确的原因。
        /// </summary>
        private static string BuildHttpErrorMessage(Exception ex, string url)
        {
            if (ex == null) return "未知异常";
            var msg = ex.Message ?? "";
            var type = ex.GetType().Name;
            var u = string.IsNullOrWhiteSpace(url) ? "(未配置)" : url;
            var lower = msg.ToLowerInvariant();

            // Checks run in order and the first match wins, e.g. a SocketException whose message
            // mentions timeout gets the timeout text, not the connection text. Matching uses
            // either the lower-cased English message or Chinese wording, so it works with either
            // message language.
            if (ex is System.TimeoutException
                || ex is System.Threading.Tasks.TaskCanceledException
                || lower.Contains("timeout") || msg.Contains("超时"))
            {
                return "医保接口请求超时（2分钟），请检查医保网关 " + u + " 是否可达";
            }

            // A SocketException that is not a timeout reports its SocketErrorCode alongside the
            // gateway URL.
            if (ex is SocketException se)
            {
                return "无法连接医保网关 " + u + "（" + se.SocketErrorCode + "）：" + se.Message;
            }

            if (lower.Contains("no such host") || msg.Contains("不知道这样的主机")
                || lower.Contains("name resolution") || lower.Contains("could not be resolved"))
            {
                return "医保网关地址解析失败：" + u + "，请检查地址是否正确";
            }

            if (lower.Contains("refused") || msg.Contains("拒绝"))
            {
                return "医保网关拒绝连接：" + u + "，请确认医保服务是否启动";
            }

            if (lower.Contains("ssl") || lower.Contains("tls") || msg.Contains("证书"))
            {
                return "医保网关 SSL/TLS 握手失败：" + msg;
            }

            if (ex is System.ArgumentNullException || ex is System.ArgumentException
                || ex is System.UriFormatException || string.IsNullOrWhiteSpace(url))
            {
                return "医保网关地址未配置或格式错误（请到\"医保设置\"填写）：" + msg;
            }

            // Anything unmatched includes the exception type name, so unusual failures can still
            // be told apart.
            return "医保接口调用异常 [" + type + "]：" + msg;
        }
    }
}
