/*
 * Reads and writes import data-source rows through an injected repository, scoping every query and
 * write by the current user's tenant id, which is read from ICurrentUser at call time.
 * GetListAsync filters in the database, sorts in memory, and maps rows to list DTOs with the
 * connection string blanked. UpsertAsync validates the tenant, name and database type and rejects
 * a duplicate name within the tenant. It then either stamps creator fields and inserts, or
 * confirms ownership and updates. BumpUseCountAsync and UpdateTestStatusAsync load the tenant's
 * row, change a few fields and save it, doing nothing when the row is absent.
 */
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Dals.DataPort
{
    /// <summary>
    /// 数据导入"数据源"表数据访问
    ///
    /// 设计：
    /// - 构造注入 IRepositoryBase + ICurrentUser，由 PortIndependentDal 直接 new 本类，
    ///   不依赖 IServiceProvider。
    /// - 列表/查询方法一律自动 WHERE TenantId = CurrentUser.TenantId，不允许跨租户查看数据源
    ///   （ADR 0015：配置型实体按租户隔离）
    /// - 保存前对 TenantId 校验：若 CurrentUser.TenantId 为空则抛异常，不允许写库写出空 TenantId 记录
    /// - 名称唯一性在 TenantId + DataSourceName 范围内校验
    /// </summary>
    public class DataImportDataSourceDal
    {
        /// <summary>
        /// Repository for the data-source table; every call in this class adds a TenantId
        /// condition.
        /// </summary>
        private readonly IRepositoryBase<DataImportDataSourceEntity> Repo;
        /// <summary>
        /// Read on each call, so tenant and user values are whatever the current user holds at that
        /// moment.
        /// </summary>
        private readonly ICurrentUser CurrentUser;

        public DataImportDataSourceDal(
            IRepositoryBase<DataImportDataSourceEntity> repo,
            ICurrentUser currentUser)
        {
            Repo = repo ?? throw new ArgumentNullException(nameof(repo));
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        }

        /// <summary>列表</summary>
        /// <param name="keyword">数据源名称 / 备注关键字过滤</param>
        /// <returns>DTO 列表（自动按租户隔离；ConnectionStringPlain 已被清空，由调用方按需要补充）；按最近使用时间 + 复用次数倒序</returns>
        public async Task<List<DataImportDataSourceDto>> GetListAsync(string keyword = null)
        {
            var tenantId = CurrentUser.TenantId;
            System.Linq.Expressions.Expression<Func<DataImportDataSourceEntity, bool>> predicate;
            if (string.IsNullOrWhiteSpace(keyword))
            {
                predicate = x => x.TenantId == tenantId;
            }
            else
            {
                // The keyword is trimmed and matched as a substring of either the name or the
                // remark.
                var kw = keyword.Trim();
                predicate = x => x.TenantId == tenantId
                    && (x.DataSourceName.Contains(kw) || x.Remark.Contains(kw));
            }

            var entities = await Repo.GetListAsync(predicate);
            // Sorting happens after loading: most recently used first, with never-used rows last.
            // Ties go to the higher use count, then the newer creation time.
            return entities
                .OrderByDescending(x => x.LastUsedTime ?? DateTime.MinValue)
                .ThenByDescending(x => x.UseCount)
                .ThenByDescending(x => x.CreationTime)
                .Select(ToDtoForList)
                .ToList();
        }

        /// <summary>单条详情（返回实体主类；调用方负责加密字段的处理）</summary>
        public Task<DataImportDataSourceEntity> GetEntityByIdAsync(Guid id)
        {
            var tenantId = CurrentUser.TenantId;
            // An id belonging to another tenant matches nothing, the same as an unknown id.
            return Repo.FirstAsync(x => x.Id == id && x.TenantId == tenantId);
        }

        /// <summary>新增或更新（主键为空 Id = Guid.Empty 视为新增）</summary>
        /// <param name="entity">已加密好的数据源实体</param>
        /// <param name="isNew">true = 新增；false = 更新</param>
        /// <returns>主键 Id</returns>
        public async Task<Guid> UpsertAsync(DataImportDataSourceEntity entity, bool isNew)
        {
            // 三态校验：null / 空字符串 / 集团/系统级 Guid.Empty 都不允许写入数据源
            var tenantId = CurrentUser.TenantId;
            if (string.IsNullOrEmpty(tenantId) || tenantId == Guid.Empty.ToString())
            {
                throw new InvalidOperationException("当前用户未关联租户（TenantId 为空），无法保存数据源");
            }
            if (string.IsNullOrWhiteSpace(entity.DataSourceName))
            {
                throw new ArgumentException("数据源名称不能为空", nameof(entity));
            }
            if (string.IsNullOrWhiteSpace(entity.DbType))
            {
                throw new ArgumentException("数据库类型不能为空", nameof(entity));
            }

            var entityId = entity.Id;
            var entityName = entity.DataSourceName;
            // This check runs before a new Id is generated, so a new entity with an empty Id is
            // compared against every row of the tenant. For an update, the row's own name is
            // excluded. Names are compared exactly as given, without trimming.
            var duplicate = await Repo.AnyAsync(x =>
                x.TenantId == tenantId && x.Id != entityId && x.DataSourceName == entityName);
            if (duplicate)
            {
                throw new InvalidOperationException($"已存在同名数据源「{entity.DataSourceName}」");
            }

            // The isNew flag, not the Id, chooses the path. A new entity keeps a caller-supplied
            // Id and gets a fresh Guid only when its Id is empty.
            if (isNew)
            {
                if (entity.Id == Guid.Empty) entity.Id = Guid.NewGuid();
                // TenantId always comes from the current user, overwriting whatever the caller
                // set.
                entity.TenantId = tenantId;
                entity.CreatorId = CurrentUser.Id?.ToString() ?? string.Empty;
                entity.CreatorName = CurrentUser.UserName ?? string.Empty;
                entity.CreationTime = DateTime.Now;
                // On insert the modifier fields mirror the creator, so a row that was never edited
                // shows its creator as the last modifier.
                entity.LastModifierId = entity.CreatorId;
                entity.LastModificationTime = DateTime.Now;
                var rows = await Repo.InsertAsync(entity);
                if (rows <= 0)
                {
                    throw new InvalidOperationException("数据源写入数据库返回 0 行，写入失败");
                }
            }
            else
            {
                // The update path only touches a row of the current tenant and saves that tenant's
                // TenantId; it does not check the row count.
                var owned = await Repo.AnyAsync(x => x.Id == entityId && x.TenantId == tenantId);
                if (!owned)
                {
                    throw new InvalidOperationException("数据源不存在或不属于当前租户，无法更新");
                }
                // Resetting TenantId here keeps an update from moving the row to another tenant.
                entity.TenantId = tenantId;
                entity.LastModifierId = CurrentUser.Id?.ToString() ?? string.Empty;
                entity.LastModificationTime = DateTime.Now;
                await Repo.UpdateAsync(entity);
            }

            // Returns the generated Id for an insert whose Id was empty, otherwise the Id passed
            // in.
            return entity.Id;
        }

        /// <summary>删除（仅按 Id+TenantId 删除，避免误删其他租户数据）</summary>
        public Task<int> DeleteAsync(Guid id)
        {
            var tenantId = CurrentUser.TenantId;
            // Returns the repository's affected count; an id belonging to another tenant deletes
            // nothing.
            return Repo.DeleteAsync(x => x.Id == id && x.TenantId == tenantId);
        }

        /// <summary>复用次数 +1 与最近使用时间更新（独立事务，不与模板关联保存混在一起）</summary>
        public async Task BumpUseCountAsync(Guid id)
        {
            var tenantId = CurrentUser.TenantId;
            // The count is incremented in memory on the loaded row and the whole row is saved. A
            // missing id, or one from another tenant, is ignored silently.
            var entity = await Repo.FirstAsync(x => x.Id == id && x.TenantId == tenantId);
            if (entity is null) return;
            entity.UseCount += 1;
            entity.LastUsedTime = DateTime.Now;
            await Repo.UpdateAsync(entity);
        }

        /// <summary>更新最近一次测试连接结果（仅按 Id+TenantId 匹配，防止跨租户误改）。
        ///
        /// 约定：
        ///   - status: "success" 成功 / "failed" 失败（与前端 TestStatus 字段保持一致）
        ///   - message: 失败原因；最长 500 字符，超出截断（库里 LastTestMessage 字段长度限制）
        /// </summary>
        public async Task UpdateTestStatusAsync(Guid id, string status, string message)
        {
            var tenantId = CurrentUser.TenantId;
            var entity = await Repo.FirstAsync(x => x.Id == id && x.TenantId == tenantId);
            if (entity is null) return;
            entity.TestStatus = status ?? string.Empty;
            entity.LastTestTime = DateTime.Now;
            // Null becomes empty and longer text is cut to its first 500 characters; for example,
            // a 620-character message keeps characters 0 to 499.
            entity.LastTestMessage = (message ?? string.Empty).Length > 500
                ? message.Substring(0, 500)
                : (message ?? string.Empty);
            await Repo.UpdateAsync(entity);
        }

        /// <summary>
        /// Used only for list results. ConnectionStringPlain is always empty here, and a null
        /// creator name becomes empty.
        /// </summary>
        private static DataImportDataSourceDto ToDtoForList(DataImportDataSourceEntity x) => new()
        {
            Id = x.Id,
            DataSourceName = x.DataSourceName,
            DbType = x.DbType,
            ConnectionStringPlain = string.Empty, // 列表不返回明文
            DefaultSql = x.DefaultSql,
            TestStatus = x.TestStatus,
            LastTestTime = x.LastTestTime,
            LastTestMessage = x.LastTestMessage,
            UseCount = x.UseCount,
            LastUsedTime = x.LastUsedTime,
            Remark = x.Remark,
            CreationTime = x.CreationTime,
            CreatorName = x.CreatorName ?? string.Empty,
        };
    }
}
