/*
 * Manages saved external database connections: listing, editing, saving, deleting, connectivity
 * tests, table listing and ad-hoc queries. Connection strings are built from structured fields by
 * DataSourceConnectionBuilder and encrypted by DataPortCryptoService before storage. They are
 * decrypted through SafeDecrypt whenever a saved source is used. ResolveConnectionAsync chooses
 * between a saved source by Id, a connection assembled from caller-supplied fields, and a plain
 * connection string as the last fallback; TestConnectionAsync and ListTablesAsync go through it,
 * while RunQueryAsync resolves on its own. Reader does the actual database access, and test
 * results and use counts for saved sources are written back through Dal.
 */
using Jalvanor.Erp.Dals.DataPort;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Common.DataPort;

namespace Jalvanor.Erp.Windows.Service.Services.DataPort;

/// <summary>
/// 长期数据源管理服务（增/删/改/测连通/执行只读查询）
/// </summary>
public class DataSourceManagerService
{
    private readonly DataImportDataSourceDal Dal;
    private readonly DataPortCryptoService Crypto;
    private readonly DataSourceDbReader Reader;

    public DataSourceManagerService(
        DataImportDataSourceDal dal,
        DataPortCryptoService crypto,
        DataSourceDbReader reader)
    {
        Dal = dal;
        Crypto = crypto;
        Reader = reader;
    }

    /// <summary>关键字过滤列表</summary>
    public async Task<List<DataImportDataSourceDto>> GetListAsync(string? keyword = null)
    {
        return await Dal.GetListAsync(keyword);
    }

    /// <summary>
    /// 读取一条数据源以供前端表单编辑：
    /// 解密连接字符串反向拆分为字段，避免暴露原始连接串密文给前端
    /// </summary>
    public async Task<DataImportDataSourceDto?> GetForEditAsync(Guid id)
    {
        var e = await Dal.GetEntityByIdAsync(id);
        if (e == null) return null;

        // A decryption failure throws an InvalidOperationException from SafeDecrypt and fails the
        // whole call; only a parse failure below is tolerated.
        var plain = SafeDecrypt(e.ConnectionStringEncrypted);
        DataSourceConnectionFields fields;
        try
        {
            fields = DataSourceConnectionBuilder.Parse(e.DbType, plain);
        }
        catch
        {
            // 旧数据或格式异常时退化为空字段对象，前端会按字段为空校验
            fields = new DataSourceConnectionFields();
        }

        // The DTO carries both the parsed fields and the decrypted connection string, so the form
        // can be filled either way.
        return new DataImportDataSourceDto
        {
            Id = e.Id,
            DataSourceName = e.DataSourceName,
            DbType = e.DbType,
            Fields = fields,
            ConnectionStringPlain = plain,
            DefaultSql = e.DefaultSql,
            TestStatus = e.TestStatus,
            LastTestTime = e.LastTestTime,
            LastTestMessage = e.LastTestMessage,
            UseCount = e.UseCount,
            LastUsedTime = e.LastUsedTime,
            Remark = e.Remark,
            CreationTime = e.CreationTime,
            CreatorName = e.CreatorName ?? string.Empty,
        };
    }

    /// <summary>
    /// 保存数据源（含密码）：若 Id 为空则新增；新保存后会清空测试状态，强制用户重新测连通
    /// </summary>
    /// <param name="input">保存参数</param>
    public async Task<Guid> SaveAsync(SaveDataSourceParam input)
    {
        // Checks run in order name, type, fields, so the first problem found is the one reported.
        if (input == null) throw new ArgumentNullException(nameof(input));
        if (string.IsNullOrWhiteSpace(input.DataSourceName))
            throw new ArgumentException("数据源名称不能为空");
        if (!DataSourceDbType.IsSupported(input.DbType))
            throw new ArgumentException("不支持的数据库类型: " + input.DbType);
        if (input.Fields == null)
            throw new ArgumentException("连接字段不能为空");

        string connStr;
        try
        {
            // Builder failures are rewrapped with the original exception kept as inner, giving
            // callers one exception type for bad connection input.
            connStr = DataSourceConnectionBuilder.Build(input.DbType, input.Fields);
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException("连接信息有误：" + ex.Message, ex);
        }

        // A Guid.Empty Id means insert; any other Id must already exist or the save throws.
        var isNew = input.Id == Guid.Empty;
        DataImportDataSourceEntity entity;
        if (isNew)
        {
            entity = new DataImportDataSourceEntity();
        }
        else
        {
            var existed = await Dal.GetEntityByIdAsync(input.Id);
            if (existed == null)
                throw new InvalidOperationException($"数据源不存在或无权访问 (Id={input.Id})");
            entity = existed;
        }

        // New entities are handed to UpsertAsync with Guid.Empty, and the Guid this method returns
        // is whatever UpsertAsync yields.
        entity.Id = isNew ? Guid.Empty : input.Id;
        // The earlier IsNullOrWhiteSpace check guarantees the trimmed name is not empty.
        entity.DataSourceName = input.DataSourceName.Trim();
        entity.DbType = input.DbType;
        // The stored cipher is always replaced by one built from the submitted fields, so an edit
        // must resend the complete connection fields.
        entity.ConnectionStringEncrypted = Crypto.Encrypt(connStr);
        entity.DefaultSql = input.DefaultSql ?? string.Empty;
        entity.Remark = input.Remark ?? string.Empty;

        return await Dal.UpsertAsync(entity, isNew);
    }

