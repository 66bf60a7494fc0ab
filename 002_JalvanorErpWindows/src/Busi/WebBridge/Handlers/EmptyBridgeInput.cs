namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    /// <summary>
    /// 无参数的桥接请求输入
    /// </summary>
    public class EmptyBridgeInput
    {
    }
}
