// Stand-in for the cloud admin server (outside service, can't be had; 005 reads its address from QWX_ADMIN_CLOUD_URL).
// Listens on 127.0.0.1 (--port=, default 5399). Holds in memory what it is sent: import-mapping templates
// (POST /import-template), poster templates with canvas and dynamic fields (POST /poster-template), drug-regulator records
// with their image addresses (POST /drug) and files (POST /files/{name}, served again at GET /files/{name}). It answers the
// program's calls from that store in the admin's { code, error, data } wrapper: /api/import-template/list,
// /api/poster-template/list and /detail, /api/drug/search-yaojian, match-yaojian, match-image and match-yaojian-batch.
// The Huifu merchant onboarding (/api/huifu-merchant/*) reports the shop as not open and refuses to apply or to hand out
// credentials: no merchant is ever opened.
using System.Collections.Concurrent;

var port = args.Where(a => a.StartsWith("--port=")).Select(a => int.Parse(a["--port=".Length..])).LastOrDefault(5399);
var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
// Fields not filled are left out of the replies, so the caller's DTO keeps its own defaults ("" rather than null).
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull);
var app = builder.Build();

var importTemplates = new ConcurrentDictionary<string, ImportTemplate>();
var posters = new ConcurrentDictionary<Guid, PosterTemplate>();
var drugs = new ConcurrentDictionary<string, Drug>();   // Id → record
var files = new ConcurrentDictionary<string, (byte[] Bytes, string Type)>();

IResult Ok(object? data) => Results.Json(new { code = 200, error = (string?)null, data });
bool Has(string? value, string? part) => string.IsNullOrEmpty(part) || (value ?? "").Contains(part, StringComparison.OrdinalIgnoreCase);
List<Drug> ByApproval(string? aprvno) => drugs.Values.Where(d => string.Equals(d.ApprovalNumber?.Trim(), aprvno?.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();

app.MapPost("/import-template", (ImportTemplate t) => importTemplates[(t = t with { Id = t.Id ?? Guid.NewGuid().ToString() }).Id!] = t);
app.MapPost("/poster-template", (PosterTemplate t) => posters[(t = t with { Id = t.Id == Guid.Empty ? Guid.NewGuid() : t.Id }).Id] = t);
app.MapPost("/drug", (Drug d) => drugs[(d = d with { Id = d.Id ?? Guid.NewGuid().ToString() }).Id!] = d);
app.MapPost("/files/{name}", async (string name, HttpRequest request) =>
{
    using var body = new MemoryStream();
    await request.Body.CopyToAsync(body);
    files[name] = (body.ToArray(), request.ContentType ?? "application/octet-stream");
    return Results.Ok(new { url = $"http://127.0.0.1:{port}/files/{name}" });
});
app.MapGet("/files/{name}", (string name) => files.TryGetValue(name, out var f) ? Results.File(f.Bytes, f.Type) : Results.NotFound());

app.MapGet("/api/import-template/list", (string? targetType) =>
    Ok(importTemplates.Values.Where(t => string.IsNullOrEmpty(targetType) || string.Equals(t.TargetType, targetType, StringComparison.OrdinalIgnoreCase)).ToList()));

app.MapGet("/api/poster-template/list", (string? sceneType) =>
    Ok(posters.Values.Where(p => string.IsNullOrEmpty(sceneType) || p.SceneType == sceneType)
        .Select(p => new { p.Id, p.Name, p.SceneType, p.SeriesCode, p.ItemCode, p.PreviewUrl, p.CanvasWidth, p.CanvasHeight }).ToList()));
app.MapGet("/api/poster-template/detail", (Guid id) => posters.TryGetValue(id, out var p)
    ? Ok(new { p.Id, p.Name, p.CanvasWidth, p.CanvasHeight, p.TemplateJson, DynamicFields = p.DynamicFields ?? new() })
    : Results.Json(new { code = 404, error = "模板不存在", data = (object?)null }));

IResult Refuse(string error) => Results.Json(new { code = 403, error, data = (object?)null }, statusCode: 403);
app.MapPost("/api/huifu-merchant/status", () => Ok(new { canTrade = false }));
app.MapPost("/api/huifu-merchant/apply", () => Refuse("线上收款开通服务不可用（云端管理服务的替身不办理商户进件）"));
app.MapPost("/api/huifu-merchant/credentials", () => Refuse("线上收款尚未开通，无法下发收款参数"));

app.MapGet("/api/drug/search-yaojian", (string? name, string? aprvno, string? factory, int? pageIndex, int? pageSize) =>
{
    var hits = drugs.Values.Where(d => Has(d.ProductName, name) && Has(d.ApprovalNumber, aprvno) && Has(d.Manufacturer, factory)).ToList();
    var size = pageSize is > 0 ? pageSize.Value : 20;
    return Ok(new { totalCount = hits.Count, items = hits.Skip((Math.Max(pageIndex ?? 1, 1) - 1) * size).Take(size).ToList() });
});
app.MapGet("/api/drug/match-yaojian", (string? approvalNumber) => Ok(ByApproval(approvalNumber).FirstOrDefault()));
app.MapGet("/api/drug/match-image", (string? approvalNumber) =>
{
    var d = ByApproval(approvalNumber).FirstOrDefault(x => x.ImageUrls is { Count: > 0 });
    return Ok(new { matched = d != null, approvalNumber, externalDrugId = d?.Id ?? "", imageUrls = d?.ImageUrls ?? new List<string>() });
});
app.MapPost("/api/drug/match-yaojian-batch", (BatchRequest req) =>
    Ok(new { items = (req.ApprovalNumbers ?? new()).Select(a => new { approvalNumber = a, matchCount = ByApproval(a).Count, record = ByApproval(a).FirstOrDefault() }).ToList() }));

app.Run();

record ImportTemplate(string? Id, string? TemplateName, string? TargetType, string? MappingJson, string? Remark);
record DynamicField(string? Key, string? Label, string? FieldType, string? DefaultValue, string? Group);
record PosterTemplate(Guid Id, string? Name, string? SceneType, string? SeriesCode, string? ItemCode, string? PreviewUrl,
    int CanvasWidth, int CanvasHeight, string? TemplateJson, List<DynamicField>? DynamicFields);
record Drug(string? Id, string? DrugCode, string? ApprovalNumber, string? ProductName, string? DosageForm, string? Specification,
    string? LicenseHolder, string? LicenseHolderEn, string? Manufacturer, string? ManufacturerEn, string? DrugCodeRemark,
    string? Source, List<string>? ImageUrls);
record BatchRequest(List<string>? ApprovalNumbers);
