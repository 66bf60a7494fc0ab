/*
 * One row of the prescription verification list, carrying raw values such as PrscTime, MedType and
 * SaleNo next to their preformatted text, a masked patient name and status colors.
 */
namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile;

/// <summary>电子处方核销台单行（GET api/mobile/medical/rx-logs）</summary>
public class MobileRxLogItemDto
{
    public string Id { get; set; } = "";
    public string PatientName { get; set; } = "";
    public string MaskedPatientName { get; set; } = "";
    public string PatientSummary { get; set; } = "";
    public string Gender { get; set; } = "";
    public string Age { get; set; } = "";
    public string HiRxno { get; set; } = "";
    public string PrscTime { get; set; } = "";
    public string PrscTimeText { get; set; } = "";
    public string SaleNo { get; set; } = "";
    /// <summary>
    /// HasSaleNo is a separate flag, not computed from SaleNo, so the code that fills the row must
    /// keep the two consistent.
    /// </summary>
    public bool HasSaleNo { get; set; }
    public string StatusText { get; set; } = "";
    public string StatusColor { get; set; } = "";
    public string StatusBg { get; set; } = "";
    public string MedType { get; set; } = "";
    public string MedTypeText { get; set; } = "";
    public string MainDiagName { get; set; } = "";
    public string DiseName { get; set; } = "";
    public string PharName { get; set; } = "";
    public string RxFixmedinsName { get; set; } = "";
    public string TraceCode { get; set; } = "";
}
