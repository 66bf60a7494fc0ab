/*
 * Reads and writes the per-tenant automatic backup settings as parameter rows and decides whether
 * a scheduled backup is due. It runs the backup through DbBackupService, trims old automatic
 * backups and writes the outcome back into the parameter rows. Each call resolves the tenant from
 * ICurrentTenant, falling back to an empty string. RunDueBackupAsync checks, in order, the enabled
 * flag, the scheduled time, an existing backup today and the running flag before it delegates to
 * RunAndRecordAsync. RunNowAsync calls RunAndRecordAsync directly without those checks. Backup
 * failures are turned into a result rather than thrown.
 */
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Microsoft.Extensions.Logging;

namespace Jalvanor.Erp.Windows.Service.Services.Backup;

/// <summary>自动备份服务。</summary>
public class AutoBackupService
{
    private readonly ILogger<AutoBackupService> Logger;
    private readonly Dals.DataParamDal ParamDal;
    private readonly Dals.DbBackupDal BackupDal;
    private readonly DbBackupService BackupService;
    private readonly ICurrentTenant CurrentTenant;

    public AutoBackupService(
        ILogger<AutoBackupService> logger,
        Dals.DataParamDal paramDal,
        Dals.DbBackupDal backupDal,
        DbBackupService backupService,
        ICurrentTenant currentTenant)
    {
        Logger = logger;
        ParamDal = paramDal;
        BackupDal = backupDal;
        BackupService = backupService;
        CurrentTenant = currentTenant;
    }

    /// <summary>解析租户ID。</summary>
    private string ResolveTenantId() => CurrentTenant.Id ?? string.Empty;

    #region 配置

    /// <summary>读取自动备份配置。</summary>
    public AutoBackupOptions GetOptions()
    {
        var tenantId = ResolveTenantId();
        string[] codes = new[]
        {
            DbConstDefinitionDataParamCode.AutoBackupEnabled,
            DbConstDefinitionDataParamCode.AutoBackupTime,
            DbConstDefinitionDataParamCode.AutoBackupKeepCount,
            DbConstDefinitionDataParamCode.AutoBackupLoginRemind,
            DbConstDefinitionDataParamCode.AutoBackupLastRunTime,
            DbConstDefinitionDataParamCode.AutoBackupLastError
        };
        // Null values become empty strings, so a missing parameter and a blank one both fall back
        // to the defaults below. Duplicate codes in the returned rows would make ToDictionary
        // throw.
        var rows = ParamDal.GetDataParamsByCodes(tenantId, codes)
            .ToDictionary(x => x.Code, x => x.Value ?? string.Empty);

        // An absent code yields an empty string, which every Parse helper treats as "use the
        // fallback".
        string Read(string code) => rows.TryGetValue(code, out var v) ? v : string.Empty;

        var options = new AutoBackupOptions
        {
            Enabled = ParseBool(Read(DbConstDefinitionDataParamCode.AutoBackupEnabled), true),
            KeepCount = ParseInt(Read(DbConstDefinitionDataParamCode.AutoBackupKeepCount), 7),
            LoginRemind = ParseBool(Read(DbConstDefinitionDataParamCode.AutoBackupLoginRemind), true),
            LastRunTime = ParseDateTime(Read(DbConstDefinitionDataParamCode.AutoBackupLastRunTime)),
            LastError = Read(DbConstDefinitionDataParamCode.AutoBackupLastError)
        };
        // The time is applied after construction, so malformed stored text such as "25:00" is
        // rejected by SetTimeText and the initializer default of 03:00 stays.
        options.SetTimeText(NonEmptyOr(Read(DbConstDefinitionDataParamCode.AutoBackupTime), "03:00"));
        // A stored "0" or "-2" is raised to 1 here, while non-numeric text has already become 7
        // through ParseInt.
        if (options.KeepCount < 1)
            options.KeepCount = 1;
        return options;
    }

