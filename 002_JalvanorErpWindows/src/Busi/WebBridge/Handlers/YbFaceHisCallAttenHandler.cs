/*
 * Forwards a request to the channel's FaceHisCallAtten and returns the string it yields. The para
 * JSON goes in by ref and comes back re-serialized. Unlike the password handlers, there is no info
 * out-parameter.
 */
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Models.WebBridge.YbSdk;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    public class YbFaceHisCallAttenHandler : WebBridgeActionHandler<YbFaceHisCallAttenBridgeInput, YbFaceHisCallAttenBridgeResult>
    {
        public override string ActionName => BridgeActions.YbFaceHisCallAtten;

        protected override YbFaceHisCallAttenBridgeResult Handle(YbFaceHisCallAttenBridgeInput input, IShellHost owner)
        {
            var channel = SiChannelFactory.CreateChannel();
            // If no channel can be created, the result carries only the failure flag and the fixed
            // message.
            if (channel == null) return new YbFaceHisCallAttenBridgeResult { Success = false, ErrorMsg = "无法创建医保 Channel 实例" };

            var para = YbBridgeSerializer.DeserializePara(input.ParaJson);
            string ret = channel.FaceHisCallAtten(ref para);
            // A null ret becomes an empty string. Success is judged from para.Output.Error alone.
            return new YbFaceHisCallAttenBridgeResult
            {
                Success = string.IsNullOrEmpty(para?.Output?.Error),
                ErrorMsg = para?.Output?.Error ?? string.Empty,
                ReturnValue = ret ?? string.Empty,
                ParaJson = YbBridgeSerializer.SerializePara(para)
            };
        }
    }
}
