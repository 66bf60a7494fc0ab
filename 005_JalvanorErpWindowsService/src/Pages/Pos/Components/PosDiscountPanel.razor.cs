/*
 * Shows the order discount field and rounding precision, and forwards edits to the parent through
 * callbacks. Focus, typing and blur are passed on, and blur raises OnInputBlur before
 * OnDiscountBlur. The component redraws only when one of its three parameters differs from its
 * value at the last render.
 */
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

public partial class PosDiscountPanel : ComponentBase
{
    [Parameter] public string OrderDiscount { get; set; } = "100";
    [Parameter] public MolingPrecision MolingPrecision { get; set; }
    [Parameter] public bool Editable { get; set; } = true;
    [Parameter] public EventCallback<string> OnDiscountInput { get; set; }
    [Parameter] public EventCallback OnDiscountBlur { get; set; }
    [Parameter] public EventCallback<MolingPrecision> OnMolingChange { get; set; }
    [Parameter] public EventCallback OnInputFocus { get; set; }
    [Parameter] public EventCallback OnInputBlur { get; set; }

    private async Task OnDiscountTextInput(ChangeEventArgs e)
        => await OnDiscountInput.InvokeAsync(e.Value?.ToString() ?? "100");

    private async Task OnDiscountInputFocus()
        => await OnInputFocus.InvokeAsync();

    private async Task OnDiscountTextBlur()
    {
        await OnInputBlur.InvokeAsync();
        await OnDiscountBlur.InvokeAsync();
    }

    // ─── 智能重渲染 ────────────────────────────────────────────────────
    private string PrevDiscount = string.Empty;
    private MolingPrecision PrevMoling;
    private bool PrevEditable = true;

    protected override bool ShouldRender()
        => OrderDiscount != PrevDiscount || MolingPrecision != PrevMoling || Editable != PrevEditable;

    /// <summary>
    /// Recording values after each render, rather than in ShouldRender, makes the next comparison
    /// measure against what was actually drawn.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        PrevDiscount = OrderDiscount;
        PrevMoling = MolingPrecision;
        PrevEditable = Editable;
    }
}
