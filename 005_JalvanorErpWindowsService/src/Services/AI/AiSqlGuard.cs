/*
 * Lets only a single read-only SELECT through before it is executed. Validate checks the length
 * and then calls Scan, which walks the text once and builds two copies. The executable copy has
 * its comments removed but keeps string literals. The check copy keeps only the quote marks of
 * each literal and quoted identifier. The SELECT-prefix test runs on the executable copy, while
 * the '@' and denied-keyword tests run on the check copy, so text inside quotes or comments never
 * causes a rejection. Every outcome comes back as an AiSqlGuardResult, not an exception.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace Jalvanor.Erp.Windows.Service.Services.AI
{
    /// <summary>
    /// AI 执行 SQL 工具的安全护栏。
    /// 基于 Token 扫描剥离注释和字符串字面量后进行校验，
    /// 确保只有单条只读 SELECT 才允许执行，阻断写操作 / 副作用函数 / 注释绕过等攻击。
    /// </summary>
    public static class AiSqlGuard
    {
        /// <summary>
        /// The limit applies to the raw input with its comments, so a short query padded with long
        /// comments is still rejected.
        /// </summary>
        public const int MaxSqlLength = 4000;

        /// <summary>数据变更 / 副作用关键字 —— 出现在注释和字符串外的代码里即拒绝。</summary>
        private static readonly string[] DeniedKeywords =
        {
            "into", "outfile", "dumpfile", "load_file", "sleep", "benchmark",
            "get_lock", "release_lock", "master_pos_wait", "procedure", "handler",
            "lock", "unlock", "insert", "update", "delete", "drop",
            "alter", "create", "truncate", "rename", "grant", "revoke",
            "call", "kill", "shutdown", "set", "use", "do", "prepare",
            "execute", "deallocate", "load", "flush", "reset", "purge",
            "install", "uninstall", "commit", "rollback", "savepoint"
        };

        /// <summary>
        /// The pattern is a whole-word, case-insensitive alternation. Because of \b, `updated_at`
        /// does not match `update`, but a standalone identifier equal to a listed word, such as a
        /// column named `set`, is rejected.
        /// </summary>
        private static readonly Regex DeniedKeywordRegex =
            new(@"\b(" + string.Join("|", DeniedKeywords) + @")\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>必须以 SELECT 开头（允许前导空白）。</summary>
        private static readonly Regex SelectStartRegex =
            new(@"^\s*select\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public static AiSqlGuardResult Validate(string sql)
        {
            if (string.IsNullOrWhiteSpace(sql))
                return AiSqlGuardResult.Fail("SQL 不能为空");

            if (sql.Length > MaxSqlLength)
                return AiSqlGuardResult.Fail($"SQL 过长 (超过 {MaxSqlLength} 字符)，请精简查询");

            // 用 Token 扫描剥离注释 / 字符串字面量 / 反引号标识符，
            // 得到"执行文本"(保留完整 SQL) 与"校验文本"(只剩代码结构, 用于关键字检查)。
            var scan = Scan(sql, out var executableSql, out var checkText);
            // Scan returns a message only for structural problems: an unclosed comment or quote,
            // or content after a statement separator. Null means both out values were filled.
            if (scan != null)
                return AiSqlGuardResult.Fail(scan);

            if (string.IsNullOrWhiteSpace(executableSql))
                return AiSqlGuardResult.Fail("SQL 内容为空 (仅含注释)");

            if (!SelectStartRegex.IsMatch(executableSql))
                return AiSqlGuardResult.Fail("仅允许 SELECT 查询语句 (语句必须以 SELECT 开头)");

            // 禁止用户变量 / 系统变量 (如 @a:=..., @@global.xxx / @@version)
            if (checkText.IndexOf('@') >= 0)
                return AiSqlGuardResult.Fail("不允许使用用户变量/系统变量 (@)，请改写为纯 SELECT");

            // Match reports the leftmost hit, so `SELECT * FROM t INTO OUTFILE 'f'` reports INTO.
            // `SELECT 'drop'` passes because its check text is `SELECT ''`.
            var kwMatch = DeniedKeywordRegex.Match(checkText);
            if (kwMatch.Success)
                return AiSqlGuardResult.Fail(
                    $"包含被禁止的关键字: {kwMatch.Value.ToUpperInvariant()}。" +
                    "本工具仅支持只读 SELECT 查询，不允许修改数据、加锁、导出文件或执行管理命令");

            // The SQL returned is the cleaned text, not the caller's input: each comment becomes
            // one space, the terminating semicolon is dropped and outer whitespace is trimmed.
            return AiSqlGuardResult.Ok(executableSql);
        }

        /// <summary>
        /// 词法扫描：剥离注释 / 字符串 / 反引号标识符，同时检测多语句分号与未闭合结构。
        /// executableSql 保留原始 SQL（供执行），checkText 字符串/注释内容被剔除（供校验）。
        /// 返回非 null 表示扫描出错，值为错误信息。
        /// </summary>
        private static string? Scan(string sql, out string executableSql, out string checkText)
        {
            var exec = new StringBuilder(sql.Length);
            var check = new StringBuilder(sql.Length);
            executableSql = "";
            checkText = "";

            // Once this is set, only whitespace and comments may follow; any further code, literal
            // or semicolon ends the scan with an error.
            bool semicolonSeen = false;
            int i = 0;

            while (i < sql.Length)
            {
                char c = sql[i];

                // ---- 行注释: -- ... 或 MySQL # ...
                if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-' &&
                    (i + 2 >= sql.Length || char.IsWhiteSpace(sql[i + 2])))
                {
                    // `--` counts as a comment only when whitespace or the end of input follows
                    // it, so `a--1` stays code. The newline is not consumed here and is copied as
                    // ordinary code on the next pass.
                    while (i < sql.Length && sql[i] != '\n')
                    {
                        i++;
                    }
                    exec.Append(' ');
                    check.Append(' ');
                    continue;
                }
                if (c == '#')
                {
                    while (i < sql.Length && sql[i] != '\n')
                    {
                        i++;
                    }
                    exec.Append(' ');
                    check.Append(' ');
                    continue;
                }

                // ---- 块注释: /* ... */ (含 MySQL /*! ... */ 版本注释)
                if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    if (end < 0)
                        return "块注释未闭合";
                    i = end + 2;
                    exec.Append(' ');
                    check.Append(' ');
                    continue;
                }

                // ---- 字符串字面量 / 反引号标识符
                if (c == '\'' || c == '"' || c == '`')
                {
                    // Literals after a semicolon must be rejected here, because the ordinary-code
                    // check below never sees quote characters.
                    if (semicolonSeen)
                        return "只允许单条 SQL 语句 (检测到分号后仍有内容)";

                    char quote = c;
                    exec.Append(c);
                    // Double-quoted literals become single quotes in the check text, and backticks
                    // stay as they are.
                    check.Append(quote == '`' ? '`' : '\'');
                    i++;
                    bool closed = false;
                    while (i < sql.Length)
                    {
                        char cc = sql[i];
                        // 反斜杠转义 — 值内反斜杠, 跳过下一个字符
                        if (cc == '\\' && quote != '`' && i + 1 < sql.Length)
                        {
                            // The backslash and the character after it are copied together, so
                            // `\'` cannot end the literal. Inside backticks a backslash escapes
                            // nothing.
                            exec.Append(cc).Append(sql[i + 1]);
                            i += 2;
                            continue;
                        }
                        // A doubled quote is part of the content: `'a''b'` is one literal whose
                        // value is a'b.
                        if (cc == quote)
                        {
                            // 引号双写转义 (如 'a''b' 或 `a``b`) — 值内引号, 继续
                            if (i + 1 < sql.Length && sql[i + 1] == quote)
                            {
                                exec.Append(cc).Append(cc);
                                i += 2;
                                continue;
                            }
                            // 真正结尾
                            exec.Append(cc);
                            check.Append(quote == '`' ? '`' : '\'');
                            i++;
                            closed = true;
                            break;
                        }
                        exec.Append(cc);
                        i++;
                    }
                    if (!closed)
                        return "字符串或反引号标识符未闭合";
                    continue;
                }

                // ---- 分号 (多语句分隔符)
                if (c == ';')
                {
                    // The semicolon is never copied to either builder, so `SELECT 1;` runs as
                    // `SELECT 1`. A second semicolon is rejected even when only whitespace comes
                    // between.
                    if (semicolonSeen)
                        return "只允许单条 SQL 语句 (检测到多个分号)";
                    semicolonSeen = true;
                    i++;
                    continue;
                }

                // ---- 普通代码字符
                if (semicolonSeen && !char.IsWhiteSpace(c))
                    return "只允许单条 SQL 语句 (分号后不允许再有内容)";

                exec.Append(c);
                check.Append(c);
                i++;
            }

            executableSql = exec.ToString().Trim();
            checkText = check.ToString();
            return null;
        }
    }

    /// <summary>
    /// Values are set only through the factories. Ok fills Sql and leaves Error empty; Fail fills
    /// Error and leaves Sql empty.
    /// </summary>
    public class AiSqlGuardResult
    {
        public bool IsValid { get; private set; }
        public string Sql { get; private set; } = "";
        public string Error { get; private set; } = "";

        public static AiSqlGuardResult Ok(string sql)
            => new() { IsValid = true, Sql = sql };

        public static AiSqlGuardResult Fail(string error)
            => new() { IsValid = false, Error = error };
    }
}
