/*
 * Builds and holds the FreeSql instances for a MySQL master database and for per-merchant
 * databases, and attaches the same hooks to each instance it configures. InitDbConnection must run
 * first because it stores the connection string and master settings. The lazily created singleton
 * and BuildMerchantFsql both reuse those stored values. Fsql returns the merchant instance
 * resolved by MerchantDbRouter when one is bound, and the master instance otherwise. The hooks
 * block writes to business tables while the license is read-only, print each SQL statement, map
 * bool to tinyint(1), fill audit and tenant columns from the current audit context, and filter
 * ITenant rows by tenant.
 */
using FreeSql;
using FreeSql.Aop;
using Jalvanor.Erp.Dals.Audit;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq.Expressions;

namespace Jalvanor.Erp.Dals
{
    public class OrmDb
    {

        private static OrmDb instance = null;
        private static readonly object obj = new object();
        /// <summary>
        /// Every access path reads this one static field. InitDbConnection sets it, the singleton
        /// constructor then replaces it with a hooked instance, and MasterFsql returns it directly.
        /// </summary>
        private static IFreeSql fsql;
        /// <summary>
        /// BuildMerchantFsql reads this for host, port and credentials. It stays null until
        /// InitDbConnection receives a non-null setting.
        /// </summary>
        private static DbConnectionSettingDto MasterSetting;
        public IFreeSql Fsql
        {
            get
            {
                // 多商户模式：如果存在"当前商户"（登录态或显式 Use），返回该商户的 IFreeSql
                if (MerchantDbRouter.Enabled)
                {
                    // A null result, meaning no merchant is bound to the current context, falls
                    // through to the master instance below.
                    IFreeSql bound = MerchantDbRouter.ResolveCurrentOrNull();
                    if (bound != null) return bound;
                }
                // 否则返回主 fsql（用于登录查库、无登录上下文的后台任务、Instance 实例级别仍然用 fsql 字段本身）
                return fsql;
            }
        }

        /// <summary>
        /// 始终返回构造期绑定的主库 IFreeSql（lingonerp 库），
        /// 不受 <see cref="MerchantDbRouter"/> 影响。
        /// 用于登录校验、商户解析等"在登录建立前就要查用户/主菜单"的场景，
        /// 避免误走商户分库路由。
        /// </summary>
        public IFreeSql MasterFsql => fsql;
        /// <summary>
        /// 当前创建实例的连接
        /// </summary>
        private static string DbConnection { get; set; } = "";

        public static string CurrentDbConnection => DbConnection;

        /// <summary>
        /// BuildConnectionString uses this as the fallback when the setting's password is null or
        /// empty.
        /// </summary>
        public static string Password => "CHANGE_ME_DB_PASSWORD";

        /// <summary>
        /// Uses the setting's account, password and SslMode; each blank field falls back to root,
        /// the built-in password and SslMode=Disabled.
        /// </summary>
        private static string BuildConnectionString(DbConnectionSettingDto setting)
        {
            // User and SslMode fall back when blank or whitespace, but the password falls back
            // only when null or empty, so a whitespace password is passed through unchanged.
            string user = string.IsNullOrWhiteSpace(setting.User) ? "root" : setting.User;
            string password = string.IsNullOrEmpty(setting.Password) ? Password : setting.Password;
            string SslMode = string.IsNullOrWhiteSpace(setting.SslMode) ? "Disabled" : setting.SslMode;

            // For example, Host "db1", Port "3306", DataBase "erp" and a blank user produce "Data
            // Source=db1;port=3306;Initial Catalog=erp;User Id=root;..." followed by the password
            // and the fixed options.
            return "Data Source=" + setting.Host + ";port=" + setting.Port + ";Initial Catalog=" + setting.DataBase +
                   ";User Id=" + user + ";Password=" + password + ";CharSet=utf8;SslMode=" +
                   SslMode + ";Allow User Variables=True;";
        }

