/*
 * Reads Excel or CSV uploads into header-keyed string rows and writes import template workbooks.
 * ParseExcel uses ExcelDataReader, choosing the CSV reader by the .csv extension, and passes each
 * cell through FormatRawValue so dates and numbers reach business code as stable text.
 * BuildTemplate uses ClosedXML to produce a two-sheet workbook from field metadata. ReadCell
 * applies similar formatting rules to ClosedXML cells. The static constructor registers code-page
 * encodings before any member runs, which the GB18030 fallback for CSV depends on.
 */
using System.Data;
using System.Text;
using ClosedXML.Excel;
using ExcelDataReader;
using Jalvanor.Erp.Models.Common.DataPort;

namespace Jalvanor.Erp.Windows.Service.Services.DataPort;

/// <summary>
/// Excel / CSV 读写工具（复用项目已有的 ClosedXML / ExcelDataReader）
/// </summary>
public static class ExcelHelper
{
    /// <summary>
    /// Runs once before first use; a registration error is swallowed, so a missing provider would
    /// only show when GB18030 is requested.
    /// </summary>
    static ExcelHelper()
    {
        // .NET Core 下必须显式注册 CodePagesEncodingProvider，才能使用 GB18030 等代码页解码中文
        try { Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); } catch { }
    }

    /// <summary>
    /// 解析 Excel（xlsx/xls）或 CSV 文件，返回首行作表头、其余行作数据。
    /// </summary>
    /// <param name="excelStream">流</param>
    /// <param name="fileName">原始文件名（用于判断扩展名）；非 .csv 时按 Excel 处理</param>
    public static (List<string> Headers, List<Dictionary<string, string>> Rows) ParseExcel(Stream excelStream, string? fileName = null)
    {
        // CopyTo reads from the stream's current position, whereas a seekable stream is rewound to
        // the start below.
        if (!excelStream.CanSeek)
        {
            // ExcelDataReader 可能需要多次定位，先复制到可 seek 的 MemoryStream 更稳
            var ms = new MemoryStream();
            excelStream.CopyTo(ms);
            ms.Position = 0;
            excelStream = ms;
        }
        else
        {
            // Rewinding lets a stream that was already read, for example to sniff its type, be
            // parsed from the beginning.
            excelStream.Position = 0;
        }

        // A null or extension-less file name gives an empty extension and takes the Excel path;
        // ".CSV" matches after lowercasing.
        var ext = Path.GetExtension(fileName)?.ToLowerInvariant() ?? string.Empty;
        IExcelDataReader reader;
        try
        {
            if (ext == ".csv")
            {
                var config = new ExcelReaderConfiguration
                {
                    // CSV 无法识别编码时回退为 GB18030
                    FallbackEncoding = Encoding.GetEncoding("GB18030"),
                };
                reader = ExcelReaderFactory.CreateCsvReader(excelStream, config);
            }
            else
            {
                reader = ExcelReaderFactory.CreateReader(excelStream);
            }
        }
        catch (Exception ex)
        {
            // Only the message of the original exception is kept; the exception itself is not
            // attached.
            throw new InvalidOperationException("无法识别的文件格式（仅支持 .xlsx / .xls / .csv）：" + ex.Message);
        }

        using (reader)
        {
            // 读首行作为表头
            if (!reader.Read())
                throw new InvalidOperationException("Excel 文件里没有任何工作表或第 1 行（表头）为空");

            var headers = new List<string>();
            // The header stops at the first blank cell, so columns after a gap are never read.
            for (var ci = 0; ci < reader.FieldCount; ci++)
            {
                var v = reader.GetValue(ci)?.ToString()?.Trim() ?? string.Empty;
                if (string.IsNullOrEmpty(v)) break; // 遇到空单元格即视作表头结束
                headers.Add(v);
            }
            if (headers.Count == 0)
                throw new InvalidOperationException("无法识别的表头行（第 1 行为空）");

            var rows = new List<Dictionary<string, string>>();
            while (reader.Read())
            {
                // Keys are case-insensitive, so headers "Name" and "name" share one entry and the
                // later column overwrites the earlier.
                var raw = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                var hasAnyValue = false;
                for (var i = 0; i < headers.Count; i++)
                {
                    // Rows shorter than the header are padded with empty strings, so every kept
                    // row has every header key.
                    if (i >= reader.FieldCount)
                    {
                        raw[headers[i]] = string.Empty;
                        continue;
                    }
                    var cell = FormatRawValue(reader.GetValue(i));
                    if (!string.IsNullOrEmpty(cell)) hasAnyValue = true;
                    raw[headers[i]] = cell;
                }
                // Rows whose cells are all empty are dropped, so list positions do not match sheet
                // line numbers.
                if (hasAnyValue) rows.Add(raw);
            }

            return (headers, rows);
        }
    }

    /// <summary>
    /// 将 ExcelDataReader 返回的原始值转为业务层能解析的字符串：
    /// DateTime → "yyyy-MM-dd" 或 "yyyy-MM-dd HH:mm:ss"；数字 → 去掉多余小数；其它 ToString 后 Trim
    /// </summary>
    private static string FormatRawValue(object? raw)
    {
        if (raw == null) return string.Empty;
        if (raw is DateTime dt)
        {
            // DateTime.MinValue is treated as an empty cell.
            if (dt == DateTime.MinValue) return string.Empty;
            return dt.TimeOfDay == TimeSpan.Zero ? dt.ToString("yyyy-MM-dd") : dt.ToString("yyyy-MM-dd HH:mm:ss");
        }
        if (raw is bool b) return b ? "true" : "false";
        // For example, 10001.0 becomes "10001" and 3.14159265 becomes "3.1416"; the 1e15 bound
        // keeps the long cast from overflowing and leaves large values formatted as "0.####".
        if (raw is double d) return d == Math.Floor(d) && Math.Abs(d) < 1e15 ? ((long)d).ToString() : d.ToString("0.####");
        if (raw is decimal dec) return dec == Math.Floor(dec) && Math.Abs(dec) < 1e15m ? ((long)dec).ToString() : dec.ToString("0.####");
        if (raw is float f) return f == Math.Floor(f) ? ((long)f).ToString() : f.ToString("0.####");
        if (raw is int i) return i.ToString();
        if (raw is long l) return l.ToString();
        return raw.ToString()?.Trim() ?? string.Empty;
    }

    /// <summary>读取单元格字符串（自动尝试格式化日期为 yyyy-MM-dd，避免日期被解析为浮点数）</summary>
    private static string ReadCell(IXLCell cell)
    {
        // A null or empty cell yields an empty string before its type is inspected.
        if (cell == null || cell.IsEmpty()) return string.Empty;

        var dt = cell.DataType;
        // 优先按实际单元格类型取值，保证数值 / 日期 不会丢格式
        try
        {
            if (dt == XLDataType.DateTime)
            {
                var d = cell.GetDateTime();
                // Midnight values drop the time, so 2024-03-01 00:00 reads as "2024-03-01".
                return d.TimeOfDay == TimeSpan.Zero ? d.ToString("yyyy-MM-dd") : d.ToString("yyyy-MM-dd HH:mm:ss");
            }
            if (dt == XLDataType.Boolean)
            {
                return cell.GetBoolean() ? "true" : "false";
            }
            if (dt == XLDataType.Number)
            {
                var d = cell.GetDouble();
                // 整数不带小数部分，避免 ID 变成 "10001.0"
                return d == Math.Floor(d) && Math.Abs(d) < 1e15 ? ((long)d).ToString() : d.ToString("0.####");
            }
            // Any other data type is read as text and trimmed.
            return cell.GetString().Trim();
        }
        catch
        {
            // 读取类型出错时，回退到格式化字符串，最大程度不因格式异常丢数据
            return cell.GetFormattedString().Trim();
        }
    }

    /// <summary>
    /// 生成导入模板：第 1 行为显示名表头（必填列带 * 前缀），第 2 行为示例值。
    /// 列顺序按传入字段列表顺序排列。
    /// </summary>
    /// <param name="targetTypeDisplay">模板工作表名（如"医院信息"）</param>
    /// <param name="fields">字段元数据</param>
    public static byte[] BuildTemplate(string targetTypeDisplay, List<ImportFieldMeta> fields)
    {
        using var wb = new XLWorkbook();
        // The data sheet is named after targetTypeDisplay, and the same text is repeated on the
        // notes sheet.
        var ws = wb.Worksheets.Add(targetTypeDisplay);

        // 表头行（第 1 行）
        for (var i = 0; i < fields.Count; i++)
        {
            var f = fields[i];
            var cell = ws.Cell(1, i + 1);
            // The "* " prefix marks required columns; width is based on DisplayName alone, without
            // the prefix.
            cell.Value = f.IsRequired ? "* " + f.DisplayName : f.DisplayName;
            cell.Style.Font.Bold = true;
            cell.Style.Fill.BackgroundColor = f.IsRequired ? XLColor.FromArgb(255, 236, 179) : XLColor.FromArgb(232, 244, 248);
            cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            // 列宽按显示名长度自适应
            var width = Math.Max(f.DisplayName.Length * 2.5, 12);
            ws.Column(i + 1).Width = Math.Min(width, 30);

            // 在单元格批注里写字段说明
            if (!string.IsNullOrEmpty(f.Description))
            {
                cell.GetComment().AddText(f.Description);
            }
        }

        // 示例行（第 2 行）：写示例值
        for (var i = 0; i < fields.Count; i++)
        {
            var f = fields[i];
            // Fields without an example leave their row-2 cell blank; since ParseExcel drops blank
            // rows, a row 2 with no examples adds no data.
            if (!string.IsNullOrEmpty(f.Example))
            {
                ws.Cell(2, i + 1).Value = f.Example;
                ws.Cell(2, i + 1).Style.Font.Italic = true;
                ws.Cell(2, i + 1).Style.Font.FontColor = XLColor.Gray;
            }
        }

        // 冻结首行
        ws.SheetView.FreezeRows(1);

        // 第二个 Sheet 写说明
        var notes = wb.Worksheets.Add("说明");
        notes.Cell(1, 1).Value = "导入对象：" + targetTypeDisplay;
        notes.Cell(1, 1).Style.Font.Bold = true;
        notes.Cell(2, 1).Value = "1. 第 1 行为表头，第 2 行起填数据。第 2 行的示例值在导入前请删除。";
        notes.Cell(3, 1).Value = "2. 带 * 的列为必填；其它列可留空。";
        // With no business-key fields, the line ends right after the colon.
        notes.Cell(4, 1).Value = "3. 业务键字段（用于去重判断）：" + string.Join("、", fields.Where(f => f.IsBusinessKey).Select(f => f.DisplayName));
        notes.Cell(5, 1).Value = "4. 日期格式：yyyy-MM-dd 或 yyyy-MM-dd HH:mm:ss";
        notes.Cell(6, 1).Value = "5. 布尔字段：可填 是/否、true/false 或 1/0";
        notes.Cell(7, 1).Value = "6. 导入时可设定冲突策略：跳过 / 覆盖 / 整批中止。";
        notes.Column(1).Width = 100;

        // ToArray copies the saved bytes before the stream is disposed, so the returned array is a
        // complete xlsx file.
        using var ms = new MemoryStream();
        wb.SaveAs(ms);
        return ms.ToArray();
    }
}
