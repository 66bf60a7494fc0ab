/*
 * Wires the hardening middleware in from the Security configuration section. AddSecurityHardening
 * binds the options once and registers them as a singleton. Each Use method reads that singleton
 * and adds nothing when it is missing or Enabled is false. The early method adds exception
 * handling then headers, and the gate method adds rate limiting then access control, each only if
 * its own Enabled is set.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Jalvanor.Erp.Windows.Service.Security;

public static class SecurityHardeningExtensions
{
    public static IServiceCollection AddSecurityHardening(this IServiceCollection services, IConfiguration configuration)
    {
        var options = new SecurityHardeningOptions();
        configuration.GetSection(SecurityHardeningOptions.SectionName).Bind(options);
        services.AddSingleton(options);
        return services;
    }

    public static IApplicationBuilder UseSecurityHardeningEarly(this IApplicationBuilder app)
    {
        var options = app.ApplicationServices.GetService<SecurityHardeningOptions>();
        if (options == null || !options.Enabled)
        {
            return app;
        }

        // Added first so it catches exceptions from everything registered after it.
        app.UseMiddleware<GlobalExceptionMiddleware>();
        if (options.Headers != null && options.Headers.Enabled)
        {
            app.UseMiddleware<SecurityHeadersMiddleware>(options.Headers);
        }

        return app;
    }

    public static IApplicationBuilder UseSecurityHardeningGate(this IApplicationBuilder app)
    {
        var options = app.ApplicationServices.GetService<SecurityHardeningOptions>();
        if (options == null || !options.Enabled)
        {
            return app;
        }

        if (options.RateLimit != null && options.RateLimit.Enabled)
        {
            // Placed ahead of access control, so requests later refused with 401 or 404 still
            // count toward the limit.
            app.UseMiddleware<RateLimitingMiddleware>(options.RateLimit);
        }

        if (options.EndpointAccess != null && options.EndpointAccess.Enabled)
        {
            app.UseMiddleware<EndpointAccessControlMiddleware>(options.EndpointAccess);
        }

        return app;
    }
}
