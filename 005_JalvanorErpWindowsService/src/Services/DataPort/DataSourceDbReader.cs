/*
 * Reads external databases of the types DataSourceDbType supports: it tests a connection, runs a
 * user-supplied read-only query into string rows, lists tables and fetches column comments. Calls
 * that query through FreeSql build their own instance from the given type and connection string
 * and dispose it on return. Access table and column listing opens an OleDb connection directly
 * instead, and no state is kept between calls. RunQueryAsync passes the SQL through
 * ValidateSelectOnly before any connection opens. Failures surface as InvalidOperationException
 * carrying BuildFriendlyError text. The exceptions are TestConnectionAsync, which reports them in
 * its result, and column comments, which fall back to an empty map.
 */
using System.Data;
using System.Diagnostics;
using System.Text.RegularExpressions;
using FreeSql;
using FreeSql.Aop;
using Jalvanor.Erp.Models.Common.DataPort;
using Jalvanor.Erp.Models.Dtos;

namespace Jalvanor.Erp.Windows.Service.Services.DataPort;

public class DataSourceDbReader
{
   
    /// <summary>
    /// Upper bound on the rows RunQueryAsync returns, also used when maxRows is zero or negative.
    /// Rows beyond it are dropped only after ExecuteDataTable has loaded the full result.
    /// </summary>
    public const int HardMaxRows = 500_000;

   
    /// <summary>
    /// Set on every command through the CommandBefore hook in BuildFsql; 600 seconds is ten
    /// minutes.
    /// </summary>
    public const int QueryCommandTimeoutSeconds = 600;

    /// <summary>
    /// Reports failures in the returned result rather than throwing; exceptions inside the try
    /// become Ok=false with BuildFriendlyError text and the elapsed time.
    /// </summary>
    public async Task<TestDataSourceResult> TestConnectionAsync(
        string dbType, string connStr, CancellationToken ct = default)
    {
        // Started before the checks, so ElapsedMs also covers building the FreeSql instance.
        var sw = Stopwatch.StartNew();
        if (string.IsNullOrWhiteSpace(connStr))
            return new TestDataSourceResult { Ok = false, Message = "连接串为空" };

        if (!DataSourceDbType.IsSupported(dbType))
            return new TestDataSourceResult { Ok = false, Message = $"不支持的数据库类型: {dbType}" };

        try
        {
            using var fsql = BuildFsql(dbType, connStr);
            // The token only keeps the delegate from starting; once running, the test is not
            // interrupted by ct.
            var ok = await Task.Run(() => fsql.Ado.ExecuteConnectTest(), ct);
            if (!ok)
            {
                return new TestDataSourceResult
                {
                    Ok = false,
                    Message = "连接测试失败（FreeSql.ExecuteConnectTest 返回 false）",
                    ElapsedMs = sw.ElapsedMilliseconds
                };
            }

            string version;
            // A failed version query does not fail the test: the result stays Ok with an empty
            // ServerVersion.
            try { version = await Task.Run(() => GetServerVersion(fsql, dbType), ct); }
            catch { version = string.Empty; }

            return new TestDataSourceResult
            {
                Ok = true,
                Message = "连接成功",
                ElapsedMs = sw.ElapsedMilliseconds,
                ServerVersion = version
            };
        }
        catch (Exception ex)
        {
            return new TestDataSourceResult
            {
                Ok = false,
                Message = BuildFriendlyError(dbType, ex),
                ElapsedMs = sw.ElapsedMilliseconds
            };
        }
    }

