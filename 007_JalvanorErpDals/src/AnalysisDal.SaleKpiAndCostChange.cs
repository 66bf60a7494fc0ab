/*
 * Computes tenant-scoped sales analytics: a KPI summary of sales-out orders net of sales returns
 * within an optional date range, and a paged list of batch cost-change records joined to goods
 * info. Both queries filter on the current user's tenant. The start date is truncated to midnight,
 * and the end date is inclusive because rows are compared against the following day's midnight.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.Linq;

namespace Jalvanor.Erp.Dals;

/// <summary>
/// 通用分析查询 Dal：跨表聚合/统计/趋势查询
/// </summary>
public partial class AnalysisDal : BaseDal
{
    /// <summary>
    /// 查询销售业绩指标：订单数/销售额/退货额/净销售额/毛利
    /// </summary>
    public SaleKpiResult GetSaleRecordKpi(DateTime? startTime, DateTime? endTime)
    {
        #region 查询销售单（按【单据日期】过滤）
        // Only sales-out orders count as sales here. The return query below has no order-type
        // filter.
        var salebase = Orm.Select<TradeSaleMainEntity>()
            .Where(x => x.TenantId == CurrentUser.TenantId && (int)x.OrderType == (int)OrderType.SalesOut);
        if (startTime.HasValue)
            salebase = salebase.Where(x => x.OrderTime >= startTime.Value.Date);
        if (endTime.HasValue)
            salebase = salebase.Where(x => x.OrderTime < endTime.Value.Date.AddDays(1));
        var orderCount = (int)salebase.Count();
        // The sums run only when rows exist, so an empty range yields 0 rather than summing an
        // empty set.
        var saleAmount = orderCount == 0 ? 0M : salebase.Sum(x => x.TotalAmt);
        var saleGrossProfit = orderCount == 0 ? 0M : salebase.Sum(x => x.GrossProfit);
        #endregion

        #region 查询销售退回单（按【单据日期】过滤）
        var rtnbase = Orm.Select<TradeRtninMainEntity>()
            .Where(x => x.TenantId == CurrentUser.TenantId);
        if (startTime.HasValue)
            rtnbase = rtnbase.Where(x => x.OrderTime >= startTime.Value.Date);
        if (endTime.HasValue)
            rtnbase = rtnbase.Where(x => x.OrderTime < endTime.Value.Date.AddDays(1));
        var rtnCount = (int)rtnbase.Count();
        var retAmount = rtnCount == 0 ? 0M : rtnbase.Sum(x => x.TotalAmt);
        var retGrossProfit = rtnCount == 0 ? 0M : rtnbase.Sum(x => x.GrossProfit);
        #endregion

        #region 兜底：有退货额但退货毛利为0时，按销售毛利率分摊退货毛利
        if (retAmount > 0 && retGrossProfit == 0 && saleAmount > 0)
        {
            // Return profit is apportioned at the sales margin. For example, sales of 1000 with
            // profit 200 and returns of 100 give 100*200/1000 = 20.
            retGrossProfit = Math.Round(retAmount * saleGrossProfit / saleAmount, 2);
        }
        #endregion

        #region 计算净销售额/净毛利/占比/均价
        var netAmount = saleAmount - retAmount;
        var netProfit = saleGrossProfit - retGrossProfit;
        // Net profit is capped at net sales, so when net sales are positive the rate never exceeds
        // 100%.
        if (netProfit > netAmount) netProfit = netAmount;

        // The rate is a percentage rounded to 2 places. The average order amount divides net sales
        // by the sales-order count only.
        var result = new SaleKpiResult
        {
            OrderCount = orderCount,
            SaleAmount = saleAmount,
            ReturnAmount = retAmount,
            NetSaleAmount = netAmount,
            GrossProfit = netProfit,
            GrossProfitRate = netAmount == 0 ? 0M : Math.Round(netProfit / netAmount * 100M, 2),
            AvgOrderAmt = orderCount == 0 ? 0M : Math.Round(netAmount / orderCount, 2)
        };
        #endregion

        return result;
    }

    /// <summary>
    /// 商品批次成本变更记录分页查询
    /// </summary>
    public (int Total, System.Collections.Generic.List<object> List) GetCostChangeList(
        string goodCode, DateTime? startTime, DateTime? endTime, int pageIndex, int pageSize)
    {
        long total = 0;
        // This is a left join on code and tenant, so gb can be null and the projection guards
        // every goods field.
        var query = Orm.Select<GoodsBatchCostChangeRecordEntity, GoodsBaseinfoEntity>()
            .LeftJoin((x, gb) => x.GoodCode == gb.GoodCode && x.TenantId == gb.TenantId)
            .Where((x, gb) => x.TenantId == CurrentUser.TenantId);
        if (!string.IsNullOrEmpty(goodCode))
        {
            // A single keyword matches the code, the goods name or DoCode.
            query = query.Where((x, gb) => x.GoodCode.Contains(goodCode) || gb.GoodName.Contains(goodCode) || gb.DoCode.Contains(goodCode));
        }
        if (startTime.HasValue)
            query = query.Where((x, gb) => x.CreationTime >= startTime.Value.Date);
        if (endTime.HasValue)
            query = query.Where((x, gb) => x.CreationTime < endTime.Value.Date.AddDays(1));

        // Count(out total) captures the filtered total before Page limits the rows.
        var list = query.OrderByDescending((x, gb) => x.CreationTime)
            .Count(out total)
            .Page(pageIndex, pageSize)
            .ToList((x, gb) => new
            {
                GoodCode = x.GoodCode ?? string.Empty,
                GoodName = gb == null ? string.Empty : (gb.GoodName ?? string.Empty),
                BatchNo = x.BatchNo ?? string.Empty,
                Factory = gb == null ? string.Empty : (gb.Factory ?? string.Empty),
                PackageSpec = gb == null ? string.Empty : (gb.PackageSpec ?? string.Empty),
                x.IsChaiLing,
                x.PreCost,
                x.AfterCost,
                ChangeAmount = x.AfterCost - x.PreCost,
                ChangeType = (int)x.OrderType,
                CreateTime = x.CreationTime
            });

        // The total is narrowed to int, and the anonymous rows are exposed as plain objects.
        return ((int)total, list.Cast<object>().ToList());
    }
}
