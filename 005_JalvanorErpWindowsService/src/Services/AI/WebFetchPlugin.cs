/*
 * An AI tool that downloads a web page through the named "WebFetch" HTTP client and reduces its
 * HTML to plain text for the model.
 */
using System.ComponentModel;
using System.Net;
using System.Text.RegularExpressions;

namespace Jalvanor.Erp.Windows.Service.Services.AI;

/// <summary>AI 工具：抓取网页正文（去掉脚本、样式与标签）。</summary>
public class WebFetchPlugin
{
    private const int MaxChars = 8000;
    private readonly IHttpClientFactory HttpClientFactory;

    public WebFetchPlugin(IHttpClientFactory httpClientFactory)
    {
        HttpClientFactory = httpClientFactory;
    }

    [Description("读取指定网页的正文文本，用于查看搜索结果中某个链接的详细内容。")]
    public async Task<string> FetchWebPage(
        [Description("网页地址（http/https）")] string url)
    {
        // Only absolute http or https addresses are fetched. Anything else gets a message back
        // instead of an exception.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
            return "无效的网页地址: " + url;
        try
        {
            var html = await HttpClientFactory.CreateClient("WebFetch").GetStringAsync(uri);
            // Script and style elements are removed with their contents first, so the later tag
            // strip does not leave their code behind. \1 requires the closing tag to match the
            // opening one.
            var text = Regex.Replace(html, @"<(script|style)[^>]*>.*?</\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]+>", " "));
            // Collapses whitespace runs to single spaces; the result is then cut to 8000
            // characters.
            text = Regex.Replace(text, @"\s+", " ").Trim();
            return text.Length > MaxChars ? text[..MaxChars] : text;
        }
        catch (Exception ex)
        {
            // Failures are returned as text, so the model sees the error message instead of an
            // exception.
            return $"读取网页失败: {ex.Message}";
        }
    }
}