        /// <summary>
        /// Mirrors the user fallback in BuildConnectionString, so the logged target names the
        /// account that is actually used.
        /// </summary>
        private static string GetConnectionUser(DbConnectionSettingDto setting)
        {
            if (!string.IsNullOrWhiteSpace(setting.User))
            {
                return setting.User;
            }

            return "root";
        }
        /// <summary>
        /// This is static so the static audit hooks can reach the request's services. When it is
        /// null, GetCurrentAuditContext goes straight to RootServices.
        /// </summary>
        public static IHttpContextAccessor HttpContextAccessor { get; set; }

        /// <summary>
        /// 根 ServiceProvider，用于在没有 HttpContext 的环境（如登录流程）中创建 scope 解析 ICurrentUser
        /// </summary>
        public static IServiceProvider RootServices { get; set; }

        /// <summary>
        /// Probes a setting without changing the stored master state. It returns false for a null
        /// setting or for any failure, and logs both cases to Serilog and the console.
        /// </summary>
        public static bool TestDbConnection(DbConnectionSettingDto setting)
        {
            if (setting == null)
            {
                Serilog.Log.Error("[TestDbConnection] DbConnectionSetting 为 null，无法连接数据库");
                Console.WriteLine("[TestDbConnection] DbConnectionSetting 为 null，无法连接数据库");
                return false;
            }

            string host = setting.Host;
            string port = setting.Port;
            string database = setting.DataBase;
            string connStr = BuildConnectionString(setting);
            // The logged target lists host, port, database and user, but not the password.
            string target = "Host=" + host + ", Port=" + port + ", DataBase=" + database + ", User=" + GetConnectionUser(setting);

            Serilog.Log.Information("[TestDbConnection] 尝试连接数据库: {Target}", target);
            Console.WriteLine("[TestDbConnection] 尝试连接数据库: " + target);
            try
            {
                /* 测试连接使用一次性的临时 FreeSql，不创建 OrmDb 单例，也不挂审计 AOP */
                FreeSqlBuilder b = new FreeSqlBuilder();
                FreeSqlBuilder built = b.UseConnectionString(FreeSql.DataType.MySql, connStr, null);

                IFreeSql freeSql = built.UseAutoSyncStructure(false).UseNoneCommandParameter(true).Build();
                // The trivial query forces a real connection, so a bad host or bad credentials
                // surface here as an exception.
                freeSql.Ado.ExecuteScalar("select 1");
                Serilog.Log.Information("[TestDbConnection] 连接成功: {Target}", target);
                return true;
            }
            catch (Exception exc)
            {
                // Appends the inner exception's message so that a wrapped cause is shown alongside
                // the outer message.
                string msg = exc.InnerException != null ? exc.Message + " | Inner: " + exc.InnerException.Message : exc.Message;
                Serilog.Log.Error(exc, "[TestDbConnection] 连接失败 ({Target}): {Detail}", target, msg);
                Console.WriteLine("[TestDbConnection] 连接失败 (" + target + "): " + msg);
                return false;
            }
        }
        /// <summary>
        /// 初始化设置Fsql
        /// </summary>
        /// <param name="setting">可为 null：无配置文件时由调用方 throw，此处勿用 ?.</param>
        public static bool InitDbConnection(DbConnectionSettingDto setting)
        {
            try
            {
                if (setting == null)
                {
                    return false;
                }
                // DbConnection and MasterSetting are assigned before the connection is made, so
                // they keep the new values even when the probe below fails and false is returned.
                DbConnection = BuildConnectionString(setting);
                MasterSetting = setting;

                FreeSqlBuilder b = new FreeSqlBuilder();
                FreeSqlBuilder built = b.UseConnectionString(FreeSql.DataType.MySql, DbConnection, null);

                // This instance has no hooks. The first access to Instance replaces it with one
                // built by BuildConfiguredFsql from the same DbConnection.
                fsql = built.UseAutoSyncStructure(false).UseNoneCommandParameter(true).Build();
                // 校验数据库连接
                fsql.Ado.ExecuteScalar("select 1");

                return (true);
            }
            catch (Exception exc)
            {
                string msg = exc.InnerException != null ? exc.Message + " | Inner: " + exc.InnerException.Message : exc.Message;
                Serilog.Log.Error(exc, "[InitDbConnection] 连接失败: {Detail}", msg);
                Console.WriteLine("[InitDbConnection] 连接失败: " + msg);
                return (false);
            }
        }

