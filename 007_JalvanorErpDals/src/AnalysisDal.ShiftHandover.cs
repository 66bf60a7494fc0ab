/*
 * Lists shift-handover records for the current tenant, one page at a time, with the cashier's code
 * and name joined in. Optional filters narrow the query by start day, cashier keyword and till
 * code. The result pairs the count of all matching rows with one page of rows, which carry net
 * totals worked out from sales minus returns.
 */
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    public partial class AnalysisDal : BaseDal
    {
        /// <summary>
        /// Both dates are compared by calendar day only, so any time of day in them is ignored.
        /// </summary>
        public (int Count, List<object> Items) GetShiftHandoverList(string keyword, DateTime? startTime, DateTime? endTime, int pageIndex, int pageSize, string posCode = "")
        {
            long total = 0;
            var query = Orm.Select<AccountChangeshiftRecordEntity, UserAccountEntity>()
                .LeftJoin((s, u) => s.CashierId == u.Id)
                .Where((s, u) => s.TenantId == CurrentUser.TenantId);
            if (startTime.HasValue)
            {
                // The start bound is inclusive from midnight of the startTime day.
                query = query.Where((s, u) => s.BeginDate >= startTime.Value.Date);
            }
            if (endTime.HasValue)
            {
                // The end bound is exclusive at the next midnight, so the whole endTime day is
                // included. For example, an endTime of 10:30 on a day admits shifts beginning up
                // to 23:59:59 that day.
                query = query.Where((s, u) => s.BeginDate < endTime.Value.Date.AddDays(1));
            }
            if (!string.IsNullOrEmpty(keyword))
            {
                query = query.Where((s, u) => u.UserName.Contains(keyword) || u.UserCode.Contains(keyword));
            }
            if (!string.IsNullOrWhiteSpace(posCode))
            {
                // The special value "__none__" selects shifts with no till code (null or empty). A
                // blank posCode applies no till filter at all.
                if (posCode == "__none__")
                {
                    query = query.Where((s, u) => s.PosCode == null || s.PosCode == "");
                }
                else
                {
                    query = query.Where((s, u) => s.PosCode == posCode);
                }
            }

            // Rows are sorted newest first. The count covers every filtered row before paging.
            // Null amounts count as 0, so sales of 500 and returns of 80 give a TotalAmt of 420.
            var list = query.OrderByDescending((s, u) => s.BeginDate)
                .Count(out total)
                .Page(pageIndex, pageSize)
                .ToList((s, u) => new
                {
                    BeginDate = s.BeginDate,
                    EndDate = s.EndDate,
                    PosCode = (s.PosCode ?? string.Empty),
                    CashierCode = (u == null ? string.Empty : (u.UserCode ?? string.Empty)),
                    CashierName = (u == null ? string.Empty : (u.UserName ?? string.Empty)),
                    SaleCount = s.SaleCount,
                    ReturnInCount = s.ReturnInCount,
                    ShiftAmount = s.ShiftCashAmt ?? 0,
                    TotalAmt = ((s.TotalSaleAmt ?? 0) - (s.TotalRtnInAmt ?? 0)),
                    TotalCash = ((s.TotalCashSaleAmt ?? 0) - (s.TotalCashRtnInAmt ?? 0)),
                    TotalCard = ((s.TotalCardSaleAmt ?? 0) - (s.TotalCardRtnInAmt ?? 0)),
                    TotalSaleAmt = s.TotalSaleAmt ?? 0,
                    TotalRtnInAmt = s.TotalRtnInAmt ?? 0,
                    DifReason = (s.DifReason ?? string.Empty),
                    RecordDate = s.RecordDate,
                    ChangeShiftsType = (s.ChangeShiftsType ?? false)
                });

            // The long total is narrowed to int, and the anonymous rows are returned as plain
            // objects.
            return ((int)total, list.Cast<object>().ToList());
        }
    }
}
