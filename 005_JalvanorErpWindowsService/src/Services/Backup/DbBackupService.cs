/*
 * Backs up and restores the database the process is currently connected to by running the
 * mysqldump and mysql command-line clients. Connection details come from
 * OrmDb.CurrentDbConnection. A backup dumps to a temporary .sql file, zips it, deletes the .sql
 * and inserts a record. A restore streams the .sql, taken from inside a .zip when needed, into
 * mysql's standard input. A static flag shared by every instance lets only one backup or restore
 * run at a time in the process.
 */
using System.Diagnostics;
using System.IO.Compression;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Entites;
using MySqlConnector;

namespace Jalvanor.Erp.Windows.Service.Services.Backup;

/// <summary>
/// 数据库备份：用 mysqldump 把当前库导出为 .sql 并压成 .zip 放到备份目录，写入备份记录；
/// 还原时把 .zip（或 .sql）里的脚本交给 mysql 执行到当前库。
/// 同一进程内同时只跑一份备份（IsBackupRunning）。
/// </summary>
public class DbBackupService
{
    /// <summary>
    /// 0 when idle and 1 while a backup or restore runs. It is static, so all instances share it.
    /// </summary>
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

    /// <summary>当前连接的数据库名。</summary>
    public string GetDatabaseName() => new MySqlConnectionStringBuilder(OrmDb.CurrentDbConnection).Database;

    /// <summary>导出当前库为 .sql、压成 .zip 并登记一条备份记录；已有备份在执行时抛出。</summary>
    public async Task<DbBackupRecordEntity> CreateBackupWithRecordAsync(string tenantId, string backupType, string? summary, CancellationToken ct = default)
    {
        // Exchange sets the flag and returns the old value in one atomic step, so of two
        // concurrent callers only one sees 0 and proceeds.
        if (Interlocked.Exchange(ref Running, 1) == 1)
            throw new InvalidOperationException("已有备份正在执行，请稍后再试");
        try
        {
            var conn = new MySqlConnectionStringBuilder(OrmDb.CurrentDbConnection);
            Directory.CreateDirectory(BackupDirectory);
            // The name is the database name, an underscore and a 14-digit local timestamp.
            // ReconcileMissingRecords parses this same pattern.
            var name = $"{conn.Database}_{DateTime.Now:yyyyMMddHHmmss}";
            var sqlPath = Path.Combine(BackupDirectory, name + ".sql");
            var filePath = Path.Combine(BackupDirectory, name + ".zip");
            try
            {
                // --single-transaction dumps a consistent snapshot without locking InnoDB tables.
                // --routines includes stored procedures and functions, and --result-file writes
                // directly to the .sql path.
                await RunClientAsync("mysqldump", conn, null, ct, "--single-transaction", "--routines", "--result-file=" + sqlPath, conn.Database);
                using (var zip = ZipFile.Open(filePath, ZipArchiveMode.Create))
                    zip.CreateEntryFromFile(sqlPath, name + ".sql");
            }
            finally
            {
                // The .sql is removed whether zipping succeeded or not, so only the .zip is kept.
                // If the dump throws, no record is inserted.
                DeleteBackupFile(sqlPath);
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
            // Clearing the flag in finally releases it even when the dump, the zip or the insert
            // throws.
            Volatile.Write(ref Running, 0);
        }
    }

    /// <summary>把备份文件（.zip 内的 .sql，或 .sql 本身）还原到当前库，覆盖备份里有的表。</summary>
    public async Task RestoreBackupAsync(string filePath, CancellationToken ct = default)
    {
        // Checked before taking the flag, so a missing file never holds the flag.
        if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            throw new FileNotFoundException("备份文件不存在", filePath);
        if (Interlocked.Exchange(ref Running, 1) == 1)
            throw new InvalidOperationException("已有备份正在执行，请稍后再试");
        try
        {
            var conn = new MySqlConnectionStringBuilder(OrmDb.CurrentDbConnection);
            // Any file not ending in .zip is read as a plain SQL script.
            using var zip = filePath.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) ? ZipFile.OpenRead(filePath) : null;
            // Uses the first entry whose name ends in .sql. First throws if the zip has none.
            using var script = zip != null
                ? zip.Entries.First(e => e.Name.EndsWith(".sql", StringComparison.OrdinalIgnoreCase)).Open()
                : OpenReadStream(filePath);
            await RunClientAsync("mysql", conn, script, ct, conn.Database);
        }
        finally
        {
            Volatile.Write(ref Running, 0);
        }
    }

