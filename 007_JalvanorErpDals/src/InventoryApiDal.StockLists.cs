/*
 * Builds the paged lists behind the stock query, loss/overflow and cost-change pages, scoped to
 * the current user's tenant. Each method runs one filtered, ordered query and counts every
 * matching row before taking the requested page. It then loads the goods records for only the
 * codes on that page and copies their names, makers, units and prices onto the results. The goods
 * records come from a second query keyed by goods code, so a row whose goods record is missing
 * keeps blank or default goods fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FreeSql;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Mapster;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 库存查询、报损报溢列表、成本变更列表（库存查询页 / 损益管理页 / 成本变更页）
    /// </summary>
    public partial class InventoryApiDal : BaseDal<GoodsBatchEntity>
    {
        /// <summary>
        /// 批次库存分页。keyword 匹配商品名称/编码/助记码/条码；stockStatus：normal 库存正常、low 库存偏低
        /// （0 &lt; 库存 &lt;= 预警数量）、out 已缺货（库存 &lt;= 0），null 为全部；未勾选 includeZeroStock 时隐藏 0 库存批次。
        /// </summary>
        public (List<GoodsBatchEntity>, long) GetStockList(string keyword, string stockStatus, int pageIndex, int pageSize,
            int? goodType, string batchNo, bool includeZeroStock)
        {
            var tenantId = CurrentUser.TenantId;
            // The enum value is computed outside the query so the expression compares against a
            // plain value. When goodType is null the 0 is never used, because its filter is
            // skipped.
            var type = (GoodsType)(goodType ?? 0);
            // With a warning quantity of 10, stock 5 is low, 12 is normal, and 0 or -3 is out. A
            // goods item whose warning quantity is 0 or less never counts as low, so any positive
            // stock is normal. The zero-stock filter is skipped for "out" so zero batches still
            // appear there. It removes only exactly 0, so negative-stock batches stay visible.
            // Count captures the total of all matching rows before Page cuts out one page.
            var batches = Orm.Select<GoodsBatchEntity, GoodsBaseinfoEntity>()
                .LeftJoin((b, g) => b.GoodCode == g.GoodCode && b.TenantId == g.TenantId)
                .Where((b, g) => b.TenantId == tenantId)
                .WhereIf(!string.IsNullOrEmpty(keyword), (b, g) => g.GoodName.Contains(keyword) || g.GoodCode.Contains(keyword)
                    || g.DoCode.Contains(keyword) || g.GoodBarCode.Contains(keyword))
                .WhereIf(!string.IsNullOrEmpty(batchNo), (b, g) => b.BatchNo.Contains(batchNo))
                .WhereIf(goodType.HasValue, (b, g) => g.GoodType == type)
                .WhereIf(stockStatus == "out", (b, g) => b.StockQuantity <= 0)
                .WhereIf(stockStatus == "low", (b, g) => b.StockQuantity > 0 && g.WarningStockQuantity > 0 && b.StockQuantity <= g.WarningStockQuantity)
                .WhereIf(stockStatus == "normal", (b, g) => b.StockQuantity > 0 && (g.WarningStockQuantity <= 0 || b.StockQuantity > g.WarningStockQuantity))
                .WhereIf(!includeZeroStock && stockStatus != "out", (b, g) => b.StockQuantity != 0)
                .OrderBy((b, g) => b.GoodCode).OrderBy((b, g) => b.UsefulDate)
                .Count(out var total)
                .Page(pageIndex, pageSize)
                .ToList((b, g) => b);

            // Distinct goods codes on this page. The empty check skips the goods query entirely
            // when the page has no rows.
            var codes = batches.Select(b => b.GoodCode).Distinct().ToList();
            // Several goods rows with one code are tolerated: GroupBy keeps the first, so
            // ToDictionary cannot throw on a repeated key.
            var goods = codes.Count == 0 ? new Dictionary<string, GoodsBaseinfoEntity>() : Orm.Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId && codes.Contains(g.GoodCode)).ToList()
                .GroupBy(g => g.GoodCode).ToDictionary(x => x.Key, x => x.First());
            foreach (var b in batches)
            {
                // A batch with no goods record keeps whatever name and price fields it already
                // carries.
                if (!goods.TryGetValue(b.GoodCode, out var g)) continue;
                b.GoodName = g.GoodName ?? string.Empty;
                b.Factory = g.Factory ?? string.Empty;
                b.PackageSpec = g.PackageSpec ?? string.Empty;
                // An IsChaiLing batch shows ChaiLingUnit and any other batch shows Unit; either
                // falls back to an empty string.
                b.GoodsUnit = (b.IsChaiLing ? g.ChaiLingUnit : g.Unit) ?? string.Empty;
                b.SalePrice = g.SalePrice;
                b.ChaiLingSalePrice = g.ChaiLingSalePrice;
            }
            return (batches, total);
        }

        /// <summary>
        /// 报损报溢单分页。type 为空时取 types 中的单据类型；auditStatus 99 为全部；时间按录入时间；
        /// keyword 匹配商品编码/名称/批号。数量按库存方向带符号（报损为负、报溢为正）。
        /// </summary>
        public (List<StockLossListDto>, long) GetStockLossList(string keyword, string type, DateTime? startDate, DateTime? endDate,
            int auditStatus, int pageIndex, int pageSize, string[] types)
        {
            var tenantId = CurrentUser.TenantId;
            var status = (AuditStatus)auditStatus;
            // The names live on the goods records, so the keyword is first turned into the list of
            // goods codes whose name or code contains it. The change rows are then matched on
            // batch number or on membership in that list. With no keyword the list stays empty and
            // its filter is skipped.
            var matchCodes = string.IsNullOrEmpty(keyword) ? new List<string>() : Orm.Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId && (g.GoodName.Contains(keyword) || g.GoodCode.Contains(keyword)))
                .ToList(g => g.GoodCode);
            // When type is empty the rows are limited to the codes in types; otherwise only the
            // one given type is used. The audit filter is dropped when auditStatus equals
            // AuditStatus.All, and both date bounds are inclusive on CreationTime.
            var rows = Orm.Select<StockChangeDetailEntity>()
                .Where(s => s.TenantId == tenantId)
                .WhereIf(string.IsNullOrEmpty(type), s => types.Contains(s.Trdype))
                .WhereIf(!string.IsNullOrEmpty(type), s => s.Trdype == type)
                .WhereIf(auditStatus != (int)AuditStatus.All, s => s.AuditStatus == status)
                .WhereIf(startDate.HasValue, s => s.CreationTime >= startDate.Value)
                .WhereIf(endDate.HasValue, s => s.CreationTime <= endDate.Value)
                .WhereIf(!string.IsNullOrEmpty(keyword), s => s.BatchNo.Contains(keyword) || matchCodes.Contains(s.GoodCode))
                .OrderByDescending(s => s.CreationTime)
                .Count(out var total)
                .Page(pageIndex, pageSize)
                .ToList();

            var codes = rows.Select(r => r.GoodCode).Distinct().ToList();
            var goods = codes.Count == 0 ? new Dictionary<string, GoodsBaseinfoEntity>() : Orm.Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId && codes.Contains(g.GoodCode)).ToList()
                .GroupBy(g => g.GoodCode).ToDictionary(x => x.Key, x => x.First());
            var list = rows.Select(r =>
            {
                // TryGetValue leaves g null when the goods record is missing, and every
                // goods-derived field then falls back to an empty string.
                goods.TryGetValue(r.GoodCode, out var g);
                return new StockLossListDto
                {
                    Id = r.Id,
                    CreationTime = r.CreationTime,
                    OrderNo = r.OrderNo ?? string.Empty,
                    Trdype = r.Trdype ?? string.Empty,
                    AuditStatus = r.AuditStatus,
                    AdjTime = r.AdjTime,
                    AuditTime = r.AuditTime,
                    AuditorId = r.AuditorId ?? string.Empty,
                    AuditRemark = r.AuditRemark ?? string.Empty,
                    GoodCode = r.GoodCode ?? string.Empty,
                    BatchNo = r.BatchNo ?? string.Empty,
                    GoodStdCode = r.GoodStdCode ?? string.Empty,
                    GoodName = g?.GoodName ?? string.Empty,
                    Spec = g?.Spec ?? string.Empty,
                    Factory = g?.Factory ?? string.Empty,
                    PackageSpec = g?.PackageSpec ?? string.Empty,
                    Unit = g?.Unit ?? string.Empty,
                    ChaiLingUnit = g?.ChaiLingUnit ?? string.Empty,
                    AllStcAdjQty = r.AllStcAdjQty,
                    ChaiLingStcAdjQty = r.ChaiLingStcAdjQty
                };
            }).ToList();
            return (list, total);
        }

        /// <summary>
        /// 成本变更记录分页。chailingStatus：0 全部、1 非拆零、2 拆零；时间按单据时间；keyword 匹配商品编码/名称/批号/单号。
        /// </summary>
        public (List<GoodsBatchCostChangeRecordDto>, long) GetCostChangeList(string keyword, int chailingStatus,
            DateTime? startDate, DateTime? endDate, int pageIndex, int pageSize)
        {
            var tenantId = CurrentUser.TenantId;
            // Only the goods name is pre-matched here; goods code, batch number and order number
            // are matched directly on the cost records below.
            var matchCodes = string.IsNullOrEmpty(keyword) ? new List<string>() : Orm.Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId && g.GoodName.Contains(keyword))
                .ToList(g => g.GoodCode);
            // chailingStatus 1 keeps records that are not IsChaiLing and 2 keeps IsChaiLing ones.
            // Any other value, such as 0, applies neither filter.
            var records = Orm.Select<GoodsBatchCostChangeRecordEntity>()
                .Where(x => x.TenantId == tenantId)
                .WhereIf(chailingStatus == 1, x => x.IsChaiLing == false)
                .WhereIf(chailingStatus == 2, x => x.IsChaiLing == true)
                .WhereIf(startDate.HasValue, x => x.OrderTime >= startDate.Value)
                .WhereIf(endDate.HasValue, x => x.OrderTime <= endDate.Value)
                .WhereIf(!string.IsNullOrEmpty(keyword), x => x.GoodCode.Contains(keyword) || x.BatchNo.Contains(keyword)
                    || x.OrderNo.Contains(keyword) || matchCodes.Contains(x.GoodCode))
                .OrderByDescending(x => x.OrderTime)
                .Count(out var total)
                .Page(pageIndex, pageSize)
                .ToList();

            var codes = records.Select(x => x.GoodCode).Distinct().ToList();
            var goods = codes.Count == 0 ? new Dictionary<string, GoodsBaseinfoEntity>() : Orm.Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId && codes.Contains(g.GoodCode)).ToList()
                .GroupBy(g => g.GoodCode).ToDictionary(x => x.Key, x => x.First());
            var list = records.Select(r =>
            {
                // The DTO is first filled from the goods record, then the cost record is mapped
                // onto that same object, so for properties the two share, the record's values win.
                var dto = goods.TryGetValue(r.GoodCode, out var g) ? g.Adapt<GoodsBatchCostChangeRecordDto>() : new GoodsBatchCostChangeRecordDto();
                return r.Adapt(dto);
            }).ToList();
            return (list, total);
        }
    }
}