    /// <summary>保存自动备份配置。</summary>
    public void SaveOptions(AutoBackupOptions options)
    {
        if (options == null) throw new ArgumentNullException(nameof(options));
        var tenantId = ResolveTenantId();
        // Only the four user-editable settings are written. LastRunTime and LastError are written
        // separately by WriteRunResult, so saving settings does not overwrite the last outcome.
        // Booleans are stored as "1"/"0", which ParseBool reads back correctly.
        var rows = new Dictionary<string, string>
        {
            [DbConstDefinitionDataParamCode.AutoBackupEnabled] = options.Enabled ? "1" : "0",
            [DbConstDefinitionDataParamCode.AutoBackupTime] = options.TimeText,
            [DbConstDefinitionDataParamCode.AutoBackupKeepCount] = Math.Max(1, options.KeepCount).ToString(),
            [DbConstDefinitionDataParamCode.AutoBackupLoginRemind] = options.LoginRemind ? "1" : "0"
        };
        ParamDal.BatchSaveDataParams(tenantId, rows);
    }

    #endregion

    #region 状态

    /// <summary>当天是否已经执行过备份（备份记录时间 = 今日）。</summary>
    public bool HasBackupToday()
    {
        var tenantId = ResolveTenantId();
        // Uses local time, so "today" is the local calendar date.
        return BackupDal.HasBackupOnDate(tenantId, DateTime.Now);
    }

    /// <summary>获取最近一次备份时间。</summary>
    public DateTime? GetLastBackupTime()
    {
        var tenantId = ResolveTenantId();
        return BackupDal.GetLastBackupTime(tenantId);
    }

    #endregion

    #region 执行

    /// <summary>
    /// 自动备份入口：
    /// 规则 = 已启用 且 当前时间已过今日计划时点 且 当天无备份 且 无正在执行的备份。
    /// 异常隔离记录到参数。
    /// </summary>
    public async Task<AutoBackupRunResult> RunDueBackupAsync(CancellationToken ct = default)
    {
        var options = GetOptions();
        if (!options.Enabled) return new(false, "自动备份未启用");

        var now = DateTime.Now;
        // Compares against today's slot only. With a 03:00 setting, a call at 02:59 returns early,
        // and any call from 03:00 to midnight passes this check.
        if (now < options.ScheduledTimeOf(now)) return new(false, "未到备份时间 " + options.TimeText);
        if (HasBackupToday()) return new(false, "当天已有备份");
        // A static flag shared across instances, so a backup started from any entry point blocks
        // this scheduled run.
        if (DbBackupService.IsBackupRunning)
            return new(false, "已有备份正在执行，跳过本次节拍");

        return await RunAndRecordAsync(options, ct).ConfigureAwait(false);
    }

    /// <summary>手动立即执行一次自动备份(登录提醒弹框「立即备份」按钮 + 备份页「立即执行自动备份」入口)。</summary>
    public async Task<AutoBackupRunResult> RunNowAsync(CancellationToken ct = default) =>
        await RunAndRecordAsync(GetOptions(), ct).ConfigureAwait(false);

    /// <summary>执行自动备份并记录结果。</summary>
    private async Task<AutoBackupRunResult> RunAndRecordAsync(AutoBackupOptions options, CancellationToken ct)
    {
        var tenantId = ResolveTenantId();
        try
        {
            // The type label passed here is the one CleanupOldAutoBackups queries by, so the two
            // strings must stay identical.
            var record = await BackupService.CreateBackupWithRecordAsync(
                tenantId, "自动备份", "自动备份", ct).ConfigureAwait(false);

            // Runs after the new backup exists, so the new backup counts among the kept ones.
            // Cleanup catches its own exceptions, so a cleanup error cannot turn a successful
            // backup into a failure.
            var cleaned = CleanupOldAutoBackups(options.KeepCount);

            // An empty error text is what marks the last run as successful.
            WriteRunResult(tenantId, DateTime.Now, string.Empty);
            var message = "自动备份完成：" + Path.GetFileName(record.BackupFilePatch ?? string.Empty)
                          + (cleaned > 0 ? $"，清理旧备份 {cleaned} 份" : string.Empty);
            Logger.LogInformation("[AutoBackup] {Message}", message);
            return new(true, message);
        }
        catch (Exception ex)
        {
            // WriteRunResult catches its own failures, so recording the error here cannot escape
            // this catch block.
            WriteRunResult(tenantId, DateTime.Now, ex.Message);
            Logger.LogError(ex, "[AutoBackup] 自动备份失败");
            return new(false, "自动备份失败：" + ex.Message);
        }
    }

