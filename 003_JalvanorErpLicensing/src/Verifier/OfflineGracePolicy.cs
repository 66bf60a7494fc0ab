/*
 * Measures how many whole days have passed since the client was last online. LicenseVerifier
 * compares that count with the grace from the license claim and uses ExpiringSoonWarnDays as its
 * renewal-warning threshold.
 */
namespace Jalvanor.Erp.Licensing.Verifier;

/// <summary>离线宽限策略：默认 30 天。</summary>
public static class OfflineGracePolicy
{
    /// <summary>默认离线宽限天数。</summary>
    public const int DefaultGraceDays = 30;

    /// <summary>提示续费的剩余天数阈值。</summary>
    public const int ExpiringSoonWarnDays = 30;

    /// <summary>
    /// 计算距上次联网天数。lastSeenOnline = null（从未联网）返回 0。
    /// </summary>
    public static int DaysSinceLastOnline(DateTime? lastSeenOnline)
    {
        // A client that has never been online counts as 0 days, so it never exceeds any grace
        // period.
        if (lastSeenOnline is null) return 0;
        // ToUniversalTime treats an Unspecified kind as local time. A last-online time in the
        // future also yields 0.
        var delta = DateTime.UtcNow - lastSeenOnline.Value.ToUniversalTime();
        if (delta.TotalDays < 0) return 0;
        // Partial days are dropped: 30.9 days offline counts as 30.
        return (int)Math.Floor(delta.TotalDays);
    }

    /// <summary>是否超出离线宽限期。</summary>
    public static bool IsOfflineGraceExceeded(DateTime? lastSeenOnline, int graceDays)
        => DaysSinceLastOnline(lastSeenOnline) > graceDays;
}
