/*
 * Turns a rendered receipt into one ESC/POS byte array. Build resets the printer, then walks
 * render.Lines and, based on each line's Type string, emits alignment and style commands followed
 * by text, a Code128 barcode or a QR code. Unrecognised types emit nothing. After the lines it
 * optionally feeds paper, cuts, and pulses the cash drawer, in that order. All output goes through
 * small helpers onto one MemoryStream, and text uses the single encoding chosen by
 * GetChineseEncoding.
 */
using System.IO;
using System.Text;
using Jalvanor.Erp.Models.Dtos.Print;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Helpers
{
    /// <summary>
    /// 将 ReceiptRenderResultDto 转换为标准 ESC/POS 字节流。
    ///
    /// 字节编码说明：
    ///   文本使用 GB18030，后备 936 / ASCII
    ///   barcode → Code128 GS k 73
    ///   qrcode  → GS ( k QR Code Model 2
    /// </summary>
    public static class EscPosBuilder
    {
        /// <summary>
        /// ESC and GS prefix the printer commands below. LF prints the buffered line and advances
        /// the paper.
        /// </summary>
        private const byte ESC = 0x1B;
        private const byte GS  = 0x1D;
        private const byte LF  = 0x0A;

        public static byte[] Build(ReceiptRenderResultDto render)
        {
            // A null render yields an empty array, not even the reset command.
            if (render == null) return new byte[0];

            // Resolved once per build and reused for every text line and QR payload.
            var enc = GetChineseEncoding();
            using (var ms = new MemoryStream())
            {
                // 初始化打印机
                Write(ms, new[] { ESC, (byte)'@' });

                // A null Lines list still produces the reset and the trailing feed, cut and drawer
                // commands.
                foreach (var line in render.Lines ?? new System.Collections.Generic.List<ReceiptLineDto>())
                {
                    switch (line.Type)
                    {
                        case "separator":
                            SetStyle(ms, bold: false, doubleHeight: false);
                            SetAlign(ms, "left");
                            // The rule's width follows CharsPerLine with a minimum of one dash;
                            // for example, 32 gives 32 dashes. Style and alignment are reset first
                            // so the rule is never bold or tall.
                            WriteText(ms, enc, new string('-', System.Math.Max(1, render.CharsPerLine)));
                            break;

                        case "blank":
                            // A bare LF gives an empty line without changing the current style or
                            // alignment.
                            Write(ms, new[] { LF });
                            break;

                        case "text":
                            SetAlign(ms, "left");
                            SetStyle(ms, line.Bold, line.DoubleHeight);
                            WriteText(ms, enc, line.Text ?? string.Empty);
                            // 每行打印后必须重置样式，防止字符残影(鬼影重叠问题)
                            SetStyle(ms, false, false);
                            break;

                        case "barcode":
                            SetAlign(ms, "center");
                            // Alignment returns to left afterwards so the next line is not
                            // centred. Blank barcode text still emits both alignment commands.
                            WriteCode128(ms, line.Text);
                            SetAlign(ms, "left");
                            break;

                        case "qrcode":
                            SetAlign(ms, "center");
                            WriteQrCode(ms, line.Text, enc);
                            SetAlign(ms, "left");
                            break;

                        case "logo":
                            // 当前退化为空行兜底，保证不影响后续排版与传输稳定。
                            Write(ms, new[] { LF });
                            break;
                    }
                }

                // 走纸
                if (render.FeedLines > 0)
                    Write(ms, new byte[] { ESC, (byte)'d', (byte)System.Math.Min(255, render.FeedLines) });

                // 切纸
                if (render.AutoCut)
                    Write(ms, new byte[] { GS, (byte)'V', 0x42, 0x00 });

                // 弹钱箱
                if (render.OpenCashDrawer)
                    Write(ms, new byte[] { 0x1B, (byte)'p', 0x00, 0x19, 0xFA });

                // The whole sequence is returned as one array; the stream is disposed by the using
                // block.
                return ms.ToArray();
            }
        }

        // ---------- 内部工具 ----------

        private static Encoding GetChineseEncoding()
        {
            // GB18030 兼容中文且包含生僻字，打印机固件通用
            // .NET (Core) serves GB18030 / 936 only once the code-pages provider is registered.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // Falls back to code page 936 and then to ASCII, which replaces every Chinese
            // character with '?'.
            try { return Encoding.GetEncoding("GB18030"); }
            catch { }
            try { return Encoding.GetEncoding(936); }
            catch { }
            return Encoding.ASCII;
        }

        private static void Write(Stream s, params byte[] bytes)
        {
            s.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Each text line ends with LF, so even an empty string prints as a blank line.
        /// </summary>
        private static void WriteText(Stream s, Encoding enc, string text)
        {
            var bytes = enc.GetBytes(text);
            s.Write(bytes, 0, bytes.Length);
            s.WriteByte(LF);
        }

        private static void SetAlign(Stream s, string align)
        {
            // Any value other than "center" or "right", including null, maps to left (0).
            byte n = align == "center" ? (byte)1
                   : align == "right"  ? (byte)2
                   : (byte)0;
            Write(s, new byte[] { ESC, (byte)'a', n });
        }

        private static void SetStyle(Stream s, bool bold, bool doubleHeight)
        {
            // ESC E toggles emphasis. GS ! sets 0x01 for double height only and 0x00 for normal
            // size.
            Write(s, new byte[] { ESC, (byte)'E', (byte)(bold ? 1 : 0) });
            Write(s, new byte[] { GS, (byte)'!', (byte)(doubleHeight ? 0x01 : 0x00) });
        }

        // ---------- Code128 条形码 ----------

        /// <summary>
        /// GS k 73 Code128，使用 Code B 字符集。
        /// </summary>
        private static void WriteCode128(Stream s, string data)
        {
            // Blank data prints nothing, not even the barcode setup commands.
            if (string.IsNullOrWhiteSpace(data)) return;

            // These set bar height, module width and the position of the human-readable text
            // before the barcode is sent.
            Write(s, new byte[] { GS, (byte)'h', 0x3C });
            Write(s, new byte[] { GS, (byte)'w', 0x02 });
            Write(s, new byte[] { GS, (byte)'H', 0x00 });

            // The "{B" prefix selects Code B inside the data, and the length byte counts it; for
            // example, "12345" becomes 7 bytes. Non-ASCII characters turn into '?'.
            var dataBytes = Encoding.ASCII.GetBytes("{B" + data);
            // Past 255 bytes the length no longer fits in one byte, so the barcode is skipped
            // after the setup commands have already been written.
            if (dataBytes.Length > 255) return; // 超出 Code128 长度限制

            Write(s, new byte[] { GS, (byte)'k', 0x49, (byte)dataBytes.Length });
            s.Write(dataBytes, 0, dataBytes.Length);
            s.WriteByte(LF);
        }

        // ---------- QR Code（GS ( k Model 2） ----------

        private static void WriteQrCode(Stream s, string data, Encoding enc)
        {
            if (string.IsNullOrWhiteSpace(data)) return;

            var dataBytes = enc.GetBytes(data);
            // GS ( k: pL pH (dataBytes.Length + 3) 49 80 0x30  store data
            int storeLen = dataBytes.Length + 3;
            // Above 65535 the length cannot fit in pL and pH, so no QR commands are written.
            if (storeLen > 65535) return;

            // 模型 2，点大小 5，启用纠错级别 M
            Write(s, new byte[] { GS, (byte)'(', (byte)'k', 0x04, 0x00, 0x31, 0x41, 0x32, 0x00 }); // store config
            Write(s, new byte[] { GS, (byte)'(', (byte)'k', 0x03, 0x00, 0x31, 0x43, 0x05 });             // size 5
            Write(s, new byte[] { GS, (byte)'(', (byte)'k', 0x03, 0x00, 0x31, 0x45, 0x31 });             // EC level M
            Write(s, new byte[] { GS, (byte)'(', (byte)'k',
                                  (byte)(storeLen & 0xFF), (byte)((storeLen >> 8) & 0xFF),
                                  0x31, 0x50, 0x30 });
            s.Write(dataBytes, 0, dataBytes.Length);
            // The print function acts only on data already stored, so it must follow the store
            // command.
            Write(s, new byte[] { GS, (byte)'(', (byte)'k', 0x03, 0x00, 0x31, 0x51, 0x30 }); // print qr

            s.WriteByte(LF);
        }
    }
}
