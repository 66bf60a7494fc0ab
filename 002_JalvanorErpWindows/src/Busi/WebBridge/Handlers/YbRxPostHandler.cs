/*
 * Same round trip as the other insurance handlers, but for RxPost. The input goes through
 * DeserializeObjectByType, so it need not be a DtoParamInput, and only Infno is passed with it.
 * Success is true when the updated parameter has no Output.Error; an empty error string also
 * counts as success.
 */
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Models.WebBridge.YbSdk;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    /// <summary>
    /// POS.YbRxPost Action — 医保通用 BO RxPost（壳侧用医保 Channel 执行 <c>RxPost</c>）。
    /// </summary>
    public class YbRxPostHandler : WebBridgeActionHandler<YbRxPostBridgeInput, YbRxPostBridgeResult>
    {
        public override string ActionName => BridgeActions.YbRxPost;

        protected override YbRxPostBridgeResult Handle(YbRxPostBridgeInput input, IShellHost owner)
        {
            var chan = SiChannelFactory.CreateChannel();
            if (chan == null)
            {
                return new YbRxPostBridgeResult
                {
                    Success  = false,
                    ErrorMsg = "无法创建医保 Channel 实例"
                };
            }

            var bo = YbBridgeSerializer.DeserializeObjectByType(input.InputTypeName, input.InputJson);
            var para = YbBridgeSerializer.DeserializePara(input.ParaJson);
            // para is passed by ref, so the JSON sent back is whatever the channel left in it. A
            // null return value becomes an empty string.
            var ret = chan.RxPost(bo, input.Infno, ref para);
            return new YbRxPostBridgeResult
            {
                Success     = string.IsNullOrEmpty(para?.Output?.Error),
                ErrorMsg    = para?.Output?.Error ?? string.Empty,
                ReturnValue = ret ?? string.Empty,
                ParaJson    = YbBridgeSerializer.SerializePara(para)
            };
        }
    }
}
