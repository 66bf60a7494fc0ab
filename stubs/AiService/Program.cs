// Stand-in for the AI service (outside service, can't be had): speaks the OpenAI protocol the app's client uses
// (DashScope / Hunyuan compatible mode). POST {base}/chat/completions answers, streamed (SSE) or not, by echoing the
// last user message with its length. It calls a tool only when asked in so many words: a last user message
// "调用工具 <name> <JSON arguments>" naming one of the request's tools is answered with that tool call, and the tool's
// result (a last message of role "tool") with "工具返回：<result>". POST {base}/embeddings returns, per input text, a 256-dim
// normalised vector of hashed character bigrams, so texts sharing words score high. Listens on 127.0.0.1 (--port=, default 5394).
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var port = args.Where(a => a.StartsWith("--port=")).Select(a => int.Parse(a["--port=".Length..])).LastOrDefault(5394);
var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
var app = builder.Build();

app.MapPost("{*path}", async (string path, HttpContext http) =>
{
    var body = await JsonNode.ParseAsync(http.Request.Body) ?? new JsonObject();
    var model = body["model"]?.GetValue<string>() ?? "stand-in";
    if (path.EndsWith("embeddings"))
    {
        var inputs = body["input"] is JsonArray arr ? arr.Select(n => n!.GetValue<string>()).ToList() : [body["input"]?.GetValue<string>() ?? ""];
        var data = inputs.Select((t, i) => new { @object = "embedding", index = i, embedding = Embed(t) });
        return Results.Json(new { @object = "list", model, data, usage = new { prompt_tokens = 0, total_tokens = 0 } });
    }
    if (!path.EndsWith("chat/completions")) return Results.NotFound();

    static string Text(JsonNode? m) => m?["content"] is JsonValue v ? v.GetValue<string>() : m?["content"]?.ToJsonString() ?? "";
    var messages = body["messages"] as JsonArray ?? [];
    var lastUser = messages.LastOrDefault(m => m?["role"]?.GetValue<string>() == "user");
    var question = Text(lastUser);
    var answer = messages.LastOrDefault()?["role"]?.GetValue<string>() == "tool" ? $"工具返回：{Text(messages.Last())}" : $"已收到你的消息（{question.Length} 字）：{question}";
    var ask = System.Text.RegularExpressions.Regex.Match(question, @"^调用工具 (\S+) (\{.*\})$", System.Text.RegularExpressions.RegexOptions.Singleline);
    var offered = (body["tools"] as JsonArray ?? []).Select(t => t?["function"]?["name"]?.GetValue<string>()).ToList();
    var call = answer.StartsWith("已收到") && ask.Success && offered.Contains(ask.Groups[1].Value)
        ? new { id = "call_" + Guid.NewGuid().ToString("N")[..12], type = "function", function = new { name = ask.Groups[1].Value, arguments = ask.Groups[2].Value } }
        : null;
    var id = "chatcmpl-" + Guid.NewGuid().ToString("N");
    var created = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    if (body["stream"]?.GetValue<bool>() != true)
        return Results.Json(new
        {
            id, @object = "chat.completion", created, model,
            choices = new[] { call == null
                ? new { index = 0, message = (object)new { role = "assistant", content = answer }, finish_reason = "stop" }
                : new { index = 0, message = (object)new { role = "assistant", content = (string?)null, tool_calls = new[] { call } }, finish_reason = "tool_calls" } },
            usage = new { prompt_tokens = question.Length, completion_tokens = answer.Length, total_tokens = question.Length + answer.Length }
        });

    http.Response.ContentType = "text/event-stream";
    async Task Send(object chunk) => await http.Response.WriteAsync("data: " + JsonSerializer.Serialize(chunk) + "\n\n");
    if (call != null)
    {
        await Send(new { id, @object = "chat.completion.chunk", created, model, choices = new[] { new { index = 0, delta = new { role = "assistant", tool_calls = new[] { new { index = 0, call.id, call.type, call.function } } }, finish_reason = (string?)null } } });
        await Send(new { id, @object = "chat.completion.chunk", created, model, choices = new[] { new { index = 0, delta = new { }, finish_reason = "tool_calls" } } });
        await http.Response.WriteAsync("data: [DONE]\n\n");
        return Results.Empty;
    }
    foreach (var piece in answer.Chunk(8).Select(c => new string(c)))
        await Send(new { id, @object = "chat.completion.chunk", created, model, choices = new[] { new { index = 0, delta = new { role = "assistant", content = piece }, finish_reason = (string?)null } } });
    await Send(new { id, @object = "chat.completion.chunk", created, model, choices = new[] { new { index = 0, delta = new { }, finish_reason = "stop" } } });
    await http.Response.WriteAsync("data: [DONE]\n\n");
    return Results.Empty;
});

app.Run();

static float[] Embed(string text)
{
    var v = new float[256];
    var t = text.ToLowerInvariant();
    for (var i = 0; i + 1 < t.Length; i++)
        if (!char.IsWhiteSpace(t[i]) && !char.IsWhiteSpace(t[i + 1]))
            v[(t[i] * 31 + t[i + 1]) % 256] += 1;
    var norm = MathF.Sqrt(v.Sum(x => x * x));
    return norm == 0 ? v : v.Select(x => x / norm).ToArray();
}