        /// <summary>
        /// Runs once under the Instance lock and depends on InitDbConnection having set
        /// DbConnection. The master instance is built with automatic structure sync turned on.
        /// </summary>
        private OrmDb()
        {
            fsql = BuildConfiguredFsql(DbConnection, autoSyncStructure: true);
        }

        /// <summary>
        /// 用与主库一致的 AOP / GlobalFilter 配置，针对指定连接串构造一个新的 IFreeSql。
        /// 除主库构造外，仅在 <see cref="MerchantDbRouter"/> 内部按需调用，
        /// **严禁在登录期、启动期或未知商户上下文时调用**。
        /// </summary>
        /// <param name="connectionString">完整连接串（已根据商户库名拼接）</param>
        /// <param name="autoSyncStructure">是否允许 FreeSql 自动同步建表/建列。
        /// - <c>true</c>：用于主库构造期（保持原有自动建表行为）
        /// - <c>false</c>：用于商户库缓存构建（建库/建表由 flyway / DbSchemaInitializer 处理，避免误改结构）</param>
        private static IFreeSql BuildConfiguredFsql(string connectionString, bool autoSyncStructure)
        {
            FreeSqlBuilder b = new FreeSqlBuilder();
            FreeSqlBuilder built = b.UseConnectionString(FreeSql.DataType.MySql, connectionString, null);
            IFreeSql inst = built.UseAutoSyncStructure(autoSyncStructure).Build();

            // ---- AOP / GlobalFilter 与原构造完全一致 ----
            inst.Aop.CurdBefore -= Aop_CurdBefore;
            // Removing each handler before adding it keeps at most one subscription per handler.
            inst.Aop.CurdBefore += Aop_CurdBefore;
            inst.Aop.AuditValue -= Aop_AuditValue;
            inst.Aop.AuditValue += Aop_AuditValue;
            inst.Aop.ConfigEntityProperty -= Aop_ConfigEntityProperty;
            inst.Aop.ConfigEntityProperty += Aop_ConfigEntityProperty;
            // The lambda calls GetCurrentTenantIdOrEmpty instead of capturing a value, so the
            // filter follows the current context. With no tenant, every row passes; with tenant T,
            // only rows whose TenantId equals T pass.
            inst.GlobalFilter.Apply<ITenant>(
                "Tenant",
                x => GetCurrentTenantIdOrEmpty() == "" || x.TenantId == GetCurrentTenantIdOrEmpty());
            return inst;
        }

        /// <summary>
        /// 取主库 <see cref="MasterSetting"/> 的 host/port/user/password/sslmode 拼一份连接指向指定商户库。
        /// </summary>
        internal static IFreeSql BuildMerchantFsql(string dbName)
        {
            // The name is checked before it is spliced into the connection string, and an invalid
            // name throws ArgumentException.
            if (!MerchantDbRouter.IsValidDbName(dbName))
            {
                throw new ArgumentException($"非法商户库名: {dbName}");
            }
            DbConnectionSettingDto setting = MasterSetting
                ?? throw new InvalidOperationException("OrmDb 尚未初始化（MasterSetting 为空），无法构建商户库实例");
            // 用主库 host / port / 凭据，把 DataBase 替换为目标商户库
            DbConnectionSettingDto clone = new DbConnectionSettingDto
            {
                Host = setting.Host,
                Port = setting.Port,
                DataBase = dbName,
                User = setting.User,
                Password = setting.Password,
                SslMode = setting.SslMode
            };
            // 商户库**不**自动建表/建列，结构由 flyway 或 DbSchemaInitializer 维护
            return BuildConfiguredFsql(BuildConnectionString(clone), autoSyncStructure: false);
        }

