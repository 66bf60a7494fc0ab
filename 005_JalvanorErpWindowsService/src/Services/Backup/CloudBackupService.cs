/*
 * Coordinates cloud copies of local database backups. Settings are kept as per-tenant parameter
 * rows: GetConfig reads them, fills in defaults, clamps values and decrypts the secret fields, and
 * SaveConfig writes them back the opposite way. The upload, download and sync methods each reload
 * that configuration, pick a registered provider whose name matches case-insensitively, and record
 * the cloud state of each backup record through the backup DAL. SyncPendingAsync runs
 * UploadBackupAsync once per pending record and counts the results.
 */
namespace Jalvanor.Erp.Windows.Service.Services.Backup;

using System;
using System.IO;
using System.Linq;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Microsoft.Extensions.Logging;

/// <summary>
/// 云端备份编排服务（支持多服务商）
/// </summary>
public class CloudBackupService
{
    private readonly Microsoft.Extensions.Logging.ILogger<CloudBackupService> Logger;
    private readonly DataParamDal ParamDal;
    private readonly DbBackupDal BackupDal;
    private readonly DbBackupService BackupService;
    private readonly ICurrentTenant CurrentTenant;
    private readonly System.Collections.Generic.IEnumerable<ICloudBackupProvider> Providers;

    /// <summary>
    /// 敏感字段参数 Code（保存时加密、读取时解密）
    /// </summary>
    private static readonly string[] EncryptedCodes = new[]
    {
        DbConstDefinitionDataParamCode.CloudBackupSecretId,
        DbConstDefinitionDataParamCode.CloudBackupSecretKey,
    };

    /// <summary>
    /// 构造函数
    /// </summary>
    public CloudBackupService(Microsoft.Extensions.Logging.ILogger<CloudBackupService> logger, DataParamDal paramDal, DbBackupDal backupDal, DbBackupService backupService, ICurrentTenant currentTenant, System.Collections.Generic.IEnumerable<ICloudBackupProvider> providers)
    {
        Logger = logger;
        ParamDal = paramDal;
        BackupDal = backupDal;
        BackupService = backupService;
        CurrentTenant = currentTenant;
        Providers = providers;
    }

    /// <summary>
    /// A missing tenant becomes an empty string, so every DAL lookup in this class gets a non-null
    /// tenant key.
    /// </summary>
    private string ResolveTenantId() => CurrentTenant.Id ?? string.Empty;

    /// <summary>
    /// 读取配置（含解密）
    /// </summary>
    public CloudBackupConfig GetConfig()
    {
        var tenantId = ResolveTenantId();
        var codes = new[]
        {
            DbConstDefinitionDataParamCode.CloudBackupProvider,
            DbConstDefinitionDataParamCode.CloudBackupRegion,
            DbConstDefinitionDataParamCode.CloudBackupAppId,
            DbConstDefinitionDataParamCode.CloudBackupSecretId,
            DbConstDefinitionDataParamCode.CloudBackupSecretKey,
            DbConstDefinitionDataParamCode.CloudBackupBucket,
            DbConstDefinitionDataParamCode.CloudBackupPathPrefix,
            DbConstDefinitionDataParamCode.CloudBackupAutoUploadEnabled,
            DbConstDefinitionDataParamCode.CloudBackupAutoUploadIntervalMinutes,
        };

        // Codes with no stored row read as empty, and null values also become empty. ToDictionary
        // throws if the DAL returns the same code twice.
        var rows = ParamDal.GetDataParamsByCodes(tenantId, codes)
            .ToDictionary(x => x.Code, x => x.Value ?? string.Empty);

        string Read(string c) => rows.TryGetValue(c, out var v) ? v : string.Empty;

        var cfg = new CloudBackupConfig
        {
            Provider = NonEmptyOr(Read(DbConstDefinitionDataParamCode.CloudBackupProvider), "TencentCos"),
            Region = NonEmptyOr(Read(DbConstDefinitionDataParamCode.CloudBackupRegion), "ap-beijing"),
            AppId = Read(DbConstDefinitionDataParamCode.CloudBackupAppId),
            SecretId = SecretCipher.Decrypt(Read(DbConstDefinitionDataParamCode.CloudBackupSecretId)),
            SecretKey = SecretCipher.Decrypt(Read(DbConstDefinitionDataParamCode.CloudBackupSecretKey)),
            Bucket = Read(DbConstDefinitionDataParamCode.CloudBackupBucket),
            PathPrefix = NonEmptyOr(Read(DbConstDefinitionDataParamCode.CloudBackupPathPrefix), "backups/"),
            AutoUploadEnabled = ParseBool(Read(DbConstDefinitionDataParamCode.CloudBackupAutoUploadEnabled)),
            AutoUploadIntervalMinutes = ParseInt(Read(DbConstDefinitionDataParamCode.CloudBackupAutoUploadIntervalMinutes), 30),
        };

        // Unparsable or missing values already fall back to 30 minutes. Anything parsed below 5 is
        // raised here, so a stored "2" reads as 5. SaveConfig applies the same floor.
        if (cfg.AutoUploadIntervalMinutes < 5)
        {
            cfg.AutoUploadIntervalMinutes = 5;
        }

        return cfg;
    }

