/*
 * Shows a paged, searchable list of traditional Chinese medicine formula records, built by hand
 * with a RenderTreeBuilder instead of Razor markup. The search inputs write straight into the
 * v-prefixed fields. The search button, the date range change, the reset button and the pager all
 * lead to BindingDataSource, which copies those fields into a GetTcmFormulaParam, runs the
 * business-layer query on a background thread and replaces tableData and the total count. The
 * table holds only the current page, so row numbers are offset by the page position.
 * Initialization takes the default date range from DateInitService before the first load.
 */
using System.Linq.Expressions;
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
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
    /// GSP 中药方剂档案 —— 汇总 POS 端「中药方剂·抓药」录入并复用的方剂档案，可按购药人复用、供 GSP 检查追溯。
    /// 列表带「性别/年龄」列。
    /// </summary>
    [Route("/management/quality/tcm-formula")]
    public class TcmFormulaList : ComponentBase
    {
        /// <summary>
        /// Supplies the default start and end of the creation-date filter, used both on first load
        /// and on reset.
        /// </summary>
        [Inject]
        private DateInitService DateInit { get; set; }
        [Inject]
        private TcmFormulaBll FormulaBll { get; set; }
        [Inject]
        private AppMessageService Message { get; set; }

        private BootstrapBlazor.Components.Table<TcmFormulaDto> dgvList = null;
        /// <summary>
        /// True while a query is running; BuildTableContent draws a loading overlay over the table
        /// while it is set.
        /// </summary>
        private bool loading = false;

        private DateTime? vStartDate = null;
        private DateTime? vEndDate = null;
        private string vKeyword = "";
        /// <summary>
        /// Paging state shared by the query, the row-number column and the pager; TotalCount is
        /// overwritten with the server count after each successful load.
        /// </summary>
        private PagerInfo vPagerInfo = new PagerInfo()
        {
            PageIndex = 1,
            PageSize = PagerInfo.DefaultListPageSize,
            TotalCount = 0
        };

        /// <summary>
        /// Holds only the rows of the current page and is replaced as a whole by each successful
        /// load.
        /// </summary>
        private List<TcmFormulaDto> tableData = new List<TcmFormulaDto>();
        private List<TcmFormulaDto> SelectedRows = new List<TcmFormulaDto>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals at each call site so Blazor's diff can match
            // frames across renders; the search, table and pager builders use separate number
            // ranges.
            builder.OpenComponent<FrameContainer>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
            {
                frame.AddMarkupContent(2, "<div class=\"page-title\">中药方剂档案</div>");
                frame.OpenComponent<GspTipBanner>(3);
                frame.AddAttribute(4, "Title", "中药处方调配档案 / GSP 处方留存");
                frame.AddAttribute(5, "Text", "散装中草药调配（抓药）须 <strong>凭医师处方</strong> 经审方→调配→登记。本页汇总 POS 端「中药方剂·抓药」录入并复用的方剂档案（方名/购药人/审方药师/调配药师/每味单剂用量），可按购药人复用、供 GSP 检查追溯。");
                frame.AddAttribute(6, "SourceUrl", "https://www.samr.gov.cn/zw/zfxxgk/fdzdgknr/bgt/art/2023/art_bc07ffdb7a1c4e46be371ac5a4a65f9c.html");
                frame.AddAttribute(7, "SourceText", "GSP 原文");
                frame.CloseComponent();
                // ListPageLayout receives the search bar, the table and the pager as separate
                // render fragments, each drawn by its own method below.
                frame.OpenComponent<ListPageLayout>(9);
                frame.AddAttribute(10, "SearchContent", (RenderFragment)BuildSearchContent);
                frame.AddAttribute(38, "TableContent", (RenderFragment)BuildTableContent);
                frame.AddAttribute(162, "PaginationContent", (RenderFragment)BuildPaginationContent);
                frame.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildSearchContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "flex gap-4 flex-wrap items-center");
            builder.AddMarkupContent(13, "<span>创建时间</span>");

            // Changing the date range runs a search at once and goes back to page 1; the start and
            // end values are two-way bound into vStartDate and vEndDate.
            builder.OpenComponent<Shared.Components.DateRangePicker>(14);
            builder.AddAttribute(15, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
            builder.AddAttribute(16, "StartValue", vStartDate);
            builder.AddAttribute(17, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vStartDate = value));
            builder.AddAttribute(18, "EndValue", vEndDate);
            builder.AddAttribute(19, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vEndDate = value));
            builder.CloseComponent();

            // The keyword is only stored on change; it takes effect when a search is started by
            // the button or the date picker.
            builder.OpenComponent<BootstrapInput<string>>(21);
            builder.AddAttribute(22, "PlaceHolder", "方剂名 / 购药人");
            builder.AddAttribute(23, "style", "flex: 1; min-width: 160px;");
            builder.AddAttribute(24, "Value", vKeyword);
            builder.AddAttribute(25, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vKeyword = value));
            builder.AddAttribute(26, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Button>(28);
            builder.AddAttribute(29, "Type", "primary");
            builder.AddAttribute(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
            builder.AddAttribute(31, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(32, "查询")));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Button>(34);
            builder.AddAttribute(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
            builder.AddAttribute(36, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(37, "重置")));
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void BuildTableContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BootstrapBlazor.Components.Table<TcmFormulaDto>>(39);
            builder.AddAttribute(40, "Items", (IEnumerable<TcmFormulaDto>)tableData);
            builder.AddAttribute(41, "IsBordered", true);
            builder.AddAttribute(42, "ShowEmpty", true);
            builder.AddAttribute(43, "EmptyText", "未查询到相关数据");
            builder.AddAttribute(44, "IsMultipleSelect", false);
            builder.AddAttribute(45, "ShowToolbar", false);
            builder.AddAttribute(46, "ShowSearch", false);
            builder.AddAttribute(47, "ShowExtendButtons", false);
            builder.AddAttribute(48, "ShowDefaultButtons", false);
            builder.AddAttribute(49, "IsPagination", false);
            builder.AddAttribute(50, "ClickToSelect", true);
            // Virtual scrolling renders only the visible rows and uses the fixed RowHeight of 42
            // to place them; the table's own pagination is off because paging is done by the query
            // and BuildPaginationContent.
            builder.AddAttribute(51, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
            builder.AddAttribute(52, "RowHeight", 42f);
            builder.AddAttribute(53, "SelectedRows", SelectedRows);
            // Single selection by row click; the table returns a new list, which replaces
            // SelectedRows.
            builder.AddAttribute(54, "SelectedRowsChanged", EventCallback.Factory.Create<List<TcmFormulaDto>>(this, value => SelectedRows = value));
            // The context row is the model the column lambdas close over, so each TableColumn can
            // resolve which DTO property it binds; each column gets its own sequence number for
            // its region.
            builder.AddAttribute(55, "TableColumns", (RenderFragment<TcmFormulaDto>)(context => columns =>
            {
                // Row numbers continue across pages: the zero-based position in tableData, plus
                // one, plus the rows on earlier pages. For example, the row at index 2 on page 3
                // with a page size of 20 shows 2 + 1 + 40 = 43.
                AddColumn(columns, 56, "序号", 60, BootstrapBlazor.Components.Alignment.Center,
                    context.Id, value => context.Id = value, () => context.Id,
                    item => cell => cell.AddContent(0, tableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize));
                AddColumn(columns, 66, "方剂名称", 160, null,
                    context.FormulaName, value => context.FormulaName = value, () => context.FormulaName);
                AddColumn(columns, 73, "购药人", 100, null,
                    context.BuyerName, value => context.BuyerName = value, () => context.BuyerName);
                // BuyerGender is a bool rendered as 男 when true and 女 when false.
                AddColumn(columns, 80, "性别", 60, BootstrapBlazor.Components.Alignment.Center,
                    context.BuyerGender, value => context.BuyerGender = value, () => context.BuyerGender,
                    item => cell => cell.AddContent(0, item.Row.BuyerGender ? "男" : "女"));
                AddColumn(columns, 90, "年龄", 60, BootstrapBlazor.Components.Alignment.Right,
                    context.BuyerAge, value => context.BuyerAge = value, () => context.BuyerAge);
                AddColumn(columns, 98, "味数", 60, BootstrapBlazor.Components.Alignment.Right,
                    context.ItemCount, value => context.ItemCount = value, () => context.ItemCount);
                AddColumn(columns, 106, "剂数", 60, BootstrapBlazor.Components.Alignment.Right,
                    context.DefaultDoseCount, value => context.DefaultDoseCount = value, () => context.DefaultDoseCount);
                AddColumn(columns, 114, "开方医师", 100, null,
                    context.DoctorName, value => context.DoctorName = value, () => context.DoctorName);
                AddColumn(columns, 121, "审方药师", 100, null,
                    context.ReviewPharmacist, value => context.ReviewPharmacist = value, () => context.ReviewPharmacist);
                AddColumn(columns, 128, "调配药师", 100, null,
                    context.DispensePharmacist, value => context.DispensePharmacist = value, () => context.DispensePharmacist);
                AddColumn(columns, 135, "使用次数", 80, BootstrapBlazor.Components.Alignment.Right,
                    context.UsageCount, value => context.UsageCount = value, () => context.UsageCount);
                // Rows with no LastUsedTime show a dash instead of a date.
                AddColumn(columns, 143, "最近使用", 150, null,
                    context.LastUsedTime, value => context.LastUsedTime = value, () => context.LastUsedTime,
                    item => cell => cell.AddContent(0, item.Row.LastUsedTime.HasValue ? item.Row.LastUsedTime.Value.ToString("yyyy-MM-dd HH:mm") : "—"));
                AddColumn(columns, 152, "创建时间", 150, null,
                    context.CreationTime, value => context.CreationTime = value, () => context.CreationTime,
                    item => cell => cell.AddContent(0, item.Row.CreationTime.ToString("yyyy-MM-dd HH:mm")));
            }));
            // Keeps a reference to the rendered table, reassigned each time the table component is
            // rendered.
            builder.AddComponentReferenceCapture(160, value => dgvList = (BootstrapBlazor.Components.Table<TcmFormulaDto>)value);
            builder.CloseComponent();

            // The overlay is emitted after the table so it sits on top of it. It appears because
            // Blazor re-renders when BindingDataSource awaits its unfinished background task with
            // loading already set.
            if (loading)
            {
                builder.AddMarkupContent(161, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
            }
        }

        /// <summary>
        /// Renders one TableColumn inside its own region, so the inner sequence numbers 0 to 7 are
        /// scoped to that region and every column can reuse them. Align and Template are set only
        /// when given, so the column keeps its defaults otherwise; without a template the cell
        /// shows the bound field value.
        /// </summary>
        private void AddColumn<TType>(RenderTreeBuilder builder, int sequence, string text, int width,
            BootstrapBlazor.Components.Alignment? align, TType field, Action<TType> setField,
            Expression<Func<TType>> fieldExpression,
            RenderFragment<TableColumnContext<TcmFormulaDto, TType>> template = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<TableColumn<TcmFormulaDto, TType>>(0);
            builder.AddAttribute(1, "Text", text);
            builder.AddAttribute(2, "Width", (int?)width);
            if (align.HasValue)
            {
                builder.AddAttribute(3, "Align", align);
            }
            builder.AddAttribute(4, "Field", field);
            // FieldChanged writes edits back through setField; FieldExpression tells the column
            // which property it is bound to.
            builder.AddAttribute(5, "FieldChanged", EventCallback.Factory.Create(this, setField));
            builder.AddAttribute(6, "FieldExpression", fieldExpression);
            if (template != null)
            {
                builder.AddAttribute(7, "Template", template);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void BuildPaginationContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ListPagePagination>(163);
            builder.AddAttribute(164, "Total", (int)vPagerInfo.TotalCount);
            // OnPageChanged reloads the data, and the reload reads vPagerInfo. It therefore uses
            // whatever PageIndex and PageSize the two-way callbacks below have stored by then.
            builder.AddAttribute(165, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
            builder.AddAttribute(166, "PageIndex", vPagerInfo.PageIndex);
            builder.AddAttribute(167, "PageIndexChanged", EventCallback.Factory.Create<int>(this, value => vPagerInfo.PageIndex = value));
            builder.AddAttribute(168, "PageSize", vPagerInfo.PageSize);
            builder.AddAttribute(169, "PageSizeChanged", EventCallback.Factory.Create<int>(this, value => vPagerInfo.PageSize = value));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // The default date window has to be set before the first load, since BindingDataSource
            // sends vStartDate and vEndDate as the filter.
            vStartDate = DateInit.GetDefaultStart();
            vEndDate = DateInit.GetDefaultEnd();
            await BindingDataSource();
        }

        /// <summary>
        /// Builds the query from the current filter and paging fields, then replaces the current
        /// page of rows and the total count.
        /// </summary>
        private async Task BindingDataSource()
        {
            loading = true;
            try
            {
                var input = new GetTcmFormulaParam
                {
                    Keyword = vKeyword,
                    StartTime = vStartDate,
                    EndTime = vEndDate
                };
                input.PagerInfo.PageIndex = vPagerInfo.PageIndex;
                input.PagerInfo.PageSize = vPagerInfo.PageSize;

                // The business-layer call is synchronous, so it runs on a thread-pool thread to
                // keep the UI responsive; a null Values list is treated as an empty page.
                var output = await Task.Run(() => FormulaBll.GetFormulaList(input));
                tableData = output.Values ?? new List<TcmFormulaDto>();
                vPagerInfo.TotalCount = output.TotalCount;
            }
            catch (Exception ex)
            {
                // On failure tableData and TotalCount keep their previous values and the error
                // text is shown; the finally block clears loading in both cases.
                await Message.Error("加载数据失败: " + ex.Message);
            }
            finally
            {
                loading = false;
            }
        }

        private async Task OnSearchClick()
        {
            // A new filter starts from page 1, so the query does not reuse a page index left over
            // from the previous filter.
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        private async Task OnResetClick()
        {
            // Restores the same defaults as initialization, then reloads from page 1; the page
            // size chosen by the user is kept.
            vKeyword = "";
            vStartDate = DateInit.GetDefaultStart();
            vEndDate = DateInit.GetDefaultEnd();
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }
    }
}
