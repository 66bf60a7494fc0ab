using System;

namespace Jalvanor.Erp.Dals.DataPort;

/// <summary>
/// 查重结果 — 记录已存在的行时的额外上下文
/// </summary>
public class RowCheckResult
{
    /// <summary>
    /// 状态：Exists / New
    /// </summary>
    public string State { get; set; } = string.Empty;
    /// <summary>
    /// Empty when the row is new; set to the existing record's id when State is Exists.
    /// </summary>
    public string ResultId { get; set; } = string.Empty;
    /// <summary>
    /// Null when no existing record was found.
    /// </summary>
    public DateTime? CreationTime { get; set; }
    public DateTime? LastModificationTime { get; set; }
}
