namespace Jalvanor.Erp.Windows.Service.Services.License
{
    /// <summary>
    /// 与 AdminApi 的 JsonResult 统一响应格式对齐。
    /// </summary>
    internal class AdminApiEnvelope<T>
    {
        public int Code { get; set; }
        public string? Error { get; set; }
        public T? Data { get; set; }
    }
}
