// Stand-in for the licence server (outside service, can't be had): always refuses every call LicenseApiClient makes
// (activate, trial, sync, public keys, tenant API secret) with HTTP 403 and the Admin error body { code, error, data: null }.
// It issues no licence, no key and no secret. Listens on 127.0.0.1 (--port=, default 5393).
var port = args.Where(a => a.StartsWith("--port=")).Select(a => int.Parse(a["--port=".Length..])).LastOrDefault(5393);
var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
var app = builder.Build();

IResult Refuse(string error) => Results.Json(new { code = 403, error, data = (object?)null }, statusCode: 403);

app.MapPost("/api/license/activate", () => Refuse("授权服务器拒绝激活该激活码"));
app.MapPost("/api/license/trial", () => Refuse("授权服务器拒绝发放试用"));
app.MapPost("/api/license/sync", () => Refuse("授权服务器未找到本机的授权记录"));
app.MapGet("/api/license/public-keys", () => Refuse("授权服务器拒绝提供公钥"));
app.MapPost("/api/license/tenant-api-secret", () => Refuse("授权服务器拒绝下发 TenantApiSecret"));

app.Run();
