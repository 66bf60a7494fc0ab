/*
 * Exposes two methods that a chat model can call: one looks up the ERP database schema and the
 * other runs one aggregate SELECT query. Both return a JSON string and never throw. QueryDatabase
 * validates the SQL with AiSqlGuard, makes sure the read-only channel is ready, logs the request,
 * runs the query with a 200-row cap and shapes the output through SerializeResult.
 * GetDatabaseSchema uses the same readiness check, then returns either a table overview or one
 * table's columns. Every caught failure becomes an ok=false object with an error message, often
 * with a hint for the model's next try.
 */
using System.ComponentModel;
using System.Text.Json;
using System.Text.RegularExpressions;
using Jalvanor.Erp.Models.Common.Interfaces;
using Microsoft.Extensions.Logging;

namespace Jalvanor.Erp.Windows.Service.Services.AI;

/// <summary>
/// 只读数据查询插件（SQL Function Calling，ChatDbGpt 思路）。
/// 让 AI 能自主查数据库做聚合统计（总成本/效期分析/周转天数等），而不仅限后端注入的预设上下文。
/// 安全模型：查询经只读数据库服务执行，本类叠加应用层 SQL 校验（单条 SELECT）。
/// 结果返回为 JSON 字符串（列名+行数据），AI 用它来回答统计类问题。
/// </summary>
public class AiDataQueryPlugin
{
    public AiDataQueryPlugin(
        AiReadonlyDbService readonlyDb,
        ICurrentUser currentUser,
        ILogger<AiDataQueryPlugin> logger)
    {
        ReadonlyDb = readonlyDb;
        CurrentUser = currentUser;
        Logger = logger;
    }

    /// <summary>结果行数上限（防止拉取过多）。</summary>
    public const int MaxRows = 200;

    /// <summary>返回给模型的结果最大字符数（首轮截断优于浪费第二轮重试）。</summary>
    public const int MaxResultChars = 60000;

    private readonly AiReadonlyDbService ReadonlyDb;
    private readonly ICurrentUser CurrentUser;
    private readonly ILogger<AiDataQueryPlugin> Logger;

    /// <summary>
    /// A table name must match this pattern before it is concatenated into the information_schema
    /// query: only ASCII letters, digits and underscores, from 1 to 80 characters. The pattern is
    /// anchored at both ends, so a name containing a space, dot or quote is rejected.
    /// </summary>
    private static readonly Regex SafeTableNameRegex = new("^[A-Za-z0-9_]{1,80}$", RegexOptions.Compiled);

    /// <summary>
    /// 通用列说明（{0} 为当前租户 Id）。
    /// </summary>
    private const string CommonNotes =
        "单据主表通用列: OrderNo 单号 / OrderTime 单据时间 / AuditStatus 审核状态(0=未审核 1=已审核 2=审核拒绝) / TotalAmt 总金额。" +
        "业务表均有 TenantId 租户列, 单店部署通常单租户无需过滤; 若结果疑似异常偏大, 可加 WHERE TenantId='{0}' 过滤。";

    /// <summary>预设精选核心表(用于总览速查)。其余表仍可通过 GetDatabaseSchema(tableName) 按需获取。</summary>
    private static readonly (string name, string desc)[] CoreTables =
    {
        ("qwx_goods_baseinfo", "商品资料主表(每个商品一行)。GoodCode 商品编码 / GoodName 品名 / Spec 规格 / Factory 厂家 / GoodType 商品类型 / SalePrice 零售价 / ChaiLingSalePrice 拆零零售价 / StockQuantity 整包装库存数量 / ChaiLingStockQuantity 拆零库存数量 / State 商品状态"),
        ("qwx_goods_batch", "商品批次表(效期与成本粒度)。GoodCode / BatchNo 批号 / MftDate 生产日期 / UsefulDate 有效期至(过期判断: UsefulDate < CURDATE()) / StockQuantity 批次库存数量 / CostPrice 移动加权成本单价 / IsChaiLing 是否拆零批次 / GoodName / Factory / SupplierName。库存总成本 = SUM(CostPrice*StockQuantity)"),
        ("qwx_trd_salemain", "零售销售单主表"),
        ("qwx_trd_salelist", "零售销售单明细表"),
        ("qwx_trd_purchasemain", "采购订单主表"),
        ("qwx_trd_purchaselist", "采购订单明细表"),
        ("qwx_trd_buyinmain", "采购入库单主表"),
        ("qwx_trd_buyinlist", "采购入库单明细表"),
        ("qwx_base_supplier", "供货商档案"),
        ("qwx_base_memeber", "会员档案(表名拼写即如此)")
    };

