using Bunit;
using Bunit.TestDoubles;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Jalvanor.Erp.Windows.Service.Services.SystemContext;
using Melvonor.Mis.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Jalvanor.Erp.Tests.Areas;

/// <summary>
/// Pages rendered in the services RunNormalMode registers, with bUnit's browser stand-ins (JS runtime, navigation) over the
/// server's, the host environment and the signed-in user.
/// </summary>
public abstract class NormalModePageContext : BunitContext
{
    protected readonly SalesSideDb db;

    protected NormalModePageContext(SalesSideDb db)
    {
        this.db = db;
        JSInterop.Mode = JSRuntimeMode.Loose;
        Program.AddNormalModeServices(Services, new ConfigurationBuilder().Build());
        Services.AddSingleton<NavigationManager>(new BunitNavigationManager(this)).AddSingleton(JSInterop.JSRuntime)
            .AddSingleton(Microsoft.AspNetCore.Builder.WebApplication.CreateBuilder().Environment).AddSingleton<ICurrentUser>(db.User);
        ((HostedSystemContext)Services.GetRequiredService<ISystemContext>()).Refresh();
    }
}
