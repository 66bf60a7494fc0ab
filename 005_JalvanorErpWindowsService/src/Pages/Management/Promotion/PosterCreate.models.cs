/*
 * Private data shapes for the poster page. Two records carry the text slots and coupon cards built
 * from a promotion plan. A mutable class holds the properties of the selected canvas object,
 * filled from the JSON that the JS selection callback sends.
 */
#pragma warning disable CS1591

using System.Collections.Generic;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Promotion;

public partial class PosterCreate
{
    /// <summary>促销方案可承接的海报文案位（主题/主文案/副题/档位；优惠券另由专门的券样式元素承载）。</summary>
    private sealed record PromoSlotTexts(string Theme, string Main, string Sub,
                                         List<string> Tiers, List<CouponSpec> Coupons);

    /// <summary>优惠券预览项：<paramref name="Big"/> 大号金额/折扣（如「¥50」「8.5折」「赠礼」），<paramref name="Small"/> 小字条件（如「满300可用」）。</summary>
    private sealed record CouponSpec(string Big, string Small);

    /// <summary>画布选中对象的属性快照（需与 poster-editor.js 的返回结构对齐）。</summary>
    private sealed class CanvasObjectProps
    {
    /// <summary>
    /// These defaults apply whenever the selection JSON omits a property. A fresh instance also
    /// stands for "nothing selected" after the selection is cleared or fails to parse.
    /// </summary>
    public string Type { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
    public double FontSize { get; set; } = 24;
    public string FontWeight { get; set; } = "normal";
    public string FontStyle { get; set; } = "normal";
    public bool Underline { get; set; }
    public string Fill { get; set; } = "#333333";
    public string TextAlign { get; set; } = "left";
    public string GroupTag { get; set; } = string.Empty;
    }
}
