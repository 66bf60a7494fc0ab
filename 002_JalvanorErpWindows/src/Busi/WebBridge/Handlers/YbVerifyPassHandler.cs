/*
 * Runs the channel's VerifyPass with the deserialized para. It returns the bool, the info text and
 * the re-serialized para.
 */
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Models.WebBridge.YbSdk;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    public class YbVerifyPassHandler : WebBridgeActionHandler<YbVerifyPassBridgeInput, YbVerifyPassBridgeResult>
    {
        public override string ActionName => BridgeActions.YbVerifyPass;

        protected override YbVerifyPassBridgeResult Handle(YbVerifyPassBridgeInput input, IShellHost owner)
        {
            var channel = SiChannelFactory.CreateChannel();
            // With no channel, the request fails immediately and no para is returned.
            if (channel == null) return new YbVerifyPassBridgeResult { Success = false, ErrorMsg = "无法创建医保 Channel 实例" };

            var para = YbBridgeSerializer.DeserializePara(input.ParaJson);
            bool ret = channel.VerifyPass(ref para, out string info);
            // Success comes from para.Output.Error being empty, not from ret. A null para counts
            // as no error. A null info becomes an empty string.
            return new YbVerifyPassBridgeResult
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
