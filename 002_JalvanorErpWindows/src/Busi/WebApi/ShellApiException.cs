/*
 * Carries a failed Shell API call's path, HTTP status and raw response. BuildMessage folds all
 * three, plus an optional message, into the exception text, and it runs before the properties are
 * set.
 */
using System;
using System.Net;

namespace Jalvanor.Erp.Windows.Busi.WebApi
{
    /// <summary>
    /// Shell API 调用失败异常
    /// </summary>
    public class ShellApiException : Exception
    {
        /// <summary>
        /// 接口路径
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// HTTP 状态码
        /// </summary>
        public HttpStatusCode StatusCode { get; }

        /// <summary>
        /// 服务端返回的原始响应内容
        /// </summary>
        public string ResponseContent { get; }

        public ShellApiException(string path, HttpStatusCode statusCode, string message, string responseContent)
            : base(BuildMessage(path, statusCode, message, responseContent))
        {
            Path = path;
            StatusCode = statusCode;
            // Null response content is stored as an empty string, so readers of ResponseContent
            // need no null check.
            ResponseContent = responseContent ?? string.Empty;
        }

        public ShellApiException(string path, HttpStatusCode statusCode, string message, string responseContent, Exception inner)
            : base(BuildMessage(path, statusCode, message, responseContent), inner)
        {
            Path = path;
            StatusCode = statusCode;
            ResponseContent = responseContent ?? string.Empty;
        }

        private static string BuildMessage(string path, HttpStatusCode statusCode, string message, string responseContent)
        {
            // Example: a 404 on /api/x reads "[404 NotFound] /api/x". A transport failure passes
            // the default status, which shows as [0 0].
            var text = $"Shell API 调用失败 [{(int)statusCode} {statusCode}] {path}";
            if (!string.IsNullOrEmpty(message)) text += $": {message}";
            if (!string.IsNullOrEmpty(responseContent))
            {
                // Bodies over 500 characters are cut to their first 500 plus "...", which keeps
                // long error pages out of the message. ResponseContent still holds the full body.
                var snippet = responseContent.Length > 500 ? responseContent.Substring(0, 500) + "..." : responseContent;
                text += $" | 响应: {snippet}";
            }
            return text;
        }
    }
}
