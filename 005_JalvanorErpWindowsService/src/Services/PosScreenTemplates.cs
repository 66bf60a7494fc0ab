/*
 * Defines the eight background themes the customer display can use and builds each theme's preview
 * thumbnail as an SVG fragment. All is built once during static initialisation by calling Thumb
 * for each entry with that theme's colours. Get is the lookup by position, falling back to the
 * first theme when the index is out of range. Thumb only fills colours into a fixed 60×40 layout,
 * so the shapes are the same across themes.
 */
namespace Jalvanor.Erp.Windows.Service.Services;

/// <summary>
/// POS 顾客广告牌背景模板（8 套）。
///
/// 每个模板 = 标识 + 名称 + 描述 + 缩略图 SVG + 主色值。
/// 缩略图全部用 SVG 渐变 + 形状元素生成，无照片资源。
/// </summary>
public static class PosScreenTemplates
{
    /// <summary>单个模板定义。</summary>
    public class Template
    {
        /// <summary>
        /// Get reads All by array position, not by this property, so each Index must stay equal to
        /// the entry's place in All.
        /// </summary>
        public int Index { get; init; }
        /// <summary>
        /// Short word identifier per theme, such as fresh or night; the eight keys are all
        /// different.
        /// </summary>
        public string Key { get; init; } = null!;
        public string Name { get; init; } = null!;
        public string Description { get; init; } = null!;
        /// <summary>迷你 SVG 内容（viewBox 60×40）。</summary>
        public string ThumbnailSvg { get; init; } = null!;
        /// <summary>主色值（picker 弹层色块用）。</summary>
        public string PreviewColor { get; init; } = null!;
    }

    /// <summary>
    /// Light themes use a card opacity of 0.95 and dark ones 0.10, so the white card becomes a
    /// faint overlay on the dark gradient; for the two dark themes PreviewColor is a dark
    /// background shade rather than the accent.
    /// </summary>
    public static readonly IReadOnlyList<Template> All = new[]
    {
        new Template
        {
            // Entry 0 is what Get returns for any bad index, so the default theme must stay first.
            Index = 0,
            Key = "fresh",
            Name = "清新青绿",
            Description = "淡青绿渐变背景 + 青绿品牌色（默认，清爽药房风）",
            PreviewColor = "#1d9e6f",
            ThumbnailSvg = Thumb(
                bg1: "#f2faf6", bg2: "#d3ebde",
                accent: "#1d9e6f", card: "#ffffff", cardOpacity: "0.95",
                bar: "#1d9e6f"),
        },
        new Template
        {
            Index = 1,
            Key = "forest",
            Name = "森林绿",
            Description = "草木绿渐变背景 + 深绿品牌色（沉稳自然）",
            PreviewColor = "#2e8b57",
            ThumbnailSvg = Thumb(
                bg1: "#f3f9ee", bg2: "#d8ecca",
                accent: "#2e8b57", card: "#ffffff", cardOpacity: "0.95",
                bar: "#2e8b57"),
        },
        new Template
        {
            Index = 2,
            Key = "sky",
            Name = "天空蓝",
            Description = "浅蓝渐变背景 + 湛蓝品牌色（干净专业）",
            PreviewColor = "#2563c9",
            ThumbnailSvg = Thumb(
                bg1: "#f0f6fd", bg2: "#d2e3f7",
                accent: "#2563c9", card: "#ffffff", cardOpacity: "0.95",
                bar: "#2563c9"),
        },
        new Template
        {
            Index = 3,
            Key = "sunset",
            Name = "暖阳橙",
            Description = "奶油橙渐变背景 + 暖橙品牌色（温暖亲和）",
            PreviewColor = "#ef8200",
            ThumbnailSvg = Thumb(
                bg1: "#fdf8ef", bg2: "#fae3c4",
                accent: "#ef8200", card: "#ffffff", cardOpacity: "0.95",
                bar: "#ef8200"),
        },
        new Template
        {
            Index = 4,
            Key = "mint",
            Name = "药房薄荷",
            Description = "薄荷绿渐变背景 + 品牌绿（康禾品牌色系）",
            PreviewColor = "#0fae6d",
            ThumbnailSvg = Thumb(
                bg1: "#e9f7f1", bg2: "#c5e8d6",
                accent: "#0fae6d", card: "#ffffff", cardOpacity: "0.95",
                bar: "#0fae6d"),
        },
        new Template
        {
            Index = 5,
            Key = "violet",
            Name = "靛蓝紫",
            Description = "淡紫渐变背景 + 靛蓝品牌色（科技感）",
            PreviewColor = "#5b5fe8",
            ThumbnailSvg = Thumb(
                bg1: "#f2f3fd", bg2: "#d9dbf7",
                accent: "#5b5fe8", card: "#ffffff", cardOpacity: "0.95",
                bar: "#5b5fe8"),
        },
        new Template
        {
            Index = 6,
            Key = "night",
            Name = "暗夜鎏金",
            Description = "暗夜蓝渐变背景 + 鎏金品牌色（深色高级感）",
            PreviewColor = "#10142d",
            ThumbnailSvg = Thumb(
                bg1: "#10142d", bg2: "#1f2750",
                accent: "#e9c050", card: "#ffffff", cardOpacity: "0.10",
                bar: "#e9c050"),
        },
        new Template
        {
            Index = 7,
            Key = "graphite",
            Name = "石墨深色",
            Description = "石墨灰渐变背景 + 近白高亮（深色极简）",
            PreviewColor = "#1d2029",
            ThumbnailSvg = Thumb(
                bg1: "#16181f", bg2: "#262a36",
                accent: "#e9edf5", card: "#ffffff", cardOpacity: "0.10",
                bar: "#e9edf5"),
        },
    };

