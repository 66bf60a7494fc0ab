namespace Jalvanor.Erp.Models.WebBridge
{
    /// <summary>弹出钱箱请求（无参数，壳程序按空输入处理）。</summary>
    public class OpenCashDrawerInput
    {
    }
}
