/*
 * Holds the automatic backup schedule, the retention count, the login reminder flag and the
 * outcome of the last run. It also turns the hour and minute into a concrete run time for a given
 * day. The time is exchanged as "HH:mm" text through TimeText and SetTimeText, so a stored value
 * round-trips only when it is valid.
 */
namespace Jalvanor.Erp.Windows.Service.Services.Backup;

/// <summary>
/// 自动备份配置（每日 03:00 备份 + 保留最近 N 份自动备份）。
/// 持久化到 dbo.data_param：auto_backup_enabled / auto_backup_time / auto_backup_keep_count / auto_backup_last_run_time。
/// </summary>
public class AutoBackupOptions
{
    public bool Enabled { get; set; } = true;

    /// <summary>备份时点（小时，0-23）。</summary>
    public int Hour { get; set; } = 3;

    /// <summary>备份时点（分钟，0-59）。</summary>
    public int Minute { get; set; } = 0;

    /// <summary>备份时点的 "HH:mm" 格式（与参数表 auto_backup_time 同一格式）。</summary>
    public string TimeText => $"{Hour:D2}:{Minute:D2}";

    /// <summary>保留最近多少份自动备份。</summary>
    public int KeepCount { get; set; } = 7;

    /// <summary>登录时提示当日备份状态。</summary>
    public bool LoginRemind { get; set; } = true;

    /// <summary>上次自动备份执行时间。</summary>
    public DateTime? LastRunTime { get; set; }

    /// <summary>上次自动备份失败的错误摘要（空=成功）。</summary>
    public string LastError { get; set; } = string.Empty;

    /// <summary>某一天的计划执行时间。</summary>
    public DateTime ScheduledTimeOf(DateTime day)
    {
        // Drops the time of day from day first, so passing DateTime.Now at 14:20 with Hour 3
        // yields today at 03:00, not tomorrow.
        return day.Date.AddHours(Hour).AddMinutes(Minute);
    }

    /// <summary>
    /// 从 "HH:mm" 字符串设置时点（非法输入静默忽略，保留当前值）。
    /// </summary>
    public void SetTimeText(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return;
        // "7:30:00" splits into three parts and is ignored, and "3:5" is accepted as Hour 3,
        // Minute 5.
        var parts = text.Trim().Split(':');
        if (parts.Length != 2) return;
        if (!int.TryParse(parts[0], out var hour) || !int.TryParse(parts[1], out var minute)) return;
        // "24:00" or "12:60" fails here, so a failed parse or range check leaves both Hour and
        // Minute unchanged.
        if (hour < 0 || hour > 23 || minute < 0 || minute > 59) return;
        Hour = hour;
        Minute = minute;
    }
}
