/*
 * Shows sales commission totals per person over a date range, grouped by cashier or by promoter,
 * with a drill-down detail view of the individual sale lines behind one person's total. Page state
 * lives in shared fields: the view mode, group-by choice, keyword, date range and pager info.
 * Every user action edits these fields and then calls BindingDataSource, which queries AnalysisDal
 * off the UI thread and maps the result into the private row classes by a JSON round trip. Search,
 * reset, group switch, drill-down and back all return to page 1 before reloading. Page changes
 * reload the current page. The markup is built by hand with RenderTreeBuilder, and the view-mode
 * string decides which table, footer, hint and buttons appear. Export fetches all matching rows
 * again and streams an Excel file to the browser.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Windows.Service;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq.Expressions;
using System.Text.Json;
using Icon = AntDesign.Icon;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Analysis;

/// <summary>
/// 销售提成 —— 按收银员汇总
/// 列表模式：按收银员聚合销售净额、毛利和提成金额
/// 明细模式：点击"详细"查看每笔销售的提成明细
/// </summary>
[Route("/management/analysis/sales-commission")]
public class SalesCommissionList : ComponentBase
{
    /// <summary>
    /// Services injected by the framework: DateInit supplies the default date range, AnalysisDal
    /// runs the queries, Message shows toasts and Download streams the exported file.
    /// </summary>
    [Inject] DateInitService DateInit { get; set; }
    [Inject] AnalysisDal AnalysisDal { get; set; }
    [Inject] AppMessageService Message { get; set; }
    [Inject] NavigationManager Navigation { get; set; }
    [Inject] DownloadService Download { get; set; }

    /// <summary>
    /// Set by the layout's selection-mode toggle. The new value only reaches the tables on the next
    /// render, through the IsMultipleSelect attribute written in AddTableSettings.
    /// </summary>
    bool vMultiSelect = false;
    /// <summary>
    /// Two-way bound to whichever table is showing. Each view mode has its own list, so a selection
    /// made in one mode is not mixed into the other.
    /// </summary>
    List<SalesCommissionItem> SelectedRows = new();
    List<SalesCommissionDetailItem> SelectedDetailRows = new();
    /// <summary>
    /// Keyword filter passed to both queries. Per the placeholder it matches a person's name in
    /// list mode and a person, goods name or code in detail mode. Switching modes clears it for
    /// that reason.
    /// </summary>
    string vKeyword = "";

    // 数据
    List<SalesCommissionItem> tableData = new();
    /// <summary>
    /// Rows for the detail view. Only the list for the current mode is refreshed by
    /// BindingDataSource.
    /// </summary>
    List<SalesCommissionDetailItem> detailData = new();

    BootstrapBlazor.Components.Table<SalesCommissionItem> dgvList;
    BootstrapBlazor.Components.Table<SalesCommissionDetailItem> dgvDetailList;
    /// <summary>
    /// Server-side paging state with a 1-based PageIndex. TotalCount is overwritten after every
    /// successful load and drives the pagination control.
    /// </summary>
    Jalvanor.Erp.Models.PagerInfo vPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = Jalvanor.Erp.Models.PagerInfo.DefaultListPageSize,
        TotalCount = 0
    };

    /// <summary>
    /// True while BindingDataSource is running. It drives the loading overlay and suppresses the
    /// empty overlay so "no data" does not flash during a load.
    /// </summary>
    bool loading = false;
    /// <summary>
    /// Nullable range bounds, seeded from DateInit on first load and on reset, then passed as-is to
    /// every query and export.
    /// </summary>
    DateTime? vStartTime;
    DateTime? vEndTime;
    /// <summary>
    /// Only the exact string "list" selects the summary view. Every other comparison in this class
    /// treats any non-"list" value as the detail view.
    /// </summary>
    string vViewMode = "list"; // list / detail
    /// <summary>
    /// Identify the person whose rows the detail view shows. They are set by OnDetailClick and
    /// cleared on every return to list mode. When the name is empty, the detail tag reads "all"
    /// plus the person label.
    /// </summary>
    string vDetailCashierId = "";
    string vDetailCashierName = "";
    /// <summary>
    /// Holds the value of the selected radio button, either "cashier" or "promoter". Both queries
    /// receive it through IsPromoterMode.
    /// </summary>
    string vGroupBy = "cashier";

    /// <summary>
    /// Only the exact value "promoter" switches to promoter grouping, and any other value is
    /// treated as cashier grouping. PersonLabel follows it, so headers, placeholders and hints
    /// switch wording together.
    /// </summary>
    bool IsPromoterMode => vGroupBy == "promoter";
    string PersonLabel => IsPromoterMode ? "促销员" : "收银员";

    /// <summary>
    /// Wraps the page in FrameContainer and ListPageLayout and hands the layout four slot
    /// fragments. Each slot is rebuilt from the current field values on every render.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "Title", "销售提成");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(frame =>
        {
            frame.OpenComponent<ListPageLayout>(3);
            // Only stores the flag. The tables pick it up when they re-render.
            frame.AddAttribute(4, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
            frame.AddAttribute(5, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
            frame.AddAttribute(6, "SearchContent", (RenderFragment)BuildSearchContent);
            frame.AddAttribute(7, "ButtonContent", (RenderFragment)BuildButtonContent);
            frame.AddAttribute(8, "TableContent", (RenderFragment)BuildTableContent);
            frame.AddAttribute(9, "PaginationContent", (RenderFragment)BuildPaginationContent);
            frame.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the search bar with a date range picker, the group-by radio buttons, a keyword box,
    /// query and reset buttons and, in detail mode, a tag naming the drilled-down person. A hint
    /// line below it changes with the view mode.
    /// </summary>
    private void BuildSearchContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ana-search-bar");

        builder.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.Components.DateRangePicker>(2);
        // A completed date-range change goes through OnSearchClick, so the query restarts at page
        // 1 rather than keeping a page number that may not exist in the new range.
        builder.AddAttribute(3, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
        builder.AddAttribute(4, "StartValue", vStartTime);
        builder.AddAttribute(5, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vStartTime = v));
        builder.AddAttribute(6, "EndValue", vEndTime);
        builder.AddAttribute(7, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vEndTime = v));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.RadioGroup<string>>(8);
        builder.AddAttribute(9, "ButtonStyle", RadioButtonStyle.Solid);
        // OnGroupByChanged reads the grouping through IsPromoterMode when it reloads, so it relies
        // on ValueChanged having already written the new choice into vGroupBy.
        builder.AddAttribute(10, "OnChange", EventCallback.Factory.Create<string>(this, async _ => await OnGroupByChanged()));
        builder.AddAttribute(11, "Value", vGroupBy);
        builder.AddAttribute(12, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vGroupBy = v));
        // ValueExpression gives the AntDesign input a bindable expression for vGroupBy, which it
        // takes alongside Value and ValueChanged.
        builder.AddAttribute(13, "ValueExpression", (Expression<Func<string>>)(() => vGroupBy));
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(radios =>
        {
            radios.OpenComponent<AntDesign.Radio<string>>(0);
            radios.AddAttribute(1, "RadioButton", true);
            radios.AddAttribute(2, "Value", "cashier");
            radios.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, "按收银员")));
            radios.CloseComponent();

            radios.OpenComponent<AntDesign.Radio<string>>(4);
            radios.AddAttribute(5, "RadioButton", true);
            radios.AddAttribute(6, "Value", "promoter");
            radios.AddAttribute(7, "ChildContent", (RenderFragment)(text => text.AddContent(0, "按促销员")));
            radios.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Input<string>>(15);
        // The placeholder tells the user what the keyword matches in the current view: a person's
        // name in list mode, a person, goods name or code in detail mode.
        builder.AddAttribute(16, "Placeholder", vViewMode == "list" ? PersonLabel + "姓名" : PersonLabel + "/商品/编码");
        builder.AddAttribute(17, "Style", "width: 200px;");
        builder.AddAttribute(18, "Value", vKeyword);
        builder.AddAttribute(19, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vKeyword = v));
        builder.AddAttribute(20, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(21);
        builder.AddAttribute(22, "Type", "primary");
        builder.AddAttribute(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        builder.AddAttribute(24, "ChildContent", (RenderFragment)(text => text.AddContent(0, "查询")));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(25);
        builder.AddAttribute(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
        builder.AddAttribute(27, "ChildContent", (RenderFragment)(text => text.AddContent(0, "重置")));
        builder.CloseComponent();

        // The tag is shown only in detail mode so the user can see whose lines are listed.
        if (vViewMode == "detail")
        {
            builder.OpenComponent<AntDesign.Tag>(28);
            builder.AddAttribute(29, "Color", "blue");
            builder.AddAttribute(30, "Style", "margin-left:12px;");
            builder.AddAttribute(31, "ChildContent", (RenderFragment)(tag =>
            {
                tag.AddContent(0, "提成明细：");
                tag.AddContent(1, string.IsNullOrEmpty(vDetailCashierName) ? "全部" + PersonLabel : vDetailCashierName);
            }));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "text-xs text-slate-500 mt-2");
        // The explanatory text differs by mode. In promoter grouping it notes that orders without
        // a promoter are grouped under a placeholder name.
        if (vViewMode == "list")
        {
            builder.OpenElement(34, "span");
            builder.AddAttribute(35, "style", "color:#64748b;");
            builder.AddContent(36, "说明：按");
            builder.AddContent(37, IsPromoterMode ? "促销员（主单促销员归属，无促销员的单据归入\"(未指定促销员)\"）" : "收银员/营业员");
            builder.AddContent(38, "聚合期内销售净额、毛利和提成；提成金额来源于每笔销售记录中预设的 CommissionAmt。点击行后的\"详细\"可查看每笔销售的原始提成数据。");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(39, "span");
            builder.AddAttribute(40, "style", "color:#64748b;");
            builder.AddContent(41, "说明：每行对应一笔销售明细的提成原始数据：销售单号、商品、数量、单价、毛利、CommissionAmt。点击\"返回\"可回到");
            builder.AddContent(42, PersonLabel);
            builder.AddContent(43, "汇总视图。");
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Lays out the right-aligned action buttons. Back appears only in detail mode, and export is
    /// always present and exports whichever view is showing.
    /// </summary>
    private void BuildButtonContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex justify-end");
        builder.AddAttribute(2, "style", "gap:8px;");
        if (vViewMode == "detail")
        {
            builder.OpenComponent<AntDesign.Button>(3);
            builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackToListClick));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<Icon>(0);
                content.AddAttribute(1, "Type", "arrow-left");
                content.CloseComponent();
                content.AddContent(2, " 返回");
            }));
            builder.CloseComponent();
        }
        builder.OpenComponent<AntDesign.Button>(6);
        builder.AddAttribute(7, "Type", "primary");
        builder.AddAttribute(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnExportClick));
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<Icon>(0);
            content.AddAttribute(1, "Type", "download");
            content.CloseComponent();
            content.AddContent(2, " 导出");
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders exactly one of the two tables, chosen by view mode, plus the loading and empty
    /// overlays and a page-total footer. The list table uses sequence numbers 3 to 23 and the
    /// detail table 24 to 43. AddTableSettings consumes 13 numbers from its start (6 to 18, or 26
    /// to 38), so those ranges stay below the next attributes at 20 and 40.
    /// </summary>
    private void BuildTableContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ana-table");
        builder.AddAttribute(2, "style", "position:relative;");
        if (vViewMode == "list")
        {
            builder.OpenComponent<BootstrapBlazor.Components.Table<SalesCommissionItem>>(3);
            builder.AddAttribute(4, "ColumnMinWidth", (int?)180);
            builder.AddAttribute(5, "Items", tableData);
            AddTableSettings(builder, 6, "未查询到销售提成数据");
            builder.AddAttribute(20, "SelectedRows", SelectedRows);
            builder.AddAttribute(21, "SelectedRowsChanged", EventCallback.Factory.Create<List<SalesCommissionItem>>(this, v => SelectedRows = v));
            // The row passed as context is used only to give each column a bindable field. Each
            // cell's content comes from the column templates in BuildListColumns.
            builder.AddAttribute(22, "TableColumns", (RenderFragment<SalesCommissionItem>)(context => columns => BuildListColumns(columns, context)));
            builder.AddComponentReferenceCapture(23, value => dgvList = (BootstrapBlazor.Components.Table<SalesCommissionItem>)value);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<BootstrapBlazor.Components.Table<SalesCommissionDetailItem>>(24);
            builder.AddAttribute(25, "Items", detailData);
            AddTableSettings(builder, 26, "未查询到提成明细数据");
            builder.AddAttribute(40, "SelectedRows", SelectedDetailRows);
            builder.AddAttribute(41, "SelectedRowsChanged", EventCallback.Factory.Create<List<SalesCommissionDetailItem>>(this, v => SelectedDetailRows = v));
            builder.AddAttribute(42, "TableColumns", (RenderFragment<SalesCommissionDetailItem>)(context => columns => BuildDetailColumns(columns, context)));
            builder.AddComponentReferenceCapture(43, value => dgvDetailList = (BootstrapBlazor.Components.Table<SalesCommissionDetailItem>)value);
            builder.CloseComponent();
        }

        // Both overlays sit inside the relatively positioned table wrapper. The empty overlay
        // shows only when nothing is loading and the list for the current mode has no rows.
        builder.OpenComponent<AnaLoadingOverlay>(44);
        builder.AddAttribute(45, "Loading", loading);
        builder.CloseComponent();

        builder.OpenComponent<AnaEmptyOverlay>(46);
        builder.AddAttribute(47, "Show", !loading && (vViewMode == "list" ? tableData.Count == 0 : detailData.Count == 0));
        builder.AddAttribute(48, "Text", vViewMode == "list" ? "暂无销售提成数据" : "暂无提成明细");
        builder.AddAttribute(49, "Hint", vViewMode == "list" ? "所选时间范围内无销售订单" : "所选条件下没有销售明细");
        builder.CloseComponent();
        builder.CloseElement();

        // Footer totals cover only the rows loaded for the current page, not every page of the
        // query. This matches the "this page total" label.
        if (vViewMode == "list" && tableData.Any())
        {
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "ana-footer-row");
            builder.AddMarkupContent(52, "<span class=\"ana-footer-label\">本页合计</span>");
            AddFooterItem(builder, 60, "销量", "ana-footer-item-value", tableData.Sum(x => x.SaleQty));
            AddFooterItem(builder, 70, "销售净额", "ana-footer-item-value ana-footer-item-money", tableData.Sum(x => x.NetSaleAmt));
            AddFooterItem(builder, 80, "毛利", "ana-footer-item-value ana-footer-item-money", tableData.Sum(x => x.GrossProfit));
            AddFooterItem(builder, 90, "提成", "ana-footer-item-value ana-footer-item-money", tableData.Sum(x => x.CommissionAmt));
            builder.CloseElement();
        }
        if (vViewMode == "detail" && detailData.Any())
        {
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "ana-footer-row");
            builder.AddMarkupContent(102, "<span class=\"ana-footer-label\">本页合计</span>");
            // Sales amount and gross profit skip returned lines, but commission sums every line.
            // For example, a sold line of 100 with commission 5 plus a returned line of 30 with
            // commission 1.5 shows sales 100 and commission 6.5.
            AddFooterItem(builder, 110, "销售金额", "ana-footer-item-value ana-footer-item-money", detailData.Where(x => !x.IsReturned).Sum(x => x.TotalAmt));
            AddFooterItem(builder, 120, "毛利", "ana-footer-item-value ana-footer-item-money", detailData.Where(x => !x.IsReturned).Sum(x => x.GrossProfit));
            AddFooterItem(builder, 130, "提成", "ana-footer-item-value ana-footer-item-money", detailData.Sum(x => x.CommissionAmt));
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Feeds the shared pager into ListPagePagination. The index and size callbacks write back into
    /// vPagerInfo, and OnPageChanged then reloads the data with those values. TotalCount is cast to
    /// int for the control.
    /// </summary>
    private void BuildPaginationContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ListPagePagination>(0);
        builder.AddAttribute(1, "Total", (int)vPagerInfo.TotalCount);
        builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
        builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
        builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageIndex = v));
        builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
        builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageSize = v));
        builder.CloseComponent();
    }

    /// <summary>
    /// Applies the shared table options at sequence through sequence+12, so callers must leave 13
    /// consecutive numbers free. The table's own pagination is turned off because paging happens on
    /// the server through ListPagePagination. Virtual scrolling uses a fixed 42-pixel row height.
    /// </summary>
    private void AddTableSettings(RenderTreeBuilder builder, int sequence, string emptyText)
    {
        builder.AddAttribute(sequence, "IsStriped", true);
        builder.AddAttribute(sequence + 1, "IsBordered", true);
        builder.AddAttribute(sequence + 2, "ShowEmpty", true);
        builder.AddAttribute(sequence + 3, "EmptyText", emptyText);
        builder.AddAttribute(sequence + 4, "IsMultipleSelect", vMultiSelect);
        builder.AddAttribute(sequence + 5, "ShowToolbar", false);
        builder.AddAttribute(sequence + 6, "ShowSearch", false);
        builder.AddAttribute(sequence + 7, "ShowExtendButtons", false);
        builder.AddAttribute(sequence + 8, "ShowDefaultButtons", false);
        builder.AddAttribute(sequence + 9, "IsPagination", false);
        builder.AddAttribute(sequence + 10, "ClickToSelect", true);
        builder.AddAttribute(sequence + 11, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
        builder.AddAttribute(sequence + 12, "RowHeight", 42f);
    }

    /// <summary>
    /// Each column starts 10 sequence numbers after the previous one because AddColumn uses offsets
    /// +0 to +8 from its start.
    /// </summary>
    private void BuildListColumns(RenderTreeBuilder builder, SalesCommissionItem context)
    {
        // The rank column has no field of its own, so it binds CashierName only to satisfy
        // TableColumn, and its template renders the computed rank instead.
        AddColumn<SalesCommissionItem, string>(builder, 0, "排名", 70, BootstrapBlazor.Components.Alignment.Center, false,
            context.CashierName, v => context.CashierName = v, () => context.CashierName,
            item => cell =>
            {
                // The rank is the row's absolute position across pages, based on the order in
                // which the query returns rows. For example, the fifth row (index 4) on page 3
                // with page size 20 gives 4 + 1 + 2 × 20 = 45. Ranks 1 to 3 get their own CSS
                // class for highlighting.
                int rank = tableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize;
                cell.OpenElement(0, "span");
                cell.AddAttribute(1, "class", rank <= 3 ? $"ana-rank ana-rank-{rank}" : "ana-rank");
                cell.AddContent(2, rank);
                cell.CloseElement();
            });
        AddColumn<SalesCommissionItem, string>(builder, 10, IsPromoterMode ? "促销员" : "营业员/收银员", null, null, false,
            context.CashierName, v => context.CashierName = v, () => context.CashierName,
            item => cell => AddTextCell(cell, "ana-good-name", item.Row.CashierName));
        AddColumn<SalesCommissionItem, decimal>(builder, 20, "销量", 120, BootstrapBlazor.Components.Alignment.Right, false,
            context.SaleQty, v => context.SaleQty = v, () => context.SaleQty,
            item => cell => AddTextCell(cell, "ana-num", item.Row.SaleQty.ToString("N2")));
        AddColumn<SalesCommissionItem, decimal>(builder, 30, "销售毛额", 140, BootstrapBlazor.Components.Alignment.Right, false,
            context.SaleAmt, v => context.SaleAmt = v, () => context.SaleAmt,
            item => cell => AddMoneyCell(cell, "ana-money", item.Row.SaleAmt));
        AddColumn<SalesCommissionItem, decimal>(builder, 40, "退货金额", 120, BootstrapBlazor.Components.Alignment.Right, false,
            context.ReturnAmt, v => context.ReturnAmt = v, () => context.ReturnAmt,
            item => cell => AddMoneyCell(cell, item.Row.ReturnAmt > 0 ? "ana-money-negative" : "ana-money-muted", item.Row.ReturnAmt));
        AddColumn<SalesCommissionItem, decimal>(builder, 50, "销售净额", 140, BootstrapBlazor.Components.Alignment.Right, false,
            context.NetSaleAmt, v => context.NetSaleAmt = v, () => context.NetSaleAmt,
            item => cell => AddMoneyCell(cell, "ana-money-strong", item.Row.NetSaleAmt));
        AddColumn<SalesCommissionItem, decimal>(builder, 60, "毛利", 130, BootstrapBlazor.Components.Alignment.Right, false,
            context.GrossProfit, v => context.GrossProfit = v, () => context.GrossProfit,
            item => cell => AddMoneyCell(cell, item.Row.GrossProfit >= 0 ? "ana-money-positive" : "ana-money-negative", item.Row.GrossProfit));
        AddColumn<SalesCommissionItem, decimal>(builder, 70, "提成金额", 130, BootstrapBlazor.Components.Alignment.Right, false,
            context.CommissionAmt, v => context.CommissionAmt = v, () => context.CommissionAmt,
            item => cell => AddMoneyCell(cell, "ana-money-strong text-orange-600", item.Row.CommissionAmt));
        // The action column is fixed and binds CashierId only so the column has a field. Its link
        // starts the drill-down for that row.
        AddColumn<SalesCommissionItem, string>(builder, 80, "操作", 80, BootstrapBlazor.Components.Alignment.Center, true,
            context.CashierId, v => context.CashierId = v, () => context.CashierId,
            item => cell =>
            {
                cell.OpenElement(0, "a");
                cell.AddAttribute(1, "class", "btn-action-detail");
                cell.AddAttribute(2, "style", "color:#2563eb;cursor:pointer;");
                cell.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDetailClick(item.Row)));
                cell.AddContent(4, "详细");
                cell.CloseElement();
            });
    }

    /// <summary>
    /// Builds the detail columns with the same 10-number spacing. Columns without a template (order
    /// number, goods code, spec, batch) use the table's default rendering of the bound field.
    /// </summary>
    private void BuildDetailColumns(RenderTreeBuilder builder, SalesCommissionDetailItem context)
    {
        AddColumn<SalesCommissionDetailItem, string>(builder, 0, "序号", 60, BootstrapBlazor.Components.Alignment.Center, false,
            context.OrderNo, v => context.OrderNo = v, () => context.OrderNo,
            item => cell =>
            {
                cell.OpenElement(0, "span");
                cell.AddAttribute(1, "class", "ana-num text-slate-500");
                // Same absolute numbering as the list rank: index within the page plus one, plus
                // the rows of all earlier pages.
                cell.AddContent(2, detailData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize);
                cell.CloseElement();
            });
        // Missing or minimum-value times render as "-" through FormatDateTime.
        AddColumn<SalesCommissionDetailItem, DateTime?>(builder, 10, "销售时间", 160, null, false,
            context.OrderTime, v => context.OrderTime = v, () => context.OrderTime,
            item => cell => AddTextCell(cell, "ana-num", FormatDateTime(item.Row.OrderTime)));
        AddColumn<SalesCommissionDetailItem, string>(builder, 20, "销售单号", 170, null, false,
            context.OrderNo, v => context.OrderNo = v, () => context.OrderNo);
        AddColumn<SalesCommissionDetailItem, string>(builder, 30, IsPromoterMode ? "促销员" : "收银员", 120, null, false,
            context.CashierName, v => context.CashierName = v, () => context.CashierName,
            item => cell => AddTextCell(cell, null, item.Row.CashierName));
        AddColumn<SalesCommissionDetailItem, string>(builder, 40, "商品编码", 120, null, false,
            context.GoodCode, v => context.GoodCode = v, () => context.GoodCode);
        AddColumn<SalesCommissionDetailItem, string>(builder, 50, "商品名称", 200, null, false,
            context.GoodName, v => context.GoodName = v, () => context.GoodName,
            item => cell => AddTextCell(cell, "ana-good-name", item.Row.GoodName));
        AddColumn<SalesCommissionDetailItem, string>(builder, 60, "规格", 120, null, false,
            context.PackageSpec, v => context.PackageSpec = v, () => context.PackageSpec);
        AddColumn<SalesCommissionDetailItem, string>(builder, 70, "批号", 110, null, false,
            context.BatchNo, v => context.BatchNo = v, () => context.BatchNo);
        // These flag columns render a tag only when the flag is true, and leave the cell empty
        // otherwise.
        AddColumn<SalesCommissionDetailItem, bool>(builder, 80, "拆零", 60, BootstrapBlazor.Components.Alignment.Center, false,
            context.IsChaiLing, v => context.IsChaiLing = v, () => context.IsChaiLing,
            item => cell =>
            {
                if (item.Row.IsChaiLing)
                    AddTagCell(cell, "orange", "拆零");
            });
        AddColumn<SalesCommissionDetailItem, bool>(builder, 90, "退货", 60, BootstrapBlazor.Components.Alignment.Center, false,
            context.IsReturned, v => context.IsReturned = v, () => context.IsReturned,
            item => cell =>
            {
                if (item.Row.IsReturned)
                    AddTagCell(cell, "red", "退");
            });
        AddColumn<SalesCommissionDetailItem, decimal>(builder, 100, "数量", 100, BootstrapBlazor.Components.Alignment.Right, false,
            context.Quantity, v => context.Quantity = v, () => context.Quantity,
            item => cell => AddTextCell(cell, "ana-num", item.Row.Quantity.ToString("N2")));
        AddColumn<SalesCommissionDetailItem, decimal>(builder, 110, "单价", 100, BootstrapBlazor.Components.Alignment.Right, false,
            context.Price, v => context.Price = v, () => context.Price,
            item => cell => AddMoneyCell(cell, "ana-money", item.Row.Price));
        AddColumn<SalesCommissionDetailItem, decimal>(builder, 120, "销售金额", 120, BootstrapBlazor.Components.Alignment.Right, false,
            context.TotalAmt, v => context.TotalAmt = v, () => context.TotalAmt,
            item => cell => AddMoneyCell(cell, "ana-money-strong", item.Row.TotalAmt));
        AddColumn<SalesCommissionDetailItem, decimal>(builder, 130, "成本价", 100, BootstrapBlazor.Components.Alignment.Right, false,
            context.CostPrice, v => context.CostPrice = v, () => context.CostPrice,
            item => cell => AddMoneyCell(cell, "ana-money-muted", item.Row.CostPrice));
        AddColumn<SalesCommissionDetailItem, decimal>(builder, 140, "毛利", 120, BootstrapBlazor.Components.Alignment.Right, false,
            context.GrossProfit, v => context.GrossProfit = v, () => context.GrossProfit,
            item => cell => AddMoneyCell(cell, item.Row.GrossProfit >= 0 ? "ana-money-positive" : "ana-money-negative", item.Row.GrossProfit));
        // The commission column is the only fixed column in the detail table, which keeps it in
        // view when the table scrolls horizontally.
        AddColumn<SalesCommissionDetailItem, decimal>(builder, 150, "提成金额", 120, BootstrapBlazor.Components.Alignment.Right, true,
            context.CommissionAmt, v => context.CommissionAmt = v, () => context.CommissionAmt,
            item => cell => AddMoneyCell(cell, "ana-money-strong text-orange-600", item.Row.CommissionAmt));
    }

    /// <summary>
    /// Emits one TableColumn using sequence+0 to +8. Skipped optional attributes leave gaps, which
    /// is fine because sequence numbers only need to be constant and increasing per call site.
    /// Field, FieldChanged and FieldExpression bind the column to the given row property, and
    /// FieldChanged writes edits back through the supplied setter.
    /// </summary>
    private void AddColumn<TItem, TType>(RenderTreeBuilder builder, int sequence, string text, int? width,
        BootstrapBlazor.Components.Alignment? align, bool isFixed,
        TType field, Action<TType> fieldChanged, Expression<Func<TType>> fieldExpression,
        RenderFragment<TableColumnContext<TItem, TType>> template = null)
        where TItem : class, new()
    {
        builder.OpenComponent<TableColumn<TItem, TType>>(sequence);
        builder.AddAttribute(sequence + 1, "Text", text);
        if (width.HasValue)
            builder.AddAttribute(sequence + 2, "Width", width);
        if (align.HasValue)
            builder.AddAttribute(sequence + 3, "Align", align);
        if (isFixed)
            builder.AddAttribute(sequence + 4, "Fixed", true);
        builder.AddAttribute(sequence + 5, "Field", field);
        builder.AddAttribute(sequence + 6, "FieldChanged", EventCallback.Factory.Create<TType>(this, fieldChanged));
        builder.AddAttribute(sequence + 7, "FieldExpression", fieldExpression);
        if (template != null)
            builder.AddAttribute(sequence + 8, "Template", template);
        builder.CloseComponent();
    }

    /// <summary>
    /// Leaves out the class attribute entirely when cssClass is null, as the detail person column
    /// does.
    /// </summary>
    private static void AddTextCell(RenderTreeBuilder builder, string cssClass, string text)
    {
        builder.OpenElement(0, "span");
        if (cssClass != null)
            builder.AddAttribute(1, "class", cssClass);
        builder.AddContent(2, text);
        builder.CloseElement();
    }

    /// <summary>
    /// Prefixes a yuan sign and formats with two decimals and group separators according to the
    /// current culture. For example, 1234.5 renders as ¥1,234.50 in a culture that groups with
    /// commas.
    /// </summary>
    private static void AddMoneyCell(RenderTreeBuilder builder, string cssClass, decimal value)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", cssClass);
        builder.AddContent(2, "¥");
        builder.AddContent(3, value.ToString("N2"));
        builder.CloseElement();
    }

    /// <summary>
    /// Renders a small colored AntDesign tag holding the given text, used for the split-sale and
    /// return flags.
    /// </summary>
    private static void AddTagCell(RenderTreeBuilder builder, string color, string text)
    {
        builder.OpenComponent<AntDesign.Tag>(0);
        builder.AddAttribute(1, "Color", color);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(tag => tag.AddContent(0, text)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses sequence through sequence+7, so callers space successive items 10 apart (60, 70, 80 and
    /// so on).
    /// </summary>
    private static void AddFooterItem(RenderTreeBuilder builder, int sequence, string label, string valueClass, decimal value)
    {
        builder.OpenElement(sequence, "span");
        builder.AddAttribute(sequence + 1, "class", "ana-footer-item");
        builder.OpenElement(sequence + 2, "span");
        builder.AddAttribute(sequence + 3, "class", "ana-footer-item-label");
        builder.AddContent(sequence + 4, label);
        builder.CloseElement();
        builder.OpenElement(sequence + 5, "span");
        builder.AddAttribute(sequence + 6, "class", valueClass);
        builder.AddContent(sequence + 7, value.ToString("N2"));
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Changing the grouping makes any drilled-down person and keyword meaningless, so this returns
    /// to list mode, clears them, resets to page 1 and reloads.
    /// </summary>
    private async Task OnGroupByChanged()
    {
        vViewMode = "list";
        vDetailCashierId = "";
        vDetailCashierName = "";
        vKeyword = "";
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// Seeds the default date range before the first load so the initial query is already bounded
    /// by dates.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        await BindingDataSource();
    }

    /// <summary>
    /// Row shape for the summary table. Query results are mapped into it by case-insensitive
    /// property name, and any property missing from the result keeps its default of empty string or
    /// zero.
    /// </summary>
    private class SalesCommissionItem
    {
        public string CashierId { get; set; } = "";
        public string CashierName { get; set; } = "";
        public decimal SaleQty { get; set; }
        public decimal SaleAmt { get; set; }
        public decimal ReturnAmt { get; set; }
        public decimal NetSaleAmt { get; set; }
        public decimal GrossProfit { get; set; }
        public decimal CommissionAmt { get; set; }
    }

    /// <summary>
    /// Row shape for the detail table and detail export, filled the same way by name-matched JSON
    /// mapping.
    /// </summary>
    private class SalesCommissionDetailItem
    {
        public DateTime? OrderTime { get; set; }
        public string OrderNo { get; set; } = "";
        public string CashierName { get; set; } = "";
        public string GoodCode { get; set; } = "";
        public string GoodName { get; set; } = "";
        public string PackageSpec { get; set; } = "";
        public string BatchNo { get; set; } = "";
        public bool IsChaiLing { get; set; }
        public bool IsReturned { get; set; }
        public decimal Quantity { get; set; }
        public decimal Price { get; set; }
        public decimal TotalAmt { get; set; }
        public decimal CostPrice { get; set; }
        public decimal TotalCostAmt { get; set; }
        public decimal GrossProfit { get; set; }
        public decimal CommissionAmt { get; set; }
    }

    /// <summary>
    /// Loads one page for the current view mode and replaces only that mode's list. On failure it
    /// shows an error toast and leaves the previous rows and total in place. The outer finally
    /// clears the loading flag even if showing the error throws.
    /// </summary>
    private async Task BindingDataSource()
    {
        loading = true;
        try
        {
            try
            {
                // Case-insensitive matching lets result property names that differ only in casing
                // still fill the row classes.
                var opts = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

                if (vViewMode == "list")
                {
                    // The query runs on the thread pool and returns the total match count plus one
                    // page of rows. The promoter flag picks the grouping used on the server.
                    var (totalCount, dataList) = await Task.Run(() =>
                        AnalysisDal.GetSalesCommissionList(vKeyword, vStartTime, vEndTime, vPagerInfo.PageIndex, vPagerInfo.PageSize, IsPromoterMode));

                    // Serializing and then deserializing converts whatever objects the query
                    // returns into the private row class. If the JSON is null, the list becomes
                    // empty instead of null, so later Count and Sum calls remain valid.
                    tableData = JsonSerializer.Deserialize<List<SalesCommissionItem>>(JsonSerializer.Serialize(dataList), opts)
                        ?? new List<SalesCommissionItem>();
                    vPagerInfo.TotalCount = totalCount;
                }
                else
                {
                    var (totalCount, dataList) = await Task.Run(() =>
                        AnalysisDal.GetSalesCommissionDetailList(vDetailCashierId, vKeyword, vStartTime, vEndTime, vPagerInfo.PageIndex, vPagerInfo.PageSize, IsPromoterMode));

                    detailData = JsonSerializer.Deserialize<List<SalesCommissionDetailItem>>(JsonSerializer.Serialize(dataList), opts)
                        ?? new List<SalesCommissionDetailItem>();
                    vPagerInfo.TotalCount = totalCount;
                }
            }
            catch (Exception ex)
            {
                await Message.Error("加载销售员提成失败: " + ex.Message);
            }
        }
        finally
        {
            loading = false;
        }
    }

    /// <summary>
    /// A new search restarts at page 1 so the page index cannot point past the end of a smaller
    /// result set.
    /// </summary>
    private async Task OnSearchClick()
    {
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// Resets only the keyword, date range and page. View mode, grouping and the drilled-down
    /// person stay as they are, so a reset in detail mode still lists that person's lines.
    /// </summary>
    private async Task OnResetClick()
    {
        vKeyword = "";
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// Switches to detail mode for the clicked row's person, replacing null id or name with empty
    /// strings. It clears the keyword because list-mode keywords match names while detail keywords
    /// also match goods.
    /// </summary>
    private async Task OnDetailClick(SalesCommissionItem item)
    {
        vViewMode = "detail";
        vDetailCashierId = item.CashierId ?? string.Empty;
        vDetailCashierName = item.CashierName ?? string.Empty;
        vKeyword = "";
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// Leaves detail mode and clears the drill-down state before reloading the summary list from
    /// page 1.
    /// </summary>
    private async Task OnBackToListClick()
    {
        vViewMode = "list";
        vDetailCashierId = "";
        vDetailCashierName = "";
        vKeyword = "";
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// Rather than using the loaded page, export queries again with the current filters and a page
    /// size of 999999 to collect all matching rows. It maps them into anonymous objects whose
    /// property names become the Excel headers, writes the file to the temp folder and streams it
    /// to the browser. Any failure along the way shows the error toast instead of the success
    /// message.
    /// </summary>
    private async Task OnExportClick()
    {
        try
        {
            var opts = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            string exportPath;

            if (vViewMode == "list")
            {
                var (_, dataList) = await Task.Run(() =>
                    AnalysisDal.GetSalesCommissionList(vKeyword, vStartTime, vEndTime, 1, 999999, IsPromoterMode));

                var exportItems = JsonSerializer.Deserialize<List<SalesCommissionItem>>(JsonSerializer.Serialize(dataList), opts)
                    ?? new List<SalesCommissionItem>();

                exportPath = await Task.Run(() =>
                {
                    var timeStr = DateTime.Now.ToString("yyyyMMddHHmmss");
                    // A timestamp to the second keeps successive exports distinct. Promoter
                    // grouping adds a suffix to the name.
                    var fileName = $"销售提成{(IsPromoterMode ? "_按促销员" : "")}_{timeStr}.xlsx";
                    var tempPath = Path.Combine(Path.GetTempPath(), fileName);

                    if (IsPromoterMode)
                    {
                        // The promoter layout differs from the cashier layout only in the header
                        // names of the person and quantity columns. Numbering starts at 1 from the
                        // Select index.
                        var exportData = exportItems.Select((x, i) => new
                        {
                            序号 = i + 1,
                            促销员 = x.CashierName,
                            促销员数量 = x.SaleQty,
                            销售毛额 = x.SaleAmt,
                            退货金额 = x.ReturnAmt,
                            销售净额 = x.NetSaleAmt,
                            毛利 = x.GrossProfit,
                            提成金额 = x.CommissionAmt
                        }).ToList();
                        ExportToExcel(exportData, tempPath);
                    }
                    else
                    {
                        var exportData = exportItems.Select((x, i) => new
                        {
                            序号 = i + 1,
                            收银员 = x.CashierName,
                            销量 = x.SaleQty,
                            销售毛额 = x.SaleAmt,
                            退货金额 = x.ReturnAmt,
                            销售净额 = x.NetSaleAmt,
                            毛利 = x.GrossProfit,
                            提成金额 = x.CommissionAmt
                        }).ToList();
                        ExportToExcel(exportData, tempPath);
                    }
                    return tempPath;
                });
            }
            else
            {
                var (_, dataList) = await Task.Run(() =>
                    AnalysisDal.GetSalesCommissionDetailList(vDetailCashierId, vKeyword, vStartTime, vEndTime, 1, 999999, IsPromoterMode));

                var exportItems = JsonSerializer.Deserialize<List<SalesCommissionDetailItem>>(JsonSerializer.Serialize(dataList), opts)
                    ?? new List<SalesCommissionDetailItem>();

                exportPath = await Task.Run(() =>
                {
                    // Flags are written as yes/no text and times through FormatDateTime, so the
                    // sheet shows the same "-" for missing times as the grid.
                    var exportData = exportItems.Select(x => new
                    {
                        销售时间 = FormatDateTime(x.OrderTime),
                        销售单号 = x.OrderNo,
                        收银员 = x.CashierName,
                        商品编码 = x.GoodCode,
                        商品名称 = x.GoodName,
                        规格 = x.PackageSpec,
                        批号 = x.BatchNo,
                        拆零 = x.IsChaiLing ? "是" : "否",
                        退货 = x.IsReturned ? "是" : "否",
                        数量 = x.Quantity,
                        单价 = x.Price,
                        销售金额 = x.TotalAmt,
                        成本价 = x.CostPrice,
                        毛利 = x.GrossProfit,
                        提成金额 = x.CommissionAmt
                    }).ToList();

                    var timeStr = DateTime.Now.ToString("yyyyMMddHHmmss");
                    var fileName = $"销售提成明细_{timeStr}.xlsx";
                    var tempPath = Path.Combine(Path.GetTempPath(), fileName);
                    ExportToExcel(exportData, tempPath);
                    return tempPath;
                });
            }
            // The stream is disposed as soon as the download call completes.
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
    /// Writes a single-sheet workbook with one header row built from T's property names and one
    /// data row per item, starting at row 2. For example, the third item's second property lands in
    /// cell (4, 2). Every value is written as its ToString text, so numbers arrive in Excel as
    /// text, and a null value leaves the cell empty.
    /// </summary>
    private void ExportToExcel<T>(List<T> data, string filePath)
    {
        using var workbook = new ClosedXML.Excel.XLWorkbook();
        var sheet = workbook.Worksheets.Add("Sheet1");

        var properties = typeof(T).GetProperties();
        for (int c = 0; c < properties.Length; c++)
            sheet.Cell(1, c + 1).Value = properties[c].Name;

        for (int r = 0; r < data.Count; r++)
            for (int c = 0; c < properties.Length; c++)
            {
                var val = properties[c].GetValue(data[r]);
                sheet.Cell(r + 2, c + 1).Value = val?.ToString();
            }

        workbook.SaveAs(filePath);
    }

    /// <summary>
    /// Treats null and DateTime.MinValue both as "no time" and shows "-", otherwise formats to the
    /// minute, for example 09:05 as "HH:mm".
    /// </summary>
    private string FormatDateTime(DateTime? d) =>
        d.HasValue && d.Value > DateTime.MinValue ? d.Value.ToString("yyyy-MM-dd HH:mm") : "-";

    private Task OnPrint() => Task.CompletedTask;
}
