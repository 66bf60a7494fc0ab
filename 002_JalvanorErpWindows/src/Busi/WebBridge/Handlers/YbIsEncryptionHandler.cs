/*
 * Asks the channel whether the transaction named by input.Infno is flagged for encryption and
 * returns that bool.
 */
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Models.WebBridge.YbSdk;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    public class YbIsEncryptionHandler : WebBridgeActionHandler<YbIsEncryptionBridgeInput, YbIsEncryptionBridgeResult>
    {
        public override string ActionName => BridgeActions.YbIsEncryption;

        protected override YbIsEncryptionBridgeResult Handle(YbIsEncryptionBridgeInput input, IShellHost owner)
        {
            var channel = SiChannelFactory.CreateChannel();
            if (channel == null) return new YbIsEncryptionBridgeResult { Success = false, ErrorMsg = "无法创建医保 Channel 实例" };
            // A null Infno is passed as an empty string.
            bool enc = channel.IsEncryption(input.Infno ?? string.Empty);
            // Success only reports that a channel existed. The encryption flag is in Result.
            return new YbIsEncryptionBridgeResult { Success = true, Result = enc };
        }
    }
}
