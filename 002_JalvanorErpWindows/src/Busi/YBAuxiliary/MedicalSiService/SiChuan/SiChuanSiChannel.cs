/*
 * Wraps a caller's input in a common request envelope and posts it as JSON to BaseURL. The
 * envelope carries a message id, region codes, operator, institution and timestamps. For
 * transaction codes on the IsEncryption list, the input is first encrypted and signed through
 * native routines. Post returns the raw response text and reports failures through para.Error;
 * PostDown sends the same envelope unencrypted and hands raw bytes to DownLoad for saving. Card
 * reading goes through a COM control via ScybCall, and QR voucher decoding and password checks go
 * through the NationEcTrans native export, all copying identity fields into the shared
 * SiInterfaceParameter that later calls read. Print and PrintSaleReturn fill FastReport templates
 * from that same parameter object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using RestSharp;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.CommonUtils.Logging;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Utils;
using Jalvanor.Erp.Windows.App.Medical;
using Jalvanor.Erp.Windows.Busi.WebApi.Requests;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using FastReport;
using System.Windows.Forms;
using System.Text;
using System.Linq;
using Microsoft.CSharp;
using Newtonsoft.Json.Linq;

namespace Jalvanor.Erp.Windows.Busi.YBAuxiliary.MedicalSiService.SiChuan
{
    /// <summary>
    /// The class declares no fields, so every configured value comes from members not declared
    /// here, such as BaseURL, the keys, the institution ID and name, and the region code. Per-call
    /// state travels only in the ref SiInterfaceParameter.
    /// </summary>
    public class SiChuanSiChannel : MedicalSiChannel
    {
        /// <summary>
        /// Runs once, before the first instance is created or any static member is used, including
        /// the native entry points. This means the registration always precedes every DLL call in
        /// this class.
        /// </summary>
        static SiChuanSiChannel()
        {
            NativeDllSearchPath.Register("SiChuanYB");
        }

        /// <summary>
        /// 判断是否加密
        /// </summary>
        /// <param name="infno"></param>
        /// <returns></returns>
        public override bool IsEncryption(string infno)
        {
            // The list is comma-bounded and infno is wrapped in commas, so only whole codes match.
            // For example, "2102" finds ",2102," but "210" and "2102B" do not, even though they
            // are substrings of entries. An empty infno gives ",," which is absent, so it is
            // treated as unencrypted.
            return ",1101,2102,2102A,2201,2207,2207A,2401,2304,2304A,2601,3201,3202,3203,S2101,S3501,S3203,".Contains("," + infno + ",");

        }

        /// <summary>
        /// The GM routines are bound by decorated export names and write into a byte buffer sized
        /// by the caller. Every caller treats only a positive return value as success.
        /// </summary>
        [DllImport("hsafsiyhsafe.dll", EntryPoint = "gm_ecb_encrypt_key@16", CharSet = CharSet.Unicode)]
        private static extern int gm_ecb_encrypt_key(byte[] pub_key, byte[] plain, int plain_len, byte[] cipher);

        [DllImport("hsafsiyhsafe.dll", EntryPoint = "gm_ecb_decrypt_key@16", CharSet = CharSet.Unicode)]
        private static extern int gm_ecb_decrypt_key(byte[] pub_key, byte[] cipher, int cipher_len, byte[] plain);

        [DllImport("hsafsitool.dll", EntryPoint = "gm_sign_key@24", CharSet = CharSet.Unicode)]
        private static extern int gm_sign_key(string userid, byte[] prv_key, byte[] pub_key, byte[] msg, int msg_len, byte[] singrs);

        /// <summary>
        /// Takes the service URL, the request JSON and a preallocated output buffer, and returns a
        /// pointer to an ANSI status string. ReadQRCode compares that status to "0000", while
        /// NotcPwdCheck ignores it and reads only OutData.
        /// </summary>
        [DllImport("NationECCode.dll", EntryPoint = "NationEcTrans")]
        private static extern IntPtr NationEcTransNative(StringBuilder strUrl, StringBuilder InData, StringBuilder OutData);

        /// <summary>
        /// 门诊接口
        /// </summary>
        /// <param name="input"></param>
        /// <param name="infno"></param>
        /// <returns></returns>
        public override string Post(DtoParamInput input, string infno, string sign_no, string insuplc_admdvs, ref SiInterfaceParameter para)
        {
            string eMsg = string.Empty;
            // Recorded on para before any early return, so it is set even when encryption or
            // signing fails.
            para.infno = infno;
            DtoParam param = new DtoParam();
            param.infno = infno;
            Random rm = new Random();
            // Next(0, 999) yields 0 to 998, padded to four digits, so 37 becomes "0037". The
            // message id is the institution ID, then a 14-digit yyyyMMddHHmmss stamp, then these
            // four digits.
            int num = rm.Next(0, 999);
            string strRm = num.ToString().PadLeft(4, '0');
            param.msgid = MedicalInstitutionID + DateTime.Now.ToString("yyyyMMddHHmmss") + strRm;

            //行政区划赋值
            if (infno == "S3501" || infno == "S3203" || infno == "S3204")
            {
                // For these three codes the insuplc_admdvs argument is ignored. The medical-area
                // code is cut to its first four digits plus "00", and the insured-place code to
                // its first two digits plus "0000": "123456" gives "123400" and "120000". Codes
                // that are too short pass through unchanged, and a null MdtrtareaAdmvs becomes "".
                string code = MdtrtareaAdmvs ?? "";
                param.mdtrtarea_admvs = code.Length >= 4 ? code.Substring(0, 4) + "00" : code;
                param.insuplc_admdvs = code.Length >= 2 ? code.Substring(0, 2) + "0000" : code;
            }
            else
            {
                param.mdtrtarea_admvs = MdtrtareaAdmvs;
                // Other codes use the caller's insured-place code, with null mapped to "".
                // PostDown instead falls back to MdtrtareaAdmvs.
                param.insuplc_admdvs = insuplc_admdvs == null ? "" : insuplc_admdvs;
            }

            param.recer_sys_code = RecerSysCode;
            param.dev_no = "";
            param.dev_safe_info = "";
            param.cainfo = "";
            param.signtype = "SM3withSM2";
            param.infver = Infver;
            // A blank OpterType falls back to "1". Operator id and name come from para and become
            // empty when para is null.
            param.opter_type = string.IsNullOrWhiteSpace(OpterType) ? "1" : OpterType;
            param.opter = para?.OperatorId ?? string.Empty;
            param.opter_name = para?.OperatorName ?? string.Empty;
            param.inf_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            param.fixmedins_code = MedicalInstitutionID;
            param.fixmedins_name = MedicalInstitutionName;
            param.sign_no = sign_no == null ? "" : sign_no;
            param.input = input;
            // Carries the token that ReadYBCard copied into mdtrt_cert_no; when it is null, the
            // serializer settings below leave it out of the JSON.
            param.pw_ecToken = para?.mdtrt_cert_no;
            var url = BaseURL;

            // NullValueHandling.Ignore omits null properties, so unset envelope or input fields
            // are left out of the JSON rather than sent as null.
            JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            // requestParam keeps input as a nested object and is the body sent for unencrypted
            // codes. inputStrJson is the input alone, which is what gets encrypted and signed.
            var requestParam = JsonConvert.SerializeObject(param, jsonSerializerSettings);

            var inputStrJson = JsonConvert.SerializeObject(param.input, jsonSerializerSettings);
            // requestBody copies the envelope but carries input as a string, either ciphertext or
            // plain JSON. It is sent only for encrypted codes, though it is logged for every call.
            var requestBody = new DtoParamSiChuan(param);

            if (IsEncryption(param.infno))
            {
                // Encryption runs before signing, and both work on the plaintext inputStrJson. The
                // signature therefore covers the plaintext, not the ciphertext placed in input.
                var encryptResult = GetEncrypt(inputStrJson, ref para);

                // A blank result or any error already in para aborts with "" rather than null. The
                // specific message from GetEncrypt is replaced by this general one, and no HTTP
                // request is made.
                if (string.IsNullOrWhiteSpace(encryptResult) || !string.IsNullOrWhiteSpace(para.Error))
                {
                    para.Error = "医保接口连接失败，加密失败，请检查错误日志";
                    return "";
                }

                //获取签名sm2
                var cainfoStr = GetCainfo(param, inputStrJson, ref para);
                // The same rule applies to signing: GetCainfo's detailed message is overwritten
                // and the call ends before anything is sent.
                if (string.IsNullOrWhiteSpace(cainfoStr) || !string.IsNullOrWhiteSpace(para.Error))
                {
                    para.Error = "医保接口连接失败，签名失败，请检查错误日志";
                    return "";
                }

                requestBody.input = encryptResult;
                requestBody.cainfo = cainfoStr;
            }
            else
            {
                requestBody.input = inputStrJson;
                requestBody.cainfo = "";
            }

            var psortStr = JsonConvert.SerializeObject(requestBody, jsonSerializerSettings);
            ErrorHandler.YBLog($"SiChuanSiChannel Post {infno}", psortStr + "\r\nInput明文：" + inputStrJson);
            try
            {
                // 统一记录到医保调用日志（Ybcall_log）：覆盖 2102 医保结算 / 2103 个人账户支付 / 2102A 读卡 整条链路
                if (infno == "2102" || infno == "2103" || infno == "2102A")
                {
                    // The call-log row is written before the request is sent, with state 1 and the
                    // envelope msgid. Person and amount data are taken only when input.druginfo is
                    // a DtoParam_2102_Main_SiChuan; otherwise they stay empty.
                    var ybLog = new YbcallLog();
                    ybLog.state = 1;
                    ybLog.oinfno = infno;
                    ybLog.omsgid = param.msgid;

                    var input2102 = input?.druginfo as DtoParam_2102_Main_SiChuan;
                    ybLog.psn_no = input2102 == null ? "" : input2102.psn_no;
                    ybLog.psn_name = input2102 == null ? "" : input2102.psn_name;
                    ybLog.pric = input2102?.medfee_sumamt.ToString() ?? "";
                    ybLog.time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    ybLog.insuplc_admdvs = param.insuplc_admdvs;
                    // A failure to write the log only produces a warning, so it never stops the
                    // insurance call.
                    try
                    {
                        var reqLog = new InsertYbCallLogRequest();
                        reqLog.Execute(ybLog);
                    }
                    catch (Exception logEx)
                    {
                        AppLoggerFactory.Logger?.Warning("YbCallLog", $"写入医保调用日志失败 (infno={infno}, msgid={ybLog?.omsgid}): {logEx.Message}");
                    }
                    // Only these three codes hand the msgid back through para.MSGID.
                    para.MSGID = ybLog.omsgid;
                }

                var client = new RestClient();
                var request = new RestRequest(url, Method.Post);
                // Allows 60 seconds; PostDown allows 120 seconds for downloads.
                request.Timeout = TimeSpan.FromMilliseconds(60000);
                // The encryption check is repeated here to pick the body: the ciphered psortStr
                // for listed codes, or the plain requestParam otherwise.
                if (IsEncryption(param.infno))
                {
                    request.AddParameter("application/json", psortStr, ParameterType.RequestBody);
                }
                else
                {
                    request.AddParameter("application/json", requestParam, ParameterType.RequestBody);
                }

                // RestSharp's Execute reports transport failures in the response rather than
                // throwing, so they are thrown here for the catch below.
                var response = client.Execute(request);
                if (response.ResponseStatus != ResponseStatus.Completed)
                {
                    throw response.ErrorException ?? new Exception(response.ErrorMessage ?? response.ResponseStatus.ToString());
                }

                // Non-2xx HTTP statuses are not checked here. Any completed response's content is
                // logged and returned, and the caller must interpret it.
                ErrorHandler.YBLog($"SiChuanSiChannel Post {infno}", "", response.Content);
                return response.Content;
            }
            catch (Exception ex)
            {
                // Exceptions end the call with null. Any earlier para.Error is kept, otherwise a
                // short message is set, and the full exception goes to the error log.
                eMsg = "调用医保接口失败！" + ex.ToString();
                ErrorHandler.LogError($"SiChuanSiChannel Post {infno} ", eMsg, ex);
                if (para != null && string.IsNullOrWhiteSpace(para.Error))
                {
                    para.Error = "调用医保接口失败：" + ex.Message;
                }
            }
            return null;

        }

        private string GetCainfo(DtoParam param, string minput, ref SiInterfaceParameter para)
        {
            try
            {
                string cainfoStr =
                $"{param.infno}|{param.msgid}|{param.mdtrtarea_admvs}|{param.insuplc_admdvs}|{param.infver}|{param.inf_time}|{param.fixmedins_code}|{param.sign_no}|{minput}";

                ErrorHandler.YBLog($"SiChuanSiChannel 签名字符串： {cainfoStr}", "");
                var appid = System.Text.Encoding.UTF8.GetBytes(AccessKey);
                var appsecret = System.Text.Encoding.UTF8.GetBytes(SecreKey);
                var message = System.Text.Encoding.UTF8.GetBytes(cainfoStr);
                // The length passed is the UTF-8 byte count, not the character count; for Chinese
                // text each character takes three bytes, so the two differ.
                var message_len = System.Text.Encoding.UTF8.GetBytes(cainfoStr).Length;
                byte[] sign = new byte[1024];
                if (gm_sign_key(null, appid, appsecret, message, message_len, sign) > 0)
                {
                    return MedicalInstitutionID + "|104|" + System.Text.Encoding.GetEncoding("UTF-8").GetString(sign).Replace("\0", "").Trim();
                }
                else
                {
                    para.Error = "验证签名失败！";
                    return "";
                }
            }
            catch (Exception ex)
            {
                para.Error = "验证签名失败！" + ex.Message;
                ErrorHandler.LogError("SiChuanSiChannel", "SM2验证签名失败！\r\n" + ex.Message, ex);
                return "";
            }
        }

        /// <summary>
        /// Encrypts the UTF-8 bytes of input with SecreKey into a buffer 8192 bytes larger than the
        /// input. The buffer is then read back as UTF-8 text and stripped of unused zero bytes, so
        /// the routine's output is handled as text. A non-positive return code or an exception sets
        /// para.Error and returns "".
        /// </summary>
        private string GetEncrypt(string input, ref SiInterfaceParameter para)
        {
            try
            {
                var key = System.Text.Encoding.GetEncoding("UTF-8").GetBytes(SecreKey);
                var inputBt = System.Text.Encoding.GetEncoding("UTF-8").GetBytes(input);
                byte[] chipher = new byte[inputBt.Length + 8192];

                if (gm_ecb_encrypt_key(key, inputBt, inputBt.Length, chipher) > 0)
                {
                    return System.Text.Encoding.GetEncoding("UTF-8").GetString(chipher).Replace("\0", "").Trim();
                }
                else
                {
                    para.Error = "加密失败！";
                    return "";
                }
            }
            catch (Exception ex)
            {
                para.Error = "加密失败！" + ex.Message;
                ErrorHandler.LogError("SiChuanSiChannel", "加密失败！\r\n" + ex.Message, ex);
                return "";
            }
        }

        /// <summary>
        /// Reverses GetEncrypt with the same SecreKey, using a buffer 2048 bytes larger than the
        /// ciphertext. A non-positive return sets para.Error, but an exception is only logged and
        /// returns "" with para.Error left as it was.
        /// </summary>
        private string GetDecrypt(string input, ref SiInterfaceParameter para)
        {
            try
            {
                var key = System.Text.Encoding.UTF8.GetBytes(SecreKey);
                var inputBt = System.Text.Encoding.UTF8.GetBytes(input);
                byte[] chipher = new byte[inputBt.Length + 2048];

                if (gm_ecb_decrypt_key(key, inputBt, inputBt.Length, chipher) > 0)
                {
                    return System.Text.Encoding.GetEncoding("UTF-8").GetString(chipher).Replace("\0", "").Trim();
                }
                else
                {
                    para.Error = "解密失败！";
                    return "";
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.LogError("SiChuanSiChannel", "SM4解密失败！\r\n" + ex.Message, ex);
                return "";
            }
        }

        /// <summary>
        /// SM4解密
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public override string Sm4Decrypt(string input, ref SiInterfaceParameter para)
        {
            // Public entry to GetDecrypt. Post does not decrypt responses itself, so any
            // decryption happens through this method.
            return GetDecrypt(input, ref para);
        }


        /// <summary>
        /// 下载，文件保存在本地
        /// </summary>
        /// <param name="input"></param>
        /// <param name="infno"></param>
        /// <returns></returns>
        public override bool DownLoad(DtoParamInput input, string infno, string sign_no, string insuplc_admdvs, ref SiInterfaceParameter para, out string result)
        {
            // Downloads through PostDown and writes the bytes under the startup folder's YBDLOAD
            // directory, creating it on first use. The file is named from the institution ID and a
            // yyyyMMddHHmmss stamp with a .txt extension, and result holds the full path. A null
            // or empty body returns false with result null, and para.Error holds any reason
            // PostDown recorded.
            var resultBytes = PostDown(input, infno, sign_no, insuplc_admdvs, ref para);
            para.infno = infno;
            //保存文件到本地
            if (resultBytes != null && resultBytes.Length > 0)
            {
                string YBDLOADPath = Application.StartupPath + "\\YBDLOAD\\";
                if (!Directory.Exists(YBDLOADPath))
                {
                    Directory.CreateDirectory(YBDLOADPath);
                }

                string fileName = MedicalInstitutionID + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt";
                string filePath = YBDLOADPath + fileName;
                File.WriteAllBytes(filePath, resultBytes);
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
        /// 上传
        /// </summary>
        /// <param name="input"></param>
        /// <param name="infno"></param>
        /// <returns></returns>
        public override bool UpLoad(DtoParamInput input, string infno, string sign_no, string insuplc_admdvs, ref SiInterfaceParameter para, out DtoResult_9101 result)
        {
            // Posts through Post and deserializes the reply into DtoResult<DtoResult_9101>,
            // handing back its output. A null from Post, or a body that deserializes to null,
            // returns false with result null; the "" returned on an encrypt or sign failure
            // deserializes to null. Any other body returns true even if its output is null or
            // carries an error code.
            var jsonStr = Post(input, infno, sign_no, insuplc_admdvs, ref para);
            result = new DtoResult_9101();
            var dtoResult = jsonStr == null ? null : JsonConvert.DeserializeObject<DtoResult<DtoResult_9101>>(jsonStr);
            if (dtoResult == null)
            {
                result = null;
                return false;
            }
            result = dtoResult.output;

            if (jsonStr == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }


        /// <summary>
        /// Builds the same envelope as Post but never encrypts or signs, leaves pw_ecToken unset,
        /// and falls back to MdtrtareaAdmvs for a null insured-place code. The JSON goes out as
        /// UTF-8 bytes with a text/plain content type. A non-success HTTP status sets para.Error
        /// with the status and body and returns null, and a transport error or exception also
        /// returns null.
        /// </summary>
        private byte[] PostDown(DtoParamInput input, string infno, string sign_no, string insuplc_admdvs, ref SiInterfaceParameter para)
        {
            string eMsg = string.Empty;
            DtoParam param = new DtoParam();
            param.infno = infno;
            Random rm = new Random();
            int num = rm.Next(0, 999);
            string strRm = num.ToString().PadLeft(4, '0');
            param.msgid = MedicalInstitutionID + DateTime.Now.ToString("yyyyMMddHHmmss") + strRm;
            param.mdtrtarea_admvs = MdtrtareaAdmvs;
            param.insuplc_admdvs = insuplc_admdvs == null ? MdtrtareaAdmvs : insuplc_admdvs;
            param.recer_sys_code = RecerSysCode;
            param.dev_no = "";
            param.dev_safe_info = "";
            param.cainfo = "";
            param.signtype = "SM3withSM2";
            param.infver = Infver;
            param.opter_type = string.IsNullOrWhiteSpace(OpterType) ? "1" : OpterType;
            param.opter = para?.OperatorId ?? string.Empty;
            param.opter_name = para?.OperatorName ?? string.Empty;
            param.inf_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            param.fixmedins_code = MedicalInstitutionID;
            param.fixmedins_name = MedicalInstitutionName;
            param.sign_no = sign_no == null ? "" : sign_no;
            param.input = input;
            var url = BaseURL;

            JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            var psortStr = JsonConvert.SerializeObject(param, jsonSerializerSettings);

            ErrorHandler.YBLog($"SiChuanSiChannel PostDown {infno}", psortStr);

            //将请求体转为 UTF-8 二进制数据
            byte[] requestBody = System.Text.Encoding.UTF8.GetBytes(psortStr.ToString());

            try
            {
                var client = new RestClient();
                var request = new RestRequest(url, Method.Post);
                request.Timeout = TimeSpan.FromMilliseconds(120000);
                request.AddParameter("text/plain", requestBody, ParameterType.RequestBody);
                var response = client.Execute(request);
                if (response.ResponseStatus != ResponseStatus.Completed)
                {
                    throw response.ErrorException ?? new Exception(response.ErrorMessage ?? response.ResponseStatus.ToString());
                }
                // Unlike Post, the HTTP status is checked; without this, the bytes of an error
                // reply would be returned and saved by DownLoad as if they were the file.
                if (!response.IsSuccessful)
                {
                    para.Error = "医保接口下载失败！HTTP " + (int)response.StatusCode + "\r\n" + response.Content;
                    return null;
                }
                return response.RawBytes;
            }
            catch (Exception ex)
            {
                eMsg = "调用医保接口失败！" + ex.ToString();
                ErrorHandler.LogError($"SiChuanSiChannel PostDown {infno} ", eMsg, ex);
                if (para != null && string.IsNullOrWhiteSpace(para.Error))
                {
                    para.Error = "调用医保下载接口失败：" + ex.Message;
                }
                return null;
            }
        }

        //通过COM调用医保2102A读卡
        private void ScybCall(string infno, string input, ref string output)
        {
            // Creates the COM server registered under the fixed CLSID through late-bound dynamic
            // calls, runs yh_chs_init and then yh_chs_call with the code and JSON, and receives
            // the reply in output. If the class is not registered, or any step throws, output
            // keeps its incoming value and the error is only logged. Callers therefore detect
            // failure from the returned text.
            ErrorHandler.YBLog($"SiChuanSiChannel ScybCall {infno}", input);
            try
            {
                Type serverType = Type.GetTypeFromCLSID(
                    new Guid("B8F5A354-3FF7-47F7-80B7-948FECF6D15E"));
                if (serverType == null)
                {
                    return;
                }

                // The scope returned by EnterSiChuan wraps both the object creation and the calls,
                // and is disposed when they finish or throw.
                using (CardReaderNativeEnv.EnterSiChuan())
                {
                    dynamic instance = Activator.CreateInstance(serverType);
                    int answer = 0;
                    string strparam = "";
                    // The answer and strparam values returned by init are not examined; the call
                    // proceeds regardless of them.
                    instance.yh_chs_init(ref answer, ref strparam);

                        instance.yh_chs_call(infno, input, ref output);
                }

                ErrorHandler.YBLog($"SiChuanSiChannel ScybCall {infno}", "", output);
            }
            catch (Exception ex)
            {
                ErrorHandler.LogError($"SiChuanSiChannel ScybCall {ex.Message} ", ex.Message, ex);
            }
        }

        /// <summary>
        /// Builds a 2102A request for the card control, sends it through ScybCall and maps the
        /// reply onto para and a new ReadYBCardResult. There are three failure cases: no reply
        /// (ScybCall leaves "", which deserializes to null), code "-1", or a reply without data.
        /// Each one sets para.Error and error and returns false.
        /// </summary>
        public override bool ReadYBCard(ref SiInterfaceParameter para, out ReadYBCardResult info, out string error)
        {
            info = null;
            error = "";
            try
            {
                DataInput_SiChuan indata = new DataInput_SiChuan();
                indata.fixmedins_code = MedicalInstitutionID;
                // psn_no is a single space, not empty. The area and office fields come from the
                // channel configuration.
                indata.psn_no = " ";
                indata.mdtrtarea_admvs = MdtrtareaAdmvs;
                indata.local_type = "1";
                indata.out_type = "1";//1门诊，2住院，3医保医师备案、欠费补充服务
                indata.opter = para?.OperatorId ?? string.Empty;
                indata.opter_name = para?.OperatorName ?? string.Empty;
                indata.office = MedicalInstitutionID;
                indata.office_name = MedicalInstitutionName;

                // The "02122" type is used only when the shell settings exist, IsUseYbRx is on and
                // para carries non-blank RxSpdInfo. Any missing piece gives "02121".
                bool isRxYb = ManagementGlobal.ShellContext?.Settings != null
                    && ManagementGlobal.ShellContext.Settings.IsUseYbRx
                    && para != null
                    && !string.IsNullOrWhiteSpace(para.RxSpdInfo);
                indata.business_type = isRxYb ? "02122" : "02121";//慢特病认定传02121,正常就诊传02122
                indata.device_type = "";

                DtoParam_SiChuan sIChuanParam = new DtoParam_SiChuan();
                sIChuanParam.tran_no = "2102A";
                sIChuanParam.tran_time = DateTime.Now.ToString("yyyyMMddHHmmss");
                sIChuanParam.data = indata;

                JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore
                };
                var dataJson = JsonConvert.SerializeObject(sIChuanParam, jsonSerializerSettings); //参数数据

                string result = "";
                ScybCall("2102A", dataJson, ref result);

                var data = JsonConvert.DeserializeObject<ReadYBCardResult_SiChuan>(result);
                if (data == null)
                {
                    para.Error = "调用安全控件2102A接口失败！";
                    error = para.Error;
                    return false;
                }
                if (data.code == "-1")
                {
                    para.Error = "医保安全控件2102A接口调用异常，接口返回信息： \r\n" + data.message + "\r\n详细信息：" + dataJson;
                    error = para.Error;
                    return false;
                }

                if (data.data == null)
                {
                    para.Error = "医保安全控件2102A接口返回信息异常！\r\n" + result;
                    error = para.Error;
                    return false;
                }

                // These certificate fields are what later calls read from para; for example,
                // mdtrt_cert_no becomes pw_ecToken in Post's envelope and ecToken in NotcPwdCheck.
                para.mdtrt_cert_type = data.data.mdtrt_cert_type;
                para.mdtrt_cert_no = data.data.mdtrt_cert_no;
                para.psn_cert_type = data.data.psn_cert_type;
                para.certno = data.data.certno;
                para.card_sn = data.data.card_sn;
                para.Name = data.data.psn_name;
                // The card's insured-place code replaces para's value only when non-blank, so an
                // earlier value survives an empty field.
                if (!string.IsNullOrWhiteSpace(data.data.insuplc_admdvs))
                {
                    para.insuplc_admdvs = data.data.insuplc_admdvs;
                }

                info = new ReadYBCardResult();
                info.psn_cert_type = data.data.psn_cert_type;
                info.certno = data.data.certno;
                info.psn_name = data.data.psn_name;
                info.cardno = data.data.card_no;
                info.card_sn = data.data.card_sn;
                // card_token from the reply is exposed as ecToken.
                info.ecToken = data.data.card_token;
                error = "";
                return true;
            }
            catch (Exception ex)
            {
                // Unexpected exceptions, including unparsable reply JSON, are logged and reported
                // the same way as the other failures.
                ErrorHandler.LogError("SiChuanSiChannel ReadYBCard ", ex.ToString(), ex);
                para.Error = "安全控件读卡失败！\r\n" + ex.Message;
                error = para.Error;
                info = null;
                return false;
            }

        }


        /// <summary>
        /// Reads the card through ReadYBCard and copies its fields into a ReadIDCardResult, so both
        /// card kinds share the 2102A path. error is whatever ReadYBCard produced.
        /// </summary>
        public override bool ReadIDCard(ref SiInterfaceParameter para, out ReadIDCardResult info, out string error)
        {
            if (!ReadYBCard(ref para, out ReadYBCardResult result, out error) || result == null)
            {
                info = null;
                return false;
            }
            info = new ReadIDCardResult();
            info.psn_cert_type = result.psn_cert_type;
            info.certno = result.certno;
            info.psn_name = result.psn_name;
            info.cardno = result.cardno;
            info.card_sn = result.card_sn;
            info.ecToken = result.ecToken;
            return true;
        }

        /// <summary>
        /// Decodes an electronic voucher QR code by sending an ec.query request through
        /// NationEcTrans to the CountryQrCodeUrl setting. Success needs status "0000", non-empty
        /// output, and a reply whose code parses to 0 with non-empty data. ecToken then fills both
        /// cardno and ecToken, the certificate type is fixed to "01", and the token is stored in
        /// para.NotcToken.
        /// </summary>
        public override bool ReadQRCode(ref SiInterfaceParameter para, out ReadQrCodeResult info, out string error)
        {
            StringBuilder url = new StringBuilder(ManagementGlobal.ShellContext?.Settings != null ? ManagementGlobal.ShellContext.Settings.CountryQrCodeUrl : string.Empty);
            // Both buffers start with a capacity of 10240 characters for the native call to write
            // into.
            StringBuilder inDta = new StringBuilder(10240);
            StringBuilder outData = new StringBuilder(10240);
            string jsonOut = "";
            try
            {
                // 构造请求json字符串
                NationEcTransParam nationEcTransParam = new NationEcTransParam();
                NationEcTransParamDetail nationEcTransParamD = new NationEcTransParamDetail();
                nationEcTransParamD.businessType = "02121";   //02121 门诊挂号
                nationEcTransParamD.deviceType = "";  //客户端电脑名称
                nationEcTransParamD.officeId = MedicalInstitutionID;   //科室 id
                nationEcTransParamD.officeName = MedicalInstitutionName; //科室名称
                nationEcTransParamD.operatorId = "000000";      //操作人 id
                nationEcTransParamD.operatorName = "管理员";         //操作人姓名
                nationEcTransParamD.orgId = MedicalInstitutionID;       //医药机构代码
                nationEcTransParam.data = nationEcTransParamD;
                nationEcTransParam.orgId = MedicalInstitutionID;      //医药机构代码
                nationEcTransParam.transType = "ec.query";        //读取二维码信息

                string jsonInput = JsonConvert.SerializeObject(nationEcTransParam);

                inDta.Append(jsonInput);

                // The URL check comes after the request is built but before anything is sent. An
                // empty setting or missing shell settings both end here, with error set but
                // para.Error untouched.
                if (string.IsNullOrWhiteSpace(url.ToString()))
                {
                    error = "电子凭证解码地址未配置。";
                    info = null;
                    return false;
                }

                ErrorHandler.YBLog($"{url}SiChuanSiChannel ReadQRCode 电子凭证扫码请求入参：", jsonInput);

                // The returned pointer is read as an ANSI string. Any value other than "0000"
                // fails, and the output buffer text is appended to the error message.
                var Result = Marshal.PtrToStringAnsi(NationEcTransNative(url, inDta, outData));
                if (Result != "0000")
                {
                    error = "读电子凭证失败：" + Result?.ToString() + "。" + outData.ToString();
                    info = null;
                    return false;
                }


                if (string.IsNullOrWhiteSpace(outData.ToString()))
                {
                    error = "读电子凭证没有获取到相关信息。";
                    info = null;
                    return false;
                }
                jsonOut = outData.ToString();

                info = new ReadQrCodeResult();
                ErrorHandler.YBLog("SiChuanSiChannel ReadQRCode 电子凭证扫码返回出参：", "", jsonOut);

                JObject result = JObject.Parse(jsonOut);
                // int.Parse throws on a non-numeric code, which falls into the catch below with
                // the same failure message.
                if (result["code"] != null && result["data"] != null && !string.IsNullOrWhiteSpace(result["data"].ToString()) && int.Parse(result["code"].ToString()) == 0)
                {
                    // A missing ecToken, userName or idNo key makes the indexer return null and
                    // ToString throw, which also lands in the catch.
                    info.cardno = result["data"]["ecToken"].ToString();
                    info.ecToken = result["data"]["ecToken"].ToString();
                    info.psn_name = result["data"]["userName"].ToString();
                    info.certno = result["data"]["idNo"].ToString();
                    info.card_sn = "";
                    info.psn_cert_type = "01";
                    para.NotcToken = info.ecToken;
                    error = "";
                    return true;
                }
                else
                {
                    ErrorHandler.LogError("SiChuanSiChannel 获取电子凭证失败！", jsonOut, new Exception());
                    para.Error = "读取电子凭证失败！\r\n" + jsonOut;
                    error = "读取电子凭证失败！\r\n" + jsonOut;
                    info = null;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // jsonOut is still empty here if the failure happened before the reply was read,
                // so the message then carries no reply text.
                ErrorHandler.LogError("SiChuanSiChannel 获取电子凭证失败！", jsonOut, ex);
                para.Error = "读取电子凭证失败！\r\n" + jsonOut;
                error = "读取电子凭证失败！\r\n" + jsonOut;
                info = null;
                return false;
            }

        }

        /// <summary>
        /// Always fails with a fixed message and null info; QR decoding in this channel is done by
        /// ReadQRCode.
        /// </summary>
        public override bool NationEcTrans(ref SiInterfaceParameter para, out ReadQrCodeResult info, out string error)
        {
            error = "四川未实现电子凭证解码（NationEcTrans）。";
            info = null;
            return false;
        }


        /// <summary>
        /// InitCardBus, VerifyPIN, ChangePIN, VerifyPass and ChangePass all succeed at once with
        /// empty info and do no work in this channel.
        /// </summary>
        public override bool InitCardBus(ref SiInterfaceParameter para, out string info)
        {
            info = "";
            return true;
        }

        public override bool VerifyPIN(ref SiInterfaceParameter para, out string info)
        {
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

        /// <summary>
        /// Asks the NationEcTrans library to check a voucher's offline password at QrCodeUrl, using
        /// the identity and token that ReadYBCard copies into para. The native status return is
        /// ignored, and only the output JSON decides: success needs pwdFlag equal to "1". Any other
        /// or unparsable reply ends false, with para.Error and error holding the raw output.
        /// </summary>
        public override bool NotcPwdCheck(ref SiInterfaceParameter para, out NationEcTransPwdCheckResult info, out string error)
        {
            string jsonOut = "";
            try
            {
                StringBuilder url = new StringBuilder(QrCodeUrl);
                StringBuilder inDta = new StringBuilder(10240);
                StringBuilder outData = new StringBuilder(10240);
                NationEcTransParam nationEcTransParam = new NationEcTransParam();
                NationEcTransParamPwdCheck nationEcTransParamD = new NationEcTransParamPwdCheck();
                nationEcTransParamD.orgId = MedicalInstitutionID;
                nationEcTransParamD.idNo = para.certno;
                nationEcTransParamD.idType = para.psn_cert_type;
                nationEcTransParamD.userName = para.Name;
                nationEcTransParamD.businessType = "02122";//二维码 chuan。此处特殊 这边不要改
                nationEcTransParamD.ecToken = para.mdtrt_cert_no;
                nationEcTransParamD.operatorId = MedicalInstitutionID;
                nationEcTransParamD.operatorName = MedicalInstitutionName;
                nationEcTransParamD.officeId = "000000";
                nationEcTransParamD.officeName = "管理员";
                nationEcTransParamD.mdtrtCertType = para.mdtrt_cert_type;
                nationEcTransParamD.extData = "";//诊点代码 已废弃
                nationEcTransParam.data = nationEcTransParamD;
                nationEcTransParam.orgId = MedicalInstitutionID;
                nationEcTransParam.transType = "cn.nhsa.ec.pwd";//凭证线下密码核验

                string jsonInput = JsonConvert.SerializeObject(nationEcTransParam);

                ErrorHandler.YBLog("SiChuanSiChannel NotcPwdCheck 电子凭证密码核验请求参数：", jsonInput, "");

                inDta.Append(jsonInput);
                NationEcTransNative(url, inDta, outData);

                jsonOut = outData.ToString();

                ErrorHandler.YBLog("SiChuanSiChannel NotcPwdCheck 电子凭证密码核验返回参数：", "", jsonOut);

                JObject result = JObject.Parse(jsonOut);
                info = new NationEcTransPwdCheckResult();
                if (result["pwdFlag"] != null && result["pwdFlag"].ToString() == "1")
                {
                    info.pwdFlag = result["pwdFlag"].ToString();
                    // ecToken and extra default to empty strings when the reply lacks them.
                    info.ecToken = result["ecToken"] == null ? "" : result["ecToken"].ToString();
                    info.extra = result["extra"] == null ? "" : result["extra"].ToString();
                    error = "";
                    return true;
                }
                else
                {
                    ErrorHandler.LogError("SiChuanSiChannel 医保电子凭证密码核验失败01！", jsonOut, new Exception());
                    para.Error = "医保电子凭证线下密码核验失败！\r\n" + jsonOut;
                    error = "医保电子凭证线下密码核验失败！\r\n" + jsonOut;
                    info = null;
                    return false;
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.LogError("SiChuanSiChannel 医保电子凭证密码核验失败02！", jsonOut, ex);
                para.Error = "医保电子凭证线下密码核验失败！\r\n" + jsonOut;
                error = "医保电子凭证线下密码核验失败！\r\n" + jsonOut;
                info = null;
                return false;
            }
        }

        /// <summary>
        /// Returns an empty string without sending anything.
        /// </summary>
        public override string NotcOnlinePost(object input, string infno, ref SiInterfaceParameter para)
        {
            return "";
        }

        /// <summary>
        /// Prints the settlement receipt directly to the PrintName_YB printer, unless that name is
        /// "无", using the template under Resources\ReportTemplates. A missing template is logged
        /// and nothing prints. Each source is registered as a one-item list, except setldetail and
        /// detlcutinfo, which are passed as held in para. Exceptions are logged, not rethrown.
        /// </summary>
        public override void Print(ref SiInterfaceParameter para)
        {
            try
            {
                if (GlobalSale.GetInstance().PrintName_YB == "无")
                {
                    return;
                }

                var report = new Report();
                string YBReportStr = Path.Combine(Application.StartupPath, "Resources", "ReportTemplates", "医保小票.frx");
                if (!File.Exists(YBReportStr))
                {
                    ErrorHandler.LogError("SiChuanSiChannel Print", "缺少医保小票模板：" + YBReportStr, new Exception());
                    return;
                }
                report.Load(YBReportStr);
                report.PrintSettings.Printer = GlobalSale.GetInstance().PrintName_YB;
                List<setlinfo_2102> setlinfo2102s = new List<setlinfo_2102>();
                if (para.setlinfo != null)
                {
                    // Codes are replaced by their labels in place on para.setlinfo, so a later
                    // RePrint with the same object passes labels, not codes, to
                    // GetYbDictionaryLabel.
                    para.setlinfo.psn_type = GetYbDictionaryLabel("psn_type", para.setlinfo.psn_type);
                    para.setlinfo.clr_type = GetYbDictionaryLabel("clr_type", para.setlinfo.clr_type);
                    para.setlinfo.gend = GetYbDictionaryLabel("gend", para.setlinfo.gend);
                    para.setlinfo.clr_way = GetYbDictionaryLabel("clr_way", para.setlinfo.clr_way);
                }
                // setlinfo is added even when null, giving the report a one-item list that holds
                // null.
                setlinfo2102s.Add(para.setlinfo);
                List<print_entinfo> print_entinfos = new List<print_entinfo>();
                print_entinfos.Add(para.print_entinfo);
                List<insuinfo> insuinfos = new List<insuinfo>();
                insuinfos.Add(para.insuinfo);
                report.RegisterData(setlinfo2102s, "结算信息");
                report.RegisterData(para.setldetail, "结算基金分项信息");
                report.RegisterData(para.detlcutinfo, "明细分割信息");
                report.RegisterData(print_entinfos, "定点信息");
                report.RegisterData(insuinfos, "参保信息");
                report.Print();
            }
            catch (Exception ex)
            {
                ErrorHandler.LogError("SiChuanSiChannel Print ", "医保结算小票打印失败！" + ex.ToString(), ex);
            }
        }

        /// <summary>
        /// 重打小票
        /// </summary>
        /// <param name="para"></param>
        public override void RePrint(ref SiInterfaceParameter para)
        {
            // Runs Print on the same parameter object, including its in-place label conversion.
            Print(ref para);
        }

        /// <summary>
        /// Builds the refund receipt for the PrintName_YB2 printer and opens it with Show rather
        /// than printing directly. A message box appears and the method stops when the template is
        /// missing, or when the stored personal-info reply cannot be used: it fails to parse, has a
        /// nonzero infcode, or lacks a row for the recorded insutype. With no stored reply, an
        /// empty insuinfo_print is still registered.
        /// </summary>
        public override void PrintSaleReturn(ref SiInterfaceParameter para)
        {
            try
            {
                if (GlobalSale.GetInstance().PrintName_YB2 == "无")
                {
                    return;
                }

                var YBReportStr = Path.Combine(Application.StartupPath, "Resources", "ReportTemplates", "医保退费小票.frx");
                if (!File.Exists(YBReportStr))
                {
                    System.Windows.Forms.MessageBox.Show("打印退费小票失败！缺少必要的打印模板！");
                    return;
                }
                var report = new Report();
                report.Load(YBReportStr);
                report.PrintSettings.Printer = GlobalSale.GetInstance().PrintName_YB2;
                List<setlinfo_2102> setlinfo2102s = new List<setlinfo_2102>();
                if (para.PrintSaleReturnInfo != null && para.PrintSaleReturnInfo.setlinfo != null)
                {
                    para.PrintSaleReturnInfo.setlinfo.psn_type = GetYbDictionaryLabel("psn_type", para.PrintSaleReturnInfo.setlinfo.psn_type);
                    para.PrintSaleReturnInfo.setlinfo.clr_type = GetYbDictionaryLabel("clr_type", para.PrintSaleReturnInfo.setlinfo.clr_type);
                    para.PrintSaleReturnInfo.setlinfo.gend = GetYbDictionaryLabel("gend", para.PrintSaleReturnInfo.setlinfo.gend);
                    para.PrintSaleReturnInfo.setlinfo.clr_way = GetYbDictionaryLabel("clr_way", para.PrintSaleReturnInfo.setlinfo.clr_way);
                    setlinfo2102s.Add(para.PrintSaleReturnInfo.setlinfo);
                }
                // The institution block is rebuilt from configuration and also replaces
                // para.print_entinfo as seen by the caller.
                print_entinfo print_Entinfo = new print_entinfo();
                print_Entinfo.MedicalInstitutionID = MedicalInstitutionID;
                print_Entinfo.MedicalInstitutionName = MedicalInstitutionName;
                para.print_entinfo = print_Entinfo;
                List<print_entinfo> print_entinfos = new List<print_entinfo>();
                print_entinfos.Add(para.print_entinfo);
                insuinfo_print insuinfo1 = new insuinfo_print();
                if (para.PrintSaleReturnYbBillLog != null && !string.IsNullOrWhiteSpace(para.PrintSaleReturnYbBillLog.PsnInfo_Response))
                {
                    var insutype = para.PrintSaleReturnYbBillLog.insutype;
                    // The stored reply is parsed as a DtoResult_1101, and the insurance row
                    // printed is the one whose insutype equals the one recorded with the bill.
                    var data = JsonConvert.DeserializeObject<DtoResult<DtoResult_1101>>(para.PrintSaleReturnYbBillLog.PsnInfo_Response);
                    if (data == null || data.output == null || data.output.insuinfo == null || data.infcode != 0)
                    {
                        System.Windows.Forms.MessageBox.Show("退费小票打印失败！\r\n获取相关人员信息失败。");
                        return;
                    }
                    else
                    {
                        // para.Error is cleared once the stored reply is accepted.
                        para.Error = "";
                        // Find takes the first matching row; with none, printing stops.
                        var insuinfo = data.output.insuinfo.Find(it => it.insutype == insutype);
                        if (insuinfo == null)
                        {
                            System.Windows.Forms.MessageBox.Show("退费小票打印失败！\r\n获取相关人员信息失败。");
                            return;
                        }
                        else
                        {
                            insuinfo1.balc = insuinfo.balc;
                            insuinfo1.insutype = insuinfo.insutype;
                            insuinfo1.psn_type = insuinfo.psn_type;
                            insuinfo1.psn_insu_stas = insuinfo.psn_insu_stas;
                            insuinfo1.psn_insu_date = insuinfo.psn_insu_date;
                            insuinfo1.paus_insu_date = insuinfo.paus_insu_date;
                            insuinfo1.cvlserv_flag = insuinfo.cvlserv_flag;
                            insuinfo1.insuplc_admdvs = insuinfo.insuplc_admdvs;
                            insuinfo1.emp_name = insuinfo.emp_name;
                            // Base info is optional; without it, the person fields on the receipt
                            // stay empty.
                            if (data.output.baseinfo != null)
                            {
                                insuinfo1.mdtrt_cert_type = data.output.baseinfo.mdtrt_cert_type;
                                insuinfo1.mdtrt_cert_no = data.output.baseinfo.mdtrt_cert_no;
                                insuinfo1.psn_no = data.output.baseinfo.psn_no;
                                insuinfo1.psn_cert_type = data.output.baseinfo.psn_cert_type;
                                insuinfo1.certno = data.output.baseinfo.certno;
                                insuinfo1.psn_name = data.output.baseinfo.psn_name;
                                insuinfo1.gend = data.output.baseinfo.gend;
                                insuinfo1.naty = data.output.baseinfo.naty;
                                insuinfo1.brdy = data.output.baseinfo.brdy;
                                insuinfo1.age = data.output.baseinfo.age;
                            }
                        }
                    }
                }
                List<insuinfo_print> insuinfos = new List<insuinfo_print>();
                insuinfos.Add(insuinfo1);
                report.RegisterData(setlinfo2102s, "结算信息");
                report.RegisterData(print_entinfos, "定点信息");
                report.RegisterData(insuinfos, "参保信息");
                report.Show();
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so a failed refund receipt never
                // interrupts the caller.
                ErrorHandler.LogError("SiChuanSiChannel PrintSaleReturn ", "医保退费小票打印失败！" + ex.ToString(), ex, true);
            }
        }
    }
}
