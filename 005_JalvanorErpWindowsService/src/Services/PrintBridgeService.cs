using Jalvanor.Erp.Models.Dtos.Print;
using Jalvanor.Erp.Models.WebBridge;

namespace Jalvanor.Erp.Windows.Service.Services;

/// <summary>
/// 打印相关的桌面端桥接：报表模板设计器（PrintReport, operation=design）与后台渲染好的小票行打印（PrintReceiptLines）。
/// 不在桌面客户端中运行时抛 WebViewBridgeNotAvailableException；桌面端报告失败时返回 null。
/// </summary>
public class PrintBridgeService
{
    private readonly WebViewBridgeService Bridge;

    public PrintBridgeService(WebViewBridgeService bridge)
    {
        Bridge = bridge;
    }

    /// <summary>打开模块的报表模板设计器。</summary>
    public Task<PrintReportResult?> Design(string moduleName, string templateFileName, List<string>? dataIds, string? printerName)
    {
        // Operation is fixed to "design", so this call always opens the designer. DataIds is never
        // sent as null; an absent list goes as empty.
        return Bridge.CallAsync<PrintReportResult>(BridgeActions.PrintReport, new PrintReportInput
        {
            ModuleName = moduleName,
            TemplateFileName = templateFileName,
            DataIds = dataIds ?? new List<string>(),
            PrinterName = printerName,
            Operation = "design"
        });
    }

    /// <summary>把小票渲染结果送本机打印机。</summary>
    public Task<PrintReceiptLinesResult?> PrintReceiptLines(ReceiptRenderResultDto render)
    {
        return Bridge.CallAsync<PrintReceiptLinesResult>(BridgeActions.PrintReceiptLines, new PrintReceiptLinesInput { Render = render });
    }
}
