using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Jalvanor.Erp.Tests.Web;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.AiReports;

/// <summary>The mobile API of the running service (RunningService: started as the README starts it), the JWT from api/mobile/auth.</summary>
public class MobileApiHostTests(RunningService host) : IClassFixture<RunningService>
{
    [Fact]
    public async Task QrLogin_ScannedAndConfirmedByThePhone_SignsThePcInAsThePhonesUser()
    {
        // Tokens are issued once the enterprise is registered; then the phone signs in as the app does: login name and the upper-case MD5 of the password.
        await host.RegisterAsync("13800138020", "二十号药房");
        var password = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("123456")));
        var login = await (await host.Service.PostAsJsonAsync("/api/mobile/auth/login/password", new { loginName = "admin", password }))
            .Content.ReadFromJsonAsync<JsonObject>();
        Assert.True((int)login["code"] == 200, (string)login["message"]);
        var token = (string)login["data"]["token"];

        // The PC asks for a session and polls it; the phone scans the code and confirms with its JWT.
        var created = await (await host.Service.PostAsync("/api/mobile/auth/qrlogin/create", null)).Content.ReadFromJsonAsync<JsonObject>();
        var sessionId = (string)created["data"]["sessionId"];
        foreach (var step in new[] { "scan", "confirm" })
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, $"/api/mobile/auth/qrlogin/{step}/{sessionId}");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var answer = await host.Service.SendAsync(request);
            Assert.Equal(200, (int)(await answer.Content.ReadFromJsonAsync<JsonObject>())["code"]);
        }

        async Task<JsonNode> Status() => (await host.Service.GetFromJsonAsync<JsonObject>($"/api/mobile/auth/qrlogin/status/{sessionId}"))["data"];
        var status = await Status();
        Assert.Equal(("confirmed", "admin", (string)login["data"]["userId"]), ((string)status["status"], (string)status["loginName"], (string)status["userId"]));
        // The PC's sign-in used the session up.
        Assert.Equal("expired", (string)(await Status())["status"]);
    }
}
