/*
 * Looks up a label through the channel for a dictionary type and key, and returns it with no para
 * round-trip.
 */
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Models.WebBridge.YbSdk;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    public class YbGetDictionaryLabelHandler : WebBridgeActionHandler<YbGetDictionaryLabelBridgeInput, YbGetDictionaryLabelBridgeResult>
    {
        public override string ActionName => BridgeActions.YbGetDictionaryLabel;

        protected override YbGetDictionaryLabelBridgeResult Handle(YbGetDictionaryLabelBridgeInput input, IShellHost owner)
        {
            var channel = SiChannelFactory.CreateChannel();
            if (channel == null) return new YbGetDictionaryLabelBridgeResult { Success = false, ErrorMsg = "无法创建医保 Channel 实例" };
            // Null Type or Key is sent as an empty string, so the channel never receives null for
            // either.
            string label = channel.GetYbDictionaryLabel(input.Type ?? string.Empty, input.Key ?? string.Empty);
            // Success is always true once a channel exists, even if the lookup returns null. That
            // null is turned into an empty Label.
            return new YbGetDictionaryLabelBridgeResult { Success = true, Label = label ?? string.Empty };
        }
    }
}
