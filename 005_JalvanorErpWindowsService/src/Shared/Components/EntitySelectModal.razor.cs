/*
 * Defines the data an entity picker passes around. A query carries a keyword and a 1-based page,
 * with 50 rows by default. A result carries one page of items plus the overall total. A row
 * context pairs each item with the current keyword so its cell text can be shown with the match
 * marked.
 */
using System.Net;
using AntDesign;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

/// <summary>搜索查询参数</summary>
public class EntitySelectQuery
{
    /// <summary> 搜索关键词 </summary>
    public string Keyword { get; set; } = string.Empty;

    /// <summary> 页码（从 1 开始） </summary>
    public int PageIndex { get; set; } = 1;

    /// <summary> 每页条数 </summary>
    public int PageSize { get; set; } = 50;
}

/// <summary>分页结果</summary>
public class EntitySelectResult<TItem>
{
    public List<TItem> Items { get; set; } = new();
    public int Total { get; set; }
}

/// <summary>列行上下文：Item=实体，Keyword=当前搜索词用于高亮</summary>
public class EntityRowContext<TItem> where TItem : class
{
    public TItem Item { get; init; } = default!;
    public string Keyword { get; init; } = string.Empty;

    /// <summary>将文本中与关键词匹配的部分用 mark 高亮（首次匹配，大小写不敏感）</summary>
    public MarkupString Highlight(string? text)
    {
        text ??= string.Empty;
        // With no keyword the text is only HTML-encoded, so no mark tag is added.
        if (string.IsNullOrEmpty(Keyword)) return new MarkupString(WebUtility.HtmlEncode(text));

        // 手动构建高亮，避免正则替换后 HTML 编码问题
        var idx = text.IndexOf(Keyword, StringComparison.OrdinalIgnoreCase);
        if (idx < 0) return new MarkupString(WebUtility.HtmlEncode(text));

        string Enc(string s) => WebUtility.HtmlEncode(s);
        // Each slice is encoded on its own, so the indexes stay on the raw text and the mark tag
        // itself is not escaped. For Keyword "ab" and text "xAbY", idx is 1 and the output is x,
        // then Ab inside a mark, then Y.
        var result = Enc(text[..idx])
                    + $"<mark class=\"es-hl\">{Enc(text[idx..(idx + Keyword.Length)])}</mark>"
                    + Enc(text[(idx + Keyword.Length)..]);
        return new MarkupString(result);
    }
}
