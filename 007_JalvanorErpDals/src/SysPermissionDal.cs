/*
 * Stores tenant-scoped permission entries. It lists the non-deleted ones by SortOrder, saves an
 * entry by inserting or updating it, and deletes by flagging IsDeleted.
 */
using Jalvanor.Erp.Models.Entites;
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Dals
{
    public class SysPermissionDal : BaseDal
    {
        public List<SysPermissionEntity> GetPermissions(string tenantId)
        {
           return Orm.Select<SysPermissionEntity>()
                .Where(x => x.TenantId == tenantId && x.IsDeleted == false)
                .OrderBy(x => x.SortOrder)
                .ToList();
        }

        public void SavePermission(SysPermissionEntity entity, string tenantId)
        {
            // A non-empty Id updates only the listed columns of that row within the tenant. If no
            // row matches, nothing changes and no error is raised.
            if (entity.Id != Guid.Empty)
            {
                Orm.Update<SysPermissionEntity>()
                    .Set(x => x.PermissionName, entity.PermissionName)
                    .Set(x => x.ParentCode, entity.ParentCode)
                    .Set(x => x.PermissionType, entity.PermissionType)
                    .Set(x => x.SortOrder, entity.SortOrder)
                    .Set(x => x.Icon, entity.Icon)
                    .Set(x => x.LastModificationTime, DateTime.Now)
                    .Where(x => x.Id == entity.Id && x.TenantId == tenantId)
                    .ExecuteAffrows();
            }
            else
            {
                // New entries take the caller's tenantId and the current local time, overwriting
                // whatever the entity held.
                entity.TenantId = tenantId;
                entity.CreationTime = DateTime.Now;
                Orm.Insert(entity).ExecuteAffrows();
            }
        }

        public void DeletePermission(Guid id, string tenantId)
        {
            // Soft delete: the row stays in the table, but GetPermissions no longer returns it.
            Orm.Update<SysPermissionEntity>()
                .Set(x => x.IsDeleted, true)
                .Where(x => x.Id == id && x.TenantId == tenantId)
                .ExecuteAffrows();
        }
    }
}
