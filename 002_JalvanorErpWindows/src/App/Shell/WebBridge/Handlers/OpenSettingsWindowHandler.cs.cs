/*
 * Opens the settings window as a modal dialog on the UI thread in answer to a bridge request, and
 * reports whether settings were saved with changes. Dispatcher.Invoke blocks the calling thread
 * until the dialog closes, so the result reflects the user's choice. The host stays in native
 * dialog mode while the dialog is open and is restored even if the window throws. Any exception
 * becomes an Ok=false result that carries its message.
 */
using System;
using System.Windows;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Windows.App.Shell.Settings;
using Jalvanor.Erp.Windows.Busi.WebBridge;

namespace Jalvanor.Erp.Windows.App.Shell.WebBridge.Handlers;

/// <summary>
/// 桥接动作：在 UI 线程弹出设置窗，返回设置是否已保存改动。
/// </summary>
public class OpenSettingsWindowHandler : WebBridgeActionHandler<OpenSettingsInput, OpenSettingsResult> {
    public override string ActionName => BridgeActions.OpenSettings;

    protected override OpenSettingsResult Handle(OpenSettingsInput input, IShellHost owner) {
        try {
            var changed = false;
            Application.Current.Dispatcher.Invoke(new Action(() => {
                owner?.EnterNativeDialogMode();
                try {
                    // The "database" tab opens when the input names no tab.
                    var window = new SettingsWindow(input?.Tab ?? "database");
                    var ownerWindow = owner as Window;
                    if (ownerWindow != null) window.Owner = ownerWindow;
                    else if (Application.Current.MainWindow != null) window.Owner = Application.Current.MainWindow;
                    var ok = window.ShowDialog();
                    // Changed counts only when the dialog returned true.
                    changed = ok == true && window.Changed;
                } finally {
                    owner?.ExitNativeDialogMode();
                }
            }));
            return new OpenSettingsResult { Ok = true, Changed = changed };
        } catch (Exception ex) {
            return new OpenSettingsResult { Ok = false, Error = ex.Message };
        }
    }
}
