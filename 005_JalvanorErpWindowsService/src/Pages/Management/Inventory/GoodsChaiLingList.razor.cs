/*
 * Renders a page listing GoodsChaiLingHistoryEntity records, with a date range and a keyword
 * filter, server-side paging and a read-only detail dialog. OnInitializedAsync sets the default
 * dates and then calls BindingDataSource, the single loader. That loader runs
 * GoodsChaiLingBll.GetChaiLingList off the UI thread and replaces TableData and vPagerInfo.Total.
 * Search and reset set PageIndex back to 1 before they reload, while the pager reloads with the
 * index and size it has written back. Clicking an order number stores that row in CurrentDetail
 * and opens the modal. BuildRenderTree draws everything from the shared fields, so each handler
 * only changes fields and lets Blazor re-render.
 */
#pragma warning disable 1591

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Inventory
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using System.Linq.Expressions;
    using Jalvanor.Erp;
    using Jalvanor.Erp.Windows.Service;
    using Jalvanor.Erp.Windows.Service.Shared;
    using Jalvanor.Erp.Windows.Service.Services;
    using System.Net.Http;
    using Microsoft.AspNetCore.Components.Authorization;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.JSInterop;
    using Jalvanor.Erp.Windows.Service;
    using Jalvanor.Erp.Windows.Service.Shared;
    using BootstrapBlazor.Components;
    using Jalvanor.Erp.Blls;
    using Jalvanor.Erp.Models.Entites;
    using Jalvanor.Erp.Models;

    /// <summary>
    /// The add button's handler navigates to a separate edit route, so new records are created on
    /// another page and not in this list.
    /// </summary>
    [Microsoft.AspNetCore.Components.RouteAttribute("/management/inventory/chailing")]
    public class GoodsChaiLingList : ComponentBase
    {
        #region 注入服务
        /// <summary>
        /// Supplies the default start and end dates for both initialisation and reset, so the two
        /// always start from the same range.
        /// </summary>
        [Inject] private DateInitService DateInit { get; set; } = null!;
        [Inject] private NavigationManager Navigation { get; set; } = null!;
        [Inject] private AppMessageService Message { get; set; } = null!;
        /// <summary>
        /// GetChaiLingList returns a tuple of the page's rows and the total count, and it is called
        /// synchronously inside Task.Run.
        /// </summary>
        [Inject] private GoodsChaiLingBll GoodsChaiLingBll { get; set; } = null!;
        #endregion

        #region 局部变量
        /// <summary>
        /// Holds only the current page, and each successful load replaces it whole. The
        /// serial-number column depends on a row's position in this list.
        /// </summary>
        private List<GoodsChaiLingHistoryEntity> TableData = new();
        /// <summary>
        /// PageIndex is 1-based and Total comes from the last successful query. The pager writes
        /// its index and size back into this same object.
        /// </summary>
        private AppPagination vPagerInfo = new()
        {
            PageIndex = 1,
            PageSize = PagerInfo.DefaultListPageSize,
            Total = 0
        };
        /// <summary>
        /// Set by ListPageLayout's selection-mode event and passed to the table as IsMultipleSelect
        /// on the next render.
        /// </summary>
        private bool vMultiSelect = false;
        /// <summary>
        /// Two-way bound with the table; the table's new list replaces this one whenever the
        /// selection changes.
        /// </summary>
        private List<GoodsChaiLingHistoryEntity> SelectedRows = new();
        private object? selectedItem = null;
        #endregion

        #region 查询条件
        /// <summary>
        /// True only while BindingDataSource is awaiting the query; it decides whether the loading
        /// overlay markup is emitted.
        /// </summary>
        private bool Loading = false;
        /// <summary>
        /// When this is null, BindingDataSource sends an empty string to the query.
        /// </summary>
        private string? vKeyword;
        private DateTime? vStartDate;
        private DateTime? vEndDate;
        #endregion

        #region 页面布局
        /// <summary>
        /// Sequence numbers are fixed literals at each call site, so Blazor's diff matches the same
        /// frames on every render. The helpers take a base number and add offsets to it. The list
        /// frame and the detail modal are siblings at the top level.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FrameContainer>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
            {
                frame.AddMarkupContent(2, "<div class=\"page-title\">商品拆零</div>\r\n    ");
                frame.OpenComponent<ListPageLayout>(3);
                frame.AddAttribute(4, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
                frame.AddAttribute(5, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
                frame.AddAttribute(6, "SearchContent", (RenderFragment)(search =>
                {
                    search.OpenElement(7, "div");
                    search.AddAttribute(8, "class", "flex gap-4 flex-wrap items-center");
                    search.OpenElement(9, "div");
                    search.AddAttribute(10, "class", "flex items-center gap-2");
                    search.AddMarkupContent(11, "<span class=\"text-sm text-slate-600\">查询时间:</span>");
                    // Any change raised through OnChanged goes to OnSearchClick, which reloads
                    // from page 1 with whatever vStartDate and vEndDate hold at that moment.
                    search.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.Components.DateRangePicker>(12);
                    search.AddAttribute(13, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
                    search.AddAttribute(14, "StartValue", vStartDate);
                    search.AddAttribute(15, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vStartDate = v));
                    search.AddAttribute(16, "EndValue", vEndDate);
                    search.AddAttribute(17, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vEndDate = v));
                    search.CloseComponent();
                    search.CloseElement();

                    // Typing only updates vKeyword, and no query runs until the query button is
                    // clicked. The null-forgiving operator satisfies the non-nullable expression
                    // type.
                    search.OpenComponent<AntDesign.Input<string>>(18);
                    search.AddAttribute(19, "Placeholder", "请输入查询条件");
                    search.AddAttribute(20, "Style", "width: 200px;");
                    search.AddAttribute(21, "Value", vKeyword);
                    search.AddAttribute(22, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vKeyword = v));
                    search.AddAttribute(23, "ValueExpression", (Expression<Func<string>>)(() => vKeyword!));
                    search.CloseComponent();

                    search.OpenComponent<AntDesign.Button>(24);
                    search.AddAttribute(25, "Type", "primary");
                    search.AddAttribute(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
                    search.AddAttribute(27, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(28, "查询")));
                    search.CloseComponent();

                    search.OpenComponent<AntDesign.Button>(29);
                    search.AddAttribute(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
                    search.AddAttribute(31, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(32, "重置")));
                    search.CloseComponent();
                    search.CloseElement();
                }));
                frame.AddAttribute(33, "ButtonContent", (RenderFragment)(buttons =>
                {
                    // The add button is passed as PermView's child content with Action set to
                    // "Add".
                    buttons.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.Components.PermView>(34);
                    buttons.AddAttribute(35, "Action", "Add");
                    buttons.AddAttribute(36, "ChildContent", (RenderFragment)(perm =>
                    {
                        perm.OpenComponent<AntDesign.Button>(37);
                        perm.AddAttribute(38, "Type", "primary");
                        perm.AddAttribute(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
                        perm.AddAttribute(40, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(41, "新增拆零")));
                        perm.CloseComponent();
                    }));
                    buttons.CloseComponent();
                }));
                frame.AddAttribute(42, "TableContent", (RenderFragment)(table =>
                {
                    // The table's own pagination, toolbar, search and buttons are switched off.
                    // Paging is handled by the server query and ListPagePagination, and virtual
                    // scrolling uses a fixed 42-pixel row height.
                    table.OpenComponent<Table<GoodsChaiLingHistoryEntity>>(43);
                    table.AddAttribute(44, "Items", (IEnumerable<GoodsChaiLingHistoryEntity>)TableData);
                    table.AddAttribute(45, "IsBordered", true);
                    table.AddAttribute(46, "ShowEmpty", true);
                    table.AddAttribute(47, "EmptyText", "未查询到相关数据");
                    table.AddAttribute(48, "IsMultipleSelect", vMultiSelect);
                    table.AddAttribute(49, "ShowToolbar", false);
                    table.AddAttribute(50, "ShowSearch", false);
                    table.AddAttribute(51, "ShowExtendButtons", false);
                    table.AddAttribute(52, "ShowDefaultButtons", false);
                    table.AddAttribute(53, "IsPagination", false);
                    table.AddAttribute(54, "ClickToSelect", true);
                    table.AddAttribute(55, "ScrollMode", ScrollMode.Virtual);
                    table.AddAttribute(56, "RowHeight", 42f);
                    table.AddAttribute(57, "SelectedRows", SelectedRows);
                    table.AddAttribute(58, "SelectedRowsChanged", EventCallback.Factory.Create<List<GoodsChaiLingHistoryEntity>>(this, v => SelectedRows = v));
                    table.AddAttribute(59, "TableColumns", (RenderFragment<GoodsChaiLingHistoryEntity>)(context => columns =>
                    {
                        // The column is bound to Id, but the cell shows a running number: the
                        // row's index in TableData plus 1, plus the rows on earlier pages. For
                        // example, on page 3 with a page size of 20, the third row gives 2 + 1 +
                        // 40 = 43.
                        AddTableColumn<Guid>(columns, 100, "序号", 60, Alignment.Center,
                            context.Id, v => context.Id = v, () => context.Id,
                            item => cell => cell.AddContent(0, TableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize));

                        // The order number is drawn as a link whose click passes this row to
                        // OnViewClick, which opens the detail modal.
                        AddTableColumn<string>(columns, 110, "拆零单号", 200, null,
                            context.OrderNo, v => context.OrderNo = v, () => context.OrderNo,
                            item => cell =>
                            {
                                cell.OpenElement(0, "a");
                                cell.AddAttribute(1, "class", "btn-action-detail cell-order-no");
                                cell.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnViewClick(item.Row)));
                                cell.AddContent(3, item.Row.OrderNo);
                                cell.CloseElement();
                            });

                        AddTableColumn<string>(columns, 120, "商品编码", 160, null,
                            context.GoodCode, v => context.GoodCode = v, () => context.GoodCode,
                            item => cell => AddCellSpan(cell, "cell-good-code", item.Row.GoodCode));

                        AddTableColumn<string>(columns, 130, "商品名称", 200, null,
                            context.GoodName, v => context.GoodName = v, () => context.GoodName,
                            item => cell => AddCellSpan(cell, "cell-goods-name", item.Row.GoodName ?? "-"));

                        // DateTime.MinValue is treated as "no date" and shown as "-". The list
                        // shows only the date, while the detail dialog also shows the time.
                        AddTableColumn<DateTime>(columns, 140, "拆零时间", 120, null,
                            context.OrderTime, v => context.OrderTime = v, () => context.OrderTime,
                            item => cell => AddCellSpan(cell, "cell-datetime", item.Row.OrderTime == DateTime.MinValue ? "-" : item.Row.OrderTime.ToString("yyyy-MM-dd")));

                        AddTableColumn<string>(columns, 150, "操作员", 170, null,
                            context.OperatorName, v => context.OperatorName = v, () => context.OperatorName,
                            item => cell => AddCellSpan(cell, "cell-person", item.Row.OperatorName ?? "-"));

                        AddTableColumn<string>(columns, 160, "复核员", 170, null,
                            context.CheckerName, v => context.CheckerName = v, () => context.CheckerName,
                            item => cell => AddCellSpan(cell, "cell-person", item.Row.CheckerName ?? "-"));

                        // Blank or whitespace batch numbers render a muted dash. The else branch
                        // uses sequence 3 so it does not collide with the 0–2 used by AddCellSpan.
                        AddTableColumn<string>(columns, 170, "批号", 160, null,
                            context.BatchNo, v => context.BatchNo = v, () => context.BatchNo,
                            item => cell =>
                            {
                                if (!string.IsNullOrWhiteSpace(item.Row.BatchNo))
                                {
                                    AddCellSpan(cell, "cell-batch-no", item.Row.BatchNo);
                                }
                                else
                                {
                                    cell.AddMarkupContent(3, "<span class=\"cell-muted\">-</span>");
                                }
                            });

                        AddTableColumn<string>(columns, 180, "生产厂家", 260, null,
                            context.Factory, v => context.Factory = v, () => context.Factory,
                            item => cell => AddCellSpan(cell, "cell-factory", item.Row.Factory ?? "-"));

                        AddTableColumn<string>(columns, 190, "包装规格", 200, null,
                            context.PackageSpec, v => context.PackageSpec = v, () => context.PackageSpec,
                            item => cell => AddCellSpan(cell, "cell-spec", item.Row.PackageSpec ?? "-"));

                        // A minus sign is always prefixed and F4 adds four decimals, so a stored
                        // 12 displays as "-12.0000"; the next column does the same with a plus
                        // sign.
                        AddTableColumn<int>(columns, 200, "整包装减少数量", 150, Alignment.Center,
                            context.Quantity, v => context.Quantity = v, () => context.Quantity,
                            item => cell => AddCellSpan(cell, "cell-qty-neg", "-" + item.Row.Quantity.ToString("F4")));

                        AddTableColumn<int>(columns, 210, "拆零增加数量", 142, Alignment.Center,
                            context.ChaiLingQuantity, v => context.ChaiLingQuantity = v, () => context.ChaiLingQuantity,
                            item => cell => AddCellSpan(cell, "cell-qty-pos", "+" + item.Row.ChaiLingQuantity.ToString("F4")));
                    }));
                    // Stores the rendered table instance in DgvList after each render.
                    table.AddComponentReferenceCapture(60, reference => DgvList = (Table<GoodsChaiLingHistoryEntity>)reference);
                    table.CloseComponent();
                    // The overlay is emitted after the table in the same fragment. Because a
                    // Blazor event handler or OnInitializedAsync re-renders when it first yields,
                    // the overlay is visible while the Task.Run await is pending.
                    if (Loading)
                    {
                        table.AddMarkupContent(61, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                    <span>数据加载中...</span></div></div>");
                    }
                }));
                frame.AddAttribute(62, "PaginationContent", (RenderFragment)(pager =>
                {
                    pager.OpenComponent<ListPagePagination>(63);
                    pager.AddAttribute(64, "Total", vPagerInfo.Total);
                    // Page changes call BindingDataSource directly without resetting the index.
                    // The query uses the PageIndex and PageSize that the two Changed callbacks
                    // below store in vPagerInfo.
                    pager.AddAttribute(65, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
                    pager.AddAttribute(66, "PageIndex", vPagerInfo.PageIndex);
                    pager.AddAttribute(67, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageIndex = v));
                    pager.AddAttribute(68, "PageSize", vPagerInfo.PageSize);
                    pager.AddAttribute(69, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageSize = v));
                    pager.CloseComponent();
                }));
                frame.CloseComponent();
            }));
            builder.CloseComponent();

            // Concatenating a null string gives an empty string, so with no CurrentDetail the
            // title ends in "- ".
            builder.OpenComponent<AntDesign.Modal>(70);
            builder.AddAttribute(71, "Title", "拆零详情 - " + CurrentDetail?.OrderNo);
            builder.AddAttribute(72, "Visible", DetailVisible);
            // Cancelling only hides the dialog; CurrentDetail keeps its row until another order
            // number is clicked.
            builder.AddAttribute(73, "OnCancel", EventCallback.Factory.Create<MouseEventArgs>(this, () => DetailVisible = false));
            builder.AddAttribute(74, "Footer", (OneOf.OneOf<string, RenderFragment>?)null);
            builder.AddAttribute(75, "Width", (OneOf.OneOf<string, double>)640d);
            builder.AddAttribute(76, "ChildContent", (RenderFragment)(detail =>
            {
                // The body renders only after a row has been chosen. Each AddDetailItem call uses
                // its base sequence through base+7, so bases spaced 10 apart never overlap.
                if (CurrentDetail != null)
                {
                    detail.OpenElement(77, "div");
                    detail.AddAttribute(78, "style", "display: grid; grid-template-columns: repeat(2, 1fr); gap: 10px; padding: 16px; background: #fafafa; border-radius: 8px; font-size: 13px;");
                    AddDetailItem(detail, 300, "拆零单号：", CurrentDetail.OrderNo, "cell-order-no-plain");
                    AddDetailItem(detail, 310, "拆零时间：", CurrentDetail.OrderTime == DateTime.MinValue ? "-" : CurrentDetail.OrderTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    AddDetailItem(detail, 320, "商品编码：", CurrentDetail.GoodCode);
                    AddDetailItem(detail, 330, "商品名称：", string.IsNullOrEmpty(CurrentDetail.GoodName) ? "-" : CurrentDetail.GoodName, "cell-goods-name");
                    AddDetailItem(detail, 340, "批号：", string.IsNullOrWhiteSpace(CurrentDetail.BatchNo) ? "-" : CurrentDetail.BatchNo);
                    AddDetailItem(detail, 350, "包装规格：", string.IsNullOrEmpty(CurrentDetail.PackageSpec) ? "-" : CurrentDetail.PackageSpec);
                    // Passing true for fullRow makes the item span both columns of the two-column
                    // grid, which suits long values.
                    AddDetailItem(detail, 360, "生产厂家：", string.IsNullOrEmpty(CurrentDetail.Factory) ? "-" : CurrentDetail.Factory, null, true);
                    AddDetailItem(detail, 370, "整包装减少数量：", "-" + CurrentDetail.Quantity.ToString("F4"), "cell-qty-neg");
                    AddDetailItem(detail, 380, "拆零增加数量：", "+" + CurrentDetail.ChaiLingQuantity.ToString("F4"), "cell-qty-pos");
                    AddDetailItem(detail, 390, "操作员：", string.IsNullOrEmpty(CurrentDetail.OperatorName) ? "-" : CurrentDetail.OperatorName);
                    AddDetailItem(detail, 400, "复核员：", string.IsNullOrEmpty(CurrentDetail.CheckerName) ? "-" : CurrentDetail.CheckerName);
                    AddDetailItem(detail, 410, "备注：", string.IsNullOrWhiteSpace(CurrentDetail.Remark) ? "-" : CurrentDetail.Remark, null, true);
                    detail.CloseElement();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Adds one TableColumn using sequence numbers from the base to base+7. The call sites step
        /// bases by 10, keeping each column's range separate. When align is null, the Align
        /// attribute is left out entirely, leaving the column's own default.
        /// </summary>
        private void AddTableColumn<TType>(RenderTreeBuilder builder, int sequence, string text, int width, Alignment? align,
            TType field, Action<TType> setField, Expression<Func<TType>> fieldExpression,
            RenderFragment<TableColumnContext<GoodsChaiLingHistoryEntity, TType>> template)
        {
            builder.OpenComponent<TableColumn<GoodsChaiLingHistoryEntity, TType>>(sequence);
            builder.AddAttribute(sequence + 1, "Text", text);
            builder.AddAttribute(sequence + 2, "Width", (int?)width);
            if (align != null)
            {
                // Offset 3 is reserved for Align, so the other offsets stay fixed whether or not
                // it is added.
                builder.AddAttribute(sequence + 3, "Align", align);
            }
            builder.AddAttribute(sequence + 4, "Field", field);
            builder.AddAttribute(sequence + 5, "FieldChanged", EventCallback.Factory.Create<TType>(this, setField));
            builder.AddAttribute(sequence + 6, "FieldExpression", fieldExpression);
            builder.AddAttribute(sequence + 7, "Template", template);
            builder.CloseComponent();
        }

        /// <summary>
        /// Uses fixed sequences 0–2, which is valid because each cell template is its own
        /// RenderFragment with a separate frame range.
        /// </summary>
        private static void AddCellSpan(RenderTreeBuilder builder, string cssClass, string? value)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", cssClass);
            builder.AddContent(2, value);
            builder.CloseElement();
        }

        /// <summary>
        /// Renders a label span and a value span inside a div. A null style or class value makes
        /// Blazor omit that attribute, so ordinary items and items with no valueClass render
        /// without extra attributes.
        /// </summary>
        private static void AddDetailItem(RenderTreeBuilder builder, int sequence, string label, string? value, string? valueClass = null, bool fullRow = false)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "style", fullRow ? "grid-column:1/3;" : null);
            builder.OpenElement(sequence + 2, "span");
            builder.AddAttribute(sequence + 3, "style", "color:#999;");
            builder.AddContent(sequence + 4, label);
            builder.CloseElement();
            builder.OpenElement(sequence + 5, "span");
            builder.AddAttribute(sequence + 6, "class", valueClass);
            builder.AddContent(sequence + 7, value);
            builder.CloseElement();
            builder.CloseElement();
        }
        #endregion

        #region 查询方法
        /// <summary>
        /// Sets the default date range before the first load, so the initial page is already
        /// filtered the same way a reset would filter it.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            vStartDate = DateInit.GetDefaultStart();
            vEndDate = DateInit.GetDefaultEnd();
            await BindingDataSource();
        }

        /// <summary>
        /// Runs the synchronous query on the thread pool so the render thread is not blocked. A
        /// null list becomes an empty one. On an exception, TableData and Total keep their previous
        /// values and only an error message is shown. The finally block always clears Loading, and
        /// the caller's post-handler render then removes the overlay.
        /// </summary>
        private async Task BindingDataSource()
        {
            Loading = true;
            try
            {
                var (list, total) = await Task.Run(() => GoodsChaiLingBll.GetChaiLingList(
                    vKeyword ?? "", vStartDate, vEndDate,
                    vPagerInfo.PageIndex, vPagerInfo.PageSize));

                TableData = list ?? new();
                // Narrows the returned total to int for the pager.
                vPagerInfo.Total = (int)total;
            }
            catch (Exception ex)
            {
                await Message.Error("加载拆零记录失败: " + ex.Message);
            }
            finally
            {
                Loading = false;
            }
        }

        /// <summary>
        /// Going back to page 1 stops a narrower filter from leaving the view on a page past the
        /// new total.
        /// </summary>
        private async Task OnSearchClick()
        {
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        /// <summary>
        /// Restores the same default state as initialisation: no keyword, the default dates and
        /// page 1. It then reloads.
        /// </summary>
        private async Task OnResetClick()
        {
            vKeyword = null;
            vStartDate = DateInit.GetDefaultStart();
            vEndDate = DateInit.GetDefaultEnd();
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }
        #endregion

        #region 按钮事件
        private void OnAddClick()
        {
            // Navigates client-side without a full reload and without replacing the current
            // history entry, so Back returns to this list.
            Navigation.NavigateTo("/management/inventory/chailing-edit", false, false);
        }

        private Task OnPrint() => Task.CompletedTask;

        /// <summary>
        /// Keeps a reference to the clicked row; reloading TableData does not clear it.
        /// </summary>
        private GoodsChaiLingHistoryEntity? CurrentDetail;
        private bool DetailVisible;

        /// <summary>
        /// Sets both the row and the visibility flag; the re-render after the click shows the
        /// filled dialog.
        /// </summary>
        private void OnViewClick(GoodsChaiLingHistoryEntity item)
        {
            CurrentDetail = item;
            DetailVisible = true;
        }
        #endregion

        private Table<GoodsChaiLingHistoryEntity>? DgvList;
    }
}
