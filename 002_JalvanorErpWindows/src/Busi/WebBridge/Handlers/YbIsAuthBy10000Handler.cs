/*
 * Asks the channel whether authorization goes by the IsAuthBy10000 rule and passes its bool back
 * as Result.
 */
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Models.WebBridge.YbSdk;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    public class YbIsAuthBy10000Handler : WebBridgeActionHandler<YbIsAuthBy10000BridgeInput, YbIsAuthBy10000BridgeResult>
    {
        public override string ActionName => BridgeActions.YbIsAuthBy10000;

        protected override YbIsAuthBy10000BridgeResult Handle(YbIsAuthBy10000BridgeInput input, IShellHost owner)
        {
            var channel = SiChannelFactory.CreateChannel();
            if (channel == null) return new YbIsAuthBy10000BridgeResult { Success = false, ErrorMsg = "无法创建医保 Channel 实例" };
            // No field of input is read. The answer comes only from the channel.
            bool by10000 = channel.IsAuthBy10000();
            // Success is true whenever a channel was created. Result carries the actual answer.
            return new YbIsAuthBy10000BridgeResult { Success = true, Result = by10000 };
        }
    }
}
