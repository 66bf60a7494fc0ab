/*
 * Renders an informational banner made of a fixed icon and a text block. The text block holds an
 * optional title followed by a colon, then the child content, then optional Text inserted as raw
 * markup, then an optional external link that opens in a new tab. Each optional piece is emitted
 * only when its string parameter is non-empty.
 */
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

public class GspTipBanner : ComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; } = default!;

    [Parameter] public string Title { get; set; } = "";

    [Parameter] public string Text { get; set; } = "";

    [Parameter] public string SourceUrl { get; set; } = "";

    [Parameter] public string SourceText { get; set; } = "";

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Each call site keeps a fixed sequence number, so Blazor's diff can match elements across
        // renders even when optional parts appear or disappear.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "gsp-banner");
        __builder.AddMarkupContent(2, "<div class=\"gsp-banner-icon\"><svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M13 16h-1v-4h-1m1-4h.01M21 12a9 9 0 11-18 0 9 9 0 0118 0z\"></path></svg></div>\r\n    ");
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "gsp-banner-text");
        if (!string.IsNullOrEmpty(Title))
        {
            __builder.OpenElement(5, "span");
            __builder.AddAttribute(6, "class", "gsp-banner-title");
            __builder.AddContent(7, Title);
            __builder.AddContent(8, ":");
            __builder.CloseElement();
        }
        __builder.AddContent(9, ChildContent);
        if (!string.IsNullOrEmpty(Text))
        {
            // The cast to MarkupString makes the HTML tags in Text render as markup instead of
            // showing up as literal characters.
            __builder.AddContent(10, (MarkupString)Text);
        }
        if (!string.IsNullOrEmpty(SourceUrl))
        {
            __builder.OpenElement(11, "a");
            __builder.AddAttribute(12, "class", "gsp-banner-link");
            __builder.AddAttribute(13, "href", SourceUrl);
            // With target _blank, the rel values on the next line keep the new tab from getting a
            // window.opener reference back to this page and stop a Referer header from being sent.
            __builder.AddAttribute(14, "target", "_blank");
            __builder.AddAttribute(15, "rel", "noopener noreferrer");
            __builder.AddAttribute(16, "title", "点击查看官方法规原文 (新窗口打开)");
            // SourceText is only the label of the link. It is ignored when SourceUrl is empty, and
            // when it is empty the link falls back to a fixed default caption.
            __builder.AddContent(17, string.IsNullOrEmpty(SourceText) ? "查看原文" : SourceText);
            __builder.AddMarkupContent(18, "<svg width=\"11\" height=\"11\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" style=\"display:inline; margin-left:3px; vertical-align:middle;\"><path d=\"M14 3h7v7M10 14L21 3M21 14v7a2 2 0 01-2 2H5a2 2 0 01-2-2V5a2 2 0 012-2h7\"></path></svg>");
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
