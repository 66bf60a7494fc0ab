using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Saas;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Jalvanor.Erp.Tests.Web;
using Jalvanor.Erp.Windows.Service.Controllers;
using Jalvanor.Erp.Windows.Service.Services.Saas;
using Jalvanor.Erp.Windows.Service.Services.SystemContext;
using Melvonor.Mis.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MySqlConnector;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.Settings;

/// <summary>
/// SaaS mode (QWX_SAAS=1) is read once per process, when SaasModeDetector is first touched; the test process runs
/// with it on, as a Linux SaaS deployment does. Without a merchant scope every query goes to the master database,
/// as in professional mode, so the other tests are unaffected; the child programs the tests start get no QWX_* variables.
/// </summary>
internal static class SaasModeForTests
{
    [ModuleInitializer]
    internal static void On() => Environment.SetEnvironmentVariable(SaasModeDetector.EnvName, "1");
}

/// <summary>The registration portal stand-in as a child process; merchant databases the tests made are dropped afterwards.</summary>
public sealed class SaasPortalStandIn : IDisposable
{
    public HttpClient Portal { get; }
    public List<string> MerchantDbs { get; } = [];
    private readonly ChildProgram process;

    public SaasPortalStandIn()
    {
        var port = ChildProgram.FreePort();
        process = new ChildProgram("stubs/RegistrationPortal", "RegistrationPortal", new Dictionary<string, string>(), $"--port={port}");
        Portal = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}") };
        process.WaitForHttpAsync($"http://127.0.0.1:{port}/register", TimeSpan.FromMinutes(1)).GetAwaiter().GetResult();
        Environment.SetEnvironmentVariable("QWX_REG_PORTAL_URL", Portal.BaseAddress.ToString().TrimEnd('/'));
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("QWX_REG_PORTAL_URL", null);
        Portal.Dispose();
        process.Dispose();
        using var conn = new MySqlConnection($"Server=127.0.0.1;Port=3306;User ID=root;Password={SalesSideDb.Password}");
        conn.Open();
        foreach (var db in MerchantDbs)
            using (var drop = new MySqlCommand($"DROP DATABASE IF EXISTS `{db}`", conn)) drop.ExecuteNonQuery();
    }
}

/// <summary>
/// /saas/register (MerchantProvisioningService, as the page calls it), api/saas/enter and the merchant routing
/// (MerchantResolutionMiddleware → MerchantDbRouter/OrmDb) through the services RunNormalMode registers, the fixture's
/// database standing for the master database.
/// </summary>
[Collection("SalesSideDb")]
public sealed class SaasMerchantTests : IClassFixture<SaasPortalStandIn>, IDisposable
{
    private readonly SaasPortalStandIn portal;
    private readonly ServiceProvider root;
    private readonly IServiceProvider fixtureServices = OrmDb.RootServices;

    /// <param name="db">points OrmDb at the fixture's database (the master).</param>
    public SaasMerchantTests(SalesSideDb db, SaasPortalStandIn portal)
    {
        this.portal = portal;
        var services = new ServiceCollection().AddLogging();
        Program.AddNormalModeServices(services, new ConfigurationBuilder().Build());
        root = services.BuildServiceProvider();
        // As RunNormalMode does at start in SaaS mode: the ORM takes the user (tenant, audit) from the program's services.
        OrmDb.HttpContextAccessor = root.GetRequiredService<IHttpContextAccessor>();
        OrmDb.RootServices = root;
        ((HostedSystemContext)root.GetRequiredService<ISystemContext>()).Refresh();
        root.GetRequiredService<SaasMerchantRegistryDal>().EnsureTableAndRecover();
    }

    public void Dispose()
    {
        OrmDb.RootServices = fixtureServices;
        OrmDb.HttpContextAccessor = null;
        root.Dispose();
    }

