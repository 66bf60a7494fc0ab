using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites.Base;
using System;

namespace Jalvanor.Erp.Models.Entites;

/// <summary>
/// 数据库备份记录实体
/// </summary>
[Table(Name = "qwx_db_backup_record")]
public class DbBackupRecordEntity : BaseEntity
{
    /// <summary>
    /// BackupTime defaults to local time at construction, not when the file was written.
    /// </summary>
    public DbBackupRecordEntity()
    {
    }

    /// <summary>
    /// 备份时间
    /// </summary>
    [Column(IsNullable = true)]
    public DateTime BackupTime { get; set; } = DateTime.Now;

    /// <summary>
    /// 备份摘要
    /// </summary>
    [Column(DbType = "varchar(40)", IsNullable = true)]
    public string? BackupSummary { get; set; }

    /// <summary>
    /// 备份主机名
    /// </summary>
    [Column(DbType = "varchar(40)", IsNullable = true)]
    public string? BackupComputerName { get; set; }

    /// <summary>
    /// 备份文件路径
    /// </summary>
    [Column(DbType = "varchar(200)", IsNullable = true)]
    public string BackupFilePatch { get; set; }

    /// <summary>
    /// Stored as free text with no constraint on values.
    /// </summary>
    [Column(DbType = "varchar(40)", IsNullable = true)]
    public string BackupType { get; set; }

    /// <summary>
    /// 文件字节大小
    /// </summary>
    public long BackupFileSize { get; set; }

    /// <summary>
    /// 文件大小格式化
    /// </summary>
    [Column(DbType = "varchar(40)", IsNullable = true)]
    public string? BackupFileSizeFormat { get; set; }

    /// <summary>
    /// 云同步状态
    /// </summary>
    [Column(IsNullable = true)]
    public CloudSyncStatus CloudStatus { get; set; }

    /// <summary>
    /// 云端对象 Key（OSS Object Key）
    /// </summary>
    [Column(DbType = "varchar(255)", IsNullable = true)]
    public string? CloudObjectKey { get; set; }

    /// <summary>
    /// 最近一次上传时间
    /// </summary>
    [Column(IsNullable = true)]
    public DateTime? LastUploadTime { get; set; }

    /// <summary>
    /// 最近一次上传错误信息
    /// </summary>
    [Column(DbType = "varchar(500)", IsNullable = true)]
    public string? LastUploadError { get; set; }
}
