/*
 * Renders the loading overlay for report pages, a spinner plus Text, only while the caller's
 * Loading parameter is true.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalvanor.Erp.Windows.Service.Shared
{
    /// <summary>
    /// Reports 分析类页面数据加载中的统一覆盖组件。
    /// 查询期间由调用方控制 Loading 参数显隐。
    /// </summary>
    public class AnaLoadingOverlay : ComponentBase
    {
        /// <summary>
        /// 是否展示加载中覆盖层。由调用方根据查询状态传入。
        /// </summary>
        [Parameter]
        public bool Loading { get; set; } = false;

        /// <summary>
        /// 加载中提示文本，默认「数据加载中...」。
        /// </summary>
        [Parameter]
        public string Text { get; set; } = "数据加载中...";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // False produces no markup, so the overlay disappears as soon as the caller clears
            // Loading and re-renders.
            if (!Loading) return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ana-loading-overlay");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "ana-loading-box");
            builder.AddMarkupContent(4, "<div class=\"ana-loading-spinner\"></div>");
            builder.OpenElement(5, "span");
            // Text is encoded content, so markup in it is shown literally.
            builder.AddContent(6, Text);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
