/*
 * Produces replenishment suggestions per product, lets callers page and filter them, updates a
 * product's stock thresholds, and turns chosen suggestions into purchase orders.
 * GetReplenishmentSuggestions loads goods, recent sales, open approved purchases and the latest
 * supplier batches for one tenant, then computes the quantities and urgency for each product in
 * memory. The paged method filters that list, counts stats, applies the urgency filter and slices
 * a page. GenerateAutoPurchaseOrdersAsync groups the submitted items by last supplier, builds one
 * order per group with BuildOneOrder, and inserts all main rows before the detail rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Models.Common.Enums;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 用户账号下拉项（轻量 DTO）
    /// </summary>
    public class UserAccountDropdownDto
    {
        public System.Guid Id { get; set; }
        public string UserCode { get; set; }
        public string UserName { get; set; }
    }
    public partial class ReplenishmentDal : BaseDal
    {
        /// <summary>
        /// Used by GetReplenishmentSuggestions when the lead time passed in is not positive.
        /// </summary>
        private const int DefaultLeadTimeDays = 3;   // 默认提前期 3 天
        /// <summary>
        /// Sales are counted from local midnight this many days ago, and the same number divides
        /// the total to get the daily average.
        /// </summary>
        private const int SalesDaysRange = 30;        // 最近 30 天销售统计

        private readonly IJalvanorUnitOfWork Uow;

        public ReplenishmentDal(IJalvanorUnitOfWork uow)
        {
            Uow = uow ?? throw new ArgumentNullException(nameof(uow));
        }

        /// <summary>
        /// 获取商品智能补货建议列表（分页）
        /// </summary>
        public ReplenishmentSuggestionPageDto GetReplenishmentSuggestionsPaged(
            string tenantId,
            int leadTimeDays,
            string urgencyFilter,
            string keyword,
            bool onlyNeedOrder,
            PagerInfo pager)
        {
            // The full list is always built with onlyNeedOrder false, so the need-order filter
            // below is the only one applied here.
            var allItems = GetReplenishmentSuggestions(tenantId, false, leadTimeDays);

            // 筛选 needOrderOnly
            if (onlyNeedOrder)
            {
                allItems = allItems.Where(d => d.SuggestedOrderQty > 0);
            }

            // 筛选 keyword
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                var kw = keyword.Trim();
                allItems = allItems.Where(d =>
                    (d.GoodName?.IndexOf(kw, StringComparison.OrdinalIgnoreCase) >= 0) ||
                    (d.GoodCode?.IndexOf(kw, StringComparison.OrdinalIgnoreCase) >= 0));
            }

            // Stats are taken here, after the need-order and keyword filters but before the
            // urgency filter. The urgency counts therefore stay complete while the user switches
            // between urgency tabs.
            var list = allItems.ToList();

            // 统计
            var stats = new ReplenishmentSuggestionStatsDto
            {
                CriticalCount = list.Count(d => d.Urgency == "Critical"),
                WarningCount = list.Count(d => d.Urgency == "Warning"),
                NormalCount = list.Count(d => d.Urgency == "Normal"),
                TotalEstimatedCost = list.Where(d => d.SuggestedOrderQty > 0).Sum(d => d.EstimatedCost),
                TotalCount = list.Count
            };

            // urgency 后端过滤
            IEnumerable<ReplenishmentSuggestionDto> filtered = list;
            // Urgency values match case-sensitively against "Critical", "Warning" or "Normal". An
            // empty filter or "all" keeps every row.
            if (!string.IsNullOrWhiteSpace(urgencyFilter) && urgencyFilter != "all")
            {
                filtered = filtered.Where(d => d.Urgency == urgencyFilter);
            }

            var filteredList = filtered.ToList();
            stats.FilteredCount = filteredList.Count;

            // 分页
            int pageIndex = pager?.PageIndex > 0 ? pager.PageIndex : 1;
            int pageSize = pager?.PageSize > 0 ? pager.PageSize : 20;
            var pageData = filteredList
                .Skip((pageIndex - 1) * pageSize)
                .Take(pageSize)
                .ToList();

            // The caller's pager object is mutated to carry the filtered total, in addition to the
            // TotalCount in the returned DTO.
            if (pager != null)
            {
                pager.TotalCount = filteredList.Count;
            }

            return new ReplenishmentSuggestionPageDto
            {
                PageData = pageData,
                Stats = stats,
                TotalCount = filteredList.Count
            };
        }

        /// <summary>
        /// 直接更新单个商品的安全库存/最低库存/最高库存
        /// </summary>
        public int UpdateGoodsReplenishmentSettings(string tenantId, string goodCode, int warningStockQuantity, int minStockQuantity, int maxStockQuantity)
        {
            // Whitespace-only values are rejected too, even though the exception type names a null
            // argument.
            if (string.IsNullOrWhiteSpace(tenantId)) throw new ArgumentNullException(nameof(tenantId));
            if (string.IsNullOrWhiteSpace(goodCode)) throw new ArgumentNullException(nameof(goodCode));

            // This goes through the static BaseDal.Orm instead of the unit of work, and it returns
            // the affected row count. The count is 0 when no product with that code exists for the
            // tenant.
            return BaseDal.Orm.Update<GoodsBaseinfoEntity>()
                .Set(g => g.WarningStockQuantity, warningStockQuantity)
                .Set(g => g.MinStockQuantity, minStockQuantity)
                .Set(g => g.MaxStockQuantity, maxStockQuantity)
                .Where(g => g.TenantId == tenantId && g.GoodCode == goodCode)
                .ExecuteAffrows();
        }

        /// <summary>
        /// 批量生成待确认采购单（按供货商分组）
        /// </summary>
        [Transaction]
        public virtual async Task<GenerateAutoPurchaseOrderResultDto> GenerateAutoPurchaseOrdersAsync(GenerateAutoPurchaseOrderParam input)
        {
            if (input == null) throw new ArgumentNullException(nameof(input));
            if (input.Items == null || input.Items.Count == 0)
            {
                throw new Exception("没有需要生成采购单的商品");
            }

            // Items are split by whether LastSupplierId is null or empty. Every submitted item
            // becomes a detail line, including items whose SuggestedOrderQty is 0.
            var items = input.Items.Where(i => !string.IsNullOrEmpty(i.LastSupplierId)).ToList();
            var noSupplierItems = input.Items.Where(i => string.IsNullOrEmpty(i.LastSupplierId)).ToList();

            // 按供货商分组
            var supplierGroups = items.GroupBy(i => i.LastSupplierId).ToList();

            var allOrders = new List<TradePurchaseMainEntity>();
            var allDetails = new List<TradePurchaseListEntity>();
            var orderNos = new List<string>();

            // 创建有供货商的采购单
            foreach (var group in supplierGroups)
            {
                // Within a group the supplier name comes from the first item, so it may differ
                // from other items in the same group.
                var firstItem = group.First();
                var (mainEntity, details) = BuildOneOrder(input, group.Key, firstItem.LastSupplierName, group.ToList());

                allOrders.Add(mainEntity);
                allDetails.AddRange(details);
                orderNos.Add(mainEntity.OrderNo);
            }

            // 如果有无供货商商品，也创建采购单
            if (noSupplierItems.Count > 0)
            {
                // All items without a supplier share a single order with an empty SupplierId.
                var (mainEntity, details) = BuildOneOrder(input, null, null, noSupplierItems);

                allOrders.Add(mainEntity);
                allDetails.AddRange(details);
                orderNos.Add(mainEntity.OrderNo);
            }

            // 批量入库
            if (allOrders.Count > 0)
            {
                // Main rows are inserted before details. OrderNos lists supplier groups in
                // first-appearance order, followed by the no-supplier order.
                await Uow.Orm.Insert<TradePurchaseMainEntity>(allOrders).ExecuteAffrowsAsync();
            }
            if (allDetails.Count > 0)
            {
                await Uow.Orm.Insert<TradePurchaseListEntity>(allDetails).ExecuteAffrowsAsync();
            }

            return new GenerateAutoPurchaseOrderResultDto
            {
                CreatedCount = orderNos.Count,
                OrderNos = orderNos
            };
        }

        /// <summary>
        /// 补货建议，按智能补货页面「补货算法说明」的公式：日均销量 = 近 SalesDaysRange 天销量 ÷ 30；
        /// 安全库存 = max(预警库存, ceil(日均销量 × 1.5 × 采购周期))；补货点 = ceil(日均销量 × 采购周期) + 安全库存；
        /// 建议采购量 = max(0, 补货点 − 当前库存 − 在途)，设有最大库存时不超过 最大库存 − 当前库存 − 在途（最小库存不参与）；
        /// 在途 = 已审核未入库采购单的采购数量；可售天数 = (当前库存 + 在途) ÷ 日均销量。
        /// 紧急：库存为零或可售天数 ≤ 采购周期；建议：当前库存 ≤ 安全库存或可售天数 ≤ 采购周期 × 2；其余充足。
        /// </summary>
        private IEnumerable<ReplenishmentSuggestionDto> GetReplenishmentSuggestions(string tenantId, bool onlyNeedOrder, int leadTimeDays)
        {
            // Worked example with lead time 3, 45 units sold (avg 1.5), warning stock 5, stock 4,
            // in transit 2 and max stock 10. Safety is max(5, ceil(6.75)) = 7 and the reorder
            // point is ceil(4.5) + 7 = 12. With 6 available, the suggestion is 6, capped to 10 − 6
            // = 4. Days of supply is 4.0 and stock 4 ≤ safety 7, so urgency is Warning.
            int lead = leadTimeDays > 0 ? leadTimeDays : DefaultLeadTimeDays;
            var since = DateTime.Now.Date.AddDays(-SalesDaysRange);

            // Only non-deleted goods in Normal state get a suggestion row. Goods with sales or
            // purchases but another state are ignored.
            var goods = Uow.Orm.Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId && g.IsDeleted == false && g.State == GoodsStatus.Normal)
                .ToList();

            var saleOrderNos = Uow.Orm.Select<TradeSaleMainEntity>()
                .Where(m => m.TenantId == tenantId && m.OrderTime >= since)
                .ToList(m => m.OrderNo);
            // The detail query is skipped when no orders match, which avoids an empty IN list.
            // Rows with a null GoodCode are summed under the empty string.
            var sold = saleOrderNos.Count == 0 ? new Dictionary<string, int>() : Uow.Orm.Select<TradeSaleListEntity>()
                .Where(d => d.TenantId == tenantId && saleOrderNos.Contains(d.OrderNo))
                .ToList(d => new { d.GoodCode, d.Quantity })
                .GroupBy(d => d.GoodCode ?? string.Empty)
                .ToDictionary(g => g.Key, g => g.Sum(d => d.Quantity));

            // Orders count as in transit only when approved and not yet linked to a buy-in order.
            // Orders created by BuildOneOrder start as Auditing, so they are not counted here
            // until approved.
            var openPurchaseNos = Uow.Orm.Select<TradePurchaseMainEntity>()
                .Where(m => m.TenantId == tenantId && m.AuditStatus == AuditStatus.Approved && (m.BuyinOrderNo == null || m.BuyinOrderNo == ""))
                .ToList(m => m.OrderNo);
            var inTransit = openPurchaseNos.Count == 0 ? new Dictionary<string, int>() : Uow.Orm.Select<TradePurchaseListEntity>()
                .Where(d => d.TenantId == tenantId && openPurchaseNos.Contains(d.OrderNo))
                .ToList(d => new { d.GoodCode, d.PurchaseQuantity })
                .GroupBy(d => d.GoodCode ?? string.Empty)
                .ToDictionary(g => g.Key, g => g.Sum(d => d.PurchaseQuantity));

            // 最近一次进货的批次给出供货商；批次不存供货商名称，按 SupplierId 取供货商资料的名称
            var lastSupplier = Uow.Orm.Select<GoodsBatchEntity>()
                .Where(b => b.TenantId == tenantId && b.IsDeleted == false && b.LastBuyinTime != null)
                .ToList(b => new { b.GoodCode, b.SupplierId, b.LastBuyinTime })
                .GroupBy(b => b.GoodCode ?? string.Empty)
                .ToDictionary(g => g.Key, g => g.OrderByDescending(b => b.LastBuyinTime).First());
            // Supplier ids are matched against SupplierEntity.Id converted to a string, and names
            // are looked up case-insensitively.
            var supplierIds = lastSupplier.Values.Select(b => b.SupplierId).Where(id => !string.IsNullOrEmpty(id)).Distinct().ToList();
            var supplierNames = supplierIds.Count == 0 ? new Dictionary<string, string>() : Uow.Orm.Select<SupplierEntity>()
                .Where(s => s.TenantId == tenantId && supplierIds.Contains(s.Id.ToString()))
                .ToList(s => new { Id = s.Id.ToString(), s.SupplierName })
                .ToDictionary(s => s.Id, s => s.SupplierName, StringComparer.OrdinalIgnoreCase);

            var result = new List<ReplenishmentSuggestionDto>();
            foreach (var g in goods)
            {
                var code = g.GoodCode ?? string.Empty;
                sold.TryGetValue(code, out var soldQty);
                inTransit.TryGetValue(code, out var transitQty);
                lastSupplier.TryGetValue(code, out var supplier);

                // The average is rounded to 2 decimals before use, so tiny sales can round to 0.
                // For example, 0.14 units per day becomes 0.00 and then counts as no sales.
                decimal avg = Math.Round((decimal)soldQty / SalesDaysRange, 2);
                // WarningStockQuantity acts as a floor for safety stock, and MinStockQuantity is
                // not used anywhere in the calculation.
                int safety = Math.Max(g.WarningStockQuantity, (int)Math.Ceiling(avg * 1.5m * lead));
                int reorderPoint = (int)Math.Ceiling(avg * lead) + safety;
                int available = g.StockQuantity + transitQty;
                int suggested = Math.Max(0, reorderPoint - available);
                // A max stock of 0 or below means no cap. Otherwise the cap is max stock minus
                // available, never below 0.
                if (g.MaxStockQuantity > 0) suggested = Math.Min(suggested, Math.Max(0, g.MaxStockQuantity - available));
                // With no sales, days of supply is reported as 0 and urgency depends only on stock
                // against safety.
                decimal daysOfSupply = avg > 0 ? Math.Round(available / avg, 1) : 0m;

                string urgency = "Normal";
                // Zero or negative stock is Critical even when in-transit quantity covers the
                // shortfall.
                if (g.StockQuantity <= 0 || (avg > 0 && daysOfSupply <= lead)) urgency = "Critical";
                else if (g.StockQuantity <= safety || (avg > 0 && daysOfSupply <= lead * 2)) urgency = "Warning";

                result.Add(new ReplenishmentSuggestionDto
                {
                    GoodCode = g.GoodCode,
                    GoodName = g.GoodName,
                    Spec = g.Spec,
                    Factory = g.Factory,
                    Unit = g.Unit,
                    CurrentStock = g.StockQuantity,
                    WarningStock = g.WarningStockQuantity,
                    MinStock = g.MinStockQuantity,
                    MaxStock = g.MaxStockQuantity,
                    SalesLast30Days = soldQty,
                    AvgDailySales = avg,
                    DaysOfSupply = daysOfSupply,
                    InTransitQty = transitQty,
                    SafetyStock = safety,
                    ReorderPoint = reorderPoint,
                    SuggestedOrderQty = suggested,
                    LastBuyinPrice = g.LastBuyinPrice,
                    EstimatedCost = suggested * g.LastBuyinPrice,
                    Urgency = urgency,
                    LastSupplierId = supplier?.SupplierId,
                    LastSupplierName = supplier?.SupplierId != null && supplierNames.TryGetValue(supplier.SupplierId, out var supplierName) ? supplierName : null,
                });
            }
            return onlyNeedOrder ? result.Where(d => d.SuggestedOrderQty > 0) : result;
        }

        /// <summary>
        /// 构建一个采购单主表 + 明细
        /// </summary>
        private (TradePurchaseMainEntity main, List<TradePurchaseListEntity> details) BuildOneOrder(
            GenerateAutoPurchaseOrderParam input,
            string supplierId,
            string supplierName,
            List<ReplenishmentSuggestionDto> items)
        {
            // The order number is "CG", the local time to milliseconds and a random value from
            // 1000 to 9998. The Random is seeded from a new Guid's hash, so orders built within
            // the same millisecond still usually differ.
            var orderNo = $"CG{DateTime.Now:yyyyMMddHHmmssfff}{new Random(Guid.NewGuid().GetHashCode()).Next(1000, 9999)}";

            var mainEntity = new TradePurchaseMainEntity
            {
                Id = Guid.NewGuid(),
                TenantId = input.TenantId,
                OrderNo = orderNo,
                OrderTime = DateTime.Now,
                OrderType = OrderType.Purchase,
                SupplierId = supplierId ?? string.Empty,
                PurchaserId = input.PurchaserId ?? string.Empty,
                AuditStatus = AuditStatus.Auditing,
                Remark = string.IsNullOrEmpty(supplierId)
                    ? "智能补货-自动生成（无历史供货商）"
                    : $"智能补货-自动生成（供货商：{supplierName}）",
                TotalAmt = items.Sum(i => i.SuggestedOrderQty * i.LastBuyinPrice)
            };

            var details = items.Select(item => new TradePurchaseListEntity
            {
                Id = Guid.NewGuid(),
                TenantId = input.TenantId,
                OrderNo = orderNo,
                GoodCode = item.GoodCode,
                TradingUnit = item.Unit ?? string.Empty,
                Price = item.LastBuyinPrice,
                PurchaseQuantity = item.SuggestedOrderQty,
                TotalAmt = item.SuggestedOrderQty * item.LastBuyinPrice,
                SupplierId = supplierId ?? string.Empty,
                IsChaiLing = false
            }).ToList();

            return (mainEntity, details);
        }
    }
}
