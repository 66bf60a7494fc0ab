using Microsoft.Extensions.Logging;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;

namespace Jalvanor.Erp.Windows.Service.AdminService
{
    /// <summary>
    /// 云端 Admin 数据导入映射模板集合客户端（「数据导入 → 云端模板」）。
    /// </summary>
    public class CloudImportTemplateApi
    {
        private readonly IHttpClientFactory HttpClientFactory;
        private readonly ILogger<CloudImportTemplateApi> Logger;

        public CloudImportTemplateApi(IHttpClientFactory httpClientFactory, ILogger<CloudImportTemplateApi> logger)
        {
            HttpClientFactory = httpClientFactory;
            Logger = logger;
        }

        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            PropertyNameCaseInsensitive = true,
            AllowTrailingCommas = true,
        };

        private static readonly string AdminBaseUrl =
            Environment.GetEnvironmentVariable("QWX_ADMIN_CLOUD_URL") ?? "https://admin.cloudhost.example";

        /// <summary>某导入对象（Goods/Member/...）的云端映射模板</summary>
        public async Task<List<CloudImportTemplateItem>> GetTemplatesAsync(string targetType)
        {
            var path = "/api/import-template/list?targetType=" + Uri.EscapeDataString(targetType ?? "");
            var client = HttpClientFactory.CreateClient();
            client.BaseAddress = new Uri(AdminBaseUrl);
            client.Timeout = TimeSpan.FromSeconds(30);

            var resp = await client.GetAsync(path);
            resp.EnsureSuccessStatusCode();

            var wrapper = await resp.Content.ReadFromJsonAsync<AdminApiResponse<List<CloudImportTemplateItem>>>(JsonOptions);
            if (wrapper is null || wrapper.Code != 200)
            {
                var err = wrapper?.Error ?? "未知错误";
                Logger.LogError("Admin {Path} 返回错误: {Error}", path, err);
                throw new Exception($"Admin API 返回错误: {err}");
            }
            return wrapper.Data ?? new List<CloudImportTemplateItem>();
        }

        private class AdminApiResponse<T>
        {
            public int Code { get; set; }
            public string? Error { get; set; }
            public T? Data { get; set; }
        }

        /// <summary>云端映射模板</summary>
        public class CloudImportTemplateItem
        {
            public string? Id { get; set; }
            public string? TemplateName { get; set; }
            public string? TargetType { get; set; }
            public string? MappingJson { get; set; }
            public string? Remark { get; set; }
        }
    }
}
