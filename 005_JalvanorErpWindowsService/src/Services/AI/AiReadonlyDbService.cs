/*
 * Runs model-generated SQL under a separate MySQL account that has SELECT on the main connection's
 * database and nothing else, and creates that account the first time it is needed. TryEnsureReady
 * wraps a one-time call to Provision in a double-checked lock and keeps the resulting connection
 * string in a static field, so every instance in the process shares it and later calls return
 * immediately. Provision connects with the main connection string, creates the account or resets
 * its password, grants SELECT, then opens a connection with the new credentials to prove they
 * work. ExecuteQueryAsync calls TryEnsureReady, sets a per-session execution cap, reads the rows
 * into an AiSqlQueryResult and passes every cell through FormatCell.
 */
using MySql.Data.MySqlClient;
using System.Data;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using Jalvanor.Erp.Dals;

namespace Jalvanor.Erp.Windows.Service.Services.AI;

/// <summary>
/// AI ReAct 循环中“数据库只读查询”工具的执行底座。
/// 用 MySQL 原生协议的 SELECT-only 账号执行大模型生成的只读 SQL，
/// 账号本身只有单库 SELECT 权限，无写/DDL/文件权限。
/// 
/// ralnelia_ai_ro 在首次调用时用主数据库连接自动创建/授权；
/// 开通失败时数据查询工具不可用(不回退主账号)，且不阻塞 ERP 主流程。
/// </summary>
public class AiReadonlyDbService
{
    /// <summary>
    /// 只读账号名。固定且无特殊字符，设计上可直接拼进 DDL/连接串而不需注入防护。
    /// </summary>
    public const string ReadonlyUser = "ralnelia_ai_ro";

    /// <summary>
    /// 单条只读查询允许运行的最长时间(毫秒)。
    /// </summary>
    public const int MaxExecutionTimeMs = 8000;

    /// <summary>
    /// 命令级超时(秒)，兜底紧随 max_execution_time 之后。
    /// </summary>
    public const int CommandTimeoutSeconds = 15;

    /// <summary>
    /// 单个单元格最大截断字符数，防止大字段/二进制把上下文撑爆。
    /// </summary>
    public const int MaxCellLength = 500;

    private readonly ILogger<AiReadonlyDbService> Logger;

    public AiReadonlyDbService(ILogger<AiReadonlyDbService> logger)
    {
        Logger = logger;
    }

    /// <summary>
    /// 开通/就绪 过的连接串缓存(线程安全，仅首次成功开通后缓存)。
    /// </summary>
    private static readonly object ProvisionLock = new object();

    /// <summary>
    /// Stays null until a Provision call succeeds. It is volatile so that the unlocked read in
    /// TryEnsureReady sees a value written by another thread. A failed attempt leaves it null, so
    /// the next call tries provisioning again.
    /// </summary>
    private static volatile string ProvisionedConnectionString;