        private void Aop_CommandAfter(object sender, CommandAfterEventArgs e)
        {
        }


        /// <summary>
        /// Lazily creates the singleton under a lock that is taken on every read, so concurrent
        /// first calls build it only once.
        /// </summary>
        public static OrmDb Instance
        {
            get
            {
                lock (obj)
                {
                    if (instance == null)
                    {
                        instance = new OrmDb();
                    }
                    return instance;
                }

            }
        }

        /// <summary>
        /// 当前试点阶段只对「账本 / 翻单」直接受影响的业务表开 owner 写保护。
        /// 后续扩展：把目标表往这里追加一个前缀即可（小写形式）。
        /// 配置项、商户自身、license 代码自身不在此列。
        /// </summary>
        private static readonly string[] ReadOnlyBlockedTablePrefixes = new string[]
        {
            "qwx_trd_",            // 业务账本本体
            "qwx_goods_",          // 货号明细（虽然未在试点范围，预防性拦截）
            "qwx_good_",
            "qwx_inv_",
            "qwx_wh_",
            "qwx_gsp_",
            "qwx_member_",
            "qwx_base_member",
            "qwx_base_memeber",
            "qwx_base_promotion",
            "qwx_base_supplier",
            "qwx_supplier_",
            "qwx_purchase_",
            "qwx_tcm_",
            "qwx_top_",
            "qwx_trace_",
            "qwx_yb_",
            "qwx_ybgood_",
            "qwx_account_changeshift",
            "qwx_mobile_",
        };

        /// <summary>
        /// 判断指定表名是否属于写保护范围。
        /// 表名为空时视为非业务表（sys 表 / 临时表），不拦截。
        /// </summary>
        private static bool IsBusinessWriteBlocked(string dbTableName)
        {
            if (string.IsNullOrEmpty(dbTableName)) return false;
            // Lowercasing plus an ordinal prefix match makes the check case-insensitive:
            // "QWX_TRD_Order" becomes "qwx_trd_order" and matches "qwx_trd_". Entries without a
            // trailing underscore, such as "qwx_base_member", also match longer names that start
            // with them.
            var t = dbTableName.ToLowerInvariant();
            foreach (var prefix in ReadOnlyBlockedTablePrefixes)
            {
                if (t.StartsWith(prefix, StringComparison.Ordinal)) return true;
            }
            return false;
        }

        /// <summary>
        /// Runs before each CRUD command on hooked instances. A thrown LicenseReadOnlyException
        /// stops the command; otherwise the SQL is printed to the console with a local timestamp.
        /// </summary>
        private static void Aop_CurdBefore(object sender, CurdBeforeEventArgs e)
        {
            // ─────────  Owner 写保护  ─────────
            // License 已判定 ReadOnly 时：仅拦截「业务表」写入，配置表 / 商户自身继续放行。
            // Query 一律放行（账号仍需登录看历史 / 编辑配置）。
            if (LicenseEnforcementState.IsReadOnly && e.CurdType != CurdType.Select)
            {
                // A command without table metadata yields a null name, and a null name is not
                // blocked.
                if (IsBusinessWriteBlocked(e.Table?.DbName))
                {
                    var reason = LicenseEnforcementState.ReadOnlyReason;
                    // The stored reason becomes the exception message only when it is non-empty.
                    throw string.IsNullOrEmpty(reason)
                        ? new LicenseReadOnlyException()
                        : new LicenseReadOnlyException(reason);
                }
            }

            Console.WriteLine("----------------------------------------------------------------------------------------------------------------------------------------------");
            Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            Console.WriteLine(e.Sql);
            Console.WriteLine("----------------------------------------------------------------------------------------------------------------------------------------------");
        }

