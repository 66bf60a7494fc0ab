/*
 * Builds the mobile inventory-turnover report for the current tenant over a trailing period. It
 * collects sale order numbers in the window and sums cost × quantity from their detail lines per
 * good code, then sums positive-stock batches per good code. Overall, category, per-good and
 * age-bucket figures are all derived from these two maps and the batch list. Both maps must be
 * filled before the good-code union and base-info lookup. The stock total must be known before any
 * share percentage is computed. Each rate is period COGS divided by current stock value, and days
 * are the period length divided by that rate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FreeSql.Internal;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos.Mobile;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 移动端 库存周转率
    /// 公式：周转率 = 期间销售成本(COGS) / 当前在库金额
    ///       周转天数 = 期间天数 / 周转率
    /// </summary>
    public partial class MobileDashboardDal
    {
        /// <summary>
        /// Projection of the base-info columns needed to label goods and assign them to a category;
        /// filled only by the lookup query below.
        /// </summary>
        private sealed class TurnoverGoodsInfo
        {
            public string GoodCode { get; set; }
            public string GoodName { get; set; }
            public string Spec { get; set; }
            public string Unit { get; set; }
            public GoodsType GoodType { get; set; }
        }

        /// <param name="days">期间天数，>= 7</param>
        public MobileTurnoverDto GetTurnover(int days)
        {
            // An input under 7 falls back to 30, not 7, and anything over 365 is capped: 5 becomes
            // 30, 400 becomes 365.
            if (days < 7) days = 30;
            if (days > 365) days = 365;

            var tenantId = CurrentUser.TenantId;
            var now = DateTime.Now;
            var today = now.Date;
            // The query keeps OrderTime from start up to the end of today, so days = 30 spans 31
            // calendar dates, today included.
            var start = today.AddDays(-days);

            // 1. 区间内订单
            var saleNos = BaseDal.Orm.Select<TradeSaleMainEntity>()
                .Where(m => m.TenantId == tenantId)
                .Where(m => m.OrderTime >= start && m.OrderTime < today.AddDays(1))
                .ToList(m => m.OrderNo);
            // Empty order numbers and duplicates are dropped before the IN query; with none left,
            // the detail query is skipped and COGS stays 0.
            var orderNos = saleNos.Where(n => !string.IsNullOrEmpty(n)).Distinct().ToList();

            // 2. COGS = Sum(成本价 × 销量)，按商品编号聚合
            decimal cogsAmount = 0;
            // Per good code: summed cost amount and summed quantity sold.
            var goodsSold = new Dictionary<string, (decimal cogs, int qty)>();
            if (orderNos.Count > 0)
            {
                var details = BaseDal.Orm.Select<TradeSaleListEntity>()
                    .Where(d => d.TenantId == tenantId)
                    .Where(d => orderNos.Contains(d.OrderNo))
                    .ToList(d => new { d.GoodCode, d.Quantity, d.CostPrice });
                foreach (var d in details)
                {
                    // Every line adds to the overall COGS, but only lines with a good code reach
                    // the per-good map, so per-good sums can total less than cogsAmount.
                    var cost = d.CostPrice * d.Quantity;
                    cogsAmount += cost;
                    if (!string.IsNullOrEmpty(d.GoodCode))
                    {
                        // Tuples are rebuilt and stored back because the dictionary holds them by
                        // value.
                        if (goodsSold.TryGetValue(d.GoodCode, out var s))
                            goodsSold[d.GoodCode] = (s.cogs + cost, s.qty + d.Quantity);
                        else
                            goodsSold[d.GoodCode] = (cost, d.Quantity);
                    }
                }
            }

            // 3. 在库批次
            var batches = BaseDal.Orm.Select<GoodsBatchEntity>()
                .Where(b => b.TenantId == tenantId)
                .Where(b => b.StockQuantity > 0)
                .ToList(b => new
                {
                    b.GoodCode,
                    b.StockQuantity,
                    b.CostPrice,
                    b.LastBuyinTime,
                    b.CreationTime,
                });

            // 4. 每商品在库量/在库金额 + 总在库
            var goodsStock = new Dictionary<string, (int qty, decimal value)>();
            decimal totalStockValue = 0;
            int totalStockQty = 0;
            // Batches without a good code still count toward total stock value and quantity but
            // not toward any good, category or stockedSku.
            foreach (var b in batches)
            {
                var val = b.CostPrice * b.StockQuantity;
                totalStockValue += val;
                totalStockQty += b.StockQuantity;
                if (string.IsNullOrEmpty(b.GoodCode)) continue;
                if (goodsStock.TryGetValue(b.GoodCode, out var cur))
                    goodsStock[b.GoodCode] = (cur.qty + b.StockQuantity, cur.value + val);
                else
                    goodsStock[b.GoodCode] = (b.StockQuantity, val);
            }
            int stockedSku = goodsStock.Count;

            // 5. 主指标
            var turnover = totalStockValue > 0 ? Math.Round(cogsAmount / totalStockValue, 4) : 0m;
            var turnoverDays = turnover > 0 ? Math.Round(days / turnover, 2) : -1m;

            // 6. 商品维度映射
            var allGoodCodes = goodsStock.Keys.Union(goodsSold.Keys).Where(c => !string.IsNullOrEmpty(c)).Distinct().ToList();
            // Goods missing from base info stay in allGoodCodes and get empty names and the
            // fallback category later.
            var goods = allGoodCodes.Count == 0
                ? new List<TurnoverGoodsInfo>()
                : BaseDal.Orm.Select<GoodsBaseinfoEntity>()
                    .Where(g => g.TenantId == tenantId)
                    .Where(g => allGoodCodes.Contains(g.GoodCode))
                    .ToList(g => new TurnoverGoodsInfo
                    {
                        GoodCode = g.GoodCode,
                        GoodName = g.GoodName,
                        Spec = g.Spec,
                        Unit = g.Unit,
                        GoodType = g.GoodType,
                    });
            var goodMap = goods.ToDictionary(g => g.GoodCode, g => g);

            // 7. 商品 -> 分类
            var catCogs = new Dictionary<GoodsType, (decimal cogs, decimal value)>();
            foreach (var kv in goodsSold)
            {
                // Goods without base info fall into default(GoodsType), whose display name decides
                // the label below.
                var gt = goodMap.TryGetValue(kv.Key, out var g) ? g.GoodType : default(GoodsType);
                if (catCogs.TryGetValue(gt, out var cur))
                    catCogs[gt] = (cur.cogs + kv.Value.cogs, cur.value);
                else
                    catCogs[gt] = (kv.Value.cogs, 0);
            }
            // The second pass adds stock value after the sales pass, so a category that only sold
            // has value 0, and thus rate 0 and days -1.
            foreach (var kv in goodsStock)
            {
                var gt = goodMap.TryGetValue(kv.Key, out var g) ? g.GoodType : default(GoodsType);
                if (catCogs.TryGetValue(gt, out var cur))
                    catCogs[gt] = (cur.cogs, cur.value + kv.Value.value);
                else
                    catCogs[gt] = (0, kv.Value.value);
            }

            // 8. 商品大类周转率
            var categories = catCogs
                .Select(kv =>
                {
                    // Same formula as the overall rate, applied to one category's COGS and stock
                    // value.
                    var avg = kv.Value.value > 0 ? Math.Round(kv.Value.cogs / kv.Value.value, 4) : 0m;
                    return new MobileTurnoverCategoryItem
                    {
                        CategoryName = string.IsNullOrEmpty(kv.Key.ToChineseName()) ? "其它" : kv.Key.ToChineseName(),
                        CogsAmount = kv.Value.cogs,
                        StockValue = kv.Value.value,
                        TurnoverRate = avg,
                        TurnoverDays = avg > 0 ? Math.Round(days / avg, 2) : -1m,
                        SharePct = totalStockValue > 0 ? Math.Round(kv.Value.value / totalStockValue * 100m, 2) : 0,
                    };
                })
                .OrderByDescending(c => c.StockValue)
                .ToList();

            // 9. 在库账龄画像
            var buckets = new[]
            {
                (0, 30, "0-30 天"),
                (31, 60, "31-60 天"),
                (61, 90, "61-90 天"),
                (91, 180, "91-180 天"),
                (181, -1, "180 天以上"),
            };
            // Bounds are inclusive whole days; MaxDays -1 marks the open-ended last bucket.
            var ageBuckets = buckets
                .Select(b => new MobileTurnoverAgeBucket { Label = b.Item3, MinDays = b.Item1, MaxDays = b.Item2 })
                .ToList();
            foreach (var b in batches)
            {
                // Age runs from the last purchase time, or the creation time if none; a default
                // date counts as age 0 and future dates are clamped to 0. Example: last bought 45
                // days ago lands in 31-60.
                var lastIn = b.LastBuyinTime ?? b.CreationTime;
                var age = lastIn == default ? 0 : Math.Max(0, (today - lastIn.Date).Days);
                var bucket = ageBuckets.FirstOrDefault(x =>
                    age >= x.MinDays && (x.MaxDays == -1 || age <= x.MaxDays));
                if (bucket == null) continue;
                bucket.BatchCount++;
                bucket.StockQty += b.StockQuantity;
                bucket.StockValue += b.CostPrice * b.StockQuantity;
            }
            foreach (var b in ageBuckets)
            {
                // Shares use the same total as the batches counted here, so they sum to about 100
                // apart from rounding.
                b.SharePct = totalStockValue > 0
                    ? Math.Round(b.StockValue / totalStockValue * 100m, 2)
                    : 0;
            }

            // 10. 商品维度 TOP 10
            var goodsList = new List<MobileTurnoverGoodsItem>();
            foreach (var code in allGoodCodes)
            {
                // A code missing from either map leaves a zero tuple, so a sold-but-unstocked good
                // gets rate 0 and days -1.
                var g2 = goodMap.TryGetValue(code, out var g) ? g : null;
                goodsSold.TryGetValue(code, out var s);
                goodsStock.TryGetValue(code, out var st);
                // Example: COGS 600 against stock value 200 gives rate 3, so 30 days / 3 = 10
                // turnover days.
                var gRate = st.value > 0 ? Math.Round(s.cogs / st.value, 4) : 0m;
                var gDays = gRate > 0 ? Math.Round(days / gRate, 2) : -1m;
                goodsList.Add(new MobileTurnoverGoodsItem
                {
                    GoodCode = code,
                    GoodName = g2?.GoodName ?? string.Empty,
                    Spec = g2?.Spec ?? string.Empty,
                    Unit = g2?.Unit ?? string.Empty,
                    CategoryName = g2 != null && !string.IsNullOrEmpty(g2.GoodType.ToChineseName()) ? g2.GoodType.ToChineseName() : "其它",
                    SoldQuantity = s.qty,
                    CogsAmount = s.cogs,
                    StockQuantity = st.qty,
                    StockValue = st.value,
                    TurnoverRate = gRate,
                    TurnoverDays = gDays,
                });
            }
            // 动销商品：销量>=5 且有库存，按周转率排序
            var fast = goodsList
                .Where(x => x.SoldQuantity >= 5 && x.StockQuantity > 0 && x.TurnoverRate > 0)
                .OrderByDescending(x => x.TurnoverRate)
                .Take(10)
                .ToList();
            // 滞销：在库>0 且周转率 < 0.3，按在库金额排序
            var slow = goodsList
                .Where(x => x.StockQuantity > 0 && x.StockValue > 0 && x.TurnoverRate < 0.3m)
                .OrderByDescending(x => x.StockValue)
                .Take(10)
                .ToList();

            // EndDate shows today, the last date included in the window; StockedSku counts
            // distinct non-empty good codes with stock.
            return new MobileTurnoverDto
            {
                Days = days,
                StartDate = start.ToString("yyyy-MM-dd"),
                EndDate = today.ToString("yyyy-MM-dd"),
                CogsAmount = cogsAmount,
                CurrentStockValue = totalStockValue,
                CurrentStockQty = totalStockQty,
                TurnoverRate = turnover,
                TurnoverDays = turnoverDays,
                StockedSku = stockedSku,
                Categories = categories,
                AgeBuckets = ageBuckets,
                TopFastest = fast,
                TopSlowest = slow,
            };
        }
    }
}
