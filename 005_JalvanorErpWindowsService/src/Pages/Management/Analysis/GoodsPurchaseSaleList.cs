/*
 * Shows a per-goods purchase, sale and stock report page that loads one page of rows for a keyword
 * and date range and exports every matching row to an Excel file. Every load passes through
 * BindingDataSource, which reads the shared filter fields (vKeyword, vStartTime, vEndTime) and
 * vPagerInfo and replaces tableData. Search, reset and pagination update those fields first and
 * then reload. The render methods only read that state. The export repeats the same query with a
 * page size large enough to take all rows, copies them into an anonymous shape whose property
 * names become the sheet headers, writes a temporary workbook and streams it to the browser.
 */
using System.Linq.Expressions;
using AntDesign;
using BootstrapBlazor.Components;
using ClosedXML.Excel;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Dals;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Reflection;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Analysis
{
    [Route("/management/analysis/goods-purchase-sale")]
    public class GoodsPurchaseSaleList : ComponentBase
    {
        #region [声明变量/对象/类]
        /// <summary>
        /// Set by the layout's selection-mode toggle and passed to the table on the next render, so
        /// switching modes never reloads data.
        /// </summary>
        bool vMultiSelect = false;
        /// <summary>
        /// Filled by the reference capture in RenderTable after the table first renders, so it
        /// stays null until then.
        /// </summary>
        BootstrapBlazor.Components.Table<GoodsPSItem> dgvList = null!;
        /// <summary>
        /// Two-way bound to the table: the table reports selection changes here and this list is
        /// handed back on each render.
        /// </summary>
        List<GoodsPSItem> SelectedRows = new List<GoodsPSItem>();
        bool loading = false;
        DateTime? vStartTime;
        DateTime? vEndTime;
        string vKeyword = "";
        /// <summary>
        /// Holds only the current page of rows and is replaced wholesale on each successful load.
        /// The table, the empty overlay, the footer totals and the row numbers all read it.
        /// </summary>
        List<GoodsPSItem> tableData = new List<GoodsPSItem>();
        /// <summary>
        /// Shared paging state: the pager writes PageIndex and PageSize into it, BindingDataSource
        /// reads them and writes TotalCount, and the row-number column uses it to offset numbering
        /// by page.
        /// </summary>
        PagerInfo vPagerInfo = new PagerInfo()
        {
            PageIndex = 1,
            PageSize = PagerInfo.DefaultListPageSize,
            TotalCount = 0
        };
        #endregion

        #region [页面布局]
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The page content is passed as ChildContent of the frame, so the whole list renders
            // inside the titled container.
            builder.OpenComponent<FrameContainer>(0);
            builder.AddAttribute(1, "Title", "商品进销记录");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderPage);
            builder.CloseComponent();
        }

        void RenderPage(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ListPageLayout>(0);
            // Only the flag is stored here. The table picks up the new multi-select mode when the
            // component re-renders after the callback.
            builder.AddAttribute(1, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => { vMultiSelect = v; }));
            builder.AddAttribute(2, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
            builder.AddAttribute(3, "SearchContent", (RenderFragment)RenderSearch);
            builder.AddAttribute(4, "ButtonContent", (RenderFragment)RenderButtons);
            builder.AddAttribute(5, "TableContent", (RenderFragment)RenderTable);
            builder.AddAttribute(6, "PaginationContent", (RenderFragment)RenderPagination);
            builder.CloseComponent();
        }

        void RenderSearch(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ana-search-bar");

            builder.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.Components.DateRangePicker>(2);
            // Changing the date range runs a search directly, which also resets to page 1.
            builder.AddAttribute(3, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
            builder.AddAttribute(4, "StartValue", vStartTime);
            builder.AddAttribute(5, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => { vStartTime = value; }));
            builder.AddAttribute(6, "EndValue", vEndTime);
            builder.AddAttribute(7, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => { vEndTime = value; }));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Input<string>>(8);
            builder.AddAttribute(9, "Placeholder", "商品编码 / 名称 / 助记码 / 条码");
            builder.AddAttribute(10, "Style", "width: 240px;");
            builder.AddAttribute(11, "Value", vKeyword);
            builder.AddAttribute(12, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { vKeyword = value; }));
            // AntDesign inputs need ValueExpression alongside Value/ValueChanged to work as a
            // bound input, so the lambda points at the same field.
            builder.AddAttribute(13, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Button>(14);
            builder.AddAttribute(15, "Type", "primary");
            // Search and reset are wired as EventCallbacks, so the component re-renders after each
            // handler, and also at its first await, which lets the loading overlay appear.
            builder.AddAttribute(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(0, "查询")));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Button>(18);
            builder.AddAttribute(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
            builder.AddAttribute(20, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(0, "重置")));
            builder.CloseComponent();

            builder.CloseElement();

            builder.AddMarkupContent(21, "<div class=\"text-xs text-slate-500 mt-2\"><span style=\"color:#64748b;\">说明：每条记录代表一个商品，列出所选时间段内的采购入库、销售出库以及当前库存。</span></div>");
        }

        void RenderButtons(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex justify-end");
            builder.OpenComponent<AntDesign.Button>(2);
            builder.AddAttribute(3, "Type", "primary");
            builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnExportClick));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<AntDesign.Icon>(0);
                b.AddAttribute(1, "Type", "download");
                b.CloseComponent();
                b.AddMarkupContent(2, " 导出");
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        void RenderTable(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ana-table");
            builder.AddAttribute(2, "style", "position:relative;");

            builder.OpenComponent<BootstrapBlazor.Components.Table<GoodsPSItem>>(3);
            // The list itself is handed over as Items. Paging is done on the server, so
            // IsPagination is off and the table shows exactly the rows of the current page.
            builder.AddAttribute(4, "Items", (IEnumerable<GoodsPSItem>)tableData);
            builder.AddAttribute(5, "IsStriped", true);
            builder.AddAttribute(6, "IsBordered", true);
            builder.AddAttribute(7, "ShowEmpty", true);
            builder.AddAttribute(8, "EmptyText", "未查询到商品数据");
            builder.AddAttribute(9, "IsMultipleSelect", vMultiSelect);
            builder.AddAttribute(10, "ShowToolbar", false);
            builder.AddAttribute(11, "ShowSearch", false);
            builder.AddAttribute(12, "ShowExtendButtons", false);
            builder.AddAttribute(13, "ShowDefaultButtons", false);
            builder.AddAttribute(14, "IsPagination", false);
            builder.AddAttribute(15, "ClickToSelect", true);
            // Virtual scrolling relies on the fixed RowHeight below to work out which rows are
            // visible, so the two settings belong together.
            builder.AddAttribute(16, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
            builder.AddAttribute(17, "RowHeight", 42f);
            builder.AddAttribute(18, "ColumnMinWidth", (int?)220);
            builder.AddAttribute(19, "SelectedRows", SelectedRows);
            builder.AddAttribute(20, "SelectedRowsChanged", EventCallback.Factory.Create<List<GoodsPSItem>>(this, value => { SelectedRows = value; }));
            builder.AddAttribute(21, "TableColumns", (RenderFragment<GoodsPSItem>)RenderColumns);
            // Stores the rendered table instance in dgvList each time the reference is captured.
            builder.AddComponentReferenceCapture(22, value => { dgvList = (BootstrapBlazor.Components.Table<GoodsPSItem>)value; });
            builder.CloseComponent();

            builder.OpenComponent<AnaLoadingOverlay>(23);
            builder.AddAttribute(24, "Loading", loading);
            builder.CloseComponent();

            builder.OpenComponent<AnaEmptyOverlay>(25);
            // The custom empty overlay shows only once loading has finished, so an empty list
            // during a reload is not reported as "no data".
            builder.AddAttribute(26, "Show", !loading && tableData.Count == 0);
            builder.AddAttribute(27, "Text", "暂无商品数据");
            builder.AddAttribute(28, "Hint", "请尝试更换关键词或时间范围");
            builder.CloseComponent();

            builder.CloseElement();

            // Totals are sums over tableData, so they cover only the current page, as the label
            // says, and they are skipped entirely when the page is empty.
            if (tableData.Any())
            {
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "ana-footer-row");
                builder.AddMarkupContent(31, "<span class=\"ana-footer-label\">本页合计</span>");
                AddFooterItem(builder, 32, "采购", tableData.Sum(x => x.BuyAmt).ToString("N2"), true);
                AddFooterItem(builder, 33, "销售", tableData.Sum(x => x.SaleAmt).ToString("N2"), true);
                AddFooterItem(builder, 34, "库存数量", tableData.Sum(x => x.StockQuantity).ToString("N2"), false);
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Builds the column definitions for the table. The context item is only used to bind each
        /// column to a property through its value, setter and expression, while actual cell content
        /// comes from the templates via item.Row.
        /// </summary>
        RenderFragment RenderColumns(GoodsPSItem context) => builder =>
        {
            // Although bound to GoodCode, this column's template shows a running row number
            // instead. For example, on page 3 with page size 20, the third row (index 2) shows 2 +
            // 1 + (3 − 1) × 20 = 43.
            AddColumn<string>(builder, 0, "序号", 60, BootstrapBlazor.Components.Alignment.Center,
                context.GoodCode, v => context.GoodCode = v, () => context.GoodCode,
                item => b =>
                {
                    b.OpenElement(0, "span");
                    b.AddAttribute(1, "class", "ana-num text-slate-500");
                    // IndexOf searches tableData by reference, so the number follows the row's
                    // position in the current page list.
                    b.AddContent(2, tableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize);
                    b.CloseElement();
                });

            AddColumn<string>(builder, 1, "商品编码", 100, null,
                context.GoodCode, v => context.GoodCode = v, () => context.GoodCode);

            // No width is passed, so this column takes the table's remaining or default width.
            AddColumn<string>(builder, 2, "商品名称", null, null,
                context.GoodName, v => context.GoodName = v, () => context.GoodName,
                item => b => AddSpan(b, 0, "ana-good-name", item.Row.GoodName));

            AddColumn<string>(builder, 3, "规格", 140, null,
                context.PackageSpec, v => context.PackageSpec = v, () => context.PackageSpec);

            AddColumn<string>(builder, 4, "生产厂家", 200, null,
                context.Factory, v => context.Factory = v, () => context.Factory);

            // Quantity cells show the amount with two decimals followed by a small grey unit label
            // taken from the same row.
            AddColumn<decimal>(builder, 5, "期内采购", 120, BootstrapBlazor.Components.Alignment.Right,
                context.BuyQty, v => context.BuyQty = v, () => context.BuyQty,
                item => b => AddQuantity(b, "ana-num text-blue-600", item.Row.BuyQty, item.Row.GoodsUnit));

            AddColumn<decimal>(builder, 6, "采购金额", 120, BootstrapBlazor.Components.Alignment.Right,
                context.BuyAmt, v => context.BuyAmt = v, () => context.BuyAmt,
                item => b => AddSpan(b, 0, "ana-money", item.Row.BuyAmt.ToString("N2")));

            AddColumn<decimal>(builder, 7, "期内销售", 120, BootstrapBlazor.Components.Alignment.Right,
                context.SaleQty, v => context.SaleQty = v, () => context.SaleQty,
                item => b => AddQuantity(b, "ana-num text-green-600", item.Row.SaleQty, item.Row.GoodsUnit));

            AddColumn<decimal>(builder, 8, "销售金额", 130, BootstrapBlazor.Components.Alignment.Right,
                context.SaleAmt, v => context.SaleAmt = v, () => context.SaleAmt,
                item => b =>
                {
                    b.OpenElement(0, "span");
                    b.AddAttribute(1, "class", "ana-money-strong");
                    b.AddMarkupContent(2, "¥");
                    b.AddContent(3, item.Row.SaleAmt.ToString("N2"));
                    b.CloseElement();
                });

            AddColumn<decimal>(builder, 9, "当前库存", 120, BootstrapBlazor.Components.Alignment.Right,
                context.StockQuantity, v => context.StockQuantity = v, () => context.StockQuantity,
                item => b =>
                {
                    AddSpan(b, 0, "ana-num font-semibold", item.Row.StockQuantity.ToString("N2"));
                    // The loose-unit stock suffix appears only when that quantity is positive. It
                    // is formatted without decimals, unlike the main stock figure.
                    if (item.Row.ChaiLingStockQuantity > 0)
                    {
                        b.OpenElement(1, "span");
                        b.AddAttribute(2, "class", "text-slate-400 ml-1");
                        b.AddAttribute(3, "style", "font-size:11px;");
                        b.AddContent(4, "+ ");
                        b.AddContent(5, item.Row.ChaiLingStockQuantity.ToString("N0"));
                        b.AddMarkupContent(6, " 拆零");
                        b.CloseElement();
                    }
                });

            AddColumn<decimal>(builder, 10, "最近进价", 110, BootstrapBlazor.Components.Alignment.Right,
                context.LastBuyinPrice, v => context.LastBuyinPrice = v, () => context.LastBuyinPrice,
                item => b => AddSpan(b, 0, "ana-money-muted", item.Row.LastBuyinPrice.ToString("N2")));

            AddColumn<decimal>(builder, 11, "零售价", 100, BootstrapBlazor.Components.Alignment.Right,
                context.SalePrice, v => context.SalePrice = v, () => context.SalePrice,
                item => b => AddSpan(b, 0, "ana-money", item.Row.SalePrice.ToString("N2")));
        };

        /// <summary>
        /// Wraps each column in its own render region keyed by the caller's sequence, so every
        /// column can reuse the inner sequence numbers 0–7 without clashing in Blazor's diffing.
        /// </summary>
        void AddColumn<TType>(RenderTreeBuilder builder, int sequence, string text, int? width,
            BootstrapBlazor.Components.Alignment? align, TType value, Action<TType> valueChanged,
            Expression<Func<TType>> valueExpression,
            RenderFragment<BootstrapBlazor.Components.TableColumnContext<GoodsPSItem, TType>>? template = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<BootstrapBlazor.Components.TableColumn<GoodsPSItem, TType>>(0);
            builder.AddAttribute(1, "Text", text);
            // Width and Align are added only when given, so a null leaves the table's own default
            // instead of passing a null parameter.
            if (width.HasValue)
            {
                builder.AddAttribute(2, "Width", width);
            }
            if (align.HasValue)
            {
                builder.AddAttribute(3, "Align", align);
            }
            builder.AddAttribute(4, "Field", value);
            // The setter is wrapped as an EventCallback bound to this component, as the column's
            // FieldChanged parameter expects.
            builder.AddAttribute(5, "FieldChanged", EventCallback.Factory.Create<TType>(this, valueChanged));
            builder.AddAttribute(6, "FieldExpression", valueExpression);
            if (template != null)
            {
                // Without a template the column renders the bound field value as is. With one, the
                // template's output replaces the cell content.
                builder.AddAttribute(7, "Template", template);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Region-wrapped span helper, so callers can place several spans in one fragment by giving
        /// each a different outer sequence.
        /// </summary>
        static void AddSpan(RenderTreeBuilder builder, int sequence, string cssClass, string? text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", cssClass);
            builder.AddContent(2, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders no region of its own. It is safe here because each cell template is a separate
        /// fragment whose only content is this call.
        /// </summary>
        static void AddQuantity(RenderTreeBuilder builder, string cssClass, decimal quantity, string unit)
        {
            // Two-decimal formatting follows the current culture, as do the other N2 values on the
            // page.
            AddSpan(builder, 0, cssClass, quantity.ToString("N2"));
            builder.OpenElement(1, "span");
            builder.AddAttribute(2, "class", "text-slate-400 ml-1");
            builder.AddAttribute(3, "style", "font-size:11px;");
            builder.AddContent(4, unit);
            builder.CloseElement();
        }

        static void AddFooterItem(RenderTreeBuilder builder, int sequence, string label, string value, bool money)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "ana-footer-item");
            // The label is inserted as raw markup. All callers pass fixed literals.
            builder.AddMarkupContent(2, $"<span class=\"ana-footer-item-label\">{label}</span>");
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", money ? "ana-footer-item-value ana-footer-item-money" : "ana-footer-item-value");
            builder.AddContent(5, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Binds the pager to vPagerInfo. OnPageChanged reloads through BindingDataSource, which
        /// reads PageIndex and PageSize from vPagerInfo, so the reload sees whatever the index and
        /// size callbacks have already written there.
        /// </summary>
        void RenderPagination(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ListPagePagination>(0);
            // TotalCount is narrowed to int for the pager.
            builder.AddAttribute(1, "Total", (int)vPagerInfo.TotalCount);
            builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
            builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
            builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, value => { vPagerInfo.PageIndex = value; }));
            builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
            builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, value => { vPagerInfo.PageSize = value; }));
            builder.CloseComponent();
        }
        #endregion

        #region [页面初始化]
        /// <summary>
        /// The injected services are set before this runs, so the default date range can be taken
        /// from DateInit before the first load.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            vStartTime = DateInit.GetDefaultStart();
            vEndTime = DateInit.GetDefaultEnd();
            await BindingDataSource();
        }

        [Inject] private DateInitService DateInit { get; set; } = null!;
        [Inject] private AnalysisDal AnalysisDal { get; set; } = null!;
        [Inject] private AppMessageService Message { get; set; } = null!;
        [Inject] private NavigationManager Navigation { get; set; } = null!;
        [Inject] private BootstrapBlazor.Components.DownloadService Download { get; set; } = null!;
        #endregion

        #region [数据加载]
        /// <summary>
        /// Marks the page as loading, runs the query off the calling thread and replaces both the
        /// rows and the total on success. On failure the previous rows and total stay as they were
        /// and only an error message is shown, and loading is always cleared in finally.
        /// </summary>
        async Task BindingDataSource()
        {
            loading = true;
            try
            {
                // The data access call returns its tuple directly, so it is wrapped in Task.Run to
                // keep the page responsive while it runs. Item1 is the total row count and Item2
                // the rows of the requested page.
                var result = await Task.Run(() =>
                    AnalysisDal.GetGoodsPurchaseSaleList(
                        vKeyword,
                        vStartTime,
                        vEndTime,
                        vPagerInfo.PageIndex,
                        vPagerInfo.PageSize
                    ));

                var rows = result.Item2;
                // Round-tripping the rows through JSON with case-insensitive names maps whatever
                // row type the query returns onto GoodsPSItem by property name. Properties with no
                // match keep their defaults, and a null result becomes an empty list.
                var jsonOptions = new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                tableData = System.Text.Json.JsonSerializer.Deserialize<List<GoodsPSItem>>(
                    System.Text.Json.JsonSerializer.Serialize(rows), jsonOptions) ?? new List<GoodsPSItem>();
                // The total is written after the rows, so the pager and the list update together
                // on the same render.
                vPagerInfo.TotalCount = result.Item1;
            }
            catch (Exception ex)
            {
                await Message.Error("加载商品进销记录失败: " + ex.Message);
            }
            finally
            {
                loading = false;
            }
        }
        #endregion

        #region [用户事件]
        /// <summary>
        /// A new filter can shrink the result, so the page is reset to 1 before reloading to avoid
        /// asking for a page past the end.
        /// </summary>
        async Task OnSearchClick()
        {
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        /// <summary>
        /// Restores the same defaults as initial load (empty keyword, default date range, first
        /// page) and reloads. Page size is kept.
        /// </summary>
        async Task OnResetClick()
        {
            vKeyword = "";
            vStartTime = DateInit.GetDefaultStart();
            vEndTime = DateInit.GetDefaultEnd();
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        /// <summary>
        /// Exports every row matching the current keyword and dates, ignoring paging and table
        /// selection. Any failure in querying, writing the file or downloading it ends in a single
        /// error message.
        /// </summary>
        async Task OnExportClick()
        {
            try
            {
                // Page 1 with a page size of 999999 asks for all matching rows in one page.
                var result = await Task.Run(() =>
                    AnalysisDal.GetGoodsPurchaseSaleList(
                        vKeyword,
                        vStartTime,
                        vEndTime,
                        1,
                        999999
                    ));

                var rows = result.Item2;
                var jsonOptions = new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                var exportItems = System.Text.Json.JsonSerializer.Deserialize<List<GoodsPSItem>>(
                    System.Text.Json.JsonSerializer.Serialize(rows), jsonOptions) ?? new List<GoodsPSItem>();

                // The timestamp in the name, down to seconds, separates exports, and the same name
                // is offered to the browser for download.
                var fileName = $"商品进销记录_{DateTime.Now:yyyyMMddHHmmss}.xlsx";
                var filePath = Path.Combine(Path.GetTempPath(), fileName);

                await Task.Run(() =>
                {
                    // The anonymous type's Chinese property names become the column headers in
                    // ExportToExcel, so renaming or reordering these members changes the sheet. It
                    // also adds unit and loose-unit stock as separate columns, which the table
                    // shows only inline.
                    var exportData = exportItems.Select(x => new
                    {
                        商品编码 = x.GoodCode,
                        商品名称 = x.GoodName,
                        规格 = x.PackageSpec,
                        生产厂家 = x.Factory,
                        单位 = x.GoodsUnit,
                        期内采购数量 = x.BuyQty,
                        采购金额 = x.BuyAmt,
                        期内销售数量 = x.SaleQty,
                        销售金额 = x.SaleAmt,
                        当前库存 = x.StockQuantity,
                        拆零库存 = x.ChaiLingStockQuantity,
                        最近进价 = x.LastBuyinPrice,
                        零售价 = x.SalePrice
                    }).ToList();

                    // Building and saving the workbook is synchronous, so it runs inside Task.Run
                    // like the query.
                    ExportToExcel(exportData, filePath);
                });

                // The file is opened only after the save has finished, and the stream is disposed
                // once the download call returns.
                await using (var stream = File.OpenRead(filePath))
                {
                    await Download.DownloadFromStreamAsync(fileName, stream);
                }

                await Message.Success("导出成功");
            }
            catch (Exception ex)
            {
                await Message.Error("导出失败: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes a generic list to a single sheet by reflection. Row 1 holds the property names as
        /// headers, and each item fills the next row, one cell per property.
        /// </summary>
        private void ExportToExcel<T>(List<T> data, string filePath)
        {
            using var wb = new XLWorkbook();
            var ws = wb.Worksheets.Add("Sheet1");

            // The same properties array is used for the headers and for every data row, so each
            // value lines up under its header.
            var properties = typeof(T).GetProperties();
            for (int col = 0; col < properties.Length; col++)
            {
                ws.Cell(1, col + 1).Value = properties[col].Name;
            }

            for (int row = 0; row < data.Count; row++)
            {
                for (int col = 0; col < properties.Length; col++)
                {
                    var value = properties[col].GetValue(data[row]);
                    // Values are stored as their ToString text, so numbers arrive in the sheet as
                    // text rather than numeric cells.
                    ws.Cell(row + 2, col + 1).Value = value?.ToString();
                }
            }

            wb.SaveAs(filePath);
        }

        Task OnPrint()
        {
            return Task.CompletedTask;
        }
        #endregion

        #region [内部数据模型]
        /// <summary>
        /// Page-local row model filled only by the JSON mapping in BindingDataSource and
        /// OnExportClick. Its property names must match the query's row property names, ignoring
        /// case, or the values stay at their defaults.
        /// </summary>
        private class GoodsPSItem
        {
            public int GoodType { get; set; }

            /// <summary>
            /// String properties default to empty so rendering and export have a value when the
            /// source row has no matching property.
            /// </summary>
            public string GoodCode { get; set; } = "";

            public string GoodName { get; set; } = "";

            public string PackageSpec { get; set; } = "";

            public string Factory { get; set; } = "";

            public string GoodsUnit { get; set; } = "";

            public decimal BuyQty { get; set; }

            public decimal BuyAmt { get; set; }

            public decimal SaleQty { get; set; }

            public decimal SaleAmt { get; set; }

            public decimal StockQuantity { get; set; }

            /// <summary>
            /// Loose-unit stock, shown as a "+ n 拆零" suffix in the stock column when positive and
            /// exported as its own column.
            /// </summary>
            public decimal ChaiLingStockQuantity { get; set; }

            public decimal LastBuyinPrice { get; set; }

            public decimal SalePrice { get; set; }
        }
        #endregion
    }
}
