/*
 * Shows a member level as a span carrying a level-specific CSS class and a tooltip, with the level
 * name as its text. Levels 1 to 3 also get a small outline icon placed before the name.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalvanor.Erp.Windows.Service.Shared;

/// <summary>
/// 会员等级标签组件
/// 在列表/详情中显示会员等级标识
/// </summary>
public class MemberLevelTag : ComponentBase
{
    [Parameter]
    public int Level { get; set; }

    /// <summary>
    /// Values outside 0–3, negative ones included, fall back to the level 0 name, and the CSS class
    /// below does the same.
    /// </summary>
    private string LevelName => Level switch
    {
        0 => "普通会员",
        1 => "银卡会员",
        2 => "金卡会员",
        3 => "铂金会员",
        _ => "普通会员"
    };

    private string LevelCssClass => Level switch
    {
        0 => "level-normal",
        1 => "level-silver",
        2 => "level-gold",
        3 => "level-platinum",
        _ => "level-normal"
    };

    /// <summary>
    /// Level 0 and unknown levels get an empty icon, so rendering skips the icon entirely.
    /// </summary>
    private string LevelIcon => Level switch
    {
        1 => "safety-certificate",
        2 => "crown",
        3 => "trophy",
        _ => ""
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "member-level-tag " + LevelCssClass);
        builder.AddAttribute(2, "title", LevelName);
        if (!string.IsNullOrEmpty(LevelIcon))
        {
            // Sequence numbers 3–6 stay fixed whether or not this branch runs, so the renderer can
            // match frames across re-renders when Level changes.
            builder.OpenComponent<AntDesign.Icon>(3);
            builder.AddAttribute(4, "Type", LevelIcon);
            builder.AddAttribute(5, "Theme", "outline");
            builder.AddAttribute(6, "Style", "margin-right:4px;font-size:12px;");
            builder.CloseComponent();
        }
        builder.AddContent(7, LevelName);
        builder.CloseElement();
    }
}
