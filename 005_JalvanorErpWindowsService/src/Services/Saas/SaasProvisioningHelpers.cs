/*
 * Computes a build stamp and provisions a merchant database from the master's schema.
 * ProvisionMerchantDb first copies the CREATE statement of each master table except the merchant
 * registry table into the merchant database. It then runs seed initialization inside that
 * database's routing scope, and finally resets four static tenant ids from the system context. If
 * the schema copy fails for any table, it throws after all tables are tried, which skips
 * initialization.
 */
using System;
using System.Data;
using System.IO;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Interfaces;
using Serilog;

namespace Jalvanor.Erp.Windows.Service.Services.Saas;

internal static class SaasProvisioningHelpers
{
    /// <summary>当前进程程序集"戳": 程序集文件 mtime 的 ticks. 每次部署(复制新 .dll)后必然不同,
    /// 用来判断商户库是否需要按最新 schema 懒升级. 读文件 LastWriteTime 而非用程序集版本号/InformationalVersion:
    /// 那些值是编译期 assembly attribute, 会被 MSBuild 增量构建缓存而"卡"在旧值; mtime 每次 build 都变, 最可靠.</summary>
    public static readonly long CurrentAppStamp = ComputeAppStamp();

    private static long ComputeAppStamp()
    {
        try
        {
            // An empty location or a missing file falls through to the hash fallback.
            string asmPath = typeof(SaasProvisioningHelpers).Assembly.Location;
            if (!string.IsNullOrEmpty(asmPath) && File.Exists(asmPath))
                return File.GetLastWriteTimeUtc(asmPath).Ticks;
        }
        catch
        {
            // 取文件时间失败 → 退化为程序集身份哈希(极少发生)
        }

        try
        {
            // String hash codes are randomized per process on .NET Core, so this fallback stamp
            // can differ on every start and make each start look like a new build.
            return (typeof(SaasProvisioningHelpers).Assembly.FullName ?? "qwx").GetHashCode();
        }
        catch
        {
            return 1L;
        }
    }

    /// <summary>复用与"开通商户"同一条克隆流程, 但不入注册表 — 供懒升级使用。
    /// 克隆结果 = 当前母库的完整表结构; 种子/管理员等初始化委托给 AutoUpdateForClonedMerchantDb,
    /// 必须包在 EnterScope(dbName) 里 — 否则写入会落到母库。结束后按 systemContext 还原静态租户常量。</summary>
    public static void ProvisionMerchantDb(string dbName, ISystemContext systemContext, Action<string>? progress, string? tenantId = null)
    {
        // The schema must exist before the initializer writes seed rows, so cloning comes first.
        // If cloning throws, both initialization and the static reset are skipped.
        CloneSchemaFromMaster(dbName, progress);

        progress?.Invoke("轻量初始化(种子/管理员)");
        try
        {
            using (MerchantDbRouter.EnterScope(dbName))
            {
                var updater = new Jalvanor.Erp.Blls.AutoUpdateDbInfoBll();
                updater.AutoUpdateForClonedMerchantDb(tenantId);
            }
        }
        finally
        {
            // In finally so the tenant statics are reset even when initialization throws.
            RestoreDefinitionStatics(systemContext);
        }
    }

    private static void CloneSchemaFromMaster(string dbName, Action<string>? progress)
    {
        var master = OrmDb.Instance.MasterFsql;
        var tableNames = new System.Collections.Generic.List<string>();
        // SHOW TABLES returns the table name in the first column.
        foreach (DataRow r in master.Ado.ExecuteDataTable("SHOW TABLES").Rows)
        {
            var n = r[0]?.ToString();
            if (!string.IsNullOrEmpty(n)) tableNames.Add(n);
        }
        tableNames.Remove("qwx_saas_merchant"); // 平台表留母库

        progress?.Invoke($"克隆表结构 0/{tableNames.Count}");
        int done = 0;
        int failed = 0;
        using (MerchantDbRouter.EnterScope(dbName))
        {
            var slave = OrmDb.Instance.Fsql;
            foreach (var t in tableNames)
            {
                try
                {
                    // Backticks in the name are doubled so the quoted identifier stays intact; the
                    // DDL comes from the second column of the result.
                    var dt = master.Ado.ExecuteDataTable($"SHOW CREATE TABLE `{t.Replace("`", "``")}`");
                    var ddl = dt.Rows.Count > 0 ? dt.Rows[0][1]?.ToString() : null;
                    if (string.IsNullOrEmpty(ddl)) continue;
                    // Rewriting the first CREATE TABLE as IF NOT EXISTS lets the clone rerun on an
                    // existing database: tables already present are left untouched, and only
                    // missing ones are created.
                    var createDdl = ReplaceFirstIgnoreCase(ddl!, "CREATE TABLE", "CREATE TABLE IF NOT EXISTS");
                    slave.Ado.ExecuteNonQuery(createDdl);
                }
                catch (Exception ex)
                {
                    // A single failed table does not stop the loop. The remaining tables are still
                    // tried, and the caller gets an exception once the loop ends.
                    Log.Warning(ex, "[SaaS] 克隆表结构失败(继续): {Table} → {Db}", t, dbName);
                    failed++;
                }

                done++;
                // With 100 tables, this reports 0/100, 40/100 and 80/100, and the final count goes
                // only to the log.
                if (done % 40 == 0) progress?.Invoke($"克隆表结构 {done}/{tableNames.Count}");
            }
        }
        Log.Information("[SaaS] 表结构克隆完成 {Done}/{Total} → {Db}", done, tableNames.Count, dbName);
        if (failed > 0)
            throw new InvalidOperationException($"Schema clone failed for {failed} of {tableNames.Count} tables in {dbName}.");
    }

    private static string ReplaceFirstIgnoreCase(string input, string find, string replacement)
    {
        var idx = input.IndexOf(find, StringComparison.OrdinalIgnoreCase);
        // Case-insensitive and first occurrence only: "create table `t` ..." becomes "CREATE TABLE
        // IF NOT EXISTS `t` ...". Input without the phrase is returned as is.
        return idx >= 0 ? string.Concat(input.AsSpan(0, idx), replacement, input.AsSpan(idx + find.Length)) : input;
    }

    private static void RestoreDefinitionStatics(ISystemContext? systemContext)
    {
        try
        {
            var tenantId = systemContext?.TenantId;
            // Without a tenant id in the context, the statics keep their current values.
            if (string.IsNullOrEmpty(tenantId) || tenantId == Guid.Empty.ToString()) return;
            DbConstDefinitionDatalib.TenantId = tenantId;
            DbConstDefinitionDataParam.TenantId = tenantId;
            ConstDefinitionPermission.TenantId = tenantId;
            ConstDefinitionPrintTemplateAlicas.TenantId = tenantId;
        }
        catch
        {
            // 还原失败不影响业务
        }
    }
}
