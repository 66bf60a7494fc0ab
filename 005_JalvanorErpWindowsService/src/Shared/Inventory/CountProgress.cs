/*
 * Draws a four-segment stacked bar and a row of counts summarizing a stock count, all from five
 * integers the parent passes in. Each segment width is its count as a rounded percentage of Total,
 * computed through Safe. The completion figure adds counted and skipped lines against Total.
 * Nothing is stored between renders; every value is recomputed from the parameters.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalvanor.Erp.Windows.Service.Shared.Inventory
{
    public class CountProgress : ComponentBase
    {
        private const string ProgressStyle = @"<style>
    .count-progress { display: flex; flex-direction: column; gap: 4px; min-width: 200px; }
    .cp-bar { display: flex; height: 8px; background: #f0f0f0; border-radius: 4px; overflow: hidden; }
    .cp-seg { height: 100%; transition: width 0.2s; }
    .cp-counted { background: #52c41a; }
    .cp-diff    { background: #faad14; }
    .cp-suspect { background: #ff4d4f; }
    .cp-skipped { background: #bfbfbf; }
    .cp-stats { display: flex; gap: 10px; font-size: 11px; color: #595959; flex-wrap: wrap; }
    .cp-stat { display: inline-flex; align-items: center; gap: 3px; }
    .cp-dot { display: inline-block; width: 6px; height: 6px; border-radius: 50%; }
    .cp-dot.counted { background: #52c41a; }
    .cp-dot.diff    { background: #faad14; }
    .cp-dot.suspect { background: #ff4d4f; }
    .cp-dot.skipped { background: #bfbfbf; }
    .cp-total { color: #1677ff; font-weight: 600; margin-left: auto; }
</style>";

        /// <summary>
        /// Denominator for every percentage; at 0 all widths and the completion rate come out as 0.
        /// </summary>
        [Parameter]
        public int Total { get; set; }

        /// <summary>
        /// Treated as including the Diff and Suspect lines: the green segment subtracts them so
        /// those lines are not drawn twice.
        /// </summary>
        [Parameter]
        public int Counted { get; set; }

        [Parameter]
        public int Diff { get; set; }

        [Parameter]
        public int Suspect { get; set; }

        [Parameter]
        public int Skipped { get; set; }

        /// <summary>
        /// Example with Total 200, Counted 120, Diff 10, Suspect 5: 120 - 10 - 5 = 105, 105 * 100 /
        /// 200 = 52.5, and Math.Round's default to-even rounding gives 52. Max keeps the width at 0
        /// if Diff plus Suspect exceeds Counted.
        /// </summary>
        private int PercCounted => Safe(Math.Max(0, Counted - Diff - Suspect));

        private int PercDiff => Safe(Diff);

        private int PercSuspect => Safe(Suspect);

        private int PercSkipped => Safe(Skipped);

        /// <summary>
        /// Skipped lines count toward completion: Total 200, Counted 120, Skipped 20 gives 140 *
        /// 100 / 200 = 70. Segments round separately (52 + 5 + 2 + 10 = 69 here), so they need not
        /// add up to this figure.
        /// </summary>
        private int CompletionRate => Total > 0 ? (int)Math.Round((Counted + Skipped) * 100d / Total) : 0;

        /// <summary>
        /// Shown as the bar's title and includes Suspect and Skipped even when they are zero and
        /// hidden from the stats row.
        /// </summary>
        private string Tooltip => $"共 {Total} 行，已盘 {Counted}，差异 {Diff}，可疑 {Suspect}，漏盘 {Skipped}";

        /// <summary>
        /// Returns 0 when Total is not positive instead of dividing by it.
        /// </summary>
        private int Safe(int n)
        {
            return Total > 0 ? (int)Math.Round(n * 100d / Total) : 0;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "count-progress");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "cp-bar");
            builder.AddAttribute(4, "title", Tooltip);
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "cp-seg cp-counted");
            // Segments sit side by side in the flex bar, and the gray track shows past their
            // combined width.
            builder.AddAttribute(7, "style", "width: " + PercCounted + "%");
            builder.CloseElement();
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "cp-seg cp-diff");
            builder.AddAttribute(10, "style", "width: " + PercDiff + "%");
            builder.CloseElement();
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "cp-seg cp-suspect");
            builder.AddAttribute(13, "style", "width: " + PercSuspect + "%");
            builder.CloseElement();
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "cp-seg cp-skipped");
            builder.AddAttribute(16, "style", "width: " + PercSkipped + "%");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "cp-stats");
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "cp-stat");
            builder.AddMarkupContent(21, "<span class=\"cp-dot counted\"></span>已盘 ");
            builder.AddContent(22, Counted);
            builder.CloseElement();
            builder.OpenElement(23, "span");
            builder.AddAttribute(24, "class", "cp-stat");
            builder.AddMarkupContent(25, "<span class=\"cp-dot diff\"></span>差异 ");
            builder.AddContent(26, Diff);
            builder.CloseElement();
            // Suspect and Skipped entries are left out when zero, while Counted and Diff always
            // show; fixed sequence numbers let Blazor add or drop them cleanly.
            if (Suspect > 0)
            {
                builder.OpenElement(27, "span");
                builder.AddAttribute(28, "class", "cp-stat");
                builder.AddMarkupContent(29, "<span class=\"cp-dot suspect\"></span>可疑 ");
                builder.AddContent(30, Suspect);
                builder.CloseElement();
            }
            if (Skipped > 0)
            {
                builder.OpenElement(31, "span");
                builder.AddAttribute(32, "class", "cp-stat");
                builder.AddMarkupContent(33, "<span class=\"cp-dot skipped\"></span>漏盘 ");
                builder.AddContent(34, Skipped);
                builder.CloseElement();
            }
            // The auto left margin of cp-total pushes this entry to the right edge.
            builder.OpenElement(35, "span");
            builder.AddAttribute(36, "class", "cp-stat cp-total");
            builder.AddContent(37, "共 ");
            builder.AddContent(38, Total);
            builder.AddContent(39, " · 完成 ");
            builder.AddContent(40, CompletionRate);
            builder.AddContent(41, "%");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.AddMarkupContent(42, ProgressStyle);
        }
    }
}
