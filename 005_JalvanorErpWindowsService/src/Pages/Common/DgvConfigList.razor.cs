/*
 * Blazor page for editing the per-column settings of one named grid. The user types a grid name,
 * loads that grid's column rows into a table, edits them, and then saves them back or asks for the
 * defaults. BuildRenderTree builds the render tree by hand: a title plus a ListPageLayout whose
 * search, button, table and pagination slots are filled by the Render* methods. Every load goes
 * through BindingDataSource, which reads vDgvName and replaces TableData. Save and reset read the
 * same two fields, so those fields link the search box, the grid and the DAL calls.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Pages.Common;

/// <summary>
/// 表格配置
/// </summary>
[Route("/common/dgv-config")]
public class DgvConfigList : ComponentBase
{
    [Inject]
    private ModelCreatorService ModelCreator { get; set; }
    [Inject]
    private AppMessageService Message { get; set; }
    [Inject]
    private NavigationManager Navigation { get; set; }
    [Inject]
    private GridviewConfigDal GridviewConfigDal { get; set; }


    /// <summary>
    /// Rows shown in the grid. A load or a reset replaces this list as a whole rather than changing
    /// it in place. It is also the source for the row numbers and for the save payload.
    /// </summary>
    private List<MisSysGridviewConfig> TableData = new();
    /// <summary>
    /// Kept in step with the table through its SelectedRowsChanged callback.
    /// </summary>
    private List<MisSysGridviewConfig> SelectedRows = new();
    /// <summary>
    /// Paging state handed to ListPagePagination. TotalCount is set from the loaded row count, and
    /// search and reset put PageIndex back to 1.
    /// </summary>
    private PagerInfo vPagerInfo = new() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize };
    /// <summary>
    /// Grid name bound two-way to the search input. It is empty at start, so the first load on
    /// initialization shows an empty table without calling the DAL.
    /// </summary>
    private string vDgvName = "";

    /// <summary>
    /// Set by the reference capture in RenderTableContent, and null until the table has rendered
    /// once.
    /// </summary>
    private BootstrapBlazor.Components.Table<MisSysGridviewConfig> dgvList;
    /// <summary>
    /// True while BindingDataSource waits for the DAL; while it is set, RenderTableContent draws
    /// the overlay after the table.
    /// </summary>
    private bool Loading;

    /// <summary>
    /// Sequence numbers throughout the Render* methods are fixed literals used by Blazor's diffing.
    /// Each frame keeps its own number, so a new frame needs a new unused number rather than a
    /// renumbering of the others.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
        {
            frame.AddMarkupContent(2, "<div class=\"page-title\">表格配置</div>\r\n    ");
            frame.OpenComponent<ListPageLayout>(3);
            // The layout reports switches between single and multiple selection, and the flag
            // reaches the table as IsMultipleSelect on the next render.
            frame.AddAttribute(4, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, (bool v) => vMultiSelect = v));
            frame.AddAttribute(5, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
            frame.AddAttribute(6, "SearchContent", (RenderFragment)RenderSearchContent);
            frame.AddAttribute(26, "ButtonContent", (RenderFragment)RenderButtonContent);
            frame.AddAttribute(43, "TableContent", (RenderFragment)RenderTableContent);
            frame.AddAttribute(131, "PaginationContent", (RenderFragment)RenderPaginationContent);
            frame.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Typing only updates vDgvName through the Value/ValueChanged/ValueExpression trio. Nothing is
    /// queried until the 查询 button is pressed.
    /// </summary>
    private void RenderSearchContent(RenderTreeBuilder search)
    {
        search.OpenElement(7, "div");
        search.AddAttribute(8, "class", "flex gap-4 flex-wrap items-center");
        search.OpenComponent<AntDesign.Input<string>>(9);
        search.AddAttribute(10, "Placeholder", "请输入表格名称");
        search.AddAttribute(11, "Style", "width: 200px;");
        search.AddAttribute(12, "Value", vDgvName);
        search.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => vDgvName = value));
        search.AddAttribute(14, "ValueExpression", (Expression<Func<string>>)(() => vDgvName));
        search.CloseComponent();
        search.AddMarkupContent(15, "\r\n                ");
        search.OpenComponent<AntDesign.Button>(16);
        search.AddAttribute(17, "Type", "primary");
        search.AddAttribute(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        search.AddAttribute(19, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(20, "查询")));
        search.CloseComponent();
        search.AddMarkupContent(21, "\r\n                ");
        search.OpenComponent<AntDesign.Button>(22);
        search.AddAttribute(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
        search.AddAttribute(24, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(25, "重置")));
        search.CloseComponent();
        search.CloseElement();
    }

    /// <summary>
    /// Toolbar with the save-configuration button and the restore-defaults button.
    /// </summary>
    private void RenderButtonContent(RenderTreeBuilder buttons)
    {
        buttons.OpenElement(27, "div");
        buttons.AddAttribute(28, "class", "flex justify-start gap-2");
        buttons.OpenComponent<AntDesign.Button>(29);
        buttons.AddAttribute(30, "Type", "primary");
        buttons.AddAttribute(31, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClick));
        buttons.AddAttribute(32, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<AntDesign.Icon>(33);
            content.AddAttribute(34, "Type", "save");
            content.CloseComponent();
            content.AddMarkupContent(35, "\r\n                    保存配置\r\n                ");
        }));
        buttons.CloseComponent();
        buttons.AddMarkupContent(36, "\r\n                ");
        buttons.OpenComponent<AntDesign.Button>(37);
        buttons.AddAttribute(38, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetConfigClick));
        buttons.AddAttribute(39, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<AntDesign.Icon>(40);
            content.AddAttribute(41, "Type", "undo");
            content.CloseComponent();
            content.AddMarkupContent(42, "\r\n                    恢复默认\r\n                ");
        }));
        buttons.CloseComponent();
        buttons.CloseElement();
    }

    /// <summary>
    /// The table's own paging is off, and rows scroll virtually at a fixed 42px row height. The
    /// external pagination control only triggers reloads.
    /// </summary>
    private void RenderTableContent(RenderTreeBuilder table)
    {
        table.OpenComponent<BootstrapBlazor.Components.Table<MisSysGridviewConfig>>(44);
        table.AddAttribute(45, "Items", (IEnumerable<MisSysGridviewConfig>)TableData);
        table.AddAttribute(46, "IsBordered", true);
        table.AddAttribute(47, "ShowEmpty", true);
        table.AddAttribute(48, "EmptyText", "未查询到相关数据");
        table.AddAttribute(49, "IsMultipleSelect", vMultiSelect);
        table.AddAttribute(50, "ShowToolbar", false);
        table.AddAttribute(51, "ShowSearch", false);
        table.AddAttribute(52, "ShowExtendButtons", false);
        table.AddAttribute(53, "ShowDefaultButtons", false);
        table.AddAttribute(54, "IsPagination", false);
        table.AddAttribute(55, "ClickToSelect", true);
        table.AddAttribute(56, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
        table.AddAttribute(57, "RowHeight", 42f);
        table.AddAttribute(58, "SelectedRows", SelectedRows);
        table.AddAttribute(59, "SelectedRowsChanged", EventCallback.Factory.Create<List<MisSysGridviewConfig>>(this, (List<MisSysGridviewConfig> value) => SelectedRows = value));
        table.AddAttribute(60, "TableColumns", (RenderFragment<MisSysGridviewConfig>)RenderTableColumns);
        table.AddComponentReferenceCapture(129, value => dgvList = (BootstrapBlazor.Components.Table<MisSysGridviewConfig>)value);
        table.CloseComponent();
        // The loading overlay is emitted after the table so it sits on top of it; it appears only
        // while Loading is true.
        if (Loading)
        {
            table.AddMarkupContent(130, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
        }
    }

    /// <summary>
    /// Column definitions. Each column binds Field, FieldChanged and FieldExpression to the context
    /// item, and the expression tells the table which property the column reads.
    /// </summary>
    private RenderFragment RenderTableColumns(MisSysGridviewConfig context) => columns =>
    {
        columns.OpenComponent<BootstrapBlazor.Components.TableColumn<MisSysGridviewConfig, int>>(61);
        columns.AddAttribute(62, "Text", "序号");
        columns.AddAttribute(63, "Width", (int?)60);
        columns.AddAttribute(64, "Align", (BootstrapBlazor.Components.Alignment?)BootstrapBlazor.Components.Alignment.Center);
        columns.AddAttribute(65, "Field", context.TplId);
        columns.AddAttribute(66, "FieldChanged", EventCallback.Factory.Create<int>(this, (int value) => context.TplId = value));
        columns.AddAttribute(67, "FieldExpression", (Expression<Func<int>>)(() => context.TplId));
        columns.AddAttribute(68, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<MisSysGridviewConfig, int>>)(item => cell =>
        {
            // Row number is the 1-based position in the sorted TableData; with three rows, the
            // third shows 3. IndexOf scans the list for every cell, and a row not found in it
            // would show 0.
            cell.AddContent(69, TableData.IndexOf(item.Row) + 1);
        }));
        columns.CloseComponent();
        columns.AddMarkupContent(70, "\r\n                    ");

        columns.OpenComponent<BootstrapBlazor.Components.TableColumn<MisSysGridviewConfig, string>>(71);
        columns.AddAttribute(72, "Text", "自定义列名称");
        columns.AddAttribute(73, "Width", (int?)150);
        columns.AddAttribute(74, "Field", context.CustomColumnName);
        columns.AddAttribute(75, "FieldChanged", EventCallback.Factory.Create<string>(this, (string value) => context.CustomColumnName = value));
        columns.AddAttribute(76, "FieldExpression", (Expression<Func<string>>)(() => context.CustomColumnName));
        columns.CloseComponent();
        columns.AddMarkupContent(77, "\r\n                    ");

        columns.OpenComponent<BootstrapBlazor.Components.TableColumn<MisSysGridviewConfig, string>>(78);
        columns.AddAttribute(79, "Text", "默认列名");
        columns.AddAttribute(80, "Width", (int?)150);
        columns.AddAttribute(81, "Field", context.ColumnHeaderName);
        columns.AddAttribute(82, "FieldChanged", EventCallback.Factory.Create<string>(this, (string value) => context.ColumnHeaderName = value));
        columns.AddAttribute(83, "FieldExpression", (Expression<Func<string>>)(() => context.ColumnHeaderName));
        columns.CloseComponent();
        columns.AddMarkupContent(84, "\r\n                    ");

        columns.OpenComponent<BootstrapBlazor.Components.TableColumn<MisSysGridviewConfig, int>>(85);
        columns.AddAttribute(86, "Text", "列宽");
        columns.AddAttribute(87, "Width", (int?)80);
        columns.AddAttribute(88, "Field", context.ColumnWidth);
        columns.AddAttribute(89, "FieldChanged", EventCallback.Factory.Create<int>(this, (int value) => context.ColumnWidth = value));
        columns.AddAttribute(90, "FieldExpression", (Expression<Func<int>>)(() => context.ColumnWidth));
        columns.CloseComponent();
        columns.AddMarkupContent(91, "\r\n                    ");

        columns.OpenComponent<BootstrapBlazor.Components.TableColumn<MisSysGridviewConfig, int>>(92);
        columns.AddAttribute(93, "Text", "顺序号");
        columns.AddAttribute(94, "Width", (int?)80);
        columns.AddAttribute(95, "Field", context.ColumnIndex);
        columns.AddAttribute(96, "FieldChanged", EventCallback.Factory.Create<int>(this, (int value) => context.ColumnIndex = value));
        columns.AddAttribute(97, "FieldExpression", (Expression<Func<int>>)(() => context.ColumnIndex));
        columns.CloseComponent();
        columns.AddMarkupContent(98, "\r\n                    ");

        columns.OpenComponent<BootstrapBlazor.Components.TableColumn<MisSysGridviewConfig, bool>>(99);
        columns.AddAttribute(100, "Text", "显示");
        columns.AddAttribute(101, "Width", (int?)80);
        columns.AddAttribute(102, "Field", context.ColumnVisible);
        columns.AddAttribute(103, "FieldChanged", EventCallback.Factory.Create<bool>(this, (bool value) => context.ColumnVisible = value));
        columns.AddAttribute(104, "FieldExpression", (Expression<Func<bool>>)(() => context.ColumnVisible));
        // Boolean shown as a tag: true gives a success-colored 是, false a default-colored 否.
        columns.AddAttribute(105, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<MisSysGridviewConfig, bool>>)(item => cell =>
        {
            cell.OpenComponent<AntDesign.Tag>(106);
            cell.AddAttribute(107, "Color", item.Row.ColumnVisible ? "success" : "default");
            cell.AddAttribute(108, "ChildContent", (RenderFragment)(text => text.AddContent(109, item.Row.ColumnVisible ? "是" : "否")));
            cell.CloseComponent();
        }));
        columns.CloseComponent();
        columns.AddMarkupContent(110, "\r\n                    ");

        columns.OpenComponent<BootstrapBlazor.Components.TableColumn<MisSysGridviewConfig, bool>>(111);
        columns.AddAttribute(112, "Text", "锁定");
        columns.AddAttribute(113, "Width", (int?)80);
        columns.AddAttribute(114, "Field", context.IsLockCol);
        columns.AddAttribute(115, "FieldChanged", EventCallback.Factory.Create<bool>(this, (bool value) => context.IsLockCol = value));
        columns.AddAttribute(116, "FieldExpression", (Expression<Func<bool>>)(() => context.IsLockCol));
        // Same tag pattern as the 显示 column, using the processing color for locked columns.
        columns.AddAttribute(117, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<MisSysGridviewConfig, bool>>)(item => cell =>
        {
            cell.OpenComponent<AntDesign.Tag>(118);
            cell.AddAttribute(119, "Color", item.Row.IsLockCol ? "processing" : "default");
            cell.AddAttribute(120, "ChildContent", (RenderFragment)(text => text.AddContent(121, item.Row.IsLockCol ? "是" : "否")));
            cell.CloseComponent();
        }));
        columns.CloseComponent();
        columns.AddMarkupContent(122, "\r\n                    ");

        columns.OpenComponent<BootstrapBlazor.Components.TableColumn<MisSysGridviewConfig, string>>(123);
        columns.AddAttribute(124, "Text", "汇总公式");
        columns.AddAttribute(125, "Width", (int?)150);
        columns.AddAttribute(126, "Field", context.Formula);
        columns.AddAttribute(127, "FieldChanged", EventCallback.Factory.Create<string>(this, (string value) => context.Formula = value));
        columns.AddAttribute(128, "FieldExpression", (Expression<Func<string>>)(() => context.Formula));
        columns.CloseComponent();
    };

    private void RenderPaginationContent(RenderTreeBuilder pagination)
    {
        pagination.OpenComponent<ListPagePagination>(132);
        // The pager takes an int total, which here is simply the number of rows loaded.
        pagination.AddAttribute(133, "Total", (int)vPagerInfo.TotalCount);
        // Page changes reload through BindingDataSource, which passes only DgvName to the DAL.
        pagination.AddAttribute(134, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
        pagination.AddAttribute(135, "PageIndex", vPagerInfo.PageIndex);
        pagination.AddAttribute(136, "PageIndexChanged", EventCallback.Factory.Create<int>(this, (int value) => vPagerInfo.PageIndex = value));
        pagination.AddAttribute(137, "PageSize", vPagerInfo.PageSize);
        pagination.AddAttribute(138, "PageSizeChanged", EventCallback.Factory.Create<int>(this, (int value) => vPagerInfo.PageSize = value));
        pagination.CloseComponent();
    }

    /// <summary>
    /// Runs once. Because vDgvName starts empty, this only clears the table and zeroes the total.
    /// </summary>
    protected override void OnInitialized()
    {
        BindingDataSource();
    }

    private void OnSearchClick()
    {
        // Back to page 1 so that a new name does not open on a stale page index.
        vPagerInfo.PageIndex = 1;
        BindingDataSource();
    }

    private void OnResetClick()
    {
        // Clearing the name makes BindingDataSource take its blank branch, which empties the table
        // without a DAL call.
        vDgvName = "";
        vPagerInfo.PageIndex = 1;
        BindingDataSource();
    }

    private bool vMultiSelect = false;

    /// <summary>
    /// Declared async void so it fits the Action-shaped callbacks and OnInitialized. Callers cannot
    /// await it, so it redraws itself with StateHasChanged at the end. DAL exceptions are caught
    /// and shown as a message, and in that case TableData keeps its previous rows.
    /// </summary>
    private async void BindingDataSource()
    {
        if (string.IsNullOrWhiteSpace(vDgvName))
        {
            TableData = new List<MisSysGridviewConfig>();
            vPagerInfo.TotalCount = 0;
            StateHasChanged();
            return;
        }

        // No redraw here; the overlay shows on the render that follows once the caller regains
        // control at the await below.
        Loading = true;
        try
        {
            var param = ModelCreator.Create<GetGridviewConfigParam>();
            param.DgvName = vDgvName;
            // The DAL call is synchronous, so Task.Run keeps it off the render thread. The
            // continuation resumes on the component's context before the fields are touched.
            var list = await Task.Run(() => GridviewConfigDal.GetGridviewConfig(param));
            // A null result empties the table and zeroes the total, so the grid does not keep
            // showing the last grid's columns under the new name.
            if (list != null)
            {
                // Visible columns come first, then the rest by ColumnIndex. For example, rows
                // (visible, 3), (hidden, 1), (visible, 2) come out as (visible, 2), (visible, 3),
                // (hidden, 1).
                TableData = list.OrderByDescending(it => it.ColumnVisible).ThenBy(it => it.ColumnIndex).ToList();
                vPagerInfo.TotalCount = TableData.Count;
            }
            else
            {
                TableData = new List<MisSysGridviewConfig>();
                vPagerInfo.TotalCount = 0;
            }
        }
        catch (Exception ex)
        {
            await Message.Error("加载配置失败: " + ex.Message);
        }
        finally
        {
            // Cleared whether the call succeeded or failed, and before the final redraw.
            Loading = false;
        }
        StateHasChanged();
    }

    /// <summary>
    /// Returns Task, so the event callback redraws the page after the save finishes.
    /// </summary>
    private async Task OnSaveClick()
    {
        // There is nothing to save when no name is entered or the grid is empty, for example after
        // a blank search.
        if (string.IsNullOrWhiteSpace(vDgvName) || TableData.Count == 0)
        {
            await Message.Warning("没有可保存的配置");
            return;
        }

        try
        {
            var param = ModelCreator.Create<UpdateGridviewConfigParam>();
            // Uses the current search-box value as the grid name.
            param.DgvName = vDgvName;
            // Each row is wrapped in a CustomMisSysGridviewConfig built from it, so the edited row
            // objects are what gets saved.
            param.Configs = TableData.Select(it => new CustomMisSysGridviewConfig(it)).ToList();
            // No reload follows a successful save, so TableData stays as edited.
            await Task.Run(() => GridviewConfigDal.UpdateGridviewConfig(param));
            await Message.Success("保存成功");
        }
        catch (Exception ex)
        {
            await Message.Error("保存失败: " + ex.Message);
        }
    }

    /// <summary>
    /// Returns Task, so the event callback redraws once it completes, and the new rows appear
    /// without an explicit StateHasChanged.
    /// </summary>
    private async Task OnResetConfigClick()
    {
        if (string.IsNullOrWhiteSpace(vDgvName))
        {
            await Message.Warning("请先输入表格名称");
            return;
        }

        try
        {
            var param = ModelCreator.Create<UpdateGridviewConfigParam>();
            param.DgvName = vDgvName;
            // The DAL returns the default rows for this grid name, and they replace the table.
            var configs = await Task.Run(() => GridviewConfigDal.ResetGridviewConfig(param));
            // A null result leaves the table unchanged and shows no message.
            if (configs != null)
            {
                // Same ordering as a normal load (visible first, then ColumnIndex), so the row
                // numbers match what a fresh search would show.
                TableData = configs.OrderByDescending(it => it.ColumnVisible).ThenBy(it => it.ColumnIndex).ToList();
                vPagerInfo.TotalCount = TableData.Count;
                await Message.Success("已恢复默认配置");
            }
        }
        catch (Exception ex)
        {
            await Message.Error("重置失败: " + ex.Message);
        }
    }

    private Task OnPrint()
    {
        return Task.CompletedTask;
    }
}
