/*
 * Converts between a connection string and the editable DataSourceConnectionFields form for four
 * database kinds. Build checks the fields for the chosen kind and writes them out with
 * DbConnectionStringBuilder.AppendKeyValuePair, filling in fallbacks such as port 3306 or the
 * utf8mb4 charset. Parse runs the other way: it loads the string into a case-insensitive
 * dictionary, takes each field from a list of accepted key spellings, and finishes with
 * EnsureDefaults. Both pick the database kind by exact, case-sensitive match against the
 * DataSourceDbType constants. Parsing and then building a MySql string normalizes it, e.g.
 * "Server=h;Database=d" becomes "Data Source=h;Port=3306;Initial
 * Catalog=d;CharSet=utf8mb4;SslMode=none".
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;

namespace Jalvanor.Erp.Models.Common.DataPort
{
    public static class DataSourceConnectionBuilder
    {
        /// <summary>
        /// A null form throws ArgumentNullException before dispatch, while each builder throws
        /// ArgumentException for blank required values, so a missing form and an incomplete form
        /// fail with different exception types.
        /// </summary>
        public static string Build(string dbType, DataSourceConnectionFields f)
        {
            if (f == null) throw new ArgumentNullException(nameof(f));

            switch (dbType)
            {
                case DataSourceDbType.MySql:
                    return BuildMySql(f);
                case DataSourceDbType.SqlServer:
                    return BuildSqlServer(f);
                case DataSourceDbType.Sqlite:
                    return BuildSqlite(f);
                case DataSourceDbType.MsAccess:
                    return BuildMsAccess(f);
                default:
                    // A null or unrecognised dbType ends here, including a differently cased name
                    // such as "mysql".
                    throw new InvalidOperationException("不支持的数据库类型: " + dbType);
            }
        }

        /// <summary>
        /// Unlike Build, an unknown dbType does not throw here. Every field stays as constructed,
        /// and EnsureDefaults then changes nothing. A malformed string does throw, from
        /// ParseToDict.
        /// </summary>
        public static DataSourceConnectionFields Parse(string dbType, string connStr)
        {
            var f = new DataSourceConnectionFields();
            // Null, empty or whitespace input returns a fresh form with only the per-type
            // defaults, e.g. MsAccess gets Provider Microsoft.ACE.OLEDB.16.0.
            if (string.IsNullOrWhiteSpace(connStr))
                return EnsureDefaults(dbType, f);

            var dict = ParseToDict(connStr);

            switch (dbType)
            {
                case DataSourceDbType.MySql:
                    // First takes the earliest listed spelling that is present, so when both "Data
                    // Source" and "Server" appear, Data Source wins. An absent key gives an empty
                    // string, not null.
                    f.Host = First(dict, "Data Source", "Server", "Host");
                    // A missing or non-numeric Port becomes 0, which BuildMySql later writes as
                    // 3306.
                    f.Port = ParseInt(First(dict, "Port"), 0);
                    f.UserId = First(dict, "User ID", "Uid", "User");
                    f.Password = First(dict, "Password", "Pwd");
                    f.Database = First(dict, "Initial Catalog", "Database");
                    f.Charset = First(dict, "CharSet", "Character Set");
                    f.SslMode = First(dict, "SslMode", "Ssl Mode");
                    break;
                case DataSourceDbType.SqlServer:
                    f.Host = First(dict, "Data Source", "Server", "Address");
                    f.UserId = First(dict, "User Id", "Uid", "User");
                    f.Password = First(dict, "Password", "Pwd");
                    f.Database = First(dict, "Initial Catalog", "Database");
                    // A missing TrustServerCertificate reads as true and a missing timeout as 30,
                    // matching what BuildSqlServer then writes explicitly.
                    f.TrustServerCertificate = ParseBool(First(dict, "TrustServerCertificate"), true);
                    f.ConnectTimeout = ParseInt(First(dict, "Connect Timeout", "Connection Timeout"), 30);
                    // The port rides inside the host as "host,port", e.g. "db01,1433" splits into
                    // Host "db01" and Port 1433. A non-numeric port part is still stripped from
                    // Host but leaves Port unchanged, and anything after a second comma is
                    // dropped.
                    var parts = f.Host.Split(',');
                    if (parts.Length > 1)
                    {
                        f.Host = parts[0].Trim();
                        if (int.TryParse(parts[1].Trim(), out var p))
                            f.Port = p;
                    }
                    break;
                case DataSourceDbType.Sqlite:
                    // Only the file path is read for SQLite; any other keys in the string are
                    // ignored.
                    f.FilePath = First(dict, "Data Source", "DataSource", "Filename");
                    break;
                case DataSourceDbType.MsAccess:
                    f.AccessProvider = First(dict, "Provider");
                    f.FilePath = First(dict, "Data Source", "DataSource");
                    break;
            }

            return EnsureDefaults(dbType, f);
        }

        // ---------------- 4 套 builder ----------------

        private static string BuildMySql(DataSourceConnectionFields f)
        {
            // Host and database are mandatory; user and password are optional and are written only
            // when present.
            if (string.IsNullOrWhiteSpace(f.Host)) throw new ArgumentException("MySQL 连接需要主机地址");
            if (string.IsNullOrWhiteSpace(f.Database)) throw new ArgumentException("MySQL 连接需要数据库名");

            var sb = new StringBuilder();
            DbConnectionStringBuilder.AppendKeyValuePair(sb, "Data Source", f.Host);
            // A Port of 0 or less is written as 3306, so the output always carries an explicit
            // Port.
            DbConnectionStringBuilder.AppendKeyValuePair(sb, "Port", (f.Port > 0 ? f.Port : 3306).ToString());
            if (!string.IsNullOrWhiteSpace(f.UserId)) DbConnectionStringBuilder.AppendKeyValuePair(sb, "User ID", f.UserId);
            // The password test uses IsNullOrEmpty, so a password made only of spaces is still
            // written, while a whitespace-only UserId is dropped.
            if (!string.IsNullOrEmpty(f.Password)) DbConnectionStringBuilder.AppendKeyValuePair(sb, "Password", f.Password);
            DbConnectionStringBuilder.AppendKeyValuePair(sb, "Initial Catalog", f.Database);
            DbConnectionStringBuilder.AppendKeyValuePair(sb, "CharSet", string.IsNullOrWhiteSpace(f.Charset) ? "utf8mb4" : f.Charset);
            DbConnectionStringBuilder.AppendKeyValuePair(sb, "SslMode", string.IsNullOrWhiteSpace(f.SslMode) ? "none" : f.SslMode);
            return sb.ToString();
        }

        private static string BuildSqlServer(DataSourceConnectionFields f)
        {
            if (string.IsNullOrWhiteSpace(f.Host)) throw new ArgumentException("SQL Server 连接需要主机地址");
            if (string.IsNullOrWhiteSpace(f.Database)) throw new ArgumentException("SQL Server 连接需要数据库名");

            // With a Port of 0 or less, the host is written bare, with no comma suffix.
            var sb = new StringBuilder();
            // SqlConnection 拼接：host,port
            if (f.Port > 0)
                DbConnectionStringBuilder.AppendKeyValuePair(sb, "Data Source", $"{f.Host},{f.Port}");
            else
                DbConnectionStringBuilder.AppendKeyValuePair(sb, "Data Source", f.Host);

            DbConnectionStringBuilder.AppendKeyValuePair(sb, "Initial Catalog", f.Database);
            if (!string.IsNullOrWhiteSpace(f.UserId)) DbConnectionStringBuilder.AppendKeyValuePair(sb, "User Id", f.UserId);
            if (!string.IsNullOrEmpty(f.Password)) DbConnectionStringBuilder.AppendKeyValuePair(sb, "Password", f.Password);
            // With no user name, the string falls back to Integrated Security=true, i.e. Windows
            // authentication. A password set without a user is still written alongside it.
            if (string.IsNullOrWhiteSpace(f.UserId)) DbConnectionStringBuilder.AppendKeyValuePair(sb, "Integrated Security", "true");
            // TrustServerCertificate is always emitted, as "true" or "false".
            DbConnectionStringBuilder.AppendKeyValuePair(sb, "TrustServerCertificate", f.TrustServerCertificate ? "true" : "false");
            // A timeout of 0 or less leaves the key out entirely.
            if (f.ConnectTimeout > 0) DbConnectionStringBuilder.AppendKeyValuePair(sb, "Connect Timeout", f.ConnectTimeout.ToString());
            return sb.ToString();
        }

        private static string BuildSqlite(DataSourceConnectionFields f)
        {
            // SQLite needs only a file path, written as the single Data Source pair.
            if (string.IsNullOrWhiteSpace(f.FilePath)) throw new ArgumentException("SQLite 连接需要数据库文件路径");
            var sb = new StringBuilder();
            DbConnectionStringBuilder.AppendKeyValuePair(sb, "Data Source", f.FilePath);
            return sb.ToString();
        }

        private static string BuildMsAccess(DataSourceConnectionFields f)
        {
            if (string.IsNullOrWhiteSpace(f.FilePath)) throw new ArgumentException("Access 连接需要数据库文件路径");
            // A blank provider falls back to the same ACE value that EnsureDefaults puts into
            // parsed forms.
            var prov = string.IsNullOrWhiteSpace(f.AccessProvider) ? "Microsoft.ACE.OLEDB.16.0" : f.AccessProvider;

            var sb = new StringBuilder();
            DbConnectionStringBuilder.AppendKeyValuePair(sb, "Provider", prov);
            DbConnectionStringBuilder.AppendKeyValuePair(sb, "Data Source", f.FilePath);
            // Persist Security Info=False is added only when the provider name contains "Jet" in
            // any casing, e.g. Microsoft.Jet.OLEDB.4.0; ACE providers do not get it.
            if (prov.IndexOf("Jet", StringComparison.OrdinalIgnoreCase) >= 0)
                DbConnectionStringBuilder.AppendKeyValuePair(sb, "Persist Security Info", "False");
            // The password is written under the "Jet OLEDB:Database Password" key for every
            // provider, ACE included.
            if (!string.IsNullOrEmpty(f.Password))
                DbConnectionStringBuilder.AppendKeyValuePair(sb, "Jet OLEDB:Database Password", f.Password);
            return sb.ToString();
        }

        // ---------------- 工具 ----------------

        private static Dictionary<string, string> ParseToDict(string connStr)
        {
            // Keys compare case-insensitively, so "server", "SERVER" and "Server" all match the
            // alias lists in Parse.
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(connStr)) return d;
            // The framework's parser reads values back out of their quotes, so a value holding ';' or
            // '=' stays whole. When a key repeats, the last occurrence wins; a malformed string throws.
            var b = new DbConnectionStringBuilder { ConnectionString = connStr };
            // Every value is stored as a string, never null.
            foreach (string k in b.Keys) d[k] = Convert.ToString(b[k]) ?? string.Empty;
            return d;
        }

        /// <summary>
        /// Argument order sets the priority. When no key is found the result is string.Empty, which
        /// lets Parse call Split on Host without a null check.
        /// </summary>
        private static string First(Dictionary<string, string> d, params string[] keys)
        {
            foreach (var k in keys)
            {
                if (d.TryGetValue(k, out var v)) return v;
            }
            return string.Empty;
        }

        /// <summary>
        /// Empty, non-numeric or out-of-range text yields def, e.g. ParseInt("abc", 30) is 30.
        /// </summary>
        private static int ParseInt(string s, int def) => int.TryParse(s, out var v) ? v : def;

        /// <summary>
        /// Accepts true/false and yes/no in any case, plus exactly "1" and "0"; anything else, such
        /// as "2", returns def.
        /// </summary>
        private static bool ParseBool(string s, bool def)
        {
            if (string.IsNullOrEmpty(s)) return def;
            if (string.Equals(s, "true", StringComparison.OrdinalIgnoreCase)) return true;
            if (string.Equals(s, "false", StringComparison.OrdinalIgnoreCase)) return false;
            if (string.Equals(s, "yes", StringComparison.OrdinalIgnoreCase)) return true;
            if (string.Equals(s, "no", StringComparison.OrdinalIgnoreCase)) return false;
            if (s == "1") return true;
            if (s == "0") return false;
            return def;
        }

        /// <summary>
        /// Mutates and returns the same instance. It fills only a blank MySql charset or SSL mode
        /// and a blank Access provider, using the same fallbacks as the builders, so a parsed form
        /// already shows what Build will write. SqlServer and Sqlite fields are left as parsed.
        /// </summary>
        private static DataSourceConnectionFields EnsureDefaults(string dbType, DataSourceConnectionFields f)
        {
            if (dbType == DataSourceDbType.MySql && string.IsNullOrWhiteSpace(f.Charset))
                f.Charset = "utf8mb4";
            if (dbType == DataSourceDbType.MySql && string.IsNullOrWhiteSpace(f.SslMode))
                f.SslMode = "none";
            if (dbType == DataSourceDbType.MsAccess && string.IsNullOrWhiteSpace(f.AccessProvider))
                f.AccessProvider = "Microsoft.ACE.OLEDB.16.0";
            return f;
        }
    }
}
