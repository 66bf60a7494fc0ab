/*
 * Builds a tenant-scoped slow-moving stock report. It loads approved SKUs with positive stock,
 * then finds the goods codes sold since a cutoff date by matching recent sale headers to sale
 * lines; every other SKU counts as slow-moving. For those slow SKUs it looks up each code's latest
 * sale time across all history. It then derives stock value, category totals and two top-20
 * rankings in memory. NormalizeStaffKey is a separate static helper that turns an identifier
 * string into a canonical lowercase form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FreeSql;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos.Mobile;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 移动端只读看板数据访问层
    /// </summary>
    public partial class MobileDashboardDal : BaseDal
    {
        #region 滞销商品

        /// <summary>
        /// 滞销商品 TOP N
        /// </summary>
        /// <param name="days">滞销阈值天数，小于 7 天按 30 天处理，最大 365 天</param>
        /// <returns>days / 起止日期 / 总数 + 滞销数 + 滞销量/值 + 品类拆分 + TOP 20 滞销</returns>
        /// <remarks>
        /// 滞销定义：days 天内没有任何销售明细（关联销售单主表 OrderTime）的商品。
        /// 隔离：所有商品与销售查询均带当前用户 TenantId。
        /// 上限：TOP 20 防止响应过大。
        /// </remarks>
        public MobileSlowMovingDto GetSlowMoving(int days)
        {
            // Values below 7 jump to 30, not to 7: days=3 becomes 30, days=10 stays 10, and
            // days=400 is capped at 365.
            if (days < 7) days = 30;
            if (days > 365) days = 365;

            var tenantId = CurrentUser.TenantId;
            // The threshold is local midnight minus days, so the window covers every whole day
            // back to the threshold plus today so far.
            var now = DateTime.Now;
            var today = now.Date;
            var threshold = today.AddDays(-days);

            #region 第一段：拉当前租户所有可销合法 SKU（TenantId 强过滤）

            // 仅审核通过且有库存的 SKU 参与统计
            var skuList = Orm.Select<GoodsBaseinfoEntity>().Where(g => g.TenantId == tenantId)
                .Where(g => g.State == ESaveState.Check)
                .Where(g => g.StockQuantity > 0)
                .ToList(g => new
                {
                    g.GoodCode,
                    g.GoodName,
                    g.Spec,
                    g.Unit,
                    g.StockQuantity,
                    g.SalePrice,
                    g.GoodType
                });

            // totalSku includes SKUs with an empty GoodCode, which can never be classed as slow,
            // and it is later the denominator of the slow share.
            var totalSku = skuList.Count;
            // On the early return, the counts, values and lists are left at the DTO's defaults;
            // only the date range is filled.
            if (totalSku == 0)
            {
                // 早返回：当前租户完全无可销合法 SKU
                return new MobileSlowMovingDto
                {
                    Days = days,
                    StartDate = threshold.ToString("yyyy-MM-dd"),
                    EndDate = today.ToString("yyyy-MM-dd")
                };
            }

            #endregion

            #region 第二段：近 days 天内已销售的商品编码

            // 仅取近 threshold 天有销售单的订单号集合
            var recentOrderNos = Orm.Select<TradeSaleMainEntity>().Where(s => s.TenantId == tenantId)
                .Where(s => s.OrderTime >= threshold)
                .ToList(s => s.OrderNo);

            // Null and empty codes are skipped, and the HashSet collapses codes sold on several
            // orders.
            var soldSet = new HashSet<string>();
            // Skipping the line query when there are no recent orders avoids sending a Contains
            // over an empty list.
            if (recentOrderNos.Count > 0)
            {
                // 仅返回近 threshold 天销售明细的商品编码，在内存中求差集
                var soldGoodCodes = Orm.Select<TradeSaleListEntity>().Where(d => d.TenantId == tenantId)
                    .Where(d => recentOrderNos.Contains(d.OrderNo))
                    .ToList(d => d.GoodCode);
                foreach (var gc in soldGoodCodes)
                {
                    if (!string.IsNullOrEmpty(gc))
                        soldSet.Add(gc);
                }
            }

            var slowSkuList = skuList.Where(g => !string.IsNullOrEmpty(g.GoodCode) && !soldSet.Contains(g.GoodCode)).ToList();

            #endregion

            #region 第三段：滞销 SKU 最近下单时间

            // 先抽出所有滞销 SKU 的 GoodCode 集合（去重）
            var slowCodes = slowSkuList.Select(g => g.GoodCode).Distinct().ToList();

            // 搜集每个商品编码对应的销售单单号+OrderTime
            var lastSaleByCode = new Dictionary<string, DateTime>();
            // This lookup is not limited to the window, so it finds older sales of the slow codes.
            // Their recent orders were already excluded, so any time found falls before the
            // threshold.
            if (slowCodes.Count > 0)
            {
                // 一次拿齐 GoodCode → OrderNo 集合
                var slowOrderDetails = Orm.Select<TradeSaleListEntity>().Where(d => d.TenantId == tenantId)
                    .Where(d => slowCodes.Contains(d.GoodCode))
                    .ToList(d => new { d.GoodCode, d.OrderNo });
                // Only distinct, non-empty order numbers are looked up in the header table.
                var slowOrderNos = slowOrderDetails.Select(x => x.OrderNo).Where(n => !string.IsNullOrEmpty(n)).Distinct().ToList();

                // 只取这些单号的 OrderTime
                var orderNoToTime = new Dictionary<string, DateTime>();
                if (slowOrderNos.Count > 0)
                {
                    var headers = Orm.Select<TradeSaleMainEntity>().Where(m => m.TenantId == tenantId)
                        .Where(m => slowOrderNos.Contains(m.OrderNo))
                        .ToList(m => new { m.OrderNo, m.OrderTime });
                    foreach (var h in headers)
                    {
                        // If two headers share an order number, the later row in the result
                        // overwrites the earlier one.
                        if (!string.IsNullOrEmpty(h.OrderNo))
                            orderNoToTime[h.OrderNo] = h.OrderTime;
                    }
                }

                // 把每个 GoodCode 的最晚 OrderTime 填回 lastSaleByCode
                foreach (var x in slowOrderDetails)
                {
                    if (string.IsNullOrEmpty(x.GoodCode) || string.IsNullOrEmpty(x.OrderNo))
                        continue;
                    if (!orderNoToTime.TryGetValue(x.OrderNo, out var orderTime))
                        continue;
                    // This keeps the latest time per code. For example, lines on orders dated the
                    // 3rd and then the 1st leave the 3rd.
                    if (!lastSaleByCode.TryGetValue(x.GoodCode, out var existing) || orderTime > existing)
                        lastSaleByCode[x.GoodCode] = orderTime;
                }
            }

            #endregion

            #region 第四段：组装"滞销商品 DTO" + 统计量

            var slowGoodsItems = new List<MobileSlowMovingGoodsItem>(slowSkuList.Count);
            foreach (var g in slowSkuList)
            {
                // Value is priced at the sale price, not at cost: 12 units × 5.50 gives 66.00.
                var stockValue = (decimal)g.StockQuantity * g.SalePrice;
                DateTime? lastSaleDate = lastSaleByCode.TryGetValue(g.GoodCode, out var dt) ? (DateTime?)dt : null;
                // DaysSinceLastSale is −1 when no earlier sale, or no matching header, was found.
                // Otherwise it counts whole days from the sale's date to today: a sale 45 days ago
                // gives 45. The Max clamps sale dates after today to 0.
                var days2 = lastSaleDate.HasValue ? Math.Max(0, (today - lastSaleDate.Value.Date).Days) : -1;

                // 品类映射：无中文名时归为"其它"
                var chineseName = g.GoodType.ToChineseName();
                // A null or empty mapped name falls into the "其它" bucket, so every item has a
                // category key.
                var categoryName = string.IsNullOrEmpty(chineseName) ? "其它" : chineseName;

                slowGoodsItems.Add(new MobileSlowMovingGoodsItem
                {
                    GoodCode = g.GoodCode ?? string.Empty,
                    GoodName = g.GoodName ?? string.Empty,
                    Spec = g.Spec ?? string.Empty,
                    Unit = g.Unit ?? string.Empty,
                    CategoryName = categoryName,
                    StockQuantity = g.StockQuantity,
                    SalePrice = g.SalePrice,
                    StockValue = stockValue,
                    LastSaleDate = lastSaleDate,
                    DaysSinceLastSale = days2
                });
            }

            // The slow share is slowSku / totalSku × 100, rounded to 2 places: 8 slow out of 40
            // gives 20.00.
            var slowSku = slowGoodsItems.Count;
            var slowStockQty = slowGoodsItems.Sum(x => x.StockQuantity);
            var slowStockValue = slowGoodsItems.Sum(x => x.StockValue);

            // 百分比：按 SKU 数计算（注意避免 0 除）
            var slowSkuSharePct = totalSku > 0 ? Math.Round((decimal)slowSku / (decimal)totalSku * 100m, 2) : 0m;

            #endregion

            #region 第五段：品类分布（GoodsType → 中文名）

            // Each category's share is its stock value over the total slow stock value. A category
            // worth 300 out of 1200 gets 25.00, and every share is 0 when the total is 0.
            // Categories are sorted by value, largest first.
            var categoriesGrouped = slowGoodsItems.GroupBy(x => x.CategoryName)
                .Select(g => new MobileSlowMovingCategoryItem
                {
                    CategoryName = g.Key,
                    SkuCount = g.Count(),
                    StockQty = g.Sum(x => x.StockQuantity),
                    StockValue = g.Sum(x => x.StockValue),
                    SharePct = slowStockValue > 0m ? Math.Round(g.Sum(x => x.StockValue) / slowStockValue * 100m, 2) : 0m
                })
                .OrderByDescending(c => c.StockValue)
                .ToList();

            #endregion

            #region 第六段：TOP 20（按 StockValue 和 StockQuantity 双维度）

            // The two rankings are independent, so an item can appear in both. Take(20) returns
            // fewer items when fewer SKUs are slow.
            var topByValue = slowGoodsItems.OrderByDescending(x => x.StockValue).Take(20).ToList();
            var topByQuantity = slowGoodsItems.OrderByDescending(x => x.StockQuantity).Take(20).ToList();

            #endregion

            // StartDate is the inclusive threshold day and EndDate is today, both formatted as
            // yyyy-MM-dd.
            return new MobileSlowMovingDto
            {
                Days = days,
                StartDate = threshold.ToString("yyyy-MM-dd"),
                EndDate = today.ToString("yyyy-MM-dd"),
                TotalSku = totalSku,
                SlowSku = slowSku,
                SlowStockQty = slowStockQty,
                SlowStockValue = slowStockValue,
                SlowSkuSharePct = slowSkuSharePct,
                Categories = categoriesGrouped,
                TopByValue = topByValue,
                TopByQuantity = topByQuantity
            };
        }

        /// <summary>
        /// 规范化操作人 ID 为小写 D 格式 Guid 字符串。
        /// </summary>
        /// <remarks>
        /// 1. 非 null + 非空 + 可解析为 Guid → 小写 D 格式，等于 guid.ToString("D")
        /// 2. 非 null + 非空 + 无法解析为 Guid → 返回 raw.Trim().ToLowerInvariant()
        /// 3. 空串 / 全空白 / null → 返回 string.Empty
        /// </remarks>
        private static string NormalizeStaffKey(string raw)
        {
            // Null, empty and whitespace-only input all map to the same empty key.
            if (string.IsNullOrWhiteSpace(raw))
            {
                return string.Empty;
            }

            var trimmed = raw.Trim();
            // Guid.TryParse also accepts forms such as braced or hyphen-less GUIDs, so all of them
            // reduce to the same key. Text that is not a GUID is only trimmed and lowercased with
            // the invariant culture.
            if (!Guid.TryParse(trimmed, out var parsed))
            {
                return trimmed.ToLowerInvariant();
            }

            // The "D" format gives lowercase hex with hyphens, so differently cased inputs for the
            // same GUID compare equal.
            return parsed.ToString("D");
        }

        #endregion
    }
}
