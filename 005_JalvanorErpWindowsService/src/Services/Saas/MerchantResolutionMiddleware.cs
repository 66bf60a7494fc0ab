/*
 * Does for each HTTP request what the hub filter does for hub calls. A forced sign-out signs the
 * user out and redirects to /login without running later middleware. A request without a merchant
 * continues unscoped. A merchant request is upgraded if needed, stored in HttpContext.Items and
 * run inside its database scope.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Jalvanor.Erp.Dals;
using System;
using System.Threading.Tasks;
namespace Jalvanor.Erp.Windows.Service.Services.Saas
{
    public class MerchantResolutionMiddleware
    {
        private readonly RequestDelegate Next;
        private readonly MerchantResolutionService Resolution;
        public MerchantResolutionMiddleware(RequestDelegate next, MerchantResolutionService resolution)
        {
            Next = next ?? throw new ArgumentNullException(nameof(next));
            Resolution = resolution ?? throw new ArgumentNullException(nameof(resolution));
        }
        public async Task InvokeAsync(HttpContext context)
        {
            string? cookieToken = null;
            try { cookieToken = context.Request.Cookies["ralnelia_merchant"]; } catch { }
            var merchant = Resolution.Resolve(context.User, cookieToken, out bool forceSignOut);
            if (forceSignOut)
            {
                // Sign-out errors are ignored, so the redirect is still issued.
                try { await context.SignOutAsync(); } catch { }
                context.Response.Redirect("/login");
                return;
            }
            if (merchant == null)
            {
                await Next(context);
                return;
            }
            Resolution.EnsureUpgradedForCurrentBuild(merchant);
            // Makes the resolved merchant available to later components of the same request.
            context.Items["RalneliaSaasMerchant"] = merchant;
            using (MerchantDbRouter.EnterScope(merchant.DbName))
            { await Next(context); }
        }
    }
    /// <summary>
    /// Plain holder of a merchant's id, database name, shop name and app stamp; its string members
    /// start empty, not null.
    /// </summary>
    public sealed class MerchantDescriptor
    {
        public string MerchantId { get; set; } = string.Empty;
        public string DbName { get; set; } = string.Empty;
        public string ShopName { get; set; } = string.Empty;
        public long AppStamp { get; set; }
    }
}