    [Description("执行只读 SQL 查询(仅限单条 SELECT)。当用户的问题需要统计/汇总/排名/合计/效期分析等聚合计算时使用，例如「库存总价值」「过期商品数量」「近效期批次」「本月销售额」「销量前十」。支持 SUM/COUNT/AVG/GROUP BY/JOIN/子查询。不了解表结构时必须先调用 GetDatabaseSchema。严禁也无法执行任何修改数据的语句(INSERT/UPDATE/DELETE等会被拒绝，执行账号仅有只读权限)。返回 JSON: columns 列名数组 + rows 数据行数组，最多 200 行。")]
    public async Task<string> QueryDatabase(
        [Description("单条 SELECT 语句。示例: SELECT COUNT(*) AS cnt, SUM(CostPrice*StockQuantity) AS totalCost FROM qwx_goods_batch WHERE StockQuantity > 0")]
        string sql,
        [Description("本次查询目的的一句话说明(用于日志审计)")]
        string purpose)
    {
        try
        {
            // Validation runs before the readiness check, so a malformed or non-SELECT statement
            // is rejected without touching the database. The validated text in validation.Sql, not
            // the raw argument, is what gets logged and executed.
            var validation = AiSqlGuard.Validate(sql);
            if (!validation.IsValid)
            {
                return JsonSerializer.Serialize(new
                {
                    ok = false,
                    error = validation.Error,
                    hint = "本工具仅允许单条只读 SELECT。请修正后重试；修改数据请使用对应的业务操作工具(会生成用户确认卡片)。"
                });
            }

            var (ready, readyError) = ReadonlyDb.TryEnsureReady();
            if (!ready)
            {
                return JsonSerializer.Serialize(new
                {
                    ok = false,
                    error = "数据查询通道不可用: " + readyError,
                    hint = "只读数据库账号开通失败，请联系管理员检查数据库权限。"
                });
            }

            // The user label falls back from UserName to the string form of Id when the name is
            // null or empty.
            Logger.LogInformation("[AI SQL] 执行只读查询 (用户={User}, 目的={Purpose}): {Sql}",
                !string.IsNullOrEmpty(CurrentUser.UserName) ? CurrentUser.UserName : CurrentUser.Id?.ToString(), purpose, validation.Sql);

            // MaxRows is passed to the service as the row limit. If the service cut rows off, it
            // reports that in result.Truncated, and SerializeResult carries the flag into the
            // JSON.
            var data = await ReadonlyDb.ExecuteQueryAsync(validation.Sql, MaxRows);
            return SerializeResult(data);
        }
        catch (Exception ex)
        {
            // Any exception, including one raised by the query itself, is logged and its message
            // goes back to the model with a hint to check names first.
            Logger.LogWarning(ex, "[AI SQL] 查询执行失败");
            return JsonSerializer.Serialize(new
            {
                ok = false,
                error = ex.Message,
                hint = "请检查表名/列名是否正确，可先调用 GetDatabaseSchema 查看表结构。"
            });
        }
    }

