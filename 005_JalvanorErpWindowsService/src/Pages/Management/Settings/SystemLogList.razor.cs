/*
 * Shows a searchable list of application log entries and offers a purge of old entries, with the
 * render tree built by hand rather than from markup. BuildRenderTree places a title and a
 * ListPageLayout inside FrameContainer, and fills the layout's search, button and table slots from
 * three builder methods. The filter fields are bound two-way to the search inputs, and they only
 * affect the list when LoadData runs. OnInitializedAsync, search, reset and cleanup all end in
 * LoadData, which sets Loading around a LogService query, swaps in the new LogEntries and reports
 * failures through AppMessageService instead of throwing.
 */
namespace Jalvanor.Erp.Windows.Service.Pages.Management.Settings;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using AntDesign;
using Jalvanor.Erp.Models.Common.Logging;
using Jalvanor.Erp.Windows.Service.Services.Logging;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BootstrapBlazor.Components;

/// <summary>
/// The route makes this component a routable page at the system-log settings path.
/// </summary>
[Route("/management/settings/system-log")]
public class SystemLogList : ComponentBase
{
    /// <summary>
    /// A null bound is passed to QueryAsync as null; the end bound is widened to the end of its day
    /// in LoadData before the query.
    /// </summary>
    private DateTime? vStartTime;
    private DateTime? vEndTime;
    /// <summary>
    /// An empty or whitespace level, category or source means "no filter": LoadData turns each
    /// blank value into null before querying.
    /// </summary>
    private string vLevel = "";
    private string vCategory = "";
    private string vSource = "";
    /// <summary>
    /// This list is replaced wholesale by each successful query and kept unchanged when a query
    /// throws, so the table goes on showing the previous results after an error.
    /// </summary>
    private List<AppLogEntry> LogEntries = new();
    /// <summary>
    /// While this is true, BuildTableContent draws a loading overlay over the table; LoadData sets
    /// and clears it.
    /// </summary>
    private bool Loading = false;

    [Inject]
    private DateInitService DateInit { get; set; }

    [Inject]
    private AppMessageService MessageService { get; set; }

    [Inject]
    private LogService LogService { get; set; }

