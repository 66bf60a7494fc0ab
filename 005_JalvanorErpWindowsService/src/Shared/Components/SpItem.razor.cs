/*
 * Renders one settings-style row as a Blazor component: a left column holding the Label text and,
 * when given, a Desc line, and a right column holding whatever content the parent nests inside the
 * component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalvanor.Erp.Windows.Service.Shared.Components
{
    public class SpItem : ComponentBase
    {
        [Parameter] public RenderFragment? ChildContent { get; set; }
        [Parameter] public string Label { get; set; } = "";
        [Parameter] public string Desc { get; set; } = "";

        /// <summary>
        /// Sequence numbers are fixed literals, as Blazor's diffing requires, so elements are
        /// matched correctly between renders; keep them constant and unique when adding elements.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "sp-item");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "sp-item-left");
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "sp-item-label");
            builder.AddContent(6, Label);
            builder.CloseElement();
            // The description span is emitted only for a non-empty Desc, so a null or empty Desc
            // leaves just the label.
            if (!string.IsNullOrEmpty(Desc))
            {
                builder.OpenElement(7, "span");
                builder.AddAttribute(8, "class", "sp-item-desc");
                builder.AddContent(9, Desc);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.AddMarkupContent(10, "\n    ");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "sp-item-right");
            builder.AddContent(13, ChildContent);
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
