/*
 * Defines the message vocabulary between the web front end and the desktop host: BridgeActions
 * holds the action name strings, and the other classes are the request and result payloads sent
 * with those actions, serialized with Newtonsoft.Json. Most payload properties carry JsonProperty
 * attributes that map them to camelCase keys, so the JSON contract lives in those attribute
 * strings rather than in the C# names. Many strings and collections start pre-initialized, so a
 * payload that lacks a key still deserializes to an empty value instead of null. The classes hold
 * no logic; any validation or computation happens in the code that fills or reads them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Jalvanor.Erp.Models.Dtos.Print;

namespace Jalvanor.Erp.Models.WebBridge
{
    /// <summary>
    /// Web 与 Desktop 通讯 action 统一常量。
    /// </summary>
    public static class BridgeActions
    {
        /// <summary>
        /// Each nameof-based action resolves to its own property name, so PrintReport carries the
        /// string "PrintReport"; renaming the property changes the wire value, and both sides must
        /// then agree. These are get-only static properties, not constants, so they cannot serve as
        /// switch case labels and must be compared with equality checks.
        /// </summary>
        public static string PrintReport { get; } = nameof(PrintReport);
        public static string OpenImageFileDialog { get; } = nameof(OpenImageFileDialog);
        public static string InstallMySql { get; } = nameof(InstallMySql);
        public static string RestartWebService { get; } = nameof(RestartWebService);

        /// <summary>
        /// The print actions in this group share their name stems with the PrintPosReceipt,
        /// PrintReceiptLines and PrintReturnReceipt input and result classes further down.
        /// </summary>
        public static string PrintPosReceipt { get; } = nameof(PrintPosReceipt);
        public static string PrintReceiptLines { get; } = nameof(PrintReceiptLines);
        public static string OpenCashDrawer { get; } = nameof(OpenCashDrawer);
        public static string PrintShiftReport { get; } = nameof(PrintShiftReport);
        public static string PrintReturnReceipt { get; } = nameof(PrintReturnReceipt);
        public static string SecondScreenControl { get; } = nameof(SecondScreenControl);

        /// <summary>
        /// The print and export daily-report payloads use the same JSON keys for the fields they
        /// share, as noted at PrintDailyReportInput.
        /// </summary>
        public static string PrintDailyReport { get; } = nameof(PrintDailyReport);
        public static string ExportDailyReport { get; } = nameof(ExportDailyReport);

        /// <summary>
        /// The results of these host queries are GetLocalPosTerminalResult and
        /// GetLocalPrintersResult; only the printer result carries JsonProperty attributes.
        /// </summary>
        public static string GetLocalPosTerminal { get; } = nameof(GetLocalPosTerminal);
        public static string GetLocalPrinters { get; } = nameof(GetLocalPrinters);
        /// <summary>更新 Desktop 侧本地 POS Id 配置。</summary>
        public static string SaveLocalPosId { get; } = nameof(SaveLocalPosId);

        public static string OpenSettings { get; } = nameof(OpenSettings);
        public static string SwitchAccountSet { get; } = nameof(SwitchAccountSet);

        /// <summary>
        /// 桥接 action：打开自定义参数的注册窗口（弹窗模式）
        /// </summary>
        public static string OpenRegisterPopup { get; } = nameof(OpenRegisterPopup);

        /// <summary>更新：查询最新版本及当前版本。</summary>
        public static string CheckUpdate { get; } = nameof(CheckUpdate);
        /// <summary>更新：开始下载并安装更新。</summary>
        public static string StartUpdate { get; } = nameof(StartUpdate);

        // ⭐⭐⭐ 医保相关 Action ⭐⭐⭐
        public static string YbPost { get; } = "yb.post";
        /// <summary>
        /// Unlike the nameof actions above, the yb group uses hand-written lowercase dotted
        /// literals, so the wire value differs from the property name; for example YbReadYBCardV2
        /// sends "yb.readYBCard.v2". Renaming one of these properties leaves its wire value
        /// unchanged.
        /// </summary>
        public static string YbRxPost { get; } = "yb.rxPost";
        public static string YbDownLoad { get; } = "yb.downLoad";
        public static string YbUpLoad { get; } = "yb.upLoad";
        public static string YbInitCardBus { get; } = "yb.initCardBus";
        public static string YbReadYBCardV2 { get; } = "yb.readYBCard.v2";
        public static string YbReadIDCard { get; } = "yb.readIDCard";
        public static string YbReadQRCode { get; } = "yb.readQRCode";
        public static string YbNationEcTrans { get; } = "yb.nationEcTrans";
        public static string YbNotcPwdCheck { get; } = "yb.notcPwdCheck";
        public static string YbNotcOnlinePost { get; } = "yb.notcOnlinePost";
        public static string YbVerifyPin { get; } = "yb.verifyPin";
        public static string YbChangePin { get; } = "yb.changePin";
        public static string YbVerifyPass { get; } = "yb.verifyPass";
        public static string YbChangePass { get; } = "yb.changePass";
        public static string YbPrint { get; } = "yb.print";
        public static string YbGetDictionaryLabel { get; } = "yb.getDictionaryLabel";
        public static string YbIsEncryption { get; } = "yb.isEncryption";
        public static string YbSm4Decrypt { get; } = "yb.sm4Decrypt";
        public static string YbIsAuthBy10000 { get; } = "yb.isAuthBy10000";
        public static string YbFaceHisCallAtten { get; } = "yb.faceHisCallAtten";
        public static string YbSmDecrypt { get; } = "yb.smDecrypt";
        public static string YbSm3Hash { get; } = "yb.sm3Hash";
    }

    /// <summary>
    /// 请求 Desktop 导出日报到系统目录（另存 Excel）。
    /// </summary>
    public class ExportDailyReportInput
    {
        /// <summary>
        /// ReportDate is a non-nullable DateTime, so a payload without reportDate still
        /// deserializes and leaves it at DateTime.MinValue, which looks like a date rather than an
        /// error.
        /// </summary>
        [JsonProperty("reportDate")]
        public DateTime ReportDate { get; set; }

        /// <summary>
        /// Counts are int and money fields are decimal, which keeps currency sums exact in base
        /// ten. The totals arrive already computed, and nothing here checks that, for instance,
        /// netAmount agrees with saleAmount and returnAmount.
        /// </summary>
        [JsonProperty("saleCount")]
        public int SaleCount { get; set; }

        [JsonProperty("saleAmount")]
        public decimal SaleAmount { get; set; }

        [JsonProperty("returnCount")]
        public int ReturnCount { get; set; }

        [JsonProperty("returnAmount")]
        public decimal ReturnAmount { get; set; }

        [JsonProperty("netAmount")]
        public decimal NetAmount { get; set; }

        [JsonProperty("discountAmount")]
        public decimal DiscountAmount { get; set; }

        [JsonProperty("avgTicket")]
        public decimal AvgTicket { get; set; }

        [JsonProperty("grossProfit")]
        public decimal GrossProfit { get; set; }

        /// <summary>
        /// The rates are plain decimals, and nothing in this class fixes whether they are fractions
        /// or percentages, so the sender and the export code must use the same scale.
        /// </summary>
        [JsonProperty("grossProfitRate")]
        public decimal GrossProfitRate { get; set; }

        [JsonProperty("memberTxCount")]
        public int MemberTxCount { get; set; }

        [JsonProperty("memberTxRate")]
        public decimal MemberTxRate { get; set; }

        [JsonProperty("cashAmount")]
        public decimal CashAmount { get; set; }

        [JsonProperty("elecAmount")]
        public decimal ElecAmount { get; set; }

        [JsonProperty("ybAmount")]
        public decimal YbAmount { get; set; }

        [JsonProperty("memberCardAmount")]
        public decimal MemberCardAmount { get; set; }

        [JsonProperty("bankCardAmount")]
        public decimal BankCardAmount { get; set; }

        /// <summary>
        /// Defaults to 24 zero entries, so a payload without hourlySales still yields a full zeroed
        /// array instead of null.
        /// </summary>
        [JsonProperty("hourlySales")]
        public decimal[] HourlySales { get; set; } = new decimal[24];

        /// <summary>
        /// Pairs with HourlySales by index, and its default likewise gives 24 zeros.
        /// </summary>
        [JsonProperty("hourlyCount")]
        public int[] HourlyCount { get; set; } = new int[24];

        /// <summary>
        /// Starts as an empty list, so when the key is absent consumers can iterate without a null
        /// check; an explicit JSON null still replaces it with null under Newtonsoft's default null
        /// handling.
        /// </summary>
        [JsonProperty("categorySales")]
        public List<ExportCategorySalesItem> CategorySales { get; set; } = new List<ExportCategorySalesItem>();

        /// <summary>
        /// Reuses the print-side PrintDailyTopGoodsItem, so top-goods rows have the same shape in
        /// the export and the print payloads.
        /// </summary>
        [JsonProperty("topGoods")]
        public List<PrintDailyTopGoodsItem> TopGoods { get; set; } = new List<PrintDailyTopGoodsItem>();
    }

    /// <summary>分类销售汇总行（导出日报用）。</summary>
    public class ExportCategorySalesItem
    {
        /// <summary>
        /// A row sent without categoryName deserializes with an empty name rather than null.
        /// </summary>
        [JsonProperty("categoryName")]
        public string CategoryName { get; set; } = string.Empty;

        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("count")]
        public int Count { get; set; }

        /// <summary>
        /// Pct is a plain decimal share; as with the report-level rates, its scale is set by the
        /// sender and not here.
        /// </summary>
        [JsonProperty("pct")]
        public decimal Pct { get; set; }
    }

    /// <summary>日报导出结果。</summary>
    public class ExportDailyReportResult
    {
        /// <summary>
        /// When Exported is false, FilePath keeps its empty-string default unless the host sets it.
        /// </summary>
        [JsonProperty("exported")]
        public bool Exported { get; set; }

        /// <summary>导出文件完整路径，失败时为空。</summary>
        [JsonProperty("filePath")]
        public string FilePath { get; set; } = String.Empty;
    }

    /// <summary>在桌面端打开本机图片选择框（替代浏览器 type=file）。</summary>
    public class ImageFileDialogInput
    {
        /// <summary>
        /// The default title applies only when the key is absent. Filter has no default, so a
        /// request without it reaches the dialog code as null.
        /// </summary>
        [JsonProperty("title")]
        public string Title { get; set; } = "选择图片";

        /// <summary>WinForms 过滤器，例如 "图片文件 (*.png;*.jpg;*.gif;*.webp)|*.png;*.jpg;*.jpeg;*.gif;*.webp"。</summary>
        [JsonProperty("filter")]
        public string Filter { get; set; }

        /// <summary>
        /// MultiSelect defaults to true, so omitting the key permits picking several files; a
        /// single pick requires sending false explicitly.
        /// </summary>
        [JsonProperty("multiSelect")]
        public bool MultiSelect { get; set; } = true;
    }

    /// <summary>
    /// 本机打印机列表及默认打印机。
    /// </summary>
    public class GetLocalPrintersResult
    {
        /// <summary>
        /// Printers starts empty and DefaultPrinter as an empty string, so a result the host leaves
        /// unfilled reaches the web side as an empty list and an empty name rather than nulls.
        /// </summary>
        [JsonProperty("printers")]
        public List<string> Printers { get; set; } = new List<string>();

        [JsonProperty("defaultPrinter")]
        public string DefaultPrinter { get; set; } = string.Empty;
    }

    /// <summary>
    /// 在 Desktop 弹窗中打开自定义参数的注册页面（弹窗模式）。
    /// </summary>
    public class OpenRegisterPopupInput
    {
        /// <summary>完整 URL（含机器码等 query），例如 http://localhost:8000/app/reg/{instId}?machineCode=XXX</summary>
        public string Url { get; set; }

        /// <summary>登录场景使用：租户 Id（GUID 字符串）。注册场景保留为 null。</summary>
        public string TenantId { get; set; }

        /// <summary>登录场景使用：机器码。</summary>
        public string MachineCode { get; set; }
    }

    /// <summary>弹窗打开结果。</summary>
    public class OpenRegisterPopupResult
    {
        /// <summary>
        /// This class has no JsonProperty attributes, like several below, so its JSON names come
        /// from the serializer's settings rather than from explicit keys. Error has no default and
        /// stays null unless set.
        /// </summary>
        public bool Opened { get; set; }
        public string Error { get; set; }
    }

    /// <summary>调用 Desktop 端打印 POS 小票。</summary>
    public class PrintPosReceiptInput
    {
        /// <summary>POS 终端 ID（如 POS-001）。</summary>
        [JsonProperty("posId")]
        public string PosId { get; set; } = string.Empty;

        /// <summary>
        /// OrderNo has no default and is null if omitted, unlike the other strings in this class,
        /// which start empty. Operation defaults to print here but to preview in PrintReportInput,
        /// so an omitted operation prints a receipt but only previews a report.
        /// </summary>
        [JsonProperty("orderNo")]
        public string OrderNo { get; set; }

        /// <summary>操作：print | preview | export</summary>
        [JsonProperty("operation")]
        public string Operation { get; set; } = "print";

        /// <summary>打印机名称覆盖，留空使用 POS 配置。</summary>
        [JsonProperty("printerName")]
        public string PrinterName { get; set; } = string.Empty;
    }

    /// <summary>小票打印结果。</summary>
    public class PrintPosReceiptResult
    {
        /// <summary>
        /// Printed is false and Error null until the host sets them.
        /// </summary>
        [JsonProperty("printed")]
        public bool Printed { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }
    }

    /// <summary>弹出钱箱并返回打开状态。</summary>
    public class OpenCashDrawerResult
    {
        /// <summary>
        /// Only an opened flag comes back, with no error text, so a failure shows up only as false.
        /// </summary>
        [JsonProperty("opened")]
        public bool Opened { get; set; }
    }

    /// <summary>获取当前桌面主机的唯一标识与本地 POS 终端信息。</summary>
    public class GetLocalPosTerminalResult
    {
        /// <summary>
        /// All four identifiers default to empty strings, so any the host leaves unset arrive as
        /// empty strings rather than null.
        /// </summary>
        public string MachineGuid { get; set; } = string.Empty;
        public string DeviceGuid { get; set; } = string.Empty;
        public string CachedPosId { get; set; } = string.Empty;
        public string MachineName { get; set; } = string.Empty;
    }

    /// <summary>本地 POS Id 写入请求。</summary>
    public class SaveLocalPosIdInput
    {
        /// <summary>
        /// PosId defaults to empty, and nothing in this class rejects an empty id.
        /// </summary>
        public string PosId { get; set; } = string.Empty;
    }

    /// <summary>本地 POS Id 写入结果。</summary>
    public class SaveLocalPosIdResult
    {
        /// <summary>
        /// Ok is the only outcome field; unlike SwitchAccountSetResult, this result carries no
        /// error text.
        /// </summary>
        public bool Ok { get; set; }
    }

    // ========================================
    // 账套切换 DTO
    // ========================================

    /// <summary>
    /// Web → Desktop：申请切换账套。
    /// </summary>
    public class SwitchAccountSetInput
    {
        /// <summary>目标账套的数据库名</summary>
        public string TargetDbName { get; set; }

        /// <summary>目标账套的显示名</summary>
        public string TargetDisplayName { get; set; }

        /// <summary>当前账套的数据库名</summary>
        public string PreviousDbName { get; set; }
    }

    /// <summary>申请账套切换的响应。</summary>
    public class SwitchAccountSetResult
    {
        /// <summary>
        /// Error has no default, so a failed switch that sets no message leaves it null.
        /// </summary>
        public bool Ok { get; set; }
        public string Error { get; set; }
    }

    // ========================================
    // 报表打印 DTO
    // ========================================

    /// <summary>报表打印请求参数（Web端 → Desktop端）</summary>
    public class PrintReportInput : BridgeRequestBase
    {
        /// <summary>报表模块名</summary>
        [JsonProperty("moduleName")]
        public string ModuleName { get; set; }

        /// <summary>可选的打印模板文件名。</summary>
        [JsonProperty("templateFileName")]
        public string TemplateFileName { get; set; }

        /// <summary>单据ID集合（如采购单ID列表）</summary>
        [JsonProperty("dataIds")]
        public List<string> DataIds { get; set; } = new List<string>();

        /// <summary>指定打印机名称</summary>
        [JsonProperty("printerName")]
        public string PrinterName { get; set; }

        /// <summary>订单号集合（POS 场景使用）</summary>
        [JsonProperty("orderNos")]
        public List<string> OrderNos { get; set; } = new List<string>();

        /// <summary>操作类型</summary>
        [JsonProperty("operation")]
        public string Operation { get; set; } = "preview";

        /// <summary>登录人（填入模板参数“登录人”）</summary>
        [JsonProperty("operatorName")]
        public string OperatorName { get; set; }
    }

    /// <summary>报表打印响应数据（Desktop端 → Web端）</summary>
    public class PrintReportResult
    {
        /// <summary>是否打印成功</summary>
        [JsonProperty("printed")]
        public bool Printed { get; set; }
    }

    // ========================================
    // 退货小票打印 DTO
    // ========================================

    /// <summary>退货小票打印请求参数（Web端 → Desktop端）</summary>
    public class PrintReturnReceiptInput
    {
        /// <summary>退货单号</summary>
        [JsonProperty("returnOrderNo")]
        public string ReturnOrderNo { get; set; }

        /// <summary>原订单号</summary>
        [JsonProperty("originalOrderNo")]
        public string OriginalOrderNo { get; set; }

        /// <summary>退货原因</summary>
        [JsonProperty("returnReason")]
        public string ReturnReason { get; set; }

        /// <summary>收银员姓名</summary>
        [JsonProperty("cashierName")]
        public string CashierName { get; set; }

        /// <summary>退货时间</summary>
        [JsonProperty("returnTime")]
        public DateTime ReturnTime { get; set; }

        /// <summary>退货总金额</summary>
        [JsonProperty("totalRefund")]
        public decimal TotalRefund { get; set; }

        /// <summary>退货明细列表</summary>
        [JsonProperty("items")]
        public List<ReturnReceiptItemDto> Items { get; set; } = new List<ReturnReceiptItemDto>();

        /// <summary>退款方式列表</summary>
        [JsonProperty("refundMethods")]
        public List<ReturnReceiptRefundDto> RefundMethods { get; set; } = new List<ReturnReceiptRefundDto>();

        /// <summary>门店名称</summary>
        [JsonProperty("storeName")]
        public string StoreName { get; set; } = string.Empty;

        /// <summary>防伪码（多个用逗号分隔）</summary>
        [JsonProperty("traceCodesText")]
        public string TraceCodesText { get; set; } = string.Empty;

        /// <summary>打印机名称</summary>
        [JsonProperty("printerName")]
        public string PrinterName { get; set; } = string.Empty;
    }

    /// <summary>退货小票主区内容（供 Desktop 端构建打印数据）</summary>
    public class ReturnReceiptMainDto
    {
        /// <summary>门店名称</summary>
        public string StoreName { get; set; } = string.Empty;

        /// <summary>退货单号</summary>
        public string ReturnOrderNo { get; set; } = string.Empty;

        /// <summary>原订单号</summary>
        public string OriginalOrderNo { get; set; } = string.Empty;

        /// <summary>收银员姓名</summary>
        public string CashierName { get; set; } = string.Empty;

        /// <summary>退货时间</summary>
        public DateTime ReturnTime { get; set; }

        /// <summary>退货金额</summary>
        public decimal TotalRefund { get; set; }

        /// <summary>涉及商品种类数</summary>
        public int ItemCount { get; set; }

        /// <summary>退货总数量（份数）</summary>
        public int TotalQuantity { get; set; }

        /// <summary>退货原因</summary>
        public string ReturnReason { get; set; } = string.Empty;

        /// <summary>退款方式（逗号分隔文本）</summary>
        public string RefundMethodsText { get; set; } = string.Empty;

        /// <summary>防伪码文本（单个或逗号分隔）</summary>
        public string TraceCodesText { get; set; } = string.Empty;
    }

    /// <summary>退货小票退款方式</summary>
    public class ReturnReceiptRefundDto
    {
        /// <summary>退款方式名称</summary>
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>退款金额</summary>
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
    }

    /// <summary>退货小票明细行</summary>
    public class ReturnReceiptItemDto
    {
        /// <summary>商品名称</summary>
        [JsonProperty("goodName")]
        public string GoodName { get; set; }
        /// <summary>商品规格</summary>
        [JsonProperty("spec")]
        public string Spec { get; set; }
        /// <summary>批号</summary>
        [JsonProperty("batchNo")]
        public string BatchNo { get; set; }
        /// <summary>有效期</summary>
        [JsonProperty("usefulDate")]
        public string UsefulDate { get; set; }
        /// <summary>退货数量</summary>
        [JsonProperty("qty")]
        public int Qty { get; set; }
        /// <summary>退货单价</summary>
        [JsonProperty("price")]
        public decimal Price { get; set; }
        /// <summary>退货金额</summary>
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
    }

    /// <summary>退货小票打印响应</summary>
    public class PrintReturnReceiptResult
    {
        /// <summary>打印是否成功</summary>
        [JsonProperty("printed")]
        public bool Printed { get; set; }
    }

    /// <summary>日结单打印请求（Web端 → Desktop端）</summary>
    public class PrintDailyReportInput
    {
        /// <summary>
        /// These keys match the corresponding fields of ExportDailyReportInput, so an export
        /// payload can also be deserialized here; by default Newtonsoft ignores the extra keys such
        /// as grossProfit or hourlySales. The print side has no hourly, category, profit or member
        /// fields.
        /// </summary>
        [JsonProperty("reportDate")]
        public DateTime ReportDate { get; set; }
        [JsonProperty("saleCount")]
        public int SaleCount { get; set; }
        [JsonProperty("saleAmount")]
        public decimal SaleAmount { get; set; }
        [JsonProperty("returnCount")]
        public int ReturnCount { get; set; }
        [JsonProperty("returnAmount")]
        public decimal ReturnAmount { get; set; }
        [JsonProperty("netAmount")]
        public decimal NetAmount { get; set; }
        [JsonProperty("discountAmount")]
        public decimal DiscountAmount { get; set; }
        [JsonProperty("avgTicket")]
        public decimal AvgTicket { get; set; }
        [JsonProperty("cashAmount")]
        public decimal CashAmount { get; set; }
        [JsonProperty("elecAmount")]
        public decimal ElecAmount { get; set; }
        [JsonProperty("ybAmount")]
        public decimal YbAmount { get; set; }
        [JsonProperty("memberCardAmount")]
        public decimal MemberCardAmount { get; set; }
        [JsonProperty("bankCardAmount")]
        public decimal BankCardAmount { get; set; }
        /// <summary>
        /// TopGoods starts empty, so a payload without topGoods still yields a list to iterate.
        /// </summary>
        [JsonProperty("topGoods")]
        public List<PrintDailyTopGoodsItem> TopGoods { get; set; } = new List<PrintDailyTopGoodsItem>();
    }

    /// <summary>日结单热销商品明细行</summary>
    public class PrintDailyTopGoodsItem
    {
        /// <summary>
        /// Rank travels as an explicit field, independent of the row's position in the list.
        /// </summary>
        [JsonProperty("rank")]
        public int Rank { get; set; }
        [JsonProperty("goodName")]
        public string GoodName { get; set; } = string.Empty;
        [JsonProperty("quantity")]
        public int Quantity { get; set; }
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
    }

    /// <summary>
    /// Printed stays false unless the host sets it.
    /// </summary>
    public class PrintDailyReportResult
    {
        [JsonProperty("printed")]
        public bool Printed { get; set; }
    }

    /// <summary>本地小票行打印请求（Web → Desktop）。</summary>
    public class PrintReceiptLinesInput : BridgeRequestBase
    {
        /// <summary>小票渲染数据包</summary>
        [JsonProperty("render")]
        public Jalvanor.Erp.Models.Dtos.Print.ReceiptRenderResultDto Render { get; set; }
    }

    /// <summary>本地小票行打印结果。</summary>
    public class PrintReceiptLinesResult
    {
        /// <summary>
        /// Printed and Error default to false and null, as in PrintPosReceiptResult.
        /// </summary>
        [JsonProperty("printed")]
        public bool Printed { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }
    }
}
