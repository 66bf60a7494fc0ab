/*
 * Freezes stock for an inventory count by copying the current quantity and cost of each goods
 * batch into snapshot rows under the count's order number, then recording the freeze policy and
 * start time on the count. Thawing stamps ThawedAt on the order's open snapshots and sets the
 * count's FreezeEndTime. Snapshot rows whose ThawedAt is null are the shared state: IsFrozenAsync
 * tests them per goods code, batch and IsChaiLing flag, and GetSnapshotAsync lists them.
 * FreezeAsync and ThawAsync write through the unit of work's ORM, while the two read methods query
 * OrmDb.Instance.
 */
using FreeSql;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Dals.Repository.Trade
{
    public class InventorySnapshotRepository : IInventorySnapshotRepository
    {
        private readonly IJalvanorUnitOfWork Uow;
        private readonly IRepositoryBase<TradeInventorySnapshotEntity> SnapshotRepo;

        public InventorySnapshotRepository(IJalvanorUnitOfWork uow, IRepositoryBase<TradeInventorySnapshotEntity> snapshotRepo)
        {
            // A missing dependency fails at construction rather than at the first freeze or thaw.
            Uow = uow ?? throw new ArgumentNullException(nameof(uow));
            SnapshotRepo = snapshotRepo ?? throw new ArgumentNullException(nameof(snapshotRepo));
        }

        [Transaction]
        public virtual async Task<int> FreezeAsync(FreezeInventoryParam input)
        {
            // With policy None nothing is queried or written, so the count's record keeps its
            // current freeze fields.
            if (input.Policy == FreezePolicyEnum.None) return 0;

            var fsql = Uow.FreeSqlUnitOfWork.Orm;
            // One timestamp serves as ThawedAt for the earlier snapshots, FrozenAt for the new
            // ones and FreezeStartTime, so the three line up exactly.
            var now = DateTime.Now;

            // 1. 取主表（拿 OrderNo 用于 snapshot）
            var main = await fsql.Select<TradeInventoryMainEntity>()
                .UseTenant(input)
                .Where(m => m.Id == input.MainId)
                .FirstAsync();
            if (main == null) throw new Exception($"未找到盘点单: {input.MainId}");

            // 2. 取冻结范围的批次（全范围或按分类过滤）
            var q = fsql.Select<GoodsBatchEntity>().UseTenant(input);
            // Filtering applies only to ByCategory with a non-blank filter; ByCategory with a
            // blank filter snapshots every batch, as a full freeze does.
            if (input.Policy == FreezePolicyEnum.ByCategory && !string.IsNullOrWhiteSpace(input.CategoryFilter))
            {
                // For example, "3, 5,,7" gives ["3","5","7"]: empty entries are dropped and spaces
                // trimmed, and each is compared with GoodType.ToString().
                var cats = input.CategoryFilter.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                                                .Select(s => s.Trim()).ToArray();
                var goodCodesInCats = await fsql.Select<GoodsBaseinfoEntity>()
                    .UseTenant(input)
                    .Where(g => cats.Contains(g.GoodType.ToString()))
                    .ToListAsync(g => g.GoodCode);
                // If no goods match the categories, the list is empty, no batch qualifies, and the
                // method returns 0 at the count check below.
                q = q.Where(b => goodCodesInCats.Contains(b.GoodCode));
            }
            var batches = await q.ToListAsync();

            // 3. 级联解冻该单据已冻结但未解冻的快照（同单重新冻结）
            await fsql.Update<TradeInventorySnapshotEntity>()
                .UseTenant(input)
                .Set(x => x.ThawedAt, now)
                .Where(x => x.OrderNo == main.OrderNo && x.ThawedAt == null)
                .ExecuteAffrowsAsync();

            // 4. 批量写入快照
            var snapshots = batches.Select(b => new TradeInventorySnapshotEntity
            {
                OrderNo     = main.OrderNo,
                GoodCode    = b.GoodCode,
                BatchNo     = b.BatchNo ?? string.Empty,
                IsChaiLing  = b.IsChaiLing,
                SnapshotQty = b.StockQuantity,
                SnapshotCost = b.CostPrice,
                FrozenAt    = now,
                ThawedAt    = null
            }).ToList();

            // The earlier open snapshots of this order are already thawed by now, so an empty
            // scope ends the previous freeze but leaves the count's policy and start time
            // unchanged.
            if (snapshots.Count == 0) return 0;

            int inserted = 0;
            const int batchSize = 500;
            // Rows go in chunks of 500; for example, 1,234 snapshots are inserted as 500, 500 and
            // 234, and inserted sums the affected rows.
            for (int i = 0; i < snapshots.Count; i += batchSize)
            {
                var chunk = snapshots.Skip(i).Take(batchSize).ToList();
                inserted += await fsql.Insert(chunk).ExecuteAffrowsAsync();
            }

            // 5. 回写主表 FreezePolicy 和 FreezeStartTime
            await fsql.Update<TradeInventoryMainEntity>()
                .UseTenant(input)
                .Set(x => x.FreezePolicy, input.Policy.ToString())
                .Set(x => x.FreezeStartTime, now)
                .Where(x => x.Id == input.MainId)
                .ExecuteAffrowsAsync();

            // The count is of snapshot rows written, not of the earlier snapshots thawed.
            return inserted;
        }

        [Transaction]
        public virtual async Task<int> ThawAsync(string orderNo, BaseParam input)
        {
            var now = DateTime.Now;
            var fsql = Uow.FreeSqlUnitOfWork.Orm;

            var aff = await fsql.Update<TradeInventorySnapshotEntity>()
                .UseTenant(input)
                .Set(x => x.ThawedAt, now)
                .Where(x => x.OrderNo == orderNo && x.ThawedAt == null)
                .ExecuteAffrowsAsync();

            // FreezeEndTime is set even when no snapshot was open and aff is 0.
            await fsql.Update<TradeInventoryMainEntity>()
                .UseTenant(input)
                .Set(x => x.FreezeEndTime, now)
                .Where(x => x.OrderNo == orderNo)
                .ExecuteAffrowsAsync();

            return aff;
        }

        public async Task<List<InventorySnapshotDto>> GetSnapshotAsync(string orderNo, BaseParam input)
        {
            // Returns thawed and open rows alike, so each repeated freeze of the same order
            // appears, oldest first.
            var list = await OrmDb.Instance.Fsql.Select<TradeInventorySnapshotEntity>()
                .UseTenant(input)
                .Where(x => x.OrderNo == orderNo)
                .OrderBy(x => x.FrozenAt)
                .ToListAsync();

            return list.Select(x => new InventorySnapshotDto
            {
                Id          = x.Id,
                OrderNo     = x.OrderNo,
                GoodCode    = x.GoodCode,
                BatchNo     = x.BatchNo,
                IsChaiLing  = x.IsChaiLing,
                SnapshotQty = x.SnapshotQty,
                SnapshotCost = x.SnapshotCost,
                FrozenAt    = x.FrozenAt,
                ThawedAt    = x.ThawedAt
            }).ToList();
        }

        public async Task<bool> IsFrozenAsync(string goodCode, string batchNo, bool isChaiLing, BaseParam input)
        {
            // A null batch is matched as the empty string, because FreezeAsync stores a null
            // BatchNo that way.
            var normalizedBatch = batchNo ?? string.Empty;
            return await OrmDb.Instance.Fsql.Select<TradeInventorySnapshotEntity>()
                .UseTenant(input)
                .Where(x => x.GoodCode == goodCode
                         && x.BatchNo  == normalizedBatch
                         && x.IsChaiLing == isChaiLing
                         && x.ThawedAt == null)
                .AnyAsync();
        }
    }
}
