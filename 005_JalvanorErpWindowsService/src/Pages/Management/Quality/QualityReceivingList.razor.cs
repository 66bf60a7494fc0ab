/*
 * Shows a page of approved purchase receipt lines with their acceptance results, filtered by date
 * range, supplier and keyword. BuildRenderTree assembles the page from a shared list layout, and
 * its search, table and pagination fragments all read the component's filter and pager fields.
 * OnInitializedAsync sets the default date range, fills the supplier dropdown, and then runs the
 * first query. Search, reset and page changes write those fields and call BindingDataSource, which
 * fetches one page on a background thread and replaces tableData and the total count.
 */
using System.Linq.Expressions;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality;

/// <summary>
/// 收货及验收记录 - 采购入库单行列表（验收维度）
/// </summary>
[Route("/management/quality/receiving")]
public class QualityReceivingList : ComponentBase
{
    #region 依赖注入

    /// <summary>
    /// Supplies the default start and end of the date range, used both at first load and on reset.
    /// </summary>
    [Inject] DateInitService DateInit { get; set; } = null!;
    [Inject] ModelCreatorService ModelCreator { get; set; } = null!;
    [Inject] TradeBuyinDal TradeBuyinDal { get; set; } = null!;
    [Inject] SupplierDal SupplierDal { get; set; } = null!;
    [Inject] AppMessageService Message { get; set; } = null!;
    [Inject] NavigationManager Navigation { get; set; } = null!;

    #endregion

    #region 查询关键字

    /// <summary>
    /// Free-text filter; a blank or whitespace value is sent as no keyword.
    /// </summary>
    private string vKeyword = "";

    #endregion

    #region 私有字段

