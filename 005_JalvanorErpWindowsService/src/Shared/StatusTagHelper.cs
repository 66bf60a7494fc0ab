/*
 * Maps audit and takeover status enums to color names and display text, so tags show the same
 * label in every component.
 */
using Jalvanor.Erp.Models.Common.Enums;

namespace Jalvanor.Erp.Windows.Service.Shared;

/// <summary>
/// 状态 → 颜色/文本 的统一字典。
/// 消除组件内重复的 switch 表达式。
/// </summary>
public static class StatusTagHelper
{
    /// <summary>
    /// These color names are ones ColorMapper recognizes: green gives Success, red gives Danger,
    /// and gold and orange give Warning. Any status not listed falls to gold.
    /// </summary>
    public static string AuditStatusColor(AuditStatus status) => status switch
    {
        AuditStatus.Approved => "green",
        AuditStatus.Rejected => "red",
        _ => "gold"
    };

    /// <summary>
    /// Any status not listed gets the default text, which pairs with the gold default color.
    /// </summary>
    public static string AuditStatusText(AuditStatus status) => status switch
    {
        AuditStatus.Approved => "已审核",
        AuditStatus.Rejected => "审核拒绝",
        _ => "待审核"
    };

    /// <summary>
    /// Partial gets orange; any other status not listed defaults to gold.
    /// </summary>
    public static string TakeoverStatusColor(TakeoverStatus status) => status switch
    {
        TakeoverStatus.Approved => "green",
        TakeoverStatus.Rejected => "red",
        TakeoverStatus.Partial => "orange",
        _ => "gold"
    };

    public static string TakeoverStatusText(TakeoverStatus status) => status switch
    {
        TakeoverStatus.Approved => "验收通过",
        TakeoverStatus.Rejected => "验收不通过",
        TakeoverStatus.Partial => "部分验收",
        _ => "待验收"
    };
}