        /// <summary>
        /// When FreeSql configures entity properties, bool and bool? properties are mapped to
        /// tinyint(1) columns.
        /// </summary>
        private static void Aop_ConfigEntityProperty(object sender, ConfigEntityPropertyEventArgs e)
        {
            if (e.Property.PropertyType == typeof(bool) || e.Property.PropertyType == typeof(bool?))
            {
                e.ModifyResult.DbType = "tinyint(1)";
            }
        }
        /// <summary>
        /// 获取当前租户ID（无则返回空字符串）。RefreshContext 阶段 HttpContext 可能为 null
        /// 或已被释放（IDbConnectionInterceptor 在连接池创建连接时用的就是这种 HttpContext），需要安全降级。
        /// </summary>
        public static string GetCurrentTenantIdOrEmpty()
        {
            try
            {
                // 租户以「路由决定的库」为准：取登录态审计上下文的 TenantId
                // （由 JwtMiddleware / 管理员跨商户登录分支 / Using(AuditContext) 显式 scope 提供）。
                var ambientTid = GetCurrentAuditContext()?.TenantId;
                // The string form of Guid.Empty, "00000000-0000-0000-0000-000000000000", counts as
                // no tenant, which is the same rule the audit hook applies.
                if (!string.IsNullOrEmpty(ambientTid) && ambientTid != Guid.Empty.ToString()) return ambientTid;

                return string.Empty;
            }
            catch
            {
                // Any failure while resolving the context yields an empty string, and an empty
                // string makes the tenant filter let every row through.
                return string.Empty;
            }
        }
        /// <summary>
        /// 解决 FreeSql 在不同 Scope 下创建连接时 HttpContext.RequestServices 已 Dispose 的问题。
        /// 返回当前应使用的审计上下文：
        /// 1. 优先取 <see cref="AmbientAuditContext"/>（如 BackupExecuteJob 使用 using (AuditContext)）
        /// 2. 否则按当前 ServiceProvider（HttpContext / Root）解析 ICurrentUser。
        /// 需与 IDbConnectionInterceptor 的拦截器解析顺序一致，否则租户/审计可能丢失。
        /// </summary>
        private static AuditContext GetCurrentAuditContext()
        {
            try
            {
                AuditContext ambient = AmbientAuditContext.Current;
                if (ambient != null) return ambient;

                HttpContext httpCtx = HttpContextAccessor?.HttpContext;
                if (httpCtx != null)
                {
                    ICurrentUser user = httpCtx.RequestServices.GetService<ICurrentUser>();
                    if (user != null)
                    {
                        return user.ToAuditContext();
                    }
                }

                if (RootServices != null)
                {
                    // A fresh scope from the root provider is created and disposed for each
                    // lookup. The AuditContext is produced before the scope is disposed.
                    using (IServiceScope scope = RootServices.CreateScope())
                    {
                        ICurrentUser user = scope.ServiceProvider.GetService<ICurrentUser>();
                        return user?.ToAuditContext();
                    }
                }

                return null;
            }
            catch
            {
                // Any exception, such as one from resolving through disposed request services,
                // yields null, which callers treat as no user and no tenant.
                return null;
            }
        }

