/*
 * Renders a small colored bar, optionally followed by the date, that grades an expiry date by how
 * many days remain until it. Tier turns the day count into a CSS class that picks the bar and text
 * colors, and Tooltip states the same count in words.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalvanor.Erp.Windows.Service.Shared.Inventory
{
    public class ExpiryStrip : ComponentBase
    {
        private const string StripStyle = @"<style>
    .expiry-strip { display: inline-flex; align-items: center; gap: 5px; }
    .expiry-bar { display:inline-block; width:4px; height:14px; border-radius:2px; background:#d9d9d9; }
    .expiry-strip.ok .expiry-bar { background:#52c41a; }
    .expiry-strip.warn .expiry-bar { background:#d4b106; }
    .expiry-strip.danger .expiry-bar { background:#ff4d4f; }
    .expiry-strip.expired .expiry-bar { background:#820014; }
    .expiry-strip.none .expiry-bar { background:#d9d9d9; }
    .expiry-text { font-size:12px; color:#595959; }
    .expiry-strip.danger .expiry-text, .expiry-strip.expired .expiry-text { color:#cf1322; font-weight:600; }
    .expiry-strip.warn .expiry-text { color:#ad6800; }
</style>";

        [Parameter]
        public DateTime? UsefulDate { get; set; }

        [Parameter]
        public bool ShowText { get; set; } = true;

        /// <summary>
        /// Days are counted between calendar dates, ignoring time of day. Example: 89 days left is
        /// danger, 90 is warn, 180 is ok, and yesterday (-1) is expired; a missing date gives none.
        /// </summary>
        private string Tier
        {
            get
            {
                if (!UsefulDate.HasValue)
                {
                    return "none";
                }
                var days = (UsefulDate.Value.Date - DateTime.Today).Days;
                if (days < 0)
                {
                    return "expired";
                }
                if (days < 90)
                {
                    return "danger";
                }
                if (days < 180)
                {
                    return "warn";
                }
                return "ok";
            }
        }

        /// <summary>
        /// A missing date shows a dash instead of empty text.
        /// </summary>
        private string FormattedDate => UsefulDate?.ToString("yyyy-MM-dd") ?? "—";

        /// <summary>
        /// For past dates the sign is flipped so the text shows a positive count, e.g. -3 is shown
        /// as 3 days expired.
        /// </summary>
        private string Tooltip
        {
            get
            {
                if (!UsefulDate.HasValue)
                {
                    return "无效期";
                }
                var days = (UsefulDate.Value.Date - DateTime.Today).Days;
                if (days < 0)
                {
                    return $"已过期 {-days} 天";
                }
                return $"距效期 {days} 天";
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "expiry-strip " + Tier);
            builder.AddAttribute(2, "title", Tooltip);
            builder.AddMarkupContent(3, "<span class=\"expiry-bar\"></span>");
            // With ShowText false, only the colored bar and its tooltip remain.
            if (ShowText)
            {
                builder.OpenElement(4, "span");
                builder.AddAttribute(5, "class", "expiry-text");
                builder.AddContent(6, FormattedDate);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(7, StripStyle);
        }
    }
}
