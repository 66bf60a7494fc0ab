/*
 * Manages a tenant's long-term AI memories through the Orm from BaseDal and ranks them by
 * Importance, then LastAccessTime. Reads skip rows with IsDeleted set. TouchMemory refreshes
 * LastAccessTime, so a recalled memory ranks higher and is evicted later. EvictOldMemories
 * soft-deletes the lowest-ranked rows once a tenant holds more than a threshold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.CommonUtils;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// AI 长期记忆 DAL - 使用 FreeSql ORM
    /// </summary>
    public class AiMemoryDal : BaseDal
    {
        /// <summary>获取记忆列表 使用 FreeSql ORM</summary>
        public List<AiMemoryEntity> GetMemories(string tenantId, int limit = 20)
        {
            // Stacked OrderByDescending calls sort by Importance first and use LastAccessTime only
            // to break ties, then cap the result at limit rows.
            return Orm.Select<AiMemoryEntity>()
                .Where(x => x.TenantId == tenantId && x.IsDeleted == false)
                .OrderByDescending(x => x.Importance)
                .OrderByDescending(x => x.LastAccessTime)
                .Take(limit)
                .ToList();
        }

        /// <summary>按类型获取记忆 使用 FreeSql ORM</summary>
        public List<AiMemoryEntity> GetMemoriesByType(string tenantId, string memoryType, int limit = 10)
        {
            return Orm.Select<AiMemoryEntity>()
                .Where(x => x.TenantId == tenantId && x.MemoryType == memoryType && x.IsDeleted == false)
                .OrderByDescending(x => x.Importance)
                .OrderByDescending(x => x.LastAccessTime)
                .Take(limit)
                .ToList();
        }

        /// <summary>搜索记忆（关键词 LIKE 匹配）</summary>
        public List<AiMemoryEntity> SearchMemories(string tenantId, string keyword, int limit = 10)
        {
            // Contains becomes a substring LIKE match on Content; results are ranked by Importance
            // alone, without the LastAccessTime tie-breaker.
            return Orm.Select<AiMemoryEntity>()
                .Where(x => x.TenantId == tenantId && x.IsDeleted == false)
                .Where(x => x.Content.Contains(keyword))
                .OrderByDescending(x => x.Importance)
                .Take(limit)
                .ToList();
        }

        /// <summary>新增记忆</summary>
        public void AddMemory(AiMemoryEntity entity)
        {
            entity.Content = entity.Content.RemoveNonBmpChars();
            Orm.Insert(entity).ExecuteAffrows();
        }

        /// <summary>更新记忆的最后访问时间</summary>
        public void TouchMemory(Guid memoryId)
        {
            // Stamps local DateTime.Now, which lifts the memory above equally important ones in
            // GetMemories and delays its eviction.
            Orm.Update<AiMemoryEntity>()
                .Where(x => x.Id == memoryId)
                .Set(x => x.LastAccessTime, DateTime.Now)
                .ExecuteAffrows();
        }

        /// <summary>软删除记忆</summary>
        public void DeleteMemory(Guid memoryId)
        {
            Orm.Update<AiMemoryEntity>()
                .Where(x => x.Id == memoryId)
                .Set(x => x.IsDeleted, true)
                .ExecuteAffrows();
        }

        /// <summary>统计记忆数量</summary>
        public long GetMemoryCount(string tenantId)
        {
            return Orm.Select<AiMemoryEntity>()
                .Where(x => x.TenantId == tenantId && x.IsDeleted == false)
                .Count();
        }

        /// <summary>清理低重要度、久未访问的记忆（保留 N 条）</summary>
        public void EvictOldMemories(string tenantId, int keepCount = 50)
        {
            // Counts only non-deleted memories, so rows already evicted do not count toward
            // keepCount.
            var count = GetMemoryCount(tenantId);
            if (count <= keepCount) return;

            // Only the surplus is evicted, e.g. 73 active memories with keepCount 50 gives 23 to
            // remove.
            var toEvict = (int)(count - keepCount);
            // Ascending order picks the least important first and, among equal importance, the
            // longest unaccessed; only their ids are fetched.
            var oldMemories = Orm.Select<AiMemoryEntity>()
                .Where(x => x.TenantId == tenantId && x.IsDeleted == false)
                .OrderBy(x => x.Importance)
                .OrderBy(x => x.LastAccessTime)
                .Take(toEvict)
                .ToList(x => x.Id);

            if (oldMemories.Count > 0)
            {
                // Eviction is a soft delete through an IN list of the chosen ids, so the rows
                // remain in the table.
                Orm.Update<AiMemoryEntity>()
                    .Where(x => oldMemories.Contains(x.Id))
                    .Set(x => x.IsDeleted, true)
                    .ExecuteAffrows();
            }
        }
    }
}
