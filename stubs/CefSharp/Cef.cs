// Stand-in for CefSharp (not served by the registry): the global engine calls, settings, request context and cookie
// store the shell uses. No Chromium engine is started, so the cookie store stays empty.
namespace CefSharp
{
    public static class Cef
    {
        /// <summary>
        /// Fixed here; CefSharp gives the version of the Chromium it bundles.
        /// </summary>
        public const string ChromiumVersion = "0.0.0.0";

        private static readonly CookieManager GlobalCookies = new CookieManager();

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Only checks that settings is not null and starts nothing; CefSharp's Initialize starts
        /// the Chromium engine and returns false if that fails.
        /// </summary>
        public static bool Initialize(CefSettingsBase settings)
        {
            IsInitialized = settings != null;
            return IsInitialized;
        }

        public static void Shutdown() => IsInitialized = false;

        public static ICookieManager GetGlobalCookieManager(ICompletionCallback callback) => IsInitialized ? GlobalCookies : null;
    }

    public abstract class CefSettingsBase
    {
        public string RootCachePath { get; set; }
        public string CachePath { get; set; }
        public string Locale { get; set; }
        public string LogFile { get; set; }
        public string UserAgentProduct { get; set; }
    }

    public interface ICompletionCallback { }

    public interface IRequestContext { }

    public class RequestContextSettings
    {
        public string CachePath { get; set; }
    }

    public class RequestContext : IRequestContext
    {
        public RequestContext(RequestContextSettings settings) => Settings = settings;

        public RequestContextSettings Settings { get; }
    }

    public class Cookie
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public interface ICookieVisitor : IDisposable
    {
        bool Visit(Cookie cookie, int count, int total, ref bool deleteCookie);
    }

    /// <summary>Collects the visited cookies; <see cref="Task"/> completes when the visit ends.</summary>
    public class TaskCookieVisitor : ICookieVisitor
    {
        private readonly TaskCompletionSource<List<Cookie>> Source = new TaskCompletionSource<List<Cookie>>();
        private readonly List<Cookie> Cookies = new List<Cookie>();

        public Task<List<Cookie>> Task => Source.Task;

        public bool Visit(Cookie cookie, int count, int total, ref bool deleteCookie)
        {
            Cookies.Add(cookie);
            return true;
        }

        public void Dispose() => Source.TrySetResult(Cookies);
    }

    public interface ICookieManager
    {
        bool DeleteCookies(string url = null, string name = null, IDeleteCookiesCallback callback = null);
        bool VisitUrlCookies(string url, bool includeHttpOnly, ICookieVisitor visitor);
    }

    public interface IDeleteCookiesCallback { }

    /// <summary>No engine sets cookies here, so the store is always empty.</summary>
    internal sealed class CookieManager : ICookieManager
    {
        public bool DeleteCookies(string url = null, string name = null, IDeleteCookiesCallback callback = null) => true;

        public bool VisitUrlCookies(string url, bool includeHttpOnly, ICookieVisitor visitor)
        {
            visitor.Dispose();
            return true;
        }
    }
}
