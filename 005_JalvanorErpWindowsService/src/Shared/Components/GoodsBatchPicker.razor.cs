/*
 * Renders a hand-built Blazor picker box that shows the chosen goods batch (code, name, batch
 * number) or a placeholder, with a single-select batch drawer beside it. Clicking the box opens
 * the drawer through a component reference captured during rendering. Choosing a batch copies its
 * id and display fields into this component's parameters, then raises ValueChanged and OnSelected.
 * The clear button empties those same fields, then raises ValueChanged with null and OnCleared.
 */
using Jalvanor.Erp.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

public class GoodsBatchPicker : ComponentBase
{
    /// <summary>
    /// Captured in BuildRenderTree, so it stays null until the first render has finished;
    /// OpenDrawer checks for that.
    /// </summary>
    private GoodsBatchDrawerSelect? UcDrawer;

    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string?> ValueChanged { get; set; }
    [Parameter] public EventCallback<GoodsBatchDto> OnSelected { get; set; }
    [Parameter] public EventCallback OnCleared { get; set; }

    [Parameter] public string? DisplayName { get; set; }       // 商品名
    [Parameter] public string? DisplayCode { get; set; }       // 商品编码
    [Parameter] public string? DisplayBatchNo { get; set; }    // 批号

    [Parameter] public string Placeholder { get; set; } = "请选择商品批次...";
    [Parameter] public string ButtonText { get; set; } = "选择批次";
    [Parameter] public string DrawerTitle { get; set; } = "选择商品批次";
    [Parameter] public bool Disabled { get; set; } = false;
    [Parameter] public bool AllowClear { get; set; } = true;
    [Parameter] public bool OnlyWithStock { get; set; } = true; 

    /// <summary>
    /// Decides the filled CSS class, which text branch renders, the button label and whether the
    /// clear button appears.
    /// </summary>
    private bool HasValue => !string.IsNullOrEmpty(Value);

    private string ButtonLabel => HasValue ? "重选" : ButtonText;

    /// <summary>
    /// Turns an empty code into null so the code span renders with no text.
    /// </summary>
    private string? EffectiveCode =>
        string.IsNullOrEmpty(DisplayCode) ? null : DisplayCode;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // With Disabled false and a value set, this yields "lg-picker  lg-picker-filled", keeping
        // an extra space where the empty class was.
        builder.AddAttribute(1, "class", $"lg-picker {(Disabled ? "lg-picker-disabled" : "")} {(HasValue ? "lg-picker-filled" : "")}");
        // The handler sits on the outer div, so clicking the text or the action span also opens
        // the drawer.
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenDrawer));

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "lg-picker-text");
        if (HasValue)
        {
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "lg-picker-code");
            builder.AddContent(7, EffectiveCode);
            builder.CloseElement();

            if (!string.IsNullOrEmpty(DisplayName))
            {
                // The separator depends only on the name, so it still renders when the code is
                // empty.
                builder.AddMarkupContent(8, "<span class=\"lg-picker-sep\">/</span>");
                builder.OpenElement(9, "span");
                builder.AddAttribute(10, "class", "lg-picker-name");
                builder.AddAttribute(11, "title", DisplayName);
                builder.AddContent(12, DisplayName);
                builder.CloseElement();
            }

            if (!string.IsNullOrEmpty(DisplayBatchNo))
            {
                builder.OpenElement(13, "span");
                builder.AddAttribute(14, "class", "lg-picker-batch");
                builder.AddMarkupContent(15, "批号 ");
                builder.AddContent(16, DisplayBatchNo);
                builder.CloseElement();
            }
        }
        else
        {
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "lg-picker-placeholder");
            builder.AddContent(19, Placeholder);
            builder.CloseElement();
        }
        builder.CloseElement();

        // The clear button appears only when there is a value, AllowClear is true and the picker
        // is not disabled.
        if (HasValue && AllowClear && !Disabled)
        {
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "lg-picker-clear");
            builder.AddAttribute(22, "title", "清除");
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClearClick));
            // Stops the click from reaching the outer div, so clearing does not also open the
            // drawer.
            builder.AddEventStopPropagationAttribute(24, "onclick", true);
            builder.AddMarkupContent(25, "×");
            builder.CloseElement();
        }

        builder.OpenElement(26, "span");
        builder.AddAttribute(27, "class", "lg-picker-action");
        builder.AddContent(28, ButtonLabel);
        builder.CloseElement();
        builder.CloseElement();

        // The drawer renders after the box div, not inside it, so its own clicks do not reach the
        // box's onclick handler.
        builder.OpenComponent<GoodsBatchDrawerSelect>(30);
        builder.AddAttribute(31, "Mode", GoodsBatchDrawerSelect.PickMode.Single);
        builder.AddAttribute(32, "Title", DrawerTitle);
        builder.AddAttribute(33, "OnlyWithStock", OnlyWithStock);
        builder.AddAttribute(34, "OnBatchSelected", EventCallback.Factory.Create<GoodsBatchDto>(this, OnBatchSelectedInternal));
        builder.AddComponentReferenceCapture(35, value => UcDrawer = (GoodsBatchDrawerSelect)value);
        builder.CloseComponent();
    }

    private async Task OpenDrawer()
    {
        // The onclick is attached even when disabled, so this guard is what blocks opening.
        if (Disabled) return;
        if (UcDrawer is not null) await UcDrawer.OpenAsync();
    }

    private async Task OnBatchSelectedInternal(GoodsBatchDto batch)
    {
        // These local assignments show the new batch at once, but values the parent passes in
        // replace them when the parent next renders.
        Value = batch.Id.ToString();
        DisplayCode     = batch.GoodCode;
        DisplayName     = batch.GoodName;
        DisplayBatchNo  = batch.BatchNo;

        // ValueChanged fires before OnSelected, so bound state is already updated when OnSelected
        // handlers run.
        await ValueChanged.InvokeAsync(Value);
        await OnSelected.InvokeAsync(batch);
        StateHasChanged();
    }

    private async Task OnClearClick()
    {
        // Display fields are cleared with Value, so no stale name or batch number remains.
        Value = null;
        DisplayCode = null;
        DisplayName = null;
        DisplayBatchNo = null;
        await ValueChanged.InvokeAsync(null);
        await OnCleared.InvokeAsync();
        StateHasChanged();
    }
}
