/*
 * Exposes knowledge-base search as an AI tool. The Description attributes describe the method and
 * its parameter to the model. Results come back as one text block, with a source header before
 * each hit.
 */
using System.ComponentModel;
using System.Text;

namespace Jalvanor.Erp.Windows.Service.Services.AI;

/// <summary>AI 工具：检索企业知识库。</summary>
public class KnowledgeBasePlugin
{
    private readonly KnowledgeBaseService KnowledgeBase;

    public KnowledgeBasePlugin(KnowledgeBaseService knowledgeBase)
    {
        KnowledgeBase = knowledgeBase;
    }

    [Description("从企业知识库（已上传的 Word/Excel/PDF/文本文档）中检索与问题相关的内容片段，返回片段及来源文件名。")]
    public async Task<string> SearchKnowledgeBase(
        [Description("检索问题或关键词")] string query)
    {
        // Asks for at most 5 hits with cosine similarity of at least 0.3. Relevance prints as a
        // whole-number percentage, so 0.8 shows as about 80%.
        var hits = await KnowledgeBase.SearchAsync(query, 5, 0.3);
        if (hits.Count == 0) return "知识库中未找到相关内容。";

        var sb = new StringBuilder();
        foreach (var hit in hits)
            sb.AppendLine($"--- 来源: {hit.FileName} (相关度 {hit.Relevance:P0}) ---").AppendLine(hit.Content);
        return sb.ToString();
    }
}