    public async Task<RunDataSourceQueryResult> RunQueryAsync(
        string dbType, string connStr, string sql, int maxRows,
        CancellationToken ct = default)
    {
        // Validation runs first, so a rejected statement throws before the connection string or
        // type is checked and before any connection opens.
        ValidateSelectOnly(sql);
        if (string.IsNullOrWhiteSpace(connStr))
            throw new InvalidOperationException("连接串为空");
        if (!DataSourceDbType.IsSupported(dbType))
            throw new InvalidOperationException("不支持的数据库类型: " + dbType);

        // For example, maxRows 0 gives 500000, 1000 stays 1000, and 900000 is capped to 500000.
        int effectiveMax = maxRows <= 0 ? HardMaxRows : Math.Min(maxRows, HardMaxRows);
        var sw = Stopwatch.StartNew();

        try
        {
            using var fsql = BuildFsql(dbType, connStr);
            var table = await Task.Run(() => fsql.Ado.ExecuteDataTable(sql), ct);

            var headers = new List<string>(table.Columns.Count);
            foreach (DataColumn c in table.Columns)
                headers.Add(c.ColumnName);

            int totalRows = table.Rows.Count;
            // With 1200 rows and effectiveMax 1000, truncated is true, only the first 1000 rows
            // are copied, and TruncatedMessage reports both counts.
            bool truncated = totalRows > effectiveMax;
            int takeRows = truncated ? effectiveMax : totalRows;

            var rows = new List<Dictionary<string, string>>(takeRows);
            for (int i = 0; i < takeRows; i++)
            {
                var dict = new Dictionary<string, string>();
                for (int j = 0; j < headers.Count; j++)
                {
                    var val = table.Rows[i][j];
                    // Every value becomes a string, with null and DBNull as empty, so callers
                    // cannot tell NULL from an empty string.
                    dict[headers[j]] = val == null || val == DBNull.Value
                        ? string.Empty
                        : Convert.ToString(val) ?? string.Empty;
                }
                rows.Add(dict);
            }

            return new RunDataSourceQueryResult
            {
                Headers = headers,
                Rows = rows,
                ElapsedMs = sw.ElapsedMilliseconds,
                Truncated = truncated,
                TruncatedMessage = truncated
                    ? $"结果集共 {totalRows} 行，已截断为前 {effectiveMax} 行（硬限 {HardMaxRows} 行）"
                    : string.Empty
            };
        }
        catch (Exception ex) when (ex is not InvalidOperationException)
        {
            // InvalidOperationException passes the filter unchanged. Everything else is wrapped
            // with the friendly text and kept as InnerException, including
            // OperationCanceledException from a cancelled Task.Run.
            throw new InvalidOperationException(BuildFriendlyError(dbType, ex), ex);
        }
    }

    public async Task<List<DataSourceTableInfo>> ListTablesAsync(
        string dbType, string connStr, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(connStr))
            throw new InvalidOperationException("连接串为空");
        if (!DataSourceDbType.IsSupported(dbType))
            throw new InvalidOperationException("不支持的数据库类型: " + dbType);

