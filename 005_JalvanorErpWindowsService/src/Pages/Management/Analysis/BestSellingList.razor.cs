/*
 * Shows a ranked, paged list of best-selling goods for a date range, with page totals and an Excel
 * export. Default start and end dates come from DateInit before the first load. BindingDataSource
 * sends the top-N value, dates and pager state in vPagerInfo to AnalysisDal, then rebuilds
 * TableData and the total count that the table, footer and pagination read. Search and reset set
 * the page back to 1 before reloading, while the pager reloads at the page it has just set. The UI
 * is built by hand in BuildRenderTree as a FrameContainer wrapping a ListPageLayout with search,
 * button, table and pagination fragments.
 */
using BootstrapBlazor.Components;
using ClosedXML.Excel;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq.Expressions;
using System.Text.Json;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Analysis;

[Route("/management/analysis/best-selling")]
public class BestSellingList : ComponentBase
{
    [Inject] private DateInitService DateInit { get; set; } = null!;
    [Inject] private AnalysisDal AnalysisDal { get; set; } = null!;
    [Inject] private AppMessageService Message { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private DownloadService Download { get; set; } = null!;

    /// <summary>
    /// Choices offered in the "top N" dropdown. The initial vTopN of 20 and the value OnResetClick
    /// restores are both in this list.
    /// </summary>
    private static readonly int[] TopNOptions = { 10, 20, 50, 100 };

    /// <summary>
    /// Set by ListPageLayout's selection-mode callback and passed to the table as IsMultipleSelect,
    /// so the table switches between single and multiple row selection.
    /// </summary>
    private bool vMultiSelect;
    /// <summary>
    /// Bound two-way to the table's SelectedRows; the table replaces this list through
    /// SelectedRowsChanged.
    /// </summary>
    private List<BestSellingItem> SelectedRows = new();

    private int vTopN = 20;

    private List<BestSellingItem> TableData = new();
    /// <summary>
    /// Filled by the component reference capture in BuildTableContent after the table renders, so
    /// it is null before the first render.
    /// </summary>
    private Table<BestSellingItem> dgvList;
    /// <summary>
    /// True while BindingDataSource runs; shows the loading overlay and keeps the empty overlay
    /// hidden during a load.
    /// </summary>
    private bool Loading;
    private DateTime? vStartTime;
    private DateTime? vEndTime;
    /// <summary>
    /// Pager state shared by the query, the rank column's offset and the pagination component.
    /// PageIndex is 1-based, and TotalCount holds the count from the last successful load.
    /// </summary>
    private PagerInfo vPagerInfo = new() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };

    protected override async Task OnInitializedAsync()
    {
        // The dates must be set before the first load because the query reads vStartTime and
        // vEndTime.
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        await BindingDataSource();
    }

