/*
 * Lets a user pick, for one purchase-return detail row, which traceability codes from the source
 * purchase order to return, inside a right-side drawer. A caller opens it with OpenAsync, which
 * stores the row's details in Ctx, restores earlier picks into SelectedSet and then loads the
 * returnable codes into AvailableCodes through TradeMoncodeDal. The user ticks rows, scans or
 * pastes codes, or uses the select-all and clear buttons, and each of these edits the same
 * SelectedSet under the MaxQuantity cap. On confirm, the picked entities are copied, tagged with
 * the detail row id and handed back through OnConfirmed, while cancel just hides the drawer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BootstrapBlazor.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using OneOf;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services;

namespace Jalvanor.Erp.Windows.Service.Shared.Components
{
    /// <summary>
    /// Draws its markup by hand in BuildRenderTree rather than from a Razor template, so every UI
    /// change is made by editing builder calls. State lives in private fields that the event
    /// handlers change; Blazor re-renders after each EventCallback, and the async paths also call
    /// StateHasChanged themselves.
    /// </summary>
    public class PurchaseReturnMoncodePicker : ComponentBase
    {
        /// <summary>
        /// Every class used in the render tree starts with prmp-. The block is written as raw
        /// markup after the drawer, so these rules reach the drawer's content through the page's
        /// stylesheet and not through component-scoped CSS.
        /// </summary>
        private const string StyleMarkup = @"<style>
    .prmp-summary { background:#fafbfc; border:1px solid #e8e8e8; border-radius:6px; padding:10px 14px; flex-shrink:0; }
    .prmp-summary-row { display:flex; gap:8px; align-items:center; flex-wrap:wrap; line-height:1.8; font-size:13px; }
    .prmp-summary-row + .prmp-summary-row { margin-top:4px; }
    .prmp-label { color:#999; }
    .prmp-goods { color:#1a1a2e; font-weight:600; }
    .prmp-spec { color:#666; font-size:12px; }
    .prmp-divider { width:1px; height:14px; background:#e0e0e0; margin:0 8px; }
    .prmp-count { color:#cf1322; font-size:18px; font-variant-numeric:tabular-nums; }
    .prmp-muted { color:#999; font-size:12px; }

    .prmp-scanbar { background:#fff; border:1px solid #e8e8e8; border-radius:6px; padding:10px 14px; flex-shrink:0; }
    .prmp-scan-msg { margin-top:8px; padding:6px 12px; border-radius:4px; font-size:13px; }
    .prmp-scan-success { background:#f6ffed; border:1px solid #b7eb8f; color:#389e0d; }
    .prmp-scan-error   { background:#fff1f0; border:1px solid #ffa39e; color:#cf1322; }
    .prmp-scan-info    { background:#e6f7ff; border:1px solid #91d5ff; color:#1677ff; }

    .prmp-list-header { display:flex; justify-content:space-between; align-items:center; padding:0 4px; flex-shrink:0; }
    .prmp-list-title { font-weight:600; color:#1a1a2e; font-size:13px; }

    .prmp-list-body { flex:1; min-height:0; background:#fff; border:1px solid #e8e8e8; border-radius:6px; overflow:auto; }
    .prmp-list-body :deep(td), .prmp-list-body :deep(th) { padding:6px 10px !important; vertical-align:middle; font-size:13px; }

    .prmp-code { font-family:'JetBrains Mono', Consolas, monospace; font-size:13px; color:#333; word-break:break-all; }
    .prmp-code-selected { color:#2f5aff; font-weight:600; }
    .prmp-row-selected { background:#eef3ff !important; }

    .prmp-footer { display:flex; justify-content:space-between; align-items:center; padding-top:8px; border-top:1px solid #e8e8e8; flex-shrink:0; }
</style>";

        /// <summary>
        /// Each sequence number is a fixed literal tied to its place in the code, so the renderer
        /// can match frames between renders. When you add or move elements, give them new constant
        /// numbers and never compute them at run time. Inside an if block, the numbers must stay
        /// the same whether or not the branch runs.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The drawer's X button and Escape both go to OnCancelClick, which only sets
            // DrawerVisible to false. MaskClosable is false, so a click outside the drawer cannot
            // throw away the user's current picks.
            builder.OpenComponent<AntDesign.Drawer>(0);
            // The Drawer's Title parameter is typed as OneOf<RenderFragment, string>, so the plain
            // string needs an explicit cast to be accepted as an attribute value.
            builder.AddAttribute(1, "Title", (OneOf<RenderFragment, string>)DrawerTitle);
            builder.AddAttribute(2, "Visible", DrawerVisible);
            builder.AddAttribute(3, "Width", 780);
            builder.AddAttribute(4, "OnClose", EventCallback.Factory.Create(this, OnCancelClick));
            builder.AddAttribute(5, "Placement", "right");
            builder.AddAttribute(6, "MaskClosable", false);
            // The content is a full-height flex column. The summary, scan bar and footer do not
            // shrink, and the list body takes the space left over and scrolls inside it.
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(builder2 =>
            {
                builder2.OpenElement(8, "div");
                builder2.AddAttribute(9, "style", "display:flex; flex-direction:column; height:100%; gap:12px;");

                // 顶部商品/批号信息 + 已选计数
                builder2.OpenElement(10, "div");
                // The summary block has two rows. The first shows the goods name and its spec, and
                // the second shows the batch number, the selected count against the cap, and the
                // total number of returnable codes.
                builder2.AddAttribute(11, "class", "prmp-summary");
                builder2.OpenElement(12, "div");
                builder2.AddAttribute(13, "class", "prmp-summary-row");
                builder2.AddMarkupContent(14, "<span class=\"prmp-label\">商品</span>");
                builder2.OpenElement(15, "b");
                builder2.AddAttribute(16, "class", "prmp-goods");
                builder2.AddContent(17, Ctx.GoodName);
                builder2.CloseElement();
                // The spec span is left out when Spec is empty, so no empty grey label is drawn
                // next to the goods name.
                if (!string.IsNullOrEmpty(Ctx.Spec))
                {
                    builder2.OpenElement(18, "span");
                    builder2.AddAttribute(19, "class", "prmp-spec");
                    builder2.AddContent(20, Ctx.Spec);
                    builder2.CloseElement();
                }
                builder2.CloseElement();
                builder2.OpenElement(22, "div");
                builder2.AddAttribute(23, "class", "prmp-summary-row");
                builder2.AddMarkupContent(24, "<span class=\"prmp-label\">批号</span>");
                builder2.OpenElement(25, "b");
                builder2.AddContent(26, Ctx.BatchNo);
                builder2.CloseElement();
                builder2.AddMarkupContent(27, "<span class=\"prmp-divider\"></span>");
                builder2.AddMarkupContent(28, "<span class=\"prmp-label\">已选</span>");
                builder2.OpenElement(29, "b");
                builder2.AddAttribute(30, "class", "prmp-count");
                // SelectedCount is read from SelectedSet on every render. Any change to the set
                // shows up here, and in the footer, after the next render.
                builder2.AddContent(31, SelectedCount);
                builder2.CloseElement();
                builder2.OpenElement(33, "span");
                builder2.AddAttribute(34, "class", "prmp-muted");
                builder2.AddMarkupContent(35, "/ 上限 ");
                // When the caller passed a MaxQuantity of zero or less, OpenAsync stores
                // int.MaxValue. This label then shows that large number as the cap.
                builder2.AddContent(36, Ctx.MaxQuantity);
                builder2.CloseElement();
                builder2.AddMarkupContent(37, "<span class=\"prmp-divider\"></span>");
                builder2.AddMarkupContent(38, "<span class=\"prmp-label\">可退总数</span>");
                builder2.OpenElement(39, "b");
                // The count of rows returned by the last completed load for the current context.
                // It stays at the previous list's count until a new load finishes.
                builder2.AddContent(40, AvailableCodes.Count);
                builder2.CloseElement();
                builder2.CloseElement();
                builder2.CloseElement();

                // 扫码输入条
                builder2.OpenElement(42, "div");
                builder2.AddAttribute(43, "class", "prmp-scanbar");
                builder2.OpenElement(44, "div");
                builder2.AddAttribute(45, "style", "display:flex; gap:8px; align-items:center;");
                // A two-way binding through Value, ValueChanged and ValueExpression keeps
                // vScanCode up to date on each change, so OnScanEnterAsync reads what the user
                // typed or pasted.
                builder2.OpenComponent<AntDesign.Input<string>>(46);
                builder2.AddAttribute(47, "Placeholder", "扫码或粘贴追溯码后回车（自动勾选 + 数量+1）");
                builder2.AddAttribute(48, "style", "flex:1; height:40px; font-size:14px;");
                // Pressing Enter in the input and clicking the scan button both call the same
                // parameterless OnScanEnterAsync. The factory overloads drop the event args.
                builder2.AddAttribute(49, "OnPressEnter", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnScanEnterAsync));
                builder2.AddAttribute(50, "Value", vScanCode);
                builder2.AddAttribute(51, "ValueChanged", EventCallback.Factory.Create<string>(this, (Action<string>)(value => vScanCode = value)));
                builder2.AddAttribute(52, "ValueExpression", (Expression<Func<string>>)(() => vScanCode));
                builder2.CloseComponent();
                builder2.OpenComponent<AntDesign.Button>(54);
                builder2.AddAttribute(55, "Type", "primary");
                builder2.AddAttribute(56, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnScanEnterAsync));
                builder2.AddAttribute(57, "Icon", "scan");
                builder2.AddAttribute(58, "ChildContent", (RenderFragment)(builder3 => builder3.AddMarkupContent(59, "扫码")));
                builder2.CloseComponent();
                builder2.CloseElement();
                // The message line appears only after SetScanMessage has set some text. OpenAsync
                // clears the text, so each new opening starts without a stale message.
                if (!string.IsNullOrEmpty(ScanMessage))
                {
                    builder2.OpenElement(60, "div");
                    builder2.AddAttribute(61, "class", "prmp-scan-msg " + ScanMessageCss);
                    builder2.AddContent(62, ScanMessage);
                    builder2.CloseElement();
                }
                builder2.CloseElement();

                // 列表区
                builder2.OpenElement(64, "div");
                builder2.AddAttribute(65, "class", "prmp-list-header");
                builder2.AddMarkupContent(66, "<span class=\"prmp-list-title\">可退追溯码列表</span>");
                // Both toolbar buttons act only on SelectedSet. Their changes show after the
                // automatic re-render that follows an EventCallback.
                builder2.OpenComponent<AntDesign.Space>(67);
                builder2.AddAttribute(68, "Size", (OneOf<string, (string, string)>)"8");
                builder2.AddAttribute(69, "ChildContent", (RenderFragment)(builder3 =>
                {
                    builder3.OpenComponent<AntDesign.SpaceItem>(70);
                    builder3.AddAttribute(71, "ChildContent", (RenderFragment)(builder4 =>
                    {
                        builder4.OpenComponent<AntDesign.Button>(72);
                        builder4.AddAttribute(73, "Size", "small");
                        builder4.AddAttribute(74, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSelectAllClick));
                        builder4.AddAttribute(75, "ChildContent", (RenderFragment)(builder5 => builder5.AddMarkupContent(76, "全选")));
                        builder4.CloseComponent();
                    }));
                    builder3.CloseComponent();
                    builder3.OpenComponent<AntDesign.SpaceItem>(78);
                    builder3.AddAttribute(79, "ChildContent", (RenderFragment)(builder4 =>
                    {
                        builder4.OpenComponent<AntDesign.Button>(80);
                        builder4.AddAttribute(81, "Size", "small");
                        builder4.AddAttribute(82, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClearClick));
                        builder4.AddAttribute(83, "ChildContent", (RenderFragment)(builder5 => builder5.AddMarkupContent(84, "清空")));
                        builder4.CloseComponent();
                    }));
                    builder3.CloseComponent();
                }));
                builder2.CloseComponent();
                builder2.CloseElement();

                builder2.OpenElement(86, "div");
                builder2.AddAttribute(87, "class", "prmp-list-body");
                // The BootstrapBlazor table shows every row of AvailableCodes. Paging is off and
                // the table's own multi-select is disabled, because selection is tracked in
                // SelectedSet through the checkbox column below.
                builder2.OpenComponent<Table<TradeMoncodeEntity>>(88);
                builder2.AddAttribute(89, "Items", (IEnumerable<TradeMoncodeEntity>)AvailableCodes);
                builder2.AddAttribute(90, "IsSort", "false");
                builder2.AddAttribute(91, "IsBordered", false);
                builder2.AddAttribute(92, "ShowEmpty", true);
                // The same empty state covers both "still loading" and "no returnable codes", and
                // the Loading flag picks which text to show.
                builder2.AddAttribute(93, "EmptyText", Loading ? "加载中…" : "该明细行无可退码（源进货单未录追溯码，或已全部退出/销售/销毁）");
                builder2.AddAttribute(94, "IsMultipleSelect", false);
                builder2.AddAttribute(95, "ShowToolbar", false);
                builder2.AddAttribute(96, "ShowSearch", false);
                builder2.AddAttribute(97, "ShowExtendButtons", false);
                builder2.AddAttribute(98, "ShowDefaultButtons", false);
                builder2.AddAttribute(99, "IsPagination", false);
                // SetRowClassFn is called for each row on each render, so the highlighted rows
                // always match the current SelectedSet.
                builder2.AddAttribute(100, "SetRowClassFormatter", (Func<TradeMoncodeEntity, string>)SetRowClassFn);
                // The column template receives the row entity as context. The Field, FieldChanged
                // and FieldExpression attributes give each column its bound property, and the
                // Template attributes change how the cell is drawn.
                builder2.AddAttribute(101, "TableColumns", (RenderFragment<TradeMoncodeEntity>)(context => builder3 =>
                {
                    // The checkbox state comes from SelectedSet, not from the checkbox's own
                    // value. CheckedChange ignores the new bool and calls ToggleCode. If
                    // ToggleCode refuses at the cap, the set does not change and the next render
                    // shows the box unticked again.
                    builder3.OpenComponent<TableColumn<TradeMoncodeEntity, string>>(102);
                    builder3.AddAttribute(103, "Text", "选择");
                    builder3.AddAttribute(104, "Width", (int?)64);
                    builder3.AddAttribute(105, "Align", (Alignment?)Alignment.Center);
                    builder3.AddAttribute(106, "Field", context.MonCode);
                    builder3.AddAttribute(107, "FieldChanged", EventCallback.Factory.Create<string>(this, (Action<string>)(value => context.MonCode = value)));
                    builder3.AddAttribute(108, "FieldExpression", (Expression<Func<string>>)(() => context.MonCode));
                    builder3.AddAttribute(109, "Template", (RenderFragment<TableColumnContext<TradeMoncodeEntity, string>>)(item => builder4 =>
                    {
                        builder4.OpenComponent<AntDesign.Checkbox>(110);
                        builder4.AddAttribute(111, "Checked", IsSelected(item.Row.MonCode));
                        builder4.AddAttribute(112, "CheckedChange", EventCallback.Factory.Create<bool>(this, (Action<bool>)(_ => ToggleCode(item.Row.MonCode))));
                        builder4.CloseComponent();
                    }));
                    builder3.CloseComponent();

                    // This shows the code text and turns it bold blue when it is selected. It
                    // reads the same IsSelected check as the checkbox, so the two cells always
                    // agree.
                    builder3.OpenComponent<TableColumn<TradeMoncodeEntity, string>>(114);
                    builder3.AddAttribute(115, "Text", "追溯码");
                    builder3.AddAttribute(116, "Width", (int?)260);
                    builder3.AddAttribute(117, "Field", context.MonCode);
                    builder3.AddAttribute(118, "FieldChanged", EventCallback.Factory.Create<string>(this, (Action<string>)(value => context.MonCode = value)));
                    builder3.AddAttribute(119, "FieldExpression", (Expression<Func<string>>)(() => context.MonCode));
                    builder3.AddAttribute(120, "Template", (RenderFragment<TableColumnContext<TradeMoncodeEntity, string>>)(item => builder4 =>
                    {
                        builder4.OpenElement(121, "span");
                        builder4.AddAttribute(122, "class", "prmp-code " + (IsSelected(item.Row.MonCode) ? "prmp-code-selected" : ""));
                        builder4.AddContent(123, item.Row.MonCode);
                        builder4.CloseElement();
                    }));
                    builder3.CloseComponent();

                    // A plain bound column with no template, so the code level value is shown as
                    // it is.
                    builder3.OpenComponent<TableColumn<TradeMoncodeEntity, string>>(125);
                    builder3.AddAttribute(126, "Text", "码级别");
                    builder3.AddAttribute(127, "Width", (int?)88);
                    builder3.AddAttribute(128, "Align", (Alignment?)Alignment.Center);
                    builder3.AddAttribute(129, "Field", context.CodeLevel);
                    builder3.AddAttribute(130, "FieldChanged", EventCallback.Factory.Create<string>(this, (Action<string>)(value => context.CodeLevel = value)));
                    builder3.AddAttribute(131, "FieldExpression", (Expression<Func<string>>)(() => context.CodeLevel));
                    builder3.CloseComponent();

                    // A plain bound column that shows the package spec.
                    builder3.OpenComponent<TableColumn<TradeMoncodeEntity, string>>(133);
                    builder3.AddAttribute(134, "Text", "包装规格");
                    builder3.AddAttribute(135, "Width", (int?)120);
                    builder3.AddAttribute(136, "Field", context.PackageSpec);
                    builder3.AddAttribute(137, "FieldChanged", EventCallback.Factory.Create<string>(this, (Action<string>)(value => context.PackageSpec = value)));
                    builder3.AddAttribute(138, "FieldExpression", (Expression<Func<string>>)(() => context.PackageSpec));
                    builder3.CloseComponent();

                    // The stock-in time is shown as "yyyy-MM-dd HH:mm", and a null OrderTime is
                    // shown as "-".
                    builder3.OpenComponent<TableColumn<TradeMoncodeEntity, DateTime?>>(140);
                    builder3.AddAttribute(141, "Text", "入库时间");
                    builder3.AddAttribute(142, "Width", (int?)150);
                    builder3.AddAttribute(143, "Align", (Alignment?)Alignment.Center);
                    builder3.AddAttribute(144, "Field", context.OrderTime);
                    builder3.AddAttribute(145, "FieldChanged", EventCallback.Factory.Create<DateTime?>(this, (Action<DateTime?>)(value => context.OrderTime = value)));
                    builder3.AddAttribute(146, "FieldExpression", (Expression<Func<DateTime?>>)(() => context.OrderTime));
                    builder3.AddAttribute(147, "Template", (RenderFragment<TableColumnContext<TradeMoncodeEntity, DateTime?>>)(item => builder4 =>
                    {
                        builder4.AddContent(148, item.Row.OrderTime.HasValue
                            ? item.Row.OrderTime.Value.ToString("yyyy-MM-dd HH:mm")
                            : "-");
                    }));
                    builder3.CloseComponent();
                }));
                builder2.CloseComponent();
                builder2.CloseElement();

                // Footer：选中计数 + 确定/取消
                builder2.OpenElement(150, "div");
                builder2.AddAttribute(151, "class", "prmp-footer");
                builder2.OpenElement(152, "span");
                builder2.AddAttribute(153, "class", "prmp-muted");
                builder2.AddMarkupContent(154, "已选 ");
                // This is the same SelectedSet.Count as in the summary. It can include restored
                // codes that are missing from AvailableCodes, so it can be larger than the number
                // of codes confirm will return.
                builder2.AddContent(155, SelectedCount);
                builder2.AddMarkupContent(156, " 个码（将作为本明细退货数量）");
                builder2.CloseElement();
                builder2.OpenComponent<AntDesign.Space>(158);
                builder2.AddAttribute(159, "Size", (OneOf<string, (string, string)>)"8");
                builder2.AddAttribute(160, "ChildContent", (RenderFragment)(builder3 =>
                {
                    builder3.OpenComponent<AntDesign.SpaceItem>(161);
                    builder3.AddAttribute(162, "ChildContent", (RenderFragment)(builder4 =>
                    {
                        builder4.OpenComponent<AntDesign.Button>(163);
                        builder4.AddAttribute(164, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelClick));
                        builder4.AddAttribute(165, "ChildContent", (RenderFragment)(builder5 => builder5.AddMarkupContent(166, "取消")));
                        builder4.CloseComponent();
                    }));
                    builder3.CloseComponent();
                    builder3.OpenComponent<AntDesign.SpaceItem>(168);
                    builder3.AddAttribute(169, "ChildContent", (RenderFragment)(builder4 =>
                    {
                        builder4.OpenComponent<AntDesign.Button>(170);
                        builder4.AddAttribute(171, "Type", "primary");
                        // While Saving is true the confirm button shows a spinner.
                        // OnConfirmClickAsync also checks Saving, so a second click while one is
                        // running does nothing.
                        builder4.AddAttribute(172, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConfirmClickAsync));
                        builder4.AddAttribute(173, "Loading", Saving);
                        builder4.AddAttribute(174, "ChildContent", (RenderFragment)(builder5 => builder5.AddMarkupContent(175, "确定")));
                        builder4.CloseComponent();
                    }));
                    builder3.CloseComponent();
                }));
                builder2.CloseComponent();
                builder2.CloseElement();

                builder2.CloseElement();
            }));
            builder.CloseComponent();
            // The style block is written as a sibling after the drawer component, once per render
            // of this component.
            builder.AddMarkupContent(177, StyleMarkup);
        }

        /// <summary>
        /// 多选码抽屉上下文：明细行关键字段 + 退货数量上限。
        /// </summary>
        public class MoncodePickerContext
        {
            /// <summary>商品编码。</summary>
            public string GoodCode { get; set; } = string.Empty;
            /// <summary>批号。</summary>
            public string BatchNo { get; set; } = string.Empty;
            /// <summary>商品名称。</summary>
            public string GoodName { get; set; } = string.Empty;
            /// <summary>规格型号。</summary>
            public string Spec { get; set; } = string.Empty;
            /// <summary>单位。</summary>
            public string Unit { get; set; } = string.Empty;
            /// <summary>源进货单号。</summary>
            public string SourceBuyinOrderNo { get; set; } = string.Empty;
            /// <summary>源进货单明细行 Id。</summary>
            public string SourceListId { get; set; } = string.Empty;
            /// <summary>当前正在编辑的退货单号（重开时排除该单已保存的码）。</summary>
            public string RtnoutOrderNo { get; set; } = string.Empty;
            /// <summary>本抽屉所属的退货明细行 Id。</summary>
            public string DetailRowId { get; set; } = string.Empty;
            /// <summary>本明细行可退上限。</summary>
            public int MaxQuantity { get; set; }
        }

        /// <summary>
        /// 调用方传入的打开参数。
        /// </summary>
        public class MoncodePickerOpenArgs
        {
            /// <summary>商品编码。</summary>
            public string GoodCode { get; set; } = string.Empty;
            /// <summary>批号。</summary>
            public string BatchNo { get; set; } = string.Empty;
            /// <summary>商品名称。</summary>
            public string GoodName { get; set; } = string.Empty;
            /// <summary>规格型号。</summary>
            public string Spec { get; set; } = string.Empty;
            /// <summary>单位。</summary>
            public string Unit { get; set; } = string.Empty;
            /// <summary>源进货单号。</summary>
            public string SourceBuyinOrderNo { get; set; } = string.Empty;
            /// <summary>源进货单明细行 Id。</summary>
            public string SourceListId { get; set; } = string.Empty;
            /// <summary>当前退货单号（重开时排除该单已保存的码）。</summary>
            public string RtnoutOrderNo { get; set; } = string.Empty;
            /// <summary>本抽屉所属的退货明细行 Id。</summary>
            public string DetailRowId { get; set; } = string.Empty;
            /// <summary>本明细行可退上限。</summary>
            public int MaxQuantity { get; set; }
            /// <summary>已选码（抽屉初次打开时回填勾选状态）。</summary>
            public List<TradeMoncodeEntity> InitialSelectedCodes { get; set; } = new();
        }

        /// <summary>
        /// 调用方收到的选码回调参数：关联到哪个退货明细行 + 用户勾选的码集合。
        /// </summary>
        public class MoncodePickerResult
        {
            /// <summary>关联的明细行 Id。</summary>
            public string DetailRowId { get; set; } = string.Empty;
            /// <summary>用户勾选的追溯码。</summary>
            public List<TradeMoncodeEntity> SelectedCodes { get; set; } = new();
        }

        // ===================== State =====================

        /// <summary>确认回调（OnConfirmed.InvokeAsync 把选码结果交回调用方）。</summary>
        [Parameter] public EventCallback<MoncodePickerResult> OnConfirmed { get; set; }

        /// <summary>
        /// The injected services supply the error toast, the current tenant id and the data-access
        /// call that lists returnable codes.
        /// </summary>
        [Inject] private AppMessageService Message { get; set; } = default!;
        [Inject] private ICurrentUser CurrentUser { get; set; } = default!;
        [Inject] private TradeMoncodeDal TradeMoncodeDal { get; set; } = default!;

        /// <summary>
        /// DrawerVisible is the only thing that opens or closes the drawer. OpenAsync sets it to
        /// true, and confirm or cancel set it to false.
        /// </summary>
        private bool DrawerVisible = false;
        private string DrawerTitle = "选择追溯码";
        private bool Loading = false;
        private bool Saving = false;

        /// <summary>本次明细行的上下文。</summary>
        private MoncodePickerContext Ctx = new();

        /// <summary>可退码源数据（GetAvailableCodesForRtnout 返回）。</summary>
        private List<TradeMoncodeEntity> AvailableCodes = new();

        /// <summary>已勾选码集合（以 MonCode 做键；Hashset 保证 O(1) + 唯一性）。</summary>
        private HashSet<string> SelectedSet = new();

        /// <summary>扫码输入绑定。</summary>
        private string vScanCode = string.Empty;

        /// <summary>扫码反馈消息。</summary>
        private string ScanMessage = string.Empty;

        /// <summary>扫码反馈消息的样式 class（info / success / error）。</summary>
        private string ScanMessageCss = "prmp-scan-info";

        // ===================== Public API（调用方）=====================

        /// <summary>
        /// 打开抽屉：
        /// 1. 调用方传入明细行关键字段（商品+批号+源单+上限）+ 已选码集合；
        /// 2. 抽屉异步调用 GetAvailableCodesForRtnout 加载可退码；
        /// 3. 用户勾选 → OnConfirmed 回调。
        /// </summary>
        /// <param name="args">打开参数。</param>
        public async Task OpenAsync(MoncodePickerOpenArgs args)
        {
            // A null args does nothing: the drawer stays in whatever state it was in.
            if (args == null) return;
            // Each opening builds a new context object, and its identity is what LoadCodesAsync
            // checks to spot loads that are out of date. Null strings become empty. A MaxQuantity
            // of zero or less becomes int.MaxValue, so a caller passing 0 gets no cap, while 5
            // allows at most 5 picks.
            Ctx = new MoncodePickerContext
            {
                GoodCode             = args.GoodCode                ?? string.Empty,
                BatchNo              = args.BatchNo                 ?? string.Empty,
                GoodName             = args.GoodName                ?? string.Empty,
                Spec                 = args.Spec                    ?? string.Empty,
                Unit                 = args.Unit                    ?? string.Empty,
                SourceBuyinOrderNo   = args.SourceBuyinOrderNo      ?? string.Empty,
                SourceListId         = args.SourceListId            ?? string.Empty,
                RtnoutOrderNo        = args.RtnoutOrderNo           ?? string.Empty,
                DetailRowId          = args.DetailRowId             ?? string.Empty,
                MaxQuantity          = args.MaxQuantity > 0 ? args.MaxQuantity : int.MaxValue,
            };

            // Without a goods name the title stays generic. Otherwise the name and batch number
            // are added to it.
            DrawerTitle = string.IsNullOrEmpty(Ctx.GoodName)
                ? "选择追溯码"
                : $"选择追溯码 — {Ctx.GoodName} · 批号 {Ctx.BatchNo}";

            // Earlier picks are restored by code value only. Null entries and empty codes are
            // skipped, and duplicates merge into one. They are not checked against the cap or the
            // loaded list, so SelectedCount can begin above MaxQuantity or include codes the list
            // lacks.
            SelectedSet = new HashSet<string>(
                (args.InitialSelectedCodes ?? new List<TradeMoncodeEntity>())
                    .Where(c => c != null && !string.IsNullOrEmpty(c.MonCode))
                    .Select(c => c.MonCode));

            // The scan input and message are cleared before the drawer appears, so nothing from a
            // previous row shows through.
            vScanCode    = string.Empty;
            ScanMessage  = string.Empty;
            DrawerVisible = true;
            // This renders once before the load is awaited, so the drawer opens right away with
            // the loading empty text, not after the data arrives.
            StateHasChanged();

            // OpenAsync completes only after the load has finished or failed. A caller that awaits
            // it can count on AvailableCodes being filled for this context.
            await LoadCodesAsync();
        }

        /// <summary>加载可退码列表。</summary>
        private async Task LoadCodesAsync()
        {
            // Loading is set to true and a render is forced, so the empty state reads as loading
            // while the query runs.
            Loading = true;
            StateHasChanged();
            // The context is captured once here. The query uses this snapshot, and the later
            // checks compare it with Ctx to find out whether OpenAsync ran again in the meantime.
            var ctx = Ctx;
            try
            {
                // The tenant id is read here, before the work leaves the render context, so the
                // lambda below only touches captured values.
                var tid = CurrentUser.TenantId;
                // The DAL method is synchronous, so it is run on a thread-pool thread to keep the
                // UI responsive. The exclusion by RtnoutOrderNo is passed through so that codes
                // already saved on the order being edited are not listed.
                var list = await Task.Run(() =>
                    TradeMoncodeDal.GetAvailableCodesForRtnout(
                        tid,
                        ctx.SourceBuyinOrderNo,
                        ctx.SourceListId,
                        ctx.GoodCode,
                        ctx.BatchNo,
                        ctx.RtnoutOrderNo));
                // The drawer was reopened for another row while this load ran, so its result is dropped.
                if (!ReferenceEquals(ctx, Ctx)) return;
                // A null result is treated as an empty list, so Count and the LINQ calls elsewhere
                // never see null.
                AvailableCodes = list ?? new List<TradeMoncodeEntity>();
            }
            catch (Exception ex)
            {
                // A failure from an out-of-date load is dropped silently, so no error toast
                // appears over a drawer now showing a different row.
                if (!ReferenceEquals(ctx, Ctx)) return;
                // Any exception from showing the toast is swallowed, so the list is still reset
                // below and the finally block still runs.
                try { await Message.Error("加载可退追溯码失败：" + ex.Message); } catch { }
                AvailableCodes = new List<TradeMoncodeEntity>();
            }
            finally
            {
                // Only the load for the current context clears Loading. An out-of-date load leaves
                // the flag alone, because the newer load set it and will clear it.
                if (ReferenceEquals(ctx, Ctx)) Loading = false;
                // A render happens on every path, including out-of-date ones. This is harmless,
                // since such a render only redraws the current state.
                StateHasChanged();
            }
        }

        // ===================== 行样式 + 勾选 =====================

        /// <summary>已选计数。</summary>
        private int SelectedCount => SelectedSet.Count;

        /// <summary>行是否已选。</summary>
        private bool IsSelected(string? monCode) =>
            !string.IsNullOrEmpty(monCode) && SelectedSet.Contains(monCode!);

        /// <summary>Table 行样式回调：已选行加底色。</summary>
        private string SetRowClassFn(TradeMoncodeEntity row) =>
            row != null && IsSelected(row.MonCode) ? "prmp-row-selected" : string.Empty;

        /// <summary>切换单行勾选状态；带上限守门。同一个 MonCode 一行=1 个 TradeMoncodeEntity，一个码最多选 1 次。</summary>
        private void ToggleCode(string? monCode)
        {
            // Null or empty codes are ignored, which covers rows whose MonCode is missing.
            if (string.IsNullOrEmpty(monCode)) return;
            // Unticking is always allowed, even when the set is over the cap, for example after
            // restored picks went above MaxQuantity.
            if (SelectedSet.Contains(monCode!))
            {
                SelectedSet.Remove(monCode!);
                return;
            }
            // Adding is refused once the count reaches the cap. With MaxQuantity 3 and 3 selected,
            // ticking a fourth row only shows the error and the set stays at 3.
            if (SelectedSet.Count >= Ctx.MaxQuantity)
            {
                SetScanMessage($"已达可退上限 {Ctx.MaxQuantity}，先取消其它码再选", "error");
                return;
            }
            SelectedSet.Add(monCode!);
        }

        // ===================== 扫码 =====================

        /// <summary>扫码回车：精确匹配可退列表中的码 → 自动勾选；不在列表中时报错提示。</summary>
        private async Task OnScanEnterAsync()
        {
            // The input is trimmed and then cleared before any checks, so the box is empty after
            // every Enter or click, whatever the outcome, and ready for the next scan.
            var code = (vScanCode ?? string.Empty).Trim();
            vScanCode = string.Empty;
            // Blank input only forces a render so the cleared box shows. The existing message
            // stays as it is.
            if (string.IsNullOrEmpty(code))
            {
                StateHasChanged();
                return;
            }

            // The match is exact, case-sensitive string equality against the loaded list only.
            // Codes outside the source order's returnable set can never be added by scanning.
            var entity = AvailableCodes.FirstOrDefault(c => c.MonCode == code);
            if (entity == null)
            {
                SetScanMessage($"码不在源进货单可退范围：{code}", "error");
                StateHasChanged();
                await Task.CompletedTask;
                return;
            }

            // Scanning a code that is already selected does not remove it, unlike clicking its
            // checkbox. It only shows an info message, so scanning the same code twice is
            // harmless.
            if (SelectedSet.Contains(code))
            {
                SetScanMessage($"该码已选：{code}", "info");
                StateHasChanged();
                return;
            }
            // This is the same cap as in ToggleCode. A scan at the limit is refused with an error,
            // and the user must untick another code first.
            if (SelectedSet.Count >= Ctx.MaxQuantity)
            {
                SetScanMessage($"已达可退上限 {Ctx.MaxQuantity}", "error");
                StateHasChanged();
                return;
            }

            // On success the confirmation shows the code and the new count against the cap, for
            // example "2 / 5".
            SelectedSet.Add(code);
            SetScanMessage($"已添加：{code}（已选 {SelectedCount} / {Ctx.MaxQuantity}）", "success");
            StateHasChanged();
        }

        /// <summary>
        /// Maps a short type keyword to a message CSS class, and any keyword it does not know falls
        /// back to the info style. It does not render by itself, so callers outside an
        /// EventCallback must call StateHasChanged.
        /// </summary>
        private void SetScanMessage(string text, string type)
        {
            ScanMessage = text;
            ScanMessageCss = type switch
            {
                "success" => "prmp-scan-success",
                "error"   => "prmp-scan-error",
                _         => "prmp-scan-info",
            };
        }

        // ===================== 工具按钮 =====================

        /// <summary>全选：把可退列表全部选中，避免超上限溢出。</summary>
        private void OnSelectAllClick()
        {
            // Codes are taken in list order, and rows with an empty MonCode are skipped because
            // they could never be selected or matched.
            var allCodes = AvailableCodes.Select(c => c.MonCode).Where(c => !string.IsNullOrEmpty(c)).ToList();
            // When there are more codes than the cap allows, the first MaxQuantity in list order
            // are kept. For example, with 8 codes and a cap of 5, the first five rows are selected
            // and the info message reports 8 and 5.
            if (allCodes.Count > Ctx.MaxQuantity)
            {
                // 可退码数 > 上限 → 只取前 MaxQuantity 个
                SelectedSet = new HashSet<string>(allCodes.Take(Ctx.MaxQuantity));
                SetScanMessage($"可退码 {allCodes.Count} 个，超过本明细可退上限 {Ctx.MaxQuantity}，已自动选前 {Ctx.MaxQuantity} 个", "info");
                return;
            }
            // The earlier selection is replaced, not added to. Restored codes that are missing
            // from the loaded list are dropped.
            SelectedSet = new HashSet<string>(allCodes);
            SetScanMessage($"已全选 {allCodes.Count} 个码", "success");
        }

        /// <summary>清空已选。</summary>
        private void OnClearClick()
        {
            // Clearing is always allowed and ignores the cap. The message confirms it, since the
            // table just loses its highlights.
            SelectedSet.Clear();
            SetScanMessage("已清空选择", "info");
        }

        // ===================== 确定 / 取消 =====================

        /// <summary>确定按钮：把当前已选码集合装成结果回调给调用方。</summary>
        private async Task OnConfirmClickAsync()
        {
            // The re-entry guard stops a double click from sending OnConfirmed twice before the
            // first call finishes.
            if (Saving) return;
            Saving = true;
            StateHasChanged();
            // The result is built only from AvailableCodes rows whose code is in SelectedSet.
            // Restored codes absent from the list are therefore left out, and duplicate list rows
            // each produce an entry. Each entity is a new copy with nulls turned into empty
            // strings, IsVerify set to false, and ListId set to this drawer's detail row, so the
            // caller's list is never changed.
            try
            {
                // 从可退列表中筛出已选的实体，复制所需字段
                var chosen = AvailableCodes.Where(c => SelectedSet.Contains(c.MonCode)).Select(c => new TradeMoncodeEntity
                {
                    MonCode        = c.MonCode                ?? string.Empty,
                    GoodCode       = c.GoodCode               ?? string.Empty,
                    BatchNo        = c.BatchNo                ?? string.Empty,
                    PackageSpec    = c.PackageSpec            ?? string.Empty,
                    Code           = c.Code                   ?? string.Empty,
                    CodeLevel      = c.CodeLevel              ?? string.Empty,
                    IsChaiLing     = c.IsChaiLing,
                    Quantity       = c.Quantity,
                    IsVerify       = false,
                    // ListId 统一覆盖为本次抽屉所属的退货明细行 ID
                    ListId         = Ctx.DetailRowId,
                }).ToList();

                // The drawer is marked hidden before the caller runs. If the callback throws, the
                // finally still clears Saving and re-renders, leaving the drawer closed.
                DrawerVisible = false;
                // With no listener attached, confirm just closes the drawer and the selection is
                // thrown away.
                if (OnConfirmed.HasDelegate)
                    await OnConfirmed.InvokeAsync(new MoncodePickerResult
                    {
                        DetailRowId   = Ctx.DetailRowId,
                        SelectedCodes = chosen,
                    });
            }
            finally
            {
                // Saving is cleared on every path, so the button is usable again the next time
                // OpenAsync shows the drawer.
                Saving = false;
                StateHasChanged();
            }
        }

        /// <summary>取消按钮。</summary>
        private void OnCancelClick()
        {
            // Cancel skips OnConfirmed and leaves SelectedSet as it is. The next OpenAsync builds
            // the selection again from the caller's initial codes, so unconfirmed edits are lost.
            DrawerVisible = false;
            StateHasChanged();
        }
    }
}
