/*
 * Turns a list of objects into file bytes, either an Excel workbook or a UTF-8 CSV. A list of
 * field descriptors picks the columns, not the object's own properties. Both export methods narrow
 * those descriptors to the selected names and write a header row of display names. They then read
 * each row's values through a cached, case-insensitive map from property name to PropertyInfo.
 * Excel cells get typed values through SetCellValue, and CSV text passes through FormatValue and
 * CsvEscape. The property map cache is static, so all instances and threads share it under one
 * lock.
 */
using System.Text;
using ClosedXML.Excel;
using Jalvanor.Erp.Models.Common.DataPort;

namespace Jalvanor.Erp.Windows.Service.Services.DataPort
{
    public class DataExportService
    {
        /// <summary>
        /// Keyed by the exported type, so reflection over each T runs once per process; every inner
        /// dictionary compares names case-insensitively.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, System.Reflection.PropertyInfo>> Cache = new();
        private static readonly object Lock = new();

        /// <summary>
        /// 导出为 Excel，第一行为列头（显示名），后续行为数据
        /// </summary>
        public byte[] ExportToExcel<T>(string sheetTitle, List<T> data, List<ImportFieldMeta> fields, HashSet<string>? selectedFieldNames = null) where T : class
        {
            // A null or empty selection exports every field; otherwise columns keep the order of
            // fields, and selected names matching no field are ignored.
            var exportFields = selectedFieldNames is null || selectedFieldNames.Count == 0
                ? fields
                : fields.Where(f => selectedFieldNames.Contains(f.FieldName)).ToList();

            using var workbook = new XLWorkbook();
            // A null or empty title falls back to "Sheet1".
            var sheet = workbook.Worksheets.Add(string.IsNullOrEmpty(sheetTitle) ? "Sheet1" : sheetTitle);

            // 表头
            for (var c = 0; c < exportFields.Count; c++)
            {
                var f = exportFields[c];
                var cell = sheet.Cell(1, c + 1);
                cell.Value = f.DisplayName;
                cell.Style.Font.Bold = true;
                cell.Style.Fill.BackgroundColor = XLColor.FromArgb(0xE8, 0xF4, 0xF8);
                cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;

                // 估算列宽
                var width = Math.Max(f.DisplayName.Length * 2.5, 12);
                // Width is 2.5 per header character, kept between 12 and 30: a 4-character name
                // gives 10, raised to 12; 20 characters give 50, capped at 30.
                sheet.Column(c + 1).Width = Math.Min(width, 30);
            }

            var map = GetPropertyMap(typeof(T));
            var row = 2;
            foreach (var item in data)
            {
                for (var c = 0; c < exportFields.Count; c++)
                {
                    var f = exportFields[c];
                    // A field with no readable property on T, or a null value, leaves its cell
                    // blank but keeps its column position, so later columns do not shift.
                    if (!map.TryGetValue(f.FieldName, out var prop)) continue;
                    var val = prop.GetValue(item);
                    if (val == null) continue;

                    var cell = sheet.Cell(row, c + 1);
                    SetCellValue(cell, val, f);
                }
                // The row advances for every item, even one whose cells were all skipped, so each
                // item occupies its own row.
                row++;
            }

            // 冻结首行
            sheet.SheetView.FreezeRows(1);

            using var ms = new MemoryStream();
            workbook.SaveAs(ms);
            // The workbook is saved to memory before the using scope disposes it, and the bytes
            // are returned.
            return ms.ToArray();
        }

        /// <summary>
        /// 导出为 CSV（UTF-8 BOM，Excel 可直接打开）
        /// </summary>
        public byte[] ExportToCsv<T>(List<T> data, List<ImportFieldMeta> fields, HashSet<string>? selectedFieldNames = null) where T : class
        {
            var exportFields = selectedFieldNames is null || selectedFieldNames.Count == 0
                ? fields
                : fields.Where(f => selectedFieldNames.Contains(f.FieldName)).ToList();

            var sb = new StringBuilder();

            // 表头
            sb.AppendLine(string.Join(",", exportFields.Select(f => CsvEscape(f.DisplayName))));

            var map = GetPropertyMap(typeof(T));
            foreach (var item in data)
            {
                var values = new List<string>(exportFields.Count);
                foreach (var f in exportFields)
                {
                    // An empty value stands in for a missing property, so every line has as many
                    // columns as the header.
                    if (!map.TryGetValue(f.FieldName, out var prop))
                    {
                        values.Add("");
                        continue;
                    }
                    var val = prop.GetValue(item);
                    values.Add(CsvEscape(FormatValue(val, f)));
                }
                sb.AppendLine(string.Join(",", values));
            }

            // Encoding.UTF8.GetBytes emits no preamble, so the BOM is prepended by hand.
            var bom = new byte[] { 0xEF, 0xBB, 0xBF };
            var content = Encoding.UTF8.GetBytes(sb.ToString());
            var result = new byte[bom.Length + content.Length];
            Buffer.BlockCopy(bom, 0, result, 0, bom.Length);
            Buffer.BlockCopy(content, 0, result, bom.Length, content.Length);
            return result;
        }

