/*
 * Shows a modal price-check panel in a point-of-sale screen that looks up one product by barcode
 * or pinyin text and displays its prices, stock and nearest-expiry batch. Typing in the input
 * restarts a 300 ms one-shot timer whose callback runs DoSearch on the renderer's context. Enter
 * runs DoSearch at once, while Escape or the close button cancel any pending timer and raise
 * OnClose. DoSearch asks TradeSaleDal for sellable batches, keeps the batches of the first
 * returned product, and condenses them into a private PriceCheckResult that BuildRenderTree draws.
 * The parent owns Visible, and hiding the panel clears the query and result in
 * OnParametersSetAsync.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components
{
    /// <summary>
    /// Three fields decide what the panel shows. If Result is set, a product was found. If Result
    /// is null and HasSearched is true, the last search found nothing or failed. If HasSearched is
    /// false, nothing has been searched since the query was last emptied or the panel was hidden.
    /// </summary>
    public class PosQuickPriceCheck : ComponentBase
    {
        #region 参数

        /// <summary>是否显示快速查价面板</summary>
        [Parameter] public bool Visible { get; set; }

        /// <summary>关闭面板回调</summary>
        [Parameter] public EventCallback OnClose { get; set; }

        #endregion

        #region 依赖注入

        /// <summary>JS 运行时（用于触发某些操作）</summary>
        [Inject] private Microsoft.JSInterop.IJSRuntime JS { get; set; } = default!;

        /// <summary>销售 DAL，用于查询商品和价格</summary>
        [Inject] private TradeSaleDal SaleDal { get; set; } = default!;

        #endregion

        #region 私有字段

        /// <summary>查询关键词私有字段，支持条码查询和拼音查询</summary>
        private string vQuery = string.Empty;

        /// <summary>是否正在搜索中（显示加载动画）</summary>
        private bool IsSearching;

        /// <summary>是否已经执行过搜索（用于区分"未搜索"和"无结果"）</summary>
        private bool HasSearched;

        /// <summary>查询结果（null 表示无结果或未搜索）</summary>
        private PriceCheckResult? Result;

        /// <summary>查询输入框的 ElementReference（用于 Visible 时自动聚焦）</summary>
        private ElementReference InputRef;

        /// <summary>防抖计时器（输入停顿 300ms 才触发搜索）</summary>
        private Timer? DebounceTimer;

        /// <summary>上次渲染时的 Visible 状态</summary>
        private bool PrevVisible;

        /// <summary>上次渲染时的加载状态</summary>
        private bool PrevSearching;

        #endregion

        #region 渲染

        /// <summary>
        /// 构建面板界面
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Rendering nothing while hidden means the input and InputRef do not exist until
            // Visible turns true, which is why focusing waits in OnParametersSetAsync.
            if (!Visible)
            {
                return;
            }

            // Sequence numbers are literal constants tied to each source position so the render
            // diff can match frames between renders; a new element needs its own unused number
            // rather than renumbering the others.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ppc-overlay");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "ppc-panel pos-animate-slide-in");
            // Click events inside the panel stop propagating here, so they do not reach handlers
            // on the overlay or the page behind it.
            builder.AddEventStopPropagationAttribute(4, "onclick", true);
            builder.AddAttribute(5, "role", "dialog");
            builder.AddAttribute(6, "aria-modal", "true");
            builder.AddAttribute(7, "aria-label", "快速查价");

            // 标题栏
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "ppc-header");
            builder.AddMarkupContent(10,
                "<h3 class=\"ppc-title\"><svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-blue)\" stroke-width=\"2\" aria-hidden=\"true\">" +
                "<circle cx=\"11\" cy=\"11\" r=\"8\"></circle><line x1=\"21\" y1=\"21\" x2=\"16.65\" y2=\"16.65\"></line> " +
                "<line x1=\"11\" y1=\"8\" x2=\"11\" y2=\"14\"></line><line x1=\"8\" y1=\"11\" x2=\"14\" y2=\"11\"></line></svg> 快速查价 </h3> ");
            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "class", "ppc-close");
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
            builder.AddAttribute(14, "aria-label", "关闭");
            builder.AddMarkupContent(15,
                "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\">" +
                "<line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>");
            builder.CloseElement();
            builder.CloseElement();

            // 搜索框
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "ppc-search");
            builder.OpenElement(18, "input");
            builder.AddAttribute(19, "class", "pos-input pos-input-lg ppc-input");
            builder.AddAttribute(20, "type", "text");
            builder.AddAttribute(21, "placeholder", "扫码或输入条码/拼音查价...");
            builder.AddAttribute(22, "autocomplete", "new-password");
            // Value and oninput together form a manual two-way binding: OnInput writes vQuery and
            // the next render writes it back into the input.
            builder.AddAttribute(23, "value", vQuery);
            builder.AddAttribute(24, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
            builder.AddAttribute(25, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
            // The captured reference is only usable after this element has rendered at least once;
            // FocusAsync before then fails, which the focus code in OnParametersSetAsync
            // tolerates.
            builder.AddElementReferenceCapture(26, reference => InputRef = reference);
            builder.CloseElement();
            // The spinner follows IsSearching, which DoSearch sets and pushes out with
            // StateHasChanged before awaiting the query.
            if (IsSearching)
            {
                builder.AddMarkupContent(27, "<div class=\"ppc-spinner\"></div>");
            }
            builder.CloseElement();

            // 结果区
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "ppc-body");
            // Three states are rendered: a found product, a not-found message, and the initial
            // hint. The not-found branch needs a non-empty query, no search in flight, and
            // HasSearched true, so clearing the input or hiding the panel returns to the hint
            // instead.
            if (Result != null)
            {
                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "ppc-result pos-animate-in");

                // 商品名称与分类
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "ppc-good-name");
                builder.OpenElement(34, "span");
                builder.AddAttribute(35, "class", "ppc-category-badge " + GetCategoryClass(Result.GoodType));
                builder.AddContent(36, GetCategoryLabel(Result.GoodType));
                builder.CloseElement();
                builder.AddMarkupContent(37, " ");
                builder.AddContent(38, Result.GoodName);
                builder.CloseElement();

                // 零售价
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "ppc-price-row");
                builder.AddMarkupContent(41, "<span class=\"ppc-price-label\">零售价</span> ");
                builder.OpenElement(42, "span");
                builder.AddAttribute(43, "class", "ppc-price-value");
                builder.AddMarkupContent(44, "¥");
                builder.AddContent(45, Result.RetailPrice.ToString("N2"));
                builder.CloseElement();
                builder.CloseElement();

                // 会员价（与零售价不同时显示）
                if (Result.MemberPrice > 0 && Result.MemberPrice != Result.RetailPrice)
                {
                    // This row is only reached when MemberPrice is positive and differs from
                    // RetailPrice. Because DoSearch replaces a zero member price with the sale
                    // price, retail 12.50 with member 0 becomes member 12.50 and shows no row,
                    // while member 11.00 shows one.
                    builder.OpenElement(46, "div");
                    builder.AddAttribute(47, "class", "ppc-price-row ppc-member-price");
                    builder.AddMarkupContent(48, "<span class=\"ppc-price-label\">会员价</span> ");
                    builder.OpenElement(49, "span");
                    builder.AddAttribute(50, "class", "ppc-price-value");
                    builder.AddMarkupContent(51, "¥");
                    builder.AddContent(52, Result.MemberPrice.ToString("N2"));
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // 规格/单位/产地/库存
                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "ppc-info-grid");

                builder.OpenElement(55, "div");
                builder.AddAttribute(56, "class", "ppc-info-item");
                builder.AddMarkupContent(57, "<span class=\"ppc-info-label\">规格</span> ");
                builder.OpenElement(58, "span");
                builder.AddAttribute(59, "class", "ppc-info-value");
                // Empty or null spec, unit and origin all fall back to a dash so the grid keeps
                // its four cells filled.
                builder.AddContent(60, string.IsNullOrEmpty(Result.Spec) ? "-" : Result.Spec);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(61, "div");
                builder.AddAttribute(62, "class", "ppc-info-item");
                builder.AddMarkupContent(63, "<span class=\"ppc-info-label\">单位</span> ");
                builder.OpenElement(64, "span");
                builder.AddAttribute(65, "class", "ppc-info-value");
                builder.AddContent(66, string.IsNullOrEmpty(Result.Unit) ? "-" : Result.Unit);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(67, "div");
                builder.AddAttribute(68, "class", "ppc-info-item");
                builder.AddMarkupContent(69, "<span class=\"ppc-info-label\">产地</span> ");
                builder.OpenElement(70, "span");
                builder.AddAttribute(71, "class", "ppc-info-value");
                builder.AddContent(72, string.IsNullOrEmpty(Result.Factory) ? "-" : Result.Factory);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class", "ppc-info-item");
                builder.AddMarkupContent(75, "<span class=\"ppc-info-label\">库存</span> ");
                builder.OpenElement(76, "span");
                // The quantity is the sum over all batches of this product that DoSearch received,
                // coloured by GetStockClass.
                builder.AddAttribute(77, "class", "ppc-info-value " + GetStockClass(Result.StockQty));
                builder.AddContent(78, Result.StockQty);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();

                // 批号与效期
                if (!string.IsNullOrEmpty(Result.BatchNo))
                {
                    // The batch line appears only when the nearest batch has a batch number; its
                    // expiry span is also skipped when ExpiryDate is null, which DoSearch produces
                    // for a default date.
                    builder.OpenElement(79, "div");
                    builder.AddAttribute(80, "class", "ppc-batch");
                    builder.OpenElement(81, "span");
                    builder.AddMarkupContent(82, "批号: ");
                    builder.AddContent(83, Result.BatchNo);
                    builder.CloseElement();
                    if (Result.ExpiryDate.HasValue)
                    {
                        builder.OpenElement(84, "span");
                        builder.AddAttribute(85, "class", GetExpiryClass(Result.ExpiryDate.Value));
                        builder.AddMarkupContent(86, " 效期: ");
                        builder.AddContent(87, Result.ExpiryDate.Value.ToString("yyyy-MM-dd"));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }

                // 拆零信息
                if (Result.IsAllowChaiLing)
                {
                    // The split-sale line uses a fixed fallback unit label when ChaiLingUnit is
                    // empty.
                    builder.OpenElement(88, "div");
                    builder.AddAttribute(89, "class", "ppc-split-info");
                    builder.AddMarkupContent(90, "<span class=\"ppc-split-badge\">可拆零</span> 拆零价 ¥");
                    builder.AddContent(91, Result.ChaiLingSalePrice.ToString("N2"));
                    builder.AddContent(92, " / ");
                    builder.AddContent(93, string.IsNullOrEmpty(Result.ChaiLingUnit) ? "片" : Result.ChaiLingUnit);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
            else if (!string.IsNullOrEmpty(vQuery) && !IsSearching && HasSearched)
            {
                // AddMarkupContent inserts this HTML unencoded; it is a constant string, while
                // product text above goes through AddContent, which encodes it.
                builder.AddMarkupContent(94,
                    "<div class=\"ppc-empty\"><svg width=\"48\" height=\"48\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-text-muted)\" stroke-width=\"1.5\" aria-hidden=\"true\">" +
                    "<circle cx=\"11\" cy=\"11\" r=\"8\"></circle><line x1=\"21\" y1=\"21\" x2=\"16.65\" y2=\"16.65\"></line></svg> " +
                    "<span>未找到匹配商品</span></div>");
            }
            else
            {
                builder.AddMarkupContent(95,
                    "<div class=\"ppc-empty ppc-hint\"><svg width=\"48\" height=\"48\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-text-muted)\" stroke-width=\"1.5\" aria-hidden=\"true\">" +
                    "<rect x=\"3\" y=\"3\" width=\"18\" height=\"18\" rx=\"2\"></rect> " +
                    "<line x1=\"7\" y1=\"8\" x2=\"17\" y2=\"8\"></line><line x1=\"7\" y1=\"12\" x2=\"13\" y2=\"12\"></line></svg> " +
                    "<span>扫描或输入条码查询商品价格</span></div>");
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        #endregion

        #region 生命周期

        /// <summary>
        /// 参数设置后处理
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // Runs on every parameter update, not only when Visible changes, so each re-render
            // from the parent while open triggers another focus attempt.
            if (Visible)
            {
                // 显示时自动聚焦输入框
                await Task.Delay(50);
                // Awaiting the 50 ms delay yields to the renderer, which draws the now-visible
                // panel and captures InputRef before focus is attempted. Any focus exception is
                // swallowed so showing the panel does not fail.
                try
                {
                    await InputRef.FocusAsync();
                }
                catch
                {
                    // 忽略聚焦失败
                }
            }
            else
            {
                // 关闭时清理状态
                vQuery = string.Empty;
                // Hiding resets the query, result and HasSearched so the next opening starts at
                // the hint; IsSearching and any pending debounce timer are left as they are.
                Result = null;
                HasSearched = false;
            }
        }

        /// <summary>
        /// 判断渲染
        /// </summary>
        protected override bool ShouldRender()
        {
            // Records the last seen Visible and IsSearching whenever either changes; both paths
            // return true, so every render request proceeds.
            if (Visible != PrevVisible || IsSearching != PrevSearching)
            {
                PrevVisible = Visible;
                PrevSearching = IsSearching;
                return true;
            }
            return true;
        }

        #endregion

        #region 事件处理

        /// <summary>
        /// 输入框 input 事件 → 防抖搜索
        /// </summary>
        private void OnInput(ChangeEventArgs e)
        {
            // A null event value becomes an empty string, so vQuery is never null.
            vQuery = e.Value?.ToString() ?? string.Empty;

            // Disposing the previous timer before creating a new one makes this a debounce. Each
            // keystroke within 300 ms cancels the earlier pending search, so typing three
            // characters quickly triggers one search instead of three.
            DebounceTimer?.Dispose();

            // Whitespace-only input clears the result and returns to the hint without scheduling a
            // search.
            if (string.IsNullOrWhiteSpace(vQuery))
            {
                Result = null;
                HasSearched = false;
                return;
            }

            // A due time of 300 with period Timeout.Infinite makes the timer fire once. The
            // callback runs on a thread-pool thread, so InvokeAsync moves DoSearch onto the
            // component's synchronization context. vQuery is read when the timer fires, so the
            // latest text is searched. StateHasChanged is needed because nothing else re-renders
            // after a timer callback.
            DebounceTimer = new Timer(async _ =>
            {
                await InvokeAsync(async () =>
                {
                    await DoSearch(vQuery.Trim());
                    StateHasChanged();
                });
            }, null, 300, Timeout.Infinite);
        }

        /// <summary>
        /// 处理键盘事件（Escape 关闭、Enter 立即查询）
        /// </summary>
        private async Task OnKeyDown(KeyboardEventArgs e)
        {
            // Handlers created through EventCallback.Factory with this as receiver re-render the
            // component after they complete, so the Enter path needs no explicit StateHasChanged.
            if (e.Key == "Escape")
            {
                await OnCloseClick();
            }
            else if (e.Key == "Enter" && !string.IsNullOrWhiteSpace(vQuery))
            {
                // Cancelling the pending timer keeps the debounced search from repeating the query
                // Enter just ran; Enter on a blank or whitespace-only query does nothing.
                DebounceTimer?.Dispose();
                await DoSearch(vQuery.Trim());
            }
        }

        /// <summary>
        /// 关闭按钮点击处理
        /// </summary>
        private async Task OnCloseClick()
        {
            // Disposing the timer first keeps a pending search from firing after close. Visible
            // itself is not changed here, only reported upward through OnClose.
            DebounceTimer?.Dispose();
            await OnClose.InvokeAsync();
        }

        #endregion

        #region 搜索逻辑

        /// <summary>
        /// 执行商品搜索
        /// </summary>
        private async Task DoSearch(string keyword)
        {
            // Setting IsSearching and rendering before the await lets the spinner appear while the
            // DAL call runs. The finally block clears it on every path, including the early return
            // and exceptions.
            IsSearching = true;
            StateHasChanged();

            try
            {
                // Only the first page of up to 100 rows is requested, so the stock total and
                // nearest batch cover only batches within that page.
                var query = new PosSellableBatchQuery
                {
                    Keyword = keyword,
                    IsChaiLing = false,
                    PageIndex = 1,
                    PageSize = 100,
                    TryExactBarcodeFirst = true
                };

                // Any exception from this query or from the aggregation below ends in the catch
                // block, which shows the not-found state.
                var outcome = await SaleDal.QuerySellableBatchesAsync(query);

                // 取第一个匹配的商品
                var firstGood = outcome.Items.FirstOrDefault();
                // An empty item list still sets HasSearched, so the not-found message shows rather
                // than the hint.
                if (firstGood == null)
                {
                    Result = null;
                    HasSearched = true;
                    return;
                }

                // 汇总同商品批次，取最近到期
                var goodItems = outcome.Items.Where(x => x.GoodCode == firstGood.GoodCode).ToList();
                // Batches are grouped by the first item's GoodCode and ordered by UsefulDate
                // ascending to pick the earliest expiry; a batch with a default date sorts first
                // and yields a null ExpiryDate. For batches of 5 and 8 units expiring in 200 and
                // 60 days, nearestBatch is the 60-day batch and totalStock is 13.
                var nearestBatch = goodItems.OrderBy(x => x.UsefulDate).First();
                int totalStock = goodItems.Sum(x => x.StockQuantity);

                // Name, prices, spec, type and split-sale fields come from the first returned
                // item, while stock and batch come from the grouped batches; a zero member price
                // is replaced by the sale price so the renderer hides the member row.
                Result = new PriceCheckResult
                {
                    GoodName = firstGood.GoodName,
                    RetailPrice = firstGood.SalePrice,
                    MemberPrice = firstGood.MemberPrice == 0 ? firstGood.SalePrice : firstGood.MemberPrice,
                    Spec = firstGood.Spec,
                    Unit = firstGood.Unit,
                    Factory = firstGood.Factory,
                    GoodType = firstGood.GoodType,
                    StockQty = totalStock,
                    BatchNo = nearestBatch.BatchNo,
                    ExpiryDate = nearestBatch.UsefulDate == default ? null : nearestBatch.UsefulDate,
                    IsAllowChaiLing = firstGood.IsAllowChaiLing,
                    ChaiLingSalePrice = firstGood.ChaiLingSalePrice,
                    ChaiLingUnit = firstGood.ChaiLingUnit
                };

                HasSearched = true;
            }
            catch
            {
                // Failures are shown the same way as an empty search and are not reported anywhere
                // else.
                Result = null;
                HasSearched = true;
            }
            finally
            {
                IsSearching = false;
            }
        }

        #endregion

        #region 颜色/样式辅助方法

        /// <summary>
        /// 获取商品类型分类的 CSS 类
        /// </summary>
        private static string GetCategoryClass(GoodsType type) => type switch
        {
            GoodsType.XiYao => "cat-xiYao",
            GoodsType.ZhongChengYao => "cat-zhongChengYao",
            GoodsType.YinPian => "cat-yinPian",
            GoodsType.QiXie => "cat-qiXie",
            GoodsType.BaoJian => "cat-baoJian",
            GoodsType.ShiPin => "cat-shiPin",
            GoodsType.XiaoDu => "cat-xiaoDu",
            _ => "cat-other"
        };

        /// <summary>
        /// 获取商品类型分类的显示文本
        /// </summary>
        private static string GetCategoryLabel(GoodsType type) => type switch
        {
            GoodsType.XiYao => "西药",
            GoodsType.ZhongChengYao => "中成药",
            GoodsType.YinPian => "饮片",
            GoodsType.QiXie => "器械",
            GoodsType.BaoJian => "保健品",
            GoodsType.ShiPin => "食品",
            GoodsType.XiaoDu => "消毒",
            _ => "其他"
        };

        /// <summary>
        /// 获取库存状态 CSS 类（>10 绿，1-10 橙，≤0 红）
        /// </summary>
        private static string GetStockClass(int qty)
        {
            // For example, 11 gives "stock-ok", 1 through 10 give "stock-low", and 0 or any
            // negative total gives "stock-out".
            if (qty > 10) return "stock-ok";
            if (qty > 0) return "stock-low";
            return "stock-out";
        }

        /// <summary>
        /// 获取效期临近提示 CSS 类（已过期、近3月临期，其余无样式）
        /// </summary>
        private static string GetExpiryClass(DateTime expiryDate)
        {
            // TotalDays is measured from midnight today, so an expiry dated today at midnight
            // gives 0 and counts as expired. An expiry 30 days ahead gives "expiry-near", and 91
            // days or more returns an empty class.
            var daysLeft = (expiryDate - DateTime.Today).TotalDays;
            if (daysLeft <= 0) return "expiry-expired";
            if (daysLeft <= 90) return "expiry-near";
            return "";
        }

        #endregion

        #region 查询结果内部类

        /// <summary>
        /// 快速查价结果数据模型
        /// </summary>
        private class PriceCheckResult
        {
            /// <summary>商品名称</summary>
            public string GoodName { get; set; } = "";

            /// <summary>零售价</summary>
            public decimal RetailPrice { get; set; }

            /// <summary>会员价（0 表示无会员价，与零售价相同）</summary>
            public decimal MemberPrice { get; set; }

            /// <summary>规格</summary>
            public string Spec { get; set; } = "";

            /// <summary>单位</summary>
            public string Unit { get; set; } = "";

            /// <summary>生产厂商</summary>
            public string Factory { get; set; } = "";

            /// <summary>商品类型（西药/中成药/饮片/器械/保健品/食品/消毒）</summary>
            public GoodsType GoodType { get; set; }

            /// <summary>库存数量</summary>
            public int StockQty { get; set; }

            /// <summary>批号</summary>
            public string BatchNo { get; set; } = "";

            /// <summary>到期日</summary>
            public DateTime? ExpiryDate { get; set; }

            /// <summary>是否允许拆零</summary>
            public bool IsAllowChaiLing { get; set; }

            /// <summary>拆零价</summary>
            public decimal ChaiLingSalePrice { get; set; }

            /// <summary>拆零单位</summary>
            public string ChaiLingUnit { get; set; } = "";
        }

        #endregion
    }
}
