/*
 * Runs the channel's ChangePIN call for a bridge request. The para JSON is deserialized, passed by
 * ref, and re-serialized into the result, so the caller sees whatever the call wrote into it.
 */
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Models.WebBridge.YbSdk;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    public class YbChangePinHandler : WebBridgeActionHandler<YbChangePinBridgeInput, YbChangePinBridgeResult>
    {
        public override string ActionName => BridgeActions.YbChangePin;

        protected override YbChangePinBridgeResult Handle(YbChangePinBridgeInput input, IShellHost owner)
        {
            var channel = SiChannelFactory.CreateChannel();
            // A missing channel ends the request here, with no para echoed back.
            if (channel == null) return new YbChangePinBridgeResult { Success = false, ErrorMsg = "无法创建医保 Channel 实例" };

            var para = YbBridgeSerializer.DeserializePara(input.ParaJson);
            bool ret = channel.ChangePIN(ref para, out string info);
            // ret and Success are independent. Success is true only when para.Output.Error is null
            // or empty, whatever ret says.
            return new YbChangePinBridgeResult
            {
                Success = string.IsNullOrEmpty(para?.Output?.Error),
                ErrorMsg = para?.Output?.Error ?? string.Empty,
                ReturnValue = ret,
                Info = info ?? string.Empty,
                ParaJson = YbBridgeSerializer.SerializePara(para)
            };
        }
    }
}
