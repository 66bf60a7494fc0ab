/*
 * Runs a synchronous medical-insurance Post call for the web side. It creates a channel, rebuilds
 * the typed input and the shared parameter object from JSON, calls Post, and sends the parameter
 * object back as JSON with the return value. Success comes from the parameter's Output.Error after
 * the call, not from the return value.
 */
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Models.WebBridge.YbSdk;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    /// <summary>
    /// POS.YbPost Action — 医保同步接口调用（壳侧用医保 Channel 执行 <c>Post</c>）。
    /// </summary>
    public class YbPostHandler : WebBridgeActionHandler<YbPostBridgeInput, YbPostBridgeResult>
    {
        public override string ActionName => BridgeActions.YbPost;

        protected override YbPostBridgeResult Handle(YbPostBridgeInput input, IShellHost owner)
        {
            var chan = SiChannelFactory.CreateChannel();
            if (chan == null)
            {
                return new YbPostBridgeResult
                {
                    Success  = false,
                    ErrorMsg = "无法创建医保 Channel 实例（检查 YbAreaName）"
                };
            }

            var t = YbBridgeSerializer.DeserializeInput(input.InputTypeName, input.InputJson);
            var p = YbBridgeSerializer.DeserializePara(input.ParaJson);
            // p is passed by ref, so the returned ParaJson reflects the channel's updated
            // parameter rather than the one sent in. A null return value becomes an empty string.
            var ret = chan.Post(t, input.Infno, input.SignNo, input.InsuplcAdmdvs, ref p);
            return new YbPostBridgeResult
            {
                Success     = string.IsNullOrEmpty(p?.Output?.Error),
                ErrorMsg    = p?.Output?.Error ?? string.Empty,
                ReturnValue = ret ?? string.Empty,
                ParaJson    = YbBridgeSerializer.SerializePara(p)
            };
        }
    }
}
