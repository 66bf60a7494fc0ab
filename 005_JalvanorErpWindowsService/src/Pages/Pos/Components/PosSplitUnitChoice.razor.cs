/*
 * A prompt component that asks whether a good is sold by its whole unit or split unit and reports
 * the answer through OnChoice (true for split, false for whole) or OnCancel. Re-rendering depends
 * only on Visible and GoodName.
 */
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

public partial class PosSplitUnitChoice
{
    [Parameter] public bool Visible { get; set; }
    [Parameter] public string GoodName { get; set; } = string.Empty;
    [Parameter] public string NormalUnit { get; set; } = string.Empty;
    [Parameter] public string SplitUnit { get; set; } = string.Empty;
    [Parameter] public decimal NormalPrice { get; set; }                // 整件包装价 (元)
    [Parameter] public decimal SplitPrice { get; set; }                 // 拆零件数价 (元)
    /// <summary>
    /// For example, Rate 10 means one whole unit equals ten split units.
    /// </summary>
    [Parameter] public int Rate { get; set; }                           // 比例: 1 normal = Rate split
    [Parameter] public EventCallback<bool> OnChoice { get; set; }       // 传 true=拆零 false=整件
    [Parameter] public EventCallback OnCancel { get; set; }

    private bool _snapVisible;
    private string _snapGoodName = string.Empty;

    /// <summary>
    /// Snapshots are updated here, so each Visible or GoodName change triggers one render. Changes
    /// to prices, units or Rate alone do not redraw the markup.
    /// </summary>
    protected override bool ShouldRender()
    {
        var changed = _snapVisible != Visible || _snapGoodName != GoodName;
        if (changed)
        {
            _snapVisible = Visible;
            _snapGoodName = GoodName;
        }
        return changed;
    }

    private async Task OnChooseNormalClick() => await OnChoice.InvokeAsync(false);
    private async Task OnChooseSplitClick()  => await OnChoice.InvokeAsync(true);
    private async Task OnCancelClick()       => await OnCancel.InvokeAsync();
}
