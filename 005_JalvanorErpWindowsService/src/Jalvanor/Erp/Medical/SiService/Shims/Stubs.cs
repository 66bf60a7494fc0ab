/*
 * Small internal helpers for logging, zip handling, property copying and shared process-wide
 * strings. Logging writes through System.Diagnostics.Trace and swallows any failure, so a logging
 * call never throws. FileZIP.ZipFile uses the ZipArchive wrapper for a single-file source and the
 * framework's directory zipping for a folder. It reports failure through a false result and an
 * error string rather than an exception.
 */
namespace Jalvanor.Erp.Medical.SiService.Shims
{
    /// <summary>仅用于 si-service 的错误日志（原框架类）。</summary>
    internal static class ErrorHandler
    {
        /// <summary>
        /// The showMessageBox argument is not read, so this only traces.
        /// </summary>
        public static void LogError(string module, string message, System.Exception ex, bool showMessageBox)
        {
            try
            {
                // With a null ex only "[module] message" is written; otherwise the exception text
                // follows on a new line.
                System.Diagnostics.Trace.TraceError($"[{module}] {message}" + (ex == null ? "" : "\n" + ex));
            }
            catch { }
        }

        public static void YBLog(string title, string req, string resp)
        {
            try
            {
                // Each of req and resp is cut to its first 300 characters, so a 1000-character
                // request logs 300. A null value stays null and prints as empty.
                System.Diagnostics.Trace.TraceInformation($"[YB] {title} | req={req?.Substring(0, System.Math.Min(req?.Length ?? 0, 300))} | resp={resp?.Substring(0, System.Math.Min(resp?.Length ?? 0, 300))}");
            }
            catch { }
        }
    }

    /// <summary>仅用于 si-service 的 ZIP 工具（原框架类的简化移植）。</summary>
    internal static class FileZIP
    {
        /// <summary>把 source（文件或目录）打成 zip 到 zipPath。</summary>
        public static bool ZipFile(string source, string zipPath, out string error)
        {
            error = string.Empty;
            try
            {
                // An existing zip is removed first because CreateFromDirectory throws when the
                // destination file already exists.
                if (System.IO.File.Exists(zipPath)) System.IO.File.Delete(zipPath);
                // A single file becomes one entry named only by its file name, with no folder
                // path.
                if (System.IO.File.Exists(source))
                {
                    using (var zip = ZipArchive.Open(zipPath))
                    {
                        System.IO.Compression.ZipFileExtensions.CreateEntryFromFile(zip.Archive, source, System.IO.Path.GetFileName(source), System.IO.Compression.CompressionLevel.Optimal);
                    }
                    return true;
                }
                if (System.IO.Directory.Exists(source))
                {
                    // Because includeBaseDirectory is false, entry paths are relative to source
                    // and the folder's own name is not stored.
                    System.IO.Compression.ZipFile.CreateFromDirectory(source, zipPath, System.IO.Compression.CompressionLevel.Optimal, includeBaseDirectory: false);
                    return true;
                }
                // When the path is neither a file nor a directory, the method returns false
                // without throwing, as it also does after any caught exception.
                error = "FileZIP.ZipFile: 源路径不存在 - " + source;
                return false;
            }
            catch (System.Exception ex)
            {
                error = "FileZIP.ZipFile 失败：" + ex.Message;
                return false;
            }
        }

        /// <summary>把 zip 中各条目按 UTF-8 读出并拼接为文本。</summary>
        public static string GetFileFromZIP(string zipPath)
        {
            // A blank or missing path yields an empty string, but an unreadable archive still
            // throws.
            if (string.IsNullOrWhiteSpace(zipPath) || !System.IO.File.Exists(zipPath)) return string.Empty;
            var sb = new System.Text.StringBuilder();
            using (var zip = System.IO.Compression.ZipFile.OpenRead(zipPath))
            {
                foreach (var entry in zip.Entries)
                {
                    // Empty and directory entries are skipped, and the remaining texts are joined
                    // in archive order with no separator.
                    if (entry.Length == 0 || entry.FullName.EndsWith("/")) continue;
                    using (var stream = entry.Open())
                    using (var reader = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8))
                        sb.Append(reader.ReadToEnd());
                }
            }
            return sb.ToString();
        }

        public static void UnZip(string zipPath, string destDir)
        {
            if (!System.IO.Directory.Exists(destDir)) System.IO.Directory.CreateDirectory(destDir);
            // Existing files under destDir are replaced.
            System.IO.Compression.ZipFile.ExtractToDirectory(zipPath, destDir, overwriteFiles: true);
        }
    }

    /// <summary>仅用于 si-service（反射式模型转换：按同名且类型兼容的属性复制值）。</summary>
    internal static class ConvertTransformHelper
    {
        public static TOut InputToOutput<TIn, TOut>(TIn source) where TOut : new()
        {
            // A null source gives default(TOut), which is null for a reference type.
            if (source == null) return default!;
            var target = new TOut();
            var sType = typeof(TIn);
            var tType = typeof(TOut);
            foreach (var p in sType.GetProperties())
            {
                if (!p.CanRead) continue;
                var tP = tType.GetProperty(p.Name);
                // Properties are matched by exact name and need an assignable type. For example,
                // string to object is copied, but int to long is skipped.
                if (tP == null || !tP.CanWrite || !tP.PropertyType.IsAssignableFrom(p.PropertyType)) continue;
                tP.SetValue(target, p.GetValue(source));
            }
            return target;
        }
    }

    /// <summary>原框架静态量（JXC）。</summary>
    internal static class Global
    {
        public static string JXC_UserCode { get; set; } = string.Empty;
        public static string JXC_UserName { get; set; } = string.Empty;
        public static string JXC_UserId { get; set; } = string.Empty;
        public static string JXC_SysKey { get; set; } = string.Empty;
        public static string JXC_SysSercet { get; set; } = string.Empty;
    }

    /// <summary>包装文件流与 System.IO.Compression.ZipArchive（创建模式），通过 <c>Open(path)</c> 新建 zip 文件。</summary>
    internal sealed class ZipArchive : System.IDisposable
    {
        /// <summary>
        /// The file stream is owned by this wrapper.
        /// </summary>
        private readonly System.IO.FileStream _fs;
        public System.IO.Compression.ZipArchive Archive { get; }

        private ZipArchive(System.IO.FileStream fs)
        {
            _fs = fs;
            // Because leaveOpen is false, disposing the archive also closes _fs.
            Archive = new System.IO.Compression.ZipArchive(_fs, System.IO.Compression.ZipArchiveMode.Create, leaveOpen: false);
        }

        /// <summary>
        /// FileMode.Create creates or truncates the file, and FileShare.None locks it while open.
        /// </summary>
        public static ZipArchive Open(string path) =>
            new ZipArchive(new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None));

        public void Dispose()
        {
            // The archive is disposed first so it finishes writing the zip before the stream
            // closes.
            Archive?.Dispose();
            _fs?.Dispose();
        }
    }
}
