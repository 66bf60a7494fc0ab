/*
 * Plain data shapes with no logic: a request wrapping a list of per-batch check entries, and a
 * flat per-batch record. String and list members default to empty, not null.
 */
namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile;

public class MobileExpiryCheckRequest
{
    public List<ExpiryCheckItem> BatchItems { get; set; } = new();
}

public class ExpiryCheckItem
{
    public Guid BatchId { get; set; }
    public string CheckResult { get; set; } = "";
    public string Remark { get; set; } = "";
}

public class MobileExpiringItemDto
{
    /// <summary>
    /// Unlike ExpiryCheckItem.BatchId, which is a Guid, this one is text. To reuse it in a request,
    /// it must hold valid Guid text.
    /// </summary>
    public string BatchId { get; set; } = "";
    public string GoodCode { get; set; } = "";
    public string GoodName { get; set; } = "";
    public string Spec { get; set; } = "";
    public string Factory { get; set; } = "";
    public string BatchNo { get; set; } = "";
    public DateTime MftDate { get; set; }
    public DateTime UsefulDate { get; set; }
    public int StockQty { get; set; }
    public int DaysLeft { get; set; }
}
