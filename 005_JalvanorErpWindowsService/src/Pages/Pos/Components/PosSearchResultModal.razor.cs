/*
 * Renders a keyboard-driven modal dialog that lists sellable batch rows and reports the user's
 * choice, a close request, a shortage registration or a page change to the parent through
 * callbacks. BuildRenderTree draws the header, then either the empty state or the table and
 * footer, and the table rows come from GetPageItems. Paging mode is decided on each use: with
 * TotalCount above zero and an OnPageChange handler bound, the parent owns the page number through
 * PageIndex; otherwise the component slices Items itself by CurrentPage. HighlightIndex,
 * CurrentPage and the Prev fields are shared state. OnParametersSet resets them when the list or
 * page changes, OnKeyDown and mouse hover move the highlight, and OnAfterRenderAsync focuses the
 * dialog each time it opens so that key presses reach it.
 */
using System;
using System.Collections.Generic;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components
{
    /// <summary>
    /// 销售单搜索结果弹窗（支持外部受控与分页）
    /// 用于输出：当搜索匹配条数大于一时，弹出批次级列表供选择
    /// 每行表示"一个批次 + 批次价"
    /// </summary>
    public class PosSearchResultModal : ComponentBase
    {
        /// <summary>
        /// When false, BuildRenderTree emits nothing at all, so the dialog element and its ModalRef
        /// exist only while this is true.
        /// </summary>
        [Parameter] public bool Visible { set; get; }
        /// <summary>弹窗标题（默认 "选择商品"）</summary>
        [Parameter] public string Title { set; get; } = "选择商品";
        /// <summary>所有命中记录（外部分页时传第一页的数据；每行需带 BatchId / SalePrice）</summary>
        [Parameter] public List<PosSellableBatchDto> Items { set; get; }
        /// <summary>每页条数（默认 10）</summary>
        [Parameter] public int PageSize { set; get; } = 10;
        /// <summary>选中一条行时回调</summary>
        [Parameter] public EventCallback<PosSellableBatchDto> OnSelect { set; get; }
        /// <summary>关闭弹窗回调</summary>
        [Parameter] public EventCallback OnClose { set; get; }
        /// <summary>登记缺货回调（用于搜不到商品时的登记按钮，由调用方父组件提供）</summary>
        [Parameter] public EventCallback OnShortageRegister { set; get; }
        /// <summary>搜不到商品的原因（由调用方根据搜索上下文动态传入；为空时显示默认文案）</summary>
        [Parameter] public string NoResultReason { set; get; } = string.Empty;
        /// <summary>本次搜索关键词（用于"登记缺货"按钮的附加文本）</summary>
        [Parameter] public string SearchKeyword { set; get; } = string.Empty;

        /// <summary>后端总数（外部分页时使用；为 0 时回退到 Items.Count）</summary>
        [Parameter] public int TotalCount { set; get; }
        /// <summary>页码变化回调（外部传入时进入受控分页模式；为空则使用本地分页）</summary>
        [Parameter] public EventCallback<int> OnPageChange { set; get; }
        /// <summary>当前页码（外部受控页码，仅外部分页模式使用）</summary>
        [Parameter] public int PageIndex { set; get; } = 1;

        /// <summary>
        /// Attribute name added to every element, and repeated as a literal inside the raw markup
        /// strings, so that the component's isolated stylesheet rules match these elements.
        /// </summary>
        private const string Scope = "b-ryozgiqqz7";

        /// <summary>
        /// Row index that OnKeyDown and BuildRow treat as highlighted. In local paging it indexes
        /// all of Items, so page 3 with PageSize 10 covers 20..29. In external paging the page
        /// offset is 0, so it is a position within the current page's Items.
        /// </summary>
        private int HighlightIndex = 0;
        /// <summary>当前页码（仅本组件使用，避免污染父组件计数）</summary>
        private int CurrentPage = 1;
        /// <summary>
        /// Captured by AddElementReferenceCapture on the dialog div and used only by
        /// OnAfterRenderAsync to move keyboard focus into the dialog.
        /// </summary>
        private ElementReference ModalRef;

        /// <summary>是否外部分页模式（外部传入 OnPageChange 且 TotalCount 大于 0）</summary>
        private bool IsExternalPaging => TotalCount > 0 && OnPageChange.HasDelegate;

        /// <summary>显示用的总数</summary>
        private int DisplayTotalCount => IsExternalPaging ? TotalCount : (Items?.Count ?? 0);
        /// <summary>总页数</summary>
        private int TotalPages
        {
            // External mode divides the server total by PageSize, and local mode divides the list
            // length. For example, 23 rows at PageSize 10 give Ceiling(2.3) = 3 pages.
            get
            {
                if (IsExternalPaging)
                {
                    return TotalCount <= 0 ? 1 : (int)Math.Ceiling((double)TotalCount / PageSize);
                }
                // An empty or null list still reports one page, so the pager logic never sees 0
                // pages and GoToPageAsync's upper clamp stays at least 1.
                if (Items == null || Items.Count == 0) return 1;
                return (int)Math.Ceiling((double)Items.Count / PageSize);
            }
        }

        /// <summary>取当前页的数据</summary>
        private List<PosSellableBatchDto> GetPageItems()
        {
            // Empty input gives an empty list in both modes, so callers can loop without null
            // checks.
            if (Items == null || Items.Count == 0) return new List<PosSellableBatchDto>();

            // The parent has already sent just one page, so the list is returned untrimmed even if
            // it is longer than PageSize.
            if (IsExternalPaging)
            {
                // 外部分页 - Items 已经是当页数据
                return Items;
            }

            // 本地分页 - Items 是全部数据，自己截取
            var skip = (CurrentPage - 1) * PageSize;
            // Local slice. For example, CurrentPage 2 with PageSize 10 skips 10 and takes up to
            // 10. A last page holding 23 rows yields only rows 20..22.
            return Items.Skip(skip).Take(PageSize).ToList();
        }

        /// <summary>
        /// Visibility seen at the previous render. OnAfterRenderAsync compares it with Visible to
        /// detect the closed-to-open transition.
        /// </summary>
        private bool PrevVisible = false;
        /// <summary>
        /// Fingerprint of the last Items seen by OnParametersSet: Items.Count's hash XOR the first
        /// row's BatchId hash, or 0 for null. A new value triggers a reset of page and highlight.
        /// </summary>
        private int PrevItemsHash = 0;
        /// <summary>
        /// Last PageIndex received from the parent. It is compared only in external paging mode.
        /// </summary>
        private int PrevPageIndex = 1;

        /// <summary>
        /// The numbers passed to the builder are fixed sequence identifiers that Blazor's diff uses
        /// to match output between renders. Each call site keeps its own constant, including those
        /// in the Build helpers, and must not be renumbered per render.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing is rendered while hidden, so no overlay blocks the page and no key handler
            // is attached.
            if (!Visible) return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "pos-search-modal-overlay");
            builder.AddAttribute(2, "role", "presentation");
            builder.AddAttribute(3, Scope);

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "pos-search-modal");
            builder.AddAttribute(6, "role", "dialog");
            builder.AddAttribute(7, "aria-modal", "true");
            builder.AddAttribute(8, "aria-label", Title);
            // Key handling is bound to the dialog element itself. The tabindex below makes it
            // focusable, so OnKeyDown only receives keys while focus is inside the dialog.
            builder.AddAttribute(9, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
            builder.AddAttribute(10, "tabindex", "0");
            builder.AddAttribute(11, Scope);
            builder.AddElementReferenceCapture(12, value => ModalRef = value);

            BuildHeader(builder);

            // This branch checks Items, not DisplayTotalCount. In external mode an empty page
            // therefore shows the empty state even when TotalCount is positive.
            if (Items == null || Items.Count == 0)
            {
                BuildEmptyState(builder);
            }
            else
            {
                BuildTable(builder);
                BuildFooter(builder);
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>标题栏：图标、标题、命中条数与关闭按钮</summary>
        private void BuildHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "pos-search-modal-header");
            builder.AddAttribute(15, Scope);

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "pos-search-modal-title");
            builder.AddAttribute(18, Scope);
            builder.AddMarkupContent(19,
                "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-ryozgiqqz7>" +
                "<circle cx=\"11\" cy=\"11\" r=\"8\" b-ryozgiqqz7></circle>" +
                "<line x1=\"21\" y1=\"21\" x2=\"16.65\" y2=\"16.65\" b-ryozgiqqz7></line></svg>\n");
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, Scope);
            builder.AddContent(22, Title);
            builder.CloseElement();
            // The count badge uses TotalCount in external paging and Items.Count otherwise. It is
            // hidden when that number is 0.
            if (DisplayTotalCount > 0)
            {
                builder.OpenElement(23, "span");
                builder.AddAttribute(24, "class", "pos-search-modal-count");
                builder.AddAttribute(25, Scope);
                builder.AddMarkupContent(26, "共 ");
                builder.AddContent(27, DisplayTotalCount);
                builder.AddMarkupContent(28, " 件");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.AddMarkupContent(29, "\n");
            builder.OpenElement(30, "button");
            builder.AddAttribute(31, "type", "button");
            builder.AddAttribute(32, "class", "pos-search-modal-close");
            // The close button only forwards to OnClose. Hiding the dialog is up to the parent,
            // which must set Visible to false.
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
            builder.AddAttribute(34, "aria-label", "关闭");
            builder.AddAttribute(35, Scope);
            builder.AddMarkupContent(36,
                "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" b-ryozgiqqz7>" +
                "<line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\" b-ryozgiqqz7></line>" +
                "<line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\" b-ryozgiqqz7></line></svg>");
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>无结果时的提示与登记缺货按钮</summary>
        private void BuildEmptyState(RenderTreeBuilder builder)
        {
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "pos-search-modal-empty");
            builder.AddAttribute(39, Scope);
            builder.AddMarkupContent(40,
                "<svg width=\"48\" height=\"48\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" aria-hidden=\"true\" b-ryozgiqqz7>" +
                "<circle cx=\"11\" cy=\"11\" r=\"8\" b-ryozgiqqz7></circle>" +
                "<line x1=\"21\" y1=\"21\" x2=\"16.65\" y2=\"16.65\" b-ryozgiqqz7></line>\n" +
                "<line x1=\"8\" y1=\"8\" x2=\"14\" y2=\"14\" b-ryozgiqqz7></line>" +
                "<line x1=\"14\" y1=\"8\" x2=\"8\" y2=\"14\" b-ryozgiqqz7></line></svg>");

            // A reason supplied by the caller replaces both default lines. When the reason is
            // empty or null, the generic no-match text and its hint are shown instead.
            if (!string.IsNullOrEmpty(NoResultReason))
            {
                builder.OpenElement(41, "p");
                builder.AddAttribute(42, Scope);
                builder.AddContent(43, NoResultReason);
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(44, "<p b-ryozgiqqz7>没有找到匹配商品</p>\n");
                builder.AddMarkupContent(45, "<p class=\"pos-search-modal-empty-hint\" b-ryozgiqqz7>请尝试不同的关键词，或扫码精确查找</p>");
            }

            // The shortage button appears only when the parent bound OnShortageRegister, so
            // callers that don't offer registration get a plain empty state.
            if (OnShortageRegister.HasDelegate)
            {
                builder.OpenElement(46, "button");
                builder.AddAttribute(47, "type", "button");
                builder.AddAttribute(48, "class", "pos-btn pos-btn-ghost pos-search-modal-shortage-btn");
                builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnShortageRegisterClick));
                builder.AddAttribute(50, Scope);
                builder.AddMarkupContent(51,
                    "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-ryozgiqqz7>" +
                    "<path d=\"M19 14V6a2 2 0 00-2-2H7a2 2 0 00-2 2v15l3-3 3 3 3-3 3 3\" b-ryozgiqqz7></path>\n" +
                    "<line x1=\"9\" y1=\"9\" x2=\"15\" y2=\"9\" b-ryozgiqqz7></line>\n" +
                    "<line x1=\"9\" y1=\"12\" x2=\"13\" y2=\"12\" b-ryozgiqqz7></line></svg>\n登记缺货");
                // A non-blank keyword is appended after a colon to the button label. A blank or
                // whitespace keyword adds an empty string, so the label stays as is.
                builder.AddContent(52, string.IsNullOrWhiteSpace(SearchKeyword) ? "" : "：" + SearchKeyword);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>表头与当前页的批次列表</summary>
        private void BuildTable(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(53,
                "<div class=\"pos-search-modal-table-header\" b-ryozgiqqz7>" +
                "<span class=\"col-code\" b-ryozgiqqz7>编码</span>\n" +
                "<span class=\"col-name\" b-ryozgiqqz7>商品信息</span>\n" +
                "<span class=\"col-batch\" b-ryozgiqqz7>批号 / 效期</span>\n" +
                "<span class=\"col-stock\" b-ryozgiqqz7>库存</span>\n" +
                "<span class=\"col-price\" b-ryozgiqqz7>售价</span>\n" +
                "<span class=\"col-supplier\" b-ryozgiqqz7>供货商</span></div>");

            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "pos-search-modal-body");
            builder.AddAttribute(56, "role", "listbox");
            builder.AddAttribute(57, Scope);

            // Row indexes passed to BuildRow are global. pageStart is (CurrentPage - 1) * PageSize
            // locally, so page 3 at size 10 numbers its rows 20..29. In external mode it is 0,
            // matching the page-local HighlightIndex used there.
            var pageItems = GetPageItems();
            var pageStart = IsExternalPaging ? 0 : (CurrentPage - 1) * PageSize;
            for (var i = 0; i < pageItems.Count; i++)
            {
                BuildRow(builder, pageItems[i], pageStart + i);
            }

            builder.CloseElement();
        }

        /// <summary>单个批次行（globalIdx 为该行在 Items 中的下标，用于高亮）</summary>
        private void BuildRow(RenderTreeBuilder builder, PosSellableBatchDto item, int globalIdx)
        {
            // Comparing against the global index lets one HighlightIndex serve both keyboard moves
            // and mouse hover across the current page.
            var isActive = globalIdx == HighlightIndex;
            // Tag text and CSS class come from GetDrugTypeTag. An empty text further down means no
            // tag span is rendered.
            var tag = GetDrugTypeTag(item);
            // default(DateTime) is treated as "no expiry date", and no expiry span is drawn for
            // it.
            var hasExpiry = item.UsefulDate != default(DateTime);
            // Whole days between today and the expiry date, ignoring time of day. Expiry yesterday
            // gives -1 (expired), expiry in 90 days gives 90 (near expiry), and 91 days gives
            // neither.
            var daysLeft = hasExpiry ? (item.UsefulDate.Date - DateTime.Now.Date).Days : 0;
            var isExpired = hasExpiry && daysLeft < 0;
            var isNearExpiry = hasExpiry && !isExpired && daysLeft <= 90;
            // When IsChaiLing is set, both the unit shown next to stock and the price come from
            // the ChaiLing fields instead of the regular Unit and SalePrice.
            var unit = item.IsChaiLing ? item.ChaiLingUnit : item.Unit;
            var price = item.IsChaiLing ? item.ChaiLingSalePrice : item.SalePrice;

            builder.OpenElement(58, "button");
            builder.AddAttribute(59, "type", "button");
            builder.AddAttribute(60, "class", "pos-search-modal-row " + (isActive ? "active" : ""));
            // The lambda captures this row's item, so a click selects exactly the rendered batch
            // through OnSelectClick.
            builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSelectClick(item)));
            // Hovering moves the shared highlight to this row, so a later Enter selects what the
            // mouse last pointed at.
            builder.AddAttribute(62, "onmouseenter", EventCallback.Factory.Create<EventArgs>(this, () => { HighlightIndex = globalIdx; }));
            builder.AddAttribute(63, "role", "option");
            builder.AddAttribute(64, "aria-selected", isActive);
            builder.AddAttribute(65, Scope);
            // Keys the row by BatchId so the diff matches rows by batch rather than position when
            // a page's content changes. This relies on BatchId being distinct among the rows of
            // one page.
            builder.SetKey(item.BatchId);

            // 编码
            builder.OpenElement(66, "span");
            builder.AddAttribute(67, "class", "col-code");
            builder.AddAttribute(68, Scope);
            builder.AddContent(69, item.GoodCode);
            builder.CloseElement();
            builder.AddMarkupContent(70, "\n");

            // 商品信息：类型标签 + 名称 / 规格 · 厂家
            builder.OpenElement(71, "span");
            builder.AddAttribute(72, "class", "col-name");
            builder.AddAttribute(73, Scope);

            builder.OpenElement(74, "span");
            builder.AddAttribute(75, "class", "col-name-line1");
            builder.AddAttribute(76, Scope);
            // No tag span is emitted when the resolver produced no text, and the name line then
            // starts with the product name.
            if (!string.IsNullOrEmpty(tag.text))
            {
                builder.OpenElement(77, "span");
                builder.AddAttribute(78, "class", "search-item-tag " + tag.colorClass);
                builder.AddAttribute(79, Scope);
                builder.AddContent(80, tag.text);
                builder.CloseElement();
            }
            builder.OpenElement(81, "span");
            builder.AddAttribute(82, "class", "col-name-text");
            builder.AddAttribute(83, "title", item.GoodName);
            builder.AddAttribute(84, Scope);
            builder.AddContent(85, item.GoodName);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(86, "\n");

            builder.OpenElement(87, "span");
            builder.AddAttribute(88, "class", "col-name-line2");
            builder.AddAttribute(89, Scope);
            if (!string.IsNullOrEmpty(item.Spec))
            {
                builder.OpenElement(90, "span");
                builder.AddAttribute(91, "class", "col-name-spec");
                builder.AddAttribute(92, "title", item.Spec);
                builder.AddAttribute(93, Scope);
                builder.AddContent(94, item.Spec);
                builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(item.Factory))
            {
                // The middle-dot divider is written only when both Spec and Factory are present,
                // so a lone value never has a stray separator.
                if (!string.IsNullOrEmpty(item.Spec))
                {
                    builder.AddMarkupContent(95, "<span class=\"col-name-divider\" b-ryozgiqqz7>·</span>");
                }
                builder.OpenElement(96, "span");
                builder.AddAttribute(97, "class", "col-name-factory");
                builder.AddAttribute(98, "title", item.Factory);
                builder.AddAttribute(99, Scope);
                builder.AddContent(100, item.Factory);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(101, "\n");

            // 批号 / 效期
            builder.OpenElement(102, "span");
            builder.AddAttribute(103, "class", "col-batch");
            builder.AddAttribute(104, Scope);
            builder.OpenElement(105, "span");
            builder.AddAttribute(106, "class", "batch-no");
            builder.AddAttribute(107, "title", "批号 " + item.BatchNo);
            builder.AddAttribute(108, Scope);
            // An empty batch number is shown as a dash. The title attribute above still uses the
            // raw value.
            builder.AddContent(109, string.IsNullOrEmpty(item.BatchNo) ? "—" : item.BatchNo);
            builder.CloseElement();
            if (hasExpiry)
            {
                var expiryText = item.UsefulDate.ToString("yyyy-MM-dd");
                builder.OpenElement(110, "span");
                // Adds the "expired" class when the date has passed, "near" within 0..90 days, and
                // no extra class otherwise.
                builder.AddAttribute(111, "class", "batch-expiry " + (isExpired ? "expired" : isNearExpiry ? "near" : ""));
                builder.AddAttribute(112, "title", "有效期至 " + expiryText);
                builder.AddAttribute(113, Scope);
                builder.AddContent(114, expiryText);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(115, "\n");

            // 库存
            builder.OpenElement(116, "span");
            builder.AddAttribute(117, "class", "col-stock");
            builder.AddAttribute(118, Scope);
            // Stock count, a space and the unit chosen above are added as separate text frames.
            builder.AddContent(119, item.StockQuantity);
            builder.AddContent(120, " ");
            builder.AddContent(121, unit);
            builder.CloseElement();
            builder.AddMarkupContent(122, "\n");

            // 售价
            builder.OpenElement(123, "span");
            builder.AddAttribute(124, "class", "col-price");
            builder.AddAttribute(125, Scope);
            builder.AddMarkupContent(126, "¥");
            // "N2" formats with two decimals and the current culture's group separators. In an
            // en-US culture, 1234.5 becomes 1,234.50.
            builder.AddContent(127, price.ToString("N2"));
            builder.CloseElement();
            builder.AddMarkupContent(128, "\n");

            // 供货商
            builder.OpenElement(129, "span");
            builder.AddAttribute(130, "class", "col-supplier");
            // The tooltip is an empty string when no supplier name exists, and the cell shows a
            // dash span in that case.
            builder.AddAttribute(131, "title", string.IsNullOrEmpty(item.SupplierName) ? string.Empty : "供货商 " + item.SupplierName);
            builder.AddAttribute(132, Scope);
            if (!string.IsNullOrEmpty(item.SupplierName))
            {
                builder.AddContent(133, item.SupplierName);
            }
            else
            {
                builder.AddMarkupContent(134, "<span class=\"col-supplier-empty\" b-ryozgiqqz7>—</span>");
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>底栏：分页器与快捷键提示</summary>
        private void BuildFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(135, "div");
            builder.AddAttribute(136, "class", "pos-search-modal-footer");
            builder.AddAttribute(137, Scope);

            // The pager is drawn only when there is more than one page. Otherwise an empty span is
            // emitted in its place before the hints block.
            if (TotalPages > 1)
            {
                builder.OpenElement(138, "div");
                builder.AddAttribute(139, "class", "pos-search-modal-pager");
                builder.AddAttribute(140, "role", "navigation");
                builder.AddAttribute(141, "aria-label", "分页");
                builder.AddAttribute(142, Scope);

                builder.OpenElement(143, "button");
                builder.AddAttribute(144, "type", "button");
                builder.AddAttribute(145, "class", "pager-btn");
                builder.AddAttribute(146, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPageAsync(1)));
                // First and previous buttons are disabled on page 1. GoToPageAsync clamps as well,
                // so an out-of-range target still lands on a valid page.
                builder.AddAttribute(147, "disabled", CurrentPage == 1);
                builder.AddAttribute(148, "aria-label", "第一页");
                builder.AddAttribute(149, Scope);
                builder.AddMarkupContent(150, "«");
                builder.CloseElement();
                builder.AddMarkupContent(151, "\n");

                builder.OpenElement(152, "button");
                builder.AddAttribute(153, "type", "button");
                builder.AddAttribute(154, "class", "pager-btn");
                builder.AddAttribute(155, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPageAsync(CurrentPage - 1)));
                builder.AddAttribute(156, "disabled", CurrentPage == 1);
                builder.AddAttribute(157, "aria-label", "上一页");
                builder.AddAttribute(158, Scope);
                builder.AddMarkupContent(159, "‹");
                builder.CloseElement();
                builder.AddMarkupContent(160, "\n");

                builder.OpenElement(161, "span");
                builder.AddAttribute(162, "class", "pager-info");
                builder.AddAttribute(163, Scope);
                builder.AddContent(164, CurrentPage);
                builder.AddContent(165, " / ");
                builder.AddContent(166, TotalPages);
                builder.CloseElement();
                builder.AddMarkupContent(167, "\n");

                builder.OpenElement(168, "button");
                builder.AddAttribute(169, "type", "button");
                builder.AddAttribute(170, "class", "pager-btn");
                builder.AddAttribute(171, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPageAsync(CurrentPage + 1)));
                // Next and last are disabled once CurrentPage reaches TotalPages. In external mode
                // CurrentPage mirrors the PageIndex the parent last sent.
                builder.AddAttribute(172, "disabled", CurrentPage >= TotalPages);
                builder.AddAttribute(173, "aria-label", "下一页");
                builder.AddAttribute(174, Scope);
                builder.AddMarkupContent(175, "›");
                builder.CloseElement();
                builder.AddMarkupContent(176, "\n");

                builder.OpenElement(177, "button");
                builder.AddAttribute(178, "type", "button");
                builder.AddAttribute(179, "class", "pager-btn");
                builder.AddAttribute(180, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPageAsync(TotalPages)));
                builder.AddAttribute(181, "disabled", CurrentPage >= TotalPages);
                builder.AddAttribute(182, "aria-label", "末页");
                builder.AddAttribute(183, Scope);
                builder.AddMarkupContent(184, "»");
                builder.CloseElement();

                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(185, "<span b-ryozgiqqz7></span>");
            }

            builder.OpenElement(186, "div");
            builder.AddAttribute(187, "class", "pos-search-modal-hints");
            builder.AddAttribute(188, Scope);
            builder.AddMarkupContent(189, "<span b-ryozgiqqz7><kbd b-ryozgiqqz7>↑↓</kbd> 选择</span>\n");
            builder.AddMarkupContent(190, "<span b-ryozgiqqz7><kbd b-ryozgiqqz7>Enter</kbd> 添加</span>");
            // The page-key hint is listed only when there is more than one page, matching when
            // those keys can change anything.
            if (TotalPages > 1)
            {
                builder.AddMarkupContent(191, "<span b-ryozgiqqz7><kbd b-ryozgiqqz7>PgUp/PgDn</kbd> 翻页</span>");
            }
            builder.AddMarkupContent(192, "<span b-ryozgiqqz7><kbd b-ryozgiqqz7>Esc</kbd> 关闭</span>");
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Runs on every parameter update from the parent. Page and highlight are reset only when
        /// the Items fingerprint or, in external mode, PageIndex differs from the stored values, so
        /// ordinary re-renders keep the user's position.
        /// </summary>
        protected override void OnParametersSet()
        {
            if (IsExternalPaging)
            {
                // 外部分页模式：以父组件传入的 PageIndex 为页码来源
                int extHash = Items == null ? 0 : Items.Count.GetHashCode() ^ (Items.Count > 0 ? Items[0].BatchId.GetHashCode() : 0);
                if (PrevPageIndex != PageIndex || extHash != PrevItemsHash)
                {
                    PrevPageIndex = PageIndex;
                    PrevItemsHash = extHash;
                    // The parent's page number becomes CurrentPage, with zero or negative values
                    // clamped to 1. The highlight returns to the page's first row, which is index
                    // 0 in this mode.
                    CurrentPage = PageIndex <= 0 ? 1 : PageIndex;
                    HighlightIndex = 0;
                }
            }
            else
            {
                // 本地分页：Items 切换时重置
                int hash = Items == null ? 0 : Items.Count.GetHashCode() ^ (Items.Count > 0 ? Items[0].BatchId.GetHashCode() : 0);
                if (hash != PrevItemsHash)
                {
                    PrevItemsHash = hash;
                    // A new local list always starts on page 1 with the first row highlighted.
                    CurrentPage = 1;
                    HighlightIndex = 0;
                }
            }
        }

        /// <summary>
        /// Focus is attempted only on the render where Visible turns true, so re-renders while open
        /// don't pull focus back to the dialog.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // 仅在弹窗从关闭变为打开时聚焦
            if (Visible && !PrevVisible)
            {
                try
                {
                    // Focus must land on the dialog for its onkeydown handler to receive arrow,
                    // Enter and Escape keys. Any failure is swallowed so a render never faults
                    // over focus.
                    await ModalRef.FocusAsync();
                }
                catch
                {
                    // 忽略异常（如控件未准备好）
                }
            }
            // Updated after every render, including hidden ones, so that closing and reopening
            // triggers focus again.
            PrevVisible = Visible;
        }

        /// <summary>
        /// All three forwarding handlers check HasDelegate first, so an unbound callback makes the
        /// action a no-op rather than an invocation.
        /// </summary>
        private async Task OnSelectClick(PosSellableBatchDto item)
        {
            if (OnSelect.HasDelegate)
            {
                await OnSelect.InvokeAsync(item);
            }
        }

        private async Task OnCloseClick()
        {
            if (OnClose.HasDelegate)
            {
                await OnClose.InvokeAsync();
            }
        }

        /// <summary>搜不到商品时点"登记缺货"按钮的回调（转发给调用方）</summary>
        private async Task OnShortageRegisterClick()
        {
            if (OnShortageRegister.HasDelegate)
            {
                await OnShortageRegister.InvokeAsync();
            }
        }

        /// <summary>
        /// Clamps the target into 1..TotalPages and ignores the current page. For example, page 0
        /// becomes 1, page 5 of 3 becomes 3, and clicking the active page fires nothing.
        /// </summary>
        private async Task GoToPageAsync(int page)
        {
            if (page < 1) page = 1;
            if (page > TotalPages) page = TotalPages;
            if (page == CurrentPage) return;

            // In external mode the page is not changed here. The parent must answer OnPageChange
            // with a new PageIndex and that page's Items, and OnParametersSet then moves
            // CurrentPage and resets the highlight to 0.
            if (IsExternalPaging)
            {
                await OnPageChange.InvokeAsync(page);
                return;
            }

            // Local mode moves the page directly and highlights its first row. Going to page 3 at
            // size 10 sets HighlightIndex to 20.
            CurrentPage = page;
            HighlightIndex = (CurrentPage - 1) * PageSize;
        }

        private async Task OnKeyDown(KeyboardEventArgs e)
        {
            // With no rows only Escape does anything, so the empty state can still be closed from
            // the keyboard.
            if (Items == null || Items.Count == 0)
            {
                if (e.Key == "Escape")
                {
                    await OnCloseClick();
                }
                return;
            }

            // Bounds of the highlight for the current page. With 23 local rows on page 3 at size
            // 10, pageStart is 20 and pageEnd is Min(30, 23) - 1 = 22. In external mode they are 0
            // and Items.Count - 1.
            var pageStart = IsExternalPaging ? 0 : (CurrentPage - 1) * PageSize;
            var pageEnd = IsExternalPaging
                ? Items.Count - 1
                : Math.Min(pageStart + PageSize, Items.Count) - 1;

            switch (e.Key)
            {
                case "ArrowDown":
                    // Moving down past the last row of a page turns to the next page, whose first
                    // row is highlighted by GoToPageAsync locally or by OnParametersSet
                    // externally. On the last page nothing happens.
                    if (HighlightIndex < pageEnd)
                    {
                        HighlightIndex++;
                    }
                    else if (CurrentPage < TotalPages)
                    {
                        await GoToPageAsync(CurrentPage + 1);
                    }
                    break;
                case "ArrowUp":
                    // Moving up from the first row of a page turns back a page. Locally, the
                    // highlight is then put on that page's last row, such as 19 when returning to
                    // page 2 at size 10; Min keeps it inside Items.
                    if (HighlightIndex > pageStart)
                    {
                        HighlightIndex--;
                    }
                    else if (CurrentPage > 1)
                    {
                        await GoToPageAsync(CurrentPage - 1);
                        // In external mode the previous page's rows have not arrived yet, so the
                        // highlight is left for OnParametersSet to reset to the first row.
                        if (!IsExternalPaging)
                        {
                            HighlightIndex = Math.Min(CurrentPage * PageSize - 1, Items.Count - 1);
                        }
                    }
                    break;
                case "PageDown":
                    if (CurrentPage < TotalPages)
                    {
                        await GoToPageAsync(CurrentPage + 1);
                    }
                    break;
                case "PageUp":
                    if (CurrentPage > 1)
                    {
                        await GoToPageAsync(CurrentPage - 1);
                    }
                    break;
                // Home goes to page 1. If already there, GoToPageAsync returns early and the
                // highlight stays where it was.
                case "Home":
                    await GoToPageAsync(1);
                    break;
                case "End":
                    await GoToPageAsync(TotalPages);
                    // After jumping to the last local page, the final row of Items is highlighted.
                    // Externally, the parent's new page resets the highlight to 0 instead.
                    if (!IsExternalPaging)
                    {
                        HighlightIndex = Items.Count - 1;
                    }
                    break;
                case "Enter":
                    // Clamps the highlight into 0..Count - 1 before indexing, so Enter always
                    // selects an existing row. Locally that is the global index, and externally it
                    // is a position in the current page.
                    var safeIndex = Math.Min(Math.Max(HighlightIndex, 0), Items.Count - 1);
                    await OnSelectClick(Items[safeIndex]);
                    break;
                case "Escape":
                    await OnCloseClick();
                    break;
            }
        }

        /// <summary>
        /// 药品 / 商品类型标签（胶囊）
        /// 统一委托 <see cref="PosCategoryBadge"/> 解析，返回值：(标签文本, CSS 类)
        /// </summary>
        private static (string text, string colorClass) GetDrugTypeTag(PosSellableBatchDto item)
        {
            // A null row gets an empty tag instead of calling the resolver.
            if (item is null)
                return (string.Empty, string.Empty);
            // PosCategoryBadge.Resolve maps the row's GoodType and DrugType to display text and a
            // slug. An empty slug means no tag, and a slug x becomes the CSS class "tag-x".
            var (text, slug) = PosCategoryBadge.Resolve(item.GoodType, item.DrugType);
            return string.IsNullOrEmpty(slug)
                ? (string.Empty, string.Empty)
                : (text, $"tag-{slug}");
        }
    }
}
