/*
 * Request and response shapes for one temperature and humidity reading, with no logic. The
 * response adds an id and recorder fields. Photo and remark are nullable, while other strings
 * default to empty.
 */
namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile;

public class MobileTempHumidityRequest
{
    public decimal Temperature { get; set; }
    public decimal Humidity { get; set; }
    public string Location { get; set; } = "";
    public string? PhotoUrl { get; set; }
    public string? Remark { get; set; }
    public DateTime RecordedAt { get; set; }
}

public class MobileTempHumidityDto
{
    public string Id { get; set; } = "";
    public decimal Temperature { get; set; }
    public decimal Humidity { get; set; }
    public string Location { get; set; } = "";
    public string RecorderId { get; set; } = "";
    public string RecorderName { get; set; } = "";
    public string? PhotoUrl { get; set; }
    public string? Remark { get; set; }
    public DateTime RecordedAt { get; set; }
}
