/*
 * Prints, reprints or prints a sale return through the channel, chosen by input.Kind. Before the
 * call, it stores the request's printer name on the GlobalSale instance and its template name in
 * YbReceiptTemplateOverride. Those static fields keep their values across requests, and
 * ResolveReceipt and ResolveReturnReceipt return the stored override or fall back to a
 * caller-supplied default. The para JSON round-trips through the call, and Success reflects only
 * para.Output.Error.
 */
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Models.WebBridge.YbSdk;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    /// <summary>
    /// 桥接级回传票据模板覆盖。
    /// 空串表示沿用调用方传入的默认文件名。
    /// </summary>
    public static class YbReceiptTemplateOverride
    {
        /// <summary>
        /// Written by YbPrintHandler for every request whose kind is not PrintSaleReturn. Empty
        /// means no override.
        /// </summary>
        public static string ReceiptTemplate = string.Empty;
        /// <summary>
        /// Written only for PrintSaleReturn requests.
        /// </summary>
        public static string ReturnReceiptTemplate = string.Empty;

        public static string ResolveReceipt(string defaultFileName)
        {
            // A whitespace-only value counts as no override. With ReceiptTemplate " " and
            // defaultFileName "a", the result is "a".
            if (!string.IsNullOrWhiteSpace(ReceiptTemplate)) return ReceiptTemplate;
            return defaultFileName;
        }

        public static string ResolveReturnReceipt(string defaultFileName)
        {
            // Same fallback as ResolveReceipt, applied to the return-receipt template.
            if (!string.IsNullOrWhiteSpace(ReturnReceiptTemplate)) return ReturnReceiptTemplate;
            return defaultFileName;
        }
    }

    public class YbPrintHandler : WebBridgeActionHandler<YbPrintBridgeInput, YbPrintBridgeResult>
    {
        public override string ActionName => BridgeActions.YbPrint;

        protected override YbPrintBridgeResult Handle(YbPrintBridgeInput input, IShellHost owner)
        {
            var channel = SiChannelFactory.CreateChannel();
            if (channel == null) return new YbPrintBridgeResult { Success = false, ErrorMsg = "无法创建医保 Channel 实例" };
            var para = YbBridgeSerializer.DeserializePara(input.ParaJson);

            // A null Kind is treated as a normal print.
            var kind = input.Kind ?? "Print";

            // 桥接级：请求下发的票据/打印机覆盖，按 kind 分派写入。
            // PrintSaleReturn 写入退货打印机与模板，其余写入普通打印机与模板。
            var gs = GlobalSale.GetInstance();
            if (kind == "PrintSaleReturn")
            {
                // The printer is replaced only when the request names a non-blank one, so a
                // printer set by an earlier request stays in effect.
                if (!string.IsNullOrWhiteSpace(input.PrinterName)) gs.PrintName_YB2 = input.PrinterName;
                // The template is overwritten every time. A null TemplateFileName clears an
                // earlier override back to empty.
                YbReceiptTemplateOverride.ReturnReceiptTemplate = input.TemplateFileName ?? string.Empty;
            }
            else
            {
                // RePrint and any unrecognized kind also land here, so they share the normal
                // printer and template with Print.
                if (!string.IsNullOrWhiteSpace(input.PrinterName)) gs.PrintName_YB = input.PrinterName;
                YbReceiptTemplateOverride.ReceiptTemplate = input.TemplateFileName ?? string.Empty;
            }

            // This runs after the overrides are stored, so anything reading them during the print
            // call sees this request's values.
            switch (kind)
            {
                case "RePrint": channel.RePrint(ref para); break;
                case "PrintSaleReturn": channel.PrintSaleReturn(ref para); break;
                // Any kind other than RePrint and PrintSaleReturn, including misspelled values,
                // prints normally.
                default: channel.Print(ref para); break;
            }
            // No ReturnValue is reported, and whatever the print methods return is not used.
            return new YbPrintBridgeResult
            {
                Success = string.IsNullOrEmpty(para?.Output?.Error),
                ErrorMsg = para?.Output?.Error ?? string.Empty,
                ParaJson = YbBridgeSerializer.SerializePara(para)
            };
        }
    }
}
