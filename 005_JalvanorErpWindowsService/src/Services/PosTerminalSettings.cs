/*
 * Holds one POS terminal's local options, which the settings store serializes to and from JSON
 * under fixed camelCase keys. Property initializers act as defaults: when stored JSON lacks a key,
 * deserialization leaves the initializer value. By default, keys the class does not know are
 * ignored, so fields can be added or removed without rewriting stored rows.
 */
using System.Text.Json.Serialization;

namespace Jalvanor.Erp.Windows.Service.Services;

// POS终端本地设置模型
public class PosTerminalSettings
{
    /// <summary>
    /// The four receipt auto-print flags default to on.
    /// </summary>
    [JsonPropertyName("autoPrintReceipt")]
    public bool AutoPrintReceipt { get; set; } = true;

    [JsonPropertyName("autoPrintReturnReceipt")]
    public bool AutoPrintReturnReceipt { get; set; } = true;

    [JsonPropertyName("autoPrintYbReceipt")]
    public bool AutoPrintYbReceipt { get; set; } = true;

    [JsonPropertyName("autoPrintYbReturnReceipt")]
    public bool AutoPrintYbReturnReceipt { get; set; } = true;

    /// <summary>
    /// Unlike the receipt flags, shift-report printing has no initializer and defaults to off.
    /// </summary>
    [JsonPropertyName("autoPrintShiftReport")]
    public bool AutoPrintShiftReport { get; set; }

    /// <summary>
    /// Printer names default to empty strings rather than null. An explicit null in stored JSON
    /// still sets the property to null.
    /// </summary>
    [JsonPropertyName("saleReceiptPrinter")]
    public string SaleReceiptPrinter { get; set; } = string.Empty;

    [JsonPropertyName("returnReceiptPrinter")]
    public string ReturnReceiptPrinter { get; set; } = string.Empty;

    [JsonPropertyName("shiftReportPrinter")]
    public string ShiftReportPrinter { get; set; } = string.Empty;

    [JsonPropertyName("ybReceiptPrinter")]
    public string YbReceiptPrinter { get; set; } = string.Empty;

    [JsonPropertyName("ybReturnReceiptPrinter")]
    public string YbReturnReceiptPrinter { get; set; } = string.Empty;

    [JsonPropertyName("enableSecondScreen")]
    public bool EnableSecondScreen { get; set; } = true;

    [JsonPropertyName("showSecondScreenPrices")]
    public bool ShowSecondScreenPrices { get; set; } = true;

    /// <summary>
    /// Title and subtitle ship with display text. The other second-screen text and URL fields start
    /// empty, which callers see as a string with no characters, not null.
    /// </summary>
    [JsonPropertyName("secondScreenTitle")]
    public string SecondScreenTitle { get; set; } = "欢迎光临 企旺星药房";

    [JsonPropertyName("secondScreenSubtitle")]
    public string SecondScreenSubtitle { get; set; } = "GSP 认证 · 执业药师在岗 · 用药咨询免费";

    [JsonPropertyName("secondScreenCustomText")]
    public string SecondScreenCustomText { get; set; } = "";

    [JsonPropertyName("secondScreenBackgroundUrl")]
    public string SecondScreenBackgroundUrl { get; set; } = "";

    [JsonPropertyName("secondScreenGroupQrUrl")]
    public string SecondScreenGroupQrUrl { get; set; } = "";

    [JsonPropertyName("secondScreenPayQrUrl")]
    public string SecondScreenPayQrUrl { get; set; } = "";

    [JsonPropertyName("secondScreenQrImageUrl")]
    public string SecondScreenQrImageUrl { get; set; } = "";

    [JsonPropertyName("secondScreenQrCaption")]
    public string SecondScreenQrCaption { get; set; } = "";

    /// <summary>
    /// Integer and decimal fields without an initializer, such as this one, FontSizeLevel and
    /// DailySalesTarget, start at zero when absent from stored JSON.
    /// </summary>
    [JsonPropertyName("secondScreenTemplate")]
    public int SecondScreenTemplate { get; set; }

    [JsonPropertyName("fontSizeLevel")]
    public int FontSizeLevel { get; set; }

    [JsonPropertyName("soundEnabled")]
    public bool SoundEnabled { get; set; } = true;

    [JsonPropertyName("expiryAlertSound")]
    public bool ExpiryAlertSound { get; set; } = true;

    [JsonPropertyName("showBatchColumn")]
    public bool ShowBatchColumn { get; set; } = true;

    [JsonPropertyName("showExpiryColumn")]
    public bool ShowExpiryColumn { get; set; } = true;

    [JsonPropertyName("maxSearchResults")]
    public int MaxSearchResults { get; set; } = 10;

    [JsonPropertyName("expiryAlertDays")]
    public int ExpiryAlertDays { get; set; } = 90;

    [JsonPropertyName("autoReturnSeconds")]
    public int AutoReturnSeconds { get; set; } = 5;

    [JsonPropertyName("autoAddOnUniqueMatch")]
    public bool AutoAddOnUniqueMatch { get; set; } = true;

    /// <summary>
    /// Decimal is written as a JSON number, so a stored value like 500.50 keeps its exact digits on
    /// the round trip.
    /// </summary>
    [JsonPropertyName("largeAmountThreshold")]
    public decimal LargeAmountThreshold { get; set; } = 500m;

    [JsonPropertyName("autoLockMinutes")]
    public int AutoLockMinutes { get; set; } = 30;

    [JsonPropertyName("dailySalesTarget")]
    public decimal DailySalesTarget { get; set; }

    /// <summary>
    /// Stored per terminal together with the display and printing options, so changing it goes
    /// through the same store update and subscriber notification as every other field.
    /// </summary>
    [JsonPropertyName("lastCashierLoginName")]
    public string LastCashierLoginName { get; set; } = string.Empty;
}
