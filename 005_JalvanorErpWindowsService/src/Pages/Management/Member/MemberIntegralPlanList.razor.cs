/*
 * Renders a paged, keyword-filtered table of member integral plans, building the whole tree in
 * code with RenderTreeBuilder instead of Razor markup. BuildRenderTree passes four render
 * fragments (search, buttons, table, pagination) into ListPageLayout. Each fragment reads shared
 * fields: vKeyword, vPagerInfo, tableData, SelectedRows, vMultiSelect and loading.
 * BindingDataSource refills tableData and the total count from MemberDal. It runs on first load,
 * on search or reset, when the page changes and after a successful delete. Add and edit move to an
 * edit route, while delete asks for confirmation, calls the DAL and then reloads the current page.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Member;

[Route("/management/member/integral-plan")]
public class MemberIntegralPlanList : ComponentBase
{
    [Inject] private ModelCreatorService ModelCreator { get; set; } = null!;
    [Inject] private Dals.MemberDal MemberDal { get; set; } = null!;
    [Inject] private AntDesign.ModalService Modal { get; set; } = null!;
    [Inject] private AppMessageService Message { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    /// <summary>
    /// Kept in step with the table's selection through SelectedRowsChanged, so it holds whatever
    /// rows the user has clicked.
    /// </summary>
    private List<MemberIntegralPlanDto> SelectedRows = new();
    /// <summary>
    /// Set by the layout's selection-mode callback and read on the next render as the table's
    /// IsMultipleSelect.
    /// </summary>
    private bool vMultiSelect;
    private string vKeyword = string.Empty;
    private BootstrapBlazor.Components.Table<MemberIntegralPlanDto>? dgvList;
    private bool loading;
    private List<MemberIntegralPlanDto> tableData = new();

    /// <summary>
    /// The page index is 1-based, and the row-number column and BindingDataSource both rely on
    /// that. TotalCount stays 0 until the first load returns.
    /// </summary>
    private PagerInfo vPagerInfo = new PagerInfo
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize,
        TotalCount = 0
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        // The layout's content is a lambda, so it reads the current field values each time the
        // page re-renders.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(layout =>
        {
            layout.OpenComponent<ListPageLayout>(2);
            // Flipping the mode only stores the flag; the table picks it up when the layout
            // re-renders after the callback.
            layout.AddAttribute(3, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, new Action<bool>(v => vMultiSelect = v)));
            layout.AddAttribute(4, "OnPrint", EventCallback.Factory.Create(this, new Func<Task>(OnPrint)));
            layout.AddAttribute(5, "SearchContent", (RenderFragment)RenderSearchContent);
            layout.AddAttribute(6, "ButtonContent", (RenderFragment)RenderButtonContent);
            layout.AddAttribute(7, "TableContent", (RenderFragment)RenderTableContent);
            layout.AddAttribute(8, "PaginationContent", (RenderFragment)RenderPaginationContent);
            layout.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderSearchContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex gap-4 flex-wrap items-center");

        builder.OpenComponent<BootstrapInput<string>>(2);
        builder.AddAttribute(3, "PlaceHolder", "请输入方案名称");
        builder.AddAttribute(4, "style", "flex: 1; min-width: 200px;");
        builder.AddAttribute(5, "Value", vKeyword);
        builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<string>(this, new Action<string>(value => vKeyword = value)));
        // Blazor input components need ValueExpression alongside Value and ValueChanged to work
        // out which field they are bound to.
        builder.AddAttribute(7, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(8);
        builder.AddAttribute(9, "Type", "primary");
        builder.AddAttribute(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(OnSearchClick)));
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(content => content.AddContent(0, "查询")));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(12);
        builder.AddAttribute(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(OnResetClick)));
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(content => content.AddContent(0, "重置")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void RenderButtonContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex justify-start gap-2");
        builder.OpenComponent<AntDesign.Button>(2);
        builder.AddAttribute(3, "Type", "primary");
        builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(OnAddClick)));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, "新增积分方案")));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void RenderTableContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BootstrapBlazor.Components.Table<MemberIntegralPlanDto>>(0);
        // The table shows only the current page, because paging is done by the query and by
        // ListPagePagination. IsPagination is turned off below for that reason.
        builder.AddAttribute(1, "Items", (IEnumerable<MemberIntegralPlanDto>)tableData);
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
        // Virtual scrolling uses the fixed RowHeight to place rows, so a row template taller than
        // 42 pixels would throw off the scroll positions.
        builder.AddAttribute(12, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
        builder.AddAttribute(13, "RowHeight", 42f);
        builder.AddAttribute(14, "SelectedRows", SelectedRows);
        builder.AddAttribute(15, "SelectedRowsChanged", EventCallback.Factory.Create<List<MemberIntegralPlanDto>>(this, new Action<List<MemberIntegralPlanDto>>(value => SelectedRows = value)));
        builder.AddAttribute(16, "TableColumns", (RenderFragment<MemberIntegralPlanDto>)RenderTableColumns);
        // Keeps a handle to the rendered table instance; it is replaced each time the component is
        // rebuilt.
        builder.AddComponentReferenceCapture(17, value => dgvList = (BootstrapBlazor.Components.Table<MemberIntegralPlanDto>)value);
        builder.CloseComponent();

        // The overlay is shown because Blazor renders at the first await of an async handler or
        // OnInitializedAsync, while loading is still true. It renders again when the handler
        // completes.
        if (loading)
        {
            builder.AddMarkupContent(18, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
        }
    }

    private RenderFragment RenderTableColumns(MemberIntegralPlanDto context) => columns =>
    {
        // Shows a running row number rather than the Id. It is the row's position in tableData
        // plus the rows on earlier pages. Example: page 3, page size 20, fifth row (index 4) gives
        // 4 + 1 + 40 = 45.
        AddTableColumn(columns, 0, "序号", 60, BootstrapBlazor.Components.Alignment.Center,
            context.Id, v => context.Id = v, () => context.Id,
            item => cell => cell.AddContent(0, tableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize));

        AddTableColumn(columns, 1, "兑换方案名", 170, null,
            context.PlanName, v => context.PlanName = v, () => context.PlanName);

        AddTableColumn(columns, 2, "兑奖起始时间", 120, null,
            context.PrizeStartTime, v => context.PrizeStartTime = v, () => context.PrizeStartTime,
            item => cell => cell.AddContent(0, item.Row.PrizeStartTime == DateTime.MinValue ? "-" : item.Row.PrizeStartTime.ToString("yyyy-MM-dd")));

        AddTableColumn(columns, 3, "兑奖结束时间", 120, null,
            context.PrizeEndTime, v => context.PrizeEndTime = v, () => context.PrizeEndTime,
            item => cell => cell.AddContent(0, item.Row.PrizeEndTime == DateTime.MinValue ? "-" : item.Row.PrizeEndTime.ToString("yyyy-MM-dd")));

        AddTableColumn(columns, 4, "积分数", 120, BootstrapBlazor.Components.Alignment.Right,
            context.IntegralQty, v => context.IntegralQty = v, () => context.IntegralQty);

        AddTableColumn(columns, 5, "兑奖方式", 130, null,
            context.PrizeMode, v => context.PrizeMode = v, () => context.PrizeMode,
            item => cell => cell.AddContent(0, GetPrizeModeText(item.Row.PrizeMode)));

        AddTableColumn(columns, 6, "商品代码", 120, null,
            context.GoodCode, v => context.GoodCode = v, () => context.GoodCode);

        AddTableColumn(columns, 7, "商品名称", 156, null,
            context.GoodName, v => context.GoodName = v, () => context.GoodName);

        AddTableColumn(columns, 8, "非商品奖励", 150, null,
            context.PrizeName, v => context.PrizeName = v, () => context.PrizeName);

        AddTableColumn(columns, 9, "数量", 120, BootstrapBlazor.Components.Alignment.Right,
            context.Quantity, v => context.Quantity = v, () => context.Quantity);

        AddTableColumn(columns, 10, "单位", 120, null,
            context.Unit, v => context.Unit = v, () => context.Unit);

        AddTableColumn(columns, 11, "售价", 120, BootstrapBlazor.Components.Alignment.Right,
            context.SalePrice, v => context.SalePrice = v, () => context.SalePrice);

        AddTableColumn(columns, 12, "总价值", 120, BootstrapBlazor.Components.Alignment.Right,
            context.PrizeTotalAmt, v => context.PrizeTotalAmt = v, () => context.PrizeTotalAmt);

        AddTableColumn(columns, 13, "计入销售并扣减库存", 130, null,
            context.IsSaveToSaleOrder, v => context.IsSaveToSaleOrder = v, () => context.IsSaveToSaleOrder,
            item => cell =>
            {
                // Renders a tag that is green for true and default-coloured for false, instead of
                // a plain yes/no text like the split column below.
                cell.OpenComponent<AntDesign.Tag>(0);
                cell.AddAttribute(1, "Color", item.Row.IsSaveToSaleOrder ? "green" : "default");
                cell.AddAttribute(2, "ChildContent", (RenderFragment)(tag => tag.AddContent(0, item.Row.IsSaveToSaleOrder ? "是" : "否")));
                cell.CloseComponent();
            });

        AddTableColumn(columns, 14, "包装规格", 150, null,
            context.PackageSpec, v => context.PackageSpec = v, () => context.PackageSpec);

        AddTableColumn(columns, 15, "是否拆零", 75, null,
            context.IsChaiLing, v => context.IsChaiLing = v, () => context.IsChaiLing,
            item => cell => cell.AddContent(0, item.Row.IsChaiLing ? "是" : "否"));

        // Binds to Id only because every column needs a field. The template replaces the cell with
        // edit and delete links, and isFixed pins the column.
        AddTableColumn(columns, 16, "操作", 120, null,
            context.Id, v => context.Id = v, () => context.Id,
            item => cell =>
            {
                cell.OpenElement(0, "div");
                cell.AddAttribute(1, "class", "action-btns");
                // Only the edit link is wrapped in PermView with the Edit action; the delete link
                // is added straight to the cell.
                cell.OpenComponent<PermView>(2);
                cell.AddAttribute(3, "Action", "Edit");
                cell.AddAttribute(4, "ChildContent", (RenderFragment)(edit =>
                {
                    edit.OpenElement(0, "a");
                    edit.AddAttribute(1, "class", "btn-action-edit");
                    // Each link captures item.Row, so the handler acts on the row the link was
                    // rendered for.
                    edit.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() => OnEditClick(item.Row))));
                    edit.AddContent(3, "编辑");
                    edit.CloseElement();
                }));
                cell.CloseComponent();
                cell.OpenElement(5, "a");
                cell.AddAttribute(6, "class", "btn-action-delete");
                cell.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => OnDeleteClick(item.Row))));
                cell.AddContent(8, "删除");
                cell.CloseElement();
                cell.CloseElement();
            },
            isFixed: true);
    };

    /// <summary>
    /// Builds one BootstrapBlazor TableColumn from a field, a setter and an expression naming the
    /// bound property. An optional template overrides how the cell is shown.
    /// </summary>
    private void AddTableColumn<TType>(
        RenderTreeBuilder builder,
        int sequence,
        string text,
        int width,
        BootstrapBlazor.Components.Alignment? align,
        TType field,
        Action<TType> fieldChanged,
        Expression<Func<TType>> fieldExpression,
        RenderFragment<TableColumnContext<MemberIntegralPlanDto, TType>>? template = null,
        bool isFixed = false)
    {
        // The region gives each column its own sequence-number space. This lets the fixed numbers
        // 0 to 8 below repeat across columns without confusing Blazor's diffing; the caller's
        // sequence only has to differ between columns.
        builder.OpenRegion(sequence);
        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<MemberIntegralPlanDto, TType>>(0);
        builder.AddAttribute(1, "Text", text);
        builder.AddAttribute(2, "Width", (int?)width);
        // Align and Fixed are added only when asked for, so other columns keep the component's
        // defaults for those settings.
        if (align.HasValue)
        {
            builder.AddAttribute(3, "Align", align);
        }
        if (isFixed)
        {
            builder.AddAttribute(4, "Fixed", true);
        }
        builder.AddAttribute(5, "Field", field);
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
    /// Any enum value not listed, including an undefined number, falls through to the unknown
    /// label.
    /// </summary>
    private static string GetPrizeModeText(IntegralPrizeMode mode) => mode switch
    {
        IntegralPrizeMode.Goods => "商品",
        IntegralPrizeMode.Balance => "余额",
        IntegralPrizeMode.Other => "其它",
        _ => "未知"
    };

    private void RenderPaginationContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ListPagePagination>(0);
        // TotalCount is cast to int because the pager component takes an int total.
        builder.AddAttribute(1, "Total", (int)vPagerInfo.TotalCount);
        // BindingDataSource reads PageIndex and PageSize from vPagerInfo. The two-way updates
        // below must therefore land before OnPageChanged runs, or the old page would be fetched
        // again.
        builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, new Func<Task>(BindingDataSource)));
        builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
        builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, new Action<int>(value => vPagerInfo.PageIndex = value)));
        builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
        builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, new Action<int>(value => vPagerInfo.PageSize = value)));
        builder.CloseComponent();
    }

    /// <summary>
    /// The first load happens before the table has any data; until it completes the table shows its
    /// empty text beneath the loading overlay.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await BindingDataSource();
    }

    private async Task BindingDataSource()
    {
        // Raised before the first await so that the render Blazor does at that await shows the
        // overlay.
        loading = true;
        try
        {
            // Each query gets a fresh parameter object from ModelCreator, filled from the current
            // keyword and pager state.
            var param = ModelCreator.Create<MemberIntegralPlanListParam>();
            param.PlanName = vKeyword;
            param.PageIndex = vPagerInfo.PageIndex;
            param.PageSize = vPagerInfo.PageSize;

            // The DAL call is synchronous, so Task.Run moves it off the rendering context. That
            // lets the overlay render and the UI stay responsive while it runs.
            var result = await Task.Run(() => MemberDal.GetIntegralPlanListPaged(param));
            // A null result is treated as an empty page with a total of 0, not as an error.
            tableData = result?.Values ?? new List<MemberIntegralPlanDto>();
            vPagerInfo.TotalCount = result?.TotalCount ?? 0;
        }
        catch (Exception ex)
        {
            // On failure tableData and TotalCount keep their previous values, so the old rows
            // remain visible next to the error message.
            await Message.Error("加载失败: " + ex.Message);
        }
        finally
        {
            // Cleared in finally so the overlay goes away whether the query succeeds or throws.
            loading = false;
        }
    }

    private async Task OnSearchClick()
    {
        // Going back to page 1 stops a narrower filter from asking for a page past its end.
        // Example: from page 5 with 20 rows per page, a filter matching 12 rows would otherwise
        // request rows 81 to 100 and get none.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task OnResetClick()
    {
        // Clearing the keyword also empties the bound input, because its Value is read from this
        // field on the next render.
        vKeyword = "";
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private void OnAddClick()
    {
        // With no Id in the route, the edit page is opened to create a new plan.
        Navigation.NavigateTo("/management/member/integral-plan/edit");
    }

    private void OnEditClick(MemberIntegralPlanDto item)
    {
        Navigation.NavigateTo($"/management/member/integral-plan/edit/{item.Id}");
    }

    private async Task OnDeleteClick(MemberIntegralPlanDto item)
    {
        // The plan name is shown in the prompt; if the user declines, nothing is sent to the DAL.
        var confirm = await Message.ConfirmDeleteAsync($"确定删除积分方案「{item.PlanName}」？", "确认删除");
        if (!confirm) return;

        try
        {
            var param = ModelCreator.Create<DeleteMemberIntegralPlanParam>();
            // The parameter takes a list of Ids, but this page always sends only the single row
            // clicked.
            param.Ids = new List<Guid> { item.Id };
            var deleted = await Task.Run(() => MemberDal.DeleteMemberIntegralPlan(param));
            // A false return means the DAL reported no deletion; the list is reloaded only after a
            // successful delete.
            if (deleted)
            {
                await Message.Success("删除成功");
                // The reload keeps the current page index, so deleting the last row on the final
                // page requests a page that may now be empty.
                await BindingDataSource();
            }
            else
            {
                await Message.Error("删除失败");
            }
        }
        catch (Exception ex)
        {
            await Message.Error("删除失败: " + ex.Message);
        }
    }

    /// <summary>
    /// Handed to the layout's print callback; it returns a completed task without doing any work.
    /// </summary>
    private Task OnPrint()
    {
        return Task.CompletedTask;
    }
}
