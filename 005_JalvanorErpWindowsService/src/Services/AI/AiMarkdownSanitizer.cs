/*
 * Escapes lone *, ~ and ^ characters on Markdown table rows, so the renderer shows them literally
 * instead of treating them as emphasis, strikethrough or superscript markers. Lines inside ``` or
 * ~~~ fences and all lines that are not table rows are left unchanged.
 */
using System.Text.RegularExpressions;

namespace Jalvanor.Erp.Windows.Service.Services.AI;

/// <summary>
/// AI 回复 Markdown 兼容性处理。
/// LLM 喜欢用 * / ~ / ^ 作纯文本装饰符（如「状态*」「高毛利 ***」），
/// 但 Markdown 渲染会把这些当强调/删除线/上标标记吞掉，导致单元格内出现错位格式。
/// 本类把孤立的强调字符转义为字面量。
/// 只处理「表格行」内的文本，避免改动代码块/正文。
/// </summary>
public static class AiMarkdownSanitizer
{
    /// <summary>孤立强调符：非成对（前后无另一个同符）即属装饰用法。</summary>
    private static readonly Regex LoneEmphasisCharRegex = new(
        @"(?<![\\*])\*(?!\*)|(?<![\\~])~(?!~)|(?<!\\)\^",
        RegexOptions.Compiled);

    /// <summary>
    /// 将表格行内的孤立强调符转义为字面量，避免渲染异变。
    /// 仅处理以 | 开头的行（表格），其余原样返回。
    /// </summary>
    public static string EscapeTableEmphasis(string markdown)
    {
        if (string.IsNullOrEmpty(markdown))
        {
            return markdown;
        }

        // 先快速判断：全文无表格行或无强调字符则直接返回
        if (markdown.IndexOf('|') < 0)
        {
            return markdown;
        }

        if (markdown.IndexOf('*') < 0 && markdown.IndexOf('~') < 0 && markdown.IndexOf('^') < 0)
        {
            return markdown;
        }

        // Splitting on \n keeps any \r at the end of each line, and joining with \n restores the
        // text with only the added backslashes.
        var lines = markdown.Split('\n');
        var inCodeFence = false;

        for (var i = 0; i < lines.Length; i++)
        {
            var trimmed = lines[i].TrimStart();

            // 跳过围栏代码块
            if (trimmed.StartsWith("```", StringComparison.Ordinal) || trimmed.StartsWith("~~~", StringComparison.Ordinal))
            {
                inCodeFence = !inCodeFence;
                continue;
            }

            if (inCodeFence)
            {
                continue;
            }

            // 仅处理表格行（以 | 开头）
            if (!trimmed.StartsWith("|", StringComparison.Ordinal))
            {
                continue;
            }

            // Each match gets a backslash in front. "a*b" becomes "a\*b", while neither star of
            // "**" matches because each has a star next to it. A ^ is escaped unless a backslash
            // already precedes it.
            lines[i] = LoneEmphasisCharRegex.Replace(lines[i], m => "\\" + m.Value);
        }

        return string.Join("\n", lines);
    }
}