    /// <summary>删除数据源</summary>
    public Task<int> DeleteAsync(Guid id) => Dal.DeleteAsync(id);

    /// <summary>
    /// 测试连通：优先按数据源 Id 取已保存的连接（用户无需重复输入密码）；
    /// 未保存时使用入参中的 (DbType, Fields) 重新拼装再测。
    /// </summary>
    public async Task<TestDataSourceResult> TestConnectionAsync(TestDataSourceParam input, CancellationToken ct = default)
    {
        // A non-null earlyError means the lookup or build failed; it is returned as the test
        // result without calling Reader.
        var (dbType, connStr, earlyError) = await ResolveConnectionAsync(input.Id, input.DbType, input.Fields, input.ConnectionStringPlain);
        if (earlyError != null) return earlyError;

        var result = await Reader.TestConnectionAsync(dbType, connStr, ct);
        // Status is recorded only for saved sources; a success stores text such as "OK (35ms) "
        // followed by the server version.
        if (input.Id is { } id && id != Guid.Empty)
        {
            await Dal.UpdateTestStatusAsync(id, result.Ok ? "Success" : "Failed",
                result.Ok ? $"OK ({result.ElapsedMs}ms) {result.ServerVersion}" : result.Message);
        }
        return result;
    }

    /// <summary>读取指定数据源下的表名列表（用于列表选择页）</summary>
    /// <param name="id">数据源 Id；Id 为空且 dbType/fields 已传时改走临时拼装连接（用于"未保存直接列表"场景）</param>
    public async Task<List<DataSourceTableInfo>> ListTablesAsync(Guid? id, string dbType = "", DataSourceConnectionFields? fields = null, CancellationToken ct = default)
    {
        // An empty fallback string is passed, so without an Id and with missing or unsupported
        // fields the reader receives an empty connection string.
        var (resolvedDbType, connStr, earlyError) = await ResolveConnectionAsync(id, dbType, fields, string.Empty);
        // The tuple's error object is turned into an exception because this method returns a list,
        // not a result type.
        if (earlyError != null) throw new InvalidOperationException(earlyError.Message);

        return await Reader.ListTablesAsync(resolvedDbType, connStr, ct);
    }

    /// <summary>
    /// 在指定数据源上执行 SELECT 查询并返回结果集（用于前端 SQL 调试页）
    /// </summary>
    /// <param name="input">查询参数</param>
    /// <param name="ct">取消令牌（避免长跑查询）</param>
    public async Task<RunDataSourceQueryResult> RunQueryAsync(RunDataSourceQueryParam input, CancellationToken ct = default)
    {
        string resolvedDbType;
        string connStr;
        // Unlike ResolveConnectionAsync, there is no fields path here; without an Id, the caller's
        // DbType and plain connection string are used as given.
        if (input.Id is { } id && id != Guid.Empty)
        {
            var e = await Dal.GetEntityByIdAsync(id);
            if (e == null)
                throw new InvalidOperationException($"数据源不存在或无权访问 (Id={id})");
            resolvedDbType = e.DbType;
            connStr = SafeDecrypt(e.ConnectionStringEncrypted);
        }
        else
        {
            // 仅 id 空时允许直接传 dbType + 明文连接串（仅供"未保存测试"场景，平时不应使用）
            resolvedDbType = input.DbType;
            connStr = input.ConnectionStringPlain;
        }

        // If the reader throws, the exception propagates and the use-count update below is
        // skipped.
        var result = await Reader.RunQueryAsync(resolvedDbType, connStr, input.Sql, input.MaxRows, ct);

        // 已保存数据源：执行成功后累加使用次数
        if (input.Id is { } okId && okId != Guid.Empty)
        {
            // The use count is bumped only after the query returned without throwing, and any
            // failure of the bump is swallowed.
            try { await Dal.BumpUseCountAsync(okId); } catch { /* 统计更新失败不影响主流程 */ }
        }
        return result;
    }

