/*
 * Renders a blocking modal only while Visible is true. The modal shows the product name, a
 * shortened trace code with the full value as a tooltip, an optional batch number and a condensed
 * system message. The exact Severity string "critical" selects the stop icon, the prohibiting
 * title and a single cancel button; any other value selects the warning icon, title and both
 * buttons. Button clicks report through OnResult, and because the component never changes Visible
 * itself, hiding it is up to the parent. ShouldRender compares four parameters against snapshots
 * from the last render to skip redundant renders.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// 追溯码异常提醒 —— 已销售追溯码再次销售 / 复用追溯码时的全局拦截对话框。
/// critical 只提供取消销售；warning 可选择继续销售或取消。
/// role="alertdialog" aria-modal="true"。
/// </summary>
public class PosTraceCodeAlert : ComponentBase
{
    /// <summary>
    /// When false, the component emits no markup at all, so the overlay and dialog exist in the DOM
    /// only while it is true.
    /// </summary>
    [Parameter] public bool Visible { get; set; }
    [Parameter] public string GoodName { get; set; } = string.Empty;
    [Parameter] public string TraceCode { get; set; } = string.Empty;
    [Parameter] public string BatchNo { get; set; } = string.Empty;
    [Parameter] public string Message { get; set; } = string.Empty;
    /// <summary>
    /// Matched only against the exact, case-sensitive string "critical"; every other value,
    /// including the default, uses the warning layout. The raw value is also appended to the card's
    /// class list.
    /// </summary>
    [Parameter] public string Severity { get; set; } = "warning";
    /// <summary>
    /// Receives true from the continue button and false from either cancel button. If no handler is
    /// bound, clicks do nothing.
    /// </summary>
    [Parameter] public EventCallback<bool> OnResult { get; set; }

    /// <summary>
    /// Values from the last accepted render, compared by ShouldRender. Blazor performs the first
    /// render regardless, so these defaults only matter from the second render on.
    /// </summary>
    private bool SnapVisible;
    private string SnapGoodName = string.Empty;
    private string SnapTraceCode = string.Empty;
    private string SnapMessage = string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (Visible)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "trace-alert-overlay");
            __builder.AddAttribute(2, "role", "presentation");

            __builder.OpenElement(3, "div");
            // With Severity "critical", the card class becomes "trace-alert-card critical".
            __builder.AddAttribute(4, "class", "trace-alert-card " + Severity);
            __builder.AddAttribute(5, "role", "alertdialog");
            __builder.AddAttribute(6, "aria-modal", "true");
            __builder.AddAttribute(7, "aria-label", "追溯码异常提醒");

            // Icon
            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "class", "trace-alert-icon");
            if (Severity == "critical")
            {
                __builder.AddMarkupContent(10, "<svg width=\"48\" height=\"48\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-red)\" stroke-width=\"2\"><circle cx=\"12\" cy=\"12\" r=\"10\"></circle>\n                        <line x1=\"4.93\" y1=\"4.93\" x2=\"19.07\" y2=\"19.07\"></line></svg>");
            }
            else
            {
                __builder.AddMarkupContent(11, "<svg width=\"48\" height=\"48\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-orange)\" stroke-width=\"2\"><path d=\"M10.29 3.86L1.82 18a2 2 0 001.71 3h16.94a2 2 0 001.71-3L13.71 3.86a2 2 0 00-3.42 0z\"></path>\n                        <line x1=\"12\" y1=\"9\" x2=\"12\" y2=\"13\"></line>\n                        <line x1=\"12\" y1=\"17\" x2=\"12.01\" y2=\"17\"></line></svg>");
            }
            __builder.CloseElement(); // trace-alert-icon

            // Title
            __builder.AddMarkupContent(12, "\n\n            ");
            __builder.OpenElement(13, "div");
            __builder.AddAttribute(14, "class", "trace-alert-title");
            if (Severity == "critical")
            {
                __builder.AddMarkupContent(15, "<span>禁止销售 · 追溯码异常</span>");
            }
            else
            {
                __builder.AddMarkupContent(16, "<span>追溯码异常提醒</span>");
            }
            __builder.CloseElement(); // trace-alert-title

            // Product
            __builder.AddMarkupContent(17, "\n\n            ");
            __builder.OpenElement(18, "div");
            __builder.AddAttribute(19, "class", "trace-alert-product");
            __builder.AddContent(20, GoodName);
            __builder.CloseElement(); // trace-alert-product

            // Details
            __builder.AddMarkupContent(21, "\n\n            ");
            __builder.OpenElement(22, "div");
            __builder.AddAttribute(23, "class", "trace-alert-details");

            __builder.OpenElement(24, "div");
            __builder.AddAttribute(25, "class", "trace-detail-row");
            __builder.AddMarkupContent(26, "<span class=\"trace-detail-label\">追溯码</span>\n                    ");
            __builder.OpenElement(27, "span");
            __builder.AddAttribute(28, "class", "trace-detail-value trace-code-value");
            // The tooltip carries the full trace code while the visible text is the shortened
            // preview.
            __builder.AddAttribute(29, "title", TraceCode);
            __builder.AddContent(30, TraceCodePreview);
            __builder.CloseElement();
            __builder.CloseElement(); // trace-detail-row

            // The batch row is left out for a null or empty BatchNo.
            if (!string.IsNullOrEmpty(BatchNo))
            {
                __builder.OpenElement(31, "div");
                __builder.AddAttribute(32, "class", "trace-detail-row");
                __builder.AddMarkupContent(33, "<span class=\"trace-detail-label\">批号</span>\n                        ");
                __builder.OpenElement(34, "span");
                __builder.AddAttribute(35, "class", "trace-detail-value");
                __builder.AddContent(36, BatchNo);
                __builder.CloseElement();
                __builder.CloseElement(); // trace-detail-row
            }

            __builder.OpenElement(37, "div");
            __builder.AddAttribute(38, "class", "trace-detail-row trace-detail-row-message");
            __builder.AddMarkupContent(39, "<span class=\"trace-detail-label\">系统记录</span>\n                    ");
            __builder.OpenElement(40, "span");
            __builder.AddAttribute(41, "class", "trace-detail-value trace-message");
            // Shows CleanMessage rather than Message. A null or empty Message leaves this row with
            // an empty value.
            __builder.AddContent(42, CleanMessage);
            __builder.CloseElement();
            __builder.CloseElement(); // trace-detail-row-message

            __builder.CloseElement(); // trace-alert-details

            // Actions
            __builder.AddMarkupContent(43, "\n\n            ");
            __builder.OpenElement(44, "div");
            __builder.AddAttribute(45, "class", "trace-alert-actions");
            if (Severity == "critical")
            {
                __builder.OpenElement(46, "button");
                __builder.AddAttribute(47, "class", "pos-btn pos-btn-lg trace-btn-cancel-strong");
                __builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelClick));
                __builder.AddMarkupContent(49, "\n                        取消销售\n                    ");
                __builder.CloseElement();
            }
            else
            {
                // Warning layout: continue comes first and reports true, and cancel reports false.
                __builder.OpenElement(50, "button");
                __builder.AddAttribute(51, "class", "pos-btn pos-btn-lg trace-btn-confirm");
                __builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConfirmClick));
                __builder.AddMarkupContent(53, "\n                        继续销售\n                    ");
                __builder.CloseElement();
                __builder.AddMarkupContent(54, "\n                    ");
                __builder.OpenElement(55, "button");
                __builder.AddAttribute(56, "class", "pos-btn pos-btn-lg trace-btn-cancel");
                __builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelClick));
                __builder.AddMarkupContent(58, "\n                        取消\n                    ");
                __builder.CloseElement();
            }
            __builder.CloseElement(); // trace-alert-actions

            __builder.AddMarkupContent(59, "\n\n            ");
            // Static GSP reminder, rendered in both layouts. It tells staff that the trace-code
            // history is only an aid and that the physical item must be checked.
            __builder.AddMarkupContent(60, "<div class=\"trace-alert-gsp\">\n                GSP 提示: 追溯码历史仅作辅助判断，请结合实物核查再决定\n            </div>");

            __builder.CloseElement(); // trace-alert-card
            __builder.CloseElement(); // trace-alert-overlay
        }
    }

    // Blazor ShouldRender() 短路：Visible/GoodName/TraceCode/Message 都没变就不重渲染
    protected override bool ShouldRender()
    {
        // Severity and BatchNo are not part of this comparison, so a change to only those two
        // parameters does not by itself cause a render.
        bool changed = SnapVisible != Visible
            || SnapGoodName != GoodName
            || SnapTraceCode != TraceCode
            || SnapMessage != Message;
        // Snapshots advance only when a render is allowed, so each comparison is against the
        // values last drawn.
        if (changed)
        {
            SnapVisible = Visible;
            SnapGoodName = GoodName;
            SnapTraceCode = TraceCode;
            SnapMessage = Message;
        }
        // A click that invokes OnResult is not followed by a render of this component unless the
        // parent changes one of these four values.
        return changed;
    }

    /// <summary>
    /// Keeps codes of up to 14 characters whole. Longer codes show the first 8 and last 4
    /// characters around an ellipsis, e.g. the 20-character "ABCDEFGH12345678WXYZ" becomes
    /// "ABCDEFGH…WXYZ" (13 characters).
    /// </summary>
    private string TraceCodePreview
    {
        get
        {
            if (string.IsNullOrEmpty(TraceCode))
            {
                return string.Empty;
            }
            if (TraceCode.Length <= 14)
            {
                return TraceCode;
            }
            return TraceCode[..8] + "…" + TraceCode[^4..];
        }
    }

    // 去掉 BLL 消息中冗余前缀/后缀: "该码在系统内：XXX，是否继续销售？" -> "XXX"
    // 视图已经把追溯码、批号、商品名拆成独立行，message 里的同一信息会变成噪声。
    private string CleanMessage
    {
        // Worked through: "该码在系统内：已售出，是否继续销售？" loses the suffix "，是否继续销售？", then "该码", then
        // "在系统内：", leaving "已售出". A message matching none of the patterns comes back only trimmed.
        get
        {
            if (string.IsNullOrEmpty(Message))
            {
                return string.Empty;
            }
            string m = Message;
            // 去尾部确认文本
            foreach (string suffix in new[] { "，是否继续按整码销售？", "，是否继续销售？", "，不应再次销售。", "，不应再销售。" })
            {
                if (m.EndsWith(suffix))
                {
                    m = m[..^suffix.Length];
                    break;
                }
            }
            // 去头部"该码"
            if (m.StartsWith("该码"))
            {
                m = m[2..]; // 剥"该码"两字
            }
            // 剥"在系统内："/"在系统内:"前缀
            foreach (string prefix in new[] { "在系统内：", "在系统内:" })
            {
                if (m.StartsWith(prefix))
                {
                    m = m[prefix.Length..];
                    break;
                }
            }
            // Trim removes any whitespace left at either end after the cuts.
            return m.Trim();
        }
    }

    /// <summary>
    /// The HasDelegate guard skips the call when the parent bound no handler. Awaiting the callback
    /// lets the parent's handler finish before this method completes.
    /// </summary>
    private async Task OnConfirmClick()
    {
        if (OnResult.HasDelegate)
        {
            await OnResult.InvokeAsync(true);
        }
    }

    private async Task OnCancelClick()
    {
        if (OnResult.HasDelegate)
        {
            await OnResult.InvokeAsync(false);
        }
    }
}
