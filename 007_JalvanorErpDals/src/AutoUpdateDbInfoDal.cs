/*
 * Upgrades a database in two steps: it creates or alters the tables of the mapped entities, then
 * seeds the rows a working system needs. Seeding first settles one tenant id on the system-info
 * row and copies it into the static definition classes. It then inserts built-in dictionary,
 * parameter and print-template rows, permissions, built-in roles and an admin user, skipping each
 * one when a matching row already exists. Roles are seeded before the admin because the admin
 * takes the store-manager role's id.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Entites;
using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 数据库自动升级：同步表结构，并补齐新库可用所需的基础数据（系统信息、数据字典、打印模板设置、权限、内置角色、管理员）。
    /// 每一项只在缺失时写入，可重复执行。
    /// </summary>
    public class AutoUpdateDbInfoDal : BaseDal
    {
        /// <summary>初始管理员登录名（SaaS 开通页提示：初始账号 admin / 123456）。</summary>
        private const string AdminLoginName = "admin";
        /// <summary>
        /// Plain-text initial password. Only its uppercase MD5 hex from Md5Upper is stored.
        /// </summary>
        private const string AdminPassword = "123456";

        /// <summary>
        /// 同步全部实体表结构后写入基础数据。已有系统信息时沿用其租户，否则用 preferredTenantId，再否则新建一个。
        /// </summary>
        public void AutoUpdate(string preferredTenantId = null)
        {
            // Tables are synced first so the seed queries below run against columns that exist.
            SyncAllStructures();
            Seed(preferredTenantId);
        }

        /// <summary>
        /// 克隆出的商户库已有全部表结构，这里只补基础数据。
        /// </summary>
        public void AutoUpdateForClonedMerchantDb(string tenantId = null)
        {
            Seed(tenantId);
        }

        /// <summary>
        /// Creates or alters the table of every entity of the models assembly that names a table and
        /// does not opt out of structure sync.
        /// </summary>
        private static void SyncAllStructures()
        {
            var codeFirst = Orm.CodeFirst;
            // Finds the parameterless SyncStructure overload, the generic
            // SyncStructure<TEntity>(), which the loop closes over each entity type.
            var syncMethod = typeof(FreeSql.ICodeFirst).GetMethod(nameof(FreeSql.ICodeFirst.SyncStructure), Type.EmptyTypes);
            var autoSync = codeFirst.IsAutoSyncStructure;
            // An explicit upgrade syncs even on an instance built without lazy auto-sync.
            codeFirst.IsAutoSyncStructure = true;
            try
            {
                // Keeps the concrete, non-generic classes from the assembly that holds
                // SystemInfoEntity. A class qualifies only if its own TableAttribute has a
                // non-blank name and does not disable sync; inherited attributes are ignored.
                var entityTypes = typeof(SystemInfoEntity).Assembly.GetTypes()
                    .Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition)
                    .Where(t => t.GetCustomAttribute<TableAttribute>(false) is { } a
                                && !string.IsNullOrWhiteSpace(a.Name) && !a.DisableSyncStructure);
                foreach (var type in entityTypes)
                {
                    // This reflection call equals codeFirst.SyncStructure<T>(). A failure arrives
                    // wrapped in TargetInvocationException and stops the remaining types.
                    syncMethod.MakeGenericMethod(type).Invoke(codeFirst, null);
                }
            }
            finally
            {
                codeFirst.IsAutoSyncStructure = autoSync;
            }
        }

        private static void Seed(string preferredTenantId)
        {
            // 系统信息：Id 为空 GUID 的唯一一行（HostedSystemContext 按此读取租户）
            var info = Orm.Select<SystemInfoEntity>().Where(it => it.Id == Guid.Empty).First();
            var tenantId = info?.TenantId;
            // A blank tenant, or the empty-GUID string, counts as unset. For example, with no
            // system-info row and no preferredTenantId, a new GUID string becomes the tenant and a
            // row is inserted. An existing row with a blank tenant keeps its key and only has
            // TenantId updated.
            if (string.IsNullOrWhiteSpace(tenantId) || tenantId == Guid.Empty.ToString())
            {
                tenantId = string.IsNullOrWhiteSpace(preferredTenantId) ? Guid.NewGuid().ToString() : preferredTenantId;
                if (info == null)
                {
                    // the ORM gives an empty Guid key a new value on insert, so the row is keyed afterwards
                    var row = new SystemInfoEntity { TenantId = tenantId, CreationTime = DateTime.Now };
                    Orm.Insert(row).ExecuteAffrows();
                    // Moves the new row onto the fixed key that the lookup above uses, so the next
                    // run finds it and does not insert again.
                    Orm.Update<SystemInfoEntity>().Set(it => it.Id, Guid.Empty).Where(it => it.Id == row.Id).ExecuteAffrows();
                }
                else
                {
                    Orm.Update<SystemInfoEntity>().Set(it => it.TenantId, tenantId).Where(it => it.Id == Guid.Empty).ExecuteAffrows();
                }
            }

            // 定义类的静态租户与 HostedSystemContext 加载主库时一致
            DbConstDefinitionDatalib.TenantId = tenantId;
            // These are process-wide statics, so after several Seed calls they hold the tenant of
            // the last one.
            DbConstDefinitionDataParam.TenantId = tenantId;
            ConstDefinitionPermission.TenantId = tenantId;
            ConstDefinitionPrintTemplateAlicas.TenantId = tenantId;
            DbConstDefinitionDefault.TenantId = tenantId;

            // 数据字典：内置条目（固定 Id）
            var datalibs = typeof(DbConstDefinitionDatalib).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(DatalibEntity))
                .Select(p => (DatalibEntity)p.GetValue(null))
                .ToList();
            var datalibIds = datalibs.Select(d => d.Id).ToList();
            // Fetches only the ids already present, so a built-in entry is inserted only when its
            // fixed id is missing and existing rows are left unchanged. The check is by id alone,
            // not by tenant.
            var haveDatalibs = Orm.Select<DatalibEntity>().Where(it => datalibIds.Contains(it.Id)).ToList(it => it.Id);
            foreach (var d in datalibs.Where(d => !haveDatalibs.Contains(d.Id)))
            {
                // Tenant and creation time are written onto the definition object itself just
                // before its insert.
                d.TenantId = tenantId;
                d.CreationTime = DateTime.Now;
                Orm.Insert(d).ExecuteAffrows();
            }

            // 基础参数：内置条目（固定 Id），系统设置按这些行读写
            var paramIds = DbConstDefinitionDataParam.AllDataParams.Select(d => d.Id).ToList();
            var haveParams = Orm.Select<DataParamEntity>().Where(it => paramIds.Contains(it.Id)).ToList(it => it.Id);
            foreach (var d in DbConstDefinitionDataParam.AllDataParams.Where(d => !haveParams.Contains(d.Id)))
            {
                d.TenantId = tenantId;
                d.CreationTime = DateTime.Now;
                Orm.Insert(d).ExecuteAffrows();
            }

            // 打印模板设置：内置条目（固定 Id）；模板文件随桌面端发布（Resources/ReportTemplates）
            var templates = typeof(DbConstDefinitionDefault).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(PrintTemplateSettingEntity))
                .Select(p => (PrintTemplateSettingEntity)p.GetValue(null))
                .ToList();
            var templateIds = templates.Select(t => t.Id).ToList();
            // Same id-only presence check as the dictionary and parameter rows.
            var haveTemplates = Orm.Select<PrintTemplateSettingEntity>().Where(it => templateIds.Contains(it.Id)).ToList(it => it.Id);
            foreach (var t in templates.Where(t => !haveTemplates.Contains(t.Id)))
            {
                t.CreationTime = DateTime.Now;
                Orm.Insert(t).ExecuteAffrows();
            }

            // 权限：由菜单目录生成，Id 由 Code 派生
            var havePermissions = Orm.Select<SysPermissionEntity>().Where(it => it.TenantId == tenantId).ToList(it => it.Id);
            foreach (var p in ConstDefinitionPermission.AllPermissionsStatic.Where(p => !havePermissions.Contains(p.Id)))
            {
                var perm = new SysPermissionEntity
                {
                    Id = p.Id, PermissionName = p.PermissionName, Code = p.Code, ParentCode = p.ParentCode, ResourceUrl = p.ResourceUrl,
                    Icon = p.Icon, PermissionType = p.PermissionType, SortOrder = p.SortOrder, TenantId = tenantId, CreationTime = DateTime.Now
                };
                Orm.Insert(perm).ExecuteAffrows();
            }

            // 内置角色：固定权限写入 PermissionIds
            foreach (var role in ConstDefinitionBuiltInRole.RoleNameMap)
            {
                // Runs one existence query per role code, scoped to the tenant. An existing role
                // is left as it is, even when its permissions differ.
                if (Orm.Select<SysRoleEntity>().Where(it => it.TenantId == tenantId && it.RoleCode == role.Key).Any()) continue;
                Orm.Insert(new SysRoleEntity
                {
                    Id = Guid.NewGuid(),
                    TenantId = tenantId,
                    RoleCode = role.Key,
                    RoleName = role.Value,
                    PermissionIds = string.Join(",", ConstDefinitionBuiltInRole.GetFixedPermissionIds(role.Key)),
                    IsBuiltIn = true,
                    IsActive = true,
                    CreationTime = DateTime.Now
                }).ExecuteAffrows();
            }

            // 初始管理员：店长角色，密码按登录口径存大写 MD5
            if (!Orm.Select<UserAccountEntity>().Where(it => it.TenantId == tenantId && it.LoginName == AdminLoginName && it.IsDeleted == false).Any())
            {
                // Reads the store-manager role seeded just above; its id becomes the admin's
                // RoleIds string.
                var managerRoleId = Orm.Select<SysRoleEntity>()
                    .Where(it => it.TenantId == tenantId && it.RoleCode == ConstDefinitionBuiltInRole.RoleCodes.STORE_MANAGER)
                    .ToOne(it => it.Id);
                // The admin check counts only undeleted users with the admin login in this tenant,
                // so if the admin was deleted, a new one is inserted.
                Orm.Insert(new UserAccountEntity
                {
                    Id = Guid.NewGuid(),
                    TenantId = tenantId,
                    UserCode = "00000001",
                    UserName = "管理员",
                    LoginName = AdminLoginName,
                    Password = Md5Upper(AdminPassword),
                    IsSystemUser = true,
                    IsManagement = true,
                    IsSaler = true,
                    State = true,
                    EntryTime = DateTime.Now,
                    RoleIds = managerRoleId.ToString(),
                    CreationTime = DateTime.Now
                }).ExecuteAffrows();
            }
        }

        private static string Md5Upper(string text)
        {
            // Convert.ToHexString emits uppercase hex, which gives the 32-character uppercase MD5
            // form the stored password must match.
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }
    }
}
