/*
 * Renders a paged list of after-sales service records, building the whole page by hand with
 * RenderTreeBuilder rather than markup. On initialization the date range is seeded from DateInit,
 * and BindingDataSource fetches one page from QualityViewDal on a worker thread, maps the rows to
 * GspAfterserviceDto and stores the total for the pager. Search, reset, page changes and a
 * confirmed soft delete all end by calling BindingDataSource again, which reads the shared filter
 * fields and vPagerInfo at that moment. Adding and editing navigate to a separate edit route
 * instead of editing rows in place.
 */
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
using Mapster;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality
{
    /// <summary>
    /// 售后服务列表页。
    /// </summary>
    [Route( "/management/quality/after-sales" )]
    public class QualityAfterSalesList : ComponentBase
    {
        [Inject] private DateInitService DateInit { get; set; } = null!;
        [Inject] private ModelCreatorService ModelCreator { get; set; } = null!;
        [Inject] private QualityViewDal QualityViewDal { get; set; } = null!;
        [Inject] private ModalService Modal { get; set; } = null!;
        [Inject] private AppMessageService Message { get; set; } = null!;
        [Inject] private NavigationManager Navigation { get; set; } = null!;

        /// <summary>
        /// Filter state bound two-way to the date picker and keyword box. Typing a keyword only
        /// updates the field; nothing is queried until a search, a date change, a page change or a
        /// reload after delete calls BindingDataSource.
        /// </summary>
        private DateTime? vStartDate;
        private DateTime? vEndDate;
        private string vKeyword = "";
        /// <summary>
        /// Set by ListPageLayout's selection-mode callback and passed to the table as
        /// IsMultipleSelect on the next render.
        /// </summary>
        private bool vMultiSelect = false;

        /// <summary>
        /// PageIndex is 1-based. PageIndex and PageSize are changed by the pagination callbacks and
        /// by search/reset, while TotalCount is overwritten after each successful load.
        /// </summary>
        private PagerInfo vPagerInfo = new()
        {
            PageIndex = 1,
            PageSize = PagerInfo.DefaultListPageSize,
            TotalCount = 0
        };

        private BootstrapBlazor.Components.Table<GspAfterserviceDto>? dgvList;
        /// <summary>
        /// TableData holds only the current page and is replaced wholesale on each load.
        /// SelectedRows is replaced by the table's SelectedRowsChanged callback rather than mutated
        /// here.
        /// </summary>
        private List<GspAfterserviceDto> TableData = new();
        private List<GspAfterserviceDto> SelectedRows = new();
        /// <summary>
        /// True while a fetch is running. Because event handlers and OnInitializedAsync re-render
        /// when they first await, the loading overlay in RenderTable becomes visible during the
        /// query.
        /// </summary>
        private bool Loading = false;

        /// <summary>
        /// The page body is handed to FrameContainer as its ChildContent, so RenderPage runs inside
        /// that frame.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FrameContainer>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)RenderPage);
            builder.CloseComponent();
        }

        private void RenderPage(RenderTreeBuilder builder)
        {
            // Sequence numbers are literal constants so the renderer can match the same node
            // between renders. Each number must stay fixed, and unique within its own fragment,
            // for the diff to line up.
            builder.AddMarkupContent(2, "<div class=\"page-title\">售后服务记录</div>\r\n    ");
            builder.OpenComponent<GspTipBanner>(3);
            builder.AddAttribute(4, "Title", "《办法》第四十二、五十六条 / GSP 第一百一十七条");
            builder.AddAttribute(5, "Text", "《药品经营和使用质量监督管理办法》第四十二条要求零售企业配备的药师 <strong>负责合理用药指导以及不良反应信息收集与报告</strong>; 第五十六条要求 <strong>发现质量问题应立即向所在地市县级药品监督管理部门报告</strong>。GSP 第一百一十七条要求发现已售出药品有严重质量问题, <strong>立即通知购货单位停售、追回并向药监部门报告</strong>。");
            builder.AddAttribute(6, "SourceUrl", "https://www.samr.gov.cn/zw/zfxxgk/fdzdgknr/fgs/art/2023/art_db526cfcd7204874b8b23297fa3b02dc.html");
            builder.AddAttribute(7, "SourceText", "《办法》原文");
            builder.CloseComponent();
            builder.AddMarkupContent(8, "\r\n    ");
            builder.OpenComponent<ListPageLayout>(9);
            // Setting the field inside an EventCallback triggers a re-render, which is how the
            // table receives the new multi-select mode.
            builder.AddAttribute(10, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
            builder.AddAttribute(11, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
            builder.AddAttribute(12, "SearchContent", (RenderFragment)RenderSearch);
            builder.AddAttribute(40, "ButtonContent", (RenderFragment)RenderButtons);
            builder.AddAttribute(53, "TableContent", (RenderFragment)RenderTable);
            builder.AddAttribute(178, "PaginationContent", (RenderFragment)RenderPagination);
            builder.CloseComponent();
        }

        private void RenderSearch(RenderTreeBuilder builder)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "flex gap-4 flex-wrap items-center");
            builder.AddMarkupContent(15, "<span>查询时间</span>\r\n                ");
            builder.OpenComponent<DateRangePicker>(16);
            // Finishing a date range selection runs a full search, which also resets the page to
            // 1.
            builder.AddAttribute(17, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
            builder.AddAttribute(18, "StartValue", vStartDate);
            builder.AddAttribute(19, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vStartDate = value));
            builder.AddAttribute(20, "EndValue", vEndDate);
            builder.AddAttribute(21, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vEndDate = value));
            builder.CloseComponent();
            builder.AddMarkupContent(22, "\r\n                ");
            builder.OpenComponent<AntDesign.Input<string>>(23);
            builder.AddAttribute(24, "Placeholder", "请输入购买人/销售单号/商品编码");
            builder.AddAttribute(25, "Style", "flex: 1; min-width: 150px;");
            builder.AddAttribute(26, "Value", vKeyword);
            builder.AddAttribute(27, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vKeyword = value));
            // ValueExpression tells the Input which field it is bound to, alongside Value and
            // ValueChanged.
            builder.AddAttribute(28, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
            builder.CloseComponent();
            builder.AddMarkupContent(29, "\r\n                ");
            builder.OpenComponent<AntDesign.Button>(30);
            builder.AddAttribute(31, "Type", "primary");
            // The search button goes through OnSearchClick rather than BindingDataSource directly,
            // so results always start from the first page.
            builder.AddAttribute(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
            builder.AddAttribute(33, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(34, "查询")));
            builder.CloseComponent();
            builder.AddMarkupContent(35, "\r\n                ");
            builder.OpenComponent<AntDesign.Button>(36);
            builder.AddAttribute(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
            builder.AddAttribute(38, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(39, "重置")));
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void RenderButtons(RenderTreeBuilder builder)
        {
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "flex justify-start");
            // The add button is rendered as child content of PermView with action "Add", and the
            // row edit and delete links use the same wrapper.
            builder.OpenComponent<PermView>(43);
            builder.AddAttribute(44, "Action", "Add");
            builder.AddAttribute(45, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<AntDesign.Button>(46);
                b.AddAttribute(47, "Type", "primary");
                b.AddAttribute(48, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
                b.AddAttribute(49, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<AntDesign.Icon>(50);
                    content.AddAttribute(51, "Type", "plus");
                    content.CloseComponent();
                    content.AddMarkupContent(52, " 新增售后记录");
                }));
                b.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void RenderTable(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BootstrapBlazor.Components.Table<GspAfterserviceDto>>(54);
            // The table's own paging, search and toolbars are switched off because paging is done
            // by the query and ListPagePagination. Items is just the current page. Virtual
            // scrolling relies on the fixed 42px RowHeight to work out which rows to draw.
            builder.AddAttribute(55, "ColumnMinWidth", (int?)200);
            builder.AddAttribute(56, "Items", (IEnumerable<GspAfterserviceDto>)TableData);
            builder.AddAttribute(57, "IsBordered", true);
            builder.AddAttribute(58, "ShowEmpty", true);
            builder.AddAttribute(59, "EmptyText", "未查询到相关数据");
            builder.AddAttribute(60, "IsMultipleSelect", vMultiSelect);
            builder.AddAttribute(61, "ShowToolbar", false);
            builder.AddAttribute(62, "ShowSearch", false);
            builder.AddAttribute(63, "ShowExtendButtons", false);
            builder.AddAttribute(64, "ShowDefaultButtons", false);
            builder.AddAttribute(65, "IsPagination", false);
            builder.AddAttribute(66, "ClickToSelect", true);
            builder.AddAttribute(67, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
            builder.AddAttribute(68, "RowHeight", 42f);
            builder.AddAttribute(69, "SelectedRows", SelectedRows);
            builder.AddAttribute(70, "SelectedRowsChanged", EventCallback.Factory.Create<List<GspAfterserviceDto>>(this, value => SelectedRows = value));
            // TableColumns is a template over a row context. RenderColumns uses that context only
            // to give each column its field value, setter and expression.
            builder.AddAttribute(71, "TableColumns", (RenderFragment<GspAfterserviceDto>)(context => b => RenderColumns(b, context)));
            // Stores the table component instance in dgvList once it has rendered.
            builder.AddComponentReferenceCapture(176, value => dgvList = (BootstrapBlazor.Components.Table<GspAfterserviceDto>)value);
            builder.CloseComponent();
            // The overlay is emitted after the table only while Loading is true, so it disappears
            // on the re-render after the fetch completes.
            if (Loading)
            {
                builder.AddMarkupContent(177, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
            }
        }

        private void RenderColumns(RenderTreeBuilder builder, GspAfterserviceDto context)
        {
            // The row number is the row's position within the current page plus the rows on
            // earlier pages. For example, with PageIndex 3, PageSize 20 and a row at index 2 of
            // TableData, the result is 2 + 1 + 40 = 43.
            AddColumn(builder, 72, "序号", 60, context.Id, value => context.Id = value, () => context.Id,
                template: item => b => b.AddContent(0, TableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize),
                align: BootstrapBlazor.Components.Alignment.Center);

            // EnterTime is nullable, and a null value renders as an empty cell.
            AddColumn(builder, 82, "录入时间", 150, context.EnterTime, value => context.EnterTime = value, () => context.EnterTime,
                template: item => b => b.AddContent(0, item.Row.EnterTime?.ToString("yyyy-MM-dd HH:mm:ss")));

            // Columns without a template display the bound field's value directly.
            AddColumn(builder, 91, "服务单号", 220, context.ServiceID, value => context.ServiceID = value, () => context.ServiceID);
            AddColumn(builder, 98, "销售单号", 120, context.SaleNo, value => context.SaleNo = value, () => context.SaleNo);
            AddColumn(builder, 105, "商品编码", 100, context.GoodCode, value => context.GoodCode = value, () => context.GoodCode);
            AddColumn(builder, 112, "购买人", 80, context.PurchaserName, value => context.PurchaserName = value, () => context.PurchaserName);
            AddColumn(builder, 119, "联系电话", 100, context.Phone, value => context.Phone = value, () => context.Phone);
            AddColumn(builder, 126, "质量负责人", 100, context.PersonCharge, value => context.PersonCharge = value, () => context.PersonCharge);

            // A null IsAfterService is treated as false, so it shows "否" with the default tag
            // colour.
            AddColumn(builder, 133, "是否售后范围", 100, context.IsAfterService, value => context.IsAfterService = value, () => context.IsAfterService,
                template: item => b =>
                {
                    var isAfterService = item.Row.IsAfterService.GetValueOrDefault();
                    b.OpenComponent<AntDesign.Tag>(0);
                    b.AddAttribute(1, "Color", isAfterService ? "green" : "default");
                    b.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(3, isAfterService ? "是" : "否")));
                    b.CloseComponent();
                });

            // Passing null as the width omits the Width attribute, so this column falls back to
            // the table's ColumnMinWidth of 200.
            AddColumn(builder, 145, "售后情况说明", null, context.AfterServiceMessage, value => context.AfterServiceMessage = value, () => context.AfterServiceMessage);

            // The action column is bound to Id only to satisfy AddColumn's field parameters. Its
            // template replaces the cell content, and isFixed pins the column.
            AddColumn(builder, 151, "操作", 120, context.Id, value => context.Id = value, () => context.Id,
                template: item => b =>
                {
                    b.OpenElement(0, "div");
                    b.AddAttribute(1, "class", "action-btns");
                    b.OpenComponent<PermView>(2);
                    b.AddAttribute(3, "Action", "Edit");
                    b.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenElement(5, "a");
                        content.AddAttribute(6, "class", "btn-action-edit");
                        // Edit needs only the Id for the route, while delete takes the whole row
                        // because its confirmation prompt uses PurchaserName and ServiceID.
                        content.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(item.Row.Id)));
                        content.AddMarkupContent(8, "编辑");
                        content.CloseElement();
                    }));
                    b.CloseComponent();
                    b.AddMarkupContent(9, "\r\n                                ");
                    b.OpenComponent<PermView>(10);
                    b.AddAttribute(11, "Action", "Delete");
                    b.AddAttribute(12, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenElement(13, "a");
                        content.AddAttribute(14, "class", "btn-action-delete");
                        content.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeleteClick(item.Row)));
                        content.AddMarkupContent(16, "删除");
                        content.CloseElement();
                    }));
                    b.CloseComponent();
                    b.CloseElement();
                },
                isFixed: true);
        }

        /// <summary>
        /// Builds one TableColumn for the given field. Width, Align, Fixed and Template are added
        /// only when supplied, leaving the component's defaults otherwise. Field, FieldChanged and
        /// FieldExpression give the column the value, a setter and the property it refers to.
        /// </summary>
        private void AddColumn<TType>(
            RenderTreeBuilder builder,
            int sequence,
            string text,
            int? width,
            TType field,
            Action<TType> setField,
            Expression<Func<TType>> fieldExpression,
            RenderFragment<TableColumnContext<GspAfterserviceDto, TType>>? template = null,
            BootstrapBlazor.Components.Alignment? align = null,
            bool isFixed = false)
        {
            // The region gives each column its own sequence space, so the inner numbers 0–8 can
            // repeat for every column without colliding in the diff.
            builder.OpenRegion(sequence);
            builder.OpenComponent<BootstrapBlazor.Components.TableColumn<GspAfterserviceDto, TType>>(0);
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
            builder.AddAttribute(6, "FieldChanged", EventCallback.Factory.Create(this, setField));
            builder.AddAttribute(7, "FieldExpression", fieldExpression);
            if (template != null)
            {
                builder.AddAttribute(8, "Template", template);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void RenderPagination(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ListPagePagination>(179);
            // TotalCount is cast to int because the pager's Total takes an int.
            builder.AddAttribute(180, "Total", (int)vPagerInfo.TotalCount);
            // A page change reloads using whatever PageIndex and PageSize the two-way callbacks
            // have stored in vPagerInfo.
            builder.AddAttribute(181, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
            builder.AddAttribute(182, "PageIndex", vPagerInfo.PageIndex);
            builder.AddAttribute(183, "PageIndexChanged", EventCallback.Factory.Create<int>(this, value => vPagerInfo.PageIndex = value));
            builder.AddAttribute(184, "PageSize", vPagerInfo.PageSize);
            builder.AddAttribute(185, "PageSizeChanged", EventCallback.Factory.Create<int>(this, value => vPagerInfo.PageSize = value));
            builder.CloseComponent();
        }

        /// <summary>
        /// The first load uses the default date range from DateInit and an empty keyword, starting
        /// on page 1.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            vStartDate = DateInit.GetDefaultStart();
            vEndDate = DateInit.GetDefaultEnd();
            await BindingDataSource();
        }

        private async Task BindingDataSource()
        {
            Loading = true;
            try
            {
                // Task.Run moves the synchronous DAL query off the render thread. The filter
                // fields and page settings are read when the lambda runs, and the call returns a
                // tuple of rows and total.
                var (data, totalCount) = await Task.Run(() =>
                    QualityViewDal.GetAfterServiceList(
                        vKeyword,
                        vStartDate,
                        vEndDate,
                        vPagerInfo.PageIndex,
                        vPagerInfo.PageSize
                    )
                );
                // Mapster maps the returned rows into DTOs. A null result becomes an empty list,
                // so the table shows its empty text instead of failing.
                TableData = data?.Adapt< List<GspAfterserviceDto >>() ?? new List<GspAfterserviceDto>();
                // The count is cast to int to fit PagerInfo.TotalCount.
                vPagerInfo.TotalCount = (int)totalCount;
            }
            catch (Exception e)
            {
                // On failure, TableData and TotalCount keep their previous values, so the old page
                // stays visible alongside the error message.
                await Message.Error($"加载数据失败: {e.Message}");
            }
            finally
            {
                // Runs on both success and failure, so the overlay is always cleared.
                Loading = false;
            }
        }

        private async Task OnSearchClick()
        {
            // Going back to page 1 keeps a narrower filter from landing on an empty page. For
            // example, a new query returning 30 rows at 20 per page has only 2 pages, so staying
            // on page 5 would show nothing.
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        private async Task OnResetClick()
        {
            // Reset restores the same defaults as initialization, then reloads from the first
            // page.
            vKeyword = "";
            vStartDate = DateInit.GetDefaultStart();
            vEndDate = DateInit.GetDefaultEnd();
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        /// <summary>
        /// 新增 → 跳转 /management/quality/edit/after-sales
        /// </summary>
        private void OnAddClick()
        {
            // Add opens the edit route with no id, while edit appends the record's Guid to the
            // same route.
            Navigation.NavigateTo("/management/quality/edit/after-sales");
        }

        /// <summary>
        /// 编辑 → 跳转 /management/quality/edit/after-sales/{id}
        /// </summary>
        private void OnEditClick(Guid id)
        {
            Navigation.NavigateTo($"/management/quality/edit/after-sales/{id}");
        }

        /// <summary>
        /// 删除：先确认，再软删除（调用 QualityViewDal.SoftDelete）。
        /// </summary>
        private async Task OnDeleteClick(GspAfterserviceDto row)
        {
            // The prompt names the purchaser if one is set, otherwise the service number. If both
            // are blank or whitespace, a generic prompt is used.
            var name = !string.IsNullOrWhiteSpace(row.PurchaserName) ? row.PurchaserName : row.ServiceID;
            var tip = !string.IsNullOrWhiteSpace(name)
                ? $"确定要删除「{name}」的售后记录吗？"
                : "确定要删除这条记录吗？";

            // If the user cancels, the method returns before any DAL call.
            if (!await Message.ConfirmDeleteAsync(tip, "确认删除"))
            {
                return;
            }

            try
            {
                // SoftDelete receives the table name and the row Id. The page is then reloaded so
                // the row disappears and the count updates. BindingDataSource catches its own
                // errors, so the success message still appears even if that reload fails.
                await Task.Run(() => QualityViewDal.SoftDelete("GspAfterservice", row.Id));
                await BindingDataSource();
                await Message.Success("删除成功");
            }
            catch (Exception e)
            {
                // This path is reached only when SoftDelete itself throws, in which case the list
                // is not reloaded.
                await Message.Error($"删除失败: {e.Message}");
            }
        }

        private Task OnPrint()
        {
            return Task.CompletedTask;
        }
    }
}
