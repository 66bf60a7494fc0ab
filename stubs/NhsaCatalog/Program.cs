// Stand-in for the NHSA public catalogue (outside service, can't be had): the national medical-insurance catalogue
// that 005's NhsaLookupService searches (005 reads QWX_NHSA_URL). Listens on 127.0.0.1 (--port=, default 5398).
// POST /catalogue takes a JSON array of entries (the fields of MedicalInsuranceLookupResult) and keeps them in memory,
// replacing an entry with the same MedicalInsuranceCode. POST /catalogue/search takes {keyword, factory, goodType,
// pageNo, pageSize} and answers {list, total, pageNo, pageSize}: keyword matches (contains, case-insensitive) the
// insurance name, product name, approval number or insurance code; factory matches either manufacturer field; both
// given → both must match; goodType, when given, must equal the entry's.
// POST /yb: the insurance platform's transaction endpoint (the address the province channels and the HLJ report
// service post to). It keeps every message it is sent (GET /yb/received?infno= lists them) and answers from them:
// 9001 issues a sign_no, 9002 ends it; 2102 settles the sent fee lines (fund pays the sum; the clearing type is the
// medical type) and keeps the settlement; 2103 reverses a kept settlement once (unknown or already reversed → infcode
// -1) and keeps the reversal; 3201 (3260: no insurance type, account pay counted in the fund) totals the kept
// settlements (not those 2601 reversed) of the clearing type in the period and answers stmt_rslt 0 when the sent
// totals equal them, else 1; 3203 keeps a clearing application and issues its clr_appy_evt_id, 3204 withdraws one
// (unknown → infcode -1); 2601 reverses a message it was sent once (a settlement with it; unknown or already reversed
// → infcode -1); 3508/3509/3510/3511 (stock, stock change, purchase, sale) and 3512/3513 (purchase, sale trace codes)
// list the records sent by 3501/3502/3503/3505, one row a trace code, the fields named as the queries name them
// (medins_list_codg, when sent, picks one goods item); 5201 lists a person's visits (psn_no, mdtrt_id) and 5203 (5260:
// by visit) a settlement, 5204 its fee lines, from the settlements it keeps; any other code is stored, infcode 0.
// Catalogue downloads: POST /yb/catalogue/{infno} publishes catalogue lines (text, one tab-separated row a line, as in
// the platform's files, oldest version first); 1301…1315 answer the lines published after the row that carries the sent
// version (data.ver, "0" = all) as a file (file_qury_no, filename, data_cnt), which 9102 then hands out as text.
// Trace filings: S3801 keeps the batches it is sent (by fixmedins_bchno) under one new trac_appy_evt_id, which it answers
// (data.trac_appy_evt_id); S3802 withdraws the filings it names (trac_appy_evt_id and fixmedins_bchno; any unknown →
// infcode -1, none withdrawn).
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;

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