    /// <summary>
    /// 写入配置（含加密）
    /// </summary>
    public void SaveConfig(CloudBackupConfig cfg)
    {
        if (cfg == null)
        {
            throw new ArgumentNullException(nameof(cfg));
        }

        // Null fields are saved as defaults or empty strings. A saved empty region or prefix comes
        // back as its default, because GetConfig applies NonEmptyOr. The flag is written as "1" or
        // "0", which ParseBool reads back.
        var pairs = new System.Collections.Generic.Dictionary<string, string>
        {
            [DbConstDefinitionDataParamCode.CloudBackupProvider] = cfg.Provider ?? "TencentCos",
            [DbConstDefinitionDataParamCode.CloudBackupRegion] = cfg.Region ?? string.Empty,
            [DbConstDefinitionDataParamCode.CloudBackupAppId] = cfg.AppId ?? string.Empty,
            [DbConstDefinitionDataParamCode.CloudBackupSecretId] = SecretCipher.Encrypt(cfg.SecretId ?? string.Empty),
            [DbConstDefinitionDataParamCode.CloudBackupSecretKey] = SecretCipher.Encrypt(cfg.SecretKey ?? string.Empty),
            [DbConstDefinitionDataParamCode.CloudBackupBucket] = cfg.Bucket ?? string.Empty,
            [DbConstDefinitionDataParamCode.CloudBackupPathPrefix] = cfg.PathPrefix ?? "backups/",
            [DbConstDefinitionDataParamCode.CloudBackupAutoUploadEnabled] = cfg.AutoUploadEnabled ? "1" : "0",
            [DbConstDefinitionDataParamCode.CloudBackupAutoUploadIntervalMinutes] = Math.Max(5, cfg.AutoUploadIntervalMinutes).ToString(),
        };

        ParamDal.BatchSaveDataParams(ResolveTenantId(), pairs);
    }

    /// <summary>
    /// 测试连接
    /// </summary>
    public System.Threading.Tasks.Task TestConnectionAsync(CloudBackupConfig cfg, System.Threading.CancellationToken ct = default)
    {
        // This uses the configuration passed in rather than the stored one, so unsaved settings
        // can be tried. It throws if no provider matches the name.
        return GetProvider(cfg.Provider).TestConnectionAsync(cfg, ct);
    }

