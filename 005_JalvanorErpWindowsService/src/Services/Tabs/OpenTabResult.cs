/*
 * Immutable outcome of a tab-open attempt. It is either the shared Allowed instance or a rejection
 * from Reject carrying a message and a redirect URL.
 */
namespace Jalvanor.Erp.Windows.Service.Services.Tabs
{
    public sealed class OpenTabResult
    {
        public bool Rejected { get; }
        public string? Message { get; }
        public string? RedirectUrl { get; }
        private OpenTabResult(bool rejected, string? message, string? redirectUrl) { Rejected = rejected; Message = message; RedirectUrl = redirectUrl; }
        public static readonly OpenTabResult Allowed = new OpenTabResult(false, null, null);
        public static OpenTabResult Reject(string message, string? redirectUrl) => new OpenTabResult(true, message, redirectUrl);
    }
}
