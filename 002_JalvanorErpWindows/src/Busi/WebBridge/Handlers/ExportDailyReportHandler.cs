/*
 * Handles the ExportDailyReport bridge action by logging the request, rejecting a null input, and
 * showing a save-file dialog for an .xlsx target named after the report date. While the dialog is
 * open, the owner is switched into native-dialog mode when it supports that interface. Any
 * exception is logged and turned into a result with Exported false.
 */
using System;
using Jalvanor.Erp.CommonUtils.Logging;
using Jalvanor.Erp.Models.Common.Logging;
using Jalvanor.Erp.Models.WebBridge;
using SysFolderDialog = System.Windows.Forms.FolderBrowserDialog;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    /// <summary>
    /// POS 收银终端 — 日结报表导出（预留 Excel 导出）
    /// </summary>
    public class ExportDailyReportHandler : WebBridgeActionHandler<ExportDailyReportInput, ExportDailyReportResult>
    {
        public override string ActionName => BridgeActions.ExportDailyReport;

        /// <summary>
        /// 弹出保存对话框选择导出位置；Excel 导出尚未实现，始终返回未导出
        /// </summary>
        protected override ExportDailyReportResult Handle(ExportDailyReportInput input, IShellHost owner)
        {
            IAppLogger logger = AppLoggerFactory.Logger;
            logger.Info("PosExport",
                $"日结导出: Date={input?.ReportDate}", null);

            // The entry log above uses input?. so a null input is still logged before this check
            // returns.
            if (input == null)
            {
                logger.Warning("PosExport", "日结导出参数为空", null);
                return new ExportDailyReportResult { Exported = false };
            }

            try
            {
                // 进入原生对话框模式
                var host = owner as INativeDialogHost;
                // Owners without the native-dialog interface get the dialog with no mode switch,
                // and the finally block leaves the mode even if the dialog throws.
                if (host != null) host.EnterNativeDialogMode();
                try
                {
                using (var dialog = new System.Windows.Forms.SaveFileDialog())
                {
                    dialog.Filter = "Excel 文件 (*.xlsx)|*.xlsx";
                    // The date is formatted as yyyyMMdd: four-digit year, then two-digit month and
                    // day.
                    dialog.FileName = $"日结报表_{input.ReportDate:yyyyMMdd}.xlsx";
                    dialog.Title = "导出日结报表";

                    // Cancelling or closing the dialog returns Exported false without writing
                    // anything.
                    if (dialog.ShowDialog(owner) != System.Windows.Forms.DialogResult.OK)
                        return new ExportDailyReportResult { Exported = false };

                    logger.Info("PosExport", "Excel 导出功能尚未实现", null);
                    return new ExportDailyReportResult { Exported = false };
                }
                }
                finally { if (host != null) host.ExitNativeDialogMode(); }
            }
            catch (Exception ex)
            {
                logger.Error("PosExport", $"日结导出异常: {ex.Message}", ex, null);
                return new ExportDailyReportResult { Exported = false };
            }
        }
    }
}
