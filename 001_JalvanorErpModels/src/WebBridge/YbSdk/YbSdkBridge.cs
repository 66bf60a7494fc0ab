/*
 * Request and result pairs for calls the web side sends through the bridge to an SDK host. They
 * cover generic, prescription, download and upload posts, social card, ID card and QR reads, PIN
 * and password checks, printing, dictionary lookups, SM4 decryption and SM3 hashing. Most inputs
 * derive from BridgeRequestBase. Every input that carries a ParaJson string has a result with a
 * ParaJson of its own, so parameters can come back with the answer. Every result reports Success
 * and ErrorMsg, and call-specific output sits in fields such as ReturnValue, Result, Info,
 * CardInfo or Label.
 */
using Jalvanor.Erp.Models.YiBao.SdkDto;
using System;

namespace Jalvanor.Erp.Models.WebBridge.YbSdk
{
    // ===== 通用 POST Bridge（DtoResult） =====
    public class YbPostBridgeInput : BridgeRequestBase
    {
        /// <summary>
        /// InputTypeName names the type that InputJson is meant to be read as, because the JSON
        /// text alone carries no type.
        /// </summary>
        public string InputTypeName { get; set; } = string.Empty;
        public string InputJson { get; set; } = string.Empty;
        /// <summary>
        /// Infno, SignNo and InsuplcAdmdvs travel as plain strings next to the payload and stay
        /// empty when a caller leaves them unset.
        /// </summary>
        public string Infno { get; set; } = string.Empty;
        public string SignNo { get; set; } = string.Empty;
        public string InsuplcAdmdvs { get; set; } = string.Empty;
        public string ParaJson { get; set; } = string.Empty;
    }

    public class YbPostBridgeResult
    {
        public bool Success { get; set; }
        public string ErrorMsg { get; set; } = string.Empty;
        /// <summary>
        /// ReturnValue here is a string, unlike the boolean ReturnValue on the download, upload and
        /// card results, so it carries the call's text output rather than a pass or fail flag.
        /// </summary>
        public string ReturnValue { get; set; } = string.Empty;
        public string ParaJson { get; set; } = string.Empty;
    }

    // ===== 处方专用 POST Bridge =====
    public class YbRxPostBridgeInput : BridgeRequestBase
    {
        /// <summary>
        /// The prescription post drops SignNo and InsuplcAdmdvs compared with the generic post and
        /// keeps only the payload, Infno and ParaJson.
        /// </summary>
        public string InputTypeName { get; set; } = string.Empty;
        public string InputJson { get; set; } = string.Empty;
        public string Infno { get; set; } = string.Empty;
        public string ParaJson { get; set; } = string.Empty;
    }

    public class YbRxPostBridgeResult
    {
        public bool Success { get; set; }
        public string ErrorMsg { get; set; } = string.Empty;
        public string ReturnValue { get; set; } = string.Empty;
        public string ParaJson { get; set; } = string.Empty;
    }

    // ===== DownLoad =====
    public class YbDownLoadBridgeInput : BridgeRequestBase
    {
        public string InputTypeName { get; set; } = string.Empty;
        public string InputJson { get; set; } = string.Empty;
        public string Infno { get; set; } = string.Empty;
        public string SignNo { get; set; } = string.Empty;
        public string InsuplcAdmdvs { get; set; } = string.Empty;
        public string ParaJson { get; set; } = string.Empty;
    }

    public class YbDownLoadBridgeResult
    {
        public bool Success { get; set; }
        public string ErrorMsg { get; set; } = string.Empty;
        /// <summary>
        /// Success and ReturnValue are independent flags, and Result holds separate text output, so
        /// a caller that reads only one of them misses the others.
        /// </summary>
        public bool ReturnValue { get; set; }
        public string Result { get; set; } = string.Empty;
        public string ParaJson { get; set; } = string.Empty;
    }

