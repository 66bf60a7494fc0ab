/*
 * Shows a paged list of suppliers for first-approval review, with the whole UI built in code
 * through RenderTreeBuilder instead of markup. BuildRenderTree places a ListPageLayout inside a
 * FrameContainer and fills the layout's search, button, table and pagination slots from the Build*
 * methods. The filter fields, vPagerInfo and TableData are shared state. The search controls and
 * pager write into them, and BindingDataSource reads them, queries SupplierDal on a worker thread
 * and replaces the table rows. Search and reset move back to page 1 before reloading. Row links
 * navigate to the edit or approval routes, and printing sends the first selected row's id over the
 * WebView bridge.
 */
using System.Linq.Expressions;
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using static Jalvanor.Erp.Models.Common.Definitions.ConstDefinition;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Supplier;

/// <summary>
/// The class derives from ComponentBase directly, so everything the page shows comes from
/// BuildRenderTree and the fragments it passes on.
/// </summary>
[Route("/management/supplier/first-approval")]
public class SupplierFirstApprovalList : ComponentBase
{
    [Inject] private ICurrentUser CurrentUser { get; set; } = null!;
    [Inject] private WebViewBridgeService BridgeService { get; set; } = null!;
    [Inject] private SupplierDal SupplierDal { get; set; } = null!;
    [Inject] private AppMessageService Message { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    /// <summary>
    /// The table's SelectedRowsChanged callback replaces this list as a whole; OnPrintClick reads
    /// only its first entry.
    /// </summary>
    private List<SupplierDto> SelectedRows { get; set; } = [];
    /// <summary>
    /// Set by the layout's selection-mode callback and passed to the table as IsMultipleSelect on
    /// the next render.
    /// </summary>
    private bool vMultiSelect;
    /// <summary>
    /// Starts as an empty string rather than null; BindingDataSource uppercases it before sending
    /// it to the DAL.
    /// </summary>
    private string vKeyword = "";
    private List<SupplierDto> TableData = [];
    /// <summary>
    /// Assigned through the component reference capture in BuildTableContent.
    /// </summary>
    private BootstrapBlazor.Components.Table<SupplierDto>? dgvList;
    /// <summary>
    /// Holds "pending", "approved" or "rejected" from the status select, or null after a reset, and
    /// is passed to GetFirstApprovalList unchanged.
    /// </summary>
    private string? vApprovalStatus;
    /// <summary>
    /// True only while BindingDataSource runs; BuildTableContent reads it to add the loading
    /// overlay.
    /// </summary>
    private bool Loading;

    /// <summary>
    /// PageIndex is 1-based, which the row-number column relies on; TotalCount is filled from each
    /// successful load.
    /// </summary>
    private PagerInfo vPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize
    };

