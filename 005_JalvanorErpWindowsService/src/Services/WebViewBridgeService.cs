using Microsoft.JSInterop;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Windows.Service.Services;

/// <summary>
/// Calls the desktop shell (002, CefSharp) from a page. The JS global <c>webviewBridge</c> posts
/// <c>{requestId, action, payload}</c> to the shell and resolves with the shell's answer
/// <c>{requestId, action, success, payload, error}</c>, which the shell hands back through
/// <c>webviewBridge.__onShellMessage</c>. Payloads are JSON strings in the shell's (Newtonsoft) naming.
/// </summary>
public class WebViewBridgeService
{
    private readonly IJSRuntime JS;

    public WebViewBridgeService(IJSRuntime js)
    {
        JS = js;
    }

    /// <summary>Whether the page runs inside the desktop shell (a host message channel exists).</summary>
    public async Task<bool> IsInWebView2Async()
    {
        return await JS.InvokeAsync<bool>("webviewBridge.isAvailable");
    }

    /// <summary>
    /// Runs a shell action. Outside the shell it throws <see cref="WebViewBridgeNotAvailableException"/>;
    /// an action the shell reports as failed or cancelled gives the default (null).
    /// </summary>
    public async Task<TResult?> CallAsync<TResult>(string action, object? input)
    {
        if (!await IsInWebView2Async())
            throw new WebViewBridgeNotAvailableException();

        var payload = input == null ? string.Empty : JsonConvert.SerializeObject(input);
        var answer = await JS.InvokeAsync<string>("webviewBridge.call", action, payload);
        var response = string.IsNullOrEmpty(answer) ? null : JsonConvert.DeserializeObject<BridgeResponse>(answer);
        if (response == null || !response.Success || string.IsNullOrEmpty(response.Payload))
            return default;
        return JsonConvert.DeserializeObject<TResult>(response.Payload);
    }

    private class BridgeResponse
    {
        [JsonProperty("success")] public bool Success { get; set; }
        [JsonProperty("payload")] public string? Payload { get; set; }
        [JsonProperty("error")] public string? Error { get; set; }
    }
}

/// <summary>The page is not running inside the desktop shell, so shell actions cannot be called.</summary>
public class WebViewBridgeNotAvailableException : Exception
{
    public WebViewBridgeNotAvailableException() : base("当前不在桌面客户端中运行，无法调用本机功能") { }
}
