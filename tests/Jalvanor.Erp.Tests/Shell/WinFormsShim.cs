// Test-side declaration of the one Windows Forms type the linked shell sources name (IShellHost derives from it):
// Windows Forms does not exist on Linux, and the bridge code under test never touches it.
namespace System.Windows.Forms;

public interface IWin32Window
{
    IntPtr Handle { get; }
}
