/*
 * Handles a tenant's stocktake orders in three ways: it deletes an unaudited order, it snapshots
 * stock batches into detail rows, and it submits the first count. Detail rows belong to a main
 * order only through a matching OrderNo, so each detail read, update or delete filters on
 * main.OrderNo. ExpandStockSnapshotAsync picks batches by inventory type and keeps one batch per
 * good, batch and IsChaiLing key. It replaces the order's existing details and marks expansion
 * complete. SubmitInitialCountAsync then marks untouched rows as skipped. It either locks the
 * order or opens a child recount order holding the counted rows that differ.
 */
using FreeSql;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Dals
{
    public partial class TradeInventoryDal : BaseDal<TradeInventoryMainEntity>
    {
        /// <summary>
        /// 删除盘点单（物理删除 main + 所有 detail）
        /// </summary>
        public bool DeleteInventoryMain(BaseDeleteParam input)
        {
            // A null parameter fails at once, before any query runs.
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }
            // The order is looked up within the caller's tenant. If it is missing there, the
            // method returns false instead of throwing.
            var main = Orm.Select<TradeInventoryMainEntity>().UseTenant(input)
                .Where(it => it.Id == input.Id).ToOne();
            if (main == null)
            {
                return false;
            }
            // 审核锁定：已审核盘点单不允许删除
            if (main.AuditStatus == AuditStatus.Audited)
            {
                throw new Exception($"已审核的盘点单不允许删除，单号：{main.OrderNo}");
            }
            // Details are deleted first, then the main row, inside one unit of work. If either
            // delete throws, both are rolled back, so neither is kept on its own.
            using (var uow = Orm.CreateUnitOfWork())
            {
                try
                {
                    uow.Orm.Delete<TradeInventoryDetailEntity>().UseTenant(input)
                        .Where(it => it.OrderNo == main.OrderNo)
                        .ExecuteAffrows();
                    int affected = uow.Orm.Delete<TradeInventoryMainEntity>().UseTenant(input)
                        .Where(it => it.Id == input.Id)
                        .ExecuteAffrows();
                    uow.Commit();
                    // The result reflects only the main-row delete. An order with no detail rows
                    // still returns true once its main row is removed.
                    return affected > 0;
                }
                catch
                {
                    // The original exception is rethrown after rollback, so callers see the real
                    // cause.
                    uow.Rollback();
                    throw;
                }
            }
        }

        // ============ 主表快照与复盘单生成 ============

        /// <summary>
        /// 主表日结快照（展开库存明细）：从库存批次表按条件生成盘点明细快照。
        /// 同一 (GoodCode + BatchNo + IsChaiLing) 同时挂多个供应商时只取一条，并记 MultiSupplierBatchWarning。
        /// </summary>
        [Transaction]
        public virtual async Task<ExpandResultDto> ExpandStockSnapshotAsync(ExpandStockParam input)
        {
            // All reads and writes go through the unit of work's ORM, so they share that unit of
            // work.
            var fsql = Uow.FreeSqlUnitOfWork.Orm;

            var main = await fsql.Select<TradeInventoryMainEntity>().UseTenant(input)
                .Where(m => m.Id == input.MainId)
                .FirstAsync();
            // Unlike DeleteInventoryMain, a missing order throws here rather than returning a
            // failure value.
            if (main == null)
                throw new Exception($"未找到盘点单: {input.MainId}");

            // 盘点类型决定初始展开的子集
            var q = fsql.Select<GoodsBatchEntity>()
                .UseTenant(input);

            // The filter uses input.InventoryType, not the stored type on main. Types without a
            // case, and category or location types with a blank filter, keep every batch of the
            // tenant.
            switch (input.InventoryType)
            {
                case InventoryTypeEnum.ABC:
                    // ABC keeps batches that still hold stock or have never been checked.
                    q = q.Where(b => b.StockQuantity > 0 || b.LatelyChkTime == null);
                    break;
                case InventoryTypeEnum.SpecialCategory:
                    if (!string.IsNullOrWhiteSpace(input.CategoryFilter))
                    {
                        // The filter is split on commas and trimmed, so "1, 2" becomes "1" and
                        // "2". These are compared with GoodType.ToString(). If no goods match,
                        // catCodes is empty and no batch is selected.
                        var cats = input.CategoryFilter.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
                        var catCodes = await fsql.Select<GoodsBaseinfoEntity>().UseTenant(input)
                            .Where(g => cats.Contains(g.GoodType.ToString()))
                            .ToListAsync(g => g.GoodCode);
                        q = q.Where(b => catCodes.Contains(b.GoodCode));
                    }
                    break;
                case InventoryTypeEnum.CyclingSample:
                    {
                        var thresholdDays = input.CycleThresholdDays ?? 30;
                        // The window defaults to 30 days. With 30, a batch last checked 10 days
                        // ago is left out, while one checked 45 days ago or never is included.
                        var threshold = DateTime.Now.AddDays(-thresholdDays);
                        // 上次抽盘距今 < 阈值 跳过；无记录纳入
                        q = q.Where(b => b.LatelyChkTime == null || b.LatelyChkTime < threshold);
                    }
                    break;
                case InventoryTypeEnum.LocationCov:
                    if (!string.IsNullOrWhiteSpace(input.LocationFilter))
                    {
                        // Each prefix is matched with StartsWith, so "A1" matches shelf "A1-03".
                        // The lookup yields good codes, so every batch of a good with any matching
                        // shelf is taken.
                        var prefixes = input.LocationFilter.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        // 通过库位关系表反查品种
                        var locCodes = await fsql.Select<BatchShelfRelationEntity>().UseTenant(input)
                            .Where(r => prefixes.Any(p => r.ShelfCode.StartsWith(p)))
                            .ToListAsync(r => r.GoodCode);
                        q = q.Where(b => locCodes.Contains(b.GoodCode));
                    }
                    break;
            }

            // Batches are loaded into memory. The warning and dedup groupings below treat a null
            // BatchNo as "", so null and empty batch numbers fall into one group. For example, two
            // rows for the same good and batch "B1" from suppliers S1 and S2 give one warning
            // listing both, and only the first row in query order is kept.
            var batches = await q.ToListAsync();

            // 识别多供应商同批次
            var multiWarnings = batches
                .GroupBy(b => new { b.GoodCode, BatchNo = b.BatchNo ?? "", b.IsChaiLing })
                .Where(g => g.Count() > 1)
                .Select(g => new MultiSupplierBatchWarning
                {
                    GoodCode = g.Key.GoodCode,
                    BatchNo = g.Key.BatchNo,
                    IsChaiLing = g.Key.IsChaiLing,
                    Suppliers = g.Select(x => new SupplierCandidate
                    {
                        SupplierId = x.SupplierId ?? string.Empty,
                        SupplierName = x.SupplierName ?? string.Empty,
                        StockQuantity = x.StockQuantity,
                        CostPrice = x.CostPrice
                    }).ToList()
                })
                .ToList();

            // 业务方策略：每个 (GoodCode + BatchNo + IsChaiLing) 取一条
            var grouped = batches
                .GroupBy(b => new { b.GoodCode, BatchNo = b.BatchNo ?? "", b.IsChaiLing })
                .Select(g => g.First())
                .ToList();

            // 清空已有 detail 并批量插入
            await fsql.Delete<TradeInventoryDetailEntity>().UseTenant(input)
                .Where(d => d.OrderNo == main.OrderNo)
                .ExecuteAffrowsAsync();

            // Each kept batch becomes a Pending row. PreQuantity takes the book stock, and
            // AfterQuantity starts at 0 until counted. Both rounds are set to the order's current
            // round.
            var details = grouped.Select(b => new TradeInventoryDetailEntity
            {
                Id = Guid.NewGuid(),
                OrderNo = main.OrderNo,
                GoodCode = b.GoodCode,
                BatchNo = b.BatchNo,
                IsChaiLing = b.IsChaiLing,
                SupplierId = b.SupplierId,
                MftDate = b.MftDate,
                UsefulDate = b.UsefulDate,
                PreQuantity = b.StockQuantity,
                AfterQuantity = 0,
                CostPrice = b.CostPrice,
                CountStatus = CountStatus.Pending,
                Round = main.InventoryRound,
                LastModifyRound = main.InventoryRound
            }).ToList();

            // Chunks hold at least 100 rows. A BatchSize of 0 gives 100, so 250 rows insert as
            // 100, 100 and 50.
            var batchSize = Math.Max(100, input.BatchSize);
            int inserted = 0;
            for (int i = 0; i < details.Count; i += batchSize)
            {
                var chunk = details.Skip(i).Take(batchSize).ToList();
                // The inserted total sums the affected-row counts of every chunk, and this total
                // is reported as ExpandedRows.
                inserted += await fsql.Insert<TradeInventoryDetailEntity>(chunk).ExecuteAffrowsAsync();
            }

            // Expansion is marked complete only after the old details are deleted and all chunks
            // are inserted.
            await fsql.Update<TradeInventoryMainEntity>().UseTenant(input)
                .Set(m => m.ExpansionProgress, 100)
                .Set(m => m.ExpansionStatus, "Completed")
                .Where(m => m.Id == input.MainId)
                .ExecuteAffrowsAsync();

            // SkippedGoods counts batches dropped by dedup. For example, 10 batches collapsing
            // into 7 groups gives 3.
            return new ExpandResultDto
            {
                MainId = input.MainId,
                ExpandedRows = inserted,
                SkippedGoods = batches.Count - grouped.Count,
                MultiSupplierWarnings = multiWarnings,
                Message = $"已展开 {inserted} 行批次明细"
            };
        }

        /// <summary>
        /// 提交初盘：
        /// 1) SkipPolicy=BookAsSkip 把未盘点行写为 ManualSkiped
        /// 2) 存在差异则自动生成复盘子单
        /// 3) 更新主表 InventoryStatus
        /// </summary>
        [Transaction]
        public virtual async Task<SubmitInventoryResult> SubmitInitialCountAsync(SubmitInventoryParam input)
        {
            var fsql = Uow.FreeSqlUnitOfWork.Orm;

            var main = await fsql.Select<TradeInventoryMainEntity>().UseTenant(input)
                .Where(m => m.Id == input.MainId)
                .FirstAsync();
            if (main == null)
                throw new Exception($"未找到盘点单: {input.MainId}");

            // Only WaitingRecount is refused. An order in any other status, Locked included, can
            // be submitted again.
            if (main.InventoryStatus == InventoryStatus.WaitingRecount)
                throw new Exception($"盘点单已提交，正在等待复盘，单号：{main.OrderNo}");

            // Any policy other than BookAsSkip marks the untouched rows ServerSkiped.
            var targetStatus = input.SkipPolicy == SkipPolicyEnum.BookAsSkip
                ? CountStatus.ManualSkiped
                : CountStatus.ServerSkiped;

            // Only rows still Pending change. Rows already counted or skipped keep their status,
            // and skippedRows reports how many rows this call changed.
            var skippedRows = await fsql.Update<TradeInventoryDetailEntity>().UseTenant(input)
                .Set(d => d.CountStatus, targetStatus)
                .Where(d => d.OrderNo == main.OrderNo && (int)d.CountStatus == (int)CountStatus.Pending)
                .ExecuteAffrowsAsync();

            // 差异统计
            var details = await fsql.Select<TradeInventoryDetailEntity>().UseTenant(input)
                .Where(d => d.OrderNo == main.OrderNo)
                .ToListAsync();

            // Only Counted rows can count as differences. Skipped rows are never counted, whatever
            // their quantities.
            int diffRows = details.Count(d =>
                d.CountStatus == CountStatus.Counted && d.AfterQuantity != d.PreQuantity);

            if (diffRows == 0)
            {
                // With no differences, the order is locked and its totals are written. No child
                // order is created.
                await fsql.Update<TradeInventoryMainEntity>().UseTenant(input)
                    .Set(m => m.InventoryStatus, InventoryStatus.Locked)
                    .Set(m => m.TotalCountedItems, details.Count(d => d.CountStatus == CountStatus.Counted))
                    .Set(m => m.TotalDiffRows, 0)
                    .Where(m => m.Id == input.MainId)
                    .ExecuteAffrowsAsync();

                return new SubmitInventoryResult
                {
                    InventoryStatus = InventoryStatus.Locked,
                    DiffRows = 0,
                    SkippedRows = skippedRows
                };
            }

            // 生成复盘子单：取所有 CountStatus=Counted 且 After≠Pre 的行
            var childId = Guid.NewGuid();
            // The child order number is the parent number plus the next round. For example, parent
            // "A" in round 1 gives "A-R2". A parent already waiting for its recount is refused
            // above, so no second child with the same number is made.
            var childOrderNo = $"{main.OrderNo}-R{main.InventoryRound + 1}";
            // The child copies the parent's settings with the round raised by one. It keeps the
            // parent Id as a string and starts in Progress for the recount.
            var child = new TradeInventoryMainEntity
            {
                Id = childId,
                OrderNo = childOrderNo,
                OrderTime = DateTime.Now,
                OrderType = Models.Common.Enums.OrderType.InventoryAdjustment,
                InventoryType = main.InventoryType,
                InventoryStatus = InventoryStatus.Progress,
                ParentInventoryId = main.Id.ToString(),
                InventoryRound = main.InventoryRound + 1,
                IsBlindMode = main.IsBlindMode,
                RecountBy = main.RecountBy,
                TraceCodeRequired = main.TraceCodeRequired,
                GspCategoryTag = main.GspCategoryTag,
                ResponsiblePersonId = main.ResponsiblePersonId,
                Remark = $"自父单 {main.OrderNo} 生成的第 {main.InventoryRound + 1} 轮复盘",
                RowVersion = 0
            };

            await fsql.Insert<TradeInventoryMainEntity>(child).ExecuteAffrowsAsync();

            // 抓必盘差异行复制到子单（保留 PreQuantity，AfterQuantity 清零由复盘人输入）
            var reCountRows = details
                .Where(d => d.CountStatus == CountStatus.Counted && d.AfterQuantity != d.PreQuantity)
                .Select(d => new TradeInventoryDetailEntity
                {
                    Id = Guid.NewGuid(),
                    OrderNo = childOrderNo,
                    GoodCode = d.GoodCode,
                    BatchNo = d.BatchNo,
                    IsChaiLing = d.IsChaiLing,
                    SupplierId = d.SupplierId,
                    MftDate = d.MftDate,
                    UsefulDate = d.UsefulDate,
                    PreQuantity = d.PreQuantity,
                    AfterQuantity = 0,
                    CostPrice = d.CostPrice,
                    CountStatus = CountStatus.Pending,
                    Round = main.InventoryRound + 1,
                    LastModifyRound = main.InventoryRound + 1,
                    LocationCode = d.LocationCode
                })
                .ToList();

            // The recount rows use the same predicate as diffRows, so their count equals diffRows,
            // which is above zero here. Each row keeps the parent's PreQuantity and LocationCode,
            // resets AfterQuantity to 0 and starts again as Pending.
            if (reCountRows.Count > 0)
            {
                await fsql.Insert<TradeInventoryDetailEntity>(reCountRows).ExecuteAffrowsAsync();
            }

            // The parent waits for its recount with one open child. Its totals are recorded from
            // this submission.
            await fsql.Update<TradeInventoryMainEntity>().UseTenant(input)
                .Set(m => m.InventoryStatus, InventoryStatus.WaitingRecount)
                .Set(m => m.TotalDiffRows, diffRows)
                .Set(m => m.TotalCountedItems, details.Count(d => d.CountStatus == CountStatus.Counted))
                .Set(m => m.ParentWaitingCount, 1)
                .Where(m => m.Id == input.MainId)
                .ExecuteAffrowsAsync();

            // The result returns the child's id and order number so the caller can open the
            // recount.
            return new SubmitInventoryResult
            {
                InventoryStatus = InventoryStatus.WaitingRecount,
                DiffRows = diffRows,
                SkippedRows = skippedRows,
                RecountChildId = childId,
                RecountChildOrderNo = childOrderNo
            };
        }
    }
}
