/*
 * Holds the immutable outcome of a license check: a status, a message for display, the claims when
 * they could be read, and day counters. IsUsable and IsReadOnlyMode map the status onto how the
 * application should run.
 */
using Jalvanor.Erp.Licensing.Claims;

namespace Jalvanor.Erp.Licensing.Verifier;

/// <summary>License 校验结果。用于决定客户端软件是否进入受限模式。</summary>
public sealed class LicenseValidationResult
{
    /// <summary>总体状态。</summary>
    public LicenseValidationStatus Status { get; }

    /// <summary>人类可读原因。</summary>
    public string Reason { get; }

    /// <summary>解析出的有效载荷。校验失败时为 null。</summary>
    public LicenseClaims? Claims { get; }

    /// <summary>剩余授权天数 (整天向下取整)。提示续费用。</summary>
    public int DaysRemaining { get; }

    /// <summary>距上次在线天数。0 = 最近刚联网成功过。</summary>
    public int DaysSinceLastOnline { get; }

    /// <summary>
    /// The day counters default to 0 for results that do not compute them.
    /// </summary>
    public LicenseValidationResult(
        LicenseValidationStatus status,
        string reason,
        LicenseClaims? claims = null,
        int daysRemaining = 0,
        int daysSinceLastOnline = 0)
    {
        Status = status;
        Reason = reason;
        Claims = claims;
        DaysRemaining = daysRemaining;
        DaysSinceLastOnline = daysSinceLastOnline;
    }

    /// <summary>授权完全可用（含"即将到期"警告态）。</summary>
    public bool IsUsable =>
        Status == LicenseValidationStatus.Valid ||
        Status == LicenseValidationStatus.ValidExpiringSoon;

    /// <summary>离线宽限已超标 → 只读模式。</summary>
    public bool IsReadOnlyMode => Status == LicenseValidationStatus.OfflineGraceExceeded;

    /// <summary>
    /// Used for failures found before the claims are extracted, so Claims is null and both counters
    /// are 0.
    /// </summary>
    public static LicenseValidationResult Fail(LicenseValidationStatus status, string reason)
        => new(status, reason);
}
