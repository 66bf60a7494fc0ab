/*
 * Runs the channel's ChangePass call for one bridge request. A new channel is created, and the
 * request's para JSON is deserialized and passed by ref. The para is then serialized again into
 * the result, together with the call's bool and its info text.
 */
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Models.WebBridge.YbSdk;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    public class YbChangePassHandler : WebBridgeActionHandler<YbChangePassBridgeInput, YbChangePassBridgeResult>
    {
        public override string ActionName => BridgeActions.YbChangePass;

        protected override YbChangePassBridgeResult Handle(YbChangePassBridgeInput input, IShellHost owner)
        {
            var channel = SiChannelFactory.CreateChannel();
            // Without a channel the request fails at once, and ParaJson stays unset.
            if (channel == null) return new YbChangePassBridgeResult { Success = false, ErrorMsg = "无法创建医保 Channel 实例" };

            var para = YbBridgeSerializer.DeserializePara(input.ParaJson);
            bool ret = channel.ChangePass(ref para, out string info);
            // Success depends only on para.Output.Error being empty, not on ret. A null para or
            // Output reads as no error.
            return new YbChangePassBridgeResult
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
