using Jalvanor.Erp.Models.Dtos;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// POS 库存预警侧边栏: 展示缺货 / 低库存商品。
/// 父组件持有 Visible / Items / Loading, 通过 OnClose 回调关闭。
/// </summary>
public partial class PosStockAlert
{
    [Parameter] public bool Visible { get; set; }
    [Parameter] public List<PosLowStockItemDto>? Items { get; set; }
    [Parameter] public bool Loading { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }

    private int OutOfStockCount => Items?.Count(x => x.IsOutOfStock) ?? 0;
    private int LowStockCount => Items?.Count(x => x.IsLowStock) ?? 0;

    private async Task OnCloseClick() => await OnClose.InvokeAsync();

    // ShouldRender 守卫: 只在 Visible / Loading / Items 数量变化时才触发重建 DOM。
    // 父组件 StateHasChanged 时本组件参数没变 → 直接返回 false, 侧边栏位置静止。
    private bool _prevVisible;
    private bool _prevLoading;
    /// <summary>
    /// Starts at -1 so that even an empty or null list, counted as 0, differs on the first check.
    /// </summary>
    private int _prevItemCount = -1;

    /// <summary>
    /// Swapping items for a list of the same length does not repaint, because only the count is
    /// compared.
    /// </summary>
    protected override bool ShouldRender()
    {
        if (Visible != _prevVisible)        return true;
        if (Loading != _prevLoading)        return true;
        if ((Items?.Count ?? 0) != _prevItemCount) return true;
        return false;
    }

    /// <summary>
    /// Snapshots are taken after each render, so the next check compares against what was last
    /// drawn.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        _prevVisible = Visible;
        _prevLoading = Loading;
        _prevItemCount = Items?.Count ?? 0;
    }
}
