/*
 * A stock-destroy order list page whose markup is built entirely in code. Filter values live in
 * private fields that the search controls update two-way. The date picker, the query button and
 * the reset button reset to page 1 and call BindingDataSource. BindingDataSource turns those
 * fields into a GetStockDestroyMainListParam, runs the DAL query on a thread-pool task, and
 * replaces TableData and the total count. The pager reloads the page the same way. Row actions
 * either navigate to the edit route or delete through the DAL and then reload, and the Loading
 * flag drives an overlay drawn over the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Inventory;

/// <summary>
/// 销毁管理 - 销毁单列表页。
/// </summary>
[Microsoft.AspNetCore.Components.Route("/management/inventory/destroy")]
public class StockDestroyList : ComponentBase
{
    // ── 服务 ──
    [Inject] private Services.DateInitService DateInit { get; set; } = default!;
    [Inject] private ICurrentUser CurrentUser { get; set; } = default!;
    [Inject] private Services.AppMessageService Message { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    /// <summary>
    /// Used for both the list query and deletion, and every call to it below goes through Task.Run.
    /// </summary>
    [Inject] private Dals.TradeStockDestroyDal DestroyDal { get; set; } = default!;

    /// <summary>
    /// Set by ListPageLayout's selection-mode callback and fed to the table's IsMultipleSelect, so
    /// toggling the mode re-renders the grid with or without row checkboxes.
    /// </summary>
    private bool vMultiSelect = false;
    /// <summary>
    /// Assigned by the component reference capture in RenderTableContent after the table first
    /// renders; it is null until then.
    /// </summary>
    private Table<StockDestroyMainDto> UcMainGrid = default!;
    /// <summary>
    /// True only while BindingDataSource is running; RenderTableContent draws the loading overlay
    /// whenever it is set.
    /// </summary>
    private bool Loading = false;
    /// <summary>
    /// Replaced with whatever list the table reports through SelectedRowsChanged, so it is the
    /// table's own selection list rather than a copy.
    /// </summary>
    private List<StockDestroyMainDto> SelectedRows = new();

    // ── 查询参数 ──
    private string? vKeyword;
    /// <summary>
    /// Radio value: 99 means "all", 0 pending, 1 audited, 2 rejected; BindingDataSource maps 99 and
    /// any other unknown value to AuditStatus.PendingAndAudited, so "all" does not include rejected
    /// orders.
    /// </summary>
    private int vAuditStatus = 99;
    /// <summary>
    /// Starts null, is set back to null by reset, and is passed unchanged as the DestroyReason
    /// filter; clearing the select also writes back through ValueChanged.
    /// </summary>
    private string vDestroyReason = null!;
    /// <summary>
    /// Both bounds are filled from DateInit on initialisation and on reset; the end bound is
    /// widened to the next midnight only when the query is built.
    /// </summary>
    private DateTime? vStartDate;
    private DateTime? vEndDate;

    // ── 销毁原因下拉项 ──
    private readonly string[] DestroyReasonOptions = new[]
    {
        "已过期",
        "近效期清库",
        "破损/包装受损",
        "质量不合格",
        "厂家召回",
        "GSP 抽检不合格",
        "存储不当变质",
        "其他",
    };

    /// <summary>
    /// Replaced wholesale on every successful load and never left null, since a null result becomes
    /// an empty list.
    /// </summary>
    private List<StockDestroyMainDto> TableData = new();

    /// <summary>
    /// One-based PageIndex; TotalCount is written after each load and read by the pager, and
    /// PageIndex/PageSize also feed the row-number column.
    /// </summary>
    private Models.PagerInfo vPagerInfo = new Models.PagerInfo
    {
        PageIndex = 1,
        PageSize = Models.PagerInfo.DefaultListPageSize,
        TotalCount = 0
    };

    // ── 页面布局 ──
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // FrameContainer wraps the title and ListPageLayout, which receives the four region
        // fragments rendered by the methods below.
        builder.OpenComponent<Shared.FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
        {
            frame.AddMarkupContent(2, "<div class=\"page-title\">销毁管理</div>");
            frame.OpenComponent<Shared.ListPageLayout>(3);
            // Only updates the flag; the next render passes it on to the table.
            frame.AddAttribute(4, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
            frame.AddAttribute(5, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
            frame.AddAttribute(6, "SearchContent", (RenderFragment)RenderSearchContent);
            frame.AddAttribute(7, "ButtonContent", (RenderFragment)RenderButtonContent);
            frame.AddAttribute(8, "TableContent", (RenderFragment)RenderTableContent);
            frame.AddAttribute(9, "PaginationContent", (RenderFragment)RenderPaginationContent);
            frame.CloseComponent();
        }));
        builder.CloseComponent();
    }

    // ── 查询区 ──
    private void RenderSearchContent(RenderTreeBuilder b)
    {
        // The filter bar. Only the date picker triggers a query by itself; the audit radio, reason
        // select and keyword box just store their values until Query is clicked.
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "flex gap-4 flex-wrap items-center");
        b.AddMarkupContent(2, "<span class=\"text-sm text-slate-600\">销毁日期</span>");

        b.OpenComponent<Shared.Components.DateRangePicker>(3);
        // Changing the date range runs the same handler as the Query button, so page index returns
        // to 1 before reloading.
        b.AddAttribute(4, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
        b.AddAttribute(5, "StartValue", vStartDate);
        b.AddAttribute(6, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vStartDate = v));
        b.AddAttribute(7, "EndValue", vEndDate);
        b.AddAttribute(8, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vEndDate = v));
        b.CloseComponent();

        // Sequence numbers for each control start at a multiple of 10 so each helper-built block
        // has its own range.
        b.OpenComponent<AntDesign.RadioGroup<int>>(10);
        b.AddAttribute(11, "ButtonStyle", AntDesign.RadioButtonStyle.Solid);
        b.AddAttribute(12, "Class", "audit-status-radio");
        b.AddAttribute(13, "Value", vAuditStatus);
        b.AddAttribute(14, "ValueChanged", EventCallback.Factory.Create<int>(this, v => vAuditStatus = v));
        b.AddAttribute(15, "ValueExpression", (Expression<Func<int>>)(() => vAuditStatus));
        b.AddAttribute(16, "ChildContent", (RenderFragment)(rb =>
        {
            // Each AddAuditRadio call uses seq to seq+3 inside the radio group's own fragment, so
            // starting points 0, 10, 20 and 30 cannot overlap.
            AddAuditRadio(rb, 0, 99, "全部");
            AddAuditRadio(rb, 10, 0, "未审核");
            AddAuditRadio(rb, 20, 1, "已审核");
            AddAuditRadio(rb, 30, 2, "已拒绝");
        }));
        b.CloseComponent();

        // Options come from DestroyReasonOptions, with the same string used as both value and
        // label, so the stored filter is the displayed text.
        b.OpenComponent<AntDesign.Select<string, string>>(20);
        b.AddAttribute(21, "Placeholder", "销毁原因");
        b.AddAttribute(22, "AllowClear", true);
        b.AddAttribute(23, "Style", "width:160px;");
        b.AddAttribute(24, "Value", vDestroyReason);
        b.AddAttribute(25, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vDestroyReason = v));
        b.AddAttribute(26, "ValueExpression", (Expression<Func<string>>)(() => vDestroyReason));
        b.AddAttribute(27, "SelectOptions", (RenderFragment)(ob =>
        {
            foreach (var c in DestroyReasonOptions)
            {
                ob.OpenComponent<AntDesign.SelectOption<string, string>>(0);
                ob.AddAttribute(1, "Value", c);
                ob.AddAttribute(2, "Label", c);
                ob.CloseComponent();
            }
        }));
        b.CloseComponent();

        b.OpenComponent<BootstrapInput<string>>(30);
        b.AddAttribute(31, "PlaceHolder", "单号/备注");
        b.AddAttribute(32, "style", "width: 180px;");
        b.AddAttribute(33, "Value", vKeyword);
        b.AddAttribute(34, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vKeyword = v));
        // The null-forgiving operator only satisfies the non-nullable expression type; vKeyword
        // may still be null, and the query substitutes an empty string.
        b.AddAttribute(35, "ValueExpression", (Expression<Func<string>>)(() => vKeyword!));
        b.CloseComponent();

        b.OpenComponent<AntDesign.Button>(40);
        b.AddAttribute(41, "Type", "primary");
        b.AddAttribute(42, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        b.AddAttribute(43, "ChildContent", (RenderFragment)(tb => tb.AddContent(0, "查询")));
        b.CloseComponent();

        b.OpenComponent<AntDesign.Button>(50);
        b.AddAttribute(51, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
        b.AddAttribute(52, "ChildContent", (RenderFragment)(tb => tb.AddContent(0, "重置")));
        b.CloseComponent();

        b.CloseElement();
    }

    /// <summary>
    /// Builds one solid-style radio button and uses sequence numbers seq through seq+3, so callers
    /// must leave at least four numbers between calls.
    /// </summary>
    private static void AddAuditRadio(RenderTreeBuilder b, int seq, int value, string text)
    {
        b.OpenComponent<AntDesign.Radio<int>>(seq);
        b.AddAttribute(seq + 1, "RadioButton", true);
        b.AddAttribute(seq + 2, "Value", value);
        b.AddAttribute(seq + 3, "ChildContent", (RenderFragment)(tb => tb.AddContent(0, text)));
        b.CloseComponent();
    }

    // ── 按钮区 ──
    private void RenderButtonContent(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "flex justify-start gap-2");
        // The "Add" button is placed inside PermView with Action "Add"; the button itself just
        // navigates to the blank edit route.
        b.OpenComponent<Shared.Components.PermView>(2);
        b.AddAttribute(3, "Action", "Add");
        b.AddAttribute(4, "ChildContent", (RenderFragment)(pb =>
        {
            pb.OpenComponent<AntDesign.Button>(0);
            pb.AddAttribute(1, "Type", "primary");
            pb.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddDestroyClick));
            pb.AddAttribute(3, "ChildContent", (RenderFragment)(bb =>
            {
                bb.OpenComponent<AntDesign.Icon>(0);
                bb.AddAttribute(1, "Type", "plus");
                bb.CloseComponent();
                bb.AddContent(2, " 新增销毁单");
            }));
            pb.CloseComponent();
        }));
        b.CloseComponent();
        b.CloseElement();
    }

    // ── 表格区 ──
    private void RenderTableContent(RenderTreeBuilder b)
    {
        // Built-in table paging, toolbar and search are switched off because paging is done on the
        // server through ListPagePagination and filtering through the search bar.
        b.OpenComponent<Table<StockDestroyMainDto>>(0);
        b.AddAttribute(1, "ColumnMinWidth", (int?)180);
        b.AddAttribute(2, "Items", (IEnumerable<StockDestroyMainDto>)TableData);
        b.AddAttribute(3, "IsStriped", true);
        b.AddAttribute(4, "IsBordered", true);
        b.AddAttribute(5, "ShowEmpty", true);
        b.AddAttribute(6, "EmptyText", "未查询到相关数据");
        b.AddAttribute(7, "IsMultipleSelect", vMultiSelect);
        b.AddAttribute(8, "ShowToolbar", false);
        b.AddAttribute(9, "ShowSearch", false);
        b.AddAttribute(10, "ShowExtendButtons", false);
        b.AddAttribute(11, "ShowDefaultButtons", false);
        b.AddAttribute(12, "IsPagination", false);
        b.AddAttribute(13, "ClickToSelect", true);
        // Virtual scrolling relies on the fixed RowHeight of 42 set next to it to work out which
        // rows are visible.
        b.AddAttribute(14, "ScrollMode", ScrollMode.Virtual);
        b.AddAttribute(15, "RowHeight", 42f);
        b.AddAttribute(16, "SelectedRows", SelectedRows);
        b.AddAttribute(17, "SelectedRowsChanged", EventCallback.Factory.Create<List<StockDestroyMainDto>>(this, v => SelectedRows = v));
        // The row passed as context is used only to bind each column's Field; cell content comes
        // from each column's Template.
        b.AddAttribute(18, "TableColumns", (RenderFragment<StockDestroyMainDto>)(context => cb => RenderColumns(cb, context)));
        b.AddComponentReferenceCapture(19, r => UcMainGrid = (Table<StockDestroyMainDto>)r);
        b.CloseComponent();

        // Rendered after the table, so it appears as a sibling element that the overlay CSS
        // classes can place over the grid.
        if (Loading)
        {
            b.AddMarkupContent(20, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
        }
    }

    /// <summary>
    /// Each column gets a block of ten sequence numbers (0, 10, 20, …) because AddColumn uses seq
    /// through seq+8.
    /// </summary>
    private void RenderColumns(RenderTreeBuilder b, StockDestroyMainDto context)
    {
        // The row number is the row's position in TableData plus the page offset; for example, the
        // third row on page 3 with page size 20 gives 2 + 1 + 40 = 43. IndexOf scans TableData
        // once for each rendered row.
        AddColumn<Guid>(b, 0, "序号", 60, Alignment.Center, false,
            context.Id, v => context.Id = v, () => context.Id,
            item => tb => tb.AddContent(0, TableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize));

        AddColumn<string>(b, 10, "销毁单号", 180, null, false,
            context.OrderNo, v => context.OrderNo = v, () => context.OrderNo,
            item => tb =>
            {
                tb.OpenElement(0, "span");
                tb.AddAttribute(1, "class", "cell-order-no");
                tb.AddContent(2, item.Row.OrderNo);
                tb.CloseElement();
            });

        // Formatted to minute precision; seconds are dropped from the display.
        AddColumn<DateTime>(b, 20, "销毁时间", 150, null, false,
            context.OrderTime, v => context.OrderTime = v, () => context.OrderTime,
            item => tb => tb.AddContent(0, item.Row.OrderTime.ToString("yyyy-MM-dd HH:mm")));

        AddColumn<AuditStatus>(b, 30, "审核状态", 100, null, false,
            context.AuditStatus, v => context.AuditStatus = v, () => context.AuditStatus,
            item => tb => AddTag(tb, 0,
                Shared.StatusTagHelper.AuditStatusColor(item.Row.AuditStatus),
                Shared.StatusTagHelper.AuditStatusText(item.Row.AuditStatus)));

        AddColumn<string>(b, 40, "销毁原因", 140, null, false,
            context.DestroyReason, v => context.DestroyReason = v, () => context.DestroyReason,
            item => tb =>
            {
                // The reason "已过期" gets a red tag and any other non-empty reason an orange one; an
                // empty or null reason shows a grey dash.
                if (!string.IsNullOrEmpty(item.Row.DestroyReason))
                {
                    AddTag(tb, 0, item.Row.DestroyReason == "已过期" ? "red" : "orange", item.Row.DestroyReason);
                    return;
                }
                tb.AddMarkupContent(10, "<span style=\"color:#bfbfbf;\">-</span>");
            });

        AddColumn<string>(b, 50, "销毁方式", 120, null, false,
            context.DestroyMethod, v => context.DestroyMethod = v, () => context.DestroyMethod,
            item => tb => tb.AddContent(0, string.IsNullOrEmpty(item.Row.DestroyMethod) ? "-" : item.Row.DestroyMethod));

        // A null template makes AddColumn skip the Template attribute, so the table's default
        // rendering of the bound field is used.
        AddColumn<string>(b, 60, "库管员", 90, null, false,
            context.StoreManagerName, v => context.StoreManagerName = v, () => context.StoreManagerName,
            null);

        AddColumn<string>(b, 70, "审核员", 90, null, false,
            context.AuditorName, v => context.AuditorName = v, () => context.AuditorName,
            null);

        // "N2" formatting uses the current culture's group and decimal separators and always shows
        // two decimals.
        AddColumn<decimal>(b, 80, "销毁金额", 120, Alignment.Right, false,
            context.TotalAmt, v => context.TotalAmt = v, () => context.TotalAmt,
            item => tb =>
            {
                tb.OpenElement(0, "span");
                tb.AddAttribute(1, "style", "color:#cf1322; font-weight:600;");
                tb.AddMarkupContent(2, "¥");
                tb.AddContent(3, item.Row.TotalAmt.ToString("N2"));
                tb.CloseElement();
            });

        AddColumn<string>(b, 90, "来源", 100, null, false,
            context.SourceTag, v => context.SourceTag = v, () => context.SourceTag,
            item => tb =>
            {
                // Only the two exact warning tags get coloured labels; null or any other value
                // falls to the default branch and shows the uncoloured manual label.
                switch (item.Row.SourceTag)
                {
                    case "warning:expired":
                        AddTag(tb, 0, "red", "过期预警");
                        break;
                    case "warning:near-expire":
                        AddTag(tb, 10, "orange", "近效期");
                        break;
                    default:
                        AddTag(tb, 20, null, "手工");
                        break;
                }
            });

        // A null width omits the Width attribute, leaving this column's width to the table.
        AddColumn<string>(b, 100, "备注", null, null, false,
            context.Remark, v => context.Remark = v, () => context.Remark,
            item => tb =>
            {
                tb.OpenElement(0, "span");
                tb.AddAttribute(1, "title", item.Row.Remark);
                tb.AddContent(2, string.IsNullOrEmpty(item.Row.Remark) ? "-" : item.Row.Remark);
                tb.CloseElement();
            });

        // Fixed operations column. Pending orders get edit and delete links, each wrapped in
        // PermView; audited or rejected orders get only a detail link that opens the same editor
        // read-only.
        AddColumn<Guid>(b, 110, "操作", 120, null, true,
            context.Id, v => context.Id = v, () => context.Id,
            item => tb =>
            {
                tb.OpenElement(0, "div");
                tb.AddAttribute(1, "class", "action-btns");
                if (item.Row.AuditStatus == AuditStatus.Pending)
                {
                    AddPermLink(tb, 2, "Edit", "btn-action-edit",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(item.Row)), "编辑");
                    AddPermLink(tb, 10, "Delete", "btn-action-delete",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeleteClick(item.Row)), "删除");
                }
                else
                {
                    tb.OpenElement(20, "a");
                    tb.AddAttribute(21, "class", "btn-action-detail");
                    tb.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDetailClick(item.Row)));
                    tb.AddContent(23, "详情");
                    tb.CloseElement();
                }
                tb.CloseElement();
            });
    }

    /// <summary>
    /// Generic column builder using sequence numbers seq through seq+8. Optional attributes are
    /// skipped when their argument is null or false, so the numbers used by a given column stay the
    /// same across renders.
    /// </summary>
    private void AddColumn<TType>(RenderTreeBuilder b, int seq, string text, int? width, Alignment? align, bool isFixed,
        TType field, Action<TType> fieldChanged, Expression<Func<TType>> fieldExpression,
        RenderFragment<TableColumnContext<StockDestroyMainDto, TType>>? template)
    {
        b.OpenComponent<TableColumn<StockDestroyMainDto, TType>>(seq);
        b.AddAttribute(seq + 1, "Text", text);
        if (width.HasValue) b.AddAttribute(seq + 2, "Width", width);
        if (align.HasValue) b.AddAttribute(seq + 3, "Align", align);
        if (isFixed) b.AddAttribute(seq + 4, "Fixed", true);
        b.AddAttribute(seq + 5, "Field", field);
        // FieldChanged writes edited values straight back into the row DTO through the setter
        // lambdas passed in by RenderColumns.
        b.AddAttribute(seq + 6, "FieldChanged", EventCallback.Factory.Create<TType>(this, fieldChanged));
        b.AddAttribute(seq + 7, "FieldExpression", fieldExpression);
        if (template != null) b.AddAttribute(seq + 8, "Template", template);
        b.CloseComponent();
    }

    /// <summary>
    /// Uses seq through seq+2; a null colour leaves the Tag's default colour in place, as the
    /// manual source label uses.
    /// </summary>
    private static void AddTag(RenderTreeBuilder b, int seq, string? color, string? text)
    {
        b.OpenComponent<AntDesign.Tag>(seq);
        if (color != null) b.AddAttribute(seq + 1, "Color", color);
        b.AddAttribute(seq + 2, "ChildContent", (RenderFragment)(cb => cb.AddContent(0, text)));
        b.CloseComponent();
    }

    /// <summary>
    /// Wraps a single anchor in PermView for the given action and uses seq through seq+2, so the
    /// callers' starting numbers of 2 and 10 do not collide.
    /// </summary>
    private static void AddPermLink(RenderTreeBuilder b, int seq, string action, string cssClass,
        EventCallback<MouseEventArgs> onClick, string text)
    {
        b.OpenComponent<Shared.Components.PermView>(seq);
        b.AddAttribute(seq + 1, "Action", action);
        b.AddAttribute(seq + 2, "ChildContent", (RenderFragment)(lb =>
        {
            lb.OpenElement(0, "a");
            lb.AddAttribute(1, "class", cssClass);
            lb.AddAttribute(2, "onclick", onClick);
            lb.AddContent(3, text);
            lb.CloseElement();
        }));
        b.CloseComponent();
    }

    // ── 分页区 ──
    private void RenderPaginationContent(RenderTreeBuilder b)
    {
        b.OpenComponent<Shared.ListPagePagination>(0);
        // TotalCount is cast to int because that is the type the pager's Total parameter takes.
        b.AddAttribute(1, "Total", (int)vPagerInfo.TotalCount);
        // A page change reloads through BindingDataSource, which reads PageIndex and PageSize from
        // vPagerInfo as updated by the two Changed callbacks.
        b.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
        b.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
        b.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageIndex = v));
        b.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
        b.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageSize = v));
        b.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Default dates must be set before the first load, because BindingDataSource reads them to
        // build the date filter.
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        await BindingDataSource();
    }

    /// <summary>
    /// Fetches one page: builds the query from the current filter fields, runs it, and stores the
    /// rows and total. On failure the previous TableData stays in place and an error message is
    /// shown.
    /// </summary>
    private async Task BindingDataSource()
    {
        Loading = true;
        try
        {
            var param = new GetStockDestroyMainListParam
            {
                TenantId = CurrentUser.TenantId,
                Keyword = vKeyword ?? "",
                StartTime = vStartDate,
                EndTime = vEndDate.HasValue ? vEndDate.Value.Date.AddDays(1) : null,
                DestroyReason = vDestroyReason,
                AuditStatus = vAuditStatus switch { 0 => AuditStatus.Pending, 1 => AuditStatus.Audited, 2 => AuditStatus.Rejected, _ => AuditStatus.PendingAndAudited },
                PagerInfo = new Models.PagerInfo { PageIndex = vPagerInfo.PageIndex, PageSize = vPagerInfo.PageSize },
            };

            // The DAL call runs on a thread-pool task; a null result is treated as an empty page
            // with a total of 0.
            var task = System.Threading.Tasks.Task.Run(() => DestroyDal.GetStockDestroyMainList(param));
            var result = await task;
            TableData = result?.Values ?? new List<StockDestroyMainDto>();
            vPagerInfo.TotalCount = result?.TotalCount ?? 0;
        }
        catch (Exception ex)
        {
            // Only the exception message is shown; the table and total keep the values from the
            // last successful load.
            await Message.Error($"加载销毁单列表失败: {ex.Message}");
        }
        finally
        {
            // Cleared in finally so the overlay disappears whether the load succeeded or failed.
            Loading = false;
        }
    }

    // ── 查询/重置 ──
    private async Task OnSearchClick() { vPagerInfo.PageIndex = 1; await BindingDataSource(); }
    private async Task OnResetClick()
    {
        // Reset restores every filter to its initial state (null keyword and reason, "all" status,
        // default dates) and returns to page 1 before reloading.
        vKeyword = null;
        vDestroyReason = null!;
        vAuditStatus = 99;
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    // ── 操作 ──
    private void OnAddDestroyClick() =>
        Navigation.NavigateTo("/management/inventory/destroy/edit");

    /// <summary>
    /// The edit route identifies the order by OrderNo rather than Id.
    /// </summary>
    private void OnEditClick(StockDestroyMainDto row) =>
        Navigation.NavigateTo($"/management/inventory/destroy/edit/{row.OrderNo}");

    /// <summary>
    /// Reuses the edit route, with readonly=1 in the query string.
    /// </summary>
    private void OnDetailClick(StockDestroyMainDto row) =>
        Navigation.NavigateTo($"/management/inventory/destroy/edit/{row.OrderNo}?readonly=1");

    /// <summary>
    /// Deletes by tenant and order number, then shows a success message and reloads the current
    /// page; any exception shows an error message and skips the reload.
    /// </summary>
    private async Task OnDeleteClick(StockDestroyMainDto row)
    {
        try
        {
            await System.Threading.Tasks.Task.Run(() => DestroyDal.DeleteStockDestroyOrderAsync(CurrentUser.TenantId, row.OrderNo));
            await Message.Success("已删除");
            await BindingDataSource();
        }
        catch (Exception ex)
        {
            await Message.Error($"删除失败: {ex.Message}");
        }
    }

    private Task OnPrint() => System.Threading.Tasks.Task.CompletedTask;
}
