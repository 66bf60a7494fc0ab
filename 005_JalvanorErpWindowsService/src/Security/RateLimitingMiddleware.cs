/*
 * Limits requests per client IP with a fixed-window counter. Paths starting with a LoginPaths
 * prefix use the login limit and window and an L: key; all others use the general settings and a
 * G: key, so the two are counted apart. A request over its limit gets 429, a JSON message and
 * Retry-After, and goes no further.
 */
using System.Collections.Concurrent;

using Microsoft.AspNetCore.Http;

namespace Jalvanor.Erp.Windows.Service.Security;

public class RateLimitingMiddleware
{
    private readonly RequestDelegate Next;

    private readonly RateLimitOptions Options;

    /// <summary>
    /// Static, so counters are shared across instances and kept for the life of the process.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Counter> Buckets = new();

    private sealed class Counter
    {
        public DateTime WindowStart;

        public int Count;
    }

    public RateLimitingMiddleware(RequestDelegate next, RateLimitOptions options)
    {
        Next = next;
        Options = options;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        var path = context.Request.Path.Value ?? string.Empty;
        var isLogin = IsLoginPath(path);
        var limit = isLogin ? Options.LoginPermitLimit : Options.PermitLimit;
        var windowSeconds = isLogin ? Options.LoginWindowSeconds : Options.WindowSeconds;
        var ip = context.Connection.RemoteIpAddress?.ToString() ?? "unknown";
        var key = (isLogin ? "L:" : "G:") + ip;

        if (IsRateLimited(key, limit, windowSeconds))
        {
            context.Response.StatusCode = StatusCodes.Status429TooManyRequests;
            context.Response.ContentType = "application/json; charset=utf-8";
            // Gives the full window length, not the time left in the current window.
            context.Response.Headers["Retry-After"] = windowSeconds.ToString();
            await context.Response.WriteAsync("{\"message\":\"请求过于频繁，请稍后再试\"}");
            return;
        }

        await Next(context);
    }

    private bool IsLoginPath(string path)
    {
        var prefixes = Options.LoginPaths;
        if (prefixes == null)
        {
            return false;
        }

        foreach (var prefix in prefixes)
        {
            if (!string.IsNullOrEmpty(prefix) && path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    private static bool IsRateLimited(string key, int limit, int windowSeconds)
    {
        var now = DateTime.UtcNow;
        var bucket = Buckets.GetOrAdd(key, _ => new Counter { WindowStart = now, Count = 0 });
        lock (bucket)
        {
            // Example with limit 10 and window 60: requests 1 to 10 pass and the 11th inside the
            // window is limited. The first request 60 or more seconds after the window opened
            // resets the count to 1.
            if ((now - bucket.WindowStart).TotalSeconds >= windowSeconds)
            {
                bucket.WindowStart = now;
                bucket.Count = 0;
            }

            // Rejected requests are counted too; only a window reset clears them.
            bucket.Count++;
            return bucket.Count > limit;
        }
    }
}
