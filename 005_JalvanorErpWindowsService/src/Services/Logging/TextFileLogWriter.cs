/*
 * Appends formatted log entries to a daily text file under Data/Logs beside the executable; each
 * file is named after the local date at the time of writing. Writes are serialized by a lock held
 * by this instance. Querying is not supported and returns an empty list. Cleanup deletes daily
 * files by their last write time.
 */
using Jalvanor.Erp.Models.Common.Logging;

namespace Jalvanor.Erp.Windows.Service.Services.Logging
{
    public class TextFileLogWriter : ILogWriter
    {
        private readonly string LogDir;
        private readonly object Lock = new();

        public TextFileLogWriter()
        {
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            LogDir = Path.Combine(baseDir, "Data", "Logs");
            Directory.CreateDirectory(LogDir);
        }

        /// <summary>
        /// The name follows the clock at write time, not the entry's Timestamp. An entry stamped
        /// just before midnight but written after it lands in the next day's file.
        /// </summary>
        private string GetLogFilePath() => Path.Combine(LogDir, $"app_{DateTime.Now:yyyy-MM-dd}.log");

        /// <summary>
        /// A null category or source prints as empty brackets. Exception and extra go on indented
        /// lines of their own, so one entry can span several lines.
        /// </summary>
        private string FormatEntry(AppLogEntry entry)
        {
            var line = $"[{entry.Timestamp:yyyy-MM-dd HH:mm:ss.fff}] [{entry.Level}] [{entry.Category}] [{entry.Source}] {entry.Message}";
            if (!string.IsNullOrWhiteSpace(entry.Exception))
                line += $"\n  Exception: {entry.Exception}";
            if (!string.IsNullOrWhiteSpace(entry.Extra))
                line += $"\n  Extra: {entry.Extra}";
            return line;
        }

        public Task WriteAsync(AppLogEntry entry)
        {
            var line = FormatEntry(entry);
            lock (Lock)
            {
                File.AppendAllText(GetLogFilePath(), line + Environment.NewLine);
            }
            return Task.CompletedTask;
        }

        public Task WriteBatchAsync(List<AppLogEntry> entries)
        {
            var lines = new List<string>();
            foreach (var entry in entries)
                lines.Add(FormatEntry(entry));
            lock (Lock)
            {
                // The whole batch goes out in one append; an empty list still writes a single
                // blank line.
                File.AppendAllText(GetLogFilePath(), string.Join(Environment.NewLine, lines) + Environment.NewLine);
            }
            return Task.CompletedTask;
        }

        public Task<List<AppLogEntry>> QueryAsync(DateTime? from, DateTime? to, AppLogLevel? minLevel, string category, string source, int limit = 100)
        {
            // Text file writer does not support structured querying; return empty
            return Task.FromResult(new List<AppLogEntry>());
        }

        public Task CleanupAsync(int retentionDays)
        {
            var cutoff = DateTime.Now.AddDays(-retentionDays);
            // Every file matching the pattern counts, whoever wrote it. A file that cannot be
            // deleted is skipped silently.
            foreach (var file in Directory.GetFiles(LogDir, "app_*.log"))
            {
                var fi = new FileInfo(file);
                if (fi.LastWriteTime < cutoff)
                {
                    try { fi.Delete(); } catch { }
                }
            }
            return Task.CompletedTask;
        }
    }
}
