/*
 * Keeps attachment blobs in one LiteDB database file, Data\attachments.db, under the application's
 * base directory, and creates the Data folder if it is missing. The constructor opens the database
 * in shared connection mode and holds its file storage until Dispose closes it. Each per-file
 * method first passes the caller's key through NormalizeKey, so "a/b", "/a/b" and "$/a/b" all
 * address the same stored id "$/a/b". The methods then map onto LiteDB storage calls, and
 * GetStatistics scans every stored file entry.
 */
using System;
using System.IO;
using System.Linq;
using LiteDB;
using Microsoft.Extensions.Logging;

namespace Jalvanor.Erp.Windows.Service.Services.FileStorage;

/// <summary>
/// 基于 LiteDB FileStorage 的文件存储实现
/// 适用于 Windows 客户端私有化部署
/// </summary>
public class LiteDbFileStorageService : IFileStorageService, IDisposable
{
    private readonly LiteDatabase Db;
    private readonly ILiteStorage<string> Fs;
    private readonly ILogger<LiteDbFileStorageService> Logger;

    public LiteDbFileStorageService(ILogger<LiteDbFileStorageService> logger)
    {
        Logger = logger;

        // 文件存储数据库路径(程序根目录下的 Data\attachments.db)
        var baseDir = AppDomain.CurrentDomain.BaseDirectory;
        var dataDir = Path.Combine(baseDir, "Data");
        Directory.CreateDirectory(dataDir);
        var dbPath = Path.Combine(dataDir, "attachments.db");

        // Connection=shared 允许多个连接共享同一数据库文件
        Db = new LiteDatabase($"Filename={dbPath};Connection=shared");
        Fs = Db.FileStorage;
        
        Logger.LogInformation("LiteDB 文件存储已初始化: {Path}", dbPath);
    }

    /// <summary>
    /// Returns the normalized key, so callers should keep that value rather than their raw input.
    /// </summary>
    public string Save(string storageKey, string fileName, Stream content)
    {
        var key = NormalizeKey(storageKey);
        
        Fs.Upload(key, fileName, content);
        
        Logger.LogDebug("文件已存储: {Key} ({FileName})", key, fileName);
        return key;
    }

    public Stream? Get(string storageKey)
    {
        var key = NormalizeKey(storageKey);
        
        var fileInfo = Fs.FindById(key);
        // An unknown key yields null rather than an exception, so callers must check before
        // reading.
        if (fileInfo == null) return null;
        
        // The whole file is buffered in memory, and the position is rewound so the caller reads
        // from the start. The caller owns the returned stream.
        var ms = new MemoryStream();
        Fs.Download(key, ms);
        ms.Position = 0;
        return ms;
    }

    public bool Delete(string storageKey)
    {
        var key = NormalizeKey(storageKey);
        
        var result = Fs.Delete(key);
        if (result)
        {
            Logger.LogDebug("文件已删除: {Key}", key);
        }
        return result;
    }

    public bool Exists(string storageKey)
    {
        var key = NormalizeKey(storageKey);
        return Fs.Exists(key);
    }

    public long GetFileSize(string storageKey)
    {
        var key = NormalizeKey(storageKey);
        var fileInfo = Fs.FindById(key);
        // An absent key reports 0, the same as an empty stored file; use Exists to tell the two
        // apart.
        return fileInfo?.Length ?? 0;
    }

    public (long TotalCount, long TotalBytes) GetStatistics()
    {
        // Count and byte total come from the same materialized list, so they describe one snapshot
        // of the storage.
        var files = Fs.FindAll().ToList();
        var count = files.Count;
        var bytes = files.Sum(f => f.Length);
        
        return (count, bytes);
    }

    /// <summary>
    /// Example: "docs/a.pdf" and "//docs/a.pdf" both become "$/docs/a.pdf" because TrimStart drops
    /// every leading slash, while "$/x" is returned unchanged.
    /// </summary>
    private static string NormalizeKey(string key)
    {
        // 确保 key 以 $/ 开头
        if (!key.StartsWith("$/"))
        {
            key = "$/" + key.TrimStart('/');
        }
        return key;
    }

    public void Dispose()
    {
        Db?.Dispose();
    }
}
