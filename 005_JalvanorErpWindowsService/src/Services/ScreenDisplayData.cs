/*
 * Carries one frame for the customer-facing screen: a state, cart totals, member figures, payment
 * and change, the medical-insurance split, and the item, promotion and store-stats parts. Every
 * property is init-only, so an update means building a new instance.
 */
namespace Jalvanor.Erp.Windows.Service.Services;

public class ScreenDisplayData
{
    public ScreenDisplayState State { get; init; }

    /// <summary>
    /// Defaults to 康禾药房 when the sender sets no store name.
    /// </summary>
    public string StoreName { get; init; } = "康禾药房";

    public int ItemCount { get; init; }

    public decimal TotalQuantity { get; init; }

    public decimal TotalAmount { get; init; }

    public decimal DiscountAmount { get; init; }

    public decimal PayableAmount { get; init; }

    public string? MemberName { get; init; }

    public decimal MemberBalance { get; init; }

    public decimal MemberPoints { get; init; }

    /// <summary>会员通过营销活动省下的金额。</summary>
    public decimal MemberSavings { get; init; }

    public string? PaymentMethod { get; init; }

    public string? PaymentQrCode { get; init; }

    public decimal PaidAmount { get; init; }

    public decimal ChangeAmount { get; init; }

    public decimal PointsEarned { get; init; }

    /// <summary>本单累计省下金额。</summary>
    public decimal TotalSavings { get; init; }

    /// <summary>医保基金段金额。</summary>
    public decimal YbFundPayAmount { get; init; }

    /// <summary>医保账户段金额（个人账户刷卡）。</summary>
    public decimal YbAccountPayAmount { get; init; }

    /// <summary>医保现金段金额（个人自付部分）。</summary>
    public decimal YbCashPayAmount { get; init; }

    /// <summary>
    /// 是否属于医保结算：基金段或账户段金额 > 0；与医保现金段无关。
    /// </summary>
    public bool HasYbPayment => YbFundPayAmount > 0 || YbAccountPayAmount > 0;

    /// <summary>
    /// Items and Promotions start as empty lists rather than null, so the screen can loop over them
    /// without checks; StoreStats has no such default and may be null.
    /// </summary>
    public List<ScreenItemDto> Items { get; init; } = [];

    public List<ScreenPromotionDto> Promotions { get; init; } = [];

    public ScreenStoreStatsDto? StoreStats { get; init; }
}

/// <summary>本单生效的促销活动行（顾客屏"本单享受"面板展示）。</summary>
public class ScreenPromotionDto
{
    /// <summary>活动标题，如"满100减20"。</summary>
    public string Title { get; init; } = null!;

    /// <summary>参与商品摘要，如"已享受：布洛芬缓释胶囊 0.3g ×4"。</summary>
    public string? Description { get; init; }

    /// <summary>类型角标文字：满减 / 折扣 / 买一送一。</summary>
    public string? TypeTag { get; init; }
}

/// <summary>
/// One row of the screen's item list; like the frame it is init-only.
/// </summary>
public class ScreenItemDto
{
    public int Index { get; init; }

    public string GoodName { get; init; } = null!;

    public string? Spec { get; init; }

    public decimal Quantity { get; init; }

    public string? Unit { get; init; }

    public decimal Price { get; init; }

    public decimal Amount { get; init; }

    public bool HasPromotion { get; init; }

    /// <summary>会员是否命中会员专属价。</summary>
    public bool HasMemberPrice { get; init; }

    /// <summary>该明细是否由医保结算覆盖。</summary>
    public bool IsYbCovered { get; init; }

    public bool IsLatest { get; init; }
}
