using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Shared.Inventory;

/// <summary>
/// GSP 药品分类徽标 —— 把 goods.Tag 里的关键词（麻精毒 / 冷链 / 中药饮片）
/// 渲染成彩色 pill，药师一眼能看出特殊管理类药品。
///
/// 用法：
///   <GspCategoryPill Tag="@goods.Tag" />
///
/// Tag 为空时什么都不渲染；不含已知关键词时按默认样式渲染。
/// </summary>
public partial class GspCategoryPill
{
    /// <summary>goods.Tag 字段原文</summary>
    [Parameter] public string? Tag { get; set; }

    /// <summary>
    /// Whole-tag exact match, not a substring search: a Tag holding extra text beside a keyword
    /// falls to gsp-default. An empty or whitespace Tag never reaches here because the markup
    /// renders nothing.
    /// </summary>
    private string CssKey => Tag switch
    {
        "麻精毒" => "gsp-restricted",
        "冷链" => "gsp-coldchain",
        "中药饮片" => "gsp-tcm",
        _ => "gsp-default"
    };

    /// <summary>悬浮提示，让药师知道为什么这个药被特别标出</summary>
    private string Tooltip => Tag switch
    {
        "麻精毒" => "特殊管理药品：麻醉/精神/毒性，需双人复核双签",
        "冷链" => "冷链药品：温度敏感，分区独立盘点",
        "中药饮片" => "中药饮片：允许 ±0.5% 合理损耗容差",
        _ => Tag ?? ""
    };
}
