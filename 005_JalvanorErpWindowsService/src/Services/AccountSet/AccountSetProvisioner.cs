/*
 * Runs account-set provisioning as a command-line mode. It validates the database name, connects
 * to the server through information_schema and creates the database. It then reconnects to the new
 * database and builds the tables and base data with AutoUpdateDbInfoBll. Each step connects
 * through OrmDb.InitDbConnection before using OrmDb.CurrentDbConnection, so the steps must run in
 * this order. For a separately named database it also writes a registry row marked Provisioning,
 * then Ready or Failed. Exit codes 0 to 3 report the outcome.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using MySql.Data.MySqlClient;
using Serilog;

namespace Jalvanor.Erp.Windows.Service.Services.AccountSet;

/// <summary>
/// 建库/装表子进程：<c>--provision-account-set [--db=库名] [--name=显示名] [--training] [--tenant=租户]</c>。
/// 在连接设置指向的 MySQL 上建库（缺省为设置中的库），同步全部表结构并写入基础数据；
/// 指定 ralnelia_ 账套库时同时在账套登记表中登记其状态。结果只通过退出码返回。
/// </summary>
public static class AccountSetProvisioner
{
    public const string Flag = "--provision-account-set";

    /// <summary>成功。</summary>
    public const int ExitOk = 0;
    /// <summary>参数不合法（库名）。</summary>
    public const int ExitBadArguments = 1;
    /// <summary>连不上 MySQL 服务或目标库。</summary>
    public const int ExitServerUnreachable = 2;
    /// <summary>建库、装表或写入基础数据失败。</summary>
    public const int ExitProvisionFailed = 3;
    // 4 = 未处理异常（由 Program.Main 返回）。

    /// <summary>The name goes into CREATE DATABASE as an identifier, so only letters, digits and underscores pass.</summary>
    private static readonly Regex DbNamePattern = new(@"^[A-Za-z0-9_]{1,64}$", RegexOptions.Compiled);

    /// <summary>
    /// Matched case-insensitively anywhere in the argument list. A null array counts as not
    /// requested.
    /// </summary>
    public static bool IsRequested(string[] args)
        => args != null && args.Any(a => string.Equals(a, Flag, StringComparison.OrdinalIgnoreCase));

    public static int Run(string[] args, DbConnectionSettingDto setting)
    {
        // Without --db=, the database named in the connection settings is provisioned.
        var requestedDb = Option(args, "--db=");
        var dbName = requestedDb ?? setting.DataBase;
        var training = args.Any(a => string.Equals(a, "--training", StringComparison.OrdinalIgnoreCase));
        var tenantId = Option(args, "--tenant=");
        // Only a separately named account set is registered; the configured database is the formal one.
        var register = requestedDb != null && requestedDb != setting.DataBase;

        // The regex limits the name to 1–64 letters, digits or underscores before it is spliced
        // into SQL text. Names to be registered must also pass the registry's own name check.
        if (string.IsNullOrEmpty(dbName) || !DbNamePattern.IsMatch(dbName)
            || (register && !AccountSetRegistry.IsValidDbName(dbName)))
        {
            Console.Error.WriteLine($"[失败] 非法账套库名: {dbName}");
            return ExitBadArguments;
        }

        // information_schema exists on every server, so it is a safe database to connect to before the target exists.
        if (!OrmDb.InitDbConnection(WithDatabase(setting, "information_schema")))
        {
            Console.Error.WriteLine("[失败] 无法连接 MySQL 服务");
            return ExitServerUnreachable;
        }

        try
        {
            using (var conn = new MySqlConnection(OrmDb.CurrentDbConnection))
            {
                conn.Open();
                using var cmd = conn.CreateCommand();
                // Backticks quote the validated name. IF NOT EXISTS lets a rerun on an existing
                // database carry on to table setup.
                cmd.CommandText = $"CREATE DATABASE IF NOT EXISTS `{dbName}` DEFAULT CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci";
                cmd.ExecuteNonQuery();
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "[AccountSet] 建库失败 {Db}", dbName);
            Console.Error.WriteLine($"[失败] 建库失败：{ex.Message}");
            return ExitProvisionFailed;
        }

        // Later steps, including table creation, run against the new database through this
        // connection.
        if (!OrmDb.InitDbConnection(WithDatabase(setting, dbName)))
        {
            Console.Error.WriteLine($"[失败] 无法连接账套库 {dbName}");
            return ExitServerUnreachable;
        }

        if (register)
        {
            // The row is written as Provisioning before tables are installed. Without --name=, a
            // training set is shown as 培训账套 and any other set as its database name.
            AccountSetRegistry.Upsert(new AccountSetRow
            {
                DbName = dbName,
                DisplayName = Option(args, "--name=") ?? (training ? "培训账套" : dbName),
                SetType = training ? AccountSetType.Training : AccountSetType.Formal,
                TenantId = tenantId ?? string.Empty,
                Status = AccountSetStatus.Provisioning,
            });
        }

        try
        {
            // tenantId is null when --tenant= is absent or has an empty value.
            new AutoUpdateDbInfoBll().AutoUpdate(tenantId);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "[AccountSet] 装表/初始化数据失败 {Db}", dbName);
            Console.Error.WriteLine($"[失败] 装表/初始化数据失败：{ex.Message}");
            if (register) AccountSetRegistry.UpdateStatus(dbName, AccountSetStatus.Failed, ex.Message);
            return ExitProvisionFailed;
        }

        // Reached only when table setup succeeded, so the registry row moves from Provisioning to
        // Ready with its error cleared.
        if (register) AccountSetRegistry.UpdateStatus(dbName, AccountSetStatus.Ready, string.Empty);
        Console.WriteLine($"[完成] 账套库 {dbName} 已就绪");
        return ExitOk;
    }

    private static string? Option(string[] args, string prefix)
    {
        // The last matching argument wins, so "--db=a --db=b" gives "b". An empty or blank value
        // counts as absent.
        var arg = args.LastOrDefault(a => a.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
        var value = arg?[prefix.Length..].Trim();
        return string.IsNullOrEmpty(value) ? null : value;
    }

    /// <summary>
    /// Copies the connection settings with only the database name changed, so the caller's object
    /// is not modified.
    /// </summary>
    private static DbConnectionSettingDto WithDatabase(DbConnectionSettingDto setting, string dbName) => new()
    {
        IsServerPC = setting.IsServerPC,
        Host = setting.Host,
        Port = setting.Port,
        DataBase = dbName,
        User = setting.User,
        Password = setting.Password,
        SslMode = setting.SslMode,
    };
}