var received = new ConcurrentQueue<JsonObject>();
var catalogues = new ConcurrentDictionary<string, List<string>>(); // infno → published catalogue lines
var files = new ConcurrentDictionary<string, string>();            // file_qury_no → file text
app.MapPost("/yb/catalogue/{infno}", async (string infno, HttpRequest req) =>
{
    var lines = (await new StreamReader(req.Body).ReadToEndAsync()).Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r'));
    catalogues.AddOrUpdate(infno, _ => lines.ToList(), (_, old) => old.Concat(lines).ToList());
    return Results.Ok(new { infno, total = catalogues[infno].Count });
});
var signIns = new ConcurrentDictionary<string, string>();        // sign_no → opter
var settlements = new ConcurrentDictionary<string, JsonObject>(); // setl_id → setlinfo, "reversed" when reversed
var clearings = new ConcurrentDictionary<string, JsonNode?>();      // clr_appy_evt_id → application as sent
var reversedMsgs = new ConcurrentDictionary<string, string>();      // omsgid → time reversed by 2601
var feeLines = new ConcurrentDictionary<string, JsonArray>();       // setl_id → the fee lines 2102 settled
var filings = new ConcurrentDictionary<string, JsonNode?>();        // trac_appy_evt_id|fixmedins_bchno → S3801 line as sent
app.MapPost("/yb", async (HttpRequest req) =>
{
    var msg = JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync())!.AsObject();
    // The channels send input as a JSON object or as a JSON string (or, encrypted, a string that is no JSON).
    if (msg["input"] is JsonValue v && v.TryGetValue<string>(out var text))
        try { msg["input"] = JsonNode.Parse(text); } catch (JsonException) { }
    received.Enqueue(msg);
    var infno = (string?)msg["infno"] ?? "";
    var input = msg["input"] as JsonObject;
    var now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    object Fail(string err) => new { infcode = -1, err_msg = err, inf_refmsgid = (string?)msg["msgid"] };
    object Ok(object output) => new { infcode = 0, err_msg = "", inf_refmsgid = (string?)msg["msgid"], output };
    switch (infno)
    {
        case "9001":
            var signNo = Guid.NewGuid().ToString("N")[..20];
            signIns[signNo] = (string?)input?["signIn"]?["opter_no"] ?? (string?)msg["opter"] ?? "";
            return Results.Json(Ok(new { signinoutb = new { sign_no = signNo, sign_time = now } }));
        case "9002":
            return signIns.TryRemove((string?)input?["signOut"]?["sign_no"] ?? (string?)msg["sign_no"] ?? "", out _)
                ? Results.Json(Ok(new { signoutoutb = new { sign_time = now } })) : Results.Json(Fail("签到编号不存在"));
        case "2102":
            var main = input?["druginfo"];
            var sum = (input?["drugdetail"] as JsonArray ?? new JsonArray())
                .Sum(d => decimal.TryParse(d?["det_item_fee_sumamt"]?.ToString(), out var a) ? a : 0m);
            var setl = new JsonObject
            {
                ["setl_id"] = "S" + Guid.NewGuid().ToString("N")[..18], ["mdtrt_id"] = "M" + Guid.NewGuid().ToString("N")[..18],
                ["psn_no"] = (string?)main?["psn_no"], ["psn_name"] = (string?)main?["psn_name"], ["insutype"] = (string?)main?["insutype"],
                ["mdtrt_cert_type"] = (string?)main?["mdtrt_cert_type"], ["med_type"] = (string?)main?["med_type"],
                ["medins_setl_id"] = (string?)msg["msgid"], ["setl_time"] = now, ["clr_type"] = (string?)main?["med_type"] ?? "41", ["clr_optins"] = (string?)msg["insuplc_admdvs"],
                ["medfee_sumamt"] = sum.ToString("0.00"), ["fund_pay_sumamt"] = sum.ToString("0.00"), ["hifp_pay"] = sum.ToString("0.00"),
                ["acct_pay"] = "0", ["psn_cash_pay"] = "0", ["balc"] = "0"
            };
            settlements[(string)setl["setl_id"]!] = setl;
            feeLines[(string)setl["setl_id"]!] = (input?["drugdetail"] as JsonArray)?.DeepClone().AsArray() ?? new JsonArray();
            return Results.Json(Ok(new { setlinfo = setl, setldetail = new JsonArray(), detlcutinfo = new JsonArray() }));
        case "2103":
            var setlId = (string?)input?["data"]?["setl_id"] ?? "";
            if (!settlements.TryGetValue(setlId, out var orig) || orig["reversed"] != null)
                return Results.Json(Fail(orig == null ? $"结算记录 {setlId} 不存在" : $"结算记录 {setlId} 已撤销"));
            orig["reversed"] = now;
            var back = orig.DeepClone().AsObject();
            back.Remove("reversed");
            back["setl_id"] = "S" + Guid.NewGuid().ToString("N")[..18];
            back["setl_time"] = now;
            foreach (var k in new[] { "medfee_sumamt", "fund_pay_sumamt", "hifp_pay" })
                back[k] = (-decimal.Parse((string)orig[k]!)).ToString("0.00");
            settlements[(string)back["setl_id"]!] = back;
            return Results.Json(Ok(new { setlinfo = back, setldetail = new JsonArray() }));
        case "1301" or "1302" or "1303" or "1305" or "1306" or "1307" or "1309" or "1314" or "1315":
            var published = catalogues.GetValueOrDefault(infno) ?? new List<string>();
            var ver = (string?)input?["data"]?["ver"] ?? "0";
            var newer = published.Skip(published.FindLastIndex(l => l.Split('\t').Contains(ver)) + 1).ToList();
            if (newer.Count == 0) return Results.Json(Ok(new { data_cnt = "0", file_qury_no = "", filename = "" }));
            var fileNo = Guid.NewGuid().ToString("N");
            files[fileNo] = string.Join("\n", newer);
            return Results.Json(Ok(new { data_cnt = newer.Count.ToString(), file_qury_no = fileNo, filename = $"{infno}_{fileNo}.txt" }));
        case "3201" or "3260":
            var stmt = input?["data"];
            var (from, to) = ((string?)stmt?["stmt_begndate"] ?? "", ((string?)stmt?["stmt_enddate"] ?? "") + " 23:59:59");
            var kept = settlements.Values.Where(x => x["voided"] == null && string.CompareOrdinal((string?)x["setl_time"], from) >= 0 && string.CompareOrdinal((string?)x["setl_time"], to) <= 0
                && (string?)x["clr_type"] == (string?)stmt?["clr_type"] && (infno == "3260" || (string?)x["insutype"] == (string?)stmt?["insutype"])).ToList();
            decimal Total(string k) => kept.Sum(x => decimal.Parse((string)x[k]!));
            var fund = Total("fund_pay_sumamt") + (infno == "3260" ? Total("acct_pay") : 0);
            var even = kept.Count == (int?)stmt?["fixmedins_setl_cnt"] && Total("medfee_sumamt") == (decimal?)stmt?["medfee_sumamt"]
                && fund == (decimal?)stmt?["fund_pay_sumamt"] && (infno == "3260" || Total("acct_pay") == (decimal?)stmt?["acct_pay"]);
            return Results.Json(Ok(new { stmtinfo = new {
                clr_type = (string?)stmt?["clr_type"], insutype = (string?)stmt?["insutype"], setl_optins = (string?)stmt?["setl_optins"],
                fixmedins_setl_cnt = kept.Count, medfee_sumamt = Total("medfee_sumamt"), fund_pay_sumamt = fund, acct_pay = Total("acct_pay"),
                stmt_rslt = even ? "0" : "1", stmt_rslt_dscr = even ? "对账平" : "对账不平" } }));
        case "2601":
            var omsgid = (string?)input?["data"]?["omsgid"] ?? "";
            if (!received.Any(m => (string?)m["msgid"] == omsgid && (string?)m["infno"] == (string?)input?["data"]?["oinfno"]) || !reversedMsgs.TryAdd(omsgid, now))
                return Results.Json(Fail(reversedMsgs.ContainsKey(omsgid) ? $"交易 {omsgid} 已冲正" : $"交易 {omsgid} 不存在"));
            foreach (var st in settlements.Values.Where(x => (string?)x["medins_setl_id"] == omsgid)) (st["reversed"], st["voided"]) = (now, now);
            return Results.Json(Ok(new { }));
        case "3508" or "3509" or "3510" or "3511" or "3512" or "3513":
            var upload = infno switch { "3508" => "3501", "3509" => "3502", "3510" or "3512" => "3503", _ => "3505" };
            var goodsCode = (string?)input?["data"]?["medins_list_codg"] ?? "";
            static string Camel(string k) => string.Concat(k.Split('_').Select((w, i) => i == 0 || w.Length == 0 ? w : char.ToUpperInvariant(w[0]) + w[1..]));
            var rows = received.Where(m => (string?)m["infno"] == upload)
                .SelectMany(m => (m["input"] as JsonObject)?.Select(p => p.Value).OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
                .Where(r => goodsCode == "" || (string?)r["fixmedins_hilist_id"] == goodsCode)
                .SelectMany(r => (r["drugtracinfo"] as JsonArray is { Count: > 0 } codes ? codes.Select(c => (string?)c?["drug_trac_codg"]) : new string?[] { null })
                    .Select(code =>
                    {
                        var row = new JsonObject();
                        foreach (var (k, v) in r) if (v is JsonValue) row[Camel(k)] = v.DeepClone();
                        (row["medinsListCodg"], row["medinsListName"], row["drugTracCodg"]) = ((string?)r["fixmedins_hilist_id"], (string?)r["fixmedins_hilist_name"], code);
                        return (JsonNode)row;
                    }));
            return Results.Json(Ok(new JsonArray(rows.ToArray())));
        case "5201" or "5203" or "5260" or "5204":
            var q5 = input?["data"];
            bool Is(JsonObject x, string k) => string.IsNullOrEmpty((string?)q5?[k]) || (string?)x[k] == (string?)q5?[k];
            var found = settlements.Values.Where(x => x["voided"] == null && Is(x, "psn_no") && Is(x, "mdtrt_id") && Is(x, "med_type") && (infno == "5201" || Is(x, "setl_id"))).ToList();
            if (infno == "5201")
                return Results.Json(Ok(new { mdtrtinfo = found.Select(x => new { mdtrt_id = (string?)x["mdtrt_id"], psn_no = (string?)x["psn_no"], psn_name = (string?)x["psn_name"],
                    med_type = (string?)x["med_type"], insutype = (string?)x["insutype"], begntime = (string?)x["setl_time"], endtime = (string?)x["setl_time"] }) }));
            if (infno == "5260") return Results.Json(Ok(new { setlinfo = found }));
            if (found.Count == 0) return Results.Json(Fail("未找到结算记录"));
            if (infno == "5203") return Results.Json(Ok(new { setlinfo = found[0], setldetail = new JsonArray() }));
            return Results.Json(Ok(new JsonArray(feeLines.GetValueOrDefault((string)found[0]["setl_id"]!, new JsonArray()).Select((l, i) =>
            {
                var line = l!.DeepClone().AsObject();
                (line["feedetl_sn"], line["hilist_code"], line["setl_id"], line["mdtrt_id"]) = ((i + 1).ToString(), (string?)l["med_list_codg"], (string?)found[0]["setl_id"], (string?)found[0]["mdtrt_id"]);
                return (JsonNode)line;
            }).ToArray())));
        case "3203":
            var evtId = "C" + Guid.NewGuid().ToString("N")[..18];
            clearings[evtId] = input?["data"]?.DeepClone();
            return Results.Json(Ok(new { result = new { clr_appy_evt_id = evtId } }));
        case "3204":
            return clearings.TryRemove((string?)input?["data"]?["clr_appy_evt_id"] ?? "", out _)
                ? Results.Json(Ok(new { })) : Results.Json(Fail("清算申请事件不存在"));
        case "S3801":
            var tracId = "T" + Guid.NewGuid().ToString("N")[..18];
            foreach (var line in input?["data"] as JsonArray ?? new JsonArray())
                filings[$"{tracId}|{(string?)line?["fixmedins_bchno"]}"] = line?.DeepClone();
            return Results.Json(Ok(new { data = new { trac_appy_evt_id = tracId } }));
        case "S3802":
            var named = (input?["data"] as JsonArray ?? new JsonArray()).Select(l => $"{(string?)l?["trac_appy_evt_id"]}|{(string?)l?["fixmedins_bchno"]}").ToList();
            if (named.FirstOrDefault(k => !filings.ContainsKey(k)) is { } unknown)
                return Results.Json(Fail($"追溯申请事件 {unknown.Replace("|", " 批次 ")} 不存在"));
            foreach (var k in named) filings.TryRemove(k, out _);
            return Results.Json(Ok(new { data = new JsonArray() }));
        case "9102":
            return files.TryGetValue((string?)input?["fsDownloadIn"]?["file_qury_no"] ?? "", out var file)
                ? Results.Text(file) : Results.Json(Fail("文件不存在"));
        default:
            return Results.Json(Ok(new { }));
    }
});
app.MapGet("/yb/received", (string? infno) => received.Where(m => infno == null || (string?)m["infno"] == infno));

app.Run();

record Query(string? Keyword, string? Factory, string? GoodType, int PageNo, int PageSize);
