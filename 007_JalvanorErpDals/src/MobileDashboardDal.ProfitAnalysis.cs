/*
 * Builds the mobile profit analysis for the current tenant's sales over the last N days. It reads
 * the order numbers of sale headers in the time window, loads their detail lines, and joins them
 * to goods base info by GoodCode. The lines are then aggregated three ways: overall totals, per
 * GoodsType category, and per good. The per-good rows are ranked into three lists of up to ten
 * items each. Each figure's cost is CostPrice × Quantity, and each rate is profit divided by
 * amount, as a percentage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos.Mobile;
using Jalvanor.Erp.Models.Entites;
using Mapster;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 移动端首页聚合数据访问类
    /// </summary>
    public partial class MobileDashboardDal : BaseDal
    {
        /// <summary>五类商品构成 + 按利润 TOP10 + 按毛利率 TOP10 + 低利润商品，按 days 近 N 天统计</summary>
        public MobileProfitAnalysisDto GetProfitAnalysis(int days)
        {
            // Out-of-range values are clamped: zero or negative becomes 7, and anything above 365
            // becomes 365.
            if (days <= 0) days = 7;
            if (days > 365) days = 365;
            var tenantId = CurrentUser.TenantId;
            var today = DateTime.Now;
            // The window is half-open, [start, end), and ends at tomorrow's midnight so that all
            // of today is included. For example, with days = 7 it covers today and the six days
            // before it.
            var end = today.Date.AddDays(1);
            var start = end.AddDays(-days);

            // ===== 1) 销售主表：取 OrderNo =====
            var saleMains = Orm.Select<TradeSaleMainEntity>()
                .Where(s => s.TenantId == tenantId && s.OrderTime >= start && s.OrderTime < end)
                .ToList(s => new { s.OrderNo });

            var orderNos = saleMains.Select(x => x.OrderNo).Where(n => !string.IsNullOrEmpty(n)).Distinct().ToList();
            // With no orders, the DTO carries only Days and the dates, and every amount and list
            // keeps its default value.
            if (orderNos.Count == 0)
            {
                return new MobileProfitAnalysisDto { Days = days, StartDate = start.ToString("yyyy-MM-dd"), EndDate = today.Date.ToString("yyyy-MM-dd") };
            }

            // ===== 2) 销售明细：只取利润统计需要的字段 =====
            var saleDetails = Orm.Select<TradeSaleListEntity>()
                .Where(d => d.TenantId == tenantId && orderNos.Contains(d.OrderNo))
                .ToList(d => new
                {
                    d.GoodCode,
                    d.Quantity,
                    d.TotalAmt,
                    d.CostPrice
                });

            var salesAmount = saleDetails.Sum(d => d.TotalAmt);
            // Cost is rebuilt from the unit cost recorded on each line, not from a stored total.
            // For example, CostPrice 3 × Quantity 10 gives 30.
            var salesCost = saleDetails.Sum(d => d.CostPrice * d.Quantity);
            var grossProfit = salesAmount - salesCost;
            // A zero amount yields a rate of 0 instead of dividing by zero. For example, amount
            // 200 and cost 150 give profit 50 and a rate of 25.00.
            var grossProfitRate = salesAmount > 0 ? Math.Round(grossProfit / salesAmount * 100, 2) : 0;

            // ===== 3) 商品基础信息：GoodCode → Name/Type =====
            var goodCodes = saleDetails.Select(d => d.GoodCode).Where(c => !string.IsNullOrEmpty(c)).Distinct().ToList();
            // When there are no codes, an empty list of the same anonymous type is produced and no
            // query runs, so both branches have one type.
            var goodInfos = goodCodes.Count <= 0
                ? new[] { new { GoodCode = string.Empty, GoodName = string.Empty, Spec = string.Empty, Unit = string.Empty, GoodType = default(GoodsType) } }.Take(0).ToList()
                : Orm.Select<GoodsBaseinfoEntity>()
                    .Where(g => g.TenantId == tenantId && goodCodes.Contains(g.GoodCode))
                    .ToList(g => new { g.GoodCode, g.GoodName, g.Spec, g.Unit, g.GoodType });

            // GoodCode must be unique among the returned rows, because ToDictionary throws on a
            // duplicate key.
            var goodMap = goodInfos.ToDictionary(g => g.GoodCode, g => g);

            // ===== 4) 五类商品构成：按 GoodType 聚合 =====
            var byCategory = new Dictionary<Jalvanor.Erp.Models.Common.Enums.GoodsType, (decimal amt, decimal cost, int qty)>();
            foreach (var grp in saleDetails)
            {
                // Lines with an empty GoodCode still count in salesAmount but not in any category,
                // so category shares can sum to less than 100.
                if (string.IsNullOrEmpty(grp.GoodCode)) continue;
                // A good with no base-info row is grouped under the default GoodsType.
                var gt = goodMap.TryGetValue(grp.GoodCode, out var g) ? g.GoodType : default(GoodsType);
                var cost = grp.CostPrice * grp.Quantity;
                if (byCategory.TryGetValue(gt, out var existing))
                    byCategory[gt] = (existing.amt + grp.TotalAmt, existing.cost + cost, existing.qty + grp.Quantity);
                else
                    byCategory[gt] = (grp.TotalAmt, cost, grp.Quantity);
            }

            // SharePct divides by the overall salesAmount, and categories are ordered by amount,
            // highest first.
            var categories = byCategory.Select(kv =>
            {
                var amt = kv.Value.amt;
                var cost = kv.Value.cost;
                var profit = amt - cost;
                return new MobileProfitAnalysisCategoryItem
                {
                    CategoryName = string.IsNullOrEmpty(kv.Key.ToChineseName()) ? "其它" : kv.Key.ToChineseName(),
                    Quantity = kv.Value.qty,
                    Amount = amt,
                    Cost = cost,
                    Profit = profit,
                    ProfitRate = amt > 0 ? Math.Round(profit / amt * 100, 2) : 0,
                    SharePct = salesAmount > 0 ? Math.Round(amt / salesAmount * 100, 2) : 0
                };
            }).OrderByDescending(c => c.Amount).ToList();

            // ===== 5) 按商品汇总 =====
            var byGoods = saleDetails.Where(d => !string.IsNullOrEmpty(d.GoodCode)).GroupBy(d => d.GoodCode)
                .Select(g =>
                {
                    var amt = g.Sum(x => x.TotalAmt);
                    var cost = g.Sum(x => x.CostPrice * x.Quantity);
                    var profit = amt - cost;
                    // A missing base-info row leaves name, spec and unit as empty strings further
                    // down.
                    var info = goodMap.TryGetValue(g.Key, out var gi) ? gi : null;
                    return new MobileProfitAnalysisGoodsItem
                    {
                        GoodCode = g.Key ?? string.Empty,
                        GoodName = info?.GoodName ?? string.Empty,
                        Spec = info?.Spec ?? string.Empty,
                        Unit = info?.Unit ?? string.Empty,
                        Quantity = g.Sum(x => x.Quantity),
                        Amount = amt,
                        Cost = cost,
                        Profit = profit,
                        ProfitRate = amt > 0 ? Math.Round(profit / amt * 100, 2) : 0
                    };
                }).ToList();

            var topGoodsByProfit = byGoods.OrderByDescending(x => x.Profit).Take(10).ToList();
            // Goods with fewer than 5 units or no revenue are excluded, so tiny sales cannot top
            // the rate ranking.
            var topGoodsByRate = byGoods.Where(x => x.Quantity >= 5 && x.Amount > 0).OrderByDescending(x => x.ProfitRate).Take(10).ToList();
            // Low-profit goods have a margin below 10 percent and are ordered by amount, so the
            // largest sellers among them come first.
            var lowProfitGoods = byGoods.Where(x => x.Quantity >= 5 && x.Amount > 0 && x.ProfitRate < 10).OrderByDescending(x => x.Amount).Take(10).ToList();

            return new MobileProfitAnalysisDto
            {
                Days = days,
                StartDate = start.ToString("yyyy-MM-dd"),
                EndDate = today.Date.ToString("yyyy-MM-dd"),
                SalesAmount = salesAmount,
                SalesCost = salesCost,
                GrossProfit = grossProfit,
                GrossProfitRate = grossProfitRate,
                Categories = categories,
                TopGoodsByProfit = topGoodsByProfit,
                TopGoodsByRate = topGoodsByRate,
                LowProfitGoods = lowProfitGoods
            };
        }
    }
}
