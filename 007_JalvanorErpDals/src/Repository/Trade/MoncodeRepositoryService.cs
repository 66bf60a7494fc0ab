/*
 * Writes, clears and re-approves the trace-code rows of one order, and keeps a per-code status
 * table and the upload and download queues in step with them. Each public operation has an async
 * form and a blocking form that run the same steps, and every write goes through the caller's
 * IUnitOfWork without committing or rolling back. A save may first delete the order's old rows; it
 * then inserts the new ones, optionally fills the map table, syncs the new codes' last operation,
 * and asks the status service to recalculate codes that left the order. Approval, either forced at
 * save time or set later for a whole order, hands the affected rows to both enqueue services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FreeSql;
using Jalvanor.Erp.Dals.Repository.Inventory;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites;
using Mapster;

namespace Jalvanor.Erp.Dals.Repository.Trade
{
    /// <summary>
    /// 单据追溯码服务实现（MoncodeRepositoryService）。
    ///
    /// 【职责定位】
    ///   作为 `TradeMoncodeEntity` 唯一入口，提供：
    ///     1. 保存（OrderEdit / OrderReceive / 回抓覆盖 / 自动写入映射表）
    ///     2. 重算（把"该单据新增的码"的 LastOperationType / LastOperationTime 同步到状态表）
    ///     3. 整单审核状态批量同步（Order.AuditStatus 变化时，所有明细同步）；status=1(审核通过) 时自动入队上传
    ///   所有写操作均**基于传入的 FreeSql.IUnitOfWork 支持事务传播**，不自行 Commit / Rollback，
    ///   由调用方统一管理。
    ///
    /// 【为什么单独一个 Service 而不塞进 MonitorCode2RepositoryService】
    ///   - 单一职责：追溯码是 `trade_monCode`（单据表），与"职能库存"
    ///     `inventory_productRelationship_monitorCode2`（大表）**两张表数据语义完全不同**
    ///   - 字段不同：trade_monCode 含 Source (0/1/2/3/4) 和 AuditStatus，而职能库存是 0=入库 1=未出库 2=已出库
    ///   - 对外接口也不同：另外由调用方决定写哪张表，免得单据追溯码跟职能绑定在一起。
    /// </summary>
    public class MoncodeRepositoryService : IMoncodeRepositoryService
    {
        #region 私有字段

        /// <summary>
        /// Status-table service: SyncLastOperation stamps codes with this order's operation, and
        /// RecalcLastOperation re-derives the last operation for codes that no longer belong to an
        /// order; both run after the trade rows change, inside the same unit of work.
        /// </summary>
        private readonly IMoncodeStatusRepositoryService StatusRepo;
        /// <summary>
        /// Receives an order's approved rows, either from a save with ForceAuditStatus Approved or
        /// from UpdateAuditStatus with Approved.
        /// </summary>
        private readonly ITraceUploadEnqueueService UploadEnqueue;
        /// <summary>
        /// Always called right after UploadEnqueue, with the same keys and rows.
        /// </summary>
        private readonly ITraceDownloadEnqueueService DownloadEnqueue;
        #endregion

        #region 构造函数

        /// <summary>
        /// 初始化单据追溯码服务。
        /// </summary>
        public MoncodeRepositoryService(
            IMoncodeStatusRepositoryService statusRepo,
            ITraceUploadEnqueueService uploadEnqueue,
            ITraceDownloadEnqueueService downloadEnqueue)
        {
            // A null dependency fails at construction, not partway through a unit of work.
            StatusRepo = statusRepo ?? throw new ArgumentNullException(nameof(statusRepo));
            UploadEnqueue = uploadEnqueue ?? throw new ArgumentNullException(nameof(uploadEnqueue));
            DownloadEnqueue = downloadEnqueue ?? throw new ArgumentNullException(nameof(downloadEnqueue));
        }
        #endregion

        #region 保存入口

        /// <inheritdoc />
        public async Task SaveAsync(
            IUnitOfWork uow,
            IReadOnlyList<TradeMoncodeEntity> moncodes,
            MoncodeSaveOptions options)
        {
            // Throws for a null unit of work, null options, or a blank TenantId or OrderNo; the
            // same object comes back, and later steps read it as o.
            MoncodeSaveOptions o = ValidateArgs(uow, options);

            // 记录旧码 → 删除后需要回填的状态（删除模式下 old↔new 取差集）
            List<string> removedCodes = null;
            // Old codes are read before the delete, because afterwards the order's previous set is
            // gone. Tenant, order number and order type must all match, so rows with the same
            // number under another order type stay.
            if (o.DeleteMode == MoncodeDeleteMode.ByOrderNo)
            {
                List<string> oldCodes = await uow.Orm.Select<TradeMoncodeEntity>()
                    .Where(it => it.TenantId == o.TenantId
                              && it.OrderNo == o.OrderNo
                              && it.OrderType == o.OrderType)
                    .ToListAsync(it => it.MonCode);
                await uow.Orm.Delete<TradeMoncodeEntity>()
                    .Where(it => it.TenantId == o.TenantId
                              && it.OrderNo == o.OrderNo
                              && it.OrderType == o.OrderType)
                    .ExecuteAffrowsAsync();

                // Example: old rows A, B, C and new list B, D give removed A, C; B stays in the
                // order and D is new, so only A and C need their status recalculated.
                removedCodes = ResolveRemovedCodes(oldCodes, moncodes);
            }

            // The delete above runs before this check, so a null or empty list with ByOrderNo
            // clears the order; with DeleteMode None, an empty list does nothing after validation.
            if (moncodes == null || moncodes.Count == 0)
            {
                // 即使没有新码，删除后仍要把状态表里被影响到的码回填
                if (removedCodes != null && removedCodes.Count > 0)
                {
                    await StatusRepo.RecalcLastOperationAsync(uow, o.TenantId, removedCodes);
                }
                return;
            }

            // Entities are changed in place, so the caller's objects carry the normalized fields
            // after the call.
            NormalizeForInsert(moncodes, o);

            await uow.Orm.Insert<TradeMoncodeEntity>(moncodes.ToList()).ExecuteAffrowsAsync();

            if (o.WriteMap)
            {
                // Map rows are built from the inserted entities by Mapster. The upsert keys on
                // MonCode, GoodCode and BatchNo with IfExistsDoNothing, so an existing combination
                // keeps its row and only new combinations are added.
                List<TradeMoncodeMapEntity> mapList = Mapster.TypeAdapter.Adapt<List<TradeMoncodeMapEntity>>(moncodes);
                if (mapList.Count > 0)
                {
                    await uow.Orm.InsertOrUpdate<TradeMoncodeMapEntity>()
                        .IfExistsDoNothing()
                        .SetSource(mapList, it => new { it.MonCode, it.GoodCode, it.BatchNo })
                        .WithTransaction(uow.GetOrBeginTransaction(true))
                        .ExecuteAffrowsAsync();
                }
            }

            if (o.SyncStatus)
            {
                // Runs after the insert so the new rows exist when the status table is stamped
                // with this order's type and OperationTime; every code in the list is passed,
                // including codes the order already held.
                await StatusRepo.SyncLastOperationAsync(
                    uow,
                    o.TenantId,
                    moncodes.Select(m => m.MonCode),
                    o.OrderType,
                    o.OperationTime);
            }

            // 删除旧码后回填状态：找出既不属于本次新集也以前属于本单据的码，重算 LastOperation
            if (removedCodes != null && removedCodes.Count > 0)
            {
                // Removed codes never overlap the new list, so this recalculation cannot undo the
                // sync just made for the new codes.
                await StatusRepo.RecalcLastOperationAsync(uow, o.TenantId, removedCodes);
            }

            // 单据在保存时直接创建为已审核状态 → 立即补上 Upload/Download 追溯任务
            if (o.ForceAuditStatus == AuditStatus.Approved)
            {
                // By this point NormalizeForInsert has set every non-null entity to Approved, so
                // the enqueue services receive rows that already read as approved.
                UploadEnqueue.EnqueueIfNeeded(uow, o.TenantId, o.OrderNo, o.OrderType, moncodes);
                DownloadEnqueue.EnqueueIfNeeded(uow, o.TenantId, o.OrderNo, o.OrderType, moncodes);
            }
        }

        /// <inheritdoc />
        public void Save(
            IUnitOfWork uow,
            IReadOnlyList<TradeMoncodeEntity> moncodes,
            MoncodeSaveOptions options)
        {
            // Blocking form of SaveAsync with the same order of steps: delete and collect removed
            // codes, insert, map, sync, recalculate, enqueue. A change to one form must be made to
            // the other.
            MoncodeSaveOptions o = ValidateArgs(uow, options);

            // 记录旧码 → 删除后需要回填的状态（删除模式下 old↔new 取差集）
            List<string> removedCodes = null;
            if (o.DeleteMode == MoncodeDeleteMode.ByOrderNo)
            {
                List<string> oldCodes = uow.Orm.Select<TradeMoncodeEntity>()
                    .Where(it => it.TenantId == o.TenantId
                              && it.OrderNo == o.OrderNo
                              && it.OrderType == o.OrderType)
                    .ToList(it => it.MonCode);
                uow.Orm.Delete<TradeMoncodeEntity>()
                    .Where(it => it.TenantId == o.TenantId
                              && it.OrderNo == o.OrderNo
                              && it.OrderType == o.OrderType)
                    .ExecuteAffrows();

                removedCodes = ResolveRemovedCodes(oldCodes, moncodes);
            }

            if (moncodes == null || moncodes.Count == 0)
            {
                // 即使没有新码，删除后仍要把状态表里被影响到的码回填
                if (removedCodes != null && removedCodes.Count > 0)
                {
                    StatusRepo.RecalcLastOperation(uow, o.TenantId, removedCodes);
                }
                return;
            }

            NormalizeForInsert(moncodes, o);

            uow.Orm.Insert<TradeMoncodeEntity>(moncodes.ToList()).ExecuteAffrows();

            if (o.WriteMap)
            {
                List<TradeMoncodeMapEntity> mapList = Mapster.TypeAdapter.Adapt<List<TradeMoncodeMapEntity>>(moncodes);
                if (mapList.Count > 0)
                {
                    uow.Orm.InsertOrUpdate<TradeMoncodeMapEntity>()
                        .IfExistsDoNothing()
                        .SetSource(mapList, it => new { it.MonCode, it.GoodCode, it.BatchNo })
                        .WithTransaction(uow.GetOrBeginTransaction(true))
                        .ExecuteAffrows();
                }
            }

            if (o.SyncStatus)
            {
                StatusRepo.SyncLastOperation(
                    uow,
                    o.TenantId,
                    moncodes.Select(m => m.MonCode),
                    o.OrderType,
                    o.OperationTime);
            }

            // 删除旧码后回填状态：找出既不属于本次新集也以前属于本单据的码，重算 LastOperation
            if (removedCodes != null && removedCodes.Count > 0)
            {
                StatusRepo.RecalcLastOperation(uow, o.TenantId, removedCodes);
            }

            // 单据在保存时直接创建为已审核状态 → 立即补上 Upload/Download 追溯任务
            if (o.ForceAuditStatus == AuditStatus.Approved)
            {
                UploadEnqueue.EnqueueIfNeeded(uow, o.TenantId, o.OrderNo, o.OrderType, moncodes);
                DownloadEnqueue.EnqueueIfNeeded(uow, o.TenantId, o.OrderNo, o.OrderType, moncodes);
            }
        }
        #endregion

        #region 审核状态

        /// <inheritdoc />
        public async Task UpdateAuditStatusAsync(
            IUnitOfWork uow,
            string tenantId,
            string orderNo,
            OrderType orderType,
            AuditStatus status)
        {
            // A null unit of work throws, but a blank tenant or order number only skips.
            if (uow == null) throw new ArgumentNullException(nameof(uow));
            if (string.IsNullOrWhiteSpace(tenantId) || string.IsNullOrWhiteSpace(orderNo))
            {
                // 幂等：缺关键字段直接跳过，不抛异常
                return;
            }

            // Sets the status on every row of the order and type in one statement, whatever each
            // row held before; no matching rows is not an error.
            await uow.Orm.Update<TradeMoncodeEntity>()
                .Set(it => it.AuditStatus, status)
                .Where(it => it.TenantId == tenantId
                          && it.OrderNo == orderNo
                          && it.OrderType == orderType)
                .WithTransaction(uow.GetOrBeginTransaction(true))
                .ExecuteAffrowsAsync();

            // 状态切换到 1 时这批码变为启用 → 批量触发上传/下载任务
            if (status == AuditStatus.Approved)
            {
                // Rows are read back because this method receives no entities. Within the same
                // unit of work, the Approved filter matches the rows just updated, so the list is
                // the order's whole set for this type.
                List<TradeMoncodeEntity> enqueued = await uow.Orm.Select<TradeMoncodeEntity>()
                    .Where(it => it.TenantId == tenantId
                              && it.OrderNo == orderNo
                              && it.OrderType == orderType
                              && it.AuditStatus == AuditStatus.Approved)
                    .ToListAsync();

                // Any other status, such as Pending or Rejected, changes the rows only and
                // enqueues nothing.
                UploadEnqueue.EnqueueIfNeeded(uow, tenantId, orderNo, orderType, enqueued);
                DownloadEnqueue.EnqueueIfNeeded(uow, tenantId, orderNo, orderType, enqueued);
            }
        }

        /// <inheritdoc />
        public void UpdateAuditStatus(
            IUnitOfWork uow,
            string tenantId,
            string orderNo,
            OrderType orderType,
            AuditStatus status)
        {
            // Blocking form of UpdateAuditStatusAsync with the same checks, update and approval
            // enqueue.
            if (uow == null) throw new ArgumentNullException(nameof(uow));
            if (string.IsNullOrWhiteSpace(tenantId) || string.IsNullOrWhiteSpace(orderNo))
            {
                return;
            }

            uow.Orm.Update<TradeMoncodeEntity>()
                .Set(it => it.AuditStatus, status)
                .Where(it => it.TenantId == tenantId
                          && it.OrderNo == orderNo
                          && it.OrderType == orderType)
                .WithTransaction(uow.GetOrBeginTransaction(true))
                .ExecuteAffrows();

            if (status == AuditStatus.Approved)
            {
                List<TradeMoncodeEntity> enqueued = uow.Orm.Select<TradeMoncodeEntity>()
                    .Where(it => it.TenantId == tenantId
                              && it.OrderNo == orderNo
                              && it.OrderType == orderType
                              && it.AuditStatus == AuditStatus.Approved)
                    .ToList();

                UploadEnqueue.EnqueueIfNeeded(uow, tenantId, orderNo, orderType, enqueued);
                DownloadEnqueue.EnqueueIfNeeded(uow, tenantId, orderNo, orderType, enqueued);
            }
        }
        #endregion

        #region 删除

        /// <inheritdoc />
        public async Task DeleteByOrderAsync(
            IUnitOfWork uow,
            string tenantId,
            string orderNo,
            OrderType? orderType)
        {
            if (uow == null) throw new ArgumentNullException(nameof(uow));
            if (string.IsNullOrWhiteSpace(tenantId) || string.IsNullOrWhiteSpace(orderNo)) return;

            // 先抓出受影响的码列表，便于删除后回填它们的"最后操作"状态
            List<string> codes = await uow.Orm.Select<TradeMoncodeEntity>()
                .Where(it => it.TenantId == tenantId && it.OrderNo == orderNo)
                .WhereIf(orderType.HasValue, it => it.OrderType == orderType.Value)
                .ToListAsync(it => it.MonCode);
            // With no rows there is nothing to delete or recalculate, so the method stops before
            // the delete. When orderType is null, both the select and the delete cover the order
            // number under every order type.
            if (codes.Count == 0) return;

            await uow.Orm.Delete<TradeMoncodeEntity>()
                .Where(it => it.TenantId == tenantId && it.OrderNo == orderNo)
                .WhereIf(orderType.HasValue, it => it.OrderType == orderType.Value)
                .ExecuteAffrowsAsync();

            // Recalculation runs after the delete so the status service no longer sees this
            // order's rows; a code held under several order types appears once per row.
            await StatusRepo.RecalcLastOperationAsync(uow, tenantId, codes);
        }
        #endregion

        #region 回抓增量追加

        /// <inheritdoc />
        public async Task<int> AppendDownloadedChildCodesAsync(
            IUnitOfWork uow,
            string tenantId,
            string orderNo,
            DateTime operationTime,
            IReadOnlyList<TradeMoncodeEntity> childMoncodes)
        {
            if (uow == null) throw new ArgumentNullException(nameof(uow));
            // Returns 0 without writing for a blank tenant or order number, or for a null or empty
            // list.
            if (string.IsNullOrWhiteSpace(tenantId) || string.IsNullOrWhiteSpace(orderNo)) return 0;
            if (childMoncodes == null || childMoncodes.Count == 0) return 0;

            // 按 MonCode 去重（不同料号可能存在相同码，这里本地去重避免多次执行插入报错）
            List<TradeMoncodeEntity> distinct = childMoncodes
                .Where(m => m != null && !string.IsNullOrWhiteSpace(m.MonCode))
                .GroupBy(m => m.MonCode)
                .Select(g => g.First())
                .ToList();
            // Example: codes A, A, B and one blank code reduce to A, B; the first A wins, so its
            // fields, including ParentCode, are the ones kept.
            if (distinct.Count == 0) return 0;

            // 归一化：本次下载来的行统一视为 OrderType=3（下载）、挂到同一张单
            foreach (TradeMoncodeEntity m in distinct)
            {
                // Every kept row is forced onto this order as DownloadChile and Approved, whatever
                // type or status it arrived with.
                if (m.Id == Guid.Empty) m.Id = Guid.NewGuid();
                m.OrderType = OrderType.DownloadChile;
                m.OrderNo = orderNo;
                m.OrderTime = operationTime;
                m.AuditStatus = AuditStatus.Approved;
            }

            List<string> allCodes = distinct.Select(m => m.MonCode).ToList();

            // 先查出本租户已存在的码，排除后仅插入"真正新增"的码（避免主键冲突）
            List<string> existingCodes = await uow.Orm.Select<TradeMoncodeEntity>()
                .Where(it => it.TenantId == tenantId && allCodes.Contains(it.MonCode))
                .ToListAsync(it => it.MonCode);
            // A code already present in this tenant under any order or type counts as existing, so
            // it is skipped and not moved onto this order.
            HashSet<string> existingSet = new HashSet<string>(existingCodes, StringComparer.Ordinal);

            // Example: distinct A, B with A already stored leaves only B to insert, and the method
            // returns 1.
            List<TradeMoncodeEntity> newCodes = distinct.Where(m => !existingSet.Contains(m.MonCode)).ToList();

            if (newCodes.Count > 0)
            {
                await uow.Orm.Insert<TradeMoncodeEntity>(newCodes)
                    .WithTransaction(uow.GetOrBeginTransaction(true))
                    .ExecuteAffrowsAsync();
            }

            // 若挂了"父容器码"，把本单已有的码补上 ParentCode（只写为空的记录）
            string parentCode = distinct.Select(m => m.ParentCode).FirstOrDefault(pc => !string.IsNullOrWhiteSpace(pc));
            // The parent is the first non-blank ParentCode among the kept rows. The update fills
            // only rows of this order with type DownloadChile whose ParentCode is null or empty,
            // so a parent already set is never overwritten, and existing rows of other orders are
            // left alone.
            if (!string.IsNullOrWhiteSpace(parentCode) && existingSet.Count > 0)
            {
                await uow.Orm.Update<TradeMoncodeEntity>()
                    .Set(it => it.ParentCode, parentCode)
                    .Where(it => it.TenantId == tenantId
                              && it.OrderNo == orderNo
                              && it.OrderType == OrderType.DownloadChile
                              && allCodes.Contains(it.MonCode)
                              && (it.ParentCode == null || it.ParentCode == ""))
                    .WithTransaction(uow.GetOrBeginTransaction(true))
                    .ExecuteAffrowsAsync();
            }

            // 同步映射表：按 MonCode 仅插新码，已存在的码不做改动
            List<TradeMoncodeMapEntity> mapList = Mapster.TypeAdapter.Adapt<List<TradeMoncodeMapEntity>>(distinct);
            // Unlike a save, this upsert keys on MonCode alone, so a code with an existing map row
            // keeps it even when its goods code or batch differ.
            if (mapList.Count > 0)
            {
                await uow.Orm.InsertOrUpdate<TradeMoncodeMapEntity>()
                    .IfExistsDoNothing()
                    .SetSource(mapList, it => new { it.MonCode })
                    .WithTransaction(uow.GetOrBeginTransaction(true))
                    .ExecuteAffrowsAsync();
            }

            // 同步全部码的状态，保证 LastOperationType 与本次回抓一致
            await StatusRepo.SyncLastOperationAsync(uow, tenantId, allCodes, OrderType.DownloadChile, operationTime);

            // Counts only the inserted trade rows; the status sync above covers every kept code,
            // existing ones included.
            return newCodes.Count;
        }
        #endregion

        #region 私有辅助
        /// <summary>
        /// 删除场景下计算需要回填状态的码集合。
        /// 语义：「该单据原来有的码」-「本次仍会指向的码」= 删除后应从最后一次操作回退到别处，由 StatusRepo 去查下一跳。
        /// </summary>
        /// <param name="oldCodes">DeleteByOrderNo DELETE 之前查出的原始码</param>
        /// <param name="moncodes">本次写入的新码（为空表示本次只清理、不写入）</param>
        /// <returns>需要重算状态的码列表，原始码为空时返回 null</returns>
        private static List<string> ResolveRemovedCodes(List<string> oldCodes, IReadOnlyList<TradeMoncodeEntity> moncodes)
        {
            // Returns null when the order had no rows, and callers check for both null and a zero
            // count. When rows exist, the result can still be empty if every old code is in the
            // new list.
            if (oldCodes == null || oldCodes.Count == 0) return null;

            // Codes are compared with ordinal equality, so codes that differ only in case count as
            // different; null entities and blank codes are ignored.
            HashSet<string> newCodes = moncodes == null
                ? new HashSet<string>(StringComparer.Ordinal)
                : new HashSet<string>(moncodes.Where(m => m != null && !string.IsNullOrWhiteSpace(m.MonCode)).Select(m => m.MonCode), StringComparer.Ordinal);

            // Distinct drops a code that appeared in several old rows.
            List<string> removed = oldCodes.Where(c => !string.IsNullOrWhiteSpace(c) && !newCodes.Contains(c))
                                           .Distinct(StringComparer.Ordinal)
                                           .ToList();
            return removed;
        }

        /// <summary>调用前置校验</summary>
        private static MoncodeSaveOptions ValidateArgs(
            IUnitOfWork uow,
            MoncodeSaveOptions options)
        {
            if (uow == null) throw new ArgumentNullException(nameof(uow));
            if (options == null) throw new ArgumentNullException(nameof(options));
            // Only tenant and order number are checked; OrderType and OperationTime pass with
            // whatever values they hold, defaults included.
            if (string.IsNullOrWhiteSpace(options.TenantId)) throw new ArgumentException("MoncodeSaveOptions.TenantId 不能为空", nameof(options));
            if (string.IsNullOrWhiteSpace(options.OrderNo)) throw new ArgumentException("MoncodeSaveOptions.OrderNo 不能为空", nameof(options));
            return options;
        }

        /// <summary>补齐每条 Moncode 的默认字段（Id / 订单方向 / 订单号 / 订单时间）；指定了审核状态时一并覆盖</summary>
        private static void NormalizeForInsert(
            IReadOnlyList<TradeMoncodeEntity> moncodes,
            MoncodeSaveOptions o)
        {
            foreach (TradeMoncodeEntity m in moncodes)
            {
                // Null entries are skipped; an Id the caller supplied is kept, and a new one is
                // generated only when it is empty.
                if (m == null) continue;
                if (m.Id == Guid.Empty) m.Id = Guid.NewGuid();
                // Order type, number and time are always overwritten, so all rows of one save
                // share them. AuditStatus is replaced only when ForceAuditStatus has a value;
                // otherwise each entity keeps its own.
                m.OrderType = o.OrderType;
                m.OrderNo = o.OrderNo;
                m.OrderTime = o.OperationTime;
                if (o.ForceAuditStatus.HasValue)
                {
                    m.AuditStatus = o.ForceAuditStatus.Value;
                }
            }
        }
        #endregion
    }
}