        private static string CsvEscape(string? s)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;
            // Values with a comma, quote or line break are wrapped in quotes with inner quotes
            // doubled: He said "hi" becomes "He said ""hi""".
            if (s.Contains(",") || s.Contains("\"") || s.Contains("\n") || s.Contains("\r"))
                return "\"" + s.Replace("\"", "\"\"") + "\"";
            return s;
        }

        private static string FormatValue(object? v, ImportFieldMeta meta)
        {
            if (v == null) return string.Empty;

            // 日期类型格式化
            if (v is DateTime dt)
            {
                // DateTime.MinValue is treated as no date and prints empty; a value at exactly
                // midnight prints as date only.
                if (dt == DateTime.MinValue) return string.Empty;
                return dt.TimeOfDay == TimeSpan.Zero
                    ? dt.ToString("yyyy-MM-dd")
                    : dt.ToString("yyyy-MM-dd HH:mm:ss");
            }

            // 布尔类型
            if (v is bool b) return b ? "是" : "否";

            // 数值类型
            if (v is decimal dec) return dec.ToString("0.####");
            // "0.####" keeps at most four decimals and drops trailing zeros: 1.50000 gives 1.5,
            // 2.123456 gives 2.1235.
            if (v is double dbl) return dbl.ToString("0.####");

            // 枚举 → 显示名
            if (meta.IsEnum && meta.EnumValues != null)
            {
                // The value is matched by integer against EnumValues, taking the first pair that
                // matches; with no match, kv is the default pair with a null key, so the code
                // falls through to ToString.
                var intVal = Convert.ToInt32(v);
                var kv = meta.EnumValues.FirstOrDefault(kv => kv.Value == intVal);
                if (!string.IsNullOrEmpty(kv.Key))
                    return kv.Key;
            }

            return v.ToString() ?? string.Empty;
        }

        private static void SetCellValue(IXLCell cell, object value, ImportFieldMeta meta)
        {
            switch (value)
            {
                case string s:
                    cell.Value = s;
                    break;
                // This guarded case must precede the plain int case, or enum-coded ints would be
                // written as numbers instead of display names.
                case int ei when meta.IsEnum && meta.EnumValues != null:
                    cell.Value = FormatValue(ei, meta);
                    break;
                case int i:
                    cell.Value = i;
                    break;
                case long l:
                    cell.Value = l;
                    break;
                case decimal d:
                    // Converted to double so the cell holds a number rather than text.
                    cell.Value = (double)d;
                    break;
                case double dbl:
                    cell.Value = dbl;
                    break;
                case float f:
                    cell.Value = f;
                    break;
                case bool bl:
                    // Booleans become the same text labels the CSV path writes.
                    cell.Value = bl ? "是" : "否";
                    break;
                case DateTime dt:
                    if (dt == DateTime.MinValue)
                        cell.Value = string.Empty;
                    else
                    {
                        cell.Value = dt;
                        // The cell format mirrors FormatValue's choice between date only and date
                        // with time.
                        cell.Style.NumberFormat.Format = dt.TimeOfDay == TimeSpan.Zero
                            ? "yyyy-mm-dd" : "yyyy-mm-dd hh:mm:ss";
                    }
                    break;
                case Guid g:
                    cell.Value = g.ToString();
                    break;
                default:
                    // True enum values are looked up by integer value, and the enum's own name is
                    // used when no display name matches.
                    if (value.GetType().IsEnum && meta.IsEnum && meta.EnumValues != null)
                    {
                        var intVal = Convert.ToInt32(value);
                        var kv = meta.EnumValues.FirstOrDefault(kv => kv.Value == intVal);
                        cell.Value = string.IsNullOrEmpty(kv.Key) ? value.ToString() : kv.Key;
                    }
                    else
                    {
                        cell.Value = value.ToString();
                    }
                    break;
            }
        }

        private static Dictionary<string, System.Reflection.PropertyInfo> GetPropertyMap(Type t)
        {
            lock (Lock)
            {
                if (Cache.TryGetValue(t, out var d))
                    return d;

                // Grouping ignores case, so properties differing only by case, or redeclared in a
                // derived class, collapse to one entry. The one declared deepest in the hierarchy
                // wins, for example a derived class's redeclaration over its base's.
                d = t.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
                     .Where(p => p.CanRead)
                     .GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                     .ToDictionary(
                         g => g.Key,
                         g => g
                             .OrderByDescending(p => InheritanceDepth(p.DeclaringType))
                             .First(),
                         StringComparer.OrdinalIgnoreCase);

                Cache[t] = d;
                return d;
            }
        }

        /// <summary>
        /// Counts the type and all its ancestors: object gives 1, and a class deriving directly
        /// from object gives 2.
        /// </summary>
        private static int InheritanceDepth(Type? t)
        {
            int depth = 0;
            while (t != null)
            {
                depth++;
                t = t.BaseType;
            }
            return depth;
        }
    }
}
