/*
 * Shows a paged list of Chinese herbal medicine bucket-loading check records, with a regulation
 * banner, date-range and keyword search, and add, edit and delete actions. The render tree is
 * built by hand: BuildRenderTree fills the slots of ListPageLayout with the search, button, table
 * and pagination fragments defined below. All queries go through BindingDataSource, which reads
 * the shared filter fields and vPagerInfo, fills tableData and TotalCount, and toggles the loading
 * overlay. Search, reset, page changes and delete each adjust that shared state first and then
 * call it, so the fields must be set before the call.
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
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality
{
    /// <summary>
    /// 中药装斗记录（GSP §161.9）
    /// </summary>
    [Route("/management/quality/zhuangdou")]
    public class QualityZhuangdouList : ComponentBase
    {
        [Inject] private DateInitService DateInit { get; set; } = null!;
        [Inject] private ModelCreatorService ModelCreator { get; set; } = null!;
        [Inject] private QualityViewDal QualityViewDal { get; set; } = null!;
        [Inject] private ModalService Modal { get; set; } = null!;
        [Inject] private AppMessageService Message { get; set; } = null!;
        [Inject] private NavigationManager Navigation { get; set; } = null!;

        /// <summary>
        /// The search filters are read on every load. The dates start empty and are set from
        /// DateInit during initialization and on reset.
        /// </summary>
        private string vKeyword = "";
        private DateTime? vStartDate;
        private DateTime? vEndDate;
        /// <summary>
        /// Paging state shared by the query and the pager. TotalCount is overwritten after each
        /// successful load and drives the pager's total.
        /// </summary>
        private PagerInfo vPagerInfo = new()
        {
            PageIndex = 1,
            PageSize = PagerInfo.DefaultListPageSize,
            TotalCount = 0
        };
        /// <summary>
        /// Holds only the rows of the current page. The row-number column relies on this when it
        /// adds a page offset.
        /// </summary>
        private List<GspDressupbucketDto> tableData = new List<GspDressupbucketDto>();
        /// <summary>
        /// Toggled by ListPageLayout's selection-mode callback and passed to the table as
        /// IsMultipleSelect on the next render.
        /// </summary>
        private bool vMultiSelect = false;
        private BootstrapBlazor.Components.Table<GspDressupbucketDto> dgvList = null!;
        private List<GspDressupbucketDto> SelectedRows = new List<GspDressupbucketDto>();
        private bool loading = false;

        /// <summary>
        /// The outer frame holds the banner markup and a ListPageLayout. Each of its four slots is
        /// one of the private render methods, so changing a slot means editing the matching method.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FrameContainer>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
            {
                frame.AddMarkupContent(2, "<div class=\"page-title\">中药装斗记录</div>");
                frame.OpenComponent<GspTipBanner>(3);
                frame.AddAttribute(4, "Title", "GSP 第一百六十一条 第(九)项");
                frame.AddAttribute(5, "Text", "经营中药饮片的零售药店, 中药饮片 <strong>装斗前应当复核, 防止错斗、串斗</strong>; 须核对品名、规格、批号、效期并检查是否有霉变、虫蛀、变色等异常。装斗复核记录是质量追溯的重要凭证。");
                frame.AddAttribute(6, "SourceUrl", "https://www.samr.gov.cn/zw/zfxxgk/fdzdgknr/bgt/art/2023/art_bc07ffdb7a1c4e46be371ac5a4a65f9c.html");
                frame.AddAttribute(7, "SourceText", "GSP 原文");
                frame.CloseComponent();
                frame.OpenComponent<ListPageLayout>(8);
                frame.AddAttribute(9, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
                frame.AddAttribute(10, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
                frame.AddAttribute(11, "SearchContent", (RenderFragment)RenderSearchContent);
                frame.AddAttribute(12, "ButtonContent", (RenderFragment)RenderButtonContent);
                frame.AddAttribute(13, "TableContent", (RenderFragment)RenderTableContent);
                frame.AddAttribute(14, "PaginationContent", (RenderFragment)RenderPaginationContent);
                frame.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The date picker's OnChanged calls OnSearchClick directly, so changing the range reloads
        /// at once. Typing a keyword only updates vKeyword until the query button is pressed.
        /// </summary>
        private void RenderSearchContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex gap-4 flex-wrap items-center");
            builder.AddMarkupContent(2, "<span class=\"flex items-center\" style=\"white-space:nowrap;\">查询时间</span>");

            // The start and end values are two-way bound through their Changed callbacks.
            // OnSearchClick therefore sees the picker's new dates when it runs.
            builder.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.Components.DateRangePicker>(3);
            builder.AddAttribute(4, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
            builder.AddAttribute(5, "StartValue", vStartDate);
            builder.AddAttribute(6, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vStartDate = v));
            builder.AddAttribute(7, "EndValue", vEndDate);
            builder.AddAttribute(8, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => vEndDate = v));
            builder.CloseComponent();

            builder.OpenComponent<BootstrapBlazor.Components.BootstrapInput<string>>(9);
            builder.AddAttribute(10, "PlaceHolder", "请输入查询条件");
            builder.AddAttribute(11, "style", "width: 200px;");
            builder.AddAttribute(12, "Value", vKeyword);
            builder.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vKeyword = v));
            // The input component needs ValueExpression alongside Value and ValueChanged to bind
            // vKeyword.
            builder.AddAttribute(14, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Button>(15);
            builder.AddAttribute(16, "Type", "primary");
            builder.AddAttribute(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
            builder.AddAttribute(18, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(0, "查询")));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Button>(19);
            builder.AddAttribute(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(0, "重置")));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// The add button is wrapped in PermView with action "Add", so whether it appears is
        /// decided by that component.
        /// </summary>
        private void RenderButtonContent(RenderTreeBuilder builder)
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
                perm.AddAttribute(3, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(0, "新增")));
                perm.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Paging is done by the query and ListPagePagination, so the table's own pagination,
        /// toolbar and search are switched off. It only shows tableData with virtual scrolling at a
        /// fixed 42-pixel row height.
        /// </summary>
        private void RenderTableContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BootstrapBlazor.Components.Table<GspDressupbucketDto>>(0);
            builder.AddAttribute(1, "ColumnMinWidth", (int?)350);
            builder.AddAttribute(2, "Items", tableData);
            builder.AddAttribute(3, "IsBordered", true);
            builder.AddAttribute(4, "ShowEmpty", true);
            builder.AddAttribute(5, "EmptyText", "未查询到相关数据");
            builder.AddAttribute(6, "IsMultipleSelect", vMultiSelect);
            builder.AddAttribute(7, "ShowToolbar", false);
            builder.AddAttribute(8, "ShowSearch", false);
            builder.AddAttribute(9, "ShowExtendButtons", false);
            builder.AddAttribute(10, "ShowDefaultButtons", false);
            builder.AddAttribute(11, "IsPagination", false);
            builder.AddAttribute(12, "ClickToSelect", true);
            builder.AddAttribute(13, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
            builder.AddAttribute(14, "RowHeight", 42f);
            builder.AddAttribute(15, "SelectedRows", SelectedRows);
            builder.AddAttribute(16, "SelectedRowsChanged", EventCallback.Factory.Create<List<GspDressupbucketDto>>(this, v => SelectedRows = v));
            // Each column is rendered from the context row the table supplies to TableColumns. The
            // actual cell contents come from item.Row inside the templates.
            builder.AddAttribute(17, "TableColumns", (RenderFragment<GspDressupbucketDto>)(context => columns => RenderColumns(columns, context)));
            builder.AddComponentReferenceCapture(18, v => dgvList = (BootstrapBlazor.Components.Table<GspDressupbucketDto>)v);
            builder.CloseComponent();

            // The overlay is emitted after the table only while a load is in progress. It
            // disappears on the first render after BindingDataSource clears the flag.
            if (loading)
            {
                builder.AddMarkupContent(19, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
            }
        }

        private void RenderColumns(RenderTreeBuilder builder, GspDressupbucketDto context)
        {
            // Row numbers continue across pages. For example, the fifth row on page 3 with page
            // size 20 shows 4 + 1 + (3 - 1) * 20 = 45.
            AddColumn<Guid>(builder, 0, "序号", 60, BootstrapBlazor.Components.Alignment.Center,
                context.Id, v => context.Id = v, () => context.Id,
                item => b => b.AddContent(0, tableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize));
            AddColumn<DateTime>(builder, 1, "装斗日期", 120, null,
                context.OrderTime, v => context.OrderTime = v, () => context.OrderTime,
                item => b => b.AddContent(0, item.Row.OrderTime.ToString("yyyy-MM-dd")));
            AddColumn<string>(builder, 2, "药品编码", 120, null,
                context.GoodCode, v => context.GoodCode = v, () => context.GoodCode);
            AddColumn<string>(builder, 3, "药品名称", 120, null,
                context.GoodName, v => context.GoodName = v, () => context.GoodName);
            AddColumn<string>(builder, 4, "批号", 150, null,
                context.BatchNo, v => context.BatchNo = v, () => context.BatchNo);
            AddColumn<int>(builder, 5, "数量", 110, BootstrapBlazor.Components.Alignment.Right,
                context.Quantity, v => context.Quantity = v, () => context.Quantity);
            AddColumn<string>(builder, 6, "生产厂家", 200, null,
                context.Factory, v => context.Factory = v, () => context.Factory);
            // A null width adds no Width attribute to this column.
            AddColumn<string>(builder, 7, "质量状况", null, null,
                context.QualityStatus, v => context.QualityStatus = v, () => context.QualityStatus);
            AddColumn<string>(builder, 8, "操作人", 150, null,
                context.OperatorId, v => context.OperatorId = v, () => context.OperatorId);
            AddColumn<string>(builder, 9, "审查人", 150, null,
                context.ReOperatorId, v => context.ReOperatorId = v, () => context.ReOperatorId);
            // This column binds Id only to satisfy TableColumn. It is fixed, and its template
            // replaces the cell with the edit and delete links for that row.
            AddColumn<Guid>(builder, 10, "操作", 120, null,
                context.Id, v => context.Id = v, () => context.Id,
                item => actions => RenderRowActions(actions, item.Row),
                isFixed: true);
        }

        /// <summary>
        /// Emits one TableColumn. OpenRegion gives each column its own sequence numbering, so every
        /// call can reuse sequences 0 to 8. Optional attributes keep fixed sequence numbers whether
        /// or not they are added, which keeps the render diff stable.
        /// </summary>
        private void AddColumn<TType>(RenderTreeBuilder builder, int sequence, string text, int? width,
            BootstrapBlazor.Components.Alignment? align, TType field, Action<TType> setField,
            Expression<Func<TType>> fieldExpression,
            RenderFragment<BootstrapBlazor.Components.TableColumnContext<GspDressupbucketDto, TType>>? template = null,
            bool isFixed = false)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<BootstrapBlazor.Components.TableColumn<GspDressupbucketDto, TType>>(0);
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
            // Field, FieldChanged and FieldExpression together tell the column which member of the
            // row it represents. The expression is passed as built by the caller.
            builder.AddAttribute(5, "Field", field);
            builder.AddAttribute(6, "FieldChanged", EventCallback.Factory.Create<TType>(this, setField));
            builder.AddAttribute(7, "FieldExpression", fieldExpression);
            if (template != null)
            {
                builder.AddAttribute(8, "Template", template);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Each link is wrapped in its own PermView with action Edit or Delete. The handlers
        /// capture this row, so edit uses its Id and delete receives the whole record.
        /// </summary>
        private void RenderRowActions(RenderTreeBuilder builder, GspDressupbucketDto row)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "action-btns");

            builder.OpenComponent<PermView>(2);
            builder.AddAttribute(3, "Action", "Edit");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(edit =>
            {
                edit.OpenElement(0, "a");
                edit.AddAttribute(1, "class", "btn-action-edit");
                edit.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(row.Id)));
                edit.AddMarkupContent(3, "编辑");
                edit.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<PermView>(5);
            builder.AddAttribute(6, "Action", "Delete");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(delete =>
            {
                delete.OpenElement(0, "a");
                delete.AddAttribute(1, "class", "btn-action-delete");
                delete.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeleteClick(row)));
                delete.AddMarkupContent(3, "删除");
                delete.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// The pager writes PageIndex and PageSize back into vPagerInfo through its Changed
        /// callbacks. OnPageChanged then reloads, and BindingDataSource reads those values for the
        /// query.
        /// </summary>
        private void RenderPaginationContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ListPagePagination>(0);
            // Both casts bound the count to int range: total is narrowed when it is stored, and
            // TotalCount is cast again here.
            builder.AddAttribute(1, "Total", (int)vPagerInfo.TotalCount);
            builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
            builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
            builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageIndex = v));
            builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
            builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageSize = v));
            builder.CloseComponent();
        }

        /// <summary>
        /// The default date range is set before the first load, so the initial query is already
        /// limited to that range.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            vStartDate = DateInit.GetDefaultStart();
            vEndDate = DateInit.GetDefaultEnd();

            await BindingDataSource();
        }

        /// <summary>
        /// Sets loading, awaits the query, then clears loading in finally, so the overlay is
        /// removed even after a failure. Blazor renders at the first incomplete await of a handler
        /// or lifecycle method and again when it finishes, which is how the overlay appears and
        /// then goes. Errors are shown as a message and are not rethrown.
        /// </summary>
        private async Task BindingDataSource()
        {
            loading = true;
            try
            {
                // The data-access call is run on the thread pool via Task.Run so the await yields.
                // It returns the page of rows and the total count as a tuple.
                var (dataList, total) = await Task.Run(() =>
                {
                    return QualityViewDal.GetDressupbucketList(vKeyword, vStartDate, vEndDate, vPagerInfo.PageIndex, vPagerInfo.PageSize);
                });

                // A null list becomes an empty list, so the table always gets a list to render. On
                // an exception, tableData and TotalCount keep their previous values.
                tableData = dataList?.Adapt<List<GspDressupbucketDto>>() ?? new List<GspDressupbucketDto>();
                vPagerInfo.TotalCount = (int)total;
            }
            catch (Exception ex)
            {
                await Message.Error("加载数据失败: " + ex.Message);
            }
            finally
            {
                loading = false;
            }
        }

        /// <summary>
        /// A new search always starts from page 1, because the old page index may lie beyond the
        /// new result's page count.
        /// </summary>
        private async Task OnSearchClick()
        {
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        /// <summary>
        /// Restores the same defaults OnInitializedAsync uses, clears the keyword and returns to
        /// page 1 before reloading.
        /// </summary>
        private void OnResetClick()
        {
            vKeyword = "";
            vStartDate = DateInit.GetDefaultStart();
            vEndDate = DateInit.GetDefaultEnd();
            vPagerInfo.PageIndex = 1;
            // Fire-and-forget: the handler returns before loading finishes, and exceptions are
            // already caught inside BindingDataSource. A render is requested once loading finishes
            // so the refreshed data shows.
            _ = BindingDataSource().ContinueWith(_ => InvokeAsync(StateHasChanged));
        }

        /// <summary>
        /// The add page shares the edit route, just without an id segment.
        /// </summary>
        private void OnAddClick()
        {
            Navigation.NavigateTo("/management/quality/zhuangdou/edit");
        }

        private void OnEditClick(Guid id)
        {
            Navigation.NavigateTo($"/management/quality/zhuangdou/edit/{id}");
        }

        /// <summary>
        /// The confirmation names the record by GoodName, falls back to BatchNo, and uses a generic
        /// text when both are blank. Returning on a declined confirmation means nothing is deleted
        /// or reloaded.
        /// </summary>
        private async Task OnDeleteClick(GspDressupbucketDto row)
        {
            var name = !string.IsNullOrWhiteSpace(row.GoodName) ? row.GoodName : row.BatchNo;
            var confirmMsg = !string.IsNullOrWhiteSpace(name)
                ? $"确定要删除「{name}」的装斗记录吗？"
                : "确定要删除这条记录吗？";
            if (!await Message.ConfirmDeleteAsync(confirmMsg, "确认删除")) return;

            // BindingDataSource reports its own load errors, so this catch only sees failures from
            // the delete call or the message calls. The list is reloaded before the success
            // message so the removed row is gone when it shows.
            try
            {
                // The record is removed by passing the table name and the row's Id to
                // QualityViewDal.SoftDelete.
                await Task.Run(() => QualityViewDal.SoftDelete("GspDressupbucket", row.Id));
                await BindingDataSource();
                await Message.Success("删除成功");
            }
            catch (Exception ex)
            {
                await Message.Error("删除失败: " + ex.Message);
            }
        }

        private Task OnPrint()
        {
            return Task.CompletedTask;
        }
    }
}
