/*
 * Carries the request and result shapes for external data sources and for import batches. A data
 * source is saved with SaveDataSourceParam and listed as DataImportDataSourceDto, which adds its
 * connection text, test status and usage counters. Connection tests and read-only queries each
 * pair a parameter with a result type. Imported rows become DataImportRecordDto entries grouped by
 * BatchId, whose per-status counts roll up into DataImportBatchSummaryDto. ComputedStatus is the
 * only logic here. Reverting a batch is addressed by BatchId and reported through a preview and a
 * result.
 */
using Jalvanor.Erp.Models.Common.DataPort;
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Dtos
{
    #region 数据源管理

    /// <summary>数据源（列表展示）</summary>
    public class DataImportDataSourceDto
    {
        public Guid Id { get; set; }

        public string DataSourceName { get; set; } = string.Empty;

        /// <summary>连接类型：SqlServer / MySQL / PostgreSQL / Oracle / ODBC-DSN / OLEDB-Access / OLEDB-Excel</summary>
        public string DbType { get; set; } = string.Empty;

        /// <summary>结构化连接参数</summary>
        public DataSourceConnectionFields Fields { get; set; } = new DataSourceConnectionFields();

        /// <summary>连接字符串明文</summary>
        public string ConnectionStringPlain { get; set; } = string.Empty;

        /// <summary>获取数据SQL</summary>
        public string DefaultSql { get; set; } = string.Empty;

        /// <summary>测试状态：Untested/Success/Failed</summary>
        public string TestStatus { get; set; } = "Untested";

        /// <summary>
        /// Nullable, so a source that has never been tested has no time rather than a default date.
        /// </summary>
        public DateTime? LastTestTime { get; set; }

        public string LastTestMessage { get; set; } = string.Empty;

        /// <summary>
        /// UseCount is a plain int and LastUsedTime is nullable, so an unused source shows 0 and no
        /// time.
        /// </summary>
        public int UseCount { get; set; }

        public DateTime? LastUsedTime { get; set; }

        public string Remark { get; set; } = string.Empty;

        public string CreatorName { get; set; } = string.Empty;

        public DateTime CreationTime { get; set; }
    }

    /// <summary>新增/编辑数据源请求</summary>
    public class SaveDataSourceParam
    {
        /// <summary>
        /// Unlike the list DTO, this request carries no connection-string text, test status or
        /// usage counters, only the editable fields.
        /// </summary>
        public Guid Id { get; set; }

        public string DataSourceName { get; set; } = string.Empty;

        /// <summary>连接类型：SqlServer / MySQL / PostgreSQL / Oracle / ODBC-DSN / OLEDB-Access / OLEDB-Excel</summary>
        public string DbType { get; set; } = string.Empty;

        /// <summary>结构化连接参数</summary>
        public DataSourceConnectionFields Fields { get; set; } = new DataSourceConnectionFields();

        /// <summary>获取数据SQL</summary>
        public string DefaultSql { get; set; } = string.Empty;

        public string Remark { get; set; } = string.Empty;
    }

    /// <summary>测试连接请求</summary>
    public class TestDataSourceParam
    {
        /// <summary>
        /// The nullable Id lets a test run without a saved source. Fields has no initializer here,
        /// so it is null when a request omits it, unlike in the save and list DTOs.
        /// </summary>
        public Guid? Id { get; set; }

        /// <summary>连接类型：SqlServer / MySQL / PostgreSQL / Oracle / ODBC-DSN / OLEDB-Access / OLEDB-Excel</summary>
        public string DbType { get; set; } = string.Empty;

        /// <summary>连接串明文</summary>
        public string ConnectionStringPlain { get; set; } = string.Empty;

        /// <summary>结构化连接参数</summary>
        public DataSourceConnectionFields Fields { get; set; }
    }

    /// <summary>测试连接结果</summary>
    public class TestDataSourceResult
    {
        /// <summary>
        /// Message and ServerVersion start empty rather than null, so a failed result still has
        /// non-null text fields.
        /// </summary>
        public bool Ok { get; set; }

        public long ElapsedMs { get; set; }

        public string Message { get; set; } = string.Empty;

        public string ServerVersion { get; set; } = string.Empty;
    }

    /// <summary>执行只读 SELECT 取数请求</summary>
    public class RunDataSourceQueryParam
    {
        /// <summary>已存数据源的 Id</summary>
        public Guid? Id { get; set; }

        /// <summary>连接类型：SqlServer / MySQL / PostgreSQL / Oracle</summary>
        public string DbType { get; set; } = string.Empty;

        /// <summary>连接串明文</summary>
        public string ConnectionStringPlain { get; set; } = string.Empty;

        /// <summary>待执行的 SQL</summary>
        public string Sql { get; set; } = string.Empty;

        /// <summary>行数上限：默认 500000(50万)</summary>
        public int MaxRows { get; set; } = 500000;
    }

    /// <summary>执行只读 SELECT 取数结果</summary>
    public class RunDataSourceQueryResult
    {
        /// <summary>耗时(ms)</summary>
        public long ElapsedMs { get; set; }

        /// <summary>是否被 MaxRows 截断</summary>
        public bool Truncated { get; set; }

        /// <summary>截断时的标注提示</summary>
        public string TruncatedMessage { get; set; } = string.Empty;

        /// <summary>
        /// 列头（原始列名集合）
        /// </summary>
        public List<string> Headers { get; set; } = new List<string>();

        /// <summary>行列表，每行为 列名→值字符串 的字典</summary>
        public List<Dictionary<string, string>> Rows { get; set; } = new List<Dictionary<string, string>>();

        /// <summary>
        /// 列名→列 Comment（列名不区分大小写）
        /// </summary>
        public Dictionary<string, string> ColumnComments { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>表清单项</summary>
    public class DataSourceTableInfo
    {
        public string TableName { get; set; } = string.Empty;

        /// <summary>表/视图 Comment</summary>
        public string TableComment { get; set; } = string.Empty;

        /// <summary>估算行数</summary>
        public long EstimatedRows { get; set; }
    }
    #endregion

    #region 导入记录与撤回

    /// <summary>导入记录单行</summary>
    public class DataImportRecordDto
    {
        public Guid Id { get; set; }

        /// <summary>
        /// BatchId is a string with the same type as DataImportBatchSummaryDto.BatchId, and
        /// RowIndex orders the rows within the batch.
        /// </summary>
        public string BatchId { get; set; } = string.Empty;

        public int RowIndex { get; set; }

        public DateTime BatchStartTime { get; set; }

        /// <summary>本行状态：Success/Overwrite/Skipped/Failed/Reverted</summary>
        public string Status { get; set; } = string.Empty;

        /// <summary>
        /// The text fields here default to string.Empty, so a successful row still has non-null
        /// ErrorType and ErrorMessage.
        /// </summary>
        public string RawDataJson { get; set; } = string.Empty;

        public string ResultId { get; set; } = string.Empty;

        public string ErrorType { get; set; } = string.Empty;

        public string ErrorMessage { get; set; } = string.Empty;

        public string TargetType { get; set; } = string.Empty;

        public string FileName { get; set; } = string.Empty;

        public string CreatorName { get; set; } = string.Empty;

        public DateTime CreationTime { get; set; }
    }

    /// <summary>导入批次汇总</summary>
    public class DataImportBatchSummaryDto
    {
        public string BatchId { get; set; } = string.Empty;

        /// <summary>导入对象类型</summary>
        public string TargetType { get; set; } = string.Empty;

        /// <summary>导入对象类型名</summary>
        public string TargetTypeName { get; set; } = string.Empty;

        public string FileName { get; set; } = string.Empty;

        public string FileHash { get; set; } = string.Empty;

        public DateTime BatchStartTime { get; set; }

        /// <summary>
        /// The per-status counts mirror the record Status values Success, Overwrite, Skipped,
        /// Failed and Reverted, and TotalCount is stored separately rather than summed from them.
        /// </summary>
        public int TotalCount { get; set; }

        public int SuccessCount { get; set; }

        public int OverwriteCount { get; set; }

        public int SkippedCount { get; set; }

        public int FailedCount { get; set; }

        public int RevertedCount { get; set; }

        /// <summary>冲突策略</summary>
        public string ConflictStrategy { get; set; } = string.Empty;

        /// <summary>批次汇总状态：Empty/Success/PartialSuccess/Failed/Reverted</summary>
        public string ComputedStatus
        {
            get
            {
                // This check runs first, so a batch with TotalCount 0 is Empty whatever its other
                // counts are.
                if (TotalCount == 0)
                {
                    return "Empty";
                }
                // Reverted needs at least one success or overwrite row, with reverted rows
                // covering all of them: Success 6, Overwrite 2 and Reverted 8 gives Reverted,
                // while Reverted 7 falls through. With no success or overwrite rows this branch
                // never fires.
                if (RevertedCount > 0 && RevertedCount >= (SuccessCount + OverwriteCount) && (SuccessCount + OverwriteCount) > 0)
                {
                    return "Reverted";
                }
                // Applies only when every row failed: Total 5 with Failed 5 gives Failed, while
                // Failed 4 of 5 moves on.
                if (FailedCount == TotalCount)
                {
                    return "Failed";
                }
                // Success requires zero failed, skipped and reverted rows. The counts are not
                // compared with TotalCount, so Total 4 with every other count at zero also yields
                // Success.
                if (FailedCount == 0 && SkippedCount == 0 && RevertedCount == 0)
                {
                    return "Success";
                }
                // Every remaining case is PartialSuccess, for example Success 8 and Skipped 2 out
                // of 10, or a revert that covers only some of the successful rows.
                return "PartialSuccess";
            }
        }

        public string CreatorName { get; set; } = string.Empty;
    }

    /// <summary>撤回预览结果</summary>
    public class RevertBatchPreviewDto
    {
        public string BatchId { get; set; } = string.Empty;

        public string TargetType { get; set; } = string.Empty;

        /// <summary>
        /// The preview counts are separate integers, and nothing here checks that they add up to
        /// CandidateCount or to the number of Rows.
        /// </summary>
        public int CandidateCount { get; set; }

        public int UnchangedCount { get; set; }

        public int ChangedCount { get; set; }

        public int OverwriteCount { get; set; }

        public int OrphanCount { get; set; }

        public int ReferencedCount { get; set; }

        /// <summary>
        /// Rows starts as an empty list, so a new preview never has a null Rows.
        /// </summary>
        public List<RevertBatchPreviewRow> Rows { get; set; } = new List<RevertBatchPreviewRow>();
    }

    public class RevertBatchPreviewRow
    {
        public Guid RecordId { get; set; }

        public int RowIndex { get; set; }

        public string ResultId { get; set; } = string.Empty;

        /// <summary>行状态</summary>
        public string State { get; set; } = string.Empty;

        /// <summary>
        /// Both timestamps are nullable, so a preview row can carry neither time.
        /// </summary>
        public DateTime? CreationTime { get; set; }

        public DateTime? LastModificationTime { get; set; }
    }

    /// <summary>撤回参数</summary>
    public class RevertBatchParam
    {
        /// <summary>
        /// BatchId selects the batch, and Mode falls back to "Auto" and Reason to empty when the
        /// caller omits them.
        /// </summary>
        public string BatchId { get; set; } = string.Empty;

        /// <summary>撤回模式，默认 Auto</summary>
        public string Mode { get; set; } = "Auto";

        /// <summary>撤回原因</summary>
        public string Reason { get; set; } = string.Empty;
    }

    /// <summary>撤回结果</summary>
    public class RevertBatchResult
    {
        /// <summary>
        /// Each outcome is a separate count, and Message starts empty rather than null.
        /// </summary>
        public int DeletedCount { get; set; }

        public int SkippedChangedCount { get; set; }

        public int SkippedOverwriteCount { get; set; }

        public int OrphanCount { get; set; }

        public int FailedCount { get; set; }

        public string Message { get; set; } = string.Empty;
    }
    #endregion
}
