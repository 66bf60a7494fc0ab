/*
 * Renders a modal form for recording an out-of-stock request, building its render tree by hand
 * instead of from markup. The parent shows or hides it through Visible and is told about closing
 * through OnClose; OnParametersSet resets all fields whenever the component is hidden and copies
 * PrefillGoodName into the name field when it opens. Submitting checks the name, customer name,
 * contact and quantity, then builds a TradeShortageRegistrationEntity and passes it to
 * InventoryApiDal.CreateShortage, switching to a success view when that returns true. An optional
 * side panel pages through goods from GoodsBaseinfoDal by category, and clicking a row copies its
 * name, spec and factory into the form. Each load or save sets a busy flag and calls
 * StateHasChanged around an awaited Task.Run, and ShouldRender allows a re-render only when one of
 * the snapshotted fields has changed.
 */
using System.Threading.Tasks;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

// ReSharper disable InconsistentNaming
#pragma warning disable CS8618

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components
{
    /// <summary>
    /// The parent owns Visible, and the component never hides itself. Closing therefore always goes
    /// through OnClose, and the parent must set Visible to false; that change then runs ResetForm
    /// in OnParametersSet.
    /// </summary>
    public class PosShortageRegister : ComponentBase
    {
        /// <summary>
        /// 样式隔离作用域属性
        /// </summary>
        private const string ScopeAttr = "b-91426dztjk";

        [Inject]
        private ICurrentUser CurrentUser { get; set; }

        /// <summary>
        /// Supplies the paged goods lists for the picker panel through
        /// GetGoodsPagedForShortagePicker, which is called only from LoadPickerPageAsync.
        /// </summary>
        [Inject]
        private GoodsBaseinfoDal GoodsBaseinfoDal { get; set; }

        /// <summary>
        /// Receives the finished registration in OnSaveClick, and the boolean that CreateShortage
        /// returns decides between the success view and the retry message.
        /// </summary>
        [Inject]
        private InventoryApiDal InventoryApiDal { get; set; }

        /// <summary>
        /// 是否可见（父组件控制）
        /// </summary>
        [Parameter]
        public bool Visible { get; set; }

        /// <summary>
        /// 关闭事件
        /// </summary>
        [Parameter]
        public EventCallback OnClose { get; set; }

        /// <summary>
        /// 预填商品名称（从搜索无结果时带入）
        /// </summary>
        [Parameter]
        public string PrefillGoodName { get; set; } = string.Empty;

        /// <summary>
        /// Goods fields are typed by the user or copied from a picked row by OnPickGoodsClick. Each
        /// input's oninput writes here on every keystroke, and a blank spec or factory is saved as
        /// null.
        /// </summary>
        private string vGoodName = string.Empty;
        private string vSpec     = string.Empty;
        private string vFactory  = string.Empty;

        /// <summary>
        /// Customer fields; requester and contact must be non-blank for OnSaveClick to go ahead,
        /// and both are trimmed before saving.
        /// </summary>
        private string vRequester = string.Empty;
        private string vContact   = string.Empty;
        /// <summary>
        /// Starts at 1. The number input writes here through int.TryParse, which leaves 0 for empty
        /// or non-numeric text such as an erased field, so OnSaveClick then rejects the value with
        /// the quantity message.
        /// </summary>
        private int vQuantity = 1;
        /// <summary>
        /// Holds the Level of the selected entry in UrgencyOptions, starting at 1, and is saved as
        /// UrgencyLevel.
        /// </summary>
        private byte vUrgency = 1;
        private string vRemark = string.Empty;

        /// <summary>
        /// Holds the value of Visible from the previous OnParametersSet. It is used to detect the
        /// hidden-to-shown transition, so the prefill is applied once per opening and not on every
        /// parameter update while the dialog is open.
        /// </summary>
        private bool PrevVisible;
        /// <summary>
        /// True while CreateShortage is running. It disables both footer buttons, turns
        /// OnCloseClick into a no-op and switches the confirm label to 提交中.
        /// </summary>
        private bool Submitting;
        /// <summary>
        /// Set only after CreateShortage returns true. It shows the success block, removes the
        /// confirm button and relabels cancel to 关闭; only ResetForm clears it.
        /// </summary>
        private bool Saved;

        /// <summary>
        /// Shared by validation, save failures and picker load failures. Any non-empty value is
        /// shown under the remark box, and an empty string removes the error area from the tree.
        /// </summary>
        private string ErrorMessage = string.Empty;

        // ---------- 商品库选择 ----------

        /// <summary>
        /// 商品库选择面板的分类及色系
        /// </summary>
        private static readonly (GoodsType Type, string Label, string Color)[] PickerCategories =
        {
            (GoodsType.西药,   "西药",   "#5b8def"),
            (GoodsType.中成药, "中成药", "#52c41a"),
            (GoodsType.饮片,   "饮片",   "#389e0d"),
            (GoodsType.中草药, "中草药", "#a0d911"),
            (GoodsType.器械,   "器械",   "#722ed1"),
            (GoodsType.保健,   "保健",   "#fa8c16"),
            (GoodsType.食品,   "食品",   "#13c2c2"),
            (GoodsType.化妆品, "化妆品", "#f759ab"),
            (GoodsType.消毒,   "消毒",   "#eb2f96"),
            (GoodsType.医疗服务, "医疗服务", "#36cfc9"),
            (GoodsType.其他,    "其他",  "#8c8c8c"),
        };

        /// <summary>
        /// 商品库选择面板开关
        /// </summary>
        private bool PickerOpen;

        /// <summary>
        /// 商品库选择加载中
        /// </summary>
        private bool PickerLoading;

        /// <summary>
        /// 当前选中的商品分类（null=全部）
        /// </summary>
        private GoodsType? PickerCategory;

        /// <summary>
        /// 参考列表当前页码与每页条数
        /// </summary>
        private int vPickerPageIndex = 1;
        /// <summary>
        /// The default of 30 matches one of the options in the page-size select.
        /// OnPickerPageSizeChange replaces it and nothing resets it, so a chosen size carries over
        /// to later picker openings.
        /// </summary>
        private int vPickerPageSize  = 30;

        /// <summary>
        /// 参考总条数（服务端查询 count）
        /// </summary>
        private long PickerTotalCount;

        /// <summary>
        /// 参考总页数
        /// </summary>
        private int PickerTotalPages
        {
            get
            {
                // A count of zero or less gives 0 pages. The pager then shows 第 — 页, and the next
                // button is disabled because page 1 is already at or beyond the page count.
                if (PickerTotalCount <= 0) return 0;
                // Rounds up so that a partial last page still counts: 61 items at 30 per page
                // gives 61 / 30 = 2.03, which rounds up to 3 pages.
                return (int)System.Math.Ceiling(PickerTotalCount / (double)vPickerPageSize);
            }
        }

        /// <summary>
        /// 当前页查询结果列表（null=尚未查，空表示查过无结果）
        /// </summary>
        private System.Collections.Generic.List<GoodsBaseinfoEntity> PickerResults;

        /// <summary>
        /// Each sequence number is a fixed constant tied to its call site, so the renderer can
        /// match elements between renders. Helper methods take a starting number, and their callers
        /// leave a gap of matching size after it.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // When hidden, the component produces no output at all, so the overlay and all its
            // children leave the DOM rather than being hidden with CSS.
            if (!Visible) return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "psr-overlay");
            builder.AddAttribute(2, "role", "presentation");
            // Every element and every literal markup string carries the same scope attribute so
            // that the component's isolated style rules match. The markup strings repeat the value
            // inline, so changing ScopeAttr also means editing those strings.
            builder.AddAttribute(3, ScopeAttr);

            builder.OpenElement(4, "div");
            // The with-picker class is added while the picker is open, so the stylesheet can lay
            // out the second column. When the picker is closed the class string ends in a space,
            // which the browser ignores.
            builder.AddAttribute(5, "class", "psr-panel pos-animate-slide-in " + (PickerOpen ? "with-picker" : ""));
            builder.AddAttribute(6, "role", "dialog");
            builder.AddAttribute(7, "aria-modal", "true");
            builder.AddAttribute(8, "aria-label", "缺货登记");
            builder.AddAttribute(9, ScopeAttr);

            // The header uses sequence numbers 10 to 19 and the form side starts at 24, so each
            // helper keeps its own range and no two call sites share a number.
            RenderHeader(builder);
            builder.AddMarkupContent(20, "\n\n            ");

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "psr-body-wrap");
            builder.AddAttribute(23, ScopeAttr);

            RenderFormSide(builder);
            // The picker column exists in the tree only while PickerOpen is true, so closing the
            // picker discards its DOM and the next opening loads fresh results.
            if (PickerOpen)
            {
                RenderPickerSide(builder);
            }

            // These three closes match the overlay, panel and body-wrap elements opened above, in
            // reverse order; any imbalance would shift the nesting of everything after it.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// 标题栏
        /// </summary>
        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "psr-header");
            builder.AddAttribute(12, ScopeAttr);
            builder.AddMarkupContent(13, "<h3 class=\"psr-title\" b-91426dztjk><svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-red, #dc3545)\" stroke-width=\"2\" aria-hidden=\"true\" b-91426dztjk><path d=\"M19 14V6a2 2 0 00-2-2H7a2 2 0 00-2 2v15l3-3 3 3 3-3 3 3\" b-91426dztjk></path>\n                        <line x1=\"9\" y1=\"9\" x2=\"15\" y2=\"9\" b-91426dztjk></line>\n                        <line x1=\"9\" y1=\"12\" x2=\"13\" y2=\"12\" b-91426dztjk></line></svg>\n                    缺货登记\n                </h3>\n                ");

            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "class", "psr-close");
            // Shares OnCloseClick with the footer button. This button is never disabled, so the
            // Submitting check inside OnCloseClick is what blocks closing during a save.
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
            builder.AddAttribute(17, "aria-label", "关闭");
            builder.AddAttribute(18, ScopeAttr);
            builder.AddMarkupContent(19, "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" b-91426dztjk><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\" b-91426dztjk></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\" b-91426dztjk></line></svg>");
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// 左侧登记表单
        /// </summary>
        private void RenderFormSide(RenderTreeBuilder builder)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "psr-form-side");
            builder.AddAttribute(26, ScopeAttr);

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "psr-body");
            builder.AddAttribute(29, ScopeAttr);

            // The success banner is added above the fields rather than replacing them. The entered
            // values therefore stay visible after saving, until the dialog is closed and ResetForm
            // clears them.
            if (Saved)
            {
                builder.AddMarkupContent(30, "<div class=\"psr-success pos-animate-in\" b-91426dztjk><svg width=\"40\" height=\"40\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-green)\" stroke-width=\"2\" b-91426dztjk><circle cx=\"12\" cy=\"12\" r=\"10\" b-91426dztjk></circle>\n                            <polyline points=\"8 12 11 15 16 9\" b-91426dztjk></polyline></svg>\n                        <div class=\"psr-success-text\" b-91426dztjk><strong b-91426dztjk>已登记</strong>\n                            <span b-91426dztjk>店长可在管理端「库存 → 缺货登记」中查看并处理</span></div></div>");
            }

            // The goods section uses sequence numbers 31 to 87 and the customer section 89 to 149;
            // the whitespace markup at 88 and 150 sits in the gaps between them.
            RenderGoodsSection(builder);
            builder.AddMarkupContent(88, "\n\n                ");
            RenderCustomerSection(builder);
            builder.AddMarkupContent(150, "\n\n                ");

            builder.OpenElement(151, "div");
            builder.AddAttribute(152, "class", "psr-section");
            builder.AddAttribute(153, ScopeAttr);
            builder.AddMarkupContent(154, "<div class=\"psr-section-title\" b-91426dztjk>备注</div>\n                    ");
            builder.OpenElement(155, "textarea");
            builder.AddAttribute(156, "class", "pos-input psr-textarea");
            builder.AddAttribute(157, "rows", "3");
            builder.AddAttribute(158, "placeholder", "补充说明（如顾客的特殊要求）");
            builder.AddAttribute(159, "value", vRemark);
            // Writes on every input event and maps a null value to an empty string, which keeps
            // vRemark non-null for the IsNullOrWhiteSpace test at save time.
            builder.AddAttribute(160, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { vRemark = e.Value?.ToString() ?? string.Empty; }));
            builder.AddAttribute(161, ScopeAttr);
            builder.CloseElement();
            builder.CloseElement();

            // The message is added with AddContent, so text built from an exception message is
            // HTML-encoded rather than parsed as markup.
            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                builder.OpenElement(162, "div");
                builder.AddAttribute(163, "class", "psr-error");
                builder.AddAttribute(164, ScopeAttr);
                builder.AddContent(165, ErrorMessage);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.AddMarkupContent(166, "\n\n                ");

            builder.OpenElement(167, "div");
            builder.AddAttribute(168, "class", "psr-footer");
            builder.AddAttribute(169, ScopeAttr);

            builder.OpenElement(170, "button");
            builder.AddAttribute(171, "class", "pos-btn pos-btn-ghost");
            builder.AddAttribute(172, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseClick));
            // Disabling the footer buttons during a save stops a second click from starting
            // another CreateShortage call while the first is still awaited.
            builder.AddAttribute(173, "disabled", Submitting);
            builder.AddAttribute(174, ScopeAttr);
            builder.AddContent(175, Saved ? "关闭" : "取消");
            builder.CloseElement();

            // After a successful save the confirm button is left out, so the same form cannot be
            // submitted again. A new registration needs the dialog to be closed and reopened,
            // which resets the form.
            if (!Saved)
            {
                builder.OpenElement(176, "button");
                builder.AddAttribute(177, "class", "pos-btn pos-btn-green psr-confirm");
                builder.AddAttribute(178, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClick));
                builder.AddAttribute(179, "disabled", Submitting);
                builder.AddAttribute(180, ScopeAttr);
                if (Submitting)
                {
                    builder.AddMarkupContent(181, "<span b-91426dztjk>提交中...</span>");
                }
                else
                {
                    builder.AddMarkupContent(182, "<span b-91426dztjk>提交登记</span>");
                }
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// 商品信息区
        /// </summary>
        private void RenderGoodsSection(RenderTreeBuilder builder)
        {
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "psr-section");
            builder.AddAttribute(33, ScopeAttr);
            builder.AddMarkupContent(34, "<div class=\"psr-section-title\" b-91426dztjk>商品信息</div>\n                    ");

            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "psr-grid");
            builder.AddAttribute(37, ScopeAttr);

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "psr-field psr-field-full");
            builder.AddAttribute(40, ScopeAttr);
            builder.AddMarkupContent(41, "<label b-91426dztjk>商品名称 <span class=\"psr-required\" b-91426dztjk>*</span><small class=\"psr-field-hint\" b-91426dztjk>可手动输入，或点右侧\"选择\"从商品库挑选</small></label>\n                            ");
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "psr-good-name-row");
            builder.AddAttribute(44, ScopeAttr);
            // AddTextInput uses sequence numbers 45 to 52, so the next literal starts at 53. The
            // inputs at 67 and 80 keep the same gap of eight.
            AddTextInput(builder, 45, "如：阿莫西林胶囊", vGoodName, v => vGoodName = v);
            builder.AddMarkupContent(53, "\n                                ");
            builder.OpenElement(54, "button");
            builder.AddAttribute(55, "type", "button");
            // Toggles the picker panel. The active class and the title both follow PickerOpen, so
            // the button reads as a close control while the panel is shown.
            builder.AddAttribute(56, "class", "psr-pick-btn " + (PickerOpen ? "active" : ""));
            builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnTogglePickerClick));
            builder.AddAttribute(58, "title", PickerOpen ? "关闭商品选择" : "从商品库选择");
            builder.AddAttribute(59, ScopeAttr);
            builder.AddMarkupContent(60, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-91426dztjk><path d=\"M21 16V8a2 2 0 00-1-1.73l-7-4a2 2 0 00-2 0l-7 4A2 2 0 003 8v8a2 2 0 001 1.73l7 4a2 2 0 002 0l7-4A2 2 0 0021 16z\" b-91426dztjk></path>\n                                        <polyline points=\"3.27 6.96 12 12.01 20.73 6.96\" b-91426dztjk></polyline></svg>\n                                    ");
            builder.AddMarkupContent(61, "<span b-91426dztjk>选择</span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(62, "\n                        ");

            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "psr-field");
            builder.AddAttribute(65, ScopeAttr);
            builder.AddMarkupContent(66, "<label b-91426dztjk>规格</label>\n                            ");
            AddTextInput(builder, 67, "如：0.25g*24片/盒", vSpec, v => vSpec = v);
            builder.CloseElement();
            builder.AddMarkupContent(75, "\n                        ");

            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "psr-field");
            builder.AddAttribute(78, ScopeAttr);
            builder.AddMarkupContent(79, "<label b-91426dztjk>生产厂家</label>\n                            ");
            AddTextInput(builder, 80, "可留空", vFactory, v => vFactory = v);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// 顾客联系信息区
        /// </summary>
        private void RenderCustomerSection(RenderTreeBuilder builder)
        {
            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "class", "psr-section");
            builder.AddAttribute(91, ScopeAttr);
            builder.AddMarkupContent(92, "<div class=\"psr-section-title\" b-91426dztjk>顾客联系信息</div>\n                    ");

            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "psr-grid");
            builder.AddAttribute(95, ScopeAttr);

            builder.OpenElement(96, "div");
            builder.AddAttribute(97, "class", "psr-field");
            builder.AddAttribute(98, ScopeAttr);
            builder.AddMarkupContent(99, "<label b-91426dztjk>顾客姓名 <span class=\"psr-required\" b-91426dztjk>*</span></label>\n                            ");
            AddTextInput(builder, 100, "如：张先生", vRequester, v => vRequester = v);
            builder.CloseElement();
            builder.AddMarkupContent(108, "\n                        ");

            builder.OpenElement(109, "div");
            builder.AddAttribute(110, "class", "psr-field");
            builder.AddAttribute(111, ScopeAttr);
            builder.AddMarkupContent(112, "<label b-91426dztjk>联系方式 <span class=\"psr-required\" b-91426dztjk>*</span></label>\n                            ");
            AddTextInput(builder, 113, "手机号", vContact, v => vContact = v);
            builder.CloseElement();
            builder.AddMarkupContent(121, "\n                        ");

            builder.OpenElement(122, "div");
            builder.AddAttribute(123, "class", "psr-field");
            builder.AddAttribute(124, ScopeAttr);
            builder.AddMarkupContent(125, "<label b-91426dztjk>要货数量 <span class=\"psr-required\" b-91426dztjk>*</span></label>\n                            ");
            builder.OpenElement(126, "input");
            builder.AddAttribute(127, "class", "pos-input");
            builder.AddAttribute(128, "type", "number");
            builder.AddAttribute(129, "min", "1");
            builder.AddAttribute(130, "step", "1");
            builder.AddAttribute(131, "value", vQuantity);
            // int.TryParse writes 0 into vQuantity when the text is empty or not a whole number,
            // so an erased field leaves 0 and the save is rejected until a positive number is
            // typed. The min and step attributes only guide the browser's spinner and are not
            // checked here.
            builder.AddAttribute(132, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { int.TryParse(e.Value?.ToString(), out vQuantity); }));
            builder.AddAttribute(133, "autocomplete", "new-password");
            builder.AddAttribute(134, ScopeAttr);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(135, "\n                        ");

            builder.OpenElement(136, "div");
            builder.AddAttribute(137, "class", "psr-field");
            builder.AddAttribute(138, ScopeAttr);
            builder.AddMarkupContent(139, "<label b-91426dztjk>紧急程度</label>\n                            ");
            builder.OpenElement(140, "div");
            builder.AddAttribute(141, "class", "psr-urgency-group");
            builder.AddAttribute(142, ScopeAttr);
            // Each chip's lambda captures the foreach variable level, which C# creates fresh for
            // each iteration, so every button sets its own level. All iterations reuse sequence
            // numbers 143 to 149, as loop bodies do.
            foreach (var (level, text, color) in UrgencyOptions)
            {
                var active = vUrgency == level;
                builder.OpenElement(143, "button");
                builder.AddAttribute(144, "type", "button");
                builder.AddAttribute(145, "class", "psr-urgency-chip " + (active ? "active" : ""));
                // Only the active chip gets inline colours. Appending two hex digits to the
                // six-digit colour forms an eight-digit CSS colour whose last pair is the alpha,
                // which gives a faint background in the same hue.
                builder.AddAttribute(146, "style", active ? $"border-color:{color};color:{color};background:{color}14;" : "");
                builder.AddAttribute(147, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { vUrgency = level; }));
                builder.AddAttribute(148, ScopeAttr);
                builder.AddContent(149, text);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// 右侧商品库选择面板
        /// </summary>
        private void RenderPickerSide(RenderTreeBuilder builder)
        {
            builder.OpenElement(183, "div");
            builder.AddAttribute(184, "class", "psr-picker-side");
            builder.AddAttribute(185, ScopeAttr);

            builder.OpenElement(186, "div");
            builder.AddAttribute(187, "class", "psr-picker-cat-bar");
            builder.AddAttribute(188, ScopeAttr);
            builder.OpenElement(189, "button");
            builder.AddAttribute(190, "type", "button");
            // The 全部 chip is active when PickerCategory is null, and null is the category that
            // LoadPickerPageAsync then passes to the DAL.
            builder.AddAttribute(191, "class", "psr-cat-chip " + (!PickerCategory.HasValue ? "active" : ""));
            builder.AddAttribute(192, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSelectCategoryClick(null)));
            builder.AddAttribute(193, ScopeAttr);
            builder.AddMarkupContent(194, "全部");
            builder.CloseElement();
            foreach (var cat in PickerCategories)
            {
                var active = PickerCategory == cat.Type;
                builder.OpenElement(195, "button");
                builder.AddAttribute(196, "type", "button");
                builder.AddAttribute(197, "class", "psr-cat-chip " + (active ? "active" : ""));
                // cat is a fresh variable in each iteration, so each chip's lambda reloads with
                // its own category. The lambda returns the Task from OnSelectCategoryClick, so the
                // callback awaits the load.
                builder.AddAttribute(198, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSelectCategoryClick(cat.Type)));
                builder.AddAttribute(199, "style", active ? $"border-color:{cat.Color};color:{cat.Color};background:{cat.Color}14;" : "");
                builder.AddAttribute(200, ScopeAttr);
                builder.AddContent(201, cat.Label);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(202, "\n\n                        ");

            builder.OpenElement(203, "div");
            builder.AddAttribute(204, "class", "psr-picker-body");
            builder.AddAttribute(205, ScopeAttr);
            // Loading takes priority over any existing results, so the previous page's rows are
            // hidden while a new page is fetched.
            if (PickerLoading)
            {
                builder.AddMarkupContent(206, "<div class=\"psr-picker-empty\" b-91426dztjk>加载中...</div>");
            }
            else if (PickerResults == null || PickerResults.Count == 0)
            {
                // The not-yet-loaded null state and an empty page show the same message. After a
                // load failure the list is also empty, and the reason appears in the form's error
                // area.
                builder.AddMarkupContent(207, "<div class=\"psr-picker-empty\" b-91426dztjk>\n                                    该分类下暂无商品<br b-91426dztjk>\n                                    <small b-91426dztjk>你也可以直接在左侧手动输入商品名称登记</small></div>");
            }
            else
            {
                builder.OpenElement(208, "div");
                builder.AddAttribute(209, "class", "psr-picker-list");
                builder.AddAttribute(210, ScopeAttr);
                foreach (var g in PickerResults)
                {
                    builder.OpenElement(211, "div");
                    builder.AddAttribute(212, "class", "psr-picker-row");
                    // Clicking a row copies its fields into the form. g is the per-iteration
                    // foreach variable, so each row's lambda holds its own entity.
                    builder.AddAttribute(213, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { OnPickGoodsClick(g); }));
                    builder.AddAttribute(214, ScopeAttr);

                    builder.OpenElement(215, "div");
                    builder.AddAttribute(216, "class", "psr-picker-row-name");
                    builder.AddAttribute(217, ScopeAttr);
                    builder.AddContent(218, g.GoodName);
                    builder.CloseElement();
                    builder.AddMarkupContent(219, "\n                                            ");

                    builder.OpenElement(220, "div");
                    builder.AddAttribute(221, "class", "psr-picker-row-meta");
                    builder.AddAttribute(222, ScopeAttr);
                    builder.OpenElement(223, "span");
                    builder.AddAttribute(224, ScopeAttr);
                    builder.AddContent(225, g.GoodCode);
                    builder.CloseElement();
                    // Spec and factory are each added after a separator only when non-empty, so a
                    // row with neither shows just its code.
                    if (!string.IsNullOrEmpty(g.Spec))
                    {
                        builder.OpenElement(226, "span");
                        builder.AddAttribute(227, ScopeAttr);
                        builder.AddMarkupContent(228, "· ");
                        builder.AddContent(229, g.Spec);
                        builder.CloseElement();
                    }
                    if (!string.IsNullOrEmpty(g.Factory))
                    {
                        builder.OpenElement(230, "span");
                        builder.AddAttribute(231, ScopeAttr);
                        builder.AddMarkupContent(232, "· ");
                        builder.AddContent(233, g.Factory);
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(234, "\n\n                        ");

            builder.OpenElement(235, "div");
            builder.AddAttribute(236, "class", "psr-picker-pager");
            builder.AddAttribute(237, ScopeAttr);

            builder.OpenElement(238, "div");
            builder.AddAttribute(239, "class", "psr-page-size-wrap");
            builder.AddAttribute(240, ScopeAttr);
            builder.AddMarkupContent(241, "<span b-91426dztjk>每页</span>\n                                ");
            builder.OpenElement(242, "select");
            builder.AddAttribute(243, "class", "psr-page-size-select");
            // The select's value is the int page size written as text, which matches one of the
            // option values 20, 30, 50 or 100.
            builder.AddAttribute(244, "value", vPickerPageSize);
            builder.AddAttribute(245, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPickerPageSizeChange));
            // The select and both page buttons are disabled while a page loads, so none of these
            // controls can start a second, overlapping load.
            builder.AddAttribute(246, "disabled", PickerLoading);
            builder.AddAttribute(247, ScopeAttr);
            // AddPageSizeOption uses four sequence numbers, seq to seq+3, so each call is followed
            // by whitespace markup at seq+4; for example 248 to 251, then 252.
            AddPageSizeOption(builder, 248, "20");
            builder.AddMarkupContent(252, "\n                                    ");
            AddPageSizeOption(builder, 253, "30");
            builder.AddMarkupContent(257, "\n                                    ");
            AddPageSizeOption(builder, 258, "50");
            builder.AddMarkupContent(262, "\n                                    ");
            AddPageSizeOption(builder, 263, "100");
            builder.CloseElement();
            builder.AddMarkupContent(267, "\n                                ");
            builder.AddMarkupContent(268, "<span b-91426dztjk>条</span>");
            builder.CloseElement();
            builder.AddMarkupContent(269, "\n                            ");

            builder.OpenElement(270, "div");
            builder.AddAttribute(271, "class", "psr-pager-ctrl");
            builder.AddAttribute(272, ScopeAttr);
            builder.OpenElement(273, "button");
            builder.AddAttribute(274, "class", "psr-pager-btn");
            builder.AddAttribute(275, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPickerPrevPageClick));
            // Previous is disabled on page 1. Next, below, is disabled once the index reaches
            // PickerTotalPages, which also covers the zero-page case.
            builder.AddAttribute(276, "disabled", vPickerPageIndex <= 1 || PickerLoading);
            builder.AddAttribute(277, ScopeAttr);
            builder.AddMarkupContent(278, "‹");
            builder.CloseElement();
            builder.AddMarkupContent(279, "\n                                ");
            builder.OpenElement(280, "span");
            builder.AddAttribute(281, "class", "psr-pager-info");
            builder.AddAttribute(282, ScopeAttr);
            // With 61 items at 30 per page, page 2 reads 第 2 / 3 页. With no count it shows a dash
            // instead of 第 1 / 0 页.
            builder.AddContent(283, PickerTotalPages > 0 ? $"第 {vPickerPageIndex} / {PickerTotalPages} 页" : "第 — 页");
            builder.AddMarkupContent(284, "\n                                    ");
            builder.OpenElement(285, "small");
            builder.AddAttribute(286, ScopeAttr);
            builder.AddMarkupContent(287, "共 ");
            builder.AddContent(288, PickerTotalCount);
            builder.AddMarkupContent(289, " 条");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(290, "\n                                ");
            builder.OpenElement(291, "button");
            builder.AddAttribute(292, "class", "psr-pager-btn");
            builder.AddAttribute(293, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPickerNextPageClick));
            builder.AddAttribute(294, "disabled", vPickerPageIndex >= PickerTotalPages || PickerLoading);
            builder.AddAttribute(295, ScopeAttr);
            builder.AddMarkupContent(296, "›");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// 单行文本输入框
        /// </summary>
        private void AddTextInput(RenderTreeBuilder builder, int seq, string placeholder, string value, System.Action<string> setter)
        {
            // Uses eight consecutive sequence numbers starting at seq, so every caller must leave
            // seq+8 free for its next item. The setter receives the raw text on every input event,
            // with null mapped to an empty string.
            builder.OpenElement(seq, "input");
            builder.AddAttribute(seq + 1, "class", "pos-input");
            builder.AddAttribute(seq + 2, "type", "text");
            builder.AddAttribute(seq + 3, "placeholder", placeholder);
            builder.AddAttribute(seq + 4, "value", value);
            builder.AddAttribute(seq + 5, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => setter(e.Value?.ToString() ?? string.Empty)));
            builder.AddAttribute(seq + 6, "autocomplete", "new-password");
            builder.AddAttribute(seq + 7, ScopeAttr);
            builder.CloseElement();
        }

        /// <summary>
        /// 每页条数选项
        /// </summary>
        private static void AddPageSizeOption(RenderTreeBuilder builder, int seq, string size)
        {
            // The option's value and its text are the same string, and OnPickerPageSizeChange
            // parses that value back to an int.
            builder.OpenElement(seq, "option");
            builder.AddAttribute(seq + 1, "value", size);
            builder.AddAttribute(seq + 2, ScopeAttr);
            builder.AddContent(seq + 3, size);
            builder.CloseElement();
        }

        /// <summary>
        /// Runs on every parameter update from the parent, not only when Visible changes, which is
        /// why PrevVisible is tracked.
        /// </summary>
        protected override void OnParametersSet()
        {
            // 隐藏时重置表单，打开时带入预填商品名称
            if (!Visible)
            {
                // Hiding clears the form, the saved flag and the picker state, so each opening
                // starts blank. This also runs on a first parameter set that arrives while hidden.
                ResetForm();
            }
            else if (!PrevVisible && !string.IsNullOrWhiteSpace(PrefillGoodName))
            {
                // Applies only on the hidden-to-shown transition and only for a non-blank prefill,
                // so later parameter updates while open leave the user's edits to vGoodName alone.
                vGoodName = PrefillGoodName.Trim();
            }

            // Recorded last, so the next call compares against the Visible value from this call.
            PrevVisible = Visible;
        }

        /// <summary>
        /// Restores every form and picker field to its starting value except vPickerPageSize, which
        /// keeps the last chosen size.
        /// </summary>
        private void ResetForm()
        {
            vGoodName = string.Empty;
            vSpec     = string.Empty;
            vFactory  = string.Empty;
            vRequester = string.Empty;
            vContact   = string.Empty;
            vQuantity  = 1;
            vUrgency   = 1;
            vRemark    = string.Empty;
            Submitting = false;
            Saved      = false;
            ErrorMessage = string.Empty;

            // 选择面板状态复位
            PickerOpen         = false;
            PickerLoading      = false;
            PickerCategory     = null;
            vPickerPageIndex   = 1;
            PickerTotalCount   = 0;
            PickerResults      = null;
        }

        /// <summary>
        /// 切换商品库选择面板开关。打开面板时首次加载第 1 页。
        /// </summary>
        private async Task OnTogglePickerClick()
        {
            // Opening always restarts at all categories on page 1, whatever was shown before.
            // Closing discards the loaded page through ResetPickerState.
            PickerOpen = !PickerOpen;
            if (PickerOpen)
            {
                // 默认展示所有分类的全部商品，让用户手动挑选
                PickerCategory   = null;
                vPickerPageIndex = 1;
                await LoadPickerPageAsync();
            }
            else
            {
                ResetPickerState();
            }
        }

        /// <summary>
        /// 重置商品选择面板的加载状态到初始态（下次打开重新开始加载）
        /// </summary>
        private void ResetPickerState()
        {
            // Leaves PickerOpen and vPickerPageSize untouched; callers set PickerOpen themselves.
            PickerCategory   = null;
            vPickerPageIndex = 1;
            PickerTotalCount = 0;
            PickerResults    = null;
            PickerLoading    = false;
        }

        /// <summary>
        /// 切换分类
        /// </summary>
        private async Task OnSelectCategoryClick(GoodsType? type)
        {
            // Any category click, including one on the current category, returns to page 1 and
            // reloads, because the old page index may exceed the new category's page count.
            PickerCategory   = type;
            vPickerPageIndex = 1;
            await LoadPickerPageAsync();
        }

        /// <summary>
        /// 上一页
        /// </summary>
        private async Task OnPickerPrevPageClick()
        {
            // Matches the disabled state of the previous button, so a stray event on page 1 does
            // nothing.
            if (vPickerPageIndex <= 1) return;
            vPickerPageIndex--;
            await LoadPickerPageAsync();
        }

        /// <summary>
        /// 下一页
        /// </summary>
        private async Task OnPickerNextPageClick()
        {
            // Compares with the computed page count; with 3 pages, index 3 stops here and no load
            // is issued.
            if (vPickerPageIndex >= PickerTotalPages) return;
            vPickerPageIndex++;
            await LoadPickerPageAsync();
        }

        /// <summary>
        /// 切换每页条数
        /// </summary>
        private async Task OnPickerPageSizeChange(ChangeEventArgs e)
        {
            var s = e.Value?.ToString();
            // Non-numeric or non-positive values are ignored, with no reload. A valid size resets
            // to page 1 because the old index may lie past the new last page: with 120 items, page
            // 4 exists at 30 per page but there are only 2 pages at 100 per page.
            if (int.TryParse(s, out var size) && size > 0)
            {
                vPickerPageSize  = size;
                vPickerPageIndex = 1;
                await LoadPickerPageAsync();
            }
        }

        /// <summary>
        /// 按当前分类 + 页码加载参考列表（每页 vPickerPageSize 条）
        /// </summary>
        private async Task LoadPickerPageAsync()
        {
            // The flag is set and rendered before the query, so the list shows 加载中 and the paging
            // controls are disabled during the wait.
            PickerLoading = true;
            StateHasChanged();

            try
            {
                // 不强制要求选分类；name 传 null 只按分类查询
                var (items, count) = await Task.Run(() =>
                    GoodsBaseinfoDal.GetGoodsPagedForShortagePicker(PickerCategory, null, vPickerPageIndex, vPickerPageSize));
                // A null list becomes an empty one, so after any finished load PickerResults is
                // non-null and the empty message means a query that returned no rows.
                PickerResults    = items ?? new System.Collections.Generic.List<GoodsBaseinfoEntity>();
                PickerTotalCount = count;
            }
            catch (System.Exception ex)
            {
                // The failure text goes to the shared ErrorMessage, shown in the form column. The
                // list and count are cleared, so the pager falls back to 第 — 页.
                ErrorMessage  = "加载商品失败: " + ex.Message;
                PickerResults = new System.Collections.Generic.List<GoodsBaseinfoEntity>();
                PickerTotalCount = 0;
            }
            finally
            {
                // Runs after both success and failure, so the loading flag never stays set once a
                // load has finished.
                PickerLoading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// 从商品库选中一条
        /// 点选后自动带入商品名称 / 规格 / 厂家这 3 个字段
        /// </summary>
        private void OnPickGoodsClick(GoodsBaseinfoEntity g)
        {
            // Null fields on the entity become empty strings, so the text inputs and the blank
            // checks at save time see non-null values.
            vGoodName = g.GoodName ?? string.Empty;
            vSpec     = g.Spec     ?? string.Empty;
            vFactory  = g.Factory  ?? string.Empty;
            ErrorMessage = string.Empty;
            // After a pick, the picker closes, any earlier error is cleared and the picker state
            // is reset, so the next opening reloads from all categories on page 1.
            PickerOpen   = false;
            ResetPickerState();
        }

        /// <summary>
        /// 提交登记
        /// </summary>
        private async Task OnSaveClick()
        {
            // Clearing the message first removes any earlier error, including a picker load
            // failure, before the checks run.
            ErrorMessage = string.Empty;

            // The checks run in form order and stop at the first failure, so only one message
            // shows at a time; whitespace-only text counts as missing.
            if (string.IsNullOrWhiteSpace(vGoodName))
            {
                ErrorMessage = "请填写商品名称";
                return;
            }
            if (string.IsNullOrWhiteSpace(vRequester))
            {
                ErrorMessage = "请填写顾客姓名";
                return;
            }
            if (string.IsNullOrWhiteSpace(vContact))
            {
                ErrorMessage = "请填写顾客联系方式";
                return;
            }
            // Catches the 0 left by a failed parse as well as any negative number typed into the
            // field.
            if (vQuantity <= 0)
            {
                ErrorMessage = "要货数量必须大于 0";
                return;
            }

            // Rendering here, before the await, shows 提交中... and disables the buttons while the
            // call is in flight.
            Submitting = true;
            StateHasChanged();

            try
            {
                // Text is trimmed, and an optional spec, factory or remark is stored as null when
                // blank. The quantity is sent as its decimal string, and every new record starts
                // with ProcessStatus 未采购.
                var entity = new TradeShortageRegistrationEntity
                {
                    GoodName     = vGoodName.Trim(),
                    Spec         = string.IsNullOrWhiteSpace(vSpec)     ? null : vSpec.Trim(),
                    Factory      = string.IsNullOrWhiteSpace(vFactory)  ? null : vFactory.Trim(),
                    Requester         = vRequester.Trim(),
                    RequesterContact  = vContact.Trim(),
                    RequestQuantity   = vQuantity.ToString(),
                    UrgencyLevel      = vUrgency,
                    ProcessStatus     = "未采购",
                    Remark       = string.IsNullOrWhiteSpace(vRemark)  ? null : vRemark.Trim(),
                };

                // A false result keeps the form editable and shows a retry message; only true
                // switches to the saved state.
                var ok = await Task.Run(() => InventoryApiDal.CreateShortage(entity));
                if (ok)
                {
                    Saved = true;
                }
                else
                {
                    ErrorMessage = "登记失败，请重试";
                }
            }
            catch (System.Exception ex)
            {
                // An exception is shown with its message instead of propagating out of the click
                // handler.
                ErrorMessage = "登记异常: " + ex.Message;
            }
            finally
            {
                // Always clears Submitting and re-renders, so the buttons are enabled again after
                // success, failure or an exception.
                Submitting = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Ignores close requests while a save is running. Otherwise it only notifies the parent
        /// through OnClose, which must set Visible to false for the dialog to disappear and reset.
        /// </summary>
        private async Task OnCloseClick()
        {
            if (Submitting) return;
            await OnClose.InvokeAsync();
        }

        // ---------- 渲染锚点 ----------
        private bool SnapVisible;
        /// <summary>
        /// These snapshot fields hold each tracked value as of the last render that ShouldRender
        /// allowed; comparing against them lets the component skip renders when nothing shown has
        /// changed.
        /// </summary>
        private bool SnapSubmitting;
        private bool SnapSaved;
        private string SnapGoodName  = string.Empty;
        private string SnapRequester = string.Empty;
        private string SnapContact   = string.Empty;
        private int    SnapQuantity;
        private byte   SnapUrgency;
        private string SnapRemark    = string.Empty;
        private string SnapSpec      = string.Empty;
        private string SnapFactory   = string.Empty;
        private string SnapError     = string.Empty;
        private bool   SnapPickerOpen;
        private bool   SnapPickerLoading;
        private GoodsType? SnapPickerCategory;
        private int   SnapPickerPageIndex;
        private int   SnapPickerPageSize;
        /// <summary>
        /// PickerTotalCount starts at 0, so -1 here makes the first ShouldRender call report a
        /// change. The results count also uses -1 for a null list, the same value the live side
        /// maps null to.
        /// </summary>
        private long  SnapPickerTotalCount = -1;
        private int   SnapPickerResultsCount = -1;

        /// <summary>
        /// Called before each re-render, including those requested by StateHasChanged and after
        /// event handlers. It returns true only when some tracked field differs from its snapshot,
        /// and in that case refreshes every snapshot at once.
        /// </summary>
        protected override bool ShouldRender()
        {
            var changed = SnapVisible != Visible
                       || SnapSubmitting != Submitting
                       || SnapSaved != Saved
                       || SnapGoodName != vGoodName
                       || SnapRequester != vRequester
                       || SnapContact != vContact
                       || SnapQuantity != vQuantity
                       || SnapUrgency != vUrgency
                       || SnapRemark != vRemark
                       || SnapSpec != vSpec
                       || SnapFactory != vFactory
                       || SnapError != ErrorMessage
                       || SnapPickerOpen != PickerOpen
                       || SnapPickerLoading != PickerLoading
                       || SnapPickerCategory != PickerCategory
                       || SnapPickerPageIndex != vPickerPageIndex
                       || SnapPickerPageSize != vPickerPageSize
                       || SnapPickerTotalCount != PickerTotalCount
                       || SnapPickerResultsCount != (PickerResults?.Count ?? -1);
            // PickerResults is compared by count only, with null counted as -1. Page, category and
            // page-size changes, which drive every reload, are tracked as separate fields.
            if (changed)
            {
                SnapVisible = Visible;
                SnapSubmitting = Submitting;
                SnapSaved = Saved;
                SnapGoodName = vGoodName;
                SnapRequester = vRequester;
                SnapContact = vContact;
                SnapQuantity = vQuantity;
                SnapUrgency = vUrgency;
                SnapRemark = vRemark;
                SnapSpec = vSpec;
                SnapFactory = vFactory;
                SnapError = ErrorMessage;
                SnapPickerOpen = PickerOpen;
                SnapPickerLoading = PickerLoading;
                SnapPickerCategory = PickerCategory;
                SnapPickerPageIndex = vPickerPageIndex;
                SnapPickerPageSize = vPickerPageSize;
                SnapPickerTotalCount = PickerTotalCount;
                SnapPickerResultsCount = PickerResults?.Count ?? -1;
            }
            return changed;
        }

        /// <summary>
        /// 紧急程度选项
        /// </summary>
        private static readonly (byte Level, string Text, string Color)[] UrgencyOptions =
        {
            (1, "一般",   "#52c41a"),
            (2, "紧急",   "#faad14"),
            (3, "非常紧急", "#f5222d")
        };
    }
}