    /// <summary>
    /// 上传指定备份记录的文件到云端
    /// </summary>
    public async System.Threading.Tasks.Task UploadBackupAsync(System.Guid recordId, System.Threading.CancellationToken ct = default)
    {
        var tenantId = ResolveTenantId();
        var record = BackupDal.GetById(recordId, tenantId)
            ?? throw new InvalidOperationException("备份记录不存在");

        // This is checked before any status change, so a record whose file is gone keeps its
        // previous cloud status.
        if (string.IsNullOrWhiteSpace(record.BackupFilePatch) || !File.Exists(record.BackupFilePatch))
        {
            throw new InvalidOperationException("本地备份文件已丢失，无法同步");
        }

        var cfg = GetConfig();
        if (!cfg.IsConfigured)
        {
            throw new InvalidOperationException("尚未配置云端备份参数");
        }

        var provider = GetProvider(cfg.Provider);

        var objectKey = BuildObjectKey(cfg, record);

        // The record is marked Uploading before the transfer. It ends as Success with the local
        // current time, or as Failed with a shortened error.
        BackupDal.UpdateCloudStatus(record.Id, CloudSyncStatus.Uploading, objectKey, null, null);

        try
        {
            await provider.UploadAsync(cfg, objectKey, record.BackupFilePatch, ct).ConfigureAwait(false);
            BackupDal.UpdateCloudStatus(record.Id, CloudSyncStatus.Success, objectKey, DateTime.Now, null);
            Logger.LogInformation("云端同步成功：{Key}", objectKey);
        }
        catch (Exception ex)
        {
            BackupDal.UpdateCloudStatus(record.Id, CloudSyncStatus.Failed, objectKey, null, TrimError(ex.Message));
            // The error is rethrown after the Failed status is stored, so callers still see the
            // failure. SyncPendingAsync relies on this to count failures.
            throw;
        }
    }

    /// <summary>
    /// 从云端下载恢复包到本地备份目录
    /// </summary>
    public async System.Threading.Tasks.Task DownloadBackupAsync(System.Guid recordId, System.Threading.CancellationToken ct = default)
    {
        var tenantId = ResolveTenantId();
        var record = BackupDal.GetById(recordId, tenantId)
            ?? throw new InvalidOperationException("备份记录不存在");

        // Only records whose upload finished with Success and that kept an object key can be
        // restored.
        if (record.CloudStatus != CloudSyncStatus.Success || string.IsNullOrWhiteSpace(record.CloudObjectKey))
        {
            throw new InvalidOperationException("该备份未同步到云端");
        }

        var cfg = GetConfig();
        if (!cfg.IsConfigured)
        {
            throw new InvalidOperationException("尚未配置云端备份参数");
        }

        var provider = GetProvider(cfg.Provider);
        // The local file name is reused when known, otherwise the last segment of the object key
        // is used. Either way the file lands in the backup service's directory.
        var targetFileName = !string.IsNullOrWhiteSpace(record.BackupFilePatch)
            ? Path.GetFileName(record.BackupFilePatch)
            : Path.GetFileName(record.CloudObjectKey);

        var localPath = Path.Combine(BackupService.BackupDirectory, targetFileName);

        await provider.DownloadAsync(cfg, record.CloudObjectKey, localPath, ct).ConfigureAwait(false);

        // The record is only repointed when its original local file is missing. If the original
        // still exists, the downloaded copy is written but the record keeps its old path.
        if (string.IsNullOrWhiteSpace(record.BackupFilePatch) || !File.Exists(record.BackupFilePatch))
        {
            BackupDal.UpdateBackupFilePath(record.Id, localPath);
        }
    }

