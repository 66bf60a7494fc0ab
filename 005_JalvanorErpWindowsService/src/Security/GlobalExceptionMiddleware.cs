/*
 * Wraps the rest of the pipeline and logs any exception with the request path. If nothing has been
 * sent yet, it replaces the response with a 500 and a fixed JSON message instead of the exception
 * details.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Jalvanor.Erp.Windows.Service.Security;

public class GlobalExceptionMiddleware
{
    private readonly RequestDelegate Next;

    private readonly ILogger<GlobalExceptionMiddleware> Logger;

    public GlobalExceptionMiddleware(RequestDelegate next, ILogger<GlobalExceptionMiddleware> logger)
    {
        Next = next;
        Logger = logger;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        try
        {
            await Next(context);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "[SecurityHardening] 未处理异常: {Path}", context.Request.Path);
            // Once headers are sent the status can no longer change, so the failure is only
            // logged.
            if (!context.Response.HasStarted)
            {
                context.Response.Clear();
                context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                context.Response.ContentType = "application/json; charset=utf-8";
                await context.Response.WriteAsync("{\"message\":\"服务器内部错误\"}");
            }
        }
    }
}
