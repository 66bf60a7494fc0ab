/*
 * Keeps the last-operation type and time on trade code map rows in step with the code flow
 * records, scoped by tenant. The Sync methods write one given type and time onto every map row of
 * the listed codes in a single update. The Recalc methods load the flow rows of those codes, pick
 * the latest per code through BuildLatestFlowIndex and write it back code by code. Every public
 * method first passes its input through NormalizeCodes and returns 0 without touching the database
 * when that yields null. Each async method has a synchronous twin with the same logic, and all of
 * them run on the caller's unit of work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FreeSql;

namespace Jalvanor.Erp.Dals.Repository.Trade
{
    /// <summary>
    /// 码整体状态仓储实现
    /// - 同步更新：个体码关联/解除时，按 (码, 类型, 时间) 批量更新码映射上的"最近操作"字段
    /// - 重算：按码集合回查码流水取最新流水（OrderTime DESC, CreationTime DESC）后更新
    /// </summary>
    public class MoncodeStatusRepositoryService : IMoncodeStatusRepositoryService
    {
        /// <summary>
        /// Writes the same type and time to all matching map rows without consulting the flows, and
        /// returns the affected row count; rows of other tenants are excluded by the tenant filter.
        /// </summary>
        public async Task<int> SyncLastOperationAsync(IUnitOfWork uow, string tenantId, IEnumerable<string> monCodes,
            Models.Common.Enums.OrderType orderType, DateTime operationTime)
        {
            var codeList = NormalizeCodes(uow, tenantId, monCodes);
            if (codeList == null) return 0;

            return await uow.Orm.Update<Models.Entites.TradeMoncodeMapEntity>()
                .Set(m => m.LastOperationType, orderType)
                .Set(m => m.LastOperationTime, operationTime)
                .Where(m => m.TenantId == tenantId && codeList.Contains(m.MonCode))
                .ExecuteAffrowsAsync();
        }

        /// <summary>
        /// Blocking counterpart of SyncLastOperationAsync with identical filters and result.
        /// </summary>
        public int SyncLastOperation(IUnitOfWork uow, string tenantId, IEnumerable<string> monCodes,
            Models.Common.Enums.OrderType orderType, DateTime operationTime)
        {
            var codeList = NormalizeCodes(uow, tenantId, monCodes);
            if (codeList == null) return 0;

            return uow.Orm.Update<Models.Entites.TradeMoncodeMapEntity>()
                .Set(m => m.LastOperationType, orderType)
                .Set(m => m.LastOperationTime, operationTime)
                .Where(m => m.TenantId == tenantId && codeList.Contains(m.MonCode))
                .ExecuteAffrows();
        }

        /// <summary>
        /// Returns the sum of rows updated across codes; a code with no map row adds 0, and a code
        /// with no flows gets both fields set to null.
        /// </summary>
        public async Task<int> RecalcLastOperationAsync(IUnitOfWork uow, string tenantId, IEnumerable<string> monCodes)
        {
            var codeList = NormalizeCodes(uow, tenantId, monCodes);
            if (codeList == null) return 0;

            // 按 码 批量拉所有相关流水（一次 IN 查询），避免 N+1
            // 每条流水取 (MonCode, OrderType, OrderTime, CreationTime)：OrderTime 为业务时间优先用它
            // 仅拉取必要列
            var flows = await uow.Orm.Select<Models.Entites.TradeMoncodeEntity>()
                .Where(f => f.TenantId == tenantId && codeList.Contains(f.MonCode))
                .ToListAsync(f => new FlowSnapshot
                {
                    MonCode = f.MonCode,
                    OrderType = f.OrderType,
                    OrderTime = f.OrderTime,
                    CreationTime = f.CreationTime
                });

            // 每码取"最新流水"：LastOperationTime 取自 OrderTime（若 OrderTime 为空退回 CreationTime），
            // 无流水的码清空"最近操作"字段
            var latestIndex = BuildLatestFlowIndex(flows);

            var updated = 0;
            // One update per code, because each code may receive different values; for three codes
            // this issues three UPDATE statements after the single select.
            foreach (var code in codeList)
            {
                latestIndex.TryGetValue(code, out var latest);

                // latest stays null when TryGetValue misses. Example: if the latest flow has no
                // OrderTime and a CreationTime of 10:00, the stored time is 10:00.
                updated += await uow.Orm.Update<Models.Entites.TradeMoncodeMapEntity>()
                    .Set(m => m.LastOperationType, latest == null ? (Models.Common.Enums.OrderType?)null : latest.OrderType)
                    .Set(m => m.LastOperationTime, latest == null ? (DateTime?)null : (latest.OrderTime ?? latest.CreationTime))
                    .Where(m => m.TenantId == tenantId && m.MonCode == code)
                    .ExecuteAffrowsAsync();
            }

            return updated;
        }

        /// <summary>
        /// Blocking counterpart of RecalcLastOperationAsync, with the same query, the same choice
        /// of latest flow and the same per-code updates.
        /// </summary>
        public int RecalcLastOperation(IUnitOfWork uow, string tenantId, IEnumerable<string> monCodes)
        {
            var codeList = NormalizeCodes(uow, tenantId, monCodes);
            if (codeList == null) return 0;

            var flows = uow.Orm.Select<Models.Entites.TradeMoncodeEntity>()
                .Where(f => f.TenantId == tenantId && codeList.Contains(f.MonCode))
                .ToList(f => new FlowSnapshot
                {
                    MonCode = f.MonCode,
                    OrderType = f.OrderType,
                    OrderTime = f.OrderTime,
                    CreationTime = f.CreationTime
                });

            var latestIndex = BuildLatestFlowIndex(flows);

            var updated = 0;
            foreach (var code in codeList)
            {
                latestIndex.TryGetValue(code, out var latest);

                updated += uow.Orm.Update<Models.Entites.TradeMoncodeMapEntity>()
                    .Set(m => m.LastOperationType, latest == null ? (Models.Common.Enums.OrderType?)null : latest.OrderType)
                    .Set(m => m.LastOperationTime, latest == null ? (DateTime?)null : (latest.OrderTime ?? latest.CreationTime))
                    .Where(m => m.TenantId == tenantId && m.MonCode == code)
                    .ExecuteAffrows();
            }

            return updated;
        }

        /// <summary>
        /// 流水快照（仅保留重算所需列，避免整实体载入）
        /// </summary>
        private sealed class FlowSnapshot
        {
            public string MonCode { get; set; }
            public Models.Common.Enums.OrderType OrderType { get; set; }
            /// <summary>
            /// Nullable, so both the index and the writers need a fallback when it is missing.
            /// </summary>
            public DateTime? OrderTime { get; set; }
            public DateTime CreationTime { get; set; }
        }

        /// <summary>
        /// 按 码 构建"最新流水"索引：优先 OrderTime（业务时间）降序，其次 CreationTime 降序
        /// </summary>
        private static Dictionary<string, FlowSnapshot> BuildLatestFlowIndex(List<FlowSnapshot> flows)
        {
            // A missing OrderTime sorts as DateTime.MinValue, so any flow with an OrderTime
            // outranks one without. For flow A (no OrderTime, created 10:00) and flow B (OrderTime
            // 09:00, created 08:00), B is chosen. Equal OrderTimes fall back to the later
            // CreationTime. Grouping is ordinal, so codes that differ only in case stay separate.
            return flows
                .Where(f => !string.IsNullOrWhiteSpace(f.MonCode))
                .GroupBy(f => f.MonCode, StringComparer.Ordinal)
                .ToDictionary(
                    g => g.Key,
                    g => g.OrderByDescending(f => f.OrderTime ?? DateTime.MinValue)
                          .ThenByDescending(f => f.CreationTime)
                          .First(),
                    StringComparer.Ordinal);
        }

        /// <summary>
        /// 入参归一化：去空、去重、tenantId 为空返回 null
        /// </summary>
        private static List<string> NormalizeCodes(IUnitOfWork uow, string tenantId, IEnumerable<string> monCodes)
        {
            // A null unit of work throws even when tenantId or monCodes would otherwise make the
            // call a no-op.
            if (uow == null) throw new ArgumentNullException(nameof(uow));
            if (string.IsNullOrWhiteSpace(tenantId)) return null;
            if (monCodes == null) return null;

            // Distinct uses default string equality, which agrees with the ordinal grouping in the
            // index; an empty result becomes null so callers skip the database.
            var codeList = monCodes.Where(c => !string.IsNullOrWhiteSpace(c)).Distinct().ToList();
            return codeList.Count == 0 ? null : codeList;
        }
    }
}
