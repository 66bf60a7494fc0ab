/*
 * Renders a paged, filterable list of stock batches and keeps every filter in component fields.
 * The search inputs, status pills and zero-stock toggle write those fields, and their handlers
 * move back to page 1 and call BindingDataSource. BindingDataSource snapshots the filters, runs
 * InventoryApiDal.GetStockList on a worker thread, and replaces tableData and the pager total. The
 * table, the export drawer and the trace-code drawer all read the same tableData, SelectedRows and
 * trace fields, so each reload shows up in all of them on the next render. Row actions either
 * navigate to the cost-change editor or fill the trace fields and open the trace drawer.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.DataPort;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services.DataPort;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Jalvanor.Erp.Windows.Service.Shared.DataPort;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BB = BootstrapBlazor.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Inventory
{
    /// <summary>
    /// Both routes render this same component with the same default filters, because nothing here
    /// reads the URL.
    /// </summary>
    [Route("/management/inventory")]
    [Route("/management/inventory/stock")]
    public class InventoryList : ComponentBase
    {
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private DataImportService DpImportService { get; set; }
        [Inject] private AppMessageService Message { get; set; }
        [Inject] private InventoryApiDal InventoryApiDal { get; set; }

        /// <summary>
        /// Set by ListPageLayout through OnSelectionModeChanged and passed to the table as
        /// IsMultipleSelect.
        /// </summary>
        private bool vMultiSelect = false;
        /// <summary>
        /// Two-way bound with the table through SelectedRowsChanged, and the same list reference is
        /// handed to the export drawer as its selected-rows source.
        /// </summary>
        private List<GoodsBatchEntity> SelectedRows = new();

        private bool ExportVisible;
        /// <summary>
        /// Stays empty until the first export click, then caches the field metadata for later
        /// exports.
        /// </summary>
        private List<ImportFieldMeta> ExportFields = new();

        private string vKeyword = "";
        private string vBatchNo = "";

        private List<GoodsBatchEntity> tableData = new();
        /// <summary>
        /// Holds the current page state: PageIndex and PageSize feed the query and the row
        /// numbering, and Total comes from the last query result.
        /// </summary>
        private AppPagination vPagerInfo = new()
        {
            PageIndex = 1,
            PageSize = PagerInfo.DefaultListPageSize,
            Total = 0
        };

        /// <summary>
        /// Null means no type filter, and the Select's clear button sets it back to null.
        /// </summary>
        private int? vGoodType;
        /// <summary>
        /// Null selects the "all" pill; the other values are the strings from StockStatusOptions,
        /// and "out" changes how the zero-stock toggle behaves.
        /// </summary>
        private string vStockStatus;
        private bool vIncludeZeroStock;
        /// <summary>
        /// Holds the zero-stock choice while the "out" status is active, so leaving that status can
        /// restore it. Only OnStockStatusClick and OnResetClick touch it.
        /// </summary>
        private bool vIncludeZeroStockBeforeOut;
        /// <summary>
        /// Drives the loading overlay in RenderTableContent. It is true only while
        /// BindingDataSource is running.
        /// </summary>
        private bool Loading;

        // ── 追溯码抽屉 ──
        private bool TraceDrawerVisible = false;
        /// <summary>
        /// The four trace fields are copied from a row by OnViewTraceClick just before the trace
        /// drawer is shown.
        /// </summary>
        private string TraceDrawerGoodCode = string.Empty;
        private string TraceDrawerGoodName = string.Empty;
        private string TraceDrawerBatchNo = string.Empty;
        private string TraceDrawerSpec = string.Empty;

        /// <summary>
        /// Each tuple gives a pill's filter value, its label and its active colour. The first
        /// entry's null value matches the initial null vStockStatus, so that pill starts as active.
        /// </summary>
        private readonly (string Value, string Label, string Color)[] StockStatusOptions = new[]
        {
            ((string)null,          "全部",   "#1890ff"),
            ("normal", "库存正常", "#52c41a"),
            ("low",    "库存偏低", "#fa8c16"),
            ("out",    "已缺货",   "#ff4d4f"),
        };

        /// <summary>
        /// Builds three siblings: the framed list page, the export drawer and the trace-code
        /// drawer. The two drawers sit outside FrameContainer and get their visibility through
        /// Visible/VisibleChanged pairs.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FrameContainer>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
            {
                frame.AddMarkupContent(2, "<div class=\"page-title\">库存查询</div>");
                frame.OpenComponent<ListPageLayout>(3);
                frame.AddAttribute(4, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
                frame.AddAttribute(5, "OnPrint", EventCallback.Factory.Create(this, new Func<Task>(OnPrint)));
                frame.AddAttribute(6, "SearchContent", (RenderFragment)RenderSearchContent);
                // The sequence numbers passed here line up with the first sequence used inside
                // each fragment: search uses 7–106, buttons 108–117, table 119–366 and pagination
                // 368–374.
                frame.AddAttribute(107, "ButtonContent", (RenderFragment)RenderButtonContent);
                frame.AddAttribute(118, "TableContent", (RenderFragment)RenderTableContent);
                frame.AddAttribute(367, "PaginationContent", (RenderFragment)RenderPaginationContent);
                frame.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<DataPortExportDrawer<GoodsBatchEntity>>(376);
            builder.AddAttribute(377, "Title", "导出批次库存");
            builder.AddAttribute(378, "FileNameBase", "批次库存");
            // The drawer gets the live tableData and SelectedRows references, and it can also pull
            // every filtered row through AllDataLoader.
            builder.AddAttribute(379, "CurrentData", tableData);
            builder.AddAttribute(380, "SelectedRows", SelectedRows);
            builder.AddAttribute(381, "AllDataLoader", new Func<Task<List<GoodsBatchEntity>>>(LoadAllInventoryForExport));
            builder.AddAttribute(382, "Fields", ExportFields);
            builder.AddAttribute(383, "Visible", ExportVisible);
            builder.AddAttribute(384, "VisibleChanged", EventCallback.Factory.Create<bool>(this, v => ExportVisible = v));
            builder.CloseComponent();

            builder.OpenComponent<GoodsTraceCodeViewDrawer>(386);
            builder.AddAttribute(387, "GoodCode", TraceDrawerGoodCode);
            builder.AddAttribute(388, "GoodName", TraceDrawerGoodName);
            builder.AddAttribute(389, "BatchNo", TraceDrawerBatchNo);
            builder.AddAttribute(390, "Spec", TraceDrawerSpec);
            builder.AddAttribute(391, "Visible", TraceDrawerVisible);
            builder.AddAttribute(392, "VisibleChanged", EventCallback.Factory.Create<bool>(this, v => TraceDrawerVisible = v));
            builder.CloseComponent();
        }

        private void RenderSearchContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "flex gap-2 flex-wrap");
            builder.AddAttribute(9, "style", "align-items: center;");

            // Each input is bound with Value, ValueChanged and ValueExpression, so typing only
            // updates the field. A query runs only on Enter or the search button.
            builder.OpenComponent<AntDesign.Input<string>>(10);
            builder.AddAttribute(11, "Placeholder", "商品名称 / 编码 / 助记码 / 条码");
            builder.AddAttribute(12, "Style", "width: 260px;");
            builder.AddAttribute(13, "OnPressEnter", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchClick));
            builder.AddAttribute(14, "Value", vKeyword);
            builder.AddAttribute(15, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vKeyword = v));
            builder.AddAttribute(16, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Input<string>>(18);
            builder.AddAttribute(19, "Placeholder", "批号");
            builder.AddAttribute(20, "Style", "width: 160px;");
            builder.AddAttribute(21, "OnPressEnter", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchClick));
            builder.AddAttribute(22, "Value", vBatchNo);
            builder.AddAttribute(23, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vBatchNo = v));
            builder.AddAttribute(24, "ValueExpression", (Expression<Func<string>>)(() => vBatchNo));
            builder.CloseComponent();

            // Option values are fixed integers from 1 to 10 plus 99. Whatever is chosen is passed
            // as-is to GetStockList as the type filter.
            builder.OpenComponent<AntDesign.Select<int?, int?>>(26);
            builder.AddAttribute(27, "Placeholder", "商品类型");
            builder.AddAttribute(28, "Style", "width: 160px;");
            builder.AddAttribute(29, "AllowClear", true);
            builder.AddAttribute(30, "Value", vGoodType);
            builder.AddAttribute(31, "ValueChanged", EventCallback.Factory.Create<int?>(this, v => vGoodType = v));
            builder.AddAttribute(32, "ValueExpression", (Expression<Func<int?>>)(() => vGoodType));
            builder.AddAttribute(33, "SelectOptions", (RenderFragment)(options =>
            {
                AddGoodTypeOption(options, 34, 1, "西药");
                AddGoodTypeOption(options, 38, 2, "中成药");
                AddGoodTypeOption(options, 42, 3, "中药饮片");
                AddGoodTypeOption(options, 46, 4, "中草药");
                AddGoodTypeOption(options, 50, 5, "医疗器械");
                AddGoodTypeOption(options, 54, 6, "保健品");
                AddGoodTypeOption(options, 58, 7, "食品");
                AddGoodTypeOption(options, 62, 8, "化妆品");
                AddGoodTypeOption(options, 66, 9, "医疗服务");
                AddGoodTypeOption(options, 70, 10, "消毒用品");
                AddGoodTypeOption(options, 74, 99, "其他");
            }));
            builder.CloseComponent();

            builder.OpenElement(78, "div");
            builder.AddAttribute(79, "class", "pill-tabs");
            // Renders one button per status, and each button's click handler captures that tuple's
            // value. A button gets the active class when vStockStatus equals that value, including
            // null for the first entry.
            foreach (var (val, label, color) in StockStatusOptions)
            {
                builder.OpenElement(80, "button");
                builder.AddAttribute(81, "type", "button");
                builder.AddAttribute(82, "class", "pill-tab-btn " + (vStockStatus == val ? "active" : ""));
                builder.AddAttribute(83, "style", "--tab-active-color: " + color + ";");
                builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnStockStatusClick(val)));
                builder.AddContent(85, label);
                builder.CloseElement();
            }
            builder.CloseElement();

            // When the status is "out", the zero-stock toggle is both rendered disabled and
            // ignored by its handler.
            bool isOut = vStockStatus == "out";
            builder.OpenElement(86, "button");
            builder.AddAttribute(87, "type", "button");
            builder.AddAttribute(88, "class", "pill-toggle " + (vIncludeZeroStock ? "active" : "") + " " + (isOut ? "disabled" : ""));
            builder.AddAttribute(89, "title", isOut ? "「已缺货」专门看 0/负库存，此开关在该状态下不适用" : "勾选则查询结果包含 0 库存批次（默认隐藏）");
            builder.AddAttribute(90, "disabled", isOut);
            builder.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnToggleIncludeZeroStock));
            // The check icon appears only when the flag is on and the toggle is usable, so a flag
            // held over from before "out" never shows as checked.
            if (vIncludeZeroStock && !isOut)
            {
                builder.OpenComponent<AntDesign.Icon>(92);
                builder.AddAttribute(93, "Type", "check");
                builder.AddAttribute(94, "Theme", "outline");
                builder.CloseComponent();
            }
            builder.AddMarkupContent(95, "<span>包含 0 库存</span>");
            builder.CloseElement();

            builder.OpenComponent<AntDesign.Button>(97);
            builder.AddAttribute(98, "Type", "primary");
            builder.AddAttribute(99, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
            builder.AddAttribute(100, "ChildContent", (RenderFragment)(content => content.AddContent(101, "查询")));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Button>(103);
            builder.AddAttribute(104, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
            builder.AddAttribute(105, "ChildContent", (RenderFragment)(content => content.AddContent(106, "重置")));
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void RenderButtonContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(108, "div");
            builder.AddAttribute(109, "class", "flex justify-start gap-2");
            // PermView wraps the export button with the action key "Export", so whether the button
            // appears depends on that component.
            builder.OpenComponent<PermView>(110);
            builder.AddAttribute(111, "Action", "Export");
            builder.AddAttribute(112, "ChildContent", (RenderFragment)(perm =>
            {
                perm.OpenComponent<AntDesign.Button>(113);
                perm.AddAttribute(114, "Icon", "export");
                perm.AddAttribute(115, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnExportClick));
                perm.AddAttribute(116, "ChildContent", (RenderFragment)(content => content.AddContent(117, "导出")));
                perm.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void RenderTableContent(RenderTreeBuilder builder)
        {
            // Paging is done by the server through ListPagePagination, so the table's own
            // pagination is off. It renders only the current page using virtual scrolling at a
            // fixed 42px row height and 600px height.
            builder.OpenComponent<BB.Table<GoodsBatchEntity>>(119);
            builder.AddAttribute(120, "Items", tableData);
            builder.AddAttribute(121, "IsBordered", true);
            builder.AddAttribute(122, "ShowEmpty", true);
            builder.AddAttribute(123, "EmptyText", "未查询到相关数据");
            builder.AddAttribute(124, "IsMultipleSelect", vMultiSelect);
            builder.AddAttribute(125, "ShowToolbar", false);
            builder.AddAttribute(126, "ShowSearch", false);
            builder.AddAttribute(127, "ShowExtendButtons", false);
            builder.AddAttribute(128, "ShowDefaultButtons", false);
            builder.AddAttribute(129, "IsPagination", false);
            builder.AddAttribute(130, "ClickToSelect", true);
            builder.AddAttribute(131, "ScrollMode", BB.ScrollMode.Virtual);
            builder.AddAttribute(132, "RowHeight", 42f);
            builder.AddAttribute(133, "Height", (int?)600);
            builder.AddAttribute(134, "SelectedRows", SelectedRows);
            builder.AddAttribute(135, "SelectedRowsChanged", EventCallback.Factory.Create<List<GoodsBatchEntity>>(this, v => SelectedRows = v));
            // The column fragment is called with a model row and builds every column through
            // RenderColumns.
            builder.AddAttribute(136, "TableColumns", (RenderFragment<GoodsBatchEntity>)(context => columns => RenderColumns(columns, context)));
            builder.CloseComponent();

            // The overlay is drawn after the table so it sits on top of it. Blazor renders when an
            // awaited handler first yields, so the overlay shows while the Task.Run query is
            // pending.
            if (Loading)
            {
                builder.AddMarkupContent(366, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div><span>数据加载中...</span></div></div>");
            }
        }

        /// <summary>
        /// AddColumn uses ten sequence numbers starting at the one passed in, which is why each
        /// column's base is 10 above the previous one, from 137 up to 307.
        /// </summary>
        private void RenderColumns(RenderTreeBuilder builder, GoodsBatchEntity context)
        {
            // The row number counts across pages. On page 3 with page size 20, the third row has
            // index 2, so it shows 2 + 1 + (3 − 1) × 20 = 43.
            AddColumn(builder, 137, "序号", 60, context.Id, v => context.Id = v, () => context.Id,
                item => cell => cell.AddContent(0, tableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize),
                align: BB.Alignment.Center, sortable: false);

            AddColumn(builder, 147, "商品编码", 130, context.GoodCode, v => context.GoodCode = v, () => context.GoodCode,
                item => cell => AddSpan(cell, "cell-good-code", item.Row.GoodCode));

            AddColumn(builder, 157, "商品名称", 220, context.GoodName, v => context.GoodName = v, () => context.GoodName,
                item => cell => AddSpan(cell, "cell-goods-name", item.Row.GoodName ?? "-"));

            // DateTime.MinValue is treated as "no date" and shown as "-" instead of a formatted
            // date.
            AddColumn(builder, 167, "生产日期", 110, context.MftDate, v => context.MftDate = v, () => context.MftDate,
                item => cell => AddSpan(cell, "cell-datetime", item.Row.MftDate == DateTime.MinValue ? "-" : item.Row.MftDate.ToString("yyyy-MM-dd")));

            AddColumn(builder, 177, "有效期", 110, context.UsefulDate, v => context.UsefulDate = v, () => context.UsefulDate,
                item => cell =>
                {
                    var date = item.Row.UsefulDate;
                    // A date on or before now is expired. A later date within three months of now
                    // is near-expiry, for example a date two months ahead. Any other date is
                    // plain. MinValue is excluded from both checks.
                    bool expired = date <= DateTime.Now && date != DateTime.MinValue;
                    bool nearExpiry = !expired && date <= DateTime.Now.AddMonths(3) && date != DateTime.MinValue;
                    AddSpan(cell,
                        expired ? "cell-expired" : nearExpiry ? "cell-near-expiry" : "cell-datetime",
                        date == DateTime.MinValue ? "-" : date.ToString("yyyy-MM-dd"));
                });

            AddColumn(builder, 187, "批号", 140, context.BatchNo, v => context.BatchNo = v, () => context.BatchNo,
                item => cell =>
                {
                    // A blank or whitespace-only batch number shows a muted "-".
                    if (!string.IsNullOrWhiteSpace(item.Row.BatchNo))
                    {
                        AddSpan(cell, "cell-batch-no", item.Row.BatchNo);
                    }
                    else
                    {
                        AddSpan(cell, "cell-muted", "-");
                    }
                });

            AddColumn(builder, 197, "生产厂家", 240, context.Factory, v => context.Factory = v, () => context.Factory,
                item => cell => AddSpan(cell, "cell-factory", item.Row.Factory ?? "-"));

            AddColumn(builder, 207, "包装规格", 180, context.PackageSpec, v => context.PackageSpec = v, () => context.PackageSpec,
                item => cell => AddSpan(cell, "cell-spec", item.Row.PackageSpec ?? "-"));

            AddColumn(builder, 217, "库存数量", 100, context.StockQuantity, v => context.StockQuantity = v, () => context.StockQuantity,
                item => cell =>
                {
                    int qty = item.Row.StockQuantity;
                    // Zero or negative stock gets the warning style.
                    AddSpan(cell, qty <= 0 ? "cell-qty-warn" : "cell-qty", qty.ToString());
                },
                align: BB.Alignment.Center);

            AddColumn(builder, 227, "单位", 90, context.IsChaiLing, v => context.IsChaiLing = v, () => context.IsChaiLing,
                item => cell => AddSpan(cell, "cell-muted", string.IsNullOrWhiteSpace(item.Row.GoodsUnit) ? "-" : item.Row.GoodsUnit),
                sortable: false);

            AddColumn(builder, 237, "是否拆零", 100, context.IsChaiLing, v => context.IsChaiLing = v, () => context.IsChaiLing,
                item => cell =>
                {
                    if (item.Row.IsChaiLing)
                    {
                        cell.OpenComponent<AntDesign.Tag>(0);
                        cell.AddAttribute(1, "Color", "green");
                        cell.AddAttribute(2, "ChildContent", (RenderFragment)(tag => tag.AddContent(0, "是")));
                        cell.CloseComponent();
                    }
                    else
                    {
                        cell.OpenComponent<AntDesign.Tag>(3);
                        cell.AddAttribute(4, "ChildContent", (RenderFragment)(tag => tag.AddContent(0, "否")));
                        cell.CloseComponent();
                    }
                },
                align: BB.Alignment.Center);

            // Both amount columns use N4, which adds group separators and four decimals, for
            // example 12345.6 becomes 12,345.6000 with the culture's separators.
            AddColumn(builder, 247, "库存总价值", 130, context.StockQuantity, v => context.StockQuantity = v, () => context.StockQuantity,
                item => cell => AddSpan(cell, "cell-amt", "¥" + item.Row.CostTotalAmt.ToString("N4")),
                align: BB.Alignment.Center, sortable: false);

            AddColumn(builder, 257, "进货总金额", 140, context.TotalBuyinAmt, v => context.TotalBuyinAmt = v, () => context.TotalBuyinAmt,
                item => cell => AddSpan(cell, "cell-amt-pos", "¥" + item.Row.TotalBuyinAmt.ToString("N4")),
                align: BB.Alignment.Center);

            AddColumn(builder, 267, "销售总金额", 140, context.TotalSaleAmt, v => context.TotalSaleAmt = v, () => context.TotalSaleAmt,
                item => cell => AddSpan(cell, "cell-amt-pos", "¥" + item.Row.TotalSaleAmt.ToString("N4")),
                align: BB.Alignment.Center);

            // A price of zero or below is shown as "-". Positive prices use F4, which has four
            // decimals and no group separator.
            AddColumn(builder, 277, "当前售价", 120, context.SalePrice, v => context.SalePrice = v, () => context.SalePrice,
                item => cell => AddSpan(cell, "cell-amt", item.Row.SalePrice > 0m ? "¥" + item.Row.SalePrice.ToString("F4") : "-"),
                align: BB.Alignment.Center);

            AddColumn(builder, 287, "当前拆零售价", 140, context.ChaiLingSalePrice, v => context.ChaiLingSalePrice = v, () => context.ChaiLingSalePrice,
                item => cell => AddSpan(cell, "cell-amt", item.Row.ChaiLingSalePrice > 0m ? "¥" + item.Row.ChaiLingSalePrice.ToString("F4") : "-"),
                align: BB.Alignment.Center);

            AddColumn(builder, 297, "当前库存平均成本价", 170, context.CostPrice, v => context.CostPrice = v, () => context.CostPrice,
                item => cell => AddSpan(cell, "cell-amt", "¥" + item.Row.CostPrice.ToString("N4")),
                align: BB.Alignment.Center);

            // The action column is fixed and not sortable.
            AddColumn(builder, 307, "操作", 150, context.Id, v => context.Id = v, () => context.Id,
                item => cell =>
                {
                    cell.OpenElement(0, "div");
                    cell.AddAttribute(1, "class", "action-btns");

                    cell.OpenElement(2, "a");
                    cell.AddAttribute(3, "class", "btn-action-edit");
                    // Stopping propagation keeps a click on the link from reaching the row, which
                    // would otherwise select it because ClickToSelect is on.
                    cell.AddEventStopPropagationAttribute(4, "onclick", true);
                    cell.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCostChangeClick(item.Row)));
                    cell.AddContent(6, "成本变更");
                    cell.CloseElement();

                    cell.OpenElement(7, "a");
                    cell.AddAttribute(8, "class", "btn-action-detail");
                    cell.AddEventStopPropagationAttribute(9, "onclick", true);
                    cell.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnViewTraceClick(item.Row)));
                    cell.AddContent(11, "追溯码");
                    cell.CloseElement();

                    cell.CloseElement();
                },
                align: BB.Alignment.Center, sortable: false, isFixed: true);
        }

        /// <summary>
        /// PageIndexChanged and PageSizeChanged only write the pager fields, and OnPageChanged then
        /// reloads using those values.
        /// </summary>
        private void RenderPaginationContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ListPagePagination>(368);
            builder.AddAttribute(369, "Total", vPagerInfo.Total);
            builder.AddAttribute(370, "OnPageChanged", EventCallback.Factory.Create(this, new Func<Task>(BindingDataSource)));
            builder.AddAttribute(371, "PageIndex", vPagerInfo.PageIndex);
            builder.AddAttribute(372, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageIndex = v));
            builder.AddAttribute(373, "PageSize", vPagerInfo.PageSize);
            builder.AddAttribute(374, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageSize = v));
            builder.CloseComponent();
        }

        private void OnExportClick()
        {
            // Loads the "BatchInventory" metadata only once. Later clicks reuse the cached list
            // and just reopen the drawer.
            if (ExportFields.Count == 0) ExportFields = DpImportService.GetFieldMetadata("BatchInventory");
            ExportVisible = true;
        }

        /// <summary>
        /// Runs the same query as BindingDataSource with the current filters, but asks for page 1
        /// with a size of 999999, so every matching batch comes back in one call. A null list
        /// becomes an empty one.
        /// </summary>
        private async Task<List<GoodsBatchEntity>> LoadAllInventoryForExport()
        {
            var result = await Task.Run(() => InventoryApiDal.GetStockList(
                vKeyword ?? "", vStockStatus, 1, 999999, vGoodType, vBatchNo ?? "", vIncludeZeroStock));
            return result.Item1 ?? new List<GoodsBatchEntity>();
        }

        /// <summary>
        /// The first load runs with the default filters: page 1, no keyword, no status, zero stock
        /// excluded.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await BindingDataSource();
        }

        /// <summary>
        /// All reloads go through this method, so it is the only place that replaces tableData and
        /// the pager total.
        /// </summary>
        private async Task BindingDataSource()
        {
            Loading = true;
            try
            {
                // Copies the filters into locals before Task.Run, so the worker thread uses the
                // values from the moment the load began even if a field changes during the query.
                string kw = vKeyword ?? "";
                string bn = vBatchNo ?? "";
                string status = vStockStatus;
                int? gt = vGoodType;
                int page = vPagerInfo.PageIndex;
                int size = vPagerInfo.PageSize;
                bool includeZero = vIncludeZeroStock;

                var result = await Task.Run(() => InventoryApiDal.GetStockList(
                    kw, status, page, size, gt, bn, includeZero));

                // Item1 holds the rows for the page and Item2 holds the total match count that
                // drives the pager. A null row list becomes empty.
                tableData = result.Item1 ?? new List<GoodsBatchEntity>();
                vPagerInfo.Total = (int)result.Item2;
            }
            catch (Exception ex)
            {
                // On failure the error is shown as a message, and tableData and Total keep their
                // previous values.
                await Message.Error("加载库存数据失败: " + ex.Message);
            }
            finally
            {
                // Runs in finally so the overlay is cleared on both success and error.
                Loading = false;
            }
        }

        private async Task OnSearchClick()
        {
            // A new search always starts again at page 1, so a short result list can't be paired
            // with a stale page number.
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
            StateHasChanged();
        }

        /// <summary>
        /// Clears every filter, including the saved zero-stock value, so a later exit from "out"
        /// can't bring back a pre-reset choice.
        /// </summary>
        private async Task OnResetClick()
        {
            vKeyword = "";
            vBatchNo = "";
            vGoodType = null;
            vStockStatus = null;
            vIncludeZeroStock = false;
            vIncludeZeroStockBeforeOut = false;
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
            StateHasChanged();
        }

        private async Task OnStockStatusClick(string val)
        {
            // 进入「已缺货」时：把扩展搜索里的「包含 0 库存」暂存并强制关掉；
            // 离开时再还原，不污染其它状态查询。
            bool wasOut = vStockStatus == "out";
            bool willOut = val == "out";
            // Example: with zero stock included, switching to "out" saves true and turns the flag
            // off. Switching to "low" afterwards restores true. Clicking "out" while already on
            // "out" changes neither value.
            if (willOut && !wasOut)
            {
                vIncludeZeroStockBeforeOut = vIncludeZeroStock;
                vIncludeZeroStock = false;
            }
            else if (!willOut && wasOut)
            {
                vIncludeZeroStock = vIncludeZeroStockBeforeOut;
            }
            // The status is assigned after the comparisons, because both branches above depend on
            // the old value.
            vStockStatus = val;
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        private async Task OnToggleIncludeZeroStock()
        {
            // 「已缺货」专门看 0 库存批次，禁止打开此开关。
            if (vStockStatus == "out") return;
            // Each toggle starts again from page 1 and reloads right away, without waiting for the
            // search button.
            vIncludeZeroStock = !vIncludeZeroStock;
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        private Task OnPrint()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds the cost-change edit URL from the row. The good code is always sent, as an empty
        /// string if null, and the batch number only when it isn't blank.
        /// </summary>
        private void OnCostChangeClick(GoodsBatchEntity row)
        {
            if (row == null)
            {
                return;
            }

            // Uri.EscapeDataString encodes characters such as spaces and "&", so a code like "A 1"
            // becomes "A%201" and can't break the query string.
            var url = $"/management/inventory/cost-change/edit?goodCode={Uri.EscapeDataString(row.GoodCode ?? string.Empty)}";
            if (!string.IsNullOrWhiteSpace(row.BatchNo))
            {
                url += $"&batchNo={Uri.EscapeDataString(row.BatchNo)}";
            }
            Navigation.NavigateTo(url);
        }

        /// <summary>
        /// Copies the row's identity into the trace fields and then makes the drawer visible. Null
        /// values become empty strings.
        /// </summary>
        private void OnViewTraceClick(GoodsBatchEntity row)
        {
            if (row == null) return;
            TraceDrawerGoodCode = row.GoodCode ?? string.Empty;
            TraceDrawerGoodName = row.GoodName ?? string.Empty;
            TraceDrawerBatchNo  = row.BatchNo  ?? string.Empty;
            TraceDrawerSpec     = row.PackageSpec ?? string.Empty;
            // Visible is set last, so the drawer opens with all four fields already set on the
            // same render.
            TraceDrawerVisible  = true;
            StateHasChanged();
        }

        /// <summary>
        /// Adds one BootstrapBlazor column with Field, FieldChanged and FieldExpression bound to
        /// the given model property. The Template renders the cell from item.Row.
        /// </summary>
        private void AddColumn<TType>(RenderTreeBuilder builder, int sequence, string text, int width,
            TType field, Action<TType> fieldChanged, Expression<Func<TType>> fieldExpression,
            RenderFragment<BB.TableColumnContext<GoodsBatchEntity, TType>> template,
            BB.Alignment? align = null, bool? sortable = null, bool isFixed = false)
        {
            builder.OpenComponent<BB.TableColumn<GoodsBatchEntity, TType>>(sequence);
            builder.AddAttribute(sequence + 1, "Text", text);
            builder.AddAttribute(sequence + 2, "Width", (int?)width);
            // Optional attributes are skipped instead of passed as null, so the column keeps its
            // own defaults. Each one still has a fixed sequence offset.
            if (isFixed)
            {
                builder.AddAttribute(sequence + 3, "Fixed", true);
            }
            if (align.HasValue)
            {
                builder.AddAttribute(sequence + 4, "Align", align);
            }
            if (sortable.HasValue)
            {
                builder.AddAttribute(sequence + 5, "Sortable", sortable);
            }
            builder.AddAttribute(sequence + 6, "Field", field);
            builder.AddAttribute(sequence + 7, "FieldChanged", EventCallback.Factory.Create(this, fieldChanged));
            builder.AddAttribute(sequence + 8, "FieldExpression", fieldExpression);
            builder.AddAttribute(sequence + 9, "Template", template);
            builder.CloseComponent();
        }

        /// <summary>
        /// Uses three sequence numbers starting at the one passed in, so callers step by 4 (34, 38
        /// and so on). The value is boxed as int? to match the Select's type.
        /// </summary>
        private static void AddGoodTypeOption(RenderTreeBuilder builder, int sequence, int value, string label)
        {
            builder.OpenComponent<AntDesign.SelectOption<int?, int?>>(sequence);
            builder.AddAttribute(sequence + 1, "Value", (int?)value);
            builder.AddAttribute(sequence + 2, "Label", label);
            builder.CloseComponent();
        }

        /// <summary>
        /// Uses fixed sequences 100–102. That is safe because each cell template calls it on its
        /// own builder, and each branch adds at most one span.
        /// </summary>
        private static void AddSpan(RenderTreeBuilder builder, string cssClass, string text)
        {
            builder.OpenElement(100, "span");
            builder.AddAttribute(101, "class", cssClass);
            builder.AddContent(102, text);
            builder.CloseElement();
        }
    }
}
