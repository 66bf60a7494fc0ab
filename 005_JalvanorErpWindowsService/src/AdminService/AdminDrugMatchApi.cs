/*
 * Wraps the cloud admin service's drug lookup endpoints: three GET queries keyed by search terms
 * or an approval number, and one POST for batch matching. Each public method builds a path and
 * hands it to GetAsync or PostAsync. Those send the request to a base address read from the
 * QWX_ADMIN_CLOUD_URL environment variable, unwrap the { Code, Error, Data } envelope and throw
 * unless Code is 200. A null Data is replaced by an empty result object, so a successful call
 * never returns null.
 */
using Jalvanor.Erp.Models.Dtos;
using Microsoft.Extensions.Logging;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;

namespace Jalvanor.Erp.Windows.Service.AdminService
{
    /// <summary>
    /// 云端 Admin 药监局匹配接口客户端。
    /// </summary>
    public class AdminDrugMatchApi
    {
        private readonly IHttpClientFactory HttpClientFactory;
        private readonly ILogger<AdminDrugMatchApi> Logger;

        public AdminDrugMatchApi(IHttpClientFactory httpClientFactory, ILogger<AdminDrugMatchApi> logger)
        {
            HttpClientFactory = httpClientFactory;
            Logger = logger;
        }

        /// <summary>
        /// Case-insensitive matching lets camelCase JSON such as code, data and error bind to the
        /// PascalCase envelope properties.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            PropertyNameCaseInsensitive = true,
            AllowTrailingCommas = true,
        };

        /// <summary>
        /// Static, so it is read once when the type is first used; changing the environment
        /// variable later has no effect until the process restarts.
        /// </summary>
        private static readonly string AdminBaseUrl = Environment.GetEnvironmentVariable("QWX_ADMIN_CLOUD_URL") ?? "https://admin.cloudhost.example";

        /// <summary>药监局分页搜索</summary>
        public async Task<YaojianSearchResultDto> SearchYaojianAsync(string? name, string? aprvno, string? factory, int pageIndex = 1, int pageSize = 20)
        {
            // Null terms become empty parameters and every value is escaped. For example, name
            // null, aprvno "H 12" and factory null with the default paging give
            // ?name=&aprvno=H%2012&factory=&pageIndex=1&pageSize=20.
            var path = $"/api/drug/search-yaojian?name={Uri.EscapeDataString(name ?? "")}"
                       + $"&aprvno={Uri.EscapeDataString(aprvno ?? "")}"
                       + $"&factory={Uri.EscapeDataString(factory ?? "")}"
                       + $"&pageIndex={pageIndex}&pageSize={pageSize}";
            var dto = await GetAsync<YaojianSearchResultDto>(path);
            return dto ?? new YaojianSearchResultDto();
        }

        /// <summary>精确匹配 + 详情 + 图片链接</summary>
        public async Task<YaojianInfoDto> MatchYaojianAsync(string approvalNumber)
        {
            // Blank input is rejected before any request is made, and the value is trimmed before
            // it is escaped.
            if (string.IsNullOrWhiteSpace(approvalNumber))
                throw new ArgumentException("approvalNumber 不能为空", nameof(approvalNumber));

            var path = $"/api/drug/match-yaojian?approvalNumber={Uri.EscapeDataString(approvalNumber.Trim())}";
            var dto = await GetAsync<YaojianInfoDto>(path);
            return dto ?? new YaojianInfoDto();
        }

        /// <summary>图片匹配</summary>
        public async Task<DrugImageResultDto> MatchImageAsync(string approvalNumber)
        {
            if (string.IsNullOrWhiteSpace(approvalNumber))
                throw new ArgumentException("approvalNumber 不能为空", nameof(approvalNumber));

            var path = $"/api/drug/match-image?approvalNumber={Uri.EscapeDataString(approvalNumber.Trim())}";
            var dto = await GetAsync<DrugImageResultDto>(path);
            // Unlike the other fallbacks, Matched is set explicitly, so a missing Data reads as no
            // match.
            return dto ?? new DrugImageResultDto { Matched = false };
        }

        /// <summary>批量匹配</summary>
        public async Task<YaojianBatchMatchResultDto> MatchYaojianBatchAsync(List<string> approvalNumbers)
        {
            // A null or empty list returns an empty result without contacting the cloud.
            if (approvalNumbers is null || approvalNumbers.Count == 0)
                return new YaojianBatchMatchResultDto();
            var req = new YaojianBatchMatchRequestDto { ApprovalNumbers = approvalNumbers };
            var dto = await PostAsync<YaojianBatchMatchRequestDto, YaojianBatchMatchResultDto>(
                "/api/drug/match-yaojian-batch", req);
            return dto ?? new YaojianBatchMatchResultDto();
        }

        // ---------- 内部 HTTP 助手 ----------

        internal async Task<T?> GetAsync<T>(string path) where T : class
        {
            var client = HttpClientFactory.CreateClient();
            client.BaseAddress = new Uri(AdminBaseUrl);
            // GET calls get a 30-second timeout, while the batch POST below allows 60.
            client.Timeout = TimeSpan.FromSeconds(30);

            var resp = await client.GetAsync(path);
            // Any non-2xx status throws HttpRequestException here, before the body is read, so the
            // envelope's error text never reaches the log for these cases.
            resp.EnsureSuccessStatusCode();

            var wrapper = await resp.Content.ReadFromJsonAsync<AdminApiResponse<T>>(JsonOptions);
            // A null envelope or any Code other than 200 is logged with the path. It is then
            // thrown as a plain Exception carrying the server's Error text, or a generic text when
            // none is given.
            if (wrapper is null || wrapper.Code != 200)
            {
                var err = wrapper?.Error ?? "未知错误";
                Logger.LogError("Admin {Path} 返回错误: {Error}", path, err);
                throw new Exception($"Admin API 返回错误: {err}");
            }
            return wrapper.Data;
        }

        private async Task<TResp?> PostAsync<TReq, TResp>(string path, TReq body) where TResp : class
        {
            var client = HttpClientFactory.CreateClient();
            client.BaseAddress = new Uri(AdminBaseUrl);
            client.Timeout = TimeSpan.FromSeconds(60);

            var resp = await client.PostAsJsonAsync(path, body, JsonOptions);
            // 404 is checked before EnsureSuccessStatusCode, so it surfaces as a message about the
            // missing batch route rather than as a generic HTTP failure.
            if (resp.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                // 旧版 Admin 无批量匹配路由，落到 ASP.NET 默认 404
                throw new Exception("云端管理服务尚未更新（缺少批量匹配接口 match-yaojian-batch），请先发布最新版云端 Admin 后再试。");
            }
            resp.EnsureSuccessStatusCode();

            var wrapper = await resp.Content.ReadFromJsonAsync<AdminApiResponse<TResp>>(JsonOptions);
            if (wrapper is null || wrapper.Code != 200)
            {
                var err = wrapper?.Error ?? "未知错误";
                Logger.LogError("Admin {Path} 返回错误: {Error}", path, err);
                throw new Exception($"Admin API 返回错误: {err}");
            }
            return wrapper.Data;
        }

        /// <summary>
        /// Admin 统一返回结构：{ Code, Data, Error }。
        /// </summary>
        private class AdminApiResponse<T>
        {
            public int Code { get; set; }
            public string? Error { get; set; }
            public T? Data { get; set; }
        }
    }
}
