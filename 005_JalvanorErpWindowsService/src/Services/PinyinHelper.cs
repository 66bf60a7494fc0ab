using System.Text;
using AnyAscii;

namespace Jalvanor.Erp.CommonUtils.Ai
{
    /// <summary>
    /// 汉字转拼音：助记码（拼音首字母）与全拼；汉字读音取自 AnyAscii 的转写表
    /// </summary>
    public static class PinyinHelper
    {
        /// <summary>
        /// 拼音首字母（大写），字母数字原样保留（大写），其余字符跳过；maxLength &gt; 0 时截断
        /// </summary>
        public static string GetFirstLetters(string text, int maxLength = 0)
        {
            var sb = new StringBuilder();
            foreach (var c in text ?? string.Empty)
            {
                // The limit is checked before appending, so the result never exceeds maxLength;
                // maxLength ≤ 0 means no limit.
                if (maxLength > 0 && sb.Length >= maxLength) break;
                // Each character is transliterated on its own, so only the first letter of its
                // reading counts, e.g. 张 → "Zhang" → "Z".
                var py = c.ToString().Transliterate();
                if (py.Length > 0 && char.IsAsciiLetterOrDigit(py[0])) sb.Append(char.ToUpperInvariant(py[0]));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 全拼（小写，不含空格与符号），如 张三 → zhangsan
        /// </summary>
        public static string GetFullPinyin(string text)
        {
            var sb = new StringBuilder();
            // Transliterates the whole string at once; spaces and punctuation in the output are
            // dropped by the filter below.
            foreach (var c in (text ?? string.Empty).Transliterate())
                if (char.IsAsciiLetterOrDigit(c)) sb.Append(char.ToLowerInvariant(c));
            return sb.ToString();
        }
    }
}
