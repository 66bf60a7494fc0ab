/*
 * Carries a file the user picked and opens it for reading from whichever source it has. On desktop
 * that source is an absolute local path; otherwise it is a browser file.
 */
using System.IO;
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;

namespace Jalvanor.Erp.Windows.Service.Shared.Components
{
    /// <summary>
    /// 文件选择后返回的信息
    /// </summary>
    public class SelectedFileInfo
    {
        /// <summary>文件名</summary>
        public string FileName { get; set; }
        /// <summary>文件大小（字节）</summary>
        public long FileSize { get; set; }
        /// <summary>本地文件路径（桌面环境下为绝对路径；浏览器环境下为 null）</summary>
        public string? LocalPath { get; set; }
        /// <summary>浏览器文件流（仅浏览器 InputFile 上传时使用）</summary>
        public IBrowserFile? BrowserFile { get; set; }

        /// <summary>
        /// 打开读取流（自动判断来源）
        /// </summary>
        public Stream OpenReadStream(long maxSize = 52428800)
        {
            // A non-empty LocalPath wins over BrowserFile. The file opens read-only and shared for
            // reading, and the caller owns the returned stream and must dispose it.
            if (!string.IsNullOrEmpty(LocalPath))
                return new FileStream(LocalPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            // maxSize is used only on this branch, where it is passed to the browser file's
            // stream. With neither source set the method throws.
            if (BrowserFile != null)
                return BrowserFile.OpenReadStream(maxSize);
            throw new InvalidOperationException("No file source available.");
        }
    }
}
