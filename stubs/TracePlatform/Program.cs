// Stand-in for the trace-code platform (outside service, can't be had): the AliHealth 码上放心 gateway
// (`https://gw.api.taobao.com/router/rest`; 005 reads QWX_ALIHEALTH_TOP_URL). Listens on 127.0.0.1 (--port=, default
// 5397); with --app-secret= it checks each request's md5 signature. Keeps in memory what it is sent: bills
// (uploadinoutbill / uploadretail; a code that is not 20 digits is refused, the rest accepted) and the packing relations a
// manufacturer reports (POST /codes: parent_code, child_codes comma-separated, code_pack_level; optional physic_name,
// batch_no, expire_date for the code detail). It answers bill status, refused codes, code relations, code activation, code
// detail and the upstream out-bills addressed to an enterprise from that store, and the bills an enterprise uploaded
// (searchbill, retail.searchbill); enterprises reported with saveent are kept and found again by name (getentinfolist);
// the service end date is a year from today. Other methods get the gateway's "invalid method" error.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

// Serves an in-memory imitation of the TOP gateway as an ASP.NET minimal API. POST /codes fills
// the children and drugs maps; POST /router/rest reads the form, checks the signature when a
// secret is given, then dispatches on the method parameter. Uploads fill bills and saveent fills
// ents, and every query reads those four shared maps, so relation, activation and detail answers
// stay empty until /codes or a bill has named the code. Replies sit under the method name with its
// dots turned to underscores plus "_response", and Ok adds the response_success and success flags
// around the model.
var port = args.Where(a => a.StartsWith("--port=")).Select(a => int.Parse(a["--port=".Length..])).LastOrDefault(5397);
var secret = args.Where(a => a.StartsWith("--app-secret=")).Select(a => a["--app-secret=".Length..]).LastOrDefault();
var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
var app = builder.Build();

var bills = new ConcurrentDictionary<string, Bill>();               // bill_code → bill
var children = new ConcurrentDictionary<string, List<(string Code, string Level)>>(); // parent → children
var ents = new ConcurrentDictionary<string, System.Text.Json.Nodes.JsonNode>(); // ref_ent_id → reported enterprise
var drugs = new ConcurrentDictionary<string, (string Name, string BatchNo, string ExpireDate)>(); // code → what the maker reported

