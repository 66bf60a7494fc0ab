/*
 * Builds the detail view for one month of the purchase budget. The month's budget is read from a
 * DataParam entry, and the month's audited purchase-in headers are loaded with supplier names.
 * Their order numbers select line rows, used only for the distinct SKU count. Totals and the
 * supplier ranking are computed in memory from the headers.
 */
using System;
using System.Linq;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals
{
    public partial class PurchaseBudgetDal
    {
        /// <summary>
        /// One month of the budget grid in detail: the month's budget (DataParam key as in GetYearlyBudget), its audited
        /// purchase-in orders (newest first) and the ten suppliers with the largest amounts.
        /// </summary>
        public MonthlyPurchaseDetailDto GetMonthlyDetail(string tenantId, int year, int month)
        {
            // Half-open month window, from the first day up to but not including the first day of
            // the next month.
            var startDate = new DateTime(year, month, 1);
            var endDate = startDate.AddMonths(1);
            // The key is the prefix, the year and a two-digit month; e.g. month 3 of year Y
            // becomes prefix + Y + "_03".
            var key = $"{BudgetCodePrefix}{year}_{month:D2}";
            // A missing entry or an unparsable value leaves the budget at 0.
            decimal.TryParse(Orm.Select<DataParamEntity>().Where(x => x.TenantId == tenantId && x.Code == key).First()?.Value, out var budget);

            // The anonymous wrapper keeps the supplier id for grouping alongside the order item
            // returned to the caller.
            var orders = Orm.Select<TradeBuyinMainEntity, SupplierEntity>()
                .LeftJoin((m, s) => m.SupplierId == s.Id.ToString())
                .Where((m, s) => m.TenantId == tenantId && m.AuditStatus == AuditStatus.Passed)
                .Where((m, s) => m.OrderTime >= startDate && m.OrderTime < endDate)
                .OrderByDescending((m, s) => m.OrderTime)
                .ToList((m, s) => new { m.SupplierId, Item = new MonthlyOrderItem { OrderNo = m.OrderNo, SupplierName = s.SupplierName, PurchaserName = m.PurchaserName, OrderTime = m.OrderTime, TotalAmt = m.TotalAmt } });
            var orderNos = orders.Select(o => o.Item.OrderNo).ToList();
            // When there are no orders the line query is skipped; empty goods codes are not
            // counted.
            var skuCount = orderNos.Count == 0 ? 0 : Orm.Select<TradeBuyinListEntity>()
                .Where(l => l.TenantId == tenantId && orderNos.Contains(l.OrderNo))
                .ToList(l => l.GoodCode).Where(c => !string.IsNullOrEmpty(c)).Distinct().Count();

            var actual = orders.Sum(o => o.Item.TotalAmt);
            // Supplier shares are taken of the month's actual spend, or 0 when that is zero;
            // orders without a supplier id share one empty-key group.
            return new MonthlyPurchaseDetailDto
            {
                Year = year,
                Month = month,
                Budget = budget,
                Actual = actual,
                OrderCount = orders.Count,
                SupplierCount = orders.Select(o => o.SupplierId).Where(s => !string.IsNullOrEmpty(s)).Distinct().Count(),
                SkuCount = skuCount,
                TopSuppliers = orders.GroupBy(o => o.SupplierId ?? "")
                    .Select(g => new SupplierRankItem
                    {
                        SupplierId = g.Key, SupplierName = g.First().Item.SupplierName, TotalAmount = g.Sum(o => o.Item.TotalAmt), OrderCount = g.Count(),
                        Percentage = actual > 0 ? Math.Round(g.Sum(o => o.Item.TotalAmt) / actual * 100, 1) : 0
                    })
                    .OrderByDescending(x => x.TotalAmount).Take(10).ToList(),
                Orders = orders.Select(o => o.Item).ToList()
            };
        }
    }
}
