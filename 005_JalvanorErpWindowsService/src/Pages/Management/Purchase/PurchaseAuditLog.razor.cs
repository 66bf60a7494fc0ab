/*
 * Shows the current tenant's audit log for purchase documents as a Blazor page. Users can filter
 * by audit date range, order-number fragment, document type and audit result, page through the
 * results, export the loaded page to Excel and open the related document read-only. The render
 * tree is built by hand: a layout component receives three fragments for the search area, the
 * table and the pager. Every search, reset and page change goes through BindingDataSource. It
 * copies the filter fields, runs the query on a background thread and replaces LogData and the
 * total. Export reads only LogData, so it writes the rows on the current page.
 */
using AntDesign;
using ClosedXML.Excel;
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BB = BootstrapBlazor.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase;

[Route("/management/purchase/audit-log")]
public class PurchaseAuditLog : ComponentBase
{
    [Inject] private DateInitService DateInit { get; set; }
    [Inject] private ICurrentUser CurrentUser { get; set; }
    [Inject] private ModelCreatorService ModelCreator { get; set; }
    [Inject] private NavigationManager NavigationManager { get; set; }
    [Inject] private AppMessageService MessageService { get; set; }
    [Inject] private BB.DownloadService Download { get; set; }

    /// <summary>
    /// Order-number fragment matched with Contains. Blank or whitespace means no filter, and the
    /// value is trimmed before querying.
    /// </summary>
    private string vOrderNo  = "";
    /// <summary>
    /// Empty or whitespace restricts results to the four purchase types. Any other value must be an
    /// exact OrderType member name, because it is passed to Enum.Parse.
    /// </summary>
    private string vOrderType = "";
    /// <summary>
    /// -1 disables the filter. Any value of 0 or more is compared with the integer value of
    /// AuditStatus.
    /// </summary>
    private int vAuditFilter = -1;
    /// <summary>
    /// Audit-time range, filled from DateInit on first load and on reset. Either end may be null,
    /// which drops that bound.
    /// </summary>
    private DateTime? vStartTime;
    private DateTime? vEndTime;
    /// <summary>
    /// Holds only the rows of the current page. It is replaced, not appended, on each load.
    /// </summary>
    private List<AuditLogEntity> LogData = new();
    /// <summary>
    /// PageIndex is 1-based. Total is overwritten with the filtered row count after every
    /// successful query.
    /// </summary>
    private AppPagination vPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = Models.PagerInfo.DefaultListPageSize,
        Total = 0
    };
    /// <summary>
    /// While true, RenderTable adds a loading overlay after the table.
    /// </summary>
    private bool Loading = false;

    // 限制为采购单据类型通道：采购订单 / 收货验收 / 采购入库 / 采购退货
    private static readonly OrderType[] PurchaseOrderTypes = {
        OrderType.CG, OrderType.SH, OrderType.RK, OrderType.TC
    };

    /// <summary>
    /// Sequence numbers are fixed per source position so the renderer can diff frames between
    /// renders. Keep them unique and stable within each builder when editing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
        {
            frame.AddMarkupContent(2, "<div class=\"page-title\" style=\"margin-top: 16px; margin-left: 16px;\">采购审计日志</div>");
            frame.OpenComponent<ListPageLayout>(3);
            // The method groups become fragments that run on every render, so they always read the
            // current field values.
            frame.AddAttribute(4, "SearchContent", (RenderFragment)RenderSearchArea);
            frame.AddAttribute(5, "TableContent", (RenderFragment)RenderTable);
            frame.AddAttribute(6, "PaginationContent", (RenderFragment)RenderPagination);
            frame.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderSearchArea(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "search-area");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "search-row");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "search-conditions");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "search-label");
        builder.AddMarkupContent(8, "<span>审核日期：</span>");
        builder.OpenComponent<DateRangePicker>(9);
        // Changing the date range starts a search, which goes back to page 1. The two value
        // callbacks keep vStartTime and vEndTime in step with the picker.
        builder.AddAttribute(10, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
        builder.AddAttribute(11, "StartValue", vStartTime);
        builder.AddAttribute(12, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vStartTime = v));
        builder.AddAttribute(13, "EndValue", vEndTime);
        builder.AddAttribute(14, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vEndTime = v));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "style", "max-width:200px; min-width:100px; flex:1;");
        builder.OpenComponent<Input<string>>(17);
        builder.AddAttribute(18, "Placeholder", "单据编号");
        // Pressing Enter in the order-number box searches immediately, resetting to page 1.
        builder.AddAttribute(19, "OnPressEnter", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchClick));
        builder.AddAttribute(20, "Value", vOrderNo);
        builder.AddAttribute(21, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vOrderNo = v));
        builder.AddAttribute(22, "ValueExpression", (Expression<Func<string>>)(() => vOrderNo));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(23, "<div class=\"search-label\"><span>单据类型：</span></div>");
        builder.OpenComponent<Select<string, string>>(24);
        builder.AddAttribute(25, "Placeholder", "全部");
        builder.AddAttribute(26, "AllowClear", true);
        builder.AddAttribute(27, "Style", "width:140px;");
        // Picking an option starts a search right away. vOrderType is updated through
        // ValueChanged.
        builder.AddAttribute(28, "OnSelectedItemChanged", EventCallback.Factory.Create<string>(this, _ => OnSearchClick()));
        builder.AddAttribute(29, "Value", vOrderType);
        builder.AddAttribute(30, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vOrderType = v));
        builder.AddAttribute(31, "ValueExpression", (Expression<Func<string>>)(() => vOrderType));
        builder.AddAttribute(32, "SelectOptions", (RenderFragment)(options =>
        {
            // The "all" option uses a single space, which BindingDataSource's IsNullOrWhiteSpace
            // check treats like an empty value. The other values are OrderType member names for
            // Enum.Parse.
            var items = new[]
            {
                (" ", "全部"),
                ("CG", "采购订单"),
                ("SH", "收货验收"),
                ("RK", "采购入库"),
                ("TC", "采购退货")
            };
            foreach (var (value, label) in items)
            {
                options.OpenComponent<SelectOption<string, string>>(0);
                options.AddAttribute(1, "Value", value);
                options.AddAttribute(2, "Label", label);
                options.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.AddMarkupContent(33, "<div class=\"search-label\"><span>审核结果：</span></div>");
        builder.OpenComponent<RadioGroup<int>>(34);
        builder.AddAttribute(35, "ButtonStyle", RadioButtonStyle.Solid);
        builder.AddAttribute(36, "Class", "audit-status-radio");
        builder.AddAttribute(37, "OnChange", EventCallback.Factory.Create<int>(this, _ => OnSearchClick()));
        builder.AddAttribute(38, "Value", vAuditFilter);
        builder.AddAttribute(39, "ValueChanged", EventCallback.Factory.Create<int>(this, v => vAuditFilter = v));
        builder.AddAttribute(40, "ValueExpression", (Expression<Func<int>>)(() => vAuditFilter));
        builder.AddAttribute(41, "ChildContent", (RenderFragment)(radios =>
        {
            // The radio values match the audit filter: -1 turns it off, and the others are
            // compared against the AuditStatus integer.
            var items = new[]
            {
                (-1, "全部"),
                (1, "通过"),
                (2, "拒绝"),
                (0, "撤销")
            };
            foreach (var (value, label) in items)
            {
                radios.OpenComponent<Radio<int>>(0);
                radios.AddAttribute(1, "RadioButton", true);
                radios.AddAttribute(2, "Value", value);
                radios.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, label)));
                radios.CloseComponent();
            }
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "search-actions");
        builder.OpenComponent<Button>(44);
        builder.AddAttribute(45, "Type", "primary");
        // Search, reset and export are all asynchronous handlers wired through EventCallback, so
        // the component re-renders when each one finishes.
        builder.AddAttribute(46, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        builder.AddAttribute(47, "ChildContent", (RenderFragment)(text => text.AddContent(0, "查询")));
        builder.CloseComponent();
        builder.OpenComponent<Button>(48);
        builder.AddAttribute(49, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
        builder.AddAttribute(50, "ChildContent", (RenderFragment)(text => text.AddContent(0, "重置")));
        builder.CloseComponent();
        builder.OpenComponent<Button>(51);
        builder.AddAttribute(52, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnExportClick));
        builder.AddAttribute(53, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<Icon>(0);
            content.AddAttribute(1, "Type", "download");
            content.CloseComponent();
            content.AddContent(2, "导出");
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderTable(RenderTreeBuilder builder)
    {
        // The table's own pagination is off. Paging is done on the server and driven by
        // ListPagePagination, so the table only shows LogData.
        builder.OpenComponent<BB.Table<AuditLogEntity>>(0);
        builder.AddAttribute(1, "Items", LogData);
        builder.AddAttribute(2, "IsSort", "false");
        builder.AddAttribute(3, "IsBordered", true);
        builder.AddAttribute(4, "ShowEmpty", true);
        builder.AddAttribute(5, "EmptyText", "未查询到审计日志记录");
        builder.AddAttribute(6, "IsMultipleSelect", false);
        builder.AddAttribute(7, "ShowToolbar", false);
        builder.AddAttribute(8, "ShowSearch", false);
        builder.AddAttribute(9, "ShowExtendButtons", false);
        builder.AddAttribute(10, "ShowDefaultButtons", false);
        builder.AddAttribute(11, "IsPagination", false);
        // Virtual scrolling with a fixed 600px height and a 42px row height. Rows taller than that
        // would misalign the virtualised list.
        builder.AddAttribute(12, "ScrollMode", BB.ScrollMode.Virtual);
        builder.AddAttribute(13, "Height", (int?)600);
        builder.AddAttribute(14, "RowHeight", 42f);
        builder.AddAttribute(15, "TableColumns", (RenderFragment<AuditLogEntity>)(context => columns =>
        {
            // The running number adds the page offset to the row's position in LogData. For
            // example, page 3 with size 20 gives the third row 2 + 1 + 40 = 43.
            AddColumn(columns, "序号", 60, context.Id, v => context.Id = v, () => context.Id, BB.Alignment.Center,
                item => cell => cell.AddContent(0, LogData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize));

            AddColumn(columns, "单据编号", 180, context.OrderNo, v => context.OrderNo = v, () => context.OrderNo, null,
                item => cell =>
                {
                    cell.OpenElement(0, "a");
                    cell.AddAttribute(1, "style", "color:#1890ff;cursor:pointer;");
                    // Clicking an order number opens the read-only page for its type through
                    // OnOrderNoClick.
                    cell.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOrderNoClick(item.Row)));
                    cell.AddContent(3, item.Row.OrderNo);
                    cell.CloseElement();
                });

            AddColumn(columns, "单据类型", 100, context.OrderType, v => context.OrderType = v, () => context.OrderType, BB.Alignment.Center,
                item => cell =>
                {
                    cell.OpenComponent<Tag>(0);
                    // Type tags use the local colour and text maps. Audit-result tags use the
                    // shared StatusTagHelper.
                    cell.AddAttribute(1, "Color", OrderTypeColor(item.Row.OrderType));
                    cell.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, OrderTypeText(item.Row.OrderType))));
                    cell.CloseComponent();
                });

            AddColumn(columns, "审核结果", 90, context.AuditStatus, v => context.AuditStatus = v, () => context.AuditStatus, BB.Alignment.Center,
                item => cell =>
                {
                    cell.OpenComponent<Tag>(0);
                    cell.AddAttribute(1, "Color", StatusTagHelper.AuditStatusColor(item.Row.AuditStatus));
                    cell.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, StatusTagHelper.AuditStatusText(item.Row.AuditStatus))));
                    cell.CloseComponent();
                });

            AddColumn(columns, "审核人", 90, context.AuditorName, v => context.AuditorName = v, () => context.AuditorName);

            // AuditTime and OrderTime are formatted as second-precision and date-only strings. The
            // Excel export uses the same formats.
            AddColumn(columns, "审核时间", 150, context.AuditTime, v => context.AuditTime = v, () => context.AuditTime, null,
                item => cell => cell.AddContent(0, item.Row.AuditTime.ToString("yyyy-MM-dd HH:mm:ss")));

            AddColumn(columns, "审核意见", 250, context.AuditRemark, v => context.AuditRemark = v, () => context.AuditRemark);

            AddColumn(columns, "单据日期", 110, context.OrderTime, v => context.OrderTime = v, () => context.OrderTime, null,
                item => cell => cell.AddContent(0, item.Row.OrderTime.ToString("yyyy-MM-dd")));
        }));
        builder.CloseComponent();

        // The overlay sits after the table in the same fragment so it covers the grid while a
        // query runs.
        if (Loading)
        {
            builder.AddMarkupContent(16, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div><span>数据加载中...</span></div></div>");
        }
    }

    /// <summary>
    /// Opens one TableColumn bound to a single AuditLogEntity property through the value, change
    /// callback and expression. Align and Template are added only when given, so columns without
    /// them keep the component defaults.
    /// </summary>
    private void AddColumn<TType>(RenderTreeBuilder builder, string text, int width, TType field,
        Action<TType> fieldChanged, Expression<Func<TType>> fieldExpression,
        BB.Alignment? align = null,
        RenderFragment<BB.TableColumnContext<AuditLogEntity, TType>> template = null)
    {
        builder.OpenComponent<BB.TableColumn<AuditLogEntity, TType>>(0);
        builder.AddAttribute(1, "Text", text);
        builder.AddAttribute(2, "Width", (int?)width);
        if (align.HasValue)
            builder.AddAttribute(3, "Align", align);
        builder.AddAttribute(4, "Field", field);
        builder.AddAttribute(5, "FieldChanged", EventCallback.Factory.Create<TType>(this, fieldChanged));
        builder.AddAttribute(6, "FieldExpression", fieldExpression);
        if (template != null)
            builder.AddAttribute(7, "Template", template);
        builder.CloseComponent();
    }

    /// <summary>
    /// The pager writes PageIndex and PageSize back into vPagerInfo, and OnPageChanged reloads with
    /// those values. It does not reset to page 1 the way a search does.
    /// </summary>
    private void RenderPagination(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ListPagePagination>(0);
        builder.AddAttribute(1, "Total", vPagerInfo.Total);
        builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
        builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
        builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageIndex = v));
        builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
        builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageSize = v));
        builder.CloseComponent();
    }

    /// <summary>
    /// Applies the same default date range as reset, then runs the first load.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        await BindingDataSource();
    }

    /// <summary>
    /// Shows the overlay, queries one page of matching log rows with the auditor's user name joined
    /// in, then stores the rows and the total. On any exception, an error message is shown and the
    /// previous LogData and Total stay as they were.
    /// </summary>
    private async Task BindingDataSource()
    {
        try
        {
            Loading = true;
            // Renders the overlay before the query starts, so it is visible while the background
            // task runs.
            await InvokeAsync(StateHasChanged);

            var tenantId = CurrentUser.TenantId;
            // The fields are copied into locals so the background lambda works on one consistent
            // set of filters, even if the UI changes the fields during the query.
            var startTime = vStartTime;
            // The end day is moved to the following midnight so the whole chosen day matches. For
            // an end day D the bound becomes midnight at the start of D+1, and since the
            // comparison is <= an entry at exactly that instant also matches.
            var endTime = vEndTime?.Date.AddDays(1);
            var orderNo = string.IsNullOrWhiteSpace(vOrderNo) ? null : vOrderNo.Trim();
            var auditFilter = vAuditFilter;
            var orderTypeFilter = vOrderType;
            var pageIndex = vPagerInfo.PageIndex;
            var pageSize = vPagerInfo.PageSize;

            // The query runs synchronously inside Task.Run, which keeps it off the component's
            // synchronisation context.
            var (result, total) = await Task.Run(() =>
            {
                long totalCount = 0;

                var query = OrmDb.Instance.Fsql.Select<AuditLogEntity>()
                    .Where(a => a.TenantId == tenantId);

                // With no type chosen, results are limited to the purchase type array. A chosen
                // type replaces that limit with a single equality test.
                if (string.IsNullOrWhiteSpace(orderTypeFilter))
                    query = query.Where(a => PurchaseOrderTypes.Contains(a.OrderType));
                else
                {
                    // A value that is not an OrderType name throws here. The outer catch reports
                    // it as a load failure.
                    var ot = Enum.Parse<OrderType>(orderTypeFilter);
                    query = query.Where(a => (int)a.OrderType == (int)ot);
                }

                if (startTime.HasValue)
                    query = query.Where(a => a.AuditTime >= startTime.Value);
                if (endTime.HasValue)
                    query = query.Where(a => a.AuditTime <= endTime.Value);
                // The Contains match on OrderNo finds any number holding the typed fragment, not
                // just exact matches.
                if (!string.IsNullOrEmpty(orderNo))
                    query = query.Where(a => a.OrderNo.Contains(orderNo));
                // 0 counts as a real filter value (revoked), which is why the check is >= 0 rather
                // than > 0.
                if (auditFilter >= 0)
                    query = query.Where(a => (int)a.AuditStatus == auditFilter);

                // Count(out totalCount) is taken on the filtered query before Page, so the total
                // covers all matching rows, not just this page. The left join parses the string
                // AuditorId as a Guid to match user ids. The projection builds new entities
                // carrying only the listed columns, with AuditorName taken from the joined user.
                var list = query
                    .OrderByDescending(a => a.AuditTime)
                    .Count(out totalCount)
                    .Page(pageIndex, pageSize)
                    .From<UserAccountEntity>()
                    .LeftJoin((a, u) => Guid.Parse(a.AuditorId) == u.Id)
                    .ToList((a, u) => new AuditLogEntity
                    {
                        Id = a.Id,
                        OrderNo = a.OrderNo,
                        OrderType = a.OrderType,
                        OrderTime = a.OrderTime,
                        AuditStatus = a.AuditStatus,
                        AuditorId = a.AuditorId,
                        AuditorName = u.UserName,
                        AuditTime = a.AuditTime,
                        AuditRemark = a.AuditRemark
                    });

                return (list, totalCount);
            });

            LogData = result;
            // The long count is narrowed to int for the pager.
            vPagerInfo.Total = (int)total;
        }
        catch (Exception ex)
        {
            await MessageService.Error("加载失败: " + ex.Message);
        }
        finally
        {
            // The overlay flag is cleared here. The next render happens when the calling event
            // handler or OnInitializedAsync finishes.
            Loading = false;
        }
    }

    private async Task OnSearchClick()
    {
        // A new filter changes the result set, so paging restarts at page 1 before reloading.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// Restores every filter to its initial state, including the DateInit default range, then
    /// reloads from page 1.
    /// </summary>
    private async Task OnResetClick()
    {
        vOrderNo = "";
        vOrderType = "";
        vAuditFilter = -1;
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// Maps each of the four purchase types to its edit route with readonly=1, using the order
    /// number as the key. Any other type yields null and the click does nothing.
    /// </summary>
    private void OnOrderNoClick(AuditLogEntity log)
    {
        // 仅支持采购相关单据类型
        string url = log.OrderType switch
        {
            OrderType.CG => $"/purchase/edit/{log.OrderNo}?readonly=1",
            OrderType.SH => $"/purchase-receive/edit/{log.OrderNo}?readonly=1",
            OrderType.RK => $"/purchase-in/edit/{log.OrderNo}?readonly=1",
            OrderType.TC => $"/purchase-return/edit/{log.OrderNo}?readonly=1",
            _ => null
        };

        if (url != null)
        {
            NavigationManager.NavigateTo(url);
        }
    }

    /// <summary>
    /// Any type outside the four falls back to the enum member name, and that text also goes into
    /// the export.
    /// </summary>
    private string OrderTypeText(OrderType type) => type switch
    {
        OrderType.CG => "采购订单",
        OrderType.SH => "收货验收",
        OrderType.RK => "采购入库",
        OrderType.TC => "采购退货",
        _ => type.ToString()
    };

    /// <summary>
    /// Any unlisted type gets the "default" tag colour.
    /// </summary>
    private string OrderTypeColor(OrderType type) => type switch
    {
        OrderType.CG => "blue",
        OrderType.SH => "purple",
        OrderType.RK => "cyan",
        OrderType.TC => "magenta",
        _ => "default"
    };

    /// <summary>
    /// Writes the rows in LogData to a temporary .xlsx file, streams it to the browser through the
    /// download service and reports success or the exception message.
    /// </summary>
    private async Task OnExportClick()
    {
        try
        {
            // This early return also protects the data.First() call below, which would throw on an
            // empty list.
            if (LogData.Count == 0)
            {
                await MessageService.Warning("无数据可导出");
                return;
            }

            var exportPath = await Task.Run(() =>
            {
                // The anonymous type's property names become the header row, so renaming or
                // reordering a property changes the header and column order.
                var data = LogData.Select(x => new
                {
                    单据编号 = x.OrderNo,
                    单据类型 = OrderTypeText(x.OrderType),
                    审核结果 = StatusTagHelper.AuditStatusText(x.AuditStatus),
                    审核人 = x.AuditorName,
                    审核时间 = x.AuditTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    审核意见 = x.AuditRemark,
                    单据日期 = x.OrderTime.ToString("yyyy-MM-dd")
                }).ToList();

                // The file name carries a second-precision timestamp, so two exports in the same
                // second share one path.
                var path = Path.Combine(
                    Path.GetTempPath(),
                    $"采购审计日志_{DateTime.Now:yyyyMMddHHmmss}.xlsx");

                using (var wb = new XLWorkbook())
                {
                    var ws = wb.Worksheets.Add("审计日志");
                    // Headers are read by reflection from the first element. Every element has the
                    // same anonymous type, so one lookup serves all rows.
                    var props = data.First().GetType().GetProperties();
                    for (int c = 0; c < props.Length; c++)
                        ws.Cell(1, c + 1).Value = props[c].Name;

                    // Data starts on row 2 below the header. Every value is written as a string,
                    // and a null property leaves the cell value null.
                    for (int r = 0; r < data.Count; r++)
                        for (int c = 0; c < props.Length; c++)
                            ws.Cell(r + 2, c + 1).Value =
                                props[c].GetValue(data[r])?.ToString();

                    wb.SaveAs(path);
                }
                return path;
            });
            // The saved file is opened again and streamed to the browser. The stream is disposed
            // once the download call finishes.
            await using (var stream = File.OpenRead(exportPath))
            {
                await Download.DownloadFromStreamAsync(new BB.DownloadOption { FileName = Path.GetFileName(exportPath), FileStream = stream });
            }

            await MessageService.Success("导出成功");
        }
        catch (Exception ex)
        {
            await MessageService.Error("导出失败: " + ex.Message);
        }
    }
}
