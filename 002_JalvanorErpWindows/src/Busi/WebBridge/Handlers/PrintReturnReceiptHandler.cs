/*
 * Prints a sales-return receipt from web-bridge data using a FastReport template. Requests without
 * a return order number are rejected first. After that, the code enters native dialog mode if the
 * host supports it, asks for the module's default template name and keeps the fixed fallback if
 * that fails, then loads the template. It binds one header row and the item rows as two data
 * sources, then prints. Every failure path returns Printed = false instead of throwing, and the
 * finally block leaves dialog mode whether printing worked or not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Jalvanor.Erp.CommonUtils.Logging;
using FastReport;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.ShellApi;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Windows.Busi.WebApi.Requests;
using Jalvanor.Erp.Windows.Busi.WebBridge.Helpers;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    public class PrintReturnReceiptHandler : WebBridgeActionHandler<PrintReturnReceiptInput, PrintReturnReceiptResult>
    {
        /// <summary>
        /// Fallback template file name. It is used when the default-template lookup throws, finds
        /// nothing, or returns a blank name.
        /// </summary>
        private const string DefaultTemplateFileName = "退货小票.frx";
        private static readonly string ReturnReceiptModuleName = ConstDefinition.PrintTemplateModuleSaleReturnReceipt;

        public override string ActionName => BridgeActions.PrintReturnReceipt;

        protected override PrintReturnReceiptResult Handle(PrintReturnReceiptInput input, IShellHost owner)
        {
            var logger = AppLoggerFactory.Logger;
            // Uses input?. so this log line cannot throw before the null check below.
            logger.Info("PosPrint", $"退货小票打印: ReturnNo={input?.ReturnOrderNo}, OriginalNo={input?.OriginalOrderNo}");

            // A return order number is required. Without one, nothing is printed and dialog mode
            // is never entered.
            if (input == null || string.IsNullOrWhiteSpace(input.ReturnOrderNo))
            {
                logger.Warning("PosPrint", "退货单号为空，跳过打印");
                return new PrintReturnReceiptResult { Printed = false };
            }

            // 进入原生对话框模式，结束后退出
            var dialogHost = owner as INativeDialogHost;
            // Owners that are not INativeDialogHost skip dialog mode, and the finally block skips
            // the exit call the same way. Entering before the try lets ExitNativeDialogMode pair
            // with it on every path out, including the early return for a missing template.
            dialogHost?.EnterNativeDialogMode();
            try
            {
                // 查询默认打印模板文件名，失败时使用兜底模板
                string templateFileName = DefaultTemplateFileName;
                // The lookup has its own try so that a failing request only falls back to the
                // default file name. It does not abort the print through the outer catch.
                try
                {
                    var templateInfo = new GetDefaultPrintTemplateRequest().Execute(new ShellPrintTemplateInput
                    {
                        ModuleName = ReturnReceiptModuleName
                    });
                    if (templateInfo != null && templateInfo.Found && !string.IsNullOrWhiteSpace(templateInfo.TemplateFileName))
                        templateFileName = templateInfo.TemplateFileName;
                }
                catch (Exception ex)
                {
                    logger.Warning("PosPrint", $"查询退货小票默认模板失败，使用兜底模板: {ex.Message}");
                }

                // A null path means the template file was not found. The user gets a modal
                // warning, and the caller receives Printed = false.
                var templatePath = ReportDataBindHelper.GetTemplatePath(templateFileName);
                if (templatePath == null)
                {
                    logger.Warning("PosPrint", $"未找到退货小票模板文件: {templateFileName}");
                    MessageBox.Show("未找到退货小票打印模板: " + templateFileName, "提示",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return new PrintReturnReceiptResult { Printed = false };
                }

                // using disposes the report even though the method returns from inside the block.
                using (var report = new Report())
                {
                    ReportDataBindHelper.InitReportLanguage(report);
                    report.Load(templatePath);

                    // A blank PrinterName leaves the printer setting of the loaded report as it
                    // is.
                    if (!string.IsNullOrWhiteSpace(input.PrinterName))
                        report.PrintSettings.Printer = input.PrinterName;

                    // Null Items becomes an empty list, so ItemCount is 0, TotalQuantity sums to
                    // 0, and the detail source binds with no rows.
                    var items = input.Items ?? new List<ReturnReceiptItemDto>();
                    // RefundMethodsText puts one refund method per line, joined with CRLF and
                    // formatted with N2. For example, {Cash, 12.5} and {Card, 30} become "Cash
                    // ¥12.50" and "Card  ¥30.00". A null RefundMethods list gives an empty string.
                    var main = new ReturnReceiptMainDto
                    {
                        StoreName = input.StoreName ?? string.Empty,
                        ReturnOrderNo = input.ReturnOrderNo ?? string.Empty,
                        OriginalOrderNo = input.OriginalOrderNo ?? string.Empty,
                        ReturnReason = input.ReturnReason ?? string.Empty,
                        CashierName = input.CashierName ?? string.Empty,
                        ReturnTime = input.ReturnTime,
                        TotalRefund = input.TotalRefund,
                        ItemCount = items.Count,
                        TotalQuantity = items.Sum(i => i.Qty),
                        RefundMethodsText = string.Join("\r\n",
                            (input.RefundMethods ?? new List<ReturnReceiptRefundDto>())
                                .Select(r => $"{r.Name}  ¥{r.Amount:N2}")),
                        TraceCodesText = input.TraceCodesText ?? string.Empty
                    };

                    // The header is registered as a one-element list so the template sees a single
                    // row. The dictionary pairs each DTO property name with its Chinese label.
                    ReportDataBindHelper.RegisterDataSource(report, new List<ReturnReceiptMainDto> { main },
                        "主单", "DataMain", "", true, new Dictionary<string, string>
                        {
                            {"StoreName", "门店名"}, {"ReturnOrderNo", "退货单号"}, {"OriginalOrderNo", "原销售单号"},
                            {"ReturnReason", "退货原因"}, {"CashierName", "收银员"}, {"ReturnTime", "退货时间"},
                            {"TotalRefund", "退款金额"}, {"ItemCount", "品种数"}, {"TotalQuantity", "总数量"},
                            {"RefundMethodsText", "退款方式"}, {"TraceCodesText", "追溯码"}
                        });
                    // Item rows are registered with the same call shape as the header, using a
                    // property-to-label map for the detail fields.
                    ReportDataBindHelper.RegisterDataSource(report, items,
                        "明细", "DataDetails", "", false, new Dictionary<string, string>
                        {
                            {"GoodName", "商品名称"}, {"Spec", "规格"}, {"BatchNo", "批号"},
                            {"UsefulDate", "有效期"}, {"Qty", "数量"}, {"Price", "单价"}, {"Amount", "金额"}
                        });

                    // Any exception from Print or from an earlier step lands in the outer catch,
                    // which logs it and returns Printed = false.
                    report.Print();
                    logger.Info("PosPrint", "退货小票打印完成");
                    return new PrintReturnReceiptResult { Printed = true };
                }
            }
            catch (Exception ex)
            {
                logger.Error("PosPrint", $"退货小票打印异常: {ex.Message}", ex);
                return new PrintReturnReceiptResult { Printed = false };
            }
            finally
            {
                dialogHost?.ExitNativeDialogMode();
            }
        }
    }
}