    // ===== UpLoad =====
    public class YbUpLoadBridgeInput : BridgeRequestBase
    {
        public string InputTypeName { get; set; } = string.Empty;
        public string InputJson { get; set; } = string.Empty;
        public string Infno { get; set; } = string.Empty;
        public string SignNo { get; set; } = string.Empty;
        public string InsuplcAdmdvs { get; set; } = string.Empty;
        public string ParaJson { get; set; } = string.Empty;
    }

    public class YbUpLoadBridgeResult
    {
        public bool Success { get; set; }
        public string ErrorMsg { get; set; } = string.Empty;
        public bool ReturnValue { get; set; }
        /// <summary>
        /// UploadResult has no initializer, so it is null until the producer sets it, unlike the
        /// string fields around it.
        /// </summary>
        public DtoResult_9101 UploadResult { get; set; }  // 9101 门诊处方本地登记返回结果
        public string ParaJson { get; set; } = string.Empty;
    }

    // ===== InitCardBus =====
    public class YbInitCardBusBridgeInput : BridgeRequestBase
    {
        /// <summary>
        /// Card bus initialisation sends nothing but ParaJson; its result gives back a boolean
        /// ReturnValue and Info text.
        /// </summary>
        public string ParaJson { get; set; } = string.Empty;
    }

    public class YbInitCardBusBridgeResult
    {
        public bool Success { get; set; }
        public string ErrorMsg { get; set; } = string.Empty;
        public bool ReturnValue { get; set; }
        public string Info { get; set; } = string.Empty;
        public string ParaJson { get; set; } = string.Empty;
    }

    // ===== ReadYBCard =====
    public class YbReadYBCardBridgeInput : BridgeRequestBase
    {
        public string ParaJson { get; set; } = string.Empty;
    }

    public class YbReadYBCardBridgeResult
    {
        public bool Success { get; set; }
        public string ErrorMsg { get; set; } = string.Empty;
        public bool ReturnValue { get; set; }
        /// <summary>
        /// ReadError is a separate string from ErrorMsg, so a read failure can be reported apart
        /// from a bridge failure; CardInfo stays null until it is set.
        /// </summary>
        public string ReadError { get; set; } = string.Empty;
        public ReadYBCardResult CardInfo { get; set; }
        public string ParaJson { get; set; } = string.Empty;
    }

    // ===== ReadIDCard =====
    public class YbReadIDCardBridgeInput : BridgeRequestBase
    {
        public string ParaJson { get; set; } = string.Empty;
    }

    public class YbReadIDCardBridgeResult
    {
        public bool Success { get; set; }
        public string ErrorMsg { get; set; } = string.Empty;
        public bool ReturnValue { get; set; }
        public string ReadError { get; set; } = string.Empty;
        /// <summary>
        /// Same shape as the social card result, but CardInfo is typed as ReadIDCardResult.
        /// </summary>
        public ReadIDCardResult CardInfo { get; set; }
        public string ParaJson { get; set; } = string.Empty;
    }

    // ===== ReadQRCode =====
    public class YbReadQRCodeBridgeInput : BridgeRequestBase
    {
        public string ParaJson { get; set; } = string.Empty;
    }

    public class YbReadQRCodeBridgeResult
    {
        public bool Success { get; set; }
        public string ErrorMsg { get; set; } = string.Empty;
        public bool ReturnValue { get; set; }
        public string ReadError { get; set; } = string.Empty;
        public ReadQrCodeResult CardInfo { get; set; }
        public string ParaJson { get; set; } = string.Empty;
    }

    // ===== NationEcTrans =====
    public class YbNationEcTransBridgeInput : BridgeRequestBase
    {
        public string ParaJson { get; set; } = string.Empty;
    }

    public class YbNationEcTransBridgeResult
    {
        public bool Success { get; set; }
        public string ErrorMsg { get; set; } = string.Empty;
        public bool ReturnValue { get; set; }
        public string ReadError { get; set; } = string.Empty;
        /// <summary>
        /// CardInfo here has the same ReadQrCodeResult type used by the QR read result.
        /// </summary>
        public ReadQrCodeResult CardInfo { get; set; }
        public string ParaJson { get; set; } = string.Empty;
    }

