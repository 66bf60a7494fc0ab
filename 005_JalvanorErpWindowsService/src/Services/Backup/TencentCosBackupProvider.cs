/*
 * Backs up files to Tencent Cloud COS object storage and restores them, and can also test the
 * connection and check whether an object exists. Each public method runs a blocking COS SDK call
 * inside Task.Run. It builds a fresh client from the config it is given, through CreateClient, and
 * strips leading slashes from the object key with NormalizeKey. SDK client and server exceptions
 * are rethrown as InvalidOperationException, with the HTTP status and error code added for server
 * errors. The one exception is a 404 in ExistsAsync, which returns false. Apart from the logger,
 * no state is kept between calls.
 */
using COSXML;
using COSXML.Auth;
using COSXML.CosException;
using COSXML.Model.Object;
using COSXML.Model.Bucket;
using Microsoft.Extensions.Logging;

namespace Jalvanor.Erp.Windows.Service.Services.Backup;

/// <summary>
/// 腾讯云 COS 云备份 Provider
/// </summary>
public class TencentCosBackupProvider : ICloudBackupProvider
{
    /// <summary>
    /// Provider 名称
    /// </summary>
    public string ProviderName => "TencentCos";

    /// <summary>
    /// Used only to log successful uploads and downloads; failures reach the caller as exceptions.
    /// </summary>
    private readonly ILogger<TencentCosBackupProvider> Logger;

    /// <summary>
    /// 构造函数
    /// </summary>
    public TencentCosBackupProvider(ILogger<TencentCosBackupProvider> logger)
    {
        Logger = logger;
    }

    /// <summary>
    /// 测试连接
    /// </summary>
    public Task TestConnectionAsync(CloudBackupConfig cfg, CancellationToken ct = default)
    {
        return Task.Run(() =>
        {
            // The token is checked only here and given to Task.Run; it is not passed to the SDK
            // call, so a request that has started runs to completion.
            ct.ThrowIfCancellationRequested();

            // Config validation happens before the try, so a missing field surfaces as the plain
            // InvalidOperationException thrown by CreateClient.
            var server = CreateClient(cfg);
            try
            {
                // Success simply means no exception was thrown: the bucket is reachable and the
                // credentials were accepted.
                var req = new HeadBucketRequest(cfg.Bucket);
                server.HeadBucket(req);
            }
            catch (CosClientException cce)
            {
                throw new InvalidOperationException($"COS 客户端异常：{cce.Message}", cce);
            }
            catch (CosServerException cse)
            {
                throw new InvalidOperationException($"COS 服务端异常: HTTP {cse.statusCode} {cse.errorCode} {cse.errorMessage}", cse);
            }
        }, ct);
    }

    /// <summary>
    /// 上传文件
    /// </summary>
    public Task UploadAsync(CloudBackupConfig cfg, string objectKey, string localFilePath, CancellationToken ct = default)
    {
        return Task.Run(() =>
        {
            ct.ThrowIfCancellationRequested();

            // Checked before a client is built, so a missing local file gives
            // FileNotFoundException rather than a COS client error.
            if (!File.Exists(localFilePath))
            {
                throw new FileNotFoundException("本地备份文件不存在", localFilePath);
            }

            var server = CreateClient(cfg);
            try
            {
                var req = new PutObjectRequest(cfg.Bucket, NormalizeKey(objectKey), localFilePath);
                server.PutObject(req);
                // The raw key is logged, so "/a/b.zip" is logged with its slash but stored as
                // "a/b.zip".
                Logger.LogInformation("COS 上传成功：{Bucket}/{Key} <- {Path}", cfg.Bucket, objectKey, localFilePath);
            }
            catch (CosClientException cce)
            {
                throw new InvalidOperationException($"COS 上传客户端异常：{cce.Message}", cce);
            }
            catch (CosServerException cse)
            {
                throw new InvalidOperationException($"COS 上传服务端异常: HTTP {cse.statusCode} {cse.errorCode} {cse.errorMessage}", cse);
            }
        }, ct);
    }

