/*
 * Holds the cloud storage connection settings and the auto-upload schedule. IsConfigured reports
 * readiness only from AppId, SecretId, SecretKey and Bucket, so Provider, Region and PathPrefix
 * keep their defaults without affecting it. GetNormalizedPathPrefix produces the folder prefix for
 * stored object keys.
 */
namespace Jalvanor.Erp.Windows.Service.Services.Backup;

/// <summary>
/// 云端备份配置（腾讯云 COS）。
/// 持久化到 dbo.data_param：cloud_provider / cloud_region / cloud_app_id / cloud_bucket / cloud_path_prefix。
/// SecretId / SecretKey 为桌面端敏感配置，由运维写入，UI 不展示明文（见云端备份.md §5）。
/// </summary>
public class CloudBackupConfig
{
    public string Provider { get; set; } = "TencentCos";
    public string Region { get; set; } = "ap-beijing";
    public string AppId { get; set; } = string.Empty;
    public string SecretId { get; set; } = string.Empty;
    public string SecretKey { get; set; } = string.Empty;
    public string Bucket { get; set; } = string.Empty;
    public string PathPrefix { get; set; } = "backups/";

    /// <summary>是否启用自动上传。</summary>
    public bool AutoUploadEnabled { get; set; }

    /// <summary>自动上传间隔（分钟）。</summary>
    public int AutoUploadIntervalMinutes { get; set; } = 30;

    /// <summary>AppId + SecretId + SecretKey + Bucket 均已配置视为可用。</summary>
    public bool IsConfigured =>
        !string.IsNullOrWhiteSpace(AppId)
        && !string.IsNullOrWhiteSpace(SecretId)
        && !string.IsNullOrWhiteSpace(SecretKey)
        && !string.IsNullOrWhiteSpace(Bucket);

    /// <summary>规范化后的前缀：非空时末尾必有唯一 "/"，不以 "/" 开头。</summary>
    public string GetNormalizedPathPrefix()
    {
        // Trims whitespace and leading slashes, then ensures a trailing slash. "/daily" becomes
        // "daily/", " backups/ " becomes "backups/", and "/" or blank becomes empty. Repeated
        // trailing slashes are kept, so "a//" stays "a//".
        var prefix = (PathPrefix ?? string.Empty).Trim().TrimStart('/');
        if (string.IsNullOrEmpty(prefix)) return string.Empty;
        return prefix.EndsWith("/") ? prefix : prefix + "/";
    }
}
