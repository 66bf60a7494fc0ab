/*
 * Data access for a per-tenant queue of download jobs whose rows move between the statuses
 * "pending", "success" and "failed". Callers page through and count the queue for display, fetch
 * pending rows to work on, then record each outcome by Id with one of the Mark methods. Each Mark
 * call increments RetryCount. ResetFailedToPending returns failed rows to the pending pool. Every
 * method except GetPagedAsync catches its own exceptions and returns an empty or zero result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 溯源下载队列（本地排队上传）数据访问层
    /// </summary>
    public class TraceDownloadQueueDal : BaseDal
    {
        /// <summary>
        /// 查询列表（分页、筛选）
        /// </summary>
        public async Task<(List<TraceDownloadQueueEntity> Items, long Total)> GetPagedAsync(
            string tenantId, string status, string billCode, string parentCode,
            DateTime? start, DateTime? end, int pageIndex, int pageSize)
        {
            // Blank filters are skipped. The end bound is inclusive, so a row stamped exactly at
            // end is kept.
            var query = Orm.Select<TraceDownloadQueueEntity>()
                .Where(x => x.TenantId == tenantId)
                .WhereIf(!string.IsNullOrWhiteSpace(status), x => x.DownloadStatus == status)
                .WhereIf(!string.IsNullOrWhiteSpace(billCode), x => x.BillCode.Contains(billCode))
                .WhereIf(!string.IsNullOrWhiteSpace(parentCode), x => x.ParentCode.Contains(parentCode))
                .WhereIf(start.HasValue, x => x.CreationTime >= start.Value)
                .WhereIf(end.HasValue, x => x.CreationTime <= end.Value);

            // The count runs on the filtered query before paging, so Total covers every matching
            // row, not just this page.
            var total = await query.CountAsync();
            var items = await query
                .OrderByDescending(x => x.CreationTime)
                .Page(pageIndex < 1 ? 1 : pageIndex, pageSize < 1 ? 20 : pageSize)
                .ToListAsync();
            return (items, total);
        }

        /// <summary>
        /// 状态统计：pending / success / failed（供队列页顶部标签计数）
        /// </summary>
        public (int pending, int success, int failed) GetStatusCounts(string tenantId)
        {
            try
            {
                // Counts rows per distinct DownloadStatus in one grouped query rather than one
                // query per status.
                var arr = Orm.Select<TraceDownloadQueueEntity>()
                    .Where(x => x.TenantId == tenantId)
                    .GroupBy(x => x.DownloadStatus)
                    .ToList(g => new { Status = g.Key, Cnt = g.Count() });
                var pending = 0; var success = 0; var failed = 0;
                foreach (var item in arr)
                {
                    // A null status is treated as empty, so it falls to the default branch.
                    switch (item.Status ?? "")
                    {
                        case "pending": pending = item.Cnt; break;
                        case "failed": failed = item.Cnt; break;
                        // Any status other than pending or failed is added into success. For
                        // example, groups pending=3, success=5 and another status=2 give (3, 7,
                        // 0).
                        default: success += item.Cnt; break;
                    }
                }
                return (pending, success, failed);
            }
            catch { return (0, 0, 0); }
        }
        /// <summary>
        /// 获取待处理的队列项
        /// </summary>
        /// <param name="tenantId">租户ID</param>
        /// <param name="startTime">开始时间（可选，用于过滤）</param>
        /// <param name="limit">最大数量，防止大数据集导致OOM</param>
        public List<TraceDownloadQueueEntity> GetPendingEntities(string tenantId, DateTime? startTime = null, int limit = 2000)
        {
            try
            {
                return Orm.Select<TraceDownloadQueueEntity>()
                    .Where(x => x.TenantId == tenantId && x.DownloadStatus == "pending")
                    .WhereIf(startTime.HasValue, x => (x.BillTime ?? x.CreationTime) >= startTime.Value)
                    .OrderBy(x => x.CreationTime)
                    .Limit(limit)
                    .ToList();
            }
            catch
            {
                // An empty list is returned on error, so callers cannot tell a failure from an
                // empty queue.
                return new List<TraceDownloadQueueEntity>();
            }
        }

        /// <summary>
        /// 按ID获取队列项
        /// </summary>
        public TraceDownloadQueueEntity GetById(string id, string tenantId)
        {
            try
            {
                // The tenant check stops an Id from another tenant from being returned.
                return Orm.Select<TraceDownloadQueueEntity>()
                    .Where(x => x.TenantId == tenantId && x.Id == id)
                    .First();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 批量重置失败项为待处理
        /// </summary>
        public int ResetFailedToPending(string tenantId)
        {
            try
            {
                // Raw SQL names the table directly and binds ?tid from the anonymous object. It
                // returns the number of rows changed and leaves RetryCount as it is.
                return Orm.Ado.ExecuteNonQuery(
                    "UPDATE qwx_trace_download_queue SET DownloadStatus = 'pending' " +
                    "WHERE TenantId = ?tid AND DownloadStatus = 'failed'",
                    new { tid = tenantId });
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 按ID标记成功
        /// </summary>
        public int MarkSuccessById(string id, int childCount, string result)
        {
            try
            {
                // The filter is by Id alone, with no tenant check. A return of 0 can mean either
                // no matching row or a caught exception.
                return Orm.Update<TraceDownloadQueueEntity>()
                    .Set(x => x.DownloadStatus, "success")
                    .Set(x => x.ChildCount, childCount)
                    .Set(x => x.DownloadResult, result)
                    .Set(x => x.DownloadTime, DateTime.Now)
                    .Set(x => x.RetryCount + 1)
                    .Where(x => x.Id == id)
                    .ExecuteAffrows();
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 按ID重置为待重试
        /// </summary>
        public int MarkPendingRetryById(string id, string error)
        {
            try
            {
                // The row returns to the pending pool, so GetPendingEntities will select it again.
                // The error text is kept in DownloadResult.
                return Orm.Update<TraceDownloadQueueEntity>()
                    .Set(x => x.DownloadStatus, "pending")
                    .Set(x => x.DownloadResult, error)
                    .Set(x => x.DownloadTime, DateTime.Now)
                    .Set(x => x.RetryCount + 1)
                    .Where(x => x.Id == id)
                    .ExecuteAffrows();
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 按ID标记失败
        /// </summary>
        public int MarkFailedById(string id, string error)
        {
            try
            {
                // A failed row stays out of GetPendingEntities until ResetFailedToPending moves it
                // back to pending.
                return Orm.Update<TraceDownloadQueueEntity>()
                    .Set(x => x.DownloadStatus, "failed")
                    .Set(x => x.DownloadResult, error)
                    .Set(x => x.DownloadTime, DateTime.Now)
                    .Set(x => x.RetryCount + 1)
                    .Where(x => x.Id == id)
                    .ExecuteAffrows();
            }
            catch
            {
                return 0;
            }
        }
    }
}
