/*
 * Renders a dosage-reminder popover for one goods record as a hand-built Blazor render tree, and
 * draws nothing unless Visible is true and Goods is set. BuildRenderTree emits a header with a
 * close button, the goods name, one row per non-blank field through AddRow, a caution line from
 * BuildCaution, and an empty-state note. ShouldRender compares Visible and a joined key of the
 * shown goods fields against the last rendered values, so a parent refresh with equal data is
 * skipped. The close button only invokes OnClose, and the component never changes Visible itself.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// 收银台药品信息提示面板（用药提醒）
/// 展示当前商品的 Spec / EachDos / Factory / Aprvno / StorageCondition / EfccAtd 等用药提醒字段。
/// 点击关闭按钮关闭面板。
/// </summary>
public class PosDosageHint : ComponentBase
{
    /// <summary>
    /// 是否显示面板
    /// </summary>
    [Parameter] public bool Visible { get; set; }

    /// <summary>
    /// 当前商品基础信息（null 时面板空白）
    /// </summary>
    [Parameter] public GoodsBaseinfoEntity? Goods { get; set; }

    /// <summary>
    /// 关闭面板回调
    /// </summary>
    [Parameter] public EventCallback OnClose { get; set; }

    // 渲染快照（参数变化才重渲，避免父组件高频刷新导致阻塞）
    private bool SnapVisible;
    /// <summary>
    /// Holds more than the name: it is the key built in ShouldRender from all displayed goods
    /// fields joined by a separator, and it is empty when Goods is null.
    /// </summary>
    private string SnapGoodName = string.Empty;

    // 样式隔离作用域属性
    private const string ScopeId = "b-i9je7edjlx";

    private const string HeaderIcon =
        "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-blue)\" stroke-width=\"2\" aria-hidden=\"true\" b-i9je7edjlx>" +
        "<path d=\"M8.5 2H4a2 2 0 00-2 2v4.5M20 8.5V4a2 2 0 00-2-2h-4.5M15.5 22H20a2 2 0 002-2v-4.5M4 15.5V20a2 2 0 002 2h4.5\" b-i9je7edjlx></path>" +
        "<circle cx=\"12\" cy=\"12\" r=\"3\" b-i9je7edjlx></circle></svg>";

    private const string CautionIcon =
        "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-orange)\" stroke-width=\"2\" aria-hidden=\"true\" b-i9je7edjlx>" +
        "<circle cx=\"12\" cy=\"12\" r=\"10\" b-i9je7edjlx></circle>" +
        "<line x1=\"12\" y1=\"8\" x2=\"12\" y2=\"12\" b-i9je7edjlx></line>" +
        "<line x1=\"12\" y1=\"16\" x2=\"12.01\" y2=\"16\" b-i9je7edjlx></line></svg>";

    /// <summary>
    /// 面板渲染：标题栏、商品名、各提醒字段行、注意事项及空白提示
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Returning before any element is opened renders nothing, so a null Goods is treated the
        // same as a hidden panel.
        if (!Visible || Goods is null) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dh-overlay");
        builder.AddAttribute(2, "role", "presentation");
        builder.AddAttribute(3, ScopeId);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "dh-popover");
        // Clicks inside the popover stop here and do not bubble to the overlay or to any outer
        // click handler.
        builder.AddEventStopPropagationAttribute(6, "onclick", true);
        builder.AddAttribute(7, "role", "tooltip");
        builder.AddAttribute(8, "aria-label", "用药提醒");
        builder.AddAttribute(9, ScopeId);

        // 标题栏
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "dh-header");
        builder.AddAttribute(12, ScopeId);
        builder.AddMarkupContent(13, HeaderIcon);
        builder.AddMarkupContent(14, "<span class=\"dh-title\" b-i9je7edjlx>用药提醒</span>");
        builder.OpenElement(15, "button");
        builder.AddAttribute(16, "class", "dh-close");
        // The callback is bound to this component, so after OnCloseClick completes Blazor
        // considers this component for re-render, and ShouldRender still decides.
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
        builder.AddAttribute(18, "aria-label", "关闭");
        builder.AddAttribute(19, ScopeId);
        builder.AddContent(20, "×");
        builder.CloseElement();
        builder.CloseElement();

        // 商品名
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "dh-good-name");
        builder.AddAttribute(24, ScopeId);
        builder.AddContent(25, Goods.GoodName);
        builder.CloseElement();

        // Each row has its own outer sequence, and AddRow wraps its content in a region, so a
        // skipped blank row does not shift the numbers of the rows after it.
        AddRow(builder, 26, "用法用量", Goods.EachDos);
        AddRow(builder, 34, "规格", Goods.Spec);
        AddRow(builder, 42, "生产厂家", Goods.Factory);
        // Only the approval number gets the extra dh-mono class on its value.
        AddRow(builder, 50, "批准文号", Goods.Aprvno, "dh-value dh-mono");
        AddRow(builder, 58, "储存条件", Goods.StorageCondition);

        var caution = BuildCaution();
        if (!string.IsNullOrWhiteSpace(caution))
        {
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "dh-caution");
            builder.AddAttribute(68, ScopeId);
            builder.AddMarkupContent(69, CautionIcon);
            builder.OpenElement(70, "span");
            builder.AddAttribute(71, ScopeId);
            builder.AddContent(72, caution);
            builder.CloseElement();
            builder.CloseElement();
        }

        // The empty note depends only on EachDos, Spec and Factory. When those three are blank it
        // still shows, even if the approval number, storage or caution lines were rendered above.
        if (string.IsNullOrWhiteSpace(Goods.EachDos) && string.IsNullOrWhiteSpace(Goods.Spec) && string.IsNullOrWhiteSpace(Goods.Factory))
            builder.AddMarkupContent(73, "<div class=\"dh-empty\" b-i9je7edjlx>暂无用药提醒信息</div>");

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// 字段行（值为空白时不输出）
    /// </summary>
    private static void AddRow(RenderTreeBuilder builder, int sequence, string label, string? value, string valueClass = "dh-value")
    {
        // Null, empty and whitespace-only values skip the row entirely, which also guarantees that
        // value is non-null for the Trim below.
        if (string.IsNullOrWhiteSpace(value)) return;

        // OpenRegion starts a fresh sequence space, so every row reuses the inner numbers 0 to 7
        // without clashing with the caller or with other rows.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dh-row");
        builder.AddAttribute(2, ScopeId);
        builder.AddMarkupContent(3, "<span class=\"dh-label\" b-i9je7edjlx>" + label + "</span>");
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", valueClass);
        builder.AddAttribute(6, ScopeId);
        builder.AddContent(7, value.Trim());
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// 参数快照。只有影响输出的参数（Visible、当前商品各展示字段）变化才重渲；
    /// OnClose 回调每次产生新引用，但不在比较里，不触发重渲。
    /// </summary>
    protected override bool ShouldRender()
    {
        // Null goods give an empty key.
        var goodName = Goods is null ? string.Empty : string.Join("\u001f", Goods.GoodName, Goods.EachDos, Goods.Spec, Goods.Factory, Goods.Aprvno, Goods.StorageCondition, Goods.EfccAtd, Goods.GoodType, Goods.DrugType);
        // Visibility and every displayed field are compared, so another item with the same
        // name, or changed fields on the same item, re-renders.
        var changed = SnapVisible != Visible || SnapGoodName != goodName;
        // Blazor does not call ShouldRender on a component's first render, so after a first render
        // with Visible true the snapshot is still false and empty, and the next check returns true
        // once.
        if (changed)
        {
            SnapVisible = Visible;
            SnapGoodName = goodName;
        }
        // Returning false keeps the previous output on screen. The snapshot is updated only on
        // change, so it always matches what was last allowed to render.
        return changed;
    }

    /// <summary>
    /// 注意事项拼装（"。" 连接）
    /// </summary>
    private string BuildCaution()
    {
        if (Goods is null) return string.Empty;
        var parts = new List<string>();
        if (PosCategoryBadge.IsRxDrug(Goods.GoodType, Goods.DrugType))
            parts.Add("处方药，请在药师指导下使用");
        if (!string.IsNullOrWhiteSpace(Goods.EfccAtd))
            parts.Add("适应症: " + Goods.EfccAtd.Trim());
        // For a prescription drug whose EfccAtd is " 头痛 ", this returns "处方药，请在药师指导下使用。适应症: 头痛".
        // When neither part applies, it returns an empty string and no caution block is drawn.
        return string.Join("。", parts);
    }

    private async Task OnCloseClick() => await OnClose.InvokeAsync();
}
