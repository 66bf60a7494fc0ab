/*
 * Turns a receipt render result into preview HTML, one entry of Lines at a time. Runs of text,
 * separator and blank entries collect in a buffer, and FlushText wraps each run in one pre block.
 * Logo, barcode and QR entries flush that buffer first, so the output keeps line order, and then
 * add their own div. Feed lines become a spacer at the end.
 */
using System.Text;
using Jalvanor.Erp.Models.Dtos.Print;

namespace Jalvanor.Erp.Windows.Service.Services.Print;

/// <summary>热敏小票预览HTML渲染器：将 ReceiptRenderResultDto 转为小票样式 HTML</summary>
public static class ReceiptHtmlPreview
{
    /// <summary>把渲染结果转为小票样式HTML</summary>
    /// <param name="render">渲染结果</param>
    public static string Build(ReceiptRenderResultDto? render)
    {
        if (render == null) { return string.Empty; }
        var sb = new StringBuilder();
        // The separator is CharsPerLine dashes, so it spans the full line width; a width of zero
        // gives an empty line.
        var fullSep = new string('-', render.CharsPerLine); // 以一行内容的满宽分隔线
        var buffer = new StringBuilder();
        void FlushText() { if (buffer.Length == 0) { return; } sb.Append("<pre class=\"rcpt-pre\">").Append(buffer).Append("</pre>"); buffer.Clear(); }
        foreach (var d in render.Lines)
        {
            // Types not matched here add nothing.
            switch (d.Type)
            {
                case "separator": AppendTextLine(buffer, fullSep, false, false); break;
                case "blank": AppendTextLine(buffer, string.Empty, false, false); break;
                case "text": AppendTextLine(buffer, d.Text, d.Bold, d.DoubleHeight); break;
                case "logo": FlushText(); sb.Append("<div class=\"rcpt-logo\">企</div>"); break;
                case "barcode": FlushText(); sb.Append("<div class=\"rcpt-barcode\"></div>").Append("<div class=\"rcpt-bctext\">").Append(Escape(d.Text)).Append("</div>"); break;
                case "qrcode": FlushText(); sb.Append("<div class=\"rcpt-qr\"></div>"); break;
            }
        }
        // Emits text that follows the last image entry; without this, trailing lines would be
        // lost.
        FlushText();
        // Each feed line is 14px: FeedLines 3 gives a 42px spacer.
        if (render.FeedLines > 0) { sb.Append("<div class=\"rcpt-feed\" style=\"height:").Append(render.FeedLines * 14).Append("px\"></div>"); }
        return sb.ToString();
    }

    /// <summary>追加单行文本到预览缓冲（按样式区分）</summary>
    /// <param name="buffer">预览HTML缓冲</param>
    /// <param name="text">文本内容</param>
    /// <param name="bold">粗体</param>
    /// <param name="doubleHeight">倍高</param>
    private static void AppendTextLine(StringBuilder buffer, string text, bool bold, bool doubleHeight)
    {
        // The (true, true) arm must come first; otherwise the (true, _) arm would catch bold
        // double-height lines and drop dh.
        var cls = (bold, doubleHeight) switch { (true, true) => "b dh", (true, _) => "b", (_, true) => "dh", _ => null };
        // Escape replaces & before < and >, so the entities it adds are not escaped again; null or
        // empty text becomes an empty line.
        if (cls == null) { buffer.Append(Escape(text)).Append('\n'); }
        else { buffer.Append("<span class=\"").Append(cls).Append("\">").Append(Escape(text)).Append("</span>\n"); }
    }

    /// <summary>转义HTML特殊字符</summary>
    /// <param name="s">原文</param>
    private static string Escape(string s) => string.IsNullOrEmpty(s) ? string.Empty : s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
}
