/*
 * Stores, reads and deletes data-import mapping templates, scoping every query and write to the
 * tenant id taken from the current user at call time rather than from caller input. Reads map
 * entities to DTOs and turn a null creator name into an empty string. SaveAsync validates the
 * input, then either loads the tenant's existing row or builds a new one and copies the editable
 * fields onto it. When the saved template is marked default, it first clears the default flag on
 * the tenant's other templates of the same target type, and only then inserts or updates.
 * BumpUseCountAsync records a use by raising the stored counter and stamping the last-used time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals.DataPort
{
    /// <summary>
    /// 导入映射模板数据访问层
    ///
    /// 重要：租户隔离 — 所有 API 必须以 CurrentUser.TenantId 为准；
    /// 不依赖传入条件。
    /// </summary>
    public class DataImportMappingTemplateDal
    {
        /// <summary>
        /// Repository for template entities; each call in this class adds a TenantId condition to
        /// its predicate.
        /// </summary>
        private readonly IRepositoryBase<DataImportMappingTemplateEntity> Repo;
        /// <summary>
        /// Supplies the tenant id, user id and user name, read fresh on each call instead of being
        /// cached.
        /// </summary>
        private readonly ICurrentUser CurrentUser;

        public DataImportMappingTemplateDal(
            IRepositoryBase<DataImportMappingTemplateEntity> repo,
            ICurrentUser currentUser)
        {
            Repo = repo ?? throw new ArgumentNullException(nameof(repo));
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        }

        /// <summary>
        /// 按 TargetType 加载当前租户的模板列表
        /// </summary>
        public async Task<List<DataImportMappingTemplateDto>> GetByTargetAsync(string targetType)
        {
            var tenantId = CurrentUser.TenantId;
            // Filters in the query, but the sort below runs in memory on the returned list.
            var list = await Repo.GetListAsync(x => x.TargetType == targetType && x.TenantId == tenantId);
            // Default templates come first, then higher use counts, then the most recent use; a
            // null LastUsedTime is treated as DateTime.MinValue, so a never-used template sorts
            // after any used one with the same flag and count.
            return list
                .OrderByDescending(x => x.IsDefault)
                .ThenByDescending(x => x.UseCount)
                .ThenByDescending(x => x.LastUsedTime ?? DateTime.MinValue)
                .Select(x => new DataImportMappingTemplateDto
                {
                    Id = x.Id,
                    TemplateName = x.TemplateName,
                    TargetType = x.TargetType,
                    MappingJson = x.MappingJson,
                    IsDefault = x.IsDefault,
                    UseCount = x.UseCount,
                    LastUsedTime = x.LastUsedTime,
                    Remark = x.Remark,
                    CreationTime = x.CreationTime,
                    CreatorName = x.CreatorName ?? string.Empty
                })
                .ToList();
        }

        /// <summary>
        /// 按 Id 查询（必须是当前租户的模板）
        /// </summary>
        public async Task<DataImportMappingTemplateDto> GetByIdAsync(Guid id)
        {
            var tenantId = CurrentUser.TenantId;
            var entity = await Repo.FirstAsync(x => x.Id == id && x.TenantId == tenantId);
            // An unknown id, or an id that belongs to another tenant, both give null here.
            if (entity == null) return null;
            return new DataImportMappingTemplateDto
            {
                Id = entity.Id,
                TemplateName = entity.TemplateName,
                TargetType = entity.TargetType,
                MappingJson = entity.MappingJson,
                IsDefault = entity.IsDefault,
                UseCount = entity.UseCount,
                LastUsedTime = entity.LastUsedTime,
                Remark = entity.Remark,
                CreationTime = entity.CreationTime,
                CreatorName = entity.CreatorName ?? string.Empty
            };
        }

        /// <summary>
        /// 保存模板（新增 / 修改）
        /// - TenantId 强制采用 CurrentUser.TenantId（调用方传入值会被覆盖，杜绝串租户）
        /// - 租户未关联 / Empty GUID 时抛异常
        /// - 保存后把本租户下同 TargetType 的旧默认模板清零，保持同租户同 TargetType 最多 1 条 IsDefault=1
        /// </summary>
        public async Task<Guid> SaveAsync(DataImportMappingTemplateDto input)
        {
            var tenantId = CurrentUser.TenantId;
            if (string.IsNullOrEmpty(tenantId) || tenantId == Guid.Empty.ToString())
                throw new InvalidOperationException("当前用户未关联租户（TenantId 为空），无法保存模板");
            if (string.IsNullOrWhiteSpace(input.TemplateName))
                throw new ArgumentException("模板名称不能为空", nameof(input));
            if (string.IsNullOrWhiteSpace(input.TargetType))
                throw new ArgumentException("模板 TargetType 不能为空", nameof(input));

            DataImportMappingTemplateEntity entity = null;
            // The lookup is tenant-scoped, so a non-empty id that exists only under another tenant
            // is not found and falls through to the insert path.
            if (input.Id != Guid.Empty)
                entity = await Repo.FirstAsync(x => x.Id == input.Id && x.TenantId == tenantId);

            var isNew = entity == null;
            if (isNew)
            {
                entity = new DataImportMappingTemplateEntity
                {
                    Id = input.Id == Guid.Empty ? Guid.NewGuid() : input.Id,
                    TenantId = tenantId,
                    CreatorId = CurrentUser.Id?.ToString() ?? string.Empty,
                    CreatorName = CurrentUser.UserName ?? string.Empty,
                    CreationTime = DateTime.Now
                };
            }

            entity.TemplateName = input.TemplateName.Trim();
            // Only the name is trimmed; TargetType is stored as given, and GetByTargetAsync
            // matches it exactly.
            entity.TargetType = input.TargetType;
            entity.MappingJson = input.MappingJson ?? string.Empty;
            entity.IsDefault = input.IsDefault;
            entity.Remark = input.Remark ?? string.Empty;
            entity.LastModifierId = CurrentUser.Id?.ToString() ?? string.Empty;
            entity.LastModificationTime = DateTime.Now;

            // 把本租户下同 TargetType 的旧默认模板清零
            // 注意：必须带 TenantId 条件
            if (entity.IsDefault)
            {
                // Excluding the row's own Id lets it keep its flag. For example, if template A is
                // default and B is saved as default, A is set to false and B is then written with
                // true.
                await Repo.UpdateAsync(
                    x => x.TenantId == tenantId && x.TargetType == entity.TargetType && x.Id != entity.Id && x.IsDefault,
                    x => new DataImportMappingTemplateEntity { IsDefault = false });
            }

            if (isNew)
            {
                // Only inserts check the affected-row count; an insert that reports zero rows
                // throws.
                var effected = await Repo.InsertAsync(entity);
                if (effected <= 0)
                    throw new InvalidOperationException("模板写入数据库返回 0 行，写入失败");
            }
            else
            {
                // The update result is not checked.
                await Repo.UpdateAsync(entity);
            }
            return entity.Id;
        }

        public Task<int> DeleteAsync(Guid id)
        {
            var tenantId = CurrentUser.TenantId;
            // Returns the number of deleted rows, which is 0 for an unknown id or another tenant's
            // id.
            return Repo.DeleteAsync(x => x.Id == id && x.TenantId == tenantId);
        }

        public async Task BumpUseCountAsync(Guid id)
        {
            var tenantId = CurrentUser.TenantId;
            var entity = await Repo.FirstAsync(x => x.Id == id && x.TenantId == tenantId);
            // An unknown id is ignored silently.
            if (entity == null) return;
            // The new count is computed from the value just read, so a stored UseCount of 4 is
            // written as 5.
            await Repo.UpdateAsync(
                x => x.Id == id && x.TenantId == tenantId,
                x => new DataImportMappingTemplateEntity
                {
                    UseCount = entity.UseCount + 1,
                    LastUsedTime = DateTime.Now
                });
        }
    }
}
