/*
 * Builds one day's business report for the current user's tenant. It runs separate queries for
 * sales headers, sales lines, audited purchase headers, enabled goods and the previous day's sales
 * total, then aggregates the results in memory into a single DTO. Today's sales headers are loaded
 * once and reused for the totals, the return figures, the order-number filter for line items and
 * the payment breakdown. Line items feed cost and the top five goods, whose names come from a
 * second goods lookup. Every query filters on the same tenant id, and each day window is
 * half-open, so an order exactly at midnight falls in only one day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FreeSql;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos.Mobile;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 移动端经营看板数据访问（业务日报 v2）
    /// 聚合当前租户当日销售/进货/库存数据
    /// 期间过滤：传入日期的 [00:00:00, 次日 00:00:00) 区间
    /// 商品信息：用 GoodsBaseinfoEntity 查询补全名称/规格/单位
    /// </summary>
    public partial class MobileDashboardDal : BaseDal
    {
        /// <summary>
        /// 获取指定日期的业务日报
        /// </summary>
        public MobileDailyReportDto GetDailyReport(DateTime date)
        {
            // The tenant id is read once so that every query below is scoped to the same tenant.
            var tenantId = CurrentUser.TenantId;
            // Dropping the time of day means any timestamp on the requested day yields the same
            // window. The window ends just before the next midnight, and the comparison window is
            // the whole preceding day.
            var dayStart = date.Date;
            var dayEnd = dayStart.AddDays(1);
            var prevStart = dayStart.AddDays(-1);

            // ============ 销售主单聚合 ============
            var saleMains = Orm.Select<TradeSaleMainEntity>()
                .Where(s => s.TenantId == tenantId)
                .Where(s => s.OrderTime >= dayStart && s.OrderTime < dayEnd)
                .ToList(s => new
                {
                    s.OrderNo,
                    s.TotalAmt,
                    s.IsReturned,
                    s.PayType,
                });

            // Returned orders stay in these totals and are counted again separately below, so
            // SalesCount and SalesAmount are gross figures, not net of returns.
            var salesCount = saleMains.Count;
            var salesAmount = saleMains.Sum(s => s.TotalAmt);
            var returnedCount = saleMains.Count(s => s.IsReturned);
            // On a day with no sales, every count and sum here is 0, because LINQ sums over an
            // empty sequence yield zero.
            var returnedAmount = saleMains.Where(s => s.IsReturned).Sum(s => s.TotalAmt);

            // ============ 销售明细聚合（毛利 / Top 5） ============
            // 先获取当日所有销售订单号（包括已退货和未退货）
            var saleOrderNos = saleMains.Select(x => x.OrderNo).Where(n => !string.IsNullOrEmpty(n)).Distinct().ToList();
            decimal salesCost = 0;
            var topGoods = new List<MobileDailyReportTopGoodsItem>();

            // Skipping the line query when there are no order numbers avoids running an empty
            // Contains filter. Headers with null or empty order numbers still count in sales
            // amount but never add cost or top-goods lines.
            if (saleOrderNos.Count > 0)
            {
                // 用 OrderNo 查明细
                var saleLists = Orm.Select<TradeSaleListEntity>()
                    .Where(d => d.TenantId == tenantId)
                    .Where(d => saleOrderNos.Contains(d.OrderNo))
                    .ToList(d => new
                    {
                        d.GoodCode,
                        d.Quantity,
                        d.TotalAmt,
                        d.CostPrice,
                    });

                // Cost is unit cost times quantity, summed over every line, including lines of
                // returned orders. For example, lines of 3 × 2.50 and 1 × 4.00 give 11.50.
                salesCost = saleLists.Sum(d => d.CostPrice * d.Quantity);

                // 按商品聚合取 Top5（按 GoodCode 聚合，再关联 goods 取名称）
                var topCodeAmounts = saleLists
                    .Where(d => !string.IsNullOrEmpty(d.GoodCode))
                    .GroupBy(d => d.GoodCode)
                    .Select(g => new { GoodCode = g.Key, Quantity = g.Sum(x => x.Quantity), Amount = g.Sum(x => x.TotalAmt) })
                    .OrderByDescending(x => x.Amount)
                    .Take(5)
                    .ToList();

                if (topCodeAmounts.Count > 0)
                {
                    var topCodes = topCodeAmounts.Select(x => x.GoodCode).ToList();
                    // Only the ranked codes are looked up, in one query for at most five goods,
                    // and without a state filter.
                    var goodsCfg = Orm.Select<GoodsBaseinfoEntity>()
                        .Where(g => g.TenantId == tenantId)
                        .Where(g => topCodes.Contains(g.GoodCode))
                        .ToList(g => new
                        {
                            g.GoodCode,
                            g.GoodName,
                            g.Spec,
                            g.Unit,
                        });

                    foreach (var item in topCodeAmounts)
                    {
                        // A code with no goods record for this tenant is still listed, with an
                        // empty name, spec and unit. The output keeps the ranking order, highest
                        // amount first. Ties keep their first-seen order, because
                        // OrderByDescending is stable.
                        var cfg = goodsCfg.FirstOrDefault(x => x.GoodCode == item.GoodCode);
                        topGoods.Add(new MobileDailyReportTopGoodsItem
                        {
                            GoodCode = item.GoodCode ?? string.Empty,
                            GoodName = cfg?.GoodName ?? string.Empty,
                            Spec = cfg?.Spec ?? string.Empty,
                            Unit = cfg?.Unit ?? string.Empty,
                            Quantity = item.Quantity,
                            Amount = item.Amount,
                        });
                    }
                }
            }

            // Profit and rate are based on gross sales, with returns included. For example, sales
            // of 200 and cost of 150 give a profit of 50 and a rate of 25.00.
            var salesGrossProfit = salesAmount - salesCost;
            // The zero guard avoids dividing by zero on a day without sales. Math.Round defaults
            // to banker's rounding, so 12.345 becomes 12.34.
            var grossProfitRate = salesAmount > 0
                ? Math.Round(salesGrossProfit / salesAmount * 100, 2)
                : 0;
            // For example, 200 over 3 orders gives 66.67.
            var avgTicket = salesCount > 0
                ? Math.Round(salesAmount / salesCount, 2)
                : 0;

            // ============ 支付方式分布 ============
            var payDistribution = saleMains
                .GroupBy(s => s.PayType)
                .Select(g => new MobileDailyReportPayDistribution
                {
                    PayTypeName = MapPayType(g.Key),
                    Amount = g.Sum(x => x.TotalAmt),
                    Count = g.Count(),
                })
                .OrderByDescending(x => x.Amount)
                .ToList();

            // ============ 进货单聚合 ============
            var activeBuyins = Orm.Select<TradeBuyinMainEntity>()
                .Where(b => b.TenantId == tenantId)
                .Where(b => b.OrderTime >= dayStart && b.OrderTime < dayEnd)
                .Where(b => b.AuditStatus == CommonAuditStatus.Audited)
                .ToList(b => new
                {
                    b.TotalAmt,
                });

            // Only audited purchase orders inside the day window count. Unaudited ones are left
            // out of both count and amount.
            var buyinCount = activeBuyins.Count;
            var buyinAmount = activeBuyins.Sum(b => b.TotalAmt);

            // ============ 实时库存 ============
            var goodsList = Orm.Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId)
                .Where(g => g.State == CommonState.Enable)
                .ToList(g => new
                {
                    g.StockQuantity,
                    g.SalePrice,
                });

            // Stock ignores the report date: it reflects current quantities across all enabled
            // goods, valued at sale price rather than cost. For example, 10 units at 3.50 adds
            // 35.00.
            var stockSku = goodsList.Count;
            var stockValue = goodsList.Sum(g => g.StockQuantity * g.SalePrice);

            // ============ 环比对比（昨日销售额） ============
            var yesterdaySalesAmount = Orm.Select<TradeSaleMainEntity>()
                .Where(s => s.TenantId == tenantId)
                .Where(s => s.OrderTime >= prevStart && s.OrderTime < dayStart)
                .Sum(s => s.TotalAmt);
            // Yesterday's total is a gross figure, with returns included, like today's, so the
            // comparison stays like for like.
            var salesChangePct = CalcChangePct(salesAmount, yesterdaySalesAmount);

            // Date is taken from the truncated day, not from the caller's original timestamp.
            return new MobileDailyReportDto
            {
                Date = dayStart.ToString("yyyy-MM-dd"),
                SalesCount = salesCount,
                SalesAmount = salesAmount,
                SalesCost = salesCost,
                GrossProfit = salesGrossProfit,
                GrossProfitRate = grossProfitRate,
                AvgTicket = avgTicket,
                ReturnedCount = returnedCount,
                ReturnedAmount = returnedAmount,
                BuyinCount = buyinCount,
                BuyinAmount = buyinAmount,
                StockSku = stockSku,
                StockValue = stockValue,
                YesterdaySalesAmount = yesterdaySalesAmount,
                SalesChangePct = salesChangePct,
                TopGoods = topGoods,
                PayDistribution = payDistribution,
            };
        }

        /// <summary>
        /// 支付方式枚举转中文
        /// </summary>
        private static string MapPayType(PayType p)
        {
            // Each listed payment type maps to a fixed Chinese label. Any other value falls back
            // to ToString, which gives the enum name, or the number for an undefined value, so the
            // distribution never drops a group.
            switch (p)
            {
                case PayType.Cash: return "现金";
                case PayType.MemberCard: return "会员卡";
                case PayType.PaymentCode: return "收款码";
                case PayType.MedicareCard: return "医保";
                case PayType.BankCard: return "银行卡";
                case PayType.Other: return "其它";
                default: return p.ToString();
            }
        }
    }
}
