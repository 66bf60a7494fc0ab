/*
 * These tests run end to end against one shared running service. Each test registers the
 * enterprise once per service instance, with the registration task cached under the fixture, and
 * then signs the phone in as admin to get a bearer token. The QR test drives a browser sign-in
 * session through the phone's scan and confirm steps, then uses the issued cookie. The sale test
 * writes goods and batch rows straight into MySQL, sells through the mobile till, and reads the
 * stored cashier code back from the database.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using MySqlConnector;
using Xunit;

namespace Jalvanor.Erp.Tests.Web;

/// <summary>
/// The login page's 扫码登录 (api/auth/qr-create, qr-status) and the mobile app's emergency till (api/mobile/pos) on the
/// running service, the phone signed in through api/mobile/auth.
/// </summary>
public class SignInHostTests(RunningService host) : IClassFixture<RunningService>
{
    [Fact]
    public async Task QrSignIn_ConfirmedOnThePhone_StatusSignsTheBrowserIn()
    {
        var token = await PhoneTokenAsync();
        var created = await (await host.Service.PostAsync("/api/auth/qr-create", null)).Content.ReadFromJsonAsync<JsonObject>();
        Assert.StartsWith("data:image/png;base64,", (string)created["qrImageData"]);
        var sessionId = (string)created["sessionId"];
        // Reads the session's status, along with the QiWangXing.Auth cookie from Set-Cookie, or
        // null when no such cookie was set.
        async Task<(string Status, string Cookie)> Status()
        {
            var answer = await host.Service.GetAsync("/api/auth/qr-status/" + sessionId);
            var cookie = answer.Headers.TryGetValues("Set-Cookie", out var values) ? values.FirstOrDefault(v => v.StartsWith("QiWangXing.Auth=")) : null;
            return ((string)(await answer.Content.ReadFromJsonAsync<JsonObject>())["status"], cookie);
        }

        // Before the phone acts, the session is pending and no auth cookie is issued.
        Assert.Equal(("Pending", null), await Status());
        // The phone scans and then confirms, in that order; each step is checked on the body's
        // code field, not on the HTTP status.
        foreach (var step in new[] { "scan", "confirm" })
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, $"/api/mobile/auth/qrlogin/{step}/{sessionId}");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            Assert.Equal(200, (int)(await (await host.Service.SendAsync(request)).Content.ReadFromJsonAsync<JsonObject>())["code"]);
        }

        var (status, cookie) = await Status();
        Assert.Equal("Confirmed", status);
        using var session = new HttpRequestMessage(HttpMethod.Get, "/api/auth/session-info");
        // Sends back only the name=value pair before the first semicolon, dropping the Set-Cookie
        // attributes.
        session.Headers.Add("Cookie", cookie.Split(';')[0]);
        var info = await (await host.Service.SendAsync(session)).Content.ReadFromJsonAsync<JsonObject>();
        Assert.Equal((true, "admin"), ((bool)info["isAuthenticated"], (string)info["loginName"]));
        // The sign-in used the session up: the page then shows the expired message.
        Assert.Equal("Expired", (await Status()).Status);
    }

    [Fact]
    public async Task MobileSale_StoresTheSignedInUsersCodeAsCashier()
    {
        var token = await PhoneTokenAsync();
        // One good in use with a batch in stock, as a stock receipt leaves them.
        Exec("""
            INSERT INTO qwx_goods_baseinfo (Id, TenantId, GoodCode, GoodName, Unit, SalePrice, State)
              SELECT UUID(), TenantId, 'G28', '板蓝根颗粒', '盒', 12.5, 1 FROM qwx_sys_systeminfo;
            INSERT INTO qwx_goods_batch (Id, TenantId, GoodCode, BatchNo, StockQuantity, Status, UsefulDate, IsChaiLing, IsDeleted, LastBuyinPrice, LastSalePrice)
              SELECT UUID(), TenantId, 'G28', 'B1', 10, 1, '2099-12-31', 0, 0, 8, 12.5 FROM qwx_sys_systeminfo;
            """);

        // Sells two units of G28, drawing on the ten seeded in batch B1.
        using var request = new HttpRequestMessage(HttpMethod.Post, "/api/mobile/pos/quick") { Content = JsonContent.Create(new { lines = new[] { new { goodCode = "G28", quantity = 2 } } }) };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        var sale = await (await host.Service.SendAsync(request)).Content.ReadFromJsonAsync<JsonObject>();
        Assert.True((int)sale["code"] == 200, (string)sale["message"]);

        // The order number from the response locates the sale row. Its cashier must equal admin's
        // user code, which the next line reads separately.
        Assert.Equal("00000001", Exec("SELECT CashierId FROM qwx_trd_salemain WHERE OrderNo = @p", (string)sale["data"]["orderNo"]));
        Assert.Equal("00000001", Exec("SELECT UserCode FROM qwx_base_user_account WHERE LoginName = 'admin'"));
    }

    /// <summary>The enterprise registered (once a service), the phone signs in as admin as the app does.</summary>
    private async Task<string> PhoneTokenAsync()
    {
        // GetValue runs RegisterAsync only the first time for this fixture instance. Later calls
        // await the same cached task, so registration happens once per service.
        await Registered.GetValue(host, h => h.RegisterAsync("13800138028", "二八号药房"));
        // The password goes out as the hex MD5 of the plain text; Convert.ToHexString yields
        // uppercase hex.
        var password = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("123456")));
        var login = await (await host.Service.PostAsJsonAsync("/api/mobile/auth/login/password", new { loginName = "admin", password })).Content.ReadFromJsonAsync<JsonObject>();
        Assert.True((int)login["code"] == 200, (string)login["message"]);
        return (string)login["data"]["token"];
    }

    /// <summary>
    /// Keyed weakly by fixture, so a cached registration does not keep its service alive.
    /// </summary>
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<RunningService, Task<JsonObject>> Registered = new();

    private string Exec(string sql, string p = null)
    {
        // Connects as root to the fixture's own database. AllowUserVariables lets scripts use
        // @-variables that are not bound parameters.
        using var conn = new MySqlConnection($"Server=127.0.0.1;Port=3306;User ID=root;Password={RunningService.Password};Database={host.DbName};AllowUserVariables=true");
        conn.Open();
        using var cmd = new MySqlCommand(sql, conn);
        cmd.Parameters.AddWithValue("@p", p);
        // ExecuteScalar returns the first column of the first row; the insert script yields none,
        // giving null.
        return cmd.ExecuteScalar()?.ToString();
    }
}
