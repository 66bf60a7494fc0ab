/*
 * Builds the mobile app's cost change history for the current tenant, filtered by a date window,
 * an optional change type and an optional keyword. Up to 500 of the newest matching records are
 * read once; the first 100 become list items, and up/down counts and the average percent are
 * computed over all of them. Goods and operator names come from two bulk lookups keyed by the
 * codes and ids in those records. The total, manual and purchase counts are separate count queries
 * over the same window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos.Mobile;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 移动端定价 Dal：成本变动历史。
    /// 涨跌方向/变动比例由 Dal 补算，避免 APP 端再算一次。
    /// </summary>
    public class MobilePricingDal : BaseDal
    {
        /// <summary>
        /// Supplies the TenantId that scopes every query in this class.
        /// </summary>
        private readonly ICurrentUser CurrentUser;

        /// <summary>
        /// Fails at construction on a null user, so later calls can read TenantId without a null
        /// check.
        /// </summary>
        public MobilePricingDal(ICurrentUser currentUser)
        {
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        }

        /// <summary>
        /// 成本变动历史（按 OrderTime 倒序）。
        /// range: today / 7d / 30d / 90d，默认 30d
        /// kw: GoodCode / BatchNo / OrderNo 模糊匹配
        /// type: 空=全部；否则 CostChangeType 枚举名（忽略大小写）
        /// 无分页：列表最多返回最近 100 条，统计数字另行计算。
        /// </summary>
        public MobileCostChangeListResultDto GetCostChanges(
            string range, string kw, string type)
        {
            // Empty input defaults to "30d"; the lowered text is also echoed back as Range in the
            // result.
            range = string.IsNullOrWhiteSpace(range) ? "30d" : range.Trim().ToLowerInvariant();
            DateTime today = DateTime.Today;
            // Upper bound is the last whole second of today, so today's records fall inside the
            // window.
            DateTime end = today.AddDays(1).AddSeconds(-1); // 含今天 23:59:59

            // Each window counts today as its first day: "7d" starts at 00:00 six days back,
            // giving seven calendar days. Unknown values fall back to the 30-day window.
            DateTime start = range switch
            {
                "today" => today,
                "7d"    => today.AddDays(-6),
                "30d"   => today.AddDays(-29),
                "90d"   => today.AddDays(-89),
                _       => today.AddDays(-29),
            };

            var db = OrmDb.Instance.Fsql;
            string tenantId = CurrentUser.TenantId;

            var q = db.Select<GoodsBatchCostChangeRecordEntity>()
                .Where(r => r.TenantId == tenantId)
                .Where(r => r.OrderTime >= start && r.OrderTime <= end);

            // An unparsable type adds no filter, so the list shows all types. Matching ignores
            // case.
            if (!string.IsNullOrWhiteSpace(type) &&
                Enum.TryParse<CostChangeType>(type.Trim(), true, out var ct))
            {
                q = q.Where(r => r.ChangeType == ct);
            }

            // A record matches when any of the three columns contains the trimmed keyword.
            if (!string.IsNullOrWhiteSpace(kw))
            {
                string k = kw.Trim();
                q = q.Where(r =>
                    r.GoodCode.Contains(k) ||
                    r.BatchNo.Contains(k) ||
                    r.OrderNo.Contains(k));
            }

            // 限流：最多取最近 500 条，APP 列表只需要最近 100 条
            var all = q.OrderByDescending(r => r.OrderTime).Take(500).ToList();

            // 总数按区间+筛选口径；手动/采购计数仅按区间
            long total = q.Count();
            // Manual and purchase counts apply only tenant and window, not type or keyword, while
            // total applies both.
            long manualCount = db.Select<GoodsBatchCostChangeRecordEntity>()
                .Where(r => r.TenantId == tenantId)
                .Where(r => r.OrderTime >= start && r.OrderTime <= end && r.ChangeType == CostChangeType.Manual)
                .Count();
            long buyinCount = db.Select<GoodsBatchCostChangeRecordEntity>()
                .Where(r => r.TenantId == tenantId)
                .Where(r => r.OrderTime >= start && r.OrderTime <= end && r.ChangeType == CostChangeType.Buyin)
                .Count();
            // The clamp covers the mixed scopes: with type=Manual, total 10, manual 10 and buyin 5
            // give -5, reported as 0.
            int otherCount = (int)Math.Max(0, total - manualCount - buyinCount);

            // 批量预热 label 数据，避免每行命中一次库
            List<string> codes = all
                .Select(r => r.GoodCode).Where(c => !string.IsNullOrEmpty(c)).Distinct().ToList();
            // Operator ids are strings here, so the user lookup below compares against
            // Id.ToString().
            List<string> opIds = all
                .Select(r => r.OperatorId).Where(c => !string.IsNullOrEmpty(c)).Distinct().ToList();

            // Grouping by code and keeping the first entity stops ToDictionary from throwing when
            // one code has several rows.
            Dictionary<string, GoodsBaseinfoEntity> goodMap = codes.Count == 0
                ? new Dictionary<string, GoodsBaseinfoEntity>()
                : (from g in db.Select<GoodsBaseinfoEntity>().Where(g => g.TenantId == tenantId).Where(g => codes.Contains(g.GoodCode)).ToList()
                   group g by g.GoodCode into gg
                   select gg).ToDictionary(x => x.Key, x => x.First());

            Dictionary<string, UserAccountEntity> userMap = opIds.Count == 0
                ? new Dictionary<string, UserAccountEntity>()
                : (from u in db.Select<UserAccountEntity>().Where(u => u.TenantId == tenantId).Where(u => opIds.Contains(u.Id.ToString())).ToList()
                   group u by u.Id.ToString() into gg
                   select gg).ToDictionary(x => x.Key, x => x.First());

            var items = new List<MobileCostChangeItemDto>(all.Count);
            int upCount = 0, downCount = 0;
            decimal totalPercent = 0;
            int pctCount = 0;

            // Only the first 100 of the fetched records, already newest first, become items.
            foreach (var r in all.Take(100))
            {
                GoodsBaseinfoEntity g = null;
                if (!string.IsNullOrEmpty(r.GoodCode)) goodMap.TryGetValue(r.GoodCode, out g);
                // A null OperatorId becomes "", which is never a key because empty ids were
                // filtered out, so OperatorName ends up "".
                userMap.TryGetValue(r.OperatorId ?? "", out var u);

                decimal diff = r.AfterCost - r.PreCost;
                string direction = diff > 0 ? "Up" : diff < 0 ? "Down" : "Flat";
                // Example: PreCost 10 and AfterCost 12 give diff 2 and 20.00 percent. A PreCost of
                // zero or less yields 0 rather than dividing.
                decimal percent = r.PreCost > 0
                    ? Math.Round(diff / r.PreCost * 100, 2)
                    : 0m;

                items.Add(new MobileCostChangeItemDto
                {
                    Id            = r.Id.ToString(),
                    GoodCode      = r.GoodCode ?? "",
                    GoodName      = g?.GoodName ?? "",
                    Spec          = g?.Spec ?? "",
                    Unit          = g?.Unit ?? "",
                    BatchNo       = r.BatchNo ?? "",
                    IsChaiLing    = r.IsChaiLing,
                    PreCost       = Math.Round(r.PreCost, 4),
                    AfterCost     = Math.Round(r.AfterCost, 4),
                    DiffCost      = Math.Round(diff, 4),
                    ChangePercent = percent,
                    Direction     = direction,
                    ChangeType    = r.ChangeType.ToString(),
                    ChangeTypeLabel = MapTypeLabel(r.ChangeType),
                    ChangeReason  = r.ChangeReason ?? "",
                    OrderNo       = r.OrderNo ?? "",
                    OperatorName  = u?.UserName ?? "",
                    OrderTime     = r.OrderTime,
                    Remark        = r.Remark ?? "",
                });
            }

            // 涨跌/均值基于全部已取记录（最多 500 条），不只限于返回的 100 条
            foreach (var r in all)
            {
                // A zero diff counts as neither up nor down.
                decimal diff = r.AfterCost - r.PreCost;
                if (diff > 0) upCount++;
                else if (diff < 0) downCount++;
                // Only rows with positive PreCost enter the average. Their unrounded percents are
                // summed and rounded once, so 20% and -10% give 5.00.
                if (r.PreCost > 0)
                {
                    totalPercent += diff / r.PreCost * 100;
                    pctCount++;
                }
            }

            decimal avg = pctCount > 0 ? Math.Round(totalPercent / pctCount, 2) : 0m;

            // EndDate is today's date, not the 23:59:59 bound. Counts are narrowed from long to
            // int.
            return new MobileCostChangeListResultDto
            {
                Range  = range,
                StartDate = start.ToString("yyyy-MM-dd"),
                EndDate   = today.ToString("yyyy-MM-dd"),
                Total     = (int)total,
                ManualCount = (int)manualCount,
                BuyinCount  = (int)buyinCount,
                OtherCount  = otherCount,
                UpCount   = upCount,
                DownCount = downCount,
                AvgChangePercent = avg,
                Items = items,
            };
        }

        /// <summary>
        /// Four types get fixed labels; any other value shows its enum name.
        /// </summary>
        private static string MapTypeLabel(CostChangeType t) => t switch
        {
            CostChangeType.Manual       => "手动调整",
            CostChangeType.Buyin        => "采购入库",
            CostChangeType.Import       => "期初导入",
            CostChangeType.Chailing     => "拆零",
            _                           => t.ToString(),
        };
    }
}
