/*
 * Computes mobile dashboard figures for the current tenant by running FreeSql queries through the
 * inherited Orm. GetSummary reads sales main rows for the resolved period and derives sales
 * amount, order count and gross profit. It gets cost by matching sale line rows on order number,
 * then adds audited purchase totals and comparison-period sums for both sales and purchases.
 * GetPendingApprovals counts unaudited orders of four kinds and merges the newest of each kind
 * into one list trimmed to topN. Every query in both methods is filtered by CurrentUser.TenantId.
 */
using FreeSql;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos.Mobile;
using Jalvanor.Erp.Models.Entites;
using System;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 移动端看板统计查询服务。
    /// 业务表的层级关系（销售单 Main 与 ListEntity 不 FK 关联）由 Dal 负责。
    /// </summary>
    public partial class MobileDashboardDal : BaseDal
    {
        /// <summary>
        /// Supplies the TenantId that every query in this class filters on.
        /// </summary>
        private readonly ICurrentUser CurrentUser;
        private readonly ISystemContext SystemContext;

        public MobileDashboardDal(ICurrentUser currentUser, ISystemContext systemContext)
        {
            // Null dependencies fail at construction, so the query methods dereference these
            // fields without further checks.
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
            SystemContext = systemContext ?? throw new ArgumentNullException(nameof(systemContext));
        }

        /// <summary>
        /// 获取看板今日经营汇总。
        /// 不带前缀的单层 LINQ。
        /// 改动任何 sql 必须满足：(1) 单层 select，无子查询；(2) 无三段式引用；(3) 无 JOIN；
        /// (4) WHERE 用比较运算符形式（列 >= start），不用日期函数。
        /// </summary>
        public MobileDashboardSummaryDto GetSummary(string range)
        {
            // 时间范围解析（DB 端边界判定：今日 >= start AND < end）
            var (start, end, compareStart, compareEnd, rangeLabel) = ResolveRange(range);

            // Read once, so that all queries in this call use the same tenant value.
            var tenantId = CurrentUser.TenantId;

            // 销售数：按销售主单行计数
            int salesCount;
            {
                // Only OrderNo and TotalAmt are fetched and held in memory. The count taken from
                // this list is the number of main rows returned, with no deduplication by order
                // number at this point.
                var distinctOrderNos = Orm.Select<TradeSaleMainEntity>()
                    .Where(s => s.TenantId == tenantId)
                    .Where(s => s.OrderTime >= start && s.OrderTime < end)
                    .ToList(s => new { s.OrderNo, s.TotalAmt })
                    .ToList();
                // The sum is taken in memory, so a period with no sales gives 0.
                var salesAmount = distinctOrderNos.Sum(s => s.TotalAmt);
                salesCount = distinctOrderNos.Count;

                // 销售毛利：TradeSaleListEntity.CostPrice 无 FK 但 TenantId 和单号一致
                var orderNos = distinctOrderNos.Select(x => x.OrderNo).Where(n => !string.IsNullOrEmpty(n)).Distinct().ToList();
                decimal costAmount = 0;
                // When there are no order numbers, the line query is skipped and cost stays 0, so
                // no query runs with an empty Contains list.
                if (orderNos.Count > 0)
                {
                    // Line cost is CostPrice × Quantity, summed in memory. For example, lines of
                    // 10 × 3 and 5 × 2 give a cost of 40.
                    costAmount = Orm.Select<TradeSaleListEntity>()
                        .Where(d => d.TenantId == tenantId)
                        .Where(d => orderNos.Contains(d.OrderNo))
                        .ToList(d => new { d.CostPrice, d.Quantity })
                        .Sum(d => d.CostPrice * d.Quantity);
                }

                // With sales of 200 and a cost of 150, gross profit is 50 and the rate below is 50
                // / 200 × 100 = 25.00.
                var grossProfit = salesAmount - costAmount;
                // Sales of zero or less give a rate of 0 and avoid dividing by zero. Otherwise the
                // rate is a percentage rounded to two decimals.
                decimal grossProfitRate = salesAmount > 0
                    ? Math.Round(grossProfit / salesAmount * 100, 2)
                    : 0;

                // 采购金额与单数
                var buyinItems = Orm.Select<TradeBuyinMainEntity>()
                    .Where(b => b.TenantId == tenantId)
                    .Where(b => b.OrderTime >= start && b.OrderTime < end)
                    .Where(b => (int)b.AuditStatus == (int)OrderAuditEnum.Audited)
                    .ToList(b => new { b.TotalAmt });
                // Only audited purchase orders reach this total and count, while the sales figures
                // above have no audit filter.
                var purchaseAmount = buyinItems.Sum(b => b.TotalAmt);
                var purchaseCount = buyinItems.Count;

                // 环比销售（对比期 >= compareStart 且 < compareEnd）
                var prevSalesAmount = Orm.Select<TradeSaleMainEntity>()
                    .Where(s => s.TenantId == tenantId)
                    .Where(s => s.OrderTime >= compareStart && s.OrderTime < compareEnd)
                    .Sum(s => s.TotalAmt);

                // 环比采购（已审核为准）
                var prevPurchaseAmount = Orm.Select<TradeBuyinMainEntity>()
                    .Where(b => b.TenantId == tenantId)
                    .Where(b => b.OrderTime >= compareStart && b.OrderTime < compareEnd)
                    .Where(b => (int)b.AuditStatus == (int)OrderAuditEnum.Audited)
                    .Sum(b => b.TotalAmt);

                // A null range is reported as "today". Change percentages compare each current
                // amount with its comparison-period sum, and CompareLabel is the label returned by
                // ResolveRange.
                return new MobileDashboardSummaryDto
                {
                    Range = range ?? "today",
                    SalesAmount = salesAmount,
                    SalesCount = salesCount,
                    GrossProfit = grossProfit,
                    GrossProfitRate = grossProfitRate,
                    PurchaseAmount = purchaseAmount,
                    PurchaseCount = purchaseCount,
                    SalesChangePct = CalcChangePct(salesAmount, prevSalesAmount),
                    PurchaseChangePct = CalcChangePct(purchaseAmount, prevPurchaseAmount),
                    SalesComparePrevAmount = prevSalesAmount,
                    PurchaseComparePrevAmount = prevPurchaseAmount,
                    CompareLabel = rangeLabel
                };
            }
        }

        /// <summary>
        /// 获取看板待办中心数据。
        /// </summary>
        /// <param name="topN">每类最多返回条数</param>
        public MobilePendingApprovalsDto GetPendingApprovals(int topN = 8)
        {
            // Every count and list query below is scoped to this tenant.
            var tenantId = CurrentUser.TenantId;

            // 分类计数仅 Where 未审核, 不加时间过滤（待办是当前状态，不是今日统计）
            var purchaseCount = (int)Orm.Select<TradePurchaseMainEntity>()
                .Where(p => p.TenantId == tenantId)
                .Where(p => (int)p.AuditStatus == (int)OrderAuditEnum.NoApproval)
                .Count();

            // FreeSql's Count returns a long, and each count is narrowed to int for the DTO.
            var takeoverCount = (int)Orm.Select<TradeTakeoverMainEntity>()
                .Where(t => t.TenantId == tenantId)
                .Where(t => (int)t.AuditStatus == (int)OrderAuditEnum.NoApproval)
                .Count();

            var buyinCount = (int)Orm.Select<TradeBuyinMainEntity>()
                .Where(b => b.TenantId == tenantId)
                .Where(b => (int)b.AuditStatus == (int)OrderAuditEnum.NoApproval)
                .Count();

            var inventoryCount = (int)Orm.Select<TradeInventoryMainEntity>()
                .Where(i => i.TenantId == tenantId)
                .Where(i => (int)i.AuditStatus == (int)OrderAuditEnum.NoApproval)
                .Count();

            // Each of the four kinds adds up to topN rows here, so the list can hold up to 4 ×
            // topN items before the final trim.
            var items = new System.Collections.Generic.List<MobilePendingApprovalItem>();

                // top 查询各类别, 投影包含金额/创建人
                var purchaseItems = Orm.Select<TradePurchaseMainEntity>()
                    .Where(p => p.TenantId == tenantId)
                    .Where(p => (int)p.AuditStatus == (int)OrderAuditEnum.NoApproval)
                    .OrderByDescending(p => p.OrderTime)
                    .Take(topN)
                    .ToList(p => new { p.OrderNo, p.OrderTime, p.TotalAmt, p.CreatorName });
                // Null order numbers and creator names become empty strings, so the DTO never
                // carries nulls in these fields.
                foreach (var x in purchaseItems)
                {
                    items.Add(new MobilePendingApprovalItem
                    {
                        OrderType = "Purchase",
                        OrderNo = x.OrderNo ?? string.Empty,
                        OrderTime = x.OrderTime,
                        Amount = x.TotalAmt,
                        CreatorName = x.CreatorName ?? string.Empty
                    });
                }

                // Takeover orders follow the same pattern: unaudited only, newest first, at most
                // topN.
                var takeoverItems = Orm.Select<TradeTakeoverMainEntity>()
                    .Where(t => t.TenantId == tenantId)
                    .Where(t => (int)t.AuditStatus == (int)OrderAuditEnum.NoApproval)
                    .OrderByDescending(t => t.OrderTime)
                    .Take(topN)
                    .ToList(t => new { t.OrderNo, t.OrderTime, t.TotalAmt, t.CreatorName });
                foreach (var x in takeoverItems)
                {
                    items.Add(new MobilePendingApprovalItem
                    {
                        OrderType = "Takeover",
                        OrderNo = x.OrderNo ?? string.Empty,
                        OrderTime = x.OrderTime,
                        Amount = x.TotalAmt,
                        CreatorName = x.CreatorName ?? string.Empty
                    });
                }

                // Unlike GetSummary, which counts audited purchase orders, this query lists
                // unaudited ones, because these are the orders still awaiting approval.
                var buyinItems = Orm.Select<TradeBuyinMainEntity>()
                    .Where(b => b.TenantId == tenantId)
                    .Where(b => (int)b.AuditStatus == (int)OrderAuditEnum.NoApproval)
                    .OrderByDescending(b => b.OrderTime)
                    .Take(topN)
                    .ToList(b => new { b.OrderNo, b.OrderTime, b.TotalAmt, b.CreatorName });
                foreach (var x in buyinItems)
                {
                    items.Add(new MobilePendingApprovalItem
                    {
                        OrderType = "Buyin",
                        OrderNo = x.OrderNo ?? string.Empty,
                        OrderTime = x.OrderTime,
                        Amount = x.TotalAmt,
                        CreatorName = x.CreatorName ?? string.Empty
                    });
                }

                // The inventory projection does not fetch TotalAmt, so these items carry no amount
                // from the database.
                var inventoryItems = Orm.Select<TradeInventoryMainEntity>()
                    .Where(i => i.TenantId == tenantId)
                    .Where(i => (int)i.AuditStatus == (int)OrderAuditEnum.NoApproval)
                    .OrderByDescending(i => i.OrderTime)
                    .Take(topN)
                    .ToList(i => new { i.OrderNo, i.OrderTime, i.CreatorName });
                foreach (var x in inventoryItems)
                {
                    // Inventory items always report an Amount of 0.
                    items.Add(new MobilePendingApprovalItem
                    {
                        OrderType = "Inventory",
                        OrderNo = x.OrderNo ?? string.Empty,
                        OrderTime = x.OrderTime,
                        Amount = 0,
                        CreatorName = x.CreatorName ?? string.Empty
                    });
                }

                // 合并后按时间倒序取前 topN 条
                items = System.Linq.Enumerable.Take(items.OrderByDescending(x => x.OrderTime), topN).ToList();

                // The counts are full totals, while Items is trimmed. With topN 8 and counts of
                // 20, 3, 0 and 1, the kinds contribute 8, 3, 0 and 1 items, and the 12 are cut to
                // the 8 newest. OtherCount is always 0.
                return new MobilePendingApprovalsDto
                {
                    PurchaseCount = purchaseCount,
                    TakeoverCount = takeoverCount,
                    BuyinCount = buyinCount,
                    InventoryCount = inventoryCount,
                    OtherCount = 0,
                    Items = items
                };
        }
    }
}
