/*
 * A Blazor component that shows the chosen goods code and name, or a placeholder, in a clickable
 * box, and opens a GoodsDrawerSelect drawer in single-pick mode when the box is clicked. When the
 * drawer reports a pick, the component writes the code and name into its own parameters, pushes
 * the code out through ValueChanged, and then raises OnSelected; clearing follows the same path
 * with null and raises OnCleared. The drawer reference is captured only during rendering, so
 * OpenDrawer needs a completed render before it can open anything.
 */
using Jalvanor.Erp.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

/// <summary>
/// 商品选择器
/// 未选：占位符 + "选择商品" 按钮
/// 已选：商品编号 / 商品名称 + "重选" 按钮
/// 点击弹出 GoodsDrawerSelect 抽屉
/// </summary>
public class GoodsPicker : ComponentBase
{
    // ===== 内部引用 =====
    private GoodsDrawerSelect? UcDrawer;

    // ===== 双向绑定参数 =====

    /// <summary>当前已选商品编号（双向绑定）</summary>
    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string?> ValueChanged { get; set; }

    /// <summary>选择确认回调（返回完整商品信息）</summary>
    [Parameter] public EventCallback<GoodsBaseinfoDto?> OnSelected { get; set; }

    /// <summary>清除回调</summary>
    [Parameter] public EventCallback OnCleared { get; set; }

    /// <summary>显示名</summary>
    [Parameter] public string? DisplayName { get; set; }

    /// <summary>显示编号</summary>
    [Parameter] public string? DisplayCode { get; set; }

    /// <summary>是否禁用，默认 false</summary>
    [Parameter] public bool Disabled { get; set; } = false;

    // ===== 可选参数（带默认值）=====

    /// <summary>是否只显示中药材库</summary>
    [Parameter] public bool ChineseHerbOnly { get; set; } = false;

    /// <summary>输入占位符</summary>
    [Parameter] public string Placeholder { get; set; } = "请选择商品...";

    /// <summary>按钮文字</summary>
    [Parameter] public string ButtonText { get; set; } = "选择商品";

    /// <summary>抽屉标题</summary>
    [Parameter] public string DrawerTitle { get; set; } = "选择商品";

    /// <summary>是否显示清除按钮</summary>
    [Parameter] public bool AllowClear { get; set; } = true;

    // ===== 内部计算属性 =====

    private bool HasValue => !string.IsNullOrEmpty(Value);

    /// <summary>
    /// Any non-empty Value switches the label to "重选", so ButtonText is shown only while nothing is
    /// chosen.
    /// </summary>
    private string ButtonLabel => HasValue ? "重选" : ButtonText;

    /// <summary>实际显示的编号（外部传入优先，其次用 Value）</summary>
    private string EffectiveCode => string.IsNullOrEmpty(DisplayCode) ? Value ?? "" : DisplayCode;

    // ===== 方法定义 =====

    private async Task OpenDrawer()
    {
        // The root onclick is always attached, and Disabled only adds a CSS class there, so this
        // check is what actually blocks opening.
        if (Disabled) return;

        // UcDrawer stays null until the reference capture at the end of BuildRenderTree runs, and
        // until then a click does nothing.
        if (UcDrawer != null)
        {
            // Passes null rather than the current Value.
            await UcDrawer.OpenAsync(null);
        }
    }

    private async Task OnGoodsSelectedInternal(GoodsBaseinfoDto goods)
    {
        // The fields are set locally so the box updates at once; a parent that supplies these
        // parameters will overwrite them on its next render.
        Value = goods.GoodCode;
        DisplayCode = goods.GoodCode;
        DisplayName = goods.GoodName;
        // ValueChanged fires before OnSelected, so a parent's bound field already holds the new
        // code when its OnSelected handler runs.
        await ValueChanged.InvokeAsync(Value);
        await OnSelected.InvokeAsync(goods);
        // Re-renders even if the parent does not, so the new code and name appear right away.
        StateHasChanged();
    }

    private async Task OnClearClick()
    {
        // Resets the same three fields that selection sets, so HasValue turns false and the
        // placeholder comes back.
        Value = null;
        DisplayCode = null;
        DisplayName = null;
        await ValueChanged.InvokeAsync(null);
        await OnCleared.InvokeAsync();
        StateHasChanged();
    }

