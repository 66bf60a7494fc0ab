namespace Jalvanor.Erp.Windows.Service.Services.Backup;

/// <summary>
/// 云端备份服务商（按 ProviderName 由 CloudBackupService 选用）
/// </summary>
public interface ICloudBackupProvider
{
    /// <summary>服务商名称（与配置 CloudBackupProvider 对应，如 TencentCos）</summary>
    string ProviderName { get; }

    /// <summary>测试连接</summary>
    Task TestConnectionAsync(CloudBackupConfig cfg, CancellationToken ct = default);

    /// <summary>上传本地文件到对象 Key</summary>
    Task UploadAsync(CloudBackupConfig cfg, string objectKey, string localFilePath, CancellationToken ct = default);

    /// <summary>下载对象到本地路径</summary>
    Task DownloadAsync(CloudBackupConfig cfg, string objectKey, string targetLocalPath, CancellationToken ct = default);

    /// <summary>对象是否存在</summary>
    Task<bool> ExistsAsync(CloudBackupConfig cfg, string objectKey, CancellationToken ct = default);
}
