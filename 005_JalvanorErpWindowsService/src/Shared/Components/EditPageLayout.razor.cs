/*
 * Lays out an edit page as a header bar above a body area, all passed as the child content of a
 * FrameContainer. The header shows either caller-supplied TitleContent or a default block built
 * from Title, an optional Subtitle and optional HeaderActions, and the body renders ChildContent.
 * MaxWidth, when given, becomes one inline style shared by the header's inner div and the body's
 * centered div, so both line up at the same width.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

public class EditPageLayout : ComponentBase
{
    [Parameter] public string? Title { get; set; }
    [Parameter] public string? Subtitle { get; set; }
    [Parameter] public RenderFragment? HeaderActions { get; set; }
    [Parameter] public RenderFragment? TitleContent { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? MaxWidth { get; set; }

    /// <summary>
    /// Example: MaxWidth "960px" gives "max-width:960px;", while a null or empty MaxWidth gives an
    /// empty style and leaves the width to the CSS classes.
    /// </summary>
    string WidthStyle => !string.IsNullOrEmpty(MaxWidth) ? $"max-width:{MaxWidth};" : "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The tree is built by hand, so each sequence number is a fixed literal per source
        // position. The if and else branches use separate numbers so Blazor's diff can tell them
        // apart.
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(2, "div");
            content.AddAttribute(3, "class", "sp-page");
            content.OpenElement(4, "div");
            content.AddAttribute(5, "class", "sp-header");
            content.OpenElement(6, "div");
            content.AddAttribute(7, "class", "sp-header-inner");
            content.AddAttribute(8, "style", WidthStyle);
            // When TitleContent is set it replaces the whole default header, so Title, Subtitle
            // and HeaderActions are not rendered.
            if (TitleContent != null)
            {
                content.AddContent(9, TitleContent);
            }
            else
            {
                content.OpenElement(10, "div");
                content.AddAttribute(11, "class", "sp-header-left");
                content.OpenElement(12, "span");
                content.AddAttribute(13, "class", "sp-title");
                content.AddContent(14, Title);
                content.CloseElement();
                if (!string.IsNullOrEmpty(Subtitle))
                {
                    content.OpenElement(15, "span");
                    content.AddAttribute(16, "class", "sp-subtitle");
                    content.AddContent(17, Subtitle);
                    content.CloseElement();
                }

                content.CloseElement();
                if (HeaderActions != null)
                {
                    // The actions sit after the title block, wrapped in an AntDesign Space.
                    content.OpenComponent<AntDesign.Space>(18);
                    content.AddAttribute(19, "ChildContent", (RenderFragment)(actions => actions.AddContent(20, HeaderActions)));
                    content.CloseComponent();
                }
            }

            // These close sp-header-inner and then sp-header, which makes the body a sibling of
            // the header inside sp-page.
            content.CloseElement();
            content.CloseElement();
            content.AddMarkupContent(21, "\r\n\r\n        ");
            content.OpenElement(22, "div");
            content.AddAttribute(23, "class", "sp-body");
            content.OpenElement(24, "div");
            content.AddAttribute(25, "class", "sp-centered");
            content.AddAttribute(26, "style", WidthStyle);
            content.AddContent(27, ChildContent);
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }
}