    // ===== 渲染 =====
    //
    // 布局：
    // ┌──────────────────────────────────────────────────┬─────┬────────────┐
    // │ 商品编号 / 商品名称（或占位符）                  │  ×  │  按钮文字  │
    // └──────────────────────────────────────────────────┴─────┴────────────┘
    //
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // ===== 根节点：.lg-picker（点击打开抽屉）=====
        __builder.OpenElement(0, "div");
        // With Disabled false and HasValue true, the class becomes "lg-picker  lg-picker-filled",
        // with two spaces because the empty branch still leaves its separators.
        __builder.AddAttribute(1, "class", "lg-picker " + (Disabled ? "lg-picker-disabled" : "") + " " + (HasValue ? "lg-picker-filled" : ""));
        __builder.AddAttribute(2, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, OpenDrawer));

        // ===== (1) 左侧文字：.lg-picker-text =====
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "lg-picker-text");

        // ===== 内容区 =====
        if (HasValue)
        {
            // 有选值：显示编号 + 名称
            __builder.OpenElement(5, "span");
            __builder.AddAttribute(6, "class", "lg-picker-code");
            __builder.AddContent(7, EffectiveCode);
            __builder.CloseElement();

            // Without a name, only the code is shown, with no separator.
            if (!string.IsNullOrEmpty(DisplayName))
            {
                __builder.AddMarkupContent(8, "<span class=\"lg-picker-sep\">/</span>\r\n                ");
                __builder.OpenElement(9, "span");
                __builder.AddAttribute(10, "class", "lg-picker-name");
                // The title repeats the full name as a hover tooltip.
                __builder.AddAttribute(11, "title", DisplayName);
                __builder.AddContent(12, DisplayName);
                __builder.CloseElement();
            }
        }
        else
        {
            // 未选值：显示占位符
            __builder.OpenElement(13, "span");
            __builder.AddAttribute(14, "class", "lg-picker-placeholder");
            __builder.AddContent(15, Placeholder);
            __builder.CloseElement();
        }

        __builder.CloseElement(); // .lg-picker-text

        // ===== (2) 清除按钮：.lg-picker-clear =====
        if (HasValue && AllowClear && !Disabled)
        {
            // Sequence numbers are fixed constants rather than counters, so Blazor's diff can
            // match frames across renders even when this branch is skipped.
            __builder.OpenElement(16, "span");
            __builder.AddAttribute(17, "class", "lg-picker-clear");
            __builder.AddAttribute(18, "title", "清除");
            __builder.AddAttribute(19, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, OnClearClick));
            // Stops the click from bubbling to the root onclick; without it, clearing would also
            // reopen the drawer.
            Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder, 20, "onclick", true);
            __builder.AddMarkupContent(21, "×");
            __builder.CloseElement();
        }

        // ===== (3) 操作按钮：.lg-picker-action =====
        __builder.OpenElement(22, "span");
        __builder.AddAttribute(23, "class", "lg-picker-action");
        // This span has no handler of its own, so clicks on it bubble to the root and open the
        // drawer.
        __builder.AddContent(24, ButtonLabel);
        __builder.CloseElement();

        __builder.CloseElement(); // .lg-picker

        __builder.AddMarkupContent(25, "\r\n\r\n");

        // ===== 抽屉 =====
        __builder.OpenComponent<GoodsDrawerSelect>(26);
        // Single mode fits the one-code Value; each pick comes back through OnGoodsSelected into
        // OnGoodsSelectedInternal.
        __builder.AddAttribute(27, "Mode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<GoodsDrawerSelect.PickMode>(GoodsDrawerSelect.PickMode.Single));
        __builder.AddAttribute(28, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string?>(DrawerTitle));
        __builder.AddAttribute(29, "ChineseHerbOnly", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(ChineseHerbOnly));
        __builder.AddAttribute(30, "OnGoodsSelected", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Jalvanor.Erp.Models.Dtos.GoodsBaseinfoDto>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Jalvanor.Erp.Models.Dtos.GoodsBaseinfoDto>(this, OnGoodsSelectedInternal)));
        // Stores the rendered drawer instance for OpenDrawer to call.
        __builder.AddComponentReferenceCapture(31, (__value) => { UcDrawer = (GoodsDrawerSelect)__value; });
        __builder.CloseComponent();
    }
}