    #endregion

    #region 清理

    /// <summary>
    /// 清理旧自动备份 — 只清理类型为「自动备份」的记录（手动备份永不清理），
    /// 保留最近 keepCount 份，先删物理文件，记录删除失败不影响新备份。
    /// 返回实际清理数量。
    /// </summary>
    public int CleanupOldAutoBackups(int keepCount)
    {
        // A value of 0 or less is treated as keeping one backup.
        if (keepCount < 1) keepCount = 1;
        var tenantId = ResolveTenantId();
        var deleted = 0;
        try
        {
            var list = BackupDal.GetBackupsByType(tenantId, "自动备份");
            // Keeps the first keepCount records in the order GetBackupsByType returns them. For
            // example, with 9 records and keepCount 7, only the last 2 are processed.
            if (list.Count <= keepCount) return 0;

            foreach (var record in list.Skip(keepCount))
            {
                try
                {
                    var hasFile = !string.IsNullOrWhiteSpace(record.BackupFilePatch)
                                  && File.Exists(record.BackupFilePatch!);
                    // A record whose local file is already gone and whose copy is uploaded is
                    // skipped and not counted.
                    if (!hasFile && record.CloudStatus == CloudSyncStatus.Uploaded)
                        continue;
                    if (hasFile)
                        BackupService.DeleteBackupFile(record.BackupFilePatch!);
                    // An uploaded record loses only its local file and keeps its record; a record
                    // that is not uploaded is deleted after its file.
                    if (record.CloudStatus != CloudSyncStatus.Uploaded)
                        BackupDal.DeleteBackupRecord(record.Id, tenantId);
                    // Counts every processed record, including uploaded ones where only the file
                    // was removed.
                    deleted++;
                }
                catch (Exception ex)
                {
                    // A failure on one record is logged, and the loop moves on to the next.
                    Logger.LogWarning(ex, "[AutoBackup] 清理旧备份失败：{File}", record.BackupFilePatch);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "[AutoBackup] 清理旧备份异常");
        }

        return deleted;
    }

    #endregion

    #region 私有

    /// <summary>写入自动备份执行结果。</summary>
    private void WriteRunResult(string tenantId, DateTime runTime, string error)
    {
        try
        {
            // The timestamp format is one that ParseDateTime reads back with the invariant
            // culture.
            ParamDal.BatchSaveDataParams(tenantId, new Dictionary<string, string>
            {
                [DbConstDefinitionDataParamCode.AutoBackupLastRunTime] = runTime.ToString("yyyy-MM-dd HH:mm:ss"),
                [DbConstDefinitionDataParamCode.AutoBackupLastError] = error ?? string.Empty
            });
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "[AutoBackup] 写入执行结果失败");
        }
    }

    private static string NonEmptyOr(string value, string fallback) =>
        string.IsNullOrWhiteSpace(value) ? fallback : value;

    /// <summary>
    /// Blank text gives the fallback; any other text except "1" or a case-insensitive "true" is
    /// false, so "yes" reads as false.
    /// </summary>
    private static bool ParseBool(string s, bool fallback) =>
        string.IsNullOrWhiteSpace(s) ? fallback : (s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase));

    private static int ParseInt(string s, int fallback) =>
        int.TryParse(s, out var v) ? v : fallback;

    /// <summary>
    /// Unparseable text yields null, the same as never having run.
    /// </summary>
    private static DateTime? ParseDateTime(string s) =>
        string.IsNullOrWhiteSpace(s) ? null : DateTime.TryParse(s, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var v) ? v : (DateTime?)null;

    #endregion
}

/// <summary>自动备份执行结果。</summary>
public record AutoBackupRunResult(bool Executed, string Message);