    /// <summary>扫描备份目录，为没有记录的本库备份文件（当前库名_yyyyMMddHHmmss.zip）补登一条记录；返回补登条数。</summary>
    public int ReconcileMissingRecords(string tenantId)
    {
        if (!Directory.Exists(BackupDirectory)) return 0;
        var known = BackupDal.GetAllFilePaths();
        var database = GetDatabaseName();
        var added = 0;
        // A file whose full path is already recorded is skipped, so repeated scans do not add
        // duplicates.
        foreach (var file in Directory.GetFiles(BackupDirectory, database + "_*.zip"))
        {
            // The stamp keeps out another database whose name starts with this one's (qwx_h5_… beside qwx_…).
            if (known.Contains(file) || !DateTime.TryParseExact(Path.GetFileNameWithoutExtension(file)[(database.Length + 1)..],
                    "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.None, out _)) continue;
            // The file's last write time is used as the backup time.
            var info = new FileInfo(file);
            BackupDal.InsertRecord(new DbBackupRecordEntity
            {
                Id = Guid.NewGuid(),
                TenantId = tenantId,
                BackupTime = info.LastWriteTime,
                BackupType = "手动备份",
                BackupSummary = "扫盘补回",
                BackupComputerName = Environment.MachineName,
                BackupFilePatch = file,
                BackupFileSize = info.Length,
                BackupFileSizeFormat = FormatFileSize(info.Length)
            });
            added++;
        }
        return added;
    }

    /// <summary>以只读共享方式打开备份文件（供下载）。</summary>
    public Stream OpenReadStream(string filePath) =>
        new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);

    /// <summary>运行 MariaDB/MySQL 客户端（mysqldump / mysql），密码经环境变量传入；input 不为空时写入其标准输入。</summary>
    private static async Task RunClientAsync(string tool, MySqlConnectionStringBuilder conn, Stream? input, CancellationToken ct, params string[] args)
    {
        var psi = new ProcessStartInfo(tool)
        {
            RedirectStandardError = true,
            RedirectStandardInput = input != null,
            UseShellExecute = false
        };
        // Host, port and user come first, then the tool-specific arguments. ArgumentList quotes
        // each value separately, so spaces in values are safe to pass.
        foreach (var arg in new[] { "-h", conn.Server, "-P", conn.Port.ToString(), "-u", conn.UserID }.Concat(args))
            psi.ArgumentList.Add(arg);
        // MYSQL_PWD passes the password through the environment, so it does not appear on the
        // command line.
        psi.Environment["MYSQL_PWD"] = conn.Password;

        using var process = Process.Start(psi)!;
        // Stderr is read concurrently before input is written or exit is awaited, so a client
        // writing many errors cannot stall on a full pipe.
        var error = process.StandardError.ReadToEndAsync(ct);
        if (input != null)
        {
            await input.CopyToAsync(process.StandardInput.BaseStream, ct);
            // Closing stdin marks the end of the script; otherwise mysql would keep waiting for
            // more input.
            process.StandardInput.Close();
        }
        await process.WaitForExitAsync(ct);
        // A nonzero exit code turns the stderr text into the exception message, prefixed by
        // restore or backup depending on the tool.
        if (process.ExitCode != 0)
            throw new InvalidOperationException((tool == "mysql" ? "还原失败：" : "备份失败：") + (await error).Trim());
    }

    /// <summary>删除备份文件（文件不存在时不做任何事）。</summary>
    public void DeleteBackupFile(string filePath)
    {
        if (File.Exists(filePath)) File.Delete(filePath);
    }

    /// <summary>字节数转为可读大小，如 1,572,864 → "1.5 MB"。</summary>
    public static string FormatFileSize(long bytes)
    {
        // Zero or negative sizes print as "0 B".
        if (bytes <= 0) return "0 B";
        string[] units = { "B", "KB", "MB", "GB" };
        int i = 0;
        double size = bytes;
        // Divides by 1024 while the size is at least 1024 and units remain: 1,572,864 bytes → 1536
        // KB → 1.5 MB. Sizes beyond GB stay in GB.
        while (size >= 1024 && i < units.Length - 1) { size /= 1024; i++; }
        return $"{size:F1} {units[i]}";
    }
}
