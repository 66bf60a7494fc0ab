/*
 * Builds the purchase dashboard from audited purchase-in orders. Orders loads header rows joined
 * to their supplier for a date range. GetAnalytics calls it three times: for the selected period,
 * for the preceding period of the same length, and for the twelve-month trend. The period's order
 * numbers then select line rows, joined to goods, which feed the Top 10 goods, the SKU count and
 * the price alerts. Returns, open purchase orders and all-time figures come from separate queries,
 * and all aggregation after loading happens in memory on OrderRow and GoodsLine rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals
{
    public partial class PurchaseAnalyticsDal
    {
        /// <summary>
        /// Purchase dashboard over audited purchase-in orders of [start, end] (an open bound is unbounded): totals,
        /// change against the period of the same length just before, audited returns, Top 5 suppliers, Top 10 goods,
        /// goods whose last two prices in the period differ by 10% or more, the 12 months up to the end, open
        /// purchase orders (pending audit / approved but not yet put in stock) and the all-time order count and latest order.
        /// </summary>
        public PurchaseAnalyticsDto GetAnalytics(string tenantId, DateTime? start, DateTime? end)
        {
            // The trend ends at the end bound, or now when the range is open at the end.
            var to = end ?? DateTime.Now;
            var orders = Orders(tenantId, start, end);
            // Orders without a supplier id are grouped under an empty key, and each group's name
            // is taken from its first order.
            var dto = new PurchaseAnalyticsDto
            {
                TotalSpend = orders.Sum(o => o.TotalAmt),
                OrderCount = orders.Count,
                SupplierCount = orders.Select(o => o.SupplierId).Where(s => !string.IsNullOrEmpty(s)).Distinct().Count(),
                TopSuppliers = orders.GroupBy(o => o.SupplierId ?? "")
                    .Select(g => new SupplierRankItem { SupplierId = g.Key, SupplierName = g.First().SupplierName, TotalAmount = g.Sum(o => o.TotalAmt), OrderCount = g.Count() })
                    .OrderByDescending(x => x.TotalAmount).Take(5).ToList()
            };
            // Zero orders give 0 instead of a division by zero.
            dto.AvgOrderAmount = dto.OrderCount > 0 ? Math.Round(dto.TotalSpend / dto.OrderCount, 2) : 0;
            // Each supplier's share of total spend, to one decimal; e.g. 250 of 1000 gives 25.0.
            dto.TopSuppliers.ForEach(s => s.Percentage = dto.TotalSpend > 0 ? Math.Round(s.TotalAmount / dto.TotalSpend * 100, 1) : 0);

            if (start.HasValue && end.HasValue)
            {
                // The previous window is (end minus start) long and ends at start; e.g. start day
                // 10 and end day 20 load day 0 through day 10. Orders at exactly start already
                // belong to the current period, since Orders includes both bounds, so they are
                // filtered out here.
                var prev = Orders(tenantId, start - (end - start), start).Where(o => o.OrderTime < start).ToList();
                dto.PrevSpend = prev.Sum(o => o.TotalAmt);
                dto.PrevOrderCount = prev.Count;
                // Relative change to one decimal, or 0 when there was no previous spend; e.g. 1200
                // against 1000 gives 20.0.
                dto.SpendChangePercent = dto.PrevSpend > 0 ? Math.Round((dto.TotalSpend - dto.PrevSpend) / dto.PrevSpend * 100, 1) : 0;
                // The cast keeps the division in decimal, so 3 orders against 4 gives -25.0 rather
                // than an integer result.
                dto.OrderCountChangePercent = dto.PrevOrderCount > 0 ? Math.Round((decimal)(dto.OrderCount - dto.PrevOrderCount) / dto.PrevOrderCount * 100, 1) : 0;
            }

            var orderNos = orders.Select(o => o.OrderNo).ToList();
            // An empty period skips the line query. The left join keeps lines whose goods row is
            // missing, leaving name, spec and unit null.
            var lines = orderNos.Count == 0 ? new List<GoodsLine>() : Orm.Select<TradeBuyinListEntity, GoodsBaseinfoEntity>()
                .LeftJoin((l, g) => l.GoodCode == g.GoodCode && l.TenantId == g.TenantId)
                .Where((l, g) => l.TenantId == tenantId && orderNos.Contains(l.OrderNo))
                .ToList((l, g) => new GoodsLine { OrderNo = l.OrderNo, GoodCode = l.GoodCode, GoodName = g.GoodName, Spec = g.Spec, Unit = g.Unit, Qty = l.QualifiedQuantity, Price = l.Price, TotalAmt = l.TotalAmt });
            // Maps each line back to its order's time and supplier; ToDictionary throws if an
            // order number appears twice in the period.
            var orderOf = orders.ToDictionary(o => o.OrderNo);
            dto.SkuCount = lines.Select(l => l.GoodCode).Where(c => !string.IsNullOrEmpty(c)).Distinct().Count();
            // Goods shares are measured against the sum of line amounts, not against the order
            // totals.
            var lineSpend = lines.Sum(l => l.TotalAmt);
            // AvgPrice is amount over quantity, e.g. 300 for 20 units gives 15.00, and 0 when the
            // quantity sums to zero.
            dto.TopGoods = lines.GroupBy(l => l.GoodCode)
                .Select(g => new PurchaseTopGoodsItem
                {
                    GoodCode = g.Key, GoodName = g.First().GoodName ?? "", Spec = g.First().Spec ?? "", Unit = g.First().Unit ?? "", TotalAmount = g.Sum(l => l.TotalAmt),
                    TotalQty = g.Sum(l => l.Qty), OrderCount = g.Select(l => l.OrderNo).Distinct().Count(),
                    AvgPrice = g.Sum(l => l.Qty) > 0 ? Math.Round(g.Sum(l => l.TotalAmt) / g.Sum(l => l.Qty), 2) : 0,
                    Percentage = lineSpend > 0 ? Math.Round(g.Sum(l => l.TotalAmt) / lineSpend * 100, 1) : 0
                })
                .OrderByDescending(x => x.TotalAmount).Take(10).ToList();
            foreach (var g in lines.GroupBy(l => l.GoodCode))
            {
                // Takes this goods' lines from the two most recent orders; lines of the same order
                // tie on time.
                var lastTwo = g.OrderByDescending(l => orderOf[l.OrderNo].OrderTime).Take(2).ToList();
                // Needs two prices and a positive earlier price to divide by.
                if (lastTwo.Count < 2 || lastTwo[1].Price <= 0) continue;
                // Signed change from the earlier to the later price: 10 to 11 is 10.0 and raises
                // an alert, while 10 to 10.9 is 9.0 and does not.
                var change = Math.Round((lastTwo[0].Price - lastTwo[1].Price) / lastTwo[1].Price * 100, 1);
                if (Math.Abs(change) >= 10)
                    dto.PriceAlerts.Add(new PriceChangeItem { GoodCode = g.Key, GoodName = lastTwo[0].GoodName, Spec = lastTwo[0].Spec, PreviousPrice = lastTwo[1].Price, CurrentPrice = lastTwo[0].Price, ChangePercent = change, SupplierName = orderOf[lastTwo[0].OrderNo].SupplierName });
            }
            // Largest moves first, whether up or down.
            dto.PriceAlerts = dto.PriceAlerts.OrderByDescending(a => Math.Abs(a.ChangePercent)).ToList();

            // Audited return-out orders in the same bounds, with their amounts summed in memory.
            dto.ReturnAmount = Orm.Select<TradeRtnoutMainEntity>()
                .Where(m => m.TenantId == tenantId && m.AuditStatus == AuditStatus.Passed)
                .WhereIf(start != null, m => m.OrderTime >= start).WhereIf(end != null, m => m.OrderTime <= end)
                .ToList(m => m.TotalAmt).Sum();
            // Returns as a percentage of spend, to two decimals.
            dto.ReturnRate = dto.TotalSpend > 0 ? Math.Round(dto.ReturnAmount / dto.TotalSpend * 100, 2) : 0;

            // Starts on the first day of the month eleven months before the month of to, so the
            // twelve buckets end with that month; e.g. to in June gives July of the previous year
            // through June.
            var trendStart = new DateTime(to.Year, to.Month, 1).AddMonths(-11);
            var trendOrders = Orders(tenantId, trendStart, to);
            // Months without orders still appear, with zero amount and zero count.
            dto.MonthlyTrend = Enumerable.Range(0, 12).Select(i => trendStart.AddMonths(i)).Select(m =>
            {
                var month = trendOrders.Where(o => o.OrderTime.Year == m.Year && o.OrderTime.Month == m.Month).ToList();
                return new MonthlySpendItem { Month = m.ToString("yyyy-MM"), Amount = month.Sum(o => o.TotalAmt), OrderCount = month.Count };
            }).ToList();

            // The open purchase order counts ignore the date range.
            dto.PendingAuditCount = (int)Orm.Select<TradePurchaseMainEntity>().Where(m => m.TenantId == tenantId && m.AuditStatus == AuditStatus.UnAudit).Count();
            // Counts approved purchase orders not yet linked to a purchase-in order.
            dto.InTransitOrderCount = (int)Orm.Select<TradePurchaseMainEntity>()
                .Where(m => m.TenantId == tenantId && m.AuditStatus == AuditStatus.Passed && (m.BuyinOrderNo == null || m.BuyinOrderNo == "")).Count();
            var audited = Orm.Select<TradeBuyinMainEntity>().Where(m => m.TenantId == tenantId && m.AuditStatus == AuditStatus.Passed);
            dto.TotalAuditedOrdersAllTime = (int)audited.Count();
            // Max is taken only when audited orders exist; otherwise the time stays null.
            dto.LastBuyinTimeAllTime = dto.TotalAuditedOrdersAllTime > 0 ? audited.Max(m => m.OrderTime) : null;
            return dto;
        }

        /// <summary>
        /// Loads the tenant's audited purchase-in headers within inclusive bounds, skipping any
        /// null bound. The supplier join compares the header's supplier id string with the
        /// supplier's Guid as text.
        /// </summary>
        private List<OrderRow> Orders(string tenantId, DateTime? start, DateTime? end)
        {
            return Orm.Select<TradeBuyinMainEntity, SupplierEntity>()
                .LeftJoin((m, s) => m.SupplierId == s.Id.ToString())
                .Where((m, s) => m.TenantId == tenantId && m.AuditStatus == AuditStatus.Passed)
                .WhereIf(start != null, (m, s) => m.OrderTime >= start)
                .WhereIf(end != null, (m, s) => m.OrderTime <= end)
                .ToList((m, s) => new OrderRow { OrderNo = m.OrderNo, OrderTime = m.OrderTime, SupplierId = m.SupplierId, SupplierName = s.SupplierName, TotalAmt = m.TotalAmt });
        }

        /// <summary>
        /// Header projection shared by the period, comparison and trend calculations.
        /// </summary>
        private sealed class OrderRow
        {
            public string OrderNo { get; set; }
            public DateTime OrderTime { get; set; }
            public string SupplierId { get; set; }
            public string SupplierName { get; set; }
            public decimal TotalAmt { get; set; }
        }

        /// <summary>
        /// One purchase-in line with its goods details; Qty holds the line's qualified quantity.
        /// </summary>
        private sealed class GoodsLine
        {
            public string OrderNo { get; set; }
            public string GoodCode { get; set; }
            public string GoodName { get; set; }
            public string Spec { get; set; }
            public string Unit { get; set; }
            public int Qty { get; set; }
            public decimal Price { get; set; }
            public decimal TotalAmt { get; set; }
        }
    }
}
