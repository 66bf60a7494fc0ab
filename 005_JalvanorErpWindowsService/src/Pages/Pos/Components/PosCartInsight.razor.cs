/*
 * Renders a two-row toolbar above the POS cart. The first row is a fixed set of category filter
 * buttons. The second row holds notice tags taken from a CartInsight. A category click is
 * forwarded to the parent through OnCategorySelected, and the parent is expected to pass back a
 * new ActiveCategory. BuildRenderTree and ShouldRender share the _prevInsight and
 * _prevActiveCategory snapshot, so a re-render is skipped unless the Insight reference or the
 * selected category changed since the last drawn frame.
 */
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Jalvanor.Erp.Models.Common.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Jalvanor.Erp.Windows.Service.Services;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components
{
    /// <summary>
    /// POS 购物车预览洞察条（合并分类筛选 + 小票单据提示）
    /// 
    /// 显示购物车分类筛选标签和单据提示：
    ///   - 分类标签（始终显示）：全部/西药/中成药/饮片/中草药/器械/保健/食品/化妆品/消毒/医疗服务/其他
    ///   - 单据提示标签: 处方药(Rx N)、近效期(N)、拆零(N)、追溯码、会员优惠
    /// 如果没有任何单据提示则仅显示分类筛选行。
    /// </summary>
    public class PosCartInsight : ComponentBase
    {
        /// <summary>
        /// 样式隔离作用域属性
        /// </summary>
        private const string CssScope = "b-n68a0awk1m";

        /// <summary>
        /// 分类定义
        /// </summary>
        private record CategoryItem(GoodsType Type, string ShortLabel)
        {
            /// <summary>
            /// Returns ShortLabel unchanged, so each button's title tooltip repeats its visible
            /// text.
            /// </summary>
            public string Label => ShortLabel;
        }

        /// <summary>
        /// Button order follows this array after the leading "全部" button; adding an entry adds a
        /// button with no other change needed.
        /// </summary>
        private static readonly CategoryItem[] Categories =
        [
            new CategoryItem(GoodsType.西药药品, "西药"),
            new CategoryItem(GoodsType.中成药, "中成药"),
            new CategoryItem(GoodsType.中药饮片, "饮片"),
            new CategoryItem(GoodsType.中草药, "中草药"),
            new CategoryItem(GoodsType.医疗器械, "器械"),
            new CategoryItem(GoodsType.保健品, "保健"),
            new CategoryItem(GoodsType.食品, "食品"),
            new CategoryItem(GoodsType.化妆品, "化妆品"),
            new CategoryItem(GoodsType.消毒用品, "消毒"),
            new CategoryItem(GoodsType.医疗服务, "医疗服务"),
            new CategoryItem(GoodsType.其他, "其他"),
        ];

        /// <summary>
        /// 当前购物车洞察数据
        /// </summary>
        [Parameter] public CartInsight? Insight { get; set; }

        /// <summary>
        /// 当前选中的商品类型分类（null=全部）。
        /// </summary>
        [Parameter] public GoodsType? ActiveCategory { get; set; }

        /// <summary>
        /// 分类切换回调。
        /// </summary>
        [Parameter] public EventCallback<GoodsType?> OnCategorySelected { get; set; }

        /// <summary>
        /// Only forwards the choice, where null means all categories; the highlight moves only when
        /// the parent passes the new value back as ActiveCategory.
        /// </summary>
        private async Task OnCategoryClick(GoodsType? type)
        {
            await OnCategorySelected.InvokeAsync(type);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Records what is about to be drawn, so the first ShouldRender after the initial
            // render compares against this frame rather than against nulls.
            _prevInsight = Insight;
            _prevActiveCategory = ActiveCategory;
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "cart-insight");
            builder.AddAttribute(2, "role", "toolbar");
            builder.AddAttribute(3, "aria-label", "分类筛选与购物车提示");
            builder.AddAttribute(4, CssScope);

            // 分类筛选行
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "cart-insight-categories");
            builder.AddAttribute(7, CssScope);

            // A null ActiveCategory means no filter, so only this button is marked active and
            // aria-pressed.
            bool allActive = !ActiveCategory.HasValue;
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "type", "button");
            builder.AddAttribute(10, "class", "cart-insight-tag tag-category " + (allActive ? "active" : ""));
            // Because the receiver is this component, it re-renders after the click, and
            // ShouldRender then decides whether anything is actually redrawn.
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCategoryClick(null)));
            builder.AddAttribute(12, "aria-pressed", allActive);
            builder.AddAttribute(13, CssScope);
            builder.AddMarkupContent(14, "\r\n            全部\r\n        ");
            builder.CloseElement();

            // Sequence numbers 15 to 22 repeat on every pass, so the renderer matches buttons by
            // position; reordering Categories at runtime would make it patch buttons in place.
            foreach (var cat in Categories)
            {
                // Nullable comparison: when ActiveCategory is null this is false for every entry,
                // so only the "全部" button shows as active.
                bool isActive = ActiveCategory == cat.Type;
                builder.OpenElement(15, "button");
                builder.AddAttribute(16, "type", "button");
                builder.AddAttribute(17, "class", "cart-insight-tag tag-category " + (isActive ? "active" : ""));
                // The foreach variable is scoped per iteration, so each button's lambda captures
                // its own category rather than the last one.
                builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCategoryClick(cat.Type)));
                builder.AddAttribute(19, "aria-pressed", isActive);
                builder.AddAttribute(20, "title", cat.Label);
                builder.AddAttribute(21, CssScope);
                builder.AddContent(22, cat.ShortLabel);
                builder.CloseElement();
            }

            builder.CloseElement();
            // Whitespace between the two rows, kept from the markup layout.
            builder.AddMarkupContent(23, "\r\n\r\n    ");

            // 单据提示行
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "cart-insight-tags");
            builder.AddAttribute(26, CssScope);

            // The tags container is always emitted, even when empty. Individual tags appear only
            // when HasNotices is true and their own count is positive.
            if (Insight != null && Insight.HasNotices)
            {
                if (Insight.RxDrugCount > 0)
                {
                    builder.OpenElement(27, "span");
                    builder.AddAttribute(28, "class", "cart-insight-tag tag-rx");
                    builder.AddAttribute(29, "title", "处方药需凭处方销售");
                    builder.AddAttribute(30, CssScope);
                    builder.AddMarkupContent(31, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-n68a0awk1m><path d=\"M9 3H5a2 2 0 00-2 2v4m6-6h10a2 2 0 012 2v4M9 3v6m0 0H3m6 0h12M3 9v10a2 2 0 002 2h14a2 2 0 002-2V9\" b-n68a0awk1m></path></svg>\r\n                    Rx ");
                    builder.AddContent(32, Insight.RxDrugCount);
                    builder.CloseElement();
                }

                if (Insight.NearExpiryCount > 0)
                {
                    builder.OpenElement(33, "span");
                    builder.AddAttribute(34, "class", "cart-insight-tag tag-expiry");
                    builder.AddAttribute(35, "title", "含近效期药品(≤90天)");
                    builder.AddAttribute(36, CssScope);
                    builder.AddMarkupContent(37, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-n68a0awk1m><circle cx=\"12\" cy=\"12\" r=\"10\" b-n68a0awk1m></circle>\r\n                        <polyline points=\"12 6 12 12 16 14\" b-n68a0awk1m></polyline></svg>\r\n                    近效期 ");
                    builder.AddContent(38, Insight.NearExpiryCount);
                    builder.CloseElement();
                }

                if (Insight.SplitUnitCount > 0)
                {
                    builder.OpenElement(39, "span");
                    builder.AddAttribute(40, "class", "cart-insight-tag tag-split");
                    builder.AddAttribute(41, "title", "拆零销售商品");
                    builder.AddAttribute(42, CssScope);
                    builder.AddMarkupContent(43, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-n68a0awk1m><line x1=\"12\" y1=\"2\" x2=\"12\" y2=\"22\" b-n68a0awk1m></line>\r\n                        <path d=\"M17 5H9.5a3.5 3.5 0 000 7h5a3.5 3.5 0 010 7H6\" b-n68a0awk1m></path></svg>\r\n                    拆零 ");
                    builder.AddContent(44, Insight.SplitUnitCount);
                    builder.CloseElement();
                }

                if (Insight.TraceRequiredCount > 0)
                {
                    // TraceComplianceRate is compared as a percentage against the 100 threshold.
                    int rate = Insight.TraceComplianceRate;
                    // Three styles: 100 or more gives tag-trace-ok, 1 to 99 gives tag-trace, and 0
                    // or less gives tag-trace-warn; for example, a rate of 60 gives tag-trace.
                    string traceClass = rate >= 100 ? "tag-trace-ok" : rate > 0 ? "tag-trace" : "tag-trace-warn";

                    builder.OpenElement(45, "span");
                    builder.AddAttribute(46, "class", "cart-insight-tag " + traceClass);
                    builder.AddAttribute(47, "title", $"追溯码: {Insight.TraceCodeCount}/{Insight.TraceRequiredCount} 件已关联 ({rate}%)");
                    builder.AddAttribute(48, CssScope);
                    builder.AddMarkupContent(49, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-n68a0awk1m><path d=\"M12 22s8-4 8-10V5l-8-3-8 3v7c0 6 8 10 8 10z\" b-n68a0awk1m></path></svg>");
                    // When fully linked, a checkmark replaces the linked/required counts.
                    // Otherwise it shows, for example, "追溯 3/4".
                    if (rate >= 100)
                    {
                        builder.AddMarkupContent(50, "<span b-n68a0awk1m>追溯 ✓</span>");
                    }
                    else
                    {
                        builder.OpenElement(51, "span");
                        builder.AddAttribute(52, CssScope);
                        builder.AddMarkupContent(53, "追溯 ");
                        builder.AddContent(54, Insight.TraceCodeCount);
                        builder.AddContent(55, "/");
                        builder.AddContent(56, Insight.TraceRequiredCount);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                else if (Insight.TraceCodeCount > 0)
                {
                    // This branch is reached only when no items require trace codes but some
                    // already carry one, so it shows a plain count with no compliance rate.
                    builder.OpenElement(57, "span");
                    builder.AddAttribute(58, "class", "cart-insight-tag tag-trace");
                    builder.AddAttribute(59, "title", "含追溯码商品(结算后自动上报)");
                    builder.AddAttribute(60, CssScope);
                    builder.AddMarkupContent(61, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-n68a0awk1m><path d=\"M12 22s8-4 8-10V5l-8-3-8 3v7c0 6 8 10 8 10z\" b-n68a0awk1m></path></svg>\r\n                    追溯 ");
                    builder.AddContent(62, Insight.TraceCodeCount);
                    builder.CloseElement();
                }

                // Both conditions must hold: a member is attached and the savings are strictly
                // positive, so zero savings hide the tag.
                if (Insight.HasMember && Insight.MemberSavings > 0m)
                {
                    builder.OpenElement(63, "span");
                    builder.AddAttribute(64, "class", "cart-insight-tag tag-member");
                    builder.AddAttribute(65, "title", "会员专享优惠");
                    builder.AddAttribute(66, CssScope);
                    builder.AddMarkupContent(67, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-n68a0awk1m><path d=\"M20 21v-2a4 4 0 00-4-4H8a4 4 0 00-4 4v2\" b-n68a0awk1m></path>\r\n                        <circle cx=\"12\" cy=\"7\" r=\"4\" b-n68a0awk1m></circle></svg>\r\n                    省 ¥");
                    // N2 formats with two decimals and group separators under the current culture;
                    // for example, 1234.5 renders as "1,234.50" in cultures that use a comma
                    // separator.
                    builder.AddContent(68, Insight.MemberSavings.ToString("N2"));
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// 上一次渲染时的数据引用，用于跳过无变化的重渲染。
        /// ShouldRender 对比引用 + ActiveCategory，
        /// 避免小票表格展开/增删行时连带整条洞察条 diff。
        /// </summary>
        private CartInsight? _prevInsight;
        /// <summary>
        /// Stores the category shown in the last drawn frame, compared by value in ShouldRender.
        /// </summary>
        private GoodsType? _prevActiveCategory;

        /// <summary>
        /// Not consulted for the first render. Later, it returns false when the parent passes the
        /// same CartInsight instance and the same category. As a result, changes made to an
        /// existing instance in place are not shown until a new instance is supplied.
        /// </summary>
        protected override bool ShouldRender()
        {
            // Reference equality is used rather than value equality, so the check is cheap
            // regardless of how many fields CartInsight has.
            if (ReferenceEquals(Insight, _prevInsight)
                && ActiveCategory == _prevActiveCategory)
            {
                return false;
            }

            // Updates the snapshot before returning true, so the next identical parameter set is
            // skipped; BuildRenderTree writes the same values again when it runs.
            _prevInsight = Insight;
            _prevActiveCategory = ActiveCategory;
            return true;
        }
    }
}
