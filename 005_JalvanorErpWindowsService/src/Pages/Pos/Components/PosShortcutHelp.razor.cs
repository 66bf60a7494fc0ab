/*
 * Renders a keyboard-shortcut help dialog as a modal overlay when the Visible parameter is true,
 * and renders nothing otherwise. The title, shortcut grid and tip are fixed HTML strings built
 * once when the type initializes, using the Key, Item and Group helpers. They are then inserted as
 * raw markup inside two elements created through the render tree.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

public class PosShortcutHelp : ComponentBase
{
    /// <summary>
    /// A valueless marker attribute written on every element, whether the builder creates it or it
    /// sits inside a markup string, so the same styles match both kinds.
    /// </summary>
    private const string Scope = "b-wct5sbdlho";

    private static readonly string TitleMarkup =
        $"<div class=\"shortcut-title\" {Scope}>" +
        $"<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-blue)\" stroke-width=\"2\" {Scope}>" +
        $"<rect x=\"2\" y=\"4\" width=\"20\" height=\"16\" rx=\"2\" {Scope}></rect>" +
        $"<path d=\"M6 8h.01M10 8h.01M14 8h.01M18 8h.01M8 12h.01M12 12h.01M16 12h.01M6 16h8\" {Scope}></path></svg>" +
        $"<span {Scope}>快捷键一览</span>" +
        $"<span class=\"shortcut-dismiss\" {Scope}>按 F1 或 Esc 关闭</span></div>";

    /// <summary>
    /// Built from nested helper calls: for example, Item(Key("F9"), "挂单") yields a shortcut-item
    /// div holding a kbd and a span. Each group joins its items in argument order.
    /// </summary>
    private static readonly string GridMarkup =
        $"<div class=\"shortcut-grid\" {Scope}>" +
        Group("收银操作",
            Item(Key("F7"), "整单折扣"),
            Item(Key("Enter"), "搜索/选择商品"),
            Item(Key("Esc"), "清空购物车")) +
        Group("会员 & 挂单",
            Item(Key("F2"), "查找会员"),
            Item(Key("F9"), "挂单"),
            Item(Key("F10"), "取单")) +
        Group("功能",
            Item(Key("F3"), "处方登记"),
            Item(Key("F4"), "弹开钱箱"),
            Item(Key("F6"), "最近交易")) +
        Group("系统",
            Item(Key("/"), "命令面板"),
            Item(Key("F1"), "快捷键帮助"),
            Item(Key("F11"), "交接班"),
            Item(Key("F12"), "锁屏")) +
        Group("商品列表",
            Item(Key("↑") + Key("↓"), "搜索结果 / 商品导航"),
            Item(Key("Del"), "删除选中商品"),
            Item(Key("Insert"), "回焦搜索框"),
            $"<div class=\"shortcut-item hint\" {Scope}><span {Scope}>点击数量 → 直接编辑</span></div>") +
        Group("结算页",
            Item(Key("End"), "确认支付"),
            Item(Key("1") + "~" + Key("6"), "切换支付方式"),
            Item(Key("Esc"), "返回收银")) +
        "</div>";

    private static readonly string TipMarkup =
        $"<div class=\"shortcut-tip\" {Scope}>提示: 扫码枪输入后自动搜索匹配商品，唯一匹配时自动添加</div>";

    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Returning before any builder call leaves an empty render tree, so hiding the dialog
        // removes the overlay entirely.
        if (!Visible)
            return;

        // Sequence numbers are fixed literals so the renderer can match the same elements across
        // rerenders.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "shortcut-overlay");
        builder.AddAttribute(2, "role", "presentation");
        builder.AddAttribute(3, Scope);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "shortcut-content");
        // Clicks inside the dialog stop propagating instead of bubbling up to the overlay and
        // beyond.
        builder.AddEventStopPropagationAttribute(6, "onclick", true);
        builder.AddAttribute(7, "role", "dialog");
        builder.AddAttribute(8, "aria-modal", "true");
        builder.AddAttribute(9, "aria-label", "快捷键帮助");
        builder.AddAttribute(10, Scope);

        // These strings are inserted as raw HTML without encoding, and they contain only fixed
        // literal text.
        builder.AddMarkupContent(11, TitleMarkup);
        builder.AddMarkupContent(12, GridMarkup);
        builder.AddMarkupContent(13, TipMarkup);

        builder.CloseElement();
        builder.CloseElement();
    }

    private static string Key(string key) => $"<kbd {Scope}>{key}</kbd>";

    private static string Item(string keys, string text) =>
        $"<div class=\"shortcut-item\" {Scope}>{keys}<span {Scope}>{text}</span></div>";

    /// <summary>
    /// Because of params, a group takes any number of items; with none, only the title div is
    /// emitted inside the group.
    /// </summary>
    private static string Group(string title, params string[] items) =>
        $"<div class=\"shortcut-group\" {Scope}><div class=\"shortcut-group-title\" {Scope}>{title}</div>" +
        string.Concat(items) + "</div>";

    private async Task OnCloseClick()
    {
        if (OnClose.HasDelegate)
            await OnClose.InvokeAsync();
    }
}