    /// <summary>
    /// Set by the layout's selection-mode toggle and passed to the table as IsMultipleSelect on the
    /// next render.
    /// </summary>
    private bool vMultiSelect;
    private Table<BuyinListDto>? dgvList;
    /// <summary>
    /// Holds only the current page's rows; the row-number column derives its numbers from positions
    /// in this list.
    /// </summary>
    private List<BuyinListDto> tableData = [];
    private List<BuyinListDto> SelectedRows = [];
    /// <summary>
    /// Shared by the pager and the query: the pager writes PageIndex and PageSize here, and
    /// BindingDataSource fills Total from the query result.
    /// </summary>
    private AppPagination vPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize,
        Total = 0
    };

    // 筛选条件
    private string? vSupplierId;
    /// <summary>
    /// Date range for the query; the end value is widened to the following midnight before it is
    /// sent.
    /// </summary>
    private DateTime? vStartTime;
    private DateTime? vEndTime;
    /// <summary>
    /// True while BindingDataSource runs, so the table fragment draws a loading overlay over the
    /// grid.
    /// </summary>
    private bool loading;
    #endregion

    #region 供货商下拉数据
    /// <summary>
    /// Starts empty and stays empty if the supplier query fails, leaving the dropdown with no
    /// options.
    /// </summary>
    private List<SupplierSelectItem> supplierList = new();

    /// <summary>
    /// Gives the dropdown a string Id, so the selected value can be passed straight through as the
    /// SupplierId filter.
    /// </summary>
    private class SupplierSelectItem
    {
        public string? Id { get; set; }
        public string? SupplierName { get; set; }
    }
    #endregion

    #region 页面布局

    /// <summary>
    /// Builds the page in code: a FrameContainer holds a ListPageLayout, whose search, table and
    /// pagination slots are filled by the three Build methods below.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
        {
            frame.AddMarkupContent(2, "<div class=\"page-title\">收货及验收记录</div>");
            frame.OpenComponent<ListPageLayout>(3);
            frame.AddAttribute(4, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
            frame.AddAttribute(5, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
            frame.AddAttribute(6, "SearchContent", (RenderFragment)BuildSearchContent);
            frame.AddAttribute(7, "TableContent", (RenderFragment)BuildTableContent);
            frame.AddAttribute(8, "PaginationContent", (RenderFragment)BuildPaginationContent);
            frame.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// 查询区域
    /// </summary>
    private void BuildSearchContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex gap-4 flex-wrap items-center");
        builder.AddMarkupContent(2, "<span class=\"flex items-center\" style=\"white-space:nowrap;\">查询时间</span>");

        builder.OpenComponent<DateRangePicker>(3);
        // Any date range change runs a new search from page 1, while the two value callbacks keep
        // vStartTime and vEndTime in step.
        builder.AddAttribute(4, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
        builder.AddAttribute(5, "StartValue", vStartTime);
        builder.AddAttribute(6, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vStartTime = v));
        builder.AddAttribute(7, "EndValue", vEndTime);
        builder.AddAttribute(8, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vEndTime = v));
        builder.CloseComponent();

        // LabelName and ValueName refer to SupplierSelectItem properties by string, so renaming
        // those properties also requires changing these strings.
        builder.OpenComponent<AntDesign.Select<string, SupplierSelectItem>>(10);
        builder.AddAttribute(11, "Placeholder", "供货商");
        builder.AddAttribute(12, "Style", "width: 220px;");
        builder.AddAttribute(13, "AllowClear", true);
        builder.AddAttribute(14, "ShowSearch", true);
        builder.AddAttribute(15, "DataSource", (IEnumerable<SupplierSelectItem>)supplierList);
        builder.AddAttribute(16, "LabelName", "SupplierName");
        builder.AddAttribute(17, "ValueName", "Id");
        builder.AddAttribute(18, "Value", vSupplierId);
        // Choosing or clearing a supplier only stores the value; the list is requeried only when
        // Search is clicked.
        builder.AddAttribute(19, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vSupplierId = v));
        builder.AddAttribute(20, "ValueExpression", (Expression<Func<string>>)(() => vSupplierId!));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Input<string>>(21);
        builder.AddAttribute(22, "Placeholder", "请输入查询条件");
        builder.AddAttribute(23, "Style", "width: 200px;");
        builder.AddAttribute(24, "Value", vKeyword);
        builder.AddAttribute(25, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vKeyword = v));
        builder.AddAttribute(26, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(27);
        builder.AddAttribute(28, "Type", "primary");
        builder.AddAttribute(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        builder.AddAttribute(30, "ChildContent", (RenderFragment)(content => content.AddContent(0, "查 询")));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(31);
        builder.AddAttribute(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
        builder.AddAttribute(33, "ChildContent", (RenderFragment)(content => content.AddContent(0, "重 置")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// 表格区域
    /// </summary>
    private void BuildTableContent(RenderTreeBuilder builder)
    {
        // Paging is turned off inside the table because ListPagePagination does it, so Items is
        // always just the current page.
        builder.OpenComponent<Table<BuyinListDto>>(0);
        builder.AddAttribute(1, "Items", (IEnumerable<BuyinListDto>)tableData);
        builder.AddAttribute(2, "IsBordered", true);
        builder.AddAttribute(3, "ShowEmpty", true);
        builder.AddAttribute(4, "EmptyText", "未查询到相关数据");
        builder.AddAttribute(5, "IsMultipleSelect", vMultiSelect);
        builder.AddAttribute(6, "ShowToolbar", false);
        builder.AddAttribute(7, "ShowSearch", false);
        builder.AddAttribute(8, "ShowExtendButtons", false);
        builder.AddAttribute(9, "ShowDefaultButtons", false);
        builder.AddAttribute(10, "IsPagination", false);
        builder.AddAttribute(11, "ClickToSelect", true);
        // Virtual scrolling works out row offsets from the fixed RowHeight, so the row height must
        // match the real rendered rows.
        builder.AddAttribute(12, "ScrollMode", ScrollMode.Virtual);
        builder.AddAttribute(13, "RowHeight", 42f);
        builder.AddAttribute(14, "SelectedRows", SelectedRows);
        builder.AddAttribute(15, "SelectedRowsChanged", EventCallback.Factory.Create<List<BuyinListDto>>(this, v => SelectedRows = v));
        // Builds the columns once for each row context through BuildColumns.
        builder.AddAttribute(16, "TableColumns", (RenderFragment<BuyinListDto>)(context => columns => BuildColumns(columns, context)));
        builder.AddComponentReferenceCapture(17, v => dgvList = (Table<BuyinListDto>)v);
        builder.CloseComponent();

        // The overlay follows the table in the tree, so it is drawn when the component renders
        // while BindingDataSource is awaiting the query.
        if (loading)
        {
            builder.AddMarkupContent(18, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div><span>数据加载中...</span></div></div>");
        }
    }

    /// <summary>
    /// 表格列
    /// </summary>
    private void BuildColumns(RenderTreeBuilder builder, BuyinListDto context)
    {
        // The row number adds the offset of earlier pages to the row's position on this page; for
        // example, the third row on page 3 with page size 20 gives 2 + 1 + 40 = 43.
        AddColumn(builder, 0, "序号", 60, Alignment.Center, context.Id, v => context.Id = v, () => context.Id,
            item => b => b.AddContent(0, tableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize));

        AddColumn(builder, 1, "商品类型", 118, null, context.GoodTypeName, v => context.GoodTypeName = v, () => context.GoodTypeName,
            item => b =>
            {
                // Each known goods type gets its own tag color, and any other value falls back to
                // the default color.
                var color = item.Row.GoodType switch
                {
                    GoodsType.Medicine => "blue",
                    GoodsType.MedicalDevice => "green",
                    GoodsType.HealthFood => "orange",
                    GoodsType.Cosmetic => "purple",
                    _ => "default"
                };
                b.OpenComponent<AntDesign.Tag>(0);
                b.AddAttribute(1, "Color", color);
                b.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, item.Row.GoodTypeName)));
                b.CloseComponent();
            });

        AddColumn(builder, 2, "商品编码", 122, null, context.GoodCode, v => context.GoodCode = v, () => context.GoodCode);
        AddColumn(builder, 3, "商品名称", 200, null, context.GoodName, v => context.GoodName = v, () => context.GoodName);
        AddColumn(builder, 4, "生产厂家", 259, null, context.Factory, v => context.Factory = v, () => context.Factory);
        AddColumn(builder, 5, "供货商", 205, null, context.SupplierName, v => context.SupplierName = v, () => context.SupplierName);
        AddColumn(builder, 6, "商品数量", 90, Alignment.Right, context.Quantity, v => context.Quantity = v, () => context.Quantity);
        AddColumn(builder, 7, "单位", 94, null, context.GoodsUnit, v => context.GoodsUnit = v, () => context.GoodsUnit);
        AddColumn(builder, 8, "批号", 150, null, context.BatchNo, v => context.BatchNo = v, () => context.BatchNo);

        // The N2 format shows two decimals with group separators in the current culture, so 1234.5
        // displays as 1,234.50 under an English culture.
        AddColumn(builder, 9, "价格", 103, null, context.Price, v => context.Price = v, () => context.Price,
            item => b => b.AddContent(0, item.Row.Price.ToString("N2")));

        AddColumn(builder, 10, "合计金额", 101, null, context.TotalAmt, v => context.TotalAmt = v, () => context.TotalAmt,
            item => b => b.AddContent(0, item.Row.TotalAmt.ToString("N2")));

        AddColumn(builder, 11, "订单时间", 170, Alignment.Center, context.OrderTime, v => context.OrderTime = v, () => context.OrderTime,
            item => b => b.AddContent(0, item.Row.OrderTime.ToString("yyyy-MM-dd HH:mm:ss")));

        AddColumn(builder, 12, "规格", 228, null, context.PackageSpec, v => context.PackageSpec = v, () => context.PackageSpec);
        AddColumn(builder, 13, "批准文号", 158, null, context.Aprvno, v => context.Aprvno = v, () => context.Aprvno);
        AddColumn(builder, 14, "外观质量", 120, null, context.FaceCase, v => context.FaceCase = v, () => context.FaceCase);
        AddColumn(builder, 15, "包装质量", 120, null, context.PackCase, v => context.PackCase = v, () => context.PackCase);

        AddColumn(builder, 16, "验收结论", 120, null, context.VerifyRst, v => context.VerifyRst = v, () => context.VerifyRst,
            item => b =>
            {
                // A result of exactly "合格" is green, any other non-empty result is red, and a null
                // or empty result gets the default color with empty text.
                var color = item.Row.VerifyRst == "合格" ? "green" : !string.IsNullOrEmpty(item.Row.VerifyRst) ? "red" : "default";
                b.OpenComponent<AntDesign.Tag>(0);
                b.AddAttribute(1, "Color", color);
                b.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, item.Row.VerifyRst ?? "")));
                b.CloseComponent();
            });

        AddColumn(builder, 17, "不合格原因", 120, null, context.UnqlfRsn, v => context.UnqlfRsn = v, () => context.UnqlfRsn);
        AddColumn(builder, 18, "不合格处理措施", 120, null, context.QltyCase, v => context.QltyCase = v, () => context.QltyCase);

        // Shows only the date part of MftDate.
        AddColumn(builder, 19, "验收日期", 120, null, context.MftDate, v => context.MftDate = v, () => context.MftDate,
            item => b => b.AddContent(0, item.Row.MftDate.ToString("yyyy-MM-dd")));

        AddColumn(builder, 20, "验收合格数量", 120, Alignment.Right, context.QualifiedQuantity, v => context.QualifiedQuantity = v, () => context.QualifiedQuantity);
    }

    /// <summary>
    /// 添加表格列
    /// </summary>
    private void AddColumn<TValue>(RenderTreeBuilder builder, int sequence, string text, int width, Alignment? align,
        TValue value, Action<TValue> setter, Expression<Func<TValue>> expression,
        RenderFragment<TableColumnContext<BuyinListDto, TValue>>? template = null)
    {
        // The column's own sequence comes from the caller, while attributes use fixed numbers 1 to
        // 7; they stay in ascending order even when Align or Template is left out.
        builder.OpenComponent<TableColumn<BuyinListDto, TValue>>(sequence);
        builder.AddAttribute(1, "Text", text);
        builder.AddAttribute(2, "Width", (int?)width);
        if (align.HasValue)
        {
            builder.AddAttribute(3, "Align", align);
        }
        builder.AddAttribute(4, "Field", value);
        // Binds the column the way two-way binding does, combining the row's value, a setter that
        // writes back into the row, and an expression that names the field.
        builder.AddAttribute(5, "FieldChanged", EventCallback.Factory.Create(this, setter));
        builder.AddAttribute(6, "FieldExpression", expression);
        if (template != null)
        {
            builder.AddAttribute(7, "Template", template);
        }
        builder.CloseComponent();
    }

    /// <summary>
    /// 分页区域
    /// </summary>
    private void BuildPaginationContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ListPagePagination>(0);
        builder.AddAttribute(1, "Total", vPagerInfo.Total);
        // Page and size changes are written back into vPagerInfo through the Changed callbacks,
        // and OnPageChanged reloads using those values.
        builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
        builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
        builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageIndex = v));
        builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
        builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageSize = v));
        builder.CloseComponent();
    }

    #endregion

    #region 生命周期

    /// <summary>
    /// The supplier list is awaited before the first data query, so both load one after the other
    /// rather than in parallel.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();

        await LoadSupplierList();
        await BindingDataSource();
    }

    #endregion

    #region 数据加载

    /// <summary>
    /// 加载供货商列表（供查询下拉用）
    /// </summary>
    private async Task LoadSupplierList()
    {
        try
        {
            var param = ModelCreator.Create<GetSupplierParam>();
            // Asks for one page of up to 9999 suppliers so the whole dropdown is filled in a
            // single call; suppliers beyond that count are not loaded.
            param.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 9999 };
            // Runs the synchronous DAL call on a thread-pool thread so the render thread is not
            // blocked while it waits.
            var data = await Task.Run(() => SupplierDal.GetSupplierList(param));
            // If the result or its Values is null, the dropdown gets an empty list; otherwise each
            // Id is converted to a string to match the Select's value type.
            supplierList = data?.Values?.Select(s => new SupplierSelectItem
            {
                Id = s.Id.ToString(),
                SupplierName = s.SupplierName
            }).ToList() ?? new List<SupplierSelectItem>();
        }
        catch { /* 供货商列表加载失败不影响主流程 */ }
    }

    /// <summary>
    /// 绑定数据源
    /// </summary>
    private async Task BindingDataSource()
    {
        try
        {
            loading = true;
            var param = ModelCreator.Create<GetBuyinDetailListParam>();
            // Only receipts with approved audit status are listed.
            param.AuditStatus = AuditStatus.Approved;
            param.Keyword = string.IsNullOrWhiteSpace(vKeyword) ? null : vKeyword;
            param.SupplierId = string.IsNullOrWhiteSpace(vSupplierId) ? null : vSupplierId;
            param.StartTime = vStartTime;
            // Truncating to the date and adding a day moves the end bound to midnight at the start
            // of the next day, so records later on the chosen end day fall before it.
            param.EndTime = vEndTime?.Date.AddDays(1);
            param.PagerInfo = new()
            {
                PageIndex = vPagerInfo.PageIndex,
                PageSize = vPagerInfo.PageSize
            };

            var data = await Task.Run(() =>
                TradeBuyinDal.GetBuyinDetailList(param));
            // A null result gives an empty page and a total of zero; if the call throws, the
            // previous rows and total stay as they were.
            tableData = data?.Values ?? new();
            vPagerInfo.Total = (int)(data?.TotalCount ?? 0);
        }
        catch (Exception ex)
        {
            // The failure is shown to the user instead of being rethrown, so the page stays
            // usable.
            await Message.Error($"加载失败: {ex.Message}");
        }
        finally
        {
            // Cleared in finally so the overlay goes away after a failure as well.
            loading = false;
        }
    }

    /// <summary>
    /// 查询事件
    /// </summary>
    private async Task OnSearchClick()
    {
        // Goes back to the first page because the new filters may return fewer pages than the
        // current page index.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// 重置事件
    /// </summary>
    private async Task OnResetClick()
    {
        // Restores the same defaults that OnInitializedAsync sets, apart from the supplier list,
        // which is not reloaded, and then queries page 1.
        vKeyword = "";
        vSupplierId = null;
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    #endregion

    #region 工具栏事件

    private Task OnPrint() { return Task.CompletedTask; }

    #endregion
}
