/*
 * Handles the daily-report print action but never prints. After logging, both null input and valid
 * input return Printed = false. The web side therefore always receives a not-printed result, and
 * the message says the template is not configured.
 */
using Jalvanor.Erp.CommonUtils.Logging;
using Jalvanor.Erp.Models.WebBridge;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    /// <summary>
    /// POS 日结单打印
    /// </summary>
    public class PrintDailyReportHandler : WebBridgeActionHandler<PrintDailyReportInput, PrintDailyReportResult>
    {
        // 模块名需与「系统设置 → 小票模板」里实际配置的「打印模块」一致。
        private const string DailyReportModuleName = "日结单";

        public override string ActionName
        {
            get { return BridgeActions.PrintDailyReport; }
        }

        protected override PrintDailyReportResult Handle(PrintDailyReportInput input, IShellHost owner)
        {
            var logger = AppLoggerFactory.Logger;
            logger.Info("PosPrint", $"日结单打印: Date={input?.ReportDate}");

            // Null input differs from the normal path only in its warning log. The returned result
            // is the same.
            if (input == null)
            {
                logger.Warning("PosPrint", "日结单打印参数为空");
                return new PrintDailyReportResult { Printed = false };
            }

            // 「日结单」模块的小票模板尚未配置，直接返回未打印，避免产生假的成功态。
            logger.Info("PosPrint", $"{DailyReportModuleName}模板尚未配置，跳过打印");
            return new PrintDailyReportResult { Printed = false };
        }
    }
}
