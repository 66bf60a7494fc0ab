/*
 * Runs a web search through an HTTP JSON API and turns the reply into a compact JSON string for
 * the AI tool layer. SearchAsync builds a POST body from the query and BochaSearchSettings and
 * sends it with a bearer key. It then takes the summary, and the title, URL and snippet of each
 * page, from the response. Success, an HTTP failure and a caught exception all come back as a
 * serialized object with a success flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Jalvanor.Erp.Windows.Service.Services.AI
{
    /// <summary>
    /// 博查 AI 搜索工具 — 通过 HTTP 调用博查联网搜索 API。
    /// 返回带来源的结构化搜索结果（摘要 + 文章片段）。
    /// </summary>
    public class BochaSearchConnector
    {
        private readonly IHttpClientFactory HttpClientFactory;
        private readonly ILogger<BochaSearchConnector> Logger;

        public BochaSearchConnector(IHttpClientFactory httpClientFactory,
            ILogger<BochaSearchConnector> logger)
        {
            HttpClientFactory = httpClientFactory;
            Logger = logger;
        }

        /// <summary>
        /// 执行博查搜索。
        /// </summary>
        /// <param name="query">搜索关键词</param>
        /// <param name="settings">博查搜索配置（含 ApiKey 等）</param>
        /// <returns>搜索结果 JSON 字符串（含摘要 + 来源列表）</returns>
        public async Task<string> SearchAsync(string query, BochaSearchSettings settings, CancellationToken ct = default)
        {
            try
            {
                var apiKey = settings.ApiKey;
                var endpoint = string.IsNullOrWhiteSpace(settings.Endpoint)
                    ? "https://api.bochaai.com/v1/web-search"
                    : settings.Endpoint;

                // Clearing removes any default headers set up for the named client before the
                // bearer key from these settings is added.
                var http = HttpClientFactory.CreateClient("BochaSearch");
                http.DefaultRequestHeaders.Clear();
                http.DefaultRequestHeaders.Add("Authorization", $"Bearer {apiKey}");
                http.DefaultRequestHeaders.Add("Accept", "application/json");

                // A MaxResults of zero or below falls back to 5 results. Freshness is sent only
                // when it is configured.
                var requestBody = new Dictionary<string, object?>
                {
                    ["query"] = query,
                    ["count"] = settings.MaxResults > 0 ? settings.MaxResults : 5,
                    ["summary"] = true
                };
                if (!string.IsNullOrWhiteSpace(settings.Freshness))
                    requestBody["freshness"] = settings.Freshness;

                var content = new StringContent(
                    JsonSerializer.Serialize(requestBody), System.Text.Encoding.UTF8, "application/json");
                var response = await http.PostAsync(endpoint, content, ct);
                // The body is read before the status is checked, so the error branch can log up to
                // its first 200 characters.
                var body = await response.Content.ReadAsStringAsync(ct);

                if (!response.IsSuccessStatusCode)
                {
                    Logger.LogWarning("博查搜索失败: {StatusCode}, Body: {Body}",
                        response.StatusCode, body.Length > 200 ? body[..200] : body);
                    return JsonSerializer.Serialize(new
                    {
                        success = false,
                        error = $"博查搜索请求失败: {response.StatusCode}"
                    });
                }

                // A missing data, summary or webPages property leaves the summary null and the
                // list empty, which is still reported as success with a resultCount of 0.
                var doc = JsonSerializer.Deserialize<JsonElement>(body);

                var results = new List<object>();
                string? summaryText = null;

                if (doc.TryGetProperty("data", out var data))
                {
                    if (data.TryGetProperty("summary", out var summary))
                        summaryText = summary.GetString();

                    if (data.TryGetProperty("webPages", out var webPages) &&
                        webPages.TryGetProperty("value", out var valueArr))
                    {
                        foreach (var item in valueArr.EnumerateArray())
                        {
                            // Absent fields become empty strings. A field of a non-string type
                            // throws, and the whole search then ends in the catch block.
                            var name = item.TryGetProperty("name", out var n) ? n.GetString() : "";
                            var url2 = item.TryGetProperty("url", out var u) ? u.GetString() : "";
                            var snippet = item.TryGetProperty("snippet", out var s) ? s.GetString() : "";
                            results.Add(new { title = name, url = url2, snippet });
                        }
                    }
                }

                Logger.LogInformation("博查搜索完成: query=\"{Query}\", 结果数={Count}", query, results.Count);

                return JsonSerializer.Serialize(new
                {
                    success = true,
                    engine = "Bocha",
                    summary = summaryText,
                    resultCount = results.Count,
                    results
                });
            }
            catch (Exception ex)
            {
                // Cancellation is caught here as well, so callers get a failure JSON with the
                // exception message rather than an OperationCanceledException.
                Logger.LogWarning(ex, "博查搜索异常: {Query}", query);
                return JsonSerializer.Serialize(new { success = false, error = "博查搜索失败: " + ex.Message });
            }
        }
    }
}
