/*
 * Holds the four database-type keys plus a fixed metadata list giving each one a display name, an
 * example connection string and a hint. GetDisplayName and IsSupported both scan AllTypes by
 * exact, case-sensitive key, so a type counts as supported only once it has an entry there.
 * DataSourceConnectionBuilder switches on the same constant strings.
 */
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Common.DataPort
{
    /// <summary>
    /// 外部数据库类型常量 + 元数据
    /// </summary>
    public static class DataSourceDbType
    {
        /// <summary>
        /// These exact strings are compared with == here and in the builder's switch, so casing
        /// matters: "mysql" matches none of them.
        /// </summary>
        public const string MySql = "MySql";
        public const string SqlServer = "SqlServer";
        public const string Sqlite = "Sqlite";
        public const string MsAccess = "MsAccess";

        /// <summary>所有支持的类型（显示顺序由前端决定，这里只提供数据）。</summary>
        public static readonly IReadOnlyList<DataSourceDbTypeMeta> AllTypes = new[]
        {
            new DataSourceDbTypeMeta(
                key: MySql,
                displayName: "MySQL",
                example: "Data Source=localhost;Port=3306;User ID=root;Password=***;Initial Catalog=db_name;CharSet=utf8mb4;SslMode=none;",
                hint: "支持 MySQL / MariaDB。SslMode 一般填 none 或 preferred。"),

            new DataSourceDbTypeMeta(
                key: SqlServer,
                displayName: "SQL Server",
                example: "Data Source=192.168.1.10;Initial Catalog=db_name;User Id=sa;Password=***;TrustServerCertificate=true;",
                hint: "支持 SQL Server 2008+。TrustServerCertificate 用于跳过证书校验。"),

            new DataSourceDbTypeMeta(
                key: Sqlite,
                displayName: "SQLite",
                example: @"Data Source=D:\path\to\old.db;",
                hint: "Data Source 填本地 .db 文件绝对路径。文件须能被服务进程读到。"),

            new DataSourceDbTypeMeta(
                key: MsAccess,
                displayName: "Access (MDB/ACCDB)",
                example: @"Provider=Microsoft.ACE.OLEDB.16.0;Data Source=D:\path\to\old.accdb;",
                hint: "需在服务器装 Microsoft Access Database Engine 2016 (32-bit, 与本程序架构一致)。")
        };

        /// <summary>
        /// An unknown key comes back unchanged and null becomes an empty string, so the result is
        /// never null; e.g. "Oracle" returns "Oracle".
        /// </summary>
        public static string GetDisplayName(string dbType)
        {
            foreach (var m in AllTypes)
                if (m.Key == dbType) return m.DisplayName;
            return dbType ?? string.Empty;
        }

        /// <summary>
        /// True only when some AllTypes entry has this exact key; null gives false.
        /// </summary>
        public static bool IsSupported(string dbType)
        {
            foreach (var m in AllTypes)
                if (m.Key == dbType) return true;
            return false;
        }
    }

    /// <summary>
    /// Read-only after construction. The constructor stores its arguments without checks, so nulls
    /// pass straight through.
    /// </summary>
    public class DataSourceDbTypeMeta
    {
        public string Key { get; }
        public string DisplayName { get; }
        public string Example { get; }
        public string Hint { get; }

        public DataSourceDbTypeMeta(string key, string displayName, string example, string hint)
        {
            Key = key;
            DisplayName = displayName;
            Example = example;
            Hint = hint;
        }
    }
}
