/*
 * Answers the shift-report print action without producing output: it logs the cashier and shift
 * start, then returns Printed = false for every input, null or not.
 */
using Jalvanor.Erp.CommonUtils.Logging;
using Jalvanor.Erp.Models.WebBridge;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    /// <summary>
    /// PosAction.PrintShiftReport — 交班单打印
    ///
    /// 交班单模板暂未配置：Handle 仅记录日志并返回未打印。
    /// </summary>
    public class PrintShiftReportHandler : WebBridgeActionHandler<PrintShiftReportInput, PrintShiftReportResult>
    {
        public override string ActionName => BridgeActions.PrintShiftReport;

        private const string ShiftReportModuleName = "交班单";

        protected override PrintShiftReportResult Handle(PrintShiftReportInput input, IShellHost owner)
        {
            var logger = AppLoggerFactory.Logger;
            // input?. keeps this log line from throwing when the whole request is null; the null
            // case is handled just after.
            logger.Info("PosPrint", $"交班单打印: Cashier={input?.CashierName}, ShiftStart={input?.ShiftStart}");

            if (input == null)
            {
                logger.Warning("PosPrint", "交班单打印参数为空");
                return new PrintShiftReportResult { Printed = false };
            }

            logger.Info("PosPrint", $"交班单模板尚未配置，跳过打印 (PosId={input.PosId}, Cashier={input.CashierName})");
            return new PrintShiftReportResult { Printed = false };
        }
    }
}
