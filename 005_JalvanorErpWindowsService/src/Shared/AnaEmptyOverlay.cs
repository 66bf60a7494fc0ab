/*
 * Renders the empty-data overlay for report pages. When Show is true it emits a wrapper with a
 * static SVG icon, the main Text and, if present, the Hint line; when Show is false it renders
 * nothing. All layout and look come from the ana-empty-* CSS classes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalvanor.Erp.Windows.Service.Shared
{
    /// <summary>
    /// Reports 分析类页面空数据时的统一覆盖组件。
    /// </summary>
    public class AnaEmptyOverlay : ComponentBase
    {
        /// <summary>
        /// 是否展示空数据覆盖层。由调用方根据数据状态传入。
        /// </summary>
        [Parameter]
        public bool Show { get; set; } = false;

        /// <summary>
        /// 主提示文本，默认「未查询到相关数据」。
        /// </summary>
        [Parameter]
        public string Text { get; set; } = "未查询到相关数据";

        /// <summary>
        /// 辅助提示文本，默认「请尝试调整查询条件或时间范围」。
        /// </summary>
        [Parameter]
        public string Hint { get; set; } = "请尝试调整查询条件或时间范围";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // With Show false no markup is produced at all, so callers can leave the component in
            // place and toggle only the parameter.
            if (!Show) return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ana-empty-overlay");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "ana-empty-tip");
            // The icon is constant SVG added as raw markup, not encoded.
            builder.AddMarkupContent(4, "<div class=\"ana-empty-tip-icon\"><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"56\" height=\"56\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><rect x=\"3\" y=\"3\" width=\"18\" height=\"18\" rx=\"2\"></rect> <line x1=\"3\" y1=\"9\" x2=\"21\" y2=\"9\"></line> <line x1=\"9\" y1=\"21\" x2=\"9\" y2=\"9\"></line></svg></div>");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "ana-empty-tip-text");
            // Text is added as encoded content, so markup in it appears literally; it is rendered
            // even when empty.
            builder.AddContent(7, Text);
            builder.CloseElement();
            // A null or empty Hint leaves out the hint element entirely.
            if (!string.IsNullOrEmpty(Hint))
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "ana-empty-tip-hint");
                builder.AddContent(10, Hint);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