    /// <summary>
    /// 批量上传所有未同步的备份
    /// </summary>
    public async System.Threading.Tasks.Task<SyncResult> SyncPendingAsync(bool respectAutoUploadFlag = false, System.Threading.CancellationToken ct = default)
    {
        var cfg = GetConfig();
        if (!cfg.IsConfigured)
        {
            return new SyncResult(0, 0, 0, "未配置云端参数");
        }
        // Scheduled callers pass true so the stored auto-upload switch is honoured. Manual callers
        // skip this check.
        if (respectAutoUploadFlag && !cfg.AutoUploadEnabled)
        {
            return new SyncResult(0, 0, 0, "自动上传未启用");
        }

        var pendings = BackupDal.GetPendingCloudUpload(ResolveTenantId());
        int success = 0, failed = 0, skipped = 0;
        foreach (var rec in pendings)
        {
            ct.ThrowIfCancellationRequested();
            // Records without a local file are counted as skipped instead of failed. This check
            // runs before UploadBackupAsync, which would otherwise throw and mark nothing.
            if (string.IsNullOrWhiteSpace(rec.BackupFilePatch) || !File.Exists(rec.BackupFilePatch))
            {
                skipped++;
                continue;
            }
            try
            {
                // Each call reloads the configuration and the record. Exceptions are caught per
                // record, so one failure does not stop the batch. Cancellation is the exception:
                // it is checked at the top of each iteration and escapes through
                // ThrowIfCancellationRequested.
                await UploadBackupAsync(rec.Id, ct).ConfigureAwait(false);
                success++;
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "定时上传单条失败：{Id}", rec.Id);
                failed++;
            }
        }

        // Scanned counts every pending record, so the success, failure and skip counts add up to
        // it unless cancellation stops the loop early.
        var msg = $"扫描 {pendings.Count} 条，成功 {success}，失败 {failed}，跳过 {skipped}";
        Logger.LogInformation("[CloudBackupSync] {Msg}", msg);
        return new SyncResult(pendings.Count, success, failed, msg);
    }

    /// <summary>
    /// 按 Provider 名称查找服务商实现
    /// </summary>
    private ICloudBackupProvider GetProvider(string providerName)
    {
        // The first provider whose name matches, ignoring case, wins. A name with no match throws,
        // which turns an unregistered provider setting into an error.
        var provider = this.Providers.FirstOrDefault(p => string.Equals(p.ProviderName, providerName, StringComparison.OrdinalIgnoreCase));
        return provider ?? throw new InvalidOperationException($"未注册云端备份服务商：{providerName}");
    }

    /// <summary>
    /// Builds the key from the normalized prefix, then the tenant (or "default" when the record has
    /// none), then the backup year and month as yyyyMM, then a file name. For example, prefix
    /// "backups/", no tenant and a local file "a.zip" give "backups/default/yyyyMM/a.zip".
    /// </summary>
    private static string BuildObjectKey(CloudBackupConfig cfg, Jalvanor.Erp.Models.Entites.DbBackupRecordEntity record)
    {
        var prefix = cfg.GetNormalizedPathPrefix();
        const string tenantSegment = "default";
        var tenant = string.IsNullOrWhiteSpace(record.TenantId) ? tenantSegment : record.TenantId;
        var datePart = record.BackupTime.ToString("yyyyMM");
        // Without a local path, the name is made from the backup timestamp and the record id in N
        // format, so it stays unique per record.
        var fileName = !string.IsNullOrWhiteSpace(record.BackupFilePatch)
            ? Path.GetFileName(record.BackupFilePatch)
            : $"qwx_{record.BackupTime:yyyyMMdd_HHmmss}_{record.Id:N}.zip";
        return $"{prefix}{tenant}/{datePart}/{fileName}";
    }

    private static string NonEmptyOr(string value, string fallback) => string.IsNullOrWhiteSpace(value) ? fallback : value;
    /// <summary>
    /// Only "1" or "true" in any case counts as enabled. For example "TRUE" gives true, while "yes"
    /// or "0" give false.
    /// </summary>
    private static bool ParseBool(string s) => !string.IsNullOrWhiteSpace(s) && (s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase));
    private static int ParseInt(string s, int fallback) => int.TryParse(s, out var v) ? v : fallback;
    /// <summary>
    /// Messages longer than 480 characters are cut and given an ellipsis. A 600-character message
    /// becomes 481 characters, to keep the stored error short.
    /// </summary>
    private static string TrimError(string msg) => string.IsNullOrEmpty(msg) ? string.Empty : (msg.Length <= 480 ? msg : msg.Substring(0, 480) + "…");
}

/// <summary>
/// 云端同步扫描结果
/// </summary>
public record SyncResult(int Scanned, int Succeeded, int Failed, string Message);
