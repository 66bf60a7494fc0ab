/*
 * Builds two mobile dashboard results for the current user's tenant: an inventory summary and a
 * merged to-do list. Every query filters by CurrentUser.TenantId and projects only the columns it
 * uses. "Today" is the local date from DateTime.Now. GetInventoryOverview combines in-memory
 * totals over enabled goods, two batch expiry counts and a three-step slow-moving calculation.
 * GetTodos takes up to five items each from pending purchases, expiring batches and low stock,
 * passes the list to the Append* methods, then sorts by severity and trims to topN.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FreeSql;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos.Mobile;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Enums;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 移动端 Dashboard DAL —— 看板聚合 + 待办清单。
    /// 查询仅取所需列 (投影)。
    /// </summary>
    public partial class MobileDashboardDal : BaseDal
    {
        /// <summary>库存概览: SKU数 / 总数量 / 库存金额 / 低库存 / 近效期 / 已过期 / 滞销</summary>
        public MobileInventoryOverviewDto GetInventoryOverview()
        {
            string tenantId = CurrentUser.TenantId;
            // today is midnight, so a batch whose UsefulDate is exactly today counts as expired. A
            // batch dated today at 15:00 is later than today, so it counts as near-expiry.
            DateTime today = DateTime.Now.Date;
            DateTime in90Days = today.AddDays(90);

            // A positive LongTimeQ is multiplied by 30 days, so 4 gives a 120-day window. A null
            // settings chain becomes 0 through GetValueOrDefault, and that, like any value of 0 or
            // below, keeps the 90-day default.
            int windowDays = 90;
            try
            {
                int longTimeQ = (SystemContext?.Settings?.LongTimeQ).GetValueOrDefault();
                if (longTimeQ > 0)
                {
                    windowDays = longTimeQ * 30;
                }
            }
            catch
            {
                // An exception while reading the settings also falls back to the 90-day window.
                windowDays = 90;
            }
            DateTime slowMovingWindowStart = today.AddDays(-windowDays);

            // 1) SKU + 库存量 + 库存值 + 低库存: 拉 GoodsBaseinfoEntity 仅关键列
            var goods = Orm.Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId && g.State == EGoodState.Enable)
                .ToList(g => new
                {
                    g.StockQuantity,
                    g.SalePrice,
                    g.MinStockQuantity,
                });
            // All enabled goods are loaded and the SKU count, quantity and value are summed in
            // memory.
            int totalSku = goods.Count;
            int totalStockQty = goods.Sum(g => g.StockQuantity);
            // Value is quantity times SalePrice per good, so 10 units at 2.50 add 25.00.
            decimal totalStockValue = goods.Sum(g => g.StockQuantity * g.SalePrice);
            // Only goods with a positive minimum can be low, and stock equal to the minimum
            // counts. For example, 5 against a minimum of 5 is low, but any good with
            // MinStockQuantity 0 is never counted.
            int lowStockCount = goods.Count(g => g.MinStockQuantity > 0 && g.StockQuantity <= g.MinStockQuantity);

            // 2) 效期: GoodsBatchEntity.UsefulDate + StockQuantity > 0
            int nearExpiryCount = (int)Orm.Select<GoodsBatchEntity>()
                .Where(b => b.TenantId == tenantId
                    && b.StockQuantity > 0
                    && b.UsefulDate > today
                    && b.UsefulDate <= in90Days)
                .Count();

            // The near-expiry count above requires UsefulDate > today, so it never overlaps with
            // this count.
            int expiredCount = (int)Orm.Select<GoodsBatchEntity>()
                .Where(b => b.TenantId == tenantId
                    && b.StockQuantity > 0
                    && b.UsefulDate <= today)
                .Count();

            // 3) 滞销: 商品状态启用 & 库存>0 & 最近窗口内未销售
            //    销售事实以 TradeSaleListEntity (行) 为准。

            // Step 1: 取窗口内销售主单的单号
            var recentSaleOrderNos = Orm.Select<TradeSaleMainEntity>()
                .Where(m => m.TenantId == tenantId)
                .Where(m => m.OrderTime >= slowMovingWindowStart)
                .ToList(m => m.OrderNo);

            // soldSet collects the distinct non-empty GoodCodes on sale lines whose order falls in
            // the window. Slow-moving goods are then the enabled, in-stock goods with a non-empty
            // code that is not in this set, filtered in memory. With no recent orders the set
            // stays empty, and every such good counts as slow-moving.
            var soldSet = new HashSet<string>();
            if (recentSaleOrderNos.Count > 0)
            {
                // Step 2: 取这些单据的所有 GoodCode, 去重
                var codes = Orm.Select<TradeSaleListEntity>()
                    .Where(d => d.TenantId == tenantId)
                    .Where(d => recentSaleOrderNos.Contains(d.OrderNo))
                    .ToList(d => d.GoodCode);
                // Null or empty codes are dropped, so they can never mark a good as sold.
                foreach (string code in codes)
                {
                    if (!string.IsNullOrEmpty(code)) soldSet.Add(code);
                }
            }

            // Step 3: 在库 > 0 的商品里, 剔除已销售过的 GoodCode, 剩下即滞销
            int slowMovingCount = Orm.Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId
                    && g.State == EGoodState.Enable
                    && g.StockQuantity > 0)
                .ToList(g => g.GoodCode)
                .Count(c => !string.IsNullOrEmpty(c) && !soldSet.Contains(c));

            return new MobileInventoryOverviewDto
            {
                TotalSku = totalSku,
                TotalStockQty = totalStockQty,
                TotalStockValue = totalStockValue,
                LowStockCount = lowStockCount,
                NearExpiryCount = nearExpiryCount,
                ExpiredCount = expiredCount,
                SlowMovingCount = slowMovingCount,
            };
        }

        /// <summary>
        /// 待办事项 —— 合并待审采购/近效期/低库存及扩展待办, 按紧急度排序。
        /// </summary>
        public List<MobileTodoItemDto> GetTodos(int topN = 15)
        {
            // Each built-in section adds at most five items, and the Append* methods add theirs
            // after that. topN is applied only after sorting. A topN of 0 or less returns an empty
            // list.
            string tenantId = CurrentUser.TenantId;
            // now is the CreatedAt of every expiry and low-stock item, so those items tie on the
            // secondary sort. The stable LINQ ordering then keeps them in the order they were
            // added.
            DateTime now = DateTime.Now;
            DateTime today = now.Date;
            DateTime in90Days = today.AddDays(90);

            // At the end, items are ranked Danger, then Warning, then any other Severity string.
            // Within a rank they are ordered newest CreatedAt first.
            var todos = new List<MobileTodoItemDto>();

            // 1) 待审采购单 (只取 Pending 状态)
            var pendingPurchases = Orm.Select<TradePurchaseMainEntity>()
                .Where(p => p.TenantId == tenantId && p.AuditStatus == EAuditState.Pending)
                .OrderByDescending(p => p.OrderTime)
                .Take(5)
                .ToList(p => new { p.Id, p.OrderNo, p.OrderTime, p.TotalAmt });

            // Pending purchases are always Info. They use their own OrderTime as CreatedAt, so
            // they sort after Warning and Danger items.
            foreach (var p in pendingPurchases)
            {
                todos.Add(new MobileTodoItemDto
                {
                    TodoType = "PendingAudit",
                    Title = $"待审采购单 {p.OrderNo}",
                    Detail = $"金额 ¥{p.TotalAmt:N2}, 下单 {p.OrderTime:MM-dd HH:mm}",
                    Severity = "Info",
                    RefId = p.Id.ToString(),
                    RefNo = p.OrderNo,
                    CreatedAt = p.OrderTime,
                    Route = "purchase",
                });
            }

            // 2) 近效期批次 (取最紧迫 5 个)
            var nearExpiry = Orm.Select<GoodsBatchEntity>()
                .Where(b => b.TenantId == tenantId
                    && b.StockQuantity > 0
                    && b.UsefulDate <= in90Days)
                .OrderBy(b => b.UsefulDate)
                .Take(5)
                .ToList(b => new { b.Id, b.GoodCode, b.BatchNo, b.UsefulDate, b.StockQuantity });

            // 商品名编码映射 (一次拉清单)
            var expGoodCodes = nearExpiry
                .Select(b => b.GoodCode)
                .Where(c => !string.IsNullOrEmpty(c))
                .Distinct()
                .ToList();
            // Names for the batch codes are fetched in one query. The lookup is skipped when none
            // of the five batches has a code.
            var goodNameMap = new Dictionary<string, string>();
            if (expGoodCodes.Count > 0)
            {
                var names = Orm.Select<GoodsBaseinfoEntity>()
                    .Where(g => g.TenantId == tenantId && expGoodCodes.Contains(g.GoodCode))
                    .ToList(g => new { g.GoodCode, g.GoodName });
                // A null name is stored as an empty string, and the title then falls back to the
                // good code. If a code appears on several rows, the last one wins.
                foreach (var n in names) goodNameMap[n.GoodCode] = n.GoodName ?? "";
            }

            foreach (var b in nearExpiry)
            {
                // daysLeft counts calendar days from today. For example, 20 days left gives
                // Warning, 0 or negative gives Danger, and 31 to 90 days gives Info. This query
                // has no lower date bound, unlike the overview's near-expiry count.
                // Already-expired in-stock batches are included and come first because of the
                // ascending UsefulDate order.
                int daysLeft = (b.UsefulDate.Date - today).Days;
                string goodCode = b.GoodCode ?? "";
                string goodName = goodNameMap.TryGetValue(goodCode, out string nm) && !string.IsNullOrEmpty(nm) ? nm : goodCode;
                todos.Add(new MobileTodoItemDto
                {
                    TodoType = "Expiring",
                    Title = $"近效期: {goodName}",
                    Detail = $"批号 {b.BatchNo}, 剩 {daysLeft} 天, 库存 {b.StockQuantity}",
                    Severity = daysLeft <= 0 ? "Danger" : (daysLeft <= 30 ? "Warning" : "Info"),
                    RefId = b.Id.ToString(),
                    RefNo = b.BatchNo,
                    CreatedAt = now,
                    Route = "expiry",
                });
            }

            // 3) 低库存商品 (取最严重 5 个)
            var lowStock = Orm.Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId
                    && g.State == EGoodState.Enable
                    && g.MinStockQuantity > 0
                    && g.StockQuantity <= g.MinStockQuantity)
                .OrderBy(g => g.StockQuantity)
                .Take(5)
                .ToList(g => new { g.Id, g.GoodName, g.StockQuantity, g.MinStockQuantity });

            // Low stock is ordered by absolute StockQuantity, not by the shortfall against the
            // minimum. Stock of 0 or below is Danger, anything else is Warning, and RefNo is left
            // unset.
            foreach (var g in lowStock)
            {
                todos.Add(new MobileTodoItemDto
                {
                    TodoType = "LowStock",
                    Title = $"低库存: {g.GoodName}",
                    Detail = $"当前 {g.StockQuantity}, 安全库存 {g.MinStockQuantity}",
                    Severity = g.StockQuantity <= 0 ? "Danger" : "Warning",
                    RefId = g.Id.ToString(),
                    CreatedAt = now,
                    Route = "goods/search",
                });
            }

            // 4) 温湿度越限待办
            AppendTempHumidityTodos(todos, tenantId, now);

            // 5) 设备维保到期待办
            AppendDueMaintenanceTodos(todos, tenantId, now);

            // 6) 设备检定/年度计量 待办
            AppendInspectionTodos(todos, tenantId, now);

            // 7) 人员首检待办
            AppendFirstApvTodos(todos, tenantId, now);

            // 8) 体检待办
            AppendBodycheckTodos(todos, tenantId, now);

            // 紧急度排序: Danger > Warning > Info, 同级按 CreatedAt 倒序
            return todos
                .OrderBy(t => t.Severity switch
                {
                    "Danger" => 0,
                    "Warning" => 1,
                    _ => 2,
                })
                .ThenByDescending(t => t.CreatedAt)
                .Take(topN)
                .ToList();
        }
    }
}
