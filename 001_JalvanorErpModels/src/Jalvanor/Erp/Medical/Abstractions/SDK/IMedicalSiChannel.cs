/*
 * Declares a channel contract: posting by interface number (Post, DownLoad, UpLoad,
 * NotcOnlinePost, RxPost), card and code reads, PIN and password checks, printing, and SM3/SM4
 * helpers. Most members take SiInterfaceParameter by ref, so one parameter object is threaded
 * through successive calls and an implementation can update it for the caller. The bool members
 * report success as their return value and pass data or error text back through out parameters.
 */
namespace Jalvanor.Erp.Medical.Abstractions.SDK
{
    using Jalvanor.Erp.Models.YiBao.SdkDto;

    public interface IMedicalSiChannel
    {
        /// <summary>
        /// Post, DownLoad and UpLoad share the leading input, infno, sign_no and insuplc_admdvs
        /// arguments. Post returns a string, while the other two return bool and hand back their
        /// data through out.
        /// </summary>
        string Post(DtoParamInput input, string infno, string sign_no, string insuplc_admdvs, ref SiInterfaceParameter para);
        bool DownLoad(DtoParamInput input, string infno, string sign_no, string insuplc_admdvs, ref SiInterfaceParameter para, out string result);
        bool UpLoad(DtoParamInput input, string infno, string sign_no, string insuplc_admdvs, ref SiInterfaceParameter para, out DtoResult_9101 result);
        bool InitCardBus(ref SiInterfaceParameter para, out string info);
        /// <summary>
        /// Each of these reads returns bool and fills a typed result plus an error string through
        /// out parameters.
        /// </summary>
        bool ReadYBCard(ref SiInterfaceParameter para, out ReadYBCardResult info, out string error);
        bool ReadIDCard(ref SiInterfaceParameter para, out ReadIDCardResult info, out string error);
        bool ReadQRCode(ref SiInterfaceParameter para, out ReadQrCodeResult info, out string error);
        bool NationEcTrans(ref SiInterfaceParameter para, out ReadQrCodeResult info, out string error);
        bool NotcPwdCheck(ref SiInterfaceParameter para, out NationEcTransPwdCheckResult info, out string error);
        string NotcOnlinePost(object input, string infno, ref SiInterfaceParameter para);
        bool VerifyPIN(ref SiInterfaceParameter para, out string info);
        bool ChangePIN(ref SiInterfaceParameter para, out string info);
        bool VerifyPass(ref SiInterfaceParameter para, out string info);
        bool ChangePass(ref SiInterfaceParameter para, out string info);
        void Print(ref SiInterfaceParameter para);
        void RePrint(ref SiInterfaceParameter para);
        void PrintSaleReturn(ref SiInterfaceParameter para);
        string GetYbDictionaryLabel(string type, string key);
        string RxPost(object input, string infno, ref SiInterfaceParameter para);
        bool IsEncryption(string infno);
        string Sm4Decrypt(string cipher, ref SiInterfaceParameter para);
        bool IsAuthBy10000();
        string FaceHisCallAtten(ref SiInterfaceParameter para);
        /// <summary>
        /// Takes appId and appSecret as arguments and no SiInterfaceParameter, unlike Sm4Decrypt.
        /// </summary>
        string SmDecrypt(string encData, string appId, string appSecret);
        byte[] Sm3Hash(byte[] data);
    }
}
