/*
 * Renders a paged, filterable list of quality-file records with add, edit and soft-delete actions,
 * building its markup directly through RenderTreeBuilder rather than Razor. BuildRenderTree places
 * a tip banner and a ListPageLayout, and the four Build*Content methods fill that layout's search,
 * button, table and pagination slots. Every load goes through BindingDataSource. It reads the
 * shared filter fields and vPagerInfo, runs the DAL query off the render thread, and stores the
 * rows and total count that the table and pager draw next. Search and reset return to page 1
 * before loading, and delete asks for confirmation, soft-deletes, then reloads.
 */
using System.Linq.Expressions;
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality;

[Route("/management/quality/quality-file")]
public class QualityFileList : ComponentBase
{
    [Inject] private DateInitService DateInit { get; set; } = default!;
    [Inject] private ModelCreatorService ModelCreator { get; set; } = default!;
    [Inject] private QualityViewDal QualityViewDal { get; set; } = default!;
    [Inject] private AntDesign.ModalService Modal { get; set; } = default!;
    [Inject] private AppMessageService Message { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// Filter state read by every BindingDataSource call. The date range is seeded from
    /// DateInitService on first load and on reset, and an empty keyword is passed to the DAL as-is.
    /// </summary>
    private string vKeyword = "";
    private DateTime? vStartDate;
    private DateTime? vEndDate;
    /// <summary>
    /// Server-side paging state. The table itself does not paginate, so PageIndex and PageSize go
    /// straight to the DAL, and TotalCount comes back from it for the pager.
    /// </summary>
    private PagerInfo vPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize,
        TotalCount = 0
    };
    /// <summary>
    /// Rows of the current page only, replaced as a whole on each successful load and kept
    /// unchanged when a load fails.
    /// </summary>
    private List<GspQualityfilesDto> tableData = new();
    private BootstrapBlazor.Components.Table<GspQualityfilesDto>? dgvList;
    /// <summary>
    /// Two-way bound to the table, so this reflects whatever the table reports as selected.
    /// </summary>
    private List<GspQualityfilesDto> SelectedRows = new();
    /// <summary>
    /// Toggled by ListPageLayout and passed to the table as IsMultipleSelect on the next render.
    /// </summary>
    private bool vMultiSelect = false;
    /// <summary>
    /// Drives the loading overlay in BuildTableContent. It stays true only between the start and
    /// end of BindingDataSource.
    /// </summary>
    private bool loading = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Each slot is handed a method group cast to RenderFragment, so the slot content is
        // rebuilt from current field values every time the layout renders it.
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
        {
            content.AddMarkupContent(2, "<div class=\"page-title\">药品质量档案</div>\r\n    ");
            content.OpenComponent<GspTipBanner>(3);
            content.AddAttribute(4, "Title", "GSP 第三十六、八十五条");
            content.AddAttribute(5, "Text", "GSP 第三十六条要求建立 <strong>有效期管理、不合格药品处理、质量查询、教育培训、记录管理、药品追溯</strong> 等质量管理制度; 第八十五条要求 <strong>采用计算机系统对库存药品有效期进行自动跟踪和控制, 采取近效期预警及超过有效期自动锁定等措施</strong>。");
            content.AddAttribute(6, "SourceUrl", "https://www.samr.gov.cn/zw/zfxxgk/fdzdgknr/bgt/art/2023/art_bc07ffdb7a1c4e46be371ac5a4a65f9c.html");
            content.AddAttribute(7, "SourceText", "GSP 原文");
            content.CloseComponent();
            content.AddMarkupContent(8, "\r\n    ");
            content.OpenComponent<ListPageLayout>(9);
            content.AddAttribute(10, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => { vMultiSelect = v; }));
            content.AddAttribute(11, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
            content.AddAttribute(12, "SearchContent", (RenderFragment)BuildSearchContent);
            content.AddAttribute(13, "ButtonContent", (RenderFragment)BuildButtonContent);
            content.AddAttribute(14, "TableContent", (RenderFragment)BuildTableContent);
            content.AddAttribute(15, "PaginationContent", (RenderFragment)BuildPaginationContent);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildSearchContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex gap-4 flex-wrap items-center");
        builder.AddMarkupContent(2, "<span>查询时间</span>\r\n                ");

        builder.OpenComponent<DateRangePicker>(3);
        // Changing the range also runs a search, which resets to page 1. StartValueChanged and
        // EndValueChanged store the two ends of the range.
        builder.AddAttribute(4, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
        builder.AddAttribute(5, "StartValue", vStartDate);
        builder.AddAttribute(6, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => { vStartDate = value; }));
        builder.AddAttribute(7, "EndValue", vEndDate);
        builder.AddAttribute(8, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => { vEndDate = value; }));
        builder.CloseComponent();
        builder.AddMarkupContent(9, "\r\n                ");

