/*
 * Reads a QR code through the channel. It returns the bool result, the decoded ReadQrCodeResult,
 * any read error, and the para re-serialized after the call.
 */
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Models.WebBridge.YbSdk;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    public class YbReadQRCodeHandler : WebBridgeActionHandler<YbReadQRCodeBridgeInput, YbReadQRCodeBridgeResult>
    {
        public override string ActionName => BridgeActions.YbReadQRCode;

        protected override YbReadQRCodeBridgeResult Handle(YbReadQRCodeBridgeInput input, IShellHost owner)
        {
            var channel = SiChannelFactory.CreateChannel();
            // The failure result here carries no para and no card data.
            if (channel == null) return new YbReadQRCodeBridgeResult { Success = false, ErrorMsg = "无法创建医保 Channel 实例" };

            // The para is deserialized from the caller's JSON and handed to the channel by ref.
            var para = YbBridgeSerializer.DeserializePara(input.ParaJson);
            bool ret = channel.ReadQRCode(ref para, out ReadQrCodeResult result, out string readError);
            // Both error sources must be empty for Success. A non-null readError wins ErrorMsg,
            // and an empty string still blocks fallback to the para error.
            return new YbReadQRCodeBridgeResult
            {
                Success = string.IsNullOrEmpty(readError) && string.IsNullOrEmpty(para?.Output?.Error),
                ErrorMsg = readError ?? para?.Output?.Error ?? string.Empty,
                ReturnValue = ret,
                CardInfo = result,
                ReadError = readError ?? string.Empty,
                ParaJson = YbBridgeSerializer.SerializePara(para)
            };
        }
    }
}