    private async Task BindingDataSource()
    {
        Loading = true;
        try
        {
            // The DAL call runs on the thread pool and returns the total row count plus the rows
            // for the requested page.
            var (totalCount, itemsObj) = await Task.Run(() =>
                AnalysisDal.GetBestSellingList(vTopN, vStartTime, vEndTime, vPagerInfo.PageIndex, vPagerInfo.PageSize));

            // Serializing and deserializing again maps whatever object the DAL returned onto
            // BestSellingItem by property name, ignoring case. A null result becomes an empty list
            // so the rendering code can rely on TableData never being null.
            var json = JsonSerializer.Serialize(itemsObj);
            TableData = JsonSerializer.Deserialize<List<BestSellingItem>>(json,
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? new List<BestSellingItem>();
            // Only reached on success. If the query throws, TableData and TotalCount keep the
            // values from the previous load.
            vPagerInfo.TotalCount = totalCount;
        }
        catch (Exception ex)
        {
            // The error is shown as a message and not rethrown, so a failed load leaves the page
            // usable.
            await Message.Error("加载畅销商品失败: " + ex.Message);
        }
        finally
        {
            // Runs on success and failure alike, so the loading overlay never stays up after an
            // exception.
            Loading = false;
        }
    }

    private async Task OnSearchClick()
    {
        // A new filter changes the whole ranking, so paging restarts at 1 and the rank numbers
        // start again at 1.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task OnResetClick()
    {
        // Restores the same defaults as OnInitializedAsync and then reloads from page 1.
        vTopN = 20;
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task OnExportClick()
    {
        try
        {
            // Export ignores the current page. It asks for page 1 with a page size of 999999, so
            // every ranked row up to that count arrives in one call.
            var (totalCount, itemsObj) = await Task.Run(() =>
                AnalysisDal.GetBestSellingList(vTopN, vStartTime, vEndTime, 1, 999999));

            var json = JsonSerializer.Serialize(itemsObj);
            var exportItems = JsonSerializer.Deserialize<List<BestSellingItem>>(json,
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? new List<BestSellingItem>();

            var exportPath = await Task.Run(() =>
            {
                // Id is the 1-based position in the exported list, which matches the rank. Rate is
                // the margin as text: gross profit 25 on sales 200 gives 25/200*100 = 12.5,
                // written "12.50%". A zero SaleAmt gives "0.00%" instead of dividing a decimal by
                // zero, which would throw.
                var data = exportItems.Select((x, i) => new
                {
                    Id = i + 1,
                    x.GoodCode,
                    x.GoodName,
                    x.PackageSpec,
                    x.Factory,
                    x.GoodsUnit,
                    x.SaleQty,
                    x.SaleAmt,
                    x.GrossProfit,
                    Rate = x.SaleAmt == 0 ? "0.00%" : (Math.Round(x.GrossProfit / x.SaleAmt * 100, 2)).ToString("0.00") + "%",
                }).ToList();
                // The timestamp runs to the second, so exports made in different seconds get
                // different file names in the temp folder.
                var fileName = $"畅销排行_{DateTime.Now:yyyyMMddHHmmss}.xlsx";
                var filePath = Path.Combine(Path.GetTempPath(), fileName);
                ExportToExcel(data, filePath);
                return filePath;
            });
            // The file is opened only after the background task has finished writing it. The
            // stream is disposed once DownloadService has sent it.
            await using (var stream = File.OpenRead(exportPath))
            {
                await Download.DownloadFromStreamAsync(Path.GetFileName(exportPath), stream);
            }

            await Message.Success("导出成功");
        }
        catch (Exception ex)
        {
            // Any failure in the query, file writing or download ends up here and is shown as a
            // message.
            await Message.Error("导出失败: " + ex.Message);
        }
    }

    /// <summary>
    /// Writes one sheet. Row 1 holds the property names of T as headers, and each item fills the
    /// row below it, so item i goes to row i+2 and property j to column j+1. Every value is stored
    /// as its ToString text, and a null value is stored as null.
    /// </summary>
    private void ExportToExcel<T>(List<T> data, string filePath)
    {
        using var workbook = new XLWorkbook();
        var worksheet = workbook.Worksheets.Add("Sheet1");

        var properties = typeof(T).GetProperties();
        for (var i = 0; i < properties.Length; i++)
        {
            worksheet.Cell(1, i + 1).Value = properties[i].Name;
        }

        for (var i = 0; i < data.Count; i++)
        {
            for (var j = 0; j < properties.Length; j++)
            {
                var value = properties[j].GetValue(data[i]);
                worksheet.Cell(i + 2, j + 1).Value = value?.ToString();
            }
        }

        workbook.SaveAs(filePath);
    }

    private Task OnPrint() => Task.CompletedTask;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        // Sequence numbers in this builder and in each fragment are fixed constants, which lets
        // Blazor diff renders by position.
        builder.AddAttribute(1, "Title", "畅销排行");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(layout =>
        {
            layout.OpenComponent<ListPageLayout>(0);
            // Receives the layout's selection-mode toggle. The new value reaches the table on the
            // next render through IsMultipleSelect.
            layout.AddAttribute(1, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
            layout.AddAttribute(2, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
            layout.AddAttribute(3, "SearchContent", (RenderFragment)BuildSearchContent);
            layout.AddAttribute(4, "ButtonContent", (RenderFragment)BuildButtonContent);
            layout.AddAttribute(5, "TableContent", (RenderFragment)BuildTableContent);
            layout.AddAttribute(6, "PaginationContent", (RenderFragment)BuildPaginationContent);
            layout.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildSearchContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ana-search-bar");

        builder.OpenComponent<DateRangePicker>(2);
        // Picking a range runs a search straight away, resetting to page 1, while the
        // Value/Changed pairs keep both dates in the fields.
        builder.AddAttribute(3, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
        builder.AddAttribute(4, "StartValue", vStartTime);
        builder.AddAttribute(5, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vStartTime = v));
        builder.AddAttribute(6, "EndValue", vEndTime);
        builder.AddAttribute(7, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vEndTime = v));
        builder.CloseComponent();

        builder.AddMarkupContent(8, "<span class=\"ana-search-label\">显示前</span>");

        builder.OpenComponent<AntDesign.Select<int, string>>(9);
        builder.AddAttribute(10, "Style", "width:80px;");
        builder.AddAttribute(11, "Value", vTopN);
        // Changing the top-N value only updates vTopN. The list reloads when Search is clicked or
        // the date range changes.
        builder.AddAttribute(12, "ValueChanged", EventCallback.Factory.Create<int>(this, v => vTopN = v));
        builder.AddAttribute(13, "ValueExpression", (Expression<Func<int>>)(() => vTopN));
        builder.AddAttribute(14, "SelectOptions", (RenderFragment)(options =>
        {
            // Each option reuses sequences 0 to 2 inside the loop. That works because they belong
            // to the SelectOptions fragment's own builder.
            foreach (var topN in TopNOptions)
            {
                options.OpenComponent<AntDesign.SelectOption<int, string>>(0);
                options.AddAttribute(1, "Value", topN);
                options.AddAttribute(2, "Label", topN.ToString());
                options.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.AddMarkupContent(15, "<span class=\"ana-search-label\">名</span>");

        builder.OpenComponent<AntDesign.Button>(16);
        builder.AddAttribute(17, "Type", "primary");
        builder.AddAttribute(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(content => content.AddContent(0, "查询")));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(20);
        builder.AddAttribute(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
        builder.AddAttribute(22, "ChildContent", (RenderFragment)(content => content.AddContent(0, "重置")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildButtonContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex justify-end");
        builder.OpenComponent<AntDesign.Button>(2);
        builder.AddAttribute(3, "Type", "primary");
        // The export button always requests the full ranking, whatever page is shown.
        builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnExportClick));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<AntDesign.Icon>(0);
            content.AddAttribute(1, "Type", "download");
            content.CloseComponent();
            content.AddContent(2, " 导出");
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void BuildTableContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ana-table");
        builder.AddAttribute(2, "style", "position:relative;");

        // Built-in paging, toolbar and search are turned off because paging is done by the query
        // and ListPagePagination. The table only shows the current page with virtual scrolling at
        // a fixed 42-pixel row height.
        builder.OpenComponent<Table<BestSellingItem>>(3);
        builder.AddAttribute(4, "Items", (IEnumerable<BestSellingItem>)TableData);
        builder.AddAttribute(5, "IsStriped", true);
        builder.AddAttribute(6, "IsBordered", true);
        builder.AddAttribute(7, "ShowEmpty", true);
        builder.AddAttribute(8, "EmptyText", "未查询到相关数据");
        builder.AddAttribute(9, "IsMultipleSelect", vMultiSelect);
        builder.AddAttribute(10, "ShowToolbar", false);
        builder.AddAttribute(11, "ShowSearch", false);
        builder.AddAttribute(12, "ShowExtendButtons", false);
        builder.AddAttribute(13, "ShowDefaultButtons", false);
        builder.AddAttribute(14, "IsPagination", false);
        builder.AddAttribute(15, "ClickToSelect", true);
        builder.AddAttribute(16, "ScrollMode", ScrollMode.Virtual);
        builder.AddAttribute(17, "RowHeight", 42f);
        builder.AddAttribute(18, "SelectedRows", SelectedRows);
        builder.AddAttribute(19, "SelectedRowsChanged", EventCallback.Factory.Create<List<BestSellingItem>>(this, v => SelectedRows = v));
        builder.AddAttribute(20, "TableColumns", (RenderFragment<BestSellingItem>)BuildTableColumns);
        builder.AddComponentReferenceCapture(21, table => dgvList = (Table<BestSellingItem>)table);
        builder.CloseComponent();

        builder.OpenComponent<AnaLoadingOverlay>(22);
        builder.AddAttribute(23, "Loading", Loading);
        builder.CloseComponent();

        builder.OpenComponent<AnaEmptyOverlay>(24);
        // The empty overlay appears only after a load has finished with no rows, never together
        // with the loading overlay.
        builder.AddAttribute(25, "Show", !Loading && TableData.Count == 0);
        builder.AddAttribute(26, "Text", "暂无畅销商品数据");
        builder.AddAttribute(27, "Hint", "所选时间范围内尚无销售明细");
        builder.CloseComponent();

        builder.CloseElement();

        // The footer appears only when there are rows, and its sums cover the current page only,
        // not the whole ranking.
        if (TableData.Any())
        {
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "ana-footer-row");
            builder.AddMarkupContent(30, "<span class=\"ana-footer-label\">本页合计</span>");
            AddFooterItem(builder, 31, "销量", "ana-footer-item-value", TableData.Sum(x => x.SaleQty));
            AddFooterItem(builder, 32, "销售金额", "ana-footer-item-value ana-footer-item-money", TableData.Sum(x => x.SaleAmt));
            AddFooterItem(builder, 33, "毛利", "ana-footer-item-value ana-footer-item-money", TableData.Sum(x => x.GrossProfit));
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Called by the table per row context. Each column goes through AddColumn, which wraps it in a
    /// region keyed by the sequence given here.
    /// </summary>
    private RenderFragment BuildTableColumns(BestSellingItem context) => builder =>
    {
        AddColumn(builder, 0, "排名", 70, Alignment.Center, context.GoodCode, v => context.GoodCode = v, () => context.GoodCode,
            item => cell =>
            {
                // The rank adds the page offset to the row's position. For example, PageIndex 3,
                // PageSize 20 and the third row (index 2) give 2+1+40 = 43. IndexOf matches by
                // reference, because BestSellingItem does not override Equals.
                var rank = TableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize;
                cell.OpenElement(0, "span");
                // Ranks 1 to 3 get their own class, ana-rank-1 to ana-rank-3; all other ranks
                // share the plain ana-rank class.
                cell.AddAttribute(1, "class", rank <= 3 ? $"ana-rank ana-rank-{rank}" : "ana-rank");
                cell.AddContent(2, rank);
                cell.CloseElement();
            });

        AddColumn(builder, 1, "商品编码", 100, null, context.GoodCode, v => context.GoodCode = v, () => context.GoodCode);

        AddColumn(builder, 2, "商品名称", 220, null, context.GoodName, v => context.GoodName = v, () => context.GoodName,
            item => cell =>
            {
                cell.OpenElement(0, "span");
                cell.AddAttribute(1, "class", "ana-good-name");
                cell.AddContent(2, item.Row.GoodName);
                cell.CloseElement();
            });

        AddColumn(builder, 3, "规格", 140, null, context.PackageSpec, v => context.PackageSpec = v, () => context.PackageSpec);

        AddColumn(builder, 4, "生产厂家", 220, null, context.Factory, v => context.Factory = v, () => context.Factory);

        AddColumn(builder, 5, "销量", 120, Alignment.Right, context.SaleQty, v => context.SaleQty = v, () => context.SaleQty,
            item => cell =>
            {
                cell.OpenElement(0, "span");
                cell.AddAttribute(1, "class", "ana-num");
                // N2 shows two decimals with group separators. The unit follows in a smaller,
                // muted span.
                cell.AddContent(2, item.Row.SaleQty.ToString("N2"));
                cell.CloseElement();
                cell.OpenElement(3, "span");
                cell.AddAttribute(4, "class", "text-slate-400 ml-1");
                cell.AddAttribute(5, "style", "font-size:11px;");
                cell.AddContent(6, item.Row.GoodsUnit);
                cell.CloseElement();
            });

        AddColumn(builder, 6, "销售金额", 140, Alignment.Right, context.SaleAmt, v => context.SaleAmt = v, () => context.SaleAmt,
            item => cell =>
            {
                cell.OpenElement(0, "span");
                cell.AddAttribute(1, "class", "ana-money-strong");
                cell.AddContent(2, "¥");
                cell.AddContent(3, item.Row.SaleAmt.ToString("N2"));
                cell.CloseElement();
            });

        AddColumn(builder, 7, "毛利", 120, Alignment.Right, context.GrossProfit, v => context.GrossProfit = v, () => context.GrossProfit,
            item => cell =>
            {
                cell.OpenElement(0, "span");
                // A zero gross profit counts as positive for styling.
                cell.AddAttribute(1, "class", item.Row.GrossProfit >= 0 ? "ana-money-positive" : "ana-money-negative");
                cell.AddContent(2, "¥");
                cell.AddContent(3, item.Row.GrossProfit.ToString("N2"));
                cell.CloseElement();
            });

        AddColumn(builder, 8, "毛利率", 100, Alignment.Right, context.GrossProfit, v => context.GrossProfit = v, () => context.GrossProfit,
            item => cell =>
            {
                // A row with zero sales shows 0.00 instead of dividing by zero. For example,
                // profit 45 on sales 150 gives 30.00, which is at least 30 and so gets
                // ana-rate-high; anything under 10 gets ana-rate-low, and the rest get
                // ana-rate-mid.
                var rate = item.Row.SaleAmt == 0 ? 0 : Math.Round(item.Row.GrossProfit / item.Row.SaleAmt * 100, 2);
                cell.OpenElement(0, "span");
                cell.AddAttribute(1, "class", rate >= 30 ? "ana-rate-high" : rate < 10 ? "ana-rate-low" : "ana-rate-mid");
                cell.AddContent(2, rate.ToString("0.00"));
                cell.AddContent(3, "%");
                cell.CloseElement();
            });
    };

    /// <summary>
    /// Adds one TableColumn whose value type comes from the bound field. The region keeps the inner
    /// sequences 0 to 7 separate for each call, so every column can reuse them.
    /// </summary>
    private void AddColumn<TValue>(RenderTreeBuilder builder, int sequence, string text, int width, Alignment? align,
        TValue value, Action<TValue> setter, Expression<Func<TValue>> expression,
        RenderFragment<TableColumnContext<BestSellingItem, TValue>>? template = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<TableColumn<BestSellingItem, TValue>>(0);
        builder.AddAttribute(1, "Text", text);
        builder.AddAttribute(2, "Width", (int?)width);
        // Align and Template are added only when given, so columns without them keep the
        // TableColumn defaults.
        if (align.HasValue)
        {
            builder.AddAttribute(3, "Align", align);
        }
        builder.AddAttribute(4, "Field", value);
        builder.AddAttribute(5, "FieldChanged", EventCallback.Factory.Create(this, setter));
        builder.AddAttribute(6, "FieldExpression", expression);
        if (template != null)
        {
            builder.AddAttribute(7, "Template", template);
        }
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Adds one label and value pair to the footer, with the value formatted N2. The region lets
    /// each call reuse the same inner sequences.
    /// </summary>
    private static void AddFooterItem(RenderTreeBuilder builder, int sequence, string label, string valueClass, decimal value)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "ana-footer-item");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "ana-footer-item-label");
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", valueClass);
        builder.AddContent(7, value.ToString("N2"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void BuildPaginationContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ListPagePagination>(0);
        // TotalCount is cast to int for the pagination component.
        builder.AddAttribute(1, "Total", (int)vPagerInfo.TotalCount);
        // Page changes reload the data, while the Changed callbacks below write the new page index
        // and size into vPagerInfo, which BindingDataSource reads.
        builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
        builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
        builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageIndex = v));
        builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
        builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageSize = v));
        builder.CloseComponent();
    }

    // ========= 数据模型 =========
    private class BestSellingItem
    {
        /// <summary>
        /// The string properties default to empty, so JSON rows that lack these fields still render
        /// and export without null text.
        /// </summary>
        public string GoodCode { get; set; } = "";
        public string GoodName { get; set; } = "";
        public string PackageSpec { get; set; } = "";
        public string Factory { get; set; } = "";
        public string GoodsUnit { get; set; } = "";
        public decimal SaleQty { get; set; }
        public decimal SaleAmt { get; set; }
        public decimal GrossProfit { get; set; }
    }
}
