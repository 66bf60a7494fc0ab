/*
 * Shows a paged list of print template settings, with the render tree built in code rather than
 * markup. The keyword box and the shared pager state go into a BaseGetParam, which
 * BindingDataSource hands to PrintSettingDal on a worker thread; the returned page replaces
 * TableData and sets the total count. Search and reset go back to page one before reloading, and
 * the pager writes its index and size into vPagerInfo and then triggers a reload. Row actions
 * either make a template the default and reload, or open the designer through PrintBridgeService,
 * and any failure is reported through AppMessageService.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Params.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;

namespace Jalvanor.Erp.Windows.Service.Pages.Common
{
    [Route("/common/print-setting")]
    public class PrintSettingList : ComponentBase
    {
        [Inject]
        private PrintBridgeService PrintBridgeService { get; set; }

        [Inject]
        private AppMessageService Message { get; set; }

        [Inject]
        private NavigationManager Navigation { get; set; }

        [Inject]
        private PrintSettingDal PrintSettingDal { get; set; }

        /// <summary>
        /// Each load replaces this list with the current page only. The sequence column numbers
        /// rows by their position in this list.
        /// </summary>
        private List<PrintTemplateSettingDto> TableData = new();
        /// <summary>
        /// Bound two-way with the table: the table hands back a new list whenever the user changes
        /// the selection.
        /// </summary>
        private List<PrintTemplateSettingDto> SelectedRows = new();
        /// <summary>
        /// Set from the layout's selection-mode callback and passed to IsMultipleSelect, so a
        /// change takes effect on the next render.
        /// </summary>
        private bool vMultiSelect = false;
        /// <summary>
        /// One shared instance: the pager callbacks and search/reset write PageIndex and PageSize,
        /// BindingDataSource writes TotalCount, and the same object goes into the query parameter,
        /// so the DAL sees the current values.
        /// </summary>
        private PagerInfo vPagerInfo = new() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize };
        private string vKeyword = "";
        /// <summary>
        /// Filled in by the reference capture once the table has rendered. It is null before that.
        /// </summary>
        private Table<PrintTemplateSettingDto>? dgvList;
        /// <summary>
        /// True while a query is running. It decides whether the loading overlay is drawn.
        /// </summary>
        private bool Loading = false;

        /// <summary>
        /// Sequence numbers are fixed constants, not computed values, because Blazor's diff matches
        /// frames by them. Keep them unique and stable within each builder when editing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FrameContainer>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
            {
                frame.AddMarkupContent(2, "<div class=\"page-title\">打印设置</div>");
                frame.OpenComponent<ListPageLayout>(3);
                frame.AddAttribute(4, "OnSelectionModeChanged",
                    EventCallback.Factory.Create<bool>(this, (bool mode) => { vMultiSelect = mode; }));
                frame.AddAttribute(5, "ShowToolbar", false);
                frame.AddAttribute(6, "SearchContent", (RenderFragment)BuildSearchContent);
                // The button slot gets an empty flex container, so this page shows no toolbar
                // buttons.
                frame.AddAttribute(26, "ButtonContent", (RenderFragment)(buttons =>
                    buttons.AddMarkupContent(27, "<div class=\"flex justify-start gap-2\"></div>")));
                frame.AddAttribute(28, "TableContent", (RenderFragment)BuildTableContent);
                frame.AddAttribute(103, "PaginationContent", (RenderFragment)BuildPaginationContent);
                frame.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildSearchContent(RenderTreeBuilder search)
        {
            search.OpenElement(7, "div");
            search.AddAttribute(8, "class", "flex gap-4 flex-wrap items-center");

            // Value, ValueChanged and ValueExpression together make up a two-way binding. Typing
            // only stores the text; no query runs until Search is clicked.
            search.OpenComponent<AntDesign.Input<string>>(9);
            search.AddAttribute(10, "Placeholder", "请输入模板名称/模块名称");
            search.AddAttribute(11, "Style", "width: 200px;");
            search.AddAttribute(12, "Value", vKeyword);
            search.AddAttribute(13, "ValueChanged",
                EventCallback.Factory.Create<string>(this, (string keyword) => { vKeyword = keyword; }));
            // Input components need the expression to identify the bound field.
            search.AddAttribute(14, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
            search.CloseComponent();

            search.OpenComponent<AntDesign.Button>(16);
            search.AddAttribute(17, "Type", "primary");
            search.AddAttribute(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(OnSearchClick)));
            search.AddAttribute(19, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(20, "查询")));
            search.CloseComponent();

            search.OpenComponent<AntDesign.Button>(22);
            search.AddAttribute(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(OnResetClick)));
            search.AddAttribute(24, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(25, "重置")));
            search.CloseComponent();

            search.CloseElement();
        }

        /// <summary>
        /// Builds the table with its own paging turned off, because paging is done by the query
        /// together with ListPagePagination. Virtual scrolling uses the fixed 42-pixel RowHeight to
        /// work out which rows are visible.
        /// </summary>
        private void BuildTableContent(RenderTreeBuilder table)
        {
            table.OpenComponent<Table<PrintTemplateSettingDto>>(29);
            table.AddAttribute(30, "Items", (IEnumerable<PrintTemplateSettingDto>)TableData);
            table.AddAttribute(31, "IsBordered", true);
            table.AddAttribute(32, "ShowEmpty", true);
            table.AddAttribute(33, "EmptyText", "未查询到相关数据");
            table.AddAttribute(34, "IsMultipleSelect", vMultiSelect);
            table.AddAttribute(35, "ShowToolbar", false);
            table.AddAttribute(36, "ShowSearch", false);
            table.AddAttribute(37, "ShowExtendButtons", false);
            table.AddAttribute(38, "ShowDefaultButtons", false);
            table.AddAttribute(39, "IsPagination", false);
            table.AddAttribute(40, "ClickToSelect", true);
            table.AddAttribute(41, "ScrollMode", ScrollMode.Virtual);
            table.AddAttribute(42, "RowHeight", 42f);
            table.AddAttribute(43, "SelectedRows", SelectedRows);
            table.AddAttribute(44, "SelectedRowsChanged",
                EventCallback.Factory.Create<List<PrintTemplateSettingDto>>(this,
                    (List<PrintTemplateSettingDto> rows) => { SelectedRows = rows; }));
            // Each column gets a Field/FieldChanged/FieldExpression trio, the same shape a two-way
            // field binding produces; the table uses FieldExpression to identify the column's
            // property.
            table.AddAttribute(45, "TableColumns", (RenderFragment<PrintTemplateSettingDto>)(context => columns =>
            {
                columns.OpenComponent<TableColumn<PrintTemplateSettingDto, Guid>>(46);
                columns.AddAttribute(47, "Text", "序号");
                columns.AddAttribute(48, "Width", 60);
                columns.AddAttribute(49, "Align", Alignment.Center);
                // The cast to BaseDto is how Id is reached.
                columns.AddAttribute(50, "Field", ((BaseDto)context).Id);
                columns.AddAttribute(51, "FieldChanged",
                    EventCallback.Factory.Create<Guid>(this, (Guid id) => { ((BaseDto)context).Id = id; }));
                columns.AddAttribute(52, "FieldExpression", (Expression<Func<Guid>>)(() => context.Id));
                columns.AddAttribute(53, "Template", (RenderFragment<TableColumnContext<PrintTemplateSettingDto, Guid>>)(item => cell =>
                {
                    // The row number is the row's position in TableData plus one: the third item
                    // on a page shows 3. Because TableData holds only one page, numbering starts
                    // again at 1 on every page.
                    cell.AddContent(54, TableData.IndexOf(item.Row) + 1);
                }));
                columns.CloseComponent();

                columns.OpenComponent<TableColumn<PrintTemplateSettingDto, string>>(56);
                columns.AddAttribute(57, "Text", "模板名称");
                columns.AddAttribute(58, "Width", 220);
                columns.AddAttribute(59, "Field", context.TemplateName);
                columns.AddAttribute(60, "FieldChanged",
                    EventCallback.Factory.Create<string>(this, (string name) => { context.TemplateName = name; }));
                columns.AddAttribute(61, "FieldExpression", (Expression<Func<string>>)(() => context.TemplateName));
                columns.CloseComponent();

                columns.OpenComponent<TableColumn<PrintTemplateSettingDto, string>>(63);
                columns.AddAttribute(64, "Text", "模块名称");
                columns.AddAttribute(65, "Width", 150);
                columns.AddAttribute(66, "Field", context.ModuleName);
                columns.AddAttribute(67, "FieldChanged",
                    EventCallback.Factory.Create<string>(this, (string module) => { context.ModuleName = module; }));
                columns.AddAttribute(68, "FieldExpression", (Expression<Func<string>>)(() => context.ModuleName));
                columns.CloseComponent();

                columns.OpenComponent<TableColumn<PrintTemplateSettingDto, bool>>(70);
                columns.AddAttribute(71, "Text", "默认");
                columns.AddAttribute(72, "Width", 90);
                columns.AddAttribute(73, "Align", Alignment.Center);
                columns.AddAttribute(74, "Field", context.IsDefault);
                columns.AddAttribute(75, "FieldChanged",
                    EventCallback.Factory.Create<bool>(this, (bool isDefault) => { context.IsDefault = isDefault; }));
                columns.AddAttribute(76, "FieldExpression", (Expression<Func<bool>>)(() => context.IsDefault));
                // The tag is drawn only when the row is the default; other rows leave this cell
                // empty.
                columns.AddAttribute(77, "Template", (RenderFragment<TableColumnContext<PrintTemplateSettingDto, bool>>)(item => cell =>
                {
                    if (item.Row.IsDefault)
                    {
                        cell.OpenComponent<AntDesign.Tag>(78);
                        cell.AddAttribute(79, "Color", "success");
                        cell.AddAttribute(80, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(81, "默认")));
                        cell.CloseComponent();
                    }
                }));
                columns.CloseComponent();

                columns.OpenComponent<TableColumn<PrintTemplateSettingDto, Guid>>(83);
                columns.AddAttribute(84, "Text", "操作");
                columns.AddAttribute(85, "Width", 140);
                columns.AddAttribute(86, "Fixed", true);
                columns.AddAttribute(87, "Field", ((BaseDto)context).Id);
                columns.AddAttribute(88, "FieldChanged",
                    EventCallback.Factory.Create<Guid>(this, (Guid id) => { ((BaseDto)context).Id = id; }));
                columns.AddAttribute(89, "FieldExpression", (Expression<Func<Guid>>)(() => context.Id));
                columns.AddAttribute(90, "Template", (RenderFragment<TableColumnContext<PrintTemplateSettingDto, Guid>>)(item => cell =>
                {
                    cell.OpenElement(91, "div");
                    cell.AddAttribute(92, "class", "action-btns");
                    // The set-as-default link is left out for the row that is already the default,
                    // so only the other rows offer it.
                    if (!item.Row.IsDefault)
                    {
                        cell.OpenElement(93, "a");
                        cell.AddAttribute(94, "class", "btn-action-edit");
                        // The lambda captures item.Row, so the click acts on the DTO for that row.
                        cell.AddAttribute(95, "onclick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSetDefaultClick(item.Row)));
                        cell.AddMarkupContent(96, "设为默认");
                        cell.CloseElement();
                    }
                    cell.OpenElement(97, "a");
                    cell.AddAttribute(98, "class", "btn-action-edit");
                    cell.AddAttribute(99, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDesignClick(item.Row)));
                    cell.AddMarkupContent(100, "设计");
                    cell.CloseElement();
                    cell.CloseElement();
                }));
                columns.CloseComponent();
            }));
            // Keeps a reference to the rendered table in dgvList after each render.
            table.AddComponentReferenceCapture(101, component => dgvList = (Table<PrintTemplateSettingDto>)component);
            table.CloseComponent();

            // The overlay is emitted as a sibling after the table within the same fragment, and
            // only while Loading is true at render time.
            if (Loading)
            {
                table.AddMarkupContent(102, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
            }
        }

        private void BuildPaginationContent(RenderTreeBuilder pagination)
        {
            pagination.OpenComponent<ListPagePagination>(104);
            // TotalCount is cast to int for the pager component.
            pagination.AddAttribute(105, "Total", (int)vPagerInfo.TotalCount);
            // A page change reloads using whatever PageIndex and PageSize vPagerInfo holds when
            // the callback runs.
            pagination.AddAttribute(106, "OnPageChanged", EventCallback.Factory.Create(this, new Action(BindingDataSource)));
            pagination.AddAttribute(107, "PageIndex", vPagerInfo.PageIndex);
            pagination.AddAttribute(108, "PageIndexChanged",
                EventCallback.Factory.Create<int>(this, (int index) => { vPagerInfo.PageIndex = index; }));
            pagination.AddAttribute(109, "PageSize", vPagerInfo.PageSize);
            pagination.AddAttribute(110, "PageSizeChanged",
                EventCallback.Factory.Create<int>(this, (int size) => { vPagerInfo.PageSize = size; }));
            pagination.CloseComponent();
        }

        /// <summary>
        /// The load starts without being awaited, so the first render shows an empty table;
        /// BindingDataSource calls StateHasChanged itself when it finishes.
        /// </summary>
        protected override void OnInitialized()
        {
            BindingDataSource();
        }

        private void OnSearchClick()
        {
            // Going back to page one keeps a new keyword from landing on a page past the end of
            // the filtered results.
            vPagerInfo.PageIndex = 1;
            BindingDataSource();
        }

        private void OnResetClick()
        {
            // Clearing vKeyword also blanks the input on the next render, because the input's
            // Value is bound to this field.
            vKeyword = "";
            vPagerInfo.PageIndex = 1;
            BindingDataSource();
        }

        /// <summary>
        /// Returns void, so the search, reset, pager and set-default paths carry on without waiting
        /// for it. Errors are caught here and shown as a message, so none reach the caller.
        /// </summary>
        private async void BindingDataSource()
        {
            Loading = true;
            try
            {
                var param = new BaseGetParam
                {
                    Keyword = vKeyword,
                    PagerInfo = vPagerInfo
                };
                // Task.Run moves the synchronous DAL call off the render thread.
                var result = await Task.Run(() => 
                    PrintSettingDal.GetAllModulePrintSettings(param));
                // A null result leaves the previous rows and total count in place.
                if (result != null)
                {
                    TableData = result.Values;
                    vPagerInfo.TotalCount = result.TotalCount;
                }
            }
            catch (Exception ex)
            {
                await Message.Error("加载数据失败: " + ex.Message);
            }
            finally
            {
                Loading = false;
            }
            // Called after the finally block, so the view refreshes on both success and failure,
            // showing the new rows or the error state and removing the overlay.
            StateHasChanged();
        }

        /// <summary>设为默认（额外按钮）</summary>
        private async Task OnSetDefaultClick(PrintTemplateSettingDto item)
        {
            try
            {
                // Passes the row's module name and its Id to the DAL.
                await Task.Run(() => PrintSettingDal.SetDefaultPrintSetting(item.ModuleName, ((BaseDto)item).Id));
                await Message.Success($"已将「{item.TemplateName}」设为默认模板");
                // The success message is awaited first, then the list reloads without being
                // awaited so the new default shows.
                BindingDataSource();
            }
            catch (Exception ex)
            {
                await Message.Error("设置默认模板失败: " + ex.Message);
            }
        }

        private async Task OnDesignClick(PrintTemplateSettingDto item)
        {
            try
            {
                // Opens the designer for the row's module and template file. Both remaining
                // arguments are passed as null.
                await PrintBridgeService.Design(item.ModuleName, item.TemplateFileName, null, null);
            }
            catch (Exception ex)
            {
                // A failure in the designer bridge is shown to the user and not rethrown.
                await Message.Error("打开模板设计器失败: " + ex.Message);
            }
        }
    }
}
