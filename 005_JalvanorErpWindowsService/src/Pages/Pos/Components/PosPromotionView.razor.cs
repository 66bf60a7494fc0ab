/*
 * A modal overlay listing the promotions the parent passes in. It renders nothing while Visible is
 * false. Its body shows a loading state, an empty state, or one card per promotion with a type
 * tag, the name, a member-only badge, a date range, an optional time-of-day range and weekdays.
 * The close button only raises OnClose; hiding the overlay depends on the parent setting Visible
 * to false. ShouldRender limits re-renders to changes in Visible, Loading or the promotion count,
 * so a list whose contents change while its length stays the same is not redrawn.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// POS 促销活动查看遮罩弹窗
/// </summary>
public class PosPromotionView: ComponentBase
{
    /// <summary>
    /// Attribute name added to every element built here and repeated inside each raw markup string.
    /// </summary>
    private const string CssScope = "b-ns8zea0t9z";

    [Parameter] public bool Visible { get; set; }
    [Parameter] public bool Loading { get; set; }
    [Parameter] public List<PromotionMainDto>? Promotions { get; set; }
    /// <summary>
    /// The component never changes Visible itself; the parent decides what closing does.
    /// </summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>
    /// Snapshot of the last rendered state, read and updated by ShouldRender.
    /// </summary>
    private bool _prevVisible;
    private bool _prevLoading;
    /// <summary>
    /// -1 matches the value ShouldRender uses for a null list, so null and an empty list compare as
    /// different states.
    /// </summary>
    private int _prevCount = -1;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A hidden dialog contributes no elements at all.
        if (!Visible) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pos-promo-overlay");
        builder.AddAttribute(2, "role", "presentation");
        builder.AddAttribute(3, CssScope);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "pos-promo-panel pos-animate-in");
        builder.AddEventStopPropagationAttribute(6, "onclick", true);
        builder.AddAttribute(7, "role", "dialog");
        builder.AddAttribute(8, "aria-modal", "true");
        builder.AddAttribute(9, "aria-label", "今日促销活动");
        builder.AddAttribute(10, CssScope);

        // 标题栏
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "pos-promo-header");
        builder.AddAttribute(13, CssScope);
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "pos-promo-header-left");
        builder.AddAttribute(16, CssScope);
        builder.AddMarkupContent(17, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-orange)\" stroke-width=\"2\" b-ns8zea0t9z><line x1=\"19\" y1=\"5\" x2=\"5\" y2=\"19\" b-ns8zea0t9z></line>\n                        <circle cx=\"6.5\" cy=\"6.5\" r=\"2.5\" b-ns8zea0t9z></circle>\n                        <circle cx=\"17.5\" cy=\"17.5\" r=\"2.5\" b-ns8zea0t9z></circle></svg>\n                    ");
        builder.AddMarkupContent(18, "<h3 b-ns8zea0t9z>今日促销活动</h3>");
        // The count badge appears whenever a list is supplied, including an empty one ("0").
        if (Promotions != null)
        {
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "pos-promo-count");
            builder.AddAttribute(21, CssScope);
            builder.AddContent(22, Promotions.Count);
            builder.AddMarkupContent(23, " 个活动");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(24, "\n                ");
        builder.OpenElement(25, "button");
        builder.AddAttribute(26, "class", "pos-promo-close");
        builder.AddAttribute<MouseEventArgs>(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
        builder.AddAttribute(28, "aria-label", "关闭");
        builder.AddAttribute(29, CssScope);
        builder.AddMarkupContent(30, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" b-ns8zea0t9z><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\" b-ns8zea0t9z></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\" b-ns8zea0t9z></line></svg>");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(31, "\n\n            ");

        // 活动列表
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "pos-promo-body");
        builder.AddAttribute(34, CssScope);
        // Loading takes precedence over any list already supplied.
        if (Loading)
        {
            builder.AddMarkupContent(35, "<div class=\"pos-promo-loading\" b-ns8zea0t9z><div class=\"pos-promo-spinner\" b-ns8zea0t9z></div>\n                        <span b-ns8zea0t9z>加载促销活动...</span></div>");
        }
        else if (Promotions == null || Promotions.Count == 0)
        {
            builder.AddMarkupContent(36, "<div class=\"pos-promo-empty\" b-ns8zea0t9z><svg width=\"48\" height=\"48\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-text-muted)\" stroke-width=\"1.2\" b-ns8zea0t9z><circle cx=\"12\" cy=\"12\" r=\"10\" b-ns8zea0t9z></circle>\n                            <line x1=\"8\" y1=\"15\" x2=\"16\" y2=\"15\" b-ns8zea0t9z></line>\n                            <line x1=\"9\" y1=\"9\" x2=\"9.01\" y2=\"9\" b-ns8zea0t9z></line>\n                            <line x1=\"15\" y1=\"9\" x2=\"15.01\" y2=\"9\" b-ns8zea0t9z></line></svg>\n                        <span b-ns8zea0t9z>今日暂无促销活动</span></div>");
        }
        else
        {
            foreach (var promotion in Promotions)
            {
                BuildPromotionCard(builder, promotion);
            }
        }
        builder.CloseElement();
        // Sequence numbers 37–81 are used by BuildPromotionCard, so these resume at 82 to keep
        // every number unique in source order.
        builder.AddMarkupContent(82, "\n\n            ");
        builder.AddMarkupContent(83, "<div class=\"pos-promo-footer\" b-ns8zea0t9z><span b-ns8zea0t9z>促销方案管理请到管理端操作</span></div>");

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// 渲染单个促销活动卡片
    /// </summary>
    private void BuildPromotionCard(RenderTreeBuilder builder, PromotionMainDto promotion)
    {
        // Called once per promotion from inside the body element, using the sequence range 37–81
        // reserved between the empty-state markup and the footer.
        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "pos-promo-card");
        builder.AddAttribute(39, CssScope);

        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "pos-promo-card-header");
        builder.AddAttribute(42, CssScope);
        builder.OpenElement(43, "span");
        builder.AddAttribute(44, "class", "pos-promo-type-tag " + GetTypeClass(promotion.PromotionType));
        builder.AddAttribute(45, CssScope);
        builder.AddContent(46, GetTypeLabel(promotion.PromotionType));
        builder.CloseElement();
        builder.AddMarkupContent(47, "\n                                ");
        builder.OpenElement(48, "span");
        builder.AddAttribute(49, "class", "pos-promo-name");
        builder.AddAttribute(50, CssScope);
        builder.AddContent(51, promotion.PromotionName);
        builder.CloseElement();
        if (promotion.IsMemberOnly)
        {
            builder.AddMarkupContent(52, "<span class=\"pos-promo-member-badge\" b-ns8zea0t9z>会员专享</span>");
        }
        builder.CloseElement();
        builder.AddMarkupContent(53, "\n                            ");

        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "class", "pos-promo-card-body");
        builder.AddAttribute(56, CssScope);

        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "pos-promo-detail-row");
        builder.AddAttribute(59, CssScope);
        builder.AddMarkupContent(60, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-text-muted)\" stroke-width=\"2\" b-ns8zea0t9z><rect x=\"3\" y=\"4\" width=\"18\" height=\"18\" rx=\"2\" ry=\"2\" b-ns8zea0t9z></rect><line x1=\"16\" y1=\"2\" x2=\"16\" y2=\"6\" b-ns8zea0t9z></line><line x1=\"8\" y1=\"2\" x2=\"8\" y2=\"6\" b-ns8zea0t9z></line><line x1=\"3\" y1=\"10\" x2=\"21\" y2=\"10\" b-ns8zea0t9z></line></svg>\n                                    ");
        builder.OpenElement(61, "span");
        builder.AddAttribute(62, CssScope);
        builder.AddContent(63, FormatDateRange(promotion));
        builder.CloseElement();
        builder.CloseElement();

        // The time-of-day row needs both a time-limited promotion and a non-empty StartTime;
        // EndTime is printed as given, even if empty.
        if (!promotion.IsAllTime && !string.IsNullOrEmpty(promotion.StartTime))
        {
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "pos-promo-detail-row");
            builder.AddAttribute(66, CssScope);
            builder.AddMarkupContent(67, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-text-muted)\" stroke-width=\"2\" b-ns8zea0t9z><circle cx=\"12\" cy=\"12\" r=\"10\" b-ns8zea0t9z></circle><polyline points=\"12 6 12 12 16 14\" b-ns8zea0t9z></polyline></svg>\n                                        ");
            builder.OpenElement(68, "span");
            builder.AddAttribute(69, CssScope);
            builder.AddMarkupContent(70, "时段: ");
            builder.AddContent(71, promotion.StartTime);
            builder.AddContent(72, " ~ ");
            builder.AddContent(73, promotion.EndTime);
            builder.CloseElement();
            builder.CloseElement();
        }

        // The weekday row is skipped for a null or empty day list.
        if (!string.IsNullOrEmpty(promotion.WeekPromotionDays))
        {
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "pos-promo-detail-row");
            builder.AddAttribute(76, CssScope);
            builder.AddMarkupContent(77, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-text-muted)\" stroke-width=\"2\" b-ns8zea0t9z><path d=\"M17 3a2.85 2.83 0 1 1 4 4L7.5 20.5 2 22l1.5-5.5Z\" b-ns8zea0t9z></path></svg>\n                                        ");
            builder.OpenElement(78, "span");
            builder.AddAttribute(79, CssScope);
            builder.AddMarkupContent(80, "每周: ");
            builder.AddContent(81, FormatWeekDays(promotion.WeekPromotionDays));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// 阻止不必要的重渲染：仅在 Visible / Loading / 条数 变化时才触发
    /// </summary>
    protected override bool ShouldRender()
    {
        // A null list counts as -1 so that it differs from an empty list (0). For example, going
        // from null to an empty list changes -1 to 0 and triggers a render. Blazor always performs
        // the first render regardless of this method.
        var count = Promotions?.Count ?? -1;
        if (Visible != _prevVisible || Loading != _prevLoading || count != _prevCount)
        {
            _prevVisible = Visible;
            _prevLoading = Loading;
            _prevCount = count;
            return true;
        }
        return false;
    }

    private async Task OnCloseClick()
    {
        // Only forwards the click; no local state changes.
        await OnClose.InvokeAsync();
    }

    /// <summary>
    /// 获取促销类型显示标签
    /// </summary>
    private static string GetTypeLabel(PromotionType type)
    {
        // Any enum value not listed here gets the generic label "促销".
        return type switch
        {
            PromotionType.Specials => "特价",
            PromotionType.Gifts => "满赠",
            PromotionType.Discount => "满减",
            PromotionType.Combination => "组合",
            PromotionType.OrderDiscount => "整单折扣",
            PromotionType.OrderGifts => "整单满赠",
            _ => "促销"
        };
    }

    /// <summary>
    /// 获取标签 CSS 标识
    /// </summary>
    private static string GetTypeClass(PromotionType type)
    {
        // Gift and order-gift types share one class, as do the two discount types. Unlisted types
        // add no extra class, leaving only the base tag class.
        return type switch
        {
            PromotionType.Specials => "tag-special",
            PromotionType.Gifts or PromotionType.OrderGifts => "tag-gift",
            PromotionType.Discount or PromotionType.OrderDiscount => "tag-discount",
            PromotionType.Combination => "tag-combo",
            _ => ""
        };
    }

    /// <summary>
    /// 格式化日期范围
    /// </summary>
    private static string FormatDateRange(PromotionMainDto p)
    {
        // Open-ended promotions ignore their dates; otherwise both ends are printed in yyyy-MM-dd
        // form.
        if (p.IsAllDate) return "长期有效";
        return $"{p.StartDate:yyyy-MM-dd} ~ {p.EndDate:yyyy-MM-dd}";
    }

    /// <summary>
    /// 格式化星期
    /// </summary>
    private static string FormatWeekDays(string days)
    {
        // Splits on commas and drops empty pieces. int.TryParse accepts surrounding spaces.
        // Numbers 1–7 become "周" plus the matching character (index 0 is unused, so 7 gives "日"),
        // and any other token is kept as written. For example, "1, 7,9" becomes "周一、周日、9".
        if (string.IsNullOrEmpty(days)) return "";
        var names = new[] { "", "一", "二", "三", "四", "五", "六", "日" };
        var parts = days.Split(',', StringSplitOptions.RemoveEmptyEntries);
        return string.Join("、", parts.Select(d =>
        {
            if (int.TryParse(d, out var i) && i >= 1 && i <= 7)
                return "周" + names[i];
            return d;
        }));
    }
}
