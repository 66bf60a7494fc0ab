/*
 * Loads the goods bought within the last vMonths months for the current tenant, filters that list
 * locally by keyword, and fetches the purchase records of the selected good into Details. The
 * statistics, supplier legend and SVG line chart are computed from Details on each read, so
 * replacing Details is all it takes to refresh them. Selecting a good clears Details, runs the
 * query on the thread pool and keeps the result only if that good is still selected when the query
 * returns. Supplier colours come from a string hash over a fixed palette, so a supplier keeps its
 * colour between loads.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase
{
    public partial class PurchasePriceTrend : ComponentBase
    {
        /// <summary>
        /// 供货商调色板（按 SupplierId Hash 取色，保证颜色稳定）
        /// </summary>
        private static readonly string[] SupplierPalette = new[]
        {
            "#1677ff", "#52c41a", "#fa8c16", "#722ed1", "#eb2f96",
            "#13c2c2", "#fadb14", "#a0d911", "#9254de", "#ff7a45"
        };

        /// <summary>
        /// Filter text applied on the client only; the goods query is sent an empty keyword.
        /// </summary>
        private string vKeyword = "";
        /// <summary>
        /// Look-back window in months shared by the goods list and detail queries; 6 means from
        /// today minus six months up to the start of tomorrow.
        /// </summary>
        private int vMonths = 6;
        private GoodsType vGoodType = (GoodsType)999; // 999=全部
        private List<PurchasePriceTrendGoodsItemDto> Goods = new();
        /// <summary>
        /// Purchase records of the selected good; BuildChartSvg takes the first and last entries as
        /// the time span, so it relies on this list being in ascending BuyinTime order.
        /// </summary>
        private List<PurchasePriceTrendDetailDto> Details = new();

        /// <summary>
        /// Busy flags are set before each load and reset in a finally block, so they also clear
        /// when a load throws.
        /// </summary>
        private bool LoadingList;
        private bool LoadingDetail;

        /// <summary>
        /// OnGoodsSearch uses this code to detect when filtering hides the current selection.
        /// </summary>
        private string? SelectedGoodCode;
        /// <summary>
        /// OnGoodsSelected compares this by reference after its await to discard results for a good
        /// that is no longer selected.
        /// </summary>
        private PurchasePriceTrendGoodsItemDto? SelectedGood;

        [Inject] private ICurrentUser CurrentUser { get; set; } = null!;
        [Inject] private TradeBuyinDal TradeBuyinDal { get; set; } = null!;
        [Inject] private NavigationManager NavigationManager { get; set; } = null!;
        [Inject] private AppMessageService MessageService { get; set; } = null!;

        // =====================================================
        // 计算属性
        // =====================================================

        /// <summary>
        /// 根据搜索关键字过滤商品
        /// </summary>
        private List<PurchasePriceTrendGoodsItemDto> FilteredGoods
        {
            get
            {
                // A blank or whitespace keyword returns the full list instance, not a copy.
                if (string.IsNullOrWhiteSpace(vKeyword))
                    return Goods;
                // Matching is case-insensitive over name, codes and factory; a null field counts
                // as no match instead of throwing.
                return Goods.Where(g =>
                    (g.GoodName?.Contains(vKeyword, StringComparison.OrdinalIgnoreCase) ?? false) ||
                    (g.GoodCode?.Contains(vKeyword, StringComparison.OrdinalIgnoreCase) ?? false) ||
                    (g.DoCode?.Contains(vKeyword, StringComparison.OrdinalIgnoreCase) ?? false) ||
                    (g.Factory?.Contains(vKeyword, StringComparison.OrdinalIgnoreCase) ?? false)
                ).ToList();
            }
        }

        /// <summary>
        /// 明细按采购时间倒序，供 Table 展示
        /// </summary>
        private List<PurchasePriceTrendDetailDto> DetailsDesc =>
            Details.OrderByDescending(d => d.BuyinTime).ToList();

        /// <summary>
        /// 均价
        /// </summary>
        private decimal AvgPrice =>
            Details.Count > 0 ? Math.Round(Details.Average(d => d.Price), 2) : 0;

        /// <summary>
        /// 最低价记录
        /// </summary>
        private PurchasePriceTrendDetailDto? MinPriceRecord =>
            Details.Count > 0 ? Details.OrderBy(d => d.Price).First() : null;

        /// <summary>
        /// 最高价记录
        /// </summary>
        private PurchasePriceTrendDetailDto? MaxPriceRecord =>
            Details.Count > 0 ? Details.OrderByDescending(d => d.Price).First() : null;

        /// <summary>
        /// 按供货商分组图例
        /// </summary>
        private List<SupplierLegendItem> SupplierLegend
        {
            get
            {
                // With no records the legend is empty and no grouping is done.
                if (Details.Count == 0) return new List<SupplierLegendItem>();
                // Groups on id and name together, so one id with two different names yields two
                // entries; only the six suppliers with the most records are kept, a missing name
                // shows the unknown placeholder, and a null id maps to the grey colour.
                return Details
                    .GroupBy(d => new { d.SupplierId, d.SupplierName })
                    .OrderByDescending(g => g.Count())
                    .Take(6)
                    .Select(g => new SupplierLegendItem
                    {
                        Id = g.Key.SupplierId ?? string.Empty,
                        Name = string.IsNullOrEmpty(g.Key.SupplierName) ? "(未知供货商)" : g.Key.SupplierName,
                        Color = GetSupplierColor(g.Key.SupplierId ?? string.Empty)
                    })
                    .ToList();
            }
        }

        /// <summary>
        /// One legend row: supplier id, display label and the hex colour from GetSupplierColor.
        /// </summary>
        private class SupplierLegendItem
        {
            public string Id { get; set; } = string.Empty;
            public string Name { get; set; } = string.Empty;
            public string Color { get; set; } = string.Empty;
        }

        // =====================================================
        // 颜色映射
        // =====================================================

        private string GetSupplierColor(string supplierId)
        {
            // Missing ids get a fixed grey that is not in the palette.
            if (string.IsNullOrEmpty(supplierId)) return "#bfbfbf";
            var hash = 0;
            foreach (var c in supplierId)
            {
                // Multiplying by 31 and masking with 0x7FFFFFFF keeps hash non-negative even after
                // int overflow, so the modulo index stays within 0..9; for "AB" the hash is 65,
                // then 65*31+66 = 2081, and 2081 % 10 = 1 picks "#52c41a".
                hash = (hash * 31 + c) & 0x7FFFFFFF;
            }
            return SupplierPalette[hash % SupplierPalette.Length];
        }

        // =====================================================
        // SVG 折线图生成
        // =====================================================

        private string BuildChartSvg()
        {
            // Without records or a selected good the caller gets an empty string and no chart.
            if (Details.Count == 0 || SelectedGood == null) return string.Empty;

            // viewBox size and padding; the plot area spans x 60..1076 and y 24..240.
            const int W = 1100;
            const int H = 280;
            const int padL = 60;
            const int padR = 24;
            const int padT = 24;
            const int padB = 40;

            var minP = Details.Min(d => d.Price);
            var maxP = Details.Max(d => d.Price);
            // A flat price series would make rangeP zero and divide by zero in toY; widening it by
            // one each way, clamped at zero, centres the line: price 5 becomes 4..6, price 0.5
            // becomes 0..1.5.
            if (maxP == minP)
            {
                maxP += 1;
                minP = Math.Max(0, minP - 1);
            }
            var rangeP = maxP - minP;

            var minT = Details.First().BuyinTime.Ticks;
            var maxT = Details.Last().BuyinTime.Ticks;
            // A single date would also give a zero span, so ten days are added, which puts every
            // point at the left edge of the plot.
            if (maxT == minT) maxT = minT + TimeSpan.TicksPerDay * 10;
            var rangeT = maxT - minT;

            // 坐标映射
            Func<DateTime, decimal> toX = t => rangeT == 0 ? padL + (W - padL - padR) / 2 : padL + (decimal)(t.Ticks - minT) / rangeT * (W - padL - padR);
            // Maps price to y with y growing downward: minP lands at 240 and maxP at 24; toX
            // likewise maps the first record's time to 60 and the last record's time to 1076.
            Func<decimal, decimal> toY = v => H - padB - (v - minP) / rangeP * (H - padT - padB);

            var sb = new StringBuilder(4096);
            // The viewBox with meet scaling lets the fixed 1100x280 coordinates fit any container
            // width.
            sb.Append($"<svg viewBox=\"0 0 {W} {H}\" preserveAspectRatio=\"xMidYMid meet\" class=\"ppt-chart-svg\">");

            // 背景网格（横线）
            sb.Append("<defs><linearGradient id=\"ppt-area-grad\" x1=\"0\" y1=\"0\" x2=\"0\" y2=\"1\">");
            sb.Append("<stop offset=\"0%\" stop-color=\"#1677ff\" stop-opacity=\"0.16\" />");
            sb.Append("<stop offset=\"100%\" stop-color=\"#1677ff\" stop-opacity=\"0.0\" />");
            sb.Append("</linearGradient></defs>");

            for (int i = 0; i < 5; i++)
            {
                // Five dashed gridlines at quarter steps of the price range, labelled bottom to
                // top; for 4..6 the labels read 4.00, 4.50, 5.00, 5.50, 6.00 at y 240, 186, 132,
                // 78 and 24.
                var py = minP + rangeP * i / 4;
                var y = H - padB - (H - padT - padB) * i / 4;
                sb.Append($"<line x1=\"{padL}\" y1=\"{y:F1}\" x2=\"{W - padR}\" y2=\"{y:F1}\" stroke=\"#f0f0f0\" stroke-width=\"1\" stroke-dasharray=\"2,4\" />");
                sb.Append($"<text x=\"{padL - 8}\" y=\"{y + 4:F1}\" text-anchor=\"end\" font-size=\"11\" fill=\"#8c8c8c\">¥{py:F2}</text>");
            }

            // 均价参考线
            var avgY = toY(AvgPrice);
            // The average line goes through the same toY mapping, so it sits between the lowest
            // and highest points.
            sb.Append($"<line x1=\"{padL}\" y1=\"{avgY:F1}\" x2=\"{W - padR}\" y2=\"{avgY:F1}\" stroke=\"#fa8c16\" stroke-width=\"1\" stroke-dasharray=\"4,4\" opacity=\"0.7\" />");
            sb.Append($"<text x=\"{W - padR - 4}\" y=\"{avgY - 4:F1}\" text-anchor=\"end\" font-size=\"10\" fill=\"#fa8c16\">均价 ¥{AvgPrice:F2}</text>");

            // 渐变面积
            var pts = Details.Select(d => $"{toX(d.BuyinTime):F1},{toY(d.Price):F1}").ToList();
            var linePts = string.Join(" ", pts);
            // The area path starts at the bottom-left plot corner, runs through every point and
            // returns along the bottom edge, so the gradient fills the region under the line.
            var areaPts = $"M {padL},{H - padB} L " + string.Join(" L ", pts) + $" L {W - padR},{H - padB} Z";
            sb.Append($"<path d=\"{areaPts}\" fill=\"url(#ppt-area-grad)\" />");

            // 折线
            sb.Append($"<polyline points=\"{linePts}\" fill=\"none\" stroke=\"#1677ff\" stroke-width=\"2\" stroke-linejoin=\"round\" />");

            // 数据点
            foreach (var d in Details)
            {
                var cx = toX(d.BuyinTime);
                var cy = toY(d.Price);
                var color = GetSupplierColor(d.SupplierId);
                // Rings compare each price with the MinPrice and MaxPrice of the selected good's
                // list item, so every point sharing either value gets a ring.
                var isMax = d.Price == SelectedGood.MaxPrice;
                var isMin = d.Price == SelectedGood.MinPrice;
                // Encoding keeps supplier names or order numbers containing characters such as <
                // or & from breaking the inline SVG markup.
                var tooltip = System.Net.WebUtility.HtmlEncode(
                    $"{d.BuyinTime:yyyy-MM-dd}  ¥{d.Price:F2}  {d.SupplierName}  {d.OrderNo}");

                if (isMax || isMin)
                {
                    // 高亮光环
                    var halo = isMax ? "#ff4d4f" : "#52c41a";
                    sb.Append($"<circle cx=\"{cx:F1}\" cy=\"{cy:F1}\" r=\"9\" fill=\"none\" stroke=\"{halo}\" stroke-width=\"1.5\" opacity=\"0.6\" />");
                }

                // Each point is filled with its supplier colour and carries a title child that
                // browsers show as a hover tooltip.
                sb.Append($"<circle cx=\"{cx:F1}\" cy=\"{cy:F1}\" r=\"4\" fill=\"{color}\" stroke=\"#fff\" stroke-width=\"1.5\">");
                sb.Append($"<title>{tooltip}</title>");
                sb.Append("</circle>");
            }

            // 横坐标：首、中、末时间标签
            var idxList = new List<int> { 0 };
            // Date labels go under the first, middle and last records: 1 record gives index 0, 2
            // records give 0 and 1, 5 records give 0, 2 and 4.
            if (Details.Count > 2) idxList.Add(Details.Count / 2);
            if (Details.Count > 1) idxList.Add(Details.Count - 1);
            idxList = idxList.Distinct().ToList();
            foreach (var idx in idxList)
            {
                var d = Details[idx];
                var cx = toX(d.BuyinTime);
                sb.Append($"<text x=\"{cx:F1}\" y=\"{H - padB + 18}\" text-anchor=\"middle\" font-size=\"11\" fill=\"#595959\">{d.BuyinTime:yyyy-MM-dd}</text>");
            }

            // 最低/最高价文字标注
            if (MinPriceRecord != null)
            {
                var cx = toX(MinPriceRecord.BuyinTime);
                var cy = toY(MinPriceRecord.Price);
                sb.Append($"<text x=\"{cx:F1}\" y=\"{cy - 14:F1}\" text-anchor=\"middle\" font-size=\"10\" font-weight=\"700\" fill=\"#52c41a\">最低 ¥{MinPriceRecord.Price:F2}</text>");
            }
            // The highest label is skipped when it is the same record as the lowest; OrderBy and
            // OrderByDescending keep the original order for ties, so a flat series picks the first
            // record for both and only the lowest label appears.
            if (MaxPriceRecord != null && (MinPriceRecord == null || MaxPriceRecord.Id != MinPriceRecord.Id))
            {
                var cx = toX(MaxPriceRecord.BuyinTime);
                var cy = toY(MaxPriceRecord.Price);
                sb.Append($"<text x=\"{cx:F1}\" y=\"{cy - 14:F1}\" text-anchor=\"middle\" font-size=\"10\" font-weight=\"700\" fill=\"#ff4d4f\">最高 ¥{MaxPriceRecord.Price:F2}</text>");
            }

            sb.Append("</svg>");
            return sb.ToString();
        }

        // =====================================================
        // 数据加载
        // =====================================================

        protected override async Task OnInitializedAsync()
        {
            // Loading the goods list also selects a good and loads its records, so the page opens
            // with a chart.
            await LoadGoodsListAsync();
        }

        /// <summary>
        /// 加载商品列表（首次/刷新时）
        /// </summary>
        private async Task LoadGoodsListAsync()
        {
            try
            {
                LoadingList = true;
                // Rendering before the await lets the loading indicator show during the fetch.
                StateHasChanged();

                // The end is the start of tomorrow, so today's purchases are included; the start
                // is today at midnight minus vMonths months.
                var endTime = DateTime.Today.AddDays(1);
                var startTime = DateTime.Today.AddMonths(-vMonths);

                var param = new GetPurchasePriceTrendGoodsListParam
                {
                    TenantId = CurrentUser.TenantId,
                    StartTime = startTime,
                    EndTime = endTime,
                    GoodType = vGoodType,
                    Keyword = string.Empty // 过滤在前端做（需求：左侧内置搜索框过滤）
                };

                // The synchronous data-access call runs on the thread pool so it does not hold up
                // the component while it waits.
                Goods = await Task.Run(() => TradeBuyinDal.GetPriceTrendGoodsList(param));

                if (Goods.Count > 0)
                {
                    // Prefers the first good that passes the current keyword, so a kept search
                    // text does not select a hidden item, and falls back to the first good
                    // overall.
                    var firstFiltered = FilteredGoods.FirstOrDefault() ?? Goods[0];
                    await OnGoodsSelected(firstFiltered);
                }
                else
                {
                    // With no goods the selection and records are cleared, so the chart and
                    // statistics render empty.
                    SelectedGoodCode = null;
                    SelectedGood = null;
                    Details.Clear();
                }
            }
            catch (Exception ex)
            {
                // Errors are reported as a message instead of being rethrown; the finally block
                // still clears the flag and re-renders.
                await MessageService.Error($"加载商品列表失败: {ex.Message}");
            }
            finally
            {
                LoadingList = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// 商品搜索框回调（前端过滤）
        /// </summary>
        private void OnGoodsSearch(string value)
        {
            vKeyword = value;
            // 如果当前选中的商品被过滤掉，自动切换到过滤后的第一个
            if (SelectedGoodCode != null && !FilteredGoods.Any(g => g.GoodCode == SelectedGoodCode))
            {
                // If nothing matches, the previous selection and its chart stay; otherwise
                // OnGoodsSelected is started without awaiting and re-renders itself when its fetch
                // ends.
                var firstFiltered = FilteredGoods.FirstOrDefault();
                if (firstFiltered != null)
                    OnGoodsSelected(firstFiltered);
            }
            // Re-render so the filtered list reflects the new keyword at once.
            StateHasChanged();
        }

        /// <summary>
        /// 选中商品
        /// </summary>
        private async Task OnGoodsSelected(PurchasePriceTrendGoodsItemDto good)
        {
            if (good == null) return;
            SelectedGoodCode = good.GoodCode;
            SelectedGood = good;
            // Clearing before the fetch blanks the chart and statistics while the new records
            // load.
            Details.Clear();

            try
            {
                LoadingDetail = true;
                StateHasChanged();

                var endTime = DateTime.Today.AddDays(1);
                var startTime = DateTime.Today.AddMonths(-vMonths);

                var param = new GetPurchasePriceTrendDetailsParam
                {
                    TenantId = CurrentUser.TenantId,
                    GoodCode = good.GoodCode,
                    StartTime = startTime,
                    EndTime = endTime
                };

                var result = await Task.Run(() => TradeBuyinDal.GetPriceTrendDetails(param));
                // Keeps the result only if this good is still selected; without this, a slower
                // request for an earlier good would overwrite the records of a newer selection.
                if (ReferenceEquals(SelectedGood, good))
                    Details = result;
            }
            catch (Exception ex)
            {
                await MessageService.Error($"加载采购明细失败: {ex.Message}");
            }
            finally
            {
                LoadingDetail = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// 格式化"距今多少天"（中文相对日期）
        /// </summary>
        private string FormatDaysAgo(DateTime time)
        {
            // Counts whole calendar days, ignoring the time of day.
            var days = (int)(DateTime.Today - time.Date).TotalDays;
            // Today and any future date both read as today.
            if (days <= 0) return "今天";
            if (days == 1) return "昨天";
            if (days < 30) return $"{days} 天前";
            // Months and years are approximated as 30 and 365 days with integer division: 45 days
            // reads as one month ago, 400 days as one year ago.
            if (days < 365) return $"{days / 30} 个月前";
            return $"{days / 365} 年前";
        }
    }
}