        /// <summary>
        /// Fills audit columns while FreeSql builds insert and update values. Only the
        /// missing-tenant InvalidOperationException escapes; any other exception is swallowed.
        /// </summary>
        private static void Aop_AuditValue(object sender, AuditValueEventArgs e)
        {
            try
            {
                if (e?.Property == null) return;

                AuditContext context = GetCurrentAuditContext();

                if (e.AuditValueType == AuditValueType.Insert)
                {
                    // Insert：审计字段为框架默认值时（空/Guid.Empty/租户 Empty）用当前上下文填充，
                    // 仅当调用方显式赋值时才保留。
                    switch (e.Property.Name)
                    {
                        case nameof(CreationAuditedEntityWithTime<string>.CreationTime):
                            // Only the unset default DateTime is replaced, so an explicitly
                            // supplied time is kept.
                            if (e.Value is DateTime createTime && createTime == default(DateTime))
                                e.Value = DateTime.Now;
                            break;
                        case nameof(CreationAuditedEntityWithTime<string>.CreatorId):
                            // A null or empty value gets the context's UserId, or an empty string
                            // when there is no context.
                            if (e.Value == null || string.IsNullOrEmpty(e.Value as string))
                                e.Value = context?.UserId ?? string.Empty;
                            break;
                        case nameof(CreationAuditedEntityWithTime<string>.CreatorName):
                            if (e.Value == null || string.IsNullOrEmpty(e.Value as string))
                                e.Value = context?.UserName ?? string.Empty;
                            break;
                        case nameof(AuditedEntityWithTime<string, string>.LastModifierId):
                            if (e.Value == null || string.IsNullOrEmpty(e.Value as string))
                                e.Value = context?.UserId ?? string.Empty;
                            break;
                        case nameof(AuditedEntityWithTime<string, string>.LastModificationTime):
                            // On insert, the modification time is always overwritten with the
                            // current local time.
                            e.Value = DateTime.Now;
                            break;
                        case nameof(ITenant.TenantId):
                            // Console 一次性迁移场景（ConsoleApp1）：CallContext 和 cookie claim 都不存在，
                            // 需要手动注入 claim 再调用迁移；由调用方显式置 AuditContext.TenantId 即可。
                            if (context != null && !string.IsNullOrEmpty(context.TenantId) && context.TenantId != Guid.Empty.ToString())
                            {
                                e.Value = context.TenantId;
                                break;
                            }

                            string ev = e.Value as string;
                            // With no tenant in the context, an entity value other than empty or
                            // Guid.Empty is kept; otherwise the insert is aborted.
                            if (string.IsNullOrEmpty(ev) || ev == Guid.Empty.ToString())
                            {
                                // 实战教训：tenant 为空写入时直接抛错，逼调用方显式提供租户上下文（Web 走 ISystemContext、Job 走 AmbientAuditContext.Push、迁移走 TenantId）
                                throw new InvalidOperationException(
                                    $"实体 {e.Object?.GetType().Name} 实现了 ITenant 但 Insert 时缺少租户上下文。" +
                                    " Web 端：检查 ICurrentUser/ISystemContext 是否已注入；" +
                                    " Job/启动：使用 `using (AmbientAuditContext.Push(new AuditContext(..., tenantId: ...)))`。");
                            }
                            break;
                    }
                }
                else if (e.AuditValueType == AuditValueType.Update)
                {
                    // Update：
                    // - LastModifier*/LastModificationTime 强制覆盖为当前上下文（审计本来就要反映"谁最后改的"）；
                    // - TenantId 保留调用方原值：
                    //     * AppContext.TenantId 有值 → 用路由值（多租户硬隔离不允许改跨租户）；
                    //     * AppContext.TenantId 为空（Console 一次性维护任务）→ 保留实体自带的 TenantId，
                    //       避免把订单从 tenant A 改成 tenant B 的脏数据。
                    switch (e.Property.Name)
                    {
                        case nameof(AuditedEntityWithTime<string, string>.LastModifierId):
                            // The value is taken from the context UserId first, then the entity's
                            // existing string, then an empty string. With no context, the caller's
                            // value is kept.
                            e.Value = context?.UserId ?? e.Value as string ?? string.Empty;
                            break;
                        case nameof(AuditedEntityWithTime<string, string>.LastModificationTime):
                            e.Value = DateTime.Now;
                            break;
                        case nameof(ITenant.TenantId):
                            // As on Insert, a Guid.Empty context tenant counts as none and keeps
                            // the entity's TenantId.
                            if (context != null && !string.IsNullOrEmpty(context.TenantId) && context.TenantId != Guid.Empty.ToString())
                            {
                                e.Value = context.TenantId;
                            }
                            break;
                    }
                }
            }
            catch (InvalidOperationException) { throw; }
            catch (Exception) { }
        }
    }
}
