/*
 * Two string helpers: one drops characters outside the Basic Multilingual Plane, the other takes a
 * substring without throwing when the range runs past the end.
 */
using System.Text;

namespace Jalvanor.Erp.CommonUtils
{
    /// <summary>
    /// 字符串扩展
    /// </summary>
    public static class StringExtension
    {
        /// <summary>
        /// 去掉 BMP 以外的字符（如 emoji），utf8 字符集的列存不下这些四字节字符
        /// </summary>
        public static string RemoveNonBmpChars(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            var sb = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                // Both halves of a surrogate pair are skipped, and so is any unpaired surrogate,
                // so an emoji disappears entirely.
                if (!char.IsSurrogate(c))
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 截取子串，起点或长度超出字符串时按实际长度截取（null 原样返回）
        /// </summary>
        public static string SubstringSafe(this string value, int startIndex, int length)
        {
            if (value == null || startIndex >= value.Length)
            {
                // A start at or past the end gives an empty string, for example ("abc", 5, 2)
                // gives "".
                return value == null ? null : string.Empty;
            }
            // The length is clipped to what remains, so ("abcdef", 4, 10) gives "ef". A negative
            // start or length still reaches Substring and throws there.
            return value.Substring(startIndex, Math.Min(length, value.Length - startIndex));
        }
    }
}
