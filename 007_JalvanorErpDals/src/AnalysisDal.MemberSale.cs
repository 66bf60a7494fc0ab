/*
 * Returns one page of sales-out orders for the current tenant that carry a member number, with
 * member and cashier details, plus the total number of matches. The query joins members and user
 * accounts, is narrowed by an optional date range and keyword, then is ordered, counted and paged
 * before each row is projected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using System.Linq.Expressions;

using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals
{
    public partial class AnalysisDal:BaseDal
    {
        /// <summary>
        /// Returns the total match count and the page rows.
        /// </summary>
        public (int, List<object>) GetMemberSaleList(string keyword, DateTime? startTime, DateTime? endTime, int pageIndex, int pageSize)
        {
            long count = 0;
            var query = Orm.Select<TradeSaleMainEntity>()
                .From<MemberEntity, UserAccountEntity>((s, m, u) => s.LeftJoin(m1 => m1.MemberNo == m.MemberCode && m.TenantId == CurrentUser.TenantId)
                    .LeftJoin(a=>(a.CashierId == u.UserCode||Guid.Parse(a.CashierId)==u.Id) && u.TenantId==a.TenantId))
                .Where((s, m, u) => s.TenantId == CurrentUser.TenantId && (int)s.OrderType == (int)OrderType.SalesOut && s.MemberNo != null && s.MemberNo != "");

            if (startTime.HasValue)
            {
                // The start bound is inclusive from midnight of the given day.
                query = query.Where((s, m, u) => s.OrderTime >= startTime.Value.Date);
            }
            if (endTime.HasValue)
            {
                // Comparing with midnight after the end date keeps the whole end day, whatever
                // time endTime carries.
                query = query.Where((s, m, u) => s.OrderTime < endTime.Value.Date.AddDays(1));
            }
            if (!string.IsNullOrEmpty(keyword))
            {
                query = query.Where((s, m, u) => (m.CardNo.Contains(keyword) || m.MemberName.Contains(keyword) || m.MemberCode.Contains(keyword)));
            }
            // Count runs before Page, so count covers every page, not just the returned one.
            var pagedQuery = query.OrderByDescending((s, m, u) => s.OrderTime)
                .Count(out count)
                .Page(pageIndex, pageSize);
            var list = pagedQuery.ToList((s, m, u) => new
            {
                OrderNo = s.OrderNo ?? string.Empty,
                OrderTime = s.OrderTime,
                MemberNo = s.MemberNo ?? string.Empty,
                CustomerName = (m == null ? string.Empty : (m.MemberName ?? string.Empty)),
                CardNo = (m == null ? string.Empty : (m.CardNo ?? string.Empty)),
                CashierName = (u == null ? string.Empty : (u.UserName ?? string.Empty)),
                TotalAmt = s.TotalAmt,
                MemberCardPayAmt = s.MemberCardPayAmt,
                GrossProfit = s.GrossProfit
            });

            // Rows are boxed so the caller gets a List<object>.
            var result = list.Cast<object>().ToList();
            return ((int)count, result);
        }
    }
}
