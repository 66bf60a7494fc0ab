/*
 * Shows the held-order snapshots as a floating list and passes resume, delete and close clicks to
 * the parent through callbacks, so the parent makes every list change; the list only redraws when
 * its visibility or order count changes.
 */
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// 挂单列表浮层
/// 展示所有挂单快照，支持取出恢复/删除
/// </summary>
public partial class PosHangOrderList : ComponentBase
{
    /// <summary>
    /// Visible and the order count from the last render, which ShouldRender compares against.
    /// </summary>
    private bool _snapVisible;
    private int _snapOrderCount;

    /// <summary>
    /// 控制展示/隐藏
    /// </summary>
    [Parameter] public bool Visible { get; set; }

    /// <summary>
    /// 挂单列表数据
    /// </summary>
    [Parameter] public List<HangOrderSnapshot>? HangOrders { get; set; }

    /// <summary>
    /// 取出回调 — 传入选中的快照
    /// </summary>
    [Parameter] public EventCallback<HangOrderSnapshot> OnResume { get; set; }

    /// <summary>
    /// 删除回调 — 传入挂单索引
    /// </summary>
    [Parameter] public EventCallback<int> OnDelete { get; set; }

    /// <summary>
    /// 关闭回调
    /// </summary>
    [Parameter] public EventCallback OnClose { get; set; }

    protected override bool ShouldRender()
    {
        // A null list counts as 0. If the contents change but the count stays the same, such as
        // one snapshot replaced by another, the list does not redraw.
        if (_snapVisible != Visible || _snapOrderCount != (HangOrders?.Count ?? 0))
        {
            // Store the new values so later calls return false until one of them changes again.
            _snapVisible = Visible;
            _snapOrderCount = HangOrders?.Count ?? 0;
            return true;
        }
        return false;
    }

    private async Task OnResumeClick(HangOrderSnapshot order)
    {
        await OnResume.InvokeAsync(order);
    }

    /// <summary>
    /// Sends the position in HangOrders, not the snapshot itself.
    /// </summary>
    private async Task OnDeleteClick(int index)
    {
        await OnDelete.InvokeAsync(index);
    }

    private async Task OnCloseClick()
    {
        await OnClose.InvokeAsync();
    }
}