    /// <summary>
    /// Every fragment has its own sequence space, so each Build* method numbers from 0. These
    /// numbers must stay constant literals so the renderer's diffing matches frames between
    /// renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(page =>
        {
            page.AddMarkupContent(2, "<div class=\"page-title\">企业首营审批</div>");
            page.OpenComponent<ListPageLayout>(3);
            // Because the callback is created with this as receiver, changing the mode re-renders
            // the page and the table picks up the new IsMultipleSelect.
            page.AddAttribute(4, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, value => { vMultiSelect = value; }));
            page.AddAttribute(5, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
            // The Build* methods match the RenderFragment signature, so the method groups are cast
            // and passed directly as slot content.
            page.AddAttribute(6, "SearchContent", (RenderFragment)BuildSearchContent);
            page.AddAttribute(7, "ButtonContent", (RenderFragment)BuildButtonContent);
            page.AddAttribute(8, "TableContent", (RenderFragment)BuildTableContent);
            page.AddAttribute(9, "PaginationContent", (RenderFragment)BuildPaginationContent);
            page.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildSearchContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex gap-4 flex-wrap");

        builder.OpenComponent<BootstrapInput<string>>(2);
        builder.AddAttribute(3, "PlaceHolder", "请输入查询条件...");
        builder.AddAttribute(4, "style", "flex: 1; min-width: 200px;");
        // Value, ValueChanged and ValueExpression together form the two-way binding. Typing only
        // updates vKeyword; no query runs until the search button is clicked.
        builder.AddAttribute(5, "Value", vKeyword);
        builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { vKeyword = value; }));
        builder.AddAttribute(7, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Select<string, string>>(8);
        builder.AddAttribute(9, "Placeholder", "全部状态");
        builder.AddAttribute(10, "Style", "width: 180px;");
        builder.AddAttribute(11, "AllowClear", true);
        builder.AddAttribute(12, "Value", vApprovalStatus);
        builder.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { vApprovalStatus = value; }));
        // The null-forgiving operator is there only because the expression is typed Func<string>;
        // the field itself may be null.
        builder.AddAttribute(14, "ValueExpression", (Expression<Func<string>>)(() => vApprovalStatus!));
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(options =>
        {
            options.OpenElement(16, "AntDesign.SelectOptions");
            options.OpenComponent<AntDesign.SelectOption<string, string>>(17);
            // These option values are the same strings GetApprovalStatus returns, so the filter
            // and the status column use one vocabulary.
            options.AddAttribute(18, "Value", "pending");
            options.AddAttribute(19, "Label", "待审批");
            options.CloseComponent();
            options.OpenComponent<AntDesign.SelectOption<string, string>>(20);
            options.AddAttribute(21, "Value", "approved");
            options.AddAttribute(22, "Label", "已通过");
            options.CloseComponent();
            options.OpenComponent<AntDesign.SelectOption<string, string>>(23);
            options.AddAttribute(24, "Value", "rejected");
            options.AddAttribute(25, "Label", "未通过");
            options.CloseComponent();
            options.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(26);
        builder.AddAttribute(27, "Type", "primary");
        builder.AddAttribute(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        builder.AddAttribute(29, "ChildContent", (RenderFragment)(content => content.AddContent(30, "查询")));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(31);
        builder.AddAttribute(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
        builder.AddAttribute(33, "ChildContent", (RenderFragment)(content => content.AddContent(34, "重置")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildButtonContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex justify-start");
        builder.AddAttribute(2, "style", "gap: 8px;");

        // The add button is the ChildContent of a PermView with Action "Add"; the row links use
        // the same wrapper with "Edit" and "Audit".
        builder.OpenComponent<PermView>(3);
        builder.AddAttribute(4, "Action", "Add");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(perm =>
        {
            perm.OpenComponent<AntDesign.Button>(6);
            perm.AddAttribute(7, "Type", "primary");
            perm.AddAttribute(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
            perm.AddAttribute(9, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<AntDesign.Icon>(10);
                content.AddAttribute(11, "Type", "plus");
                content.CloseComponent();
                content.AddContent(12, " 新增");
            }));
            perm.CloseComponent();
        }));
        builder.CloseComponent();

        // This button calls OnPrintClick, not the layout's OnPrint callback.
        builder.OpenComponent<AntDesign.Button>(13);
        builder.AddAttribute(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPrintClick));
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<AntDesign.Icon>(16);
            content.AddAttribute(17, "Type", "printer");
            content.CloseComponent();
            content.AddContent(18, " 打印");
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildTableContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BootstrapBlazor.Components.Table<SupplierDto>>(0);
        builder.AddAttribute(1, "ColumnMinWidth", (int?)180);
        builder.AddAttribute(2, "Items", (IEnumerable<SupplierDto>)TableData);
        builder.AddAttribute(3, "IsBordered", true);
        builder.AddAttribute(4, "ShowEmpty", true);
        builder.AddAttribute(5, "EmptyText", "未查询到相关数据");
        builder.AddAttribute(6, "IsMultipleSelect", vMultiSelect);
        builder.AddAttribute(7, "ShowToolbar", false);
        builder.AddAttribute(8, "ShowSearch", false);
        builder.AddAttribute(9, "ShowExtendButtons", false);
        builder.AddAttribute(10, "ShowDefaultButtons", false);
        // Paging happens on the server through ListPagePagination, so the table only ever holds
        // the current page in TableData.
        builder.AddAttribute(11, "IsPagination", false);
        builder.AddAttribute(12, "ClickToSelect", true);
        // Virtual scrolling uses the fixed RowHeight below to work out row positions.
        builder.AddAttribute(13, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
        builder.AddAttribute(14, "RowHeight", 42f);
        builder.AddAttribute(15, "SelectedRows", SelectedRows);
        builder.AddAttribute(16, "SelectedRowsChanged", EventCallback.Factory.Create<List<SupplierDto>>(this, value => { SelectedRows = value; }));
        // The context row is used only to build the field bindings in BuildColumns; cell content
        // comes from each template's item.Row.
        builder.AddAttribute(17, "TableColumns", (RenderFragment<SupplierDto>)(context => columns => BuildColumns(columns, context)));
        builder.AddComponentReferenceCapture(18, value => dgvList = (BootstrapBlazor.Components.Table<SupplierDto>)value);
        builder.CloseComponent();

        // The overlay is a sibling rendered after the table. Because Loading is set before
        // BindingDataSource first awaits, the render at that await shows it while the query runs.
        if (Loading)
        {
            builder.AddMarkupContent(19, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div><span>数据加载中...</span></div></div>");
        }
    }

    private void BuildColumns(RenderTreeBuilder builder, SupplierDto context)
    {
        // The row number is the row's position in the current page plus the rows on earlier pages.
        // For example, index 4 on page 3 with a page size of 20 gives 4 + 1 + 2 × 20 = 45.
        AddColumn(builder, 0, "序号", 60, context.Id, value => context.Id = value, () => context.Id,
            item => cell => cell.AddContent(0, TableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize),
            BootstrapBlazor.Components.Alignment.Center);

        // Columns without a template leave cell display to the table's default rendering of Field.
        // Column sequences step by 10 because AddColumn uses offsets up to +8.
        AddColumn(builder, 10, "供货商编号", 120, context.SupplierCode, value => context.SupplierCode = value, () => context.SupplierCode);

        // A null width skips the Width attribute for this column.
        AddColumn(builder, 20, "供货单位名称", null, context.SupplierName, value => context.SupplierName = value, () => context.SupplierName);

        AddColumn(builder, 30, "供货单位地址", 200, context.CompanyRegisterAddress, value => context.CompanyRegisterAddress = value, () => context.CompanyRegisterAddress);

        AddColumn(builder, 40, "供货单位简码", 120, context.SupplierDoCode, value => context.SupplierDoCode = value, () => context.SupplierDoCode);

        AddColumn(builder, 50, "统一社会信用代码", 180, context.CocialCreditCode, value => context.CocialCreditCode = value, () => context.CocialCreditCode);

        AddColumn(builder, 60, "联系人(业务员)", 120, context.ContactSalesperson, value => context.ContactSalesperson = value, () => context.ContactSalesperson);

        AddColumn(builder, 70, "联系方式", 120, context.SalespersonContactMethod, value => context.SalespersonContactMethod = value, () => context.SalespersonContactMethod);

        // A missing modification time is shown as "-"; otherwise only the date part is shown, as
        // yyyy-MM-dd.
        AddColumn(builder, 80, "更新时间", 120, context.LastModificationTime, value => context.LastModificationTime = value, () => context.LastModificationTime,
            item => cell => cell.AddContent(0, item.Row.LastModificationTime?.ToString("yyyy-MM-dd") ?? "-"));

        // The column is bound to IsFirstApv, but the tag shows the three-way status worked out
        // from both IsFirstApv and DataStatus.
        AddColumn(builder, 90, "首营状态", 90, context.IsFirstApv, value => context.IsFirstApv = value, () => context.IsFirstApv,
            item => cell =>
            {
                var status = GetApprovalStatus(item.Row);
                cell.OpenComponent<AntDesign.Tag>(0);
                cell.AddAttribute(1, "Color", GetApprovalColor(status));
                cell.AddAttribute(2, "ChildContent", (RenderFragment)(tag => tag.AddContent(3, GetApprovalText(status))));
                cell.CloseComponent();
            });

        // The tag colour and text both come from DataStatus through the two SupplierStatus
        // switches below.
        AddColumn(builder, 100, "资料状态", 90, context.DataStatus, value => context.DataStatus = value, () => context.DataStatus,
            item => cell =>
            {
                cell.OpenComponent<AntDesign.Tag>(0);
                cell.AddAttribute(1, "Color", GetStatusColor(item.Row.DataStatus));
                cell.AddAttribute(2, "ChildContent", (RenderFragment)(tag => tag.AddContent(3, GetStatusText(item.Row.DataStatus))));
                cell.CloseComponent();
            });

        // This column is bound to Id only because AddColumn needs a field. Its cells hold just the
        // action links, and it is fixed in place.
        AddColumn(builder, 110, "操作", 110, context.Id, value => context.Id = value, () => context.Id,
            item => cell =>
            {
                cell.OpenElement(0, "div");
                cell.AddAttribute(1, "class", "action-btns");

                cell.OpenComponent<PermView>(2);
                cell.AddAttribute(3, "Action", "Edit");
                cell.AddAttribute(4, "ChildContent", (RenderFragment)(perm =>
                {
                    perm.OpenElement(5, "a");
                    perm.AddAttribute(6, "class", "btn-action-edit");
                    // The lambda captures item.Row, so each link acts on its own row rather than
                    // on the column context.
                    perm.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(item.Row)));
                    perm.AddContent(8, "编辑");
                    perm.CloseElement();
                }));
                cell.CloseComponent();

                cell.OpenComponent<PermView>(9);
                cell.AddAttribute(10, "Action", "Audit");
                cell.AddAttribute(11, "ChildContent", (RenderFragment)(perm =>
                {
                    perm.OpenElement(12, "a");
                    perm.AddAttribute(13, "class", "btn-action-detail");
                    perm.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnApproveClick(item.Row)));
                    perm.AddContent(15, "审批");
                    perm.CloseElement();
                }));
                cell.CloseComponent();

                cell.CloseElement();
            },
            isFixed: true);
    }

    /// <summary>
    /// Adds one TableColumn whose attributes use fixed offsets from sequence. Optional attributes
    /// that are left out simply skip their offset, which keeps every other attribute's sequence
    /// number stable.
    /// </summary>
    private void AddColumn<TType>(RenderTreeBuilder builder, int sequence, string text, int? width,
        TType field, Action<TType> setField, Expression<Func<TType>> fieldExpression,
        RenderFragment<TableColumnContext<SupplierDto, TType>>? template = null,
        BootstrapBlazor.Components.Alignment? align = null, bool isFixed = false)
    {
        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<SupplierDto, TType>>(sequence);
        builder.AddAttribute(sequence + 1, "Text", text);
        if (width.HasValue) builder.AddAttribute(sequence + 2, "Width", width);
        if (align.HasValue) builder.AddAttribute(sequence + 3, "Align", align);
        if (isFixed) builder.AddAttribute(sequence + 4, "Fixed", true);
        builder.AddAttribute(sequence + 5, "Field", field);
        builder.AddAttribute(sequence + 6, "FieldChanged", EventCallback.Factory.Create(this, setField));
        builder.AddAttribute(sequence + 7, "FieldExpression", fieldExpression);
        if (template != null) builder.AddAttribute(sequence + 8, "Template", template);
        builder.CloseComponent();
    }

    private void BuildPaginationContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ListPagePagination>(0);
        builder.AddAttribute(1, "Total", (int)vPagerInfo.TotalCount);
        // After a page change, BindingDataSource reloads using whatever PageIndex and PageSize the
        // two change callbacks have written into vPagerInfo.
        builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
        builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
        builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, value => { vPagerInfo.PageIndex = value; }));
        builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
        builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, value => { vPagerInfo.PageSize = value; }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // The first load runs with an empty keyword, no status filter and page 1.
        await BindingDataSource();
    }

    private async Task BindingDataSource()
    {
        // This is set before the await so the render at the await point shows the overlay.
        Loading = true;

        try
        {
            // The DAL call is synchronous, so Task.Run keeps it off the render thread while
            // returning the rows and the total count as a tuple. A null keyword is sent as an
            // empty string.
            var (rows, total) = await Task.Run(() =>
                SupplierDal.GetFirstApprovalList(CurrentUser.TenantId,
                    vKeyword?.ToUpper() ?? "", vApprovalStatus,
                    vPagerInfo.PageIndex, vPagerInfo.PageSize));

            // Adapt maps the returned rows to SupplierDto. A null result becomes an empty list, so
            // the table shows its EmptyText.
            TableData = rows?.Adapt<List<SupplierDto>>() ?? [];
            vPagerInfo.TotalCount = total;
        }
        catch (Exception ex)
        {
            // On failure the previous TableData and TotalCount stay in place, and only the error
            // message is shown.
            await Message.Error($"加载失败: {ex.Message}");
        }
        finally
        {
            // The finally block clears the flag on both the success and the error path, so the
            // overlay cannot stay visible after a failed load.
            Loading = false;
        }
    }

    /// <summary>
    /// IsFirstApv is checked first. If it is false, an Audit data status means "pending", and any
    /// other status counts as "rejected". For example, IsFirstApv false with DataStatus Normal
    /// gives "rejected", which shows as a red 未通过 tag.
    /// </summary>
    private string GetApprovalStatus(SupplierDto s)
    {
        if (s.IsFirstApv) return "approved";
        if (s.DataStatus == Models.Common.Enums.SupplierStatus.Audit) return "pending";
        return "rejected";
    }

    /// <summary>
    /// GetApprovalStatus returns only the three listed strings, so the default branch covers any
    /// other input.
    /// </summary>
    private string GetApprovalColor(string status) => status switch
    {
        "approved" => "green",
        "pending" => "orange",
        "rejected" => "red",
        _ => "default"
    };

    private string GetApprovalText(string status) => status switch
    {
        "approved" => "已通过",
        "pending" => "待审批",
        "rejected" => "未通过",
        _ => "未知"
    };

    /// <summary>
    /// Colours the 资料状态 tag. Any SupplierStatus value not listed here falls back to "default", and
    /// GetStatusText gives 未知 for it.
    /// </summary>
    private string GetStatusColor(SupplierStatus status) => status switch
    {
        SupplierStatus.Normal => "green",
        SupplierStatus.Audit => "orange",
        SupplierStatus.Blocked => "red",
        _ => "default"
    };

    private string GetStatusText(SupplierStatus status) => status switch
    {
        SupplierStatus.Normal => "使用中",
        SupplierStatus.Audit => "未审核",
        SupplierStatus.Blocked => "禁止使用",
        _ => "未知"
    };

    /// <summary>
    /// Even in multi-select mode only the first selected row is printed. Only an exception from the
    /// bridge call produces an error message; the returned result is not inspected.
    /// </summary>
    private async Task OnPrintClick()
    {
        try
        {
            var selected = SelectedRows.FirstOrDefault();
            if (selected is null)
            {
                await Message.Warning("请先选择要打印的记录");
                return;
            }

            // The module name is a constant from the statically imported ConstDefinition, and
            // DataIds holds just the one row id as a string.
            var input = new PrintReportInput
            {
                ModuleName = PrintTemplateModuleEntpFirstApv,
                DataIds = [selected.Id.ToString()]
            };
            await BridgeService.CallAsync<PrintReportResult>(BridgeActions.PrintReport, input);
        }
        catch (Exception ex)
        {
            await Message.Error($"打印失败: {ex.Message}");
        }
    }

    private async Task OnSearchClick()
    {
        // Going back to page 1 makes sure a narrower filter starts at its first page rather than
        // at the old page index.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task OnResetClick()
    {
        // Resetting clears both filters in state; the bound input and select show the cleared
        // values on the next render.
        vKeyword = "";
        vApprovalStatus = null;
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// The edit route without an id is used to create a new supplier.
    /// </summary>
    private void OnAddClick() =>
        Navigation.NavigateTo("/management/supplier/edit");

    private void OnEditClick(SupplierDto item) =>
        Navigation.NavigateTo($"/management/supplier/edit/{item.Id}");

    /// <summary>
    /// Approval has its own route, separate from the plain edit page.
    /// </summary>
    private void OnApproveClick(SupplierDto item) =>
        Navigation.NavigateTo($"/management/supplier/first-approval/edit/{item.Id}");

    /// <summary>
    /// This is the layout's OnPrint handler and returns without doing anything; the toolbar's print
    /// button uses OnPrintClick instead.
    /// </summary>
    private Task OnPrint() => Task.CompletedTask;
}
