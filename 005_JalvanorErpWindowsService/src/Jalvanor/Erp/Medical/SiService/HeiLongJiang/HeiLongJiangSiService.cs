/*
 * Adapts the generic medical-insurance settlement service to one regional channel by overriding
 * its request builders and response handling. Every method passes one `SiInterfaceParameter` by
 * ref. That object carries inputs, results and `para.Error`, and each step returns early once
 * `Error` is non-empty. Patient identification comes first. `Post_1101` reads a QR voucher, ID
 * card or social-security card, checks the password or PIN, and for non-QR cards calls interface
 * 1160 through `GetAuthInfo`. It then stores the certificate fields on `para`, where `Post_2102`
 * picks them up for the drug-sale upload. Reconciliation downloads a settlement file (3261 then
 * 3262) and matches its rows to `para.YbBillLog`. Clearing then totals those rows in `Post_3201`.
 * Pre-settlement rule checks take two calls of `PreCalcSaleDrugAmount`: 3101 raises warnings, and
 * 3103 reports the pharmacist's decision.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Dals.YiBao;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Medical.SiService.Shims;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Models.YiBao.SdkDto.Standard;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml.Linq;
using static Jalvanor.Erp.Dals.Medical.YbAttenLogDal;
using ErrorHandler = Jalvanor.Erp.Medical.SiService.Shims.ErrorHandler;

namespace Jalvanor.Erp.Medical.SiService.HeiLongJiang;

/// <summary>
/// Channel-specific subclass of `MedicalSiService` over an `IMedicalSiChannel`. It reuses the base
/// workflow and replaces individual interface builders, response parsing and reconciliation steps.
/// </summary>
public class HeiLongJiangSiService : MedicalSiService<IMedicalSiChannel>
{
    /// <summary>
    /// Adds no state of its own. Every DAL goes to the base, whose protected members (`si`,
    /// `_systemContext`, `_billLogDal`, `_attenLogDal`, `CurrentUser`) are used throughout this
    /// class.
    /// </summary>
    public HeiLongJiangSiService(IMedicalSiChannel si, ICurrentUser currentUser, ISystemContext systemContext, YbRxBillLogDal rxLogDal,YbDictionaryDal dictDal,YbReversalLogDal reversalLogDal,YbAttenLogDal attenLogDal, GoodsBaseinfoDal goodsBaseinfoDal, YbBillLogDal billLogDal, YbCallLogDal callLogDal, YbLiquidationApplyDal liquidationDal, YbSignInDal signInDal, Yb1301Dal dirWesternDal, Yb1302Dal dirYinpianDal, Yb1306Dal dirConsumablesDal, Yb1309Dal dirOpspdiseDal, SYbdirectoryversionDal dirVersionDal) : base(si, currentUser, systemContext, rxLogDal, dictDal, reversalLogDal, attenLogDal, goodsBaseinfoDal, billLogDal, callLogDal, liquidationDal, signInDal, dirWesternDal, dirYinpianDal, dirConsumablesDal, dirOpspdiseDal, dirVersionDal)
    {
    }

    /// <summary>
    /// Unpacks a standard response envelope in a fixed order: blank text, envelope parse,
    /// `infcode`, missing `output`, optional SM4 decryption, then typed deserialization of
    /// `output`. Every failure returns null and leaves an explanation in `para.Error`. Callers
    /// therefore check `para.Error` first and the null result second.
    /// </summary>
    protected override T? GetOutput<T>(string response, ref SiInterfaceParameter para) where T : class
    {
        // An error already set by the preceding `Post` is kept unchanged, so the first failure in
        // a chain is the one reported.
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
            var result = JsonConvert.DeserializeObject<DtoResult>(response);
            if (result == null)
            {
                para.Error = $"医保接口返回信息异常！\r\n{response}";
                return null;
            }

            // A non-zero `infcode` is a business failure reported by the remote side. The message
            // carries both `err_msg` and the raw response for diagnosis.
            if (result.infcode != 0)
            {
                para.Error = $"医保接口调用异常，接口返回信息： \r\n{result.err_msg}\r\n详细信息：{response}";
                return null;
            }

            if (result.output == null)
            {
                para.Error = $"医保接口返回信息异常！\r\n{response}";
                return null;
            }

            string outputJson;
            // Whether to decrypt is decided from `para.infno`, not from anything in the response.
            // `para` must therefore still name the interface whose response is being parsed.
            if (si.IsEncryption(para.infno))
            {
                outputJson = si.Sm4Decrypt(result.output.ToString(), ref para);
                // A decryption failure may show up either as an empty result or as an error
                // written into `para` by `Sm4Decrypt`. Both cases are replaced with one generic
                // message that points to the error log.
                if (string.IsNullOrWhiteSpace(outputJson) || !string.IsNullOrWhiteSpace(para.Error))
                {
                    para.Error = $"医保接口连接失败，解密失败，请检查错误日志";
                    return null;
                }
            }
            else
            {
                outputJson = result.output.ToString();
            }

            // With `NullValueHandling.Ignore`, JSON nulls leave the target properties at their
            // constructor defaults instead of overwriting them with null.
            var setting = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            };
            
            // `output` is a JSON token, so `ToString()` gives its JSON text, which is parsed again
            // into `T`.
            var output = JsonConvert.DeserializeObject<T>(outputJson, setting);
            if (output == null)
            {
                para.Error = $"医保接口返回信息异常！\r\n{response}";
                return null;
            }

            return output;
        }
        catch (Exception ex)
        {
            // Any exception from either parse step becomes `para.Error` with the full exception
            // text, so this method does not throw for malformed JSON.
            para.Error = $"医保接口返回信息异常！\r\n{ex.ToString()}";
            return null;
        }
    }

    /// <summary>
    /// Sets the card options the base login expects: no card-less mode, PIN change and password
    /// change allowed. It fills default medical-type codes only when the caller left them empty.
    /// `Post_2101` later overwrites both codes unconditionally.
    /// </summary>
    public override string Login(ref SiInterfaceParameter para)
    {
        para.IsAllowNocard = false;
        para.IsAllowChangePIN = true;
        para.IsAllowChangePass = true;
        
        if (string.IsNullOrEmpty(para.med_type_ydgy))
        {
            para.med_type_ydgy = "41";
        }
        
        if (string.IsNullOrEmpty(para.med_type_mtmm))
        {
            para.med_type_mtmm = "140104"; // 门诊特殊病
        }
        return base.Login(ref para);
    }

    /// <summary>
    /// Identifies the patient before settlement. The front end must already have chosen a reading
    /// mode (`IsUseFrmYBOP` plus `OpCardType`), and the reader is initialised before any card
    /// operation. PIN and password changes end here without a 1101 call. The three reading modes
    /// fill a `DtoParam_1101`, verify the password, authenticate through 1160 where needed, copy
    /// the certificate onto `para`, and finally post 1101. Each failure sets `SbPay` to 0 and
    /// returns an empty string.
    /// </summary>
    protected override string Post_1101(ref SiInterfaceParameter para)
    {
        bool s;
        string error = "";

        OperType optype = OperType.医保结算;
        // Without the front-end reading selection no card type is known, so the method stops
        // before touching the reader.
        if (!para.IsUseFrmYBOP)
        {
            para.Error = "请先在前端选择读卡方式（para.OpCardType）并置 IsUseFrmYBOP=true 后重试。";
            para.SbPay = 0;
            return "";
        }
        else
        {
            optype = para.OpCardType;
        }

        s = si.InitCardBus(ref para, out error);
        if (!s)
        {
            para.Error = $"读卡器初始化失败！\r\n{error}";
            para.SbPay = 0;
            return "";
        }

        var info = new DtoParam_1101();

        // PIN change branch. `para.Error` is non-empty on every exit from this branch: on success
        // it holds a completion text. The caller's error path therefore stops the settlement flow
        // and shows that text, while `Output.Message` carries the success note.
        if (optype == OperType.修改PIN)
        {
            string pinError = "";
            bool pinResult = si.ChangePIN(ref para, out pinError);
            if (!pinResult && !string.IsNullOrWhiteSpace(pinError))
            {
                para.Error = $"修改社保卡PIN码失败！{pinError}";
            }
            else if (!pinResult)
            {
                para.Error = $"修改社保卡PIN码失败！";
            }

            if (pinResult)
            {
                para.Output.Message = "修改社保卡PIN码成功。";
            }

            if (string.IsNullOrWhiteSpace(para.Error))
            {
                para.Error = "修改密码已完成。";
            }
            para.SbPay = 0;
            return "";
        }
        else if (optype == OperType.修改密码)
        {
            string pwdError = "";
            // Online password change goes through `ChangeOnlinePassword`, which reads the card
            // itself and calls 1160/1161. It reports through the same completion-text pattern as
            // the PIN branch.
            bool pwdResult = ChangeOnlinePassword(ref para, out pwdError);
            if (!pwdResult && !string.IsNullOrWhiteSpace(pwdError))
            {
                para.Error = $"修改密码失败！{pwdError}";
            }
            else if (!pwdResult)
            {
                para.Error = $"修改密码失败！";
            }

            if (pwdResult)
            {
                para.Output.Message = "修改密码成功。";
            }

            if (string.IsNullOrWhiteSpace(para.Error))
            {
                para.Error = "修改密码已完成。";
            }
            para.SbPay = 0;
            return "";
        }
        else if (optype == OperType.电子凭证)
        {
            var qrInfo = new ReadQrCodeResult();
            s = si.ReadQRCode(ref para, out qrInfo, out error);
            // The reader may report a problem through `para.Error` even when it returns true, so
            // that is checked before the boolean result.
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                para.SbPay = 0;
                return "";
            }

            if (!s || qrInfo == null)
            {
                para.Error = $"读取电子凭证失败！\r\n{error}";
                para.SbPay = 0;
                return "";
            }

            // Certificate type "01" marks the electronic voucher, and its token becomes the
            // certificate number. The insured area from the voucher is stored on `para`. It is the
            // only branch here that sets `insuplc_admdvs`, which is sent with the 1101 request.
            info.mdtrt_cert_type = "01";
            info.mdtrt_cert_no = qrInfo.ecToken;
            info.psn_cert_type = qrInfo.psn_cert_type;
            info.certno = qrInfo.certno;
            info.card_sn = qrInfo.card_sn;
            info.psn_name = qrInfo.psn_name;
            //黑龙江电子凭证
            para.insuplc_admdvs =  qrInfo.insuOrg;

        }
        else if (optype == OperType.身份证读卡)
        {
            var result = new ReadIDCardResult();
            s = si.ReadIDCard(ref para, out result, out error);
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                para.SbPay = 0;
                return "";
            }

            if (!s || result == null)
            {
                para.Error = $"读取身份证信息失败！\r\n{error}";
                para.SbPay = 0;
                return "";
            }

            // Certificate type "02" is the ID card, and the ID number serves as both the
            // certificate number and `certno`.
            info.mdtrt_cert_type = "02";
            info.mdtrt_cert_no = result.certno;
            info.psn_cert_type = result.psn_cert_type;
            info.certno = result.certno;
            info.card_sn = result.card_sn;
            info.psn_name = result.psn_name;
        }
        else if (optype == OperType.社保卡读卡)
        {
            var result = new ReadYBCardResult();
            s = si.ReadYBCard(ref para, out result, out error);
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                para.SbPay = 0;
                return "";
            }

            if (!s || result == null)
            {
                para.Error = $"读取社保卡信息失败！\r\n{error}";
                para.SbPay = 0;
                return "";
            }

            // Certificate type "03" is the social-security card. `mdtrt_cert_no` takes `certno`
            // while `info.certno` takes the card number.
            info.mdtrt_cert_type = "03";
            info.mdtrt_cert_no = result.certno;
            info.psn_cert_type = result.psn_cert_type;
            info.certno = result.cardno;
            info.card_sn = result.card_sn;
            info.psn_name = result.psn_name;

            // `para.INumber` keeps the ID number because `GetAuthInfo` sends it as `real_certno`.
            para.INumber = result.certno;
        }
        else
        {
            para.Error = $"未实现的读卡类型";
            para.SbPay = 0;
            return "";
        }

        // Forcing the flag to true reduces the test to "not a QR voucher". It also makes
        // `Post_2102` skip its own verification, because that method only verifies when this flag
        // is false.
        para.IsVerifyPassBeforeReadcard = true; // 先验密再读卡
        if (para.IsVerifyPassBeforeReadcard && info.mdtrt_cert_type!="01")
        {
            // ID cards are checked with `VerifyPass` and social-security cards with `VerifyPIN`.
            // Any other non-QR type is rejected.
            if (info.mdtrt_cert_type == "02")
            {
                s = si.VerifyPass(ref para, out error);
                if (!s)
                {
                    para.Error = $"读卡器验证密码失败！\r\n读卡器返回信息：{error}。";
                    para.SbPay = 0;
                    return "";
                }
            }

            else if (info.mdtrt_cert_type == "03")
            {
                s = si.VerifyPIN(ref para, out error);
                if (!s)
                {
                    para.Error = $"读卡器验证密码失败！\r\n读卡器返回信息：{error}。";
                    para.SbPay = 0;
                    return "";
                }
            }

            else
            {
                para.Error = "无效的读卡类型！";
                para.SbPay = 0;
                return "";
            }
        }

        // For the `IsWgr` case the person certificate type is forced to "07" before
        // authentication, so 1160 receives the overridden value.
        if (para.IsWgr)
        {
            info.psn_cert_type = "07";
        }

        // QR vouchers skip the 1160 authentication and keep the values read from the voucher. Card
        // reads are replaced by the identity that 1160 returns.
        if (info.mdtrt_cert_type != "01")
        {
            var baseInfo = GetAuthInfo(ref para, info);
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                para.SbPay = 0;
                return "";
            }

            if (baseInfo == null)
            {
                para.Error = "获取人员参保信息失败！";
                para.SbPay = 0;
                return "";
            }

            info.mdtrt_cert_type = baseInfo.mdtrt_cert_type;
            info.mdtrt_cert_no = baseInfo.mdtrt_cert_no;
            info.psn_cert_type = baseInfo.psn_cert_type;
            info.certno = baseInfo.certno;
            // `card_sn` keeps the value read from the card; only the other fields come from the
            // authentication result.
            info.card_sn = info.card_sn;
            info.psn_name = baseInfo.psn_name;
        }

        // These three fields are what `Post_2102` later sends as the certificate of the sale, so
        // they must be set before that call.
        para.mdtrt_cert_type = info.mdtrt_cert_type;
        para.mdtrt_cert_no = info.mdtrt_cert_no;
        para.card_sn = info.card_sn;

        var s2 = new DtoParamInput();
        s2.data = info;
        // A null insured area is sent as an empty string.
        return si.Post(s2, "1101", para.sign_no, para.insuplc_admdvs ?? "", ref para);
    }

    /// <summary>
    /// Formats each byte as two hexadecimal digits and lowercases the whole string. For example,
    /// bytes `{0x0A, 0xFF}` give "0AFF", which becomes "0aff". An empty array yields an empty
    /// string.
    /// </summary>
    public string ToHexStrFromByte(byte[] byteDatas)
    {
        StringBuilder builder = new StringBuilder();
        for (int i = 0; i < byteDatas.Length; i++)
        {
            builder.Append(string.Format("{0:X2}", byteDatas[i]));
        }
        return builder.ToString().Trim().ToLower();
    }

    /// <summary>
    /// Authenticates a person through interface 1160 and returns its `baseinfo`. When the channel
    /// reports `IsAuthBy10000`, the card password is sent as a lowercase-hex SM3 digest; otherwise
    /// `card_pwd` is sent empty. Both `Post_1101` and `ChangeOnlinePassword` use the result to
    /// replace the identity they read from the card.
    /// </summary>
    public baseinfo GetAuthInfo(ref SiInterfaceParameter para, DtoParam_1101 info)
    {
        string password = para.Password ?? "";
        string encryptedPassword = "";
        if (si.IsAuthBy10000())
        {
            // A null `para.Password` is hashed as the empty string, so a digest is still produced
            // and sent.
            byte[] inData = Encoding.UTF8.GetBytes(password);
            byte[] hashedBytes = si.Sm3Hash(inData);
            encryptedPassword = this.ToHexStrFromByte(hashedBytes);
            // `Sm3Hash` may report its failure through `para.Error`, so that is checked alongside
            // an empty digest.
            if (string.IsNullOrWhiteSpace(encryptedPassword) || !string.IsNullOrWhiteSpace(para.Error))
            {
                para.Error = $"医保接口连接失败，密码签名失败，请检查错误日志";
                return null;
            }
        }
        
        var param = new DtoPrarm_10000();
        param.mdtrt_cert_type = info.mdtrt_cert_type;
        param.mdtrt_cert_no = info.mdtrt_cert_no;
        param.card_sn = info.card_sn;
        param.card_pwd = encryptedPassword;
        param.psn_cert_type = info.psn_cert_type;
        param.certno = info.certno;
        // `real_certno` comes from `para.INumber`. Callers set it from the card's ID number before
        // calling here.
        param.real_certno = para.INumber;
        param.card_lv = "";
        param.psn_name = info.psn_name;
        param.extra = "";
        var s = new DtoParamInput();
        s.data = param;

        // Interface 1160 is posted with an empty insured-area code, unlike 1101, which passes
        // `insuplc_admdvs`.
        var output = si.Post(s, "1160", para.sign_no, "", ref para);
        if (!string.IsNullOrWhiteSpace(para.Error))
        {
            return null;
        }

        if (string.IsNullOrWhiteSpace(output))
        {
            para.Error = $"医保接口返回信息异常！";
            return null;
        }

        // Whether `GetOutput` fails by returning null or by setting `para.Error`, the caller sees
        // the same "cannot parse authentication" message with the raw output attached.
        var dto = GetOutput<DtoResult_10000>(output, ref para);
        if (dto == null || dto.baseinfo == null)
        {
            para.Error = $"解析医保鉴权信息失败！\r\n详细信息：\r\n{output}";
            return null;
        }

        if (!string.IsNullOrWhiteSpace(para.Error))
        {
            para.Error = $"解析医保鉴权信息失败！\r\n详细信息：\r\n{output}";
            return null;
        }
        return dto.baseinfo;
    }

    /// <summary>
    /// Changes the online password over 1161. It requires a non-blank new password and reads the
    /// social-security card. If an old password is given, it is first proven through a 1160
    /// authentication and the operation type is "02"; with no old password the type is "01". The
    /// outcome is mirrored in the return value, `error` and `para.Error`. Success requires
    /// `returninfo.msg_code` "01".
    /// </summary>
    public bool ChangeOnlinePassword(ref SiInterfaceParameter para, out string error)
    {
        error = string.Empty;
        var oldPassword = para.Password ?? string.Empty;
        var newPassword = para.NewPassword ?? string.Empty;
        
        if (string.IsNullOrWhiteSpace(newPassword))
        {
            para.Error = "新密码不能为空！";
            error = para.Error;
            return false;
        }

        ReadYBCardResult? cardInfo = null;
        var readResult = si.ReadYBCard(ref para, out cardInfo, out error);
        if (!string.IsNullOrWhiteSpace(para.Error))
        {
            error = para.Error;
            return false;
        }
        if (!readResult || cardInfo == null)
        {
            para.Error = $"读取社保卡信息失败！\r\n{error}";
            error = para.Error;
            return false;
        }

        var authInfo = new DtoParam_1101
        {
            mdtrt_cert_type = "03",
            mdtrt_cert_no = cardInfo.certno,
            psn_cert_type = cardInfo.psn_cert_type,
            certno = cardInfo.cardno,
            card_sn = cardInfo.card_sn,
            psn_name = cardInfo.psn_name
        };
        // Set before `GetAuthInfo` because 1160 sends it as `real_certno`.
        para.INumber = cardInfo.certno;

        var param = new DtoPrarm_10001();
        string optType;
        // Authentication uses `para.Password`, which is the old password here. Any failure of that
        // step is therefore reported as a wrong old password, together with the underlying error.
        if (!string.IsNullOrWhiteSpace(oldPassword))
        {
            var baseInfo = GetAuthInfo(ref para, authInfo);
            if (!string.IsNullOrWhiteSpace(para.Error))
            {
                para.Error = $"输入的旧密码不正确！\r\n{para.Error}";
                error = para.Error;
                return false;
            }
            if (baseInfo == null)
            {
                para.Error = "输入的旧密码不正确！\r\n获取人员参保信息失败！";
                error = para.Error;
                return false;
            }

            param.mdtrt_cert_type = baseInfo.mdtrt_cert_type;
            // In both branches `certno` is the card's ID number, not the card number that
            // `authInfo.certno` holds.
            param.certno = cardInfo.certno;
            param.psn_name = baseInfo.psn_name;
            optType = "02";
        }
        else
        {
            param.mdtrt_cert_type = authInfo.mdtrt_cert_type;
            param.certno = cardInfo.certno;
            param.psn_name = authInfo.psn_name;
            optType = "01";
        }

        param.opt_type = optType;
        // Both passwords are sent as entered; they do not pass through the SM3 step that
        // `GetAuthInfo` applies.
        param.card_pwd_old = oldPassword;
        param.card_pwd_new = newPassword;

        var s = new DtoParamInput();
        s.data = param;
        var output = si.Post(s, "1161", para.sign_no, "", ref para);
        if (!string.IsNullOrWhiteSpace(para.Error))
        {
            error = para.Error;
            return false;
        }

        if (string.IsNullOrWhiteSpace(output))
        {
            para.Error = "医保接口返回信息异常！";
            error = para.Error;
            return false;
        }

        var dto = GetOutput<DtoResult_10001>(output, ref para);
        // Only `msg_code` "01" counts as success. A missing `returninfo` or any other code fails
        // with the raw output shown.
        if (dto == null || dto.returninfo == null || dto.returninfo.msg_code != "01")
        {
            para.Error = $"修改线上密码失败！\r\n详细信息：\r\n{output}";
            error = para.Error;
            return false;
        }

        if (!string.IsNullOrWhiteSpace(para.Error))
        {
            para.Error = $"修改线上密码失败！\r\n详细信息：\r\n{output}";
            error = para.Error;
            return false;
        }

        error = string.Empty;
        return true;
    }

    /// <summary>
    /// Sets the medical-type codes unconditionally before the base 2101 request, overriding any
    /// value from `Login`. `IsTb` switches the special-disease code to "140201", and `IsPtmz`
    /// switches the pharmacy code to "11".
    /// </summary>
    protected override string Post_2101(ref SiInterfaceParameter para, DtoOutput_5301? feedetail = null)
    {
        para.med_type_ydgy = "41";
        para.med_type_mtmm = "140104"; // 门诊特殊病
        if (para.IsTb)
        {
            para.med_type_mtmm = "140201"; // 门诊特殊病
        }

        if (para.IsPtmz)
        {
            para.med_type_ydgy = "11";
        }
        
        return base.Post_2101(ref para, feedetail);
    }

    /// <summary>
    /// Builds and posts the 2102 drug-sale upload. It re-initialises the reader and verifies the
    /// password when that was not done during 1101. It then writes one detail per sale line with
    /// trace codes, and puts the totals and trace counts on the header. The certificate fields come
    /// from what `Post_1101` stored on `para`.
    /// </summary>
    protected override string Post_2102(ref SiInterfaceParameter para)
    {
        string error = "";

        if (!si.InitCardBus(ref para, out error))
        {
            para.Error = $"读卡器初始化异常，需要重新启动读卡程序！\r\n详细信息：{error}";
            para.SbPay = 0;
            return "";
        }

        // After `Post_1101` this flag is true, so the block only runs when `para` reaches here
        // with the flag false and a non-QR certificate.
        if (!para.IsVerifyPassBeforeReadcard && para.mdtrt_cert_type != "01")
        {
            if (para.mdtrt_cert_type == "02")
            {
                if (!si.VerifyPass(ref para, out error))
                {
                    para.Error = $"读卡器验证密码失败！\r\n读卡器返回信息：{error}。";
                    para.SbPay = 0;
                    return "";
                }
            }
            else if (para.mdtrt_cert_type == "03")
            {
                if (!si.VerifyPIN(ref para, out error))
                {
                    para.Error = $"读卡器验证密码失败！\r\n读卡器返回信息：{error}。";
                    para.SbPay = 0;
                    return "";
                }
            }
        }

        // `begntime` and each detail's `fee_ocur_time` use the local clock at the moment of
        // upload.
        var info = new DtoParam_2102_Main()
        {
            psn_no = para.PersonalCode,
            mdtrt_cert_type = para.mdtrt_cert_type,
            mdtrt_cert_no = para.mdtrt_cert_no,
            begntime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
            insutype = para.insutype,
            dise_codg = para.dise_codg,
            dise_name = para.dise_name,
            acct_used_flag = para.acct_used_flag,
            med_type = para.med_type,
            psn_name = para.Name,
        };

        decimal countyOccurrence = 0, mtOccurrence = 0;
        decimal sumAmount = 0;
        var details = new List<DtoParam_2102_Detail>();
        int i = 0;
        
        foreach (var sale in para.saleList)
        {
            i += 1;
            DtoParam_2102_Detail detail = new ();
            // The fee-detail serial is the first 30 characters of the sale line's `Id` text. Every
            // line of `para.saleList` is treated as a `SaleListDto`.
            detail.feedetl_sn = (sale as SaleListDto)!.Id.ToString().Substring(0,30) ?? i.ToString();

            // `RxSpdInfo` is split on '-', and its last two parts are taken as prescription number
            // and check serial. For example "A-B-R12-S34" gives rxno "R12" and serial "S34". Both
            // are stored on `para`, and `Post_3101_3102` prefers `HiRxno` as the prescription id.
            if (!string.IsNullOrWhiteSpace(para.RxSpdInfo))
            {
                var rxspdArr = para.RxSpdInfo.Split('-');
                var rxno = rxspdArr[rxspdArr.Length - 2];
                var spdNo = rxspdArr[rxspdArr.Length - 1];
                detail.rxno = rxno;
                detail.rx_circ_flag = "1";
                para.HiRxno = rxno;
                para.RxChkBizSn = spdNo;
            }
            else if (para.rx_circ_flag == "1" && !string.IsNullOrWhiteSpace(para.HiRxno))
            {
                detail.rxno = para.HiRxno;
                detail.rx_circ_flag = "1";
            }
            else
            {
                detail.rxno = para.SaleNo;
                detail.rx_circ_flag = "0";
            }
            detail.fee_ocur_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            detail.med_list_codg = (sale as SaleListDto)!.ProjectCode;
            detail.medins_list_codg = (sale as SaleListDto)!.GoodCode;
            detail.cnt = (decimal)(sale as SaleListDto)!.Quantity; 
            // Price is rounded to 6 decimals and the line amount to 2, with the default
            // `Math.Round`, which rounds midpoints to even. For example, `cnt` 3 × `pric` 1.333333
            // = 3.999999 gives 4.00.
            detail.pric = Math.Round((sale as SaleListDto)!.SalePrice, 6);
            detail.det_item_fee_sumamt = Math.Round(detail.cnt * detail.pric, 2);
            detail.sin_dos_dscr = "";
            detail.used_frqu_dscr = "";
            detail.prd_days = 0;
            detail.medc_way_dscr = "";
            
            if (!string.IsNullOrEmpty(para.YsNo))
            {
                detail.bilg_dr_codg = para.YsNo;
                detail.bilg_dr_name = para.YsName;
            }
            else
            {
                detail.bilg_dr_codg = "";
                detail.bilg_dr_name = "";
            }

            detail.tcmdrug_used_way = "";

            var drugInfos = new List<drugtracinfo>();
            var monCodeSource = (sale as SaleListDto)!.MonCodeList;
            var monCodeCount = monCodeSource == null ? 0 : monCodeSource.Count;
            // Each trace code becomes one `drugtracinfo` carrying the line's serial. `trdn_flag`
            // is "1" for split-dispensed lines and "0" otherwise.
            if (monCodeSource != null && monCodeCount > 0)
            {
                foreach (var code in monCodeSource)
                {
                    drugInfos.Add(new drugtracinfo()
                    {
                        feedetl_sn = detail.feedetl_sn,
                        drug_trac_codg = code.MonCode,
                        trdn_flag = ((sale as SaleListDto)!.IsChaiLing ? "1" : "0")
                    });
                }

                // Trace counts include only non-split lines. Western and patent drugs add to the
                // minimum-package count and medical devices add to the consumables count; other
                // types add nothing. For example, two codes on a western-drug line and one on a
                // device line give 2 and 1.
                if ((sale as SaleListDto)!.IsChaiLing == false)
                {
                    if ((sale as SaleListDto)!.GoodType == GoodsType.西药 || (sale as SaleListDto)!.GoodType == GoodsType.中成药)
                    {
                        countyOccurrence += monCodeCount;
                    }
                    else if ((sale as SaleListDto)!.GoodType == GoodsType.医疗器械)
                    {
                        mtOccurrence += monCodeCount;
                    }
                }
            }
            detail.drug_trac_info = drugInfos;
            details.Add(detail);
            
            // The header total is the sum of the already rounded line amounts, so it matches the
            // details exactly.
            sumAmount += detail.det_item_fee_sumamt;
        }

        info.medfee_sumamt = sumAmount;
        info.minpacunt_drug_trac_cnt = countyOccurrence;
        info.mcs_trac_cnt = mtOccurrence;

        var s = new DtoParamInput();
        // Interface 2102 carries its payload in `druginfo` and `drugdetail` instead of `data`.
        s.druginfo = info;
        s.drugdetail = details;
        // When settle-time logging is enabled, the start and end of the post are written through
        // the error logger as timing markers.
        if (_systemContext.Settings.IsUseSettleTimeLog)
            ErrorHandler.LogError("MedicalSiService 2102", " 开始Post请求！", null, false);
        var output = si.Post(s, "2102", para.sign_no, para.insuplc_admdvs, ref para);
        if (_systemContext.Settings.IsUseSettleTimeLog)
            ErrorHandler.LogError("MedicalSiService 2102", " 结束Post请求！", null, false);
        return output;
    }

    /// <summary>
    /// For non-QR certificates `si.IsAuthBy10000()` is invoked before the base calculation, though
    /// its result is not read here. The mixed-settlement option is copied from settings onto
    /// `para`.
    /// </summary>
    public override decimal CalcSaleDrugAmountY(ref SiInterfaceParameter para)
    {
        if (para.mdtrt_cert_type != "01")
        {
            si.IsAuthBy10000();
        }
        para.IsUseMixedSettle = _systemContext.Settings.IsUseMixedSettle;

        return base.CalcSaleDrugAmountY(ref para);
    }

    /// <summary>
    /// Requests the statement file for a clearing type and date range (yyyy-MM-dd). It is posted as
    /// interface 3261 with no sign number or area code.
    /// </summary>
    protected override string Post_3202(ref SiInterfaceParameter para)
    {
        var param = new DtoParam_3202_Heilongjiang();
        param.startdate = para.StartTime.ToString("yyyy-MM-dd");
        param.enddate = para.EndTime.ToString("yyyy-MM-dd");
        param.clrtype = para.ClrType;

        var s = new DtoParamInput();
        s.data = param;
        return si.Post(s, "3261", "", "", ref para); 
    }

    /// <summary>
    /// Detailed reconciliation runs in four steps: 3261 returns an object key, 3262 downloads that
    /// file, the file text is read, and each row is matched against `para.YbBillLog`. Any step that
    /// fails leaves a message in `para.Error` and stops.
    /// </summary>
    public override void GetDetailItem(ref SiInterfaceParameter para)
    {
        var output = Post_3202(ref para); // 黑龙江
        var result = GetOutput<DtoResult_3202_Heilongjiang>(output,ref para);
        if (!string.IsNullOrWhiteSpace(para.Error))
        {
            para.Error = $"获取详细对账单信息失败！\r\n详细信息：{para.Error}";
            return;
        }
        if (result == null)
        {
            para.Error =$"获取详细对账单信息失败！\r\n详细信息：{output}";
            return;
        }
        // A response without `ObjectKey` has no file to fetch, so the raw output is reported.
        if (result.ObjectKey == null || string.IsNullOrWhiteSpace(result.ObjectKey))
        {
            para.Error = $"获取详细对账单信息失败！\r\n详细信息：{output}";
            return;
        }
        var param = new DtoParam_9102();
        param.filename = result.ObjectKey;

        var s = new DtoParamInput();
        s.data = param;
        
        var outputstring = "";
        // `DownLoad` returns success and, in `outputstring`, the local file path that
        // `GetAllTextFormZip` then opens.
        var dis = si.DownLoad(s, "3262", para.sign_no, "", ref para, out outputstring);
        if (!dis)
        {
            para.Error = "下载明细对账单失败！";
            return;
        } 
        
        if(outputstring==null)
        {
            para.Error = "下载明细对账单失败！";
            return;
        }

        string zipfile = outputstring;
        var zipcontent = "";
        dis =  GetAllTextFormZip(ref para, zipfile, out zipcontent);
        if (!string.IsNullOrWhiteSpace(para.Error))
        {
            return;
        }
        if (!dis)
        {
            para.Error = "读取下载压缩文件失败！";
            return;
        }
        GetDetailList(ref para, zipcontent);
    }
    //读取本地下载文件内容
    protected override bool GetAllTextFormZip(ref SiInterfaceParameter para, string zipfile, out string content)
    {
        var outputstring = System.IO.File.ReadAllText(zipfile) as string;

        if (!(outputstring != null))
        {
            content = "";
            para.Error = "读取下载文件失败！";
            return false;
        }
        content = outputstring;
        return true;
    }
    
    /// <summary>
    /// Parses the tab-separated statement text into `para.YbBillLog`. Splitting on '\r' and '\n'
    /// separately turns CRLF into empty entries, which the blank check skips. A row with fewer than
    /// 7 fields aborts the whole parse with an error, but rows already processed keep their
    /// updates. `para.listObject` is reset to an empty list; results land in `YbBillLog`.
    /// </summary>
    protected override void GetDetailList(ref SiInterfaceParameter para, string zipcontent)
    {
        var contents = zipcontent.Split(new[] { '\r', '\n' });
        var list = new List<DtoOuuput_3202>();
        para.listObject = new List<object>();
        foreach (var item in contents)
        {
            if (!string.IsNullOrWhiteSpace(item.Trim()))
            {
                var arr = item.Split('\t');
                if (arr.Length < 7)
                {
                    para.Error = $"下载的数据格式错误！\r\n{zipcontent}";
                    return;
                }
                // Column positions used: 0 settlement id, 1 institution settlement id, 2 visit id,
                // 3 person number, 15 total fee, 35 personal-account payment.
                var psnNo = arr[3]; // 人员编号
                var hisNumber = arr[2]; // 就诊ID
                string setl_id = arr[0]; // 结算ID
                var stdMedinsSetlId = arr[1]; // 医药机构结算Id
                string refdSetlFlag = "";
                string stmtRslt = "";
                string memo = "";
                var person = arr[35];
                var feeAmt = arr[15];
                var serialNumber = 0;
                // Rows are matched to local bill logs by settlement id; the first match wins.
                var correspondingData = para.YbBillLog.FirstOrDefault(it => it.setl_id == setl_id);
                if (correspondingData != null)
                {
                    // Amounts are compared as decimals, so "12.50" and "12.5" match. Agreement on
                    // both the account payment and the total fee marks the row as reconciled
                    // ("0").
                    if(Convert.ToDecimal(correspondingData.acct_pay) == Convert.ToDecimal(person) && Convert.ToDecimal(correspondingData.medfee_sumamt) == Convert.ToDecimal(feeAmt) ){
                        stmtRslt = "0";
                    }
                    correspondingData.setl_id = setl_id;
                    correspondingData.mdtrt_id = hisNumber;
                    // `refdSetlFlag` stays empty in this method, so `TryParse` fails and the
                    // refund flag becomes 0.
                    correspondingData.refd_setl_flag = int.TryParse(refdSetlFlag, out serialNumber) ? serialNumber : 0;
                    correspondingData.psn_no = psnNo;
                    correspondingData.medins_setl_id = stdMedinsSetlId;
                    // A log already proven earlier (`YbProofState` 1) keeps result "0". Otherwise
                    // it takes this comparison's result, which is empty on mismatch.
                    if (correspondingData.YbProofState == 1)
                    {
                        correspondingData.stmt_rslt = "0";
                    }
                    else
                    {
                        correspondingData.stmt_rslt = stmtRslt;
                    }
                    correspondingData.memo = memo;
                    // Newly reconciled logs are persisted by ID and updated in memory so later
                    // steps see the new state.
                    if (stmtRslt == "0")
                    {
                        _billLogDal.UpdateYbProofStateById(correspondingData.ID ?? "");
                        correspondingData.YbProofState = 1;
                    }
                }
                else
                {
                    
                    // Statement rows with no local log are added as placeholders with "-" amounts
                    // and `YbProofState` 9, so center-only settlements appear in the list.
                    YbBillLog entity = new();
                    entity.medfee_sumamt ="-";
                    entity.fund_pay_sumamt = "-";
                    entity.acct_pay = "-";
                    entity.setl_id = setl_id;
                    entity.mdtrt_id = hisNumber;
                    entity.refd_setl_flag = int.TryParse(refdSetlFlag, out serialNumber) ? serialNumber : 0;
                    entity.psn_no = psnNo;
                    entity.medins_setl_id = stdMedinsSetlId;
                    entity.stmt_rslt = stmtRslt;
                    entity.memo = memo;
                    entity.YbProofState = 9;
                    para.YbBillLog.Add(entity);
                }
               
            }
        }

        return;
    }

    /// <summary>
    /// Sets the catalogue-type codes for western drugs ("101") and herbal pieces ("102") and turns
    /// off `IsZcySensitive` before the base 3301 request.
    /// </summary>
    protected override string Post_3301(ref SiInterfaceParameter para)
    {
        para.YbListTypeXY = "101";
        para.YbListTypeZYYP = "102";
        para.IsZcySensitive = false;
        return base.Post_3301(ref para);
    }
    
    /// <summary>
    /// Applies the same catalogue settings before the base 3302 request.
    /// </summary>
    protected override string Post_3302(ref SiInterfaceParameter para)
    {
        para.YbListTypeXY = "101";
        para.YbListTypeZYYP = "102";
        para.IsZcySensitive = false;
        return base.Post_3302(ref para);
    }

    /// <summary>
    /// Standard mode uses the base query. Otherwise interface 5260 is called, and its `setlinfo`
    /// rows become `para.listObject`. If `setlinfo` is null, `listObject` is left as it was.
    /// </summary>
    public override void SettlementInfoQuery(ref SiInterfaceParameter para)
    {
        if (para.IsStandard)
        {
            base.SettlementInfoQuery(ref para);
            return;
        }

        var output = Post_15203(ref para);
        var dto =  GetOutput<DtoResult_15203>(output, ref para);
        if (!string.IsNullOrWhiteSpace(para.Error))
        {
            return;
        }
        if (dto == null)
        {
            para.Error = $"医保接口返回信息异常！";
            return;
        }

        var source = dto.setlinfo;
        if (source != null)
        {
            para.listObject = source.ConvertAll<object>(s => s);
        }
    }
    
    /// <summary>
    /// Queries settlement information by visit id (`HospitalNumber`) and person number through
    /// interface 5260.
    /// </summary>
    protected virtual string Post_15203(ref SiInterfaceParameter para)
    {
        var dto = new DtoParam_5203();
        dto.mdtrt_id = para.HospitalNumber;
        dto.psn_no = para.PersonalCode;

        var s = new DtoParamInput();
        s.data = dto;
        return si.Post(s, "5260", para.sign_no, para.insuplc_admdvs, ref para);
    }

    /// <summary>
    /// Queries clearing results from a start date (yyyy-MM-dd) through interface 5261; no end date
    /// is sent.
    /// </summary>
    protected virtual string Post_13203(ref SiInterfaceParameter para)
    {
        var dto = new DtoParam_13203();
        dto.begndate = para.StartTime.ToString("yyyy-MM-dd");

        var s = new DtoParamInput();
        s.data = dto;
        return si.Post(s, "5261", para.sign_no, para.insuplc_admdvs, ref para);
    }

    /// <summary>
    /// Follows the same pattern as `SettlementInfoQuery`: 5261 output `data` rows go into
    /// `para.listObject` when present.
    /// </summary>
    public override void LiquidationCheckResult(ref SiInterfaceParameter para)
    {
        var output = Post_13203(ref para);
        var dto = GetOutput<DtoResult_13203>(output, ref para);
        if (!string.IsNullOrWhiteSpace(para.Error))
        {
            return;
        }
        if (dto == null)
        {
            para.Error = $"医保接口返回信息异常！";
            return;
        }

        var source = dto.data;
        if (source != null)
        {
            para.listObject = source.ConvertAll<object>(s => s);
        }
    }

    /// <summary>
    /// Catalogue lookup by national code and fee time. `Post_1361` sends the same payload type and
    /// differs only in the interface number.
    /// </summary>
    protected virtual string Post_1360(ref SiInterfaceParameter para)
    {
        var dto = new DtoParam_1360();
        dto.med_list_codg = para.CountryCode;
        dto.fee_ocur_time = para.fee_ocur_time;

        var s = new DtoParamInput();
        s.data = dto;
        return si.Post(s, "1360", para.sign_no, para.insuplc_admdvs, ref para);
    }
    
    protected virtual string Post_1361(ref SiInterfaceParameter para)
    {
        var dto = new DtoParam_1360();
        dto.med_list_codg = para.CountryCode;
        dto.fee_ocur_time = para.fee_ocur_time;

        var s = new DtoParamInput();
        s.data = dto;
        return si.Post(s, "1361", para.sign_no, para.insuplc_admdvs, ref para);
    }
    
    /// <summary>
    /// Returns the typed 1360 result boxed as `object`, or null with `para.Error` set.
    /// </summary>
    public override object? MedListQuery(ref SiInterfaceParameter para)
    {
        var output = Post_1360(ref para);
        var result = GetOutput<DtoResult_1360>(output, ref para);
        if (!string.IsNullOrWhiteSpace(para.Error))
        {
            return null;
        }
        if (result == null)
        {
            para.Error =$"医保接口返回信息异常！";
            return null;
        }
        return result;
    }

    public override object? TCMListQuery(ref SiInterfaceParameter para)
    {
        var output = Post_1361(ref para);
        var result = GetOutput<DtoResult_1361>(output, ref para);
        if (!string.IsNullOrWhiteSpace(para.Error))
        {
            return null;
        }
        if (result == null)
        {
            para.Error =$"医保接口返回信息异常！";
            return null;
        }
        return result;
    }

    /// <summary>
    /// An error already present on entry zeroes the fund payment and returns 0 without running the
    /// base calculation.
    /// </summary>
    public override decimal CalcSaleDrugAmount(ref SiInterfaceParameter para)
    {
        if (!string.IsNullOrWhiteSpace(para.Error))
        {
            para.SbPay = 0;
            return 0;
        }

        var output = base.CalcSaleDrugAmount(ref para);
        

        return output;
    }

    /// <summary>
    /// Calls the channel's face-attendance function with `Error` cleared first. The JSON response's
    /// `code` and `msg` are stored in an attendance log along with the current user and the local
    /// time.
    /// </summary>
    public override void FaceHisCallAtten(ref SiInterfaceParameter para)
    {
        para.Error = "";
        var cc = si.FaceHisCallAtten(ref para);
        if (!string.IsNullOrWhiteSpace(para.Error))
        {
            return;
        }
        var resjobj = JObject.Parse(cc);
        YbAttenlog log = new()
        {
            cert_no = para.certno,
            name = para.Name,
            operId = CurrentUser.Id?.ToString() ?? string.Empty,
            operName = CurrentUser.UserName,
            operTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
            code = resjobj["code"].ToString(),
            msg = resjobj["msg"].ToString()
        };
        _attenLogDal.Insert(log);
    }

    /// <summary>
    /// Builds the clearing request from `para.YbBillLog`. The count is the number of logs, and the
    /// sums convert each text amount, treating null as "0". The clearing institution comes from
    /// `SBJBJG` when it has at least 4 non-blank characters, otherwise from the settings area code.
    /// </summary>
    protected override string Post_3201(ref SiInterfaceParameter para)
    {
        var info = new DtoParam_3201();
        info.clr_type = para.ClrType;
        info.fixmedins_setl_cnt = para.YbBillLog.Count;
        info.insutype = para.insutype;
        info.medfee_sumamt = para.YbBillLog.Sum(x => Convert.ToDecimal(x.medfee_sumamt ?? "0"));
        info.fund_pay_sumamt = para.YbBillLog.Sum(x => Convert.ToDecimal(x.fund_pay_sumamt ?? "0"));
        info.acct_pay = para.YbBillLog.Sum(x=> Convert.ToDecimal(x.acct_pay??"0"));
        
        var setlOptins = para.SBJBJG;
        if (string.IsNullOrWhiteSpace(setlOptins) || setlOptins.Length < 4)
        {

            setlOptins = _systemContext.Settings.CountryMdtrtareaAdmvs;
        }
        info.setl_optins = setlOptins; // 清算机构编号
        info.stmt_begndate = para.StartTime.ToString("yyyy-MM-dd");
        info.stmt_enddate = para.EndTime.ToString("yyyy-MM-dd");

        // The summary message is built before the area-specific adjustment below, so it shows the
        // unadjusted insurance type and fund total.
        para.Output.Message = $"清算类别：{info.clr_type}\r\n交易笔数：{info.fixmedins_setl_cnt}\r\n险种：{info.insutype}\r\n医疗费总额：{info.medfee_sumamt}\r\n基金支付总额：{info.fund_pay_sumamt}\r\n个人账户支付金额：{info.acct_pay}\r\n清算机构编号：{info.setl_optins}\r\n开始时间：{info.stmt_begndate}\r\n结束时间：{info.stmt_enddate}\r\n";
        
        var infno = "3201";
        // For institution "230100" the insurance type is blanked, the account payment is folded
        // into the fund total, and interface 3260 is used instead of 3201. For example, fund 100
        // plus account 20 is sent as 120.
        if (setlOptins == "230100")
        {
            info.insutype = string.Empty;

            info.fund_pay_sumamt += info.acct_pay;
            infno = "3260";
        }

        var s = new DtoParamInput();
        s.data = info;
        return si.Post(s, infno, para.sign_no, para.insuplc_admdvs, ref para);
    }

    /// <summary>
    /// Builds the rule-check payload for interfaces 3101/3102: one patient, one encounter with a
    /// single main diagnosis, and one order per sale line. The pharmacist's insurance code, looked
    /// up from the current user, is required and acts as the ordering doctor. `para.baseinfo` and
    /// `para.insuinfo` must be populated before this call.
    /// </summary>
    protected override string Post_3101_3102(ref SiInterfaceParameter para, string infno)
    {
        var hissetlid = para.HospitalNumber;
        // The encounter total is the sum of price × quantity rounded to 2 decimals. For example,
        // 2.5×2 + 1.333×3 = 8.999, which becomes 9.00. Per-order `sumamt` values are not rounded.
        var medfeesumamt = Math.Round(para.saleList.Sum(it =>
        {
            var temp = it as SaleListDto;
            return temp.SalePrice * (decimal)temp.Quantity;
        }), 2);

        YbAttenLogDal.PharmacistRow? info =
            _attenLogDal.GetPharmacistInfoByUserId(CurrentUser.Id?.ToString());
        if (info == null || string.IsNullOrWhiteSpace(info.YBPharmacistCode))
        {
            para.Error = $"请在用户管理维护药师编码！";
            return "";
        }

        var param = new Input_3101_3102_hlj();
        param.syscode = _systemContext.Settings.CountryRecerSysCode;

        var patientInfo = new patient_dto_hlj();
        patientInfo.patn_id = para.baseinfo.psn_no;
        patientInfo.patn_name = para.baseinfo.psn_name;
        patientInfo.gend = para.baseinfo.gend;
        patientInfo.brdy = para.baseinfo.brdy;
        patientInfo.poolarea = para.insuinfo.insuplc_admdvs;
        patientInfo.curr_mdtrt_id = hissetlid;

        var encounterInfo = new fsi_encounter_dto_hlj();
        encounterInfo.mdtrt_id = hissetlid;
        encounterInfo.medins_id = _systemContext.Settings.MedicalInstitutionID;
        encounterInfo.medins_name = _systemContext.Settings.CountryYbMedicalInstitutionName;
        encounterInfo.medins_admdvs = _systemContext.Settings.CountryMdtrtareaAdmvs;
        encounterInfo.medins_type = "1";
        encounterInfo.medins_lv = "11";
        encounterInfo.adm_date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        // A blank diagnosis falls back to code "LD-99" and a fixed name in both the encounter and
        // its diagnosis entry.
        encounterInfo.dscg_main_dise_codg = string.IsNullOrWhiteSpace(para.dise_codg) ? "LD-99" : para.dise_codg;
        encounterInfo.dscg_main_dise_name = string.IsNullOrWhiteSpace(para.dise_name) ? "两定-其他" : para.dise_name;
        var dise = new fsi_diagnose_dto();
        dise.dise_id = hissetlid;
        dise.inout_dise_type = "1";
        dise.dias_srt_no = "1";
        dise.maindise_flag = "1";
        dise.dise_codg = string.IsNullOrWhiteSpace(para.dise_codg) ? "LD-99" : para.dise_codg;
        dise.dise_name = string.IsNullOrWhiteSpace(para.dise_name) ? "两定-其他" : para.dise_name;
        dise.dise_date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        encounterInfo.diagnose_dtos = new List<fsi_diagnose_dto>
        {
            dise
        };
        encounterInfo.dr_codg = info.YBPharmacistCode;
        encounterInfo.adm_dept_codg = "A03";
        encounterInfo.adm_dept_name = "内科";
        encounterInfo.dscg_dept_codg = "A03";
        encounterInfo.dscg_dept_name = "内科";
        encounterInfo.med_mdtrt_type = "1";
        encounterInfo.med_type = para.med_type;
        encounterInfo.dise_no = string.IsNullOrWhiteSpace(para.dise_codg) ? "" : para.dise_codg;
        encounterInfo.dise_name = string.IsNullOrWhiteSpace(para.dise_name) ? "" : para.dise_name;
        encounterInfo.sinc_heal_lv = "";
        encounterInfo.his_md_cnt = "";

        var order_dtos = new List<fsi_order_dto_hlj>();
        foreach (var sale in para.saleList)
        {
            var info_item = new fsi_order_dto_hlj();
            string hilist_type = "";
            string chrg_type = "";
            // Western and patent drugs get type "101" and charge "11" only when the national code
            // starts with X or Z, compared case-insensitively. Herbal pieces use `YbListTypeZYYP`,
            // or "103" when it is blank, with charge "10". Devices get "301" with no charge type.
            // Other goods get blanks.
            if ((sale as SaleListDto)!.GoodType == GoodsType.西药 || (sale as SaleListDto)!.GoodType == GoodsType.中成药)
            {
                if (!string.IsNullOrEmpty((sale as SaleListDto)!.ProjectCode) && ((sale as SaleListDto)!.ProjectCode.ToUpper().StartsWith("X")||(sale as SaleListDto)!.ProjectCode.ToUpper().StartsWith("Z")))
                {
                    hilist_type = "101";
                    chrg_type = "11";
                }
            }
            else if ((sale as SaleListDto)!.GoodType == GoodsType.中药饮片)
            {
                hilist_type = string.IsNullOrWhiteSpace(para.YbListTypeZYYP) ? "103" : para.YbListTypeZYYP;
                chrg_type = "10";
            }
            else if ((sale as SaleListDto)!.GoodType == GoodsType.医疗器械)
            {
                hilist_type = "301";
            }
            
            info_item.hilist_type = hilist_type; // 目录类型
            info_item.chrg_type = chrg_type; // 收费类别
            info_item.long_drord_flag = "0"; // 长期医嘱
            info_item.drord_bhvr = "1"; // 新开
            info_item.hilist_code = (sale as SaleListDto)!.ProjectCode; // 医保目录编码
            info_item.hilist_name = (sale as SaleListDto)!.GoodName; // 医保目录名称
            
            // Insurance drug category 甲/乙/丙 maps to level 1/2/3; any other value, including null,
            // maps to 1.
            switch ((sale as SaleListDto)!.MedicalInsuranceDrugCategory)
            {
                case "甲":
                    info_item.hilist_lv = "1";
                    break;
                case "乙":
                    info_item.hilist_lv = "2";
                    break;
                case "丙":
                    info_item.hilist_lv = "3";
                    break;
                default:
                    info_item.hilist_lv = "1";
                    break;
            }
            
            info_item.hilist_pric = (sale as SaleListDto)!.SalePrice; // 医保目录标准 
            info_item.lv1_hosp_item_pric = (sale as SaleListDto)!.SalePrice; // 医院自费一级项目价格 
            info_item.lv2_hosp_item_pric = (sale as SaleListDto)!.SalePrice; // 医院自费二级项目价格 
            info_item.lv3_hosp_item_pric = (sale as SaleListDto)!.SalePrice; // 医院自费三级项目价格 
            info_item.hosplist_code = (sale as SaleListDto)!.GoodCode; // 医药机构目录编码 
            info_item.hosplist_name = (sale as SaleListDto)!.GoodName;
            info_item.cnt = (sale as SaleListDto)!.Quantity; // 数量 
            info_item.pric = (sale as SaleListDto)!.SalePrice; // 单价 
            info_item.sumamt = (decimal)(sale as SaleListDto)!.Quantity * (sale as SaleListDto)!.SalePrice; // 金额 
            info_item.ownpay_amt = 0; // 自付金额 
            info_item.selfpay_amt = 0; // 自费金额 
            info_item.spec = (sale as SaleListDto)!.Spec; // 规格 
            info_item.spec_unt = (sale as SaleListDto)!.Unit; // 剂量单位 
            info_item.drord_begn_date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); // 医嘱起始时间 
            info_item.drord_stop_date = ""; // 医嘱停止时间 
            info_item.drord_dept_codg = "A03"; // 医嘱科室编码 
            info_item.drord_dept_name = "内科"; // 医嘱科室名称 
            info_item.drord_dr_codg = info.YBPharmacistCode; // 医嘱医生编码 
            info_item.drord_dr_name = info.UserName; // 医嘱医生姓名 
            info_item.drord_dr_profttl = "234"; // 处方医生职称类别 
            info_item.curr_drord_flag = "1"; // 当前医嘱标志 
            // A prescription number from the insurance side (for example one stored by `Post_2102`
            // from `RxSpdInfo`) is preferred; otherwise the sale number is used for both fields.
            if (!string.IsNullOrEmpty(para.HiRxno))
            {
                info_item.rxno = para.HiRxno;
                info_item.rx_id = para.HiRxno;
            }
            else
            {
                info_item.rxno = para.SaleNo;
                info_item.rx_id = para.SaleNo;
            }
            order_dtos.Add(info_item);
        }

        encounterInfo.order_dtos = order_dtos;
        encounterInfo.matn_stas = "0";
        encounterInfo.medfee_sumamt = medfeesumamt;
        encounterInfo.ownpay_amt = 0;
        encounterInfo.selfpay_amt = 0;
        encounterInfo.setl_totlnum = 1;
        encounterInfo.insutype = para.insuinfo.insutype;
        encounterInfo.reim_flag = "0";
        encounterInfo.out_setl_flag = "0";

        patientInfo.encounter_dtos = encounterInfo;
        param.patient_dtos = patientInfo;
        param.trig_scen = "2";
        // Each call sends a fresh GUID as the task id, so repeated checks are separate tasks.
        param.task_id = System.Guid.NewGuid().ToString();
        param.rule_ids = "";

        var s = new DtoParamInput();
        s.data = param;
        return si.Post(s, infno, para.sign_no, para.insuplc_admdvs, ref para);
    }
    
    /// <summary>
    /// Applies the same envelope checks and optional decryption as `GetOutput`, but returns the
    /// decrypted `output` JSON text untyped. `PreCalcSaleDrugAmount` then reads its `result` array
    /// directly.
    /// </summary>
    protected string? GetOutput3101(string response, ref SiInterfaceParameter para)
    {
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
            var result = JsonConvert.DeserializeObject<DtoResult>(response);
            if (result == null)
            {
                para.Error = $"医保接口返回信息异常！\r\n{response}";
                return null;
            }

            if (result.infcode != 0)
            {
                para.Error = $"医保接口调用异常，接口返回信息： \r\n{result.err_msg}\r\n详细信息：{response}";
                return null;
            }

            if (result.output == null)
            {
                para.Error = $"医保接口返回信息异常！\r\n{response}";
                return null;
            }

            string outputJson;
            if (si.IsEncryption(para.infno))
            {
                outputJson = si.Sm4Decrypt(result.output.ToString(), ref para);
                if (string.IsNullOrWhiteSpace(outputJson) || !string.IsNullOrWhiteSpace(para.Error))
                {
                    para.Error = $"医保接口连接失败，解密失败，请检查错误日志";
                    return null;
                }
            }
            else
            {
                outputJson = result.output.ToString();
            }
            return outputJson;
        }
        catch (Exception ex)
        {
            para.Error = $"医保接口返回信息异常！\r\n{ex.ToString()}";
            return null;
        }
    }
    /// <summary>
    /// Reports the pharmacist's disposal of a warning. It sends one warn entry built from
    /// `para.warn_rslt_id`, `dspo_way` and `dspo_way_rea`, with `warn_type` "1".
    /// </summary>
    protected string Post_3103(ref SiInterfaceParameter para)
    {
        var info = new DtoParam_3103()
        {
            warn_type = "1",
            warns = new List<warns>()
            {
                new warns()
                {
                    warn_rslt_id = para.warn_rslt_id,
                    dspo_way = para.dspo_way,
                    dspo_way_rea = para.dspo_way_rea
                }
            }
        };

        var s = new DtoParamInput()
        {
            data = info
        };
        return si.Post(s, "3103", para.sign_no, para.insuplc_admdvs, ref para);
    }

    /// <summary>
    /// Runs as a two-call sequence driven by `para`. The first call posts 3101. If rules fire, it
    /// stores the first warning's id, lists all warnings in `Output.Message` and sets `Error` to
    /// halt the sale. Once the operator supplies a disposal, the next call posts 3103. No warnings,
    /// an unparsable result or an accepted 3103 sets `IsPreSettleDone`, which makes later calls
    /// return at once.
    /// </summary>
    public override void PreCalcSaleDrugAmount(ref SiInterfaceParameter para)
    {
        if (!_systemContext.Settings.IsUsePreSettle)
        {
            return;
        }

        if (para.IsPreSettleDone)
        {
            return;
        }

        if (!string.IsNullOrWhiteSpace(para.warn_rslt_id) && !string.IsNullOrWhiteSpace(para.dspo_way))
        {
            // `Error` is cleared here because the previous call deliberately left the warning text
            // in it.
            para.Error = "";
            var output2 = Post_3103(ref para);

            // The 3103 reply is read as a bare envelope, not through `GetOutput`. Success means
            // `infcode` 0; otherwise the channel error, `err_msg` or the raw output is reported.
            var data = JsonConvert.DeserializeObject<DtoResult>(output2 ?? "");
            if (!string.IsNullOrWhiteSpace(para.Error) || data == null || data.infcode != 0)
            {
                para.Error = "事前事中服务反馈接口失败！\r\n" + (!string.IsNullOrWhiteSpace(para.Error) ? para.Error : (data?.err_msg ?? output2 ));

                return;
            }

            para.IsPreSettleDone = true;
            return;
        }

        // This check comes after the 3103 branch because that branch clears `Error` itself. A rule
        // check is never started on top of an existing error.
        if (!string.IsNullOrWhiteSpace(para.Error))
        {
            return;
        }

        var output = Post_3101_3102(ref para, "3101");
        var result = GetOutput3101(output, ref para);
        if (!string.IsNullOrWhiteSpace(para.Error))
        {
            para.Error = "调用事前接口失败！\r\n" + para.Error;
            return;
        }

        JArray? list;
        try
        {
            // A blank result is parsed as "{}", which has no `result` array and so counts as "no
            // warnings".
            list = JObject.Parse(string.IsNullOrWhiteSpace(result) ? "{}" : result)["result"] as JArray;
        }
        catch
        {
            para.IsPreSettleDone = true;
            return;
        }

        if (list is null || list.Count == 0)
        {
            para.IsPreSettleDone = true;
            return;
        }

        // The first warning's `jrId` becomes `warn_rslt_id`, which the next call sends back
        // through 3103.
        para.warn_rslt_id = list[0]?["jrId"]?.ToString() ?? "";

        var sb = new System.Text.StringBuilder();
        foreach (var item in list)
        {
            var name = item?["ruleName"]?.ToString() ?? "";
            var content = item?["volaCont"]?.ToString() ?? "";
            // Each warning is listed as 【rule name】content on its own line. For example, rule "A"
            // with content "B" gives "【A】B\r\n".
            sb.Append("【").Append(name).Append("】").Append(content).Append("\r\n");
        }
        para.Output.Message = sb.ToString();
        para.Error = "存在用药提醒，请药师处置后继续。";
    }


}//class end
