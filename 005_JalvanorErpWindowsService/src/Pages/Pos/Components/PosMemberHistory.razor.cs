/*
 * Shows a member's recent orders in a modal dialog, with summary totals and a per-order button
 * that sends that order's product codes back to the parent. The render tree is built by hand.
 * OnParametersSetAsync starts LoadHistory when the dialog is shown for a new member number.
 * LoadHistory runs the data query on the thread pool and uses LoadVersion to drop results from
 * loads that a newer load has replaced. ShouldRender compares Visible, MemberNo and RenderVersion
 * with snapshots taken in OnAfterRender, so every internal state change must increment
 * RenderVersion before calling StateHasChanged or the screen will not update.
 */
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Dals;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

/// <summary>
/// 会员购买历史组件：
/// - 显示会员最近 10 笔订单
/// - 支持"再次购买"
/// </summary>
public class PosMemberHistory : ComponentBase
{
    // ══════════════════════════════════════════════
    //  参数
    // ══════════════════════════════════════════════

    [Parameter] public bool Visible { get; set; }
    /// <summary>
    /// An empty member number never starts a load, so the dialog then shows the empty state.
    /// </summary>
    [Parameter] public string MemberNo { get; set; } = string.Empty;
    [Parameter] public string MemberName { get; set; } = string.Empty;
    /// <summary>
    /// Closing only invokes this callback; the component never changes Visible itself, so the
    /// parent must set it to false.
    /// </summary>
    [Parameter] public EventCallback OnClose { get; set; }
    /// <summary>"再次购买"回调：传入订单中的商品编码列表</summary>
    [Parameter] public EventCallback<List<string>> OnReorder { get; set; }

    // ══════════════════════════════════════════════
    //  注入
    // ══════════════════════════════════════════════

    [Inject] private ICurrentUser CurrentUser { get; set; } = default!;
    /// <summary>
    /// Read once per load and copied into a local before the background query starts.
    /// </summary>
    [Inject] private TradeHomeDal TradeHomeDal { get; set; } = default!;

    // ══════════════════════════════════════════════
    //  状态
    // ══════════════════════════════════════════════

    private List<PosMemberOrderDto>? Orders;
    /// <summary>
    /// True from the start of a load until the most recent load finishes; while true, the spinner
    /// replaces both the list and the empty message.
    /// </summary>
    private bool Loading;
    /// <summary>
    /// The member whose history was last requested. It is cleared when the dialog is hidden so that
    /// reopening for the same member reloads.
    /// </summary>
    private string? LastMemberNo;
    /// <summary>
    /// Non-null while a reorder callback is running. It blocks a second reorder and marks which
    /// card shows the spinner.
    /// </summary>
    private string? ReorderingNo;  // 正在再购物的订单号
    /// <summary>
    /// Incremented on every internal state change; ShouldRender repaints only when it differs from
    /// PrevRenderVersion.
    /// </summary>
    private int RenderVersion;
    /// <summary>
    /// Starts at -1 so it differs from RenderVersion's initial 0 before the first render completes.
    /// </summary>
    private int PrevRenderVersion = -1;
    /// <summary>
    /// Incremented per load; a load writes Orders or Loading only if its own id still equals this
    /// value.
    /// </summary>
    private int LoadVersion;

    // 样式隔离作用域
    private const string CssScope = "b-awlslpq2g7";

    // ══════════════════════════════════════════════
    //  渲染
    // ══════════════════════════════════════════════

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A hidden dialog emits no frames, so the whole tree is rebuilt each time it is shown
        // again.
        if (!Visible) return;

