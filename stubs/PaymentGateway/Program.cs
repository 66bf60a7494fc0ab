// Stand-in for the payment gateway (outside service, can't be had): the Huifu gateway (`https://api.huifu.com`, the
// 网关地址 of 系统设置 → 聚合支付). Every trade call (pay, query, close, refund, refund query, bill query) answers
// trans_stat "P" (processing: nothing is ever paid or refunded). The merchant onboarding is the cloud admin's
// (stubs/AdminCloud). Replies are signed with a key pair made in memory at start; its public
// half (GET /public-key) is what the settings page's 汇付公钥 must hold for the replies to verify.
// Listens on 127.0.0.1 (--port=, default 5395).
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var port = args.Where(a => a.StartsWith("--port=")).Select(a => int.Parse(a["--port=".Length..])).LastOrDefault(5395);
var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
var app = builder.Build();
using var key = RSA.Create(2048);

app.MapGet("/public-key", () => Convert.ToBase64String(key.ExportSubjectPublicKeyInfo()));

app.MapPost("/{**path}", async (HttpRequest request) =>
{
    var asked = (await JsonNode.ParseAsync(request.Body))?["data"];
    var data = new JsonObject
    {
        ["resp_code"] = "00000100",
        ["resp_desc"] = "交易处理中（支付网关替身：不会支付）",
        ["trans_stat"] = "P",
    };
    foreach (var name in new[] { "req_seq_id", "req_date", "huifu_id", "trade_type", "trans_amt", "ord_amt" })
        if (asked?[name] is JsonNode value) data[name] = value.DeepClone();
    var dataJson = data.ToJsonString();
    var sign = Convert.ToBase64String(key.SignData(Encoding.UTF8.GetBytes(dataJson), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
    return Results.Text("{\"data\":" + dataJson + ",\"sign\":" + JsonSerializer.Serialize(sign) + "}", "application/json");
});

app.Run();
