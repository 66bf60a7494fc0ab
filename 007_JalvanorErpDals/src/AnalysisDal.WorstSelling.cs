/*
 * Builds a paged list of the current tenant's goods that have stock but no sale order since a
 * cutoff date. The first query collects the codes of recently sold goods, and the second excludes
 * those codes from the stocked goods. It then applies an optional keyword filter, sorts by stock
 * value, counts and pages the rows, and projects each row to a flat object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FreeSql;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Enums;

namespace Jalvanor.Erp.Dals
{
    public partial class AnalysisDal : BaseDal
    {
        /// <summary>
        /// 滞销品预警列表（最近N天无销售但有库存的商品），分页统计
        /// </summary>
        public (int total, List<object> data) GetWorstSellingList(string keyword, int daysThreshold, int pageIndex, int pageSize)
        {
            long total = 0;
            // Cutoff is midnight daysThreshold days before today, e.g. 30 means orders at or after
            // that midnight count as recent sales.
            DateTime thresholdDate = DateTime.Today.AddDays(-daysThreshold);

            // Materialised as distinct good codes so the next query can exclude them by
            // membership.
            var soldRecently = Orm.Select<TradeSaleListEntity, TradeSaleMainEntity>()
                .LeftJoin((d, m) => d.OrderNo == m.OrderNo && d.TenantId == m.TenantId)
                .Where((d, m) => m.TenantId == CurrentUser.TenantId && m.OrderType == OrderTypeStatus.销售 && m.OrderTime >= thresholdDate)
                .GroupBy((d, m) => d.GoodCode)
                .ToList(g => g.Key);

            // A good qualifies if either its regular or its split stock is positive.
            var allStocked = Orm.Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == CurrentUser.TenantId && (g.StockQuantity > 0 || g.ChaiLingStockQuantity > 0))
                .Where(g => !soldRecently.Contains(g.GoodCode));

            if (!string.IsNullOrWhiteSpace(keyword))
            {
                allStocked = allStocked.Where(g => g.GoodName.Contains(keyword) || g.GoodCode.Contains(keyword) || g.DoCode.Contains(keyword) || g.GoodBarCode.Contains(keyword));
            }

            // Stock value uses only StockQuantity × LastBuyinPrice (e.g. 10 × 2.5 = 25), so goods
            // holding only split stock sort as zero. The count is taken before paging, so total
            // covers every matching row.
            var data = allStocked
                .OrderByDescending(g => g.StockQuantity * g.LastBuyinPrice)
                .Count(out total)
                .Page(pageIndex, pageSize)
                .ToList(g => new
                {
                    GoodCode = g.GoodCode ?? string.Empty,
                    GoodName = g.GoodName ?? string.Empty,
                    PackageSpec = g.PackageSpec ?? string.Empty,
                    Factory = g.Factory ?? string.Empty,
                    GoodsUnit = g.Unit ?? string.Empty,
                    StockQuantity = (decimal)g.StockQuantity,
                    LastBuyinPrice = g.LastBuyinPrice,
                    SalePrice = g.SalePrice,
                    StockValue = g.StockQuantity * g.LastBuyinPrice
                });

            return ((int)total, data.Cast<object>().ToList());
        }
    }
}
