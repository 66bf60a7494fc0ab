/*
 * Runs the channel's VerifyPIN and returns its bool, its info text, and the para after the call,
 * re-serialized.
 */
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Models.WebBridge.YbSdk;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    public class YbVerifyPinHandler : WebBridgeActionHandler<YbVerifyPinBridgeInput, YbVerifyPinBridgeResult>
    {
        public override string ActionName => BridgeActions.YbVerifyPin;

        protected override YbVerifyPinBridgeResult Handle(YbVerifyPinBridgeInput input, IShellHost owner)
        {
            var channel = SiChannelFactory.CreateChannel();
            // A null channel ends the request with a fixed failure message.
            if (channel == null) return new YbVerifyPinBridgeResult { Success = false, ErrorMsg = "无法创建医保 Channel 实例" };

            var para = YbBridgeSerializer.DeserializePara(input.ParaJson);
            bool ret = channel.VerifyPIN(ref para, out string info);
            // Success depends on para.Output.Error alone, so ret must be checked separately. A
            // null info is returned as empty.
            return new YbVerifyPinBridgeResult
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
