namespace Jalvanor.Erp.Windows.Service.Controllers;

/// <summary>Body of a failed API call: the reason, no data.</summary>
public class ApiResult<T>
{
    public ApiResult(string message)
    {
        Message = message;
    }

    public string Message { get; set; }
}
