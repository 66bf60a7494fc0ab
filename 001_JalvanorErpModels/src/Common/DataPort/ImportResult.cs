/*
 * Defines the result shapes of an import run. A per-row entry carries status, error and raw cells,
 * and a batch summary holds counters, a status string and the row list. Constant sets cover error
 * kinds and batch statuses. All of it is plain data: nothing here computes counts or a status from
 * the rows.
 */
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Common.DataPort
{
    /// <summary>
    /// 一笔业务数据的导入结果。
    /// </summary>
    public enum ImportRowStatus
    {
        Success = 0,
        Overwritten = 1,
        Skipped = 2,
        Failed = 3
    }

    /// <summary>
    /// 导入失败的错误分类。前端可按类型做差异化展示。
    /// </summary>
    public static class ImportErrorType
    {
        /// <summary>必填字段为空，或未映射且无默认值。</summary>
        public const string RequiredMissing = "RequiredMissing";
        /// <summary>数据类型不匹配，或数据格式无法解析。</summary>
        public const string TypeMismatch = "TypeMismatch";
        /// <summary>业务键重复（听命于 ConflictStrategy）。</summary>
        public const string Duplicate = "Duplicate";
        /// <summary>业务规则不通过。</summary>
        public const string BusinessRule = "BusinessRule";
        /// <summary>系统错误（数据库异常等）。</summary>
        public const string SystemError = "SystemError";
    }

    /// <summary>
    /// One entry per source row. ErrorType is a plain string whose listed values are the
    /// ImportErrorType constants.
    /// </summary>
    public class ImportRowResult
    {
        public int RowIndex { get; set; }

        /// <summary>该行的导入结果状态。</summary>
        public ImportRowStatus Status { get; set; }

        /// <summary>成功写入的业务主键（成功行有值，便于结果回写 Excel）</summary>
        public string ResultId { get; set; }

        public string ErrorType { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>原始 Excel 行（Header → Value），便于回显失败原因。</summary>
        public Dictionary<string, string> RawData { get; set; } = new Dictionary<string, string>();
    }

    public class ImportBatchResult
    {
        public string BatchId { get; set; } = string.Empty;

        /// <summary>
        /// The five counters are independent setters; nothing here ties them to TotalCount or to
        /// Rows, so they agree only if whoever fills the result keeps them in step.
        /// </summary>
        public int TotalCount { get; set; }
        public int SuccessCount { get; set; }
        public int OverwriteCount { get; set; }
        public int SkippedCount { get; set; }
        public int FailedCount { get; set; }

        /// <summary>
        /// 批次状态：
        /// "Success"     — 全部成功
        /// "PartialSuccess" — 部分成功
        /// "Failed"      — 全部失败
        /// "Aborted"     — 用户选了"出现冲突则整批中止"
        /// </summary>
        public string Status { get; set; } = string.Empty;

        /// <summary>
        /// Starts as an empty list, so rows can be added without a null check.
        /// </summary>
        public List<ImportRowResult> Rows { get; set; } = new List<ImportRowResult>();

        /// <summary>AbortAll 触发原因（前端显示用）。</summary>
        public string AbortReason { get; set; }
    }

    /// <summary>批次状态常量。</summary>
    public static class ImportBatchStatus
    {
        /// <summary>
        /// Holds a fifth value, Processing, beyond the four states listed on
        /// ImportBatchResult.Status; these are the strings that property takes.
        /// </summary>
        public const string Processing = "Processing";
        public const string Success = "Success";
        public const string PartialSuccess = "PartialSuccess";
        public const string Failed = "Failed";
        public const string Aborted = "Aborted";
    }
}
