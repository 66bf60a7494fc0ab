/*
 * RunningService is an xUnit class fixture. It picks loopback ports, runs the service once with
 * --provision-account-set and requires exit code 0, then starts the portal stub and the service
 * and waits until both answer HTTP. DisposeAsync stops both children, drops the database and
 * deletes its register row. Count, RegisterAsync and LoginAsync let tests query the database
 * directly and drive sign-up and login over HTTP. NormalModeTests checks the provisioned schema,
 * rejection of a bad database name, the seeded admin and the login rules.
 */
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using MySqlConnector;
using Xunit;

namespace Jalvanor.Erp.Tests.Web;

/// <summary>
/// The web service started as the README starts it on Linux, on a fresh database: the provisioner child
/// (--provision-account-set) creates the database and its tables, then the service runs on it on a loopback
/// port beside the registration portal stand-in; the licence server address is a closed loopback port (offline).
/// The database and the account-set row the service registers for it are removed afterwards.
/// </summary>
public sealed class RunningService : IAsyncLifetime
{
    public const string Project = "005_JalvanorErpWindowsService", Assembly = "Jalvanor.Erp.Windows.Service";
    /// <summary>
    /// The same variable the FreeSql tests read, so one setting serves both.
    /// </summary>
    public static readonly string Password = Environment.GetEnvironmentVariable("QWX_TEST_DB_PASSWORD") ?? "root";
    public string DbName { get; } = "qwx_web_" + Guid.NewGuid().ToString("N")[..12];
    /// <summary>
    /// Kept so a test can start another provisioner child with the same settings.
    /// </summary>
    public Dictionary<string, string> Variables { get; private set; }
    public int ProvisionExitCode { get; private set; }
    public HttpClient Service { get; private set; }
    public HttpClient Portal { get; private set; }
    private ChildProgram portalProgram, serviceProgram;

    public async Task InitializeAsync()
    {
        // The third FreePort, for the licence server, is never listened on, so the service runs
        // offline.
        int servicePort = ChildProgram.FreePort(), portalPort = ChildProgram.FreePort();
        Variables = new()
        {
            ["QWX_DB_HOST"] = "127.0.0.1", ["QWX_DB_PORT"] = "3306", ["QWX_DB_NAME"] = DbName,
            ["QWX_DB_USER"] = "root", ["QWX_DB_PASSWORD"] = Password, ["QWX_SERVICE_PORT"] = servicePort.ToString(),
            ["QWX_REG_PORTAL_URL"] = $"http://127.0.0.1:{portalPort}",
            ["QWX_LICENSE_SERVER_URL"] = $"http://127.0.0.1:{ChildProgram.FreePort()}",
        };
        // Provisioning must finish before the service starts, because the service runs on the
        // database it creates.
        using (var provisioner = new ChildProgram(Project, Assembly, Variables, "--provision-account-set"))
        {
            ProvisionExitCode = provisioner.WaitForExit(TimeSpan.FromMinutes(3));
            Assert.True(ProvisionExitCode == 0, $"provisioner exit code {ProvisionExitCode}\n{provisioner.Output}");
        }
        // The portal stub gets an empty environment and only its port.
        portalProgram = new ChildProgram("stubs/RegistrationPortal", "RegistrationPortal", new Dictionary<string, string>(), $"--port={portalPort}");
        serviceProgram = new ChildProgram(Project, Assembly, Variables);
        Portal = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{portalPort}") };
        // Cookies are left to the tests, which read Set-Cookie themselves.
        Service = new HttpClient(new HttpClientHandler { UseCookies = false }) { BaseAddress = new Uri($"http://127.0.0.1:{servicePort}") };
        // Both waits run at once; each fails early if its child exits before answering.
        await Task.WhenAll(
            portalProgram.WaitForHttpAsync(new Uri(Portal.BaseAddress, "/register").ToString(), TimeSpan.FromMinutes(1)),
            serviceProgram.WaitForHttpAsync(new Uri(Service.BaseAddress, "/api/time").ToString(), TimeSpan.FromMinutes(2)));
    }

    public Task DisposeAsync()
    {
        // The children are stopped before the database is dropped.
        serviceProgram?.Dispose();
        portalProgram?.Dispose();
        Service?.Dispose();
        Portal?.Dispose();
        using var conn = Connect();
        using (var drop = new MySqlCommand($"DROP DATABASE IF EXISTS `{DbName}`", conn)) drop.ExecuteNonQuery();
        // The service registers its database in the shared account-set register (AccountSetRegistry.EnsureReady).
        using var unregister = new MySqlCommand("DELETE FROM `ralnelia_sys`.`ralnelia_account_set` WHERE DbName = @db", conn);
        unregister.Parameters.AddWithValue("@db", DbName);
        // A MySqlException from the delete is ignored so that disposal finishes.
        try { unregister.ExecuteNonQuery(); } catch (MySqlException) { }
        return Task.CompletedTask;
    }

    private MySqlConnection Connect()
    {
        // No database is named because DbName is the one being dropped.
        var conn = new MySqlConnection($"Server=127.0.0.1;Port=3306;User ID=root;Password={Password}");
        conn.Open();
        return conn;
    }

