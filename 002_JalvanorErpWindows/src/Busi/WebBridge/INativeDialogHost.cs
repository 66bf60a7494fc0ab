namespace Jalvanor.Erp.Windows.Busi.WebBridge
{
    /// <summary>
    /// 弹出原生（WinForms / FastReport）对话框前后由处理器调用，宿主借此暂停或恢复自身的界面行为。
    /// </summary>
    public interface INativeDialogHost
    {
        /// <summary>
        /// Calls come in pairs: enter before the native dialog is shown, exit after it closes.
        /// </summary>
        void EnterNativeDialogMode();

        void ExitNativeDialogMode();
    }
}
