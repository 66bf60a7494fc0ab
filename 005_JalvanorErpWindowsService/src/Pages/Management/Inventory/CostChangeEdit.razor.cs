/*
 * Page for manually changing the cost price of one goods batch. A keyword goes to
 * GoodsBatchDal.GetGoodsBatchList, the matches are sorted and shown as a pick table, and choosing
 * a row (or a single match) loads that batch into a form for a new price, a reason and a remark.
 * OnSaveClick checks these values, sends them to GoodsBatchCostChangeRecordDal.ManualChangeCost
 * and returns to the cost-change list. All state lives in the component's fields, and every event
 * handler changes those fields before Blazor re-renders. The render tree is built by hand with
 * constant sequence numbers, and a goodCode/batchNo query string can run the search and selection
 * on load.
 */
#pragma warning disable 1591

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Inventory
{
    using AntDesign;
    using Jalvanor.Erp.Dals;
    using Jalvanor.Erp.Models;
    using Jalvanor.Erp.Models.Dtos;
    using Jalvanor.Erp.Models.Params;
    using Jalvanor.Erp.Models.Params.Common;
    using Jalvanor.Erp.Windows.Service.Services;
    using Jalvanor.Erp.Windows.Service.Shared.Components;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;

    /// <summary>
    /// 成本调价（手动）—— 库存 · 批次信息核心功能：
    /// 1) 输入商品编码 / 名称 / 批号 → 搜索定位到具体批次
    /// 2) 录入新成本价与变更原因 → 调用 ManualChangeCost 更新批次成本并写入流水
    /// </summary>
    [Route("/management/inventory/cost-change/edit")]
    public class CostChangeEdit : ComponentBase
    {
        #region Injects

        /// <summary>
        /// Services are set by Blazor's injection before OnInitializedAsync runs, so every handler
        /// below can use them without null checks.
        /// </summary>
        [Inject] private ModelCreatorService ModelCreator { get; set; }
        [Inject] private AppMessageService Message { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private GoodsBatchCostChangeRecordDal GoodsBatchCostChangeRecordDal { get; set; }
        [Inject] private GoodsBatchDal GoodsBatchDal { get; set; }

        #endregion

        /// <summary>样式隔离属性</summary>
        private const string ScopeAttribute = "b-ocet4bex2u";

        /// <summary>
        /// Search keyword, two-way bound to the search input; SearchBatch trims it before querying
        /// and rejects it when blank.
        /// </summary>
        string vKeyword = "";
        /// <summary>
        /// True while SearchBatch is running; it drives the Loading spinner on the search button.
        /// </summary>
        bool Searching;
        /// <summary>
        /// True while OnSaveClick is writing; both save buttons show Loading from it.
        /// </summary>
        bool Saving;
        bool Loading;
        /// <summary>
        /// Sorted matches of the last search. Null means no search yet, or a failed or empty one;
        /// BackToList keeps it so the pick table can be shown again.
        /// </summary>
        List<GoodsBatchDto> SearchResults;
        /// <summary>
        /// The batch being edited. When it is non-null the page shows the batch card and form
        /// instead of the pick table, and CanSave and OnSaveClick read its CostPrice.
        /// </summary>
        GoodsBatchDto SelectedBatch;
        /// <summary>
        /// Price being entered. PickBatch pre-fills it with the batch's current cost, so saving
        /// stays disabled until the user changes it.
        /// </summary>
        decimal NewCostPrice;
        string ChangeReason = "";
        string vRemark = "";

        /// <summary>
        /// One-shot flag read in OnAfterRenderAsync; it starts true so the first render focuses the
        /// search box, and ResetSearch sets it again.
        /// </summary>
        bool ShouldFocusSearch = true;

        /// <summary>
        /// Preset reasons shown as chips under the reason input; clicking one copies its text into
        /// ChangeReason.
        /// </summary>
        private readonly string[] QuickReasons = new[] { "供应商调价", "期初导入错误", "盘点修正", "系统计算偏差" };
        
        /// <summary>
        /// Captured by AddComponentReferenceCapture during rendering, so it stays null until the
        /// search input has been rendered once.
        /// </summary>
        Input<string> SearchInputRef;

        /// <summary>当前选中的批次对应的计量单位（拆零 / 整包）</summary>
        private string CurrentUnit
        {
            get
            {
                // Without a selected batch there is no unit to show, so the form and card get an
                // empty string.
                if (SelectedBatch == null) return string.Empty;
                // Split (loose-unit) batches use ChaiLingUnit and fall back to "个"; whole-package
                // batches use Unit and fall back to "件". For example, a split batch with an empty
                // ChaiLingUnit shows "个".
                if (SelectedBatch.IsChaiLing)
                    return string.IsNullOrEmpty(SelectedBatch.ChaiLingUnit) ? "个" : SelectedBatch.ChaiLingUnit;
                return string.IsNullOrEmpty(SelectedBatch.Unit) ? "件" : SelectedBatch.Unit;
            }
        }

        /// <summary>是否可以保存</summary>
        private bool CanSave =>
            SelectedBatch != null
            && NewCostPrice >= 0
            && NewCostPrice != SelectedBatch.CostPrice
            && !string.IsNullOrWhiteSpace(ChangeReason);

        #region Render

        /// <summary>
        /// The page content goes into EditPageLayout as two fragments: RenderTitle for the header
        /// slot and RenderBody for the main content.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditPageLayout>(0);
            builder.AddAttribute(1, "TitleContent", (RenderFragment)RenderTitle);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderBody);
            builder.CloseComponent();
        }

        /// <summary>
        /// Opens an element and adds the class and the scoped-style attribute. It takes three
        /// sequence numbers (sequence, +1, +2), so callers leave gaps of three between calls;
        /// reusing those numbers would confuse Blazor's diffing.
        /// </summary>
        private static void OpenScoped(RenderTreeBuilder builder, int sequence, string tag, string cssClass = null)
        {
            builder.OpenElement(sequence, tag);
            if (cssClass != null)
                builder.AddAttribute(sequence + 1, "class", cssClass);
            // The attribute is added without a value. Every element rendered here needs it, or the
            // page's scoped CSS rules will not match it.
            builder.AddAttribute(sequence + 2, ScopeAttribute);
        }

        /// <summary>
        /// DateTime.MinValue stands for an unset date and shows as "-"; any other date is formatted
        /// as yyyy-MM-dd, for example 2024-03-05.
        /// </summary>
        private static string FormatDate(DateTime date) =>
            date == DateTime.MinValue ? "-" : date.ToString("yyyy-MM-dd");

        /// <summary>
        /// Same unit rule as CurrentUnit, but for any batch. The pick table needs it because each
        /// row has its own batch rather than SelectedBatch.
        /// </summary>
        private static string UnitOf(GoodsBatchDto batch)
        {
            if (batch.IsChaiLing)
                return string.IsNullOrEmpty(batch.ChaiLingUnit) ? "个" : batch.ChaiLingUnit;
            return string.IsNullOrEmpty(batch.Unit) ? "件" : batch.Unit;
        }

        /// <summary>
        /// Wraps a string as raw markup rather than encoded text. It is used only for fixed labels
        /// and inline SVG icons built in this file.
        /// </summary>
        private static RenderFragment Text(string text) => b => b.AddMarkupContent(0, text);

        /// <summary>顶部标题区：返回按钮 + 标题，右侧取消 / 保存</summary>
        private void RenderTitle(RenderTreeBuilder builder)
        {
            // The title block uses sequences 0–2 (through OpenScoped), so the back button starts
            // at 3.
            OpenScoped(builder, 0, "div", "cost-title-block");
            builder.OpenComponent<AntDesign.Button>(3);
            // The back arrow and both Cancel buttons go to the same list route through
            // OnBackClick. Unsaved input is simply dropped.
            builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackClick));
            builder.AddAttribute(5, "Type", "text");
            builder.AddAttribute(6, "Size", "large");
            builder.AddAttribute(7, "Class", "cost-back-btn");
            builder.AddAttribute(8, "ChildContent", Text("<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-ocet4bex2u><path d=\"M19 12H5M12 19l-7-7 7-7\" b-ocet4bex2u></path></svg>"));
            builder.CloseComponent();
            builder.AddMarkupContent(9, "<div class=\"cost-title-text\" b-ocet4bex2u><span class=\"cost-title-main\" b-ocet4bex2u>新增成本变更</span>\r\n                <span class=\"cost-title-sub\" b-ocet4bex2u>定位批次 → 录入新成本价与变更原因 → 保存，系统自动更新批次成本并写入流水</span></div>");
            builder.CloseElement();

            builder.OpenComponent<AntDesign.Space>(10);
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(space =>
            {
                space.OpenComponent<AntDesign.SpaceItem>(0);
                space.AddAttribute(1, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<AntDesign.Button>(0);
                    item.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackClick));
                    item.AddAttribute(2, "ChildContent", Text("取消"));
                    item.CloseComponent();
                }));
                space.CloseComponent();

                space.OpenComponent<AntDesign.SpaceItem>(2);
                space.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
                {
                    // The header Save button sits inside PermView with the Action "Add|Edit", the
                    // same wrapper the footer button uses.
                    item.OpenComponent<PermView>(0);
                    item.AddAttribute(1, "Action", "Add|Edit");
                    item.AddAttribute(2, "ChildContent", (RenderFragment)(perm =>
                    {
                        perm.OpenComponent<AntDesign.Button>(0);
                        perm.AddAttribute(1, "Type", "primary");
                        perm.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClick));
                        // Loading shows the spinner during the save call, and Disabled follows
                        // CanSave. These are values at render time, so the button only updates
                        // when the component re-renders after a field changes.
                        perm.AddAttribute(3, "Loading", Saving);
                        perm.AddAttribute(4, "Disabled", !CanSave);
                        perm.AddAttribute(5, "ChildContent", Text("保存"));
                        perm.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                space.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>页面主体：查找批次 → 批次列表 / 批次信息 + 调价表单</summary>
        private void RenderBody(RenderTreeBuilder builder)
        {
            // Step 1 card: search bar, then one of three bodies chosen by SelectedBatch and
            // SearchResults.
            OpenScoped(builder, 0, "div", "cost-card");
            builder.AddMarkupContent(3, "<div class=\"cost-card-head\" b-ocet4bex2u><span class=\"cost-step-badge\" b-ocet4bex2u>1</span>\r\n                <span class=\"cost-card-title\" b-ocet4bex2u>查找批次</span>\r\n                <span class=\"cost-card-tip\" b-ocet4bex2u>支持扫条码 / 商品编码 / 名称 / 批号 / 助记码</span></div>");
            OpenScoped(builder, 4, "div", "cost-search-row");
            OpenScoped(builder, 7, "div", "cost-search-input-wrap");
            builder.AddMarkupContent(10, "<svg class=\"cost-search-icon\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-ocet4bex2u><circle cx=\"11\" cy=\"11\" r=\"7\" b-ocet4bex2u></circle><path d=\"M21 21l-4.5-4.5\" b-ocet4bex2u></path></svg>");

            // Enter in this input and a click on the search button both call SearchBatch, so
            // scanning a barcode that ends with Enter starts a search.
            builder.OpenComponent<AntDesign.Input<string>>(11);
            builder.AddAttribute(12, "Placeholder", "扫条码或输入编码 / 名称 / 批号，按回车搜索");
            builder.AddAttribute(13, "OnPressEnter", EventCallback.Factory.Create<KeyboardEventArgs>(this, SearchBatch));
            builder.AddAttribute(14, "Size", "large");
            builder.AddAttribute(15, "Value", vKeyword);
            // ValueChanged writes straight to the field; ValueExpression is passed with it so the
            // input knows which field it is bound to.
            builder.AddAttribute(16, "ValueChanged", EventCallback.Factory.Create<string>(this, (Action<string>)(value => vKeyword = value)));
            builder.AddAttribute(17, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
            // Stores the rendered Input instance so that OnAfterRenderAsync and ClearKeyword can
            // call Focus on it.
            builder.AddComponentReferenceCapture(18, component => SearchInputRef = (Input<string>)component);
            builder.CloseComponent();

            // The × clear button is rendered only while there is text to clear.
            if (!string.IsNullOrEmpty(vKeyword))
            {
                builder.OpenElement(19, "button");
                builder.AddAttribute(20, "type", "button");
                builder.AddAttribute(21, "class", "cost-clear-btn");
                builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearKeyword));
                builder.AddAttribute(23, "title", "清空");
                builder.AddAttribute(24, ScopeAttribute);
                builder.AddMarkupContent(25, "×");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenComponent<AntDesign.Button>(26);
            builder.AddAttribute(27, "Type", "primary");
            builder.AddAttribute(28, "Size", "large");
            builder.AddAttribute(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchBatch));
            builder.AddAttribute(30, "Loading", Searching);
            builder.AddAttribute(31, "ChildContent", Text("搜索"));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // No batch selected: show the guidance panel when there are no results, otherwise the
            // pick table. After a search that auto-picked a single batch, the else branch below
            // shows the form directly.
            if (SelectedBatch == null)
            {
                // Null and an empty list are treated the same, covering the state before any
                // search, a failed search and a search with no match.
                if (SearchResults == null || SearchResults.Count == 0)
                {
                    builder.AddMarkupContent(32, "<div class=\"cost-empty\" b-ocet4bex2u><div class=\"cost-empty-icon\" b-ocet4bex2u><svg width=\"56\" height=\"56\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.3\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-ocet4bex2u><circle cx=\"11\" cy=\"11\" r=\"7\" b-ocet4bex2u></circle>\r\n                        <path d=\"M21 21l-4.5-4.5\" b-ocet4bex2u></path>\r\n                        <path d=\"M11 8v3M11 13.5v.01\" b-ocet4bex2u></path></svg></div>\r\n                <div class=\"cost-empty-title\" b-ocet4bex2u>请先定位要变更成本的批次</div>\r\n                <div class=\"cost-empty-desc\" b-ocet4bex2u>扫条形码或手工输入商品编码 / 名称 / 批号 / 助记码，找到批次后再录入新成本价。</div>\r\n                <ul class=\"cost-empty-tips\" b-ocet4bex2u><li b-ocet4bex2u>支持按商品基础信息或批号直接命中</li>\r\n                    <li b-ocet4bex2u>整包装与拆零是两条独立的批次记录，分别变更</li>\r\n                    <li b-ocet4bex2u>每次变更都会写入成本变更流水，便于追溯</li></ul></div>");
                }
                else
                {
                    // The fragments are passed as RenderFragment content so each one builds its
                    // subtree with its own sequence numbers starting from 0.
                    builder.AddContent(33, (RenderFragment)RenderPickTable);
                }
            }
            else
            {
                // Card and form are rendered together and both read SelectedBatch, which is
                // non-null in this branch.
                builder.AddContent(34, (RenderFragment)RenderBatchCard);
                builder.AddContent(35, (RenderFragment)RenderFormCard);
            }

            // Overlay markup shown while Loading is true, placed above the cards.
            if (Loading)
            {
                builder.AddMarkupContent(36, "<div class=\"dx-grid-loading-overlay\" b-ocet4bex2u><div class=\"dx-grid-loading-box\" b-ocet4bex2u><div class=\"dx-grid-loading-spinner\" b-ocet4bex2u></div>\r\n                    <span b-ocet4bex2u>数据加载中...</span></div></div>");
            }
        }

        /// <summary>搜索出多个批次时的选择列表</summary>
        private void RenderPickTable(RenderTreeBuilder builder)
        {
            // Only rendered when SearchResults has at least one item, so reading Count and
            // enumerating it below does not hit null.
            OpenScoped(builder, 0, "div", "cost-card");
            OpenScoped(builder, 3, "div", "cost-card-head");
            OpenScoped(builder, 6, "span", "cost-card-title");
            builder.AddMarkupContent(9, "匹配到 ");
            OpenScoped(builder, 10, "b", "cost-count");
            // Number of matched batches, at most the page size of 100 that SearchBatch asks for.
            builder.AddContent(13, SearchResults.Count);
            builder.CloseElement();
            builder.AddMarkupContent(14, " 个批次");
            builder.CloseElement();
            builder.AddMarkupContent(15, "<span class=\"cost-card-tip\" b-ocet4bex2u>点击任一行选择要变更的批次</span>");
            builder.CloseElement();

            OpenScoped(builder, 16, "div", "cost-pick-table-wrap");
            OpenScoped(builder, 19, "table", "cost-pick-table");
            builder.AddMarkupContent(22, "<thead b-ocet4bex2u><tr b-ocet4bex2u><th b-ocet4bex2u>商品</th>\r\n                                <th b-ocet4bex2u>批号</th>\r\n                                <th b-ocet4bex2u>类型</th>\r\n                                <th b-ocet4bex2u>生产日期</th>\r\n                                <th b-ocet4bex2u>有效期至</th>\r\n                                <th class=\"t-right\" b-ocet4bex2u>当前成本价</th>\r\n                                <th class=\"t-right\" b-ocet4bex2u>库存</th>\r\n                                <th class=\"t-right\" b-ocet4bex2u></th></tr></thead>");
            OpenScoped(builder, 23, "tbody");

            // Each row uses the same sequence numbers (26–86) on every pass; Blazor matches the
            // rows by position because no key is set.
            foreach (var batch in SearchResults)
            {
                builder.OpenElement(26, "tr");
                builder.AddAttribute(27, "class", "cost-pick-row");
                // The lambda captures the loop's batch; C# gives each foreach pass its own
                // variable, so each row picks its own batch.
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickBatch(batch)));
                builder.AddAttribute(29, ScopeAttribute);

                OpenScoped(builder, 30, "td");
                OpenScoped(builder, 33, "div", "cost-pick-name");
                // Items without a name show the goods code in the name line; the code line below
                // always shows the code.
                builder.AddContent(36, string.IsNullOrEmpty(batch.GoodName) ? batch.GoodCode : batch.GoodName);
                builder.CloseElement();
                OpenScoped(builder, 37, "div", "cost-pick-code");
                builder.AddContent(40, batch.GoodCode);
                builder.AddContent(41, " ");
                builder.AddContent(42, string.IsNullOrEmpty(batch.Spec) ? "" : "· " + batch.Spec);
                builder.CloseElement();
                builder.CloseElement();

                OpenScoped(builder, 43, "td");
                // An empty batch number shows as "-" so the column does not appear blank.
                builder.AddContent(46, string.IsNullOrEmpty(batch.BatchNo) ? "-" : batch.BatchNo);
                builder.CloseElement();

                OpenScoped(builder, 47, "td");
                builder.OpenComponent<AntDesign.Tag>(50);
                builder.AddAttribute(51, "Color", batch.IsChaiLing ? "blue" : "default");
                builder.AddAttribute(52, "ChildContent", Text(batch.IsChaiLing ? "拆零" : "整包装"));
                builder.CloseComponent();
                builder.CloseElement();

                OpenScoped(builder, 53, "td");
                builder.AddContent(56, FormatDate(batch.MftDate));
                builder.CloseElement();

                OpenScoped(builder, 57, "td");
                builder.AddContent(60, FormatDate(batch.UsefulDate));
                builder.CloseElement();

                OpenScoped(builder, 61, "td", "t-right");
                OpenScoped(builder, 64, "span", "cost-pick-price");
                builder.AddMarkupContent(67, "¥ ");
                // N4 gives four decimals with the current culture's separators, for example 12.5
                // becomes 12.5000, matching the four-decimal limit of the price input.
                builder.AddContent(68, batch.CostPrice.ToString("N4"));
                builder.CloseElement();
                builder.CloseElement();

                OpenScoped(builder, 69, "td", "t-right");
                builder.AddContent(72, batch.StockQuantity);
                OpenScoped(builder, 73, "small", "cost-pick-unit");
                builder.AddContent(76, UnitOf(batch));
                builder.CloseElement();
                builder.CloseElement();

                OpenScoped(builder, 77, "td", "t-right");
                builder.OpenElement(80, "button");
                builder.AddAttribute(81, "type", "button");
                builder.AddAttribute(82, "class", "cost-pick-btn");
                // Stops the click from bubbling to the row's own onclick; without it one click on
                // "选择" would call PickBatch twice.
                builder.AddEventStopPropagationAttribute(83, "onclick", true);
                builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickBatch(batch)));
                builder.AddAttribute(85, ScopeAttribute);
                builder.AddMarkupContent(86, "选择");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>选中批次的信息卡片（含当前 / 变更后成本价对比）</summary>
        private void RenderBatchCard(RenderTreeBuilder builder)
        {
            OpenScoped(builder, 0, "div", "cost-card cost-batch-card");
            OpenScoped(builder, 3, "div", "cost-card-head");
            builder.AddMarkupContent(6, "<span class=\"cost-card-title\" b-ocet4bex2u>批次信息</span>");
            // With more than one match the link goes back to the pick table and keeps the results.
            // With a single (auto-picked) match there is no list to go back to, so it offers a new
            // search.
            if (SearchResults != null && SearchResults.Count > 1)
            {
                builder.OpenElement(7, "button");
                builder.AddAttribute(8, "type", "button");
                builder.AddAttribute(9, "class", "cost-link-btn");
                builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackToList));
                builder.AddAttribute(11, ScopeAttribute);
                builder.AddMarkupContent(12, "← 返回批次列表");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(13, "button");
                builder.AddAttribute(14, "type", "button");
                builder.AddAttribute(15, "class", "cost-link-btn");
                builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetSearch));
                builder.AddAttribute(17, ScopeAttribute);
                builder.AddMarkupContent(18, "重新搜索");
                builder.CloseElement();
            }
            builder.CloseElement();

            OpenScoped(builder, 19, "div", "cost-batch-head");
            OpenScoped(builder, 22, "div", "cost-good-name");
            // Same name-or-code fallback as the pick table.
            builder.AddContent(25, string.IsNullOrEmpty(SelectedBatch.GoodName) ? SelectedBatch.GoodCode : SelectedBatch.GoodName);
            builder.CloseElement();
            if (!string.IsNullOrEmpty(SelectedBatch.Spec))
            {
                OpenScoped(builder, 26, "span", "cost-good-spec");
                builder.AddContent(29, SelectedBatch.Spec);
                builder.CloseElement();
            }
            builder.OpenComponent<AntDesign.Tag>(30);
            builder.AddAttribute(31, "Color", SelectedBatch.IsChaiLing ? "blue" : "default");
            builder.AddAttribute(32, "ChildContent", Text(SelectedBatch.IsChaiLing ? "拆零批次" : "整包装批次"));
            builder.CloseComponent();
            builder.CloseElement();

            OpenScoped(builder, 33, "div", "cost-batch-meta");
            OpenScoped(builder, 36, "span");
            builder.AddMarkupContent(39, "编码 ");
            OpenScoped(builder, 40, "b");
            builder.AddContent(43, SelectedBatch.GoodCode);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(44, "<span class=\"cost-meta-dot\" b-ocet4bex2u>·</span>");
            OpenScoped(builder, 45, "span");
            builder.AddMarkupContent(48, "批号 ");
            OpenScoped(builder, 49, "b");
            builder.AddContent(52, SelectedBatch.BatchNo);
            builder.CloseElement();
            builder.CloseElement();
            if (!string.IsNullOrEmpty(SelectedBatch.Factory))
            {
                builder.AddMarkupContent(53, "<span class=\"cost-meta-dot\" b-ocet4bex2u>·</span>");
                OpenScoped(builder, 54, "span");
                builder.AddMarkupContent(57, "厂家 ");
                builder.AddContent(58, SelectedBatch.Factory);
                builder.CloseElement();
            }
            builder.CloseElement();

            OpenScoped(builder, 59, "div", "cost-batch-grid");
            // Each cell gets one sequence number because RenderBatchCell wraps its elements in a
            // region with their own numbering.
            RenderBatchCell(builder, 62, "生产日期", FormatDate(SelectedBatch.MftDate));
            RenderBatchCell(builder, 63, "有效期至", FormatDate(SelectedBatch.UsefulDate));
            // Stock quantity followed by the unit from CurrentUnit, for example "24 盒".
            RenderBatchCell(builder, 64, "库存数量", SelectedBatch.StockQuantity + " " + CurrentUnit);
            RenderBatchCell(builder, 65, "供货商", string.IsNullOrEmpty(SelectedBatch.SupplierName) ? "-" : SelectedBatch.SupplierName);
            builder.CloseElement();

            OpenScoped(builder, 66, "div", "cost-price-row");
            OpenScoped(builder, 69, "div", "cost-price-chip");
            builder.AddMarkupContent(72, "<span class=\"cost-price-label\" b-ocet4bex2u>当前成本价</span>");
            OpenScoped(builder, 73, "span", "cost-price-value");
            builder.AddMarkupContent(76, "¥");
            builder.AddContent(77, SelectedBatch.CostPrice.ToString("N4"));
            builder.CloseElement();
            OpenScoped(builder, 78, "span", "cost-price-unit");
            builder.AddContent(81, "/ ");
            builder.AddContent(82, CurrentUnit);
            builder.CloseElement();
            builder.CloseElement();

            // The comparison chip only appears for a positive new price that differs from the
            // current one. A new price of 0 is still saveable (CanSave allows >= 0), but no
            // comparison is drawn.
            if (NewCostPrice > 0 && NewCostPrice != SelectedBatch.CostPrice)
            {
                var isUp = NewCostPrice > SelectedBatch.CostPrice;
                var diff = Math.Abs(NewCostPrice - SelectedBatch.CostPrice);
                // Percent is taken from the old cost. For example, cost 10.0000 and new 12.5000
                // give diff 2.5000 and 25.00%. An old cost of 0 gives 0% so there is no division
                // by zero.
                var percent = SelectedBatch.CostPrice > 0 ? diff / SelectedBatch.CostPrice * 100 : 0m;

                OpenScoped(builder, 83, "div", "cost-price-arrow");
                builder.AddContent(86, "▶");
                builder.CloseElement();
                // The "up" or "down" class comes from isUp, so the chip's style depends on the
                // direction of the change.
                OpenScoped(builder, 87, "div", "cost-price-chip cost-price-chip-new " + (isUp ? "up" : "down"));
                builder.AddMarkupContent(90, "<span class=\"cost-price-label\" b-ocet4bex2u>变更后成本价</span>");
                OpenScoped(builder, 91, "span", "cost-price-value");
                builder.AddMarkupContent(94, "¥");
                builder.AddContent(95, NewCostPrice.ToString("N4"));
                builder.CloseElement();
                OpenScoped(builder, 96, "span", "cost-price-unit");
                builder.AddContent(99, isUp ? "↑" : "↓");
                builder.AddMarkupContent(100, " ¥");
                builder.AddContent(101, diff.ToString("N4"));
                builder.AddContent(102, " (");
                builder.AddContent(103, percent.ToString("N2"));
                builder.AddContent(104, "%)");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        private static void RenderBatchCell(RenderTreeBuilder builder, int sequence, string label, string value)
        {
            // OpenRegion gives the inner numbers 0–7 their own scope, so the four calls with
            // sequences 62–65 can all reuse them.
            builder.OpenRegion(sequence);
            OpenScoped(builder, 0, "div", "cost-batch-cell");
            // The label is concatenated into raw markup while the value is added with AddContent
            // (encoded text); the callers pass only fixed labels.
            builder.AddMarkupContent(3, "<label b-ocet4bex2u>" + label + "</label>");
            OpenScoped(builder, 4, "span");
            builder.AddContent(7, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>调价表单：新成本价 / 变更原因 / 备注</summary>
        private void RenderFormCard(RenderTreeBuilder builder)
        {
            OpenScoped(builder, 0, "div", "cost-card cost-form-card");
            builder.AddMarkupContent(3, "<div class=\"cost-card-head\" b-ocet4bex2u><span class=\"cost-step-badge\" b-ocet4bex2u>2</span>\r\n                    <span class=\"cost-card-title\" b-ocet4bex2u>录入新成本价</span>\r\n                    <span class=\"cost-card-tip\" b-ocet4bex2u>新成本价与变更原因必填</span></div>");

            OpenScoped(builder, 4, "div", "cost-form-row");
            builder.AddMarkupContent(7, "<div class=\"cost-form-label\" b-ocet4bex2u><span b-ocet4bex2u>新成本价 <em class=\"cost-required\" b-ocet4bex2u>*</em></span>\r\n                        <small b-ocet4bex2u>小数点后最多 4 位</small></div>");
            OpenScoped(builder, 8, "div", "cost-form-input-group");
            // Bound to NewCostPrice; the input's Min of 0 and step of 0.0001 match the form's rule
            // of non-negative prices with up to four decimals.
            builder.OpenComponent<AntDesign.InputNumber<decimal>>(11);
            builder.AddAttribute(12, "Min", 0m);
            builder.AddAttribute(13, "Step", 0.0001m);
            builder.AddAttribute(14, "Size", "large");
            builder.AddAttribute(15, "Style", "flex: 1;");
            builder.AddAttribute(16, "Value", NewCostPrice);
            // Each change replaces NewCostPrice, and the following re-render updates the
            // comparison chip and the enabled state of both save buttons.
            builder.AddAttribute(17, "ValueChanged", EventCallback.Factory.Create<decimal>(this, (Action<decimal>)(value => NewCostPrice = value)));
            builder.AddAttribute(18, "ValueExpression", (Expression<Func<decimal>>)(() => NewCostPrice));
            builder.CloseComponent();
            OpenScoped(builder, 19, "span", "cost-form-unit");
            builder.AddMarkupContent(22, "元 / ");
            builder.AddContent(23, CurrentUnit);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            OpenScoped(builder, 24, "div", "cost-form-row");
            builder.AddMarkupContent(27, "<div class=\"cost-form-label\" b-ocet4bex2u><span b-ocet4bex2u>变更原因 <em class=\"cost-required\" b-ocet4bex2u>*</em></span>\r\n                        <small b-ocet4bex2u>便于后续追溯</small></div>");
            OpenScoped(builder, 28, "div", "cost-form-input-group cost-form-reason-group");
            builder.OpenComponent<AntDesign.Input<string>>(31);
            builder.AddAttribute(32, "Placeholder", "如：供应商调价 / 期初导入错误 / 盘点修正...");
            builder.AddAttribute(33, "Size", "large");
            builder.AddAttribute(34, "Value", ChangeReason);
            builder.AddAttribute(35, "ValueChanged", EventCallback.Factory.Create<string>(this, (Action<string>)(value => ChangeReason = value)));
            builder.AddAttribute(36, "ValueExpression", (Expression<Func<string>>)(() => ChangeReason));
            builder.CloseComponent();
            OpenScoped(builder, 37, "div", "cost-reason-quick");
            // All chips share sequence numbers 40–45; the lambda captures each reason separately,
            // so a chip always sets its own text.
            foreach (var reason in QuickReasons)
            {
                builder.OpenElement(40, "button");
                builder.AddAttribute(41, "type", "button");
                // A chip is marked active only when ChangeReason equals its text exactly, so
                // editing the text by hand clears the highlight.
                builder.AddAttribute(42, "class", "cost-reason-chip " + (ChangeReason == reason ? "active" : ""));
                builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeReason = reason));
                builder.AddAttribute(44, ScopeAttribute);
                builder.AddContent(45, reason);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            OpenScoped(builder, 46, "div", "cost-form-row");
            builder.AddMarkupContent(49, "<div class=\"cost-form-label\" b-ocet4bex2u><span b-ocet4bex2u>备注</span>\r\n                        <small b-ocet4bex2u>选填</small></div>");
            OpenScoped(builder, 50, "div", "cost-form-input-group");
            builder.OpenComponent<AntDesign.Input<string>>(53);
            builder.AddAttribute(54, "Placeholder", "其他补充说明（选填）");
            builder.AddAttribute(55, "Size", "large");
            builder.AddAttribute(56, "Value", vRemark);
            builder.AddAttribute(57, "ValueChanged", EventCallback.Factory.Create<string>(this, (Action<string>)(value => vRemark = value)));
            builder.AddAttribute(58, "ValueExpression", (Expression<Func<string>>)(() => vRemark));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // Footer actions repeat the header's Cancel and Save, with the same handlers, Saving
            // and CanSave checks and PermView wrapper.
            OpenScoped(builder, 59, "div", "cost-foot-actions");
            builder.OpenComponent<AntDesign.Button>(62);
            builder.AddAttribute(63, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackClick));
            builder.AddAttribute(64, "ChildContent", Text("取消"));
            builder.CloseComponent();
            builder.OpenComponent<PermView>(65);
            builder.AddAttribute(66, "Action", "Add|Edit");
            builder.AddAttribute(67, "ChildContent", (RenderFragment)(perm =>
            {
                perm.OpenComponent<AntDesign.Button>(0);
                perm.AddAttribute(1, "Type", "primary");
                perm.AddAttribute(2, "Size", "large");
                perm.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClick));
                perm.AddAttribute(4, "Loading", Saving);
                perm.AddAttribute(5, "Disabled", !CanSave);
                perm.AddAttribute(6, "ChildContent", Text("确认变更"));
                perm.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        #endregion

        protected override async Task OnInitializedAsync()
        {
            // Reads the current absolute URL once on start so a link like ?goodCode=…&batchNo=…
            // can open the page with a batch already located.
            var uri = Navigation.ToAbsoluteUri(Navigation.Uri);
            var qs = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(uri.Query);
            // 支持 ?goodCode=XXX (+ optional ?batchNo=YY) 自动搜索
            if (qs.TryGetValue("goodCode", out var codeVal) && !string.IsNullOrWhiteSpace(codeVal))
            {
                // The code is trimmed and placed in the search box, so the user sees exactly what
                // SearchBatch searched for.
                var code = codeVal.ToString().Trim();
                vKeyword = code;
                // Awaited so SearchResults is filled (and a single match already picked) before
                // the batchNo check below runs.
                await SearchBatch();
                // 若同时带 batchNo，则自动选中匹配的批次
                if (qs.TryGetValue("batchNo", out var bnVal) && !string.IsNullOrWhiteSpace(bnVal) && SearchResults != null)
                {
                    // Exact, case-sensitive match on the batch number. When a whole-package and a
                    // split batch share that number, the sort puts IsChaiLing false first, so the
                    // whole-package batch is chosen.
                    var match = SearchResults.FirstOrDefault(b => b.BatchNo == bnVal.ToString());
                    if (match != null)
                    {
                        PickBatch(match);
                    }
                }
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The flag is cleared before the await, so a re-render during Focus does not focus
            // again; ResetSearch sets it to request another focus.
            if (ShouldFocusSearch && SearchInputRef != null)
            {
                ShouldFocusSearch = false;
                try
                {
                    // Failures from Focus are ignored; a missing focus should not break the page.
                    await SearchInputRef.Focus();
                }
                catch
                {
                }
            }
        }

        private async Task ClearKeyword()
        {
            // Clearing the keyword also hides the × button on the next render. The results and the
            // selected batch stay as they are.
            vKeyword = "";
            if (SearchInputRef != null)
            {
                try
                {
                    await SearchInputRef.Focus();
                }
                catch { }
            }
        }

        private void ResetSearch()
        {
            // Returns to the empty state: selection, results, form fields and keyword are all
            // cleared, and the flag makes the next render focus the search box again.
            SelectedBatch = null;
            SearchResults = null;
            NewCostPrice = 0;
            ChangeReason = "";
            vRemark = "";
            vKeyword = "";
            ShouldFocusSearch = true;
        }

        private void BackToList()
        {
            // Only the selection and form are cleared; SearchResults is kept, so the body falls
            // back to the pick table.
            SelectedBatch = null;
            // 调价表单一并清空（语义："放弃这张调价单，回到批次列表"）——
            // 用户后续再选同批次时表单是全新状态，不会沾着上一次未保存的输入。
            NewCostPrice = 0;
            ChangeReason = "";
            vRemark = "";
        }

        private void OnBackClick()
        {
            // Leaves without saving; the list route is the same one OnSaveClick goes to after a
            // successful save.
            Navigation.NavigateTo("/management/inventory/cost-change");
        }

        /// <summary>
        /// 根据关键字搜索批次：商品编码 / 名称 / 批号 / 助记码 / 统一代码
        /// 不过滤库存数量 —— 便于 0 库存商品也能改价
        /// </summary>
        private async Task SearchBatch()
        {
            // Blank input (including Enter on an empty box) shows a warning and does not query,
            // leaving earlier results untouched.
            if (string.IsNullOrWhiteSpace(vKeyword))
            {
                await Message.Warning("请先输入商品编码、名称或批号");
                return;
            }

            // Set before the query so the search button shows a spinner; the finally block always
            // resets it.
            Searching = true;
            try
            {
                var param = ModelCreator.Create<GetGoodsBatchinfoListParam>();
                param.Keyword = vKeyword.Trim();
                // Both flags widen the search: split batches and batches with zero or negative
                // stock come back too, so any batch can be repriced.
                param.ContainsChailing = true;      // 拆零批次也要查出来
                param.ContainsZeroAndNegative = true; // 0 库存及负库存的批次也要查
                // 拉大 PageSize，防止上限漏查（成本调价是低频操作，不必追求性能）
                param.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 100 };

                // The DAL call is synchronous, so Task.Run moves it off the render thread and the
                // spinner can show while it runs.
                var result = await Task.Run(() => GoodsBatchDal.GetGoodsBatchList(param));
                // Any earlier selection is dropped only once the query has returned; a failed
                // query clears it in the catch block instead.
                SelectedBatch = null;

                // A null result and an empty Values list both count as no match and clear the
                // previous results.
                if (result == null || result.Values.Count == 0)
                {
                    SearchResults = null;
                    await Message.Warning("未找到匹配的批次，请确认关键字后重试");
                    return;
                }

                // 按商品编码 + 批号排，让同一商品的批次放在一起方便区分
                SearchResults = result.Values
                    .OrderBy(b => b.GoodCode)
                    .ThenBy(b => b.BatchNo)
                    .ThenBy(b => b.IsChaiLing)
                    .ToList();

                // 若只搜出一个批次，直接进入调价表单，省一步操作
                if (SearchResults.Count == 1)
                {
                    // PickBatch also pre-fills the price and clears reason and remark, exactly as
                    // a click in the table would.
                    PickBatch(SearchResults[0]);
                }
            }
            catch (Exception ex)
            {
                // Only the exception's message is shown; results and selection are cleared so the
                // page returns to the guidance panel.
                await Message.Error("搜索失败: " + ex.Message);
                SearchResults = null;
                SelectedBatch = null;
            }
            finally
            {
                // Runs on success, on the early return for no match and on failure, so the button
                // never stays stuck loading.
                Searching = false;
            }
        }

        /// <summary>选定某个批次后进入调价表单；预填当前成本价，由人工修改</summary>
        private void PickBatch(GoodsBatchDto b)
        {
            // Setting this switches the body from the pick table to the batch card and form on the
            // next render.
            SelectedBatch = b;
            // Starting from the current cost means NewCostPrice equals CostPrice, so CanSave is
            // false until the price is changed. Reason and remark are reset so input from another
            // batch does not carry over.
            NewCostPrice = b.CostPrice;
            ChangeReason = "";
            vRemark = "";
        }

        private async Task OnSaveClick()
        {
            // These checks follow the same rules as CanSave, but they also show a message
            // explaining which rule failed.
            if (SelectedBatch == null)
            {
                await Message.Warning("请先选择一个批次");
                return;
            }
            if (NewCostPrice < 0)
            {
                await Message.Warning("新成本价不能为负数");
                return;
            }
            // Decimal comparison, so 12.5 and 12.5000 count as the same and are rejected as no
            // change.
            if (NewCostPrice == SelectedBatch.CostPrice)
            {
                await Message.Warning("新成本价与当前成本价相同，无需变更");
                return;
            }
            if (string.IsNullOrWhiteSpace(ChangeReason))
            {
                await Message.Warning("请填写变更原因");
                return;
            }

            // Saving stays true until the finally block, so the buttons show loading during the
            // write.
            Saving = true;
            try
            {
                // The batch is identified by goods code, batch number and the split flag together,
                // because a whole-package and a split batch can share a code and batch number.
                var input = ModelCreator.Create<ManualCostChangeParam>();
                input.GoodCode = SelectedBatch.GoodCode;
                input.BatchNo = SelectedBatch.BatchNo;
                input.IsChaiLing = SelectedBatch.IsChaiLing;
                input.NewCostPrice = NewCostPrice;
                input.ChangeReason = ChangeReason.Trim();
                // The reason is trimmed (it is already known not to be blank); a null remark
                // becomes an empty string.
                input.Remark = vRemark?.Trim() ?? string.Empty;

                // ManualChangeCost is synchronous, so it runs through Task.Run; any exception it
                // throws goes to the catch block below.
                await Task.Run(() => GoodsBatchCostChangeRecordDal.ManualChangeCost(input));

                // Navigation only follows a write that did not throw, so the user sees the success
                // message before leaving.
                await Message.Success("成本价变更成功");
                // 保存成功后返回成本变更列表页
                Navigation.NavigateTo("/management/inventory/cost-change");
            }
            catch (Exception ex)
            {
                // On failure the page stays open with the batch and form input unchanged, so the
                // user can retry.
                await Message.Error("变更失败: " + ex.Message);
            }
            finally
            {
                // Resetting here matters only when the page stays open (on failure), where it
                // re-enables the save buttons.
                Saving = false;
            }
        }
    }
}
