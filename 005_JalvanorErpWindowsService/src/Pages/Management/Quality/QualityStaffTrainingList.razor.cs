/*
 * Shows one page of staff training records at a time, with a date range and keyword search, and
 * routes add, edit and delete actions to other pages or the data layer. On initialization the
 * default date range comes from DateInit, and BindingDataSource loads the first page through
 * QualityViewDal. It maps the rows into tableData, which the table binds to, and stores the total
 * row count in vPagerInfo for the pager. Searching resets to page one before reloading. The pager
 * writes the new index and size into vPagerInfo through two-way bindings, and its page-changed
 * event reloads. Deleting asks for confirmation, soft-deletes the row by id and reloads the
 * current page, while the loading flag draws an overlay over the table during queries.
 */
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq.Expressions;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality
{
    /// <summary>
    /// GSP 第二十五~二十八条 员工培训记录管理 - 列表页面
    /// </summary>
    [Route("/management/quality/staff-training")]
    public class QualityStaffTrainingList : ComponentBase
    {
        /// <summary>
        /// Supplies the default start and end of the search range, read once in OnInitializedAsync;
        /// later changes come only from the date picker.
        /// </summary>
        [Inject] private DateInitService DateInit { get; set; } = null!;
        /// <summary>
        /// Data access for both the paged training-record query and the soft delete; both calls are
        /// wrapped in Task.Run by this page.
        /// </summary>
        [Inject] private QualityViewDal QualityViewDal { get; set; } = null!;
        [Inject] private ModalService Modal { get; set; } = null!;
        /// <summary>
        /// Used for the load and delete error messages, the delete success message and the delete
        /// confirmation dialog.
        /// </summary>
        [Inject] private AppMessageService Message { get; set; } = null!;
        [Inject] private ModelCreatorService ModelCreator { get; set; } = null!;
        /// <summary>
        /// Used to leave this list for the add and edit pages.
        /// </summary>
        [Inject] private NavigationManager Navigation { get; set; } = null!;

        /// <summary>
        /// Holds only the rows of the current page and is replaced as a whole on each successful
        /// load; row numbering looks rows up in it by IndexOf, so it must be the same list instance
        /// the table renders.
        /// </summary>
        private List<GspTrainingRecordDto> tableData = new List<GspTrainingRecordDto>();
        /// <summary>
        /// Kept in step with the table's selection through its SelectedRowsChanged callback, which
        /// replaces the list reference.
        /// </summary>
        private List<GspTrainingRecordDto> SelectedRows = new List<GspTrainingRecordDto>();
        /// <summary>
        /// Set by the layout's selection-mode event and passed to the table as IsMultipleSelect, so
        /// toggling it re-renders the table in the other mode.
        /// </summary>
        private bool vMultiSelect;
        /// <summary>
        /// Edited live by the input box but only sent to the query when a search is triggered;
        /// starts empty rather than null and is passed to the query unchanged.
        /// </summary>
        private string vKeyword = "";
        /// <summary>
        /// True only while BindingDataSource is running; the table fragment adds the loading
        /// overlay while it is set.
        /// </summary>
        private bool loading;
        /// <summary>
        /// Nullable because the picker can clear it; null values are passed straight into the
        /// query.
        /// </summary>
        private DateTime? vStartTime;
        private DateTime? vEndTime;
        /// <summary>
        /// PageIndex is 1-based, which the row-number formula relies on; TotalCount is overwritten
        /// by each successful load and drives the pager's total.
        /// </summary>
        private PagerInfo vPagerInfo = new PagerInfo { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize };

        /// <summary>
        /// The integers passed to each builder call are sequence numbers that Blazor's diff uses to
        /// match frames between renders, so each must stay unique within this method and follow
        /// source order; new frames need new numbers rather than reused ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // FrameContainer wraps the whole page, and everything else is passed to it as its
            // ChildContent fragment.
            builder.OpenComponent<FrameContainer>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
            {
                // AddMarkupContent inserts the string as raw HTML rather than escaped text, which
                // is why the title can carry its own div and class.
                frame.AddMarkupContent(2, "<div class=\"page-title\">员工培训记录</div>\r\n    ");
                frame.OpenComponent<GspTipBanner>(3);
                frame.AddAttribute(4, "Title", "GSP 第二十五~二十八条");
                frame.AddAttribute(5, "Text", "企业应当对各岗位人员进行 <strong>岗前培训和继续培训, 并建立培训档案</strong>。培训记录须包含培训时间、地点、授课人、培训内容、参加人员和考核结果, 冷藏冷冻药品操作人员还须经考核合格后方可上岗。同时参考《药品经营和使用质量监督管理办法》第三十七条。");
                frame.AddAttribute(6, "SourceUrl", "https://www.samr.gov.cn/zw/zfxxgk/fdzdgknr/bgt/art/2023/art_bc07ffdb7a1c4e46be371ac5a4a65f9c.html");
                frame.AddAttribute(7, "SourceText", "GSP 原文");
                frame.CloseComponent();
                frame.AddMarkupContent(8, "\r\n    ");
                // ListPageLayout receives four fragments (search, buttons, table, pagination) plus
                // the selection-mode and print callbacks, and places them itself.
                frame.OpenComponent<ListPageLayout>(9);
                // Creating callbacks with this as receiver makes Blazor re-render this component
                // after each one runs, which is how the table picks up the new vMultiSelect value.
                frame.AddAttribute(10, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
                // Print is wired to OnPrint, which completes immediately.
                frame.AddAttribute(11, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
                frame.AddAttribute(12, "SearchContent", (RenderFragment)(search =>
                {
                    search.OpenElement(13, "div");
                    search.AddAttribute(14, "class", "flex gap-4 flex-wrap items-center");
                    search.AddMarkupContent(15, "<span class=\"text-sm text-slate-600\">查询时间</span>\r\n                ");
                    // Fully qualified, so this resolves to the shared picker type regardless of
                    // other imported namespaces.
                    search.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.Components.DateRangePicker>(16);
                    // Any range change runs OnSearchClick, so a date edit searches immediately,
                    // back at page one, using whatever keyword is in the box at that moment.
                    search.AddAttribute(17, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
                    search.AddAttribute(18, "StartValue", vStartTime);
                    // Two-way binding for the range start; the end value below follows the same
                    // pattern.
                    search.AddAttribute(19, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vStartTime = v));
                    search.AddAttribute(20, "EndValue", vEndTime);
                    search.AddAttribute(21, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vEndTime = v));
                    search.CloseComponent();
                    search.AddMarkupContent(22, "\r\n                ");
                    search.OpenComponent<AntDesign.Input<string>>(23);
                    search.AddAttribute(24, "Placeholder", "请输入查询条件");
                    search.AddAttribute(25, "Style", "width:200px;");
                    search.AddAttribute(26, "Value", vKeyword);
                    search.AddAttribute(27, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vKeyword = v));
                    // ValueExpression identifies the bound field for the Input component,
                    // alongside the Value and ValueChanged pair.
                    search.AddAttribute(28, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
                    search.CloseComponent();
                    search.AddMarkupContent(29, "\r\n                ");
                    search.OpenComponent<AntDesign.Button>(30);
                    search.AddAttribute(31, "Type", "primary");
                    // OnSearchClick takes no arguments; the factory accepts a parameterless
                    // Func<Task>, so the mouse event args are ignored.
                    search.AddAttribute(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
                    search.AddAttribute(33, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(34, "查询")));
                    search.CloseComponent();
                    search.CloseElement();
                }));
                frame.AddAttribute(35, "ButtonContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenElement(36, "div");
                    buttons.AddAttribute(37, "class", "flex justify-start gap-2");
                    // The add button is rendered as PermView's ChildContent with Action "Add";
                    // whether it appears is decided inside PermView, not here.
                    buttons.OpenComponent<PermView>(38);
                    buttons.AddAttribute(39, "Action", "Add");
                    buttons.AddAttribute(40, "ChildContent", (RenderFragment)(perm =>
                    {
                        perm.OpenComponent<AntDesign.Button>(41);
                        perm.AddAttribute(42, "Type", "primary");
                        perm.AddAttribute(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
                        perm.AddAttribute(44, "ChildContent", (RenderFragment)(label =>
                        {
                            label.OpenComponent<AntDesign.Icon>(45);
                            label.AddAttribute(46, "Type", "plus");
                            label.CloseComponent();
                            label.AddMarkupContent(47, " 新增");
                        }));
                        perm.CloseComponent();
                    }));
                    buttons.CloseComponent();
                    buttons.CloseElement();
                }));
                frame.AddAttribute(48, "TableContent", (RenderFragment)(table =>
                {
                    // The table does no paging or searching of its own: IsPagination is off
                    // because paging is done by the query's page index and size plus the separate
                    // pager below.
                    table.OpenComponent<BootstrapBlazor.Components.Table<GspTrainingRecordDto>>(49);
                    // The cast matches the table's Items parameter type; the table is given the
                    // list object itself.
                    table.AddAttribute(50, "Items", (IEnumerable<GspTrainingRecordDto>)tableData);
                    table.AddAttribute(51, "IsBordered", true);
                    table.AddAttribute(52, "ShowEmpty", true);
                    table.AddAttribute(53, "EmptyText", "未查询到相关数据");
                    table.AddAttribute(54, "IsMultipleSelect", vMultiSelect);
                    table.AddAttribute(55, "ShowToolbar", false);
                    table.AddAttribute(56, "ShowSearch", false);
                    table.AddAttribute(57, "ShowExtendButtons", false);
                    table.AddAttribute(58, "ShowDefaultButtons", false);
                    table.AddAttribute(59, "IsPagination", false);
                    table.AddAttribute(60, "ClickToSelect", true);
                    // Virtual scrolling with a fixed RowHeight of 42 means rows are expected to
                    // stay that height; taller cell content would throw off the scroll
                    // calculations.
                    table.AddAttribute(61, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
                    table.AddAttribute(62, "RowHeight", 42f);
                    table.AddAttribute(63, "SelectedRows", SelectedRows);
                    // The table hands back a new list on selection changes, and this replaces the
                    // field reference.
                    table.AddAttribute(64, "SelectedRowsChanged", EventCallback.Factory.Create<List<GspTrainingRecordDto>>(this, v => SelectedRows = v));
                    // The context row is only used to describe each column through the Field,
                    // FieldChanged and FieldExpression trio; the Template cells read item.Row for
                    // the actual row being drawn.
                    table.AddAttribute(65, "TableColumns", (RenderFragment<GspTrainingRecordDto>)(context => columns =>
                    {
                        columns.OpenComponent<BootstrapBlazor.Components.TableColumn<GspTrainingRecordDto, Guid>>(66);
                        columns.AddAttribute(67, "Text", "序号");
                        columns.AddAttribute(68, "Width", 60);
                        columns.AddAttribute(69, "Align", BootstrapBlazor.Components.Alignment.Center);
                        columns.AddAttribute(70, "Field", context.Id);
                        columns.AddAttribute(71, "FieldChanged", EventCallback.Factory.Create<Guid>(this, v => context.Id = v));
                        columns.AddAttribute(72, "FieldExpression", (Expression<Func<Guid>>)(() => context.Id));
                        columns.AddAttribute(73, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<GspTrainingRecordDto, Guid>>)(item => cell =>
                        {
                            // The row number combines the row's position in the page with the page
                            // offset, for example the third row on page 3 with size 20 gives 2 + 1
                            // + (3 - 1) * 20 = 43. IndexOf scans the list for each cell, and a row
                            // not found in tableData yields -1, so it would show the offset alone.
                            cell.AddContent(74, tableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize);
                        }));
                        columns.CloseComponent();
                        columns.AddMarkupContent(75, "\r\n                    ");

                        columns.OpenComponent<BootstrapBlazor.Components.TableColumn<GspTrainingRecordDto, DateTime>>(76);
                        columns.AddAttribute(77, "Text", "培训日期");
                        columns.AddAttribute(78, "Width", 150);
                        columns.AddAttribute(79, "Field", context.TrainingDate);
                        columns.AddAttribute(80, "FieldChanged", EventCallback.Factory.Create<DateTime>(this, v => context.TrainingDate = v));
                        columns.AddAttribute(81, "FieldExpression", (Expression<Func<DateTime>>)(() => context.TrainingDate));
                        columns.AddAttribute(82, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<GspTrainingRecordDto, DateTime>>)(item => cell =>
                        {
                            // A custom format, so the date always renders as year-month-day with
                            // hyphens and without a time part.
                            cell.AddContent(83, item.Row.TrainingDate.ToString("yyyy-MM-dd"));
                        }));
                        columns.CloseComponent();
                        columns.AddMarkupContent(84, "\r\n                    ");

                        columns.OpenComponent<BootstrapBlazor.Components.TableColumn<GspTrainingRecordDto, string>>(85);
                        columns.AddAttribute(86, "Text", "计划名称");
                        columns.AddAttribute(87, "Width", 200);
                        columns.AddAttribute(88, "Field", context.PlanName);
                        columns.AddAttribute(89, "FieldChanged", EventCallback.Factory.Create<string>(this, v => context.PlanName = v));
                        columns.AddAttribute(90, "FieldExpression", (Expression<Func<string>>)(() => context.PlanName));
                        columns.CloseComponent();
                        columns.AddMarkupContent(91, "\r\n                    ");

                        columns.OpenComponent<BootstrapBlazor.Components.TableColumn<GspTrainingRecordDto, string>>(92);
                        columns.AddAttribute(93, "Text", "受培训人");
                        columns.AddAttribute(94, "Width", 170);
                        columns.AddAttribute(95, "Field", context.TrainingTraineesName);
                        columns.AddAttribute(96, "FieldChanged", EventCallback.Factory.Create<string>(this, v => context.TrainingTraineesName = v));
                        columns.AddAttribute(97, "FieldExpression", (Expression<Func<string>>)(() => context.TrainingTraineesName));
                        columns.CloseComponent();
                        columns.AddMarkupContent(98, "\r\n                    ");

                        columns.OpenComponent<BootstrapBlazor.Components.TableColumn<GspTrainingRecordDto, string>>(99);
                        columns.AddAttribute(100, "Text", "受培训人部门");
                        columns.AddAttribute(101, "Width", 170);
                        columns.AddAttribute(102, "Field", context.TrainingTraineesDept);
                        columns.AddAttribute(103, "FieldChanged", EventCallback.Factory.Create<string>(this, v => context.TrainingTraineesDept = v));
                        columns.AddAttribute(104, "FieldExpression", (Expression<Func<string>>)(() => context.TrainingTraineesDept));
                        columns.CloseComponent();
                        columns.AddMarkupContent(105, "\r\n                    ");

                        columns.OpenComponent<BootstrapBlazor.Components.TableColumn<GspTrainingRecordDto, string>>(106);
                        columns.AddAttribute(107, "Text", "授课人");
                        columns.AddAttribute(108, "Width", 170);
                        columns.AddAttribute(109, "Field", context.InstructorName);
                        columns.AddAttribute(110, "FieldChanged", EventCallback.Factory.Create<string>(this, v => context.InstructorName = v));
                        columns.AddAttribute(111, "FieldExpression", (Expression<Func<string>>)(() => context.InstructorName));
                        columns.CloseComponent();
                        columns.AddMarkupContent(112, "\r\n                    ");

                        columns.OpenComponent<BootstrapBlazor.Components.TableColumn<GspTrainingRecordDto, string>>(113);
                        columns.AddAttribute(114, "Text", "授课方式");
                        columns.AddAttribute(115, "Width", 150);
                        columns.AddAttribute(116, "Field", context.TeachingMethod);
                        columns.AddAttribute(117, "FieldChanged", EventCallback.Factory.Create<string>(this, v => context.TeachingMethod = v));
                        columns.AddAttribute(118, "FieldExpression", (Expression<Func<string>>)(() => context.TeachingMethod));
                        columns.CloseComponent();
                        columns.AddMarkupContent(119, "\r\n                    ");

                        columns.OpenComponent<BootstrapBlazor.Components.TableColumn<GspTrainingRecordDto, string>>(120);
                        columns.AddAttribute(121, "Text", "培训内容");
                        columns.AddAttribute(122, "Width", 300);
                        columns.AddAttribute(123, "Field", context.TrainingContent);
                        columns.AddAttribute(124, "FieldChanged", EventCallback.Factory.Create<string>(this, v => context.TrainingContent = v));
                        columns.AddAttribute(125, "FieldExpression", (Expression<Func<string>>)(() => context.TrainingContent));
                        columns.CloseComponent();
                        columns.AddMarkupContent(126, "\r\n                    ");

                        columns.OpenComponent<BootstrapBlazor.Components.TableColumn<GspTrainingRecordDto, string>>(127);
                        columns.AddAttribute(128, "Text", "培训地点");
                        columns.AddAttribute(129, "Width", 200);
                        columns.AddAttribute(130, "Field", context.TrainingLocation);
                        columns.AddAttribute(131, "FieldChanged", EventCallback.Factory.Create<string>(this, v => context.TrainingLocation = v));
                        columns.AddAttribute(132, "FieldExpression", (Expression<Func<string>>)(() => context.TrainingLocation));
                        columns.CloseComponent();
                        columns.AddMarkupContent(133, "\r\n                    ");

                        // Hours are right-aligned and, with no Template, shown with the column's
                        // default decimal formatting.
                        columns.OpenComponent<BootstrapBlazor.Components.TableColumn<GspTrainingRecordDto, decimal>>(134);
                        columns.AddAttribute(135, "Text", "培训时长");
                        columns.AddAttribute(136, "Width", 110);
                        columns.AddAttribute(137, "Align", BootstrapBlazor.Components.Alignment.Right);
                        columns.AddAttribute(138, "Field", context.TrainingHours);
                        columns.AddAttribute(139, "FieldChanged", EventCallback.Factory.Create<decimal>(this, v => context.TrainingHours = v));
                        columns.AddAttribute(140, "FieldExpression", (Expression<Func<decimal>>)(() => context.TrainingHours));
                        columns.CloseComponent();
                        columns.AddMarkupContent(141, "\r\n                    ");

                        columns.OpenComponent<BootstrapBlazor.Components.TableColumn<GspTrainingRecordDto, string>>(142);
                        columns.AddAttribute(143, "Text", "考核结果");
                        columns.AddAttribute(144, "Width", 130);
                        columns.AddAttribute(145, "Field", context.TrainingResult);
                        columns.AddAttribute(146, "FieldChanged", EventCallback.Factory.Create<string>(this, v => context.TrainingResult = v));
                        columns.AddAttribute(147, "FieldExpression", (Expression<Func<string>>)(() => context.TrainingResult));
                        columns.AddAttribute(148, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<GspTrainingRecordDto, string>>)(item => cell =>
                        {
                            cell.OpenComponent<AntDesign.Tag>(149);
                            // The tag color is chosen by exact string match: "合格" gives green,
                            // "不合格" gives red, and anything else, including null, empty or
                            // differently spaced text, gives orange.
                            cell.AddAttribute(150, "Color", item.Row.TrainingResult == "合格" ? "green" : item.Row.TrainingResult == "不合格" ? "red" : "orange");
                            // The tag shows the raw result text, so a null result gives an orange
                            // tag with no text.
                            cell.AddAttribute(151, "ChildContent", (RenderFragment)(tag => tag.AddContent(152, item.Row.TrainingResult)));
                            cell.CloseComponent();
                        }));
                        columns.CloseComponent();
                        columns.AddMarkupContent(153, "\r\n                    ");

                        columns.OpenComponent<BootstrapBlazor.Components.TableColumn<GspTrainingRecordDto, string>>(154);
                        columns.AddAttribute(155, "Text", "备注");
                        columns.AddAttribute(156, "Width", 220);
                        columns.AddAttribute(157, "Field", context.Remark);
                        columns.AddAttribute(158, "FieldChanged", EventCallback.Factory.Create<string>(this, v => context.Remark = v));
                        columns.AddAttribute(159, "FieldExpression", (Expression<Func<string>>)(() => context.Remark));
                        columns.CloseComponent();
                        columns.AddMarkupContent(160, "\r\n                    ");

                        columns.OpenComponent<BootstrapBlazor.Components.TableColumn<GspTrainingRecordDto, Guid>>(161);
                        columns.AddAttribute(162, "Text", "操作");
                        columns.AddAttribute(163, "Width", 120);
                        // Fixed keeps the action column in place while the other wide columns
                        // scroll horizontally.
                        columns.AddAttribute(164, "Fixed", true);
                        // Id is bound only to satisfy the column's field requirement; the template
                        // below ignores it and uses the row directly.
                        columns.AddAttribute(165, "Field", context.Id);
                        columns.AddAttribute(166, "FieldChanged", EventCallback.Factory.Create<Guid>(this, v => context.Id = v));
                        columns.AddAttribute(167, "FieldExpression", (Expression<Func<Guid>>)(() => context.Id));
                        columns.AddAttribute(168, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<GspTrainingRecordDto, Guid>>)(item => cell =>
                        {
                            cell.OpenElement(169, "div");
                            cell.AddAttribute(170, "class", "action-btns");
                            cell.OpenComponent<PermView>(171);
                            cell.AddAttribute(172, "Action", "Edit");
                            cell.AddAttribute(173, "ChildContent", (RenderFragment)(perm =>
                            {
                                perm.OpenElement(174, "a");
                                perm.AddAttribute(175, "class", "btn-action-edit");
                                // The lambda captures this row's Id, so each edit link opens its
                                // own record even though the template is shared by all rows.
                                perm.AddAttribute(176, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(item.Row.Id)));
                                perm.AddMarkupContent(177, "编辑");
                                perm.CloseElement();
                            }));
                            cell.CloseComponent();
                            cell.AddMarkupContent(178, "\r\n                                ");
                            cell.OpenComponent<PermView>(179);
                            cell.AddAttribute(180, "Action", "Delete");
                            cell.AddAttribute(181, "ChildContent", (RenderFragment)(perm =>
                            {
                                perm.OpenElement(182, "a");
                                perm.AddAttribute(183, "class", "btn-action-delete");
                                // The whole row is passed, not just the Id, because the
                                // confirmation prompt is built from its plan and trainee names.
                                perm.AddAttribute(184, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeleteClick(item.Row)));
                                perm.AddMarkupContent(185, "删除");
                                perm.CloseElement();
                            }));
                            cell.CloseComponent();
                            cell.CloseElement();
                        }));
                        columns.CloseComponent();
                    }));
                    table.CloseComponent();
                    // The overlay is a sibling placed after the table inside TableContent and
                    // exists only while loading is true; it is removed on the next render after
                    // loading is cleared.
                    if (loading)
                    {
                        table.AddMarkupContent(186, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
                    }
                }));
                frame.AddAttribute(187, "PaginationContent", (RenderFragment)(pager =>
                {
                    pager.OpenComponent<ListPagePagination>(188);
                    // The pager's total is read from TotalCount on every render, so it reflects
                    // the last successful load.
                    pager.AddAttribute(189, "Total", (int)vPagerInfo.TotalCount);
                    // Page changes reload with the values held in vPagerInfo when the reload runs;
                    // the keyword and dates are also re-read then, so unsearched edits in the box
                    // are applied too.
                    pager.AddAttribute(190, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
                    pager.AddAttribute(191, "PageIndex", vPagerInfo.PageIndex);
                    pager.AddAttribute(192, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageIndex = v));
                    pager.AddAttribute(193, "PageSize", vPagerInfo.PageSize);
                    // A page-size change writes the size but leaves PageIndex as the pager set it.
                    pager.AddAttribute(194, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageSize = v));
                    pager.CloseComponent();
                }));
                frame.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Blazor renders once when this method first yields, so the default dates appear and the
        /// loading overlay shows while the initial query is still running.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // The defaults must be set before the first load, or the initial query would run with
            // both dates null.
            vStartTime = DateInit.GetDefaultStart();
            vEndTime = DateInit.GetDefaultEnd();
            await BindingDataSource();
        }

        /// <summary>
        /// Sets loading, runs the query on the thread pool with the current keyword, dates and
        /// page, and maps the result into tableData. On failure it shows an error and leaves
        /// tableData and TotalCount at their previous values. Because the exception is caught here,
        /// callers always continue after it returns.
        /// </summary>
        private async Task BindingDataSource()
        {
            loading = true;
            try
            {
                // Task.Run moves the data call off the component's synchronization context, and
                // the returned pair is split into the row list and the total count.
                var (list, total) = await Task.Run(() =>
                    QualityViewDal.GetTrainingRecordList(vKeyword, vStartTime, vEndTime, vPagerInfo.PageIndex, vPagerInfo.PageSize));
                // Mapster's Adapt copies the entity list into DTOs; a null list becomes an empty
                // one, so the table shows its empty text instead of failing.
                tableData = list?.Adapt<List<GspTrainingRecordDto>>() ?? new List<GspTrainingRecordDto>();
                // Stored only after a successful query, so the row list and the pager total change
                // together.
                vPagerInfo.TotalCount = total;
            }
            catch (Exception ex)
            {
                // The exception message is appended to the prefix and shown to the user.
                await Message.Error("加载数据失败: " + ex.Message);
            }
            finally
            {
                // Cleared in finally so the overlay cannot stay up after an exception.
                loading = false;
            }
        }

        /// <summary>
        /// Resets to page one before reloading, because a new filter may return fewer pages: on
        /// page 5 with size 20, a search yielding 30 rows would otherwise ask for rows 81 to 100
        /// and show nothing.
        /// </summary>
        private async Task OnSearchClick()
        {
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        /// <summary>
        /// No id in the route means the edit page opens for a new record; the two false arguments
        /// are forceLoad and replace, so this is an in-app navigation that adds a history entry.
        /// </summary>
        private void OnAddClick()
        {
            Navigation.NavigateTo("/management/quality/edit/staff-training", false, false);
        }

        /// <summary>
        /// Same edit route as adding, with the record's Guid appended as the last segment.
        /// </summary>
        private void OnEditClick(Guid id)
        {
            Navigation.NavigateTo($"/management/quality/edit/staff-training/{id}", false, false);
        }

        /// <summary>
        /// The prompt names the record by PlanName if it has non-blank text, else by the trainee
        /// name, and uses a generic prompt if both are blank. The delete and reload run only after
        /// confirmation.
        /// </summary>
        private async Task OnDeleteClick(GspTrainingRecordDto row)
        {
            var name = !string.IsNullOrWhiteSpace(row.PlanName) ? row.PlanName : row.TrainingTraineesName;
            var content = !string.IsNullOrWhiteSpace(name)
                ? $"确定要删除「{name}」的培训记录吗？"
                : "确定要删除该记录吗？";

            // Cancelling returns before any data call, so nothing is deleted or reloaded.
            if (!await Message.ConfirmDeleteAsync(content, "确认删除")) return;

            try
            {
                // Soft-deletes by the table name string and the row's Id; an exception here skips
                // the reload and goes to the error message.
                await Task.Run(() => QualityViewDal.SoftDelete("GspTrainingRecord", row.Id));
                // Reloads the same page index. Since BindingDataSource catches its own errors, the
                // success message below still appears even if that reload fails.
                await BindingDataSource();
                await Message.Success("删除成功");
            }
            catch (Exception ex)
            {
                await Message.Error("删除失败: " + ex.Message);
            }
        }

        /// <summary>
        /// The print callback does nothing and completes at once.
        /// </summary>
        private Task OnPrint()
        {
            return Task.CompletedTask;
        }
    }
}
