/*
 * Stores application log entries in a SQLite database under Data/Logs beside the executable, and
 * serves filtered queries and age-based cleanup over them. The constructor creates the directory,
 * opens one connection that lives as long as the writer, and creates the table and indexes if they
 * are missing. Every method then runs synchronously on that shared connection and returns an
 * already completed task. Timestamps are stored as text in one fixed format, so that string
 * comparison in filters, ordering and cleanup follows time order. Dispose closes the connection.
 */
using Jalvanor.Erp.Models.Common.Logging;
using Microsoft.Data.Sqlite;

namespace Jalvanor.Erp.Windows.Service.Services.Logging
{
    public class SqliteLogWriter : ILogWriter, IDisposable
    {
        private readonly string DbPath;
        /// <summary>
        /// Opened once in the constructor; every write, query and cleanup reuses this same
        /// connection.
        /// </summary>
        private SqliteConnection Connection;

        public SqliteLogWriter()
        {
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            var dataDir = Path.Combine(baseDir, "Data", "Logs");
            Directory.CreateDirectory(dataDir);
            DbPath = Path.Combine(dataDir, "app_logs.db");
            InitializeDatabase();
        }

        private void InitializeDatabase()
        {
            // With the default open mode, SQLite creates the database file on open if it does not
            // exist yet.
            Connection = new SqliteConnection($"Data Source={DbPath}");
            Connection.Open();
            using var cmd = Connection.CreateCommand();
            // IF NOT EXISTS makes this step repeatable, so a restart on an existing database keeps
            // its rows and indexes. Because id is the primary key, inserting an entry whose Id
            // already exists fails.
            cmd.CommandText = @"
                CREATE TABLE IF NOT EXISTS app_logs (
                    id TEXT PRIMARY KEY,
                    timestamp TEXT NOT NULL,
                    level INTEGER NOT NULL,
                    level_name TEXT NOT NULL,
                    category TEXT,
                    message TEXT,
                    exception TEXT,
                    source TEXT,
                    user_id TEXT,
                    user_name TEXT,
                    tenant_id TEXT,
                    extra TEXT
                );
                CREATE INDEX IF NOT EXISTS idx_logs_timestamp ON app_logs(timestamp);
                CREATE INDEX IF NOT EXISTS idx_logs_level ON app_logs(level);
                CREATE INDEX IF NOT EXISTS idx_logs_category ON app_logs(category);
                CREATE INDEX IF NOT EXISTS idx_logs_source ON app_logs(source);
            ";
            // One call runs every statement in the command text: the table and all four indexes.
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Inserts one row at once. Because the method is not async, a failure such as a duplicate
        /// Id throws straight to the caller, not through the returned task.
        /// </summary>
        public Task WriteAsync(AppLogEntry entry)
        {
            using var cmd = Connection.CreateCommand();
            cmd.CommandText = @"
                INSERT INTO app_logs (id, timestamp, level, level_name, category, message, exception, source, user_id, user_name, tenant_id, extra)
                VALUES ($id, $timestamp, $level, $level_name, $category, $message, $exception, $source, $user_id, $user_name, $tenant_id, $extra)";
            cmd.Parameters.AddWithValue("$id", entry.Id);
            // Zero-padded 24-hour time with milliseconds; for example, 2:07:09.123 PM is written
            // as 14:07:09.123 after the date part, so plain text order matches time order.
            cmd.Parameters.AddWithValue("$timestamp", entry.Timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            cmd.Parameters.AddWithValue("$level", (int)entry.Level);
            // Both the numeric level and its name are stored. Filtering uses the number, and
            // QueryAsync reads back only the number.
            cmd.Parameters.AddWithValue("$level_name", entry.Level.ToString());
            // The cast to object lets ?? substitute DBNull.Value, so a null field is stored as SQL
            // NULL.
            cmd.Parameters.AddWithValue("$category", (object)entry.Category ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$message", (object)entry.Message ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$exception", (object)entry.Exception ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$source", (object)entry.Source ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$user_id", (object)entry.UserId ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$user_name", (object)entry.UserName ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$tenant_id", (object)entry.TenantId ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$extra", (object)entry.Extra ?? DBNull.Value);
            cmd.ExecuteNonQuery();
            return Task.CompletedTask;
        }

        /// <summary>
        /// All rows are inserted in one transaction. If any insert fails, for example on a
        /// duplicate Id, none of the batch is kept and the exception is rethrown to the caller. An
        /// empty list commits an empty transaction.
        /// </summary>
        public Task WriteBatchAsync(List<AppLogEntry> entries)
        {
            using var transaction = Connection.BeginTransaction();
            try
            {
                foreach (var entry in entries)
                {
                    using var cmd = Connection.CreateCommand();
                    cmd.CommandText = @"
                        INSERT INTO app_logs (id, timestamp, level, level_name, category, message, exception, source, user_id, user_name, tenant_id, extra)
                        VALUES ($id, $timestamp, $level, $level_name, $category, $message, $exception, $source, $user_id, $user_name, $tenant_id, $extra)";
                    cmd.Parameters.AddWithValue("$id", entry.Id);
                    cmd.Parameters.AddWithValue("$timestamp", entry.Timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    cmd.Parameters.AddWithValue("$level", (int)entry.Level);
                    cmd.Parameters.AddWithValue("$level_name", entry.Level.ToString());
                    cmd.Parameters.AddWithValue("$category", (object)entry.Category ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("$message", (object)entry.Message ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("$exception", (object)entry.Exception ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("$source", (object)entry.Source ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("$user_id", (object)entry.UserId ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("$user_name", (object)entry.UserName ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("$tenant_id", (object)entry.TenantId ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("$extra", (object)entry.Extra ?? DBNull.Value);
                    cmd.ExecuteNonQuery();
                }
                transaction.Commit();
            }
            catch
            {
                // Rolling back discards the rows inserted so far before the original exception is
                // rethrown.
                transaction.Rollback();
                throw;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds the WHERE clause only from the filters supplied, binding each one as a parameter,
        /// and returns at most limit rows, newest first. A blank category or source means no filter
        /// on that column. Example: minLevel plus category "Db" gives "WHERE level &gt;= $minLevel
        /// AND category = $category ORDER BY timestamp DESC LIMIT $limit".
        /// </summary>
        public Task<List<AppLogEntry>> QueryAsync(DateTime? from, DateTime? to, AppLogLevel? minLevel, string category, string source, int limit = 100)
        {
            var result = new List<AppLogEntry>();
            using var cmd = Connection.CreateCommand();
            var whereClauses = new List<string>();
            // Both bounds are inclusive and are compared as text in the stored timestamp format.
            if (from.HasValue) { whereClauses.Add("timestamp >= $from"); cmd.Parameters.AddWithValue("$from", from.Value.ToString("yyyy-MM-dd HH:mm:ss.fff")); }
            if (to.HasValue) { whereClauses.Add("timestamp <= $to"); cmd.Parameters.AddWithValue("$to", to.Value.ToString("yyyy-MM-dd HH:mm:ss.fff")); }
            // The minimum level keeps entries at that level and at every higher numeric level.
            if (minLevel.HasValue) { whereClauses.Add("level >= $minLevel"); cmd.Parameters.AddWithValue("$minLevel", (int)minLevel.Value); }
            if (!string.IsNullOrWhiteSpace(category)) { whereClauses.Add("category = $category"); cmd.Parameters.AddWithValue("$category", category); }
            if (!string.IsNullOrWhiteSpace(source)) { whereClauses.Add("source = $source"); cmd.Parameters.AddWithValue("$source", source); }
            // SQLite treats a negative LIMIT as no limit, so limit = -1 returns every matching
            // row.
            cmd.Parameters.AddWithValue("$limit", limit);
            var sql = "SELECT id, timestamp, level, level_name, category, message, exception, source, user_id, user_name, tenant_id, extra FROM app_logs";
            if (whereClauses.Count > 0) sql += " WHERE " + string.Join(" AND ", whereClauses);
            sql += " ORDER BY timestamp DESC LIMIT $limit";
            cmd.CommandText = sql;
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // level_name (column 3) is skipped, and Level is rebuilt from the numeric column.
                // DateTime.Parse reads the stored text back into a value of unspecified kind.
                result.Add(new AppLogEntry
                {
                    Id = reader.GetString(0),
                    Timestamp = DateTime.Parse(reader.GetString(1)),
                    Level = (AppLogLevel)reader.GetInt32(2),
                    Category = reader.IsDBNull(4) ? null : reader.GetString(4),
                    Message = reader.IsDBNull(5) ? null : reader.GetString(5),
                    Exception = reader.IsDBNull(6) ? null : reader.GetString(6),
                    Source = reader.IsDBNull(7) ? null : reader.GetString(7),
                    UserId = reader.IsDBNull(8) ? null : reader.GetString(8),
                    UserName = reader.IsDBNull(9) ? null : reader.GetString(9),
                    TenantId = reader.IsDBNull(10) ? null : reader.GetString(10),
                    Extra = reader.IsDBNull(11) ? null : reader.GetString(11)
                });
            }
            return Task.FromResult(result);
        }

        /// <summary>
        /// Deletes rows stamped earlier than local now minus retentionDays, compared as text in the
        /// stored format. Example: 7 removes entries more than seven days old. 0 removes everything
        /// stamped before now. A negative value also removes entries stamped up to that many days
        /// in the future.
        /// </summary>
        public Task CleanupAsync(int retentionDays)
        {
            using var cmd = Connection.CreateCommand();
            cmd.CommandText = "DELETE FROM app_logs WHERE timestamp < $cutoff";
            cmd.Parameters.AddWithValue("$cutoff", DateTime.Now.AddDays(-retentionDays).ToString("yyyy-MM-dd HH:mm:ss.fff"));
            cmd.ExecuteNonQuery();
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            Connection?.Close();
            Connection?.Dispose();
        }
    }
}
