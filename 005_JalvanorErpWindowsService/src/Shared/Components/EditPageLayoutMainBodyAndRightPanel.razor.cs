/*
 * Lays out a page as a top bar holding Title, an optional alert strip, and a body split into a
 * left MainBody column and a right RightPanel column, all passed as the child content of a
 * FrameContainer. Each band nests its content in a promo-v2-centered div, so the top bar, the
 * alert and the body share the same centered width from CSS. WrapperCssClass is appended to the
 * outer wrapper's fixed class so callers can add their own styling.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

public class EditPageLayoutMainBodyAndRightPanel : ComponentBase
{
    [Parameter]
    public RenderFragment? Title { get; set; }

    [Parameter]
    public RenderFragment? MainBody { get; set; }

    [Parameter]
    public RenderFragment? RightPanel { get; set; }

    [Parameter]
    public RenderFragment? AlertContent { get; set; }

    [Parameter]
    public string? WrapperCssClass { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(2, "div");
            // A null WrapperCssClass concatenates as empty, which leaves the fixed class followed
            // by a trailing space.
            content.AddAttribute(3, "class", "promo-v2-scroll-wrapper " + WrapperCssClass);
            content.OpenElement(4, "div");
            content.AddAttribute(5, "class", "promo-v2-topbar");
            content.OpenElement(6, "div");
            content.AddAttribute(7, "class", "promo-v2-centered");
            content.OpenElement(8, "div");
            content.AddAttribute(9, "class", "promo-v2-topbar-inner");
            content.AddContent(10, Title);
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();
            // The alert band exists only when AlertContent is set. Its inline flex:none keeps it
            // from growing or shrinking under a flex parent, and the zero bottom padding places it
            // right above the main body.
            if (AlertContent != null)
            {
                content.OpenElement(11, "div");
                content.AddAttribute(12, "class", "promo-v2-body");
                content.AddAttribute(13, "style", "flex:none; padding-bottom:0;");
                content.OpenElement(14, "div");
                content.AddAttribute(15, "class", "promo-v2-centered");
                content.AddContent(16, AlertContent);
                content.CloseElement();
                content.CloseElement();
            }

            // Sequence numbers continue after the conditional block, so they stay fixed whether or
            // not the alert is rendered.
            content.OpenElement(17, "div");
            content.AddAttribute(18, "class", "promo-v2-body");
            content.OpenElement(19, "div");
            content.AddAttribute(20, "class", "promo-v2-centered");
            content.OpenElement(21, "div");
            content.AddAttribute(22, "class", "promo-v2-layout");
            content.OpenElement(23, "div");
            content.AddAttribute(24, "class", "promo-v2-left");
            content.AddContent(25, MainBody);
            content.CloseElement();
            content.AddMarkupContent(26, "\r\n\r\n            ");
            content.OpenElement(27, "div");
            content.AddAttribute(28, "class", "promo-v2-right");
            content.AddContent(29, RightPanel);
            content.CloseElement();
            // These close, in order, promo-v2-layout, the centered div, the body and the outer
            // wrapper.
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }
}