        // The sequence numbers are fixed per call site and are what Blazor diffs on. New elements
        // need new unique numbers, not reused ones.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mh-overlay");
        builder.AddAttribute(2, "role", "presentation");
        // Added as a valueless attribute so the scoped stylesheet matches; the same literal is
        // embedded in the markup strings below, and both must change together.
        builder.AddAttribute(3, CssScope);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "mh-panel pos-animate-in");
        // Stops clicks inside the panel from bubbling up to the overlay element.
        builder.AddEventStopPropagationAttribute(6, "onclick", true);
        builder.AddAttribute(7, "role", "dialog");
        builder.AddAttribute(8, "aria-modal", "true");
        builder.AddAttribute(9, "aria-label", "会员购买历史");
        builder.AddAttribute(10, CssScope);

        // 标题栏
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "mh-header");
        builder.AddAttribute(13, CssScope);

        builder.OpenElement(14, "h3");
        builder.AddAttribute(15, "class", "mh-title");
        builder.AddAttribute(16, CssScope);
        builder.AddMarkupContent(17, "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-blue)\" stroke-width=\"2\" b-awlslpq2g7><path d=\"M20 21v-2a4 4 0 00-4-4H8a4 4 0 00-4 4v2\" b-awlslpq2g7></path>\n                        <circle cx=\"12\" cy=\"7\" r=\"4\" b-awlslpq2g7></circle></svg>\n                    ");
        // AddContent HTML-encodes the name, unlike the AddMarkupContent strings around it.
        builder.AddContent(18, MemberName);
        builder.AddMarkupContent(19, " 的购买记录\n                    ");
        builder.OpenElement(20, "span");
        builder.AddAttribute(21, "class", "mh-count");
        builder.AddAttribute(22, CssScope);
        // Orders is null while loading, so the count reads 0 then.
        builder.AddContent(23, Orders?.Count ?? 0);
        builder.AddMarkupContent(24, " 笔");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(25, "\n                ");
        builder.OpenElement(26, "button");
        builder.AddAttribute(27, "class", "mh-close-btn");
        builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
        builder.AddAttribute(29, "aria-label", "关闭");
        builder.AddAttribute(30, CssScope);
        builder.AddMarkupContent(31, "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" b-awlslpq2g7><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\" b-awlslpq2g7></line>\n                        <line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\" b-awlslpq2g7></line></svg>");
        builder.CloseElement();
        builder.CloseElement();

        // 汇总
        if (Orders != null && Orders.Count > 0)
        {
            // The summary appears only when at least one order is loaded.
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "mh-summary");
            builder.AddAttribute(34, CssScope);

            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "mh-stat");
            builder.AddAttribute(37, CssScope);
            builder.OpenElement(38, "span");
            builder.AddAttribute(39, "class", "mh-stat-val");
            builder.AddAttribute(40, CssScope);
            builder.AddContent(41, Orders.Count);
            builder.CloseElement();
            builder.AddMarkupContent(42, "\n                        ");
            builder.AddMarkupContent(43, "<span class=\"mh-stat-label\" b-awlslpq2g7>订单</span>");
            builder.CloseElement();

            builder.AddMarkupContent(44, "\n                    ");
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "mh-stat");
            builder.AddAttribute(47, CssScope);
            builder.OpenElement(48, "span");
            builder.AddAttribute(49, "class", "mh-stat-val");
            builder.AddAttribute(50, CssScope);
            // Sums each order's reported product-type count, not the rows actually loaded into
            // Items.
            builder.AddContent(51, Orders.Sum(o => o.ItemCount));
            builder.CloseElement();
            builder.AddMarkupContent(52, "\n                        ");
            builder.AddMarkupContent(53, "<span class=\"mh-stat-label\" b-awlslpq2g7>品种</span>");
            builder.CloseElement();

            builder.AddMarkupContent(54, "\n                    ");
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "mh-stat");
            builder.AddAttribute(57, CssScope);
            builder.OpenElement(58, "span");
            builder.AddAttribute(59, "class", "mh-stat-val");
            builder.AddAttribute(60, CssScope);
            builder.AddMarkupContent(61, "¥");
            // N0 rounds to whole units with culture group separators, for example 12345.6 becomes
            // 12,346.
            builder.AddContent(62, Orders.Sum(o => o.TotalAmount).ToString("N0"));
            builder.CloseElement();
            builder.AddMarkupContent(63, "\n                        ");
            builder.AddMarkupContent(64, "<span class=\"mh-stat-label\" b-awlslpq2g7>累计</span>");
            builder.CloseElement();

            builder.CloseElement();
        }

        // 列表
        builder.OpenElement(65, "div");
        builder.AddAttribute(66, "class", "mh-body");
        builder.AddAttribute(67, CssScope);

        // Loading is checked first; because LoadHistory nulls Orders when it starts, the spinner
        // shows instead of the previous member's list.
        if (Loading)
        {
            builder.AddMarkupContent(68, "<div class=\"mh-loading\" b-awlslpq2g7><div class=\"mh-spinner\" b-awlslpq2g7></div>\n                        <span b-awlslpq2g7>加载中...</span></div>");
        }
        else if (Orders == null || Orders.Count == 0)
        {
            // Also reached after a failed load, which sets Orders to an empty list.
            builder.AddMarkupContent(69, "<div class=\"mh-empty\" b-awlslpq2g7><svg width=\"48\" height=\"48\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-text-muted)\" stroke-width=\"1.5\" b-awlslpq2g7><path d=\"M6 2L3 6v14a2 2 0 002 2h14a2 2 0 002-2V6l-3-4z\" b-awlslpq2g7></path>\n                            <line x1=\"3\" y1=\"6\" x2=\"21\" y2=\"6\" b-awlslpq2g7></line>\n                            <path d=\"M16 10a4 4 0 01-8 0\" b-awlslpq2g7></path></svg>\n                        <span b-awlslpq2g7>暂无购买记录</span></div>");
        }
        else
        {
            foreach (var order in Orders)
            {
                builder.OpenElement(70, "div");
                builder.AddAttribute(71, "class", "mh-order-card");
                builder.AddAttribute(72, CssScope);
                // Keys each card by order number so the diff keeps card elements matched to
                // orders. Blazor throws if two cards share a key.
                builder.SetKey(order.OrderNo);

                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class", "mh-order-head");
                builder.AddAttribute(75, CssScope);

                builder.OpenElement(76, "div");
                builder.AddAttribute(77, "class", "mh-order-info");
                builder.AddAttribute(78, CssScope);
                builder.OpenElement(79, "span");
                builder.AddAttribute(80, "class", "mh-order-time");
                builder.AddAttribute(81, CssScope);
                // Month, day and time only; the year is not shown.
                builder.AddContent(82, order.OrderTime.ToString("MM-dd HH:mm"));
                builder.CloseElement();
                builder.AddMarkupContent(83, "\n                                    ");
                builder.OpenElement(84, "span");
                builder.AddAttribute(85, "class", "mh-order-no");
                builder.AddAttribute(86, CssScope);
                builder.AddContent(87, order.OrderNo);
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(88, "\n                                ");
                builder.OpenElement(89, "div");
                builder.AddAttribute(90, "class", "mh-order-right");
                builder.AddAttribute(91, CssScope);
                builder.OpenElement(92, "span");
                builder.AddAttribute(93, "class", "mh-order-amount");
                builder.AddAttribute(94, CssScope);
                builder.AddMarkupContent(95, "¥");
                builder.AddContent(96, order.TotalAmount.ToString("N2"));
                builder.CloseElement();
                builder.AddMarkupContent(97, "\n                                    ");

                // Only the card whose order is being reordered gets a disabled button and a
                // spinner.
                var isReordering = ReorderingNo == order.OrderNo;
                builder.OpenElement(98, "button");
                builder.AddAttribute(99, "class", "mh-reorder-btn");
                // The lambda captures the foreach variable, which is a fresh variable each
                // iteration, so each button reorders its own order.
                builder.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnReorderClick(order)));
                builder.AddAttribute(101, "title", "再购此订单所有商品");
                // Other cards' buttons stay enabled while a reorder runs, but OnReorderClick
                // returns early for them.
                builder.AddAttribute(102, "disabled", isReordering);
                builder.AddAttribute(103, CssScope);
                if (isReordering)
                {
                    builder.AddMarkupContent(104, "<div class=\"mh-btn-spinner\" b-awlslpq2g7></div>");
                }
                else
                {
                    builder.AddMarkupContent(105, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" b-awlslpq2g7><polyline points=\"23 4 23 10 17 10\" b-awlslpq2g7></polyline>\n                                                <path d=\"M20.49 15a9 9 0 11-2.12-9.36L23 10\" b-awlslpq2g7></path></svg>\n                                            ");
                    builder.AddMarkupContent(106, "<span b-awlslpq2g7>再购</span>");
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(107, "\n                            ");
                builder.OpenElement(108, "div");
                builder.AddAttribute(109, "class", "mh-order-items");
                builder.AddAttribute(110, CssScope);
                foreach (var item in order.Items)
                {
                    builder.OpenElement(111, "div");
                    builder.AddAttribute(112, "class", "mh-item-row");
                    builder.AddAttribute(113, CssScope);

                    builder.OpenElement(114, "span");
                    builder.AddAttribute(115, "class", "mh-item-name");
                    builder.AddAttribute(116, "title", item.GoodName + " " + item.Spec);
                    builder.AddAttribute(117, CssScope);
                    // Names are cut to 12 characters and specs to 6; the title attribute keeps the
                    // untruncated name and spec.
                    builder.AddContent(118, TruncateName(item.GoodName, 12));
                    builder.CloseElement();

                    builder.AddMarkupContent(119, "\n                                        ");
                    builder.OpenElement(120, "span");
                    builder.AddAttribute(121, "class", "mh-item-spec");
                    builder.AddAttribute(122, CssScope);
                    builder.AddContent(123, TruncateName(item.Spec, 6));
                    builder.CloseElement();

                    builder.AddMarkupContent(124, "\n                                        ");
                    builder.OpenElement(125, "span");
                    builder.AddAttribute(126, "class", "mh-item-qty");
                    builder.AddAttribute(127, CssScope);
                    builder.AddMarkupContent(128, "×");
                    builder.AddContent(129, item.Quantity);
                    builder.CloseElement();

                    builder.AddMarkupContent(130, "\n                                        ");
                    builder.OpenElement(131, "span");
                    builder.AddAttribute(132, "class", "mh-item-amt");
                    builder.AddAttribute(133, CssScope);
                    builder.AddMarkupContent(134, "¥");
                    builder.AddContent(135, item.Amount.ToString("N2"));
                    builder.CloseElement();

                    builder.CloseElement();
                }
                // Items may hold fewer rows than ItemCount. For example, ItemCount 5 with 3 rows
                // renders "...还有 2 种商品".
                if (order.ItemCount > order.Items.Count)
                {
                    builder.OpenElement(136, "div");
                    builder.AddAttribute(137, "class", "mh-item-more");
                    builder.AddAttribute(138, CssScope);
                    builder.AddMarkupContent(139, "...还有 ");
                    builder.AddContent(140, order.ItemCount - order.Items.Count);
                    builder.AddMarkupContent(141, " 种商品");
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
            }
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    // ══════════════════════════════════════════════
    //  生命周期
    // ══════════════════════════════════════════════

    protected override async Task OnParametersSetAsync()
    {
        // 弹窗打开且会员号变化时重新加载
        if (Visible && !string.IsNullOrEmpty(MemberNo) && MemberNo != LastMemberNo)
        {
            // Set before awaiting, so a parameter update that arrives during the load with the
            // same member does not start a second load.
            LastMemberNo = MemberNo;
            await LoadHistory();
        }
        else if (!Visible)
        {
            // Forgetting the member on close means reopening always fetches fresh data.
            LastMemberNo = null;
        }
    }

    private async Task LoadHistory()
    {
        // Claims a version number; any later load raises LoadVersion and turns this load's results
        // stale.
        var loadId = ++LoadVersion;
        // MemberNo is captured now so the query uses the member that started this load even if the
        // parameter changes mid-await.
        var memberNo = MemberNo;
        Loading = true;
        // Clearing the list immediately prevents the previous member's orders from showing under
        // the new name.
        Orders = null;
        // RenderVersion must change before StateHasChanged, otherwise ShouldRender returns false
        // and the spinner never appears.
        RenderVersion++;
        StateHasChanged();

        try
        {
            // DAL and tenant are copied to locals before Task.Run so the worker thread does not
            // read component properties. MemberNo is copied before the load starts.
            var tradeHomeDal = TradeHomeDal;
            var tenantId = CurrentUser.TenantId;
            // Task.Run moves the synchronous query off the render thread; the 10 limits the
            // history to ten orders.
            var result = await Task.Run(() =>
                tradeHomeDal.GetMemberOrderHistory(tenantId, memberNo, 10));
            // A stale load discards its result, so a slow query for an earlier member cannot
            // overwrite a newer one.
            if (loadId == LoadVersion) Orders = result;
        }
        catch
        {
            // Errors are swallowed; the latest load shows the empty state instead.
            if (loadId == LoadVersion) Orders = new();
        }
        finally
        {
            // Only the latest load clears the spinner, while every load forces one more render so
            // a finished stale load stays invisible.
            if (loadId == LoadVersion) Loading = false;
            RenderVersion++;
            StateHasChanged();
        }
    }

    // ══════════════════════════════════════════════
    //  再次购买
    // ══════════════════════════════════════════════

    private async Task OnReorderClick(PosMemberOrderDto order)
    {
        // Ignores clicks while any reorder is still in progress, including clicks on other orders.
        if (ReorderingNo != null) return; // 防重复
        ReorderingNo = order.OrderNo;
        RenderVersion++;
        StateHasChanged();

        try
        {
            // 将订单中商品编码列表传给父组件
            var goodCodes = order.Items.Select(i => i.GoodCode).Where(c => !string.IsNullOrEmpty(c)).ToList();
            // An order with no usable codes never calls the parent, but the finally block still
            // resets the button.
            if (goodCodes.Count > 0)
                await OnReorder.InvokeAsync(goodCodes);
        }
        finally
        {
            // Running in finally re-enables the button even if the parent's callback throws.
            ReorderingNo = null;
            RenderVersion++;
            StateHasChanged();
        }
    }

    // ══════════════════════════════════════════════
    //  关闭
    // ══════════════════════════════════════════════

    private async Task OnCloseClick()
    {
        // Only notifies the parent; visibility stays as it is until the parent changes it.
        await OnClose.InvokeAsync();
    }

    // ══════════════════════════════════════════════
    //  辅助方法
    // ══════════════════════════════════════════════

    private string TruncateName(string name, int max)
    {
        // Null or empty text renders as an empty string.
        if (string.IsNullOrEmpty(name)) return "";
        // Keeps max minus one characters plus an ellipsis. For example, with max 6, "ABCDEFGH"
        // becomes "ABCDE…", six characters in total.
        return name.Length <= max ? name : name[..(max - 1)] + "…";
    }

    /// <summary>
    /// Skips renders triggered by a parent re-render with unchanged inputs. A change to MemberName
    /// alone does not pass this check, so it appears only once something else also changes.
    /// </summary>
    protected override bool ShouldRender()
    {
        if (Visible != PrevVisible ||
            MemberNo != PrevMemberNo ||
            RenderVersion != PrevRenderVersion)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Snapshots of the inputs as of the last completed render, compared in ShouldRender.
    /// </summary>
    private bool PrevVisible;
    private string? PrevMemberNo;

    /// <summary>
    /// Recording after each render means the next ShouldRender sees only changes made since that
    /// render.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        PrevVisible = Visible;
        PrevMemberNo = MemberNo;
        PrevRenderVersion = RenderVersion;
    }

}
