namespace Jalvanor.Erp.Models.Common.Enums
{
    /// <summary>
    /// 云端同步状态
    /// </summary>
    public enum CloudSyncStatus
    {
        /// <summary>
        /// 未同步
        /// </summary>
        NotSynced = 0,
        /// <summary>
        /// 上传中
        /// </summary>
        Uploading = 1,
        /// <summary>
        /// 已同步
        /// </summary>
        Synced = 2,
        /// <summary>
        /// 失败
        /// </summary>
        Failed = 3,
        /// <summary>
        /// 已同步（同 Synced）
        /// </summary>
        Success = Synced,
        /// <summary>
        /// 已上传云端（同 Synced）
        /// </summary>
        Uploaded = Synced
    }
}
