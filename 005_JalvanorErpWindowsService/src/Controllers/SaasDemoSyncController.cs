/*
 * Serves a demo instance's cross-instance data loading and rollback through three POST endpoints:
 * table row counts, table column lists, and batched execution of restricted SQL. Every endpoint
 * first runs IsAuthorized and answers 404 when demo mode is off or the sync token header does not
 * match. Table names must start with qwx_, use only [A-Za-z0-9_], and stay off the blocked prefix
 * and exact-name lists. Exec checks each statement with ValidateStatement and ScanOutsideLiterals
 * before any statement runs. It can rewrite a source tenant GUID into this instance's tenant, then
 * runs the whole batch in one MySQL transaction that is rolled back on the first failure.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Jalvanor.Erp.Windows.Service.Controllers
{
    /// <summary>
    /// 演示实例专用：供受管控制台做跨实例数据载入与回滚。
    ///
    /// 安全模型：
    /// 1. 仅 <see cref="DemoModeDetector.IsDemo"/> 为真时有效，其余场景返回 404。
    /// 2. 端点密钥：环境变量 QWX_SYNC_TOKEN 必填，与请求头 X-Qwx-Sync-Token 比对。
    /// 3. /exec 受控 SQL 白名单：只允许整条 <c>INSERT INTO `qwx_表` (...) VALUES (...)</c> 与
    ///    <c>DELETE FROM `qwx_表`</c>；拒绝保护名单内的表（系统/会员/医保/码上放心/外键表）及含子查询关键字的 INSERT；
    ///    可选 sourceTenantId 把字面量租户 GUID 重写成本实例租户。
    /// </summary>
    [ApiController]
    [Route("api/saas/demo-sync")]
    public class SaasDemoSyncController : ControllerBase
    {
        /// <summary>
        /// IsAuthorized reads the expected token from this environment variable and compares it
        /// with the request header named below. An unset or blank variable makes every endpoint
        /// answer 404.
        /// </summary>
        private const string TokenEnvName = "QWX_SYNC_TOKEN";
        private const string TokenHeaderName = "X-Qwx-Sync-Token";
        /// <summary>
        /// Exec rejects a batch larger than this before any statement is validated or run, so the
        /// caller has to split larger loads.
        /// </summary>
        private const int MaxStatementsPerRequest = 5000;

        /// <summary>
        /// Matches only a whole-table delete, with optional backticks and at most one trailing
        /// semicolon. Group 1 is the table name. "DELETE FROM qwx_a;" matches. "DELETE FROM qwx_a
        /// WHERE id=1" fails here, and then fails InsertHead too, so it is rejected.
        /// </summary>
        private static readonly Regex DeleteShape = new(
            @"^\s*DELETE\s+FROM\s+`?(qwx_[A-Za-z0-9_]+)`?\s*;?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Anchors only the head of an INSERT, up to its column list's opening parenthesis. The
        /// rest of the statement is checked by ScanOutsideLiterals and then ForbiddenKeyword.
        /// </summary>
        private static readonly Regex InsertHead = new(
            @"^\s*INSERT\s+INTO\s+`?(qwx_[A-Za-z0-9_]+)`?\s*\(",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Applied only to text left after literals and backtick identifiers are blanked out, so a
        /// value 'select' or a column `from` does not trip it. Because \b treats '_' as a word
        /// character, a name such as qwx_from_x does not match either.
        /// </summary>
        private static readonly Regex ForbiddenKeyword = new(
            @"\b(SELECT|FROM|UNION|JOIN|LOAD_FILE|INFILE|OUTFILE|SLEEP|BENCHMARK|GET_LOCK)\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // 受保护的表名前缀（系统/会员/医保/码上放心/外键枢纽）
        private static readonly string[] BlockedPrefixes =
        {
            "qwx_sys_", "qwx_saas_", "qwx_adm_", "qwx_yb", "qwx_trd_yb", "qwx_s_",
            "qwx_member_", "qwx_base_member", "qwx_base_memeber", "qwx_base_user_account",
            "qwx_data_import_", "qwx_db_backup", "qwx_log_", "qwx_ai_", "qwx_trace_",
            "qwx_mobile_", "qwx_base_poster_"
        };

        // 受保护的精确表名（有外键被指向或违禁内容）
        private static readonly string[] BlockedExacts =
        {
            "qwx_pos_terminal", "qwx_base_print_template_setting", "qwx_base_attachment",
            "qwx_store_information", "qwx_account_changeshift_record",
            "qwx_gsp_bodycheck", "qwx_gsp_staff_medical"
        };

        /// <summary>
        /// 统计各 qwx_ 表行数。
        /// </summary>
        [HttpPost("count")]
        [AllowAnonymous]
        public IActionResult Count([FromBody] DemoSyncCountRequest req)
        {
            // An unauthorized call gets the same 404 as a route that does not exist.
            if (!IsAuthorized()) return NotFound();

            var master = OrmDb.Instance.MasterFsql;
            var counts = new List<object>();
            var missing = new List<string>();
            // A null list counts as empty, and at most the first 300 names are looked at.
            foreach (var table in (req.Tables ?? new List<string>()).Take(300))
            {
                var name = (table ?? string.Empty).Trim();
                // A name that fails the pattern or is blocked is reported in missing in trimmed
                // form, with null becoming "". It is never queried.
                if (!Regex.IsMatch(name, @"^qwx_[A-Za-z0-9_]+$") || IsBlockedTable(name))
                {
                    missing.Add(name);
                    continue;
                }

                try
                {
                    // The name is interpolated into SQL only after it passed the pattern check
                    // above.
                    var cnt = Convert.ToInt64(master.Ado.ExecuteScalar($"SELECT COUNT(*) FROM `{name}`"));
                    counts.Add(new { table = name, count = cnt });
                }
                catch (Exception ex)
                {
                    // A failing table is reported with count -1 and the first 120 characters of
                    // the error, and the loop moves on to the remaining tables.
                    counts.Add(new { table = name, count = -1L, error = Truncate(ex.Message, 120) });
                }
            }

            // tenantId is the empty string when the systeminfo lookup fails, and now is the
            // server's local time.
            return Ok(new
            {
                success = true,
                tenantId = GetDemoTenantId(),
                now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                counts,
                missing
            });
        }

        /// <summary>
        /// 读取表的列定义，供客户端按"表共有列"裁剪插入语句——demo 的部分表缺少写端后加的列，
        /// 直接套用受控 INSERT 会报 Unknown column。
        /// </summary>
        [HttpPost("columns")]
        [AllowAnonymous]
        public IActionResult Columns([FromBody] DemoSyncCountRequest req)
        {
            if (!IsAuthorized()) return NotFound();

            var master = OrmDb.Instance.MasterFsql;
            var list = new List<object>();
            foreach (var table in (req.Tables ?? new List<string>()).Take(300))
            {
                var name = (table ?? string.Empty).Trim();
                // Unlike Count, invalid or blocked names are dropped without any entry in the
                // response.
                if (!Regex.IsMatch(name, @"^qwx_[A-Za-z0-9_]+$") || IsBlockedTable(name)) continue;

                try
                {
                    // 表名仅由已校验的 [A-Za-z0-9_] 构成，插值安全
                    var dt = master.Ado.ExecuteDataTable(
                        "SELECT COLUMN_NAME FROM information_schema.COLUMNS " +
                        $"WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = '{name}' ORDER BY ORDINAL_POSITION");
                    var cols = new List<string>();
                    // Columns arrive in ORDINAL_POSITION order, and a null cell becomes "".
                    foreach (DataRow row in dt.Rows) cols.Add(row[0]?.ToString() ?? string.Empty);
                    list.Add(new { table = name, columns = cols });
                }
                catch (Exception ex)
                {
                    // A failing lookup still yields an entry, with an empty column list and the
                    // error text.
                    list.Add(new { table = name, columns = new List<string>(), error = Truncate(ex.Message, 120) });
                }
            }

            return Ok(new { success = true, tables = list });
        }

        /// <summary>
        /// 单事务原子执行一批受控语句；任一句失败整批回滚。
        /// 单批上限 <see cref="MaxStatementsPerRequest"/> 句（client 自动分批）。
        /// </summary>
        [HttpPost("exec")]
        [AllowAnonymous]
        [RequestSizeLimit(20000000)]
        public IActionResult Exec([FromBody] DemoSyncExecRequest req)
        {
            if (!IsAuthorized()) return NotFound();

            // A null list becomes empty and is rejected by the next check.
            var statements = req.Statements ?? new List<string>();
            if (statements.Count == 0)
                return Ok(new { success = false, error = "statements 为空" });
            if (statements.Count > MaxStatementsPerRequest)
                return Ok(new { success = false, error = $"单批语句数超限（>{MaxStatementsPerRequest}）" });

            var tenantId = GetDemoTenantId();
            // Exec needs a parseable tenant GUID. The "D" format gives 36 lowercase characters
            // with hyphens, and that is the literal written into rewritten statements.
            if (!Guid.TryParse(tenantId, out var tenantGuid))
                return Ok(new { success = false, error = "demo 库 systeminfo 的 TenantId 不是合法 GUID，无法重写租户" });
            var targetLiteral = tenantGuid.ToString("D");

            // 可选：本批中出现的源租户字面量替换为本实例租户
            string? sourceLiteral = null;
            // The source GUID is optional. It is normalised to the same "D" form, and the
            // replacement below ignores case, so uppercase copies in the statements are matched
            // too.
            if (!string.IsNullOrWhiteSpace(req.SourceTenantId))
            {
                if (!Guid.TryParse(req.SourceTenantId.Trim(), out var sourceGuid))
                    return Ok(new { success = false, error = "sourceTenantId 不是合法 GUID" });
                sourceLiteral = sourceGuid.ToString("D");
            }

            // 逐句校验（先全量校验再执行，保证要么全过校验，要么零影响）
            for (var i = 0; i < statements.Count; i++)
            {
                var reason = ValidateStatement(statements[i]);
                if (reason != null)
                    return Ok(new { success = false, index = i, error = reason, stmt = Truncate(statements[i], 100) });
            }

            var executed = 0;
            long affected = 0;
            // 把主库连接串的字符集升级为 utf8mb4，避免中文按旧 utf8 配置存成乱码
            var connString = UpgradeCharsetToUtf8Mb4(OrmDb.CurrentDbConnection);
            if (string.IsNullOrWhiteSpace(connString))
                return Ok(new { success = false, error = "主库连接串不可用" });

            try
            {
                // A dedicated connection is opened so that the session setting below and the
                // transaction both live on this one connection.
                using var conn = new MySqlConnection(connString);
                conn.Open();

                // 以宽松的 sql_mode='' 执行，兼容历史数据的插入语句
                using (var lenient = conn.CreateCommand())
                {
                    // SET SESSION affects only this connection. It runs before BeginTransaction,
                    // so every statement in the batch runs under the empty sql_mode.
                    lenient.CommandText = "SET SESSION sql_mode = ''";
                    lenient.ExecuteNonQuery();
                }

                using var tran = conn.BeginTransaction();
                using var cmd = conn.CreateCommand();
                cmd.Transaction = tran;
                // Each statement may run for up to 300 seconds.
                cmd.CommandTimeout = 300;

                for (var i = 0; i < statements.Count; i++)
                {
                    var stmt = statements[i];
                    // The replacement changes only the local copy that is executed. Error
                    // responses quote the caller's original text.
                    if (sourceLiteral != null)
                        stmt = stmt.Replace(sourceLiteral, targetLiteral, StringComparison.OrdinalIgnoreCase);

                    try
                    {
                        cmd.CommandText = stmt;
                        // affected sums the row counts reported by each INSERT or DELETE.
                        affected += cmd.ExecuteNonQuery();
                        executed++;
                    }
                    catch (Exception ex)
                    {
                        // After the rollback nothing from the batch remains, so executed is
                        // reported as 0 whatever the loop counter reached, and failedIndex points
                        // at the failing statement.
                        tran.Rollback();
                        return Ok(new
                        {
                            success = false,
                            executed = 0,
                            failedIndex = i,
                            error = Truncate(ex.Message, 300),
                            stmt = Truncate(statements[i], 100)
                        });
                    }
                }

                // The commit is reached only after every statement succeeded. On success, executed
                // equals the number of statements.
                tran.Commit();
            }
            catch (Exception ex)
            {
                // 连接或事务阶段失败，整批未提交
                return Ok(new { success = false, executed = 0, error = Truncate(ex.Message, 300) });
            }

            return Ok(new { success = true, executed, affected });
        }

        /// <summary>
        /// Needs three things: demo mode, a non-blank environment token, and a header equal to the
        /// trimmed token under ordinal, case-sensitive comparison. The header value itself is not
        /// trimmed. A missing header yields "", which never equals a non-blank token.
        /// </summary>
        private bool IsAuthorized()
        {
            if (!DemoModeDetector.IsDemo()) return false;

            var expected = Environment.GetEnvironmentVariable(TokenEnvName);
            if (string.IsNullOrWhiteSpace(expected)) return false;

            var provided = Request.Headers[TokenHeaderName].ToString();
            return string.Equals(provided, expected.Trim(), StringComparison.Ordinal);
        }

        /// <summary>
        /// Reads TenantId from the first row of qwx_sys_systeminfo. A query error or a null result
        /// gives "".
        /// </summary>
        private static string GetDemoTenantId()
        {
            try
            {
                return Convert.ToString(OrmDb.Instance.MasterFsql.Ado.ExecuteScalar(
                    "SELECT TenantId FROM qwx_sys_systeminfo LIMIT 1")) ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 把连接串里的 CharSet=utf8（或 charset=utf8）升级为 utf8mb4。
        /// MySQL 的 "utf8" 实为 utf8mb3，不能存放 4 字节字符。
        /// </summary>
        private static string UpgradeCharsetToUtf8Mb4(string connString)
        {
            // For example, "Server=x;CharSet=utf8;Port=3306" becomes
            // "Server=x;CharSet=utf8mb4;Port=3306". "CharSet=utf8mb4;" is left unchanged, because
            // the pattern needs optional whitespace and then ';' right after utf8.
            if (string.IsNullOrWhiteSpace(connString)) return string.Empty;
            return Regex.Replace(connString, @"CharSet\s*=\s*utf8\s*;", "CharSet=utf8mb4;", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Returns null for an allowed statement, otherwise a message. A DELETE is decided by
        /// DeleteShape alone, since that pattern already covers the whole statement. An INSERT must
        /// pass the head pattern, the blocked-table check, the literal scan and the keyword scan,
        /// in that order.
        /// </summary>
        private static string? ValidateStatement(string stmt)
        {
            if (string.IsNullOrWhiteSpace(stmt)) return "空语句";

            var delMatch = DeleteShape.Match(stmt);
            if (delMatch.Success)
            {
                var table = delMatch.Groups[1].Value;
                return IsBlockedTable(table) ? $"表 {table} 在保护名单内（系统/会员/医保/码上放心等），禁止导入" : null;
            }

            var insMatch = InsertHead.Match(stmt);
            if (!insMatch.Success)
                return "语句必须是整条 DELETE FROM `qwx_表` 或 INSERT INTO `qwx_表` (列) VALUES (...) 形态";

            var table2 = insMatch.Groups[1].Value;
            if (IsBlockedTable(table2))
                return $"表 {table2} 在保护名单内（系统/会员/医保/码上放心等），禁止导入";

            // The scan rejects comments and inner semicolons. Its remainder is what the keyword
            // check sees.
            var scan = ScanOutsideLiterals(stmt);
            if (scan.Error != null) return scan.Error;

            var kw = ForbiddenKeyword.Match(scan.Remainder!);
            if (kw.Success)
                return $"INSERT 语句字面量之外出现禁用关键字 {kw.Value.ToUpperInvariant()}（只允许纯 VALUES 插入）";

            return null;
        }

        private static bool IsBlockedTable(string table)
        {
            // Prefixes and exact names are compared case-insensitively, so QWX_SYS_USER is blocked
            // like qwx_sys_user.
            foreach (var prefix in BlockedPrefixes)
                if (table.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return true;
            foreach (var exact in BlockedExacts)
                if (string.Equals(table, exact, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        /// <summary>
        /// 扫描 SQL，把所有字符串字面量（'...'/"..."）与反引号标识符内容剔除，返回剩余结构部分。
        /// 同时做"拒绝注释 / 拒绝值外分号"的基础拦截。
        /// </summary>
        private static (string? Error, string? Remainder) ScanOutsideLiterals(string sql)
        {
            // Only the initial capacity is capped at 4096. The builder still grows for longer
            // statements.
            var sb = new StringBuilder(Math.Min(sql.Length, 4096));
            // Holds the quote character that opened the current literal, or null when the scan is
            // outside any literal.
            char? quote = null;

            for (var i = 0; i < sql.Length; i++)
            {
                var c = sql[i];

                if (quote.HasValue)
                {
                    // Inside a literal a backslash consumes the next character too, so \' does not
                    // close the literal.
                    if (c == '\\')
                    {
                        i++; // 跳过转义字符（含转义后的引号）
                        continue;
                    }
                    if (c == quote.Value)
                    {
                        // A doubled quote inside a literal, as in 'it''s', stays inside the
                        // literal.
                        if (i + 1 < sql.Length && sql[i + 1] == quote.Value)
                        {
                            i++; // '' 转义
                            continue;
                        }
                        quote = null;
                    }
                    continue;
                }

                // Each literal is replaced by one space, which keeps the tokens on either side
                // apart. For example, (1,'a; from') leaves "(1, )".
                if (c == '\'' || c == '"')
                {
                    quote = c;
                    sb.Append(' ');
                    continue;
                }

                // Skips a backtick identifier up to its closing backtick and treats `` as an
                // escaped backtick. The identifier is replaced by one space.
                if (c == '`')
                {
                    // 跳过反引号标识符内容（`` 为转义的反引号）
                    i++;
                    while (i < sql.Length)
                    {
                        if (sql[i] == '`')
                        {
                            if (i + 1 >= sql.Length || sql[i + 1] != '`') break;
                            i++;
                        }
                        i++;
                    }
                    sb.Append(' ');
                    continue;
                }

                // A semicolon outside literals is accepted only when nothing but whitespace
                // follows it. The remainder then stops just before it.
                if (c == ';')
                {
                    // 仅允许在末尾出现一个分号
                    for (var j = i + 1; j < sql.Length; j++)
                    {
                        if (!char.IsWhiteSpace(sql[j]))
                            return ("语句中部出现分号（疑似多语句拼接）", null);
                    }
                    return (null, sb.ToString());
                }

                // Comment openers count only outside literals, so a value such as '--' or '#1' is
                // allowed.
                if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                    return ("语句包含注释序列 --", null);
                if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                    return ("语句包含注释序列 /*", null);
                if (c == '#')
                    return ("语句包含注释序列 #", null);

                sb.Append(c);
            }

            return (null, sb.ToString());
        }

        /// <summary>
        /// Returns "" for null or empty text, otherwise at most the first max characters.
        /// </summary>
        private static string Truncate(string? s, int max) =>
            string.IsNullOrEmpty(s) ? string.Empty : (s.Length <= max ? s : s.Substring(0, max));

        /// <summary>
        /// Count and Columns share this request body. Tables defaults to an empty list.
        /// </summary>
        public class DemoSyncCountRequest
        {
            public List<string> Tables { get; set; } = new();
        }

        public class DemoSyncExecRequest
        {
            /// <summary>
            /// Empty by default, which means no tenant rewrite is done.
            /// </summary>
            public string SourceTenantId { get; set; } = string.Empty;
            public List<string> Statements { get; set; } = new();
        }
    }
}
