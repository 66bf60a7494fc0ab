/*
 * Handles data access for role records through the FreeSql `Orm` inherited from `BaseCommonDal`.
 * Tenant scoping comes in two forms: methods taking a param object call `UseTenant`, and methods
 * taking a `tenantId` string compare `TenantId` directly. Deletion is soft: it sets `IsDeleted`
 * and refuses built-in roles. `SaveRole` upserts based on whether `Id` is empty, and first merges
 * fixed permission ids into built-in roles. Only `GetSysRoleList` and `GetAllActiveRoles` exclude
 * soft-deleted rows; the id lookups, name map and tuple-paged list return them too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;
using FreeSql;
using FreeSql.DataAnnotations;
using System.Linq.Expressions;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Params;

namespace Jalvanor.Erp.Dals
{
    public class SysRoleDal : BaseCommonDal<SysRoleEntity, SysRoleDto>
    {
        public PageList<SysRoleDto> GetSysRoleList(BaseGetParam input)
        {
            long total = 0;
            // The base query is scoped to the caller's tenant and excludes soft-deleted rows; the
            // keyword filter is appended only when the keyword is non-blank.
            var query = Orm.Select<SysRoleEntity>()
                          .UseTenant(input) // 租户隔离
                          .Where(x => x.IsDeleted == false);

            // 关键字搜索
            if (!string.IsNullOrWhiteSpace(input.Keyword))
            {
                // A substring match on either the role name or the role code is enough to keep a
                // row.
                query = query.Where(x => x.RoleName.Contains(input.Keyword)
                                      || x.RoleCode.Contains(input.Keyword));
            }

            // 排序和分页
            var result = query.OrderByDescending(it => it.CreationTime)
                              .UsePage(input, out total)
                              .ToList<SysRoleDto>();

            // `total` is filled by `UsePage` as the full match count before paging, so
            // `TotalCount` can exceed the number of items on the page.
            var ports = new PageList<SysRoleDto>(result, input);
            ports.TotalCount = total;
            return ports;
        }

        public bool DeleteSysRole(DeleteRoleParam input)
        {
            // A null input or an empty Guid is rejected before any query runs.
            if (input == null || input.Id == Guid.Empty)
                throw new Exception("DeleteSysRole Error: 无效的角色ID！");
            // 检查是否为内置角色（如果是则禁止删除）
            var role = Orm.Select<SysRoleEntity>().Where(x => x.Id == input.Id).First();
            // This lookup has no tenant filter. A missing role passes the check, and the update
            // below then affects zero rows and returns false.
            if (role != null && role.IsBuiltIn)
            {
                throw new Exception("内置角色不可删除！");
            }
            // This is a soft delete; the result is true only when a row with this id in the
            // caller's tenant was marked.
            return Orm.Update<SysRoleEntity>()
                      .Set(x => x.IsDeleted, true)
                      .UseTenant(input)
                      .Where(x => x.Id == input.Id)
                      .ExecuteAffrows() > 0;
        }

        /// <summary>
        /// 获取所有启用的角色列表
        /// </summary>
        public List<SysRoleDto> GetAllActiveRoles(string tenantId)
        {
            // The conditional key yields 0 for built-in roles, so they sort ahead of custom roles
            // in ascending order.
            return Orm.Select<SysRoleEntity>()
                .Where(x => x.TenantId == tenantId && x.IsDeleted == false && x.IsActive == true)
                .OrderBy(x => x.IsBuiltIn ? 0 : 1) // 系统角色优先
                .OrderBy(x => x.RoleCode)
                .ToList<SysRoleDto>();
        }

        /// <summary>
        /// 根据角色ID集合获取名称映射
        /// </summary>
        public Dictionary<Guid, string> GetRoleNamesByIds(List<Guid> roleIds, string tenantId)
        {
            // A null or empty id list returns an empty map without touching the database.
            if (roleIds == null || roleIds.Count == 0)
                return new Dictionary<Guid, string>();

            // Ids that match no row in the tenant are simply absent from the map; soft-deleted
            // roles are still included.
            var roles = Orm.Select<SysRoleEntity>()
                .Where(x => x.TenantId == tenantId && roleIds.Contains(x.Id))
                .ToDictionary(x => x.Id, x => x.RoleName);

            return roles;
        }

        /// <summary>
        /// 根据角色ID获取实体
        /// </summary>
        public SysRoleEntity GetRoleById(Guid id, string tenantId)
        {
            // Returns null when no role with this id exists in the tenant.
            return Orm.Select<SysRoleEntity>()
                .Where(x => x.Id == id && x.TenantId == tenantId)
                .First();
        }

        /// <summary>
        /// 新增或更新角色（Upsert）
        /// </summary>
        public void SaveRole(SysRoleEntity entity, string tenantId)
        {
            // 内置角色权限合并逻辑
            if (entity.IsBuiltIn && !string.IsNullOrEmpty(entity.RoleCode))
            {
                var fixedIds = ConstDefinitionBuiltInRole.GetFixedPermissionIds(entity.RoleCode);
                // Empty segments are dropped and duplicates collapse. For example, "a,,b" merged
                // with fixed ids {b, c} gives a set holding a, b and c once each, and the join
                // order follows HashSet enumeration.
                var current = string.IsNullOrEmpty(entity.PermissionIds)
                    ? new HashSet<string>()
                    : new HashSet<string>(entity.PermissionIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                // 将固定权限合并到用户分配权限中（去重）
                foreach (var fixedId in fixedIds)
                    current.Add(fixedId);
                entity.PermissionIds = string.Join(",", current);
            }

            // A non-empty Id means update; an empty Id means insert.
            if (entity.Id != Guid.Empty)
            {
                // The update writes every column from the entity except creation time, creator and
                // tenant, and it only touches a row whose tenant matches the caller's.
                entity.LastModificationTime = DateTime.Now;
                // 更新时忽略创建人、租户ID和创建时间
                Orm.Update<SysRoleEntity>()
                    .SetSource(entity)
                    .IgnoreColumns(x => new { x.CreationTime, x.CreatorId, x.TenantId })
                    .Where(x => x.TenantId == tenantId)
                    .ExecuteAffrows();
            }
            else
            {
                // On insert the tenant and creation time are stamped here, overriding whatever the
                // caller set.
                entity.TenantId = tenantId;
                entity.CreationTime = DateTime.Now;
                Orm.Insert(entity).ExecuteAffrows();
            }
        }

        public (List<SysRoleEntity> items, long total) GetRolePagedList(string keyword, int page, int pageSize, string tenantId)
        {
            var query = Orm.Select<SysRoleEntity>()
                .Where(x => x.TenantId == tenantId);

            if (!string.IsNullOrWhiteSpace(keyword))
            {
                query = query.Where(x => x.RoleName.Contains(keyword) || x.RoleCode.Contains(keyword));
            }

            // `Count` runs before `Page`, so `total` covers all matches. With 45 matches, page 2
            // and size 20, items 21–40 come back and `total` is 45.
            var items = query.OrderBy(x => x.RoleCode).Count(out var total).Page(page, pageSize).ToList();
            return (items, total);
        }

        /// <summary>
        /// Editing changes only the name and description, never the code. The duplicate-code check
        /// applies only to creation, and `(true, "")` is returned even if the edit matched no row.
        /// </summary>
        public (bool success, string message) SaveRoleSimple(Guid id, bool isEdit, string roleCode, string roleName, string description, string tenantId)
        {
            if (isEdit)
            {
                Orm.Update<SysRoleEntity>()
                    .Set(x => x.RoleName, roleName)
                    .Set(x => x.Description, description)
                    .Where(x => x.Id == id && x.TenantId == tenantId)
                    .ExecuteAffrows();
            }
            else
            {
                // This check also counts soft-deleted roles, so their codes cannot be reused.
                var exists = Orm.Select<SysRoleEntity>().Where(x => x.TenantId == tenantId && x.RoleCode == roleCode).Any();
                if (exists)
                    return (false, "角色编码已存在");
                // New roles are inserted active, with `IsBuiltIn` and `PermissionIds` left at
                // their defaults.
                Orm.Insert(new SysRoleEntity
                {
                    TenantId = tenantId,
                    RoleCode = roleCode,
                    RoleName = roleName,
                    Description = description,
                    IsActive = true
                }).ExecuteAffrows();
            }
            return (true, "");
        }

        /// <summary>
        /// No result is reported; an id outside the tenant is silently ignored.
        /// </summary>
        public void ToggleRoleState(Guid id, bool isActive, string tenantId)
        {
            Orm.Update<SysRoleEntity>()
                .Set(x => x.IsActive, isActive)
                .Where(x => x.Id == id && x.TenantId == tenantId)
                .ExecuteAffrows();
        }
    }
}
