/*
 * Prints a backend-rendered receipt on a local printer, either as its own bridge action or through
 * the static PrintCore shared with PrintPosReceiptHandler. PrintCore first resolves a printer: the
 * render's printer if it is installed, otherwise the Windows default. Document printers go to
 * GdiReceiptPrinter. Every other printer gets ESC/POS bytes from EscPosBuilder, sent through
 * RawPrinterHelper. Failures and caught exceptions both return Printed = false with an Error
 * message.
 */
using System;
using System.Linq;
using Jalvanor.Erp.Models.Common.Logging;
using Jalvanor.Erp.Models.Dtos.Print;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Windows.Busi.WebBridge.Helpers;
using AppLoggerFactory = Jalvanor.Erp.CommonUtils.Logging.AppLoggerFactory;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    /// <summary>
    /// 把后台渲染好的小票行打印到本机打印机。
    /// 文档打印机走 GDI 渲染，其他小票机走 ESC/POS。
    /// </summary>
    public class PrintReceiptLinesHandler : WebBridgeActionHandler<PrintReceiptLinesInput, PrintReceiptLinesResult>
    {
        public override string ActionName
        {
            get { return BridgeActions.PrintReceiptLines; }
        }

        protected override PrintReceiptLinesResult Handle(PrintReceiptLinesInput input, IShellHost owner)
        {
            // A null input or a null Render reaches PrintCore as null and gets the "nothing to
            // print" result.
            return PrintCore(input?.Render);
        }

        /// <summary>
        /// 把后台渲染结果打印到本机打印机。供小票行打印与 POS 小票打印共用。
        /// </summary>
        public static PrintReceiptLinesResult PrintCore(ReceiptRenderResultDto render)
        {
            var logger = AppLoggerFactory.Logger;
            if (render == null || render.Lines == null || render.Lines.Count == 0)
            {
                logger.Warning("ReceiptPrint", "渲染结果为空，跳过打印");
                return new PrintReceiptLinesResult { Printed = false, Error = "没有可打印的内容" };
            }

            try
            {
                // The resolved name may differ from render.PrinterName, which is left untouched.
                var printerName = ResolvePrinterName(render.PrinterName);
                if (string.IsNullOrWhiteSpace(printerName))
                {
                    logger.Warning("ReceiptPrint", "未找到可用打印机");
                    return new PrintReceiptLinesResult { Printed = false, Error = "本机没有可用的打印机，请先在系统里安装小票打印机" };
                }

                // 文档打印机 → GDI 渲染。
                if (GdiReceiptPrinter.IsDocumentPrinter(printerName))
                {
                    logger.Info("ReceiptPrint", $"文档打印机走 GDI 渲染: 打印机={printerName}, 行数={render.Lines.Count}, 纸宽={render.PaperWidth}mm, 重打={render.IsReprint}");
                    string gdiError;
                    // 不指定模板名。
                    var ok = GdiReceiptPrinter.Print(render, printerName, out gdiError, null);
                    if (!ok)
                    {
                        logger.Error("ReceiptPrint", "GDI 打印失败: " + gdiError);
                        return new PrintReceiptLinesResult { Printed = false, Error = gdiError };
                    }
                    return new PrintReceiptLinesResult { Printed = true };
                }

                // The payload is built once, and the same bytes are sent for each copy.
                var payload = EscPosBuilder.Build(render);
                // CopyCount is clamped to the range 1..5. For example, 0 or -2 gives 1, 8 gives 5,
                // and 3 stays 3.
                var copies = Math.Max(1, Math.Min(5, render.CopyCount));
                logger.Info("ReceiptPrint", $"小票打印: 打印机={printerName}, 行数={render.Lines.Count}, 字节={payload.Length}, 份数={copies}, 纸宽={render.PaperWidth}mm, 重打={render.IsReprint}");
                for (var copy = 0; copy < copies; copy++)
                {
                    string error;
                    // The loop stops at the first failed send, and copies already sent stay
                    // printed. With 3 copies and a failure on the second, one receipt is out and
                    // the error reads "第 2/3 份".
                    if (!RawPrinterHelper.SendBytes(printerName, payload, "小票打印", out error))
                    {
                        logger.Error("ReceiptPrint", $"第 {copy + 1}/{copies} 份打印失败: {error}");
                        // The copy position is added to the message only when more than one copy
                        // was requested.
                        return new PrintReceiptLinesResult { Printed = false, Error = copies > 1 ? $"第 {copy + 1}/{copies} 份打印失败：{error}" : error };
                    }
                }
                return new PrintReceiptLinesResult { Printed = true };
            }
            catch (Exception ex)
            {
                logger.Error("ReceiptPrint", "小票打印异常: " + ex.Message, ex);
                return new PrintReceiptLinesResult { Printed = false, Error = ex.Message };
            }
        }

        /// <summary>
        /// Returns the configured name as given if an installed printer matches it
        /// case-insensitively. Otherwise it returns the Windows default, or null when there is no
        /// default or reading it throws.
        /// </summary>
        private static string ResolvePrinterName(string configured)
        {
            // 1) 优先用后台渲染结果指定的打印机
            if (!string.IsNullOrWhiteSpace(configured) && PrinterExists(configured))
            {
                return configured;
            }
            if (!string.IsNullOrWhiteSpace(configured))
            {
                AppLoggerFactory.Logger.Warning("ReceiptPrint", "配置的打印机不存在，改用系统默认：" + configured);
            }

            // 2) 回退到 Windows 当前默认打印机
            try
            {
                var defaultName = new System.Drawing.Printing.PrinterSettings().PrinterName;
                return string.IsNullOrWhiteSpace(defaultName) ? null : defaultName;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Scans the installed printers one by one with a case-insensitive comparison. An
        /// enumeration exception is treated as "not installed".
        /// </summary>
        private static bool PrinterExists(string name)
        {
            try
            {
                foreach (string p in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
                {
                    if (string.Equals(p, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                // 枚举失败按不存在处理，调用方改用系统默认打印机
            }
            return false;
        }
    }
}