        try
        {
            // Access 走 OLE DB 专用路径
            if (dbType == DataSourceDbType.MsAccess)
                return await ListAccessTablesAsync(connStr, ct);

            // Access has already returned through OleDb, so this switch only covers MySQL, SQL
            // Server and SQLite. Its default arm throws InvalidOperationException, which the catch
            // filter lets through unwrapped.
            using var fsql = BuildFsql(dbType, connStr);
            // MySQL's TABLE_ROWS is an estimate for some engines. SQL Server takes the count from
            // sys.partitions for the heap (index_id 0) or the clustered index (index_id 1). SQLite
            // reports 0. All three alias the same three columns read below.
            string sql = dbType switch
            {
                DataSourceDbType.MySql =>
                    "SELECT TABLE_NAME AS TableName, " +
                    "IFNULL(TABLE_COMMENT,'') AS TableComment, " +
                    "IFNULL(TABLE_ROWS,0) AS EstimatedRows " +
                    "FROM information_schema.TABLES " +
                    "WHERE TABLE_SCHEMA = DATABASE() " +
                    "AND TABLE_TYPE = 'BASE TABLE' " +
                    "ORDER BY TABLE_NAME",

                DataSourceDbType.SqlServer =>
                    "SELECT t.name AS TableName, " +
                    "       ISNULL(CAST(ep.value AS NVARCHAR(500)), '') AS TableComment, " +
                    "       ISNULL((SELECT TOP 1 p.rows FROM sys.partitions p " +
                    "WHERE p.object_id = t.object_id AND p.index_id IN (0,1)), 0) AS EstimatedRows " +
                    "FROM sys.tables t " +
                    "LEFT JOIN sys.extended_properties ep " +
                    "ON ep.major_id = t.object_id AND ep.minor_id = 0 AND ep.name = 'MS_Description' " +
                    "ORDER BY t.name",

                DataSourceDbType.Sqlite =>
                    "SELECT name AS TableName, '' AS TableComment, 0 AS EstimatedRows " +
                    "FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' " +
                    "ORDER BY name",

                _ => throw new InvalidOperationException("未实现的数据库类型: " + dbType)
            };

            var t = await Task.Run(() => fsql.Ado.ExecuteDataTable(sql), ct);
            var list = new List<DataSourceTableInfo>(t.Rows.Count);
            foreach (DataRow row in t.Rows)
            {
                // The column lookups rely on the aliases TableName, TableComment and EstimatedRows
                // in each query above; a DBNull count becomes 0.
                list.Add(new DataSourceTableInfo
                {
                    TableName    = Convert.ToString(row["TableName"])    ?? string.Empty,
                    TableComment = Convert.ToString(row["TableComment"]) ?? string.Empty,
                    EstimatedRows = row["EstimatedRows"] == DBNull.Value ? 0L : Convert.ToInt64(row["EstimatedRows"])
                });
            }
            return list;
        }
        catch (Exception ex) when (ex is not InvalidOperationException)
        {
            throw new InvalidOperationException(BuildFriendlyError(dbType, ex), ex);
        }
    }

  
    /// <summary>
    /// Runs the synchronous OleDb schema read on a worker thread, opening and disposing the
    /// connection inside the delegate. The list is sorted by table name, as the ORDER BY does for
    /// the other types.
    /// </summary>
    private static async Task<List<DataSourceTableInfo>> ListAccessTablesAsync(string connStr, CancellationToken ct)
    {
        return await Task.Run(() =>
        {
            using var conn = new System.Data.OleDb.OleDbConnection(connStr);
            // The schema query restricts TABLE_TYPE, the fourth restriction slot, to "TABLE",
            // which leaves out views and the rows Access labels as system or access tables. Names
            // starting with MSys or ~ are also skipped below.
            conn.Open();
            // OLE DB 标准 Schema: GetSchema Tables, restrictions = { null, null, null, "TABLE" }
            var schema = conn.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Tables,
                new object?[] { null, null, null, "TABLE" });
            var list = new List<DataSourceTableInfo>();
            if (schema == null) return list;
            foreach (System.Data.DataRow r in schema.Rows)
            {
                var name = Convert.ToString(r["TABLE_NAME"]) ?? string.Empty;
                if (string.IsNullOrEmpty(name)) continue;
                // 跳过 Access 系统表 / 临时表
                if (name.StartsWith("MSys", StringComparison.OrdinalIgnoreCase)) continue;
                if (name.StartsWith("~", StringComparison.Ordinal)) continue;
                list.Add(new DataSourceTableInfo
                {
                    TableName = name,
                    TableComment = Convert.ToString(r["DESCRIPTION"]) ?? string.Empty,  // OLE DB schema 罕见支持, 多数为空
                    EstimatedRows = 0  // OLE DB 不返回行数
                });
            }
            return list.OrderBy(x => x.TableName).ToList();
        }, ct);
    }

   
    /// <summary>
    /// Quotes the name for each engine. For example, order_items becomes SELECT * FROM
    /// `order_items` on MySQL and SELECT * FROM [order_items] on SQL Server or Access. The default
    /// arm leaves the name unquoted, and the check first admits no quote or bracket character.
    /// </summary>
    public static string BuildSelectAllSql(string dbType, string tableName)
    {
        ValidateTableName(tableName);
        return dbType switch
        {
            DataSourceDbType.MySql     => $"SELECT * FROM `{tableName}`",
            DataSourceDbType.SqlServer => $"SELECT * FROM [{tableName}]",
            DataSourceDbType.Sqlite    => $"SELECT * FROM \"{tableName}\"",
            DataSourceDbType.MsAccess  => $"SELECT * FROM [{tableName}]",  // Access 同 SQL Server 用方括号
            _                          => $"SELECT * FROM {tableName}"
        };
    }

    /// <summary>
    /// Allows letters, digits, underscore, hyphen and the 0x4E00–0x9FFF range, so spaces, dots,
    /// quotes and brackets all throw; a schema-qualified name such as dbo.Orders is rejected.
    /// </summary>
    private static void ValidateTableName(string tableName)
    {
        if (string.IsNullOrWhiteSpace(tableName))
            throw new InvalidOperationException("表名不能为空");
        foreach (var ch in tableName)
        {
            if (!char.IsLetterOrDigit(ch) && ch != '_' && ch != '-' &&
                !(ch >= 0x4E00 && ch <= 0x9FFF)) // 允许中文表名
                throw new InvalidOperationException($"表名包含非法字符 '{ch}'，仅允许字母数字 / 下划线 / 中文");
        }
    }

    /// <summary>
    /// 查询一张表所有字段的注释，返回 列名 → 注释。
    /// MySQL 取 information_schema.COLUMNS.COLUMN_COMMENT，SqlServer 取 sys.extended_properties，
    /// Access 取 OLE DB schema，Sqlite 返回空字典。
    /// </summary>
    public async Task<Dictionary<string, string>> ListColumnCommentsAsync(
        string dbType, string connStr, string tableName, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(connStr))
            throw new InvalidOperationException("连接串为空");
        if (!DataSourceDbType.IsSupported(dbType))
            throw new InvalidOperationException("不支持的数据库类型: " + dbType);
        // Checks before the try still throw; anything that fails inside the try degrades to an
        // empty map.
        ValidateTableName(tableName);

        try
        {
            if (dbType == DataSourceDbType.MsAccess)
                return await ListAccessColumnCommentsAsync(connStr, tableName, ct);
            if (dbType == DataSourceDbType.Sqlite)
                return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            using var fsql = BuildFsql(dbType, connStr);
            // tableName goes into a string literal, and ValidateTableName admits no apostrophe.
            // MySQL is limited to the current database via DATABASE(), while SQL Server matches
            // sys.tables by name alone, with no schema filter.
            string sql = dbType switch
            {
                DataSourceDbType.MySql =>
                     $"SELECT COLUMN_NAME AS ColumnName, IFNULL(COLUMN_COMMENT,'') AS ColumnComment " +
                    $"FROM information_schema.COLUMNS " +
                    $"WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = '{tableName}' " +
                    $"ORDER BY ORDINAL_POSITION",

                DataSourceDbType.SqlServer =>
                   $"SELECT c.name AS ColumnName, ISNULL(CAST(ep.value AS NVARCHAR(500)),'') AS ColumnComment " +
                    $"FROM sys.columns c " +
                    $"INNER JOIN sys.tables t ON c.object_id = t.object_id " +
                    $"LEFT JOIN sys.extended_properties ep ON ep.major_id = c.object_id AND ep.minor_id = c.column_id AND ep.name = 'MS_Description' " +
                    $"WHERE t.name = '{tableName}' " +
                    $"ORDER BY c.column_id",

                _ => throw new InvalidOperationException("未实现的数据库类型: " + dbType)
            };

            var data = await Task.Run(() => fsql.Ado.ExecuteDataTable(sql), ct);
            var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow row in data.Rows)
            {
                var col = Convert.ToString(row["ColumnName"]) ?? string.Empty;
                var cm  = Convert.ToString(row["ColumnComment"]) ?? string.Empty;
                // Only non-empty comments are stored, so a missing key means no comment; keys
                // ignore case, so callers can look up a header in any casing.
                if (!string.IsNullOrEmpty(col) && !string.IsNullOrEmpty(cm))
                    dict[col] = cm;
            }
            return dict;
        }
        catch
        {
            // 注释查询非关键路径: 失败（如权限不够）均视为"无注释", 不影响主流程
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// The third restriction slot selects the columns of one table, and DESCRIPTION is read only if
    /// the provider's schema table has that column. Any error, from opening the connection on,
    /// returns whatever was collected so far, usually nothing.
    /// </summary>
    private static async Task<Dictionary<string, string>> ListAccessColumnCommentsAsync(
        string connStr, string tableName, CancellationToken ct)
    {
        return await Task.Run(() =>
        {
            var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                using var conn = new System.Data.OleDb.OleDbConnection(connStr);
                conn.Open();
                var schema = conn.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Columns,
                    new object?[] { null, null, tableName, null });
                if (schema == null) return dict;
                bool hasDescCol = schema.Columns.Contains("DESCRIPTION");
                foreach (System.Data.DataRow r in schema.Rows)
                {
                    var col = Convert.ToString(r["COLUMN_NAME"]) ?? string.Empty;
                    var cm  = hasDescCol ? (Convert.ToString(r["DESCRIPTION"]) ?? string.Empty) : string.Empty;
                    if (!string.IsNullOrEmpty(col) && !string.IsNullOrEmpty(cm))
                        dict[col] = cm;
                }
            }
            catch
            {
                // schema 读不到时返回空
            }
            return dict;
        }, ct);
    }

    /// <summary>
    /// Creates a new FreeSql instance on each call, which the caller disposes with using. Structure
    /// sync is off, so FreeSql does not create or alter tables in the source database.
    /// </summary>
    private static IFreeSql BuildFsql(string dbType, string connStr)
    {
        var dataType = MapDataType(dbType);
        var fsql = new FreeSqlBuilder()
            .UseConnectionString(dataType, connStr)
            .UseAutoSyncStructure(false)  // 不建表 / 不改表
            .UseGenerateCommandParameterWithLambda(false)
            .Build();

        // Sets the timeout on each command just before it runs; if the assignment throws, the
        // command keeps its default timeout.
        fsql.Aop.CommandBefore += (s, e) =>
        {
            try { e.Command.CommandTimeout = QueryCommandTimeoutSeconds; }
            catch { }
        };
        return fsql;
    }

    private static DataType MapDataType(string dbType) => dbType switch
    {
        DataSourceDbType.MySql     => DataType.MySql,
        DataSourceDbType.SqlServer => DataType.SqlServer,
        DataSourceDbType.Sqlite    => DataType.Sqlite,
        DataSourceDbType.MsAccess  => DataType.MsAccess,
        _ => throw new InvalidOperationException("不支持的数据库类型: " + dbType)
    };

    /// <summary>
    /// Checks the first word, a list of ';KEYWORD' sequences, the word INTO, and after WITH the
    /// data-modifying words. Whitespace after the semicolon is ignored, so "; DELETE" also matches a
    /// banned sequence.
    /// </summary>
    private static void ValidateSelectOnly(string sql)
    {
        if (string.IsNullOrWhiteSpace(sql))
            throw new InvalidOperationException("SQL 不能为空");

        var stripped = StripLeadingCommentsAndWhitespace(sql);
        if (string.IsNullOrEmpty(stripped))
            throw new InvalidOperationException("SQL 内容仅含注释，无可执行语句");

        // An empty first word is rejected too; "(SELECT 1)" yields "" because ExtractFirstWord
        // stops at the parenthesis.
        var firstWord = ExtractFirstWord(stripped).ToUpperInvariant();
        if (firstWord != "SELECT" && firstWord != "WITH" && firstWord != "SHOW")
            throw new InvalidOperationException("只允许 SELECT / WITH / SHOW 查询，检测到首词: " + firstWord);

        // 二次防御: 拒绝全局出现语句分隔后写操作关键字
        var upper = Regex.Replace(stripped.ToUpperInvariant(), @";\s+", ";");
        // For example, "SELECT 1;  drop table t" becomes "...;DROP TABLE T" in upper and hits
        // ";DROP". ";INTO " keeps its trailing space, so that entry needs a space after INTO.
        var bannedSeqs = new[] { ";INSERT", ";UPDATE", ";DELETE", ";DROP", ";ALTER", ";CREATE",
                                 ";TRUNCATE", ";EXEC", ";EXECUTE", ";GRANT", ";REVOKE",
                                 ";MERGE", ";CALL", ";INTO " };
        foreach (var b in bannedSeqs)
        {
            if (upper.Contains(b))
                throw new InvalidOperationException("SQL 中禁止包含语句分隔后的写操作: " + b.TrimStart(';').Trim());
        }

        // INTO writes the result to a table, file or variable, and WITH can lead an INSERT, UPDATE,
        // DELETE or MERGE, so either would write despite a read-only first word.
        var write = Regex.Match(upper, firstWord == "WITH" ? @"\b(INTO|INSERT|UPDATE|DELETE|MERGE)\b" : @"\bINTO\b");
        // The word match runs over the whole text, string literals and later comments included,
        // and respects word boundaries. So SELECT 'into' is rejected, but after WITH a column
        // named updated_at does not count as UPDATE.
        if (write.Success)
            throw new InvalidOperationException("只允许只读查询，SQL 中禁止包含写操作: " + write.Value);
    }

    private static string StripLeadingCommentsAndWhitespace(string sql)
    {
        var s = sql.TrimStart();
        while (s.Length > 0)
        {
            if (s.StartsWith("/*"))
            {
                var endIdx = s.IndexOf("*/", 2);
                if (endIdx < 0) return string.Empty;
                s = s.Substring(endIdx + 2).TrimStart();
                continue;
            }
            if (s.StartsWith("--"))
            {
                var nl = s.IndexOf('\n');
                s = nl < 0 ? string.Empty : s.Substring(nl + 1).TrimStart();
                continue;
            }
            break;
        }
        return s;
    }

    /// <summary>
    /// Takes letters and underscores only, so "SELECT*FROM t" gives "SELECT" and a digit ends the
    /// word.
    /// </summary>
    private static string ExtractFirstWord(string s)
    {
        int end = 0;
        while (end < s.Length && (char.IsLetter(s[end]) || s[end] == '_'))
            end++;
        return s.Substring(0, end);
    }

    /// <summary>
    /// Access gets a fixed label without a query, and other unknown types get empty. Exceptions
    /// propagate to TestConnectionAsync, which turns them into an empty version.
    /// </summary>
    private static string GetServerVersion(IFreeSql fsql, string dbType)
    {
        switch (dbType)
        {
            case DataSourceDbType.MySql:
                return Convert.ToString(fsql.Ado.ExecuteScalar("SELECT VERSION()")) ?? string.Empty;
            case DataSourceDbType.SqlServer:
                return Convert.ToString(fsql.Ado.ExecuteScalar("SELECT @@VERSION")) ?? string.Empty;
            case DataSourceDbType.Sqlite:
                return Convert.ToString(fsql.Ado.ExecuteScalar("SELECT sqlite_version()")) ?? string.Empty;
            case DataSourceDbType.MsAccess:
                return "MS Access (OLE DB)";
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Prefixes the exception type name, as in "OleDbException: ...". For Access, a message that
    /// mentions the ACE provider, the word provider or the not-registered text gets an extra
    /// install hint line.
    /// </summary>
    private static string BuildFriendlyError(string dbType, Exception ex)
    {
        var msg = ex.GetType().Name + ": " + ex.Message;
        if (dbType == DataSourceDbType.MsAccess &&
            (msg.Contains("Microsoft.ACE.OLEDB", StringComparison.OrdinalIgnoreCase) ||
             msg.Contains("provider", StringComparison.OrdinalIgnoreCase) ||
             msg.Contains("未在本地计算机上注册", StringComparison.OrdinalIgnoreCase)))
        {
            msg += "\n[提示] 请安装与本程序架构匹配的 Microsoft Access Database Engine（本程序为 32-bit，应安装 32-bit AccessDatabaseEngine 2016+）";
        }
        return msg;
    }
}