    /// <summary>The page's two steps: shop and mobile (the portal "sends" the code), then the code; it polls the register until ready.</summary>
    private async Task<string> Register(string shopName, string mobile)
    {
        var provisioning = root.GetRequiredService<MerchantProvisioningService>();
        var (ok, merchantId, error) = await provisioning.StartRegistrationAsync(shopName, mobile, "127.0.0.1");
        Assert.True(ok, error);
        portal.MerchantDbs.Add("qwx_db_" + merchantId);
        var code = (string)(await portal.Portal.GetFromJsonAsync<JsonArray>($"/sms/outbox?mobile={mobile}"))[0]["code"];
        Assert.Equal((true, ""), provisioning.CompleteRegistration(merchantId, code));

        var registry = root.GetRequiredService<SaasMerchantRegistryDal>();
        SaasMerchantEntity row = null;
        for (var deadline = DateTime.UtcNow.AddMinutes(3); DateTime.UtcNow < deadline && row?.Status is not (2 or 4); await Task.Delay(500))
            row = registry.GetById(merchantId);
        Assert.True(row.Status == 2, row.ErrorMessage);
        return merchantId;
    }

    /// <summary>A request carrying the merchant cookie through MerchantResolutionMiddleware, which routes the ORM to its database.</summary>
    private async Task<T> AsMerchant<T>(string merchantId, Func<HttpContext, Task<T>> work)
    {
        using var scope = root.CreateScope();
        var context = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
        context.Request.Headers.Cookie = "ralnelia_merchant=" + merchantId;
        T result = default;
        await new MerchantResolutionMiddleware(async c => result = await work(c), root.GetRequiredService<MerchantResolutionService>()).InvokeAsync(context);
        return result;
    }

    private static async Task<LoginResult> Login(HttpContext context, string loginName, string password)
    {
        var auth = ActivatorUtilities.CreateInstance<AuthController>(context.RequestServices);
        auth.ControllerContext = new ControllerContext { HttpContext = context };
        var md5 = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(password)));
        return (LoginResult)Assert.IsType<OkObjectResult>(await auth.Login(new LoginRequest { LoginName = loginName, Password = md5 })).Value;
    }

    [Fact]
    public async Task Merchant_IsRegisteredEnteredAndKeptApartFromAnother()
    {
        var first = await Register("甲店大药房", "13900000001");
        var second = await Register("乙店大药房", "13900000002");

        // api/saas/enter?m= binds the merchant to the browser (the cookie the middleware reads) and sends it to /login.
        var context = new DefaultHttpContext { RequestServices = root };
        var enter = new SaasEntryController(root) { ControllerContext = new ControllerContext { HttpContext = context } };
        Assert.Equal("/login", Assert.IsType<RedirectResult>(enter.Enter(first.ToUpperInvariant())).Url);
        Assert.StartsWith("ralnelia_merchant=" + first + ";", context.Response.Headers.SetCookie.ToString());
        Assert.IsType<ContentResult>(enter.Enter(Guid.NewGuid().ToString("N")));

        // Each merchant signs in to its own database (admin / 123456, its own registration), the login carrying the merchant.
        var login = await AsMerchant(first, c => Login(c, "admin", "123456"));
        Assert.True(login.Success, login.Message);
        Assert.Equal("甲店大药房", login.EntpInfo.EntpName);
        Assert.Equal("乙店大药房", (await AsMerchant(second, c => Login(c, "admin", "123456"))).EntpInfo.EntpName);

        // A role the first merchant saves (RoleEdit) is in its database only.
        var code = "RS" + Guid.NewGuid().ToString("N")[..8];
        await AsMerchant(first, c =>
        {
            new SysRoleDal().SaveRole(new SysRoleEntity { RoleCode = code, RoleName = "店长", IsActive = true }, c.RequestServices.GetRequiredService<ISystemContext>().TenantId);
            return Task.FromResult(0);
        });
        bool Has() => OrmDb.Instance.Fsql.Select<SysRoleEntity>().DisableGlobalFilter().Any(r => r.RoleCode == code);
        Assert.True(await AsMerchant(first, _ => Task.FromResult(Has())));
        Assert.False(await AsMerchant(second, _ => Task.FromResult(Has())));
        Assert.False(Has());
    }
}
