/*
 * Data access for the mapping between packaging DI codes and goods records, scoped by tenant, on
 * top of the FreeSql Orm from BaseCommonDal. Lookups turn a DI code or a full trace code into a
 * goods code or display data, joining the goods table by parsing the string GoodsId as a Guid.
 * Writers either replace a goods record's whole mapping set or merge items into it. Both writers
 * trim codes and clamp levels and quantities below 1 to 1. Paged history queries share one
 * pattern: an optional day-inclusive date window, newest first, with the unpaged total.
 */
using FreeSql;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Jalvanor.Erp.Dals
{
    public class GoodsTraceCodeMappingDal : BaseCommonDal<GoodsTraceCodeMappingEntity>
    {
        /// <summary>
        /// 根据22位DI码查询对应的商品档案ID
        /// </summary>
        public List<GoodsTraceCodeMappingEntity> GetMappingsByDICode(string diCode, string tenantId)
        {
            // Matches the DI code exactly, with no trimming, and may return rows for several goods
            // records, or an empty list.
            return Orm.Select<GoodsTraceCodeMappingEntity>()
                .Where(x => x.TenantId == tenantId && x.DICode == diCode)
                .ToList();
        }

        /// <summary>
        /// 根据7位DI码查询对应的外箱商品档案ID（从关联表优先，再从商品DI码字段匹配）
        /// </summary>
        public string FindGoodCodeByDICode(string tenantId, string diCode)
        {
            // A null or blank code returns null before any query runs.
            if (string.IsNullOrWhiteSpace(diCode)) return null;
            // 优先从关联表精确匹配
            string goodsCode = Orm.Select<GoodsTraceCodeMappingEntity, GoodsBaseinfoEntity>()
                .InnerJoin((m, g) => Guid.Parse(m.GoodsId) == g.Id && g.TenantId == tenantId)
                .Where((m, g) => m.TenantId == tenantId && m.DICode == diCode
                    && g.IsDeleted == false && (int)g.State == 1)
                .First((m, g) => g.GoodCode);
            // Stage two runs only when the mapping table gives no active goods record (not
            // deleted, State 1) with a non-empty GoodCode.
            if (!string.IsNullOrEmpty(goodsCode)) return goodsCode;
            // 商品档案DICode字段支持逗号分隔，用FIND_IN_SET精确匹配（避免前缀误匹配）
            goodsCode = Orm.Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId && g.IsDeleted == false
                    && (int)g.State == 1
                    && !string.IsNullOrEmpty(g.DICode))
                .Where("FIND_IN_SET(?diCode, REPLACE(DICode, ' ', '')) > 0", new { diCode })
                .First(g => g.GoodCode);
            // Null when neither stage finds an active goods record.
            return goodsCode;
        }

        /// <summary>
        /// 查询某商品档案已配置的DI码层级映射
        /// </summary>
        public List<GoodsTraceCodeMappingEntity> GetMappingsByGoodsId(string goodsId, string tenantId)
        {
            // Sorted by PackageLevel, so the list runs from level 1 upward.
            return Orm.Select<GoodsTraceCodeMappingEntity>()
                .Where(x => x.TenantId == tenantId && x.GoodsId == goodsId)
                .OrderBy(x => x.PackageLevel)
                .ToList();
        }

        /// <summary>
        /// 保存DI码层级映射
        /// </summary>
        public void SaveMapping(GoodsTraceCodeMappingEntity entity)
        {
            // The second SetSource argument lists the columns FreeSql matches on, so a row
            // agreeing on all five is updated and anything else is inserted. The entity is written
            // as given, with no trimming or clamping.
            Orm.InsertOrUpdate<GoodsTraceCodeMappingEntity>()
                .SetSource(entity, it => new { it.Id, it.TenantId, it.DICode, it.GoodsId, it.PackageLevel })
                .ExecuteAffrows();
        }

        /// <summary>
        /// 按商品档案整体替换DI码层级映射：先删后插，支持多个层级的增删改。
        /// </summary>
        public void ReplaceMappingsForGoods(string tenantId, string goodsId, List<GoodsDICodeMappingItemDto> items)
        {
            // Both keys are required because the delete below is scoped by them; empty values
            // would reach other rows.
            if (string.IsNullOrWhiteSpace(tenantId) || string.IsNullOrWhiteSpace(goodsId)) throw new ArgumentException("tenantId / goodsId 不能为空");

            // 1. 删除当前商品已有的映射
            Orm.Delete<GoodsTraceCodeMappingEntity>()
                .Where(x => x.TenantId == tenantId && x.GoodsId == goodsId)
                .ExecuteAffrows();

            // 2. 全部DTO中的 (DICode, 层级) 去重；同一批次内同码同层只保留一条
            var normalized = (items ?? new List<GoodsDICodeMappingItemDto>())
                .Where(it => !string.IsNullOrWhiteSpace(it?.DICode))
                .GroupBy(it => new { DICode = it.DICode.Trim(), PackageLevel = it.PackageLevel })
                .Select(g => g.First())
                .ToList();

            // The delete has already run, so a null or empty items list, or one whose items all
            // lack a DICode, leaves the goods record with no mappings.
            if (normalized.Count == 0) return;

            // 3. 插入新记录
            var newEntities = normalized
                .Select(it => new GoodsTraceCodeMappingEntity
                {
                    Id = Guid.NewGuid(),
                    TenantId = tenantId,
                    GoodsId = goodsId,
                    DICode = it.DICode.Trim(),
                    PackageLevel = it.PackageLevel <= 0 ? 1 : it.PackageLevel,
                    PackageQty = it.PackageQty <= 0 ? 1 : it.PackageQty,
                    PackageSpec = it.PackageSpec ?? string.Empty
                })
                .ToList();
            // One batch insert; Ids are new Guids, so rows never reuse the deleted rows' keys.
            Orm.Insert<GoodsTraceCodeMappingEntity>(newEntities).ExecuteAffrows();
        }

        /// <summary>
        /// 保存DI码层级映射（按层级追加/更新，不删除已有记录）。
        /// 同一 (租户, DI码, 层级) 已属于其他商品则改为当前商品并更新，不存在则新增。
        /// </summary>
        public void MergeMappingsForGoods(string tenantId, string goodsId, List<GoodsDICodeMappingItemDto> items)
        {
            // Checked first because an existing row is looked up by tenant, and every write here
            // sets GoodsId.
            if (string.IsNullOrWhiteSpace(tenantId) || string.IsNullOrWhiteSpace(goodsId))
                throw new ArgumentException("tenantId / goodsId 不能为空");

            // 1. 去重（同一批次同码同层只保留一条）
            var normalized = (items ?? new List<GoodsDICodeMappingItemDto>())
                .Where(it => !string.IsNullOrWhiteSpace(it?.DICode))
                .GroupBy(it => new { DICode = it.DICode.Trim(), PackageLevel = it.PackageLevel })
                .Select(g => g.First())
                .ToList();

            // Unlike the replace path, an empty batch changes nothing here.
            if (normalized.Count == 0) return;

            // Each item costs one lookup query and at most one write.
            foreach (var item in normalized)
            {
                // Trimmed and clamped the same way as on insert, so lookups hit rows this class
                // stored. For example, level 0 is looked up as level 1.
                var di = item.DICode.Trim();
                var level = item.PackageLevel <= 0 ? 1 : item.PackageLevel;

                // The lookup ignores GoodsId, so at most one row per tenant, code and level is
                // reused even when another goods record owns it.
                var exists = Orm.Select<GoodsTraceCodeMappingEntity>()
                    .Where(x => x.TenantId == tenantId && x.DICode == di && x.PackageLevel == level)
                    .First();

                // An existing row is never deleted; only its owner, quantity and spec can change.
                if (exists != null)
                {
                    // 已存在：如果属于其他商品或数量/规格有变化则改为当前商品并更新PackageQty和PackageSpec
                    if (exists.GoodsId != goodsId || exists.PackageQty != (item.PackageQty <= 0 ? 1 : item.PackageQty) || exists.PackageSpec != (item.PackageSpec ?? string.Empty))
                    {
                        // Only GoodsId, PackageQty and PackageSpec are rewritten; Id, DICode and
                        // PackageLevel stay as stored.
                        Orm.Update<GoodsTraceCodeMappingEntity>()
                            .Set(x => x.GoodsId, goodsId)
                            .Set(x => x.PackageQty, item.PackageQty <= 0 ? 1 : item.PackageQty)
                            .Set(x => x.PackageSpec, item.PackageSpec ?? string.Empty)
                            .Where(x => x.Id == exists.Id)
                            .ExecuteAffrows();
                    }
                }
                else
                {
                    // 不存在：新增
                    Orm.Insert<GoodsTraceCodeMappingEntity>(new GoodsTraceCodeMappingEntity
                    {
                        Id = Guid.NewGuid(),
                        TenantId = tenantId,
                        GoodsId = goodsId,
                        DICode = di,
                        PackageLevel = level,
                        PackageQty = item.PackageQty <= 0 ? 1 : item.PackageQty,
                        PackageSpec = item.PackageSpec ?? string.Empty
                    }).ExecuteAffrows();
                }
            }
        }

        /// <summary>
        /// 获取上传DI操作记录
        /// </summary>
        public (List<GoodsTraceCodeMappingEntity> Items, long Total) GetUploadRecords(
            string tenantId, DateTime? startDate, DateTime? endDate, int page, int pageSize)
        {
            // Every filter is tenant-scoped first, and the date filters are then added only when
            // given.
            var query = Orm.Select<GoodsTraceCodeMappingEntity>()
                .Where(x => x.TenantId == tenantId);

            // The start bound is compared exactly, including its time of day.
            if (startDate.HasValue)
                query = query.Where(x => x.CreationTime >= startDate.Value);
            // The end date is cut to midnight, then one day is added. Any time on the end day
            // therefore passes, along with a row stamped exactly at the next midnight.
            if (endDate.HasValue)
                query = query.Where(x => x.CreationTime <= endDate.Value.Date.AddDays(1));

            // Count(out total) runs before Page, so total counts all matching rows, not just the
            // returned page.
            var total = 0L;
            var items = query
                .OrderByDescending(x => x.CreationTime)
                .Count(out total)
                .Page(page, pageSize)
                .ToList();

            // Items holds at most pageSize rows, newest first.
            return (items, total);
        }

        /// <summary>
        /// 获取装箱DI操作记录
        /// </summary>
        public (List<GoodsTraceCodeMappingEntity> Items, long Total) GetBillRecords(
            string tenantId, string billNo, DateTime? startDate, DateTime? endDate, int page, int pageSize)
        {
            // Same pattern as GetUploadRecords, with an optional billNo filter.
            var query = Orm.Select<GoodsTraceCodeMappingEntity>()
                .Where(x => x.TenantId == tenantId);

            // billNo is applied as a substring match against DICode.
            if (!string.IsNullOrWhiteSpace(billNo))
                query = query.Where(x => x.DICode.Contains(billNo));
            // The date bounds behave as in GetUploadRecords.
            if (startDate.HasValue)
                query = query.Where(x => x.CreationTime >= startDate.Value);
            if (endDate.HasValue)
                query = query.Where(x => x.CreationTime <= endDate.Value.Date.AddDays(1));

            // The total is counted before paging.
            var total = 0L;
            var items = query
                .OrderByDescending(x => x.CreationTime)
                .Count(out total)
                .Page(page, pageSize)
                .ToList();

            return (items, total);
        }

        /// <summary>
        /// 获取零售条码的UPLOADDI操作记录
        /// </summary>
        public (List<GoodsTraceCodeMappingEntity> Items, long Total) GetRetailUploadRecords(
            string tenantId, DateTime? startDate, DateTime? endDate, int page, int pageSize)
        {
            // The filters, ordering and paging match GetUploadRecords.
            var query = Orm.Select<GoodsTraceCodeMappingEntity>()
                .Where(x => x.TenantId == tenantId);

            if (startDate.HasValue)
                query = query.Where(x => x.CreationTime >= startDate.Value);
            // The end day is inclusive, as in the other record queries.
            if (endDate.HasValue)
                query = query.Where(x => x.CreationTime <= endDate.Value.Date.AddDays(1));

            // The total is counted before paging.
            var total = 0L;
            var items = query
                .OrderByDescending(x => x.CreationTime)
                .Count(out total)
                .Page(page, pageSize)
                .ToList();

            // Rows come back as stored entities, not projected results.
            return (items, total);
        }

        /// <summary>
        /// 与商品档案关联查询追溯码解析参考数据
        /// </summary>
        public (List<TracePartsResult> Items, long Total) GetPartsWithGoods(
            string tenantId, string keyword, int page, int pageSize)
        {
            // A left join keeps mappings whose goods record is missing or in another tenant; they
            // come back with an empty name and spec.
            var query = Orm.Select<GoodsTraceCodeMappingEntity, GoodsBaseinfoEntity>()
                .LeftJoin((m, g) => Guid.Parse(m.GoodsId) == g.Id && g.TenantId == tenantId)
                .Where((m, g) => m.TenantId == tenantId);

            // A keyword matches a substring of either the goods name or the DI code.
            if (!string.IsNullOrWhiteSpace(keyword))
                query = query.Where((m, g) => (g.GoodName != null && g.GoodName.Contains(keyword))
                    || m.DICode.Contains(keyword));

            // The total counts the filtered rows before paging.
            var total = 0L;
            var items = query
                .OrderByDescending((m, g) => m.CreationTime)
                .Count(out total)
                .Page(page, pageSize)
                .ToList((m, g) => new TracePartsResult
                {
                    Id = m.Id,
                    GoodName = g.GoodName ?? "",
                    Spec = g.Spec ?? "",
                    DICode = m.DICode,
                    PackageLevel = m.PackageLevel,
                    PackageQty = m.PackageQty,
                    PackageSpec = m.PackageSpec ?? ""
                });

            // Ids in the results are mapping row Ids, not goods Ids.
            return (items, total);
        }

        /// <summary>
        /// 根据追溯码匹配外箱/中包信息
        /// </summary>
        public TraceMatchResult MatchTraceCode(string tenantId, string traceCode)
        {
            // 按完整追溯码或前7位DI码匹配
            var diCode = traceCode.Length >= 7 ? traceCode.Substring(0, 7) : traceCode;

            // A 20-character code matches rows whose DICode is the full code or its first 7
            // characters. A code shorter than 7 is compared whole. When several rows match, the
            // first returned wins, with no ordering given. The result is null when nothing
            // matches.
            var result = Orm.Select<GoodsTraceCodeMappingEntity, GoodsBaseinfoEntity>()
                .LeftJoin((m, g) => Guid.Parse(m.GoodsId) == g.Id && g.TenantId == tenantId)
                .Where((m, g) => m.TenantId == tenantId
                    && (m.DICode == traceCode || m.DICode == diCode))
                .First((m, g) => new TraceMatchResult
                {
                    GoodName = g.GoodName ?? "",
                    Spec = g.Spec ?? "",
                    DICode = m.DICode,
                    PackageLevel = m.PackageLevel,
                    PackageQty = m.PackageQty,
                    Factory = g.Factory ?? ""
                });

            // Goods fields fall back to empty strings when no goods record joined.
            return result;
        }
    }

    // 追溯解析参数查询结果（关联商品档案）
    public class TracePartsResult
    {
        /// <summary>
        /// This is the mapping row's Id, so it can address that row.
        /// </summary>
        public Guid Id { get; set; }
        /// <summary>
        /// Each string property starts empty, so callers read "" rather than null when nothing is
        /// assigned.
        /// </summary>
        public string GoodName { get; set; } = "";
        public string Spec { get; set; } = "";
        public string DICode { get; set; } = "";
        /// <summary>
        /// PackageLevel is 1 or more for rows written through the merge or replace paths, because
        /// of the clamping there.
        /// </summary>
        public int PackageLevel { get; set; }
        /// <summary>
        /// PackageQty is clamped to at least 1 on the same paths.
        /// </summary>
        public int PackageQty { get; set; }
        public string PackageSpec { get; set; } = "";
    }

    // 追溯码匹配结果
    public class TraceMatchResult
    {
        /// <summary>
        /// The string defaults here match the empty-string fallbacks in the MatchTraceCode
        /// projection.
        /// </summary>
        public string GoodName { get; set; } = "";
        public string Spec { get; set; } = "";
        public string DICode { get; set; } = "";
        /// <summary>
        /// PackageLevel is copied straight from the matched mapping row.
        /// </summary>
        public int PackageLevel { get; set; }
        public int PackageQty { get; set; }
        /// <summary>
        /// Factory comes from the goods record, or is "" when none joined.
        /// </summary>
        public string Factory { get; set; } = "";
    }
}
