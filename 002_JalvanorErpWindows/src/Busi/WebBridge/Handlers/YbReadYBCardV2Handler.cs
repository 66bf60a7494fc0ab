/*
 * Reads an insurance card through the channel's ReadYBCard. It returns the bool, the
 * ReadYBCardResult it fills, any read error, and the para re-serialized after the call.
 */
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Models.WebBridge.YbSdk;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    public class YbReadYBCardV2Handler : WebBridgeActionHandler<YbReadYBCardBridgeInput, YbReadYBCardBridgeResult>
    {
        public override string ActionName => BridgeActions.YbReadYBCardV2;

        protected override YbReadYBCardBridgeResult Handle(YbReadYBCardBridgeInput input, IShellHost owner)
        {
            var channel = SiChannelFactory.CreateChannel();
            // A null channel yields an immediate failure with ParaJson unset.
            if (channel == null) return new YbReadYBCardBridgeResult { Success = false, ErrorMsg = "无法创建医保 Channel 实例" };

            // The deserialized para is passed by ref, and its post-call state is what gets
            // returned.
            var para = YbBridgeSerializer.DeserializePara(input.ParaJson);
            bool ret = channel.ReadYBCard(ref para, out ReadYBCardResult result, out string readError);
            // Success is true only when readError and para.Output.Error are both empty. ErrorMsg
            // takes readError whenever it is not null, and CardInfo is returned as is.
            return new YbReadYBCardBridgeResult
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
