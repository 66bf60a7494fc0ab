/*
 * Drives the mobile API of a service process from RunningService over HTTP: each test signs in for
 * a JWT and sends it as a Bearer header. SignInAsync registers the enterprise at most once per
 * RunningService by caching the registration task, then logs in with the login name and a password
 * hash. The tests cover QR login, prescription log listing, temperature records and PIN lockout,
 * seeding rows straight into MySQL where the API offers no way in.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Jalvanor.Erp.Tests.Web;
using MySqlConnector;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.AiReports;

/// <summary>The mobile API of the running service (RunningService: started as the README starts it), the JWT from api/mobile/auth.</summary>
public class MobileApiHostTests(RunningService host) : IClassFixture<RunningService>
{
    [Fact]
    public async Task QrLogin_ScannedAndConfirmedByThePhone_SignsThePcInAsThePhonesUser()
    {
        var login = await SignInAsync();
        var token = (string)login["data"]["token"];

        // The PC asks for a session and polls it; the phone scans the code and confirms with its JWT.
        var created = await (await host.Service.PostAsync("/api/mobile/auth/qrlogin/create", null)).Content.ReadFromJsonAsync<JsonObject>();
        var sessionId = (string)created["data"]["sessionId"];
        // Scan must come before confirm; each step carries the phone's token and must answer code
        // 200.
        foreach (var step in new[] { "scan", "confirm" })
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, $"/api/mobile/auth/qrlogin/{step}/{sessionId}");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var answer = await host.Service.SendAsync(request);
            Assert.Equal(200, (int)(await answer.Content.ReadFromJsonAsync<JsonObject>())["code"]);
        }

        // Status is read without a token, unlike the phone's steps.
        async Task<JsonNode> Status() => (await host.Service.GetFromJsonAsync<JsonObject>($"/api/mobile/auth/qrlogin/status/{sessionId}"))["data"];
        var status = await Status();
        // A confirmed session reports the phone user's login name and id, taken from the token
        // used to confirm.
        Assert.Equal(("confirmed", "admin", (string)login["data"]["userId"]), ((string)status["status"], (string)status["loginName"], (string)status["userId"]));
        // The PC's sign-in used the session up.
        Assert.Equal("expired", (string)(await Status())["status"]);
    }

    [Fact]
    public async Task RxLogs_ListTheTenantsPrescriptions_SplitIntoLinkedAndUnlinked()
    {
        var login = await SignInAsync();
        async Task<JsonNode> RxLogs(string query)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, "/api/mobile/medical/rx-logs" + query);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", (string)login["data"]["token"]);
            var body = await (await host.Service.SendAsync(request)).Content.ReadFromJsonAsync<JsonObject>();
            Assert.True((int)body["code"] == 200, (string)body["message"]);
            return body["data"];
        }
        // Starts at zero for this host's database, so the counts below come only from the rows
        // inserted here.
        Assert.Equal(0, (int)(await RxLogs(""))["totalCount"]);

        // Two prescriptions as the insurance e-prescription flow logs them: one already sold (核销), one not; and another tenant's.
        var tenantId = (string)(await host.Service.GetFromJsonAsync<JsonObject>("/api/SysEntpInfo/system-info"))["tenantId"];
        using (var conn = new MySqlConnection($"Server=127.0.0.1;Port=3306;User ID=root;Password={RunningService.Password};Database={host.DbName}"))
        {
            conn.Open();
            foreach (var (rxno, name, saleNo, tenant) in new[] { ("RX001", "张三丰", "XS001", tenantId), ("RX002", "李四", "", tenantId), ("RX003", "王五", "", "other-tenant") })
            {
                using var insert = new MySqlCommand("INSERT INTO qwx_trd_ybrxbilllog (ID, hiRxno, patnName, SaleNo, prscTime, TenantId) VALUES (@id, @rxno, @name, @sale, @time, @tenant)", conn);
                // prscTime ends in the last digit of the prescription number, so RX002 is later
                // than RX001.
                foreach (var (key, value) in new[] { ("@id", Guid.NewGuid().ToString()), ("@rxno", rxno), ("@name", name), ("@sale", saleNo), ("@time", "2026-12-0" + rxno[^1] + " 10:00:00"), ("@tenant", tenant) })
                    insert.Parameters.AddWithValue(key, value);
                insert.ExecuteNonQuery();
            }
        }

        var all = await RxLogs("");
        // Of this tenant's two rows, one has a sale number (linked) and one an empty one
        // (unlinked).
        Assert.Equal((2, 1, 1), ((int)all["totalCount"], (int)all["linkedCount"], (int)all["unlinkedCount"]));
        // Items come newest first by prescription time, hence RX002 before RX001.
        Assert.Equal(new[] { "RX002", "RX001" }, all["items"].AsArray().Select(i => (string)i["hiRxno"]));
        var unlinked = (await RxLogs("?status=unlinked"))["items"].AsArray();
        Assert.Equal(("RX002", "待核销"), ((string)Assert.Single(unlinked)["hiRxno"], (string)unlinked[0]["statusText"]));
        // kw matches the patient name; the value is escaped for the query string because it is not
        // ASCII.
        Assert.Equal("RX001", (string)Assert.Single((await RxLogs("?kw=" + Uri.EscapeDataString("张三丰")))["items"].AsArray())["hiRxno"]);
    }

    /// <summary>A temperature reading posted with the phone's token is recorded under its login name (记录人, the token's sub).</summary>
    [Fact]
    public async Task TempHumidity_PostedWithTheToken_RecordsTheLoginNameAsRecorder()
    {
        var login = await SignInAsync();
        var location = "冷库" + Guid.NewGuid().ToString("N")[..6];
        async Task<JsonObject> Send(HttpMethod method, string path, object body = null)
        {
            // A body is attached only when one is given. Every request carries the token, and the
            // reply is returned without checking its code.
            using var request = new HttpRequestMessage(method, "/api/mobile/quality/" + path) { Content = body == null ? null : JsonContent.Create(body) };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", (string)login["data"]["token"]);
            return await (await host.Service.SendAsync(request)).Content.ReadFromJsonAsync<JsonObject>();
        }
        // The random location suffix makes this reading the only one matching in today's list,
        // whatever earlier runs left behind.
        Assert.Equal(200, (int)(await Send(HttpMethod.Post, "temp-humidity-legacy", new { location, temperature = 6.5, humidity = 55 }))["code"]);

        var today = (await Send(HttpMethod.Get, "temp-humidity/today"))["data"].AsArray();
        Assert.Equal("admin", (string)Assert.Single(today, t => (string)t["location"] == location)["recorderName"]);
    }

    /// <summary>After five wrong PINs in a row the PIN sign-in is refused for a while, the right PIN too.</summary>
    [Fact]
    public async Task PinLogin_AfterFiveWrongPins_RefusesTheRightPinToo()
    {
        var login = await SignInAsync();
        // The PIN is set through the authenticated endpoint before any PIN sign-in is tried.
        using var setPin = new HttpRequestMessage(HttpMethod.Post, "/api/mobile/auth/set-pin") { Content = JsonContent.Create(new { pin = "135790" }) };
        setPin.Headers.Authorization = new AuthenticationHeaderValue("Bearer", (string)login["data"]["token"]);
        Assert.Equal(200, (int)(await (await host.Service.SendAsync(setPin)).Content.ReadFromJsonAsync<JsonObject>())["code"]);
        async Task<int> PinLogin(string pin) => (int)(await (await host.Service.PostAsJsonAsync("/api/mobile/auth/login/pin",
            new { userId = (string)login["data"]["userId"], pin })).Content.ReadFromJsonAsync<JsonObject>())["code"];

        // Each of the five wrong PINs answers 401; the count that leads to lockout builds up
        // across these calls.
        for (var i = 0; i < 5; i++)
            Assert.Equal(401, await PinLogin("000000"));
        // The sixth attempt uses the right PIN and still answers 429.
        Assert.Equal(429, await PinLogin("135790"));
    }

    /// <summary>
    /// Tokens are issued once the enterprise is registered (once a service); then the phone signs in as the app does: login
    /// name and the upper-case MD5 of the password.
    /// </summary>
    private async Task<JsonObject> SignInAsync()
    {
        // GetValue creates the registration task on the first call for a host; later calls get and
        // await the same task, so the enterprise is registered only once per host.
        await Registered.GetValue(host, h => h.RegisterAsync("13800138020", "二十号药房"));
        // Convert.ToHexString already yields upper-case hex, so no case change is needed.
        var password = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("123456")));
        var login = await (await host.Service.PostAsJsonAsync("/api/mobile/auth/login/password", new { loginName = "admin", password }))
            .Content.ReadFromJsonAsync<JsonObject>();
        // When the code is not 200, the test fails with the server's message.
        Assert.True((int)login["code"] == 200, (string)login["message"]);
        return login;
    }

    /// <summary>
    /// Keys are held weakly, so each cached task lives only as long as its RunningService, and
    /// registration state never carries over to another host.
    /// </summary>
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<RunningService, Task<JsonObject>> Registered = new();
}
