/*
 * Shows a paged list of goods that still hold stock but have not sold within a chosen number of
 * days, with a keyword filter, a per-page total row and a spreadsheet export. The markup is built
 * by hand: BuildRenderTree wraps RenderPage in a frame, and RenderPage passes separate fragments
 * for the search bar, buttons, table and pager to a list layout. All of these read shared fields:
 * the keyword, the day count, the pager state and tableData. BindingDataSource is the only method
 * that fills tableData and the total count. It runs on first load, on search, on reset and on a
 * page change. Export runs its own unpaged query and writes an xlsx file with ClosedXML before
 * streaming it to the browser.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using BootstrapBlazor.Components;
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Windows.Service.Services;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Text.Json;
using ClosedXML.Excel;
using System.Reflection;
using Jalvanor.Erp.Windows.Service.Shared;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Analysis
{
    /// <summary>
    /// Routable page component; with no .razor markup of its own, all output comes from the
    /// overridden BuildRenderTree below.
    /// </summary>
    [Route("/management/analysis/worst-selling")]
    public class WorstSellingList : ComponentBase
    {
        /// <summary>
        /// Choices offered in the days drop-down. The default vDays of 30 and the reset value are
        /// both taken from this list, so the select always shows a matching option.
        /// </summary>
        private static readonly int[] DayOptions = { 15, 30, 60, 90, 180, 365 };

        [Inject]
        [NotNull]
        private AnalysisDal? AnalysisDal { get; set; }

        [Inject]
        [NotNull]
        private AppMessageService? Message { get; set; }

        [Inject]
        [NotNull]
        private NavigationManager? Navigation { get; set; }

        [Inject]
        [NotNull]
        private BootstrapBlazor.Components.DownloadService? Download { get; set; }

        /// <summary>
        /// Set by the layout's selection-mode toggle and passed to the table as IsMultipleSelect on
        /// the next render.
        /// </summary>
        private bool vMultiSelect;
        /// <summary>
        /// Filled by the component reference capture in RenderTable each time the table is
        /// rendered.
        /// </summary>
        private BootstrapBlazor.Components.Table<WorstSellingItem>? dgvList;
        /// <summary>
        /// True while BindingDataSource is awaiting the query. It drives the loading overlay and
        /// keeps the empty overlay hidden during a load.
        /// </summary>
        private bool loading;

        /// <summary>
        /// Two-way bound to the table's selection. Export does not read it.
        /// </summary>
        private List<WorstSellingItem> SelectedRows = [];

        /// <summary>
        /// Keyword and day count are passed as they stand to AnalysisDal on every load and on
        /// export. They change only through the inputs or OnResetClick.
        /// </summary>
        private string vKeyword = "";
        private int vDays = 30;

        /// <summary>
        /// Rows of the current page only. It is replaced whole after each successful load and left
        /// unchanged when a load fails.
        /// </summary>
        private List<WorstSellingItem> tableData = [];

        /// <summary>
        /// Paging state shared by the pager, the row-number column and the query. TotalCount stays
        /// 0 until the first successful load.
        /// </summary>
        private PagerInfo vPagerInfo = new()
        {
            PageIndex = 1,
            PageSize = PagerInfo.DefaultListPageSize,
            TotalCount = 0
        };

        /// <summary>
        /// Sequence numbers here and in every fragment below are fixed literals, so Blazor's
        /// diffing can match frames between renders. They must not be computed at run time.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FrameContainer>(0);
            builder.AddAttribute(1, "Title", "滞销排行");
            // The method group is cast to RenderFragment so the frame calls RenderPage lazily with
            // its own builder, and each call reads the current field values.
            builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderPage);
            builder.CloseComponent();
        }

        private void RenderPage(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ListPageLayout>(0);
            // The lambda only stores the flag. Because the callback is created with this as
            // receiver, the page re-renders afterwards and the table receives the new
            // IsMultipleSelect value.
            builder.AddAttribute(1, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => { vMultiSelect = v; }));
            // OnPrint returns a completed task without doing anything.
            builder.AddAttribute(2, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
            builder.AddAttribute(3, "SearchContent", (RenderFragment)RenderSearchBar);
            builder.AddAttribute(4, "ButtonContent", (RenderFragment)RenderButtons);
            builder.AddAttribute(5, "TableContent", (RenderFragment)RenderTable);
            builder.AddAttribute(6, "PaginationContent", (RenderFragment)RenderPagination);
            builder.CloseComponent();
        }

        private void RenderSearchBar(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ana-search-bar");
            builder.AddMarkupContent(2, "<span class=\"ana-search-label\">滞销期限:</span>");

            // The select, the keyword input and both buttons share one builder, so their sequence
            // numbers keep counting up inside this div instead of restarting.
            builder.OpenComponent<AntDesign.Select<int, string>>(3);
            builder.AddAttribute(4, "Style", "width:120px;");
            builder.AddAttribute(5, "Value", vDays);
            builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { vDays = value; }));
            // ValueExpression is paired with Value and ValueChanged to form the two-way binding
            // the AntDesign inputs expect. It points at the same field that ValueChanged writes.
            builder.AddAttribute(7, "ValueExpression", (Expression<Func<int>>)(() => vDays));
            builder.AddAttribute(8, "SelectOptions", (RenderFragment)(options =>
            {
                // All options are emitted by one inner builder with the same sequence numbers on
                // every loop pass. This is allowed because each pass opens and closes a complete
                // component.
                foreach (var days in DayOptions)
                {
                    options.OpenComponent<AntDesign.SelectOption<int, string>>(0);
                    options.AddAttribute(1, "Value", days);
                    options.AddAttribute(2, "Label", $"{days}天未售");
                    options.CloseComponent();
                }
            }));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Input<string>>(9);
            builder.AddAttribute(10, "Placeholder", "商品编码 / 名称 / 助记码");
            builder.AddAttribute(11, "Style", "width: 220px;");
            builder.AddAttribute(12, "Value", vKeyword);
            // Typing only updates vKeyword. No query runs until the search button is clicked.
            builder.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { vKeyword = value; }));
            builder.AddAttribute(14, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Button>(15);
            builder.AddAttribute(16, "Type", "primary");
            builder.AddAttribute(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
            builder.AddAttribute(18, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(0, "查询")));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Button>(19);
            builder.AddAttribute(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(0, "重置")));
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void RenderButtons(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex justify-end");
            builder.OpenComponent<AntDesign.Button>(2);
            builder.AddAttribute(3, "Type", "primary");
            builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnExportClick));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<AntDesign.Icon>(0);
                content.AddAttribute(1, "Type", "download");
                content.CloseComponent();
                content.AddMarkupContent(2, " 导出");
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void RenderTable(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ana-table");
            builder.AddAttribute(2, "style", "position:relative;");

            builder.OpenComponent<BootstrapBlazor.Components.Table<WorstSellingItem>>(3);
            // The table is given the already-paged list. Its own paging, toolbar and search are
            // turned off, and ListPagePagination drives paging through BindingDataSource.
            builder.AddAttribute(4, "Items", (IEnumerable<WorstSellingItem>)tableData);
            builder.AddAttribute(5, "IsStriped", true);
            builder.AddAttribute(6, "IsBordered", true);
            builder.AddAttribute(7, "ShowEmpty", true);
            // The empty text and the overlay below both embed the current vDays. If the drop-down
            // has changed since the last search, they describe that value rather than the one that
            // was queried.
            builder.AddAttribute(8, "EmptyText", $"未发现 {vDays} 天内未售出且仍有库存的商品");
            builder.AddAttribute(9, "IsMultipleSelect", vMultiSelect);
            builder.AddAttribute(10, "ShowToolbar", false);
            builder.AddAttribute(11, "ShowSearch", false);
            builder.AddAttribute(12, "ShowExtendButtons", false);
            builder.AddAttribute(13, "ShowDefaultButtons", false);
            builder.AddAttribute(14, "IsPagination", false);
            builder.AddAttribute(15, "ClickToSelect", true);
            // With virtual scrolling the table only draws visible rows, and the fixed RowHeight is
            // what it uses to place them.
            builder.AddAttribute(16, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
            builder.AddAttribute(17, "RowHeight", 42f);
            builder.AddAttribute(18, "SelectedRows", SelectedRows);
            builder.AddAttribute(19, "SelectedRowsChanged", EventCallback.Factory.Create<List<WorstSellingItem>>(this, value => { SelectedRows = value; }));
            // The column fragment is called once for each row, with that row as context.
            // RenderColumns then binds every column to that row's properties.
            builder.AddAttribute(20, "TableColumns", (RenderFragment<WorstSellingItem>)(context => columns => RenderColumns(columns, context)));
            builder.AddComponentReferenceCapture(21, value => dgvList = (BootstrapBlazor.Components.Table<WorstSellingItem>)value);
            builder.CloseComponent();

            builder.OpenComponent<AnaLoadingOverlay>(22);
            builder.AddAttribute(23, "Loading", loading);
            builder.CloseComponent();

            builder.OpenComponent<AnaEmptyOverlay>(24);
            // Shown only after a load has finished with zero rows, so it never covers the loading
            // overlay.
            builder.AddAttribute(25, "Show", !loading && tableData.Count == 0);
            builder.AddAttribute(26, "Text", $"暂无 {vDays} 天内的滞销商品");
            builder.AddAttribute(27, "Hint", "尝试调小滞销天数或更换关键词");
            builder.CloseComponent();

            builder.CloseElement();

            // The footer is rendered only when the current page has rows. Its figures are the row
            // count of this page and the sum of StockValue on this page, not totals across all
            // pages.
            if (tableData.Any())
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "ana-footer-row");
                builder.AddMarkupContent(30, "<span class=\"ana-footer-label\">本页合计</span>");

                builder.OpenElement(31, "span");
                builder.AddAttribute(32, "class", "ana-footer-item");
                builder.AddMarkupContent(33, "<span class=\"ana-footer-item-label\">SKU 数</span>");
                builder.OpenElement(34, "span");
                builder.AddAttribute(35, "class", "ana-footer-item-value");
                builder.AddContent(36, tableData.Count);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(37, "span");
                builder.AddAttribute(38, "class", "ana-footer-item");
                builder.AddMarkupContent(39, "<span class=\"ana-footer-item-label\">库存占用资金</span>");
                builder.OpenElement(40, "span");
                builder.AddAttribute(41, "class", "ana-footer-item-value ana-footer-item-money");
                builder.AddContent(42, tableData.Sum(x => x.StockValue).ToString("N2"));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
        }

        /// <summary>
        /// Each AddColumn call gets its own region sequence, from 0 to 8. The columns therefore
        /// keep stable identities even though AddColumn reuses the same inner sequence numbers.
        /// </summary>
        private void RenderColumns(RenderTreeBuilder builder, WorstSellingItem context)
        {
            // This column binds GoodCode only to satisfy the typed column API. Its template
            // ignores the field and prints a running row number instead.
            AddColumn<string>(builder, 0, "序号", 60, BootstrapBlazor.Components.Alignment.Center,
                context.GoodCode, value => context.GoodCode = value, () => context.GoodCode,
                item => content =>
                {
                    content.OpenElement(0, "span");
                    content.AddAttribute(1, "class", "ana-num text-slate-500");
                    // Converts the page-local index into an overall position. For example, with
                    // PageIndex 3, PageSize 20 and the fifth row on the page (index 4), it shows 4
                    // + 1 + 2 × 20 = 45.
                    content.AddContent(2, tableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize);
                    content.CloseElement();
                });

            // Columns without a template fall back to the table's default display of the bound
            // field.
            AddColumn<string>(builder, 1, "商品编码", 100, null,
                context.GoodCode, value => context.GoodCode = value, () => context.GoodCode);

            AddColumn<string>(builder, 2, "商品名称", 220, null,
                context.GoodName, value => context.GoodName = value, () => context.GoodName,
                item => content =>
                {
                    content.OpenElement(0, "span");
                    content.AddAttribute(1, "class", "ana-good-name");
                    content.AddContent(2, item.Row.GoodName);
                    content.CloseElement();
                });

            AddColumn<string>(builder, 3, "规格", 140, null,
                context.PackageSpec, value => context.PackageSpec = value, () => context.PackageSpec);

            AddColumn<string>(builder, 4, "生产厂家", 220, null,
                context.Factory, value => context.Factory = value, () => context.Factory);

            AddColumn<decimal>(builder, 5, "当前库存", 120, BootstrapBlazor.Components.Alignment.Right,
                context.StockQuantity, value => context.StockQuantity = value, () => context.StockQuantity,
                item => content =>
                {
                    content.OpenElement(0, "span");
                    content.AddAttribute(1, "class", "ana-num text-orange-600 font-semibold");
                    // Quantities and prices use the N2 format, so they show two decimals with
                    // group separators in the current culture.
                    content.AddContent(2, item.Row.StockQuantity.ToString("N2"));
                    content.CloseElement();
                    content.OpenElement(3, "span");
                    content.AddAttribute(4, "class", "text-slate-400 ml-1");
                    content.AddAttribute(5, "style", "font-size:11px;");
                    content.AddContent(6, item.Row.GoodsUnit);
                    content.CloseElement();
                });

            AddColumn<decimal>(builder, 6, "最近进价", 110, BootstrapBlazor.Components.Alignment.Right,
                context.LastBuyinPrice, value => context.LastBuyinPrice = value, () => context.LastBuyinPrice,
                item => content =>
                {
                    content.OpenElement(0, "span");
                    content.AddAttribute(1, "class", "ana-money");
                    content.AddContent(2, item.Row.LastBuyinPrice.ToString("N2"));
                    content.CloseElement();
                });

            AddColumn<decimal>(builder, 7, "零售价", 110, BootstrapBlazor.Components.Alignment.Right,
                context.SalePrice, value => context.SalePrice = value, () => context.SalePrice,
                item => content =>
                {
                    content.OpenElement(0, "span");
                    content.AddAttribute(1, "class", "ana-money");
                    content.AddContent(2, item.Row.SalePrice.ToString("N2"));
                    content.CloseElement();
                });

            // StockValue comes from the query as it stands, and the footer total sums this same
            // property.
            AddColumn<decimal>(builder, 8, "库存占用资金", 140, BootstrapBlazor.Components.Alignment.Right,
                context.StockValue, value => context.StockValue = value, () => context.StockValue,
                item => content =>
                {
                    content.OpenElement(0, "span");
                    content.AddAttribute(1, "class", "ana-money-strong");
                    content.AddMarkupContent(2, "¥");
                    content.AddContent(3, item.Row.StockValue.ToString("N2"));
                    content.CloseElement();
                });
        }

        /// <summary>
        /// Generic helper that builds one TableColumn. TType must match the property type so that
        /// Field, FieldChanged and FieldExpression agree, which is why the calls pass string or
        /// decimal explicitly.
        /// </summary>
        private void AddColumn<TType>(RenderTreeBuilder builder, int sequence, string text, int width,
            BootstrapBlazor.Components.Alignment? align, TType field, Action<TType> fieldChanged,
            Expression<Func<TType>> fieldExpression,
            RenderFragment<BootstrapBlazor.Components.TableColumnContext<WorstSellingItem, TType>>? template = null)
        {
            // OpenRegion starts a new sequence scope, so the fixed numbers 0 to 7 used inside
            // cannot clash between columns.
            builder.OpenRegion(sequence);
            builder.OpenComponent<BootstrapBlazor.Components.TableColumn<WorstSellingItem, TType>>(0);
            builder.AddAttribute(1, "Text", text);
            builder.AddAttribute(2, "Width", (int?)width);
            // Align and Template are written only when supplied. Otherwise the column keeps the
            // table's default alignment and cell rendering.
            if (align.HasValue)
                builder.AddAttribute(3, "Align", align.Value);
            builder.AddAttribute(4, "Field", field);
            builder.AddAttribute(5, "FieldChanged", EventCallback.Factory.Create<TType>(this, fieldChanged));
            builder.AddAttribute(6, "FieldExpression", fieldExpression);
            if (template != null)
                builder.AddAttribute(7, "Template", template);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// The pager writes PageIndex and PageSize back into vPagerInfo through the two Changed
        /// callbacks. OnPageChanged reloads the list with whatever those fields then hold.
        /// </summary>
        private void RenderPagination(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ListPagePagination>(0);
            // TotalCount is cast to int for the pager component.
            builder.AddAttribute(1, "Total", (int)vPagerInfo.TotalCount);
            builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
            builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
            builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, value => { vPagerInfo.PageIndex = value; }));
            builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
            builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, value => { vPagerInfo.PageSize = value; }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The first render shows an empty table. Rows arrive once this initial load completes.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await BindingDataSource();
        }

        private async Task BindingDataSource()
        {
            // Set before the first await, so the loading overlay can appear while the query runs.
            loading = true;
            try
            {
                // The DAL call is synchronous, so it runs on a pool thread to avoid blocking the
                // circuit. It captures the current keyword, days and pager values at the moment it
                // starts.
                var vResult = await Task.Run(() =>
                {
                    var (totalCount, list) = AnalysisDal.GetWorstSellingList(vKeyword, vDays, vPagerInfo.PageIndex, vPagerInfo.PageSize);
                    return (totalCount, list);
                });

                // The DAL result is serialized to JSON and read back as the page's private
                // WorstSellingItem type, with property names matched ignoring case. A null result
                // becomes an empty list.
                var opts = new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                tableData = System.Text.Json.JsonSerializer.Deserialize<List<WorstSellingItem>>(
                    System.Text.Json.JsonSerializer.Serialize(vResult.list), opts) ?? [];
                vPagerInfo.TotalCount = vResult.totalCount;
            }
            catch (Exception e)
            {
                // On failure the error is shown as a message, and tableData and TotalCount keep
                // their previous values.
                await Message.Error("加载滞销商品失败: " + e.Message);
            }
            finally
            {
                // Runs on both success and failure, so the overlay never stays stuck on.
                loading = false;
            }
        }

        private async Task OnSearchClick()
        {
            // Returns to the first page before querying, because a narrower filter may have fewer
            // pages than the current index.
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        private async Task OnResetClick()
        {
            // Restores the same defaults the fields start with, then reloads from page 1.
            vKeyword = "";
            vDays = 30;
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        /// <summary>
        /// Exports all matching rows to a spreadsheet in the temp folder and sends it to the browser. The export
        /// uses the current keyword and days but ignores paging and row selection.
        /// </summary>
        private async Task OnExportClick()
        {
            try
            {
                var vResult = await Task.Run(() =>
                {
                    // Page 1 with a page size of 999,999 fetches every match in a single call, so
                    // rows beyond that count would not be exported.
                    var (_, list) = AnalysisDal.GetWorstSellingList(vKeyword, vDays, 1, 999_999);
                    return list;
                });

                // Uses the same JSON round-trip as BindingDataSource to map the DAL rows onto
                // WorstSellingItem.
                var opts = new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                var exportItems = System.Text.Json.JsonSerializer.Deserialize<List<WorstSellingItem>>(
                    System.Text.Json.JsonSerializer.Serialize(vResult), opts) ?? [];

                var exportPath = await Task.Run(() =>
                {
                    // The anonymous type's property names become the column headers, because
                    // ExportToExcel writes property names as row 1. Renaming a property here
                    // renames the header, and this projection adds the unit column that the table
                    // shows beside the stock.
                    var exportData = exportItems.Select(x => new
                    {
                        商品编码 = x.GoodCode,
                        商品名称 = x.GoodName,
                        规格 = x.PackageSpec,
                        生产厂家 = x.Factory,
                        单位 = x.GoodsUnit,
                        当前库存 = x.StockQuantity,
                        最近进价 = x.LastBuyinPrice,
                        零售价 = x.SalePrice,
                        库存占用资金 = x.StockValue
                    }).ToList();

                    // The name carries the day count and a timestamp down to the second, so
                    // repeated exports to the temp folder get distinct names unless two happen in
                    // the same second.
                    var fileName = $"滞销排行_{vDays}天_{DateTime.Now:yyyyMMddHHmmss}.xlsx";
                    var filePath = Path.Combine(Path.GetTempPath(), fileName);
                    ExportToExcel(exportData, filePath);
                    return filePath;
                });

                // The file is opened only after it has been fully saved, and the stream is
                // disposed once the download call returns.
                await using (var stream = File.OpenRead(exportPath))
                    await Download.DownloadFromStreamAsync(Path.GetFileName(exportPath), stream);

                await Message.Success("导出成功");
            }
            catch (Exception e)
            {
                await Message.Error("导出失败: " + e.Message);
            }
        }

        /// <summary>
        /// Writes a header row of the public property names of T, then one row per item starting at
        /// row 2. For example, data[0] fills row 2 and the third property fills column 3.
        /// </summary>
        private void ExportToExcel<T>(List<T> data, string filePath)
        {
            using var workbook = new XLWorkbook();
            var worksheet = workbook.Worksheets.Add("Sheet1");

            var properties = typeof(T).GetProperties();
            for (int i = 0; i < properties.Length; i++)
                worksheet.Cell(1, i + 1).Value = properties[i].Name;

            for (int row = 0; row < data.Count; row++)
                for (int col = 0; col < properties.Length; col++)
                    worksheet.Cell(row + 2, col + 1).Value = properties[col].GetValue(data[row])?.ToString();

            workbook.SaveAs(filePath);
        }

        private Task OnPrint()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Private row type used for both the table and the export. String properties default to
        /// empty so the table and templates start with text rather than null.
        /// </summary>
        private class WorstSellingItem
        {
            public string GoodCode { get; set; } = "";
            public string GoodName { get; set; } = "";
            public string PackageSpec { get; set; } = "";
            public string Factory { get; set; } = "";
            public string GoodsUnit { get; set; } = "";
            public decimal StockQuantity { get; set; }
            public decimal LastBuyinPrice { get; set; }
            public decimal SalePrice { get; set; }
            public decimal StockValue { get; set; }
        }
    }
}
