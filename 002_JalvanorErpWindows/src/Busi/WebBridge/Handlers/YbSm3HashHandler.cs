/*
 * Bridge action that decodes base64 data from the web side, passes the bytes to GmUtil.Sm3 and
 * returns the result re-encoded as base64, with Success always set to true.
 */
using System;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Models.WebBridge.YbSdk;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary.MedicalSiService.HeiLongJiang;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    /// <summary>
    /// 国密 SM3 摘要（对应 CloudGmUtil.digest）。
    /// 输入 DataBase64 → 返回摘要后 base64。
    /// </summary>
    public class YbSm3HashHandler : WebBridgeActionHandler<YbSm3HashBridgeInput, YbSm3HashBridgeResult>
    {
        public override string ActionName => BridgeActions.YbSm3Hash;

        protected override YbSm3HashBridgeResult Handle(YbSm3HashBridgeInput input, IShellHost owner)
        {
            // Null or empty input is passed as a zero-length array. Malformed base64 makes
            // Convert.FromBase64String throw FormatException.
            var raw = string.IsNullOrEmpty(input.DataBase64) ? Array.Empty<byte>() : Convert.FromBase64String(input.DataBase64);
            byte[] digest = GmUtil.Sm3(raw);
            return new YbSm3HashBridgeResult
            {
                Success = true,
                DigestBase64 = Convert.ToBase64String(digest ?? Array.Empty<byte>())
            };
        }
    }
}
