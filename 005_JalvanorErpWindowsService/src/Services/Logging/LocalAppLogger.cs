/*
 * Turns each level-specific call into an AppLogEntry stamped with the current user's id, name and
 * tenant, and hands it to the shared LogService without waiting. All five public methods funnel
 * into WriteLog. Only Error and Fatal carry an exception, which is stored as its ToString text.
 */
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Common.Logging;

namespace Jalvanor.Erp.Windows.Service.Services.Logging;

/// <summary>
/// 本地应用程序日志门面 — 实现 IAppLogger 接口
/// 异步写入，不阻塞业务线程
/// 注入 ICurrentUser 自动填充操作人和租户信息（Web 端使用）
/// </summary>
public class LocalAppLogger : IAppLogger
{
    /// <summary>
    /// Writes go to this shared instance; LocalAppLogger owns no writer of its own and never
    /// disposes it.
    /// </summary>
    private readonly LogService LogServiceInstance;
    private readonly ICurrentUser CurrentUser;

    public LocalAppLogger(LogService logService, ICurrentUser currentUser)
    {
        LogServiceInstance = logService;
        CurrentUser = currentUser;
    }

    /// <inheritdoc />
    public void Debug(string category, string message, string? extra = null)
        => WriteLog(AppLogLevel.Debug, category, message, null, extra);

    /// <inheritdoc />
    public void Info(string category, string message, string? extra = null)
        => WriteLog(AppLogLevel.Information, category, message, null, extra);

    /// <inheritdoc />
    public void Warning(string category, string message, string? extra = null)
        => WriteLog(AppLogLevel.Warning, category, message, null, extra);

    /// <inheritdoc />
    public void Error(string category, string message, Exception? ex = null, string? extra = null)
        => WriteLog(AppLogLevel.Error, category, message, ex, extra);

    /// <inheritdoc />
    public void Fatal(string category, string message, Exception? ex = null, string? extra = null)
        => WriteLog(AppLogLevel.Fatal, category, message, ex, extra);

    /// <summary>
    /// Builds one entry per call, reading the user fields from CurrentUser on every call rather
    /// than caching them in the constructor.
    /// </summary>
    private void WriteLog(AppLogLevel level, string category, string message,
        Exception? ex, string? extra)
    {
        // Source is always "Web" here, and a null CurrentUser.Id leaves UserId null rather than an
        // empty string.
        var entry = new AppLogEntry
        {
            Level = level,
            Category = category,
            Message = message,
            Exception = ex?.ToString(),
            Source = "Web",
            UserId = CurrentUser.Id?.ToString(),
            UserName = CurrentUser.UserName,
            TenantId = CurrentUser.TenantId,
            Extra = extra
        };

        // 异步写入，不阻塞调用方
        _ = LogServiceInstance.WriteAsync(entry);
    }
}
