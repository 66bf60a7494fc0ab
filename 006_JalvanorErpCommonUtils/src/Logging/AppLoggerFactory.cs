/*
 * Provides one shared IAppLogger that writes each entry as a text line into a per-day file under a
 * Logs folder in the application base directory. Every level method funnels into Write with its
 * level tag, and errors and fatals append the exception text on the following lines. A static lock
 * serialises appends within the process, and any exception during formatting or writing is
 * swallowed.
 */
using System;
using System.IO;
using System.Text;
using Jalvanor.Erp.Models.Common.Logging;

namespace Jalvanor.Erp.CommonUtils.Logging
{
    /// <summary>
    /// Process-wide IAppLogger for code that has no DI (the WPF shell): appends one line per entry to
    /// Logs/app-yyyyMMdd.log beside the application. A failed write is dropped, never thrown to the caller.
    /// </summary>
    public static class AppLoggerFactory
    {
        /// <summary>
        /// Created once, when the type is first used, and shared by every caller.
        /// </summary>
        public static IAppLogger Logger { get; } = new FileAppLogger();

        private sealed class FileAppLogger : IAppLogger
        {
            private static readonly object Sync = new object();

            public void Debug(string category, string message, string? extra = null) => Write("DEBUG", category, message, null, extra);

            public void Info(string category, string message, string? extra = null) => Write("INFO", category, message, null, extra);

            public void Warning(string category, string message, string? extra = null) => Write("WARN", category, message, null, extra);

            public void Error(string category, string message, Exception? ex = null, string? extra = null) => Write("ERROR", category, message, ex, extra);

            public void Fatal(string category, string message, Exception? ex = null, string? extra = null) => Write("FATAL", category, message, ex, extra);

            private static void Write(string level, string category, string message, Exception? ex, string? extra)
            {
                try
                {
                    var now = DateTime.Now;
                    var dir = Path.Combine(AppContext.BaseDirectory, "Logs");
                    // Each line holds the millisecond timestamp, level, category and message. It
                    // then adds " | " plus the extra text if given, then the exception on its own
                    // lines.
                    var line = $"{now:yyyy-MM-dd HH:mm:ss.fff} [{level}] [{category}] {message}"
                               + (string.IsNullOrEmpty(extra) ? "" : " | " + extra)
                               + (ex == null ? "" : Environment.NewLine + ex)
                               + Environment.NewLine;
                    // The lock covers both directory creation and the append, so threads in this
                    // process do not interleave lines; it does nothing across processes.
                    lock (Sync)
                    {
                        Directory.CreateDirectory(dir);
                        // The day in the file name comes from the same timestamp as the line, so
                        // an entry stamped just after midnight goes into the new day's file.
                        File.AppendAllText(Path.Combine(dir, $"app-{now:yyyyMMdd}.log"), line, Encoding.UTF8);
                    }
                }
                catch
                {
                }
            }
        }
    }
}
