namespace Jalvanor.Erp.Windows.Busi.WebBridge
{
    /// <summary>
    /// 网页桥接动作处理器：主壳按 <see cref="ActionName"/> 把 <see cref="WebViewBridgeMessage"/> 分发给第一个匹配的处理器。
    /// </summary>
    public interface IWebBridgeActionHandler
    {
        /// <summary>
        /// 动作名称（BridgeActions 中的值）
        /// </summary>
        string ActionName { get; }

        /// <summary>
        /// 处理一条请求并返回应答
        /// </summary>
        WebViewBridgeMessage Handle(WebViewBridgeMessage request, IShellHost owner);
    }
}
