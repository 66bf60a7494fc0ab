using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Helpers
{
    /// <summary>
    /// 经 winspool 把原始字节（ESC/POS 指令）以 RAW 数据类型直接送到打印机队列，不经过驱动渲染。
    /// </summary>
    public static class RawPrinterHelper
    {
        /// <summary>
        /// The field order must match DOC_INFO_1 (document name, output file, data type). Passing
        /// the class marshals a pointer to it, which is what level 1 expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class DOCINFO
        {
            public string pDocName;
            public string pOutputFile;
            public string pDataType;
        }

        [DllImport("winspool.drv", EntryPoint = "OpenPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool OpenPrinter(string printerName, out IntPtr hPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "StartDocPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool StartDocPrinter(IntPtr hPrinter, int level, [In] DOCINFO docInfo);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool WritePrinter(IntPtr hPrinter, byte[] bytes, int count, out int written);

        /// <summary>
        /// 发送成功返回 true；失败返回 false，error 为 Win32 错误说明。
        /// </summary>
        public static bool SendBytes(string printerName, byte[] bytes, string documentName, out string error)
        {
            error = null;
            // Empty data is rejected before the printer is opened, so no empty job is queued.
            if (bytes == null || bytes.Length == 0)
            {
                error = "没有要发送的数据";
                return false;
            }

            if (!OpenPrinter(printerName, out var hPrinter, IntPtr.Zero))
            {
                error = $"打开打印机失败（{printerName}）: {LastError()}";
                return false;
            }

            try
            {
                // The "RAW" data type makes the spooler pass the bytes through untouched. A null
                // pOutputFile sends them to the printer's port.
                var doc = new DOCINFO { pDocName = documentName ?? "RAW", pDataType = "RAW" };
                if (!StartDocPrinter(hPrinter, 1, doc))
                {
                    error = "开始打印作业失败: " + LastError();
                    return false;
                }

                try
                {
                    if (!StartPagePrinter(hPrinter))
                    {
                        error = "开始打印页失败: " + LastError();
                        return false;
                    }

                    var ok = WritePrinter(hPrinter, bytes, bytes.Length, out var written);
                    // The page is closed before the write result is checked, so the failure path
                    // still pairs StartPagePrinter with EndPagePrinter.
                    EndPagePrinter(hPrinter);
                    if (!ok || written != bytes.Length)
                    {
                        error = $"写入打印机失败（{written}/{bytes.Length} 字节）: {LastError()}";
                        return false;
                    }

                    return true;
                }
                finally
                {
                    // EndDocPrinter runs only when StartDocPrinter succeeded, and ClosePrinter
                    // only when OpenPrinter did.
                    EndDocPrinter(hPrinter);
                }
            }
            finally
            {
                ClosePrinter(hPrinter);
            }
        }

        /// <summary>
        /// This must run straight after the failing call. SetLastError = true on the imports is
        /// what makes the code available.
        /// </summary>
        private static string LastError() => new Win32Exception(Marshal.GetLastWin32Error()).Message;
    }
}
