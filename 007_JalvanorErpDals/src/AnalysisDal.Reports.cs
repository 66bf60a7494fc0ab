/*
 * Builds the sales and purchasing analysis reports for the current tenant. Each public report
 * pulls joined detail lines through SaleLines, ReturnLines or BuyinLines, then filters, groups and
 * sorts them in memory with LINQ. It counts the full result as Total before cutting the requested
 * page. Goods details are then looked up only for the page rows through GoodsMap; the supplier
 * reports use SupplierMap for all lines. Page numbers start at 1, and anything below 1 is treated
 * as the first page. A goods or supplier that cannot be found yields blank text fields rather than
 * a dropped row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 经营分析 / 采购分析报表。各报表读取当前租户在日期范围内的单据明细（开始日 0 点起，结束日整天），
    /// 在内存中汇总后分页；行是匿名对象，页面按属性名读取。
    /// </summary>
    public partial class AnalysisDal : BaseDal
    {
        #region 销售类

        /// <summary>
        /// 畅销排行：按商品（整件/拆零分开）汇总销量，销量降序取前 topN（topN ≤ 0 不限），再分页。
        /// </summary>
        public (int Total, List<object> Items) GetBestSellingList(int topN, DateTime? startTime, DateTime? endTime, int pageIndex, int pageSize)
        {
            // Grouping by code together with the split-unit flag keeps whole-pack and split sales
            // of the same goods as separate rows. Their quantities are in different units, as the
            // unit column below shows.
            var rows = SaleLines(startTime, endTime)
                .GroupBy(l => (l.GoodCode, l.IsChaiLing))
                .Select(g => (g.Key.GoodCode, g.Key.IsChaiLing, SaleQty: g.Sum(x => x.Quantity), SaleAmt: g.Sum(x => x.TotalAmt), GrossProfit: g.Sum(x => x.GrossProfit)))
                .OrderByDescending(x => x.SaleQty).ThenByDescending(x => x.SaleAmt)
                .Take(topN > 0 ? topN : int.MaxValue)
                .ToList();
            // With pageIndex 3 and pageSize 20, the first 40 rows are skipped, and a pageIndex of
            // 0 or less gives the first page. Total counts rows after the topN cut, so a topN of
            // 50 caps it at 50.
            var page = rows.Skip(Math.Max(0, pageIndex - 1) * pageSize).Take(pageSize).ToList();
            // Goods details are fetched with one query covering only the codes on this page.
            var goods = GoodsMap(page.Select(x => x.GoodCode));
            return (rows.Count, page.Select(x =>
            {
                // A code with no goods row still appears, with blank name, spec, factory and unit.
                var g = goods.GetValueOrDefault(x.GoodCode) ?? new GoodsBaseinfoEntity();
                return (object)new
                {
                    x.GoodCode,
                    GoodName = g.GoodName ?? string.Empty,
                    PackageSpec = g.PackageSpec ?? string.Empty,
                    Factory = g.Factory ?? string.Empty,
                    GoodsUnit = (x.IsChaiLing ? g.ChaiLingUnit : g.Unit) ?? string.Empty,
                    x.SaleQty,
                    x.SaleAmt,
                    x.GrossProfit
                };
            }).ToList());
        }

        /// <summary>
        /// 日销售分析：按销售日汇总销售单（只列有销售的日子，日期降序）；Summary 为整个范围的合计。
        /// </summary>
        public DailySaleResult GetDailySaleList(DateTime? startTime, DateTime? endTime, int pageIndex, int pageSize)
        {
            // This report reads order headers, not lines, so each sales-out order counts once on
            // its day. The end bound is the start of the day after endTime, so the whole end date
            // is included. Grouping by date happens in memory after the headers are loaded.
            var days = Orm.Select<TradeSaleMainEntity>()
                .Where(x => x.TenantId == CurrentUser.TenantId && x.OrderType == OrderType.SalesOut)
                .WhereIf(startTime.HasValue, x => x.OrderTime >= startTime.Value.Date)
                .WhereIf(endTime.HasValue, x => x.OrderTime < endTime.Value.Date.AddDays(1))
                .ToList(x => new { x.OrderTime, x.TotalAmt, x.TotalCostAmt, x.GrossProfit })
                .GroupBy(x => x.OrderTime.Date)
                .Select(g => new
                {
                    Date = g.Key,
                    OrderCount = g.Count(),
                    SaleAmt = g.Sum(x => x.TotalAmt),
                    CostAmt = g.Sum(x => x.TotalCostAmt),
                    GrossProfit = g.Sum(x => x.GrossProfit)
                })
                .OrderByDescending(x => x.Date)
                .ToList();
            // Total and BusinessDays both equal the number of days with at least one order; days
            // without sales are absent, not zero rows. The average order amount and margin percent
            // are rounded to 2 places and are 0 when the divisor is 0. For example, sales of 300
            // over 4 orders give 75, and a profit of 45 on 300 gives 15.00.
            return new DailySaleResult
            {
                Total = days.Count,
                Data = days.Skip(Math.Max(0, pageIndex - 1) * pageSize).Take(pageSize).Select(x => (object)new
                {
                    // The date is sent as text, so the page receives it without a time part.
                    OrderDate = x.Date.ToString("yyyy-MM-dd"),
                    x.OrderCount,
                    x.SaleAmt,
                    x.CostAmt,
                    x.GrossProfit,
                    AvgOrderAmt = x.OrderCount == 0 ? 0M : Math.Round(x.SaleAmt / x.OrderCount, 2),
                    GrossProfitRate = x.SaleAmt == 0 ? 0M : Math.Round(x.GrossProfit / x.SaleAmt * 100M, 2)
                }).ToList(),
                Summary = new DailySaleSummary
                {
                    BusinessDays = days.Count,
                    TotalOrderCount = days.Sum(x => x.OrderCount),
                    TotalSaleAmt = days.Sum(x => x.SaleAmt),
                    TotalCostAmt = days.Sum(x => x.CostAmt),
                    TotalGrossProfit = days.Sum(x => x.GrossProfit)
                }
            };
        }

        /// <summary>
        /// 销售利润：按商品（整件/拆零分开）汇总销售减去销售退货后的净销量、净销售额、净成本、净毛利，
        /// 净毛利降序分页。chailingStatus：1 仅整件，2 仅拆零，其它不限；关键字匹配商品编码/名称/助记码。
        /// </summary>
        public (int Total, List<object> Items) GetSaleProfitList(string keyword, int chailingStatus, DateTime? startTime, DateTime? endTime, int pageIndex, int pageSize)
        {
            // Null means no keyword filter. An empty set means the keyword matched no goods, so
            // every line is filtered out.
            var codes = KeywordGoodCodes(keyword);
            // Sale lines carry +1 and return lines −1, so summing Sign times each value nets
            // returns against sales in one pass.
            var sales = SaleLines(startTime, endTime).Select(l => (Line: l, Sign: 1M));
            var returns = ReturnLines(startTime, endTime).Select(l => (Line: l, Sign: -1M));
            // Selling 10 for 100 and getting 2 back for 20 gives SaleQty 8, SaleAmt 80, ReturnQty
            // 2 and ReturnAmt 20. Returns meet sales by goods code and split-unit flag, not by
            // original order.
            var rows = sales.Concat(returns)
                .Where(x => chailingStatus != 1 || !x.Line.IsChaiLing)
                .Where(x => chailingStatus != 2 || x.Line.IsChaiLing)
                .Where(x => codes == null || codes.Contains(x.Line.GoodCode))
                .GroupBy(x => (x.Line.GoodCode, x.Line.IsChaiLing))
                .Select(g => new
                {
                    g.Key.GoodCode,
                    g.Key.IsChaiLing,
                    SaleQty = g.Sum(x => x.Sign * x.Line.Quantity),
                    SaleAmt = g.Sum(x => x.Sign * x.Line.TotalAmt),
                    ReturnQty = g.Where(x => x.Sign < 0).Sum(x => x.Line.Quantity),
                    ReturnAmt = g.Where(x => x.Sign < 0).Sum(x => x.Line.TotalAmt),
                    CostAmt = g.Sum(x => x.Sign * x.Line.TotalCostAmt),
                    GrossProfit = g.Sum(x => x.Sign * x.Line.GrossProfit)
                })
                .OrderByDescending(x => x.GrossProfit)
                .ToList();
            // Rows are sorted by net gross profit, highest first, so net losses sit at the end.
            // Each row's margin is net profit over net sales, and it is 0 when net sales are 0.
            var page = rows.Skip(Math.Max(0, pageIndex - 1) * pageSize).Take(pageSize).ToList();
            var goods = GoodsMap(page.Select(x => x.GoodCode));
            return (rows.Count, page.Select(x =>
            {
                var g = goods.GetValueOrDefault(x.GoodCode) ?? new GoodsBaseinfoEntity();
                return (object)new
                {
                    // The goods type goes out as its integer value; a goods missing from the map
                    // gives the enum's default value.
                    GoodType = (int)g.GoodType,
                    x.GoodCode,
                    GoodName = g.GoodName ?? string.Empty,
                    PackageSpec = g.PackageSpec ?? string.Empty,
                    Factory = g.Factory ?? string.Empty,
                    GoodsUnit = (x.IsChaiLing ? g.ChaiLingUnit : g.Unit) ?? string.Empty,
                    x.SaleQty,
                    x.SaleAmt,
                    x.ReturnQty,
                    x.ReturnAmt,
                    x.CostAmt,
                    x.GrossProfit,
                    GrossProfitRate = x.SaleAmt == 0 ? 0M : Math.Round(x.GrossProfit / x.SaleAmt * 100M, 2)
                };
            }).ToList());
        }

        /// <summary>
        /// 销售提成汇总：按收银员（byPromoter 时按导购员）汇总。CashierId 为单据上存的收银员/导购员编号
        /// （导购员为空的单据归入空编号），即 GetSalesCommissionDetailList 的筛选值；毛利与提成取销售明细，
        /// 退货额取同一人的销售退货明细。关键字匹配人员名称、商品名称或商品编码。净销售额降序分页。
        /// </summary>
        public (int Total, List<object> Items) GetSalesCommissionList(string keyword, DateTime? startTime, DateTime? endTime, int pageIndex, int pageSize, bool byPromoter = false)
        {
            // All tenant users are loaded once so that person names resolve in memory.
            var users = Orm.Select<UserAccountEntity>().Where(u => u.TenantId == CurrentUser.TenantId)
                .ToList(u => new { u.Id, u.UserCode, u.UserName });
            // A key matches a user either by user code or by Id text, so both stored forms
            // resolve; an unknown key gives an empty name.
            string NameOf(string key) => users.FirstOrDefault(u => (!string.IsNullOrEmpty(key) && u.UserCode == key) || u.Id.ToString() == key)?.UserName ?? string.Empty;
            var sales = SaleLines(startTime, endTime);
            var returns = ReturnLines(startTime, endTime);
            // Goods are looked up for every code in sales and returns, not one page, because the
            // keyword test below needs goods names for all lines.
            var goods = GoodsMap(sales.Concat(returns).Select(l => l.GoodCode));
            // A line passes when the keyword occurs in the person's name, the goods name or the
            // goods code; with no keyword every line passes.
            bool Matches(AnalysisLine l, string key) => string.IsNullOrEmpty(keyword)
                || NameOf(key).Contains(keyword)
                || (goods.GetValueOrDefault(l.GoodCode)?.GoodName ?? string.Empty).Contains(keyword)
                || l.GoodCode.Contains(keyword);
            // A null person field becomes an empty key, so orders without a person group together
            // and are shown as "未指定".
            string KeyOf(AnalysisLine l) => (byPromoter ? l.PromoterId : l.CashierId) ?? string.Empty;

            // Return totals per person are built first so each sales group can subtract its own. A
            // person with returns but no sales in the range gets no row.
            var returnAmt = returns.Where(l => Matches(l, KeyOf(l))).GroupBy(KeyOf).ToDictionary(g => g.Key, g => g.Sum(l => l.TotalAmt));
            // Sales of 500 with returns of 80 give a NetSaleAmt of 420, and ReturnAmt falls back
            // to 0 for a person with no returns. Quantity, gross profit and commission come from
            // sale lines only.
            var rows = sales.Where(l => Matches(l, KeyOf(l)))
                .GroupBy(KeyOf)
                .Select(g => new
                {
                    CashierId = g.Key,
                    CashierName = string.IsNullOrEmpty(g.Key) ? "未指定" : NameOf(g.Key),
                    SaleQty = g.Sum(l => l.Quantity),
                    SaleAmt = g.Sum(l => l.TotalAmt),
                    ReturnAmt = returnAmt.GetValueOrDefault(g.Key),
                    NetSaleAmt = g.Sum(l => l.TotalAmt) - returnAmt.GetValueOrDefault(g.Key),
                    GrossProfit = g.Sum(l => l.GrossProfit),
                    CommissionAmt = g.Sum(l => l.CommissionAmt)
                })
                .OrderByDescending(x => x.NetSaleAmt)
                .ToList();
            // The rows are already the output shape, so the page is cast straight to object
            // without a goods lookup.
            return (rows.Count, rows.Skip(Math.Max(0, pageIndex - 1) * pageSize).Take(pageSize).Cast<object>().ToList());
        }

        #endregion

        #region 采购类

        /// <summary>
        /// 商品进销汇总：范围内有采购入库（已审核）或销售的商品，关键字匹配编码/名称/助记码/条码；
        /// 附当前库存、最新进价与售价。销售额降序分页。
        /// </summary>
        public (int Total, List<object> Items) GetGoodsPurchaseSaleList(string keyword, DateTime? startTime, DateTime? endTime, int pageIndex, int pageSize)
        {
            // Buy and sale lines are loaded once and filtered by the keyword codes before any
            // totals are taken.
            var codes = KeywordGoodCodes(keyword);
            var buys = BuyinLines(startTime, endTime).Where(l => codes == null || codes.Contains(l.GoodCode)).ToList();
            var sales = SaleLines(startTime, endTime).Where(l => codes == null || codes.Contains(l.GoodCode)).ToList();
            // The rows are the union of codes seen on either side, so goods bought but never sold
            // show sale figures of 0, and the reverse. Each total rescans the line lists for its
            // code.
            var rows = buys.Select(l => l.GoodCode).Concat(sales.Select(l => l.GoodCode)).Distinct()
                .Select(code => new
                {
                    GoodCode = code,
                    BuyQty = buys.Where(l => l.GoodCode == code).Sum(l => l.Quantity),
                    BuyAmt = buys.Where(l => l.GoodCode == code).Sum(l => l.TotalAmt),
                    SaleQty = sales.Where(l => l.GoodCode == code).Sum(l => l.Quantity),
                    SaleAmt = sales.Where(l => l.GoodCode == code).Sum(l => l.TotalAmt)
                })
                .OrderByDescending(x => x.SaleAmt).ThenByDescending(x => x.BuyAmt)
                .ToList();
            var page = rows.Skip(Math.Max(0, pageIndex - 1) * pageSize).Take(pageSize).ToList();
            var goods = GoodsMap(page.Select(x => x.GoodCode));
            // Stock quantities, the last purchase price and the sale price are the goods' current
            // values, not figures within the date range.
            return (rows.Count, page.Select(x =>
            {
                var g = goods.GetValueOrDefault(x.GoodCode) ?? new GoodsBaseinfoEntity();
                return (object)new
                {
                    GoodType = (int)g.GoodType,
                    x.GoodCode,
                    GoodName = g.GoodName ?? string.Empty,
                    PackageSpec = g.PackageSpec ?? string.Empty,
                    Factory = g.Factory ?? string.Empty,
                    GoodsUnit = g.Unit ?? string.Empty,
                    x.BuyQty,
                    x.BuyAmt,
                    x.SaleQty,
                    x.SaleAmt,
                    StockQuantity = (decimal)g.StockQuantity,
                    ChaiLingStockQuantity = (decimal)g.ChaiLingStockQuantity,
                    g.LastBuyinPrice,
                    g.SalePrice
                };
            }).ToList());
        }

        /// <summary>
        /// 采购分析：已审核采购入库按商品 + 供应商汇总，供应商名称与关键字（编码/名称/助记码）模糊筛选，
        /// 采购金额降序分页。
        /// </summary>
        public (int Total, List<object> Items) GetPurchaseAnalysisList(string supplierName, string keyword, DateTime? startTime, DateTime? endTime, int pageIndex, int pageSize)
        {
            // The keyword codes and the whole supplier map are loaded before the purchase lines
            // are read.
            var codes = KeywordGoodCodes(keyword);
            var suppliers = SupplierMap();
            // Each line takes its supplier name through the order's supplier Id, and an unknown or
            // missing supplier gives an empty name. Because grouping uses the name, two suppliers
            // with the same name merge into one row, and the name filter is a substring match.
            var rows = BuyinLines(startTime, endTime)
                .Where(l => codes == null || codes.Contains(l.GoodCode))
                .Select(l => (Line: l, Supplier: suppliers.GetValueOrDefault(l.SupplierId ?? string.Empty)?.SupplierName ?? string.Empty))
                .Where(x => string.IsNullOrWhiteSpace(supplierName) || x.Supplier.Contains(supplierName))
                .GroupBy(x => (x.Line.GoodCode, x.Supplier))
                .Select(g => new
                {
                    g.Key.GoodCode,
                    SupplierName = g.Key.Supplier,
                    BuyQty = g.Sum(x => x.Line.Quantity),
                    BuyAmt = g.Sum(x => x.Line.TotalAmt),
                    LastBuyTime = (DateTime?)g.Max(x => x.Line.OrderTime)
                })
                .OrderByDescending(x => x.BuyAmt)
                .ToList();
            var page = rows.Skip(Math.Max(0, pageIndex - 1) * pageSize).Take(pageSize).ToList();
            var goods = GoodsMap(page.Select(x => x.GoodCode));
            return (rows.Count, page.Select(x =>
            {
                var g = goods.GetValueOrDefault(x.GoodCode) ?? new GoodsBaseinfoEntity();
                return (object)new
                {
                    x.GoodCode,
                    GoodName = g.GoodName ?? string.Empty,
                    PackageSpec = g.PackageSpec ?? string.Empty,
                    GoodsUnit = g.Unit ?? string.Empty,
                    x.SupplierName,
                    x.BuyQty,
                    x.BuyAmt,
                    x.LastBuyTime
                };
            }).ToList());
        }

        /// <summary>
        /// 供货商进销记录：已审核采购入库按供应商汇总（品种数、数量、金额、最近入库时间），
        /// supplierId 非空时只看该供应商；采购金额降序分页。
        /// </summary>
        public (int Total, List<object> Items) GetSupplierPurchaseSaleList(string supplierId, DateTime? startTime, DateTime? endTime, int pageIndex, int pageSize)
        {
            var suppliers = SupplierMap();
            // The supplierId filter compares the stored Id text exactly. Lines without a supplier
            // Id group under an empty key.
            var rows = BuyinLines(startTime, endTime)
                .Where(l => string.IsNullOrEmpty(supplierId) || l.SupplierId == supplierId)
                .GroupBy(l => l.SupplierId ?? string.Empty)
                .Select(g =>
                {
                    // An Id missing from the map still produces a row, with empty code, name and
                    // contacts. GoodCount counts distinct goods codes, so several lines of one
                    // goods count once.
                    var s = suppliers.GetValueOrDefault(g.Key) ?? new SupplierEntity();
                    return new
                    {
                        SupplierId = g.Key,
                        SupplierCode = s.SupplierCode ?? string.Empty,
                        SupplierName = s.SupplierName ?? string.Empty,
                        ContactPerson = s.ContactPerson ?? string.Empty,
                        ContactPhone = s.ContactPersonPhone ?? string.Empty,
                        GoodCount = g.Select(l => l.GoodCode).Distinct().Count(),
                        BuyQty = g.Sum(l => l.Quantity),
                        BuyAmt = g.Sum(l => l.TotalAmt),
                        LastBuyTime = (DateTime?)g.Max(l => l.OrderTime)
                    };
                })
                .OrderByDescending(x => x.BuyAmt)
                .ToList();
            return (rows.Count, rows.Skip(Math.Max(0, pageIndex - 1) * pageSize).Take(pageSize).Cast<object>().ToList());
        }

        #endregion

        #region 明细读取

        /// <summary>
        /// A document line with the fields of its order that the reports group by.
        /// </summary>
        private class AnalysisLine
        {
            public string OrderNo { get; set; } = string.Empty;
            public DateTime OrderTime { get; set; }
            public string GoodCode { get; set; } = string.Empty;
            /// <summary>
            /// True for split-unit lines; the reports that group by it keep these apart from
            /// whole-pack lines of the same goods.
            /// </summary>
            public bool IsChaiLing { get; set; }
            public decimal Quantity { get; set; }
            public decimal TotalAmt { get; set; }
            /// <summary>
            /// BuyinLines does not set cost, profit or commission, so purchase lines keep 0 in
            /// these fields.
            /// </summary>
            public decimal TotalCostAmt { get; set; }
            public decimal GrossProfit { get; set; }
            public decimal CommissionAmt { get; set; }
            /// <summary>
            /// SaleLines and ReturnLines set this and PromoterId from the order header; BuyinLines
            /// does not set them.
            /// </summary>
            public string CashierId { get; set; } = string.Empty;
            public string PromoterId { get; set; } = string.Empty;
            /// <summary>
            /// Set only by BuyinLines, from the order header.
            /// </summary>
            public string SupplierId { get; set; } = string.Empty;
        }

        /// <summary>
        /// Sale lines (sales-out orders) of the tenant in the date range.
        /// </summary>
        private List<AnalysisLine> SaleLines(DateTime? startTime, DateTime? endTime)
            => Orm.Select<TradeSaleListEntity, TradeSaleMainEntity>()
                .InnerJoin((d, m) => d.OrderNo == m.OrderNo && d.TenantId == m.TenantId)
                .Where((d, m) => m.TenantId == CurrentUser.TenantId && m.OrderType == OrderType.SalesOut)
                .WhereIf(startTime.HasValue, (d, m) => m.OrderTime >= startTime.Value.Date)
                .WhereIf(endTime.HasValue, (d, m) => m.OrderTime < endTime.Value.Date.AddDays(1))
                .ToList((d, m) => new AnalysisLine
                {
                    OrderNo = d.OrderNo, OrderTime = m.OrderTime, GoodCode = d.GoodCode, IsChaiLing = d.IsChaiLing, Quantity = d.Quantity,
                    TotalAmt = d.TotalAmt, TotalCostAmt = d.TotalCostAmt, GrossProfit = d.GrossProfit, CommissionAmt = d.CommissionAmt,
                    CashierId = m.CashierId, PromoterId = m.PromoterId
                });

        /// <summary>
        /// Sale-return lines of the tenant in the date range (by return date).
        /// </summary>
        private List<AnalysisLine> ReturnLines(DateTime? startTime, DateTime? endTime)
            => Orm.Select<TradeRtninListEntity, TradeRtninMainEntity>()
                .InnerJoin((d, m) => d.OrderNo == m.OrderNo && d.TenantId == m.TenantId)
                .Where((d, m) => m.TenantId == CurrentUser.TenantId)
                .WhereIf(startTime.HasValue, (d, m) => m.OrderTime >= startTime.Value.Date)
                .WhereIf(endTime.HasValue, (d, m) => m.OrderTime < endTime.Value.Date.AddDays(1))
                .ToList((d, m) => new AnalysisLine
                {
                    OrderNo = d.OrderNo, OrderTime = m.OrderTime, GoodCode = d.GoodCode, IsChaiLing = d.IsChaiLing, Quantity = d.Quantity,
                    TotalAmt = d.TotalAmt, TotalCostAmt = d.TotalCostAmt, GrossProfit = d.GrossProfit, CommissionAmt = d.CommissionAmt,
                    CashierId = m.CashierId, PromoterId = m.PromoterId
                });

        /// <summary>
        /// Lines of approved purchase-in orders of the tenant in the date range; the supplier is the order's.
        /// </summary>
        private List<AnalysisLine> BuyinLines(DateTime? startTime, DateTime? endTime)
            => Orm.Select<TradeBuyinListEntity, TradeBuyinMainEntity>()
                .InnerJoin((d, m) => d.OrderNo == m.OrderNo && d.TenantId == m.TenantId)
                .Where((d, m) => m.TenantId == CurrentUser.TenantId && m.AuditStatus == AuditStatus.Approved)
                .WhereIf(startTime.HasValue, (d, m) => m.OrderTime >= startTime.Value.Date)
                .WhereIf(endTime.HasValue, (d, m) => m.OrderTime < endTime.Value.Date.AddDays(1))
                .ToList((d, m) => new AnalysisLine
                {
                    OrderNo = d.OrderNo, OrderTime = m.OrderTime, GoodCode = d.GoodCode, IsChaiLing = d.IsChaiLing, Quantity = d.Quantity,
                    TotalAmt = d.TotalAmt, SupplierId = m.SupplierId
                });

        /// <summary>
        /// Goods codes matching the keyword on code, name, mnemonic or barcode; null when no keyword.
        /// </summary>
        private HashSet<string> KeywordGoodCodes(string keyword)
        {
            // A blank keyword returns null; any non-blank keyword runs a substring match on the
            // four fields.
            if (string.IsNullOrWhiteSpace(keyword)) return null;
            return Orm.Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == CurrentUser.TenantId)
                .Where(g => g.GoodCode.Contains(keyword) || g.GoodName.Contains(keyword) || g.DoCode.Contains(keyword) || g.GoodBarCode.Contains(keyword))
                .ToList(g => g.GoodCode)
                .ToHashSet();
        }

        /// <summary>
        /// Maps each goods code to the tenant's goods row; when a code occurs on several rows, the
        /// first row returned is kept.
        /// </summary>
        private Dictionary<string, GoodsBaseinfoEntity> GoodsMap(IEnumerable<string> goodCodes)
        {
            // Removing duplicates first turns repeated codes from many lines into one short IN
            // list; an empty list skips the query entirely.
            var codes = goodCodes.Distinct().ToList();
            if (codes.Count == 0) return new Dictionary<string, GoodsBaseinfoEntity>();
            return Orm.Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == CurrentUser.TenantId && codes.Contains(g.GoodCode))
                .ToList()
                .GroupBy(g => g.GoodCode)
                .ToDictionary(g => g.Key, g => g.First());
        }

        /// <summary>
        /// The tenant's suppliers by Id as orders store it (Guid text).
        /// </summary>
        private Dictionary<string, SupplierEntity> SupplierMap()
            => Orm.Select<SupplierEntity>()
                .Where(s => s.TenantId == CurrentUser.TenantId)
                .ToList()
                .ToDictionary(s => s.Id.ToString(), s => s);

        #endregion
    }
}
