/*
 * Maps stored color names to BootstrapBlazor Color values for UI components.
 */
using BootstrapBlazor.Components;

namespace Jalvanor.Erp.Windows.Service.Shared;

/// <summary>
/// 将数据库中存储的英文颜色名映射为 BootstrapBlazor Color 枚举值。
/// 单位/仓库等数据中的颜色字段存储英文名（如 "blue", "green"），
/// 而 UI 组件需要 Color 枚举类型。
/// </summary>
public static class ColorMapper
{
    public static Color MapColor(string? colorName)
    {
        // A null or empty name gives Color.None.
        if (string.IsNullOrEmpty(colorName)) return Color.None;

        // The name is lowercased first, so "Green" and "green" both give Success; any unlisted
        // name falls to Color.None, the same as gray or default.
        return colorName.ToLower() switch
        {
            "blue"     => Color.Primary,
            "lime" or "green" or "success" => Color.Success,
            "pink" or "red" or "danger"    => Color.Danger,
            "gold" or "warning" or "orange" => Color.Warning,
            "purple"   => Color.Secondary,
            "cyan" or "geekblue" => Color.Info,
            "gray" or "grey" or "white" or "default" => Color.None,
            _ => Color.None,
        };
    }
}
