using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.ShellApi;
using Jalvanor.Erp.Tests.Web;
using Jalvanor.Erp.Windows.Busi;
using Jalvanor.Erp.Windows.Busi.WebApi;
using Jalvanor.Erp.Windows.Busi.WebApi.Requests;
using Xunit;

namespace Jalvanor.Erp.Tests.Shell;

/// <summary>
/// The shell's Shell API client (ShellApiRequest, as its print handlers call it) against the running web service, with
/// the login cookie the shell copies from its browser into ManagementGlobal.
/// </summary>
public class ShellApiRequestTests(RunningService host) : IClassFixture<RunningService>
{
    [Fact]
    public async Task Template_request_is_answered_with_the_login_cookie_and_refused_without_it()
    {
        await host.RegisterAsync("13800138001", "壳接口药房");
        var (_, cookie) = await host.LoginAsync("admin", "123456");
        ManagementGlobal.StartupSetting = new StartupSettingDto { BackendBaseUrl = host.Service.BaseAddress.ToString() };
        var request = new GetDefaultPrintTemplateRequest();

        ManagementGlobal.AuthCookieValue = string.Empty;
        Assert.Throws<ShellApiException>(() => request.Execute(new ShellPrintTemplateInput { ModuleName = "Buyin" }));

        ManagementGlobal.AuthCookieValue = cookie.Split(';')[0]["QiWangXing.Auth=".Length..];
        var template = request.Execute(new ShellPrintTemplateInput { ModuleName = "Buyin" });
        Assert.False(template.Found);
        Assert.Equal(string.Empty, template.TemplateFileName);
    }
}
