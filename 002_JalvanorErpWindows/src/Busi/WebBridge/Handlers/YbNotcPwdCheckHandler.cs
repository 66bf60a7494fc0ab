/*
 * Runs the channel's NotcPwdCheck. It returns the bool result, the info object, any read error,
 * and the para re-serialized after the call.
 */
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Models.WebBridge.YbSdk;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    public class YbNotcPwdCheckHandler : WebBridgeActionHandler<YbNotcPwdCheckBridgeInput, YbNotcPwdCheckBridgeResult>
    {
        public override string ActionName => BridgeActions.YbNotcPwdCheck;

        protected override YbNotcPwdCheckBridgeResult Handle(YbNotcPwdCheckBridgeInput input, IShellHost owner)
        {
            var channel = SiChannelFactory.CreateChannel();
            // With no channel, the result holds only the failure flag and message.
            if (channel == null) return new YbNotcPwdCheckBridgeResult { Success = false, ErrorMsg = "无法创建医保 Channel 实例" };

            var para = YbBridgeSerializer.DeserializePara(input.ParaJson);
            // info is declared with var, so its type follows the channel's out-parameter.
            bool ret = channel.NotcPwdCheck(ref para, out var info, out string readError);
            // Success requires both readError and para.Output.Error to be empty. A non-null
            // readError takes over ErrorMsg. Info is passed on as is, without null replacement.
            return new YbNotcPwdCheckBridgeResult
            {
                Success = string.IsNullOrEmpty(readError) && string.IsNullOrEmpty(para?.Output?.Error),
                ErrorMsg = readError ?? para?.Output?.Error ?? string.Empty,
                ReturnValue = ret,
                Info = info,
                ReadError = readError ?? string.Empty,
                ParaJson = YbBridgeSerializer.SerializePara(para)
            };
        }
    }
}
