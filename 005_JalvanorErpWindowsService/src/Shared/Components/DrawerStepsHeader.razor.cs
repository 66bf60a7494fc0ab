/*
 * Renders a drawer header bar by building the render tree by hand. The left group holds an
 * optional back button, the title and a numbered step strip, and a close button sits on the right.
 * Each step's look comes only from comparing its 1-based number with Current. Both button clicks
 * are passed straight to the parent's callbacks, and a style block is emitted after the bar on
 * every render.
 */
using System.Collections.Generic;
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

/// <summary>
/// 左右结构标题栏：左侧为页面标题（步骤式抽屉可附带步骤条），右侧为关闭按钮。
/// </summary>
public class DrawerStepsHeader : ComponentBase {
    /// <summary>左侧标题。</summary>
    [Parameter] public string Title { get; set; } = string.Empty;

    /// <summary>是否显示「上一步」按钮。</summary>
    [Parameter] public bool ShowBack { get; set; }

    /// <summary>点「上一步」回调。</summary>
    [Parameter] public EventCallback OnBackClick { get; set; }

    /// <summary>
    /// 步骤条：按顺序给出每一步的标签。为空则不显示步骤条（仅标题 + 关闭按钮）。
    /// </summary>
    [Parameter] public List<string> Steps { get; set; } = new();

    /// <summary>当前步骤（1 起始）。小于当前步已完成，等于为进行中，大于为待办。</summary>
    [Parameter] public int Current { get; set; } = 1;

    /// <summary>点「关闭」按钮回调。</summary>
    [Parameter] public EventCallback OnCloseClick { get; set; }

    /// <summary>「上一步」按钮文本，默认「上一步」。</summary>
    [Parameter] public string BackText { get; set; } = "上一步";

    /// <summary>
    /// The CSS is written inline as markup, so the component needs no separate stylesheet. Done and
    /// active steps lose the 0.45 opacity, and their number circles turn green or blue.
    /// </summary>
    private const string StyleMarkup =
        "<style>\n" +
        "    .dsh-topbar { display:flex; justify-content:space-between; align-items:center; gap:24px;\n" +
        "                  padding:13px 20px; border-bottom:1px solid var(--border-card, #b9c8c3); flex-shrink:0; }\n" +
        "    .dsh-left { display:flex; align-items:center; gap:16px; min-width:0; }\n" +
        "    .dsh-title { font-size:17px; font-weight:600; color:#1a1a1a; white-space:nowrap; }\n" +
        "    .dsh-steps { display:flex; align-items:center; gap:10px; margin-left:10px; }\n" +
        "    .dsh-step { display:flex; align-items:center; gap:8px; opacity:.45; }\n" +
        "    .dsh-step.active, .dsh-step.done { opacity:1; }\n" +
        "    .dsh-step-no { display:inline-flex; align-items:center; justify-content:center;\n" +
        "                   width:24px; height:24px; border-radius:50%; font-size:13px; font-weight:600;\n" +
        "                   background:#e8eceb; color:#5a6a66; flex-shrink:0; }\n" +
        "    .dsh-step.active .dsh-step-no { background:#1677ff; color:#fff; }\n" +
        "    .dsh-step.done .dsh-step-no { background:#52c41a; color:#fff; }\n" +
        "    .dsh-step-text { white-space:nowrap; font-size:13.5px; }\n" +
        "    .dsh-step-arrow { width:28px; height:1px; background:#d0d9d6; }\n" +
        "</style>";

    /// <summary>
    /// Sequence numbers are fixed literals tied to code position, so Blazor can match frames
    /// between renders. The loop reuses 16 to 25 for every step, since they come from the same
    /// source position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dsh-topbar");

        // 左侧：上一步按钮 + 标题 + 步骤条
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "dsh-left");
        if (ShowBack) {
            builder.OpenComponent<Button>(4);
            builder.AddAttribute(5, "Size", "small");
            builder.AddAttribute(6, "Icon", IconType.Outline.Left);
            // Adapts the parameterless OnBackClick to the mouse-event callback type that Button's
            // OnClick expects; the mouse arguments are dropped.
            builder.AddAttribute(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackClick));
            // BackText goes in through AddContent, so it is rendered as text, not markup.
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(content => content.AddContent(9, BackText)));
            builder.CloseComponent();
        }
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "dsh-title");
        builder.AddContent(12, Title);
        builder.CloseElement();
        builder.AddMarkupContent(13, "\n        ");

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "dsh-steps");
        // An empty Steps list skips the loop, but the empty dsh-steps container is still rendered.
        for (int index = 0; index < Steps.Count; index++) {
            int stepNo = index + 1;
            // With three steps and Current = 2, steps 1, 2 and 3 get "done", "active" and "" in
            // turn. A Current of 0 or less marks every step pending, and a Current above the count
            // marks all of them done.
            string stateClass = stepNo < Current ? "done" : stepNo == Current ? "active" : "";
            // Connectors go only between steps, so n steps produce n - 1 arrows.
            if (index > 0) {
                builder.AddMarkupContent(16, "<span class=\"dsh-step-arrow\"></span>");
            }
            builder.OpenElement(17, "div");
            // Pending steps get "dsh-step " with an empty state, so they keep the base dimmed
            // opacity.
            builder.AddAttribute(18, "class", "dsh-step " + stateClass);
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "dsh-step-no");
            // Finished steps show a check mark in place of their number.
            builder.AddContent(21, stepNo < Current ? "✓" : stepNo.ToString());
            builder.CloseElement();
            builder.AddMarkupContent(22, "\n                    ");
            builder.OpenElement(23, "span");
            builder.AddAttribute(24, "class", "dsh-step-text");
            builder.AddContent(25, Steps[index]);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(26, "\n    ");

        // 右侧：关闭按钮
        builder.OpenComponent<Button>(27);
        builder.AddAttribute(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
        builder.AddAttribute(29, "Icon", "close");
        // The fixed label is added as static markup, unlike the back text, which comes from a
        // parameter.
        builder.AddAttribute(30, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(31, "关闭")));
        builder.CloseComponent();

        builder.CloseElement();
        builder.AddMarkupContent(32, "\n\n");
        // The styles come after the bar and are emitted again with each instance and render.
        builder.AddMarkupContent(33, StyleMarkup);
    }
}