    /// <summary>
    /// 下载文件
    /// </summary>
    public Task DownloadAsync(CloudBackupConfig cfg, string objectKey, string targetLocalPath, CancellationToken ct = default)
    {
        return Task.Run(() =>
        {
            ct.ThrowIfCancellationRequested();

            // GetObjectRequest takes the folder and the file name separately and gets no
            // folder-creation step here, so the folder is created first. For "D:\restore\db.bak"
            // it gets "D:\restore" and "db.bak". A bare file name yields an empty folder, and that
            // case is skipped.
            var dir = Path.GetDirectoryName(targetLocalPath);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            var server = CreateClient(cfg);
            try
            {
                // A null folder, such as one from a root path, is passed as an empty string.
                var req = new GetObjectRequest(cfg.Bucket, NormalizeKey(objectKey), Path.GetDirectoryName(targetLocalPath) ?? string.Empty, Path.GetFileName(targetLocalPath));
                server.GetObject(req);
                Logger.LogInformation("COS 下载成功：{Bucket}/{Key} -> {Path}", cfg.Bucket, objectKey, targetLocalPath);
            }
            catch (CosClientException cce)
            {
                throw new InvalidOperationException($"COS 下载客户端异常：{cce.Message}", cce);
            }
            catch (CosServerException cse)
            {
                throw new InvalidOperationException($"COS 下载服务端异常: HTTP {cse.statusCode} {cse.errorCode} {cse.errorMessage}", cse);
            }
        }, ct);
    }

    /// <summary>
    /// 检查对象是否存在
    /// </summary>
    public Task<bool> ExistsAsync(CloudBackupConfig cfg, string objectKey, CancellationToken ct = default)
    {
        return Task.Run(() =>
        {
            ct.ThrowIfCancellationRequested();

            var server = CreateClient(cfg);
            try
            {
                var req = new HeadObjectRequest(cfg.Bucket, NormalizeKey(objectKey));
                server.HeadObject(req);
                return true;
            }
            catch (CosServerException cse) when (cse.statusCode == 404)
            {
                return false;
            }
            catch (CosClientException cce)
            {
                throw new InvalidOperationException($"COS Head 客户端异常：{cce.Message}", cce);
            }
            catch (CosServerException cse)
            {
                throw new InvalidOperationException($"COS Head 服务端异常: HTTP {cse.statusCode} {cse.errorCode} {cse.errorMessage}", cse);
            }
        }, ct);
    }

    /// <summary>
    /// 规范化对象 Key
    /// </summary>
    private static string NormalizeKey(string key)
    {
        // Example: "//backups/a.zip" becomes "backups/a.zip", and null becomes an empty key.
        return (key ?? string.Empty).TrimStart('/');
    }

    /// <summary>
    /// 创建 COS 客户端
    /// </summary>
    private static CosXmlServer CreateClient(CloudBackupConfig cfg)
    {
        // Fields are checked in this order, and only the first one missing is named in the
        // exception.
        if (string.IsNullOrWhiteSpace(cfg.AppId))
        {
            throw new InvalidOperationException("COS 配置缺少 AppId");
        }
        if (string.IsNullOrWhiteSpace(cfg.Region))
        {
            throw new InvalidOperationException("COS 配置缺少 Region");
        }
        if (string.IsNullOrWhiteSpace(cfg.SecretId))
        {
            throw new InvalidOperationException("COS 配置缺少 SecretId");
        }
        if (string.IsNullOrWhiteSpace(cfg.SecretKey))
        {
            throw new InvalidOperationException("COS 配置缺少 SecretKey");
        }
        if (string.IsNullOrWhiteSpace(cfg.Bucket))
        {
            throw new InvalidOperationException("COS 配置缺少 Bucket");
        }

        // Uses HTTPS, a 60-second connection timeout and a 60-second read/write timeout.
        var config = new CosXmlConfig.Builder()
            .IsHttps(true)
            .SetRegion(cfg.Region)
            .SetAppid(cfg.AppId)
            .SetConnectionTimeoutMs(60000)
            .SetReadWriteTimeoutMs(60000)
            .SetDebugLog(false)
            .Build();

        // The final argument sets the signing key lifetime to 600 seconds.
        var credProvider = new DefaultQCloudCredentialProvider(cfg.SecretId, cfg.SecretKey, 600);
        // A new client is created on every call; none is cached or reused.
        return new CosXmlServer(config, credProvider);
    }
}
