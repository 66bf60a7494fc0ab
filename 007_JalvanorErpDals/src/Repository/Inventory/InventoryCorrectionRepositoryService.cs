/*
 * Compares each goods' stored stock totals in GoodsBaseinfoEntity with sums over its enabled
 * batches, then writes the batch-derived totals back. PreviewAsync takes a base-info snapshot,
 * runs two batch aggregations (normal and chai-ling) and joins them by goods code into preview
 * DTOs. ApplyAsync takes those DTOs, updates each inconsistent goods row and inserts one
 * correction record per updated code. All records from one call share a generated batch id. All
 * queries run through the injected unit of work's Orm.
 */
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Dals.Repository.Inventory
{
    /// <summary>库存纠正数据库服务实现（预览 + 应用）。</summary>
    public partial class InventoryCorrectionRepositoryService : IInventoryCorrectionRepositoryService
    {
        /// <summary>
        /// All reads and writes go through this unit of work's Orm. The constructor rejects null.
        /// </summary>
        private readonly IJalvanorUnitOfWork Uow;

        public InventoryCorrectionRepositoryService(IJalvanorUnitOfWork uow)
        {
            Uow = uow ?? throw new ArgumentNullException(nameof(uow));
        }

        #region 预览

        /// <summary>预览差异。</summary>
        public async Task<List<InventoryCorrectionPreviewDto>> PreviewAsync(string tenantId, IEnumerable<string> goodCodes)
        {
            // Without a tenant, nothing is queried.
            if (string.IsNullOrEmpty(tenantId)) { return new List<InventoryCorrectionPreviewDto>(); }

            // Blank and duplicate codes are dropped. If goodCodes is null, empty or only blanks,
            // hasFilter is false and every undeleted goods of the tenant is previewed.
            var codes = goodCodes?.Where(c => !string.IsNullOrWhiteSpace(c)).Distinct().ToList();
            // WhereIf adds the IN filter only when this is true, so a null codes list is never
            // translated into SQL.
            bool hasFilter = codes != null && codes.Count > 0;

            //=== 1. baseinfo 快照 ===
            var baseinfos = await Uow.Orm.Select<GoodsBaseinfoEntity>()
                .Where(x => x.TenantId == tenantId && x.IsDeleted == false)
                .WhereIf(hasFilter, x => codes.Contains(x.GoodCode))
                .ToListAsync(x => new BaseinfoSnapshot
                {
                    GoodCode = x.GoodCode,
                    GoodName = x.GoodName,
                    Spec = x.Spec,
                    Unit = x.Unit,
                    StockQuantity = x.StockQuantity,
                    ChaiLingStockQuantity = x.ChaiLingStockQuantity,
                });

            // Goods with batches but no undeleted base-info row never appear in the preview.
            if (baseinfos.Count == 0) { return new List<InventoryCorrectionPreviewDto>(); }

            //=== 2. batch 聚合（普通 + 拆零） ===
            var normalAgg = await QueryBatchAggregateAsync(tenantId, codes, hasFilter, false);
            // The two kinds are aggregated separately because they feed separate stock fields.
            var chaiLingAgg = await QueryBatchAggregateAsync(tenantId, codes, hasFilter, true);

            // Keys are unique because QueryBatchAggregateAsync already grouped by goods code, so
            // ToDictionary cannot hit a duplicate.
            var normalMap = normalAgg.ToDictionary(x => x.GoodCode);
            var chaiLingMap = chaiLingAgg.ToDictionary(x => x.GoodCode);

            //=== 3. 合并计算差异 ===
            var dtos = new List<InventoryCorrectionPreviewDto>(baseinfos.Count);
            foreach (var r in baseinfos)
            {
                // A missing entry leaves a or c null, so goods with no enabled batches preview an
                // after-value of 0.
                normalMap.TryGetValue(r.GoodCode ?? string.Empty, out var a);
                chaiLingMap.TryGetValue(r.GoodCode ?? string.Empty, out var c);

                // Example: stored stock 100, enabled normal batches of 60 and 30, and one
                // chai-ling batch of 5 give AfterStock 90, AfterChaiLing 5 and BatchCount 3.
                int batchStock = a?.Sum ?? 0;
                int batchChaiLing = c?.Sum ?? 0;
                int cnt = (a?.Count ?? 0) + (c?.Count ?? 0);

                dtos.Add(new InventoryCorrectionPreviewDto
                {
                    GoodCode = r.GoodCode ?? string.Empty,
                    GoodName = r.GoodName ?? string.Empty,
                    Spec = r.Spec ?? string.Empty,
                    Unit = r.Unit ?? string.Empty,
                    PreStockQuantity = r.StockQuantity,
                    AfterStockQuantity = batchStock,
                    PreChaiLingStockQuantity = r.ChaiLingStockQuantity,
                    AfterChaiLingStockQuantity = batchChaiLing,
                    BatchCount = cnt
                });
            }

            // 未对齐的商品置顶
            return dtos
                .OrderBy(r => r.IsConsistent)
                .ThenBy(r => r.GoodCode, StringComparer.Ordinal)
                .ToList();
        }

        // 临时投影类型（Uow.Orm.Select 返回 List<BaseinfoSnapshot>，C# 里必须是命名类型）
        private sealed class BaseinfoSnapshot
        {
            public string GoodCode { get; set; } = string.Empty;
            public string GoodName { get; set; } = string.Empty;
            public string Spec { get; set; } = string.Empty;
            public string Unit { get; set; } = string.Empty;
            public int StockQuantity { get; set; }
            public int ChaiLingStockQuantity { get; set; }
        }

        /// <summary>
        /// Per-code result of one batch aggregation: the stock total and the number of batches.
        /// </summary>
        private sealed class BatchAggSlice
        {
            public string GoodCode { get; set; } = string.Empty;
            public int Sum { get; set; }
            public int Count { get; set; }
        }

        /// <summary>
        /// Stock total and batch count per goods code over the tenant's enabled, undeleted batches
        /// of one kind (normal or chai-ling): only enabled batches count toward the goods' stock,
        /// see GoodsBatchRepositoryService.SyncBaseinfoOnBatchToggle.
        /// </summary>
        private async Task<List<BatchAggSlice>> QueryBatchAggregateAsync(string tenantId, List<string> codes, bool hasFilter, bool isChaiLing)
        {
            // Only GoodCode and StockQuantity are fetched; grouping and summing happen in memory.
            var batches = await Uow.Orm.Select<GoodsBatchEntity>()
                .Where(x => x.TenantId == tenantId && x.IsDeleted == false && x.Status == true && x.IsChaiLing == isChaiLing)
                .WhereIf(hasFilter, x => codes.Contains(x.GoodCode))
                .ToListAsync(x => new { x.GoodCode, x.StockQuantity });
            // A null goods code is grouped under "", which matches the "" lookup key used for
            // base-info rows with a null code.
            return batches.GroupBy(x => x.GoodCode ?? string.Empty)
                .Select(g => new BatchAggSlice { GoodCode = g.Key, Sum = g.Sum(x => x.StockQuantity), Count = g.Count() })
                .ToList();
        }

        #endregion

        #region 应用

        /// <summary>
        /// 将差异批量写回 GoodsBaseinfoEntity，并写留档记录。
        /// </summary>
        public async Task<int> ApplyAsync(string tenantId, List<InventoryCorrectionPreviewDto> diffs, InventoryCorrectionType type)
        {
            // A call with no tenant or no diffs writes nothing and reports 0.
            if (string.IsNullOrEmpty(tenantId) || diffs == null || diffs.Count == 0) { return 0; }

            // This one id links every record written by this call.
            string batchId = Guid.NewGuid().ToString();
            int affected = 0;

            foreach (var d in diffs)
            {
                if (string.IsNullOrWhiteSpace(d.GoodCode)) { continue; }
                // Rows the DTO reports as consistent are neither updated nor recorded.
                if (d.IsConsistent) { continue; }

                // 更新 baseinfo
                var affectedRows = await Uow.Orm.Update<GoodsBaseinfoEntity>()
                    .Set(x => x.StockQuantity, d.AfterStockQuantity)
                    .Set(x => x.ChaiLingStockQuantity, d.AfterChaiLingStockQuantity)
                    .Where(x => x.TenantId == tenantId && x.GoodCode == d.GoodCode && x.IsDeleted == false)
                    .ExecuteAffrowsAsync();

                // If no undeleted row matched, for example one deleted since the preview, no
                // record is written and the goods is not counted.
                if (affectedRows <= 0) { continue; }

                // 写留档
                var record = new InventoryCorrectionRecordEntity
                {
                    BatchId = batchId,
                    CorrectionType = type,
                    GoodCode = d.GoodCode,
                    GoodName = d.GoodName ?? string.Empty,
                    Spec = d.Spec ?? string.Empty,
                    Unit = d.Unit ?? string.Empty,
                    PreStockQuantity = d.PreStockQuantity,
                    AfterStockQuantity = d.AfterStockQuantity,
                    PreChaiLingStockQuantity = d.PreChaiLingStockQuantity,
                    AfterChaiLingStockQuantity = d.AfterChaiLingStockQuantity,
                    BatchCount = d.BatchCount,
                };

                // Each update and its record insert are issued as separate statements, one pair
                // per goods code.
                await Uow.Orm.Insert<InventoryCorrectionRecordEntity>(record).ExecuteAffrowsAsync();
                affected++;
            }

            // The result counts goods codes corrected, not database rows; several matching rows
            // for one code still add 1.
            return affected;
        }

        #endregion
    }
}
