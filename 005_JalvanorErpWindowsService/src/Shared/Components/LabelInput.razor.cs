/*
 * Renders a label next to a wrapped child control, with the label's width pinned by an inline
 * style. When ColSpan is above 1, the same label and control markup is wrapped in an extra div
 * that spans that many CSS grid columns. Otherwise the markup is emitted without the wrapper.
 */
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

public class LabelInput : ComponentBase
{
    [Parameter] public string Label { get; set; } = "";

    [Parameter] public string Width { get; set; } = "100px";

    [Parameter] public int ColSpan { get; set; } = 1;

    [Parameter] public int? LabelColSpan { get; set; }

    [Parameter] public int? WrapperColSpan { get; set; }

    [Parameter] public RenderFragment ChildContent { get; set; } = default!;

    /// <summary>
    /// Width sets both width and min-width, so the label cannot shrink below it in a flex row. For
    /// example, "100px" yields "width: 100px; min-width: 100px;", while an empty Width yields an
    /// empty style.
    /// </summary>
    private string LabelStyle
    {
        get
        {
            if (!string.IsNullOrEmpty(Width)) return $"width: {Width}; min-width: {Width};";
            return "";
        }
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // ColSpan values of 1, 0 or below all take the unwrapped branch. ColSpan 3 produces the
        // wrapper style "grid-column: span 3;".
        if (ColSpan > 1)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "style", "grid-column: span " + ColSpan.ToString() + ";");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "label-input");
            __builder.OpenElement(4, "label");
            __builder.AddAttribute(5, "class", "label-input-label");
            __builder.AddAttribute(6, "style", LabelStyle);
            __builder.AddContent(7, Label);
            __builder.CloseElement();
            __builder.AddMarkupContent(8, "\n            ");
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "class", "label-input-control");
            __builder.AddContent(11, ChildContent);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else
        {
            // This branch uses sequence numbers 12 to 21, distinct from 0 to 11, so the diff
            // treats a switch in ColSpan as a structural change instead of patching mismatched
            // elements.
            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "class", "label-input");
            __builder.OpenElement(14, "label");
            __builder.AddAttribute(15, "class", "label-input-label");
            __builder.AddAttribute(16, "style", LabelStyle);
            __builder.AddContent(17, Label);
            __builder.CloseElement();
            __builder.AddMarkupContent(18, "\n        ");
            __builder.OpenElement(19, "div");
            __builder.AddAttribute(20, "class", "label-input-control");
            __builder.AddContent(21, ChildContent);
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
