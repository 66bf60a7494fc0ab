/*
 * Converts one trimmed spreadsheet cell string into a value of the field's declared .NET type.
 * Parse first swaps the text through an optional lookup map. It then handles blank cells by type,
 * and otherwise dispatches on the unwrapped type to the framework parsers or to ParseBool and
 * ParseDateTime. Each failure leaves as a CellParseException tagged TypeMismatch whose message
 * names the field's display name, so callers can report it against a single cell.
 */
using Jalvanor.Erp.Models.Common.DataPort;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Jalvanor.Erp.Dals.DataPort
{
    /// <summary>
    /// 把 Excel 单元格字符串按<see cref="ImportFieldMeta.FieldType"/>转成目标值。
    ///
    /// 设计：
    /// - 用 ImportFieldMeta.FieldType（.NET 类型）驱动转换，与具体 EF 模型、SqlSugar 解耦
    /// - ValueMap 由调用方（DataImportWriter）在转换前查表替换后再传进来
    /// - 解析失败抛 <see cref="CellParseException"/>，调用方负责把它转成单元格级错误信息
    /// - 空白单元格：可空类型（如 Nullable&lt;DateTime&gt;）返回 null；引用类型（如 string）返回空串；
    ///                值类型返回该类型的 default（如 int=0、bool=false）
    /// </summary>
    public static class CellValueConverter
    {
        public static object Parse(string cellText, ImportFieldMeta meta, IReadOnlyDictionary<string, string> valueMap = null)
        {
            // Trimming happens before the map lookup, so map keys must match the trimmed text. A
            // null cell becomes empty and is treated as blank.
            cellText = cellText?.Trim() ?? string.Empty;

            // The mapped value replaces the cell text and is trimmed again, so a map entry whose
            // value is blank turns the cell into a blank value below.
            if (valueMap != null && valueMap.Count > 0 && valueMap.TryGetValue(cellText, out var mapped))
            {
                cellText = mapped?.Trim() ?? string.Empty;
            }

            var targetType = meta.FieldType;
            var underlying = Nullable.GetUnderlyingType(targetType);
            var isNullable = underlying != null;
            var type = underlying ?? targetType;

            // Blank handling follows the declared type: int? gives null, string gives an empty
            // string, int gives 0, bool gives false, and any other reference type gives null.
            if (string.IsNullOrEmpty(cellText))
            {
                if (isNullable) return null;
                if (type == typeof(string)) return string.Empty;
                if (type.IsValueType) return Activator.CreateInstance(type);
                return null;
            }

            try
            {
                if (type == typeof(string)) return cellText;
                // The Integer style accepts a sign and surrounding spaces but no group separators,
                // so "1,000" fails for int. The decimal line's Number style reads "1,234.5" as
                // 1234.5.
                if (type == typeof(int)) return int.Parse(cellText, NumberStyles.Integer, CultureInfo.InvariantCulture);
                if (type == typeof(long)) return long.Parse(cellText, NumberStyles.Integer, CultureInfo.InvariantCulture);
                if (type == typeof(decimal)) return decimal.Parse(cellText, NumberStyles.Number, CultureInfo.InvariantCulture);
                if (type == typeof(double)) return double.Parse(cellText, CultureInfo.InvariantCulture);
                if (type == typeof(float)) return float.Parse(cellText, CultureInfo.InvariantCulture);
                if (type == typeof(bool)) return ParseBool(cellText);
                if (type == typeof(DateTime)) return ParseDateTime(cellText);
                if (type == typeof(Guid)) return Guid.Parse(cellText);
                // Enums are tried in three steps: the field's display-text table, then a plain
                // integer, then a case-insensitive member name.
                if (type.IsEnum)
                {
                    // 优先在显式枚举映射中按展示文本（如 "证件"）查找对应的整数值
                    if (meta.EnumValues != null && meta.EnumValues.TryGetValue(cellText, out var mappedInt))
                    {
                        return Enum.ToObject(type, mappedInt);
                    }
                    // 兜底：直接把单元格当成数字尝试匹配（兼容 1/2/3 这类纯数字填报）
                    if (int.TryParse(cellText, out var intVal))
                    {
                        return Enum.ToObject(type, intVal);
                    }
                    // 再兜底：尝试按枚举名解析（兼容用户在 Excel 直接填英文成员名）
                    try
                    {
                        return Enum.Parse(type, cellText, ignoreCase: true);
                    }
                    catch
                    {
                        // With the fallback flag set, unrecognised text yields null for a nullable
                        // enum and the zero value otherwise. Without the flag, the rethrown
                        // exception is wrapped below as TypeMismatch.
                        if (meta.EnumFallbackToDefault)
                        {
                            // 默认0（如Gend=未知）
                            return isNullable ? null : Activator.CreateInstance(type);
                        }

                        // 既不在映射表也不是合法名称/数字 → 抛出枚举值不存在异常，明确提示用户
                        throw;
                    }
                }

                throw new CellParseException("TypeMismatch", $"字段「{meta.DisplayName}」不支持的类型 {type.Name}");
            }
            catch (CellParseException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new CellParseException("TypeMismatch", $"字段「{meta.DisplayName}」值「{cellText}」无法解析为 {type.Name}：{ex.Message}");
            }
        }

        private static bool ParseBool(string text)
        {
            text = text.Trim();
            // ToLowerInvariant makes matching case-insensitive, so "YES" and "True" are accepted.
            // Any text not listed is an error rather than false.
            switch (text.ToLowerInvariant())
            {
                case "true":
                case "1":
                case "是":
                case "y":
                case "yes":
                case "真":
                case "开":
                case "启用":
                case "对":
                case "有":
                    return true;

                case "false":
                case "0":
                case "否":
                case "n":
                case "no":
                case "假":
                case "关":
                case "禁用":
                case "错":
                case "无":
                    return false;

                default:
                    throw new CellParseException("TypeMismatch", $"无法识别的布尔值「{text}」。请填写 是/否、true/false 或 1/0");
            }
        }

        /// <summary>
        /// These are the exact formats tried in step 2 of ParseDateTime. With the year last, a
        /// slash means month first and a dash means day first.
        /// </summary>
        private static readonly string[] DateFormats =
        {
            "yyyy-MM-dd HH:mm:ss",
            "yyyy-MM-dd HH:mm",
            "yyyy-MM-dd",
            "yyyy/MM/dd HH:mm:ss",
            "yyyy/MM/dd HH:mm",
            "yyyy/MM/dd",
            "yyyy.MM.dd",
            "yyyyMMdd",
            "MM/dd/yyyy",
            "dd-MM-yyyy"
        };

        private static DateTime ParseDateTime(string text)
        {
            // 1) Excel 序列日期（纯数字）
            if (double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out var serial)
                && serial > 1 && serial < 2958465)
            {
                try { return DateTime.FromOADate(serial); } catch { /* fall through */ }
            }

            // 2) 严格格式匹配
            if (DateTime.TryParseExact(text, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var dt))
            {
                return dt;
            }

            // 3) 兜底：系统通用解析（中文 locale）
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out dt))
            {
                return dt;
            }
            if (DateTime.TryParse(text, CultureInfo.GetCultureInfo("zh-CN"), DateTimeStyles.AssumeLocal, out dt))
            {
                return dt;
            }

            throw new CellParseException("TypeMismatch", $"无法解析的日期「{text}」。建议格式：yyyy-MM-dd 或 yyyy-MM-dd HH:mm:ss");
        }
    }

    /// <summary>
    /// 单元格解析异常。Writer 会捕获并把它作为"单元格级错误"返回，而不是冒泡成整批 500。
    /// </summary>
    public class CellParseException : Exception
    {
        /// <summary>
        /// Holds the failure category; every throw in CellValueConverter uses "TypeMismatch".
        /// </summary>
        public string ErrorType { get; }
        public CellParseException(string errorType, string message) : base(message)
        {
            ErrorType = errorType;
        }
    }
}
