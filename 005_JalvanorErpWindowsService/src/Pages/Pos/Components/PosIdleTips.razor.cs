/*
 * Shows one POS hint at a time and advances through the hint list every 8 seconds on a background
 * timer. The user can hide the current hint. ShouldRender compares Visible and ActiveTip with the
 * values it last accepted, so parent renders redraw the component only when one of them changed.
 * Dispose stops the timer.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

public partial class PosIdleTips : ComponentBase, IDisposable
{
    [Parameter] public bool Visible { get; set; }

    private static readonly string[] Tips =
    [
        "按 F1 查看所有快捷键，提升收银速度",
        "按 F6 快速查看最近销售单和重打小票",
        "侧栏「库存」可查看库存告急商品",
        "侧栏「查价」可快速查询商品价格和库存",
        "按 F3 为处方药登记处方信息",
        "扫入追溯码会自动识别并关联商品",
        "侧栏「日结」查看今日营业汇总和支付统计",
        "结算页按 1-6 数字键可快速切换支付方式",
        "按 Del 键可快速删除选中的商品",
    ];

    private string ActiveTip;
    private int TipIndex;
    private System.Threading.Timer RotateTimer;

    protected override void OnInitialized()
    {
        TipIndex = 0;
        ActiveTip = Tips[0];
        RotateTimer = new System.Threading.Timer(_ =>
        {
            // The modulo wraps the index around the nine tips, so index 8 goes back to 0.
            TipIndex = (TipIndex + 1) % Tips.Length;
            ActiveTip = Tips[TipIndex];
            // The timer callback runs outside the renderer's context, so InvokeAsync is needed to
            // run StateHasChanged there.
            InvokeAsync(StateHasChanged);
        }, null, 8000, 8000);
    }

    private void OnDismissClick()
    {
        // Hiding lasts only until the next timer tick assigns a new ActiveTip.
        ActiveTip = null;
    }

    // 只在 Visible/ActiveTip 真正变化时重渲染，避免父组件每次渲染都把它带着刷。
    // 8 秒一换的轮播本身会自然触发下一次渲染，所以不会"永久冻结"。
    private bool PrevVisible;
    private string PrevTip;
    protected override bool ShouldRender()
    {
        if (Visible != PrevVisible || ActiveTip != PrevTip)
        {
            PrevVisible = Visible;
            PrevTip = ActiveTip;
            return true;
        }
        return false;
    }

    public void Dispose()
    {
        RotateTimer?.Dispose();
    }
}
