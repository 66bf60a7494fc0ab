namespace Jalvanor.Erp.Windows.Service.Services.Ocr;

/// <summary>送货单 OCR 识别。</summary>
public interface IOcrService
{
    Task<OcrResult> RecognizeDeliveryNoteAsync(Stream image, CancellationToken ct = default);
}

/// <summary>送货单识别结果。</summary>
public class OcrResult
{
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public string ProviderName { get; set; } = string.Empty;
    /// <summary>true=图片模糊时给出的样例，false=OCR 真实数据</summary>
    public bool IsSample { get; set; }
    public string? RawText { get; set; }
    public string? SupplierName { get; set; }
    public DateTime? DeliveryDate { get; set; }
    public string? OrderNumber { get; set; }
    public List<OcrLineItem> Items { get; set; } = new();
}

/// <summary>送货单品目行。</summary>
public class OcrLineItem
{
    public string? GoodsName { get; set; }
    public string? Specification { get; set; }
    public string? BatchNo { get; set; }
    public DateTime? ExpiryDate { get; set; }
    public decimal? Quantity { get; set; }
    public string? Unit { get; set; }
    public decimal? UnitPrice { get; set; }
    public decimal? Amount { get; set; }
    public double Confidence { get; set; }
}

/// <summary>未接入 OCR 服务商时的实现：识别一律返回失败及原因（接口照常返回 200 + Success=false）。</summary>
public class UnconfiguredOcrService : IOcrService
{
    public Task<OcrResult> RecognizeDeliveryNoteAsync(Stream image, CancellationToken ct = default)
        => Task.FromResult(new OcrResult { Success = false, ErrorMessage = "未配置 OCR 服务商，请手工录入送货单" });
}
