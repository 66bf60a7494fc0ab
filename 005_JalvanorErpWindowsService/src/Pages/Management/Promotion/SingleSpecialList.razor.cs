/*
 * Renders a paged list page of single-item special-price promotions and lets the user search, add,
 * view, edit and switch execution on or off. The render tree is built by hand in C#: a frame holds
 * a list layout whose search, button, table and pagination slots are filled by the Build* methods.
 * Those methods read the shared query fields and pager state, and the event handlers write them.
 * Every reload goes through BindingDataSource, which turns that state into a GetPromotionParam,
 * runs the DAL query on a worker thread and replaces TableData and the total count.
 */
using System.Linq.Expressions;
using AntDesign;
using BootstrapBlazor.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Promotion
{
    [Route("/management/promotion/single-special")]
    public class SingleSpecialList : ComponentBase
    {
        /// <summary>
        /// Injected services are set by the framework before OnInitializedAsync runs, so the
        /// null-forgiving defaults never stay null once the component is live.
        /// </summary>
        [Inject] private DateInitService DateInit { get; set; } = null!;
        [Inject] private ModelCreatorService ModelCreator { get; set; } = null!;
        [Inject] private PromotionDal PromotionDal { get; set; } = null!;
        [Inject] private AppMessageService Message { get; set; } = null!;
        [Inject] private NavigationManager Navigation { get; set; } = null!;

        /// <summary>
        /// Fed to the table's IsMultipleSelect on each render and flipped by the layout's
        /// OnSelectionModeChanged callback.
        /// </summary>
        private bool vMultiSelect = false;
        /// <summary>
        /// Two-way bound to the table's selection, and replaced by whatever list the table reports
        /// through SelectedRowsChanged.
        /// </summary>
        private List<PromotionMainDto> SelectedRows = new();
        private BootstrapBlazor.Components.Table<PromotionMainDto>? dgvList;
        /// <summary>
        /// True only while BindingDataSource is running; BuildTableContent draws the loading
        /// overlay while it is set.
        /// </summary>
        private bool Loading = false;

        // 查询条件绑定
        private DateTime? vStartTime;
        private DateTime? vEndTime;
        private string vKeyword = "";

        /// <summary>
        /// Holds only the current page returned by the DAL, because the table itself has pagination
        /// turned off.
        /// </summary>
        private List<PromotionMainDto> TableData = new();
        /// <summary>
        /// PageIndex is 1-based here; the serial-number column and GetPromotionParam both rely on
        /// this.
        /// </summary>
        private AppPagination vPagerInfo = new AppPagination
        {
            PageIndex = 1,
            PageSize = PagerInfo.DefaultListPageSize,
            Total = 0
        };

        /// <summary>
        /// Each RenderTreeBuilder sequence number is a fixed literal per call site, so the
        /// framework can diff renders; renumbering or reusing them inside one builder breaks that
        /// diffing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FrameContainer>(0);
            // The layout's four content slots are method groups cast to RenderFragment, so each
            // slot re-reads the current field values every time it renders.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
            {
                frame.AddMarkupContent(2, "<div class=\"page-title\">单商品特价</div>");
                frame.OpenComponent<ListPageLayout>(3);
                frame.AddAttribute(4, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => { vMultiSelect = v; }));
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
        /// Both the date picker's OnChanged and the search button call OnSearchClick, so changing
        /// the range queries at once and goes back to page 1.
        /// </summary>
        private void BuildSearchContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "display: flex; gap: 16px; flex-wrap: wrap; align-items: center;");
            builder.AddMarkupContent(2, "<span style=\"font-size: 12px; color: #333;\">查询时间</span>");

            builder.OpenComponent<DateRangePicker>(3);
            builder.AddAttribute(4, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
            builder.AddAttribute(5, "StartValue", vStartTime);
            builder.AddAttribute(6, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => { vStartTime = v; }));
            builder.AddAttribute(7, "EndValue", vEndTime);
            builder.AddAttribute(8, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => { vEndTime = v; }));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Input<string>>(9);
            builder.AddAttribute(10, "Placeholder", "请输入查询条件");
            builder.AddAttribute(11, "Style", "width:200px;");
            builder.AddAttribute(12, "Value", vKeyword);
            builder.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { vKeyword = v; }));
            // ValueExpression is passed alongside Value and ValueChanged because a hand-built
            // two-way binding needs the expression that the @bind syntax would normally supply.
            builder.AddAttribute(14, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Button>(15);
            builder.AddAttribute(16, "Type", "primary");
            builder.AddAttribute(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
            builder.AddAttribute(18, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(0, "查询")));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Button>(19);
            builder.AddAttribute(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(0, "重置")));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// The add button sits inside a PermView with Action "Add", so whether it appears is up to
        /// that component.
        /// </summary>
        private void BuildButtonContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "display: flex; justify-content: flex-start; gap: 8px;");
            builder.OpenComponent<PermView>(2);
            builder.AddAttribute(3, "Action", "Add");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(perm =>
            {
                perm.OpenComponent<AntDesign.Button>(0);
                perm.AddAttribute(1, "Type", "primary");
                perm.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
                perm.AddAttribute(3, "ChildContent", (RenderFragment)(b =>
                {
                    b.OpenComponent<AntDesign.Icon>(0);
                    b.AddAttribute(1, "Type", "plus");
                    b.CloseComponent();
                    b.AddMarkupContent(2, "新增");
                }));
                perm.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Paging, search and the toolbar are turned off on the table because this page does those
        /// itself; the table only shows TableData with virtual scrolling at a fixed 42px row
        /// height.
        /// </summary>
        private void BuildTableContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BootstrapBlazor.Components.Table<PromotionMainDto>>(0);
            builder.AddAttribute(1, "Items", (IEnumerable<PromotionMainDto>)TableData);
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
            builder.AddAttribute(12, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
            builder.AddAttribute(13, "RowHeight", 42f);
            builder.AddAttribute(14, "SelectedRows", SelectedRows);
            builder.AddAttribute(15, "SelectedRowsChanged", EventCallback.Factory.Create<List<PromotionMainDto>>(this, v => { SelectedRows = v; }));
            // The column fragment receives each row as context and rebuilds the full set of
            // columns for it through BuildColumns.
            builder.AddAttribute(16, "TableColumns", (RenderFragment<PromotionMainDto>)(context => columns => BuildColumns(columns, context)));
            builder.AddComponentReferenceCapture(17, r => dgvList = (BootstrapBlazor.Components.Table<PromotionMainDto>)r);
            builder.CloseComponent();

            // The overlay is added after the table, inside the same slot, so it is drawn on top of
            // the table while Loading is true.
            if (Loading)
            {
                builder.AddMarkupContent(18, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div><span>数据加载中...</span></div></div>");
            }
        }

        /// <summary>
        /// Every column passes a getter, a setter and an expression on the context row because
        /// TableColumn needs Field, FieldChanged and FieldExpression; the Template decides what is
        /// actually shown.
        /// </summary>
        private void BuildColumns(RenderTreeBuilder builder, PromotionMainDto context)
        {
            // The serial number counts across pages: with PageIndex 3, PageSize 20 and a row at
            // index 4 of TableData, it shows 4 + 1 + 2 × 20 = 45.
            AddColumn(builder, "序号", 60, context.Id, v => context.Id = v, () => context.Id,
                item => b => b.AddContent(0, TableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize),
                BootstrapBlazor.Components.Alignment.Center);
            AddColumn(builder, "促销活动单号", 200, context.OrderNo, v => context.OrderNo = v, () => context.OrderNo);
            AddColumn(builder, "促销活动名称", 170, context.PromotionName, v => context.PromotionName = v, () => context.PromotionName);
            AddColumn(builder, "制单人", 120, context.OperatorName, v => context.OperatorName = v, () => context.OperatorName);
            AddColumn(builder, "制单时间", 160, context.OrderTime, v => context.OrderTime = v, () => context.OrderTime,
                item => b => b.AddContent(0, item.Row.OrderTime.ToString("yyyy-MM-dd HH:mm:ss")));
            AddColumn(builder, "促销开始日期", 120, context.StartDate, v => context.StartDate = v, () => context.StartDate,
                item => b => b.AddContent(0, item.Row.StartDate.ToString("yyyy-MM-dd")));
            // When IsAllDate is set the end date is not shown and the "long-term" text takes its
            // place.
            AddColumn(builder, "促销结束日期", 120, context.EndDate, v => context.EndDate = v, () => context.EndDate,
                item => b => b.AddContent(0, item.Row.IsAllDate ? "长期有效" : item.Row.EndDate.ToString("yyyy-MM-dd")));
            // When IsAllTime is set, both timed columns show the "all day" text in place of the
            // stored time strings.
            AddColumn(builder, "定时促销开始时间", 140, context.StartTime, v => context.StartTime = v, () => context.StartTime,
                item => b => b.AddContent(0, item.Row.IsAllTime ? "全天" : item.Row.StartTime));
            AddColumn(builder, "定时促销结束时间", 140, context.EndTime, v => context.EndTime = v, () => context.EndTime,
                item => b => b.AddContent(0, item.Row.IsAllTime ? "全天" : item.Row.EndTime));
            // Each branch of the status tag uses its own sequence numbers (0 and 3) because the
            // two Tag components sit at different places in the fragment.
            AddColumn(builder, "执行状态", 100, context.IsExecute, v => context.IsExecute = v, () => context.IsExecute,
                item => b =>
                {
                    if (item.Row.IsExecute)
                    {
                        b.OpenComponent<AntDesign.Tag>(0);
                        b.AddAttribute(1, "Color", "green");
                        b.AddAttribute(2, "ChildContent", (RenderFragment)(t => t.AddMarkupContent(0, "执行中")));
                        b.CloseComponent();
                        return;
                    }
                    b.OpenComponent<AntDesign.Tag>(3);
                    b.AddAttribute(4, "Color", "default");
                    b.AddAttribute(5, "ChildContent", (RenderFragment)(t => t.AddMarkupContent(0, "未执行")));
                    b.CloseComponent();
                });
            AddColumn(builder, "每周促销日", 200, context.WeekPromotionDays, v => context.WeekPromotionDays = v, () => context.WeekPromotionDays);
            AddColumn(builder, "每月促销日", 200, context.MonthPromotionDays, v => context.MonthPromotionDays = v, () => context.MonthPromotionDays);
            AddColumn(builder, "操作", 170, context.Id, v => context.Id = v, () => context.Id,
                item => b => BuildActionButtons(b, item.Row), isFixed: true);
        }

        /// <summary>
        /// Details are always shown, while the edit and enable/disable links are each wrapped in a
        /// PermView with Action "Edit", so both depend on that same permission.
        /// </summary>
        private void BuildActionButtons(RenderTreeBuilder builder, PromotionMainDto row)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "action-btns");

            builder.OpenElement(2, "a");
            builder.AddAttribute(3, "class", "btn-action-detail");
            // Each lambda captures its own row, so a click acts on the row it was drawn for and
            // not on the selection.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDetailClick(row)));
            builder.AddMarkupContent(5, "详情");
            builder.CloseElement();

            builder.OpenComponent<PermView>(6);
            builder.AddAttribute(7, "Action", "Edit");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(perm =>
            {
                perm.OpenElement(0, "a");
                perm.AddAttribute(1, "class", "btn-action-edit");
                perm.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(row)));
                perm.AddMarkupContent(3, "编辑");
                perm.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<PermView>(9);
            builder.AddAttribute(10, "Action", "Edit");
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(perm =>
            {
                perm.OpenElement(0, "a");
                perm.AddAttribute(1, "class", "btn-action-edit");
                perm.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnToggleExecClick(row)));
                // The link text follows the current state: disable for a running promotion, enable
                // for a stopped one.
                perm.AddContent(3, row.IsExecute ? "禁用" : "启用");
                perm.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Generic over the column's field type so a single helper can build string, date and bool
        /// columns; Align, Fixed and Template are only written when given, which leaves the table's
        /// own defaults in place otherwise.
        /// </summary>
        private void AddColumn<TType>(RenderTreeBuilder builder, string text, int width, TType field, Action<TType> setField,
            Expression<Func<TType>> fieldExpression,
            RenderFragment<BootstrapBlazor.Components.TableColumnContext<PromotionMainDto, TType>>? template = null,
            BootstrapBlazor.Components.Alignment? align = null, bool isFixed = false)
        {
            builder.OpenComponent<BootstrapBlazor.Components.TableColumn<PromotionMainDto, TType>>(0);
            builder.AddAttribute(1, "Text", text);
            builder.AddAttribute(2, "Width", (int?)width);
            if (align.HasValue)
            {
                builder.AddAttribute(3, "Align", align.Value);
            }
            if (isFixed)
            {
                builder.AddAttribute(4, "Fixed", true);
            }
            builder.AddAttribute(5, "Field", field);
            builder.AddAttribute(6, "FieldChanged", EventCallback.Factory.Create<TType>(this, setField));
            builder.AddAttribute(7, "FieldExpression", fieldExpression);
            if (template != null)
            {
                builder.AddAttribute(8, "Template", template);
            }
            builder.CloseComponent();
        }

        /// <summary>
        /// Page index and size are written back into vPagerInfo through their changed callbacks,
        /// and OnPageChanged reloads, so BindingDataSource reads whatever values those callbacks
        /// have stored by then.
        /// </summary>
        private void BuildPaginationContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ListPagePagination>(0);
            builder.AddAttribute(1, "Total", vPagerInfo.Total);
            builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
            builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
            builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => { vPagerInfo.PageIndex = v; }));
            builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
            builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => { vPagerInfo.PageSize = v; }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The default date range is set before the first load, so the first query is never run
        /// with both dates mapped to DateTime.MinValue.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            vStartTime = DateInit.GetDefaultStart();
            vEndTime = DateInit.GetDefaultEnd();
            await BindingDataSource();
        }

        /// <summary>
        /// Loading is set first and cleared in finally, so the overlay is removed even when the
        /// query throws; Blazor renders at the first await of an event handler or
        /// OnInitializedAsync, which is when the overlay can appear.
        /// </summary>
        protected async Task BindingDataSource()
        {
            Loading = true;
            try
            {
                var param = ModelCreator.Create<GetPromotionParam>();
                param.PromotionType = PromotionType.单商品特价;
                // A null range bound is sent as DateTime.MinValue; how the DAL reads that value is
                // decided in PromotionDal.
                param.StartTime = vStartTime ?? DateTime.MinValue;
                param.EndTime = vEndTime ?? DateTime.MinValue;
                param.Keyword = vKeyword;
                param.PagerInfo = new PagerInfo
                {
                    PageIndex = vPagerInfo.PageIndex,
                    PageSize = vPagerInfo.PageSize
                };

                // The synchronous DAL call is run through Task.Run so the UI thread can render the
                // loading overlay while it runs.
                var result = await Task.Run(() => PromotionDal.GetPromotionsList(param));
                
                // A null result leaves an empty page and a total of 0 in place of the old data,
                // and the long total count is cast to int for the pager.
                TableData = result?.Values ?? new List<PromotionMainDto>();
                vPagerInfo.Total = (int)(result?.TotalCount ?? 0);
            }
            catch (Exception ex)
            {
                // Failures are shown as an error message and TableData keeps its previous
                // contents.
                await Message.Error($"加载失败: {ex.Message}");
            }
            finally
            {
                Loading = false;
            }
        }

        /// <summary>
        /// The page goes back to 1 before reloading, because new criteria may return fewer pages
        /// than the current index.
        /// </summary>
        private async Task OnSearchClick()
        {
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        /// <summary>
        /// Restores the same default range used on first load, clears the keyword and reloads from
        /// page 1.
        /// </summary>
        private async Task OnResetClick()
        {
            vStartTime = DateInit.GetDefaultStart();
            vEndTime = DateInit.GetDefaultEnd();
            vKeyword = "";
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        private void OnAddClick()
        {
            Navigation.NavigateTo("/management/promotion/single-special-edit");
        }

        /// <summary>
        /// The details page gets the order number as a query string, while the edit page takes it
        /// as a path segment.
        /// </summary>
        private void OnDetailClick(PromotionMainDto item)
        {
            Navigation.NavigateTo($"/management/promotion/single-special-detail?orderNo={item.OrderNo}");
        }

        private void OnEditClick(PromotionMainDto item)
        {
            // A running promotion cannot be edited from here; the user must disable it first with
            // the toggle link.
            if (item.IsExecute)
            {
                Message.Warning("该方案正在执行中，不允许编辑。如需修改请先禁用该方案。");
                return;
            }
            Navigation.NavigateTo($"/management/promotion/single-special-edit/{item.OrderNo}");
        }

        /// <summary>
        /// Sends the opposite of the row's current IsExecute for this order number and promotion
        /// type, then reloads the page so the status tag and link text show the stored state rather
        /// than the stale row.
        /// </summary>
        private async Task OnToggleExecClick(PromotionMainDto item)
        {
            try
            {
                // The status text is taken before the call, so it describes the action just
                // performed: disabling a running one, executing a stopped one.
                var status = item.IsExecute ? "禁用" : "执行";
                var execParam = ModelCreator.Create<SetPromotionExecStatusParam>();
                execParam.OrderNo = item.OrderNo;
                execParam.PromotionType = PromotionType.单商品特价;
                execParam.IsExecute = !item.IsExecute;

                await Task.Run(() => PromotionDal.ExecPromotion(execParam));
                await Message.Success($"已{status}");
                await BindingDataSource();
                StateHasChanged();
            }
            catch (Exception ex)
            {
                // If the DAL call throws, no reload happens and the row keeps showing its old
                // status.
                await Message.Error(ex.Message);
            }
        }

        private Task OnPrint()
        {
            return Task.CompletedTask;
        }
    }
}
