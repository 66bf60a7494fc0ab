/*
 * Calls the channel's InitCardBus with the deserialized para and returns its bool, its info text,
 * and the para re-serialized after the call. Each request gets a fresh channel from
 * SiChannelFactory.
 */
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Models.WebBridge.YbSdk;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    public class YbInitCardBusHandler : WebBridgeActionHandler<YbInitCardBusBridgeInput, YbInitCardBusBridgeResult>
    {
        public override string ActionName => BridgeActions.YbInitCardBus;

        protected override YbInitCardBusBridgeResult Handle(YbInitCardBusBridgeInput input, IShellHost owner)
        {
            var channel = SiChannelFactory.CreateChannel();
            // A null channel short-circuits with a failure result and leaves ParaJson unset.
            if (channel == null) return new YbInitCardBusBridgeResult { Success = false, ErrorMsg = "无法创建医保 Channel 实例" };

            var para = YbBridgeSerializer.DeserializePara(input.ParaJson);
            bool ret = channel.InitCardBus(ref para, out string info);
            // Success reads para.Output.Error after the call rather than ret. A call that returns
            // false with no error text still reports success.
            return new YbInitCardBusBridgeResult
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
