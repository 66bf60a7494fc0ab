/*
 * Bridge action that passes the encrypted text, app id and app secret to SMUtil.decrypt and
 * returns the plain text, with Success showing whether any text came back.
 */
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Models.WebBridge.YbSdk;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary.MedicalSiService;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    /// <summary>
    /// 国密 SM4 解密（对应 CloudSmDecryptV2）。
    /// 输入 base64 密文 + appId + appSecret → 返回 UTF-8 纯文本。
    /// </summary>
    public class YbSmDecryptHandler : WebBridgeActionHandler<YbSmDecryptBridgeInput, YbSmDecryptBridgeResult>
    {
        public override string ActionName => BridgeActions.YbSmDecrypt;

        protected override YbSmDecryptBridgeResult Handle(YbSmDecryptBridgeInput input, IShellHost owner)
        {
            // Null input fields become empty strings before the call.
            string plain = SMUtil.decrypt(input.EncData ?? string.Empty, input.AppId ?? string.Empty, input.AppSecret ?? string.Empty);
            return new YbSmDecryptBridgeResult
            {
                Success = !string.IsNullOrEmpty(plain),
                Plain = plain ?? string.Empty
            };
        }
    }
}
