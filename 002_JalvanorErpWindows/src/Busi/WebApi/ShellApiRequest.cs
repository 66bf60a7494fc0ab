/*
 * Base classes for calls to the backend shell-data API. A subclass supplies only Path and
 * HttpMethod. Execute builds a RestSharp client from the configured backend URL, attaches the auth
 * cookie, sends the request and deserializes the JSON reply into TResult with Newtonsoft.Json. The
 * input variant sends its argument as a JSON body for POST, PUT, PATCH and DELETE, and as query
 * parameters otherwise. Transport errors, unsuccessful responses and unreadable JSON all surface
 * as ShellApiException. A missing backend URL throws InvalidOperationException before any request
 * is made.
 */
using System;
using Newtonsoft.Json;
using RestSharp;

namespace Jalvanor.Erp.Windows.Busi.WebApi
{
    /// <summary>
    /// Shell API 请求基类（带输入参数）。
    /// </summary>
    /// <typeparam name="TInput">请求参数类型</typeparam>
    /// <typeparam name="TResult">返回结果类型</typeparam>
    public abstract class ShellApiRequest<TInput, TResult>
    {
        /// <summary>
        /// 接口路径（以 "/" 开头），例如 "/api/shell-data/print/buyin"
        /// </summary>
        public abstract string Path { get; }

        /// <summary>
        /// HTTP 方法
        /// </summary>
        public abstract Method HttpMethod { get; }

        /// <summary>
        /// 超时时间（秒）
        /// </summary>
        protected virtual int TimeoutSeconds => 30;

        /// <summary>
        /// 执行请求
        /// </summary>
        /// <returns>反序列化后的结果对象</returns>
        /// <exception cref="ShellApiException">请求失败时抛出</exception>
        public TResult Execute(TInput input)
        {
            // Trailing slashes are trimmed so the base URL joins cleanly with Path. A null
            // StartupSetting or URL gives null here and is rejected next.
            var baseUrl = ManagementGlobal.StartupSetting?.BackendBaseUrl?.TrimEnd('/');
            if (string.IsNullOrEmpty(baseUrl))
                throw new InvalidOperationException("后端地址未配置（ManagementGlobal.StartupSetting.BackendBaseUrl 为空）。");

            // Each Execute builds its own client carrying TimeoutSeconds, which is 30 unless a
            // subclass overrides it.
            var options = new RestClientOptions(baseUrl)
            {
                Timeout = TimeSpan.FromSeconds(TimeoutSeconds)
            };
            var client = new RestClient(options);
            var request = new RestRequest(Path, HttpMethod);

            // When no auth value is cached, the request goes out without a cookie.
            ShellApiRequestHelper.ApplyAuthCookie(request);

            if (input != null)
            {
                // DELETE counts as a body method here, so a DELETE subclass sends JSON. GET and
                // any other method get the reflected query string. A null input sends neither.
                if (IsBodyMethod(HttpMethod))
                    request.AddStringBody(JsonConvert.SerializeObject(input), ContentType.Json);
                else
                    ShellApiRequestHelper.AddQueryParams(request, input);
            }

            RestResponse response;
            try
            {
                response = client.Execute(request);
            }
            catch (Exception ex)
            {
                // Exceptions from the client call are wrapped with a zero status and no content,
                // and the original is kept as InnerException.
                throw new ShellApiException(Path, default(System.Net.HttpStatusCode), ex.Message, null, ex);
            }

            // RestSharp's IsSuccessful is false for non-2xx statuses and for requests that did not
            // complete. The server body is kept for diagnosis.
            if (!response.IsSuccessful)
            {
                throw new ShellApiException(Path, response.StatusCode, response.ErrorMessage, response.Content);
            }

            // An empty body returns default(TResult), which is null for reference types, so
            // callers must allow for a missing result.
            if (string.IsNullOrEmpty(response.Content))
                return default;

            try
            {
                // Deserialization errors are rethrown with the status and the raw body, so the
                // failing payload shows in the message.
                return JsonConvert.DeserializeObject<TResult>(response.Content);
            }
            catch (Exception ex)
            {
                throw new ShellApiException(
                    Path,
                    response.StatusCode,
                    $"响应 JSON 反序列化失败: {ex.Message}",
                    response.Content,
                    ex);
            }
        }

        private static bool IsBodyMethod(Method m)
            => m == Method.Post || m == Method.Put || m == Method.Patch || m == Method.Delete;
    }

    /// <summary>
    /// Shell API 请求基类（无输入参数，仅返回结果）。
    /// </summary>
    public abstract class ShellApiRequest<TResult>
    {
        /// <summary>
        /// 接口路径（以 "/" 开头）
        /// </summary>
        public abstract string Path { get; }

        /// <summary>
        /// HTTP 方法
        /// </summary>
        public abstract Method HttpMethod { get; }

        /// <summary>
        /// 超时时间（秒）
        /// </summary>
        protected virtual int TimeoutSeconds => 30;

        /// <summary>
        /// 执行请求
        /// </summary>
        /// <returns>反序列化后的结果对象</returns>
        /// <exception cref="ShellApiException">请求失败时抛出</exception>
        public TResult Execute()
        {
            // Mirrors the input variant step by step without the payload branch, so changes to
            // URL, cookie, error or empty-body handling must be made in both classes.
            var baseUrl = ManagementGlobal.StartupSetting?.BackendBaseUrl?.TrimEnd('/');
            if (string.IsNullOrEmpty(baseUrl))
                throw new InvalidOperationException("后端地址未配置（ManagementGlobal.StartupSetting.BackendBaseUrl 为空）。");

            var options = new RestClientOptions(baseUrl)
            {
                Timeout = TimeSpan.FromSeconds(TimeoutSeconds)
            };
            var client = new RestClient(options);
            var request = new RestRequest(Path, HttpMethod);

            ShellApiRequestHelper.ApplyAuthCookie(request);

            RestResponse response;
            try
            {
                response = client.Execute(request);
            }
            catch (Exception ex)
            {
                throw new ShellApiException(Path, default(System.Net.HttpStatusCode), ex.Message, null, ex);
            }

            if (!response.IsSuccessful)
            {
                throw new ShellApiException(Path, response.StatusCode, response.ErrorMessage, response.Content);
            }

            if (string.IsNullOrEmpty(response.Content))
                return default;

            try
            {
                return JsonConvert.DeserializeObject<TResult>(response.Content);
            }
            catch (Exception ex)
            {
                throw new ShellApiException(
                    Path,
                    response.StatusCode,
                    $"响应 JSON 反序列化失败: {ex.Message}",
                    response.Content,
                    ex);
            }
        }
    }
}
