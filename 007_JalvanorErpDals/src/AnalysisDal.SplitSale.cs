/*
 * Returns one page of sale detail lines flagged as split-unit sales (IsChaiLing) for the current
 * tenant, with the total count of matching lines. Each line is joined to its order header, goods
 * record and cashier account, then optionally filtered by keyword and dates. Results come back as
 * anonymous rows in which missing text becomes empty strings.
 */
using System;
using System.Linq;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Common.Interfaces;

namespace Jalvanor.Erp.Dals
{
    public partial class AnalysisDal : BaseDal
    {
        /// <summary>
        /// 获取拆零销售明细
        /// </summary>
        public (int Total, System.Collections.Generic.List<object> Items) GetSplitSaleList(string keyword, DateTime? startTime, DateTime? endTime, int pageIndex, int pageSize)
        {
            long total = 0;
            var query = Orm.Select<TradeSaleListEntity>()
                .From<TradeSaleMainEntity, GoodsBaseinfoEntity, UserAccountEntity>((s, m, gb, u) => s)
                .LeftJoin((d, m, gb, u) => d.OrderNo == m.OrderNo && d.TenantId == m.TenantId)
                .LeftJoin((d, m, gb, u) => d.GoodCode == gb.GoodCode && gb.TenantId == m.TenantId)
                .LeftJoin((d, m, gb, u) => (m.CashierId == u.UserCode || Guid.Parse(m.CashierId) == u.Id) && u.TenantId == m.TenantId)
                .Where((d, m, gb, u) => m.TenantId == CurrentUser.TenantId && d.IsChaiLing);

            if (!string.IsNullOrEmpty(keyword))
            {
                // The keyword matches by substring against the goods code, goods name or DoCode.
                query = query.Where((d, m, gb, u) => d.GoodCode.Contains(keyword) || gb.GoodName.Contains(keyword) || gb.DoCode.Contains(keyword));
            }
            if (startTime.HasValue)
            {
                // The start bound is the start of that day, so any time part of startTime is
                // dropped.
                query = query.Where((d, m, gb, u) => m.OrderTime >= startTime.Value.Date);
            }
            if (endTime.HasValue)
            {
                // The end day is included in full: an end of the 3rd at 15:00 gives a bound before
                // midnight at the start of the 4th.
                query = query.Where((d, m, gb, u) => m.OrderTime < endTime.Value.Date.AddDays(1));
            }

            // Count(out total) counts all matching lines before Page is applied, so total is not
            // limited to the page size.
            var items = query.OrderByDescending((d, m, gb, u) => m.OrderTime)
                .Count(out total)
                .Page(pageIndex, pageSize)
                .ToList((d, m, gb, u) => new
                {
                    OrderNo = m.OrderNo ?? string.Empty,
                    OrderTime = (DateTime?)m.OrderTime,
                    GoodCode = d.GoodCode ?? string.Empty,
                    GoodName = gb != null ? gb.GoodName ?? string.Empty : string.Empty,
                    PackageSpec = gb != null ? gb.PackageSpec ?? string.Empty : string.Empty,
                    Factory = gb != null ? gb.Factory ?? string.Empty : string.Empty,
                    BatchNo = d.BatchNo ?? string.Empty,
                    Quantity = (decimal)d.Quantity,
                    d.Price,
                    d.TotalAmt,
                    GoodsUnit = gb != null ? gb.ChaiLingUnit ?? string.Empty : string.Empty,
                    CashierName = u != null ? u.UserName ?? string.Empty : string.Empty
                });
            // The long count is narrowed to int, and rows are typed as object so the anonymous
            // type can be returned.
            return ((int)total, items.Cast<object>().ToList());
        }
    }
}
