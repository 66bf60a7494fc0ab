/*
 * Turns text into embedding vectors and scores pairs of vectors. GetEmbeddingsAsync uses the
 * in-process LocalEmbeddingService when it reports available. Otherwise it calls a remote
 * /embeddings endpoint, first with an input-array body in TryOpenAiFormat and then, if that yields
 * nothing, with a texts-array body in TryMiniMaxFormat. Both remote paths can read the vectors
 * layout through ParseMiniMaxResponse and turn their failures into null, so the batch method
 * returns an empty list when nothing works. CosineSimilarity is a pure helper for comparing the
 * vectors.
 */
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Jalvanor.Erp.Windows.Service.Services.AI
{
    /// <summary>
    /// Embedding 向量化服务。
    /// 优先使用本地 bge-small-zh-v1.5 模型,
    /// 不可用时回退到 OpenAI 格式 API, 再回退到 MiniMax 原生格式。
    /// 格式: { "model": "...", "input": ["text1"] }
    /// 响应: { "data": [{ "index": 0, "embedding": [0.001, -0.02, ...] }] }
    /// </summary>
    public class EmbeddingService
    {
        private readonly IHttpClientFactory HttpClientFactory;
        private readonly LocalEmbeddingService LocalEmbeddingServiceInstance;
        private readonly ILogger<EmbeddingService> Logger;

        public EmbeddingService(IHttpClientFactory httpClientFactory,
            LocalEmbeddingService localEmbeddingService,
            ILogger<EmbeddingService> logger)
        {
            HttpClientFactory = httpClientFactory;
            LocalEmbeddingServiceInstance = localEmbeddingService;
            Logger = logger;
        }

        /// <summary>
        /// 获取单个文本的向量。优先本地模型，回退 API。
        /// </summary>
        public async Task<float[]> GetEmbeddingAsync(string text,
            AiSettings settings,
            CancellationToken ct = default)
        {
            var results = await GetEmbeddingsAsync(new[] { text }, settings, ct);
            // An empty array stands for failure, and CosineSimilarity returns 0 for it.
            return results.FirstOrDefault() ?? Array.Empty<float>();
        }

        /// <summary>
        /// 批量获取多个文本的向量。优先本地模型, 回退 API。
        /// </summary>
        public async Task<List<float[]>> GetEmbeddingsAsync(IEnumerable<string> texts,
            AiSettings settings,
            CancellationToken ct = default)
        {
            // The sequence is materialised once, so it is not enumerated twice and the same list
            // reaches whichever backend runs.
            var textList = texts.ToList();
            if (!textList.Any())
                return new List<float[]>();

            // 优先使用本地模型
            if (LocalEmbeddingServiceInstance.IsAvailable)
            {
                Logger.LogInformation("使用本地 Embedding 模型 (bge-small-zh-v1.5), textCount={Count}", textList.Count);
                // The local model runs on a thread-pool thread. The token cancels only before that
                // work starts, not while it runs.
                return await Task.Run(() => LocalEmbeddingServiceInstance.GetEmbeddings(textList), ct);
            }

            // 回退: OpenAI API
            Logger.LogInformation("本地模型不可用，使用 API Embedding");
            // The trailing slash is removed before `/embeddings` is appended, so `.../v1/` and
            // `.../v1` reach the same URL.
            var endpoint = settings.EffectiveEmbeddingEndpoint.TrimEnd('/');
            var apiKey = settings.EffectiveEmbeddingApiKey;
            var model = settings.EffectiveEmbeddingModel;
            Logger.LogInformation("Embedding 请求: endpoint={Endpoint}, model={Model}, textCount={Count}",
                endpoint, model, textList.Count);
            // A null result and an empty result are treated alike; either one moves on to the next
            // format.
            var results = await TryOpenAiFormat(endpoint, apiKey, model, textList, ct);
            if (results != null && results.Count > 0)
                return results;

            Logger.LogInformation("OpenAI 格式无结果，尝试 MiniMax 原生格式...");
            results = await TryMiniMaxFormat(endpoint, apiKey, model, textList, ct);
            if (results != null && results.Count > 0)
                return results;

            // Reached only when both formats fail; the caller gets an empty list, not an
            // exception.
            Logger.LogWarning("两种格式均未返回有效向量");
            return new List<float[]>();
        }

        private async Task<List<float[]>?> TryOpenAiFormat(string endpoint, string apiKey, string model,
            List<string> textList, CancellationToken ct)
        {
            try
            {
                var http = HttpClientFactory.CreateClient("Embedding");
                var body = JsonSerializer.Serialize(new
                {
                    model = model,
                    input = textList
                });
                // Headers go on the request rather than the client, so the named client's defaults
                // stay untouched.
                var request = new HttpRequestMessage(HttpMethod.Post, $"{endpoint}/embeddings")
                {
                    Content = new StringContent(body, Encoding.UTF8, "application/json")
                };
                request.Headers.Add("Authorization", $"Bearer {apiKey}");

                var response = await http.SendAsync(request, ct);
                var respBody = await response.Content.ReadAsStringAsync(ct);

                if (!response.IsSuccessStatusCode)
                {
                    // This is logged at Debug, while TryMiniMaxFormat logs its own failures at
                    // Warning.
                    Logger.LogDebug("OpenAI 格式请求失败: {StatusCode}", response.StatusCode);
                    return null;
                }

                var doc = JsonSerializer.Deserialize<JsonElement>(respBody);

                if (doc.TryGetProperty("data", out var dataArr) &&
                    dataArr.ValueKind == JsonValueKind.Array)
                {
                    var results = new List<float[]>();
                    // Sorting by the index field keeps the vector order in line with the input
                    // order. A missing index or embedding property throws, and the method returns
                    // null from the catch.
                    foreach (var item in dataArr.EnumerateArray().OrderBy(x => x.GetProperty("index").GetInt32()))
                    {
                        var embedding = item.GetProperty("embedding");
                        var vec = embedding.EnumerateArray()
                            .Select(v => v.GetSingle())
                            .ToArray();
                        results.Add(vec);
                    }
                    if (results.Count > 0)
                    {
                        Logger.LogInformation("OpenAI 格式成功: 返回 {Count} 个向量 (dim={Dim})", results.Count, results[0].Length);
                        return results;
                    }
                }

                // A reply without a usable data array is still searched for a vectors array, so a
                // response in the other layout is accepted here.
                var miniMaxResults = ParseMiniMaxResponse(doc);
                if (miniMaxResults != null && miniMaxResults.Count > 0)
                {
                    Logger.LogInformation("OpenAI 请求但返回 MiniMax 格式: {Count} 个向量", miniMaxResults.Count);
                    return miniMaxResults;
                }

                Logger.LogDebug("OpenAI 格式响应无有效数据: {Body}", respBody.Length > 300 ? respBody[..300] : respBody);
                return null;
            }
            catch (Exception ex)
            {
                Logger.LogDebug(ex, "OpenAI 格式请求异常");
                return null;
            }
        }

        private async Task<List<float[]>?> TryMiniMaxFormat(string endpoint, string apiKey, string model,
            List<string> textList, CancellationToken ct)
        {
            try
            {
                var http = HttpClientFactory.CreateClient("Embedding");
                var body = JsonSerializer.Serialize(new
                {
                    model = model,
                    texts = textList,
                    type = "db"
                });
                // Same URL as the first attempt; only the body changes, using texts instead of
                // input and a fixed type of db.
                var request = new HttpRequestMessage(HttpMethod.Post, $"{endpoint}/embeddings")
                {
                    Content = new StringContent(body, Encoding.UTF8, "application/json")
                };
                request.Headers.Add("Authorization", $"Bearer {apiKey}");

                var response = await http.SendAsync(request, ct);
                var respBody = await response.Content.ReadAsStringAsync(ct);

                if (!response.IsSuccessStatusCode)
                {
                    Logger.LogWarning("MiniMax 格式请求失败: {StatusCode}, {Body}",
                        response.StatusCode, respBody.Length > 300 ? respBody[..300] : respBody);
                    return null;
                }

                var doc = JsonSerializer.Deserialize<JsonElement>(respBody);

                // 检查 MiniMax 业务错误 (HTTP 200 但 base_resp 返回失败)
                if (doc.TryGetProperty("base_resp", out var baseResp))
                {
                    // An HTTP 200 with a non-zero status_code in base_resp counts as a failure. A
                    // missing status_code does not.
                    if (baseResp.TryGetProperty("status_code", out var statusCode) &&
                        statusCode.GetInt32() != 0)
                    {
                        var msg2 = baseResp.TryGetProperty("status_msg", out var sm)
                            ? sm.GetString() : "unknown";
                        Logger.LogWarning("MiniMax API 业务错误: code={Code}, msg={Msg}",
                            statusCode.GetInt32(), msg2);
                        return null;
                    }
                }

                var results = ParseMiniMaxResponse(doc);
                if (results != null && results.Count > 0)
                    Logger.LogInformation("MiniMax 格式成功: 返回 {Count} 个向量 (dim={Dim})",
                        results.Count, results[0].Length);
                // This may return an empty list rather than null; the caller's Count check treats
                // both the same.
                return results;
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "MiniMax 格式请求异常");
                return null;
            }
        }

        private List<float[]>? ParseMiniMaxResponse(JsonElement json)
        {
            // Null means the vectors property is absent or not an array. An empty list means it
            // was present but held no usable entry.
            if (!json.TryGetProperty("vectors", out var vectorsArr) ||
                vectorsArr.ValueKind != JsonValueKind.Array)
                return null;

            var results = new List<float[]>();
            foreach (var vec in vectorsArr.EnumerateArray())
            {
                // Non-array and empty entries are skipped, so the result can be shorter than the
                // input and later vectors move up one position.
                if (vec.ValueKind == JsonValueKind.Array)
                {
                    var floats = vec.EnumerateArray().Select(v => v.GetSingle()).ToArray();
                    if (floats.Length > 0)
                        results.Add(floats);
                }
            }
            return results;
        }

        /// <summary>
        /// 计算两个向量的余弦相似度。
        /// </summary>
        public static float CosineSimilarity(float[] a, float[] b)
        {
            // Different lengths, or empty vectors, give 0 instead of throwing.
            if (a.Length != b.Length || a.Length == 0)
                return 0f;

            float dot = 0f, normA = 0f, normB = 0f;
            for (int i = 0; i < a.Length; i++)
            {
                dot += a[i] * b[i];
                normA += a[i] * a[i];
                normB += b[i] * b[i];
            }

            // Example: a = [1,0] and b = [1,1] give a dot product of 1 and norms of 1 and about
            // 1.414, so the result is about 0.707. A zero vector gives 0, which avoids dividing by
            // zero.
            var denom = MathF.Sqrt(normA) * MathF.Sqrt(normB);
            return denom == 0 ? 0 : dot / denom;
        }
    }
}
