/*
 * Builds one page of sale-record rows for the current tenant by merging sale order lines with
 * return order lines, filtered by a goods search text, a split-sale flag and a date range. The top
 * skip + pageSize sale rows, newest first, are read from the database, while every matching return
 * row is loaded. Both sets are merged, sorted by OrderTime descending and paged in memory. The
 * total is a database count of sales plus the number of loaded returns. Supplier ids on the page
 * are then parsed as Guids and resolved to names with a single lookup.
 */
using System;
using System.Collections.Generic;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 进销存统计分析类
    /// </summary>
    public partial class AnalysisDal : BaseDal
    {

        /// <summary>
        /// 获取销售记录列表（从销售单/退货单明细）
        /// </summary>
        public (int TotalCount, List<object> Items) GetSaleRecordList(string goodCode, int chailingStatus, DateTime? startTime, DateTime? endTime, int pageIndex, int pageSize)
        {
            // Converts a 1-based page number to a row offset, e.g. pageIndex 3 with pageSize 20
            // gives skip 40; a pageIndex of 0 or below is clamped to offset 0.
            int skip = (pageIndex - 1) * pageSize;
            if (skip < 0) skip = 0;

            // Number of newest sale rows needed so the merged list still covers the requested
            // page, e.g. 40 + 20 = 60; if the sum comes out below pageSize, as after an int
            // overflow, it falls back to pageSize.
            int needed = skip + pageSize;
            if (needed < pageSize) needed = pageSize;

            // 销售单
            var saleBase = Orm.Select<TradeSaleMainEntity>()
                .From<TradeSaleListEntity, GoodsBaseinfoEntity>()
                .InnerJoin((m, d, gb) => d.OrderNo == m.OrderNo && d.TenantId == m.TenantId)
                .LeftJoin((m, d, gb) => d.GoodCode == gb.GoodCode && gb.TenantId == m.TenantId)
                .Where((m, d, gb) => m.TenantId == CurrentUser.TenantId);

            // The search text matches as a substring of the line's goods code or of the goods
            // name, DoCode or barcode from the left-joined goods record.
            if (!string.IsNullOrEmpty(goodCode))
            {
                saleBase = saleBase.Where((m, d, gb) =>
                    d.GoodCode.Contains(goodCode) ||
                    gb.GoodName.Contains(goodCode) ||
                    gb.DoCode.Contains(goodCode) ||
                    gb.GoodBarCode.Contains(goodCode));
            }

            // 1 keeps only whole-unit lines and 2 keeps only split (IsChaiLing) lines; any other
            // value applies no split filter.
            if (chailingStatus == 1)
            {
                saleBase = saleBase.Where((m, d, gb) => d.IsChaiLing == false);
            }
            else if (chailingStatus == 2)
            {
                saleBase = saleBase.Where((m, d, gb) => d.IsChaiLing == true);
            }

            // The start bound drops its time part, so the whole start day is included.
            if (startTime.HasValue)
            {
                saleBase = saleBase.Where((m, d, gb) => m.OrderTime >= startTime.Value.Date);
            }

            // The end bound is exclusive at the next midnight, so an endTime of 14:30 still admits
            // orders later that same day.
            if (endTime.HasValue)
            {
                saleBase = saleBase.Where((m, d, gb) => m.OrderTime < endTime.Value.Date.AddDays(1));
            }

            int saleCount;
            // With no search text the count skips the goods join. Its filters must match
            // saleBase's, or totalCount will not agree with the rows that are returned.
            if (string.IsNullOrEmpty(goodCode))
            {
                // 无商品筛选时不关联商品资料计数
                var saleCountQuery = Orm.Select<TradeSaleMainEntity>()
                    .From<TradeSaleListEntity>()
                    .InnerJoin((m, d) => d.OrderNo == m.OrderNo && d.TenantId == m.TenantId)
                    .Where((m, d) => m.TenantId == CurrentUser.TenantId);

                if (chailingStatus == 1)
                {
                    saleCountQuery = saleCountQuery.Where((m, d) => d.IsChaiLing == false);
                }
                else if (chailingStatus == 2)
                {
                    saleCountQuery = saleCountQuery.Where((m, d) => d.IsChaiLing == true);
                }

                if (startTime.HasValue)
                {
                    saleCountQuery = saleCountQuery.Where((m, d) => m.OrderTime >= startTime.Value.Date);
                }

                if (endTime.HasValue)
                {
                    saleCountQuery = saleCountQuery.Where((m, d) => m.OrderTime < endTime.Value.Date.AddDays(1));
                }

                // Count returns a long and is narrowed to int here.
                saleCount = (int)saleCountQuery.Count();
            }
            else
            {
                // With search text, the count has to run on the goods-joined query because the
                // filter reads goods fields.
                saleCount = (int)saleBase.Count();
            }

            // 退货单
            var rtninBase = Orm.Select<TradeRtninListEntity>()
                .From<TradeRtninMainEntity, GoodsBaseinfoEntity>()
                .LeftJoin((d, m, gb) => d.OrderNo == m.OrderNo && d.TenantId == m.TenantId)
                .LeftJoin((d, m, gb) => d.GoodCode == gb.GoodCode && gb.TenantId == m.TenantId)
                .Where((d, m, gb) => m.TenantId == CurrentUser.TenantId);

            if (!string.IsNullOrEmpty(goodCode))
            {
                rtninBase = rtninBase.Where((d, m, gb) =>
                    d.GoodCode.Contains(goodCode) ||
                    gb.GoodName.Contains(goodCode) ||
                    gb.DoCode.Contains(goodCode) ||
                    gb.GoodBarCode.Contains(goodCode));
            }

            if (chailingStatus == 1)
            {
                rtninBase = rtninBase.Where((d, m, gb) => d.IsChaiLing == false);
            }
            else if (chailingStatus == 2)
            {
                rtninBase = rtninBase.Where((d, m, gb) => d.IsChaiLing == true);
            }

            if (startTime.HasValue)
            {
                rtninBase = rtninBase.Where((d, m, gb) => m.OrderTime >= startTime.Value.Date);
            }

            if (endTime.HasValue)
            {
                rtninBase = rtninBase.Where((d, m, gb) => m.OrderTime < endTime.Value.Date.AddDays(1));
            }

            // 并集之后的全局排序后分页
            var saleList = saleBase
                .OrderByDescending((m, d, gb) => m.OrderTime)
                .Take(needed)
                .ToList((m, d, gb) => new SaleRecordRow
                {
                    OrderNo = m.OrderNo,
                    OrderTime = m.OrderTime,
                    OrderType = 5,
                    GoodCode = d.GoodCode,
                    GoodName = gb != null ? (gb.GoodName ?? string.Empty) : string.Empty,
                    Factory = gb != null ? (gb.Factory ?? string.Empty) : string.Empty,
                    PackageSpec = gb != null ? (gb.PackageSpec ?? string.Empty) : string.Empty,
                    Aprvno = gb != null ? (gb.Aprvno ?? string.Empty) : string.Empty,
                    GoodType = gb != null ? (int)gb.GoodType : 0,
                    GoodsUnit = gb != null ? (d.IsChaiLing ? (gb.ChaiLingUnit ?? string.Empty) : (gb.Unit ?? string.Empty)) : string.Empty,
                    BatchNo = d.BatchNo ?? string.Empty,
                    IsChaiLing = d.IsChaiLing,
                    Quantity = d.Quantity,
                    Price = d.Price,
                    TotalAmt = d.TotalAmt,
                    SupplierId = d.SupplierId ?? string.Empty
                });

            // 退货单
            var rtninList = rtninBase
                .ToList((d, m, gb) => new SaleRecordRow
                {
                    OrderNo = m.OrderNo,
                    OrderTime = m.OrderTime,
                    OrderType = 6,
                    GoodCode = d.GoodCode,
                    GoodName = gb != null ? (gb.GoodName ?? string.Empty) : string.Empty,
                    Factory = gb != null ? (gb.Factory ?? string.Empty) : string.Empty,
                    PackageSpec = gb != null ? (gb.PackageSpec ?? string.Empty) : string.Empty,
                    Aprvno = gb != null ? (gb.Aprvno ?? string.Empty) : string.Empty,
                    GoodType = gb != null ? (int)gb.GoodType : 0,
                    GoodsUnit = gb != null ? (d.IsChaiLing ? (gb.ChaiLingUnit ?? string.Empty) : (gb.Unit ?? string.Empty)) : string.Empty,
                    BatchNo = d.BatchNo ?? string.Empty,
                    IsChaiLing = d.IsChaiLing,
                    Quantity = -d.Quantity,
                    Price = d.Price,
                    TotalAmt = -d.TotalAmt,
                    SupplierId = d.SupplierId ?? string.Empty
                });

            // The sale count comes from the database, while the return count comes from the loaded
            // list.
            int totalCount = saleCount + rtninList.Count;
            // Concatenates the lists, sorts by OrderTime descending and slices the page. LINQ's
            // sort is stable, so on equal times sale rows stay ahead of return rows.
            var pageList = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Take(System.Linq.Enumerable.Skip(System.Linq.Enumerable.OrderByDescending(System.Linq.Enumerable.Concat(saleList, rtninList), x => x.OrderTime), skip), pageSize));

            // 将上游供应商ID映射为名称（来自主数据表）
            var supplierCtx = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
            foreach (var sid in System.Linq.Enumerable.Distinct(System.Linq.Enumerable.Where(System.Linq.Enumerable.Select(pageList, x => x.SupplierId), s => !string.IsNullOrEmpty(s))))
            {
                Guid gid;
                if (Guid.TryParse(sid, out gid))
                {
                    supplierCtx[sid] = gid;
                }
            }
            // The database is queried only when at least one id parsed.
            if (supplierCtx.Count > 0)
            {
                var idList = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Distinct(supplierCtx.Values));
                var suppliers = Orm.Select<SupplierEntity>().Where(s => idList.Contains(s.Id));
                // Grouping by Id before ToDictionary keeps duplicate keys from throwing. The first
                // name in each group wins, and a null name becomes an empty string.
                var supplierMap = System.Linq.Enumerable.ToDictionary(System.Linq.Enumerable.GroupBy(suppliers.ToList(s => new { s.Id, s.SupplierName }), s => s.Id),
                    g => g.Key, g => System.Linq.Enumerable.First(g).SupplierName ?? string.Empty);
                foreach (var item in pageList)
                {
                    if (!string.IsNullOrEmpty(item.SupplierId))
                    {
                        Guid gid;
                        string name;
                        // Rows whose id did not parse, or whose supplier was not found, keep their
                        // existing SupplierName.
                        if (supplierCtx.TryGetValue(item.SupplierId, out gid) && supplierMap.TryGetValue(gid, out name))
                        {
                            item.SupplierName = name;
                        }
                    }
                }
            }

            // The typed rows are cast to object to fit the tuple's List<object> element type.
            var itemsList = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<object>(pageList));

            return (totalCount, itemsList);
        }
    }
}
