/*
 * Scans audited purchase-in lines from a recent window for anomalies. One query loads each line
 * with its order's time, its supplier and the goods name. Price and quantity checks compare each
 * line with the averages for its goods over the same window. A second pass groups lines by goods,
 * supplier and day to find repeated orders. The local New function builds every result the same
 * way, deriving deviation, severity and a link to the purchase-in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals
{
    public partial class PurchaseAnomalyDal
    {
        /// <summary>
        /// Checks the audited purchase-in lines of the last <see cref="AnalysisDays"/> days: a price more than
        /// <see cref="PriceThreshold"/> above/below the goods' average price in the window (PriceSpike/PriceDrop),
        /// a quantity above <see cref="QuantityThreshold"/> times its average quantity (QuantitySpike), and the same
        /// goods bought from the same supplier on more than one order the same day (DuplicateOrder). Newest first.
        /// </summary>
        public List<PurchaseAnomalyDto> DetectAnomalies(string tenantId)
        {
            // The window starts at midnight, AnalysisDays days before today.
            var since = DateTime.Now.Date.AddDays(-AnalysisDays);
            // The inner join keeps only lines whose order header exists; goods and supplier are
            // left-joined, so their names may be null.
            var lines = Orm.Select<TradeBuyinListEntity, TradeBuyinMainEntity, GoodsBaseinfoEntity, SupplierEntity>()
                .InnerJoin((l, m, g, s) => l.OrderNo == m.OrderNo && l.TenantId == m.TenantId)
                .LeftJoin((l, m, g, s) => l.GoodCode == g.GoodCode && l.TenantId == g.TenantId)
                .LeftJoin((l, m, g, s) => m.SupplierId == s.Id.ToString())
                .Where((l, m, g, s) => m.TenantId == tenantId && m.AuditStatus == AuditStatus.Passed && m.OrderTime >= since)
                .ToList((l, m, g, s) => new BuyLine
                {
                    OrderNo = l.OrderNo, OrderTime = m.OrderTime, GoodCode = l.GoodCode, GoodName = g.GoodName, SupplierId = m.SupplierId,
                    SupplierName = s.SupplierName, Price = l.Price, Qty = l.QualifiedQuantity
                });

            var result = new List<PurchaseAnomalyDto>();
            PurchaseAnomalyDto New(BuyLine l, string type, decimal current, decimal baseline, string description, string action)
            {
                // Deviation in percent to one decimal, or 0 for a zero baseline. At 50 or more in
                // either direction the severity is High; e.g. 15 against 10 gives 50.0 and High.
                var deviation = baseline == 0 ? 0 : Math.Round((current - baseline) / baseline * 100, 1);
                return new PurchaseAnomalyDto
                {
                    AnomalyType = type, OrderNo = l.OrderNo, OccurTime = l.OrderTime, GoodCode = l.GoodCode, GoodName = l.GoodName,
                    SupplierName = l.SupplierName, CurrentValue = current, BaselineValue = baseline, DeviationPercent = deviation,
                    Severity = Math.Abs(deviation) >= 50 ? "High" : "Medium", Description = description, SuggestedAction = action,
                    NavigatePath = $"/management/purchase-in/edit/{l.OrderNo}"
                };
            }

            foreach (var goods in lines.GroupBy(l => l.GoodCode))
            {
                // The averages include the line being checked.
                var avgPrice = Math.Round(goods.Average(l => l.Price), 4);
                // Average over int returns double, so it is converted to decimal for the
                // comparisons below.
                var avgQty = (decimal)goods.Average(l => l.Qty);
                foreach (var l in goods)
                {
                    // For example, with an average of 10 and a line at 13, the line is flagged
                    // when 3 exceeds 10 × PriceThreshold. Zero averages are skipped.
                    if (avgPrice > 0 && Math.Abs(l.Price - avgPrice) > avgPrice * PriceThreshold)
                    {
                        var spike = l.Price > avgPrice;
                        result.Add(New(l, spike ? "PriceSpike" : "PriceDrop", l.Price, avgPrice,
                            $"{l.GoodName} 进价 ¥{l.Price:N2}，{AnalysisDays}天均价 ¥{avgPrice:N2}",
                            spike ? "核实供应商报价，考虑比价或更换供应商" : "核实是否录入错误或质量问题"));
                    }
                    // A line can be reported for price and for quantity at once.
                    if (avgQty > 0 && l.Qty > avgQty * QuantityThreshold)
                        result.Add(New(l, "QuantitySpike", l.Qty, Math.Round(avgQty, 2),
                            $"{l.GoodName} 采购数量 {l.Qty}，{AnalysisDays}天平均 {avgQty:N1}", "核实采购需求，避免积压"));
                }
            }

            // Keeps groups with the same goods, same supplier and same calendar day that span at
            // least two distinct orders.
            foreach (var dup in lines.GroupBy(l => (l.GoodCode, l.SupplierId, l.OrderTime.Date)).Where(g => g.Select(l => l.OrderNo).Distinct().Count() > 1))
            {
                // The result is anchored on the latest line of the group.
                var l = dup.OrderBy(x => x.OrderTime).Last();
                var orders = dup.Select(x => x.OrderNo).Distinct().ToList();
                // The current value is the number of orders against a baseline of 1, so two orders
                // give 100.0; the severity is then overridden to Low.
                var item = New(l, "DuplicateOrder", orders.Count, 1, $"{l.GoodName} 同日向 {l.SupplierName} 采购 {orders.Count} 单：{string.Join("、", orders)}", "核实是否重复下单");
                item.Severity = "Low";
                result.Add(item);
            }

            // All anomaly kinds are merged and sorted newest first.
            return result.OrderByDescending(a => a.OccurTime).ToList();
        }

        private sealed class BuyLine
        {
            public string OrderNo { get; set; }
            public DateTime OrderTime { get; set; }
            public string GoodCode { get; set; }
            public string GoodName { get; set; }
            public string SupplierId { get; set; }
            public string SupplierName { get; set; }
            public decimal Price { get; set; }
            public int Qty { get; set; }
        }
    }
}
