// MobileDashboardDal 手机端工作台辅助方法。
//  - AppendBodycheckTodos : 体检已过期 / 30 天内到期的待办(GspBodycheckEntity.CheckDate + 1 年)
//  - ParseCalibrationDays : 解析 "1年/6月/30天/2周" 样式的校准周期, 折合为天数
//  - CalcChangePct        : 完成 / 失败 对比口径
//  - ResolveRange         : today / 7d / 30d 日期窗口解析(含上一同期起止)
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos.Mobile;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals
{
    public partial class MobileDashboardDal
    {
        /// <summary>追加从业体检待办 (已过期 / 30 天内到期), 取每人最近一次体检。</summary>
        private void AppendBodycheckTodos(List<MobileTodoItemDto> todos, string tenantId, DateTime now)
        {
            var today = now.Date;
            // The horizon is inclusive: a check that expires exactly 30 days from today still
            // counts as due soon, because the comparison below uses <=.
            var horizon = today.AddDays(30);
            // 主表 GspBodycheckEntity 自带人员快照 (UserID/UserName) + CheckDate, 直接查
            var rows = Orm.Select<GspBodycheckEntity>()
                .Where(r => r.TenantId == tenantId)
                .Where(r => r.IsDeleted == false)
                .Where(r => r.CheckDate != null)
                .ToList(r => new { r.UserID, r.UserName, r.CheckDate });
            if (rows.Count == 0)
            {
                return;
            }
            // 每个人取最近一次
            var latest = rows
                .GroupBy(r => string.IsNullOrEmpty(r.UserID) ? (r.UserName ?? string.Empty) : r.UserID)
                .Select(g => g.OrderByDescending(x => x.CheckDate).First())
                .ToList();
            int expiredCount = 0, dueSoonCount = 0;
            foreach (var b in latest)
            {
                // The query already excludes null dates. This guard only keeps .Value from
                // throwing.
                if (!b.CheckDate.HasValue)
                {
                    continue;
                }
                // A check is valid for one calendar year. For example, a check done 340 days
                // before today expires in about 25 days, which falls inside the horizon.
                var expire = b.CheckDate.Value.Date.AddYears(1);
                // Expiry on today itself is not overdue. It lands in the due-soon branch instead.
                if (expire < today)
                {
                    expiredCount++;
                }
                else if (expire <= horizon)
                {
                    dueSoonCount++;
                }
            }
            // The result is at most two aggregate items, one per severity, each carrying a head
            // count rather than one item per person.
            if (expiredCount > 0)
            {
                todos.Add(new MobileTodoItemDto
                {
                    TodoType = "BodycheckOverdue",
                    Title = string.Format("体检已过期: {0} 人", expiredCount),
                    Detail = "从业人员年度体检已逾期, 请尽快安排",
                    Severity = "Danger",
                    CreatedAt = now,
                    Route = "quality/bodycheck"
                });
            }
            if (dueSoonCount > 0)
            {
                todos.Add(new MobileTodoItemDto
                {
                    TodoType = "BodycheckDueSoon",
                    Title = string.Format("体检即将到期: {0} 人", dueSoonCount),
                    Detail = "30 天内需做年度体检",
                    Severity = "Warning",
                    CreatedAt = now,
                    Route = "quality/bodycheck"
                });
            }
        }

        /// <summary>解析 “1年/6月/30天/2周” 等样式的校准周期, 折合为天数; 解析失败默认 30 天。</summary>
        private static int ParseCalibrationDays(string period)
        {
            if (string.IsNullOrWhiteSpace(period))
            {
                return 30;
            }
            // Only the first run of digits is read. For example, "1.5年" stops at '.' and yields 1,
            // so it returns 365.
            int num = 0;
            foreach (var ch in period)
            {
                if (char.IsDigit(ch))
                {
                    num = num * 10 + (int)char.GetNumericValue(ch);
                }
                else if (num > 0)
                {
                    break; // 取第一段连续数字
                }
            }
            if (num <= 0)
            {
                // A period with no digits, such as "半年", counts as one unit, so "半年" returns 182.
                num = 1;
            }
            // This test must come before the plain "年" test, because "半年" also contains "年". With
            // num 1, this gives 365/2 = 182 by integer division.
            if (period.Contains("半年"))
            {
                return num * 365 / 2;
            }
            // English units are compared lower-cased, so "2 Years" gives 730.
            if (period.Contains("年") || period.ToLowerInvariant().Contains("year"))
            {
                return num * 365;
            }
            if (period.Contains("季"))
            {
                return num * 90;
            }
            if (period.Contains("月") || period.ToLowerInvariant().Contains("month"))
            {
                return num * 30;
            }
            if (period.Contains("周") || period.ToLowerInvariant().Contains("week"))
            {
                return num * 7;
            }
            if (period.Contains("天") || period.Contains("日") || period.ToLowerInvariant().Contains("day"))
            {
                return num;
            }
            // Text that names no recognised unit is treated as months, so "3" gives 90.
            return num * 30;
        }

        /// <summary>完成 / 失败 对比口径: 100 * (current - previous) / previous。</summary>
        private static decimal CalcChangePct(decimal current, decimal previous)
        {
            // A zero or negative baseline gives 0 rather than dividing by it. A rise from nothing
            // therefore shows as no change.
            if (previous <= decimal.Zero)
            {
                return decimal.Zero;
            }
            // For example, current 15 and previous 10 give 50.00. Math.Round with no mode rounds
            // midpoints to even.
            return Math.Round((current - previous) / previous * 100m, 2);
        }

        /// <summary>根据 range 参数 (today / 7d / 30d) 解析起止日期 + 上一同期范围 + 文案后缀。</summary>
        private (DateTime dateFrom, DateTime dateToExclusive, DateTime prevFrom, DateTime prevToExclusive, string prevSuffix) ResolveRange(string range)
        {
            // The window uses the server's local clock. Each end is exclusive, so the whole of
            // today is included.
            var now = DateTime.Now;
            var today = now.Date;
            var endExclusive = today.AddDays(1);
            // A null or unrecognised range falls through to the "today" case. Matching is
            // case-insensitive.
            var r = (range ?? "today").ToLowerInvariant();
            switch (r)
            {
                case "7d":
                case "week":
                {
                    // With -6, the window covers seven days including today. The previous window
                    // is the seven days ending just before from. For example, on day 10 the window
                    // is days 4–10 and the previous window is days −3 to 3.
                    var from = today.AddDays(-6);
                    var prevFrom = from.AddDays(-7);
                    return (from, endExclusive, prevFrom, from, "vs 上周同期");
                }
                case "30d":
                case "month":
                {
                    // The window covers 30 days including today, and the previous window covers
                    // the 30 days before it.
                    var from = today.AddDays(-29);
                    var prevFrom = from.AddDays(-30);
                    return (from, endExclusive, prevFrom, from, "vs 上月同期");
                }
                default:
                {
                    // today 默认
                    var from = today;
                    // The comparison period is yesterday, from its midnight up to today's
                    // midnight.
                    var prevFrom = today.AddDays(-1);
                    return (from, endExclusive, prevFrom, today, "vs 昨日");
                }
            }
        }
    }
}