    /// <summary>A COUNT(*) query with @db (this class's database) and @tenant as parameters.</summary>
    public long Count(string sql, string tenantId = null)
    {
        using var conn = Connect();
        using var cmd = new MySqlCommand(sql, conn);
        cmd.Parameters.AddWithValue("@db", DbName);
        // Queries that do not use @tenant simply ignore it.
        cmd.Parameters.AddWithValue("@tenant", tenantId);
        return Convert.ToInt64(cmd.ExecuteScalar());
    }

    /// <summary>
    /// Registers the enterprise as the portal's sign-up page and the login page's "registered" handler (login.js) do it;
    /// returns pull-registered's answer.
    /// </summary>
    public async Task<JsonObject> RegisterAsync(string mobile, string entpName)
    {
        var tenantId = (string)(await Service.GetFromJsonAsync<JsonObject>("/api/SysEntpInfo/system-info"))["tenantId"];
        var signUp = await Portal.PostAsJsonAsync("/sms/RegEntpInfo", new { tenantId, mobile, entpName });
        Assert.Equal(200, (int)(await signUp.Content.ReadFromJsonAsync<JsonObject>())["code"]);
        // The sign-up code is read from the first entry of the portal stub's outbox for this
        // mobile.
        var code = (string)(await Portal.GetFromJsonAsync<JsonArray>($"/sms/outbox?mobile={mobile}"))[0]["code"];
        var pulled = await Service.PostAsJsonAsync("/api/SysEntpInfo/pull-registered", new { TenantId = tenantId, Mobile = mobile, VerifyCode = code });
        Assert.True(pulled.IsSuccessStatusCode, await pulled.Content.ReadAsStringAsync());
        return await pulled.Content.ReadFromJsonAsync<JsonObject>();
    }

    /// <summary>Posts the login as /login does: the login name and the upper-case MD5 of the password.</summary>
    public async Task<(JsonObject Body, string Cookie)> LoginAsync(string loginName, string password)
    {
        // A null password is sent as ""; otherwise Convert.ToHexString gives the MD5 in upper-case
        // hex.
        var md5 = password == null ? "" : Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(password)));
        var response = await Service.PostAsJsonAsync("/api/auth/login", new { loginName, password = md5 });
        response.EnsureSuccessStatusCode();
        // Picks out only the auth cookie; null means no login cookie was set, which the tests
        // treat as a refused login.
        var cookie = response.Headers.TryGetValues("Set-Cookie", out var values) ? values.FirstOrDefault(v => v.StartsWith("QiWangXing.Auth=")) : null;
        return (await response.Content.ReadFromJsonAsync<JsonObject>(), cookie);
    }
}

public class NormalModeTests(RunningService host) : IClassFixture<RunningService>
{
    [Fact]
    public void Provisioner_child_creates_the_database_and_its_tables()
    {
        Assert.Equal(0, host.ProvisionExitCode);
        // Both named tables must exist in this database, hence 2.
        Assert.Equal(2, host.Count(
            "SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = @db AND table_name IN ('qwx_sys_systeminfo', 'qwx_base_user_account')"));
    }

    [Fact]
    public void Provisioner_child_refuses_a_database_name_that_is_not_an_identifier()
    {
        // "qwx-web" contains a hyphen; the provisioner must exit with code 1.
        using var provisioner = new ChildProgram(RunningService.Project, RunningService.Assembly, host.Variables,
            "--provision-account-set", "--db=qwx-web");
        Assert.Equal(1, provisioner.WaitForExit(TimeSpan.FromMinutes(1)));
    }

    [Fact]
    public async Task Service_runs_on_the_seeded_schema()
    {
        var info = await host.Service.GetFromJsonAsync<JsonObject>("/api/SysEntpInfo/system-info");
        // The seeded system-info row has the empty Guid as its id.
        Assert.Equal(Guid.Empty, Guid.Parse((string)info["id"]));
        var tenantId = (string)info["tenantId"];
        Assert.False(string.IsNullOrEmpty(tenantId));

        Assert.Equal(1, host.Count(
            $"SELECT COUNT(*) FROM `{host.DbName}`.qwx_base_user_account WHERE LoginName = 'admin' AND IsSystemUser = 1 AND State = 1 AND TenantId = @tenant",
            tenantId));
    }

    [Fact]
    public async Task Login_is_refused_until_the_enterprise_registers_then_checks_the_password()
    {
        // This runs before the enterprise registers, so login must fail and set no cookie.
        var (blocked, blockedCookie) = await host.LoginAsync("admin", "123456");
        Assert.False((bool)blocked["success"]);
        Assert.Contains("注册企业", (string)blocked["message"]);
        Assert.Null(blockedCookie);

        var pulled = await host.RegisterAsync("13800138000", "测试大药房");
        Assert.Equal("测试大药房", (string)pulled["regInfo"]["entpName"]);

        var (signedIn, cookie) = await host.LoginAsync("admin", "123456");
        Assert.True((bool)signedIn["success"], (string)signedIn["message"]);
        Assert.StartsWith("QiWangXing.Auth=", cookie);

        var (wrong, wrongCookie) = await host.LoginAsync("admin", "654321");
        Assert.Equal("账号或密码错误", (string)wrong["message"]);
        Assert.Null(wrongCookie);

        // Null becomes an empty password hash, which is refused with the "enter password" message.
        var (empty, _) = await host.LoginAsync("admin", null);
        Assert.Equal("请输入密码", (string)empty["message"]);
    }
}