    /// <summary>
    /// The frame sequence numbers in this component are fixed literals in separate ranges for each
    /// slot method (5–99 search, 101–109 buttons, 111–194 table). Blazor's diff matches frames by
    /// these numbers across renders, so a new frame needs a number that is unused in its own
    /// builder.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
        {
            frame.AddMarkupContent(2, "<div class=\"page-title\">系统日志</div>\r\n    ");
            frame.OpenComponent<ListPageLayout>(3);
            frame.AddAttribute(4, "SearchContent", (RenderFragment)BuildSearchContent);
            frame.AddAttribute(100, "ButtonContent", (RenderFragment)BuildButtonContent);
            frame.AddAttribute(110, "TableContent", (RenderFragment)BuildTableContent);
            // The pagination slot gets an empty fragment because the table turns pagination off
            // and shows the whole result set in one virtual scroll.
            frame.AddAttribute(195, "PaginationContent", (RenderFragment)(pagination => { }));
            frame.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildSearchContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "search-area");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "search-row");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "search-conditions");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "search-label");
        builder.AddMarkupContent(13, "<span>时间范围：</span>\r\n                            ");
        builder.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.Components.DateRangePicker>(14);
        // Changing the date range runs the same handler as the search button, so a new range
        // reloads at once; the other filters wait for an explicit search.
        builder.AddAttribute(15, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
        builder.AddAttribute(16, "StartValue", vStartTime);
        // These callbacks only store the picked value in the field, which the next LoadData reads.
        builder.AddAttribute(17, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vStartTime = value));
        builder.AddAttribute(18, "EndValue", vEndTime);
        builder.AddAttribute(19, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vEndTime = value));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(20, "\r\n                        ");

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "search-label");
        builder.AddMarkupContent(23, "<span>级别：</span>\r\n                            ");
        // The option values must match AppLogLevel member names, because LoadData parses them
        // case-insensitively with Enum.TryParse; a value that doesn't parse is dropped, and the
        // query then runs with no level filter.
        builder.OpenComponent<AntDesign.Select<string, string>>(24);
        builder.AddAttribute(25, "Style", "width:120px;");
        // Clearing the select can leave vLevel null or empty, and LoadData treats both as no level
        // filter through IsNullOrWhiteSpace.
        builder.AddAttribute(26, "AllowClear", true);
        builder.AddAttribute(27, "Value", vLevel);
        builder.AddAttribute(28, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vLevel = value));
        builder.AddAttribute(29, "ValueExpression", (Expression<Func<string>>)(() => vLevel));
        builder.AddAttribute(30, "SelectOptions", (RenderFragment)(options =>
        {
            options.OpenComponent<AntDesign.SelectOption<string, string>>(31);
            options.AddAttribute(32, "Value", "Debug");
            options.AddAttribute(33, "Label", "Debug");
            options.CloseComponent();
            options.AddMarkupContent(34, "\r\n                                    ");
            options.OpenComponent<AntDesign.SelectOption<string, string>>(35);
            options.AddAttribute(36, "Value", "Info");
            options.AddAttribute(37, "Label", "Info");
            options.CloseComponent();
            options.AddMarkupContent(38, "\r\n                                    ");
            options.OpenComponent<AntDesign.SelectOption<string, string>>(39);
            options.AddAttribute(40, "Value", "Warning");
            options.AddAttribute(41, "Label", "Warning");
            options.CloseComponent();
            options.AddMarkupContent(42, "\r\n                                    ");
            options.OpenComponent<AntDesign.SelectOption<string, string>>(43);
            options.AddAttribute(44, "Value", "Error");
            options.AddAttribute(45, "Label", "Error");
            options.CloseComponent();
            options.AddMarkupContent(46, "\r\n                                    ");
            options.OpenComponent<AntDesign.SelectOption<string, string>>(47);
            options.AddAttribute(48, "Value", "Fatal");
            options.AddAttribute(49, "Label", "Fatal");
            options.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(50, "\r\n                        ");

        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "search-label");
        builder.AddMarkupContent(53, "<span>分类：</span>\r\n                            ");
        // The category is free text sent as typed; only an all-whitespace value counts as no
        // filter.
        builder.OpenComponent<AntDesign.Input<string>>(54);
        builder.AddAttribute(55, "Placeholder", "如 Print, Bridge");
        builder.AddAttribute(56, "Style", "width:140px;");
        builder.AddAttribute(57, "Value", vCategory);
        builder.AddAttribute(58, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vCategory = value));
        builder.AddAttribute(59, "ValueExpression", (Expression<Func<string>>)(() => vCategory));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(60, "\r\n                        ");

        builder.OpenElement(61, "div");
        builder.AddAttribute(62, "class", "search-label");
        builder.AddMarkupContent(63, "<span>来源：</span>\r\n                            ");
        // The "all" radio has an empty value, which LoadData maps to a null source; "Web" and
        // "WinForm" are passed to the query as they are.
        builder.OpenComponent<AntDesign.RadioGroup<string>>(64);
        builder.AddAttribute(65, "ButtonStyle", AntDesign.RadioButtonStyle.Solid);
        builder.AddAttribute(66, "Value", vSource);
        builder.AddAttribute(67, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vSource = value));
        builder.AddAttribute(68, "ValueExpression", (Expression<Func<string>>)(() => vSource));
        builder.AddAttribute(69, "ChildContent", (RenderFragment)(radios =>
        {
            radios.OpenComponent<AntDesign.Radio<string>>(70);
            radios.AddAttribute(71, "RadioButton", true);
            radios.AddAttribute(72, "Value", "");
            radios.AddAttribute(73, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(74, "全部")));
            radios.CloseComponent();
            radios.AddMarkupContent(75, "\r\n                                ");
            radios.OpenComponent<AntDesign.Radio<string>>(76);
            radios.AddAttribute(77, "RadioButton", true);
            radios.AddAttribute(78, "Value", "Web");
            radios.AddAttribute(79, "ChildContent", (RenderFragment)(label => label.AddContent(80, "Web")));
            radios.CloseComponent();
            radios.AddMarkupContent(81, "\r\n                                ");
            radios.OpenComponent<AntDesign.Radio<string>>(82);
            radios.AddAttribute(83, "RadioButton", true);
            radios.AddAttribute(84, "Value", "WinForm");
            radios.AddAttribute(85, "ChildContent", (RenderFragment)(label => label.AddContent(86, "WinForm")));
            radios.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(87, "\r\n                    ");

        builder.OpenElement(88, "div");
        builder.AddAttribute(89, "class", "search-actions");
        builder.OpenComponent<AntDesign.Button>(90);
        builder.AddAttribute(91, "Type", "primary");
        // The search button and the date picker share OnSearchClick, so both go through the same
        // LoadData path.
        builder.AddAttribute(92, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        builder.AddAttribute(93, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(94, "查询")));
        builder.CloseComponent();
        builder.AddMarkupContent(95, "\r\n                        ");
        builder.OpenComponent<AntDesign.Button>(96);
        // Reset restores the filters to the state they have on first load and then queries again.
        builder.AddAttribute(97, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
        builder.AddAttribute(98, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(99, "重置")));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The cleanup button runs OnCleanupClick directly on click; its label reads "clean up logs
    /// older than 30 days", matching the argument that handler passes to CleanupAsync.
    /// </summary>
    private void BuildButtonContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(101, "div");
        builder.AddAttribute(102, "class", "flex justify-start gap-2");
        builder.OpenComponent<AntDesign.Button>(103);
        builder.AddAttribute(104, "Danger", true);
        builder.AddAttribute(105, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCleanupClick));
        builder.AddAttribute(106, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<AntDesign.Icon>(107);
            content.AddAttribute(108, "Type", "delete");
            content.CloseComponent();
            content.AddMarkupContent(109, "\r\n                    清理30天前日志\r\n                ");
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// The table shows every loaded row (at most 500, the limit LoadData passes) in one 600-pixel
    /// virtual scroll. The fixed RowHeight lets virtual scrolling work out which rows are in view.
    /// </summary>
    private void BuildTableContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BootstrapBlazor.Components.Table<AppLogEntry>>(111);
        // The list is handed over by reference, so the table sees new data only when LoadData
        // assigns a new list and the component renders again.
        builder.AddAttribute(112, "Items", (IEnumerable<AppLogEntry>)LogEntries);
        builder.AddAttribute(113, "IsBordered", true);
        builder.AddAttribute(114, "ShowEmpty", true);
        builder.AddAttribute(115, "EmptyText", "暂无日志数据");
        builder.AddAttribute(116, "IsMultipleSelect", false);
        builder.AddAttribute(117, "ShowToolbar", false);
        builder.AddAttribute(118, "ShowSearch", false);
        builder.AddAttribute(119, "ShowExtendButtons", false);
        builder.AddAttribute(120, "ShowDefaultButtons", false);
        builder.AddAttribute(121, "IsPagination", false);
        builder.AddAttribute(122, "ClickToSelect", true);
        builder.AddAttribute(123, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
        builder.AddAttribute(124, "RowHeight", 42f);
        builder.AddAttribute(125, "Height", (int?)600);
        // TableColumns gets the row context; the Field, FieldChanged and FieldExpression triple
        // tells each TableColumn which AppLogEntry property it stands for.
        builder.AddAttribute(126, "TableColumns", (RenderFragment<AppLogEntry>)(context => columns =>
        {
            columns.OpenComponent<TableColumn<AppLogEntry, DateTime>>(127);
            columns.AddAttribute(128, "Text", "时间");
            columns.AddAttribute(129, "Width", (int?)170);
            columns.AddAttribute(130, "Field", context.Timestamp);
            columns.AddAttribute(131, "FieldChanged", EventCallback.Factory.Create<DateTime>(this, value => context.Timestamp = value));
            columns.AddAttribute(132, "FieldExpression", (Expression<Func<DateTime>>)(() => context.Timestamp));
            // The template replaces the default cell text with a fixed pattern that has
            // millisecond precision, so entries logged within the same second can still be told
            // apart.
            columns.AddAttribute(133, "Template", (RenderFragment<TableColumnContext<AppLogEntry, DateTime>>)(item => cell =>
            {
                cell.AddContent(134, item.Row.Timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            }));
            columns.CloseComponent();
            columns.AddMarkupContent(135, "\r\n                    ");

            columns.OpenComponent<TableColumn<AppLogEntry, AppLogLevel>>(136);
            columns.AddAttribute(137, "Text", "级别");
            columns.AddAttribute(138, "Width", (int?)80);
            columns.AddAttribute(139, "Align", (BootstrapBlazor.Components.Alignment?)BootstrapBlazor.Components.Alignment.Center);
            columns.AddAttribute(140, "Field", context.Level);
            columns.AddAttribute(141, "FieldChanged", EventCallback.Factory.Create<AppLogLevel>(this, value => context.Level = value));
            columns.AddAttribute(142, "FieldExpression", (Expression<Func<AppLogLevel>>)(() => context.Level));
            columns.AddAttribute(143, "Template", (RenderFragment<TableColumnContext<AppLogEntry, AppLogLevel>>)(item => cell =>
            {
                cell.OpenComponent<AntDesign.Tag>(144);
                // The tag colour comes from GetLevelColor, and the tag text is the enum value's
                // own ToString.
                cell.AddAttribute(145, "Color", GetLevelColor(item.Row.Level));
                cell.AddAttribute(146, "ChildContent", (RenderFragment)(tag => tag.AddContent(147, (object)item.Row.Level)));
                cell.CloseComponent();
            }));
            columns.CloseComponent();
            columns.AddMarkupContent(148, "\r\n                    ");

            columns.OpenComponent<TableColumn<AppLogEntry, string>>(149);
            columns.AddAttribute(150, "Text", "分类");
            columns.AddAttribute(151, "Width", (int?)100);
            columns.AddAttribute(152, "Field", context.Category);
            columns.AddAttribute(153, "FieldChanged", EventCallback.Factory.Create<string>(this, value => context.Category = value));
            columns.AddAttribute(154, "FieldExpression", (Expression<Func<string>>)(() => context.Category));
            columns.CloseComponent();
            columns.AddMarkupContent(155, "\r\n                    ");

            columns.OpenComponent<TableColumn<AppLogEntry, string>>(156);
            columns.AddAttribute(157, "Text", "来源");
            columns.AddAttribute(158, "Width", (int?)80);
            columns.AddAttribute(159, "Align", (BootstrapBlazor.Components.Alignment?)BootstrapBlazor.Components.Alignment.Center);
            columns.AddAttribute(160, "Field", context.Source);
            columns.AddAttribute(161, "FieldChanged", EventCallback.Factory.Create<string>(this, value => context.Source = value));
            columns.AddAttribute(162, "FieldExpression", (Expression<Func<string>>)(() => context.Source));
            columns.AddAttribute(163, "Template", (RenderFragment<TableColumnContext<AppLogEntry, string>>)(item => cell =>
            {
                cell.OpenComponent<AntDesign.Tag>(164);
                // Only an exact "Web" source is blue; any other value, including "WinForm", a
                // differently cased "web" or null, shows orange.
                cell.AddAttribute(165, "Color", item.Row.Source == "Web" ? "blue" : "orange");
                cell.AddAttribute(166, "ChildContent", (RenderFragment)(tag => tag.AddContent(167, item.Row.Source)));
                cell.CloseComponent();
            }));
            columns.CloseComponent();
            columns.AddMarkupContent(168, "\r\n                    ");

            columns.OpenComponent<TableColumn<AppLogEntry, string>>(169);
            columns.AddAttribute(170, "Text", "消息");
            columns.AddAttribute(171, "Field", context.Message);
            columns.AddAttribute(172, "FieldChanged", EventCallback.Factory.Create<string>(this, value => context.Message = value));
            columns.AddAttribute(173, "FieldExpression", (Expression<Func<string>>)(() => context.Message));
            columns.CloseComponent();
            columns.AddMarkupContent(174, "\r\n                    ");

            columns.OpenComponent<TableColumn<AppLogEntry, string>>(175);
            columns.AddAttribute(176, "Text", "用户");
            columns.AddAttribute(177, "Width", (int?)100);
            columns.AddAttribute(178, "Field", context.UserName);
            columns.AddAttribute(179, "FieldChanged", EventCallback.Factory.Create<string>(this, value => context.UserName = value));
            columns.AddAttribute(180, "FieldExpression", (Expression<Func<string>>)(() => context.UserName));
            columns.CloseComponent();
            columns.AddMarkupContent(181, "\r\n                    ");

            columns.OpenComponent<TableColumn<AppLogEntry, string>>(182);
            columns.AddAttribute(183, "Text", "异常");
            columns.AddAttribute(184, "Width", (int?)80);
            columns.AddAttribute(185, "Align", (BootstrapBlazor.Components.Alignment?)BootstrapBlazor.Components.Alignment.Center);
            columns.AddAttribute(186, "Field", context.Exception);
            columns.AddAttribute(187, "FieldChanged", EventCallback.Factory.Create<string>(this, value => context.Exception = value));
            columns.AddAttribute(188, "FieldExpression", (Expression<Func<string>>)(() => context.Exception));
            columns.AddAttribute(189, "Template", (RenderFragment<TableColumnContext<AppLogEntry, string>>)(item => cell =>
            {
                // A blank or missing exception leaves the cell empty; otherwise the full exception
                // text is shown in a tooltip over a short red link.
                if (!string.IsNullOrWhiteSpace(item.Row.Exception))
                {
                    cell.OpenComponent<AntDesign.Tooltip>(190);
                    cell.AddAttribute(191, "Title", item.Row.Exception);
                    cell.AddAttribute(192, "ChildContent", (RenderFragment)(tip => tip.AddMarkupContent(193, "<a style=\"color:#cf1322;\">查看</a>")));
                    cell.CloseComponent();
                }
            }));
            columns.CloseComponent();
        }));
        builder.CloseComponent();

        // The overlay is emitted after the table inside the same slot, so it only appears while
        // LoadData has Loading set.
        if (Loading)
        {
            builder.AddMarkupContent(194, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>加载中...</span></div></div>");
        }
    }

    /// <summary>
    /// Maps each log level to an Ant Design tag colour; a value outside the five named levels falls
    /// back to "default", like Debug.
    /// </summary>
    private string? GetLevelColor(AppLogLevel level) =>
        level switch
        {
            AppLogLevel.Debug => "default",
            AppLogLevel.Info => "blue",
            AppLogLevel.Warning => "gold",
            AppLogLevel.Error => "red",
            AppLogLevel.Fatal => "magenta",
            _ => "default"
        };
    /// <summary>
    /// The default range from DateInitService is set before the first query, so the initial load
    /// and a reset use the same bounds.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        await LoadData();
    }

    /// <summary>
    /// Any exception from the query is caught here and shown as a message, so callers can await
    /// LoadData without their own error handling.
    /// </summary>
    private async Task LoadData()
    {
        try
        {
            Loading = true;
            // Rendering here, before the query is awaited, lets the overlay show during the query;
            // the render that clears it comes from Blazor's own re-render after the awaiting event
            // handler or OnInitializedAsync finishes.
            await InvokeAsync(StateHasChanged);

            AppLogLevel? level = null;
            // Example: "warning" parses to AppLogLevel.Warning because ignoreCase is true, while a
            // name that isn't a member leaves level null, so no level filter is applied.
            if (!string.IsNullOrWhiteSpace(vLevel) &&
                Enum.TryParse<AppLogLevel>(vLevel, true, out var parsed))
            {
                level = parsed;
            }

            // The end bound is truncated to its date and moved one day on: an end value of 15:30
            // on some day becomes midnight at the start of the next day, so the whole end day is
            // inside the range passed. The last argument caps the query at 500 entries.
            LogEntries = await LogService.QueryAsync(
                vStartTime,
                vEndTime?.Date.AddDays(1),
                level,
                string.IsNullOrWhiteSpace(vCategory) ? null : vCategory,
                string.IsNullOrWhiteSpace(vSource) ? null : vSource,
                500
            );
        }
        catch (Exception ex)
        {
            // The message prefix reads "load failed"; LogEntries is left as it was before this
            // call.
            await MessageService.Error("加载失败: " + ex.Message);
        }
        finally
        {
            // Clearing the flag in finally means a failed query doesn't leave the overlay showing
            // on the next render.
            Loading = false;
        }
    }

    /// <summary>
    /// Handler for both the search button and the date picker's OnChanged; it adds nothing to
    /// LoadData.
    /// </summary>
    private async Task OnSearchClick()
    {
        await LoadData();
    }

    /// <summary>
    /// Blank strings here put every filter back to "none" under LoadData's IsNullOrWhiteSpace
    /// checks, and the "all" radio is selected again.
    /// </summary>
    private async Task OnResetClick()
    {
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        vLevel = "";
        vCategory = "";
        vSource = "";

        await LoadData();
    }

    /// <summary>
    /// The list is reloaded only after a successful cleanup; if CleanupAsync throws, the error is
    /// shown and the current rows stay. LoadData handles its own errors, so a failed reload after a
    /// successful cleanup never shows the cleanup-failed message.
    /// </summary>
    private async Task OnCleanupClick()
    {
        try
        {
            // The argument 30 matches the button label's "older than 30 days"; how the age is
            // measured is up to LogService.
            await LogService.CleanupAsync(30);
            await MessageService.Success("清理完成");
            await LoadData();
        }
        catch (Exception ex)
        {
            await MessageService.Error("清理失败: " + ex.Message);
        }
    }
}
