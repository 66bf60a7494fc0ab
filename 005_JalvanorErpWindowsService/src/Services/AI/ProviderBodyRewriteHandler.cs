/*
 * An HTTP message handler that adds a fixed set of top-level fields to JSON request bodies before
 * forwarding them. When no inner handler is given, it forwards to a new HttpClientHandler.
 */
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Logging;

namespace Jalvanor.Erp.Windows.Service.Services.AI;

/// <summary>
/// 给当前厂商的对话请求体注入专属字段（百炼 enable_search / search_options，混元 enable_enhancement）。
/// 只改写 JSON 请求体，其余请求原样转发。
/// </summary>
public class ProviderBodyRewriteHandler : DelegatingHandler
{
    private readonly string Provider;
    private readonly Dictionary<string, object?> ExtraBody;
    private readonly ILogger Logger;

    public ProviderBodyRewriteHandler(string provider, Dictionary<string, object?> extraBody, ILogger logger, HttpMessageHandler? innerHandler)
        : base(innerHandler ?? new HttpClientHandler())
    {
        Provider = provider;
        ExtraBody = extraBody;
        Logger = logger;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Only content whose media type is exactly application/json is rewritten. A body that
        // parses to something other than an object, such as an array, is sent unchanged.
        if (request.Content is not null && request.Content.Headers.ContentType?.MediaType == "application/json")
        {
            var json = await request.Content.ReadAsStringAsync(cancellationToken);
            if (JsonNode.Parse(json) is JsonObject body)
            {
                foreach (var (key, value) in ExtraBody)
                    body[key] = System.Text.Json.JsonSerializer.SerializeToNode(value);
                // Reading consumed the original content, so it is replaced with new content
                // carrying the merged JSON.
                request.Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");
                Logger.LogDebug("{Provider} 请求体已注入: {Keys}", Provider, string.Join(",", ExtraBody.Keys));
            }
        }
        return await base.SendAsync(request, cancellationToken);
    }
}
