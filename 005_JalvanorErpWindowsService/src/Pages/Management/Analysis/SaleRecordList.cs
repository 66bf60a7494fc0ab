/*
 * A Blazor page that lists sale records with search filters, server-side paging, KPI cards and an
 * Excel export, and builds its markup by hand with RenderTreeBuilder instead of a Razor template.
 * Both the first load and every search, reset or page change run through BindingDataSource. It
 * fetches one page of rows and the KPI figures from AnalysisDal, stores them in TableData,
 * vPagerInfo.TotalCount and Kpi, and the Build* fragments read those fields on the next render.
 * The filter fields (vKeyword, vChailingStatus, vStartTime, vEndTime) are shared by the list query
 * and the export. The KPI query receives only the two dates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Ant = AntDesign;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Analysis
{
    /// <summary>
    /// Both routes render this same page, so the bare analysis URL opens the sale record list.
    /// </summary>
    [Route("/management/analysis")]
    [Route("/management/analysis/sale-record")]
    public class SaleRecordList : ComponentBase
    {
        [Inject] private DateInitService DateInit { get; set; }
        [Inject] private AnalysisDal AnalysisDal { get; set; }
        [Inject] private AppMessageService Message { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private DownloadService Download { get; set; }

        /// <summary>
        /// Bound two-way to the table's SelectedRows; the code here only stores whatever the table
        /// reports back.
        /// </summary>
        private List<SaleRecordItem> SelectedRows = new();
        /// <summary>
        /// Local row shape for the grid and the export. BindingDataSource and OnExportClick fill it
        /// by JSON round-trip from the DAL result, so a property keeps its default ("" or 0) when
        /// the DAL object has no member of the same name, matched case-insensitively.
        /// </summary>
        private class SaleRecordItem
        {
            public string OrderNo { get; set; } = "";
            public DateTime OrderTime { get; set; }
            public int OrderType { get; set; }
            public string GoodCode { get; set; } = "";
            public string GoodName { get; set; } = "";
            public int GoodType { get; set; }
            public string Factory { get; set; } = "";
            public string PackageSpec { get; set; } = "";
            public string Aprvno { get; set; } = "";
            public bool IsChaiLing { get; set; }
            public string GoodsUnit { get; set; } = "";
            public string BatchNo { get; set; } = "";
            public decimal Quantity { get; set; }
            public decimal Price { get; set; }
            public decimal TotalAmt { get; set; }
            public string SupplierName { get; set; } = "";
        }

        private bool vMultiSelect = false;
        private string vKeyword = "";
        /// <summary>
        /// Chosen in the select as 0, 1 or 2, and passed unchanged to GetSaleRecordList; 0 is the
        /// first option and the reset value.
        /// </summary>
        private int vChailingStatus = 0;
        /// <summary>
        /// Null means no bound on that side. OnInitializedAsync and OnResetClick fill both from
        /// DateInitService; GetRangeLabel shows nothing while either is null.
        /// </summary>
        private DateTime? vStartTime;
        private DateTime? vEndTime;
        private List<SaleRecordItem> TableData = new();
        /// <summary>
        /// PageIndex is 1-based: OnSearchClick and OnResetClick set it back to 1, and the
        /// row-number column subtracts 1 before multiplying by PageSize. TotalCount is the DAL's
        /// full match count, not the length of TableData.
        /// </summary>
        private PagerInfo vPagerInfo = new()
            { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };
        /// <summary>
        /// Assigned by the component reference capture each time the table renders.
        /// </summary>
        private Table<SaleRecordItem> dgvList;
        private AnalysisDal.SaleKpiResult Kpi = new();
        /// <summary>
        /// True while BindingDataSource is awaiting the DAL. It drives the loading overlay and
        /// keeps the empty overlay hidden during a load.
        /// </summary>
        private bool Loading = false;

        /// <summary>
        /// Wraps the whole page in FrameContainer and hands each region of ListPageLayout to its
        /// own Build* method as a RenderFragment, so each region is rebuilt from the current field
        /// values on every render.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FrameContainer>(0);
            builder.AddAttribute(1, "Title", "销售记录");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(frame =>
            {
                frame.OpenComponent<ListPageLayout>(0);
                // The layout's selection-mode switch only flips vMultiSelect, which
                // BuildTableContent passes to the table as IsMultipleSelect on the next render.
                frame.AddAttribute(1, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
                frame.AddAttribute(2, "OnPrint", EventCallback.Factory.Create(this, new Func<Task>(OnPrint)));
                frame.AddAttribute(3, "SearchContent", (RenderFragment)BuildSearchContent);
                frame.AddAttribute(4, "ExtraContent", (RenderFragment)BuildKpiContent);
                frame.AddAttribute(5, "ButtonContent", (RenderFragment)BuildButtonContent);
                frame.AddAttribute(6, "TableContent", (RenderFragment)BuildTableContent);
                frame.AddAttribute(7, "PaginationContent", (RenderFragment)BuildPaginationContent);
                frame.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Date range, keyword box, status select and the search and reset buttons. A change in the
        /// date picker searches at once through OnSearchClick; keyword and status changes are only
        /// stored until the search button is pressed.
        /// </summary>
        private void BuildSearchContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ana-search-bar");

            builder.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.Components.DateRangePicker>(2);
            builder.AddAttribute(3, "OnChanged", EventCallback.Factory.Create(this, new Func<Task>(OnSearchClick)));
            builder.AddAttribute(4, "StartValue", vStartTime);
            builder.AddAttribute(5, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vStartTime = v));
            builder.AddAttribute(6, "EndValue", vEndTime);
            builder.AddAttribute(7, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vEndTime = v));
            builder.CloseComponent();

            builder.OpenComponent<Ant.Input<string>>(8);
            builder.AddAttribute(9, "Placeholder", "商品编码 / 名称 / 助记码 / 条码");
            builder.AddAttribute(10, "Style", "width: 220px;");
            builder.AddAttribute(11, "Value", vKeyword);
            builder.AddAttribute(12, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vKeyword = v));
            // The Ant input needs a ValueExpression next to Value and ValueChanged for two-way
            // binding to work outside Razor's @bind syntax.
            builder.AddAttribute(13, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
            builder.CloseComponent();

            // The option values 0, 1 and 2 are the only values vChailingStatus can get from this
            // control.
            builder.OpenComponent<Ant.Select<int, string>>(14);
            builder.AddAttribute(15, "Style", "width: 110px;");
            builder.AddAttribute(16, "Value", vChailingStatus);
            builder.AddAttribute(17, "ValueChanged", EventCallback.Factory.Create<int>(this, v => vChailingStatus = v));
            builder.AddAttribute(18, "ValueExpression", (Expression<Func<int>>)(() => vChailingStatus));
            builder.AddAttribute(19, "SelectOptions", (RenderFragment)(options =>
            {
                options.OpenComponent<Ant.SelectOption<int, string>>(0);
                options.AddAttribute(1, "Value", 0);
                options.AddAttribute(2, "Label", "全部");
                options.CloseComponent();
                options.OpenComponent<Ant.SelectOption<int, string>>(3);
                options.AddAttribute(4, "Value", 1);
                options.AddAttribute(5, "Label", "未拆零");
                options.CloseComponent();
                options.OpenComponent<Ant.SelectOption<int, string>>(6);
                options.AddAttribute(7, "Value", 2);
                options.AddAttribute(8, "Label", "仅拆零");
                options.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<Ant.Button>(20);
            builder.AddAttribute(21, "Type", "primary");
            // Routed through OnSearchClick rather than BindingDataSource, so a new search always
            // starts on page 1.
            builder.AddAttribute(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(OnSearchClick)));
            builder.AddAttribute(23, "ChildContent", (RenderFragment)(b => b.AddContent(0, "查询")));
            builder.CloseComponent();

            builder.OpenComponent<Ant.Button>(24);
            builder.AddAttribute(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(OnResetClick)));
            builder.AddAttribute(26, "ChildContent", (RenderFragment)(b => b.AddContent(0, "重置")));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Four cards that show only the Kpi object from the last successful load. Formats are
        /// culture-sensitive: N0 turns 12345 into "12,345" under an en-US culture, and N2 gives two
        /// decimals with separators.
        /// </summary>
        private void BuildKpiContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ana-kpi-row");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "ana-kpi-card ana-kpi-primary");
            builder.AddMarkupContent(4, "<div class=\"ana-kpi-label\">销售单数</div>");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "ana-kpi-value");
            builder.AddContent(7, Kpi.OrderCount.ToString("N0"));
            builder.CloseElement();
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "ana-kpi-sub");
            builder.AddContent(10, GetRangeLabel());
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "ana-kpi-card ana-kpi-success");
            builder.AddMarkupContent(13, "<div class=\"ana-kpi-label\">销售净额</div>");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "ana-kpi-value ana-kpi-value-money");
            builder.AddContent(16, Kpi.NetSaleAmount.ToString("N2"));
            builder.CloseElement();
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "ana-kpi-sub");
            builder.AddContent(19, "毛销售 ¥");
            builder.AddContent(20, Kpi.SaleAmount.ToString("N2"));
            builder.AddContent(21, " · 退货 ¥");
            builder.AddContent(22, Kpi.ReturnAmount.ToString("N2"));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "ana-kpi-card ana-kpi-warning");
            builder.AddMarkupContent(25, "<div class=\"ana-kpi-label\">毛利</div>");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "ana-kpi-value ana-kpi-value-money");
            builder.AddContent(28, Kpi.GrossProfit.ToString("N2"));
            builder.CloseElement();
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "ana-kpi-sub");
            builder.AddContent(31, "毛利率 ");
            // GrossProfitRate is printed with a literal % sign after it, so it is expected as a
            // percentage already: 23.456 shows as "23.46%".
            builder.AddContent(32, Kpi.GrossProfitRate.ToString("0.00"));
            builder.AddContent(33, "%");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "ana-kpi-card ana-kpi-info");
            builder.AddMarkupContent(36, "<div class=\"ana-kpi-label\">客单价</div>");
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "ana-kpi-value ana-kpi-value-money");
            builder.AddContent(39, Kpi.AvgOrderAmt.ToString("N2"));
            builder.CloseElement();
            // The card shows Kpi.AvgOrderAmt as computed by the DAL; this page does no division
            // itself.
            builder.AddMarkupContent(40, "<div class=\"ana-kpi-sub\">按销售净额 ÷ 销售单数</div>");
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// The export button runs OnExportClick, which queries with the current filters
        /// independently of the page on screen.
        /// </summary>
        private void BuildButtonContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex justify-end");
            builder.OpenComponent<Ant.Button>(2);
            builder.AddAttribute(3, "Type", "primary");
            builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(OnExportClick)));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<Ant.Icon>(0);
                b.AddAttribute(1, "Type", "download");
                b.CloseComponent();
                b.AddContent(2, " 导出");
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// The grid sits in a relative-positioned div so the loading and empty overlays can be
        /// placed over it. The page-total row is added below only when TableData has rows.
        /// </summary>
        private void BuildTableContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ana-table");
            builder.AddAttribute(2, "style", "position:relative;");

            builder.OpenComponent<Table<SaleRecordItem>>(3);
            // TableData holds only the current page; the table's own pagination is off and paging
            // is handled by ListPagePagination.
            builder.AddAttribute(4, "Items", (IEnumerable<SaleRecordItem>)TableData);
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
            // Virtual scrolling needs a fixed row height, given here as 42 in the table's float
            // RowHeight parameter.
            builder.AddAttribute(16, "ScrollMode", ScrollMode.Virtual);
            builder.AddAttribute(17, "RowHeight", 42f);
            builder.AddAttribute(18, "SelectedRows", SelectedRows);
            builder.AddAttribute(19, "SelectedRowsChanged", EventCallback.Factory.Create<List<SaleRecordItem>>(this, v => SelectedRows = v));
            // The table calls this with a row context to get its column definitions; BuildColumns
            // binds each column's Field to that context row.
            builder.AddAttribute(20, "TableColumns", (RenderFragment<SaleRecordItem>)(context => columns => BuildColumns(columns, context)));
            builder.AddComponentReferenceCapture(21, r => dgvList = (Table<SaleRecordItem>)r);
            builder.CloseComponent();

            builder.OpenComponent<AnaLoadingOverlay>(22);
            builder.AddAttribute(23, "Loading", Loading);
            builder.CloseComponent();

            builder.OpenComponent<AnaEmptyOverlay>(24);
            // Shown only after a load has finished with no rows, so it never overlaps the loading
            // overlay.
            builder.AddAttribute(25, "Show", !Loading && TableData.Count == 0);
            builder.AddAttribute(26, "Hint", "所选时间范围内无销售记录，请调整时间或商品条件");
            builder.CloseComponent();

            builder.CloseElement();

            if (TableData.Any())
            {
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "ana-footer-row");
                builder.AddMarkupContent(29, "<span class=\"ana-footer-label\">本页合计</span>");

                builder.OpenElement(30, "span");
                builder.AddAttribute(31, "class", "ana-footer-item");
                builder.AddMarkupContent(32, "<span class=\"ana-footer-item-label\">数量</span>");
                builder.OpenElement(33, "span");
                builder.AddAttribute(34, "class", "ana-footer-item-value");
                // These sums cover the rows of the current page only, not all TotalCount matches:
                // a second page of 20 rows sums those 20 rows.
                builder.AddContent(35, TableData.Sum(x => x.Quantity).ToString("N2"));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(36, "span");
                builder.AddAttribute(37, "class", "ana-footer-item");
                builder.AddMarkupContent(38, "<span class=\"ana-footer-item-label\">金额</span>");
                builder.OpenElement(39, "span");
                builder.AddAttribute(40, "class", "ana-footer-item-value ana-footer-item-money");
                builder.AddContent(41, TableData.Sum(x => x.TotalAmt).ToString("N2"));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
        }

        /// <summary>
        /// Declares the fifteen columns in display order, each with a width and an optional cell
        /// template. Columns without a template show the bound field value as the table renders it.
        /// </summary>
        private void BuildColumns(RenderTreeBuilder columns, SaleRecordItem context)
        {
            // The row-number column is bound to OrderNo only to satisfy the column's field
            // binding; its template shows a computed number instead of the field.
            AddColumn(columns, 0, "序号", 60, Alignment.Center, context.OrderNo, v => context.OrderNo = v, () => context.OrderNo,
                item => cell =>
                {
                    cell.OpenElement(0, "span");
                    cell.AddAttribute(1, "class", "ana-num text-slate-500");
                    // Row number across pages: the 5th row (IndexOf 4) on page 3 with page size 20
                    // shows 4 + 1 + 2 * 20 = 45. IndexOf compares references because
                    // SaleRecordItem does not override Equals, which matches here since item.Row
                    // comes from TableData.
                    cell.AddContent(2, TableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize);
                    cell.CloseElement();
                });
            AddColumn(columns, 1, "订单时间", 160, null, context.OrderTime, v => context.OrderTime = v, () => context.OrderTime,
                item => cell =>
                {
                    cell.OpenElement(0, "span");
                    cell.AddAttribute(1, "class", "ana-num");
                    cell.AddContent(2, FormatDateTime(item.Row.OrderTime));
                    cell.CloseElement();
                });
            AddColumn(columns, 2, "订单编号", 180, null, context.OrderNo, v => context.OrderNo = v, () => context.OrderNo,
                item => cell =>
                {
                    cell.OpenElement(0, "span");
                    cell.AddAttribute(1, "class", "ana-order-no");
                    cell.AddContent(2, item.Row.OrderNo);
                    cell.CloseElement();
                });
            AddColumn(columns, 3, "单据类型", 90, null, context.OrderType, v => context.OrderType = v, () => context.OrderType,
                item => cell =>
                {
                    cell.OpenComponent<Ant.Tag>(0);
                    cell.AddAttribute(1, "Color", GetOrderTypeColor(item.Row.OrderType));
                    cell.AddAttribute(2, "ChildContent", (RenderFragment)(t => t.AddContent(0, GetOrderTypeText(item.Row.OrderType))));
                    cell.CloseComponent();
                });
            AddColumn(columns, 4, "商品编码", 100, null, context.GoodCode, v => context.GoodCode = v, () => context.GoodCode);
            AddColumn(columns, 5, "商品名称", 220, null, context.GoodName, v => context.GoodName = v, () => context.GoodName,
                item => cell =>
                {
                    cell.OpenElement(0, "span");
                    cell.AddAttribute(1, "class", "ana-good-name");
                    cell.AddContent(2, item.Row.GoodName);
                    cell.CloseElement();
                    // Rows with IsChaiLing set get an extra orange tag after the goods name.
                    if (item.Row.IsChaiLing)
                    {
                        cell.OpenComponent<Ant.Tag>(3);
                        cell.AddAttribute(4, "Color", "orange");
                        cell.AddAttribute(5, "Class", "ml-1");
                        cell.AddAttribute(6, "Style", "margin-left:6px;font-size:11px;");
                        cell.AddAttribute(7, "ChildContent", (RenderFragment)(t => t.AddContent(0, "拆零")));
                        cell.CloseComponent();
                    }
                });
            // Shown as a coloured tag; types 9, 10 and 99 get their own text from GetGoodTypeText
            // but the default colour.
            AddColumn(columns, 6, "分类", 90, null, context.GoodType, v => context.GoodType = v, () => context.GoodType,
                item => cell =>
                {
                    cell.OpenComponent<Ant.Tag>(0);
                    cell.AddAttribute(1, "Color", GetGoodTypeColor(item.Row.GoodType));
                    cell.AddAttribute(2, "ChildContent", (RenderFragment)(t => t.AddContent(0, GetGoodTypeText(item.Row.GoodType))));
                    cell.CloseComponent();
                });
            AddColumn(columns, 7, "规格", 140, null, context.PackageSpec, v => context.PackageSpec = v, () => context.PackageSpec);
            AddColumn(columns, 8, "生产厂家", 200, null, context.Factory, v => context.Factory = v, () => context.Factory);
            AddColumn(columns, 9, "批号", 120, null, context.BatchNo, v => context.BatchNo = v, () => context.BatchNo);
            AddColumn(columns, 10, "数量", 80, Alignment.Right, context.Quantity, v => context.Quantity = v, () => context.Quantity,
                item => cell =>
                {
                    cell.OpenElement(0, "span");
                    cell.AddAttribute(1, "class", "ana-num");
                    // "0.##" drops trailing zeros: 2.50 shows as "2.5" and 3.00 as "3", with
                    // GoodsUnit in smaller text after it.
                    cell.AddContent(2, item.Row.Quantity.ToString("0.##"));
                    cell.CloseElement();
                    cell.OpenElement(3, "span");
                    cell.AddAttribute(4, "class", "text-slate-400 ml-1");
                    cell.AddAttribute(5, "style", "font-size:11px;");
                    cell.AddContent(6, item.Row.GoodsUnit);
                    cell.CloseElement();
                });
            AddColumn(columns, 11, "单价", 100, Alignment.Right, context.Price, v => context.Price = v, () => context.Price,
                item => cell =>
                {
                    cell.OpenElement(0, "span");
                    cell.AddAttribute(1, "class", "ana-money");
                    cell.AddContent(2, item.Row.Price.ToString("N2"));
                    cell.CloseElement();
                });
            AddColumn(columns, 12, "金额", 110, Alignment.Right, context.TotalAmt, v => context.TotalAmt = v, () => context.TotalAmt,
                item => cell =>
                {
                    cell.OpenElement(0, "span");
                    cell.AddAttribute(1, "class", "ana-money-strong");
                    cell.AddContent(2, "¥");
                    cell.AddContent(3, item.Row.TotalAmt.ToString("N2"));
                    cell.CloseElement();
                });
            AddColumn(columns, 13, "供货商", 180, null, context.SupplierName, v => context.SupplierName = v, () => context.SupplierName);
            AddColumn(columns, 14, "批准文号", 150, null, context.Aprvno, v => context.Aprvno = v, () => context.Aprvno);
        }

        /// <summary>
        /// Emits one TableColumn whose component sequence is the caller's column index. Its
        /// attribute sequence numbers are fixed 1 to 7, so columns differ only in the values
        /// passed.
        /// </summary>
        private void AddColumn<TType>(RenderTreeBuilder builder, int sequence, string text, int width, Alignment? align,
            TType field, Action<TType> setField, Expression<Func<TType>> fieldExpression,
            RenderFragment<TableColumnContext<SaleRecordItem, TType>> template = null)
        {
            builder.OpenComponent<TableColumn<SaleRecordItem, TType>>(sequence);
            builder.AddAttribute(1, "Text", text);
            builder.AddAttribute(2, "Width", (int?)width);
            // Align is added only when given, so columns passed null keep the table's default
            // alignment.
            if (align.HasValue)
            {
                builder.AddAttribute(3, "Align", align);
            }
            builder.AddAttribute(4, "Field", field);
            builder.AddAttribute(5, "FieldChanged", EventCallback.Factory.Create<TType>(this, setField));
            builder.AddAttribute(6, "FieldExpression", fieldExpression);
            // Without a template the table renders the Field value itself.
            if (template != null)
            {
                builder.AddAttribute(7, "Template", template);
            }
            builder.CloseComponent();
        }

        /// <summary>
        /// The pagination component writes the new index and size back through the two Changed
        /// callbacks, and OnPageChanged reloads; BindingDataSource reads both from vPagerInfo.
        /// </summary>
        private void BuildPaginationContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ListPagePagination>(0);
            // TotalCount is cast to int because the component's Total parameter is an int.
            builder.AddAttribute(1, "Total", (int)vPagerInfo.TotalCount);
            builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, new Func<Task>(BindingDataSource)));
            builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
            builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageIndex = v));
            builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
            builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageSize = v));
            builder.CloseComponent();
        }

        /// <summary>
        /// Sets the default date range before the first load, so the first query is already limited
        /// by the DateInitService range.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            vStartTime = DateInit.GetDefaultStart();
            vEndTime = DateInit.GetDefaultEnd();
            await BindingDataSource();
        }

        /// <summary>
        /// Loads one page and the KPI figures. If the list call throws, TableData, TotalCount and
        /// Kpi keep their previous values. If only the KPI call throws, the new page is shown with
        /// the old Kpi. In both cases the error message is shown and Loading is cleared.
        /// </summary>
        private async Task BindingDataSource()
        {
            Loading = true;
            try
            {
                // Both DAL calls run on the thread pool through Task.Run, so the render thread is
                // not blocked while they run.
                var (count, list) = await Task.Run(() => AnalysisDal.GetSaleRecordList(vKeyword, vChailingStatus, vStartTime, vEndTime, vPagerInfo.PageIndex, vPagerInfo.PageSize));
                // The serialize/deserialize pair maps the DAL item type onto SaleRecordItem by
                // property name; a null result becomes an empty list, which shows the empty
                // overlay.
                var json = System.Text.Json.JsonSerializer.Serialize(list);
                TableData = System.Text.Json.JsonSerializer.Deserialize<List<SaleRecordItem>>(json,
                    new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? new();
                vPagerInfo.TotalCount = count;
                // The KPI query gets only the date range, so keyword, status and page do not
                // change the cards.
                Kpi = await Task.Run(() => AnalysisDal.GetSaleRecordKpi(vStartTime, vEndTime));
            }
            catch (Exception ex)
            {
                // The exception text is appended to the user-facing message.
                await Message.Error("加载销售记录失败: " + ex.Message);
            }
            finally
            {
                // Runs on success and on failure, so the overlay never stays up after an error.
                Loading = false;
            }
        }

        /// <summary>
        /// Resets to page 1 before loading, so the new filters never ask for a page beyond their
        /// own result count.
        /// </summary>
        private async Task OnSearchClick()
        {
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        /// <summary>
        /// Restores every filter to its initial state, including the default date range, then
        /// reloads from page 1.
        /// </summary>
        private async Task OnResetClick()
        {
            vKeyword = "";
            vChailingStatus = 0;
            vStartTime = DateInit.GetDefaultStart();
            vEndTime = DateInit.GetDefaultEnd();
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        /// <summary>
        /// Writes every row that matches the current filters to an xlsx file in the temp folder,
        /// then streams that file to the browser through DownloadService. Any failure along the way
        /// ends in one error message.
        /// </summary>
        private async Task OnExportClick()
        {
            try
            {
                // Page 1 with a page size of 999999 fetches up to that many matching rows in one
                // query, independent of the page shown.
                var (total, items) = await Task.Run(() => AnalysisDal.GetSaleRecordList(vKeyword, vChailingStatus, vStartTime, vEndTime, 1, 999999));
                var json = System.Text.Json.JsonSerializer.Serialize(items);
                var exportItems = System.Text.Json.JsonSerializer.Deserialize<List<SaleRecordItem>>(json,
                    new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? new();
                // The timestamp gives each export its own name: an export run at 14:05:09 on a
                // given day ends in that date as yyyyMMdd followed by "140509.xlsx".
                var fileName = $"销售记录_{DateTime.Now:yyyyMMddHHmmss}.xlsx";
                var filePath = Path.Combine(Path.GetTempPath(), fileName);
                await Task.Run(() =>
                {
                    // The anonymous type's property names become the sheet headers, and codes are
                    // turned into the same texts the grid shows.
                    var exportData = exportItems.Select(x => new
                    {
                        订单时间 = FormatDateTime(x.OrderTime),
                        订单编号 = x.OrderNo,
                        单据类型 = GetOrderTypeText(x.OrderType),
                        商品编码 = x.GoodCode,
                        商品名称 = x.GoodName,
                        分类 = GetGoodTypeText(x.GoodType),
                        规格 = x.PackageSpec,
                        生产厂家 = x.Factory,
                        批号 = x.BatchNo,
                        拆零 = x.IsChaiLing ? "是" : "否",
                        数量 = x.Quantity,
                        单位 = x.GoodsUnit,
                        单价 = x.Price,
                        金额 = x.TotalAmt,
                        供货商 = x.SupplierName,
                        批准文号 = x.Aprvno
                    }).ToList();

                    // Runs inside Task.Run, so building and saving the workbook happens off the
                    // render thread.
                    ExportToExcel(exportData, filePath);
                });
                // The file is opened only after Task.Run has returned, so SaveAs has already
                // finished writing it.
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
        /// Writes a header row of the property names of T, then one row per item, with columns in
        /// the order GetProperties returns.
        /// </summary>
        private void ExportToExcel<T>(List<T> data, string filePath)
        {
            using var wb = new ClosedXML.Excel.XLWorkbook();
            var ws = wb.Worksheets.Add("Sheet1");
            var props = typeof(T).GetProperties();
            for (int i = 0; i < props.Length; i++)
            {
                // Cells are 1-based in ClosedXML, so column i of the property list goes to cell
                // column i + 1.
                ws.Cell(1, i + 1).Value = props[i].Name;
            }
            for (int r = 0; r < data.Count; r++)
            {
                for (int c = 0; c < props.Length; c++)
                {
                    var val = props[c].GetValue(data[r]);
                    // Data starts on row 2 under the headers. Each value is written as its
                    // ToString text, so numbers land in the sheet as text, and a null value
                    // becomes an empty cell.
                    ws.Cell(r + 2, c + 1).Value = val?.ToString();
                }
            }
            wb.SaveAs(filePath);
        }

        /// <summary>
        /// Returns "-" for null and for DateTime.MinValue, the default of an unset OrderTime, and
        /// otherwise formats to the minute, such as 2024-01-05 09:30 for a time of 09:30:59.
        /// </summary>
        private string FormatDateTime(DateTime? d)
        {
            if (d == null || d.Value <= DateTime.MinValue) return "-";
            return d.Value.ToString("yyyy-MM-dd HH:mm");
        }

        /// <summary>
        /// Label under the order-count card, built from the dates as selected; empty when either
        /// end is open.
        /// </summary>
        private string GetRangeLabel()
        {
            if (vStartTime == null || vEndTime == null) return "";
            return $"{vStartTime:yyyy-MM-dd} ~ {vEndTime:yyyy-MM-dd}";
        }

        /// <summary>
        /// Only order types 5 and 6 get their own colour; any other value is shown as default.
        /// </summary>
        private string GetOrderTypeColor(int type) => type switch
        {
            5 => "green",
            6 => "orange",
            _ => "default"
        };

        /// <summary>
        /// Text for the same two order types; anything else falls into one catch-all label.
        /// </summary>
        private string GetOrderTypeText(int type) => type switch
        {
            5 => "销售",
            6 => "退货",
            _ => "其他"
        };

        /// <summary>
        /// Types 3 and 4 share the same colour; values outside 1 to 8 fall to default.
        /// </summary>
        private string GetGoodTypeColor(int type) => type switch
        {
            1 => "blue",
            2 => "cyan",
            3 => "gold",
            4 => "gold",
            5 => "purple",
            6 => "green",
            7 => "lime",
            8 => "magenta",
            _ => "default"
        };

        /// <summary>
        /// Covers 1 to 10 and 99; any other value, including 0, gets the last label.
        /// </summary>
        private string GetGoodTypeText(int type) => type switch
        {
            1 => "西药",
            2 => "中成药",
            3 => "中药饮片",
            4 => "中草药",
            5 => "医疗器械",
            6 => "保健品",
            7 => "食品",
            8 => "化妆品",
            9 => "医疗服务",
            10 => "消毒用品",
            99 => "其他",
            _ => "未分类"
        };

        /// <summary>
        /// The layout's print callback is wired to this method, which completes at once without
        /// doing anything.
        /// </summary>
        private Task OnPrint() => Task.CompletedTask;
    }
}
