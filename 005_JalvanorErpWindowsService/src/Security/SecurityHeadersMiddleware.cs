/*
 * Adds fixed security headers to every response that passes through. The Content-Security-Policy
 * value is built once in the constructor. The headers are set in a Response.OnStarting callback,
 * so they go on just before headers are sent, after later middleware has run, and replace any
 * same-named values set earlier.
 */
using Microsoft.AspNetCore.Http;

namespace Jalvanor.Erp.Windows.Service.Security;

public class SecurityHeadersMiddleware
{
    private readonly RequestDelegate Next;

    private readonly SecurityHeadersOptions Options;

    private readonly string EffectiveCsp;

    private readonly bool SendXFrameOptions;

    public SecurityHeadersMiddleware(RequestDelegate next, SecurityHeadersOptions options)
    {
        Next = next;
        Options = options;
        var frameAncestors = (options.FrameAncestors ?? string.Empty).Trim();
        // A non-empty FrameAncestors becomes a CSP frame-ancestors directive and replaces
        // X-Frame-Options. Example: policy "default-src 'self'" with FrameAncestors "'self'" gives
        // "default-src 'self'; frame-ancestors 'self'".
        SendXFrameOptions = frameAncestors.Length == 0;
        var csp = (options.ContentSecurityPolicy ?? string.Empty).Trim();
        if (frameAncestors.Length > 0)
        {
            csp = csp.Length == 0 ? "frame-ancestors " + frameAncestors : csp + "; frame-ancestors " + frameAncestors;
        }

        EffectiveCsp = csp;
    }

    public Task InvokeAsync(HttpContext context)
    {
        context.Response.OnStarting(() =>
        {
            var headers = context.Response.Headers;
            headers["X-Content-Type-Options"] = "nosniff";
            if (SendXFrameOptions)
            {
                headers["X-Frame-Options"] = "SAMEORIGIN";
            }

            headers["Referrer-Policy"] = "no-referrer";
            if (Options.EnableHsts)
            {
                headers["Strict-Transport-Security"] = $"max-age={Options.HstsMaxAgeSeconds}";
            }

            // With both settings empty, no CSP header is sent.
            if (EffectiveCsp.Length > 0)
            {
                headers["Content-Security-Policy"] = EffectiveCsp;
            }

            return Task.CompletedTask;
        });

        return Next(context);
    }
}