    // ===== NotcPwdCheck =====
    public class YbNotcPwdCheckBridgeInput : BridgeRequestBase
    {
        public string ParaJson { get; set; } = string.Empty;
    }

    public class YbNotcPwdCheckBridgeResult
    {
        public bool Success { get; set; }
        public string ErrorMsg { get; set; } = string.Empty;
        public bool ReturnValue { get; set; }
        public string ReadError { get; set; } = string.Empty;
        /// <summary>
        /// Info is a typed object with no initializer, so it is null until filled.
        /// </summary>
        public NationEcTransPwdCheckResult Info { get; set; }
        public string ParaJson { get; set; } = string.Empty;
    }

    // ===== NotcOnlinePost =====
    public class YbNotcOnlinePostBridgeInput : BridgeRequestBase
    {
        /// <summary>
        /// The online post carries the same payload fields as the prescription post, and its result
        /// returns a string ReturnValue.
        /// </summary>
        public string InputTypeName { get; set; } = string.Empty;
        public string InputJson { get; set; } = string.Empty;
        public string Infno { get; set; } = string.Empty;
        public string ParaJson { get; set; } = string.Empty;
    }

    public class YbNotcOnlinePostBridgeResult
    {
        public bool Success { get; set; }
        public string ErrorMsg { get; set; } = string.Empty;
        public string ReturnValue { get; set; } = string.Empty;
        public string ParaJson { get; set; } = string.Empty;
    }

    // ===== VerifyPinData =====
    public class YbVerifyPinBridgeInput : BridgeRequestBase
    {
        public string ParaJson { get; set; } = string.Empty;
    }

    public class YbVerifyPinBridgeResult
    {
        public bool Success { get; set; }
        public string ErrorMsg { get; set; } = string.Empty;
        public bool ReturnValue { get; set; }
        /// <summary>
        /// For the PIN and password operations, the outcome is the boolean ReturnValue plus
        /// free-form Info text.
        /// </summary>
        public string Info { get; set; } = string.Empty;
        public string ParaJson { get; set; } = string.Empty;
    }

    // ===== ChangePinData =====
    public class YbChangePinBridgeInput : BridgeRequestBase
    {
        public string ParaJson { get; set; } = string.Empty;
    }

    public class YbChangePinBridgeResult
    {
        public bool Success { get; set; }
        public string ErrorMsg { get; set; } = string.Empty;
        public bool ReturnValue { get; set; }
        public string Info { get; set; } = string.Empty;
        public string ParaJson { get; set; } = string.Empty;
    }

    // ===== VerifyPassData =====
    public class YbVerifyPassBridgeInput : BridgeRequestBase
    {
        public string ParaJson { get; set; } = string.Empty;
    }

    public class YbVerifyPassBridgeResult
    {
        public bool Success { get; set; }
        public string ErrorMsg { get; set; } = string.Empty;
        public bool ReturnValue { get; set; }
        public string Info { get; set; } = string.Empty;
        public string ParaJson { get; set; } = string.Empty;
    }

    // ===== ChangePassData =====
    public class YbChangePassBridgeInput : BridgeRequestBase
    {
        public string ParaJson { get; set; } = string.Empty;
    }

    public class YbChangePassBridgeResult
    {
        public bool Success { get; set; }
        public string ErrorMsg { get; set; } = string.Empty;
        public bool ReturnValue { get; set; }
        public string Info { get; set; } = string.Empty;
        public string ParaJson { get; set; } = string.Empty;
    }

    // ===== Print =====
    public class YbPrintBridgeInput : BridgeRequestBase
    {
        /// <summary>
        /// Kind defaults to "Print" when the caller does not set it; PrinterName and
        /// TemplateFileName default to empty.
        /// </summary>
        public string Kind { get; set; } = "Print";
        public string ParaJson { get; set; } = string.Empty;
        public string PrinterName { get; set; } = string.Empty;
        public string TemplateFileName { get; set; } = string.Empty;
    }

