using Jalvanor.Erp.Tests.Web;
using Jalvanor.Erp.Windows.Service.AdminService;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.LicensingPayments;

/// <summary>
/// The payment onboarding page's calls (线上收款开通) through AdminHuifuOnboardApi against the cloud admin stand-in. In the
/// SalesSideDb collection, as the other test that points QWX_ADMIN_CLOUD_URL at its own stand-in, so the two run apart.
/// </summary>
[Collection("SalesSideDb")]
public class HuifuOnboardingTests
{
    [Fact]
    public async Task The_shop_is_reported_not_open_and_the_application_is_refused_with_the_servers_reason()
    {
        var port = ChildProgram.FreePort();
        using var admin = new ChildProgram("stubs/AdminCloud", "AdminCloud", new Dictionary<string, string>(), $"--port={port}");
        await admin.WaitForHttpAsync($"http://127.0.0.1:{port}/api/import-template/list", TimeSpan.FromSeconds(30));
        // AdminHuifuOnboardApi reads the address once, on its first call; no other test calls it.
        Environment.SetEnvironmentVariable("QWX_ADMIN_CLOUD_URL", $"http://127.0.0.1:{port}");
        var api = new AdminHuifuOnboardApi(new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>(),
            NullLogger<AdminHuifuOnboardApi>.Instance);
        // The identity the page builds from the registration: tenant, enterprise id and the tenant API secret.
        var identity = new HuifuOnboardIdentity { TenantId = Guid.NewGuid().ToString(), EntpInfoId = "E1", HmacKey = new byte[32], HmacKeyVersion = 1 };

        var status = await api.GetStatusAsync(identity, true);
        Assert.False(status.CanTrade);
        var refused = await Assert.ThrowsAsync<InvalidOperationException>(() => api.ApplyAsync(identity, "13800138000"));
        Assert.Contains("不办理商户进件", refused.Message);
    }
}