    /// <summary>迷你 SVG 工厂：渐变底色 + 模拟界面结构。
    ///   左卡 = 品牌区，右卡 = 商品列表（模拟），底部条 = 应付栏。</summary>
    static string Thumb(string bg1, string bg2, string accent, string card, string cardOpacity, string bar)
    {
        // The result has no outer svg element, so whoever embeds it must wrap it in one with a
        // 60×40 viewBox for these coordinates to line up. The gradient id is g plus the accent
        // without its hash, e.g. #1d9e6f gives g1d9e6f; all eight accents differ, so ids stay
        // distinct when several thumbnails share one page, and a new theme needs a new accent for
        // the same reason. Values are pasted in unescaped, so they must be plain colour or number
        // strings.
        return "<defs>" +
               "<linearGradient id='g" + accent.TrimStart('#') + "' x1='0' y1='0' x2='1' y2='1'>" +
               "<stop offset='0' stop-color='" + bg1 + "'/><stop offset='1' stop-color='" + bg2 + "'/></linearGradient></defs>" +
               "<rect width='60' height='40' fill='url(#g" + accent.TrimStart('#') + ")'/>" +
               // 右上角品牌圆点
               "<circle cx='52' cy='3' r='12' fill='" + accent + "' opacity='0.12'/>" +
               // 左卡（17×32）
               "<rect x='3' y='4' width='17' height='32' rx='2.5' fill='" + card + "' opacity='" + cardOpacity + "'/>" +
               // 模拟品牌名条
               "<rect x='5.5' y='8' width='12' height='4' rx='1' fill='" + accent + "'/>" +
               // 模拟头像方块
               "<rect x='5.5' y='15' width='12' height='5' rx='1.5' fill='" + accent + "' opacity='0.18'/>" +
               // 模拟两个小方块
               "<rect x='5.5' y='22' width='5.3' height='5.3' rx='1' fill='" + accent + "' opacity='0.30'/>" +
               "<rect x='12.2' y='22' width='5.3' height='5.3' rx='1' fill='" + accent + "' opacity='0.30'/>" +
               // 底部小条标题
               "<rect x='5.5' y='29.5' width='12' height='3.5' rx='1.2' fill='" + accent + "' opacity='0.14'/>" +
               // 右卡（模拟商品列表，34×32）
               "<rect x='23' y='4' width='34' height='32' rx='2.5' fill='" + card + "' opacity='" + cardOpacity + "'/>" +
               "<rect x='26' y='8' width='10' height='2' rx='1' fill='" + accent + "'/>" +
               "<rect x='26' y='13' width='28' height='1.6' fill='" + accent + "' opacity='0.35'/>" +
               "<rect x='26' y='17.5' width='28' height='1.6' fill='" + accent + "' opacity='0.35'/>" +
               "<rect x='26' y='22' width='28' height='1.6' fill='" + accent + "' opacity='0.35'/>" +
               // 底部 alert banner（小条暗示应付高亮区）
               "<rect x='23' y='30' width='34' height='6' rx='2' fill='" + bar + "'/>";
    }

    /// <summary>按索引取模板（越界回退到 0 号青绿）。</summary>
    public static Template Get(int index)
    {
        // Covers both ends: Get(-1) and Get(8) both return the fresh theme at position 0.
        if (index < 0 || index >= All.Count) return All[0];
        return All[index];
    }
}
