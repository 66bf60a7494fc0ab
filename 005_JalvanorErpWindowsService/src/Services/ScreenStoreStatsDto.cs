/*
 * Carries the idle screen's store figures, init-only, with DateLabel empty and StatusHint 营业中
 * unless the creator sets them.
 */
namespace Jalvanor.Erp.Windows.Service.Services;

/// <summary>
/// 收银屏顾客广告牌"待机"态的门店数据面板。
///
/// 数据只读、单门店。
/// </summary>
public class ScreenStoreStatsDto
{
    public int TodayCustomerCount { get; init; }

    public int TodayItemKinds { get; init; }

    public string DateLabel { get; init; } = string.Empty;

    /// <summary>状态提示，默认"营业中"。</summary>
    public string StatusHint { get; init; } = "营业中";
}
