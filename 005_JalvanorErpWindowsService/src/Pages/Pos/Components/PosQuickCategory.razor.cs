/*
 * Renders a toolbar with an "all" button followed by one button per entry in a fixed category
 * table, highlighting the one that matches ActiveCategory. A click stores the chosen category
 * locally and then raises OnCategorySelected so the parent can filter. Rendering is skipped unless
 * ActiveCategory or Visible differs from the values captured after the last render, so
 * ShouldRender and OnAfterRender must stay in step.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// 收银台快捷分类栏 - 按药商标准分类快速筛选
/// </summary>
public class PosQuickCategory : ComponentBase
{
    /// <summary>
    /// Scoped-CSS attribute stamped on every element, including inside the raw SVG markup, so the
    /// component's isolated styles match; the same value must appear in all those places.
    /// </summary>
    private const string ScopeAttribute = "b-gsvpbn0cyq";

    /// <summary>
    /// 当前选中的分类（null 表示全部）
    /// </summary>
    [Parameter]
    public GoodsType? ActiveCategory { get; set; }

    /// <summary>
    /// 分类选择回调
    /// </summary>
    [Parameter]
    public EventCallback<GoodsType?> OnCategorySelected { get; set; }

    /// <summary>
    /// Array order is the button order; Label becomes the tooltip, ShortLabel the visible text, and
    /// Color tints the icon.
    /// </summary>
    private static readonly CategoryItem[] Categories =
    {
        new(GoodsType.WesternMedicine, "💊", "西药", "西药", "#5b8def"),
        new(GoodsType.PatentMedicine, "🌿", "中成药", "中成药", "#52c41a"),
        new(GoodsType.Herbs, "🍃", "中药饮片", "饮片", "#389e0d"),
        new(GoodsType.MedicalDevice, "🩺", "医疗器械", "器械", "#722ed1"),
        new(GoodsType.HealthFood, "🧬", "保健品", "保健", "#fa8c16"),
        new(GoodsType.Food, "🥤", "食品", "食品", "#13c2c2"),
        new(GoodsType.DisinfectionSterilization, "🧴", "消毒用品", "消毒", "#eb2f96"),
        new(GoodsType.Others, "📦", "其他", "其他", "#8c8c8c"),
    };

    private record CategoryItem(GoodsType Type, string Icon, string Label, string ShortLabel, string Color);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // When Visible is false the "hidden" class is added rather than removing the element, so
        // the toolbar stays in the render tree.
        builder.AddAttribute(1, "class", "pos-quick-category " + (Visible ? "" : "hidden"));
        builder.AddAttribute(2, "role", "toolbar");
        builder.AddAttribute(3, "aria-label", "药品分类快捷筛选");
        builder.AddAttribute(4, ScopeAttribute);

        builder.OpenElement(5, "button");
        // Null means no filter, so the "all" button is active exactly when no category is
        // selected.
        builder.AddAttribute(6, "class", "qc-btn " + (ActiveCategory == null ? "active" : ""));
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSelectClick(null)));
        builder.AddAttribute(8, "aria-pressed", ActiveCategory == null);
        builder.AddAttribute(9, ScopeAttribute);
        builder.AddMarkupContent(10, "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-gsvpbn0cyq><rect x=\"3\" y=\"3\" width=\"7\" height=\"7\" b-gsvpbn0cyq></rect><rect x=\"14\" y=\"3\" width=\"7\" height=\"7\" b-gsvpbn0cyq></rect>\n            <rect x=\"3\" y=\"14\" width=\"7\" height=\"7\" b-gsvpbn0cyq></rect><rect x=\"14\" y=\"14\" width=\"7\" height=\"7\" b-gsvpbn0cyq></rect></svg>\n        ");
        builder.AddMarkupContent(11, "<span b-gsvpbn0cyq>全部</span>");
        builder.CloseElement();

        foreach (var cat in Categories)
        {
            // Sequence numbers repeat on each loop pass, so buttons are matched by position; this
            // holds because the table is static and its order never changes.
            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "class", "qc-btn " + (ActiveCategory == cat.Type ? "active" : ""));
            // Each lambda captures its own loop variable, so every button reports its own
            // category.
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSelectClick(cat.Type)));
            builder.AddAttribute(15, "aria-pressed", ActiveCategory == cat.Type);
            builder.AddAttribute(16, "title", cat.Label);
            builder.AddAttribute(17, ScopeAttribute);

            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "qc-icon");
            builder.AddAttribute(20, "style", "color: " + cat.Color + ";");
            builder.AddAttribute(21, "aria-hidden", "true");
            builder.AddAttribute(22, ScopeAttribute);
            builder.AddContent(23, cat.Icon);
            builder.CloseElement();

            builder.AddMarkupContent(24, "\n            ");

            builder.OpenElement(25, "span");
            builder.AddAttribute(26, ScopeAttribute);
            builder.AddContent(27, cat.ShortLabel);
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private async Task OnSelectClick(GoodsType? type)
    {
        // Set before the callback so this component's re-render after the click already shows the
        // new highlight. For example, a change from null to WesternMedicine differs from the
        // snapshot, so ShouldRender returns true. A later parameter value from the parent replaces
        // it.
        ActiveCategory = type;
        await OnCategorySelected.InvokeAsync(type);
    }

    private GoodsType? _prevActiveCategory;
    private bool _prevVisible;

    protected override bool ShouldRender()
    {
        // All other output comes from the static table, so these two values are the only inputs
        // that can change what is rendered.
        if (ActiveCategory != _prevActiveCategory || Visible != _prevVisible)
        {
            return true;
        }

        return false;
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // Snapshot of what was just rendered; without it, every later check would compare against
        // the fields' default values.
        _prevActiveCategory = ActiveCategory;
        _prevVisible = Visible;
    }

    /// <summary>
    /// 是否可见
    /// </summary>
    [Parameter]
    public bool Visible { get; set; } = true;
}
