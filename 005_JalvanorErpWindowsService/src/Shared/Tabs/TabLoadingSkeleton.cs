/*
 * Shows a fixed placeholder for a tab whose content is still loading: gray bars shaped like a
 * header, a toolbar, a table header and rows, plus a spinner with a loading message. It takes no
 * parameters and emits the same two markup blocks on every render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalvanor.Erp.Windows.Service.Shared.Tabs
{
    public class TabLoadingSkeleton : ComponentBase
    {
        /// <summary>
        /// Marked aria-busy for assistive technology; the five row bars fade from opacity .85 down
        /// to .17 in steps of .17 so the list trails off.
        /// </summary>
        private const string SkeletonMarkup = @"<div class=""qwx-tab-skel"" aria-busy=""true"">
    <div class=""qwx-tab-skel-header"">
        <div class=""qwx-skel-bar"" style=""width: 160px; height: 20px;""></div>
    </div>
    <div class=""qwx-tab-skel-body"">
        <div class=""qwx-tab-skel-toolbar"">
            <div class=""qwx-skel-bar"" style=""width: 260px; height: 32px;""></div>
            <div class=""qwx-skel-bar"" style=""width: 140px; height: 32px;""></div>
            <div class=""qwx-skel-bar"" style=""width: 88px; height: 32px;""></div>
        </div>
        <div class=""qwx-skel-bar"" style=""height: 40px;""></div>
        <div class=""qwx-skel-bar qwx-skel-row"" style=""opacity: .85;""></div>
        <div class=""qwx-skel-bar qwx-skel-row"" style=""opacity: .68;""></div>
        <div class=""qwx-skel-bar qwx-skel-row"" style=""opacity: .51;""></div>
        <div class=""qwx-skel-bar qwx-skel-row"" style=""opacity: .34;""></div>
        <div class=""qwx-skel-bar qwx-skel-row"" style=""opacity: .17;""></div>
        <div class=""qwx-tab-skel-hint"">
            <span class=""qwx-tab-skel-spin""></span>
            <span>页面加载中…</span>
        </div>
    </div>
</div>

";

        /// <summary>
        /// Colors and borders come from CSS variables with fallbacks, so the skeleton follows the
        /// surrounding theme when those are defined. The fade-in waits 0.12 s with backwards fill,
        /// which holds opacity 0 during the delay, so a skeleton replaced sooner never shows. The
        /// shimmer stretches the gradient to 400% width and slides it from 100% to 0 every 1.3 s.
        /// </summary>
        private const string SkeletonStyle = @"<style>
    .qwx-tab-skel {
        flex: 1 1 auto;
        min-height: 0;
        display: flex;
        flex-direction: column;
        background: #fff;
        border: 1px solid var(--border-card, #b9c8c3);
        border-radius: var(--radius-lg, 8px);
        box-shadow: var(--shadow-sm, 0 1px 2px rgba(0, 0, 0, .05));
        overflow: hidden;
        animation: qwx-tab-skel-fadein .2s ease-out .12s backwards;
    }

    .qwx-tab-skel-header {
        flex: none;
        padding: 14px 24px;
        border-bottom: 1px solid var(--border-light, #d7e0dd);
    }

    .qwx-tab-skel-body {
        flex: 1 1 auto;
        min-height: 0;
        display: flex;
        flex-direction: column;
        gap: 14px;
        padding: 20px 24px;
    }

    .qwx-tab-skel-toolbar {
        display: flex;
        gap: 12px;
        margin-bottom: 6px;
    }

    .qwx-tab-skel .qwx-skel-bar {
        flex: none;
        border-radius: 6px;
        background: linear-gradient(90deg, #eef2f0 25%, #e3e9e6 37%, #eef2f0 63%);
        background-size: 400% 100%;
        animation: qwx-tab-skel-shimmer 1.3s ease infinite;
    }

    .qwx-tab-skel .qwx-skel-row {
        height: 14px;
    }

    .qwx-tab-skel-hint {
        flex: 1 1 auto;
        display: flex;
        align-items: center;
        justify-content: center;
        gap: 8px;
        color: #86928d;
        font-size: 13px;
        padding-bottom: 24px;
    }

    .qwx-tab-skel-spin {
        width: 16px;
        height: 16px;
        border: 2px solid var(--border-light, #d7e0dd);
        border-top-color: #1890ff;
        border-radius: 50%;
        animation: qwx-tab-skel-spin .8s linear infinite;
    }

    @keyframes qwx-tab-skel-fadein {
        from { opacity: 0; }
        to { opacity: 1; }
    }

    @keyframes qwx-tab-skel-shimmer {
        0% { background-position: 100% 50%; }
        100% { background-position: 0 50%; }
    }

    @keyframes qwx-tab-skel-spin {
        to { transform: rotate(360deg); }
    }
</style>";

        /// <summary>
        /// Markup comes before the style block, each at a fixed sequence number, and neither
        /// depends on state, so re-renders produce no changes.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, SkeletonMarkup);
            builder.AddMarkupContent(1, SkeletonStyle);
        }
    }
}
