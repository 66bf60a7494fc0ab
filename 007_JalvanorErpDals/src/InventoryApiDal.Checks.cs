/*
 * Lists, creates and refreshes stocktake sheets for the current tenant, and fills their detail
 * lines from batch stock. GetCheckList returns one page of the tenant's non-deleted sheets and
 * adds user names for the responsible person and auditor ids. CreateCheck inserts a sheet under a
 * unique order number and, unless it is a temporary count, calls ExpandInventoryDetails to write
 * one uncounted detail row per matching batch. ResyncCheckBatches swaps a sheet's batch-less
 * detail rows for batch rows of the same goods, using the same expansion. Inserts and deletes are
 * passed ActiveTransaction, so a sheet and its details are written inside the same transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using FreeSql;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Entites.Base;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 盘点 API 数据访问层。
    /// 基于 BaseDal，注入 ICurrentUser 实现租户隔离。
    /// </summary>
    public partial class InventoryApiDal : BaseDal<GoodsBatchEntity>
    {
        /// <summary>
        /// 获取盘点单列表
        /// </summary>
        public (List<TradeInventoryMainEntity> items, long total) GetCheckList(
            string? keyword, DateTime? startDate, DateTime? endDate, int page, int pageSize)
        {
            // Count(out total) runs before Page, so total is the full filtered count, not the size
            // of the returned page.
            long total = 0;
            var tenantId = CurrentUser.TenantId;
            var query = Orm.Select<TradeInventoryMainEntity>()
                .Where(m => m.TenantId == tenantId && m.IsDeleted == false);

            // A blank or whitespace keyword adds no filter; otherwise the trimmed keyword is
            // matched as a substring of OrderNo.
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                var kw = keyword.Trim();
                query = query.Where(m => m.OrderNo.Contains(kw));
            }

            if (startDate.HasValue)
            {
                // The start bound is inclusive from midnight of startDate, whatever time of day it
                // carries.
                query = query.Where(m => m.OrderTime >= startDate.Value.Date);
            }

            if (endDate.HasValue)
            {
                // The end bound is exclusive at the following midnight, so every sheet on the end
                // day is included, even when endDate carries a time.
                query = query.Where(m => m.OrderTime < endDate.Value.Date.AddDays(1));
            }

            // Sheets come newest first by CreationTime, and paging is applied after that ordering.
            var items = query
                .OrderByDescending(m => m.CreationTime)
                .Count(out total)
                .Page(page, pageSize)
                .ToList();

            // 补充用户名称
            var userIds = items.SelectMany(x => new[] { x.ResponsiblePersonId, x.AuditorId })
                .Where(id => !string.IsNullOrEmpty(id))
                .Distinct()
                .ToList();
            // The user lookup is skipped when no sheet on the page has either id. Ids are compared
            // as strings against Id.ToString(), and an id with no matching account leaves its name
            // null.
            if (userIds.Any())
            {
                var users = Orm.Select<UserAccountEntity>()
                    .Where(a => userIds.Contains(a.Id.ToString()))
                    .ToList(a => new { a.Id, a.UserName });
                foreach (var item in items)
                {
                    if (!string.IsNullOrEmpty(item.ResponsiblePersonId))
                        item.ResponsiblePersonName = users.FirstOrDefault(p => p.Id.ToString() == item.ResponsiblePersonId)?.UserName;
                    if (!string.IsNullOrEmpty(item.AuditorId))
                        item.AuditorName = users.FirstOrDefault(p => p.Id.ToString() == item.AuditorId)?.UserName;
                }
            }

            return (items, total);
        }

        /// <summary>
        /// 创建盘点单，指定盘点模式和冻结策略，并自动展开盘点明细
        /// </summary>
        public Guid CreateCheck(
            string inventoryType, string? remark,
            string? freezePolicy = null,
            bool blindMode = false,
            bool traceCodeRequired = false,
            string? categoryFilter = null,
            string? cycleStrategy = null,
            bool includeZeroStock = false)
        {
            var tenantId = CurrentUser.TenantId;
            var id = Guid.NewGuid();
            // The order number has one-second resolution; when that number is already taken, the
            // next free second is used so each sheet gets its own OrderNo.
            var orderNoTime = DateTime.Now;
            var inventoryNo = $"PD{orderNoTime:yyyyMMddHHmmss}";
            // This check has no tenant filter, so order numbers are kept distinct across tenants.
            // Because it runs on ActiveTransaction, sheets already inserted in the same
            // transaction are also seen.
            while (Orm.Select<TradeInventoryMainEntity>().WithTransaction(ActiveTransaction).Any(m => m.OrderNo == inventoryNo))
            {
                orderNoTime = orderNoTime.AddSeconds(1);
                inventoryNo = $"PD{orderNoTime:yyyyMMddHHmmss}";
            }

            // A new sheet starts in status C1 at round 1. A blank freezePolicy or the value "None"
            // is stored as null, and a blank categoryFilter is also stored as null.
            var main = new TradeInventoryMainEntity
            {
                Id = id,
                TenantId = tenantId,
                OrderNo = inventoryNo,
                OrderTime = DateTime.Now,
                InventoryType = inventoryType,
                InventoryStatus = InventoryStatus.C1,
                Remark = remark,
                IsBlindMode = blindMode,
                TraceCodeRequired = traceCodeRequired,
                FreezePolicy = string.IsNullOrWhiteSpace(freezePolicy) || freezePolicy == "None" ? null : freezePolicy,
                CategoryFilter = string.IsNullOrWhiteSpace(categoryFilter) ? null : categoryFilter,
                CreationTime = DateTime.Now,
                CreatorId = CurrentUser.Id?.ToString() ?? Guid.Empty.ToString(),
                InventoryRound = 1,
            };
            // The sheet is inserted before the expansion, which writes detail rows under the same
            // OrderNo.
            Orm.Insert(main).WithTransaction(ActiveTransaction).ExecuteAffrows();

            // 临时清点不展开盘点明细
            bool isTemporary = inventoryType == "临时清点" ||
                               (!string.IsNullOrEmpty(remark) && remark.Contains("[临时清点]"));
            if (!isTemporary)
            {
                // The raw categoryFilter is passed here, not the nulled copy, and the expansion
                // itself treats blank values as no filter.
                ExpandInventoryDetails(inventoryNo, 1, tenantId, inventoryType, categoryFilter, cycleStrategy, includeZeroStock);
            }

            return id;
        }

        /// <summary>
        /// 重新同步批次库存：盘点单的商品级明细（无批号，手机端全盘与 InventoryFullExpansionJob 所写）换成这些商品
        /// 现有库存的批次明细，如 CreateCheck 所展开（未盘）；无库存商品的商品级明细随之去掉。返回替换掉的行数。
        /// </summary>
        public int ResyncCheckBatches(Guid id)
        {
            // The sheet is loaded by id alone; its OrderNo and TenantId then scope both the read
            // and the delete of detail rows.
            var main = Orm.Select<TradeInventoryMainEntity>().Where(m => m.Id == id).First();
            // One code is collected per non-deleted row whose BatchNo is null or empty. Duplicates
            // are kept, so the returned count equals the number of such rows.
            var codes = Orm.Select<TradeInventoryDetailEntity>()
                .Where(d => d.OrderNo == main.OrderNo && d.TenantId == main.TenantId && d.IsDeleted == false && (d.BatchNo ?? string.Empty) == string.Empty)
                .ToList(d => d.GoodCode);
            // A sheet with no batch-less rows is left untouched.
            if (codes.Count == 0) return 0;
            // This delete has no IsDeleted condition, so soft-deleted batch-less rows are removed
            // as well, although the return value counts only the non-deleted ones.
            Orm.Delete<TradeInventoryDetailEntity>().Where(d => d.OrderNo == main.OrderNo && d.TenantId == main.TenantId && (d.BatchNo ?? string.Empty) == string.Empty)
                .WithTransaction(ActiveTransaction).ExecuteAffrows();
            // The expansion is limited to the collected codes and run with no category or cycle
            // options, and zero stock is excluded. Goods with no stocked batch therefore get no
            // new rows, and the sheet's current round is reused.
            ExpandInventoryDetails(main.OrderNo, main.InventoryRound, main.TenantId, main.InventoryType, null, null, false, codes);
            return codes.Count;
        }

        /// <summary>
        /// 展开盘点明细：从批次库存查询符合条件的商品，写入 tb_trade_inventory_detail
        /// </summary>
        private void ExpandInventoryDetails(
            string orderNo, int round, string tenantId,
            string inventoryType, string? categoryFilter, string? cycleStrategy,
            bool includeZeroStock, List<string>? goodCodes = null)
        {
            // The left join keeps batches that have no base-info row; for those batches gb is null
            // and the unit fields become empty.
            ISelect<GoodsBatchEntity, GoodsBaseinfoEntity> query = Orm.Select<GoodsBatchEntity>()
                .From<GoodsBaseinfoEntity>()
                .LeftJoin((b, gb) => b.GoodCode == gb.GoodCode)
                .Where((b, gb) => b.IsDeleted == false && b.TenantId == tenantId);
            if (goodCodes != null)
            {
                query = query.Where((b, gb) => goodCodes.Contains(b.GoodCode));
            }

            // 不含零库存时只展开有库存的批次
            if (!includeZeroStock)
            {
                // Only batches with StockQuantity above zero are kept, so zero and negative stock
                // are both excluded.
                query = query.Where((b, gb) => b.StockQuantity > 0);
            }

            // 分类盘点：按分类过滤
            if (inventoryType == "分类盘点" && !string.IsNullOrWhiteSpace(categoryFilter))
            {
                // A category name missing from CategoryNameMap adds no filter, so every batch is
                // expanded.
                if (CategoryNameMap.TryGetValue(categoryFilter, out var goodType))
                {
                    query = query.Where((b, gb) => (int)gb.GoodType == (int)goodType);
                }
            }

            // 循环盘点：按策略排序
            if (inventoryType == "循环盘点" && !string.IsNullOrWhiteSpace(cycleStrategy))
            {
                // Expiry orders by earliest UsefulDate and abc by largest stock value, both in the
                // database. Random and discrepancy get no database ordering. This ordering decides
                // which batches survive the sample cap further down.
                switch (cycleStrategy)
                {
                    case "expiry":
                        query = query.OrderBy((b, gb) => b.UsefulDate);
                        break;
                    case "abc":
                        query = query.OrderByDescending((b, gb) => b.CostPrice * b.StockQuantity);
                        break;
                    case "random":
                        break;  // 随机抽样在 ToList 后处理
                }
            }

            var rawBatches = query
                .ToList((b, gb) => new BatchProjection
                {
                    BatchId = b.Id,
                    GoodCode = b.GoodCode,
                    BatchNo = b.BatchNo ?? string.Empty,
                    IsChaiLing = b.IsChaiLing,
                    Unit = gb != null ? (gb.Unit ?? string.Empty) : string.Empty,
                    ChaiLingUnit = gb != null ? (gb.ChaiLingUnit ?? string.Empty) : string.Empty,
                    SupplierId = b.SupplierId ?? string.Empty,
                    UsefulDate = b.UsefulDate,
                    MftDate = b.MftDate,
                    StockQuantity = b.StockQuantity,
                    CostPrice = b.CostPrice,
                });

            List<BatchProjection> batches;
            // Sampling and the cap apply only to cycle counts that name a strategy; every other
            // type keeps all queried batches in query order.
            if (inventoryType == "循环盘点" && !string.IsNullOrWhiteSpace(cycleStrategy))
            {
                switch (cycleStrategy)
                {
                    case "random":
                        var rng = new Random();
                        batches = rawBatches.OrderBy(_ => rng.Next()).ToList();
                        break;
                    case "discrepancy":
                        // Discrepancy keeps only batches whose GoodCode appears in
                        // GetDiscrepancyGoodCodes. When none match, it falls back to a random
                        // shuffle of all batches.
                        var discrepancyCodes = GetDiscrepancyGoodCodes(tenantId);
                        var filtered = rawBatches
                            .Where(b => discrepancyCodes.Contains(b.GoodCode))
                            .ToList();
                        if (filtered.Count == 0)
                        {
                            var rng2 = new Random();
                            batches = rawBatches.OrderBy(_ => rng2.Next()).ToList();
                        }
                        else
                        {
                            batches = filtered;
                        }
                        break;
                    default:
                        batches = rawBatches;
                        break;
                }
                // The cap keeps the first CycleSampleSize batches in the current order. For
                // example, with a cap of 50 and 120 batches, batches 1 to 50 stay.
                if (batches.Count > CycleSampleSize)
                {
                    batches = batches.Take(CycleSampleSize).ToList();
                }
            }
            else
            {
                batches = rawBatches;
            }

            // With no batches, nothing is inserted and the sheet is left without detail rows.
            if (batches.Count == 0)
            {
                return;
            }

            // One timestamp and one creator id are shared by every row in this insert.
            var now = DateTime.Now;
            var creatorId = CurrentUser.Id?.ToString() ?? Guid.Empty.ToString();

            var details = new List<TradeInventoryDetailEntity>(batches.Count);
            // Index runs from 1 in list order, so the sorted or sampled order becomes the line
            // order on the sheet.
            for (int i = 0, len = batches.Count; i < len; i++)
            {
                var b = batches[i];
                // PreQuantity captures book stock at expansion time. AfterQuantity 0 with
                // CountStatus S0 marks the row as not yet counted, and Round and LastModifyRound
                // both start at the given round.
                details.Add(new TradeInventoryDetailEntity
                {
                    Id = Guid.NewGuid(),
                    TenantId = tenantId,
                    OrderNo = orderNo,
                    GoodCode = b.GoodCode,
                    BatchNo = b.BatchNo,
                    IsChaiLing = b.IsChaiLing,
                    TradingUnit = b.TradingUnit,
                    Price = 0,
                    TotalAmt = 0,
                    CostPrice = b.CostPrice,
                    MftDate = b.MftDate,
                    UsefulDate = b.UsefulDate,
                    SupplierId = b.SupplierId,
                    Index = i + 1,
                    PreQuantity = b.StockQuantity,
                    AfterQuantity = 0,
                    CountStatus = CountStatus.S0,
                    ScanCount = 0,
                    Round = round,
                    LastModifyRound = round,
                    IsDeleted = false,
                    IsSuspect = false,
                    DiffTolerance = 0,
                    CreationTime = now,
                    CreatorId = creatorId,
                });
            }

            // All rows are written in one bulk insert.
            Orm.Insert(details).WithTransaction(ActiveTransaction).ExecuteAffrows();
        }
    }
}
