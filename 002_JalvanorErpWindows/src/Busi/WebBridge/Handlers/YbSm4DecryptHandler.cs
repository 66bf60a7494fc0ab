/*
 * Decrypts a cipher text through the channel's Sm4Decrypt. It returns the plain text and the para
 * re-serialized after the call.
 */
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Models.WebBridge.YbSdk;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    public class YbSm4DecryptHandler : WebBridgeActionHandler<YbSm4DecryptBridgeInput, YbSm4DecryptBridgeResult>
    {
        public override string ActionName => BridgeActions.YbSm4Decrypt;

        protected override YbSm4DecryptBridgeResult Handle(YbSm4DecryptBridgeInput input, IShellHost owner)
        {
            var channel = SiChannelFactory.CreateChannel();
            // Without a channel, nothing is decrypted and ParaJson stays unset.
            if (channel == null) return new YbSm4DecryptBridgeResult { Success = false, ErrorMsg = "无法创建医保 Channel 实例" };

            var para = YbBridgeSerializer.DeserializePara(input.ParaJson);
            // A null Cipher is sent as an empty string. The para goes in by ref so the channel can
            // record errors in it.
            string plain = channel.Sm4Decrypt(input.Cipher ?? string.Empty, ref para);
            // Success depends only on para.Output.Error, and a null plain text becomes empty.
            return new YbSm4DecryptBridgeResult
            {
                Success = string.IsNullOrEmpty(para?.Output?.Error),
                ErrorMsg = para?.Output?.Error ?? string.Empty,
                Plain = plain ?? string.Empty,
                ParaJson = YbBridgeSerializer.SerializePara(para)
            };
        }
    }
}
