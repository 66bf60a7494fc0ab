/*
 * Plain data shapes for a buyin order as the mobile API sees it: a header, its item lines and
 * trace-code totals are bundled into one detail object, while a separate pair carries an audit
 * request in and the order number and status back out. None of the types holds logic or
 * validation, so any consistency between them rests on whoever fills them.
 */
namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile;

public class MobileBuyinMain
{
    /// <summary>
    /// Every string property starts as the empty string rather than null, so an unset value reads
    /// as empty and needs no null check.
    /// </summary>
    public string Id { get; set; } = string.Empty;
    public string OrderNo { get; set; } = string.Empty;
    public string SupplierId { get; set; } = string.Empty;
    public string SupplierName { get; set; } = string.Empty;
    public string PurchaserName { get; set; } = string.Empty;
    public DateTime OrderTime { get; set; }
    public decimal TotalAmt { get; set; }
    /// <summary>
    /// The status is a bare integer code, and its display text sits beside it in AuditStatusName;
    /// nothing here keeps the two in step.
    /// </summary>
    public int AuditStatus { get; set; }
    public string AuditStatusName { get; set; } = string.Empty;
    public string Remark { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, unlike OrderTime, so an order that has not been audited can leave it unset instead
    /// of carrying DateTime's default value.
    /// </summary>
    public DateTime? AuditTime { get; set; }
    public string AuditorName { get; set; } = string.Empty;
    public string PurchaseOrderNo { get; set; } = string.Empty;
    public string TakeoverOrderNo { get; set; } = string.Empty;
    /// <summary>
    /// Header-level counts sit beside the per-line counts and the separate TraceSummary, and
    /// nothing here checks that the figures agree.
    /// </summary>
    public int TraceCodeCount { get; set; }
    public int VerifiedCodeCount { get; set; }
}

public class MobileBuyinLine
{
    public string Id { get; set; } = string.Empty;
    public string GoodCode { get; set; } = string.Empty;
    public string GoodName { get; set; } = string.Empty;
    public string Specification { get; set; } = string.Empty;
    public string Unit { get; set; } = string.Empty;
    public int Quantity { get; set; }
    public decimal Price { get; set; }
    public decimal TotalAmt { get; set; }
    /// <summary>
    /// Nullable, so a line without an expiry date stays unset rather than defaulting.
    /// </summary>
    public DateTime? ExpireDate { get; set; }
    public string BatchNo { get; set; } = string.Empty;
    public string ManufacturerName { get; set; } = string.Empty;
    public string StorageLocation { get; set; } = string.Empty;
    public int TraceCodeCount { get; set; }
    public int VerifiedCodeCount { get; set; }
}

public class MobileBuyinTraceSummary
{
    public int TotalCodes { get; set; }
    public int VerifiedCodes { get; set; }
}

public class MobileBuyinDetail
{
    /// <summary>
    /// Each part is created on construction, so a fresh detail object exposes no null Main, Lines
    /// or TraceSummary until one is assigned.
    /// </summary>
    public MobileBuyinMain Main { get; set; } = new();
    public List<MobileBuyinLine> Lines { get; set; } = new();
    public MobileBuyinTraceSummary TraceSummary { get; set; } = new();
}

public class MobileBuyinAuditRequest
{
    public int AuditStatus { get; set; }
    /// <summary>
    /// The remark is the only optional string in these types, so a request may leave it null.
    /// </summary>
    public string? AuditRemark { get; set; }
}

public class MobileBuyinSaveResult
{
    public string OrderNo { get; set; } = string.Empty;
    public int AuditStatus { get; set; }
}
