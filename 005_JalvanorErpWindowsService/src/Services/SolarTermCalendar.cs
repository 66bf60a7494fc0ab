using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Jalvanor.Erp.Windows.Service.Services
{
    /// <summary>
    /// 二十四节气日历（2019–2060 年）：节气当天的公历日期（北京时间）与农历日期文本，供节气海报按年份重算活动日期。
    /// 日期按太阳视黄经每 15° 一个节气推算（Meeus 低精度太阳位置，误差约一刻钟）。
    /// </summary>
    public static class SolarTermCalendar
    {
        /// <summary>节气当天</summary>
        public sealed record TermDate(string Code, string Name, DateTime Date, string DateText, string DateTextLong);

        // 公历年内顺序（小寒起），黄经 285° + 15°·i
        private static readonly string[] Names =
        {
            "小寒", "大寒", "立春", "雨水", "惊蛰", "春分", "清明", "谷雨", "立夏", "小满", "芒种", "夏至",
            "小暑", "大暑", "立秋", "处暑", "白露", "秋分", "寒露", "霜降", "立冬", "小雪", "大雪", "冬至",
        };
        /// <summary>
        /// Codes must stay index-aligned with Names. Lookups in both directions go by position, and
        /// i also fixes the target longitude.
        /// </summary>
        private static readonly string[] Codes =
        {
            "xiaohan", "dahan", "lichun", "yushui", "jingzhe", "chunfen", "qingming", "guyu", "lixia", "xiaoman", "mangzhong", "xiazhi",
            "xiaoshu", "dashu", "liqiu", "chushu", "bailu", "qiufen", "hanlu", "shuangjiang", "lidong", "xiaoxue", "daxue", "dongzhi",
        };

        /// <summary>
        /// 42 years, the same range that IsSupported accepts.
        /// </summary>
        public static IReadOnlyList<int> SupportedYears { get; } = Enumerable.Range(2019, 2060 - 2019 + 1).ToList();

        public static bool IsSupported(int year) => year >= 2019 && year <= 2060;

        /// <summary>按模板名称反解节气编码（名称含节气名，如「立春养生」→ lichun）；没有则为空。</summary>
        public static string ResolveTermCodeByName(string? name)
        {
            if (string.IsNullOrEmpty(name)) return string.Empty;
            // The first term in year order that occurs in the name wins. A name containing two
            // term names resolves to the earlier one.
            int i = Array.FindIndex(Names, n => name.Contains(n, StringComparison.Ordinal));
            return i >= 0 ? Codes[i] : string.Empty;
        }

        /// <summary>某年某节气的日期；年份不支持或编码未知时为 null。</summary>
        public static TermDate? GetTermDate(int year, string? termCode)
        {
            int i = Array.IndexOf(Codes, termCode ?? string.Empty);
            if (i < 0 || !IsSupported(year)) return null;

            // Example: i = 2 (立春) → 315°; i = 5 (春分) → 360 % 360 = 0°.
            double target = (285 + 15 * i) % 360;
            // The starting guess is Jan 6 plus about 15.2 days per term, close to the mean spacing
            // of 365.2422 / 24.
            double jd = ToJulianDay(new DateTime(year, 1, 6)) + 15.2 * i;
            for (int n = 0; n < 8; n++)
            {
                double diff = target - SunApparentLongitude(jd);
                // Wraps the difference into −180..180, so near 春分 (0°) the step crosses the
                // 360°/0° seam the short way.
                diff -= 360 * Math.Round(diff / 360);
                // Converts the angle gap into days at the mean solar rate. There is a fixed eight
                // rounds, with no convergence test.
                jd += diff * 365.2422 / 360;
            }
            // JD 2451545.0 is J2000 noon. Adding 8 hours shifts to UTC+8 before the calendar day
            // is taken.
            DateTime date = J2000.AddDays(jd - 2451545.0 + 8.0 / 24).Date;   // 北京时间
            string lunar = LunarText(date);
            return new TermDate(Codes[i], Names[i], date, lunar, $"{date:yyyy.MM.dd} 农历{lunar}");
        }

        private static readonly DateTime J2000 = new(2000, 1, 1, 12, 0, 0);

        private static double ToJulianDay(DateTime d) => 2451545.0 + (d - J2000).TotalDays;

        private static double SunApparentLongitude(double jd)
        {
            double t = (jd - 2451545.0) / 36525;
            double l0 = 280.46646 + 36000.76983 * t + 0.0003032 * t * t;
            double m = Rad(357.52911 + 35999.05029 * t - 0.0001537 * t * t);
            double c = (1.914602 - 0.004817 * t - 0.000014 * t * t) * Math.Sin(m)
                       + (0.019993 - 0.000101 * t) * Math.Sin(2 * m) + 0.000289 * Math.Sin(3 * m);
            double omega = Rad(125.04 - 1934.136 * t);
            double lambda = l0 + c - 0.00569 - 0.00478 * Math.Sin(omega);
            // Normalized to [0, 360), also for negative lambda.
            return ((lambda % 360) + 360) % 360;
        }

        private static double Rad(double deg) => deg * Math.PI / 180;

        private static readonly ChineseLunisolarCalendar Lunar = new();
        private static readonly string[] MonthNames = { "正", "二", "三", "四", "五", "六", "七", "八", "九", "十", "冬", "腊" };
        private static readonly string[] DayTens = { "初", "十", "廿", "三" };
        private static readonly string[] Digits = { "", "一", "二", "三", "四", "五", "六", "七", "八", "九", "十" };

        /// <summary>农历月日文本，如「正月初六」「闰四月十五」。</summary>
        private static string LunarText(DateTime date)
        {
            int ly = Lunar.GetYear(date);
            int month = Lunar.GetMonth(date);
            int day = Lunar.GetDayOfMonth(date);
            int leap = Lunar.GetLeapMonth(ly);   // 0 = 该年无闰月；否则闰月是第 leap 个月
            bool isLeap = leap > 0 && month == leap;
            // In a leap year, months from the leap month on are numbered one higher. Example: leap
            // = 5 and month = 5 is 闰四月 and becomes 4.
            if (leap > 0 && month >= leap) month--;
            // 10, 20 and 30 get their own text, because the general rule would give 十, 廿 and 三
            // with no digit after them. Examples: 6 → 初六, 15 → 十五, 21 → 廿一.
            string dayText = day switch
            {
                10 => "初十",
                20 => "二十",
                30 => "三十",
                _ => DayTens[day / 10] + Digits[day % 10],
            };
            return (isLeap ? "闰" : "") + MonthNames[month - 1] + "月" + dayText;
        }
    }
}
