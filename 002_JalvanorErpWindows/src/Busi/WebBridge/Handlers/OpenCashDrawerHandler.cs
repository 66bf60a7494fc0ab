/*
 * Opens the cash drawer by sending a fixed raw byte command to the Windows default printer. No
 * other printer is tried. Every outcome comes back as an OpenCashDrawerResult instead of an
 * exception, including a missing default printer, a send failure and any thrown error. Each step
 * is logged under the CashDrawer category.
 */
using System;
using System.Drawing.Printing;
using Jalvanor.Erp.CommonUtils.Logging;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Windows.Busi.WebBridge.Helpers;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    /// <summary>
    /// POS 端请求 Windows 端弹开钱箱
    /// </summary>
    public class OpenCashDrawerHandler : WebBridgeActionHandler<EmptyBridgeInput, OpenCashDrawerResult>
    {
        // 经典 ESC/POS 钱箱指令（RJ11/RJ12 弹钱箱口）：ESC p m t1 t2
        private static readonly byte[] OpenDrawerCommand = new byte[] { 0x1B, 0x70, 0x00, 0x19, 0xFA };

        public override string ActionName
        {
            get { return BridgeActions.OpenCashDrawer; }
        }

        protected override OpenCashDrawerResult Handle(EmptyBridgeInput input, IShellHost owner)
        {
            var logger = AppLoggerFactory.Logger;
            logger.Info("CashDrawer", "收到弹开钱箱请求");
            try
            {
                // Only the default printer is used, so a drawer connected elsewhere cannot be
                // reached through this action.
                string printerName = new PrinterSettings().PrinterName;
                if (string.IsNullOrWhiteSpace(printerName))
                {
                    logger.Warning("CashDrawer", "未找到默认打印机，无法弹开钱箱");
                    return new OpenCashDrawerResult { Opened = false };
                }
                string error;
                bool sent = RawPrinterHelper.SendBytes(printerName, OpenDrawerCommand, "弹开钱箱", out error);
                // On failure both this warning and the info line below are written, so a failed
                // attempt leaves two log entries.
                if (!sent) logger.Warning("CashDrawer", "钱箱指令发送失败: " + error);
                logger.Info("CashDrawer", $"钱箱指令发送: Printer={printerName}, Sent={sent}");
                // Opened only mirrors what SendBytes returned. The drawer's state is never read
                // back.
                return new OpenCashDrawerResult { Opened = sent };
            }
            catch (Exception ex)
            {
                logger.Error("CashDrawer", "弹开钱箱异常: " + ex.Message, ex);
                return new OpenCashDrawerResult { Opened = false };
            }
        }
    }
}
