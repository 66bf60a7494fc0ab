/*
 * Draws the current sale's lines as a table, one row per SaleListDto, with badges, prices, stock
 * warnings and trace-code state. When the list is empty it shows a hint plus the caller's
 * ChildContent instead. The component holds none of the sale's data: every click, edit and removal
 * goes back to the parent through an EventCallback carrying the row index or the typed text, and
 * the parent sends back new parameters. Whether a new parameter set redraws at all is decided by
 * ShouldRender, which compares seven values against a snapshot. While a quantity or price is being
 * edited, the text lives in vEditQty or vEditPrice until Enter or blur commits it, and
 * OnAfterRenderAsync keeps the input focused.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components;

public class PosProductGrid : ComponentBase
{
    // 样式隔离作用域标识
    private const string CssScope = "b-83zr70xc67";

    // 编辑态输入框引用
    private ElementReference QtyInputRef;
    private ElementReference PriceInputRef;
    // -1: the first render does not pass through ShouldRender, so nothing of it is in the snapshot (PosMain's first
    // render still shows the finished sale's lines while it starts the next one).
    private int SnapItemCount = -1;
    /// <summary>
    /// The Snap fields copy the parameters that ShouldRender checks. They are written only when a
    /// change is found, so they always hold the values of the last accepted render.
    /// </summary>
    private int SnapSelectedIndex = -1;
    private bool SnapIsEditingQty;
    private bool SnapIsEditingPrice;
    private bool SnapHasMember;
    private bool SnapKbdNav;
    /// <summary>
    /// A line's price, quantity or stock can change while the count stays the same. The parent
    /// signals such in-place edits only by changing DataVersion.
    /// </summary>
    private int SnapDataVersion;

    /// <summary>
    /// The parent owns this list, and row indexes passed to the callbacks refer to its positions.
    /// Adding or removing a line changes Count, which ShouldRender sees. Changing a line in place
    /// needs a DataVersion change as well.
    /// </summary>
    [Parameter] public List<SaleListDto> Items { get; set; } = new List<SaleListDto>();
    /// <summary>
    /// Use -1 for no selection, since no row index equals it.
    /// </summary>
    [Parameter] public int SelectedIndex { get; set; } = -1;
    [Parameter] public bool HasMember { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }
    /// <summary>
    /// The quantity editor appears only when this is true and the row is the selected one and is
    /// not a gift row. IsEditingPrice works the same way for the price editor.
    /// </summary>
    [Parameter] public bool IsEditingQty { get; set; }
    [Parameter] public bool IsEditingPrice { get; set; }
    [Parameter] public EventCallback<int> OnRowClick { get; set; }
    [Parameter] public EventCallback<int> OnStartEditQty { get; set; }
    [Parameter] public EventCallback<int> OnStartEditPrice { get; set; }
    [Parameter] public EventCallback<int> OnIncrementQty { get; set; }
    [Parameter] public EventCallback<int> OnDecrementQty { get; set; }
    [Parameter] public EventCallback<int> OnRemoveItem { get; set; }
    /// <summary>
    /// Gets the raw input text, such as "3" or an empty string. Parsing and validating it is left
    /// to the parent.
    /// </summary>
    [Parameter] public EventCallback<string> OnQtyCommit { get; set; }
    [Parameter] public EventCallback<string> OnPriceCommit { get; set; }
    [Parameter] public EventCallback OnEditCancel { get; set; }
    [Parameter] public EventCallback<int> OnDosageHint { get; set; }
    [Parameter] public EventCallback<int> OnScanTraceCode { get; set; }
    /// <summary>
    /// Adds the kbd-nav class, but only to the selected row.
    /// </summary>
    [Parameter] public bool KeyboardNavigated { get; set; }
    [Parameter] public int DataVersion { get; set; }

    // 编辑态本地缓冲
    [Parameter] public string vEditQty { get; set; } = "1";
    [Parameter] public string vEditPrice { get; set; } = "0.00";

    /// <summary>
    /// Sequence numbers are fixed per source position, and Blazor's diff relies on that. In the row
    /// loop, every row reuses 17–258, and each conditional branch has its own range. Any new
    /// element needs a new literal number, not a computed one.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The empty state is the only place ChildContent is drawn. Once there is at least one
        // line, the table replaces it.
        if (Items.Count == 0)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "pos-empty-state pos-animate-in");
            __builder.AddAttribute(2, CssScope);
            __builder.AddMarkupContent(3, $"<div class=\"pos-empty-hint\" {CssScope}><p {CssScope}>扫码或搜索商品开始收银</p></div> ");
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "pos-empty-extra");
            __builder.AddAttribute(6, CssScope);
            __builder.AddContent(7, ChildContent);
            __builder.CloseElement();
            __builder.CloseElement();
            return;
        }

        __builder.OpenElement(8, "table");
        __builder.AddAttribute(9, "class", "pos-table");
        __builder.AddAttribute(10, "role", "list");
        __builder.AddAttribute(11, "aria-label", "商品明细列表");
        __builder.AddAttribute(12, CssScope);
        __builder.AddMarkupContent(13,
            $"<colgroup {CssScope}>" +
            $"<col class=\"col-seq\" {CssScope}>" +
            $"<col class=\"col-product\" {CssScope}>" +
            $"<col class=\"col-batch\" {CssScope}>" +
            $"<col class=\"col-qty\" {CssScope}>" +
            $"<col class=\"col-sale-price\" {CssScope}>" +
            $"<col class=\"col-actual-price\" {CssScope}>" +
            $"<col class=\"col-amount\" {CssScope}>" +
            $"<col class=\"col-yb-trace\" {CssScope}>" +
            $"<col class=\"col-actions\" {CssScope}>" +
            "</colgroup>");
        __builder.AddMarkupContent(14,
            $"<thead {CssScope}><tr {CssScope}>" +
            $"<th class=\"th-center\" {CssScope}>#</th>" +
            $"<th {CssScope}>商品信息</th>" +
            $"<th {CssScope}>批号/效期</th>" +
            $"<th class=\"th-center\" {CssScope}>数量</th>" +
            $"<th class=\"th-center\" {CssScope}>销售单价</th>" +
            $"<th class=\"th-center\" {CssScope}>实际单价</th>" +
            $"<th class=\"th-center\" {CssScope}>合计金额</th>" +
            $"<th {CssScope}>医保/追溯码</th>" +
            $"<th class=\"th-center\" {CssScope}>操作</th>" +
            "</tr></thead>");
        __builder.OpenElement(15, "tbody");
        __builder.AddAttribute(16, CssScope);

        for (var idx = 0; idx < Items.Count; idx++)
        {
            // The per-iteration copy matters because a for-loop variable is shared by all
            // iterations. A lambda capturing idx directly would see its final value, Items.Count,
            // so every click would report an index one past the end.
            var rowIndex = idx;
            var item = Items[rowIndex];
            // TimeSpan.Days truncates toward zero. An expiry 12 hours ago gives -0.5 days, so Days
            // is 0: not expired, near expiry, and shown as "D-0". An expiry 90.9 days ahead gives
            // 90, which is still near; 91 days is not. A default (MinValue) date gives a very
            // large negative number and counts as expired here, while the batch column below hides
            // that date.
            var daysToExpiry = (item.UsefulDate - DateTime.Now).Days;
            var isNearExpiry = daysToExpiry >= 0 && daysToExpiry <= 90;
            var isExpired = daysToExpiry < 0;
            var isSelected = rowIndex == SelectedIndex;
            // Gift rows are marked by the session service. They get a read-only quantity, a fixed
            // ¥0.00 price and no action buttons.
            var isGiftRow = PosSaleSessionService.IsGiftRow(item);
            var hasPromoDiscount = !string.IsNullOrWhiteSpace(item.PromotionTagText);
            // The member-price flag needs both a member on the sale and an actual price below the
            // list price. For example, Price 8.50 against SalePrice 10.00 sets it. It is not set
            // when there is no member, even at a lower price.
            var hasMemberPrice = HasMember && item.Price < item.SalePrice;

            // 药品类型徽章
            var drugBadge = GetDrugTypeBadge(item);
            var lowStockInfo = GetLowStockInfo(item);

            // 医保状态
            var isMedicalInsurance = !string.IsNullOrEmpty(item.MedicalInsuranceCode);
            var ybCode = item.MedicalInsuranceCode ?? string.Empty;

            // 药品扫码级别判定
            var isDrugGood = item.GoodType is GoodsType.药品 or GoodsType.处方药 or GoodsType.非处方药 or GoodsType.精药;
            // The trace code is taken out of the line's Remark text. It stays empty when none is
            // there, which drives the 缺码 badge and the rescan button below.
            var traceCode = PosSaleSessionService.ExtractTraceCode(item.Remark);

            __builder.OpenElement(17, "tr");
            // Flags that are false leave blank entries in the class string, which browsers ignore.
            // Expired takes priority over near-expiry, so at most one of the two classes appears.
            __builder.AddAttribute(18, "class", $"{(isSelected ? "selected" : "")} {(isSelected && KeyboardNavigated ? "kbd-nav" : "")} {(isExpired ? "expired" : isNearExpiry ? "near-expiry" : "")} {(isGiftRow ? "is-gift-row" : "")}");
            __builder.AddAttribute(19, "role", "listitem");
            __builder.AddAttribute(20, "aria-selected", isSelected);
            // Row clicks report the index, not the item. The qty, actual-price and actions cells
            // stop click propagation, so clicks inside them never also select the row.
            __builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRowClick.InvokeAsync(rowIndex)));
            __builder.AddAttribute(22, CssScope);
            // Keying by Id lets the diff match rows by line rather than by position. Removing a
            // middle line then moves the remaining rows' elements instead of rewriting each row,
            // which keeps focus and input state attached to the right line. Ids must be unique
            // within Items.
            __builder.SetKey(item.Id);

            // #序号列
            __builder.OpenElement(23, "td");
            __builder.AddAttribute(24, "class", "td-seq");
            __builder.AddAttribute(25, CssScope);
            __builder.AddContent(26, rowIndex + 1);
            __builder.CloseElement();
            __builder.AddMarkupContent(27, " ");

            // 商品列：两行结构
            __builder.OpenElement(28, "td");
            __builder.AddAttribute(29, "class", "td-product");
            __builder.AddAttribute(30, CssScope);
            __builder.OpenElement(31, "div");
            __builder.AddAttribute(32, "class", "product-cell");
            __builder.AddAttribute(33, CssScope);
            __builder.OpenElement(34, "div");
            __builder.AddAttribute(35, "class", "product-name-line");
            __builder.AddAttribute(36, CssScope);
            if (!string.IsNullOrEmpty(item.GoodCode))
            {
                __builder.OpenElement(37, "span");
                __builder.AddAttribute(38, "class", "meta-code");
                __builder.AddAttribute(39, "title", "商品编码 " + item.GoodCode);
                __builder.AddAttribute(40, CssScope);
                __builder.AddContent(41, item.GoodCode);
                __builder.CloseElement();
            }
            if (hasPromoDiscount)
            {
                __builder.OpenElement(42, "span");
                // GetPromoTagCss may return an empty string, which leaves only the base promo-tag
                // class.
                __builder.AddAttribute(43, "class", "promo-tag " + GetPromoTagCss(item.PromotionTagType));
                __builder.AddAttribute(44, CssScope);
                __builder.AddContent(45, item.PromotionTagText);
                __builder.CloseElement();
            }
            // Item1 is the badge text. It is non-empty only when the resolver produced a CSS type,
            // so text and class always come as a pair.
            if (!string.IsNullOrEmpty(drugBadge.Item1))
            {
                __builder.OpenElement(46, "span");
                __builder.AddAttribute(47, "class", "drug-badge " + drugBadge.Item2);
                __builder.AddAttribute(48, CssScope);
                __builder.AddContent(49, drugBadge.Item1);
                __builder.CloseElement();
            }
            __builder.OpenElement(50, "span");
            __builder.AddAttribute(51, "class", "item-name-text");
            __builder.AddAttribute(52, "title", item.GoodName);
            __builder.AddAttribute(53, CssScope);
            __builder.AddContent(54, item.GoodName);
            __builder.CloseElement();
            if (isExpired)
            {
                __builder.AddMarkupContent(55, $"<span class=\"expiry-badge expired\" {CssScope}>已过期</span>");
            }
            else if (isNearExpiry)
            {
                __builder.OpenElement(56, "span");
                __builder.AddAttribute(57, "class", "expiry-badge near");
                __builder.AddAttribute(58, "title", "有效期至 " + item.UsefulDate.ToString("yyyy-MM-dd"));
                __builder.AddAttribute(59, CssScope);
                // These two AddContent calls render as "D-" followed by the day count, for example
                // "D-45". A count of 0 shows "D-0".
                __builder.AddContent(60, "D-");
                __builder.AddContent(61, daysToExpiry);
                __builder.CloseElement();
            }
            if (item.IsChaiLing)
            {
                __builder.AddMarkupContent(62, $"<span class=\"split-badge\" {CssScope}>拆零</span>");
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(63, " ");
            __builder.OpenElement(64, "div");
            __builder.AddAttribute(65, "class", "product-meta-line");
            __builder.AddAttribute(66, CssScope);
            __builder.OpenElement(67, "span");
            __builder.AddAttribute(68, "class", "meta-spec");
            __builder.AddAttribute(69, "title", item.Spec);
            __builder.AddAttribute(70, CssScope);
            __builder.AddContent(71, item.Spec);
            // Split-sale (拆零) lines append the trading unit to the spec, for example "10片/盒"
            // followed by "/片" when TradingUnit is "片".
            __builder.AddContent(72, item.IsChaiLing ? $"/{item.TradingUnit}" : "");
            __builder.CloseElement();
            if (!string.IsNullOrEmpty(item.Factory))
            {
                __builder.AddMarkupContent(73, $"<span class=\"meta-divider\" {CssScope}>·</span> ");
                __builder.OpenElement(74, "span");
                __builder.AddAttribute(75, "class", "meta-factory");
                __builder.AddAttribute(76, "title", item.Factory);
                __builder.AddAttribute(77, CssScope);
                __builder.AddContent(78, TruncateFactory(item.Factory));
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(79, " ");

            // 批号/效期列（位于商品与数量之间）
            __builder.OpenElement(80, "td");
            __builder.AddAttribute(81, "class", "td-batch");
            __builder.AddAttribute(82, CssScope);
            __builder.OpenElement(83, "div");
            __builder.AddAttribute(84, "class", "batch-cell");
            __builder.AddAttribute(85, CssScope);
            if (!string.IsNullOrEmpty(item.BatchNo))
            {
                __builder.OpenElement(86, "span");
                __builder.AddAttribute(87, "class", "batch-no");
                __builder.AddAttribute(88, CssScope);
                __builder.AddContent(89, item.BatchNo);
                __builder.CloseElement();
            }
            else
            {
                __builder.AddMarkupContent(90, $"<span class=\"batch-empty\" {CssScope}>—</span>");
            }
            // A default date is treated as unset, so no date is shown. The expiry badge in the
            // product cell still treats the same row as expired.
            if (item.UsefulDate > DateTime.MinValue)
            {
                __builder.OpenElement(91, "span");
                __builder.AddAttribute(92, "class", "batch-expiry " + (isExpired ? "batch-expiry-expired" : isNearExpiry ? "batch-expiry-near" : ""));
                __builder.AddAttribute(93, CssScope);
                __builder.AddContent(94, item.UsefulDate.ToString("yyyy-MM-dd"));
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(95, " ");

            // 数量列
            __builder.OpenElement(96, "td");
            __builder.AddAttribute(97, "class", "td-qty");
            // This stops propagation, so clicks on the stepper buttons or the value do not reach
            // the row's OnRowClick.
            __builder.AddEventStopPropagationAttribute(98, "onclick", true);
            __builder.AddAttribute(99, CssScope);
            if (isGiftRow)
            {
                __builder.OpenElement(100, "span");
                __builder.AddAttribute(101, "class", "qty-value qty-readonly");
                __builder.AddAttribute(102, "title", "赠品数量由促销规则自动计算");
                __builder.AddAttribute(103, CssScope);
                __builder.AddContent(104, item.Quantity);
                __builder.CloseElement();
            }
            else if (isSelected && IsEditingQty)
            {
                __builder.OpenElement(105, "input");
                __builder.AddAttribute(106, "type", "number");
                __builder.AddAttribute(107, "class", "pos-inline-input pos-qty-input");
                // The input starts from vEditQty. OnQtyInput then keeps the buffer in step with
                // each keystroke. Those keystrokes change no snapshot value, so ShouldRender
                // rejects the redraw they would cause, and the browser keeps the typed text as is.
                __builder.AddAttribute(108, "value", vEditQty);
                __builder.AddAttribute(109, "min", "1");
                __builder.AddAttribute(110, "step", "1");
                __builder.AddAttribute(111, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnQtyInput));
                __builder.AddAttribute(112, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnQtyBlur));
                __builder.AddAttribute(113, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnQtyKeyDown));
                __builder.AddAttribute(114, "autocomplete", "new-password");
                __builder.AddAttribute(115, CssScope);
                // The reference is refreshed on every render that includes this input.
                // OnAfterRenderAsync depends on it to move focus here.
                __builder.AddElementReferenceCapture(116, reference => QtyInputRef = reference);
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(117, "div");
                __builder.AddAttribute(118, "class", "qty-stepper");
                __builder.AddAttribute(119, "role", "group");
                __builder.AddAttribute(120, "aria-label", "数量调整");
                __builder.AddAttribute(121, CssScope);
                __builder.OpenElement(122, "button");
                __builder.AddAttribute(123, "class", "qty-btn qty-minus");
                // The minus and plus buttons only report the row index. Whether a quantity may go
                // below 1 is decided by the parent, because the stepper has no lower bound of its
                // own.
                __builder.AddAttribute(124, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDecrementQty.InvokeAsync(rowIndex)));
                __builder.AddAttribute(125, "tabindex", "-1");
                __builder.AddAttribute(126, CssScope);
                __builder.AddMarkupContent(127, "−");
                __builder.CloseElement();
                __builder.AddMarkupContent(128, " ");
                __builder.OpenElement(129, "span");
                __builder.AddAttribute(130, "class", "qty-value");
                // Clicking the number asks the parent to begin editing. The input appears only
                // after the parent sets IsEditingQty and this row is the selected one.
                __builder.AddAttribute(131, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnStartEditQty.InvokeAsync(rowIndex)));
                __builder.AddAttribute(132, "role", "button");
                __builder.AddAttribute(133, "tabindex", "-1");
                __builder.AddAttribute(134, CssScope);
                __builder.AddContent(135, item.Quantity);
                __builder.CloseElement();
                __builder.AddMarkupContent(136, " ");
                __builder.OpenElement(137, "button");
                __builder.AddAttribute(138, "class", "qty-btn qty-plus");
                __builder.AddAttribute(139, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnIncrementQty.InvokeAsync(rowIndex)));
                __builder.AddAttribute(140, "tabindex", "-1");
                __builder.AddAttribute(141, CssScope);
                __builder.AddContent(142, "+");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(143, " ");

            // 销售单价列（只读，批发价，跟随批次）
            __builder.OpenElement(144, "td");
            __builder.AddAttribute(145, "class", "td-sale-price");
            __builder.AddAttribute(146, CssScope);
            __builder.OpenElement(147, "span");
            __builder.AddAttribute(148, "class", "sale-price-value");
            __builder.AddAttribute(149, CssScope);
            __builder.AddMarkupContent(150, "¥");
            // "N2" formats with two decimals and group separators under the current culture, for
            // example 1234.5 shown as "1,234.50".
            __builder.AddContent(151, item.SalePrice.ToString("N2"));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(152, " ");

            // 实际单价列（可编辑，常态为数字可点击进入编辑）
            __builder.OpenElement(153, "td");
            __builder.AddAttribute(154, "class", "td-actual-price");
            __builder.AddEventStopPropagationAttribute(155, "onclick", true);
            __builder.AddAttribute(156, CssScope);
            if (isGiftRow)
            {
                // Gift rows always show ¥0.00 whatever item.Price holds, and they have no click
                // handler, so their price cannot be opened for editing.
                __builder.AddMarkupContent(157, $"<span class=\"actual-price-display has-promo\" title=\"赠品 0 元，不可改价\" {CssScope}><span class=\"price-current\" {CssScope}>¥0.00</span></span>");
            }
            else if (isSelected && IsEditingPrice)
            {
                __builder.OpenElement(158, "input");
                __builder.AddAttribute(159, "type", "number");
                __builder.AddAttribute(160, "class", "pos-inline-input pos-price-input");
                __builder.AddAttribute(161, "value", vEditPrice);
                __builder.AddAttribute(162, "step", "0.01");
                __builder.AddAttribute(163, "min", "0");
                __builder.AddAttribute(164, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPriceInput));
                __builder.AddAttribute(165, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnPriceBlur));
                __builder.AddAttribute(166, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnPriceKeyDown));
                __builder.AddAttribute(167, "autocomplete", "new-password");
                __builder.AddAttribute(168, CssScope);
                __builder.AddElementReferenceCapture(169, reference => PriceInputRef = reference);
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(170, "span");
                __builder.AddAttribute(171, "class", $"actual-price-display {(hasPromoDiscount ? "has-promo" : "")} {(hasMemberPrice ? "has-member" : "")}");
                __builder.AddAttribute(172, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnStartEditPrice.InvokeAsync(rowIndex)));
                __builder.AddAttribute(173, CssScope);
                __builder.OpenElement(174, "span");
                __builder.AddAttribute(175, "class", "price-current");
                __builder.AddAttribute(176, CssScope);
                __builder.AddMarkupContent(177, "¥");
                __builder.AddContent(178, item.Price.ToString("N2"));
                __builder.CloseElement();
                // When a promotion applies, only the promo styling shows. The 会员 tag appears only
                // for a member price with no promotion.
                if (hasMemberPrice && !hasPromoDiscount)
                {
                    __builder.AddMarkupContent(179, $"<span class=\"member-price-tag\" {CssScope}>会员</span>");
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(180, " ");

            // 合计金额列（含低库存徽章）
            __builder.OpenElement(181, "td");
            __builder.AddAttribute(182, "class", "td-amount");
            __builder.AddAttribute(183, CssScope);
            __builder.OpenElement(184, "div");
            __builder.AddAttribute(185, "class", "amount-cell");
            __builder.AddAttribute(186, CssScope);
            __builder.OpenElement(187, "span");
            __builder.AddAttribute(188, "class", "amount-value");
            __builder.AddAttribute(189, CssScope);
            __builder.AddMarkupContent(190, "¥");
            __builder.AddContent(191, item.TotalAmt.ToString("N2"));
            __builder.CloseElement();
            // The tuple fields are flag, badge text, CSS class and tooltip, in that order, as
            // built by GetLowStockInfo.
            if (lowStockInfo.Item1)
            {
                __builder.OpenElement(192, "span");
                __builder.AddAttribute(193, "class", "low-stock-badge " + lowStockInfo.Item3);
                __builder.AddAttribute(194, "title", lowStockInfo.Item4);
                __builder.AddAttribute(195, CssScope);
                __builder.AddContent(196, lowStockInfo.Item2);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(197, " ");

            // 医保/追溯码列（复标签编码单元格）
            __builder.OpenElement(198, "td");
            __builder.AddAttribute(199, "class", "td-yb-trace");
            __builder.AddAttribute(200, CssScope);
            __builder.OpenElement(201, "div");
            __builder.AddAttribute(202, "class", "yb-trace-cell");
            __builder.AddAttribute(203, CssScope);
            __builder.OpenElement(204, "div");
            __builder.AddAttribute(205, "class", "yb-trace-line");
            __builder.AddAttribute(206, CssScope);
            if (isMedicalInsurance)
            {
                __builder.AddMarkupContent(207, $"<span class=\"yb-badge yb-yes\" {CssScope}>医保</span> ");
                __builder.OpenElement(208, "span");
                __builder.AddAttribute(209, "class", "yb-code");
                __builder.AddAttribute(210, "title", ybCode);
                __builder.AddAttribute(211, CssScope);
                // The title keeps the full insurance code, and the cell shows at most 14
                // characters plus "..".
                __builder.AddContent(212, TruncateYbCode(ybCode));
                __builder.CloseElement();
            }
            else
            {
                __builder.AddMarkupContent(213, $"<span class=\"yb-badge yb-no\" {CssScope}>自费</span>");
            }
            __builder.CloseElement();
            if (!string.IsNullOrEmpty(traceCode))
            {
                __builder.OpenElement(214, "div");
                __builder.AddAttribute(215, "class", "yb-trace-line");
                __builder.AddAttribute(216, CssScope);
                __builder.OpenElement(217, "span");
                __builder.AddAttribute(218, "class", "trace-code-badge");
                __builder.AddAttribute(219, "title", "追溯码: " + traceCode);
                __builder.AddAttribute(220, CssScope);
                __builder.AddMarkupContent(221,
                    $"<svg class=\"trace-icon\" width=\"10\" height=\"10\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" aria-hidden=\"true\" {CssScope}>" +
                    $"<rect x=\"3\" y=\"3\" width=\"7\" height=\"7\" {CssScope}></rect>" +
                    $"<rect x=\"14\" y=\"3\" width=\"7\" height=\"7\" {CssScope}></rect>" +
                    $"<rect x=\"3\" y=\"14\" width=\"7\" height=\"7\" {CssScope}></rect>" +
                    $"<rect x=\"14\" y=\"14\" width=\"7\" height=\"7\" {CssScope}></rect>" +
                    "</svg> 追溯 ");
                __builder.CloseElement();
                __builder.AddMarkupContent(222, " ");
                __builder.OpenElement(223, "span");
                __builder.AddAttribute(224, "class", "trace-code-text");
                __builder.AddAttribute(225, "title", traceCode);
                __builder.AddAttribute(226, CssScope);
                __builder.AddContent(227, TruncateTraceCode(traceCode));
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else if (isDrugGood)
            {
                __builder.AddMarkupContent(228, $"<div class=\"yb-trace-line\" {CssScope}><span class=\"trace-missing-badge\" title=\"药品需录入追溯码（逢码必扫）\" {CssScope}>缺码</span></div>");
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(229, " ");

            // 操作列
            __builder.OpenElement(230, "td");
            __builder.AddAttribute(231, "class", "td-actions");
            // This stops propagation, so the delete, dosage and rescan buttons do not also fire
            // OnRowClick.
            __builder.AddEventStopPropagationAttribute(232, "onclick", true);
            __builder.AddAttribute(233, CssScope);
            if (isGiftRow)
            {
                __builder.AddMarkupContent(234, $"<span class=\"gift-row-hint\" title=\"赠品由促销自动生成，删除源商品即可移除\" {CssScope}>促销赠</span>");
            }
            else
            {
                __builder.OpenElement(235, "div");
                __builder.AddAttribute(236, "class", "action-group");
                __builder.AddAttribute(237, CssScope);
                // Only the flag decides whether the dosage button appears. The button reports just
                // the row index.
                var usageTip = GetUsageTip(item);
                if (usageTip.Item1)
                {
                    __builder.OpenElement(238, "button");
                    __builder.AddAttribute(239, "class", "pos-item-action-btn");
                    __builder.AddAttribute(240, "title", "用药提醒");
                    __builder.AddAttribute(241, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDosageHint.InvokeAsync(rowIndex)));
                    __builder.AddAttribute(242, "tabindex", "-1");
                    __builder.AddAttribute(243, CssScope);
                    __builder.AddMarkupContent(244,
                        $"<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-blue)\" stroke-width=\"2\" {CssScope}>" +
                        $"<circle cx=\"12\" cy=\"12\" r=\"10\" {CssScope}></circle>" +
                        $"<line x1=\"12\" y1=\"16\" x2=\"12\" y2=\"12\" {CssScope}></line>" +
                        $"<line x1=\"12\" y1=\"8\" x2=\"12.01\" y2=\"8\" {CssScope}></line>" +
                        "</svg>");
                    __builder.CloseElement();
                }
                // 药品一物一码：无追溯码时提供一键补扫
                if (isDrugGood && string.IsNullOrEmpty(traceCode))
                {
                    __builder.OpenElement(245, "button");
                    __builder.AddAttribute(246, "class", "pos-row-scan-trace");
                    __builder.AddAttribute(247, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnScanTraceCode.InvokeAsync(rowIndex)));
                    __builder.AddAttribute(248, "title", "补扫追溯码");
                    __builder.AddAttribute(249, "tabindex", "-1");
                    __builder.AddAttribute(250, CssScope);
                    __builder.AddMarkupContent(251,
                        $"<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" {CssScope}>" +
                        $"<rect x=\"3\" y=\"3\" width=\"7\" height=\"7\" {CssScope}></rect>" +
                        $"<rect x=\"14\" y=\"3\" width=\"7\" height=\"7\" {CssScope}></rect>" +
                        $"<rect x=\"3\" y=\"14\" width=\"7\" height=\"7\" {CssScope}></rect>" +
                        $"<rect x=\"14\" y=\"14\" width=\"7\" height=\"7\" {CssScope}></rect>" +
                        "</svg>");
                    __builder.CloseElement();
                }
                __builder.OpenElement(252, "button");
                __builder.AddAttribute(253, "class", "pos-row-delete");
                __builder.AddAttribute(254, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRemoveItem.InvokeAsync(rowIndex)));
                __builder.AddAttribute(255, "title", "删除");
                __builder.AddAttribute(256, "tabindex", "-1");
                __builder.AddAttribute(257, CssScope);
                __builder.AddMarkupContent(258,
                    $"<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" {CssScope}>" +
                    $"<line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\" {CssScope}></line>" +
                    $"<line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\" {CssScope}></line>" +
                    "</svg>");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();

            __builder.CloseElement();
        }

        // This closes tbody, and the next line closes the table opened for the non-empty case.
        __builder.CloseElement();
        __builder.CloseElement();
    }

    // ── 渲染控制 ──────────────────────────────
    protected override bool ShouldRender()
    {
        // A redraw is accepted only if one of these seven values differs from the last accepted
        // render. For example, a parent re-render that changes only vEditQty, or changes a line's
        // price without bumping DataVersion, leaves the grid as it was. OnAfterRenderAsync also
        // does not run for a rejected render.
        var changed = SnapItemCount != Items.Count
                      || SnapSelectedIndex != SelectedIndex
                      || SnapIsEditingQty != IsEditingQty
                      || SnapIsEditingPrice != IsEditingPrice
                      || SnapHasMember != HasMember
                      || SnapKbdNav != KeyboardNavigated
                      || SnapDataVersion != DataVersion;
        // The snapshot updates together with the decision to render, so the next call compares
        // against what is actually on screen.
        if (changed)
        {
            SnapItemCount = Items.Count;
            SnapSelectedIndex = SelectedIndex;
            SnapIsEditingQty = IsEditingQty;
            SnapIsEditingPrice = IsEditingPrice;
            SnapHasMember = HasMember;
            SnapKbdNav = KeyboardNavigated;
            SnapDataVersion = DataVersion;
        }
        return changed;
    }

    // ── 键盘事件处理 ──────────────────────────────
    private void OnQtyInput(ChangeEventArgs e) => vEditQty = e.Value?.ToString() ?? "1";
    private void OnPriceInput(ChangeEventArgs e) => vEditPrice = e.Value?.ToString() ?? "0";

    /// <summary>
    /// Leaving the input commits its current text just as Enter does, so clicking elsewhere saves
    /// instead of discarding.
    /// </summary>
    private async Task OnQtyBlur() => await OnQtyCommit.InvokeAsync(vEditQty);
    private async Task OnPriceBlur() => await OnPriceCommit.InvokeAsync(vEditPrice);

    private async Task OnQtyKeyDown(KeyboardEventArgs e)
    {
        // Keys other than Enter and Escape do nothing here and are left to the input. Escape sends
        // no text, and the parent decides what to restore.
        if (e.Key == "Enter") await OnQtyCommit.InvokeAsync(vEditQty);
        else if (e.Key == "Escape") await OnEditCancel.InvokeAsync();
    }

    private async Task OnPriceKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter") await OnPriceCommit.InvokeAsync(vEditPrice);
        else if (e.Key == "Escape") await OnEditCancel.InvokeAsync();
    }

    /// <summary>
    /// This runs after every accepted render, not only the first, so the editor gets focus again
    /// whenever the grid redraws during an edit. The empty catches ignore a failed focus, for
    /// example when the reference does not point at a rendered input.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (IsEditingQty)
        {
            try { await QtyInputRef.FocusAsync(); } catch { }
        }
        if (IsEditingPrice)
        {
            try { await PriceInputRef.FocusAsync(); } catch { }
        }
    }

    /// <summary>
    /// The text is trimmed first, then cut to 18 characters plus "...". A 20-character name becomes
    /// 21 characters, while one of 18 or fewer is returned trimmed but otherwise unchanged.
    /// </summary>
    private static string TruncateFactory(string? factory)
    {
        if (string.IsNullOrEmpty(factory)) return string.Empty;
        var f = factory.Trim();
        return f.Length > 18 ? f[..18] + "..." : f;
    }

    /// <summary>
    /// The cut applies only above 14 characters. A 20-character code shows its first 14 plus "..",
    /// for 16 characters in all.
    /// </summary>
    private static string TruncateYbCode(string? code)
    {
        if (string.IsNullOrEmpty(code)) return string.Empty;
        return code.Length > 14 ? code[..14] + ".." : code;
    }

    /// <summary>
    /// This follows the same rule as TruncateYbCode: more than 14 characters become the first 14
    /// plus "..".
    /// </summary>
    private static string TruncateTraceCode(string? code)
    {
        if (string.IsNullOrEmpty(code)) return string.Empty;
        return code.Length > 14 ? code[..14] + ".." : code;
    }

    /// <summary>
    /// PosCategoryBadge.Resolve decides the text and type. An empty type drops the badge entirely,
    /// even if text came back, and a type such as "X" becomes the class "drug-X".
    /// </summary>
    private static (string Text, string CssClass) GetDrugTypeBadge(SaleListDto? item)
    {
        if (item == null) return (string.Empty, string.Empty);
        // 使用统一的商品类别徽章组件逻辑
        var (text, cssType) = PosCategoryBadge.Resolve(item.GoodType, item.DrugType);
        if (!string.IsNullOrEmpty(cssType))
            return (text, $"drug-{cssType}"); // 列表用 drug-{type} 格式
        return (string.Empty, string.Empty);
    }

    /// <summary>
    /// Usage and indication texts are trimmed and joined with " | ". Whitespace-only fields are
    /// skipped, so none, one or two parts appear.
    /// </summary>
    private static (bool HasTip, string Tip) GetUsageTip(SaleListDto? item)
    {
        if (item == null) return (false, string.Empty);
        var tips = new List<string>();
        if (!string.IsNullOrWhiteSpace(item.EachDos))
            tips.Add($"用法: {item.EachDos.Trim()}");
        if (!string.IsNullOrWhiteSpace(item.EfccAtd))
            tips.Add($"适应症: {item.EfccAtd.Trim()}");

        if (tips.Count == 0) return (false, string.Empty);
        var text = string.Join(" | ", tips);
        // A joined text over 200 characters becomes its first 197 plus "...", which is exactly 200
        // characters.
        return (true, text.Length > 200 ? text[..197] + "..." : text);
    }

    private static (bool HasWarning, string Text, string CssClass, string Hint) GetLowStockInfo(SaleListDto? item)
    {
        if (item == null) return (false, string.Empty, string.Empty, string.Empty);

        // The warning looks at stock left after this sale. With StockQuantity 5 and Quantity 5,
        // remainStock is 0, which gives 缺货 (out of stock). With StockQuantity 10, Quantity 3 and
        // MinStockQuantity 8, remainStock is 7, which gives 低库存 (low stock).
        var remainStock = item.StockQuantity - item.Quantity;
        if (remainStock <= 0)
            return (true, "缺货", "low-stock-danger", $"当前库存 {item.StockQuantity}，本次售出 {item.Quantity} 后将缺货");

        // A MinStockQuantity of 0 or less turns off the low-stock tier, leaving only the
        // out-of-stock check.
        if (item.MinStockQuantity > 0 && remainStock <= item.MinStockQuantity)
            return (true, "低库存", "low-stock-warn", $"库存 {remainStock} ≤ 安全库存 {item.MinStockQuantity}，建议补货");

        return (false, string.Empty, string.Empty, string.Empty);
    }

    /// <summary>
    /// Matching is by substring and in this order, so the first match wins. A type containing both
    /// SPECIAL_PRICE and GOODS_GIFT gets promo-special. An unrecognised type gets no extra class.
    /// </summary>
    private static string GetPromoTagCss(string? promoType)
    {
        if (string.IsNullOrWhiteSpace(promoType)) return string.Empty;
        if (promoType.Contains("SPECIAL_PRICE")) return "promo-special";
        if (promoType.Contains("GOODS_REDUCE")) return "promo-reduce";
        if (promoType.Contains("GOODS_GIFT") || promoType.Contains("GIFT_ITEM")) return "promo-gift";
        if (promoType.Contains("ORDER_DISCOUNT")) return "promo-order";
        if (promoType.Contains("GOODS_COMBO")) return "promo-combo";
        return string.Empty;
    }
}