app.MapPost("/codes", async (HttpRequest http) =>
{
    var f = await http.ReadFormAsync();
    var list = f["child_codes"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .Select(c => (c, f["code_pack_level"].ToString())).ToList();
    children[f["parent_code"].ToString()] = list;
    foreach (var code in list.Select(x => x.c).Append(f["parent_code"].ToString()))
        drugs[code] = (f["physic_name"].ToString(), f["batch_no"].ToString(), f["expire_date"].ToString());
    return Results.Ok(new { parent = f["parent_code"].ToString(), children = list.Count });
});

app.MapPost("/router/rest", async (HttpRequest http) =>
{
    var form = await http.ReadFormAsync();
    var p = form.ToDictionary(kv => kv.Key, kv => kv.Value.ToString());
    string P(string name) => p.TryGetValue(name, out var v) ? v : null;
    var method = P("method") ?? "";
    // Without --app-secret every request passes unchecked, and even with it only the signature is
    // checked here; the TOP gateway also requires a valid app_key and timestamp.
    if (secret != null && !string.Equals(Sign(p, secret), P("sign"), StringComparison.OrdinalIgnoreCase))
        return Results.Json(new { error_response = new { code = 25, msg = "Invalid signature" } });
    object Reply(object body) => new Dictionary<string, object> { [method.Replace('.', '_') + "_response"] = body };
    object Ok(string key, object model) => new Dictionary<string, object> { ["response_success"] = true, ["success"] = true, [key] = model };
    string ent = P("ref_ent_id") ?? P("ref_user_id");
    switch (method)
    {
        case "alibaba.alihealth.drugtrace.top.lsyd.uploadinoutbill":
        case "alibaba.alihealth.drugtrace.top.lsyd.uploadretail":
        {
            var code = P("bill_code");
            var codes = (P("trace_codes") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var bill = new Bill(code, ent, P("bill_type"), P("bill_time"), P("from_user_id"), P("to_user_id"), codes,
                codes.Where(c => !Regex.IsMatch(c, @"^\d{20}$")).ToList(), DateTime.Now);
            if (!bills.TryAdd(code ?? "", bill))
                return Results.Json(Reply(new { response_success = false, msg_code = "BILL_EXISTS", msg_info = "单据号已上传" }));
            return Results.Json(Reply(new { response_success = true, model = code }));
        }
        case "alibaba.alihealth.drugtrace.top.lsyd.query.billstatus":
        {
            var rows = bills.Values.Where(b => b.RefEntId == ent && (P("bill_code") is not { Length: > 0 } bc || b.Code == bc))
                .Select(b => new
                {
                    bill_code = b.Code, bill_time = b.BillTime, bill_type = b.BillType, ref_user_id = b.RefEntId,
                    from_user_id = b.FromUserId, to_user_id = b.ToUserId, crt_date = b.Received.ToString("yyyy-MM-dd HH:mm:ss"),
                    result_type = b.Refused.Count == b.Codes.Length && b.Codes.Length > 0 ? "4" : "3",
                    sub_process_flag = b.Refused.Count > 0 && b.Refused.Count < b.Codes.Length ? "52" : "",
                    process_info = b.Refused.Count == 0 ? $"处理成功，{b.Codes.Length} 个码" : $"{b.Refused.Count} 个码格式错误",
                }).ToList();
            return Results.Json(Reply(new { result = Ok("model", new { total_num = rows.Count, result_list = rows }) }));
        }
        case "alibaba.alihealth.drugtrace.top.lsyd.listbillprocesspartsuccess":
        {
            var refused = bills.TryGetValue(P("bill_code") ?? "", out var b) && b.RefEntId == ent ? b.Refused : new List<string>();
            var rows = refused.Select(c => new { code = c, error_code = "CODE_FORMAT", error_code_desc = "码格式错误", process_status_reason_desc = "追溯码应为 20 位数字" }).ToList();
            return Results.Json(Reply(Ok("model", new { result = rows, pages = 1, total_num = rows.Count })));
        }
        case "alibaba.alihealth.drugtrace.top.lsyd.query.relation":
        {
            var parent = P("code") ?? "";
            var list = children.TryGetValue(parent, out var c) ? c : new();
            var rel = new
            {
                code_relation_list = new[] { new { code = parent, code_level = "2", code_pack_level = "", parent_code = "", status = "" } }
                    .Concat(list.Select(x => new { code = x.Code, code_level = "1", code_pack_level = x.Level, parent_code = parent, status = "" })),
            };
            return Results.Json(Reply(new { result = Ok("model_list", children.ContainsKey(parent) ? new[] { rel } : Array.Empty<object>()) }));
        }
        case "alibaba.alihealth.drugtrace.top.lsyd.querycodeactive":
        {
            // answers the codes that are not active: neither reported by a manufacturer nor accepted in a bill
            var inactive = (P("codes") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Where(c => !Known(c)).ToList();
            return Results.Json(Reply(Ok("models", inactive)));
        }
        case "alibaba.alihealth.drugtrace.top.lsyd.query.codedetail":
        {
            var models = (P("codes") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Where(Known).Select(c => new
            {
                code = c, code_level = children.ContainsKey(c) ? "2" : "1", package_level = children.ContainsKey(c) ? "2" : "1",
                drug_ent_base_dto = new { physic_name = drugs.TryGetValue(c, out var d) ? d.Name : "" },
                code_produce_info_dto = new { produce_info_list = new[] { new { batch_no = d.BatchNo ?? "", expire_date = d.ExpireDate ?? "" } } },
                code_relation_list = (children.TryGetValue(c, out var l) ? l : new()).Select(x => new { code = x.Code, parent_code = c }),
            }).ToList();
            return Results.Json(Reply(new { result = Ok("models", models) }));
        }
        case "alibaba.alihealth.drugtrace.top.lsyd.listupout":
        {
            var rows = bills.Values.Where(b => b.ToUserId == ent && (P("bill_code") is not { Length: > 0 } bc || b.Code == bc))
                .Select(b => new { bill_code = b.Code, bill_time = b.BillTime, bill_type = b.BillType, from_user_id = b.FromUserId,
                                   from_ref_user_id = b.RefEntId, to_user_id = b.ToUserId, code_count = b.Codes.Length, status = "1" }).ToList();
            return Results.Json(Reply(new { result = Ok("model", new { total_num = rows.Count, result_list = rows }) }));
        }
        case "alibaba.alihealth.drug.lsyd.saveent":
        {
            var entReq = System.Text.Json.Nodes.JsonNode.Parse(P("add_ent_req") ?? "{}")!;
            var refEntId = "REF" + (10000000 + ents.Count + 1);
            entReq["ref_ent_id"] = refEntId;
            ents[refEntId] = entReq;
            return Results.Json(Reply(new { result = Ok("model", new { add_sucess = true, par_ref_ent_id = refEntId }) }));
        }
        case "alibaba.alihealth.drug.lsyd.getentinfolist":
        {
            var name = (string)System.Text.Json.Nodes.JsonNode.Parse(P("query_param") ?? "{}")?["ent_name"] ?? "";
            var rows = ents.Values.Where(e => ((string)e["ent_name"] ?? "").Contains(name)).Select(e => new
            {
                ent_name = (string)e["ent_name"], ref_ent_id = (string)e["ref_ent_id"], ent_id = (string)e["ref_ent_id"], audit_status = 1,
                prov_name = (string)e["reg_addr"]?["prov_name"], city_name = (string)e["reg_addr"]?["city_name"], area_name = (string)e["reg_addr"]?["area_name"],
            }).ToList();
            return Results.Json(Reply(new { result = Ok("model", rows) }));
        }
        case "alibaba.alihealth.drug.lsyd.searchbill":
        case "alibaba.alihealth.drug.lsyd.retail.searchbill":
        {
            var rows = bills.Values.Where(b => b.RefEntId == ent && (P("bill_code") is not { Length: > 0 } bc || b.Code == bc))
                .Select(b => new { bill_code = b.Code, bill_id = b.Code, bill_time = b.BillTime, bill_type = b.BillType, ref_user_id = b.RefEntId,
                                   from_ref_user_id = b.FromUserId, to_ref_user_id = b.ToUserId, process_date = b.Received.ToString("yyyy-MM-dd HH:mm:ss"),
                                   sub_process_flag = b.Refused.Count > 0 ? "52" : "" }).ToList();
            return Results.Json(Reply(new { result = Ok("model", new { total_num = rows.Count, pages = 1, result_list = rows }) }));
        }
        case "alibaba.alihealth.drugtrace.top.lsyd.service.getenddate":
            return Results.Json(Reply(new { result = new { response_success = true, success = true, end_date = DateTime.Today.AddYears(1).ToString("yyyy-MM-dd") } }));
        default:
            return Results.Json(new { error_response = new { code = 22, msg = "Invalid method", sub_msg = method } });
    }

    bool Known(string c) => children.ContainsKey(c) || children.Values.Any(l => l.Any(x => x.Code == c))
                            || bills.Values.Any(b => b.Codes.Contains(c) && !b.Refused.Contains(c));
});

app.Run();

// Always MD5 over the secret, the non-empty parameters other than sign sorted by key, then the
// secret again, in uppercase hex; the request's sign_method is ignored, while the TOP gateway also
// accepts HMAC signing.
static string Sign(IDictionary<string, string> p, string secret)
{
    var text = new StringBuilder(secret);
    foreach (var kv in p.Where(kv => kv.Key != "sign" && !string.IsNullOrEmpty(kv.Value)).OrderBy(kv => kv.Key, StringComparer.Ordinal))
        text.Append(kv.Key).Append(kv.Value);
    return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text.Append(secret).ToString())));
}

record Bill(string Code, string RefEntId, string BillType, string BillTime, string FromUserId, string ToUserId,
    string[] Codes, List<string> Refused, DateTime Received);