    /// <summary>
    /// 确保只读账号就绪。返回 (成功, 失败原因)。
    /// 
    /// 首次调用时用主连接创建/授权 ralnelia_ai_ro 并验证，成功后缓存其连接串。
    /// 开通失败返回 false 及原因，不回退主账号，
    /// 由调用方以 Success=false 的 ToolResult 返回，绝不 throw 影响 ERP 主流程。
    /// </summary>
    public (bool Ok, string Reason) TryEnsureReady()
    {
        // Fast path: once the string is cached, a call takes no lock and makes no database round
        // trip.
        if (ProvisionedConnectionString != null)
        {
            return (true, null);
        }

        lock (ProvisionLock)
        {
            // Checked again inside the lock because another thread may have finished provisioning
            // while this one waited. Without this check the account would be re-created and
            // re-granted a second time.
            if (ProvisionedConnectionString != null)
            {
                return (true, null);
            }

            try
            {
                // The field is assigned only if Provision returns normally. Any exception skips
                // the assignment and leaves the field null.
                ProvisionedConnectionString = Provision();
                Logger.LogInformation("[AI SQL] 只读账号 {User} 就绪", ReadonlyUser);
                return (true, null);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "[AI SQL] 只读账号开通失败, 数据查询工具不可用 (不回退主账号)");
                // The exception message becomes the reason, which ExecuteQueryAsync places in the
                // text of its own exception.
                return (false, ex.Message);
            }
        }
    }

    /// <summary>
    /// 开通流程。
    /// 
    /// 用 OrmDb 主连接串执行 CREATE USER IF NOT EXISTS / 重设密码 / 单库 SELECT 授权，
    /// 再用只读账号密码构造的连接串 SELECT 1 验证可用，并返回该连接串。
    /// 任一必需步骤失败即抛出，由 TryEnsureReady 捕获。
    /// </summary>
    private string Provision()
    {
        string mainConn = OrmDb.CurrentDbConnection;
        if (string.IsNullOrWhiteSpace(mainConn))
        {
            throw new InvalidOperationException("主数据库连接尚未初始化");
        }

        // Parsing the main string gives access to its database name and password. The same string
        // is parsed again below and reused with only the user, password and pool size replaced.
        MySqlConnectionStringBuilder main = new MySqlConnectionStringBuilder(mainConn);
        string database = main.Database;
        if (string.IsNullOrWhiteSpace(database))
        {
            throw new InvalidOperationException("主连接串未指定数据库名");
        }

        // The same main password and database name always produce the same value, so repeated
        // provisioning sets the same password.
        string readonlyPassword = DerivePassword(main.Password, database);

        string aiConn;
        using (var conn = new MySqlConnection(mainConn))
        {
            conn.Open();

            // 创建-if-未存在 + 幂等重设密码(DerivePassword 为确定性, 每次开通得到相同值)
            Exec(conn, $"CREATE USER IF NOT EXISTS '{ReadonlyUser}'@'%' IDENTIFIED BY '{readonlyPassword}'");
            Exec(conn, $"ALTER USER '{ReadonlyUser}'@'%' IDENTIFIED BY '{readonlyPassword}'");

            // 幂等清权，再单库只读授权 + 连接数上限
            TryExec(conn, "REVOKE ALL PRIVILEGES, GRANT OPTION FROM 'ralnelia_ai_ro'@'%'");
            // This is a required step. Unlike the TryExec calls around it, a failure here throws
            // and aborts provisioning, so no connection string is cached.
            Exec(conn, $"GRANT SELECT ON `{database}`.* TO '{ReadonlyUser}'@'%'");
            TryExec(conn, "ALTER USER 'ralnelia_ai_ro'@'%' WITH MAX_USER_CONNECTIONS 5");
        }

        // 用独立账号密码构造连接串并 SELECT 1 做真连接验证
        MySqlConnectionStringBuilder ro = new MySqlConnectionStringBuilder(mainConn);
        ro.UserID = ReadonlyUser;
        ro.Password = readonlyPassword;
        // This keeps the client pool at 3, below the server-side limit of 5 connections that the
        // preceding optional statement tries to set.
        ro.MaximumPoolSize = 3;
        aiConn = ro.ConnectionString;

        using (var conn = new MySqlConnection(aiConn))
        {
            conn.Open();
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT 1";
                // The result is discarded; only success matters. Wrong credentials or a missing
                // grant throw here, before the string can be returned and cached.
                cmd.ExecuteScalar();
            }
        }

        return aiConn;
    }

    /// <summary>
    /// 从主账号密码 + 库名派生确定性、可复现的只读账号密码。
    /// </summary>
    private static string DerivePassword(string rootPassword, string database)
    {
        string input = $"{rootPassword}|{database}|{ReadonlyUser}|v1";
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(input));
        // SHA-256 yields 32 bytes, which is 64 hex characters. Only the first 24 are kept, so with
        // the 4-character suffix every derived password is 28 characters long.
        string hex = Convert.ToHexString(hash).ToLowerInvariant();
        // 24 hex + Qx1! (凑足大小写/数字/符号，满足 MySQL 密码复杂度策略)
        return hex[..24] + "Qx1!";
    }

    private static void Exec(MySqlConnection conn, string sql)
    {
        using (var cmd = conn.CreateCommand())
        {
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// 可选语句开通失败时不阻断(如 WITH 子句在旧版本不支持)，仅记录。
    /// </summary>
    private void TryExec(MySqlConnection conn, string sql)
    {
        try
        {
            // This runs on the same open connection as the required steps. A failure is swallowed,
            // so the remaining statements still run.
            Exec(conn, sql);
        }
        catch (Exception ex)
        {
            Logger.LogDebug(ex, "[AI SQL] 可选开通语句失败 (忽略): {Sql}", sql);
        }
    }

    /// <summary>
    /// 执行只读查询并返回二维表格结果。
    /// 内部先调用 TryEnsureReady()，只读账号不可用时抛出 InvalidOperationException。
    /// 结果行数被 maxRows 截断(置 Truncated=true)，单元格截断为 MaxCellLength。
    /// </summary>
    public async Task<AiSqlQueryResult> ExecuteQueryAsync(string sql, int maxRows, CancellationToken ct = default)
    {
        // Unlike TryEnsureReady, this method reports a provisioning failure as an exception that
        // carries the reason.
        var (Ok, Reason) = TryEnsureReady();
        bool ok = Ok;
        string reason = Reason;
        if (!ok)
        {
            throw new InvalidOperationException("AI 只读数据库账号不可用: " + reason);
        }

        using (var conn = new MySqlConnection(ProvisionedConnectionString))
        {
            // A fresh connection is opened on every call, so session settings from one query do
            // not depend on another call's setup.
            await conn.OpenAsync(ct);

            // 服务端侧查询执行上限, 失败忽略
            try
            {
                using (var timeoutCmd = conn.CreateCommand())
                {
                    // This must run on the same connection, before the query, because it changes
                    // only this session. It sets the server-side limit of 8000 ms, and the
                    // 15-second command timeout remains as the client-side backstop.
                    timeoutCmd.CommandText = $"SET SESSION max_execution_time = {MaxExecutionTimeMs}";
                    await timeoutCmd.ExecuteNonQueryAsync(ct);
                }
            }
            catch (Exception ex)
            {
                Logger.LogDebug(ex, "[AI SQL] 设置 max_execution_time 失败 (忽略)");
            }

            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.CommandTimeout = CommandTimeoutSeconds;

                var sw = Stopwatch.StartNew();
                var result = new AiSqlQueryResult();

                using (var reader = await cmd.ExecuteReaderAsync(ct))
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        result.Columns.Add(reader.GetName(i));
                    }

                    while (await reader.ReadAsync(ct))
                    {
                        // The check runs only after ReadAsync has produced another row, so
                        // Truncated is set only when at least one row exists beyond maxRows. For
                        // example, with maxRows 50 and exactly 50 rows, Truncated stays false.
                        // With a maxRows of 0 or less, no rows are kept, and Truncated becomes
                        // true if the query returns any row.
                        if (result.Rows.Count >= maxRows)
                        {
                            result.Truncated = true;
                            break;
                        }

                        object[] row = new object[reader.FieldCount];
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            row[i] = FormatCell(reader.GetValue(i));
                        }
                        result.Rows.Add(row);
                    }

                    // The elapsed time covers executing and reading the query, but not opening the
                    // connection or setting the timeout.
                    sw.Stop();
                    result.ElapsedMs = sw.ElapsedMilliseconds;
                    return result;
                }
            }
        }
    }

    /// <summary>
    /// 将数据库原生值规整为可 JSON 序列化且适合填进 LLM 上下文的安全值：
    ///  - NULL/DBNull → null
    ///  - 二进制/BLOB(byte[]) → 人类可读摘要字符串
    ///  - DateTime → 无时间部分为 yyyy-MM-dd，否则 yyyy-MM-dd HH:mm:ss
    ///  - 文本 string → 按 MaxCellLength 截断并标注截断
    ///  - Guid → 字符串
    ///  - 其余(数值/bool/其他) → 原样透传
    /// </summary>
    private static object FormatCell(object value)
    {
        if (value == null || value is DBNull)
        {
            return null;
        }

        if (value is DateTime dt)
        {
            // A value at exactly midnight prints as a date only. For example, a DATETIME of
            // 00:00:00 looks the same as a DATE.
            return dt.ToString(dt.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss");
        }

        if (value is byte[] bytes)
        {
            return $"(二进制 {bytes.Length} 字节)";
        }

        if (value is string s)
        {
            if (s.Length <= MaxCellLength)
            {
                return s;
            }
            // Example: a 600-character string comes back as its first 500 characters plus the
            // marker.
            return s.Substring(0, MaxCellLength) + "…(截断)";
        }

        if (value is Guid g)
        {
            return g.ToString();
        }

        // 数值(int/long/decimal/double/float)、bool 等原样透传, 由序列化保持类型
        return value;
    }
}

/// <summary>
/// 只读查询的结果(二维表格 + 截断标记 + 耗时)。
/// </summary>
public class AiSqlQueryResult
{
    /// <summary>
    /// Column names are filled in from the reader before any row is read, so they are present even
    /// when the query returns no rows.
    /// </summary>
    public List<string> Columns { get; } = new List<string>();

    /// <summary>
    /// 每行的单元格按 Columns 顺序排列, 已截断为安全值。
    /// </summary>
    public List<object[]> Rows { get; } = new List<object[]>();

    /// <summary>
    /// 若因 maxRows 截断则为 true(表示还有更多行, 建议加过滤条件)。
    /// </summary>
    public bool Truncated { get; set; }

    /// <summary>
    /// 查询耗时(毫秒)。
    /// </summary>
    public long ElapsedMs { get; set; }
}
