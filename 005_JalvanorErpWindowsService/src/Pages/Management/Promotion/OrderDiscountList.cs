/*
 * Lists order-discount promotions on a Blazor page whose markup is built by hand with
 * RenderTreeBuilder. OnInitializedAsync sets a default date range and calls BindingDataSource,
 * which sends the filters and page to PromotionDal on a background thread. The result replaces
 * tableData and the pager total. Search, reset, date change and page change all go through
 * BindingDataSource, and search and reset first return to page 1. Row actions go to the detail or
 * edit routes, or flip a promotion's execute status and reload. The render fragments read the
 * shared filter fields, vPagerInfo, tableData and loading at each render.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Promotion
{
    /// <summary>
    /// 订货促销列表页
    /// </summary>
    [Route("/management/promotion/order-discount")]
    public class OrderDiscountList : ComponentBase
    {
        /// <summary>
        /// Supplies the default start and end dates used both on first load and on reset.
        /// </summary>
        [Inject]
        private DateInitService DateInit { get; set; }

        /// <summary>
        /// Used only for the tenant id sent with an execute-status change.
        /// </summary>
        [Inject]
        private ICurrentUser CurrentUser { get; set; }

        /// <summary>
        /// Creates the query parameter object that BindingDataSource then fills.
        /// </summary>
        [Inject]
        private ModelCreatorService ModelCreator { get; set; }

        [Inject]
        private Jalvanor.Erp.Dals.PromotionDal PromotionDal { get; set; }

        [Inject]
        private AppMessageService Message { get; set; }

        [Inject]
        private NavigationManager Navigation { get; set; }

        /// <summary>
        /// 表格实例引用
        /// </summary>
        private Table<PromotionMainDto> dgvList;

        /// <summary>
        /// 是否多选
        /// </summary>
        private bool vMultiSelect;

        /// <summary>
        /// 数据加载中
        /// </summary>
        private bool loading;

        /// <summary>
        /// 开始时间
        /// </summary>
        private DateTime? vStartTime;

        /// <summary>
        /// 结束时间
        /// </summary>
        private DateTime? vEndTime;

        /// <summary>
        /// 被选中行数据
        /// </summary>
        private List<PromotionMainDto> SelectedRows = new();

        /// <summary>
        /// 搜索关键字
        /// </summary>
        private string vKeyword = "";

        /// <summary>
        /// 分页信息
        /// </summary>
        private AppPagination vPagerInfo = new()
        {
            PageIndex = 1,
            PageSize = PagerInfo.DefaultListPageSize,
            Total = 0
        };

        /// <summary>
        /// 表格数据源
        /// </summary>
        private List<PromotionMainDto> tableData = new();

        /// <summary>
        /// 页面布局
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FrameContainer>(0);
            // Passed as a method group, so BuildListPage runs again on every render and always
            // reads the current field values.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)BuildListPage);
            builder.CloseComponent();
        }

        /// <summary>
        /// 列表页布局容器
        /// </summary>
        private void BuildListPage(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ListPageLayout>(0);
            // Only stores the flag; because the callback targets this component, it re-renders and
            // the table receives the new IsMultipleSelect value.
            builder.AddAttribute(1, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, (bool v) => vMultiSelect = v));
            builder.AddAttribute(2, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
            builder.AddAttribute(3, "SearchContent", (RenderFragment)BuildSearchContent);
            builder.AddAttribute(4, "ButtonContent", (RenderFragment)BuildButtonContent);
            builder.AddAttribute(5, "TableContent", (RenderFragment)BuildTableContent);
            builder.AddAttribute(6, "PaginationContent", (RenderFragment)BuildPaginationContent);
            builder.CloseComponent();
        }

        /// <summary>
        /// 查询条件区
        /// </summary>
        private void BuildSearchContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "display: flex; gap: 16px; flex-wrap: wrap; align-items: center;");
            builder.AddMarkupContent(2, "<span style=\"font-size: 12px; color: #333;\">查询时间</span>");

            builder.OpenComponent<DateRangePicker>(3);
            // Start and end are bound as separate value/changed pairs; the changed lambdas only
            // store the dates, and the query itself is started by OnChanged below.
            builder.AddAttribute(4, "StartValue", vStartTime);
            builder.AddAttribute(5, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? v) => vStartTime = v));
            builder.AddAttribute(6, "EndValue", vEndTime);
            builder.AddAttribute(7, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? v) => vEndTime = v));
            // Reuses OnSearchClick, so picking a new range also returns to page 1 before
            // reloading.
            builder.AddAttribute(8, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Input<string>>(9);
            builder.AddAttribute(10, "Placeholder", "请输入查询条件");
            builder.AddAttribute(11, "Style", "width:200px;");
            builder.AddAttribute(12, "Value", vKeyword);
            // Typing only updates vKeyword; nothing is queried until the search button is clicked.
            builder.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) => vKeyword = v));
            // Gives the input the expression that identifies the bound field, which the component
            // expects alongside Value and ValueChanged.
            builder.AddAttribute(14, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Button>(15);
            builder.AddAttribute(16, "Type", "primary");
            // OnSearchClick takes no arguments, so the mouse event args are dropped by this
            // factory overload.
            builder.AddAttribute(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
            builder.AddAttribute(18, "ChildContent", (RenderFragment)(text => text.AddContent(0, "查询")));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Button>(19);
            builder.AddAttribute(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(text => text.AddContent(0, "重置")));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// 操作按钮区
        /// </summary>
        private void BuildButtonContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "display: flex; justify-content: flex-start; gap: 8px;");
            // The add button is passed as PermView's child content with the action name "Add".
            builder.OpenComponent<PermView>(2);
            builder.AddAttribute(3, "Action", "Add");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(permContent =>
            {
                permContent.OpenComponent<AntDesign.Button>(0);
                permContent.AddAttribute(1, "Type", "primary");
                permContent.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
                permContent.AddAttribute(3, "ChildContent", (RenderFragment)(buttonContent =>
                {
                    buttonContent.OpenComponent<AntDesign.Icon>(0);
                    buttonContent.AddAttribute(1, "Type", "plus");
                    buttonContent.CloseComponent();
                    buttonContent.AddContent(2, "新增");
                }));
                permContent.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// 表格区
        /// </summary>
        private void BuildTableContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Table<PromotionMainDto>>(0);
            // Items is the current tableData reference; BindingDataSource replaces the list, and
            // the new rows reach the table on the next render.
            builder.AddAttribute(1, "Items", (IEnumerable<PromotionMainDto>)tableData);
            builder.AddAttribute(2, "IsBordered", true);
            builder.AddAttribute(3, "ShowEmpty", true);
            builder.AddAttribute(4, "EmptyText", "未查询到相关数据");
            builder.AddAttribute(5, "IsMultipleSelect", vMultiSelect);
            builder.AddAttribute(6, "ShowToolbar", false);
            builder.AddAttribute(7, "ShowSearch", false);
            builder.AddAttribute(8, "ShowExtendButtons", false);
            builder.AddAttribute(9, "ShowDefaultButtons", false);
            // The table's own paging is off because paging is done by the server query and
            // ListPagePagination, so tableData holds only the current page.
            builder.AddAttribute(10, "IsPagination", false);
            builder.AddAttribute(11, "ClickToSelect", true);
            // Virtual scrolling uses the fixed row height set next to work out which rows to draw.
            builder.AddAttribute(12, "ScrollMode", ScrollMode.Virtual);
            builder.AddAttribute(13, "RowHeight", 42f);
            builder.AddAttribute(14, "SelectedRows", SelectedRows);
            // The table hands back a new selection list, which replaces SelectedRows.
            builder.AddAttribute(15, "SelectedRowsChanged", EventCallback.Factory.Create<List<PromotionMainDto>>(this, (List<PromotionMainDto> rows) => SelectedRows = rows));
            builder.AddAttribute(16, "TableColumns", (RenderFragment<PromotionMainDto>)BuildTableColumns);
            // Stores the rendered table instance in dgvList after each render.
            builder.AddComponentReferenceCapture(17, component => dgvList = (Table<PromotionMainDto>)component);
            builder.CloseComponent();

            // The overlay is drawn after the table only while loading is true, which is visible
            // when a render happens during the awaited query in BindingDataSource.
            if (loading)
            {
                builder.AddMarkupContent(18, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div><span>数据加载中...</span></div></div>");
            }
        }

        /// <summary>
        /// 表格列定义
        /// </summary>
        private RenderFragment BuildTableColumns(PromotionMainDto context) => columns =>
        {
            // The row number is computed from the row's position, not from Id: position in
            // tableData + 1 + (PageIndex − 1) × PageSize. On page 3 with size 20, the third row
            // (index 2) shows 2 + 1 + 40 = 43.
            AddColumn(columns, 0, "序号", 60, context.Id, v => context.Id = v, () => context.Id,
                item => content => content.AddContent(0, tableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize),
                alignment: Alignment.Center);

            // Each column binds Field, FieldChanged and FieldExpression to the row object passed
            // in as context, which lets TableColumn know the column's field and type.
            AddColumn(columns, 1, "促销单号", 200, context.OrderNo, v => context.OrderNo = v, () => context.OrderNo);

            AddColumn(columns, 2, "促销名称", 170, context.PromotionName, v => context.PromotionName = v, () => context.PromotionName);

            AddColumn(columns, 3, "制单人", 120, context.OperatorName, v => context.OperatorName = v, () => context.OperatorName);

            // The creation time is shown to the second; the start and end dates below are shown as
            // dates only.
            AddColumn(columns, 4, "制单时间", 160, context.OrderTime, v => context.OrderTime = v, () => context.OrderTime,
                item => content => content.AddContent(0, item.Row.OrderTime.ToString("yyyy-MM-dd HH:mm:ss")));

            AddColumn(columns, 5, "促销开始日期", 120, context.StartDate, v => context.StartDate = v, () => context.StartDate,
                item => content => content.AddContent(0, item.Row.StartDate.ToString("yyyy-MM-dd")));

            // When IsAllDate is set, the text "长期有效" replaces the end date.
            AddColumn(columns, 6, "促销结束日期", 120, context.EndDate, v => context.EndDate = v, () => context.EndDate,
                item => content => content.AddContent(0, item.Row.IsAllDate ? "长期有效" : item.Row.EndDate.ToString("yyyy-MM-dd")));

            // When IsAllTime is set, both time columns show "全天" instead of the stored time
            // strings.
            AddColumn(columns, 7, "定时促销开始时间", 140, context.StartTime, v => context.StartTime = v, () => context.StartTime,
                item => content => content.AddContent(0, item.Row.IsAllTime ? "全天" : item.Row.StartTime));

            AddColumn(columns, 8, "定时促销结束时间", 140, context.EndTime, v => context.EndTime = v, () => context.EndTime,
                item => content => content.AddContent(0, item.Row.IsAllTime ? "全天" : item.Row.EndTime));

            // Executing rows show a green "执行中" tag and the others a default "未执行" tag.
            AddColumn(columns, 9, "执行状态", 100, context.IsExecute, v => context.IsExecute = v, () => context.IsExecute,
                item => content =>
                {
                    if (item.Row.IsExecute)
                    {
                        // The two branches use different sequence numbers (0–2 and 3–5), so the
                        // renderer treats them as different content when a row's state changes.
                        content.OpenComponent<AntDesign.Tag>(0);
                        content.AddAttribute(1, "Color", "green");
                        content.AddAttribute(2, "ChildContent", (RenderFragment)(tag => tag.AddContent(0, "执行中")));
                        content.CloseComponent();
                    }
                    else
                    {
                        content.OpenComponent<AntDesign.Tag>(3);
                        content.AddAttribute(4, "Color", "default");
                        content.AddAttribute(5, "ChildContent", (RenderFragment)(tag => tag.AddContent(0, "未执行")));
                        content.CloseComponent();
                    }
                });

            AddColumn(columns, 10, "每周促销日", 200, context.WeekPromotionDays, v => context.WeekPromotionDays = v, () => context.WeekPromotionDays);

            AddColumn(columns, 11, "每月促销日", 200, context.MonthPromotionDays, v => context.MonthPromotionDays = v, () => context.MonthPromotionDays);

            // The action column is bound to Id only to satisfy the column's field type; its
            // template replaces the cell, and IsAction marks it as an action column.
            AddColumn(columns, 12, "操作", 170, context.Id, v => context.Id = v, () => context.Id,
                item => content =>
                {
                    content.OpenElement(0, "div");
                    content.AddAttribute(1, "class", "action-btns");

                    content.OpenElement(2, "a");
                    content.AddAttribute(3, "class", "btn-action-detail");
                    // The lambda captures this row, so each link acts on its own PromotionMainDto.
                    content.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDetailClick(item.Row)));
                    content.AddContent(5, "详情");
                    content.CloseElement();

                    content.OpenComponent<PermView>(6);
                    content.AddAttribute(7, "Action", "Edit");
                    content.AddAttribute(8, "ChildContent", (RenderFragment)(editContent =>
                    {
                        editContent.OpenElement(0, "a");
                        editContent.AddAttribute(1, "class", "btn-action-edit");
                        editContent.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(item.Row)));
                        editContent.AddContent(3, "编辑");
                        editContent.CloseElement();
                    }));
                    content.CloseComponent();

                    // The enable/disable link is also placed under PermView with the "Edit"
                    // action, like the edit link.
                    content.OpenComponent<PermView>(9);
                    content.AddAttribute(10, "Action", "Edit");
                    content.AddAttribute(11, "ChildContent", (RenderFragment)(toggleContent =>
                    {
                        toggleContent.OpenElement(0, "a");
                        toggleContent.AddAttribute(1, "class", "btn-action-edit");
                        toggleContent.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnToggleExecClick(item.Row)));
                        // The label names the action a click will take: "禁用" for a running
                        // promotion and "启用" for a stopped one.
                        toggleContent.AddContent(3, item.Row.IsExecute ? "禁用" : "启用");
                        toggleContent.CloseElement();
                    }));
                    content.CloseComponent();

                    content.CloseElement();
                },
                isAction: true);
        };

        /// <summary>
        /// 添加一个表格列
        /// </summary>
        private void AddColumn<TType>(RenderTreeBuilder builder, int sequence, string text, int width,
            TType field, Action<TType> fieldChanged, Expression<Func<TType>> fieldExpression,
            RenderFragment<TableColumnContext<PromotionMainDto, TType>> template = null,
            Alignment? alignment = null, bool isAction = false)
        {
            // The region gives each column its own sequence space, so the fixed numbers 0–8 used
            // below do not clash between columns; the caller's sequence orders the regions.
            builder.OpenRegion(sequence);
            builder.OpenComponent<TableColumn<PromotionMainDto, TType>>(0);
            builder.AddAttribute(1, "Text", text);
            builder.AddAttribute(2, "Width", width);
            // Alignment, IsAction and Template are added only when provided, so the component
            // defaults apply otherwise; sequence numbers that are skipped still rise, which the
            // builder allows.
            if (alignment.HasValue)
            {
                builder.AddAttribute(3, "Alignment", alignment);
            }
            if (isAction)
            {
                builder.AddAttribute(4, "IsAction", true);
            }
            builder.AddAttribute(5, "Field", field);
            // Wraps the plain setter in an EventCallback aimed at this component, so a field
            // change also re-renders the page.
            builder.AddAttribute(6, "FieldChanged", EventCallback.Factory.Create<TType>(this, fieldChanged));
            builder.AddAttribute(7, "FieldExpression", fieldExpression);
            if (template != null)
            {
                builder.AddAttribute(8, "Template", template);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// 分页区
        /// </summary>
        private void BuildPaginationContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ListPagePagination>(0);
            builder.AddAttribute(1, "Total", vPagerInfo.Total);
            // BindingDataSource reads vPagerInfo, so it loads the new page only if the
            // PageIndexChanged or PageSizeChanged callbacks below have already stored the new
            // values.
            builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
            builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
            builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, (int v) => vPagerInfo.PageIndex = v));
            builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
            builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, (int v) => vPagerInfo.PageSize = v));
            builder.CloseComponent();
        }

        /// <summary>
        /// 页面初始化
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // The default range is set before the first query, so the initial list is already
            // filtered by it.
            vStartTime = DateInit.GetDefaultStart();
            vEndTime = DateInit.GetDefaultEnd();

            await BindingDataSource();
        }

        /// <summary>
        /// 绑定数据源
        /// </summary>
        protected async Task BindingDataSource()
        {
            // Set before the first await so a render during the query shows the overlay; the
            // finally block clears it on success and on error.
            loading = true;
            try
            {
                var param = ModelCreator.Create<GetPromotionParam>();
                // The type is fixed to OrderDiscount so only this page's promotion kind is listed.
                param.PromotionType = PromotionType.OrderDiscount;
                // A cleared date is sent as DateTime.MinValue, for the start and the end alike.
                param.StartTime = this.vStartTime ?? DateTime.MinValue;
                param.EndTime = this.vEndTime ?? DateTime.MinValue;
                param.Keyword = this.vKeyword;
                // Only the index and size are copied into the request; the total comes back with
                // the result.
                param.PagerInfo = new PagerInfo
                {
                    PageIndex = this.vPagerInfo.PageIndex,
                    PageSize = this.vPagerInfo.PageSize,
                };

                // The data-access call runs through Task.Run, away from the calling thread, and
                // its result is awaited before any fields are updated.
                var dataSource = await Task.Run(() =>
                {
                    return PromotionDal.GetPromotionsList(param);
                });

                // A null result or null Values yields an empty list, so the table shows its empty
                // text rather than failing.
                this.tableData = dataSource?.Values ?? new List<PromotionMainDto>();
                // A missing count becomes 0, which the pagination receives on the next render.
                this.vPagerInfo.Total = (int)(dataSource?.TotalCount ?? 0);
            }
            catch (Exception ex)
            {
                // On failure the message is shown, and tableData and Total keep their previous
                // values.
                await Message.Error("加载失败: " + ex.Message);
            }
            finally
            {
                loading = false;
            }
        }

        /// <summary>
        /// 搜索按钮点击事件
        /// </summary>
        private async Task OnSearchClick()
        {
            // A changed filter can shrink the result set, so the search starts again from the
            // first page.
            this.vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        /// <summary>
        /// 重置按钮点击事件
        /// </summary>
        private async Task OnResetClick()
        {
            // Reset restores the default dates, clears the keyword and returns to page 1, but
            // keeps the current page size.
            this.vStartTime = DateInit.GetDefaultStart();
            this.vEndTime = DateInit.GetDefaultEnd();
            this.vKeyword = "";
            this.vPagerInfo.PageIndex = 1;

            await BindingDataSource();
        }

        /// <summary>
        /// 新增按钮点击事件
        /// </summary>
        private void OnAddClick()
        {
            // Navigates within the app without a full page reload and adds a browser history
            // entry; the edit route without an order number is used for a new promotion.
            Navigation.NavigateTo("/management/promotion/order-discount-edit", false, false);
        }

        /// <summary>
        /// 详情按钮点击事件
        /// </summary>
        private void OnDetailClick(PromotionMainDto item)
        {
            // The promotion is identified to the detail page by its order number in the query
            // string.
            Navigation.NavigateTo($"/management/promotion/order-discount-detail?orderNo={item.OrderNo}", false, false);
        }

        /// <summary>
        /// 编辑按钮点击事件
        /// </summary>
        private void OnEditClick(PromotionMainDto item)
        {
            // A promotion that is executing cannot be edited; the user gets a warning and stays on
            // the list.
            if (item.IsExecute)
            {
                Message.Warning("该方案正在执行中，不允许编辑。如需修改请先禁用该方案。");
                return;
            }

            // The edit page gets the order number as a route segment, not as a query parameter.
            Navigation.NavigateTo($"/management/promotion/order-discount-edit/{item.OrderNo}", false, false);
        }

        /// <summary>
        /// 执行/禁用按钮点击事件
        /// </summary>
        private async Task OnToggleExecClick(PromotionMainDto item)
        {
            try
            {
                // The label is taken before the call, so it names the action performed: "禁用" when
                // switching off and "执行" when switching on.
                var status = item.IsExecute ? "禁用" : "执行";
                // Asks for the opposite of the row's current IsExecute for this tenant and order
                // number; the row object is not changed here.
                await Task.Run(() => PromotionDal.ExecPromotion(new SetPromotionExecStatusParam
                {
                    TenantId = CurrentUser.TenantId,
                    OrderNo = item.OrderNo,
                    PromotionType = PromotionType.OrderDiscount,
                    IsExecute = !item.IsExecute
                }));
                await Message.Success($"已{status}");
                // Reloading brings in the new status, and with it the row's tag and toggle label.
                await BindingDataSource();
            }
            catch (Exception ex)
            {
                // On failure only the error is shown; the list is not reloaded and the row keeps
                // its old state.
                await Message.Error(ex.Message);
            }
        }

        /// <summary>
        /// 打印按钮点击事件
        /// </summary>
        private Task OnPrint()
        {
            return Task.CompletedTask;
        }
    }
}
