/*
 * Builds a per-cashier sales performance summary for the current tenant over a trailing window of
 * whole days. Sale headers in the window are loaded first, then their detail lines are summed into
 * a cost per order number, then headers are grouped by normalized cashier key to add up count,
 * amount, commission and cost. Names come from the sale record, else from user accounts matched by
 * id or user code, else a fixed label. Margin, average ticket and share are derived last, and
 * staff are returned ordered by sales amount, highest first.
 */
using FreeSql;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos.Mobile;
using Jalvanor.Erp.Models.Entites;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 移动端门店看板统计
    /// </summary>
    public partial class MobileDashboardDal : BaseDal
    {
        /// <summary>
        /// 员工业绩统计（按 CashierId 聚合；无收银员的归“未分配”）
        /// </summary>
        public MobileStaffPerformanceDto GetStaffPerformance(int days)
        {
            // Clamps days to 1..365, so zero or negative input becomes 7 and 400 becomes 365.
            if (days <= 0) days = 7;
            if (days > 365) days = 365;
            var tenantId = CurrentUser.TenantId;
            var now = DateTime.Now;
            // endTime is the next midnight, an exclusive bound, so today counts in full; with days
            // = 7 the window runs from six days ago at 00:00 up to tomorrow at 00:00, seven
            // calendar days.
            var endTime = now.Date.AddDays(1);
            var startDateTime = endTime.AddDays(-days);

            // 1) 读取时间范围内的销售单
            var sales = Orm.Select<TradeSaleMainEntity>()
                .Where(s => s.TenantId == tenantId)
                .Where(s => s.OrderTime >= startDateTime && s.OrderTime < endTime)
                .ToList(s => new
                {
                    s.OrderNo,
                    s.TotalAmt,
                    s.CashierId,
                    s.CashierName,
                    s.CommissionAmt
                });

            // EndDate shows today rather than endTime because endTime itself is excluded from the
            // window.
            var rtn = new MobileStaffPerformanceDto
            {
                Days = days,
                StartDate = startDateTime.ToString("yyyy-MM-dd"),
                EndDate = now.Date.ToString("yyyy-MM-dd")
            };

            // With no sales only the date fields are filled; totals, counts and Items keep their
            // defaults.
            if (sales.Count == 0)
            {
                return rtn;
            }

            // 2) 订单成本（按明细 CostPrice * Quantity 汇总）
            var orderNos = sales.Select(x => x.OrderNo).Where(n => !string.IsNullOrEmpty(n)).Distinct().ToList();
            // Orders that have no detail lines get no entry here and so add no cost later.
            Dictionary<string, decimal> salesCostByOrder = new Dictionary<string, decimal>();
            if (orderNos.Count > 0)
            {
                var salesList = Orm.Select<TradeSaleListEntity>()
                    .Where(d => d.TenantId == tenantId)
                    .Where(d => orderNos.Contains(d.OrderNo))
                    .ToList(d => new
                    {
                        d.OrderNo,
                        d.Quantity,
                        d.CostPrice
                    });
                foreach (var d in salesList)
                {
                    if (string.IsNullOrEmpty(d.OrderNo)) continue;
                    var lineCost = d.CostPrice * d.Quantity;
                    // Sums cost over the lines of each order, e.g. lines of 2 × 5.00 and 1 × 3.50
                    // on one order give 13.50.
                    salesCostByOrder[d.OrderNo] = salesCostByOrder.TryGetValue(d.OrderNo, out var c) ? c + lineCost : lineCost;
                }
            }

            // 2) 按员工聚合（按 CashierId 分组, 姓名取首个非空值）
            var staffMap = new Dictionary<string, MobileStaffPerformanceItem>();
            var idToName = new Dictionary<string, string>();
            foreach (var s in sales)
            {
                var staffKey = NormalizeStaffKey(s.CashierId);
                if (!staffMap.TryGetValue(staffKey, out var item))
                {
                    item = new MobileStaffPerformanceItem { StaffId = staffKey };
                    staffMap[staffKey] = item;
                }
                // Only the first non-blank cashier name seen for a key is kept; an empty key never
                // gets a name.
                if (staffKey.Length > 0 && !idToName.ContainsKey(staffKey) && !string.IsNullOrWhiteSpace(s.CashierName))
                    idToName[staffKey] = s.CashierName.Trim();
                item.SalesCount += 1;
                item.SalesAmount += s.TotalAmt;
                item.CommissionAmt += s.CommissionAmt;
                // Order cost is added once per header row, so two headers sharing an order number
                // would both receive that order's full cost.
                if (!string.IsNullOrEmpty(s.OrderNo) && salesCostByOrder.TryGetValue(s.OrderNo, out var oc))
                    item.SalesCost += oc;
            }

            // 3) 反查员工姓名（兜底）
            var staffIds = staffMap.Keys.Where(k => !string.IsNullOrEmpty(k)).ToList();
            var staffGuids = new List<Guid>();
            foreach (var sid in staffIds)
            {
                // Keys that are not GUIDs are user codes (what the POS writes); they are matched on UserCode below.
                if (Guid.TryParse(sid, out var g)) staffGuids.Add(g);
            }
            var staffNameMap = new Dictionary<string, string>();
            if (staffIds.Count > 0)
            {
                // CashierId holds the user code or the user id, as AnalysisDal's cashier join reads it.
                var users = Orm.Select<UserAccountEntity>()
                    .Where(u => u.TenantId == tenantId)
                    .Where(u => staffGuids.Contains(u.Id) || staffIds.Contains(u.UserCode))
                    .ToList(u => new { u.Id, u.UserCode, u.UserName });
                foreach (var u in users)
                {
                    // Each user is stored under both the normalized id and the normalized user
                    // code, so the lookup works whichever form the sale recorded.
                    var normalized = NormalizeStaffKey(u.Id.ToString());
                    staffNameMap[normalized] = u.UserName ?? string.Empty;
                    if (!string.IsNullOrWhiteSpace(u.UserCode)) staffNameMap[NormalizeStaffKey(u.UserCode)] = u.UserName ?? string.Empty;
                }
            }

            // 4) 汇总
            var totalSalesAmount = staffMap.Values.Sum(x => x.SalesAmount);
            var totalSalesCost = staffMap.Values.Sum(x => x.SalesCost);
            var totalSalesCount = staffMap.Values.Sum(x => x.SalesCount);

            foreach (var item in staffMap.Values)
            {
                item.GrossProfit = item.SalesAmount - item.SalesCost;
                // E.g. sales 200 and cost 150 give profit 50 and rate 25.00; zero or negative
                // sales give a rate of 0.
                item.GrossProfitRate = item.SalesAmount > 0 ? Math.Round(item.GrossProfit / item.SalesAmount * 100m, 2) : 0m;
                item.AvgTicket = item.SalesCount > 0 ? Math.Round(item.SalesAmount / item.SalesCount, 2) : 0m;
                // Each share is rounded on its own, so the shares may not add up to exactly 100.
                item.SharePct = totalSalesAmount > 0 ? Math.Round(item.SalesAmount / totalSalesAmount * 100m, 2) : 0m;

                // An empty key is the unassigned group; the name stored at sale time wins over the
                // account lookup.
                if (item.StaffId.Length == 0)
                {
                    item.StaffName = "未分配";
                }
                else if (idToName.TryGetValue(item.StaffId, out var nameAtSale) && nameAtSale.Length > 0)
                {
                    item.StaffName = nameAtSale;
                }
                else if (staffNameMap.TryGetValue(item.StaffId, out var name) && !string.IsNullOrEmpty(name))
                {
                    item.StaffName = name;
                }
                else
                {
                    item.StaffName = "未知员工";
                }
            }

            rtn.TotalSalesAmount = totalSalesAmount;
            rtn.TotalSalesCount = totalSalesCount;
            // Total profit comes from the summed totals, not from the rounded per-staff figures.
            rtn.TotalGrossProfit = totalSalesAmount - totalSalesCost;
            rtn.StaffCount = staffMap.Count;
            // Order among staff with equal sales amounts is not set here.
            rtn.Items = staffMap.Values.OrderByDescending(x => x.SalesAmount).ToList();
            return rtn;
        }
    }
}
