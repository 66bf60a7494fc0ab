/*
 * Builds pending download-queue rows for the trace codes of an AtBuyin bill, inside the unit of
 * work that commits the bill. EnqueueIfNeeded keeps only codes that IsParentPackage accepts and
 * collapses duplicate codes. It then skips any tenant and bill that is already queued and inserts
 * one row per remaining code, returning the number of rows written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FreeSql;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals.Repository.Trade
{
    /// <summary>
    /// 追溯下载队列服务 —— 在单据提交的同一事务里为采购单生成下载待发任务。
    /// </summary>
    public class TraceDownloadEnqueueService : ITraceDownloadEnqueueService
    {
        public int EnqueueIfNeeded(
            IUnitOfWork uow,
            string tenantId,
            string orderNo,
            OrderType orderType,
            IReadOnlyList<TradeMoncodeEntity> moncodes)
        {
            if (uow == null) throw new ArgumentNullException(nameof(uow));
            // A blank tenant or bill number returns 0 without touching the database.
            if (string.IsNullOrWhiteSpace(tenantId) || string.IsNullOrWhiteSpace(orderNo))
                return 0;

            // 只有采购单(3)需要下载逐层码
            if (orderType != OrderType.AtBuyin) return 0;

            // 只取父级包装，按追溯码去重
            var list = moncodes?
                .Where(m => m != null && !string.IsNullOrWhiteSpace(m.MonCode) && IsParentPackage(m))
                .GroupBy(m => m.MonCode)
                .Select(g => g.First())
                .ToList() ?? new List<TradeMoncodeEntity>();

            // If no code qualifies, nothing is queued and the existence query is never run.
            if (list.Count == 0) return 0;

            // 幂等：该租户+单据号已有队列记录则不重复
            var existed = uow.Orm.Select<TraceDownloadQueueEntity>()
                .Where(q => q.TenantId == tenantId && q.BillCode == orderNo)
                .Any();
            // The check is per tenant and bill only, so a later call for the same bill adds
            // nothing even if its code list differs.
            if (existed) return 0;

            var now = DateTime.Now;
            var records = list.Select(mc => 
            {
                // A code with no order time falls back to the shared timestamp taken above. A
                // missing good code, batch or list id becomes an empty string.
                var queueEntity = new TraceDownloadQueueEntity
                {
                    Id = Guid.NewGuid().ToString(),
                    TenantId = tenantId,
                    OrderNo = orderNo,
                    BillCode = orderNo,
                    OrderType = OrderType.AtBuyin,
                    ParentCode = mc.MonCode,
                    GoodCode = mc.GoodCode ?? string.Empty,
                    BatchNo = mc.BatchNo ?? string.Empty,
                    ListId = mc.ListId ?? string.Empty,
                    BillTime = mc.OrderTime ?? now,
                    PhysicType = 3,
                    DownloadStatus = "pending",
                    ChildCount = 0,
                    RetryCount = 0,
                    CreationTime = now
                };
                return queueEntity;
            }).ToList();

            // The insert joins the unit of work's transaction, starting one if none is open, so
            // the queue rows commit or roll back together with the bill.
            uow.Orm.Insert(records)
                .WithTransaction(uow.GetOrBeginTransaction(true))
                .ExecuteAffrows();

            return records.Count;
        }

        /// <summary>
        /// 是否为父级包装：码级别 >= 2 直接入队；码级别为 1 且数量 <= 1 时跳过；其余入队。
        /// </summary>
        private static bool IsParentPackage(TradeMoncodeEntity m)
        {
            // For example, CodeLevel "2" is queued, "1" with quantity 1 is skipped, and "1" with
            // quantity 6 is queued. A null or non-numeric level reads as 0, so it is queued.
            var lv = int.TryParse(m.CodeLevel, out var l) ? l : 0;

            if (lv >= 2) return true;

            if (lv == 1 && m.Quantity <= 1) return false;

            return true;
        }
    }
}
