/*
 * Picks one ILogWriter from configuration at construction and forwards every write, query and
 * cleanup call to it. It also starts one background cleanup as soon as the service is built. The
 * writer and the default retention period stay fixed for the life of the instance.
 */
using Jalvanor.Erp.Models.Common.Logging;
using Microsoft.Extensions.Configuration;

namespace Jalvanor.Erp.Windows.Service.Services.Logging;

/// <summary>
/// 日志服务 — 门面模式
/// 职责：根据配置选择 ILogWriter 实现，提供统一的日志写入 API
/// 当前通过 appsettings.json 切换文本/SQLite
/// 支持批量写入、按条件查询、过期清理
/// </summary>
public class LogService : IDisposable
{
    private readonly ILogWriter Writer;
    private readonly int RetentionDays;

    public LogService(IConfiguration config)
    {
        var writerType = config.GetValue<string>("Logging:AppLog:Writer") ?? "sqlite";
        RetentionDays = config.GetValue<int?>("Logging:AppLog:RetentionDays") ?? 30;

        // Only "text", in any letter case, selects the text writer; a missing key, "sqlite" or any
        // other value such as "csv" falls through to SQLite.
        Writer = writerType.Equals("text", StringComparison.OrdinalIgnoreCase)
            ? new TextFileLogWriter()
            : new SqliteLogWriter();

        // 启动时执行一次清理
        _ = Task.Run(async () =>
        {
            // Runs on the thread pool so the constructor returns at once, and any failure of the
            // cleanup is swallowed.
            try { await Writer.CleanupAsync(RetentionDays); } catch { /* 清理失败不影响启动 */ }
        });
    }

    /// <summary>
    /// 写入单条日志
    /// </summary>
    public Task WriteAsync(AppLogEntry entry) => Writer.WriteAsync(entry);

    /// <summary>
    /// 批量写入日志条目
    /// </summary>
    public Task WriteBatchAsync(List<AppLogEntry> entries) => Writer.WriteBatchAsync(entries);

    /// <summary>
    /// 按条件查询日志
    /// </summary>
    public Task<List<AppLogEntry>> QueryAsync(
       DateTime? from, DateTime? to,
       AppLogLevel? minLevel, string? category, string? source,
       int limit = 100)
    {
        return Writer.QueryAsync(from, to, minLevel, category, source, limit);
    }

    /// <summary>
    /// 清理超过保留天数的日志
    /// </summary>
    public Task CleanupAsync(int? retentionDays = null)
        => Writer.CleanupAsync(retentionDays ?? RetentionDays);

    /// <summary>
    /// Disposes the writer only when it implements IDisposable.
    /// </summary>
    public void Dispose()
    {
        if (Writer is IDisposable d) d.Dispose();
    }
}
