/*
 * Answers the local-printer query with the name of every installed printer and the Windows default
 * printer. An enumeration failure is swallowed, so the caller gets whatever names were collected
 * before the error.
 */
using Jalvanor.Erp.Models.WebBridge;
using System.Drawing.Printing;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    /// <summary>
    /// 返回当前 POS 主机可用打印机列表
    /// </summary>
    public class GetLocalPrintersHandler : WebBridgeActionHandler<EmptyBridgeInput, GetLocalPrintersResult>
    {
        public override string ActionName
        {
            get { return BridgeActions.GetLocalPrinters; }
        }

        protected override GetLocalPrintersResult Handle(EmptyBridgeInput input, IShellHost owner)
        {
            var result = new GetLocalPrintersResult();
            try
            {
                foreach (string printer in PrinterSettings.InstalledPrinters)
                {
                    result.Printers.Add(printer);
                }
                // A new PrinterSettings reports the system default printer. Null becomes an empty
                // string, so this assignment never stores null.
                result.DefaultPrinter = new PrinterSettings().PrinterName ?? string.Empty;
            }
            catch
            {
                // 枚举失败时返回已取得的结果，POS 端仍可继续使用。
            }
            return result;
        }
    }
}
