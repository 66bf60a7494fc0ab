/*
 * Applies per-merchant database routing to every SignalR hub method call. It resolves the caller
 * from the user and the merchant cookie and fails the call with a HubException when the session
 * must end. With no merchant the method runs unscoped; otherwise the merchant is upgraded if
 * needed and the method runs inside its MerchantDbRouter scope.
 */
using Microsoft.AspNetCore.SignalR;
using Jalvanor.Erp.Dals;
using System;
using System.Threading.Tasks;
namespace Jalvanor.Erp.Windows.Service.Services.Saas
{
    public class MerchantHubFilter : IHubFilter
    {
        private readonly MerchantResolutionService Resolution;
        public MerchantHubFilter(MerchantResolutionService resolution)
        { Resolution = resolution ?? throw new ArgumentNullException(nameof(resolution)); }
        public async ValueTask<object?> InvokeMethodAsync(HubInvocationContext invocationContext, Func<HubInvocationContext, ValueTask<object?>> next)
        {
            string? cookieToken = null;
            // Reading the cookie is best-effort. A missing HttpContext gives null through ?., and
            // any exception also leaves the token null, so resolution still runs on the user
            // alone.
            try { cookieToken = invocationContext.Context.GetHttpContext()?.Request.Cookies["ralnelia_merchant"]; } catch { }
            var merchant = Resolution.Resolve(invocationContext.Context.User, cookieToken, out var signOutRequired);
            if (signOutRequired) throw new HubException("Session is no longer valid.");
            if (merchant == null) return await next(invocationContext);
            Resolution.EnsureUpgradedForCurrentBuild(merchant);
            using (MerchantDbRouter.EnterScope(merchant.DbName))
            {
                return await next(invocationContext);
            }
        }
    }
}
