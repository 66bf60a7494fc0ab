/*
 * Reads an ID card through the channel. It returns the call's bool, the ReadIDCardResult it fills,
 * any read error, and the para re-serialized after the call.
 */
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Models.WebBridge.YbSdk;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    public class YbReadIDCardHandler : WebBridgeActionHandler<YbReadIDCardBridgeInput, YbReadIDCardBridgeResult>
    {
        public override string ActionName => BridgeActions.YbReadIDCard;

        protected override YbReadIDCardBridgeResult Handle(YbReadIDCardBridgeInput input, IShellHost owner)
        {
            var channel = SiChannelFactory.CreateChannel();
            // A null channel stops the request before the para is deserialized.
            if (channel == null) return new YbReadIDCardBridgeResult { Success = false, ErrorMsg = "无法创建医保 Channel 实例" };

            // The para goes in by ref, so the ParaJson in the result reflects any changes the read
            // made.
            var para = YbBridgeSerializer.DeserializePara(input.ParaJson);
            bool ret = channel.ReadIDCard(ref para, out ReadIDCardResult result, out string readError);
            // Success needs readError and para.Output.Error both empty. ErrorMsg prefers a
            // non-null readError over the para error, and CardInfo is passed through even when the
            // read failed.
            return new YbReadIDCardBridgeResult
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
