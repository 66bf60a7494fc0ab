using Jalvanor.Erp.Models.Common.Logging;

namespace Jalvanor.Erp.Windows.Service.Services.Logging;

/// <summary>应用日志的存储方式（文本文件 / SQLite），由 LogService 按配置选用。</summary>
public interface ILogWriter
{
    Task WriteAsync(AppLogEntry entry);

    Task WriteBatchAsync(List<AppLogEntry> entries);

    Task<List<AppLogEntry>> QueryAsync(DateTime? from, DateTime? to, AppLogLevel? minLevel, string category, string source, int limit = 100);

    /// <summary>删除早于保留天数的日志。</summary>
    Task CleanupAsync(int retentionDays);
}
