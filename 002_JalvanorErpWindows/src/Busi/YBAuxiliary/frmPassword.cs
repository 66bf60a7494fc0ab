/*
 * Shows a small modal window for the medical card password and builds its layout in code, without
 * XAML. Pressing OK stores the trimmed entry in PassWord and closes the window with DialogResult
 * true. Cancel closes it with false and leaves PassWord as it was. The caller shows it with
 * ShowDialog and reads PassWord only after a true result.
 */
namespace Jalvanor.Erp.Windows.Busi.YBAuxiliary
{
    /// <summary>
    /// 医保卡密码输入窗口（WPF 版）：确定后 <see cref="PassWord"/> 为输入的密码。
    /// </summary>
    public class frmPassword : System.Windows.Window
    {
        private readonly System.Windows.Controls.PasswordBox Pwd;

        public string PassWord { get; set; } = string.Empty;

        public frmPassword()
        {
            Title = "请输入医保卡密码";
            Width = 340;
            Height = 170;
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            ResizeMode = System.Windows.ResizeMode.NoResize;
            ShowInTaskbar = false;
            FontSize = 14;
            // An exception from setting the owner is ignored, and the window then opens with no
            // owner, centred on the screen.
            try { Owner = System.Windows.Application.Current?.MainWindow; } catch { }

            var panel = new System.Windows.Controls.StackPanel { Margin = new System.Windows.Thickness(20) };
            Pwd = new System.Windows.Controls.PasswordBox { Height = 30, VerticalContentAlignment = System.Windows.VerticalAlignment.Center };
            panel.Children.Add(Pwd);

            var btnPanel = new System.Windows.Controls.StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                Margin = new System.Windows.Thickness(0, 16, 0, 0)
            };
            // IsDefault makes Enter in the password box act like pressing OK.
            var btnOk = new System.Windows.Controls.Button { Content = "确定", Width = 90, Height = 32, IsDefault = true, Margin = new System.Windows.Thickness(0, 0, 12, 0) };
            // IsCancel makes Esc close the dialog with DialogResult false without touching
            // PassWord.
            var btnCancel = new System.Windows.Controls.Button { Content = "取消", Width = 90, Height = 32, IsCancel = true };
            btnPanel.Children.Add(btnOk);
            btnPanel.Children.Add(btnCancel);
            panel.Children.Add(btnPanel);

            btnOk.Click += (s, e) =>
            {
                // Spaces at either end of the typed password are removed. PasswordBox.Password is
                // read in plain text here.
                PassWord = (Pwd.Password ?? string.Empty).Trim();
                // Setting DialogResult on a window shown with ShowDialog also closes it.
                DialogResult = true;
            };

            Content = panel;
            // Focus is moved after Loaded so the user can type at once. Before the window loads,
            // the box cannot take focus.
            Loaded += (s, e) => Pwd.Focus();
        }
    }
}
