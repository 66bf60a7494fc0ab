/*
 * Shows a paged, filterable list of goods first-approval records and lets the user edit, approve
 * or print them. The keyword, date-range and goods-type filters and the paging and sort state live
 * in component fields. Every search, reset, sort, page change or approval ends in
 * BindingDataSource, which builds a query from those fields, runs the data-access call on the
 * thread pool and replaces TableData and the total count. The render tree is built by hand:
 * BuildRenderTree wraps BuildFrameContent, which passes separate fragments for search, buttons,
 * table and pagination to a list layout component. Sorting and paging are done by the query, not
 * by the table, so the table only holds the current page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

#nullable disable

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Goods;

[Route("/management/goods/first-approval")]
public class GoodsFirstApprovalList : ComponentBase
{
    /// <summary>
    /// Rows the table reports as selected, kept in step through SelectedRowsChanged; the print
    /// button reads the first entry.
    /// </summary>
    private List<GoodsFirstApvtableDto> SelectedRows = new();

    #region 依赖注入

    /// <summary>
    /// Supplies the default date window used at start-up and again on reset.
    /// </summary>
    [Inject]
    private DateInitService DateInit { get; set; }

    /// <summary>
    /// Bridge used to send print requests out of the page.
    /// </summary>
    [Inject]
    private WebViewBridgeService BridgeService { get; set; }

    /// <summary>
    /// Factory for the query parameter object filled in BindingDataSource.
    /// </summary>
    [Inject]
    private ModelCreatorService ModelCreator { get; set; }

    [Inject]
    private IJSRuntime JSRuntime { get; set; }

    /// <summary>
    /// Runs the approval call for a single goods record.
    /// </summary>
    [Inject]
    private GoodsBaseinfoDal GoodsBaseinfoDal { get; set; }

    /// <summary>
    /// Returns the paged first-approval rows for the current filters.
    /// </summary>
    [Inject]
    private GoodsFirstApvtableDal GoodsFirstApvtableDal { get; set; }

    /// <summary>
    /// Shows the confirm, warning, success and error dialogs used by every handler here.
    /// </summary>
    [Inject]
    private ModalService Modal { get; set; }

    [Inject]
    private NavigationManager Navigation { get; set; }

    #endregion

    #region 数据加载

    /// <summary>
    /// 查询关键字
    /// </summary>
    private string vKeyword = "";

    /// <summary>
    /// 是否多选模式
    /// </summary>
    private bool vMultiSelect;

    /// <summary>
    /// Table 组件引用
    /// </summary>
    private BootstrapBlazor.Components.Table<GoodsFirstApvtableDto> dgvList;

    /// <summary>
    /// 查询开始时间（首营申请时间）
    /// </summary>
    private DateTime? vStartTime;

    /// <summary>
    /// 查询结束时间（首营申请时间）
    /// </summary>
    private DateTime? vEndTime;

    /// <summary>
    /// 品类查询条件值（int）
    /// </summary>
    private int? vGoodType;

    /// <summary>
    /// 数据源
    /// </summary>
    private List<GoodsFirstApvtableDto> TableData = new();

    /// <summary>
    /// 分页信息
    /// </summary>
    private PagerInfo vPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize,
        TotalCount = 0
    };

    /// <summary>
    /// 加载状态
    /// </summary>
    private bool Loading = false;

    protected override async Task OnInitializedAsync()
    {
        // Start from the default date window, the same one that Reset restores, so the first query
        // and a reset query match.
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();

        // Blazor renders once when this await yields and again when it finishes, so the loading
        // overlay is visible during the first query.
        await BindingDataSource();
    }

    /// <summary>
    /// 绑定数据源
    /// </summary>
    protected async Task BindingDataSource()
    {
        // Set the flag and force a render before querying so the overlay drawn in
        // BuildTableContent appears while the data loads.
        Loading = true;
        await InvokeAsync(StateHasChanged);

        try
        {
            // The parameter is filled from the current filter fields and the shared pager state,
            // so page index, page size and sort all travel with it.
            var param = ModelCreator.Create<GetGoodsFirstApvtableParam>();
            param.Keyword = vKeyword;
            param.StartTime = vStartTime;
            param.EndTime = vEndTime;
            param.PagerInfo = vPagerInfo;
            // A null type leaves GoodType unset, so all goods types are queried; otherwise the
            // selector's int is cast to the GoodsType enum.
            if (vGoodType.HasValue)
            {
                param.GoodType = (GoodsType)vGoodType.Value;
            }

            // Task.Run moves the synchronous data-access call onto the thread pool so the render
            // thread is not held during the query.
            var listPage = await Task.Run(() => GoodsFirstApvtableDal.GetGoodsFirstApvtableList(param));
            // On a null result the previous rows and total stay; a null Values becomes an empty
            // list so the table shows its empty text.
            if (listPage != null)
            {
                TableData = listPage.Values ?? new List<GoodsFirstApvtableDto>();
                vPagerInfo.TotalCount = listPage.TotalCount;
            }
        }
        catch (Exception ex)
        {
            // The exception message is shown in a dialog and the previous rows stay on screen.
            await Modal.ErrorAsync(new ConfirmOptions { Title = "加载失败", Content = ex.Message });
        }
        finally
        {
            // Cleared in finally so the overlay goes away on failure too; the next render comes
            // from the calling event callback or lifecycle step.
            Loading = false;
        }
    }

    #endregion

    #region 页面布局

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Style for the table wrapper so wide tables scroll sideways inside it.
        builder.AddMarkupContent(0, "<style>\r\n.table-container {\r\n        overflow-x: auto;\r\n        position: relative;\r\n    }\r\n</style>\r\n\r\n");
        builder.OpenComponent<FrameContainer>(1);
        // The whole page is passed to FrameContainer as its child content.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildFrameContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// 页面主体：品类栏 + 列表布局
    /// </summary>
    private void BuildFrameContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "goods-category-bar");
        builder.OpenComponent<GoodsTypeSelector>(2);
        // The selector is given the current type so it shows the active filter after a reset.
        builder.AddAttribute(3, "SelectedType", vGoodType);
        // Picking a type runs a new search from page one.
        builder.AddAttribute(4, "OnTypeSelected", EventCallback.Factory.Create<int?>(this, OnGoodTypeSelected));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<ListPageLayout>(5);
        // Only flips vMultiSelect; the table picks it up through IsMultipleSelect on the next
        // render.
        builder.AddAttribute(6, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
        builder.AddAttribute(7, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
        // Each region of the layout gets its own fragment so the pieces can be built and changed
        // apart.
        builder.AddAttribute(8, "SearchContent", (RenderFragment)BuildSearchContent);
        builder.AddAttribute(9, "ButtonContent", (RenderFragment)BuildButtonContent);
        builder.AddAttribute(10, "TableContent", (RenderFragment)BuildTableContent);
        builder.AddAttribute(11, "PaginationContent", (RenderFragment)BuildPaginationContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// 查询条件区
    /// </summary>
    private void BuildSearchContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "goods-search-row");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "goods-search-keyword");
        builder.OpenComponent<AntDesign.Input<string>>(4);
        builder.AddAttribute(5, "Placeholder", "请输入商品名称");
        // Value, ValueChanged and ValueExpression form a two-way binding; typing only updates
        // vKeyword, and the query runs when a search is triggered.
        builder.AddAttribute(6, "Value", vKeyword);
        builder.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vKeyword = value));
        builder.AddAttribute(8, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<DateRangePicker>(9);
        // Changing the date range starts a search at page one; the two changed callbacks below
        // store the new bounds first.
        builder.AddAttribute(10, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
        builder.AddAttribute(11, "StartValue", vStartTime);
        builder.AddAttribute(12, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vStartTime = value));
        builder.AddAttribute(13, "EndValue", vEndTime);
        builder.AddAttribute(14, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vEndTime = value));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(15);
        builder.AddAttribute(16, "Type", "primary");
        // Search resets to page one before loading.
        builder.AddAttribute(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(b => b.AddContent(0, "查询")));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(19);
        // Reset restores every filter and sort to its default before reloading.
        builder.AddAttribute(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
        builder.AddAttribute(21, "ChildContent", (RenderFragment)(b => b.AddContent(0, "重置")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// 按钮区
    /// </summary>
    private void BuildButtonContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex justify-start");
        builder.AddAttribute(2, "style", "gap: 8px;");
        builder.OpenComponent<AntDesign.Button>(3);
        // Prints the first selected row.
        builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPrintClick));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<AntDesign.Icon>(0);
            b.AddAttribute(1, "Type", "printer");
            b.CloseComponent();
            b.AddContent(2, " 打印");
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// 表格区
    /// </summary>
    private void BuildTableContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BootstrapBlazor.Components.Table<GoodsFirstApvtableDto>>(0);
        // Items is only the current page, which is why the table's own pagination is turned off
        // below.
        builder.AddAttribute(1, "Items", TableData);
        builder.AddAttribute(2, "IsBordered", true);
        builder.AddAttribute(3, "ShowEmpty", true);
        builder.AddAttribute(4, "EmptyText", "未查询到相关数据");
        // Multi-select follows the mode chosen in the layout.
        builder.AddAttribute(5, "IsMultipleSelect", vMultiSelect);
        builder.AddAttribute(6, "ShowToolbar", false);
        builder.AddAttribute(7, "ShowSearch", false);
        builder.AddAttribute(8, "ShowExtendButtons", false);
        builder.AddAttribute(9, "ShowDefaultButtons", false);
        builder.AddAttribute(10, "IsPagination", false);
        builder.AddAttribute(11, "ClickToSelect", true);
        // Virtual scrolling needs the fixed row height given next to place rows.
        builder.AddAttribute(12, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
        builder.AddAttribute(13, "RowHeight", 36f);
        // Header sort clicks are sent to OnSortColumnChanged so sorting is applied by the query.
        builder.AddAttribute(14, "OnSort", new Func<string, BootstrapBlazor.Components.SortOrder, string>(OnSortColumnChanged));
        // Two-way binding of the selection keeps SelectedRows current for printing.
        builder.AddAttribute(15, "SelectedRows", SelectedRows);
        builder.AddAttribute(16, "SelectedRowsChanged", EventCallback.Factory.Create<List<GoodsFirstApvtableDto>>(this, rows => SelectedRows = rows));
        builder.AddAttribute(17, "TableColumns", (RenderFragment<GoodsFirstApvtableDto>)BuildTableColumns);
        // Keeps a handle on the table instance in dgvList.
        builder.AddComponentReferenceCapture(18, component => dgvList = (BootstrapBlazor.Components.Table<GoodsFirstApvtableDto>)component);
        builder.CloseComponent();

        // The overlay is drawn after the table so it sits over it while Loading is true.
        if (Loading)
        {
            builder.AddMarkupContent(19, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
        }
    }

    /// <summary>
    /// 表格列定义
    /// </summary>
    private RenderFragment BuildTableColumns(GoodsFirstApvtableDto context) => builder =>
    {
        // 序号
        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<GoodsFirstApvtableDto, Guid>>(0);
        builder.AddAttribute(1, "Text", "序号");
        builder.AddAttribute(2, "Width", 60);
        builder.AddAttribute(3, "Align", BootstrapBlazor.Components.Alignment.Center);
        builder.AddAttribute(4, "Field", context.Id);
        builder.AddAttribute(5, "FieldChanged", EventCallback.Factory.Create<Guid>(this, value => context.Id = value));
        builder.AddAttribute(6, "FieldExpression", (Expression<Func<Guid>>)(() => context.Id));
        // The serial number counts across pages: third row (index 2) on page 3 with page size 20
        // gives 2 + 1 + 2 × 20 = 43.
        builder.AddAttribute(7, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<GoodsFirstApvtableDto, Guid>>)(item => b =>
            b.AddContent(0, TableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize)));
        builder.CloseComponent();

        // 商品编码
        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<GoodsFirstApvtableDto, string>>(8);
        builder.AddAttribute(9, "Text", "商品编码");
        builder.AddAttribute(10, "Width", 120);
        // The goods code is the sortable column; its header clicks go through OnSortColumnChanged.
        builder.AddAttribute(11, "Sortable", (bool?)true);
        builder.AddAttribute(12, "Field", context.GoodCode);
        builder.AddAttribute(13, "FieldChanged", EventCallback.Factory.Create<string>(this, value => context.GoodCode = value));
        builder.AddAttribute(14, "FieldExpression", (Expression<Func<string>>)(() => context.GoodCode));
        builder.CloseComponent();

        // 商品名称
        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<GoodsFirstApvtableDto, string>>(15);
        builder.AddAttribute(16, "Text", "商品名称");
        builder.AddAttribute(17, "Width", 170);
        builder.AddAttribute(18, "Field", context.GoodCode);
        builder.AddAttribute(19, "FieldChanged", EventCallback.Factory.Create<string>(this, value => context.GoodCode = value));
        builder.AddAttribute(20, "FieldExpression", (Expression<Func<string>>)(() => context.GoodCode));
        // The cell text comes from the row's GoodName through this template.
        builder.AddAttribute(21, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<GoodsFirstApvtableDto, string>>)(item => b =>
            b.AddContent(0, item.Row.GoodName)));
        builder.CloseComponent();

        // Each status column gets its own outer sequence number, 22 to 29, and shows a green tag
        // when the row's flag is true; an unregistered row shows an orange 未登记 tag.
        AddStatusColumn(builder, 22, "登记状态", 90, context.IsFirstApvRegistered, value => context.IsFirstApvRegistered = value, () => context.IsFirstApvRegistered, row => row.IsFirstApvRegistered, "orange", "已登记", "未登记");
        AddStatusColumn(builder, 23, "生产批件", 90, context.IsYaopinShengChanPiJian, value => context.IsYaopinShengChanPiJian = value, () => context.IsYaopinShengChanPiJian, row => row.IsYaopinShengChanPiJian, "default", "已收集", "未收集");
        AddStatusColumn(builder, 24, "注册标准", 90, context.IsYaopinZhuCeBiaoZhun, value => context.IsYaopinZhuCeBiaoZhun = value, () => context.IsYaopinZhuCeBiaoZhun, row => row.IsYaopinZhuCeBiaoZhun, "default", "已收集", "未收集");
        AddStatusColumn(builder, 25, "质量标准", 90, context.IsYaopinZhiLiangBiaoZhun, value => context.IsYaopinZhiLiangBiaoZhun = value, () => context.IsYaopinZhiLiangBiaoZhun, row => row.IsYaopinZhiLiangBiaoZhun, "default", "已收集", "未收集");
        AddStatusColumn(builder, 26, "检验报告", 90, context.IsYaopinJianCeBaoGao, value => context.IsYaopinJianCeBaoGao = value, () => context.IsYaopinJianCeBaoGao, row => row.IsYaopinJianCeBaoGao, "default", "已收集", "未收集");
        AddStatusColumn(builder, 27, "合格证", 90, context.IsYaopinHeGeZheng, value => context.IsYaopinHeGeZheng = value, () => context.IsYaopinHeGeZheng, row => row.IsYaopinHeGeZheng, "default", "已收集", "未收集");
        AddStatusColumn(builder, 28, "物价批文", 90, context.IsYaopinWuJiaPiWen, value => context.IsYaopinWuJiaPiWen = value, () => context.IsYaopinWuJiaPiWen, row => row.IsYaopinWuJiaPiWen, "default", "已收集", "未收集");
        AddStatusColumn(builder, 29, "包装说明书", 100, context.IsYaopinBaoZhuangShuoMing, value => context.IsYaopinBaoZhuangShuoMing = value, () => context.IsYaopinBaoZhuangShuoMing, row => row.IsYaopinBaoZhuangShuoMing, "default", "已收集", "未收集");

        // Plain text columns for the approvers' names and opinions, again with one outer sequence
        // number each.
        AddTextColumn(builder, 30, "采购负责人", 90, context.BusinessManagerName, value => context.BusinessManagerName = value, () => context.BusinessManagerName);
        AddTextColumn(builder, 31, "采购意见", 120, context.BusinessView, value => context.BusinessView = value, () => context.BusinessView);
        AddTextColumn(builder, 32, "质量负责人", 90, context.QualityAuditPersonName, value => context.QualityAuditPersonName = value, () => context.QualityAuditPersonName);
        AddTextColumn(builder, 33, "质量意见", 120, context.QualityView, value => context.QualityView = value, () => context.QualityView);
        AddTextColumn(builder, 34, "信誉考察人", 90, context.QualityCreditPersonName, value => context.QualityCreditPersonName = value, () => context.QualityCreditPersonName);
        AddTextColumn(builder, 35, "信誉考察意见", 120, context.QualityCreditView, value => context.QualityCreditView = value, () => context.QualityCreditView);
        AddTextColumn(builder, 36, "企业负责人", 90, context.ManagerPersonName, value => context.ManagerPersonName = value, () => context.ManagerPersonName);
        AddTextColumn(builder, 37, "企业负责人意见", 120, context.ManagerView, value => context.ManagerView = value, () => context.ManagerView);

        // 操作
        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<GoodsFirstApvtableDto, Guid>>(38);
        builder.AddAttribute(39, "Text", "操作");
        builder.AddAttribute(40, "Width", 120);
        // Fixed keeps the action column pinned while the wide table scrolls sideways.
        builder.AddAttribute(41, "Fixed", true);
        builder.AddAttribute(42, "Field", context.Id);
        builder.AddAttribute(43, "FieldChanged", EventCallback.Factory.Create<Guid>(this, value => context.Id = value));
        builder.AddAttribute(44, "FieldExpression", (Expression<Func<Guid>>)(() => context.Id));
        builder.AddAttribute(45, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<GoodsFirstApvtableDto, Guid>>)(item => b =>
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "action-btns");

            // The edit link is wrapped in PermView with the Edit action.
            b.OpenComponent<PermView>(2);
            b.AddAttribute(3, "Action", "Edit");
            b.AddAttribute(4, "ChildContent", (RenderFragment)(link =>
            {
                link.OpenElement(0, "a");
                link.AddAttribute(1, "class", "btn-action-edit");
                // Edit opens the detail page for the row.
                link.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnViewClick(item.Row)));
                link.AddContent(3, "编辑");
                link.CloseElement();
            }));
            b.CloseComponent();

            // Rows already registered get no approve link, so only pending rows can be approved
            // from here.
            if (!item.Row.IsFirstApvRegistered)
            {
                b.OpenComponent<PermView>(5);
                b.AddAttribute(6, "Action", "Audit");
                b.AddAttribute(7, "ChildContent", (RenderFragment)(link =>
                {
                    link.OpenElement(0, "a");
                    link.AddAttribute(1, "class", "btn-action-audit");
                    link.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnApproveClick(item.Row)));
                    link.AddContent(3, "通过");
                    link.CloseElement();
                }));
                b.CloseComponent();
            }

            b.CloseElement();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// 添加以标签显示状态的列
    /// </summary>
    private void AddStatusColumn(RenderTreeBuilder builder, int sequence, string text, int width, bool value, Action<bool> setValue, Expression<Func<bool>> valueExpression, Func<GoodsFirstApvtableDto, bool> selector, string offColor, string onText, string offText)
    {
        // The region gives this call its own sequence space, so the inner 0 to 6 numbers do not
        // clash between the several status columns built by this helper.
        builder.OpenRegion(sequence);
        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<GoodsFirstApvtableDto, bool>>(0);
        builder.AddAttribute(1, "Text", text);
        builder.AddAttribute(2, "Width", width);
        builder.AddAttribute(3, "Field", value);
        builder.AddAttribute(4, "FieldChanged", EventCallback.Factory.Create<bool>(this, setValue));
        builder.AddAttribute(5, "FieldExpression", valueExpression);
        builder.AddAttribute(6, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<GoodsFirstApvtableDto, bool>>)(item => b =>
        {
            // The tag reads the row through the selector, because value is the template context's
            // flag, not the row being drawn.
            var isOn = selector(item.Row);
            b.OpenComponent<AntDesign.Tag>(0);
            // A true flag is green with onText; false uses offColor and offText, e.g. "default"
            // with 未收集 for the document columns.
            b.AddAttribute(1, "Color", isOn ? "green" : offColor);
            b.AddAttribute(2, "ChildContent", (RenderFragment)(tag => tag.AddContent(0, isOn ? onText : offText)));
            b.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// 添加普通文本列
    /// </summary>
    private void AddTextColumn(RenderTreeBuilder builder, int sequence, string text, int width, string value, Action<string> setValue, Expression<Func<string>> valueExpression)
    {
        // Same region technique as the status columns, so repeated calls can reuse inner numbers 0
        // to 5.
        builder.OpenRegion(sequence);
        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<GoodsFirstApvtableDto, string>>(0);
        builder.AddAttribute(1, "Text", text);
        builder.AddAttribute(2, "Width", width);
        builder.AddAttribute(3, "Field", value);
        builder.AddAttribute(4, "FieldChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.AddAttribute(5, "FieldExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// 分页区
    /// </summary>
    private void BuildPaginationContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ListPagePagination>(0);
        // The pager total is cast to int for the pagination component.
        builder.AddAttribute(1, "Total", (int)vPagerInfo.TotalCount);
        // A page change reloads using the index and size stored by the two changed callbacks
        // below.
        builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
        builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
        builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, value => vPagerInfo.PageIndex = value));
        builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
        builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, value => vPagerInfo.PageSize = value));
        builder.CloseComponent();
    }

    #endregion

    #region 按钮事件

    /// <summary>
    /// 刷新数据
    /// </summary>
    private async Task LoadData()
    {
        // Reloads with the current filters, page and sort, unlike search, which resets to page
        // one.
        await BindingDataSource();
    }

    /// <summary>
    /// 查询按钮点击
    /// </summary>
    private async Task OnSearchClick()
    {
        // New filters may give fewer pages, so the query starts again at the first page.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }
    private async Task OnGoodTypeSelected(int? type)
{
    // A null type clears the goods-type filter.
    vGoodType = type;
    await OnSearchClick();
}

    /// <summary>
    /// 重置按钮点击
    /// </summary>
    private async Task OnResetClick()
    {
        vKeyword = "";
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        vGoodType = null;
        // Sort is cleared along with the filters so the reload uses the query's default order.
        vPagerInfo.SortFieldName = null;
        vPagerInfo.SortOrder = Models.Common.Enums.SortOrder.Unset;
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// 表头列点击排序回调（唯一排序触发点）
    /// </summary>
    private string OnSortColumnChanged(string sortName, BootstrapBlazor.Components.SortOrder sortOrder)
    {
        // Unset clears the field name so no sort column is sent.
        vPagerInfo.SortFieldName = sortOrder == BootstrapBlazor.Components.SortOrder.Unset ? null : sortName;
        // Maps the table's sort enum to the model enum; Asc stays Asc, Desc stays Desc, and any
        // other value becomes Unset.
        vPagerInfo.SortOrder = sortOrder switch
        {
            BootstrapBlazor.Components.SortOrder.Desc => Models.Common.Enums.SortOrder.Desc,
            BootstrapBlazor.Components.SortOrder.Asc => Models.Common.Enums.SortOrder.Asc,
            _ => Models.Common.Enums.SortOrder.Unset
        };
        // A new sort order starts at the first page.
        vPagerInfo.PageIndex = 1;

        // OnSort is a plain synchronous delegate, so the reload is queued through InvokeAsync
        // without awaiting it, and StateHasChanged is called because no event callback will render
        // afterwards.
        InvokeAsync(async () => { await BindingDataSource(); StateHasChanged(); });

        // 阻止组件内部排序，由父组件通过 BindingDataSource 控制
        return string.Empty;
    }

    /// <summary>
    /// 打印按钮点击
    /// </summary>
    private async Task OnPrintClick()
    {
        try
        {
            // Only the first selected row is printed, even in multi-select mode.
            var selected = SelectedRows?.FirstOrDefault();
            // The goods code is the print key, so a row without one is treated like no selection.
            if (selected == null || string.IsNullOrWhiteSpace(selected.GoodCode))
            {
                await Modal.WarningAsync(new ConfirmOptions { Title = "提示", Content = "请先选择要打印的记录" });
                return;
            }
            // The print request names the goods first-approval template module and passes the
            // selected goods code as the data id.
            var input = new PrintReportInput
            {
                ModuleName = ConstDefinition.PrintTemplateModuleGoodsFirstApv,
                DataIds = new List<string> { selected.GoodCode }
            };
            // Any failure from the bridge call lands in the catch and is shown as a print error.
            var result = await BridgeService.CallAsync<PrintReportResult>(BridgeActions.PrintReport, input);
        }
        catch (Exception ex)
        {
            await Modal.ErrorAsync(new ConfirmOptions { Title = "打印失败", Content = ex.Message });
        }
    }

    private void OnViewClick(GoodsFirstApvtableDto item)
    {
        // Rows with an empty id have no detail page to open, so the click does nothing.
        if (item.Id != Guid.Empty)
        {
            Navigation.NavigateTo($"/management/goods/first-approval/{item.Id}");
        }
    }

    /// <summary>
    /// 审批通过按钮点击
    /// </summary>
    private async Task OnApproveClick(GoodsFirstApvtableDto item)
    {
        // An empty id cannot be approved, so the handler stops before asking.
        if (item.Id == Guid.Empty) return;

        var confirmed = await Modal.ConfirmAsync(new ConfirmOptions
        {
            Title = "确认审批",
            Content = "确认通过该商品的首营审批？",
            OkText = "确定",
            CancelText = "取消"
        });

        // Cancelling the dialog leaves the data unchanged.
        if (!confirmed) return;

        try
        {
            // The approval runs on the thread pool; if it throws, neither the success dialog nor
            // the reload happens.
            await Task.Run(() => GoodsBaseinfoDal.FirstApprovalApprove(item.Id));
            await Modal.SuccessAsync(new ConfirmOptions { Title = "操作成功", Content = "审批已通过" });
            // Reloading after success refreshes the row's status tags and its approve link.
            await LoadData();
        }
        catch (Exception ex)
        {
            await Modal.ErrorAsync(new ConfirmOptions { Title = "审批失败", Content = ex.Message });
        }
    }

    private Task OnPrint()
    {
        return Task.CompletedTask;
    }

    #endregion
}
