namespace Jalvanor.Erp.Windows.Busi.WebBridge
{
    /// <summary>
    /// 承载网页的宿主窗口（主壳）：桥接处理器经它判断窗口是否仍存活、作为原生对话框的父窗口、
    /// 以及在账套切换或弹窗关闭后刷新登录页。
    /// </summary>
    public interface IShellHost : System.Windows.Forms.IWin32Window, INativeDialogHost
    {
        /// <summary>
        /// 宿主窗口尚未开始关闭
        /// </summary>
        bool IsAlive { get; }

        /// <summary>
        /// 浏览器跳回登录页（可从非 UI 线程调用）
        /// </summary>
        void ReloadLoginPage();
    }
}
