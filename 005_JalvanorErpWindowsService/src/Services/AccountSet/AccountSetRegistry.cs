/*
 * Keeps the register of account-set databases in a table inside the ralnelia_sys database on the
 * same MySQL server. Every method opens its own connection from OrmDb.CurrentDbConnection and
 * disposes it when done, so no state is held between calls. Each call throws
 * InvalidOperationException until OrmDb has a connection string. EnsureReady creates the database
 * and table and registers the running database; the other row methods assume that table exists.
 * DropDatabase removes a database itself, after checking its name.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using MySql.Data.MySqlClient;
using Serilog;
using Jalvanor.Erp.Dals;

namespace Jalvanor.Erp.Windows.Service.Services.AccountSet;
# nullable disable

/// <summary>
/// 账套清册：``ralnelia_sys`` 系统库及其登记表的惰性初始化、增删改查。
/// <para/>
/// ``ralnelia_sys`` 系统库用于存放登记表本身，不作为账套登记。
/// 表结构由代码惰性建表，部署侧无需预装迁移脚本。
/// </summary>
public static class AccountSetRegistry
{
    /// <summary>系统库名。</summary>
    public const string SystemDbName = "ralnelia_sys";

    /// <summary>账套库名白名单，防止拼串/注入（全部为字母数字下划线）。</summary>
    private static readonly Regex DbNamePattern = new Regex(@"^ralnelia_[a-z0-9_]{1,50}$", RegexOptions.Compiled);

    /// <summary>
    /// Qualified with the system database, so queries work whatever database the connection string
    /// selects.
    /// </summary>
    private const string TableFullName = "`ralnelia_sys`.`ralnelia_account_set`";

    /// <summary>判断库名是否合法且不是保留的系统库。</summary>
    public static bool IsValidDbName(string dbName)
    {
        // The pattern is case-sensitive and allows 1 to 50 lowercase letters, digits or
        // underscores after the prefix. The longest accepted name is therefore 59 characters,
        // within the varchar(64) key. ralnelia_sys itself matches the pattern, so it needs the
        // last check. Examples: ralnelia_train1 passes, while Ralnelia_train1 and ralnelia_sys
        // fail.
        return !string.IsNullOrEmpty(dbName)
               && DbNamePattern.IsMatch(dbName)
               && !string.Equals(dbName, SystemDbName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>当前运行连接串（源于 <see cref="OrmDb.CurrentDbConnection"/>）。</summary>
    private static string ConnectionString
        => OrmDb.CurrentDbConnection ?? throw new InvalidOperationException("OrmDb 尚未初始化，无法访问账套登记库");

    /// <summary>
    /// 确保 ``ralnelia_sys`` 系统库与登记表存在，并把当前运行库登记为正式账套。
    /// </summary>
    public static void EnsureReady(string currentDbName, string tenantId)
    {
        // Only the constant name is interpolated here. IF NOT EXISTS on both statements lets
        // EnsureReady run repeatedly without error.
        Execute($"CREATE DATABASE IF NOT EXISTS `{SystemDbName}` DEFAULT CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci");
        Execute(@"CREATE TABLE IF NOT EXISTS `ralnelia_sys`.`ralnelia_account_set` (
  DbName varchar(64) NOT NULL,
  DisplayName varchar(100) NOT NULL,
  SetType int NOT NULL DEFAULT 0 COMMENT '0=正式 1=培训测试',
  TenantId varchar(36) NOT NULL,
  Status int NOT NULL DEFAULT 0 COMMENT '0=Ready 1=Provisioning 2=Failed',
  ErrorMessage varchar(600) NULL,
  CreationTime datetime NOT NULL,
  PRIMARY KEY (DbName)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COMMENT='账套登记表(多账套)'");

        // The bare "ralnelia" name fails the pattern (it needs a suffix after the underscore) but
        // is expected, so it alone skips the warning.
        if (!IsValidDbName(currentDbName) && currentDbName != "ralnelia")
        {
            // 库名不符合 ralnelia / ralnelia_xxx 约定时只记录警告，不改写。
            Log.Warning("[AccountSet] 当前库名 {Db} 不在常规白名单内，仍按正式账套登记", currentDbName);
        }

        // 库名主键冲突时保留现有记录（INSERT IGNORE）。
        Execute(@"INSERT IGNORE INTO `ralnelia_sys`.`ralnelia_account_set` (DbName, DisplayName, SetType, TenantId, Status, ErrorMessage, CreationTime) VALUES (@db, @name, @type, @tenant, @status, '', @now)", cmd =>
        {
            cmd.Parameters.AddWithValue("@db", currentDbName);
            cmd.Parameters.AddWithValue("@name", "正式账套");
            cmd.Parameters.AddWithValue("@type", (int)AccountSetType.Formal);
            cmd.Parameters.AddWithValue("@tenant", tenantId ?? string.Empty);
            cmd.Parameters.AddWithValue("@status", (int)AccountSetStatus.Ready);
            // Local time, not UTC, as in Upsert.
            cmd.Parameters.AddWithValue("@now", DateTime.Now);
        });
    }

    /// <summary>读取全部账套（正式在前，按创建时间升序）。</summary>
    public static List<AccountSetRow> ListAll()
    {
        var list = new List<AccountSetRow>();
        using var conn = new MySqlConnection(ConnectionString);
        conn.Open();
        using var cmd = conn.CreateCommand();
        // IFNULL turns a NULL ErrorMessage into an empty string, because GetString(5) throws on a
        // NULL value.
        cmd.CommandText = $"SELECT DbName, DisplayName, SetType, TenantId, Status, IFNULL(ErrorMessage,''), CreationTime FROM {TableFullName} ORDER BY SetType, CreationTime";
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            // Column ordinals follow the SELECT list, so reordering it means changing these
            // indexes too.
            list.Add(new AccountSetRow
            {
                DbName = reader.GetString(0),
                DisplayName = reader.GetString(1),
                SetType = (AccountSetType)reader.GetInt32(2),
                TenantId = reader.GetString(3),
                Status = (AccountSetStatus)reader.GetInt32(4),
                ErrorMessage = reader.GetString(5),
                CreationTime = reader.GetDateTime(6),
            });
        }

        return list;
    }

    /// <summary>按库名读取单个账套，未登记返回 <c>null</c>。</summary>
    public static AccountSetRow TryGet(string dbName)
    {
        using var conn = new MySqlConnection(ConnectionString);
        conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = $"SELECT DbName, DisplayName, SetType, TenantId, Status, IFNULL(ErrorMessage,''), CreationTime FROM {TableFullName} WHERE DbName = @db";
        cmd.Parameters.AddWithValue("@db", dbName);
        using var reader = cmd.ExecuteReader();
        // DbName is the primary key, so at most one row can be read.
        if (!reader.Read()) return null;
        return new AccountSetRow
        {
            DbName = reader.GetString(0),
            DisplayName = reader.GetString(1),
            SetType = (AccountSetType)reader.GetInt32(2),
            TenantId = reader.GetString(3),
            Status = (AccountSetStatus)reader.GetInt32(4),
            ErrorMessage = reader.GetString(5),
            CreationTime = reader.GetDateTime(6),
        };
    }

    /// <summary>登记新账套（主键冲突时更新）。</summary>
    public static void Upsert(AccountSetRow row)
    {
        // On an existing DbName only DisplayName, Status and ErrorMessage change; SetType,
        // TenantId and CreationTime keep the values from the first insert.
        Execute(@"INSERT INTO `ralnelia_sys`.`ralnelia_account_set` (DbName, DisplayName, SetType, TenantId, Status, ErrorMessage, CreationTime) VALUES (@db, @name, @type, @tenant, @status, @err, @now) ON DUPLICATE KEY UPDATE DisplayName=VALUES(DisplayName), Status=VALUES(Status), ErrorMessage=VALUES(ErrorMessage)", cmd =>
        {
            cmd.Parameters.AddWithValue("@db", row.DbName);
            cmd.Parameters.AddWithValue("@name", row.DisplayName);
            cmd.Parameters.AddWithValue("@type", (int)row.SetType);
            cmd.Parameters.AddWithValue("@tenant", row.TenantId);
            cmd.Parameters.AddWithValue("@status", (int)row.Status);
            cmd.Parameters.AddWithValue("@err", row.ErrorMessage ?? string.Empty);
            // An unset CreationTime (DateTime's default value) is replaced with the current local
            // time.
            cmd.Parameters.AddWithValue("@now", row.CreationTime == default ? DateTime.Now : row.CreationTime);
        });
    }

    /// <summary>更新供配状态与错误信息。</summary>
    public static void UpdateStatus(string dbName, AccountSetStatus status, string error)
    {
        // 错误信息列长度为 600，超长截断。
        var msg = error ?? string.Empty;
        // Example: a 1,000-character error is stored as its first 580 characters, which stays
        // under the 600 limit.
        if (msg.Length > 580) msg = msg.Substring(0, 580);
        // A DbName with no row updates nothing and raises no error.
        Execute($"UPDATE {TableFullName} SET Status=@status, ErrorMessage=@err WHERE DbName=@db", cmd =>
        {
            cmd.Parameters.AddWithValue("@status", (int)status);
            cmd.Parameters.AddWithValue("@err", msg);
            cmd.Parameters.AddWithValue("@db", dbName);
        });
    }

    /// <summary>从清册中移除登记记录（不删物理库）。</summary>
    public static void DeleteRow(string dbName)
    {
        // No name check is needed here: the name is only a parameter value, and an unknown name
        // deletes no rows.
        Execute($"DELETE FROM {TableFullName} WHERE DbName=@db", cmd => cmd.Parameters.AddWithValue("@db", dbName));
    }

    /// <summary>物理删除账套库（``DROP DATABASE IF EXISTS`` 幂等）。</summary>
    public static void DropDatabase(string dbName)
    {
        // Database names cannot be bound as parameters, so the name is interpolated into the SQL
        // and must pass IsValidDbName first. This also refuses ralnelia_sys and the bare ralnelia
        // name.
        if (!IsValidDbName(dbName))
        {
            throw new ArgumentException($"非法账套库名: {dbName}");
        }

        Execute($"DROP DATABASE IF EXISTS `{dbName}`");
        Log.Information("[AccountSet] 已物理删除账套库 {Db}", dbName);
    }

    /// <summary>
    /// Shared by the write methods: opens a new connection, lets bind add parameters, runs the
    /// statement with a 60-second timeout and disposes everything on return. Exceptions from
    /// opening or executing reach the caller.
    /// </summary>
    private static void Execute(string sql, Action<MySqlCommand> bind = null)
    {
        using var conn = new MySqlConnection(ConnectionString);
        conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        cmd.CommandTimeout = 60;
        bind?.Invoke(cmd);
        cmd.ExecuteNonQuery();
    }
}

/// <summary>账套视图模型（在登记信息基础上加运行态/配置态）。</summary>
public class AccountSetVm
{
    public string DbName { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    /// <summary>是否为培训测试账套。</summary>
    public bool IsTraining { get; set; }
    /// <summary>供配状态。</summary>
    public AccountSetStatus Status { get; set; }
    /// <summary>创建时间。</summary>
    public DateTime CreationTime { get; set; }
    /// <summary>是否为当前运行的账套。</summary>
    public bool IsRunning { get; set; }
    /// <summary>本账套是否已完成配置。</summary>
    public bool IsConfigured { get; set; }
}
