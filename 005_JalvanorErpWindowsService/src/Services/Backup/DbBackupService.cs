using System.Diagnostics;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Entites;
using MySql.Data.MySqlClient;

namespace Jalvanor.Erp.Windows.Service.Services.Backup;

/// <summary>
/// 数据库备份：用 mysqldump 把当前库导出到备份目录，并写入备份记录。
/// 同一进程内同时只跑一份备份（IsBackupRunning）。
/// </summary>
public class DbBackupService
{
    private static int Running;
    private readonly DbBackupDal BackupDal;

    public DbBackupService(DbBackupDal backupDal)
    {
        BackupDal = backupDal;
    }

    /// <summary>本进程内是否有备份正在执行。</summary>
    public static bool IsBackupRunning => Volatile.Read(ref Running) == 1;

    /// <summary>备份文件目录（程序目录下 Backup）。</summary>
    public string BackupDirectory => Path.Combine(AppContext.BaseDirectory, "Backup");

    /// <summary>导出当前库为 .sql 文件并登记一条备份记录；已有备份在执行时抛出。</summary>
    public async Task<DbBackupRecordEntity> CreateBackupWithRecordAsync(string tenantId, string backupType, string? summary, CancellationToken ct = default)
    {
        if (Interlocked.Exchange(ref Running, 1) == 1)
            throw new InvalidOperationException("已有备份正在执行，请稍后再试");
        try
        {
            var conn = new MySqlConnectionStringBuilder(OrmDb.CurrentDbConnection);
            Directory.CreateDirectory(BackupDirectory);
            var filePath = Path.Combine(BackupDirectory, $"{conn.Database}_{DateTime.Now:yyyyMMddHHmmss}.sql");

            var psi = new ProcessStartInfo("mysqldump")
            {
                RedirectStandardError = true,
                UseShellExecute = false
            };
            foreach (var arg in new[] { "-h", conn.Server, "-P", conn.Port.ToString(), "-u", conn.UserID,
                         "--single-transaction", "--routines", "--result-file=" + filePath, conn.Database })
                psi.ArgumentList.Add(arg);
            psi.Environment["MYSQL_PWD"] = conn.Password;

            using (var process = Process.Start(psi)!)
            {
                var error = await process.StandardError.ReadToEndAsync(ct);
                await process.WaitForExitAsync(ct);
                if (process.ExitCode != 0)
                    throw new InvalidOperationException("备份失败：" + error.Trim());
            }

            var size = new FileInfo(filePath).Length;
            return BackupDal.InsertRecord(new DbBackupRecordEntity
            {
                Id = Guid.NewGuid(),
                TenantId = tenantId,
                BackupTime = DateTime.Now,
                BackupType = backupType,
                BackupSummary = summary,
                BackupComputerName = Environment.MachineName,
                BackupFilePatch = filePath,
                BackupFileSize = size,
                BackupFileSizeFormat = FormatFileSize(size)
            });
        }
        finally
        {
            Volatile.Write(ref Running, 0);
        }
    }

    /// <summary>删除备份文件（文件不存在时不做任何事）。</summary>
    public void DeleteBackupFile(string filePath)
    {
        if (File.Exists(filePath)) File.Delete(filePath);
    }

    /// <summary>字节数转为可读大小，如 1,572,864 → "1.5 MB"。</summary>
    public static string FormatFileSize(long bytes)
    {
        if (bytes <= 0) return "0 B";
        string[] units = { "B", "KB", "MB", "GB" };
        int i = 0;
        double size = bytes;
        while (size >= 1024 && i < units.Length - 1) { size /= 1024; i++; }
        return $"{size:F1} {units[i]}";
    }
}
