/*
 * Shows a confirmation dialog for a large payment and hands each button click to the parent's
 * callbacks. Clicking the overlay counts as a cancel. After each render, OnAfterRender records
 * Visible and PayableAmount, and ShouldRender redraws only when either value differs from that
 * record. A change to ItemCount or PaymentMethod alone does not redraw the dialog.
 */
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

public partial class PosLargeAmountConfirm : ComponentBase
{
    [Parameter] public bool Visible { get; set; }
    [Parameter] public int ItemCount { get; set; }
    [Parameter] public decimal PayableAmount { get; set; }
    [Parameter] public string PaymentMethod { get; set; }
    [Parameter] public EventCallback OnConfirm { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }

    private async Task OnConfirmClick()
    {
        await OnConfirm.InvokeAsync();
    }

    private async Task OnCancelClick()
    {
        await OnCancel.InvokeAsync();
    }

    private async Task OnOverlayClick()
    {
        // Clicking outside the dialog runs OnCancel, the same as the cancel button.
        await OnCancel.InvokeAsync();
    }

    private bool _prevVisible;
    private decimal _prevAmount;

    protected override bool ShouldRender()
    {
        // 只在 Visible 或金额变化时才重新渲染，避免祖先页面其它更新把它连带刷掉
        if (Visible != _prevVisible || PayableAmount != _prevAmount)
        {
            return true;
        }
        return false;
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // This snapshot is the baseline that ShouldRender compares against on the next parent
        // update.
        _prevVisible = Visible;
        _prevAmount = PayableAmount;
    }
}
