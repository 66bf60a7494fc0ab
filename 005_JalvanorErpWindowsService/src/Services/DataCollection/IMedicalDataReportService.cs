using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Windows.Service.Services.DataCollection;

/// <summary>
/// 地区医保进销存上报处理器，按 <see cref="AreaCode"/> 选用。
/// </summary>
public interface IMedicalDataReportService
{
    string AreaCode { get; }

    Task<DataCollectionUploadResult> AutoUpload(bool manualTrigger);

    Task<DataCollectionUploadResult> ReportSingleAsync(YbUploadQueueEntity row);
}
