/*
 * Generic envelope holding a numeric Code, an optional Error and an optional typed Data.
 */
namespace Jalvanor.Erp.Models.VOs
{
    /// <summary>API响应基类</summary>
    public class StandardApiResponse<T> : IStandardApiResponse<T>
    {
        public int Code { get; set; }
        public string? Error { get; set; }
        public T? Data { get; set; }
    }
}