        builder.OpenComponent<AntDesign.Input<string>>(10);
        builder.AddAttribute(11, "Placeholder", "请输入商品码/商品名称/性状");
        builder.AddAttribute(12, "Style", "flex: 1; min-width: 150px;");
        builder.AddAttribute(13, "Value", vKeyword);
        builder.AddAttribute(14, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { vKeyword = value; }));
        // Paired with Value and ValueChanged in the usual Blazor binding triple, so the input
        // knows which field it edits.
        builder.AddAttribute(15, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
        builder.CloseComponent();
        builder.AddMarkupContent(16, "\r\n                ");

        builder.OpenComponent<AntDesign.Button>(17);
        builder.AddAttribute(18, "Type", "primary");
        builder.AddAttribute(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        builder.AddAttribute(20, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(0, "查询")));
        builder.CloseComponent();
        builder.AddMarkupContent(21, "\r\n                ");

        builder.OpenComponent<AntDesign.Button>(22);
        builder.AddAttribute(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
        builder.AddAttribute(24, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(0, "重置")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// The add button is passed to PermView as child content together with the action name "Add".
    /// Whether the button appears depends on PermView.
    /// </summary>
    private void BuildButtonContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex justify-start");
        builder.OpenComponent<PermView>(2);
        builder.AddAttribute(3, "Action", "Add");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(perm =>
        {
            perm.OpenComponent<AntDesign.Button>(0);
            perm.AddAttribute(1, "Type", "primary");
            perm.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
            perm.AddAttribute(3, "ChildContent", (RenderFragment)(label =>
            {
                label.OpenComponent<AntDesign.Icon>(0);
                label.AddAttribute(1, "Type", "plus");
                label.CloseComponent();
                label.AddMarkupContent(2, " 新增质量档案");
            }));
            perm.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void BuildTableContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BootstrapBlazor.Components.Table<GspQualityfilesDto>>(0);
        // The table receives only the current page, so the row numbers and the pager have to
        // account for the page offset themselves.
        builder.AddAttribute(1, "Items", (IEnumerable<GspQualityfilesDto>)tableData);
        builder.AddAttribute(2, "IsBordered", true);
        builder.AddAttribute(3, "ShowEmpty", true);
        builder.AddAttribute(4, "EmptyText", "未查询到相关数据");
        builder.AddAttribute(5, "IsMultipleSelect", vMultiSelect);
        builder.AddAttribute(6, "ShowToolbar", false);
        builder.AddAttribute(7, "ShowSearch", false);
        builder.AddAttribute(8, "ShowExtendButtons", false);
        builder.AddAttribute(9, "ShowDefaultButtons", false);
        // Built-in pagination is off because BuildPaginationContent and the DAL handle paging.
        builder.AddAttribute(10, "IsPagination", false);
        builder.AddAttribute(11, "ClickToSelect", true);
        // Virtual scrolling works with a fixed row height, which is why RowHeight is set alongside
        // it.
        builder.AddAttribute(12, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
        builder.AddAttribute(13, "RowHeight", 42f);
        builder.AddAttribute(14, "ColumnMinWidth", (int?)150);
        builder.AddAttribute(15, "SelectedRows", SelectedRows);
        builder.AddAttribute(16, "SelectedRowsChanged", EventCallback.Factory.Create<List<GspQualityfilesDto>>(this, value => { SelectedRows = value; }));
        builder.AddAttribute(17, "TableColumns", (RenderFragment<GspQualityfilesDto>)(context => columns =>
        {
            // The row number is the page offset plus the row's position in tableData. For example,
            // on page 3 with PageSize 20, the third row gives 2 + 1 + (3 - 1) * 20 = 43. The Id
            // binding only satisfies the column's generic field, because the template replaces the
            // cell content.
            AddColumn(columns, 0, "序号", 60, context.Id, v => context.Id = v, () => context.Id,
                align: BootstrapBlazor.Components.Alignment.Center,
                template: item => cell => cell.AddContent(0, tableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize));
            AddColumn(columns, 1, "商品码", 100, context.GoodCode, v => context.GoodCode = v, () => context.GoodCode);
            AddColumn(columns, 2, "商品名称", 160, context.GoodName, v => context.GoodName = v, () => context.GoodName);
            AddColumn(columns, 3, "性状", 100, context.Characters, v => context.Characters = v, () => context.Characters);
            AddColumn(columns, 4, "体积", 80, context.Volume, v => context.Volume = v, () => context.Volume);
            // A null RegisterDate renders as an empty cell. Otherwise it shows as year-month-day.
            AddColumn(columns, 5, "登记日期", 100, context.RegisterDate, v => context.RegisterDate = v, () => context.RegisterDate,
                template: item => cell => cell.AddContent(0, item.Row.RegisterDate?.ToString("yyyy-MM-dd")));
            AddColumn(columns, 6, "在库质量检查", 150, context.InQltyChkCase, v => context.InQltyChkCase = v, () => context.InQltyChkCase);
            AddColumn(columns, 7, "对外质量检查", 150, context.OutQltyChkCase, v => context.OutQltyChkCase = v, () => context.OutQltyChkCase);
            AddColumn(columns, 8, "质量查询情况", 150, context.QltyQueryCase, v => context.QltyQueryCase = v, () => context.QltyQueryCase);
            AddColumn(columns, 9, "质量标准变更", 150, context.QltyStdChangeCase, v => context.QltyStdChangeCase = v, () => context.QltyStdChangeCase);
            AddColumn(columns, 10, "标签说明书", 150, context.LabelReadmeCase, v => context.LabelReadmeCase = v, () => context.LabelReadmeCase);
            // A null width leaves Width unset, so this column takes the table's default sizing
            // with ColumnMinWidth 150.
            AddColumn(columns, 11, "备注", null, context.Remark, v => context.Remark = v, () => context.Remark);
            // Id serves again only as the column's field. The fixed column's template draws the
            // per-row edit and delete links.
            AddColumn(columns, 12, "操作", 120, context.Id, v => context.Id = v, () => context.Id,
                isFixed: true,
                template: item => cell => BuildActionButtons(cell, item.Row));
        }));
        builder.AddComponentReferenceCapture(18, value => dgvList = (BootstrapBlazor.Components.Table<GspQualityfilesDto>)value);
        builder.CloseComponent();

        // The overlay is drawn after the table so it sits over it while BindingDataSource is
        // running.
        if (loading)
        {
            builder.AddMarkupContent(19, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
        }
    }

    /// <summary>
    /// Adds one TableColumn bound to a row field. Width, Align, Fixed and Template are emitted only
    /// when given, so the column's own defaults apply otherwise.
    /// </summary>
    private void AddColumn<TField>(
        RenderTreeBuilder builder,
        int sequence,
        string text,
        int? width,
        TField field,
        Action<TField> setField,
        Expression<Func<TField>> fieldExpression,
        BootstrapBlazor.Components.Alignment? align = null,
        bool isFixed = false,
        RenderFragment<TableColumnContext<GspQualityfilesDto, TField>>? template = null)
    {
        // The region gives each column its own sequence space. That lets the fixed sequence
        // numbers below repeat for every column without clashing, and the caller's sequence keeps
        // column order stable for diffing.
        builder.OpenRegion(sequence);
        builder.OpenComponent<BootstrapBlazor.Components.TableColumn<GspQualityfilesDto, TField>>(0);
        builder.AddAttribute(1, "Text", text);
        if (width.HasValue)
        {
            builder.AddAttribute(2, "Width", width);
        }
        if (align.HasValue)
        {
            builder.AddAttribute(3, "Align", align);
        }
        if (isFixed)
        {
            builder.AddAttribute(4, "Fixed", true);
        }
        builder.AddAttribute(5, "Field", field);
        // Field, FieldChanged and FieldExpression form the binding triple TableColumn expects. The
        // expression identifies which row property the column represents.
        builder.AddAttribute(6, "FieldChanged", EventCallback.Factory.Create<TField>(this, setField));
        builder.AddAttribute(7, "FieldExpression", fieldExpression);
        if (template != null)
        {
            builder.AddAttribute(8, "Template", template);
        }
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Both links are wrapped in PermView with the actions "Edit" and "Delete". Each handler
    /// captures this row, so the click acts on that row's Id.
    /// </summary>
    private void BuildActionButtons(RenderTreeBuilder builder, GspQualityfilesDto row)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "action-btns");

        builder.OpenComponent<PermView>(2);
        builder.AddAttribute(3, "Action", "Edit");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(perm =>
        {
            perm.OpenElement(0, "a");
            perm.AddAttribute(1, "class", "btn-action-edit");
            perm.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(row.Id)));
            perm.AddMarkupContent(3, "编辑");
            perm.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\r\n                                ");

        builder.OpenComponent<PermView>(6);
        builder.AddAttribute(7, "Action", "Delete");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(perm =>
        {
            perm.OpenElement(0, "a");
            perm.AddAttribute(1, "class", "btn-action-delete");
            perm.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeleteClick(row.Id)));
            perm.AddMarkupContent(3, "删除");
            perm.CloseElement();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// The pager shows the total returned by the last load. TotalCount is narrowed to int for the
    /// component.
    /// </summary>
    private void BuildPaginationContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ListPagePagination>(0);
        builder.AddAttribute(1, "Total", (int)vPagerInfo.TotalCount);
        // BindingDataSource reads vPagerInfo directly, so the page it fetches is whatever
        // PageIndexChanged and PageSizeChanged have stored by the time OnPageChanged fires.
        builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
        builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
        builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, value => { vPagerInfo.PageIndex = value; }));
        builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
        builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, value => { vPagerInfo.PageSize = value; }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The default date range must be set before the first load, or the query would run with no
    /// date bounds.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        await BindingDataSource();
    }

    /// <summary>
    /// This is the single path that refreshes the grid. On failure it shows the exception message
    /// and leaves the previous rows and total in place, and it never throws to its callers.
    /// </summary>
    private async Task BindingDataSource()
    {
        loading = true;
        try
        {
            // The DAL call is synchronous, so Task.Run keeps it off the render thread. That lets
            // the component render the loading overlay while it waits.
            var result = await Task.Run(() =>
                QualityViewDal.GetQualityFilesList(
                    vKeyword,
                    vStartDate,
                    vEndDate,
                    vPagerInfo.PageIndex,
                    vPagerInfo.PageSize
                )
            );
            // A null row list becomes empty, so the table shows its empty text instead of failing.
            // Item2 is the total count across all pages.
            tableData = result.Item1 ?? new List<GspQualityfilesDto>();
            vPagerInfo.TotalCount = result.Item2;
        }
        catch (Exception ex)
        {
            await Message.Error($"加载数据失败: {ex.Message}");
        }
        finally
        {
            // Cleared in finally, so the overlay goes away even when the query throws.
            loading = false;
        }
    }

    private async Task OnSearchClick()
    {
        // Returning to page 1 keeps a narrower filter from requesting a page beyond its new last
        // page.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// Restores the same defaults as the first load, then fetches page 1 again.
    /// </summary>
    private async Task OnResetClick()
    {
        vKeyword = "";
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// Add and edit share one route: without an id it opens an empty form, and with an id it opens
    /// that record.
    /// </summary>
    private void OnAddClick()
    {
        Navigation.NavigateTo($"/management/quality/edit/quality-file");
    }

    private void OnEditClick(Guid id)
    {
        Navigation.NavigateTo($"/management/quality/edit/quality-file/{id}");
    }

    /// <summary>
    /// Does nothing unless the user confirms. A failed delete shows an error and skips the reload,
    /// so the row stays listed.
    /// </summary>
    private async Task OnDeleteClick(Guid id)
    {
        var confirm = await Modal.ConfirmAsync(new AntDesign.ConfirmOptions
        {
            Title = "确认删除",
            Content = "确定要删除这条记录吗？",
            OkText = "确定",
            CancelText = "取消"
        });
        if (!confirm) return;

        try
        {
            // Passes the table name with the id, so this DAL method is not tied to quality files.
            // The record is soft-deleted rather than removed.
            await Task.Run(() => QualityViewDal.SoftDelete("GspQualityfiles", id));
            // The reload runs before the success message, so the list no longer shows the deleted
            // row when the message appears. If the reload itself fails, BindingDataSource reports
            // its own error.
            await BindingDataSource();
            await Message.Success("删除成功");
        }
        catch (Exception ex)
        {
            await Message.Error($"删除失败: {ex.Message}");
        }
    }

    private Task OnPrint()
    {
        return Task.CompletedTask;
    }
}
