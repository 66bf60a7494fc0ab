/*
 * Prints a sale receipt for one order number. It requests a rendered receipt from the backend,
 * lets a POS-supplied printer name override the backend's, then passes the render to
 * PrintReceiptLinesHandler.PrintCore. Each failure comes back as Printed = false with an Error
 * text instead of an exception: an empty order number, a request exception, an empty render, or a
 * print failure.
 */
using System;
using System.Collections.Generic;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Windows.Busi.WebApi.Requests;
using AppLoggerFactory = Jalvanor.Erp.CommonUtils.Logging.AppLoggerFactory;
using ReceiptRenderResultDto = Jalvanor.Erp.Models.Dtos.Print.ReceiptRenderResultDto;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    /// <summary>
    /// POS 单张小票打印：按订单号走后台渲染 + 本机打印。
    /// 重打时 IsReprint=true。
    /// </summary>
    public class PrintPosReceiptHandler : WebBridgeActionHandler<PrintPosReceiptInput, PrintPosReceiptResult>
    {
        public override string ActionName
        {
            get { return BridgeActions.PrintPosReceipt; }
        }

        protected override PrintPosReceiptResult Handle(PrintPosReceiptInput input, IShellHost owner)
        {
            var logger = AppLoggerFactory.Logger;
            logger.Info("PosPrint", $"POS小票打印: OrderNo={input?.OrderNo}, Op={input?.Operation}, PosId={input?.PosId}");

            if (input == null || string.IsNullOrWhiteSpace(input.OrderNo))
            {
                logger.Warning("PosPrint", "订单号为空，跳过打印");
                return new PrintPosReceiptResult { Printed = false, Error = "订单号为空" };
            }

            // 重打(reprint) 走 IsReprint=true；首次(print) 是新开单的正式小票。
            bool isReprintFlag = string.Equals((input.Operation ?? "print").Trim(), "reprint", StringComparison.OrdinalIgnoreCase);

            ReceiptRenderResultDto render;
            try
            {
                // The receipt type is fixed to sale, and the single order number is wrapped in a
                // one-element list.
                render = new GetReceiptRenderRequest().Execute(new ReceiptRenderInput
                {
                    OrderNos = new List<string> { input.OrderNo },
                    ReceiptType = ConstDefinition.ReceiptTypeSale,
                    IsReprint = isReprintFlag
                });
            }
            catch (Exception ex)
            {
                logger.Error("PosPrint", "小票渲染请求失败: " + ex.Message, ex);
                return new PrintPosReceiptResult { Printed = false, Error = "获取小票数据失败：" + ex.Message };
            }

            // PrintCore repeats this check, but catching it here returns a message that points at
            // order data and template setup.
            if (render == null || render.Lines == null || render.Lines.Count == 0)
            {
                logger.Warning("PosPrint", "渲染端点无返回内容");
                return new PrintPosReceiptResult { Printed = false, Error = "小票渲染无内容，请检查订单数据与「系统设置 → 小票模板」配置" };
            }

            // POS 端传来的打印机名优先于后台返回的（按终端本机配置）。
            if (!string.IsNullOrWhiteSpace(input.PrinterName))
            {
                // The override is applied before PrintCore. PrintCore still checks that the name
                // is installed and falls back to the default printer if it is not.
                render.PrinterName = input.PrinterName;
            }

            var printed = PrintReceiptLinesHandler.PrintCore(render);
            // A null result or an empty Error is reported with the generic failure text.
            if (printed == null || !printed.Printed)
            {
                return new PrintPosReceiptResult
                {
                    Printed = false,
                    Error = string.IsNullOrWhiteSpace(printed?.Error) ? "小票打印失败" : printed.Error
                };
            }
            return new PrintPosReceiptResult { Printed = true };
        }
    }
}
