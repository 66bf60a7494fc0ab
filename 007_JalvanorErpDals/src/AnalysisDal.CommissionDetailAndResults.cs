/*
 * Returns one page of sales-out order lines for the current tenant, with the total match count.
 * Each line is joined to its order header, its goods record and the user account of either the
 * order's cashier or its promoter. Callers can filter by that person, by a date range and by a
 * keyword. The nested classes are row, KPI and daily-summary shapes for analysis results; the
 * query here builds anonymous rows instead of using them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FreeSql;
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using System.Data;

namespace Jalvanor.Erp.Dals
{
    public partial class AnalysisDal : BaseDal
    {
        #region 销售明细记录

        /// <summary>
        /// 获取销售订单明细记录列表
        /// 基于 TradeSaleMainEntity 主表 + TradeSaleListEntity 明细表 + GoodsBaseinfoEntity 商品基本信息 + UserAccountEntity 收银员/导购员账户
        /// </summary>
        /// <param name="cashierId">收银员ID/导购员ID筛选</param>
        /// <param name="keyword">关键字(商品名称/商品编码/用户名)</param>
        /// <param name="startTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="pageIndex">分页查询的页号</param>
        /// <param name="pageSize">每页条数</param>
        /// <param name="byPromoter">是否按导购员筛选（true=只查导购员关联的订单，false=只查收银员关联的订单）</param>
        /// <returns></returns>
        public (int count, List<dynamic> items) GetSalesCommissionDetailList(string cashierId, string keyword, DateTime? startTime, DateTime? endTime, int pageIndex, int pageSize, bool byPromoter = false)
        {
            // Filled by Count(out total) before Page runs, so it counts every matching line across
            // all pages, not just the rows returned.
            long total;

            // byPromoter = false → CashierId == u.Id（按收银员查）
            // byPromoter = true  → PromoterId == u.Id（按导购员查）
            var query = Orm.Select<TradeSaleListEntity>()
                .From<TradeSaleMainEntity, GoodsBaseinfoEntity, UserAccountEntity>((s, m, gb, u) => s)
                .LeftJoin((d, m, gb, u) => d.OrderNo == m.OrderNo
                                           && d.TenantId == m.TenantId)
                .LeftJoin((d, m, gb, u) => d.GoodCode == gb.GoodCode
                                           && gb.TenantId == m.TenantId);

            // 按导购员/收银员 JOIN：关联 UserCode 或 Id 字段
            query = byPromoter
                ? query.LeftJoin((d, m, gb, u) => (m.PromoterId == u.UserCode || Guid.Parse(m.PromoterId) == u.Id)
                                                       && u.TenantId == m.TenantId)
                : query.LeftJoin((d, m, gb, u) => (m.CashierId == u.UserCode || Guid.Parse(m.CashierId) == u.Id)
                                                       && u.TenantId == m.TenantId);

            // 基础查询：当前租户的销售出库订单
            query = query.Where((d, m, gb, u) => m.TenantId == CurrentUser.TenantId
                                                 && m.OrderType == OrderType.SalesOut);

            // byPromoter = true 按导购员筛选，false（默认）按收银员筛选
            if (byPromoter)
            {
                // In promoter mode an empty id does not mean "all". It selects orders with no
                // promoter, so a null or "" argument returns only unassigned sales.
                if (!string.IsNullOrEmpty(cashierId))
                {
                    // Compares the stored PromoterId text to the argument as given, whereas the
                    // join above accepts either a user code or a user Id in that column.
                    query = query.Where((d, m, gb, u) => m.PromoterId == cashierId);
                }
                else
                {
                    // 查未指定导购员的订单
                    query = query.Where((d, m, gb, u) => m.PromoterId == null || m.PromoterId == "");
                }
            }
            else
            {
                // 只按收银员查
                if (!string.IsNullOrEmpty(cashierId))
                {
                    // In cashier mode an empty id leaves the cashier unfiltered, so every
                    // sales-out order of the tenant is included.
                    query = query.Where((d, m, gb, u) => m.CashierId == cashierId);
                }
            }

            // Truncates the start to midnight, so a start of 14:30 on some day still includes that
            // day's morning orders.
            if (startTime.HasValue) query = query.Where((d, m, gb, u) => m.OrderTime >= startTime.Value.Date);
            // Uses the next midnight as an exclusive upper bound, so the whole end day is included
            // whatever time-of-day endTime carries.
            if (endTime.HasValue) query = query.Where((d, m, gb, u) => m.OrderTime < endTime.Value.Date.AddDays(1));
            if (!string.IsNullOrEmpty(keyword))
            {
                // Any one of user name, goods name or goods code containing the keyword keeps the
                // line. Because u and gb come from left joins, they may be absent for a line.
                query = query.Where((d, m, gb, u) =>
                    u.UserName!.Contains(keyword)
                    || gb.GoodName!.Contains(keyword)
                    || d.GoodCode.Contains(keyword));
            }

            // Sorts newest first, takes the count, then applies FreeSql's one-based Page. String
            // fields are coalesced to empty and Quantity is cast to decimal, so callers get no
            // null text and a uniform numeric type.
            var records = query
                .OrderByDescending((d, m, gb, u) => m.OrderTime)
                .Count(out total)
                .Page(pageIndex, pageSize)
                .ToList((d, m, gb, u) => new
                {
                    OrderNo = m.OrderNo ?? string.Empty,
                    OrderTime = (DateTime?)m.OrderTime,
                    CashierName = u == null ? string.Empty : u.UserName ?? string.Empty,
                    GoodCode = d.GoodCode ?? string.Empty,
                    GoodName = gb == null ? string.Empty : gb.GoodName ?? string.Empty,
                    PackageSpec = gb == null ? string.Empty : gb.PackageSpec ?? string.Empty,
                    BatchNo = d.BatchNo ?? string.Empty,
                    IsReturned = m.IsReturned,
                    IsChaiLing = d.IsChaiLing,
                    Quantity = (decimal)d.Quantity,
                    Price = d.Price,
                    TotalAmt = d.TotalAmt,
                    CostPrice = d.CostPrice,
                    TotalCostAmt = d.TotalCostAmt,
                    GrossProfit = d.GrossProfit,
                    CommissionAmt = d.CommissionAmt,
                });
            // Narrows the long total to int and boxes the anonymous rows as objects to fit the
            // dynamic list in the return tuple.
            return ((int)total, records.Cast<object>().ToList());
        }

        /// <summary>
        /// 销售记录查询行
        /// 包含明细、销售订单、商品等字段
        /// </summary>
        public class SaleRecordRow
        {
            /// <summary>
            /// String members start as empty rather than null, so rows filled only in part still
            /// read as "".
            /// </summary>
            public string OrderNo { get; set; } = string.Empty;
            public DateTime OrderTime { get; set; }
            public string GoodCode { get; set; } = string.Empty;
            public string GoodName { get; set; } = string.Empty;
            public string Factory { get; set; } = string.Empty;
            public string PackageSpec { get; set; } = string.Empty;
            public string Aprvno { get; set; } = string.Empty;
            public string GoodsUnit { get; set; } = string.Empty;
            public string BatchNo { get; set; } = string.Empty;
            public string SupplierName { get; set; } = string.Empty;
            public string SupplierId { get; set; } = string.Empty;
            /// <summary>
            /// Plain int rather than the OrderType enum used in the query filter.
            /// </summary>
            public int OrderType { get; set; }
            public bool IsChaiLing { get; set; }
            public int GoodType { get; set; }
            public decimal Quantity { get; set; }
            public decimal Price { get; set; }
            public decimal TotalAmt { get; set; }
        }

        /// <summary>
        /// 经营分析-汇总指标
        /// </summary>
        public class SaleKpiResult
        {
            /// <summary>
            /// Totals for an analysis period; the values are assigned by code that fills this
            /// class.
            /// </summary>
            public int OrderCount { get; set; }
            public decimal SaleAmount { get; set; }
            public decimal ReturnAmount { get; set; }
            public decimal NetSaleAmount { get; set; }
            public decimal GrossProfit { get; set; }
            public decimal GrossProfitRate { get; set; }
            public decimal AvgOrderAmt { get; set; }
        }

        #region 按日统计

        /// <summary>
        /// 按日统计结果
        /// </summary>
        public class DailySaleResult
        {
            /// <summary>
            /// Kept apart from Data, so it can hold a count that differs from the number of items
            /// in Data.
            /// </summary>
            public int Total { get; set; }
            /// <summary>
            /// Data and Summary are created up front, so a new result never exposes null for
            /// either.
            /// </summary>
            public List<object> Data { get; set; } = new();
            public DailySaleSummary Summary { get; set; } = new();
        }

        /// <summary>
        /// 按日统计汇总
        /// </summary>
        public class DailySaleSummary
        {
            /// <summary>
            /// Plain holder for the daily totals; nothing shown here computes them.
            /// </summary>
            public int BusinessDays { get; set; }
            public int TotalOrderCount { get; set; }
            public decimal TotalSaleAmt { get; set; }
            public decimal TotalCostAmt { get; set; }
            public decimal TotalGrossProfit { get; set; }
        }
        #endregion 按日统计

        #endregion
    }
}
