/*
 * Stores one row per source row of an import, with its Excel row number, outcome status, raw data
 * as JSON and any error. Rows of one import share a BatchId and repeat the batch-level details on
 * every row: file name, size and hash, conflict strategy, mapping template and source. This lets
 * the BatchId and BatchId-with-Status indexes list or count a batch's rows by outcome. RevertedAt
 * stays null until a revert time is written.
 */
using Jalvanor.Erp.Models.Entites.Base;
using FreeSql.DataAnnotations;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;

[Description("资料导入记录")]
[Table(Name = "qwx_data_import_record")]
[Index("idx_di_batch", "BatchId")]
[Index("idx_di_batch_status", "BatchId,Status")]
[Index("idx_di_creator_time", "CreatorId,CreationTime")]
[Index("idx_di_target_type", "TargetType,TenantId")]
public class DataImportRecordEntity : BaseEntity
{
    [Description("批次Id")]
    [Column(DbType = "varchar(36)", IsNullable = true)]
    public string BatchId { get; set; } = string.Empty;

    [Description("Excel行号")]
    [Column(IsNullable = true)]
    public int RowIndex { get; set; }

    [Description("导入状态")]
    [Column(DbType = "varchar(16)", IsNullable = true)]
    public string Status { get; set; } = string.Empty;

    [Description("原始数据JSON")]
    [Column(DbType = "text", IsNullable = true)]
    public string RawDataJson { get; set; } = string.Empty;

    /// <summary>
    /// ResultId is sized at 36 characters, the length of a hyphenated Guid string (32 hex digits
    /// plus 4 hyphens).
    /// </summary>
    [Description("结果实体Id")]
    [Column(DbType = "varchar(36)", IsNullable = true)]
    public string ResultId { get; set; } = string.Empty;

    [Description("错误类型")]
    [Column(DbType = "varchar(32)", IsNullable = true)]
    public string ErrorType { get; set; } = string.Empty;

    [Description("错误信息")]
    [Column(DbType = "varchar(500)", IsNullable = true)]
    public string ErrorMessage { get; set; } = string.Empty;

    [Description("导入目标类型")]
    [Column(DbType = "varchar(32)", IsNullable = true)]
    public string TargetType { get; set; } = string.Empty;

    [Description("文件名")]
    [Column(DbType = "varchar(255)", IsNullable = true)]
    public string FileName { get; set; } = string.Empty;

    /// <summary>
    /// FileSize is a long, so file sizes above int's limit of about 2.1 billion bytes still fit.
    /// </summary>
    [Description("文件字节数")]
    [Column(IsNullable = true)]
    public long FileSize { get; set; }

    /// <summary>
    /// A SHA-256 digest is 32 bytes, which is 64 characters as hex text, matching the column width.
    /// </summary>
    [Description("文件SHA256")]
    [Column(DbType = "varchar(64)", IsNullable = true)]
    public string FileHash { get; set; } = string.Empty;

    [Description("冲突策略")]
    [Column(DbType = "varchar(16)", IsNullable = true)]
    public string ConflictStrategy { get; set; } = string.Empty;

    /// <summary>
    /// BatchStartTime defaults to the local DateTime.Now at the moment each object is built, so
    /// rows of one batch carry different times unless the same value is assigned to all of them.
    /// </summary>
    [Description("批次开始时间")]
    [Column(IsNullable = true)]
    public DateTime BatchStartTime { get; set; } = DateTime.Now;

    [Description("映射模板Id")]
    [Column(DbType = "varchar(36)", IsNullable = true)]
    public string MappingTemplateId { get; set; } = string.Empty;

    [Description("数据来源")]
    [Column(DbType = "varchar(16)", IsNullable = true)]
    public string SourceType { get; set; } = "File";

    [Description("数据源Id")]
    [Column(DbType = "varchar(36)", IsNullable = true)]
    public string DataSourceId { get; set; } = string.Empty;

    [Description("数据源SQL")]
    [Column(DbType = "varchar(2000)", IsNullable = true)]
    public string DataSourceSql { get; set; } = string.Empty;

    [Description("撤销时间")]
    [Column(IsNullable = true)]
    public DateTime? RevertedAt { get; set; }

    [Description("撤销模式")]
    [Column(DbType = "varchar(16)", IsNullable = true)]
    public string RevertMode { get; set; } = string.Empty;

    [Description("撤销原因")]
    [Column(DbType = "varchar(500)", IsNullable = true)]
    public string RevertReason { get; set; } = string.Empty;
}
