namespace Jalvanor.Erp.Windows.Service.Services.DataCollection;

/// <summary>
/// 医保进销存数据采集上报服务（定时任务与上报队列页调用）。
/// </summary>
public interface IMedicalDataCollectionService
{
    Task<DataCollectionUploadResult> AutoUploadAsync(bool manualTrigger = false);

    Task<DataCollectionUploadResult> ReportSingleAsync(Guid rowId);
}
