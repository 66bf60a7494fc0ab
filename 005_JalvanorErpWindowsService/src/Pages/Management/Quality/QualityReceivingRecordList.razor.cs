/*
 * A hand-built Blazor list page for receiving and inspection records. The page is assembled in
 * code through RenderTreeBuilder and filters by keyword and date range. OnInitializedAsync sets
 * the default date range and then calls BindingDataSource. BindingDataSource runs the synchronous
 * QualityViewDal query on the thread pool, maps the rows with Mapster into tableData, and stores
 * the total count for the pager. Search, reset, paging and delete all share the keyword, date and
 * pager fields and end by calling BindingDataSource again. Search and reset first return to page
 * 1. Add and edit navigate to a separate edit route.
 */
#pragma warning disable 1591

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using AntDesign;
    using AntDesign.TableModels;
    using BootstrapBlazor.Components;
    using Jalvanor.Erp.CommonUtils;
    using Jalvanor.Erp.Dals;
    using Jalvanor.Erp.Models;
    using Jalvanor.Erp.Models.Dtos;
    using Jalvanor.Erp.Models.Entites;
    using Jalvanor.Erp.Windows.Service.Services;
    using Jalvanor.Erp.Windows.Service.Shared;
    using Jalvanor.Erp.Windows.Service.Shared.Components;
    using Mapster;

    /// <summary>
    /// The page is reachable at this route. Its add and edit buttons navigate to sibling routes
    /// under the same quality path.
    /// </summary>
    [Route("/management/quality/receiving-record")]
    public class QualityReceivingRecordList : ComponentBase
    {
        [Inject] DateInitService DateInit { get; set; } = default!;
        [Inject] ModelCreatorService ModelCreator { get; set; } = default!;
        [Inject] QualityViewDal QualityViewDal { get; set; } = default!;
        [Inject] AntDesign.ModalService Modal { get; set; } = default!;
        [Inject] AppMessageService Message { get; set; } = default!;
        [Inject] NavigationManager Navigation { get; set; } = default!;

        /// <summary>
        /// Starts empty and goes to the query exactly as typed; the DAL decides what an empty
        /// keyword filters.
        /// </summary>
        string vKeyword = "";

        /// <summary>
        /// Both stay null only until OnInitializedAsync fills them from DateInit, and OnResetClick
        /// restores the same defaults.
        /// </summary>
        DateTime? vStartDate;
        DateTime? vEndDate;
        /// <summary>
        /// Toggled by ListPageLayout's selection-mode callback and passed to the table's
        /// IsMultipleSelect on the next render.
        /// </summary>
        bool vMultiSelect;

        /// <summary>
        /// Holds both the request (page index and size) and the response (TotalCount). TotalCount
        /// stays 0 until the first successful load.
        /// </summary>
        PagerInfo vPagerInfo = new PagerInfo
        {
            PageIndex = 1,
            PageSize = PagerInfo.DefaultListPageSize,
            TotalCount = 0
        };

        BootstrapBlazor.Components.Table<GspReceivingInspectionDto>? dgvList;
        /// <summary>
        /// Replaced as a whole on each successful load. RenderColumns also reads it to number rows
        /// by position.
        /// </summary>
        List<GspReceivingInspectionDto> tableData = new List<GspReceivingInspectionDto>();
        List<GspReceivingInspectionDto> SelectedRows = new List<GspReceivingInspectionDto>();
        /// <summary>
        /// Set true for the length of BindingDataSource. While it is true, RenderTable draws the
        /// overlay over the grid.
        /// </summary>
        bool loading = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FrameContainer>(0);
            // The page body is passed as FrameContainer's ChildContent, so every part below
            // renders inside that frame.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)RenderPage);
            builder.CloseComponent();
        }

        private void RenderPage(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div class=\"page-title\">收货及验收记录</div>");
            // A static banner with the regulation text and a link to its source; it holds no state
            // and is not bound to any field.
            builder.OpenComponent<GspTipBanner>(1);
            builder.AddAttribute(2, "Title", "GSP 第七十二~八十条 / 《办法》第三十九、五十三条");
            builder.AddAttribute(3, "Text", "GSP 第七十二条要求按照规定的程序和要求 <strong>对到货药品逐批进行收货、验收, 做到票、账、货相符</strong>; 第七十六条要求 <strong>逐批抽样验收</strong>; 第八十条规定验收记录须包含通用名、剂型、规格、批准文号、批号、生产日期、有效期、生产厂商、供货单位等信息。冷藏冷冻药品按第七十四条须 <strong>重点检查运输温度记录</strong>。验收不合格的不得入库。");
            builder.AddAttribute(4, "SourceUrl", "https://www.samr.gov.cn/zw/zfxxgk/fdzdgknr/bgt/art/2023/art_bc07ffdb7a1c4e46be371ac5a4a65f9c.html");
            builder.AddAttribute(5, "SourceText", "GSP 原文");
            builder.CloseComponent();

            builder.OpenComponent<ListPageLayout>(6);
            // Passed as slots, the search, button, table and pagination fragments are placed by
            // ListPageLayout; this component keeps only their state.
            builder.AddAttribute(7, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, (bool v) => vMultiSelect = v));
            builder.AddAttribute(8, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
            builder.AddAttribute(9, "SearchContent", (RenderFragment)RenderSearch);
            builder.AddAttribute(10, "ButtonContent", (RenderFragment)RenderButtons);
            builder.AddAttribute(11, "TableContent", (RenderFragment)RenderTable);
            builder.AddAttribute(12, "PaginationContent", (RenderFragment)RenderPagination);
            builder.CloseComponent();
        }

        private void RenderSearch(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex gap-4 flex-wrap items-center");
            builder.AddMarkupContent(2, "<span>查询时间</span>");

            builder.OpenComponent<Shared.Components.DateRangePicker>(3);
            // Any change in the picker runs a full search from page 1. The two *Changed callbacks
            // below keep vStartDate and vEndDate current for that search.
            builder.AddAttribute(4, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
            builder.AddAttribute(5, "StartValue", vStartDate);
            builder.AddAttribute(6, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? value) => vStartDate = value));
            builder.AddAttribute(7, "EndValue", vEndDate);
            builder.AddAttribute(8, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? value) => vEndDate = value));
            builder.CloseComponent();

            builder.OpenComponent<BootstrapInput<string>>(9);
            builder.AddAttribute(10, "PlaceHolder", "请输入商品名称/批号/供应商");
            builder.AddAttribute(11, "style", "flex: 1; min-width: 150px;");
            builder.AddAttribute(12, "Value", vKeyword);
            builder.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => vKeyword = value));
            // Value, ValueChanged and ValueExpression together form the two-way binding for
            // vKeyword. Typing only updates the field; nothing is queried until a search runs.
            builder.AddAttribute(14, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Button>(15);
            builder.AddAttribute(16, "Type", "primary");
            builder.AddAttribute(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
            builder.AddAttribute(18, "ChildContent", (RenderFragment)(content => content.AddContent(0, "查询")));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Button>(19);
            builder.AddAttribute(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(content => content.AddContent(0, "重置")));
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void RenderButtons(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex justify-start");
            builder.OpenComponent<AntDesign.Button>(2);
            builder.AddAttribute(3, "Type", "primary");
            builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, "新增收货记录")));
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void RenderTable(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BootstrapBlazor.Components.Table<GspReceivingInspectionDto>>(0);
            builder.AddAttribute(1, "ColumnMinWidth", (int?)150);
            builder.AddAttribute(2, "Items", (IEnumerable<GspReceivingInspectionDto>)tableData);
            builder.AddAttribute(3, "IsBordered", true);
            builder.AddAttribute(4, "ShowEmpty", true);
            builder.AddAttribute(5, "EmptyText", "未查询到相关数据");
            builder.AddAttribute(6, "IsMultipleSelect", vMultiSelect);
            builder.AddAttribute(7, "ShowToolbar", false);
            builder.AddAttribute(8, "ShowSearch", false);
            builder.AddAttribute(9, "ShowExtendButtons", false);
            builder.AddAttribute(10, "ShowDefaultButtons", false);
            // The grid's own paging is off because paging happens in the query. ListPagePagination
            // drives PageIndex and PageSize instead.
            builder.AddAttribute(11, "IsPagination", false);
            builder.AddAttribute(12, "ClickToSelect", true);
            // Virtual scrolling works with a fixed row height, so the 42-pixel RowHeight must
            // match the real row height or scrolling will misplace rows.
            builder.AddAttribute(13, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
            builder.AddAttribute(14, "RowHeight", 42f);
            builder.AddAttribute(15, "SelectedRows", SelectedRows);
            // The table hands back a new selection list and the field is reassigned, so
            // SelectedRows always holds the table's latest selection.
            builder.AddAttribute(16, "SelectedRowsChanged", EventCallback.Factory.Create<List<GspReceivingInspectionDto>>(this, (List<GspReceivingInspectionDto> value) => SelectedRows = value));
            builder.AddAttribute(17, "TableColumns", (RenderFragment<GspReceivingInspectionDto>)RenderColumns);
            builder.AddComponentReferenceCapture(18, value => dgvList = (BootstrapBlazor.Components.Table<GspReceivingInspectionDto>)value);
            builder.CloseComponent();

            // The overlay is added after the table in the same fragment, so it sits on top of the
            // grid while a load is running.
            if (loading)
            {
                builder.AddMarkupContent(19, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
            }
        }

        private RenderFragment RenderColumns(GspReceivingInspectionDto context) => builder =>
        {
            // The row number is the row's position in the current page plus the rows on earlier
            // pages. For example, with PageIndex 3, PageSize 20 and the row at index 2, it shows 2
            // + 1 + 40 = 43.
            AddColumn(builder, 0, "序号", 60, context.Id, value => context.Id = value, () => context.Id,
                align: BootstrapBlazor.Components.Alignment.Center,
                template: item => cell => cell.AddContent(0, tableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize));
            AddColumn(builder, 1, "验收日期", 100, context.InspectionDate, value => context.InspectionDate = value, () => context.InspectionDate,
                template: item => cell => cell.AddContent(0, item.Row.InspectionDate.ToString("yyyy-MM-dd")));
            AddColumn(builder, 2, "商品编码", 100, context.GoodCode, value => context.GoodCode = value, () => context.GoodCode);
            // This column gets null as its width, so AddColumn leaves Width unset and the column
            // keeps only the table's 150-pixel minimum.
            AddColumn(builder, 3, "商品名称", null, context.GoodName, value => context.GoodName = value, () => context.GoodName);
            AddColumn(builder, 4, "规格", 100, context.Specification, value => context.Specification = value, () => context.Specification);
            AddColumn(builder, 5, "生产厂家", 120, context.Manufacturer, value => context.Manufacturer = value, () => context.Manufacturer);
            AddColumn(builder, 6, "供应商", 120, context.SupplierName, value => context.SupplierName = value, () => context.SupplierName);
            AddColumn(builder, 7, "送货单号", 120, context.DeliveryOrderNo, value => context.DeliveryOrderNo = value, () => context.DeliveryOrderNo);
            AddColumn(builder, 8, "批号", 100, context.BatchNo, value => context.BatchNo = value, () => context.BatchNo);
            AddColumn(builder, 9, "数量", 60, context.Quantity, value => context.Quantity = value, () => context.Quantity,
                align: BootstrapBlazor.Components.Alignment.Right);
            AddColumn(builder, 10, "单位", 60, context.Unit, value => context.Unit = value, () => context.Unit);
            AddColumn(builder, 11, "质量状况", 80, context.QualityStatus, value => context.QualityStatus = value, () => context.QualityStatus);
            AddColumn(builder, 12, "验收结果", 80, context.InspectionResult, value => context.InspectionResult = value, () => context.InspectionResult,
                template: item => cell =>
                {
                    cell.OpenComponent<AntDesign.Tag>(0);
                    // The tag is green or red only when InspectionResult exactly equals one of the
                    // two compared values; any other text, including null, gets the default color.
                    cell.AddAttribute(1, "Color", item.Row.InspectionResult == "合格" ? "green" : item.Row.InspectionResult == "不合格" ? "red" : "default");
                    cell.AddAttribute(2, "ChildContent", (RenderFragment)(tag => tag.AddContent(0, item.Row.InspectionResult)));
                    cell.CloseComponent();
                });
            AddColumn(builder, 13, "验收人", 80, context.InspectorName, value => context.InspectorName = value, () => context.InspectorName);
            AddColumn(builder, 14, "备注", 150, context.Remark, value => context.Remark = value, () => context.Remark);
            // The action column reuses Id as its field only to satisfy the typed column; what it
            // shows comes entirely from its template.
            AddColumn(builder, 15, "操作", 120, context.Id, value => context.Id = value, () => context.Id,
                isFixed: true,
                template: item => cell =>
                {
                    cell.OpenElement(0, "div");
                    cell.AddAttribute(1, "class", "action-btns");
                    cell.OpenElement(2, "a");
                    cell.AddAttribute(3, "class", "btn-action-edit");
                    // Edit passes only the row's Id to build the edit URL, while delete passes the
                    // whole row so the confirmation text can name the goods.
                    cell.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(item.Row.Id)));
                    cell.AddContent(5, "编辑");
                    cell.CloseElement();
                    cell.OpenElement(6, "a");
                    cell.AddAttribute(7, "class", "btn-action-delete");
                    cell.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeleteClick(item.Row)));
                    cell.AddContent(9, "删除");
                    cell.CloseElement();
                    cell.CloseElement();
                });
        };

        /// <summary>
        /// Adds one typed BootstrapBlazor TableColumn for a row property. field, setField and
        /// fieldExpression must refer to the same property so the column can bind and resolve it.
        /// Width, Fixed, Align and Template are added only when given, so unset options keep the
        /// table's defaults.
        /// </summary>
        private void AddColumn<TType>(RenderTreeBuilder builder, int sequence, string text, int? width,
            TType field, Action<TType> setField, Expression<Func<TType>> fieldExpression,
            BootstrapBlazor.Components.Alignment? align = null,
            RenderFragment<TableColumnContext<GspReceivingInspectionDto, TType>>? template = null,
            bool isFixed = false)
        {
            // Each column is wrapped in its own region, so the inner sequence numbers 0 to 8 can
            // repeat from column to column without clashing.
            builder.OpenRegion(sequence);
            builder.OpenComponent<BootstrapBlazor.Components.TableColumn<GspReceivingInspectionDto, TType>>(0);
            builder.AddAttribute(1, "Text", text);
            if (width.HasValue)
            {
                builder.AddAttribute(2, "Width", width);
            }
            if (isFixed)
            {
                builder.AddAttribute(3, "Fixed", true);
            }
            if (align.HasValue)
            {
                builder.AddAttribute(4, "Align", align);
            }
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

        private void RenderPagination(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ListPagePagination>(0);
            // TotalCount is narrowed to int because the pager's Total takes an int.
            builder.AddAttribute(1, "Total", (int)vPagerInfo.TotalCount);
            // BindingDataSource reads PageIndex and PageSize at the moment it runs, so it depends
            // on the two *Changed callbacks having already written the new values.
            builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
            builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
            builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, (int value) => vPagerInfo.PageIndex = value));
            builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
            builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, (int value) => vPagerInfo.PageSize = value));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            vStartDate = DateInit.GetDefaultStart();
            vEndDate = DateInit.GetDefaultEnd();
            // Awaiting the first load during initialization lets Blazor render once with the
            // overlay and again when the data arrives.
            await BindingDataSource();
        }

        private async Task BindingDataSource()
        {
            // Setting loading before the first await lets the render that happens when the task
            // yields show the overlay.
            loading = true;
            try
            {
                // The DAL call is synchronous, so Task.Run keeps the query off the rendering
                // thread. The query returns one page of records plus the total count across all
                // pages.
                var (records, totalCount) = await Task.Run(() =>
                    QualityViewDal.GetReceivingInspectionList(
                        vKeyword, vStartDate, vEndDate, vPagerInfo.PageIndex, vPagerInfo.PageSize));

                // A null result becomes an empty list, which the table shows with its empty text.
                tableData = records?.Adapt<List<GspReceivingInspectionDto>>() ?? new List<GspReceivingInspectionDto>();
                vPagerInfo.TotalCount = (int)totalCount;
            }
            catch (Exception ex)
            {
                // After a failure, tableData and TotalCount keep their previous values, so the
                // grid still shows the last successful page.
                await Message.Error($"加载数据失败: {ex.Message}");
            }
            finally
            {
                // The finally block clears the flag on both success and failure, so the overlay
                // cannot stay up after an error.
                loading = false;
            }
        }

        private async Task OnSearchClick()
        {
            // A new filter can give fewer pages than before, so the search restarts from page 1
            // rather than from a page that may no longer exist.
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        private async Task OnResetClick()
        {
            // Reset clears the keyword and dates and returns to page 1 but keeps the chosen page
            // size.
            vKeyword = "";
            vStartDate = DateInit.GetDefaultStart();
            vEndDate = DateInit.GetDefaultEnd();
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        private void OnAddClick()
        {
            Navigation.NavigateTo("/management/quality/edit/receiving-record");
        }

        private void OnEditClick(Guid id)
        {
            Navigation.NavigateTo($"/management/quality/edit/receiving-record/{id}");
        }

        private async Task OnDeleteClick(GspReceivingInspectionDto row)
        {
            // The confirmation names the goods by GoodName, then by BatchNo if GoodName is blank.
            // If both are blank, a generic message is shown.
            var displayName = !string.IsNullOrWhiteSpace(row.GoodName) ? row.GoodName : row.BatchNo;
            var content = string.IsNullOrWhiteSpace(displayName)
                ? "确定要删除这条记录吗？"
                : $"确定要删除「{displayName}」的收货记录吗？";
            // Nothing is deleted unless the user confirms.
            if (!await Message.ConfirmDeleteAsync(content, "确认删除"))
            {
                return;
            }

            try
            {
                // Soft-deletes the row in the given table by Id, then reloads the current page so
                // the removed row disappears from the grid.
                await Task.Run(() => QualityViewDal.SoftDelete("GspReceivingInspection", row.Id));
                await BindingDataSource();
                // A reload error is caught and reported inside BindingDataSource, so the success
                // message still appears after a delete that worked.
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
}
