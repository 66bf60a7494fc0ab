/*
 * Compares each good's stored stock with the total of its batches and, once the user confirms,
 * writes corrections for the goods that differ. On initialization, LoadPreviewAsync fills Diffs
 * from InventoryCorrectionDal.PreviewAsync. The count properties, banner, statistic cards and
 * footer all read Diffs on every render. The table keeps no data of its own: it calls
 * OnQueryAsync, which pages Diffs in memory. Confirming sends only the inconsistent rows to
 * ApplyAsync. While that runs, Applying locks the buttons and draws an overlay, the parent is told
 * through OnApplyingChanged, and a JS-side guard is switched on; DisableGuardAsync or DisposeAsync
 * switches it off again.
 */
#nullable disable

using System.Linq.Expressions;
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Inventory.Components;

/// <summary>
/// 库存批次合计差异比对 / 校正面板（Banner + 统计卡 + 比对列表 + 底部操作区）
/// </summary>
public class InventoryCorrectionPreviewPanel : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// JS interop is used only by EnableGuardAsync and DisableGuardAsync to call the
    /// inventoryCorrectionGuard enable and disable functions.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// Goods to compare. LoadPreviewAsync requires at least one code for every Type except
    /// NewBatchInventory; a null or empty list makes it stop with a warning and leave Diffs empty.
    /// </summary>
    [Parameter] public List<string>? GoodCodes { get; set; }

    /// <summary>
    /// Invoked only after ApplyAsync succeeds, with the affected count that ApplyAsync returned. It
    /// is not invoked when the apply throws.
    /// </summary>
    [Parameter] public EventCallback<int> OnConfirmed { get; set; }

    /// <summary>
    /// Raised by OnCancelClick, which ignores the click while Applying is true.
    /// </summary>
    [Parameter] public EventCallback OnCancel { get; set; }

    /// <summary>
    /// Receives true just before ApplyAsync starts and false in the finally block afterwards.
    /// NotifyApplyingAsync skips it when no delegate is attached.
    /// </summary>
    [Parameter] public EventCallback<bool> OnApplyingChanged { get; set; }

    /// <summary>
    /// 校正方式 1=按整包装为准  2=按拆零为准  3=新增库存（忽略传入的 GoodCodes）
    /// </summary>
    [Parameter] public InventoryCorrectionType Type { get; set; } = InventoryCorrectionType.InstallInitialByPacket;

    /// <summary>
    /// Used for the warning shown when no codes are given and for the error and success toasts from
    /// loading and applying.
    /// </summary>
    [Inject] private AppMessageService Message { get; set; } = default!;

    /// <summary>
    /// Supplies PreviewAsync, which builds the comparison rows, and ApplyAsync, which writes the
    /// corrections and returns the number of goods it updated.
    /// </summary>
    [Inject] private InventoryCorrectionDal InventoryCorrectionDal { get; set; } = default!;

    /// <summary>预览结果集</summary>
    private List<InventoryCorrectionPreviewDto> Diffs = new();

    /// <summary>
    /// True only while LoadPreviewAsync runs. Because OnInitializedAsync yields during the load,
    /// the first render already shows the info banner, the spinner and the loading empty text.
    /// </summary>
    private bool Loading;

    /// <summary>
    /// True from the start of OnConfirmClick's apply until its finally block. It disables both
    /// footer buttons, turns the confirm button into a loading button, shows the overlay, and makes
    /// repeated confirm or cancel clicks return at once.
    /// </summary>
    private bool Applying;

    /// <summary>应用中的商品总数，用于执行中的提示文案展示</summary>
    private int ApplyingTotal;

    /// <summary>校正执行期间是否已挂载 beforeunload 防护（避免 Dispose 时漏解绑）</summary>
    private bool GuardEnabled;

    /// <summary>
    /// Captured on the table's first render. LoadPreviewAsync uses it to make the table query Diffs
    /// again after a reload.
    /// </summary>
    private BootstrapBlazor.Components.Table<InventoryCorrectionPreviewDto>? UcTable;

    /// <summary>表格可选的每页条数</summary>
    private static readonly IEnumerable<int> PageSizes = new[] { 20, 30, 50, 100 };

    // ============================================================================
    // 计算属性
    // ============================================================================

    /// <summary>比对总行数（与 Diffs 一致）</summary>
    private int TotalCount => Diffs.Count;

    /// <summary>需校正数（不一致条数）</summary>
    private int NeedsCorrectionCount => Diffs.Count(d => d.IsConsistent == false);

    /// <summary>一致数（不含无库存行）</summary>
    private int ConsistentCount => Diffs.Count(d => d.IsConsistent && !d.IsEmptyStock);

    /// <summary>无库存数（两侧均 0）</summary>
    private int EmptyStockCount => Diffs.Count(d => d.IsEmptyStock);

    /// <summary>需校正且没有任何批次的商品数（校正后将被置 0）</summary>
    private int ZeroBatchNeedFixCount => Diffs.Count(d => d.HasNoBatch && !d.IsConsistent);

    /// <summary>主体 Banner 样式（按状态：橙色需校正 / 绿色一致 / 蓝色加载中）</summary>
    private string BannerClass
    {
        get
        {
            if (Loading)
            {
                return "banner-info";
            }

            // An empty Diffs gives the ok style, not warn, because nothing needs correction.
            // BannerTitle then explains the empty case with its own text.
            return NeedsCorrectionCount > 0 ? "banner-warn" : "banner-ok";
        }
    }

    /// <summary>Banner 主标题（按状态动态变化）</summary>
    private string BannerTitle
    {
        get
        {
            if (Loading)
            {
                return "正在比对商品库存与批次合计…";
            }

            // Checked before TotalCount, so any inconsistent row takes precedence over the
            // all-consistent and nothing-to-compare titles.
            if (NeedsCorrectionCount > 0)
            {
                return $"共 {NeedsCorrectionCount} 个商品需要校正";
            }

            if (TotalCount > 0)
            {
                return "全部商品库存一致，无需校正";
            }

            return "没有商品可供比对";
        }
    }

    /// <summary>Banner 副标题（统一显示比对总数、一致、无库存统计）</summary>
    private string BannerSubtitle
    {
        get
        {
            if (Loading)
            {
                return "正在加载，请稍候";
            }

            if (TotalCount > 0)
            {
                if (NeedsCorrectionCount > 0)
                {
                    // Example: 10 rows, 3 inconsistent (1 of them with no batch) and 7 consistent
                    // (2 of those with empty stock) give total 10, consistent 5, empty 2, plus the
                    // zero-batch suffix for 1.
                    return $"共比对 {TotalCount} 个 · 一致 {ConsistentCount} · 无库存 {EmptyStockCount}"
                        + (ZeroBatchNeedFixCount > 0 ? $" · 含 {ZeroBatchNeedFixCount} 个零批次将被强制置 0" : string.Empty);
                }
                return $"共比对 {TotalCount} 个商品 · 全部已与批次合计对齐";
            }

            return "未筛选到任何商品";
        }
    }

    // ============================================================================
    // 渲染
    // ============================================================================

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so Blazor's diff can match nodes between renders.
        // The two branches of each if/else use different numbers (6 and 7, 39/44/45) so that
        // switching branches replaces the node.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "inv-corr-panel");

        // 顶部 Banner
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "inv-corr-banner " + BannerClass);
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "inv-corr-banner-icon");
        // The spinner replaces the icon while loading. After loading, the icon is a check whenever
        // nothing needs correction, which includes an empty result.
        if (Loading)
        {
            builder.AddMarkupContent(6, "<span class=\"inv-corr-banner-spinner\"></span>");
        }
        else
        {
            builder.OpenComponent<AntDesign.Icon>(7);
            builder.AddAttribute(8, "Type", NeedsCorrectionCount == 0 ? "check-circle" : "exclamation-circle");
            builder.AddAttribute(9, "Theme", "filled");
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "inv-corr-banner-body");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "inv-corr-banner-title");
        builder.AddContent(14, BannerTitle);
        builder.CloseElement();
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "inv-corr-banner-sub");
        builder.AddContent(17, BannerSubtitle);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // 统计卡
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "inv-corr-stats");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "inv-corr-stat card-total");
        builder.AddMarkupContent(22, "<div class=\"stat-label\">参与比对</div>");
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "stat-value");
        builder.AddContent(25, TotalCount);
        builder.CloseElement();
        builder.AddMarkupContent(26, "<div class=\"stat-foot\">商品</div>");
        builder.CloseElement();

        builder.OpenElement(27, "div");
        // The active suffix highlights a card only when its count is above zero; the CSS in
        // PanelStyle colours only the .active variants.
        builder.AddAttribute(28, "class", "inv-corr-stat card-need " + (NeedsCorrectionCount > 0 ? "active" : ""));
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "stat-label");
        builder.OpenComponent<AntDesign.Icon>(31);
        builder.AddAttribute(32, "Type", "warning");
        builder.CloseComponent();
        builder.AddContent(33, " 需校正");
        builder.CloseElement();
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "stat-value");
        builder.AddContent(36, NeedsCorrectionCount);
        builder.CloseElement();
        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "stat-foot");
        // The foot line shows the zero-batch warning first, because those goods are a subset of
        // NeedsCorrectionCount. The general mismatch text appears only when no zero-batch good is
        // among them.
        if (ZeroBatchNeedFixCount > 0)
        {
            builder.OpenElement(39, "span");
            builder.AddAttribute(40, "class", "stat-foot-warn");
            builder.AddContent(41, "含 ");
            builder.AddContent(42, ZeroBatchNeedFixCount);
            builder.AddContent(43, " 个零批次将置 0");
            builder.CloseElement();
        }
        else if (NeedsCorrectionCount > 0)
        {
            builder.AddMarkupContent(44, "<span>商品库存与批次不符</span>");
        }
        else
        {
            builder.AddMarkupContent(45, "<span>无</span>");
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(46, "div");
        // ConsistentCount leaves out empty-stock rows, so consistent empty goods show only on the
        // next card.
        builder.AddAttribute(47, "class", "inv-corr-stat card-ok " + (ConsistentCount > 0 ? "active" : ""));
        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "stat-label");
        builder.OpenComponent<AntDesign.Icon>(50);
        builder.AddAttribute(51, "Type", "check-circle");
        builder.CloseComponent();
        builder.AddContent(52, " 库存一致");
        builder.CloseElement();
        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", "stat-value");
        builder.AddContent(55, ConsistentCount);
        builder.CloseElement();
        builder.AddMarkupContent(56, "<div class=\"stat-foot\">已与批次合计一致</div>");
        builder.CloseElement();

        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "inv-corr-stat card-empty " + (EmptyStockCount > 0 ? "active" : ""));
        builder.OpenElement(59, "div");
        builder.AddAttribute(60, "class", "stat-label");
        builder.OpenComponent<AntDesign.Icon>(61);
        builder.AddAttribute(62, "Type", "inbox");
        builder.CloseComponent();
        builder.AddContent(63, " 无库存");
        builder.CloseElement();
        builder.OpenElement(64, "div");
        builder.AddAttribute(65, "class", "stat-value");
        builder.AddContent(66, EmptyStockCount);
        builder.CloseElement();
        builder.AddMarkupContent(67, "<div class=\"stat-foot\">两侧均为 0</div>");
        builder.CloseElement();

        builder.CloseElement();

        // 比对列表
        builder.OpenElement(68, "div");
        builder.AddAttribute(69, "class", "inv-corr-table-wrapper");
        builder.OpenComponent<BootstrapBlazor.Components.Table<InventoryCorrectionPreviewDto>>(70);
        // The table gets its rows only through this callback. It never receives Diffs directly, so
        // it must be told to query again whenever Diffs is replaced.
        builder.AddAttribute(71, "OnQueryAsync", new Func<QueryPageOptions, Task<QueryData<InventoryCorrectionPreviewDto>>>(OnQueryAsync));
        builder.AddAttribute(72, "IsBordered", true);
        builder.AddAttribute(73, "ShowEmpty", true);
        // Evaluated on each render, so the table shows the loading text until LoadPreviewAsync
        // sets Loading back to false.
        builder.AddAttribute(74, "EmptyText", Loading ? "正在加载…" : "没有商品可供比对");
        builder.AddAttribute(75, "IsMultipleSelect", false);
        builder.AddAttribute(76, "ShowToolbar", false);
        builder.AddAttribute(77, "ShowSearch", false);
        builder.AddAttribute(78, "ShowExtendButtons", false);
        builder.AddAttribute(79, "ShowDefaultButtons", false);
        builder.AddAttribute(80, "IsPagination", true);
        // Matches the 20-row fallback in OnQueryAsync and the first entry of PageSizes.
        builder.AddAttribute(81, "PageItems", (int?)20);
        builder.AddAttribute(82, "PageItemsSource", PageSizes);
        builder.AddAttribute(83, "IsFixedHeader", true);
        builder.AddAttribute(84, "TableColumns", new RenderFragment<InventoryCorrectionPreviewDto>(BuildTableColumns));
        // Runs after each render of the table and keeps the latest instance for LoadPreviewAsync's
        // refresh.
        builder.AddComponentReferenceCapture(85, table => UcTable = (BootstrapBlazor.Components.Table<InventoryCorrectionPreviewDto>)table);
        builder.CloseComponent();
        builder.CloseElement();

        // 底部操作区
        builder.OpenElement(86, "div");
        builder.AddAttribute(87, "class", "inv-corr-footer");
        builder.OpenElement(88, "div");
        builder.AddAttribute(89, "class", "inv-corr-footer-hint");
        // The hint is empty when Diffs is empty; only the buttons are then shown.
        if (NeedsCorrectionCount > 0)
        {
            builder.OpenComponent<AntDesign.Icon>(90);
            builder.AddAttribute(91, "Type", "info-circle");
            builder.CloseComponent();
            builder.AddContent(92, " ");
            builder.OpenElement(93, "span");
            builder.AddContent(94, "需校正项已置顶，确认后将");
            builder.OpenElement(95, "b");
            builder.AddContent(96, "仅写入这 ");
            builder.AddContent(97, NeedsCorrectionCount);
            builder.AddContent(98, " 个商品");
            builder.CloseElement();
            builder.AddContent(99, "，一致项不会被修改。");
            builder.CloseElement();
        }
        else if (TotalCount > 0)
        {
            builder.OpenComponent<AntDesign.Icon>(100);
            builder.AddAttribute(101, "Type", "check-circle");
            builder.AddAttribute(102, "Theme", "filled");
            builder.CloseComponent();
            builder.AddContent(103, " ");
            builder.AddMarkupContent(104, "<span>所有商品库存与批次合计完全一致，无需任何修改。</span>");
        }
        builder.CloseElement();
        // BuildFooterButtons is passed as the Space's child content, so it re-runs, and re-reads
        // Applying and the counts, on every render of this panel.
        builder.OpenComponent<AntDesign.Space>(105);
        builder.AddAttribute(106, "ChildContent", (RenderFragment)BuildFooterButtons);
        builder.CloseComponent();
        builder.CloseElement();

        // 执行中遮罩
        if (Applying)
        {
            // Drawn last inside the panel root, so the absolutely positioned overlay (see
            // PanelStyle) covers the banner, cards, table and footer while Applying is true.
            builder.OpenElement(107, "div");
            builder.AddAttribute(108, "class", "inv-corr-applying-overlay");
            builder.AddAttribute(109, "role", "alert");
            builder.AddAttribute(110, "aria-live", "assertive");
            builder.OpenElement(111, "div");
            builder.AddAttribute(112, "class", "inv-corr-applying-card");
            builder.AddMarkupContent(113, "<div class=\"inv-corr-applying-spinner\"></div>");
            builder.AddMarkupContent(114, "<div class=\"inv-corr-applying-title\">正在执行库存校正</div>");
            builder.OpenElement(115, "div");
            builder.AddAttribute(116, "class", "inv-corr-applying-detail");
            builder.AddContent(117, "共 ");
            builder.OpenElement(118, "b");
            builder.AddContent(119, ApplyingTotal);
            builder.CloseElement();
            builder.AddContent(120, " 个商品正在按事务批量更新…");
            builder.CloseElement();
            builder.AddMarkupContent(121, "<div class=\"inv-corr-applying-warn\">请勿关闭、刷新页面或重复点击，操作过程中此弹窗与按钮将自动锁定。</div>");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        // The style block sits after the root div is closed, so the component renders two
        // top-level nodes: the panel and its style element.
        builder.AddMarkupContent(122, PanelStyle);
    }

    /// <summary>底部按钮：取消 / 关闭 + 确认校正</summary>
    private void BuildFooterButtons(RenderTreeBuilder builder)
    {
        // The cancel item is always present. Its label reads close when nothing needs correction,
        // since there is nothing to cancel.
        builder.OpenComponent<AntDesign.SpaceItem>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(itemBuilder =>
        {
            itemBuilder.OpenComponent<AntDesign.Button>(0);
            // Disabled while Applying is true. OnCancelClick also checks Applying, so a click that
            // arrives anyway does nothing.
            itemBuilder.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelClick));
            itemBuilder.AddAttribute(2, "Disabled", Applying);
            itemBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(textBuilder =>
                textBuilder.AddContent(0, NeedsCorrectionCount == 0 ? "关闭" : "取消")));
            itemBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        // The confirm button is not rendered at all when every row is consistent, so
        // OnConfirmClick's empty-list check only guards a stale click.
        if (NeedsCorrectionCount > 0)
        {
            builder.OpenComponent<AntDesign.SpaceItem>(2);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<AntDesign.Button>(0);
                itemBuilder.AddAttribute(1, "Type", "primary");
                itemBuilder.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConfirmClick));
                itemBuilder.AddAttribute(3, "Loading", Applying);
                // Also disabled while Loading, so the user cannot confirm against a Diffs list
                // that is about to be replaced.
                itemBuilder.AddAttribute(4, "Disabled", Loading || Applying);
                itemBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(textBuilder =>
                    textBuilder.AddContent(0, Applying ? $"校正中…（共 {ApplyingTotal} 个商品）" : $"确认校正（{NeedsCorrectionCount} 个商品）")));
                itemBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>比对列表的全部列定义</summary>
    private RenderFragment BuildTableColumns(InventoryCorrectionPreviewDto context)
    {
        // Each AddColumn call opens its own region with sequences 0 to 12. The column's inner
        // sequence numbers 0 to 8 therefore restart per column without clashing.
        return builder =>
        {
            AddColumn<string>(builder, 0, "状态", 100, BootstrapBlazor.Components.Alignment.Center, false,
                context.GoodCode, v => context.GoodCode = v, () => context.GoodCode,
                item => cell =>
                {
                    // GetStatusVisual returns the pill's class, label and icon together, so the
                    // status column and the statistic cards classify rows by the same flags.
                    var (className, text, icon) = GetStatusVisual(item.Row);
                    cell.OpenElement(0, "span");
                    cell.AddAttribute(1, "class", "inv-corr-pill " + className);
                    cell.OpenComponent<AntDesign.Icon>(2);
                    cell.AddAttribute(3, "Type", icon);
                    cell.CloseComponent();
                    cell.OpenElement(4, "span");
                    cell.AddContent(5, text);
                    cell.CloseElement();
                    cell.CloseElement();
                });

            // The number shown is the row's position in the whole Diffs list plus one, not its
            // position on the page. With 20 rows per page, the first row of page 2 shows 21.
            AddColumn<string>(builder, 1, "序号", 60, BootstrapBlazor.Components.Alignment.Center, false,
                context.GoodCode, v => context.GoodCode = v, () => context.GoodCode,
                item => cell => cell.AddContent(0, Diffs.IndexOf(item.Row) + 1));

            AddColumn<string>(builder, 2, "商品编码", 120, null, null,
                context.GoodCode, v => context.GoodCode = v, () => context.GoodCode,
                item => cell =>
                {
                    cell.OpenElement(0, "span");
                    cell.AddAttribute(1, "class", "cell-good-code");
                    cell.AddContent(2, item.Row.GoodCode);
                    cell.CloseElement();
                });

            AddColumn<string>(builder, 3, "商品名称", 220, null, null,
                context.GoodName, v => context.GoodName = v, () => context.GoodName,
                item => cell =>
                {
                    cell.OpenElement(0, "span");
                    cell.AddAttribute(1, "class", "cell-goods-name");
                    // Shows a dash for null or empty text so the cell is never blank. Spec and
                    // Unit below follow the same rule.
                    cell.AddContent(2, string.IsNullOrEmpty(item.Row.GoodName) ? "-" : item.Row.GoodName);
                    cell.CloseElement();
                });

            AddColumn<string>(builder, 4, "规格", 140, null, null,
                context.Spec, v => context.Spec = v, () => context.Spec,
                item => cell =>
                {
                    cell.OpenElement(0, "span");
                    cell.AddContent(1, string.IsNullOrEmpty(item.Row.Spec) ? "-" : item.Row.Spec);
                    cell.CloseElement();
                });

            AddColumn<string>(builder, 5, "单位", 70, null, null,
                context.Unit, v => context.Unit = v, () => context.Unit,
                item => cell =>
                {
                    cell.OpenElement(0, "span");
                    cell.AddContent(1, string.IsNullOrEmpty(item.Row.Unit) ? "-" : item.Row.Unit);
                    cell.CloseElement();
                });

            AddColumn<int>(builder, 6, "校正前·整包装", 110, BootstrapBlazor.Components.Alignment.Center, null,
                context.PreStockQuantity, v => context.PreStockQuantity = v, () => context.PreStockQuantity,
                item => cell =>
                {
                    cell.OpenElement(0, "span");
                    // Passing false selects the plain style for inconsistent rows. The after
                    // columns pass true to get the emphasised style (see QtyCellClass).
                    cell.AddAttribute(1, "class", QtyCellClass(item.Row, item.Row.PreStockQuantity, false));
                    cell.AddContent(2, item.Row.PreStockQuantity);
                    cell.CloseElement();
                });

            AddColumn<int>(builder, 7, "校正后·整包装", 110, BootstrapBlazor.Components.Alignment.Center, null,
                context.AfterStockQuantity, v => context.AfterStockQuantity = v, () => context.AfterStockQuantity,
                item => cell =>
                {
                    cell.OpenElement(0, "span");
                    cell.AddAttribute(1, "class", QtyCellClass(item.Row, item.Row.AfterStockQuantity, true));
                    cell.OpenElement(2, "b");
                    cell.AddContent(3, item.Row.AfterStockQuantity);
                    cell.CloseElement();
                    cell.CloseElement();
                });

            // The template ignores the bound field and draws StockDiff through RenderDiffCell,
            // which shows a check instead of a number for consistent rows.
            AddColumn<int>(builder, 8, "整包装差异", 100, BootstrapBlazor.Components.Alignment.Center, false,
                context.PreStockQuantity, v => context.PreStockQuantity = v, () => context.PreStockQuantity,
                item => cell => cell.AddContent(0, RenderDiffCell(item.Row.StockDiff, item.Row.IsConsistent)));

            AddColumn<int>(builder, 9, "校正前·拆零", 100, BootstrapBlazor.Components.Alignment.Center, null,
                context.PreChaiLingStockQuantity, v => context.PreChaiLingStockQuantity = v, () => context.PreChaiLingStockQuantity,
                item => cell =>
                {
                    cell.OpenElement(0, "span");
                    cell.AddAttribute(1, "class", QtyCellClass(item.Row, item.Row.PreChaiLingStockQuantity, false));
                    cell.AddContent(2, item.Row.PreChaiLingStockQuantity);
                    cell.CloseElement();
                });

            AddColumn<int>(builder, 10, "校正后·拆零", 100, BootstrapBlazor.Components.Alignment.Center, null,
                context.AfterChaiLingStockQuantity, v => context.AfterChaiLingStockQuantity = v, () => context.AfterChaiLingStockQuantity,
                item => cell =>
                {
                    cell.OpenElement(0, "span");
                    cell.AddAttribute(1, "class", QtyCellClass(item.Row, item.Row.AfterChaiLingStockQuantity, true));
                    cell.OpenElement(2, "b");
                    cell.AddContent(3, item.Row.AfterChaiLingStockQuantity);
                    cell.CloseElement();
                    cell.CloseElement();
                });

            AddColumn<int>(builder, 11, "拆零差异", 100, BootstrapBlazor.Components.Alignment.Center, false,
                context.PreChaiLingStockQuantity, v => context.PreChaiLingStockQuantity = v, () => context.PreChaiLingStockQuantity,
                item => cell => cell.AddContent(0, RenderDiffCell(item.Row.ChaiLingStockDiff, item.Row.IsConsistent)));

            AddColumn<int>(builder, 12, "批次数", 70, BootstrapBlazor.Components.Alignment.Center, null,
                context.BatchCount, v => context.BatchCount = v, () => context.BatchCount,
                item => cell =>
                {
                    // A good with no batches shows a warning tag and returns early. Only goods
                    // with at least one batch get the info tag with their count.
                    if (item.Row.BatchCount == 0)
                    {
                        cell.AddMarkupContent(0, "<span class=\"inv-corr-mini-tag mini-tag-warn\">0</span>");
                        return;
                    }

                    cell.OpenElement(1, "span");
                    cell.AddAttribute(2, "class", "inv-corr-mini-tag mini-tag-info");
                    cell.AddContent(3, item.Row.BatchCount);
                    cell.CloseElement();
                });
        };
    }

    /// <summary>输出一列 TableColumn（绑定字段 + 自定义模板）</summary>
    private void AddColumn<TType>(RenderTreeBuilder builder, int sequence, string text, int width,
        BootstrapBlazor.Components.Alignment? align, bool? sortable,
        TType field, Action<TType> setField, Expression<Func<TType>> fieldExpression,
        RenderFragment<TableColumnContext<InventoryCorrectionPreviewDto, TType>> template)
    {
        // The region makes the fixed inner sequences 0 to 8 unique for each column; without it,
        // every column would reuse the same sequence numbers.
        builder.OpenRegion(sequence);
        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<InventoryCorrectionPreviewDto, TType>>(0);
        builder.AddAttribute(1, "Text", text);
        builder.AddAttribute(2, "Width", (int?)width);
        // A null align leaves Align unset, so the table's own default alignment applies. Sortable
        // is handled the same way below.
        if (align.HasValue)
        {
            builder.AddAttribute(3, "Align", align);
        }
        if (sortable.HasValue)
        {
            builder.AddAttribute(4, "Sortable", sortable);
        }
        // Field, FieldChanged and FieldExpression form the standard Blazor binding triple.
        // TableColumn needs them to identify the column, while Template alone decides what each
        // cell shows.
        builder.AddAttribute(5, "Field", field);
        builder.AddAttribute(6, "FieldChanged", EventCallback.Factory.Create<TType>(this, setField));
        builder.AddAttribute(7, "FieldExpression", fieldExpression);
        builder.AddAttribute(8, "Template", template);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    // ============================================================================
    // 行级视觉映射（状态药丸、单元类、Diff 渲染）
    // ============================================================================

    /// <summary>生成状态药丸的样式类 / 文案 / 图标</summary>
    private (string ClassName, string Text, string Icon) GetStatusVisual(InventoryCorrectionPreviewDto row)
    {
        // Consistency is checked first, so empty stock shows only on consistent rows, and an
        // inconsistent row with no batch gets the zero-batch pill instead of the generic one.
        if (row.IsConsistent)
        {
            if (row.IsEmptyStock)
            {
                return ("pill-empty", "无库存", "inbox");
            }
            return ("pill-ok", "已一致", "check");
        }

        if (row.HasNoBatch)
        {
            return ("pill-zero-batch", "零批次", "exclamation");
        }

        return ("pill-need", "需校正", "warning");
    }

    // ============================================================================
    // 列表查询（Table 接管分页 / 排序）
    // ============================================================================

    /// <summary>根据当前 Diffs 进行内存分页，避免一次性渲染大量行</summary>
    private Task<QueryData<InventoryCorrectionPreviewDto>> OnQueryAsync(QueryPageOptions options)
    {
        // A zero or negative page size or page index from the table falls back to 20 rows and page
        // 1, so Skip never gets a negative count.
        var pageSize = options.PageItems > 0 ? options.PageItems : 20;
        var pageIndex = options.PageIndex > 0 ? options.PageIndex : 1;

        // Example: PageItems 30 and PageIndex 3 skip 60 rows and take rows 61 to 90. If Diffs has
        // only 70 rows, rows 61 to 70 are returned.
        var pagedItems = Diffs
            .Skip((pageIndex - 1) * pageSize)
            .Take(pageSize)
            .ToList();

        // TotalCount is the full Diffs count, not the page size, so the pager can work out how
        // many pages there are.
        return Task.FromResult(new QueryData<InventoryCorrectionPreviewDto>
        {
            Items = pagedItems,
            TotalCount = Diffs.Count,
        });
    }

    // ============================================================================
    // 生命周期
    // ============================================================================

    protected override async Task OnInitializedAsync()
    {
        // Loads the comparison once, when the component is initialized. Changing GoodCodes or Type
        // later does not reload it.
        await LoadPreviewAsync();
    }

    // ============================================================================
    // 比对查询与校正执行
    // ============================================================================

    private async Task LoadPreviewAsync()
    {
        // Set before the first await so the render that happens while the preview is awaited shows
        // the loading state.
        Loading = true;
        try
        {
            IEnumerable<string>? codesArg = GoodCodes;
            // Every type except NewBatchInventory needs at least one code. For those types a null
            // or empty GoodCodes gives an empty preview and a warning, without calling the DAL.
            if (Type != InventoryCorrectionType.NewBatchInventory && (codesArg is null || !codesArg.Any()))
            {
                Diffs = new List<InventoryCorrectionPreviewDto>();
                await Message.Warning("未选中任何行，无法执行批次库存校正");
                // Returning from inside try still runs the finally block and clears Loading, but
                // it skips the table refresh below. The table keeps whatever it last queried.
                return;
            }

            // 新增库存方式忽略传入的 GoodCodes，对全部商品执行
            if (Type == InventoryCorrectionType.NewBatchInventory)
            {
                // Passing null asks PreviewAsync for all goods, as the comment above states for
                // this type.
                codesArg = null;
            }

            // 查询放到后台线程执行，避免阻塞渲染线程
            var result = await Task.Run(() => InventoryCorrectionDal.PreviewAsync(codesArg));
            // A null result is treated as no rows, so the count properties never see a null Diffs.
            Diffs = result ?? new List<InventoryCorrectionPreviewDto>();
        }
        catch (Exception ex)
        {
            // On any failure the error text is shown and Diffs is emptied, so no rows from a
            // previous load stay confirmable.
            await Message.Error("库存比对失败：" + ex.Message);
            Diffs = new List<InventoryCorrectionPreviewDto>();
        }
        finally
        {
            // Cleared in finally so the loading banner and empty text cannot stay after a warning,
            // an error or a normal load.
            Loading = false;
        }

        // 数据刷新后强制 Table 重新查询，避免出现“上一次切换的老数据”残留
        if (UcTable is not null)
        {
            // Makes the table call OnQueryAsync again against the new Diffs. When the reference
            // has not been captured yet, there is no rendered table to refresh.
            await UcTable.QueryAsync();
        }
    }

    /// <summary>用户在底部点击“确认校正”按钮时触发</summary>
    private async Task OnConfirmClick()
    {
        // Stops a second confirm from starting a parallel ApplyAsync while the first is still
        // running.
        if (Applying)
        {
            return;
        }

        // 只提交不一致的行
        var needsCorrection = Diffs.Where(d => !d.IsConsistent).ToList();
        // Nothing to write when every row is consistent; the method returns before any state
        // changes.
        if (needsCorrection.Count == 0)
        {
            return;
        }

        // 进入「校正执行中」状态，执行期间界面锁定
        ApplyingTotal = needsCorrection.Count;
        // ApplyingTotal is set before Applying so the first render with the overlay already shows
        // the correct count.
        Applying = true;
        // The parent is notified before the apply starts, so it can lock its own controls for the
        // whole run.
        await NotifyApplyingAsync(true);
        // 执行过程中挂上 beforeunload 防护
        await EnableGuardAsync();
        // Requests a render so the overlay, the disabled cancel button and the loading confirm
        // button appear while ApplyAsync is still running.
        StateHasChanged();

        try
        {
            // Only the inconsistent rows are sent, together with the current Type. Consistent rows
            // are never written.
            var affected = await InventoryCorrectionDal.ApplyAsync(needsCorrection, Type);
            await Message.Success($"校正完成，共更新 {affected} 个商品的库存");
            // Diffs is not reloaded here; after a successful apply, what happens next is up to the
            // OnConfirmed handler.
            await OnConfirmed.InvokeAsync(affected);
        }
        catch (Exception ex)
        {
            // A failure shows the error and leaves Diffs unchanged, so the user can confirm again
            // once the lock is released.
            await Message.Error("库存校正执行失败：" + ex.Message);
        }
        finally
        {
            // Reset in finally so the panel is unlocked after success or failure alike. Otherwise
            // an exception would leave the overlay up and the buttons disabled.
            Applying = false;
            ApplyingTotal = 0;
            // 无论成功或失败，都解除防护并退出 applying，避免界面永久锁定
            await DisableGuardAsync();
            // The parent receives false after the guard is removed, mirroring the true sent before
            // the apply.
            await NotifyApplyingAsync(false);
            StateHasChanged();
        }
    }

    /// <summary>用户在底部点击“取消 / 关闭”按钮时触发</summary>
    private async Task OnCancelClick()
    {
        // Cancelling is ignored mid-apply, so the parent cannot close the panel while ApplyAsync
        // is running.
        if (Applying)
        {
            return;
        }

        await OnCancel.InvokeAsync();
    }

    private async Task NotifyApplyingAsync(bool value)
    {
        // Without this check, an unset callback would still be invoked; with it, the apply flow
        // runs the same whether or not the parent listens.
        if (OnApplyingChanged.HasDelegate)
        {
            await OnApplyingChanged.InvokeAsync(value);
        }
    }

    private async Task EnableGuardAsync()
    {
        try
        {
            // If the JS call throws, for example because the function is not defined on the page,
            // the catch leaves GuardEnabled false and the apply goes ahead without the guard.
            await JS.InvokeVoidAsync("inventoryCorrectionGuard.enable");
            // Set only after the JS call succeeds, so DisableGuardAsync calls disable only when
            // enable actually ran.
            GuardEnabled = true;
        }
        catch
        {
            // JS 互操作不可用时 UI 流程照常执行
            GuardEnabled = false;
        }
    }

    private async Task DisableGuardAsync()
    {
        // Makes repeated calls cheap and harmless: after OnConfirmClick's finally has disabled the
        // guard, the call from DisposeAsync returns here.
        if (!GuardEnabled)
        {
            return;
        }

        try
        {
            await JS.InvokeVoidAsync("inventoryCorrectionGuard.disable");
        }
        catch
        {
            // 忽略，Dispose 时不能抛异常
        }
        finally
        {
            // Cleared even when the disable call throws, so a failing disable is not retried on
            // every later call.
            GuardEnabled = false;
        }
    }

    /// <summary>组件销毁时按 GuardEnabled 解除 beforeunload 防护</summary>
    public async ValueTask DisposeAsync()
    {
        // Covers a panel removed in the middle of an apply, before OnConfirmClick's finally has
        // run. Exceptions from JS interop are swallowed inside DisableGuardAsync.
        await DisableGuardAsync();
    }

    /// <summary>渲染比对差异单元：一致行显示 ✓，不一致行按正负分色显示数值</summary>
    private RenderFragment RenderDiffCell(int diff, bool consistent)
    {
        return builder =>
        {
            // A consistent row shows the check mark whatever the diff value is.
            if (consistent)
            {
                builder.OpenElement(0, "span");
                builder.AddAttribute(1, "class", "inv-corr-diff-check");
                builder.AddContent(2, new MarkupString("&#10003;"));
                builder.CloseElement();
            }
            else
            {
                // Example: diff 5 gives +5 with the positive class, -3 gives -3 with the negative
                // class, and 0 gives 0 with the zero class. Zero can occur on an inconsistent row
                // whose other quantity differs.
                var cls = diff > 0 ? "cell-qty-pos" : (diff < 0 ? "cell-qty-neg" : "cell-qty-zero");
                builder.OpenElement(0, "span");
                builder.AddAttribute(1, "class", cls);
                // Only positive values get an explicit plus sign; negative values already carry
                // their minus from ToString.
                builder.AddContent(2, (diff > 0 ? "+" : string.Empty) + diff.ToString());
                builder.CloseElement();
            }
        };
    }

    /// <summary>根据一致与否 + 数值大小决定比对行库存数量的样式
    ///   - 一致行 → 0 为灰色，其余绿色
    ///   - 不一致行 → 校正前普通色，校正后强调色</summary>
    private string QtyCellClass(InventoryCorrectionPreviewDto row, int value, bool after = false)
    {
        // For consistent rows the after flag is ignored. Zero is muted and any other value,
        // negatives included, uses the ok style.
        if (row.IsConsistent)
        {
            if (value == 0)
            {
                return "cell-qty-muted";
            }

            return "cell-qty-ok";
        }

        // For inconsistent rows only the after flag decides the style, so corrected values stand
        // out from the current ones whatever their size.
        return after ? "cell-qty-after-emph" : "cell-qty";
    }

    /// <summary>
    /// Stylesheet emitted with every render. Its class names match those set in BuildRenderTree and
    /// the cell templates; the banner-ok/warn/info and .active variants are the state classes
    /// chosen in code, and the inv-corr-spin animation is shared by the banner and overlay
    /// spinners.
    /// </summary>
    private const string PanelStyle = @"<style>
    .inv-corr-panel {
        position: relative;
        display: flex;
        flex-direction: column;
        gap: 12px;
        height: 100%;
        min-height: 0;
    }

    /* ============ 顶部 Banner ============ */
    .inv-corr-banner {
        flex: 0 0 auto;
        display: flex;
        align-items: center;
        gap: 14px;
        padding: 14px 18px;
        border-radius: 8px;
        border: 1px solid transparent;
        background: linear-gradient(135deg, #f0f5ff 0%, #e6f7ff 100%);
    }
    .inv-corr-banner.banner-ok {
        background: linear-gradient(135deg, #f6ffed 0%, #d9f7be 100%);
        border-color: #b7eb8f;
    }
    .inv-corr-banner.banner-warn {
        background: linear-gradient(135deg, #fff7e6 0%, #ffe7ba 100%);
        border-color: #ffd591;
    }
    .inv-corr-banner.banner-info {
        background: linear-gradient(135deg, #f0f5ff 0%, #d6e4ff 100%);
        border-color: #adc6ff;
    }
    .inv-corr-banner-icon {
        font-size: 28px;
        line-height: 1;
        display: inline-flex;
        align-items: center;
    }
    .inv-corr-banner.banner-ok .inv-corr-banner-icon { color: #52c41a; }
    .inv-corr-banner.banner-warn .inv-corr-banner-icon { color: #fa8c16; }
    .inv-corr-banner.banner-info .inv-corr-banner-icon { color: #1677ff; }
    .inv-corr-banner-body { display: flex; flex-direction: column; gap: 2px; flex: 1; }
    .inv-corr-banner-title { font-size: 16px; font-weight: 600; color: #1f2937; }
    .inv-corr-banner-sub { font-size: 12px; color: #64748b; }
    .inv-corr-banner-spinner {
        display: inline-block;
        width: 22px;
        height: 22px;
        border-radius: 50%;
        border: 2.5px solid #c7d2fe;
        border-top-color: #1677ff;
        animation: inv-corr-spin 0.8s linear infinite;
    }

    /* ============ 4 张统计卡 ============ */
    .inv-corr-stats {
        flex: 0 0 auto;
        display: grid;
        grid-template-columns: repeat(4, 1fr);
        gap: 10px;
    }
    .inv-corr-stat {
        position: relative;
        padding: 12px 14px;
        border-radius: 8px;
        background: #ffffff;
        border: 1px solid #e2e8f0;
        transition: all 0.18s ease;
    }
    .inv-corr-stat::before {
        content: '';
        position: absolute;
        left: 0; top: 10%; bottom: 10%;
        width: 3px;
        border-radius: 0 3px 3px 0;
        background: #cbd5e1;
    }
    .inv-corr-stat .stat-label {
        font-size: 12px;
        color: #64748b;
        display: flex;
        align-items: center;
        gap: 4px;
    }
    .inv-corr-stat .stat-value {
        font-size: 26px;
        font-weight: 700;
        line-height: 1.15;
        margin-top: 2px;
        color: #1f2937;
        font-feature-settings: 'tnum';
    }
    .inv-corr-stat .stat-foot {
        font-size: 11px;
        color: #94a3b8;
        margin-top: 2px;
        height: 16px;
    }
    .inv-corr-stat .stat-foot-warn { color: #fa8c16; font-weight: 500; }

    .inv-corr-stat.card-total::before { background: #94a3b8; }
    .inv-corr-stat.card-need::before { background: #cbd5e1; }
    .inv-corr-stat.card-ok::before { background: #cbd5e1; }
    .inv-corr-stat.card-empty::before { background: #cbd5e1; }

    .inv-corr-stat.card-need.active {
        background: linear-gradient(135deg, #fff7e6 0%, #ffffff 70%);
        border-color: #ffd591;
    }
    .inv-corr-stat.card-need.active::before { background: #fa8c16; }
    .inv-corr-stat.card-need.active .stat-value { color: #d4380d; }
    .inv-corr-stat.card-need.active .stat-label { color: #ad4e00; }

    .inv-corr-stat.card-ok.active {
        background: linear-gradient(135deg, #f6ffed 0%, #ffffff 70%);
        border-color: #b7eb8f;
    }
    .inv-corr-stat.card-ok.active::before { background: #52c41a; }
    .inv-corr-stat.card-ok.active .stat-value { color: #389e0d; }
    .inv-corr-stat.card-ok.active .stat-label { color: #237804; }

    .inv-corr-stat.card-empty.active {
        background: linear-gradient(135deg, #fafafa 0%, #ffffff 70%);
        border-color: #d9d9d9;
    }
    .inv-corr-stat.card-empty.active::before { background: #8c8c8c; }
    .inv-corr-stat.card-empty.active .stat-value { color: #595959; }

    /* ============ 表格容器 ============ */
    .inv-corr-table-wrapper {
        flex: 1 1 auto;
        min-height: 0;
        display: flex;
        flex-direction: column;
        overflow: hidden;
        border-radius: 6px;
    }
    .inv-corr-table-wrapper > .table-container,
    .inv-corr-table-wrapper > div {
        flex: 1 1 auto;
        min-height: 0;
        display: flex;
        flex-direction: column;
    }
    .inv-corr-table-wrapper .table-wrapper {
        flex: 1 1 auto;
        min-height: 0;
        overflow: auto;
    }

    /* ============ 行内：状态药丸 ============ */
    .inv-corr-pill {
        display: inline-flex;
        align-items: center;
        gap: 4px;
        padding: 2px 8px;
        border-radius: 12px;
        font-size: 12px;
        font-weight: 500;
        line-height: 1.6;
        white-space: nowrap;
    }
    .inv-corr-pill .anticon { font-size: 12px; }
    .pill-need {
        background: #fff2e8;
        color: #d4380d;
        border: 1px solid #ffbb96;
    }
    .pill-zero-batch {
        background: #fff1f0;
        color: #cf1322;
        border: 1px solid #ffa39e;
    }
    .pill-ok {
        background: #f6ffed;
        color: #389e0d;
        border: 1px solid #b7eb8f;
    }
    .pill-empty {
        background: #fafafa;
        color: #8c8c8c;
        border: 1px solid #d9d9d9;
    }

    /* ============ 行内：数量单元 ============ */
    .cell-qty { color: #1f2937; font-feature-settings: 'tnum'; }
    .cell-qty-muted { color: #94a3b8; font-feature-settings: 'tnum'; }
    .cell-qty-ok { color: #389e0d; font-feature-settings: 'tnum'; }
    .cell-qty-after-emph { color: #d4380d; font-feature-settings: 'tnum'; }
    .cell-qty-pos { color: #52c41a; font-weight: 600; }
    .cell-qty-neg { color: #fa541c; font-weight: 600; }
    .cell-qty-zero { color: #cbd5e1; }

    /* 一致行的 ✓ */
    .inv-corr-diff-check {
        color: #52c41a;
        font-size: 16px;
        display: inline-flex;
        align-items: center;
    }

    /* 批次数 mini tag */
    .inv-corr-mini-tag {
        display: inline-flex;
        align-items: center;
        justify-content: center;
        min-width: 26px;
        padding: 0 6px;
        height: 20px;
        border-radius: 10px;
        font-size: 12px;
        font-weight: 500;
        font-feature-settings: 'tnum';
    }
    .mini-tag-info { background: #e6f7ff; color: #096dd9; border: 1px solid #91d5ff; }
    .mini-tag-warn { background: #fff1f0; color: #cf1322; border: 1px solid #ffa39e; }

    /* ============ 底部 ============ */
    .inv-corr-footer {
        flex: 0 0 auto;
        display: flex;
        justify-content: space-between;
        align-items: center;
        padding-top: 10px;
        border-top: 1px solid #f0f0f0;
        gap: 12px;
    }
    .inv-corr-footer-hint {
        font-size: 12px;
        color: #64748b;
        display: flex;
        align-items: center;
        gap: 6px;
    }
    .inv-corr-footer-hint .anticon { color: #1677ff; }

    /* ============ 执行中遮罩 ============ */
    .inv-corr-applying-overlay {
        position: absolute;
        inset: 0;
        z-index: 50;
        display: flex;
        align-items: center;
        justify-content: center;
        background: rgba(255, 255, 255, 0.85);
        backdrop-filter: blur(2px);
        cursor: not-allowed;
    }
    .inv-corr-applying-card {
        display: flex;
        flex-direction: column;
        align-items: center;
        gap: 12px;
        padding: 24px 36px;
        border-radius: 10px;
        background: #fff;
        border: 1px solid #e2e8f0;
        box-shadow: 0 8px 24px rgba(15, 23, 42, 0.12);
        max-width: 420px;
        text-align: center;
    }
    .inv-corr-applying-spinner {
        width: 36px;
        height: 36px;
        border-radius: 50%;
        border: 3px solid #dbeafe;
        border-top-color: #1677ff;
        animation: inv-corr-spin 0.8s linear infinite;
    }
    .inv-corr-applying-title {
        font-size: 16px;
        font-weight: 600;
        color: #1f2937;
    }
    .inv-corr-applying-detail {
        font-size: 13px;
        color: #475569;
    }
    .inv-corr-applying-warn {
        font-size: 12px;
        color: #b45309;
        background: #fef3c7;
        border-radius: 4px;
        padding: 6px 10px;
        line-height: 1.5;
    }
    @keyframes inv-corr-spin { to { transform: rotate(360deg); } }
</style>";
}
