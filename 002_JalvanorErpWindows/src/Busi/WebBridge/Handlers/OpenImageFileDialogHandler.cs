/*
 * Shows a Windows open-file dialog for the web side and returns the selected paths, or null when
 * the user cancels or selects nothing. The owner host enters native dialog mode before the dialog.
 * It leaves that mode in finally, so the exit runs on every path, including exceptions. Input
 * fields fall back to defaults when the input or a field is null or empty.
 */
using System.Linq;
using System.Windows.Forms;
using Jalvanor.Erp.Models.WebBridge;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    /// <summary>
    /// 打开本机文件选择对话框，返回选中的图片文件路径；取消时返回 null
    /// </summary>
    public class OpenImageFileDialogHandler : WebBridgeActionHandler<ImageFileDialogInput, ImageFileDialogResult>
    {
        public override string ActionName
        {
            get { return BridgeActions.OpenImageFileDialog; }
        }

        protected override ImageFileDialogResult Handle(ImageFileDialogInput input, IShellHost owner)
        {
            // This assignment compiles without a cast, so every IShellHost is an
            // INativeDialogHost. The same owner therefore serves as dialog host and as window
            // parent.
            INativeDialogHost dialogHost = owner;
            dialogHost?.EnterNativeDialogMode();
            try
            {
                string defaultFilter = "图片文件 (*.jpg;*.jpeg;*.png;*.bmp)|*.jpg;*.jpeg;*.png;*.bmp|所有文件 (*.*)|*.*";
                // With null input the dialog allows multiple selection and uses the image filter.
                // An empty Filter also falls back to the image filter, while a missing MultiSelect
                // counts as true.
                using (var dialog = new OpenFileDialog
                {
                    Title = input?.Title ?? "选择文件",
                    Filter = !string.IsNullOrEmpty(input?.Filter) ? input.Filter : defaultFilter,
                    Multiselect = input?.MultiSelect ?? true,
                    RestoreDirectory = true
                })
                {
                    // A host that is no longer alive is not used as parent, and the dialog is then
                    // shown with a null owner.
                    IShellHost dialogOwner = owner != null && owner.IsAlive ? owner : null;
                    if (dialog.ShowDialog((IWin32Window)dialogOwner) != DialogResult.OK || dialog.FileNames == null || !dialog.FileNames.Any())
                    {
                        // Null, not an empty list, is the cancel signal returned to the caller.
                        return null;
                    }
                    return new ImageFileDialogResult { FilePaths = dialog.FileNames.ToList() };
                }
            }
            finally
            {
                dialogHost?.ExitNativeDialogMode();
            }
        }
    }
}
