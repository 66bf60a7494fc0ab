using System;
using System.Drawing;
using System.Drawing.Printing;
using Jalvanor.Erp.Models.Dtos.Print;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Helpers
{
    /// <summary>
    /// 文档打印机（PDF / XPS / OneNote / 传真等虚拟打印机，或默认纸张宽于小票卷纸的普通打印机）
    /// 不认 ESC/POS 指令，小票改用 GDI 按行绘制：按纸宽排版，条码/二维码行印其内容文字。
    /// </summary>
    public static class GdiReceiptPrinter
    {
        /// <summary>
        /// Matching is by substring and ignores case, so any printer whose name contains "pdf" or
        /// "fax" counts as a document printer.
        /// </summary>
        private static readonly string[] VirtualPrinterKeywords = { "PDF", "XPS", "OneNote", "Fax", "传真" };

        /// <summary>
        /// 默认纸宽超过 4 英寸（约 100mm，宽于 80mm 卷纸）或名称是虚拟打印机时视为文档打印机。
        /// </summary>
        public static bool IsDocumentPrinter(string printerName)
        {
            // A blank name is never treated as a document printer.
            if (string.IsNullOrWhiteSpace(printerName))
            {
                return false;
            }

            foreach (var keyword in VirtualPrinterKeywords)
            {
                if (printerName.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }

            try
            {
                var settings = new PrinterSettings { PrinterName = printerName };
                // PaperSize.Width is in hundredths of an inch, so 400 means 4 inches (about 101.6
                // mm); an 80 mm roll is about 315. Any exception while reading the settings also
                // gives false.
                return settings.IsValid && settings.DefaultPageSettings.PaperSize.Width > 400;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 打印成功返回 true；失败返回 false 并给出 error。documentName 为空时作业名为「小票」。
        /// </summary>
        public static bool Print(ReceiptRenderResultDto render, string printerName, out string error, string documentName)
        {
            error = null;
            // "s" gives 8 pt, "l" gives 10 pt, and anything else (null included) gives 9 pt.
            // Double-height fonts are twice that, e.g. 18 pt by default.
            var baseSize = render.FontSize == "s" ? 8f : render.FontSize == "l" ? 10f : 9f;
            // The page handler keeps next between calls, so each page resumes at the first line
            // not yet drawn.
            var next = 0;
            try
            {
                using (var document = new PrintDocument())
                using (var normal = new Font("SimSun", baseSize))
                using (var bold = new Font("SimSun", baseSize, FontStyle.Bold))
                using (var large = new Font("SimSun", baseSize * 2))
                using (var largeBold = new Font("SimSun", baseSize * 2, FontStyle.Bold))
                {
                    document.DocumentName = string.IsNullOrEmpty(documentName) ? "小票" : documentName;
                    document.PrinterSettings.PrinterName = printerName;
                    // The copy count is clamped to 1..5: 0 or a negative count prints one copy,
                    // and 9 prints five.
                    document.PrinterSettings.Copies = (short)Math.Max(1, Math.Min(5, render.CopyCount));
                    // StandardPrintController prints without the progress dialog that the default
                    // WinForms controller shows.
                    document.PrintController = new StandardPrintController();
                    // Resets to the first line at the start of each print run.
                    document.BeginPrint += (s, e) => next = 0;
                    document.PrintPage += (s, e) =>
                    {
                        var area = e.MarginBounds;
                        // 纸宽（mm → 1/100 英寸），不超过可打印宽度
                        var width = Math.Min(area.Width, (int)(render.PaperWidth / 25.4 * 100));
                        float y = area.Top;
                        while (next < render.Lines.Count)
                        {
                            var line = render.Lines[next];
                            var font = line.DoubleHeight ? (line.Bold ? largeBold : large) : (line.Bold ? bold : normal);
                            // A separator is CharsPerLine dashes, at least one. Unknown line types
                            // print as a blank line.
                            var text = line.Type == "separator" ? new string('-', Math.Max(1, render.CharsPerLine))
                                : line.Type == "text" || line.Type == "barcode" || line.Type == "qrcode" ? line.Text ?? string.Empty
                                : string.Empty;
                            var format = new StringFormat
                            {
                                Alignment = line.Type == "barcode" || line.Type == "qrcode" || line.Align == "center" ? StringAlignment.Center
                                    : line.Align == "right" ? StringAlignment.Far : StringAlignment.Near
                            };
                            // Empty text is measured as a space, so a blank line still takes one
                            // line of height.
                            var height = e.Graphics.MeasureString(text.Length == 0 ? " " : text, font, width, format).Height;
                            // A new page starts only when this page already has content. A line
                            // taller than the page is drawn anyway, so the loop cannot request
                            // pages forever.
                            if (y + height > area.Bottom && y > area.Top)
                            {
                                e.HasMorePages = true;
                                return;
                            }

                            e.Graphics.DrawString(text, font, Brushes.Black, new RectangleF(area.Left, y, width, height), format);
                            y += height;
                            next++;
                        }

                        e.HasMorePages = false;
                    };
                    document.Print();
                }

                return true;
            }
            catch (Exception ex)
            {
                error = "GDI 打印失败: " + ex.Message;
                return false;
            }
        }
    }
}
