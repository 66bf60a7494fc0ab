/*
 * Shows the records of a DtoOutput_5301 list as a selectable table and returns the chosen record
 * to the parent. SelectedIndex is the only local state. It starts at 0, so the first row is
 * preselected, and it changes on row clicks. OnParametersSet pulls it back to 0 when a new list is
 * too short for it. Confirm passes List[SelectedIndex] to OnConfirm. Cancel, the close button and
 * backdrop clicks only raise OnCancel and leave the selection as it is.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Jalvanor.Erp.Models.YiBao.SdkDto;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// 两病备案选择弹窗：5301 返回的多条备案中选一条
/// </summary>
public class PosDiseInfoPickerModal : ComponentBase
{
    [Parameter] public bool Visible { get; set; }
    /// <summary>
    /// Defaults to an empty list; a null or empty list renders a no-records message and disables
    /// confirm.
    /// </summary>
    [Parameter] public List<DtoOutput_5301> List { get; set; } = new();
    [Parameter] public EventCallback<DtoOutput_5301> OnConfirm { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }

    /// <summary>
    /// Index into List of the highlighted row. Cancel does not reset it, so it carries over to the
    /// next opening as long as it still fits the list.
    /// </summary>
    private int SelectedIndex;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!Visible)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pos-yb-modal-overlay");
        builder.AddAttribute(2, "role", "dialog");
        builder.AddAttribute(3, "aria-modal", "true");
        builder.AddAttribute(4, "aria-label", "选择两病备案");
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOverlayClick));

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "pos-yb-modal-dialog pos-yb-modal-dialog-md");
        // Stops clicks inside the dialog, row clicks included, from bubbling up to the overlay,
        // where they would cancel.
        builder.AddEventStopPropagationAttribute(8, "onclick", true);

        // 标题栏
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "pos-yb-modal-header");
        builder.AddMarkupContent(11, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M9 11H5a2 2 0 00-2 2v7a2 2 0 002 2h14a2 2 0 002-2v-7a2 2 0 00-2-2h-4\"></path>\n                    <path d=\"M9 11V7a3 3 0 016 0v4\"></path></svg>\n                ");
        builder.AddMarkupContent(12, "<h3 class=\"pos-yb-modal-title\">选择两病/慢特病备案</h3>\n                ");
        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "class", "pos-yb-modal-close");
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelClick));
        builder.AddAttribute(16, "aria-label", "关闭");
        builder.AddMarkupContent(17, "×");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(18, "\n\n            ");

        // 内容
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "pos-yb-modal-body");
        if (List == null || List.Count == 0)
        {
            builder.AddMarkupContent(21, "<div class=\"pos-yb-modal-empty\">未查询到该参保人的两病/慢特病备案记录</div>");
        }
        else
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "pos-yb-modal-hint");
            builder.AddMarkupContent(24, "共 ");
            builder.AddContent(25, List.Count);
            builder.AddMarkupContent(26, " 条备案，点击一行选择并绑定到本次结算。");
            builder.CloseElement();
            builder.AddMarkupContent(27, "\n                    ");

            builder.OpenElement(28, "table");
            builder.AddAttribute(29, "class", "pos-yb-modal-table pos-yb-modal-table-selectable");
            builder.AddMarkupContent(30, "<thead><tr><th style=\"width:40px\"></th>\n                                <th>备案编码</th>\n                                <th>备案名称</th>\n                                <th>开始日期</th>\n                                <th>结束日期</th></tr></thead>\n                        ");
            builder.OpenElement(31, "tbody");
            for (var i = 0; i < List.Count; i++)
            {
                // A for-loop variable is one shared variable, so the row lambda captures this
                // per-iteration copy. Without the copy, every row click would set SelectedIndex to
                // List.Count.
                var index = i;
                var item = List[i];
                // The row highlight and the radio dot both come from SelectedIndex on each render.
                // A row click only changes the index, and the re-render that follows moves the
                // highlight.
                var selected = index == SelectedIndex;

                // Sequence numbers repeat on every loop pass, as render-tree loops allow. The rows
                // carry no key, so they are diffed by position.
                builder.OpenElement(32, "tr");
                builder.AddAttribute(33, "class", selected ? "pos-yb-modal-row-selected" : "");
                builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    SelectedIndex = index;
                }));

                builder.OpenElement(35, "td");
                builder.OpenElement(36, "span");
                builder.AddAttribute(37, "class", "pos-yb-modal-radio-dot " + (selected ? "checked" : ""));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(38, "\n                                    ");

                builder.OpenElement(39, "td");
                builder.AddAttribute(40, "class", "pos-yb-modal-mono");
                // A null entry in the list renders as blank cells rather than throwing.
                builder.AddContent(41, item?.opsp_dise_code ?? "");
                builder.CloseElement();
                builder.AddMarkupContent(42, "\n                                    ");

                builder.OpenElement(43, "td");
                builder.AddContent(44, item?.opsp_dise_name ?? "");
                builder.CloseElement();
                builder.AddMarkupContent(45, "\n                                    ");

                builder.OpenElement(46, "td");
                builder.AddContent(47, string.IsNullOrEmpty(item?.begndate) ? "—" : item.begndate);
                builder.CloseElement();
                builder.AddMarkupContent(48, "\n                                    ");

                builder.OpenElement(49, "td");
                builder.AddContent(50, string.IsNullOrEmpty(item?.enddate) ? "—" : item.enddate);
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(51, "\n\n            ");

        // 按钮
        builder.OpenElement(52, "div");
        builder.AddAttribute(53, "class", "pos-yb-modal-actions");
        builder.OpenElement(54, "button");
        builder.AddAttribute(55, "class", "pos-yb-modal-btn pos-yb-modal-btn-ghost");
        builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelClick));
        builder.AddMarkupContent(57, "取消");
        builder.CloseElement();
        builder.AddMarkupContent(58, "\n                ");
        builder.OpenElement(59, "button");
        builder.AddAttribute(60, "class", "pos-yb-modal-btn pos-yb-modal-btn-primary");
        // Disabled for a null or empty list, and OnConfirmClickAsync repeats the bounds check so
        // an invalid index never reaches List[...].
        builder.AddAttribute(61, "disabled", List == null || List.Count == 0 || SelectedIndex < 0);
        builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConfirmClickAsync));
        builder.AddMarkupContent(63, "\n                    确定选择\n                ");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // For example, an index of 3 kept from an earlier five-row list meets a new two-row list:
        // 3 >= 2, so it becomes 0. A null list is skipped, and an empty list leaves 0 unchanged.
        if (List != null && SelectedIndex >= List.Count)
        {
            SelectedIndex = 0;
        }
    }

    private async Task OnConfirmClickAsync()
    {
        // Null or out-of-range cases return without raising any callback, so the dialog simply
        // stays open.
        if (List == null || SelectedIndex < 0 || SelectedIndex >= List.Count)
        {
            return;
        }
        await OnConfirm.InvokeAsync(List[SelectedIndex]);
    }

    private async Task OnCancelClick()
    {
        await OnCancel.InvokeAsync();
    }

    private async Task OnOverlayClick()
    {
        // There is no typed input to reset here, so a backdrop click only notifies the parent.
        await OnCancel.InvokeAsync();
    }
}
