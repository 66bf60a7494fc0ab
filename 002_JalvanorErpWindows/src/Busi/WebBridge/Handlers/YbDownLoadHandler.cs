using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Models.WebBridge.YbSdk;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    /// <summary>
    /// POS.YbDownLoad Action — 医保通用数据下载（壳侧用医保 Channel 执行 <c>DownLoad</c>）。
    /// </summary>
    public class YbDownLoadHandler : WebBridgeActionHandler<YbDownLoadBridgeInput, YbDownLoadBridgeResult>
    {
        public override string ActionName => BridgeActions.YbDownLoad;

        protected override YbDownLoadBridgeResult Handle(YbDownLoadBridgeInput input, IShellHost owner)
        {
            // A null channel fails before any JSON is parsed.
            var chan = SiChannelFactory.CreateChannel();
            if (chan == null)
            {
                return new YbDownLoadBridgeResult
                {
                    Success  = false,
                    ErrorMsg = "无法创建医保 Channel 实例"
                };
            }

            var t = YbBridgeSerializer.DeserializeInput(input.InputTypeName, input.InputJson);
            var p = YbBridgeSerializer.DeserializePara(input.ParaJson);
            // result starts as null and is filled by the channel through out. Null comes back to
            // the web as an empty string.
            string result = null;
            // p comes back through ref and result through out; both are read only after the call.
            var ret  = chan.DownLoad(t, input.Infno, input.SignNo, input.InsuplcAdmdvs, ref p, out result);
            return new YbDownLoadBridgeResult
            {
                Success         = string.IsNullOrEmpty(p?.Output?.Error),
                ErrorMsg        = p?.Output?.Error ?? string.Empty,
                ReturnValue     = ret,
                Result          = result ?? string.Empty,
                ParaJson        = YbBridgeSerializer.SerializePara(p)
            };
        }
    }
}