    public class YbPrintBridgeResult
    {
        public bool Success { get; set; }
        public string ErrorMsg { get; set; } = string.Empty;
        public string ParaJson { get; set; } = string.Empty;
    }

    // ===== GetDictionaryLabel =====
    public class YbGetDictionaryLabelBridgeInput
    {
        /// <summary>
        /// The dictionary lookup does not derive from BridgeRequestBase: a Type and Key pair goes
        /// in, and Label comes back.
        /// </summary>
        public string Type { get; set; } = string.Empty;
        public string Key { get; set; } = string.Empty;
    }

    public class YbGetDictionaryLabelBridgeResult
    {
        public bool Success { get; set; }
        public string ErrorMsg { get; set; } = string.Empty;
        public string Label { get; set; } = string.Empty;
    }

    // ===== IsEncryption =====
    public class YbIsEncryptionBridgeInput
    {
        /// <summary>
        /// Only Infno is sent; the boolean Result in the reply answers the question for that value.
        /// </summary>
        public string Infno { get; set; } = string.Empty;
    }

    public class YbIsEncryptionBridgeResult
    {
        public bool Success { get; set; }
        public string ErrorMsg { get; set; } = string.Empty;
        public bool Result { get; set; }
    }

    // ===== NotcSM4Decode =====
    public class YbSm4DecryptBridgeInput : BridgeRequestBase
    {
        /// <summary>
        /// Cipher text goes in and the decrypted text returns as Plain, with ParaJson passed
        /// alongside.
        /// </summary>
        public string Cipher { get; set; } = string.Empty;
        public string ParaJson { get; set; } = string.Empty;
    }

    public class YbSm4DecryptBridgeResult
    {
        public bool Success { get; set; }
        public string ErrorMsg { get; set; } = string.Empty;
        public string Plain { get; set; } = string.Empty;
        public string ParaJson { get; set; } = string.Empty;
    }

    // ===== IsAuthBy10000 =====
    public class YbIsAuthBy10000BridgeInput
    {
    }

    /// <summary>
    /// The input type has no members; the answer is the boolean Result.
    /// </summary>
    public class YbIsAuthBy10000BridgeResult
    {
        public bool Success { get; set; }
        public string ErrorMsg { get; set; } = string.Empty;
        public bool Result { get; set; }
    }

    // ===== faceHisCallAtten =====
    public class YbFaceHisCallAttenBridgeInput : BridgeRequestBase
    {
        public string ParaJson { get; set; } = string.Empty;
    }

    public class YbFaceHisCallAttenBridgeResult
    {
        public bool Success { get; set; }
        public string ErrorMsg { get; set; } = string.Empty;
        /// <summary>
        /// ReturnValue is a string here, so the call's output is returned as text.
        /// </summary>
        public string ReturnValue { get; set; } = string.Empty;
        public string ParaJson { get; set; } = string.Empty;
    }

    // ===== smDecrypt =====
    public class YbSmDecryptBridgeInput
    {
        public string EncData { get; set; } = string.Empty;
        /// <summary>
        /// Unlike the SM4 pair, this request has no ParaJson and no BridgeRequestBase; the
        /// encrypted data and the app credentials all travel as plain string fields.
        /// </summary>
        public string AppId { get; set; } = string.Empty;
        public string AppSecret { get; set; } = string.Empty;
    }

    public class YbSmDecryptBridgeResult
    {
        public bool Success { get; set; }
        public string ErrorMsg { get; set; } = string.Empty;
        public string Plain { get; set; } = string.Empty;
    }

    // ===== sm3Hash =====
    public class YbSm3HashBridgeInput
    {
        /// <summary>
        /// Both the data and the digest travel as Base64 text, so the caller encodes the bytes
        /// before sending and decodes DigestBase64 after.
        /// </summary>
        public string DataBase64 { get; set; } = string.Empty;
    }

    public class YbSm3HashBridgeResult
    {
        public bool Success { get; set; }
        public string ErrorMsg { get; set; } = string.Empty;
        public string DigestBase64 { get; set; } = string.Empty;
    }
}
