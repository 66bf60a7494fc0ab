/*
 * Finds combo ("pick N items") promotions and special batch sale prices for goods. It queries
 * promotion tables through Orm, then filters the rows in memory against each promotion's rules.
 * GetComboPromotionPlan joins group detail rows to their main promotion and goods info, groups
 * them by order number and main promotion, and keeps groups that IsPromotionAvailable accepts and
 * that hold at least two goods. IsPromotionAvailable chains date, member, time-of-day, weekday and
 * month-day checks through IsInTimeRange, IsWeekDayMatched and IsMonthDayMatched.
 * GetBatchSalePrice starts from the member or sale price and returns the lowest matching special
 * price.
 */
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 销售配套组合
    /// 组合优惠（选2件、选3件、选4件 等类的活动）
    /// 选择 ≥ 商品购买门槛（件数）/金额优惠
    /// </summary>
    public partial class TradeSaleDal : BaseDal
    {
        /// <summary>
        /// 获取配套组合优惠(选2件、选3件、选4件 等类的活动)
        /// 选择 ≥ 商品购买门槛（件数）/金额优惠
        /// </summary>
        public List<SaleComboPromotionDto> GetComboPromotionPlan(GetSaleComboPromotionParam input)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }
            // An OrderTime left at DateTime.MinValue counts as not given, so the current local
            // time is used for every availability check below.
            var now = input.OrderTime == DateTime.MinValue ? DateTime.Now : input.OrderTime;

            // A detail row links to its main promotion when its PromotionId equals the main Id or
            // when the order numbers match. Goods are left-joined, so a code with no goods record
            // still yields a row with an empty GoodName.
            var rows = Orm.Select<
                PromotionGoodsGroupDetailEntity,
                PromotionMainEntity,
                GoodsBaseinfoEntity>()
                .UseTenant(input)
                .LeftJoin((d, m, g) =>
                    Guid.Parse(d.PromotionId) == m.Id ||
                    d.OrderNo == m.OrderNo)
                .LeftJoin((d, m, g) => d.GoodCode == g.GoodCode)
                .Where((d, m, g) => m.PromotionType == EnumPromotionType.组合优惠)
                .ToList((d, m, g) => new
                {
                    PromotionId = d.PromotionId ?? string.Empty,
                    OrderNo = d.OrderNo ?? string.Empty,
                    GoodCode = d.GoodCode ?? string.Empty,
                    d.PromotionNumber,
                    d.PromotionPrice,
                    GoodName = g == null ? string.Empty : g.GoodName ?? string.Empty,
                    MainInfo = m
                });

            // Rows are grouped by OrderNo and main promotion, and availability is judged on the first row's MainInfo.
            // A null MainInfo from the left join makes the whole group unavailable.
            var result = rows
                .GroupBy(x => new { x.OrderNo, MainId = x.MainInfo?.Id })
                .Where(g =>
                    g.Any()
                    && IsPromotionAvailable(
                        g.First().MainInfo,
                        now,
                        input.IsMember))
                .Select(g =>
                {
                    // PromotionId falls back to the main promotion's Id when the detail's value is
                    // blank. Rows with a blank GoodCode are left out of Goods, and a
                    // PromotionNumber of zero or less becomes 1.
                    var dto = new SaleComboPromotionDto
                    {
                        PromotionId = !string.IsNullOrWhiteSpace(g.First().PromotionId)
                            ? g.First().PromotionId
                            : (g.First().MainInfo?.Id.ToString() ?? string.Empty),
                        OrderNo = g.Key.OrderNo,
                        PromotionName = g.First().MainInfo?.PromotionName ?? string.Empty,
                        Goods = g.Where(x => !string.IsNullOrWhiteSpace(x.GoodCode))
                            .Select(x => new SaleComboGoodsDto
                            {
                                GoodCode = x.GoodCode,
                                GoodName = x.GoodName,
                                PromotionNumber = x.PromotionNumber > 0 ? x.PromotionNumber : 1,
                                PromotionPrice = x.PromotionPrice
                            }).ToList()
                    };
                    return dto;
                });

            // Only groups with two or more goods count as combos. For example, a group of three
            // rows where one has a blank GoodCode still qualifies, but a group with a single good
            // does not.
            var query = result
                .Where(c => c.Goods.Count >= 2);

            return query.ToList();
        }

        private bool IsPromotionAvailable(
            PromotionMainEntity info,
            DateTime now,
            bool isMember)
        {
            // The checks run in order, and the first one that fails returns false, so a null or
            // inactive promotion never reaches the calendar checks.
            if (info == null)
            {
                return false;
            }
            if (!info.IsExecute || info.IsDeleted)
            {
                return false;
            }
            // Both date bounds are inclusive and are compared as full date-times, so the time of
            // day on StartDate and EndDate matters.
            if (info.StartDate > now || info.EndDate < now)
            {
                return false;
            }
            if (info.IsMemberOnly && !isMember)
            {
                return false;
            }
            // IsAllTime skips the daily window. A blank week or month day list matches every day
            // through the helpers below.
            if (!info.IsAllTime && !IsInTimeRange(now.TimeOfDay, info.StartTime, info.EndTime))
            {
                return false;
            }
            if (!IsWeekDayMatched(info.WeekPromotionDays, now.DayOfWeek))
            {
                return false;
            }
            if (!IsMonthDayMatched(info.MonthPromotionDays, now.Day))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// When the promotion does not use batches, any batch matches. Otherwise a blank detail
        /// batch matches every batch, and the comparison ignores case, so "b01" matches "B01".
        /// </summary>
        private bool IsBatchMatched(
            PromotionMainEntity info,
            string detailBatchNo,
            string batchNo)
        {
            if (info == null)
            {
                return false;
            }
            if (!info.IsUseGoodsBatch)
            {
                return true;
            }
            return string.IsNullOrWhiteSpace(detailBatchNo)
                   || string.Equals(detailBatchNo, batchNo, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Counts how many whole thresholds are met, rounded down. For example, a quantity of 7
        /// with a threshold of 3 gives 2, and an amount of 250 with a threshold of 100 gives 2. A
        /// threshold of zero or less gives 0.
        /// </summary>
        private int CalcTriggerTimes(
            PromotionBase promotionBase,
            decimal consumptionStart,
            int quantity,
            decimal lineAmt)
        {
            if (consumptionStart <= 0)
            {
                return 0;
            }
            if (promotionBase == PromotionBase.按数量)
            {
                return (int)Math.Floor(quantity / consumptionStart);
            }
            return (int)Math.Floor(lineAmt / consumptionStart);
        }

        /// <summary>
        /// Works like CalcTriggerTimes, except that a threshold of zero or less gives one trigger
        /// whenever the quantity is positive.
        /// </summary>
        private int CalcGiftTriggerTimes(
            PromotionBase promotionBase,
            decimal consumptionStart,
            int quantity,
            decimal lineAmt)
        {
            if (consumptionStart <= 0)
            {
                return quantity > 0 ? 1 : 0;
            }
            if (promotionBase == PromotionBase.按数量)
            {
                return (int)Math.Floor(quantity / consumptionStart);
            }
            return (int)Math.Floor(lineAmt / consumptionStart);
        }

        /// <summary>
        /// A start or end that does not parse imposes no limit. When start is after end, the window
        /// wraps past midnight: with 22:00 to 02:00, 23:30 and 01:00 match but 12:00 does not.
        /// </summary>
        private bool IsInTimeRange(TimeSpan now, string start, string end)
        {
            if (!TimeSpan.TryParse(start, out var s))
            {
                return true;
            }

            if (!TimeSpan.TryParse(end, out var e))
            {
                return true;
            }
            if (s <= e)
            {
                return now >= s && now <= e;
            }
            return now >= s || now <= e;
        }

        /// <summary>
        /// The day matches by substring on its Chinese numeral, its English name (ignoring case) or
        /// its numeric DayOfWeek value. For example, Monday matches "一", "monday" or "1", and
        /// Sunday maps to "日" through the default arm.
        /// </summary>
        private bool IsWeekDayMatched(string weekDays, DayOfWeek dayOfWeek)
        {
            if (string.IsNullOrWhiteSpace(weekDays))
            {
                return true;
            }

            var zh = dayOfWeek switch
            {
                DayOfWeek.Monday => "一",
                DayOfWeek.Tuesday => "二",
                DayOfWeek.Wednesday => "三",
                DayOfWeek.Thursday => "四",
                DayOfWeek.Friday => "五",
                DayOfWeek.Saturday => "六",
                _ => "日"
            };
            var en = dayOfWeek.ToString();
            return weekDays.Contains(zh)
                   || weekDays.IndexOf(en, StringComparison.OrdinalIgnoreCase) >= 0
                   || weekDays.Contains(((int)dayOfWeek).ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// For the 5th, d1 is "5" and d2 is "05". The list matches "5日", "05日", ",5,", or a token
        /// "5" or "05" after splitting on ASCII or full-width commas and semicolons, or spaces.
        /// </summary>
        private bool IsMonthDayMatched(string monthDays, int day)
        {
            if (string.IsNullOrWhiteSpace(monthDays))
            {
                return true;
            }
            var d1 = day.ToString(System.Globalization.CultureInfo.InvariantCulture);
            var d2 = day.ToString("00", System.Globalization.CultureInfo.InvariantCulture);
            return monthDays.Contains(d1 + "日")
                   || monthDays.Contains(d2 + "日")
                   || monthDays.Contains("," + d1 + ",")
                   || monthDays.Contains("," + d2 + ",")
                   || monthDays.Split(new[] { ',', '，', ';', '；', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                              .Contains(d1)
                   || monthDays.Split(new[] { ',', '，', ';', '；', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                              .Contains(d2);
        }

        /// <summary>
        /// Throws when the good is not found. A non-empty memberId marks a member, who gets
        /// MemberPrice as the base only when it is positive.
        /// </summary>
        public decimal GetBatchSalePrice(string goodCode, string batchNo, string memberId, BaseParam input)
        {
            var product = Orm.Select<GoodsBaseinfoEntity>()
                .UseTenant(input)
                .Where(x => x.GoodCode == goodCode)
                .First();
            if (product == null)
                throw new Exception("未找到商品信息：" + goodCode);

            var isMemberVal = !string.IsNullOrEmpty(memberId);
            var basePrice = (isMemberVal && product.MemberPrice > 0)
                ? product.MemberPrice
                : product.SalePrice;
            var now = DateTime.Now;

            // Only executing, non-deleted special-price promotions whose date range covers now are
            // fetched. The batch, member, time, week and month rules are applied in memory below.
            var query = Orm.Select<PromotionGoodsSpecialPriceDetailEntity, PromotionMainEntity>()
                .UseTenant(input)
                .InnerJoin((detail, main) => Guid.Parse(detail.PromotionId) == main.Id)
                .Where((detail, main) => detail.GoodCode == goodCode && main.IsExecute == true && main.IsDeleted == false)
                .Where((detail, main) => main.StartDate <= now && main.EndDate >= now);

            var candidates = query.ToList((detail, main) => new { Detail = detail, Main = main })
                .Where(p =>
                {
                    // 1. 批次校验
                    if (p.Main.IsUseGoodsBatch)
                    {
                        // A detail with no BatchNo applies to every batch. Otherwise it must equal
                        // the requested batch exactly.
                        if (!string.IsNullOrEmpty(p.Detail.BatchNo) && p.Detail.BatchNo != batchNo)
                            return false;
                    }

                    // 2. 会员校验
                    if (p.Main.IsMemberOnly && !isMemberVal)
                        return false;

                    // 3. 时间校验
                    if (!p.Main.IsAllTime)
                    {
                        // The daily window is checked only when both StartTime and EndTime are
                        // set.
                        if (!string.IsNullOrEmpty(p.Main.StartTime) && !string.IsNullOrEmpty(p.Main.EndTime))
                        {
                            // StartTime and EndTime are parsed as times of day; a window that
                            // crosses midnight is supported.
                            if (!IsInTimeRange(now.TimeOfDay, p.Main.StartTime, p.Main.EndTime))
                                return false;
                        }
                    }
                    // 4. 周校验
                    if (!string.IsNullOrEmpty(p.Main.WeekPromotionDays))
                    {
                        // The zh-CN long weekday name, such as "星期一" for Monday, must appear in
                        // WeekPromotionDays.
                        var dayOfWeek = now.ToString("dddd", new System.Globalization.CultureInfo("zh-CN"));
                        if (!p.Main.WeekPromotionDays.Contains(dayOfWeek))
                            return false;
                    }

                    // 5. 月校验
                    if (!string.IsNullOrEmpty(p.Main.MonthPromotionDays))
                    {
                        // The day is always two digits, so on the 5th the text "05日" must appear
                        // in MonthPromotionDays.
                        var dayOfMonth = now.ToString("dd") + "日";
                        if (!p.Main.MonthPromotionDays.Contains(dayOfMonth))
                            return false;
                    }

                    return true;
                }).ToList();

            if (candidates.Any())
            {
                // The lowest candidate price wins. For members, a positive MemberPromotionPrice
                // replaces PromotionPrice. Because the comparison is strict, a tie keeps the
                // earlier candidate and its IsUseMinPromotionPrice flag.
                var minPrice = decimal.MaxValue;
                var useMin = false;

                foreach (var c in candidates)
                {
                    var price = c.Detail.PromotionPrice;
                    if (isMemberVal && c.Detail.MemberPromotionPrice > 0)
                        price = c.Detail.MemberPromotionPrice;

                    if (price < minPrice)
                    {
                        minPrice = price;
                        useMin = c.Main.IsUseMinPromotionPrice;
                    }
                }

                // When the winning promotion sets IsUseMinPromotionPrice, the result is capped at
                // the base price: a minimum of 12 with a base of 10 returns 10. Otherwise 12 is
                // returned even though it is above the base.
                if (useMin)
                    return Math.Min(minPrice, basePrice);

                return minPrice;
            }

            // With no matching special-price promotion, the base price from the goods record is
            // returned.
            return basePrice;
        }
    }
}
