using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos.Base;
using System;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 数据备份记录 Dto
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class DbBackupRecordDto : BaseDto
    {
        /// <summary>
        /// 备份时间
        /// </summary>
        public DateTime BackupTime { get; set; } = DateTime.Now;

        /// <summary>
        /// 备份的摘要信息
        /// </summary>
        public string? BackupSummary { get; set; }

        /// <summary>
        /// 备份的电脑名称
        /// </summary>
        public string? BackupComputerName { get; set; }

        /// <summary>
        /// 备份文件的路径
        /// </summary>
        public string? BackupFilePatch { get; set; }

        /// <summary>
        /// 备份类型
        /// </summary>
        public string? BackupType { get; set; }

        /// <summary>
        /// 备份文件大小（字节）
        /// </summary>
        public long BackupFileSize { get; set; }

        /// <summary>
        /// 备份文件大小格式化
        /// </summary>
        public string? BackupFileSizeFormat { get; set; }

        /// <summary>
        /// 云端同步状态
        /// </summary>
        public CloudSyncStatus CloudStatus { get; set; }

        /// <summary>
        /// 云端对象键
        /// </summary>
        public string? CloudObjectKey { get; set; }

        /// <summary>
        /// 最后一次上传时间
        /// </summary>
        public DateTime? LastUploadTime { get; set; }

        /// <summary>
        /// 最后一次上传错误
        /// </summary>
        public string? LastUploadError { get; set; }
    }
}
