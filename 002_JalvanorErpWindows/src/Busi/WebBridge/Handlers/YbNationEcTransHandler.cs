/*
 * Runs the channel's NationEcTrans with the deserialized para. It returns the call's bool, the
 * ReadQrCodeResult it fills, any read error, and the para re-serialized after the call. Both the
 * read error and para.Output.Error take part in deciding success.
 */
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Models.WebBridge.YbSdk;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    public class YbNationEcTransHandler : WebBridgeActionHandler<YbNationEcTransBridgeInput, YbNationEcTransBridgeResult>
    {
        public override string ActionName => BridgeActions.YbNationEcTrans;

        protected override YbNationEcTransBridgeResult Handle(YbNationEcTransBridgeInput input, IShellHost owner)
        {
            var channel = SiChannelFactory.CreateChannel();
            // Failing to create a channel returns only the failure flag and message.
            if (channel == null) return new YbNationEcTransBridgeResult { Success = false, ErrorMsg = "无法创建医保 Channel 实例" };

            var para = YbBridgeSerializer.DeserializePara(input.ParaJson);
            bool ret = channel.NationEcTrans(ref para, out ReadQrCodeResult result, out string readError);
            // Success needs both readError and para.Output.Error to be empty. ErrorMsg takes
            // readError whenever it is not null, and only a null readError falls through to the
            // para error. CardInfo is passed through as returned.
            return new YbNationEcTransBridgeResult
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
