// Stand-in for CefSharp.Wpf.HwndHost (not served by the registry): the WPF browser control as an HwndHost over an
// empty native child window, so the shell's XAML and code build and its windows open; it renders no pages.
// Load only records the address; the control reports itself initialized once its window exists.
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace CefSharp.Wpf.HwndHost
{
    public class CefSettings : CefSettingsBase { }

    public class ChromiumWebBrowser : System.Windows.Interop.HwndHost, IWebBrowser
    {
        public static readonly DependencyProperty AddressProperty =
            DependencyProperty.Register(nameof(Address), typeof(string), typeof(ChromiumWebBrowser), new PropertyMetadata(null));

        public string Address
        {
            get => (string)GetValue(AddressProperty);
            set => SetValue(AddressProperty, value);
        }

        public bool IsBrowserInitialized { get; private set; }
        public bool IsDisposed { get; private set; }
        /// <summary>
        /// Fixed at false in this stub, whereas CefSharp returns true once the main frame's
        /// JavaScript context exists.
        /// </summary>
        public bool CanExecuteJavascriptInMainFrame => false;
        public double ZoomLevel { get; set; }

        public IRequestContext RequestContext { get; set; }
        public ILifeSpanHandler LifeSpanHandler { get; set; }
        public IRequestHandler RequestHandler { get; set; }
        public IKeyboardHandler KeyboardHandler { get; set; }
        public IDownloadHandler DownloadHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public IRenderProcessMessageHandler RenderProcessMessageHandler { get; set; }

        public event EventHandler IsBrowserInitializedChanged;
        /// <summary>
        /// None of these events is raised in this stub, unlike CefSharp.
        /// </summary>
        public event DependencyPropertyChangedEventHandler TitleChanged;
        public event EventHandler<JavascriptMessageReceivedEventArgs> JavascriptMessageReceived;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public void Load(string url)
        {
            // This only records the address; CefSharp navigates the main frame to it.
            if (Dispatcher.CheckAccess()) Address = url;
            else Dispatcher.BeginInvoke(new Action(() => Address = url));
        }

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            const int WS_CHILD = 0x40000000, WS_VISIBLE = 0x10000000;
            var hwnd = CreateWindowEx(0, "static", string.Empty, WS_CHILD | WS_VISIBLE, 0, 0, 0, 0, hwndParent.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            // Set as soon as the empty child window exists; CefSharp sets it only after its
            // browser has been created.
            IsBrowserInitialized = true;
            Dispatcher.BeginInvoke(new Action(() => IsBrowserInitializedChanged?.Invoke(this, EventArgs.Empty)));
            return new HandleRef(this, hwnd);
        }

        protected override void DestroyWindowCore(HandleRef hwnd) => DestroyWindow(hwnd.Handle);

        protected override void Dispose(bool disposing)
        {
            IsDisposed = true;
            IsBrowserInitialized = false;
            base.Dispose(disposing);
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateWindowEx(int exStyle, string className, string windowName, int style, int x, int y, int width, int height,
            IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("user32.dll")]
        private static extern bool DestroyWindow(IntPtr hwnd);
    }
}
