/*
 * Shows a paged, filterable list of display-maintenance plans, with add, edit and delete actions.
 * The page is built through RenderTreeBuilder calls. BuildRenderTree places a GSP tip banner and a
 * ListPageLayout, and four Render* methods fill the layout's search, button, table and pagination
 * slots. Those methods read shared page state: the date range, keyword, PagerInfo, current rows,
 * selection and loading flag. Each reload goes through BindingDataSource, whether it comes from
 * the first load, a search, a date change, a page change or a confirmed delete. BindingDataSource
 * sends the filters and pager to GspMaintplanDal.GetGspMaintplanList and replaces the rows and
 * total. Add and edit navigate away to the edit route instead of changing rows in place.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality
{
    /// <summary>
    /// The edit page lives under this route, reached through the "edit/add" and "edit/edit/{id}"
    /// segments used by OnAddClick and OnEditClick.
    /// </summary>
    [Route("/management/quality/display-plan")]
    public class QualityDisplayPlanList : ComponentBase
    {
        /// <summary>
        /// Supplies the default start of the query range; OnInitializedAsync uses it once.
        /// </summary>
        [Inject] private DateInitService DateInit { get; set; } = null!;
        /// <summary>
        /// Creates the BaseGetParam and BaseDeleteParam objects that BindingDataSource and
        /// OnDeleteClick fill before calling the DAL.
        /// </summary>
        [Inject] private ModelCreatorService ModelCreator { get; set; } = null!;
        [Inject] private GspMaintplanDal GspMaintplanDal { get; set; } = null!;
        [Inject] private AntDesign.ModalService Modal { get; set; } = null!;
        [Inject] private AppMessageService Message { get; set; } = null!;
        [Inject] private NavigationManager Navigation { get; set; } = null!;

        /// <summary>
        /// Holds only the rows of the current page. BindingDataSource replaces it with each result,
        /// the table uses it as Items, and the row-number column searches it to find a row's
        /// position.
        /// </summary>
        private List<GspMaintplanDto> tableData = new();
        /// <summary>
        /// Kept two-way with the table: the table hands back a new list through
        /// SelectedRowsChanged, and that list is passed back in on the next render.
        /// </summary>
        private List<GspMaintplanDto> SelectedRows = new();
        /// <summary>
        /// One pager state shared by three users: the pagination control writes PageIndex and
        /// PageSize back through callbacks, the query sends it to the DAL, and the row-number
        /// formula reads it. TotalCount is overwritten after each successful query.
        /// </summary>
        private PagerInfo vPagerInfo = new() { PageSize = PagerInfo.DefaultListPageSize };
        /// <summary>
        /// Set by ListPageLayout through OnSelectionModeChanged and passed to the table as
        /// IsMultipleSelect.
        /// </summary>
        private bool vMultiSelect;
        private Table<GspMaintplanDto> dgvList = null!;
        private string vKeyword = "";
        /// <summary>
        /// Start and end of the query range; OnInitializedAsync sets both, and the DateRangePicker
        /// writes them back as the user changes them.
        /// </summary>
        private DateTime? vStartTime;
        private DateTime? vEndTime;
        /// <summary>
        /// True only while BindingDataSource is running; RenderTableContent draws a loading overlay
        /// while it is set.
        /// </summary>
        private bool loading;

        /// <summary>
        /// Sequence numbers are fixed per source position and must stay distinct inside each
        /// builder, or the renderer's diff will match the wrong frames. Each slot attribute number
        /// (12, 35, 48, 224) sits just below the range used by the fragment method it passes, so
        /// the ranges never collide.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FrameContainer>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
            {
                frame.AddMarkupContent(2, "<div class=\"page-title\">企业陈列养护计划</div>");
                // The banner's Text value holds inline strong tags alongside the plain wording, so
                // it carries HTML rather than plain text.
                frame.OpenComponent<GspTipBanner>(3);
                frame.AddAttribute(4, "Title", "GSP 第八十四条 + 第一百六十一条");
                frame.AddAttribute(5, "Text", "养护人员应 <strong>按照养护计划对库存药品的外观、包装等质量状况进行检查, 并建立养护记录</strong>; 储存条件特殊或有效期较短的品种应当 <strong>重点养护</strong>。零售药店还应按 GSP 第一百六十一条对营业场所陈列药品进行定期检查。");
                frame.AddAttribute(6, "SourceUrl", "https://www.samr.gov.cn/zw/zfxxgk/fdzdgknr/bgt/art/2023/art_bc07ffdb7a1c4e46be371ac5a4a65f9c.html");
                frame.AddAttribute(7, "SourceText", "GSP 原文");
                frame.CloseComponent();

                frame.OpenComponent<ListPageLayout>(9);
                // Selection mode is owned by the layout; this callback copies it into vMultiSelect
                // so the table switches between single and multiple selection on the next render.
                frame.AddAttribute(10, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
                frame.AddAttribute(11, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
                frame.AddAttribute(12, "SearchContent", (RenderFragment)RenderSearchContent);
                frame.AddAttribute(35, "ButtonContent", (RenderFragment)RenderButtonContent);
                frame.AddAttribute(48, "TableContent", (RenderFragment)RenderTableContent);
                frame.AddAttribute(224, "PaginationContent", (RenderFragment)RenderPaginationContent);
                frame.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Changing the date range searches at once through OnChanged. Typing a keyword only
        /// updates vKeyword, so the keyword takes effect when the query button is pressed or the
        /// dates change.
        /// </summary>
        private void RenderSearchContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "flex gap-4 flex-wrap items-center");
            builder.AddMarkupContent(15, "<span class=\"text-sm text-slate-600\">查询时间</span>");

            builder.OpenComponent<DateRangePicker>(16);
            // Goes through OnSearchClick rather than BindingDataSource, so a new date range always
            // restarts at page 1.
            builder.AddAttribute(17, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
            builder.AddAttribute(18, "StartValue", vStartTime);
            // Writing the values back keeps the picker showing the chosen dates across re-renders,
            // and it is where BindingDataSource gets the range it sends.
            builder.AddAttribute(19, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vStartTime = value));
            builder.AddAttribute(20, "EndValue", vEndTime);
            builder.AddAttribute(21, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vEndTime = value));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Input<string>>(23);
            builder.AddAttribute(24, "Placeholder", "请输入查询条件");
            builder.AddAttribute(25, "Style", "width:200px;");
            builder.AddAttribute(26, "Value", vKeyword);
            builder.AddAttribute(27, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vKeyword = value));
            // Together with Value and ValueChanged this forms the usual two-way binding for
            // vKeyword; the expression identifies the bound field to the input component.
            builder.AddAttribute(28, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Button>(30);
            builder.AddAttribute(31, "Type", "primary");
            // The button also resets to page 1 before querying, for the same reason as the date
            // picker.
            builder.AddAttribute(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
            builder.AddAttribute(33, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(34, "查询")));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// The add button is wrapped in a PermView with Action "Add". The button itself only
        /// navigates to the add route.
        /// </summary>
        private void RenderButtonContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "flex justify-start gap-2");
            builder.OpenComponent<PermView>(38);
            builder.AddAttribute(39, "Action", "Add");
            builder.AddAttribute(40, "ChildContent", (RenderFragment)(perm =>
            {
                perm.OpenComponent<AntDesign.Button>(41);
                perm.AddAttribute(42, "Type", "primary");
                perm.AddAttribute(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
                perm.AddAttribute(44, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<AntDesign.Icon>(45);
                    content.AddAttribute(46, "Type", "plus");
                    content.CloseComponent();
                    content.AddMarkupContent(47, " 新增");
                }));
                perm.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// The table shows only the rows already loaded. Its own pagination, toolbar and search are
        /// switched off, and ListPagePagination does the paging by querying again.
        /// </summary>
        private void RenderTableContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Table<GspMaintplanDto>>(49);
            builder.AddAttribute(50, "ColumnMinWidth", 160);
            builder.AddAttribute(51, "Items", tableData);
            builder.AddAttribute(52, "IsBordered", true);
            builder.AddAttribute(53, "ShowEmpty", true);
            builder.AddAttribute(54, "EmptyText", "未查询到相关数据");
            builder.AddAttribute(55, "IsMultipleSelect", vMultiSelect);
            builder.AddAttribute(56, "ShowToolbar", false);
            builder.AddAttribute(57, "ShowSearch", false);
            builder.AddAttribute(58, "ShowExtendButtons", false);
            builder.AddAttribute(59, "ShowDefaultButtons", false);
            builder.AddAttribute(60, "IsPagination", false);
            builder.AddAttribute(61, "ClickToSelect", true);
            // Virtual scrolling uses RowHeight as the size of each row, so RowHeight should stay
            // in step with the real rendered row height.
            builder.AddAttribute(62, "ScrollMode", ScrollMode.Virtual);
            builder.AddAttribute(63, "RowHeight", 42f);
            builder.AddAttribute(64, "SelectedRows", SelectedRows);
            builder.AddAttribute(65, "SelectedRowsChanged", EventCallback.Factory.Create<List<GspMaintplanDto>>(this, value => SelectedRows = value));
            // The table calls this fragment with a row; RenderTableColumns uses that row only for
            // each column's Field and FieldExpression binding, while cell content comes from the
            // Template contexts.
            builder.AddAttribute(66, "TableColumns", (RenderFragment<GspMaintplanDto>)(context => columns => RenderTableColumns(columns, context)));
            builder.AddComponentReferenceCapture(222, value => dgvList = (Table<GspMaintplanDto>)value);
            builder.CloseComponent();

            // Emitted after the table, and only while loading is set; BindingDataSource sets and
            // clears the flag around the query.
            if (loading)
            {
                builder.AddMarkupContent(223, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
            }
        }

        /// <summary>
        /// Declares the 12 columns in display order. Every column binds Field, FieldChanged and
        /// FieldExpression to one property of the given row so the table can tell which property a
        /// column represents.
        /// </summary>
        private void RenderTableColumns(RenderTreeBuilder builder, GspMaintplanDto context)
        {
            builder.OpenComponent<TableColumn<GspMaintplanDto, Guid>>(67);
            builder.AddAttribute(68, "Text", "序号");
            builder.AddAttribute(69, "Width", 60);
            builder.AddAttribute(70, "Align", Alignment.Center);
            builder.AddAttribute(71, "Field", context.Id);
            builder.AddAttribute(72, "FieldChanged", EventCallback.Factory.Create<Guid>(this, value => context.Id = value));
            builder.AddAttribute(73, "FieldExpression", (Expression<Func<Guid>>)(() => context.Id));
            // The serial number continues across pages: index in tableData + 1 + (PageIndex − 1) ×
            // PageSize. For example, on page 3 with size 20, the row at index 2 shows 2 + 1 + 2 ×
            // 20 = 43. IndexOf scans the list once per rendered cell.
            builder.AddAttribute(74, "Template", (RenderFragment<TableColumnContext<GspMaintplanDto, Guid>>)(item => cell =>
                cell.AddContent(75, tableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize)));
            builder.CloseComponent();

            builder.OpenComponent<TableColumn<GspMaintplanDto, DateTime?>>(77);
            builder.AddAttribute(78, "Text", "生成时间");
            builder.AddAttribute(79, "Field", context.CreateTime);
            builder.AddAttribute(80, "FieldChanged", EventCallback.Factory.Create<DateTime?>(this, value => context.CreateTime = value));
            builder.AddAttribute(81, "FieldExpression", (Expression<Func<DateTime?>>)(() => context.CreateTime));
            // A null creation time shows "-"; otherwise the value is formatted with seconds in
            // 24-hour time.
            builder.AddAttribute(82, "Template", (RenderFragment<TableColumnContext<GspMaintplanDto, DateTime?>>)(item => cell =>
                cell.AddContent(83, item.Row.CreateTime?.ToString("yyyy-MM-dd HH:mm:ss") ?? "-")));
            builder.CloseComponent();

            builder.OpenComponent<TableColumn<GspMaintplanDto, DateTime?>>(85);
            builder.AddAttribute(86, "Text", "完成时间");
            builder.AddAttribute(87, "Width", 160);
            builder.AddAttribute(88, "Field", context.PassTime);
            builder.AddAttribute(89, "FieldChanged", EventCallback.Factory.Create<DateTime?>(this, value => context.PassTime = value));
            builder.AddAttribute(90, "FieldExpression", (Expression<Func<DateTime?>>)(() => context.PassTime));
            // Unlike the creation time column, a null completion time adds null content, so the
            // cell stays empty instead of showing "-".
            builder.AddAttribute(91, "Template", (RenderFragment<TableColumnContext<GspMaintplanDto, DateTime?>>)(item => cell =>
                cell.AddContent(92, item.Row.PassTime?.ToString("yyyy-MM-dd HH:mm:ss"))));
            builder.CloseComponent();

            // Has no Template, so the plan cycle in months is shown with the table's default
            // formatting for int?.
            builder.OpenComponent<TableColumn<GspMaintplanDto, int?>>(94);
            builder.AddAttribute(95, "Text", "计划周期(月)");
            builder.AddAttribute(96, "Width", 100);
            builder.AddAttribute(97, "Field", context.PlanCycle);
            builder.AddAttribute(98, "FieldChanged", EventCallback.Factory.Create<int?>(this, value => context.PlanCycle = value));
            builder.AddAttribute(99, "FieldExpression", (Expression<Func<int?>>)(() => context.PlanCycle));
            builder.CloseComponent();

            // Eight bool? columns share YesNoTag. Only "是否全部通过" passes "red" as its no-colour, so
            // a plan that has not fully passed stands out, while other "no" values use the default
            // tag colour.
            builder.OpenComponent<TableColumn<GspMaintplanDto, bool?>>(101);
            builder.AddAttribute(102, "Text", "药品养护");
            builder.AddAttribute(103, "Width", 90);
            builder.AddAttribute(104, "Field", context.IsDrugMaint);
            builder.AddAttribute(105, "FieldChanged", EventCallback.Factory.Create<bool?>(this, value => context.IsDrugMaint = value));
            builder.AddAttribute(106, "FieldExpression", (Expression<Func<bool?>>)(() => context.IsDrugMaint));
            builder.AddAttribute(107, "Template", YesNoTag(row => row.IsDrugMaint, "default"));
            builder.CloseComponent();

            builder.OpenComponent<TableColumn<GspMaintplanDto, bool?>>(113);
            builder.AddAttribute(114, "Text", "陈列条件检查");
            builder.AddAttribute(115, "Width", 120);
            builder.AddAttribute(116, "Field", context.IsDrugDisConQue);
            builder.AddAttribute(117, "FieldChanged", EventCallback.Factory.Create<bool?>(this, value => context.IsDrugDisConQue = value));
            builder.AddAttribute(118, "FieldExpression", (Expression<Func<bool?>>)(() => context.IsDrugDisConQue));
            builder.AddAttribute(119, "Template", YesNoTag(row => row.IsDrugDisConQue, "default"));
            builder.CloseComponent();

            builder.OpenComponent<TableColumn<GspMaintplanDto, bool?>>(125);
            builder.AddAttribute(126, "Text", "温湿度记录");
            builder.AddAttribute(127, "Width", 100);
            builder.AddAttribute(128, "Field", context.IsHumiture);
            builder.AddAttribute(129, "FieldChanged", EventCallback.Factory.Create<bool?>(this, value => context.IsHumiture = value));
            builder.AddAttribute(130, "FieldExpression", (Expression<Func<bool?>>)(() => context.IsHumiture));
            builder.AddAttribute(131, "Template", YesNoTag(row => row.IsHumiture, "default"));
            builder.CloseComponent();

            builder.OpenComponent<TableColumn<GspMaintplanDto, bool?>>(137);
            builder.AddAttribute(138, "Text", "质量档案");
            builder.AddAttribute(139, "Width", 90);
            builder.AddAttribute(140, "Field", context.IsDrugQualityArc);
            builder.AddAttribute(141, "FieldChanged", EventCallback.Factory.Create<bool?>(this, value => context.IsDrugQualityArc = value));
            builder.AddAttribute(142, "FieldExpression", (Expression<Func<bool?>>)(() => context.IsDrugQualityArc));
            builder.AddAttribute(143, "Template", YesNoTag(row => row.IsDrugQualityArc, "default"));
            builder.CloseComponent();

            builder.OpenComponent<TableColumn<GspMaintplanDto, bool?>>(149);
            builder.AddAttribute(150, "Text", "近效期催销");
            builder.AddAttribute(151, "Width", 100);
            builder.AddAttribute(152, "Field", context.IsNearEffDrugTable);
            builder.AddAttribute(153, "FieldChanged", EventCallback.Factory.Create<bool?>(this, value => context.IsNearEffDrugTable = value));
            builder.AddAttribute(154, "FieldExpression", (Expression<Func<bool?>>)(() => context.IsNearEffDrugTable));
            builder.AddAttribute(155, "Template", YesNoTag(row => row.IsNearEffDrugTable, "default"));
            builder.CloseComponent();

            builder.OpenComponent<TableColumn<GspMaintplanDto, bool?>>(161);
            builder.AddAttribute(162, "Text", "设备登记");
            builder.AddAttribute(163, "Width", 90);
            builder.AddAttribute(164, "Field", context.IsApparatusReg);
            builder.AddAttribute(165, "FieldChanged", EventCallback.Factory.Create<bool?>(this, value => context.IsApparatusReg = value));
            builder.AddAttribute(166, "FieldExpression", (Expression<Func<bool?>>)(() => context.IsApparatusReg));
            builder.AddAttribute(167, "Template", YesNoTag(row => row.IsApparatusReg, "default"));
            builder.CloseComponent();

            builder.OpenComponent<TableColumn<GspMaintplanDto, bool?>>(173);
            builder.AddAttribute(174, "Text", "设备养护");
            builder.AddAttribute(175, "Width", 90);
            builder.AddAttribute(176, "Field", context.IsApparatusMaint);
            builder.AddAttribute(177, "FieldChanged", EventCallback.Factory.Create<bool?>(this, value => context.IsApparatusMaint = value));
            builder.AddAttribute(178, "FieldExpression", (Expression<Func<bool?>>)(() => context.IsApparatusMaint));
            builder.AddAttribute(179, "Template", YesNoTag(row => row.IsApparatusMaint, "default"));
            builder.CloseComponent();

            builder.OpenComponent<TableColumn<GspMaintplanDto, bool?>>(185);
            builder.AddAttribute(186, "Text", "是否全部通过");
            builder.AddAttribute(187, "Width", 100);
            builder.AddAttribute(188, "Field", context.IsAllPass);
            builder.AddAttribute(189, "FieldChanged", EventCallback.Factory.Create<bool?>(this, value => context.IsAllPass = value));
            builder.AddAttribute(190, "FieldExpression", (Expression<Func<bool?>>)(() => context.IsAllPass));
            builder.AddAttribute(191, "Template", YesNoTag(row => row.IsAllPass, "red"));
            builder.CloseComponent();

            // The action column is pinned with Fixed so it stays visible when the 160-px minimum
            // widths force horizontal scrolling. Its Field binding to Id only satisfies the column
            // type; the template does not show it.
            builder.OpenComponent<TableColumn<GspMaintplanDto, Guid>>(197);
            builder.AddAttribute(198, "Text", "操作");
            builder.AddAttribute(199, "Width", 120);
            builder.AddAttribute(200, "Fixed", true);
            builder.AddAttribute(201, "Field", context.Id);
            builder.AddAttribute(202, "FieldChanged", EventCallback.Factory.Create<Guid>(this, value => context.Id = value));
            builder.AddAttribute(203, "FieldExpression", (Expression<Func<Guid>>)(() => context.Id));
            builder.AddAttribute(204, "Template", (RenderFragment<TableColumnContext<GspMaintplanDto, Guid>>)(item => cell =>
            {
                cell.OpenElement(205, "div");
                cell.AddAttribute(206, "class", "action-btns");

                cell.OpenComponent<PermView>(207);
                cell.AddAttribute(208, "Action", "Edit");
                cell.AddAttribute(209, "ChildContent", (RenderFragment)(perm =>
                {
                    perm.OpenElement(210, "a");
                    perm.AddAttribute(211, "class", "btn-action-edit");
                    // The lambda captures this row's Id, so each link opens the editor for its own
                    // plan.
                    perm.AddAttribute(212, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(item.Row.Id)));
                    perm.AddMarkupContent(213, "编辑");
                    perm.CloseElement();
                }));
                cell.CloseComponent();

                // Puts a line break between the edit and delete links in the output HTML so they
                // stay apart when both are shown.
                cell.AddMarkupContent(214, "\r\n");

                cell.OpenComponent<PermView>(215);
                cell.AddAttribute(216, "Action", "Delete");
                cell.AddAttribute(217, "ChildContent", (RenderFragment)(perm =>
                {
                    perm.OpenElement(218, "a");
                    perm.AddAttribute(219, "class", "btn-action-delete");
                    // Passes the whole row, although OnDeleteClick reads only its Id.
                    perm.AddAttribute(220, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeleteClick(item.Row)));
                    perm.AddMarkupContent(221, "删除");
                    perm.CloseElement();
                }));
                cell.CloseComponent();

                cell.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds a cell template for a bool? column from a getter. GetValueOrDefault treats null
        /// as false, so a missing value shows "否" in noColor, and true shows "是" in green. The
        /// returned fragment renders inside the table's own builder, so its sequence numbers start
        /// again at 0.
        /// </summary>
        private static RenderFragment<TableColumnContext<GspMaintplanDto, bool?>> YesNoTag(Func<GspMaintplanDto, bool?> getValue, string noColor)
        {
            return item => builder =>
            {
                var value = getValue(item.Row).GetValueOrDefault();
                builder.OpenComponent<AntDesign.Tag>(0);
                builder.AddAttribute(1, "Color", value ? "green" : noColor);
                builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(3, value ? "是" : "否")));
                builder.CloseComponent();
            };
        }

        /// <summary>
        /// PageIndex and PageSize are written back into vPagerInfo through their Changed callbacks.
        /// OnPageChanged then reloads with whatever values vPagerInfo holds at that moment.
        /// </summary>
        private void RenderPaginationContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ListPagePagination>(225);
            // The pager receives the total as an int, taken from the TotalCount of the most recent
            // successful query.
            builder.AddAttribute(226, "Total", (int)vPagerInfo.TotalCount);
            builder.AddAttribute(227, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
            builder.AddAttribute(228, "PageIndex", vPagerInfo.PageIndex);
            builder.AddAttribute(229, "PageIndexChanged", EventCallback.Factory.Create<int>(this, value => vPagerInfo.PageIndex = value));
            builder.AddAttribute(230, "PageSize", vPagerInfo.PageSize);
            builder.AddAttribute(231, "PageSizeChanged", EventCallback.Factory.Create<int>(this, value => vPagerInfo.PageSize = value));
            builder.CloseComponent();
        }

        /// <summary>
        /// Sets a default range and loads the first page before the page is interactive.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            vStartTime = DateInit.GetDefaultStart();
            // The end of the range is the last second of today: midnight tomorrow minus one
            // second, for example 23:59:59 today. Records created today therefore fall inside the
            // default range.
            vEndTime = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
            await BindingDataSource();
        }

        /// <summary>
        /// Builds a BaseGetParam from the current dates, keyword and pager, runs the list query,
        /// and replaces the rows and total. Every caller awaits it through an EventCallback or
        /// OnInitializedAsync, so Blazor renders once when it first yields (overlay shown) and
        /// again when it completes (overlay gone).
        /// </summary>
        private async Task BindingDataSource()
        {
            loading = true;
            try
            {
                var param = ModelCreator.Create<BaseGetParam>();
                param.StartTime = vStartTime;
                param.EndTime = vEndTime;
                param.Keyword = vKeyword;
                param.PagerInfo = vPagerInfo;

                // Task.Run moves the synchronous DAL call off the render thread, which is what
                // lets the loading overlay appear while the query runs.
                var result = await Task.Run(() => GspMaintplanDal.GetGspMaintplanList(param));
                // A null result leaves the previous rows and total in place; a result with null
                // Values becomes an empty list, so the table shows its empty text instead of
                // failing.
                if (result != null)
                {
                    tableData = result.Values ?? new();
                    vPagerInfo.TotalCount = result.TotalCount;
                }
            }
            catch (Exception ex)
            {
                // A failed query is reported as a message and the previous rows stay on screen.
                await Message.Error($"加载数据失败: {ex.Message}");
            }
            finally
            {
                // Cleared in finally so the overlay goes away after both success and failure.
                loading = false;
            }
        }

        /// <summary>
        /// Returns to page 1 before querying, so a narrower filter does not ask for a page past the
        /// end of the new result set.
        /// </summary>
        private async Task OnSearchClick()
        {
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        private void OnAddClick()
        {
            Navigation.NavigateTo("/management/quality/display-plan/edit/add");
        }

        /// <summary>
        /// Passes the plan's Guid in the route; the edit page reads it from there.
        /// </summary>
        private void OnEditClick(Guid id)
        {
            Navigation.NavigateTo($"/management/quality/display-plan/edit/edit/{id}");
        }

        /// <summary>
        /// Asks for confirmation first and does nothing if the user declines. On success it shows a
        /// message and reloads the current page so the row and the total update. On any exception
        /// it shows the error and skips the reload, so the list is left as it was.
        /// </summary>
        private async Task OnDeleteClick(GspMaintplanDto row)
        {
            var confirmed = await Message.ConfirmDeleteAsync("确定要删除该记录吗？", "确认删除");
            if (!confirmed) return;

            try
            {
                var deleteParam = ModelCreator.Create<BaseDeleteParam>();
                deleteParam.Id = row.Id;

                // Only the Id is sent to the DAL; the delete also runs through Task.Run so the UI
                // stays responsive while it waits.
                await Task.Run(() => GspMaintplanDal.Delete(deleteParam));
                await Message.Success("删除成功");
                await BindingDataSource();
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
}
