/*
 * Renders a display-only statistic card from string parameters: a title, an optional icon, a value
 * line and an optional sub text. The icon block and the sub-text line are emitted only when their
 * strings are non-empty. The colour parameters are concatenated directly into inline style
 * attributes, so callers pass any CSS colour value.
 */
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Shared
{
    public class KpiStatCard : ComponentBase
    {
        [Parameter] public string Title { get; set; } = "";
        [Parameter] public string Value { get; set; } = "0";
        [Parameter] public string SubText { get; set; } = "";
        [Parameter] public string IconType { get; set; } = "";
        /// <summary>
        /// Default icon colours, used only when IconType is set. ValueColor colours the main value
        /// text.
        /// </summary>
        [Parameter] public string IconColor { get; set; } = "#1677ff";
        [Parameter] public string IconBgColor { get; set; } = "#e6f4ff";
        [Parameter] public string ValueColor { get; set; } = "#262626";
        [Parameter] public string CssClass { get; set; } = "";

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            // CssClass is appended after the base class; the empty default leaves only a trailing
            // space.
            __builder.AddAttribute(1, "class", "kpi-stat-card " + CssClass);
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "kpi-stat-header");
            __builder.OpenElement(4, "span");
            __builder.AddAttribute(5, "class", "kpi-stat-title");
            __builder.AddContent(6, Title);
            __builder.CloseElement();
            // A null or empty IconType omits the whole icon block, including its background.
            if (!string.IsNullOrEmpty(IconType))
            {
                __builder.OpenElement(7, "div");
                __builder.AddAttribute(8, "class", "kpi-stat-icon");
                __builder.AddAttribute(9, "style", "background:" + IconBgColor + ";");
                __builder.OpenComponent<AntDesign.Icon>(10);
                __builder.AddAttribute(11, "Type", IconType);
                __builder.AddAttribute(12, "Theme", "outline");
                __builder.AddAttribute(13, "Style", "color:" + IconColor + ";font-size:18px;");
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(14, "\n    ");
            __builder.OpenElement(15, "div");
            __builder.AddAttribute(16, "class", "kpi-stat-value");
            __builder.AddAttribute(17, "style", "color:" + ValueColor + ";");
            // Value is shown exactly as given, so callers do their own number formatting.
            __builder.AddContent(18, Value);
            __builder.CloseElement();
            // A null or empty SubText omits the line completely rather than rendering an empty
            // div.
            if (!string.IsNullOrEmpty(SubText))
            {
                __builder.OpenElement(19, "div");
                __builder.AddAttribute(20, "class", "kpi-stat-sub");
                __builder.AddContent(21, SubText);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }
}
