using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile;

/// <summary>
/// 移动端 API 统一返回模型
/// </summary>
public class MobileApiResult
{
    /// <summary>
    /// Carries the outcome code the client acts on, such as 200, 400, 401, 403, 404, 499 or 500,
    /// independent of the HTTP status.
    /// </summary>
    public int Code { get; set; }
    public string Message { get; set; } = "";
}

/// <summary>
/// 移动端 API 返回模型（带数据）
/// </summary>
public class MobileApiResult<T> : MobileApiResult
{
    /// <summary>
    /// Null when the call failed; failures use the non-generic result, which has no Data field at
    /// all.
    /// </summary>
    public T? Data { get; set; }
}

/// <summary>
/// 分页数据模型
/// </summary>
public class MobilePagedData<T>
{
    public List<T> Items { get; set; } = new();
    public int Total { get; set; }
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
}

/// <summary>
/// 增量同步结果
/// </summary>
public class MobileSyncResult<T>
{
    public List<T> Items { get; set; } = new();
    public long ServerTimestamp { get; set; }
    public bool HasMore { get; set; }
}
