/*
 * Uploads a DTO through the channel's UpLoad. The DTO is rebuilt from InputJson and InputTypeName
 * and sent with Infno, SignNo, InsuplcAdmdvs and the para. The result holds the bool, the
 * DtoResult_9101 it fills, and the re-serialized para.
 */
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Models.WebBridge.YbSdk;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    public class YbUpLoadHandler : WebBridgeActionHandler<YbUpLoadBridgeInput, YbUpLoadBridgeResult>
    {
        public override string ActionName => BridgeActions.YbUpLoad;

        protected override YbUpLoadBridgeResult Handle(YbUpLoadBridgeInput input, IShellHost owner)
        {
            var channel = SiChannelFactory.CreateChannel();
            // A missing channel returns only the failure flag and message.
            if (channel == null) return new YbUpLoadBridgeResult { Success = false, ErrorMsg = "无法创建医保 Channel 实例" };

            // This uses DeserializeInput, not the DeserializeObjectByType call used for online
            // posts.
            var dtoInput = YbBridgeSerializer.DeserializeInput(input.InputTypeName, input.InputJson);
            var para = YbBridgeSerializer.DeserializePara(input.ParaJson);

            // Infno, SignNo and InsuplcAdmdvs are passed exactly as received.
            bool ret = channel.UpLoad(dtoInput, input.Infno, input.SignNo, input.InsuplcAdmdvs, ref para, out DtoResult_9101 uploadResult);
            // Success reads para.Output.Error alone. UploadResult is passed through as the channel
            // filled it.
            return new YbUpLoadBridgeResult
            {
                Success = string.IsNullOrEmpty(para?.Output?.Error),
                ErrorMsg = para?.Output?.Error ?? string.Empty,
                ReturnValue = ret,
                UploadResult = uploadResult,
                ParaJson = YbBridgeSerializer.SerializePara(para)
            };
        }
    }
}