    /// <summary>
    /// 在指定数据源上"取全部数据"（生成 SELECT * FROM &lt;表&gt; 并执行）。
    /// 用于前端"列表选择页"在用户确认表名后，立刻展示全量数据，效果同 SQL 调试
    /// </summary>
    public Task<RunDataSourceQueryResult> RunSelectAllAsync(Guid dataSourceId, string tableName, int maxRows = 500000, CancellationToken ct = default)
    {
        return RunSelectAllInnerAsync(dataSourceId, tableName, maxRows, ct);
    }

    // 内部实现抽出来便于在 SELECT * 查询后再追加 ColumnComments 元数据
    private async Task<RunDataSourceQueryResult> RunSelectAllInnerAsync(Guid dataSourceId, string tableName, int maxRows, CancellationToken ct)
    {
        var e = await Dal.GetEntityByIdAsync(dataSourceId);
        if (e == null)
            throw new InvalidOperationException($"数据源不存在或无权访问 (Id={dataSourceId})");

        // The statement is built from the stored DbType and the given table name, then run through
        // RunQueryAsync so the saved source's use count is bumped as well.
        var sql = DataSourceDbReader.BuildSelectAllSql(e.DbType, tableName);
        var dto = new RunDataSourceQueryParam
        {
            Id = dataSourceId,
            Sql = sql,
            MaxRows = maxRows,
        };
        // RunQueryAsync loads and decrypts the same entity again by Id, so a decryption failure
        // surfaces there before the column comment step.
        var result = await RunQueryAsync(dto, ct);

        // 拉取列注释并挂到结果集上：失败时不影响主流程，避免拿不到注释就把整张表预览搞崩
        var plain = SafeDecrypt(e.ConnectionStringEncrypted);
        // When the decrypted string is empty, ColumnComments is left as RunQueryAsync produced it.
        if (!string.IsNullOrEmpty(plain))
        {
            try
            {
                result.ColumnComments = await Reader.ListColumnCommentsAsync(e.DbType, plain, tableName, ct);
            }
            catch
            {
                // On failure an empty case-insensitive map replaces the comments, so the preview
                // still returns its rows.
                result.ColumnComments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }
        }
        return result;
    }

    /// <summary>
    /// 统一连接解析：优先按数据源 Id 取已保存的连接；未保存时使用入参中的 (DbType, Fields) 重新拼装
    /// 返回 (解析后的 dbType, 解析后的 connStr, 失败时的早退响应)
    /// </summary>
    private async Task<(string dbType, string connStr, TestDataSourceResult? earlyError)> ResolveConnectionAsync(
        Guid? id, string dbType, DataSourceConnectionFields? fields, string? connStrPlain)
    {
        // A non-empty Id takes priority, and any fields or plain string passed alongside it are
        // ignored.
        if (id is { } existId && existId != Guid.Empty)
        {
            var e = await Dal.GetEntityByIdAsync(existId);
            if (e == null)
                return (string.Empty, string.Empty, new TestDataSourceResult { Ok = false, Message = $"数据源不存在或无权访问 (Id={existId})" });
            return (e.DbType, SafeDecrypt(e.ConnectionStringEncrypted), null);
        }

        // An unsupported DbType skips building even when fields are present, falling through to
        // the plain string.
        if (fields != null && DataSourceDbType.IsSupported(dbType))
        {
            try
            {
                var cStr = DataSourceConnectionBuilder.Build(dbType, fields);
                return (dbType, cStr, null);
            }
            catch (Exception ex)
            {
                // Build errors become a failed result, not an exception, with the same message
                // prefix SaveAsync uses.
                return (string.Empty, string.Empty, new TestDataSourceResult { Ok = false, Message = "连接信息有误：" + ex.Message });
            }
        }

        // 无可拼装的连接字段时，回退为入参中的明文连接串
        return (dbType, connStrPlain!, null);
    }

    /// <summary>
    /// Rewraps any decryption exception as InvalidOperationException, keeping the original as
    /// inner, so all callers see one exception type for bad or undecryptable ciphers.
    /// </summary>
    private string SafeDecrypt(string cipher)
    {
        try { return Crypto.Decrypt(cipher); }
        catch (Exception ex)
        {
            // 密钥被改或损坏时给出明确提示而非原始异常
            throw new InvalidOperationException("连接串解密失败（密钥可能已变更或密文损坏）: " + ex.Message, ex);
        }
    }
}
