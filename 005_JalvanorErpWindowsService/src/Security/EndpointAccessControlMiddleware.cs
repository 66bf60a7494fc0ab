/*
 * Applies per-path access rules before the request reaches later middleware. Rules are checked in
 * array order, and the first one whose PathPrefix matches, ignoring case, decides alone. deny
 * answers 404, requirecookie needs an authenticated context.User, requirejwt needs the Bearer
 * scheme to succeed, and a failed check answers 401. Requests that match no rule, or that pass
 * their rule, go on to the next middleware.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;

namespace Jalvanor.Erp.Windows.Service.Security;

public class EndpointAccessControlMiddleware
{
    private readonly RequestDelegate Next;

    private readonly EndpointAccessOptions Options;

    public EndpointAccessControlMiddleware(RequestDelegate next, EndpointAccessOptions options)
    {
        Next = next;
        Options = options;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        var path = context.Request.Path.Value ?? string.Empty;
        var rules = Options.Rules;
        if (rules != null)
        {
            foreach (var rule in rules)
            {
                if (string.IsNullOrEmpty(rule.PathPrefix) || !path.StartsWith(rule.PathPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Trimmed and lower-cased, so " RequireJwt " selects requirejwt; an unknown policy
                // matches no case and lets the request through.
                var policy = (rule.Policy ?? string.Empty).Trim().ToLowerInvariant();
                switch (policy)
                {
                    case "deny":
                        context.Response.StatusCode = StatusCodes.Status404NotFound;
                        return;
                    case "requirecookie":
                        if (context.User?.Identity?.IsAuthenticated != true)
                        {
                            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                            return;
                        }

                        break;
                    case "requirejwt":
                        var bearerResult = await context.AuthenticateAsync("Bearer");
                        if (!bearerResult.Succeeded)
                        {
                            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                            return;
                        }

                        break;
                }

                // Example: with rules /api then /api/admin, a request to /api/admin/x is decided
                // by /api, so longer prefixes must be listed first.
                break;
            }
        }

        await Next(context);
    }
}
