// Stand-in for the registration portal (outside service, can't be had): the sign-up page (/register) and the
// /sms/RegEntpInfo, /sms/GetEntpInfo, /sms/VerifyEntpInfo calls AdminEntpInfoService makes, on an in-memory store.
// SMS codes are "delivered" to the console and to GET /sms/outbox?mobile=. Listens on 127.0.0.1 (--port=, default 5391).
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

var port = args.Where(a => a.StartsWith("--port=")).Select(a => int.Parse(a["--port=".Length..])).LastOrDefault(5391);
var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
var app = builder.Build();

var enterprises = new ConcurrentDictionary<string, Enterprise>();
var outbox = new ConcurrentQueue<SentSms>();
var mobilePattern = new Regex(@"^1[3-9]\d{9}$");

IResult Ok(object? data = null) => Results.Json(new { code = 200, error = (string?)null, data });
IResult Fail(int code, string error) => Results.Json(new { code, error, data = (object?)null });
Enterprise? Find(PortalRequest r) =>
    !string.IsNullOrEmpty(r.EntpInfoId) ? enterprises.Values.FirstOrDefault(e => e.EntpInfoId == r.EntpInfoId)
    : enterprises.TryGetValue(r.Mobile ?? "", out var e) ? e : null;
object Info(Enterprise e) => new { e.EntpInfoId, e.TenantId, e.Mobile, e.EntpName };

// Sign up (or sign up again) an enterprise under a mobile number and text it a 6-digit code.
app.MapPost("/sms/RegEntpInfo", (PortalRequest r) =>
{
    if (string.IsNullOrWhiteSpace(r.Mobile) || !mobilePattern.IsMatch(r.Mobile)) return Fail(400, "手机号格式不正确");
    if (string.IsNullOrWhiteSpace(r.EntpName)) return Fail(400, "企业名称不能为空");
    if (enterprises.TryGetValue(r.Mobile, out var existing) && existing.Verified && existing.TenantId != (r.TenantId ?? ""))
        return Fail(409, "该手机号已注册其他企业");
    var entp = enterprises.AddOrUpdate(r.Mobile,
        _ => new Enterprise { EntpInfoId = Guid.NewGuid().ToString("N"), Mobile = r.Mobile },
        (_, e) => e);
    lock (entp)
    {
        entp.TenantId = r.TenantId ?? "";
        entp.EntpName = r.EntpName.Trim();
        entp.Code = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
        entp.CodeIssuedUtc = DateTime.UtcNow;
    }
    outbox.Enqueue(new SentSms(r.Mobile, entp.Code, DateTime.Now));
    Console.WriteLine($"[SMS] {r.Mobile}: 企业注册验证码 {entp.Code}（10 分钟内有效）");
    return Ok();
});

// The registered enterprise, by portal id or mobile; a tenant given must match the one it was registered for.
app.MapPost("/sms/GetEntpInfo", (PortalRequest r) =>
{
    var entp = Find(r);
    if (entp == null || (!string.IsNullOrEmpty(r.TenantId) && entp.TenantId != r.TenantId)) return Fail(404, "未查询到已注册的企业信息");
    return Ok(Info(entp));
});

// Checks the texted code once; on success hands out the tenant's API secret (made on first verification).
app.MapPost("/sms/VerifyEntpInfo", (PortalRequest r) =>
{
    var entp = Find(r);
    if (entp == null || (!string.IsNullOrEmpty(r.TenantId) && entp.TenantId != r.TenantId)) return Fail(404, "未查询到已注册的企业信息");
    lock (entp)
    {
        if (entp.Code == null || entp.Code != r.VerifyCode || DateTime.UtcNow - entp.CodeIssuedUtc > TimeSpan.FromMinutes(10))
            return Fail(400, "验证码错误或已过期");
        entp.Code = null;
        entp.Verified = true;
        entp.TenantApiSecret ??= Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
    }
    return Ok(new { entp.EntpInfoId, entp.TenantId, entp.Mobile, entp.EntpName, entp.TenantApiSecret, TenantApiSecretVersion = 1 });
});

// The stand-in's "phone": texts sent to a number, newest first.
app.MapGet("/sms/outbox", (string mobile) => Results.Json(outbox.Where(m => m.Mobile == mobile).Reverse()));

// The sign-up page the shell (or the web sign-in page) opens; on completion it posts
// {action:'registered', tenantId, mobile, verifyCode} to its host, which calls the local pull-registered API.
app.MapGet("/register", () => Results.Content(RegisterPage.Html, "text/html; charset=utf-8"));

app.Run();

record PortalRequest(string? TenantId, string? Mobile, string? EntpName, string? VerifyCode, string? EntpInfoId);
record SentSms(string Mobile, string Code, DateTime SentAt);

class Enterprise
{
    public string EntpInfoId { get; set; } = "";
    public string TenantId { get; set; } = "";
    public string Mobile { get; set; } = "";
    public string EntpName { get; set; } = "";
    public string? Code { get; set; }
    public DateTime CodeIssuedUtc { get; set; }
    public bool Verified { get; set; }
    public string? TenantApiSecret { get; set; }
}

static class RegisterPage
{
    public const string Html = """
<!DOCTYPE html>
<html lang="zh-CN"><head><meta charset="utf-8"><title>企业注册</title>
<style>body{font-family:sans-serif;max-width:420px;margin:32px auto;padding:0 16px}label{display:block;margin:12px 0 4px}
input{width:100%;height:34px;box-sizing:border-box}button{margin-top:16px;height:36px;width:100%}#msg{margin-top:12px;color:#c00}</style></head>
<body><h2>企业注册</h2>
<form id="f1"><label>企业名称</label><input id="entpName" required><label>管理员手机号</label><input id="mobile" required>
<button type="submit">发送验证码</button></form>
<form id="f2" hidden><label>短信验证码</label><input id="code" required><button type="submit">完成注册</button></form>
<div id="msg"></div>
<script>
const q = new URLSearchParams(location.search), tenantId = q.get('tenantId') || '';
const msg = t => document.getElementById('msg').textContent = t;
document.getElementById('f1').onsubmit = async e => {
  e.preventDefault();
  const body = { tenantId, mobile: mobile.value.trim(), entpName: entpName.value.trim() };
  const r = await (await fetch('/sms/RegEntpInfo', { method: 'POST', headers: { 'Content-Type': 'application/json' }, body: JSON.stringify(body) })).json();
  if (r.code !== 200) { msg(r.error); return; }
  f1.hidden = true; f2.hidden = false; msg('验证码已发送至 ' + body.mobile);
};
document.getElementById('f2').onsubmit = e => {
  e.preventDefault();
  const m = { action: 'registered', tenantId, mobile: mobile.value.trim(), verifyCode: code.value.trim() };
  if (window.CefSharp && CefSharp.PostMessage) CefSharp.PostMessage(JSON.stringify(m));
  else if (window.opener) window.opener.postMessage(m, '*');
  msg('注册信息已提交，可关闭此窗口');
  setTimeout(() => window.close(), 1500);
};
</script></body></html>
""";
}