    [Description("查看数据库表结构。不传表名: 返回核心业务表速查(含中文语义说明)和全部表清单；传表名: 返回该表所有列的名称/类型/注释。写 SQL 前先调用本工具确认表名和列名。")]
    public async Task<string> GetDatabaseSchema(
        [Description("表名(如 qwx_goods_batch)。传空字符串则返回核心表速查和全部表清单")]
        string tableName)
    {
        try
        {
            var (ready, readyError) = ReadonlyDb.TryEnsureReady();
            if (!ready)
            {
                return JsonSerializer.Serialize(new { ok = false, error = "数据查询通道不可用: " + readyError });
            }

            // An empty or whitespace-only name selects the overview. Any other value is trimmed,
            // checked against the pattern and looked up in information_schema.COLUMNS of the
            // current database, with a limit of 500 columns.
            if (string.IsNullOrWhiteSpace(tableName))
            {
                return await GetOverviewAsync();
            }

            var name = tableName.Trim();
            if (!SafeTableNameRegex.IsMatch(name))
            {
                return JsonSerializer.Serialize(new { ok = false, error = "表名只能包含字母/数字/下划线" });
            }

            var data = await ReadonlyDb.ExecuteQueryAsync(
                "SELECT COLUMN_NAME, COLUMN_TYPE, IS_NULLABLE, COLUMN_KEY, COLUMN_COMMENT " +
                "FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = '" + name + "' " +
                "ORDER BY ORDINAL_POSITION", 500);

            // An unknown table yields no column rows, so an empty result is reported as a missing
            // table.
            if (data.Rows.Count == 0)
            {
                return JsonSerializer.Serialize(new { ok = false, error = $"表 {name} 不存在，可先不传表名查看全部表清单" });
            }

            // Cells are read by position in the SELECT order. nullable is true only when the cell
            // is a string equal to "YES", compared case-insensitively, so a null cell gives false.
            return JsonSerializer.Serialize(new
            {
                ok = true,
                table = name,
                columns = data.Rows.Select(r => new
                {
                    name = r[0],
                    type = r[1],
                    nullable = "YES".Equals(r[2] as string, StringComparison.OrdinalIgnoreCase),
                    key = r[3],
                    comment = r[4]
                }).ToList(),
                notes = string.Format(CommonNotes, CurrentUser.TenantId)
            });
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "[AI SQL] 查询表结构失败");
            return JsonSerializer.Serialize(new { ok = false, error = ex.Message });
        }
    }

    /// <summary>
    /// Lists up to 1000 base tables of the current database, excluding views. Names already in
    /// CoreTables are dropped using a case-insensitive set. Each core table therefore appears once
    /// with its description, and the others appear only as one comma-separated string. For example,
    /// tables qwx_goods_batch and abc_log give otherTables = "abc_log".
    /// </summary>
    private async Task<string> GetOverviewAsync()
    {
        var allTables = await ReadonlyDb.ExecuteQueryAsync(
            "SELECT TABLE_NAME, TABLE_COMMENT FROM information_schema.TABLES " +
            "WHERE TABLE_SCHEMA = DATABASE() AND TABLE_TYPE = 'BASE TABLE' ORDER BY TABLE_NAME", 1000);

        var coreNames = CoreTables.Select(t => t.name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var otherTables = allTables.Rows
            .Select(r => r[0] as string)
            .Where(n => n != null && !coreNames.Contains(n))
            .ToList();

        // The tenant id fills the {0} placeholder in CommonNotes, so the model can copy it into a
        // WHERE TenantId filter.
        return JsonSerializer.Serialize(new
        {
            ok = true,
            coreTables = CoreTables.Select(t => new { name = t.name, desc = t.desc }).ToList(),
            otherTables = string.Join(", ", otherTables),
            notes = string.Format(CommonNotes, CurrentUser.TenantId),
            usage = "传入表名再次调用可查看该表列结构; 之后用 QueryDatabase 执行单条 SELECT。"
        });
    }

    /// <summary>序列化查询结果；超大则条数减半重试直至不超过字符上限（防 Token 爆炸）。</summary>
    private static string SerializeResult(AiSqlQueryResult result)
    {
        var rows = result.Rows;
        var truncated = result.Truncated;

        // Serializes all rows first. While the JSON exceeds MaxResultChars and more than one row
        // remains, it keeps the first half of the rows (integer division, at least one) and
        // retries. For example, 200 rows producing 150,000 characters drop to 100 rows, then to
        // 50; if 50 rows give 45,000 characters, that JSON is returned. A single row is returned
        // even if it alone exceeds the limit.
        while (true)
        {
            var payload = new
            {
                ok = true,
                rowCount = rows.Count,
                truncated,
                elapsedMs = result.ElapsedMs,
                columns = result.Columns,
                rows,
                note = truncated
                    ? $"结果过多已截断，仅返回前 {rows.Count} 行。如需精确统计请改用聚合查询(SUM/COUNT/GROUP BY)。"
                    : null
            };

            var json = JsonSerializer.Serialize(payload);
            if (json.Length <= MaxResultChars || rows.Count <= 1)
            {
                return json;
            }

            // Once any row has been dropped, truncated is forced to true, so the note reports the
            // shortened row count.
            rows = rows.Take(Math.Max(1, rows.Count / 2)).ToList();
            truncated = true;
        }
    }
}
