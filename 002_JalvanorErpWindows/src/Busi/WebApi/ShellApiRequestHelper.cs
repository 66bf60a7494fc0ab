/*
 * Shared helpers for the Shell API request classes. One adds the cached login value as a Cookie
 * header. The other reflects an input object's public readable properties, inherited ones
 * included, into query parameters, writing dates and booleans in fixed patterns.
 */
using System;
using System.Collections;
using System.Reflection;
using RestSharp;

namespace Jalvanor.Erp.Windows.Busi.WebApi
{
    /// <summary>
    /// ShellApiRequest 内部共享辅助：认证鉴权 + query string 反射。
    /// </summary>
    internal static class ShellApiRequestHelper
    {
        /// <summary>
        /// 若缓存中存在鉴权 cookie，则附加到请求头。未登录场景下为 No-op。
        /// </summary>
        public static void ApplyAuthCookie(RestRequest request)
        {
            var authValue = Jalvanor.Erp.Windows.Busi.ManagementGlobal.AuthCookieValue;
            if (string.IsNullOrEmpty(authValue)) return;
            // Sets the raw Cookie header under a fixed cookie name, with the cached value appended
            // as is.
            request.AddHeader("Cookie", "QiWangXing.Auth=" + authValue);
        }

        /// <summary>
        /// 把 input 对象的公开属性反射为 query string 追加到 RestRequest。
        /// null 属性跳过；DateTime 转 yyyy-MM-ddTHH:mm:ss；bool 转 true/false；
        /// IEnumerable 类型（除 string）展开为重复参数；其它类型 ToString。
        /// </summary>
        public static void AddQueryParams(RestRequest request, object input)
        {
            if (input == null) return;

            var props = input.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var prop in props)
            {
                if (!prop.CanRead) continue;

                var value = prop.GetValue(input, null);
                // Null properties are omitted entirely rather than sent as empty values.
                if (value == null) continue;

                // Strings are checked before IEnumerable because a string enumerates as chars and
                // would otherwise become one parameter per character.
                if (value is string strValue)
                {
                    request.AddQueryParameter(prop.Name, strValue);
                    continue;
                }

                // Collections repeat the key once per element: Ids = [3, 5] gives Ids=3&Ids=5.
                // Null elements are dropped, and an empty collection adds nothing.
                if (value is IEnumerable enumerable)
                {
                    foreach (var item in enumerable)
                    {
                        if (item == null) continue;
                        request.AddQueryParameter(prop.Name, FormatScalar(item));
                    }
                    continue;
                }

                request.AddQueryParameter(prop.Name, FormatScalar(value));
            }
        }

        private static string FormatScalar(object value)
        {
            switch (value)
            {
                case DateTime dt:
                    // Writes seconds precision with no fractional part and no time-zone offset, so
                    // the DateTime kind is not carried.
                    return dt.ToString("yyyy-MM-ddTHH:mm:ss");
                case bool b:
                    // Lowercase, unlike bool.ToString, which gives True or False.
                    return b ? "true" : "false";
                default:
                    // Everything else goes through ToString: enums as member names, and numbers
                    // formatted under the current culture.
                    return value.ToString();
            }
        }
    }
}
