// Stand-in for the NHSA public catalogue (outside service, can't be had): the national medical-insurance catalogue
// that 005's NhsaLookupService searches (005 reads QWX_NHSA_URL). Listens on 127.0.0.1 (--port=, default 5398).
// POST /catalogue takes a JSON array of entries (the fields of MedicalInsuranceLookupResult) and keeps them in memory,
// replacing an entry with the same MedicalInsuranceCode. POST /catalogue/search takes {keyword, factory, goodType,
// pageNo, pageSize} and answers {list, total, pageNo, pageSize}: keyword matches (contains, case-insensitive) the
// insurance name, product name, approval number or insurance code; factory matches either manufacturer field; both
// given → both must match; goodType, when given, must equal the entry's.
using System.Collections.Concurrent;
using System.Text.Json;

var port = args.Where(a => a.StartsWith("--port=")).Select(a => int.Parse(a["--port=".Length..])).LastOrDefault(5398);
var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
var app = builder.Build();

var entries = new ConcurrentDictionary<string, JsonElement>(); // MedicalInsuranceCode → entry as sent

static string F(JsonElement e, string name) =>
    e.EnumerateObject().FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).Value is
        { ValueKind: JsonValueKind.String } v ? v.GetString() ?? "" : "";
static bool Has(string value, string part) => value.Contains(part, StringComparison.OrdinalIgnoreCase);

app.MapPost("/catalogue", (JsonElement[] items) =>
{
    foreach (var item in items)
        entries[F(item, "medicalInsuranceCode")] = item.Clone();
    return Results.Ok(new { stored = items.Length, total = entries.Count });
});

app.MapPost("/catalogue/search", (Query q) =>
{
    var keyword = (q.Keyword ?? "").Trim();
    var factory = (q.Factory ?? "").Trim();
    var rows = entries.Values
        .Where(e => keyword == "" || new[] { "medicalInsuranceName", "productName", "aprvno", "medicalInsuranceCode" }
            .Any(n => Has(F(e, n), keyword)))
        .Where(e => factory == "" || Has(F(e, "factory"), factory) || Has(F(e, "medicalInsuranceFactory"), factory))
        .Where(e => string.IsNullOrEmpty(q.GoodType) || F(e, "goodType") == q.GoodType)
        .OrderBy(e => F(e, "medicalInsuranceCode"), StringComparer.Ordinal)
        .ToList();
    var pageNo = Math.Max(1, q.PageNo);
    var pageSize = q.PageSize > 0 ? q.PageSize : 20;
    return Results.Json(new { list = rows.Skip((pageNo - 1) * pageSize).Take(pageSize), total = rows.Count, pageNo, pageSize });
});

app.Run();

record Query(string? Keyword, string? Factory, string? GoodType, int PageNo, int PageSize);
