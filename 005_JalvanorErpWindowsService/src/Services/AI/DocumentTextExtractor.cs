/*
 * Turns documents into plain text and splits text into overlapping chunks. ExtractText picks a
 * reader by file extension: OpenXML for Word, ClosedXML for Excel, PdfPig for PDF, and a direct
 * UTF-8 read for plain-text types. ChunkText works on any string on its own.
 */
using System.Text;
using DocumentFormat.OpenXml.Packaging;
using ClosedXML.Excel;
using UglyToad.PdfPig;

namespace Jalvanor.Erp.Windows.Service.Services.AI
{
    /// <summary>
    /// 文档文本提取工具类。
    /// 从 .docx / .pdf / .xlsx / .txt 文件中提取纯文本。
    /// </summary>
    public static class DocumentTextExtractor
    {
        public static string ExtractText(string filePath)
        {
            // Lowercasing makes the match case-insensitive. A file with no extension, or a type
            // such as .doc or .xls, throws NotSupportedException.
            var ext = Path.GetExtension(filePath).ToLowerInvariant();
            return ext switch
            {
                ".docx" => ExtractFromWord(filePath),
                ".xlsx" => ExtractFromExcel(filePath),
                ".pdf" => ExtractFromPdf(filePath),
                ".txt" or ".csv" or ".md" => File.ReadAllText(filePath, Encoding.UTF8),
                _ => throw new NotSupportedException($"不支持的文件类型: {ext}")
            };
        }

        /// <summary>
        /// 从 Word (.docx) 提取纯文本（含表格）。
        /// </summary>
        private static string ExtractFromWord(string filePath)
        {
            // The file is opened read-only. Only direct children of the body are read, and all
            // paragraphs come before all tables, so table text follows the body text wherever the
            // table sits.
            using var document = WordprocessingDocument.Open(filePath, false);
            var body = document.MainDocumentPart?.Document?.Body;
            if (body == null) return "";

            var sb = new StringBuilder();
            foreach (var paragraph in body.Elements<DocumentFormat.OpenXml.Wordprocessing.Paragraph>())
            {
                var text = paragraph.InnerText;
                if (!string.IsNullOrWhiteSpace(text))
                    sb.AppendLine(text);
            }

            foreach (var table in body.Elements<DocumentFormat.OpenXml.Wordprocessing.Table>())
            {
                foreach (var row in table.Elements<DocumentFormat.OpenXml.Wordprocessing.TableRow>())
                {
                    // Empty cells are dropped before joining, so values can shift left of their
                    // columns. A row with no text still adds an empty line.
                    var cells = row.Elements<DocumentFormat.OpenXml.Wordprocessing.TableCell>()
                        .Select(c => c.InnerText.Trim())
                        .Where(t => !string.IsNullOrEmpty(t));
                    sb.AppendLine(string.Join(" | ", cells));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// 从 Excel (.xlsx) 提取纯文本（所有工作表）。
        /// </summary>
        private static string ExtractFromExcel(string filePath)
        {
            using var workbook = new XLWorkbook(filePath);
            var sb = new StringBuilder();

            foreach (var sheet in workbook.Worksheets)
            {
                // The header line is written even for an empty sheet, which then goes to the next
                // sheet without the blank separator line.
                sb.AppendLine($"[工作表: {sheet.Name}]");
                var range = sheet.RangeUsed();
                if (range == null) continue;

                foreach (var row in range.Rows())
                {
                    var cells = row.Cells()
                        .Select(c => c.GetFormattedString())
                        .Where(t => !string.IsNullOrWhiteSpace(t));
                    var line = string.Join(" | ", cells);
                    if (!string.IsNullOrWhiteSpace(line))
                        sb.AppendLine(line);
                }

                sb.AppendLine();
            }

            return sb.ToString();
        }

        /// <summary>
        /// 从 PDF 提取纯文本。
        /// </summary>
        private static string ExtractFromPdf(string filePath)
        {
            using var document = PdfDocument.Open(filePath);
            var sb = new StringBuilder();

            foreach (var page in document.GetPages())
            {
                var text = page.Text;
                if (!string.IsNullOrWhiteSpace(text))
                {
                    sb.AppendLine(text);
                    sb.AppendLine();
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// 将文本按固定大小分块。重叠区域用于保留上下文。
        /// </summary>
        public static string[] ChunkText(string text, int chunkSize = 500, int overlap = 100)
        {
            if (string.IsNullOrWhiteSpace(text))
                return Array.Empty<string>();

            var chunks = new List<string>();
            // The start moves by chunkSize minus overlap, so chunkSize must be larger than overlap
            // for the loop to advance. With the defaults and 1000 characters, starts are 0, 400
            // and 800, giving ranges 0–499, 400–899 and 800–999.
            for (int i = 0; i < text.Length; i += chunkSize - overlap)
            {
                var len = Math.Min(chunkSize, text.Length - i);
                // Trimming can make a chunk shorter than chunkSize, and whitespace-only windows
                // are dropped.
                var chunk = text.Substring(i, len).Trim();
                if (!string.IsNullOrWhiteSpace(chunk))
                    chunks.Add(chunk);
            }
            return chunks.ToArray();
        }
    }
}
