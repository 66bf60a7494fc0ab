/*
 * Posts a typed DTO through the channel's NotcOnlinePost. The DTO is rebuilt from InputJson using
 * the type named by InputTypeName, and the para goes in by ref. The call's string result and the
 * updated para are returned.
 */
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Models.WebBridge.YbSdk;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    public class YbNotcOnlinePostHandler : WebBridgeActionHandler<YbNotcOnlinePostBridgeInput, YbNotcOnlinePostBridgeResult>
    {
        public override string ActionName => BridgeActions.YbNotcOnlinePost;

        protected override YbNotcOnlinePostBridgeResult Handle(YbNotcOnlinePostBridgeInput input, IShellHost owner)
        {
            var channel = SiChannelFactory.CreateChannel();
            if (channel == null) return new YbNotcOnlinePostBridgeResult { Success = false, ErrorMsg = "无法创建医保 Channel 实例" };

            // DeserializeObjectByType rebuilds the DTO from the type name sent by the caller, so
            // the name and the JSON must describe the same type.
            var dtoInput = YbBridgeSerializer.DeserializeObjectByType(input.InputTypeName, input.InputJson);
            var para = YbBridgeSerializer.DeserializePara(input.ParaJson);
            // input.Infno is passed exactly as received, without null replacement.
            string ret = channel.NotcOnlinePost(dtoInput, input.Infno, ref para);
            // A null ret is returned as an empty string. Success depends only on
            // para.Output.Error.
            return new YbNotcOnlinePostBridgeResult
            {
                Success = string.IsNullOrEmpty(para?.Output?.Error),
                ErrorMsg = para?.Output?.Error ?? string.Empty,
                ReturnValue = ret ?? string.Empty,
                ParaJson = YbBridgeSerializer.SerializePara(para)
            };
        }
    }
}
