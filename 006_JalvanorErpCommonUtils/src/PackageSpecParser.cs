/*
 * Compares an upstream package-spec string with a local goods record. Match multiplies every
 * number that is directly followed by a Chinese character into a smallest-unit count. It also
 * checks that the spec's trailing "/unit" is among the goods' units, when both are known. Equal
 * spec texts after normalising also count as a match. Weights and volumes stay out of the count
 * because their units are Latin letters.
 */
using System.Text.RegularExpressions;

namespace Jalvanor.Erp.CommonUtils
{
    /// <summary>
    /// 包装规格解析：把上游（码上放心）的包装规格（如 "0.25g*24片/盒"、"10片/板*2板/盒"）与本地商品的包装数量、规格比对
    /// </summary>
    public static class PackageSpecParser
    {
        /// <summary>比对结果</summary>
        public sealed class SpecMatchResult
        {
            /// <summary>是否相符</summary>
            public bool IsMatch { get; init; }
            /// <summary>从上游规格解析出的最小单位数量（0 = 解析不出）</summary>
            public int Quantity { get; init; }
        }

        // 数字 + 单位：单位是汉字计数单位时计数（片、粒、支、板……），重量/容量（g、mg、ml……）不计
        private static readonly Regex CountToken = new(@"(\d+)\s*([\u4e00-\u9fa5])", RegexOptions.Compiled);
        /// <summary>
        /// Reads the single Chinese character after a slash at the very end, for example 盒 in
        /// "10片/板*2板/盒".
        /// </summary>
        private static readonly Regex PackUnit = new(@"/\s*([\u4e00-\u9fa5])\s*$", RegexOptions.Compiled);

        /// <summary>
        /// 上游规格中各计数项相乘得到最小单位数量，与商品包装数量相同（且上游包装单位是商品的单位之一，若能读出）即相符；
        /// 规格文本去空白、统一乘号后相同也算相符。
        /// </summary>
        public static SpecMatchResult Match(string packageSpec, int packageQty, string spec, IEnumerable<string> units)
        {
            if (string.IsNullOrWhiteSpace(packageSpec))
            {
                return new SpecMatchResult();
            }
            // Zero means no count token has been found yet; the first token replaces it instead of
            // being multiplied by zero. For "0.25g*24片/盒" the result is 24, since g is not Chinese
            // and 盒 has no number before it.
            int quantity = 0;
            foreach (Match m in CountToken.Matches(packageSpec))
            {
                // "24片/盒" 的 "盒" 前无数字不会进来；"10片/板*2板/盒" → 10 × 2
                quantity = (quantity == 0 ? 1 : quantity) * int.Parse(m.Groups[1].Value);
            }
            var unitList = units?.ToList() ?? new List<string>();
            var packUnit = PackUnit.Match(packageSpec);
            // An unreadable pack unit or an empty unit list does not block a match.
            bool unitOk = !packUnit.Success || unitList.Count == 0 || unitList.Contains(packUnit.Groups[1].Value);
            bool sameText = !string.IsNullOrWhiteSpace(spec) && Normalize(spec) == Normalize(packageSpec);
            return new SpecMatchResult
            {
                Quantity = quantity,
                IsMatch = sameText || (quantity > 0 && quantity == packageQty && unitOk),
            };
        }

        /// <summary>
        /// Removes all whitespace, turns ×, X and x into *, and lowercases, so "0.25g X 24片" equals
        /// "0.25g*24片".
        /// </summary>
        private static string Normalize(string s) =>
            Regex.Replace(s, @"\s+", "").Replace('×', '*').Replace('X', '*').Replace('x', '*').ToLowerInvariant();
    }
}
