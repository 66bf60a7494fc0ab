/*
 * Shows a paged table of purchase totals per product and supplier for a date range, filtered by
 * supplier name and keyword, with an Excel export of every matching row. Filter values, selection
 * state and the pager live in private fields. The render methods read these fields, and the input
 * callbacks write them back. Page load, search, reset and page changes all go through
 * BindingDataSource, which queries AnalysisDal on a worker thread, turns the result into
 * PurchaseAnalysisItem rows through a JSON round trip and stores the total for the pager. Export
 * repeats the same query as one oversized page, writes a workbook to the temp folder and streams
 * it to the browser.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BootstrapBlazor.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Analysis
{
    /// <summary>
    /// Markup is built in code through BuildRenderTree rather than a Razor template. Each builder
    /// call's sequence number must stay fixed at its call site so the renderer's diff can match
    /// frames between renders.
    /// </summary>
    [Route("/management/analysis/purchase-analysis")]
    public class PurchaseAnalysisList : ComponentBase
    {
        [Inject] private DateInitService DateInit { get; set; } = default!;
        [Inject] private AnalysisDal AnalysisDal { get; set; } = default!;
        [Inject] private AppMessageService Message { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] private DownloadService Download { get; set; } = default!;

        /// <summary>
        /// Holds the rows ticked in the table, which replaces this list through
        /// SelectedRowsChanged. vMultiSelect is set by the layout's selection-mode toggle and
        /// decides whether the table allows several rows at once.
        /// </summary>
        private List<PurchaseAnalysisItem> selectedRows = new();
        private bool vMultiSelect;

        /// <summary>
        /// Filter values are passed to the DAL unchanged on every load. Both dates come from
        /// DateInitService on first load and on reset, so after that only the picker can change
        /// them.
        /// </summary>
        private string vSupplierName = "";
        private string vKeyword = "";
        private DateTime? vStartTime;
        private DateTime? vEndTime;

        /// <summary>
        /// True while BindingDataSource runs. It drives the loading overlay and hides the empty
        /// overlay, so an empty table is not announced during a load.
        /// </summary>
        private bool loading;
        private Table<PurchaseAnalysisItem>? dgvList;
        /// <summary>
        /// Holds only the rows of the current page. Each successful load replaces the whole list,
        /// and a load that throws leaves it as it was.
        /// </summary>
        private List<PurchaseAnalysisItem> tableData = new();

        /// <summary>
        /// PageIndex is 1-based and is sent to the DAL as is. TotalCount comes from the query and
        /// feeds the pagination component.
        /// </summary>
        private PagerInfo vPagerInfo = new()
        {
            PageIndex = 1,
            PageSize = PagerInfo.DefaultListPageSize,
            TotalCount = 0
        };

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FrameContainer>(0);
            builder.AddAttribute(1, "Title", "采购分析");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildListPage);
            builder.CloseComponent();
        }

        /// <summary>
        /// Hands the search, button, table and pagination areas to ListPageLayout as separate
        /// fragments. The layout reports selection-mode changes and print requests back through the
        /// two callbacks.
        /// </summary>
        private void BuildListPage(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ListPageLayout>(0);
            builder.AddAttribute(1, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
            builder.AddAttribute(2, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
            builder.AddAttribute(3, "SearchContent", (RenderFragment)BuildSearchContent);
            builder.AddAttribute(4, "ButtonContent", (RenderFragment)BuildButtonContent);
            builder.AddAttribute(5, "TableContent", (RenderFragment)BuildTableContent);
            builder.AddAttribute(6, "PaginationContent", (RenderFragment)BuildPaginationContent);
            builder.CloseComponent();
        }

        private void BuildSearchContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ana-search-bar");

            // Changing the date range runs a search at once through OnChanged. The text inputs
            // only update their fields until the search button is pressed.
            builder.OpenComponent<DateRangePicker>(2);
            builder.AddAttribute(3, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
            builder.AddAttribute(4, "StartValue", vStartTime);
            builder.AddAttribute(5, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vStartTime = value));
            builder.AddAttribute(6, "EndValue", vEndTime);
            builder.AddAttribute(7, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vEndTime = value));
            builder.CloseComponent();
            builder.AddMarkupContent(8, "\n");

            builder.OpenComponent<AntDesign.Input<string>>(9);
            builder.AddAttribute(10, "DisplayText", "供应商");
            builder.AddAttribute(11, "InputStyle", "width: 180px;");
            builder.AddAttribute(12, "Value", vSupplierName);
            builder.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vSupplierName = value));
            // ValueExpression must name the same field that ValueChanged writes, because the input
            // uses it to identify the bound value.
            builder.AddAttribute(14, "ValueExpression", (Expression<Func<string>>)(() => vSupplierName));
            builder.CloseComponent();
            builder.AddMarkupContent(15, "\n");

            builder.OpenComponent<AntDesign.Input<string>>(16);
            builder.AddAttribute(17, "DisplayText", "商品编码 / 名称 / 助记码");
            builder.AddAttribute(18, "InputStyle", "width: 220px;");
            builder.AddAttribute(19, "Value", vKeyword);
            builder.AddAttribute(20, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vKeyword = value));
            builder.AddAttribute(21, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
            builder.CloseComponent();
            builder.AddMarkupContent(22, "\n");

            builder.OpenComponent<AntDesign.Button>(23);
            builder.AddAttribute(24, "Type", "primary");
            builder.AddAttribute(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
            builder.AddAttribute(26, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(0, "查询")));
            builder.CloseComponent();
            builder.AddMarkupContent(27, "\n");

            builder.OpenComponent<AntDesign.Button>(28);
            builder.AddAttribute(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
            builder.AddAttribute(30, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(0, "重置")));
            builder.CloseComponent();

            builder.CloseElement();
            // This markup is added after the search bar's div closes, so the note sits below the
            // bar and not inside its flex layout.
            builder.AddMarkupContent(31, "<div class=\"text-xs text-slate-500 mt-2\"><span style=\"color:#64748b;\">说明：按\"商品 + 供应商\"组合聚合期内采购总量、总金额，并显示最近一次进货时间。</span></div>");
        }

        private void BuildButtonContent(RenderTreeBuilder builder)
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

        private void BuildTableContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ana-table");
            builder.AddAttribute(2, "style", "position:relative;");

            // The table's own pagination, toolbar and search are switched off. Paging is driven by
            // ListPagePagination and the DAL, so the table only ever holds one page of rows, and
            // virtual scrolling relies on the fixed RowHeight.
            builder.OpenComponent<Table<PurchaseAnalysisItem>>(3);
            builder.AddAttribute(4, "Items", tableData);
            builder.AddAttribute(5, "IsStriped", true);
            builder.AddAttribute(6, "IsBordered", true);
            builder.AddAttribute(7, "ShowEmpty", true);
            builder.AddAttribute(8, "EmptyText", "未查询到采购数据");
            builder.AddAttribute(9, "IsMultipleSelect", vMultiSelect);
            builder.AddAttribute(10, "ShowToolbar", false);
            builder.AddAttribute(11, "ShowSearch", false);
            builder.AddAttribute(12, "ShowExtendButtons", false);
            builder.AddAttribute(13, "ShowDefaultButtons", false);
            builder.AddAttribute(14, "IsPagination", false);
            builder.AddAttribute(15, "ClickToSelect", true);
            builder.AddAttribute(16, "ScrollMode", ScrollMode.Virtual);
            builder.AddAttribute(17, "RowHeight", 42f);
            builder.AddAttribute(18, "SelectedRows", selectedRows);
            builder.AddAttribute(19, "SelectedRowsChanged", EventCallback.Factory.Create<List<PurchaseAnalysisItem>>(this, value => selectedRows = value));
            builder.AddAttribute(20, "TableColumns", (RenderFragment<PurchaseAnalysisItem>)BuildTableColumns);
            // Stores the rendered table instance in dgvList each time the renderer captures the
            // reference.
            builder.AddComponentReferenceCapture(21, component => dgvList = (Table<PurchaseAnalysisItem>)component);
            builder.CloseComponent();

            builder.OpenComponent<AnaLoadingOverlay>(22);
            builder.AddAttribute(23, "Loading", loading);
            builder.CloseComponent();

            // The empty overlay appears only after a load has finished with no rows, never while
            // one is running.
            builder.OpenComponent<AnaEmptyOverlay>(24);
            builder.AddAttribute(25, "Show", !loading && tableData.Count == 0);
            builder.AddAttribute(26, "Text", "暂无采购数据");
            builder.AddAttribute(27, "Hint", "所选时间范围内无采购入库单");
            builder.CloseComponent();

            builder.CloseElement();

            // The footer sums only tableData, that is, the rows on screen, not the whole result.
            // For example, rows with quantities 3 and 4.5 show 7.50 under N2 formatting.
            if (tableData.Any())
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "ana-footer-row");
                builder.AddMarkupContent(30, "<span class=\"ana-footer-label\">本页合计</span>\n");

                builder.OpenElement(31, "span");
                builder.AddAttribute(32, "class", "ana-footer-item");
                builder.AddMarkupContent(33, "<span class=\"ana-footer-item-label\">进货数量</span>\n");
                builder.OpenElement(34, "span");
                builder.AddAttribute(35, "class", "ana-footer-item-value");
                builder.AddContent(36, tableData.Sum(x => x.BuyQty).ToString("N2"));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(37, "span");
                builder.AddAttribute(38, "class", "ana-footer-item");
                builder.AddMarkupContent(39, "<span class=\"ana-footer-item-label\">进货金额</span>\n");
                builder.OpenElement(40, "span");
                builder.AddAttribute(41, "class", "ana-footer-item-value ana-footer-item-money");
                builder.AddContent(42, tableData.Sum(x => x.BuyAmt).ToString("N2"));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
        }

        /// <summary>
        /// Returns, for each row context, a fragment that declares every column as a TableColumn
        /// component. The Field bindings point at that row's properties.
        /// </summary>
        private RenderFragment BuildTableColumns(PurchaseAnalysisItem context) => builder =>
        {
            // The first column shows a running number rather than its Field value. It takes the
            // row's position in tableData (found by reference, since PurchaseAnalysisItem does not
            // override Equals), adds one, then adds the rows on earlier pages. For the third row
            // on page 3 with page size 20, that is 2 + 1 + 2 × 20 = 43.
            AddColumn<string>(builder, 0, "序号", 60, Alignment.Center,
                context.GoodCode, value => context.GoodCode = value, () => context.GoodCode,
                item => b =>
                {
                    b.OpenElement(0, "span");
                    b.AddAttribute(1, "class", "ana-num text-slate-500");
                    b.AddContent(2, tableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize);
                    b.CloseElement();
                });

            AddColumn<string>(builder, 1, "商品编码", 100, null,
                context.GoodCode, value => context.GoodCode = value, () => context.GoodCode);

            AddColumn<string>(builder, 2, "商品名称", 220, null,
                context.GoodName, value => context.GoodName = value, () => context.GoodName,
                item => b =>
                {
                    b.OpenElement(0, "span");
                    b.AddAttribute(1, "class", "ana-good-name");
                    b.AddContent(2, item.Row.GoodName);
                    b.CloseElement();
                });

            AddColumn<string>(builder, 3, "规格", 140, null,
                context.PackageSpec, value => context.PackageSpec = value, () => context.PackageSpec);

            AddColumn<string>(builder, 4, "供应商", 220, null,
                context.SupplierName, value => context.SupplierName = value, () => context.SupplierName);

            // Quantity is shown with two decimals, followed by the goods unit in smaller grey
            // text.
            AddColumn<decimal>(builder, 5, "进货数量", 120, Alignment.Right,
                context.BuyQty, value => context.BuyQty = value, () => context.BuyQty,
                item => b =>
                {
                    b.OpenElement(0, "span");
                    b.AddAttribute(1, "class", "ana-num");
                    b.AddContent(2, item.Row.BuyQty.ToString("N2"));
                    b.CloseElement();
                    b.AddMarkupContent(3, "\n");
                    b.OpenElement(4, "span");
                    b.AddAttribute(5, "class", "text-slate-400 ml-1");
                    b.AddAttribute(6, "style", "font-size:11px;");
                    b.AddContent(7, item.Row.GoodsUnit);
                    b.CloseElement();
                });

            AddColumn<decimal>(builder, 6, "进货金额", 140, Alignment.Right,
                context.BuyAmt, value => context.BuyAmt = value, () => context.BuyAmt,
                item => b =>
                {
                    b.OpenElement(0, "span");
                    b.AddAttribute(1, "class", "ana-money-strong");
                    b.AddMarkupContent(2, "¥");
                    b.AddContent(3, item.Row.BuyAmt.ToString("N2"));
                    b.CloseElement();
                });

            // The average unit price is computed per row from amount and quantity, not read from a
            // field. A zero quantity gives 0 instead of throwing DivideByZeroException. For
            // example, amount 250 over quantity 3 gives 83.3333, rounded to four places with
            // Math.Round's default to-even rule for midpoints.
            AddColumn<decimal>(builder, 7, "平均单价", 120, Alignment.Right,
                context.BuyAmt, value => context.BuyAmt = value, () => context.BuyAmt,
                item => b =>
                {
                    decimal avgPrice = item.Row.BuyQty == 0 ? 0 : Math.Round(item.Row.BuyAmt / item.Row.BuyQty, 4);
                    b.OpenElement(0, "span");
                    b.AddAttribute(1, "class", "ana-money");
                    b.AddContent(2, avgPrice.ToString("N4"));
                    b.CloseElement();
                });

            AddColumn<DateTime?>(builder, 8, "最近进货时间", 160, null,
                context.LastBuyTime, value => context.LastBuyTime = value, () => context.LastBuyTime,
                item => b =>
                {
                    b.OpenElement(0, "span");
                    b.AddAttribute(1, "class", "ana-num");
                    b.AddContent(2, FormatDateTime(item.Row.LastBuyTime));
                    b.CloseElement();
                });
        };

        /// <summary>
        /// OpenRegion gives each column its own scope for sequence numbers, so the inner numbers 0
        /// to 7 can repeat across columns without clashing in the diff. Align and Template are
        /// added only when supplied, so otherwise the column component keeps its own defaults.
        /// </summary>
        private void AddColumn<TValue>(RenderTreeBuilder builder, int sequence, string text, int width, Alignment? align,
            TValue value, Action<TValue> setValue, Expression<Func<TValue>> valueExpression,
            RenderFragment<TableColumnContext<PurchaseAnalysisItem, TValue>>? template = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<TableColumn<PurchaseAnalysisItem, TValue>>(0);
            builder.AddAttribute(1, "Text", text);
            builder.AddAttribute(2, "Width", (int?)width);
            if (align.HasValue)
            {
                builder.AddAttribute(3, "Align", align);
            }
            builder.AddAttribute(4, "Field", value);
            builder.AddAttribute(5, "FieldChanged", EventCallback.Factory.Create<TValue>(this, setValue));
            builder.AddAttribute(6, "FieldExpression", valueExpression);
            // Columns without a template fall back to the table's default display of Field.
            if (template != null)
            {
                builder.AddAttribute(7, "Template", template);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// PageIndexChanged and PageSizeChanged write straight into vPagerInfo, and OnPageChanged
        /// reloads the data from those fields. TotalCount is cast to int for the component.
        /// </summary>
        private void BuildPaginationContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ListPagePagination>(0);
            builder.AddAttribute(1, "Total", (int)vPagerInfo.TotalCount);
            builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
            builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
            builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, value => vPagerInfo.PageIndex = value));
            builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
            builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, value => vPagerInfo.PageSize = value));
            builder.CloseComponent();
        }

        /// <summary>
        /// The default dates are set before the first load, so the opening query uses
        /// DateInitService's range. Awaiting the load lets the first render show the loading
        /// overlay.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            vStartTime = DateInit.GetDefaultStart();
            vEndTime = DateInit.GetDefaultEnd();
            await BindingDataSource();
        }

        private async Task BindingDataSource()
        {
            // loading is set before the query so that renders while awaiting show the overlay. The
            // finally block clears it whether the load succeeds or throws.
            loading = true;
            try
            {
                // The DAL call is synchronous, so Task.Run moves it off the renderer's thread. It
                // receives the filters plus the 1-based page index and size, and returns the
                // overall match count together with that page's rows.
                var (totalCount, dtList) = await Task.Run(() =>
                    AnalysisDal.GetPurchaseAnalysisList(vSupplierName, vKeyword, vStartTime, vEndTime,
                        vPagerInfo.PageIndex, vPagerInfo.PageSize));
                // The returned rows become PurchaseAnalysisItem by serializing to JSON and reading
                // back with case-insensitive names. Any property missing from the JSON keeps its
                // class default, and a JSON null becomes an empty list.
                var json = System.Text.Json.JsonSerializer.Serialize(dtList);
                var options = new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                tableData = System.Text.Json.JsonSerializer.Deserialize<List<PurchaseAnalysisItem>>(json, options) ?? new();
                // TotalCount is written only after the rows convert, so the pager and the rows
                // change together.
                vPagerInfo.TotalCount = totalCount;
            }
            catch (Exception ex)
            {
                // On failure only the message is shown. The previous rows and total stay on
                // screen.
                await Message.Error("加载采购分析失败: " + ex.Message);
            }
            finally
            {
                loading = false;
            }
        }

        private async Task OnSearchClick()
        {
            // Going back to page 1 keeps a new and possibly smaller result from being requested at
            // a page past its end.
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        private async Task OnResetClick()
        {
            // Reset restores the same state as first load (empty text filters, the DateInitService
            // range, page 1), then reloads.
            vSupplierName = "";
            vKeyword = "";
            vStartTime = DateInit.GetDefaultStart();
            vEndTime = DateInit.GetDefaultEnd();
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        private async Task OnExportClick()
        {
            try
            {
                // Export asks for page 1 with a page size of 999999, so one call returns the
                // matching rows up to that count under the on-screen filters. The total count is
                // discarded.
                var (_, dtList) = await Task.Run(() =>
                    AnalysisDal.GetPurchaseAnalysisList(vSupplierName, vKeyword, vStartTime, vEndTime, 1, 999999));
                var json = System.Text.Json.JsonSerializer.Serialize(dtList);
                var options = new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                var exportItems = System.Text.Json.JsonSerializer.Deserialize<List<PurchaseAnalysisItem>>(json, options) ?? new();

                var exportPath = await Task.Run(() =>
                {
                    // The anonymous type's property names become the header row in ExportToExcel,
                    // so renaming a property renames that spreadsheet column. Here the unit gets
                    // its own column instead of following the quantity.
                    var exportData = exportItems
                        .Select(x => new
                        {
                            商品编码 = x.GoodCode,
                            商品名称 = x.GoodName,
                            规格 = x.PackageSpec,
                            供应商 = x.SupplierName,
                            单位 = x.GoodsUnit,
                            进货数量 = x.BuyQty,
                            进货金额 = x.BuyAmt,
                            平均单价 = x.BuyQty == 0 ? 0 : Math.Round(x.BuyAmt / x.BuyQty, 4),
                            最近进货时间 = FormatDateTime(x.LastBuyTime)
                        }).ToList();

                    // The file name carries a timestamp to the second from the local clock, so
                    // exports made at least a second apart get distinct temp files.
                    var fileName = $"采购分析_{DateTime.Now:yyyyMMddHHmmss}.xlsx";
                    var filePath = Path.Combine(Path.GetTempPath(), fileName);
                    ExportToExcel(exportData, filePath);
                    return filePath;
                });
                // The file stream is disposed once DownloadFromStreamAsync completes, and the
                // success message appears only after that.
                await using (var stream = File.OpenRead(exportPath))
                {
                    await Download.DownloadFromStreamAsync(Path.GetFileName(exportPath), stream);
                }
                await Message.Success("导出成功");
            }
            catch (Exception ex)
            {
                await Message.Error("导出失败: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes a header row of T's public property names, then one row per item starting at row
        /// 2. Columns are 1-based to match ClosedXML cell addressing.
        /// </summary>
        private void ExportToExcel<T>(List<T> data, string filePath)
        {
            using var workbook = new ClosedXML.Excel.XLWorkbook();
            var ws = workbook.Worksheets.Add("Sheet1");
            var properties = typeof(T).GetProperties();
            for (int i = 0; i < properties.Length; i++)
            {
                ws.Cell(1, i + 1).Value = properties[i].Name;
            }
            for (int row = 0; row < data.Count; row++)
            {
                for (int col = 0; col < properties.Length; col++)
                {
                    var val = properties[col].GetValue(data[row]);
                    // Each value is written through ToString, so decimals land as text cells
                    // formatted by the current culture.
                    ws.Cell(row + 2, col + 1).Value = val?.ToString();
                }
            }
            workbook.SaveAs(filePath);
        }

        private string FormatDateTime(DateTime? d)
        {
            // Both null and DateTime.MinValue render as a dash, so an unset time never shows as a
            // real timestamp. Any other value is shown to the minute.
            if (d == null || d.Value <= DateTime.MinValue) return "-";
            return d.Value.ToString("yyyy-MM-dd HH:mm");
        }

        private Task OnPrint() => Task.CompletedTask;

        /// <summary>
        /// Both the table and the export use this row shape, and the JSON round trip fills it by
        /// property name. The empty-string defaults apply to any string property absent from the
        /// JSON.
        /// </summary>
        private class PurchaseAnalysisItem
        {
            public string GoodCode { get; set; } = "";
            public string GoodName { get; set; } = "";
            public string PackageSpec { get; set; } = "";
            public string GoodsUnit { get; set; } = "";
            public string SupplierName { get; set; } = "";
            public decimal BuyQty { get; set; }
            public decimal BuyAmt { get; set; }
            public DateTime? LastBuyTime { get; set; }
        }
    }
}
