/*
 * An action filter that runs after the method and wraps its outcome in a StandardApiResponse
 * envelope. A thrown exception becomes a 500 response carrying the exception message. An
 * ObjectResult has its value and status code moved inside the envelope. Any other result type
 * passes through unchanged.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Jalvanor.Erp.Models.VOs;

namespace Melvonor.Mis.Web.Attribute
{
    /// <summary>
    /// 标记需要被包装为标准响应格式的方法
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
    public class StandardApiResponseAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuted(ActionExecutedContext context)
        {
            // 处理异常情况
            if (context.Exception != null)
            {
                var errorResponse = new StandardApiResponse<object>
                {
                    Code = 500,
                    Data = new object(),
                    Error = context.Exception.Message
                };

                // 创建HTTP 500状态码的响应
                context.Result = new ObjectResult(errorResponse)
                {
                    StatusCode = 500
                };
                // Marking the exception handled stops it from propagating further, so the client
                // receives this envelope.
                context.ExceptionHandled = true;
                return;
            }

            // 处理ObjectResult
            if (context.Result is ObjectResult objectResult)
            {
                var response = new StandardApiResponse<object>
                {
                    Code = objectResult.StatusCode ?? 200,
                    Data = objectResult?.Value ?? new object(),
                    Error = null
                };

                // The original status code is kept only in Code. The HTTP status is 200, so a 404
                // ObjectResult is sent as HTTP 200 with Code 404.
                context.Result = new OkObjectResult(response);
            }
        }

        public override void OnActionExecuting(ActionExecutingContext context)
        {
        }
    }
}
