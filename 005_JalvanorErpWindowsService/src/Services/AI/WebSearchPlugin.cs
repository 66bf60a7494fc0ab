/*
 * An AI web search tool that forwards queries to the Bocha connector. It uses the settings pushed
 * in through UpdateSearchSettings and holds default settings until the first update.
 */
using System.ComponentModel;

namespace Jalvanor.Erp.Windows.Service.Services.AI;

/// <summary>AI 工具：联网搜索（经博查搜索接口）。</summary>
public class WebSearchPlugin
{
    private readonly BochaSearchConnector Bocha;
    private BochaSearchSettings BochaSettings = new();

    public WebSearchPlugin(BochaSearchConnector bocha)
    {
        Bocha = bocha;
    }

    /// <summary>对话服务切换设置时同步搜索配置（Tavily / Brave 未接入，仅博查）。</summary>
    public void UpdateSearchSettings(BochaSearchSettings bocha, TavilySearchSettings tavily, BraveSearchSettings brave)
    {
        // A null argument falls back to default settings.
        BochaSettings = bocha ?? new();
    }

    public string GetActiveSearchEngine() => BochaSettings.IsConfigured ? "Bocha" : "未配置";

    [Description("搜索互联网获取实时信息（新闻、法规政策、行业动态等），返回摘要与来源链接。")]
    public async Task<string> WebSearch(
        [Description("搜索关键词")] string query)
    {
        // Checked on each call, so while the settings are not configured the tool answers with a
        // message instead of calling the connector.
        if (!BochaSettings.IsConfigured)
            return "未配置联网搜索（请在 AI 设置中填写博查搜索 API Key）。";
        return await Bocha.SearchAsync(query, BochaSettings);
    }
}
